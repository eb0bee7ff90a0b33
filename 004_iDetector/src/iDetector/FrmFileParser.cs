using System;
using System.IO;
using System.Text;

namespace iDetector
{
    /// <summary>
    /// Version of one sub-device as the package header lists it (format version 1).
    /// </summary>
    public struct FirmwareSubDeviceVersion
    {
        public byte ucDeviceType;
        public byte ucVerByte0;
        public byte ucVerByte1;
        public byte ucVerByte2;
        public byte ucVerByte3;
    }

    /// <summary>
    /// One part of a firmware package: what it is for and which version it carries.
    /// </summary>
    public struct FirmwarePackSubFileInfo
    {
        public byte ucDataType;
        public byte ucDeviceType;
        public byte ucVerByte0;
        public byte ucVerByte1;
        public byte ucVerByte2;
        public byte ucVerByte3;
        public string strDescription;
        public int nDataLength;
    }

    /// <summary>
    /// Header of a firmware package: the eight products it fits (0 = unused slot), the package
    /// version (all four bytes 0xFF = recover package), its texts and the sub-device versions.
    /// </summary>
    public class FrmFileHeader
    {
        public int[] arrProducts = new int[8];
        public byte ucVerByte0;
        public byte ucVerByte1;
        public byte ucVerByte2;
        public byte ucVerByte3;
        public string strPackageVersion = "";
        public string strDescription = "";
        public FirmwareSubDeviceVersion[] subDevicesVersionInfo = new FirmwareSubDeviceVersion[10];
    }

    /// <summary>
    /// Reads the header and part table of a firmware package (.ifrm). Layout, little endian:
    /// "IFRM", int32 format version, int32 products[8], 4 version bytes, package version (32
    /// bytes ASCII, NUL padded), description (256 bytes), 10 sub-device versions (type + 4
    /// version bytes each), int32 part count; per part: data type, device type, 4 version bytes,
    /// description (64 bytes), int32 data length; then the parts' data in the same order.
    /// The SDK reads the data itself from the package path (Invoke 2008).
    /// </summary>
    public class FrmFileParser
    {
        public const string Magic = "IFRM";
        public const int PackageVersionLength = 32;
        public const int DescriptionLength = 256;
        public const int SubFileDescriptionLength = 64;

        public int nFormatVer;
        public FrmFileHeader Header = new FrmFileHeader();
        public FirmwarePackSubFileInfo[] SubFileInfo = new FirmwarePackSubFileInfo[0];

        /// <summary>
        /// False when the file is missing, is no package or is cut short; the previous content
        /// then stays.
        /// </summary>
        public bool Load(string strPath)
        {
            try
            {
                using (BinaryReader reader = new BinaryReader(File.OpenRead(strPath)))
                {
                    if (Encoding.ASCII.GetString(reader.ReadBytes(4)) != Magic)
                        return false;

                    int formatVer = reader.ReadInt32();
                    FrmFileHeader header = new FrmFileHeader();
                    for (int i = 0; i < header.arrProducts.Length; i++)
                        header.arrProducts[i] = reader.ReadInt32();
                    header.ucVerByte0 = reader.ReadByte();
                    header.ucVerByte1 = reader.ReadByte();
                    header.ucVerByte2 = reader.ReadByte();
                    header.ucVerByte3 = reader.ReadByte();
                    header.strPackageVersion = ReadText(reader, PackageVersionLength);
                    header.strDescription = ReadText(reader, DescriptionLength);
                    for (int i = 0; i < header.subDevicesVersionInfo.Length; i++)
                    {
                        header.subDevicesVersionInfo[i].ucDeviceType = reader.ReadByte();
                        header.subDevicesVersionInfo[i].ucVerByte0 = reader.ReadByte();
                        header.subDevicesVersionInfo[i].ucVerByte1 = reader.ReadByte();
                        header.subDevicesVersionInfo[i].ucVerByte2 = reader.ReadByte();
                        header.subDevicesVersionInfo[i].ucVerByte3 = reader.ReadByte();
                    }

                    int nCount = reader.ReadInt32();
                    if (nCount < 0)
                        return false;
                    FirmwarePackSubFileInfo[] subFiles = new FirmwarePackSubFileInfo[nCount];
                    long nDataTotal = 0;
                    for (int i = 0; i < nCount; i++)
                    {
                        subFiles[i].ucDataType = reader.ReadByte();
                        subFiles[i].ucDeviceType = reader.ReadByte();
                        subFiles[i].ucVerByte0 = reader.ReadByte();
                        subFiles[i].ucVerByte1 = reader.ReadByte();
                        subFiles[i].ucVerByte2 = reader.ReadByte();
                        subFiles[i].ucVerByte3 = reader.ReadByte();
                        subFiles[i].strDescription = ReadText(reader, SubFileDescriptionLength);
                        subFiles[i].nDataLength = reader.ReadInt32();
                        if (subFiles[i].nDataLength < 0)
                            return false;
                        nDataTotal += subFiles[i].nDataLength;
                    }
                    // Every part's data must be in the file.
                    if (reader.BaseStream.Length - reader.BaseStream.Position < nDataTotal)
                        return false;

                    nFormatVer = formatVer;
                    Header = header;
                    SubFileInfo = subFiles;
                    return true;
                }
            }
            catch (Exception ex)
            {
                Log.Instance().Write("Load firmware package {0} failed: {1}", strPath, ex.Message);
                return false;
            }
        }

        private static string ReadText(BinaryReader reader, int nLength)
        {
            byte[] bytes = reader.ReadBytes(nLength);
            if (bytes.Length != nLength)
                throw new EndOfStreamException();
            return Encoding.ASCII.GetString(bytes).TrimEnd('\0');
        }
    }
}
