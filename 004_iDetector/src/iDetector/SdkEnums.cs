/*
 * Declares the numbers the application shares with the detector SDK: attribute IDs, return and
 * error codes, command, task and event numbers, [Flags] sets of correction options, and the
 * product numbers of detectors. Each type is an enum, a [Flags] enum or a static class of int
 * constants, so the file only fixes numbers and runs no code. Many enums give one value several
 * names. The same number also recurs with different meanings in different types, so a value means
 * something only within the type it is read through. Compare by value, because the name ToString
 * returns for a shared value is not a stable key.
 */
using System;

namespace iDetector
{
    // Attribute IDs of the detector SDK. Groups: Cfg_ 1xxx (config.ini items), UROM_ 2xxx read /
    // 25xx write, FROM_ 3xxx read / 35xx write (fields of the factory ROM image, other FROM_ 8xxx),
    // Wifi_ 45xx, WifiStatu_ 46xx, Attr_ 5xxx (run time), Network_ 55xx/56xx, Prod_ 1xx (product info).
    public enum Enm_AttrId
    {
        /// <summary>
        /// Product geometry IDs run from 101 to 112, with the dummy top, bottom, left and right
        /// borders at 109 to 112 in that order. No member of this enum is 0, so default(Enm_AttrId)
        /// prints as "0" and matches no attribute.
        /// </summary>
        Attr_Prod_FullWidth = 101,
        Attr_Prod_FullHeight = 102,
        Attr_Prod_PhysicalPixelSize = 103,
        Attr_Prod_PhysicalGateSize = 104,
        Attr_Prod_PhysicalAfeChSize = 105,
        Attr_Prod_PhysicalGateTopEdgeSize = 106,
        Attr_Prod_PhysicalGateBottomEdgeSize = 107,
        Attr_Prod_DriveMode = 108,
        Attr_Prod_DummyTop = 109,
        Attr_Prod_DummyBottom = 110,
        Attr_Prod_DummyLeft = 111,
        Attr_Prod_DummyRight = 112,

        /// <summary>
        /// The config items 1001 to 1016 have no gaps, so every number from Cfg_ProductNo up to
        /// Cfg_SkipFirmwareCheck names exactly one item.
        /// </summary>
        Cfg_ProductNo = 1001,
        Cfg_DefaultSubset = 1002,
        Cfg_CalibrationFlow = 1003,
        Cfg_Calib_GenGainWithCompatibleMode = 1004,
        Cfg_Calib_FactoryInSubset = 1005,
        Cfg_Calib_GainPoints_FactoryMode = 1006,
        Cfg_Calib_GainPoints_FactoryMode_I = 1007,
        Cfg_ClearAcqParam_DelayTime = 1008,
        Cfg_FWUpdTimeOut = 1009,
        Cfg_FwUpgradeMethod = 1010,
        Cfg_MultiGainEnable = 1011,
        Cfg_LogLevel = 1012,
        Cfg_MultiEnergy_Process = 1013,
        Cfg_ResetTimeout = 1014,
        Cfg_RetransferImageEnable = 1015,
        Cfg_SkipFirmwareCheck = 1016,

        /// <summary>
        /// The UROM read IDs have gaps. For example, 2007 to 2012 have no names, and a cast such as
        /// (Enm_AttrId)2007 gives an unnamed value that prints as "2007".
        /// </summary>
        Attr_UROM_ProductNo = 2001,
        Attr_UROM_MainVersion = 2002,
        Attr_UROM_ReadVersion = 2003,
        Attr_UROM_McuVersion = 2004,
        Attr_UROM_ArmVersion = 2005,
        Attr_UROM_KernelVersion = 2006,
        Attr_UROM_IntegrateTime = 2013,
        Attr_UROM_ZoomMode = 2014,
        Attr_UROM_SequenceIntervalTime = 2018,
        Attr_UROM_TriggerMode = 2019,
        Attr_UROM_DynamicFlag = 2020,
        Attr_UROM_SetDelayTime = 2023,
        Attr_UROM_ExpWindowTime = 2025,
        Attr_UROM_PGA = 2030,
        Attr_UROM_PrepCapMode = 2032,
        Attr_UROM_FluroSync = 2034,
        Attr_UROM_HWOffsetType = 2045,
        Attr_UROM_BinningMode = 2047,
        Attr_UROM_ExpMode = 2050,
        Attr_UROM_SerialNo = 2062,
        /// <summary>
        /// The four ROI bounds at 2073 to 2076 come in the order column start, column end, row
        /// start, row end. The Attr_AcqParam_ROI*_W writes at 5215 to 5218 keep the same order.
        /// </summary>
        Attr_UROM_ROIColStartPos = 2073,
        Attr_UROM_ROIColEndPos = 2074,
        Attr_UROM_ROIRowStartPos = 2075,
        Attr_UROM_ROIRowEndPos = 2076,
        Attr_UROM_InnerSubFlow = 2078,
        Attr_UROM_CofPGA = 2095,
        Attr_UROM_DongleVersion = 2125,
        Attr_UROM_FactoryMapMethod = 2126,
        Attr_UROM_FreesyncSubFlow = 2127,
        Attr_UROM_ProductConfigCode = 2128,
        Attr_UROM_SequenceIntervalTime_HighPrecision = 2129,
        Attr_UROM_SubProductNo = 2130,
        Attr_UROM_ImageEnergyType = 2131,
        Attr_UROM_IntegrationMethod = 2132,
        Attr_UROM_XCombWiseType = 2133,
        Attr_UROM_YCombWiseType = 2134,
        Attr_UROM_DigitalBinning = 2135,
        Attr_UROM_ShockMcuVersion = 2136,
        Attr_UROM_SyncExpTime = 2137,
        Attr_UROM_SyncInClearFlow = 2138,
        Attr_UROM_TDIScanDirection = 2139,

        /// <summary>
        /// Every UROM read ID here (2001 to 2139) is below 2500 and every UROM write ID (2505 to
        /// 2585) is above it. Comparing an ID with ATTRID_RW_START therefore separates the two UROM
        /// groups. It does not separate the FROM, Wifi or run-time IDs, whose reads and writes all
        /// lie above 2500.
        /// </summary>
        ATTRID_RW_START = 2500,
        /// <summary>
        /// A write ID cannot be computed from its read ID with one offset. SequenceIntervalTime
        /// reads at 2018 and writes at 2505 (+487), and TriggerMode reads at 2019 and writes at
        /// 2506 (+487), but PGA reads at 2030 and writes at 2513 (+483). Look up each pair by name.
        /// </summary>
        Attr_UROM_SequenceIntervalTime_W = 2505,
        Attr_UROM_TriggerMode_W = 2506,
        Attr_UROM_SetDelayTime_W = 2510,
        Attr_UROM_ExpWindowTime_W = 2512,
        Attr_UROM_PGA_W = 2513,
        Attr_UROM_PrepCapMode_W = 2514,
        /// <summary>
        /// PreviewImgMode_W (2523) and DynaOffsetEnable_W (2584) have no read name in this enum,
        /// unlike TriggerMode or ZoomMode, which have both forms.
        /// </summary>
        Attr_UROM_PreviewImgMode_W = 2523,
        Attr_UROM_ExpMode_W = 2528,
        Attr_UROM_HWOffsetType_W = 2544,
        Attr_UROM_InnerSubFlow_W = 2552,
        Attr_UROM_ImageEnergyType_W = 2569,
        Attr_UROM_BinningMode_W = 2583,
        Attr_UROM_DynaOffsetEnable_W = 2584,
        Attr_UROM_ZoomMode_W = 2585,

        /// <summary>
        /// Only ProductNo (3001) and SerialNo_W (3002) use the 3xxx block. The other FROM IDs are
        /// 8xxx and are declared out of numeric order (8044, 8038, 8068, 8072, 8048, 8117), so
        /// declaration order says nothing about their numbers.
        /// </summary>
        Attr_FROM_ProductNo = 3001,
        Attr_FROM_BinningMode = 8044,       // also SdkInterface.Attr_FROM_BinningMode_W
        Attr_FROM_SerialNo_W = 3002,
        Attr_FROM_TriggerMode_W = 8038,
        Attr_FROM_SetDelayTime_W = 8068,
        Attr_FROM_ExpWindowTime_W = 8072,
        Attr_FROM_PrepCapMode_W = 8048,
        Attr_FROM_InnerSubFlow_W = 8117,    // also SdkInterface.Attr_FROM_InnerSubFlowSwitch_W

        /// <summary>
        /// Each AP setting has an upper-case WIFI_ name and an Attr_Wifi_ name with the same value.
        /// A switch cannot list both as separate case labels, because C# rejects duplicate constant
        /// labels, and ToString on 4500 may return either name.
        /// </summary>
        WIFI_ENABLE = 4500,
        Attr_Wifi_Enable = 4500,
        WIFI_AP_APMODEEN = 4501,
        Attr_Wifi_AP_ApModeEn = 4501,
        WIFI_AP_SSID = 4502,
        Attr_Wifi_AP_SSID = 4502,
        WIFI_AP_KEY = 4503,
        Attr_Wifi_AP_Key = 4503,
        WIFI_AP_SECURITYSEL = 4504,
        Attr_Wifi_AP_SecuritySel = 4504,
        WIFI_AP_FREQUENCYSEL = 4505,
        Attr_Wifi_AP_FrequencySel = 4505,
        WIFI_AP_COUNTRYCODE = 4506,
        Attr_Wifi_AP_CountryCode = 4506,
        WIFI_AP_BANDWIDTHSEL = 4507,
        Attr_Wifi_AP_BandWidthSel = 4507,
        WIFI_AP_CHANNELSEL = 4508,
        Attr_Wifi_AP_ChannelSel = 4508,
        WIFI_AP_DHCPSERVEREN = 4509,
        Attr_Wifi_AP_DhcpServerEn = 4509,
        /// <summary>
        /// The selected client has two IDs: 4511 to write and 4512 to read. Passing the write ID to
        /// a read, or the reverse, addresses a different attribute.
        /// </summary>
        Attr_Wifi_Client_ListNum = 4510,
        Attr_Wifi_Client_CurrentSel_W = 4511,
        Attr_Wifi_Client_CurrentSel = 4512,
        /// <summary>
        /// WIFI_AP_CCSTRING aliases the letter form of the country code (4513), not
        /// Attr_Wifi_AP_CountryCode (4506). The two upper-case names WIFI_AP_COUNTRYCODE and
        /// WIFI_AP_CCSTRING therefore address different attributes.
        /// </summary>
        WIFI_AP_CCSTRING = 4513,
        Attr_Wifi_AP_CountryCode_ByLetter = 4513,
        /// <summary>
        /// This alias shares 4514 with the write form only. The read form at 4515 has no upper-case
        /// alias.
        /// </summary>
        WIFI_AP_5GTRANSMITPOWER = 4514,
        Attr_Wifi_AP_5GTransmitPower_W = 4514,
        Attr_Wifi_AP_5GTransmitPower = 4515,
        // Client n uses SSID_B + 2n and KEY_B + 2n (WiFiPageVM writes, WifiClient.LoadParam reads), 10 clients.
        WIFI_CLIENT_SSID_B = 4012,
        /// <summary>
        /// Worked example: client 3 gives SSID 4012 + 6 = 4018 and key 4013 + 6 = 4019. SSID IDs
        /// are always even and key IDs odd. With n up to 10 the highest ID is 4033, well below the
        /// 45xx block.
        /// </summary>
        WIFI_CLIENT_KEY_B = 4013,
        /// <summary>
        /// The enable delay at 4540 lies outside the AP run of 4500 to 4515.
        /// </summary>
        Attr_Wifi_EnableDelayTime = 4540,
        /// <summary>
        /// The Wifi status reads run 4600 to 4604 with no gaps.
        /// </summary>
        Attr_WifiStatu_LinkedAP = 4600,
        Attr_WifiStatu_WorkingBand = 4601,
        Attr_WifiStatu_WorkingSignalIntensity = 4602,
        Attr_WifiStatu_WorkingLinkQuality = 4603,
        Attr_WifiStatu_WorkingTxPower = 4604,

        /// <summary>
        /// The run-time IDs 5001 to 5044 have no gaps. The second battery continues at 5102 to 5104
        /// rather than after 5044. Its order (exist, remaining, charging status) also differs from
        /// the first battery's (remaining 5037, charging 5038, exist 5039).
        /// </summary>
        Attr_WorkDir = 5001,
        Attr_State = 5002,
        Attr_ConnState = 5003,
        Attr_Authority = 5004,
        Attr_FsmState = 5005,
        Attr_CurrentTask = 5006,
        Attr_CurrentTransaction = 5007,
        Attr_TransactionProgress = 5008,
        Attr_Width = 5009,
        Attr_Height = 5010,
        Attr_CurrentSubset = 5011,
        Attr_CurrentCorrectOption = 5012,
        Attr_ImageTransProgress = 5013,
        Attr_FWUpdateProgress = 5014,
        Attr_NetworkInterface = 5015,
        Attr_IDC_State = 5016,
        Attr_RdResult_T1 = 5017,
        Attr_RdResult_T2 = 5018,
        Attr_RdResult_Humidity = 5019,
        Attr_RdResult_RiskA_Shock_Threshold = 5020,
        Attr_RdResult_RiskB_Shock_Threshold = 5021,
        Attr_RdResult_RiskC_Shock_Threshold = 5022,
        Attr_RdResult_RiskB2A_Shock_Threshold = 5023,
        Attr_RdResult_RiskC2B_Shock_Threshold = 5024,
        Attr_RdResult_RiskD2C_Shock_Threshold = 5025,
        Attr_HallSensorValue = 5026,
        /// <summary>
        /// The three-IDs-per-template pattern does not hold for every template. Gain (5029 to 5031)
        /// and defect (5032 to 5034) each have total, valid and validity state. Offset has total
        /// and validity state but no valid count, and lag has total and valid but no validity
        /// state.
        /// </summary>
        Attr_OffsetTotalFrames = 5027,
        Attr_OffsetValidityState = 5028,
        Attr_GainTotalFrames = 5029,
        Attr_GainValidFrames = 5030,
        Attr_GainValidityState = 5031,
        Attr_DefectTotalFrames = 5032,
        Attr_DefectValidFrames = 5033,
        Attr_DefectValidityState = 5034,
        Attr_LagTotalFrames = 5035,
        Attr_LagValidFrames = 5036,
        Attr_Battery_Remaining = 5037,
        Attr_Battery_ChargingStatus = 5038,
        Attr_Battery_Exist = 5039,
        Attr_Battery_ExternalPower = 5040,
        Attr_MultiGainPointNumber = 5041,
        Attr_HwTmpl_MultiEnergy_Offset_Exist = 5042,
        Attr_HwTmpl_MultiEnergy_Offset_ElapsedHours = 5043,
        Attr_HwTmpl_MultiEnergy_Offset_ExpWindowTime = 5044,
        Attr_Battery_2nd_Exist = 5102,
        Attr_Battery_2nd_Remaining = 5103,
        Attr_Battery_2nd_ChargingStatus = 5104,

