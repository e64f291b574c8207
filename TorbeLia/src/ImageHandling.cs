/*
 * Static helpers for re-identifying DICOM files and cleaning up after them. RenameImage first
 * calls createNewUIDs, which swaps the study, series and instance UIDs for freshly generated ones,
 * then overwrites patient ID, name and birth date from the main form's text boxes. The old/new UID
 * fields persist between calls, so files of one original study and series map to the same new UIDs
 * only while they arrive one after another. Other helpers remove the icon sequence, delete a file,
 * mark a study in the database with status -1, and poll the configured temp folder until it is
 * empty.
 */
using System;
using System.IO;
using Dicom;
using Logs;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Data.SqlClient;

namespace TorbeLia
{
    static class ImageHandling
    {

        /// <summary>
        /// Only the most recently seen original UID is remembered, so interleaving studies A, B, A
        /// gives the two runs of A different new study UIDs.
        /// </summary>
        private static string oldStudyUID = "";
        private static string newStudyUID = "";
        private static string oldSeriesUID = "";
        private static string newSeriesUID = "";
        /// <summary>
        /// Reset by each checkTempFolder call; public, so other code can read the progress.
        /// </summary>
        public static int pollCount = 0;
        public static List<Study> studyList = new List<Study>();

        private static DicomUIDGenerator uidGen = new DicomUIDGenerator();

        /// <summary>
        /// Compares the file's study and series UIDs with the last originals seen and either reuses
        /// the stored replacements or generates new ones. Either way the SOP instance UID is always
        /// new.
        /// </summary>
        private static DicomFile createNewUIDs(DicomFile dcm)
        {
            //Check if it is a new exam
            if (dcm.Dataset.Get<string>(DicomTag.StudyInstanceUID) != oldStudyUID)
            {
                oldStudyUID = dcm.Dataset.Get<string>(DicomTag.StudyInstanceUID);
                dcm.Dataset.Add(DicomTag.StudyInstanceUID, uidGen.Generate().UID);
                newStudyUID = dcm.Dataset.Get<string>(DicomTag.StudyInstanceUID);

                // On a new study the series is regenerated too, even if its original series UID
                // matches oldSeriesUID.
                oldSeriesUID = dcm.Dataset.Get<string>(DicomTag.SeriesInstanceUID);
                dcm.Dataset.Add(DicomTag.SeriesInstanceUID, uidGen.Generate().UID);
                newSeriesUID = dcm.Dataset.Get<string>(DicomTag.SeriesInstanceUID);
                dcm.Dataset.Add(DicomTag.SOPInstanceUID, uidGen.Generate().UID);
            }
            else
            {
                //---StudyID
                dcm.Dataset.Add(DicomTag.StudyInstanceUID, newStudyUID);
                //---SeriesID
                if (dcm.Dataset.Get<string>(DicomTag.SeriesInstanceUID) != oldSeriesUID)
                {
                    oldSeriesUID = dcm.Dataset.Get<string>(DicomTag.SeriesInstanceUID);
                    dcm.Dataset.Add(DicomTag.SeriesInstanceUID, uidGen.Generate().UID);
                    newSeriesUID = dcm.Dataset.Get<string>(DicomTag.SeriesInstanceUID);
                }
                else
                {
                    dcm.Dataset.Add(DicomTag.SeriesInstanceUID, newSeriesUID);
                }
                //---InstanceID
                dcm.Dataset.Add(DicomTag.SOPInstanceUID, uidGen.Generate().UID);
            }
            return dcm;
        }

        public static DicomFile RemoveIconSequence(DicomFile dcm)
        {
            dcm.Dataset.Remove(DicomTag.IconImageSequence);
            return dcm;
        }

        public static bool DeleteImage(FileInfo fileinfo, bool toBadobjects)
        {
            try
            {
                // Any attribute set other than exactly Normal (e.g. ReadOnly, Archive) is only
                // reset and reported as false. A second call is needed to actually delete the
                // file.
                if (fileinfo.Attributes != FileAttributes.Normal)
                {
                    fileinfo.Attributes = FileAttributes.Normal;
                    return false;
                }
                else
                {
                    fileinfo.Delete();
                    return true;
                }
            }
            catch (Exception ex)
            {
                // Failures are logged and reported as false, never rethrown.
                ErrorLog.WriteLine(ex, "DeleteImage");
                return false;
            }
        }

