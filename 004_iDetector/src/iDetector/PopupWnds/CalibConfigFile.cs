/*
 * Packs files from a working directory into one binary calibration config file, and unpacks such a
 * file back into a chosen directory. CalibConfigFile holds a 1024-byte header, marshalled to and
 * from CalibCfgFileHeader, plus an ordered list of byte-array sections. Save writes the header,
 * then each section after a 16-byte section header whose first four bytes give its length, and
 * Load reads the same layout back. The window keeps full and relative paths in step with its list
 * box: saving adds each file as a name, content and placeholder triple, and loading writes each
 * triple's content back under the extract directory. Integer event and command codes for a control
 * box are also declared.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Documents;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;

namespace iDetector.PopupWnds
{
    public class CalibConfigFile
    {
        /// <summary>
        /// Size of the marshalled file header; Load rejects files shorter than this plus three
        /// section headers.
        /// </summary>
        const int FILE_HEADER_LENGTH = 1024;
        const int FILE_SECTION_HEADER_LENGTH = 16;
        /// <summary>
        /// Save writes this into the header, and Load compares it with the header's file type after
        /// trimming trailing zero bytes.
        /// </summary>
        const string FILE_TYPE_CALIB_CONFIG_FILE = "cali config files";


        CalibCfgFileHeader _header;
        /// <summary>
        /// Sections in file order; AddSection appends them in triples of name, content and empty
        /// placeholder.
        /// </summary>
        List<Byte []> _sections;
        public CalibConfigFile() 
        {
            _sections = new List<Byte[]>();
            _header = new CalibCfgFileHeader();
            _header.ByteOrder = 0x4949;
            // Pre-sized buffers for the header's byte fields; together these arrays take 1000 of
            // the 1024 header bytes.
            _header.ucCreationTime = new byte[32];
            _header.ucFileType = new byte[64];
            _header.ucSwVer = new byte[32];
            _header.ucComment = new byte[256];
            _header.ex = new byte[546];
            _header.ucID = new byte[64];
            _header.ucReserved = new byte[6];
            
        }
        public bool Load(string strFilePath)
        {
            // Takes everything after the last dot, upper-cased, so "a.icfg" gives "ICFG"; with no
            // dot, LastIndexOf gives -1, p is 0 and the whole path is compared.
            int p = strFilePath.LastIndexOf('.') + 1;         
            string fileType = strFilePath.Substring(p, strFilePath.Length - p);
            fileType = fileType.ToUpper();
            if (fileType != "ICFG")
                return false;

            FileStream fsFile = null;
            try
            {
                fsFile = System.IO.File.Open(strFilePath, FileMode.Open, FileAccess.Read, FileShare.Read);
            }
            catch(Exception e)
            {
                // An open failure of any kind is turned into a false return rather than an
                // exception.
                fsFile = null;
            }
            // Minimum size is 1024 + 3*16 = 1072 bytes, room for the header and the section
            // headers of one triple.
            if (fsFile == null || fsFile.Length < FILE_HEADER_LENGTH + 3*16)
            {
                if (fsFile != null)
                    fsFile.Close();
                return false;
            }

            //读取文件头
            Byte[] hdr = new Byte[FILE_HEADER_LENGTH];
            fsFile.Read(hdr, 0, FILE_HEADER_LENGTH);
            // PtrToStructure needs unmanaged memory, so the raw bytes are copied there first and
            // the block is freed right after.
            IntPtr unmanagedPointer = Marshal.AllocHGlobal(FILE_HEADER_LENGTH);
            Marshal.Copy(hdr, 0, unmanagedPointer, FILE_HEADER_LENGTH);
            _header = (CalibCfgFileHeader)Marshal.PtrToStructure(unmanagedPointer, typeof(CalibCfgFileHeader));
            Marshal.FreeHGlobal(unmanagedPointer);
            string fileTypeInFile = _header.FileType;
            // The header stores the type in fixed-width zero-padded bytes, so the padding is
            // removed before comparing.
            if (fileTypeInFile.TrimEnd('\0') != FILE_TYPE_CALIB_CONFIG_FILE)
            {
                fsFile.Close();
                return false;
            }

            //读取文件内容
            for (int i = 0; i < _header.DataSectionCount; i++)
            {
                Byte[] hdr1 = new Byte[FILE_SECTION_HEADER_LENGTH];
                fsFile.Read(hdr1, 0, FILE_SECTION_HEADER_LENGTH);
                IntPtr up = Marshal.AllocHGlobal(FILE_SECTION_HEADER_LENGTH);
                Marshal.Copy(hdr1, 0, up, FILE_SECTION_HEADER_LENGTH);
                SectionHeader secHdr = (SectionHeader)Marshal.PtrToStructure(up, typeof(SectionHeader));
                // The length comes from the four bytes that Save writes at the start of each
                // section header.
                Byte[] content = new Byte[secHdr.uDataLen];
                fsFile.Read(content, 0, (int)secHdr.uDataLen);
                _sections.Add(content);
            }

            fsFile.Close();
            return true;
        }

        /// <summary>
        /// Returns the count stored in the header, not the number of sections read; the window
        /// compares the two to detect a damaged file.
        /// </summary>
        public int GetDataSectionCount()
        {
            return (int)_header.DataSectionCount;
        }
        public List<Byte[]> GetDataSections()
        {
            return _sections;
        }
        /// <summary>
        /// Only accepts a new entry when the list holds whole triples (0, 3, 6 ... sections), so
        /// after two calls the list has 6 sections and the header count is set to 6.
        /// </summary>
        public bool AddSection(string strFileName, Byte[] sec)
        {
            if((_sections.Count)%3 != 0)
            {
                return false;
            }
            // One extra byte is left zero as a terminator; the loader strips it with Trim('\0').
            byte[] fileNameBytes = new byte[Encoding.UTF8.GetByteCount(strFileName) + 1];
            Encoding.UTF8.GetBytes(strFileName, 0, strFileName.Length, fileNameBytes, 0);
            _sections.Add(fileNameBytes);
            _sections.Add(sec);
            // A zero-filled placeholder of section-header size completes the triple; the loader
            // skips it.
            _sections.Add(new Byte[FILE_SECTION_HEADER_LENGTH]);
            _header.usDataSectionCount = (ushort)_sections.Count;
            return true;
        }
        public bool Save(string strFilePath)
        {
            // With no sections there is nothing to write, and no file is created.
            if (_sections.Count <= 0)
                return false;

            FileStream fs = null;
            try
            {
                // FileMode.Create truncates an existing file of the same name.
                fs = System.IO.File.Open(strFilePath, FileMode.Create, FileAccess.Write, FileShare.Write);
            }
            catch (Exception e)
            {
                fs = null;
            }
            if (fs == null) 
                return false;

            // "FFF" drops trailing zeros of the fraction, and the format ends with a space.
            string same = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.FFF ");
            _header.CreationTime = same;
            _header.FileType = FILE_TYPE_CALIB_CONFIG_FILE;
            _header.SwVer = "1.0";
            IntPtr unmanagedPointer = Marshal.AllocHGlobal(FILE_HEADER_LENGTH);
            // The block is freshly allocated, so there is no old structure to free and fDeleteOld
            // is false.
            Marshal.StructureToPtr(_header, unmanagedPointer, false);
            Byte[] hdr = new Byte[FILE_HEADER_LENGTH];
            Marshal.Copy(unmanagedPointer, hdr, 0, FILE_HEADER_LENGTH);
            Marshal.FreeHGlobal(unmanagedPointer);
            fs.Write(hdr, 0, FILE_HEADER_LENGTH);

            for (int i = 0; i < _sections.Count; i++)
            {
                Byte[] hdr1 = new Byte[FILE_SECTION_HEADER_LENGTH];
                // Section header layout: the length as four bytes in machine byte order, then
                // twelve zero bytes; a 300-byte section on a little-endian machine gives 2C 01 00
                // 00.
                int len = _sections[i].Length;
                byte[] l = BitConverter.GetBytes(len);
                int r = BitConverter.ToInt32(l, 0);
                Array.Copy(l, hdr1, 4);
                fs.Write(hdr1, 0, FILE_SECTION_HEADER_LENGTH);
                fs.Write(_sections[i], 0, len);
            }
            fs.Close();
            return true;
        }
    }

    /// <summary>
    /// Interaction logic for GenCalibConfigDownloadFileWnd.xaml
    /// </summary>

    public partial class GenCalibConfigDownloadFileWnd : Window
    {
        /// <summary>
        /// Kept in the same order as xLstFiles items, and every handler clears or changes both
        /// together.
        /// </summary>
        List<FilePathDesp> files = new List<FilePathDesp>();

        public struct FilePathDesp
        {
            public string fullPath;
            /// <summary>
            /// Shown in the list; starts with ".\" followed by the part of the full path after the
            /// working directory text.
            /// </summary>
            public string relavitePath;
        }
        Detector DetInstance
        {
            get;
            set;
        }

        public GenCalibConfigDownloadFileWnd(Detector Instance)
        {
            InitializeComponent();

            // Setting the owner keeps the dialog tied to the main window.
            this.Owner = Application.Current.MainWindow; 
            DetInstance = Instance;
            xTxtWorkDirPath.Text = DetInstance.Prop_Attr_WorkDir;
            files.Clear();
            xLstFiles.Items.Clear();

        }

        /// <summary>
        /// A different directory clears the list, because stored relative paths are measured from
        /// the old one.
        /// </summary>
        private void OnClickBtnSelectWorDir(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog folderBrowserDialog1 = new System.Windows.Forms.FolderBrowserDialog();
            folderBrowserDialog1.SelectedPath = xTxtWorkDirPath.Text;
            if (folderBrowserDialog1.ShowDialog() != System.Windows.Forms.DialogResult.OK) return;
            if (folderBrowserDialog1.SelectedPath == string.Empty) return;

            if (xTxtWorkDirPath.Text != folderBrowserDialog1.SelectedPath)
            {
                xTxtWorkDirPath.Text = folderBrowserDialog1.SelectedPath;
                files.Clear();
                xLstFiles.Items.Clear();
            }
        }

        private void OnClickBtnSelectFile(object sender, RoutedEventArgs e)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Filter = "All files(*.*)|*.*";
            openFileDialog.CheckFileExists = true;
            openFileDialog.InitialDirectory = xTxtWorkDirPath.Text;

            if (openFileDialog.ShowDialog() == true)
            {
                // Only files whose path contains the working directory text are accepted; with
                // work dir "C:\Work\" and file "C:\Work\a.bin", the relative path is ".\a.bin".
                if (openFileDialog.FileName.Contains(xTxtWorkDirPath.Text))
                {
                    // A file already in the list, matched by full path, is ignored without a
                    // message.
                    foreach (FilePathDesp fp in files)
                        if (openFileDialog.FileName == fp.fullPath) return;
                    FilePathDesp fpd = new FilePathDesp();
                    fpd.fullPath = openFileDialog.FileName;
                    fpd.relavitePath = ".\\" + openFileDialog.FileName.Substring(xTxtWorkDirPath.Text.Length);
                    files.Add(fpd);
                    xLstFiles.Items.Add(fpd.relavitePath);
                }
                else
                    MessageBox.Show("This file does not exist in workdir as currently set");
            }
        }

        private void OnClickBtnRemoveFile(object sender, RoutedEventArgs e)
        {
            int index = xLstFiles.SelectedIndex;
            if (index < 0)
            {
                MessageBox.Show("Please select the file you want to delete");
                return;
            }
            string ss = xLstFiles.SelectedItem.ToString();

            foreach (FilePathDesp fp in files)
            {
                // Drops the leading ".\" from the shown text and removes the first entry whose
                // full path contains the rest.
                if (fp.fullPath.Contains(ss.Substring(2)))
                {
                    files.Remove(fp);
                    break;
                }
            }
            // The list box entry is removed by index, independently of whether a matching path was
            // found.
            xLstFiles.Items.RemoveAt(index);
        }

        private void OnClickBtnLoadBin(object sender, RoutedEventArgs e)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.DefaultExt = ".icfg";
            openFileDialog.InitialDirectory = xTxtWorkDirPath.Text;
            openFileDialog.Filter = "config file(*.icfg)|*.icfg";
            openFileDialog.FileName = "CalibConfig.icfg";

            if (openFileDialog.ShowDialog() == true)
            {
                CalibConfigFile ccf = new CalibConfigFile();
                bool ret = ccf.Load(openFileDialog.FileName);
                if (!ret)
                {
                    MessageBox.Show("File type error!");
                    return;
                }
                List<byte[]> secs = ccf.GetDataSections();
                // A mismatch means fewer or more sections were read than the header announces.
                if (secs.Count != ccf.GetDataSectionCount())
                {
                    MessageBox.Show("File content error!");
                    return;
                }
                
                System.Windows.Forms.FolderBrowserDialog folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog();
                folderBrowserDialog.ShowNewFolderButton = true;
                folderBrowserDialog.Description = "Select the extract directory";
                folderBrowserDialog.SelectedPath = xTxtWorkDirPath.Text;
                if (folderBrowserDialog.ShowDialog() != System.Windows.Forms.DialogResult.OK) return;
                if (folderBrowserDialog.SelectedPath == string.Empty) return;
                // Adds a trailing backslash so the relative path without its ".\" can be appended;
                // "D:\Out" plus ".\a.bin" gives "D:\Out\a.bin".
                xTxtWorkDirPath.Text = folderBrowserDialog.SelectedPath + (folderBrowserDialog.SelectedPath.Substring(folderBrowserDialog.SelectedPath.Length - 1, 1) != "\\" ? "\\" : "");
                files.Clear();
                xLstFiles.Items.Clear();
                // Steps by three: secs[i] is the name, secs[i+1] the content, and secs[i+2] the
                // placeholder, which is not used.
                for (int i = 0; i < secs.Count; i += 3)
                {
                    FilePathDesp fpd = new FilePathDesp();
                    string s = System.Text.Encoding.UTF8.GetString(secs[i]);
                    // Removes the zero terminator that AddSection appended to the name.
                    fpd.relavitePath = s.Trim('\0');
                    fpd.fullPath = xTxtWorkDirPath.Text + fpd.relavitePath.Substring(2);
                    // Names that resolve outside the extract directory, for example through ".."
                    // segments, are skipped entirely.
                    if (!IsInsideFolder(xTxtWorkDirPath.Text, fpd.fullPath))
                        continue;
                    files.Add(fpd);
                    xLstFiles.Items.Add(fpd.relavitePath);

                    FileStream fs = null;
                    try
                    {
                        // If the file cannot be created, for instance because its subfolder does
                        // not exist, its content is skipped while the name stays listed.
                        fs = System.IO.File.Open(fpd.fullPath, FileMode.Create, FileAccess.Write, FileShare.Read);
                    }
                    catch (Exception)
                    {
                        fs = null;
                    }
                    if (fs != null)
                    { 
                        fs.Write(secs[i+1], 0, secs[i+1].Length);
                        fs.Close();
                    }


                }
                MessageBox.Show("ICFG file extracted");
                // Opens the extract directory in Explorer.
                System.Diagnostics.Process.Start("explorer.exe", xTxtWorkDirPath.Text);
            }
        }

        /// <summary>
        /// Both paths are normalized, and a separator is appended to the base, so "C:\Work2\x" does
        /// not count as inside "C:\Work"; the comparison ignores case, and any path error returns
        /// false.
        /// </summary>
        private static bool IsInsideFolder(string baseDir, string path)
        {
            try
            {
                string root = Path.GetFullPath(baseDir);
                if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()))
                    root += Path.DirectorySeparatorChar;
                return Path.GetFullPath(path).StartsWith(root, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Reads every listed file completely into a section and stops at the first failure, so no
        /// output file is written.
        /// </summary>
        private void OnClickBtnSaveBin(object sender, RoutedEventArgs e)
        {
            if(files.Count == 0)
            {
                System.Windows.MessageBox.Show("No file selected!");
                return;
            }
            SaveFileDialog saveFileDialog = new SaveFileDialog();
            saveFileDialog.DefaultExt = ".icfg";
            saveFileDialog.InitialDirectory = xTxtWorkDirPath.Text;
            saveFileDialog.Filter = "config file(*.icfg)|*.icfg";
            saveFileDialog.FileName = "CalibConfig.icfg";

            if (saveFileDialog.ShowDialog() == true)
            {
                bool ErrorFlag = false;
                CalibConfigFile ccf = new CalibConfigFile();
                for (int i = 0; i < files.Count; i++)
                {
                    FileStream fs = null ;
                    try
                    {
                        fs = System.IO.File.Open(files[i].fullPath, FileMode.Open, FileAccess.Read, FileShare.Read);
                    }
                    catch 
                    {
                        fs = null;
                    }
                    if (fs == null) { 
                        MessageBox.Show("Open file failed");
                        ErrorFlag = true; 
                    }
                    else
                    {
                        Byte[] ss = new Byte[fs.Length];
                        // The read count is an int, so a file at or above Int32.MaxValue bytes is
                        // refused.
                        if(fs.Length < Int32.MaxValue)
                        {
                            fs.Read(ss, 0, (int)fs.Length);
                            ccf.AddSection(files[i].relavitePath, ss);
                        }
                        else
                        {
                            MessageBox.Show("The file is too large");
                            ErrorFlag = true;
                        }
                        fs.Close();
                    }
                    if (ErrorFlag) 
                        return;
                }
                // Save creates the file only if at least one section was added.
                if (!ccf.Save(saveFileDialog.FileName))
                {
                    MessageBox.Show("Save file failed");
                    return;
                }
                MessageBox.Show("ICFG file saved");
            }
        }

    }
}

namespace iDetector
{
    /// <summary>
    /// Integer codes for control box events (1 to 6) and commands (1 to 4); the two groups use
    /// overlapping values.
    /// </summary>
    public class iAECCtrlboxInterface
    {
        public const int Evt_TaskSucceed = 1;    
        public const int Evt_TaskFailed = 2;     
        public const int Evt_TaskCancel = 3;     
        public const int Evt_DevOnline = 4;      
        public const int Evt_DevOffline = 5;     
        public const int Evt_CtrlBoxRom = 6;     

        public const int Cmd_Create = 1;         
        public const int Cmd_ReadRom = 2;        
        public const int Cmd_WriteRom = 3;       
        public const int Cmd_Upgrade = 4;        
    } 
}