        /// <summary>
        /// The acquisition parameter writes 5201 to 5218 sit inside the 5xxx run-time block, not
        /// the 25xx UROM write block. A comparison with ATTRID_RW_START cannot tell them from
        /// run-time reads.
        /// </summary>
        Attr_AcqParam_Mode_W = 5201,
        Attr_AcqParam_Binning_W = 5202,
        Attr_AcqParam_Zoom_W = 5203,
        Attr_AcqParam_PGA_W = 5204,
        Attr_AcqParam_CofPGA_W = 5205,
        Attr_AcqParam_SetDelayTime_W = 5206,
        Attr_AcqParam_FluroSync_W = 5207,
        Attr_AcqParam_IntegrationMethod_W = 5208,
        Attr_AcqParam_SequenceIntervalTime_HighPrecision_W = 5209,
        Attr_AcqParam_OffsetType_W = 5210,
        Attr_AcqParam_HWCorrectionEnable_W = 5211,
        Attr_AcqParam_HWPreoffsetAcqNumber_W = 5212,
        Attr_AcqParam_HWPreoffsetDiscardNumberBeforeAcq_W = 5213,
        Attr_AcqParam_NumberOfFramesDiscardedInSequenceAcquire_W = 5214,
        Attr_AcqParam_ROIColStartPos_W = 5215,
        Attr_AcqParam_ROIColEndPos_W = 5216,
        Attr_AcqParam_ROIRowStartPos_W = 5217,
        Attr_AcqParam_ROIRowEndPos_W = 5218,

        /// <summary>
        /// LAN comes before WLAN for the addresses (5500, 5501) but after it for DHCP (WLAN 5698,
        /// LAN 5699). No single offset maps an address ID to its DHCP ID: 5698 − 5501 = 197, but
        /// 5699 − 5500 = 199.
        /// </summary>
        Attr_Network_LAN_IP_Addr = 5500,
        Attr_Network_WLAN_IP_Addr = 5501,
        Attr_Network_WLAN_DHCPEnable = 5698,
        Attr_Network_LAN_DHCPEnable = 5699,
    }

    /// <summary>
    /// Three naming families share 0 to 4: Conn_, Enm_State_ and ST_CH_STATE_. Values 5 to 7 have
    /// one name each. A check for one name accepts its aliases; for example, Conn_NORMAL,
    /// Enm_State_Connected and ST_CH_STATE_READY_TO_START are all 3.
    /// </summary>
    public enum Enm_ConnectionState
    {
        Conn_BROKEN = 0,
        Enm_State_Unconnected = 0,
        ST_CH_STATE_SCAN_DONE = 0,
        /// <summary>
        /// 1 has only Conn_OPENED and ST_CH_STATE_SCANNING, and 4 has only Conn_SWITCHED and
        /// ST_CH_STATE_LIVE. The Enm_State_ family therefore covers only 0, 2 and 3.
        /// </summary>
        Conn_OPENED = 1,
        ST_CH_STATE_SCANNING = 1,
        Conn_FAILED = 2,
        Enm_State_Unavailable = 2,
        ST_CH_STATE_ERROR = 2,
        Conn_NORMAL = 3,
        Enm_State_Connected = 3,
        ST_CH_STATE_READY_TO_START = 3,
        Conn_SWITCHED = 4,
        ST_CH_STATE_LIVE = 4,
        CS_PREPARING = 5,
        CS_PREPARED = 6,
        State_TimeOut = 7,
    }

    // p1 of the connection event.
    public enum Enm_Connect_State
    {
        /// <summary>
        /// The values line up with Enm_ConnectionState: Conn_Offline 0 matches Conn_BROKEN and
        /// Conn_Normal 3 matches Conn_NORMAL, so a cast between the two keeps these names paired.
        /// Any other p1, such as 2, is unnamed here and prints as its number.
        /// </summary>
        Conn_Offline = 0,
        Conn_Normal = 3,
    }

    // Results of the SDK calls: 0 = done, 1 = task pending (the result arrives as an event).
    public enum ErrorCode
    {
        /// <summary>
        /// Three names share 0, so ToString on 0 may return any of them. Text comparisons and
        /// logged names are not stable; comparisons on the value are.
        /// </summary>
        NO_ERROR = 0,
        NoError = 0,
        Code_OK = 0,
        ERROR_TASK_PENDING = 1,
        /// <summary>
        /// ProcSuccess shares 1 with ERROR_TASK_PENDING, so it means the call was accepted and its
        /// outcome still arrives by event. Testing result == ProcSuccess and testing result ==
        /// ERROR_TASK_PENDING are the same test.
        /// </summary>
        ProcSuccess = 1,
        /// <summary>
        /// 2 has no name, so a raw 2 prints as "2". Codes 3 to 10 run without gaps from the socket
        /// timeout to not connected.
        /// </summary>
        ERROR_IP_SOCKET_TIMEOUT = 3,
        ExecuteCmdError = 4,
        ERR_Gmdc_InternalError = 5,
        ERR_INVALID_DETECTOR = 6,
        ERR_INVALID_ATTR = 7,
        ERR_FILE_NOT_FOUND = 8,
        ERR_NOT_SUPPORTED = 9,
        ERR_NOT_CONNECTED = 10,
        // Connection results (MainWindow.ProcessEvent, FactoryPage).
        ERR_PRODUCT_MISMATCH = 23,
        ERR_NO_RESPONSE = 24,
        ERR_IMAGE_CHANNEL = 30,
        ERR_SN_MISMATCH = 33,
        ERR_DEVICE_NOT_FOUND = 34,
        ERR_IS_OCCUPIED = 35,
        ERR_INVALID_PARAMETER = 36,
        ERR_ADDRESS_IN_USE = 45,
        /// <summary>
        /// 1007 is busy here, in ENM_Error.Error_DetectorBusy and in
        /// SdkEventWarningCode.StServiceBusy. It is also SDKCommand.SequenceAcq and
        /// CECommand.CE_CMD_F_FLUORO_ACQ, so 1007 means busy only when it came back as a result.
        /// </summary>
        ERR_FPD_BUSY = 1007,
        // MAC dispatch: the numbers FactoryPage shows its texts for.
        MacDispatchfDatabaseConnectionError = 5000,
        MacDispatchfGetPCMACError = 5001,
        MacDispatchUserLoginNameError = 5002,
        MacDispatchUserMACCombinationError = 5003,
        MacDispatchUserMACRepeatOnlineError = 5004,
        MacDispatchSelectAvailableMacError = 5005,
        MacDispatchDBManagementError = 5006,
        MacDispatchSubmitChangesError = 5008,
        MacDispatchAvailableMacIsNULL = 5009,
        MacDispatchDBTimestampLossColumnError = 5011,
        MacDispatchfSubmitExceptionRecordError = 5013,
    }

    [Flags]
    public enum en_CorrectMethod
    {
        /// <summary>
        /// Each method is its own bit, so methods combine with |. For example, Enm_SWPreOffset |
        /// Enm_HWPreOffset is 0x5, HasFlag tests each part, and [Flags] makes ToString print both
        /// names separated by a comma. The layout differs from AcqPipelinePreprocessOption, where
        /// 0x1 is the hardware offset, so do not cast between the two.
        /// </summary>
        Enm_SWPreOffset = 0x1,
        Enm_SWPostOffset = 0x2,
        Enm_HWPreOffset = 0x4,
        Enm_HWPostOffset = 0x8,
    }

    public enum TELMENIA_IMAGE_PARAM_KEY
    {
        /// <summary>
        /// Width, height and pixel depth are keys 1 to 3. 0 has no name, so
        /// default(TELMENIA_IMAGE_PARAM_KEY) selects no parameter.
        /// </summary>
        IMAGE_WIDTH = 1,
        IMAGE_HEIGHT = 2,
        IMAGE_PIXELDEPTH = 3,
    }

    public enum enm_Cmd
    {
        /// <summary>
        /// The stitching commands run 7101 to 7105 with no gaps. No other type in this file uses
        /// these numbers.
        /// </summary>
        CMD_STITCHING_START = 7101,
        CMD_STITCHING_ACQ_ONCE = 7102,
        CMD_STITCHING_END = 7103,
        CMD_STITCHING_RETRIEVE = 7104,
        CMD_STITCHING_CLEAR = 7105,
    }

    public enum enm_ResultCode
    {
        /// <summary>
        /// Only success is named; any other result code prints as its number.
        /// </summary>
        RC_OK = 0,
    }

    /// <summary>
    /// With no members, every value is unnamed: the default is 0, and a cast value prints as
    /// digits, so (Enm_EventLevel)2 prints "2".
    /// </summary>
    public enum Enm_EventLevel
    {
    }

    /// <summary>
    /// Like Enm_EventLevel, no value has a name, so 0 and every cast value print as digits.
    /// </summary>
    public enum Enm_SignalWarning
    {
    }

    public enum Enm_Error
    {
        /// <summary>
        /// ERR_OK and EC_OK are both 0. ERR_NO_INITIALIZE (10) is the same number as
        /// ErrorCode.ERR_NOT_CONNECTED, so a 10 from this enum must not be read through ErrorCode.
        /// </summary>
        ERR_OK = 0,
        EC_OK = 0,
        ERR_NO_INITIALIZE = 10,
    }

