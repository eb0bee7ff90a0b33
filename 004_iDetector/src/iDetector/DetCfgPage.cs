/*
 * Builds and drives a WPF settings page for one connected detector: a list of attribute editors,
 * sensor and shock rows, and command buttons whose visibility depends on the product number and an
 * authority mask. The page is built the first time it becomes visible, after a background thread
 * has prepared enum view data under the same lock. Buttons send commands through SDKInvokeProxy,
 * and when a call returns 1 the page disables itself and waits. SDK callbacks without a pointer
 * payload are queued to the UI thread into ProcessEvent, which fills sensor values, updates
 * progress dialogs and re-enables the page. Attribute writes must first pass AcceptAll and, for
 * one product, MammoCheck.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Threading;
using System.Runtime.InteropServices;

namespace iDetector
{
    public partial class DetCfgPage : System.Windows.Controls.UserControl, IDetSubPage
    {
        /// <summary>
        /// Subscribers of MessageNotifyProxy; the add and remove accessors combine and remove
        /// delegates on this field by hand, and MessageNotify invokes whatever is left.
        /// </summary>
        private SubPageMessageHandler _messageNotifyHandler;
        public event SubPageMessageHandler MessageNotifyProxy { add { _messageNotifyHandler = (SubPageMessageHandler)Delegate.Combine(_messageNotifyHandler, value); } remove { _messageNotifyHandler = (SubPageMessageHandler)Delegate.Remove(_messageNotifyHandler, value); } }
        /// <summary>
        /// Created in InitPanelWidget, so every button handler and every sensor read or write
        /// depends on the panel having been built first.
        /// </summary>
        private SDKInvokeProxy SdkInvokeProxy;
        /// <summary>
        /// Timed dialog opened by ShowMessageBox; CloseMessageBox stops it and clears the field
        /// when a command finishes.
        /// </summary>
        private DlgTaskTimeOut MessageBoxTimer = null;
        /// <summary>
        /// Target of the Dispatcher.BeginInvoke call in OnSdkCallback. InitPanelWidget assigns
        /// ProcessEvent to this field directly, which replaces anything combined through
        /// SdkEventHandler before that point.
        /// </summary>
        private SdkCallbackEventHandler_WithImgParam _sdkEventHandler;
        private event SdkCallbackEventHandler_WithImgParam SdkEventHandler
        {
            add
            {
                _sdkEventHandler = (SdkCallbackEventHandler_WithImgParam)Delegate.Combine(_sdkEventHandler, value);
            }
            remove
            {
                _sdkEventHandler = (SdkCallbackEventHandler_WithImgParam)Delegate.Remove(_sdkEventHandler, value);
            }
        }

        public bool bHandled { get; set; }
        /// <summary>
        /// Set once, inside the lock in InitPanel; it keeps the widget build from running again on
        /// later visibility changes.
        /// </summary>
        private bool bInited = false;
        /// <summary>
        /// Mirrors IsEnabled through EnableView and is what Exit returns, so the host cannot leave
        /// the page while a command is pending. Starts true in the constructor.
        /// </summary>
        private bool bCanExit { get; set; }
        private Detector _det = null;
        /// <summary>
        /// Positive read and write attribute IDs gathered by AddItem. OnIsVisibleChanged adds
        /// references to them in the detector's AttrChangingMonitor while the page is shown and
        /// releases them when it is hidden.
        /// </summary>
        private List<int> _monitorAttrs = null;
        /// <summary>
        /// Assigning the detector also starts LoadLocalEnumAttrMgr, so the enum view data starts
        /// loading before the page first becomes visible and calls InitPanel.
        /// </summary>
        public virtual Detector Instance
        {
            set
            {
                _det = value;
                LoadLocalEnumAttrMgr();
            }
            get { return _det; }
        }
        /// <summary>
        /// Shock and time controls created in code by AddSeneorItem, all collapsed at first;
        /// InitPanelWidget shows some of them depending on the product and the authority mask.
        /// </summary>
        private Button btnReadShockLog;
        private Button btnClearShockLog;
        private Button btnSetTimeShock;
        private Button btnGetTimeShock;
        private Button btnWriteShockThreshold;
        private Button btnReadHallSensor;
        private Label labSetTimeShock;
        private Label labReadShockLog;
        /// <summary>
        /// Seconds the dialog started by ShowMessageBox waits before CurTaskTimeOut reports a
        /// timeout.
        /// </summary>
        private int TaskTimeoutSeconds = 10;
        /// <summary>
        /// Shared by the enum view loading thread and InitPanel, so the panel is never built while
        /// that data is still loading.
        /// </summary>
        private object LoadPanelLocker;
        /// <summary>
        /// Six threshold rows that all read with the same command ID and are shown only when the
        /// authority mask allows. ProcessEvent fills them and btnWriteShockThreshold_Click reads
        /// them.
        /// </summary>
        private CtrSensorEditor itemLwRiskShockThreshold;
        private CtrSensorEditor itemMiRiskShockThreshold;
        private CtrSensorEditor itemHiRiskShockThreshold;
        private CtrSensorEditor itemS2LRiskShockThreshold;
        private CtrSensorEditor itemL2MRiskShockThreshold;
        private CtrSensorEditor itemM2HRiskShockThreshold;
        /// <summary>
        /// Battery rows exist only for the products listed in AddSeneorItem; for others they stay
        /// null, and ProcessEvent checks for null before writing to them.
        /// </summary>
        private CtrSensorEditor itemBattery1;
        private CtrSensorEditor itemBattery2;
        /// <summary>
        /// Started by Button_Click_Reset with the timeout from GetResetTimeoutSeconds and stopped
        /// when ProcessEvent receives a Reset event.
        /// </summary>
        private ResetProgress resetProgress;
        public DetCfgPage()
        {
            InitializeComponent();
            // In the designer the constructor returns here, so no visibility hook is attached and
            // neither the list nor the lock object is created.
            if (System.ComponentModel.DesignerProperties.GetIsInDesignMode(this)) return;
            bCanExit = true;
            // The panel is built on first display rather than here, because Instance is assigned
            // after construction and the build reads it throughout.
            IsVisibleChanged += OnIsVisibleChanged;
            _monitorAttrs = new List<int>();
            LoadPanelLocker = new object();
        }

        /// <summary>
        /// Each assignment to Instance starts a new thread. The thread holds LoadPanelLocker while
        /// the enum view manager is initialised from the product number and work directory, so an
        /// InitPanel call arriving meanwhile blocks until it is done.
        /// </summary>
        private void LoadLocalEnumAttrMgr()
        {
            new Thread(new ThreadStart(() =>
                {
                    lock (LoadPanelLocker)
                    {
                        AttrVisibilityManager.EnumAttrViewManager.InitEnumAttrViewManager(Instance.Prop_Cfg_ProductNo, Instance.Prop_Attr_WorkDir);
                    }
                })).Start();
        }

        /// <summary>
        /// bInited is checked before the lock is taken and set inside it. Callers come from
        /// OnIsVisibleChanged on the UI thread, so the first visible event builds the widgets and
        /// every later one returns at once.
        /// </summary>
        private void InitPanel()
        {
            if (true == bInited) return;

            lock (LoadPanelLocker)
            {
                bInited = true;
                // Runs while the lock is still held, so the loader thread cannot start over the
                // enum data in the middle of the build.
                InitPanelWidget();
            }
        }

        /// <summary>
        /// Builds the editors, sensor rows and buttons, then sets visibility per product. Order
        /// matters here. SdkInvokeProxy and _sdkEventHandler are set before any button can act.
        /// AddSeneorItem must run before the switch, because the switch changes controls that it
        /// creates. The tab visibility chosen in the switch decides which sub pages get Init
        /// afterwards.
        /// </summary>
        private void InitPanelWidget()
        {
            int nAttrAuth = 0;
            SdkInterface.GetAuthority(ref nAttrAuth);
            // The mask tested in the switch below is taken from Instance.Prop_Attr_Authority,
            // assigned after the GetAuthority call.
            nAttrAuth = Instance.Prop_Attr_Authority;
            // Registers OnSdkCallback with the detector; OnClose removes it again.
            _det.SubscribeCBEvent(OnSdkCallback);
            // The proxy is bound to this detector and to a shell built on the main window.
            SdkInvokeProxy = new SDKInvokeProxy(_det, new Shell(Application.Current.MainWindow));
            _sdkEventHandler = new SdkCallbackEventHandler_WithImgParam(ProcessEvent);

            // An entry with ReadAttrID 0 is a section heading and becomes a disabled text box;
            // every other entry becomes an editor row, in list order.
            List<AttrItem> _list = DetectorParamsFactory.LoadAttr(Instance);
            foreach (AttrItem item in _list)
            {
                if (item.ReadAttrID == 0)
                {
                    AddGroupDescription(item.Label);
                    continue;
                }
                AddItem(item.Label, item.ReadAttrID, item.WriteAttrID, item.IsBooleanVal);

            }
            AddFPGADebugItem();
            AddSeneorItem();
            // The product number decides which command buttons and tabs are shown. Three authority
            // tests repeat through the cases. A nonzero Shock bit shows the time sync label and
            // buttons. A nonzero ShockThreshold bit shows the threshold rows together with the
            // time controls. A mask equal to int.MaxValue shows the rows plus the write threshold
            // and clear log buttons. int.MaxValue has every bit except the sign bit set, so it
            // also passes both bit tests.
            switch ((Enm_ProdType)Instance.Prop_Attr_UROM_ProductNo)
            {
                case Enm_ProdType.UIS2430_L_B2_DF_5250:
                case Enm_ProdType.UIS2430F_L_C2_DF_5250:
                case Enm_ProdType.UIS2730_A2_DA_5040:
                case Enm_ProdType.UIS2430_L_D2_DH:

                    // These products hide binning but show upload log and the shock log read
                    // controls; none of them shows the recover parameter button.
                    xSetBinningBtn.Visibility = System.Windows.Visibility.Collapsed;
                    xUploadLog.Visibility = System.Windows.Visibility.Visible;
                    labReadShockLog.Visibility = System.Windows.Visibility.Visible;
                    btnReadShockLog.Visibility = System.Windows.Visibility.Visible;

                    // Only the time sync and RTC read controls depend on the Shock bit here; the
                    // shock log read button is shown for these products regardless of the mask.
                    if ((nAttrAuth & (int)FpdCustomAttribute_Priority.Shock) != 0)
                    {
                        btnSetTimeShock.Visibility = System.Windows.Visibility.Visible;
                        labSetTimeShock.Visibility = System.Windows.Visibility.Visible;
                        btnGetTimeShock.Visibility = System.Windows.Visibility.Visible;
                    }
                    break;

                case Enm_ProdType.UIS2530_A1_PX:
                case Enm_ProdType.MILAGRO3543_V2_RENRITO:
                    xSetBinningBtn.Visibility = System.Windows.Visibility.Collapsed;
                    xUploadLog.Visibility = System.Windows.Visibility.Visible;
                    labReadShockLog.Visibility = System.Windows.Visibility.Visible;
                    btnReadShockLog.Visibility = System.Windows.Visibility.Visible;
                    xRecoverParam.Visibility = System.Windows.Visibility.Visible;

                    // With the full mask, the threshold rows appear along with the write threshold
                    // and clear log buttons; the bit test that follows can add the time controls
                    // on top.
                    if (int.MaxValue == nAttrAuth)
                    {
                        itemLwRiskShockThreshold.Visibility = System.Windows.Visibility.Visible;
                        itemMiRiskShockThreshold.Visibility = System.Windows.Visibility.Visible;
                        itemHiRiskShockThreshold.Visibility = System.Windows.Visibility.Visible;
                        itemS2LRiskShockThreshold.Visibility = System.Windows.Visibility.Visible;
                        itemL2MRiskShockThreshold.Visibility = System.Windows.Visibility.Visible;
                        itemM2HRiskShockThreshold.Visibility = System.Windows.Visibility.Visible;
                        btnWriteShockThreshold.Visibility = System.Windows.Visibility.Visible;
                        btnClearShockLog.Visibility = System.Windows.Visibility.Visible;
                    }
                    // The threshold bit alone shows the rows and the time controls, but neither
                    // the write threshold button nor the clear log button.
                    if ((nAttrAuth & (int)FpdCustomAttribute_Priority.ShockThreshold) != 0)
                    {
                        itemLwRiskShockThreshold.Visibility = System.Windows.Visibility.Visible;
                        itemMiRiskShockThreshold.Visibility = System.Windows.Visibility.Visible;
                        itemHiRiskShockThreshold.Visibility = System.Windows.Visibility.Visible;
                        itemS2LRiskShockThreshold.Visibility = System.Windows.Visibility.Visible;
                        itemL2MRiskShockThreshold.Visibility = System.Windows.Visibility.Visible;
                        itemM2HRiskShockThreshold.Visibility = System.Windows.Visibility.Visible;
                        btnSetTimeShock.Visibility = System.Windows.Visibility.Visible;
                        labSetTimeShock.Visibility = System.Windows.Visibility.Visible;
                        btnGetTimeShock.Visibility = System.Windows.Visibility.Visible;
                    }
                    break;
                case Enm_ProdType.UIS2530_B2_A:
                case Enm_ProdType.UIS3021_A1_A:
                case Enm_ProdType.UIS1621_A2:
                    xSetBinningBtn.Visibility = System.Windows.Visibility.Collapsed;
                    xUploadLog.Visibility = System.Windows.Visibility.Visible;
                    // These products show upload log and recover, but explicitly collapse the
                    // shock log read label and button.
                    labReadShockLog.Visibility = System.Windows.Visibility.Collapsed;
                    btnReadShockLog.Visibility = System.Windows.Visibility.Collapsed;
                    xRecoverParam.Visibility = System.Windows.Visibility.Visible;

                    if ((nAttrAuth & (int)FpdCustomAttribute_Priority.Shock) != 0)
                    {
                        btnSetTimeShock.Visibility = System.Windows.Visibility.Visible;
                        labSetTimeShock.Visibility = System.Windows.Visibility.Visible;
                        btnGetTimeShock.Visibility = System.Windows.Visibility.Visible;
                    }
                    break;
                case Enm_ProdType.Flat415DA:
                case Enm_ProdType.UIS2430_B2_PHD:
                    xSetBinningBtn.Visibility = System.Windows.Visibility.Collapsed;
                    xUploadLog.Visibility = System.Windows.Visibility.Visible;
                    labReadShockLog.Visibility = System.Windows.Visibility.Visible;
                    btnReadShockLog.Visibility = System.Windows.Visibility.Visible;
                    xRecoverParam.Visibility = System.Windows.Visibility.Visible;

                    // Called only for these two models here. For models not listed in the switch,
                    // AddSeneorItem adds the hall sensor when the product configuration enables
                    // it. Added after AddSeneorItem's handler loops, so its read handler is joined here.
                    AddHallSensor().ReadHandler += ReadSensorValue;
                    // Same full mask and threshold bit tests as in the group above.
                    if (int.MaxValue == nAttrAuth)
                    {
                        itemLwRiskShockThreshold.Visibility = System.Windows.Visibility.Visible;
                        itemMiRiskShockThreshold.Visibility = System.Windows.Visibility.Visible;
                        itemHiRiskShockThreshold.Visibility = System.Windows.Visibility.Visible;
                        itemS2LRiskShockThreshold.Visibility = System.Windows.Visibility.Visible;
                        itemL2MRiskShockThreshold.Visibility = System.Windows.Visibility.Visible;
                        itemM2HRiskShockThreshold.Visibility = System.Windows.Visibility.Visible;
                        btnWriteShockThreshold.Visibility = System.Windows.Visibility.Visible;
                        btnClearShockLog.Visibility = System.Windows.Visibility.Visible;
                    }
                    if ((nAttrAuth & (int)FpdCustomAttribute_Priority.ShockThreshold) != 0)
                    {
                        itemLwRiskShockThreshold.Visibility = System.Windows.Visibility.Visible;
                        itemMiRiskShockThreshold.Visibility = System.Windows.Visibility.Visible;
                        itemHiRiskShockThreshold.Visibility = System.Windows.Visibility.Visible;
                        itemS2LRiskShockThreshold.Visibility = System.Windows.Visibility.Visible;
                        itemL2MRiskShockThreshold.Visibility = System.Windows.Visibility.Visible;
                        itemM2HRiskShockThreshold.Visibility = System.Windows.Visibility.Visible;
                        btnSetTimeShock.Visibility = System.Windows.Visibility.Visible;
                        labSetTimeShock.Visibility = System.Windows.Visibility.Visible;
                        btnGetTimeShock.Visibility = System.Windows.Visibility.Visible;
                    }
                    break;
                case Enm_ProdType.uis1616q_b1:
                case Enm_ProdType.UIS2530_A1_SE:
                case Enm_ProdType.UIS1616W_B2_A:
                case Enm_ProdType.UIS1415T_B1_PO:
                case Enm_ProdType.UIS1214Q_C1_SELRITIX_B1:
                case Enm_ProdType.UIS1814Q_A3_B1:
                case Enm_ProdType.VeneziaS1012_A1_B:
                case Enm_ProdType.UIS1815Q_A3_B1:

                    // This group gets only the binning, upload log and time controls: no recover
                    // button and no shock log controls.
                    xSetBinningBtn.Visibility = System.Windows.Visibility.Collapsed;
                    xUploadLog.Visibility = System.Windows.Visibility.Visible;
                    if ((nAttrAuth & (int)FpdCustomAttribute_Priority.Shock) != 0)
                    {
                        btnSetTimeShock.Visibility = System.Windows.Visibility.Visible;
                        labSetTimeShock.Visibility = System.Windows.Visibility.Visible;
                        btnGetTimeShock.Visibility = System.Windows.Visibility.Visible;
                    }
                    break;

                case Enm_ProdType.UIS1414P_B1_D:
                case Enm_ProdType.UIS1414P_B1_C:
                case Enm_ProdType.UIS1717W_B3_A:
                case Enm_ProdType.UIS1414P_B2_ML:
                case Enm_ProdType.UIS1616P_B3_PHD:
                    xSetBinningBtn.Visibility = System.Windows.Visibility.Collapsed;
                    xUploadLog.Visibility = System.Windows.Visibility.Visible;
                    xRecoverParam.Visibility = System.Windows.Visibility.Visible;
                    // Here the shock log read button is shown without its explanatory label.
                    btnReadShockLog.Visibility = System.Windows.Visibility.Visible;
                    if ((nAttrAuth & (int)FpdCustomAttribute_Priority.Shock) != 0)
                    {
                        btnSetTimeShock.Visibility = System.Windows.Visibility.Visible;
                        labSetTimeShock.Visibility = System.Windows.Visibility.Visible;
                        btnGetTimeShock.Visibility = System.Windows.Visibility.Visible;
                    }
                    if (int.MaxValue == nAttrAuth)
                    {
                        itemLwRiskShockThreshold.Visibility = System.Windows.Visibility.Visible;
                        itemMiRiskShockThreshold.Visibility = System.Windows.Visibility.Visible;
                        itemHiRiskShockThreshold.Visibility = System.Windows.Visibility.Visible;
                        itemS2LRiskShockThreshold.Visibility = System.Windows.Visibility.Visible;
                        itemL2MRiskShockThreshold.Visibility = System.Windows.Visibility.Visible;
                        itemM2HRiskShockThreshold.Visibility = System.Windows.Visibility.Visible;
                        btnWriteShockThreshold.Visibility = System.Windows.Visibility.Visible;
                        btnClearShockLog.Visibility = System.Windows.Visibility.Visible;
                    }
                    if ((nAttrAuth & (int)FpdCustomAttribute_Priority.ShockThreshold) != 0)
                    {
                        itemLwRiskShockThreshold.Visibility = System.Windows.Visibility.Visible;
                        itemMiRiskShockThreshold.Visibility = System.Windows.Visibility.Visible;
                        itemHiRiskShockThreshold.Visibility = System.Windows.Visibility.Visible;
                        itemS2LRiskShockThreshold.Visibility = System.Windows.Visibility.Visible;
                        itemL2MRiskShockThreshold.Visibility = System.Windows.Visibility.Visible;
                        itemM2HRiskShockThreshold.Visibility = System.Windows.Visibility.Visible;
                        btnSetTimeShock.Visibility = System.Windows.Visibility.Visible;
                        labSetTimeShock.Visibility = System.Windows.Visibility.Visible;
                        btnGetTimeShock.Visibility = System.Windows.Visibility.Visible;
                    }
                    // This check inside the shared case singles out one product whose Wi-Fi tab is
                    // collapsed.
                    if((int)Enm_ProdType.UIS1717W_B3_A==Instance.Prop_Attr_UROM_ProductNo)
                    {
                        _wifiTab.Visibility = System.Windows.Visibility.Collapsed;
                    }
                    break;
                case Enm_ProdType.UIS1414P_B1_HQ:
                case Enm_ProdType.uis1616q_b2_k:
                case Enm_ProdType.UIS1414P_B1_BP:
                case Enm_ProdType.UIS1616P_B2_PHD:
                case Enm_ProdType.UIS1214P_C1_EX:
                case Enm_ProdType.UIS1214Q_F2_Th:
                case Enm_ProdType.UIS1214P_C1_GE:
                    // Upload log, recover and the time controls, with no shock log or threshold
                    // controls.
                    xSetBinningBtn.Visibility = System.Windows.Visibility.Collapsed;
                    xUploadLog.Visibility = System.Windows.Visibility.Visible;
                    xRecoverParam.Visibility = System.Windows.Visibility.Visible;
                    if ((nAttrAuth & (int)FpdCustomAttribute_Priority.Shock) != 0)
                    {
                        btnSetTimeShock.Visibility = System.Windows.Visibility.Visible;
                        labSetTimeShock.Visibility = System.Windows.Visibility.Visible;
                        btnGetTimeShock.Visibility = System.Windows.Visibility.Visible;
                    }
                    break;
                case Enm_ProdType.UIS1616P_B2_A:
                case Enm_ProdType.MILAGRO3543_V1_PAN:
                    xSetBinningBtn.Visibility = System.Windows.Visibility.Collapsed;
                    xUploadLog.Visibility = System.Windows.Visibility.Visible;
                    xRecoverParam.Visibility = System.Windows.Visibility.Visible;
                    if ((nAttrAuth & (int)FpdCustomAttribute_Priority.Shock) != 0)
                    {
                        btnSetTimeShock.Visibility = System.Windows.Visibility.Visible;
                        labSetTimeShock.Visibility = System.Windows.Visibility.Visible;
                        btnGetTimeShock.Visibility = System.Windows.Visibility.Visible;
                    }
                    break;
                case Enm_ProdType.UIS2530_A3_PX:
                    xSetBinningBtn.Visibility = System.Windows.Visibility.Collapsed;
                    xUploadLog.Visibility = System.Windows.Visibility.Visible;
                    xRecoverParam.Visibility = System.Windows.Visibility.Visible;
                    if ((nAttrAuth & (int)FpdCustomAttribute_Priority.Shock) != 0)
                    {
                        btnSetTimeShock.Visibility = System.Windows.Visibility.Visible;
                        labSetTimeShock.Visibility = System.Windows.Visibility.Visible;
                        btnGetTimeShock.Visibility = System.Windows.Visibility.Visible;
                    }
                    break;
                case Enm_ProdType.Venu1717X:
                case Enm_ProdType.UIS1214Q_B1_B:
                case Enm_ProdType.UIS1214_C1_JV:
                case Enm_ProdType.UIS1717_C2_B:
                case Enm_ProdType.UIS2430_B2_DB_Pellelin:
                    // Collapsing the Wi-Fi tab here means xWifiPage.Init is skipped below.
                    _wifiTab.Visibility = System.Windows.Visibility.Collapsed;
                    xSetBinningBtn.Visibility = System.Windows.Visibility.Collapsed;
                    xUploadLog.Visibility = System.Windows.Visibility.Visible;
                    if ((nAttrAuth & (int)FpdCustomAttribute_Priority.Shock) != 0)
                    {
                        btnSetTimeShock.Visibility = System.Windows.Visibility.Visible;
                        labSetTimeShock.Visibility = System.Windows.Visibility.Visible;
                        btnGetTimeShock.Visibility = System.Windows.Visibility.Visible;
                    }
                    break;

                case Enm_ProdType.UIS1414P_B1_P:
                    // Hidden keeps the tab's layout space, unlike Collapsed; in either case the
                    // Visible checks below skip Init for these pages.
                    _imagesTab.Visibility = Visibility.Hidden;
                    _wifiTab.Visibility = Visibility.Hidden;
                    break;

                case Enm_ProdType.VeneziaV1317_B1:
                    _imagesTab.Visibility = Visibility.Hidden;
                    _wifiTab.Visibility = Visibility.Hidden;
                    _sensorTab.Visibility = Visibility.Hidden;
                    break;
                default:
                    // Products not listed above use the product configuration file. If one exists,
                    // each tab follows IsDetPageButtonVisible for its own name; without one, the
                    // images and Wi-Fi tabs are hidden and the sensor tab keeps the visibility set
                    // in markup.
                    if (AttrVisibilityManager.VisibilityManager.Instance.IsProductCfgExisted(Instance.Prop_Attr_UROM_ProductNo))
                    {
                        _imagesTab.Visibility = AttrVisibilityManager.VisibilityManager.Instance.IsDetPageButtonVisible(Instance, _imagesTab.Name) ? Visibility.Visible : Visibility.Collapsed;
                        _wifiTab.Visibility = AttrVisibilityManager.VisibilityManager.Instance.IsDetPageButtonVisible(Instance, _wifiTab.Name) ? Visibility.Visible : Visibility.Collapsed;
                        _sensorTab.Visibility = AttrVisibilityManager.VisibilityManager.Instance.IsDetPageButtonVisible(Instance, _sensorTab.Name) ? Visibility.Visible : Visibility.Collapsed;
                    }
                    else
                    {
                        _imagesTab.Visibility = Visibility.Hidden;
                        _wifiTab.Visibility = Visibility.Hidden;
                    }
                    break;
            }

            // Sub pages are initialised only when their tab ended up Visible, so a page whose tab
            // is hidden never receives the detector.
            if (_wifiTab.Visibility == Visibility.Visible)
            {
                xWifiPage.Init(Instance);
            }

            if (_imagesTab.Visibility == Visibility.Visible)
            {
                xImagesPage.Init(Instance);
            }

            // Kept outside the switch so this product also loses the write RAM button.
            if (Instance.Prop_Attr_UROM_ProductNo == (uint)Enm_ProdType.VeneziaV1317_B1)
            {
                xWriteRAMBtn.Visibility = System.Windows.Visibility.Collapsed;
            }
            // Enables the page, sets bCanExit and clears the task text as if a command had just
            // finished.
            EnableView(true);
        }

        private void AddFPGADebugItem()
        {
        }
        /// <summary>
        /// Shows the attribute's metadata in xAttrInfoBlock when the mouse enters an editor row.
        /// The type line holds the enum type name when bIsEnum is 1, and the numeric data type
        /// otherwise.
        /// </summary>
        private void PromptAttrInfo(int attrId)
        {
            AttrInfo attrInfo = new AttrInfo();
            SdkInterface.GetAttrInfo(Instance.ID, attrId, ref attrInfo);
            xAttrInfoBlock.Text = string.Format("name: {0}\ntype: {1}\nuint: {2}\nrange: [{3}, {4}]\ndesp: {5}",
                attrInfo.strName,
                (attrInfo.bIsEnum == 1) ? attrInfo.strEnumTypeName : attrInfo.nDataType.ToString(),
                attrInfo.strUnit,
                attrInfo.fMinValue,
                attrInfo.fMaxValue,
                attrInfo.strDescription);
        }

        /// <summary>
        /// Column widths follow the IDs. The label column is 200 unless the label is empty. The
        /// read column is 0 when nReadAttrID is 0, 370 when nWriteAttrID is negative and 180
        /// otherwise. The editor column is 190 only for a positive write ID. Example: read 5 with
        /// write -1 gives 200/370/0, while read 5 with write 6 gives 200/180/190.
        /// </summary>
        private CtrAttrEditor AddItem(string strLabel, int nReadAttrID, int nWriteAttrID, bool bIsBooleanVal=false)
        {
            CtrAttrEditor attr = new CtrAttrEditor(strLabel, nReadAttrID, nWriteAttrID, _det);
            attr.MouseEnterEvent += PromptAttrInfo;
            attr.Height = 32;
            AttrEditorStyle style = new AttrEditorStyle
            {
                nLabelColWidth = string.IsNullOrEmpty(strLabel) ? 0 : 200,
                nReadColWidth = (nReadAttrID == 0) ? (0) : ((nWriteAttrID < 0) ? (370) : (180)),
                nWriteColWidth = 0,
                nEditorColWidth = (nWriteAttrID > 0) ? 190 : 0,
                bCheckBoxForIntType = bIsBooleanVal,
                nBtnColWidth = 0
            };
            attr.SetCtrlStyle(style);
            _attrsPanel.Children.Add(attr);
            // Only positive IDs are monitored, so a zero or negative write ID adds nothing to the
            // list.
            if (nReadAttrID > 0) _monitorAttrs.Add(nReadAttrID);
            if (nWriteAttrID > 0) _monitorAttrs.Add(nWriteAttrID);
            return attr;
        }
        private void AddGroupDescription(string strText)
        {
            // A disabled text box serves as a non-editable heading. The panel loops skip it
            // because it is not a CtrAttrEditor.
            TextBox tb = new TextBox();
            tb.Text = strText;
            tb.IsEnabled = false;
            _attrsPanel.Children.Add(tb);
        }
        /// <summary>
        /// Fills the sensor and shock panels. Temperature and humidity rows are always added,
        /// battery and hall rows depend on the product, and the threshold rows are created
        /// collapsed. Handlers are attached by looping over the panels while they still hold only
        /// CtrSensorEditor rows. The typed foreach casts every child, so the CRC panel, labels and
        /// buttons are added only after both loops.
        /// </summary>
        private void AddSeneorItem()
        {
            CtrSensorEditor t = new CtrSensorEditor("Temperature", SensorType.ReadOnly, 2010);
            CtrSensorEditor h = new CtrSensorEditor("Humidity", SensorType.ReadOnly, 2011);
            _sensorPanel.Children.Add(t);
            _sensorPanel.Children.Add(h);

            switch ((Enm_ProdType)Instance.Prop_Attr_UROM_ProductNo)
            {
                case Enm_ProdType.UIS1717W_B3_A:
                case Enm_ProdType.UIS1616P_B2_A:
                case Enm_ProdType.UIS1414P_B1_D:
                case Enm_ProdType.UIS1616W_B2_A:
                case Enm_ProdType.UIS1414P_B1_C:
                case Enm_ProdType.uis1616q_b1:
                case Enm_ProdType.UIS2530_A1_PX:
                case Enm_ProdType.MILAGRO3543_V2_RENRITO:
                case Enm_ProdType.VeneziaS1012_A1_B:
                case Enm_ProdType.UIS2530_A1_SE:
                case Enm_ProdType.UIS1815Q_A3_B1:
                case Enm_ProdType.uis1616q_b2_k:
                case Enm_ProdType.Flat415DA:
                case Enm_ProdType.MILAGRO3543_V1_PAN:
                case Enm_ProdType.UIS1414P_B1_HQ:
                case Enm_ProdType.UIS1414P_B1_BP:
                case Enm_ProdType.UIS2530_B2_A:
                case Enm_ProdType.UIS2430_B2_PHD:
                case Enm_ProdType.UIS1616P_B2_PHD:
                case Enm_ProdType.UIS1414P_B2_ML:
                case Enm_ProdType.UIS1616P_B3_PHD:
                case Enm_ProdType.UIS3021_A1_A:
                case Enm_ProdType.UIS1621_A2:
                case Enm_ProdType.UIS1214P_C1_EX:
                case Enm_ProdType.UIS1214Q_F2_Th:
                case Enm_ProdType.UIS1214P_C1_GE:
                    // Every product in this group gets one battery row; ProcessEvent updates it on
                    // Electricity events through the field, not by looking it up by command.
                    itemBattery1 = new CtrSensorEditor("Battery", SensorType.ReadOnly, 2017);
                    _sensorPanel.Children.Add(itemBattery1);
                    break;
                case Enm_ProdType.UIS2530_A3_PX:
                    // Both rows use the same read command. ProcessEvent fills them from the first
                    // and second battery properties respectively.
                    itemBattery1 = new CtrSensorEditor("Battery1", SensorType.ReadOnly, 2017);
                    _sensorPanel.Children.Add(itemBattery1);
                    itemBattery2 = new CtrSensorEditor("Battery2", SensorType.ReadOnly, 2017);
                    _sensorPanel.Children.Add(itemBattery2);
                    break;
                default:
                    // A hall row is added only when a product configuration exists and it enables
                    // the EnableHallSensor entry; the handler loop below then connects the row.
                    if (AttrVisibilityManager.VisibilityManager.Instance.IsProductCfgExisted(Instance.Prop_Attr_UROM_ProductNo) && AttrVisibilityManager.VisibilityManager.Instance.IsDetPageButtonVisible(Instance,"EnableHallSensor"))
                    {
                        AddHallSensor();
                    }
                    break;
            }

            // Threshold rows go into the shock panel collapsed, and InitPanelWidget reveals them.
            // All six read with the same command, and ProcessEvent spreads the one result over all
            // of them.
            itemHiRiskShockThreshold = new CtrSensorEditor("HiRisk Thres", SensorType.ReadInput, 2016);
            itemHiRiskShockThreshold.Visibility = System.Windows.Visibility.Collapsed;
            _shockPanel.Children.Add(itemHiRiskShockThreshold);
            itemMiRiskShockThreshold = new CtrSensorEditor("MiRisk Thres", SensorType.ReadInput, 2016);
            itemMiRiskShockThreshold.Visibility = System.Windows.Visibility.Collapsed;
            _shockPanel.Children.Add(itemMiRiskShockThreshold);
            itemLwRiskShockThreshold = new CtrSensorEditor("LwRisk Thres", SensorType.ReadInput, 2016);
            itemLwRiskShockThreshold.Visibility = System.Windows.Visibility.Collapsed;
            _shockPanel.Children.Add(itemLwRiskShockThreshold);

            itemM2HRiskShockThreshold = new CtrSensorEditor("M2HRisk Thres", SensorType.ReadInput, 2016);
            itemM2HRiskShockThreshold.Visibility = System.Windows.Visibility.Collapsed;
            _shockPanel.Children.Add(itemM2HRiskShockThreshold);
            itemL2MRiskShockThreshold = new CtrSensorEditor("L2MRisk Thres", SensorType.ReadInput, 2016);
            itemL2MRiskShockThreshold.Visibility = System.Windows.Visibility.Collapsed;
            _shockPanel.Children.Add(itemL2MRiskShockThreshold);
            itemS2LRiskShockThreshold = new CtrSensorEditor("S2LRisk Thres", SensorType.ReadInput, 2016);
            itemS2LRiskShockThreshold.Visibility = System.Windows.Visibility.Collapsed;
            _shockPanel.Children.Add(itemS2LRiskShockThreshold);

            // At this point the sensor panel holds only CtrSensorEditor rows, so the cast in the
            // typed foreach always succeeds.
            foreach (CtrSensorEditor item in this._sensorPanel.Children)
            {
                item.ReadHandler += ReadSensorValue;
                item.WriteHandler += WriteSensorValue;
            }

            foreach (CtrSensorEditor item in this._shockPanel.Children)
            {
                item.ReadHandler += ReadSensorValue;
                item.WriteHandler += WriteSensorValue;
            }

            // This call must stay after the two loops. The CRC panel is not a CtrSensorEditor, so
            // the cast in those loops would fail on it.
            AddCRCPlugin();

            // Every button and label built from here on starts collapsed; InitPanelWidget decides
            // which ones to show.
            btnWriteShockThreshold = new Button();
            btnWriteShockThreshold.Margin = new Thickness(10, 10, 0, 0);
            btnWriteShockThreshold.Width = 120;
            btnWriteShockThreshold.Height = 28;
            btnWriteShockThreshold.Content = "Write Shock Threshold";
            btnWriteShockThreshold.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
            btnWriteShockThreshold.Click += btnWriteShockThreshold_Click;
            btnWriteShockThreshold.Visibility = System.Windows.Visibility.Collapsed;
            _shockPanel.Children.Add(btnWriteShockThreshold);

            labReadShockLog = new Label();
            labReadShockLog.Margin = new Thickness(10, 10, 0, 0);
            labReadShockLog.Width = 400;
            labReadShockLog.Height = 28;
            labReadShockLog.Content = "Click following button to display the shock log in product directory";
            labReadShockLog.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
            labReadShockLog.Visibility = System.Windows.Visibility.Collapsed;
            _shockPanel.Children.Add(labReadShockLog);

            btnReadShockLog = new Button();
            btnReadShockLog.Margin = new Thickness(10, 10, 0, 0);
            btnReadShockLog.Width = 120;
            btnReadShockLog.Height = 28;
            btnReadShockLog.Content = "Read Shock Log";
            btnReadShockLog.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
            btnReadShockLog.Click += btnReadShockLog_Click;
            btnReadShockLog.Visibility = System.Windows.Visibility.Collapsed;
            _shockPanel.Children.Add(btnReadShockLog);

            btnClearShockLog = new Button();
            btnClearShockLog.Margin = new Thickness(10, 10, 0, 0);
            btnClearShockLog.Width = 120;
            btnClearShockLog.Height = 28;
            btnClearShockLog.Content = "Clear Shock Log";
            btnClearShockLog.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
            btnClearShockLog.Click += btnClearShockLog_Click;
            btnClearShockLog.Visibility = System.Windows.Visibility.Collapsed;
            _shockPanel.Children.Add(btnClearShockLog);

            // The time sync label and buttons go into the sensor panel, not the shock panel, and
            // are added after the handler loops.
            labSetTimeShock = new Label();
            labSetTimeShock.Margin = new Thickness(10, 10, 0, 0);
            labSetTimeShock.Width = 360;
            labSetTimeShock.Height = 28;
            labSetTimeShock.Content = "Click following button to set FPD time, which is based on PC time:";
            labSetTimeShock.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
            labSetTimeShock.Visibility = System.Windows.Visibility.Collapsed;
            _sensorPanel.Children.Add(labSetTimeShock);

            btnSetTimeShock = new Button();
            btnSetTimeShock.Margin = new Thickness(10, 10, 0, 0);
            btnSetTimeShock.Width = 120;
            btnSetTimeShock.Height = 28;
            btnSetTimeShock.Content = "Sync Time";
            btnSetTimeShock.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
            btnSetTimeShock.Click += btnSetTimeShock_Click;
            btnSetTimeShock.Visibility = System.Windows.Visibility.Collapsed;
            _sensorPanel.Children.Add(btnSetTimeShock);

            btnGetTimeShock = new Button();
            btnGetTimeShock.Margin = new Thickness(10, 10, 0, 0);
            btnGetTimeShock.Width = 120;
            btnGetTimeShock.Height = 28;
            btnGetTimeShock.Content = "Read RTC Time";
            btnGetTimeShock.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
            btnGetTimeShock.Click += btnGetTimeShock_Click;
            btnGetTimeShock.Visibility = System.Windows.Visibility.Collapsed;
            _sensorPanel.Children.Add(btnGetTimeShock);
            {
                // The work directory is joined directly to the file name, so it has to end with a
                // path separator. A ShipModeCtrl_Enable value above 0 in the WorkFlow section
                // shows the ship mode panel; otherwise the panel keeps the visibility set in
                // markup.
                string cfg_path = Instance.Prop_Attr_WorkDir + "iDetectorConfig.ini";
                {
                    UInt32 enableShipModeVendorCtrl = IniParser.GetPrivateProfileInt("WorkFlow", "ShipModeCtrl_Enable", 0, cfg_path);
                    if (enableShipModeVendorCtrl > 0)
                    {
                        _shipModePanel.Visibility = Visibility.Visible;
                    }
                }
            }
        }

        /// <summary>
        /// Adds the voltage CRC panel to the sensor panel only when the authority mask, taken from
        /// Instance.Prop_Attr_Authority, has the Shock bit set.
        /// </summary>
        private void AddCRCPlugin()
        {
            int nAttrAuth = 0;
            SdkInterface.GetAuthority(ref nAttrAuth);
            nAttrAuth = Instance.Prop_Attr_Authority;

            if ((nAttrAuth & (int)FpdCustomAttribute_Priority.Shock) != 0)
            {
                DebugPlugIn.VoltageCRCInfo crcPlugIn = new DebugPlugIn.VoltageCRCInfo(Instance);
                _sensorPanel.Children.Add(crcPlugIn);
            }
        }

        /// <summary>
        /// Returns the row so that a caller adding it after the handler loops can attach its read
        /// handler itself.
        /// </summary>
        private CtrSensorEditor AddHallSensor()
        {
            CtrSensorEditor hall = new CtrSensorEditor("Hall Sensor", SensorType.ReadOnly, 2039);
            _sensorPanel.Children.Add(hall);
            return hall;
        }
        /// <summary>
        /// Finds the first sensor row whose ReadCmd equals the command ID of a callback. Returns
        /// null when there is no match, for example on a product without a hall row.
        /// </summary>
        private CtrSensorEditor ParseSensorItem(int cmdId)
        {
            // The panel also holds labels, buttons and the CRC panel: only sensor rows are matched.
            foreach (CtrSensorEditor item in this._sensorPanel.Children.OfType<CtrSensorEditor>())
            {
                if (item.ReadCmd == cmdId)
                    return item;
            }
            return null;
        }

        /// <summary>
        /// Sends the row's read command. The value arrives later through the
        /// EventId_UpdateDebugValue case of ProcessEvent, which writes it into the row. Senders
        /// that are not a CtrSensorEditor are ignored.
        /// </summary>
        void ReadSensorValue(object sender)
        {
            CtrSensorEditor ctrSensor = sender as CtrSensorEditor;
            if (ctrSensor != null)
            {
                SdkInvokeProxy.Invoke(ctrSensor.ReadCmd);
            }
        }
        void WriteSensorValue(object sender)
        {
            CtrSensorEditor ctrSensor = sender as CtrSensorEditor;
            if (ctrSensor != null)
            {
                // Sends the row's write command together with its current Value.
                SdkInvokeProxy.Invoke(ctrSensor.WriteCmd, ctrSensor.Value);
            }
        }
        /// <summary>
        /// Commits each editor's pending value, then runs product-specific checks on the values
        /// just written. On any failure it restores write attributes from their read values and
        /// returns false, and the callers then skip the write command.
        /// </summary>
        private bool AcceptAll()
        {
            foreach (UIElement item in this._attrsPanel.Children)
            {
                if (item is CtrAttrEditor)
                {
                    CtrAttrEditor ctrAttr = item as CtrAttrEditor;
                    // On the first editor that refuses its value, the editors before it get their
                    // write attributes restored and the rest are left as they are.
                    if (false == ctrAttr.Accept())
                    {
                        ResumeWriteAttributeValue(ctrAttr.WriteAttrID);
                        return false;
                    }
                }
            }

            bool bFlge = false;
            // judge subframe-mode write left value
            Enm_TriggerMode triggerMode = (Enm_TriggerMode)_det.Prop_Attr_UROM_TriggerMode_W;
            switch ((Enm_ProdType)_det.Prop_Attr_UROM_ProductNo)
            {
                case Enm_ProdType.UIS1214Q_C1_SELRITIX_B1:
                case Enm_ProdType.UIS1814Q_A3_B1:
                    {
                        /********************************************************]
                        |         |   Inner   ||   Fluo   |    Soft    |  Prep    |
                        |=========|==============================================|
                        |w_Delay  |   Valid   |  Valid   |   Valid    |  Ignored |
                        |=========|==============================================|
                        |w_Expwdw |   Ignored |  Ignored |   Valid    |  Valid   |
                        |=========|==============================================|
                        |w_Time   |   Valid   |  Valid   |   Ignored  |  Ignored |
                        [********************************************************/
                        if (Enm_TriggerMode.Inner == triggerMode || (Enm_TriggerMode.Prep == triggerMode && 1 == _det.Prop_Attr_UROM_PrepCapMode_W))
                        {
                            bool bSubFrameWriteDelayTime = (Enm_TriggerMode.Inner == triggerMode && 1 == _det.Prop_Attr_UROM_InnerSubFlow_W);
                            int nAcceptVal = (bSubFrameWriteDelayTime) ? (_det.Prop_Attr_UROM_SetDelayTime_W) : (_det.Prop_Attr_UROM_ExpWindowTime_W);
                            switch (nAcceptVal)
                            {
                                case 700:
                                case 1200:
                                case 2200:
                                case 3200:
                                case 4200:                          
                                    break;
                                default:
                                    if (bSubFrameWriteDelayTime)
                                        System.Windows.MessageBox.Show("SetDelayTime must among {700,1200,2200,3200,4200} in this mode.");
                                    else
                                        System.Windows.MessageBox.Show("ExpWindowTime must among {700,1200,2200,3200,4200} in this mode.");
                                    bFlge = true;
                                    break;
                            }
                        }
                        break;
                    }
                case Enm_ProdType.UIS2530_A1_PX:
                case Enm_ProdType.MILAGRO3543_V2_RENRITO:
                case Enm_ProdType.MILAGRO3543_V1_PAN:
                case Enm_ProdType.UIS2530_A3_PX:
                    /********************************************************|
                    |         |   Inner   |    Fluo    |    Soft    |  Prep   |
                    |=========|======================================|=======|
                    |w_Delay  |   Valid   |   Ignored  |   Ignored  |  Valid  |
                    |=========|======================================|=======|
                    [********************************************************/
                    switch (_det.Prop_Attr_UROM_SetDelayTime_W)
                    {
                        case 700:
                        case 1200:
                        case 2200:
                        case 3200:
                            break;
                        default:
                            System.Windows.MessageBox.Show("SetDelayTime must among {700,1200,2200,3200} in this mode.");
                            bFlge = true;                           
                            break;
                    }
                    break;
                case Enm_ProdType.VeneziaS1012_A1_B:
                case Enm_ProdType.UIS1815Q_A3_B1:
                    /********************************************************|
                    |         |   Inner   |    Fluo    |    Soft    |  Prep   |
                    |=========|======================================|=======|
                    |w_Delay  |   Valid   |   Ignored  |   Ignored  |  Valid  |
                    |=========|======================================|=======|
                    [********************************************************/
                    switch (_det.Prop_Attr_UROM_SetDelayTime_W)
                    {
                        case 700:
                        case 1200:
                        case 2200:
                            break;
                        default:
                            System.Windows.MessageBox.Show("SetDelayTime must among {700,1200,2200} in this mode.");
                            bFlge = true;
                            break;
                    }
                    break;

                case Enm_ProdType.Venu1717X:
                    // PrepCapMode_W 1 is accepted only together with the Prep trigger mode.
                    if (1 == _det.Prop_Attr_UROM_PrepCapMode_W)
                    {
                        if (triggerMode != Enm_TriggerMode.Prep)
                        {
                            System.Windows.MessageBox.Show("In product Venu1717X, Acq2 action was only support prep trigger mode");
                            bFlge = true;
                        }
                    }
                    break;

                default:
                    break;
            }
            if (bFlge)
            {
                // With -1, restoring walks the editors until it meets one whose WriteAttrID is -1,
                // if such an editor exists.
                ResumeWriteAttributeValue(-1);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Reloads each editor's edit field; ProcessEvent calls this after a ROM read and, for some
        /// products, after sleep state changes.
        /// </summary>
        public void UpdateWriteConfList()
        {
            foreach (UIElement item in this._attrsPanel.Children)
            {
                if (item is CtrAttrEditor)
                {
                    CtrAttrEditor ctrAttr = item as CtrAttrEditor;
                    ctrAttr.RefillEditValue();
                }
            }
        }

        /// <summary>
        /// When shown, the page builds once and then references the monitored attributes; when
        /// hidden, it releases the same IDs. Both steps use _monitorAttrs as built, so the counts
        /// stay paired.
        /// </summary>
        private void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue.Equals(true))
            {
                this.InitPanel();
                _det.AttrChangingMonitor.AddRef(_monitorAttrs.ToArray());
            }
            else
                _det.AttrChangingMonitor.ReleaseRef(_monitorAttrs.ToArray());
        }

        /// <summary>
        /// Pattern shared by the command buttons: set the task text, invoke the command, and
        /// disable the page only when the invoke returns 1. The matching callback in ProcessEvent
        /// re-enables it.
        /// </summary>
        private void Button_Click_ReadRAM(object sender, RoutedEventArgs e)
        {
            Instance.TASK = "Reading RAM";
            if (1 == SdkInvokeProxy.Invoke(DetectorAttrID.RAM_Read_Attrs))
                this.EnableView(false);
        }

        private void Button_Click_WriteRAM(object sender, RoutedEventArgs e)
        {
            // Validation order is AcceptAll, then MammoCheck for UIS1414P_B1_P only; either
            // failure leaves TASK unchanged and sends nothing.
            if (!AcceptAll())
                return;
            if ((int)Enm_ProdType.UIS1414P_B1_P == Instance.Prop_Attr_UROM_ProductNo)
            {
                if (false == MammoCheck())
                {
                    return;
                }
            }
            Instance.TASK = "Writing detector params";
            if (1 == SdkInvokeProxy.Invoke(DetectorAttrID.RAM_Write_Attrs))
                EnableView(false);
        }
        private void Button_Click_WriteROM(object sender, RoutedEventArgs e)
        {
            // Same validation as the RAM write; only the command sent differs.
            if (!AcceptAll())
                return;
            if ((int)Enm_ProdType.UIS1414P_B1_P == Instance.Prop_Attr_UROM_ProductNo)
            {
                if (false == MammoCheck())
                {
                    return;
                }
            }
            Instance.TASK = "Writing detector params";
            if (1 == SdkInvokeProxy.Invoke(DetectorAttrID.ROM_Write_Attrs))
                EnableView(false);
        }

        /// <summary>
        /// Walks the editors in panel order and copies each read attribute's current value into its
        /// write attribute through SdkInterface.SetAttr, stopping at the editor whose WriteAttrID
        /// equals the given ID. Editors without a positive write ID are skipped, and so are values
        /// whose type is not string, float or int.
        /// </summary>
        void ResumeWriteAttributeValue(int nlastErrorWriteID)
        {
            foreach (UIElement item in this._attrsPanel.Children)
            {
                if (item is CtrAttrEditor)
                {
                    CtrAttrEditor ctrAttr = item as CtrAttrEditor;
                    if (nlastErrorWriteID == ctrAttr.WriteAttrID)
                        break;
                    if (0 < ctrAttr.WriteAttrID)
                    {
                        TelmeNiaVariant val = new TelmeNiaVariant();
                        Instance.GetAttr(ctrAttr.ReadAttrID, out val);
                        if (val.vt == TELMENIA_VAR_TYPE.VT_str)
                            SdkInterface.SetAttr(Instance.ID, ctrAttr.WriteAttrID, val.val.strVal);
                        else if (val.vt == TELMENIA_VAR_TYPE.VT_float)
                            SdkInterface.SetAttr(Instance.ID, ctrAttr.WriteAttrID, val.val.fVal);
                        else if (val.vt == TELMENIA_VAR_TYPE.VT_int)
                            SdkInterface.SetAttr(Instance.ID, ctrAttr.WriteAttrID, val.val.nVal);
                    }
                }
            }
        }
        /// <summary>
        /// VeneziaV1317_B1 gets the reset without disabling the page or showing progress. Other
        /// products disable the page and show ResetProgress until a Reset event stops it.
        /// </summary>
        private void Button_Click_Reset(object sender, RoutedEventArgs e)
        {
            Instance.TASK = "Reset detector";
            if (1 == SdkInvokeProxy.Invoke(DetectorAttrID.Reset))
            {
                if (Enm_ProdType.VeneziaV1317_B1 == (Enm_ProdType)(Instance.Prop_Attr_UROM_ProductNo))
                {
                    resetProgress = null;
                    return;
                }
                this.EnableView(false);
                resetProgress = new ResetProgress(GetResetTimeoutSeconds());
                resetProgress.RunTask();
            }
        }
        /// <summary>
        /// Adds eight frame periods plus 1500 ms for each application mode in the INI to the
        /// configured reset timeout, rounded up to whole seconds. Example: timeout 30 with modes at
        /// 10 and 0 gives (100×8+1500)+(0+1500) = 3800 ms, ceil(3.8) = 4, result 34. A zero
        /// frequency adds only the 1500 ms.
        /// </summary>
        private int GetResetTimeoutSeconds()
        {
            int nTimeoutSecs = Instance.Prop_Cfg_ResetTimeout; 
            double dbNeedSecsOfResetApplicationMode = 0d;
            List<ApplicationMode> modes = ApplicationMode.ParseIni(Instance.Prop_Attr_WorkDir);
            foreach (var item in modes)
            {
                dbNeedSecsOfResetApplicationMode += ((item.Freq == 0) ? 0 : (1000d / item.Freq)) * 8d + 1500;
            }
            nTimeoutSecs += Convert.ToInt32(Math.Ceiling(dbNeedSecsOfResetApplicationMode / 1000d)); 
            return nTimeoutSecs;
        }
        /// <summary>
        /// The timed box opened after a confirmed dialog is closed by EnableView(true) when a
        /// command callback arrives; if none arrives within TaskTimeoutSeconds, CurTaskTimeOut
        /// reports a timeout. The page is not disabled here.
        /// </summary>
        private void Button_Click_SetBinningZoom(object sender, RoutedEventArgs e)
        {
            BinningZoomSetWnd wnd = new BinningZoomSetWnd(this.Instance);
            wnd.ShowDialog();
            if (wnd.Result)
            {
                ShowMessageBox("SetBinningZoom", "Setting BinningZoom...");
            }
        }

        private void Button_Click_SetImageChannel(object sender, RoutedEventArgs e)
        {
            ImgChSetWnd wnd = new ImgChSetWnd(this.Instance);
            wnd.ShowDialog();
        }

        /// <summary>
        /// The open upgrade window, if any. ProcessEvent reports progress to it and clears the
        /// field once IsUpgradeFinish reports completion.
        /// </summary>
        FirmwareUpgradeExWnd _firmwareUpgradeExWnd = null;

        private void Button_Click_UpgradeFirmware(object sender, RoutedEventArgs e)
        {
            // For these products the upgrade window opens only when Prop_Attr_UROM_TriggerMode
            // equals 2; otherwise the user is told to change the trigger mode and nothing opens.
            switch ((Enm_ProdType)Instance.Prop_Attr_UROM_ProductNo)
            {
                case Enm_ProdType.UIS1417_A1_B:
                case Enm_ProdType.UIS1717_A1_B:
                case Enm_ProdType.UIS1012_A1_B:
                case Enm_ProdType.UIS2430_A1_B:
                case Enm_ProdType.UIS1616_A1_B:
                case Enm_ProdType.UIS3543_A1_B:
                    if (Instance.Prop_Attr_UROM_TriggerMode != 2)
                    {
                        MessageBoxShow("Please set trigger mode to software firstly!");
                        return;
                    }
                    break;
                default:
                    break;
            }
            // Any earlier window is closed first, so ProcessEvent only talks to the new one.
            if (_firmwareUpgradeExWnd != null)
            {
                _firmwareUpgradeExWnd.Close();
                _firmwareUpgradeExWnd = null;
            }
            _firmwareUpgradeExWnd = new FirmwareUpgradeExWnd(Instance);
            _firmwareUpgradeExWnd.Owner = Application.Current.MainWindow;
            // ShowDialog runs a nested dispatcher loop, so callbacks queued by OnSdkCallback still
            // reach ProcessEvent and update the window while it is open.
            _firmwareUpgradeExWnd.ShowDialog();
        }

        private void Button_Click_UploadLog(object sender, RoutedEventArgs e)
        {
            Instance.TASK = "Upload Log";
            if (1 == SdkInvokeProxy.Invoke(DetectorAttrID.Upload_Log))
                this.EnableView(false);
        }

        private void Button_Click_RecoverParam(object sender, RoutedEventArgs e)
        {
            Instance.TASK = "Recover Param";
            if (1 == SdkInvokeProxy.Invoke(DetectorAttrID.Recover_Param))
                this.EnableView(false);
        }

        private void Button_Click_DownloadLic(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
            dlg.DefaultExt = ".Lic";
            dlg.Filter = "Lic file(*.Lic)|*.Lic";
            // Cancelling the file dialog returns before any task text is set; otherwise the chosen
            // path is sent with the license download command.
            if (false == dlg.ShowDialog())
                return;

            Instance.TASK = "Download License";
            int ret = SdkInvokeProxy.Invoke(DetectorAttrID.Download_license, dlg.FileName);
            if (1 == ret)
                this.EnableView(false);
        }

        private void OnCloseUpgradeBar()
        {
        }

        /// <summary>
        /// This is the one place that toggles input: IsEnabled and bCanExit always change together.
        /// Re-enabling also resets the task text when the page is visible and has a detector.
        /// </summary>
        private void EnableView(bool bEnable)
        {
            this.IsEnabled = bEnable;
            this.bCanExit = bEnable;
            if (true == bEnable && Visibility.Visible == this.Visibility && null != this.Instance)
                this.Instance.TASK = "No Task";
            // A finished command also ends the timed "Setting BinningZoom..." box.
            if (bEnable)
                CloseMessageBox();
        }

        /// <summary>
        /// Pushes three cached write values into the matching editors. The two arrays pair by
        /// index, so an ID and its value must sit at the same position. Each ID updates only the
        /// first editor with that WriteAttrID.
        /// </summary>
        public void UpdateEditValueByApplicationMode()
        {
            int[] attrIDs = new int[] { DetectorAttrID.SequenceIntervalTime_W, DetectorAttrID.PGA_W, DetectorAttrID.BinningMode_W };
            int[] cacheValues = new int[] { Instance.Prop_Attr_UROM_SequenceIntervalTime_W, Instance.Prop_Attr_UROM_PGA_W, Instance.Prop_Attr_UROM_BinningMode_W };
            for (int i = 0; i < attrIDs.Length; i++)
            {
                AttrMonitorItem item = Instance.AttrChangingMonitor.FindItem(attrIDs[i]);

                foreach (UIElement child in this._attrsPanel.Children)
                {
                    if (child is CtrAttrEditor)
                    {
                        CtrAttrEditor ctrAttr = child as CtrAttrEditor;
                        if (attrIDs[i] == ctrAttr.WriteAttrID)
                        {
                            ctrAttr.RefillEditValue(cacheValues[i]);
                            break;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Called from the SDK side. Only events without a pointer payload are queued to the UI
        /// thread with BeginInvoke, so ProcessEvent never runs for events that carry one.
        /// </summary>
        public void OnSdkCallback(Detector sender, int nEventID, int nEventLevel, string strMsg,
             int nParam1, int nParam2, int nPtrParamLen, IntPtr pParam)
        {
            if (IntPtr.Zero == pParam)
                Dispatcher.BeginInvoke(this._sdkEventHandler, sender, nEventID, nEventLevel, strMsg, nParam1, nParam2, nPtrParamLen, (object)null);
        }
        /// <summary>
        /// Runs on the UI thread. The debug value and command feedback cases end with
        /// EnableView(true), which releases the page disabled by the button that started the
        /// command; error messages do the same, while the shock time event only shows a dialog.
        /// </summary>
        public void ProcessEvent(Detector sender, int nEventID, int nEventLevel, string strMsg,
             int nParam1, int nParam2, int nPtrParamLen, object pParam)
        {
            switch (nEventID)
            {
                case NotifyEventsManager.EventId_UpdateDebugValue://04 Update Debug Value
                    switch (nParam1)
                    {
                        case DetectorAttrID.ROM_Read_Attrs:
                            UpdateWriteConfList();
                            break;
                        case DetectorAttrID.Sleep:
                        case DetectorAttrID.Exit_Sleep:
                            // After sleep or wake, these products refresh the attribute monitor
                            // before the editors are refilled from it.
                            switch ((Enm_ProdType)sender.Prop_Attr_UROM_ProductNo)
                            {
                                case Enm_ProdType.uis1616q_b2_k:
                                case Enm_ProdType.UIS1414P_B1_HQ:
                                case Enm_ProdType.UIS1616P_B2_PHD:
                                case Enm_ProdType.UIS3021_A1_A:
                                case Enm_ProdType.UIS1621_A2:
                                case Enm_ProdType.UIS1214P_C1_EX:
                                case Enm_ProdType.UIS1214Q_F2_Th:
                                case Enm_ProdType.UIS1214P_C1_GE:
                                    sender.AttrChangingMonitor.Update();
                                    UpdateWriteConfList();
                                    break;
                                default:
                                    break;
                            }
                            break;
                        // Reset completion can arrive here or as command feedback; both paths stop
                        // the progress dialog if one is running.
                        case DetectorAttrID.Reset:
                            if (null != resetProgress)
                                resetProgress.StopTask();
                            break;
                        case DetectorAttrID.Temperatrue_Read:
                            {
                                CtrSensorEditor ctr_t = ParseSensorItem(DetectorAttrID.Temperatrue_Read);
                                // Returning here skips the EnableView(true) at the end of the
                                // case.
                                if (null == ctr_t)
                                    return;
                                {
                                    // The first group shows T1 with one decimal. The second group
                                    // shows both, so T1 36.54 and T2 37.0 give "36.5/37.0". Any
                                    // other product shows T2.
                                    switch ((Enm_ProdType)sender.Prop_Attr_UROM_ProductNo)
                                    {
                                        case Enm_ProdType.UIS1717W_B3_A:
                                        case Enm_ProdType.UIS1616P_B2_A:
                                        case Enm_ProdType.UIS1414P_B1_D:
                                        case Enm_ProdType.UIS1616W_B2_A:
                                        case Enm_ProdType.UIS1214Q_C1_SELRITIX_B1:
                                        case Enm_ProdType.UIS1814Q_A3_B1:
                                        case Enm_ProdType.UIS1414P_B1_C:
                                        case Enm_ProdType.UIS1214Q_B1_B:
                                        case Enm_ProdType.uis1616q_b1:
                                        case Enm_ProdType.Venu1717X:
                                        case Enm_ProdType.UIS1214_C1_JV:
                                        case Enm_ProdType.UIS2530_A1_PX:
                                        case Enm_ProdType.UIS1717_C2_B:
                                        case Enm_ProdType.UIS2430_B2_DB_Pellelin:
                                        case Enm_ProdType.MILAGRO3543_V2_RENRITO:
                                        case Enm_ProdType.VeneziaS1012_A1_B:
                                        case Enm_ProdType.UIS2530_A1_SE:
                                        case Enm_ProdType.UIS1815Q_A3_B1:
                                        case Enm_ProdType.uis1616q_b2_k:
                                        case Enm_ProdType.Flat415DA:
                                        case Enm_ProdType.MILAGRO3543_V1_PAN:
                                        case Enm_ProdType.UIS1414P_B1_HQ:
                                        case Enm_ProdType.UIS2530_A3_PX:
                                        case Enm_ProdType.UIS1414P_B1_BP:
                                        case Enm_ProdType.UIS2530_B2_A:
                                        case Enm_ProdType.UIS2430_B2_PHD:
                                        case Enm_ProdType.UIS1616P_B2_PHD:
                                        case Enm_ProdType.UIS1414P_B2_ML:
                                        case Enm_ProdType.UIS1616P_B3_PHD:
                                        case Enm_ProdType.UIS3021_A1_A:
                                        case Enm_ProdType.UIS1621_A2:
                                        case Enm_ProdType.UIS1214P_C1_EX:
                                        case Enm_ProdType.UIS1214Q_F2_Th:
                                        case Enm_ProdType.UIS1214P_C1_GE:
                                            ctr_t.StrValue = sender.Prop_Attr_RdResult_T1.ToString("0.0");
                                            break;
                                        case Enm_ProdType.UIS2430_L_B2_DF_5250:
                                        case Enm_ProdType.UIS2430F_L_C2_DF_5250:
                                        case Enm_ProdType.UIS1415T_B1_PO:
                                        case Enm_ProdType.UIS2730_A2_DA_5040:
                                        case Enm_ProdType.UIS2430_L_D2_DH:
                                            ctr_t.StrValue = sender.Prop_Attr_RdResult_T1.ToString("0.0") + "/"
                                                + sender.Prop_Attr_RdResult_T2.ToString("0.0");
                                            break;
                                        default:
                                            ctr_t.StrValue = sender.Prop_Attr_RdResult_T2.ToString("0.0");
                                            break;
                                    }
                                }
                            }
                            break;
                        case DetectorAttrID.Humidity_Read:
                            {
                                CtrSensorEditor ctr_h = ParseSensorItem(DetectorAttrID.Humidity_Read);
                                // Example: a humidity of 45.26 is shown as "45.3%".
                                if (null != ctr_h)
                                    ctr_h.StrValue = sender.Prop_Attr_RdResult_Humidity.ToString("0.0") + "%";
                            }
                            break;
                        case DetectorAttrID.UpgradeFirmWare:
                            // Upgrade progress updates the window; when the window reports
                            // completion, it is closed, the field is cleared and success is shown.
                            if (null != _firmwareUpgradeExWnd)
                            {
                                _firmwareUpgradeExWnd.UpdateCallback();
                                if (true == _firmwareUpgradeExWnd.IsUpgradeFinish())
                                {
                                    _firmwareUpgradeExWnd.Close();
                                    _firmwareUpgradeExWnd = null;
                                    System.Windows.MessageBox.Show("Upgrade succeed");
                                }
                            }
                            break;
                        case DetectorAttrID.RdShockThreshold:
                            {
                                // Each row takes its own detector property, formatted as a whole
                                // number: Lw from RiskC, Mi from RiskB, Hi from RiskA, S2L from
                                // RiskD2C, L2M from RiskC2B and M2H from RiskB2A.
                                if (null != itemLwRiskShockThreshold)
                                    itemLwRiskShockThreshold.StrValue = sender.Prop_Attr_RdResult_RiskC_Shock_Threshold.ToString("0");
                                if (null != itemMiRiskShockThreshold)
                                    itemMiRiskShockThreshold.StrValue = sender.Prop_Attr_RdResult_RiskB_Shock_Threshold.ToString("0");
                                if (null != itemHiRiskShockThreshold)
                                    itemHiRiskShockThreshold.StrValue = sender.Prop_Attr_RdResult_RiskA_Shock_Threshold.ToString("0");
                                if (null != itemS2LRiskShockThreshold)
                                    itemS2LRiskShockThreshold.StrValue = sender.Prop_Attr_RdResult_RiskD2C_Shock_Threshold.ToString("0");
                                if (null != itemL2MRiskShockThreshold)
                                    itemL2MRiskShockThreshold.StrValue = sender.Prop_Attr_RdResult_RiskC2B_Shock_Threshold.ToString("0");
                                if (null != itemM2HRiskShockThreshold)
                                    itemM2HRiskShockThreshold.StrValue = sender.Prop_Attr_RdResult_RiskB2A_Shock_Threshold.ToString("0");
                            }
                            break;
                        case DetectorAttrID.Electricity:
                            {
                                // Example: a present battery with 80 remaining, charging flag 0
                                // and external power 1 gives "80%(ExtPower)". Charging takes
                                // precedence over external power, and the second row reads the
                                // same external power flag as the first.
                                if (null != itemBattery1)
                                    if (0 != sender.Prop_Attr_Battery_Exist)
                                        itemBattery1.StrValue = string.Format("{0}%{1}"
                                            , sender.Prop_Attr_Battery_Remaining
                                            , ((0 != sender.Prop_Attr_Battery_ChargingStatus) ? ("(Charging)") : ((0 != sender.Prop_Attr_Battery_ExternalPower) ? "(ExtPower)" : "")));
                                    else
                                        itemBattery1.StrValue = "No Battery Exist";
                                if (null != itemBattery2)
                                    if (0 != sender.Prop_Attr_Battery_2nd_Exist)
                                        itemBattery2.StrValue = string.Format("{0}%{1}"
                                            , sender.Prop_Attr_Battery_2nd_Remaining
                                            , ((0 != sender.Prop_Attr_Battery_2nd_ChargingStatus) ? ("(Charging)") : ((0 != sender.Prop_Attr_Battery_ExternalPower) ? "(ExtPower)" : "")));
                                    else
                                        itemBattery2.StrValue = "No Battery Exist";
                            }
                            break;
                        case DetectorAttrID.Hall_Sensor:
                            {
                                CtrSensorEditor ctr_hall = ParseSensorItem(DetectorAttrID.Hall_Sensor);
                                if (null != ctr_hall)
                                    ctr_hall.StrValue = sender.Prop_Attr_HallSensorValue.ToString();
                            }
                            break;
                        default:
                            break;
                    }
                    // Every debug value update re-enables the page, whichever command it answers.
                    EnableView(true);
                    break;
                case NotifyEventsManager.EventId_ExecuteCommandFeedback://05  Execute Command Feedback
                    switch (nParam1)
                    {
                        case DetectorAttrID.Reset:
                            if (null != resetProgress)
                                resetProgress.StopTask();
                            break;
                        case DetectorAttrID.UpgradeFirmWare:
                            // With no open upgrade window the method returns here, before
                            // EnableView(true).
                            if (null == _firmwareUpgradeExWnd)
                                return;
                            // Only an nParam2 of 39 is treated as progress; any other value resets
                            // the window's upgrade state and shows the error description for that
                            // code.
                            if (39 == nParam2)
                            {
                                _firmwareUpgradeExWnd.UpdateCallback();
                                if (true == _firmwareUpgradeExWnd.IsUpgradeFinish())
                                {
                                    _firmwareUpgradeExWnd.Close();
                                    _firmwareUpgradeExWnd = null;
                                    System.Windows.MessageBox.Show("Upgrade succeed");
                                }
                            }
                            else
                            {
                                _firmwareUpgradeExWnd.UnloadUpgradeState();
                                System.Windows.MessageBox.Show("Upgrade failed! Err = " + ErrorHelper.GetErrorDesp(nParam2));
                            }
                            break;
                        // These feedbacks need nothing beyond the EnableView(true) that follows.
                        case DetectorAttrID.RAM_Read_Attrs:
                        case DetectorAttrID.RAM_Write_Attrs:
                        case DetectorAttrID.ROM_Write_Attrs:
                        case DetectorAttrID.Upload_Log:
                        case DetectorAttrID.Recover_Param:
                        case DetectorAttrID.RdShockThreshold:
                        case DetectorAttrID.ResetShockCounter:
                        case DetectorAttrID.SetTimeShock:
                        case DetectorAttrID.GetTimeShock:
                        default:
                            break;
                    }
                    EnableView(true);
                    break;
                case NotifyEventsManager.EventId_ErrorMessage://06 Error Message
                    // An error during an upgrade resets the window's state but leaves the window
                    // open.
                    if (DetectorAttrID.UpgradeFirmWare == nParam1 && null != _firmwareUpgradeExWnd)
                        _firmwareUpgradeExWnd.UnloadUpgradeState();
                    EnableView(true);
                    break;
                // nParam1 is the RTC offset from the PC clock in seconds: a PC time of 12:00:10
                // with nParam1 -5 shows an RTC time of 12:00:05. This event does not re-enable the
                // page.
                case NotifyEventsManager.EventId_SetShockTime:
                    DateTime pcTime = DateTime.Now;
                    DateTime rtcTime = pcTime.AddSeconds(nParam1);
                    System.Windows.MessageBox.Show("RTC Time: " + rtcTime.ToString("yyyy-MM-dd HH:mm:ss") + "\r\n PC Time : " + pcTime.ToString("yyyy-MM-dd HH:mm:ss"));
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// Forwards the text to the MessageNotifyProxy subscribers; with none subscribed it does
        /// nothing.
        /// </summary>
        private void MessageNotify(string info)
        {
            if (null != _messageNotifyHandler)
                _messageNotifyHandler(info);
        }

        protected void ShowMessageBox(string title, string content)
        {
            // Each call creates a new timed dialog and overwrites MessageBoxTimer.
            MessageBoxTimer = new DlgTaskTimeOut(title, content, TaskTimeoutSeconds, null, CurTaskTimeOut);
            MessageBoxTimer.RunTask();
        }
        private void CurTaskTimeOut()
        {
            MessageBoxShow("Current task Timeout !");
        }
        protected void CloseMessageBox()
        {
            // Does nothing when no dialog is open, so EnableView can call it after every command.
            if (null != MessageBoxTimer)
            {
                MessageBoxTimer.StopTask();
                MessageBoxTimer = null;
            }
        }

        /// <summary>
        /// Re-enables the page and clears the task text, whatever command was pending before.
        /// </summary>
        public void NotifyReconnected()
        {
            EnableView(true);
        }
        /// <summary>
        /// Teardown: closes the Wi-Fi page, unsubscribes the callback so no further events reach
        /// ProcessEvent, lets each editor close, then empties the attribute panel.
        /// </summary>
        public void OnClose()
        {
            xWifiPage.Close();
            Instance.UnSubscribeCBEvent(OnSdkCallback);
            foreach (UIElement item in _attrsPanel.Children)
            {
                if (item is CtrAttrEditor)
                {
                    (item as CtrAttrEditor).OnClose();
                }
            }
            _attrsPanel.Children.Clear();
        }
        /// <summary>
        /// The host asks this before leaving the page; it returns false while a command started
        /// here is waiting for its callback.
        /// </summary>
        public bool Exit()
        {
            return this.bCanExit;
        }
        public bool Enter()
        {
            return true;
        }

        /// <summary>
        /// Checks the write values for UIS1414P_B1_P in order and stops at the first mismatch with
        /// a message. Passing combinations are: expMode 0 with preview and dynamic offset both 0;
        /// expMode 1 with HW offset, preview and dynamic offset all 1 and a trigger other than 1;
        /// expMode 2 with the same settings and a trigger that is neither 1 nor 2.
        /// </summary>
        private bool MammoCheck()
        {
            int triggermode = Instance.Prop_Attr_UROM_TriggerMode_W;
            int expMode = Instance.Prop_Attr_UROM_ExpMode_W;
            int previewMode = Instance.Prop_Attr_UROM_PreviewImgMode_W;
            int dynaOffsetMode = Instance.Prop_Attr_UROM_DynaOffsetEnable_W;
            int hwOffsetMode = Instance.Prop_Attr_UROM_HWOffsetType_W;

            if (1 == expMode && (1 != hwOffsetMode) )
            {
                 MessageBoxShow("The hardware offset calibration is not set!");
                 return false;
            }
            else if (2 == expMode && (1 != hwOffsetMode))
            {
                MessageBoxShow("The hardware offset calibration is not set!");
                return false;
            }

          
            int nCurrentCorrectOption = Instance.Prop_Attr_CurrentCorrectOption;
            // Bit 17 (0x20000) and bit 1 (0x2). For example, 0x20002 sets both, and either bit
            // alone is enough.
            const int OFFSET_POSITION = (0x01 << 17);
            const int OFFSET_REQUEST = (0x01 << 1);
            if (OFFSET_POSITION == ((nCurrentCorrectOption & OFFSET_POSITION)) 
                || (0 < (nCurrentCorrectOption & OFFSET_REQUEST)))
            {
                // Together with the first check, which requires hwOffsetMode 1 for expMode 1 and
                // 2, either bit being set means only expMode values other than 1 and 2 can pass.
                if (hwOffsetMode > 0)
                {
                    MessageBoxShow("It used offset calibration, can not set offset calibration!");
                    return false;
                }
            }

         
            // Trigger rules: expMode 1 rejects trigger 1, and expMode 2 rejects triggers 1 and 2.
            if (2 == expMode && 2 == triggermode)
            {
                MessageBoxShow("The [AEC] Exp Mode and the [Software] Trigger Mode is not matching!");
                return false;
            }

            if (1 == expMode && 1 == triggermode)
            {
                MessageBoxShow("The [Manual] Exp Mode and the [Inner] Trigger Mode is not matching!");
                return false;
            }

            if (2 == expMode && 1 == triggermode)
            {
                MessageBoxShow("The [AEC] Exp Mode and the [Inner] Trigger Mode is not matching!");
                return false;
            }


            // expMode 0 must have both preview and dynamic offset switched off.
            if (0 == expMode && 0 != previewMode)
            {
                MessageBoxShow("The [Normal] Exp Mode and the Preview Image Mode is not matching!");
                return false;
            }

            if (0 == expMode && 0 != dynaOffsetMode)
            {
                MessageBoxShow("The [Normal] Exp Mode and the Dyna Offset Mode is not matching!");
                return false;
            }


            if ((1 == expMode && 1 != previewMode) || (2 == expMode && 1 != previewMode))
            {
                MessageBoxShow("The [Normal]/[AEC] Exp Mode and the Preview Image Mode is not matching!");
                return false;
            }

            if ((1 == expMode && 1 != hwOffsetMode) || (2 == expMode && 1 != hwOffsetMode))
            {
                MessageBoxShow("The [Normal]/[AEC] Exp Mode and the HW Offset Mode is not matching!");
                return false;
            }

            if ((1 == expMode && 1 != dynaOffsetMode) || (2 == expMode && 1 != dynaOffsetMode))
            {
                MessageBoxShow("The [Normal]/[AEC] Exp Mode and the Dyna Offset Mode is not matching!");
                return false;
            }

            return true;
        }

        /// <summary>
        /// The Hi and M2H values are read only when those rows are visible; the other four are read
        /// whenever they exist, and any value not read is sent as 0. The arguments go Hi, M2H, Mi,
        /// L2M, Lw, S2L.
        /// </summary>
        private void btnWriteShockThreshold_Click(object sender, RoutedEventArgs e)
        {
            Instance.TASK = "Write Shock Threshold";
            int nItemLwRiskShockThreshold = 0;
            int nItemMiRiskShockThreshold = 0;
            int nItemHiRiskShockThreshold = 0;
            int nItemS2LRiskShockThreshold = 0;
            int nItemL2MRiskShockThreshold = 0;
            int nItemM2HRiskShockThreshold = 0;

            if (null != itemLwRiskShockThreshold)
                nItemLwRiskShockThreshold = itemLwRiskShockThreshold.Value;
            if (null != itemMiRiskShockThreshold)
                nItemMiRiskShockThreshold = itemMiRiskShockThreshold.Value;
            if ((null != itemHiRiskShockThreshold) && (true == itemHiRiskShockThreshold.IsVisible))
                nItemHiRiskShockThreshold = itemHiRiskShockThreshold.Value;
            if (null != itemS2LRiskShockThreshold)
                nItemS2LRiskShockThreshold = itemS2LRiskShockThreshold.Value;
            if (null != itemL2MRiskShockThreshold)
                nItemL2MRiskShockThreshold = itemL2MRiskShockThreshold.Value;
            if ((null != itemM2HRiskShockThreshold) && (true == itemM2HRiskShockThreshold.IsVisible))
                nItemM2HRiskShockThreshold = itemM2HRiskShockThreshold.Value;

            int ret = SdkInvokeProxy.Invoke(DetectorAttrID.WrShockThreshold, nItemHiRiskShockThreshold, nItemM2HRiskShockThreshold, nItemMiRiskShockThreshold,
                                                                                    nItemL2MRiskShockThreshold, nItemLwRiskShockThreshold, nItemS2LRiskShockThreshold);
            if (1 == ret)
                this.EnableView(false);
        }
        private void btnReadShockLog_Click(object sender, RoutedEventArgs e)
        {
            Instance.TASK = "Read Shock Log";
            int ret = SdkInvokeProxy.Invoke(DetectorAttrID.ReadShockLog);
            if (1 == ret)
                this.EnableView(false);
        }
        private void btnClearShockLog_Click(object sender, RoutedEventArgs e)
        {
            Instance.TASK = "Clear Shock Log";
            // TASK is set before the prompt and keeps that text if the user answers No; only Yes
            // sends the counter reset.
            var result = System.Windows.MessageBox.Show("Shock sensor log will be delete in current operation, Confirming the deletion.", "Warning", MessageBoxButton.YesNo, MessageBoxImage.Warning);
            if (MessageBoxResult.Yes == result)
            {
                int ret = SdkInvokeProxy.Invoke(DetectorAttrID.ResetShockCounter);
                if (1 == ret)
                    this.EnableView(false);
            }
        }
        private void btnSetTimeShock_Click(object sender, RoutedEventArgs e)
        {
            Instance.TASK = "Set Time Shock";
            // The time sync command is sent with a single argument of 0.
            int ret = SdkInvokeProxy.Invoke(DetectorAttrID.SetTimeShock, 0);
            if (1 == ret)
                this.EnableView(false);
        }
        private void btnGetTimeShock_Click(object sender, RoutedEventArgs e)
        {
            Instance.TASK = "Get Time Shock";
            int ret = SdkInvokeProxy.Invoke(DetectorAttrID.GetTimeShock);
            if (1 == ret)
                this.EnableView(false);
        }
        private void Button_Click_EnterShipMode(object sender, RoutedEventArgs e)
        {
            // Entering and leaving ship mode follow the same invoke-then-disable pattern as the
            // other command buttons.
            Instance.TASK = "Enter Ship Mode";
            int ret = SdkInvokeProxy.Invoke(DetectorAttrID.Enter_ShipMode);
            if (1 == ret)
                this.EnableView(false);
        }
        private void Button_Click_QuitShipMode(object sender, RoutedEventArgs e)
        {
            Instance.TASK = "Quit Ship Mode";
            int ret = SdkInvokeProxy.Invoke(DetectorAttrID.Quit_ShipMode);
            if (1 == ret)
                this.EnableView(false);
        }
    }
}
