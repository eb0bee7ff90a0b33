/*
 * fpdsdk.c - plain stand-in for the detector SDK's native library (FpdSdk), a device driver
 * that cannot be had here. Built with: gcc -shared -fPIC -pthread -o libFpdSdk.so fpdsdk.c
 *
 * What it does:
 * - Create(workdir) makes a detector from <workdir>/config.ini (Cfg_ProductNo, Cfg_SN and the
 *   other Cfg_ keys); backslashes in paths are taken as '/'. It keeps an attribute table per
 *   detector (the IDs of Enm_AttrId and SdkInterface.Attr_FROM_*, mirrored in g_attrs). A Cfg_
 *   item that is set is written back into that config.ini. Destroy closes the SDK's side only:
 *   the next Create of that work dir in the process finds the detector as it was left.
 * - The "network" is the settings file FpdSdk.ini in the current directory (or the file named
 *   by FPDSDK_SETTINGS): sections [Detector1], [Detector2]... with SN, IP, ProductNo; section
 *   [SDK] Authority (default 0). ScanOnce answers those detectors; connect succeeds for a
 *   listed SN with the configured product number (Cfg_ProductNo, as set at that time), else ends
 *   with EN_DETECTOR_ATTRIB_CHANGED (AttrChange_CurState, 34 not found / 23 product mismatch).
 * - Commands that talk to the detector return "pending" (or 0 where the window takes only 0) and
 *   report from a thread of their own, with the events the page waits for (see DoCommand): connect,
 *   acquisitions (in an exposure window, events 1005/1006; images of Width x Height, a gradient
 *   shifted by the frame number and steeper for a higher energy, made by SendFrame), sequences
 *   until Stop (1005) or Abort, state, configuration, Wi-Fi, image history, popup and factory ROM
 *   commands. One task at a time per detector; Abort makes the running task end with a
 *   task-canceled event. Stop, auto swap and the popups' writes and map reads are answered at
 *   once (AnswerNow). Calibration commands are in fpdsdk_calib.c.
 * - Defect templates are files: "DFT1", width, height (uint16), width*height defect bytes,
 *   16 bytes coordinates, 256 bytes comments, 16 bytes FPD mode coordinates.
 */
#include <ctype.h>
#include <stdarg.h>
#include <stddef.h>
#include <pthread.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>
#include <unistd.h>

#include "fpdsdk.h"

#define MAX_DETECTORS 16
#define MAX_PATH_LEN 1024
#define SETTINGS_FILE "FpdSdk.ini"
#define TASK_CANCELED (-1)  /* result of an aborted task */

typedef struct
{
    int nAttrID;
    const char* pszName;
    int nDataType;
    int bIsWritable;
    int bIsConfigItem;
    const char* pszEnumTypeName;
} AttrDesc;

typedef struct
{
    int nVal;
    const char* pszName;
} EnumDesc;

typedef struct
{
    const char* pszEnumTypeName;
    const EnumDesc* pItems;
    int nCount;
} EnumListDesc;

typedef struct
{
    int nProdNo;
    const char* pszName;
    int nFullWidth;
    int nFullHeight;
    int nPhysicalPixelSize;
    int nGateSize;
    int nGateEdge;
    int nAfeChSize;
    int nSubProductNo;          /* in user ROM with the configuration code (0 and "" if not given) */
    const char* pszConfigCode;
    int nFacMapMethod;          /* factory map method, in user and factory ROM (0 if not given) */
} ProdDesc;

/* ---------- tables: mirror the C# enums (Enm_AttrId, SdkInterface.Attr_FROM_*, Enm_ProdType,
   and the enums named below), with the UROM rows DetectorParamsFactory's tables show;
   enum lists the C# side does not define are listed here ---------- */