    // Product numbers (UROM/Cfg ProductNo). Enm_Prd_ names come first: their ToString() without
    // "Enm_Prd_" names the template folder.
    public enum Enm_ProdType
    {
        /// <summary>
        /// No member is 0, so default(Enm_ProdType) prints as "0" and matches no product. The
        /// numbers from 3 up mostly follow declaration order, with gaps.
        /// </summary>
        Enm_Prd_G32RID = 3,
        Enm_Prd_G40RID = 4,
        Enm_Prd_G43ID = 7,
        Enm_Prd_Mars1417V = 8,
        Enm_Prd_MarsHP = 9,
        Enm_Prd_MarsPlus = 12,
        Enm_Prd_MarsScan = 13,
        Enm_Prd_SaturnK = 14,
        AD100 = 15,
        AD100GAIA = 16,
        AD100_HD = 17,
        AD121_AFS = 18,
        AD131N_AFS = 19,
        AD135_AFS = 20,
        AD150 = 21,
        AD150GAIA = 22,
        AD150_43 = 23,
        AD150_AEC = 25,
        AD151 = 26,
        AD160_AFS = 27,
        AD161_AFS = 28,
        AD30 = 29,
        AD40 = 30,
        AD41 = 31,
        AD43 = 33,
        AD60 = 34,
        AD60_AEC = 35,
        AD81 = 36,
        AD81GAIA = 40,
        AD81_AFS = 43,
        AD82 = 44,
        AD82_AFS = 54,
        AD86GAIA = 55,
        AD86_AFS = 57,
        ALLANO_14JF_xray_Sensor = 67,
        AdfPlus = 69,
        BingingCameraTest = 70,
        Binning1byt425Row4k = 71,
        Center8M = 76,
        D3435C = 77,
        DORTEFEN_4343N = 78,
        DR0505D_9Mode = 79,
        DR0908E_9Mode = 81,
        DR3131V_4Mode = 82,
        DRX1528 = 83,
        DRX1600 = 84,
        DRX3335 = 86,
        DRX3643_GateLift = 89,
        DW_3542HDF = 94,
        DW_3542HDFK = 95,
        DW_4343CT = 103,
        DW_4343HDFF = 105,
        DW_4343HDFK = 106,
        DW_6043HD1717 = 107,
        DW_6043HDF = 110,
        DW_6043HDFE = 112,
        DW_6043HDFF = 113,
        DW_6043HDFK = 114,
        DW_Mammo1012BC = 115,
        DW_Mammo1012BCB = 116,
        DW_Mammo1012BJ = 119,
        DW_Mammo1012BNK = 120,
        DY4343C = 121,
        DalneDex = 122,
        DalneDex_2517DX2 = 124,
        Dalsatro_Jaltaro_22C_DF_1 = 126,
        Dalsatro_Jaltaro_2530C = 127,
        Detector_1RDI1223C = 129,
        E1207 = 132,
        E1207Rev27_SR1_DalneDex_PQ = 134,
        E1512 = 140,
        E1717_17 = 141,
        E1717_30 = 143,
        E1717_30_B_SR = 144,
        E1717_3436 = 145,
        E1921_0909 = 147,
        E1921_0909_96V = 148,
        E1921_30B_SR = 149,
        E1921_30_C = 151,
        E2020_3030_32V = 154,
        E2520_25 = 157,
        E2520_25H = 158,
        E2735_3336_96V = 162,
        EIRAY_Product1 = 163,
        ENM_PROD_C8064A = 172,
        ENM_PROD_C8064F = 176,
        ENM_PROD_C8064S = 186,
        ENM_PROD_CHROMIUM1616M = 190,
        ENM_PROD_CHROMIUM1616MBC = 192,
        ENM_PROD_CHROMIUM1616PRO = 193,
        ENM_PROD_CHROMIUM1616PROBC = 194,
        ENM_PROD_CHROMIUM1717 = 197,
        ENM_PROD_CHROMIUM1717BC = 199,
        ENM_PROD_CHROMIUM2530 = 200,
        ENM_PROD_CHROMIUM2530BC = 201,
        ENM_PROD_CHROMIUM2530PRO = 203,
        ENM_PROD_CHROMIUM2530PROBC = 204,
        ENM_PROD_CHROMIUM4343CH = 205,
        ENM_PROD_CHROMIUM4343CHBC = 207,
        ENM_PROD_CHROMIUM4343HG1 = 211,
        ENM_PROD_CHROMIUM4343HG2 = 212,
        ENM_PROD_CHROMIUM4343HG3 = 213,
        ENM_PROD_CHROMIUM4343HG4 = 216,
        ENM_PROD_CHROMIUM4343HG5 = 217,
        ENM_PROD_CHROMIUM4343L = 219,
        ENM_PROD_CHROMIUM4343LBC = 221,
        ENM_PROD_CHROMIUM4343S = 223,
        ENM_PROD_CHROMIUM4343SBC = 224,
        ENM_PROD_CHROMIUM4343T = 225,
        ENM_PROD_CHROMIUM4343TBC = 226,
        ENM_PROD_CHROMIUM4343W = 227,
        ENM_PROD_CHROMIUM4343WBC = 231,
        ENM_PROD_COMLIGENT1012 = 233,
        ENM_PROD_COMLIGENT1012BC = 234,
        ENM_PROD_COMLIGENT3636I = 236,
        ENM_PROD_COMLIGENT4343I = 237,
        ENM_PROD_COMLIGENT4343IPC = 238,
        ENM_PROD_COMLIGENT4343R = 240,
        ENM_PROD_FLASHRAY33 = 242,
        ENM_PROD_FLASHRAY53 = 243,
        ENM_PROD_FLASHRAY53BC = 244,
        ENM_PROD_FLASHRAY5ECC = 245,
        ENM_PROD_FLASHRAY5ECCBC = 246,
        ENM_PROD_FLASHRAY5ECCLC = 251,
        ENM_PROD_FRONTIERT1212H = 253,
        ENM_PROD_FUSIONRAY4343 = 254,
        ENM_PROD_MERCURY1717PLUS = 256,
        ENM_PROD_MERCURY2530HG = 257,
        ENM_PROD_NEXRAYA35FG = 261,
        ENM_PROD_NEXRAYA35FS = 262,
        ENM_PROD_NEXRAYHDH3030 = 263,
        ENM_PROD_NEXRAYHDH3035 = 264,
        ENM_PROD_PAX14A = 265,
        ENM_PROD_PAX14Q = 266,
        ENM_PROD_PAX17 = 267,
        ENM_PROD_PAX17HDH = 269,
        ENM_PROD_PHOTONHDH383563 = 271,
        ENM_PROD_PHOTONS1212 = 273,
        ENM_PROD_PHOTONS1212A = 275,
        ENM_PROD_PHOTONS2430 = 276,
        ENM_PROD_PHOTONS2430A = 277,
        ENM_PROD_PHOTONS3643 = 278,
        ENM_PROD_PHOTONS4343A = 279,
        ENM_PROD_PHOTONS4343BC = 280,
        ENM_PROD_PHOTONS4343C = 281,
        ENM_PROD_PHOTONS4343CP = 282,
        ENM_PROD_PHOTON_HG43F = 283,
        ENM_PROD_PHOTON_HG43G = 286,
        ENM_PROD_RECPHOTO = 289,
        ENM_PROD_RECPHOTOBC = 290,
        ENM_PROD_REDIUM1012 = 291,
        ENM_PROD_REDIUM1416 = 292,
        ENM_PROD_VIDIUS1717HG = 295,
        ENM_PROD_VIDIUS2430 = 296,
        ENM_PROD_VIDIUS383 = 297,
        ENM_PROD_VIDIUS383F = 298,
        ENM_ProdType_AED = 299,
        EN_Prod_CesiumA7 = 300,
        EN_Prod_CesiumA7_Plus = 301,
        EN_Prod_EML_CX = 302,
        EN_Prod_PaxScan_CE2 = 303,
        EN_Prod_PaxScan_CF = 304,
        EN_Prod_PaxScan_CX = 305,
        EN_Prod_PaxScan_CY = 306,
        EPT0808D = 307,
        EPT0808DW = 308,
        EPT0808DWMTF = 309,
        EPT0909C = 310,
        EPT0909DM = 311,
        EPT0909DMTF = 312,
        EPT0909H = 313,
        EPT0909L = 314,
        EPT1012C = 315,
        EPT1012DM = 316,
        EPT1012DMTF = 317,
        EPT1012H = 318,
        EPT1417H = 319,
        EPT1417W = 320,
        EPT1512DM = 321,
        EPT_1700MW = 322,
        EPT_CardioMED_1717DND = 323,
        EPW1417C = 324,
        EPW1717C = 325,
        EPW1717CW = 326,
        EPW1717HW = 327,
        EPW2121W = 328,
        Enm_Ctrl_MAGPIE_V1 = 329,
        Enm_Ctrl_MARS1417_V1 = 330,
        Enm_Ctrl_MARS1717_V1 = 331,
        Enm_ProdType_BT_CT_BonePlus = 332,
        Enm_ProdType_DieterC = 333,
        Enm_ProdType_DieterI_Plus = 334,
        Enm_ProdType_DieterI_Plus2 = 335,
        Enm_ProdType_Dual = 336,
        Enm_ProdType_JupiterI = 337,
        Enm_ProdType_JupiterIC = 338,
        Enm_ProdType_JupiterIC_Plus = 339,
        Enm_ProdType_Mars1012 = 340,
        Enm_ProdType_Mars1417 = 341,
        Enm_ProdType_Mars1417X = 342,
        Enm_ProdType_Mars1717 = 343,
        Enm_ProdType_Mars1717X = 344,
        Enm_ProdType_MercuryC = 345,
        Enm_ProdType_MercuryCP = 346,
        Enm_ProdType_MercuryCPlus = 347,
        Enm_ProdType_MercuryI = 348,
        Enm_ProdType_MercuryIP = 349,
        Enm_ProdType_MercuryP = 350,
        Enm_ProdType_MercuryX = 351,
        Enm_ProdType_Neptune1012 = 352,
        Enm_ProdType_Neptune1417 = 353,
        Enm_ProdType_Neptune1717 = 354,
        Enm_ProdType_Pluto0406 = 355,
        Enm_ProdType_Pluto0606 = 356,
        Enm_ProdType_Pluto0909 = 357,
        Enm_ProdType_Pluto1012 = 358,
        Enm_ProdType_Pluto1417 = 359,
        Enm_ProdType_Saturn0909 = 360,
        Enm_ProdType_Saturn1012 = 361,
        Enm_ProdType_Saturn1417 = 362,
        Enm_ProdType_Saturn1717 = 363,
        Enm_ProdType_SmallAnimalCT_Molecular = 364,
        Enm_ProdType_SmallAnimalGIlandSPECT = 365,
        Enm_ProdType_UranusI = 366,
        Enm_ProdType_UranusIC = 367,
        Enm_ProdType_UranusIP = 368,
        Enm_ProdType_VenusC = 369,
        Enm_ProdType_VenusC2 = 370,
        Enm_ProdType_VenusCP = 371,
        Enm_ProdType_VenusCPlus = 372,
        Enm_ProdType_VenusI = 373,
        Enm_ProdType_VenusIC = 374,
        Enm_ProdType_VenusX = 375,
        Enm_Prod_1012U = 376,
        Enm_Prod_1012U_5312 = 377,
        Enm_Prod_12127SA_5278 = 378,
        Enm_Prod_1212C1_DR = 379,
        Enm_Prod_1212SH = 380,
        Enm_Prod_1212U_5276 = 381,
        Enm_Prod_1212U_5323 = 382,
        Enm_Prod_1313C = 383,
        Enm_Prod_1313C1 = 384,
        Enm_Prod_1313Mn = 385,
        Enm_Prod_1313Mn_5310 = 386,
        Enm_Prod_1313R1 = 387,
        Enm_Prod_1313RC = 388,
        Enm_Prod_1612B_5278 = 389,
        Enm_Prod_1616X = 390,
        Enm_Prod_17173R2A = 391,
        Enm_Prod_1717C = 392,
        Enm_Prod_1717C1 = 393,
        Enm_Prod_1717CH = 394,
        Enm_Prod_1717H = 395,
        Enm_Prod_1717H_MF_5313 = 396,
        Enm_Prod_1717R = 397,
        Enm_Prod_1717RH = 398,
        Enm_Prod_17183R2A = 399,
        Enm_Prod_17204fw = 400,
        Enm_Prod_2430C = 401,
        Enm_Prod_2530C = 402,
        Enm_Prod_2530CH = 403,
        Enm_Prod_2530CH_DR = 404,
        Enm_Prod_2530CH_V2 = 405,
        Enm_Prod_2530R = 406,
        Enm_Prod_2530RH = 407,
        Enm_Prod_3030BH = 408,
        Enm_Prod_3030BHC_B = 409,
        Enm_Prod_3030_2527 = 410,
        Enm_Prod_3638D = 411,
        Enm_Prod_4336CP1 = 412,
        Enm_Prod_4336CPHL = 413,
        Enm_Prod_4336M = 414,
        Enm_Prod_4336R1_V3 = 415,
        Enm_Prod_4336R3 = 416,
        Enm_Prod_4336R3_DR = 417,
        Enm_Prod_4336R3_NDT = 418,
        Enm_Prod_4343R = 419,
        Enm_Prod_4343ch = 420,
        Enm_Prod_4343ch_M = 421,
        Enm_Prod_5273601HL = 422,
        Enm_Prod_5285 = 423,
        Enm_Prod_5286 = 424,
        Enm_Prod_5311 = 425,
        Enm_Prod_5314 = 426,
        Enm_Prod_5336M = 427,
        Enm_Prod_5343D_2527_5288 = 428,
        Enm_Prod_5343R = 429,
        Enm_Prod_6060C = 430,
        Enm_Prod_6060CA_V2 = 431,
        Enm_Prod_6060CA_V3 = 432,
        Enm_Prod_6060C_CMOS = 433,
        Enm_Prod_6060D = 434,
        Enm_Prod_6060DX = 435,
        Enm_Prod_6060X_I = 436,
        Enm_Prod_6060_16bits = 437,
        FPD_HUGEPS1417UD1 = 438,
        FPD_MM3686N1717 = 439,
        FPD_Medical = 440,
        FPD_N127UD1_CAS2 = 441,
        FPD_N1417UD1_CAS2 = 442,
        FPD_N1417UD1_HALCn = 443,
        FPD_N1417UD2 = 444,
        FPD_N1417UD2_HCG = 445,
        FPD_N1417UD2_HCG_HALCnFOV = 446,
        FPD_N1417UD3 = 447,
        FPD_N1417UD3_HALCn = 448,
        FPD_N1417UD3_V4 = 449,
        FPD_N1417V = 450,
        FPD_N1417V2 = 451,
        FPD_N1417_UC = 452,
        FPD_N1717UD1 = 453,
        FPD_N1717UD1_CAS2 = 454,
        FPD_N1717UD1_CAS2_HALCnFOV = 455,
        FPD_N1717UD1_CAS3 = 456,
        FPD_N1717UD2_PaxScan = 457,
        FPD_N1717UD3_HALCn = 458,
        FPD_PSN1417UD1 = 459,
        Flat415DA = 460,
        Fpd_0909S_1FlQuantumCm_1Fc = 461,
        Fpd_1512_1FlgCm3l5_0 = 462,
        Fpd_1512_1FlgCmT4l6 = 463,
        Fpd_1512_1FlgCmT5l6 = 464,
        Fpd_1512_1FlgCmT5l8 = 465,
        Fpd_1512_1FlgCmT5l8_1 = 466,
        Fpd_1512_1FlgCmT5l8_2 = 467,
        Fpd_1512_1FlgCmT5l8_3 = 468,
        Fpd_1512_1FlgCmT5l8_5 = 469,
        Fpd_1717_1FlgCm100um = 470,
        Fpd_1717_1FlgCm3l6 = 471,
        Fpd_1717_1FlgCm4l6 = 472,
        Fpd_1717_1FlgCm4l6_1 = 473,
        Fpd_1717_1FlgCm4l6_2 = 474,
        Fpd_1717_1FlgCm4l6_3 = 475,
        Fpd_1747_1FlLSTr_L7x_PT = 476,
        Fpd_1747_1FlgCm5l6_PT_2 = 477,
        Fpd_1747_Cm_6l5_Jmf_3207_606 = 478,
        Fpd_17x17_2FlWifiECO_1Fc = 479,
        Fpd_17x17_2FlWifiLongLife_1Fc = 480,
        Fpd_17x17_2FlWifiLongLife_2_1Fc = 481,
        Fpd_17x17_2FlWifiLongLife_LGDModule_1Fc = 482,
        Fpd_17x17_2FlWifiLongLife_LGDModule_1Fc_1 = 483,
        Fpd_17x17_2FlWifiLongLife_LGDModule_1Fc_2 = 484,
        Fpd_17x17_2FlWifi_1Fc = 485,
        Fpd_17x17_QuantumNewPDroic_1Fc = 486,
        Fpd_17x17_QuantumNewSurrDroic_1Fc = 487,
        Fpd_2430_1FlgCmT6l8 = 488,
        Fpd_2530_1FlgCm4l6 = 489,
        Fpd_2530_1FlgCm5l6 = 490,
        Fpd_2530_1FlgCm5l6_2 = 491,
        Fpd_2530_1FlgCm_1 = 492,
        Fpd_2530_1FlgCm_2 = 493,
        Fpd_2530_Cm5l6_Jmf_4107_W7 = 494,
        Fpd_3543_1FlgCm5l8_1 = 495,
        Fpd_4343_1FlgCm5l8_2 = 496,
        Fpd_4343_enhance = 497,
        Fpd_4343_enhance_4 = 498,
        GalaxP1717 = 499,
        GalaxP2121 = 500,
        GalaxP2530 = 501,
        HF41C_SP_CMOS_PS_Chipsy = 502,
        HF43_SP_CMOS_PS_Chipsy = 503,
        JUPITERN1717 = 504,
        MA17N_AFS = 505,
        MILAGRO3543_V1_PAN = 506,
        MILAGRO3543_V2_RENRITO = 507,
        Mercury3030Rev4 = 508,
        Mercury_0909_2 = 509,
        Mercury_1717_3030H = 510,
        Mercury_2517DX2 = 511,
        OXI1717LCR = 512,
        P30F300 = 513,
        PE431V002_C = 514,
        PE_1717M_SR_3M = 515,
        PE_1717M_SR_VA = 516,
        PE_1717_30B_SR3 = 517,
        PE_1717_30B_SR3_VA = 518,
        PE_1717_DF3_1 = 519,
        PE_1921M_SR_3M = 520,
        PE_1921M_SR_VA = 521,
        PE_2520M_SR_VA = 522,
        PE_3636_IGZO_VCOM10 = 523,
        PE_3636_IGZO_VCOM10V2 = 524,
        PE_Product1 = 525,
        PLX115 = 526,
        PLX152 = 527,
        PLX1604 = 528,
        PLX1616 = 529,
        PLX202 = 530,
        PLX30 = 531,
        PLX41 = 532,
        PLX500 = 533,
        PLX500GAIA = 534,
        PLX500_5000 = 535,
        PLX500_AEC = 536,
        /// <summary>
        /// Each PRODUCT_NO_ member's name ends in its value (PRODUCT_NO_101 is 101), and these
        /// members fill numbers left free in the run above. C# accepts their non-numeric
        /// declaration order because every value is explicit.
        /// </summary>
        PRODUCT_NO_101 = 101,
        PRODUCT_NO_11 = 11,
        PRODUCT_NO_152 = 152,
        PRODUCT_NO_153 = 153,
        PRODUCT_NO_247 = 247,
        PRODUCT_NO_32 = 32,
        PRODUCT_NO_37 = 37,
        PRODUCT_NO_38 = 38,
        PRODUCT_NO_39 = 39,
        PRODUCT_NO_41 = 41,
        PRODUCT_NO_45 = 45,
        PRODUCT_NO_58 = 58,
        PRODUCT_NO_59 = 59,
        PRODUCT_NO_60 = 60,
        PRODUCT_NO_62 = 62,
        PRODUCT_NO_80 = 80,
        PRODUCT_NO_85 = 85,
        PRODUCT_NO_88 = 88,
        PRODUCT_NO_91 = 91,
        PRODUCT_NO_93 = 93,
        PROD_1313GOS = 537,
        PROD_1417GOS = 538,
        PROD_ARGON = 539,
        PROD_B1417DX = 540,
        PROD_B1646AN = 541,
        PROD_B43HS = 542,
        PROD_B43_1717DX = 543,
        PROD_CASPIAN = 544,
        PROD_CASPIAN_HS = 545,
        PROD_EIGER = 546,
        PROD_ES1417FM = 547,
        PROD_ES1417HS = 548,
        PROD_EVOLUTION = 549,
        PROD_LYNX = 550,
        PROD_NDT_0909DXR = 551,
        PROD_NDT_1011R = 552,
        PROD_NDT_1313HS = 553,
        PROD_NDT_1313SC = 554,
        PROD_NDT_1717DX = 555,
        PROD_NDT_2025C = 556,
        PROD_NDT_2520DXR = 557,
        PROD_NDT_2530C = 558,
        PROD_NDT_2530CF = 559,
        PROD_NDT_2530DX = 560,
        PROD_NDT_2530DXS = 561,
        PROD_NDT_2530HS = 562,
        PROD_NDT_3025C = 563,
        PROD_NDT_3025DXS = 564,
        PROD_NDT_3030C = 565,
        PROD_NDT_3030DX = 566,
        PROD_NDT_3030DXR = 567,
        PROD_NDT_3052F = 568,
        PROD_NDT_4343DX = 569,
        PROD_NDT_4343DXL = 570,
        PROD_NDT_4343HS = 571,
        PROD_NDT_4343R = 572,
        PROD_NDT_4955DX = 573,
        PROD_P0808CP = 574,
        PROD_P0909DXR = 575,
        PROD_P1010CP = 576,
        PROD_P1313CP = 577,
        PROD_P2520VXR = 578,
        PROD_P3025 = 579,
        PROD_P3025CP = 580,
        PROD_P4336 = 581,
        PROD_P4343DX = 582,
        PROD_P43R = 583,
        PROD_P495_12 = 584,
        PROD_PHOENIX = 585,
        PROD_SAPPHIRE43R = 586,
        PROD_SAPPHIRE43RFLAT = 587,
        PROD_SAPPHIREAN43R = 588,
        PROD_SKA1417HS = 589,
        PROD_SKA1717HS = 590,
        PROD_SKA2025 = 591,
        PROD_SKA2025HS = 592,
        PROD_SKA3025 = 593,
        PROD_SMALL_R = 594,
        PROD_TYPE_0909C_SOC_V21 = 595,
        PROD_TYPE_1012C_SOC_V11 = 596,
        PROD_TYPE_1012C_SOC_V16_E = 597,
        PROD_TYPE_1012C_SOC_X22_E = 598,
        PROD_TYPE_1012H_SOC_V40 = 599,
        PROD_TYPE_1012H_SOC_V41 = 600,
        PROD_TYPE_1212A_SOC_V10 = 601,
        PROD_TYPE_1212B_SOC_V10 = 602,
        PROD_TYPE_1212C_SOC_V11 = 603,
        PROD_TYPE_1212G_SOC_V10 = 604,
        PROD_TYPE_1212G_SOC_X20 = 605,
        PROD_TYPE_1212M_SOC_V17 = 606,
        PROD_TYPE_1212_SOC_V17 = 607,
        PROD_TYPE_1417H_SOC_V11 = 608,
        PROD_TYPE_1417MG_SOC_V40 = 609,
        PROD_TYPE_1417M_SOC_V17 = 610,
        PROD_TYPE_1417PDW_SOC_X22 = 611,
        PROD_TYPE_1417_SOC_V17 = 612,
        PROD_TYPE_1417_SOC_X20 = 613,
        PROD_TYPE_1520C_SOC_X22 = 614,
        PROD_TYPE_1520S_SOC_X2C = 615,
        PROD_TYPE_1620C_SOC_V40 = 616,
        PROD_TYPE_1700x1000_SOC_V40ida = 617,
        PROD_TYPE_1717C7_SOC_V10 = 618,
        PROD_TYPE_1717C7_SOC_V20 = 619,
        PROD_TYPE_1717C7_SOC_V2x = 620,
        PROD_TYPE_1717C_SOC_V11 = 621,
        PROD_TYPE_1717C_SOC_V17 = 622,
        PROD_TYPE_1717MGV_SOC_V10_X = 623,
        PROD_TYPE_1717M_SOC_V17 = 624,
        PROD_TYPE_1717_948A = 625,
        PROD_TYPE_1717_SOC_V10 = 626,
        PROD_TYPE_2530C_SOC_X22 = 627,
        PROD_TYPE_2530H_SOC_X22 = 628,
        PROD_TYPE_2530MG_V2123D_SOC_X22 = 629,
        PROD_TYPE_2530M_SOC_X22 = 630,
        PROD_TYPE_2530W_SOC_V1X = 631,
        PROD_TYPE_3025C_SOC_V40 = 632,
        PROD_TYPE_3040PDW_SOC_X22 = 633,
        PROD_TYPE_3540M37SE_SOC_X22 = 634,
        PROD_TYPE_3545PF10W_SOC_X22 = 635,
        PROD_VIRTUAL = 636,
        PROD_ZEUS = 637,
        PT_1008CRX = 638,
        PT_12121C_STM_E = 639,
        PT_1512AGx_Plus = 640,
        PT_1513AGx_Plus = 641,
        PT_1613AGx_Plus = 642,
        PT_1616DX_Real = 643,
        PT_1923AGx_Plus = 644,
        PT_1923CT_40_Plus = 645,
        PT_23130 = 646,
        PT_2329J_Plus = 647,
        PT_2520VZ_MED_Plus = 648,
        PT_3037CRX = 649,
        PT_3043DR = 650,
        PT_3440CRX = 651,
        PT_3543AGx = 652,
        PT_3543CH_NANOSCAN = 653,
        PT_3543CRX = 654,
        PT_3543DR_WD = 655,
        PT_3543DX_Real = 656,
        PT_4040CRX = 657,
        PT_4336DRW = 658,
        PT_4336DX = 659,
        PT_4340DR_DARWIN = 660,
        PT_4949CRX = 661,
        PT_51313CRX = 662,
        PT_6060CRX = 663,
        PT_61313CRX = 664,
        PT_HC003 = 665,
        PT_HC1212DR = 666,
        PT_HC143D = 667,
        PT_HC1616CV = 668,
        PT_HC2121CV_Cydetec = 669,
        PT_HC3543DR = 670,
        PT_HC4336DR = 671,
        PT_HC4336DRF = 672,
        PT_HC4343DRF_NOCR = 673,
        PT_HC4343DRF_NOCR_JP = 674,
        PT_HC4343DRF_NOCR_JP_2 = 675,
        PT_HC4343DR_NOCR = 676,
        PT_HC4343DR_NOCR_JP = 677,
        PT_HC4343DR_NOCR_JP_2 = 678,
        PT_JXCHC0404 = 679,
        PT_JXCHC1010DRNB0 = 680,
        PT_JXCHC1010DRNB1 = 681,
        PT_JXCHC1616CV = 682,
        PT_JXCHC2121C = 683,
        PT_JXCHC2121CR = 684,
        PT_JXCHC3030C = 685,
        PT_JXCHC3543C = 686,
        PT_JXCHC4040C = 687,
        PT_JXCHC4343C = 688,
        PT_JXCHC4343DRX = 689,
        PT_SXD1010DR = 690,
        PT_SXD1010DRF_COD = 691,
        PT_SXD1010DRF_LA = 692,
        PT_SXD1010DRF_LAX = 693,
        PT_SXD1010DRF_VET = 694,
        PT_SXD1010DRG = 695,
        PT_SXD1010DRG_JP = 696,
        PT_SXD1010DRNB0 = 697,
        PT_SXD1010DRNB1 = 698,
        PT_SXD1212CR = 699,
        PT_SXD1212CV = 701,
        PT_SXD1212CVNB0 = 702,
        PT_SXD1212CVNB1 = 703,
        PT_SXD1212DR = 704,
        PT_SXD1308CV1 = 705,
        PT_SXD1313DR = 706,
        PT_SXD1313DR_B = 707,
        PT_SXD1338DR_JP = 708,
        PT_SXD1414CVNB0 = 709,
        PT_SXD1515DR_JP_75 = 710,
        PT_SXD1616CV = 711,
        PT_SXD1616CVNB0 = 712,
        PT_SXD1616CVNB1 = 713,
        PT_SXD1616DR = 714,
        PT_SXD1717CV = 715,
        PT_SXD1717CV_2 = 716,
        PT_SXD1917DR = 717,
        PT_SXD2020DR = 718,
        PT_SXD2121CRH = 719,
        PT_SXD2121CRNB0 = 720,
        PT_SXD2121CRNB1 = 721,
        PT_SXD2121CV = 722,
        PT_SXD2121CVA = 723,
        PT_SXD2121CVCON = 724,
        PT_SXD2121CVH = 725,
        PT_SXD2121CVNB0 = 726,
        PT_SXD2121CVNB1 = 727,
        PT_SXD2121SRNB0 = 728,
        PT_SXD2222MG = 729,
        PT_SXD2418CVNB0 = 730,
        PT_SXD2418CVNB1 = 731,
        PT_SXD2530CV = 732,
        PT_SXD2530CVYK = 733,
        PT_SXD2542DR = 734,
        PT_SXD2828DR = 735,
        PT_SXD3030C = 736,
        PT_SXD3030CRNB0 = 737,
        PT_SXD3030CRNB1 = 738,
        PT_SXD3030CV = 739,
        PT_SXD3030C_65 = 740,
        PT_SXD3030C_95 = 741,
        PT_SXD3030DR = 742,
        PT_SXD3030DRNB0 = 743,
        PT_SXD3030DRNB1 = 744,
        PT_SXD3543DR = 745,
        PT_SXD3543DRNB0 = 746,
        PT_SXD3543DRNB1 = 747,
        PT_SXD3543SP = 748,
        PT_SXD3738CSPLIT = 749,
        PT_SXD4030C = 750,
        PT_SXD4030CR = 751,
        PT_SXD4030CRX = 752,
        PT_SXD4030CV = 753,
        PT_SXD4336C = 754,
        PT_SXD4336CSPLIT = 755,
        PT_SXD4336CSPLIT_RX = 756,
        PT_SXD4336DR = 757,
        PT_SXD4336DRX = 758,
        PT_SXD4336DR_WD = 759,
        PT_SXD4336SCPLITD = 760,
        PT_SXD4336SXRAY = 761,
        PT_SXD4336SXRAY_DR = 762,
        PT_SXD4336S_NEWFPGA = 763,
        PT_SXD4343BX = 764,
        PT_SXD4343C = 765,
        PT_SXD4343D1X1 = 766,
        PT_SXD4343S_NEWFPGA = 767,
        PT_SXD6464 = 768,
        PT_SXD6464DRX = 769,
        PT_SXD6464_CR = 770,
        PT_SXD_1008CV_LT = 771,
        PT_Z001 = 772,
        PT_iStation = 773,
        Peph0606N = 774,
        Peph0808N = 775,
        PephS0808N = 776,
        ProdType_Chorus = 777,
        ProdType_ChorusPlus = 778,
        Prod_SCN1717A = 779,
        Prod_T_0808BK = 780,
        Prod_T_0808BK_DVI = 781,
        Prod_T_0909BK = 782,
        Prod_T_0909BK_DVI = 783,
        Prod_T_1012B = 784,
        Prod_T_1012B_DVI = 785,
        Prod_T_1310BZ = 786,
        Prod_T_1310BZ_DVI = 787,
        Prod_T_1410A = 788,
        Prod_T_1410B = 789,
        Prod_T_1410BA = 790,
        Prod_T_1410BA_DVI = 791,
        Prod_T_1410B_DVI = 792,
        Prod_T_1410CA_LVDS = 793,
        Prod_T_1412B = 794,
        Prod_T_1412B_DVI = 795,
        Prod_T_1417CA = 796,
        Prod_T_1417CC = 797,
        Prod_T_1417GZ = 798,
        Prod_T_1616B = 799,
        Prod_T_1616B_DVI = 800,
        Prod_T_1616CH = 801,
        Prod_T_1616CHII_IM9 = 802,
        Prod_T_1616CXI_HQ = 803,
        Prod_T_1616CXI_HQ_LVDS = 804,
        Prod_T_1616ChXI = 805,
        Prod_T_1616ChXI_IM9 = 806,
        Prod_T_1616GZ = 807,
        Prod_T_1616GZ_DVI = 808,
        Prod_T_1616GZ_LVDS = 809,
        Prod_T_1942CS = 810,
        Prod_T_1942CXI = 811,
        Prod_T_1942CXI_DVI = 812,
        Prod_T_2020CA = 813,
        Prod_T_2020CC = 814,
        Prod_T_2530D = 815,
        Prod_T_2530D_DVI = 816,
        Prod_T_3543CA_DVIx = 817,
        Prod_T_3543CA_LVDSx = 818,
        Prod_T_4335BZ = 819,
        Prod_T_4335BZ_LVDS = 820,
        TFDW3643 = 821,
        UIS1012_A1_B = 822,
        UIS1214P_C1_EX = 823,
        UIS1214P_C1_GE = 824,
        UIS1214Q_B1_B = 825,
        UIS1214Q_C1_SELRITIX_B1 = 826,
        UIS1214Q_F2_Th = 827,
        UIS1214_C1_JV = 828,
        UIS1414P_B1_BP = 829,
        UIS1414P_B1_C = 830,
        UIS1414P_B1_D = 831,
        UIS1414P_B1_HQ = 832,
        UIS1414P_B1_P = 833,
        UIS1414P_B2_ML = 834,
        UIS1415T_B1_PO = 835,
        UIS1417_A1_B = 836,
        UIS1616P_B2_A = 837,
        UIS1616P_B2_PHD = 838,
        UIS1616P_B3_PHD = 839,
        UIS1616W_B2_A = 840,
        UIS1616_A1_B = 841,
        UIS1621_A2 = 842,
        UIS1717W_B3_A = 843,
        UIS1717_A1_B = 844,
        UIS1717_C2_B = 845,
        UIS1814Q_A3_B1 = 846,
        UIS1815Q_A3_B1 = 847,
        UIS2430F_L_C2_DF_5250 = 848,
        UIS2430_A1_B = 849,
        UIS2430_B2_DB_Pellelin = 850,
        UIS2430_B2_PHD = 851,
        UIS2430_L_B2_DF_5250 = 852,
        UIS2430_L_D2_DH = 853,
        UIS2530_A1_PX = 854,
        UIS2530_A1_SE = 855,
        UIS2530_A3_PX = 856,
        UIS2530_B2_A = 857,
        UIS2730_A2_DA_5040 = 858,
        UIS3021_A1_A = 859,
        UIS3543_A1_B = 860,
        /// <summary>
        /// Unknow is the ordinary value 861, not 0. It equals no other member, so a check for an
        /// unknown product must name it explicitly and cannot rely on the default.
        /// </summary>
        Unknow = 861,
        VENUS1417B = 862,
        VeneziaS1012_A1_B = 863,
        VeneziaV1317_B1 = 864,
        Venu1717X = 865,
        VenuM1417 = 866,
        VenuM1417F = 867,
        VenuM1417S = 868,
        VenuM1440 = 869,
        VenuM1717 = 870,
        VenuM1717F = 871,
        VenuM1717L = 872,
        VenuM2430N = 873,
        WD4012CAS = 874,
        // The X names OptimizeGenerateGainDefectPageVM's comments pair with a product number
        // (and the Venus list DetPage compares by number) take that number, as its only name
        // (Scan and Add WorkDir print it for the template folder).
        X000 = 875,
        X000H = 876,
        X001 = 877,
        X001H = 878,
        X002 = 879,
        X002I = 880,
        X003 = 881,
        X003H = 882,
        X003S = 883,
        X003S50 = 884,
        X10 = 885,
        /// <summary>
        /// X109I, X24I_3, X51I and similar members take small numbers inside the older range, while
        /// most X names count up from 875. Sorting by name and sorting by value give different
        /// orders.
        /// </summary>
        X109I = 109,
        X11I = 887,
        X120DXDD = 72,
        X120IIC = 128,
        X120IICV2 = 890,
        X120V1A = 891,
        X120VIS = 892,
        X123IIIS = 123,
        X150I = 150,
        X154IIF = 895,
        X154IIF_7 = 896,
        X154IIF_9 = 897,
        X160I = 160,
        X160IIG = 899,
        X160IIS = 900,
        X166I = 166,
        X167I = 167,
        X187I = 187,
        X24I_3 = 24,
        X255I = 255,
        X270 = 270,
        X272 = 272,
        X288 = 288,
        X32I = 909,
        X37I = 910,
        X39I = 911,
        X41I = 912,
        X42I = 913,
        X42IA = 173,
        X42I_2A = 42,
        X45I = 916,
        X48I = 174,
        X5040 = 918,
        X5041 = 919,
        X51I = 51,
        X52I = 52,
        X53I = 53,
        X59I = 923,
        X61I = 61,
        X62I = 925,
        X75_59 = 926,
        X80I = 927,
        X92I = 92,
        X98I = 98,
        XD0808C = 930,
        XD0808CM = 931,
        XD0808I = 932,
        XD0808P = 933,
        XD0808PT = 934,
        XD0812P = 935,
        XD0909C = 936,
        XD0909I = 937,
        XD0909P = 938,
        XD1010C = 939,
        XD1010CM = 940,
        XD1012PT = 941,
        XD1013P = 942,
        XD1013PT = 943,
        XD1313PT = 944,
        XD1313PT3236 = 945,
        XD1417C = 946,
        XD1417C_Test = 947,
        XD1417P = 948,
        XD1611P = 949,
        XD1616P = 950,
        XD1617I = 951,
        XD1717P = 952,
        XD2121P = 953,
        XD4343P = 954,
        YaFeng1012 = 955,
        YaFeng1212 = 956,
        YaFeng1515 = 957,
        ZallaRo_Intereye_22FW = 958,
        ZhenDao1717XU = 959,
        ZhenDao2120 = 960,
        ZhenDao2121 = 961,
        ZhenDao2525 = 962,
        ZhenDao2530 = 963,
        ZhenDao3029 = 964,
        ZhenDao3030 = 965,
        ZhenDao3130 = 966,
        ZhenDao3229 = 967,
        ZhenDao3528 = 968,
        ZhenDao3528N = 969,
        ZhenDao4343IF = 970,
        __IDETECTOR_CW_CW3DP_R06_WL_SP = 971,
        __IDETECTOR_CW_CWWORLDMIRROR_R06_WM_SP = 972,
        __IDETECTOR_CW_D6_R06_LPC_SP = 973,
        __IDETECTOR_CW_DG45L_R06_LPC_SP = 974,
        __IDETECTOR_CW_ICW2DPW_R06_WL_SP = 975,
        __IDETECTOR_CW_R1_R06_WG_SP = 976,
        __IDETECTOR_CW_SHADOW_R06_WG_SP = 977,
        __IDETECTOR_WS_3025V_A1_R06_LPC_SP = 978,
        __IDETECTOR_WS_5013B_R06_WG_SP = 979,
        __IDETECTOR_WS_5013C_R06_WG_SP = 980,
        __IDETECTOR_WS_5013_R06_WG_SP = 981,
        __IDETECTOR_WS_5014A_R06_WM_C7 = 982,
        __IDETECTOR_WS_5014_R06_WA_PH7 = 983,
        __IDETECTOR_WS_5014_R06_WL_SP = 984,
        __IDETECTOR_WS_LA_R06_WG_SP = 985,
        __IDETECTOR_WS_WA7308_R06_WA_SP = 986,
        __IDETECTOR_WS_WA7_R06_WA_SP = 987,
        __IDETECTOR_WS_WB_R06_WG_SP = 988,
        iDetector1003_Wq = 989,
        iDetector1003_WqF = 990,
        iDetector1003_WqH = 991,
        iDetector1530_Wq = 992,
        iDetector1717 = 993,
        iDetector1717_Wq = 994,
        iDetector1717_WqH = 995,
        iDetector2022_Wq = 996,
        iDetector2022_WqF = 997,
        iDetector2430_Wq = 998,
        iDetector2430_WqF = 999,
        iDetector2529_2S_WqH = 1000,
        iDetector2530_Wq = 1001,
        iDetector2530_WqH = 1002,
        iDetector2530_WqH1 = 1003,
        iDetector2530_WqH1_PE = 1004,
        iDetector2530_WqH4 = 1005,
        iDetector30120_WqH = 1006,
        iDetector3130_Wq = 1007,
        iDetector3131_Wq = 1008,
        iDetector3131_WqH = 1009,
        iDetector3131_WqHC = 1010,
        iDetector3543_Wq = 1011,
        iDetector4336PW_WqH = 1012,
        iDetector4336_Wq = 1013,
        iDetector4336_WqH = 1014,
        iDetector4336_WqH3 = 1015,
        iDetector4336_WqHC = 1016,
        iDetector4343_Wq = 1017,
        iDetector4343_WqEA = 1018,
        iDetector4343_WqEA1 = 1019,
        iDetector4343_WqF = 1020,
        iDetector4343_WqH = 1021,
        iDetector4343_WqHC = 1022,
        iDetector4343_WqHM = 1023,
        iDetector4343_WqM = 1024,
        iDetector6430_Wq = 1025,
        iDetector930_WqFH = 1026,
        uis1616q_b1 = 1027,
        uis1616q_b2_k = 1028,
        /// <summary>
        /// The last ten members take 1029 to 1038 with no gaps, continuing after the lower-case
        /// entries at 1027 and 1028.
        /// </summary>
        PT_Jupiter_0505BN_REV2 = 1029,
        PT_Jupiter_0604V = 1030,
        PT_Jupiter_0505XN_V = 1031,
        PT_Mercu_0909V = 1032,
        PT_Mercu_0909F_AX = 1033,
        PT_Mercu_1012CT = 1034,
        PT_Mercu_1717V_A = 1035,
        PT_Pluto_1613C = 1036,
        PT_Europa_1616C = 1037,
        PT_Mercu_0907V = 1038,
    }

