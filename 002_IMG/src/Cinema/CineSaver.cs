using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using BitMiracle.LibTiff.Classic;
using iDetector;

namespace Cinema
{
    public enum save_error
    {
        OK = 0,
        Invalid_FileType,
        Open_Failed,
        Write_Failed,
    }

    /// <summary>
    /// Writes 16-bit frames into one file.
    /// </summary>
    public interface ISave
    {
        bool StartSave(string path, int width, int height, int frames);
        void DoSave(ref TelmeNiaImageData image);
        void StopSave();
        ulong GetMaxFileSize();
        int ImageHeaderSize();
    }

    public static class SaverFactory
    {
        /// <summary>
        /// The saver for the file's type: tif, dcm or raw; null for others.
        /// </summary>
        public static ISave Create(string path)
        {
            switch (Path.GetExtension(path).ToLower())
            {
                case ".tif":
                case ".tiff":
                    return new TiffSave();
                case ".dcm":
                    return new DCMSave();
                case ".raw":
                case ".cin":
                    return new RawSave();
                default:
                    return null;
            }
        }
    }

    /// <summary>
    /// Frames one after the other with no header.
    /// </summary>
    public class RawSave : ISave
    {
        private FileStream mFile;

        public bool StartSave(string path, int width, int height, int frames)
        {
            StopSave();
            mFile = new FileStream(path, FileMode.Create, FileAccess.Write);
            return true;
        }

        public void DoSave(ref TelmeNiaImageData image)
        {
            mFile.Write(image.ImgData, 0, image.nWidth * image.nHeight * 2);
        }

        public void StopSave()
        {
            if (mFile != null)
            {
                mFile.Close();
                mFile = null;
            }
        }

        public ulong GetMaxFileSize()
        {
            return long.MaxValue;
        }

        public int ImageHeaderSize()
        {
            return 0;
        }
    }

    /// <summary>
    /// One 16-bit gray page per frame, the frame's image tags written as TIFF tags.
    /// </summary>
    public class TiffSave : ISave
    {
        private Tiff mTif;
        private int mFrames;

        public bool StartSave(string path, int width, int height, int frames)
        {
            StopSave();
            mTif = Tiff.Open(path, "w");
            mFrames = frames;
            return mTif != null;
        }

        public void DoSave(ref TelmeNiaImageData image)
        {
            mTif.SetField(TiffTag.IMAGEWIDTH, image.nWidth);
            mTif.SetField(TiffTag.IMAGELENGTH, image.nHeight);
            mTif.SetField(TiffTag.BITSPERSAMPLE, 16);
            mTif.SetField(TiffTag.SAMPLESPERPIXEL, 1);
            mTif.SetField(TiffTag.PHOTOMETRIC, Photometric.MINISBLACK);
            mTif.SetField(TiffTag.PLANARCONFIG, PlanarConfig.CONTIG);
            mTif.SetField(TiffTag.COMPRESSION, Compression.NONE);
            mTif.SetField(TiffTag.ROWSPERSTRIP, image.nHeight);
            if (mFrames > 1)
            {
                mTif.SetField(TiffTag.SUBFILETYPE, FileType.PAGE);
            }
            TiffTags.Write(mTif, image.Params);
            mTif.WriteEncodedStrip(0, image.ImgData, image.nWidth * image.nHeight * 2);
            mTif.WriteDirectory();
        }

        public void StopSave()
        {
            if (mTif != null)
            {
                mTif.Close();
                mTif = null;
            }
        }

        public ulong GetMaxFileSize()
        {
            return uint.MaxValue;
        }

        public int ImageHeaderSize()
        {
            return 512;
        }
    }

    /// <summary>
    /// Image tags (Enm_ImageTag, which are TIFF tag numbers) to and from TIFF tags.
    /// </summary>
    static class TiffTags
    {
        public static void Write(Tiff tif, TelmeNiaVariantMapItem[] items)
        {
            if (items == null)
            {
                return;
            }
            foreach (TelmeNiaVariantMapItem item in items)
            {
                if (!Enum.IsDefined(typeof(Enm_ImageTag), item.nMapKey))
                {
                    continue;
                }
                TiffTag tag = (TiffTag)item.nMapKey;
                bool isString = item.varMapVal.vt == TELMENIA_VAR_TYPE.STRING;
                bool isFloat = item.varMapVal.vt == TELMENIA_VAR_TYPE.FLOAT;
                try
                {
                    if (tif.FindFieldInfo(tag, TiffType.ANY) == null)
                    {
                        TiffType type = isString ? TiffType.ASCII : (isFloat ? TiffType.FLOAT : TiffType.LONG);
                        short count = (short)(isString ? -1 : 1);
                        tif.MergeFieldInfo(new TiffFieldInfo[] { new TiffFieldInfo(tag, count, count, type, FieldBit.Custom, true, false, tag.ToString()) }, 1);
                    }
                    if (isString)
                    {
                        tif.SetField(tag, item.varMapVal.val.strVal ?? "");
                    }
                    else if (isFloat)
                    {
                        tif.SetField(tag, item.varMapVal.val.fVal);
                    }
                    else
                    {
                        tif.SetField(tag, item.varMapVal.val.nVal);
                    }
                }
                catch (Exception err)
                {
                    Log.Instance().Write("Write tiff tag {0} failed:{1}", item.nMapKey, err.Message);
                }
            }
        }