static const AttrDesc g_attrs[] =
{
    { 101, "Attr_Prod_FullWidth", VT_INT, 0, 0, NULL },
    { 102, "Attr_Prod_FullHeight", VT_INT, 0, 0, NULL },
    { 103, "Attr_Prod_PhysicalPixelSize", VT_INT, 0, 0, NULL },
    { 104, "Attr_Prod_PhysicalGateSize", VT_INT, 0, 0, NULL },
    { 105, "Attr_Prod_PhysicalAfeChSize", VT_INT, 0, 0, NULL },
    { 106, "Attr_Prod_PhysicalGateTopEdgeSize", VT_INT, 0, 0, NULL },
    { 107, "Attr_Prod_PhysicalGateBottomEdgeSize", VT_INT, 0, 0, NULL },
    { 108, "Attr_Prod_DriveMode", VT_INT, 0, 0, NULL },
    { 109, "Attr_Prod_DummyTop", VT_INT, 0, 0, NULL },
    { 110, "Attr_Prod_DummyBottom", VT_INT, 0, 0, NULL },
    { 111, "Attr_Prod_DummyLeft", VT_INT, 0, 0, NULL },
    { 112, "Attr_Prod_DummyRight", VT_INT, 0, 0, NULL },
    { 1001, "Cfg_ProductNo", VT_INT, 1, 1, NULL },
    { 1002, "Cfg_DefaultSubset", VT_STRING, 1, 1, NULL },
    { 1003, "Cfg_CalibrationFlow", VT_INT, 1, 1, NULL },
    { 1004, "Cfg_Calib_GenGainWithCompatibleMode", VT_INT, 1, 1, NULL },
    { 1005, "Cfg_Calib_FactoryInSubset", VT_INT, 1, 1, NULL },
    { 1006, "Cfg_Calib_GainPoints_FactoryMode", VT_INT, 1, 1, NULL },
    { 1007, "Cfg_Calib_GainPoints_FactoryMode_I", VT_INT, 1, 1, NULL },
    { 1008, "Cfg_ClearAcqParam_DelayTime", VT_INT, 1, 1, NULL },
    { 1009, "Cfg_FWUpdTimeOut", VT_FLOAT, 1, 1, NULL },
    { 1010, "Cfg_FwUpgradeMethod", VT_INT, 1, 1, NULL },
    { 1011, "Cfg_MultiGainEnable", VT_INT, 1, 1, NULL },
    { 1012, "Cfg_LogLevel", VT_INT, 1, 1, "Enm_LogLevel" },
    { 1013, "Cfg_MultiEnergy_Process", VT_INT, 1, 1, NULL },
    { 1014, "Cfg_ResetTimeout", VT_INT, 1, 1, NULL },
    { 1015, "Cfg_RetransferImageEnable", VT_INT, 1, 1, NULL },
    { 1016, "Cfg_SkipFirmwareCheck", VT_INT, 1, 1, NULL },
    { 2001, "Attr_UROM_ProductNo", VT_INT, 0, 0, NULL },
    { 2002, "Attr_UROM_MainVersion", VT_STRING, 0, 0, NULL },
    { 2003, "Attr_UROM_ReadVersion", VT_STRING, 0, 0, NULL },
    { 2004, "Attr_UROM_McuVersion", VT_STRING, 0, 0, NULL },
    { 2005, "Attr_UROM_ArmVersion", VT_STRING, 0, 0, NULL },
    { 2006, "Attr_UROM_KernelVersion", VT_STRING, 0, 0, NULL },
    { 2008, "Attr_UROM_MasterBuildTime", VT_STRING, 0, 0, NULL },
    { 2009, "Attr_UROM_SlaveBuildTime", VT_STRING, 0, 0, NULL },
    { 2010, "Attr_UROM_McuBuildTime", VT_STRING, 0, 0, NULL },
    { 2013, "Attr_UROM_IntegrateTime", VT_INT, 0, 0, NULL },
    { 2014, "Attr_UROM_ZoomMode", VT_INT, 0, 0, "Enm_Zoom" },
    { 2015, "Attr_UROM_LevelSignal", VT_INT, 0, 0, NULL },
    { 2016, "Attr_UROM_SelfClear", VT_INT, 0, 0, NULL },
    { 2017, "Attr_UROM_SelfClearSpanTime", VT_INT, 0, 0, NULL },
    { 2018, "Attr_UROM_SequenceIntervalTime", VT_INT, 0, 0, NULL },
    { 2019, "Attr_UROM_TriggerMode", VT_INT, 0, 0, "Enm_TriggerMode" },
    { 2020, "Attr_UROM_DynamicFlag", VT_INT, 0, 0, NULL },
    { 2021, "Attr_UROM_TubeReadyTime", VT_INT, 0, 0, NULL },
    { 2023, "Attr_UROM_SetDelayTime", VT_INT, 0, 0, NULL },
    { 2025, "Attr_UROM_ExpWindowTime", VT_INT, 0, 0, NULL },
    { 2030, "Attr_UROM_PGA", VT_INT, 0, 0, "Enm_PGA" },
    { 2032, "Attr_UROM_PrepCapMode", VT_INT, 0, 0, NULL },
    { 2034, "Attr_UROM_FluroSync", VT_INT, 0, 0, NULL },
    { 2035, "Attr_UROM_SrcPort", VT_INT, 0, 0, NULL },
    { 2036, "Attr_UROM_SrcIP", VT_STRING, 0, 0, NULL },
    { 2037, "Attr_UROM_SrcMAC", VT_STRING, 0, 0, NULL },
    { 2038, "Attr_UROM_DestPort", VT_INT, 0, 0, NULL },
    { 2039, "Attr_UROM_DestIP", VT_STRING, 0, 0, NULL },
    { 2040, "Attr_UROM_DestMAC", VT_STRING, 0, 0, NULL },
    { 2044, "Attr_UROM_PreviewImgMode", VT_INT, 0, 0, NULL },
    { 2045, "Attr_UROM_HWOffsetType", VT_INT, 0, 0, NULL },
    { 2046, "Attr_UROM_AcquireDelayTime", VT_INT, 0, 0, NULL },
    { 2047, "Attr_UROM_BinningMode", VT_INT, 0, 0, "Enm_Binning" },
    { 2050, "Attr_UROM_ExpMode", VT_INT, 0, 0, "Enm_ExpMode" },
    { 2051, "Attr_UROM_AecMainTime", VT_INT, 0, 0, NULL },
    { 2052, "Attr_UROM_DynaOffsetGapTime", VT_INT, 0, 0, NULL },
    { 2053, "Attr_UROM_DynaOffsetMode", VT_INT, 0, 0, NULL },
    { 2055, "Attr_UROM_HvgPrepOn", VT_INT, 0, 0, NULL },
    { 2056, "Attr_UROM_HvgXRayEnable", VT_INT, 0, 0, NULL },
    { 2057, "Attr_UROM_HvgXRayOn", VT_INT, 0, 0, NULL },
    { 2058, "Attr_UROM_HvgXRaySyncOut", VT_INT, 0, 0, NULL },
    { 2059, "Attr_UROM_HvgXRaySyncIn", VT_INT, 0, 0, NULL },
    { 2060, "Attr_UROM_CbxBuildTime", VT_STRING, 0, 0, NULL },
    { 2062, "Attr_UROM_SerialNo", VT_STRING, 0, 0, NULL },
    { 2063, "Attr_UROM_ImageChannel", VT_INT, 0, 0, NULL },
    { 2064, "Attr_UROM_ImageChannelProtocol", VT_INT, 0, 0, NULL },
    { 2073, "Attr_UROM_ROIColStartPos", VT_INT, 0, 0, NULL },
    { 2074, "Attr_UROM_ROIColEndPos", VT_INT, 0, 0, NULL },
    { 2075, "Attr_UROM_ROIRowStartPos", VT_INT, 0, 0, NULL },
    { 2076, "Attr_UROM_ROIRowEndPos", VT_INT, 0, 0, NULL },
    { 2078, "Attr_UROM_InnerSubFlow", VT_INT, 0, 0, NULL },
    { 2095, "Attr_UROM_CofPGA", VT_INT, 0, 0, NULL },
    { 2125, "Attr_UROM_DongleVersion", VT_STRING, 0, 0, NULL },
    { 2126, "Attr_UROM_FactoryMapMethod", VT_INT, 0, 0, NULL },
    { 2127, "Attr_UROM_FreesyncSubFlow", VT_INT, 0, 0, NULL },
    { 2128, "Attr_UROM_ProductConfigCode", VT_STRING, 0, 0, NULL },
    { 2129, "Attr_UROM_SequenceIntervalTime_HighPrecision", VT_INT, 0, 0, NULL },
    { 2130, "Attr_UROM_SubProductNo", VT_INT, 0, 0, NULL },
    { 2131, "Attr_UROM_ImageEnergyType", VT_INT, 0, 0, NULL },
    { 2132, "Attr_UROM_IntegrationMethod", VT_INT, 0, 0, NULL },
    { 2133, "Attr_UROM_XCombWiseType", VT_INT, 0, 0, NULL },
    { 2134, "Attr_UROM_YCombWiseType", VT_INT, 0, 0, NULL },
    { 2135, "Attr_UROM_DigitalBinning", VT_INT, 0, 0, NULL },
    { 2136, "Attr_UROM_ShockMcuVersion", VT_STRING, 0, 0, NULL },
    { 2137, "Attr_UROM_SyncExpTime", VT_FLOAT, 0, 0, NULL },
    { 2138, "Attr_UROM_SyncInClearFlow", VT_INT, 0, 0, NULL },
    { 2139, "Attr_UROM_TDIScanDirection", VT_INT, 0, 0, NULL },
    { 2502, "Attr_UROM_LevelSignal_W", VT_INT, 1, 0, NULL },
    { 2503, "Attr_UROM_SelfClear_W", VT_INT, 1, 0, NULL },
    { 2504, "Attr_UROM_SelfClearSpanTime_W", VT_INT, 1, 0, NULL },
    { 2505, "Attr_UROM_SequenceIntervalTime_W", VT_INT, 1, 0, NULL },
    { 2506, "Attr_UROM_TriggerMode_W", VT_INT, 1, 0, "Enm_TriggerMode" },
    { 2508, "Attr_UROM_TubeReadyTime_W", VT_INT, 1, 0, NULL },
    { 2510, "Attr_UROM_SetDelayTime_W", VT_INT, 1, 0, NULL },
    { 2512, "Attr_UROM_ExpWindowTime_W", VT_INT, 1, 0, NULL },
    { 2513, "Attr_UROM_PGA_W", VT_INT, 1, 0, "Enm_PGA" },
    { 2514, "Attr_UROM_PrepCapMode_W", VT_INT, 1, 0, NULL },
    { 2516, "Attr_UROM_FluroSync_W", VT_INT, 1, 0, NULL },
    { 2523, "Attr_UROM_PreviewImgMode_W", VT_INT, 1, 0, NULL },
    { 2524, "Attr_UROM_AcquireDelayTime_W", VT_INT, 1, 0, NULL },
    { 2528, "Attr_UROM_ExpMode_W", VT_INT, 1, 0, "Enm_ExpMode" },
    { 2529, "Attr_UROM_AecMainTime_W", VT_INT, 1, 0, NULL },
    { 2530, "Attr_UROM_DynaOffsetGapTime_W", VT_INT, 1, 0, NULL },
    { 2531, "Attr_UROM_DynaOffsetMode_W", VT_INT, 1, 0, NULL },
    { 2532, "Attr_UROM_HvgPrepOn_W", VT_INT, 1, 0, NULL },
    { 2533, "Attr_UROM_HvgXRayEnable_W", VT_INT, 1, 0, NULL },
    { 2534, "Attr_UROM_HvgXRayOn_W", VT_INT, 1, 0, NULL },
    { 2535, "Attr_UROM_HvgXRaySyncOut_W", VT_INT, 1, 0, NULL },
    { 2536, "Attr_UROM_HvgXRaySyncIn_W", VT_INT, 1, 0, NULL },
    { 2540, "Attr_UROM_IntegrateTime_W", VT_INT, 1, 0, NULL },
    { 2544, "Attr_UROM_HWOffsetType_W", VT_INT, 1, 0, NULL },
    { 2552, "Attr_UROM_InnerSubFlow_W", VT_INT, 1, 0, NULL },
    { 2569, "Attr_UROM_ImageEnergyType_W", VT_INT, 1, 0, NULL },
    { 2583, "Attr_UROM_BinningMode_W", VT_INT, 1, 0, "Enm_Binning" },
    { 2584, "Attr_UROM_DynaOffsetEnable_W", VT_INT, 1, 0, NULL },
    { 2585, "Attr_UROM_ZoomMode_W", VT_INT, 1, 0, "Enm_Zoom" },
    { 3001, "Attr_FROM_ProductNo", VT_INT, 0, 0, NULL },
    { 3002, "Attr_FROM_SerialNo_W", VT_STRING, 1, 0, NULL },
    { 3036, "Attr_FROM_SrcIP_W", VT_STRING, 1, 0, NULL },
    { 3037, "Attr_FROM_SrcMAC_W", VT_STRING, 1, 0, NULL },
    { 3038, "Attr_FROM_DestPort_W", VT_INT, 1, 0, NULL },
    { 3039, "Attr_FROM_DestIP_W", VT_STRING, 1, 0, NULL },
    { 3040, "Attr_FROM_DestMAC_W", VT_STRING, 1, 0, NULL },
    { 3041, "Attr_FROM_SyncBoxIP_W", VT_STRING, 1, 0, NULL },
    { 3127, "Attr_FROM_CbxIp_W", VT_STRING, 1, 0, NULL },
    { 3502, "Attr_FROM_SerialNo_W_SetVal", VT_STRING, 1, 0, NULL },
    { 3536, "Attr_FROM_SrcIP_W_SetVal", VT_STRING, 1, 0, NULL },
    { 3537, "Attr_FROM_SrcMAC_W_SetVal", VT_STRING, 1, 0, NULL },
    { 3538, "Attr_FROM_DestPort_W_SetVal", VT_INT, 1, 0, NULL },
    { 3539, "Attr_FROM_DestIP_W_SetVal", VT_STRING, 1, 0, NULL },
    { 3540, "Attr_FROM_DestMAC_W_SetVal", VT_STRING, 1, 0, NULL },
    { 3541, "Attr_FROM_SyncBoxIP_W_SetVal", VT_STRING, 1, 0, NULL },
    { 3623, "Attr_FROM_CbxIp_W_SetVal", VT_STRING, 1, 0, NULL },
    { 4012, "Attr_Wifi_Client0_SSID", VT_STRING, 1, 0, NULL },
    { 4013, "Attr_Wifi_Client0_Key", VT_STRING, 1, 0, NULL },
    { 4014, "Attr_Wifi_Client1_SSID", VT_STRING, 1, 0, NULL },
    { 4015, "Attr_Wifi_Client1_Key", VT_STRING, 1, 0, NULL },
    { 4016, "Attr_Wifi_Client2_SSID", VT_STRING, 1, 0, NULL },
    { 4017, "Attr_Wifi_Client2_Key", VT_STRING, 1, 0, NULL },
    { 4018, "Attr_Wifi_Client3_SSID", VT_STRING, 1, 0, NULL },
    { 4019, "Attr_Wifi_Client3_Key", VT_STRING, 1, 0, NULL },
    { 4020, "Attr_Wifi_Client4_SSID", VT_STRING, 1, 0, NULL },
    { 4021, "Attr_Wifi_Client4_Key", VT_STRING, 1, 0, NULL },
    { 4022, "Attr_Wifi_Client5_SSID", VT_STRING, 1, 0, NULL },
    { 4023, "Attr_Wifi_Client5_Key", VT_STRING, 1, 0, NULL },
    { 4024, "Attr_Wifi_Client6_SSID", VT_STRING, 1, 0, NULL },
    { 4025, "Attr_Wifi_Client6_Key", VT_STRING, 1, 0, NULL },
    { 4026, "Attr_Wifi_Client7_SSID", VT_STRING, 1, 0, NULL },
    { 4027, "Attr_Wifi_Client7_Key", VT_STRING, 1, 0, NULL },
    { 4028, "Attr_Wifi_Client8_SSID", VT_STRING, 1, 0, NULL },
    { 4029, "Attr_Wifi_Client8_Key", VT_STRING, 1, 0, NULL },
    { 4030, "Attr_Wifi_Client9_SSID", VT_STRING, 1, 0, NULL },
    { 4031, "Attr_Wifi_Client9_Key", VT_STRING, 1, 0, NULL },
    { 4500, "Attr_Wifi_Enable", VT_INT, 1, 0, "Enm_Switch" },
    { 4501, "Attr_Wifi_AP_ApModeEn", VT_INT, 1, 0, "Enm_Switch" },
    { 4502, "Attr_Wifi_AP_SSID", VT_STRING, 1, 0, NULL },
    { 4503, "Attr_Wifi_AP_Key", VT_STRING, 1, 0, NULL },
    { 4504, "Attr_Wifi_AP_SecuritySel", VT_INT, 1, 0, "Enm_Wifi_Security" },
    { 4505, "Attr_Wifi_AP_FrequencySel", VT_INT, 1, 0, "Enm_Wifi_Frequency" },
    { 4506, "Attr_Wifi_AP_CountryCode", VT_INT, 1, 0, "Enm_Wifi_CountryCode" },
    { 4507, "Attr_Wifi_AP_BandWidthSel", VT_INT, 1, 0, "Enm_Wifi_BandWidth" },
    { 4508, "Attr_Wifi_AP_ChannelSel", VT_INT, 1, 0, "Enm_Wifi_Channel" },
    { 4509, "Attr_Wifi_AP_DhcpServerEn", VT_INT, 1, 0, "Enm_Switch" },
    { 4510, "Attr_Wifi_Client_ListNum", VT_INT, 1, 0, NULL },
    { 4511, "Attr_Wifi_Client_CurrentSel_W", VT_INT, 1, 0, NULL },
    { 4512, "Attr_Wifi_Client_CurrentSel", VT_INT, 1, 0, NULL },
    { 4513, "Attr_Wifi_AP_CountryCode_ByLetter", VT_STRING, 1, 0, NULL },
    { 4514, "Attr_Wifi_AP_5GTransmitPower_W", VT_INT, 1, 0, "Enm_Wifi_TransmitPower" },
    { 4515, "Attr_Wifi_AP_5GTransmitPower", VT_INT, 1, 0, "Enm_Wifi_TransmitPower" },
    { 4540, "Attr_Wifi_EnableDelayTime", VT_INT, 1, 0, NULL },
    { 4600, "Attr_WifiStatu_LinkedAP", VT_STRING, 0, 0, NULL },
    { 4601, "Attr_WifiStatu_WorkingBand", VT_INT, 0, 0, NULL },
    { 4602, "Attr_WifiStatu_WorkingSignalIntensity", VT_INT, 0, 0, NULL },
    { 4603, "Attr_WifiStatu_WorkingLinkQuality", VT_INT, 0, 0, NULL },
    { 4604, "Attr_WifiStatu_WorkingTxPower", VT_INT, 0, 0, NULL },
    { 5001, "Attr_WorkDir", VT_STRING, 0, 0, NULL },
    { 5002, "Attr_State", VT_INT, 0, 0, NULL },
    { 5003, "Attr_ConnState", VT_INT, 0, 0, NULL },
    { 5004, "Attr_Authority", VT_INT, 0, 0, NULL },
    { 5005, "Attr_FsmState", VT_INT, 0, 0, NULL },
    { 5006, "Attr_CurrentTask", VT_INT, 0, 0, NULL },
    { 5007, "Attr_CurrentTransaction", VT_INT, 0, 0, NULL },
    { 5008, "Attr_TransactionProgress", VT_FLOAT, 0, 0, NULL },
    { 5009, "Attr_Width", VT_INT, 0, 0, NULL },
    { 5010, "Attr_Height", VT_INT, 0, 0, NULL },
    { 5011, "Attr_CurrentSubset", VT_STRING, 0, 0, NULL },
    { 5012, "Attr_CurrentCorrectOption", VT_INT, 0, 0, NULL },
    { 5013, "Attr_ImageTransProgress", VT_FLOAT, 0, 0, NULL },
    { 5014, "Attr_FWUpdateProgress", VT_FLOAT, 0, 0, NULL },
    { 5015, "Attr_NetworkInterface", VT_INT, 0, 0, "Enm_NetworkInterface" },
    { 5016, "Attr_IDC_State", VT_INT, 0, 0, NULL },
    { 5017, "Attr_RdResult_T1", VT_FLOAT, 0, 0, NULL },
    { 5018, "Attr_RdResult_T2", VT_FLOAT, 0, 0, NULL },
    { 5019, "Attr_RdResult_Humidity", VT_FLOAT, 0, 0, NULL },
    { 5020, "Attr_RdResult_RiskA_Shock_Threshold", VT_FLOAT, 0, 0, NULL },
    { 5021, "Attr_RdResult_RiskB_Shock_Threshold", VT_FLOAT, 0, 0, NULL },
    { 5022, "Attr_RdResult_RiskC_Shock_Threshold", VT_FLOAT, 0, 0, NULL },
    { 5023, "Attr_RdResult_RiskB2A_Shock_Threshold", VT_FLOAT, 0, 0, NULL },
    { 5024, "Attr_RdResult_RiskC2B_Shock_Threshold", VT_FLOAT, 0, 0, NULL },
    { 5025, "Attr_RdResult_RiskD2C_Shock_Threshold", VT_FLOAT, 0, 0, NULL },
    { 5026, "Attr_HallSensorValue", VT_INT, 0, 0, NULL },
    { 5027, "Attr_OffsetTotalFrames", VT_INT, 0, 0, NULL },
    { 5028, "Attr_OffsetValidityState", VT_INT, 0, 0, NULL },
    { 5029, "Attr_GainTotalFrames", VT_INT, 0, 0, NULL },
    { 5030, "Attr_GainValidFrames", VT_INT, 0, 0, NULL },
    { 5031, "Attr_GainValidityState", VT_INT, 0, 0, NULL },
    { 5032, "Attr_DefectTotalFrames", VT_INT, 0, 0, NULL },
    { 5033, "Attr_DefectValidFrames", VT_INT, 0, 0, NULL },
    { 5034, "Attr_DefectValidityState", VT_INT, 0, 0, NULL },
    { 5035, "Attr_LagTotalFrames", VT_INT, 0, 0, NULL },
    { 5036, "Attr_LagValidFrames", VT_INT, 0, 0, NULL },
    { 5037, "Attr_Battery_Remaining", VT_INT, 0, 0, NULL },
    { 5038, "Attr_Battery_ChargingStatus", VT_INT, 0, 0, NULL },
    { 5039, "Attr_Battery_Exist", VT_INT, 0, 0, NULL },
    { 5040, "Attr_Battery_ExternalPower", VT_INT, 0, 0, NULL },
    { 5041, "Attr_MultiGainPointNumber", VT_INT, 0, 0, NULL },
    { 5042, "Attr_HwTmpl_MultiEnergy_Offset_Exist", VT_INT, 0, 0, NULL },
    { 5043, "Attr_HwTmpl_MultiEnergy_Offset_ElapsedHours", VT_INT, 0, 0, NULL },
    { 5044, "Attr_HwTmpl_MultiEnergy_Offset_ExpWindowTime", VT_INT, 0, 0, NULL },
    { 5102, "Attr_Battery_2nd_Exist", VT_INT, 0, 0, NULL },
    { 5103, "Attr_Battery_2nd_Remaining", VT_INT, 0, 0, NULL },
    { 5104, "Attr_Battery_2nd_ChargingStatus", VT_INT, 0, 0, NULL },
    { 5201, "Attr_AcqParam_Mode_W", VT_INT, 1, 0, NULL },
    { 5202, "Attr_AcqParam_Binning_W", VT_INT, 1, 0, NULL },
    { 5203, "Attr_AcqParam_Zoom_W", VT_INT, 1, 0, NULL },
    { 5204, "Attr_AcqParam_PGA_W", VT_INT, 1, 0, NULL },
    { 5205, "Attr_AcqParam_CofPGA_W", VT_INT, 1, 0, NULL },
    { 5206, "Attr_AcqParam_SetDelayTime_W", VT_INT, 1, 0, NULL },
    { 5207, "Attr_AcqParam_FluroSync_W", VT_INT, 1, 0, NULL },
    { 5208, "Attr_AcqParam_IntegrationMethod_W", VT_INT, 1, 0, NULL },
    { 5209, "Attr_AcqParam_SequenceIntervalTime_HighPrecision_W", VT_INT, 1, 0, NULL },
    { 5210, "Attr_AcqParam_OffsetType_W", VT_INT, 1, 0, NULL },
    { 5211, "Attr_AcqParam_HWCorrectionEnable_W", VT_INT, 1, 0, NULL },
    { 5212, "Attr_AcqParam_HWPreoffsetAcqNumber_W", VT_INT, 1, 0, NULL },
    { 5213, "Attr_AcqParam_HWPreoffsetDiscardNumberBeforeAcq_W", VT_INT, 1, 0, NULL },
    { 5214, "Attr_AcqParam_NumberOfFramesDiscardedInSequenceAcquire_W", VT_INT, 1, 0, NULL },
    { 5215, "Attr_AcqParam_ROIColStartPos_W", VT_INT, 1, 0, NULL },
    { 5216, "Attr_AcqParam_ROIColEndPos_W", VT_INT, 1, 0, NULL },
    { 5217, "Attr_AcqParam_ROIRowStartPos_W", VT_INT, 1, 0, NULL },
    { 5218, "Attr_AcqParam_ROIRowEndPos_W", VT_INT, 1, 0, NULL },
    { 5500, "Attr_Network_LAN_IP_Addr", VT_STRING, 1, 0, NULL },
    { 5501, "Attr_Network_WLAN_IP_Addr", VT_STRING, 1, 0, NULL },
    { 5698, "Attr_Network_WLAN_DHCPEnable", VT_INT, 1, 0, "Enm_Switch" },
    { 5699, "Attr_Network_LAN_DHCPEnable", VT_INT, 1, 0, "Enm_Switch" },
    { 8005, "Attr_FROM_SubProductNo", VT_INT, 0, 0, NULL },
    { 8006, "Attr_FROM_SubProductNo_W_SetVal", VT_INT, 1, 0, NULL },
    { 8007, "Attr_FROM_SubProductVersion_R_GetVal", VT_STRING, 0, 0, NULL },
    { 8008, "Attr_FROM_ProductConfigCode", VT_STRING, 0, 0, NULL },
    { 8009, "Attr_FROM_ProductConfigCode_W_SetVal", VT_STRING, 1, 0, NULL },
    { 8010, "Attr_FROM_BatchId", VT_INT, 0, 0, NULL },
    { 8011, "Attr_FROM_BatchId_W_SetVal", VT_INT, 1, 0, NULL },
    { 8012, "Attr_FROM_ArmVersion", VT_STRING, 0, 0, NULL },
    { 8013, "Attr_FROM_KernelVersion", VT_STRING, 0, 0, NULL },
    { 8014, "Attr_FROM_MainFwVersion", VT_STRING, 0, 0, NULL },
    { 8015, "Attr_FROM_MainMbCpuVersion", VT_STRING, 0, 0, NULL },
    { 8016, "Attr_FROM_ReadFwVersion", VT_STRING, 0, 0, NULL },
    { 8017, "Attr_FROM_MainFwBuildTime", VT_STRING, 0, 0, NULL },
    { 8018, "Attr_FROM_MainMbCpuBuildTime", VT_STRING, 0, 0, NULL },
    { 8019, "Attr_FROM_ReadFwBuildTime", VT_STRING, 0, 0, NULL },
    { 8020, "Attr_FROM_McuFwBuildTime", VT_STRING, 0, 0, NULL },
    { 8021, "Attr_FROM_CbxFwBuildTime", VT_STRING, 0, 0, NULL },
    { 8022, "Attr_FROM_McuFwVersion", VT_STRING, 0, 0, NULL },
    { 8023, "Attr_FROM_ProtocolVer_Host", VT_INT, 0, 0, NULL },
    { 8024, "Attr_FROM_ProtocolVer_Edition", VT_INT, 0, 0, NULL },
    { 8038, "Attr_FROM_TriggerMode_W", VT_INT, 1, 0, NULL },
    { 8039, "Attr_FROM_TriggerMode_W_SetVal", VT_INT, 1, 0, NULL },
    { 8040, "Attr_FROM_FluroSyncSwitch_W", VT_INT, 1, 0, NULL },
    { 8041, "Attr_FROM_FluroSyncSwitch_W_SetVal", VT_INT, 1, 0, NULL },
    { 8042, "Attr_FROM_DynamicMode", VT_INT, 0, 0, NULL },
    { 8043, "Attr_FROM_DynamicMode_W", VT_INT, 1, 0, NULL },
    { 8044, "Attr_FROM_BinningMode_W", VT_INT, 1, 0, "Enm_Binning" },
    { 8045, "Attr_FROM_BinningMode_W_SetVal", VT_INT, 1, 0, "Enm_Binning" },
    { 8046, "Attr_FROM_ZoomMode_W", VT_INT, 1, 0, "Enm_Zoom" },
    { 8047, "Attr_FROM_ZoomMode_W_SetVal", VT_INT, 1, 0, "Enm_Zoom" },
    { 8048, "Attr_FROM_PrepCapMode_W", VT_INT, 1, 0, NULL },
    { 8049, "Attr_FROM_PrepCapMode_W_SetVal", VT_INT, 1, 0, NULL },
    { 8050, "Attr_FROM_SelfCapEnable_W", VT_INT, 1, 0, NULL },
    { 8051, "Attr_FROM_SelfCapEnable_W_SetVal", VT_INT, 1, 0, NULL },
    { 8052, "Attr_FROM_RowPreDelayTime_W", VT_INT, 1, 0, NULL },
    { 8053, "Attr_FROM_RowPreDelayTime_W_SetVal", VT_INT, 1, 0, NULL },
    { 8054, "Attr_FROM_RowPostDelayTime_W", VT_INT, 1, 0, NULL },
    { 8055, "Attr_FROM_RowPostDelayTime_W_SetVal", VT_INT, 1, 0, NULL },
    { 8056, "Attr_FROM_IntegrateTime_W", VT_INT, 1, 0, NULL },
    { 8057, "Attr_FROM_IntegrateTime_W_SetVal", VT_INT, 1, 0, NULL },
    { 8058, "Attr_FROM_LevelSignal_W", VT_INT, 1, 0, NULL },
    { 8059, "Attr_FROM_LevelSignal_W_SetVal", VT_INT, 1, 0, NULL },
    { 8060, "Attr_FROM_SelfClear_W", VT_INT, 1, 0, NULL },
    { 8061, "Attr_FROM_SelfClear_W_SetVal", VT_INT, 1, 0, NULL },
    { 8062, "Attr_FROM_SelfClear_SpanTime_W", VT_INT, 1, 0, NULL },
    { 8063, "Attr_FROM_SelfClear_SpanTime_W_SetVal", VT_INT, 1, 0, NULL },
    { 8064, "Attr_FROM_SequenceIntervalTime_W", VT_INT, 1, 0, NULL },
    { 8065, "Attr_FROM_SequenceIntervalTime_W_SetVal", VT_INT, 1, 0, NULL },
    { 8066, "Attr_FROM_TubeReadyTime_W", VT_INT, 1, 0, NULL },
    { 8067, "Attr_FROM_TubeReadyTime_W_SetVal", VT_INT, 1, 0, NULL },
    { 8068, "Attr_FROM_SetDelayTime_W", VT_INT, 1, 0, NULL },
    { 8069, "Attr_FROM_SetDelayTime_W_SetVal", VT_INT, 1, 0, NULL },
    { 8070, "Attr_FROM_AcquireDelayTime_W", VT_INT, 1, 0, NULL },
    { 8071, "Attr_FROM_AcquireDelayTime_W_SetVal", VT_INT, 1, 0, NULL },
    { 8072, "Attr_FROM_ExpWindowTime_W", VT_INT, 1, 0, NULL },
    { 8073, "Attr_FROM_ExpWindowTime_W_SetVal", VT_INT, 1, 0, NULL },
    { 8074, "Attr_FROM_SyncExpTime", VT_FLOAT, 0, 0, NULL },
    { 8075, "Attr_FROM_ExpTimeValidPercent", VT_INT, 0, 0, NULL },
    { 8076, "Attr_FROM_ExpTimeValidPercent_W_SetVal", VT_INT, 1, 0, NULL },
    { 8077, "Attr_FROM_VT_W", VT_INT, 1, 0, NULL },
    { 8078, "Attr_FROM_VT_W_SetVal", VT_INT, 1, 0, NULL },
    { 8079, "Attr_FROM_COFPGA_W", VT_INT, 1, 0, NULL },
    { 8080, "Attr_FROM_COFPGA_W_SetVal", VT_INT, 1, 0, NULL },
    { 8081, "Attr_FROM_PGA_W", VT_INT, 1, 0, NULL },
    { 8082, "Attr_FROM_PGA_W_SetVal", VT_INT, 1, 0, NULL },
    { 8083, "Attr_FROM_OffsetType_W", VT_INT, 1, 0, NULL },
    { 8084, "Attr_FROM_OffsetType_W_SetVal", VT_INT, 1, 0, NULL },
    { 8085, "Attr_FROM_ExpMode_W", VT_INT, 1, 0, NULL },
    { 8086, "Attr_FROM_ExpMode_W_SetVal", VT_INT, 1, 0, NULL },
    { 8087, "Attr_FROM_PreMode_W", VT_INT, 1, 0, NULL },
    { 8088, "Attr_FROM_PreMode_W_SetVal", VT_INT, 1, 0, NULL },
    { 8089, "Attr_FROM_PowSeriesCorrectEnable_W", VT_INT, 1, 0, NULL },
    { 8090, "Attr_FROM_PowSeriesCorrectEnable_W_SetVal", VT_INT, 1, 0, NULL },
    { 8091, "Attr_FROM_Clear_Times", VT_INT, 0, 0, NULL },
    { 8092, "Attr_FROM_Clear_Times_W_SetVal", VT_INT, 1, 0, NULL },
    { 8093, "Attr_FROM_AEC_PreMain_TimeGap", VT_INT, 0, 0, NULL },
    { 8094, "Attr_FROM_AEC_PreMain_TimeGap_W_SetVal", VT_INT, 1, 0, NULL },
    { 8095, "Attr_FROM_DynOffset_GapTime", VT_INT, 0, 0, NULL },
    { 8096, "Attr_FROM_DynOffset_GapTime_W_SetVal", VT_INT, 1, 0, NULL },
    { 8097, "Attr_FROM_DynOffsetMode", VT_INT, 0, 0, NULL },
    { 8098, "Attr_FROM_DynOffsetMode_W_SetVal", VT_INT, 1, 0, NULL },
    { 8099, "Attr_FROM_ImagePktGapTime", VT_INT, 0, 0, NULL },
    { 8100, "Attr_FROM_ImagePktGapTime_W_SetVal", VT_INT, 1, 0, NULL },
    { 8101, "Attr_FROM_OutModeCapTriggerSwitch", VT_INT, 0, 0, NULL },
    { 8102, "Attr_FROM_OutModeCapTriggerSwitch_W_SetVal", VT_INT, 1, 0, NULL },
    { 8103, "Attr_FROM_HvgPrepOn_W", VT_INT, 1, 0, NULL },
    { 8104, "Attr_FROM_HvgPrepOn_W_SetVal", VT_INT, 1, 0, NULL },
    { 8105, "Attr_FROM_HvgXrayEnable_W", VT_INT, 1, 0, NULL },
    { 8106, "Attr_FROM_HvgXrayEnable_W_SetVal", VT_INT, 1, 0, NULL },
    { 8107, "Attr_FROM_HvgXrayOn_W", VT_INT, 1, 0, NULL },
    { 8108, "Attr_FROM_HvgXrayOn_W_SetVal", VT_INT, 1, 0, NULL },
    { 8109, "Attr_FROM_HvgXraySyncOut_W", VT_INT, 1, 0, NULL },
    { 8110, "Attr_FROM_HvgXraySyncOut_W_SetVal", VT_INT, 1, 0, NULL },
    { 8111, "Attr_FROM_HvgXraySyncIn_W", VT_INT, 1, 0, NULL },
    { 8112, "Attr_FROM_HvgXraySyncIn_W_SetVal", VT_INT, 1, 0, NULL },
    { 8113, "Attr_FROM_ImageIndexChannelMode_W", VT_INT, 1, 0, NULL },
    { 8114, "Attr_FROM_ImageIndexChannelMode_W_SetVal", VT_INT, 1, 0, NULL },
    { 8115, "Attr_FROM_ImageIndexChannelProtocol_W", VT_INT, 1, 0, NULL },
    { 8116, "Attr_FROM_ImageIndexChannelProtocol_W_SetVal", VT_INT, 1, 0, NULL },
    { 8117, "Attr_FROM_InnerSubFlowSwitch_W", VT_INT, 1, 0, NULL },
    { 8118, "Attr_FROM_InnerSubFlowSwitch_W_SetVal", VT_INT, 1, 0, NULL },
    { 8119, "Attr_FROM_AutoSleepIdleTime_W", VT_INT, 1, 0, NULL },
    { 8120, "Attr_FROM_AutoSleepIdleTime_W_SetVal", VT_INT, 1, 0, NULL },
    { 8121, "Attr_FROM_ROIColStartPos_W", VT_INT, 1, 0, NULL },
    { 8122, "Attr_FROM_ROIColStartPos_W_SetVal", VT_INT, 1, 0, NULL },
    { 8123, "Attr_FROM_ROIRowStartPos_W", VT_INT, 1, 0, NULL },
    { 8124, "Attr_FROM_ROIRowStartPos_W_SetVal", VT_INT, 1, 0, NULL },
    { 8125, "Attr_FROM_ROIColEndPos_W", VT_INT, 1, 0, NULL },
    { 8126, "Attr_FROM_ROIColEndPos_W_SetVal", VT_INT, 1, 0, NULL },
    { 8127, "Attr_FROM_ROIRowEndPos_W", VT_INT, 1, 0, NULL },
    { 8128, "Attr_FROM_ROIRowEndPos_W_SetVal", VT_INT, 1, 0, NULL },
    { 8129, "Attr_FROM_HighPrecisionSyncExpTime", VT_FLOAT, 0, 0, NULL },
    { 8130, "Attr_FROM_HighPrecisionSequenceIntervalTime", VT_INT, 0, 0, NULL },
    { 8131, "Attr_FROM_HighPrecisionSequenceIntervalTime_W_SetVal", VT_INT, 1, 0, NULL },
    { 8132, "Attr_FROM_HWPreOffsetBase", VT_INT, 0, 0, NULL },
    { 8133, "Attr_FROM_HWPreOffsetBase_W_SetVal", VT_INT, 1, 0, NULL },
    { 8134, "Attr_FROM_NetworkBand", VT_INT, 0, 0, NULL },
    { 8135, "Attr_FROM_NetworkBand_W_SetVal", VT_INT, 1, 0, NULL },
    { 8136, "Attr_FROM_NUMAfterExp", VT_INT, 0, 0, NULL },
    { 8137, "Attr_FROM_NUMAfterExp_W_SetVal", VT_INT, 1, 0, NULL },
    { 8138, "Attr_FROM_XCombWiseType", VT_INT, 0, 0, NULL },
    { 8139, "Attr_FROM_XCombWiseType_W_SetVal", VT_INT, 1, 0, NULL },
    { 8140, "Attr_FROM_YCombWiseType", VT_INT, 0, 0, NULL },
    { 8141, "Attr_FROM_YCombWiseType_W_SetVal", VT_INT, 1, 0, NULL },
    { 8142, "Attr_FROM_DataPacketSize", VT_INT, 0, 0, NULL },
    { 8143, "Attr_FROM_DataPacketSize_W_SetVal", VT_INT, 1, 0, NULL },
    { 8144, "Attr_FROM_AutoWakeUpTime_R_GetVal", VT_INT, 0, 0, NULL },
    { 8145, "Attr_FROM_AutoWakeUpTime_W_SetVal", VT_INT, 1, 0, NULL },
    { 8146, "Attr_FROM_AutoPowerOffTime", VT_INT, 0, 0, NULL },
    { 8147, "Attr_FROM_AutoPowerOffTime_W_SetVal", VT_INT, 1, 0, NULL },
    { 8148, "Attr_FROM_WarningTemperatureLevel", VT_INT, 0, 0, NULL },
    { 8149, "Attr_FROM_WarningTemperatureLevel_W_SetVal", VT_INT, 1, 0, NULL },
    { 8150, "Attr_FROM_PowerOffTemperatureLevel", VT_INT, 0, 0, NULL },
    { 8151, "Attr_FROM_PowerOffTemperatureLevel_W_SetVal", VT_INT, 1, 0, NULL },
    { 8152, "Attr_FROM_FreesyncInnerRatio", VT_INT, 0, 0, NULL },
    { 8153, "Attr_FROM_FreesyncInnerRatio_W_SetVal", VT_INT, 1, 0, NULL },
    { 8154, "Attr_FROM_FreesyncOuterRatio", VT_INT, 0, 0, NULL },
    { 8155, "Attr_FROM_FreesyncOuterRatio_W_SetVal", VT_INT, 1, 0, NULL },
    { 8156, "Attr_FROM_AnitInterferLevel", VT_INT, 0, 0, NULL },
    { 8157, "Attr_FROM_AnitInterferLevel_W_SetVal", VT_INT, 1, 0, NULL },
    { 8158, "Attr_FROM_AEDMethod", VT_INT, 0, 0, NULL },
    { 8159, "Attr_FROM_AEDMethod_W_SetVal", VT_INT, 1, 0, NULL },
    { 8160, "Attr_FROM_FactoryMapMethod", VT_INT, 0, 0, NULL },
    { 8161, "Attr_FROM_FactoryMapMethod_W_SetVal", VT_INT, 1, 0, NULL },
    { 8162, "Attr_FROM_iAEC_Total_Region_Count", VT_INT, 0, 0, NULL },
    { 8163, "Attr_FROM_iAEC_Total_Region_Count_W", VT_INT, 1, 0, NULL },
    { 8164, "Attr_FROM_iAEC_Read_Fill_Count", VT_INT, 0, 0, NULL },
    { 8165, "Attr_FROM_iAEC_Read_Fill_Count_W", VT_INT, 1, 0, NULL },
    { 8166, "Attr_FROM_iAEC_Read_Location", VT_INT, 0, 0, NULL },
    { 8167, "Attr_FROM_iAEC_Read_Location_W", VT_INT, 1, 0, NULL },
    { 8168, "Attr_FROM_iAEC_Read_Space_Num", VT_INT, 0, 0, NULL },
    { 8169, "Attr_FROM_iAEC_Read_Space_Num_W", VT_INT, 1, 0, NULL },
    { 8170, "Attr_FROM_iAEC_Gate_Fill_Count", VT_INT, 0, 0, NULL },
    { 8171, "Attr_FROM_iAEC_Gate_Fill_Count_W", VT_INT, 1, 0, NULL },
    { 8172, "Attr_FROM_iAEC_Gate_Location", VT_INT, 0, 0, NULL },
    { 8173, "Attr_FROM_iAEC_Gate_Location_W", VT_INT, 1, 0, NULL },
    { 8174, "Attr_FROM_iAEC_Gate_Space_Num", VT_INT, 0, 0, NULL },
    { 8175, "Attr_FROM_iAEC_Gate_Space_Num_W", VT_INT, 1, 0, NULL },
    { 8176, "Attr_FROM_iAEC_Line_In_Gate", VT_INT, 0, 0, NULL },
    { 8177, "Attr_FROM_iAEC_Line_In_Gate_W", VT_INT, 1, 0, NULL },
    { 8178, "Attr_FROM_iAEC_Connect_Type", VT_INT, 0, 0, NULL },
    { 8179, "Attr_FROM_iAEC_Connect_Type_W", VT_INT, 1, 0, NULL },
    { 8180, "Attr_FROM_HVG_Delay_Time", VT_INT, 0, 0, NULL },
    { 8181, "Attr_FROM_HVG_Delay_Time_W", VT_INT, 1, 0, NULL },
    { 8182, "Attr_FROM_FsyncParalClearTimes", VT_INT, 0, 0, NULL },
    { 8183, "Attr_FROM_FsyncParalClearTimes_SetVal", VT_INT, 1, 0, NULL },
    { 8184, "Attr_FROM_FsyncFastScanCpvCycle", VT_INT, 0, 0, NULL },
    { 8185, "Attr_FROM_FsyncFastScanCpvCycle_SetVal", VT_INT, 1, 0, NULL },
    { 8186, "Attr_FROM_FsyncTriggerCheckTimeout", VT_INT, 0, 0, NULL },
    { 8187, "Attr_FROM_FsyncTriggerCheckTimeout_SetVal", VT_INT, 1, 0, NULL },
    { 8188, "Attr_FROM_FsyncSegmentThreshold", VT_INT, 0, 0, NULL },
    { 8189, "Attr_FROM_FsyncSegmentThreshold_SetVal", VT_INT, 1, 0, NULL },
    { 8190, "Attr_FROM_FsyncLineThreshold", VT_INT, 0, 0, NULL },
    { 8191, "Attr_FROM_FsyncLineThreshold_SetVal", VT_INT, 1, 0, NULL },
    { 8192, "Attr_FROM_FsyncFalseTrigUnresponseStageTime", VT_INT, 0, 0, NULL },
    { 8193, "Attr_FROM_FsyncFalseTrigUnresponseStageTime_SetVal", VT_INT, 1, 0, NULL },
    { 8194, "Attr_FROM_FsyncParalClearLine", VT_INT, 0, 0, NULL },
    { 8195, "Attr_FROM_FsyncParalClearLine_SetVal", VT_INT, 1, 0, NULL },
    { 8196, "Attr_FROM_LowPowerWarnThreshold", VT_INT, 0, 0, NULL },
    { 8197, "Attr_FROM_LowPowerWarnThreshold_SetVal", VT_INT, 1, 0, NULL },
    { 8198, "Attr_FROM_ShutDownWarnThreshold", VT_INT, 0, 0, NULL },
    { 8199, "Attr_FROM_ShutDownWarnThreshold_SetVal", VT_INT, 1, 0, NULL },
    { 8400, "Attr_FROM_UserPara0", VT_INT, 0, 0, NULL },
    { 8401, "Attr_FROM_UserPara1", VT_INT, 0, 0, NULL },
    { 8402, "Attr_FROM_UserPara2", VT_INT, 0, 0, NULL },
    { 8403, "Attr_FROM_UserPara3", VT_INT, 0, 0, NULL },
    { 8404, "Attr_FROM_UserPara4", VT_INT, 0, 0, NULL },
    { 8405, "Attr_FROM_UserPara5", VT_INT, 0, 0, NULL },
    { 8406, "Attr_FROM_UserPara6", VT_INT, 0, 0, NULL },
    { 8407, "Attr_FROM_UserPara7", VT_INT, 0, 0, NULL },
    { 8408, "Attr_FROM_UserPara8", VT_INT, 0, 0, NULL },
    { 8409, "Attr_FROM_UserPara9", VT_INT, 0, 0, NULL },
    { 8410, "Attr_FROM_UserPara10", VT_INT, 0, 0, NULL },
    { 8411, "Attr_FROM_UserPara11", VT_INT, 0, 0, NULL },
    { 8412, "Attr_FROM_UserPara12", VT_INT, 0, 0, NULL },
    { 8413, "Attr_FROM_UserPara13", VT_INT, 0, 0, NULL },
    { 8414, "Attr_FROM_UserPara14", VT_INT, 0, 0, NULL },
    { 8415, "Attr_FROM_UserPara15", VT_INT, 0, 0, NULL },
    { 8420, "Attr_FROM_UserPara0_SetVal", VT_INT, 1, 0, NULL },
    { 8421, "Attr_FROM_UserPara1_SetVal", VT_INT, 1, 0, NULL },
    { 8422, "Attr_FROM_UserPara2_SetVal", VT_INT, 1, 0, NULL },
    { 8423, "Attr_FROM_UserPara3_SetVal", VT_INT, 1, 0, NULL },
    { 8424, "Attr_FROM_UserPara4_SetVal", VT_INT, 1, 0, NULL },
    { 8425, "Attr_FROM_UserPara5_SetVal", VT_INT, 1, 0, NULL },
    { 8426, "Attr_FROM_UserPara6_SetVal", VT_INT, 1, 0, NULL },
    { 8427, "Attr_FROM_UserPara7_SetVal", VT_INT, 1, 0, NULL },
    { 8428, "Attr_FROM_UserPara8_SetVal", VT_INT, 1, 0, NULL },
    { 8429, "Attr_FROM_UserPara9_SetVal", VT_INT, 1, 0, NULL },
    { 8430, "Attr_FROM_UserPara10_SetVal", VT_INT, 1, 0, NULL },
    { 8431, "Attr_FROM_UserPara11_SetVal", VT_INT, 1, 0, NULL },
    { 8432, "Attr_FROM_UserPara12_SetVal", VT_INT, 1, 0, NULL },
    { 8433, "Attr_FROM_UserPara13_SetVal", VT_INT, 1, 0, NULL },
    { 8434, "Attr_FROM_UserPara14_SetVal", VT_INT, 1, 0, NULL },
    { 8435, "Attr_FROM_UserPara15_SetVal", VT_INT, 1, 0, NULL },
    { 8440, "Attr_FROM_UserPara0_rsrv", VT_INT, 0, 0, NULL },
    { 8441, "Attr_FROM_UserPara1_rsrv", VT_INT, 0, 0, NULL },
    { 8442, "Attr_FROM_UserPara2_rsrv", VT_INT, 0, 0, NULL },
    { 8443, "Attr_FROM_UserPara3_rsrv", VT_INT, 0, 0, NULL },
    { 8444, "Attr_FROM_UserPara4_rsrv", VT_INT, 0, 0, NULL },
    { 8445, "Attr_FROM_UserPara5_rsrv", VT_INT, 0, 0, NULL },
    { 8446, "Attr_FROM_UserPara6_rsrv", VT_INT, 0, 0, NULL },
    { 8447, "Attr_FROM_UserPara7_rsrv", VT_INT, 0, 0, NULL },
    { 8448, "Attr_FROM_UserPara8_rsrv", VT_INT, 0, 0, NULL },
    { 8449, "Attr_FROM_UserPara9_rsrv", VT_INT, 0, 0, NULL },
    { 8450, "Attr_FROM_UserPara10_rsrv", VT_INT, 0, 0, NULL },
    { 8451, "Attr_FROM_UserPara11_rsrv", VT_INT, 0, 0, NULL },
    { 8452, "Attr_FROM_UserPara12_rsrv", VT_INT, 0, 0, NULL },
    { 8453, "Attr_FROM_UserPara13_rsrv", VT_INT, 0, 0, NULL },
    { 8454, "Attr_FROM_UserPara14_rsrv", VT_INT, 0, 0, NULL },
    { 8455, "Attr_FROM_UserPara15_rsrv", VT_INT, 0, 0, NULL },
    { 8456, "Attr_FROM_UserPara16_rsrv", VT_INT, 0, 0, NULL },
    { 8457, "Attr_FROM_UserPara17_rsrv", VT_INT, 0, 0, NULL },
    { 8458, "Attr_FROM_UserPara18_rsrv", VT_INT, 0, 0, NULL },
    { 8459, "Attr_FROM_UserPara19_rsrv", VT_INT, 0, 0, NULL },
    { 8460, "Attr_FROM_UserPara20_rsrv", VT_INT, 0, 0, NULL },
    { 8461, "Attr_FROM_UserPara21_rsrv", VT_INT, 0, 0, NULL },
    { 8462, "Attr_FROM_UserPara22_rsrv", VT_INT, 0, 0, NULL },
    { 8463, "Attr_FROM_UserPara23_rsrv", VT_INT, 0, 0, NULL },
    { 8464, "Attr_FROM_UserPara24_rsrv", VT_INT, 0, 0, NULL },
    { 8465, "Attr_FROM_UserPara25_rsrv", VT_INT, 0, 0, NULL },
    { 8466, "Attr_FROM_UserPara26_rsrv", VT_INT, 0, 0, NULL },
    { 8467, "Attr_FROM_UserPara27_rsrv", VT_INT, 0, 0, NULL },
    { 8468, "Attr_FROM_UserPara28_rsrv", VT_INT, 0, 0, NULL },
    { 8469, "Attr_FROM_UserPara29_rsrv", VT_INT, 0, 0, NULL },
    { 8470, "Attr_FROM_UserPara30_rsrv", VT_INT, 0, 0, NULL },
    { 8471, "Attr_FROM_UserPara31_rsrv", VT_INT, 0, 0, NULL },
    { 8480, "Attr_FROM_UserPara0_SetVal_rsrv", VT_INT, 1, 0, NULL },
    { 8481, "Attr_FROM_UserPara1_SetVal_rsrv", VT_INT, 1, 0, NULL },
    { 8482, "Attr_FROM_UserPara2_SetVal_rsrv", VT_INT, 1, 0, NULL },
    { 8483, "Attr_FROM_UserPara3_SetVal_rsrv", VT_INT, 1, 0, NULL },
    { 8484, "Attr_FROM_UserPara4_SetVal_rsrv", VT_INT, 1, 0, NULL },
    { 8485, "Attr_FROM_UserPara5_SetVal_rsrv", VT_INT, 1, 0, NULL },
    { 8486, "Attr_FROM_UserPara6_SetVal_rsrv", VT_INT, 1, 0, NULL },
    { 8487, "Attr_FROM_UserPara7_SetVal_rsrv", VT_INT, 1, 0, NULL },
    { 8488, "Attr_FROM_UserPara8_SetVal_rsrv", VT_INT, 1, 0, NULL },
    { 8489, "Attr_FROM_UserPara9_SetVal_rsrv", VT_INT, 1, 0, NULL },
    { 8490, "Attr_FROM_UserPara10_SetVal_rsrv", VT_INT, 1, 0, NULL },
    { 8491, "Attr_FROM_UserPara11_SetVal_rsrv", VT_INT, 1, 0, NULL },
    { 8492, "Attr_FROM_UserPara12_SetVal_rsrv", VT_INT, 1, 0, NULL },
    { 8493, "Attr_FROM_UserPara13_SetVal_rsrv", VT_INT, 1, 0, NULL },
    { 8494, "Attr_FROM_UserPara14_SetVal_rsrv", VT_INT, 1, 0, NULL },
    { 8495, "Attr_FROM_UserPara15_SetVal_rsrv", VT_INT, 1, 0, NULL },
    { 8496, "Attr_FROM_UserPara16_SetVal_rsrv", VT_INT, 1, 0, NULL },
    { 8497, "Attr_FROM_UserPara17_SetVal_rsrv", VT_INT, 1, 0, NULL },
    { 8498, "Attr_FROM_UserPara18_SetVal_rsrv", VT_INT, 1, 0, NULL },
    { 8499, "Attr_FROM_UserPara19_SetVal_rsrv", VT_INT, 1, 0, NULL },
    { 8500, "Attr_FROM_UserPara20_SetVal_rsrv", VT_INT, 1, 0, NULL },
    { 8501, "Attr_FROM_UserPara21_SetVal_rsrv", VT_INT, 1, 0, NULL },
    { 8502, "Attr_FROM_UserPara22_SetVal_rsrv", VT_INT, 1, 0, NULL },
    { 8503, "Attr_FROM_UserPara23_SetVal_rsrv", VT_INT, 1, 0, NULL },
    { 8504, "Attr_FROM_UserPara24_SetVal_rsrv", VT_INT, 1, 0, NULL },
    { 8505, "Attr_FROM_UserPara25_SetVal_rsrv", VT_INT, 1, 0, NULL },
    { 8506, "Attr_FROM_UserPara26_SetVal_rsrv", VT_INT, 1, 0, NULL },
    { 8507, "Attr_FROM_UserPara27_SetVal_rsrv", VT_INT, 1, 0, NULL },
    { 8508, "Attr_FROM_UserPara28_SetVal_rsrv", VT_INT, 1, 0, NULL },
    { 8509, "Attr_FROM_UserPara29_SetVal_rsrv", VT_INT, 1, 0, NULL },
    { 8510, "Attr_FROM_UserPara30_SetVal_rsrv", VT_INT, 1, 0, NULL },
    { 8511, "Attr_FROM_UserPara31_SetVal_rsrv", VT_INT, 1, 0, NULL },
    { 8520, "Attr_Flat_DongleVersion", VT_STRING, 0, 0, NULL },
};