    [Flags]
    public enum AcqPipelinePreprocessOption
    {
        /// <summary>
        /// Pre and post offset use the high bits 0x10000 and 0x20000, while the hardware pre and
        /// post offsets use 0x1 and 0x2. A pre-offset together with a hardware offset is therefore
        /// 0x10001 = 65537. TemplateType uses the same four values, member for member.
        /// </summary>
        ACQ_PreProc_Offset = 0x10000,
        ACQ_PreProc_Post_Offset = 0x20000,
        ACQ_PreProc_Hardware_Offset = 0x1,
        ACQ_PreProc_Hardware_Post_Offset = 0x2,
    }

    [Flags]
    public enum TemplateType
    {
        /// <summary>
        /// Each member equals the AcqPipelinePreprocessOption member in the same position
        /// (OffsetPre 0x10000 with ACQ_PreProc_Offset, and so on), so a cast between the two types
        /// keeps names paired. CorrectOption_OffsetPre is also
        /// EnmCorrectOption.CorrectOption_Offset and
        /// Enm_CorrectOption.CORRECT_SET_OPTION_CURRENT_OFFSET.
        /// </summary>
        CorrectOption_OffsetPre = 0x10000,
        CorrectOption_OffsetPost = 0x20000,
        CorrectOption_OffsetHardware = 0x1,
        CorrectOption_OffsetPostHardware = 0x2,
    }

