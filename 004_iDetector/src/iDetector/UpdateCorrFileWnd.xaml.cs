/*
 * A modal dialog picks a correction file for one of four jobs (download, upload, select, query)
 * and hands back a type, an index, a path and a description. The constructor hides the grid rows
 * that a job does not use and shrinks the window by their heights. Picking a path guesses the type
 * from its extension. Picking a type can rewrite the file name from an INI section named
 * "UploadFileName", using a key built from FileSizeInfo plus a suffix. The caller reads DiagResult
 * and the public getters after the dialog closes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using System.IO;

namespace iDetector
{
    /// <summary>
    /// Interaction logic for UpdateCorrFileWnd.xaml
    /// </summary>
    public partial class UpdateCorrFileWnd : Window
    {
        /// <summary>
        /// The jobs the dialog can be opened for; the chosen value decides which rows are shown,
        /// which file dialog opens and which fields OnOK checks.
        /// </summary>
        public enum Enm_WndType
        {
            Download = 1,
            UpLoad = 2,
            Select = 3,
            Query = 4
        }

        /// <summary>
        /// Holds the integer value of the file type that the combo box selected; it is the key into
        /// fileKeyName and into the filter tables in OnOpenPath.
        /// </summary>
        private int filetype;

        /// <summary>
        /// Set to true only in OnOK after its checks pass; closing the window any other way leaves
        /// it false.
        /// </summary>
        public bool DiagResult;

        private Enm_WndType mType;
        /// <summary>
        /// Starts false and is set true only at the end of SetFileType(string), so OnSelectFileType
        /// rewrites nothing until a path has been entered once; it is false while the type is being
        /// derived from a path, so a selection change raised then leaves that path alone.
        /// </summary>
        private bool bEnableAutoModifyFileName;//不检查文件后缀名，将提示建议的文件名

        public int FileIndex
        {
            get
            {
                return this.xFileIndex.Value;
            }
        }

        /// <summary>
        /// Setting this stores the value and also moves the combo box to the matching type name, so
        /// code and UI stay in step.
        /// </summary>
        public int FileType
        {
            set
            {
                this.filetype = value;
                this.SetFileType((Enm_FileTypes)value);
            }
            get
            {
                return this.filetype;
            }
        }

        public string FilePath
        {
            get
            {
                return this.xFilePath.Text;
            }
        }

        public string DespInfo
        {
            get
            {
                return this.xFileDesp.Text;
            }
        }

        public string SubCaliPath { get; set; }

        public string FileSizeInfo { get; set; }

        public string ConfigFileName { get; set; }

        /// <summary>
        /// Maps a file-type value to the suffix added to FileSizeInfo to form the INI key; with
        /// FileSizeInfo "A" and type 4 the key is "A_Defect". Only the keys 0, 2, 4 and 5 exist.
        /// </summary>
        private readonly Dictionary<int, string> fileKeyName = new Dictionary<int, string>()
            {
                {0,""},{2,"_Gain"},{4,"_Defect"},{5,"_Lag"}
            };

        /// <summary>
        /// uploadIndex is used only for Upload, where it is written into the index box and the box
        /// is locked.
        /// </summary>
        public UpdateCorrFileWnd(Enm_WndType type = Enm_WndType.Download,int uploadIndex = 0)
        {
            InitializeComponent();
            this.ShowInTaskbar = false;
            Owner = Application.Current.MainWindow;
            mType = type;
            xFileType.SelectedIndex = 0;
            InitFileTypeCombox();

            // Each hidden row gets MaxHeight 0 so it collapses, and its height is taken off the
            // window so no blank space is left.
            switch (type)
            {
                case Enm_WndType.Download:
                    {
                        this.Title = "Download file";

                        break;
                    }
                case Enm_WndType.UpLoad:
                    {
                        this.Title = "Upload file";
                        this.xFileType.IsEnabled = true;
                        // Upload has no description row, so that row's height is removed from the
                        // window.
                        this.Height = this.Height - this.xDespRow.Height.Value;
                        this.xDespRow.MaxHeight = 0;
                        this.xFileIndex.IsEnabled = false;
                        //set index
                        this.xFileIndex.Text = uploadIndex.ToString();
                        break;
                    }

                case Enm_WndType.Select:
                    {
                        this.xFileType.IsEnabled = true;
                        this.Title = "Select file";
                        // Select also drops the path row, so OnOK skips the path check for it.
                        this.Height = this.Height - this.xDespRow.Height.Value - this.xPathRow.Height.Value;
                        this.xPathRow.MaxHeight = 0;
                        this.xDespRow.MaxHeight = 0;
                        break;
                    }
                case Enm_WndType.Query:
                    {
                        this.xFileType.IsEnabled = true;
                        this.Title = "Select file";
                        // Query keeps only the type row; OnOK checks neither the path nor the
                        // index for it.
                        this.Height = this.Height - this.xDespRow.Height.Value - this.xPathRow.Height.Value - this.xIndexRow.Height.Value;
                        this.xIndexRow.MaxHeight = 0;
                        this.xPathRow.MaxHeight = 0;
                        this.xDespRow.MaxHeight = 0;
                        break;
                    }
            }
        }

        /// <summary>
        /// Fills the combo box with gain, defect and lag items; each shows the enum name (the
        /// "Name" path) and yields its integer value (the "Value" path), which OnSelectFileType
        /// stores in FileType.
        /// </summary>
        private void InitFileTypeCombox()
        {
            ArrayList commBoxList = new ArrayList(2);
            this.xFileType.ItemsSource = commBoxList;
            this.xFileType.DisplayMemberPath = "Name";
            this.xFileType.SelectedValuePath = "Value";

            commBoxList.Add(new ListItem() { Name = Enm_FileTypes.Enm_File_Gain.ToString(), Value = (int)Enm_FileTypes.Enm_File_Gain });
            commBoxList.Add(new ListItem() { Name = Enm_FileTypes.Enm_File_Defect.ToString(), Value = (int)Enm_FileTypes.Enm_File_Defect });
            commBoxList.Add(new ListItem() { Name = Enm_FileTypes.Enm_File_Lag.ToString(), Value = (int)Enm_FileTypes.Enm_File_Lag });
        }

        private void OnOpenPath(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.FileDialog dlg; // qualified: iDetector.FileDialog (image view) shares the short name

            // Download reads an existing file, so it uses an open dialog; every other job writes,
            // so it uses a save dialog.
            if (Enm_WndType.Download == mType)
            {
                dlg = new OpenFileDialog();
            }
            else
            {
                dlg = new SaveFileDialog();
                // The suggested save name comes from the INI key FileSizeInfo + suffix for the
                // current type, with an empty default when the key is missing.
                dlg.FileName = IniParser.GetPrivateProfileString("UploadFileName",
                    this.FileSizeInfo + this.fileKeyName[FileType],
                    "", ConfigFileName);
            }

            dlg.InitialDirectory = this.SubCaliPath;
            if (Enm_WndType.Download == mType)
            {
                // Maps a file-type value to a position in the three-part filter string;
                // FilterIndex counts from 1, so type 2 gives 1 (gain), 4 gives 2 (defect) and 5
                // gives 3 (lag).
                Dictionary<int, int> mFileIndex = new Dictionary<int, int>()
                {
                    {0,0},{2,1},{4,2},{5,3}
                };

                dlg.DefaultExt = ".gn | .dft | .lag";
                dlg.Filter = "gain files(*.gn)|*.gn|" +
                "defect files(*.dft)|*.dft|" +
                "lag files(*.lag)|*.lag";
                // Opens the download dialog on the filter for the current type, while the user can
                // still switch to the other two filters.
                dlg.FilterIndex = mFileIndex[FileType];
            }
            else
            {
                Dictionary<int, FileFilter> mFileFilter = new Dictionary<int, FileFilter>()
                {
                    {0,null},
                    {2,new FileFilter(".gn","gain files(*.gn)|*.gn")},
                    {4,new FileFilter(".dft","defect files(*.dft)|*.dft")},
                    {5,new FileFilter(".lag","lag files(*.lag)|*.lag")}
                };

                // For saving, only the filter and default extension of the current type are
                // offered.
                dlg.DefaultExt = mFileFilter[FileType].defaultExt;
                dlg.Filter = mFileFilter[FileType].filter;

                dlg.FilterIndex = 0;
            }
            // The path box changes only when the user confirms; cancelling keeps the earlier path.
            if (dlg.ShowDialog() == true)
            {
                xFilePath.Text = dlg.FileName;
            }
        }

        /// <summary>
        /// Pairs a default extension with a single filter string for the save dialog.
        /// </summary>
        private class FileFilter
        {
            public string defaultExt;
            public string filter;

            public FileFilter(string _ext, string _filter)
            {
                defaultExt = _ext;
                filter = _filter;
            }
        }

        /// <summary>
        /// Runs when the path changes; an empty path is ignored so a cleared box does not reset the
        /// type.
        /// </summary>
        private void OnPathChanged(object sender, RoutedEventArgs e)
        {
            if (this.xFilePath.Text.Length > 0)
            {
                SetFileType(this.xFilePath.Text);
            }
        }

        /// <summary>
        /// Selects the combo entry by its display text, which is the enum name shown by
        /// InitFileTypeCombox.
        /// </summary>
        private void SetFileType(Enm_FileTypes fileType)
        {
            switch (fileType)
            {
                case Enm_FileTypes.Enm_File_Offset:
                    xFileType.Text = "Enm_File_Offset";
                    break;
                case Enm_FileTypes.Enm_File_Gain:
                    xFileType.Text = "Enm_File_Gain";
                    break;
                case Enm_FileTypes.Enm_File_Defect:
                    xFileType.Text = "Enm_File_Defect";
                    break;
                case Enm_FileTypes.Enm_File_Lag:
                    xFileType.Text = "Enm_File_Lag";
                    break;
            }
        }

        /// <summary>
        /// Guesses the type from the extension, compared without case: "C:\cal\a.GN" gives "GN",
        /// then "gn", then Enm_File_Gain. Any other extension leaves the type as it was.
        /// </summary>
        private void SetFileType(string fileName)
        {
            this.bEnableAutoModifyFileName = false;
            // With no dot, LastIndexOf gives -1, so the whole name becomes the "extension" and
            // matches nothing unless the name is exactly one of the four words.
            string fileExt = fileName.Substring(fileName.LastIndexOf(".") + 1
                , fileName.Length - fileName.LastIndexOf(".") - 1);
            if (fileExt.ToLower().Equals("gn"))
            {
                xFileType.Text = "Enm_File_Gain";
            }
            else if (fileExt.ToLower().Equals("dft"))
            {
                xFileType.Text = "Enm_File_Defect";
            }
            else if (fileExt.ToLower().Equals("lag"))
            {
                xFileType.Text = "Enm_File_Lag";
            }
            else if (fileExt.ToLower().Equals("off"))
            {
                xFileType.Text = "Enm_File_Offset";
            }
            this.bEnableAutoModifyFileName = true;
        }

        /// <summary>
        /// Checks the fields the current job needs, then marks success and closes.
        /// </summary>
        private void OnOK(object sender, RoutedEventArgs e)
        {
            // A path is required only for Download and Upload, the two jobs that show the path
            // row.
            if ((mType != Enm_WndType.Select) && (mType != Enm_WndType.Query))
            {
                if (this.xFilePath.Text.Length == 0)
                {
                    MessageBox.Show("Please input file path!");
                    return;
                }
            }
            // The index is required for every job except Query, whose index row is hidden.
            if (this.xFileIndex.Length == 0 && mType != Enm_WndType.Query)
            {
                MessageBox.Show("File Index cannot be empty!");
                return;
            }

            this.DiagResult = true;
            this.Close();
        }

        /// <summary>
        /// Runs when the user picks a type; a null selection, which can happen while the list is
        /// being filled, is ignored.
        /// </summary>
        private void OnSelectFileType(object sender, SelectionChangedEventArgs e)
        {
            ListItem listItem = (ListItem)xFileType.SelectedItem;
            if (listItem == null)
            {
                return;
            }
            // Goes through the FileType setter, so the stored type and the combo text are updated
            // together.
            FileType = listItem.Value;

            if (bEnableAutoModifyFileName)
            {
                string orgFileName = xFilePath.Text;
                // Splits the path at the last backslash: "C:\cal\old.gn" gives folder "C:\cal\"
                // and name "old.gn". With no backslash the folder is empty and the whole text is
                // the name.
                string tempFilePath = orgFileName.Substring(0, orgFileName.LastIndexOf("\\") + 1);
                string tempFileName = orgFileName.Substring(orgFileName.LastIndexOf("\\") + 1,
                    orgFileName.Length - tempFilePath.Length);
                // Swaps in the name stored under the INI key for the new type; the old name is the
                // default, so a missing key keeps the file name unchanged.
                xFilePath.Text = tempFilePath + IniParser.GetPrivateProfileString("UploadFileName",
                    this.FileSizeInfo + this.fileKeyName[FileType],
                    tempFileName, ConfigFileName);
            }
        }

        /// <summary>
        /// Combo box entry; Name is what is shown and Value is the file-type integer read back
        /// through SelectedValuePath.
        /// </summary>
        private class ListItem
        {
            public string Name
            {
                get;
                set;
            }
            public int Value
            {
                get;
                set;
            }
        }
    }
}
