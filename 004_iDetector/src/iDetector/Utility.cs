/*
 * Static helpers over System.IO that check, create, copy and delete files and folders, compare
 * folder paths, and report disk and file sizes. They also split file names, copy raw memory
 * between byte and ushort arrays, and expand a bit mask into bit positions. IsFileExisted and
 * IsDirectoryExisted guard the delete, size and folder-listing helpers. Depending on the member, a
 * failure shows up as a logged false, a zero, or an exception thrown by System.IO.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Windows;
using System.Windows.Controls;
using Path = System.IO.Path;
using System.Windows.Media.Media3D;
using System.Management;
using System.Windows.Threading;
using Microsoft.Win32;
namespace iDetector
{
    /// <summary>
    /// File, folder, disk and memory helpers shared by the pages.
    /// </summary>
    public static class Utility
    {
        public static bool IsFileExisted(string path)
        {
            // A null or empty path returns false without touching the file system.
            return !string.IsNullOrEmpty(path) && File.Exists(path);
        }

        public static bool IsDirectoryExisted(string path)
        {
            return !string.IsNullOrEmpty(path) && Directory.Exists(path);
        }

        public static bool CreateDirectory(string path)
        {
            try
            {
                // Directory.CreateDirectory also succeeds when the folder already exists. Only
                // real failures are logged and return false.
                Directory.CreateDirectory(path);
                return true;
            }
            catch (Exception ex)
            {
                Log.Instance().Write("CreateDirectory {0} failed: {1}", path, ex.Message);
                return false;
            }
        }

        public static void DeleteDirectory(string path)
        {
            if (IsDirectoryExisted(path))
            {
                // The delete is recursive, and a missing folder is a no-op. Errors such as a file
                // in use still throw.
                Directory.Delete(path, true);
            }
        }

        public static void DeleteFile(string path)
        {
            if (IsFileExisted(path))
            {
                File.Delete(path);
            }
        }

        /// <summary>Copies the content of srcDir into destDir, sub folders included.</summary>
        public static void CopyFolders(string srcDir, string destDir)
        {
            // The target is created first so File.Copy has a folder to write into. Existing files
            // there are overwritten.
            Directory.CreateDirectory(destDir);
            foreach (string file in Directory.GetFiles(srcDir))
            {
                File.Copy(file, Path.Combine(destDir, Path.GetFileName(file)), true);
            }
            foreach (string dir in Directory.GetDirectories(srcDir))
            {
                CopyFolders(dir, Path.Combine(destDir, Path.GetFileName(dir)));
            }
        }

        /// <summary>Names of the direct sub folders of dir.</summary>
        public static List<string> QuerySubFolders(string dir)
        {
            List<string> list = new List<string>();
            if (IsDirectoryExisted(dir))
            {
                foreach (string sub in Directory.GetDirectories(dir))
                {
                    list.Add(Path.GetFileName(sub));
                }
            }
            return list;
        }

        public static bool IsSameDirPath(string dir1, string dir2)
        {
            if (dir1 == null || dir2 == null)
            {
                // Two nulls count as the same path, and one null never matches.
                return dir1 == dir2;
            }
            char[] seps = new char[] { '\\', '/' };
            // Full paths are compared case-insensitively with trailing separators trimmed, so
            // "C:\a\" equals "c:/A".
            return string.Equals(Path.GetFullPath(dir1).TrimEnd(seps), Path.GetFullPath(dir2).TrimEnd(seps), StringComparison.OrdinalIgnoreCase);
        }

        public static bool IsFileCanbeWritten(string path)
        {
            try
            {
                // OpenOrCreate creates an empty file when none exists, so a successful check
                // leaves that file behind.
                using (new FileStream(path, FileMode.OpenOrCreate, FileAccess.Write))
                {
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>The disk (root) a path is on, e.g. "D:\\".</summary>
        public static string GetDiskName(string path)
        {
            return Path.GetPathRoot(Path.GetFullPath(path));
        }

        /// <summary>Free space of a disk in MB.</summary>
        public static long GetDiskFreeSpace(string diskName)
        {
            try
            {
                // Integer division truncates, so 1.5 MB free reports 1. Any error also reports 0,
                // which looks the same as a full disk.
                return new DriveInfo(diskName).AvailableFreeSpace / (1024 * 1024);
            }
            catch
            {
                return 0;
            }
        }

        public static long GetFileSize(string path)
        {
            // A missing file reports 0, the same as an empty file.
            return IsFileExisted(path) ? new FileInfo(path).Length : 0;
        }

        /// <summary>The extension without the dot.</summary>
        public static string GetFileExt(string path)
        {
            // ".txt" gives "txt", and a name without an extension gives an empty string.
            return Path.GetExtension(path).TrimStart('.');
        }

        /// <summary>[0] the file name without extension, [1] the extension without the dot.</summary>
        public static string[] SplitFilename(string path)
        {
            return new string[] { Path.GetFileNameWithoutExtension(path), GetFileExt(path) };
        }

        public static string GetCurrentPath()
        {
            return Directory.GetCurrentDirectory();
        }

        public static void Memcopy(byte[] src, ushort[] dest)
        {
            // The count is in bytes: the smaller of the source length and the destination's
            // capacity. For example, 5 bytes into 2 ushorts copies 4. Bytes keep machine order, so
            // {0x01, 0x02} becomes 0x0201 on little-endian hardware.
            Buffer.BlockCopy(src, 0, dest, 0, Math.Min(src.Length, dest.Length * 2));
        }

        public static void Memcopy(ushort[] src, ushort[] dest)
        {
            // Both lengths are in elements, and the smaller one is doubled into a byte count.
            Buffer.BlockCopy(src, 0, dest, 0, Math.Min(src.Length, dest.Length) * 2);
        }

        /// <summary>Copies nBytes bytes from src at byte srcOffset to dest at element destIndex.</summary>
        public static void Memcopy(byte[] src, int srcOffset, ushort[] dest, int destIndex, int nBytes)
        {
            // destIndex is scaled to bytes, but nBytes is used as given.
            Buffer.BlockCopy(src, srcOffset, dest, destIndex * 2, nBytes);
        }

        /// <summary>The positions (counted from 1) of the set bits of a bit mask, e.g. 5 gives {1, 3}.</summary>
        public static List<int> ConvertBitPosToVector(int mask)
        {
            List<int> list = new List<int>();
            // All 32 bits are checked, sign bit included, so -1 gives positions 1 to 32 and 0
            // gives an empty list.
            for (int i = 0; i < 32; i++)
            {
                if ((mask & (1 << i)) != 0)
                {
                    list.Add(i + 1);
                }
            }
            return list;
        }
    }
}