static const EnumDesc g_enum_Binning[] =
{
    { 0, "BINNING_1" },
    { 1, "BINNING_2" },
    { 2, "BINNING_4" },
    { 3, "BINNING_8" },
    { 4, "BINNING_16" },
    { 6, "BINNING_EVEN" },
    { 7, "BINNING_SF_ASYM" },
    { 5, "BIN_3X3" },
};

static const EnumDesc g_enum_Zoom[] =
{
    { 0, "ZOOM_0" },
    { 1, "ZOOM_1X1" },
    { 8, "ZOOM_8" },
    { 9, "ZOOM_9" },
    { 11, "ZOOM_11" },
    { 12, "ZOOM_12" },
    { 13, "ZOOM_13" },
    { 14, "ZOOM_14" },
    { 15, "ZOOM_15" },
    { 16, "ZOOM_16" },
    { 2, "ZOOM_HIGRES_2X2" },
    { 3, "ZOOM_LOWDOSE_1X1" },
    { 4, "ZOOM_MAGNIFIER" },
    { 5, "ZOOM_MAGNIFIER_2X2" },
};

static const EnumDesc g_enum_PGA[] =
{
    { 0, "PGA_0" },
    { 1, "PGA_1" },
    { 2, "PGA_2" },
    { 3, "PGA_3" },
    { 4, "PGA_4" },
    { 5, "PGA_5" },
    { 6, "PGA_6" },
    { 7, "PGA_7" },
};

static const EnumDesc g_enum_COF_PGA[] =
{
    { 0, "COF_PGA_0" },
    { 1, "COF_PGA_1" },
    { 2, "COF_PGA_2" },
    { 3, "COF_PGA_3" },
    { 4, "COF_PGA_4" },
    { 5, "COF_PGA_5" },
    { 6, "COF_PGA_6" },
    { 7, "COF_PGA_7" },
};

static const EnumDesc g_enum_LogLevel[] =
{
    { 0, "Debug" },
    { 1, "Info" },
    { 2, "Warning" },
    { 3, "Error" },
};

static const EnumDesc g_enum_Switch[] =
{
    { 0, "Off" },
    { 1, "On" },
};

static const EnumDesc g_enum_FluroSync[] =
{
    { 0, "Off" },
    { 1, "On" },
};

static const EnumDesc g_enum_NetworkInterface[] =
{
    { 0, "LAN" },
    { 1, "WLAN" },
};

static const EnumDesc g_enum_Wifi_Security[] =
{
    { 0, "Open" },
    { 1, "WPA2-PSK" },
};

static const EnumDesc g_enum_Wifi_Frequency[] =
{
    { 0, "2.4G" },
    { 1, "5G" },
};

static const EnumDesc g_enum_Wifi_CountryCode[] =
{
    { 0, "none" },
    { 1, "ETSI" },
    { 2, "FCC" },
    { 3, "MKK" },
    { 4, "IC" },
    { 5, "China" },
    { 6, "Japan" },
    { 7, "Taiwan" },
    { 8, "US" },
    { 65535, "Other" },
    { 9, "HK" },
    { 10, "SA" },
    { 11, "TW" },
    { 12, "Israel" },
    { 13, "Italy" },
    { 14, "KR" },
    { 15, "Mexico" },
    { 16, "Slovakia" },
    { 17, "Portugal" },
    { 18, "Denmark" },
    { 19, "Slovenia" },
    { 20, "Finland" },
    { 21, "Greece" },
    { 22, "Switzerland" },
    { 23, "Tunisia" },
    { 24, "Poland" },
    { 25, "Ukraine" },
    { 26, "Austria" },
    { 27, "Luxembourg" },
    { 28, "Sweden" },
    { 29, "Romania" },
    { 30, "Belgium" },
    { 31, "Netherlands" },
    { 32, "Germany" },
    { 33, "France" },
    { 34, "Spain" },
    { 35, "UK" },
    { 36, "Ireland" },
    { 37, "Norway" },
    { 38, "Hungary" },
    { 39, "Czech" },
    { 40, "Bulgaria" },
    { 41, "Croatia" },
    { 42, "Lithuania" },
    { 43, "Latvia" },
    { 44, "Estonia" },
};

static const EnumDesc g_enum_Wifi_BandWidth[] =
{
    { 0, "20MHz" },
    { 1, "40MHz+" },
    { 2, "40MHz-" },
    { 3, "80MHz" },
};

static const EnumDesc g_enum_Wifi_Channel[] =
{
    { 1, "1" },
    { 2, "2" },
    { 3, "3" },
    { 4, "4" },
    { 5, "5" },
    { 6, "6" },
    { 7, "7" },
    { 8, "8" },
    { 9, "9" },
    { 10, "10" },
    { 11, "11" },
    { 12, "12" },
    { 13, "13" },
    { 36, "36" },
    { 40, "40" },
    { 44, "44" },
    { 48, "48" },
    { 149, "149" },
    { 153, "153" },
    { 157, "157" },
    { 161, "161" },
    { 165, "165" },
};

