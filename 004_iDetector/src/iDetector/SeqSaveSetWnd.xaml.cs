/*
 * A dialog for saving and configuring recorded image sequences, with save, setting and process
 * tabs. The constructor copies a SeqSaveSetSave into the controls, keeps only a weak reference to
 * it, and caps the frame count using free disk space. The OK handler checks the selected tab's
 * entries, writes them back into that settings object, records OperationType, sets Result and
 * hides the window; closing the window sets Result to false instead. The check-box and text
 * handlers compare each entry with the stored settings and flag differing ones through notifying
 * color properties, with the window as its own DataContext.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using Cinema;

namespace iDetector
{
    /// <summary>
    /// SeqSaveSetWnd.xaml 的交互逻辑
    /// </summary>
    public partial class SeqSaveSetWnd : Window, INotifyPropertyChanged
    {
        #region property notify

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged with the given name when a handler is attached; every notifying
        /// setter below calls it after storing its value.
        /// </summary>
        public void NotifyPropertyChanged(String property)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }

        /// <summary>
        /// Six background-color strings follow, and each setter stores its value and then notifies
        /// under its own name. OnCheckChange and OnChanged are the methods here that assign them,
        /// always to WarningColor or NormalColor.
        /// </summary>
        private string superpostionBGColor;

        public string SuperpostionBGColor
        {
            get { return superpostionBGColor; }
            set
            {
                superpostionBGColor = value;
                this.NotifyPropertyChanged("SuperpostionBGColor");
            }
        }

        private string reduceNoiseBGColor;

        public string ReduceNoiseBGColor
        {
            get { return reduceNoiseBGColor; }
            set
            {
                reduceNoiseBGColor = value;
                this.NotifyPropertyChanged("ReduceNoiseBGColor");
            }
        }

        private string avgBGColor;

        public string AvgBGColor
        {
            get { return avgBGColor; }
            set
            {
                avgBGColor = value;
                this.NotifyPropertyChanged("AvgBGColor");
            }
        }

        private string framesBGColor;

        public string FramesBGColor
        {
            get { return framesBGColor; }
            set
            {
                framesBGColor = value;
                this.NotifyPropertyChanged("FramesBGColor");
            }
        }

        private string coeffBGColor;

        public string CoeffBGColor
        {
            get { return coeffBGColor; }
            set
            {
                coeffBGColor = value;
                this.NotifyPropertyChanged("CoeffBGColor");
            }
        }

        private string avgFramesBGColor;

        public string AvgFramesBGColor
        {
            get { return avgFramesBGColor; }
            set
            {
                avgFramesBGColor = value;
                this.NotifyPropertyChanged("AvgFramesBGColor");
            }
        }

        #endregion

        /// <summary>
        /// WarningColor is an ARGB hex string given to an entry that differs from the stored
        /// settings; NormalColor is assigned when the entry matches again.
        /// </summary>
        private readonly string WarningColor = "#FFF0F000";
        private readonly string NormalColor = "";

        private bool _saveToOneFile;

        public bool SaveToOneFile
        {
            get
            {
                return _saveToOneFile;
            }
            set
            {
                _saveToOneFile = value;
                this.NotifyPropertyChanged("SaveToOneFile");
            }
        }

        public string FilePath
        {
            get { return _FilePath.Text; }
            set { _FilePath.Text = value; }
        }

        /// <summary>
        /// The getter reads the control's Value while the setter writes its Text as a decimal
        /// string.
        /// </summary>
        public int Frames
        {
            get { return _SaveFrames.Value; }
            set { _SaveFrames.Text = value.ToString(); }
        }

        public bool IsEnableCine
        {
            // IsChecked is a nullable bool, so comparing with true maps both null and false to
            // false.
            get { return EnableBufferCine.IsChecked == true; }
            set { EnableBufferCine.IsChecked = value; }
        }

        /// <summary>
        /// Result becomes true only when Button_Click_OK passes the checks of the selected tab;
        /// OperationType then tells which tab was confirmed.
        /// </summary>
        public bool Result = false;
        public Enm_SeqSettingtype OperationType;

        /// <summary>
        /// The window does not keep the settings object alive; SeqSettings yields null once the
        /// target is collected, and the reference stays null when the constructor receives null.
        /// </summary>
        private WeakReference SeqSettingsWeakRef;
        private SeqSaveSetSave SeqSettings
        {
            get { return SeqSettingsWeakRef.Target as SeqSaveSetSave; }
        }

        /// <summary>
        /// Bytes per frame; used as the divisor when deriving MaxFrameNumber and the per-file frame
        /// limits.
        /// </summary>
        private uint mEachFrameSize = 0u;
        public int MaxFrameNumber = 0;
        private long MaxDiskSpaceMB;
        private int mCurFrameRate;
        /// <summary>
        /// The change handlers return early while SeqSettingsWeakRef is null, so taking the weak
        /// reference only after the controls are filled keeps the loaded values from being flagged
        /// as changed.
        /// </summary>
        public SeqSaveSetWnd(ref SeqSaveSetSave seqSet, int framerate, int eachFrameSize, long DiskFreeSpaceMB)
        {
            InitializeComponent();
            this.ShowInTaskbar = false;
            this.mEachFrameSize = (uint)eachFrameSize;
            this.MaxDiskSpaceMB = DiskFreeSpaceMB;
            this.mCurFrameRate = framerate;

            this.Owner = Application.Current.MainWindow;

            // In the designer the method stops here, so no settings are loaded and no frame limit
            // is computed.
            if (DesignerProperties.GetIsInDesignMode(this))
            {
                return;
            }

            if(seqSet != null)
            {
                this.FilePath = seqSet.FilePath;
                this.Frames = seqSet.SaveFrames;
                this.IsEnableCine = seqSet.IsEnableCine;

                this.EnableSuperpostion.IsChecked = seqSet.EnableSuperpostion;
                this.EnableReduceNoise.IsChecked = seqSet.EnableReduceNoise;
                this.EnableAverage.IsChecked = seqSet.EnableAverage;
                this.xMaxCompositeFrameNumber.Text = seqSet.MaxAddFrames.ToString();
                this.xAverageNumber.Text = seqSet.AvgFrames.ToString();
                this.SaveToOneFile = seqSet.SaveToOneFile;
                this.xNoiseCoeff.Text = seqSet.NoiseCoeff.ToString();
                this.SeqSettingsWeakRef = new WeakReference(seqSet);
            }
            // Runs even without settings, clamping Frames to the new limit before the hint label
            // shows that limit.
            SetMaxFrameNumber(this.mEachFrameSize);
            this.xMaxNumberHint.Content = MaxFrameNumber.ToString();

            // Makes SaveToOneFile and the color properties available to bindings on the window
            // itself.
            this.DataContext = this;
        }

        public void SetMaxFrameNumber(uint eachFrameSize)
        {
            // Computes the limit first, then lowers Frames to it when the current entry is larger.
            _SetMaxFrameNumber(eachFrameSize);
            if (Frames > MaxFrameNumber)
                Frames = MaxFrameNumber;
        }
        private void _SetMaxFrameNumber(uint eachFrameSize)
        {
            // Reserves 2048 MB, converts the rest to bytes, divides by the frame size and rounds
            // down to a multiple of 100. Example: 12048 MB free and 10485760-byte frames give
            // 10000 MB, which is 1000 frames.
            MaxFrameNumber = (int)((MaxDiskSpaceMB - 2048L) * 1024 * 1024 / eachFrameSize) / 100 * 100;
            // Clamps to [0, 20000]; less than 2048 MB free gives a negative count, which becomes
            // 0.
            MaxFrameNumber = Math.Min(20000, Math.Max(0, MaxFrameNumber));
        }

        private void Button_Click_OK(object sender, RoutedEventArgs e)
        {
            // Only the selected tab's entries are checked and written back.
            if(SaveTab.IsSelected)
            {
                if (_FilePath.Text.Length == 0 )
                {
                    MessageBox.Show("File path cannot be empty!");
                    return;
                }
                string str = _FilePath.Text;
                // 文件后缀判断
                int dotIndex = str.LastIndexOf(".");
                // The suffix is the text after the last dot; with no dot or a trailing dot it is
                // empty, and ".tif" is appended, so "C:\data\seq" becomes "C:\data\seq.tif".
                string suffix = dotIndex < 0 ? "" : str.Substring(dotIndex + 1, str.Length - dotIndex - 1);
                if (suffix.Length == 0)
                {
                    // 缺省是 tif 文件
                    suffix = "tif";
                    _FilePath.Text = str + ".tif";
                }

                // 现在允许保存的帧数大于Dcm文件上限，所以可能会存不下
                if (suffix.ToLower().Equals("dcm"))
                {
                    // The frame count is inclusive of both ends, so start 1 and end 100 give 100
                    // frames, compared against how many frames fit in the available DICOM file
                    // size.
                    uint maxFrames = (uint)(DCMSave.GetAvailableMaxFileSize()/mEachFrameSize);
                    uint frames = (uint)(xEndIndex.Value + 1 - xStartIndex.Value);

                    if(frames > maxFrames)
                    {
                        MessageBox.Show(string.Format("Not enough memory space to save so many frames(max:{0})", maxFrames));
                        return;
                    }
                }
                else if (suffix.ToLower().Equals("tif"))
                {
                    // A TIFF is limited by 32-bit sizes: with 8388608-byte frames the limit is
                    // 4294967295 / 8388608 = 511 frames.
                    uint maxFrames = UInt32.MaxValue / mEachFrameSize;
                    uint frames = (uint)(xEndIndex.Value + 1 - xStartIndex.Value);

                    if (frames > maxFrames)
                    {
                        MessageBox.Show(string.Format("Tiff file size can not exceed 4GBytes(max frame:{0})", maxFrames));
                        return;
                    }
                }

                OperationType = Enm_SeqSettingtype.Save;
                this.SeqSettings.FilePath = _FilePath.Text;
                // The entered indices are treated as 1-based and stored 0-based, so 1 becomes 0
                // and 100 becomes 99; a 0 stays 0.
                this.SeqSettings.StartIndex = xStartIndex.Value>0? xStartIndex.Value-1:xStartIndex.Value;
                this.SeqSettings.EndIndex = xEndIndex.Value>0? xEndIndex.Value-1:xEndIndex.Value;
                this.SeqSettings.SaveToOneFile = SaveToOneFile;
            }
            else if(SettingTab.IsSelected)
            {
                // Zero and values above MaxFrameNumber are rejected and the window stays open.
                if (Frames == 0)
                {
                    MessageBox.Show("Frame number cannot be empty or 0!");
                    return;
                }
                else if (Frames > MaxFrameNumber)
                {
                    MessageBox.Show(string.Format("Please input a number 1~{0}!", MaxFrameNumber));
                    return;
                }

                // Check [maxframe>framerate]
                int maxframe = StoreStrategy.CalcMaxFrames(this.mEachFrameSize, (uint)Frames, mCurFrameRate);
                // When the estimate is below the requested count and cine buffering is on, only a
                // warning is shown; the settings are still saved.
                if(maxframe < Frames && IsEnableCine)
                {
                    MessageBox.Show(string.Format("Please reduce framerate, or it will lose frame when write to disk"));
                }

                OperationType = Enm_SeqSettingtype.Setting;
                this.SeqSettings.SaveFrames = Frames;
                this.SeqSettings.IsEnableCine = IsEnableCine;
            }
            else if(ProcessTab.IsSelected)
            {
                OperationType = Enm_SeqSettingtype.ProcessImg;

                // The coefficient is checked first, so the shared settings are written only once
                // every entry is valid.
                float noiseCoeff;
                if (!float.TryParse(this.xNoiseCoeff.Text, out noiseCoeff))
                {
                    MessageBox.Show("Please input a legal float!");
                    return;
                }
                else if (noiseCoeff > 1.0f || noiseCoeff < 0)
                {
                    // An out-of-range value returns without setting Result.
                    MessageBox.Show(Application.Current.MainWindow, "The coeff should be a float in [0, 1]!");
                    return;
                }

                // MaxAddFrames and AvgFrames come from the controls' Value properties, not from
                // their text.
                this.SeqSettings.EnableSuperpostion = this.EnableSuperpostion.IsChecked == true;
                this.SeqSettings.EnableReduceNoise = this.EnableReduceNoise.IsChecked == true;
                this.SeqSettings.EnableAverage = this.EnableAverage.IsChecked == true;
                this.SeqSettings.MaxAddFrames = xMaxCompositeFrameNumber.Value;
                this.SeqSettings.AvgFrames = xAverageNumber.Value;
                this.SeqSettings.NoiseCoeff = noiseCoeff;
            }
            
            // Hide, unlike Close, does not run OnClosing, so Result keeps the true set here.
            Result = true;
            this.Hide();
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // Closing from the title bar or by any other route reports the dialog as cancelled.
            Result = false;
            base.OnClosing(e);
        }

        private void OnOpenPath(object sender, RoutedEventArgs e)
        {
            // The chosen path replaces the text box; cancelling the dialog leaves it as it was.
            Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog();
            dlg.DefaultExt = ".tif | .raw | .dcm";
            dlg.Filter = "tif files(*.tif)|*.tif|raw files(*.raw)|*.raw|dcm files(*.dcm)|*.dcm";
            if (dlg.ShowDialog() == true)
            {
                this._FilePath.Text = dlg.FileName;
            }
        }

        private void OnSelectTab(object sender, SelectionChangedEventArgs e)
        {
            // The notes label is hidden only while the process tab is selected.
            if(this.ProcessTab.IsSelected)
            {
                this.xNotes.Visibility = System.Windows.Visibility.Hidden;
            }
            else
            {
                this.xNotes.Visibility = System.Windows.Visibility.Visible;
            }
        }

        private void OnCheckChange(object sender, RoutedEventArgs e)
        {
            if (this.SeqSettingsWeakRef == null)
            {
                return;
            }
            CheckBox checkbox = sender as CheckBox;
            bool currState = checkbox.IsChecked == true;
            // Averaging excludes the other two options: any change to noise reduction or
            // superposition unchecks averaging, and any change to averaging unchecks both.
            if (checkbox == this.EnableReduceNoise)
            {
                this.EnableAverage.IsChecked = false;
                // XOR is true when the box differs from the stored flag: stored true and now
                // unchecked gives true ^ false, so the warning color is shown.
                if(this.SeqSettings.EnableReduceNoise ^ currState)
                {
                    this.ReduceNoiseBGColor = this.WarningColor;
                }
                else
                {
                    this.ReduceNoiseBGColor = this.NormalColor;
                }
            }
            else if (checkbox == this.EnableSuperpostion)
            {
                this.EnableAverage.IsChecked = false;
                if (this.SeqSettings.EnableSuperpostion ^ currState)
                {
                    this.SuperpostionBGColor = this.WarningColor;
                }
                else
                {
                    this.SuperpostionBGColor = this.NormalColor;
                }
            }
            else if (checkbox == this.EnableAverage)
            {
                this.EnableReduceNoise.IsChecked = false;
                this.EnableSuperpostion.IsChecked = false;
                if (this.SeqSettings.EnableAverage ^ currState)
                {
                    this.AvgBGColor = this.WarningColor;
                }
                else
                {
                    this.AvgBGColor = this.NormalColor;
                }
            }

        }

        private void OnChanged(object sender, TextChangedEventArgs e)
        {
            if (this.SeqSettingsWeakRef == null)
            {
                return;
            }
            // Text that fails to parse leaves the field's color as it was; with MaxAddFrames
            // stored as 5, typing 8 sets the warning color and typing 5 again restores
            // NormalColor.
            TextBox currentField = sender as TextBox;
            if (currentField == this.xMaxCompositeFrameNumber)
            {
                int tempFrame;
                if (int.TryParse(currentField.Text, out tempFrame))
                {
                    if (this.SeqSettings.MaxAddFrames.Equals(tempFrame))
                        this.FramesBGColor = this.NormalColor;
                    else
                        this.FramesBGColor = this.WarningColor;
                }
            }
            else if (currentField == this.xNoiseCoeff)
            {
                float tempCoeff;
                if (float.TryParse(currentField.Text, out tempCoeff))
                {
                    // The parsed float is compared exactly with the stored coefficient, so "0.50"
                    // matches a stored 0.5 and restores NormalColor.
                    if (this.SeqSettings.NoiseCoeff.Equals(tempCoeff))
                        this.CoeffBGColor = this.NormalColor;
                    else
                        this.CoeffBGColor = this.WarningColor;
                }
            }
            else if (currentField == this.xAverageNumber)
            {
                int tempFrame;
                if (int.TryParse(currentField.Text, out tempFrame))
                {
                    if (this.SeqSettings.AvgFrames.Equals(tempFrame))
                        this.AvgFramesBGColor = this.NormalColor;
                    else
                        this.AvgFramesBGColor = this.WarningColor;
                }
            }
        }
    }
}
