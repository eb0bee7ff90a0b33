/*
 * fpdsdk.h - plain stand-in for the detector SDK's native library (FpdSdk), which is a device
 * driver and cannot be had here. It keeps detectors in memory, answers from a settings file
 * and computes its images; see fpdsdk.c.
 *
 * The numbers below mirror the C# side, which defines them:
 *   004_iDetector/src/iDetector/SdkEnums.cs    (ErrorCode, Enm_AttrId, Enm_ConnectionState,
 *                                               Enm_Connect_State, SDKCommand, TELMENIA_VAR_TYPE, ...)
 *   004_iDetector/src/iDetector/SdkInterface.cs (structs, IMGSDK events, Srv_/Evt_FROM_, Attr_FROM_*)
 * Change them there first.
 */
#ifndef FPDSDK_H
#define FPDSDK_H

#ifdef __cplusplus
extern "C" {
#endif

#define FPD_MAX_STR_LEN 256         /* SdkInterface.MAX_STR_LEN */

/* ErrorCode */
#define FPD_OK                      0
#define FPD_PENDING                 1
#define FPD_ERR_EXECUTE             4
#define FPD_ERR_INTERNAL            5
#define FPD_ERR_INVALID_DETECTOR    6
#define FPD_ERR_INVALID_ATTR        7
#define FPD_ERR_FILE_NOT_FOUND      8
#define FPD_ERR_NOT_SUPPORTED       9
#define FPD_ERR_NOT_CONNECTED       10
#define FPD_ERR_PRODUCT_MISMATCH    23
#define FPD_ERR_NO_RESPONSE         24
#define FPD_ERR_SN_MISMATCH         33
#define FPD_ERR_DEVICE_NOT_FOUND    34
#define FPD_ERR_IS_OCCUPIED         35
#define FPD_ERR_INVALID_PARAMETER   36
#define FPD_ERR_FPD_BUSY            1007

/* Events (IMGSDK.EventEnum, SdkInterface.Evt_FROM_*, and the numbers DetPage handles) */
#define EVT_TASK_SUCCEED            4
#define EVT_TASK_FAILED             5
#define EVT_TASK_CANCELED           6
#define EVT_SET_SHOCK_TIME          7       /* NotifyEventsManager.EventId_SetShockTime */
#define EVT_HISTORY_IMAGE           9       /* LocalImagesVM: one uploaded history image */
#define EVT_WIFI_SCAN_LIST          13      /* WiFiPageVM: the scan list (XML) */
#define EVT_HISTORY_LIST            14      /* LocalImagesVM: the history list (XML) */
#define EVT_IMAGE                   1001
#define EVT_EXP_WINDOW              1005    /* the exposure window opens (nParam1 its length in ms) */
#define EVT_EXP_WINDOW_CLOSED       1006
#define EVT_SDK_INIT                3001
#define EVT_CONNECTION              3002
#define EVT_ATTRIB_CHANGED          3003
#define EVT_FROM_CMDOK              8001
#define EVT_FROM_CMDFAIL            8002
#define EVT_STITCH_DOWNLOAD_READY   4201    /* Enm_AcquireEvent.ACQ_EVT_DOWNLOAD_READY */
#define EVT_QUERY_IMAGE_ID          5704    /* EventCallbackIndex */
#define EVT_QUERY_LICENSE_DATA      5705
#define EVT_QUERY_CUSTOM_ROM        5706
#define EVT_MESSAGE_TRANSFER        7001    /* TelmeNiaCallbackEvent.IR_MESSAGE_TRANSFER */

/* IMGSDK.AttrChangeEnum */
#define ATTRCHANGE_CURSTATE         1

/* Event levels (Enm_EventLevel names none) */
#define EVT_LEVEL_INFO              0
#define EVT_LEVEL_ERROR             2

/* Enm_Connect_State (p1 of EVT_CONNECTION) */
#define CONN_OFFLINE                0
#define CONN_NORMAL                 3

/* Enm_ConnectionState (value of the ConnState attribute) */
#define CONNSTATE_BROKEN            0
#define CONNSTATE_FAILED            2
#define CONNSTATE_SWITCHED          4
#define CONNSTATE_PREPARED          6       /* CS_PREPARED: a calibration session is open */

/* Enm_DetectorState (value of the State attribute) */
#define STATE_OFFLINE               0
#define STATE_READY                 1
#define STATE_SLEEP                 2

/* Commands of Invoke (SDKCommand; the connect command MainWindow sends; Enm_InvokeAction;
   Srv_FROM_* of SdkInterface) */
#define CMD_CONNECT                 2
#define CMD_DISCONNECT              3
#define CMD_SET_CORRECT_OPTION      6       /* AcquirePage: the whole correction option word */
#define CMD_RAM_WRITE               8       /* DetectorAttrID */
#define CMD_RAM_READ                9
#define CMD_ROM_READ                10
#define CMD_ROM_WRITE               11
#define CMD_RESET                   12
#define CMD_UPLOAD_LOG              15
#define CMD_RECOVER_PARAM           16
#define CMD_DOWNLOAD_LICENSE        17
#define CMD_WR_SHOCK_THRESHOLD      23
#define CMD_READ_SHOCK_LOG          24
#define CMD_RESET_SHOCK_COUNTER     25
#define CMD_SET_TIME_SHOCK          26
#define CMD_GET_TIME_SHOCK          27
#define CMD_ENTER_SHIP_MODE         28
#define CMD_QUIT_SHIP_MODE          29
#define CMD_PREPARE_ACQ             1001    /* SDKCommand */
#define CMD_SINGLE_ACQ              1002
#define CMD_CLEAR                   1003
#define CMD_ACQUIRE                 1004
#define CMD_STOP_ACQ                1005
#define CMD_ACQ2                    1006
#define CMD_SEQUENCE_ACQ            1007
#define CMD_FREE_SEQUENCE_ACQ       1010
#define CMD_CALIBRATION_IMAGE_ACQ   1011
#define CMD_AEC_PRE_EXP             1016
#define CMD_INIT_DETECTOR           1017
#define CMD_UNINIT_DETECTOR         1018
#define CMD_ALLOW_OUT_EXP           1019
#define CMD_FORBID_OUT_EXP          1020
#define CMD_MANUAL_FLURO_IMAGE      1021
#define CMD_ENTER_AUTO_SWAP         1022
#define CMD_EXIT_AUTO_SWAP          1023
#define CMD_SLEEP                   1024
#define CMD_WAKEUP                  1025
#define CMD_POWER_OFF               1029
#define CMD_REVERSE_TRANSFER        1027
#define CMD_ABORT_TRANSFER          1028
#define CMD_UPGRADE_FIRMWARE        2008    /* DetCfgPage, FirmwareUpgradeExWnd */
#define CMD_READ_TEMPERATURE        2010
#define CMD_READ_HUMIDITY           2011
#define CMD_RD_SHOCK_THRESHOLD      2016
#define CMD_READ_BATTERY            2017
#define CMD_WIFI_READ_STATUS        2021    /* WiFiPageVM */
#define CMD_WIFI_SCAN               2022
#define CMD_WIFI_WRITE              2023
#define CMD_WIFI_READ               2024
#define CMD_QUERY_IMAGE_LIST        2026    /* LocalImagesVM */
#define CMD_UPLOAD_IMAGE_RANGE      2028
#define CMD_STOP_UPLOAD             2029
#define CMD_READ_HALL_SENSOR        2039
#define CMD_CLEAR_IMAGE_LIST        2040
#define CMD_DE_SELECT               3301    /* DetOpCode (DualEnergyWnd) */
#define CMD_DE_GEN_OFFSET           3302
#define CMD_DE_ACQ                  3303
#define CMD_DE_QUIT                 3304
#define CMD_QUERY_LAST_IMAGE_ID     3601    /* DetectorMethod (ImageRecoveryWnd) */
#define CMD_QUERY_LAST_IMAGE        3602
#define CMD_WRITE_LICENSE_DATA      3603
#define CMD_READ_LICENSE_DATA       3604
#define CMD_WRITE_CUSTOM_ROM        3605
#define CMD_READ_CUSTOM_ROM         3606
#define CMD_WIFI_READ_CHANNEL       4009
#define CMD_READ_VT_MAP             4101    /* BoardCmdDefine */
#define CMD_WRITE_VT_MAP            4102
#define CMD_READ_LAG_GHOST_MAP      4103
#define CMD_WRITE_LAG_GHOST_MAP     4104
#define CMD_SET_LOG_LEVEL           4901
#define CMD_STITCHING_START         7101    /* enm_Cmd (StitchingFlowWnd) */
#define CMD_STITCHING_ACQ_ONCE      7102
#define CMD_STITCHING_END           7103
#define CMD_STITCHING_RETRIEVE      7104
#define CMD_STITCHING_CLEAR         7105
#define CMD_READ_CRC_INFO           10001   /* Enm_WorkStatus.WS_ReadHwCorrectInfo */
#define CMD_SRV_FROM_READ           8001
#define CMD_SRV_FROM_WRITE          8002

/* TELMENIA_VAR_TYPE */
#define VT_INT                      0
#define VT_FLOAT                    1
#define VT_STRING                   2

/* Image tags (Enm_ImageTag) */
#define TAG_CURRENT_FRAME_NO        32770
#define TAG_CENTER_AVERAGE          32788   /* the centre-region average the calibration pages read */
#define TAG_ENERGY_INDEX            32794

/* Attribute IDs the library itself reads or sets (Enm_AttrId) */
#define ATTR_PROD_FULLWIDTH         101
#define ATTR_PROD_FULLHEIGHT        102
#define ATTR_PROD_PIXELSIZE         103
#define ATTR_PROD_GATESIZE          104
#define ATTR_PROD_AFECHSIZE         105
#define ATTR_PROD_GATETOPEDGE       106
#define ATTR_PROD_GATEBOTTOMEDGE    107
#define ATTR_CFG_PRODUCTNO          1001
#define ATTR_CFG_LOGLEVEL           1012
#define ATTR_CFG_RETRANSFER         1015
#define ATTR_UROM_MAINVERSION       2002
#define ATTR_UROM_READVERSION       2003
#define ATTR_UROM_MCUVERSION        2004
#define ATTR_UROM_DONGLEVERSION     2125
#define ATTR_UROM_SEQ_INTERVAL      2018
#define ATTR_UROM_SEQ_INTERVAL_HP   2129    /* the same in us */
#define ATTR_UROM_DYNAMICFLAG       2020
#define ATTR_UROM_EXPWINDOW         2025
#define ATTR_UROM_BINNINGMODE       2047
#define ATTR_UROM_SRCIP             2036    /* the factory ROM's rows are 1000 on (3036...) */
#define ATTR_UROM_SRCMAC            2037
#define ATTR_UROM_DESTIP            2039
#define ATTR_UROM_DESTMAC           2040
#define ATTR_UROM_EXPMODE           2050
#define ATTR_UROM_PRODUCTNO         2001
#define ATTR_UROM_TRIGGERMODE       2019
#define ATTR_UROM_SERIALNO          2062
#define ATTR_UROM_IMAGECHANNEL      2063    /* its protocol 2064 follows */
#define ATTR_UROM_FACMAPMETHOD      2126
#define ATTR_UROM_CONFIGCODE        2128
#define ATTR_UROM_SUBPRODUCTNO      2130
#define ATTR_UROM_IMAGE_ENERGY_TYPE 2131
#define ATTR_FROM_PRODUCTNO         3001
#define ATTR_FROM_SERIALNO          3002
#define ATTR_FROM_IMAGECHANNEL_W    8113    /* its protocol 8115 follows */
#define ATTR_FROM_FACMAPMETHOD      8160
#define ATTR_WIFI_CLIENT_SSID_B     4012    /* client n: SSID 4012 + 2n, key 4013 + 2n */
#define ATTR_WIFI_ENABLE            4500
#define ATTR_WIFI_AP_APMODEEN       4501
#define ATTR_WIFI_AP_SSID           4502
#define ATTR_WIFI_AP_FREQUENCY      4505
#define ATTR_WIFI_AP_COUNTRY        4506
#define ATTR_WIFI_AP_CHANNEL        4508
#define ATTR_WIFI_CLIENT_LISTNUM    4510
#define ATTR_WIFI_CLIENT_CURSEL     4512
#define ATTR_WIFI_AP_LETTERS        4513
#define ATTR_WIFI_AP_TXPOWER        4515
#define ATTR_WIFISTATU_LINKEDAP     4600
#define ATTR_WIFISTATU_BAND         4601
#define ATTR_WIFISTATU_SIGNAL       4602
#define ATTR_WIFISTATU_QUALITY      4603
#define ATTR_WIFISTATU_TXPOWER      4604
#define ATTR_WORKDIR                5001
#define ATTR_STATE                  5002
#define ATTR_CONNSTATE              5003
#define ATTR_AUTHORITY              5004
#define ATTR_FSMSTATE               5005
#define ATTR_CURRENTTASK            5006
#define ATTR_WIDTH                  5009
#define ATTR_HEIGHT                 5010
#define ATTR_CURRENT_CORRECT_OPTION 5012
#define ATTR_FW_UPDATE_PROGRESS     5014
#define ATTR_RD_T1                  5017
#define ATTR_RD_T2                  5018
#define ATTR_RD_HUMIDITY            5019
#define ATTR_RD_RISK_A              5020    /* A, B, C, B2A, C2B, D2C: 5020..5025 */
#define ATTR_HALL_SENSOR            5026
#define ATTR_BATTERY_REMAINING      5037
#define ATTR_BATTERY_CHARGING       5038
#define ATTR_BATTERY_EXIST          5039
#define ATTR_BATTERY_EXTPOWER       5040
#define ATTR_DE_OFFSET_EXIST        5042
#define ATTR_DE_OFFSET_HOURS        5043
#define ATTR_DE_OFFSET_EXPWINDOW    5044

typedef struct
{
    int nVal;
    float fVal;
    char strVal[FPD_MAX_STR_LEN];
} TelmeNiaVariantValue;

typedef struct
{
    int vt;
    TelmeNiaVariantValue val;
} TelmeNiaVariant;

typedef struct
{
    int nMapKey;
    TelmeNiaVariant varMapVal;
} TelmeNiaVariantMapItem;

typedef struct
{
    unsigned int uBytes;
    void* pData;
} TelmeNiaBlock;

typedef struct
{
    int pt;
    TelmeNiaVariant var;
    TelmeNiaBlock blc;
} TelmeNiaCmdParam;

typedef struct
{
    int nWidth;
    int nHeight;
    int nBytesPerPixel;
    void* pData;
    int nParamCount;
    TelmeNiaVariantMapItem* pParams;
} TelmeNiaImage;

typedef struct
{
    int nAttrID;
    int nDataType;
    int bIsEnum;
    int bIsWritable;
    int bIsConfigItem;
    float fMinValue;
    float fMaxValue;
    int eValidator;
    char strName[64];
    char strDisplayName[64];
    char strDescription[FPD_MAX_STR_LEN];
    char strUnit[16];
    char strEnumTypeName[64];
} AttrInfo;

typedef struct
{
    int nVal;
    char strName[64];
} EnumItem;

typedef struct
{
    int nErrorCode;
    char strName[64];
    char strDescription[FPD_MAX_STR_LEN];
} ErrorInfo;

typedef struct
{
    int nProdNo;
    char strProdName[64];
} ProdInfo;

typedef struct
{
    int nProdNo;
    char strProdName[64];
    int nFullWidth;
    int nFullHeight;
    int nPhysicalPixelSize;
    int nGateSize;
    int nGateEdge;
    int nAfeChSize;
} ProdInfoEx;

typedef struct
{
    char strSN[64];
    char strIP[64];
    int nProdNo;
} DetectorProfile;

typedef void (*FnCallback)(int nDetectorID, int nEventID, int nEventLevel, const char* pszMsg,
                           int nParam1, int nParam2, int nPtrParamLen, void* pParam);
typedef void (*FnScanResult)(int nCount, DetectorProfile* pProfiles);

int Create(const char* pszWorkDir, FnCallback fpCallback, int* pnDetectorID);
int Destroy(int nDetectorID);
int GetSdkVersion(char* pszVersion);
int ScanOnce(FnScanResult fpCallback);
int Invoke(int nDetectorID, int nCommandID, const TelmeNiaCmdParam* pars, int nParCount);
int Abort(int nDetectorID);
int EnablePullImage(int nDetectorID, int nEnable);
int MonitorImage(int nDetectorID, int nEnable);
int SetAttr(int nDetectorID, int nAttrID, const TelmeNiaVariant* pVar);
int GetAttr(int nDetectorID, int nAttrID, TelmeNiaVariant* pVar);
int GetAttrInfo(int nDetectorID, int nAttrID, AttrInfo* pInfo);
int GetAttrsCount(int nDetectorID, int* pnCount);
int GetAttrIDList(int nDetectorID, int* pnAttrIDs, int nCount);
int GetEnumItemsCount(const char* pszEnumTypeName, int* pnCount);
int GetEnumItemList(const char* pszEnumTypeName, EnumItem* pItems, int nCount);
int GetAuthority(int* pnAuthority);
int GetErrInfo(int nErrorCode, ErrorInfo* pInfo);
int GetProdCount(int* pnCount);
int GetProdList(ProdInfo* pProdList, int nCount);
int GetProdInfoEx(int nProdNo, ProdInfoEx* pInfo);
int OpenDefectTemplateFile(const char* pszFilePath, void** ppHandle, unsigned short* pnWidth, unsigned short* pnHeight,
                           void** ppDefectBuf, void** ppCoordinateBuf, void** ppCommentsBuf, void** ppFpdModeCoordinateBuf);
int SaveDefectTemplateFile(void* pHandle);
int CloseDefectTemplateFile(void* pHandle);
int CalcDefectWithImageData(const unsigned short* pImageData, unsigned short nWidth, unsigned short nHeight,
                            unsigned short nDummyTop, unsigned short nDummyBottom, unsigned short nDummyLeft,
                            unsigned short nDummyRight, unsigned char* pDefectTags, void* pPoints, int* pnPointCount);

#ifdef __cplusplus
}
#endif

#endif
