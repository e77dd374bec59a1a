/*
 * A mission goal that can report whether it is currently contested.
 */
namespace MissionGoal
{
    public interface IContestedGoal
    {
        bool IsContested { get; }
    }
}
