namespace TorbeLia
{
    /// <summary>
    /// A study of the images folder: SyveVia keeps each study's images in a folder named after its
    /// StudyInstanceUID.
    /// </summary>
    class Study
    {
        public string StudyInstanceUID { get; set; }
        public string Folder { get; set; }

        // The study list shows a study by its StudyInstanceUID.
        public override string ToString()
        {
            return StudyInstanceUID;
        }
    }
}