    [Flags]
    public enum EnmCorrectOption
    {
        /// <summary>
        /// Offset 0x10000, gain 0x40000 and defect 0x100000 are bits 16, 18 and 20. All three
        /// together are 0x150000 = 1376256, and offset with gain is 0x50000 = 327680. Bit 17
        /// (0x20000) has no name here, though TemplateType uses it for post offset.
        /// </summary>
        CorrectOption_Offset = 0x10000,
        CorrectOption_GainImg = 0x40000,
        CorrectOption_Defect = 0x100000,
    }

    [Flags]
    public enum Enm_CorrectOption
    {
        /// <summary>
        /// SW_PRE_OFFSET_ONLY is 0x1, the value AcqPipelinePreprocessOption gives the hardware
        /// offset, so these flags do not carry over by a cast. The current offset and gain bits
        /// match EnmCorrectOption's 0x10000 and 0x40000.
        /// </summary>
        CORRECT_SET_OPTION_SW_PRE_OFFSET_ONLY = 0x1,
        CORRECT_SET_OPTION_CURRENT_OFFSET = 0x10000,
        CORRECT_SET_OPTION_CURRENT_GAIN = 0x40000,
    }

    public enum Activity_RetVal
    {
        /// <summary>
        /// 0 means succeeded and 1 means busy. In ErrorCode the same 1 means a task is pending, so
        /// do not read one return type through the other.
        /// </summary>
        RET_SUCCEED = 0,
        RET_ACTIVITY_BUSY = 1,
    }

    public enum AttrID
    {
        /// <summary>
        /// 5301 is also Enm_SdkEventID.EID_Notify_Progress. The temporary defect file and the test
        /// ID follow at 5302 and 5303.
        /// </summary>
        AttrID_ProgressPos = 5301,
        FPD_ATTR_ID_LOAD_TEMPORARY_DEFECT_FILE = 5302,
        FPD_ATTR_ID_TEST_03 = 5303,
    }

    public enum BoardCmdDefine
    {
        /// <summary>
        /// Each odd number reads a map and the even number after it writes the same map (4101/4102,
        /// 4103/4104). DetectorMethod pairs the other way round, with write first.
        /// </summary>
        Ipc_ReadVTMap = 4101,
        Ipc_WriteVTMap = 4102,
        Ipc_ReadLagGhostMap = 4103,
        Ipc_WriteLagGhostMap = 4104,
    }

    /// <summary>
    /// These are int constants, not an enum, so they pass to int parameters without a cast. Sleep
    /// and wake (1024, 1025) are the same numbers as SDKCommand.SleepDetector/WakeUpDetector and
    /// DetectorAttrID.Sleep/Exit_Sleep.
    /// </summary>
    public static class CECommand
    {
        /// <summary>
        /// 1004 is also SDKCommand.Acquire, CmdId.CmdStartAcq and DetectorCmdID.CMD_Dtor_StartAcq.
        /// </summary>
        public const int CE_CMD_F_IMAGE_ACQUISITION = 1004;
        public const int CE_CMD_F_IMAGE_ACQUISITION_2 = 1006;       // SDKCommand.Acq2
        public const int CE_CMD_F_FLUORO_ACQ = 1007;
        public const int CE_CMD_F_SLEEP = 1024;
        public const int CE_CMD_F_WAKEUP = 1025;
    }

    /// <summary>
    /// CmdID and CmdId are separate types that differ only in letter case, which C# keeps apart.
    /// They give 1001 different names: CmdID_AckImageComplete here, CmdTryStartAcq there.
    /// </summary>
    public enum CmdID
    {
        /// <summary>
        /// 1001 and 1012 repeat EventNotify.FPD_ImageReady and FPD_ImageGainCorrected, and
        /// CmdID_StartExpWindow (1005) repeats FPD_ReadDataExpEnable. The other members run 3101 to
        /// 3119 with 3114 unnamed, plus 3701.
        /// </summary>
        CmdID_AckImageComplete = 1001,
        CmdID_AckProcessedImageComplete = 1012,
        CmdID_AckCorrImageComplete = 3101,
        CmdID_AckCaliImageComplete = 3102,
        CmdID_WaitImageTimeout = 3103,
        CmdID_WaitStaticImageTimeout = 3104,
        CmdID_StartExpWindow = 1005,
        CmdID_StartExpControl = 3105,
        CmdID_ErrorMessage = 3106,
        CmdID_InitAcqCalib = 3107,
        CmdID_SelectIndexImage = 3108,
        CmdID_SelectGroupImage = 3109,
        CmdID_PreAcqControl = 3110,
        CmdID_ClearAcq = 3111,
        CmdID_ForceSingleAcq = 3112,
        CmdID_RestorePreparePowerOnStage = 3113,
        /// <summary>
        /// 3701 is the download number shared by EnmCaliCmdID,
        /// DetectorCmdID.CMD_Corr_DownloadCalibFile,
        /// EM_DETECTOR_FUNC.DETECTOR_FUNC_DOWNLOAD_TEMPLATES, SDK_INTERFACE.SDK_DOWNLOAD_FILE and
        /// SDK_CALLBACK_TASK.TASK_DOWN_LOAD.
        /// </summary>
        CmdID_DownloadFile = 3701,
        CmdID_ConnectFireTestExpButtonReleased = 3115,
        CmdID_CancelExpWindow = 3116,
        CmdID_CreatTemplate = 3117,
        CmdID_GenDefect = 3118,
        CmdID_CreateRegistration = 3119,
    }

    public enum EnmCaliCmdID
    {
        CmdID_DownloadFile = 3701,
    }

    public enum CmdId
    {
        /// <summary>
        /// 1001, 1004 and 1005 match SDKCommand.PrepareAcq, Acquire and StopAcq by number. The
        /// image commands follow at 3201 to 3205 with no gaps.
        /// </summary>
        CmdTryStartAcq = 1001,
        CmdStartAcq = 1004,
        CmdStopAcq = 1005,
        CmdExpReady = 3201,
        CmdReadyToRecvImage = 3202,
        CmdSaveImage = 3203,
        CmdTempSaveImage = 3204,
        CmdGetBrightDarkField = 3205,
    }

    public enum CmdName
    {
        /// <summary>
        /// The IDC values run 6001 to 6004. The asynchronous result has its own failure number,
        /// 6004, right after its success number, 6003.
        /// </summary>
        IDC_REQ_VALUE = 6001,
        IDC_EVT_REQUEST = 6002,
        IDC_EVT_ASYNRESULT = 6003,
        IDC_EVT_ASYNRESULT_FAIL = 6004,
    }

    /// <summary>
    /// The triple 4 succeeded, 5 failed, 6 cancelled recurs in DetectorEvent,
    /// RAYEVT_DEVICE_TASK_RESULT and SDK_Callback_Events, where 6 is named aborted.
    /// Enm_DetectorEvent names 6 correction done instead, so read a 6 through the type its event
    /// came from.
    /// </summary>
    public enum ConstDefinition
    {
        CMD_WARNING = 4,    // the task-succeeded event, as every other page waits for
        CMD_ERROR = 5,
        CMD_CANCEL = 6,
    }

    public enum DetAutoUpdateStatus
    {
        /// <summary>
        /// Idle is 0 and therefore the default; Gain and UpdateAll are 1 and 2.
        /// </summary>
        Idle = 0,
        Gain = 1,
        UpdateAll = 2,
    }

    public enum DetOpCode
    {
        /// <summary>
        /// The dual-energy operations run 3301 to 3304 with no gaps: select, offset template,
        /// acquisition, quit.
        /// </summary>
        SelectDualEnergyMode = 3301,
        GenDualEnergyOffsetTemplate = 3302,
        DualEnergyAcq = 3303,
        QuitDualEnergyMode = 3304,
    }

    // Event IDs of DetCfgPage.ProcessEvent (04, 05 and 06 as its comments show).
    public static class NotifyEventsManager
    {
        public const int EventId_UpdateDebugValue = 4;
        public const int EventId_ExecuteCommandFeedback = 5;
        public const int EventId_ErrorMessage = 6;
        /// <summary>
        /// 7 continues the event IDs after 4 to 6.
        /// </summary>
        public const int EventId_SetShockTime = 7;
    }

