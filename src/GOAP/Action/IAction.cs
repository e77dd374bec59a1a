/*
 * Contract for a unit action that runs in time steps, can be canceled or released, and reports
 * completion through an event that carries the unit and a canceled flag.
 */
namespace GOAP.Action
{
    public delegate void OnActionCompleteDelegate(UnitModel unit, bool isCanceled);

    public interface IAction
    {
        event OnActionCompleteDelegate onActionComplete;

        IAction PreconditionAction { get; }

        float Priority { get; set; }
        bool AlwaysAskPrecondition { get; }

        bool CheckCompleteCondition { get; }

        float Run(float dt);

        void Cancel();

        void Release();
    }
}
