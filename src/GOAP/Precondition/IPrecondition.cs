/*
 * A precondition that names the next action to run and can be released.
 */
using GOAP.Action;

namespace GOAP.Precondition
{
    public interface IPrecondition
    {
        IAction NextAction { get; }

        void Release();
    }
}