    public static class DetectorAttrID
    {
        /// <summary>
        /// RAM reads are 9 and RAM writes are 8, while ROM reads are 10 and ROM writes are 11. The
        /// read/write order flips between the pairs, so neither can be derived from the other by
        /// the same ±1.
        /// </summary>
        public const int RAM_Read_Attrs = 9;
        public const int RAM_Write_Attrs = 8;
        public const int ROM_Read_Attrs = 10;
        public const int ROM_Write_Attrs = 11;
        /// <summary>
        /// Reset is 12. 13 and 14 have no names, and log upload, parameter recovery and license
        /// download take 15 to 17.
        /// </summary>
        public const int Reset = 12;
        /// <summary>
        /// Sleep and Exit_Sleep reuse SDKCommand's 1024 and 1025. UpgradeFirmWare reuses
        /// Enm_Command.Cmd_PerformFirmwareUpgrade's 2008.
        /// </summary>
        public const int Sleep = 1024;
        public const int Exit_Sleep = 1025;
        public const int UpgradeFirmWare = 2008;
        public const int Upload_Log = 15;
        public const int Recover_Param = 16;
        public const int Download_license = 17;
        // The sensor reads are the commands DetCfgPage's sensor rows send (2010, 2011, 2039, 2017, 2016).
        public const int Temperatrue_Read = 2010;
        public const int Humidity_Read = 2011;
        public const int Hall_Sensor = 2039;
        public const int Electricity = 2017;
        public const int RdShockThreshold = 2016;
        /// <summary>
        /// The shock commands 23 to 27 and ship mode 28 and 29 have no gaps, and 18 to 22 have no
        /// names. The threshold read is 2016 in the sensor block, but the threshold write is 23.
        /// </summary>
        public const int WrShockThreshold = 23;
        public const int ReadShockLog = 24;
        public const int ResetShockCounter = 25;
        public const int SetTimeShock = 26;
        public const int GetTimeShock = 27;
        public const int Enter_ShipMode = 28;
        public const int Quit_ShipMode = 29;
        /// <summary>
        /// These three are separate int copies of Enm_AttrId.Attr_UROM_SequenceIntervalTime_W,
        /// Attr_UROM_PGA_W and Attr_UROM_BinningMode_W (2505, 2513, 2583). Changing a number here
        /// does not change the enum.
        /// </summary>
        public const int SequenceIntervalTime_W = 2505;
        public const int PGA_W = 2513;
        public const int BinningMode_W = 2583;
    }

    public enum DetectorCmdID
    {
        /// <summary>
        /// PrepAcq 1001 and StartAcq 1004 reuse SDKCommand.PrepareAcq and Acquire. The rest run
        /// 3401 to 3411 with 3408 unnamed, plus the calibration download at 3701.
        /// </summary>
        CMD_Dtor_Init = 3401,
        CMD_Dtor_PrepAcq = 1001,
        CMD_Dtor_PrepAcqForOffset = 3402,
        CMD_Dtor_PrepAcqForGain = 3403,
        CMD_Dtor_PrepAcqForDefect = 3404,
        CMD_Dtor_StartAcq = 1004,
        CMD_Dtor_SelectImg = 3405,
        CMD_Dtor_CancelExpWindowTimer = 3406,
        CMD_Corr_UpdateCorrect = 3407,
        CMD_Corr_DownloadCalibFile = 3701,
        CMD_Corr_GenerateGain = 3409,
        CMD_Corr_GenerateDefect = 3410,
        CMD_Corr4_GenerateGrid = 3411,
    }

    public static class DetectorEvent
    {
        /// <summary>
        /// These int constants match ConstDefinition's 4 to 6. The correction file list and expiry
        /// notices are 3501 and 3502.
        /// </summary>
        public const int INVOKE_EVENT_STATUS_SUCCEED = 4;
        public const int INVOKE_EVENT_STATUS_FAILED = 5;
        public const int INVOKE_EVENT_STATUS_CANCELED = 6;
        public const int INVOKE_EVENT_GET_CORRECTION_FILE_LIST = 3501;
        public const int INVOKE_EVENT_NOTIEY_CORRECTION_EXPIRED = 3502;
    }

    public enum DetectorMethod
    {
        /// <summary>
        /// The two queries are 3601 and 3602. Then come write-and-read pairs with the write first:
        /// license 3603/3604 and custom ROM 3605/3606.
        /// </summary>
        METHOD_Query_Last_ImageID = 3601,
        METHOD_Query_Last_Image = 3602,
        METHOD_Write_LicenseData = 3603,
        METHOD_Read_LicenseData = 3604,
        METHOD_Write_Custom_Rom = 3605,
        METHOD_Read_Custom_Rom = 3606,
    }

    public enum DetectorPropID
    {
        UROM_PROGRESS = 5311,
    }

    public enum EM_DETECTOR_FUNC
    {
        /// <summary>
        /// The subset switch is 7, apart from the file functions 3701 to 3707. SDK_INTERFACE gives
        /// 7 and 3701 to 3706 other names, while 3707 appears in neither SDK_INTERFACE nor
        /// SDK_CALLBACK_TASK.
        /// </summary>
        DETECTOR_FUNC_SET_SUBSET = 7,
        DETECTOR_FUNC_DOWNLOAD_TEMPLATES = 3701,
        DETECTOR_FUNC_UPLOAD_CORRECTION_FILE = 3702,
        DETECTOR_FUNC_GET_CORRECTION_FILELIST = 3703,
        DETECTOR_FUNC_ACTIVITE_CORRECTION_FILE = 3704,
        DETECTOR_FUNC_UPDATE_OFFSET = 3705,
        DETECTOR_FUNC_UPDATE_FREQCOEFF = 3706,
        DETECTOR_FUNC_EXPODYNAMIC_RECOVERY = 3707,
    }

    public enum ENM_Error
    {
        /// <summary>
        /// 1007, the same busy number as ErrorCode.ERR_FPD_BUSY.
        /// </summary>
        Error_DetectorBusy = 1007,
    }

    public enum ENM_Event
    {
        /// <summary>
        /// Success 4 and execute error 5 follow the common 4/5 pair. The other events take 3801 to
        /// 3805 and are declared interleaved with them.
        /// </summary>
        Command_ResponseSuccess = 4,
        Error_RuningError = 3801,
        Error_ExecuteError = 5,
        CODE_SYS_Only_Event = 3802,
        Info_DetectorNeedStateSwitch = 3803,
        Error_RebootFailure = 3804,
        Info_OptimizePreExpView = 3805,
    }

    public enum EnmExpMode
    {
        /// <summary>
        /// DR is 0 and therefore the default.
        /// </summary>
        DR = 0,
        Both = 1,
    }

    public enum EnmMessageIDEx
    {
        /// <summary>
        /// 1001 and 1012 repeat EventNotify's image-ready numbers. Command success and failure use
        /// 4 and 5, and the rest run 3901 to 3907.
        /// </summary>
        Message_ImageIsReady = 1001,
        Message_PushImageIsReady = 1012,
        Message_SaveImageSucceed = 3901,
        Message_PostEnableCallback = 3902,
        Message_SendCmdFailed = 5,
        Generate_Failed_SendCmdFailed = 3903,
        Generate_Failed_CallbackParamError = 3904,
        Message_SendCmdSucceed = 4,
        Message_SendCorrectionCmdSucceed = 3905,
        Generate_Failed_SendCmdTimeOut = 3906,
        Message_CommandResponseTimeout = 3907,
    }

    public enum EnmTriggerMode
    {
        /// <summary>
        /// These match Enm_TriggerMode.Sync (9) and Auto (12), so a cast between the two keeps
        /// these names paired.
        /// </summary>
        Trigger_Sync = 9,
        Trigger_Auto = 12,
    }

    public enum TriggerMode
    {
        /// <summary>
        /// Exposure 1 equals Enm_TriggerMode.Inner, and Freesync 5 equals
        /// Enm_TriggerMode.Enm_FreeSync and AED.
        /// </summary>
        Exposure = 1,
        Freesync = 5,
    }

    public enum Enm_AcqMode
    {
        /// <summary>
        /// STATIC 0 is the default. The dynamic modes are 129 to 131, and AcqMode_Freesync uses 5,
        /// Enm_TriggerMode's number for Enm_FreeSync.
        /// </summary>
        STATIC = 0,
        FLEXIBLY_DYNAMIC = 129,
        DYNAMIC8064 = 130,
        DYNAMIC_HG = 131,
        AcqMode_Freesync = 5,
    }

    public enum Enm_AcquireEvent
    {
        ACQ_EVT_DOWNLOAD_READY = 4201,
    }

    public enum Enm_Answer
    {
        /// <summary>
        /// 0 means done and 1 means still operating, the same pattern as ErrorCode's 0 and 1.
        /// </summary>
        AR_OK = 0,
        AR_OPERATING = 1,
    }

    public enum Enm_Binning
    {
        /// <summary>
        /// For BINNING_1 to BINNING_16 the value is an exponent, so the factor is 1 &lt;&lt; value.
        /// For example, BINNING_8 = 3 gives 1 &lt;&lt; 3 = 8, and BINNING_16 = 4 gives 16. The rule
        /// stops there: 5, 6 and 7 are not exponents.
        /// </summary>
        BINNING_1 = 0,
        BINNING_2 = 1,
        BINNING_4 = 2,
        BINNING_8 = 3,
        BINNING_16 = 4,
        BINNING_EVEN = 6,
        BINNING_SF_ASYM = 7,
        /// <summary>
        /// BIN_1X1, BIN_2X2 and BIN_4X4 equal BINNING_1, BINNING_2 and BINNING_4 (0, 1, 2), and
        /// Enm_Binning_1 is another 0. BIN_3X3 is 5, which no BINNING_ name uses and the shift rule
        /// cannot produce.
        /// </summary>
        BIN_1X1 = 0,
        BIN_2X2 = 1,
        BIN_3X3 = 5,
        BIN_4X4 = 2,
        Enm_Binning_1 = 0,
    }

    public enum Enm_CalibrationFlow
    {
        /// <summary>
        /// The only member is 0, so it is also the default.
        /// </summary>
        CF_UnionLookup = 0,
    }

    public enum Enm_CallbackEvent
    {
        /// <summary>
        /// Single frame 1001 matches the common image event, and Abort 6 the common cancel number.
        /// The calibration frame events are 4301 and 4302.
        /// </summary>
        CBEvent_SingleFrame = 1001,
        CBEvent_CalFrameInfo = 4301,
        CBEvent_CalStartOneItem = 4302,
        CBEvent_Abort = 6,
    }

    public enum Enm_Callback_ID
    {
        // The CRC debug panel's events 4 (done) and 5 (refused), as the program's other copy shows.
        DETECTOR_WORKSTATUS = 4,
        DETECTOR_REJECTWORK = 5,
        DETECTOR_ADVANCEERR = 4403,
        DETECTOR_REQACK = 4404,
    }

    public enum Enm_Command
    {
        /// <summary>
        /// Connect is 2 and Disconnect is 3. 3 is also SDKCommand.Disconnect and
        /// EnumCb.CB_DISCONNECT, and 2008 equals DetectorAttrID.UpgradeFirmWare.
        /// </summary>
        Cmd_ConnectToDetector = 2,
        Cmd_DisconnectFromDetector = 3,
        Cmd_PerformFirmwareUpgrade = 2008,
    }

    public enum Enm_CommandType
    {
        Enm_DownloadFPDCalibrationFilePath = 5321,
    }

    public enum Enm_ConnectFireEventType
    {
        CFETEventButtonReleased = 1,
    }

    public enum Enm_DetectorEvent
    {
        /// <summary>
        /// 5 means failure as elsewhere, but 6 means correction done here, not cancel. Status and
        /// timeout are 4501 and 4502.
        /// </summary>
        TYPE_EVET_STATUS = 4501,
        TYPE_EVET_FAILED = 5,
        TYPE_EVET_CORRECT_DONE = 6,
        TYPE_EVET_TIMEOUT = 4502,
    }

    public enum Enm_DetectorEventParam
    {
        /// <summary>
        /// 0, the number Enm_ConnectionState gives Conn_BROKEN and ST_CH_STATE_SCAN_DONE.
        /// </summary>
        ST_CH_STATE_RESET = 0,
    }

    public enum Enm_DetectorFunMap
    {
        /// <summary>
        /// 3412 is one above DetectorCmdID.CMD_Corr4_GenerateGrid (3411).
        /// </summary>
        enm_Fun_Map_SetTempOffsetMethod = 3412,
        // init and select image: the numbers the template page's handler waits for (3002/4008, 3004)
        enm_Fun_Map_InitGain2 = 3002,
        enm_Fun_Map_InitFactoryGain = 4008,
        /// <summary>
        /// Selection is 3004 here and in Enm_InvokeActionCode.ICode_Correct_LoadGainImageByIndex.
        /// Enm_Operation.OPT_SELECT_IMAGELIST is 3005, so the two selection numbers are not
        /// interchangeable.
        /// </summary>
        enm_Fun_Map_SelectImage = 3004,
    }

    public enum Enm_DetectorMethod
    {
        TYPE_SET_CORRECT = 6,
    }

    public enum Enm_DetectorState
    {
        /// <summary>
        /// The members are declared out of numeric order; by value the states are offline 0, idle
        /// 1, sleep 2, wake-up 3, operation 4.
        /// </summary>
        DS_OFFLINE = 0,
        DS_SLEEP = 2,
        DS_WAKEUP = 3,
        DS_OPERATION = 4,
        Enm_State_Idle = 1,
    }

    public enum Enm_State
    {
        /// <summary>
        /// State_IdleInited 1 equals Enm_DetectorState.Enm_State_Idle and
        /// Enm_IDetState.EN_INITIALIZED.
        /// </summary>
        State_IdleInited = 1,
    }

    public enum Enm_IDetState
    {
        EN_INITIALIZED = 1,
    }

    public enum ProdStatus
    {
        /// <summary>
        /// Run is 1 and Breakoff is 0, so default(ProdStatus) is Breakoff, not Run.
        /// </summary>
        Run = 1,
        Breakoff = 0,
    }

    public enum Enm_DeviceErrorCode
    {
        /// <summary>
        /// 0 means success and 1 pending, as in ErrorCode. Cancel is 11, a number ErrorCode leaves
        /// unnamed.
        /// </summary>
        EDC_OP_SUCCESS = 0,
        EDC_OP_TASKPENDING = 1,
        EDC_OP_CANCEL = 11,
    }

    public enum Enm_ErrorCode
    {
        /// <summary>
        /// Err_WaitACK 1 is the pending value in this type.
        /// </summary>
        Err_OK = 0,
        Err_WaitACK = 1,
    }

    public enum Enm_RetCode
    {
        ERR_GENERAL_ERROR = 12,
    }

    public enum RetCode
    {
        /// <summary>
        /// 0 means ok and 1 means still running. The calibration timeout is 13.
        /// </summary>
        RetCode_OK = 0,
        RetCode_ActionRunning = 1,
        RetCode_CalibTimeOut = 13,
    }

    public enum ErrorID
    {
        NoError = 0,
        ResponsePending = 1,
    }

    public enum SCAN_ERR_CODE
    {
        /// <summary>
        /// SCAN_SUCCESS and the success members of the next four types are all 0, so each type's
        /// default value is its success.
        /// </summary>
        SCAN_SUCCESS = 0,
    }

    public enum SDK_CALLBACK_RET_CODE
    {
        SDK_SUCCESS = 0,
    }

    public enum SdkEventErrorCode
    {
        ErrorNone = 0,
    }

    public enum SdkEventWarningCode
    {
        /// <summary>
        /// 1007, the busy number shared with ErrorCode and ENM_Error.
        /// </summary>
        StServiceBusy = 1007,
    }