        public static TelmeNiaVariantMapItem[] Read(Tiff tif)
        {
            List<TelmeNiaVariantMapItem> items = new List<TelmeNiaVariantMapItem>();
            HashSet<int> done = new HashSet<int>();
            // The TIFF model tag (272) too: FileOperPage hides rows by the model.
            foreach (int key in new[] { (int)TiffTag.MODEL }.Concat(Enum.GetValues(typeof(Enm_ImageTag)).Cast<int>()))
            {
                if (!done.Add(key))
                {
                    continue;
                }
                try
                {
                    FieldValue[] value = tif.GetField((TiffTag)key);
                    TiffFieldInfo info = tif.FindFieldInfo((TiffTag)key, TiffType.ANY);
                    if (value == null || info == null)
                    {
                        continue;
                    }
                    FieldValue field = info.PassCount ? value[1] : value[0];
                    TelmeNiaVariantMapItem item = new TelmeNiaVariantMapItem { nMapKey = key };
                    if (info.Type == TiffType.ASCII)
                    {
                        item.varMapVal.vt = TELMENIA_VAR_TYPE.STRING;
                        item.varMapVal.val.strVal = info.PassCount ? Encoding.ASCII.GetString(field.GetBytes()).TrimEnd('\0') : field.ToString();
                    }
                    else if (info.Type == TiffType.FLOAT || info.Type == TiffType.DOUBLE)
                    {
                        item.varMapVal.vt = TELMENIA_VAR_TYPE.FLOAT;
                        item.varMapVal.val.fVal = info.PassCount ? field.ToFloatArray()[0] : field.ToFloat();
                    }
                    else
                    {
                        item.varMapVal.vt = TELMENIA_VAR_TYPE.INT_VAL;
                        item.varMapVal.val.nVal = info.PassCount ? field.ToIntArray()[0] : field.ToInt();
                    }
                    items.Add(item);
                }
                catch (Exception err)
                {
                    Log.Instance().Write("Read tiff tag {0} failed:{1}", key, err.Message);
                }
            }
            return items.ToArray();
        }
    }

    /// <summary>
    /// A minimal DICOM writer: one multi-frame 16-bit MONOCHROME2 object, explicit VR little endian.
    /// </summary>
    public class DCMSave : ISave
    {
        private const string TransferSyntax = "1.2.840.10008.1.2.1";
        private const string SopClass = "1.2.840.10008.5.1.4.1.1.7";
        private FileStream mFile;
        private long mFramesPos;
        private long mPixelLengthPos;
        private int mFrameSize;
        private int mSaved;

        /// <summary>
        /// The pixel data element has a 32-bit length, so one file holds less than 4 GB of pixels.
        /// </summary>
        public static ulong GetAvailableMaxFileSize()
        {
            return 0xFFFFFFFE;
        }

        public bool StartSave(string path, int width, int height, int frames)
        {
            StopSave();
            mFile = new FileStream(path, FileMode.Create, FileAccess.ReadWrite);
            mFrameSize = width * height * 2;
            mSaved = 0;
            string uid = "2.25." + BitConverter.ToUInt64(Guid.NewGuid().ToByteArray(), 0);
            BinaryWriter w = new BinaryWriter(mFile);
            w.Write(new byte[128]);
            w.Write(Encoding.ASCII.GetBytes("DICM"));
            MemoryStream meta = new MemoryStream();
            BinaryWriter m = new BinaryWriter(meta);
            WriteElement(m, 0x0002, 0x0001, "OB", new byte[] { 0, 1 });
            WriteString(m, 0x0002, 0x0002, "UI", SopClass);
            WriteString(m, 0x0002, 0x0003, "UI", uid);
            WriteString(m, 0x0002, 0x0010, "UI", TransferSyntax);
            WriteElement(w, 0x0002, 0x0000, "UL", BitConverter.GetBytes((uint)meta.Length));
            w.Write(meta.ToArray());
            WriteString(w, 0x0008, 0x0016, "UI", SopClass);
            WriteString(w, 0x0008, 0x0018, "UI", uid);
            WriteString(w, 0x0008, 0x0060, "CS", "OT");
            WriteElement(w, 0x0028, 0x0002, "US", BitConverter.GetBytes((ushort)1));
            WriteString(w, 0x0028, 0x0004, "CS", "MONOCHROME2");
            mFramesPos = mFile.Position + 8;
            WriteString(w, 0x0028, 0x0008, "IS", frames.ToString().PadRight(10));
            WriteElement(w, 0x0028, 0x0010, "US", BitConverter.GetBytes((ushort)height));
            WriteElement(w, 0x0028, 0x0011, "US", BitConverter.GetBytes((ushort)width));
            WriteElement(w, 0x0028, 0x0100, "US", BitConverter.GetBytes((ushort)16));
            WriteElement(w, 0x0028, 0x0101, "US", BitConverter.GetBytes((ushort)16));
            WriteElement(w, 0x0028, 0x0102, "US", BitConverter.GetBytes((ushort)15));
            WriteElement(w, 0x0028, 0x0103, "US", BitConverter.GetBytes((ushort)0));
            w.Write((ushort)0x7FE0);
            w.Write((ushort)0x0010);
            w.Write(Encoding.ASCII.GetBytes("OW"));
            w.Write((ushort)0);
            mPixelLengthPos = mFile.Position;
            w.Write((uint)0);
            w.Flush();
            return true;
        }

