/*
 * Shows the detector's application modes and its on-detector correction templates, and lets the
 * user activate a mode, download gain and defect templates, query, activate and upload
 * detector-side files, refresh offsets and edit the current mode's frame parameters. Modes are
 * parsed from the work directory's ini, and the one whose subset and settings match the detector
 * becomes the current mode. Each detector request goes through SdkInvokeProxy and finishes later
 * as an SDK event: OnSdkCallback receives it on the SDK's thread and queues ProcessEvent on the UI
 * thread, which updates messages, unlocks the view and moves multi-step work forward. Shared
 * fields carry that work between events: the current and requested modes, a two-file download
 * queue with its remaining count, and a countdown for the gain-then-defect file list query.
 * Initialize must run after construction and before any handler, because it picks the mode list
 * view and the matching routine the rest of the page uses.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using iDetector;
using System.Threading.Tasks;


namespace iDetector.CorrectExUI
{
    /// <summary>
    /// Interaction logic for CorrectionExModeFilePage.xaml
    /// </summary>
    public partial class CorrectionExModeFilePage : UserControl, INotifyPropertyChanged
    {
        #region Notify UI
        /// <summary>
        /// Raised by NotifyPropertyChanged; DataContext is set to this page, so XAML bindings to
        /// the two message colour properties refresh through this event.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged for the given property name, and does nothing when no handler is
        /// attached.
        /// </summary>
        public void NotifyPropertyChanged(string property)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(property));
        }
        private string modeMessageColor;
        /// <summary>
        /// Colour string for the mode message text; handlers set it to WarningColor for errors and
        /// to NormalColor for progress or success, just before changing _txtModeMessage.
        /// </summary>
        public string ModeMessageColor
        {
            get { return modeMessageColor; }
            set { modeMessageColor = value; NotifyPropertyChanged("ModeMessageColor"); }
        }
        private string fileMessageColor;
        /// <summary>
        /// Colour string for the file message text, set the same way as ModeMessageColor before
        /// _txtFileMessage changes.
        /// </summary>
        public string FileMessageColor
        {
            get { return fileMessageColor; }
            set { fileMessageColor = value; NotifyPropertyChanged("FileMessageColor"); }
        }
        #endregion

        /// <summary>
        /// Detector driven by this page; every SDK request, property read and event subscription
        /// goes through it.
        /// </summary>
        private Detector Instance = null;
        public CorrectionExModeFilePage( Detector instance)
        {
            InitializeComponent();
            Instance = instance;
            // On a freshly constructed page SdkEventHandler is null, so this block runs: it makes
            // ProcessEvent the UI-thread handler, subscribes OnSdkCallback to the detector and
            // builds the proxy used for all requests.
            if (SdkEventHandler == null)
            {
                SdkEventHandler = ProcessEvent;
                Instance.SubscribeCBEvent(OnSdkCallback);
                SdkInvokeProxy = new SDKInvokeProxy(Instance, new Shell(Application.Current.MainWindow));
            }

            // A value of 0 means no second template is waiting to be downloaded.
            _loadFileStatus = 0;
            bInitedLayout = false;
            _downloadList = new List<DownloadInfo>();

            // Starting value of the countdown that the file list success events decrement.
            _autoUpdateStatus = (int)DetAutoUpdateStatus.UpdateAll;
            // Subscription to detector events is later switched on and off with the page's
            // visibility.
            IsVisibleChanged += VisibleChanged;

            // Lets the XAML bind directly to ModeMessageColor and FileMessageColor on this page.
            DataContext = this;
        }
        
        /// <summary>
        /// Invoked on the UI thread through Dispatcher.BeginInvoke in OnSdkCallback; Clear sets it
        /// to null.
        /// </summary>
        private event SdkCallbackEventHandler_WithImgParam SdkEventHandler;
        /// <summary>
        /// Mode whose subset and settings matched the detector, or the one last passed to
        /// SwitchApplicationMode; the validity and activity columns are drawn for this mode only.
        /// </summary>
        private ApplicationMode _mCurMode;
        /// <summary>
        /// Mode the user asked to activate; when the SET_SUBSET success event arrives,
        /// UpdateApplicationModeEx selects it and so makes it the current mode.
        /// </summary>
        private ApplicationMode _mActiveMode;
        private SDKInvokeProxy SdkInvokeProxy = null;
        /// <summary>
        /// Set to false in the constructor; no other code here reads or writes it.
        /// </summary>
        private bool bInitedLayout { get; set; }
        /// <summary>
        /// Called with true when the current mode's exposure mode is at or beyond
        /// Enm_ExpMode_SeqScan in the enum, so the owner can switch to dynamic handling.
        /// </summary>
        public Action<bool> IsDynamicModeSelected = null;
        /// <summary>
        /// Shows template expiry notices; expiry events are ignored for the tooltip when it is
        /// null.
        /// </summary>
        public ToolTipMsgDel ShowToolTip = null;
        /// <summary>
        /// Raised after a mode switch completes so the owner can reload detector parameters.
        /// </summary>
        public event Action UpdateDetPageParams;
        /// <summary>
        /// Maps a validity state from 0 to 4 onto display text; states 1 and 2 both show "valid",
        /// and a state outside 0..4 throws IndexOutOfRangeException.
        /// </summary>
        private string[] templateStateInfo = new string[] { "absent", "valid", "valid", "invalid", "unmatched" };
        /// <summary>
        /// Indexed by the file type sent in nParam1 of the expiry event; index 1 is Offset and
        /// index 4 is Defect.
        /// </summary>
        private string[] fileTypeName = new string[] {"","Offset", "Gain", "MostGain", "Defect" };
        /// <summary>
        /// Template subfolder under the work directory; the download handler joins it by string
        /// concatenation, the upload handler through Path.Combine.
        /// </summary>
        private string TemplatePath = "Correct";
        /// <summary>
        /// Orange hex colour used for every warning or failure message.
        /// </summary>
        private string WarningColor = "#EE7600";
        /// <summary>
        /// Colour assigned to messages that report progress or success.
        /// </summary>
        private string NormalColor = "";
        /// <summary>
        /// Subset handed to other services through GetActiveSubset; set from the configured default
        /// in Initialize and from the current mode after a successful SET_SUBSET.
        /// </summary>
        public string _strActiveSubset = "";
        /// <summary>
        /// Stopped and released by CloseMessageBox before a mode switch is applied or rolled back.
        /// </summary>
        DlgTaskTimeOut MessageBoxTimer = null;
        

        /// <summary>
        /// Templates queued by the download button: element 0 is sent when the dialog is confirmed,
        /// element 1 (defect, if a gain is also queued) after the first download reports success.
        /// </summary>
        private List<DownloadInfo> _downloadList;
        /// <summary>
        /// Progress window for template downloads; the download success and failure events close
        /// it.
        /// </summary>
        private DownloadCorrProgressWnd _downloadWnd;
        /// <summary>
        /// Filled by the upload handler and passed to UploadToWorkdirWnd for display.
        /// </summary>
        private UploadFileInfo _uploadInfo;
        /// <summary>
        /// Number of queued templates still to send. With gain and defect queued it is 2, drops to
        /// 1 when the dialog is confirmed and the gain is sent, and the first success event sees 1,
        /// sends the defect and sets 0, so the next success finishes.
        /// </summary>
        private int _loadFileStatus;
        /// <summary>
        /// Index chosen in DownloadToFpdWnd; it is reused for the second queued template.
        /// </summary>
        private int _nIndex;
        /// <summary>
        /// Description chosen in DownloadToFpdWnd, reused for the second queued template like
        /// _nIndex.
        /// </summary>
        private string _strDesc;
        /// <summary>
        /// Countdown for the file list query: it is set to UpdateAll before the gain query, and
        /// each query success decrements it, leading to the defect query and then to unlocking.
        /// </summary>
        private int _autoUpdateStatus;
        /// <summary>
        /// Either InitApplicationModeStatus or its TDI variant, picked in Initialize depending on
        /// whether the detector produces linear images.
        /// </summary>
        private Action<bool> InitApplicationModeStatusDelegate;

        /// <summary>
        /// The mode list in use, _PanelModeList or _TDIModeList; Initialize must set it before any
        /// handler touches the list.
        /// </summary>
        private ListView _ModeList;

        /// <summary>
        /// Events are handled only while the page is shown, also when no current mode was found
        /// (a hidden page would answer another page's download with its own list query).
        /// </summary>
        private void VisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Visibility can change before a detector is bound, and then there is nothing to
            // subscribe to.
            if (null == Instance)
            {
                return;
            }

            // When the page is shown, the callback is subscribed again and the list selection is
            // moved back to the current mode.
            if (e.NewValue.Equals(true))
            {
                // subscribe event
                Instance.SubscribeCBEvent(OnSdkCallback);

                // update current mode status
                SwitchApplicationMode(_mCurMode);
            }
            else
            {
                // unsubscribe event
                Instance.UnSubscribeCBEvent(OnSdkCallback);
            }
        }

        /// <summary>
        /// Detaches this page's handlers so it can be dropped; it does not unsubscribe from the
        /// detector, which RemoveCallbackHandler does.
        /// </summary>
        public void Clear()
        {
            this.IsVisibleChanged -= VisibleChanged;
            this.SdkEventHandler = null;
            this.SdkInvokeProxy = null;
            this.UpdateDetPageParams = null;

            // Forces a full garbage collection right after the references above are cleared.
            GC.Collect();
        }

        /// <summary>
        /// Sets button visibility from product configuration and authority, chooses the linear or
        /// panel mode list, and then loads the mode list once; the parameter is not read.
        /// </summary>
        public void Initialize(int nProductNo)
        {
            // Calibration buttons are configured only when the product has a configuration entry;
            // otherwise they keep their XAML visibility.
            if (AttrVisibilityManager.VisibilityManager.Instance.IsProductCfgExisted(Instance.Prop_Attr_UROM_ProductNo))
            {
                // Authority is a bit mask, so with FactoryMode as bit 3 the mask is 8 and an
                // authority of 0b1010 passes; the factory-only option also needs its button to be
                // enabled in configuration.
                bool isEnableHWDefectCorrectInFactoryMode = (1 << (int)AttrVisibilityManager.AuthorityItem.FactoryMode) ==
                    (Instance.Prop_Attr_Authority & (1 << (int)AttrVisibilityManager.AuthorityItem.FactoryMode)) && AttrVisibilityManager.VisibilityManager.Instance.IsCalibPageButtonVisible(Instance, "EnableHWDefectCorrectInFactoryMode");

                // The enable flags cascade: hardware defect correction also turns on template
                // download and hardware pre-offset.
                bool isEnableHWDefectCorrect = isEnableHWDefectCorrectInFactoryMode | AttrVisibilityManager.VisibilityManager.Instance.IsCalibPageButtonVisible(Instance, "EnableHWDefectCorrect");
                bool isEnableDownloadTemplates = isEnableHWDefectCorrect || AttrVisibilityManager.VisibilityManager.Instance.IsCalibPageButtonVisible(Instance, "EnableDownloadTemplates");
                bool isEnableHWPreOffset = isEnableHWDefectCorrect || AttrVisibilityManager.VisibilityManager.Instance.IsCalibPageButtonVisible(Instance, "EnableHWPreOffset");

                // The `|` binds tighter than `?:`, so the button shows when either the
                // factory-mode flag or its own configuration entry is true.
                btnFileUpdateHWFreqCoeff.Visibility = isEnableHWDefectCorrectInFactoryMode | AttrVisibilityManager.VisibilityManager.Instance.IsCalibPageButtonVisible(Instance, "EnableUpdateAllHWPreOffset") ? Visibility.Visible : Visibility.Collapsed;

                // When none of the three features is enabled, the whole hardware template panel
                // and the download button are hidden.
                if (!isEnableDownloadTemplates && !isEnableHWPreOffset && !isEnableHWDefectCorrect)
                {
                    xHWTemplateFilePanel.Visibility = System.Windows.Visibility.Collapsed;
                    btnModeDownloadToFPD.Visibility = System.Windows.Visibility.Collapsed;
                }
                else
                {
                    // Chained assignment: the download and upload buttons, and next the
                    // read-status button, all share the download visibility.
                    btnModeDownloadToFPD.Visibility = btnFileUploadWorkdir.Visibility = isEnableDownloadTemplates ? Visibility.Visible : Visibility.Collapsed;
                    btnReadTempFileStatusDyna.Visibility = btnModeDownloadToFPD.Visibility;
                    btnFileUpdateHWPreOffset.Visibility = btnCancelTask.Visibility = isEnableHWPreOffset ? Visibility.Visible : Visibility.Collapsed;
                    btnFileActive.Visibility = isEnableHWDefectCorrect ? Visibility.Visible : Visibility.Collapsed;
                }

                btnPanelRecover.Visibility = AttrVisibilityManager.VisibilityManager.Instance.IsCalibPageButtonVisible(Instance, "btnPanelRecover") ? Visibility.Visible : Visibility.Collapsed;
            }

            // Linear-image detectors use the TDI list and matching rules; other detectors use the
            // panel list, whose columns are pruned per ini.
            if (AttrVisibilityManager.VisibilityManager.Instance.IsAcqPageButtonVisible(
                Instance, "IsLinearImage"))
            {
                InitApplicationModeStatusDelegate = InitApplicationModeStatus_TDI;
                _PanelModeList.Visibility = Visibility.Hidden;
                _ModeList = _TDIModeList;
            }
            else
            {
                InitApplicationModeStatusDelegate = InitApplicationModeStatus;
                _TDIModeList.Visibility = Visibility.Hidden;
                _ModeList = _PanelModeList;
            }

            // The factory defect checkbox needs both the ini flag set to 1 and the factory-mode
            // authority bit; GetAuthority supplies that bit here.
            xEnableFactoryFile.Visibility = (1 == IniParser.GetPrivateProfileInt("System", "EnableDownloadFactoryDefect", 0, Path.Combine(Instance.Prop_Attr_WorkDir, "iDetectorConfig.ini"))) && ((1 << (int)AttrVisibilityManager.AuthorityItem.FactoryMode) == (Instance.GetAuthority() & (1 << (int)AttrVisibilityManager.AuthorityItem.FactoryMode))) ? Visibility.Visible : Visibility.Collapsed;

            // init mode state info
            InitApplicationModeStatusDelegate(false);

            // init subset
            _strActiveSubset = string.IsNullOrWhiteSpace(Instance.Prop_Cfg_DefaultSubset) ? "" : Instance.Prop_Cfg_DefaultSubset;
        }

        /// <summary>
        /// Reloads modes from the ini, marks the one matching the detector as current and fills the
        /// list. With false it then re-sends SET_SUBSET for that mode; with true it only refreshes
        /// selection, activity and validity after the mode was edited.
        /// </summary>
        private void InitApplicationModeStatus(bool IsAfterChangeCurModeInfo)
        {
            bool bSwitchSubsetSucceed = false;
            // Parsed fresh on each call, so list items are new objects and earlier references to
            // modes no longer match them by reference.
            List<ApplicationMode> arrayModes = ApplicationMode.ParseIni(Instance.Prop_Attr_WorkDir);

            if (arrayModes.Count > 0)
            {
                // The first mode's flags decide which columns the whole list shows, so every mode
                // in the ini is expected to share one layout.
                if (arrayModes[0].NoZoom == true)
                {
                    xModeListView.Columns.Remove(xZoomHeader);
                }
                if (arrayModes[0].ExistedExpMode == false)
                {
                    xModeListView.Columns.Remove(xExpMode);
                }
                if (arrayModes[0].ExistedROIRange == false)
                {
                    xModeListView.Columns.Remove(xROIHeader);
                }

                if (false == arrayModes[0].ExistedCombwise)
                {
                    xModeListView.Columns.Remove(xCombwise);
                }

                if (false == arrayModes[0].ExistedDigitalBinning)
                {
                    xModeListView.Columns.Remove(xDigitalBinning);
                }
                // Exactly one of the PGA, analog gain and full well columns stays: full well when
                // PGA is shown as full well, analog gain when that field exists, and PGA
                // otherwise.
                if (arrayModes[0].PGAAsFull == true)
                {
                    xModeListView.Columns.Remove(xPGAHeader);
                    xModeListView.Columns.Remove(xAnalogGain);
                }
                else if (arrayModes[0].ExistedAnalogGain == true)
                {
                    xModeListView.Columns.Remove(xPGAHeader);
                    xModeListView.Columns.Remove(xFullWellHeader);
                }
                else
                {
                    xModeListView.Columns.Remove(xAnalogGain);
                    xModeListView.Columns.Remove(xFullWellHeader);
                }
            }

            // A mode is current when its subset equals the detector's subset and its settings
            // match; if several qualify, the last one in the list wins. With no match _mCurMode
            // keeps its earlier value.
            _ModeList.Items.Clear();
            for (int i = 0; i < arrayModes.Count; i++)
            {
                if ((arrayModes[i].Subset == Instance.Prop_Attr_CurrentSubset)
                    && (IsSelectModeEqualCurrentMode(arrayModes[i])))
                {
                    bSwitchSubsetSucceed = true;
                    _mCurMode = arrayModes[i];
                    _mActiveMode = arrayModes[i];
                }
                // Every parsed mode is listed, whether or not it matches.
                _ModeList.Items.Add(arrayModes[i]);
            }

            if (bSwitchSubsetSucceed)
            {
                // Here the mode was just rewritten from detector values, so validity is taken
                // straight from the detector instead of waiting for an event.
                if (IsAfterChangeCurModeInfo)
                {
                    UpdateModeActivityState();
                    _ModeList.SelectedItem = _mCurMode;


                    _mCurMode.OffsetValidity = templateStateInfo[Instance.Prop_Attr_OffsetValidityState];
                    _mCurMode.GainValidity = templateStateInfo[Instance.Prop_Attr_GainValidityState];
                    _mCurMode.DefectValidity = templateStateInfo[Instance.Prop_Attr_DefectValidityState];
                }
            }

            // On a plain reload the matched subset is sent to the detector again. A return of 0
            // selects the mode at once; any other return leaves the selection to the SET_SUBSET
            // status event.
            if (bSwitchSubsetSucceed && !IsAfterChangeCurModeInfo)
            {
                int nReturn = SdkInvokeProxy.Invoke((int)EM_DETECTOR_FUNC.DETECTOR_FUNC_SET_SUBSET, _mCurMode.Subset);
                if (0 == nReturn)
                {
                    SwitchApplicationMode(_mCurMode);
                }
            }
        }

        /// <summary>
        /// TDI counterpart of InitApplicationModeStatus: no columns are pruned, and matching uses
        /// IsSelectModeEqualCurrentMode_TDI.
        /// </summary>
        private void InitApplicationModeStatus_TDI(bool IsAfterChangeCurModeInfo)
        {
            bool bSwitchSubsetSucceed = false;

            // Parsed anew on each call, so references to previous list items stop matching by
            // reference.
            List<ApplicationMode> arrayModes = ApplicationMode.ParseIni_TDI(Instance.Prop_Attr_WorkDir);
            _ModeList.Items.Clear();

            for (int i = 0; i < arrayModes.Count; i++)
            {
                // The last mode matching both the detector's subset and its TDI settings becomes
                // current and requested.
                if ((arrayModes[i].Subset == Instance.Prop_Attr_CurrentSubset)
                    && (IsSelectModeEqualCurrentMode_TDI(arrayModes[i])))
                {
                    bSwitchSubsetSucceed = true;
                    _mCurMode = arrayModes[i];
                    _mActiveMode = arrayModes[i];
                }
                _ModeList.Items.Add(arrayModes[i]);
            }

            if (bSwitchSubsetSucceed)
            {
                if (IsAfterChangeCurModeInfo)
                {
                    UpdateModeActivityState();
                    _ModeList.SelectedItem = _mCurMode;

                    _mCurMode.OffsetValidity = templateStateInfo[Instance.Prop_Attr_OffsetValidityState];
                    _mCurMode.GainValidity = templateStateInfo[Instance.Prop_Attr_GainValidityState];
                    _mCurMode.DefectValidity = templateStateInfo[Instance.Prop_Attr_DefectValidityState];
                }
            }

            // Same re-send as in the panel variant: only a plain reload re-issues SET_SUBSET, and
            // a return of 0 selects the mode immediately.
            if (bSwitchSubsetSucceed && !IsAfterChangeCurModeInfo)
            {
                int nReturn = SdkInvokeProxy.Invoke((int)EM_DETECTOR_FUNC.DETECTOR_FUNC_SET_SUBSET, _mCurMode.Subset);
                if (0 == nReturn)
                {
                    SwitchApplicationMode(_mCurMode);
                }
            }
        }

        /// <summary>
        /// Tests whether a mode from the ini describes the detector's present settings: PGA, zoom
        /// and binning must be equal, the frame rate must fall in the window one interval step
        /// wide, and ROI, exposure mode, comb type and digital binning are compared when the mode
        /// defines them.
        /// </summary>
        private bool IsSelectModeEqualCurrentMode(ApplicationMode selMode)
        {
            bool isequal = false;
            int nFullframetime = Instance.Prop_Attr_UROM_SequenceIntervalTime_HighPrecision;
            int nSequenceFreqInt = Instance.Prop_Attr_UROM_SequenceIntervalTime;

            // A zero high-precision interval makes the mode unmatched, which also keeps the
            // divisions below away from zero.
            if ((selMode.PGA == Instance.ConvertPGAToString())
                && (selMode.Zoom == Instance.Prop_Attr_UROM_ZoomMode)
                && (selMode.Binning == Instance.Prop_Attr_UROM_BinningMode)
                && (0 != nFullframetime))
            {
                double vMax = 0;
                double vMin = 0;
                // When the high-precision value is the legacy value times 1000, the interval is in
                // whole milliseconds. For 50 ms the window is (1000/51, 1000/50] = (19.61, 20], so
                // a mode Freq of 20 matches and 19.5 does not.
                if (nFullframetime == (nSequenceFreqInt * 1000))
                {
                    vMax = 1000.0 / nSequenceFreqInt;
                    vMin = 1000.0 / (nSequenceFreqInt + 1);
                }
                else
                {
                    // Otherwise the interval is in microseconds: 33333 gives the window (29.9994,
                    // 30.0003], so a mode Freq of 30 matches.
                    vMax = 1000000.0 / nFullframetime;
                    vMin = 1000000.0 / (nFullframetime + 1);
                }
                if ((selMode.Freq > vMin) && (selMode.Freq <= vMax))
                {
                    isequal = true;
                }
                else
                {
                    isequal = false;
                }
            }
            else
            {
                isequal = false;
            }

            if (isequal)
            {
                if (true == selMode.ExistedROIRange)
                {
                    // The mode's ROI has its spaces removed and must equal
                    // "(colStart,rowStart,colEnd,rowEnd)" built from the detector's ROI registers.
                    string modeROI = selMode.ROIRange.Replace(" ", "");
                    string curROI = string.Format("({0},{1},{2},{3})", Instance.Prop_Attr_UROM_ROIColStartPos, Instance.Prop_Attr_UROM_ROIRowStartPos, Instance.Prop_Attr_UROM_ROIColEndPos, Instance.Prop_Attr_UROM_ROIRowEndPos);

                    if (!modeROI.Equals(curROI))
                        return false;
                }

                // Compares against the enum member's name with its "Enm_ExpMode_" prefix removed.
                if (true == selMode.ExistedExpMode && !selMode.ExpMode.Equals(((Enm_ExpMode)Instance.Prop_Attr_UROM_ExpMode).ToString().Replace("Enm_ExpMode_", "")))
                {
                    return false;
                }

                if (true == selMode.ExistedCombwise)
                {
                    // isequal is true at this point, so the comb type result alone decides, and
                    // digital binning is then ANDed onto it.
                    isequal = selMode.CombwiseType == Instance.Prop_Attr_UROM_YCombWiseType;
                }
                if (true == selMode.ExistedDigitalBinning)
                {
                    isequal = isequal && selMode.DigitalBinning == Instance.Prop_Attr_UROM_DigitalBinning;
                }
            }
            return isequal;
        }

        /// <summary>
        /// TDI match: PGA, ROI string, integration time, scan direction and preview mode must all
        /// equal the detector's values; ROI is always compared here.
        /// </summary>
        private bool IsSelectModeEqualCurrentMode_TDI(ApplicationMode selMode)
        {
            // A detector integration time below 1 is compared as 1.
            int nintegratetime = Math.Max(1, Instance.Prop_Attr_UROM_IntegrateTime);
            string modeROI = selMode.ROIRange.Replace(" ", "");
            string curROI = string.Format("({0},{1},{2},{3})", Instance.Prop_Attr_UROM_ROIColStartPos, Instance.Prop_Attr_UROM_ROIRowStartPos, Instance.Prop_Attr_UROM_ROIColEndPos, Instance.Prop_Attr_UROM_ROIRowEndPos);

            if ((selMode.PGA == Instance.ConvertPGAToString())
                && (modeROI.Equals(curROI))
                && (selMode.IntegrateTime == nintegratetime)
                && (selMode.ScanDirection == Instance.Prop_Attr_UROM_TDIScanDirection)
                && (selMode.PreviewMode == Instance.DTDI_PreviewMode()))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Selects the mode in the list and makes it current; Index is read as 1-based, so a mode
        /// with Index 3 selects row 2. A null mode changes nothing.
        /// </summary>
        private void SwitchApplicationMode(ApplicationMode curMode)
        {
            if (null == curMode)
            {
                return;
            }
            _ModeList.SelectedIndex = curMode.Index - 1;

            _mCurMode = curMode;
        }

        /// <summary>
        /// Locks or unlocks the whole control while a request is pending; the matching events pass
        /// true again when they arrive.
        /// </summary>
        private void EnableView(bool bEnable)
        {
            IsEnabled = bEnable;
            EnableAllButton(bEnable);
        }

        /// <summary>
        /// Toggles each action button; the offset update handlers call it alone so that
        /// btnCancelTask can be enabled again afterwards.
        /// </summary>
        private void EnableAllButton(bool bEnable)
        {
            btnModeDownloadToFPD.IsEnabled = bEnable;
            btnModeActive.IsEnabled = bEnable;
            btnReadSettingStatusDyna.IsEnabled = bEnable;
            btnEditFPS.IsEnabled = bEnable;

            btnFileUploadWorkdir.IsEnabled = bEnable;
            btnFileActive.IsEnabled = bEnable;
            btnFileUpdateHWPreOffset.IsEnabled = bEnable;
            btnFileUpdateHWFreqCoeff.IsEnabled = bEnable;
            btnReadTempFileStatusDyna.IsEnabled = bEnable;
            btnCancelTask.IsEnabled = bEnable;
        }

        /// <summary>
        /// Applies a finished mode switch: drops any pending message box, makes the requested mode
        /// current and selected, refreshes its validity and activity, and tells the owner.
        /// </summary>
        private void UpdateApplicationModeEx()
        {
            CloseMessageBox();
            SwitchApplicationMode(_mActiveMode);
            UpdateTemplateFileValidityState();
            UpdateModeActivityState();

            if (UpdateDetPageParams != null)
            {
                UpdateDetPageParams();
            }
        }

        /// <summary>
        /// Shows validity only on the current mode, matched by reference, and blanks the other
        /// rows; it returns early when no current mode exists yet.
        /// </summary>
        public void UpdateTemplateFileValidityState()
        {
            if (null == _mCurMode)
            {
                return;
            }

            int nItems = _ModeList.Items.Count;
            for (int i = 0; i < nItems; i++)
            {
                ApplicationMode curMode = _ModeList.Items[i] as ApplicationMode;
                if (curMode == _mCurMode)
                {
                    // The detector's state values index templateStateInfo, so each must lie
                    // between 0 and 4.
                    int nOffsetValidityState = Instance.Prop_Attr_OffsetValidityState;
                    int nGainValidityState = Instance.Prop_Attr_GainValidityState;
                    int nDefectValidityState = Instance.Prop_Attr_DefectValidityState;

                    curMode.OffsetValidity = templateStateInfo[nOffsetValidityState];
                    curMode.GainValidity = templateStateInfo[nGainValidityState];
                    curMode.DefectValidity = templateStateInfo[nDefectValidityState];
                }
                else
                {
                    curMode.OffsetValidity = "";
                    curMode.GainValidity = "";
                    curMode.DefectValidity = "";
                }
            }
        }

        /// <summary>
        /// Marks the current mode "enable" and blanks Activity on the others; btnEditFPS_Click
        /// accepts a mode only when its Activity is not empty.
        /// </summary>
        private void UpdateModeActivityState()
        {
            if (null == _mCurMode)
            {
                return;
            }

            int nItems = _ModeList.Items.Count;
            for (int i = 0; i < nItems; i++)
            {
                ApplicationMode curMode = _ModeList.Items[i] as ApplicationMode;
                if (curMode == _mCurMode)
                {
                    _mCurMode.Activity = "enable";
                    if (curMode.ExistedExpMode)
                    {
                        try
                        {
                            Enm_ExpMode mode;
                            // If the name does not parse, TryParse leaves mode at its default
                            // value 0.
                            Enum.TryParse(string.Format("Enm_ExpMode_{0}", curMode.ExpMode), out mode);
                            // A null IsDynamicModeSelected throws here, and the empty catch below
                            // swallows that exception.
                            IsDynamicModeSelected(((int)mode) >= (int)Enm_ExpMode.Enm_ExpMode_SeqScan);
                        }
                        catch (Exception)
                        {
                        }
                    }
                    
                }
                else
                {
                    curMode.Activity = "";
                }
            }
        }

        /// <summary>
        /// Stops and drops the pending timed message box, if there is one.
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
        /// Adds one row to xListView per FileItem Index node in the XML from a
        /// GET_CORRECTION_FILE_LIST event; it appends, so callers clear the list before the gain
        /// query and the defect rows later follow the gain rows.
        /// </summary>
        public void ParseTemplateList(string xmlInfo)
        {
            if (null == xmlInfo)
            {
                return;
            }
            XmlParser reader = new XmlParser();
            reader.LoadXml(xmlInfo);
            var indexlist = reader.GetNodes("HWCalibrationFileList/FileItem/Index");
            // No Index nodes means no files; the warning goes to the file message and nothing is
            // added.
            if (null == indexlist || indexlist.Count == 0)
            {
                FileMessageColor = WarningColor;
                _txtFileMessage.Text = "ParseTemplateList: HWFile list is null";     
                return;
            }
            // Type is read once from the first FileItem and applies to every row in this reply.
            string strType = reader.GetSingleNoteValue("HWCalibrationFileList/FileItem/Type");
            var pgalist = reader.GetNodes("HWCalibrationFileList/FileItem/PGA");
            var binninglist = reader.GetNodes("HWCalibrationFileList/FileItem/Binning");
            var zoomlist = reader.GetNodes("HWCalibrationFileList/FileItem/Zoom");
            var activitylist = reader.GetNodes("HWCalibrationFileList/FileItem/Activity");
            var validitylist = reader.GetNodes("HWCalibrationFileList/FileItem/Validity");
            var apiTypelist = reader.GetNodes("HWCalibrationFileList/FileItem/DespInfo");

            string typestring = "Defect";
            // Convert.ToInt32 gives 0 for a null string and throws FormatException for non-numeric
            // text; any type other than gain is labelled "Defect".
            Enm_FileTypes enmType = (Enm_FileTypes)Convert.ToInt32(strType);
            if(enmType == Enm_FileTypes.Enm_File_Gain)
            {
                typestring = "Gain";
            }


            // The node lists are parallel: row i takes the i-th node of each list, and fields
            // whose list is shorter stay unset.
            for (int i = 0; i < indexlist.Count; i++)
            {
                FPDCorrFileList corrfilelist = new FPDCorrFileList();
                corrfilelist.Type = typestring;
                if (i < indexlist.Count)
                {
                    corrfilelist.Index = indexlist[i];
                }
                if (i < pgalist.Count)
                {
                    corrfilelist.PGA = pgalist[i];
                }
                if (i < binninglist.Count)
                {
                    corrfilelist.Binning = binninglist[i];
                }
                if (i < zoomlist.Count)
                {
                    corrfilelist.Zoom = zoomlist[i];
                }
                if (i < activitylist.Count)
                {
                    corrfilelist.Activity = activitylist[i];
                }
                if (i < validitylist.Count)
                {
                    corrfilelist.Validity = validitylist[i];
                }
                if (i < apiTypelist.Count)
                {
                    corrfilelist.DespInfo = apiTypelist[i];
                }

                xListView.Items.Add(corrfilelist);

            }
        }

        /// <summary>
        /// Check HW template valid or not
        /// </summary>
        private void CheckHWTemplateStatus()
        {

        }

        /// <summary>
        /// query the status of FPD template file
        /// </summary>
        /// <param name="FileType"></param>
        private void UpdateFPDCorrFileStatus(Enm_FileTypes FileType)
        {
            //Query the success status after the event's reception
            SdkInvokeProxy.Invoke((int)EM_DETECTOR_FUNC.DETECTOR_FUNC_GET_CORRECTION_FILELIST, (int)FileType);
        }

        /// <summary>
        /// Runs on the UI thread for each SDK event. Status events carry the finished function in
        /// nParam1 and an error code in nParam2; each branch updates messages, unlocks the view and
        /// moves the download or query chains forward.
        /// </summary>
        public void ProcessEvent(Detector sender, int nEventID, int nEventLevel, string strMsg, int nParam1, int nParam2, int nPtrParamLen, object pParam)
        {
            switch (nEventID)
            {
                // Expiry notice: nParam1 is the file type and nParam2 the minutes left, so (2, 0)
                // shows "Gain has expired!" and (2, 30) shows "Gain will expire in 30 minute".
                case DetectorEvent.INVOKE_EVENT_NOTIEY_CORRECTION_EXPIRED:
                    {
                        UpdateTemplateFileValidityState();
                        if(ShowToolTip != null)
                        {
                            if (0 == nParam2)
                            {
                                ShowToolTip(sender.Prop_Attr_UROM_SerialNo + ": " + fileTypeName[nParam1] + " has expired!");
                            }
                            else
                            {
                                ShowToolTip(sender.Prop_Attr_UROM_SerialNo + ": " + fileTypeName[nParam1] + " will expire in " +nParam2 + " minute");
                            }
                        }
                        break;
                    }
                // Success of an earlier request; nParam1 names which one.
                case DetectorEvent.INVOKE_EVENT_STATUS_SUCCEED:
                    {
                        switch (nParam1)
                        {
                            // The requested mode is now the detector's subset: unlock, apply it,
                            // and publish the new subset to other services.
                            case (int)EM_DETECTOR_FUNC.DETECTOR_FUNC_SET_SUBSET:
                                {
                                    EnableView(true);
                                    UpdateApplicationModeEx();
                                    CheckHWTemplateStatus();

                                    // update subset info for other service using
                                    UpdateActiveSubset();

                                    break;
                                }
                            case (int)EnumCb.CB_SETAPPMODE:
                                {
                                    EnableView(true);
                                    UpdateApplicationModeEx();
                                    break;
                                }
                            // Writing user ROM needs no page update; the task label is still reset
                            // below.
                            case (int)EnumCb.CB_WRITEUSERROM:
                                {
                                    break;
                                }
                            // Download chain: with _loadFileStatus at 1 the second queued template
                            // is still to be sent; otherwise the last one has finished.
                            case (int)EM_DETECTOR_FUNC.DETECTOR_FUNC_DOWNLOAD_TEMPLATES:
                                {

                                    if (1 == _loadFileStatus)
                                    {
                                        _loadFileStatus = 0;
                                        // Element 1 is the defect template queued after the gain;
                                        // it reuses the index and description chosen for the first
                                        // file.
                                        Enm_FileTypes fileType = _downloadList[1].fileType;
                                        string fullPath = _downloadList[1].fullPath;


                                        int nReturn =  SdkInvokeProxy.Invoke((int)EM_DETECTOR_FUNC.DETECTOR_FUNC_DOWNLOAD_TEMPLATES, (int)fileType, _nIndex, fullPath, _strDesc);
                                        // Returns other than 0 and 1 are treated as immediate
                                        // failure: the progress window closes and the chain stops.
                                        if ((1 != nReturn) && (0 != nReturn))
                                        {
                                            if (null != _downloadWnd)
                                            {
                                                _downloadWnd.OnClose();
                                            }

                                            ModeMessageColor = WarningColor;
                                            _txtModeMessage.Text = "Download defect failed!";
                                            return;
                                        }
                                        else
                                        {
                                            ModeMessageColor = NormalColor;
                                            _txtModeMessage.Text = "Downloading defect ...";
                                        }
                                    }
                                    else
                                    {
                                        // All queued files are on the detector: close progress,
                                        // then reload the file list from scratch, starting with
                                        // the gain query.
                                        if (null != _downloadWnd)
                                        {
                                            _downloadWnd.OnClose();
                                        }
                                        ModeMessageColor = NormalColor;
                                        _txtModeMessage.Text = "Download succeed!";

                                        _autoUpdateStatus = (int)DetAutoUpdateStatus.UpdateAll;
                                        xListView.Items.Clear();

                                        // update status
                                        UpdateFPDCorrFileStatus(Enm_FileTypes.Enm_File_Gain);
                                        ModeMessageColor = NormalColor;
                                        _txtModeMessage.Text = "Updating FPD file ...";
                                    }
                                    break;
                                }
                            case (int)EM_DETECTOR_FUNC.DETECTOR_FUNC_UPLOAD_CORRECTION_FILE:
                                {
                                    FileMessageColor = NormalColor;
                                    _txtFileMessage.Text = "Upload FPD file succeed!";
                                    break;
                                }
                            // Each successful list query decrements the countdown: one step from
                            // UpdateAll must reach Gain to trigger the defect query, and one more
                            // must reach Idle to unlock, so these enum values have to be
                            // consecutive and descending.
                            case (int)EM_DETECTOR_FUNC.DETECTOR_FUNC_GET_CORRECTION_FILELIST:
                                {
                                    _autoUpdateStatus--;
                                    if (_autoUpdateStatus == (int)DetAutoUpdateStatus.Gain)
                                    {
                                        UpdateFPDCorrFileStatus(Enm_FileTypes.Enm_File_Defect);
                                    }
                                    else if (_autoUpdateStatus == (int)DetAutoUpdateStatus.Idle)
                                    {
                                        // unlock
                                        EnableView(true);
                                        _autoUpdateStatus = (int)DetAutoUpdateStatus.UpdateAll;

                                        FileMessageColor = NormalColor;
                                        _txtFileMessage.Text = "Update FPD file succeed!";
                                    }

                                    break;
                                }
                            // After an activation the file list is reloaded from the gain query
                            // onward so the Activity column shows the change.
                            case (int)EM_DETECTOR_FUNC.DETECTOR_FUNC_ACTIVITE_CORRECTION_FILE:
                                {
                                    _autoUpdateStatus = (int)DetAutoUpdateStatus.UpdateAll;
                                    xListView.Items.Clear();
                                    UpdateFPDCorrFileStatus(Enm_FileTypes.Enm_File_Gain);
                                    break;
                                }
                            // Mode parameters were changed on the detector: the selected mode is
                            // rewritten from detector values and saved to the ini before the view
                            // is unlocked.
                            case (int)EnumCb.CB_SETFOCALSPOT:
                            case (int)EnumCb.CB_SEQMODESETPARAM:
                                {
                                    UpdateApplicationModeAfterChanageCurAppMode();
                                    EnableView(true);
                                    ModeMessageColor = NormalColor;
                                    _txtModeMessage.Text = "Edit CurMode Params succeed!";
                                    // Modal notice; the handler does not continue until the user
                                    // closes it.
                                    MessageBox.Show("The params of current mode had been changed, Please update template files!",
                                        "Information", MessageBoxButton.OK, MessageBoxImage.Information);
                                    break;
                                }
                            default:
                                {
                                    EnableView(true);
                                }
                                break;
                        }
                        // After any success the detector's task label is reset.
                        Instance.TASK = "No Task";
                        break;
                    }
                // Failure of an earlier request; nParam2 holds the error code that ErrorHelper
                // turns into text.
                case DetectorEvent.INVOKE_EVENT_STATUS_FAILED:
                    {
                        switch (nParam1)
                        {
                            // A failed disconnect changes nothing on the page apart from the task
                            // label reset below.
                            case (int)EnumCb.CB_DISCONNECT:
                                {
                                    break;
                                }
                            case (int)EM_DETECTOR_FUNC.DETECTOR_FUNC_SET_SUBSET:
                                {
                                    // unlock
                                    CloseMessageBox();
                                    EnableView(true);
                                    // The switch did not happen, so the selection goes back to the
                                    // mode that is still current.
                                    SwitchApplicationMode(_mCurMode);
                                    break;
                                }
                            case (int)EnumCb.CB_SETAPPMODE:
                            case (int)EnumCb.CB_WRITEUSERROM:
                                {
                                    CloseMessageBox();
                                    EnableView(true);
                                    SwitchApplicationMode(_mCurMode);
                                    break;
                                }
                            case (int)EM_DETECTOR_FUNC.DETECTOR_FUNC_DOWNLOAD_TEMPLATES:
                                {
                                    if (null != _downloadWnd)
                                    {
                                        _downloadWnd.OnClose();
                                    }

                                    // Both counters are reset so that the next download or list
                                    // query starts from a clean state.
                                    _loadFileStatus = 0;
                                    _autoUpdateStatus = (int)DetAutoUpdateStatus.UpdateAll;
                                    ModeMessageColor = WarningColor;
                                    _txtModeMessage.Text = "Download failed! Err = " + ErrorHelper.GetErrorDesp(nParam2);
                                    break;
                                }
                            case (int)EM_DETECTOR_FUNC.DETECTOR_FUNC_UPLOAD_CORRECTION_FILE:
                                {
                                    FileMessageColor = WarningColor;
                                    _txtFileMessage.Text = "Upload failed! Err = " + ErrorHelper.GetErrorDesp(nParam2);
                                    break;
                                }
                            case (int)EM_DETECTOR_FUNC.DETECTOR_FUNC_GET_CORRECTION_FILELIST:
                                {
                                    // unlock
                                    EnableView(true);

                                    FileMessageColor = WarningColor;
                                    _txtFileMessage.Text = "Query Template FileList failed! Err = " + ErrorHelper.GetErrorDesp(nParam2);

                                    break;
                                }
                            case (int)EM_DETECTOR_FUNC.DETECTOR_FUNC_ACTIVITE_CORRECTION_FILE:
                                {
                                    // unlock
                                    EnableView(true);

                                    FileMessageColor = WarningColor;
                                    _txtFileMessage.Text = "Select failed! Err = " + ErrorHelper.GetErrorDesp(nParam2);

                                    break;
                                }

                            case (int)EnumCb.CB_SEQMODESETPARAM:
                            case (int)EnumCb.CB_SETFOCALSPOT:
                                {
                                    // unlock
                                    EnableView(true);

                                    ModeMessageColor = WarningColor;
                                    _txtModeMessage.Text = "Edit FPS failed! Err = " + ErrorHelper.GetErrorDesp(nParam2);
                                    break;
                                }
                            default:
                                {
                                    EnableView(true);
                                }
                                break;
                        }
                        Instance.TASK = "No Task";
                        break;
                    }
                // pParam already holds the string made in OnSdkCallback.
                case DetectorEvent.INVOKE_EVENT_GET_CORRECTION_FILE_LIST:
                    {
                        ParseTemplateList(pParam as string);
                        break;
                    }
                // A cancelled request, such as one aborted through btnCancelTask, only unlocks the
                // view.
                case DetectorEvent.INVOKE_EVENT_STATUS_CANCELED:
                    {
                        EnableView(true);
                        break;
                    }

            }
        }

        /// <summary>
        /// SDK callback, called outside the UI thread; it turns the native payload into a managed
        /// value and queues ProcessEvent on the dispatcher without waiting for it.
        /// </summary>
        public void OnSdkCallback(Detector sender, int nEventID, int nEventLevel, string strMsg, int nParam1, int nParam2,
            int nPtrParamLen, IntPtr pParam)
        {
            object eventParam = null;

            switch (nEventID)
            {
                // Only the file list event carries a string; it is read from the native pointer
                // here because ProcessEvent runs later and gets only an object parameter. Other
                // events pass null.
                case DetectorEvent.INVOKE_EVENT_GET_CORRECTION_FILE_LIST:
                    {
                        string info = Marshal.PtrToStringAuto(pParam);
                        eventParam = info;
                    }
                    break;
                default:
                    break;
            }
            // BeginInvoke queues the call, so events are handled in order on the UI thread after
            // this callback returns.
            Dispatcher.BeginInvoke(SdkEventHandler, sender, nEventID, nEventLevel, strMsg,
                nParam1, nParam2, nPtrParamLen, eventParam);
        }

        /// <summary>
        /// Detaches the detector callback; Clear does not do this.
        /// </summary>
        public void RemoveCallbackHandler()
        {
            Instance.UnSubscribeCBEvent(OnSdkCallback);
        }
        /// <summary>
        /// Asks the detector to switch to the selected mode's subset; the selection becomes current
        /// only when the SET_SUBSET success event calls UpdateApplicationModeEx.
        /// </summary>
        private void btnModeActive_Click(object sender, RoutedEventArgs e)
        {
            if (_ModeList.SelectedIndex < 0)
            {
                return;
            }

            _mActiveMode = _ModeList.SelectedItem as ApplicationMode;

            SdkInvokeProxy.Invoke((int)EM_DETECTOR_FUNC.DETECTOR_FUNC_SET_SUBSET, _mActiveMode.Subset);
        }

        /// <summary>
        /// Queues the selected mode's gain and defect templates found on disk, lets the user pick
        /// the detector index and description, sends the first file and shows a modal progress
        /// window; the second file is sent from ProcessEvent.
        /// </summary>
        private void btnModeDownloadToFPD_Click(object sender, RoutedEventArgs e)
        {
            _loadFileStatus = 0;

            ModeMessageColor = NormalColor;
            _txtModeMessage.Text = "";

            if (_ModeList.SelectedIndex < 0)
            {
                ModeMessageColor = WarningColor;
                _txtModeMessage.Text = "Please select a item!";
                return;
            }

            _downloadList.Clear();
            var mode = _ModeList.SelectedItem as ApplicationMode;
            // The folder name is the subset name up to its first '-', so "Mode1-High" uses folder
            // "Mode1".
            string[] subset = mode.SubsetName.Split('-');
            string prefix = subset[0];

            // The gain is skipped when factory files are chosen or when the detector reports it
            // absent for this mode.
            if ((false == xEnableFactoryFile.IsChecked) && (mode.GainValidity != "absent"))
            {
                var name = GetGainName(Instance);
                // Plain concatenation, so Prop_Attr_WorkDir has to end with a separator; with
                // "D:\work\" this gives "D:\work\Correct\Mode1\gain_3072x3072.gn".
                var gainpath = Instance.Prop_Attr_WorkDir + TemplatePath + "\\" + prefix + "\\" + name;

                if (!string.IsNullOrEmpty(name) && File.Exists(gainpath))
                {
                    FileInfo fileInfo = new FileInfo(gainpath);
                    //download gain

                    DownloadInfo info = new DownloadInfo();
                    info.index = mode.Index;
                    info.modeName = mode.SubsetName;
                    info.fileType = Enm_FileTypes.Enm_File_Gain;
                    info.fullPath = gainpath;

                    BaseFileParser parser = new BaseFileParser();
                    // The header's creation time labels the file on the detector; if the file
                    // cannot be parsed, its last write time is used instead.
                    if (parser.Load(gainpath))
                    {
                        FpdFileHeader header = parser.Header;

                        info.desc = header.szCreationTime;
                    }
                    else
                    {
                        info.desc = fileInfo.LastWriteTime.ToString("yyyy-MM-dd HH:mm:ss.fff");
                    }
                    info.FixedIndex = false;
                    info.indexCount = 12;
                    _downloadList.Add(info);

                    _loadFileStatus++;
                }
                else
                {
                    Log.Instance().Write("Gain template is not exist:{0}", gainpath);
                }
            }

            if (mode.DefectValidity != "absent")
            {
                var name = GetDefectName(Instance);
                var defectpath = Instance.Prop_Attr_WorkDir +TemplatePath + "\\" + prefix + "\\" + name;

                
                if (!string.IsNullOrEmpty(name) && File.Exists(defectpath))
                {
                    FileInfo fileInfo = new FileInfo(defectpath);

                    DownloadInfo info = new DownloadInfo();
                    info.modeName = mode.SubsetName;
                    info.fullPath = defectpath;

                    // Factory defect files go to a fixed slot: the 1-based position of the current
                    // binning among the product's binning table keys, and 1 if the lookup fails
                    // for any reason.
                    if (xEnableFactoryFile.IsChecked == true)
                    {
                        Func<int> CalcIndex = () =>
                        {
                            try
                            {
                                Enm_ProdType prtype = BinningZoomInfo.GetProductNo((Enm_ProdType)Instance.Prop_Attr_UROM_ProductNo); 
                                var keyslist = BinningZoomInfo.biningzoomTable[prtype].Keys.ToList();
                                return keyslist.IndexOf((Enm_Binning)Instance.Prop_Attr_UROM_BinningMode) + 1;
                            }
                            catch
                            {
                                return 1;
                            }
                        };
                        info.index = CalcIndex();
                        info.fileType = Enm_FileTypes.FILECORRECTEXDEFECT_FACTORY;
                        info.FixedIndex = true;
                    }
                    else
                    {
                        info.index = mode.Index;
                        info.fileType = Enm_FileTypes.Enm_File_Defect;
                        info.FixedIndex = false;
                    }

                    BaseFileParser parser = new BaseFileParser();
                    if (parser.Load(defectpath))
                    {
                        FpdFileHeader header = parser.Header;

                        info.desc = header.szCreationTime;
                    }
                    else
                    {
                        info.desc = fileInfo.LastWriteTime.ToString("yyyy-MM-dd HH:mm:ss.fff");
                    }


                    info.indexCount = 12;


                    _downloadList.Add(info);

                    _loadFileStatus++;
                }
                else
                {
                    Log.Instance().Write("Defect template is not exist:{0}", defectpath);
                }
            }

            // Nothing was queued, because both templates were skipped or missing on disk.
            if (_loadFileStatus == 0)
            {
                ModeMessageColor = WarningColor;
                _txtModeMessage.Text = "Template file does not exist!";
                return;
            }

            DownloadToFpdWnd downloadToFpdWnd = new DownloadToFpdWnd(_downloadList);

            // Confirming sends element 0 and decrements the count; when a second file is queued
            // the count stays at 1 so that the success event sends it.
            if (true == downloadToFpdWnd.ShowDialog())
            {
                _loadFileStatus--;
                _nIndex = downloadToFpdWnd.nIndex;
                _strDesc = downloadToFpdWnd.strDesc;

                int fileType = (int)_downloadList[0].fileType;
                string fullpath = _downloadList[0].fullPath;

                int nReturn = SdkInvokeProxy.Invoke((int)EM_DETECTOR_FUNC.DETECTOR_FUNC_DOWNLOAD_TEMPLATES, fileType, _nIndex, fullpath, _strDesc);
                // Immediate failure leaves no progress window; the message text is left as it is.
                if ((1 != nReturn) && (0 != nReturn))
                {
                    return;
                }

                if (fileType == (int)Enm_FileTypes.Enm_File_Gain)
                {
                    ModeMessageColor = NormalColor;
                    _txtModeMessage.Text = "Downloading gain ...";
                }
                else if (fileType == (int)Enm_FileTypes.Enm_File_Defect)
                {
                    ModeMessageColor = NormalColor;
                    _txtModeMessage.Text = "Downloading defect ...";
                }

                // ShowDialog blocks here, but the dispatcher keeps running queued events, so
                // ProcessEvent can close this window when the download ends.
                _downloadWnd = new DownloadCorrProgressWnd(Instance, "Download File Progress");

                _downloadWnd.ShowDialog();

                // Called once the progress window has closed.
                Instance.AttrChangingMonitor.AddRef((int)Enum_3rdDev_CorType.ENM_3RDDEV_COR_FPDDB);
            }
        }

        /// <summary>
        /// start to active the selected Template file
        /// wait the SDK callback
        /// update view after the event recepted
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnFileActive_Click(object sender, RoutedEventArgs e)
        {
            // Activates the selected detector-side file: its Type picks gain or defect, its Index
            // picks the slot, and the view stays locked until the activation event unlocks it or
            // reloads the list.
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


            FPDCorrFileList correctList = xListView.SelectedItem as FPDCorrFileList;

            int type;
            if (correctList.Type == "Gain")
            {
                type = (int)Enm_FileTypes.Enm_File_Gain;
            }
            else
            {
                type = (int)Enm_FileTypes.Enm_File_Defect;
            }

            EnableView(false);
            SdkInvokeProxy.Invoke((int)EM_DETECTOR_FUNC.DETECTOR_FUNC_ACTIVITE_CORRECTION_FILE, type, Convert.ToInt32(correctList.Index));
        }

        /// <summary>
        /// upload the selected template file to the work folder
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnFileUploadWorkdir_Click(object sender, RoutedEventArgs e)
        {
            // Reads a detector template into the selected mode's folder; the target name comes
            // from the ini [UploadFileName] section, from the ROI naming rules, or from the
            // BinningX_Gain fallback.
            try
            {
                if (_ModeList.SelectedIndex < 0)
                {
                    FileMessageColor = WarningColor;
                    _txtFileMessage.Text = "Please select a item in the Application Mode Setting!";
                    return;
                }

                if (xListView.SelectedIndex < 0)
                {
                    FileMessageColor = WarningColor;
                    _txtFileMessage.Text = "Please select a item in the Fpd Template File!";
                    return;
                }
            
                FileMessageColor = NormalColor;
                _txtFileMessage.Text = "";

                ApplicationMode curSubset = _ModeList.SelectedItem as ApplicationMode;

                FPDCorrFileList correctList = xListView.SelectedItem as FPDCorrFileList;
                // The first list check requires a selected mode; the second requires a selected
                // detector file.
                _uploadInfo.uploadInfo = "index " + correctList.Index + ":" + correctList.Type;
                _uploadInfo.modeName = curSubset.SubsetName;

                // This local hides the _nIndex field, so the download index is left unchanged;
                // int.Parse throws for a non-numeric Index, which the catch below reports.
                int _nIndex = int.Parse(correctList.Index);

                // The ini key is made from the row's values, for example "Binning2Zoom1_Gain", or
                // "Binning2_Gain" when modes have no zoom.
                string strMode = "";
                Enm_ProdType prodType = (Enm_ProdType)Instance.Prop_Attr_UROM_ProductNo;
                if (prodType == Enm_ProdType.Enm_ProdType_BT_CT_BonePlus)
                {
                    strMode = string.Format("BinningN_{0}", correctList.Type);
                }
                else if (_mCurMode.NoZoom)
                {
                    strMode = string.Format("Binning{0}_{1}", correctList.Binning, correctList.Type);
                }
                else
                {
                    strMode = string.Format("Binning{0}Zoom{1}_{2}", correctList.Binning, correctList.Zoom, correctList.Type);
                }

                string strSubset = curSubset.SubsetName.Split('-')[0];


                string iniName = Instance.Prop_Attr_WorkDir + @"\" + "iDetectorConfig.ini";
                string strUploadName = IniParser.GetPrivateProfileString("UploadFileName",
                        strMode, "", iniName);

                Enm_ProdType prodId = (Enm_ProdType)Instance.Prop_Attr_UROM_ProductNo;

                // For this product the ini name is a pattern: BinningN, Width and Height are
                // replaced. With an ROI spanning columns 0..1023 the width is 1024, and binning 1
                // divides it by 2, giving 512.
                if (prodId == Enm_ProdType.Enm_ProdType_BT_CT_BonePlus)
                {
                    int fullwidth = Instance.Prop_Attr_Prod_FullWidth;
                    int fullheight = Instance.Prop_Attr_Prod_FullHeight;

                    int _BinningMode = Convert.ToInt32(correctList.Binning);

                    if ((Instance.Prop_Attr_UROM_ROIColEndPos != 0) &&
                        (Instance.Prop_Attr_UROM_ROIRowEndPos != 0))
                    {
                        fullwidth = Instance.Prop_Attr_UROM_ROIColEndPos - Instance.Prop_Attr_UROM_ROIColStartPos + 1;
                        fullheight = Instance.Prop_Attr_UROM_ROIRowEndPos - Instance.Prop_Attr_UROM_ROIRowStartPos + 1;
                    }

                    strUploadName = strUploadName.Replace("BinningN", string.Format("Binning{0}", correctList.Binning)).
                        Replace("Width", string.Format("{0}", fullwidth/(_BinningMode + 1))).
                        Replace("Height", string.Format("{0}", fullheight/(_BinningMode + 1)));
                }
                else if (IsRoiMode(Instance))
                {
                    if ("Gain" == correctList.Type)
                    {
                        strUploadName = GetGainName(Instance);
                    }
                    else if ("Defect" == correctList.Type)
                    {
                        strUploadName = GetDefectName(Instance);
                    }
                }

                // An empty name after all rules falls back to the BinningX_Gain entry, whatever
                // the file type.
                if (string.IsNullOrEmpty(strUploadName))
                {
                    strUploadName = IniParser.GetPrivateProfileString("UploadFileName", "BinningX_Gain", "", iniName);
                }

                string strPath = Path.Combine(Instance.Prop_Attr_WorkDir, TemplatePath, strSubset, strUploadName);

                // The confirmation window warns when the target file already exists and will be
                // overwritten.
                if (File.Exists(strPath))
                {
                    _uploadInfo.noticeInfo = "Overwrite exits file!";
                }
                else
                {
                    _uploadInfo.noticeInfo = "";
                }

                int fileType;
                if (correctList.Type == "Gain")
                {
                    fileType = (int)Enm_FileTypes.Enm_File_Gain;
                }
                else
                {
                    fileType = (int)Enm_FileTypes.Enm_File_Defect;
                }

                UploadToWorkdirWnd uploadToWorkdirWnd = new UploadToWorkdirWnd(_uploadInfo);

                if (true == uploadToWorkdirWnd.ShowDialog())
                {
                    SdkInvokeProxy.Invoke((int)EM_DETECTOR_FUNC.DETECTOR_FUNC_UPLOAD_CORRECTION_FILE, fileType, _nIndex, strPath);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(string.Format("Upload tempalte failed,err:{0}",ex.Message));
                Log.Instance().Write("Upload tempalte failed,err:{0}", ex.Message);
            }
        }

        /// <summary>
        /// Asks the detector to refresh its hardware offset. A return of 1 means the task is
        /// running: every button is locked except Cancel, and a later status event unlocks the
        /// view.
        /// </summary>
        private void btnFileUpdateHWPreOffset_Click(object sender, RoutedEventArgs e)
        {
            FileMessageColor = NormalColor;
            _txtFileMessage.Text = "";

            int nReturn = SdkInvokeProxy.Invoke((int)EM_DETECTOR_FUNC.DETECTOR_FUNC_UPDATE_OFFSET);
            if (1 == nReturn)
            {
                EnableAllButton(false);
                btnCancelTask.IsEnabled = true;
            }
        }

        /// <summary>
        /// Same flow as the offset update, but it refreshes the frequency coefficients.
        /// </summary>
        private void btnFileUpdateHWFreqCoeff_Click(object sender, RoutedEventArgs e)
        {
            FileMessageColor = NormalColor;
            _txtFileMessage.Text = "";

            int nReturn = SdkInvokeProxy.Invoke((int)EM_DETECTOR_FUNC.DETECTOR_FUNC_UPDATE_FREQCOEFF);
            if (1 == nReturn)
            {
                EnableAllButton(false);
                btnCancelTask.IsEnabled = true;
            }
        }

        /// <summary>
        /// Starts panel recovery and locks the whole view when the request returns 1.
        /// </summary>
        private void OnRecoverPanel(object sender, RoutedEventArgs e)
        {
            int nReturn = SdkInvokeProxy.Invoke((int)EM_DETECTOR_FUNC.DETECTOR_FUNC_EXPODYNAMIC_RECOVERY);
            if (1 == nReturn)
            {
                EnableView(false);
            }
        }

        /// <summary>
        /// for name selection
        /// </summary>

        private static bool IsRoiMode(Detector instance)
        {
            // ROI is active when both end positions are non-zero; a start position alone is not
            // checked.
            return 0 != instance.Prop_Attr_UROM_ROIColEndPos &&
                0 != instance.Prop_Attr_UROM_ROIRowEndPos;
        }

        /// <summary>
        /// Full width divided by the width divisor; for the two small-animal products the FROM
        /// binning value is also subtracted from it.
        /// </summary>
        private static int GetBinningWidth(Detector instance)
        {
            int nSubWidth = 0;
            Enm_ProdType eAMType = (Enm_ProdType)instance.Prop_Attr_UROM_ProductNo;
            if (eAMType == Enm_ProdType.Enm_ProdType_SmallAnimalCT_Molecular || eAMType == Enm_ProdType.Enm_ProdType_SmallAnimalGIlandSPECT)
            {
                nSubWidth = instance.Prop_Attr_FROM_BinningMode;
            }
            return instance.Prop_Attr_Prod_FullWidth / (GetBinningWidthCoeff(instance) + 1) - nSubWidth;
        }
        /// <summary>
        /// Full height divided by the height divisor from GetBinningHeightCoeff.
        /// </summary>
        private static int GetBinningHeight(Detector instance)
        {
            return instance.Prop_Attr_Prod_FullHeight / (GetBinningHeightCoeff(instance) + 1);
        }

        /// <summary>
        /// Binning_1 gives width divisor 1 (coefficient 0); other binning values are used as they
        /// are, so value n gives divisor n+1.
        /// </summary>
        private static int GetBinningWidthCoeff(Detector instance)
        {
            int nBinningMode = instance.Prop_Attr_UROM_BinningMode;
            if (nBinningMode == (int)Enm_Binning.Enm_Binning_1)
            {
                nBinningMode = 0;
            }
            return nBinningMode;
        }
        /// <summary>
        /// Unlike the width, Binning_1 here gives divisor 2 (coefficient 1), so a 3072x3072 panel
        /// at Binning_1 has a nominal size of 3072x1536.
        /// </summary>
        private static int GetBinningHeightCoeff(Detector instance)
        {
            int nBinningMode = instance.Prop_Attr_UROM_BinningMode;
            if (nBinningMode == (int)Enm_Binning.Enm_Binning_1)
            {
                nBinningMode = 1;
            }
            return nBinningMode;
        }

        /// <summary>
        /// Calculate gain file name from prod params
        /// </summary>
        public static string GetGainName(Detector instance)
        {
            // Dual-energy products use a fixed name. With ROI active and an image size different
            // from the nominal binned size, the ROI offset is encoded: ROI start (512, 256) at
            // Binning_1 gives L512T128, and a 1024x512 image gives "gain_L512T128_1024x512.gn".
            // Otherwise the name is "gain_WxH.gn".
            int width;
            int height;
            if (!GetWidthAndHeight(instance, out width, out height))
            {
                return null;
            }
            else if (instance.Prop_Attr_UROM_ProductNo == (int)Enm_ProdType.Enm_ProdType_Dual)
            {
                return "gain.gn";
            }

            if (IsRoiMode(instance))
            {
                // non-standard naming
                bool bRoiResolution = (width != GetBinningWidth(instance)) ||
                    (height != GetBinningHeight(instance));
                if (bRoiResolution)
                {
                    // Offsets are divided by the same divisors as the nominal size, so they are in
                    // binned pixels.
                    int left = instance.Prop_Attr_UROM_ROIColStartPos / (GetBinningWidthCoeff(instance) + 1);
                    int top = instance.Prop_Attr_UROM_ROIRowStartPos / (GetBinningHeightCoeff(instance) + 1);

                    return string.Format("gain_L{0}T{1}_{2}x{3}.gn", left, top, width, height);
                }
            }

            return string.Format("gain_{0}x{1}.gn", width, height);
        }

        public static string GetDefectName(Detector instance)
        {
            // Same rules as GetGainName, with the defect prefix and .dft extension, and
            // "defect.fct" for dual-energy products.
            int width;
            int height;
            if (!GetWidthAndHeight(instance, out width, out height))
            {
                return null;
            }

            if (instance.Prop_Attr_UROM_ProductNo == (int)Enm_ProdType.Enm_ProdType_Dual)
            {
                return "defect.fct";
            }
            if (IsRoiMode(instance))
            {
                // non-standard naming
                bool bRoiResolution = (width != GetBinningWidth(instance)) ||
                    (height != GetBinningHeight(instance));
                if (bRoiResolution)
                {
                    int left = instance.Prop_Attr_UROM_ROIColStartPos / (GetBinningWidthCoeff(instance) + 1);
                    int top = instance.Prop_Attr_UROM_ROIRowStartPos / (GetBinningHeightCoeff(instance) + 1);

                    return string.Format("defect_L{0}T{1}_{2}x{3}.dft", left, top, width, height);
                }
            }

            return string.Format("defect_{0}x{1}.dft", width, height);
        }

        /// <summary>
        /// Lag template name from the current image size, for example "lag_1024x1024_matrix.lag".
        /// </summary>
        private string GetLagName(Detector instance)
        {
            int width;
            int height;
            if (!GetWidthAndHeight(instance, out width, out height))
            {
                return null;
            }

            return string.Format("lag_{0}x{1}_matrix.lag", width, height);
        }
        /// <summary>
        /// Rounds the height up to a multiple of the comb factor, and odd factors are doubled
        /// first: height 1000 with type 3 uses 6 and gives ceil(1000/6)*2 = 334, while type 4 gives
        /// 250. A type of 0 throws DivideByZeroException.
        /// </summary>
        private static int getCombWisHeight(int nFullHeight, int combwisetype)
        {
               int nMulity = combwisetype % 2 != 0 ? combwisetype*2 : combwisetype;
               return (nFullHeight+nMulity - 1)/nMulity * (nMulity/combwisetype);
        }
        /// <summary>
        /// Calculate width and height of the template file
        /// </summary>
        /// <param name="instance"></param>
        /// <returns></returns>
        public static bool GetWidthAndHeight(Detector instance, out int width, out int height)
        {
            // Template size is the detector's current image size, which already includes binning
            // and ROI; the method returns true in every case.
            width = instance.Prop_Attr_Width;
            height = instance.Prop_Attr_Height;

            return true;
        }

        /// <summary>
        /// Reloads modes from the ini with false, so a matching mode also gets its subset sent to
        /// the detector again.
        /// </summary>
        private void btnReadSettingStatusDyna_Click(object sender, RoutedEventArgs e)
        {
            InitApplicationModeStatusDelegate(false);
        }

        /// <summary>
        /// Locks the view and starts the gain-then-defect file list query; the last query success
        /// or any query failure unlocks it.
        /// </summary>
        private void btnReadTempFileStatusDyna_Click(object sender, RoutedEventArgs e)
        {
            EnableView(false);

            _autoUpdateStatus = (int)DetAutoUpdateStatus.UpdateAll;
            xListView.Items.Clear();
            UpdateFPDCorrFileStatus(Enm_FileTypes.Enm_File_Gain);
            ModeMessageColor = NormalColor;
        }

        /// <summary>
        /// Aborting the running task makes the detector report a cancelled or failed status, and
        /// those events unlock the view.
        /// </summary>
        private void btnCancelCurTask_Click(object sender, RoutedEventArgs e)
        {
            Instance.Abort();
        }

        /// <summary>
        /// _mCurMode has just been set to the activated mode by UpdateApplicationModeEx.
        /// </summary>
        private void UpdateActiveSubset()
        {
            _strActiveSubset = _mCurMode.Subset;
        }

        public string GetActiveSubset()
        {
            return _strActiveSubset;
        }

        /// <summary>
        /// Edits the current mode's PGA, binning and frame rate through EditFPSWnd; modes without
        /// Activity text are rejected, and the result arrives as a SETFOCALSPOT or SEQMODESETPARAM
        /// status event.
        /// </summary>
        private void btnEditFPS_Click(object sender, RoutedEventArgs e)
        {
            ModeMessageColor = NormalColor;
            _txtModeMessage.Text = "";

            if (_ModeList.SelectedIndex < 0)
            {
                ModeMessageColor = WarningColor;
                _txtModeMessage.Text = "Please select a item!";
                return;
            }

            ApplicationMode selectedMode = _ModeList.SelectedItem as ApplicationMode;

            // add for check current mode
            if (string.IsNullOrEmpty(selectedMode.Activity))
            {
                ModeMessageColor = WarningColor;
                _txtModeMessage.Text = "Please select the enabled mode";
                return;
            }

            EditFPSWnd wnd = new EditFPSWnd(selectedMode, Instance);
            if (true == wnd.ShowDialog())
            {
                int nEditAnalogGain = 0;
                // Linear detectors get the edited value truncated to an integer; others get the
                // frame rate turned into a microsecond interval, so 15 fps becomes 1000000/15 =
                // 66666, and 0 fps becomes 0.
                if (AttrVisibilityManager.VisibilityManager.Instance.IsAcqPageButtonVisible(Instance, "IsLinearImage"))
                {
                    nEditAnalogGain = (int)wnd.EditFreq;
                }
                else
                {
                    nEditAnalogGain = 0d == wnd.EditFreq ? 0 : (int)(1000000.0 / wnd.EditFreq);
                }

                int nReturn = 0;
                // Modes with one PGA use the focal spot call; modes with several PGAs also pass
                // the energy index.
                if (selectedMode.PGAList.Count == 1)
                {
                    nReturn = SdkInvokeProxy.Invoke((int)EnumCb.CB_SETFOCALSPOT, wnd.EditPGA, wnd.EditBinning, nEditAnalogGain);
                }
                else
                {
                    nReturn = SdkInvokeProxy.Invoke((int)EnumCb.CB_SEQMODESETPARAM, wnd.EnergyIndex, wnd.EditPGA, wnd.EditBinning, nEditAnalogGain);
                }
                
                // A return of 1 means the request is pending, so the view stays locked until its
                // event arrives.
                if (1 == nReturn)
                {
                    // lock
                    EnableView(false);
                }
            }
            else
            {
                // A cancelled dialog shows this precision notice in place of any change.
                ModeMessageColor = WarningColor;
                _txtModeMessage.Text = "Accuracy is one thousandth";
            }
        }


        /// <summary>
        /// Copies the detector's new PGA, binning and timing into the selected mode, saves it to
        /// the ini, and reloads the list with true so selection and validity refresh without
        /// sending SET_SUBSET again.
        /// </summary>
        private void UpdateApplicationModeAfterChanageCurAppMode()
        {
            ApplicationMode curSubset = _ModeList.SelectedItem as ApplicationMode;

            curSubset.PGA = Instance.ConvertPGAToString();
            curSubset.Binning = Instance.Prop_Attr_UROM_BinningMode;

            if (AttrVisibilityManager.VisibilityManager.Instance.IsAcqPageButtonVisible(Instance, "IsLinearImage"))
            {
                curSubset.IntegrateTime = Instance.Prop_Attr_UROM_IntegrateTime;
                ApplicationMode.UpdateAppMode2File_TDI(Instance.Prop_Attr_WorkDir, curSubset);
            }
            else
            {
                // Intervals up to 1,000,000 µs (1 fps or faster) round Freq to one decimal, slower
                // ones to three: 66666 gives 15.0, and 3,000,000 gives 0.333.
                int roundDigit = 3;
                if (Instance.Prop_Attr_UROM_SequenceIntervalTime_HighPrecision <= 1000000)
                {
                    roundDigit = 1;
                }
                curSubset.Freq = Instance.Prop_Attr_UROM_SequenceIntervalTime_HighPrecision == 0 ? 0 : Math.Round(1000000.0 / Instance.Prop_Attr_UROM_SequenceIntervalTime_HighPrecision, roundDigit);

                ApplicationMode.UpdateAppMode2File(Instance.Prop_Attr_WorkDir, curSubset);
            }

            InitApplicationModeStatusDelegate(true);
        }
    }
}
