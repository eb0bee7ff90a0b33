/*
 * Builds and drives a factory-settings page for one detector. InitAttribute fills _attrsPanel with
 * one CtrAttrEditor row per read/write attribute pair, taking the rows from a config file or, if
 * that load throws, from a fixed layout chosen by product number. Every added attribute ID goes
 * into _monitorAttrs and is reference-counted on the detector's AttrChangingMonitor; OnClose
 * releases the same IDs and unhooks the SDK callback. The Read and Write ROM buttons start
 * asynchronous SDK services and disable the page, and OnSdkCallback hands completion events to the
 * UI thread, where ProcessEvent enables it again. Other buttons copy row values to and from INI
 * and bin files, and the Acquire MAC flow reserves a MAC in a dispatch database, which a later
 * Write ROM marks as written.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;
using System.Runtime.InteropServices;   
using Microsoft.Win32;
using iDetector.PopupWnds;
using System.Reflection;

namespace iDetector
{
	public partial class FactoryPage : UserControl, IDetSubPage
	{
		/// <summary>
		/// Backing delegate for MessageNotifyProxy. MessageNotify invokes it with status text after
		/// a successful read or write.
		/// </summary>
		SubPageMessageHandler hr;
		/// <summary>
		/// Handlers are combined into and removed from hr directly, so the owner receives messages
		/// without a separate event field.
		/// </summary>
		public event SubPageMessageHandler MessageNotifyProxy{add{hr = hr + value;}remove{hr = hr - value;}}
		public bool bHandled{get;set;}

        /// <summary>
        /// Assigned only in the Acquire MAC flow, once the credentials step is passed. It stays
        /// null until then, and OnClose checks for null before calling DeInit.
        /// </summary>
        CMACDispatchDatabaseSingleton MACDispatchDatabaseProxy;
        /// <summary>
        /// Holds the MAC reserved from the database. -1 means none has been reserved; only the
        /// constructor sets that value here. Acquire MAC refuses to run while it is not -1, and
        /// GenerateResult compares the typed Src MAC against it.
        /// </summary>
        long _AcquiredMAC;
        /// <summary>
        /// Becomes true only after AquireMACExecute succeeds. Because that happens after
        /// MACDispatchDatabaseProxy is assigned, WriteResult and GenerateResult can use the proxy
        /// whenever this flag is set. GenerateResult clears it on any mismatch, and Write ROM
        /// clears it when it finishes.
        /// </summary>
        bool _bSubmitChanges;
        /// <summary>
        /// Supplied by the owner. OnLoaded calls it when the panel has no writable Src MAC row.
        /// </summary>
        public Action HideAcquireMACButton;
        /// <summary>
        /// Defaults to true. When it is false, GenerateResult skips the database entirely. When it
        /// is true, Load leaves the Src MAC edit box untouched.
        /// </summary>
        public bool bDisplayAcquireMAC{get;set;}
		private Detector _det;

		/// <summary>
		/// Makes InitAttribute build rows only once, even though both the Instance setter and
		/// OnLoaded call it.
		/// </summary>
		private bool _bIsLoaded;
		// The page's Visibility, kept for the SDK thread (OnSdkCallback), which may not read it.
		private bool _bVisible = true;
		/// <summary>
		/// Holds both the read and the write IDs of every row, with no removal of duplicates. The
		/// whole list is passed to AddRef once and to ReleaseRef in OnClose, so both calls see the
		/// same IDs.
		/// </summary>
		List<int> _monitorAttrs;
		/// <summary>
		/// Returned by Exit. It is false before the rows are built and while a ROM read or write is
		/// pending, because EnableView sets it together with IsEnabled.
		/// </summary>
		private bool bCanExit{get; set;}

		/// <summary>
		/// The old INI section, whose keys are the row's display label. INIAPPName_New holds keys
		/// named after SdkInterface fields. Load reads the new section first and falls back to the
		/// old one.
		/// </summary>
		private readonly string INIAPPName = "FactoryParameters";
		private readonly string INIAPPName_New = "FactoryAttributes";
		/// <summary>
		/// Maps an attribute ID to the name of the SdkInterface field with that value.
		/// BuildDictionary fills it, and it supplies the keys for the INI section.
		/// </summary>
		private Dictionary<int, string> DictFactoryAttr = new Dictionary<int, string>();

		/// <summary>
		/// In design mode the constructor returns right after InitializeComponent, so no handlers
		/// are attached and the dictionary stays empty.
		/// </summary>
		public FactoryPage()
		{
			this.InitializeComponent();
            if (DesignerProperties.GetIsInDesignMode(this))
                return;
			_bIsLoaded = false;
            this._bSubmitChanges = false;
            this._AcquiredMAC = -1;
            this.bDisplayAcquireMAC = true;
			Loaded += new RoutedEventHandler(OnLoaded);
			IsVisibleChanged += new DependencyPropertyChangedEventHandler(OnIsVisibleChanged);
			_monitorAttrs = new List<int>();

			// Built here, before any Load or Save click can look up keys.
			BuildDictionary();
		}

		protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
		{
			base.OnPropertyChanged(e);
			// Kept here: a value-changed handler on the property would hold a closed window's page alive.
			if (e.Property == VisibilityProperty)
				_bVisible = Visibility.Visible == (Visibility)e.NewValue;
		}

		/// <summary>
		/// Setting this hooks OnSdkCallback on the new detector and builds the rows at once, unless
		/// they are already built. OnClose unhooks the handler from _det.
		/// </summary>
		public virtual Detector Instance
		{
			get{return _det;}
			set
			{
				_det = value;
				_det.SdkCallbackEvent += new SdkCallbackEventHandler(OnSdkCallback);
				InitAttribute();
			}
		}
		/// <summary>
		/// Where(...).FirstOrDefault() returns 0 when the ID is not in _monitorAttrs, so a result
		/// of 0 means no row registered Attr_FROM_SrcMAC_W_SetVal. In that case the Acquire MAC
		/// feature is turned off and its button hidden.
		/// </summary>
		void OnLoaded(object sender, RoutedEventArgs e)
		{
			InitAttribute();
			// Hide the AcquireMAC button when no writable Src MAC attribute is shown
			int result = _monitorAttrs.Where<int>(AttrID => AttrID == SdkInterface.Attr_FROM_SrcMAC_W_SetVal).FirstOrDefault();//use linq's lambda to find result
			if (0 == result)
			{
				this.bDisplayAcquireMAC = false;
                if (HideAcquireMACButton != null)
                    HideAcquireMACButton();
			}
		}

		/// <summary>
		/// Either builds rows from the factory attribute config, or falls back to a fixed layout in
		/// which a product-number check decides the presence and order of every group. Each exit
		/// that builds rows registers _monitorAttrs with AttrChangingMonitor and sets _bIsLoaded
		/// and bCanExit. An exit without a detector leaves the page disabled.
		/// </summary>
		void InitAttribute()
		{
			if(_bIsLoaded)
				return;
			// With no detector there is nothing to read, so the page is disabled, and EnableView
			// also sets bCanExit to false.
			if(Instance == null)
			{
				EnableView(false);
				return;
			}
			// The first path: each entry in the config list becomes one row. Any exception is
			// swallowed, and control falls through to the fixed layout below.
			try
			{
				var list = DetectorParamsFactory.LoadFacAttrFromConfigfile(Instance);
				foreach (var info in list)
				{
					AddItem(info.name, info.ReadID, info.WriteID);
				}
				_det.AttrChangingMonitor.AddRef(_monitorAttrs.ToArray());
				_bIsLoaded = true;
				bCanExit = true;
				return;
			}
			catch{}
			// This product number gets only the Serial No row and then returns early, so none of
			// the groups below are built.
			if (247 == Instance.Prop_Cfg_ProductNo)
			{
				AddItem("Serial No", SdkInterface.Attr_FROM_SerialNo_W, SdkInterface.Attr_FROM_SerialNo_W_SetVal);
				_det.AttrChangingMonitor.AddRef(_monitorAttrs.ToArray());
				_bIsLoaded = true;
				bCanExit = true;
				return;
			}
			else if (152 == Instance.Prop_Cfg_ProductNo)
			{
				this.btnGenCalibCfgFile.Visibility = Visibility.Visible;
			}			
			// Kept so that IsCapsLock can be set on the Serial No row after either branch creates
			// it.
			CtrAttrEditor serial = null;                                        
			// Products in this list use the legacy layout: a different version set, protocol rows
			// instead of build times, and a shorter connection group. Many checks below branch on
			// this flag.
			bool isLegacyType = ((int)Enm_ProdType.PLX1604 == Instance.Prop_Cfg_ProductNo || (int)Enm_ProdType.PLX1616 == Instance.Prop_Cfg_ProductNo
				|| (int)Enm_ProdType.PLX500 == Instance.Prop_Cfg_ProductNo || (int)Enm_ProdType.PLX500GAIA == Instance.Prop_Cfg_ProductNo                
                || (int)Enm_ProdType.PLX500_AEC == Instance.Prop_Cfg_ProductNo 
                || (int)Enm_ProdType.PLX500_5000 == Instance.Prop_Cfg_ProductNo
              );
			// Headings are disabled TextBoxes placed between the rows. The loops that walk the
			// panel skip them because they are not CtrAttrEditor.
			AddGroupDescription("Product Information:");
			// A write ID of 0 gives the row no editor column, so Product No can only be read.
			AddItem("Product No", SdkInterface.Attr_FROM_ProductNo, 0);
			if (isLegacyType)
			{
				AddItem("Sub Product No", SdkInterface.Attr_FROM_SubProductNo, SdkInterface.Attr_FROM_SubProductNo_W_SetVal);
				AddItem("Sub Product Version", SdkInterface.Attr_FROM_SubProductVersion_R_GetVal, 0);
				serial = AddItem("Serial No", SdkInterface.Attr_FROM_SerialNo_W, SdkInterface.Attr_FROM_SerialNo_W_SetVal);
				AddItem("Product Config Code", SdkInterface.Attr_FROM_ProductConfigCode, SdkInterface.Attr_FROM_ProductConfigCode_W_SetVal);
				AddItem("Batch ID", SdkInterface.Attr_FROM_BatchId, SdkInterface.Attr_FROM_BatchId_W_SetVal);
				AddItem("Arm Version", SdkInterface.Attr_FROM_ArmVersion, 0);
				AddItem("Kernel Version", SdkInterface.Attr_FROM_KernelVersion, 0);
			}
			else
			{
				AddItem("Sub Product No", SdkInterface.Attr_FROM_SubProductNo, SdkInterface.Attr_FROM_SubProductNo_W_SetVal);
				serial = AddItem("Serial No", SdkInterface.Attr_FROM_SerialNo_W, SdkInterface.Attr_FROM_SerialNo_W_SetVal);
			}
			// Both branches above assign serial, so it is never null here.
			serial.IsCapsLock = true;
            // Non-legacy products in this list also get Config Code and Batch ID. The legacy
            // branch already added them above.
            if ((int)Enm_ProdType.AD43 == Instance.Prop_Cfg_ProductNo
                || (int)Enm_ProdType.AD160_AFS == Instance.Prop_Cfg_ProductNo
                || (int)Enm_ProdType.AD131N_AFS == Instance.Prop_Cfg_ProductNo
                || (int)Enm_ProdType.AD161_AFS == Instance.Prop_Cfg_ProductNo
                || (int)Enm_ProdType.AD60 == Instance.Prop_Cfg_ProductNo
                || (int)Enm_ProdType.AD60_AEC == Instance.Prop_Cfg_ProductNo
                || (int)Enm_ProdType.AD100 == Instance.Prop_Cfg_ProductNo
                || (int)Enm_ProdType.PLX152 == Instance.Prop_Cfg_ProductNo
                || (int)Enm_ProdType.AD150GAIA == Instance.Prop_Cfg_ProductNo
                || (int)Enm_ProdType.AD86GAIA == Instance.Prop_Cfg_ProductNo
                || (int)Enm_ProdType.AD100_HD == Instance.Prop_Cfg_ProductNo
                || (int)Enm_ProdType.AD150_AEC == Instance.Prop_Cfg_ProductNo
                || (int)Enm_ProdType.AD151 == Instance.Prop_Cfg_ProductNo
                || (int)Enm_ProdType.AD81_AFS == Instance.Prop_Cfg_ProductNo
                || (int)Enm_ProdType.AD82_AFS == Instance.Prop_Cfg_ProductNo
                || (int)Enm_ProdType.AD86_AFS == Instance.Prop_Cfg_ProductNo
                )
            {
                AddItem("Product Config Code", SdkInterface.Attr_FROM_ProductConfigCode, SdkInterface.Attr_FROM_ProductConfigCode_W_SetVal);
                AddItem("Batch ID", SdkInterface.Attr_FROM_BatchId, SdkInterface.Attr_FROM_BatchId_W_SetVal);
            }
			// Firmware version rows are read-only because their write ID is 0.
			AddItem("Main Version", SdkInterface.Attr_FROM_MainFwVersion, 0);
			AddItem("Main MB Cpu Version", SdkInterface.Attr_FROM_MainMbCpuVersion, 0);
			AddItem("Read Version", SdkInterface.Attr_FROM_ReadFwVersion, 0);
			// Non-legacy products show firmware build times. Legacy products show MCU, protocol
			// and, for PLX500_AEC only, dongle versions instead.
			if (!isLegacyType)
			{
				AddItem("Master Build Time", SdkInterface.Attr_FROM_MainFwBuildTime, 0);
				AddItem("Main MB Cpu Build Time", SdkInterface.Attr_FROM_MainMbCpuBuildTime, 0);
				AddItem("Slave Build Time", SdkInterface.Attr_FROM_ReadFwBuildTime, 0);
				AddItem("MCU Build Time", SdkInterface.Attr_FROM_McuFwBuildTime, 0);
				AddItem("CBX Build Time", SdkInterface.Attr_FROM_CbxFwBuildTime, 0);
			}
			else
			{
                if (Enm_ProdType.PLX500_AEC == (Enm_ProdType)Instance.Prop_Cfg_ProductNo)
				{
					AddItem("Dongle Version", SdkInterface.Attr_Flat_DongleVersion, 0);
					AddItem("MCU Version", SdkInterface.Attr_FROM_McuFwVersion, 0);
				}
				else
				{
					AddItem("MCU Version", SdkInterface.Attr_FROM_McuFwVersion, 0);
				}
				AddItem("Protocol Version", SdkInterface.Attr_FROM_ProtocolVer_Host, 0);
				AddItem("Protocol Edition Version", SdkInterface.Attr_FROM_ProtocolVer_Edition, 0);
			}
			// Legacy products and AD60 get only Src MAC, plus optional sync-box rows, except
			// PLX500, which gets the full IP/MAC/port set. All other products get the full set in
			// the else branch.
			if (isLegacyType || (int)Enm_ProdType.AD60 == Instance.Prop_Cfg_ProductNo)
			{
				AddGroupDescription("Connection setting:");
                if ((int)Enm_ProdType.PLX500 == Instance.Prop_Cfg_ProductNo)
                {
                    AddItem("Src IP", SdkInterface.Attr_FROM_SrcIP_W, SdkInterface.Attr_FROM_SrcIP_W_SetVal);
                    AddItem("Src MAC", SdkInterface.Attr_FROM_SrcMAC_W, SdkInterface.Attr_FROM_SrcMAC_W_SetVal);
                    AddItem("Dest Port", SdkInterface.Attr_FROM_DestPort_W, SdkInterface.Attr_FROM_DestPort_W_SetVal);
                    AddItem("Dest IP", SdkInterface.Attr_FROM_DestIP_W, SdkInterface.Attr_FROM_DestIP_W_SetVal);
                    AddItem("Dest MAC", SdkInterface.Attr_FROM_DestMAC_W, SdkInterface.Attr_FROM_DestMAC_W_SetVal);
                }
                else
                {
                    AddItem("Src MAC", SdkInterface.Attr_FROM_SrcMAC_W, SdkInterface.Attr_FROM_SrcMAC_W_SetVal);
                }
                if ((int)Enm_ProdType.AD150_AEC == Instance.Prop_Cfg_ProductNo)
                {
                    AddItem("Sync-Box IP", SdkInterface.Attr_FROM_SyncBoxIP_W, SdkInterface.Attr_FROM_SyncBoxIP_W_SetVal);
                }
				else if ((int)Enm_ProdType.PLX500_AEC == Instance.Prop_Cfg_ProductNo
                    || (int)Enm_ProdType.PLX500_5000 == Instance.Prop_Cfg_ProductNo)
				{
					AddItem("Sync-Box IP", SdkInterface.Attr_FROM_SyncBoxIP_W, SdkInterface.Attr_FROM_SyncBoxIP_W_SetVal);
                    AddItem("iAEC CBX IP", SdkInterface.Attr_FROM_CbxIp_W, SdkInterface.Attr_FROM_CbxIp_W_SetVal);
				}
			}
			else
			{
				AddGroupDescription("Connection setting:");
				AddItem("Src IP", SdkInterface.Attr_FROM_SrcIP_W, SdkInterface.Attr_FROM_SrcIP_W_SetVal);
				AddItem("Src MAC", SdkInterface.Attr_FROM_SrcMAC_W, SdkInterface.Attr_FROM_SrcMAC_W_SetVal);
				AddItem("Dest Port", SdkInterface.Attr_FROM_DestPort_W, SdkInterface.Attr_FROM_DestPort_W_SetVal);
				AddItem("Dest IP", SdkInterface.Attr_FROM_DestIP_W, SdkInterface.Attr_FROM_DestIP_W_SetVal);
				AddItem("Dest MAC", SdkInterface.Attr_FROM_DestMAC_W, SdkInterface.Attr_FROM_DestMAC_W_SetVal);
                if ((int)Enm_ProdType.PLX115 == Instance.Prop_Cfg_ProductNo)
		            {
                    AddItem("Sync-Box IP", SdkInterface.Attr_FROM_SyncBoxIP_W, SdkInterface.Attr_FROM_SyncBoxIP_W_SetVal);
                }
                else if ((int)Enm_ProdType.PLX152 == Instance.Prop_Cfg_ProductNo)
		            {
                    AddItem("iAEC CBX IP", SdkInterface.Attr_FROM_CbxIp_W, SdkInterface.Attr_FROM_CbxIp_W_SetVal);
                }
			}
			
			// Non-legacy products get Fluro Sync and Dynamic Mode. Legacy products get Fluro Sync
			// only.
			AddGroupDescription("Mode:");
			AddItem("Trigger Mode", SdkInterface.Attr_FROM_TriggerMode_W, SdkInterface.Attr_FROM_TriggerMode_W_SetVal);			
			if (!isLegacyType)
			{
				AddItem("Fluro Sync", SdkInterface.Attr_FROM_FluroSyncSwitch_W, SdkInterface.Attr_FROM_FluroSyncSwitch_W_SetVal);
                // Dynamic Mode is editable only for these two products. For the rest, write ID 0
                // hides the editor.
                if ((int)Enm_ProdType.AD150GAIA == Instance.Prop_Cfg_ProductNo || (int)Enm_ProdType.AD150_AEC == Instance.Prop_Cfg_ProductNo)
                {
					AddItem("Dynamic Mode", SdkInterface.Attr_FROM_DynamicMode, SdkInterface.Attr_FROM_DynamicMode_W);
				}
				else
				{
					AddItem("Dynamic Mode", SdkInterface.Attr_FROM_DynamicMode, 0);
				}
			}
			else
			{
				AddItem("Fluro Sync", SdkInterface.Attr_FROM_FluroSyncSwitch_W, SdkInterface.Attr_FROM_FluroSyncSwitch_W_SetVal);
			}
			AddItem("Binning Mode", SdkInterface.Attr_FROM_BinningMode_W, SdkInterface.Attr_FROM_BinningMode_W_SetVal);
			AddItem("Zoom Mode", SdkInterface.Attr_FROM_ZoomMode_W, SdkInterface.Attr_FROM_ZoomMode_W_SetVal);

			// Row timing, integrate time and level signal appear only for non-legacy products.
			AddGroupDescription("Parameter setting:");
			AddItem("Prep CapMode", SdkInterface.Attr_FROM_PrepCapMode_W, SdkInterface.Attr_FROM_PrepCapMode_W_SetVal);
			AddItem("Self CapEnable", SdkInterface.Attr_FROM_SelfCapEnable_W, SdkInterface.Attr_FROM_SelfCapEnable_W_SetVal);
			if (!isLegacyType)
			{
				AddItem("Row Pre Delay Time", SdkInterface.Attr_FROM_RowPreDelayTime_W, SdkInterface.Attr_FROM_RowPreDelayTime_W_SetVal);
				AddItem("Row Post Delay Time", SdkInterface.Attr_FROM_RowPostDelayTime_W, SdkInterface.Attr_FROM_RowPostDelayTime_W_SetVal);
				AddItem("Integrate Time", SdkInterface.Attr_FROM_IntegrateTime_W, SdkInterface.Attr_FROM_IntegrateTime_W_SetVal);
				AddItem("Level Signal", SdkInterface.Attr_FROM_LevelSignal_W, SdkInterface.Attr_FROM_LevelSignal_W_SetVal);
			}
			AddItem("Self Clear", SdkInterface.Attr_FROM_SelfClear_W, SdkInterface.Attr_FROM_SelfClear_W_SetVal);
			AddItem("Self Clear Span Time", SdkInterface.Attr_FROM_SelfClear_SpanTime_W, SdkInterface.Attr_FROM_SelfClear_SpanTime_W_SetVal);
			AddItem("Sequence Interval Time", SdkInterface.Attr_FROM_SequenceIntervalTime_W, SdkInterface.Attr_FROM_SequenceIntervalTime_W_SetVal);
			AddItem("Tube Ready Time", SdkInterface.Attr_FROM_TubeReadyTime_W, SdkInterface.Attr_FROM_TubeReadyTime_W_SetVal);
			AddItem("Set Delay Time", SdkInterface.Attr_FROM_SetDelayTime_W, SdkInterface.Attr_FROM_SetDelayTime_W_SetVal);
			// Acquire Delay Time appears here for legacy products and further down, among the
			// non-legacy rows, for the others, so its position in the panel depends on the
			// product.
			if (isLegacyType)
				AddItem("Acquire Delay Time", SdkInterface.Attr_FROM_AcquireDelayTime_W, SdkInterface.Attr_FROM_AcquireDelayTime_W_SetVal);
			AddItem("Exp Window Time", SdkInterface.Attr_FROM_ExpWindowTime_W, SdkInterface.Attr_FROM_ExpWindowTime_W_SetVal);
			if (!isLegacyType)
			{
				AddItem("Sync Exp Time", SdkInterface.Attr_FROM_SyncExpTime, 0);
				AddItem("Exp Time Valid Percent", SdkInterface.Attr_FROM_ExpTimeValidPercent, SdkInterface.Attr_FROM_ExpTimeValidPercent_W_SetVal);
				AddItem("VT", SdkInterface.Attr_FROM_VT_W, SdkInterface.Attr_FROM_VT_W_SetVal);
			}
			else
			{
				AddItem("Exp Time Valid Percent", SdkInterface.Attr_FROM_ExpTimeValidPercent, SdkInterface.Attr_FROM_ExpTimeValidPercent_W_SetVal);
			}
            // The products listed show the COF PGA attribute; every other product shows the plain
            // PGA attribute.
            if ((int)Enm_ProdType.PLX500 == Instance.Prop_Cfg_ProductNo
                || (int)Enm_ProdType.AD41 == Instance.Prop_Cfg_ProductNo
                || (int)Enm_ProdType.PLX1604 == Instance.Prop_Cfg_ProductNo
                || (int)Enm_ProdType.PLX1616 == Instance.Prop_Cfg_ProductNo
                || (int)Enm_ProdType.AD60 == Instance.Prop_Cfg_ProductNo
                || (int)Enm_ProdType.AD60_AEC == Instance.Prop_Cfg_ProductNo
                || (int)Enm_ProdType.AD100 == Instance.Prop_Cfg_ProductNo
                || (int)Enm_ProdType.PLX500GAIA == Instance.Prop_Cfg_ProductNo
                || (int)Enm_ProdType.AD86GAIA == Instance.Prop_Cfg_ProductNo
                || (int)Enm_ProdType.AD100_HD == Instance.Prop_Cfg_ProductNo
                || (int)Enm_ProdType.PLX500_AEC == Instance.Prop_Cfg_ProductNo
                || (int)Enm_ProdType.PLX500_5000 == Instance.Prop_Cfg_ProductNo
                || (int)Enm_ProdType.AD81_AFS == Instance.Prop_Cfg_ProductNo
                || (int)Enm_ProdType.AD82_AFS == Instance.Prop_Cfg_ProductNo
                || (int)Enm_ProdType.AD86_AFS == Instance.Prop_Cfg_ProductNo
                )
            {
                AddItem("COF PGA", SdkInterface.Attr_FROM_COFPGA_W, SdkInterface.Attr_FROM_COFPGA_W_SetVal);
			}			
			else
			{
				AddItem("PGA", SdkInterface.Attr_FROM_PGA_W, SdkInterface.Attr_FROM_PGA_W_SetVal);
			}
			// Non-legacy products get the long list of mode, HVG and image-channel rows. Among
			// legacy products, only PLX500_AEC and PLX500_5000 get the four HVG X-ray rows.
			AddItem("Offset Type", SdkInterface.Attr_FROM_OffsetType_W, SdkInterface.Attr_FROM_OffsetType_W_SetVal);
			AddItem("Exp Mode", SdkInterface.Attr_FROM_ExpMode_W, SdkInterface.Attr_FROM_ExpMode_W_SetVal);
			if (!isLegacyType)
			{
				AddItem("Pre Mode", SdkInterface.Attr_FROM_PreMode_W, SdkInterface.Attr_FROM_PreMode_W_SetVal);
				AddItem("PowSeriesCorrect Enable", SdkInterface.Attr_FROM_PowSeriesCorrectEnable_W, SdkInterface.Attr_FROM_PowSeriesCorrectEnable_W_SetVal);
				AddItem("Acquire Delay Time", SdkInterface.Attr_FROM_AcquireDelayTime_W, SdkInterface.Attr_FROM_AcquireDelayTime_W_SetVal);
				AddItem("Clear Times", SdkInterface.Attr_FROM_Clear_Times, SdkInterface.Attr_FROM_Clear_Times_W_SetVal);
				AddItem("AEC Pre Main TimeGap", SdkInterface.Attr_FROM_AEC_PreMain_TimeGap, SdkInterface.Attr_FROM_AEC_PreMain_TimeGap_W_SetVal);
				AddItem("Dyna Offset Gap Time", SdkInterface.Attr_FROM_DynOffset_GapTime, SdkInterface.Attr_FROM_DynOffset_GapTime_W_SetVal);
				AddItem("Dyna Offset Mode", SdkInterface.Attr_FROM_DynOffsetMode, SdkInterface.Attr_FROM_DynOffsetMode_W_SetVal);
				AddItem("Image Pkt Gap Time", SdkInterface.Attr_FROM_ImagePktGapTime, SdkInterface.Attr_FROM_ImagePktGapTime_W_SetVal);
				AddItem("Out Mode Cap Trigger", SdkInterface.Attr_FROM_OutModeCapTriggerSwitch, SdkInterface.Attr_FROM_OutModeCapTriggerSwitch_W_SetVal);
				AddItem("Hvg Prep On", SdkInterface.Attr_FROM_HvgPrepOn_W, SdkInterface.Attr_FROM_HvgPrepOn_W_SetVal);
				AddItem("Hvg XRay Enable", SdkInterface.Attr_FROM_HvgXrayEnable_W, SdkInterface.Attr_FROM_HvgXrayEnable_W_SetVal);
				AddItem("Hvg XRay On", SdkInterface.Attr_FROM_HvgXrayOn_W, SdkInterface.Attr_FROM_HvgXrayOn_W_SetVal);
				AddItem("Hvg XRay SyncOut", SdkInterface.Attr_FROM_HvgXraySyncOut_W, SdkInterface.Attr_FROM_HvgXraySyncOut_W_SetVal);
				AddItem("Hvg XRay SyncIn", SdkInterface.Attr_FROM_HvgXraySyncIn_W, SdkInterface.Attr_FROM_HvgXraySyncIn_W_SetVal);
				AddItem("Image Channel", SdkInterface.Attr_FROM_ImageIndexChannelMode_W, SdkInterface.Attr_FROM_ImageIndexChannelMode_W_SetVal);
				AddItem("Image Channel Protocol", SdkInterface.Attr_FROM_ImageIndexChannelProtocol_W, SdkInterface.Attr_FROM_ImageIndexChannelProtocol_W_SetVal);
			}
			else
			{
                if ((Enm_ProdType.PLX500_AEC == (Enm_ProdType)Instance.Prop_Cfg_ProductNo)
                    || (Enm_ProdType.PLX500_5000 == (Enm_ProdType)Instance.Prop_Cfg_ProductNo)
                    )
                {
					AddItem("Hvg XRay Enable", SdkInterface.Attr_FROM_HvgXrayEnable_W, SdkInterface.Attr_FROM_HvgXrayEnable_W_SetVal);
					AddItem("Hvg XRay On", SdkInterface.Attr_FROM_HvgXrayOn_W, SdkInterface.Attr_FROM_HvgXrayOn_W_SetVal);
					AddItem("Hvg XRay SyncOut", SdkInterface.Attr_FROM_HvgXraySyncOut_W, SdkInterface.Attr_FROM_HvgXraySyncOut_W_SetVal);
					AddItem("Hvg XRay SyncIn", SdkInterface.Attr_FROM_HvgXraySyncIn_W, SdkInterface.Attr_FROM_HvgXraySyncIn_W_SetVal);
				}
			}
			// Product-specific extras such as sleep, power, Fsync, temperature and ROI rows. A
			// product not named in any case adds nothing here.
			switch ((Enm_ProdType)Instance.Prop_Cfg_ProductNo)
			{
				case Enm_ProdType.AD151:
					AddItem("Inner SubFlow", SdkInterface.Attr_FROM_InnerSubFlowSwitch_W, SdkInterface.Attr_FROM_InnerSubFlowSwitch_W_SetVal);
					AddItem("Auto Sleep Idle Time", SdkInterface.Attr_FROM_AutoSleepIdleTime_W, SdkInterface.Attr_FROM_AutoSleepIdleTime_W_SetVal);
					AddFsyncAttributes();
					AddPowerWarnThresholdAttributes();
					AddItem("ROIColStartPos", SdkInterface.Attr_FROM_ROIColStartPos_W, SdkInterface.Attr_FROM_ROIColStartPos_W_SetVal);
					AddItem("ROIRowStartPos", SdkInterface.Attr_FROM_ROIRowStartPos_W, SdkInterface.Attr_FROM_ROIRowStartPos_W_SetVal);
					AddItem("ROIColEndPos", SdkInterface.Attr_FROM_ROIColEndPos_W, SdkInterface.Attr_FROM_ROIColEndPos_W_SetVal);
					AddItem("ROIRowEndPos", SdkInterface.Attr_FROM_ROIRowEndPos_W, SdkInterface.Attr_FROM_ROIRowEndPos_W_SetVal);
					AddItem("HighPrecisionSyncExpTime", SdkInterface.Attr_FROM_HighPrecisionSyncExpTime, 0);
					AddItem("HighPrecisionSequenceIntervalTime", SdkInterface.Attr_FROM_HighPrecisionSequenceIntervalTime, SdkInterface.Attr_FROM_HighPrecisionSequenceIntervalTime_W_SetVal);
					AddItem("HWPreOffsetBase", SdkInterface.Attr_FROM_HWPreOffsetBase, SdkInterface.Attr_FROM_HWPreOffsetBase_W_SetVal);
					AddItem("NetworkBand", SdkInterface.Attr_FROM_NetworkBand, SdkInterface.Attr_FROM_NetworkBand_W_SetVal);
					AddItem("Number of Frames Discarded", SdkInterface.Attr_FROM_NUMAfterExp, SdkInterface.Attr_FROM_NUMAfterExp_W_SetVal);
					AddItem("XCombWiseType", SdkInterface.Attr_FROM_XCombWiseType, SdkInterface.Attr_FROM_XCombWiseType_W_SetVal);
					AddItem("YCombWiseType", SdkInterface.Attr_FROM_YCombWiseType, SdkInterface.Attr_FROM_YCombWiseType_W_SetVal);
					AddItem("DataPacketSize", SdkInterface.Attr_FROM_DataPacketSize, SdkInterface.Attr_FROM_DataPacketSize_W_SetVal);
					break;
                case Enm_ProdType.AD60:
                case Enm_ProdType.AD100:
                case Enm_ProdType.PLX500GAIA:
                case Enm_ProdType.AD100_HD:
                case Enm_ProdType.PLX500_AEC:
                case Enm_ProdType.PLX500_5000:
                case Enm_ProdType.AD81_AFS:
                case Enm_ProdType.AD82_AFS:
                case Enm_ProdType.AD86_AFS:
                    AddItem("Inner SubFlow", SdkInterface.Attr_FROM_InnerSubFlowSwitch_W, SdkInterface.Attr_FROM_InnerSubFlowSwitch_W_SetVal);
					AddItem("Auto Wakeup Time", SdkInterface.Attr_FROM_AutoWakeUpTime_R_GetVal, SdkInterface.Attr_FROM_AutoWakeUpTime_W_SetVal);
					AddItem("Auto Sleep Idle Time", SdkInterface.Attr_FROM_AutoSleepIdleTime_W, SdkInterface.Attr_FROM_AutoSleepIdleTime_W_SetVal);
					AddItem("Auto Power Off Time", SdkInterface.Attr_FROM_AutoPowerOffTime, SdkInterface.Attr_FROM_AutoPowerOffTime_W_SetVal);
					AddFsyncAttributes();
					AddPowerWarnThresholdAttributes();
					AddItem("Warning Temperature", SdkInterface.Attr_FROM_WarningTemperatureLevel, SdkInterface.Attr_FROM_WarningTemperatureLevel_W_SetVal);
					AddItem("PowerOff Temperature", SdkInterface.Attr_FROM_PowerOffTemperatureLevel, SdkInterface.Attr_FROM_PowerOffTemperatureLevel_W_SetVal);
					AddItem("Freesync Center Threshold", SdkInterface.Attr_FROM_FreesyncInnerRatio, SdkInterface.Attr_FROM_FreesyncInnerRatio_W_SetVal);
					AddItem("Freesync Edge Threshold", SdkInterface.Attr_FROM_FreesyncOuterRatio, SdkInterface.Attr_FROM_FreesyncOuterRatio_W_SetVal);
					break;
				case Enm_ProdType.PLX500:
                case Enm_ProdType.PLX1604:
                case Enm_ProdType.PLX1616:
					AddItem("Anti Interference Level", SdkInterface.Attr_FROM_AnitInterferLevel, SdkInterface.Attr_FROM_AnitInterferLevel_W_SetVal);
					AddItem("Inner SubFlow", SdkInterface.Attr_FROM_InnerSubFlowSwitch_W, SdkInterface.Attr_FROM_InnerSubFlowSwitch_W_SetVal);
					AddItem("Auto Wakeup Time", SdkInterface.Attr_FROM_AutoWakeUpTime_R_GetVal, SdkInterface.Attr_FROM_AutoWakeUpTime_W_SetVal);
					AddItem("Auto Sleep Idle Time", SdkInterface.Attr_FROM_AutoSleepIdleTime_W, SdkInterface.Attr_FROM_AutoSleepIdleTime_W_SetVal);
					AddItem("Auto Power Off Time", SdkInterface.Attr_FROM_AutoPowerOffTime, SdkInterface.Attr_FROM_AutoPowerOffTime_W_SetVal);
					AddFsyncAttributes();
					AddPowerWarnThresholdAttributes();
					AddItem("Warning Temperature", SdkInterface.Attr_FROM_WarningTemperatureLevel, SdkInterface.Attr_FROM_WarningTemperatureLevel_W_SetVal);
					AddItem("PowerOff Temperature", SdkInterface.Attr_FROM_PowerOffTemperatureLevel, SdkInterface.Attr_FROM_PowerOffTemperatureLevel_W_SetVal);
					AddItem("Freesync Center Threshold", SdkInterface.Attr_FROM_FreesyncInnerRatio, SdkInterface.Attr_FROM_FreesyncInnerRatio_W_SetVal);
					AddItem("Freesync Edge Threshold", SdkInterface.Attr_FROM_FreesyncOuterRatio, SdkInterface.Attr_FROM_FreesyncOuterRatio_W_SetVal);
					break;
				case Enm_ProdType.PLX115:
					AddItem("Auto Sleep Idle Time", SdkInterface.Attr_FROM_AutoSleepIdleTime_W, SdkInterface.Attr_FROM_AutoSleepIdleTime_W_SetVal);
					break;
				case Enm_ProdType.AD30:
				case Enm_ProdType.AD40:
				case Enm_ProdType.PLX202:
				case Enm_ProdType.PLX30:
				case Enm_ProdType.PLX41:
				case Enm_ProdType.AD81:
				case Enm_ProdType.MA17N_AFS:
				case Enm_ProdType.AD131N_AFS:
					AddFsyncAttributes();
					break;
				case Enm_ProdType.AD121_AFS:
				case Enm_ProdType.AD135_AFS:
					AddItem("Auto Sleep Idle Time", SdkInterface.Attr_FROM_AutoSleepIdleTime_W, SdkInterface.Attr_FROM_AutoSleepIdleTime_W_SetVal);
					AddFsyncAttributes();
					AddPowerWarnThresholdAttributes();
					break;
				case Enm_ProdType.AD60_AEC:
					AddItem("AED Method", SdkInterface.Attr_FROM_AEDMethod, SdkInterface.Attr_FROM_AEDMethod_W_SetVal);
					AddItem("Anti Interference Level", SdkInterface.Attr_FROM_AnitInterferLevel, SdkInterface.Attr_FROM_AnitInterferLevel_W_SetVal);
					AddItem("Inner SubFlow", SdkInterface.Attr_FROM_InnerSubFlowSwitch_W, SdkInterface.Attr_FROM_InnerSubFlowSwitch_W_SetVal);
					AddItem("Auto Sleep Idle Time", SdkInterface.Attr_FROM_AutoSleepIdleTime_W, SdkInterface.Attr_FROM_AutoSleepIdleTime_W_SetVal);
					AddItem("Auto Power Off Time", SdkInterface.Attr_FROM_AutoPowerOffTime, SdkInterface.Attr_FROM_AutoPowerOffTime_W_SetVal);
					AddFsyncAttributes();
					AddPowerWarnThresholdAttributes();
					break;
				case Enm_ProdType.AD41:
				case Enm_ProdType.AD100GAIA:
				case Enm_ProdType.AD82:
					AddItem("Inner SubFlow", SdkInterface.Attr_FROM_InnerSubFlowSwitch_W, SdkInterface.Attr_FROM_InnerSubFlowSwitch_W_SetVal);
					AddItem("Auto Sleep Idle Time", SdkInterface.Attr_FROM_AutoSleepIdleTime_W, SdkInterface.Attr_FROM_AutoSleepIdleTime_W_SetVal);
					AddFsyncAttributes();
					AddPowerWarnThresholdAttributes();
					break;
				case Enm_ProdType.AD150:
				case Enm_ProdType.AD150_43:
					AddItem("AED Method", SdkInterface.Attr_FROM_AEDMethod, SdkInterface.Attr_FROM_AEDMethod_W_SetVal);
					AddItem("Inner SubFlow", SdkInterface.Attr_FROM_InnerSubFlowSwitch_W, SdkInterface.Attr_FROM_InnerSubFlowSwitch_W_SetVal);
					AddItem("Auto Sleep Idle Time", SdkInterface.Attr_FROM_AutoSleepIdleTime_W, SdkInterface.Attr_FROM_AutoSleepIdleTime_W_SetVal);
					AddFsyncAttributes();
					break;
				case Enm_ProdType.AD43:
					AddItem("Inner SubFlow", SdkInterface.Attr_FROM_InnerSubFlowSwitch_W, SdkInterface.Attr_FROM_InnerSubFlowSwitch_W_SetVal);
					AddItem("Auto Sleep Idle Time", SdkInterface.Attr_FROM_AutoSleepIdleTime_W, SdkInterface.Attr_FROM_AutoSleepIdleTime_W_SetVal);
					AddFsyncAttributes();
					break;
				case Enm_ProdType.AD81GAIA:
					AddItem("Inner SubFlow", SdkInterface.Attr_FROM_InnerSubFlowSwitch_W, SdkInterface.Attr_FROM_InnerSubFlowSwitch_W_SetVal);
					AddItem("Auto Sleep Idle Time", SdkInterface.Attr_FROM_AutoSleepIdleTime_W, SdkInterface.Attr_FROM_AutoSleepIdleTime_W_SetVal);
					AddFsyncAttributes();
					AddPowerWarnThresholdAttributes();
					break;
				case Enm_ProdType.AD86GAIA:
				case Enm_ProdType.AD160_AFS:
				case Enm_ProdType.AD161_AFS:
					AddItem("Inner SubFlow", SdkInterface.Attr_FROM_InnerSubFlowSwitch_W, SdkInterface.Attr_FROM_InnerSubFlowSwitch_W_SetVal);
					AddItem("Auto Sleep Idle Time", SdkInterface.Attr_FROM_AutoSleepIdleTime_W, SdkInterface.Attr_FROM_AutoSleepIdleTime_W_SetVal);
					AddItem("Auto Power Off Time", SdkInterface.Attr_FROM_AutoPowerOffTime, SdkInterface.Attr_FROM_AutoPowerOffTime_W_SetVal);
					AddFsyncAttributes();
					AddPowerWarnThresholdAttributes();
					break;
				case Enm_ProdType.AD150GAIA:
				case Enm_ProdType.AD150_AEC:
					AddItem("Inner SubFlow", SdkInterface.Attr_FROM_InnerSubFlowSwitch_W, SdkInterface.Attr_FROM_InnerSubFlowSwitch_W_SetVal);
					AddItem("Auto Sleep Idle Time", SdkInterface.Attr_FROM_AutoSleepIdleTime_W, SdkInterface.Attr_FROM_AutoSleepIdleTime_W_SetVal);
					AddFsyncAttributes();
					AddPowerWarnThresholdAttributes();					
					AddItem("ROIColStartPos", SdkInterface.Attr_FROM_ROIColStartPos_W, SdkInterface.Attr_FROM_ROIColStartPos_W_SetVal);
					AddItem("ROIRowStartPos", SdkInterface.Attr_FROM_ROIRowStartPos_W, SdkInterface.Attr_FROM_ROIRowStartPos_W_SetVal);
					AddItem("ROIColEndPos", SdkInterface.Attr_FROM_ROIColEndPos_W, SdkInterface.Attr_FROM_ROIColEndPos_W_SetVal);
					AddItem("ROIRowEndPos", SdkInterface.Attr_FROM_ROIRowEndPos_W, SdkInterface.Attr_FROM_ROIRowEndPos_W_SetVal);
					AddItem("HighPrecisionSyncExpTime", SdkInterface.Attr_FROM_HighPrecisionSyncExpTime, 0);
					AddItem("HighPrecisionSequenceIntervalTime", SdkInterface.Attr_FROM_HighPrecisionSequenceIntervalTime, SdkInterface.Attr_FROM_HighPrecisionSequenceIntervalTime_W_SetVal);
					AddItem("HWPreOffsetBase", SdkInterface.Attr_FROM_HWPreOffsetBase, SdkInterface.Attr_FROM_HWPreOffsetBase_W_SetVal);
					AddItem("NetworkBand", SdkInterface.Attr_FROM_NetworkBand, SdkInterface.Attr_FROM_NetworkBand_W_SetVal);
					AddItem("Number of Frames Discarded", SdkInterface.Attr_FROM_NUMAfterExp, SdkInterface.Attr_FROM_NUMAfterExp_W_SetVal);
					AddItem("XCombWiseType", SdkInterface.Attr_FROM_XCombWiseType, SdkInterface.Attr_FROM_XCombWiseType_W_SetVal);
					AddItem("YCombWiseType", SdkInterface.Attr_FROM_YCombWiseType, SdkInterface.Attr_FROM_YCombWiseType_W_SetVal);
					break;
				case Enm_ProdType.PLX152:
					AddItem("AED Method", SdkInterface.Attr_FROM_AEDMethod, SdkInterface.Attr_FROM_AEDMethod_W_SetVal);
					AddItem("Anti Interference Level", SdkInterface.Attr_FROM_AnitInterferLevel, SdkInterface.Attr_FROM_AnitInterferLevel_W_SetVal);
					AddItem("Inner SubFlow", SdkInterface.Attr_FROM_InnerSubFlowSwitch_W, SdkInterface.Attr_FROM_InnerSubFlowSwitch_W_SetVal);
					AddItem("Auto Sleep Idle Time", SdkInterface.Attr_FROM_AutoSleepIdleTime_W, SdkInterface.Attr_FROM_AutoSleepIdleTime_W_SetVal);
					AddFsyncAttributes();					
					AddPowerWarnThresholdAttributes();					
					AddItem("ROIColStartPos", SdkInterface.Attr_FROM_ROIColStartPos_W, SdkInterface.Attr_FROM_ROIColStartPos_W_SetVal);
					AddItem("ROIRowStartPos", SdkInterface.Attr_FROM_ROIRowStartPos_W, SdkInterface.Attr_FROM_ROIRowStartPos_W_SetVal);
					AddItem("ROIColEndPos", SdkInterface.Attr_FROM_ROIColEndPos_W, SdkInterface.Attr_FROM_ROIColEndPos_W_SetVal);
					AddItem("ROIRowEndPos", SdkInterface.Attr_FROM_ROIRowEndPos_W, SdkInterface.Attr_FROM_ROIRowEndPos_W_SetVal);
					break;
			}
			// FactoryMapMethod and the test and debug rows below are added for every product that
			// reaches this point.
			AddItem("FactoryMapMethod", SdkInterface.Attr_FROM_FactoryMapMethod, SdkInterface.Attr_FROM_FactoryMapMethod_W_SetVal);
			// The iAEC group is added only for these four products. The "Debug Parameters:"
			// heading is added inside the same block, so other products get the debug rows without
			// that heading.
			if ((Enm_ProdType)Instance.Prop_Cfg_ProductNo == Enm_ProdType.PLX152
				|| (Enm_ProdType)Instance.Prop_Cfg_ProductNo == Enm_ProdType.PLX500_AEC
				|| (Enm_ProdType)Instance.Prop_Cfg_ProductNo == Enm_ProdType.PLX500_5000
				|| (Enm_ProdType)Instance.Prop_Cfg_ProductNo == Enm_ProdType.AD150_AEC)
            {
				AddGroupDescription("iAEC Settings:");
				AddItem("Total Region Count", SdkInterface.Attr_FROM_iAEC_Total_Region_Count, SdkInterface.Attr_FROM_iAEC_Total_Region_Count_W);
				AddItem("Read Fill Count", SdkInterface.Attr_FROM_iAEC_Read_Fill_Count, SdkInterface.Attr_FROM_iAEC_Read_Fill_Count_W);//Line fill number on framing
				AddItem("Read Location", SdkInterface.Attr_FROM_iAEC_Read_Location, SdkInterface.Attr_FROM_iAEC_Read_Location_W);//Line fill location on framing
				AddItem("Read Space-Number", SdkInterface.Attr_FROM_iAEC_Read_Space_Num, SdkInterface.Attr_FROM_iAEC_Read_Space_Num_W);//the number of channels padded in the middle of the line on framing
				AddItem("Gate Fill Count", SdkInterface.Attr_FROM_iAEC_Gate_Fill_Count, SdkInterface.Attr_FROM_iAEC_Gate_Fill_Count_W);//Line fill on gating
				AddItem("Gate Location", SdkInterface.Attr_FROM_iAEC_Gate_Location, SdkInterface.Attr_FROM_iAEC_Gate_Location_W);//Line on Gating
				AddItem("Gate Space-Number", SdkInterface.Attr_FROM_iAEC_Gate_Space_Num, SdkInterface.Attr_FROM_iAEC_Gate_Space_Num_W);//The number of channels between the lines on the gating
				AddItem("Line In Gate", SdkInterface.Attr_FROM_iAEC_Line_In_Gate, SdkInterface.Attr_FROM_iAEC_Line_In_Gate_W);//Line final state
				AddItem("iAEC Connect Type", SdkInterface.Attr_FROM_iAEC_Connect_Type, SdkInterface.Attr_FROM_iAEC_Connect_Type_W);//iAEC connection type: config to different mode in according to the type
                AddItem("HVG Delay Time", SdkInterface.Attr_FROM_HVG_Delay_Time, SdkInterface.Attr_FROM_HVG_Delay_Time_W);
                AddGroupDescription("Debug Parameters:");
            }
            // Sixteen rows with consecutive IDs. For example, i = 3 gives the label "Test Param4",
            // read ID Attr_FROM_UserPara0 + 3 and write ID Attr_FROM_UserPara0_SetVal + 3.
            for (int i = 0; i < 16; i++)
            {
                string strLabel = "Test Param" + (i + 1).ToString();
                AddItem(strLabel, SdkInterface.Attr_FROM_UserPara0 + i, SdkInterface.Attr_FROM_UserPara0_SetVal + i);
            }
            // Thirty-two more rows on the _rsrv ID ranges, labelled "Debug Param1" to "Debug
            // Param32".
            for (int j = 0; j < 32; j++)
            {
                string strLabel = "Debug Param" + (j + 1).ToString();
                AddItem(strLabel, SdkInterface.Attr_FROM_UserPara0_rsrv + j, SdkInterface.Attr_FROM_UserPara0_SetVal_rsrv + j);
            }
			// One AddRef for the whole list. OnClose releases exactly this list, so rows must not
			// be added after this point without also being registered.
			_det.AttrChangingMonitor.AddRef(_monitorAttrs.ToArray());
			_bIsLoaded = true;
			bCanExit = true;
		}
		/// <summary>
		/// The seven Fsync rows that several product cases share. They always appear together and
		/// in this order.
		/// </summary>
		void AddFsyncAttributes()
		{
			AddItem("Fsync Paral Clear Times", SdkInterface.Attr_FROM_FsyncParalClearTimes, SdkInterface.Attr_FROM_FsyncParalClearTimes_SetVal);
			AddItem("Fsync Fast Scan CPV Cycle", SdkInterface.Attr_FROM_FsyncFastScanCpvCycle, SdkInterface.Attr_FROM_FsyncFastScanCpvCycle_SetVal);
			AddItem("Fsync Trigger Check Timeout", SdkInterface.Attr_FROM_FsyncTriggerCheckTimeout, SdkInterface.Attr_FROM_FsyncTriggerCheckTimeout_SetVal);
			AddItem("Fsync Segment Threshold", SdkInterface.Attr_FROM_FsyncSegmentThreshold, SdkInterface.Attr_FROM_FsyncSegmentThreshold_SetVal);
			AddItem("Fsync Line Threshold", SdkInterface.Attr_FROM_FsyncLineThreshold, SdkInterface.Attr_FROM_FsyncLineThreshold_SetVal);
			AddItem("Fsync False Trigger Unresponse Stage Time", SdkInterface.Attr_FROM_FsyncFalseTrigUnresponseStageTime, SdkInterface.Attr_FROM_FsyncFalseTrigUnresponseStageTime_SetVal);
			AddItem("Fsync Paral Clear Line", SdkInterface.Attr_FROM_FsyncParalClearLine, SdkInterface.Attr_FROM_FsyncParalClearLine_SetVal);
		}
		/// <summary>
		/// The two power-warning threshold rows that several product cases share.
		/// </summary>
		void AddPowerWarnThresholdAttributes()
		{
			AddItem("Low Power Warn Threshold", SdkInterface.Attr_FROM_LowPowerWarnThreshold, SdkInterface.Attr_FROM_LowPowerWarnThreshold_SetVal);
			AddItem("Shut Down Warn Threshold", SdkInterface.Attr_FROM_ShutDownWarnThreshold, SdkInterface.Attr_FROM_ShutDownWarnThreshold_SetVal);
		}

		/// <summary>
		/// Loads the edit column of each row from an INI file: FactoryConfig.ini in the work
		/// directory (or the app path when there is no detector), or a file chosen in a dialog when
		/// the checkbox is ticked. The device is not written; the values only fill the editors for
		/// a later Write ROM.
		/// </summary>
		void Button_Click_LoadParas(object sender, RoutedEventArgs e)
		{
			string strPath = Utility.GetCurrentPath() + "\\FactoryConfig.ini";
			if(Instance != null)
				strPath = Instance.Prop_Attr_WorkDir + "FactoryConfig.ini";

			// evaluate the target file Path according the CheckBox state
			if (xSelectFileCheckbox.IsChecked == true) 
			{
				OpenFileDialog saveFileDialog = new OpenFileDialog();
				saveFileDialog.DefaultExt = ".ini";
				saveFileDialog.Filter = "ini file(*.ini)|*.ini";
				if (saveFileDialog.ShowDialog() == false)
					return;
				else
				strPath = saveFileDialog.FileName;
			}
			// A missing file stops the whole load with a message, and no row is touched.
			if(!Utility.IsFileExisted(strPath))
			{
				MessageBox.Show(string.Format("File not existed:{0}", strPath));
				return;
			}

			foreach(UIElement child in this._attrsPanel.Children)
			{
				CtrAttrEditor ctrl;
				if(null == (ctrl = child as CtrAttrEditor))
					continue;
				// The serial number is never loaded from a file, so each unit keeps its own.
				if(ctrl.WriteAttrID == SdkInterface.Attr_FROM_SerialNo_W_SetVal)// don't load the serial number
					continue;
				StringBuilder strVal = new StringBuilder(128);
				string strKey;
				// The new section is looked up only if the read ID has an SDK field name. The read
				// column's current text is passed as the default. A count of 0 falls back to the
				// old section, keyed by the label.
				int cnt = DictFactoryAttr.TryGetValue(ctrl.ReadAttrID, out strKey) ? IniParser.GetPrivateProfileString(INIAPPName_New, strKey, ctrl._txtRead.Text.ToString(), strVal, 128, strPath) : 0;
				if (cnt == 0) cnt = IniParser.GetPrivateProfileString(INIAPPName, ctrl._dispName.Text.ToString(), ctrl._txtRead.Text.ToString(), strVal, 128, strPath);
				// When neither section gives a value, the SDK's attribute info supplies one.
				// Non-enum INT and FLOAT attributes take fMinValue as text; enums and other types
				// get an empty string, which normally matches no combo label and so leaves the
				// combo as it was.
				if(cnt == 0)
				{
					AttrInfo info = new AttrInfo();
					int nRet = SdkInterface.GetAttrInfo(_det.ID, ctrl.WriteAttrID, ref info);
					// If the info cannot be read, the row is left unchanged.
					if(nRet != SdkInterface.GEV_STATUS_SUCCESS)
						continue;
					strVal.Clear();
					switch(info.nDataType)
					{
						case TELMENIA_VAR_TYPE.INT:
							if(info.bIsEnum == 0)
								strVal.Append(info.fMinValue.ToString());
							else
								strVal.Append("");
							break;
						case TELMENIA_VAR_TYPE.FLOAT:
							strVal.Append(info.fMinValue.ToString());
							break;
						default:
							strVal.Append("");
							break;
					}
				}
				// Combo rows are matched by exact label text. A value that matches no item leaves
				// the current selection.
				if(ctrl._comboEdit.Visibility == Visibility.Visible)
				{
					foreach(EnumDisplayItem item in ctrl._comboEdit.Items)
					{
						if(item.Label == strVal.ToString())
						{
							ctrl._comboEdit.SelectedItem = item;
							break;
						}
					}
				}
				else
				{
					// Taking into account that the current MAC value may not be properly
					// configured product match, so it does not extract the MAC address 
					if ((ctrl.WriteAttrID == SdkInterface.Attr_FROM_SrcMAC_W_SetVal) && (bDisplayAcquireMAC))
						continue;
					// Text rows take the string as it is. CtrAttrEditor validates it later, in
					// Accept, during Write ROM.
					ctrl._txtEdit.Text = strVal.ToString();
				}
			}
		}
		/// <summary>
		/// Writes the read column, that is the values last read from the device, not the edited
		/// values. Rows go to the new or old section by the same rule Load uses, so a saved file
		/// loads back to the same rows.
		/// </summary>
		void Button_Click_SaveParas(object sender, RoutedEventArgs e)
		{
			SaveFileDialog saveFileDialog = new SaveFileDialog();
			if(Instance != null)
			{
				saveFileDialog.InitialDirectory = Instance.Prop_Attr_WorkDir;
			}
			saveFileDialog.DefaultExt = ".ini";
			saveFileDialog.Filter = "ini file(*.ini)|*.ini";
			saveFileDialog.FileName = "FactoryConfig.ini";
			if(saveFileDialog.ShowDialog() == true)
			{
			    foreach(UIElement child in this._attrsPanel.Children)
				{
					CtrAttrEditor ctrl;
					string strKey;
					if(null != (ctrl = child as CtrAttrEditor))
					{
						// Rows without an SDK field name go to the old section, keyed by label.
						if (DictFactoryAttr.TryGetValue(ctrl.ReadAttrID, out strKey))
							IniParser.WritePrivateProfileString(INIAPPName_New, strKey, ctrl._txtRead.Text.ToString(), saveFileDialog.FileName);
						else
							IniParser.WritePrivateProfileString(INIAPPName, ctrl._dispName.Text.ToString(), ctrl._txtRead.Text.ToString(), saveFileDialog.FileName);
					}
				}		    
			}
		}
		/// <summary>
		/// Builds a bin file from the edit column through FacBinParser, keyed by read ID. For each
		/// row it uses GetEditVar first, then the selected combo item's value, then the text box if
		/// it is visible with nonzero width. A row matching none of these is left out.
		/// </summary>
		void Button_Click_SaveBin(object sender, RoutedEventArgs e)
		{
			SaveFileDialog saveFileDialog = new SaveFileDialog();
			saveFileDialog.DefaultExt = ".bin";
			saveFileDialog.Filter = "config file(*.bin)|*.bin";
			saveFileDialog.FileName = "FactoryConfig.bin";
			if(Instance != null)
			{
				saveFileDialog.InitialDirectory = Instance.Prop_Attr_WorkDir;
			}
			if (saveFileDialog.ShowDialog() == true)
			{
			    FacBinParser parser = new FacBinParser(_det.ID);
			    foreach(UIElement child in this._attrsPanel.Children)
			    {
			        CtrAttrEditor ctrl;
			        if(null != (ctrl = child as CtrAttrEditor))
			        {
			        	TelmeNiaVariant var = new TelmeNiaVariant();
			        	if(ctrl.GetEditVar(ref var))
			        		parser.SetAttr(ctrl.ReadAttrID, var);
			        	else if(ctrl._comboEdit.Visibility == Visibility.Visible)
			        	{
			        		EnumDisplayItem item;
			        		if((item = ctrl._comboEdit.SelectedItem as EnumDisplayItem) != null)
			        			parser.SetAttr(ctrl.ReadAttrID, item.Val.ToString());
			        	}
			        	else if(ctrl._txtEdit.Visibility == Visibility.Visible && ctrl._txtEdit.Width > 0)
			        		parser.SetAttr(ctrl.ReadAttrID, ctrl._txtEdit.Text.ToString());
			        }
			    }
			    parser.SaveToBin(saveFileDialog.FileName);
			}
		}
		/// <summary>
		/// Opens the calibration-config dialog modally for the current detector. Its button is
		/// shown only for product number 152.
		/// </summary>
		void Button_Click_GenCalibCfgFile(object sender, RoutedEventArgs e)
		{
			var wnd = new GenCalibConfigDownloadFileWnd(Instance);
			wnd.ShowDialog();
		}

		/// <summary>
		/// Creates one row and sizes its columns from the IDs. The label column is 200 wide, or 0
		/// for an empty label, and the row grows from 32 to 40 high when the label text is wider
		/// than that. The read column is 180 wide only when nReadAttrID is nonzero, and the editor
		/// column is 190 wide only when nWriteAttrID is nonzero. For example, ("Product No", id, 0)
		/// gives a read-only row. Positive IDs are appended to _monitorAttrs, which InitAttribute
		/// later registers.
		/// </summary>
		private CtrAttrEditor AddItem(string strLabel, int nReadAttrID, int nWriteAttrID, bool bIsBooleanVal = false)
		{
			CtrAttrEditor item = new CtrAttrEditor(strLabel, nReadAttrID, nWriteAttrID, _det);
			item.Height = 32;
			AttrEditorStyle style;
			style.nLabelColWidth = (strLabel == null || strLabel.Length == 0) ? 0 : 200;
			if (CtrAttrEditor.MeasureTextWidth(strLabel, item.FontSize, item.FontFamily.ToString())  > style.nLabelColWidth)
			{
				item.Height = 40;
			}
			style.nReadColWidth = (nReadAttrID == 0) ? 0 : 180;
			style.nWriteColWidth = 0;
			style.nEditorColWidth = (nWriteAttrID == 0) ? 0 : 190;
            style.bCheckBoxForIntType = bIsBooleanVal;
			style.nBtnColWidth = 0;
			item.SetCtrlStyle(style);
			_attrsPanel.Children.Add(item);
			if (nReadAttrID > 0)
				_monitorAttrs.Add(nReadAttrID);
			if (nWriteAttrID > 0)
				_monitorAttrs.Add(nWriteAttrID);

			// The serial row is set to IsCapsLock here as well as in InitAttribute, so rows loaded
			// from the config file get it too.
			if(SdkInterface.Attr_FROM_SerialNo_W == nReadAttrID)
				item.IsCapsLock = true;
			return item;
		}
		/// <summary>
		/// Headings are plain TextBoxes, so every loop over the panel that casts to CtrAttrEditor
		/// passes over them.
		/// </summary>
		void AddGroupDescription(string strText)
		{
			TextBox txt = new TextBox();
			txt.Text = strText;
			txt.IsEnabled = false;
			_attrsPanel.Children.Add(txt);
		}
		/// <summary>
		/// Runs before Write ROM. It calls Accept on each row and stops at the first failure, then
		/// checks timing values and serial length against the detector's properties. It returns
		/// false after at most one timing message and one serial message, and the serial check runs
		/// only if the timing check passed.
		/// </summary>
		bool AcceptAll()
		{
			foreach (UIElement child in _attrsPanel.Children)
			{
				if (child is CtrAttrEditor)
				{
					CtrAttrEditor ctrl = child as CtrAttrEditor;
					if (!ctrl.Accept())
						return false;
				}
			}
			bool bFail = false;
			Enm_TriggerMode pre_nOPTrigMode = (Enm_TriggerMode)_det.Prop_Attr_FROM_TriggerMode_W;
            switch ((Enm_ProdType)_det.Prop_Attr_FROM_ProductNo)
			{
				case Enm_ProdType.AD150:
				case Enm_ProdType.AD150_43:
					// For AD150 and AD150_43 the check applies only in Out trigger mode, or in
					// Continous mode with PrepCapMode 1. In Out mode with InnerSubFlow 1,
					// SetDelayTime is checked; otherwise ExpWindowTime is. The value must be one
					// of the five Enm_SetExpWindowTime members listed.
					if (Enm_TriggerMode.Out == pre_nOPTrigMode || (Enm_TriggerMode.Continous == pre_nOPTrigMode && 1 == _det.Prop_Attr_FROM_PrepCapMode_W))
					{
						bool bIsInnerSubFlow = (Enm_TriggerMode.Out == pre_nOPTrigMode && 1 == _det.Prop_Attr_FROM_InnerSubFlow_W);
						int setExpWindowTime = (bIsInnerSubFlow == false ? _det.Prop_Attr_FROM_ExpWindowTime_W : _det.Prop_Attr_FROM_SetDelayTime_W);
						if (setExpWindowTime != (int)Enm_SetExpWindowTime.TIME700 && setExpWindowTime != (int)Enm_SetExpWindowTime.TIME1200
						 && setExpWindowTime != (int)Enm_SetExpWindowTime.TIME2200 && setExpWindowTime != (int)Enm_SetExpWindowTime.TIME3200 && setExpWindowTime != (int)Enm_SetExpWindowTime.TIME4200)
						{			
							if(bIsInnerSubFlow)
								MessageBox.Show("SetDelayTime must among {700,1200,2200,3200,4200} in this mode.");
							else
								MessageBox.Show("ExpWindowTime must among {700,1200,2200,3200,4200} in this mode.");
							bFail = true;
						}
					}
					break;
				case Enm_ProdType.AD160_AFS:
				case Enm_ProdType.AD161_AFS:
				case Enm_ProdType.AD82:
				case Enm_ProdType.PLX152:
					// These products always check SetDelayTime, against four allowed members. The
					// two GAIA products below allow only three.
					if (_det.Prop_Attr_FROM_SetDelayTime_W != (int)Enm_SetExpWindowTime.TIME700 && _det.Prop_Attr_FROM_SetDelayTime_W != (int)Enm_SetExpWindowTime.TIME1200
							 && _det.Prop_Attr_FROM_SetDelayTime_W != (int)Enm_SetExpWindowTime.TIME2200 && _det.Prop_Attr_FROM_SetDelayTime_W != (int)Enm_SetExpWindowTime.TIME3200)
					{
						MessageBox.Show("SetDelayTime must among {700,1200,2200,3200} in this mode."); 
						bFail = true;
					}
					break;
                case Enm_ProdType.AD100GAIA:
                case Enm_ProdType.AD81GAIA:
					if (_det.Prop_Attr_FROM_SetDelayTime_W != (int)Enm_SetExpWindowTime.TIME700 && _det.Prop_Attr_FROM_SetDelayTime_W != (int)Enm_SetExpWindowTime.TIME1200
							 && _det.Prop_Attr_FROM_SetDelayTime_W != (int)Enm_SetExpWindowTime.TIME2200)	
					{
						MessageBox.Show("SetDelayTime must among {700,1200,2200} in this mode.");
						bFail = true;
					}
                    break;
			}
			if(!bFail)
			{
				// Products in the list below accept a serial of length 13, 18 or 19. For example,
				// a 12-character serial shows "Invalid SN!". Products not listed skip the length
				// check.
				int nLen = _det.Prop_Attr_FROM_SerialNo_W.Length;
				switch((Enm_ProdType)_det.Prop_Attr_FROM_ProductNo)
				{
					case Enm_ProdType.PLX500:
					case Enm_ProdType.AD41:
					case Enm_ProdType.PLX1604:
					case Enm_ProdType.AD150:
					case Enm_ProdType.AD150_43:
					case Enm_ProdType.PLX1616:
					case Enm_ProdType.PLX30:
					case Enm_ProdType.AD121_AFS:
					case Enm_ProdType.AD43:
					case Enm_ProdType.AD81:
					case Enm_ProdType.AD160_AFS:
					case Enm_ProdType.MA17N_AFS:
					case Enm_ProdType.AD131N_AFS:
					case Enm_ProdType.AD161_AFS:
					case Enm_ProdType.AD100GAIA:
					case Enm_ProdType.AD135_AFS:
					case Enm_ProdType.AD81GAIA:
					case Enm_ProdType.AD60:
					case Enm_ProdType.AD60_AEC:
					case Enm_ProdType.AD82:
					case Enm_ProdType.AD100:
					case Enm_ProdType.PLX152:
					case Enm_ProdType.PLX500GAIA:
					case Enm_ProdType.AD150GAIA:
					case Enm_ProdType.AD86GAIA:
					case Enm_ProdType.AD100_HD:
					case Enm_ProdType.PLX500_AEC:
					case Enm_ProdType.PLX500_5000:
					case Enm_ProdType.AD150_AEC:
					case Enm_ProdType.AD151:
					case Enm_ProdType.AD81_AFS:
					case Enm_ProdType.AD82_AFS:
					case Enm_ProdType.AD86_AFS:
						if(13 != nLen && 19 != nLen && 18 != nLen)
						{
							MessageBox.Show("Invalid SN!");
							bFail = true;
						}
						break;
				}
			}
			if(bFail)
				return false;
			return true;
		}
		/// <summary>
		/// Attached in the constructor but does nothing.
		/// </summary>
		void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
		}

		/// <summary>
		/// A pending status counts as started. The page stays disabled, and Exit returns false,
		/// until ProcessEvent receives CmdOk or CmdFail for the read.
		/// </summary>
		void Button_Click_ReadROM(object sender, RoutedEventArgs e)
		{
			int err = SdkInterface.Invoke(_det.ID, SdkInterface.Srv_FROM_Read, null, 0);
			if(err != SdkInterface.GEV_STATUS_SUCCESS && err != SdkInterface.GEV_STATUS_PENDING)
			{
				MessageBox.Show("Read ROM failed! Err = " + ErrorHelper.GetErrorDesp(err));
				return;
			}
			EnableView(false);
		}

		/// <summary>
		/// The order matters. Validation first, then GenerateResult marks the reserved MAC as being
		/// written in the database, and a nonzero result stops the write before the device is
		/// touched. After the write service starts, the MAC is marked written and the submit flag
		/// is cleared.
		/// </summary>
		void Button_Click_WriteROM(object sender, RoutedEventArgs e)
		{
			if(!AcceptAll())
				return;

            long MacAddr = 0;
            int nRtn = GenerateResult(out MacAddr);
            if (nRtn != 0) return; // if the MAC failed to access DB, do not allow to perform the write operation,

			int err = SdkInterface.Invoke(_det.ID, SdkInterface.Srv_FROM_Write, null, 0);
			if(err != SdkInterface.GEV_STATUS_SUCCESS && err != SdkInterface.GEV_STATUS_PENDING)
			{
				MessageBox.Show("Write ROM failed! Err = " + ErrorHelper.GetErrorDesp(err));
				return;
			}
			EnableView(false);

            // Runs as soon as Invoke returns success or pending, not when the completion event
            // arrives, so a write that fails later still leaves the MAC marked written.
            WriteResult(MacAddr);
            this._bSubmitChanges = false;
		}

        /// <summary>
        /// Does anything only when a MAC was reserved and matched. It calls DeInit on the proxy
        /// after the attempt, whether or not it succeeded, and shows the database code as text on
        /// failure.
        /// </summary>
        private void WriteResult(long MAC)
        {
            if (this._bSubmitChanges)
            {
                int nRet = MACDispatchDatabaseProxy.SetWritedMAC2Table(MAC);
                if (nRet != 0)
                {
                    string Err = "MACDispatch: ";
                    if (5010 == nRet)
                        Err += "Write MAC failed,please aquire MAC firstly";
                    else if (5008 == nRet)
                        Err += "Operation failed,, please try later again";
                    else if (5000 == nRet)
                        Err += "Database connection information error or poor network condition ";
					else if (5011 == nRet)
						Err += "DBML Inconformity";
                    else
                        Err += "unknown Error" + string.Format(",errCode:{0}", nRet);
                    MessageBox.Show(Err);
                }
                MACDispatchDatabaseProxy.DeInit();
            }
        }

        /// <summary>
        /// Returns 0 to let the write go on. It returns 0x00000014 for a Src MAC that is not 12
        /// characters or not hex, and otherwise the database code from marking the MAC. An
        /// unchanged MAC, or one that differs from the reserved one, returns 0 with _bSubmitChanges
        /// cleared, so the database is not touched.
        /// </summary>
        private int GenerateResult(out long MAC)
        {
            int nRet = 0;
            MAC = 0;
            // evaluate the final write MAC 
            if (!bDisplayAcquireMAC)
            {
                _bSubmitChanges = false;
                return 0;
            }

            string Macstr = "";
            foreach (UIElement child in this._attrsPanel.Children)
            {
                CtrAttrEditor ctrl;
                if (null == (ctrl = child as CtrAttrEditor)) continue;
                if (ctrl.WriteAttrID == SdkInterface.Attr_FROM_SrcMAC_W_SetVal)
                {
                    string raw = ctrl._txtEdit.Text;
                    //Check if the length of  Gui info matched 12 
                    if (raw.Length != 12)
                    {
                        _bSubmitChanges = false;
                        MessageBox.Show("MACDispatch:the length of Src MAC is not equal to 12");
                        return 0x00000014;
                    }
                    // An edit box equal to the read column means the MAC is not being changed, so
                    // there is nothing to record.
                    if (raw == ctrl._txtRead.Text)
                    {
                        _bSubmitChanges = false;
                        return 0;
                    }
                    Macstr = raw;
                    break;
                }
            }
            //check if Gui Input and aquired MAC matches
            try { MAC = long.Parse(Macstr, System.Globalization.NumberStyles.HexNumber); }
            catch (Exception) { _bSubmitChanges = false; MessageBox.Show("MACDispatch:Src MAC has illegal character"); return 0x00000014; }
            // A hand-typed MAC that is not the reserved one is written to the device without any
            // database record.
            if (_AcquiredMAC != MAC)
            {
                _bSubmitChanges = false;
                return 0;
            }

            //set aquired mac status to  be waiting-to-write 
            if (_bSubmitChanges)
            {
                nRet = MACDispatchDatabaseProxy.SetWritingMAC2Table(MAC);
                if (nRet != 0)
                {
                    string Err = "MACDispatch: ";
                    if (5010 == nRet)
                        Err += "Write MAC failed,please aquire MAC firstly";
                    else if (5008 == nRet)
                        Err += "Operation failed,, please try later again";
                    else if (5000 == nRet)
                        Err += "Database connection information error or poor network condition ";
					else if (5011 == nRet)
						Err += "DBML Inconformity";
                    else
                        Err += "unKnown Reason" + string.Format(",errCode:{0}", nRet);
                    MessageBox.Show(Err);
                }
            }
            return nRet;
        }

		/// <summary>
		/// Opens the VT configuration dialog modally for the current detector.
		/// </summary>
		void Button_Click_ConfigureVT(object sender, RoutedEventArgs e)
		{
			VTConfigWnd wndConfigVT = new VTConfigWnd(Instance);
			wndConfigVT.ShowDialog();
		}
		void Button_Click_ConfigureLagGhost(object sender, RoutedEventArgs e)
		{
			LagCoeffSetWnd wndConfigLag = new LagCoeffSetWnd(Instance);
			wndConfigLag.ShowDialog();
		}
		/// <summary>
		/// Unlike the other dialogs, this one receives only the work directory and product number.
		/// </summary>
		void Button_Click_ConfigureGain(object sender, RoutedEventArgs e)
		{
			GainConfigWnd wndConfigGain = new GainConfigWnd(Instance.Prop_Attr_WorkDir, Instance.Prop_Cfg_ProductNo);
			wndConfigGain.ShowDialog();
		}
		/// <summary>
		/// Looks for ConfigDevice.exe in the working directory, then in ../ConfigCMOSIC. Whichever
		/// folder is found also gets tmpPath.txt, recreated with a single line: the work
		/// directory's config.ini path. The tool is then started without a window and is not waited
		/// on.
		/// </summary>
		void Button_Click_ConfigureCMOSIC(object sender, RoutedEventArgs e)
		{
			string exePath = "./ConfigDevice.exe";
			string tmpPath = "./tmpPath.txt";
			if (!Utility.IsFileExisted(exePath))
			{
				exePath = "../ConfigCMOSIC/ConfigDevice.exe";
				tmpPath = "../ConfigCMOSIC/tmpPath.txt";
				if (!Utility.IsFileExisted(exePath))
				{
					MessageBox.Show("ConfigDevice.exe is not existed in current path or (../ConfigCMOSIC)");
					return;
				}
			}		
			Utility.DeleteFile(tmpPath);
			File.AppendAllText(tmpPath, string.Format("{0}config.ini", Instance.Prop_Attr_WorkDir) + Environment.NewLine, Encoding.Default);
			
			System.Diagnostics.Process process = new System.Diagnostics.Process();		
			process.StartInfo.UseShellExecute = false;		
			process.StartInfo.FileName = exePath;				
			process.EnableRaisingEvents = true;		
			process.StartInfo.CreateNoWindow = true;		
			process.Start();		
		}
       
        /// <summary>
        /// Reserves a MAC from the dispatch database and puts it in the Src MAC edit box. The
        /// button is disabled first. A worker thread waits 50 ms and then posts all remaining work
        /// to the UI dispatcher, so the checks and database calls run on the UI thread. Every path
        /// ends by enabling the button again.
        /// </summary>
        void Button_Click_AcquireMAC(object sender, RoutedEventArgs e)
		{
            btnAcqiueMAC.IsEnabled = false;
            string ReadEditMAC = "";
            Thread InitDialogThread = new Thread(new ThreadStart(() =>
            {
                System.Threading.Thread.Sleep(50);
            this.Dispatcher.BeginInvoke(new Action(
                        () =>
                        {
                            int errNo = 0;
                            string strReason = "";
                            // One pass over the rows. A Product No read value of "0" sets an
                            // internal code, which is reported as "ProductNo is empty". The Src
                            // MAC row's read value is kept, uppercased, for the prefix check
                            // below.
                            foreach (UIElement child in this._attrsPanel.Children)
                            {
                                CtrAttrEditor ctrl;
                                if ((null != (ctrl = child as CtrAttrEditor)) && ctrl.ReadAttrID == SdkInterface.Attr_FROM_ProductNo)
                                {
                                    string strProductNo = ctrl._txtRead.Text.ToString();
                                    if (strProductNo == "0")
                                    {
                                        Log.Instance().Write("MACDispatch: Product No:0,bad process");
                                        errNo = 0x00001392;
                                        break;
                                    }
                                }
                                if ((null != (ctrl = child as CtrAttrEditor)) && ctrl.ReadAttrID == SdkInterface.Attr_FROM_SrcMAC_W)
                                    ReadEditMAC = ctrl._txtRead.Text.ToUpper();
                            }
                            if (0x00001392 == errNo)
                            {
                                strReason = "MACDispatch: ProductNo is empty,please broadcast read";
                                errNo = 0x00000014;
                            }
                            else if (-1 != _AcquiredMAC)
                            {
                                strReason = "MACDispatch:You have aquired  MAC address.It is forbidden for you to aquire again";
                                errNo = 0x00000014;
                            }
                            else
                            {
                                // Credentials come encrypted from an ini file in the application
                                // path. An empty user name, or a password shorter than 6
                                // characters, opens a dialog. Cancelling it leaves errNo at 0, so
                                // the flow ends with no message.
                                string strPath = Utility.GetCurrentPath() + "\\MySQL.ini";
                                if (!Utility.IsFileExisted(strPath))
                                {
                                    strReason = string.Format("MACDispatch: File not existed:{0}", strPath);
                                    errNo = 0x0000000C;
                                }
                                else
                                {
                                    string reader = IniParser.GetPrivateProfileString("Mysql", "UserName", "", strPath);
                                    string passwd = IniParser.GetPrivateProfileString("Mysql", "UserPassword", "", strPath);
                                    string UserMananger, Passwd;
                                    UserMananger = CCrypt.Decrypt(reader);
                                    Passwd = CCrypt.Decrypt(passwd);

                                    bool bCancelled = false;
                                    if (UserMananger.Length == 0 || Passwd.Length < 6)
                                    {
                                        AddUserInfoWnd wndAddUser = new AddUserInfoWnd(Instance, UserMananger);
                                        if (wndAddUser.ShowDialog() == true)
                                        {
                                            UserMananger = wndAddUser.UserName;
                                            Passwd = wndAddUser.UserPassword;
                                        }
                                        else
                                            bCancelled = true;
                                    }

                                    if (!bCancelled)
                                    {
                                        MACDispatchDatabaseProxy = CMACDispatchDatabaseSingleton.Instance;
                                        MACDispatchDatabaseProxy.Init(UserMananger, Passwd);
                                        // A nonzero validation result is mapped to a reason, and
                                        // nothing further happens. Unlisted codes give "unKnown
                                        // Reason".
                                        errNo = MACDispatchDatabaseProxy.ValidateUserInfo();
                                        if (errNo != 0)
                                        {
                                            if (5004 == errNo)
                                            {
                                                strReason = "MACDispatch: The current account is online, please exit";
                                            }
                                            else if (5003 == errNo)
                                            {
                                                strReason = "MACDispatch: Account does not match password";
                                            }
                                            else if (5002 == errNo)
                                            {
                                                strReason = "MACDispatch: Account does not exist";
                                            }
                                            else if (5006 == errNo)
                                                strReason = "MACDispatch: Database management exception";
                                            else if (5000 == errNo)
                                                strReason = "MACDispatch: Database connection information error or poor network condition ";
                                            else if (5011 == errNo)
												strReason = "MACDispatch: DBML Inconformity";
											else
												strReason = "unKnown Reason";
                                        }
                                        else
                                        {
                                            // After a successful login the credentials are
                                            // encrypted again and written back, so the next
                                            // acquisition can skip the dialog.
                                            reader = CCrypt.Encrypt(UserMananger);
                                            passwd = CCrypt.Encrypt(Passwd);
                                            IniParser.WritePrivateProfileString("mysql", "UserName", reader, strPath);
                                            IniParser.WritePrivateProfileString("mysql", "UserPassword", passwd, strPath);
                                            List<string> UsedMACList;
                                            // The public prefix list guards against reserving a
                                            // second MAC for a unit that already has one. The
                                            // first 6 characters of the read MAC, for example
                                            // "00AABB" from "00AABBCCDDEE", are compared with each
                                            // entry. An empty list is treated as a database error
                                            // (5006).
                                            errNo = MACDispatchDatabaseProxy.GetPublicPartMACAddress(out UsedMACList);
                                            if (errNo == 5000)
                                            {
                                                strReason = "MACDispatch: Database connection information error or poor network condition ";
                                            }
                                            if (UsedMACList.Count > 0)
                                            {
                                                string RawRead = (ReadEditMAC.Length >= 6 ? ReadEditMAC.Substring(0, 6) : ReadEditMAC).ToUpper();
                                                for (int i = 0; i < UsedMACList.Count; i++)
                                                {
                                                    if (RawRead == UsedMACList[i])
                                                    {
                                                        strReason = "MACDispatch:You have aquired  MAC address.It is forbidden for you to aquire again";
                                                        errNo = 0x00000014;
                                                        break;
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                errNo = 5006;//Database exception,suspected table empty
                                                strReason = "MACDispatch:Operation Record have an error, please contact with administrator";
                                            }
                                            if (errNo == 0)
                                            {
                                                // Called only when every check above left errNo at
                                                // 0. _AcquiredMAC is passed by ref and receives the
                                                // reserved address.
                                                errNo = MACDispatchDatabaseProxy.AquireMACExecute(ref _AcquiredMAC);
                                                if (errNo != 0)
                                                {
                                                    switch (errNo)
                                                    {
                                                        case 5012:
                                                            strReason = "MACDispatch:Modify user_info table failed, please contact with administrator";
                                                            break;
                                                        case 5009:
                                                            strReason = "MACDispatch: Insufficient available Mac, please contact with administrator";
                                                            break;
                                                        case 5007:
                                                            strReason = "MACDispatch: Operation Occupatied, please try later again";
                                                            break;
                                                        case 5000:
                                                            strReason = "MACDispatch: Database connection information error or poor network condition ";
                                                            break;
														case 5011:
															strReason = "MACDispatch: DBML Inconformity";
															break;
														default:
                                                            strReason = "unKnown Reason";
                                                            break;
                                                    }
                                                }
                                                else
                                                {
                                                    // Formats the address as lowercase hex, pads it on
                                                    // the left with zeros to 12 digits and uppercases
                                                    // it. For example, 0xAABBCCDDEE gives "aabbccddee",
                                                    // then "00aabbccddee", shown as "00AABBCCDDEE".
                                                    // Setting _bSubmitChanges then makes the next Write
                                                    // ROM record it.
                                                    string strVal = System.Convert.ToString(_AcquiredMAC, 16);
                                                    int nSize = 12 - strVal.Length;
                                                    for (; nSize > 0; nSize -= 1)
                                                        strVal = '0' + strVal;
                                                    foreach (UIElement child in this._attrsPanel.Children)
                                                    {
                                                        CtrAttrEditor ctrl;
                                                        if (null != (ctrl = child as CtrAttrEditor))
                                                        {
                                                            if (ctrl.WriteAttrID == SdkInterface.Attr_FROM_SrcMAC_W_SetVal)
                                                            {
                                                                ctrl._txtEdit.Text = strVal.ToUpper();
                                                                break;
                                                            }
                                                        }
                                                    }
                                                    _bSubmitChanges = true;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            // Failures are both logged and shown, with the numeric code appended.
                            if (errNo != 0)
                            {
                                Log.Instance().Write(strReason + string.Format(",errCode:{0}", errNo));
                                MessageBox.Show(strReason + string.Format(",errCode:{0}", errNo));
                            }
                            btnAcqiueMAC.IsEnabled = true;                            
                            return;
                        }));
            }));
            InitDialogThread.Start();
			return;
		}

        /// <summary>
        /// IsEnabled and bCanExit always change together, so the page cannot be left while
        /// disabled. Enabling also resets the detector's TASK text.
        /// </summary>
        void EnableView(bool bEnable)
		{
			this.IsEnabled = bEnable;
			bCanExit = bEnable;
			if(bEnable && Instance != null)
				Instance.TASK = "No Task";
		}

        /// <summary>
        /// Runs on the SDK thread, which is why it reads _bVisible instead of Visibility. Events
        /// are dropped while the page is hidden. Only events with a null pointer parameter are
        /// forwarded, through BeginInvoke, to ProcessEvent on the UI thread.
        /// </summary>
        public void OnSdkCallback(Detector sender, int nEventID, int nEventLevel, string strMsg, int nParam1, int nParam2, int nPtrParamLen, IntPtr pParam)
        {
            if(!_bVisible)
                return;
			if(IntPtr.Zero == pParam)
			{
				this.Dispatcher.BeginInvoke(new SdkCallbackEventHandler_WithImgParam(ProcessEvent), sender, nEventID, nEventLevel, strMsg, nParam1, nParam2, nPtrParamLen, null);
			}
		}
		/// <summary>
		/// Handles only CmdOk and CmdFail. nParam1 tells which service finished and nParam2 holds
		/// the failure code. Both cases enable the page again, which ends the disabled state set by
		/// the Read and Write ROM buttons. Other event IDs are ignored.
		/// </summary>
		public void ProcessEvent(Detector sender, int nEventID, int nEventLevel, string strMsg, int nParam1, int nParam2, int nPtrParamLen, object pParam)
        {
            switch (nEventID)
            {
                case SdkInterface.Evt_FROM_CmdOk:
                    if (nParam1 == SdkInterface.Srv_FROM_Read)
                        MessageNotify("Read factory succeed.");
                    else if (nParam1 == SdkInterface.Srv_FROM_Write)
                        MessageNotify("Wrtie factory succeed.");
                    EnableView(true);
                    break;
                case SdkInterface.Evt_FROM_CmdFail:
					if(nParam1 == SdkInterface.Srv_FROM_Read)
						MessageBox.Show("Read factory failed! Err=" + ErrorHelper.GetErrorDesp(nParam2));
					else if(nParam1 == SdkInterface.Srv_FROM_Write)
                    {
                        // Three write failures get their own message; any other code is shown
                        // through ErrorHelper.
                        switch(nParam2)
                        {
                            case SdkInterface.GEV_STATUS_WRITE_CHECK_FAIL:
                                MessageBox.Show("Cannot find device!");
                                break;
                            case SdkInterface.GEV_STATUS_IS_OCCUPIED:
                                MessageBox.Show("Device is being occupied!");
                                break;
                            case SdkInterface.GEV_STATUS_INVALID_PARAMETER:
                                MessageBox.Show("Param error, please check IP address!");
                                break;
                            default:
                                MessageBox.Show("Wrtie factory failed! Err=" + ErrorHelper.GetErrorDesp(nParam2));
                                break;
                        }
                    }
					EnableView(true);
                    break;
            }
        }

		/// <summary>
		/// Releases exactly the IDs added in InitAttribute. Removing a new delegate instance works
		/// because delegates compare by target and method. The database proxy gets DeInit only if
		/// it was ever assigned.
		/// </summary>
		public void OnClose()
		{
			if(_det != null)
			{
				_det.AttrChangingMonitor.ReleaseRef(_monitorAttrs.ToArray());
	            _det.SdkCallbackEvent -= new SdkCallbackEventHandler(OnSdkCallback);
			}
			if (MACDispatchDatabaseProxy != null)
			{
				MACDispatchDatabaseProxy.DeInit();
			}
		}
		/// <summary>
		/// Lets the owner block leaving the page while a ROM operation is pending or the rows are
		/// not yet built.
		/// </summary>
		public bool Exit()
		{
			return bCanExit;
		}
		public bool Enter()
		{
			return true;
		}
		/// <summary>
		/// Sends text to the owner's handlers, if any are attached.
		/// </summary>
		void MessageNotify(string info)
		{
			if(hr != null)
				hr(info);
		}
		/// <summary>
		/// Reflects over the public fields of SdkInterface. Every field whose name is longer than
		/// 10 characters and starts with "Attr_FROM_" maps its integer value to its name; for
		/// example, Attr_FROM_ProductNo's value maps to "Attr_FROM_ProductNo", which becomes that
		/// row's INI key. Such fields must hold distinct values, because Dictionary.Add throws on a
		/// repeated key.
		/// </summary>
		void BuildDictionary()
		{
			DictFactoryAttr.Clear();
			SdkInterface sdkInterface = new SdkInterface();
			System.Reflection.FieldInfo[] fields = ((object)sdkInterface).GetType().GetFields();
			foreach (FieldInfo item in fields)
			{
				if (item.Name.Length > 10 && "Attr_FROM_" == item.Name.Substring(0, 10))
					DictFactoryAttr.Add(Convert.ToInt32(item.GetValue(sdkInterface)), item.Name);
			}
		}
	}
}
