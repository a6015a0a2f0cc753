/*
 * Runs ReportDownloader as a Windows service through the service control manager.
 */
using System.ServiceProcess;

namespace Alpha_Report_Downloader
{
    static class Program
    {
        static void Main()
        {
            ServiceBase.Run(new ReportDownloader());
        }
    }
}
