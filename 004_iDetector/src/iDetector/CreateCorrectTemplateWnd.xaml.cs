/*
 * Builds and runs a calibration-template window for one detector. Initialize creates the
 * acquisition pages, all sharing one DetectorInfo. It then reads the product configuration,
 * product number, exposure mode, dynamic flag, calibration flow and ini switches, removes the tab
 * items that do not apply, attaches pages to the tabs that remain and initializes those pages.
 * Later, a mode-file page can raise IsDynamicModeSelected, and one of the two LoadCalibrationItems
 * handlers swaps tab sets while the window is open. When the user leaves a tab whose page reports
 * a running task, that task is cancelled. SDK callbacks are marshalled to the UI thread for
 * logging and for dismissing the cancel dialog, and a polling timer closes the window on certain
 * connection states.
 */
namespace iDetector
{
	using System;
	using System.Collections.Generic;
	using System.Data;
	using System.Windows;
	using System.Windows.Controls;
    using iDetector.CorrectExUI;
    using iDetector.AttrVisibilityManager;

	/// <summary>
	/// Interaction logic for CreateCorrectTemplateWnd.xaml
	/// </summary>
	public partial class CreateCorrectTemplateWnd :System.Windows.Window,IDisposable
    {
        /// <summary>
        /// Delegate that OnSdkCallback hands to Dispatcher.BeginInvoke. Initialize points it at
        /// ProcessEvent once every page exists, and Dispose sets it to null.
        /// </summary>
        private event SdkCallbackEventHandler_WithImgParam SdkEventHandler= null;
		/// <summary>
		/// Timeout passed to the DlgTaskTimeOut dialog that Closing opens after an abort.
		/// ProcessEvent also compares it with nParam2 of a state-change event to decide whether to
		/// close the window.
		/// </summary>
		private const int TaskTimeOutSeconds = 30;
		/// <summary>
		/// Polls MonitorChannelStateChange from the end of Initialize onwards. It is stopped in
		/// Closed, and also before ProcessEvent closes the window on a matching state change.
		/// </summary>
		UITimer ConnectStateTimer;
		private Detector Instance;//对探测器对象的引用
		/// <summary>
		/// Single detector wrapper handed to every Generate page. It is built with a Shell around
		/// this window, so all pages report through the same object.
		/// </summary>
		DetectorInfo _detecInfo;
        /// <summary>
        /// These public page fields are all constructed in Initialize whatever tabs survive, so
        /// Closed can call Clear on most of them without null checks.
        /// </summary>
        public CorrectionExModeFilePage _modeFilePage = null;			//模式文件页面        
        public CorrectionExModeFileStaticPage _modeFileStaticPage = null;			//模式文件页面                
        public GenerateExOffsetPage _genOffsetPage = null;             //偏像页面  
        public GenerateExDynamicGainDefectPage _genGainDefectPage = null;          //动态校正页面
        public GenerateExGainPage _genGainPage = null;			//增益页面
        public GenerateExDefectPage _genDefectPage = null;			//缺陷页面
        public GenerateExDynamicAcqPage _genDynamicGainAcqPage = null;//动态采集页面
        public GenerateExDynamicAcqPage _genDynamicDefectAcqPage = null;//动态采集页面
        /// <summary>
        /// Stays null unless the window was opened in optimize mode. Outside that mode its tab is
        /// removed, so the selection handler never reaches it by name.
        /// </summary>
        public OptimizeGenerateGainDefectPage _optimizeGenGainDefectAcqPage = null;//动态增益采集页面

        /// <summary>
        /// Each of these four pages is created only on the Initialize paths that add or keep its
        /// tab, and is null otherwise.
        /// </summary>
        GeneralAllTemplatesPage _genAllTemplatesPage = null;//生成所有校正模板        
        GenerateLagPage _genLagPage = null;         //Lag页面   
        GenerateRegistrationPage _genRegistrationPage = null;         //Registration页面 
        GenerateDefectByDarkImagePage _genDefectByDarkImagePage = null;         //Defect By Dark 页面 
        /// <summary>
        /// Created by AddMultiGainPage and placed on _tabItemDynaGain. When it is non-null,
        /// GetGenExCorrectStatus asks it, not _genDynamicGainAcqPage, for the dynamic-gain tab's
        /// status.
        /// </summary>
        public GenerateExDynamicGainDefectPage _genMultiGainPage = null;//动态BP采集页面    
        public GenerateExGridPage _genGridPage = null;          //栅格校正页面  
        /// <summary>
        /// Tab that was selected before the latest TabControl selection change. It is null until
        /// the first change, and is used to decide which page to query or cancel.
        /// </summary>
        System.Windows.Controls.TabItem _currentTabitem;
        /// <summary>
        /// Tab items built in code. The references are kept so the same item can be removed,
        /// re-added, checked with Contains or re-selected later.
        /// </summary>
        System.Windows.Controls.TabItem _AllTemplatesTabItem;
        System.Windows.Controls.TabItem _RegistrationTabItem;
        System.Windows.Controls.TabItem _DefectByDarkTabItem;

        /// <summary>
        /// Writes every SDK event into the xComboMsg control, in the order ProcessEvent receives
        /// them.
        /// </summary>
        private GenerateEventMsg EventMsg;
        /// <summary>
        /// Non-null only while the cancel dialog opened by Closing is alive. CloseMessageBox stops
        /// it and resets it to null.
        /// </summary>
        DlgTaskTimeOut CloseCreateWnd = null;
        /// <summary>
        /// Set to true in Closing when the current tab's page still reports a running task.
        /// Initialize resets it to false.
        /// </summary>
        public bool bBreakError = false;
        /// <summary>
        /// When true, leaving a mode-file tab pushes that page's active subset into the gain,
        /// defect and gain-defect pages.
        /// </summary>
        public bool bIsActiveSubset = false;
        /// <summary>
        /// Mirrors Grid_Enable &gt; 0 as read in Initialize. It guards every later use of
        /// _genGridPage.
        /// </summary>
        public bool bDoGridEnable = false;
        
