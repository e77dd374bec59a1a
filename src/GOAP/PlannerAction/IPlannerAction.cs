/*
 * A planner step that can be executed, checked for validity and released.
 */
namespace GOAP.PlannerAction
{
    public interface IPlannerAction
    {
        void Execute();

        bool IsValid { get; }

        void Release();
    }
}
