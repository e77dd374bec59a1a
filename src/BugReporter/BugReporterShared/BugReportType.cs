/*
 * Bug report categories; Other is 0, so it is the default of an unset field.
 */
namespace BugReporter.BugReporterShared
{
    public enum BugReportType
    {
        Other = 0,
        Graphics = 1,
        Gameplay = 2,
        Audio = 3,
    }
}