		/// <summary>
		/// InitializeComponent has to run before Initialize, because Initialize reads, fills and
		/// removes the tab items declared in XAML.
		/// </summary>
		public CreateCorrectTemplateWnd(Detector instance, bool optimizeMode=false)
		{
			this.InitializeComponent();
			Initialize(instance, optimizeMode);
		}
		/// <summary>
		/// Creates every page, then picks one tab layout. The order of checks is: the
		/// product-config dynamic path, then PROD_SMALL_R, then a switch on product number. Grid
		/// and Lag are applied afterwards from iDetectorConfig.ini, and SDK events and the
		/// connection timer are wired last.
		/// </summary>
		private void Initialize(Detector instance, bool optimizeMode)
		{
            // Reset per initialization, so a fresh window starts with no break flag and no subset
            // syncing.
            bBreakError = false;
			Instance = instance;
            ShowInTaskbar = false;
            // With ShowInTaskbar false, making the application's main window the owner keeps this
            // window above it and tied to it.
            Owner = Application.Current.MainWindow; 
            bIsActiveSubset = false;

			//
			//初始化
			//
			_detecInfo = new DetectorInfo(instance, new Shell(this));

            // Pages are constructed even for tabs that are removed later, so runtime tab swaps and
            // Closed can use them without creating them first.
            _genOffsetPage = new GenerateExOffsetPage(_detecInfo);         

            _modeFileStaticPage = new CorrectionExModeFileStaticPage(instance, optimizeMode);
            _modeFilePage = new CorrectionExModeFilePage(instance);
            _genGainPage = new GenerateExGainPage(_detecInfo);
            _genDefectPage = new GenerateExDefectPage(_detecInfo);
            _genGainDefectPage = new GenerateExDynamicGainDefectPage(_detecInfo);
            _genGridPage = new GenerateExGridPage(_detecInfo);
            _genDynamicGainAcqPage = new GenerateExDynamicAcqPage(_detecInfo, Enm_FileTypes.Enm_File_Gain);
            _genDynamicDefectAcqPage = new GenerateExDynamicAcqPage(_detecInfo, Enm_FileTypes.Enm_File_Defect);
            // Only optimize mode gets the optimize page. Otherwise its tab is removed up front, so
            // no later branch can show it.
            if (optimizeMode)
            {
                _optimizeGenGainDefectAcqPage = new OptimizeGenerateGainDefectPage(_detecInfo);
            }
            else
            {
                _tabCalibration.Items.Remove(_tabItemOptimizeGainDefect);
            }

            // The offset tab always receives its page, even on paths that later remove the tab.
            // The two headers are set here for every product.
            _tabItemOffset.Content = _genOffsetPage;
            _tabItemModeFilesStatic.Header = "Mode&Files";            
            _tabItemGainDefect.Header = "Create Gain&Defect";

            //是否data bus的产品
            if (VisibilityManager.Instance.IsProductCfgExisted(Instance.Prop_Attr_UROM_ProductNo) 
                && VisibilityManager.Instance.IsCalibPageButtonVisible(Instance, "IsDynamicDetector"))
            {
                // Dynamic-product path. The non-static mode-file page drives the layout, and the
                // static mode-file tab is removed below.
                _tabItemModeFiles.Content = _modeFilePage;
                // Under the union-lookup flow, one added Create Templates tab stands in for the
                // offset and combined gain-defect tabs.
                if (Enm_CalibrationFlow.CF_UnionLookup == (Enm_CalibrationFlow)Instance.Prop_Cfg_CalibrationFlow)
                {
                    _genAllTemplatesPage = new GeneralAllTemplatesPage(_detecInfo);
                    TabItem alltemplatetab = new TabItem();
                    alltemplatetab.Header = "Create Templates";
                    alltemplatetab.Name = "_tabItemAllTemplates";
                    alltemplatetab.Height = 40;
                    alltemplatetab.Content = _genAllTemplatesPage;
                    // The assignment inside Add keeps the tab reference, which
                    // LoadCalibrationItems4DynamicSerialFPD later tests with Contains and re-adds.
                    _tabCalibration.Items.Add(_AllTemplatesTabItem = alltemplatetab);


                    _tabCalibration.Items.Remove(_tabItemOffset);
                    _tabCalibration.Items.Remove(_tabItemGainDefect);
                }

                // Gain, defect and both dynamic tabs leave the strip here. Their pages are still
                // attached below, so the mode handler can bring the tabs back with content already
                // in place.
                _tabCalibration.Items.Remove(_tabItemModeFilesStatic);
                _tabCalibration.Items.Remove(_tabItemGain);
                _tabCalibration.Items.Remove(_tabItemDefect);
                _tabCalibration.Items.Remove(_tabItemDynaGain);
                _tabCalibration.Items.Remove(_tabItemDynaDefect);

                _tabItemGainDefect.Content = _genGainDefectPage;
                _tabItemGain.Content = _genGainPage;
                _tabItemDefect.Content = _genDefectPage;

                // The dark-image defect tab needs both the EnableCreateDefectByDark flag and the
                // 16384 bit set in the detector's authority mask. If either is missing,
                // _genDefectByDarkImagePage stays null.
                if (VisibilityManager.Instance.IsCalibPageButtonVisible(Instance, "EnableCreateDefectByDark")
                    && (Instance.GetAuthority() & 16384) != 0)
                {
                    //增加"Create Defect By Dark 页面 
                    _genDefectByDarkImagePage = new GenerateDefectByDarkImagePage(_detecInfo);
                    TabItem defectbyDarkTab = new TabItem();
                    defectbyDarkTab.Header = "Create Defect By Dark";
                    defectbyDarkTab.Name = "_CreateDefectByDark";
                    defectbyDarkTab.Height = 40;
                    defectbyDarkTab.Content = _genDefectByDarkImagePage;
                    _tabCalibration.Items.Add(_DefectByDarkTabItem = defectbyDarkTab);
                }

                // The handler is attached before Initialize is called, so a mode choice the page
                // reports while initializing already reaches
                // LoadCalibrationItems4DynamicSerialFPD.
                _modeFilePage.IsDynamicModeSelected += new Action<bool>(LoadCalibrationItems4DynamicSerialFPD);
                _modeFilePage.Initialize(instance.Prop_Attr_UROM_ProductNo);

                _genGainDefectPage.Initialize(false);
                // The static mode-file tab is gone on this path, so its page's callback handler is
                // removed and it stops reacting to the detector.
                _modeFileStaticPage.RemoveCallbackHandler();
                // The registration tab appears only when the detector supports multi-energy and
                // the IsMultiGlass flag is visible.
                if (Instance.IsSupportMultiEnergy()
                    && VisibilityManager.Instance.IsCalibPageButtonVisible(Instance, "IsMultiGlass"))
                {
                    _genRegistrationPage = new GenerateRegistrationPage(_detecInfo);
                    TabItem registTab = new TabItem();
                    registTab.Header = "Create Registration";
                    registTab.Name = "_tabItemRegistration";
                    registTab.Height = 40;

                    registTab.Content = _genRegistrationPage;

                    _tabCalibration.Items.Add(_RegistrationTabItem = registTab);
                }
                // The digital-gain tab gets no Name, so the name switches in the selection handler
                // and GetGenExCorrectStatus never match it, and leaving it cancels nothing.
                if (VisibilityManager.Instance.IsCalibPageButtonVisible(Instance, "EnableDigitalGain"))
                {
                    TabItem digitalGainTab = new TabItem();
                    digitalGainTab.Header = "Digital Gain";
                    digitalGainTab.Height = 40;
                    digitalGainTab.Content = new DigitalGainPage(Instance.Prop_Attr_WorkDir, Instance.Prop_Attr_UROM_ProductNo, Instance.Prop_Attr_Authority);
                    _tabCalibration.Items.Add(_RegistrationTabItem = digitalGainTab);
                }
                // The multi-gain tab is added only when MultiGainEnable equals 1. AddMultiGainPage
                // repeats the check and skips the add if the tab is already present.
                if (Instance.Prop_Cfg_MultiGainEnable == 1)
                {
                    AddMultiGainPage();
                }
                // Enables subset syncing for every layout this dynamic-product branch produces.
                bIsActiveSubset = true;
            }
            else if (instance.Prop_Attr_UROM_ProductNo == (int)Enm_ProdType.PROD_SMALL_R)//the S region preceded detector.
            {
                // PROD_SMALL_R uses the static mode-file page with the combined gain-defect tab.
                // Separate gain, defect, dynamic and non-static mode-file tabs are all removed.
                _tabItemModeFilesStatic.Content = _modeFileStaticPage;

                _tabCalibration.Items.Remove(_tabItemModeFiles);
                _tabCalibration.Items.Remove(_tabItemGain);
                _tabCalibration.Items.Remove(_tabItemDefect);
                _tabCalibration.Items.Remove(_tabItemDynaGain);
                _tabCalibration.Items.Remove(_tabItemDynaDefect);

                _tabItemGainDefect.Content = _genGainDefectPage;
                _tabItemGain.Content = _genGainPage;
                _tabItemDefect.Content = _genDefectPage;

                _genGainDefectPage.Initialize(false);

               
                _modeFileStaticPage.Initialize();

                _modeFilePage.RemoveCallbackHandler();
                _modeFilePage.Clear();
            }
            else
            {
                // Products are grouped by layout: static gain and defect; optimize-capable;
                // optimize-capable with a timing argument; always dynamic; chosen by exposure
                // mode; switchable NDT; switchable SKA; and the default.
                switch ((Enm_ProdType)instance.Prop_Attr_UROM_ProductNo)
                {
                    // Static layout: mode files, offset, gain and defect. The non-static mode-file
                    // page is detached and cleared.
                    case Enm_ProdType.PROD_EVOLUTION:
                    case Enm_ProdType.PROD_CASPIAN:
                    case Enm_ProdType.PROD_P495_12: 
                    case Enm_ProdType.PROD_B1646AN:
                    case Enm_ProdType.PROD_ZEUS:
                    case Enm_ProdType.PROD_LYNX:
                    case Enm_ProdType.PROD_B43_1717DX:
					case Enm_ProdType.PROD_1417GOS:
                    case Enm_ProdType.PROD_CASPIAN_HS:
                    case Enm_ProdType.PROD_B1417DX:
                    case Enm_ProdType.PROD_NDT_4343R:
					case Enm_ProdType.PROD_1313GOS:
                    case Enm_ProdType.PROD_P1313CP:
                    case Enm_ProdType.PROD_ARGON:
					case Enm_ProdType.PROD_NDT_1011R:
                    case Enm_ProdType.PROD_P1010CP:
                        _tabItemModeFilesStatic.Content = _modeFileStaticPage;
                        _tabItemGain.Content = _genGainPage;
                        _tabItemDefect.Content = _genDefectPage;
                        _tabCalibration.Items.Remove(_tabItemModeFiles);
                        _tabCalibration.Items.Remove(_tabItemGainDefect);
                        _tabCalibration.Items.Remove(_tabItemDynaGain);
                        _tabCalibration.Items.Remove(_tabItemDynaDefect);

                        _modeFileStaticPage.Initialize();
                        _genGainPage.Initialize();
                        _genDefectPage.Initialize();

                        _modeFilePage.RemoveCallbackHandler();
                        _modeFilePage.Clear();
                        break;
                    // In optimize mode these models replace the offset, gain, defect and grid tabs
                    // with one optimize tab. Otherwise they use separate gain and defect tabs.
                    case Enm_ProdType.PROD_EIGER:
                    case Enm_ProdType.PROD_P4336:
                    case Enm_ProdType.PROD_P4343DX:
						case Enm_ProdType.PROD_SAPPHIREAN43R:
                    case Enm_ProdType.PROD_SAPPHIRE43R:
						case Enm_ProdType.PROD_SAPPHIRE43RFLAT:
                        if (optimizeMode)
                        {
                            _tabItemOptimizeGainDefect.Content = _optimizeGenGainDefectAcqPage;
                            _optimizeGenGainDefectAcqPage.Initialize();
                            _tabCalibration.Items.Remove(_tabItemOffset);
                            _tabCalibration.Items.Remove(_tabItemGain);
                            _tabCalibration.Items.Remove(_tabItemDefect);
                            _tabCalibration.Items.Remove(_tabItemGrid);
                        }
                        else
                        {
                            _tabItemGain.Content = _genGainPage;
                            _tabItemDefect.Content = _genDefectPage;
                            _genGainPage.Initialize();
                            _genDefectPage.Initialize();
                        }
                        
                        _tabItemModeFilesStatic.Content = _modeFileStaticPage;

                        _tabCalibration.Items.Remove(_tabItemModeFiles);
                        _tabCalibration.Items.Remove(_tabItemGainDefect);
                        _tabCalibration.Items.Remove(_tabItemDynaGain);
                        _tabCalibration.Items.Remove(_tabItemDynaDefect);

                        _modeFileStaticPage.Initialize();

                        _modeFilePage.RemoveCallbackHandler();
                        _modeFilePage.Clear();
                        break;
                    // Same split as the previous group, except that the gain and defect pages
                    // receive the argument 4 that the existing comment ties to timing.
                    case Enm_ProdType.PROD_P43R:
					case Enm_ProdType.PROD_P2520VXR:   
                    case Enm_ProdType.PROD_NDT_2520DXR:
                    case Enm_ProdType.PROD_NDT_3030DXR:
                    case Enm_ProdType.PROD_NDT_0909DXR:
                    case Enm_ProdType.PROD_P0909DXR:
                        if (optimizeMode)
                        {
                            _tabItemOptimizeGainDefect.Content = _optimizeGenGainDefectAcqPage;
                            _optimizeGenGainDefectAcqPage.Initialize();
                            _tabCalibration.Items.Remove(_tabItemOffset);
                            _tabCalibration.Items.Remove(_tabItemGain);
                            _tabCalibration.Items.Remove(_tabItemDefect);
                            _tabCalibration.Items.Remove(_tabItemGrid);
                        }
                        else
                        {
                            _tabItemGain.Content = _genGainPage;
                            _tabItemDefect.Content = _genDefectPage;
                            _genGainPage.Initialize(4);//For NDT43R TIMING
                            _genDefectPage.Initialize(4);
                        }
                        _tabItemModeFilesStatic.Content = _modeFileStaticPage;
                        _modeFileStaticPage.Initialize();

                        _tabCalibration.Items.Remove(_tabItemModeFiles);
                        _tabCalibration.Items.Remove(_tabItemGainDefect);
                        _tabCalibration.Items.Remove(_tabItemDynaGain);
                        _tabCalibration.Items.Remove(_tabItemDynaDefect);

                        _modeFilePage.RemoveCallbackHandler();
                        _modeFilePage.Clear();
                        break;
                    // Always-dynamic models show the dynamic gain and dynamic defect acquisition
                    // tabs in place of the static gain, defect and gain-defect tabs.
                    case Enm_ProdType.PROD_NDT_1717DX:         //NDT
                    case Enm_ProdType.PROD_NDT_3052F:          //动态模式下&静态模式都是动态
                    case Enm_ProdType.PROD_B43HS:              //devDir为PROD_B43HS
                    case Enm_ProdType.PROD_NDT_3030C:
                    case Enm_ProdType.PROD_NDT_2530C:
                    case Enm_ProdType.PROD_NDT_3030DX:
                    case Enm_ProdType.PROD_NDT_2025C:
                    case Enm_ProdType.PROD_NDT_2530DX: 
                    case Enm_ProdType.PROD_P3025:
                    case Enm_ProdType.PROD_P3025CP:
                    case Enm_ProdType.PROD_NDT_3025DXS:
                    case Enm_ProdType.PROD_NDT_2530DXS:
                    case Enm_ProdType.PROD_NDT_4343DX:
                    case Enm_ProdType.PROD_NDT_4343DXL:
                    case Enm_ProdType.PROD_NDT_4955DX:
                    case Enm_ProdType.PROD_PHOENIX:
                        _tabItemModeFilesStatic.Content = _modeFileStaticPage;
						_tabItemDynaGain.Content = _genDynamicGainAcqPage;
						_tabItemDynaDefect.Content = _genDynamicDefectAcqPage;

                        _tabCalibration.Items.Remove(_tabItemModeFiles);
                        _tabCalibration.Items.Remove(_tabItemGain);
                        _tabCalibration.Items.Remove(_tabItemDefect);
                        _tabCalibration.Items.Remove(_tabItemGainDefect);

                        _modeFileStaticPage.Initialize();
						_genDynamicGainAcqPage.Initialize();
						_genDynamicDefectAcqPage.Initialize();

						_modeFilePage.RemoveCallbackHandler();
                        break;
                    // For these two models the exposure-mode value 129 selects the dynamic tabs;
                    // any other value selects static gain and defect.
                    case Enm_ProdType.PROD_NDT_2530HS://DynamicFlag=1,Mode=0,-0.Unique difference from 1717DX.
                    case Enm_ProdType.PROD_VIRTUAL: //驱动0x87副本，种类类型与2530HS一样
                        if (129 == instance.Prop_Attr_UROM_ExpMode)//MODE_0
                        {
                            _tabItemModeFilesStatic.Content = _modeFileStaticPage;
                            _tabItemDynaGain.Content = _genDynamicGainAcqPage;
                            _tabItemDynaDefect.Content = _genDynamicDefectAcqPage;

                            _tabCalibration.Items.Remove(_tabItemModeFiles);
                            _tabCalibration.Items.Remove(_tabItemGain);
                            _tabCalibration.Items.Remove(_tabItemDefect);
                            _tabCalibration.Items.Remove(_tabItemGainDefect);

                            _modeFileStaticPage.Initialize();
                            _genDynamicGainAcqPage.Initialize();
                            _genDynamicDefectAcqPage.Initialize();

                            _modeFilePage.RemoveCallbackHandler();
                        }
                        else
                        {
                            _tabItemModeFilesStatic.Content = _modeFileStaticPage;
                            _tabItemGain.Content = _genGainPage;
                            _tabItemDefect.Content = _genDefectPage;

                            _tabCalibration.Items.Remove(_tabItemModeFiles);
                            _tabCalibration.Items.Remove(_tabItemGainDefect);
                            _tabCalibration.Items.Remove(_tabItemDynaGain);
                            _tabCalibration.Items.Remove(_tabItemDynaDefect);

                            _modeFileStaticPage.Initialize();
                            _genGainPage.Initialize();
                            _genDefectPage.Initialize();

                            _modeFilePage.RemoveCallbackHandler();
                            _modeFilePage.Clear();
                        }
                        break;
                    // Switchable NDT models attach all four acquisition pages, so
                    // LoadCalibrationItems4NDTSerialFPD can swap tab pairs at runtime. The handler
                    // is attached before the static page initializes.
                    case Enm_ProdType.PROD_NDT_3025C:           //当动态开关打开是动态模式，关闭是静态模式
                    case Enm_ProdType.PROD_NDT_4343HS:          //当动态开关打开是动态模式，关闭是静态模式
                    case Enm_ProdType.PROD_NDT_2530CF:
                    case Enm_ProdType.PROD_SKA1717HS:
                    case Enm_ProdType.PROD_P0808CP:
                        _tabItemModeFilesStatic.Content = _modeFileStaticPage;
                        _modeFileStaticPage.IsDynamicModeSelected += new Action<bool>(LoadCalibrationItems4NDTSerialFPD);
                        _modeFileStaticPage.Initialize();

						_tabItemDynaGain.Content = _genDynamicGainAcqPage;
						_tabItemDynaDefect.Content = _genDynamicDefectAcqPage;
                        _tabItemGain.Content = _genGainPage;
                        _tabItemDefect.Content = _genDefectPage;

                        _tabCalibration.Items.Remove(_tabItemModeFiles);
                        _tabCalibration.Items.Remove(_tabItemGainDefect);

                        _modeFilePage.RemoveCallbackHandler();
                        _modeFilePage.Clear();

                        // The initial pair depends on the exposure mode: 129 keeps the dynamic
                        // pair, anything else keeps static gain and defect, initialized with
                        // argument 4.
                        if (129 == instance.Prop_Attr_UROM_ExpMode)//MODE_0
                        {
							_tabCalibration.Items.Remove(_tabItemGain);
							_tabCalibration.Items.Remove(_tabItemDefect);
                            _genDynamicGainAcqPage.Initialize();
                            _genDynamicDefectAcqPage.Initialize();
						}
						else
						{
							_tabCalibration.Items.Remove(_tabItemDynaGain);
							_tabCalibration.Items.Remove(_tabItemDynaDefect);
							_genGainPage.Initialize(4);//For NDT43R TIMING
							_genDefectPage.Initialize(4);
						}

                        break;
                    // Switchable SKA models: the dynamic handler is attached and the tab set is
                    // chosen below by dynamic flag, then calibration flow.
                    case Enm_ProdType.PROD_SKA2025:
					case Enm_ProdType.PROD_SKA3025:		//当动态开关打开是动态模式，关闭是静态模式
                        _tabItemModeFilesStatic.Content = _modeFileStaticPage;
                        _modeFileStaticPage.IsDynamicModeSelected += new Action<bool>(LoadCalibrationItems4DynamicSerialFPD);
                        _modeFileStaticPage.Initialize();                        

                        _tabCalibration.Items.Remove(_tabItemModeFiles);
                        _modeFilePage.RemoveCallbackHandler();
                        _modeFilePage.Clear();

                        _tabItemModeFilesStatic.Content = _modeFileStaticPage;
						_tabItemGainDefect.Content = _genGainDefectPage;
						_tabItemGain.Content = _genGainPage;
						_tabItemDefect.Content = _genDefectPage;

                        // A dynamic flag of 0 gives separate static gain and defect tabs. A
                        // nonzero flag under union lookup gives the all-templates tab, and
                        // otherwise the combined gain-defect tab.
                        if (instance.Prop_Attr_UROM_DynamicFlag == 0)//MODE_2_DC
						{
							//静默模式
							_tabCalibration.Items.Remove(_tabItemGainDefect);
							_tabCalibration.Items.Remove(_tabItemDynaGain);
							_tabCalibration.Items.Remove(_tabItemDynaDefect);

							_genGainPage.Initialize();
							_genDefectPage.Initialize();

							bIsActiveSubset = true;
						}
						else if (Enm_CalibrationFlow.CF_UnionLookup == (Enm_CalibrationFlow)Instance.Prop_Cfg_CalibrationFlow)
                        {
                            _genAllTemplatesPage = new GeneralAllTemplatesPage(_detecInfo);
                            TabItem alltemplatetab = new TabItem();
                            alltemplatetab.Header = "Create Templates";
                            alltemplatetab.Name = "_tabItemAllTemplates";
                            alltemplatetab.Height = 40;
                            alltemplatetab.Content = _genAllTemplatesPage;
                            _tabCalibration.Items.Add(_AllTemplatesTabItem = alltemplatetab);

                            _tabCalibration.Items.Remove(_tabItemOffset);
                            _tabCalibration.Items.Remove(_tabItemGainDefect);

                            _tabCalibration.Items.Remove(_tabItemGain);
                            _tabCalibration.Items.Remove(_tabItemDefect);
                            _tabCalibration.Items.Remove(_tabItemDynaGain);
                            _tabCalibration.Items.Remove(_tabItemDynaDefect);

                            _genGainDefectPage.Initialize(false);
                            bIsActiveSubset = true;
                        }
                        else
                        {
                            _tabCalibration.Items.Remove(_tabItemGain);
                            _tabCalibration.Items.Remove(_tabItemDefect);
                            _tabCalibration.Items.Remove(_tabItemDynaGain);
                            _tabCalibration.Items.Remove(_tabItemDynaDefect);

							_genGainDefectPage.Initialize(false);
                            bIsActiveSubset = true;
						}
                        break;
                    // Default layout: static mode files, offset, gain and defect. The inner switch
                    // then adjusts a few models.
                    default:
                        _tabItemModeFilesStatic.Content = _modeFileStaticPage;
                        _tabItemGain.Content = _genGainPage;
                        _tabItemDefect.Content = _genDefectPage;

                        _tabCalibration.Items.Remove(_tabItemModeFiles);
                        _tabCalibration.Items.Remove(_tabItemGainDefect);
                        _tabCalibration.Items.Remove(_tabItemDynaGain);
                        _tabCalibration.Items.Remove(_tabItemDynaDefect);

                        _modeFileStaticPage.Initialize();
                        _genDefectPage.Initialize();

                        _modeFilePage.RemoveCallbackHandler();
                        _modeFilePage.Clear();

                        // For these models the offset tab is always dropped. Under union lookup,
                        // gain and defect are also replaced by the all-templates tab, and the gain
                        // page is never initialized.
                        switch ((Enm_ProdType)instance.Prop_Attr_UROM_ProductNo)
                        {
                            case Enm_ProdType.PROD_SKA1417HS:
                            case Enm_ProdType.PROD_SKA1717HS:
                            case Enm_ProdType.PROD_SKA2025HS:
                            case Enm_ProdType.PROD_ES1417FM:
							case Enm_ProdType.PROD_ES1417HS:
                                _tabCalibration.Items.Remove(_tabItemOffset);
                                if (Enm_CalibrationFlow.CF_UnionLookup == (Enm_CalibrationFlow)Instance.Prop_Cfg_CalibrationFlow)
                                {
                                    _genAllTemplatesPage = new GeneralAllTemplatesPage(_detecInfo);
                                    TabItem alltemplatetab = new TabItem();
                                    alltemplatetab.Header = "Create Templates";
                                    alltemplatetab.Name = "_tabItemAllTemplates";
                                    alltemplatetab.Height = 40;
                                    alltemplatetab.Content = _genAllTemplatesPage;
                                    _tabCalibration.Items.Add(_AllTemplatesTabItem = alltemplatetab);
                                    _tabCalibration.Items.Remove(_tabItemGain);
                                    _tabCalibration.Items.Remove(_tabItemDefect);
                                }
                                else
                                {
                                    _genGainPage.Initialize();
                                }
                                break;
                            default:
                                _genGainPage.Initialize();
                                break;
                        }
                        break;
                }
            }

            // The ini path is built by plain concatenation, so WorkDir must already end with a
            // directory separator for the file to be found.
            string szIniSavePath = Instance.Prop_Attr_WorkDir + "iDetectorConfig.ini";
            //检测当前修木的ini配置文件中是否允许Grid校正，0为不允许执行该项校正
            uint nDoGrid = IniParser.GetPrivateProfileInt("Grid", "Grid_Enable", 0, szIniSavePath);
            // GetPrivateProfileInt returns the default 0 when the key or file is missing, so the
            // grid tab is removed unless Grid_Enable is positive.
            if (nDoGrid > 0)
            {
                bDoGridEnable = true;
                _tabItemGrid.Content = _genGridPage;
                _genGridPage.Initialize();
            }
            else
            {
                _tabCalibration.Items.Remove(_tabItemGrid);
            }

            //检测当前修模的ini配置文件中是否允许生成Lag模板
            if (IniParser.GetPrivateProfileInt("Lag", "Lag_Enable", 0, szIniSavePath) == 1)
            {
                // Lag is enabled only when Lag_Enable is exactly 1. In that case the tab is made
                // visible and given its page; otherwise _genLagPage stays null.
                _tabItemLag.Visibility = System.Windows.Visibility.Visible;                

                _genLagPage = new GenerateLagPage(_detecInfo);
                _tabItemLag.Content = _genLagPage;
            }            
            
			// Callbacks and the timer are wired only after every page and tab is in place, so no
			// event reaches a page that does not exist yet.
			SdkEventHandler = new SdkCallbackEventHandler_WithImgParam(ProcessEvent);
            Instance.SdkCallbackEvent += new SdkCallbackEventHandler(OnSdkCallback);
            EventMsg = new GenerateEventMsg(xComboMsg);
            // The timer polls MonitorChannelStateChange at the interval given, for the whole life
            // of the window.
            ConnectStateTimer = new UITimer(800, MonitorChannelStateChange);
            ConnectStateTimer.Start();
		}
        
