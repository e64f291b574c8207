/*
 * Holds application-wide settings in static properties and manages two helper executables that sit
 * beside the application. loadSettings copies values from the application settings and from
 * confighandling into the properties, so it has to run before other code reads them.
 * startProcesses launches SyveVia.exe and DALTATOReceiver.exe from the base directory with the
 * argument "TorbeLia" unless a process of that name is already running, and it keeps the handles
 * in private fields. stopProcesses later kills only the processes behind those handles.
 */
using Logs;
using System;
using System.Diagnostics;
using System.Windows.Forms;
using System.IO;
using System.Threading;
using confighandler;

namespace TorbeLia
{
    static class Options
    {
        /// <summary>
        /// Set only when startProcesses launched the process itself, so it stays null when an
        /// instance was already running, and stopProcesses then leaves that instance alone.
        /// </summary>
        static Process SyveVia;
        static Process DALTATOReceiver;

        public static bool IsDebug { get; set; }
        public static string RemoteIP { get; set; }
        public static string RemoteAET { get; set; }
        public static string RemotePort { get; set; }
        public static string CallingAET { get; set; }
        public static string CallingPort { get; set; }
        public static string ImagesFolder { get; set; }
        public static string ConnectionString { get; set; }
        public static bool HideQuery { get; set; }
        public static bool HideImageQuery { get; set; }
        public static bool HideCDImport { get; set; }
        public static bool HideFolderImport { get; set; }
        public static bool hideStudyButton { get; set; }
        public static string language { get; set; }
        /// <summary>
        /// Returns false after logging if either start throws, and if the first start throws, the
        /// receiver is never attempted.
        /// </summary>
        public static bool startProcesses()
        {
            try
            {
                // Any process with this name on the local machine counts, including one that this
                // application did not start.
                if (Process.GetProcessesByName("SyveVia").Length < 1)
                {
                    SyveVia = Process.Start(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SyveVia.exe"),
                        "TorbeLia");
                }
                // The message is written whether or not this call actually started the process.
                if (Properties.Settings.Default.isDebug)
                {
                    DebugLog.WriteLine("SyveVia started", "frmMain_Load", Options.IsDebug);
                }
                if (Process.GetProcessesByName("DALTATOReceiver").Length < 1)
                {
                    DALTATOReceiver = Process.Start(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DALTATOReceiver.exe"),
                        "TorbeLia");
                }
                if (Properties.Settings.Default.isDebug)
                {
                    DebugLog.WriteLine("DALTATOReceiver started", "frmMain_Load", Options.IsDebug);
                }
                return true;
            }
            catch (Exception ex)
            {
                ErrorLog.WriteLine(ex, "startProcesses");
                return false;
            }
            
        }
        /// <summary>
        /// Runs up to five passes, and each pass normally ends with a 200 ms pause. The loop ends
        /// early only once the receiver handle reports that it has exited, so with a null receiver
        /// all five passes run.
        /// </summary>
        public static void stopProcesses()
        {
            for (int i = 0; i < 5; i++)//we try to close them 5 times...
            {
                // A loader that has already exited is passed over, so the receiver is still checked.
                if (SyveVia != null && !SyveVia.HasExited)
                {
                    try
                    {
                        SyveVia.Kill();
                    }
                    catch
                    {
                        Thread.Sleep(200);
                        // Retries on the next pass without touching the receiver in this one, and
                        // skips the trailing pause.
                        continue;
                    }
                }
                if (DALTATOReceiver != null)
                {
                    if (DALTATOReceiver.HasExited)
                    {
                        // Leaves the loop without killing anything more, because the receiver is
                        // gone and SyveVia was either killed or found exited above.
                        break;
                    }
                    else
                    {
                        try
                        {
                            DALTATOReceiver.Kill();
                        }
                        catch
                        {
                            Thread.Sleep(200);
                            continue;
                        }
                    }
                }
                //we wait 200ms before trying again...
                Thread.Sleep(200);
            }
        }
        
        public static void loadSettings()
        {
            // Points the Jet 4.0 OLE DB provider at Database\localDB.mdb under the application's
            // base directory.
            ConnectionString = @"Provider = Microsoft.Jet.OLEDB.4.0; data source = " + AppDomain.CurrentDomain.BaseDirectory +
                @"\Database\localDB.mdb";

            RemoteAET = Properties.Settings.Default["RemoteAET"].ToString();
            RemoteIP = Properties.Settings.Default["RemoteIP"].ToString();
            RemotePort = Properties.Settings.Default["RemotePort"].ToString();
            CallingAET = Properties.Settings.Default["CallingAET"].ToString();
            // CallingPort is read from the setting named "Port".
            CallingPort = Properties.Settings.Default["Port"].ToString();
            // If the stored value is text, only "True" or "False" (in any case) converts, and any
            // other text throws FormatException.
            IsDebug = Convert.ToBoolean(Properties.Settings.Default["isDebug"]);
            HideQuery = Convert.ToBoolean(Properties.Settings.Default["hideQuery"]);
            HideImageQuery = Convert.ToBoolean(Properties.Settings.Default["hideImageQuery"]);
            HideCDImport = Convert.ToBoolean(Properties.Settings.Default["hideCD"]);
            HideFolderImport = Convert.ToBoolean(Properties.Settings.Default["hideFolder"]);
            language = Properties.Settings.Default["Language"].ToString();
            // These two values come from the TorbeLia.MainSettings group of the
            // applicationSettings section through confighandling.readConfig, not from
            // Properties.Settings.
            hideStudyButton = Convert.ToBoolean(confighandling.readConfig("TorbeLia", "applicationSettings", 
                "TorbeLia.MainSettings", "hideStudy"));
            ImagesFolder = confighandling.readConfig("TorbeLia", "applicationSettings",
                "TorbeLia.MainSettings", "imagesFolder");
        }
    }
}
