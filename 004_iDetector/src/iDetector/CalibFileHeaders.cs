using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace iDetector
{
    /// <summary>
    /// The 1024-byte header of a calibration package (.icfg): byte order, section count, then the
    /// text fields as fixed zero-padded byte arrays.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 1024)]
    public struct CalibCfgFileHeader
    {
        public ushort ByteOrder;
        public ushort usDataSectionCount;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
        public byte[] ucCreationTime;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public byte[] ucFileType;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
        public byte[] ucSwVer;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
        public byte[] ucComment;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 546)]
        public byte[] ex;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public byte[] ucID;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
        public byte[] ucReserved;

        public ushort DataSectionCount
        {
            get { return usDataSectionCount; }
        }

        public string CreationTime
        {
            get { return GetText(ucCreationTime); }
            set { SetText(ucCreationTime, value); }
        }

        public string FileType
        {
            get { return GetText(ucFileType); }
            set { SetText(ucFileType, value); }
        }

        public string SwVer
        {
            get { return GetText(ucSwVer); }
            set { SetText(ucSwVer, value); }
        }

        private static string GetText(byte[] field)
        {
            return field == null ? "" : Encoding.UTF8.GetString(field);
        }

        /// <summary>Copies the text into the fixed field, zero padded; longer text is cut.</summary>
        private static void SetText(byte[] field, string text)
        {
            Array.Clear(field, 0, field.Length);
            byte[] bytes = Encoding.UTF8.GetBytes(text ?? "");
            Array.Copy(bytes, field, Math.Min(bytes.Length, field.Length - 1));
        }
    }

    /// <summary>
    /// The header that starts a detector template file (gain, defect, ...): the same layout as the
    /// calibration package header, read for the creation time the download list shows.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 1024, CharSet = CharSet.Ansi)]
    public struct FpdFileHeader
    {
        public ushort usByteOrder;
        public ushort usDataSectionCount;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string szCreationTime;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string szFileType;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string szSwVer;
    }

    /// <summary>Reads the header of a template file.</summary>
    public class BaseFileParser
    {
        public const ushort ByteOrderII = 0x4949;

        public FpdFileHeader Header { get; private set; }

        /// <summary>False when the file cannot be read, is shorter than a header or has no valid byte order.</summary>
        public bool Load(string filePath)
        {
            int size = Marshal.SizeOf(typeof(FpdFileHeader));
            byte[] buffer = new byte[size];
            try
            {
                using (FileStream fs = File.OpenRead(filePath))
                {
                    if (fs.Read(buffer, 0, size) != size)
                    {
                        return false;
                    }
                }
            }
            catch (Exception)
            {
                return false;
            }
            GCHandle handle = GCHandle.Alloc(buffer, GCHandleType.Pinned);
            try
            {
                Header = (FpdFileHeader)Marshal.PtrToStructure(handle.AddrOfPinnedObject(), typeof(FpdFileHeader));
            }
            finally
            {
                handle.Free();
            }
            return Header.usByteOrder == ByteOrderII;
        }
    }

    /// <summary>One row of the detector's hardware correction file list (HWCalibrationFileList XML).</summary>
    public class FPDCorrFileList
    {
        public string Type { get; set; }
        public string Index { get; set; }
        public string PGA { get; set; }
        public string Binning { get; set; }
        public string Zoom { get; set; }
        public string Activity { get; set; }
        public string Validity { get; set; }
        public string DespInfo { get; set; }
    }
}

namespace iDetector
{
    /// <summary>The dose (kV / mAs) a template acquisition step asks for, as the page shows it.</summary>
    public class DoseInfo
    {
        private readonly string _doseInfo;

        public DoseInfo(string doseInfo)
        {
            _doseInfo = doseInfo;
        }

        public string GetDoseInfo()
        {
            return _doseInfo;
        }
    }
}