    public enum TELMENIA_ERR
    {
        TELMENIA_NO_ERROR = 0,
    }

    public enum TELMENIA_STATUS
    {
        TELMENIA_STATUS_SUCCESS = 0,
    }

    public static class IDCError
    {
        /// <summary>
        /// These int constants follow the same pattern: 0 done, 1 asynchronous with a later result.
        /// </summary>
        public const int defIDC_STS_OK = 0;
        public const int defIDC_STS_ASYNC = 1;
    }

    public static class Util
    {
        public const int SDK_CMD_SUCCEED = 1;     // accepted: the task event follows (SDK_SUCCESS 0 is done at once)
    }

    public enum Enm_EventID
    {
        /// <summary>
        /// 4 and 5 mean function done and error. 1001 and 1005 repeat the image and exposure-window
        /// numbers, and 4701 to 4706 are declared interleaved with them.
        /// </summary>
        EventID_Detector_Function_Completed = 4,
        EventID_Detector_Function_Error = 5,
        EID_IMAGE_COMPLETE = 1001,
        EID_PREPARE_COMPLETE = 4701,
        EID_ACQUISITION_ERROR = 4702,
        EID_STATE_CHANGE = 4703,
        EventID_Detector_Capture_Ready = 1005,
        EventID_Detector_State_Change = 4704,
        EventID_FirmwareUpgradeComplete = 4705,
        EventID_FirmwareUpgradeFailed = 4706,
    }

    public enum Enm_ExpMode
    {
        /// <summary>
        /// Manual 0 and AEC 1 match Enm_UROMExpMode. Values 2 to 4 and SeqScan 128 have no name
        /// there, so (Enm_UROMExpMode)Enm_ExpMode.Dual_AEC prints "4".
        /// </summary>
        Enm_ExpMode_Manual = 0,
        Enm_ExpMode_AEC = 1,
        Aecdual = 2,
        Enm_Exp_Mode_AED_AEC = 3,
        Dual_AEC = 4,
        Enm_ExpMode_SeqScan = 128,
    }

    public enum Enm_UROMExpMode
    {
        Exp_Manual = 0,
        Exp_AEC = 1,
    }

    public enum Enm_FW_DeviceType
    {
        /// <summary>
        /// Values 1 to 5 each have two names (DEVICE_Firmware_ and Enm_FW_), 6 to 8 only Enm_FW_,
        /// and 9 and 10 name series. Enm_FW_NULL 0 is the default.
        /// </summary>
        Enm_FW_NULL = 0,
        DEVICE_Firmware_MainFPGA = 1,
        Enm_FW_FPGA = 1,
        DEVICE_Firmware_FPGARead1 = 2,
        Enm_FW_FPGAREAD1 = 2,
        DEVICE_Firmware_FPGARead2 = 3,
        Enm_FW_FPGAREAD2 = 3,
        DEVICE_Firmware_ControlBox = 4,
        Enm_FW_CTRLBOX = 4,
        DEVICE_Firmware_MCU1 = 5,
        Enm_FW_MCU1 = 5,
        Enm_FW_DONGLE = 6,
        Enm_FW_PACKET = 7,
        Enm_FW_AECBOX = 8,
        Device_Series_MA = 9,
        Device_Series_SA = 10,
    }

    public enum Enm_FacMapMethod
    {
        /// <summary>
        /// ModeInSubset 0 is the default. FactoryMapMethod's 2 is a separate type, so comparing it
        /// with these values needs a cast.
        /// </summary>
        ModeInSubset = 0,
        ModeInMultiMode = 1,
    }

    public enum FactoryMapMethod
    {
        SoftwareSelectByImage = 2,
    }

    public enum Enm_FreeStartType
    {
        /// <summary>
        /// Several types use 3 for freesync: Enm_FreeStartType, Enm_FreesyncSubFlow,
        /// Enm_FreesyncSubflow and FreeSyncSubFlowMode.Prep. Enm_FreesyncSubFlow and
        /// Enm_FreesyncSubflow differ only in the case of one letter and are distinct types.
        /// </summary>
        Enm_Freesync = 3,
    }

    public enum Enm_FreesyncSubFlow
    {
        FF_FreesyncDynamicdefectTempl = 3,
    }

    public enum Enm_FreesyncSubflow
    {
        Enm_Freesync_SubFlow_DualEnergy_Freesync = 3,
    }

    public enum FreeSyncSubFlowMode
    {
        Prep = 3,
    }

    [Flags]
    public enum Enm_Grade
    {
        /// <summary>
        /// The grades are bits, so both together are 0x6000 = 24576, and HasFlag tests each.
        /// </summary>
        EG_ENGINEER = 0x2000,
        EG_FACTORY_MANAGER = 0x4000,
    }

    public enum Enm_IDCRequest
    {
        /// <summary>
        /// Read is 1 and write is 2; 0 has no name.
        /// </summary>
        Enm_IDCRequest_Internal_ReadCtrBoxCfgInfo = 1,
        Enm_IDCRequest_Internal_WriteCtrBoxCfgInfo = 2,
    }

    public enum IDCRequest
    {
        // 2 and 3 are the control box's configuration read and write (IDCHvgCtrlBoxCfgOfflineWnd).
        Enm_IDCRequest_Firmware_Upgrade = 4,
    }

    public enum Enm_IDetOp
    {
        EN_AP_DOWNLOAD = 4801,
    }

    public enum Enm_IdcMode
    {
        /// <summary>
        /// Manual is 3 and AED is 5; 5 is also Enm_TriggerMode.AED.
        /// </summary>
        E_IDC_MANNUAL = 3,
        E_IDC_AED = 5,
    }

    public enum Enm_ImageTag
    {
        /// <summary>
        /// The tags run 32768 to 32778 with no gaps, then 32796 with two names. 32779 to 32795 have
        /// no names here, and 32788 is named only in InfoType and MapKeys.
        /// </summary>
        Maker = 32768,
        DetectType = 32769,
        CurrentFrameNo = 32770,
        CorrectBinning = 32771,
        CorrectOffset = 32772,
        SsbfStatus = 32773,
        DetectStatus = 32774,
        RealFramePerSecond = 32775,
        XRayWindow = 32776,
        DetectorTemp = 32777,
        MultiGain_Line_No = 32778,
        TAG_LOCK_FLAG = 32796,
        IMAGE_ATTR_IMAGE_LOCKGAIN_FLAGS = 32796,
    }

    public enum Enm_IntegrationMethod
    {
        /// <summary>
        /// Values 0 to 3 have no gaps; Enm_Int_Ret_Prep 0 is the default.
        /// </summary>
        Enm_Int_Ret_Prep = 0,
        Enm_Int_Prep_Start_Prep = 1,
        IND_Up_Down = 2,
        IND_Up_Only = 3,
    }

    public enum Enm_InvokeAction
    {
        ACT_SETLOGLEVEL = 4901,
    }

    public enum Enm_InvokeActionCode
    {
        /// <summary>
        /// 3002 and 3004 repeat Enm_DetectorFunMap's init and selection. The other four actions run
        /// 5003 to 5006.
        /// </summary>
        ICode_Correct_InitGain = 3002,
        ICode_Correct_LoadGainImageByIndex = 3004,
        ICode_Correct_CreateTemplRaw = 5003,
        ICode_Correct_CreateGainWithDef = 5004,
        ICode_Correct_CreateOfstWithDynDefs = 5005,
        ICode_Correct_RestoreMode = 5006,
    }

    public enum Enm_MsgID
    {
        /// <summary>
        /// The UI messages 5101 to 5109 have no gaps. The three defect messages below use unrelated
        /// numbers (3007, 4010, 3009).
        /// </summary>
        AppMsg_Msg2UI_CorrectGrid = 5101,
        AppMsg_Msg2UI_CorrectTemplate = 5102,
        AppMsg_Msg2UI_XrayStatus = 5103,
        AppMsg_Msg2UI_AutoAcq = 5104,
        AppMsg_Msg2UI_XrayOn = 5105,
        AppMsg_Msg2UI_XrayClear = 5106,
        AppMsg_Msg2UI_XrayReady = 5107,
        AppMsg_Msg2UI_AcqPrep = 5108,
        AppMsg_Msg2UI_LoadTemplate = 5109,
        // defect init and select image, as the template page's handler and the earlier wizard number them
        AppMsg_Msg2UI_CorrectDefect = 3007,
        AppMsg_Msg2UI_CorrectDefectFactory = 4010,
        AppMsg_Msg2UI_CorrectDefectSetNo = 3009,
    }

    public enum Enm_OffsetState
    {
        /// <summary>
        /// 0 has no name, so a default state prints as "0" and is neither valid nor to-be-updated.
        /// </summary>
        OFFSET_STATE_VALID = 1,
        OFFSET_STATE_TO_BE_UPDATED = 2,
    }

    public enum Enm_Operation
    {
        // the earlier wizard's dynamic steps send 1010 (darks), 3002 (gain init) and 3005 (select)
        OPT_ACQUIRE_DARK = 1010,
        OPT_CAL_GAIN = 3002,
        OPT_CAL_GAIN_DARK = 3036,
        OPT_SELECT_IMAGELIST = 3005,
        /// <summary>
        /// The lag steps run 5205 to 5209 with no gaps from entry to exit, and the multi-energy
        /// write follows at 5210.
        /// </summary>
        Opt_Calib_LagEntry = 5205,
        Opt_Calib_LagAcq = 5206,
        Opt_Calib_LagStop = 5207,
        Opt_Calib_LagWrite = 5208,
        Opt_Calib_LagExit = 5209,
        Opt_MultiEnergy_WriteParams = 5210,
    }

    public enum Enm_PrepCapMode
    {
        /// <summary>
        /// Auto 2 is declared before TwoPrepCap 1; 0 has no name.
        /// </summary>
        Enm_Prep_Mode_Auto = 2,
        Enm_TwoPrepCap = 1,
    }

    public enum Enm_SdkEventID
    {
        /// <summary>
        /// Progress 5301 equals AttrID.AttrID_ProgressPos, and error uses the common 5.
        /// </summary>
        EID_Notify_Progress = 5301,
        EID_Notify_Error = 5,
    }

    public enum Enm_SdkEvent_Level1
    {
        /// <summary>
        /// Connection ok and break are 5401 and 5402 and status is 5403, while the invoke response
        /// uses the common 4.
        /// </summary>
        Enm_SdkEvLevel1_ConnectionOK = 5401,
        Enm_SdkEvLevel1_ConnectionBreak = 5402,
        Enm_SdkEvLevel1_InvokeResponse = 4,
        Enm_SdkEvLevel1_Status = 5403,
    }

    public enum Enm_SdkEvent_Level2
    {
        Enm_SdkEvStatus_Change = 1,
    }

    public enum Enm_SetExpWindowTime
    {
        /// <summary>
        /// Each name carries its value (TIME700 is 700), so an int cast gives the number in the
        /// name. The steps are 500 and then 1000.
        /// </summary>
        TIME700 = 700,
        TIME1200 = 1200,
        TIME2200 = 2200,
        TIME3200 = 3200,
        TIME4200 = 4200,
    }

    public enum Enm_SubProdType
    {
        PST_SXD4336S = 1,
    }

    public enum Enm_TriggerMode
    {
        /// <summary>
        /// Outer is 0 but Out is 1, the same as Inner and Internal, so similar names do not mean
        /// equal values. Aliases cannot appear as separate switch cases, since C# rejects duplicate
        /// labels.
        /// </summary>
        Outer = 0,
        Inner = 1,
        Out = 1,
        Internal = 1,
        Prep = 2,
        Continous = 2,
        Enm_TriggerMode_Prep = 2,
        Pre_exposure = 2,
        Software = 3,
        Enm_SWSTart = 3,
        TRIG_MODE_SOFT = 3,
        Enm_TriggerMode_SoftwareTrigger = 3,
        Hardware = 4,
        Enm_HWSTart = 4,
        AED = 5,
        Enm_TriggerMode_AED = 5,
        Enm_FreeSync = 5,
        /// <summary>
        /// 6 has no name, and 7 and 8 have two names each. Sync 9 and Auto 12 equal
        /// EnmTriggerMode's members, and ClearAcq 14 is the highest value.
        /// </summary>
        Software_X_Sync = 7,
        SoftwareAndExternalSync = 7,
        Hardware_X_Sync = 8,
        ExternalSync = 8,
        Sync = 9,
        Service = 10,
        SoftTrigSync_Auto = 11,
        Auto = 12,
        InternalAuto = 12,
        InternalAEC = 13,
        ClearAcq = 14,
    }

    public enum Enm_WorkStatus
    {
        /// <summary>
        /// The work statuses run 5501 to 5506 with no gaps; ReadHwCorrectInfo sits apart at 10001.
        /// </summary>
        WS_StartAcq = 5501,
        WS_OffsetAcq = 5502,
        WS_StopAcq = 5503,
        WS_Upload = 5504,
        WS_UploadRaw = 5505,
        WS_UploadOffset = 5506,
        WS_ReadHwCorrectInfo = 10001, // the CRC read command (10001 in the program's other copy)
    }

    public enum Enm_Zoom
    {
        /// <summary>
        /// Declaration order differs from numeric order: 2 to 5 are declared last, and 6, 7 and 10
        /// have no names.
        /// </summary>
        ZOOM_0 = 0,
        ZOOM_1X1 = 1,
        ZOOM_8 = 8,
        ZOOM_9 = 9,
        ZOOM_11 = 11,
        ZOOM_12 = 12,
        ZOOM_13 = 13,
        ZOOM_14 = 14,
        ZOOM_15 = 15,
        ZOOM_16 = 16,
        ZOOM_HIGRES_2X2 = 2,
        ZOOM_LOWDOSE_1X1 = 3,
        ZOOM_MAGNIFIER = 4,
        ZOOM_MAGNIFIER_2X2 = 5,
    }

    public enum EnumCb
    {
        /// <summary>
        /// The callbacks run 5601 to 5604 with no gaps, plus disconnect at 3.
        /// </summary>
        CB_SETAPPMODE = 5601,
        CB_WRITEUSERROM = 5602,
        CB_SETFOCALSPOT = 5603,
        CB_SEQMODESETPARAM = 5604,
        CB_DISCONNECT = 3,
    }

    public enum EnumCheckDownloadOption
    {
        DoGenGain = 1,
    }

    public enum Enum_3rdDev_CorType
    {
        ENM_3RDDEV_COR_FPDDB = 5331,
    }

    public enum EventCallbackIndex
    {
        /// <summary>
        /// The callback indexes run 5701 to 5706 with no gaps.
        /// </summary>
        IDEC_CBEVENT_CONNECTED = 5701,
        IDEC_CBEVENT_UNCONNECTED = 5702,
        IDEC_CBEVENT_Error_SDK_NotInit = 5703,
        IDEC_CBEVENT_QUERY_IMAGE_ID = 5704,
        IDEC_CBEVENT_QUERY_LICENSE_DATA = 5705,
        IDEC_CBEVENT_QUERY_CUSTOM_ROM = 5706,
    }

    public enum EventLevel
    {
        /// <summary>
        /// Task completed and failed use the common 4 and 5; the other levels are 5801 to 5803.
        /// </summary>
        BEGINCOMMUNITION = 5801,
        TEMPLATEVALIDITYSTATECHANGED = 5802,
        TASKCOMPLETED = 4,
        TASKFAILED = 5,
        FILERECEIVE = 5803,
    }

