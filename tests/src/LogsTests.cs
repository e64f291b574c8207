/*
 * Checks that a debug row is written only when its debug flag is set, while an error row is always
 * written.
 */
using System;
using System.IO;
using Logs;
using Xunit;
using static Tests.Helpers;

namespace Tests
{
    public class LogsTests
    {
        [Fact]
        public void DebugRowsOnlyWhenDebuggingErrorRowsAlways()
        {
            // A fresh GUID marks this run's rows, so text left in the logs by earlier runs cannot
            // satisfy the checks.
            string marker = Guid.NewGuid().ToString();
            DebugLog.WriteLine(marker + " off", "test", false);
            DebugLog.WriteLine(marker + " on", "test", true);
            ErrorLog.WriteLine(new Exception(marker), "test");

            string debugLog = File.ReadAllText(ProgramFile("Logs", AppDomain.CurrentDomain.FriendlyName, "DebugLog.log"));
            // A debug row holds the message, a tab and the source.
            Assert.Contains(marker + " on\ttest", debugLog);
            Assert.DoesNotContain(marker + " off", debugLog);
            Assert.Contains(marker, File.ReadAllText(ProgramFile("Logs", AppDomain.CurrentDomain.FriendlyName, "ErrorLog.log")));
        }
    }
}
