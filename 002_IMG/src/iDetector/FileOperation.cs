using System;
using System.IO;
using System.Runtime.InteropServices;
using Cinema;

namespace iDetector
{
    /// <summary>
    /// Image and defect-map files: raw/TIFF writes for sequence saving, frame counts, and the
    /// defect template (.dft) the file page edits, opened through the SDK.
    /// </summary>
    public class FileOperation
    {
        private IntPtr mDefectHandle = IntPtr.Zero;
        private IntPtr mDefectBuf = IntPtr.Zero;
        private int mDefectSize;

        /// <summary>
        /// Frames in an image file: tif pages, dcm frames, or for raw and cin the whole 16-bit frames
        /// of width x height the file holds. 0 if it cannot be read.
        /// </summary>
        public static int GetFramesNumber(string path, int width, int height)
        {
            if (string.IsNullOrEmpty(path) || !File.Exists(path) || width * height <= 0)
            {
                return 0;
            }
            IPlayer player = PlayerFactory.Create(path);
            if (player == null || player is RawCinePlayer)
            {
                return (int)(new FileInfo(path).Length / ((long)width * height * 2));
            }
            try
            {
                return player.InitParas(path, width, height);
            }
            catch (Exception)
            {
                return 0;
            }
            finally
            {
                player.Close();
            }
        }

        public static bool AddToRawFile(string path, byte[] data)
        {
            return WriteRaw(path, data, data.Length, FileMode.Append);
        }

        public static bool SaveRawFile(string path, byte[] data, int length)
        {
            return WriteRaw(path, data, length, FileMode.Create);
        }

        public static bool SaveTiffFile(string path, TelmeNiaImage image)
        {
            // The acquire page's OQC save calls this on the SDK's thread: a failure is reported, not thrown.
            try
            {
                return FileSave.Save(path, new TelmeNiaImageData(ref image));
            }
            catch (Exception err)
            {
                Log.Instance().Write("Save {0} failed! {1}", path, err.Message);
                return false;
            }
        }

        private static bool WriteRaw(string path, byte[] data, int length, FileMode mode)
        {
            try
            {
                using (FileStream file = new FileStream(path, mode, FileAccess.Write))
                {
                    file.Write(data, 0, length);
                }
                return true;
            }
            catch (Exception err)
            {
                Log.Instance().Write("Save {0} failed! {1}", path, err.Message);
                return false;
            }
        }

        /// <summary>
        /// Opens a defect template; returns one byte per pixel (non-zero: defect), or null.
        /// The template stays open for SaveDefectFile until CloseDefectFile.
        /// </summary>
        public byte[] LoadDefectFile(string path, ref ushort width, ref ushort height)
        {
            CloseDefectFile();
            IntPtr coordinate = IntPtr.Zero, comments = IntPtr.Zero, modeCoordinate = IntPtr.Zero;
            int ret = SdkInterface.OpenDefectTemplateFile(path, ref mDefectHandle, ref width, ref height,
                ref mDefectBuf, ref coordinate, ref comments, ref modeCoordinate);
            if (ret != 0 || mDefectBuf == IntPtr.Zero)
            {
                Log.Instance().Write("Open defect file {0} failed! ret={1}", path, ret);
                mDefectHandle = IntPtr.Zero;
                mDefectBuf = IntPtr.Zero;
                return null;
            }
            mDefectSize = width * height;
            byte[] data = new byte[mDefectSize];
            Marshal.Copy(mDefectBuf, data, 0, mDefectSize);
            return data;
        }

        public void SaveDefectFile(byte[] data)
        {
            if (mDefectHandle == IntPtr.Zero)
            {
                return;
            }
            Marshal.Copy(data, 0, mDefectBuf, Math.Min(data.Length, mDefectSize));
            int ret = SdkInterface.SaveDefectTemplateFile(mDefectHandle);
            if (ret != 0)
            {
                Log.Instance().Write("Save defect file failed! ret={0}", ret);
            }
        }

        /// <summary>
        /// Opens the file again and copies its map into defectData.
        /// </summary>
        public void ReLoadDefectFile(string path, byte[] defectData)
        {
            ushort width = 0, height = 0;
            byte[] data = LoadDefectFile(path, ref width, ref height);
            if (data != null && defectData != null)
            {
                Array.Copy(data, defectData, Math.Min(data.Length, defectData.Length));
            }
        }

        public void CloseDefectFile()
        {
            if (mDefectHandle != IntPtr.Zero)
            {
                SdkInterface.CloseDefectTemplateFile(mDefectHandle);
            }
            mDefectHandle = IntPtr.Zero;
            mDefectBuf = IntPtr.Zero;
        }
    }

    /// <summary>
    /// Saves one image as tif, dcm or raw, chosen by the file's extension.
    /// </summary>
    public static class FileSave
    {
        public static bool Save(string path, TelmeNiaImageData image)
        {
            ISave saver = SaverFactory.Create(path);
            if (saver == null)
            {
                throw new ArgumentException("Not support this file type: " + path);
            }
            try
            {
                saver.StartSave(path, image.nWidth, image.nHeight, 1);
                saver.DoSave(ref image);
            }
            finally
            {
                saver.StopSave();
            }
            return true;
        }
    }

    public static class FileDialog
    {
        /// <summary>
        /// Asks for a tif, raw or dcm file to save to; null when cancelled.
        /// </summary>
        public static string SaveFile()
        {
            Microsoft.Win32.SaveFileDialog dialog = new Microsoft.Win32.SaveFileDialog();
            dialog.DefaultExt = ".tif";
            dialog.Filter = "tiff file(*.tif)|*.tif|raw file(*.raw)|*.raw|dcm file(*.dcm)|*.dcm";
            if (dialog.ShowDialog() == true)
            {
                return dialog.FileName;
            }
            return null;
        }
    }
}