static const EnumDesc g_enum_Wifi_TransmitPower[] =
{
    { 0, "Low" },
    { 1, "Middle" },
    { 2, "High" },
};

static const EnumDesc g_enum_FW_DeviceType[] =
{
    { 0, "Enm_FW_NULL" },
    { 1, "DEVICE_Firmware_MainFPGA" },
    { 2, "DEVICE_Firmware_FPGARead1" },
    { 3, "DEVICE_Firmware_FPGARead2" },
    { 4, "DEVICE_Firmware_ControlBox" },
    { 5, "DEVICE_Firmware_MCU1" },
    { 6, "Enm_FW_DONGLE" },
    { 7, "Enm_FW_PACKET" },
    { 8, "Enm_FW_AECBOX" },
    { 9, "Device_Series_MA" },
    { 10, "Device_Series_SA" },
};

static const EnumDesc g_enum_AcqMode[] =
{
    { 0, "STATIC" },
    { 129, "FLEXIBLY_DYNAMIC" },
    { 130, "DYNAMIC8064" },
    { 131, "DYNAMIC_HG" },
    { 5, "AcqMode_Freesync" },
};

/* named as the post-process window shows them: it strips "ExpMode_" */
static const EnumDesc g_enum_ExpMode[] =
{
    { 0, "ExpMode_Manual" },
    { 1, "ExpMode_AEC" },
    { 2, "ExpMode_Aecdual" },
    { 3, "ExpMode_AED_AEC" },
    { 4, "ExpMode_Dual_AEC" },
    { 128, "ExpMode_SeqScan" },
};

static const EnumDesc g_enum_TriggerMode[] =
{
    { 0, "Outer" },
    { 1, "Inner" },
    { 2, "Prep" },
    { 3, "Software" },
    { 4, "Hardware" },
    { 5, "AED" },
    { 7, "Software_X_Sync" },
    { 8, "Hardware_X_Sync" },
    { 9, "Sync" },
    { 10, "Service" },
    { 11, "SoftTrigSync_Auto" },
    { 12, "Auto" },
    { 13, "InternalAEC" },
    { 14, "ClearAcq" },
};

static const EnumDesc g_enum_IntegrationMethod[] =
{
    { 0, "Enm_Int_Ret_Prep" },
    { 1, "Enm_Int_Prep_Start_Prep" },
    { 2, "IND_Up_Down" },
    { 3, "IND_Up_Only" },
};

static const EnumDesc g_enum_FullWell[] =
{
    { 0, "Low" },
    { 1, "High" },
};

static const EnumDesc g_enum_HWOffsetType[] =
{
    { 0, "None" },
    { 1, "PreOffset" },
    { 2, "PostOffset" },
};

static const EnumListDesc g_enumLists[] =
{
    { "Enm_Binning", g_enum_Binning, (int)(sizeof(g_enum_Binning) / sizeof(g_enum_Binning[0])) },
    { "Enm_Zoom", g_enum_Zoom, (int)(sizeof(g_enum_Zoom) / sizeof(g_enum_Zoom[0])) },
    { "Enm_PGA", g_enum_PGA, (int)(sizeof(g_enum_PGA) / sizeof(g_enum_PGA[0])) },
    { "Enm_COF_PGA", g_enum_COF_PGA, (int)(sizeof(g_enum_COF_PGA) / sizeof(g_enum_COF_PGA[0])) },
    { "Enm_LogLevel", g_enum_LogLevel, (int)(sizeof(g_enum_LogLevel) / sizeof(g_enum_LogLevel[0])) },
    { "Enm_Switch", g_enum_Switch, (int)(sizeof(g_enum_Switch) / sizeof(g_enum_Switch[0])) },
    { "Enm_FluroSync", g_enum_FluroSync, (int)(sizeof(g_enum_FluroSync) / sizeof(g_enum_FluroSync[0])) },
    { "Enm_NetworkInterface", g_enum_NetworkInterface, (int)(sizeof(g_enum_NetworkInterface) / sizeof(g_enum_NetworkInterface[0])) },
    { "Enm_Wifi_Security", g_enum_Wifi_Security, (int)(sizeof(g_enum_Wifi_Security) / sizeof(g_enum_Wifi_Security[0])) },
    { "Enm_Wifi_Frequency", g_enum_Wifi_Frequency, (int)(sizeof(g_enum_Wifi_Frequency) / sizeof(g_enum_Wifi_Frequency[0])) },
    { "Enm_Wifi_CountryCode", g_enum_Wifi_CountryCode, (int)(sizeof(g_enum_Wifi_CountryCode) / sizeof(g_enum_Wifi_CountryCode[0])) },
    { "Enm_Wifi_BandWidth", g_enum_Wifi_BandWidth, (int)(sizeof(g_enum_Wifi_BandWidth) / sizeof(g_enum_Wifi_BandWidth[0])) },
    { "Enm_Wifi_Channel", g_enum_Wifi_Channel, (int)(sizeof(g_enum_Wifi_Channel) / sizeof(g_enum_Wifi_Channel[0])) },
    { "Enm_Wifi_TransmitPower", g_enum_Wifi_TransmitPower, (int)(sizeof(g_enum_Wifi_TransmitPower) / sizeof(g_enum_Wifi_TransmitPower[0])) },
    { "Enm_FW_DeviceType", g_enum_FW_DeviceType, (int)(sizeof(g_enum_FW_DeviceType) / sizeof(g_enum_FW_DeviceType[0])) },
    { "Enm_AcqMode", g_enum_AcqMode, (int)(sizeof(g_enum_AcqMode) / sizeof(g_enum_AcqMode[0])) },
    { "Enm_ExpMode", g_enum_ExpMode, (int)(sizeof(g_enum_ExpMode) / sizeof(g_enum_ExpMode[0])) },
    { "Enm_TriggerMode", g_enum_TriggerMode, (int)(sizeof(g_enum_TriggerMode) / sizeof(g_enum_TriggerMode[0])) },
    { "Enm_IntegrationMethod", g_enum_IntegrationMethod, (int)(sizeof(g_enum_IntegrationMethod) / sizeof(g_enum_IntegrationMethod[0])) },
    { "Enm_FullWell", g_enum_FullWell, (int)(sizeof(g_enum_FullWell) / sizeof(g_enum_FullWell[0])) },
    { "Enm_HWOffsetType", g_enum_HWOffsetType, (int)(sizeof(g_enum_HWOffsetType) / sizeof(g_enum_HWOffsetType[0])) },
};

/* Products (the names Enm_ProdType prints for them, less "Enm_Prd_": their template folders); every
   one has a 3072 x 3072 panel of 139 um, gates and AFE channels of 256 pixels and gate edges of 128
   pixels (sizes in pixels). 24 has more than one energy, 831 is in the configuration page's group
   with log upload and recover, 234, 256 and 296 open the static mode page's AEC, frequency
   coefficient and (sub product 10, code letter 13 'I') TFT template buttons; 234 has factory map
   method 1 (Enm_FacMapMethod.ModeInMultiMode): its factory defect is downloaded with the gain. */
static const ProdDesc g_prods[] =
{
    { 3, "G32RID", 3072, 3072, 139, 256, 128, 256 },
    { 4, "G40RID", 3072, 3072, 139, 256, 128, 256 },
    { 7, "G43ID", 3072, 3072, 139, 256, 128, 256 },
    { 8, "Mars1417V", 3072, 3072, 139, 256, 128, 256 },
    { 9, "MarsHP", 3072, 3072, 139, 256, 128, 256 },
    { 12, "MarsPlus", 3072, 3072, 139, 256, 128, 256 },
    { 13, "MarsScan", 3072, 3072, 139, 256, 128, 256 },
    { 14, "SaturnK", 3072, 3072, 139, 256, 128, 256 },
    { 24, "X24I_3", 3072, 3072, 139, 256, 128, 256 },
    { 234, "ENM_PROD_COMLIGENT1012BC", 3072, 3072, 139, 256, 128, 256, 0, NULL, 1 },
    { 256, "ENM_PROD_MERCURY1717PLUS", 3072, 3072, 139, 256, 128, 256 },
    { 296, "ENM_PROD_VIDIUS2430", 3072, 3072, 139, 256, 128, 256, 10, "0000000000000I00" },
    { 831, "UIS1414P_B1_D", 3072, 3072, 139, 256, 128, 256 },
};

/* ---------- end of tables ---------- */

#define ATTR_COUNT ((int)(sizeof(g_attrs) / sizeof(g_attrs[0])))
#define PROD_COUNT ((int)(sizeof(g_prods) / sizeof(g_prods[0])))
#define ENUM_LIST_COUNT ((int)(sizeof(g_enumLists) / sizeof(g_enumLists[0])))

typedef struct
{
    int bUsed;
    int nID;
    char szWorkDir[MAX_PATH_LEN];
    FnCallback fpCallback;
    TelmeNiaVariant vals[ATTR_COUNT];
    int nFrameNo;
    int bBusy;
    int bAbort;
    int bPullImage;
    int bMonitorImage;
    int bHasThread;
    pthread_t thread;
    int nTaskCmd;
    /* The device's own state beyond the attribute table. */
    TelmeNiaVariant roms[ATTR_COUNT];   /* values kept in ROM: reset and recover restore them */
    int nTaskPars[8];                   /* integer parameters of the running task */
    char szTaskPar[MAX_PATH_LEN];       /* its string parameter (a path) */
    int bStop;                          /* stop the running sequence or upload */
    int bForbidExp;
    int bAutoSwap;
    int bShipMode;
    int nLicenseData;
    int nRtcOffset;                     /* detector clock minus PC clock, in seconds */
    int nCustomRomLen;
    unsigned char customRom[1024];
    int nVtBytes[4];                    /* VT map per energy index, as written */
    int nVtCount[4];
    unsigned char vtMaps[4][1600];
    int nLagCount;                      /* lag/ghost map: item count and bytes, as written */
    int nLagBytes;
    unsigned char lagMap[100 * 84];     /* LagCoeffSetWnd: up to 100 items of 84 bytes */
    int bStitching;
    int nStitchFrames;
    int nDeDelayTime;                   /* dual energy: the delay time the mode was selected with */
    int nHistCount;                     /* images kept on the detector, oldest first: slot i has
                                           index i + 1 (UploadImageRangeWnd takes 1..200), a slot per
                                           energy of an exposure */
    struct { int nImageID; int nEnergy; long tTime; int nDelay; int nAttr; int nWidth; int nHeight; } hist[64];
} Detector;

static pthread_mutex_t g_lock = PTHREAD_MUTEX_INITIALIZER;
static Detector g_dets[MAX_DETECTORS];
static int g_nNextID = 1;

/* ---------- small helpers ---------- */

static void MapPath(const char* src, char* dst, size_t size)
{
    size_t i;
    for (i = 0; src[i] != '\0' && i + 1 < size; i++)
    {
        dst[i] = src[i] == '\\' ? '/' : src[i];
    }
    dst[i] = '\0';
}

static void CopyStr(char* dst, const char* src, size_t size)
{
    strncpy(dst, src ? src : "", size - 1);
    dst[size - 1] = '\0';
}

static char* Trim(char* s)
{
    char* end;
    while (isspace((unsigned char)*s))
    {
        s++;
    }
    end = s + strlen(s);
    while (end > s && isspace((unsigned char)end[-1]))
    {
        *--end = '\0';
    }
    return s;
}

/* Reads key from [section] (any section when section is NULL); 1 when found. A UTF-8 BOM is
   skipped: the program's IniParser writes one under Mono (ApplicationMode.ini after Edit FPS). */
static int IniGet(const char* path, const char* section, const char* key, char* out, size_t size)
{
    char line[1024];
    char curSection[256] = "";
    FILE* fp = fopen(path, "r");
    if (fp == NULL)
    {
        return 0;
    }
    while (fgets(line, sizeof(line), fp) != NULL)
    {
        char* s = Trim(strncmp(line, "\xEF\xBB\xBF", 3) == 0 ? line + 3 : line);
        char* eq;
        if (*s == ';' || *s == '#' || *s == '\0')
        {
            continue;
        }
        if (*s == '[')
        {
            char* close = strchr(s, ']');
            if (close != NULL)
            {
                *close = '\0';
            }
            CopyStr(curSection, Trim(s + 1), sizeof(curSection));
            continue;
        }
        eq = strchr(s, '=');
        if (eq == NULL)
        {
            continue;
        }
        *eq = '\0';
        if ((section == NULL || strcasecmp(section, curSection) == 0) && strcasecmp(Trim(s), key) == 0)
        {
            CopyStr(out, Trim(eq + 1), size);
            fclose(fp);
            return 1;
        }
    }
    fclose(fp);
    return 0;
}

static const char* SettingsPath(void)
{
    const char* path = getenv("FPDSDK_SETTINGS");
    return (path != NULL && *path != '\0') ? path : SETTINGS_FILE;
}

/* Detectors listed in the settings file, at most nMax; returns how many. */
static int ReadProfiles(DetectorProfile* profiles, int nMax)
{
    int n = 0;
    int i;
    for (i = 1; n < nMax && i <= 64; i++)
    {
        char section[32];
        char value[256];
        snprintf(section, sizeof(section), "Detector%d", i);
        if (!IniGet(SettingsPath(), section, "SN", value, sizeof(value)))
        {
            continue;
        }
        memset(&profiles[n], 0, sizeof(DetectorProfile));
        CopyStr(profiles[n].strSN, value, sizeof(profiles[n].strSN));
        if (IniGet(SettingsPath(), section, "IP", value, sizeof(value)))
        {
            CopyStr(profiles[n].strIP, value, sizeof(profiles[n].strIP));
        }
        if (IniGet(SettingsPath(), section, "ProductNo", value, sizeof(value)))
        {
            profiles[n].nProdNo = atoi(value);
        }
        n++;
    }
    return n;
}

static int FindAttr(int nAttrID)
{
    int i;
    for (i = 0; i < ATTR_COUNT; i++)
    {
        if (g_attrs[i].nAttrID == nAttrID)
        {
            return i;
        }
    }
    return -1;
}

static const ProdDesc* FindProd(int nProdNo)
{
    int i;
    for (i = 0; i < PROD_COUNT; i++)
    {
        if (g_prods[i].nProdNo == nProdNo)
        {
            return &g_prods[i];
        }
    }
    return NULL;
}

/* Caller holds g_lock. */
static Detector* FindDetector(int nDetectorID)
{
    int i;
    for (i = 0; i < MAX_DETECTORS; i++)
    {
        if (g_dets[i].bUsed && g_dets[i].nID == nDetectorID)
        {
            return &g_dets[i];
        }
    }
    return NULL;
}

/* Caller holds g_lock. */
static int GetInt(Detector* det, int nAttrID)
{
    int idx = FindAttr(nAttrID);
    return idx >= 0 ? det->vals[idx].val.nVal : 0;
}

static int PairOf(int idx);

/* A change reaches the attribute's edit value too, as Write RAM/ROM copies that back. Caller
   holds g_lock. */
static void SetInt(Detector* det, int nAttrID, int nVal)
{
    int idx = FindAttr(nAttrID);
    int j;
    if (idx >= 0)
    {
        for (j = 0; j < ATTR_COUNT && det->vals[idx].val.nVal != nVal; j++)
        {
            if (j != idx && strncmp(g_attrs[j].pszName, g_attrs[idx].pszName, strlen(g_attrs[idx].pszName)) == 0 && PairOf(j) == idx)
            {
                det->vals[j].val.nVal = nVal;
                det->vals[j].val.fVal = (float)nVal;
            }
        }
        det->vals[idx].val.nVal = nVal;
        det->vals[idx].val.fVal = (float)nVal;
    }
    /* the image size follows the binning (2x2, 4x4, 8x8, 16x16, 3x3) wherever it is written */
    if (nAttrID == ATTR_UROM_BINNINGMODE)
    {
        nVal = nVal >= 1 && nVal <= 4 ? 1 << nVal : nVal == 5 ? 3 : 1;
        SetInt(det, ATTR_WIDTH, GetInt(det, ATTR_PROD_FULLWIDTH) / nVal);
        SetInt(det, ATTR_HEIGHT, GetInt(det, ATTR_PROD_FULLHEIGHT) / nVal);
    }
}

/* Caller holds g_lock. */
static void SetStr(Detector* det, int nAttrID, const char* pszVal)
{
    int idx = FindAttr(nAttrID);
    if (idx >= 0)
    {
        CopyStr(det->vals[idx].val.strVal, pszVal, FPD_MAX_STR_LEN);
    }
}

/* Sets an attribute from its text form, as read from config.ini. Caller holds g_lock. */
static void SetFromText(Detector* det, int idx, const char* text)
{
    TelmeNiaVariant* var = &det->vals[idx];
    switch (var->vt)
    {
    case VT_INT:
        var->val.nVal = atoi(text);
        break;
    case VT_FLOAT:
        var->val.fVal = (float)atof(text);
        break;
    default:
        CopyStr(var->val.strVal, text, FPD_MAX_STR_LEN);
        break;
    }
}

/* The product's attributes: its number, sub product and code (also as kept in ROM), its panel
   and, through the binning, the image size. Caller holds g_lock. */
static void SetProduct(Detector* det, int nProdNo)
{
    const ProdDesc* prod = FindProd(nProdNo);
    SetInt(det, ATTR_UROM_PRODUCTNO, nProdNo);
    SetInt(det, ATTR_FROM_PRODUCTNO, nProdNo);
    det->roms[FindAttr(ATTR_UROM_PRODUCTNO)] = det->vals[FindAttr(ATTR_UROM_PRODUCTNO)];
    det->roms[FindAttr(ATTR_FROM_PRODUCTNO)] = det->vals[FindAttr(ATTR_FROM_PRODUCTNO)];
    SetInt(det, ATTR_UROM_SUBPRODUCTNO, prod ? prod->nSubProductNo : 0);
    SetStr(det, ATTR_UROM_CONFIGCODE, prod ? prod->pszConfigCode : NULL);
    det->roms[FindAttr(ATTR_UROM_SUBPRODUCTNO)] = det->vals[FindAttr(ATTR_UROM_SUBPRODUCTNO)];
    det->roms[FindAttr(ATTR_UROM_CONFIGCODE)] = det->vals[FindAttr(ATTR_UROM_CONFIGCODE)];
    SetInt(det, ATTR_UROM_FACMAPMETHOD, prod ? prod->nFacMapMethod : 0);
    SetInt(det, ATTR_FROM_FACMAPMETHOD, prod ? prod->nFacMapMethod : 0);
    det->roms[FindAttr(ATTR_UROM_FACMAPMETHOD)] = det->vals[FindAttr(ATTR_UROM_FACMAPMETHOD)];
    det->roms[FindAttr(ATTR_FROM_FACMAPMETHOD)] = det->vals[FindAttr(ATTR_FROM_FACMAPMETHOD)];
    SetInt(det, ATTR_PROD_FULLWIDTH, prod ? prod->nFullWidth : 1024);
    SetInt(det, ATTR_PROD_FULLHEIGHT, prod ? prod->nFullHeight : 1024);
    SetInt(det, ATTR_PROD_PIXELSIZE, prod ? prod->nPhysicalPixelSize : 139);
    /* the physical sizes in um, as the acquire page divides them by the pixel size */
    SetInt(det, ATTR_PROD_GATESIZE, (prod ? prod->nGateSize : 256) * GetInt(det, ATTR_PROD_PIXELSIZE));
    SetInt(det, ATTR_PROD_AFECHSIZE, (prod ? prod->nAfeChSize : 256) * GetInt(det, ATTR_PROD_PIXELSIZE));
    SetInt(det, ATTR_PROD_GATETOPEDGE, (prod ? prod->nGateEdge : 128) * GetInt(det, ATTR_PROD_PIXELSIZE));
    SetInt(det, ATTR_PROD_GATEBOTTOMEDGE, (prod ? prod->nGateEdge : 128) * GetInt(det, ATTR_PROD_PIXELSIZE));
    SetInt(det, ATTR_UROM_BINNINGMODE, GetInt(det, ATTR_UROM_BINNINGMODE));
}

/* Its network, in user and factory ROM (the factory page's Write ROM takes no empty row): the
   source IP as the settings list its serial, the destination this machine, and MACs of 12 hex
   digits without separators (as FactoryPage and FacBinParser take them) made from the serial,
   locally administered, ending in 01 (source) and 02. Caller holds g_lock. */
static void SetNetwork(Detector* det)
{
    DetectorProfile profiles[64];
    const char* sn = det->vals[FindAttr(ATTR_UROM_SERIALNO)].val.strVal;
    const char* ip = "";
    unsigned long h = 2166136261UL;
    char src[16];
    char dest[16];
    int n = ReadProfiles(profiles, 64);
    int i;
    for (i = 0; i < n; i++)
    {
        if (strcmp(profiles[i].strSN, sn) == 0)
        {
            ip = profiles[i].strIP;
        }
    }
    for (; *sn != '\0'; sn++)
    {
        h = ((h ^ (unsigned char)*sn) * 16777619UL) & 0xFFFFFFFFUL;    /* FNV-1a */
    }
    snprintf(src, sizeof(src), "02%08lX01", h);
    snprintf(dest, sizeof(dest), "02%08lX02", h);
    for (i = 0; i <= 1000; i += 1000)
    {
        SetStr(det, ATTR_UROM_SRCIP + i, ip);
        SetStr(det, ATTR_UROM_SRCMAC + i, src);
        SetStr(det, ATTR_UROM_DESTIP + i, "127.0.0.1");
        SetStr(det, ATTR_UROM_DESTMAC + i, dest);
    }
}

/* ---------- tasks ---------- */