        public void DoSave(ref TelmeNiaImageData image)
        {
            mFile.Write(image.ImgData, 0, mFrameSize);
            mSaved++;
        }

        /// <summary>
        /// The frame count and the pixel data length are set to the frames actually written.
        /// </summary>
        public void StopSave()
        {
            if (mFile == null)
            {
                return;
            }
            mFile.Seek(mFramesPos, SeekOrigin.Begin);
            mFile.Write(Encoding.ASCII.GetBytes(mSaved.ToString().PadRight(10)), 0, 10);
            mFile.Seek(mPixelLengthPos, SeekOrigin.Begin);
            mFile.Write(BitConverter.GetBytes((uint)((long)mSaved * mFrameSize)), 0, 4);
            mFile.Close();
            mFile = null;
        }

        public ulong GetMaxFileSize()
        {
            return GetAvailableMaxFileSize();
        }

        public int ImageHeaderSize()
        {
            return 0;
        }

        /// <summary>
        /// Reads size and frame count of a file written by DCMSave (explicit VR little endian) and
        /// where its pixels start.
        /// </summary>
        public static bool ReadHeader(Stream stream, ref int width, ref int height, ref int frames, ref long pixelOffset)
        {
            BinaryReader r = new BinaryReader(stream);
            stream.Seek(128, SeekOrigin.Begin);
            if (Encoding.ASCII.GetString(r.ReadBytes(4)) != "DICM")
            {
                return false;
            }
            while (stream.Position + 8 <= stream.Length)
            {
                ushort group = r.ReadUInt16();
                ushort element = r.ReadUInt16();
                string vr = Encoding.ASCII.GetString(r.ReadBytes(2));
                long length;
                if (vr == "OB" || vr == "OW" || vr == "OF" || vr == "SQ" || vr == "UT" || vr == "UN")
                {
                    r.ReadUInt16();
                    length = r.ReadUInt32();
                }
                else
                {
                    length = r.ReadUInt16();
                }
                if (group == 0x7FE0 && element == 0x0010)
                {
                    pixelOffset = stream.Position;
                    return width > 0 && height > 0;
                }
                byte[] value = r.ReadBytes((int)length);
                if (group == 0x0028 && element == 0x0010)
                {
                    height = BitConverter.ToUInt16(value, 0);
                }
                else if (group == 0x0028 && element == 0x0011)
                {
                    width = BitConverter.ToUInt16(value, 0);
                }
                else if (group == 0x0028 && element == 0x0008)
                {
                    frames = int.Parse(Encoding.ASCII.GetString(value).Trim('\0', ' '));
                }
            }
            return false;
        }

        private static void WriteString(BinaryWriter w, ushort group, ushort element, string vr, string value)
        {
            // Values have even length: UIDs are padded with a zero byte, text with a space.
            if (value.Length % 2 != 0)
            {
                value += vr == "UI" ? "\0" : " ";
            }
            WriteElement(w, group, element, vr, Encoding.ASCII.GetBytes(value));
        }

        private static void WriteElement(BinaryWriter w, ushort group, ushort element, string vr, byte[] value)
        {
            w.Write(group);
            w.Write(element);
            w.Write(Encoding.ASCII.GetBytes(vr));
            if (vr == "OB" || vr == "OW")
            {
                w.Write((ushort)0);
                w.Write((uint)value.Length);
            }
            else
            {
                w.Write((ushort)value.Length);
            }
            w.Write(value);
        }
    }
}
