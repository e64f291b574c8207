/*
 * Appends one tab-separated row per exception to ErrorLog.log in the per-application Logs folder,
 * creating it if needed; there is no on/off flag.
 */
using System;
using System.IO;
using System.Linq;

namespace Logs
{
    public static class ErrorLog
    {
        public static void WriteLine(
            Exception ex, string function)
        {
            // Data entries follow the message as comma-joined key=value pairs, e.g. "Timeout -
            // id=5, retry=2"; empty Data leaves nothing after the dash.
            var row = DateTime.Now.ToString() + "\t" + ex.Message + " - " + string.Join(", ", ex.Data.Keys.Cast<object>().Select(key => key + "=" + ex.Data[key])) + "\t" + function;

            if (!Directory.Exists(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Logs", AppDomain.CurrentDomain.FriendlyName)))
                Directory.CreateDirectory(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Logs", AppDomain.CurrentDomain.FriendlyName));

            using (StreamWriter writer = new StreamWriter(AppDomain.CurrentDomain.BaseDirectory + "Logs\\" + AppDomain.CurrentDomain.FriendlyName + "\\ErrorLog.log", true))
                writer.WriteLine(row);
        }
    }
}