/* Appends a line, after the time, to a log of the work dir (the program opens them with F9 and F12). */
static void AppendLine(const char* pszWorkDir, const char* pszName, const char* pszFormat, ...)
{
    char path[MAX_PATH_LEN + 32];
    char stamp[32];
    time_t now = time(NULL);
    struct tm tmNow;
    va_list args;
    FILE* fp;
    snprintf(path, sizeof(path), "%s/%s", pszWorkDir, pszName);
    if ((fp = fopen(path, "a")) != NULL)
    {
        strftime(stamp, sizeof(stamp), "%Y-%m-%d %H:%M:%S", localtime_r(&now, &tmNow));
        fprintf(fp, "%s ", stamp);
        va_start(args, pszFormat);
        vfprintf(fp, pszFormat, args);
        va_end(args);
        fputc('\n', fp);
        fclose(fp);
    }
}

static void Notify(FnCallback cb, int nID, int nEventID, int nLevel, const char* pszMsg, int p1, int p2, int nLen, void* pParam)
{
    int i;
    if (cb != NULL)
    {
        /* the detector's log; read without g_lock (callers may hold it): a work dir stays while its ID lives */
        for (i = 0; i < MAX_DETECTORS && g_dets[i].nID != nID; i++)
        {
        }
        if (i < MAX_DETECTORS)
        {
            AppendLine(g_dets[i].szWorkDir, "Detector.Log", "Event %d (%s) %d %d", nEventID, pszMsg, p1, p2);
        }
        cb(nID, nEventID, nLevel, pszMsg, p1, p2, nLen, pParam);
    }
}

static void EndTask(Detector* det, int nResult)
{
    int nID;
    int nCmd;
    FnCallback cb;
    pthread_mutex_lock(&g_lock);
    nID = det->nID;
    nCmd = det->nTaskCmd;
    cb = det->fpCallback;
    det->bBusy = 0;
    SetInt(det, ATTR_CURRENTTASK, 0);
    pthread_mutex_unlock(&g_lock);
    if (nResult == FPD_OK)
    {
        Notify(cb, nID, EVT_TASK_SUCCEED, EVT_LEVEL_INFO, "Task succeed", nCmd, 0, 0, NULL);
    }
    else if (nResult == TASK_CANCELED)
    {
        Notify(cb, nID, EVT_TASK_CANCELED, EVT_LEVEL_INFO, "Task canceled", nCmd, 0, 0, NULL);
    }
    else
    {
        Notify(cb, nID, EVT_TASK_FAILED, EVT_LEVEL_ERROR, "Task failed", nCmd, nResult, 0, NULL);
    }
}

static void ConnectSubset(Detector* det);    /* fpdsdk_calib.c */

static void DoConnect(Detector* det)
{
    DetectorProfile profiles[64];
    char sn[FPD_MAX_STR_LEN];
    char msg[FPD_MAX_STR_LEN + 64];
    int nProdNo;
    int nID;
    int nResult = FPD_ERR_DEVICE_NOT_FOUND;
    int n;
    int i;
    FnCallback cb;

    pthread_mutex_lock(&g_lock);
    nID = det->nID;
    cb = det->fpCallback;
    CopyStr(sn, det->vals[FindAttr(ATTR_UROM_SERIALNO)].val.strVal, sizeof(sn));
    /* the configured product, which the SDK config page may have set since Create */
    nProdNo = GetInt(det, ATTR_CFG_PRODUCTNO);
    pthread_mutex_unlock(&g_lock);

    snprintf(msg, sizeof(msg), "Connecting to detector %s", sn);
    Notify(cb, nID, EVT_SDK_INIT, EVT_LEVEL_INFO, msg, 0, 0, 0, NULL);

    n = ReadProfiles(profiles, 64);
    for (i = 0; i < n; i++)
    {
        if (strcmp(profiles[i].strSN, sn) == 0)
        {
            nResult = profiles[i].nProdNo == nProdNo ? FPD_OK : FPD_ERR_PRODUCT_MISMATCH;
            break;
        }
    }

    pthread_mutex_lock(&g_lock);
    if (nResult == FPD_OK)
    {
        SetProduct(det, nProdNo);
        ConnectSubset(det);
    }
    SetInt(det, ATTR_CONNSTATE, nResult == FPD_OK ? CONNSTATE_SWITCHED : CONNSTATE_FAILED);
    SetInt(det, ATTR_STATE, nResult == FPD_OK ? STATE_READY : STATE_OFFLINE);
    pthread_mutex_unlock(&g_lock);

    if (nResult == FPD_OK)
    {
        Notify(cb, nID, EVT_CONNECTION, EVT_LEVEL_INFO, "Connected", CONN_NORMAL, 0, 0, NULL);
    }
    else
    {
        Notify(cb, nID, EVT_ATTRIB_CHANGED, EVT_LEVEL_ERROR, "Connect failed", ATTRCHANGE_CURSTATE, nResult, 0, NULL);
    }
    EndTask(det, nResult);
}

static void DoDisconnect(Detector* det)
{
    int nID;
    FnCallback cb;
    pthread_mutex_lock(&g_lock);
    nID = det->nID;
    cb = det->fpCallback;
    SetInt(det, ATTR_CONNSTATE, CONNSTATE_BROKEN);
    SetInt(det, ATTR_STATE, STATE_OFFLINE);
    pthread_mutex_unlock(&g_lock);
    Notify(cb, nID, EVT_CONNECTION, EVT_LEVEL_INFO, "Disconnected", CONN_OFFLINE, 0, 0, NULL);
    EndTask(det, FPD_OK);
}

/* ---------- the device's answers to the jobs' commands ---------- */

#define TASK_QUIET (-2)     /* a task whose window waits for no task event */

/* Caller holds g_lock. */
static void SetFloat(Detector* det, int nAttrID, float fVal)
{
    int idx = FindAttr(nAttrID);
    if (idx >= 0)
    {
        det->vals[idx].val.fVal = fVal;
        det->vals[idx].val.nVal = (int)fVal;
    }
}

/* Caller holds g_lock. */
static float GetFloat(Detector* det, int nAttrID)
{
    int idx = FindAttr(nAttrID);
    return idx >= 0 ? det->vals[idx].val.fVal : 0.0f;
}

/* The attribute an edit attribute belongs to: its name without "_SetVal" (or "_W_SetVal"), or
   without a trailing "_W", or with "_R_GetVal" for "_W_SetVal" (3502 -> 3002, 8039 -> 8038,
   8006 -> 8005, 2505 -> 2018, 8145 -> 8144); -1 if none. */
static int PairOf(int idx)
{
    static const char* cuts[] = { "_SetVal", "_W_SetVal", "_W", "_W_SetVal" };
    static const char* adds[] = { "", "", "", "_R_GetVal" };
    const char* name = g_attrs[idx].pszName;
    size_t len = strlen(name);
    size_t i;
    int j;
    for (i = 0; i < sizeof(cuts) / sizeof(cuts[0]); i++)
    {
        char buf[128];
        const char* at = i != 2 ? strstr(name, cuts[i]) : (len > 2 && strcmp(name + len - 2, "_W") == 0 ? name + len - 2 : NULL);
        if (at == NULL)
        {
            continue;
        }
        snprintf(buf, sizeof(buf), "%.*s%s%s", (int)(at - name), name, adds[i], at + strlen(cuts[i]));
        for (j = 0; j < ATTR_COUNT; j++)
        {
            if (strcmp(g_attrs[j].pszName, buf) == 0)
            {
                return j;
            }
        }
    }
    return -1;
}

/* Copies the edit values of the attributes named pszPrefix... into the attributes they belong
   to (bToRead), or back into the edit values. Caller holds g_lock. */
static void CopyPairs(Detector* det, const char* pszPrefix, int bToRead)
{
    int i;
    for (i = 0; i < ATTR_COUNT; i++)
    {
        int j;
        if (strncmp(g_attrs[i].pszName, pszPrefix, strlen(pszPrefix)) != 0 || (j = PairOf(i)) < 0)
        {
            continue;
        }
        if (bToRead)
        {
            det->vals[j].val = det->vals[i].val;
        }
        else
        {
            det->vals[i].val = det->vals[j].val;
        }
    }
}

/* Writes the attributes named pszPrefix... to ROM (bWrite), or reloads them from it. Caller
   holds g_lock. */
static void RomCopy(Detector* det, const char* pszPrefix, int bWrite)
{
    int i;
    for (i = 0; i < ATTR_COUNT; i++)
    {
        if (strncmp(g_attrs[i].pszName, pszPrefix, strlen(pszPrefix)) == 0)
        {
            if (bWrite)
            {
                det->roms[i] = det->vals[i];
            }
            else
            {
                det->vals[i] = det->roms[i];
            }
        }
    }
}

static int ParInt(const TelmeNiaCmdParam* pars, int nParCount, int i)
{
    return (pars != NULL && i < nParCount) ? pars[i].var.val.nVal : 0;
}

/* Copies what a parameter block holds (at most nMax bytes) to dst; the count copied. */
static int ParBlock(const TelmeNiaCmdParam* pars, int nParCount, int i, void* dst, int nMax)
{
    int n;
    if (pars == NULL || i >= nParCount || pars[i].blc.pData == NULL)
    {
        return 0;
    }
    n = pars[i].blc.uBytes < (unsigned int)nMax ? (int)pars[i].blc.uBytes : nMax;
    memcpy(dst, pars[i].blc.pData, (size_t)n);
    return n;
}

/* Fills a parameter block with n bytes of src and zeros after them. */
static void FillBlock(const TelmeNiaCmdParam* pars, int nParCount, int i, const void* src, int n)
{
    if (pars == NULL || i >= nParCount || pars[i].blc.pData == NULL)
    {
        return;
    }
    if ((unsigned int)n > pars[i].blc.uBytes)
    {
        n = (int)pars[i].blc.uBytes;
    }
    memcpy(pars[i].blc.pData, src, (size_t)n);
    memset((char*)pars[i].blc.pData + n, 0, pars[i].blc.uBytes - (unsigned int)n);
}

static int IsSequenceTask(Detector* det)
{
    return det->bBusy && (det->nTaskCmd == CMD_SEQUENCE_ACQ || det->nTaskCmd == CMD_FREE_SEQUENCE_ACQ
        || det->nTaskCmd == CMD_CALIBRATION_IMAGE_ACQ || det->nTaskCmd == CMD_MANUAL_FLURO_IMAGE
        || det->nTaskCmd == CMD_ACQUIRE);
}

/* Reports a frame with the tags the pages read (frame number, energy index, centre-region
   average). The image is valid only during the callback. */
static void NotifyImage(FnCallback cb, int nID, int nEventID, const char* pszMsg, unsigned short* pixels,
                        int nWidth, int nHeight, int nFrameNo, int nEnergy, int nCenterAverage)
{
    TelmeNiaImage image;
    TelmeNiaVariantMapItem tags[3];
    memset(tags, 0, sizeof(tags));
    tags[0].nMapKey = TAG_CURRENT_FRAME_NO;
    tags[0].varMapVal.vt = VT_INT;
    tags[0].varMapVal.val.nVal = nFrameNo;
    tags[1].nMapKey = TAG_ENERGY_INDEX;
    tags[1].varMapVal.vt = VT_INT;
    tags[1].varMapVal.val.nVal = nEnergy;
    tags[2].nMapKey = TAG_CENTER_AVERAGE;
    tags[2].varMapVal.vt = VT_INT;
    tags[2].varMapVal.val.nVal = nCenterAverage;

    memset(&image, 0, sizeof(image));
    image.nWidth = nWidth;
    image.nHeight = nHeight;
    image.nBytesPerPixel = 2;
    image.pData = pixels;
    image.nParamCount = 3;
    image.pParams = tags;
    Notify(cb, nID, nEventID, EVT_LEVEL_INFO, pszMsg, nFrameNo, 0, (int)sizeof(image), &image);
}

/*
 * The frame maker: computes one frame of Width x Height (a diagonal gradient, steeper for a
 * higher energy, shifted by the frame number) and sends it as an image event, tagged with the
 * frame number, the energy index (counted from 1) and the centre-region average; bKeep keeps it
 * in the detector's image history, else a kept image of that number and energy is sent at its size.
 * Called without g_lock; returns 0 or an error code.
 */
static int SendFrame(Detector* det, int nFrameNo, int nEnergy, int bKeep)
{
    unsigned short* pixels;
    double sum = 0.0;
    long n = 0;
    int nWidth;
    int nHeight;
    int nID;
    int x;
    int y;
    FnCallback cb;

    pthread_mutex_lock(&g_lock);
    nID = det->nID;
    cb = det->fpCallback;
    nWidth = GetInt(det, ATTR_WIDTH);
    nHeight = GetInt(det, ATTR_HEIGHT);
    if (bKeep)
    {
        int i = det->nHistCount < 64 ? det->nHistCount++ : -1;
        if (i < 0)
        {
            /* full: the oldest image makes room */
            memmove(&det->hist[0], &det->hist[1], sizeof(det->hist[0]) * 63);
            i = 63;
        }
        det->hist[i].nImageID = nFrameNo;
        det->hist[i].nEnergy = nEnergy;
        det->hist[i].tTime = (long)time(NULL);
        det->hist[i].nDelay = GetInt(det, ATTR_UROM_SEQ_INTERVAL);
        det->hist[i].nAttr = GetInt(det, ATTR_CURRENT_CORRECT_OPTION);
        det->hist[i].nWidth = nWidth;
        det->hist[i].nHeight = nHeight;
    }
    for (x = 0; !bKeep && x < det->nHistCount; x++)
    {
        if (det->hist[x].nImageID == nFrameNo && det->hist[x].nEnergy == nEnergy)
        {
            nWidth = det->hist[x].nWidth;
            nHeight = det->hist[x].nHeight;
        }
    }
    pthread_mutex_unlock(&g_lock);

    if (nWidth <= 0 || nHeight <= 0)
    {
        return FPD_ERR_INVALID_PARAMETER;
    }
    pixels = (unsigned short*)malloc((size_t)nWidth * nHeight * sizeof(unsigned short));
    if (pixels == NULL)
    {
        return FPD_ERR_INTERNAL;
    }
    for (y = 0; y < nHeight; y++)
    {
        for (x = 0; x < nWidth; x++)
        {
            unsigned short v = (unsigned short)(((long)(x + y) * (60000L * nEnergy / (nEnergy + 1)) / (nWidth + nHeight)
                                                 + nFrameNo * 16) % 65536);
            pixels[(size_t)y * nWidth + x] = v;
            /* the centre region: the middle eighth of each side */
            if (x >= nWidth * 7 / 16 && x < nWidth * 9 / 16 && y >= nHeight * 7 / 16 && y < nHeight * 9 / 16)
            {
                sum += v;
                n++;
            }
        }
    }
    NotifyImage(cb, nID, EVT_IMAGE, "Image received", pixels, nWidth, nHeight, nFrameNo, nEnergy,
                n > 0 ? (int)(sum / n + 0.5) : 0);
    free(pixels);
    return FPD_OK;
}

/* Whether energy index i + 1 is one of the image energy type's (bit n: energy index n + 1; a type
   of 0 gives energy 1 alone). */
static int HasEnergy(int nEnergies, int i)
{
    return (nEnergies >> i & 1) || (i == 0 && nEnergies == 0);
}

/* One frame per energy of the image energy type, at least one; bKeep as in SendFrame. Called
   without g_lock; returns 0 or an error code. */
static int SendEnergies(Detector* det, int nFrameNo, int nEnergies, int bKeep)
{
    int nResult = FPD_OK;
    int i;
    for (i = 0; nResult == FPD_OK && i < 8; i++)
    {
        if (HasEnergy(nEnergies, i))
        {
            nResult = SendFrame(det, nFrameNo, i + 1, bKeep);
        }
    }
    return nResult;
}

/* Opens the exposure window (its length in ms is Attr_UROM_ExpWindowTime) and waits it out, the
   exposures coming at its end; a stop (the window's cancel) or an abort ends it early. Or
   (bOpen 0) closes it after the exposures. Called without g_lock. */
static void ExpWindow(Detector* det, int bOpen)
{
    int nWindow;
    int nWaited;
    int nID;
    FnCallback cb;
    pthread_mutex_lock(&g_lock);
    nID = det->nID;
    cb = det->fpCallback;
    nWindow = GetInt(det, ATTR_UROM_EXPWINDOW);
    pthread_mutex_unlock(&g_lock);
    if (!bOpen)
    {
        Notify(cb, nID, EVT_EXP_WINDOW_CLOSED, EVT_LEVEL_INFO, "Exposure window closed", 0, 0, 0, NULL);
        return;
    }
    Notify(cb, nID, EVT_EXP_WINDOW, EVT_LEVEL_INFO, "Exposure window", nWindow, 0, 0, NULL);
    for (nWaited = 0; nWaited < nWindow && !det->bStop && !det->bAbort; nWaited += 10)
    {
        usleep(10 * 1000);
    }
}

/*
 * A sequence: one exposure per sequence interval (100 ms when it is 0), a frame per energy as in
 * DoAcquire, until Stop (1005), Abort or nMaxFrames exposures (0: no limit). It ends as a stop
 * ends it: the task event of 1005 (a failed 1004 or 1007 keeps its own number, which the acquire
 * page waits for).
 */
static void DoSequence(Detector* det, int nMaxFrames)
{
    int nFrames = 0;
    int nResult = FPD_OK;
    int nWaited;
    int bWindow;
    int nEnergies;
    pthread_mutex_lock(&g_lock);
    bWindow = !det->bAbort && !det->bForbidExp;
    nEnergies = GetInt(det, ATTR_UROM_IMAGE_ENERGY_TYPE);
    pthread_mutex_unlock(&g_lock);
    if (bWindow)
    {
        ExpWindow(det, 1);
    }
    for (;;)
    {
        int nFrameNo = 0;
        int nInterval;
        pthread_mutex_lock(&g_lock);
        nResult = det->bAbort ? TASK_CANCELED : det->bForbidExp ? FPD_ERR_EXECUTE : FPD_OK;
        nInterval = GetInt(det, ATTR_UROM_SEQ_INTERVAL) > 0 ? GetInt(det, ATTR_UROM_SEQ_INTERVAL) : 100;
        if (nResult == FPD_OK && !det->bStop)
        {
            nFrameNo = ++det->nFrameNo;
        }
        pthread_mutex_unlock(&g_lock);
        if (nFrameNo == 0)
        {
            break;
        }
        nResult = SendEnergies(det, nFrameNo, nEnergies, 1);
        if (nResult != FPD_OK || (nMaxFrames > 0 && ++nFrames >= nMaxFrames))
        {
            break;
        }
        for (nWaited = 0; nWaited < nInterval && !det->bStop && !det->bAbort; nWaited += 10)
        {
            usleep(10 * 1000);
        }
    }
    if (bWindow)
    {
        ExpWindow(det, 0);
    }
    pthread_mutex_lock(&g_lock);
    if (nResult == FPD_OK || nResult == TASK_CANCELED || (det->nTaskCmd != CMD_ACQUIRE && det->nTaskCmd != CMD_SEQUENCE_ACQ))
    {
        det->nTaskCmd = CMD_STOP_ACQ;
    }
    pthread_mutex_unlock(&g_lock);
    EndTask(det, nResult);
}

/* The panel warms with the frames it has taken. Caller holds g_lock. */
static float PanelTemperature(Detector* det)
{
    return 25.0f + (det->nFrameNo % 1000) * 0.01f;
}

/* The firmware part nDeviceType of the package (the layout FrmFileParser reads: parts after a
   382-byte header and their count) now runs on the detector, in RAM and ROM, with the package's
   version of it (240, all in one: its first part). 0 or an error code. Called without g_lock. */
static int UpgradeFirmware(Detector* det, const char* pszPath, int nDeviceType)
{
    unsigned char part[74];
    int nAttr = nDeviceType == 1 || nDeviceType == 240 ? ATTR_UROM_MAINVERSION : nDeviceType == 2 ? ATTR_UROM_READVERSION
        : nDeviceType == 5 ? ATTR_UROM_MCUVERSION : nDeviceType == 20 ? ATTR_UROM_DONGLEVERSION : 0;
    int nCount = 0;
    int nResult = FPD_ERR_INVALID_PARAMETER;
    int i;
    FILE* fp = fopen(pszPath, "rb");
    if (fp == NULL)
    {
        return FPD_ERR_FILE_NOT_FOUND;
    }
    if (fseek(fp, 382, SEEK_SET) == 0 && fread(&nCount, sizeof(nCount), 1, fp) == 1)
    {
        while (nResult != FPD_OK && nCount-- > 0 && fread(part, 1, sizeof(part), fp) == sizeof(part))
        {
            if (part[1] == nDeviceType || nDeviceType == 240)
            {
                pthread_mutex_lock(&g_lock);
                if ((i = FindAttr(nAttr)) >= 0)
                {
                    snprintf(det->vals[i].val.strVal, FPD_MAX_STR_LEN, "%d.%d.%d.%d", part[2], part[3], part[4], part[5]);
                    det->roms[i] = det->vals[i];
                }
                pthread_mutex_unlock(&g_lock);
                nResult = FPD_OK;
            }
        }
    }
    fclose(fp);
    return nResult;
}

/* Writes a text file into the work directory; 0 or an error code. Called without g_lock. */
static int WriteWorkFile(Detector* det, const char* pszName, const char* pszText)
{
    char path[MAX_PATH_LEN + 64];
    FILE* fp;
    int bOk;
    snprintf(path, sizeof(path), "%s/%s", det->szWorkDir, pszName);
    fp = fopen(path, "w");
    if (fp == NULL)
    {
        return FPD_ERR_FILE_NOT_FOUND;
    }
    bOk = fputs(pszText, fp) >= 0;
    bOk = (fclose(fp) == 0) && bOk;
    return bOk ? FPD_OK : FPD_ERR_EXECUTE;
}

/* A task whose window waits for no task event: the detector is free before its answer goes out,
   so the window's next command is taken at once. */
static void FreeTask(Detector* det)
{
    pthread_mutex_lock(&g_lock);
    det->bBusy = 0;
    SetInt(det, ATTR_CURRENTTASK, 0);
    pthread_mutex_unlock(&g_lock);
}

