/*
 * Request methods named after HTTP GET and POST; GET is 0, so it is the default.
 */
namespace BugReporter.BugReporterShared
{
    public enum RequestType
    {
        GET = 0,
        POST = 1,
    }
}
