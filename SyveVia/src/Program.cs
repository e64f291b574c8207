/*
 * Runs as an endless poller that watches a temp folder and files incoming DICOM objects into a
 * study-per-folder image store, registering each one in a local Jet database. Main reads the
 * folders and flags from the application's config, then every 500 ms passes each file to
 * checkFile, which picks a handler by extension. A DICOM image goes through readDCMImg to
 * getImageEntries (tags into an ImageInfo), then WriteDBInfo (patient, study and image rows), then
 * SaveDcmImg (moved to imageFolder\StudyUID\ImageUID.ext). Along the way, deleteFromDB undoes rows
 * and DeleteImage sets failures aside. Presentation-state and bitmap files are only moved next to
 * a study or image that is already registered.
 */
using System;
using System.IO;
using System.Threading;

using confighandler;
using System.Data.OleDb;
using System.Reflection;

using Dicom;


using Logs;

namespace SyveVia
{
    class Program
    {
        /// <summary>
        /// This is the folder polled for incoming files. Its BadObjects subfolder receives files
        /// that failed, and that subfolder is never rescanned because only top-level files are
        /// listed.
        /// </summary>
        public string tempFolder; 
        public string connectionString; 
        /// <summary>
        /// Root of the image store; each study gets a subfolder named after its StudyUID.
        /// </summary>
        public string imageFolder;
        /// <summary>
        /// When true, an image whose UID is already in tblImages is stored again and replaces its
        /// file. When false, such a duplicate is deleted.
        /// </summary>
        public bool overwrite;
        /// <summary>
        /// Copied into every ImageInfo built by getImageEntries.
        /// </summary>
        public string dateTimeFormat;
        /// <summary>
        /// Passed to the DebugLog calls; it stays true until the config's debug setting has been
        /// read.
        /// </summary>
        public bool isDebug = true;

        /// <summary>
        /// The first argument is the application name, which selects the config section
        /// AppName.MainSettings. Any failure while reading the settings is logged and ends the
        /// program, as does a missing database file.
        /// </summary>
        static void Main(string[] args)
        {
            var self = new Program();

            try
            {
                /// read App Name from Call
                string AppName; 
                if(args.Length > 0 && args[0] != null)
                {
                    AppName = args[0];
                }
                else
                {
                    // Without an argument no settings can be read, so the program ends here.
                    DebugLog.WriteLine("no argument call from main Program - close program","Main",self.isDebug);
                    return;
                }

                /// read settings from main config
                // The folders as full paths: Mono maps the backslashes that the paths below are
                // built with only in full paths (MONO_IOMAP).
                self.tempFolder = Path.GetFullPath(confighandling.readConfig(AppName, "applicationSettings", AppName + ".MainSettings", "tempFolder"));
                self.imageFolder = Path.GetFullPath(confighandling.readConfig(AppName, "applicationSettings", AppName + ".MainSettings", "imagesFolder"));
                self.dateTimeFormat = confighandling.readConfig(AppName, "applicationSettings", AppName+ ".MainSettings", "dateTimeFormat");

                // The database must be a Database\localDB.mdb file next to the executable, and it
                // is opened through the Jet OLE DB 4.0 provider.
                if (File.Exists(Directory.GetParent(Assembly.GetExecutingAssembly().Location).ToString() + @"\Database" + @"\localDB.mdb"))
                {
                    self.connectionString = ("Provider=Microsoft.Jet.OLEDB.4.0; data source=" + Directory.GetParent(Assembly.GetExecutingAssembly().Location) + @"\Database" + @"\localDB.mdb");
                }
                else 
                {
                    DebugLog.WriteLine("Database not found - closing Program","main", self.isDebug);
                    return;
                }
                // Only the exact string "True" turns the flag on; "true" or any other value leaves
                // it off. The debug flag below follows the same rule.
                if (confighandling.readConfig(AppName, "applicationSettings", AppName + ".MainSettings", "overwrite") == "True")
                {
                    self.overwrite = true;
                }
                else 
                { 
                    self.overwrite = false; 
                }

                if (confighandling.readConfig(AppName, "applicationSettings", AppName + ".MainSettings", "debug") == "True")
                    self.isDebug = true;
                else self.isDebug = false;
            }
            catch (Exception e)
            {
                ErrorLog.WriteLine(e, "main");
                return;
            }
            DebugLog.WriteLine("Program started","main function", self.isDebug);
            

            // The loop never ends. The temp folder is recreated whenever it is missing, and any
            // file that no handler removes is offered again every half second.
            while (true)
            {
                if (!Directory.Exists(self.tempFolder))
                { 
                    Directory.CreateDirectory(self.tempFolder);
                }

                foreach (string f in Directory.GetFiles(self.tempFolder))
                {
                    self.checkFile(f);
                }
                Thread.Sleep(500);
            }
        }