        /// <summary>
        /// Calling this more than once is harmless: the Contains check skips it while the tab is
        /// shown. Each time the tab is re-added, a new multi-gain page replaces the tab's content
        /// and is initialized with true.
        /// </summary>
        private void AddMultiGainPage()
        {
            if (Instance.Prop_Cfg_MultiGainEnable == 1 && !_tabCalibration.Items.Contains(_tabItemDynaGain))
            {
                //信号BP采集页面
                _tabCalibration.Items.Add(_tabItemDynaGain);
                _tabItemDynaGain.Header = "Create (Multi)Gain";
                _genMultiGainPage = new GenerateExDynamicGainDefectPage(_detecInfo);
                _tabItemDynaGain.Content = _genMultiGainPage;
                _genMultiGainPage.Initialize(true);
            }
        }

        /// <summary>
        /// 根据选择的模式文件重新加载校正模块
        /// </summary>
        private void LoadCalibrationItems4DynamicSerialFPD(bool isDyanmic) 
        { 
            // Tabs added here go to the end of the strip. Example under union lookup: a 1x1 choice
            // removes the all-templates tab and appends offset, gain and defect. A later dynamic
            // choice removes those three and re-adds all templates, because Contains reports it
            // missing.
            if (isDyanmic)
            {//1+1模式
                if (Enm_CalibrationFlow.CF_UnionLookup == (Enm_CalibrationFlow)Instance.Prop_Cfg_CalibrationFlow)
                {//融合一张合格率图模式
                    // Relies on _genAllTemplatesPage and _AllTemplatesTabItem having been created
                    // in Initialize under the same union-lookup flow; the page is initialized
                    // there, and again only after a 1x1 choice has cleared it.
                    _tabCalibration.Items.Remove(_tabItemOffset);
                    _tabCalibration.Items.Remove(_tabItemGain);
                    _tabCalibration.Items.Remove(_tabItemDefect);
                    if (!_tabCalibration.Items.Contains(_AllTemplatesTabItem))
                    {
                        _genAllTemplatesPage.Initialize();
                        _tabCalibration.Items.Add(_AllTemplatesTabItem);
                    }
                }
                else if (!_tabCalibration.Items.Contains(_tabItemGainDefect))           //BP模式
                {
                    // Clearing the gain and defect pages before initializing the combined page
                    // leaves only one acquisition set active in BP mode.
                    _genGainPage.Clear();
                    _genDefectPage.Clear();

                    _genGainDefectPage.Initialize(false);
                    _tabCalibration.Items.Remove(_tabItemGain);
                    _tabCalibration.Items.Remove(_tabItemDefect);
                    _tabCalibration.Items.Add(_tabItemGainDefect);
                }
                //增加动态校正页面标签，不存在时新增
                AddMultiGainPage();
            }
            else
            {//1x1模式
                // The multi-gain tab is dropped for 1x1 mode. AddMultiGainPage restores it, with a
                // fresh page, on the next dynamic choice.
                if (_tabCalibration.Items.Contains(_tabItemDynaGain))
                {
                    _tabCalibration.Items.Remove(_tabItemDynaGain);
                }
                // Under the union-lookup flow a repeated 1x1 choice finds the all-templates tab gone
                // and the gain tab shown, so neither branch runs again.
                if (Enm_CalibrationFlow.CF_UnionLookup == (Enm_CalibrationFlow)Instance.Prop_Cfg_CalibrationFlow
                    && _tabCalibration.Items.Contains(_AllTemplatesTabItem))
                {//融合一张合格率图模式
                    _genGainPage.Initialize();
                    _genDefectPage.Initialize();
                    _genAllTemplatesPage.Clear();

                    _tabCalibration.Items.Remove(_AllTemplatesTabItem);
                    _tabCalibration.Items.Add(_tabItemOffset);
                    _tabCalibration.Items.Add(_tabItemGain);
                    _tabCalibration.Items.Add(_tabItemDefect);
                }
                else if (!_tabCalibration.Items.Contains(_tabItemGain))         //多台单通道模式
                {
                    // Swapping back from BP mode releases the combined page first, then
                    // reactivates separate gain and defect.
                    _genGainDefectPage.Clear();

                    _genGainPage.Initialize();
                    _genDefectPage.Initialize();

                    _tabCalibration.Items.Remove(_tabItemGainDefect);
                    _tabCalibration.Items.Add(_tabItemGain);
                    _tabCalibration.Items.Add(_tabItemDefect);
                }
            }
        }

