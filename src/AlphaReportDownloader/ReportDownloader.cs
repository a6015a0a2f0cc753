/*
 * Runs as a Windows service that periodically pulls report files from an SFTP server. On start, a
 * timer is set from the configured interval and one run is also started at once on a background
 * task; each timer tick repeats the run. A run logs in, lists /outbox, downloads each matching
 * file to the configured local folder, then moves it on the server into a new timestamped folder
 * under /sent. Any exception ends that run and is written as an error to the Application event
 * log.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.ServiceProcess;
using System.Timers;
using System.Configuration;
using Rebex;
using Rebex.Net;
using System.IO;


namespace Alpha_Report_Downloader
{
    public class ReportDownloader : ServiceBase
    {
        System.Timers.Timer timer = null;
        private System.ComponentModel.IContainer components = null;
        public ReportDownloader()
        {
            InitializeComponent();
        }

        protected override void OnStart(string[] args)
        {
            timer = new System.Timers.Timer();
            // The setting is in minutes, so "15" gives 900000 ms; a missing or non-numeric value
            // falls back to one hour.
            timer.Interval = SetInterval();
            timer.Elapsed += new ElapsedEventHandler(this.Timer_Tick);
            timer.Enabled = true;
            // Starts the first run now instead of waiting a full interval for the first tick.
            System.Threading.Tasks.Task.Run(() => Process());
        }

        private double SetInterval()
        {
            int minutes;
            if (Int32.TryParse(ConfigurationManager.AppSettings["Interval"], out minutes))
            {
                return minutes * 60000;
            }
            else return 3600000;
        }

        private void Timer_Tick(object sender, ElapsedEventArgs e)
        {
            Process();
        }
        /// <summary>
        /// Each run opens its own connection, so runs share no SFTP state.
        /// </summary>
        private static void Process()
        {
            try
            {
                Sftp client = Login();
                    client.ChangeDirectory("/outbox");
                    DownloadReports(client);
                    client.Disconnect();
            }
            catch (Exception ex)
            {
                using (var ev = new EventLog("Application"))
                {
                    ev.Source = "Alpha Report Downloader";
                    ev.WriteEntry(ex.Message, EventLogEntryType.Error);
                }
            }
        }

        private static void DownloadReports(Sftp client)
        {
            SftpItemCollection list = client.GetList();
            string outFolderPath = "";
            
            // An empty listing creates no folder and downloads nothing.
            if (list.Count > 0)
            {
                // Returns the empty string passed in when no listed item matches, so no folder is
                // made.
                outFolderPath = CreateOutputDirectory(client, list, outFolderPath);

                var fileName = "";
                foreach (SftpItem item in list)
                {
                    if (IsExtensionValid(item)) {
                        fileName = client.GetCurrentDirectory() + "/" + item.Name;
                        // The local copy is taken before the server-side move; if either call
                        // throws, the remaining items wait for the next run.
                        client.GetFile(fileName, ConfigurationManager.AppSettings["LocalPath"] + "\\" + item.Name);
                        client.Rename(fileName, outFolderPath + "/" + item.Name);
                    }
                }
            }
        }

        /// <summary>
        /// Creates the folder once, on the first matching item, and otherwise hands back the
        /// incoming path unchanged.
        /// </summary>
        private static string CreateOutputDirectory(Sftp client, SftpItemCollection list, string OutFolderPath)
        {
            foreach (SftpItem item in list)
            {
                if (IsExtensionValid(item))
                {
                    OutFolderPath = CreateOutputDirectory(client);
                    break;
                }
            }

            return OutFolderPath;
        }

        private static Sftp Login()
        {
            Licensing.Key = "YOUR-REBEX-LICENSE-KEY";

            Sftp client = new Sftp();
            client.Connect(ConfigurationManager.AppSettings["ServerName"]);
            client.Login(ConfigurationManager.AppSettings["Username"], ConfigurationManager.AppSettings["Password"]);
            return client;
        }

        private static string CreateOutputDirectory(Sftp client)
        {
            // Minute precision from local time, so two runs within the same minute produce the
            // same folder name.
            var outFolderPath = "/sent/" + DateTime.Now.ToString("yyyyMMddHHmm");
            client.CreateDirectory(outFolderPath);
            return outFolderPath;
        }

        private static bool IsExtensionValid(SftpItem item)
        {
            // Matches the text anywhere in the name, not only the extension: "update.txt" passes
            // because it contains "dat".
            return item.IsFile && (item.Name.IndexOf("dat", StringComparison.OrdinalIgnoreCase) >= 0 || item.Name.IndexOf("hl7", StringComparison.OrdinalIgnoreCase) >= 0);
        }

        protected override void OnStop()
        {
            // Stops further ticks only; a run already in progress finishes.
            timer.Enabled = false;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.ServiceName = "Service1";
        }

    }
}