        /// <summary>
        /// Dispatches one file by its extension, ignoring case, and leaves files with any other
        /// extension untouched. Exceptions are logged and printed so that one bad file does not
        /// stop the polling loop.
        /// </summary>
        public void checkFile(string f)
        {
            try
            {
                var fileinfo = new FileInfo(f);
                // A file whose attributes are anything other than exactly Normal (for example
                // Archive or ReadOnly) only has them reset in this round. It is handled on the
                // next poll, 500 ms later.
                if (fileinfo.Attributes != FileAttributes.Normal)
                {
                    fileinfo.Attributes = FileAttributes.Normal;
                    return;
                }
                if (fileinfo.Extension.Equals(".dcm", StringComparison.OrdinalIgnoreCase) ||
                    fileinfo.Extension.Equals(".sr", StringComparison.OrdinalIgnoreCase) ||
                    fileinfo.Extension.Equals(".ot", StringComparison.OrdinalIgnoreCase))
                {
                    readDCMImg(fileinfo);
                }
                else
                {
                    if (fileinfo.Extension.Equals(".pr", StringComparison.OrdinalIgnoreCase))
                    {
                        readPRFile(fileinfo);
                    }
                    if (fileinfo.Extension.Equals(".bmp", StringComparison.OrdinalIgnoreCase))
                    {
                        readBmpFile(fileinfo);
                    }
                }
            }
            catch (Exception e)
            {
                ErrorLog.WriteLine(e, "checkFile");
                Console.WriteLine(e.Message);
            }
        }