        /// <summary>
        /// NDT产品根据选择的模式文件重新加载校正模块
        /// </summary>
        private void LoadCalibrationItems4NDTSerialFPD(bool isDyanmic)
        {
            // All four acquisition pages are cleared on every choice, so only the pair initialized
            // below is active afterwards. Each pair of tabs comes and goes together, and a pair
            // already shown is not added again.
            _genGainPage.Clear();
            _genDefectPage.Clear();
            _genDynamicGainAcqPage.Clear();
            _genDynamicDefectAcqPage.Clear();

            // Example: choosing dynamic twice in a row clears all four pages and initializes the
            // dynamic pair again, but the Contains check stops the tabs being duplicated.
            if (isDyanmic)
            {
                _genDynamicGainAcqPage.Initialize();
                _genDynamicDefectAcqPage.Initialize();

                _tabCalibration.Items.Remove(_tabItemGain);
                _tabCalibration.Items.Remove(_tabItemDefect);
                if (!_tabCalibration.Items.Contains(_tabItemDynaGain))
                {
                    _tabCalibration.Items.Add(_tabItemDynaGain);
                    _tabCalibration.Items.Add(_tabItemDynaDefect);
                }
            }
            else
            {
                _genGainPage.Initialize();
                _genDefectPage.Initialize();

                _tabCalibration.Items.Remove(_tabItemDynaGain);
                _tabCalibration.Items.Remove(_tabItemDynaDefect);
                if (!_tabCalibration.Items.Contains(_tabItemGain))
                {
                    _tabCalibration.Items.Add(_tabItemGain);
                    _tabCalibration.Items.Add(_tabItemDefect);
                }
            }
        }

