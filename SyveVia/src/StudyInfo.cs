/*
 * Adds study-level fields on top of PatientInfo and is itself extended by ImageInfo. Its setters
 * normalise values as they are assigned: a null StudyUID becomes a generated UID, StudyTime is
 * reformatted to HH:mm:ss, and a missing description or modality gets a placeholder. StudyUIDPath
 * and RegisterDate are filled in by the caller, not derived here.
 */
using System;
using System.Data.OleDb;

namespace SyveVia
{
    public class StudyInfo : PatientInfo
    {
        private DateTime studyDate;
        private string studyUID;
        private string studyTime, studyDescription, modality;

        Dicom.DicomUIDGenerator uid = new Dicom.DicomUIDGenerator();

        /// <summary>
        /// modality is left null here, while the other strings start empty and the date starts as
        /// the current time.
        /// </summary>
        public StudyInfo()
            : base()
        {
            studyUID = "";
            studyDate = DateTime.Now;
            studyTime = "";
            studyDescription = "";
        }
        
        /// <summary>
        /// Goes through the StudyTime setter with a long time string, which matches none of its
        /// DICOM formats, so the setter's fallback stores the current time anyway.
        /// </summary>
        public StudyInfo(string newStudyUID)
        {
            studyUID = newStudyUID;
            studyDate = DateTime.Now;
            StudyTime = DateTime.Now.ToLongTimeString();
        }

        public void newStudyInfo(string newStudyUID)
        {
            studyUID = newStudyUID;
            studyDate = DateTime.Now;
            StudyTime = DateTime.Now.ToLongTimeString();
        }


        public DateTime StudyDate
        {
            get
            {
                return studyDate;
            }
            set
            {
                studyDate = value;
            }
        }

        public string StudyUID
        {
            get
            {
                return studyUID;
            }
            set
            {
                // A generated UID keeps the study folder name and the tblStudies key non-null even
                // when the file had no StudyInstanceUID.
                if(value == null)
                {
                    studyUID = uid.Generate().ToString();
                }
                else studyUID = value;
            }
        }
        
        public string StudyTime
        {
            get
            {
                return studyTime;
            }
            set
            {
                // Example: "143025.5" becomes "14:30:25" and "0930" becomes "09:30:00". Null or
                // any other form throws inside ParseExact, and the setter falls back to the
                // current time in the culture's long time format.
                try
                {
                    // The forms that a DICOM time takes, with or without fractional seconds.
                    DateTime parsedTime = DateTime.ParseExact(value, new[] { "HHmmss", "HHmmss.FFFFFF", "HHmm", "HH" }, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None);
                    studyTime = parsedTime.ToString("HH:mm:ss");
                }
                catch
                {
                    studyTime = DateTime.Now.ToLongTimeString() ;
                }
            }
        }

        public string StudyDescription
        {
            get { return studyDescription; }
            set 
            { 
                // A null description is stored as NO_DESCRIPTION; an empty string is kept as it
                // is.
                if(value == null) { studyDescription = "NO_DESCRIPTION"; }
                else studyDescription = value;
            }
        }
               
        public string Modality
        {
            get { return modality; }
            set 
            {
                if(value == null)
                {
                    modality = "NO_MODALITY";
                }
                else modality = value; 
            }
        }
        public string SOPClassUID
        {
            get; set;
        }
        public string StudyUIDPath
        {
            get; set;
        }
        public string RegisterDate
        {
            get;set;
        }
    }
}
