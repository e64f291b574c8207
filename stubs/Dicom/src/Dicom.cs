// Stand-in for fo-dicom, which is not served here: only the members that this project calls, in
// fo-dicom's namespace Dicom. Reading, writing and UID generation are done by GDCM through its
// C# binding gdcm-sharp (Debian's libgdcm-cil).
using System;
using System.Globalization;
using System.IO;
using System.Text;

namespace Dicom
{
    public class DicomTag
    {
        public static readonly DicomTag SOPClassUID = new DicomTag(0x0008, 0x0016, gdcm.VR.VRType.UI);
        public static readonly DicomTag SOPInstanceUID = new DicomTag(0x0008, 0x0018, gdcm.VR.VRType.UI);
        public static readonly DicomTag StudyDate = new DicomTag(0x0008, 0x0020, gdcm.VR.VRType.DA);
        public static readonly DicomTag StudyTime = new DicomTag(0x0008, 0x0030, gdcm.VR.VRType.TM);
        public static readonly DicomTag Modality = new DicomTag(0x0008, 0x0060, gdcm.VR.VRType.CS);
        public static readonly DicomTag StudyDescription = new DicomTag(0x0008, 0x1030, gdcm.VR.VRType.LO);
        public static readonly DicomTag PatientName = new DicomTag(0x0010, 0x0010, gdcm.VR.VRType.PN);
        public static readonly DicomTag PatientID = new DicomTag(0x0010, 0x0020, gdcm.VR.VRType.LO);
        public static readonly DicomTag PatientBirthDate = new DicomTag(0x0010, 0x0030, gdcm.VR.VRType.DA);
        public static readonly DicomTag PatientSex = new DicomTag(0x0010, 0x0040, gdcm.VR.VRType.CS);
        public static readonly DicomTag BodyPartExamined = new DicomTag(0x0018, 0x0015, gdcm.VR.VRType.CS);
        public static readonly DicomTag StudyInstanceUID = new DicomTag(0x0020, 0x000D, gdcm.VR.VRType.UI);
        public static readonly DicomTag SeriesInstanceUID = new DicomTag(0x0020, 0x000E, gdcm.VR.VRType.UI);
        public static readonly DicomTag IconImageSequence = new DicomTag(0x0088, 0x0200, gdcm.VR.VRType.SQ);

        internal readonly gdcm.Tag Tag;
        internal readonly gdcm.VR.VRType VR;

        private DicomTag(ushort group, ushort element, gdcm.VR.VRType vr)
        {
            Tag = new gdcm.Tag(group, element);
            VR = vr;
        }
    }

    public class DicomUID
    {
        public DicomUID(string uid)
        {
            UID = uid;
        }

        public string UID { get; private set; }

        public override string ToString()
        {
            return UID;
        }
    }

    public class DicomUIDGenerator
    {
        private static readonly gdcm.UIDGenerator generator = new gdcm.UIDGenerator();

        public DicomUID Generate()
        {
            lock (generator)
                return new DicomUID(generator.Generate());
        }
    }

    public class DicomDataset
    {
        // DICOM's default character repertoire, extended by ISO_IR 100 (Latin-1) for names.
        private static readonly Encoding latin1 = Encoding.GetEncoding(28591);
        private readonly gdcm.DataSet dataset;

        internal DicomDataset(gdcm.DataSet dataset)
        {
            this.dataset = dataset;
        }

        public bool Contains(DicomTag tag)
        {
            return dataset.FindDataElement(tag.Tag);
        }

        /// <summary>
        /// The value as text without its padding, or a DA value as a date; default(T) when the
        /// tag is absent or empty.
        /// </summary>
        public T Get<T>(DicomTag tag)
        {
            gdcm.ByteValue value = Contains(tag) ? dataset.GetDataElement(tag.Tag).GetByteValue() : null;
            if (value == null)
                return default(T);
            byte[] bytes = new byte[value.GetLength().GetValueLength()];
            value.GetBuffer(bytes, (uint)bytes.Length);
            string text = latin1.GetString(bytes).TrimEnd(' ', '\0');
            if (typeof(T) == typeof(DateTime))
                return text == "" ? default(T) : (T)(object)DateTime.ParseExact(text, "yyyyMMdd", CultureInfo.InvariantCulture);
            return (T)(object)text;
        }

        /// <summary>Sets or replaces the element, with the tag's VR and the value padded to even length.</summary>
        public DicomDataset Add(DicomTag tag, string value)
        {
            byte[] bytes = latin1.GetBytes(value ?? "");
            if (bytes.Length % 2 == 1)
            {
                Array.Resize(ref bytes, bytes.Length + 1);
                bytes[bytes.Length - 1] = tag.VR == gdcm.VR.VRType.UI ? (byte)0 : (byte)' ';
            }
            using (var element = new gdcm.DataElement(tag.Tag))
            {
                element.SetVR(new gdcm.VR(tag.VR));
                element.SetByteValue(bytes, new gdcm.VL((uint)bytes.Length));
                dataset.Replace(element);
            }
            return this;
        }

        public DicomDataset Add(DicomTag tag, DateTime value)
        {
            return Add(tag, value.ToString("yyyyMMdd", CultureInfo.InvariantCulture));
        }

        public DicomDataset Remove(DicomTag tag)
        {
            dataset.Remove(tag.Tag);
            return this;
        }
    }

    public class DicomFile
    {
        // The reader owns the GDCM file that Dataset works on.
        private readonly gdcm.Reader reader = new gdcm.Reader();

        public DicomFile()
        {
            // A new file is written as Explicit VR Little Endian; Open reads the file's own.
            reader.GetFile().GetHeader().SetDataSetTransferSyntax(new gdcm.TransferSyntax(gdcm.TransferSyntax.TSType.ExplicitVRLittleEndian));
            Dataset = new DicomDataset(reader.GetFile().GetDataSet());
        }

        public DicomDataset Dataset { get; private set; }

        public static DicomFile Open(string fileName)
        {
            var dcm = new DicomFile();
            dcm.reader.SetFileName(fileName);
            if (!dcm.reader.Read())
                throw new InvalidDataException("Not a readable DICOM file: " + fileName);
            return dcm;
        }

        public void Save(string fileName)
        {
            using (var writer = new gdcm.Writer())
            {
                writer.SetFile(reader.GetFile());
                writer.SetFileName(fileName);
                if (!writer.Write())
                    throw new IOException("Could not write DICOM file: " + fileName);
            }
        }
    }
}
