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
            CheckComplete(File.ReadAllBytes(fileName));
            var dcm = new DicomFile();
            dcm.reader.SetFileName(fileName);
            if (!dcm.reader.Read())
                throw new InvalidDataException("Not a readable DICOM file: " + fileName);
            return dcm;
        }

        // Value representations whose length takes 4 bytes after 2 reserved ones (explicit VR).
        private const string LongLengthVRs = "OB OD OF OL OV OW SQ SV UC UN UR UT UV";

        /// <summary>
        /// GDCM, as Debian builds it, ends the whole process on a file that stops inside an element
        /// (one still being written, say) instead of failing. So the elements are walked first, and
        /// a file that ends before its last element or delimiter throws, as a file that cannot be read.
        /// </summary>
        private static void CheckComplete(byte[] data)
        {
            long position = data.Length >= 132 && Encoding.ASCII.GetString(data, 128, 4) == "DICM" ? 132 : 0;
            string syntax = "";
            uint tag, length;
            long value;
            // The file meta information (group 0002) is explicit VR; its transfer syntax tells the rest.
            for (; position < data.Length; position = value + length)
            {
                Header(data, position, false, out tag, out value, out length);
                if (tag >> 16 != 2)
                    break;
                if (tag == 0x00020010 && value + length <= data.Length)
                    syntax = Encoding.ASCII.GetString(data, (int)value, (int)length).TrimEnd('\0', ' ');
            }
            if (position >= data.Length)
                throw new InvalidDataException("The DICOM file has no data set.");
            // Big endian and deflated data sets are left to GDCM.
            if (syntax != "1.2.840.10008.1.2.2" && syntax != "1.2.840.10008.1.2.1.99")
                Walk(data, position, syntax == "1.2.840.10008.1.2", false);
        }

        /// <summary>
        /// Walks the elements from position to the end of the data or, where delimited, past the
        /// delimiter that ends an item or sequence of undefined length.
        /// </summary>
        private static long Walk(byte[] data, long position, bool implicitVR, bool delimited)
        {
            uint tag, length;
            long value;
            while (position < data.Length)
            {
                Header(data, position, implicitVR, out tag, out value, out length);
                if (tag == 0xFFFEE00D || tag == 0xFFFEE0DD)
                    return value;
                position = length == uint.MaxValue ? Walk(data, value, implicitVR, true) : value + length;
            }
            if (position > data.Length || delimited)
                throw new InvalidDataException("The DICOM file ends before its last element.");
            return position;
        }

        /// <summary>An element's tag, where its value starts and its length (uint.MaxValue: undefined).</summary>
        private static void Header(byte[] data, long position, bool implicitVR, out uint tag, out long value, out uint length)
        {
            if (position + 8 > data.Length)
                throw new InvalidDataException("The DICOM file ends inside an element.");
            tag = (uint)BitConverter.ToUInt16(data, (int)position) << 16 | BitConverter.ToUInt16(data, (int)position + 2);
            value = position + 8;
            if (implicitVR || tag >> 16 == 0xFFFE)
                length = BitConverter.ToUInt32(data, (int)position + 4);
            else if (!LongLengthVRs.Contains(Encoding.ASCII.GetString(data, (int)position + 4, 2)))
                length = BitConverter.ToUInt16(data, (int)position + 6);
            else if (position + 12 > data.Length)
                throw new InvalidDataException("The DICOM file ends inside an element.");
            else
            {
                length = BitConverter.ToUInt32(data, (int)position + 8);
                value = position + 12;
            }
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