/*
 * The commands of the acquire page's state buttons, the configuration page, the Wi-Fi page, the
 * image history and the popup windows: each changes the detector's state and sends the events
 * its window waits for. Returns the task result, or TASK_QUIET when no task event is awaited.
 */
static int DoCommand(Detector* det, int nCmd)
{
    static const struct { const char* pszName; int nMilliVolt; } crcItems[] =
    {
        { "VDD_1_85V", 1850 }, { "VDD_3_3V", 3300 }, { "VREF_1_25V", 1250 }, { "VCC_3_3V", 3300 },
        { "VEE_N15V", -15000 }, { "VGG_10V", 10000 }, { "VBIAS_N4_8V", -4800 }, { "PLEORA_2P5V", 2500 },
    };
    char text[64 * 256];
    char path[MAX_PATH_LEN + 32];
    unsigned char rom[1024];
    size_t len = 0;
    int p[8];
    int nVal1 = 0;
    int nVal2 = 0;
    int nResult = FPD_OK;
    int nID;
    int i;
    FnCallback cb;

    pthread_mutex_lock(&g_lock);
    nID = det->nID;
    cb = det->fpCallback;
    memcpy(p, det->nTaskPars, sizeof(p));
    MapPath(det->szTaskPar, path, sizeof(path));
    text[0] = '\0';
    switch (nCmd)
    {
    case CMD_SET_CORRECT_OPTION:
        SetInt(det, ATTR_CURRENT_CORRECT_OPTION, p[0]);
        break;
    case CMD_RAM_WRITE:
    case CMD_ROM_WRITE:
        CopyPairs(det, "Attr_UROM_", 1);
        /* the interval in us (a subset switch keeps it where its mode names no frequency) is the one written */
        if (GetInt(det, ATTR_UROM_SEQ_INTERVAL_HP) / 1000 != GetInt(det, ATTR_UROM_SEQ_INTERVAL))
        {
            SetInt(det, ATTR_UROM_SEQ_INTERVAL_HP, GetInt(det, ATTR_UROM_SEQ_INTERVAL) * 1000);
        }
        if (nCmd == CMD_ROM_WRITE)
        {
            RomCopy(det, "Attr_UROM_", 1);
        }
        break;
    case CMD_ROM_READ:
    case CMD_RAM_READ:
        if (nCmd == CMD_ROM_READ)
        {
            RomCopy(det, "Attr_UROM_", 0);
        }
        CopyPairs(det, "Attr_UROM_", 0);
        break;
    case CMD_RESET:
    case CMD_RECOVER_PARAM:
        RomCopy(det, "Attr_UROM_", 0);
        RomCopy(det, "Attr_RdResult_Risk", 0);
        break;
    case CMD_UPLOAD_LOG:
        snprintf(text, sizeof(text), "SN=%s\nProductNo=%d\nState=%d\nFrames=%d\nCorrectOption=0x%x\n",
                 det->vals[FindAttr(ATTR_UROM_SERIALNO)].val.strVal, GetInt(det, ATTR_UROM_PRODUCTNO),
                 GetInt(det, ATTR_STATE), det->nFrameNo, GetInt(det, ATTR_CURRENT_CORRECT_OPTION));
        break;
    case CMD_WR_SHOCK_THRESHOLD:
        /* Hi, M2H, Mi, L2M, Lw, S2L */
        SetFloat(det, ATTR_RD_RISK_A, (float)p[0]);
        SetFloat(det, ATTR_RD_RISK_A + 3, (float)p[1]);
        SetFloat(det, ATTR_RD_RISK_A + 1, (float)p[2]);
        SetFloat(det, ATTR_RD_RISK_A + 4, (float)p[3]);
        SetFloat(det, ATTR_RD_RISK_A + 2, (float)p[4]);
        SetFloat(det, ATTR_RD_RISK_A + 5, (float)p[5]);
        /* the shock sensor keeps them: a reset or recover restores what was written */
        RomCopy(det, "Attr_RdResult_Risk", 1);
        break;
    case CMD_READ_SHOCK_LOG:
        snprintf(text, sizeof(text), "HiRisk=%.0f\nMiRisk=%.0f\nLwRisk=%.0f\nShocks=0\n", GetFloat(det, ATTR_RD_RISK_A),
                 GetFloat(det, ATTR_RD_RISK_A + 1), GetFloat(det, ATTR_RD_RISK_A + 2));
        break;
    case CMD_SET_TIME_SHOCK:
        det->nRtcOffset = 0;
        break;
    case CMD_GET_TIME_SHOCK:
        nVal1 = det->nRtcOffset;
        break;
    case CMD_QUERY_LAST_IMAGE_ID:
        nVal1 = det->nFrameNo;
        break;
    case CMD_READ_LICENSE_DATA:
        nVal1 = det->nLicenseData;
        break;
    case CMD_STITCHING_ACQ_ONCE:
        nVal1 = ++det->nFrameNo;
        det->nStitchFrames++;
        break;
    case CMD_STITCHING_RETRIEVE:
        nVal1 = det->nFrameNo;
        nVal2 = det->nStitchFrames;
        break;
    case CMD_ENTER_SHIP_MODE:
    case CMD_QUIT_SHIP_MODE:
        det->bShipMode = nCmd == CMD_ENTER_SHIP_MODE;
        break;
    case CMD_INIT_DETECTOR:
    case CMD_UNINIT_DETECTOR:
        SetInt(det, ATTR_FSMSTATE, nCmd == CMD_INIT_DETECTOR);
        break;
    case CMD_ALLOW_OUT_EXP:
    case CMD_FORBID_OUT_EXP:
        det->bForbidExp = nCmd == CMD_FORBID_OUT_EXP;
        break;
    case CMD_SLEEP:
    case CMD_WAKEUP:
        SetInt(det, ATTR_STATE, nCmd == CMD_SLEEP ? STATE_SLEEP : STATE_READY);
        break;
    case CMD_POWER_OFF:
        SetInt(det, ATTR_STATE, STATE_OFFLINE);
        SetInt(det, ATTR_CONNSTATE, CONNSTATE_BROKEN);
        break;
    case CMD_REVERSE_TRANSFER:
        SetInt(det, ATTR_CFG_RETRANSFER, p[0]);
        break;
    case CMD_READ_TEMPERATURE:
    case CMD_READ_HUMIDITY:
        SetFloat(det, ATTR_RD_T1, PanelTemperature(det));
        SetFloat(det, ATTR_RD_T2, GetFloat(det, ATTR_RD_T1) + 1.5f);
        SetFloat(det, ATTR_RD_HUMIDITY, 60.0f - GetFloat(det, ATTR_RD_T1));
        break;
    case CMD_READ_BATTERY:
        SetInt(det, ATTR_BATTERY_EXIST, 1);
        SetInt(det, ATTR_BATTERY_REMAINING, det->nFrameNo / 10 < 95 ? 100 - det->nFrameNo / 10 : 5);
        SetInt(det, ATTR_BATTERY_CHARGING, 0);
        SetInt(det, ATTR_BATTERY_EXTPOWER, 0);
        break;
    case CMD_WIFI_READ_STATUS:
        /* linked to the selected client network; in AP mode to none */
        i = GetInt(det, ATTR_WIFI_CLIENT_CURSEL);
        if (GetInt(det, ATTR_WIFI_AP_APMODEEN) == 0 && i >= 0 && i < GetInt(det, ATTR_WIFI_CLIENT_LISTNUM) && i < 10)
        {
            SetStr(det, ATTR_WIFISTATU_LINKEDAP, det->vals[FindAttr(ATTR_WIFI_CLIENT_SSID_B + 2 * i)].val.strVal);
            SetInt(det, ATTR_WIFISTATU_SIGNAL, -40 - 5 * i);
            SetInt(det, ATTR_WIFISTATU_QUALITY, 100 - 10 * i);
        }
        else
        {
            SetStr(det, ATTR_WIFISTATU_LINKEDAP, "");
            SetInt(det, ATTR_WIFISTATU_SIGNAL, 0);
            SetInt(det, ATTR_WIFISTATU_QUALITY, 0);
        }
        SetInt(det, ATTR_WIFISTATU_BAND, GetInt(det, ATTR_WIFI_AP_FREQUENCY));
        SetInt(det, ATTR_WIFISTATU_TXPOWER, GetInt(det, ATTR_WIFI_AP_TXPOWER));
        break;
    case CMD_WIFI_SCAN:
        /* the networks in reach: the clients the detector knows */
        len = (size_t)snprintf(text, sizeof(text), "<WifiScanList>");
        for (i = 0; i < GetInt(det, ATTR_WIFI_CLIENT_LISTNUM) && i < 10; i++)
        {
            const char* ssid = det->vals[FindAttr(ATTR_WIFI_CLIENT_SSID_B + 2 * i)].val.strVal;
            char name[FPD_MAX_STR_LEN * 5];
            size_t n = 0;
            /* the name as XML text (one with & or < would leave the page's list empty) */
            for (name[0] = '\0'; *ssid != '\0'; ssid++)
            {
                const char* esc = *ssid == '&' ? "&amp;" : *ssid == '<' ? "&lt;" : *ssid == '>' ? "&gt;" : NULL;
                n += (size_t)(esc != NULL ? snprintf(name + n, sizeof(name) - n, "%s", esc) : snprintf(name + n, sizeof(name) - n, "%c", *ssid));
            }
            if (*name != '\0' && len < sizeof(text))
            {
                len += (size_t)snprintf(text + len, sizeof(text) - len, "<item><ssid>%s</ssid><signalLevel>%d</signalLevel></item>", name, -40 - 5 * i);
            }
        }
        if (len < sizeof(text))
        {
            snprintf(text + len, sizeof(text) - len, "</WifiScanList>");
        }
        break;
    case CMD_WIFI_WRITE:
        CopyPairs(det, "Attr_Wifi_", 1);
        break;
    case CMD_WIFI_READ:
        /* the edit values start again at what is read (a client selected and not written goes) */
        CopyPairs(det, "Attr_Wifi_", 0);
        break;
    case CMD_QUERY_IMAGE_LIST:
        len = (size_t)snprintf(text, sizeof(text), "<HistoricalImageList>");
        for (i = 0; i < det->nHistCount && len < sizeof(text); i++)
        {
            char szTime[32];
            time_t t = (time_t)det->hist[i].tTime;
            strftime(szTime, sizeof(szTime), "%Y-%m-%d %H:%M:%S", localtime(&t));
            len += (size_t)snprintf(text + len, sizeof(text) - len,
                "<item><index>%d</index><ImageID>%d</ImageID><fileName>Image_%d_E%d.raw</fileName><fileTime>%s</fileTime>"
                "<delayTime>%d</delayTime><imageAttr>%d</imageAttr></item>", i + 1, det->hist[i].nImageID,
                det->hist[i].nImageID, det->hist[i].nEnergy, szTime, det->hist[i].nDelay, det->hist[i].nAttr);
        }
        if (len < sizeof(text))
        {
            snprintf(text + len, sizeof(text) - len, "</HistoricalImageList>");
        }
        break;
    case CMD_CLEAR_IMAGE_LIST:
        det->nHistCount = 0;
        break;
    case CMD_QUERY_LAST_IMAGE:
        /* the energies the history keeps of that image (none: the task fails) */
        for (i = 0; i < det->nHistCount; i++)
        {
            nVal1 |= det->hist[i].nImageID == p[0] ? 1 << (det->hist[i].nEnergy - 1) : 0;
        }
        break;
    case CMD_DE_SELECT:
    case CMD_DE_QUIT:
        det->nDeDelayTime = nCmd == CMD_DE_SELECT ? p[0] : 0;
        break;
    case CMD_DE_GEN_OFFSET:
        SetInt(det, ATTR_DE_OFFSET_EXIST, 1);
        SetInt(det, ATTR_DE_OFFSET_HOURS, 0);
        SetInt(det, ATTR_DE_OFFSET_EXPWINDOW, det->nDeDelayTime);
        break;
    case CMD_READ_CUSTOM_ROM:
        len = (size_t)det->nCustomRomLen;
        memcpy(rom, det->customRom, len);
        break;
    case CMD_READ_CRC_INFO:
        /* the supply voltages, as the panel's temperature moves them */
        len = (size_t)snprintf(text, sizeof(text), "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<CRCInfoList>\n");
        for (i = 0; i < (int)(sizeof(crcItems) / sizeof(crcItems[0])); i++)
        {
            len += (size_t)snprintf(text + len, sizeof(text) - len, "  <%s>%.3f</%s>\n", crcItems[i].pszName,
                                    crcItems[i].nMilliVolt * (1.0 + (PanelTemperature(det) - 25.0f) * 0.0001) / 1000.0, crcItems[i].pszName);
        }
        snprintf(text + len, sizeof(text) - len, "</CRCInfoList>\n");
        break;
    default:
        break;
    }
    /* the image size follows the binning as written or restored */
    SetInt(det, ATTR_UROM_BINNINGMODE, GetInt(det, ATTR_UROM_BINNINGMODE));
    pthread_mutex_unlock(&g_lock);

    switch (nCmd)
    {
    case CMD_UPLOAD_LOG:
        return WriteWorkFile(det, "DetectorLog.txt", text);
    case CMD_READ_SHOCK_LOG:
        return WriteWorkFile(det, "ShockLog.txt", text);
    case CMD_RESET_SHOCK_COUNTER:
        snprintf(path, sizeof(path), "%s/ShockLog.txt", det->szWorkDir);
        remove(path);
        break;
    case CMD_READ_CRC_INFO:
        return WriteWorkFile(det, "CRCInfo.xml", text);
    case CMD_DOWNLOAD_LICENSE:
        return access(path, R_OK) == 0 ? FPD_OK : FPD_ERR_FILE_NOT_FOUND;
    case CMD_GET_TIME_SHOCK:
        Notify(cb, nID, EVT_SET_SHOCK_TIME, EVT_LEVEL_INFO, "RTC time", nVal1, 0, 0, NULL);
        break;
    case CMD_POWER_OFF:
        Notify(cb, nID, EVT_CONNECTION, EVT_LEVEL_INFO, "Powered off", CONN_OFFLINE, 0, 0, NULL);
        break;
    case CMD_SLEEP:
    case CMD_WAKEUP:
        /* the confirmation under the command's own number, which AutoTestCaseWnd waits for */
        Notify(cb, nID, nCmd, EVT_LEVEL_INFO, nCmd == CMD_SLEEP ? "Sleep" : "Wake up", nCmd, 0, 0, NULL);
        break;
    case CMD_UPGRADE_FIRMWARE:
        if (access(path, R_OK) != 0)
        {
            return FPD_ERR_FILE_NOT_FOUND;
        }
        for (i = 0; i <= 100; i += 20)
        {
            pthread_mutex_lock(&g_lock);
            SetFloat(det, ATTR_FW_UPDATE_PROGRESS, (float)i);
            pthread_mutex_unlock(&g_lock);
            usleep(20 * 1000);
        }
        return UpgradeFirmware(det, path, p[0]);
    case CMD_WIFI_SCAN:
        /* a native string, read with PtrToStringAuto (ANSI under Mono) */
        Notify(cb, nID, EVT_WIFI_SCAN_LIST, EVT_LEVEL_INFO, "Wifi scan list", 0, 0, (int)strlen(text) + 1, text);
        break;
    case CMD_QUERY_IMAGE_LIST:
        Notify(cb, nID, EVT_HISTORY_LIST, EVT_LEVEL_INFO, "Image list", 0, 0, (int)strlen(text) + 1, text);
        break;
    case CMD_UPLOAD_IMAGE_RANGE:
        for (i = 0; i < 64; i++)
        {
            int nIndex;
            int nImageID = 0;
            int nEnergy = 1;
            pthread_mutex_lock(&g_lock);
            nIndex = i < det->nHistCount ? i + 1 : -1;
            nImageID = i < det->nHistCount ? det->hist[i].nImageID : 0;
            nEnergy = i < det->nHistCount ? det->hist[i].nEnergy : 1;
            nResult = det->bStop || det->bAbort ? TASK_CANCELED : FPD_OK;
            pthread_mutex_unlock(&g_lock);
            if (nResult != FPD_OK || nIndex < 0)
            {
                break;
            }
            if (nIndex >= p[0] && nIndex <= p[1])
            {
                int nRet = SendFrame(det, nImageID, nEnergy, 0);
                Notify(cb, nID, EVT_HISTORY_IMAGE, EVT_LEVEL_INFO, "History image", nIndex, nRet, 0, NULL);
            }
        }
        return nResult;
    case CMD_DE_ACQ:
        for (i = 1; i <= 2; i++)
        {
            int nFrameNo;
            pthread_mutex_lock(&g_lock);
            nFrameNo = ++det->nFrameNo;
            pthread_mutex_unlock(&g_lock);
            SendFrame(det, nFrameNo, i, 1);
        }
        /* fall through */
    case CMD_DE_SELECT:
    case CMD_DE_GEN_OFFSET:
    case CMD_DE_QUIT:
        FreeTask(det);
        Notify(cb, nID, EVT_MESSAGE_TRANSFER, EVT_LEVEL_INFO, "Dual energy", nCmd, 0, 0, NULL);
        return TASK_QUIET;
    case CMD_QUERY_LAST_IMAGE_ID:
        FreeTask(det);
        Notify(cb, nID, EVT_QUERY_IMAGE_ID, EVT_LEVEL_INFO, "Last image ID", nVal1, 0, 0, NULL);
        return TASK_QUIET;
    case CMD_QUERY_LAST_IMAGE:
        if (nVal1 == 0)
        {
            return FPD_ERR_INVALID_PARAMETER;
        }
        FreeTask(det);
        SendEnergies(det, p[0], nVal1, 0);
        return TASK_QUIET;
    case CMD_READ_LICENSE_DATA:
        FreeTask(det);
        Notify(cb, nID, EVT_QUERY_LICENSE_DATA, EVT_LEVEL_INFO, "License data", nVal1, 0, 0, NULL);
        return TASK_QUIET;
    case CMD_READ_CUSTOM_ROM:
        FreeTask(det);
        Notify(cb, nID, EVT_QUERY_CUSTOM_ROM, EVT_LEVEL_INFO, "Custom ROM", 0, 0, (int)len, rom);
        return TASK_QUIET;
    case CMD_STITCHING_ACQ_ONCE:
        FreeTask(det);
        SendFrame(det, nVal1, 1, 1);
        return TASK_QUIET;
    case CMD_STITCHING_RETRIEVE:
        FreeTask(det);
        Notify(cb, nID, EVT_STITCH_DOWNLOAD_READY, EVT_LEVEL_INFO, "Stitching images ready", nVal1, nVal2, 0, NULL);
        return TASK_QUIET;
    default:
        break;
    }
    return nResult;
}

/*
 * Commands answered at once, also while a task runs (stop, auto swap, a calibration capture
 * during a sequence), and the popups' writes and map reads, whose data lives only during Invoke.
 * Returns the answer, or -1 for commands that run as a task. Caller holds g_lock.
 */
static int AnswerNow(Detector* det, int nCmd, const TelmeNiaCmdParam* pars, int nParCount)
{
    int e = ParInt(pars, nParCount, 0) & 3;
    int n;
    switch (nCmd)
    {
    case CMD_STOP_ACQ:
    case CMD_STOP_UPLOAD:
    case CMD_ENTER_AUTO_SWAP:
    case CMD_EXIT_AUTO_SWAP:
    case CMD_WRITE_LICENSE_DATA:
    case CMD_WRITE_CUSTOM_ROM:
    case CMD_STITCHING_START:
    case CMD_STITCHING_END:
    case CMD_STITCHING_CLEAR:
    case CMD_READ_VT_MAP:
    case CMD_WRITE_VT_MAP:
    case CMD_READ_LAG_GHOST_MAP:
    case CMD_WRITE_LAG_GHOST_MAP:
        if (GetInt(det, ATTR_CONNSTATE) != CONNSTATE_SWITCHED)
        {
            return FPD_ERR_NOT_CONNECTED;
        }
        break;
    case CMD_ABORT_TRANSFER:
    case CMD_CALIBRATION_IMAGE_ACQ:
        /* during a sequence: abort it, or capture within it; else a task of its own */
        if (!IsSequenceTask(det) && !(nCmd == CMD_ABORT_TRANSFER && det->bBusy))
        {
            return -1;
        }
        if (nCmd == CMD_ABORT_TRANSFER)
        {
            det->bAbort = 1;
        }
        return FPD_OK;
    case CMD_STITCHING_ACQ_ONCE:
        return det->bStitching ? -1 : FPD_ERR_EXECUTE;
    default:
        return -1;
    }
    switch (nCmd)
    {
    case CMD_STOP_ACQ:
    case CMD_STOP_UPLOAD:
        /* a running sequence or upload ends with its task event */
        det->bStop = det->bBusy;
        break;
    case CMD_ENTER_AUTO_SWAP:
    case CMD_EXIT_AUTO_SWAP:
        det->bAutoSwap = nCmd == CMD_ENTER_AUTO_SWAP;
        break;
    case CMD_WRITE_LICENSE_DATA:
        det->nLicenseData = ParInt(pars, nParCount, 0);
        break;
    case CMD_WRITE_CUSTOM_ROM:
        n = ParBlock(pars, nParCount, 0, det->customRom, 512);
        det->nCustomRomLen = n + ParBlock(pars, nParCount, 1, det->customRom + n, 512);
        break;
    case CMD_STITCHING_START:
    case CMD_STITCHING_CLEAR:
        det->bStitching = det->bStitching || nCmd == CMD_STITCHING_START;
        det->nStitchFrames = 0;
        break;
    case CMD_STITCHING_END:
        det->bStitching = 0;
        break;
    case CMD_READ_VT_MAP:
        /* energy index, item count, the items (as written) */
        FillBlock(pars, nParCount, 1, &det->nVtCount[e], (int)sizeof(det->nVtCount[e]));
        FillBlock(pars, nParCount, 2, det->vtMaps[e], det->nVtBytes[e]);
        break;
    case CMD_WRITE_VT_MAP:
        /* energy index, layout (1: with CapSel), the items */
        det->nVtBytes[e] = ParBlock(pars, nParCount, 2, det->vtMaps[e], (int)sizeof(det->vtMaps[e]));
        det->nVtCount[e] = det->nVtBytes[e] / (ParInt(pars, nParCount, 1) ? 16 : 12);
        break;
    case CMD_READ_LAG_GHOST_MAP:
        FillBlock(pars, nParCount, 0, &det->nLagCount, (int)sizeof(det->nLagCount));
        FillBlock(pars, nParCount, 1, det->lagMap, det->nLagBytes);
        break;
    case CMD_WRITE_LAG_GHOST_MAP:
        det->nLagBytes = ParBlock(pars, nParCount, 1, det->lagMap, (int)sizeof(det->lagMap));
        det->nLagCount = ParInt(pars, nParCount, 0);
        break;
    default:
        break;
    }
    return FPD_OK;
}

