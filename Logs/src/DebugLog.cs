/*
 * Appends a tab-separated row of local time, info and function to DebugLog.log in a
 * per-application Logs folder, only when isDebug is true.
 */
using System;
using System.IO;

namespace Logs
{
    public static class DebugLog
    {


        public static void WriteLine(
            string info,
            string function,
            bool isDebug)
        {
            // Returning early means no folder or file is touched when debugging is off.
            if (!isDebug)
                return;

            var row = DateTime.Now.ToString() + "\t" + info + "\t" + function;

            if (!Directory.Exists(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Logs", AppDomain.CurrentDomain.FriendlyName)))
                Directory.CreateDirectory(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Logs", AppDomain.CurrentDomain.FriendlyName));

            // Append mode keeps earlier rows.
            using (StreamWriter writer = new StreamWriter(AppDomain.CurrentDomain.BaseDirectory + "Logs\\" + AppDomain.CurrentDomain.FriendlyName + "\\DebugLog.log", true))
                writer.WriteLine(row);
        }
    }
}
