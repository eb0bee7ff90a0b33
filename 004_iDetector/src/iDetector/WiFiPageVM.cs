/*
 * Drives the Wi-Fi and network settings page for one Detector, exposing bindable properties,
 * option lists and commands to a WPF view. The constructor loads enum option lists, copies current
 * values out of the detector's properties and picks which panels and captions to show from the
 * product number. It enables the letter-code channel database only when the database loads and the
 * ini switch is on. Read and scan commands go out through sdkInvokeProxy, and their replies come
 * back through OnSdkCallback on the view's dispatcher, where they reload the page. Changing
 * country, frequency, band or letter code reruns FilterWifiChanelList, the write command pushes
 * the AP fields, client list and network fields with SdkInterface.SetAttr before invoking 2023,
 * and replies are handled only after RegisterCallback.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Controls;
using System.Runtime.InteropServices;
using System.IO;

namespace iDetector
{
    /// <summary>
    /// Holds both the page state and the SDK traffic for it. Every setter raises
    /// NotifyPropertyChanged with its own property name, and several selection setters also rerun
    /// the channel filter, so the order in which they are assigned decides which filter runs see
    /// complete inputs.
    /// </summary>
    public class WifiPageVM : NotifyObject
    {
        #region 命令

        /// <summary>
        /// 读取Wifi参数命令
        /// </summary>
        public DelegateCommand ReadWifiConfig { set; get; }
        /// <summary>
        /// 配置Wifi参数命令
        /// </summary>
        public DelegateCommand WriteWifiConfig { set; get; }
        /// <summary>
        /// 读取Wifi通道
        /// </summary>
        public DelegateCommand ReadWifiChannel { set; get; }
        /// <summary>
        /// 读取Wifi状态命令
        /// </summary>
        public DelegateCommand ReadWifiStatus { set; get; }
        /// <summary>
        /// 扫描Wifi命令
        /// </summary>
        public DelegateCommand ScanWifiNetWork { set; get; }
        /// <summary>
        /// 增加AP命令
        /// </summary>
        public DelegateCommand AddClient { set; get; }
        /// <summary>
        /// 删除AP命令
        /// </summary>
        public DelegateCommand DelClient { set; get; }
        /// <summary>
        /// Client上移命令
        /// </summary>
        public DelegateCommand UpClient { set; get; }
        /// <summary>
        /// Client下移命令
        /// </summary>
        public DelegateCommand DownClient { set; get; }
        /// <summary>
        /// 弹出编辑栏命令
        /// </summary>
        public DelegateCommand SelectClient { set; get; }
        /// <summary>
        /// 双击修改命令
        /// </summary>
        public DelegateCommand DBClickClient { set; get; }
        #endregion


        /// <summary>
        /// Enable Item, 0-Disable, 1-Enable
        /// </summary>
        public ObservableCollection<EnumDisplayItem> SwitchList { get; set; }
        /// <summary>
        /// Chosen SwitchList item for the Wi-Fi switch. InitNetworkCfg matches it to
        /// Prop_Attr_Wifi_Enable. WriteNetworkCfg writes it to attribute 4500 when
        /// WifiEnableVisible is set, and WriteWifiParams writes it as WIFI_ENABLE when
        /// SupportWifiEnableSetting holds.
        /// </summary>
        private EnumDisplayItem _CurWiFiEna = null;        // 当前WIFI开关   
        public EnumDisplayItem CurWiFiEna
        {
            get { return _CurWiFiEna; }
            set
            {
                _CurWiFiEna = value;
                NotifyPropertyChanged("CurWiFiEna");
            }
        }
        /// <summary>
        /// Set true only in the constructor's product cases that show the switch; besides the view,
        /// it gates the writes of attributes 4500 and 4540 in WriteNetworkCfg.
        /// </summary>
        private bool _WifiEnableVisible = false;                  // 当前WIFI开关可视化
        public bool WifiEnableVisible
        {
            get { return _WifiEnableVisible; }
            set
            {
                _WifiEnableVisible = value;
                NotifyPropertyChanged("WifiEnableVisible");
            }
        }

        private string _WifiSSID =null;
        public string WifiSSID
        {
            get { return _WifiSSID; }
            set
            {
                _WifiSSID = value;
                NotifyPropertyChanged("WifiSSID");
            }
        }
        private string _WifiKey = null;
        public string WifiKey
        {
            get { return _WifiKey; }
            set
            {
                _WifiKey = value;
                NotifyPropertyChanged("WifiKey");
            }
        }
        private string _WifiStatus = null;
        public string WifiStatus
        {
            get { return _WifiStatus; }
            set
            {
                _WifiStatus = value;
                NotifyPropertyChanged("WifiStatus");
            }
        }
        /// <summary>
        /// Two-character country code that keys the channel database and is written as
        /// WIFI_AP_CCSTRING. SetCurrentAP fills it from the detector, and
        /// SetCountryCodeByLetterEnable overwrites it from the numeric country whenever that
        /// country is not the 65535 entry or the database is off.
        /// </summary>
        private string _CurCountryCodeLetter = null;
        public string CurCountryCodeLetter
        {
            get { return _CurCountryCodeLetter; }
            set
            {
                _CurCountryCodeLetter = value;
                NotifyPropertyChanged("CurCountryCodeLetter");
                // Rerunning the filter here means an edit in the letter text box rebuilds the
                // channel list at once when the database path is active.
                FilterWifiChanelList();
            }
        }
        /// <summary>
        /// Wifi Security list
        /// </summary>
        public ObservableCollection<EnumDisplayItem> WifiSecurityList { get; set; }
        private EnumDisplayItem _CurWifiSecurity=null;
        public EnumDisplayItem CurWifiSecurity
        {
            get { return _CurWifiSecurity; }
            set
            {
                _CurWifiSecurity = value;
                NotifyPropertyChanged("CurWifiSecurity");
            }
        }

        private bool _WifiDHCPServer = false;
        public bool WifiDHCPServer
        {
            get { return _WifiDHCPServer; }
            set
            {
                _WifiDHCPServer = value;
                NotifyPropertyChanged("WifiDHCPServer");
            }

        }

        /// <summary>
        /// SetCurrentAP sets APModeEnable and ClientModeEnable as opposites from
        /// Prop_Attr_Wifi_AP_ApModeEn; only APModeEnable is written back, as WIFI_AP_APMODEEN 1 or
        /// 0.
        /// </summary>
        private bool _APModeEnable;
        public bool APModeEnable
        {
            get { return _APModeEnable; }
            set
            {
                _APModeEnable = value;
                NotifyPropertyChanged("APModeEnable");
            }
        }
        private bool _ClientModeEnable;
        public bool ClientModeEnable
        {
            get { return _ClientModeEnable; }
            set
            {
                _ClientModeEnable = value;
                NotifyPropertyChanged("ClientModeEnable");
            }
        }

        /// <summary>
        /// Freq selecting list
        /// </summary>
       public ObservableCollection<EnumDisplayItem> WifiFreqList { get; set; }
        private EnumDisplayItem _CurWifiFreq = null;
        public EnumDisplayItem CurWifiFreq
        {
            get { return _CurWifiFreq; }
            set
            {
                _CurWifiFreq = value;
                NotifyPropertyChanged("CurWifiFreq");
                // Frequency also decides SupportWifiTransmitPowerSetting, so the filter run
                // started here can show or hide the transmit power controls.
                FilterWifiChanelList();
            }
        }

        /// <summary>
        /// 国家码归属list
        /// </summary>
        public ObservableCollection<EnumDisplayItem> WifiCountryList { get; set; }
        private EnumDisplayItem _CurWifiCountry = null;
        public EnumDisplayItem CurWifiCountry
        {
            get { return _CurWifiCountry; }
            set
            {
                _CurWifiCountry = value;
                NotifyPropertyChanged("CurWifiCountry");
                // SetCountryCodeByLetterEnable runs first because it may replace
                // CurCountryCodeLetter, whose setter reruns the filter itself. The filter can
                // therefore run twice for one country change, and the second run, here, sees the
                // final letter.
                SetCountryCodeByLetterEnable();
                FilterWifiChanelList();
            }
        }


        /// <summary>
        /// Band Width list
        /// </summary>
        public ObservableCollection<EnumDisplayItem> WifiBandList { get; set; }
        private EnumDisplayItem _CurWifiBand=null;
        public EnumDisplayItem CurWifiBand
        {
            get { return _CurWifiBand; }
            set
            {
                _CurWifiBand = value;
                NotifyPropertyChanged("CurWifiBand");
                // SetCurrentAP assigns the band after frequency and country, so on each load the
                // filter returns at its null guard until this setter runs.
                FilterWifiChanelList();
            }
        }


        /// <summary>
        /// WifiChannelList is the filtered view the channel box shows, rebuilt in place with Clear
        /// and Add so the bound collection object stays the same. TempWifiChannelList is the full
        /// Enm_Wifi_Channel list loaded by InitAP; filtering keeps its item objects and their
        /// order.
        /// </summary>
        public ObservableCollection<EnumDisplayItem> WifiChannelList { get; set; }
        public ObservableCollection<EnumDisplayItem> TempWifiChannelList { get; set; }
        private EnumDisplayItem _CurWifiChannel;
        public EnumDisplayItem CurWifiChannel
        {
            get { return _CurWifiChannel; }
            set
            {
                _CurWifiChannel = value;
                NotifyPropertyChanged("CurWifiChannel");
            }
        }

        /// <summary>
        /// Band Client List
        /// </summary>
        public ObservableCollection<WifiClientParam> WifiClientList { get; set; }
        /// <summary>
        /// LastSelectClient is the list item currently flagged as selected; UpdateSelectedClient
        /// clears its flag before flagging the next one. UsingClient, below, holds a separate copy
        /// of the SSID and Key of the detector's selected client as InitClient read them.
        /// </summary>
        private WifiClientParam LastSelectClient = null;
        private WifiClientParam _CurWifiClient = null;
        public WifiClientParam CurWifiClient
        {
            get { return _CurWifiClient; }
            set
            {
                _CurWifiClient = value;
                NotifyPropertyChanged("CurWifiClient");
            }
        }

        /// <summary>
        /// Band WifiNetWorkList
        /// </summary>
        private WifiClientParam UsingClient = null;
        /// <summary>
        /// Scan results shown to the user; ParseWirelessNetworkInfo replaces its contents when
        /// event 13 arrives.
        /// </summary>
        public ObservableCollection<WirelessNetwork> WifiNetWorkList { get; set; }
        private WirelessNetwork _CurWifiNetWork;
        public WirelessNetwork CurWifiNetWork
        {
            get { return _CurWifiNetWork; }
            set
            {
                _CurWifiNetWork = value;
                NotifyPropertyChanged("CurWifiNetWork");
            }
        }
        /// <summary>
        /// Wifi的发射功率列表
        /// </summary>
        public ObservableCollection<EnumDisplayItem> Wifi5GTxPowerList { get; set; }
        /// <summary>
        /// Selected Wifi5GTxPowerList item, written as WIFI_AP_5GTRANSMITPOWER only when
        /// SupportWifiTransmitPowerSetting holds.
        /// </summary>
        private EnumDisplayItem _CurWifiPower;
        public EnumDisplayItem CurWifiPower
        {
            get { return _CurWifiPower; }
            set
            {
                _CurWifiPower = value;
                NotifyPropertyChanged("CurWifiPower");
            }
        }

        /// <summary>
        /// Wifi Client list max size
        /// </summary>
        private readonly int ClientCount = 10;
        /// <summary>
        /// UpdateSelectedClient gives the selected client WarningColor when it does not Equal
        /// UsingClient, and NormalColor when it does.
        /// </summary>
        private readonly string WarningColor = "#FFF0F000";
        private readonly string NormalColor = "";
        //网口配置
        private string _PanelAPIP;
        public string PanelAPIP
        {
            get { return _PanelAPIP; }
            set
            {
                _PanelAPIP = value;
                NotifyPropertyChanged("PanelAPIP");
            }
        }
        private string _PanelLanIP;
        public string PanelLanIP
        {
            get { return _PanelLanIP; }
            set
            {
                _PanelLanIP = value;
                NotifyPropertyChanged("PanelLanIP");
            }
        }


        /// <summary>
        /// Captions for the read and write buttons, chosen by product type in the constructor.
        /// </summary>
        private string _ReadParamCfgContent;
        public string ReadParamCfgContent
        {
            get { return _ReadParamCfgContent; }
            set
            {
                _ReadParamCfgContent = value;
                NotifyPropertyChanged("ReadParamCfgContent");
            }
        }


        private string _WriteParamCfgContent;
        public string WriteParamCfgContent
        {
            get { return _WriteParamCfgContent; }
            set
            {
                _WriteParamCfgContent = value;
                NotifyPropertyChanged("WriteParamCfgContent");
            }

        }

        /// <summary>
        /// Margin string set only by the constructor's Wi-Fi product cases; the network-config
        /// cases leave it null.
        /// </summary>
        private string _WiFiMargin;
        public string WiFiMargin
        {
            get { return _WiFiMargin; }
            set
            {
                _WiFiMargin = value;
                NotifyPropertyChanged("WiFiMargin");
            }

        }

        private bool _WlanDHCPEnable = true;
        public bool WlanDHCPEnable
        {
            get { return _WlanDHCPEnable; }
            set
            {
                _WlanDHCPEnable = value;
                NotifyPropertyChanged("WlanDHCPEnable");
            }
        }


        private bool _LanDHCPEnable = true;
        public bool LanDHCPEnable
        {
            get { return _LanDHCPEnable; }
            set
            {
                _LanDHCPEnable = value;
                NotifyPropertyChanged("LanDHCPEnable");
            }
        }



        /// <summary>
        /// Chosen SwitchList items for WLAN and LAN DHCP, matched in InitNetworkCfg and written to
        /// attributes 5698 and 5699 only while DHCPConfigVisible is set.
        /// </summary>
        private EnumDisplayItem _CurWlanDHCPEna = null;
        public EnumDisplayItem CurWlanDHCPEna
        {
            get { return _CurWlanDHCPEna; }
            set
            {
                _CurWlanDHCPEna = value;
                NotifyPropertyChanged("CurWlanDHCPEna");
            }
        }

        private EnumDisplayItem _CurLanDHCPEna = null;
        public EnumDisplayItem CurLanDHCPEna
        {
            get { return _CurLanDHCPEna; }
            set
            {
                _CurLanDHCPEna = value;
                NotifyPropertyChanged("CurLanDHCPEna");
            }
        }

        /// <summary>
        /// CountryCodeReadOnly and CountryCodeEnable are toggled together by
        /// SetCountryCodeByLetterEnable; the code box is editable only for the 65535 country with
        /// the database active.
        /// </summary>
        private bool _CountryCodeReadOnly;

        public bool CountryCodeReadOnly
        {
            get { return _CountryCodeReadOnly; }
            set
            {
                _CountryCodeReadOnly = value;
                NotifyPropertyChanged("CountryCodeReadOnly");
            }
        }

        private bool _CountryCodeEnable;

        public bool CountryCodeEnable
        {
            get { return _CountryCodeEnable; }
            set
            {
                _CountryCodeEnable = value;
                NotifyPropertyChanged("CountryCodeEnable");
            }
        }

        private bool _WiFiDHCPLblVisible = false;


        public bool WiFiDHCPLblVisible
        {
            get { return _WiFiDHCPLblVisible; }
            set
            {
                _WiFiDHCPLblVisible = value;
                NotifyPropertyChanged("WiFiDHCPLblVisible");
            }
        }
        private bool _WiFiDHCPBoxVisible = false;

        public bool WiFiDHCPBoxVisible
        {
            get { return _WiFiDHCPBoxVisible; }
            set
            {
                _WiFiDHCPBoxVisible = value;
                NotifyPropertyChanged("WiFiDHCPBoxVisible");
            }
        }

        /// <summary>
        /// The letter-code label and text box are both shown only when the database loaded and the
        /// ini switch is 1.
        /// </summary>
        private bool _lblCountryCodeVisible = false;

        public bool lblCountryCodeVisible
        {
            get { return _lblCountryCodeVisible; }
            set
            {
                _lblCountryCodeVisible = value;
                NotifyPropertyChanged("lblCountryCodeVisible");
            }
        }
        private bool _txtCountryCodeVisible = false;

        public bool txtCountryCodeVisible
        {
            get { return _txtCountryCodeVisible; }
            set
            {
                _txtCountryCodeVisible = value;
                NotifyPropertyChanged("txtCountryCodeVisible");
            }
        }


        /// <summary>
        /// The visibility flags from here down are assigned per product in the constructor's
        /// switch. WLANIPCfgVisible and DHCPConfigVisible also decide which attributes
        /// WriteNetworkCfg writes.
        /// </summary>
        private bool _NetCfgStackVisible;

        public bool NetCfgStackVisible
        {
            get { return _NetCfgStackVisible; }
            set
            {
                _NetCfgStackVisible = value;
                NotifyPropertyChanged("NetCfgStackVisible");
            }
        }


        private bool _DHCPConfigVisible;
        public bool DHCPConfigVisible
        {
            get { return _DHCPConfigVisible; }
            set
            {
                _DHCPConfigVisible = value;
                NotifyPropertyChanged("DHCPConfigVisible");
            }
        }

        private bool _IPConfigVisible;
        public bool IPConfigVisible
        {
            get { return _IPConfigVisible; }
            set
            {
                _IPConfigVisible = value;
                NotifyPropertyChanged("IPConfigVisible");
            }
        }

        private bool _WLANIPCfgVisible;
        public bool WLANIPCfgVisible
        {
            get { return _WLANIPCfgVisible; }
            set
            {
                _WLANIPCfgVisible = value;
                NotifyPropertyChanged("WLANIPCfgVisible");
            }
        }
       

        private bool _lblWifiPowerVisible;
        public bool lblWifiPowerVisible
        {
            get { return _lblWifiPowerVisible; }
            set
            {
                _lblWifiPowerVisible = value;
                NotifyPropertyChanged("lblWifiPowerVisible");
            }
        }
        private bool _boxWifiPowerVisible;
        public bool boxWifiPowerVisible
        {
            get { return _boxWifiPowerVisible; }
            set
            {
                _boxWifiPowerVisible = value;
                NotifyPropertyChanged("boxWifiPowerVisible");
            }
        }
        /// <summary>
        /// Cleared when a scan starts and set again by callback events 4 and 5, so the page stays
        /// disabled until the detector answers.
        /// </summary>
        private bool _UIViewEnabled;
        public bool UIViewEnabled
        {
            get { return _UIViewEnabled; }
            set
            {
                _UIViewEnabled = value;
                NotifyPropertyChanged("UIViewEnabled");
            }
        }
        /// <summary>
        /// 指向当前Detector实例
        /// </summary>
        private Detector Instance { get; set; }
        /// <summary>
        /// UI显示器
        /// </summary>
        private System.Windows.FrameworkElement UIUser;
        /// <summary>
        /// sdkInvokeProxy sends the numbered invoke commands. CountryCodeChannelProxy is the shared
        /// channel database singleton. bCountryCodeSuportDataBase ends true only when
        /// LoadCountryChannelDB succeeds and the ini switch is 1, and every database lookup checks
        /// it first.
        /// </summary>
        private SDKInvokeProxy sdkInvokeProxy;
        private CountryChannelsDatabaseSingleton CountryCodeChannelProxy=null;
        private bool bCountryCodeSuportDataBase = false;

        private bool _LANIPCfgVisible;
        public bool LANIPCfgVisible
        {
            get { return _LANIPCfgVisible; }
            set
            {
                _LANIPCfgVisible = value;
                NotifyPropertyChanged("LANIPCfgVisible");
            }
        }
        /// <summary>
        /// Starts at 0 and is set to 30 in the constructor, but InitNetworkCfg, which ResetClientAP
        /// runs later in the constructor, replaces it with Prop_Attr_Wifi_EnableDelayTime.
        /// WriteNetworkCfg writes it to attribute 4540.
        /// </summary>
        private int _WiFiEnaDelayTime = 0;

        private bool _WiFiEnaDelayVisible = false;

        public int WiFiEnaDelayTime
        {
            get { return _WiFiEnaDelayTime; }
            set
            {
                _WiFiEnaDelayTime = value;
                NotifyPropertyChanged("WiFiEnaDelayTime");
            }
        }
        public bool WiFiEnaDelayVisible
        {
            get { return _WiFiEnaDelayVisible; }
            set
            {
                _WiFiEnaDelayVisible = value;
                NotifyPropertyChanged("WiFiEnaDelayVisible");
            }

        }
        /// <summary>
        /// Shows the read-channel button; it is true only for the products whose constructor case
        /// assigns it.
        /// </summary>
        private bool _ReadWifiChannelVisible = false;

        public bool ReadWifiChannelVisible
        {
            get { return _ReadWifiChannelVisible; }
            set
            {
                _ReadWifiChannelVisible = value;
                NotifyPropertyChanged("ReadWifiChannelVisible");
            }
        }
        //是否具有权限工厂权限（开启sensor写寄存器->发射功率写入）（Authority）
        private bool bAuthorityFactory;

        #region WiFi屏蔽开关页面

        private bool _DHCPServerEnable;

        public bool DHCPServerEnable
        {
            get { return _DHCPServerEnable; }
            set
            {
                _DHCPServerEnable = value;
                NotifyPropertyChanged("DHCPServerEnable");
            }
        }

        #endregion

        #region 创建销毁函数

        /// <summary>
        /// With a null detector the constructor returns before creating commands, lists or the
        /// proxy, so all of them stay null. Otherwise its steps run in order: commands, then option
        /// lists and current values, then the product-specific layout, and last the channel
        /// database and authority bit, which later reloads use.
        /// </summary>
        public WifiPageVM(System.Windows.FrameworkElement uiUser, Detector detector)
        {
            if (detector == null)
                return;

            UIUser = uiUser;
            Instance = detector;

            sdkInvokeProxy = new SDKInvokeProxy(Instance, new Shell(System.Windows.Application.Current.MainWindow));
            #region 创建命令
            this.ReadWifiConfig = new DelegateCommand(OnReadWifiConfig);       // 读取AP配置命令
            this.WriteWifiConfig = new DelegateCommand(OnWriteWifiConfig);     // 设置AP配置命令
            this.ReadWifiChannel = new DelegateCommand(OnReadWifiChannel);
            this.ReadWifiStatus = new DelegateCommand(OnReadWifiStatus);       // 读取Wifi状态命令
            this.ScanWifiNetWork = new DelegateCommand(OnScanWifiNetWork);     // 更新命令
            this.AddClient = new DelegateCommand(OnAddClient);                 // 增加AP
            this.DelClient = new DelegateCommand(OnDelClient);                 // 删除AP
            this.UpClient = new DelegateCommand(OnUpClient);                   // 上移AP
            this.DownClient = new DelegateCommand(OnDownClient);               // 下移AP
            this.SelectClient = new DelegateCommand(OnSelectClient);           // 选中AP

            #endregion


            LANIPCfgVisible = true;
            UIViewEnabled = true;

            this.WiFiEnaDelayTime = 30;// 30s 延迟 
            WifiNetWorkList = new ObservableCollection<WirelessNetwork>();
            // SwitchList has to be loaded before InitParam and ResetClientAP, because SetCurrentAP
            // looks CurWiFiEna up in it and InitNetworkCfg falls back to its first item.
            SwitchList = SDKEnumCollector.LoadParam("Enm_Switch");

            // InitParam builds the option lists and reads the AP, clients and status;
            // ResetClientAP then rereads the AP and clients and adds the network fields. Both run
            // before LoadCountryChannelDB, so bCountryCodeSuportDataBase is still false here and
            // this first filtering uses WifiChannelTable; the database path applies only on later
            // reloads.
            InitParam();
            ResetClientAP();


            #region 选择Wifi参数可视化界面
            // Chooses visible panels and captions from Prop_Attr_UROM_ProductNo, while
            // SupportWifiEnableSetting and SupportWifiTransmitPowerSetting read
            // Prop_Cfg_ProductNo. Flags a case leaves unassigned keep their field defaults, mostly
            // false, while LANIPCfgVisible keeps the true set above.
            switch ((Enm_ProdType)Instance.Prop_Attr_UROM_ProductNo)
            {
                case Enm_ProdType.__IDETECTOR_WS_3025V_A1_R06_LPC_SP:  //$/TA
                case Enm_ProdType.__IDETECTOR_CW_DG45L_R06_LPC_SP:  //$/RA                          
                    WiFiDHCPBoxVisible = false;
                    WiFiDHCPLblVisible = false;
                    NetCfgStackVisible = true;
                    IPConfigVisible = true;
                    DHCPConfigVisible = false;
                    WLANIPCfgVisible = false;
                    ReadWifiChannelVisible = true;
                     
                    ReadParamCfgContent = "Read Network Config";
                    WriteParamCfgContent = "Write Network Config";
                    break;

                //WA7308 和WA6 7 三代机 ，以太网
                case Enm_ProdType.__IDETECTOR_WS_WA7_R06_WA_SP:   //WA6
                case Enm_ProdType.__IDETECTOR_WS_WA7308_R06_WA_SP:  //WA7

                    //CW                   
                case Enm_ProdType.__IDETECTOR_CW_D6_R06_LPC_SP:  //$LA
                    // These product cases and the two above give the same network-config layout;
                    // the WA6 and WA7 labels fall through into this block.
                    WiFiDHCPBoxVisible = false;
                    WiFiDHCPLblVisible = false;
                    NetCfgStackVisible = true;
                    IPConfigVisible = true;
                    DHCPConfigVisible = false;
                    WLANIPCfgVisible = false;
                    ReadWifiChannelVisible = true;
                    ReadParamCfgContent = "Read Network Config";
                    WriteParamCfgContent = "Write Network Config";
                    break;

                case Enm_ProdType.__IDETECTOR_WS_5013C_R06_WG_SP: //5014C
                case Enm_ProdType.__IDETECTOR_WS_5013B_R06_WG_SP: //5014B
                case Enm_ProdType.__IDETECTOR_WS_5013_R06_WG_SP: //5014A          
                    // Same network layout as the cases above, but without the read-channel button.
                    WiFiDHCPBoxVisible = false;
                    WiFiDHCPLblVisible = false;
                    NetCfgStackVisible = true;
                    IPConfigVisible = true;
                    DHCPConfigVisible = false;
                    WLANIPCfgVisible = false;
                    ReadParamCfgContent = "Read Network Config";
                    WriteParamCfgContent = "Write Network Config";
                    break;
                
                case Enm_ProdType.__IDETECTOR_WS_LA_R06_WG_SP:   //LA  SHADOW双机芯
                case Enm_ProdType.__IDETECTOR_CW_SHADOW_R06_WG_SP://跟狗出来的文件不同，狗是N2268系列，文件名写的是SHADOW
                case Enm_ProdType.__IDETECTOR_CW_R1_R06_WG_SP:  //R1                                                          
                case Enm_ProdType.__IDETECTOR_WS_WB_R06_WG_SP:    // 增加WB机型(原222) 
                case Enm_ProdType.__IDETECTOR_CW_CW3DP_R06_WL_SP:
                case Enm_ProdType.__IDETECTOR_CW_ICW2DPW_R06_WL_SP:     //ICW2DPW  表示DL43W
                    // These products also show the Wi-Fi switch, which makes WriteNetworkCfg write
                    // the switch and its delay time as well.
                    WiFiDHCPBoxVisible = false;
                    WiFiDHCPLblVisible = false;
                    NetCfgStackVisible = true;
                    WifiEnableVisible = true; //可视化WIFI开关
                    IPConfigVisible = true;
                    DHCPConfigVisible = false;
                    WLANIPCfgVisible = false;
                    ReadParamCfgContent = "Read Network Config";
                    WriteParamCfgContent = "Write Network Config";
                    break;
                case Enm_ProdType.__IDETECTOR_WS_5014_R06_WA_PH7: //WA7A
                    // The only case that shows the WLAN IP box and hides the LAN one.
                    // WriteNetworkCfg writes attribute 5501 only when WLANIPCfgVisible is set,
                    // while it writes attribute 5500 for every product.
                    WiFiDHCPBoxVisible = false;
                    WiFiDHCPLblVisible = false;
                    NetCfgStackVisible = true;
                    IPConfigVisible = true;
                    DHCPConfigVisible = false;
                    WLANIPCfgVisible = true;
                    LANIPCfgVisible = false;
                    ReadParamCfgContent = "Read Network Config";
                    WriteParamCfgContent = "Write Network Config";
                    break;

                case Enm_ProdType.__IDETECTOR_WS_5014_R06_WL_SP: //WL7 增加5014_R06_WL
                    // Wi-Fi layout that shows the network stack and the switch, while
                    // IPConfigVisible and the other network flags stay at their false defaults.
                    WiFiMargin = "80,0,0,0";
                    ReadParamCfgContent = "Read WiFi Config";
                    WriteParamCfgContent = "Write WiFi Config";
                    NetCfgStackVisible = true;
                    WifiEnableVisible = true; //可视化WIFI开关
                    break;
                //SA5机型增加5 GHz带宽配置
                case Enm_ProdType.__IDETECTOR_WS_5014A_R06_WM_C7:
                    // Hides the network stack but shows the read-channel button.
                    WiFiMargin = "80,0,0,0";
                    ReadParamCfgContent = "Read WiFi Config";
                    WriteParamCfgContent = "Write WiFi Config";
                    NetCfgStackVisible = false;
                    ReadWifiChannelVisible = true;
                    break;
                //双5G配置, 关闭5G网络配置页区域内容
                default:
                    WiFiMargin = "80,0,0,0";
                    ReadParamCfgContent = "Read WiFi Config";
                    WriteParamCfgContent = "Write WiFi Config";
                    NetCfgStackVisible = false;
                    break;
            }
            #endregion
            // LoadCountryChannelDB sets bCountryCodeSuportDataBase from whether the channel file
            // loads; the ini switch is combined with it below.
            LoadCountryChannelDB();

            // The ini file name is appended straight to Prop_Attr_WorkDir, so that value must end
            // with a path separator. GetPrivateProfileInt returns the default 0 when the file,
            // section or key is missing, and 0 turns the database off.
            string ini_path = Instance.Prop_Attr_WorkDir  + "iDetectorConfig.ini";
            uint COUNTRY_CODE_DB_EN = IniParser.GetPrivateProfileInt("WorkFlow", "CountryCodeDataBase_Enable", 0, ini_path);
            // A failed load or a switch other than 1 disables letter-code entry. Once the flag is
            // cleared here, every later channel lookup goes straight to WifiChannelTable.
            if (COUNTRY_CODE_DB_EN != 1 || !bCountryCodeSuportDataBase)    // 组合判断(工作目录下无码表文件)， 和配置文件是否开启开关)
            {
                CountryCodeEnable = false;

                txtCountryCodeVisible = false;
                lblCountryCodeVisible = false;
                bCountryCodeSuportDataBase = false;//单独加开关，下次就不用在跑该函数，直接跳过
	        }
            else
            {
                txtCountryCodeVisible = true;
                lblCountryCodeVisible = true;
		    }

            // bAuthorityFactory is true when bit 16384 of Prop_Attr_Authority is set; only
            // SupportWifiTransmitPowerSetting reads it.
            bAuthorityFactory = (0 != (Instance.Prop_Attr_Authority & 16384));

        
        }

 
        /// <summary>
        /// Must be called for command replies to reach the page. It also rereads the AP, client and
        /// network fields so the page reflects the detector when shown, and it enables the view
        /// when Prop_Attr_State is 1.
        /// </summary>
        public void RegisterCallback()
        {
            Instance.SdkCallbackEvent += new SdkCallbackEventHandler(this.OnSdkCallback);

            ResetClientAP();

            //如果探测器已链接，则允许激活页面
            if (1 == Instance.Prop_Attr_State)
            {
                UIViewEnabled = true;
               
            }
        }

        public void UnRegisterCallback()
        {
            // Removal works with a new delegate instance because delegates with the same target
            // and method compare equal.
            Instance.SdkCallbackEvent -= new SdkCallbackEventHandler(OnSdkCallback);
        }
        #endregion

        #region 命令函数

        /// <summary>
        /// 读取配置参数命令
        /// </summary>
        /// <param name="obj"></param>
        private void OnReadWifiConfig(object obj)
        {
            
            // The reply arrives as callback event 4 with nParam1 2024, which reloads the AP,
            // client and network fields and then the channel list; the invoke's return value is
            // not checked.
            sdkInvokeProxy.Invoke(2024);

        }


        private void OnReadWifiChannel(object obj)
        {
            // Its reply, event 4 with nParam1 4009, only rebuilds the channel list through
            // UpdateCountryChannels.
            sdkInvokeProxy.Invoke(4009);

        }
        /// <summary>
        /// 写入配置参数
        /// </summary>
        /// <param name="obj"></param>
        private void OnWriteWifiConfig(object obj)
        {

            // AP fields and clients are written first, then network settings. The first nonzero
            // code shows the error and stops, so invoke 2023 is sent only after both succeed;
            // attributes written before a failure stay written.
            int nRet = WriteWifiParams();
            
            if (nRet != 0)
            {
                Shell.ShowMessageOwnerByMainwindow("Failed! Err = " + ErrorHelper.GetErrorDesp(nRet));
                return;
            }
            nRet = WriteNetworkCfg();
            if (nRet != 0)
            {
                Shell.ShowMessageOwnerByMainwindow("Failed! Err = " + ErrorHelper.GetErrorDesp(nRet));
                return;
            }
                
            sdkInvokeProxy.Invoke(2023);

        }

        /// <summary>
        /// 读取Wifi状态参数
        /// </summary>
        /// <param name="obj"></param>
        private void OnReadWifiStatus(object obj)
        {
            // The reply, event 4 with nParam1 2021, rebuilds WifiStatus through InitWifiStatus.
            sdkInvokeProxy.Invoke(2021);
        }

        /// <summary>
        /// 扫描SSID
        /// </summary>
        /// <param name="obj"></param>
        private void OnScanWifiNetWork(object obj)
        {
            // The page is disabled only when the invoke returns 1. The scan list arrives as event
            // 13, and event 4 or 5 enables the page again.
            if (1 == sdkInvokeProxy.Invoke(2022))
                UIViewEnabled = false;
        }

        /// <summary>
        /// 添加AP
        /// </summary>
        /// <param name="obj"></param>
        private void OnAddClient(object obj)
        {
            // ClientCount caps the list at 10 entries. A new client is appended only when the
            // dialog reports Result; it is not selected, and it reaches the detector only through
            // the write command.
            if (ClientCount == WifiClientList.Count)
            {
                Shell.ShowMessageOwnerByMainwindow("Client item is full!");
                return;
            }

            #region 以下代码弹参数编辑框并将数据保存到CurWifiClient

            AddWifiClientWnd addDlg = new AddWifiClientWnd();
            addDlg.ShowDialog();

            if (addDlg.Result)
            {
                this.WifiClientList.Add(new WifiClientParam() { SSID = addDlg.SSID, Key = addDlg.Key });
            } 
            #endregion
        }

        /// <summary>
        /// 删除AP
        /// </summary>
        /// <param name="obj"></param>
        private void OnDelClient(object obj)
        {
            int i;
            int sel;

            if (CurWifiClient == null)
                return;

            // Refusing below two entries keeps at least one client after the removal, so the index
            // arithmetic below has an item to land on.
            if (WifiClientList.Count < 2)
            {
                Shell.ShowMessageOwnerByMainwindow("Client cannot be empty!");
                return;
            }

            i = WifiClientList.IndexOf(CurWifiClient);
            WifiClientList.RemoveAt(i);

            if (WifiClientList.Count == 0)
                return;

            WifiClientParam newClient;
            // After index i is removed, the selected index (attribute 4511) is corrected and the
            // client at the new index reselected. With [A,B,C,D] and sel 2 (C): deleting A gives i
            // 0 < 2, so sel becomes 1 and C is reselected there; deleting C gives sel = 3 - 1 = 2,
            // which selects D, now last; deleting D leaves sel 2 and reselects C without writing
            // 4511.
            sel = Instance.Prop_Attr_Wifi_Client_CurrentSel_W;

            if (i < sel)
            {
                // 如果删除的wifi 在已经选择wifi 之前， 需要修改已选wifi 
                sel--;
                newClient = WifiClientList[Instance.Prop_Attr_Wifi_Client_CurrentSel_W - 1];
                SdkInterface.SetAttr(Instance.ID, 4511, sel);
            }
            else if (i == sel)
            {
                sel = WifiClientList.Count - 1;
                SdkInterface.SetAttr(Instance.ID, 4511, sel);
            }
            newClient = WifiClientList[sel];
            UpdateSelectedClient(newClient);
        }

        /// <summary>
        /// Moves the selected flag from the previous item to newclient, which must not be null, and
        /// colours it. It gets NormalColor when it Equals UsingClient and WarningColor otherwise,
        /// so a choice that differs from the detector's selection at the last InitClient stands
        /// out.
        /// </summary>
        private void UpdateSelectedClient(WifiClientParam newclient)
        {
            if (LastSelectClient != null)
                LastSelectClient.SelectedFlag = false;
            LastSelectClient = newclient;
            LastSelectClient.SelectedFlag = true;
            if (LastSelectClient.Equals(UsingClient))
            {
                LastSelectClient.BKColor = NormalColor;
            }
            else
            {
                LastSelectClient.BKColor = WarningColor;
            }
        }

        /// <summary>
        /// Public mouse handler for the client list, called by the view rather than through a
        /// command. It edits the current item's SSID and Key in place and leaves the selection and
        /// attribute 4511 unchanged; the changes reach the detector only on the next write.
        /// </summary>
        public void OnDBClickClient(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (CurWifiClient == null)
                return;

            AddWifiClientWnd addDlg = new AddWifiClientWnd(CurWifiClient.SSID,CurWifiClient.Key);
            addDlg.ShowDialog();

            if (addDlg.Result)
            {
                this.CurWifiClient.SSID = addDlg.SSID;
                this.CurWifiClient.Key = addDlg.Key;
            }
        }

        /// <summary>
        /// AP上移
        /// </summary>
        /// <param name="obj"></param>
        private void OnUpClient(object obj)
        {
            if (CurWifiClient == null)
                return;
            if (null==Instance)
                return;
            int i = WifiClientList.IndexOf(CurWifiClient);
            // Both flags come from Prop_Attr_Wifi_Client_CurrentSel_W before anything is written.
            // With [A,B,C] and selection 1 (B): moving C up (i 2) finds the item above selected,
            // writes 4511 = 2 and then swaps, so B keeps the selection at its new place. Moving B
            // up (i 1) swaps, writes 4511 = 0 and reselects B. At i 0 nothing happens.
            bool bTargetIsSelected = ( i==Instance.Prop_Attr_Wifi_Client_CurrentSel_W);
            bool bCurrentIsSelected = (i-1==Instance.Prop_Attr_Wifi_Client_CurrentSel_W);
            if (i > 0)
            {
                if (bCurrentIsSelected)
                {
                    SdkInterface.SetAttr(Instance.ID, 4511, i);
                }
                WifiClientList.Move(i, i - 1);
                if (bTargetIsSelected)
                {
                    SdkInterface.SetAttr(Instance.ID, 4511, WifiClientList.IndexOf(CurWifiClient));
                    UpdateSelectedClient(CurWifiClient);
                }
            }
        }


        /// <summary>
        /// AP下移
        /// </summary>
        /// <param name="obj"></param>
        private void OnDownClient(object obj)
        {
            if (CurWifiClient == null)
                return;
            if (null == Instance)
                return;
            int i = WifiClientList.IndexOf(CurWifiClient);
            // Mirror of OnUpClient. With [A,B,C] and selection 1 (B): moving A down writes 4511 =
            // 0 before the swap, as B moves to index 0. Moving B down swaps, writes 4511 = 2 and
            // reselects B. The last item does not move.
            bool bTargetIsSelected = (i == Instance.Prop_Attr_Wifi_Client_CurrentSel_W);
            bool bCurrentIsSelected = (i + 1 == Instance.Prop_Attr_Wifi_Client_CurrentSel_W);
            if (i < WifiClientList.Count - 1)
            {
                if (bCurrentIsSelected)
                {
                    SdkInterface.SetAttr(Instance.ID, 4511, i);
                }
                WifiClientList.Move(i, i + 1);
               
                if (bTargetIsSelected)
                {
                    SdkInterface.SetAttr(Instance.ID, 4511, WifiClientList.IndexOf(CurWifiClient));
                    UpdateSelectedClient(CurWifiClient);
                }
            }
        }

        /// <summary>
        /// 将当前选择的client作为当前的client
        /// </summary>
        /// <param name="obj"></param>
        private void OnSelectClient(object obj)
        {
            if (CurWifiClient == null)
                return;
            if (null == Instance)
                return;
 
            // Selecting a client writes its index straight to attribute 4511 rather than waiting
            // for the write command, then updates the highlight.
            SdkInterface.SetAttr(Instance.ID, 4511, WifiClientList.IndexOf(CurWifiClient));
            UpdateSelectedClient(CurWifiClient);
        }

        #endregion
        #region 成员方法
        /// <summary>
        /// Marks the database usable first, then clears the flag on any failure: ChangeLoadPath
        /// returning false for the detector path, an exception outside the inner handlers, or
        /// Loaded() reporting false at the end. When the first ChangeLoadPath throws, the
        /// work-directory path is tried with its errors ignored, and Loaded() decides.
        /// </summary>
        private void LoadCountryChannelDB()
        {
            try
            {
                bCountryCodeSuportDataBase = true;
                CountryCodeChannelProxy = CountryChannelsDatabaseSingleton.Instance; 
                try
                {
                    if (!CountryCodeChannelProxy.ChangeLoadPath(Instance.Prop_Attr_WorkDir + WifiChannelLoader.WIFI_CHANNEL_IN_DETECTOR))
                        bCountryCodeSuportDataBase = false;
                }
                catch (Exception)
                {

                    //如果singleton的静态变量已经加载，则不能修改Path，因此会跑进exception
                    //那么如果探测器下的路径不支持，则进一步转到工作目录下
                    try
                    {
                        CountryCodeChannelProxy.ChangeLoadPath(Instance.Prop_Attr_WorkDir + WifiChannelLoader.WIFI_CHANNEL_IN_WORKDIR);
                    }
                    catch (Exception)
                    {

                    }
                } 
            }
            catch (Exception ex)
            {
                // Logs the inner exception's message when one exists, otherwise the exception's
                // own message.
                Log.Instance().Write("Load Run Path DataBase File Error:{0}", (ex.InnerException ?? ex).Message);
                bCountryCodeSuportDataBase = false;
                return;
            }
            if (!CountryCodeChannelProxy.Loaded())
                bCountryCodeSuportDataBase = false;
        }


        #region 读取探测器参数方法
        /// <summary>
        /// The order matters: InitAP creates the option lists that SetCurrentAP looks items up in,
        /// and WifiChannelList must exist before the selection setters can filter.
        /// </summary>
        private void InitParam()
        {
            InitAP();
            SetCurrentAP();
            InitClient();
            InitWifiStatus();
        }

        /// <summary>
        /// Each SwitchList item is compared with three detector values, and matching items are
        /// assigned. A value with no match falls back to the first item, which requires SwitchList
        /// to be non-empty. The fallback applies only while a field is still null, so on later
        /// calls an unmatched value leaves the previous choice in place.
        /// </summary>
        private void InitNetworkCfg()
        {
            PanelAPIP = Instance.Prop_Attr_Network_WLAN_IP_Addr;  //热点ip
            PanelLanIP = Instance.Prop_Attr_Network_LAN_IP_Addr;  //以太网口ip
            
            foreach (EnumDisplayItem e in SwitchList)
            {
                if (e.Val == Instance.Prop_Attr_Network_WLAN_DHCPEnable)
                    CurWlanDHCPEna = e;
                if (e.Val == Instance.Prop_Attr_Network_LAN_DHCPEnable)
                    CurLanDHCPEna = e;
                if (e.Val == Instance.Prop_Attr_Wifi_Enable)
                    CurWiFiEna = e;
            }

            if (CurWlanDHCPEna == null)
                CurWlanDHCPEna = SwitchList[0];
            if (CurLanDHCPEna == null)
                CurLanDHCPEna = SwitchList[0];
            if (CurWiFiEna == null)
                CurWiFiEna = SwitchList[0];

            WiFiEnaDelayTime = Instance.Prop_Attr_Wifi_EnableDelayTime;
        }


        /// <summary>
        /// 同LINXWLIP读取方式，通过Sdk接口读取探测器类的代理属性，来初始化页面上的参数
        /// </summary>
        private void InitAP()
        {
            // Loads every option list from its enum. It runs once, through InitParam in the
            // constructor, so later reloads reuse these collections and change only the
            // selections.
            if (Instance == null)
                return;
          
            #region 从探测器中获取数据初始化
            WifiSecurityList = SDKEnumCollector.LoadParam("Enm_Wifi_Security");
            WifiFreqList = SDKEnumCollector.LoadParam("Enm_Wifi_Frequency");
            WifiCountryList = SDKEnumCollector.LoadParam("Enm_Wifi_CountryCode");
            WifiBandList = SDKEnumCollector.LoadParam("Enm_Wifi_BandWidth");
            WifiChannelList = new ObservableCollection<EnumDisplayItem>();
            TempWifiChannelList = SDKEnumCollector.LoadParam("Enm_Wifi_Channel");
            Wifi5GTxPowerList = SDKEnumCollector.LoadParam("Enm_Wifi_TransmitPower");

           

            #endregion



        }

        /// <summary>
        /// Finds the enum value whose member name ends in the given two characters. The comparison
        /// is case-sensitive, the first match in Enum.GetValues order wins and -1 means none
        /// matched. SetCurrentAP passes the result to SDKEnumCollector.GetItem.
        /// </summary>
        private int Letter2Enm(string CountryCode)
        {
            //可以直接通过Enum内部函数传入整型的值得到文本名，但通过下面办法，减少enum修改带来的隐患
            foreach (int i in Enum.GetValues(typeof(Enm_Wifi_CountryCode)))
            {
                string name = Enum.GetName(typeof(Enm_Wifi_CountryCode), i);
                if (name.Substring(name.Length-2) == CountryCode)
                {
                    return i;
                }
            }
            //如果不成功，返回-1，方便
            return -1;
        }

        /// <summary>
        /// Reverse of Letter2Enm: returns the last two characters of the member name for the given
        /// value, or an empty string when no member has that value.
        /// </summary>
        private string Enm2Letter(int CountryCode)
        {
            foreach (int i in Enum.GetValues(typeof(Enm_Wifi_CountryCode)))
            {
                if (i == CountryCode)
                {
                    string name = Enum.GetName(typeof(Enm_Wifi_CountryCode), i);
                    return name.Substring(name.Length - 2);
                }
            }
            return "";
        }

        /// <summary>
        /// 指定特定的国家开放码输入,只能在65535这种需要外部配置的情况下，文本框才使能输入,并读取文本文件看是否有扩展名，没有则不能输入，可以下拉
        /// </summary>
        private void SetCountryCodeByLetterEnable( )
        {
            if (CurWifiCountry!=null && CurWifiCountry.Val == 65535 && bCountryCodeSuportDataBase)
            {
                CountryCodeReadOnly = false;
                CountryCodeEnable = true;
            }
            else
            {
                CountryCodeReadOnly = true;
                CountryCodeEnable = false;
                if (CurWifiCountry != null)//更新为查表模式下需要的国家枚举值
                    CurCountryCodeLetter = Enm2Letter(CurWifiCountry.Val);
            }
        }


        /// <summary>
        /// 根据国家/2.4G/5G/20/40来过滤周边环境的可用信道
        /// </summary>
        private void FilterWifiChanelList()
        {
            // Nothing happens until every input is set and WifiChannelList exists; during
            // SetCurrentAP this means the filter first does real work when the band is assigned.
            if (CurWifiCountry == null || CurWifiFreq == null || CurWifiBand == null || WifiChannelList == null)
                return;

            // The power controls switch to visible only once. CurWifiPower is read from
            // Prop_Attr_Wifi_AP_5GTransmitPower_W only on that switch, so later filter runs keep
            // the user's power choice while the controls stay visible.
            if (SupportWifiTransmitPowerSetting())
            {
                if (!(lblWifiPowerVisible && boxWifiPowerVisible))
                {
                    lblWifiPowerVisible = true;
                    boxWifiPowerVisible = true;
                    //UI显示选择通过属性值
                    CurWifiPower = SDKEnumCollector.GetItem(Wifi5GTxPowerList, Instance.Prop_Attr_Wifi_AP_5GTransmitPower_W);
                }

            }
            else
            {
                lblWifiPowerVisible = false;
                boxWifiPowerVisible = false;
            }

            #region 通道列表读取和配置限值 方式 1. 自定义csv+条件扩展
            // The 65535 country with the database reads a comma-separated channel string for the
            // letter code, frequency and band; every other country uses the built-in
            // WifiChannelTable.
            if (65535 == CurWifiCountry.Val && bCountryCodeSuportDataBase)      // 如果配置为标准码，则直接表通过查无名枚举表
            {

                try
                {
                    string channelin = CountryCodeChannelProxy.GetChannel(CurCountryCodeLetter, (Enm_Wifi_Frequency)CurWifiFreq.Val, (Enm_Wifi_BandWidth)CurWifiBand.Val);
                    // Example: "36,40,44" splits into three entries, and the loop keeps the
                    // TempWifiChannelList items whose Val is 36, 40 or 44, in that list's order.
                    // An empty string splits into one empty entry and takes the else branch. An
                    // entry Convert.ToInt32 cannot parse throws, and the catch empties the list.
                    string[] numchan = channelin.Split(new char[]{','});
                    if (numchan.Length > 0 && numchan[0] != "" )
                    {
                        WifiChannelList.Clear();
                        foreach( EnumDisplayItem e in TempWifiChannelList)
                        {
                            foreach (string c in numchan)
                                if (System.Convert.ToInt32(c)==e.Val)
                                    WifiChannelList.Add(e);
                        }
                        // The current channel is looked up by the detector's stored
                        // Prop_Attr_Wifi_AP_ChannelSel, not the previous choice, so each rerun
                        // that finds channels resets the channel shown.
                        if (WifiChannelList.Count>0)
                            CurWifiChannel = SDKEnumCollector.GetItem(WifiChannelList, Instance.Prop_Attr_Wifi_AP_ChannelSel);
                    }
                    else
                    {
                        WifiChannelList.Clear();
                        CurWifiChannel = SDKEnumCollector.GetItem(WifiChannelList, Instance.Prop_Attr_Wifi_AP_ChannelSel);
                    }          
                }
                catch (Exception ex)
                {
                    Log.Instance().Write("Load DataBase Channel Error:{0}", ex.Message);
                    WifiChannelList.Clear();
                    CurWifiChannel = SDKEnumCollector.GetItem(WifiChannelList, Instance.Prop_Attr_Wifi_AP_ChannelSel);
                }      
            #endregion  
            
            }
            else //通过内部写的查表函数，得到值
            {
                int[] ch=WifiChannelTable.GetValidChannelList((Enm_Wifi_CountryCode)CurWifiCountry.Val, (Enm_Wifi_Frequency)CurWifiFreq.Val, (Enm_Wifi_BandWidth)CurWifiBand.Val);
                WifiChannelList.Clear();
                if (ch == null) // 如果国家配置位为"无限制"，则通道选项为空
                {
                    CurWifiChannel = SDKEnumCollector.GetItem(WifiChannelList, Instance.Prop_Attr_Wifi_AP_ChannelSel);
                        
                }
                else
                {
                    // Only items of TempWifiChannelList whose Val the table array contains are
                    // kept, in that list's order.
                    foreach (EnumDisplayItem e in TempWifiChannelList)
                    {
                        if (ch.Contains(e.Val))
                            WifiChannelList.Add(e);
                    }
                    if (WifiChannelList.Count>0)
                        CurWifiChannel = SDKEnumCollector.GetItem(WifiChannelList, Instance.Prop_Attr_Wifi_AP_ChannelSel); 
                }
            }
        }



        /// <summary>
        /// 从当前探测器中读取WifiClient的参数, 如果client数据改变, 则需要重新初始化client.
        /// </summary>
        private void InitClient()
        {
            // Rebuilds the client list from the detector through WifiClient.LoadParam. After the
            // first call it reuses the same collection, so bindings stay attached.
            if (Instance == null)
                return;
            if (WifiClientList == null)
            {
                WifiClientList = new ObservableCollection<WifiClientParam>();
            }
            else
                WifiClientList.Clear();

            //keep parameter and client UI synchronized
            WifiClient.LoadParam(WifiClientList, Instance);
            // The reloaded page drops a selection not yet written, as it drops the list's edits.
            SdkInterface.SetAttr(Instance.ID, 4511, Instance.Prop_Attr_Wifi_Client_CurrentSel);

            // A stored index below the count selects that item and flags it directly, so no
            // background colour is set here. An index out of range leaves CurWifiClient and
            // LastSelectClient as they were.
            if (Instance.Prop_Attr_Wifi_Client_CurrentSel < WifiClientList.Count)
            {
                CurWifiClient = WifiClientList[Instance.Prop_Attr_Wifi_Client_CurrentSel];
                CurWifiClient.SelectedFlag = true;
                LastSelectClient = CurWifiClient;
            }
            if (CurWifiClient == null)
                return;
            // UsingClient is a separate object that receives copies of the SSID and Key. Later
            // edits to list items leave it unchanged, so UpdateSelectedClient compares against the
            // detector's selection.
            if (UsingClient == null)
                UsingClient = new WifiClientParam();
            UsingClient.SSID = CurWifiClient.SSID;
            UsingClient.Key = CurWifiClient.Key;
        }

        /// <summary>
        /// 初始化Wifi状态条目
        /// </summary>
        private void InitWifiStatus()
        {
            if (Instance == null)
                return;
          
            // The interface shown is the text after the last underscore of the
            // Enm_NetworkInterface item's label. Example: "a_b_WLAN" gives index 4 and "WLAN". A
            // label without an underscore gives index 0 and is kept whole, as is a label ending in
            // an underscore, where index equals the length.
            ObservableCollection<EnumDisplayItem> ifTypeList = SDKEnumCollector.LoadParam("Enm_NetworkInterface");
            EnumDisplayItem curItem = SDKEnumCollector.GetItem(ifTypeList, Instance.Prop_Attr_NetworkInterface);

            string curInterface = curItem.Label;
            int index = curItem.Label.LastIndexOf("_") + 1;  // 找到最后一个标题分隔符
            if (index < curItem.Label.Length)
            {
                curInterface = curItem.Label.Remove(0, index);    // 删除前面的字符a/w/c/e;
            }
            // Tab and CRLF separators lay the status out as label and value columns in one text
            // block.
            WifiStatus = "Interface:\t" + curInterface +
                "\r\nLinkedAP:\t" + Instance.Prop_Attr_WifiStatu_LinkedAP +
                "\r\nBand:\t\t" + Instance.Prop_Attr_WifiStatu_WorkingBand.ToString() +
                "\r\nSignalIntensity:\t" + Instance.Prop_Attr_WifiStatu_WorkingSignalIntensity.ToString() +
                "\r\nLinkQuality:\t" + Instance.Prop_Attr_WifiStatu_WorkingLinkQuality.ToString() +
                "\r\nTxPower:\t" + Instance.Prop_Attr_WifiStatu_WorkingTxPower.ToString();
                
        }
        #endregion

        #region 写入探测器参数方法

        /// <summary>
        /// 配置无线网络参数
        /// </summary>
        /// <returns>成功 = 0, 非0表示失败</returns>
        private int WriteNetworkCfg()
        {

            
            // With no detector, an Enm_AttrId value cast to int is returned as the failure code.
            // Writes run WLAN IP, LAN IP, DHCP, then Wi-Fi switch and delay, each behind its
            // visibility flag except the LAN IP. The first nonzero result is returned at once, and
            // earlier writes stay applied.
            if (Instance == null)
                return (int)Enm_AttrId.ATTRID_RW_START;

            int nRet = 0;
            
            //热点IP 
            if (WLANIPCfgVisible)
            {
                nRet = SdkInterface.SetAttr(Instance.ID, 5501, PanelAPIP);
                if (nRet != 0)
                    return nRet;
	       }

            // 以太网IP
            nRet = SdkInterface.SetAttr(Instance.ID, 5500, PanelLanIP);
            if (nRet != 0)
                return nRet;
            

            //DHCP
            if (DHCPConfigVisible)
            {
                nRet = SdkInterface.SetAttr(Instance.ID, 5698, CurWlanDHCPEna.Val);
                if (nRet != 0)
                    return nRet;
                nRet = SdkInterface.SetAttr(Instance.ID, 5699, CurLanDHCPEna.Val);
                if (nRet != 0)
                    return nRet;
            }
            if (WifiEnableVisible)
            {
                // Wifi开关
                nRet = SdkInterface.SetAttr(Instance.ID, 4500, CurWiFiEna.Val);
                if (nRet != 0)
                    return nRet;

                // Wifi开关 延迟时间
                nRet = SdkInterface.SetAttr(Instance.ID, 4540, WiFiEnaDelayTime);
                if (nRet != 0)
                    return nRet;
            }
            

            return nRet;
        }


        /// <summary>
        /// Rereads the AP settings, clients and network fields without reloading option lists; the
        /// constructor, RegisterCallback and the reply to invoke 2024 use it.
        /// </summary>
        private void ResetClientAP()
        {
            SetCurrentAP();
            InitClient();
            InitNetworkCfg();
        }


        /// <summary>
        /// Each selection is looked up with SDKEnumCollector.GetItem in the lists InitAP loaded.
        /// CurWifiCountry's setter may reset CurCountryCodeLetter from the enum name, and the
        /// detector's letter overwrites it after the band is set; each step reruns the filter.
        /// CurWifiCountry.Val is read without a null check, so the country lookup must find an
        /// item.
        /// </summary>
        private void SetCurrentAP()
        {
            if (Instance == null)
                return;

            APModeEnable = Instance.Prop_Attr_Wifi_AP_ApModeEn > 0 ? true : false;
            ClientModeEnable = !(APModeEnable);
            WifiDHCPServer = Instance.Prop_Attr_Wifi_AP_DhcpServerEn > 0 ? true : false;
    
            CurWifiSecurity = SDKEnumCollector.GetItem(WifiSecurityList, Instance.Prop_Attr_Wifi_AP_SecuritySel);
            CurWifiFreq = SDKEnumCollector.GetItem(WifiFreqList, Instance.Prop_Attr_Wifi_AP_FrequencySel);
            CurWifiCountry = SDKEnumCollector.GetItem(WifiCountryList, Instance.Prop_Attr_Wifi_AP_CountryCode);
            CurWifiBand = SDKEnumCollector.GetItem(WifiBandList, Instance.Prop_Attr_Wifi_AP_BandWidthSel);
          
            WifiSSID = Instance.Prop_Attr_Wifi_AP_SSID;
            WifiKey = Instance.Prop_Attr_Wifi_AP_Key;
            CurCountryCodeLetter = Instance.Prop_Attr_Wifi_AP_CountryCode_ByLetter;
            // When the country is not the 65535 entry, or the channel database is unavailable, a
            // non-empty letter code read from the detector overrides the numeric country, unless it
            // is the code Enm2Letter gives that country (several countries share one, "an" for
            // Japan and Taiwan). An unknown letter maps to -1, and the list lookup then resolves it
            // as it resolves any missing value.
            if (65535 != CurWifiCountry.Val || !bCountryCodeSuportDataBase)
            {
                if (CurCountryCodeLetter.Length > 0 && CurCountryCodeLetter != Enm2Letter(CurWifiCountry.Val))
                {
                    CurWifiCountry = SDKEnumCollector.GetItem(WifiCountryList, Letter2Enm(CurCountryCodeLetter));
                }
            }
           
            // Unlike FilterWifiChanelList, this reads Prop_Attr_Wifi_AP_5GTransmitPower rather
            // than the _W attribute, and it sets the visibility flags on every call.
            if (SupportWifiTransmitPowerSetting())
            {
                CurWifiPower = SDKEnumCollector.GetItem(Wifi5GTxPowerList, Instance.Prop_Attr_Wifi_AP_5GTransmitPower);
                lblWifiPowerVisible = true;
                boxWifiPowerVisible = true;
            }
            else
            {
                lblWifiPowerVisible = false;
                boxWifiPowerVisible = false;
            }

            if (SupportWifiEnableSetting())
            {
                CurWiFiEna = SDKEnumCollector.GetItem(SwitchList, Instance.Prop_Attr_Wifi_Enable);
            }
            
        }

        //写入参数到探测器
        private int WriteWifiParams()
        {
            // All values are gathered before any write. A null current selection therefore throws
            // inside the try and returns ERR_GENERAL_ERROR before the detector is touched. The AP
            // writes then run in list order and stop at the first nonzero result.
            if (Instance == null)
                return ((int)Enm_AttrId.ATTRID_RW_START);

            int nRet = 0;
            List<APWriteParams> writeParamsList = new List<APWriteParams>();
            #region 构建写入属性列表
            try
            {
                writeParamsList.Add(new APWriteParams { AttrWriteID = (int)Enm_AttrId.WIFI_AP_APMODEEN, type = TELMENIA_VAR_TYPE.TELMENIA_VAR_INT32, nValue = APModeEnable ? 1 : 0 });
                writeParamsList.Add(new APWriteParams { AttrWriteID = (int)Enm_AttrId.WIFI_AP_SSID, type = TELMENIA_VAR_TYPE.TELMENIA_VAR_CHAR, strValue = WifiSSID });
                writeParamsList.Add(new APWriteParams { AttrWriteID = (int)Enm_AttrId.WIFI_AP_KEY, type = TELMENIA_VAR_TYPE.TELMENIA_VAR_CHAR, strValue = WifiKey });
                writeParamsList.Add(new APWriteParams { AttrWriteID = (int)Enm_AttrId.WIFI_AP_SECURITYSEL, type = TELMENIA_VAR_TYPE.TELMENIA_VAR_INT32, nValue = CurWifiSecurity.Val });
                writeParamsList.Add(new APWriteParams { AttrWriteID = (int)Enm_AttrId.WIFI_AP_FREQUENCYSEL, type = TELMENIA_VAR_TYPE.TELMENIA_VAR_INT32, nValue = CurWifiFreq.Val });
                writeParamsList.Add(new APWriteParams { AttrWriteID = (int)Enm_AttrId.WIFI_AP_COUNTRYCODE, type = TELMENIA_VAR_TYPE.TELMENIA_VAR_INT32, nValue = CurWifiCountry.Val });
                writeParamsList.Add(new APWriteParams { AttrWriteID = (int)Enm_AttrId.WIFI_AP_BANDWIDTHSEL, type = TELMENIA_VAR_TYPE.TELMENIA_VAR_INT32, nValue = CurWifiBand.Val });
                writeParamsList.Add(new APWriteParams { AttrWriteID = (int)Enm_AttrId.WIFI_AP_CHANNELSEL, type = TELMENIA_VAR_TYPE.TELMENIA_VAR_INT32, nValue = CurWifiChannel.Val });
                writeParamsList.Add(new APWriteParams { AttrWriteID = (int)Enm_AttrId.WIFI_AP_DHCPSERVEREN, type = TELMENIA_VAR_TYPE.TELMENIA_VAR_INT32, nValue = WifiDHCPServer ? 1 : 0 });
                writeParamsList.Add(new APWriteParams { AttrWriteID = (int)Enm_AttrId.WIFI_AP_CCSTRING, type = TELMENIA_VAR_TYPE.TELMENIA_VAR_CHAR, strValue = CurCountryCodeLetter }); 

                // Two entries are optional: transmit power is added only for the product and
                // frequency SupportWifiTransmitPowerSetting accepts, and the Wi-Fi switch only for
                // SupportWifiEnableSetting products.
                if (SupportWifiTransmitPowerSetting())
                {
                    writeParamsList.Add(new APWriteParams { AttrWriteID = (int)Enm_AttrId.WIFI_AP_5GTRANSMITPOWER, type = TELMENIA_VAR_TYPE.TELMENIA_VAR_INT32, nValue = CurWifiPower.Val });
                }
                if (SupportWifiEnableSetting())
                {
                    writeParamsList.Add(new APWriteParams { AttrWriteID = (int)Enm_AttrId.WIFI_ENABLE, type = TELMENIA_VAR_TYPE.TELMENIA_VAR_INT32, nValue = CurWiFiEna.Val });
                }
            }
            catch (Exception)
            {
                return (int)Enm_RetCode.ERR_GENERAL_ERROR;
            }
             
            #endregion

            #region 逐项写入属性值
            foreach (APWriteParams ap in writeParamsList)
            {
                // Each entry goes to the SetAttr overload that matches its declared type, int or
                // string.
                if (ap.type == TELMENIA_VAR_TYPE.TELMENIA_VAR_INT32)
                    nRet = SdkInterface.SetAttr(Instance.ID, ap.AttrWriteID, ap.nValue);
                else if(TELMENIA_VAR_TYPE.TELMENIA_VAR_CHAR==ap.type)
                    nRet = SdkInterface.SetAttr(Instance.ID, ap.AttrWriteID, ap.strValue);

                if (nRet != 0)
                    return nRet;
            }
            #endregion
            #region 逐项写入WIFI CLIENT属性
            // Attribute 4510 first receives the client count. The SSID and Key attribute ids then
            // advance by 2 from their bases for each client, so the third client uses
            // WIFI_CLIENT_SSID_B + 4 and WIFI_CLIENT_KEY_B + 4.
            int baseAttrID_SSID = (int)Enm_AttrId.WIFI_CLIENT_SSID_B;
            int baseAttrID_KEY = (int)Enm_AttrId.WIFI_CLIENT_KEY_B;
            SdkInterface.SetAttr(Instance.ID, 4510, WifiClientList.Count);
            foreach (WifiClientParam e in WifiClientList)
            {
                nRet = SdkInterface.SetAttr(Instance.ID, baseAttrID_SSID, e.SSID);
                if (nRet != 0)
                    return nRet;
                baseAttrID_SSID += 2;

                nRet = SdkInterface.SetAttr(Instance.ID, baseAttrID_KEY, e.Key);
                baseAttrID_KEY += 2;
            if (nRet != 0)
                return nRet;
             }  
	        #endregion
            
            return nRet;
        }
        /// <summary>
        /// 运行auth时才够支持WIFI 发射功率设置
        /// </summary>
        /// <returns></returns>
        private bool SupportWifiTransmitPowerSetting()
        {
            // True only for that one product, with bAuthorityFactory set and the 5G frequency
            // selected, so changing the frequency can toggle the power controls. CurWifiFreq must
            // be set before the call.
            Enm_ProdType type = (Enm_ProdType)Instance.Prop_Cfg_ProductNo;
            if (type == Enm_ProdType.__IDETECTOR_CW_CWWORLDMIRROR_R06_WM_SP && bAuthorityFactory)
            {
                if ((int)Enm_Wifi_Frequency.__Enm_Wifi_Frequency5G == CurWifiFreq.Val) 
                    return true;
            }   
            return false;    
        }

        private bool SupportWifiEnableSetting()
        {
            // Products with a Wi-Fi switch in the AP settings. For them SetCurrentAP reads
            // CurWiFiEna, and WriteWifiParams writes WIFI_ENABLE.
            Enm_ProdType type = (Enm_ProdType)Instance.Prop_Cfg_ProductNo;
            switch (type)
            {
       
                #region 可使用Wifi设置界面，且有WifiEna开关的机型
                case Enm_ProdType.__IDETECTOR_CW_CW3DP_R06_WL_SP:
                case Enm_ProdType.__IDETECTOR_CW_ICW2DPW_R06_WL_SP:
                case Enm_ProdType.__IDETECTOR_WS_5014_R06_WL_SP:    //WL7
                case Enm_ProdType.__IDETECTOR_WS_WB_R06_WG_SP: //WB       
                case Enm_ProdType.__IDETECTOR_CW_R1_R06_WG_SP:  //R1
                case Enm_ProdType.__IDETECTOR_WS_LA_R06_WG_SP:  //LA
                case Enm_ProdType.__IDETECTOR_CW_SHADOW_R06_WG_SP:
                    #endregion   
                return true;
                default:
                    return false;        
            }
        }
        #endregion
        #endregion


        #region SDK接口设计
        #region 数据结构
        /// <summary>
        /// 选择SSID结果体
        /// </summary>
        public class WirelessNetwork
        {
            /// <summary>
            /// One scanned network; both values are kept as the strings from the scan XML.
            /// </summary>
            public String SSID { get; set; }
            public String SignalLevel { get; set; }
        }
        #endregion

        #region API函数

        /// <summary>
        ///  获取SSID列表
        /// </summary>
        /// <param name="xmlData">xml格式数据</param>
        private void ParseWirelessNetworkInfo(string xmlData)
        {
            // Pairs the nth ssid node with the nth signalLevel node and stops at the shorter list;
            // for five names and four levels, four rows result. If either node list is null, the
            // previous results stay, because the list is cleared only after both are read.
            if (xmlData == null)
                return;
            XmlParser xmlParser = new XmlParser();
            xmlParser.LoadXml(xmlData);

            List<string> ssidList = xmlParser.GetNodes("WifiScanList/item/ssid");
            List<string> signalLevelList = xmlParser.GetNodes("WifiScanList/item/signalLevel");

            if (ssidList == null || signalLevelList == null)
                return;
            this.WifiNetWorkList.Clear();
            for (int i = 0; i < ssidList.Count && i < signalLevelList.Count; i++)
            {
                this.WifiNetWorkList.Add(new WirelessNetwork
                {
                    SSID = ssidList[i],
                    SignalLevel = signalLevelList[i]
                });
            }
        }

        
         /// <summary>
         /// Called from inside the callback's dispatcher action, so BeginInvoke queues this rebuild
         /// to run after that action finishes, once ResetClientAP has set the selections. It
         /// repeats the filter's channel logic but leaves the transmit power controls alone, and it
         /// first reapplies the detector load path, ignoring any error.
         /// </summary>
         private void UpdateCountryChannels()
        { 
              UIUser.Dispatcher.BeginInvoke(new Action(() =>
              {                 
                  if (65535 == CurWifiCountry.Val && bCountryCodeSuportDataBase)      // 信道列表配置
                  {
                      #region 通道列表读取和配置限值 方式 1. 自定义csv+条件扩展
                      try
                      {
                          CountryCodeChannelProxy.ChangeLoadPath(Instance.Prop_Attr_WorkDir + "\\" + WifiChannelLoader.WIFI_CHANNEL_IN_DETECTOR);//与变量Instance 绑定
                      }
                      catch (Exception ) { }
                      // As in FilterWifiChanelList, a bad channel string is logged and leaves the
                      // channel list empty.
                      try
                      {
                      string channelin = CountryCodeChannelProxy.GetChannel(CurCountryCodeLetter, (Enm_Wifi_Frequency)CurWifiFreq.Val, (Enm_Wifi_BandWidth)CurWifiBand.Val);
                      string[] numchan = channelin.Split(new char[] { ',' });
                      if (numchan.Length > 0 && numchan[0] != "")
                      {
                          WifiChannelList.Clear();
                          foreach (EnumDisplayItem e in TempWifiChannelList)
                          {
                              foreach (string c in numchan)
                                  if (System.Convert.ToInt32(c) == e.Val)
                                      WifiChannelList.Add(e);
                          }
                          if (WifiChannelList.Count > 0)
                              CurWifiChannel = SDKEnumCollector.GetItem(WifiChannelList, Instance.Prop_Attr_Wifi_AP_ChannelSel);
                      }
                      else
                      {
                          WifiChannelList.Clear();
                          CurWifiChannel = SDKEnumCollector.GetItem(WifiChannelList, Instance.Prop_Attr_Wifi_AP_ChannelSel);
                      }
                      }
                      catch (Exception ex)
                      {
                          Log.Instance().Write("Load DataBase Channel Error:{0}", ex.Message);
                          WifiChannelList.Clear();
                          CurWifiChannel = SDKEnumCollector.GetItem(WifiChannelList, Instance.Prop_Attr_Wifi_AP_ChannelSel);
                      }
                      #endregion
                  }
                  else //通过内部写的查表函数，得到值
                  {
                      int[] ch = WifiChannelTable.GetValidChannelList((Enm_Wifi_CountryCode)CurWifiCountry.Val, (Enm_Wifi_Frequency)CurWifiFreq.Val, (Enm_Wifi_BandWidth)CurWifiBand.Val);
                      WifiChannelList.Clear();
                      if (ch == null) // 如果国家配置位为"无限制"，则通道选项为空
                      {
                          CurWifiChannel = SDKEnumCollector.GetItem(WifiChannelList, Instance.Prop_Attr_Wifi_AP_ChannelSel);

                      }
                      else
                      {
                          foreach (EnumDisplayItem e in TempWifiChannelList)
                          {
                              if (ch.Contains(e.Val))
                                  WifiChannelList.Add(e);
                          }
                          if (WifiChannelList.Count > 0)
                              CurWifiChannel = SDKEnumCollector.GetItem(WifiChannelList, Instance.Prop_Attr_Wifi_AP_ChannelSel);
                      }
                  }
              }));
        
        }
        #endregion

        #region 回调方法

        /// <summary>
        /// For event 4, nParam1 is matched against the invoke numbers the commands send. Event 13
        /// carries the scan list, event 5 only re-enables the page, and other events are ignored.
        /// </summary>
        public void OnSdkCallback(Detector sender, int nEventID, int nEventLevel, string strMsg, int nParam1, int nParam2, int nPtrParamLen, IntPtr pParam)        {
            // SDK callbacks can arrive off the UI thread, so all handling is marshalled to the
            // dispatcher before touching bound collections. The scan reply (event 13) is copied
            // here, while pParam is still valid.
            String xmlData = (13 == nEventID) ? Marshal.PtrToStringAuto(pParam) : null;
            UIUser.Dispatcher.BeginInvoke(new Action(() =>
            {

                switch (nEventID)
                {
                    case 4:
                        switch (nParam1)
                        {
                            case 2024:
                                this.ResetClientAP();
                                UpdateCountryChannels();
                                break;
                            case 2021:
                                this.InitWifiStatus();
                                break;
                            case 4009:
                                UpdateCountryChannels();
                                break;
                            case 2022:
                                break;
                            case 2023:
                                break;
                        }
                        // Every event 4 re-enables the page, including 2022, 2023 and unlisted
                        // nParam1 values.
                        this.UIViewEnabled = true;
                        break;
                    //WIFI列表
                    case 13:
                        // Receives the string copied before the dispatch; for a null pointer that
                        // string is null and the method returns without change.
                        this.ParseWirelessNetworkInfo(xmlData);
                        break;
                    case 5:
                        this.UIViewEnabled = true;
                        break;
                }
             }));
        }

        #endregion
        #endregion
    }
}
