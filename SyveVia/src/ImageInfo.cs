/*
 * Extends the inherited patient and study fields with what identifies one stored image: its UID,
 * the original file extension and the examined body part. Setters turn null into a placeholder
 * value.
 */
namespace SyveVia
{
    class ImageInfo : StudyInfo
    {
        private string imageUID, bodypart;
        Dicom.DicomUIDGenerator uid = new Dicom.DicomUIDGenerator();

        public ImageInfo()
            : base()
        {
            imageUID = "";
            Extension = "";
            Bodypart = "";
        }

        public string ImageUID
        {
            get 
            { 
                return imageUID; 
            }
            set 
            {
                // Null gets a newly generated UID, so an image whose SOPInstanceUID is absent
                // still gets a file name and a database key.
                if(value == null)
                {
                    imageUID = uid.Generate().ToString();
                }
                else imageUID = value; 
            }
        }

        public string Extension
        {
            get;set;
        }

        public string Bodypart
        {
            get { return bodypart; }
            set 
            {
                if(value == null)
                {
                    bodypart = "NO BODYPART";
                }
                else bodypart = value; 
            }
        }
    }
}
