/*
 * Tests for the renaming program. One test drives the main form end to end: it starts two helper
 * processes, renames a selected study on disk and in the database, and stops the processes again.
 * The other tests call ImageHandling and Options directly: UID renaming across several images,
 * patient name and birth date, file deletion, temp folder polling, stopping the processes and
 * hiding a study in a second database. The working directory is moved to a scratch folder, because
 * the settings resolve Temp and Images against it.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Dicom;
using TorbeLia;
using Xunit;
using static Tests.Helpers;

namespace Tests
{
    public class TorbeLiaTests : IDisposable
    {
        // The settings name Temp and Images relative to the working folder.
        readonly string folder = NewFolder();
        readonly string previousFolder = Directory.GetCurrentDirectory();

        public TorbeLiaTests()
        {
            // Every relative path in these tests, including "." for WriteDicom, now points into
            // the scratch folder.
            Directory.SetCurrentDirectory(folder);
            Directory.CreateDirectory("Temp");
        }

        public void Dispose()
        {
            // The old working directory comes back first, so the scratch folder is no longer the
            // current directory when it is deleted.
            Directory.SetCurrentDirectory(previousFolder);
            Directory.Delete(folder, true);
        }

        static Process Helper(string name)
        {
            // Reads a private static Process field of Options by reflection, so tests can see the
            // processes the program starts.
            return (Process)typeof(Options).GetField(name, BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        }

        /// <summary>
        /// Fills the patient fields that RenameImage reads from the form; the birth date is typed
        /// in year-month-day form.
        /// </summary>
        static frmMain FormWith(string middleName)
        {
            var form = new frmMain();
            form.txtID.Text = "P9";
            form.txtNachname.Text = "Roe";
            form.txtVorname.Text = "Jane";
            form.txtMiddleName.Text = middleName;
            form.txtBday.Text = "1980-02-01";
            return form;
        }

        [Fact]
        public void RenamesASelectedStudyThroughTheHelpersItStartsAndStops()
        {
            string database = ProgramFile("Database", "localDB.mdb");
            // The rename writes into the program's own database file, so a backup is made and put
            // back in the finally block.
            File.Copy(database, "localDB.backup");
            string original = Path.Combine("Images", "1.2.3");
            Directory.CreateDirectory(original);
            WriteDicom(original, "a.dcm", "1.2.3", "1.2.3.1", "1.2.3.1.1");
            WriteDicom(original, "b.dcm", "1.2.3", "1.2.3.2", "1.2.3.2.1");
            Process syveVia, receiver;
            try
            {
                using (frmMain form = FormWith(""))
                {
                    // Showing the form starts both helper processes, which must still be running.
                    form.Show();
                    syveVia = Helper("SyveVia");
                    receiver = Helper("DALTATOReceiver");
                    Assert.False(syveVia.HasExited || receiver.HasExited);
                    var studies = (ListBox)form.Controls["lstStudies"];
                    studies.SelectedIndex = 0;

                    ((Button)form.Controls["btnRename"]).PerformClick();

                    // After renaming, only one study folder is left; its name is the new study
                    // UID, and the list shows it.
                    string renamed = Directory.GetDirectories("Images").Single();
                    Assert.Equal(Path.GetFileName(renamed), studies.Items.Cast<object>().Single().ToString());
                    Assert.Empty(Directory.GetFiles("Temp"));
                    var files = Directory.GetFiles(renamed).Select(DicomFile.Open).ToList();
                    Assert.Equal(2, files.Count);
                    foreach (DicomFile file in files)
                    {
                        Assert.Equal("P9", file.Dataset.Get<string>(DicomTag.PatientID));
                        Assert.Equal("Roe^Jane", file.Dataset.Get<string>(DicomTag.PatientName));
                        Assert.Equal(new DateTime(1980, 2, 1), file.Dataset.Get<DateTime>(DicomTag.PatientBirthDate));
                        Assert.Equal(Path.GetFileName(renamed), file.Dataset.Get<string>(DicomTag.StudyInstanceUID));
                        Assert.False(file.Dataset.Contains(DicomTag.IconImageSequence));
                    }
                    form.Close();
                }
                // Closing the form must stop both helpers within five seconds each.
                Assert.True(syveVia.WaitForExit(5000) && receiver.WaitForExit(5000));
            }
            finally
            {
                File.Copy("localDB.backup", database, true);
            }
        }

        [Fact]
        public void RenameGivesEachStudyAndSeriesOneNewUID()
        {
            using (frmMain form = FormWith(""))
            {
                // Images 0 and 1 share study and series, image 2 shares only the study, and image
                // 3 has another study but the same old series UID as image 2.
                string[][] source = { new[] { "7.1", "7.1.1" }, new[] { "7.1", "7.1.1" }, new[] { "7.1", "7.1.2" }, new[] { "7.2", "7.1.2" } };
                var renamed = source.Select((uids, i) => ImageHandling.RenameImage(DicomFile.Open(WriteDicom(".", i + ".dcm", uids[0], uids[1], "7.9." + i)), form).Dataset).ToList();
                string[] studies = renamed.Select(d => d.Get<string>(DicomTag.StudyInstanceUID)).ToArray();
                string[] series = renamed.Select(d => d.Get<string>(DicomTag.SeriesInstanceUID)).ToArray();

                // Old study 7.1 gets one new UID for images 0 to 2, and 7.2 gets a different new
                // UID, so there are two distinct values.
                Assert.Equal(2, studies.Distinct().Count());
                Assert.True(studies[0] == studies[2] && studies[2] != studies[3] && studies[3] != "7.2");
                // Three distinct series: images 0 and 1 share one, and images 2 and 3 get
                // different new UIDs even though their old series UID is the same, because they
                // lie in different studies.
                Assert.Equal(3, series.Distinct().Count());
                Assert.True(series[0] == series[1] && series[1] != "7.1.1");
                // Each image gets its own new SOP instance UID, none of them beginning with the
                // old 7.9. prefix.
                Assert.Equal(4, renamed.Select(d => d.Get<string>(DicomTag.SOPInstanceUID)).Where(uid => !uid.StartsWith("7.9.")).Distinct().Count());
            }
        }

        [Fact]
        public void RenameAddsTheMiddleNameOnlyWhenGiven()
        {
            // Both runs write a.dcm; the second overwrites the first.
            foreach (string middleName in new[] { "", "Ann" })
            {
                using (frmMain form = FormWith(middleName))
                {
                    DicomFile dcm = ImageHandling.RenameImage(DicomFile.Open(WriteDicom(".", "a.dcm", "8.1", "8.1.1", "8.1.1.1")), form);
                    Assert.Equal(middleName == "" ? "Roe^Jane" : "Roe^Jane^Ann", dcm.Dataset.Get<string>(DicomTag.PatientName));
                }
            }
            // An old birth date that is no DICOM date is replaced too.
            using (frmMain form = FormWith(""))
            {
                DicomFile dcm = ImageHandling.RenameImage(DicomFile.Open(Change(WriteDicom(".", "b.dcm", "8.1", "8.1.1", "8.1.1.2"), DicomTag.PatientBirthDate, "1950.01.02")), form);
                Assert.Equal(new DateTime(1980, 2, 1), dcm.Dataset.Get<DateTime>(DicomTag.PatientBirthDate));
            }
        }

        [Fact]
        public void DeleteImageFirstResetsAttributesAndAsksToBeCalledAgain()
        {
            var file = new FileInfo(WriteDicom(".", "a.dcm", "8.1", "8.1.1", "8.1.1.1"));
            file.Attributes = FileAttributes.ReadOnly;

            // The first call only clears the read-only attribute and returns false, leaving the
            // file; the second call deletes it and returns true.
            Assert.False(ImageHandling.DeleteImage(file, false));
            Assert.True(File.Exists(file.FullName));
            Assert.True(ImageHandling.DeleteImage(file, false));
            Assert.False(File.Exists(file.FullName));
        }

        [Fact]
        public void EachWaitForTheTempFolderGetsItsOwnPolls()
        {
            // A high count, as left over from an earlier wait, must not make this wait fail; the
            // empty Temp folder gives true.
            ImageHandling.pollCount = 5000;
            Assert.True(ImageHandling.checkTempFolder());
        }

        [Fact]
        public void StopProcessesStopsTheReceiverWhenSyveViaHasAlreadyExited()
        {
            Options.startProcesses();
            Process syveVia = Helper("SyveVia"), receiver = Helper("DALTATOReceiver");
            // The program is killed directly, so stopProcesses has to deal with one process that
            // has already exited.
            syveVia.Kill();
            syveVia.WaitForExit();

            Options.stopProcesses();
            Assert.True(receiver.WaitForExit(5000));
        }

        [Fact]
        public void HideStudyHidesOnlyTheGivenStudyInTheVarioDatabase()
        {
            string vario = Environment.GetEnvironmentVariable("VARIO_DB");
            // VARIO_DB gives the path of a SQLite database that stands in for the second database;
            // both studies start with status 1.
            Query(vario, "DELETE FROM tblStudies; INSERT INTO tblStudies VALUES ('1.2.3', 1), ('1.2.4', 1)");
            Options.loadSettings();

            ImageHandling.hideStudy("1.2.3");
            // An unknown study UID changes no rows, and the call must not throw.
            ImageHandling.hideStudy("9.9.9");
            Assert.Equal("1.2.3 -1, 1.2.4 1", Query(vario, "SELECT group_concat(StudyUID || ' ' || FkeyStatusID, ', ') FROM (SELECT * FROM tblStudies ORDER BY StudyUID)"));
        }

        [Fact]
        public void HideStudyLogsWhenTheServerCannotBeReached()
        {
            string log = ProgramFile("Logs", AppDomain.CurrentDomain.FriendlyName, "ErrorLog.log");
            int before = File.Exists(log) ? File.ReadAllText(log).Length : 0;
            // Nothing is expected to answer on this loopback address, so the call fails and must
            // be logged.
            Options.RemoteIP = "127.0.0.2";

            ImageHandling.hideStudy("1.2.3");
            // Only the text written since the length recorded before the call is checked, so older
            // entries are ignored; the last one must be the Hide Study entry.
            Assert.EndsWith("\tHide Study", File.ReadAllText(log).Substring(before).TrimEnd());
        }
    }
}
