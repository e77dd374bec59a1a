/*
 * Names a Jira resource; its single member, issue, is 0 and the default.
 */
namespace BugReporter.BugReporterShared
{
    public enum JiraResource
    {
        issue = 0,
    }
}