        /// <summary>
        /// Tab切换事件
        /// </summary>
        private void _tabCalibration_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // SelectionChanged bubbles up from selectors inside the pages, such as combo boxes.
            // Only changes raised by the TabControl itself are handled.
            if (e.Source is TabControl)
	        {
                TabItem curTab = this._tabCalibration.SelectedItem as TabItem;
                // The first tab change has no previous tab, so it only records the new selection.
                if (_currentTabitem != null)
                {
	            // The switch uses the Name of the tab being left. The names come from XAML or from
	            // the tab items created in Initialize.
	            switch (_currentTabitem.Name)
	            {
		            case "_tabItemModeFilesStatic":
		            case "_tabItemModeFiles":
			            // Leaving a mode-file tab copies its active subset into the gain-defect,
			            // gain and defect pages, so acquisitions use the subset chosen there.
			            if (bIsActiveSubset)
                        {
							string CurSubset;
							// The static mode-file page is used whenever its tab is in the strip;
							// otherwise the subset comes from the non-static page.
							if (this._tabCalibration.Items.Contains(_tabItemModeFilesStatic))
								CurSubset = this._modeFileStaticPage.GetActiveSubset();
							else
								CurSubset = this._modeFilePage.GetActiveSubset();
							this._genGainDefectPage.SetCurSubset(CurSubset);
							this._genGainPage.SetCurSubset(CurSubset);
							this._genDefectPage.SetCurSubset(CurSubset);
						}
				        break;
		            case "_tabItemOffset":
                        // Pattern shared by the cases below: if the page being left reports a
                        // running task, cancel it and select its tab again. _currentTabitem is set
                        // by hand because the return skips the final assignment.
                        if (this._genOffsetPage.GetCancelStatus())
                        {
                            this._genOffsetPage.DoCancel();
                            this._tabCalibration.SelectedItem = this._tabItemOffset;
                            this._currentTabitem = this._tabItemOffset;
                            return;
                        }
			            break;
		            case "_CreateDefectByDark":
                        if (this._genDefectByDarkImagePage.GetCancelStatus())
                        {
                            this._genDefectByDarkImagePage.DoCancel();
                            this._tabCalibration.SelectedItem = this._DefectByDarkTabItem;
                            this._currentTabitem = this._DefectByDarkTabItem;
                            return;
                        }
                        break;
		            case "_tabItemGain":
                        if (this._genGainPage.GetCancelStatus())
				        {
					        this._genGainPage.DoCancel();
					        this._tabCalibration.SelectedItem = this._tabItemGain;
					        this._currentTabitem = this._tabItemGain;
					        return;
				        }
				        break;
		            case "_tabItemDefect":
				        if (this._genDefectPage.GetCancelStatus())
				        {
					        this._genDefectPage.DoCancel();
					        this._tabCalibration.SelectedItem = this._tabItemDefect;
					        this._currentTabitem = this._tabItemDefect;
					        return;
				        }
				        break;
		            case "_tabItemGainDefect":
                        if (this._genGainDefectPage.GetCancelStatus())
				        {
					        this._genGainDefectPage.DoCancel();
					        this._tabCalibration.SelectedItem = this._tabItemGainDefect;
					        this._currentTabitem = this._tabItemGainDefect;
					        return;
				        }
				        break;
		            case "_tabItemOptimizeGainDefect":
                        if (this._optimizeGenGainDefectAcqPage.GetCancelStatus())
                        {
                            this._optimizeGenGainDefectAcqPage.DoCancel();
                            this._tabCalibration.SelectedItem = this._tabItemOptimizeGainDefect;
                            this._currentTabitem = this._tabItemOptimizeGainDefect;
                            return;
                        }
                        break;
		            case "_tabItemDynaGain":
						if (_genDynamicGainAcqPage.GetCancelStatus())
						{
							this._genDynamicGainAcqPage.DoCancel();
							this._tabCalibration.SelectedItem = this._tabItemDynaGain;
							this._currentTabitem = this._tabItemDynaGain;
							return;
						}
						else if (_genMultiGainPage != null && _genMultiGainPage.GetCancelStatus())
                        {
                            this._genMultiGainPage.DoCancel();
                            this._tabCalibration.SelectedItem = this._tabItemDynaGain;
                            this._currentTabitem = this._tabItemDynaGain;
                            return;
                        }
                            break;
		            case "_tabItemDynaDefect":
                        if (this._genDynamicDefectAcqPage.GetCancelStatus())
				        {
					        this._genDynamicDefectAcqPage.DoCancel();
					        this._tabCalibration.SelectedItem = this._tabItemDynaDefect;
					        this._currentTabitem = this._tabItemDynaDefect;
					        return;
				        }
				        break;
                    // The all-templates, registration and lag pages are cancelled on every exit,
                    // without checking their status and without moving the selection back.
                    case "_tabItemAllTemplates":
						this._genAllTemplatesPage.DoCancel();
						break;
                    case "_tabItemRegistration":
                        this._genRegistrationPage.DoCancel();
                        break;
		            case "_tabItemGrid":
                        uint nDoGrid = IniParser.GetPrivateProfileInt("Grid", "Grid_Enable", 0, Instance.Prop_Attr_WorkDir + "iDetectorConfig.ini");
                        // The grid page is queried only when grid was enabled at initialization.
                        if (bDoGridEnable && this._genGridPage.GetCancelStatus())
				        {
					        this._genGridPage.DoCancel();
					        this._tabCalibration.SelectedItem = this._tabItemGrid;
					        this._currentTabitem = this._tabItemGrid;
                        }
                        break;
                    case "_tabItemLag":
                        this._genLagPage.DoCancel();
                        break; 
	            }
                }
                // Records the newly selected tab, which becomes the tab the next change treats as
                // the one being left.
                this._currentTabitem = curTab;
	        }
        }