/* What Invoke answers when a command starts a task: "pending", or 0 where the window takes only
   0 as accepted; -1 when the stand-in does not know the command. */
static int TaskAnswer(int nCmd)
{
    switch (nCmd)
    {
    case CMD_CONNECT:
    case CMD_DISCONNECT:
    case CMD_SET_CORRECT_OPTION:
    case CMD_RAM_WRITE:
    case CMD_RAM_READ:
    case CMD_ROM_READ:
    case CMD_ROM_WRITE:
    case CMD_RESET:
    case CMD_UPLOAD_LOG:
    case CMD_RECOVER_PARAM:
    case CMD_DOWNLOAD_LICENSE:
    case CMD_WR_SHOCK_THRESHOLD:
    case CMD_READ_SHOCK_LOG:
    case CMD_RESET_SHOCK_COUNTER:
    case CMD_SET_TIME_SHOCK:
    case CMD_GET_TIME_SHOCK:
    case CMD_ENTER_SHIP_MODE:
    case CMD_QUIT_SHIP_MODE:
    case CMD_PREPARE_ACQ:
    case CMD_SINGLE_ACQ:
    case CMD_CLEAR:
    case CMD_ACQUIRE:
    case CMD_ACQ2:
    case CMD_SEQUENCE_ACQ:
    case CMD_FREE_SEQUENCE_ACQ:
    case CMD_AEC_PRE_EXP:
    case CMD_INIT_DETECTOR:
    case CMD_UNINIT_DETECTOR:
    case CMD_ALLOW_OUT_EXP:
    case CMD_FORBID_OUT_EXP:
    case CMD_MANUAL_FLURO_IMAGE:
    case CMD_SLEEP:
    case CMD_WAKEUP:
    case CMD_POWER_OFF:
    case CMD_REVERSE_TRANSFER:
    case CMD_ABORT_TRANSFER:
    case CMD_UPGRADE_FIRMWARE:
    case CMD_READ_TEMPERATURE:
    case CMD_READ_HUMIDITY:
    case CMD_RD_SHOCK_THRESHOLD:
    case CMD_READ_BATTERY:
    case CMD_WIFI_READ_STATUS:
    case CMD_WIFI_SCAN:
    case CMD_WIFI_WRITE:
    case CMD_WIFI_READ:
    case CMD_QUERY_IMAGE_LIST:
    case CMD_UPLOAD_IMAGE_RANGE:
    case CMD_READ_HALL_SENSOR:
    case CMD_CLEAR_IMAGE_LIST:
    case CMD_WIFI_READ_CHANNEL:
    case CMD_READ_CRC_INFO:
    case CMD_SRV_FROM_READ:
    case CMD_SRV_FROM_WRITE:
        return FPD_PENDING;
    case CMD_CALIBRATION_IMAGE_ACQ:
    case CMD_DE_SELECT:
    case CMD_DE_GEN_OFFSET:
    case CMD_DE_ACQ:
    case CMD_DE_QUIT:
    case CMD_QUERY_LAST_IMAGE_ID:
    case CMD_QUERY_LAST_IMAGE:
    case CMD_READ_LICENSE_DATA:
    case CMD_READ_CUSTOM_ROM:
    case CMD_STITCHING_ACQ_ONCE:
    case CMD_STITCHING_RETRIEVE:
        return FPD_OK;
    default:
        return -1;
    }
}

/* One exposure: prepare (no frame), single, clear, Acq2, AEC pre-exposure, or a non-sequence
   acquire; the exposure window, the frame (one per energy: the acquire page's dual-energy
   subtraction waits for them), the window's close and then the task event. */
static void DoAcquire(Detector* det)
{
    int nFrameNo = 0;
    int nEnergies;
    int nResult;
    int bWindow;

    pthread_mutex_lock(&g_lock);
    nResult = det->bAbort ? TASK_CANCELED : det->bForbidExp ? FPD_ERR_EXECUTE : FPD_OK;
    bWindow = nResult == FPD_OK && det->nTaskCmd != CMD_PREPARE_ACQ;
    nEnergies = GetInt(det, ATTR_UROM_IMAGE_ENERGY_TYPE);
    pthread_mutex_unlock(&g_lock);
    if (bWindow)
    {
        ExpWindow(det, 1);
        pthread_mutex_lock(&g_lock);
        nResult = det->bAbort || det->bStop ? TASK_CANCELED : FPD_OK;
        nFrameNo = nResult == FPD_OK ? ++det->nFrameNo : 0;
        pthread_mutex_unlock(&g_lock);
    }
    if (nFrameNo > 0 && nResult == FPD_OK)
    {
        nResult = SendEnergies(det, nFrameNo, nEnergies, 1);
    }
    if (bWindow)
    {
        ExpWindow(det, 0);
    }
    EndTask(det, nResult);
}

static void DoFactoryRom(Detector* det, int nCmd)
{
    int nID;
    int i;
    FnCallback cb;
    pthread_mutex_lock(&g_lock);
    nID = det->nID;
    cb = det->fpCallback;
    /* Write ROM: the set values become the ROM's; Read ROM: reloaded from it. */
    if (nCmd == CMD_SRV_FROM_WRITE)
    {
        CopyPairs(det, "Attr_FROM_", 1);
    }
    RomCopy(det, "Attr_FROM_", nCmd == CMD_SRV_FROM_WRITE);
    /* the image channel and its protocol as written (ImgChSetWnd) are what the configuration
       page reads */
    for (i = 0; i < 2 && nCmd == CMD_SRV_FROM_WRITE; i++)
    {
        SetInt(det, ATTR_UROM_IMAGECHANNEL + i, GetInt(det, ATTR_FROM_IMAGECHANNEL_W + 2 * i));
        det->roms[FindAttr(ATTR_UROM_IMAGECHANNEL + i)] = det->vals[FindAttr(ATTR_UROM_IMAGECHANNEL + i)];
    }
    CopyPairs(det, "Attr_FROM_", 0);
    det->bBusy = 0;
    SetInt(det, ATTR_CURRENTTASK, 0);
    pthread_mutex_unlock(&g_lock);
    Notify(cb, nID, EVT_FROM_CMDOK, EVT_LEVEL_INFO, "Factory ROM command succeed", nCmd, 0, 0, NULL);
}

static void* TaskThread(void* arg)
{
    Detector* det = (Detector*)arg;
    int nCmd;
    int nResult;
    usleep(50 * 1000);
    pthread_mutex_lock(&g_lock);
    nCmd = det->nTaskCmd;
    pthread_mutex_unlock(&g_lock);
    switch (nCmd)
    {
    case CMD_CONNECT:
        DoConnect(det);
        break;
    case CMD_DISCONNECT:
        DoDisconnect(det);
        break;
    case CMD_ACQUIRE:
        /* a sequence when the detector is in a dynamic mode */
        pthread_mutex_lock(&g_lock);
        nResult = GetInt(det, ATTR_UROM_DYNAMICFLAG) == 1 || GetInt(det, ATTR_UROM_EXPMODE) == 129;
        pthread_mutex_unlock(&g_lock);
        if (nResult)
        {
            DoSequence(det, 0);
            break;
        }
        /* fall through */
    case CMD_PREPARE_ACQ:
    case CMD_SINGLE_ACQ:
    case CMD_CLEAR:
    case CMD_ACQ2:
    case CMD_AEC_PRE_EXP:
        DoAcquire(det);
        break;
    case CMD_SEQUENCE_ACQ:
    case CMD_CALIBRATION_IMAGE_ACQ:
    case CMD_FREE_SEQUENCE_ACQ:
    case CMD_MANUAL_FLURO_IMAGE:
        /* 1007 and 1011 take their frame count, the others run until stopped */
        DoSequence(det, nCmd == CMD_SEQUENCE_ACQ || nCmd == CMD_CALIBRATION_IMAGE_ACQ ? det->nTaskPars[0] : 0);
        break;
    case CMD_SRV_FROM_READ:
    case CMD_SRV_FROM_WRITE:
        DoFactoryRom(det, nCmd);
        break;
    default:
        nResult = DoCommand(det, nCmd);
        if (nResult != TASK_QUIET)
        {
            EndTask(det, nResult);
        }
        break;
    }
    return NULL;
}

#include "fpdsdk_calib.c"

/* ---------- exported functions ---------- */

int Create(const char* pszWorkDir, FnCallback fpCallback, int* pnDetectorID)
{
    char workDir[MAX_PATH_LEN];
    char cfgPath[MAX_PATH_LEN + 16];
    char value[FPD_MAX_STR_LEN];
    Detector* det = NULL;
    char* full;
    size_t len;
    int bKnown;
    int i;

    if (pszWorkDir == NULL || pnDetectorID == NULL)
    {
        return FPD_ERR_INVALID_PARAMETER;
    }
    MapPath(pszWorkDir, workDir, sizeof(workDir));
    len = strlen(workDir);
    while (len > 1 && workDir[len - 1] == '/')
    {
        workDir[--len] = '\0';
    }
    snprintf(cfgPath, sizeof(cfgPath), "%s/config.ini", workDir);
    if (access(cfgPath, R_OK) != 0)
    {
        return FPD_ERR_FILE_NOT_FOUND;
    }
    /* one detector per folder, however the program spells it (F2 lists work dirs by their full path) */
    full = realpath(workDir, NULL);
    if (full != NULL)
    {
        CopyStr(workDir, full, sizeof(workDir));
        free(full);
    }
    /* the templates' folder, which the calibration pages list (a new work dir has none) */
    snprintf(cfgPath, sizeof(cfgPath), "%s/Correct", workDir);
    mkdir(cfgPath, 0777);
    snprintf(cfgPath, sizeof(cfgPath), "%s/config.ini", workDir);

    pthread_mutex_lock(&g_lock);
    for (i = 0; i < MAX_DETECTORS; i++)
    {
        if (g_dets[i].bUsed && strcmp(g_dets[i].szWorkDir, workDir) == 0)
        {
            pthread_mutex_unlock(&g_lock);
            return FPD_ERR_IS_OCCUPIED;
        }
        /* a free slot: the one this work dir's detector was closed in, else one no detector has used */
        if (!g_dets[i].bUsed && (det == NULL || strcmp(g_dets[i].szWorkDir, workDir) == 0
                                 || (g_dets[i].nID == 0 && strcmp(det->szWorkDir, workDir) != 0)))
        {
            det = &g_dets[i];
        }
    }
    if (det == NULL)
    {
        pthread_mutex_unlock(&g_lock);
        return FPD_ERR_INTERNAL;
    }
    /* the detector closed before in this process is found as it was left (RAM, ROM, Wi-Fi, firmware,
       images); only the SDK's side of it starts again */
    bKnown = strcmp(det->szWorkDir, workDir) == 0;
    if (!bKnown)
    {
        memset(det, 0, sizeof(Detector));
    }
    det->bUsed = 1;
    det->nID = g_nNextID++;
    det->fpCallback = fpCallback;
    det->bAbort = det->bPullImage = det->bMonitorImage = 0;
    CopyStr(det->szWorkDir, workDir, sizeof(det->szWorkDir));
    for (i = 0; i < ATTR_COUNT; i++)
    {
        det->vals[i].vt = g_attrs[i].nDataType;
        if (g_attrs[i].bIsConfigItem && IniGet(cfgPath, NULL, g_attrs[i].pszName, value, sizeof(value)))
        {
            SetFromText(det, i, value);
        }
    }
    /* with a trailing separator: the program appends file names straight onto it */
    len = strlen(pszWorkDir);
    snprintf(value, sizeof(value), "%s%s", pszWorkDir, len > 0 && (pszWorkDir[len - 1] == '\\' || pszWorkDir[len - 1] == '/') ? "" : "\\");
    SetStr(det, ATTR_WORKDIR, value);
    if (IniGet(cfgPath, NULL, "Cfg_SN", value, sizeof(value)))
    {
        SetStr(det, ATTR_UROM_SERIALNO, value);
        if (!bKnown)
        {
            SetStr(det, ATTR_FROM_SERIALNO, value);
        }
    }
    SetProduct(det, GetInt(det, ATTR_CFG_PRODUCTNO));
    SetInt(det, ATTR_STATE, STATE_OFFLINE);
    SetInt(det, ATTR_CONNSTATE, CONNSTATE_BROKEN);
    SetInt(det, ATTR_AUTHORITY, IniGet(SettingsPath(), "SDK", "Authority", value, sizeof(value)) ? (int)strtol(value, NULL, 0) : 0);
    if (bKnown)
    {
        /* back in the default subset, in RAM only: its ROM stays as it was left (ConnectSubset,
           as on a first connect, would write all of RAM there); one never connected has no
           subset yet, so its first connect still writes the mode to ROM */
        if (det->vals[FindAttr(ATTR_CURRENTSUBSET)].val.strVal[0] != '\0')
        {
            SetStr(det, ATTR_CURRENTSUBSET, "");
            SetStr(det, ATTR_CURRENTSUBSET, CurrentSubset(det));
        }
        ApplySubsetMode(det, CurrentSubset(det));
        SubsetTemplates(det);
        SaveModeList(det);
        CopyPairs(det, "Attr_", 0);
        *pnDetectorID = det->nID;
        pthread_mutex_unlock(&g_lock);
        return FPD_OK;
    }
    SetNetwork(det);
    /* the firmware it left the factory with; an upgrade replaces it */
    SetStr(det, ATTR_UROM_MAINVERSION, "1.0.0.0");
    SetStr(det, ATTR_UROM_READVERSION, "1.0.0.0");
    SetStr(det, ATTR_UROM_MCUVERSION, "1.0.0.0");
    SetStr(det, ATTR_UROM_DONGLEVERSION, "1.0.0.0");
    /* its access point on channel 1 of the US region: the Wi-Fi page maps a region to the end of
       its name ("US") and looks that letter code up in the channel database */
    SetInt(det, ATTR_WIFI_AP_COUNTRY, 8);
    SetStr(det, ATTR_WIFI_AP_LETTERS, "US");
    SetInt(det, ATTR_WIFI_AP_CHANNEL, 1);
    /* the inner trigger: the program starts each exposure (no generator triggers the stand-in),
       in an exposure window of 100 ms; a sequence takes one exposure each 100 ms (the acquire
       page shows its rate from that interval) */
    SetInt(det, ATTR_UROM_TRIGGERMODE, 1);
    SetInt(det, ATTR_UROM_EXPWINDOW, 100);
    SetInt(det, ATTR_UROM_SEQ_INTERVAL, 100);
    SetInt(det, ATTR_UROM_SEQ_INTERVAL_HP, 100000);
    /* each edit attribute starts at the value it edits (the factory page's boxes, a RAM write) */
    CopyPairs(det, "Attr_", 0);
    /* what the device keeps in ROM; its clock counts from 2000-01-01 at power on */
    memcpy(det->roms, det->vals, sizeof(det->roms));
    det->nRtcOffset = (int)(946684800L - (long)time(NULL));
    *pnDetectorID = det->nID;
    pthread_mutex_unlock(&g_lock);
    return FPD_OK;
}

int Destroy(int nDetectorID)
{
    Detector* det;
    pthread_t thread;
    int bJoin;

    pthread_mutex_lock(&g_lock);
    det = FindDetector(nDetectorID);
    if (det == NULL)
    {
        pthread_mutex_unlock(&g_lock);
        return FPD_ERR_INVALID_DETECTOR;
    }
    /* Events stop here; a running task finishes first (a sequence is aborted). */
    det->fpCallback = NULL;
    det->bAbort = 1;
    bJoin = det->bHasThread;
    thread = det->thread;
    det->bHasThread = 0;
    pthread_mutex_unlock(&g_lock);

    if (bJoin)
    {
        if (pthread_equal(thread, pthread_self()))
        {
            pthread_detach(thread);
        }
        else
        {
            pthread_join(thread, NULL);
        }
    }
    pthread_mutex_lock(&g_lock);
    det->bUsed = 0;
    pthread_mutex_unlock(&g_lock);
    return FPD_OK;
}

int GetSdkVersion(char* pszVersion)
{
    if (pszVersion == NULL)
    {
        return FPD_ERR_INVALID_PARAMETER;
    }
    CopyStr(pszVersion, "FpdSdk stand-in 1.0", FPD_MAX_STR_LEN);
    return FPD_OK;
}

int ScanOnce(FnScanResult fpCallback)
{
    DetectorProfile profiles[64];
    int n;
    if (fpCallback == NULL)
    {
        return FPD_ERR_INVALID_PARAMETER;
    }
    n = ReadProfiles(profiles, 64);
    fpCallback(n, profiles);
    return FPD_OK;
}

int Invoke(int nDetectorID, int nCommandID, const TelmeNiaCmdParam* pars, int nParCount)
{
    Detector* det;
    pthread_t oldThread;
    int bJoin;
    int bConnected;
    int nRet;
    int i;

    pthread_mutex_lock(&g_lock);
    det = FindDetector(nDetectorID);
    if (det == NULL)
    {
        pthread_mutex_unlock(&g_lock);
        return FPD_ERR_INVALID_DETECTOR;
    }
    if (nCommandID == CMD_SET_LOG_LEVEL)
    {
        if (pars == NULL || nParCount < 1)
        {
            pthread_mutex_unlock(&g_lock);
            return FPD_ERR_INVALID_PARAMETER;
        }
        SetInt(det, ATTR_CFG_LOGLEVEL, pars[0].var.val.nVal);
        pthread_mutex_unlock(&g_lock);
        return FPD_OK;
    }
    /* Calibration commands are answered in fpdsdk_calib.c. */
    if (CalibInvoke(det, nCommandID, pars, nParCount, &nRet))
    {
        AppendLine(det->szWorkDir, "calibration.log", "Command %d answered %d", nCommandID, nRet);
        pthread_mutex_unlock(&g_lock);
        return nRet;
    }
    nRet = AnswerNow(det, nCommandID, pars, nParCount);
    if (nRet != -1)
    {
        pthread_mutex_unlock(&g_lock);
        return nRet;
    }
    nRet = TaskAnswer(nCommandID);
    if (nRet < 0)
    {
        pthread_mutex_unlock(&g_lock);
        return FPD_ERR_NOT_SUPPORTED;
    }
    if (det->bBusy)
    {
        pthread_mutex_unlock(&g_lock);
        return FPD_ERR_FPD_BUSY;
    }
    bConnected = GetInt(det, ATTR_CONNSTATE) == CONNSTATE_SWITCHED;
    if (nCommandID == CMD_CONNECT && bConnected)
    {
        pthread_mutex_unlock(&g_lock);
        return FPD_OK;
    }
    if (nCommandID != CMD_CONNECT && !bConnected)
    {
        pthread_mutex_unlock(&g_lock);
        return FPD_ERR_NOT_CONNECTED;
    }
    /* The previous task has ended (not busy): its thread is detached, not joined, as a window may
       send this command from within that task's last event. */
    bJoin = det->bHasThread;
    oldThread = det->thread;
    det->bHasThread = 0;
    det->bBusy = 1;
    det->bAbort = 0;
    det->bStop = 0;
    det->nTaskCmd = nCommandID;
    /* the parameters live only during Invoke */
    memset(det->nTaskPars, 0, sizeof(det->nTaskPars));
    det->szTaskPar[0] = '\0';
    for (i = 0; pars != NULL && i < nParCount && i < 8; i++)
    {
        if (pars[i].var.vt == VT_STRING)
        {
            CopyStr(det->szTaskPar, pars[i].var.val.strVal, sizeof(det->szTaskPar));
        }
        else
        {
            det->nTaskPars[i] = pars[i].var.vt == VT_FLOAT ? (int)pars[i].var.val.fVal : pars[i].var.val.nVal;
        }
    }
    SetInt(det, ATTR_CURRENTTASK, nCommandID);
    pthread_mutex_unlock(&g_lock);

    if (bJoin)
    {
        pthread_detach(oldThread);
    }
    pthread_mutex_lock(&g_lock);
    if (pthread_create(&det->thread, NULL, TaskThread, det) != 0)
    {
        det->bBusy = 0;
        pthread_mutex_unlock(&g_lock);
        return FPD_ERR_INTERNAL;
    }
    det->bHasThread = 1;
    pthread_mutex_unlock(&g_lock);
    return nRet;
}

/* Sets one flag of a detector; 0 or an error code. */
static int SetFlag(int nDetectorID, size_t offset, int nValue)
{
    Detector* det;
    pthread_mutex_lock(&g_lock);
    det = FindDetector(nDetectorID);
    if (det != NULL)
    {
        *(int*)((char*)det + offset) = nValue;
    }
    pthread_mutex_unlock(&g_lock);
    return det != NULL ? FPD_OK : FPD_ERR_INVALID_DETECTOR;
}

