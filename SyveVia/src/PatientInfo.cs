/*
 * Holds a patient's demographic fields as read from a DICOM file. The name and sex setters replace
 * null or empty input with fixed placeholders, so values assigned through them are never null.
 * patientID and DateTimeFormat are plain properties, and the birth date is an ordinary DateTime.
 */
using System;

namespace SyveVia
{
    public class PatientInfo
    {
        private string firstName;
        private string lastName;
        private string middleName;
        private DateTime patientDOB;
        private string sex;
        private string dateTimeFormat;
        

        /// <summary>
        /// The strings start empty and the birth date starts as the current time; dateTimeFormat
        /// stays null until it is set.
        /// </summary>
        public PatientInfo()
        {
            firstName = "";
            lastName = "";
            middleName = "";
            patientID = "";
            sex = "";
            patientDOB = DateTime.Now;
        }

        /// <summary>
        /// Assigns the fields directly, bypassing the setters, so a null name or sex passed here is
        /// kept as null instead of being replaced by a placeholder.
        /// </summary>
        public PatientInfo(string newFirstName, string newLastName, string newMiddleName, string newPatID , string newPatID2, string newBirthName, string newSex, DateTime newPatDOB , string newSize,
            string newWeight, string newAddress, string newStatus, string newSocialInsuranceNr, string newRegionResidence, string newEthnicGroup)
        {

            firstName = newFirstName;
            lastName = newLastName;
            middleName = newMiddleName;
            patientID = newPatID;
            sex = newSex;
            patientDOB = newPatDOB;
        }


        public string FirstName
        {
            get { return firstName; }
            set 
            { 
                // Null and "" both become NO_NAME; getImageEntries passes null when the patient
                // name has too few components.
                if(value == null || value == "")
                {
                    firstName = "NO_NAME";
                }
                else firstName = value;
            }
        }

        public string LastName
        {
            get { return lastName; }
            set 
            { 
                if(value == null || value == "")
                {
                    lastName = "NO_NAME";
                }
                else lastName = value;
            }
        }

        public string MiddleName
        {
            get { return middleName; }
            set 
            {
                // Unlike the other name fields, a missing middle name becomes an empty string, not
                // a placeholder.
                if (value == null || value == "")
                {
                    middleName = "";
                }
                else middleName = value;
            }
        }

        public string patientID
        {
            get ; set;
        }

        public DateTime PatientDOB
        {
            get { return patientDOB; }
            set 
            { 
                patientDOB = value; 
            }
        }

        public string Sex
        {
            get { return sex; }
            set 
            {
                // A missing or empty sex is stored as "O".
                if(value == null || value == "")
                {
                    sex = "O";
                }
                else sex = value;
            }
        }

        public string DateTimeFormat
        {
            get { return dateTimeFormat; }
            set
            {
                dateTimeFormat = value; 
            }
        }
    }
}
