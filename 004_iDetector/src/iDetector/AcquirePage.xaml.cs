/*
 * Drives one detector from a WPF acquisition page: buttons send SDK commands through
 * SdkInvokeProxy, correction radio buttons are folded into one option bit word sent as command 6,
 * and SDK callbacks update the image view and the button state. OnSdkCallback runs on the SDK
 * thread; it handles image and region events there and hands every other event to ProcessEvent on
 * the UI thread through the Dispatcher. Which buttons exist is decided per product, from a layout
 * configuration through VisibilityManager when one exists, else from hard-coded product switches
 * in InitPanel and VisibleChanged. EnableAllUIElement, StatusControler (static or dynamic sequence
 * tracking) and SavedFrames (frame counter behind the count label) are the state shared by the
 * button handlers and the event handlers. OnInitialized builds the bindings and SavedFrames,
 * InitImageParam must then run once Instance is set, and OnClose undoes the SDK subscription.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Threading;
using System.IO;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using iDetector.CustomizedControl;
using IMG.Process;

using iDetector.AttrVisibilityManager;
using System.Windows.Input;
using System.Windows.Data;
using System.Collections.Concurrent;
using iDetector.PopupWnds;

namespace iDetector
{
    public partial class AcquirePage : UserControl, IDetSubPage
    {
        /// <summary>
        /// 操作结果是否已拦截处理
        /// </summary>
        public bool bHandled { get; set; }

        /// <summary>
        /// 采集过程中是否屏蔽用户操作
        /// </summary>
        public bool IsAcquiring { get; set; }

        /// <summary>
        /// PD状态
        /// </summary>
        private Enm_FPDSleepStatus FpdStatus{
            get;
            set;
        }

        /// <summary>
        /// 带时限的消息框
        /// </summary>
        DlgTaskTimeOut MessageBoxTimer;

        /// <summary>
        /// 超时时间
        /// </summary>
        int TaskTimeoutSeconds = 15;

        /// <summary>
        /// 保存帧数
        /// </summary>
        CineFrame SavedFrames;

        /// <summary>
        /// 缩略图的个数
        /// </summary>
        int ThumbsNumber = 5;

        /// <summary>
        /// 控制界面状态
        /// </summary>
        StatusControl StatusControler;

        /// <summary>
        /// 自采控制结果
        /// </summary>
        string[] templateStateInfo = new string[] { "absent", "validity", "validity", "unmatched" };

        /// <summary>
        /// 单次采集存盘设置
        /// </summary>
        OQCSeqSaveParam oqcSeqSaveParam;

        
        /// <summary>
        /// Backing field of Instance. Many methods read this field directly while others go through
        /// the virtual Instance property, so both must name the same detector for the page to
        /// behave consistently.
        /// </summary>
        Detector instance;

        /// <summary>
        /// SDK调用代理
        /// </summary>
        SDKInvokeProxy SdkInvokeProxy;

        /// <summary>
        /// 提示信息显示
        /// </summary>
        public ToolTipMsgDel ShowToolTip;

        /// <summary>
        /// 当前图像
        /// </summary>
        TelmeNiaImageData CurImage;

        /// <summary>
        /// The page's Visibility, kept for the SDK thread (OnSdkCallback), which may not read it.
        /// </summary>
        bool bPageVisible = true;

        /// <summary>
        /// Set only in InitImageParam when the Grid/Grid_Enable ini value is above zero;
        /// OnBtnUpClick and OnBtnDownClick toggle xGridRm only while it is true, so the grid option
        /// never appears when the ini disables it.
        /// </summary>
        bool bDoGridEnable;

        /// <summary>
        /// Set by event 4 with nParam1 3063 and cleared by 3064; on a reconnect event (4 with
        /// nParam1 2) it decides whether the user is warned that the iAEC function needs activating
        /// again.
        /// </summary>
        bool bIDCIsActived;

        /// <summary>
        /// Created in OnInitialized; re-initialised with the image energy type (or 0 when the
        /// subtraction check box is explicitly unchecked), fed every stored image by OnSdkCallback,
        /// and read by DoDualEnergySubtraction on a worker thread.
        /// </summary>
        SpliceCorrectProxy _SpliceCorrectProxy;

        /// <summary>
        /// Rebuilt on every Button_SeqAcqSet click, and rebuilt without being shown when a
        /// configuration event arrives while cine storage is on, so its Frames value is recomputed
        /// from the current detector settings.
        /// </summary>
        SeqSaveSetWnd mSeqSaveSet;

        /// <summary>
        /// Null until the first sequence-settings click creates it; it is passed by ref to
        /// SeqSaveSetWnd so the dialog's choices persist between dialogs. Every reader
        /// (EnablePanel, CancelAverageProcess, CheckFramesAndStopAcq, OQC save) checks it for null
        /// first.
        /// </summary>
        SeqSaveSetSave mSeqSaveSetBackup;

        /// <summary>
        /// Virtual accessor for the detector; InitImageParam, the button handlers and the bindings
        /// in SetExpButtonStateBinding all depend on it being set before InitImageParam runs.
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
            }
        }

        #region Subscribe events
        /// <summary>
        /// 响应的事件
        /// </summary>
        public event SubPageMessageHandler MessageNotifyProxy;
        /// <summary>
        /// Raised only by Button_Clear, and only when the clear command returns 1 while the trigger
        /// mode is AED.
        /// </summary>
        public event Action StartExposeWindow;
        /// <summary>
        /// Raised after the prepare, single and acquire commands whatever their result, and by Exit
        /// when leaving is allowed.
        /// </summary>
        public event Action StopExposeWindow;
        /// <summary>
        /// Holds ProcessEvent so OnSdkCallback can queue it with Dispatcher.BeginInvoke; it is
        /// assigned in InitImageParam.
        /// </summary>
        private event SdkCallbackEventHandler_WithImgParam SdkEventHandler;

        #endregion

        #region SDK事件回调
        /// <summary>
        /// 初始化图像处理模块
        /// </summary>
        public void InitImageParam()
        {
            // Subscribes first so image and state events start flowing; OnClose removes the same
            // delegate with UnSubscribeCBEvent.
            Instance.SubscribeCBEvent(OnSdkCallback);

            // Every button command below goes through this proxy; only auto-swap switching, the
            // combined acquisition while already acquiring and the averaging stop call
            // Instance.Invoke directly.
            SdkInvokeProxy = new SDKInvokeProxy(Instance, new Shell(App.Current.MainWindow));
            SdkEventHandler = ProcessEvent;

            // Thumbnail count comes from the ini, default 5. The uint result is cast to int and
            // Math.Max(1, …) below keeps at least one buffer slot, e.g. an ini value of 0 still
            // yields a buffer of 1.
            ThumbsNumber = (int)IniParser.GetPrivateProfileInt("Thumb", "ThumbImageNumber", 5, instance.Prop_Attr_WorkDir + "iDetectorConfig.ini");
            ImageViewCtrl.SetImageBuffer(this.Instance.Prop_Attr_Prod_PhysicalPixelSize,
                                         Math.Max(1, ThumbsNumber),
                                         Instance.Prop_Attr_Prod_FullWidth,
                                         Instance.Prop_Attr_Prod_FullHeight
                                        );
            // The buffer above is sized with the full sensor dimensions, while the displayed size
            // uses the current width and height, which can be smaller.
            ImageViewCtrl.SetImageSize(Instance.Prop_Attr_Width, Instance.Prop_Attr_Height);
            ImageViewCtrl.InitFPS(Instance.Prop_Attr_UROM_SequenceIntervalTime);

            // Any non-zero ini value turns full-size display on during sequence acquisition; 0 or
            // a missing key leaves it off.
            int enableFullSizeDisplayInSeqAcq = (int)IniParser.GetPrivateProfileInt("DisplaySetting",
                                                                                    "EnableFullSizeDisplayInSeqAcq",
                                                                                     0,
                                                                                     instance.Prop_Attr_WorkDir + "iDetectorConfig.ini");
            ImageViewCtrl.EnableFullSizeDisplayInSeqAcq(enableFullSizeDisplayInSeqAcq == 0 ? false : true);

            // Clicking a thumbnail calls OnImageListDisplayThumbImage, which hides the lock
            // overlay that only applies to the live image.
            MouseButtonEventHandler thumbImgEventHandler = OnImageListDisplayThumbImage;
            ImageViewCtrl.RegisterDisplayThumbImageHandle(thumbImgEventHandler);
            // InitPanel decides button visibility and always leaves StatusControler non-null;
            // VisibleChanged and the acquisition handlers dereference StatusControler, so this
            // must run before they do.
            InitPanel();
            uint gridrmEnable = IniParser.GetPrivateProfileInt("Grid",
                               "Grid_Enable",
               0, Instance.Prop_Attr_WorkDir + "iDetectorConfig.ini");
            // Only a value above zero shows the grid-removal group; nothing here collapses it
            // again.
            if (gridrmEnable > 0)
            {
                bDoGridEnable = true;
                xGridRm.Visibility = Visibility.Visible;
            }

            // Clears IsAcquiring and enables the operation panel as the starting state.
            EnableAllUIElement(true);
            // Checks the radio buttons that match the detector's current correction option word,
            // so the page starts in step with the device.
            ResetCorrectionRadioStatus();
            ImageViewCtrl.EnableUpdateImageList(true);

            int enableAutoWWWL = (int)IniParser.GetPrivateProfileInt("DisplaySetting",
                                                               "EnableAutoAdjustWWWL",
                                                                0,
                                                instance.Prop_Attr_WorkDir + "iDetectorConfig.ini");
            // Starts the image view timer; a non-zero EnableAutoAdjustWWWL also turns on automatic
            // window width and level.
            ImageViewCtrl.StartTimer(enableAutoWWWL == 0 ? false : true);
            bool isUpArea = true;

            // Product 152 is the only product that passes false for the region-area flag; every
            // other product passes true.
            if ((int)(Enm_ProdType.PRODUCT_NO_152) == Instance.Prop_Attr_UROM_ProductNo)
            {
                isUpArea = false;
            }
            // Physical sizes are turned into pixel counts by integer division by the pixel pitch.
            // The seventh-from-last argument is the leftover columns that do not fill a whole AFE
            // channel, e.g. width 3000 with a channel of 256 pixels gives 3000 % 256 = 184.
            ImageViewCtrl.InitRegionBaseInfo(
                Instance.Prop_Attr_Width,
                Instance.Prop_Attr_Height, 
                Instance.Prop_Attr_Prod_PhysicalGateSize / Instance.Prop_Attr_Prod_PhysicalPixelSize,
                Instance.Prop_Attr_Prod_PhysicalAfeChSize / Instance.Prop_Attr_Prod_PhysicalPixelSize,
                Instance.Prop_Attr_Prod_PhysicalGateTopEdgeSize / Instance.Prop_Attr_Prod_PhysicalPixelSize,
                Instance.Prop_Attr_Prod_PhysicalGateBottomEdgeSize / Instance.Prop_Attr_Prod_PhysicalPixelSize,
                0,
                Instance.Prop_Attr_Width % (Instance.Prop_Attr_Prod_PhysicalAfeChSize / Instance.Prop_Attr_Prod_PhysicalPixelSize),
                isUpArea);
            // Applied last so the pull mode reflects the configuration loaded above; ProcessEvent
            // calls it again after configuration change events.
            EnablePullImageModule();
        }

        private void EnablePullImageModule()
        {
            // Only the exact ini value 1 enables pulling; 0, 2 or any other value disables it.
            int enablePullImage = (int)IniParser.GetPrivateProfileInt("SDK",
                                      "EnablePullImage",
                       0, instance.Prop_Attr_WorkDir + "iDetectorConfig.ini");
            if (1 == enablePullImage)
            {
                Instance.EnablePullImage();
                // Image monitoring is touched only for panels whose layout marks them dynamic;
                // static panels enable pulling without starting or stopping the monitor.
                if(VisibilityManager.Instance.IsAcqPageButtonVisible(this.Instance, "IsDynamicDetectorPanel"))
                {
                    // Exposure modes below 128 start monitoring and 128 or above stop it, e.g.
                    // ExpMode 129 calls StopmonitorImage.
                    if (this.Instance.Prop_Attr_UROM_ExpMode < 128)
                    {
                        Instance.StartMonitorImage();
                    }
                    else
                    {
                        Instance.StopmonitorImage();
                    }
                }
                
            }
            else
            {
                Instance.DisablePullImage();
            }
            // Logs the effective choice so the pull mode can be seen after each reconfiguration.
            Log.Instance().Write("{0} pull image module", enablePullImage == 1 ? "enable" : "disable");
        }

        /// <summary>
        /// 定义误差矫正选择之间的依赖关系
        /// </summary>
        private void SetMultiBinding()
        {
            // Each correction group check box shows a state derived from its radio buttons through
            // CheckButtonCheckedConvert. The bindings are OneWay, so clicking a check box never
            // writes back to the radios; OnCheckCorrection does that work instead.
            Binding bSWPreChecked = new Binding("IsChecked"){ ElementName = "SWPreOffsetRB" };
            Binding bSWPostChecked = new Binding("IsChecked"){ ElementName = "SWPostOffsetRB" };
            Binding bHWPreChecked = new Binding("IsChecked"){ ElementName = "HWPreOffsetRB" };
            Binding bHWPostChecked = new Binding("IsChecked") { ElementName = "HWPostOffsetRB" };
            
            MultiBinding multiBindSWPre = new MultiBinding() { Mode = BindingMode.OneWay };
            multiBindSWPre.Bindings.Add(bSWPreChecked);
            multiBindSWPre.Bindings.Add(bSWPostChecked);
            multiBindSWPre.Bindings.Add(bHWPreChecked);
            multiBindSWPre.Bindings.Add(bHWPostChecked);
            multiBindSWPre.Converter = new CheckButtonCheckedConvert();
            // The offset check box combines all four offset radios: software and hardware, pre and
            // post.
            offsetCB.SetBinding(CheckBox.IsCheckedProperty, multiBindSWPre);

            // Gain, defect, grid removal and virtual grid each follow the same pattern with one
            // software and one hardware radio.
            Binding bSWGainRb = new Binding("IsChecked") { ElementName = "SWGainRB" };
            Binding bHWGainRb = new Binding("IsChecked") { ElementName = "HWGainRB" };
            MultiBinding multiBindSWGainRb = new MultiBinding() { Mode = BindingMode.OneWay };
            multiBindSWGainRb.Bindings.Add(bSWGainRb);
            multiBindSWGainRb.Bindings.Add(bHWGainRb);
            multiBindSWGainRb.Converter = new CheckButtonCheckedConvert();
            gainCB.SetBinding(CheckBox.IsCheckedProperty, multiBindSWGainRb);

            Binding bSWDefectRb = new Binding("IsChecked") { ElementName = "SWDefectRB" };
            Binding bHWDefectRb = new Binding("IsChecked") { ElementName = "HWDefectRB" };
            MultiBinding multiBindSWDefectRb = new MultiBinding() { Mode = BindingMode.OneWay };
            multiBindSWDefectRb.Bindings.Add(bSWDefectRb);
            multiBindSWDefectRb.Bindings.Add(bHWDefectRb);
            multiBindSWDefectRb.Converter = new CheckButtonCheckedConvert();
            defectCB.SetBinding(CheckBox.IsCheckedProperty, multiBindSWDefectRb);

            Binding bSWGridRmRb = new Binding("IsChecked") { ElementName = "SWGridRmRB" };
            Binding bHWGridRmRb = new Binding("IsChecked") { ElementName = "HWGridRmRB" };

            MultiBinding multiBindSWGridRmRb = new MultiBinding() { Mode = BindingMode.OneWay };
            multiBindSWGridRmRb.Bindings.Add(bSWGridRmRb);
            multiBindSWGridRmRb.Bindings.Add(bHWGridRmRb);
            multiBindSWGridRmRb.Converter = new CheckButtonCheckedConvert();
            gridRmCB.SetBinding(CheckBox.IsCheckedProperty, multiBindSWGridRmRb);

            Binding bSVSWVirtGridRb = new Binding("IsChecked") { ElementName = "SWVirtGridRB" };
            Binding bSVHWVirtGridRb = new Binding("IsChecked") { ElementName = "HWVirtGridRB" };

            MultiBinding multiBindVirtGridRb = new MultiBinding() { Mode = BindingMode.OneWay };
            multiBindVirtGridRb.Bindings.Add(bSVSWVirtGridRb);
            multiBindVirtGridRb.Bindings.Add(bSVHWVirtGridRb);
            multiBindVirtGridRb.Converter = new CheckButtonCheckedConvert();
            virtGridCB.SetBinding(CheckBox.IsCheckedProperty, multiBindVirtGridRb);
            //offset
            Binding bSvIsEnabled = new Binding("IsChecked") { ElementName = "offsetCB" };
            // The radios' IsEnabled follows the check box's IsEnabled through a one-source
            // MultiBinding and RadioButtonEnableConvert, so when EnablePanel disables offsetCB the
            // four offset radios follow without being set one by one.
            Binding postRawIsEnabled = new Binding("IsEnabled") { ElementName = "offsetCB" };

            MultiBinding bindSWHWogifConnected = new MultiBinding(){Mode = BindingMode.OneWay};
            bindSWHWogifConnected.Bindings.Add(postRawIsEnabled);
            bindSWHWogifConnected.Converter = new RadioButtonEnableConvert();

            // One binding object serves all four offset radios, so they always share the same
            // enabled state.
            SWPreOffsetRB.SetBinding(RadioButton.IsEnabledProperty, bindSWHWogifConnected);
            SWPostOffsetRB.SetBinding(RadioButton.IsEnabledProperty, bindSWHWogifConnected);
            HWPreOffsetRB.SetBinding(RadioButton.IsEnabledProperty, bindSWHWogifConnected);
            HWPostOffsetRB.SetBinding(RadioButton.IsEnabledProperty, bindSWHWogifConnected);

            //Gain
            Binding bGainCBIsEnabled = new Binding("IsChecked") { ElementName = "gainCB" };
            // Gain radios follow gainCB's IsEnabled the same way.
            Binding onIsEnabled = new Binding("IsEnabled") { ElementName = "gainCB" };

            MultiBinding bindGainIsEnabled = new MultiBinding() { Mode = BindingMode.OneWay };
            bindGainIsEnabled.Bindings.Add(onIsEnabled);
            bindGainIsEnabled.Converter = new RadioButtonEnableConvert();

            SWGainRB.SetBinding(CheckBox.IsEnabledProperty, bindGainIsEnabled);
            HWGainRB.SetBinding(CheckBox.IsEnabledProperty, bindGainIsEnabled);
            //Defect
            Binding bDefectCBIsEnabled = new Binding("IsChecked") { ElementName = "defectCB" };
            // Defect radios follow defectCB's IsEnabled the same way.
            Binding byDefectIsEnabled = new Binding("IsEnabled") { ElementName = "defectCB" };

            MultiBinding bindDefectIsEnabled = new MultiBinding() { Mode = BindingMode.OneWay };
            bindDefectIsEnabled.Bindings.Add(byDefectIsEnabled);
            bindDefectIsEnabled.Converter = new RadioButtonEnableConvert();

            SWDefectRB.SetBinding(CheckBox.IsEnabledProperty, bindDefectIsEnabled);
            HWDefectRB.SetBinding(CheckBox.IsEnabledProperty, bindDefectIsEnabled);

            //gridRm
            Binding bGridRmCBCIsEnabled = new Binding("IsChecked") { ElementName = "gridRmCB" };
            // Grid-removal radios follow gridRmCB's IsEnabled; EnablePanel also sets
            // SWGridRmRB.IsEnabled directly.
            Binding bGridRmIsEnabled = new Binding("IsEnabled") { ElementName = "gridRmCB" };

            MultiBinding bindGridRmIsEnabled = new MultiBinding() { Mode = BindingMode.OneWay };
            bindGridRmIsEnabled.Bindings.Add(bGridRmIsEnabled);
            bindGridRmIsEnabled.Converter = new RadioButtonEnableConvert();

            SWGridRmRB.SetBinding(CheckBox.IsEnabledProperty, bindGridRmIsEnabled);
            HWGridRmRB.SetBinding(CheckBox.IsEnabledProperty, bindGridRmIsEnabled);

            //virtual grid
            Binding bVirtGridRmCBCIsEnabled = new Binding("IsChecked") { ElementName = "virtGridCB" };
            // Virtual-grid radios follow virtGridCB's IsEnabled the same way.
            Binding bVirtGridRmIsEnabled = new Binding("IsEnabled") { ElementName = "virtGridCB" };

            MultiBinding bindVirtGridRmIsEnabled = new MultiBinding() { Mode = BindingMode.OneWay };
            bindVirtGridRmIsEnabled.Bindings.Add(bVirtGridRmIsEnabled);
            bindVirtGridRmIsEnabled.Converter = new RadioButtonEnableConvert();

            SWVirtGridRB.SetBinding(CheckBox.IsEnabledProperty, bindVirtGridRmIsEnabled);
            HWVirtGridRB.SetBinding(CheckBox.IsEnabledProperty, bindVirtGridRmIsEnabled);

            MultiBinding mbEnableOrDisableBtn = new MultiBinding(){
                Mode = BindingMode.OneWay
            };
            int authority = 0;
            SdkInterface.GetAuthority(ref authority);
            // The acquisition buttons are bound to offsetCB's IsEnabled too, so EnablePanel(false)
            // on offsetCB also disables single, prepare, start, free sequence, sequence, Acq2 and
            // AEC pre-exposure. This is how those buttons lock while an acquisition runs.
            mbEnableOrDisableBtn.Bindings.Add(postRawIsEnabled);
            mbEnableOrDisableBtn.Converter = new RadioButtonEnableConvert();
            SingleAcqBtn.SetBinding(Button.IsEnabledProperty,                     mbEnableOrDisableBtn);
            PrepAcqBtn.SetBinding(Button.IsEnabledProperty,                       mbEnableOrDisableBtn);
            StartAcqBtn.SetBinding(Button.IsEnabledProperty,                      mbEnableOrDisableBtn);
            FreeSeqAcq.SetBinding(Button.IsEnabledProperty,                       mbEnableOrDisableBtn);
            SeqAcq.SetBinding(Button.IsEnabledProperty,                           mbEnableOrDisableBtn);
            Acq2Btn.SetBinding(Button.IsEnabledProperty,                          mbEnableOrDisableBtn);
            AecPreExpBtn.SetBinding(Button.IsEnabledProperty,                     mbEnableOrDisableBtn);

            // SavedFrames is created here, so every later reader of SavedFrames depends on
            // OnInitialized having run; the count label shows its SaveImageProgress.
            SavedFrames = new CineFrame();
            SaveFileCountLabel.SetBinding(Label.ContentProperty, new Binding("SaveImageProgress") { Source = SavedFrames });
        }

        /// <summary>
        /// 曝光按钮状态控制
        /// </summary>
        private void SetExpButtonStateBinding(){
            // Both exposure buttons share one converter over Instance.Prop_Attr_State, so their
            // enabled state tracks the detector state together; InitPanel calls this only for
            // products 38 and 58 with the engineer bit set, and only when no layout configuration
            // exists.
            ExpButtonStateConverter expStateConverter = new ExpButtonStateConverter();

            EnableOutExpBtn.SetBinding(Button.IsEnabledProperty,
                                  new Binding("Prop_Attr_State"){ 
                                      Mode = BindingMode.OneWay, 
                                      Converter = expStateConverter, 
                                      Source = Instance 
                                  });

            ProhibitOutExpBtn.SetBinding(Button.IsEnabledProperty,
                                  new Binding("Prop_Attr_State") { 
                                      Mode = BindingMode.OneWay, 
                                      Converter = expStateConverter, 
                                      Source = Instance
                                  });
        }
        #endregion

        /// <summary>
        /// 采集页构造函数
        /// </summary>
        public AcquirePage()
        {
            // Builds the XAML tree only; detector-dependent setup waits for OnInitialized and
            // InitImageParam.
            InitializeComponent();
        }
        
        /// <summary>
        /// 控件初始化完成事件
        /// </summary>
        /// <param name="e">e</param>
        protected override void OnInitialized(EventArgs e)
        {
            // Bindings are built here, before the detector is wired up; SetMultiBinding also
            // creates SavedFrames.
            base.OnInitialized(e);
            IsAcquiring = false;
            FpdStatus = Enm_FPDSleepStatus.Wakeup;
            SetMultiBinding();

            CurImage = new TelmeNiaImageData();
            // OQC saving and the save-count label start off until the user enables them.
            oqcSeqSaveParam.EnableSave = false;
            CountLabelVisible = false;

            _SpliceCorrectProxy = new SpliceCorrectProxy();
            // VisibleChanged runs every time the page is shown or hidden and re-applies
            // product-specific layout.
            IsVisibleChanged += VisibleChanged;
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            // Kept here: a value-changed handler on the property would hold a replaced page alive.
            if (e.Property == VisibilityProperty)
            {
                // Hidden and Collapsed both count as not visible. Unlike IsVisible, this tracks
                // only this element's own Visibility value, not its parents'.
                bPageVisible = Visibility.Visible == (Visibility)e.NewValue;
            }
        }

        /// <summary>
        /// 可见性状态修改
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">e</param>
        private void VisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // In the designer there is no detector, so nothing is touched.
            if (System.ComponentModel.DesignerProperties.GetIsInDesignMode(this))
                return;
            // Hiding only hides the play bar; all layout work happens when the page becomes
            // visible.
            bool isVisible = (bool)e.NewValue;
            if (!isVisible)
            {
                ImageViewCtrl.HidePlayBar();
                return;
            }
            // When Prop_Cfg_MultiEnergy_Process is 1 a single energy is shown; otherwise the
            // energy type is used, with Math.Max forcing at least 1, e.g. energy type 0 becomes 1.
            ImageViewCtrl.SetImageEnergyMode(
                           Utility.ConvertBitPosToVector(Math.Max(1, Instance.Prop_Cfg_MultiEnergy_Process == 1 ? 1 : Instance.Prop_Attr_UROM_ImageEnergyType)));
            bool isLinearImage = VisibilityManager.Instance.IsAcqPageButtonVisible(Instance, "IsLinearImage");
            if (isLinearImage)
            {
                // Only linear panels get a display mode here: PREVIEW when the detector reports
                // preview mode, otherwise QUICK_OVERVIEW.
                ImageViewCtrl.SetImageDisplayMode(isLinearImage ? IMG.PanelType.LINEAR : IMG.PanelType.PLANE,
                                      Instance.DTDI_IsPreviewMode() ? IMG.ImageDisplayMode.PREVIEW : IMG.ImageDisplayMode.QUICK_OVERVIEW
                                  );
            }
            // Radios are re-synced with the device word on every show, because the option may have
            // changed on another page.
            ResetCorrectionRadioStatus();
            // When a layout configuration exists for the product it wins and the whole switch
            // below is skipped; the switch is the fallback for products without one.
            if (!InitpanelAfterVisibleChanged())
            {
                switch ((Enm_ProdType)Instance.Prop_Attr_UROM_ProductNo)
                {
                    case Enm_ProdType.PRODUCT_NO_58:
                        // For product 58 the prepare button is hidden when FluroSync is 1 and
                        // shown otherwise.
                        PrepAcqBtn.Visibility = 1 == Instance.Prop_Attr_UROM_FluroSync ? Visibility.Collapsed : Visibility.Visible;
                        break;
                    case Enm_ProdType.PRODUCT_NO_11:
                        // Product 11 visibility depends on exposure mode, trigger mode and
                        // authority; MammoButtonControl holds that rule.
                        MammoButtonControl();
                        break;
                    case Enm_ProdType.PRODUCT_NO_45:
                        // Manual trigger combined with PrepCapMode 1 swaps the ordinary
                        // acquisition buttons for the self-capture and power-off buttons.
                        if ((int)Enm_IdcMode.E_IDC_MANNUAL == Instance.Prop_Attr_UROM_TriggerMode
                            && 1 == Instance.Prop_Attr_UROM_PrepCapMode)
                        {
                            ClearBtn.Visibility = Visibility.Collapsed;
                            SingleAcqBtn.Visibility = Visibility.Collapsed;
                            PrepAcqBtn.Visibility = Visibility.Collapsed;
                            StartAcqBtn.Visibility = Visibility.Collapsed;
                            StartSelfCapBtn.Visibility = Visibility.Visible;
                            StopSelfCapBtn.Visibility = Visibility.Visible;
                            PowerOffBtn.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            ClearBtn.Visibility = Visibility.Visible;
                            SingleAcqBtn.Visibility = Visibility.Visible;
                            PrepAcqBtn.Visibility = Visibility.Visible;
                            StartAcqBtn.Visibility = Visibility.Visible;
                            StartSelfCapBtn.Visibility = Visibility.Collapsed;
                            StopSelfCapBtn.Visibility = Visibility.Collapsed;
                            PowerOffBtn.Visibility = Visibility.Collapsed;
                        }
                        break;
                    case Enm_ProdType.X120DXDD:
                        ClearBtn.Visibility = Visibility.Visible;
                        SingleAcqBtn.Visibility = Visibility.Visible;
                        PrepAcqBtn.Visibility = Visibility.Visible;
                        StartAcqBtn.Visibility = Visibility.Visible;
                        StartSelfCapBtn.Visibility = Visibility.Collapsed;
                        StopSelfCapBtn.Visibility = Visibility.Collapsed;
                        PowerOffBtn.Visibility = Visibility.Visible;
                        Acq2Btn.Visibility = Visibility.Visible;
                        AecPreExpBtn.Visibility = Visibility.Collapsed;
                        EnableOutExpBtn.Visibility = Visibility.Visible;
                        ProhibitOutExpBtn.Visibility = Visibility.Visible;
                        ActiveSensorBtn.Visibility = Visibility.Collapsed;
                        StitchingFlowBtn.Visibility = Visibility.Visible;
                        // Same override as other cases: manual trigger with PrepCapMode 1 hides
                        // clear, single, prepare and start and shows Acq2 and AEC pre-exposure,
                        // keeping the other values just set.
                        if ((int)Enm_IdcMode.E_IDC_MANNUAL == Instance.Prop_Attr_UROM_TriggerMode
                            && 1 == Instance.Prop_Attr_UROM_PrepCapMode)
                        {
                            ClearBtn.Visibility = Visibility.Collapsed;
                            SingleAcqBtn.Visibility = Visibility.Collapsed;
                            PrepAcqBtn.Visibility = Visibility.Collapsed;
                            StartAcqBtn.Visibility = Visibility.Collapsed;
                            Acq2Btn.Visibility = Visibility.Visible;
                            AecPreExpBtn.Visibility = Visibility.Visible;
                        }
                        break;
                    // Product 152 has no manual-prepare override; it also adds image recovery and
                    // AEC channel selection.
                    case Enm_ProdType.PRODUCT_NO_152:
                        ClearBtn.Visibility = Visibility.Visible;
                        SingleAcqBtn.Visibility = Visibility.Visible;
                        PrepAcqBtn.Visibility = Visibility.Visible;
                        StartAcqBtn.Visibility = Visibility.Visible;
                        StartSelfCapBtn.Visibility = Visibility.Collapsed;
                        StopSelfCapBtn.Visibility = Visibility.Collapsed;
                        PowerOffBtn.Visibility = Visibility.Visible;
                        Acq2Btn.Visibility = Visibility.Visible;
                        AecPreExpBtn.Visibility = Visibility.Collapsed;
                        EnableOutExpBtn.Visibility = Visibility.Collapsed;
                        ProhibitOutExpBtn.Visibility = Visibility.Collapsed;
                        ActiveSensorBtn.Visibility = Visibility.Collapsed;
                        ImageRecoveryBtn.Visibility = Visibility.Visible;
                        AecChnlSelBtn.Visibility = Visibility.Visible;
                        break;
                    case Enm_ProdType.PRODUCT_NO_91:
                        ClearBtn.Visibility = Visibility.Visible;
                        SingleAcqBtn.Visibility = Visibility.Visible;
                        PrepAcqBtn.Visibility = Visibility.Visible;
                        StartAcqBtn.Visibility = Visibility.Visible;
                        StartSelfCapBtn.Visibility = Visibility.Collapsed;
                        StopSelfCapBtn.Visibility = Visibility.Collapsed;
                        PowerOffBtn.Visibility = Visibility.Visible;
                        Acq2Btn.Visibility = Visibility.Collapsed;
                        AecPreExpBtn.Visibility = Visibility.Collapsed;
                        EnableOutExpBtn.Visibility = Visibility.Visible;
                        ProhibitOutExpBtn.Visibility = Visibility.Visible;
                        ActiveSensorBtn.Visibility = Visibility.Collapsed;
                        if ((int)Enm_IdcMode.E_IDC_MANNUAL == Instance.Prop_Attr_UROM_TriggerMode
                            && 1 == Instance.Prop_Attr_UROM_PrepCapMode)
                        {
                            ClearBtn.Visibility = Visibility.Collapsed;
                            SingleAcqBtn.Visibility = Visibility.Collapsed;
                            PrepAcqBtn.Visibility = Visibility.Collapsed;
                            StartAcqBtn.Visibility = Visibility.Collapsed;
                            Acq2Btn.Visibility = Visibility.Visible;
                            AecPreExpBtn.Visibility = Visibility.Visible;
                        }
                        break;
                    case Enm_ProdType.X120IIC:
                        ClearBtn.Visibility = Visibility.Visible;
                        SingleAcqBtn.Visibility = Visibility.Visible;
                        PrepAcqBtn.Visibility = Visibility.Visible;
                        StartAcqBtn.Visibility = Visibility.Visible;
                        StartSelfCapBtn.Visibility = Visibility.Collapsed;
                        StopSelfCapBtn.Visibility = Visibility.Collapsed;
                        PowerOffBtn.Visibility = Visibility.Visible;
                        Acq2Btn.Visibility = Visibility.Collapsed;
                        AecPreExpBtn.Visibility = Visibility.Collapsed;
                        EnableOutExpBtn.Visibility = Visibility.Collapsed;
                        ProhibitOutExpBtn.Visibility = Visibility.Collapsed;
                        ActiveSensorBtn.Visibility = Visibility.Collapsed;
                        ImageRecoveryBtn.Visibility = Visibility.Visible;
                        StitchingFlowBtn.Visibility = Visibility.Visible;
                        break;
                    // Products 85 and X92I share one layout, which also shows all four offset
                    // radios.
                    case Enm_ProdType.PRODUCT_NO_85:
                    case Enm_ProdType.X92I:
                        ClearBtn.Visibility = Visibility.Visible;
                        SingleAcqBtn.Visibility = Visibility.Visible;
                        PrepAcqBtn.Visibility = Visibility.Visible;
                        StartAcqBtn.Visibility = Visibility.Visible;
                        StartSelfCapBtn.Visibility = Visibility.Collapsed;
                        StopSelfCapBtn.Visibility = Visibility.Collapsed;
                        PowerOffBtn.Visibility = Visibility.Visible;
                        Acq2Btn.Visibility = Visibility.Collapsed;
                        AecPreExpBtn.Visibility = Visibility.Collapsed;
                        EnableOutExpBtn.Visibility = Visibility.Collapsed;
                        ProhibitOutExpBtn.Visibility = Visibility.Collapsed;
                        ActiveSensorBtn.Visibility = Visibility.Collapsed;
                        ImageRecoveryBtn.Visibility = Visibility.Visible;
                        HWPreOffsetRB.Visibility = Visibility.Visible;
                        SWPreOffsetRB.Visibility = Visibility.Visible;
                        HWPostOffsetRB.Visibility = Visibility.Visible;
                        SWPostOffsetRB.Visibility = Visibility.Visible;
                        StitchingFlowBtn.Visibility = Visibility.Visible;
                        if ((int)Enm_IdcMode.E_IDC_MANNUAL == Instance.Prop_Attr_UROM_TriggerMode
                            && 1 == Instance.Prop_Attr_UROM_PrepCapMode)
                        {
                            ClearBtn.Visibility = Visibility.Collapsed;
                            SingleAcqBtn.Visibility = Visibility.Collapsed;
                            PrepAcqBtn.Visibility = Visibility.Collapsed;
                            StartAcqBtn.Visibility = Visibility.Collapsed;
                            Acq2Btn.Visibility = Visibility.Visible;
                            AecPreExpBtn.Visibility = Visibility.Visible;
                        }
                        break;
                    // X187I and X255I add the stop and AEC channel buttons to the 85/X92I layout.
                    case Enm_ProdType.X187I:
                    case Enm_ProdType.X255I:
                        ClearBtn.Visibility = Visibility.Visible;
                        SingleAcqBtn.Visibility = Visibility.Visible;
                        PrepAcqBtn.Visibility = Visibility.Visible;
                        StartAcqBtn.Visibility = Visibility.Visible;
                        StartSelfCapBtn.Visibility = Visibility.Collapsed;
                        StopSelfCapBtn.Visibility = Visibility.Collapsed;
                        PowerOffBtn.Visibility = Visibility.Visible;
                        Acq2Btn.Visibility = Visibility.Collapsed;
                        AecPreExpBtn.Visibility = Visibility.Collapsed;
                        EnableOutExpBtn.Visibility = Visibility.Collapsed;
                        ProhibitOutExpBtn.Visibility = Visibility.Collapsed;
                        ActiveSensorBtn.Visibility = Visibility.Collapsed;
                        ImageRecoveryBtn.Visibility = Visibility.Visible;
                        HWPreOffsetRB.Visibility = Visibility.Visible;
                        SWPreOffsetRB.Visibility = Visibility.Visible;
                        HWPostOffsetRB.Visibility = Visibility.Visible;
                        SWPostOffsetRB.Visibility = Visibility.Visible;
                        StitchingFlowBtn.Visibility = Visibility.Visible;
                        StopAcqBtn.Visibility = Visibility.Visible;
                        if ((int)Enm_IdcMode.E_IDC_MANNUAL == Instance.Prop_Attr_UROM_TriggerMode
                            && 1 == Instance.Prop_Attr_UROM_PrepCapMode)
                        {
                            ClearBtn.Visibility = Visibility.Collapsed;
                            SingleAcqBtn.Visibility = Visibility.Collapsed;
                            PrepAcqBtn.Visibility = Visibility.Collapsed;
                            StartAcqBtn.Visibility = Visibility.Collapsed;
                            Acq2Btn.Visibility = Visibility.Visible;
                            AecPreExpBtn.Visibility = Visibility.Visible;
                        }
                        AecChnlSelBtn.Visibility = Visibility.Visible;
                        break;
                    case Enm_ProdType.X160I:
                        ClearBtn.Visibility = Visibility.Visible;
                        SingleAcqBtn.Visibility = Visibility.Visible;
                        PrepAcqBtn.Visibility = Visibility.Visible;
                        StartAcqBtn.Visibility = Visibility.Visible;
                        StartSelfCapBtn.Visibility = Visibility.Collapsed;
                        StopSelfCapBtn.Visibility = Visibility.Collapsed;
                        PowerOffBtn.Visibility = Visibility.Visible;
                        Acq2Btn.Visibility = Visibility.Collapsed;
                        AecPreExpBtn.Visibility = Visibility.Collapsed;
                        EnableOutExpBtn.Visibility = Visibility.Visible;
                        ProhibitOutExpBtn.Visibility = Visibility.Visible;
                        ActiveSensorBtn.Visibility = Visibility.Visible;
                        ImageRecoveryBtn.Visibility = Visibility.Visible;
                        HWPreOffsetRB.Visibility = Visibility.Visible;
                        SWPreOffsetRB.Visibility = Visibility.Visible;
                        HWPostOffsetRB.Visibility = Visibility.Visible;
                        SWPostOffsetRB.Visibility = Visibility.Visible;
                        StopAcqBtn.Visibility = Visibility.Visible;
                        if ((int)Enm_IdcMode.E_IDC_MANNUAL == Instance.Prop_Attr_UROM_TriggerMode
                            && 1 == Instance.Prop_Attr_UROM_PrepCapMode)
                        {
                            ClearBtn.Visibility = Visibility.Collapsed;
                            SingleAcqBtn.Visibility = Visibility.Collapsed;
                            PrepAcqBtn.Visibility = Visibility.Collapsed;
                            StartAcqBtn.Visibility = Visibility.Collapsed;
                            Acq2Btn.Visibility = Visibility.Visible;
                            AecPreExpBtn.Visibility = Visibility.Visible;
                        }
                        break;
                    // These six products share a layout with active and deactive sensor buttons
                    // and no stitching flow.
                    case Enm_ProdType.X109I:
                    case Enm_ProdType.X150I:
                    case Enm_ProdType.X167I:
                    case Enm_ProdType.X270:
                    case Enm_ProdType.X272:
                    case Enm_ProdType.X288:
                        ClearBtn.Visibility = Visibility.Visible;
                        SingleAcqBtn.Visibility = Visibility.Visible;
                        PrepAcqBtn.Visibility = Visibility.Visible;
                        StartAcqBtn.Visibility = Visibility.Visible;
                        StartSelfCapBtn.Visibility = Visibility.Collapsed;
                        StopSelfCapBtn.Visibility = Visibility.Collapsed;
                        PowerOffBtn.Visibility = Visibility.Visible;
                        Acq2Btn.Visibility = Visibility.Collapsed;
                        AecPreExpBtn.Visibility = Visibility.Collapsed;
                        EnableOutExpBtn.Visibility = Visibility.Collapsed;
                        ProhibitOutExpBtn.Visibility = Visibility.Collapsed;
                        ActiveSensorBtn.Visibility = Visibility.Visible;
                        DeactiveSensorBtn.Visibility = Visibility.Visible;
                        StitchingFlowBtn.Visibility = Visibility.Collapsed;
                        ImageRecoveryBtn.Visibility = Visibility.Visible;
                        break;
                    // These three products add sleep, wake-up and dual-energy buttons.
                    case Enm_ProdType.X24I_3:
                    case Enm_ProdType.X42I_2A:
                    case Enm_ProdType.X53I:
                        ClearBtn.Visibility = Visibility.Visible;
                        SingleAcqBtn.Visibility = Visibility.Visible;
                        PrepAcqBtn.Visibility = Visibility.Visible;
                        StartAcqBtn.Visibility = Visibility.Visible;
                        StartSelfCapBtn.Visibility = Visibility.Collapsed;
                        StopSelfCapBtn.Visibility = Visibility.Collapsed;
                        PowerOffBtn.Visibility = Visibility.Visible;
                        SleepBtn.Visibility = Visibility.Visible;
                        WackupBtn.Visibility = Visibility.Visible;
                        Acq2Btn.Visibility = Visibility.Visible;
                        AecPreExpBtn.Visibility = Visibility.Collapsed;
                        EnableOutExpBtn.Visibility = Visibility.Collapsed;
                        ProhibitOutExpBtn.Visibility = Visibility.Collapsed;
                        ActiveSensorBtn.Visibility = Visibility.Visible;
                        DeactiveSensorBtn.Visibility = Visibility.Visible;
                        StitchingFlowBtn.Visibility = Visibility.Visible;
                        DualEnergyBtn.Visibility = Visibility.Visible;
                        ImageRecoveryBtn.Visibility = Visibility.Visible;
                        break;
                    case Enm_ProdType.X42IA:
                    case Enm_ProdType.X48I:
                        ClearBtn.Visibility = Visibility.Visible;
                        SingleAcqBtn.Visibility = Visibility.Visible;
                        PrepAcqBtn.Visibility = Visibility.Visible;
                        StartAcqBtn.Visibility = Visibility.Visible;
                        StartSelfCapBtn.Visibility = Visibility.Collapsed;
                        StopSelfCapBtn.Visibility = Visibility.Collapsed;
                        PowerOffBtn.Visibility = Visibility.Visible;
                        Acq2Btn.Visibility = Visibility.Visible;
                        AecPreExpBtn.Visibility = Visibility.Collapsed;
                        EnableOutExpBtn.Visibility = Visibility.Collapsed;
                        ProhibitOutExpBtn.Visibility = Visibility.Collapsed;
                        ActiveSensorBtn.Visibility = Visibility.Visible;
                        DeactiveSensorBtn.Visibility = Visibility.Visible;
                        StitchingFlowBtn.Visibility = Visibility.Visible;
                        AecChnlSelBtn.Visibility = Visibility.Visible;
                        DualEnergyBtn.Visibility = Visibility.Visible;
                        ImageRecoveryBtn.Visibility = Visibility.Visible;
                        break;
                    case Enm_ProdType.PRODUCT_NO_41:
                    case Enm_ProdType.PRODUCT_NO_93:
                    case Enm_ProdType.PRODUCT_NO_101:
                        ClearBtn.Visibility = Visibility.Visible;
                        SingleAcqBtn.Visibility = Visibility.Visible;
                        PrepAcqBtn.Visibility = Visibility.Visible;
                        StartAcqBtn.Visibility = Visibility.Visible;
                        StartSelfCapBtn.Visibility = Visibility.Collapsed;
                        StopSelfCapBtn.Visibility = Visibility.Collapsed;
                        PowerOffBtn.Visibility = Visibility.Visible;
                        Acq2Btn.Visibility = Visibility.Collapsed;
                        AecPreExpBtn.Visibility = Visibility.Collapsed;
                        EnableOutExpBtn.Visibility = Visibility.Collapsed;
                        ProhibitOutExpBtn.Visibility = Visibility.Collapsed;
                        ActiveSensorBtn.Visibility = Visibility.Collapsed;
                        break;
                    case Enm_ProdType.PRODUCT_NO_80:
                        ClearBtn.Visibility = Visibility.Visible;
                        SingleAcqBtn.Visibility = Visibility.Visible;
                        PrepAcqBtn.Visibility = Visibility.Visible;
                        StartAcqBtn.Visibility = Visibility.Visible;
                        StartSelfCapBtn.Visibility = Visibility.Collapsed;
                        StopSelfCapBtn.Visibility = Visibility.Collapsed;
                        PowerOffBtn.Visibility = Visibility.Collapsed;
                        Acq2Btn.Visibility = Visibility.Collapsed;
                        AecPreExpBtn.Visibility = Visibility.Collapsed;
                        EnableOutExpBtn.Visibility = Visibility.Collapsed;
                        ProhibitOutExpBtn.Visibility = Visibility.Collapsed;
                        ActiveSensorBtn.Visibility = Visibility.Collapsed;
                        break;
                    // Product 153 is the only fallback case that hides the pre-offset radios and
                    // the sequence save settings.
                    case Enm_ProdType.PRODUCT_NO_153:
                        SWPreOffsetRB.Visibility = Visibility.Collapsed;
                        HWPreOffsetRB.Visibility = Visibility.Collapsed;
                        SWPostOffsetRB.Visibility = Visibility.Visible;
                        HWPostOffsetRB.Visibility = Visibility.Visible;
                        SWGainRB.Visibility = Visibility.Visible;
                        HWGainRB.Visibility = Visibility.Visible;
                        SWDefectRB.Visibility = Visibility.Visible;
                        HWDefectRB.Visibility = Visibility.Visible;
                        ClearBtn.Visibility = Visibility.Visible;
                        SingleAcqBtn.Visibility = Visibility.Visible;
                        PrepAcqBtn.Visibility = Visibility.Visible;
                        StartAcqBtn.Visibility = Visibility.Visible;
                        StartSelfCapBtn.Visibility = Visibility.Collapsed;
                        StopSelfCapBtn.Visibility = Visibility.Collapsed;
                        SeqSaveSet.Visibility = Visibility.Collapsed;
                        Acq2Btn.Visibility = Visibility.Collapsed;
                        SleepBtn.Visibility = Visibility.Visible;
                        WackupBtn.Visibility = Visibility.Visible;
                        EnableOutExpBtn.Visibility = Visibility.Collapsed;
                        ProhibitOutExpBtn.Visibility = Visibility.Collapsed;
                        ActiveSensorBtn.Visibility = Visibility.Collapsed;
                        DeactiveSensorBtn.Visibility = Visibility.Collapsed;
                        StitchingFlowBtn.Visibility = Visibility.Collapsed;
                        ImageRecoveryBtn.Visibility = Visibility.Visible;
                        PowerOffBtn.Visibility = Visibility.Visible;
                        break;
                    case Enm_ProdType.X123IIIS:
                    case Enm_ProdType.X166I:
                        ClearBtn.Visibility = Visibility.Visible;
                        SingleAcqBtn.Visibility = Visibility.Visible;
                        PrepAcqBtn.Visibility = Visibility.Visible;
                        StartAcqBtn.Visibility = Visibility.Visible;
                        StartSelfCapBtn.Visibility = Visibility.Collapsed;
                        StopSelfCapBtn.Visibility = Visibility.Collapsed;
                        PowerOffBtn.Visibility = Visibility.Visible;
                        Acq2Btn.Visibility = Visibility.Collapsed;
                        AecPreExpBtn.Visibility = Visibility.Collapsed;
                        EnableOutExpBtn.Visibility = Visibility.Collapsed;
                        ProhibitOutExpBtn.Visibility = Visibility.Collapsed;
                        ActiveSensorBtn.Visibility = Visibility.Collapsed;
                        DeactiveSensorBtn.Visibility = Visibility.Collapsed;
                        ImageRecoveryBtn.Visibility = Visibility.Visible;
                        break;
                    // Product 247 shows only the start button among acquisition buttons; the
                    // single button keeps whatever InitPanel set.
                    case Enm_ProdType.PRODUCT_NO_247:
                        ClearBtn.Visibility = Visibility.Collapsed;
                        SleepBtn.Visibility = Visibility.Collapsed;
                        WackupBtn.Visibility = Visibility.Collapsed;
                        PrepAcqBtn.Visibility = Visibility.Collapsed;
                        StartAcqBtn.Visibility = Visibility.Visible;
                        Acq2Btn.Visibility = Visibility.Collapsed;
                        AecPreExpBtn.Visibility = Visibility.Collapsed;
                        StartSelfCapBtn.Visibility = Visibility.Collapsed;
                        StopSelfCapBtn.Visibility = Visibility.Collapsed;
                        PowerOffBtn.Visibility = Visibility.Collapsed;
                        EnableOutExpBtn.Visibility = Visibility.Collapsed;
                        ProhibitOutExpBtn.Visibility = Visibility.Collapsed;
                        ActiveSensorBtn.Visibility = Visibility.Collapsed;
                        DeactiveSensorBtn.Visibility = Visibility.Collapsed;
                        break;
                    default:
                        // In the default layout the clear button appears only in AED trigger mode.
                        if ((int)Enm_IdcMode.E_IDC_AED == Instance.Prop_Attr_UROM_TriggerMode)
                        {
                            ClearBtn.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            ClearBtn.Visibility = Visibility.Collapsed;
                        }
                        // Manual trigger with PrepCapMode 1 shows Acq2 instead of prepare and
                        // start, and a nested product switch adds self-capture, power and exposure
                        // buttons for some products.
                        if ((int)Enm_IdcMode.E_IDC_MANNUAL == Instance.Prop_Attr_UROM_TriggerMode
                            && 1 == Instance.Prop_Attr_UROM_PrepCapMode)
                        {
                            PrepAcqBtn.Visibility = Visibility.Collapsed;
                            StartAcqBtn.Visibility = Visibility.Collapsed;
                            Acq2Btn.Visibility = Visibility.Visible;
                            Enm_ProdType prod = (Enm_ProdType)Instance.Prop_Attr_UROM_ProductNo;
                            switch (prod)
                            {
                                case Enm_ProdType.X61I:
                                case Enm_ProdType.X98I:
                                case Enm_ProdType.X109I:
                                    StartSelfCapBtn.Visibility = Visibility.Visible;
                                    StopSelfCapBtn.Visibility = Visibility.Visible;
                                    PowerOffBtn.Visibility = Visibility.Visible;
                                    SleepBtn.Visibility = Visibility.Visible;
                                    WackupBtn.Visibility = Visibility.Visible;
                                    EnableOutExpBtn.Visibility = Visibility.Visible;
                                    ProhibitOutExpBtn.Visibility = Visibility.Visible;
                                    break;
                                case Enm_ProdType.PRODUCT_NO_41:
                                case Enm_ProdType.PRODUCT_NO_60:
                                case Enm_ProdType.PRODUCT_NO_88:
                                    StartSelfCapBtn.Visibility = Visibility.Visible;
                                    StopSelfCapBtn.Visibility = Visibility.Visible;
                                    break;
                                case Enm_ProdType.PRODUCT_NO_32:
                                case Enm_ProdType.PRODUCT_NO_37:
                                case Enm_ProdType.PRODUCT_NO_59:
                                case Enm_ProdType.PRODUCT_NO_62:
                                    AecPreExpBtn.Visibility = Visibility.Visible;
                                    break;
                                
                                default:
                                    break;
                            }
                        }
                        else
                        {
                            if ((int)(Enm_ProdType.PRODUCT_NO_41) == Instance.Prop_Attr_UROM_ProductNo)
                            {
                                SleepBtn.Visibility = Visibility.Collapsed;
                                WackupBtn.Visibility = Visibility.Collapsed;
                            }
                            // Every other trigger setup shows prepare and start and hides the
                            // extra buttons.
                            PrepAcqBtn.Visibility = Visibility.Visible;
                            StartAcqBtn.Visibility = Visibility.Visible;
                            Acq2Btn.Visibility = Visibility.Collapsed;
                            AecPreExpBtn.Visibility = Visibility.Collapsed;
                            StartSelfCapBtn.Visibility = Visibility.Collapsed;
                            StopSelfCapBtn.Visibility = Visibility.Collapsed;
                            PowerOffBtn.Visibility = Visibility.Collapsed;
                            EnableOutExpBtn.Visibility = Visibility.Collapsed;
                            ProhibitOutExpBtn.Visibility = Visibility.Collapsed;
                            ActiveSensorBtn.Visibility = Visibility.Collapsed;
                            DeactiveSensorBtn.Visibility = Visibility.Collapsed;
                        }
                        break;
                }
                // The mask test requires every bit of EG_FACTORY_MANAGER to be set in the
                // authority; the disconnect button is only ever made visible here, never hidden.
                int auth = Instance.Prop_Attr_Authority;
                if ((int)Enm_Grade.EG_FACTORY_MANAGER == (auth & (int)Enm_Grade.EG_FACTORY_MANAGER))
                {
                    DisConnectBtn.Visibility = Visibility.Visible;
                }
            }
            // During a sequence the thumbnail list stays frozen as
            // SetImageViewCtrlParamsInEnterSeqAcq left it; otherwise updates are turned back on.
            if (!StatusControler.IsSequenceAcq)
            {
                ImageViewCtrl.EnableUpdateImageList(true);
            }
            // Re-reads the sequence interval because it may have changed while the page was
            // hidden.
            ImageViewCtrl.InitFPS(Instance.Prop_Attr_UROM_SequenceIntervalTime);
        }

        /// <summary>
        /// 针对曝光录入的界面可见性调整，注：保证调用一次
        /// </summary>
        /// <returns>调整成功</returns>
        private bool InitPanelAfterConnected()
        {
            // A missing product layout returns false without changing any control, so InitPanel
            // falls back to its product switch.
            try
            {                
                if (!VisibilityManager.Instance.IsProductCfgExisted(Instance.Prop_Attr_UROM_ProductNo))
                {
                    Log.Instance().Write("The product:{0} layout configuration not existed", Instance.Prop_Attr_UROM_ProductNo);
                    return false;
                }
                // Each element's x:Name is its key in the layout configuration, so renaming a
                // control in XAML changes which configuration entry applies.
                FrameworkElement[] elements = new FrameworkElement[]
                {
                    SWPreOffsetRB,
                    HWPreOffsetRB, 
                    SWPostOffsetRB, 
                    HWPostOffsetRB, 
                    SWGainRB, 
                    HWGainRB,
                    SWDefectRB, 
                    HWDefectRB, 
                    xLagOpt, 
                    xGridRm,
                    xVirtGrid, 
                    ClearBtn, 
                    SingleAcqBtn, 
                    PrepAcqBtn, 
                    Acq2Btn,
                    AecPreExpBtn,
                    StartAcqBtn,
                    StopAcqBtn, 
                    SleepBtn, 
                    WackupBtn, 
                    SaveBtn, 
                    FreeSeqAcq,
                    SeqAcq,
                    SeqSaveSet,
                    OQCSeqSave,
                    AecChnlSelBtn, 
                    ActiveSensorBtn,
                    PrepAcqBtn, 
                    DeactiveSensorBtn, 
                    EnableOutExpBtn, 
                    ProhibitOutExpBtn, 
                    StartSelfCapBtn,
                    StopSelfCapBtn, 
                    PowerOffBtn,
                    ImageRecoveryBtn,
                    StitchingFlowBtn,
                    RetriveFreshImagesBtn, 
                    AbortImageTransferBtn,
                    xExpectedAcquiredFrames, 
                    EnableDESubtractionCBX,
                    DisConnectBtn,
                    CombAcq,
                    EnableAutoSwap
                };

                foreach (var element in elements)
                {
                    element.Visibility =
                        VisibilityManager.Instance.IsAcqPageButtonVisible(Instance, element.Name) 
                        ? Visibility.Visible : Visibility.Collapsed;
                }
                
                // The layout's IsDynamicDetectorPanel flag chooses the status tracker used by
                // every acquisition handler.
                if (VisibilityManager.Instance.IsAcqPageButtonVisible(this.Instance, "IsDynamicDetectorPanel"))
                {
                    StatusControler = new DynamicStatusControl();
                }
                else
                {
                    StatusControler = new StaticStatusControl();
                }
                // On linear panels, users without all engineer bits get the OQC save button shown
                // and relabelled RealtimeSave, overriding the layout.
                if (
                    VisibilityManager.Instance.IsAcqPageButtonVisible(this.Instance, "IsLinearImage")
                    && ((int)(Enm_Grade.EG_ENGINEER) & Instance.Prop_Attr_Authority) != (int)Enm_Grade.EG_ENGINEER)
                {
                    OQCSeqSave.Content = "RealtimeSave";
                    OQCSeqSave.Visibility = Visibility.Visible;
                }
                
                // Factory managers get the hardware offset, gain and defect radios when the
                // calibration layout flag EnableHWDefectCorrectInFactoryMode is set, overriding
                // the visibility applied in the loop.
                if ((int)(Enm_Grade.EG_FACTORY_MANAGER) == (Instance.Prop_Attr_Authority & (int)Enm_Grade.EG_FACTORY_MANAGER)
                    && VisibilityManager.Instance.IsCalibPageButtonVisible(Instance, "EnableHWDefectCorrectInFactoryMode"))
                {
                    HWPreOffsetRB.Visibility = Visibility.Visible;
                    HWGainRB.Visibility = Visibility.Visible;
                    HWDefectRB.Visibility = Visibility.Visible;
                }
                
            }
            catch (Exception e)
            {
                // A failure part way through leaves the elements already changed as they are;
                // returning false makes InitPanel's fallback switch run over them.
                Log.Instance().Write("load xml failed! err:{0}", e.Message);
                return false;
            }
            return true;
        }
        /// <summary>
        /// 针对可见性状态变化后界面可能需要调整，注：保证调用多次
        /// </summary>
        /// <returns>调整成功</returns>
        private bool  InitpanelAfterVisibleChanged()
        {
            try
            {
                // Re-initialised on every show: 0 when the subtraction check box is explicitly
                // unchecked, otherwise the energy type; an indeterminate (null) state counts as
                // checked because only false selects 0.
                _SpliceCorrectProxy.Init(
                    EnableDESubtractionCBX.IsChecked == false ? 0 : Instance.Prop_Attr_UROM_ImageEnergyType,
                    Instance.Prop_Attr_WorkDir);
                // Without a product layout the caller runs its hard-coded switch instead.
                if (!VisibilityManager.Instance.IsProductCfgExisted(Instance.Prop_Attr_UROM_ProductNo))
                {
                    return false;
                }
                // Only these controls are re-read from the layout on each show; the rest keep what
                // InitPanelAfterConnected set.
                HWPostOffsetRB.Visibility = VisibilityManager.Instance.IsAcqPageButtonVisible(Instance, HWPostOffsetRB.Name) ? Visibility.Visible : Visibility.Collapsed;
                PrepAcqBtn.Visibility = VisibilityManager.Instance.IsAcqPageButtonVisible(Instance, PrepAcqBtn.Name) ? Visibility.Visible : Visibility.Collapsed;
                StopAcqBtn.Visibility = VisibilityManager.Instance.IsAcqPageButtonVisible(Instance, StopAcqBtn.Name) ? Visibility.Visible : Visibility.Collapsed;
                // Sequence and sequence-save settings copy the stop button's visibility, so the
                // three appear or disappear together.
                SeqAcq.Visibility = StopAcqBtn.Visibility;
                SeqSaveSet.Visibility = StopAcqBtn.Visibility;
            }
            catch (Exception e)
            {
                Log.Instance().Write("load xml failed! err:{0}", e.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// 初始化面板
        /// </summary>
        private void InitPanel()
        {
            // When the layout path succeeds it has already chosen StatusControler and all
            // visibility, so the fallback below is skipped.
            if (InitPanelAfterConnected())
            {
                return;
            }
            int auth = Instance.Prop_Attr_Authority;
            Enm_ProdType prod = ((Enm_ProdType)Instance.Prop_Attr_UROM_ProductNo);
            // Every case, including default, assigns StatusControler, so it is non-null after
            // InitPanel on either path.
            switch (prod)
            {
                case Enm_ProdType.PRODUCT_NO_32:
                case Enm_ProdType.PRODUCT_NO_37:
                    SeqSaveSet.Visibility = Visibility.Collapsed;
                    Acq2Btn.Visibility = Visibility.Visible;
                    AecPreExpBtn.Visibility = Visibility.Visible;
                    SleepBtn.Visibility = Visibility.Visible;
                    WackupBtn.Visibility = Visibility.Visible;
                    StatusControler = new StaticStatusControl();
                    break;
                case Enm_ProdType.PRODUCT_NO_59:
                case Enm_ProdType.PRODUCT_NO_62:
                    SeqSaveSet.Visibility = Visibility.Collapsed;
                    Acq2Btn.Visibility = Visibility.Visible;
                    AecPreExpBtn.Visibility = Visibility.Visible;
                    SleepBtn.Visibility = Visibility.Visible;
                    WackupBtn.Visibility = Visibility.Visible;
                    StatusControler = new StaticStatusControl();
                    break;
                case Enm_ProdType.PRODUCT_NO_39:
                case Enm_ProdType.X51I:
                case Enm_ProdType.X52I:
                    SeqSaveSet.Visibility = Visibility.Collapsed;
                    Acq2Btn.Visibility = Visibility.Visible;
                    StatusControler = new StaticStatusControl();
                    break;
                case Enm_ProdType.X61I:
                case Enm_ProdType.X98I:
                    // For X61I and X98I the sequence save settings end Visible, because the later
                    // assignment overrides the first.
                    SeqSaveSet.Visibility = Visibility.Collapsed;
                    Acq2Btn.Visibility = Visibility.Visible;
                    StatusControler = new StaticStatusControl();
                    SleepBtn.Visibility = Visibility.Visible;
                    WackupBtn.Visibility = Visibility.Visible;
                    SeqSaveSet.Visibility = Visibility.Visible;
                    SeqAcq.Visibility = Visibility.Visible;
                    StopAcqBtn.Visibility = Visibility.Visible;
                    break;
                case Enm_ProdType.PRODUCT_NO_60:
                case Enm_ProdType.PRODUCT_NO_88:
                    SleepBtn.Visibility = Visibility.Collapsed;
                    WackupBtn.Visibility = Visibility.Collapsed;
                    SeqSaveSet.Visibility = Visibility.Collapsed;
                    Acq2Btn.Visibility = Visibility.Visible;
                    StatusControler = new StaticStatusControl();
                    break;
                case Enm_ProdType.PRODUCT_NO_45:
                    SeqSaveSet.Visibility = Visibility.Collapsed;
                    Acq2Btn.Visibility = Visibility.Visible;
                    StatusControler = new StaticStatusControl();
                    SleepBtn.Visibility = Visibility.Visible;
                    WackupBtn.Visibility = Visibility.Visible;
                    EnableOutExpBtn.Visibility = Visibility.Visible;
                    ProhibitOutExpBtn.Visibility = Visibility.Visible;
                    ActiveSensorBtn.Visibility = Visibility.Visible;
                    break;
                case Enm_ProdType.PRODUCT_NO_38:
                    HWPreOffsetRB.Visibility = Visibility.Collapsed;
                    HWPostOffsetRB.Visibility = Visibility.Collapsed;
                    HWDefectRB.Visibility = Visibility.Collapsed;
                    HWGainRB.Visibility = Visibility.Collapsed;
                    Acq2Btn.Visibility = Visibility.Visible;
                    SleepBtn.Visibility = Visibility.Collapsed;
                    WackupBtn.Visibility = Visibility.Collapsed;
                    SeqSaveSet.Visibility = Visibility.Collapsed;
                    StatusControler = new StaticStatusControl();
                    // The engineer test here passes if any engineer bit is set, unlike the
                    // factory-manager test, which needs all of them.
                    if (0 != (auth & (int)Enm_Grade.EG_ENGINEER)){
                        EnableOutExpBtn.Visibility = Visibility.Visible;
                        ProhibitOutExpBtn.Visibility = Visibility.Visible;
                        SetExpButtonStateBinding();
                    }
                    break;
                case Enm_ProdType.PRODUCT_NO_11:
                    SWPreOffsetRB.Visibility = Visibility.Collapsed;
                    HWPreOffsetRB.Visibility = Visibility.Collapsed;
                    HWDefectRB.Visibility = Visibility.Collapsed;
                    HWGainRB.Visibility = Visibility.Collapsed;
                    SleepBtn.Visibility = Visibility.Collapsed;
                    WackupBtn.Visibility = Visibility.Collapsed;
                    SeqSaveSet.Visibility = Visibility.Collapsed;
                    MammoButtonControl();
                    StatusControler = new StaticStatusControl();
                    break;
                case Enm_ProdType.PRODUCT_NO_58:
                    ClearBtn.Visibility = Visibility.Collapsed;
                    HWPreOffsetRB.Visibility = Visibility.Collapsed;
                    HWPostOffsetRB.Visibility = Visibility.Collapsed;
                    HWDefectRB.Visibility = Visibility.Collapsed;
                    HWGainRB.Visibility = Visibility.Collapsed;
                    SleepBtn.Visibility = Visibility.Collapsed;
                    WackupBtn.Visibility = Visibility.Collapsed;
                    SeqSaveSet.Visibility = Visibility.Visible;
                    SeqAcq.Visibility = Visibility.Visible;
                    StopAcqBtn.Visibility = Visibility.Visible;
                    // Product 58 is the only fallback product tracked with DynamicStatusControl.
                    StatusControler = new DynamicStatusControl();
                    if (0 != (auth & (int)Enm_Grade.EG_ENGINEER))
                    {
                        EnableOutExpBtn.Visibility = Visibility.Visible;
                        ProhibitOutExpBtn.Visibility = Visibility.Visible;
                        SetExpButtonStateBinding();
                    }
                    break;
                case Enm_ProdType.X120DXDD:
                    SeqSaveSet.Visibility = Visibility.Collapsed;
                    Acq2Btn.Visibility = Visibility.Visible;
                    StatusControler = new StaticStatusControl();
                    SleepBtn.Visibility = Visibility.Collapsed;
                    WackupBtn.Visibility = Visibility.Collapsed;
                    EnableOutExpBtn.Visibility = Visibility.Visible;
                    ProhibitOutExpBtn.Visibility = Visibility.Visible;
                    ActiveSensorBtn.Visibility = Visibility.Collapsed;
                    EnableOutExpBtn.Visibility = Visibility.Visible;
                    ProhibitOutExpBtn.Visibility = Visibility.Visible;
                    StitchingFlowBtn.Visibility = Visibility.Visible;
                    break;
                case Enm_ProdType.PRODUCT_NO_152:
                    SeqSaveSet.Visibility = Visibility.Collapsed;
                    Acq2Btn.Visibility = Visibility.Visible;
                    StatusControler = new StaticStatusControl();
                    SleepBtn.Visibility = Visibility.Visible;
                    WackupBtn.Visibility = Visibility.Visible;
                    EnableOutExpBtn.Visibility = Visibility.Collapsed;
                    ProhibitOutExpBtn.Visibility = Visibility.Collapsed;
                    ActiveSensorBtn.Visibility = Visibility.Collapsed;
                    EnableOutExpBtn.Visibility = Visibility.Collapsed;
                    ProhibitOutExpBtn.Visibility = Visibility.Collapsed;
                    ImageRecoveryBtn.Visibility = Visibility.Visible;
                    AecChnlSelBtn.Visibility = Visibility.Visible;
                    break;
                case Enm_ProdType.PRODUCT_NO_80:
                case Enm_ProdType.PRODUCT_NO_91:
                    SeqSaveSet.Visibility = Visibility.Collapsed;
                    Acq2Btn.Visibility = Visibility.Collapsed;
                    StatusControler = new StaticStatusControl();
                    SleepBtn.Visibility = Visibility.Collapsed;
                    WackupBtn.Visibility = Visibility.Collapsed;
                    EnableOutExpBtn.Visibility = Visibility.Visible;
                    ProhibitOutExpBtn.Visibility = Visibility.Visible;
                    ActiveSensorBtn.Visibility = Visibility.Collapsed;
                    HWPreOffsetRB.Visibility = Visibility.Collapsed;
                    SWPreOffsetRB.Visibility = Visibility.Collapsed;
                    SWPostOffsetRB.Visibility = Visibility.Collapsed;
                    SWDefectRB.Visibility = Visibility.Collapsed;
                    SWGainRB.Visibility = Visibility.Collapsed;
                    break;
                case Enm_ProdType.PRODUCT_NO_85:
                case Enm_ProdType.X92I:
                case Enm_ProdType.X120IIC:
                    SeqSaveSet.Visibility = Visibility.Collapsed;
                    Acq2Btn.Visibility = Visibility.Collapsed;
                    StatusControler = new StaticStatusControl();
                    SleepBtn.Visibility = Visibility.Visible;
                    WackupBtn.Visibility = Visibility.Visible;
                    EnableOutExpBtn.Visibility = Visibility.Collapsed;
                    ProhibitOutExpBtn.Visibility = Visibility.Collapsed;
                    ActiveSensorBtn.Visibility = Visibility.Collapsed;
                    ImageRecoveryBtn.Visibility = Visibility.Visible;
                    HWPreOffsetRB.Visibility = Visibility.Collapsed;
                    SWPreOffsetRB.Visibility = Visibility.Collapsed;
                    SWPostOffsetRB.Visibility = Visibility.Visible;
                    SWDefectRB.Visibility = Visibility.Visible;
                    SWGainRB.Visibility = Visibility.Visible;
                    break;
                case Enm_ProdType.X187I:
                case Enm_ProdType.X255I:
                    Acq2Btn.Visibility = Visibility.Collapsed;
                    StatusControler = new StaticStatusControl();
                    SleepBtn.Visibility = Visibility.Visible;
                    WackupBtn.Visibility = Visibility.Visible;
                    EnableOutExpBtn.Visibility = Visibility.Collapsed;
                    ProhibitOutExpBtn.Visibility = Visibility.Collapsed;
                    ActiveSensorBtn.Visibility = Visibility.Collapsed;
                    ImageRecoveryBtn.Visibility = Visibility.Visible;
                    HWPreOffsetRB.Visibility = Visibility.Collapsed;
                    SWPreOffsetRB.Visibility = Visibility.Collapsed;
                    SWPostOffsetRB.Visibility = Visibility.Visible;
                    SWDefectRB.Visibility = Visibility.Visible;
                    SWGainRB.Visibility = Visibility.Visible;
                    StopAcqBtn.Visibility = Visibility.Visible;
                    break;
                case Enm_ProdType.X160I:
                    Acq2Btn.Visibility = Visibility.Collapsed;
                    StatusControler = new StaticStatusControl();
                    SleepBtn.Visibility = Visibility.Visible;
                    WackupBtn.Visibility = Visibility.Visible;
                    EnableOutExpBtn.Visibility = Visibility.Visible;
                    ProhibitOutExpBtn.Visibility = Visibility.Visible;
                    ActiveSensorBtn.Visibility = Visibility.Visible;
                    ImageRecoveryBtn.Visibility = Visibility.Visible;
                    HWPreOffsetRB.Visibility = Visibility.Collapsed;
                    SWPreOffsetRB.Visibility = Visibility.Collapsed;
                    SWPostOffsetRB.Visibility = Visibility.Visible;
                    SWDefectRB.Visibility = Visibility.Visible;
                    SWGainRB.Visibility = Visibility.Visible;
                    StopAcqBtn.Visibility = Visibility.Visible;
                    break;
                case Enm_ProdType.X109I:
                case Enm_ProdType.X150I:
                case Enm_ProdType.X167I:
                case Enm_ProdType.X270:
                case Enm_ProdType.X272:
                case Enm_ProdType.X288:
                    SeqSaveSet.Visibility = Visibility.Collapsed;
                    Acq2Btn.Visibility = Visibility.Collapsed;
                    StatusControler = new StaticStatusControl();
                    SleepBtn.Visibility = Visibility.Collapsed;
                    WackupBtn.Visibility = Visibility.Collapsed;
                    EnableOutExpBtn.Visibility = Visibility.Collapsed;
                    ProhibitOutExpBtn.Visibility = Visibility.Collapsed;
                    ActiveSensorBtn.Visibility = Visibility.Visible;
                    DeactiveSensorBtn.Visibility = Visibility.Visible;
                    HWPreOffsetRB.Visibility = Visibility.Collapsed;
                    SWPreOffsetRB.Visibility = Visibility.Collapsed;
                    SWPostOffsetRB.Visibility = Visibility.Visible;
                    SWDefectRB.Visibility = Visibility.Visible;
                    SWGainRB.Visibility = Visibility.Visible;
                    StitchingFlowBtn.Visibility = Visibility.Collapsed;
                    break;
                case Enm_ProdType.X24I_3:
                case Enm_ProdType.X42I_2A:
                case Enm_ProdType.X53I:
                case Enm_ProdType.X42IA:
                case Enm_ProdType.X48I:
                    SeqSaveSet.Visibility = Visibility.Collapsed;
                    Acq2Btn.Visibility = Visibility.Visible;
                    StatusControler = new StaticStatusControl();
                    SleepBtn.Visibility = Visibility.Collapsed;
                    WackupBtn.Visibility = Visibility.Collapsed;
                    EnableOutExpBtn.Visibility = Visibility.Collapsed;
                    ProhibitOutExpBtn.Visibility = Visibility.Collapsed;
                    ActiveSensorBtn.Visibility = Visibility.Visible;
                    DeactiveSensorBtn.Visibility = Visibility.Visible;
                    HWPreOffsetRB.Visibility = Visibility.Visible;
                    SWPreOffsetRB.Visibility = Visibility.Visible;
                    SWPostOffsetRB.Visibility = Visibility.Visible;
                    SWDefectRB.Visibility = Visibility.Visible;
                    SWGainRB.Visibility = Visibility.Visible;
                    StitchingFlowBtn.Visibility = Visibility.Visible;
                    break;
                case Enm_ProdType.PRODUCT_NO_153:
                    SeqSaveSet.Visibility = Visibility.Collapsed;
                    Acq2Btn.Visibility = Visibility.Collapsed;
                    StatusControler = new StaticStatusControl();
                    SleepBtn.Visibility = Visibility.Visible;
                    WackupBtn.Visibility = Visibility.Visible;
                    EnableOutExpBtn.Visibility = Visibility.Collapsed;
                    ProhibitOutExpBtn.Visibility = Visibility.Collapsed;
                    ActiveSensorBtn.Visibility = Visibility.Visible;
                    DeactiveSensorBtn.Visibility = Visibility.Visible;
                    HWPreOffsetRB.Visibility = Visibility.Collapsed;
                    SWPreOffsetRB.Visibility = Visibility.Collapsed;
                    SWPostOffsetRB.Visibility = Visibility.Visible;
                    SWDefectRB.Visibility = Visibility.Visible;
                    SWGainRB.Visibility = Visibility.Visible;
                    StitchingFlowBtn.Visibility = Visibility.Collapsed;
                    ImageRecoveryBtn.Visibility = Visibility.Visible;
                    PowerOffBtn.Visibility = Visibility.Visible;
                    PowerOffBtn.Visibility = Visibility.Visible;
                    break;
                case Enm_ProdType.X123IIIS:
                case Enm_ProdType.X166I:
                    SeqSaveSet.Visibility = Visibility.Collapsed;
                    Acq2Btn.Visibility = Visibility.Collapsed;
                    StatusControler = new StaticStatusControl();
                    SleepBtn.Visibility = Visibility.Visible;
                    WackupBtn.Visibility = Visibility.Visible;
                    EnableOutExpBtn.Visibility = Visibility.Collapsed;
                    ProhibitOutExpBtn.Visibility = Visibility.Collapsed;
                    ActiveSensorBtn.Visibility = Visibility.Visible;
                    DeactiveSensorBtn.Visibility = Visibility.Visible;
                    HWPreOffsetRB.Visibility = Visibility.Collapsed;
                    SWPreOffsetRB.Visibility = Visibility.Visible;
                    SWPostOffsetRB.Visibility = Visibility.Visible;
                    SWDefectRB.Visibility = Visibility.Visible;
                    SWGainRB.Visibility = Visibility.Visible;
                    RetriveFreshImagesBtn.Visibility = Visibility.Visible;
                    AbortImageTransferBtn.Visibility = Visibility.Visible;
                    ImageRecoveryBtn.Visibility = Visibility.Visible;
                    PowerOffBtn.Visibility = Visibility.Visible;
                    break;
                case Enm_ProdType.PRODUCT_NO_41:
                case Enm_ProdType.PRODUCT_NO_93:
                case Enm_ProdType.PRODUCT_NO_101:
                    SeqSaveSet.Visibility = Visibility.Collapsed;
                    Acq2Btn.Visibility = Visibility.Collapsed;
                    StatusControler = new StaticStatusControl();
                    SleepBtn.Visibility = Visibility.Visible;
                    WackupBtn.Visibility = Visibility.Visible;
                    EnableOutExpBtn.Visibility = Visibility.Collapsed;
                    ProhibitOutExpBtn.Visibility = Visibility.Collapsed;
                    ActiveSensorBtn.Visibility = Visibility.Collapsed;
                    HWPreOffsetRB.Visibility = Visibility.Collapsed;
                    SWPreOffsetRB.Visibility = Visibility.Collapsed;
                    SWPostOffsetRB.Visibility = Visibility.Visible;
                    SWDefectRB.Visibility = Visibility.Visible;
                    SWGainRB.Visibility = Visibility.Visible;
                    break;
                case Enm_ProdType.PRODUCT_NO_247:
                    HWPreOffsetRB.Visibility = Visibility.Collapsed;
                    HWPostOffsetRB.Visibility = Visibility.Collapsed;
                    HWDefectRB.Visibility = Visibility.Collapsed;
                    HWGainRB.Visibility = Visibility.Collapsed;
                    SleepBtn.Visibility = Visibility.Collapsed;
                    WackupBtn.Visibility = Visibility.Collapsed;
                    SeqSaveSet.Visibility = Visibility.Visible;
                    SWPostOffsetRB.Visibility = Visibility.Collapsed;
                    StatusControler = new StaticStatusControl();
                    SeqAcq.Visibility = Visibility.Collapsed;
                    OQCSeqSave.Visibility = Visibility.Collapsed;
                    SingleAcqBtn.Visibility = Visibility.Collapsed;
                    break;
                default:
                    HWPreOffsetRB.Visibility = Visibility.Collapsed;
                    HWPostOffsetRB.Visibility = Visibility.Collapsed;
                    HWDefectRB.Visibility = Visibility.Collapsed;
                    HWGainRB.Visibility = Visibility.Collapsed;
                    SleepBtn.Visibility = Visibility.Collapsed;
                    WackupBtn.Visibility = Visibility.Collapsed;
                    SeqSaveSet.Visibility = Visibility.Collapsed;
                    StatusControler = new StaticStatusControl();
                    break;
            }

            // Without an engineer bit, sequence, OQC save and single acquisition are hidden for
            // every product, and the stop button is hidden except for the products listed below.
            if (0 == (auth & (int)Enm_Grade.EG_ENGINEER))
            {
                SeqAcq.Visibility = Visibility.Collapsed;
                OQCSeqSave.Visibility = Visibility.Collapsed;
                SingleAcqBtn.Visibility = Visibility.Collapsed;
                Enm_ProdType prod2 = (Enm_ProdType)Instance.Prop_Attr_UROM_ProductNo;
                switch (prod2)
                {
                    case Enm_ProdType.PRODUCT_NO_58:
                    case Enm_ProdType.X61I:
                    case Enm_ProdType.X98I:
                    case Enm_ProdType.X109I:
                    case Enm_ProdType.X123IIIS:
                    case Enm_ProdType.X166I:
                    case Enm_ProdType.X167I:
                    case Enm_ProdType.PRODUCT_NO_247:
                        break;
                    default:
                        StopAcqBtn.Visibility = Visibility.Collapsed;
                        break;
                }
            }
            // The expected-frames input is hidden on every fallback path; only a layout
            // configuration can show it.
            xExpectedAcquiredFrames.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// ClearBtn点击响应
        /// </summary>
        /// <param name="sender">响应者</param>
        /// <param name="e">事件</param>
        private void Button_Clear(object sender, RoutedEventArgs e)
        {
            if (null == Instance)
            {
                return;
            }
            // Clear counts as started only when the proxy returns 1; the prepare and acquire
            // handlers below also accept 0.
            int ret = SdkInvokeProxy.Invoke((int)SDKCommand.Clear);
            if (1 == ret)
            {
                EnableAllUIElement(false);
                // The exposure window opens only in AED trigger mode and only if something
                // subscribed.
                if (StartExposeWindow != null && (int)Enm_IdcMode.E_IDC_AED == Instance.Prop_Attr_UROM_TriggerMode)
                {
                    StartExposeWindow();
                }
            }
        }

        /// <summary>
        /// PrepAcqBtn点击响应
        /// </summary>
        /// <param name="sender">响应者</param>
        /// <param name="e">事件</param>
        private void Button_PrepAcq(object sender, RoutedEventArgs e)
        {
            if (null == Instance)
            {
                return;
            }

            // Leaves cine playback so the next live image is shown rather than the recorded
            // sequence.
            ImageViewCtrl.ExitCinePlayMode();
            int ret = SdkInvokeProxy.Invoke((int)SDKCommand.PrepareAcq);
            // Return values 1 and 0 both lock the UI; any other value leaves the buttons enabled.
            if (1 == ret || 0 == ret)
            {
                // The save count stays visible only while OQC saving is on.
                if (!oqcSeqSaveParam.EnableSave)
                {
                    CountLabelVisible = false;
                }
                EnableAllUIElement(false);
                Instance.TASK = "Prep Acquire";
            }
            // Thumbnail updates are re-enabled whatever the command returned.
            ImageViewCtrl.EnableUpdateImageList(true);
            // Raised whatever the command returned.
            if (StopExposeWindow != null)
            {
                StopExposeWindow();
            }
        }

        /// <summary>
        /// Acq2Btn点击响应
        /// </summary>
        /// <param name="sender">响应者</param>
        /// <param name="e">事件</param>
        private void Button_Acq2(object sender, RoutedEventArgs e)
        {
            if (null == Instance)
            {
                return;
            }
            ImageViewCtrl.ExitCinePlayMode();
            // Same flow as prepare, without touching the count label or the exposure window.
            int ret = SdkInvokeProxy.Invoke((int)SDKCommand.Acq2);
            if (1 == ret || 0 == ret)
            {
                EnableAllUIElement(false);
                Instance.TASK = "Acquire Acquire";
            }
            ImageViewCtrl.EnableUpdateImageList(true);
        }

        private void Button_AecPreExp(object sender, RoutedEventArgs e)
        {
            if (null == Instance)
            {
                return;
            }
            ImageViewCtrl.ExitCinePlayMode();
            // Same flow as Acq2; the task text is shared with prepare.
            int ret = SdkInvokeProxy.Invoke((int)SDKCommand.AecPreExp);
            if (1 == ret || 0 == ret)
            {
                EnableAllUIElement(false);
                Instance.TASK = "Prep Acquire";
            }
            ImageViewCtrl.EnableUpdateImageList(true);
        }

        /// <summary>
        /// SingleAcqBtn点击响应
        /// </summary>
        /// <param name="sender">响应者</param>
        /// <param name="e">事件</param>
        private void Button_SingleAcq(object sender, RoutedEventArgs e){
            if (null == Instance){
                return;
            }
            ImageViewCtrl.ExitCinePlayMode();
            // Single acquisition accepts 1 or 0 as started and closes the exposure window
            // afterwards regardless.
            int ret = SdkInvokeProxy.Invoke((int)SDKCommand.SingleAcq);
            if (1 == ret || 0 == ret){
                EnableAllUIElement(false);
                Instance.TASK = "Single Acquire";
            }
            ImageViewCtrl.EnableUpdateImageList(true);
            if (StopExposeWindow != null){
                StopExposeWindow();
            }
        }

        /// <summary>
        /// FreeSeqAcq点击响应
        /// </summary>
        /// <param name="sender">响应者</param>
        /// <param name="e">事件</param>
        private void Button_FreeSeqAcq(object sender, RoutedEventArgs e){
            if (null == Instance){
                return;
            }
            // CanSequenceAcquire shows its own message on failure, so nothing else is reported
            // here.
            if (!CanSequenceAcquire()){
                return;
            }
            Prompt4SeqAcq();
            // The status switches to sequence mode before the command is sent; a result other than
            // 0 or 1 rolls it back below, while 0 leaves the sequence state set and the UI
            // enabled.
            StatusControler.UpdateStatusAfterSeqAcq();
            SetImageViewCtrlParamsInEnterSeqAcq();
            // The second argument 0 selects free running; Button_SeqAcq passes the expected frame
            // count instead.
            int ret = SdkInvokeProxy.Invoke((int)SDKCommand.FreeSequenceAcq, 0);

            if (1 == ret){
                // Frame counting and the count label start only after the command returned 1.
                SavedFrames.EnableUpdate = true;
                CountLabelVisible = true;
                EnableAllUIElement(false);
                Instance.TASK = "Free Sequence Acquiring";
            }
            else if (0 != ret){
                SetImageViewCtrlParamsInExitSeqAcq();
                StatusControler.UpdateStatusAfterStopAcq();
            }
        }

        /// <summary>
        /// SeqAcqBtn点击响应
        /// </summary>
        /// <param name="sender">响应者</param>
        /// <param name="e">事件</param>
        private void Button_SeqAcq(object sender, RoutedEventArgs e){
            if (null == Instance){
                return;
            }
            if (!CanSequenceAcquire()){
                return;
            }
            Prompt4SeqAcq();
            StatusControler.UpdateStatusAfterSeqAcq();
            SetImageViewCtrlParamsInEnterSeqAcq();
            // The frame count comes from the xExpectedAcquiredFrames input.
            int ret = SdkInvokeProxy.Invoke((int)SDKCommand.SequenceAcq,
                                            xExpectedAcquiredFrames.Value);
            if (1 == ret){
                SavedFrames.EnableUpdate = true;
                CountLabelVisible = true;
                EnableAllUIElement(false);
                Instance.TASK = "Sequence Acquiring";
            }
            else if ( 0 != ret){
                SetImageViewCtrlParamsInExitSeqAcq();
                StatusControler.UpdateStatusAfterStopAcq();
            }
        }

        /// <summary>
        /// 进入自动切换模式
        /// </summary>
        /// <param name="sender">响应者</param>
        /// <param name="e">事件</param>
        private void Button_EnterAutoSwap(object sender, RoutedEventArgs e)
        {
            if (null == Instance)
            {
                return;
            }
            // Switching auto-swap is only allowed while an acquisition is running; otherwise the
            // click does nothing.
            if (!IsAcquiring)
            {
                return;
            }
            int ret = 0;
            // A switch value of 0 leaves auto-swap and any other value enters it; this calls the
            // detector directly, bypassing the proxy.
            if (xAutoSwapSwitch.Value == 0)
            {
                ret = Instance.Invoke((int)SDKCommand.ExitAutoSwap);
            }
            else
            {
                ret = Instance.Invoke((int)SDKCommand.EnterAutoSwap);
            }
            // For direct Instance.Invoke calls any non-zero return is reported as a failure with
            // its decoded description.
            if (ret != 0)
            {
                MessageBox.Show(String.Format("Enter AutoSwap failed,err={0}", ErrorHelper.GetErrorDesp(ret)));
            }
        }

        /// <summary>
        /// 进入曝光平场修正采集模式
        /// </summary>
        /// <param name="sender">响应者</param>
        /// <param name="e">事件</param>
        private void Button_SeqCombAcq(object sender, RoutedEventArgs e)
        {
            if (null == Instance)
            {
                return;
            }
            if (!CanSequenceAcquire())
            {
                return;
            }
            // While already acquiring, the calibration acquisition is sent directly with the frame
            // count and the count minus one, e.g. 5 frames sends (5, 4).
            if (IsAcquiring)
            {
                int ret = Instance.Invoke((int)SDKCommand.AcquireCalibrationImage,
                                     xCombAcquiredFrames.Value, xCombAcquiredFrames.Value - 1);
                if (ret != 0)
                {
                    MessageBox.Show(String.Format("Start combacquire failed,err={0}", ErrorHelper.GetErrorDesp(ret)));
                    return;
                }
            }
            else
            {
                // When idle the full sequence setup runs as in Button_SeqAcq, but here the proxy
                // result 0 means started and every other value rolls back.
                Prompt4SeqAcq();
                StatusControler.UpdateStatusAfterSeqAcq();
                SetImageViewCtrlParamsInEnterSeqAcq();
                int ret = SdkInvokeProxy.Invoke((int)SDKCommand.AcquireCalibrationImage,
                                               xCombAcquiredFrames.Value, xCombAcquiredFrames.Value - 1);
                if (0 == ret)
                {
                    EnableAllUIElement(false);
                    Instance.TASK = "Sequence Acquiring";
                }
                else if (0 != ret)
                {
                    SetImageViewCtrlParamsInExitSeqAcq();
                    StatusControler.UpdateStatusAfterStopAcq();
                }
            }
        }

        /// <summary>
        /// AcquireBtn点击响应
        /// </summary>
        /// <param name="sender">响应者</param>
        /// <param name="e">事件</param>
        private void Button_Acquire(object sender, RoutedEventArgs e)
        {
            if (null == Instance)
            {
                return;
            }
            // The status is set to started before deciding whether this acquisition is a sequence.
            StatusControler.UpdateStatusAfterStartAcq();
            // Some products turn a plain acquire into a sequence: exposure mode 129 for the first
            // group, DynamicFlag 1 for X160I, X187I and X255I, and always for product 247.
            switch ((Enm_ProdType)Instance.Prop_Attr_UROM_ProductNo)
            {
                case Enm_ProdType.X61I:
                case Enm_ProdType.X98I:
                case Enm_ProdType.X109I:
                case Enm_ProdType.X123IIIS:
                case Enm_ProdType.X150I:
                case Enm_ProdType.X166I:
                case Enm_ProdType.X167I:
                case Enm_ProdType.X270:
                case Enm_ProdType.X272:
                case Enm_ProdType.X288:
                    if (129 == Instance.Prop_Attr_UROM_ExpMode)
                    {
                        StatusControler.IsSequenceAcq = true;
                    }
                    break;
                case Enm_ProdType.X160I:
                case Enm_ProdType.X187I:
                case Enm_ProdType.X255I:
                    if (1 == Instance.Prop_Attr_UROM_DynamicFlag)
                    {
                        StatusControler.IsSequenceAcq = true;
                    }
                    break;
                case Enm_ProdType.PRODUCT_NO_247:
                    StatusControler.IsSequenceAcq = true;
                    break;
                default:
                    break;
            }
            // A sequence acquire must pass the same preconditions as the sequence buttons; failing
            // them rolls the status back before anything is sent.
            if (StatusControler.IsSequenceAcq)
            {
                if (!CanSequenceAcquire())
                {
                    StatusControler.UpdateStatusAfterStopAcq();
                    return;
                }
                Prompt4SeqAcq();
                SetImageViewCtrlParamsInEnterSeqAcq();
            }
            int ret = SdkInvokeProxy.Invoke((int)SDKCommand.Acquire);
            // Only 1 counts as started; in sequence mode IsAcquiring, frame counting and the count
            // label are switched on.
            if (1 == ret)
            {
                if (StatusControler.IsSequenceAcq)
                {
                    IsAcquiring = true;
                    Instance.TASK = "Acquiring";
                    SavedFrames.EnableUpdate = true;
                    CountLabelVisible = true;
                }
                else
                {
                    // A non-sequence acquire leaves cine playback and keeps thumbnails updating.
                    SetImageViewCtrlParamsInExitSeqAcq();
                }
                EnableAllUIElement(false);

                // EnablePanel skips the stop button during a sequence, so product 247 enables it
                // explicitly after the panel is locked.
                if ((int)Enm_ProdType.PRODUCT_NO_247 == Instance.Prop_Attr_UROM_ProductNo)
                {
                    StopAcqBtn.IsEnabled = true;
                }
            }
            else if (0 != ret)
            {
                SetImageViewCtrlParamsInExitSeqAcq();
                StatusControler.UpdateStatusAfterStopAcq();
            }
            if (StopExposeWindow != null)
            {
                StopExposeWindow();
            }
        }
        /// <summary>
        /// 退出曝光、序列曝光的时候对图像显示模块进行的相关操作
        /// </summary>
        private void SetImageViewCtrlParamsInExitSeqAcq()
        {
            // Pairs with SetImageViewCtrlParamsInEnterSeqAcq: playback stops and thumbnail updates
            // resume.
            ImageViewCtrl.ExitCinePlayMode();
            ImageViewCtrl.EnableUpdateImageList(true);
        }
        /// <summary>
        /// 进入曝光、序列曝光的时候对图像显示模块进行的相关操作
        /// </summary>
        private void SetImageViewCtrlParamsInEnterSeqAcq()
        {
            // Recording cine data and freezing the thumbnail list bracket a sequence; the
            // end-of-sequence events in ProcessEvent undo this.
            ImageViewCtrl.StartStoreCineData();
            ImageViewCtrl.EnableUpdateImageList(false);
        }
        /// <summary>
        /// OQCSeqSaveBtn点击响应
        /// </summary>
        /// <param name="sender">响应者</param>
        /// <param name="e">事件</param>
        private void Button_OQCSeqSave(object sender, RoutedEventArgs e)
        {
            // OQC saving is refused while the sequence settings store cine data, since both would
            // save the same frames.
            if(mSeqSaveSetBackup != null && mSeqSaveSetBackup.IsEnableCine)
            {
                MessageBoxShow("Not support OQCSave in sequence save!");
                return;
            }
            else
            {
                // The dialog receives the frame size in whole megabytes: width × height × 2 bytes,
                // integer-divided twice by 1024, e.g. 3072 × 3072 gives 18874368 bytes, i.e. 18.
                OQCSeqSaveWnd seqSaveWnd = new OQCSeqSaveWnd(Instance.Prop_Attr_Width * Instance.Prop_Attr_Height * 2 / 1024 / 1024);
                // Cancelling the dialog leaves every saving setting unchanged.
                if (!seqSaveWnd.ShowDlg(oqcSeqSaveParam))
                {
                    return;
                }
                // Averaging is switched off before OQC saving is configured.
                CancelAverageProcess();

                // EnableSave is reset first, so it ends true only when the dialog enabled saving;
                // the frame counters are zeroed only in that case.
                this.oqcSeqSaveParam.EnableSave = false;
                oqcSeqSaveParam.EnableSaveToOneFile = seqSaveWnd.EnableSaveToOneFile;
                if (seqSaveWnd.EnableSave)
                {
                    oqcSeqSaveParam.SavedFrames = 0;
                    oqcSeqSaveParam.EnableSave = seqSaveWnd.EnableSave;
                    SavedFrames.SetSaveNumber(seqSaveWnd.Frames);
                    SavedFrames.FrameCount = 0;
                }
                // Total frames and path are copied even when saving is off; SaveImageToFile
                // ignores them then.
                oqcSeqSaveParam.TotalFrames = seqSaveWnd.Frames;
                oqcSeqSaveParam.Path = seqSaveWnd.Path;
                SavedFrames.EnableUpdate = oqcSeqSaveParam.EnableSave;
                SaveFileCountLabel.Visibility = seqSaveWnd.EnableSave ? Visibility.Visible : Visibility.Hidden;
                CountLabelVisible = seqSaveWnd.EnableSave;
                seqSaveWnd = null;
                // Forces a collection right after the dialog is dropped.
                GC.Collect();
            }
        }

        /// <summary>
        /// 允许出束
        /// </summary>
        /// <param name="sender">响应者</param>
        /// <param name="e">事件</param>
        private void Button_EnableOutExp(object sender, RoutedEventArgs e)
        {
            if (null == Instance)
            {
                return;
            }
            // The result is ignored; the bound exposure buttons reflect the detector state through
            // the converter.
            SdkInvokeProxy.Invoke((int)SDKCommand.AllowOutExp);
        }

        /// <summary>
        /// 禁止出束
        /// </summary>
        /// <param name="sender">响应者</param>
        /// <param name="e">事件</param>
        private void Button_ProhibitOutExp(object sender, RoutedEventArgs e)
        {
            if (null == Instance)
            {
                return;
            }
            SdkInvokeProxy.Invoke((int)SDKCommand.ForbidOutExp);
        }

        /// <summary>
        /// 启动探测器-AWS就绪通知
        /// </summary>
        /// <param name="sender">响应者</param>
        /// <param name="e">事件</param>
        private void Button_ActiveSensor(object sender, RoutedEventArgs e)
        {
            if (null == Instance)
            {
                return;
            }
            // Products 45 and X160I activate with the manual-trigger fluoroscopy start command;
            // every other product uses InitDetector.
            switch ((Enm_ProdType)Instance.Prop_Attr_UROM_ProductNo)
            {
                case Enm_ProdType.PRODUCT_NO_45:
                case Enm_ProdType.X160I:
                    SdkInvokeProxy.Invoke((int)SDKCommand.ManualTrigModeStartFluroImage);
                    break;
                default:
                    SdkInvokeProxy.Invoke((int)SDKCommand.InitDetector);
                    break;
            }
        }

        /// <summary>
        /// 关闭探测器-AWS就已通知
        /// </summary>
        /// <param name="sender">响应者</param>
        /// <param name="e">事件</param>
        private void Button_DeactiveSensor(object sender, RoutedEventArgs e)
        {
            if (null == Instance)
            {
                return;
            }
            SdkInvokeProxy.Invoke((int)SDKCommand.UninitDetector);
        }

        #region 各信号的依赖关系
        /// <summary>
        /// 自采预条件判断
        /// </summary>
        /// <returns>是否满足自采预条件</returns>
        private bool CanSequenceAcquire(){
            // A post offset (hardware or software) blocks sequence acquisition unless exposure
            // mode is 132 or SyncInClearFlow is 3.
            if ((HWPostOffsetRB.IsChecked == true && HWPostOffsetRB.IsChecked.HasValue) 
                || (SWPostOffsetRB.IsChecked == true && SWPostOffsetRB.IsChecked.HasValue))
            {
                if (132 != Instance.Prop_Attr_UROM_ExpMode
                    && 3 != Instance.Prop_Attr_UROM_SyncInClearFlow){
                    MessageBoxShow("Do not select Post offset in sequence mode");
                    return false;
                }
            }
            // Dual-energy subtraction is refused in sequence mode.
            if (EnableDESubtractionCBX.IsChecked == true && EnableDESubtractionCBX.IsChecked.HasValue)
            {
                MessageBoxShow("Do not support subtraction in sequence mode");
                return false;
            }
            return true;
        }
        #endregion

        /// <summary>
        /// StopBtn点击响应
        /// </summary>
        /// <param name="sender">响应者</param>
        /// <param name="e">事件</param>
        private void Button_Stop(object sender, RoutedEventArgs e)
        {
            if (null == Instance)
            {
                return;
            }
            // The status is reset before the stop is sent, whatever the detector answers.
            StatusControler.UpdateStatusAfterStopAcq();
            int ret = SdkInvokeProxy.Invoke((int)SDKCommand.StopAcq);

            // Only a 0 result unlocks the UI and stops frame counting; the task text below is
            // reset in every case.
            if (ret == 0){
                SavedFrames.EnableUpdate = false;
                EnableAllUIElement(true);
            }

            // Product 247 disables its stop button after each stop, matching Button_Acquire, which
            // enables it.
            if ((int)Enm_ProdType.PRODUCT_NO_247 == Instance.Prop_Attr_UROM_ProductNo)
            {
                StopAcqBtn.IsEnabled = false;
            }
            Instance.TASK = "No Task";
        }

        /// <summary>
        /// SleepBtn点击响应
        /// </summary>
        /// <param name="sender">响应者</param>
        /// <param name="e">事件</param>
        private void Button_Sleep(object sender, RoutedEventArgs e){
            if (null == Instance){
                return;
            }
            SdkInvokeProxy.Invoke((int)SDKCommand.SleepDetector);
        }

        /// <summary>
        /// WakeUpBtn点击响应
        /// </summary>
        /// <param name="sender">响应者</param>
        /// <param name="e">事件</param>
        private void Button_Wakeup(object sender, RoutedEventArgs e){
            if (null == Instance){
                return;
            }
            SdkInvokeProxy.Invoke((int)SDKCommand.WakeUpDetector);
        }

        /// <summary>
        /// AEC视野选择
        /// </summary>
        /// <param name="sender">响应者</param>
        /// <param name="e">事件</param>
        private void Button_AECViewSel(object sender, RoutedEventArgs e){
            try{
                // A 2 KB state buffer is filled from the view, edited by the region dialog through
                // ref, then written back after the modal dialog closes.
                byte[] state = new byte[2 * 1024];
                ImageViewCtrl.GetCurRealState(ref state);
                IDCRegionSelectWnd regionSelWnd = new IDCRegionSelectWnd(ImageViewCtrl.GetDisplayImageData(), ref state, instance);
                regionSelWnd.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                regionSelWnd.ShowDialog();
                ImageViewCtrl.UpdateRegionSelection(state);
                // The region rectangle is redrawn only when regions are currently shown.
                if (ImageViewCtrl.bRegionInShow)
                {
                    ImageViewCtrl.ReflushRegionRect(true);
                }
                state = null;
                regionSelWnd = null;
                GC.Collect();
            }
            catch (Exception){
            }
        }

        /// <summary>
        /// 采集操作的提示
        /// </summary>
        private void Prompt4SeqAcq() { }
        /// <summary>
        /// SaveBtn点击响应
        /// </summary>
        /// <param name="sender">响应者</param>
        /// <param name="e">事件</param>
        private void Button_Save(object sender, RoutedEventArgs e)
        {
            // A null path means the user cancelled the dialog.
            string file = FileDialog.SaveFile();
            if (null == file){
                return;
            }

            long freeSpace = Utility.GetDiskFreeSpace(Utility.GetDiskName(file));
            // The required size is the frame in megabytes plus 2, e.g. 3072 × 3072 gives 18 + 2 =
            // 20; the save is refused when freeSpace is at or below that figure.
            int sizeMb = (Instance.Prop_Attr_Width * Instance.Prop_Attr_Height * 2 / 1024 / 1024) + 2;
            if (freeSpace <= sizeMb){
                MessageBoxShow("No enough space!");
                return;
            }
            ImageViewCtrl.SaveCurrentImage(file);
        }

        /// <summary>
        /// 序列采集设置按钮事件
        /// </summary>
        /// <param name="sender">响应者</param>
        /// <param name="e">事件</param>
        private void Button_SeqAcqSet(object sender, RoutedEventArgs e)
        {
            // Created on the first click and then kept, so the dialog reopens with the previous
            // choices.
            if (mSeqSaveSetBackup == null)
            {
                mSeqSaveSetBackup = new SeqSaveSetSave();
            }
            mSeqSaveSet = null;
            long freeDiskSpace = Utility.GetDiskFreeSpace(Utility.GetDiskName(Instance.Prop_Attr_WorkDir));
            // Frames per second from the sequence interval in ms, with Math.Max avoiding division
            // by zero, e.g. 33 gives 1000 / 33 = 30.
            int sequenceItfs = 1000 / Math.Max(1, Instance.Prop_Attr_UROM_SequenceIntervalTime);
            if(VisibilityManager.Instance.IsAcqPageButtonVisible(Instance, "IsLinearImage"))
            {
                // Linear panels use line timing instead: 1000000 / integrate time / height, e.g.
                // 100 and 1000 give 10000 / 1000 = 10.
                sequenceItfs = 1000000 / Math.Max(1, Instance.Prop_Attr_UROM_IntegrateTime) / Instance.Prop_Attr_Height;
            }
            // The per-frame byte count includes every energy, e.g. 1024 × 1024 × 2 with two
            // energies gives 4194304 bytes.
            mSeqSaveSet = new SeqSaveSetWnd(ref mSeqSaveSetBackup, sequenceItfs, Instance.Prop_Attr_Width
            * Instance.Prop_Attr_Height * 2* Math.Max(1, Instance.GetEnergyNumber()), freeDiskSpace);
            mSeqSaveSet.ShowDialog();
            // A dialog closed without a result changes nothing here.
            if (!mSeqSaveSet.Result)
            {
                return;
            }
            if (Enm_SeqSettingtype.Save == mSeqSaveSet.OperationType)
            {
                //保存
                if (Utility.IsFileCanbeWritten(mSeqSaveSet.FilePath))
                {
                    ImageViewCtrl.StartSeqSave(new StoreFileParams(){
                        filePath    = mSeqSaveSet.FilePath, 
                        startIndex  = mSeqSaveSetBackup.StartIndex, 
                        endIndex    = mSeqSaveSetBackup.EndIndex,
                        SaveToOneFile = mSeqSaveSetBackup.SaveToOneFile
                    });
                }
                else
                {
                    MessageBoxShow("This file had been opened and cannot be written!");
                }
            }
            else if (Enm_SeqSettingtype.Setting == mSeqSaveSet.OperationType)
            {
                //CINE
                SavedFrames.SetSaveNumber(mSeqSaveSet.Frames);

                int imagesize = Instance.Prop_Attr_Width * Instance.Prop_Attr_Height * 2 / 1024 / 1024;
                // Cine needs space for every frame in megabytes, e.g. 18 MB × 100 frames requires
                // more than 1800; when space falls short, cine is turned off in both the dialog
                // and its saved copy.
                if (mSeqSaveSet.IsEnableCine
                    && freeDiskSpace <= imagesize * mSeqSaveSet.Frames)
                {
                    MessageBoxShow("Work Directory has no enough space!");
                    mSeqSaveSetBackup.IsEnableCine = false;
                    mSeqSaveSet.IsEnableCine = false;
                }
                else
                {
                    // Reached also when cine is off, in which case false is passed and storage
                    // stops; frames go to the temp folder under the work directory.
                    ImageViewCtrl.EnableStoreCine(mSeqSaveSet.IsEnableCine, mSeqSaveSet.Frames, Instance.Prop_Attr_WorkDir + "temp\\");
                }
                // Cine storage and OQC saving exclude each other; here cine wins.
                if (oqcSeqSaveParam.EnableSave && mSeqSaveSet.IsEnableCine)
                {
                    oqcSeqSaveParam.EnableSave = false;
                }
                // The count label is hidden when neither kind of saving is active.
                if (!oqcSeqSaveParam.EnableSave && !mSeqSaveSet.IsEnableCine)
                {
                    SaveFileCountLabel.Visibility = Visibility.Hidden;
                }
                CancelAverageProcess();
            }
            else if (Enm_SeqSettingtype.ProcessImg == mSeqSaveSet.OperationType)
            {
                // The processing coefficients are copied from the saved settings, which the dialog
                // filled through its ref argument.
                ImageViewCtrl.SetImageProcessorCoeff(new ProcessedCoeff()
                    {
                        enableReduceNoise = mSeqSaveSetBackup.EnableReduceNoise,
                        enableSuperostion = mSeqSaveSetBackup.EnableSuperpostion,
                        enableAverage     = mSeqSaveSetBackup.EnableAverage,
                        maxAddFrames      = mSeqSaveSetBackup.MaxAddFrames,
                        noiseCoeff        = mSeqSaveSetBackup.NoiseCoeff,
                        avgFrames         = mSeqSaveSetBackup.AvgFrames
                });
                // Averaging turns off cine and OQC saving and makes the frame target the number of
                // frames to average; CheckFramesAndStopAcq stops at that count.
                if(mSeqSaveSetBackup.EnableAverage)
                {
                    mSeqSaveSetBackup.IsEnableCine = false;
                    oqcSeqSaveParam.EnableSave = false;
                    ImageViewCtrl.EnableStoreCine(false, 0, null);
                    SavedFrames.SetSaveNumber(mSeqSaveSetBackup.AvgFrames);
                }
                else if (!oqcSeqSaveParam.EnableSave && !mSeqSaveSet.IsEnableCine)
                {
                    SaveFileCountLabel.Visibility = Visibility.Hidden;
                }
            }
            mSeqSaveSet.Close();
        }

        /// <summary>
        /// Cancel average process and save frames to file
        /// </summary>
        private void CancelAverageProcess()
        {
            // Only acts while averaging is on; the fresh ProcessedCoeff sets only enableAverage,
            // so its other fields keep their default values.
            if(null != mSeqSaveSetBackup && mSeqSaveSetBackup.EnableAverage)
            {
                mSeqSaveSetBackup.EnableAverage = false;
                ImageViewCtrl.SetImageProcessorCoeff(
                            new ProcessedCoeff() { enableAverage = false });
            }
        }

        /// <summary>
        /// 保存图像
        /// </summary>
        /// <param name="image">待保存的图像</param>
        /// <param name="oriImg">原始图像</param>
        private void SaveImageToFile(TelmeNiaImageData image,TelmeNiaImage oriImg)
        {
            // Runs on the SDK thread from OnSdkCallback, once per stored frame.
            if(!oqcSeqSaveParam.EnableSave)
            {
                return;
            }
            // Frames are saved until TotalFrames is reached, e.g. with 3 the first three calls
            // save and the fourth hides the label.
            if(oqcSeqSaveParam.SavedFrames < oqcSeqSaveParam.TotalFrames)
            {
                if (!oqcSeqSaveParam.SaveTofile(new CombineImage(image,oriImg)))
                {
                    // A failed write reports on the UI thread with a synchronous Invoke, so the
                    // SDK thread waits; counting stops and later frames retry the save.
                    Dispatcher.Invoke(new Action(()=>
                    {
                        if (null != ShowToolTip)
                        {
                            this.ShowToolTip(String.Format("Save file to '{0}' failed!", oqcSeqSaveParam.Path));
                        }
                    }));
                    SavedFrames.EnableUpdate = false;
                    return;
                }
                else
                {
                    // The count shown in the label follows each successful save.
                    oqcSeqSaveParam.SavedFrames++;
                    SavedFrames.EnableUpdate = true;
                    SavedFrames.FrameCount = oqcSeqSaveParam.SavedFrames;
                    return;
                }
            }
            if (oqcSeqSaveParam.SavedFrames >= oqcSeqSaveParam.TotalFrames)
            {
                // The UI work is queued asynchronously so the SDK thread does not wait.
                Dispatcher.BeginInvoke(new Action(()=>
                {
                    SaveFileCountLabel.Visibility = Visibility.Hidden;
                    SavedFrames.EnableUpdate = false;
                }));
            }
        }

        /// <summary>
        /// 自采开始
        /// </summary>
        /// <param name="sender">响应者</param>
        /// <param name="e">事件</param>
        private void Button_StartSelfCap(object sender, RoutedEventArgs e)
        {
            if (null == Instance)
            {
                return;
            }
            // Self-capture uses the auto-swap command through the proxy; Button_StopSelfCap sends
            // the matching exit.
            SdkInvokeProxy.Invoke((int)SDKCommand.EnterAutoSwap);
        }

        /// <summary>
        /// 自采停止
        /// </summary>
        /// <param name="sender">响应者</param>
        /// <param name="e">事件</param>
        private void Button_StopSelfCap(object sender, RoutedEventArgs e)
        {
            if (null == Instance)
            {
                return;
            }
            SdkInvokeProxy.Invoke((int)SDKCommand.ExitAutoSwap);
        }

        /// <summary>
        /// 探测器关闭供电
        /// </summary>
        /// <param name="sender">响应者</param>
        /// <param name="e">事件</param>
        private void Button_PowerOff(object sender, RoutedEventArgs e)
        {
            if (null == Instance)
            {
                return;
            }
            SdkInvokeProxy.Invoke((int)SDKCommand.PowerOff);
        }

        /// <summary>
        /// 图像恢复
        /// </summary>
        /// <param name="sender">响应者</param>
        /// <param name="e">事件</param>
        private void Button_ImageRecovery(object sender, RoutedEventArgs e)
        {
            try{
                // Modal window; any exception it throws is swallowed.
                ImageRecoveryWnd wnd = new ImageRecoveryWnd(instance);
                wnd.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                wnd.ShowDialog();
            }
            catch (Exception){
            }
        }

        /// <summary>
        /// 拼图协同配置流程
        /// </summary>
        /// <param name="sender">响应者</param>
        /// <param name="e">事件</param>
        private void Button_StitchingFlow(object sender, RoutedEventArgs e)
        {
            try{
                // Modeless, unlike the other tool windows, so the page stays usable while it is
                // open.
                StitchingFlowWnd wnd = new StitchingFlowWnd(instance);
                wnd.WindowStartupLocation = WindowStartupLocation.Manual;
                wnd.Show();
            }
            catch (Exception){
            }
        }

        #region 反向图像拉取
        
        private void Button_RetriveFreshImages(object sender, RoutedEventArgs e)
        {
            if (null == Instance)
            {
                return;
            }
            // Toggles retransfer: sends 0 when the current setting is above 0, otherwise 1.
            int enable = ( instance.Prop_Cfg_RetransferImageEnable > 0 )? 0 : 1; 
            SdkInvokeProxy.Invoke((int)SDKCommand.EnableReverseImageTransfer, enable);
        }
        /// <summary>
        /// 仅当图像已传出，实时采集时的图像
        /// 图像未传出，曝光后传出图像
        /// </summary>
        /// <param name="sender">发出行为</param>
        /// <param name="e">事件</param>
        private void Button_AbortImageTransfer(object sender, RoutedEventArgs e)
        {
            if (null == Instance)
            {
                return;
            }
            SdkInvokeProxy.Invoke((int)SDKCommand.AbortImageTransfer);
        }

        #endregion
        #region 按钮条展开收起
        /// <summary>
        /// 展开按钮
        /// </summary>
        /// <param name="sender">响应者</param>
        /// <param name="e">事件</param>
        private void OnBtnUpClick(object sender, RoutedEventArgs e)
        {
            // The correction groups collapse only when the operation bar is taller than the page.
            if (OperationBar.ActualHeight > ActualHeight)
            {
                xOffsetOpt.Visibility   = Visibility.Collapsed;
                xGainOpt.Visibility     = Visibility.Collapsed;
                xDefectOpt.Visibility   = Visibility.Collapsed;
                if (bDoGridEnable)
                {
                    xGridRm.Visibility = Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// 收起按钮
        /// </summary>
        /// <param name="sender">响应者</param>
        /// <param name="e">事件</param>
        private void OnBtnDownClick(object sender, RoutedEventArgs e)
        {
            xOffsetOpt.Visibility = Visibility.Visible;
            xGainOpt.Visibility = Visibility.Visible;
            xDefectOpt.Visibility = Visibility.Visible;
            // The grid group comes back only if the ini enabled it.
            if (bDoGridEnable)
            {
                xGridRm.Visibility = Visibility.Visible;
            }           
        }
        #endregion

        /// <summary>
        /// 断开探测器连接
        /// </summary>
        /// <param name="sender">响应者</param>
        /// <param name="e">事件</param>
        private void Button_DisConnect(object sender, RoutedEventArgs e)
        {
            if (null == Instance)
            {
                return;
            }
            SdkInvokeProxy.Invoke((int)SDKCommand.Disconnect);
        }

        /// <summary>
        /// A plain flag, not bound; EnablePanel reads it to show the count label while cine storage
        /// or averaging is active.
        /// </summary>
        private bool CountLabelVisible;

        /// <summary>
        /// 双能减影处理
        /// </summary>
        private void DoDualEnergySubtraction()
        {
            // Runs on a new thread so the UI stays responsive; the UI stays locked until the
            // result is posted, because ProcessEvent skips EnableAllUIElement while subtraction is
            // checked.
            new Thread(() =>
            {
                int retry = 10;
                // Polls up to 10 times, 100 ms apart (about one second), and runs the subtraction
                // even if enough images never arrived.
                while (retry-- > 0)
                {
                    Thread.Sleep(100);
                    if (_SpliceCorrectProxy.HasCollectEnoughImage())
                    {
                        break;
                    }
                }
                Tuple<int, List<byte[]>> result = _SpliceCorrectProxy.DualEnergySubtraction(Instance.Prop_Attr_Width, Instance.Prop_Attr_Height);
                // A non-zero code is logged and the UI is unlocked without storing anything.
                if (result.Item1 != 0)
                {
                    Log.Instance().Write("DualEnergySubtraction failed, error code:{0}", result.Item1);
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        EnableAllUIElement(true);
                    }));
                    return;
                }
                // Each result buffer is stored as a 2-byte-per-pixel image sized from CurImage, as
                // read on the UI thread when this runs.
                Dispatcher.BeginInvoke(new Action<List<byte[]>>((imgDataList) =>
                {
                    foreach (byte[] imgData in imgDataList)
                    {
                        ImageViewCtrl.StoreImage2Buffer(new TelmeNiaImageData(imgData, CurImage.nWidth, CurImage.nHeight, 2));
                    }
                    EnableAllUIElement(true);
                }), result.Item2);
            }).Start();
        }

        /// <summary>
        /// 平均帧数达到后停止采集
        /// </summary>
        private void CheckFramesAndStopAcq()
        {
            // Does nothing unless averaging is on; called from the SDK thread just after the frame
            // count grows.
            if (mSeqSaveSetBackup == null || !mSeqSaveSetBackup.EnableAverage)
            {
                return;
            }
            // Stops as soon as the count equals the target, e.g. AvgFrames 8 stops after the
            // eighth counted frame; the stop goes directly to the detector.
            if (SavedFrames.FrameCount == mSeqSaveSetBackup.AvgFrames)
            {
                Instance.Invoke((int)SDKCommand.StopAcq);
            }
        }

        /// <summary>
        /// 保存平均帧
        /// </summary>
        private void SaveAverageFrameToFile()
        {
            if (mSeqSaveSetBackup == null || !mSeqSaveSetBackup.EnableAverage)
            {
                return;
            }
            // The average is read on the calling thread, then wrapped and stored on the UI thread.
            byte[] imgdata = ImageViewCtrl.GetAverage();
            Dispatcher.BeginInvoke(new Action(() =>
            {
                // Replaces the shared CurImage with the averaged frame; later callbacks write into
                // this new object.
                CurImage = new TelmeNiaImageData(imgdata, CurImage.nWidth, CurImage.nHeight, 2);
                // Updates are enabled only around this one store so the averaged frame reaches the
                // list while the list stays frozen otherwise.
                ImageViewCtrl.EnableUpdateImageList(true);
                ImageViewCtrl.StoreImage2Buffer(CurImage);
                ImageViewCtrl.EnableUpdateImageList(false);
                // Opens the save dialog for the averaged frame; Button_Save ignores its sender and
                // arguments.
                Button_Save(null, null);
            }));
        }

        /// <summary>
        /// SDK回调
        /// </summary>
        public void OnSdkCallback(Detector sender, int nEventID, int nEventLevel, string strMsg, int nParam1, int nParam2, int nPtrParamLen, IntPtr pParam)
        {
            // Runs on the SDK thread: it reads no dependency properties and sends UI work through
            // the Dispatcher.
            switch (nEventID)
            {
                case 1001:
                case 1002:
                case 1012:
                    // Image events are dropped while the page's own Visibility is not Visible.
                    if (!bPageVisible)
                    {
                        return;
                    }
                    // Image events 1001, 1002 and 1012 arrive on the SDK thread. The payload is
                    // copied into CurImage here, and only values copied from it, never the shared
                    // CurImage, are sent to the UI thread through Dispatcher.BeginInvoke.
                    TelmeNiaImage image = (TelmeNiaImage)Marshal.PtrToStructure(pParam, typeof(TelmeNiaImage));
                    // The callback structure is copied into CurImage, which is reused for every
                    // frame.
                    CurImage.Write(ref image);
                    CurImage.nPhysicalPixelSize = Instance.Prop_Attr_Prod_PhysicalPixelSize;
                    // A frame without pixel data is ignored entirely, including the lock overlay.
                    if (CurImage.ImgData == null)
                    {
                        return;
                    }
                    // Events 1001 and 1012 store the frame in the image buffer; 1002 is only
                    // displayed.
                    if (nEventID != 1002)
                    {
                        ImageViewCtrl.StoreImage2Buffer(CurImage);
                        // Counting feeds the count label and the averaging stop, but only while
                        // OQC saving is off; OQC saving keeps its own count.
                        if (!oqcSeqSaveParam.EnableSave && SavedFrames.EnableUpdate)
                        {
                            SavedFrames.FrameCount += 1;
                            CheckFramesAndStopAcq();
                        }
                        // Outside a sequence a stored frame ends the acquisition.
                        if (StatusControler != null && !StatusControler.IsSequenceAcq)
                        {
                            IsAcquiring = false;
                        }
                        SaveImageToFile(CurImage, image);
                        // Every stored frame is offered to the subtraction proxy, tagged with the
                        // attribute read under tag value 32794.
                        _SpliceCorrectProxy.PushImage(CurImage.GetImageAttr((Enm_ImageTag)32794), CurImage.ImgData);
                    }
                    else
                    {
                        // The pixel bytes are cloned because CurImage is overwritten by the next
                        // frame before the queued display may run.
                        byte[] frameData = (byte[])CurImage.ImgData.Clone();
                        var frameWidth = CurImage.nWidth;
                        var frameHeight = CurImage.nHeight;
                        Dispatcher.BeginInvoke(new Action(() =>
                        {
                            if (ImageViewCtrl != null)
                            {
                                ImageViewCtrl.DisplayImage(frameData, frameWidth, frameHeight);
                            }
                        }));
                    }
                    // The lock flag tag equal to 1 shows the lock overlay. Any other value hides
                    // it.
                    int lockState = CurImage.GetImageAttr(Enm_ImageTag.TAG_LOCK_FLAG);
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        if (ImageViewCtrl != null)
                        {
                            xLockImg.Visibility = 1 == lockState ? Visibility.Visible : Visibility.Collapsed;
                        }
                    }));
                    return;
                // Event 2017 carries a region selection state; only its AFE size is passed to the
                // view.
                case 2017:
                    IDCRegionSelectWnd.RegionSelectState regionState = (IDCRegionSelectWnd.RegionSelectState)Marshal.PtrToStructure(pParam, typeof(IDCRegionSelectWnd.RegionSelectState));
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        ImageViewCtrl.UpdateAfeChSize((int)regionState.usAfeSize);
                    }));
                    return;
                default:
                    // All other events are queued to ProcessEvent with a null pointer argument, so
                    // ProcessEvent uses only the scalar parameters.
                    Dispatcher.BeginInvoke(SdkEventHandler, sender, nEventID, nEventLevel, strMsg, nParam1, nParam2, nPtrParamLen, null);
                    return;
            }
        }

        /// <summary>
        /// UI线程中处理SDK事件
        /// </summary>
        public void ProcessEvent(Detector sender, int nEventID, int nEventLevel, string strMsg, int nParam1, int nParam2, int nPtrParamLen, object pParam)
        {
            // Every event counts as handled except ID 1, which clears bHandled.
            bHandled = true;
            switch (nEventID)
            {
                case 1:
                    bHandled = false;
                    break;
                case 3:
                    // Event 3 carries a command in nParam1 and its argument in nParam2.
                    HandleGeneralEvent(nParam1, nParam2);
                    break;
                case 4:
                    switch (nParam1)
                    {
                        case 2:
                            // Case 2 unlocks the UI and, if iAEC was active, warns that it has
                            // gone inactive or may need activating again, depending on the IDC
                            // state.
                            EnableAllUIElement(true);
                            if (bIDCIsActived)
                            {
                                if (instance.Prop_Attr_IDC_State == 0)
                                {
                                    bIDCIsActived = false;
                                    MessageBoxShow("iAEC function deactive because of reconnected.");
                                }
                                else
                                {
                                    MessageBoxShow("The iAEC function may not work because of PD reconnected, please active again.");
                                }
                            }
                            break;
                        case 6:
                            // Case 6 closes the timed box opened when a correction change returned
                            // 1 and re-syncs the radios with the resulting option word.
                            CloseMessageBox();
                            ResetCorrectionRadioStatus();
                            break;
                        case 7:
                        case 8:
                        case 1024:
                        case 1025:
                        case 2001:
                        case 2030:
                        case 2032:
                            // These cases re-apply pull mode and image size; 2001 is the only one
                            // that keeps the radios as they are.
                            if (2001 != nParam1)
                            {
                                ResetCorrectionRadioStatus();
                            }
                            EnablePullImageModule();
                            ImageViewCtrl.SetImageSize(Instance.Prop_Attr_Width, Instance.Prop_Attr_Height);
                            // While cine storage is on, a hidden settings window is rebuilt only
                            // to recompute the frame target from the new interval and size, and
                            // storage is re-applied with it.
                            if (mSeqSaveSetBackup != null && mSeqSaveSetBackup.IsEnableCine)
                            {
                                mSeqSaveSet = null;
                                int sequenceItfs = 1000 / Math.Max(1, Instance.Prop_Attr_UROM_SequenceIntervalTime);
                                mSeqSaveSet = new SeqSaveSetWnd(ref mSeqSaveSetBackup, sequenceItfs, Instance.Prop_Attr_Width * Instance.Prop_Attr_Height * 2,
                                    Utility.GetDiskFreeSpace(Utility.GetDiskName(Instance.Prop_Attr_WorkDir)));
                                ImageViewCtrl.EnableStoreCine(mSeqSaveSet.IsEnableCine, mSeqSaveSet.Frames, Instance.Prop_Attr_WorkDir + "temp\\");
                                mSeqSaveSetBackup.SaveFrames = mSeqSaveSet.Frames;
                                SavedFrames.SetSaveNumber(mSeqSaveSet.Frames);
                            }
                            break;
                        case 1001:
                            EnableAllUIElement(true);
                            break;
                        // With subtraction checked the UI unlocks only when
                        // DoDualEnergySubtraction finishes; otherwise it unlocks now.
                        case 1002:
                        case 1003:
                        case 1006:
                        case 1016:
                            if (EnableDESubtractionCBX.IsChecked == true)
                            {
                                DoDualEnergySubtraction();
                            }
                            else
                            {
                                EnableAllUIElement(true);
                            }
                            break;
                        case 1004:
                            // Inside a sequence the UI stays locked until the sequence ends.
                            if (!StatusControler.IsSequenceAcq)
                            {
                                EnableAllUIElement(true);
                            }
                            break;
                        case 1005:
                            // A sequence that ends by itself (its frame count, the average's)
                            // ends as Stop ends it: a later Acquire is no sequence.
                            StatusControler.UpdateStatusAfterStopAcq();
                            // Cine playback starts only if the page is showing;
                            // SaveAverageFrameToFile acts only when averaging.
                            if (Visibility == Visibility.Visible)
                            {
                                ImageViewCtrl.EnterCinePlayMode();
                                ImageViewCtrl.EnableUpdateImageList(true);
                            }
                            SaveAverageFrameToFile();
                            EnableAllUIElement(true);
                            IsAcquiring = false;
                            break;
                        case 3063:
                            bIDCIsActived = true;
                            break;
                        case 3064:
                            bIDCIsActived = false;
                            break;
                        default:
                            break;
                    }
                    break;
                case 5:
                    switch (nParam1)
                    {
                        case 1004:
                        case 1007:
                            // While hidden the event is dropped and the UI state is left as is.
                            if (Visibility != Visibility.Visible)
                            {
                                return;
                            }
                            EnableAllUIElement(true);
                            if (StatusControler.IsSequenceAcq)
                            {
                                // A failed sequence ends its recording as Stop does.
                                ImageViewCtrl.EnterCinePlayMode();
                            }
                            // The sequence status resets after cine playback starts, since the
                            // IsSequenceAcq check above needs the old value.
                            StatusControler.UpdateStatusAfterStopAcq();
                            ImageViewCtrl.EnableUpdateImageList(true);
                            break;
                        case 6:
                            // Same handling as event 4 case 6, in the opposite order.
                            ResetCorrectionRadioStatus();
                            CloseMessageBox();
                            break;
                        case 1001:
                        case 1002:
                        case 1003:
                        case 1006:
                        case 1016:
                            EnableAllUIElement(true);
                            break;
                        case 1005:
                            // Same end-of-sequence handling as event 4 case 1005.
                            StatusControler.UpdateStatusAfterStopAcq();
                            if (Visibility == Visibility.Visible)
                            {
                                ImageViewCtrl.EnterCinePlayMode();
                                ImageViewCtrl.EnableUpdateImageList(true);
                            }
                            SaveAverageFrameToFile();
                            EnableAllUIElement(true);
                            IsAcquiring = false;
                            break;
                        default:
                            break;
                    }
                    break;
                case 6:
                    // For 1005 the sequence ends; every case here unlocks the UI, and playback
                    // starts only for 1005 while the page shows.
                    if (1005 == nParam1)
                    {
                        StatusControler.UpdateStatusAfterStopAcq();
                    }
                    EnableAllUIElement(true);
                    if (1005 == nParam1 && Visibility == Visibility.Visible)
                    {
                        ImageViewCtrl.EnterCinePlayMode();
                    }
                    break;
                case 7:
                    if (Visibility != Visibility.Visible)
                    {
                        return;
                    }
                    // 1004 and 1002 mean an acquisition started, so live display resumes and the
                    // UI locks; 1005 unlocks and starts playback.
                    if (1004 == nParam1 || 1002 == nParam1)
                    {
                        ImageViewCtrl.ExitCinePlayMode();
                        ImageViewCtrl.EnableUpdateImageList(true);
                        EnableAllUIElement(false);
                    }
                    else if (1005 == nParam1)
                    {
                        ImageViewCtrl.EnterCinePlayMode();
                        ImageViewCtrl.EnableUpdateImageList(true);
                        EnableAllUIElement(true);
                        IsAcquiring = false;
                    }
                    break;
                case 1003:
                    // IsAcquiring is cleared even when the page is hidden; the display changes
                    // wait until it shows.
                    IsAcquiring = false;
                    if (Visibility != Visibility.Visible)
                    {
                        return;
                    }
                    ImageViewCtrl.EnterCinePlayMode();
                    ImageViewCtrl.EnableUpdateImageList(true);
                    EnableAllUIElement(true);
                    break;
                case 1006:
                    EnableAllUIElement(true);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// 通用事件处理
        /// </summary>
        /// <param name="cmdId">命令</param>
        /// <param name="param">参数</param>
        private void HandleGeneralEvent(int cmdId, int param)
        {
            // Builds a status line for MessageNotify; only absent or invalid files also pop up a
            // message box.
            string info = "";
            switch (cmdId)
            {
                case 6:
                    int state = 0;
                    // The parameter picks which validity state to read, matching the software
                    // correction bits: 0x10000 offset, 0x40000 gain, 0x100000 defect; any other
                    // value leaves state 0 and reports an absent file.
                    switch (param)
                    {
                        case 0x10000:
                            state = Instance.Prop_Attr_OffsetValidityState;
                            break;
                        case 0x40000:
                            state = Instance.Prop_Attr_GainValidityState;
                            break;
                        case 0x100000:
                            state = Instance.Prop_Attr_DefectValidityState;
                            break;
                    }
                    switch (state)
                    {
                        case 0:
                            info += "correction file is absent";
                            MessageBoxShow(info);
                            break;
                        case 3:
                            info += "correction file is invalid";
                            MessageBoxShow(info);
                            break;
                        case 2:
                            info = info + "correction file will be invalid in " + param.ToString() + "minutes";
                            break;
                        case 1:
                            info += "correction file:load succeed";
                            break;
                    }
                    MessageNotify(info);
                    break;
                case 2:
                    // Command 2 with argument 4 unlocks the UI; other values do nothing.
                    if (4 == param)
                    {
                        EnableAllUIElement(true);
                    }
                    break;
            }
        }

        /// <summary>
        /// 模板文件有效性更新
        /// </summary>
        public void UpdateTemplateFileValidityState()
        {
            // For each correction whose file state is 0 while its software bit is on, the
            // correction is cleared, e.g. option 0x50000 with gain state 0 sends 0x10000.
            int offsetState = Instance.Prop_Attr_OffsetValidityState;
            int gainState = Instance.Prop_Attr_GainValidityState;
            int defectState = Instance.Prop_Attr_DefectValidityState;
            if (offsetState == 0 && 0x10000 == (0x10000 & Instance.Prop_Attr_CurrentCorrectOption))
            {
                SetOffsetCorrection(true);
            }
            if (gainState == 0 && 0x40000 == (0x40000 & Instance.Prop_Attr_CurrentCorrectOption))
            {
                SetGainCorrection(true);
            }
            if (defectState == 0 && 0x100000 == (0x100000 & Instance.Prop_Attr_CurrentCorrectOption))
            {
                SetDefectCorrection(true);
            }
        }

        /// <summary>
        /// 按当前校正选项恢复单选状态
        /// </summary>
        private void ResetCorrectionRadioStatus()
        {
            // When several bits of a group are set, the first match wins in this order: SW pre, SW
            // post, HW pre, HW post, e.g. 0x10002 checks SW pre; no bit unchecks all four.
            int option = Instance.Prop_Attr_CurrentCorrectOption;
            if ((option & 0x10000) == 0x10000)
            {
                SWPreOffsetRB.IsChecked = true;
            }
            else if ((option & 0x20000) == 0x20000)
            {
                SWPostOffsetRB.IsChecked = true;
            }
            else if ((option & 0x1) == 0x1)
            {
                HWPreOffsetRB.IsChecked = true;
            }
            else if ((option & 0x2) == 0x2)
            {
                HWPostOffsetRB.IsChecked = true;
            }
            else
            {
                SWPreOffsetRB.IsChecked = false;
                SWPostOffsetRB.IsChecked = false;
                HWPreOffsetRB.IsChecked = false;
                HWPostOffsetRB.IsChecked = false;
            }
            // Gain: 0x40000 software, 0x4 hardware, neither unchecks both.
            if ((option & 0x40000) == 0x40000)
            {
                SWGainRB.IsChecked = true;
            }
            else if ((option & 0x4) == 0x4)
            {
                HWGainRB.IsChecked = true;
            }
            else
            {
                SWGainRB.IsChecked = false;
                HWGainRB.IsChecked = false;
            }
            // Defect: 0x100000 software, 0x10 hardware.
            if ((option & 0x100000) == 0x100000)
            {
                SWDefectRB.IsChecked = true;
            }
            else if ((option & 0x10) == 0x10)
            {
                HWDefectRB.IsChecked = true;
            }
            else
            {
                SWDefectRB.IsChecked = false;
                HWDefectRB.IsChecked = false;
            }
            // Lag has only a SW radio, on bit 0x80000 (see SetLagCorrection).
            SWLagRB.IsChecked = (option & 0x80000) == 0x80000;
            // Grid removal: 0x1000000 software, 0x100 hardware; the virtual grid below uses
            // 0x2000000 and 0x200.
            if ((option & 0x1000000) == 0x1000000)
            {
                SWGridRmRB.IsChecked = true;
            }
            else if ((option & 0x100) == 0x100)
            {
                HWGridRmRB.IsChecked = true;
            }
            else
            {
                SWGridRmRB.IsChecked = false;
                HWGridRmRB.IsChecked = false;
            }
            if ((option & 0x2000000) == 0x2000000)
            {
                SWVirtGridRB.IsChecked = true;
            }
            else if ((option & 0x200) == 0x200)
            {
                HWVirtGridRB.IsChecked = true;
            }
            else
            {
                SWVirtGridRB.IsChecked = false;
                HWVirtGridRB.IsChecked = false;
            }
        }

        /// <summary>
        /// 设置偏置校正
        /// </summary>
        /// <param name="bReset">是否清除</param>
        /// <returns>执行结果</returns>
        private int SetOffsetCorrection(bool bReset)
        {
            // Returns 2 when there is no detector, 0 when nothing was sent because no radio is
            // checked, and otherwise the proxy's result for command 6.
            int ret = 2;
            if (null == Instance)
            {
                return ret;
            }
            int option = Instance.Prop_Attr_CurrentCorrectOption;
            // All four offset bits are cleared first so only one ends up set, e.g. 0x50010 with HW
            // post chosen becomes 0x40010 | 0x2 = 0x40012.
            option &= ~(0x10000 | 0x20000 | 0x1 | 0x2);
            if (!bReset)
            {
                if (SWPreOffsetRB.IsChecked == true)
                {
                    option |= 0x10000;
                }
                else if (SWPostOffsetRB.IsChecked == true)
                {
                    option |= 0x20000;
                }
                else if (HWPreOffsetRB.IsChecked == true)
                {
                    option |= 0x1;
                }
                else if (HWPostOffsetRB.IsChecked == true)
                {
                    option |= 0x2;
                }
                else
                {
                    return 0;
                }
            }
            else
            {
                // Unchecking the radios also updates offsetCB through its OneWay multi-binding.
                ResetOffsetSubset();
            }
            // Sends the whole option word, so other groups' bits are resent unchanged.
            ret = SdkInvokeProxy.Invoke(6, option);
            // Result 5 is reported through MessageNotify here; the other groups show a warning box
            // instead.
            if (5 == ret)
            {
                MessageNotify("Cannot set correction mode in current state!");
            }
            return ret;
        }

        private void ResetOffsetSubset()
        {
            SWPreOffsetRB.IsChecked = false;
            HWPreOffsetRB.IsChecked = false;
            SWPostOffsetRB.IsChecked = false;
            HWPostOffsetRB.IsChecked = false;
        }

        /// <summary>
        /// 设置增益校正
        /// </summary>
        /// <param name="bReset">是否清除</param>
        /// <returns>执行结果</returns>
        private int SetGainCorrection(bool bReset)
        {
            int ret = 2;
            if (null == Instance)
            {
                return ret;
            }
            int option = Instance.Prop_Attr_CurrentCorrectOption;
            // Clears both gain bits, then sets the one matching the checked radio.
            option = option & ~0x40000 & ~0x4;
            if (!bReset)
            {
                if (SWGainRB.IsChecked == true)
                {
                    option |= 0x40000;
                }
                else if (HWGainRB.IsChecked == true)
                {
                    option |= 0x4;
                }
                else
                {
                    return 0;
                }
            }
            else
            {
                ResetGainSubset();
            }
            ret = SdkInvokeProxy.Invoke(6, option);
            if (5 == ret)
            {
                MessageBox.Show("Cannot set correction mode in current state!", "warning", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
            return ret;
        }

        private void ResetGainSubset()
        {
            SWGainRB.IsChecked = false;
            HWGainRB.IsChecked = false;
        }

        /// <summary>
        /// 设置坏点校正
        /// </summary>
        /// <param name="bReset">是否清除</param>
        /// <returns>执行结果</returns>
        private int SetDefectCorrection(bool bReset)
        {
            int ret = 2;
            if (null == Instance)
            {
                return ret;
            }
            int option = Instance.Prop_Attr_CurrentCorrectOption;
            // Clears both defect bits, then sets the one matching the checked radio.
            option = option & ~0x100000 & ~0x10;
            if (!bReset)
            {
                if (SWDefectRB.IsChecked == true)
                {
                    option |= 0x100000;
                }
                else if (HWDefectRB.IsChecked == true)
                {
                    option |= 0x10;
                }
                else
                {
                    return 0;
                }
            }
            else
            {
                ResetDefectSubset();
            }
            ret = SdkInvokeProxy.Invoke(6, option);
            if (5 == ret)
            {
                MessageBox.Show("Cannot set correction mode in current state!", "warning", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
            return ret;
        }

        private void ResetDefectSubset()
        {
            SWDefectRB.IsChecked = false;
            HWDefectRB.IsChecked = false;
        }

        /// <summary>
        /// Sets SW lag correction. No lag bit is named anywhere; the SW bit left free between
        /// gain (0x40000) and defect (0x100000) is used.
        /// </summary>
        /// <param name="bReset">是否清除</param>
        /// <returns>执行结果</returns>
        private int SetLagCorrection(bool bReset)
        {
            int ret = 2;
            if (null == Instance)
            {
                return ret;
            }
            int option = Instance.Prop_Attr_CurrentCorrectOption;
            // Only the software lag bit exists, so only it is cleared and set.
            option = option & ~0x80000;
            if (!bReset)
            {
                if (SWLagRB.IsChecked == true)
                {
                    option |= 0x80000;
                }
                else
                {
                    return 0;
                }
            }
            else
            {
                SWLagRB.IsChecked = false;
            }
            ret = SdkInvokeProxy.Invoke(6, option);
            if (5 == ret)
            {
                MessageBox.Show("Cannot set correction mode in current state!", "warning", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
            return ret;
        }

        /// <summary>
        /// 设置去栅格校正
        /// </summary>
        /// <param name="bReset">是否清除</param>
        /// <returns>执行结果</returns>
        private int SetGridRmCorrection(bool bReset)
        {
            int ret = 2;
            if (null == Instance)
            {
                return ret;
            }
            int option = Instance.Prop_Attr_CurrentCorrectOption;
            // Clears both grid-removal bits, then sets the one matching the checked radio.
            option = option & ~0x1000000 & ~0x100;
            if (!bReset)
            {
                if (SWGridRmRB.IsChecked == true)
                {
                    option |= 0x1000000;
                }
                else if (HWGridRmRB.IsChecked == true)
                {
                    option |= 0x100;
                }
                else
                {
                    return 0;
                }
            }
            else
            {
                ResetGridRmSubset();
            }
            ret = SdkInvokeProxy.Invoke(6, option);
            if (5 == ret)
            {
                MessageBox.Show("Cannot set correction mode in current state!", "warning", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
            return ret;
        }

        private void ResetGridRmSubset()
        {
            SWGridRmRB.IsChecked = false;
            HWGridRmRB.IsChecked = false;
        }

        /// <summary>
        /// 设置虚拟栅格校正
        /// </summary>
        /// <param name="bReset">是否清除</param>
        /// <returns>执行结果</returns>
        private int SetVirtGridCorrection(bool bReset)
        {
            int ret = 2;
            if (null == Instance)
            {
                return ret;
            }
            int option = Instance.Prop_Attr_CurrentCorrectOption;
            // Clears both virtual-grid bits, then sets the one matching the checked radio.
            option = option & ~0x2000000 & ~0x200;
            if (!bReset)
            {
                if (SWVirtGridRB.IsChecked == true)
                {
                    option |= 0x2000000;
                }
                else if (HWVirtGridRB.IsChecked == true)
                {
                    option |= 0x200;
                }
                else
                {
                    return 0;
                }
            }
            else
            {
                ResetVirtGridSubset();
            }
            ret = SdkInvokeProxy.Invoke(6, option);
            if (5 == ret)
            {
                MessageBox.Show("Cannot set correction mode in current state!", "warning", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
            return ret;
        }

        private void ResetVirtGridSubset()
        {
            SWVirtGridRB.IsChecked = false;
            HWVirtGridRB.IsChecked = false;
        }

        private void OnSelectOffsetMode(object sender, RoutedEventArgs e)
        {
            // 1 opens a 15-second timed box that event 6 closes; 0 leaves things as they are; any
            // other value, e.g. 5, puts the radios back to the device word.
            int ret = SetOffsetCorrection(false);
            if (1 == ret)
            {
                ShowMessageBox("Set Correction", "Setting correction option");
                return;
            }
            if (ret != 0)
            {
                ResetCorrectionRadioStatus();
            }
        }

        private void OnSelectGainMode(object sender, RoutedEventArgs e)
        {
            // Same result handling as the offset radios.
            int ret = SetGainCorrection(false);
            if (1 == ret)
            {
                ShowMessageBox("Set Correction", "Setting correction option");
                return;
            }
            if (ret != 0)
            {
                ResetCorrectionRadioStatus();
            }
        }

        private void OnSelectDefectMode(object sender, RoutedEventArgs e)
        {
            // Same result handling as the offset radios.
            int ret = SetDefectCorrection(false);
            if (1 == ret)
            {
                ShowMessageBox("Set Correction", "Setting correction option");
                return;
            }
            if (ret != 0)
            {
                ResetCorrectionRadioStatus();
            }
        }

        private void OnSelectLagMode(object sender, RoutedEventArgs e)
        {
            // Same result handling as the offset radios.
            int ret = SetLagCorrection(false);
            if (1 == ret)
            {
                ShowMessageBox("Set Correction", "Setting correction option");
                return;
            }
            if (ret != 0)
            {
                ResetCorrectionRadioStatus();
            }
        }

        private void OnSelectGridRmMode(object sender, RoutedEventArgs e)
        {
            // Same result handling as the offset radios.
            int ret = SetGridRmCorrection(false);
            if (1 == ret)
            {
                ShowMessageBox("Set Correction", "Setting correction option");
                return;
            }
            if (ret != 0)
            {
                ResetCorrectionRadioStatus();
            }
        }

        private void OnSelectVirtGridMode(object sender, RoutedEventArgs e)
        {
            // Same result handling as the offset radios.
            int ret = SetVirtGridCorrection(false);
            if (1 == ret)
            {
                ShowMessageBox("Set Correction", "Setting correction option");
                return;
            }
            if (ret != 0)
            {
                ResetCorrectionRadioStatus();
            }
        }

        /// <summary>
        /// 校正选项勾选响应
        /// </summary>
        /// <param name="sender">响应者</param>
        /// <param name="e">事件</param>
        private void OnCheckCorrection(object sender, RoutedEventArgs e)
        {
            if (null == Instance)
            {
                return;
            }
            CheckBox checkBox = sender as CheckBox;
            int ret = 0;
            if (checkBox.Equals(offsetCB))
            {
                // Product 11 outside manual exposure mode keeps offset on: the box is re-checked
                // and nothing is sent.
                if ((int)Enm_ProdType.PRODUCT_NO_11 == Instance.Prop_Attr_UROM_ProductNo)
                {
                    int expMode = Instance.Prop_Attr_UROM_ExpMode;
                    if ((int)Enm_ExpMode.Enm_ExpMode_Manual != expMode)
                    {
                        offsetCB.IsChecked = true;
                        MessageBoxShow("Hard Post-Offset correction must be used in Manual/AEC EXP-Mode");
                        return;
                    }
                }
                // Unchecking clears the group (bReset true); checking applies the checked radio,
                // and with none checked returns 0 and sends nothing.
                ret = SetOffsetCorrection(checkBox.IsChecked == false);
            }
            else if (checkBox.Equals(gainCB))
            {
                ret = SetGainCorrection(checkBox.IsChecked == false);
            }
            else if (checkBox.Equals(defectCB))
            {
                ret = SetDefectCorrection(checkBox.IsChecked == false);
            }
            else if (checkBox.Equals(lagCB))
            {
                ret = SetLagCorrection(checkBox.IsChecked == false);
            }
            else if (checkBox.Equals(gridRmCB))
            {
                ret = SetGridRmCorrection(checkBox.IsChecked == false);
            }
            else if (checkBox.Equals(virtGridCB))
            {
                ret = SetVirtGridCorrection(checkBox.IsChecked == false);
            }
            else if (checkBox.Equals(EnableDESubtractionCBX))
            {
                // Subtraction needs at least two energies; otherwise the box is unchecked and the
                // proxy is not touched.
                if (Instance.GetEnergyNumber() < 2)
                {
                    MessageBoxShow("Please modify image energy type");
                    checkBox.IsChecked = false;
                    return;
                }
                // Subtraction changes no correction bits, so it returns before the result handling
                // below.
                _SpliceCorrectProxy.Init(checkBox.IsChecked == false ? 0 : Instance.Prop_Attr_UROM_ImageEnergyType, Instance.Prop_Attr_WorkDir);
                return;
            }
            if (1 == ret)
            {
                ShowMessageBox("Set Correction", "Setting correction option");
                return;
            }
            // A successful clear re-syncs the radios with the device word; a successful check
            // needs no change.
            if (0 == ret)
            {
                if (checkBox.IsChecked == false)
                {
                    ResetCorrectionRadioStatus();
                }
            }
            else
            {
                ResetCorrectionRadioStatus();
            }
        }

        /// <summary>
        /// 显示缩略图时隐藏锁定标识
        /// </summary>
        private void OnImageListDisplayThumbImage(object sender, RoutedEventArgs e)
        {
            // The lock overlay belongs to the live image, so it is hidden while a thumbnail is
            // shown.
            if (xLockImg.Visibility == Visibility.Visible)
            {
                xLockImg.Visibility = Visibility.Collapsed;
            }
        }

        private void MessageBoxShow(string content)
        {
            // Owned by the main window, so it stays modal over it.
            MessageBox.Show(App.Current.MainWindow, content);
        }

        /// <summary>
        /// 显示带时限的消息框
        /// </summary>
        protected void ShowMessageBox(string title, string content)
        {
            // Uses TaskTimeoutSeconds (15); if no closing event arrives in time, CurTaskTimeOut
            // reports the timeout.
            MessageBoxTimer = new DlgTaskTimeOut(title, content, TaskTimeoutSeconds, null, CurTaskTimeOut);
            MessageBoxTimer.RunTask();
        }

        private void CurTaskTimeOut()
        {
            MessageBoxShow("Current task Timeout!");
        }

        /// <summary>
        /// 关闭带时限的消息框
        /// </summary>
        protected void CloseMessageBox()
        {
            // Safe to call with no box open; clearing the field lets a second call do nothing.
            if (MessageBoxTimer != null)
            {
                MessageBoxTimer.StopTask();
                MessageBoxTimer = null;
            }
        }

        /// <summary>
        /// 连接断开通知
        /// </summary>
        public void NotifyConnectionBroken()
        {
            // After a disconnect the view falls back to cine playback of what was recorded.
            ImageViewCtrl.EnterCinePlayMode();
        }

        /// <summary>
        /// 重连通知
        /// </summary>
        public void NotifyReconnected()
        {
            // After a reconnect the radios follow the device word again and the UI unlocks.
            ResetCorrectionRadioStatus();
            EnableAllUIElement(true);
        }

        #region 状态恢复
        /// <summary>
        /// 状态恢复处理
        /// </summary>
        /// <param name="info">状态字符串</param>
        void MessageNotify(string info)
        {
            // Does nothing when no listener is attached.
            if (null != MessageNotifyProxy)
            {
                MessageNotifyProxy(info);
            }
        }
        #endregion

        #region 事件实现
        /// <summary>
        /// 界面卸载时取消事件注册
        /// </summary>
        public void OnClose()
        {
            // Drops the shared image, stops SDK callbacks and releases the view; the page cannot
            // be used afterwards.
            CurImage = null;
            instance.UnSubscribeCBEvent(OnSdkCallback);
            ImageViewCtrl.OnClose();
            xUIPanel.Children.Remove(ImageViewCtrl);
        }

        /// <summary>
        /// 是否可退出
        /// </summary>
        /// <returns></returns>
        public bool Exit()
        {
            // Leaving is blocked while acquiring; when it is allowed, the exposure window is
            // closed first.
            if (!IsAcquiring && StopExposeWindow != null)
            {
                StopExposeWindow();
            }
            return !IsAcquiring;
        }

        /// <summary>
        /// 是否可进入
        /// </summary>
        /// <returns></returns>
        public bool Enter()
        {
            // The page can always be entered.
            return true;
        }

        #endregion

        /// <summary>
        /// 仅上位机控制
        /// </summary>
        /// <param name="enable">使能</param>
        private void EnablePanel(bool enable){
            // Only these controls are set directly; the acquisition buttons and radios follow
            // offsetCB and the other check boxes through the bindings built in SetMultiBinding.
            ClearBtn.IsEnabled = enable;
            offsetCB.IsEnabled = enable;
            gainCB.IsEnabled = enable;
            defectCB.IsEnabled = enable;
            gridRmCB.IsEnabled = enable;
            SWGridRmRB.IsEnabled = enable;
            // During a sequence the stop button keeps its state, so a running sequence can still
            // be stopped.
            if (StatusControler != null && !StatusControler.IsSequenceAcq)
            {
                StopAcqBtn.IsEnabled = enable;
            }
            SaveBtn.IsEnabled = enable;
            SeqSaveSet.IsEnabled = enable;
            WackupBtn.IsEnabled = enable;
            SleepBtn.IsEnabled = enable;

            // While cine storage or averaging is active, the count label follows
            // CountLabelVisible, and locking for a new acquisition resets the count to 0 unless
            // OQC saving keeps its own count.
            if(null != mSeqSaveSetBackup){
                if (mSeqSaveSetBackup.IsEnableCine || mSeqSaveSetBackup.EnableAverage)
                {
                    SaveFileCountLabel.Visibility = CountLabelVisible ? Visibility.Visible : Visibility.Hidden;
                    if (!enable)
                    {
                        if (CountLabelVisible && !oqcSeqSaveParam.EnableSave)
                        {
                            SavedFrames.FrameCount = 0;
                        }
                    }
                }
            }
        }


        /// <summary>
        /// 设置所有UI元素的可点
        /// </summary>
        /// <param name="bEnable"></param>
        private void EnableAllUIElement(bool bEnable)
        {
            // The one place that ties IsAcquiring to the enabled state: a locked panel means
            // acquiring, an unlocked one means idle.
            IsAcquiring = !bEnable;
            EnablePanel(bEnable);
        }

        /// <summary>
        /// MammoButtonControl
        /// </summary>
        private void MammoButtonControl()
        {
            // Engineers get the full set in manual mode, clear and single only with AEC plus AED
            // trigger, and nothing otherwise; other users see a smaller subset, and in manual mode
            // start, stop and sequence buttons are left untouched.
            int mode        = Instance.Prop_Attr_UROM_ExpMode;
            int triggerMode = Instance.Prop_Attr_UROM_TriggerMode;
            int grade       = Instance.Prop_Attr_Authority;
            if (((int)Enm_Grade.EG_ENGINEER & grade) != 0)
            {
                if (Enm_ExpMode.Enm_ExpMode_Manual == (Enm_ExpMode)(mode))
                {
                    ClearBtn.Visibility = Visibility.Visible;
                    SingleAcqBtn.Visibility = Visibility.Visible;
                    PrepAcqBtn.Visibility = Visibility.Visible;
                    StartAcqBtn.Visibility = Visibility.Visible;
                    StopAcqBtn.Visibility = Visibility.Visible;
                    SeqAcq.Visibility = Visibility.Visible;
                    OQCSeqSave.Visibility = Visibility.Visible;
                }
                else if (Enm_ExpMode.Enm_ExpMode_AEC == (Enm_ExpMode)(mode) && (int)Enm_IdcMode.E_IDC_AED == triggerMode)
                {
                    ClearBtn.Visibility = Visibility.Visible;
                    SingleAcqBtn.Visibility = Visibility.Visible;
                    PrepAcqBtn.Visibility = Visibility.Collapsed;
                    StartAcqBtn.Visibility = Visibility.Collapsed;
                    StopAcqBtn.Visibility = Visibility.Collapsed;
                    SeqAcq.Visibility = Visibility.Collapsed;
                    OQCSeqSave.Visibility = Visibility.Collapsed;

                }
                else
                {
                    ClearBtn.Visibility = Visibility.Collapsed;
                    SingleAcqBtn.Visibility = Visibility.Collapsed;
                    PrepAcqBtn.Visibility = Visibility.Collapsed;
                    StartAcqBtn.Visibility = Visibility.Collapsed;
                    SingleAcqBtn.Visibility = Visibility.Collapsed;
                    StopAcqBtn.Visibility = Visibility.Collapsed;
                    SeqAcq.Visibility = Visibility.Collapsed;
                    OQCSeqSave.Visibility = Visibility.Collapsed;
                }
            }
            else
            {
                if (Enm_ExpMode.Enm_ExpMode_Manual == (Enm_ExpMode)(mode))
                {
                    ClearBtn.Visibility = Visibility.Visible;
                    SingleAcqBtn.Visibility = Visibility.Visible;
                    PrepAcqBtn.Visibility = Visibility.Visible;
                }
                else if (Enm_ExpMode.Enm_ExpMode_AEC == (Enm_ExpMode)(mode) && (int)Enm_IdcMode.E_IDC_AED == triggerMode)
                {
                    ClearBtn.Visibility = Visibility.Visible;
                    SingleAcqBtn.Visibility = Visibility.Visible;
                    PrepAcqBtn.Visibility = Visibility.Collapsed;
                    StartAcqBtn.Visibility = Visibility.Collapsed;
                }
                else
                {
                    ClearBtn.Visibility = Visibility.Collapsed;
                    SingleAcqBtn.Visibility = Visibility.Collapsed;
                    PrepAcqBtn.Visibility = Visibility.Collapsed;
                    StartAcqBtn.Visibility = Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// 双击启动测试用例
        /// </summary>
        /// <param name="sender">响应者</param>
        /// <param name="e">事件</param>
        private void OnStartUpTestCase(object sender, MouseButtonEventArgs e)
        {
            try{
                // Opened by a double-click; any exception from the window is swallowed.
                var wnd = new AutoTestCaseWnd(instance);
                wnd.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                wnd.ShowDialog();
            }
            catch (Exception){
            }
        }
        /// <summary>
        /// 打开双能流程界面
        /// </summary>
        /// <param name="sender">响应者</param>
        /// <param name="e">事件</param>
        private void Button_DualEnergyFlow(object sender, RoutedEventArgs e)
        {
            try
            {
                // Modal dual-energy window; exceptions are swallowed like the other tool windows.
                var wnd = new DualEnergyWnd(instance);
                wnd.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                wnd.ShowDialog();
            }
            catch (Exception)
            {
            }
        }
    }
}