/* The running task (if any) ends with EVT_TASK_CANCELED instead of its result. */
int Abort(int nDetectorID)
{
    return SetFlag(nDetectorID, offsetof(Detector, bAbort), 1);
}

int EnablePullImage(int nDetectorID, int nEnable)
{
    return SetFlag(nDetectorID, offsetof(Detector, bPullImage), nEnable != 0);
}

int MonitorImage(int nDetectorID, int nEnable)
{
    return SetFlag(nDetectorID, offsetof(Detector, bMonitorImage), nEnable != 0);
}

/* Writes a configuration item as now set into the work dir's config.ini, which Create reads:
   its line replaced, or added at the end; the other lines kept. Caller holds g_lock. */
static void SaveCfgItem(Detector* det, int idx)
{
    char path[MAX_PATH_LEN + 16];
    char tmp[MAX_PATH_LEN + 32];
    char line[1024];
    char item[FPD_MAX_STR_LEN + 128];
    const char* name = g_attrs[idx].pszName;
    size_t len = strlen(name);
    int bDone = 0;
    int bEol = 1;
    FILE* in;
    FILE* out;
    if (det->vals[idx].vt == VT_INT)
    {
        snprintf(item, sizeof(item), "%s=%d\n", name, det->vals[idx].val.nVal);
    }
    else if (det->vals[idx].vt == VT_FLOAT)
    {
        snprintf(item, sizeof(item), "%s=%g\n", name, det->vals[idx].val.fVal);
    }
    else
    {
        snprintf(item, sizeof(item), "%s=%s\n", name, det->vals[idx].val.strVal);
    }
    snprintf(path, sizeof(path), "%s/config.ini", det->szWorkDir);
    snprintf(tmp, sizeof(tmp), "%s.tmp", path);
    if ((out = fopen(tmp, "w")) == NULL)
    {
        return;
    }
    if ((in = fopen(path, "r")) != NULL)
    {
        while (fgets(line, sizeof(line), in) != NULL)
        {
            char* s = line + strspn(line, " \t");
            if (!bDone && strncasecmp(s, name, len) == 0 && s[len + strspn(s + len, " \t")] == '=')
            {
                fputs(item, out);
                bDone = 1;
                continue;
            }
            fputs(line, out);
            bEol = line[strlen(line) - 1] == '\n';
        }
        fclose(in);
    }
    if (!bDone)
    {
        fprintf(out, "%s%s", bEol ? "" : "\n", item);
    }
    fclose(out);
    rename(tmp, path);
}

int SetAttr(int nDetectorID, int nAttrID, const TelmeNiaVariant* pVar)
{
    Detector* det;
    int idx = FindAttr(nAttrID);
    if (pVar == NULL)
    {
        return FPD_ERR_INVALID_PARAMETER;
    }
    pthread_mutex_lock(&g_lock);
    det = FindDetector(nDetectorID);
    if (det == NULL)
    {
        pthread_mutex_unlock(&g_lock);
        return FPD_ERR_INVALID_DETECTOR;
    }
    if (idx < 0 || !g_attrs[idx].bIsWritable)
    {
        pthread_mutex_unlock(&g_lock);
        return FPD_ERR_INVALID_ATTR;
    }
    switch (g_attrs[idx].nDataType)
    {
    case VT_INT:
        det->vals[idx].val.nVal = pVar->vt == VT_FLOAT ? (int)pVar->val.fVal : pVar->val.nVal;
        break;
    case VT_FLOAT:
        det->vals[idx].val.fVal = pVar->vt == VT_INT ? (float)pVar->val.nVal : pVar->val.fVal;
        break;
    default:
        CopyStr(det->vals[idx].val.strVal, pVar->val.strVal, FPD_MAX_STR_LEN);
        break;
    }
    /* a configuration item set (the SDK config page) is kept for the next instance */
    if (g_attrs[idx].bIsConfigItem)
    {
        SaveCfgItem(det, idx);
    }
    pthread_mutex_unlock(&g_lock);
    return FPD_OK;
}

int GetAttr(int nDetectorID, int nAttrID, TelmeNiaVariant* pVar)
{
    Detector* det;
    int idx = FindAttr(nAttrID);
    if (pVar == NULL)
    {
        return FPD_ERR_INVALID_PARAMETER;
    }
    pthread_mutex_lock(&g_lock);
    det = FindDetector(nDetectorID);
    if (det == NULL)
    {
        pthread_mutex_unlock(&g_lock);
        return FPD_ERR_INVALID_DETECTOR;
    }
    if (idx < 0)
    {
        pthread_mutex_unlock(&g_lock);
        return FPD_ERR_INVALID_ATTR;
    }
    *pVar = det->vals[idx];
    if (nAttrID == ATTR_CONNSTATE && pVar->val.nVal == CONNSTATE_SWITCHED && CalibOpen(det))
    {
        pVar->val.nVal = CONNSTATE_PREPARED;
    }
    pthread_mutex_unlock(&g_lock);
    return FPD_OK;
}

int GetAttrInfo(int nDetectorID, int nAttrID, AttrInfo* pInfo)
{
    int idx = FindAttr(nAttrID);
    int bFound;
    if (pInfo == NULL)
    {
        return FPD_ERR_INVALID_PARAMETER;
    }
    pthread_mutex_lock(&g_lock);
    bFound = FindDetector(nDetectorID) != NULL;
    /* Only multi-energy products have an energy type (Detector.IsSupportMultiEnergy asks for it). */
    if (bFound && nAttrID == ATTR_UROM_ENERGYTYPE && !HasMultiEnergy(FindDetector(nDetectorID)))
    {
        idx = -1;
    }
    pthread_mutex_unlock(&g_lock);
    if (!bFound)
    {
        return FPD_ERR_INVALID_DETECTOR;
    }
    if (idx < 0)
    {
        return FPD_ERR_INVALID_ATTR;
    }
    memset(pInfo, 0, sizeof(AttrInfo));
    pInfo->nAttrID = nAttrID;
    pInfo->nDataType = g_attrs[idx].nDataType;
    pInfo->bIsEnum = g_attrs[idx].pszEnumTypeName != NULL;
    pInfo->bIsWritable = g_attrs[idx].bIsWritable;
    pInfo->bIsConfigItem = g_attrs[idx].bIsConfigItem;
    pInfo->fMinValue = 0.0f;
    pInfo->fMaxValue = 65535.0f;
    CopyStr(pInfo->strName, g_attrs[idx].pszName, sizeof(pInfo->strName));
    CopyStr(pInfo->strDisplayName, g_attrs[idx].pszName, sizeof(pInfo->strDisplayName));
    CopyStr(pInfo->strDescription, g_attrs[idx].pszName, sizeof(pInfo->strDescription));
    CopyStr(pInfo->strEnumTypeName, g_attrs[idx].pszEnumTypeName, sizeof(pInfo->strEnumTypeName));
    return FPD_OK;
}

int GetAttrsCount(int nDetectorID, int* pnCount)
{
    int bFound;
    if (pnCount == NULL)
    {
        return FPD_ERR_INVALID_PARAMETER;
    }
    pthread_mutex_lock(&g_lock);
    bFound = FindDetector(nDetectorID) != NULL;
    pthread_mutex_unlock(&g_lock);
    if (!bFound)
    {
        return FPD_ERR_INVALID_DETECTOR;
    }
    *pnCount = ATTR_COUNT;
    return FPD_OK;
}

int GetAttrIDList(int nDetectorID, int* pnAttrIDs, int nCount)
{
    int bFound;
    int i;
    if (pnAttrIDs == NULL)
    {
        return FPD_ERR_INVALID_PARAMETER;
    }
    pthread_mutex_lock(&g_lock);
    bFound = FindDetector(nDetectorID) != NULL;
    pthread_mutex_unlock(&g_lock);
    if (!bFound)
    {
        return FPD_ERR_INVALID_DETECTOR;
    }
    for (i = 0; i < nCount && i < ATTR_COUNT; i++)
    {
        pnAttrIDs[i] = g_attrs[i].nAttrID;
    }
    return FPD_OK;
}

static const EnumListDesc* FindEnumList(const char* pszEnumTypeName)
{
    int i;
    for (i = 0; pszEnumTypeName != NULL && i < ENUM_LIST_COUNT; i++)
    {
        if (strcmp(g_enumLists[i].pszEnumTypeName, pszEnumTypeName) == 0)
        {
            return &g_enumLists[i];
        }
    }
    return NULL;
}

int GetEnumItemsCount(const char* pszEnumTypeName, int* pnCount)
{
    const EnumListDesc* list;
    if (pnCount == NULL)
    {
        return FPD_ERR_INVALID_PARAMETER;
    }
    if (pszEnumTypeName != NULL && strcmp(pszEnumTypeName, "Enm_ProdType") == 0)
    {
        *pnCount = PROD_COUNT;
        return FPD_OK;
    }
    list = FindEnumList(pszEnumTypeName);
    if (list == NULL)
    {
        return FPD_ERR_INVALID_PARAMETER;
    }
    *pnCount = list->nCount;
    return FPD_OK;
}

int GetEnumItemList(const char* pszEnumTypeName, EnumItem* pItems, int nCount)
{
    const EnumListDesc* list;
    int i;
    if (pItems == NULL && nCount > 0)
    {
        return FPD_ERR_INVALID_PARAMETER;
    }
    if (pszEnumTypeName != NULL && strcmp(pszEnumTypeName, "Enm_ProdType") == 0)
    {
        for (i = 0; i < nCount && i < PROD_COUNT; i++)
        {
            pItems[i].nVal = g_prods[i].nProdNo;
            CopyStr(pItems[i].strName, g_prods[i].pszName, sizeof(pItems[i].strName));
        }
        return FPD_OK;
    }
    list = FindEnumList(pszEnumTypeName);
    if (list == NULL)
    {
        return FPD_ERR_INVALID_PARAMETER;
    }
    for (i = 0; i < nCount && i < list->nCount; i++)
    {
        pItems[i].nVal = list->pItems[i].nVal;
        CopyStr(pItems[i].strName, list->pItems[i].pszName, sizeof(pItems[i].strName));
    }
    return FPD_OK;
}

int GetAuthority(int* pnAuthority)
{
    char value[64];
    if (pnAuthority == NULL)
    {
        return FPD_ERR_INVALID_PARAMETER;
    }
    *pnAuthority = IniGet(SettingsPath(), "SDK", "Authority", value, sizeof(value)) ? (int)strtol(value, NULL, 0) : 0;
    return FPD_OK;
}

int GetErrInfo(int nErrorCode, ErrorInfo* pInfo)
{
    static const struct { int nCode; const char* pszName; const char* pszText; } errors[] =
    {
        { FPD_OK, "NO_ERROR", "No error" },
        { FPD_PENDING, "ERROR_TASK_PENDING", "Task pending" },
        { 3, "ERROR_IP_SOCKET_TIMEOUT", "Socket timeout" },
        { FPD_ERR_EXECUTE, "ExecuteCmdError", "Command execution failed" },
        { FPD_ERR_INTERNAL, "ERR_Gmdc_InternalError", "Internal error" },
        { FPD_ERR_INVALID_DETECTOR, "ERR_INVALID_DETECTOR", "Invalid detector ID" },
        { FPD_ERR_INVALID_ATTR, "ERR_INVALID_ATTR", "Invalid or read-only attribute" },
        { FPD_ERR_FILE_NOT_FOUND, "ERR_FILE_NOT_FOUND", "File not found" },
        { FPD_ERR_NOT_SUPPORTED, "ERR_NOT_SUPPORTED", "Not supported" },
        { FPD_ERR_NOT_CONNECTED, "ERR_NOT_CONNECTED", "Detector not connected" },
        { FPD_ERR_PRODUCT_MISMATCH, "ERR_PRODUCT_MISMATCH", "Product info doesn't match" },
        { FPD_ERR_NO_RESPONSE, "ERR_NO_RESPONSE", "Detector doesn't respond" },
        { 30, "ERR_IMAGE_CHANNEL", "Image channel isn't ok" },
        { FPD_ERR_SN_MISMATCH, "ERR_SN_MISMATCH", "SN doesn't match the config" },
        { FPD_ERR_DEVICE_NOT_FOUND, "ERR_DEVICE_NOT_FOUND", "Cannot find device" },
        { FPD_ERR_IS_OCCUPIED, "ERR_IS_OCCUPIED", "Device or work directory is occupied" },
        { FPD_ERR_INVALID_PARAMETER, "ERR_INVALID_PARAMETER", "Invalid parameter" },
        { 45, "ERR_ADDRESS_IN_USE", "Address is in use" },
        { FPD_ERR_FPD_BUSY, "ERR_FPD_BUSY", "Detector busy" },
    };
    size_t i;
    if (pInfo == NULL)
    {
        return FPD_ERR_INVALID_PARAMETER;
    }
    memset(pInfo, 0, sizeof(ErrorInfo));
    pInfo->nErrorCode = nErrorCode;
    for (i = 0; i < sizeof(errors) / sizeof(errors[0]); i++)
    {
        if (errors[i].nCode == nErrorCode)
        {
            CopyStr(pInfo->strName, errors[i].pszName, sizeof(pInfo->strName));
            CopyStr(pInfo->strDescription, errors[i].pszText, sizeof(pInfo->strDescription));
            return FPD_OK;
        }
    }
    CopyStr(pInfo->strName, "UNKNOWN", sizeof(pInfo->strName));
    CopyStr(pInfo->strDescription, "Unknown error", sizeof(pInfo->strDescription));
    return FPD_ERR_INVALID_PARAMETER;
}

int GetProdCount(int* pnCount)
{
    if (pnCount == NULL)
    {
        return FPD_ERR_INVALID_PARAMETER;
    }
    *pnCount = PROD_COUNT;
    return FPD_OK;
}

int GetProdList(ProdInfo* pProdList, int nCount)
{
    int i;
    if (pProdList == NULL && nCount > 0)
    {
        return FPD_ERR_INVALID_PARAMETER;
    }
    for (i = 0; i < nCount && i < PROD_COUNT; i++)
    {
        pProdList[i].nProdNo = g_prods[i].nProdNo;
        CopyStr(pProdList[i].strProdName, g_prods[i].pszName, sizeof(pProdList[i].strProdName));
    }
    return FPD_OK;
}

int GetProdInfoEx(int nProdNo, ProdInfoEx* pInfo)
{
    const ProdDesc* prod = FindProd(nProdNo);
    if (pInfo == NULL || prod == NULL)
    {
        return FPD_ERR_INVALID_PARAMETER;
    }
    memset(pInfo, 0, sizeof(ProdInfoEx));
    pInfo->nProdNo = prod->nProdNo;
    CopyStr(pInfo->strProdName, prod->pszName, sizeof(pInfo->strProdName));
    pInfo->nFullWidth = prod->nFullWidth;
    pInfo->nFullHeight = prod->nFullHeight;
    pInfo->nPhysicalPixelSize = prod->nPhysicalPixelSize;
    pInfo->nGateSize = prod->nGateSize;
    pInfo->nGateEdge = prod->nGateEdge;
    pInfo->nAfeChSize = prod->nAfeChSize;
    return FPD_OK;
}

/* ---------- defect templates ---------- */

#define DFT_COORD_BYTES 16
#define DFT_COMMENT_BYTES 256

typedef struct
{
    char szPath[MAX_PATH_LEN];
    unsigned short nWidth;
    unsigned short nHeight;
    unsigned char* pDefects;
    unsigned char coordinates[DFT_COORD_BYTES];
    char comments[DFT_COMMENT_BYTES];
    unsigned char fpdModeCoordinates[DFT_COORD_BYTES];
} DefectTemplate;

int OpenDefectTemplateFile(const char* pszFilePath, void** ppHandle, unsigned short* pnWidth, unsigned short* pnHeight,
                           void** ppDefectBuf, void** ppCoordinateBuf, void** ppCommentsBuf, void** ppFpdModeCoordinateBuf)
{
    DefectTemplate* tmpl;
    char magic[4];
    size_t nPixels;
    FILE* fp;
    int bOk;

    if (pszFilePath == NULL || ppHandle == NULL || pnWidth == NULL || pnHeight == NULL || ppDefectBuf == NULL
        || ppCoordinateBuf == NULL || ppCommentsBuf == NULL || ppFpdModeCoordinateBuf == NULL)
    {
        return FPD_ERR_INVALID_PARAMETER;
    }
    tmpl = (DefectTemplate*)calloc(1, sizeof(DefectTemplate));
    if (tmpl == NULL)
    {
        return FPD_ERR_INTERNAL;
    }
    MapPath(pszFilePath, tmpl->szPath, sizeof(tmpl->szPath));
    fp = fopen(tmpl->szPath, "rb");
    if (fp == NULL)
    {
        free(tmpl);
        return FPD_ERR_FILE_NOT_FOUND;
    }
    bOk = fread(magic, 1, 4, fp) == 4 && memcmp(magic, "DFT1", 4) == 0
        && fread(&tmpl->nWidth, sizeof(unsigned short), 1, fp) == 1
        && fread(&tmpl->nHeight, sizeof(unsigned short), 1, fp) == 1;
    nPixels = (size_t)tmpl->nWidth * tmpl->nHeight;
    if (bOk)
    {
        tmpl->pDefects = (unsigned char*)malloc(nPixels > 0 ? nPixels : 1);
        bOk = tmpl->pDefects != NULL
            && fread(tmpl->pDefects, 1, nPixels, fp) == nPixels
            && fread(tmpl->coordinates, 1, DFT_COORD_BYTES, fp) == DFT_COORD_BYTES
            && fread(tmpl->comments, 1, DFT_COMMENT_BYTES, fp) == DFT_COMMENT_BYTES
            && fread(tmpl->fpdModeCoordinates, 1, DFT_COORD_BYTES, fp) == DFT_COORD_BYTES;
    }
    fclose(fp);
    if (!bOk)
    {
        free(tmpl->pDefects);
        free(tmpl);
        return FPD_ERR_INVALID_PARAMETER;
    }
    *ppHandle = tmpl;
    *pnWidth = tmpl->nWidth;
    *pnHeight = tmpl->nHeight;
    *ppDefectBuf = tmpl->pDefects;
    *ppCoordinateBuf = tmpl->coordinates;
    *ppCommentsBuf = tmpl->comments;
    *ppFpdModeCoordinateBuf = tmpl->fpdModeCoordinates;
    return FPD_OK;
}

int SaveDefectTemplateFile(void* pHandle)
{
    DefectTemplate* tmpl = (DefectTemplate*)pHandle;
    size_t nPixels;
    FILE* fp;
    int bOk;
    if (tmpl == NULL)
    {
        return FPD_ERR_INVALID_PARAMETER;
    }
    fp = fopen(tmpl->szPath, "wb");
    if (fp == NULL)
    {
        return FPD_ERR_FILE_NOT_FOUND;
    }
    nPixels = (size_t)tmpl->nWidth * tmpl->nHeight;
    bOk = fwrite("DFT1", 1, 4, fp) == 4
        && fwrite(&tmpl->nWidth, sizeof(unsigned short), 1, fp) == 1
        && fwrite(&tmpl->nHeight, sizeof(unsigned short), 1, fp) == 1
        && fwrite(tmpl->pDefects, 1, nPixels, fp) == nPixels
        && fwrite(tmpl->coordinates, 1, DFT_COORD_BYTES, fp) == DFT_COORD_BYTES
        && fwrite(tmpl->comments, 1, DFT_COMMENT_BYTES, fp) == DFT_COMMENT_BYTES
        && fwrite(tmpl->fpdModeCoordinates, 1, DFT_COORD_BYTES, fp) == DFT_COORD_BYTES;
    bOk = (fclose(fp) == 0) && bOk;
    return bOk ? FPD_OK : FPD_ERR_EXECUTE;
}

int CloseDefectTemplateFile(void* pHandle)
{
    DefectTemplate* tmpl = (DefectTemplate*)pHandle;
    if (tmpl == NULL)
    {
        return FPD_ERR_INVALID_PARAMETER;
    }
    free(tmpl->pDefects);
    free(tmpl);
    return FPD_OK;
}

/*
 * Tags as defect every pixel inside the dummy borders that lies more than 3 standard
 * deviations from the mean of that area. pnPointCount (if given) receives the count.
 */
int CalcDefectWithImageData(const unsigned short* pImageData, unsigned short nWidth, unsigned short nHeight,
                            unsigned short nDummyTop, unsigned short nDummyBottom, unsigned short nDummyLeft,
                            unsigned short nDummyRight, unsigned char* pDefectTags, void* pPoints, int* pnPointCount)
{
    double sum = 0.0;
    double sumSq = 0.0;
    double mean;
    double var;
    long n = 0;
    int nDefects = 0;
    int x;
    int y;

    (void)pPoints;
    if (pImageData == NULL || pDefectTags == NULL || nWidth == 0 || nHeight == 0
        || nDummyLeft + nDummyRight >= nWidth || nDummyTop + nDummyBottom >= nHeight)
    {
        return FPD_ERR_INVALID_PARAMETER;
    }
    memset(pDefectTags, 0, (size_t)nWidth * nHeight);
    for (y = nDummyTop; y < nHeight - nDummyBottom; y++)
    {
        for (x = nDummyLeft; x < nWidth - nDummyRight; x++)
        {
            double v = pImageData[(size_t)y * nWidth + x];
            sum += v;
            sumSq += v * v;
            n++;
        }
    }
    mean = sum / n;
    var = sumSq / n - mean * mean;
    for (y = nDummyTop; y < nHeight - nDummyBottom; y++)
    {
        for (x = nDummyLeft; x < nWidth - nDummyRight; x++)
        {
            double d = pImageData[(size_t)y * nWidth + x] - mean;
            if (d * d > 9.0 * var)
            {
                pDefectTags[(size_t)y * nWidth + x] = 1;
                nDefects++;
            }
        }
    }
    if (pnPointCount != NULL)
    {
        *pnPointCount = nDefects;
    }
    return FPD_OK;
}
