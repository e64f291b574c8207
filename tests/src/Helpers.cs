/*
 * Helpers that the test classes import statically: they make unique scratch folders, write small
 * DICOM files, change single tags in them and read one value from a SQLite database file. The
 * DICOM files carry only the UIDs, the modality and optional patient tags, so each test steers the
 * programs through these arguments.
 */
using System;
using System.IO;
using Dicom;
using Mono.Data.Sqlite;
using Xunit;

// The programs share static state, the working folder and the helper processes.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    static class Helpers
    {
        public static string NewFolder()
        {
            // Each call makes a new folder named by a fresh GUID, so no two tests share files; the
            // caller deletes it.
            string folder = Path.Combine(Path.GetTempPath(), "TorbeLiaTests", Guid.NewGuid().ToString());
            Directory.CreateDirectory(folder);
            return folder;
        }

        public static string ProgramFile(params string[] parts)
        {
            // Resolves the parts against the test run's base directory, where the Database and
            // Logs folders are looked up.
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Path.Combine(parts));
        }

        public static string WriteDicom(string folder, string name, string studyUID, string seriesUID, string sopUID, string patientName = "Doe^John", string modality = "CT")
        {
            var dcm = new DicomFile();
            dcm.Dataset.Add(DicomTag.SOPClassUID, "1.2.840.10008.5.1.4.1.1.7");
            dcm.Dataset.Add(DicomTag.SOPInstanceUID, sopUID);
            dcm.Dataset.Add(DicomTag.StudyInstanceUID, studyUID);
            dcm.Dataset.Add(DicomTag.SeriesInstanceUID, seriesUID);
            dcm.Dataset.Add(DicomTag.Modality, modality);
            // An empty icon sequence; the rename test checks that renaming removes it.
            dcm.Dataset.Add(DicomTag.IconImageSequence, "");
            // A null patient name leaves out all three patient tags, so the programs must use
            // their defaults.
            if (patientName != null)
            {
                dcm.Dataset.Add(DicomTag.PatientName, patientName);
                dcm.Dataset.Add(DicomTag.PatientID, "P1");
                dcm.Dataset.Add(DicomTag.PatientBirthDate, new DateTime(1950, 1, 2));
            }
            string path = Path.Combine(folder, name);
            dcm.Save(path);
            return path;
        }

        /// <summary>
        /// Adds or replaces one tag with a raw string and saves over the same file, so a test can
        /// put a value in a form that is no DICOM value.
        /// </summary>
        public static string Change(string path, DicomTag tag, string value)
        {
            DicomFile dcm = DicomFile.Open(path);
            dcm.Dataset.Add(tag, value);
            dcm.Save(path);
            return path;
        }

        public static string Query(string database, string sql)
        {
            using (var connection = new SqliteConnection("Data Source=" + database))
            {
                connection.Open();
                // Opens a connection for a single statement and returns the first column of the
                // first row as text; the using block closes the connection.
                return Convert.ToString(new SqliteCommand(sql, connection).ExecuteScalar());
            }
        }
    }
}
