/*
 * Backs a WPF dialog that edits frame superposition and noise-reduction settings and offline
 * offset, gain and defect correction settings, and that saves a processed frame range. The
 * committed settings are held in the static PostCoeff and CorrectionInfo, so every new window
 * reloads its controls from them in the constructor. Pending edits are compared against those
 * committed values, and any mismatch sets a warning colour on a background-colour property that is
 * bound through INotifyPropertyChanged. The work is done by the subscribers of SaveDel,
 * SetPostProcessParaDel and SetCorrectOption, which the click handlers call once their input
 * checks pass.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using IMG.Process;
using MessageBox = System.Windows.MessageBox;

namespace iDetector
{
    /// <summary>
    /// PostProcessWnd.xaml 的交互逻辑
    /// </summary>
    public partial class PostProcessWnd : Window, INotifyPropertyChanged
    {
        #region Saving Images
        /// <summary>
        /// Public and static, so it can be set before a window exists; the constructor copies it
        /// into PostCoeff.tempDataPath each time a window is built.
        /// </summary>
        public static string storeFilePath = SaveProcessedImage.tempDataPath;
        private string dstFilePath;
        #endregion

        #region Post Processing
        /// <summary>
        /// Committed post-processing settings, shared by all instances. The controls show these
        /// values on open, and the change handlers compare edits against them; ResetPostCoeff
        /// restores these same starting values.
        /// </summary>
        private static ProcessedCoeff PostCoeff = new ProcessedCoeff(){maxAddFrames = 16, noiseCoeff = 0.5f};
        #endregion

        #region Correction
        /// <summary>
        /// Committed correction state, shared by all instances. SetCorrectionParams can replace it
        /// with an object from outside, and a successful OnSetCorrection updates it.
        /// </summary>
        private static OfflineCorrectionParams CorrectionInfo = new OfflineCorrectionParams();
        #endregion

        public event PropertyChangedEventHandler     PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged for the given name so that bindings to the colour, flag and path
        /// properties refresh; nothing happens when there are no listeners.
        /// </summary>
        public        void NotifyPropertyChanged(string property)
        {
            if (null != PropertyChanged)
                PropertyChanged(this, new PropertyChangedEventArgs(property));
        }

        #region BGColor

        private string superpostionBGColor;
        private string reduceNoiseBGColor;
        private string framesBGColor;
        private string coeffBGColor;

        public string SuperpostionBGColor
        {
            get { return superpostionBGColor; }
            set { superpostionBGColor = value; NotifyPropertyChanged("SuperpostionBGColor"); }
        }
        public string ReduceNoiseBGColor
        {
            get { return reduceNoiseBGColor; }
            set { reduceNoiseBGColor = value; NotifyPropertyChanged("ReduceNoiseBGColor"); }
        }
        public string FramesBGColor
        {
            get { return framesBGColor; }
            set { framesBGColor = value; NotifyPropertyChanged("FramesBGColor"); }
        }
        public string CoeffBGColor
        {
            get { return coeffBGColor; }
            set { coeffBGColor = value; NotifyPropertyChanged("CoeffBGColor"); }
        }
        #endregion BGColor

        /// <summary>
        /// Arguments are the destination path and a zero-based start and end frame index (see
        /// OnSave).
        /// </summary>
        public event Action<string, int, int> SaveDel;
        public event Action<ProcessedCoeff> SetPostProcessParaDel;
        /// <summary>
        /// The handler returns a status code, where 0 means success; any other value is passed to
        /// ErrorHelper for the error message.
        /// </summary>
        public event Func<OfflineCorrectionInfo, int> SetCorrectOption;
        public PostProcessWnd()
        {
            InitializeComponent();
            Owner = Application.Current.MainWindow;
            ShowInTaskbar = false;

            // The constructor loads the controls from the static committed settings, so an edit
            // that was never applied with Set is not kept across windows.
            PostCoeff.tempDataPath = storeFilePath;
            EnableReduceNoise.IsChecked = PostCoeff.enableReduceNoise;
            EnableSuperpostion.IsChecked = PostCoeff.enableSuperostion;
            FrameNumber.Text = PostCoeff.maxAddFrames.ToString();
            NoiseCoeff.Text = PostCoeff.noiseCoeff.ToString();
            
            InitCorrectionTab();
            
            // DataContext is set after InitCorrectionTab, so the bindings first read the
            // properties once they already hold the committed values.
            DataContext = this;
        }

        /// <summary>
        /// Restores PostCoeff to the same values as its static initializer and switches off both
        /// superposition and noise reduction; open windows and tempDataPath are left unchanged.
        /// </summary>
        public static void ResetPostCoeff()
        {
            PostCoeff.maxAddFrames = 16;
            PostCoeff.noiseCoeff = 0.5f;
            PostCoeff.enableSuperostion = false;
            PostCoeff.enableReduceNoise = false;
        }
        /// <summary>
        /// A count below 1 is treated as unbounded, so the end index becomes int.MaxValue. For
        /// example, 0 or -5 both show 2147483647.
        /// </summary>
        public void SetFramesNumber(int totalNumber)
        {
            if (totalNumber < 1)
                totalNumber = int.MaxValue;
            xEndIndex.Text = totalNumber.ToString();
        }
        #region Click

        private void OnOpenPath(object sender, RoutedEventArgs e)
        {
            FilePath.Text = FileDialog.SaveFile();
        }

        /// <summary>
        /// Does nothing when SaveDel has no subscriber. An empty path, or a state where neither
        /// denoising nor offline correction is committed, is rejected with a message before the
        /// handler is called.
        /// </summary>
        private void OnSave(object sender, RoutedEventArgs e)
        {
            if (null != SaveDel)
            {
                dstFilePath = FilePath.Text;
                if (null == dstFilePath || dstFilePath.Length == 0)
                {
                    MessageBox.Show(Application.Current.MainWindow, "Please input file path!");
                    return;
                }                
                //添加没做平均 保存纠正后数据的判断
                if (!(HadDoneDenoise() || HadDoneOfflineCorrection()))
                {
                    MessageBox.Show(Application.Current.MainWindow, "The original file existed! No post process.");
                    return;
                }
                // The start and end controls count from 1, and SaveDel receives zero-based
                // indices. For example, frames 1 to 10 in the controls are passed as 0 and 9.
                SaveDel(dstFilePath, xStartIndex.Value - 1, xEndIndex.Value - 1);
            }
        }

        /// <summary>
        /// Reads the committed PostCoeff flags and not the check boxes, so a box that is ticked but
        /// not yet applied does not allow saving.
        /// </summary>
        private bool HadDoneDenoise()
        {
            return PostCoeff.enableSuperostion || PostCoeff.enableReduceNoise;
        }

        /// <summary>
        /// The noise coefficient is checked first. PostCoeff changes only when the coefficient
        /// parses and lies in [0, 1], and it is updated before the handler runs, so the handler
        /// receives the new values.
        /// </summary>
        private void OnSet(object sender, RoutedEventArgs e)
        {
            if (null != SetPostProcessParaDel)
            {
                float coeff;
                // On a parse failure, nothing is stored in PostCoeff.
                if (!float.TryParse(NoiseCoeff.Text, out coeff))
                {
                    MessageBox.Show(Application.Current.MainWindow, "Please input a legal float!");
                    return;
                }
                // Out-of-range values are rejected, and the handler is not called.
                if (coeff > 1 || coeff < 0)
                {
                    MessageBox.Show(Application.Current.MainWindow, "The coeff should be a float in [0, 1]!");
                    return;
                }
                PostCoeff.enableSuperostion = EnableSuperpostion.IsChecked == true;
                PostCoeff.enableReduceNoise = EnableReduceNoise.IsChecked == true;
                PostCoeff.maxAddFrames = FrameNumber.Value;
                PostCoeff.noiseCoeff = coeff;
                
                SetPostProcessParaDel(PostCoeff);
                // Once applied, the controls match PostCoeff again, so every post-processing
                // warning highlight is cleared.
                SuperpostionBGColor = NormalColor;
                ReduceNoiseBGColor = NormalColor;
                FramesBGColor = NormalColor;
                CoeffBGColor = NormalColor;
            }
        }
        #endregion

        #region Change

        private readonly string WarningColor = "#FFF0F000";
        private readonly string NormalColor = "";

        /// <summary>
        /// Highlights a check box whose state differs from the committed PostCoeff flag and clears
        /// the highlight once it matches again. For example, ticking noise reduction while it is
        /// committed as off sets the warning colour, and unticking it clears the colour.
        /// </summary>
        private void OnCheckChange(object sender, RoutedEventArgs e)
        {
            var box = sender as CheckBox;
            if (box == EnableReduceNoise)
            {
                var check = box.IsChecked == true;
                if (!PostCoeff.enableReduceNoise.Equals(check))
                {
                    ReduceNoiseBGColor = WarningColor;
                }
                else
                {
                	ReduceNoiseBGColor = NormalColor;
                }
            }
            else if (box == EnableSuperpostion)
            {
                var check = box.IsChecked == true;
                if (!PostCoeff.enableSuperostion.Equals(check))
                {
                    SuperpostionBGColor = WarningColor;
                }
                else
                {
                    SuperpostionBGColor = NormalColor;   
                }
            }
        }

        /// <summary>
        /// Text that does not parse leaves the current highlight as it is. For example, typing "1."
        /// in the coefficient box keeps the previous colour until the text parses again.
        /// </summary>
        private void OnChanged(object sender, TextChangedEventArgs e)
        {
            var box = sender as TextBox;
            if (box == FrameNumber)
            {
                int value;
                if (Int32.TryParse(box.Text, out value))
                {
                    if (PostCoeff.maxAddFrames.Equals(value))
                    {
                        FramesBGColor = NormalColor;
                    }
                    else
                    {
                        FramesBGColor = WarningColor;   
                    }
                }
            }
            else if (box == NoiseCoeff)
            {
                float value;
                if (float.TryParse(box.Text, out value))
                {
                    // The comparison is exact float equality, so "0.50" and "0.5" both match a
                    // committed 0.5, but any other parsed value is flagged.
                    if (PostCoeff.noiseCoeff.Equals(value))
                    {
                        CoeffBGColor = NormalColor;
                    }
                    else
                    {
                        CoeffBGColor = WarningColor;   
                    }
                }
            }
        }
        #endregion Change

        #region Correction

        private bool enableOffsetCorrection;
        /// <summary>
        /// Each correction flag setter also recomputes its warning colour against the committed
        /// CorrectionInfo flag, so the highlight follows every change made through the binding.
        /// </summary>
        public bool EnableOffsetCorrection
        {
            get{ return enableOffsetCorrection;}
            set { 
                enableOffsetCorrection = value;
                OffsetCBBGColor = (value == CorrectionInfo.bDoPreOffset) ? NormalColor : WarningColor;
                NotifyPropertyChanged("EnableOffsetCorrection");
            }
        }

        private bool enableGainCorrection;
        public bool EnableGainCorrection
        {
            get { return enableGainCorrection; }
            set
            {
                enableGainCorrection = value;
                GainCBBGColor = (value == CorrectionInfo.bDoGain) ? NormalColor : WarningColor;
                NotifyPropertyChanged("EnableGainCorrection");
            }
        }

        private bool enableDefectCorrection;
        public bool EnableDefectCorrection
        {
            get { return enableDefectCorrection; }
            set
            {
                enableDefectCorrection = value;
                DefectCBBGColor = (value == CorrectionInfo.bDoDefect) ? NormalColor : WarningColor;
                NotifyPropertyChanged("EnableDefectCorrection");
            }
        }

        private float offsetTemplateFreq;
        public float OffsetTemplateFreq
        {
            get { return offsetTemplateFreq; }
            // The value is rounded to one decimal place, so 2.46 is stored as 2.5; OnSetCorrection
            // derives the interval from this rounded value.
            set { offsetTemplateFreq = (float)Math.Round(value, 1); NotifyPropertyChanged("OffsetTemplateFreq"); }
        }

        private string workdirPath;
        public string WorkdirPath
        {
            get { return workdirPath; }
            set { workdirPath = value; NotifyPropertyChanged("WorkdirPath"); }
        }

        #region Product&ExpMode

        public ObservableCollection<EnumDisplayItem> ProductList { get; set; }

        private EnumDisplayItem _CurProduct;
        /// <summary>
        /// Unlike the correction flags, the product choice is written straight into the shared
        /// CorrectionInfo as soon as it is selected, without waiting for OnSetCorrection; a null
        /// selection leaves the stored number unchanged.
        /// </summary>
        public EnumDisplayItem CurProduct
        {
            get { return _CurProduct; }
            set
            {
                _CurProduct = value;
                if (null != value)
                {
                    CorrectionInfo.nFpdProdNo = _CurProduct.Val;
                }
                NotifyPropertyChanged("CurProduct");
            }
        }


        public ObservableCollection<EnumDisplayItem> ExpModeList { get; set; }

        private EnumDisplayItem _CurExpMode;
        public EnumDisplayItem CurExpMode
        {
            get { return _CurExpMode; }
            set
            {
                // The exposure mode behaves like CurProduct: it is written into CorrectionInfo at
                // once, and again by a successful OnSetCorrection.
                _CurExpMode = value;
                if (null != value)
                {
                    CorrectionInfo.nFpdExpMode = _CurExpMode.Val;
                }
                NotifyPropertyChanged("CurExpMode");
            }
        }
        #endregion

        #region Offset&Gain&Defect BGColor
        private string offsetCBBGColor;
        public string OffsetCBBGColor
        {
            get { return offsetCBBGColor; }
            set { offsetCBBGColor = value; NotifyPropertyChanged("OffsetCBBGColor"); }
        }

        private string gainCBBGColor;
        public string GainCBBGColor
        {
            get { return gainCBBGColor; }
            set { gainCBBGColor = value; NotifyPropertyChanged("GainCBBGColor"); }
        }

        private string defectCBBGColor;
        public string DefectCBBGColor
        {
            get { return defectCBBGColor; }
            set { defectCBBGColor = value; NotifyPropertyChanged("DefectCBBGColor"); }
        }
        #endregion

        private int imgWidth;
        private int imgHeight;
        /// <summary>
        /// Stores the image size, which OnSetCorrection sends as nImgWidth and nImgHeight.
        /// </summary>
        public void SetImageInfo(int widht, int height)
        {
            imgWidth = widht;
            imgHeight = height;
        }
        private bool HadDoneOfflineCorrection()
        {
            return CorrectionInfo.bDoDefect || CorrectionInfo.bDoGain || CorrectionInfo.bDoPreOffset;
        }

        private static System.WeakReference CorrectionRef;
        /// <summary>
        /// CorrectionRef is static, so only the first call in the process takes effect; later calls
        /// return at once and keep the CorrectionInfo that is already in place. CorrectionInfo is
        /// set from the reference's Target.
        /// </summary>
        public void SetCorrectionParams(ref OfflineCorrectionParams option)
        {
            if (null != CorrectionRef)
                return;
            CorrectionRef = new WeakReference(option);
            CorrectionInfo = (OfflineCorrectionParams)CorrectionRef.Target;
        }

        /// <summary>
        /// Asks the handler to switch off all three corrections while keeping the product, image
        /// size, work directory and subset, then clears the local flags, work directory and
        /// interval. SetCorrectOption is called without a null check, so a subscriber must be
        /// attached before this is used.
        /// </summary>
        public void ResetCorrectionInfo()
        {
            SetCorrectOption(new OfflineCorrectionInfo()
                                 {
                                     nFpdProdNo = CorrectionInfo.nFpdProdNo,
                                     nFpdSeqInterval = CorrectionInfo.nFpdSeqInterval,
                                     nImgWidth = CorrectionInfo.nImgWidth,
                                     nImgHeight = CorrectionInfo.nImgHeight,
                                     pszFpdWorkDir = CorrectionInfo.pszFpdWorkDir,
                                     pszFpdCaliSubset = CorrectionInfo.pszFpdCaliSubset,
                                     bDoPreOffset = false,
                                     bDoGain = false,
                                     bDoDefect = false,
                                     bPreOffsetDone = false
                                 }
                );
            CorrectionInfo.bDoDefect = false;
            CorrectionInfo.bDoGain = false;
            CorrectionInfo.bDoPreOffset = false;
            CorrectionInfo.pszFpdWorkDir = "";
            CorrectionInfo.nFpdSeqInterval = 0;
        }

        private void InitCorrectionTab()
        {
            InitProductList();
            InitExpModeList();
            
            // The properties are assigned from the committed values, so each flag setter compares
            // equal values and the correction highlights start out cleared.
            WorkdirPath = CorrectionInfo.FullWorkDirPath;
            EnableOffsetCorrection = CorrectionInfo.bDoPreOffset;
            EnableGainCorrection = CorrectionInfo.bDoGain;
            EnableDefectCorrection = CorrectionInfo.bDoDefect;
            OffsetTemplateFreq = CorrectionInfo.OffsetTemplateFreq;

            // Selects the first list entry whose value matches the committed product or mode; if
            // none matches, the selection stays null.
            foreach (var item in ProductList)
            {
                if (item.Val == CorrectionInfo.nFpdProdNo)
                {
                    CurProduct = item;
                    break;
                }
            }

            foreach (var item in ExpModeList)
            {
                if (item.Val == CorrectionInfo.nFpdExpMode)
                {
                    CurExpMode = item;
                    break;
                }
            }
        }

        private void InitProductList()
        {
            var list = SDKEnumCollector.LoadParam("Enm_ProdType");
            // Products are listed in alphabetical order of their labels.
            ProductList = new ObservableCollection<EnumDisplayItem>(list.OrderBy(item => item.Label));
        }

        private void InitExpModeList()
        {
            ExpModeList = SDKEnumCollector.LoadParam("Enm_ExpMode");          
            foreach (var item in ExpModeList)
            {
                // Removes the fixed prefix and appends the numeric value. For example, a label
                // "ExpMode_Abc" with value 3 becomes "Abc(3)".
                item.Label = string.Format("{0}({1})", item.Label.Remove(0, "ExpMode_".Length), item.Val);
            }
        }

        #region OpenWorkDir
        private void OnOpenWorkDir(object sender, RoutedEventArgs e)
        {
            var folder = new FolderBrowserDialogEx();
            folder.ShowNewFolderButton = true;
            folder.ShowFullPathInEditBox = true;
            // A cancelled dialog leaves WorkdirPath unchanged.
            if (System.Windows.Forms.DialogResult.OK != folder.ShowDialog())
            {
                return;
            }
            WorkdirPath = folder.SelectedPath;
        }
        #endregion

        #region SetCorrection
        /// <summary>
        /// Every failure, whether from an explicit throw, a Substring or Remove on an unexpected
        /// path, or a null selection, is caught and shown as a message. CorrectionInfo is updated
        /// only when the handler returns 0.
        /// </summary>
        private void OnSetCorrection(object sender, RoutedEventArgs e)
        {
            try
            {
                if (string.IsNullOrEmpty(WorkdirPath))
                {
                    throw new ArgumentException("Workdir path cannot be empty!");
                }
                // Trailing backslashes are stripped so that the parsing below sees a path that
                // ends with the subset name.
                WorkdirPath = WorkdirPath.TrimEnd('\\');
                if(null != SetCorrectOption)
                {
                    var subStr = WorkdirPath.Substring(WorkdirPath.LastIndexOf("\\") + 1,
                        WorkdirPath.Length - WorkdirPath.LastIndexOf("\\") - 1);
                    if (-1 == WorkdirPath.LastIndexOf("Correct"))
                    {
                        throw new ArgumentException("Workdir path is incorrect!");
                    }
                    // The path is split at the last "Correct": the part before it becomes the work
                    // directory, and whatever follows "Correct\" becomes the subset. For example,
                    // "D:\Data\Correct\Set1" gives "D:\Data\" and "Set1". If nothing follows
                    // "Correct", Remove throws and the catch reports it.
                    var workDir = WorkdirPath.Substring(0,WorkdirPath.LastIndexOf("Correct"));

                    subStr = WorkdirPath.Remove(0, string.Format(@"{0}Correct\", workDir).Length);

                    var result = SetCorrectOption(
                        new OfflineCorrectionInfo()
                        {
                            nFpdProdNo = CurProduct.Val,
                            nFpdSeqInterval = (int)(OffsetTemplateFreq == 0 ? 0 : 1000 / OffsetTemplateFreq), /* fpd的数据间隔时间(单位:ms)*/
                            nFpdExpMode = CurExpMode.Val,
                            nImgWidth = imgWidth,
                            nImgHeight = imgHeight,
                            pszFpdWorkDir = workDir, /* fpd校正全局根目录即：GlobalFpdDir*/
                            pszFpdCaliSubset = subStr, /* 当前使用校正子集名称*/
                            bDoPreOffset = EnableOffsetCorrection, /* 是否做预采offset校正(0:不做; 1:做)*/
                            bDoGain = EnableGainCorrection, /* 是否做gain校正(0:不做; 1:做)*/
                            bDoDefect = EnableDefectCorrection, /* 是否做defect校正(0:不做; 1:做)*/
                            bPreOffsetDone = false /* 预采offset是否已经完成(初始化时必须置为false)*/
                        }
                    );
                    if (0 != result)
                    {
                        MessageBox.Show(Application.Current.MainWindow, 
                            string.Format("Set correction failed!Err={0}",ErrorHelper.GetErrorDesp(result)));
                    }
                    else
                    {
                        CorrectionInfo.OffsetTemplateFreq = OffsetTemplateFreq;
                        CorrectionInfo.bDoDefect = EnableDefectCorrection;
                        CorrectionInfo.bDoGain = EnableGainCorrection;
                        CorrectionInfo.bDoPreOffset = EnableOffsetCorrection;
                        CorrectionInfo.FullWorkDirPath = WorkdirPath;
                        // The interval in milliseconds is 1000 divided by the frequency, truncated
                        // to an int, and a frequency of 0 gives 0. For example, 2.5 gives 400 and
                        // 3 gives 333.
                        CorrectionInfo.nFpdSeqInterval = (int)(OffsetTemplateFreq == 0 ? 0 : 1000 / OffsetTemplateFreq);
                        CorrectionInfo.nFpdExpMode = CurExpMode.Val;
                        // The committed flags now equal the bound ones, so all three correction
                        // highlights are cleared.
                        DefectCBBGColor = NormalColor;
                        GainCBBGColor = NormalColor;
                        OffsetCBBGColor = NormalColor;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(Application.Current.MainWindow, ex.Message);
            }
        }
        #endregion
        #endregion Correction
    }
}
