/*
 * Drives the image-registering program through its checkFile method, with the program's fields
 * pointed at a scratch temp folder, images folder and database copy. Each test drops files into
 * the temp folder, runs checkFile on them, and then checks the row counts, the files moved under
 * the images folder and the files left behind. Main is only called by reflection, to check how it
 * ends without an argument or without its database.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using Dicom;
using Xunit;
using static Tests.Helpers;

namespace Tests
{
    public class SyveViaTests : IDisposable
    {
        readonly string folder = NewFolder();
        readonly string database;
        readonly SyveVia.Program program;

        public SyveViaTests()
        {
            // A copy of the program's empty local database, and the fields set as Main sets them.
            database = Path.Combine(folder, "localDB.mdb");
            // Each test gets its own copy of the database, so registrations never reach the shared
            // file.
            File.Copy(ProgramFile("Database", "localDB.mdb"), database);
            // The three tables are emptied, so every count in Rows starts from zero.
            Query(database, "DELETE FROM tblImages; DELETE FROM tblStudies; DELETE FROM tblPatienten");
            program = new SyveVia.Program
            {
                tempFolder = Path.Combine(folder, "Temp"),
                imageFolder = Path.Combine(folder, "Images"),
                connectionString = "Provider=Microsoft.Jet.OLEDB.4.0; data source=" + database,
                dateTimeFormat = "dd.MM.yyyy",
                isDebug = false,
            };
            // Only the temp folder is made here; the tests place their input files in it.
            Directory.CreateDirectory(program.tempFolder);
        }

        public void Dispose()
        {
            // Recursive, so the stored images and the database copy go with it.
            Directory.Delete(folder, true);
        }

        /// <summary>
        /// Where a registered file ends up: a folder named by the study UID under the images
        /// folder.
        /// </summary>
        string Stored(string studyUID, string name)
        {
            return Path.Combine(program.imageFolder, studyUID, name);
        }

        string Rows()
        {
            // Counts of patients, studies and images, joined by spaces; for example "1 1 2" means
            // one patient, one study and two images.
            return Query(database, "SELECT (SELECT count(*) FROM tblPatienten) || ' ' || (SELECT count(*) FROM tblStudies) || ' ' || (SELECT count(*) FROM tblImages)");
        }

        [Fact]
        public void StartEndsWithoutArgumentOrWithoutDatabase()
        {
            MethodInfo main = typeof(SyveVia.Program).GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static);
            string log = ProgramFile("Logs", AppDomain.CurrentDomain.FriendlyName, "DebugLog.log");
            main.Invoke(null, new object[] { new string[0] });
            Assert.Contains("no argument call from main Program", File.ReadAllText(log));

            string databaseFolder = ProgramFile("Database");
            // Moving the Database folder away makes Main find no database; the finally block moves
            // it back, so later tests still find it.
            Directory.Move(databaseFolder, databaseFolder + ".away");
            try
            {
                main.Invoke(null, new object[] { new[] { "TorbeLia" } });
            }
            finally
            {
                Directory.Move(databaseFolder + ".away", databaseFolder);
            }
            Assert.Contains("Database not found", File.ReadAllText(log));
        }

        [Fact]
        public void RegistersPatientStudyAndImagesOnceAndDeletesADuplicate()
        {
            // The stored file is renamed to its SOP instance UID and keeps its extension, so a.dcm
            // becomes 1.2.3.1.1.dcm and b.sr becomes 1.2.3.1.2.sr.
            program.checkFile(WriteDicom(program.tempFolder, "a.dcm", "1.2.3", "1.2.3.1", "1.2.3.1.1", "Doe^Jane^Ann"));
            Assert.Equal("1 1 1", Rows());
            program.checkFile(WriteDicom(program.tempFolder, "b.sr", "1.2.3", "1.2.3.1", "1.2.3.1.2", "Doe^Jane^Ann"));
            // Same SOP instance UID as a.dcm while overwrite is off: no new row, and the copy is
            // removed from the temp folder.
            program.checkFile(WriteDicom(program.tempFolder, "again.dcm", "1.2.3", "1.2.3.1", "1.2.3.1.1", "Doe^Jane^Ann"));

            Assert.Equal("1 1 2", Rows());
            Assert.Empty(Directory.GetFiles(program.tempFolder));
            Assert.True(File.Exists(Stored("1.2.3", "1.2.3.1.1.dcm")));
            Assert.True(File.Exists(Stored("1.2.3", "1.2.3.1.2.sr")));
            // The name with three parts is split into last name, first name and second first name.
            Assert.Equal("P1|Doe|Jane|Ann|CT", Query(database, "SELECT PATID1 || '|' || PATNachname || '|' || PATVorname || '|' || PAT2Vorname || '|' || Modality FROM view_Studies JOIN tblPatienten USING (PATID1)"));
        }

        [Fact]
        public void RegistersAnImageWithoutPatientTagsUnderDefaults()
        {
            program.checkFile(WriteDicom(program.tempFolder, "a.dcm", "1.2.3", "1.2.3.1", "1.2.3.1.1", patientName: null));

            // With no patient tags, the patient row gets the ID 0000, last name NO, first name
            // NAME and sex O.
            Assert.Equal("0000|NO|NAME|O", Query(database, "SELECT PATID1 || '|' || PATNachname || '|' || PATVorname || '|' || PatGeschlecht FROM tblPatienten"));
            Assert.True(File.Exists(Stored("1.2.3", "1.2.3.1.1.dcm")));
        }

        [Fact]
        public void DuplicateReplacesTheStoredImageWhenOverwriteIsOn()
        {
            // With overwrite on, the duplicate takes the place of the stored file instead of being
            // deleted, so the stored copy now shows MR and the counts stay "1 1 1".
            program.overwrite = true;
            program.checkFile(WriteDicom(program.tempFolder, "a.dcm", "1.2.3", "1.2.3.1", "1.2.3.1.1", modality: "CT"));
            program.checkFile(WriteDicom(program.tempFolder, "again.dcm", "1.2.3", "1.2.3.1", "1.2.3.1.1", modality: "MR"));

            Assert.Equal("1 1 1", Rows());
            Assert.Empty(Directory.GetFiles(program.tempFolder));
            Assert.Equal("MR", DicomFile.Open(Stored("1.2.3", "1.2.3.1.1.dcm")).Dataset.Get<string>(DicomTag.Modality));
        }

        [Fact]
        public void LeavesAFileThatIsStillBeingWrittenForALaterPoll()
        {
            string path = WriteDicom(program.tempFolder, "a.dcm", "1.2.3", "1.2.3.1", "1.2.3.1.1");
            byte[] whole = File.ReadAllBytes(path), part = whole;
            // Array.Resize makes a new, shorter array for part, so whole keeps every byte; the
            // file loses its last three bytes and reads as unfinished.
            Array.Resize(ref part, whole.Length - 3);
            File.WriteAllBytes(path, part);

            // The cut file is not registered and stays in place; once its whole content is back,
            // the next call registers it.
            program.checkFile(path);
            Assert.Equal("0 0 0", Rows());
            File.WriteAllBytes(path, whole);
            program.checkFile(path);
            Assert.Equal("1 1 1", Rows());
        }

        [Fact]
        public void ImageThatCannotBeReadOrSavedGoesToBadObjectsButWaitsForTheDatabase()
        {
            // A StudyInstanceUID that would put the image outside the images folder.
            program.checkFile(WriteDicom(program.tempFolder, "bad.dcm", "..", "1.2.3.1", "1.2.3.1.1"));

            // The rejected file gets no rows and is moved into a BadObjects folder inside the temp
            // folder.
            Assert.Equal("0 0 0", Rows());
            Assert.True(File.Exists(Path.Combine(program.tempFolder, "BadObjects", "bad.dcm")));

            // Images whose tags cannot all be read, here a study date that is no DICOM date, in a registered study.
            program.checkFile(WriteDicom(program.tempFolder, "good.dcm", "1.2.3", "1.2.3.1", "1.2.3.1.1"));
            // Two such images in turn, so both the first and the second move into BadObjects are
            // checked.
            foreach (string sopUID in new[] { "1.2.3.1.2", "1.2.3.1.3" })
            {
                program.checkFile(Change(WriteDicom(program.tempFolder, sopUID + ".dcm", "1.2.3", "1.2.3.1", sopUID), DicomTag.StudyDate, "2024.01.05"));
                Assert.True(File.Exists(Path.Combine(program.tempFolder, "BadObjects", sopUID + ".dcm")));
            }
            // Only good.dcm was registered.
            Assert.Equal("1 1 1", Rows());

            // Without a database connection an image waits in the temp folder for a later poll.
            program.connectionString = program.connectionString.Replace("localDB.mdb", "missing.mdb");
            string waiting = WriteDicom(program.tempFolder, "waiting.dcm", "1.2.4", "1.2.4.1", "1.2.4.1.1");
            program.checkFile(waiting);
            Assert.True(File.Exists(waiting));
        }

        [Fact]
        public void MovesPresentationStateAndBitmapIntoTheirStudyFolder()
        {
            program.checkFile(WriteDicom(program.tempFolder, "a.dcm", "1.2.3", "1.2.3.1", "1.2.3.1.1"));
            // A presentation state keeps its own file name and goes into the folder of its study,
            // even though its series was never registered.
            program.checkFile(WriteDicom(program.tempFolder, "state.pr", "1.2.3", "1.2.3.9", "1.2.3.9.1"));
            string bitmap = Path.Combine(program.tempFolder, "1.2.3.1.1.bmp");
            File.WriteAllBytes(bitmap, new byte[] { 0x42, 0x4D });
            // A bitmap named by the SOP UID of a stored image follows that image into its study
            // folder.
            program.checkFile(bitmap);
            // A presentation state whose study is unknown stays in the temp folder.
            program.checkFile(WriteDicom(program.tempFolder, "unknown.pr", "9.9.9", "9.9.9.1", "9.9.9.1.1"));
            // A presentation state that stays locked is left for a later poll.
            string locked = WriteDicom(program.tempFolder, "locked.pr", "1.2.3", "1.2.3.9", "1.2.3.9.2");
            // FileShare.None blocks every other open while the stream lives, so checkFile runs on
            // another thread and must return within 20 seconds instead of waiting for the lock.
            using (new FileStream(locked, FileMode.Open, FileAccess.Read, FileShare.None))
            {
                var poll = new Thread(() => program.checkFile(locked));
                poll.Start();
                Assert.True(poll.Join(20000));
            }
            // After the stream is closed, the same call moves the file.
            program.checkFile(locked);

            Assert.True(File.Exists(Stored("1.2.3", "state.pr")) && File.Exists(Stored("1.2.3", "locked.pr")));
            Assert.True(File.Exists(Stored("1.2.3", "1.2.3.1.1.bmp")));
            // unknown.pr is the only file left in the temp folder.
            Assert.Equal(new[] { Path.Combine(program.tempFolder, "unknown.pr") }, Directory.GetFiles(program.tempFolder));
        }
    }
}