        /// <summary>
        /// Returns true when the page on the current tab reports a running task. It returns false
        /// with no current tab, for lag, for unnamed or unmatched tabs, and for grid when grid is
        /// disabled.
        /// </summary>
        public bool GetGenExCorrectStatus()
        {
            bool CurStaus = false;
            if (this._currentTabitem == null)
                return CurStaus;
            switch (this._currentTabitem.Name)
            {
                case "_tabItemOffset":
                    CurStaus = this._genOffsetPage.GetCancelStatus();
                    break;
                case "_CreateDefectByDark":
                    CurStaus = this._genDefectByDarkImagePage.GetCancelStatus();
                    break;
                case "_tabItemGain":
                    CurStaus = this._genGainPage.GetCancelStatus();
                    break;
                case "_tabItemDefect":
                    CurStaus = this._genDefectPage.GetCancelStatus();
                    break;
                case "_tabItemGainDefect":
                    CurStaus = this._genGainDefectPage.GetCancelStatus();
                    break;
                case "_tabItemOptimizeGainDefect":
                    CurStaus = this._optimizeGenGainDefectAcqPage.GetCancelStatus();
                    break;
                case "_tabItemDynaGain":
					// _tabItemDynaGain holds the multi-gain page once AddMultiGainPage has run, so
					// that page is asked in preference to the acquisition page.
					if (_genMultiGainPage != null)
						CurStaus = _genMultiGainPage.GetCancelStatus();
					else
						CurStaus = _genDynamicGainAcqPage.GetCancelStatus();
                    break;
                case "_tabItemDynaDefect":
                    CurStaus = this._genDynamicDefectAcqPage.GetCancelStatus();
                    break;
                case "_tabItemGrid":
                    if (!bDoGridEnable)
                        break;
                    CurStaus = this._genGridPage.GetCancelStatus();
                    break;
                case "_tabItemLag":
                    CurStaus = false;
                    break;
                default:
                    break;
            }
            return CurStaus;
        }