    public static class EventNotify
    {
        /// <summary>
        /// Preview 1002 comes between the image numbers. Prohibit 1008 and enable 1005 equal
        /// SDK_Callback_Events' stop and enable exposure-window timer, and acquisition begin is
        /// 5901.
        /// </summary>
        public const int FPD_ImageReady = 1001;
        public const int FPD_ImageGainCorrected = 1012;
        public const int FPD_ImageReadyPreview = 1002;
        public const int FPD_ReadDataExpProhibit = 1008;
        public const int FPD_ReadDataExpEnable = 1005;
        public const int FPD_ImageAcquisitionBegin = 5901;
    }

    public enum EventSrcType
    {
        ET_SRC_DET_CON = 1,
    }

    public enum ExposeMethod
    {
        EXPOSE_METHOD_AED = 1,
    }

    [Flags]
    public enum FpdCustomAttribute_Priority
    {
        /// <summary>
        /// Shock | ShockThreshold is 3.
        /// </summary>
        Shock = 0x1,
        ShockThreshold = 0x2,
    }

    public enum HWCallbackCode
    {
        /// <summary>
        /// The callback codes run 6101 to 6103 with no gaps.
        /// </summary>
        FRESULT_NO_FILE = 6101,
        TEM_FILE_NOT_MATCH = 6102,
        PRECONDITION_NOT_READY = 6103,
    }

    // The centre-region average image tag (32788, as CorrectionStudyPageVM reads it).
    public enum InfoType
    {
        FromSdk_CenterRegionAverage = 32788,
    }

    /// <summary>
    /// The same 32788 as InfoType. The types are distinct, so comparing a MapKeys with an InfoType
    /// needs a cast to int.
    /// </summary>
    public enum MapKeys
    {
        MKEY_Dtor_CenterRegionAvgVal = 32788,
    }

    public enum InnerSubFlowMode
    {
        XrayMonitor = 1,
    }

    public enum PARAM_VALIDATOR
    {
        /// <summary>
        /// eNone 0 is the default; 1 to 5 each name one kind of check.
        /// </summary>
        eNone = 0,
        eRangeVal = 1,
        eIntList = 2,
        eFailPath = 3,
        eIPAddress = 4,
        eMACAddress = 5,
    }

    public enum PROXY_TYPE
    {
        PROXY_MothproofCalibrationInit = 3107,  // CmdID_InitAcqCalib, the init the optimize page waits for
        PROXY_ACQUIRE_IMAGE = 6202,
        PROXY_ACQUIRE_GAINPLUSDEFECT_SOFTWARE = 6203,
        PROXY_SELECT_IMAGE = 3108,              // CmdID_SelectIndexImage
    }

    public enum RAYEVT_DEVICE_TASK_RESULT
    {
        /// <summary>
        /// The common 4 to 6 task results, with the control box events at 6301 to 6303.
        /// </summary>
        RAYEVT_CTRLB_TASK = 4,
        RAYEVT_CTRLB_TASK_FAILED = 5,
        RAYEVT_CTRLB_TASK_CANCELED = 6,
        RAYEVT_CTRLB_READ_FINISHED = 6301,
        RAYEVT_CTRLB_ONLINE = 6302,
        RAYEVT_CTRLB_OFFLINE = 6303,
    }

    public enum RAYEVT_TASK_RESULT_VALUE
    {
        /// <summary>
        /// Idle 0 is the default. Each nonzero name ends in SUCCESS, one per operation, so testing
        /// for 1 alone does not match a read, write or upgrade success (2 to 4).
        /// </summary>
        TASK_RESULT_IDLE = 0,
        TASK_RESULT_SUCCESS = 1,
        TASK_RESULT_READ_SUCCESS = 2,
        TASK_RESULT_WRITE_SUCCESS = 3,
        TASK_RESULT_UPGRADE_SUCCESS = 4,
    }

    public enum SDKCommand
    {
        /// <summary>
        /// Commands 1001 to 1029 leave 1008, 1009, 1012 to 1015 and 1026 unnamed, and Disconnect
        /// sits apart at 3.
        /// </summary>
        PrepareAcq = 1001,
        SingleAcq = 1002,
        Clear = 1003,
        Acquire = 1004,
        StopAcq = 1005,
        Acq2 = 1006,
        SequenceAcq = 1007,
        FreeSequenceAcq = 1010,
        AcquireCalibrationImage = 1011,
        AecPreExp = 1016,
        Disconnect = 3,
        InitDetector = 1017,
        UninitDetector = 1018,
        AllowOutExp = 1019,
        ForbidOutExp = 1020,
        ManualTrigModeStartFluroImage = 1021,
        EnterAutoSwap = 1022,
        ExitAutoSwap = 1023,
        SleepDetector = 1024,
        WakeUpDetector = 1025,
        PowerOff = 1029,                    // 1026 (0x402) is the static calibration page's dual-energy acquisition
        EnableReverseImageTransfer = 1027,
        AbortImageTransfer = 1028,
    }

    public enum SDK_CALLBACK_ERR
    {
        /// <summary>
        /// The errors 6401 to 6409 pair with SDK_CALLBACK_TASK by name (ERR_UPLOAD with TASK_UPLOAD
        /// 3702), but no fixed offset maps one number to the other.
        /// </summary>
        ERR_ACQPARA_ACTIVE = 6401,
        ERR_WORKMODE_MODIFY_CORE = 6402,
        ERR_UPLOAD = 6403,
        ERR_DOWN_LOAD = 6404,
        ERR_LIST = 6405,
        ERR_ACTIVATE = 6406,
        ERR_SENSOR_PREOFFSET = 6407,
        ERR_GEN_TFTPS_TEMPLATE = 6408,
        ERR_HW_UPDATE_AEC_TEMPLATE = 6409,
    }

    // A task's number is the number of the SDK_INTERFACE command it finishes.
    public enum SDK_CALLBACK_TASK
    {
        TASK_CHANGE_MODE = 4801,            // Enm_IDetOp.EN_AP_DOWNLOAD, which EditAppModeWnd sends
        TASK_SWITCH_SUBSET = 7,
        /// <summary>
        /// The 65xx tasks (6502, 6507, 6509, 6511) sit apart from the file tasks 3701 to 3706,
        /// which keep EM_DETECTOR_FUNC's numbers.
        /// </summary>
        TASK_CHANGE_MODE_EX = 6502,
        TASK_GET_SUBSET_STATUS = 6509,
        TASK_DOWN_LOAD = 3701,
        TASK_UPLOAD = 3702,
        TASK_LIST = 3703,
        TASK_ACTIVE = 3704,
        TASK_SENSOR_PREOFFSET = 3705,
        TASK_GEN_TFTPS_TEMPLATE = 6507,
        TASK_HW_AEC_UPDATE_FREQ_COEFF = 3706,
        TASK_MODIFY_ACQ_MODE = 6511,
    }

    // The file commands are EM_DETECTOR_FUNC's, under the static mode page's names.
    public enum SDK_INTERFACE
    {
        /// <summary>
        /// The members are declared out of numeric order. 3701 to 3706 equal EM_DETECTOR_FUNC's
        /// file functions, and 6506, 6507 and 6509 add numbers of their own.
        /// </summary>
        SDK_GET_TEMPLATE_FILE_LIST = 3703,
        SDK_DOWNLOAD_FILE = 3701,
        SDK_SW_SWITCH_SUBSET = 7,
        SDK_UPLOAD_FILE = 3702,
        SDK_ACTIVATE_FILE = 3704,
        SDK_UPDATE_HW_OFFSET_TEMPLATE = 3705,
        SDK_UPDATE_HW_AEC_TEMPLATE = 6506,
        SDK_GEN_TFT_TEMPLATE = 6507,
        SDK_HW_AEC_UPDATE_FREQ_COEFF = 3706,
        SDK_GET_SUBSET_STATUS = 6509,
    }

    public enum SDK_Callback_Events
    {
        /// <summary>
        /// The common 4 to 6, then image 1001 and the exposure-window timer at 1005 and 1008, as in
        /// EventNotify, then 6601 to 6607.
        /// </summary>
        EVT_Cmn_ProcSucceeded = 4,
        EVT_Cmn_ProcFailed = 5,
        EVT_Dtor_Aborted = 6,
        EVT_Dtor_ObtainImage = 1001,
        EVT_Dtor_ObtainCalibrationImage = 6601,
        EVT_Dtor_WaitImageTimeOut = 6602,
        EVT_Dtor_WaitCalibrationImageTimeOut = 6603,
        EVT_Dtor_EnableExpWindowTimer = 1005,
        EVT_Dtor_StopExpWindowTimer = 1008,
        EVT_Dtor_ImgToProvideSended = 6604,
        EVT_Dtor_CurrentPreprocessSucceed = 6605,
        EVT_Dtor_WaitCalibrationImage = 6606,
        EVT_Dtor_StartAcqSucceeded = 6607,  // 7 is the subset switch (DETECTOR_FUNC_SET_SUBSET)
    }

    public enum SDK_EVENT
    {
        /// <summary>
        /// Task succeeded 4 and failed 5 are the common pair; the other events run 6701 to 6704.
        /// </summary>
        ENM_TASK_SUCCEED = 4,
        ENM_TASK_FAILED = 5,
        ENM_HW_TEMPLATE_LIST = 6701,
        ENM_AUTH_EXPIRE = 6702,
        ENM_HW_EVENT = 6703,
        ENM_FILE_DOWN_LOAD = 6704,
    }

    public enum SDK_Proprietary_Attr_ID
    {
        UROM_UpdateCorrect = 5341,
    }

    public enum SdkCallbackEvent
    {
        SDK_EVT_INFO = 6801,
        SDK_EVT_DET_NORMAL_PKT = 6802,
        SDK_EVT_DET_DATA_LOST = 6803,
    }

    public enum SdkCallbackEventType
    {
        /// <summary>
        /// Image 1001 matches the common image number; the other event types run 6901 to 6908 with
        /// no gaps.
        /// </summary>
        SdkCallbackEventImage = 1001,
        SdkCallbackEventCalibOpProcess = 6901,
        SdkCallbackEventError = 6902,
        SdkCallbackEventWarning = 6903,
        SdkCallbackEventStartCollectOffsetImage = 6904,
        SdkCallbackEventStopCollect = 6905,
        SdkCallbackEventStopCollectReady = 6906,
        SdkCallbackEventDownloadSoftware = 6907,
        SdkCallbackEventDownloadSoftwareStart = 6908,
    }

    public enum SettingsMode
    {
        SETTINGS_MODE_NORMAL = 0,
    }

    public enum TELMENIA_PARAM_TYPE
    {
        /// <summary>
        /// Unknown 0 is the default; 1 to 6 each name one parameter type.
        /// </summary>
        Unknown = 0,
        Ipt_Value = 1,
        Ipt_Blob = 2,
        IRAY_Param_Custom_Input = 3,
        DIRECTION_W_OR_S = 4,
        IRP_CUSTOM_ROM_DATA = 5,
        PT_CtrlBoxParamsSet = 6,
    }

    public enum TELMENIA_VAR_TYPE
    {
        /// <summary>
        /// 0 has ten names, 1 six, 2 nine and 3 one. Names such as STRING and String, or VT_INT and
        /// VT_int, differ only in case and are separate members. TELMENIA_VAR_CHAR shares 2 with
        /// the string names, so this value cannot tell a char type from a string.
        /// </summary>
        TELMENIA_VAR_INT = 0,
        INT_VAL = 0,
        I4 = 0,
        INT = 0,
        Ivt_Int32 = 0,
        TELMENIA_VAR_INT32 = 0,
        VT_INT = 0,
        VT_INT32 = 0,
        VT_int = 0,
        eIntType = 0,
        TELMENIA_VAR_FLOAT = 1,
        F4 = 1,
        FLOAT = 1,
        VT_FLOAT = 1,
        VT_float = 1,
        eFloatType = 1,
        TELMENIA_VAR_STRING = 2,
        STRING = 2,
        String = 2,
        TELMENIA_VAR_CHAR = 2,
        TELMENIA_VAR_TYPE_STRING = 2,
        VT_STRING = 2,
        VT_str = 2,
        eStringType = 2,
        IRAY_Var_STR = 2,
        UNSIGNED_SHORT = 3,
    }

    public enum TelmeNiaCallbackEvent
    {
        IR_MESSAGE_TRANSFER = 7001,
    }

    public enum TempOffsetMethod
    {
        /// <summary>
        /// 1 and 2 are the same numbers as AcqPipelinePreprocessOption's hardware pre and post
        /// offsets.
        /// </summary>
        Enm_Temp_OffsetMethod_Hardware_Pre = 1,
        Enm_Temp_OffsetMethod_Hardware_Post = 2,
    }

    public enum Enm_Wifi_CountryCode
    {
        /// <summary>
        /// none 0 is the default, and 0 to 44 have no gaps. Other (65535) is declared between US 8
        /// and HK 9, but declaration order does not affect the values.
        /// </summary>
        none = 0,
        ETSI = 1,
        FCC = 2,
        MKK = 3,
        IC = 4,
        /// <summary>
        /// Taiwan 7 and TW 11 are separate members with different values, so a lookup by name must
        /// pick one of them.
        /// </summary>
        China = 5,
        Japan = 6,
        Taiwan = 7,
        US = 8,
        Other = 65535,
        HK = 9,
        SA = 10,
        TW = 11,
        Israel = 12,
        Italy = 13,
        KR = 14,
        Mexico = 15,
        Slovakia = 16,
        Portugal = 17,
        Denmark = 18,
        Slovenia = 19,
        Finland = 20,
        Greece = 21,
        Switzerland = 22,
        Tunisia = 23,
        Poland = 24,
        Ukraine = 25,
        Austria = 26,
        Luxembourg = 27,
        Sweden = 28,
        Romania = 29,
        Belgium = 30,
        Netherlands = 31,
        Germany = 32,
        France = 33,
        Spain = 34,
        UK = 35,
        Ireland = 36,
        Norway = 37,
        Hungary = 38,
        Czech = 39,
        Bulgaria = 40,
        Croatia = 41,
        Lithuania = 42,
        Latvia = 43,
        Estonia = 44,
    }

    public enum Enm_FileTypes
    {
        /// <summary>
        /// This type has no [Flags]. Offset 1, Gain 2 and Defect 4 look like bits, but Lag is 5 = 1
        /// | 4, so OR-ing Offset and Defect gives Lag; each value names one file type. 3 and 9 have
        /// no names, and 6, 7 and 15 have two names each.
        /// </summary>
        Enm_File_Offset = 1,
        Enm_File_Gain = 2,
        Enm_File_Defect = 4,
        Enm_File_Lag = 5,
        FactoryGain = 6,
        FILE_TYPE_FAC_GAIN = 6,
        FILE_TYPE_FAC_DEFECT = 7,
        FILECORRECTEXDEFECT_FACTORY = 7,
        Enm_FileType_Gain2 = 8,
        Enm_File_ModelG = 10,
        Enm_File_ModelD = 11,
        Enm_File_FactoryModelG = 12,
        Enm_File_FactoryModelD = 13,
        FILE_TYPE_EXT_CONFIG = 14,
        FT_FACTORY = 15,
        Factory_Mode = 15,
        Enm_FileTypes_Mask = 16,
        ProTemplRaw_MCard = 17,
        OffsetDynamicdefectRaw_MCard = 18,
    }
}
