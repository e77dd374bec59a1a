/*
 * Two reporter states; SENDING_REPORTS is 0, so a default value reads as sending, not IDLE.
 */
namespace BugReporter.BugReporterShared
{
    public enum BugReporterStatus
    {
        SENDING_REPORTS = 0,
        IDLE = 1,
    }
}