        /// <summary>
        /// 处理SDK回调事件
        /// </summary>
        public void OnSdkCallback(Detector sender, int nEventID, int nEventLevel, string strMsg, int nParam1, int nParam2, int nPtrParamLen, IntPtr pParam)
        {
			// BeginInvoke queues the handler on the UI thread and returns at once. The pointer
			// parameter is not forwarded; ProcessEvent receives null.
			this.Dispatcher.BeginInvoke(SdkEventHandler, sender, nEventID, nEventLevel, strMsg, nParam1, nParam2, nPtrParamLen, null);
		}
        private void ProcessEvent(Detector sender, int nEventID, int nEventLevel, string strMsg, int nParam1, int nParam2, int nPtrParamLen, object pParam)
        {
            // Every event is logged to the message box first, whatever its ID.
            EventMsg.AddSdkInfo(sender.ID, (Enm_EventLevel)nEventLevel, nEventID, nParam1, nParam2, strMsg);
            switch (nEventID)
            {  
                // Image-complete, acquisition-error and most prepare-complete events end the
                // cancel dialog that Closing may have opened.
                case (int)Enm_EventID.EID_IMAGE_COMPLETE:
                    CloseMessageBox();
                    break;
                case (int)Enm_EventID.EID_PREPARE_COMPLETE:
                    // A prepare-complete event whose nParam1 is 1005 leaves the dialog open.
                    if (1005 != nParam1)
                        CloseMessageBox();
                    break;
                case (int)Enm_EventID.EID_ACQUISITION_ERROR:
                    CloseMessageBox();
                    break;
                case (int)Enm_EventID.EID_STATE_CHANGE://连接状态变化
                    // The window closes on a state change only when nParam2 equals
                    // TaskTimeOutSeconds. The timer is stopped first so it does not request a
                    // second close.
                    if (TaskTimeOutSeconds==nParam2)
                    {
                        ConnectStateTimer.Stop();
                        this.Close();
                    }
                    break;
            }
		}

