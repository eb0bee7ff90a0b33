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
#define EVT_IMAGE                   1001
#define EVT_SDK_INIT                3001
#define EVT_CONNECTION              3002
#define EVT_ATTRIB_CHANGED          3003
#define EVT_FROM_CMDOK              8001
#define EVT_FROM_CMDFAIL            8002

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

/* Enm_DetectorState (value of the State attribute) */
#define STATE_OFFLINE               0
#define STATE_READY                 1

/* Commands of Invoke (SDKCommand; the connect command MainWindow sends; Enm_InvokeAction;
   Srv_FROM_* of SdkInterface) */
#define CMD_CONNECT                 2
#define CMD_DISCONNECT              3
#define CMD_SINGLE_ACQ              1002
#define CMD_ACQUIRE                 1004
#define CMD_STOP_ACQ                1005
#define CMD_SET_LOG_LEVEL           4901
#define CMD_SRV_FROM_READ           8001
#define CMD_SRV_FROM_WRITE          8002

/* TELMENIA_VAR_TYPE */
#define VT_INT                      0
#define VT_FLOAT                    1
#define VT_STRING                   2

/* Image tags (Enm_ImageTag) */
#define TAG_CURRENT_FRAME_NO        32770
#define TAG_ENERGY_INDEX            32794

/* Attribute IDs the library itself reads or sets (Enm_AttrId) */
#define ATTR_PROD_FULLWIDTH         101
#define ATTR_PROD_FULLHEIGHT        102
#define ATTR_PROD_PIXELSIZE         103
#define ATTR_CFG_PRODUCTNO          1001
#define ATTR_CFG_LOGLEVEL           1012
#define ATTR_UROM_PRODUCTNO         2001
#define ATTR_UROM_SERIALNO          2062
#define ATTR_FROM_PRODUCTNO         3001
#define ATTR_WORKDIR                5001
#define ATTR_STATE                  5002
#define ATTR_CONNSTATE              5003
#define ATTR_AUTHORITY              5004
#define ATTR_CURRENTTASK            5006
#define ATTR_WIDTH                  5009
#define ATTR_HEIGHT                 5010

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