        /// <summary>
        /// Takes one DICOM file through parsing, registration and storage, then decides what
        /// happens to the file from the result code of WriteDBInfo.
        /// </summary>
        public void readDCMImg(FileInfo fileinfo)
        {
            DebugLog.WriteLine("Start reading File: " + fileinfo.Name,"readDCMImg", isDebug);
            DicomFile dcmImg;
            // A file that cannot be opened, for example because it is still being written, is left
            // in place and retried on the next poll.
            try
            {
                dcmImg = DicomFile.Open(fileinfo.FullName);
            }
            catch (IOException) 
            {
                return;
            }
            catch (Exception) 
            {
                return;
            }

            ImageInfo ImageInfo = new ImageInfo();

            // Any exception while the tags are copied sends the file to BadObjects before anything
            // is written to the database.
            try
            {
                ImageInfo = getImageEntries(dcmImg, ImageInfo, fileinfo);
                
            }
            catch (Exception e)
            {
                ErrorLog.WriteLine(e, "getImageEntries");
                DebugLog.WriteLine(fileinfo.Name + " not correctly read, Copy to Bad Objects", "readDCMImg", isDebug);
                DeleteImage(fileinfo, true);
                return;
            } 
            // 0 means the rows exist (newly inserted, or kept because overwrite is on). 1 means
            // registration failed, 2 means a duplicate with overwrite off, and -1 means no
            // database connection.
            int writeInfoStatus = WriteDBInfo(ImageInfo);
            switch(writeInfoStatus)
            {
                case 0:
                    DebugLog.WriteLine(fileinfo.Name + " correctly registered. ", "readDCMImg", isDebug);

                    // The file is moved only after its rows are written, so a failed move leaves
                    // rows without a file; the check below removes them.
                    if (!SaveDcmImg(ImageInfo, fileinfo))
                    {
                        DebugLog.WriteLine(fileinfo.Name + " not correctly saved, Copy to Bad Objects", "readDCMImg", isDebug);
                        // With overwrite on, the record may be that of an image stored before; it stays while its file does.
                        if (!File.Exists(ImageInfo.StudyUIDPath + @"\" + ImageInfo.ImageUID + fileinfo.Extension))
                        {
                            deleteFromDB(ImageInfo);
                        }
                        // DeleteImage returns false when it only reset attributes or the move
                        // failed. Up to ten tries, 500 ms apart, give it about 4.5 s to succeed.
                        for (int i = 0; i < 10; i++)
                        {
                            if (DeleteImage(fileinfo, true))
                            {
                                break;
                            }
                            Thread.Sleep(500);
                        }
                    }
                    else DebugLog.WriteLine(fileinfo.FullName + " correctly saved","readDCMImg", true);
                    break;
                case 1: 
                    DebugLog.WriteLine(fileinfo.Name + " not correctly registered, Copy to Bad Objects", "readDCMImg", isDebug);
                    // Removes any patient, study or image rows left by the failed attempt before
                    // the file is set aside.
                    deleteFromDB(ImageInfo);
                    for (int i = 0; i < 10; i++)
                    {
                        if (DeleteImage(fileinfo, true))
                        {
                            break;
                        }
                        Thread.Sleep(500);
                    }
                    break;
                case 2:
                    DebugLog.WriteLine(fileinfo.Name + " already exists. Image will be deleted", "readDCMImg", isDebug);
                    // A duplicate is deleted outright rather than set aside, because tblImages
                    // already holds its UID.
                    for (int i = 0; i < 10; i++)
                    {
                        if (DeleteImage(fileinfo, false))
                        {
                            break;
                        }
                        Thread.Sleep(500);
                    }
                    break;
                case -1: 
                    // No rows were touched and the file stays in the temp folder, so it is retried
                    // on the next poll.
                    DebugLog.WriteLine("No Database connection", "writeDBInfo", isDebug);
                    break;
            }
        }

        /// <summary>
        /// Moves a bitmap into the study folder of the image whose ImageUID equals the bitmap's
        /// file name without its extension. For example, 1.2.3.bmp is filed next to image 1.2.3.
        /// </summary>
        public void readBmpFile(FileInfo fileinfo)
        {
            OleDbConnection connection = null;
            try
            {
                connection = new OleDbConnection(connectionString);
            }
            catch (Exception e)
            {
                ErrorLog.WriteLine(e, "readBmpFile");
                return;
            }
            try
            { 
                connection.Open();
                OleDbCommand cmd = new OleDbCommand("SELECT StudyUIDPath FROM view_Images WHERE ImageUID = ?",connection);
                cmd.Parameters.AddWithValue("@ImageUID", Path.GetFileNameWithoutExtension(fileinfo.FullName));
                // If no image matches yet, or the study folder already has a file of that name,
                // the bitmap stays in the temp folder and is looked up again on every poll.
                if (cmd.ExecuteScalar() != null)
                {
                    DebugLog.WriteLine(fileinfo.Name + " found in DB: " + cmd.ExecuteScalar().ToString(), "ReadBmpFile", true);
                    
                    string BmpPath;
                    BmpPath = cmd.ExecuteScalar().ToString() + @"\" + fileinfo.Name;
                    if (!File.Exists(BmpPath))
                    {
                        fileinfo.MoveTo(BmpPath);
                    }
                    DebugLog.WriteLine("copy " + fileinfo.Name + "in related StudyUIDPath Folder", "ReadBmpFile", true);
                }
                else
                {
                    DebugLog.WriteLine(fileinfo.Name + " not found in DB. Trying next Image", "ReadBMPFile", true);
                }
            }
            catch (Exception e)
            {
                ErrorLog.WriteLine(e, "readBmpFile"); 
            }
            finally
            {
                // Close also runs when Open failed, which OleDbConnection allows for a connection
                // that is not open.
                connection.Close();
            }
        }

        /// <summary>
        /// Moves a presentation-state file into the folder of the study whose StudyUID matches the
        /// file's StudyInstanceUID. If there is no matching study, the file stays and is retried on
        /// every poll.
        /// </summary>
        public void readPRFile(FileInfo fileinfo)
        {
            OleDbConnection connection = null;
            try
            {
                connection = new OleDbConnection(connectionString);
            }
            catch (Exception e)
            {
                ErrorLog.WriteLine(e, "readPRFile");
                return;
            }
            try
            {
                DicomFile dcmImg;
                // A file that stays locked is left for a later poll after ten tries.
                for (int i = 0; ; i++)
                {
                    try
                    {
                        dcmImg = DicomFile.Open(fileinfo.FullName);
                        break;
                    }
                    catch (IOException) when (i < 9)
                    {
                        Thread.Sleep(500); 
                    }
                    catch (Exception e)
                    {
                        ErrorLog.WriteLine(e, "readPRFile");
                        return;
                    }
                }
                
                connection.Open();
                OleDbCommand cmd = new OleDbCommand("SELECT StudyUIDPath FROM view_Studies WHERE StudyUID = ?", connection);
                cmd.Parameters.AddWithValue("@StudyUID", dcmImg.Dataset.Get<string>(DicomTag.StudyInstanceUID) ?? "");
                if (cmd.ExecuteScalar() != null)
                {
                    // MoveTo throws if the target already exists; the catch below logs that and
                    // leaves the file in the temp folder.
                    fileinfo.MoveTo(cmd.ExecuteScalar().ToString() + @"\" + fileinfo.Name);
                }
            }
            catch (Exception e)
            {
                ErrorLog.WriteLine(e, "readPRFile");
            }
            finally
            {
                connection.Close();
            }
        }

        /// <summary>
        /// Copies the DICOM tags used by the database into imageInfo and returns the same object it
        /// was given. Absent tags are passed as null so the property setters supply placeholders or
        /// generated UIDs.
        /// </summary>
        public ImageInfo getImageEntries(DicomFile dcmImg, ImageInfo imageInfo, FileInfo fileInfo)
        {
            string[] patientInfo;
            // PatientName components are separated by '^' in family^given^middle order. "A^B^C"
            // gives LastName A, FirstName B and MiddleName C, while "A" alone leaves FirstName as
            // NO_NAME and MiddleName empty. Without the tag, the last name becomes NO and the
            // first name NAME.
            if (dcmImg.Dataset.Contains(DicomTag.PatientName))
            {
                patientInfo = dcmImg.Dataset.Get<string>(DicomTag.PatientName).Split('^');
            }
            else patientInfo = new string[] { "NO", "NAME" };


            // Split always returns at least one element, so this branch always runs; an empty name
            // still becomes NO_NAME through the setter.
            if (patientInfo.Length > 0)
            {
                imageInfo.LastName = patientInfo[0];
            }
            else { imageInfo.LastName = null; }

            if (patientInfo.Length > 1)
            {
                imageInfo.FirstName = patientInfo[1];
            }
            else { imageInfo.FirstName = null; }

            if (patientInfo.Length > 2)
            {
                imageInfo.MiddleName = patientInfo[2];
            }
            else { imageInfo.MiddleName = null; }


            // A PatientID that is absent or read as null files the patient under ID 0000.
            if (dcmImg.Dataset.Contains(DicomTag.PatientID) && dcmImg.Dataset.Get<string>(DicomTag.PatientID) != null)
            {
                imageInfo.patientID = dcmImg.Dataset.Get<string>(DicomTag.PatientID);
            }
            else imageInfo.patientID = "0000";

            if (dcmImg.Dataset.Contains(DicomTag.PatientSex))
            {
                imageInfo.Sex = dcmImg.Dataset.Get<string>(DicomTag.PatientSex);
            }
            else { imageInfo.Sex = null; }

            imageInfo.DateTimeFormat = dateTimeFormat;

            // A missing birth date, like a missing study date below, becomes the current time,
            // because a DateTime cannot be null.
            if (dcmImg.Dataset.Contains(DicomTag.PatientBirthDate))
            {
                imageInfo.PatientDOB = dcmImg.Dataset.Get<DateTime>(DicomTag.PatientBirthDate);
            }
            else { imageInfo.PatientDOB = DateTime.Now; }



            if (dcmImg.Dataset.Contains(DicomTag.StudyInstanceUID))
            {
                imageInfo.StudyUID = dcmImg.Dataset.Get<string>(DicomTag.StudyInstanceUID);
            }
            else { imageInfo.StudyUID = null; }

            if (dcmImg.Dataset.Contains(DicomTag.StudyDate))
            {
                imageInfo.StudyDate = dcmImg.Dataset.Get<DateTime>(DicomTag.StudyDate);
            }
            else { imageInfo.StudyDate = DateTime.Now; }              

            if (dcmImg.Dataset.Contains(DicomTag.StudyTime))
            {
                imageInfo.StudyTime = dcmImg.Dataset.Get<string>(DicomTag.StudyTime);
            }
            else { imageInfo.StudyTime = null; }

            if (dcmImg.Dataset.Contains(DicomTag.StudyDescription))
            {
                imageInfo.StudyDescription = dcmImg.Dataset.Get<string>(DicomTag.StudyDescription);
            }
            else { imageInfo.StudyDescription = null; }

            if (dcmImg.Dataset.Contains(DicomTag.Modality))
            {
                imageInfo.Modality = dcmImg.Dataset.Get<string>(DicomTag.Modality);
            }
            else { imageInfo.Modality = null; } 

            if (dcmImg.Dataset.Contains(DicomTag.SOPClassUID))
            {
                imageInfo.SOPClassUID = dcmImg.Dataset.Get<string>(DicomTag.SOPClassUID);
            }
            else { imageInfo.SOPClassUID = null; }


            // This must come after the StudyUID assignment so that a generated UID is also used
            // for the folder. For example, imageFolder C:\img and StudyUID 1.2.3 give
            // C:\img\1.2.3.
            imageInfo.StudyUIDPath = imageFolder + @"\" + imageInfo.StudyUID;
            // This is stored as a culture-dependent short date string; WriteDBInfo parses it back
            // with Convert.ToDateTime.
            imageInfo.RegisterDate = DateTime.Now.Date.ToShortDateString();

            if (dcmImg.Dataset.Contains(DicomTag.SOPInstanceUID))
            {
                imageInfo.ImageUID = dcmImg.Dataset.Get<string>(DicomTag.SOPInstanceUID);
            }
            else { imageInfo.ImageUID = null; }

            // The extension is kept with its leading dot, for example ".dcm", and appended to the
            // ImageUID to name the stored file.
            imageInfo.Extension = fileInfo.Extension;

            if (dcmImg.Dataset.Contains(DicomTag.BodyPartExamined))
            {
                imageInfo.Bodypart = dcmImg.Dataset.Get<string>(DicomTag.BodyPartExamined);
            }
            else { imageInfo.Bodypart = null; }

            return imageInfo;
        }

        /// <summary>
        /// Registers the image in three linked tables, reusing rows that already exist: the patient
        /// is looked up by PATID1, the study by StudyUID and the image by ImageUID. Each missing
        /// row is inserted, and its key is then read back to link the next level. The result is -1
        /// if no connection opens, 0 for a new image or an accepted duplicate when overwrite is on,
        /// 2 for a duplicate otherwise, and 1 after any failure.
        /// </summary>
        public int WriteDBInfo(ImageInfo imageInfo)
        {
            OleDbConnection connection = null;
            try
            {
                connection = new OleDbConnection(connectionString);
                connection.Open();
            }
            catch (Exception e)
            {
                ErrorLog.WriteLine(e, "WriteDBInfo");
                return -1;
            }
            try
            {
                string dbPatID = null;
                string dbStudyID;
                OleDbCommand cmd1 = new OleDbCommand("SELECT PATID FROM tblPatienten WHERE PATID1 = ?", connection);
                cmd1.Parameters.AddWithValue("@PATID1", imageInfo.patientID ?? "");
                if (cmd1.ExecuteScalar() == null)
                {
                    string queryString = "Insert into tblPatienten (PATID1, PATNachname, PATVorname, PAT2Vorname, PatGebDatum,PatGeschlecht) values(?, ?, ?, ?, ?, ?)";

                    OleDbCommand cmd2 = new OleDbCommand(queryString, connection);
                    cmd2.Parameters.AddWithValue("@PATID1", imageInfo.patientID ?? "");
                    cmd2.Parameters.AddWithValue("@PATNachname", imageInfo.LastName ?? "");
                    cmd2.Parameters.AddWithValue("@PATVorname", imageInfo.FirstName ?? "");
                    cmd2.Parameters.AddWithValue("@PAT2Vorname", imageInfo.MiddleName ?? "");
                    cmd2.Parameters.AddWithValue("@PatGebDatum", imageInfo.PatientDOB.ToShortDateString());
                    cmd2.Parameters.AddWithValue("@PatGeschlecht", imageInfo.Sex ?? "");
                    DebugLog.WriteLine("EXECUTE: " + queryString,"WriteDBInfo", isDebug);

                    cmd2.ExecuteNonQuery();
                }
                // Running the lookup again after the insert yields the new row's PATID, which
                // becomes the study's FkeyPATID.
                dbPatID = cmd1.ExecuteScalar().ToString();

                OleDbCommand cmd3 = new OleDbCommand("SELECT STUDYID FROM tblStudies WHERE StudyUID = ?", connection);
                cmd3.Parameters.AddWithValue("@StudyUID", imageInfo.StudyUID ?? "");
                if (cmd3.ExecuteScalar() == null )
                {
                    string queryString = "Insert into tblStudies (FkeyPATID, StudyDate, StudyTime, Modality, StudyDescription, StudyUID, StudyUIDPath, RegisterDate) values(?, ?, ?, ?, ?, ?, ?, ?)";
                    OleDbCommand cmd4 = new OleDbCommand(queryString, connection);
                    cmd4.Parameters.AddWithValue("@FkeyPATID", dbPatID);
                    cmd4.Parameters.AddWithValue("@StudyDate", imageInfo.StudyDate.ToShortDateString());
                    // Reformats whatever the StudyTime setter stored, including its
                    // culture-formatted fallback, as HH:mm:ss.
                    cmd4.Parameters.AddWithValue("@StudyTime", Convert.ToDateTime(imageInfo.StudyTime).ToString("HH:mm:ss"));
                    cmd4.Parameters.AddWithValue("@Modality", imageInfo.Modality ?? "");
                    cmd4.Parameters.AddWithValue("@StudyDescription", imageInfo.StudyDescription ?? "");
                    cmd4.Parameters.AddWithValue("@StudyUID", imageInfo.StudyUID ?? "");
                    cmd4.Parameters.AddWithValue("@StudyUIDPath", imageInfo.StudyUIDPath ?? "");
                    cmd4.Parameters.AddWithValue("@RegisterDate", Convert.ToDateTime(imageInfo.RegisterDate).ToShortDateString());
                    DebugLog.WriteLine("EXECUTE : " + queryString, "WriteDBInfo", isDebug);
                    cmd4.ExecuteNonQuery();
                }
                // The same read-back for the study key, which becomes the image's FkeyStudyID.
                dbStudyID = cmd3.ExecuteScalar().ToString();

                OleDbCommand cmd5 = new OleDbCommand("SELECT * FROM tblImages WHERE ImageUID = ?", connection);
                cmd5.Parameters.AddWithValue("@ImageUID", imageInfo.ImageUID ?? "");
                // An existing image row is left unchanged in both cases; with overwrite on, only
                // the stored file is replaced, by SaveDcmImg.
                if (cmd5.ExecuteScalar() == null)
                {
                    string queryString = "Insert into tblImages (ImageUID, Extension, Bodypart, FkeyStudyID) values(?, ?, ?, ?)";
                    OleDbCommand cmd6 = new OleDbCommand(queryString, connection);
                    cmd6.Parameters.AddWithValue("@ImageUID", imageInfo.ImageUID ?? "");
                    cmd6.Parameters.AddWithValue("@Extension", imageInfo.Extension ?? "");
                    cmd6.Parameters.AddWithValue("@Bodypart", imageInfo.Bodypart ?? "");
                    cmd6.Parameters.AddWithValue("@FkeyStudyID", dbStudyID);
                    DebugLog.WriteLine("EXECUTE: " + queryString, "WriteDBInfo", isDebug);
                    cmd6.ExecuteNonQuery();
                }
                else
                {
                    if(overwrite == true)
                    {
                        return 0;
                    }
                    else return 2;
                }

                
                Console.WriteLine("Inserted");
                return 0;

            }
            catch (Exception e1)
            {
                // The rollback removes the image row and then any study or patient row that no
                // image or study refers to any more, so a partly written registration does not
                // stay behind.
                deleteFromDB(imageInfo);
                ErrorLog.WriteLine(e1, "WriteDBInfo");
                Console.WriteLine(e1.GetType());
                Console.WriteLine(e1.Message);
                Console.Write(e1.StackTrace);
                
                return 1;
            }
            finally
            {
                // The finally block also runs after the return statements above, so the connection
                // is closed on every path after Open.
                connection.Close();
            }
        }

        /// <summary>
        /// Removes an image row and then works upward. The study row goes only when view_Images
        /// shows no image left for its StudyUID, and the patient row only when view_Studies shows
        /// no study left for its PATID1. The image must be deleted first so those counts no longer
        /// include it. Errors are logged and not passed on, so callers cannot tell whether anything
        /// was removed.
        /// </summary>
        public void deleteFromDB(ImageInfo imageinfo)
        {
            try
            {
                using (OleDbConnection connection = new OleDbConnection(connectionString))
                {
                    OleDbCommand cmd1 = new OleDbCommand("DELETE FROM tblImages WHERE ImageUID = ?", connection);
                    cmd1.Parameters.AddWithValue("@ImageUID", imageinfo.ImageUID ?? "");
                    connection.Open();
                    cmd1.ExecuteNonQuery();
                    OleDbCommand cmd2 = new OleDbCommand("SELECT count(*) FROM view_Images WHERE StudyUID = ?", connection);
                    cmd2.Parameters.AddWithValue("@StudyUID", imageinfo.StudyUID ?? "");
                    if (Convert.ToInt32(cmd2.ExecuteScalar()) < 1)
                    {
                        OleDbCommand cmd3 = new OleDbCommand("DELETE FROM tblStudies WHERE StudyUID = ?", connection);
                        cmd3.Parameters.AddWithValue("@StudyUID", imageinfo.StudyUID ?? "");
                        cmd3.ExecuteNonQuery();
                        OleDbCommand cmd4 = new OleDbCommand("SELECT count(*) FROM view_Studies WHERE PATID1 = ?", connection);
                        cmd4.Parameters.AddWithValue("@PATID1", imageinfo.patientID ?? "");
                        if (Convert.ToInt32(cmd4.ExecuteScalar()) < 1)
                        {
                            OleDbCommand cmd5 = new OleDbCommand("DELETE FROM tblPatienten WHERE PATID1 = ?", connection);
                            cmd5.Parameters.AddWithValue("@PATID1", imageinfo.patientID ?? "");
                            cmd5.ExecuteNonQuery();
                        }

                    }
                    connection.Close();
                }
            }
            catch (Exception e1)
            {
                ErrorLog.WriteLine(e1, "DeleteImagesFromDB");
            }
            
        }

        /// <summary>
        /// Moves the incoming file to imageFolder\StudyUID\ImageUID plus its extension, creating
        /// folders as needed. It returns false on any error so that readDCMImg can set the file
        /// aside.
        /// </summary>
        public bool SaveDcmImg(ImageInfo imageinfo, FileInfo fileInfo)
        {
            try
            {
                if (!Directory.Exists(imageFolder))
                {
                    Directory.CreateDirectory(imageFolder);
                }
                string path = imageFolder + @"\" + imageinfo.StudyUID;
                string target = path + @"\" + imageinfo.ImageUID + fileInfo.Extension;
                // Both UIDs come from the file's tags, so a value containing .. or separators
                // could resolve outside the store. Both levels are checked before any study folder
                // is created.
                if (!IsInsideFolder(imageFolder, path) || !IsInsideFolder(path, target))
                {
                    throw new IOException("Target path is outside the image folder: " + target);
                }
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }
                
                // With overwrite off, an existing target is kept and true is still returned, which
                // leaves the incoming file in the temp folder.
                if (!File.Exists(path + @"\" + imageinfo.ImageUID + fileInfo.Extension))
                {
                    fileInfo.MoveTo(path + @"\" + imageinfo.ImageUID + fileInfo.Extension);
                }
                else
                {
                    if (overwrite == true)
                    {
                        // The old file is deleted first because MoveTo does not replace an
                        // existing target.
                        File.Delete(path + @"\" + imageinfo.ImageUID + fileInfo.Extension);
                        Thread.Sleep(10);
                        fileInfo.MoveTo(path + @"\" + imageinfo.ImageUID + fileInfo.Extension);
                    }
                }
                return true;
            }
            catch (Exception e)
            {
                ErrorLog.WriteLine(e, "SaveDCMImg");
                return false;
            }


        }

        /// <summary>
        /// Example on Windows: base C:\img becomes C:\img\, so C:\img\1.2 passes. C:\img2\x fails
        /// on the trailing separator, and C:\img itself fails the length check. Case is ignored in
        /// the comparison.
        /// </summary>
        private static bool IsInsideFolder(string baseFolder, string path)
        {
            // Backslashes count as separators on every platform, since the paths are built with them.
            string basePath = Path.GetFullPath(baseFolder.Replace('\\', Path.DirectorySeparatorChar)).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string fullPath = Path.GetFullPath(path.Replace('\\', Path.DirectorySeparatorChar));
            return fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase) && fullPath.Length > basePath.Length;
        }

        /// <summary>
        /// Either moves the file into tempFolder\BadObjects or deletes it, returning false when the
        /// caller should try again.
        /// </summary>
        public bool DeleteImage(FileInfo fileinfo, bool toBadobjects)
        {
            try
            {
                // As in checkFile, a file that is not exactly Normal only has its attributes
                // reset, and false is returned so the caller's next retry can proceed.
                if (fileinfo.Attributes != FileAttributes.Normal)
                {
                    fileinfo.Attributes = FileAttributes.Normal;
                    return false;
                }

                if (toBadobjects)
                {
                    if (!Directory.Exists(tempFolder + @"\BadObjects"))
                    {
                        Directory.CreateDirectory(tempFolder + @"\BadObjects");
                    }
                    // If BadObjects already holds a file of that name, nothing is moved but true
                    // is still returned, so the file stays in the temp folder.
                    if (!File.Exists(tempFolder + @"\BadObjects\" + fileinfo.Name))
                    {
                        fileinfo.MoveTo(tempFolder + @"\BadObjects\" + fileinfo.Name);
                    }
                    return true;
                }
                else
                { 
                    fileinfo.Delete();
                    return true;
                }
                
            }
            catch (Exception e)
            {
                // Logged with the flag set to true, regardless of isDebug.
                DebugLog.WriteLine(fileinfo.Name + " could not be deleted after registering", "file_Check", true);
                ErrorLog.WriteLine(e, "DeleteImage");
                return false;
            }
        }
    }
}
