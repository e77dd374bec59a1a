/*
 * Seven general report kinds numbered 0 to 6, covering client, instance and connectivity reports;
 * ClientReport is the zero default.
 */
namespace BugReporter.BugReporterShared
{
    public enum GeneralReportType
    {
        ClientReport = 0,
        ClientCrash = 1,
        ClientSilent = 2,
        CheatAlert = 3,
        InstanceReport = 4,
        InstanceCrash = 5,
        ConnectivityResultReport = 6,
    }
}
