/*
 * Runs the calibration page for a connected detector. It matches the detector's current
 * acquisition settings against the application modes parsed from its work directory, and switches
 * calibration subsets through SDKInvokeProxy. It also lists, downloads, uploads and selects
 * hardware correction files, and opens the template-creation dialog with a preset offset choice.
 * Setting Instance subscribes OnSdkCallback; each SDK event is queued onto the page's Dispatcher
 * and handled in ProcessEvent, which finishes or rolls back pending tasks and rebuilds file lists
 * from received XML. InitImageParam must run after Instance is set, because it builds the proxy
 * and mode list the handlers use. The product number decides which panels, tabs and offset options
 * appear.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Windows.Documents;
using System.Threading;
using System.Runtime.InteropServices;
using System.Diagnostics;

namespace iDetector
{
    /// <summary>
    /// CalibratePage.xaml 的交互逻辑
    /// </summary>
    public partial class CalibratePage : UserControl, IDetSubPage
    {
        /// <summary>
        /// Progress dialog shown while an application-mode switch is still pending; CloseMessageBox
        /// stops it and clears this reference, so at most one is tracked.
        /// </summary>
        DlgTaskTimeOut MessageBoxTimer = null;
        /// <summary>
        /// Set by ProcessEvent on every event: false only for BEGINCOMMUNITION, true for every
        /// other event ID, including ones the switch ignores.
        /// </summary>
        public bool bHandled { get; set; }
        /// <summary>
        /// The ModeList last committed as the active mode, or null when none matches. A mode switch
        /// does not update it until the switch succeeds, so a failed switch can roll the combo back
        /// to it.
        /// </summary>
        private ModeList mCurSelMode = null;
        /// <summary>
        /// Built in InitImageParam; it is null before that, so every handler that calls Invoke
        /// depends on InitImageParam having run.
        /// </summary>
        private SDKInvokeProxy SdkInvokeProxy;
        /// <summary>
        /// Status-hint callback supplied by the host; ProcessEvent skips it when it is null.
        /// </summary>
        public ToolTipMsgDel ShowToolTip;
        private Detector instance;
        /// <summary>
        /// Kept so the download completion and failure branches in ProcessEvent can close the
        /// progress window they did not open.
        /// </summary>
        private DownloadCorrProgressWnd DownloadWnd;
        /// <summary>
        /// Seconds passed to DlgTaskTimeOut before CurTaskTimeOut reports a timeout.
        /// </summary>
        private int TaskTimeoutSeconds = 10;
        /// <summary>
        /// Cleared together with IsEnabled by EnableView(false) while an asynchronous task runs;
        /// Exit returns it to decide whether the page may be left.
        /// </summary>
        private bool mbCanExit { get; set; }
        /// <summary>
        /// Guards InitUILayout so the product-specific tabs and visibility are built only once.
        /// </summary>
        private bool bInitedLayout { get; set; }
        public event SubPageMessageHandler MessageNotifyProxy;              //给上层转发消息的通道接口
        /// <summary>
        /// Raised after a mode switch has been committed, so the host can re-read detector
        /// parameters.
        /// </summary>
        public event System.Action UpdateDetPageParams;
        /// <summary>
        /// Folder name appended directly to the detector work directory to form the calibration
        /// path handed to UpdateCorrFileWnd.
        /// </summary>
        private string TemplatePath = "Correct";
        /// <summary>
        /// Indexed by the detector's validity state numbers, so those states must lie in 0 to 4;
        /// states 1 and 2 both display as "valid".
        /// </summary>
        private string[] templateStateInfo = { "absent", "valid", "valid", "invalid", "unmatched" };
        /// <summary>
        /// Indexed by nParam1 of a validity-change event; index 0 is empty, so only 1 to 4 yield a
        /// file name (Offset, Gain, MostGain, Defect).
        /// </summary>
        private string[] fileTypeName = { "", "Offset", "Gain", "MostGain", "Defect" };
        /// <summary>
        /// Delegate wrapping ProcessEvent, created on the first non-null Instance assignment and
        /// used as the Dispatcher.BeginInvoke target in OnSdkCallback.
        /// </summary>
        private event SdkCallbackEventHandler_WithImgParam SdkEventHandler;

        /// <summary>
        /// Calibration kinds passed to CanCreateTemplate; only Enm_Offset and Enm_GainDefect get
        /// extra frame-count checks there.
        /// </summary>
        private enum Enm_CalibrateType
        {
            Enm_Offset = 1,
            Enm_StaicGain = 2,
            Enm_Gain = 3,
            Enm_Defect = 4,
            Enm_GainDefect = 5,
            Enm_Lag = 6,
        }

        /// <summary>
        /// Ordered stages of template creation, from initialization through acquisition and
        /// selection to creation, abort or finish.
        /// </summary>
        private enum Enm_CreateStage
        {
            Enm_Init = 1,
            Enm_Acquire = 2,
            Enm_GotImage = 3,           //采集到了图像
            Enm_GotImageFailed = 4,     //采集到的图像无效
            Enm_Select = 5,             //对采集到的每一张图像进行判断是否加入候选
            Enm_Create = 6,            //开始创建校正模板
            Enm_AcquireFinished = 7,                //采集阶段完成
            Enm_Abort = 8,              //放弃创建模板
            Enm_Finished = 9,           //完成校正模板
        }

        /// <summary>
        /// Layout depends on the product number, so it is built later, once Instance is known.
        /// mbCanExit starts true so the page can be left before any task runs.
        /// </summary>
        public CalibratePage()
        {
            InitializeComponent();
            bInitedLayout = false;
            mbCanExit = true;
            this.IsVisibleChanged += VisibleChanged;
        }
        /// <summary>
        /// Each time the page becomes visible it re-syncs the mode combo with the detector's
        /// current settings and recomputes the preset offset radio buttons. Both calls read
        /// Instance, so it must be set before the page is shown.
        /// </summary>
        private void VisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue.Equals(true))
            {
                // The mode selector is hidden for several product groups in InitUILayout; for them
                // no mode re-sync is attempted.
                if(xApplicationMode.Visibility == Visibility.Visible && xApplicationMode.IsEnabled)
                {
                    // Queued rather than called inline, so the sync runs after the visibility
                    // change has finished processing on the UI thread.
                    this.Dispatcher.BeginInvoke(new System.Action(() =>
                    {
                        UpdateApplicationMode();
                    }));
                }
                OpenPresetOffsetHint();
            }
        }

        /// <summary>
        /// Builds the product-specific hardware file tabs and button visibility once. When Instance
        /// is null it returns without setting bInitedLayout, so a later call (ParseTemplateList
        /// calls it too) can still do the work.
        /// </summary>
        private void InitUILayout()
        {
            if (Instance == null)
            {
                return;
            }
            if (bInitedLayout)
            {
                return;
            }
            bInitedLayout = true;

            Enm_ProdType et = (Enm_ProdType)Instance.Prop_Attr_UROM_ProductNo;

            switch (et)
            {
                // These products get Gain and Defect file tabs plus the preoffset and
                // frequency-coefficient buttons; Reverse VCOM is added only for 4343ch and 2430C
                // below.
                case Enm_ProdType.Enm_Prod_5343R:
                case Enm_ProdType.Enm_Prod_1717R:
                case Enm_ProdType.Enm_Prod_2530R:
                case Enm_ProdType.Enm_Prod_4343ch:
                case Enm_ProdType.Enm_Prod_2430C:
                case Enm_ProdType.Enm_Prod_4343R:
                case Enm_ProdType.Enm_Prod_1616X:
                case Enm_ProdType.Enm_Prod_4336M:
                case Enm_ProdType.Enm_Prod_1612B_5278:
                case Enm_ProdType.Enm_Prod_17173R2A:
                case Enm_ProdType.Enm_Prod_17183R2A:
                case Enm_ProdType.Enm_Prod_4343ch_M:
                    xHWFileList.Items.Clear();
                    xHWFileList.Items.Add(new TabItem() { Header = "Gain", Content = new HWFileList(Instance.Prop_Attr_UROM_ProductNo, Enm_FileTypes.Enm_File_Gain) });
                    xHWFileList.Items.Add(new TabItem() { Header = "Defect", Content = new HWFileList(Instance.Prop_Attr_UROM_ProductNo, Enm_FileTypes.Enm_File_Defect) });

                    xUpdateHWPreoffsetBtn.Visibility = Visibility.Visible;
                    xUpdateHWFreqCoeffBtn.Visibility = Visibility.Visible;

                    if ((int)Enm_ProdType.Enm_Prod_4343ch == Instance.Prop_Attr_UROM_ProductNo ||
                        (int)Enm_ProdType.Enm_Prod_2430C == Instance.Prop_Attr_UROM_ProductNo)
                    {
                        xReverseVCOM.Visibility = Visibility.Visible;
                    }
                    break;

                // These products have no hardware file management; the panel is collapsed and only
                // Reverse VCOM is offered.
                case Enm_ProdType.Enm_Prod_1313C:
                case Enm_ProdType.Enm_Prod_1313RC:
                case Enm_ProdType.Enm_Prod_2530C:
                case Enm_ProdType.Enm_Prod_2530CH:
                case Enm_ProdType.Enm_Prod_2530RH:
                case Enm_ProdType.Enm_Prod_1717C:
                case Enm_ProdType.Enm_Prod_1717CH:
                case Enm_ProdType.Enm_Prod_1717RH:
                case Enm_ProdType.Enm_Prod_2530CH_V2:
                case Enm_ProdType.Enm_Prod_17204fw:
                case Enm_ProdType.Enm_Prod_1717H_MF_5313:
                case Enm_ProdType.Enm_Prod_1717C1:
                case Enm_ProdType.Enm_Prod_1717H:
                case Enm_ProdType.Enm_Prod_1313C1:
                case Enm_ProdType.Enm_Prod_1313R1:
                    xMgrCorrFilePanel.Visibility = Visibility.Collapsed;
                    xReverseVCOM.Visibility = Visibility.Visible;
                    break;

                // Same group that IsSelectModeEqualCurrentMode and InitApplicationModeStatus treat
                // specially; here only the file panel is hidden.
                case Enm_ProdType.Enm_Prod_1313Mn:
                case Enm_ProdType.Enm_Prod_1012U:
                case Enm_ProdType.Enm_Prod_3030BH:
                case Enm_ProdType.Enm_Prod_3030BHC_B:
                case Enm_ProdType.Enm_Prod_1313Mn_5310:
                case Enm_ProdType.Enm_Prod_1012U_5312:
                case Enm_ProdType.Enm_Prod_1212U_5276:
                case Enm_ProdType.Enm_Prod_1212U_5323:
                    xMgrCorrFilePanel.Visibility = Visibility.Collapsed;
                    break;

                // Lag is added as the third tab. The order matters because OnSelectFPDCorrFile and
                // UpdateFPDCorrFileStatus map the tab's position to Gain, Defect, Lag.
                case Enm_ProdType.Enm_Prod_6060CA_V2:
                case Enm_ProdType.Enm_Prod_6060CA_V3:
                case Enm_ProdType.Enm_Prod_6060C_CMOS:
                case Enm_ProdType.Enm_Prod_6060X_I:
                case Enm_ProdType.Enm_Prod_6060D:
                    xHWFileList.Items.Clear();
                    xHWFileList.Items.Add(new TabItem() { Header = "Gain", Content = new HWFileList(Instance.Prop_Attr_UROM_ProductNo, Enm_FileTypes.Enm_File_Gain) });
                    xHWFileList.Items.Add(new TabItem() { Header = "Defect", Content = new HWFileList(Instance.Prop_Attr_UROM_ProductNo, Enm_FileTypes.Enm_File_Defect) });
                    xHWFileList.Items.Add(new TabItem() { Header = "Lag", Content = new HWFileList(Instance.Prop_Attr_UROM_ProductNo, Enm_FileTypes.Enm_File_Lag) });

                    // Hiding the mode selector also makes VisibleChanged skip
                    // UpdateApplicationMode for these products.
                    xApplicationMode.Visibility = Visibility.Collapsed;
                    xUpdateHWPreoffsetBtn.Visibility = Visibility.Visible;
                    break;

                // Two tabs only (Gain, Defect), with the mode selector hidden and the preoffset
                // button shown.
                case Enm_ProdType.Enm_Prod_5286:
                case Enm_ProdType.Enm_Prod_6060DX:
                case Enm_ProdType.Enm_Prod_5285:
                case Enm_ProdType.Enm_Prod_6060C:
                case Enm_ProdType.Enm_Prod_6060_16bits:
                case Enm_ProdType.Enm_Prod_12127SA_5278:
                case Enm_ProdType.Enm_Prod_5273601HL:
                case Enm_ProdType.Enm_Prod_4336R3_DR:
                case Enm_ProdType.Enm_Prod_4336R3_NDT:
                case Enm_ProdType.Enm_Prod_5343D_2527_5288:
                case Enm_ProdType.Enm_Prod_4336CP1:
                case Enm_ProdType.Enm_Prod_2530CH_DR:
                case Enm_ProdType.Enm_Prod_4336R3:
                case Enm_ProdType.Enm_Prod_4336CPHL:
                case Enm_ProdType.Enm_Prod_1212SH:
                case Enm_ProdType.Enm_Prod_4336R1_V3:
                case Enm_ProdType.Enm_Prod_5314:
                case Enm_ProdType.Enm_Prod_3638D:
                case Enm_ProdType.Enm_Prod_1212C1_DR:
                case Enm_ProdType.Enm_Prod_5336M:
                    xHWFileList.Items.Clear();
                    xHWFileList.Items.Add(new TabItem() { Header = "Gain", Content = new HWFileList(Instance.Prop_Attr_UROM_ProductNo, Enm_FileTypes.Enm_File_Gain) });
                    xHWFileList.Items.Add(new TabItem() { Header = "Defect", Content = new HWFileList(Instance.Prop_Attr_UROM_ProductNo, Enm_FileTypes.Enm_File_Defect) });

                    xApplicationMode.Visibility = Visibility.Collapsed;
                    xUpdateHWPreoffsetBtn.Visibility = Visibility.Visible;
                    break;
                // Any product not listed gets a disabled template panel.
                default:
                    xTemplatePanel.IsEnabled = false;
                    break;
            }
            return;
        }

        /// <summary>
        /// The order matters: the proxy must exist before InitApplicationModeStatus, which may call
        /// SdkInvokeProxy.Invoke for the matched mode.
        /// </summary>
        public void InitImageParam()
        {
            //订阅Sdk的回调函数
            Instance.SubscribeCBEvent(OnSdkCallback);
            // The proxy wraps the detector together with a Shell built on the main window.
            SdkInvokeProxy = new SDKInvokeProxy(Instance, new Shell(System.Windows.Application.Current.MainWindow));

            //初始化应用模式
            InitApplicationModeStatus();

            //初始化界面的模板管理功能
            InitUILayout();
        }

        /// <summary>
        /// Decides whether an ini application mode describes the detector's live settings. PGA (as
        /// text), Zoom, Binning and frequency must match, and a mode with Freq 0 never matches. The
        /// ROI is then compared (always for one product group, otherwise only when the mode defines
        /// it). The exposure mode is compared last, when the mode defines one.
        /// </summary>
        private bool IsSelectModeEqualCurrentMode(ApplicationMode selMode)
        {
            bool bMeetCondition = false;
            int nFreqMs = Instance.Prop_Attr_UROM_SequenceIntervalTime;
            //1、PGA，ZOOM，Binning，SequenceInterval
            if (selMode.PGA == Instance.Prop_Attr_UROM_PGA.ToString() &&
                selMode.Zoom == Instance.Prop_Attr_UROM_ZoomMode &&
                selMode.Binning == Instance.Prop_Attr_UROM_BinningMode &&
                0 != selMode.Freq)
            {
                // The mode frequency in Hz is converted to a period in ms and truncated. Example:
                // Freq 15 gives 1000/15 = 66.67, which truncates to 66, so a device interval of 66
                // ms matches.
                if((int)(1000.0 / selMode.Freq) == nFreqMs)
                {
                    bMeetCondition = true;
                }
                else if(0 != nFreqMs && (1000 / nFreqMs) == (int)selMode.Freq)
                {
                    bMeetCondition = true;
                }
                else
                {
                    bMeetCondition = false;
                }
                
            }
            else
            {
                bMeetCondition = false;
            }

            //2、ROIRange
            if(bMeetCondition)
            {
                Enm_ProdType etProduct = (Enm_ProdType)Instance.Prop_Attr_UROM_ProductNo;
                // ROI check. The listed products always compare the ROI and return here, so the
                // exposure-mode step below is not reached for them.
                switch (etProduct)
                {
                    case Enm_ProdType.Enm_Prod_1313Mn:
                    case Enm_ProdType.Enm_Prod_1012U:
                    case Enm_ProdType.Enm_Prod_3030BH:
                    case Enm_ProdType.Enm_Prod_3030BHC_B:
                    case Enm_ProdType.Enm_Prod_1313Mn_5310:
                    case Enm_ProdType.Enm_Prod_1012U_5312:
                    case Enm_ProdType.Enm_Prod_1212U_5276:
                    case Enm_ProdType.Enm_Prod_1212U_5323:
                        // Spaces are stripped so "(0, 0, 1023, 1023)" in the ini compares equal to
                        // the built string "(0,0,1023,1023)"; the order is column start, row
                        // start, column end, row end.
                        string strSelectROI = selMode.ROIRange.Replace(" ", "");
                        string strSDKROI = $"({Instance.Prop_Attr_UROM_ROIColStartPos},{Instance.Prop_Attr_UROM_ROIRowStartPos},{Instance.Prop_Attr_UROM_ROIColEndPos},{Instance.Prop_Attr_UROM_ROIRowEndPos})";

                        if (false == strSelectROI.Equals(strSDKROI))
                        {
                            bMeetCondition = false;
                        }
                        return bMeetCondition;
                    default:
                        // For other products the ROI only counts when the ini entry defines one;
                        // without it any ROI matches.
                        if(selMode.ExistedROIRange)
                        {
                            string strSelectROI1 = selMode.ROIRange.Replace(" ", "");
                            string strSDKROI1 = $"({Instance.Prop_Attr_UROM_ROIColStartPos},{Instance.Prop_Attr_UROM_ROIRowStartPos},{Instance.Prop_Attr_UROM_ROIColEndPos},{Instance.Prop_Attr_UROM_ROIRowEndPos})";

                            if (false == strSelectROI1.Equals(strSDKROI1))
                            {
                                bMeetCondition = false;
                            }
                        }
                        break;
                }
            }

            //3、ExpMode
            if(bMeetCondition)
            {
                if(selMode.ExistedExpMode)
                {
                    // The device exposure mode's enum name loses its "Enm_ExpMode_" prefix before
                    // comparison, so Enm_ExpMode_Manual must be written as "Manual" in the ini
                    // entry.
                    if (false == selMode.ExpMode.Equals(((Enm_ExpMode)Instance.Prop_Attr_UROM_ExpMode).ToString().Replace("Enm_ExpMode_", "")))
                    {
                        bMeetCondition = false;
                    }  
                }
            }
            return bMeetCondition;
        }

        /// <summary>
        /// Fills the mode combo and list view from the ini modes. It trims columns the data or
        /// product does not use and picks the first mode matching the live settings. When a match
        /// is found it asks the SDK to switch to that mode's subset and shows the mode as selected.
        /// </summary>
        private void InitApplicationModeStatus()
        {
            bool bFoundCurMode = false;
            ModeListArr listViewSource = new ModeListArr();
            ModeCombox.ItemsSource = listViewSource;
            ModeCombox.DisplayMemberPath = "Disp";
            ModeCombox.SelectedValuePath = "Mode";

            // When no modes are parsed, the combo stays empty, no mode is matched, and only the
            // product-specific column removal below happens.
            List<ApplicationMode> arr = ApplicationMode.ParseIni(Instance.Prop_Attr_WorkDir);
            if(arr.Count > 0)
            {
                // Column visibility is decided from the first entry alone, so all entries are
                // expected to share the same optional fields.
                if (arr[0].NoZoom)
                {
                    xModeListView.Columns.Remove(xZoomHeader);
                }

                if(false == arr[0].ExistedExpMode)
                {
                    xModeListView.Columns.Remove(xExpMode);
                }

                if(false == arr[0].ExistedROIRange)
                {
                    xModeListView.Columns.Remove(xROIHeader);
                }     
            }

            Enm_ProdType etProduct = (Enm_ProdType)Instance.Prop_Attr_UROM_ProductNo;
            // One product group has no PGA or Zoom columns; every other product loses the
            // full-well column instead.
            switch (etProduct)
            {
                case Enm_ProdType.Enm_Prod_1313Mn:
                case Enm_ProdType.Enm_Prod_1012U:
                case Enm_ProdType.Enm_Prod_3030BH:
                case Enm_ProdType.Enm_Prod_3030BHC_B:
                case Enm_ProdType.Enm_Prod_1313Mn_5310:
                case Enm_ProdType.Enm_Prod_1012U_5312:
                case Enm_ProdType.Enm_Prod_1212U_5276:
                case Enm_ProdType.Enm_Prod_1212U_5323:
                    xModeListView.Columns.Remove(xPGAHeader);
                    xModeListView.Columns.Remove(xZoomHeader);
                    break;
                default:
                    xModeListView.Columns.Remove(xFullWellHeader);
                    break;
            }

            for (int i = 0; i < arr.Count; ++i)
            {
                // listViewSource[i] is read as the item just added for arr[i], so each AddItem
                // call must append exactly one item in order.
                listViewSource.AddItem(arr[i], (Enm_ProdType)Instance.Prop_Attr_UROM_ProductNo);

                // Only the first matching mode is kept; later matches are still added to the list
                // but are ignored for selection.
                if(false == bFoundCurMode && IsSelectModeEqualCurrentMode(arr[i]))
                {
                    bFoundCurMode = true;
                    mCurSelMode = listViewSource[i];
                }
            }
            if (bFoundCurMode)
            {
                // On 0 the mode is committed immediately. On other results the combo still shows
                // it, and a later task-completed or task-failed event with code 7 in ProcessEvent
                // finishes or rolls back the switch.
                int nRet = SdkInvokeProxy.Invoke(7, mCurSelMode.Mode.Subset);
                if (0 == nRet)
                {
                    SwitchApplicationMode(mCurSelMode);
                }  
                ModeCombox.SelectedItem = mCurSelMode;
                _ModeList.Items.Clear();
                _ModeList.Items.Add(mCurSelMode.Mode);
            }
        }

        /// <summary>
        /// Reacts to the user picking a mode: it ignores empty or unchanged selections, rejects
        /// negative frequencies, and otherwise requests a subset switch. mCurSelMode stays on the
        /// old mode until the switch completes.
        /// </summary>
        private void OnSelectApplicationMode(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            ComboBox cb = sender as ComboBox;
            ModeList curSelMode = cb.SelectedItem as ModeList;
            if (null == curSelMode || 0 == curSelMode.Mode.Freq)
            {
                return;
            }
            // Selecting the item already recorded as current does nothing, which covers the code's
            // own programmatic re-selection of the current mode.
            if(mCurSelMode == curSelMode)
            {
                return;
            }

            // Only negative frequencies reach this branch, since a zero frequency returned above;
            // the combo is put back on the last committed mode.
            if(curSelMode.Mode.Freq <= 0)
            {
                MessageBoxShow("Frequency cannot be 0!");
                ModeCombox.SelectedItem = mCurSelMode;
                return;
            }

            SwitchCaliSubSet((ModeCombox.SelectedItem as ModeList).Mode.Subset);

        }

        /// <summary>
        /// Updates only the UI and the recorded current mode, with no SDK call. Passing null clears
        /// the combo selection but leaves _ModeList and mCurSelMode as they were. It is used both
        /// to commit a finished switch and to restore the previous mode after a failure.
        /// </summary>
        private void SwitchApplicationMode(ModeList curMode)
        {
            if (null == curMode)
            {
                ModeCombox.SelectedItem = null;
                return;
            }
           
            ModeCombox.SelectedItem = curMode;
            _ModeList.Items.Clear();
            _ModeList.Items.Add(curMode.Mode);
            mCurSelMode = curMode;
        }

        /// <summary>
        /// Sends code 7 with the subset directory name. A result of 0 is finished at once. A result
        /// of 1 shows a timed progress box and waits for ProcessEvent to receive code 7 as
        /// completed or failed. Any other result changes nothing here.
        /// </summary>
        private void SwitchCaliSubSet(string subDir)
        {
            int nRet = SdkInvokeProxy.Invoke(7, subDir);
            if (0 == nRet)
            {
                UpdateApplicationModeEx();
            }
            else if (1 == nRet)
            {
                ShowMessageBox("Switch Progress", "Switching Application mode...");
            }
        }

        /// <summary>
        /// Commits the combo's current selection as the active mode. SwitchApplicationMode runs
        /// before the validity refresh because that refresh writes into the selected item's mode.
        /// The host is notified last.
        /// </summary>
        private void UpdateApplicationModeEx()
        {
            CloseMessageBox();
            SwitchApplicationMode(ModeCombox.SelectedItem as ModeList);
            UpdateTemplateFileValidityState();
            UpdateDetPageParams?.Invoke();
        }

        /// <summary>
        /// Re-syncs the combo with the detector. It first tries the selected item, then scans every
        /// item, and falls back to the "Default" subset when nothing matches.
        /// </summary>
        private void UpdateApplicationMode()
        {
            //优化获取速度，先比较当前选中值
            ModeList selMode = ModeCombox.SelectedItem as ModeList;
            ApplicationMode curMode = null;
            if(null != selMode)
            {
                curMode = selMode.Mode;
                if(IsSelectModeEqualCurrentMode(curMode))
                {
                    return;
                }
            }

            //重新比较所有的
            for (int i = 0; i < ModeCombox.Items.Count; ++i)
            {
                ModeList mode = ModeCombox.Items[i] as ModeList;
                curMode = mode.Mode;

                // The first matching item is selected and committed locally; no SDK switch is sent
                // because the detector already runs these settings.
                if (IsSelectModeEqualCurrentMode(curMode))
                {
                    ModeCombox.SelectedIndex = i;
                    SwitchApplicationMode(mode);
                    return;
                }
            }

            //如果当前状态和之前一致就没必要切换为Default模式
            if(-1 == ModeCombox.SelectedIndex && null == mCurSelMode)
            {
                return;
            }

            // The selection is cleared first, so when the Default switch completes,
            // UpdateApplicationModeEx finds no selected mode: SwitchApplicationMode(null) clears
            // the combo and the validity refresh returns early.
            ModeCombox.SelectedIndex = -1;
            _ModeList.Items.Clear();
            mCurSelMode = null;

            //如果没有和当前应用一致的可用模式就切换到Default
            SwitchCaliSubSet("Default");
        }

        /// <summary>
        /// Checks preconditions for creating a template and shows a message for the first failure
        /// found. The product groups that use application modes require a selected mode and a
        /// non-zero frame count for offset or gain. Product 5311 rejects Manual and AEC exposure
        /// modes. Every other product passes.
        /// </summary>
        private bool CanCreateTemplate(Enm_CalibrateType type)
        {
            if (null == Instance)
            {
                MessageBoxShow("Not initilized!");
                return false;
            }
            bool bCanCreateTemplate = true;

            Enm_ProdType etProduct = (Enm_ProdType)Instance.Prop_Attr_UROM_ProductNo;
            switch (etProduct)
            {
                case Enm_ProdType.Enm_Prod_5343R:
                case Enm_ProdType.Enm_Prod_1717R:
                case Enm_ProdType.Enm_Prod_2530R:
                case Enm_ProdType.Enm_Prod_4343ch:
                case Enm_ProdType.Enm_Prod_2430C:
                case Enm_ProdType.Enm_Prod_4343R:
                case Enm_ProdType.Enm_Prod_1616X:
                case Enm_ProdType.Enm_Prod_4336M:
                case Enm_ProdType.Enm_Prod_1612B_5278:
                case Enm_ProdType.Enm_Prod_17173R2A:
                case Enm_ProdType.Enm_Prod_17183R2A:
                case Enm_ProdType.Enm_Prod_4343ch_M:
                case Enm_ProdType.Enm_Prod_1313C:
                case Enm_ProdType.Enm_Prod_1313RC:
                case Enm_ProdType.Enm_Prod_2530C:
                case Enm_ProdType.Enm_Prod_2530CH:
                case Enm_ProdType.Enm_Prod_2530RH:
                case Enm_ProdType.Enm_Prod_1717C:
                case Enm_ProdType.Enm_Prod_1717CH:
                case Enm_ProdType.Enm_Prod_1717RH:
                case Enm_ProdType.Enm_Prod_2530CH_V2:
                case Enm_ProdType.Enm_Prod_17204fw:
                case Enm_ProdType.Enm_Prod_1717H_MF_5313:
                case Enm_ProdType.Enm_Prod_1717C1:
                case Enm_ProdType.Enm_Prod_1717H:
                case Enm_ProdType.Enm_Prod_1313C1:
                case Enm_ProdType.Enm_Prod_1313R1:
                case Enm_ProdType.Enm_Prod_1313Mn:
                case Enm_ProdType.Enm_Prod_1012U:
                case Enm_ProdType.Enm_Prod_3030BH:
                case Enm_ProdType.Enm_Prod_3030BHC_B:
                case Enm_ProdType.Enm_Prod_1313Mn_5310:
                case Enm_ProdType.Enm_Prod_1012U_5312:
                case Enm_ProdType.Enm_Prod_1212U_5276:
                case Enm_ProdType.Enm_Prod_1212U_5323:
                    // The break leaves the product case, so the frame-count checks are skipped
                    // once no mode is selected.
                    if (-1 == ModeCombox.SelectedIndex)
                    {
                        MessageBoxShow("Please select a Application mode");
                        bCanCreateTemplate = false;
                        break;
                    }
                    switch (type)
                    {
                        case Enm_CalibrateType.Enm_Offset:
                            if(0 == Instance.Prop_Attr_OffsetTotalFrames)
                            {
                                MessageBoxShow("Frame number cannot be 0, Please reset the value in configure file!");
                                bCanCreateTemplate = false;
                            }
                            break;
                        // Gain-with-defect creation needs a non-zero gain frame count; other
                        // calibration types have no frame check.
                        case Enm_CalibrateType.Enm_GainDefect:
                            if (0 == Instance.Prop_Attr_GainTotalFrames)
                            {
                                MessageBoxShow("Frame number cannot be 0, Please reset the value in configure file!");
                                bCanCreateTemplate = false;
                            }
                            break;
                        default:
                            break;
                    }
                    break;

                case Enm_ProdType.Enm_Prod_5311:
                    int nExpMode = Instance.Prop_Attr_UROM_ExpMode;
                    // The exposure mode is compared as a raw int against the two enum values.
                    if ((int)Enm_ExpMode.Enm_ExpMode_Manual == nExpMode || (int)Enm_ExpMode.Enm_ExpMode_AEC == nExpMode)
                    {
                        MessageBoxShow("Correction template cann't be created in the Manual/AEC exposure mode!");
                        bCanCreateTemplate = false;
                    }
                    break;
                default:
                    break;
            }

            return bCanCreateTemplate;
        }

        /// <summary>
        /// Collects the file type, index, path and description in a dialog, then starts an
        /// asynchronous download. Results 0 and 1 both go on to the progress window. That window is
        /// modal, so this method waits until ProcessEvent closes it on download completion or
        /// failure.
        /// </summary>
        private void OnDownLoadFPDCorrFile(object sender, RoutedEventArgs e)
        {
            UpdateCorrFileWnd wnd = new UpdateCorrFileWnd(UpdateCorrFileWnd.Enm_WndType.Download, 0);
            wnd.SubCaliPath = Instance.Prop_Attr_WorkDir + TemplatePath;
            wnd.ShowDialog();

            if (wnd.DiagResult)
            {
                int nRes = 0;
                nRes = SdkInvokeProxy.Invoke((int)SDKInvokeProxy.Enm_InvokeType.Asy_DownLoad, wnd.FileType,wnd.FileIndex,wnd.FilePath,wnd.DespInfo);
                if (1 != nRes && 0 != nRes)
                {
                    return;
                }
                DownloadWnd = new DownloadCorrProgressWnd(Instance, "Download File Progress");
                DownloadWnd.ShowDialog();
                // Runs only after the progress window has closed, that is, after the download task
                // has ended.
                Instance.AttrChangingMonitor.AddRef((int)Enm_CommandType.Enm_DownloadFPDCalibrationFilePath);
            }
        }

        /// <summary>
        /// Uploads a file from the selected tab. Lag files always use template index 1 and carry no
        /// binning or zoom. Other types need a selected row and take its index, binning and zoom.
        /// An upload is requested only when the dialog is confirmed.
        /// </summary>
        private void OnUpLoadFPDCorrFile(object sender, RoutedEventArgs e)
        {
            HWFileList fl = (xHWFileList.SelectedItem as TabItem).Content as HWFileList;
            int TemplateIndex = 0;
            string Binning = "";
            string Zoom = "";
            if (Enm_FileTypes.Enm_File_Lag == fl.FileType)
            {
                TemplateIndex = 1;
            }
            else
            {
                // Gain and Defect uploads need a selected row, because its Index, Binning and Zoom
                // feed the dialog.
                if (null == fl.FileList)
                {
                    MessageBoxShow("Please select a item!");
                    return;
                }
                TemplateIndex = Convert.ToInt32(fl.FileList.Index);
                Binning = fl.FileList.Binning;
                Zoom = fl.FileList.Zoom;
            }
            UpdateCorrFileWnd wnd = new UpdateCorrFileWnd(UpdateCorrFileWnd.Enm_WndType.UpLoad,TemplateIndex);
            wnd.SubCaliPath = Instance.Prop_Attr_WorkDir + TemplatePath;
            wnd.ConfigFileName = Instance.Prop_Attr_WorkDir + "\\iDetectorConfig.ini";
            // FileSizeInfo example: Binning "1" and Zoom "2" give "Binning1Zoom2" for the listed
            // products and "Binning1" for all others; a Lag upload produces "Binning" because both
            // strings stay empty.
            switch ((Enm_ProdType)Instance.Prop_Attr_UROM_ProductNo)
            {
                case Enm_ProdType.Enm_Prod_1717R:
                case Enm_ProdType.Enm_Prod_2530R:
                case Enm_ProdType.Enm_Prod_1612B_5278:
                case Enm_ProdType.Enm_Prod_17173R2A:
                case Enm_ProdType.Enm_Prod_17183R2A:
                case Enm_ProdType.Enm_Prod_4343ch_M:
                    wnd.FileSizeInfo = string.Format("Binning{0}Zoom{1}", Binning, Zoom);
                    break;
                default:
                    wnd.FileSizeInfo = string.Format("Binning{0}", Binning);
                    break;
            }

            wnd.FileType = (int)fl.FileType;
            wnd.ShowDialog();

            int nRes = 0;
            if (wnd.DiagResult)
            {
                //转至低优先级
                nRes = SdkInvokeProxy.Invoke((int)SDKInvokeProxy.Enm_InvokeType.Asy_UpLoad, wnd.FileType, wnd.FileIndex, wnd.FilePath);
                if (1 != nRes)
                {
                    return;
                }
            }
        }

        /// <summary>
        /// Activates the selected row of the current tab on the detector. When the task completes,
        /// ProcessEvent schedules a delayed re-query so the list shows the new active file.
        /// </summary>
        private void OnSelectFPDCorrFile(object sender, RoutedEventArgs e)
        {
            if(0 == xHWFileList.Items.Count)
            {
                return;
            }
            // The tab position selects the file type, so the tab order built in InitUILayout
            // (Gain, Defect, then Lag) must be kept.
            Enm_FileTypes[] eType = new Enm_FileTypes[] { Enm_FileTypes.Enm_File_Gain, Enm_FileTypes.Enm_File_Defect, Enm_FileTypes.Enm_File_Lag };
            FPDCorrFileList fl = ((xHWFileList.SelectedItem as TabItem).Content as HWFileList).FileList;
            if (null == fl)
            {   
                MessageBoxShow("Please select a item!");
                return;
            }

            int nRes = SdkInvokeProxy.Invoke((int)SDKInvokeProxy.Enm_InvokeType.Asy_Select, (int)eType[xHWFileList.SelectedIndex], Convert.ToInt32(fl.Index));
            if (1 != nRes)
            {
                return;
            }
        }

        /// <summary>
        /// Only requests the list; the reply arrives as a FILERECEIVE event and is rendered by
        /// ParseTemplateList.
        /// </summary>
        private void OnReadFPDCorrFile(object sender, RoutedEventArgs e)
        {
            UpdateFPDCorrFileStatus();
        }

        /// <summary>
        /// When the task is accepted (result 1) the whole page is disabled and cannot be exited.
        /// The task-completed or task-failed event in ProcessEvent re-enables it.
        /// </summary>
        private void OnUpdateHWPreoffset(object sender, RoutedEventArgs e)
        {
            int nRes = SdkInvokeProxy.Invoke((int)SDKInvokeProxy.Enm_InvokeType.Asy_UpdateHWPreOffset);
            if (1 == nRes)
            {
                EnableView(false);
            }
        }

        /// <summary>
        /// Same flow as the preoffset update: the page stays disabled until the task's completion
        /// or failure event arrives.
        /// </summary>
        private void OnUpdateHWFreqCoeff(object sender, RoutedEventArgs e)
        {
            int nRes = SdkInvokeProxy.Invoke((int)SDKInvokeProxy.Enm_InvokeType.Asy_UpdateHWFreqCoeff);
            if (1 == nRes)
            {
                EnableView(false);
            }
        }

        /// <summary>
        /// Same flow as the preoffset update, using the Reverse VCOM task.
        /// </summary>
        private void OnReverseVCOM(object sender, RoutedEventArgs e)
        {
            int nRes = SdkInvokeProxy.Invoke((int)SDKInvokeProxy.Enm_InvokeType.Asy_ReverseVCOM);
            if (1 == nRes)
            {
                EnableView(false);
            }
        }

        /// <summary>
        /// Chooses which software offset option (pre or post) is shown and pre-checked for template
        /// creation. One long product list clears both choices. Other products hide the panel once
        /// any offset correction bit is set. Otherwise the options depend on product, trigger mode
        /// and prep-capture mode.
        /// </summary>
        private void OpenPresetOffsetHint()
        {
            Enm_ProdType etProduct = (Enm_ProdType)Instance.Prop_Attr_UROM_ProductNo;
            switch (etProduct)
            {
                case Enm_ProdType.Enm_Prod_5343R:
                case Enm_ProdType.Enm_Prod_1717R:
                case Enm_ProdType.Enm_Prod_2530R:
                case Enm_ProdType.Enm_Prod_4343ch:
                case Enm_ProdType.Enm_Prod_2430C:
                case Enm_ProdType.Enm_Prod_4343R:
                case Enm_ProdType.Enm_Prod_1616X:
                case Enm_ProdType.Enm_Prod_4336M:
                case Enm_ProdType.Enm_Prod_1612B_5278:
                case Enm_ProdType.Enm_Prod_17173R2A:
                case Enm_ProdType.Enm_Prod_17183R2A:
                case Enm_ProdType.Enm_Prod_4343ch_M:
                case Enm_ProdType.Enm_Prod_1313C:
                case Enm_ProdType.Enm_Prod_1313RC:
                case Enm_ProdType.Enm_Prod_2530C:
                case Enm_ProdType.Enm_Prod_2530CH:
                case Enm_ProdType.Enm_Prod_2530RH:
                case Enm_ProdType.Enm_Prod_1717C:
                case Enm_ProdType.Enm_Prod_1717CH:
                case Enm_ProdType.Enm_Prod_1717RH:
                case Enm_ProdType.Enm_Prod_2530CH_V2:
                case Enm_ProdType.Enm_Prod_17204fw:
                case Enm_ProdType.Enm_Prod_1717H_MF_5313:
                case Enm_ProdType.Enm_Prod_1717C1:
                case Enm_ProdType.Enm_Prod_1717H:
                case Enm_ProdType.Enm_Prod_1313C1:
                case Enm_ProdType.Enm_Prod_1313R1:
                case Enm_ProdType.Enm_Prod_1313Mn:
                case Enm_ProdType.Enm_Prod_1012U:
                case Enm_ProdType.Enm_Prod_3030BH:
                case Enm_ProdType.Enm_Prod_3030BHC_B:
                case Enm_ProdType.Enm_Prod_1313Mn_5310:
                case Enm_ProdType.Enm_Prod_1012U_5312:
                case Enm_ProdType.Enm_Prod_1212U_5276:
                case Enm_ProdType.Enm_Prod_1212U_5323:
                case Enm_ProdType.Enm_Prod_3030_2527:
                    xSWPreOffsetRB.IsChecked = false;
                    xSWPostOffsetRB.IsChecked = false;
                    break;

                default:
                    // Any of the four offset correction bits present in the current correction
                    // option hides the preset panel. For example, a set hardware pre-offset bit
                    // makes the masked value non-zero.
                    if((Instance.Prop_Attr_CurrentCorrectOption & ((int)en_CorrectMethod.Enm_HWPreOffset | (int)en_CorrectMethod.Enm_HWPostOffset | (int)en_CorrectMethod.Enm_SWPreOffset | (int)en_CorrectMethod.Enm_SWPostOffset)) != 0)
                    {
                        xSWPreOffsetRB.IsChecked = false;
                        xSWPostOffsetRB.IsChecked = false;
                        xPresetOffset.Visibility = Visibility.Collapsed;
                        break;
                    }
                    Enm_ProdType tp = (Enm_ProdType)Instance.Prop_Attr_UROM_ProductNo;
                    // For these two products post-offset is the default. Pre-offset is also hidden
                    // under a hardware-start trigger, or a software-start trigger with two
                    // prep-capture steps.
                    if (Enm_ProdType.Enm_Prod_6060_16bits == tp || Enm_ProdType.Enm_Prod_6060C == tp)
                    {
                        xPresetOffset.Visibility = Visibility.Visible;
                        xSWPostOffsetRB.Visibility = Visibility.Visible;
                        xSWPostOffsetRB.IsChecked = true;
                        if (Enm_TriggerMode.Enm_HWSTart == (Enm_TriggerMode)Instance.Prop_Attr_UROM_TriggerMode ||
                            (Enm_TriggerMode.Enm_SWSTart == (Enm_TriggerMode)Instance.Prop_Attr_UROM_TriggerMode && (int)Enm_PrepCapMode.Enm_TwoPrepCap == Instance.Prop_Attr_UROM_PrepCapMode))
                        {
                            xSWPreOffsetRB.Visibility = Visibility.Collapsed;
                        }
                        else
                        {
                            xSWPreOffsetRB.Visibility = Visibility.Visible;
                        }
                    }
                    else if (Enm_PrepCapMode.Enm_TwoPrepCap == (Enm_PrepCapMode)Instance.Prop_Attr_UROM_PrepCapMode)
                    {
                        xPresetOffset.Visibility = Visibility.Visible;
                        xSWPostOffsetRB.Visibility = Visibility.Collapsed;
                        xSWPreOffsetRB.Visibility = Visibility.Visible;
                        xSWPreOffsetRB.IsChecked = true;
                    }
                    else
                    {
                        xSWPostOffsetRB.Visibility = Visibility.Visible;
                        xSWPreOffsetRB.Visibility = Visibility.Visible;
                        xSWPreOffsetRB.IsChecked = true;
                        xPresetOffset.Visibility = Visibility.Visible;
                        Enm_ProdType ft = (Enm_ProdType)Instance.Prop_Attr_UROM_ProductNo;
                        switch (ft)
                        {
                            case Enm_ProdType.Enm_Prod_5311:
                                xSWPreOffsetRB.Visibility = Visibility.Collapsed;
                                xSWPostOffsetRB.IsChecked = true;
                                break;
                            case Enm_ProdType.Enm_Prod_6060CA_V2:
                            case Enm_ProdType.Enm_Prod_6060CA_V3:
                                xSWPreOffsetRB.Visibility = Visibility.Visible;
                                xSWPreOffsetRB.IsChecked = true;
                                break;
                            case Enm_ProdType.Enm_Prod_6060X_I:
                            case Enm_ProdType.Enm_Prod_5273601HL:
                            case Enm_ProdType.Enm_Prod_4336R3_DR:
                            case Enm_ProdType.Enm_Prod_6060D:
                            case Enm_ProdType.Enm_Prod_4336R3_NDT:
                            case Enm_ProdType.Enm_Prod_5343D_2527_5288:
                            case Enm_ProdType.Enm_Prod_2530CH_DR:
                            case Enm_ProdType.Enm_Prod_4336R3:
                            case Enm_ProdType.Enm_Prod_4336R1_V3:
                            case Enm_ProdType.Enm_Prod_3638D:
                            case Enm_ProdType.Enm_Prod_1212C1_DR:
                                // Under a free-sync trigger using the free-sync sub-flow,
                                // pre-offset is hidden and post-offset is checked; any other
                                // trigger setup keeps pre-offset.
                                if (Enm_TriggerMode.Enm_FreeSync == (Enm_TriggerMode)Instance.Prop_Attr_UROM_TriggerMode &&
                                    Enm_FreeStartType.Enm_Freesync == (Enm_FreeStartType)Instance.Prop_Attr_UROM_FreesyncSubFlow)
                                {
                                    xSWPreOffsetRB.Visibility = Visibility.Collapsed;
                                    xSWPostOffsetRB.IsChecked = true;
                                }
                                else
                                {
                                    xSWPreOffsetRB.Visibility = Visibility.Visible;
                                    xSWPreOffsetRB.IsChecked = true;
                                }
                                break;
                            // These products only offer post-offset.
                            case Enm_ProdType.Enm_Prod_5286:
                            case Enm_ProdType.Enm_Prod_6060DX:
                            case Enm_ProdType.Enm_Prod_12127SA_5278:
                            case Enm_ProdType.Enm_Prod_4336CP1:
                            case Enm_ProdType.Enm_Prod_4336CPHL:
                            case Enm_ProdType.Enm_Prod_1212SH:
                            case Enm_ProdType.Enm_Prod_5314:
                            case Enm_ProdType.Enm_Prod_5336M:
                                xSWPreOffsetRB.Visibility = Visibility.Collapsed;
                                xSWPostOffsetRB.IsChecked = true;
                                break;
                            default:
                                break;
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Called after template creation: for products outside the listed group, it hides the
        /// preset panel once the correction option contains an offset bit, using the same mask as
        /// OpenPresetOffsetHint.
        /// </summary>
        private void ClosePresetoffsetHint()
        {
            Enm_ProdType etProduct = (Enm_ProdType)Instance.Prop_Attr_UROM_ProductNo;
            switch (etProduct)
            {
                case Enm_ProdType.Enm_Prod_5343R:
                case Enm_ProdType.Enm_Prod_1717R:
                case Enm_ProdType.Enm_Prod_2530R:
                case Enm_ProdType.Enm_Prod_4343ch:
                case Enm_ProdType.Enm_Prod_2430C:
                case Enm_ProdType.Enm_Prod_4343R:
                case Enm_ProdType.Enm_Prod_1616X:
                case Enm_ProdType.Enm_Prod_4336M:
                case Enm_ProdType.Enm_Prod_1612B_5278:
                case Enm_ProdType.Enm_Prod_17173R2A:
                case Enm_ProdType.Enm_Prod_17183R2A:
                case Enm_ProdType.Enm_Prod_4343ch_M:
                case Enm_ProdType.Enm_Prod_1313C:
                case Enm_ProdType.Enm_Prod_1313RC:
                case Enm_ProdType.Enm_Prod_2530C:
                case Enm_ProdType.Enm_Prod_2530CH:
                case Enm_ProdType.Enm_Prod_2530RH:
                case Enm_ProdType.Enm_Prod_1717C:
                case Enm_ProdType.Enm_Prod_1717CH:
                case Enm_ProdType.Enm_Prod_1717RH:
                case Enm_ProdType.Enm_Prod_2530CH_V2:
                case Enm_ProdType.Enm_Prod_17204fw:
                case Enm_ProdType.Enm_Prod_1717H_MF_5313:
                case Enm_ProdType.Enm_Prod_1717C1:
                case Enm_ProdType.Enm_Prod_1717H:
                case Enm_ProdType.Enm_Prod_1313C1:
                case Enm_ProdType.Enm_Prod_1313R1:
                case Enm_ProdType.Enm_Prod_1313Mn:
                case Enm_ProdType.Enm_Prod_1012U:
                case Enm_ProdType.Enm_Prod_3030BH:
                case Enm_ProdType.Enm_Prod_3030BHC_B:
                case Enm_ProdType.Enm_Prod_1313Mn_5310:
                case Enm_ProdType.Enm_Prod_1012U_5312:
                case Enm_ProdType.Enm_Prod_1212U_5276:
                case Enm_ProdType.Enm_Prod_1212U_5323:
                case Enm_ProdType.Enm_Prod_3030_2527:
                    break;

                default:
                    if ((Instance.Prop_Attr_CurrentCorrectOption & ((int)en_CorrectMethod.Enm_HWPreOffset | (int)en_CorrectMethod.Enm_HWPostOffset | (int)en_CorrectMethod.Enm_SWPreOffset | (int)en_CorrectMethod.Enm_SWPostOffset)) != 0)
                    {
                        xPresetOffset.Visibility = Visibility.Collapsed;
                    }
                    break;
            }
        }

        /// <summary>
        /// Validates, reads the offset choice from the radio buttons, and runs the creation dialog
        /// modally. It then refreshes the mode's validity states and re-evaluates the preset panel.
        /// A failure inside the dialog is logged and not rethrown, so the refresh steps still run.
        /// </summary>
        private void OnCreateTemplate(object sender, RoutedEventArgs e)
        {
            if (false == CanCreateTemplate(Enm_CalibrateType.Enm_Offset))
            {
                return;
            }
            PresetOffsetOption option = PresetOffsetOption.None;
            // Pre-offset is checked first and wins; when neither radio is checked the option stays
            // None.
            if (true == xSWPreOffsetRB.IsChecked && true == xSWPreOffsetRB.IsChecked)
            {
                option = PresetOffsetOption.SWPreOffset;
            }
            else if (true == xSWPostOffsetRB.IsChecked && true == xSWPostOffsetRB.IsChecked)
            {
                option = PresetOffsetOption.SWPostOffset;
            }

            // The using block disposes the dialog even when ShowDialog throws.
            using (CreateTemplateWnd wnd = new CreateTemplateWnd(Instance, option))
            {
                wnd.Owner = System.Windows.Application.Current.MainWindow;
                try
                {
                    wnd.ShowDialog();
                }
                catch (Exception ex)
                {
                    Log.Instance().Write("CreateTemplateWnd failed:{0}", ex.Message);
                }
            }

            GC.Collect();
            UpdateTemplateFileValidityState();
            ClosePresetoffsetHint();
        }

        /// <summary>
        /// Rebuilds one tab's rows from the file-list XML. Index nodes are required. The first
        /// FileItem's Type picks the tab for the whole list. Each field list is read by position,
        /// so a list shorter than Index leaves that field unset. Example: three Index nodes and two
        /// DespInfo nodes leave the third row's DespInfo unset.
        /// </summary>
        public void ParseTemplateList(string xmlInfo)
        {
            //此处添加触发，如果没有初始化成功就会反复执行，只针对当前模式
            InitUILayout();

            // A null payload still runs InitUILayout above but parses nothing.
            if (null == xmlInfo)
            {
                return;
            }
            XmlParser xmlParser = new XmlParser();
            xmlParser.LoadXml(xmlInfo);

            List<string> lsIndex = xmlParser.GetNodes("HWCalibrationFileList/FileItem/Index");
            if (null == lsIndex || 0 == lsIndex.Count)
            {
                MessageNotify("ParseTemplateList: HWFile list is null");
                return;
            }

            string strType = xmlParser.GetSingleNoteValue("HWCalibrationFileList/FileItem/Type");
            List<string> lsPGA = xmlParser.GetNodes("HWCalibrationFileList/FileItem/PGA");
            List<string> lsBinning = xmlParser.GetNodes("HWCalibrationFileList/FileItem/Binning");
            List<string> lsZoom = xmlParser.GetNodes("HWCalibrationFileList/FileItem/Zoom");
            List<string> lsActivity = xmlParser.GetNodes("HWCalibrationFileList/FileItem/Activity");
            List<string> lsValidity = xmlParser.GetNodes("HWCalibrationFileList/FileItem/Validity");
            List<string> lsDespInfo = xmlParser.GetNodes("HWCalibrationFileList/FileItem/DespInfo");
            Enm_FileTypes type = (Enm_FileTypes)Convert.ToInt32(strType);
            ItemCollection fl = null;
            // The tab is found by the HWFileList's FileType rather than by tab position.
            foreach (TabItem ti in xHWFileList.Items)
            {
                HWFileList hl = ti.Content as HWFileList;
                if (null != hl && hl.FileType == type)
                {
                    fl = hl.ItemCollection;
                    break;
                }
            }

            if (null == fl)
            {
                MessageNotify("ParseTemplateList: Cannot find the right file type");
                return;
            }
            // Existing rows are cleared only once a matching tab has been found, so a failed parse
            // leaves the previous list shown.
            fl.Clear();
            for (int i = 0; i < lsIndex.Count; ++i)
            {
                FPDCorrFileList flItem = new FPDCorrFileList();
                if (i < lsIndex.Count)
                {
                    flItem.Index = lsIndex[i];
                }
                if (i < lsPGA.Count)
                {
                    flItem.PGA = lsPGA[i];
                }
                if (i < lsBinning.Count)
                {
                    flItem.Binning = lsBinning[i];
                }
                if (i < lsZoom.Count)
                {
                    flItem.Zoom = lsZoom[i];
                }
                if (i < lsActivity.Count)
                {
                    flItem.Activity = lsActivity[i];
                }
                if (i < lsValidity.Count)
                {
                    flItem.Validity = lsValidity[i];
                }
                if (i < lsDespInfo.Count)
                {
                    flItem.DespInfo = lsDespInfo[i];
                }
                fl.Add(flItem);
            }
        }

        /// <summary>
        /// After a mode switch, flags active ("enable") Gain or Defect rows whose PGA or Binning
        /// differs from the detector's write-side values, and shows one combined hint. Lag rows are
        /// never flagged. PGA and Binning must be numeric text, because they go through
        /// Convert.ToInt32.
        /// </summary>
        private void CheckHWTemplateStatus()
        {
            bool bGainInvalid = false;
            bool bDefectInvalid = false;
            foreach (TabItem tabItem in xHWFileList.Items)
            {
                HWFileList subFL = tabItem.Content as HWFileList;
                foreach (FPDCorrFileList fl in subFL.ItemCollection)
                {
                    if ("enable" == fl.Activity)
                    {
                        int nPGA = Convert.ToInt32(fl.PGA);
                        int nBinning = Convert.ToInt32(fl.Binning);
                        if (nPGA != Instance.Prop_Attr_UROM_PGA_W ||
                            nBinning != Instance.Prop_Attr_UROM_BinningMode_W)
                        {
                            if (Enm_FileTypes.Enm_File_Gain == subFL.FileType)
                            {
                                bGainInvalid = true;
                            }
                            else if (Enm_FileTypes.Enm_File_Defect == subFL.FileType)
                            {
                                bDefectInvalid = true;
                            }
                        }
                    }
                }
            }
            // One message names both types, or whichever single type mismatched; nothing is shown
            // when neither did.
            if (bGainInvalid)
            {
                if (bDefectInvalid)
                {
                    ShowToolTip("Selected HWGain & HWDefect template doesn't match with current parameter!");
                }
                else
                {
                    ShowToolTip("Selected HWGain template doesn't match with current parameter!");
                }
            }
            else
            {
                if (bDefectInvalid)
                {
                    ShowToolTip("Selected HWDefect template doesn't match with current parameter!");
                }
            }
        }

        /*****事件处理*****/
        public void OnSdkCallback(Detector sender, int nEventID, int nEventLevel, string strMsg, int nParam1, int nParam2, int nPtrParamLen, IntPtr pParam)
        {
            // Event 12 carries a native string, which is converted here inside the callback,
            // because the handler runs later on the Dispatcher. For all other events the pointer
            // is not passed on and obj stays null.
            object obj = null;
            switch (nEventID)
            {
                case 12:
                    string strParam = System.Runtime.InteropServices.Marshal.PtrToStringAuto(pParam);
                    obj = strParam;
                    break;
                default:
                    break;
            }

            // Posted asynchronously with the same argument order as ProcessEvent, so events are
            // handled on the page's UI thread in the order received.
            this.Dispatcher.BeginInvoke(SdkEventHandler, new Object[] { sender, nEventID, nEventLevel, strMsg, nParam1, nParam2, nPtrParamLen, obj });
        }

        /// <summary>
        /// Every product, listed or not, returns true.
        /// </summary>
        private bool IsPopWindow()
        {
            Enm_ProdType etProduct = (Enm_ProdType)Instance.Prop_Attr_UROM_ProductNo;
            switch (etProduct)
            {
                case Enm_ProdType.Enm_Prod_5343R:
                case Enm_ProdType.Enm_Prod_1717R:
                case Enm_ProdType.Enm_Prod_2530R:
                case Enm_ProdType.Enm_Prod_4343ch:
                case Enm_ProdType.Enm_Prod_2430C:
                case Enm_ProdType.Enm_Prod_4343R:
                case Enm_ProdType.Enm_Prod_1616X:
                case Enm_ProdType.Enm_Prod_4336M:
                case Enm_ProdType.Enm_Prod_1612B_5278:
                case Enm_ProdType.Enm_Prod_17173R2A:
                case Enm_ProdType.Enm_Prod_17183R2A:
                case Enm_ProdType.Enm_Prod_4343ch_M:
                case Enm_ProdType.Enm_Prod_1313C:
                case Enm_ProdType.Enm_Prod_1313RC:
                case Enm_ProdType.Enm_Prod_2530C:
                case Enm_ProdType.Enm_Prod_2530CH:
                case Enm_ProdType.Enm_Prod_2530RH:
                case Enm_ProdType.Enm_Prod_1717C:
                case Enm_ProdType.Enm_Prod_1717CH:
                case Enm_ProdType.Enm_Prod_1717RH:
                case Enm_ProdType.Enm_Prod_2530CH_V2:
                case Enm_ProdType.Enm_Prod_17204fw:
                case Enm_ProdType.Enm_Prod_1717H_MF_5313:
                case Enm_ProdType.Enm_Prod_1717C1:
                case Enm_ProdType.Enm_Prod_1717H:
                case Enm_ProdType.Enm_Prod_1313C1:
                case Enm_ProdType.Enm_Prod_1313R1:
                case Enm_ProdType.Enm_Prod_1313Mn:
                case Enm_ProdType.Enm_Prod_1012U:
                case Enm_ProdType.Enm_Prod_3030BH:
                case Enm_ProdType.Enm_Prod_3030BHC_B:
                case Enm_ProdType.Enm_Prod_1313Mn_5310:
                case Enm_ProdType.Enm_Prod_1012U_5312:
                case Enm_ProdType.Enm_Prod_1212U_5276:
                case Enm_ProdType.Enm_Prod_1212U_5323:
                case Enm_ProdType.Enm_Prod_3030_2527:
                    return true;
                default:
                    return true;
            }
        }

        /// <summary>
        /// Reacts to SDK events on the UI thread. Validity changes refresh the state and warn about
        /// expiry. Task completions and failures re-enable the page and commit or roll back work by
        /// task code. Received file lists are parsed. The detector's TASK text is reset after every
        /// completed or failed task.
        /// </summary>
        public void ProcessEvent(Detector sender, int nEventID, int nEventLevel, string strMsg, int nParam1, int nParam2, int nPtrParamLen, object pParam)
        {
            bHandled = true;
            switch (nEventID)
            {
                case (int)EventLevel.BEGINCOMMUNITION:
                    bHandled = false;
                    break;
                case (int)EventLevel.TEMPLATEVALIDITYSTATECHANGED:
                    // Refreshes the strings first. Then nParam1 (1 to 4) names the file type and
                    // nParam2 gives the remaining minutes, with 0 meaning expired. Example:
                    // nParam1 2 and nParam2 30 show "<serial>: Gain will expire in 30 minute".
                    UpdateTemplateFileValidityState();

                    if (null != ShowToolTip)
                    {
                        if (nParam2 == 0)
                        {
                            ShowToolTip(sender.Prop_Attr_UROM_SerialNo + ": " + fileTypeName[nParam1] + " has expired!");
                        }
                        else
                        {
                            ShowToolTip(sender.Prop_Attr_UROM_SerialNo + ": " + fileTypeName[nParam1] + " will expire in " + nParam2 + " minute");
                        }
                    }
                    break;
                case (int)EventLevel.TASKCOMPLETED:
                    switch (nParam1)
                    {
                        // Code 7 is the mode switch sent by SwitchCaliSubSet and
                        // InitApplicationModeStatus. Completing it closes the progress box,
                        // commits the combo selection and checks the hardware templates against
                        // the new parameters.
                        case 7:
                            EnableView(true);
                            UpdateApplicationModeEx();
                            CheckHWTemplateStatus();
                            break;
                        case (int)SDKInvokeProxy.Enm_InvokeType.Asy_Reset:
                        case (int)SDKInvokeProxy.Enm_InvokeType.Asy_ReUpgrade:
                            EnableView(true);
                            UpdateApplicationModeEx();
                            break;
                        // Closing the download progress window also ends its ShowDialog in
                        // OnDownLoadFPDCorrFile.
                        case (int)SDKInvokeProxy.Enm_InvokeType.Asy_DownLoad:
                            if (DownloadWnd != null)
                            {
                                DownloadWnd.OnClose();
                            }
                            MessageBoxShow("Download succeed! Recommend Read Status.");
                            break;
                        // A completed Select triggers a deferred list query so the new active file
                        // shows up.
                        case (int)SDKInvokeProxy.Enm_InvokeType.Asy_Select:
                            DelayUpdateFPDCorrFileStatus();
                            break;
                        // Upload and Get need no extra step here; a Get reply arrives separately
                        // as FILERECEIVE.
                        case (int)SDKInvokeProxy.Enm_InvokeType.Asy_UpLoad:
                        case (int)SDKInvokeProxy.Enm_InvokeType.Asy_Get:
                            break;
                        default:
                            EnableView(true);
                            break;
                    }
                    Instance.TASK = "No Task";
                    break;
                case (int)EventLevel.TASKFAILED:
                    switch (nParam1)
                    {
                        // A failed task with code 2 is ignored and leaves the page state as it is.
                        case 2:
                            break;
                        // A failed mode switch restores the combo to mCurSelMode, which still
                        // holds the previous mode because it is only updated on success.
                        case 7:
                            CloseMessageBox();
                            EnableView(true);
                            SwitchApplicationMode(mCurSelMode);
                            break;
                        case (int)SDKInvokeProxy.Enm_InvokeType.Asy_Reset:
                        case (int)SDKInvokeProxy.Enm_InvokeType.Asy_ReUpgrade:
                            CloseMessageBox();
                            EnableView(true);
                            SwitchApplicationMode(mCurSelMode);
                            break;
                        case (int)SDKInvokeProxy.Enm_InvokeType.Asy_DownLoad:
                            if (DownloadWnd != null)
                            {
                                DownloadWnd.OnClose();
                            }
                            MessageBoxShow("Download failed! Err = " + ErrorHelper.GetErrorDesp(nParam2));
                            break;
                        case (int)SDKInvokeProxy.Enm_InvokeType.Asy_UpLoad:
                            MessageBoxShow("Upload failed! Err = " + ErrorHelper.GetErrorDesp(nParam2));
                            break;
                        case (int)SDKInvokeProxy.Enm_InvokeType.Asy_Get:
                            MessageBoxShow("Query Template FileList failed! Err = " + ErrorHelper.GetErrorDesp(nParam2));
                            break;
                        case (int)SDKInvokeProxy.Enm_InvokeType.Asy_Select:
                            MessageBoxShow("Select failed! Err = " + ErrorHelper.GetErrorDesp(nParam2));
                            break;
                        default:
                            EnableView(true);
                            break;
                    }
                    Instance.TASK = "No Task";
                    break;
                case (int)EventLevel.FILERECEIVE:
                    // The payload is the string produced in OnSdkCallback, or null for events
                    // other than 12.
                    ParseTemplateList(pParam as string);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Defers the list query through a UIDelayTimer with a value of 100 instead of querying
        /// inside the Select completion handler.
        /// </summary>
        private void DelayUpdateFPDCorrFileStatus()
        {
            UIDelayTimer cmdTimer = new UIDelayTimer(100, new System.Action(() =>
            {
                UpdateFPDCorrFileStatus();
            }));

            cmdTimer.Start();
        }

        /// <summary>
        /// Requests the file list for the type matching the selected tab's position; the list
        /// arrives later as FILERECEIVE. Does nothing when no tabs exist.
        /// </summary>
        private void UpdateFPDCorrFileStatus()
        {
            if (0 == xHWFileList.Items.Count)
            {
                return;
            }

            Enm_FileTypes[] eType = new Enm_FileTypes[] { Enm_FileTypes.Enm_File_Gain, Enm_FileTypes.Enm_File_Defect, Enm_FileTypes.Enm_File_Lag };
            int nRes = SdkInvokeProxy.Invoke((int)SDKInvokeProxy.Enm_InvokeType.Asy_Get, (int)eType[xHWFileList.SelectedIndex]);
            if (1 != nRes)
            {
                return;
            }
        }

        /// <summary>
        /// Copies the detector's offset, gain and defect validity states, as text, into the
        /// selected mode row. Example: state 3 shows "invalid", and states 1 and 2 both show
        /// "valid". Without a selected mode nothing is written.
        /// </summary>
        public void UpdateTemplateFileValidityState()
        {
            ModeList mode = ModeCombox.SelectedItem as ModeList;
            if(null == mode)
            {
                return;
            }
            int nOffsetState = instance.Prop_Attr_OffsetValidityState;
            int nGainState = instance.Prop_Attr_GainValidityState;
            int nDefectState = instance.Prop_Attr_DefectValidityState;
            mode.Mode.OffsetValidity = templateStateInfo[nOffsetState];
            mode.Mode.GainValidity = templateStateInfo[nGainState];
            mode.Mode.DefectValidity = templateStateInfo[nDefectState];
        }

        /// <summary>
        /// Forwards text to the host through MessageNotifyProxy; without a subscriber the message
        /// is dropped.
        /// </summary>
        private void MessageNotify(string info)
        {
            if (null != MessageNotifyProxy)
            {
                MessageNotifyProxy(info);
            }
        }

        /// <summary>
        /// Disabling the whole control blocks every button while a task runs; mbCanExit follows the
        /// same flag, so Exit refuses until the task ends.
        /// </summary>
        private void EnableView(bool bEnable)
        {
            this.IsEnabled = bEnable;
            mbCanExit = bEnable;
        }

        /// <summary>
        /// The main window owns the message box, so the box is modal to it.
        /// </summary>
        private void MessageBoxShow(string content)
        {
            System.Windows.MessageBox.Show(System.Windows.Application.Current.MainWindow, content);
        }

        /// <summary>
        /// Shows a progress dialog that calls CurTaskTimeOut when TaskTimeoutSeconds elapse before
        /// CloseMessageBox stops it.
        /// </summary>
        protected void ShowMessageBox(string title, string content)
        {
            MessageBoxTimer = new DlgTaskTimeOut(title, content, TaskTimeoutSeconds, null, new System.Action(CurTaskTimeOut));
            MessageBoxTimer.RunTask();
        }

        private void CurTaskTimeOut()
        {
            MessageBoxShow("Current task Timeout !");
        }

        /// <summary>
        /// Calling it again after the dialog is gone does nothing, because the reference is
        /// cleared.
        /// </summary>
        protected void CloseMessageBox()
        {
            if (null != MessageBoxTimer)
            {
                MessageBoxTimer.StopTask();
                MessageBoxTimer = null;
            }
        }

        /// <summary>
        /// Re-enables the page and allows leaving it after the detector reconnects.
        /// </summary>
        public void NotifyReconnected()
        {
            EnableView(true);
        }

        /// <summary>
        /// Removes the SDK callback subscription from the current Instance.
        /// </summary>
        public void OnClose()
        {
            Instance.UnSubscribeCBEvent(OnSdkCallback);
        }

        /// <summary>
        /// The setter stores the detector and, for non-null values, creates the ProcessEvent
        /// delegate once and subscribes OnSdkCallback. Assigning null only clears the field.
        /// </summary>
        public virtual Detector Instance
        {
            get
            {
                return instance;
            }
            set
            {
                instance = value;
                if (null == instance)
                {
                    return;
                }
                if (null == SdkEventHandler)
                {
                    SdkEventHandler = new SdkCallbackEventHandler_WithImgParam(ProcessEvent);
                }
                instance.SubscribeCBEvent(OnSdkCallback);
            }
        }

        /// <summary>
        /// Returns whether the page may be left. The reminder is shown only when a task is running
        /// and the page is not visible.
        /// </summary>
        public bool Exit()
        {
            if (!mbCanExit && Visibility.Visible != this.Visibility)
            {
                MessageBoxShow("Please finish or abort current task!");
            }
            return mbCanExit;
        }

        /// <summary>
        /// Entering the page needs no preparation and is always allowed.
        /// </summary>
        public bool Enter()
        {
            return true;
        }
    }
}