        //Change all datas in the datafiles to the given ones
        public static DicomFile RenameImage(DicomFile dcm, frmMain main)
        {
            // Must run before the patient fields change, since it relies on the shared UID state
            // from earlier files.
            dcm = createNewUIDs(dcm);

            DebugLog.WriteLine("old PatientID: " + dcm.Dataset.Get<string>(DicomTag.PatientID), "btnRename_Click", Options.IsDebug);
            dcm.Dataset.Add(DicomTag.PatientID, main.txtID.Text);
            DebugLog.WriteLine("new PatientID: " + dcm.Dataset.Get<string>(DicomTag.PatientID), "btnRename_Click", Options.IsDebug);
            DebugLog.WriteLine("old PatientName: " + dcm.Dataset.Get<string>(DicomTag.PatientName), "btnRename_Click", Options.IsDebug);
            // The name is written as DICOM person-name components Family^Given, with ^Middle
            // appended only when a middle name is given.
            if (main.txtMiddleName.Text == "")
            {
                dcm.Dataset.Add(DicomTag.PatientName, main.txtNachname.Text + "^" + main.txtVorname.Text);
            }
            else
            {
                dcm.Dataset.Add(DicomTag.PatientName, main.txtNachname.Text + "^" + main.txtVorname.Text + "^" + main.txtMiddleName.Text);
            }
            DebugLog.WriteLine("new PatientName: " + dcm.Dataset.Get<string>(DicomTag.PatientName), "btnRename_Click", Options.IsDebug);

            // The old birth date is logged as it stands, since it need not be a valid date.
            DebugLog.WriteLine("old PatientDOB: " + dcm.Dataset.Get<string>(DicomTag.PatientBirthDate), "btnRename_Click", Options.IsDebug);
            // Convert.ToDateTime parses with the current culture and throws on unparseable text.
            // Nothing here catches it, so the exception reaches the caller.
            dcm.Dataset.Add(DicomTag.PatientBirthDate, Convert.ToDateTime(main.txtBday.Text));
            DebugLog.WriteLine("new PatientDOB: " + dcm.Dataset.Get<DateTime>(DicomTag.PatientBirthDate).ToShortDateString(), "btnRename_Click", Options.IsDebug);

            DebugLog.WriteLine("#####Finish Change Information####### ", "btnRename_Click", Options.IsDebug);
            return dcm;
        }

        public static void hideStudy(string studyUID)
        {
            try
            {
                using (SqlConnection con = new SqlConnection())
                {
                    con.ConnectionString = "Data Source=" + Options.RemoteIP + "\\VARIOSQLEXPRESS;Initial Catalog=SSTDB2;User id=<DB_USER>;Password=<DB_PASSWORD>;";
                    con.Open();
                    SqlCommand myCommandUpdate = new SqlCommand("Update tblStudies SET FkeyStatusID = -1 WHERE StudyUID = @studyUID", con);
                    // A null UID becomes an empty string, so the command always gets a parameter
                    // value and matches no real study.
                    myCommandUpdate.Parameters.AddWithValue("@studyUID", studyUID ?? string.Empty);
                    myCommandUpdate.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                // Connection or SQL errors are logged and swallowed, so the caller cannot tell
                // whether the study was hidden.
                ErrorLog.WriteLine(ex, "Hide Study");
            }
        }

        public static bool checkTempFolder()
        {
            // Each call gets its own 5000 polls of 200 ms (about 1000 s).
            pollCount = 0;
            while (true)
            {
                // The outer loop never repeats, because the inner loop is followed by return
                // false.
                while (pollCount < 5000)
                {
                    // The config is re-read on every poll. Only files directly in the folder
                    // count; subfolders are ignored.
                    if (Directory.GetFiles(confighandler.confighandling.readConfig("TorbeLia", "applicationSettings", "TorbeLia.MainSettings", "tempFolder")).Count() < 1)
                        return true;
                    Thread.Sleep(200);
                    pollCount++;
                } return false;
            }
        }
    }
}
