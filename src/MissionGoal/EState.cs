/*
 * Mission goal states; Current is 0, so a default value reads as Current.
 */
namespace MissionGoal
{
    public enum EState
    {
        Current = 0,
        Failed = 1,
        Complete = 2,
    }
}
