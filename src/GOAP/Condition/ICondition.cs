/*
 * A condition that can be polled for completion and then released.
 */
namespace GOAP.Condition
{
    public interface ICondition
    {
        bool IsComplete();

        void Release();
    }
}