        /// <summary>
        /// Returns without action when no dialog is open. Otherwise it stops the task and drops the
        /// reference, so later events do nothing.
        /// </summary>
        private void CloseMessageBox()
        {
            if (this.CloseCreateWnd == null)
                return;
            this.CloseCreateWnd.StopTask();
            this.CloseCreateWnd = null;
        }
        private void MessageBoxShow(string content)
        {
            // Passing this as owner ties the message box to this window instead of to the main
            // window.
            MessageBox.Show(this,content);
        }
		private void CreateCorrectTemplateWnd_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
            // While the detector is preparing or prepared, closing first asks it to abort. When
            // Abort returns 1, a DlgTaskTimeOut dialog runs with TaskTimeOutSeconds, and
            // ProcessEvent's CloseMessageBox stops it when a completion or error event arrives.
            int ConnectionState = Instance.Prop_Attr_ConnState;
            if ((int)Enm_ConnectionState.CS_PREPARED == ConnectionState
                || (int)Enm_ConnectionState.CS_PREPARING == ConnectionState)
            {
                int iResult = Instance.Abort();
                if (iResult == 1)
                {
                    this.CloseCreateWnd = new DlgTaskTimeOut("Cancel task", "Cancel current task...", CreateCorrectTemplateWnd.TaskTimeOutSeconds, this);
                    this.CloseCreateWnd.RunTask();
                }
            }
            // Closing is never cancelled. A page still reporting a running task only sets
            // bBreakError.
            if (GetGenExCorrectStatus())
            {
                bBreakError=true;//无法获取到连接状态值时防止对话框死锁                
            }
		}
  
  
        private void CreateCorrectTemplateWnd_Closed(object sender, System.EventArgs e)
		{
            // The timer is stopped and the SDK handler detached before pages are cleared. Removing
            // a new delegate with the same target and method detaches the one added in Initialize.
            ConnectStateTimer.Stop();
            Instance.SdkCallbackEvent -= new SdkCallbackEventHandler(OnSdkCallback);
            _modeFileStaticPage.RemoveCallbackHandler();
            _modeFilePage.RemoveCallbackHandler();
            _genOffsetPage.Clear();
            if(_genMultiGainPage!=null)
                _genMultiGainPage.Clear();
            _genDynamicGainAcqPage.Clear();
            _genDynamicDefectAcqPage.Clear();
            if (_optimizeGenGainDefectAcqPage != null)
            {
                _optimizeGenGainDefectAcqPage.Clear();
            }
            if (_genLagPage != null) { _genLagPage.Clear(); }

            // This repeats Initialize's dynamic-product test, so the clean-up follows the layout
            // that was built.
            if (VisibilityManager.Instance.IsProductCfgExisted(Instance.Prop_Attr_UROM_ProductNo)
                && VisibilityManager.Instance.IsCalibPageButtonVisible(Instance, "IsDynamicDetector"))
            {
                if (_genGainPage != null) { _genGainPage.Clear(); }
                if (_genDefectPage != null) { _genDefectPage.Clear(); }
                if (_genGainDefectPage != null) { _genGainDefectPage.Clear(); }
                if (_genAllTemplatesPage != null) { _genAllTemplatesPage.Clear(); }
                if (_genGridPage != null) { _genGridPage.Clear(); }
            }
            else
            {
                // Product groups decide which static pages to clear. Most groups clear the static
                // mode-file, gain and defect pages.
                switch ((Enm_ProdType)Instance.Prop_Attr_UROM_ProductNo)
                {
                    case Enm_ProdType.PROD_EVOLUTION:
                    case Enm_ProdType.PROD_CASPIAN:
                    case Enm_ProdType.PROD_P495_12:
                    case Enm_ProdType.PROD_ZEUS:
                    case Enm_ProdType.PROD_SKA1417HS:
                    case Enm_ProdType.PROD_SKA1717HS:
                    case Enm_ProdType.PROD_SKA2025HS:
                    case Enm_ProdType.PROD_ES1417FM:
                    case Enm_ProdType.PROD_B43_1717DX:
                    case Enm_ProdType.PROD_1417GOS:
                    case Enm_ProdType.PROD_LYNX:
                    case Enm_ProdType.PROD_P1313CP:
					case Enm_ProdType.PROD_1313GOS:   
                    case Enm_ProdType.PROD_CASPIAN_HS:
                    case Enm_ProdType.PROD_ES1417HS:
                    case Enm_ProdType.PROD_B1417DX:
                    case Enm_ProdType.PROD_SAPPHIREAN43R:
                    case Enm_ProdType.PROD_NDT_4343R:
                    case Enm_ProdType.PROD_NDT_1011R://与0808R同系列产品的还有0909DXR
                    case Enm_ProdType.PROD_P1010CP:
                    case Enm_ProdType.PROD_B1646AN:
                    case Enm_ProdType.PROD_ARGON:
                    case Enm_ProdType.PROD_P0909DXR:
						_modeFileStaticPage.Clear();
						_genGainPage.Clear();
						_genDefectPage.Clear();
						break;
					case Enm_ProdType.PROD_P2520VXR://与2520DXR,3030DXR,0909DXR,P3025，3030DX,3030C,2530DX,1717DX::NDT包含
                    case Enm_ProdType.PROD_NDT_2520DXR:
                    case Enm_ProdType.PROD_NDT_3030DXR:
                    case Enm_ProdType.PROD_NDT_0909DXR:
                    case Enm_ProdType.PROD_NDT_1717DX:			//NDT
                    case Enm_ProdType.PROD_NDT_3025C:			//当动态开关打开是动态模式，关闭是静态模式
                    case Enm_ProdType.PROD_P3025:
                    case Enm_ProdType.PROD_NDT_3030C:
                    case Enm_ProdType.PROD_NDT_2530C:
                    case Enm_ProdType.PROD_NDT_1313HS:
                    case Enm_ProdType.PROD_NDT_1313SC:
                    case Enm_ProdType.PROD_NDT_4343HS:          //当动态开关打开是动态模式，关闭是静态模式
					case Enm_ProdType.PROD_SAPPHIRE43R:
					case Enm_ProdType.PROD_SAPPHIRE43RFLAT:
					case Enm_ProdType.PROD_P43R:
                    case Enm_ProdType.PROD_P3025CP:
                    case Enm_ProdType.PROD_NDT_3030DX:
                    case Enm_ProdType.PROD_NDT_2530DX:
					case Enm_ProdType.PROD_NDT_4343DX:
					case Enm_ProdType.PROD_NDT_4343DXL:
                    case Enm_ProdType.PROD_P4336:           
                    case Enm_ProdType.PROD_P4343DX:
                    case Enm_ProdType.PROD_PHOENIX:
					case Enm_ProdType.PROD_NDT_3025DXS:
                    case Enm_ProdType.PROD_NDT_2530DXS:
                    case Enm_ProdType.PROD_NDT_4955DX:
						_modeFileStaticPage.Clear();
						_genGainPage.Clear();
						_genDefectPage.Clear();
						break;
                    case Enm_ProdType.PROD_B43HS: //devDir为PROD_B43HS
                    case Enm_ProdType.PROD_NDT_2530HS://DynamicFlag=1,Mode=0,-0.Unique difference from 1717DX.
                    case Enm_ProdType.PROD_VIRTUAL://驱动0x87副本，种类类型与2530HS一样
                        // For the exposure-mode value 129 this group clears nothing beyond the
                        // pages already cleared above.
                        if (129 == Instance.Prop_Attr_UROM_ExpMode)//MODE_0
                        {
                        }
                        else
                        {
                            _modeFileStaticPage.Clear();
                            _genGainPage.Clear();
                            _genDefectPage.Clear();
                        }
                        break;
                    case Enm_ProdType.PROD_SKA2025://when dynamic is closed enter statis mode
                    case Enm_ProdType.PROD_SKA3025:
                        _modeFileStaticPage.Clear();
                        // SKA models clear whichever acquisition set is in the strip at close:
                        // separate gain and defect, or the combined gain-defect page.
                        if (_tabCalibration.Items.Contains(_tabItemGain))
                        {
                            _genGainPage.Clear();
                            _genDefectPage.Clear();
                        }
						else if (_tabCalibration.Items.Contains(_tabItemGainDefect))
						{
							_genGainDefectPage.Clear();
						}
                        break;
                    default:
                        _modeFileStaticPage.Clear();
                        _genGainPage.Clear();
                        _genDefectPage.Clear();
                        break;
                }
            }

            // The grid page is cleared only if it was initialized, which Initialize does only when
            // bDoGridEnable is set.
            if (bDoGridEnable)
                _genGridPage.Clear();//由于使用自动切换校正模式时，对于RSSN小于2101的产品，使用Grid页面绑定父指针对Detector进行了一次构造，因此页面需要进行析构

            // Forces a garbage collection once the pages have released their detector resources.
            System.GC.Collect();
        }

        private void MonitorChannelStateChange()
        {
            if (null != Instance)
            { 
                // Connection-state values 0, 1 and 2 close the window on the next timer tick;
                // every other value leaves it open.
                switch (Instance.Prop_Attr_ConnState)
                {
                    case 0:
                    case 1:
                    case 2:
                        {
                            // Any exception from Close is swallowed, so the timer callback never
                            // propagates it.
                            try
                            {
                                this.Close();
                            }
                            catch (Exception)
                            { 
                            }
                        }
                        break;
                    default:
                        break;
                }
            }
        }
        /// <summary>
        /// 释放资源
        /// </summary>
        public void Dispose()
        {
            // Unsubscribing with a new delegate works because delegates with the same target and
            // method compare equal.
            _modeFileStaticPage.IsDynamicModeSelected -= new Action<bool>(LoadCalibrationItems4DynamicSerialFPD);
            _modeFilePage.IsDynamicModeSelected -= new Action<bool>(LoadCalibrationItems4DynamicSerialFPD);
            // Drops the reference to ProcessEvent, then forces a collection.
            SdkEventHandler = null;
            System.GC.Collect();
        }
	}
}
