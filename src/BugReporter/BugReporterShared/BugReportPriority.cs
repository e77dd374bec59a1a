/*
 * Three bug report priorities, with explicit values rising from Trivial at 0 to Major at 2.
 */
namespace BugReporter.BugReporterShared
{
    public enum BugReportPriority
    {
        Trivial = 0,
        Minor = 1,
        Major = 2,
    }
}
