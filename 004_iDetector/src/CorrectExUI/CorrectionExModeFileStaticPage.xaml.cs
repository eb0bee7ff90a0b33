/*
 * Shows the calibration template sets under the work directory's Correct folder and drives the
 * detector SDK operations that act on them. Rows are either one per subfolder or one per parsed
 * application acquisition mode, each with its offset, gain, defect, lag and factory-gain file
 * status. Button handlers check the selection, call the SDK and usually disable the whole control.
 * The SDK answers through OnSdkCallback, which copies pointer payloads and posts to ProcessEvent
 * on the UI thread. ProcessEvent re-enables the view, updates status text and chains multi-step
 * work: downloads are taken from the end of _downloadList as _loadFileStatus counts down, and
 * panel file queries drain UploadFileTypeQueue.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Threading;
using iDetector;
using Microsoft.Win32;
using System.IO.MemoryMappedFiles;

namespace iDetector.CorrectExUI
{
    /// <summary>
    /// Interaction logic for CorrectionExModeFileStaticPage.xaml
    /// </summary>
    public partial class CorrectionExModeFileStaticPage : System.Windows.Controls.UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Shared countdown for every DispatcherTimer on this page. Each tick handler decrements it
        /// once and gives up when it reaches zero. The button handlers and
        /// CloseGenHWPreOffsetProgressWnd reset it before their timer runs, so only one timer
        /// sequence can use it at a time without disturbing another.
        /// </summary>
        private int LoopCount = 300;
        /// <summary>
        /// Maps the detector's validity state numbers to display text by position: 0 gives
        /// "absent", 1 and 2 both give "valid", 3 gives "invalid" and 4 gives "unmatched". A state
        /// outside 0 to 4 throws IndexOutOfRangeException where the array is indexed.
        /// </summary>
        private  string[] templateStateInfo = { "absent", "valid", "valid", "invalid", "unmatched" };
        /// <summary>
        /// Indexed by nParam1 of an ENM_AUTH_EXPIRE event to name the file type in the tooltip,
        /// e.g. 2 gives "Gain" and 5 gives "Lag". A larger index throws IndexOutOfRangeException.
        /// </summary>
        private  string[] fileTypeName = { "", "Offset", "Gain", "MostGain", "Defect", "Lag" };

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Appended to Prop_Attr_WorkDir with no separator of its own and then followed by "\\" and
        /// a subset name. A gain file therefore resolves to WorkDir + "Correct\\" + subset + "\\" +
        /// file name.
        /// </summary>
        string TemplatePath = "Correct";
        /// <summary>
        /// Assigned to ModeMessageColor or FileMessageColor whenever a status text reports a
        /// problem. NormalColor is assigned for progress and success texts.
        /// </summary>
        string WarningColor = "#EE7600";
        string NormalColor = "";
        /// <summary>
        /// Backing fields of the two bound color properties. Change them only through the
        /// properties so that PropertyChanged fires.
        /// </summary>
        string modeMessageColor;
        string fileMessageColor;
        Detector Instance;
        /// <summary>
        /// Holds the parsed application modes. It is non-null only for products put in
        /// application-mode layout (InitUILayout gives them an empty list), and InitSubsetSettings
        /// uses its null-ness to choose between listing these modes and scanning subfolders. The
        /// AcquisitionMode objects are reused across rescans, so their validity fields are
        /// rewritten in place.
        /// </summary>
        List<AcquisitionMode> _mAcqModeList;
        /// <summary>
        /// _mCurMode is the mode the page treats as running: the first "in use" entry, or whatever
        /// SwitchAcquisitionMode last set. _mActiveMode is the row the Active button last picked,
        /// or that same first "in use" entry. UpdateApplicationModeEx switches to _mActiveMode.
        /// </summary>
        AcquisitionMode _mCurMode;
        AcquisitionMode _mActiveMode;
        /// <summary>
        /// Subset name returned by GetActiveSubset. Initialize seeds it from the default subset,
        /// and a successful mode change replaces it with _mCurMode.Subset.
        /// </summary>
        public string _strActiveSubset = "";
        SDKInvokeProxy SdkInvokeProxy;
        /// <summary>
        /// Progress dialogs for hardware template generation. They are kept so the matching Close
        /// method can shut them when the SDK reports that the task has ended.
        /// </summary>
        GenHWOffsetProgressWnd _genHWPreOffsetWnd;
        GenHWTFTTemplateProgressWnd _genHWTFTTemplateWnd;
        /// <summary>
        /// Timer is the poll timer created by the hardware template buttons. UIDelayRecoverTimer
        /// runs only after a successful pre-offset, to hold the full progress bar briefly before
        /// the button returns.
        /// </summary>
        DispatcherTimer Timer;
        DispatcherTimer UIDelayRecoverTimer;
        /// <summary>
        /// True from the moment a hardware template button starts Timer until a tick handler or a
        /// Close method stops it. The Close methods stop Timer only while this is true.
        /// CloseGenHWPreOffsetProgressWnd also uses it to choose between delayed and immediate UI
        /// recovery.
        /// </summary>
        bool bNeedStopTimer;

        /// <summary>
        /// Row to reselect after InitSubsetSettings rebuilds _ModeList. A value of -1, or an index
        /// past the new row count, leaves the selection unset, although the single-row rule can
        /// still select row 0.
        /// </summary>
        int _LastAcqModeSelectIndex = -1;
        /// <summary>
        /// Title given to the progress window that a tick handler opens. Only the TFT button sets
        /// it.
        /// </summary>
        string genTitle= "";

        /// <summary>  
        /// 通知UI界面属性值发生了更新  
        /// </summary>  
        /// <param name="property"></param>  
        public void NotifyPropertyChanged(string property)
        {
            // Raised for ModeMessageColor and FileMessageColor so that the bound status texts
            // change color.
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }
        public string ModeMessageColor
        {
            get
            {
                return modeMessageColor;
            }
            set
            {
                modeMessageColor = value;
                NotifyPropertyChanged("ModeMessageColor");

            }
        }

        public string FileMessageColor
        {
            get
            {
                return fileMessageColor;
            }
            set
            {
                fileMessageColor = value;
                NotifyPropertyChanged("FileMessageColor");

            }
        }

        /// <summary>
        /// Set by the first InitUILayout call, so column removal and the product layout are applied
        /// only once per instance.
        /// </summary>
        private bool bInitedLayout { get; set; }
        /// <summary>
        /// The column widths are static, so every instance of this page shares them. Unloaded
        /// stores the user's widths and the next InitUILayout applies them, which keeps the sizes
        /// across page reloads within the process.
        /// </summary>
        private static double ColWidth_Index = 40;
        private static double ColWidth_Subset = 125;
        private static double ColWidth_Activity = 70;
        private static double ColWidth_AcqMode = 85;
        private static double ColWidth_Binning = 60;
        private static double ColWidth_Freq = 40;
        private static double ColWidth_PGA = 40;
        private static double ColWidth_Offset = 60;
        private static double ColWidth_Gain = 60;
        private static double ColWidth_Defect = 60;
        private static double ColWidth_Lag = 60;
        /// <summary>
        /// Delegate that OnSdkCallback posts to the dispatcher. The constructor points it at
        /// ProcessEvent and Clear sets it to null.
        /// </summary>
        private SdkCallbackEventHandler_WithImgParam _mainPageDetSdkCbEventHdr = null;
        /// <summary>
        /// Custom accessors that add and remove handlers without a lock. Each pass reads the
        /// current delegate, builds the new combination and installs it with CompareExchange only
        /// if the field still holds the value that was read. If another thread changed the field in
        /// the meantime, the loop retries with that newer value.
        /// </summary>
        private event SdkCallbackEventHandler_WithImgParam SdkEventHandler
        {
            add
            {
                SdkCallbackEventHandler_WithImgParam handler = _mainPageDetSdkCbEventHdr; 
                SdkCallbackEventHandler_WithImgParam snapshot;
                do
                {
                    snapshot = handler;
                    SdkCallbackEventHandler_WithImgParam combined = (SdkCallbackEventHandler_WithImgParam)Delegate.Combine(snapshot,value);
                    // CompareExchange returns the field's value from before the swap. When that
                    // differs from snapshot, the swap did not happen and the loop runs again.
                    handler = System.Threading.Interlocked.CompareExchange(
                        ref _mainPageDetSdkCbEventHdr, combined, snapshot);
                } while (handler != snapshot);
            }
            remove
            {
                SdkCallbackEventHandler_WithImgParam handler = _mainPageDetSdkCbEventHdr;
                SdkCallbackEventHandler_WithImgParam snapshot;
                do
                {
                    snapshot = handler;
                    SdkCallbackEventHandler_WithImgParam remaining = (SdkCallbackEventHandler_WithImgParam)Delegate.Remove(snapshot, value);
                    handler = System.Threading.Interlocked.CompareExchange(
                        ref _mainPageDetSdkCbEventHdr, remaining, snapshot);
                } while (handler != snapshot);
            }
        }
        private Action _updateDetPageParamsAct = null;
        /// <summary>
        /// Raised through its backing field by UpdateApplicationModeEx after a mode switch, so the
        /// owning detector page can refresh its parameters. Add and remove use the same
        /// compare-and-retry loop as SdkEventHandler.
        /// </summary>
        public event Action UpdateDetPageParams
        {
            add
            {
                Action handler = _updateDetPageParamsAct;
                Action snapshot;
                do
                {
                    snapshot = handler;
                    Action combined = (Action)Delegate.Combine(snapshot, value);
                    handler = System.Threading.Interlocked.CompareExchange(
                        ref _updateDetPageParamsAct, combined, snapshot);
                } while (handler != snapshot);
            }
            remove
            {
                Action handler = _updateDetPageParamsAct;
                Action snapshot;
                do
                {
                    snapshot = handler;
                    Action remaining = (Action)Delegate.Remove(snapshot, value);
                    handler = System.Threading.Interlocked.CompareExchange(
                        ref _updateDetPageParamsAct, remaining, snapshot);
                } while (handler != snapshot);
            }
        }
        /// <summary>
        /// Set by the owner. It is called with true when the current mode's AcqMode parses to one
        /// of the three dynamic values, and with false otherwise.
        /// </summary>
        public Action<bool> IsDynamicModeSelected;
        /// <summary>
        /// Owner-supplied callback that shows the expiry texts built for ENM_AUTH_EXPIRE. When it
        /// is null, those events show nothing.
        /// </summary>
        public ToolTipMsgDel ShowToolTip;
        string _strDesc;
        /// <summary>
        /// Reset to 3 by the constructor, btnReadStatus_Click and btnFileActive_Click.
        /// </summary>
        int _autoUpdateStatus;
        /// <summary>
        /// Counts the queued download files not yet sent and is also the index of the next file in
        /// _downloadList, which is sent from the end. With gain, defect and lag queued it starts at
        /// 3: the dialog's OK sends index 2 (lag), and each TASK_DOWN_LOAD success sends index 1
        /// and then 0. The success after that finds 0 and reports "Download succeed!".
        /// </summary>
        int _loadFileStatus;
        /// <summary>
        /// Files queued for one download run, in the order gain, defect, lag, or factory gain then
        /// factory defect.
        /// </summary>
        List<DownloadInfo> _downloadList;
        /// <summary>
        /// Target slot picked in DownloadToFpdWnd. Every file in a chain goes to this slot except
        /// lag files, which always use slot 1.
        /// </summary>
        int _nIndex;
        /// <summary>
        /// Stopped and released by CloseMessageBox when a mode change finishes or fails.
        /// </summary>
        DlgTaskTimeOut MessageBoxTimer;
        /// <summary>
        /// Dialogs for the current download or upload. They are kept in fields so Clear and
        /// CloseDownloadWnd can close them.
        /// </summary>
        DownloadToFpdWnd _downLoadWnd;
        DownloadCorrProgressWnd _downloadProgressWnd;
        UploadToWorkdirWnd _uploadFileWnd;
        /// <summary>
        /// Text passed to UploadToWorkdirWnd: a description of the file, the target subset and an
        /// overwrite notice. Each upload handler fills it before opening the dialog.
        /// </summary>
        UploadFileInfo _uploadInfo;
        /// <summary>
        /// File types still to query from the panel after gain. Each TASK_LIST success or ERR_LIST
        /// failure dequeues one type and requests it. A query run ends when a list callback finds
        /// the queue empty.
        /// </summary>
        Queue<Enm_FileTypes> UploadFileTypeQueue;
        bool bSupportAppMode;
        /// <summary>
        /// Set by the constructor. When true, the factory map column, buttons and status queries
        /// are left out.
        /// </summary>
        bool bOptimizeMode;
        /// <summary>
        /// The constructor only wires state and handlers. The product layout waits for Initialize,
        /// and the mode list waits for the first time the page becomes visible.
        /// </summary>
        public CorrectionExModeFileStaticPage(Detector instance, bool optimizeMode = false)
        {
            InitializeComponent();
            Instance = instance;
            bOptimizeMode = optimizeMode;
            if (_mainPageDetSdkCbEventHdr == null)
            {
                _mainPageDetSdkCbEventHdr = new SdkCallbackEventHandler_WithImgParam(ProcessEvent);
            }
            // Most button handlers send their SDK commands through this proxy, built on the
            // detector and the application's main window. Some download paths call Instance.Invoke
            // directly instead.
            SdkInvokeProxy = new SDKInvokeProxy(Instance, new Shell(System.Windows.Application.Current.MainWindow));
            _loadFileStatus = 0;
            bInitedLayout = false;
            _downloadList = new List<DownloadInfo>();
            _autoUpdateStatus = 3;
            UploadFileTypeQueue = new Queue<Enm_FileTypes>();
            // Visibility drives the callback subscription: VisibleChanged subscribes when the page
            // is shown and unsubscribes when it is hidden.
            this.IsVisibleChanged += VisibleChanged;
            this.Unloaded += CorrectionExModeFileStaticPage_Unloaded;
        }
        /// <summary>
        /// Stores the current column widths in the static fields so the next page instance starts
        /// with them. A column removed from the view still keeps its Width, so this works for every
        /// product layout.
        /// </summary>
        private void CorrectionExModeFileStaticPage_Unloaded(object sender, RoutedEventArgs e)
        {
            ColWidth_Index = xIndexHeader.Width;
            ColWidth_Subset = xSubsetHeader.Width;
            ColWidth_Activity = xActivityHeader.Width;
            ColWidth_AcqMode = xAcqModeHeader.Width;
            ColWidth_Binning = xBinningHeader.Width;
            ColWidth_Freq = xFreqHeader.Width;
            ColWidth_PGA = xPGAHeader.Width;
            ColWidth_Offset = xOffsetHeader.Width;
            ColWidth_Gain = xGainHeader.Width;
            ColWidth_Defect = xDefectHeader.Width;
            ColWidth_Lag = xLagHeader.Width;
        }
        /// <summary>
        /// Polling tick that waits for the SDK transaction progress to rise above zero and then
        /// opens the pre-offset progress dialog. ShowDialog is modal, so Timer.Stop runs only after
        /// that dialog closes. If progress never rises, the countdown stops the timer without
        /// showing anything.
        /// </summary>
        private void OnTimer(object sender, EventArgs e)
        {
            if (LoopCount-- > 0)
            {
                if (Instance.Prop_Attr_TransactionProgress > 0)
                {
                    _genHWPreOffsetWnd = new GenHWOffsetProgressWnd(Instance,genTitle);
                    _genHWPreOffsetWnd.ShowDialog();
                    bNeedStopTimer = false;
                    Timer.Stop();
                }
            }
            else
            {
                bNeedStopTimer = false;
                Timer.Stop();
            }
        }
        /// <summary>
        /// Half-second tick set up by btnFileUpdateHWPreOffset_Click. While progress is between 1
        /// and 99 it swaps the button for the inline progress grid and mirrors the value. At 100,
        /// or at timeout, it stops the timer and clears bNeedStopTimer, which makes the later
        /// completion callback restore the button at once instead of after a delay.
        /// </summary>
        private void OnProgressTimer(object sender, EventArgs e)
        {
            if (LoopCount-- > 0)
            {
                if (Instance.Prop_Attr_TransactionProgress > 0 && Instance.Prop_Attr_TransactionProgress < 100)
                {
                    // The swap happens only once; later ticks just update the bar.
                    if(gridHwProgress.Visibility==Visibility.Collapsed)
                    {
                        btnFileUpdateHWPreOffset.Visibility = Visibility.Collapsed;
                        gridHwProgress.Visibility = Visibility.Visible;
                    }
                    progressUptHwOffset.Value = Instance.Prop_Attr_TransactionProgress;
                }
                else if (Instance.Prop_Attr_TransactionProgress == 100)
                {
                    progressUptHwOffset.Value = Instance.Prop_Attr_TransactionProgress;
                    bNeedStopTimer = false;
                    Timer.Stop();
                }
            }
            else
            {
                bNeedStopTimer = false;
                Timer.Stop();
            }
        }
        /// <summary>
        /// 200 ms tick for TFT template generation, armed for 300 ticks (about 60 s). Once progress
        /// rises above zero it opens the modal TFT progress dialog, and it stops the timer when
        /// that dialog closes.
        /// </summary>
        private void OnTFTTimer(object sender, EventArgs e)
        {
            if (LoopCount-- > 0)
            {
                if (Instance.Prop_Attr_TransactionProgress > 0)
                {
                    _genHWTFTTemplateWnd = new GenHWTFTTemplateProgressWnd(Instance,genTitle);
                    _genHWTFTTemplateWnd.ShowDialog();
                    bNeedStopTimer = false;
                    Timer.Stop();
                }
            }
            else
            {
                bNeedStopTimer = false;
                Timer.Stop();
            }
        }
        /// <summary>
        /// Delay after a successful pre-offset so the full bar stays visible.
        /// CloseGenHWPreOffsetProgressWnd sets LoopCount to 2 with a 1 s interval. The first tick
        /// sees 2 and the second sees 1, and both just refresh the bar. The third tick sees 0,
        /// restores the button, hides the grid, stops the timer and re-enables the page, about 3 s
        /// after the success.
        /// </summary>
        private void OnUIRecoverTimer(object sender, EventArgs e)
        {
            if(LoopCount-- > 0)
            {
                progressUptHwOffset.Value = Instance.Prop_Attr_TransactionProgress;
            }
            else
            {
                if(btnFileUpdateHWPreOffset.Visibility==Visibility.Collapsed)
                {
                    btnFileUpdateHWPreOffset.Visibility = Visibility.Visible;
                }
                if(gridHwProgress.Visibility==Visibility.Visible)
                {
                    gridHwProgress.Visibility = Visibility.Collapsed;
                }
                UIDelayRecoverTimer.Stop();
                EnableView(true);
            }
        }
        /// <summary>
        /// When the page is shown, this reloads the application mode list for the listed product
        /// codes, rescans the templates and subscribes to SDK callbacks. When it is hidden, it
        /// closes the pre-offset dialog and unsubscribes.
        /// </summary>
        void VisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue.Equals(true))
            {
                if (Instance == null)
                {
                    return;
                }
                switch ((Enm_ProdType)Instance.Prop_Attr_UROM_ProductNo)
                {
                    case Enm_ProdType.ENM_PROD_COMLIGENT1012:
                    case Enm_ProdType.ENM_PROD_REDIUM1012:
                    case Enm_ProdType.ENM_PROD_MERCURY1717PLUS:
                    case Enm_ProdType.ENM_PROD_REDIUM1416:
                    case Enm_ProdType.ENM_PROD_CHROMIUM1717:
                    case Enm_ProdType.ENM_PROD_COMLIGENT4343I:
                    case Enm_ProdType.ENM_PROD_COMLIGENT4343IPC:
                    case Enm_ProdType.ENM_PROD_COMLIGENT4343R:
                    case Enm_ProdType.ENM_PROD_COMLIGENT3636I:
                        // The listed codes are the products InitUILayout may put in
                        // application-mode layout. An existing list is emptied first. If
                        // ApplicationMode.xml is then missing, the list stays empty but non-null,
                        // so InitSubsetSettings shows no rows instead of scanning folders. A null
                        // parse result sends it to the folder scan instead.
                        if (_mAcqModeList != null)
                        {
                            _mAcqModeList.Clear();
                            GC.Collect();
                        }
                        // Unlike the template paths, this path adds its own backslash after
                        // Prop_Attr_WorkDir.
                        string acqFilePath = Instance.Prop_Attr_WorkDir + "\\ApplicationMode.xml";
                        if (File.Exists(acqFilePath))
                        {
                            string xmlcontent = File.ReadAllText(acqFilePath);
                            _mAcqModeList = AcquisitionMode.ParseAppModeList(xmlcontent, true);
                            if (_mAcqModeList == null)
                            {
                                ModeMessageColor = WarningColor;
                                _txtModeMessage.Text = "App Mode list is null";
                            }
                            else
                            {
                                // the mode in use is the current one until Active picks another
                                InitApplicationModeStatus(_mAcqModeList);
                            }
                        }
                        break;
                    default:
                        break;
                }

                // Runs for every product after the optional reload, so the rows reflect the files
                // on disk each time the page appears.
                InitSubsetSettings();
                // OnSdkCallback is the raw subscriber; it forwards each event to ProcessEvent on
                // the dispatcher.
                Instance.SubscribeCBEvent(OnSdkCallback);
            }
            else
            {
                // Passing false restores the pre-offset button and re-enables the page at once.
                CloseGenHWPreOffsetProgressWnd(false);
                RemoveCallbackHandler();
            }
        }
        /// <summary>
        /// Final teardown. It detaches the visibility handler, drops the SDK callback target, the
        /// proxy and the detector-page subscribers, closes any open download or upload dialog and
        /// releases the mode list. Afterwards, any button handler that uses SdkInvokeProxy would
        /// throw NullReferenceException, so the page should not be used again.
        /// </summary>
        public void Clear()
        {
            this.IsVisibleChanged -= VisibleChanged;
            _mainPageDetSdkCbEventHdr = null;
            SdkInvokeProxy = null;
            _updateDetPageParamsAct = null;
            if (_downLoadWnd != null)
            {
                _downLoadWnd.Close();
                _downLoadWnd = null;
            }
            if (_uploadFileWnd != null)
            {
                _uploadFileWnd.Close();
                _uploadFileWnd = null;
            }
            if (_mAcqModeList != null)
            {
                _mAcqModeList.Clear();
                _mAcqModeList = null;
            }
            GC.Collect();
        }
        /// <summary>
        /// Applies the product layout, at most once per instance, and seeds _strActiveSubset from
        /// the configured default subset. A null default becomes an empty string, so
        /// GetActiveSubset does not return null before the first mode change.
        /// </summary>
        public void Initialize()
        {
            InitUILayout();
            _strActiveSubset = Instance.Prop_Cfg_DefaultSubset;
            if (String.IsNullOrEmpty(_strActiveSubset))
            {
                _strActiveSubset = "";
            }
        }

        /// <summary>
        /// init app mode stuff
        /// 不论是否支持应用软件模式修改数值，'模式列表和激活模式'信息系统都共通具备。
        /// 因此应用软件模式信息就不需要再做特殊判断和对待了
        /// </summary>
        void InitApplicationModeStatus(List<AcquisitionMode> mode, bool IsAfterChangeCurModeInfo=false)
        {
            // Fills _ModeList with every mode and adopts the first entry whose Activity is "in
            // use" as both the current and the active mode. Later "in use" entries are listed but
            // ignored, and if there is none the previous _mCurMode and _mActiveMode stay. Both
            // callers run InitSubsetSettings right after, which refills _ModeList, so the lasting
            // effect is this choice of modes. With IsAfterChangeCurModeInfo true, the in-use row
            // is also selected and its validity texts come from the detector's states.
            bool bFindInUse = false;
            _ModeList.Items.Clear();
            for (int i = 0; i < mode.Count; i++)
            {
                if (!bFindInUse)
                {
                    if (mode[i].Activity == "in use")
                    {
                        bFindInUse = true;
                        _mCurMode = mode[i];
                        _mActiveMode = mode[i];
                    }
                }
                _ModeList.Items.Add(mode[i]);
            }

            if (bFindInUse)
            {
                if (IsAfterChangeCurModeInfo)
                {
                    _ModeList.SelectedItem = _mCurMode;
                    // The validity states index templateStateInfo, e.g. an offset state of 3 shows
                    // "invalid".
                    _mCurMode.OffsetValidity = templateStateInfo[Instance.Prop_Attr_OffsetValidityState];
                    _mCurMode.GainValidity = templateStateInfo[Instance.Prop_Attr_GainValidityState];
                    _mCurMode.DefectValidity = templateStateInfo[Instance.Prop_Attr_DefectValidityState];
                }
            }
        }

        /// <summary>
        /// Rebuilds _ModeList from disk. With a mode list, each mode's status comes from files in
        /// Correct\\&lt;Subset&gt;\\ sized for that mode's binning and zoom. Without one, every
        /// subfolder of Correct becomes a row, plus a second row for its Dynamic subfolder when
        /// present, using the detector's current image size. Each call discards the previous rows,
        /// so callers record _LastAcqModeSelectIndex first when the selection should survive.
        /// </summary>
        void InitSubsetSettings()
        {
            _ModeList.Items.Clear();
            bool bFindInUse = false;
            // Only the folder-scan branch uses this. If the Correct folder does not exist,
            // GetDirectories throws DirectoryNotFoundException there.
            string strTemplatePath = Instance.Prop_Attr_WorkDir + TemplatePath + "\\";
            DirectoryInfo dir = new DirectoryInfo(strTemplatePath);

            if (_mAcqModeList != null)
            {
                foreach (AcquisitionMode mode in _mAcqModeList)
                {
                    bool foundOffsetFile = false;
                    bool foundGainFile = false;
                    bool foundDefectFile = false;
                    // A mode whose subset folder is missing skips the file loop and ends with
                    // every status set to "absent".
                    string curSubsetPath = Instance.Prop_Attr_WorkDir + TemplatePath + "\\" + mode.Subset + "\\";
                    if (Directory.Exists(curSubsetPath))
                    {
                        DirectoryInfo currentSubsetDir = new DirectoryInfo(curSubsetPath);
                        foreach (FileInfo file in currentSubsetDir.GetFiles())
                        {
                            string fileName = file.Name;
                            // Takes the text after the last dot, e.g. "offset_1536x1536.off" gives
                            // "off". A name without a dot yields the whole name, because
                            // LastIndexOf returns -1.
                            string suffix = fileName.Substring(fileName.LastIndexOf(".") + 1,
                                fileName.Length - fileName.LastIndexOf(".") - 1);
                            string targetSuffix = "";
                            // An offset file counts only if its name contains this mode's size.
                            // For example, 2x2 binning at 1x1 zoom on the 3072-pixel products
                            // needs "1536x1536", so offsets made for another binning are not
                            // reported.
                            if (GetWidthAndHeightWithMode(Instance, mode, out int width, out int height))
                            {
                                targetSuffix = String.Format("{0}x{1}", width, height);
                            }

                            if (suffix.ToLower().Equals("off") && fileName.Contains(targetSuffix)) 
                            {
                                mode.OffsetValidity = "valid";
                                foundOffsetFile = true;
                            }
                            // Gain and defect are found by their exact expected names, not by the
                            // file being enumerated, so these checks give the same answer on every
                            // pass. They run only when the folder holds at least one file.
                            var gainName = GetGainNameWithMode(Instance, mode);
                            var gainFullname = Instance.Prop_Attr_WorkDir + TemplatePath + "\\" + mode.Subset + "\\" + gainName;
                            if ((!String.IsNullOrEmpty(gainName)) && File.Exists(gainFullname))
                            {
                                mode.GainValidity = "valid";
                                foundGainFile = true;
                            }
                            var defectName = GetDefectNameWithMode(Instance, mode);
                            var defectFullName = Instance.Prop_Attr_WorkDir + TemplatePath + "\\" + mode.Subset + "\\" + defectName;
                            if ((!String.IsNullOrEmpty(defectName)) && File.Exists(defectFullName))
                            {
                                mode.DefectValidity = "valid";
                                foundDefectFile = true;
                            }
                        }
                    }

                    // The same AcquisitionMode objects are reused between scans, so each missing
                    // file must reset its status here. Otherwise a "valid" from an earlier scan
                    // would remain after the file is deleted.
                    if (!foundOffsetFile)
                    {
                        mode.OffsetValidity = "absent";
                    }
                    if (!foundGainFile)
                    {
                        mode.GainValidity = "absent";
                    }
                    if (!foundDefectFile)
                    {
                        mode.DefectValidity = "absent";
                    }

                    bool bIsInUse = mode.Activity == "in use";
                    // For this one product code, the detector's reported states replace the file
                    // scan results for offset, gain and defect.
                    if ((int)Enm_ProdType.ENM_PROD_MERCURY2530HG == Instance.Prop_Attr_UROM_ProductNo)
                    {
                        //将Auto值获取通用方式   GetPrivateProfileString
                        mode.OffsetValidity = templateStateInfo[Instance.Prop_Attr_OffsetValidityState];
                        mode.GainValidity = templateStateInfo[Instance.Prop_Attr_GainValidityState];
                        mode.DefectValidity = templateStateInfo[Instance.Prop_Attr_DefectValidityState];
                    }
                    

                    _ModeList.Items.Add(mode);
                }
                // Restores the row chosen before the rebuild when it still exists.
                if (_LastAcqModeSelectIndex >= 0 && _LastAcqModeSelectIndex < _ModeList.Items.Count)
                {
                    _ModeList.SelectedIndex = _LastAcqModeSelectIndex;
                }
            }
            else
            {
                // Folder scan: one row per subfolder of Correct. The expected gain, defect, lag
                // and factory gain names use the detector's current width and height.
                foreach (DirectoryInfo di in dir.GetDirectories())
                {
                    bool foundOffsetFile = false;
                    bool foundGainFile = false;
                    bool foundDefectFile = false;
                    bool foundFacGainFile = false;
                    bool foundLagFile = false;
                    AcquisitionMode item = new AcquisitionMode();
                    item.SubsetName = di.Name;
                    string subTemplatePath = Instance.Prop_Attr_WorkDir + TemplatePath + "\\" + di.Name + "\\";
                    // A null or empty current subset is treated as "Default", so that folder is
                    // the one that can get the active mark.
                    string currentSubset = Instance.Prop_Attr_CurrentSubset;
                    if (String.IsNullOrEmpty(currentSubset))
                    {
                        currentSubset = "Default";
                    }
                    DirectoryInfo subDir = new DirectoryInfo(subTemplatePath);
                    foreach (FileInfo file in subDir.GetFiles())
                    {
                        string fileName = file.Name;
                        string suffix = fileName.Substring(fileName.LastIndexOf(".") + 1,
                            fileName.Length - fileName.LastIndexOf(".") - 1);
                        // Any .off file counts here; unlike the mode branch, there is no size
                        // check on its name.
                        if (suffix.ToLower().Equals("off"))
                        {
                            item.OffsetValidity = "valid";
                            foundOffsetFile = true;
                        }
                        var gainName = GetGainName(Instance);
                        var gainFullname = Instance.Prop_Attr_WorkDir + TemplatePath + "\\" + item.SubsetName + "\\" + gainName;
                        if ((!String.IsNullOrEmpty(gainName)) && File.Exists(gainFullname))
                        {
                            item.GainValidity = "valid";
                            foundGainFile = true;
                        }
                        // Factory gain is looked for only in the top-level subfolder; the Dynamic
                        // row leaves FacGainValidity as a new AcquisitionMode has it.
                        gainName = GetFactoryGainName(Instance);
                        gainFullname = Instance.Prop_Attr_WorkDir + TemplatePath + "\\" + item.SubsetName + "\\" + gainName;
                        if ((!String.IsNullOrEmpty(gainName)) && File.Exists(gainFullname))
                        {
                            item.FacGainValidity = "valid";
                            foundFacGainFile = true;
                        }
                        var defectName = GetDefectName(Instance);
                        var defectFullName = Instance.Prop_Attr_WorkDir + TemplatePath + "\\" + item.SubsetName + "\\" + defectName;
                        if ((!String.IsNullOrEmpty(defectName)) && File.Exists(defectFullName))
                        {
                            item.DefectValidity = "valid";
                            foundDefectFile = true;
                        }
                        var lagName = GetLagName(Instance);
                        var lagFullname = Instance.Prop_Attr_WorkDir + TemplatePath + "\\" + item.SubsetName + "\\" + lagName;
                        if ((!String.IsNullOrEmpty(lagName)) && File.Exists(lagFullname))
                        {
                            item.LagValidity = "valid";
                            foundLagFile = true;
                        }
                    }

                    if (!foundOffsetFile)
                    {
                        item.OffsetValidity = "absent";
                    }
                    if (!foundGainFile)
                    {
                        item.GainValidity = "absent";
                    }
                    if (!foundFacGainFile)
                    {
                        item.FacGainValidity = "absent";
                    }
                    if (!foundDefectFile)
                    {
                        item.DefectValidity = "absent";
                    }
                    if (!foundLagFile)
                    {
                        item.LagValidity = "absent";
                    }

                    if ((int)Enm_ProdType.ENM_PROD_MERCURY2530HG == Instance.Prop_Attr_UROM_ProductNo)
                    {
                        //将Auto值获取通用方式   GetPrivateProfileString
                        item.OffsetValidity = templateStateInfo[Instance.Prop_Attr_OffsetValidityState];
                        item.GainValidity = templateStateInfo[Instance.Prop_Attr_GainValidityState];
                        item.DefectValidity = templateStateInfo[Instance.Prop_Attr_DefectValidityState];
                    }

                    // Only the first matching subfolder is marked. The current subset's top-level
                    // row gets "enable" when the detector's exposure mode is not STATIC; otherwise
                    // its Dynamic row is tried below.
                    if (!bFindInUse)
                    {
                        if (currentSubset == di.Name && Enm_AcqMode.STATIC != (Enm_AcqMode)Instance.Prop_Attr_UROM_ExpMode)
                        {
                            item.Activity = "enable";
                            bFindInUse = true;
                        }
                    }
                    _ModeList.Items.Add(item);

                    //DYNAMIC
                    subTemplatePath += "Dynamic\\";
                    if (Directory.Exists(subTemplatePath))
                    {
                        foundOffsetFile = false;
                        foundGainFile = false;
                        foundDefectFile = false;
                        foundLagFile = false;
                        item = new AcquisitionMode();
                        // This name is later joined into paths by the download, upload and import
                        // handlers, so those operations work inside the Dynamic folder.
                        item.SubsetName = di.Name + "\\" + "Dynamic";
                        subDir = new DirectoryInfo(subTemplatePath);
                        foreach (FileInfo file in subDir.GetFiles())
                        {
                            string fileName = file.Name;
                            string suffix = fileName.Substring(fileName.LastIndexOf(".") + 1,
                                fileName.Length - fileName.LastIndexOf(".") - 1);
                            if (suffix.ToLower().Equals("off"))
                            {
                                item.OffsetValidity = "valid";
                                foundOffsetFile = true;
                            }
                            var gainName = GetGainName(Instance);
                            // Dynamic rows use the same file names as the top-level row; only the
                            // folder differs.
                            var gainFullname = subTemplatePath + gainName;
                            if ((!String.IsNullOrEmpty(gainName)) && File.Exists(gainFullname))
                            {
                                item.GainValidity = "valid";
                                foundGainFile = true;
                            }
                            var defectName = GetDefectName(Instance);
                            var defectFullName = subTemplatePath + defectName;
                            if ((!String.IsNullOrEmpty(defectName)) && File.Exists(defectFullName))
                            {
                                item.DefectValidity = "valid";
                                foundDefectFile = true;
                            }
                            var lagName = GetLagName(Instance);
                            var lagFullname = subTemplatePath + lagName;
                            if ((!String.IsNullOrEmpty(lagName)) && File.Exists(lagFullname))
                            {
                                item.LagValidity = "valid";
                                foundLagFile = true;
                            }
                        }

                        if (!foundOffsetFile)
                        {
                            item.OffsetValidity = "absent";
                        }
                        if (!foundGainFile)
                        {
                            item.GainValidity = "absent";
                        }
                        if (!foundDefectFile)
                        {
                            item.DefectValidity = "absent";
                        }
                        if (!foundLagFile)
                        {
                            item.LagValidity = "absent";
                        }

                        if (!bFindInUse)
                        {
                            // The Dynamic row of the current subset is marked only when the
                            // exposure mode is STATIC, the case in which the top-level row above
                            // was not marked.
                            if (currentSubset == di.Name && Enm_AcqMode.STATIC == (Enm_AcqMode)Instance.Prop_Attr_UROM_ExpMode)
                            {
                                item.Activity = "enable";
                                bFindInUse = true;
                            }
                        }
                        _ModeList.Items.Add(item);
                    }
                }
            }
            //only one mode, select it
            if (_ModeList.Items.Count == 1)
            {
                _ModeList.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Applies the stored column widths once and hides the mode edit and per-subset factory
        /// gain buttons by default. It then removes columns and shows buttons according to the
        /// product code. Products given application-mode layout also get an empty _mAcqModeList
        /// here, which makes InitSubsetSettings list modes even before ApplicationMode.xml is read.
        /// </summary>
        void InitUILayout()
        {
            if (Instance == null)
            {
                return;
            }
            // Returning on later calls avoids repeating column removal and resetting the mode list
            // and button states.
            if (bInitedLayout)
            {
                return;
            }
            bInitedLayout = true;
            xIndexHeader.Width = ColWidth_Index;
            xSubsetHeader.Width = ColWidth_Subset;
            xActivityHeader.Width = ColWidth_Activity;

            xAcqModeHeader.Width = ColWidth_AcqMode;
            xBinningHeader.Width = ColWidth_Binning;
            xFreqHeader.Width = ColWidth_Freq;
            xPGAHeader.Width = ColWidth_PGA;
            xOffsetHeader.Width = ColWidth_Offset;
            xGainHeader.Width = ColWidth_Gain;
            xDefectHeader.Width = ColWidth_Defect;
            xLagHeader.Width = ColWidth_Lag;

            btnEditMode.Visibility = Visibility.Collapsed;
            btnDownloadSubsetFacGain.Visibility = Visibility.Collapsed;

            switch ((Enm_ProdType)Instance.Prop_Attr_UROM_ProductNo)
            {
                case Enm_ProdType.ENM_PROD_FLASHRAY5ECC:
                case Enm_ProdType.ENM_PROD_FLASHRAY5ECCBC:
                case Enm_ProdType.ENM_PROD_FLASHRAY5ECCLC:
                case Enm_ProdType.ENM_PROD_FLASHRAY53:
                case Enm_ProdType.ENM_PROD_FLASHRAY53BC:
                    // These product groups keep only the subset, activity and template status
                    // columns.
                    xSubsetListView.Columns.Remove(xIndexHeader);
                    xSubsetListView.Columns.Remove(xAcqModeHeader);
                    xSubsetListView.Columns.Remove(xBinningHeader);
                    xSubsetListView.Columns.Remove(xFreqHeader);
                    xSubsetListView.Columns.Remove(xPGAHeader);
                    xSubsetListView.Columns.Remove(xFacGainHeader);
                    break;
                case Enm_ProdType.ENM_PROD_PHOTON_HG43F:
                case Enm_ProdType.ENM_PROD_FUSIONRAY4343:
                case Enm_ProdType.ENM_PROD_VIDIUS383F:
                case Enm_ProdType.ENM_PROD_NEXRAYA35FS:
                case Enm_ProdType.ENM_PROD_NEXRAYA35FG:
                case Enm_ProdType.ENM_PROD_NEXRAYHDH3035:
                case Enm_ProdType.ENM_PROD_NEXRAYHDH3030:
                case Enm_ProdType.ENM_PROD_PHOTON_HG43G:
                case Enm_ProdType.ENM_PROD_PAX17HDH:
                case Enm_ProdType.ENM_PROD_PAX17:
                case Enm_ProdType.ENM_PROD_FRONTIERT1212H:
                case Enm_ProdType.ENM_PROD_FLASHRAY33:
                    xSubsetListView.Columns.Remove(xIndexHeader);
                    xSubsetListView.Columns.Remove(xAcqModeHeader);
                    xSubsetListView.Columns.Remove(xBinningHeader);
                    xSubsetListView.Columns.Remove(xFreqHeader);
                    xSubsetListView.Columns.Remove(xPGAHeader);
                    xSubsetListView.Columns.Remove(xFacGainHeader);
                    break;
                case Enm_ProdType.ENM_PROD_VIDIUS2430:
                case Enm_ProdType.ENM_PROD_VIDIUS1717HG:
                case Enm_ProdType.ENM_PROD_PHOTONHDH383563:
                case Enm_ProdType.ENM_PROD_VIDIUS383:
                    {
                        xSubsetListView.Columns.Remove(xIndexHeader);
                        xSubsetListView.Columns.Remove(xAcqModeHeader);
                        xSubsetListView.Columns.Remove(xBinningHeader);
                        xSubsetListView.Columns.Remove(xFreqHeader);
                        xSubsetListView.Columns.Remove(xPGAHeader);
                        InitFactoryModeUILayout();
                        if (IsChipsyMode(Instance))
                        {
                            btnFileUpdateHWTFTTempl.Visibility =  Visibility.Visible;
                        }
                    }
                    break;
                case Enm_ProdType.ENM_PROD_COMLIGENT1012BC:
                    xSubsetListView.Columns.Remove(xIndexHeader);
                    xSubsetListView.Columns.Remove(xAcqModeHeader);
                    xSubsetListView.Columns.Remove(xBinningHeader);
                    xSubsetListView.Columns.Remove(xFreqHeader);
                    xSubsetListView.Columns.Remove(xPGAHeader);
                    btnFileUpdateHWAecTempl.Visibility = Visibility.Visible;
                    // The calibration config download needs bit 0x4000 of Prop_Attr_Authority and
                    // is not offered in optimize mode.
                    if (!bOptimizeMode && (0x4000 & Instance.Prop_Attr_Authority) != 0)
                    {
                        btnDownloadCaliCfg.Visibility = Visibility.Visible;
                    }
                    InitFactoryModeUILayout();
                    break;

                //静态和动态探测器
                case Enm_ProdType.ENM_PROD_REDIUM1012:
                case Enm_ProdType.ENM_PROD_REDIUM1416:
                case Enm_ProdType.ENM_PROD_COMLIGENT4343I:
                case Enm_ProdType.ENM_PROD_COMLIGENT4343IPC:
                case Enm_ProdType.ENM_PROD_COMLIGENT4343R:
                case Enm_ProdType.ENM_PROD_COMLIGENT3636I:
                    // Products whose rows are application modes: the Index, AcqMode, Binning and
                    // Freq columns stay, the switch button is relabelled "Active", and the mode
                    // editor is shown.
                    InitFactoryModeUILayout();
                    btnFileUploadLag.Visibility = Visibility.Collapsed;
                    xSubsetListView.Columns.Remove(xPGAHeader);
                    xModeSettings.Header = "Acquisition Parameter Setting";
                    btnEditMode.Visibility = Visibility.Visible;
                    btnFileActive.Visibility = Visibility.Collapsed;
                    btnSwitchSubset.Content = "Active";

                    bSupportAppMode = true;
                    _mAcqModeList = new List<AcquisitionMode>();
                    break;

                case Enm_ProdType.ENM_PROD_COMLIGENT1012:
                    {
                        // The application-mode layout applies only if ApplicationMode.xml exists
                        // when the layout is built; otherwise this product gets the plain subset
                        // layout.
                        string acqFilePath = Instance.Prop_Attr_WorkDir + "\\ApplicationMode.xml";
                        if (File.Exists(acqFilePath))
                        {
                            InitFactoryModeUILayout();
                            btnFileUploadLag.Visibility = Visibility.Collapsed;
                            xSubsetListView.Columns.Remove(xPGAHeader);
                            xModeSettings.Header = "Acquisition Parameter Setting";
                            btnEditMode.Visibility = Visibility.Visible;
                            btnFileActive.Visibility = Visibility.Collapsed;
                            btnSwitchSubset.Content = "Active";

                            bSupportAppMode = true;
                            _mAcqModeList = new List<AcquisitionMode>();
                        }
                        else 
                        {
                            xSubsetListView.Columns.Remove(xIndexHeader);
                            xSubsetListView.Columns.Remove(xAcqModeHeader);
                            xSubsetListView.Columns.Remove(xBinningHeader);
                            xSubsetListView.Columns.Remove(xFreqHeader);
                            xSubsetListView.Columns.Remove(xPGAHeader);
                            xSubsetListView.Columns.Remove(xFacGainHeader);
                        }
                    }
                    break;

                case Enm_ProdType.ENM_PROD_PHOTONS2430:
                case Enm_ProdType.ENM_PROD_PHOTONS3643:
                case Enm_ProdType.ENM_PROD_PHOTONS4343A:
                case Enm_ProdType.ENM_PROD_PAX14Q:
                case Enm_ProdType.ENM_PROD_PAX14A:
                case Enm_ProdType.ENM_PROD_PHOTONS2430A:
                    btnFileUploadLag.Visibility = Visibility.Collapsed;
                    xSubsetListView.Columns.Remove(xIndexHeader);
                    xSubsetListView.Columns.Remove(xAcqModeHeader);
                    xSubsetListView.Columns.Remove(xBinningHeader);
                    xSubsetListView.Columns.Remove(xFreqHeader);
                    xSubsetListView.Columns.Remove(xPGAHeader);
                    InitFactoryModeUILayout();
                    break;

                case Enm_ProdType.ENM_PROD_PHOTONS1212:
                case Enm_ProdType.ENM_PROD_PHOTONS1212A:
                    btnFileUploadLag.Visibility = Visibility.Collapsed;
                    xSubsetListView.Columns.Remove(xIndexHeader);
                    xSubsetListView.Columns.Remove(xAcqModeHeader);
                    xSubsetListView.Columns.Remove(xBinningHeader);
                    xSubsetListView.Columns.Remove(xFreqHeader);
                    xSubsetListView.Columns.Remove(xPGAHeader);
                    InitFactoryModeUILayout();
                    break;

                case Enm_ProdType.ENM_PROD_PHOTONS4343C:
                case Enm_ProdType.ENM_PROD_PHOTONS4343CP:
                case Enm_ProdType.ENM_PROD_PHOTONS4343BC:
                case Enm_ProdType.ENM_PROD_C8064S:
                case Enm_ProdType.ENM_PROD_C8064A:
                case Enm_ProdType.ENM_PROD_C8064F:
                    xSubsetListView.Columns.Remove(xIndexHeader);
                    xSubsetListView.Columns.Remove(xAcqModeHeader);
                    xSubsetListView.Columns.Remove(xBinningHeader);
                    xSubsetListView.Columns.Remove(xFreqHeader);
                    xSubsetListView.Columns.Remove(xPGAHeader);
                    xSubsetListView.Columns.Remove(xLagHeader);
                    xSubsetListView.Columns.Remove(xFacGainHeader);
                    // This group works only with templates already on the panel. The download,
                    // switch, import and activate controls and gBoxFpdTempFile are hidden.
                    gBoxFpdTempFile.Visibility = Visibility.Collapsed;
                    btnModeDownloadToFPD.Visibility =Visibility.Collapsed;
                    btnFileUploadLag.Visibility = Visibility.Collapsed;
                    btnFileUpdateHWPreOffset.Visibility = Visibility.Collapsed;
                    btnFileUploadLag.Visibility = Visibility.Collapsed;
                    btnSwitchSubset.Visibility = Visibility.Collapsed;
                    btnImportToWorkdir.Visibility = Visibility.Collapsed;
                    btnFileActive.Visibility = Visibility.Collapsed;
                    _ModeList.SelectedIndex = 0;
                    break;

                // Keeps every column except FacGain and adds the frequency coefficient update
                // button to the application-mode controls.
                case Enm_ProdType.ENM_PROD_MERCURY1717PLUS:
                case Enm_ProdType.ENM_PROD_CHROMIUM1717:
                    xSubsetListView.Columns.Remove(xFacGainHeader);
                    xModeSettings.Header = "Acquisition Parameter Setting";
                    btnEditMode.Visibility = Visibility.Visible;
                    btnFileActive.Visibility = Visibility.Collapsed;
                    btnFileUpdateHWFreqCoeff.Visibility = Visibility.Visible;
                    btnSwitchSubset.Content = "Active";

                    bSupportAppMode = true;
                    _mAcqModeList = new List<AcquisitionMode>();
                    break;

                // Any other product gets the plain subset layout, without panel download or subset
                // switching.
                default:
                    xSubsetListView.Columns.Remove(xIndexHeader);
                    xSubsetListView.Columns.Remove(xAcqModeHeader);
                    xSubsetListView.Columns.Remove(xBinningHeader);
                    xSubsetListView.Columns.Remove(xFreqHeader);
                    xSubsetListView.Columns.Remove(xPGAHeader);
                    xSubsetListView.Columns.Remove(xFacGainHeader);
                    gBoxFpdTempFile.Visibility = Visibility.Collapsed;
                    btnModeDownloadToFPD.Visibility = Visibility.Collapsed;
                    btnSwitchSubset.Visibility = Visibility.Collapsed;
                    break;
            }
        }

        /// <summary>
        /// Disabling the whole control is how the page blocks input while an SDK task runs.
        /// ProcessEvent or a timer re-enables it when the task ends.
        /// </summary>
        void EnableView(bool bEnable)
        {
            this.IsEnabled = bEnable;
        }

        /// <summary>
        /// Completes a mode or subset change. It stops the message box timer, selects and adopts
        /// _mActiveMode, reports dynamic or static to the owner and notifies the detector-page
        /// subscribers. Any exception is caught and dropped, so a failure skips the remaining steps
        /// without a message.
        /// </summary>
        void UpdateApplicationModeEx()
        {
            try
            {
                CloseMessageBox();
                SwitchAcquisitionMode(_mActiveMode);
                UpdateModeActivityState();
                if (_updateDetPageParamsAct != null)
                {
                    _updateDetPageParamsAct();
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// AcquisitionMode.Index is 1-based, so Index 1 selects row 0. A null mode changes nothing.
        /// </summary>
        void SwitchAcquisitionMode(AcquisitionMode curMode)
        {
            if (curMode == null)
            {
                return;
            }
            _ModeList.SelectedIndex = curMode.Index - 1;
            _mCurMode = curMode;
        }

        /// <summary>
        /// update mode status when gain file is changed
        /// </summary>
        private void UpdateModeActivityState()
        {
            // Reports whether the current mode is dynamic. When the AcqMode text does not parse,
            // TryParse leaves the enum's zero value in result and the switch uses that value.
            Enm_AcqMode result;
            if (_mCurMode != null && _mCurMode.AcqMode != null)
            {
                Enum.TryParse(_mCurMode.AcqMode, out result);
                switch (result)
                {
                    case Enm_AcqMode.FLEXIBLY_DYNAMIC:
                    case Enm_AcqMode.DYNAMIC8064:
                    case Enm_AcqMode.DYNAMIC_HG:
                        // Only some products' template windows take IsDynamicModeSelected;
                        // without one, the detector page's refresh after this still runs.
                        IsDynamicModeSelected?.Invoke(true);
                        break;
                    default:
                        IsDynamicModeSelected?.Invoke(false);
                        break;
                }
            }
        }


        /// <summary>
        /// Calling this again does nothing, because the field is null after the first call.
        /// </summary>
        protected void CloseMessageBox()
        {
            if (MessageBoxTimer != null)
            {
                MessageBoxTimer.StopTask();
                MessageBoxTimer = null;
            }
        }

        /// <summary>
        /// Ends a pre-offset run. If Timer is still running (bNeedStopTimer), it is stopped and the
        /// bar is set to the last progress. On success with the bar showing, a 1 s recovery timer
        /// keeps the bar up for about three ticks before OnUIRecoverTimer restores the button. In
        /// every other case the button returns, the grid hides and the page is re-enabled
        /// immediately.
        /// </summary>
        private void CloseGenHWPreOffsetProgressWnd(bool bSucceed)
        {
            if (_genHWPreOffsetWnd != null)
            {
                _genHWPreOffsetWnd.OnClose();
                _genHWPreOffsetWnd = null;
            }

            if (bNeedStopTimer)
            {
                Timer.Stop();
                bNeedStopTimer = false;
                //UI需要延时刷新(因为看到图像更新完成后，UI才会更新状态，导致数据已下载完成，进度条还未100%）
                progressUptHwOffset.Value = Instance.Prop_Attr_TransactionProgress;
                if (bSucceed && gridHwProgress.Visibility==Visibility.Visible)
                {
                    LoopCount = 2;
                    UIDelayRecoverTimer = new DispatcherTimer();
                    UIDelayRecoverTimer.Interval = TimeSpan.FromMilliseconds(1000);
                    UIDelayRecoverTimer.Tick += new EventHandler(OnUIRecoverTimer);
                    UIDelayRecoverTimer.Start();
                }
                else
                {
                    btnFileUpdateHWPreOffset.Visibility = Visibility.Visible;
                    gridHwProgress.Visibility = Visibility.Collapsed;
                    EnableView(true);
                }
            }
            else
            {
                btnFileUpdateHWPreOffset.Visibility = Visibility.Visible;
                gridHwProgress.Visibility = Visibility.Collapsed;
                EnableView(true);
            }
        }
        /// <summary>
        /// Closes the TFT progress dialog and stops its poll timer if it is still running. The
        /// callers re-enable the page themselves.
        /// </summary>
        private void CloseGenHWTFTTemplateProgressWnd()
        {
            if (_genHWTFTTemplateWnd != null)
            {
                _genHWTFTTemplateWnd.OnClose();
                _genHWTFTTemplateWnd = null;
            }
            if (bNeedStopTimer)
            {
                Timer.Stop();
                bNeedStopTimer = false;
            }
        }

        /// <summary>
        /// Called when callbacks are removed, so no download dialog stays open after the page is
        /// hidden.
        /// </summary>
        private void CloseDownloadWnd()
        {
            if (_downloadProgressWnd != null)
            {
                _downloadProgressWnd.OnClose();
                _downloadProgressWnd = null;
            }
            if (_downLoadWnd != null)
            {
                _downLoadWnd.Close();
                _downLoadWnd = null;
            }
        }

        /// <summary>
        /// Adds one row to xListView for each FileItem in the SDK's template list XML. Index,
        /// Activity, Validity and DespInfo come from separate node lists matched by position, and a
        /// shorter list leaves later rows without that value. Rows are appended, not replaced, so
        /// one query run collects gain, factory, defect and lag rows into one list. The callers
        /// clear xListView before the run starts.
        /// </summary>
        public void ParseTemplateList(string xmlInfo)
        {
            if (xmlInfo == null)
            {
                return;
            }

            XmlParser parser = new XmlParser();
            parser.LoadXml(xmlInfo);

            List<String> indexList = parser.GetNodes("HWCalibrationFileList/FileItem/Index");
            if (indexList == null || indexList.Count == 0)
            {
                FileMessageColor = WarningColor;
                _txtFileMessage.Text = "ParseTemplateList: HWFile list is null";
                return;
            }

            // Type is read once, from the first FileItem, and applied to every row of this reply.
            string type = parser.GetSingleNoteValue("HWCalibrationFileList/FileItem/Type");
            List<String> actList = parser.GetNodes("HWCalibrationFileList/FileItem/Activity");
            List<String> valList = parser.GetNodes("HWCalibrationFileList/FileItem/Validity");
            List<String> despList = parser.GetNodes("HWCalibrationFileList/FileItem/DespInfo");

            string strTye = "";
            // Convert.ToInt32 throws FormatException when Type is not numeric text. A number
            // outside the five listed types leaves strTye at its initial value, which matches none
            // of the type names the upload and activate handlers test for.
            Enm_FileTypes eType = (Enm_FileTypes)Convert.ToInt32(type);
            if (eType == Enm_FileTypes.Enm_File_Gain)
            {
                strTye = "Gain";
            }
            else if (eType == Enm_FileTypes.FILE_TYPE_FAC_GAIN)
            {
                strTye = "FacGain";
            }
            else if (eType == Enm_FileTypes.Enm_File_Defect)
            {
                strTye = "Defect";
            }
            else if (eType == Enm_FileTypes.FILE_TYPE_FAC_DEFECT)
            {
                strTye = "FacDefect";
            }
            else if (eType == Enm_FileTypes.Enm_File_Lag)
            {
                strTye = "Lag";
            }
            for (int i = 0; i < indexList.Count; i++)
            {
                var item = new FPDCorrFileList();
                item.Type = strTye;
                if (i < indexList.Count)
                {
                    item.Index = indexList[i];
                }
                if (i < actList.Count)
                {
                    item.Activity = actList[i];
                }
                if (i < valList.Count)
                {
                    item.Validity = valList[i];
                }
                if (i < despList.Count)
                {
                    item.DespInfo = despList[i];
                }

                xListView.Items.Add(item);
            }
        }

        /// <summary>
        /// Asks the SDK for the panel's list of one template type. The list arrives later as
        /// ENM_HW_TEMPLATE_LIST, and the completion as TASK_LIST or ERR_LIST, which then requests
        /// the next queued type. A return of 5 re-enables the page right away; other return values
        /// leave that to the callbacks.
        /// </summary>
        private void UpdateFPDCorrFileStatus(Enm_FileTypes FileType)
        {
            int retCode = SdkInvokeProxy.Invoke((int)SDK_INTERFACE.SDK_GET_TEMPLATE_FILE_LIST, new object[] { (int)FileType });
            if (5 == retCode)
            {
                //处理UI界面状态
                EnableView(true);
            }
        }
        /// <summary>
        /// process callback event of Sdk in UI thread
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="nEventID"></param>
        /// <param name="nEventLevel"></param>
        /// <param name="strMsg"></param>
        /// <param name="nParam1"></param>
        /// <param name="nParam2"></param>
        /// <param name="nPtrParamLen"></param>
        /// <param name="pParam"></param>
        public void ProcessEvent(Detector sender, int nEventID, int nEventLevel,
           string strMsg, int nParam1, int nParam2, int nPtrParamLen,object pParam)
        {
            // Dispatches first on the event id and then, for task success or failure, on nParam1,
            // which holds the task or error code. Both the success and failure branches end by
            // setting Instance.TASK to "No Task", unless a case returns early.
            switch (nEventID)
            {
                case (int)SDK_EVENT.ENM_TASK_SUCCEED:
                    switch (nParam1)
                    {
                        case (int)SDK_CALLBACK_TASK.TASK_CHANGE_MODE:
                            {
                                // Order matters here. UpdateApplicationModeEx sets _mCurMode from
                                // _mActiveMode before the rescan, and UpdateActiveSubset then
                                // reads _mCurMode.Subset, so a current mode (the list's mode in
                                // use, or the one Active picked) must exist by this point.
                                EnableView(true);
                                UpdateApplicationModeEx();
                                InitSubsetSettings();
                                UpdateActiveSubset();
                            }
                            break;
                        case (int)SDK_CALLBACK_TASK.TASK_SWITCH_SUBSET:
                            {
                                EnableView(true);
                                UpdateApplicationModeEx();
                            }
                            break;
                        case (int)SDK_CALLBACK_TASK.TASK_CHANGE_MODE_EX:
                            break;
                        case (int)SDK_CALLBACK_TASK.TASK_GET_SUBSET_STATUS:
                            {
                                InitSubsetSettings();
                                EnableView(true);
                            }
                            break;
                        // Continues a download chain. The nEventID, strMsg and nParam2 parameters
                        // are reused as the file type, path and target slot of the next entry,
                        // found at the decremented counter.
                        case (int)SDK_CALLBACK_TASK.TASK_DOWN_LOAD:
                            if (_loadFileStatus > 0)
                            {
                                --_loadFileStatus;
                                _strDesc = _downloadList[_loadFileStatus].desc;
                                nEventID = (int)_downloadList[_loadFileStatus].fileType;
                                strMsg = _downloadList[_loadFileStatus].fullPath;
                                nParam2 = 0;
                                if (nEventID == (int)Enm_FileTypes.Enm_File_Lag)
                                {
                                    nParam2 = 1;
                                }
                                else
                                {
                                    nParam2 = _nIndex;
                                }
                                int retCode =
                                    SdkInvokeProxy.Invoke((int)SDK_INTERFACE.SDK_DOWNLOAD_FILE,
                                    new object[] { nEventID, nParam2, strMsg, _strDesc });
                                // Either of the two success codes keeps the chain going. Any other
                                // result closes the progress dialog and returns, and the later
                                // entries are not sent.
                                if (Util.SDK_CMD_SUCCEED != retCode &&
                                    retCode != (int)SDK_CALLBACK_RET_CODE.SDK_SUCCESS)
                                {
                                    if (_downloadProgressWnd != null)
                                    {
                                        _downloadProgressWnd.OnClose();
                                    }
                                    ModeMessageColor = WarningColor;
                                    _txtModeMessage.Text = "Download failed!";
                                    return;
                                }
                                // Only the status text depends on the file type; the command above
                                // is the same for every type.
                                if (nEventID == (int)Enm_FileTypes.Enm_File_Gain)
                                {
                                    ModeMessageColor = NormalColor;
                                    _txtModeMessage.Text = "Downloading gain ...";
                                }
                                else if (nEventID == (int)Enm_FileTypes.Enm_File_Defect)
                                {
                                    ModeMessageColor = NormalColor;
                                    _txtModeMessage.Text = "Downloading defect ...";
                                }
                                else if (nEventID == (int)Enm_FileTypes.Enm_File_Lag)
                                {
                                    ModeMessageColor = NormalColor;
                                    _txtModeMessage.Text = "Downloading lag ...";
                                }
                                else if (nEventID == (int)Enm_FileTypes.FILE_TYPE_FAC_GAIN)
                                {
                                    ModeMessageColor = NormalColor;
                                    _txtModeMessage.Text = "Downloading fac gain ...";
                                }
                                else if (nEventID == (int)Enm_FileTypes.FILE_TYPE_FAC_DEFECT)
                                {
                                    ModeMessageColor = NormalColor;
                                    _txtModeMessage.Text = "Downloading fac defect ...";
                                }
                            }
                            else
                            {
                                // The counter is already 0, so every queued file has been sent and
                                // the chain ends here.
                                if (_downloadProgressWnd != null)
                                {
                                    _downloadProgressWnd.OnClose();
                                }
                                ModeMessageColor = NormalColor;
                                _txtModeMessage.Text = "Download succeed!";
                            }
                            break;
                        // Rescans the folders, because the upload wrote a file into the selected
                        // subset folder.
                        case (int)SDK_CALLBACK_TASK.TASK_UPLOAD: //上传
                            EnableView(true);
                            FileMessageColor = NormalColor;
                            _txtFileMessage.Text = "Upload FPD file succeed!";
                            InitSubsetSettings();
                            break;
                        case (int)SDK_CALLBACK_TASK.TASK_LIST: //查询列表
                            // Each list reply moves on to the next queued type. Gain is not
                            // queued, because every run requests it first directly.
                            if (UploadFileTypeQueue.Count == 0)
                            {
                                EnableView(true);
                                FileMessageColor = NormalColor;
                                _txtFileMessage.Text = "Query FPD file succeed!";
                            }
                            else
                            {
                                Enm_FileTypes type = UploadFileTypeQueue.Dequeue();
                                switch (type)
                                {
                                    case Enm_FileTypes.FILE_TYPE_FAC_GAIN:
                                        {
                                            UpdateFPDCorrFileStatus(Enm_FileTypes.FILE_TYPE_FAC_GAIN);
                                        }
                                        break;
                                    case Enm_FileTypes.Enm_File_Defect:
                                        {
                                            UpdateFPDCorrFileStatus(Enm_FileTypes.Enm_File_Defect);
                                        }
                                        break;
                                    case Enm_FileTypes.FILE_TYPE_FAC_DEFECT:
                                        {
                                            UpdateFPDCorrFileStatus(Enm_FileTypes.FILE_TYPE_FAC_DEFECT);
                                        }
                                        break;
                                    case Enm_FileTypes.Enm_File_Lag:
                                        {
                                            UpdateFPDCorrFileStatus(Enm_FileTypes.Enm_File_Lag);
                                        }
                                        break;
                                }
                            }
                            break;
                        // After a panel file is activated, the panel file list is rebuilt from
                        // scratch: the types to query after gain are queued and the query starts
                        // with gain. The queued types match btnReadStatus_Click, except that one
                        // product code gets no lag query.
                        case (int)SDK_CALLBACK_TASK.TASK_ACTIVE: //激活
                            xListView.Items.Clear();
                            UploadFileTypeQueue.Clear();
                            switch ((Enm_ProdType)Instance.Prop_Attr_UROM_ProductNo)
                            {
                                case Enm_ProdType.ENM_PROD_PHOTONS4343C:
                                case Enm_ProdType.ENM_PROD_PHOTONS4343CP:
                                case Enm_ProdType.ENM_PROD_PHOTONS4343BC:
                                case Enm_ProdType.ENM_PROD_C8064S:
                                case Enm_ProdType.ENM_PROD_C8064A:
                                case Enm_ProdType.ENM_PROD_C8064F:
                                    {
                                        UploadFileTypeQueue.Enqueue(Enm_FileTypes.Enm_File_Defect);
                                    }
                                    break;
                                case Enm_ProdType.ENM_PROD_COMLIGENT1012BC:
                                    {
                                        if (IsSupportFactoryMapStatusQuery(Enm_FileTypes.FILE_TYPE_FAC_GAIN))
                                        {
                                            UploadFileTypeQueue.Enqueue(Enm_FileTypes.FILE_TYPE_FAC_GAIN);
                                        }
                                        UploadFileTypeQueue.Enqueue(Enm_FileTypes.Enm_File_Defect);
                                        if (IsSupportFactoryMapStatusQuery(Enm_FileTypes.FILE_TYPE_FAC_DEFECT))
                                        {
                                            UploadFileTypeQueue.Enqueue(Enm_FileTypes.FILE_TYPE_FAC_DEFECT);
                                        }
                                    }
                                    break;
                                default:
                                    {
                                        if (IsSupportFactoryMapStatusQuery(Enm_FileTypes.FILE_TYPE_FAC_GAIN))
                                        {
                                            UploadFileTypeQueue.Enqueue(Enm_FileTypes.FILE_TYPE_FAC_GAIN);
                                        }
                                        UploadFileTypeQueue.Enqueue(Enm_FileTypes.Enm_File_Defect);
                                        if (IsSupportFactoryMapStatusQuery(Enm_FileTypes.FILE_TYPE_FAC_DEFECT))
                                        {
                                            UploadFileTypeQueue.Enqueue(Enm_FileTypes.FILE_TYPE_FAC_DEFECT);
                                        }
                                        UploadFileTypeQueue.Enqueue(Enm_FileTypes.Enm_File_Lag);
                                    }
                                    break;
                            }
                            UpdateFPDCorrFileStatus(Enm_FileTypes.Enm_File_Gain);
                            break;
                        case (int)SDK_CALLBACK_TASK.TASK_SENSOR_PREOFFSET: // 生成硬件预校正模板
                            {
                                CloseGenHWPreOffsetProgressWnd(true);
                            }
                            break;
                        case (int)SDK_CALLBACK_TASK.TASK_GEN_TFTPS_TEMPLATE: // 生成TFT模板
                            {
                                CloseGenHWTFTTemplateProgressWnd();
                                EnableView(true);
                            }
                            break;
                        case (int)SDK_CALLBACK_TASK.TASK_HW_AEC_UPDATE_FREQ_COEFF: // update HW freq coeff
                            {
                                EnableView(true);
                            }
                            break;
                        default:
                            EnableView(true);
                            break;
                    }
                    Instance.TASK = "No Task";
                    break;
                // In this branch nParam1 is compared with both task codes and error codes.
                case (int)SDK_EVENT.ENM_TASK_FAILED:
                    switch (nParam1)
                    {
                        case (int)SDK_CALLBACK_TASK.TASK_CHANGE_MODE:
                            CloseMessageBox();
                            EnableView(true);
                            break;
                        case (int)SDK_CALLBACK_ERR.ERR_ACQPARA_ACTIVE:
                        case (int)SDK_CALLBACK_ERR.ERR_WORKMODE_MODIFY_CORE:
                            CloseMessageBox();
                            EnableView(true);
                            break;
                        case (int)SDK_CALLBACK_TASK.TASK_MODIFY_ACQ_MODE:
                            EnableView(true);
                            break;
                        case (int)SDK_CALLBACK_ERR.ERR_UPLOAD:
                            {
                                EnableView(true);
                                FileMessageColor = WarningColor;
                                _txtFileMessage.Text = "Upload failed! Err = " + ErrorHelper.GetErrorDesp(nParam2);
                            }

                            break;
                        case (int)SDK_CALLBACK_ERR.ERR_DOWN_LOAD:
                            {
                                if (_downloadProgressWnd != null)
                                {
                                    _downloadProgressWnd.OnClose();
                                }
                                // Zeroing the counter makes any later TASK_DOWN_LOAD success
                                // report completion instead of sending more files.
                                _loadFileStatus = 0;
                                ModeMessageColor = WarningColor;
                                _txtModeMessage.Text = "Download failed! Err = " + ErrorHelper.GetErrorDesp(nParam2);
                            }
                            break;
                        case (int)SDK_CALLBACK_ERR.ERR_LIST:
                            // A failed query still advances to the next queued type, so one
                            // failure does not stop the rest. The page is re-enabled once a list
                            // callback finds the queue empty. The warning below is written in both
                            // branches and a later success text may replace it.
                            if (UploadFileTypeQueue.Count() == 0)
                            {
                                EnableView(true);
                            }
                            else
                            {
                                Enm_FileTypes type = UploadFileTypeQueue.Dequeue();
                                switch (type)
                                {
                                    case Enm_FileTypes.FILE_TYPE_FAC_GAIN:
                                        {
                                            UpdateFPDCorrFileStatus(Enm_FileTypes.FILE_TYPE_FAC_GAIN);
                                        }
                                        break;
                                    case Enm_FileTypes.Enm_File_Defect:
                                        {
                                            UpdateFPDCorrFileStatus(Enm_FileTypes.Enm_File_Defect);
                                        }
                                        break;
                                    case Enm_FileTypes.FILE_TYPE_FAC_DEFECT:
                                        {
                                            UpdateFPDCorrFileStatus(Enm_FileTypes.FILE_TYPE_FAC_DEFECT);
                                        }
                                        break;
                                    case Enm_FileTypes.Enm_File_Lag:
                                        {
                                            UpdateFPDCorrFileStatus(Enm_FileTypes.Enm_File_Lag);
                                        }
                                        break;
                                }
                            }
                            FileMessageColor = WarningColor;
                            _txtFileMessage.Text = "Query Template FileList failed! Err = " + ErrorHelper.GetErrorDesp(nParam2);
                            break;
                        case (int)SDK_CALLBACK_ERR.ERR_ACTIVATE: //激活错误回调处理
                            {
                                EnableView(true);
                                FileMessageColor = WarningColor;
                                _txtFileMessage.Text = "Select failed! Err = " + ErrorHelper.GetErrorDesp(nParam2);
                            }
                            break;
                        case (int)SDK_CALLBACK_ERR.ERR_SENSOR_PREOFFSET: //生成硬件预校正模板错误回调处理
                            {
                                CloseGenHWPreOffsetProgressWnd(false);
                            }
                            break;
                        case (int)SDK_CALLBACK_ERR.ERR_GEN_TFTPS_TEMPLATE: // 生成TFT模板
                            {
                                CloseGenHWTFTTemplateProgressWnd();
                                EnableView(true);
                            }
                            break;
                        case (int)SDK_CALLBACK_ERR.ERR_HW_UPDATE_AEC_TEMPLATE:
                            {
                                EnableView(true);
                            }
                            break;
                        default:
                            break;
                    }
                    Instance.TASK = "No Task";
                    break;
                case (int)SDK_EVENT.ENM_HW_TEMPLATE_LIST:
                    ParseTemplateList(pParam as String);
                    break;
                case (int)SDK_EVENT.ENM_AUTH_EXPIRE:
                    if(ShowToolTip != null)
                    {
                        // nParam2 is the number of minutes left, and 0 means the file has already
                        // expired. For nParam1 2 and nParam2 30 the text reads "<serial>: Gain
                        // will expire in 30 minute".
                        if (nParam2 == 0)
                        {
                            ShowToolTip(sender.Prop_Attr_UROM_SerialNo + ": "+ fileTypeName[nParam1] + " has expired!");
                        }
                        else
                        {
                            ShowToolTip(sender.Prop_Attr_UROM_SerialNo + ": " + fileTypeName[nParam1] + " will expire in " + nParam2 + " minute");
                        }
                    }
                    break;
                case (int)SDK_EVENT.ENM_HW_EVENT:
                    // Reads Grid_Enable from the Grid section of the config ini in the work
                    // directory, default 0. A nonzero value selects the message variants that also
                    // say the software grid option was cleared.
                    uint GridRemoval = IniParser.GetPrivateProfileInt("Grid", "Grid_Enable", 0, Instance.Prop_Attr_WorkDir + "iDetectorConfig.ini");
                    switch (nParam1)
                    {
                        case (int)HWCallbackCode.FRESULT_NO_FILE:
                            MessageBox.Show(GridRemoval > 0 ? "SWGridRemoval option was clear because template file not exist.":"Template file not exist.", "Info", MessageBoxButton.OK, MessageBoxImage.Information);
                            break;
                        case (int)HWCallbackCode.TEM_FILE_NOT_MATCH:
                            MessageBox.Show(GridRemoval > 0 ? "SWGridRemoval option was clear because template file not match." : "Template file not match.", "Info", MessageBoxButton.OK, MessageBoxImage.Information);
                            break;
                        case (int)HWCallbackCode.PRECONDITION_NOT_READY:
                            MessageBox.Show(GridRemoval > 0 ? "SWGridRemoval option was clear because PreCondition not ready." : "PreCondition not ready.", "Info", MessageBoxButton.OK, MessageBoxImage.Information);
                            break;
                    }
                    break;
                case 18:
                    // Event 18 carries text that OnSdkCallback has already copied, and here it is
                    // parsed as an application mode list. The work is posted to the dispatcher
                    // again, so it runs after the current callback handling completes. A null
                    // parse result leaves _mAcqModeList null, which sends InitSubsetSettings to
                    // the folder scan.
                    this.Dispatcher.BeginInvoke((System.Action)(() =>
                    {
                        if (_mAcqModeList != null)
                        {
                            _mAcqModeList.Clear();
                            GC.Collect();
                        }
                        _mAcqModeList = AcquisitionMode.ParseAppModeList(pParam as String, true);
                        if (_mAcqModeList == null)
                        {
                            ModeMessageColor = WarningColor;
                            _txtModeMessage.Text = "App Mode list is null";
                        }
                        else
                        {
                            InitApplicationModeStatus(_mAcqModeList);
                        }
                        InitSubsetSettings();
                    }));
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Registered with the detector as the raw callback. For event 18 and ENM_HW_TEMPLATE_LIST
        /// it copies the native string at pParam into a managed string before returning, because
        /// ProcessEvent runs later; all other events pass null. BeginInvoke then queues
        /// ProcessEvent with the same arguments on the page's dispatcher thread.
        /// </summary>
        public void OnSdkCallback(Detector sender, int nEventID, int nEventLevel,
        string strMsg, int nParam1, int nParam2, int nPtrParamLen, IntPtr pParam)
        {
            object param = null;
            switch (nEventID)
            {
                case 18:
                case (int)SDK_EVENT.ENM_HW_TEMPLATE_LIST:
                    string str = Marshal.PtrToStringAuto(pParam);
                    param = str;
                    break;
                default:
                    break;
            }
            this.Dispatcher.BeginInvoke(_mainPageDetSdkCbEventHdr, new object[] { sender, nEventID, nEventLevel,
                strMsg, nParam1, nParam2, nPtrParamLen, param });
        }

        /// <summary>
        /// 外部掉电也需要主动发送该事件过来。&& 连接FPD成功非断电故障亦需要
        /// </summary>
        public void RemoveCallbackHandler()
        {
            // Closes any download dialogs first, so none outlives the subscription.
            CloseDownloadWnd();
            Instance.UnSubscribeCBEvent(OnSdkCallback);
        }

        /// <summary>
        /// Sends the selected row's SubsetName to the SDK as the subset to switch to. The row and
        /// its index are recorded before InitSubsetSettings rebuilds the list, so the selection is
        /// restored and _mActiveMode still holds the picked mode. UpdateApplicationModeEx later
        /// selects that mode by its Index. On a successful call the page stays disabled until a
        /// completion callback re-enables it.
        /// </summary>
        private void btnSwitchSubset_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            ModeMessageColor = NormalColor;
            _txtModeMessage.Text = "";
            if (_ModeList.SelectedIndex < 0)
            {
                ModeMessageColor = WarningColor;
                _txtModeMessage.Text = "Please select a item!";
                return;
            }
            _mActiveMode = _ModeList.SelectedItem as AcquisitionMode;
            _LastAcqModeSelectIndex = _ModeList.SelectedIndex;
            InitSubsetSettings();
            int modeCount = _ModeList.Items.Count;
            if (modeCount < 1)
            {
                ModeMessageColor = WarningColor;
                _txtModeMessage.Text = "No subsetSet item!";
                return;
            }
            int ret = SdkInvokeProxy.Invoke((int)SDK_INTERFACE.SDK_SW_SWITCH_SUBSET, new object[] { _mActiveMode.SubsetName });
            if (Util.SDK_CMD_SUCCEED == ret)
            {
                EnableView(false);
            }
        }

        /// <summary>
        /// Opens the import dialog on the selected row's folder with the detector's current image
        /// size, then rescans so the imported files show, keeping the selection.
        /// </summary>
        private void btnImportToWorkdir_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            ModeMessageColor = NormalColor;
            _txtModeMessage.Text = "";
            if (_ModeList.SelectedIndex < 0)
            {
                ModeMessageColor = WarningColor;
                _txtModeMessage.Text = "Please select a item!";
                return;
            }
            AcquisitionMode item = _ModeList.SelectedItem as AcquisitionMode;
            int width = Instance.Prop_Attr_Width;
            int height = Instance.Prop_Attr_Height;
            string strTempPath = Instance.Prop_Attr_WorkDir + TemplatePath + "\\" + item.SubsetName + "\\";
            ImportToWorkdirWnd importWnd = new ImportToWorkdirWnd(strTempPath, width, height);
            importWnd.ShowDialog();
            _LastAcqModeSelectIndex = _ModeList.SelectedIndex;
            InitSubsetSettings();
        }

        /// <summary>
        /// Queues the selected row's gain, defect and lag files that exist on disk. After the user
        /// picks a slot in DownloadToFpdWnd, it sends the last queued file, and TASK_DOWN_LOAD
        /// successes in ProcessEvent send the rest.
        /// </summary>
        private void btnModeDownloadToFPD_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            switch ((Enm_ProdType)Instance.Prop_Attr_UROM_ProductNo)
            {
                case Enm_ProdType.ENM_PROD_PHOTONS4343C:
                case Enm_ProdType.ENM_PROD_PHOTONS4343CP:
                case Enm_ProdType.ENM_PROD_PHOTONS4343BC:
                case Enm_ProdType.ENM_PROD_C8064S:
                case Enm_ProdType.ENM_PROD_C8064A:
                case Enm_ProdType.ENM_PROD_C8064F:
                    // For this product group, a download is refused unless the trigger mode is
                    // software.
                    if (Instance.Prop_Attr_UROM_TriggerMode != (int)Enm_TriggerMode.TRIG_MODE_SOFT)
                    {
                        System.Windows.MessageBox.Show("Please set trigger mode to software firstly!");
                        return;
                    }
                    break;
            }
            _loadFileStatus = 0;
            ModeMessageColor = NormalColor;
            _txtModeMessage.Text = "";
            int nSelectId = _ModeList.SelectedIndex;
            if (nSelectId < 0)
            {
                ModeMessageColor = WarningColor;
                _txtModeMessage.Text = "Please select a item!";
                return;
            }
            AcquisitionMode item = _ModeList.SelectedItem as AcquisitionMode;
            _LastAcqModeSelectIndex = _ModeList.SelectedIndex;
            // The index recorded just before lets the rescan keep the selection.
            InitSubsetSettings();
            int modeCount = _ModeList.Items.Count;
            if (modeCount < 1)
            {
                ModeMessageColor = WarningColor;
                _txtModeMessage.Text = "No subsetSet item!";
                return;
            }
            _downloadList.Clear();

            // Slot index used when the row has no positive Index. It is 1 unless the factory map
            // method is 2. In that case a "ModeN" subset name gives N, e.g. "Mode4" gives 4, and
            // other names keep 1.
            int factoryMapIndex = 1;
            if (2 == Instance.Prop_Attr_UROM_FactoryMapMethod)
            {
                factoryMapIndex = GetFacMapIndex(item.SubsetName, factoryMapIndex);
            }

            if (item.GainValidity != "absent")
            {
                var gainName = GetGainNameWithMode(Instance, item);
                var gainFullname = Instance.Prop_Attr_WorkDir + TemplatePath + "\\" + item.SubsetName + "\\" + gainName;
                if ((!String.IsNullOrEmpty(gainName)) && File.Exists(gainFullname))
                {
                    FileInfo fileInfo = new FileInfo(gainFullname);
                    DownloadInfo downloadInfo = new DownloadInfo();
                    // A positive Index on the row takes precedence over factoryMapIndex.
                    downloadInfo.index = item.Index > 0 ? item.Index : factoryMapIndex;
                    downloadInfo.modeName = item.SubsetName;
                    downloadInfo.fileType = Enm_FileTypes.Enm_File_Gain;
                    downloadInfo.fullPath = gainFullname;
                    BaseFileParser _baseParser = new BaseFileParser();
                    // The description is the creation time stored in the file header when the file
                    // loads; otherwise it is the file's last write time, formatted to
                    // milliseconds.
                    if (_baseParser.Load(gainFullname))
                    {
                        FpdFileHeader header = _baseParser.Header;
                        downloadInfo.desc = header.szCreationTime;
                    }
                    else
                    {
                        downloadInfo.desc = fileInfo.LastWriteTime.ToString("yyyy-MM-dd HH:mm:ss.fff");
                    }
                    downloadInfo.indexCount = 10;
                    _downloadList.Add(downloadInfo);
                    ++_loadFileStatus;
                }
            }
            if (item.DefectValidity != "absent")
            {
                var defectName = GetDefectNameWithMode(Instance, item);
                var defectFullname = Instance.Prop_Attr_WorkDir + TemplatePath + "\\" + item.SubsetName + "\\" + defectName;
                if ((!String.IsNullOrEmpty(defectName)) && File.Exists(defectFullname))
                {
                    FileInfo fileInfo = new FileInfo(defectFullname);
                    DownloadInfo downloadInfo = new DownloadInfo();
                    downloadInfo.index = item.Index > 0 ? item.Index : factoryMapIndex;
                    downloadInfo.modeName = item.SubsetName;
                    downloadInfo.fileType = Enm_FileTypes.Enm_File_Defect;
                    downloadInfo.fullPath = defectFullname;
                    BaseFileParser _baseParser = new BaseFileParser();
                    if (_baseParser.Load(defectFullname))
                    {
                        FpdFileHeader header = _baseParser.Header;
                        downloadInfo.desc = header.szCreationTime;
                    }
                    else
                    {
                        downloadInfo.desc = fileInfo.LastWriteTime.ToString("yyyy-MM-dd HH:mm:ss.fff");
                    }
                    downloadInfo.indexCount = 10;
                    _downloadList.Add(downloadInfo);
                    ++_loadFileStatus;
                }
            }
            if (item.LagValidity != "absent")
            {
                // Lag uses the detector's current size for its name, not the row's mode size, and
                // always the factoryMapIndex slot.
                var lagName = GetLagName(Instance);
                var lagFullname = Instance.Prop_Attr_WorkDir + TemplatePath + "\\" + item.SubsetName + "\\" + lagName;
                if ((!String.IsNullOrEmpty(lagName)) && File.Exists(lagFullname))
                {
                    FileInfo fileInfo = new FileInfo(lagFullname);
                    DownloadInfo downloadInfo = new DownloadInfo();
                    downloadInfo.index = factoryMapIndex;
                    downloadInfo.modeName = item.SubsetName;
                    downloadInfo.fileType = Enm_FileTypes.Enm_File_Lag;
                    downloadInfo.fullPath = lagFullname;
                    BaseFileParser _baseParser = new BaseFileParser();
                    if(_baseParser.Load(lagFullname))
                    {
                        FpdFileHeader header = _baseParser.Header;
                        downloadInfo.desc = header.szCreationTime;
                    }
                    else
                    {
                        downloadInfo.desc = fileInfo.LastWriteTime.ToString("yyyy-MM-dd HH:mm:ss.fff");
                    }                 
                    downloadInfo.indexCount = 10;
                    _downloadList.Add(downloadInfo);
                    ++_loadFileStatus;
                }
            }

            // There is nothing to send: none of the three files exists in the row's folder.
            if (_loadFileStatus == 0)
            {
                ModeMessageColor = WarningColor;
                _txtModeMessage.Text = "Template file does not exist!";
                return;
            }


            _downLoadWnd = new DownloadToFpdWnd(_downloadList);
            // Exceptions from the dialogs or the SDK call inside are caught and dropped without a
            // message.
            try
            {
                if (_downLoadWnd.ShowDialog() == true)
                {
                    // Sends the last queued entry first. With gain, defect and lag queued, this is
                    // lag, at list index 2.
                    --_loadFileStatus;
                    _nIndex = _downLoadWnd.nIndex;
                    _strDesc = _downloadList[_loadFileStatus].desc;
                    int nEventID = (int)_downloadList[_loadFileStatus].fileType;
                    string strMsg = _downloadList[_loadFileStatus].fullPath;
                    int nParam2 = 0;
                    if (nEventID == (int)Enm_FileTypes.Enm_File_Lag)
                    {
                        // Lag always goes to slot 1; the other types use the slot picked in the
                        // dialog.
                        nParam2 = 1;
                    }
                    else
                    {
                        nParam2 = _nIndex;
                    }
                    int retCode =
                        SdkInvokeProxy.Invoke((int)SDK_INTERFACE.SDK_DOWNLOAD_FILE,
                        new object[] { nEventID, nParam2, strMsg, _strDesc });
                    if (Util.SDK_CMD_SUCCEED != retCode &&
                        retCode != (int)SDK_CALLBACK_RET_CODE.SDK_SUCCESS)
                    {
                        return;
                    }

                    if (nEventID == (int)Enm_FileTypes.Enm_File_Gain)
                    {
                        ModeMessageColor = NormalColor;
                        _txtModeMessage.Text = "Downloading gain ...";
                    }
                    else if (nEventID == (int)Enm_FileTypes.Enm_File_Defect)
                    {
                        ModeMessageColor = NormalColor;
                        _txtModeMessage.Text = "Downloading defect ...";
                    }
                    else if (nEventID == (int)Enm_FileTypes.Enm_File_Lag)
                    {
                        ModeMessageColor = NormalColor;
                        _txtModeMessage.Text = "Downloading lag ...";
                    }
                    // The progress dialog is modal, so the AddRef below runs only after it closes.
                    _downloadProgressWnd = new DownloadCorrProgressWnd(Instance, "Download File Progress");
                    _downloadProgressWnd.ShowDialog();
                    // Registers ENM_FILE_DOWN_LOAD with the detector's attribute-change monitor
                    // once the download has been started.
                    Instance.AttrChangingMonitor.AddRef((int)(SDK_EVENT.ENM_FILE_DOWN_LOAD));
                }
            }
            catch (Exception)
            {

            }

        }

        /// <summary>
        /// 下载到FPD
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnDownloadSubsetFacMap_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Downloads the selected row's factory gain and factory defect files. The slot
            // fallback is GetFacMapIndex with default 0, so a row without a positive Index and
            // with a name other than Mode1 to Mode10 gets slot 0. The first file goes through
            // Instance.Invoke directly and shows the SDK error text on failure. The next file
            // follows through ProcessEvent.
            _loadFileStatus = 0;
            ModeMessageColor = NormalColor;
            _txtModeMessage.Text = "";
            int nSelectId = _ModeList.SelectedIndex;
            if (nSelectId < 0)
            {
                ModeMessageColor = WarningColor;
                _txtModeMessage.Text = "Please select a item!";
                return;
            }
            AcquisitionMode item = _ModeList.SelectedItem as AcquisitionMode;
            _downloadList.Clear();
            int factoryMapIndex = GetFacMapIndex(item.SubsetName, 0);
            var facGainName = GetFactoryGainName(Instance);
            var facGainFullname = Instance.Prop_Attr_WorkDir + TemplatePath + "\\" + item.SubsetName + "\\" + facGainName;
            if ((!String.IsNullOrEmpty(facGainName)) && File.Exists(facGainFullname))
            {
                FileInfo fileInfo = new FileInfo(facGainFullname);
                DownloadInfo downloadInfo = new DownloadInfo();
                downloadInfo.index = item.Index > 0 ? item.Index : factoryMapIndex;
                downloadInfo.modeName = item.SubsetName;
                downloadInfo.fileType = Enm_FileTypes.FILE_TYPE_FAC_GAIN;
                downloadInfo.fullPath = facGainFullname;
                downloadInfo.desc = fileInfo.LastWriteTime.ToString("yyyy-MM-dd HH:mm:ss.fff");
                downloadInfo.indexCount = 10;
                _downloadList.Add(downloadInfo);
                ++_loadFileStatus;
            }
            // The factory defect name follows the row's mode size, while the factory gain above
            // uses the detector's current size.
            var facDefectName = GetFactoryDefectNameWithMode(Instance, item);
            var facDefectFullname = Instance.Prop_Attr_WorkDir + TemplatePath + "\\" + item.SubsetName + "\\" + facDefectName;
            if ((!String.IsNullOrEmpty(facDefectName)) && File.Exists(facDefectFullname))
            {
                FileInfo fileInfo = new FileInfo(facDefectFullname);
                DownloadInfo downloadInfo = new DownloadInfo();
                downloadInfo.index = item.Index > 0 ? item.Index : factoryMapIndex;
                downloadInfo.modeName = item.SubsetName;
                downloadInfo.fileType = Enm_FileTypes.FILE_TYPE_FAC_DEFECT;
                downloadInfo.fullPath = facDefectFullname;
                BaseFileParser _baseParser = new BaseFileParser();
                if (_baseParser.Load(facDefectFullname))
                {
                    FpdFileHeader header = _baseParser.Header;
                    downloadInfo.desc = header.szCreationTime;
                }
                else
                {
                    downloadInfo.desc = fileInfo.LastWriteTime.ToString("yyyy-MM-dd HH:mm:ss.fff");
                }
                downloadInfo.indexCount = 10;
                _downloadList.Add(downloadInfo);
                ++_loadFileStatus;
            }
            if (_loadFileStatus == 0)
            {
                ModeMessageColor = WarningColor;
                _txtModeMessage.Text = "Factory template file does not exist!";
                return;
            }

            _downLoadWnd = new DownloadToFpdWnd(_downloadList);
            if (_downLoadWnd.ShowDialog() == true)
            {
                --_loadFileStatus;
                _nIndex = _downLoadWnd.nIndex;
                _strDesc = _downloadList[_loadFileStatus].desc;
                int nEventID = (int)_downloadList[_loadFileStatus].fileType;
                string strMsg = _downloadList[_loadFileStatus].fullPath;
                int retCode =
                    Instance.Invoke((int)SDK_INTERFACE.SDK_DOWNLOAD_FILE,
                    new object[] { nEventID, _nIndex, strMsg, _strDesc });
                if (Util.SDK_CMD_SUCCEED != retCode &&
                    retCode != (int)SDK_CALLBACK_RET_CODE.SDK_SUCCESS)
                {
                    ModeMessageColor = WarningColor;
                    _txtModeMessage.Text = "Download failed! Err = " + ErrorHelper.GetErrorDesp(retCode);
                    return;
                }

                ModeMessageColor = NormalColor;
                _txtModeMessage.Text = "Downloading factory map ...";

                _downloadProgressWnd = new DownloadCorrProgressWnd(Instance, "Download File Progress");
                _downloadProgressWnd.ShowDialog();
                Instance.AttrChangingMonitor.AddRef((int)(SDK_EVENT.ENM_FILE_DOWN_LOAD));
            }
        }

        /// <summary>
        /// 上传到工作文件夹
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnFileUploadWorkdir_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Copies the file selected in xListView from the panel into the selected row's folder.
            // The target name comes from the UploadFileName section of the config ini, keyed by
            // "Binning_<Type>". For the application-mode products the key is "Binning<b>_<Type>",
            // where b is the binning of the mode whose Index equals the panel file index. Factory
            // types use their generated names instead.
            switch ((Enm_ProdType)Instance.Prop_Attr_UROM_ProductNo)
            {
                case Enm_ProdType.ENM_PROD_PHOTONS4343C:
                case Enm_ProdType.ENM_PROD_PHOTONS4343CP:
                case Enm_ProdType.ENM_PROD_PHOTONS4343BC:
                case Enm_ProdType.ENM_PROD_C8064S:
                case Enm_ProdType.ENM_PROD_C8064A:
                case Enm_ProdType.ENM_PROD_C8064F:
                    if (Instance.Prop_Attr_UROM_TriggerMode != (int)Enm_TriggerMode.TRIG_MODE_SOFT)
                    {
                        System.Windows.MessageBox.Show("Please set trigger mode to software firstly!");
                        return;
                    }
                    break;
            }


            if (_ModeList.SelectedIndex < 0)
            {
                FileMessageColor = WarningColor;
                _txtFileMessage.Text = "Please select a item in the subset settings!";
                return;
            }
            if (xListView.SelectedIndex < 0)
            {
                FileMessageColor = WarningColor;
                _txtFileMessage.Text = "Please select a item in the fpd template file!";
                return;
            }
            FileMessageColor = NormalColor;
            _txtFileMessage.Text = "";
            AcquisitionMode item = _ModeList.SelectedItem as AcquisitionMode;
            var file = xListView.SelectedItem as FPDCorrFileList;
            // int.Parse throws FormatException if the list's Index text is not a number.
            int index = int.Parse(file.Index);
            int type = 0;
            if (file.Type == "Gain")
            {
                type = (int)Enm_FileTypes.Enm_File_Gain;
            }
            else if (file.Type == "FacGain")
            {
                type = (int)Enm_FileTypes.FILE_TYPE_FAC_GAIN;
            }
            else if (file.Type == "Defect")
            {
                type = (int)Enm_FileTypes.Enm_File_Defect;
            }
            else if (file.Type == "FacDefect")
            {
                type = (int)Enm_FileTypes.FILE_TYPE_FAC_DEFECT;
            }
            else if (file.Type == "Lag")
            {
                // Lag files are always uploaded from panel index 1, whatever the row shows.
                index = 1;
                type = (int)Enm_FileTypes.Enm_File_Lag;
            }
            // Reads like "index2: Gain" in the upload dialog.
            _uploadInfo.uploadInfo = "index" + index + ": " + file.Type;
            _uploadInfo.modeName = item.SubsetName;
            string iniFilePath = Instance.Prop_Attr_WorkDir + "\\iDetectorConfig.ini";
            string key = string.Format("Binning_{0}", file.Type);
            switch ((Enm_ProdType)Instance.Prop_Attr_UROM_ProductNo)
            {
                case Enm_ProdType.ENM_PROD_COMLIGENT1012:
                case Enm_ProdType.ENM_PROD_REDIUM1012:
                case Enm_ProdType.ENM_PROD_MERCURY1717PLUS:
                case Enm_ProdType.ENM_PROD_REDIUM1416:
                case Enm_ProdType.ENM_PROD_CHROMIUM1717:
                case Enm_ProdType.ENM_PROD_COMLIGENT4343I:
                case Enm_ProdType.ENM_PROD_COMLIGENT4343IPC:
                case Enm_ProdType.ENM_PROD_COMLIGENT4343R:
                case Enm_ProdType.ENM_PROD_COMLIGENT3636I:
                    {
                        // For example, a panel Gain file at index 2 and a mode with Index 2 and
                        // Binning 1 give the key "Binning1_Gain". Without a matching mode, the
                        // selected row's binning is used.
                        int binning = item.Binning;
                        if (_mAcqModeList != null)
                        {
                            foreach (AcquisitionMode mode in _mAcqModeList)
                            {
                                if (mode.Index == index)
                                {
                                    binning = mode.Binning;
                                    break;
                                }
                            }
                        }
                        key = string.Format("Binning{0}_{1}", binning, file.Type);
                    }
                    break;
                default:
                    break;
            }

            // A missing key yields the default passed here.
            string name = IniParser.GetPrivateProfileString("UploadFileName", key, "", iniFilePath);
            // Factory types ignore the ini name and use the generated factory name.
            if (type == (int)Enm_FileTypes.FILE_TYPE_FAC_GAIN)
            {
                name = GetFactoryGainName(Instance);
            }
            else if (type == (int)Enm_FileTypes.FILE_TYPE_FAC_DEFECT)
            {
                name = GetFactoryDefectName(Instance);
            }
            string strTempPath = Instance.Prop_Attr_WorkDir + TemplatePath + "\\" + item.SubsetName + "\\" + name;
            if (File.Exists(strTempPath))
            {
                _uploadInfo.noticeInfo = "Overwrite exits file!";
            }
            else
            {
                _uploadInfo.noticeInfo = "";
            }
            _uploadFileWnd = new UploadToWorkdirWnd(_uploadInfo);
            if (_uploadFileWnd.ShowDialog() == true)
            {
                // A successful call disables the page until TASK_UPLOAD or ERR_UPLOAD re-enables
                // it; TASK_UPLOAD also rescans.
                int retCode = SdkInvokeProxy.Invoke((int)SDK_INTERFACE.SDK_UPLOAD_FILE, new object[] { type, index, strTempPath });
                if (Util.SDK_CMD_SUCCEED == retCode)
                {
                    EnableView(false);
                }

            }
        }
        /// <summary>
        /// Starts a full panel file query. It queues the types to fetch after gain, clears the
        /// list, disables the page and requests gain. With both factory queries supported, the
        /// order is gain, factory gain, defect, factory defect, lag, and each list callback
        /// requests the next.
        /// </summary>
        private void btnReadStatus_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            UploadFileTypeQueue.Clear();
            _autoUpdateStatus = 3;
            switch ((Enm_ProdType)Instance.Prop_Attr_UROM_ProductNo)
            {
                case Enm_ProdType.ENM_PROD_PHOTONS4343C:
                case Enm_ProdType.ENM_PROD_PHOTONS4343CP:
                case Enm_ProdType.ENM_PROD_PHOTONS4343BC:
                case Enm_ProdType.ENM_PROD_C8064S:
                case Enm_ProdType.ENM_PROD_C8064A:
                case Enm_ProdType.ENM_PROD_C8064F:
                    {
                        UploadFileTypeQueue.Enqueue(Enm_FileTypes.Enm_File_Defect);
                    }
                    break;
                default:
                    {
                        if (IsSupportFactoryMapStatusQuery(Enm_FileTypes.FILE_TYPE_FAC_GAIN))
                        {
                            UploadFileTypeQueue.Enqueue(Enm_FileTypes.FILE_TYPE_FAC_GAIN);
                        }
                        UploadFileTypeQueue.Enqueue(Enm_FileTypes.Enm_File_Defect);
                        if (IsSupportFactoryMapStatusQuery(Enm_FileTypes.FILE_TYPE_FAC_DEFECT))
                        {
                            UploadFileTypeQueue.Enqueue(Enm_FileTypes.FILE_TYPE_FAC_DEFECT);
                        }
                        UploadFileTypeQueue.Enqueue(Enm_FileTypes.Enm_File_Lag);
                    }
                    break;
            }
            FileMessageColor = NormalColor;
            _txtFileMessage.Text = "";
            xListView.Items.Clear();
            EnableView(false);
            UpdateFPDCorrFileStatus(Enm_FileTypes.Enm_File_Gain);
        }

        /// <summary>
        /// Activates the selected panel file. Only gain, defect and lag rows can be activated;
        /// factory rows get a refusal message and return. The result arrives as TASK_ACTIVE, which
        /// rebuilds the whole list, or as ERR_ACTIVATE.
        /// </summary>
        private void btnFileActive_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            FileMessageColor = NormalColor;
            _txtFileMessage.Text = "";
            if (xListView.Items.Count == 0)
            {
                return;
            }
            if (xListView.SelectedIndex < 0)
            {
                FileMessageColor = WarningColor;
                _txtFileMessage.Text = "Please select a item!";
                return;
            }

            _autoUpdateStatus = 3;

            var file = xListView.SelectedItem as FPDCorrFileList;
            int nType = 0;
            if (file.Type == "Gain")
            {
                nType = (int)Enm_FileTypes.Enm_File_Gain;
            }
            else if (file.Type == "FacGain")
            {
                _txtFileMessage.Text = "Factory Gain template do not support this operation!";
                return;
            }
            else if (file.Type == "Defect")
            {
                nType = (int)Enm_FileTypes.Enm_File_Defect;
            }
            else if (file.Type == "FacDefect")
            {
                _txtFileMessage.Text = "Factory Defect template do not support this operation!";
                return;
            }
            else if (file.Type == "Lag")
            {
                nType = (int)Enm_FileTypes.Enm_File_Lag;
            }

            EnableView(false);
            int retCode = SdkInvokeProxy.Invoke((int)SDK_INTERFACE.SDK_ACTIVATE_FILE, new object[] { nType, Convert.ToInt32(file.Index) });
        }

        /// <summary>
        /// Starts a hardware pre-offset update and polls its progress every 500 ms. The timeout
        /// comes from GenHWPreOffsetTimeout in the System section of the config ini, default 180 s,
        /// and becomes a tick count: 180 * 1000 / 500 = 360 ticks. Setting LoopCount after Start
        /// still takes effect before the first tick, because DispatcherTimer ticks run on this UI
        /// thread only after the handler returns.
        /// </summary>
        private void btnFileUpdateHWPreOffset_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            FileMessageColor = NormalColor;
            _txtFileMessage.Text = "";


            int ret = SdkInvokeProxy.Invoke((int)SDK_INTERFACE.SDK_UPDATE_HW_OFFSET_TEMPLATE, new object[] { });
            if (Util.SDK_CMD_SUCCEED == ret)
            {
                EnableView(false);
                int timeout = 180;
                int loopOffset = 500;
                timeout = (int)IniParser.GetPrivateProfileInt(
                "System",
                "GenHWPreOffsetTimeout",
                timeout,
                Instance.Prop_Attr_WorkDir + "iDetectorConfig.ini");
                Timer = new DispatcherTimer();
                Timer.Interval = TimeSpan.FromMilliseconds(loopOffset);
                Timer.Tick += new EventHandler(OnProgressTimer);
                Timer.Start();
                bNeedStopTimer = true;
                LoopCount = timeout * 1000 / loopOffset;
            }
        }

        /// <summary>
        /// The page is re-enabled by the default success case or by ERR_HW_UPDATE_AEC_TEMPLATE in
        /// ProcessEvent.
        /// </summary>
        private void btnFileUpdateHWAecTempl_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            FileMessageColor = NormalColor;
            _txtFileMessage.Text = "";


            int ret = SdkInvokeProxy.Invoke((int)SDK_INTERFACE.SDK_UPDATE_HW_AEC_TEMPLATE, new object[] { });
            if (Util.SDK_CMD_SUCCEED == ret)
            {
                EnableView(false);
            }
        }
        /// <summary>
        /// Polls every 200 ms for up to 300 ticks (60 s) until progress rises, then OnTFTTimer
        /// shows the TFT progress dialog.
        /// </summary>
        private void btnFileUpdateHWTFTTempl_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            FileMessageColor = NormalColor;
            _txtFileMessage.Text = "";


            int ret = SdkInvokeProxy.Invoke((int)SDK_INTERFACE.SDK_GEN_TFT_TEMPLATE, new object[] { });
            if (Util.SDK_CMD_SUCCEED == ret)
            {
                EnableView(false);
                Timer = new DispatcherTimer();
                Timer.Interval = TimeSpan.FromMilliseconds(200);
                Timer.Tick += new EventHandler(OnTFTTimer);
                genTitle = "Generate HW TFT Template Progress";
                Timer.Start();
                bNeedStopTimer = true;
                LoopCount = 300;
            }
        }
        /// <summary>
        /// A successful update re-enables the page through the TASK_HW_AEC_UPDATE_FREQ_COEFF case.
        /// </summary>
        private void btnFileUpdateHWFreqCoeff_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            FileMessageColor = NormalColor;
            _txtFileMessage.Text = "";


            int ret = SdkInvokeProxy.Invoke((int)SDK_INTERFACE.SDK_HW_AEC_UPDATE_FREQ_COEFF, new object[] { });
            if (Util.SDK_CMD_SUCCEED == ret)
            {
                EnableView(false);
            }
        }
        /// <summary>
        /// Expected gain name for the detector's current size, e.g. 3072 by 3072 gives
        /// "gain_3072x3072.gn"; one product code uses a fixed name without the size. It returns
        /// null when the size is unknown, and callers then treat the file as absent.
        /// </summary>
        private string GetGainName(Detector instance)
        {
            int width, height;
            if (!GetWidthAndHeight(instance, out width, out height))
            {
                return null;
            }
            if ((int)Enm_ProdType.ENM_PROD_FLASHRAY33 == Instance.Prop_Attr_UROM_ProductNo)
            {
                return String.Format("gain.gn");
            }
            else
            {
                return String.Format("gain_{0}x{1}.gn", width, height);
            }
        }
        /// <summary>
        /// Factory gain name. When compatibility mode is nonzero, or factory-in-subset is 1, it is
        /// "gain_WxH.fac.gn". Otherwise the binning mode and PGA are added, e.g. 3072 by 3072,
        /// binning 0 and PGA 5 give "gain_3072x3072_b0_p5.fac.gn". The product code checked by
        /// bFlash drops the size part, and the result is null when the size is unknown.
        /// </summary>
        public static string GetFactoryGainName(Detector instance)
        {
            int width, height;
            if (!GetWidthAndHeight(instance, out width, out height))
            {
                return null;
            }
            int pga = instance.Prop_Attr_UROM_PGA;
            int nBinningMode = instance.Prop_Attr_UROM_BinningMode;
            bool bFlash = ((int)Enm_ProdType.ENM_PROD_FLASHRAY33 == instance.Prop_Attr_UROM_ProductNo);
            if (0 != instance.Prop_Cfg_Calib_GenGainWithCompatibleMode)
            {
                if (bFlash)
                {
                    return String.Format("gain.fac.gn");
                }
                return String.Format("gain_{0}x{1}.fac.gn", width, height);
            }
            if (1 == instance.Prop_Cfg_Calib_FactoryInSubset)
            {
                if (bFlash)
                {
                    return String.Format("gain.fac.gn");
                }
                return String.Format("gain_{0}x{1}.fac.gn", width, height);
            }
            else
            {
                if (bFlash)
                {
                    return String.Format("gain_b{0}_p{1}.fac.gn", nBinningMode, pga);
                }
                return String.Format("gain_{0}x{1}_b{2}_p{3}.fac.gn", width, height, nBinningMode, pga);
            }
        }

        /// <summary>
        /// Same rule as GetGainName, but the size comes from the mode, e.g. 2x2 binning on the
        /// 4267-pixel products gives "gain_2133x2133.gn".
        /// </summary>
        private string GetGainNameWithMode(Detector instance, AcquisitionMode mode)
        {
            int width, height;
            if (!GetWidthAndHeightWithMode(instance, mode, out width, out height))
            {
                return null;
            }
            if ((int)Enm_ProdType.ENM_PROD_FLASHRAY33 == Instance.Prop_Attr_UROM_ProductNo)
            {
                return String.Format("gain.gn");
            }
            else
            {
                return String.Format("gain_{0}x{1}.gn", width, height);
            }
        }

        /// <summary>
        /// Defect name for the current size, "defect_WxH.dft", or a fixed ".fct" name for one
        /// product code.
        /// </summary>
        private string GetDefectName(Detector instance)
        {
            int width, height;
            if (!GetWidthAndHeight(instance, out width, out height))
            {
                return null;
            }
            if ((int)Enm_ProdType.ENM_PROD_FLASHRAY33 == Instance.Prop_Attr_UROM_ProductNo)
            {
                return String.Format("defect.fct");
            }
            else
            {
                return String.Format("defect_{0}x{1}.dft", width, height);
            }
        }
        /// <summary>
        /// Factory defect counterpart of GetFactoryGainName, with the same three cases, e.g.
        /// "factory_defect_2048x2048_b1_p3.dft" when the binning and PGA form applies.
        /// </summary>
        public static string GetFactoryDefectName(Detector instance)
        {
            int width, height;
            if (!GetWidthAndHeight(instance, out width, out height))
            {
                return null;
            }
            int pga = instance.Prop_Attr_UROM_PGA;
            int nBinningMode = instance.Prop_Attr_UROM_BinningMode;
            bool bFlash = ((int)Enm_ProdType.ENM_PROD_FLASHRAY33 == instance.Prop_Attr_UROM_ProductNo);
            if (0 != instance.Prop_Cfg_Calib_GenGainWithCompatibleMode)
            {
                if (bFlash)
                {
                    return String.Format("factory_defect.fct");
                }
                return String.Format("factory_defect_{0}x{1}.dft", width, height);
            }
            if (1 == instance.Prop_Cfg_Calib_FactoryInSubset)
            {
                if (bFlash)
                {
                    return String.Format("factory_defect.fct");
                }
                return String.Format("factory_defect_{0}x{1}.dft", width, height);
            }
            else
            {
                if (bFlash)
                {
                    return String.Format("factory_defect_b{0}_p{1}.fct", nBinningMode, pga);
                }
                return String.Format("factory_defect_{0}x{1}_b{2}_p{3}.dft", width, height, nBinningMode, pga);
            }
        }
        /// <summary>
        /// Mode-sized defect name, used when scanning application-mode rows and when queuing their
        /// downloads.
        /// </summary>
        public static string GetDefectNameWithMode(Detector instance, AcquisitionMode mode)
        {
            int width, height;
            if (!GetWidthAndHeightWithMode(instance, mode, out width, out height))
            {
                return null;
            }
            if ((int)Enm_ProdType.ENM_PROD_FLASHRAY33 == instance.Prop_Attr_UROM_ProductNo)
            {
                return String.Format("defect.fct");
            }
            else
            {
                return String.Format("defect_{0}x{1}.dft", width, height);
            }
        }
        /// <summary>
        /// Uses the mode's size, but still takes the binning and PGA from the detector, not from
        /// the mode.
        /// </summary>
        public static string GetFactoryDefectNameWithMode(Detector instance, AcquisitionMode mode)
        {
            int width, height;
            if (!GetWidthAndHeightWithMode(instance, mode, out width, out height))
            {
                return null;
            }
            int pga = instance.Prop_Attr_UROM_PGA;
            int nBinningMode = instance.Prop_Attr_UROM_BinningMode;
            bool bFlash = ((int)Enm_ProdType.ENM_PROD_FLASHRAY33 == instance.Prop_Attr_UROM_ProductNo);
            if (0 != instance.Prop_Cfg_Calib_GenGainWithCompatibleMode)
            {
                if (bFlash)
                {
                    return String.Format("factory_defect.fct");
                }
                return String.Format("factory_defect_{0}x{1}.dft", width, height);
            }
            if (1 == instance.Prop_Cfg_Calib_FactoryInSubset)
            {
                if (bFlash)
                {
                    return String.Format("factory_defect.fct");
                }
                return String.Format("factory_defect_{0}x{1}.dft", width, height);
            }
            else
            {
                if (bFlash)
                {
                    return String.Format("factory_defect_b{0}_p{1}.fct", nBinningMode, pga);
                }
                return String.Format("factory_defect_{0}x{1}_b{2}_p{3}.dft", width, height, nBinningMode, pga);
            }
        }
        /// <summary>
        /// Lag name from the current size with no product exception, e.g.
        /// "lag_1024x1024_matrix.lag".
        /// </summary>
        public static string GetLagName(Detector instance)
        {
            int width, height;
            if (!GetWidthAndHeight(instance, out width, out height))
            {
                return null;
            }
            return String.Format("lag_{0}x{1}_matrix.lag", width, height);
        }

        /// <summary>
        /// Resolves the image size that template names are built from. Two product groups use fixed
        /// tables keyed by binning, and by zoom for one of them; a third derives the size from the
        /// full size; every other product takes the detector's current Width and Height. It returns
        /// false for a binning or zoom value missing from its table, leaving both sizes 0.
        /// </summary>
        public static bool GetWidthAndHeight(Detector instance, out int width, out int height)
        {
            width = 0;
            height = 0;

            switch ((Enm_ProdType)instance.Prop_Attr_UROM_ProductNo)
            {
                case Enm_ProdType.ENM_PROD_RECPHOTO:
                case Enm_ProdType.ENM_PROD_RECPHOTOBC:
                    {
                        // Binning mode 0 or 1 divides the full size by 1 or 2; higher modes return
                        // false.
                        if (instance.Prop_Attr_UROM_BinningMode <= 1)
                        {
                            width = instance.Prop_Attr_Prod_FullWidth / (instance.Prop_Attr_UROM_BinningMode + 1); // 2048 / 1024 / 512
                            height = instance.Prop_Attr_Prod_FullHeight / (instance.Prop_Attr_UROM_BinningMode + 1);
                        }
                        else
                        {
                            return false;
                        }
                    }
                    break;
                case Enm_ProdType.ENM_PROD_CHROMIUM4343HG1:
                case Enm_ProdType.ENM_PROD_CHROMIUM4343HG2:
                case Enm_ProdType.ENM_PROD_CHROMIUM4343HG3:
                case Enm_ProdType.ENM_PROD_CHROMIUM4343HG4:
                case Enm_ProdType.ENM_PROD_CHROMIUM4343HG5:
                    {
                        // Fixed sizes for this group: 1x1 gives 2048, 2x2 gives 1024 and 4x4 gives
                        // 512. Any other binning returns false.
                        switch ((Enm_Binning)instance.Prop_Attr_UROM_BinningMode)
                        {
                            case Enm_Binning.BIN_1X1:
                                width = 2048;
                                height = 2048;
                                break;
                            case Enm_Binning.BIN_2X2:
                                width = 1024;
                                height = 1024;
                                break;
                            case Enm_Binning.BIN_4X4:
                                width = 512;
                                height = 512;
                                break;
                            default:
                                return false;
                        }
                    }
                    break;
                case Enm_ProdType.ENM_PROD_CHROMIUM4343W:
                case Enm_ProdType.ENM_PROD_CHROMIUM1616M:
                case Enm_ProdType.ENM_PROD_CHROMIUM1616PRO:
                case Enm_ProdType.ENM_PROD_CHROMIUM4343S:
                case Enm_ProdType.ENM_PROD_CHROMIUM4343CHBC:
                case Enm_ProdType.ENM_PROD_CHROMIUM4343L:
                case Enm_ProdType.ENM_PROD_CHROMIUM4343T:
                case Enm_ProdType.ENM_PROD_CHROMIUM2530:
                case Enm_ProdType.ENM_PROD_CHROMIUM2530PRO:
                case Enm_ProdType.ENM_PROD_CHROMIUM4343CH:
                case Enm_ProdType.ENM_PROD_CHROMIUM4343SBC:
                case Enm_ProdType.ENM_PROD_CHROMIUM4343LBC:
                case Enm_ProdType.ENM_PROD_CHROMIUM4343TBC:
                case Enm_ProdType.ENM_PROD_CHROMIUM2530BC:
                case Enm_ProdType.ENM_PROD_CHROMIUM2530PROBC:
                case Enm_ProdType.ENM_PROD_CHROMIUM1616PROBC:
                case Enm_ProdType.ENM_PROD_CHROMIUM4343WBC:
                case Enm_ProdType.ENM_PROD_CHROMIUM1616MBC:
                case Enm_ProdType.ENM_PROD_CHROMIUM1717BC:
                    {
                        switch ((Enm_Binning)instance.Prop_Attr_UROM_BinningMode)
                        {
                            case Enm_Binning.BIN_1X1:
                                {
                                    // Zoom picks the size within a binning, e.g. 1x1 binning with
                                    // magnifier zoom gives 2048 by 2048 instead of 3072.
                                    switch ((Enm_Zoom)instance.Prop_Attr_UROM_ZoomMode)
                                    {
                                        case Enm_Zoom.ZOOM_1X1:
                                        case Enm_Zoom.ZOOM_LOWDOSE_1X1:
                                            width = 3072;
                                            height = 3072;
                                            break;
                                        case Enm_Zoom.ZOOM_MAGNIFIER:
                                            width = 2048;
                                            height = 2048;
                                            break;
                                        default:
                                            return false;
                                    }
                                }
                                break;
                            case Enm_Binning.BIN_2X2:
                                {
                                    switch ((Enm_Zoom)instance.Prop_Attr_UROM_ZoomMode)
                                    {
                                        case Enm_Zoom.ZOOM_1X1:
                                        case Enm_Zoom.ZOOM_HIGRES_2X2:
                                            width = 1536;
                                            height = 1536;
                                            break;
                                        case Enm_Zoom.ZOOM_MAGNIFIER_2X2:
                                            width = 1024;
                                            height = 1024;
                                            break;
                                        default:
                                            return false;
                                    }
                                }
                                break;
                            case Enm_Binning.BIN_3X3:
                                {
                                    switch ((Enm_Zoom)instance.Prop_Attr_UROM_ZoomMode)
                                    {
                                        case Enm_Zoom.ZOOM_1X1:
                                        case Enm_Zoom.ZOOM_MAGNIFIER_2X2:
                                            width = 1024;
                                            height = 1024;
                                            break;
                                        default:
                                            return false;
                                    }
                                }
                                break;
                            default:
                                return false;
                        }
                    }
                    break;
                default:
                    {
                        // Other products use whatever size the detector currently reports.
                        width = instance.Prop_Attr_Width;
                        height = instance.Prop_Attr_Height;
                    }
                    break;
            }
            return true;
        }

        /// <summary>
        /// Same as GetWidthAndHeight, but for a listed mode. The application-mode products take the
        /// size from the mode's Binning and Zoom, so each row is checked against its own files.
        /// Other products fall back to the detector's current size.
        /// </summary>
        public static bool GetWidthAndHeightWithMode(Detector instance, AcquisitionMode mode, out int width, out int height)
        {
            width = 0;
            height = 0;

            switch ((Enm_ProdType)instance.Prop_Attr_UROM_ProductNo)
            {
                case Enm_ProdType.ENM_PROD_MERCURY1717PLUS:
                case Enm_ProdType.ENM_PROD_CHROMIUM1717:
                case Enm_ProdType.ENM_PROD_COMLIGENT4343I:
                    {
                        switch ((Enm_Binning)mode.Binning)
                        {
                            case Enm_Binning.BIN_1X1:
                                {
                                    switch ((Enm_Zoom)mode.Zoom)
                                    {
                                        case Enm_Zoom.ZOOM_1X1:
                                        case Enm_Zoom.ZOOM_LOWDOSE_1X1:
                                            width = 3072;
                                            height = 3072;
                                            break;
                                        case Enm_Zoom.ZOOM_MAGNIFIER:
                                            width = 2048;
                                            height = 2048;
                                            break;
                                        default:
                                            return false;
                                    }
                                }
                                break;
                            case Enm_Binning.BIN_2X2:
                                {
                                    switch ((Enm_Zoom)mode.Zoom)
                                    {
                                        case Enm_Zoom.ZOOM_1X1:
                                        case Enm_Zoom.ZOOM_HIGRES_2X2:
                                            width = 1536;
                                            height = 1536;
                                            break;
                                        case Enm_Zoom.ZOOM_MAGNIFIER_2X2:
                                            width = 1024;
                                            height = 1024;
                                            break;
                                        default:
                                            return false;
                                    }
                                }
                                break;
                            case Enm_Binning.BIN_3X3:
                                {
                                    switch ((Enm_Zoom)mode.Zoom)
                                    {
                                        case Enm_Zoom.ZOOM_1X1:
                                        case Enm_Zoom.ZOOM_MAGNIFIER_2X2:
                                            width = 1024;
                                            height = 1024;
                                            break;
                                        default:
                                            return false;
                                    }
                                }
                                break;
                            default:
                                return false;
                        }
                    }
                    break;
                case Enm_ProdType.ENM_PROD_COMLIGENT1012:
                case Enm_ProdType.ENM_PROD_REDIUM1012:
                    {
                        // These products ignore zoom; only 1x1 and 2x2 binning are accepted.
                        switch ((Enm_Binning)mode.Binning)
                        {
                            case Enm_Binning.BIN_1X1:
                                width = 3584;
                                height = 4352;
                                break;
                            case Enm_Binning.BIN_2X2:
                                width = 1792;
                                height = 2176;
                                break;
                            default:
                                return false;
                        }
                    }
                    break;
                case Enm_ProdType.ENM_PROD_REDIUM1416:
                    {
                        switch ((Enm_Binning)mode.Binning)
                        {
                            case Enm_Binning.BIN_1X1:
                                width = 3328;
                                height = 2560;
                                break;
                            case Enm_Binning.BIN_2X2:
                                width = 1664;
                                height = 1280;
                                break;
                            default:
                                return false;
                        }
                    }
                    break;
                case Enm_ProdType.ENM_PROD_COMLIGENT4343IPC:
                case Enm_ProdType.ENM_PROD_COMLIGENT4343R:
                case Enm_ProdType.ENM_PROD_COMLIGENT3636I:
                    {
                        // The binned sizes here are the 1x1 size divided by the factor and
                        // truncated, e.g. 4267 / 3 = 1422 and 4267 / 4 = 1066.
                        switch ((Enm_Binning)mode.Binning)
                        {
                            case Enm_Binning.BIN_1X1:
                                width = 4267;
                                height = 4267;
                                break;
                            case Enm_Binning.BIN_2X2:
                                width = 2133;
                                height = 2133;
                                break;
                            case Enm_Binning.BIN_3X3:
                                width = 1422;
                                height = 1422;
                                break;
                            case Enm_Binning.BIN_4X4:
                                width = 1066;
                                height = 1066;
                                break;
                            default:
                                return false;
                        }
                    }
                    break;
                default:
                    {
                        width = instance.Prop_Attr_Width;
                        height = instance.Prop_Attr_Height;
                    }
                    break;
            }
            return true;
        }

        /// <summary>
        /// True only when the sub product number is 10 and the product config code has more than 13
        /// characters, with 'I' or 'J' at index 13 (the 14th character). The length test keeps that
        /// index in range.
        /// </summary>
        public static bool IsChipsyMode(Detector instance)
        {
            // 通过产品配置码来判读是否为芯视芯,即本安全信息板具有FPGA和DDR写数据的能力
            if(10 == instance.Prop_Attr_UROM_SubProductNo && instance.Prop_Attr_UROM_ProductConfigCode.Length > 13)
            {
                if('I' == instance.Prop_Attr_UROM_ProductConfigCode[13] || 'J' == instance.Prop_Attr_UROM_ProductConfigCode[13] )
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Compares the name exactly, case-sensitively, with "Mode1" through "Mode10" and returns
        /// the number that matches, e.g. "Mode7" gives 7. Any other name, including "Mode11" or
        /// "mode7", gives nDefault.
        /// </summary>
        public static int GetFacMapIndex(string strSubName,int nDefault=0)
        {
            // 返回模式名称对应ModeN中的N
            int nIndex = nDefault;
            for (int i = 1; i <= 10; i++)
            {
                if (String.Format("Mode{0}", i) == strSubName)
                {
                    nIndex = i;
                }
            }
            return nIndex;
        }

        /// <summary>
        /// Decides whether factory maps of a type are supported. For the two mode-based factory map
        /// methods, bit 0x4000 of Prop_Attr_Authority is enough; without it, the checks fall
        /// through to the visibility settings below. For any other method, factory defect is
        /// unsupported. Factory gain then needs IsChipsyMode plus that bit, or else one of the two
        /// visibility settings.
        /// </summary>
        public static bool IsSupportFactoryMap(Enm_FileTypes eType, Detector instance)
        {
            switch ((Enm_FacMapMethod)instance.Prop_Attr_UROM_FactoryMapMethod)
            {
                case Enm_FacMapMethod.ModeInSubset:
                case Enm_FacMapMethod.ModeInMultiMode:
                    if (0 != (instance.Prop_Attr_Authority & 0x4000))
                    {
                        return true;
                    }
                    break;
                default:
                    // 默认处理方式，兼容之前的产品
                    if (Enm_FileTypes.FILE_TYPE_FAC_DEFECT == eType)
                    {
                        return false;
                    }
                    if (IsChipsyMode(instance) && 0 != (instance.Prop_Attr_Authority & 0x4000))
                    {
                        return true;
                    }
                    break;
            }
            // 原有功能，保留
            if (0 == instance.Prop_Cfg_Calib_GenGainWithCompatibleMode)
            {
                if (AttrVisibilityManager.VisibilityManager.Instance.IsCalibPageButtonVisible(instance, "IsDynamicDetector"))
                {
                    return true;
                }
            }
            if (AttrVisibilityManager.VisibilityManager.Instance.IsCalibPageButtonVisible(instance, "EnableFactoryGain"))
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Panel status queries for factory maps run only outside optimize mode and only with
        /// factory map method 2.
        /// </summary>
        private bool IsSupportFactoryMapStatusQuery(Enm_FileTypes eType)
        {
            if (bOptimizeMode || 2 != Instance.Prop_Attr_UROM_FactoryMapMethod)
            {
                return false;
            }
            else
            {
                return IsSupportFactoryMap(eType, Instance);
            }
        }
        /// <summary>
        /// Shows the factory map controls for products with factory support. Optimize mode removes
        /// the FacGain column and shows nothing. Method 2 keeps the column and offers the
        /// per-subset factory download when bit 0x4000 of Prop_Attr_Authority is set. Any other
        /// method removes the column and shows the upload and download buttons as
        /// IsSupportFactoryMap allows.
        /// </summary>
        private void InitFactoryModeUILayout()
        {
            if (bOptimizeMode)
            {
                xSubsetListView.Columns.Remove(xFacGainHeader);
                return;
            }
            if (2 == Instance.Prop_Attr_UROM_FactoryMapMethod)
            {
                if (0 != (Instance.Prop_Attr_Authority & 0x4000))
                {
                    btnDownloadSubsetFacGain.Visibility = Visibility.Visible;
                }
            }
            else
            {
                if (IsSupportFactoryMap(Enm_FileTypes.FILE_TYPE_FAC_GAIN, Instance))
                {
                    btnUploadFacGain.Visibility = Visibility.Visible;
                    btnDownloadFacMap.Visibility = Visibility.Visible;
                    xSubsetListView.Columns.Remove(xFacGainHeader);
                }
                else
                {
                    xSubsetListView.Columns.Remove(xFacGainHeader);
                }
                if (IsSupportFactoryMap(Enm_FileTypes.FILE_TYPE_FAC_DEFECT, Instance))
                {
                    btnUploadFacDefect.Visibility = Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// For the application-mode products and one more code, this asks the SDK for the subset
        /// status; a TASK_GET_SUBSET_STATUS success rescans again. The local rescan below runs
        /// immediately for every product and keeps the selection.
        /// </summary>
        private void btnReadSubsetStatus_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            switch ((Enm_ProdType)Instance.Prop_Attr_UROM_ProductNo)
            {
                case Enm_ProdType.ENM_PROD_COMLIGENT1012:
                case Enm_ProdType.ENM_PROD_REDIUM1012:
                case Enm_ProdType.ENM_PROD_MERCURY1717PLUS:
                case Enm_ProdType.ENM_PROD_REDIUM1416:
                case Enm_ProdType.ENM_PROD_CHROMIUM1717:
                case Enm_ProdType.ENM_PROD_MERCURY2530HG:
                case Enm_ProdType.ENM_PROD_COMLIGENT4343I:
                case Enm_ProdType.ENM_PROD_COMLIGENT4343IPC:
                case Enm_ProdType.ENM_PROD_COMLIGENT4343R:
                case Enm_ProdType.ENM_PROD_COMLIGENT3636I:
                    {
                        SdkInvokeProxy.Invoke((int)SDK_INTERFACE.SDK_GET_SUBSET_STATUS, new object[] { });
                    }
                    break;
                default:
                    break;
            }
            _LastAcqModeSelectIndex = _ModeList.SelectedIndex;
            InitSubsetSettings();
        }

        /// <summary>
        /// Uploads the panel lag file, always index 1, into the selected row's folder. The file is
        /// named by the Binning_Lag key of the UploadFileName section in the config ini.
        /// </summary>
        private void btnFileUploadLag_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (_ModeList.SelectedIndex < 0)
            {
                FileMessageColor = WarningColor;
                _txtFileMessage.Text = "Please select a item in the subset settings!";
                return;
            }
            FileMessageColor = NormalColor;
            _txtFileMessage.Text = "";
            AcquisitionMode item = _ModeList.SelectedItem as AcquisitionMode;
            int index_local = 1;
            int type = (int)Enm_FileTypes.Enm_File_Lag;
            string file_type = "Lag";
            _uploadInfo.uploadInfo = "index" + index_local + ": " + file_type;
            _uploadInfo.modeName = item.SubsetName;
            string iniFilePath = Instance.Prop_Attr_WorkDir + "\\iDetectorConfig.ini";
            string key = string.Format("Binning_{0}", file_type);
            string name = IniParser.GetPrivateProfileString("UploadFileName", key, "", iniFilePath);

            string strTempPath = Instance.Prop_Attr_WorkDir + TemplatePath + "\\" + item.SubsetName + "\\" + name;
            if (File.Exists(strTempPath))
            {
                _uploadInfo.noticeInfo = "Overwrite exits file!";
            }
            else
            {
                _uploadInfo.noticeInfo = "";
            }
            _uploadFileWnd = new UploadToWorkdirWnd(_uploadInfo);
            if (_uploadFileWnd.ShowDialog() == true)
            {
                int retCode = SdkInvokeProxy.Invoke((int)SDK_INTERFACE.SDK_UPLOAD_FILE, new object[] { type, index_local, strTempPath });
            }
        }

        /// <summary>
        /// Uploads the factory gain from panel index 1 into Correct\\Default under its generated
        /// name, whatever row is selected.
        /// </summary>
        private void btnFileUploadFacGain_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            FileMessageColor = NormalColor;
            _txtFileMessage.Text = "";
            int index = 1;
            int type = (int)Enm_FileTypes.FILE_TYPE_FAC_GAIN;
            string file_type = "FacGain";
            _uploadInfo.uploadInfo = file_type;
            _uploadInfo.modeName = "Default";
            var name = GetFactoryGainName(Instance);
            string strTempPath = Instance.Prop_Attr_WorkDir + TemplatePath + "\\Default\\" + name;
            if (File.Exists(strTempPath))
            {
                _uploadInfo.noticeInfo = "Overwrite exits file!";
            }
            else
            {
                _uploadInfo.noticeInfo = "";
            }
            _uploadFileWnd = new UploadToWorkdirWnd(_uploadInfo);
            if (_uploadFileWnd.ShowDialog() == true)
            {
                int retCode = SdkInvokeProxy.Invoke((int)SDK_INTERFACE.SDK_UPLOAD_FILE, new object[] { type, index, strTempPath });
            }
        }

        /// <summary>
        /// Factory defect counterpart of the factory gain upload, also written into the Default
        /// folder from index 1.
        /// </summary>
        private void btnFileUploadFacDefect_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            FileMessageColor = NormalColor;
            _txtFileMessage.Text = "";
            int index = 1;
            int type = (int)Enm_FileTypes.FILE_TYPE_FAC_DEFECT;
            string file_type = "FacDefect";
            _uploadInfo.uploadInfo = file_type;
            _uploadInfo.modeName = "Default";
            var name = GetFactoryDefectName(Instance);
            string strTempPath = Instance.Prop_Attr_WorkDir + TemplatePath + "\\Default\\" + name;
            if (File.Exists(strTempPath))
            {
                _uploadInfo.noticeInfo = "Overwrite exits file!";
            }
            else
            {
                _uploadInfo.noticeInfo = "";
            }
            _uploadFileWnd = new UploadToWorkdirWnd(_uploadInfo);
            if (_uploadFileWnd.ShowDialog() == true)
            {
                int retCode = SdkInvokeProxy.Invoke((int)SDK_INTERFACE.SDK_UPLOAD_FILE, new object[] { type, index, strTempPath });
            }
        }

        /// <summary>
        /// Downloads the Default folder's factory gain and, when the factory map method is nonzero,
        /// its factory defect. It sends the last queued entry first, and the remaining one follows
        /// through TASK_DOWN_LOAD.
        /// </summary>
        private void btnFileDownloadFacMap_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            _loadFileStatus = 0;
            _downloadList.Clear();
            var facGainName = GetFactoryGainName(Instance);
            if (facGainName != null)
            {
                var facGainFullname = Instance.Prop_Attr_WorkDir + TemplatePath + "\\Default\\" + facGainName;
                if (File.Exists(facGainFullname))
                {
                    FileInfo fileInfo = new FileInfo(facGainFullname);
                    DownloadInfo downloadInfo = new DownloadInfo();
                    downloadInfo.index = 1;
                    downloadInfo.modeName = "Default";
                    downloadInfo.fileType = Enm_FileTypes.FILE_TYPE_FAC_GAIN;
                    downloadInfo.fullPath = facGainFullname;
                    downloadInfo.desc = fileInfo.LastWriteTime.ToString("yyyy-MM-dd HH:mm:ss.fff");
                    downloadInfo.indexCount = 1;
                    // indexCount travels to DownloadToFpdWnd with the list. Method 0 together with
                    // IsChipsyMode sets it to 0 instead of 1.
                    if (Instance.Prop_Attr_UROM_FactoryMapMethod == 0 && IsChipsyMode(Instance))
                    {
                        downloadInfo.indexCount = 0;
                    }
                    _downloadList.Add(downloadInfo);
                    ++_loadFileStatus;
                }
            }
            if (Instance.Prop_Attr_UROM_FactoryMapMethod != 0)
            {
                var facDefectName = GetFactoryDefectName(Instance);
                var facDefectFullname = Instance.Prop_Attr_WorkDir + TemplatePath + "\\Default\\" + facDefectName;
                if (File.Exists(facDefectFullname))
                {
                    FileInfo fileInfo = new FileInfo(facDefectFullname);
                    DownloadInfo downloadInfo = new DownloadInfo();
                    downloadInfo.index = 1;
                    downloadInfo.modeName = "Default";
                    downloadInfo.fileType = Enm_FileTypes.FILE_TYPE_FAC_DEFECT;
                    downloadInfo.fullPath = facDefectFullname;
                    downloadInfo.desc = fileInfo.LastWriteTime.ToString("yyyy-MM-dd HH:mm:ss.fff");
                    downloadInfo.indexCount = 1;
                    _downloadList.Add(downloadInfo);
                    ++_loadFileStatus;
                }
            }

            if (_loadFileStatus == 0)
            {
                ModeMessageColor = WarningColor;
                _txtModeMessage.Text = "Factory template file does not exist!";
                return;
            }

            _downLoadWnd = new DownloadToFpdWnd(_downloadList);
            if (_downLoadWnd.ShowDialog() == true)
            {
                --_loadFileStatus;
                _nIndex = _downLoadWnd.nIndex;
                _strDesc = _downloadList[_loadFileStatus].desc;
                int nEventID = (int)_downloadList[_loadFileStatus].fileType;
                string strMsg = _downloadList[_loadFileStatus].fullPath;
                int retCode =
                    Instance.Invoke((int)SDK_INTERFACE.SDK_DOWNLOAD_FILE,
                    new object[] { nEventID, _nIndex, strMsg, _strDesc });
                if (Util.SDK_CMD_SUCCEED != retCode &&
                    retCode != (int)SDK_CALLBACK_RET_CODE.SDK_SUCCESS)
                {
                    ModeMessageColor = WarningColor;
                    _txtModeMessage.Text = "Download failed! Err = " + ErrorHelper.GetErrorDesp(retCode);
                    return;
                }

                ModeMessageColor = NormalColor;
                _txtModeMessage.Text = "Downloading factory map ...";

                _downloadProgressWnd = new DownloadCorrProgressWnd(Instance, "Download File Progress");
                _downloadProgressWnd.ShowDialog();
                Instance.AttrChangingMonitor.AddRef((int)(SDK_EVENT.ENM_FILE_DOWN_LOAD));
            }
        }

        /// <summary>
        /// Sends a user-chosen file as FILE_TYPE_EXT_CONFIG to slot 1, with "CalibConfig.icfg" as
        /// its description. Cancelling the dialog, or a failed call, leaves the page unchanged. No
        /// download list is built, so the TASK_DOWN_LOAD success finds the counter at 0 and reports
        /// completion.
        /// </summary>
        private void btnFileDownloadCaliCfg_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            _loadFileStatus = 0;
            _downloadList.Clear();
            var openFileDlg = new Microsoft.Win32.OpenFileDialog();
            openFileDlg.DefaultExt = ".icfg";
            openFileDlg.InitialDirectory = Instance.Prop_Attr_WorkDir;
            openFileDlg.Filter = "config file(*.icfg)|*.icfg";
            openFileDlg.FileName = "CalibConfig.icfg";
            if (openFileDlg.ShowDialog() == true)
            {
                int retCode =
                    Instance.Invoke((int)SDK_INTERFACE.SDK_DOWNLOAD_FILE,
                    new object[] { Enm_FileTypes.FILE_TYPE_EXT_CONFIG, 1, openFileDlg.FileName, "CalibConfig.icfg" });
                if (Util.SDK_CMD_SUCCEED != retCode &&
                    retCode != (int)SDK_CALLBACK_RET_CODE.SDK_SUCCESS)
                {
                    return;
                }
                ModeMessageColor = NormalColor;
                _txtModeMessage.Text = "Downloading calibration configuration file ...";
                _downloadProgressWnd = new DownloadCorrProgressWnd(Instance, "Download File Progress");
                _downloadProgressWnd.ShowDialog();
                Instance.AttrChangingMonitor.AddRef((int)(SDK_EVENT.ENM_FILE_DOWN_LOAD));
            }
        }
        private void UpdateActiveSubset()
        {
            // Keeps the previous subset when no mode is current. The only caller, the
            // TASK_CHANGE_MODE success path, runs UpdateApplicationModeEx first.
            if (_mCurMode != null)
            {
                _strActiveSubset = _mCurMode.Subset;
            }
        }
        /// <summary>
        /// Returns the subset recorded by Initialize or by the last successful mode change.
        /// </summary>
        public string GetActiveSubset()
        {
            return _strActiveSubset;
        }

        /// <summary>
        /// Opens the mode editor on the selected row, or on a new blank mode when no row is
        /// selected. On OK the page is disabled until the SDK reports the change. A
        /// TASK_MODIFY_ACQ_MODE failure re-enables it, and a TASK_MODIFY_ACQ_MODE success falls to
        /// the default success case, which re-enables it too.
        /// </summary>
        private void btnEditMode_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            AcquisitionMode item = null;
            ModeMessageColor = NormalColor;
            _txtModeMessage.Text = "";
            if (_ModeList.SelectedIndex >= 0)
            {
                item = _ModeList.SelectedItem as AcquisitionMode;
            }
            else
            {
                item = new AcquisitionMode();
            }
            EditAppModeWnd editAppModeWnd = new EditAppModeWnd(Instance, item, Instance.Prop_Attr_UROM_ProductNo);

            if (editAppModeWnd.ShowDialog() == true)
            {
                EnableView(false);
            }
        }
    }
}
