/*
 * fpdsdk_calib.c - the calibration commands of the detector SDK stand-in (fpdsdk.c includes
 * this file, so it shares its tables, detectors and helpers). Plain stand-in for the device's
 * calibration: see fpdsdk.c.
 *
 * What it does:
 * - An init command opens a calibration session (gain, defect, grid, lag, optimize); while it is
 *   open, the acquisition commands, the dark acquisition and the image selection are answered
 *   here with frames it computes (event 6601, tags: frame number, energy index, centre-region
 *   average). A frame is dark + dose x pixel sensitivity: the dark level has a fixed pattern,
 *   a little noise per frame and a few hot pixels; a few pixels are dead (no sensitivity); dark
 *   frames right after an exposure keep a decaying residual (lag). The dose (grey above dark) is
 *   the settings file's [Xray] Dose (default 10000). A frame is reported once per energy of the
 *   image energy type, as an acquisition sends them.
 * - A dynamic session (exposure mode >= 128) streams frames on the start command (1004) until the
 *   selected frames are in, a stop or an abort; the selection counts the valid frames
 *   (Attr_GainValidFrames, Attr_DefectValidFrames, Attr_LagValidFrames). A selection of a group
 *   (3005) counts light frames up to half the group, streams on uncounted until the X-rays go off
 *   (1010), then counts the dark rest.
 * - A grid session answers each exposure with the X-ray ready message (4, nParam1 5107).
 * - A defect selection (streamed or static) keeps its frames as <workdir>/DefectTemp/<n>.raw
 *   (uint16, n counted over the groups); the Load File command reads such a frame back from the
 *   folder it is given.
 * - The offset command takes CAL_FRAMES dark frames (reported as 6601) and ends with event 5301.
 *   The dark-image defect page's collection streams dark frames as plain images (1001), as do the
 *   optimize pages' acquisitions.
 * - Generate writes the templates into <workdir>/Correct/<subset>/ from the frames it made:
 *   offset_WxH.off (mean dark frame, uint16), gain_WxH.gn (float: mean response / pixel
 *   response), grid_WxH.grd (float: pixel response / mean response), lag_WxH_matrix.lag (float:
 *   residual / response), each after the 1024-byte header of CalibFileHeaders.cs (byte order
 *   0x4949, creation time, file type; the lag from the frame that follows the light frames, as the
 *   residual decays); defect_WxH.dft in the defect template format of
 *   fpdsdk.c (pixels whose response or dark level is outside the limits; from groups of light
 *   and dark frames the gain too, as the gain&defect page takes both). A factory init makes
 *   gain_WxH_b<binning>_p<PGA>.fac.gn and factory_defect_WxH_b<binning>_p<PGA>.dft (without
 *   _b_p in the compatible mode or with Cfg_Calib_FactoryInSubset 1; in Correct/Default), as the
 *   pages look for them.
 * - The detector's correction file store is <workdir>/FpdStore/: download copies a file there
 *   (<type>_<index>.bin, and <type>_<index>.txt: the PGA, binning and zoom it was downloaded at,
 *   then its description), upload copies it back, select marks the active index of a type, list
 *   answers an HWCalibrationFileList (events 3501 and 6701), each file at its .txt's mode. The .icfg
 *   package (type 14) must carry the package header.
 * - Subsets: select sets Attr_CurrentSubset; the mode download stores a mode of the detector's
 *   application mode list (from the Attr_AcqParam_*_W attributes, a disabled zoom as 1); the
 *   subset status answers the list (event 18): the stored modes, else the work dir's
 *   ApplicationMode.ini or ApplicationMode.xml; the mode download and the subset switch write the
 *   list to the work dir's ApplicationMode.xml where it has one; the mode edit commands set PGA,
 *   binning and frame interval, and so does the subset switch (7) from the subset's mode in that
 *   list (with its zoom and exposure mode); the first connect switches to the default subset
 *   (and writes the list). The switch, the mode edit and the correction update set the template
 *   validity attributes (1 valid, 0 absent) from the files in Correct/<subset>.
 * - The offset method (3412) puts its offset bit into the correction option.
 * - While a session is open, Attr_ConnState reads CS_PREPARED (6).
 * The session ends with the correction update after generate, the lag exit, the optimize pages'
 * restore, the end of the dark collection, or an abort (Cancel).
 * Every command answers "pending" and ends with task succeeded (4) / failed (5) / canceled (6),
 * nParam1 the command; generate and the lag write answer at once with their result, and the
 * dark collection answers 0, as the pages take it. Registration and the energy parameters are
 * refused (9) by products with one energy.
 */
#include <sys/stat.h>
#include <time.h>

/* Commands (the C# member that sends each) */
#define CAL_SET_SUBSET          7       /* EM_DETECTOR_FUNC.DETECTOR_FUNC_SET_SUBSET, SDK_INTERFACE.SDK_SW_SWITCH_SUBSET */
#define CAL_PREP_ACQ            1001    /* DetectorCmdID.CMD_Dtor_PrepAcq (0x3e9 of the static page) */
#define CAL_SINGLE_ACQ          1002    /* SDKCommand.SingleAcq (0x3ea) */
#define CAL_CLEAR_ACQ           1003    /* SDKCommand.Clear (0x3eb) */
#define CAL_START_ACQ           1004    /* DetectorCmdID.CMD_Dtor_StartAcq (0x3ec) */
#define CAL_STOP_ACQ            1005    /* SDKCommand.StopAcq */
#define CAL_ACQ_DARK            1010    /* Enm_Operation.OPT_ACQUIRE_DARK */
#define CAL_DUAL_ACQ            1026    /* the static page's dual-energy acquisition (0x402) */
#define CAL_AEC_ACQ             3023    /* the static page's acquisition of product 45 (0xbcf) */
#define CAL_PREP_ACQ2           3030    /* the static page's acquisition of products 61, 98, 109 (0xbd6) */
#define CAL_INIT_GAIN           3002    /* Enm_DetectorFunMap.enm_Fun_Map_InitGain2, Enm_Operation.OPT_CAL_GAIN */
#define CAL_SELECT_GAIN         3004    /* Enm_DetectorFunMap.enm_Fun_Map_SelectImage */
#define CAL_SELECT_LIST         3005    /* Enm_Operation.OPT_SELECT_IMAGELIST */
#define CAL_INIT_DEFECT         3007    /* Enm_MsgID.AppMsg_Msg2UI_CorrectDefect */
#define CAL_SELECT_DEFECT       3009    /* Enm_MsgID.AppMsg_Msg2UI_CorrectDefectSetNo */
#define CAL_INIT_GAIN_DARK      3036    /* Enm_Operation.OPT_CAL_GAIN_DARK */
#define CAL_INIT_FAC_GAIN       4008    /* Enm_DetectorFunMap.enm_Fun_Map_InitFactoryGain */
#define CAL_INIT_FAC_DEFECT     4010    /* Enm_MsgID.AppMsg_Msg2UI_CorrectDefectFactory */
#define CAL_OPT_INIT            3107    /* CmdID.CmdID_InitAcqCalib, PROXY_TYPE.PROXY_MothproofCalibrationInit */
#define CAL_OPT_SELECT          3108    /* CmdID.CmdID_SelectIndexImage, PROXY_TYPE.PROXY_SELECT_IMAGE */
#define CAL_OPT_SELECT_GROUP    3109    /* CmdID.CmdID_SelectGroupImage */
#define CAL_OPT_RESTORE         3113    /* CmdID.CmdID_RestorePreparePowerOnStage */
#define CAL_OPT_CANCEL_WINDOW   3116    /* CmdID.CmdID_CancelExpWindow */
#define CAL_OPT_CREATE          3117    /* CmdID.CmdID_CreatTemplate (gain and defect) */
#define CAL_OPT_GEN_DEFECT      3118    /* CmdID.CmdID_GenDefect */
#define CAL_CREATE_REGISTRATION 3119    /* CmdID.CmdID_CreateRegistration */
#define CAL_CANCEL_WINDOW       3406    /* DetectorCmdID.CMD_Dtor_CancelExpWindowTimer */
#define CAL_UPDATE_CORRECT      3407    /* DetectorCmdID.CMD_Corr_UpdateCorrect */
#define CAL_GEN_GAIN            3409    /* DetectorCmdID.CMD_Corr_GenerateGain */
#define CAL_GEN_DEFECT          3410    /* DetectorCmdID.CMD_Corr_GenerateDefect */
#define CAL_GEN_GRID            3411    /* DetectorCmdID.CMD_Corr4_GenerateGrid */
#define CAL_SET_OFFSET_METHOD   3412    /* Enm_DetectorFunMap.enm_Fun_Map_SetTempOffsetMethod */
#define CAL_DOWNLOAD            3701    /* EM_DETECTOR_FUNC.DETECTOR_FUNC_DOWNLOAD_TEMPLATES, SDK_INTERFACE.SDK_DOWNLOAD_FILE,
                                           DetectorCmdID.CMD_Corr_DownloadCalibFile, CmdID.CmdID_DownloadFile */
#define CAL_UPLOAD              3702    /* EM_DETECTOR_FUNC.DETECTOR_FUNC_UPLOAD_CORRECTION_FILE, SDK_INTERFACE.SDK_UPLOAD_FILE */
#define CAL_LIST                3703    /* EM_DETECTOR_FUNC.DETECTOR_FUNC_GET_CORRECTION_FILELIST, SDK_INTERFACE.SDK_GET_TEMPLATE_FILE_LIST */
#define CAL_ACTIVATE            3704    /* EM_DETECTOR_FUNC.DETECTOR_FUNC_ACTIVITE_CORRECTION_FILE, SDK_INTERFACE.SDK_ACTIVATE_FILE */
#define CAL_HW_OFFSET           3705    /* EM_DETECTOR_FUNC.DETECTOR_FUNC_UPDATE_OFFSET, SDK_INTERFACE.SDK_UPDATE_HW_OFFSET_TEMPLATE */
#define CAL_FREQ_COEFF          3706    /* EM_DETECTOR_FUNC.DETECTOR_FUNC_UPDATE_FREQCOEFF, SDK_INTERFACE.SDK_HW_AEC_UPDATE_FREQ_COEFF */
#define CAL_EXPODYN_RECOVERY    3707    /* EM_DETECTOR_FUNC.DETECTOR_FUNC_EXPODYNAMIC_RECOVERY */
#define CAL_CREATE_OFFSET       5005    /* Enm_InvokeActionCode.ICode_Correct_CreateOfstWithDynDefs */
#define CAL_LOAD_DEFECT_FILE    5302    /* AttrID.FPD_ATTR_ID_LOAD_TEMPORARY_DEFECT_FILE (folder, index) */
#define CAL_INIT_GRID           5101    /* Enm_MsgID.AppMsg_Msg2UI_CorrectGrid */
#define CAL_LAG_ENTRY           5205    /* Enm_Operation.Opt_Calib_LagEntry */
#define CAL_LAG_ACQ             5206    /* Enm_Operation.Opt_Calib_LagAcq */
#define CAL_LAG_STOP            5207    /* Enm_Operation.Opt_Calib_LagStop */
#define CAL_LAG_WRITE           5208    /* Enm_Operation.Opt_Calib_LagWrite */
#define CAL_LAG_EXIT            5209    /* Enm_Operation.Opt_Calib_LagExit */
#define CAL_MULTI_ENERGY_PARAMS 5210    /* Enm_Operation.Opt_MultiEnergy_WriteParams */
#define CAL_AP_DOWNLOAD         4801    /* Enm_IDetOp.EN_AP_DOWNLOAD (slot, valid): a mode of the list, from Attr_AcqParam_*_W */
#define CAL_EDIT_MODE           5603    /* EnumCb.CB_SETFOCALSPOT (PGA, binning, interval) */
#define CAL_EDIT_SEQ_MODE       5604    /* EnumCb.CB_SEQMODESETPARAM (energy, PGA, binning, interval) */
#define CAL_OPT_ACQ             6202    /* PROXY_TYPE.PROXY_ACQUIRE_IMAGE */
#define CAL_OPT_ACQ_GAINDEFECT  6203    /* PROXY_TYPE.PROXY_ACQUIRE_GAINPLUSDEFECT_SOFTWARE */
#define CAL_HW_AEC_TEMPLATE     6506    /* SDK_INTERFACE.SDK_UPDATE_HW_AEC_TEMPLATE */
#define CAL_TFT_TEMPLATE        6507    /* SDK_INTERFACE.SDK_GEN_TFT_TEMPLATE */
#define CAL_SUBSET_STATUS       6509    /* SDK_INTERFACE.SDK_GET_SUBSET_STATUS */
#define CAL_DARK_OPTION         6901    /* SdkCallbackEventType.SdkCallbackEventCalibOpProcess (correct option) */
#define CAL_DARK_COLLECT        6904    /* SdkCallbackEventType.SdkCallbackEventStartCollectOffsetImage */
#define CAL_DARK_STOP           6905    /* SdkCallbackEventType.SdkCallbackEventStopCollect */
#define CAL_DARK_STOP_READY     6906    /* SdkCallbackEventType.SdkCallbackEventStopCollectReady */
#define CAL_DARK_DOWNLOAD       6908    /* SdkCallbackEventType.SdkCallbackEventDownloadSoftwareStart */

/* Events */
#define EVT_EXP_WINDOW_STOP     1008    /* SDK_Callback_Events.EVT_Dtor_StopExpWindowTimer */
#define EVT_CONN_OK             5401    /* Enm_SdkEvent_Level1.Enm_SdkEvLevel1_ConnectionOK */
#define EVT_CONN_BREAK          5402    /* Enm_SdkEvent_Level1.Enm_SdkEvLevel1_ConnectionBreak */
#define EVT_CALIB_IMAGE         6601    /* SDK_Callback_Events.EVT_Dtor_ObtainCalibrationImage */
#define EVT_PROGRESS            5301    /* Enm_SdkEventID.EID_Notify_Progress */
#define EVT_FILE_LIST           3501    /* DetectorEvent.INVOKE_EVENT_GET_CORRECTION_FILE_LIST */
#define EVT_HW_TEMPLATE_LIST    6701    /* SDK_EVENT.ENM_HW_TEMPLATE_LIST */
#define EVT_MODE_LIST           18      /* the application mode list the static mode page reads */
#define EVT_DARK_ERROR          6902    /* SdkCallbackEventType.SdkCallbackEventError */
#define EVT_DARK_WARNING        6903    /* SdkCallbackEventType.SdkCallbackEventWarning */
#define CAL_DARK_DOWNLOADED     6907    /* SdkCallbackEventType.SdkCallbackEventDownloadSoftware (nParam1 of its report) */

/* Attributes (Enm_AttrId) */
#define ATTR_UROM_SEQINTERVAL   2018
#define ATTR_UROM_PGA           2030
#define ATTR_UROM_HWOFFSETTYPE  2045
#define ATTR_UROM_BINNING       2047
#define ATTR_UROM_EXPMODE       2050
#define ATTR_UROM_ZOOM          2014
#define ATTR_UROM_SEQINTERVAL_HP 2129
#define ATTR_UROM_ENERGYTYPE    2131
#define ATTR_UROM_ENERGYTYPE_W  2569
#define ATTR_CURRENTSUBSET      5011
#define ATTR_ACQ_MODE_W         5201    /* Attr_AcqParam_Mode_W; Binning_W ... NumberOfFramesDiscarded..._W follow */
#define ATTR_ACQ_SEQINTERVAL_HP_W 5209
#define ATTR_CORRECTOPTION      5012
#define ATTR_CFG_DEFAULTSUBSET  1002
#define ATTR_CFG_GAIN_COMPATIBLE 1004   /* Cfg_Calib_GenGainWithCompatibleMode */
#define ATTR_CFG_FAC_IN_SUBSET  1005    /* Cfg_Calib_FactoryInSubset */
#define ATTR_CFG_FAC_GAINPOINTS 1006    /* Cfg_Calib_GainPoints_FactoryMode; _I follows */
#define ATTR_OFFSET_TOTAL       5027
#define ATTR_GAIN_TOTAL         5029
#define ATTR_GAIN_VALID         5030
#define ATTR_DEFECT_TOTAL       5032
#define ATTR_DEFECT_VALID       5033
#define ATTR_LAG_TOTAL          5035
#define ATTR_LAG_VALID          5036
#define ATTR_MULTIGAIN_POINTS   5041

#define CORRECT_OFFSET          0x10000 /* Enm_CorrectOption */
#define CORRECT_GAIN            0x40000
#define CORRECT_DEFECT          0x100000
#define FILE_TYPE_EXT_CONFIG    14      /* Enm_FileTypes.FILE_TYPE_EXT_CONFIG: the .icfg package */

#define CAL_OFFSET_BITS         0x30003 /* offset bits: software pre 0x10000, post 0x20000; hardware pre 0x1, post 0x2 */
#define CAL_XRAY_READY          5107    /* Enm_MsgID.AppMsg_Msg2UI_XrayReady (nParam1 of 4) */
#define ATTR_OFFSET_VALIDITY    5028
#define ATTR_GAIN_VALIDITY      5031
#define ATTR_DEFECT_VALIDITY    5034
#define CAL_ERR_CANCELED        11      /* Enm_DeviceErrorCode.EDC_OP_CANCEL */
#define CAL_FRAMES              4       /* frames of each template the detector asks for */
#define CAL_STREAM_LIMIT        2000    /* a stream nobody stops ends after this many frames */
#define CAL_FRAME_MS            30
#define CAL_DARK_BASE           1000
#define CAL_HOT_GREY            4000
#define CAL_DFT_COORD_BYTES     16      /* the defect template's parts, as fpdsdk.c reads them */
#define CAL_DFT_COMMENT_BYTES   256

enum { CAL_NONE, CAL_GAIN, CAL_DEFECT, CAL_GRID, CAL_LAG, CAL_OPT };

typedef struct
{
    int nDetID;             /* the detector this state belongs to (slots are reused) */
    int nKind;
    int bFactory;
    int nWidth;
    int nHeight;
    unsigned int* pPending; /* exposed frames not selected yet */
    int nPending;
    unsigned int* pBright;  /* selected exposed frames */
    int nBright;
    unsigned int* pDark;    /* dark frames */
    int nDark;
    int nGroups;
    int nImageEvent;        /* the event its frames come with */
    int nFrameNo;
    int nSinceBright;       /* dark frames since the last exposure (lag residual) */
    /* the running stream (dynamic acquisition, lag, dark collection) */
    int bStreaming;
    int bStreamDark;
    int bStop;
    int nSelectLeft;        /* frames still to select, -1 when not selecting */
    int nDarkPart;          /* of these, the dark ones (light frames are counted only above it) */
    int bJoinable;          /* a single exposure running: a selection turns it into a sequence */
    int nValidAttr;         /* the valid-frame attribute the selection counts */
    int nAcks[4];           /* commands answered by the stream at its next frame */
    int nAckCount;
    int nArgs[4];           /* integer arguments of the running command */
    char szArg[MAX_PATH_LEN];
    char szArg2[FPD_MAX_STR_LEN];
} CalibState;

static CalibState g_calib[MAX_DETECTORS];

/* Caller holds g_lock. */
static CalibState* CalibOf(Detector* det)
{
    CalibState* cs = &g_calib[det - g_dets];
    int i;
    if (cs->nDetID != det->nID)
    {
        free(cs->pPending);
        free(cs->pBright);
        free(cs->pDark);
        memset(cs, 0, sizeof(CalibState));
        cs->nDetID = det->nID;
        cs->nSelectLeft = -1;
        cs->nSinceBright = 1000;
        /* the frames the detector asks for: pages divide by these */
        SetInt(det, ATTR_OFFSET_TOTAL, CAL_FRAMES);
        /* gain and defect: the dynamic pages take 3 groups of half light, half dark frames */
        SetInt(det, ATTR_GAIN_TOTAL, 3 * CAL_FRAMES);
        SetInt(det, ATTR_DEFECT_TOTAL, 3 * CAL_FRAMES);
        SetInt(det, ATTR_LAG_TOTAL, CAL_FRAMES);
        SetInt(det, ATTR_MULTIGAIN_POINTS, 1);
        /* the gain page's factory mode divides by its gain points: one where config.ini gives none */
        for (i = ATTR_CFG_FAC_GAINPOINTS; i <= ATTR_CFG_FAC_GAINPOINTS + 1; i++)
        {
            if (GetInt(det, i) == 0)
            {
                SetInt(det, i, 1);
            }
        }
    }
    return cs;
}

/* A calibration session is open: Attr_ConnState reads CS_PREPARED (an abort ends it). Caller
   holds g_lock. */
static int CalibOpen(Detector* det)
{
    CalibState* cs = &g_calib[det - g_dets];
    return cs->nDetID == det->nID && cs->nKind != CAL_NONE && !(det->bAbort && !det->bBusy);
}

/* Products with more than one energy per exposure (the dual-energy products the pages name). */
static int HasMultiEnergy(Detector* det)
{
    int nProd = GetInt(det, ATTR_UROM_PRODUCTNO);
    return nProd == 24 || nProd == 42 || nProd == 53 || nProd == 173 || nProd == 174;
}

/* ---------- frames ---------- */

static double CalibDose(void)
{
    char value[64];
    return IniGet(SettingsPath(), "Xray", "Dose", value, sizeof(value)) ? atof(value) : 10000.0;
}

static int IsHot(int x, int y)
{
    return (x * 31 + y * 17) % 4099 == 0;
}

static double Sensitivity(int x, int y)
{
    return (x * 17 + y * 31) % 4099 == 0 ? 0.0 : 0.9 + 0.2 * ((x * 3 + y * 5) % 100) / 100.0;
}

static int DarkLevel(int x, int y, int nFrame)
{
    unsigned int h = (unsigned int)(x * 73856093) ^ (unsigned int)(y * 19349663) ^ (unsigned int)(nFrame * 83492791);
    return (IsHot(x, y) ? CAL_HOT_GREY : CAL_DARK_BASE + (x * 7 + y * 13) % 64) + (int)(h % 9) - 4;
}

/* Caller holds g_lock. */
static int EnsureBuffers(Detector* det, CalibState* cs)
{
    int nWidth = GetInt(det, ATTR_WIDTH);
    int nHeight = GetInt(det, ATTR_HEIGHT);
    size_t n = (size_t)nWidth * nHeight;
    if (nWidth <= 0 || nHeight <= 0)
    {
        return 0;
    }
    if (cs->pPending == NULL || cs->nWidth != nWidth || cs->nHeight != nHeight)
    {
        free(cs->pPending);
        free(cs->pBright);
        free(cs->pDark);
        cs->pPending = (unsigned int*)calloc(n, sizeof(unsigned int));
        cs->pBright = (unsigned int*)calloc(n, sizeof(unsigned int));
        cs->pDark = (unsigned int*)calloc(n, sizeof(unsigned int));
        cs->nWidth = nWidth;
        cs->nHeight = nHeight;
        cs->nPending = cs->nBright = cs->nDark = 0;
    }
    return cs->pPending != NULL && cs->pBright != NULL && cs->pDark != NULL;
}

/* Caller holds g_lock. */
static void ClearSums(CalibState* cs)
{
    size_t n = (size_t)cs->nWidth * cs->nHeight;
    if (cs->pPending != NULL)
    {
        memset(cs->pPending, 0, n * sizeof(unsigned int));
        memset(cs->pBright, 0, n * sizeof(unsigned int));
        memset(cs->pDark, 0, n * sizeof(unsigned int));
    }
    cs->nPending = cs->nBright = cs->nDark = cs->nGroups = 0;
    cs->nSinceBright = 1000;
}

/*
 * Makes one frame (dark when dose is 0), adds it to sum (if any) and reports it with event
 * nEventID (none when 0). Called without g_lock; the buffers stay while the task runs.
 */
static void MakeFrame(Detector* det, CalibState* cs, double dose, unsigned int* sum, int nEventID, const char* pszSave)
{
    unsigned short* pixels;
    double residual;
    double center = 0.0;
    long nCenter = 0;
    int nFrameNo;
    int nEnergies;
    int nID;
    int i;
    int x;
    int y;
    FnCallback cb;

    pthread_mutex_lock(&g_lock);
    nID = det->nID;
    cb = det->fpCallback;
    nFrameNo = ++cs->nFrameNo;
    nEnergies = GetInt(det, ATTR_UROM_ENERGYTYPE);
    /* a dark frame right after an exposure keeps 2 % of it, halved each frame */
    residual = dose > 0.0 || cs->nSinceBright > 30 ? 0.0 : CalibDose() * 0.02 / (1 << cs->nSinceBright);
    cs->nSinceBright = dose > 0.0 ? 0 : cs->nSinceBright + 1;
    pthread_mutex_unlock(&g_lock);

    pixels = (unsigned short*)malloc((size_t)cs->nWidth * cs->nHeight * sizeof(unsigned short));
    if (pixels == NULL)
    {
        return;
    }
    for (y = 0; y < cs->nHeight; y++)
    {
        for (x = 0; x < cs->nWidth; x++)
        {
            double v = DarkLevel(x, y, nFrameNo) + (dose + residual) * Sensitivity(x, y);
            size_t i = (size_t)y * cs->nWidth + x;
            pixels[i] = (unsigned short)(v > 65535.0 ? 65535.0 : v);
            if (sum != NULL)
            {
                sum[i] += pixels[i];
            }
            if (abs(2 * x - cs->nWidth) <= cs->nWidth / 5 && abs(2 * y - cs->nHeight) <= cs->nHeight / 5)
            {
                center += pixels[i];
                nCenter++;
            }
        }
    }
    if (pszSave != NULL)
    {
        FILE* fp = fopen(pszSave, "wb");
        if (fp != NULL)
        {
            fwrite(pixels, sizeof(unsigned short), (size_t)cs->nWidth * cs->nHeight, fp);
            fclose(fp);
        }
    }
    /* one report per energy of the image energy type (at least one), as an acquisition sends
       them: the static pages take an exposure's grey at its last energy */
    for (i = 0; nEventID != 0 && i < 8; i++)
    {
        if (HasEnergy(nEnergies, i))
        {
            NotifyImage(cb, nID, nEventID, "Calibration image", pixels, cs->nWidth, cs->nHeight, nFrameNo, i + 1,
                        nCenter > 0 ? (int)(center / nCenter + 0.5) : 0);
        }
    }
    free(pixels);
}

/* <workdir>/DefectTemp/<n>.raw, where a defect selection keeps its frames (making the folder). */
static void DefectTempPath(Detector* det, int nIndex, char* path, size_t size)
{
    snprintf(path, size, "%s/DefectTemp", det->szWorkDir);
    mkdir(path, 0777);
    snprintf(path, size, "%s/DefectTemp/%d.raw", det->szWorkDir, nIndex);
}

/* Keeps a selected exposure (one frame in its sum) as the stream keeps its frames. */
static void KeepDefectFrame(Detector* det, CalibState* cs, int nIndex)
{
    char path[MAX_PATH_LEN + 32];
    size_t n = (size_t)cs->nWidth * cs->nHeight;
    unsigned short* pixels = (unsigned short*)malloc(n * sizeof(unsigned short));
    FILE* fp;
    size_t i;
    DefectTempPath(det, nIndex, path, sizeof(path));
    fp = pixels != NULL ? fopen(path, "wb") : NULL;
    if (fp != NULL)
    {
        for (i = 0; i < n; i++)
        {
            pixels[i] = (unsigned short)cs->pPending[i];
        }
        fwrite(pixels, sizeof(unsigned short), n, fp);
        fclose(fp);
    }
    free(pixels);
}

/* ---------- template files ---------- */

/* The current subset: the one selected, else (before any switch) the default subset, else
   Default. Caller holds g_lock. */
static const char* CurrentSubset(Detector* det)
{
    const char* subset = det->vals[FindAttr(ATTR_CURRENTSUBSET)].val.strVal;
    if (subset[0] == '\0')
    {
        subset = det->vals[FindAttr(ATTR_CFG_DEFAULTSUBSET)].val.strVal;
    }
    return subset[0] != '\0' ? subset : "Default";
}

/* <workdir>/Correct/<subset>/<name>, making the folders; factory templates are in Default unless
   the factory map method (2) takes the subset, and are named with binning and PGA
   (<name>_WxH_b<binning>_p<PGA><ext>) unless the compatible mode or Cfg_Calib_FactoryInSubset 1 is
   set, as the pages name them. Caller holds g_lock. */
static void TemplatePath(Detector* det, int bFactory, const char* pszPrefix, const char* pszExt, char* path, size_t size)
{
    const char* subset = bFactory && GetInt(det, ATTR_UROM_FACMAPMETHOD) != 2 ? "Default" : CurrentSubset(det);
    snprintf(path, size, "%s/Correct", det->szWorkDir);
    mkdir(path, 0777);
    snprintf(path, size, "%s/Correct/%s", det->szWorkDir, subset);
    mkdir(path, 0777);
    snprintf(path + strlen(path), size - strlen(path), "/%s_%dx%d", pszPrefix, GetInt(det, ATTR_WIDTH), GetInt(det, ATTR_HEIGHT));
    if (bFactory && GetInt(det, ATTR_CFG_GAIN_COMPATIBLE) == 0 && GetInt(det, ATTR_CFG_FAC_IN_SUBSET) != 1)
    {
        snprintf(path + strlen(path), size - strlen(path), "_b%d_p%d", GetInt(det, ATTR_UROM_BINNING), GetInt(det, ATTR_UROM_PGA));
    }
    snprintf(path + strlen(path), size - strlen(path), "%s", pszExt);
}

/* A template: the 1024-byte file header (FpdFileHeader), then the data. */
static int WriteTemplate(const char* path, const char* pszType, const void* pData, size_t nBytes)
{
    unsigned char header[1024];
    unsigned short word;
    time_t now = time(NULL);
    FILE* fp = fopen(path, "wb");
    int bOk;
    if (fp == NULL)
    {
        return FPD_ERR_FILE_NOT_FOUND;
    }
    memset(header, 0, sizeof(header));
    word = 0x4949;
    memcpy(header, &word, 2);
    word = 1;
    memcpy(header + 2, &word, 2);
    strftime((char*)header + 4, 32, "%Y-%m-%d %H:%M:%S", localtime(&now));
    CopyStr((char*)header + 36, pszType, 64);
    CopyStr((char*)header + 100, "FpdSdk stand-in", 32);
    bOk = fwrite(header, 1, sizeof(header), fp) == sizeof(header) && fwrite(pData, 1, nBytes, fp) == nBytes;
    bOk = (fclose(fp) == 0) && bOk;
    return bOk ? FPD_OK : FPD_ERR_EXECUTE;
}

/*
 * The offset the templates are taken against: the mean of the session's dark frames, or of
 * CAL_FRAMES dark frames taken now when it has none. Returns a new buffer (NULL on failure).
 */
static float* MeanDark(Detector* det, CalibState* cs)
{
    size_t n = (size_t)cs->nWidth * cs->nHeight;
    float* pMean = (float*)malloc(n * sizeof(float));
    size_t i;
    int k;
    if (pMean == NULL)
    {
        return NULL;
    }
    if (cs->nDark == 0)
    {
        for (k = 0; k < CAL_FRAMES; k++)
        {
            MakeFrame(det, cs, 0.0, cs->pDark, 0, NULL);
        }
        cs->nDark = CAL_FRAMES;
    }
    for (i = 0; i < n; i++)
    {
        pMean[i] = (float)cs->pDark[i] / cs->nDark;
    }
    return pMean;
}

/* Gain (bGrid 0): mean response / pixel response; grid (bGrid 1): pixel response / mean response. */
static int WriteGain(Detector* det, CalibState* cs, int bGrid)
{
    size_t n = (size_t)cs->nWidth * cs->nHeight;
    char path[MAX_PATH_LEN];
    float* pDark;
    float* pCoef;
    double sum = 0.0;
    double mean;
    size_t i;
    int nRet;
    if (cs->nBright == 0)
    {
        return FPD_ERR_EXECUTE;
    }
    pDark = MeanDark(det, cs);
    pCoef = (float*)malloc(n * sizeof(float));
    if (pDark == NULL || pCoef == NULL)
    {
        free(pDark);
        free(pCoef);
        return FPD_ERR_INTERNAL;
    }
    for (i = 0; i < n; i++)
    {
        pCoef[i] = (float)cs->pBright[i] / cs->nBright - pDark[i];
        sum += pCoef[i];
    }
    mean = sum / n;
    for (i = 0; i < n; i++)
    {
        /* a pixel with (nearly) no response gets no gain: it is a defect */
        pCoef[i] = bGrid ? (float)(pCoef[i] / mean) : (pCoef[i] > 0.1 * mean ? (float)(mean / pCoef[i]) : 0.0f);
    }
    pthread_mutex_lock(&g_lock);
    TemplatePath(det, cs->bFactory && !bGrid, bGrid ? "grid" : "gain", bGrid ? ".grd" : cs->bFactory ? ".fac.gn" : ".gn", path, sizeof(path));
    pthread_mutex_unlock(&g_lock);
    nRet = WriteTemplate(path, bGrid ? "Grid" : "Gain", pCoef, n * sizeof(float));
    free(pDark);
    free(pCoef);
    return nRet;
}

/*
 * Defects: pixels whose dark level is more than 500 from the mean dark level, or (with exposed
 * frames) whose response is outside 50 %..150 % of the mean response.
 */
static int WriteDefect(Detector* det, CalibState* cs)
{
    size_t n = (size_t)cs->nWidth * cs->nHeight;
    char path[MAX_PATH_LEN];
    unsigned char zeros[CAL_DFT_COMMENT_BYTES];
    unsigned short nWidth = (unsigned short)cs->nWidth;
    unsigned short nHeight = (unsigned short)cs->nHeight;
    unsigned char* pTags;
    float* pDark;
    double darkMean = 0.0;
    double respMean = 0.0;
    size_t i;
    FILE* fp;
    int bOk;
    pDark = MeanDark(det, cs);
    pTags = (unsigned char*)calloc(n, 1);
    if (pDark == NULL || pTags == NULL)
    {
        free(pDark);
        free(pTags);
        return FPD_ERR_INTERNAL;
    }
    for (i = 0; i < n; i++)
    {
        darkMean += pDark[i];
        respMean += cs->nBright > 0 ? (double)cs->pBright[i] / cs->nBright - pDark[i] : 0.0;
    }
    darkMean /= n;
    respMean /= n;
    for (i = 0; i < n; i++)
    {
        double resp = cs->nBright > 0 ? (double)cs->pBright[i] / cs->nBright - pDark[i] : respMean;
        pTags[i] = pDark[i] - darkMean > 500.0 || darkMean - pDark[i] > 500.0 || resp < 0.5 * respMean || resp > 1.5 * respMean;
    }
    pthread_mutex_lock(&g_lock);
    TemplatePath(det, cs->bFactory, cs->bFactory ? "factory_defect" : "defect", ".dft", path, sizeof(path));
    pthread_mutex_unlock(&g_lock);
    memset(zeros, 0, sizeof(zeros));
    fp = fopen(path, "wb");
    bOk = fp != NULL
        && fwrite("DFT1", 1, 4, fp) == 4
        && fwrite(&nWidth, sizeof(unsigned short), 1, fp) == 1
        && fwrite(&nHeight, sizeof(unsigned short), 1, fp) == 1
        && fwrite(pTags, 1, n, fp) == n
        && fwrite(zeros, 1, CAL_DFT_COORD_BYTES, fp) == CAL_DFT_COORD_BYTES
        && fwrite(zeros, 1, CAL_DFT_COMMENT_BYTES, fp) == CAL_DFT_COMMENT_BYTES
        && fwrite(zeros, 1, CAL_DFT_COORD_BYTES, fp) == CAL_DFT_COORD_BYTES;
    bOk = fp != NULL && (fclose(fp) == 0) && bOk;
    free(pDark);
    free(pTags);
    return bOk ? FPD_OK : FPD_ERR_EXECUTE;
}

/* Offset: the mean of CAL_FRAMES dark frames taken now, reported as calibration images. */
static int WriteOffset(Detector* det, CalibState* cs)
{
    size_t n = (size_t)cs->nWidth * cs->nHeight;
    char path[MAX_PATH_LEN];
    unsigned short* pMean;
    size_t i;
    int k;
    int nRet;
    pthread_mutex_lock(&g_lock);
    memset(cs->pDark, 0, n * sizeof(unsigned int));
    cs->nDark = 0;
    pthread_mutex_unlock(&g_lock);
    for (k = 0; k < CAL_FRAMES; k++)
    {
        if (det->bAbort)
        {
            return TASK_CANCELED;
        }
        MakeFrame(det, cs, 0.0, cs->pDark, EVT_CALIB_IMAGE, NULL);
        cs->nDark++;
    }
    pMean = (unsigned short*)malloc(n * sizeof(unsigned short));
    if (pMean == NULL)
    {
        return FPD_ERR_INTERNAL;
    }
    for (i = 0; i < n; i++)
    {
        pMean[i] = (unsigned short)((cs->pDark[i] + cs->nDark / 2) / cs->nDark);
    }
    pthread_mutex_lock(&g_lock);
    TemplatePath(det, 0, "offset", ".off", path, sizeof(path));
    pthread_mutex_unlock(&g_lock);
    nRet = WriteTemplate(path, "Offset", pMean, n * sizeof(unsigned short));
    free(pMean);
    return nRet;
}

/*
 * Lag: per pixel, the residual of the frame that follows the light frames (read now: the decay
 * of the last exposure) over the response, both above the dark frames taken before.
 */
static int WriteLag(Detector* det, CalibState* cs)
{
    size_t n = (size_t)cs->nWidth * cs->nHeight;
    char path[MAX_PATH_LEN];
    unsigned int* pDecay;
    float* pLag;
    size_t i;
    int nRet;
    if (cs->nBright == 0 || cs->nDark == 0)
    {
        return FPD_ERR_EXECUTE;
    }
    pLag = (float*)malloc(n * sizeof(float));
    pDecay = (unsigned int*)calloc(n, sizeof(unsigned int));
    if (pLag == NULL || pDecay == NULL)
    {
        free(pLag);
        free(pDecay);
        return FPD_ERR_INTERNAL;
    }
    MakeFrame(det, cs, 0.0, pDecay, 0, NULL);
    for (i = 0; i < n; i++)
    {
        double dark = (double)cs->pDark[i] / cs->nDark;
        double resp = (double)cs->pBright[i] / cs->nBright - dark;
        pLag[i] = resp > 0.0 ? (float)((pDecay[i] - dark) / resp) : 0.0f;
    }
    free(pDecay);
    pthread_mutex_lock(&g_lock);
    TemplatePath(det, 0, "lag", "_matrix.lag", path, sizeof(path));
    pthread_mutex_unlock(&g_lock);
    nRet = WriteTemplate(path, "Lag", pLag, n * sizeof(float));
    free(pLag);
    return nRet;
}

/* ---------- the detector's correction file store ---------- */

static void StorePath(Detector* det, int nType, int nIndex, const char* pszExt, char* path, size_t size)
{
    /* the template pages' model files (10-13) fill the slots the lists show: gain 2, defect 4,
       factory gain 6, factory defect 7 */
    static const int kSlots[] = { 2, 4, 6, 7 };
    nType = nType >= 10 && nType <= 13 ? kSlots[nType - 10] : nType;
    snprintf(path, size, "%s/FpdStore", det->szWorkDir);
    mkdir(path, 0777);
    snprintf(path, size, "%s/FpdStore/%d_%d%s", det->szWorkDir, nType, nIndex, pszExt);
}

static int CopyFile(const char* src, const char* dst, int bPackage)
{
    char buf[65536];
    size_t n;
    int bOk = 1;
    FILE* in = fopen(src, "rb");
    FILE* out;
    if (in == NULL)
    {
        return FPD_ERR_FILE_NOT_FOUND;
    }
    /* a calibration package starts with its header's byte order 0x4949 */
    if (bPackage && (fread(buf, 1, 2, in) != 2 || (unsigned char)buf[0] != 0x49 || (unsigned char)buf[1] != 0x49))
    {
        fclose(in);
        return FPD_ERR_INVALID_PARAMETER;
    }
    rewind(in);
    out = fopen(dst, "wb");
    if (out == NULL)
    {
        fclose(in);
        return FPD_ERR_FILE_NOT_FOUND;
    }
    while ((n = fread(buf, 1, sizeof(buf), in)) > 0)
    {
        bOk = bOk && fwrite(buf, 1, n, out) == n;
    }
    fclose(in);
    bOk = (fclose(out) == 0) && bOk;
    return bOk ? FPD_OK : FPD_ERR_EXECUTE;
}

static int ActiveIndex(Detector* det, int nType)
{
    char path[MAX_PATH_LEN];
    char value[32];
    FILE* fp;
    int nIndex = 0;
    StorePath(det, nType, 0, ".active", path, sizeof(path));
    fp = fopen(path, "r");
    if (fp != NULL)
    {
        if (fgets(value, sizeof(value), fp) != NULL)
        {
            nIndex = atoi(value);
        }
        fclose(fp);
    }
    return nIndex;
}

/* The HWCalibrationFileList of one type (the pages read Index, Type, PGA, Binning, Zoom, Activity,
   Validity, DespInfo). */
static void FileListXml(Detector* det, int nType, char* xml, size_t size)
{
    char path[MAX_PATH_LEN];
    char desc[FPD_MAX_STR_LEN];
    int nActive = ActiveIndex(det, nType);
    int nIndex;
    int nPGA, nBinning, nZoom;
    size_t len;
    snprintf(xml, size, "<HWCalibrationFileList>");
    for (nIndex = 0; nIndex <= 16; nIndex++)
    {
        FILE* fp;
        StorePath(det, nType, nIndex, ".bin", path, sizeof(path));
        if (access(path, R_OK) != 0)
        {
            continue;
        }
        desc[0] = '\0';
        nPGA = GetInt(det, ATTR_UROM_PGA);
        nBinning = GetInt(det, ATTR_UROM_BINNING);
        nZoom = GetInt(det, ATTR_UROM_ZOOM);
        StorePath(det, nType, nIndex, ".txt", path, sizeof(path));
        fp = fopen(path, "r");
        if (fp != NULL)
        {
            /* the PGA, binning and zoom it was downloaded at, then its description (a file stored
               by an older run has only its description, such as "2026-12-14 03:32:22": the current mode) */
            if (fscanf(fp, "%d %d %d", &nPGA, &nBinning, &nZoom) != 3 || fgetc(fp) != '\n')
            {
                nPGA = GetInt(det, ATTR_UROM_PGA);
                nBinning = GetInt(det, ATTR_UROM_BINNING);
                nZoom = GetInt(det, ATTR_UROM_ZOOM);
                rewind(fp);
            }
            if (fgets(desc, sizeof(desc), fp) == NULL)
            {
                desc[0] = '\0';
            }
            fclose(fp);
        }
        len = strlen(xml);
        snprintf(xml + len, size - len,
                 "<FileItem><Type>%d</Type><Index>%d</Index><PGA>%d</PGA><Binning>%d</Binning><Zoom>%d</Zoom>"
                 "<Activity>%d</Activity><Validity>1</Validity><DespInfo>%s</DespInfo></FileItem>",
                 nType, nIndex, nPGA, nBinning, nZoom, nIndex == nActive, desc);
    }
    len = strlen(xml);
    snprintf(xml + len, size - len, "</HWCalibrationFileList>");
}

/* Stores mode nSlot of the detector's application mode list from the AcqParam_*_W attributes.
   Caller holds g_lock. */
static int StoreMode(Detector* det, int nSlot, int bValid)
{
    const char* pszAcqMode = "STATIC";
    char path[MAX_PATH_LEN];
    int nInterval = GetInt(det, ATTR_ACQ_SEQINTERVAL_HP_W);
    int nZoom = GetInt(det, ATTR_ACQ_MODE_W + 2);   /* 0 (the mode editor's "zoom disabled") is the full frame, 1 */
    size_t i;
    FILE* fp;
    for (i = 0; i < sizeof(g_enum_AcqMode) / sizeof(g_enum_AcqMode[0]); i++)
    {
        if (g_enum_AcqMode[i].nVal == GetInt(det, ATTR_ACQ_MODE_W))
        {
            pszAcqMode = g_enum_AcqMode[i].pszName;
        }
    }
    StorePath(det, 0, nSlot, ".mode", path, sizeof(path));
    fp = fopen(path, "w");
    if (fp == NULL)
    {
        return FPD_ERR_FILE_NOT_FOUND;
    }
    fprintf(fp, "%d\n<AcqMode>%s</AcqMode><Binning>%d</Binning><Zoom>%d</Zoom><PGA>%d</PGA><CofPGA>%d</CofPGA>"
            "<SetDelayTime>%d</SetDelayTime><FluroSync>%d</FluroSync><IntegrationMethod>%d</IntegrationMethod>"
            "<Freq>%.3f</Freq><OffsetType>%d</OffsetType><HwOffsetEn>%d</HwOffsetEn><PreSampNum>%d</PreSampNum>"
            "<PreClrNum>%d</PreClrNum><NumberOfFramesDiscardedInSeqAcq>%d</NumberOfFramesDiscardedInSeqAcq>\n",
            bValid, pszAcqMode, GetInt(det, ATTR_ACQ_MODE_W + 1), nZoom != 0 ? nZoom : 1,
            GetInt(det, ATTR_ACQ_MODE_W + 3), GetInt(det, ATTR_ACQ_MODE_W + 4), GetInt(det, ATTR_ACQ_MODE_W + 5),
            GetInt(det, ATTR_ACQ_MODE_W + 6), GetInt(det, ATTR_ACQ_MODE_W + 7),
            nInterval > 0 ? 1000000.0 / nInterval : 0.0, GetInt(det, ATTR_ACQ_MODE_W + 9),
            GetInt(det, ATTR_ACQ_MODE_W + 10), GetInt(det, ATTR_ACQ_MODE_W + 11), GetInt(det, ATTR_ACQ_MODE_W + 12),
            GetInt(det, ATTR_ACQ_MODE_W + 13));
    return fclose(fp) == 0 ? FPD_OK : FPD_ERR_EXECUTE;
}

/* The text of element <tag> in xml; 0 if it has none. */
static int XmlGet(const char* xml, const char* tag, char* out, size_t size)
{
    char open[64];
    char close[64];
    const char* a;
    const char* b;
    snprintf(open, sizeof(open), "<%s>", tag);
    snprintf(close, sizeof(close), "</%s>", tag);
    if ((a = strstr(xml, open)) == NULL || (b = strstr(a += strlen(open), close)) == NULL)
    {
        return 0;
    }
    snprintf(out, size, "%.*s", (int)(b - a), a);
    return 1;
}

/* Drops element <tag> from xml. */
static void XmlDrop(char* xml, const char* tag)
{
    char value[FPD_MAX_STR_LEN];
    char elem[FPD_MAX_STR_LEN + 140];
    char* at;
    if (XmlGet(xml, tag, value, sizeof(value)))
    {
        snprintf(elem, sizeof(elem), "<%s>%s</%s>", tag, value, tag);
        if ((at = strstr(xml, elem)) != NULL)
        {
            memmove(at, at + strlen(elem), strlen(at + strlen(elem)) + 1);
        }
    }
}

/*
 * The application mode list: the modes stored on the detector, else the work dir's
 * ApplicationMode.ini or ApplicationMode.xml (a mode's subset is named by the ini, else the xml,
 * else Mode<n>); the mode of the current subset (CurrentSubset) is "in use", valid or not (the
 * detector is in it). Each mode listed has its folder Correct/<subset>. Caller holds g_lock.
 */
static void ModeListXml(Detector* det, char* xml, size_t size)
{
    char ini[MAX_PATH_LEN + 32];
    char path[MAX_PATH_LEN];
    char section[32];
    char subset[FPD_MAX_STR_LEN];
    char value[FPD_MAX_STR_LEN];
    char fields[1024];
    char listed[1024];
    char* list = (char*)calloc(1, 65536);
    const char* current = CurrentSubset(det);
    const char* p;
    const char* end;
    size_t len;
    int bValid;
    int i;
    FILE* fp;
    snprintf(ini, sizeof(ini), "%s/ApplicationMode.xml", det->szWorkDir);
    fp = list != NULL ? fopen(ini, "r") : NULL;
    if (fp != NULL)
    {
        len = fread(list, 1, 65535, fp);
        fclose(fp);
    }
    snprintf(ini, sizeof(ini), "%s/ApplicationMode.ini", det->szWorkDir);
    snprintf(xml, size, "<ApplicationModeList>");
    for (i = 1; i <= 64; i++)
    {
        bValid = 1;
        fields[0] = '\0';
        /* the xml's mode of this index, without what the list sets itself */
        listed[0] = '\0';
        for (p = list != NULL ? strstr(list, "<Mode>") : NULL; p != NULL && (end = strstr(p, "</Mode>")) != NULL; p = strstr(end, "<Mode>"))
        {
            snprintf(listed, sizeof(listed), "%.*s", (int)(end - p - 6), p + 6);
            if (XmlGet(listed, "Index", value, sizeof(value)) && atoi(value) == i)
            {
                break;
            }
            listed[0] = '\0';
        }
        XmlDrop(listed, "Index");
        XmlDrop(listed, "Activity");
        snprintf(section, sizeof(section), "ApplicationMode%d", i);
        StorePath(det, 0, i, ".mode", path, sizeof(path));
        fp = fopen(path, "r");
        if (fp != NULL)
        {
            bValid = fgets(value, sizeof(value), fp) != NULL && atoi(value) != 0;
            if (fgets(fields, sizeof(fields), fp) == NULL)
            {
                fields[0] = '\0';
            }
            fields[strcspn(fields, "\n")] = '\0';
            fclose(fp);
        }
        else if (IniGet(ini, section, "Subset", subset, sizeof(subset)))
        {
            /* PGA as the mode page reads it: FullWell, AnalogGain or PGA; zoom and exposure mode where given */
            int nPGA = IniGet(ini, section, "FullWell", value, sizeof(value)) || IniGet(ini, section, "AnalogGain", value, sizeof(value))
                       || IniGet(ini, section, "PGA", value, sizeof(value)) ? atoi(value) : 0;
            int nBinning = IniGet(ini, section, "Binning", value, sizeof(value)) ? atoi(value) : 0;
            snprintf(fields, sizeof(fields), "<PGA>%d</PGA><Binning>%d</Binning><Freq>%s</Freq>", nPGA, nBinning,
                     IniGet(ini, section, "Freq", value, sizeof(value)) ? value : "0");
            if (IniGet(ini, section, "Zoom", value, sizeof(value)))
            {
                snprintf(fields + strlen(fields), sizeof(fields) - strlen(fields), "<Zoom>%d</Zoom>", atoi(value));
            }
            if (IniGet(ini, section, "ExpMode", value, sizeof(value)))
            {
                snprintf(fields + strlen(fields), sizeof(fields) - strlen(fields), "<ExpMode>%s</ExpMode>", value);
            }
        }
        else if (listed[0] != '\0')
        {
            CopyStr(fields, listed, sizeof(fields));
            XmlDrop(fields, "Subset");
        }
        else
        {
            continue;
        }
        if (!IniGet(ini, section, "Subset", subset, sizeof(subset)) && !XmlGet(listed, "Subset", subset, sizeof(subset)))
        {
            snprintf(subset, sizeof(subset), "Mode%d", i);
        }
        /* the mode's template folder, where the static mode page's Import and Upload write */
        snprintf(path, sizeof(path), "%s/Correct/%s", det->szWorkDir, subset);
        mkdir(path, 0777);
        len = strlen(xml);
        snprintf(xml + len, size - len, "<Mode><Index>%d</Index><Activity>%s</Activity><Subset>%s</Subset>%s</Mode>",
                 i, strcmp(subset, current) == 0 ? "in use" : !bValid ? "invalid" : "valid", subset, fields);
    }
    free(list);
    len = strlen(xml);
    snprintf(xml + len, size - len, "</ApplicationModeList>");
}

/* The work dir's ApplicationMode.xml, which the static mode page reads on every show, is the
   detector's mode list: a mode download, a subset switch or the first connect writes the list
   there (in the form of the subset status), where the work dir has one. Caller holds g_lock. */
static void SaveModeList(Detector* det)
{
    char path[MAX_PATH_LEN + 32];
    char* xml = (char*)malloc(65536);
    FILE* fp;
    snprintf(path, sizeof(path), "%s/ApplicationMode.xml", det->szWorkDir);
    if (xml != NULL && access(path, F_OK) == 0)
    {
        ModeListXml(det, xml, 65536);   /* read before the file is rewritten */
        if ((fp = fopen(path, "w")) != NULL)
        {
            fputs(xml, fp);
            fclose(fp);
        }
    }
    free(xml);
}

/* PGA, binning and frame interval (us) of a mode become the detector's. Caller holds g_lock. */
static void ApplyModeParams(Detector* det, int nPGA, int nBinning, int nInterval)
{
    SetInt(det, ATTR_UROM_PGA, nPGA);
    SetInt(det, ATTR_UROM_BINNING, nBinning);
    SetInt(det, ATTR_UROM_SEQINTERVAL_HP, nInterval);
    SetInt(det, ATTR_UROM_SEQINTERVAL, nInterval / 1000);
}

/*
 * The subset's mode in the mode list (the stored one where the mode was edited; PGA, binning,
 * zoom, exposure mode) becomes the detector's, with an interval the mode's frequency matches.
 * Caller holds g_lock.
 */
static void ApplySubsetMode(Detector* det, const char* pszSubset)
{
    char value[FPD_MAX_STR_LEN + 32];
    char* list = (char*)malloc(65536);
    char* mode;
    char* end;
    int nPGA = GetInt(det, ATTR_UROM_PGA);
    int nBinning = GetInt(det, ATTR_UROM_BINNING);
    int nInterval = GetInt(det, ATTR_UROM_SEQINTERVAL_HP);
    size_t k;
    if (list == NULL)
    {
        return;
    }
    ModeListXml(det, list, 65536);
    snprintf(value, sizeof(value), "<Subset>%s</Subset>", pszSubset);
    if ((mode = strstr(list, value)) == NULL || (end = strstr(mode, "</Mode>")) == NULL)
    {
        free(list);
        return;
    }
    *end = '\0';
    if (XmlGet(mode, "PGA", value, sizeof(value)))
    {
        nPGA = atoi(value);
    }
    if (XmlGet(mode, "Binning", value, sizeof(value)))
    {
        nBinning = atoi(value);
    }
    if (XmlGet(mode, "Zoom", value, sizeof(value)))
    {
        SetInt(det, ATTR_UROM_ZOOM, atoi(value));
    }
    /* the exposure mode, named as the page compares it (Enm_ExpMode without "Enm_ExpMode_", the
       list's name without "ExpMode_") */
    if (XmlGet(mode, "ExpMode", value, sizeof(value)))
    {
        for (k = 0; k < sizeof(g_enum_ExpMode) / sizeof(g_enum_ExpMode[0]); k++)
        {
            const char* pszName = g_enum_ExpMode[k].pszName;
            if (strcmp(pszName + 8, value) == 0)
            {
                SetInt(det, ATTR_UROM_EXPMODE, g_enum_ExpMode[k].nVal);
            }
        }
    }
    /* truncated: the page's band (1e6 / (n + 1), 1e6 / n] holds the frequency */
    if (XmlGet(mode, "Freq", value, sizeof(value)) && atof(value) > 0.0)
    {
        nInterval = (int)(1000000.0 / atof(value));
    }
    ApplyModeParams(det, nPGA, nBinning, nInterval);
    free(list);
}

/*
 * The templates of the current subset: sets their validity attributes (1 valid, 0 absent) and
 * returns the correction options they allow. Caller holds g_lock.
 */
static int SubsetTemplates(Detector* det)
{
    static const struct { const char* pszPrefix; const char* pszExt; int nOption; int nValidity; } kinds[] =
    {
        { "offset", ".off", CORRECT_OFFSET, ATTR_OFFSET_VALIDITY },
        { "gain", ".gn", CORRECT_GAIN, ATTR_GAIN_VALIDITY },
        { "defect", ".dft", CORRECT_DEFECT, ATTR_DEFECT_VALIDITY },
    };
    char path[MAX_PATH_LEN];
    int nOption = 0;
    int bValid;
    int i;
    for (i = 0; i < 3; i++)
    {
        TemplatePath(det, 0, kinds[i].pszPrefix, kinds[i].pszExt, path, sizeof(path));
        bValid = access(path, R_OK) == 0;
        SetInt(det, kinds[i].nValidity, bValid);
        nOption |= bValid ? kinds[i].nOption : 0;
    }
    return nOption;
}

/* The first connect puts the detector into its default subset (CurrentSubset), in that subset's
   mode, as the mode list shows it in use; its ROM holds that mode, so a reset or ROM read keeps
   it. Caller holds g_lock. */
static void ConnectSubset(Detector* det)
{
    if (det->vals[FindAttr(ATTR_CURRENTSUBSET)].val.strVal[0] == '\0')
    {
        SetStr(det, ATTR_CURRENTSUBSET, CurrentSubset(det));
        ApplySubsetMode(det, CurrentSubset(det));
        SubsetTemplates(det);
        RomCopy(det, "Attr_UROM_", 1);
        SaveModeList(det);
    }
}

/* ---------- tasks ---------- */

/* The stream: frames until the selection is in, a stop, an abort or CAL_STREAM_LIMIT. */
static int RunStream(Detector* det, CalibState* cs, int nMax)
{
    int nFrames;
    for (nFrames = 0; nFrames < nMax; nFrames++)
    {
        char save[MAX_PATH_LEN + 32];
        int acks[4];
        int nAcks;
        int bDark;
        int bSelect;
        int nID;
        int k;
        FnCallback cb;
        usleep(CAL_FRAME_MS * 1000);
        pthread_mutex_lock(&g_lock);
        nID = det->nID;
        cb = det->fpCallback;
        nAcks = cs->nAckCount;
        memcpy(acks, cs->nAcks, sizeof(acks));
        cs->nAckCount = 0;
        bDark = cs->bStreamDark;
        bSelect = cs->nSelectLeft > (bDark ? 0 : cs->nDarkPart) && !det->bAbort && !cs->bStop && cb != NULL;
        if (bSelect)
        {
            /* counted before the frame is reported: a page reading the count then sees it */
            if (bDark)
            {
                cs->nDark++;
            }
            else
            {
                cs->nBright++;
            }
            SetInt(det, cs->nValidAttr, GetInt(det, cs->nValidAttr) + 1);
            /* the defect frames are kept as temporary files <n>.raw, n counted over the groups */
            DefectTempPath(det, cs->nBright + cs->nDark - 1, save, sizeof(save));
            if (--cs->nSelectLeft == 0)
            {
                cs->nGroups++;
                cs->nSelectLeft = -1;
                cs->bStop = 1;
            }
        }
        /* Destroy drops the callback: the stream ends too */
        else if (det->bAbort || cs->bStop || cb == NULL)
        {
            pthread_mutex_unlock(&g_lock);
            for (k = 0; k < nAcks; k++)
            {
                Notify(cb, nID, EVT_TASK_SUCCEED, EVT_LEVEL_INFO, "Task succeed", acks[k], 0, 0, NULL);
            }
            return det->bAbort ? TASK_CANCELED : FPD_OK;
        }
        pthread_mutex_unlock(&g_lock);
        for (k = 0; k < nAcks; k++)
        {
            Notify(cb, nID, EVT_TASK_SUCCEED, EVT_LEVEL_INFO, "Task succeed", acks[k], 0, 0, NULL);
        }
        MakeFrame(det, cs, bDark ? 0.0 : CalibDose(), bSelect ? (bDark ? cs->pDark : cs->pBright) : NULL, cs->nImageEvent,
                  bSelect && cs->nKind == CAL_DEFECT ? save : NULL);
    }
    return FPD_OK;
}

static void* CalibThread(void* arg)
{
    Detector* det = (Detector*)arg;
    CalibState* cs;
    char path[MAX_PATH_LEN];
    char* xml;
    size_t n;
    int nResult = FPD_OK;
    int bReady = 0;
    int nCmd;
    int nID;
    int k;
    FnCallback cb;

    usleep(50 * 1000);
    pthread_mutex_lock(&g_lock);
    nCmd = det->nTaskCmd;
    nID = det->nID;
    cb = det->fpCallback;
    cs = CalibOf(det);
    pthread_mutex_unlock(&g_lock);
    n = (size_t)cs->nWidth * cs->nHeight;

    switch (nCmd)
    {
    case CAL_PREP_ACQ:
    case CAL_SINGLE_ACQ:
    case CAL_CLEAR_ACQ:
    case CAL_START_ACQ:
    case CAL_DUAL_ACQ:
    case CAL_AEC_ACQ:
    case CAL_PREP_ACQ2:
    case CAL_OPT_ACQ:
    case CAL_OPT_ACQ_GAINDEFECT:
        if (nCmd == CAL_PREP_ACQ && GetInt(det, ATTR_UROM_TRIGGERMODE) == 2)
        {
            /* prep trigger: the first press opens the exposure window, the second acquires */
            Notify(cb, nID, EVT_EXP_WINDOW, EVT_LEVEL_INFO, "Exposure window", GetInt(det, ATTR_UROM_EXPWINDOW), 0, 0, NULL);
        }
        else if (cs->bStreaming)
        {
            nResult = RunStream(det, cs, CAL_STREAM_LIMIT);
        }
        else
        {
            /* one exposure; it replaces an exposure that was not selected (the grid page selects
               none: its exposures are the template's frames) */
            int bGrid;
            pthread_mutex_lock(&g_lock);
            bGrid = cs->nKind == CAL_GRID;
            if (!bGrid)
            {
                memset(cs->pPending, 0, n * sizeof(unsigned int));
                cs->nPending = 1;
            }
            pthread_mutex_unlock(&g_lock);
            MakeFrame(det, cs, CalibDose(), bGrid ? cs->pBright : cs->pPending, cs->nImageEvent, NULL);
            pthread_mutex_lock(&g_lock);
            cs->nBright += bGrid;
            pthread_mutex_unlock(&g_lock);
            bReady = bGrid;
        }
        break;
    case CAL_SELECT_LIST:
    case CAL_ACQ_DARK:
    case CAL_LAG_ACQ:
    case CAL_DARK_COLLECT:
        nResult = RunStream(det, cs, nCmd == CAL_LAG_ACQ ? GetInt(det, ATTR_LAG_TOTAL) : CAL_STREAM_LIMIT);
        break;
    case CAL_CREATE_OFFSET:
    case CAL_HW_OFFSET:
        nResult = WriteOffset(det, cs);
        if (nResult == FPD_OK && nCmd == CAL_HW_OFFSET)
        {
            /* the hardware offset: the offset template kept in the store as type 1, index 1 */
            char dst[MAX_PATH_LEN];
            pthread_mutex_lock(&g_lock);
            TemplatePath(det, 0, "offset", ".off", path, sizeof(path));
            StorePath(det, 1, 1, ".bin", dst, sizeof(dst));
            pthread_mutex_unlock(&g_lock);
            nResult = CopyFile(path, dst, 0);
        }
        if (nResult == FPD_OK && nCmd == CAL_CREATE_OFFSET)
        {
            Notify(cb, nID, EVT_PROGRESS, EVT_LEVEL_INFO, "Offset created", nCmd, 100, 0, NULL);
        }
        /* the offset page hears of a cancel as a failure with its cancel code */
        nResult = nResult == TASK_CANCELED && nCmd == CAL_CREATE_OFFSET ? CAL_ERR_CANCELED : nResult;
        break;
    case CAL_DOWNLOAD:
    case CAL_DARK_DOWNLOAD:
        {
            char dst[MAX_PATH_LEN];
            FILE* fp;
            int nPGA, nBinning, nZoom;
            pthread_mutex_lock(&g_lock);
            StorePath(det, cs->nArgs[0], cs->nArgs[1], ".bin", dst, sizeof(dst));
            MapPath(cs->szArg, path, sizeof(path));
            nPGA = GetInt(det, ATTR_UROM_PGA);
            nBinning = GetInt(det, ATTR_UROM_BINNING);
            nZoom = GetInt(det, ATTR_UROM_ZOOM);
            pthread_mutex_unlock(&g_lock);
            nResult = CopyFile(path, dst, cs->nArgs[0] == FILE_TYPE_EXT_CONFIG);
            StorePath(det, cs->nArgs[0], cs->nArgs[1], ".txt", dst, sizeof(dst));
            if (nResult == FPD_OK && (fp = fopen(dst, "w")) != NULL)
            {
                fprintf(fp, "%d %d %d\n%s", nPGA, nBinning, nZoom, cs->szArg2);
                fclose(fp);
            }
            if (nCmd == CAL_DARK_DOWNLOAD)
            {
                /* the dark-image defect page closes its progress on the download's report */
                Notify(cb, nID, nResult == FPD_OK ? EVT_DARK_WARNING : EVT_DARK_ERROR, EVT_LEVEL_INFO, "Download",
                       CAL_DARK_DOWNLOADED, nResult, 0, NULL);
            }
        }
        break;
    case CAL_UPLOAD:
        {
            char src[MAX_PATH_LEN];
            char* slash;
            StorePath(det, cs->nArgs[0], cs->nArgs[1], ".bin", src, sizeof(src));
            MapPath(cs->szArg, path, sizeof(path));
            /* the destination's folder (Correct/<subset>) where it is missing */
            if ((slash = strrchr(path, '/')) != NULL)
            {
                *slash = '\0';
                mkdir(path, 0777);
                *slash = '/';
            }
            nResult = CopyFile(src, path, 0);
        }
        break;
    case CAL_ACTIVATE:
        {
            FILE* fp;
            StorePath(det, cs->nArgs[0], cs->nArgs[1], ".bin", path, sizeof(path));
            nResult = access(path, R_OK) == 0 ? FPD_OK : FPD_ERR_FILE_NOT_FOUND;
            StorePath(det, cs->nArgs[0], 0, ".active", path, sizeof(path));
            if (nResult == FPD_OK && (fp = fopen(path, "w")) != NULL)
            {
                fprintf(fp, "%d\n", cs->nArgs[1]);
                fclose(fp);
            }
        }
        break;
    case CAL_LIST:
    case CAL_SUBSET_STATUS:
        xml = (char*)malloc(65536);
        if (xml == NULL)
        {
            nResult = FPD_ERR_INTERNAL;
            break;
        }
        pthread_mutex_lock(&g_lock);
        if (nCmd == CAL_LIST)
        {
            FileListXml(det, cs->nArgs[0], xml, 65536);
        }
        else
        {
            ModeListXml(det, xml, 65536);
        }
        pthread_mutex_unlock(&g_lock);
        /* the dynamic and the static mode pages read the list from different events */
        for (k = 0; k < (nCmd == CAL_LIST ? 2 : 1); k++)
        {
            Notify(cb, nID, nCmd == CAL_LIST ? (k == 0 ? EVT_FILE_LIST : EVT_HW_TEMPLATE_LIST) : EVT_MODE_LIST,
                   EVT_LEVEL_INFO, "List", cs->nArgs[0], 0, (int)strlen(xml) + 1, xml);
        }
        free(xml);
        break;
    case CAL_SET_OFFSET_METHOD:
        /* the detector restarts with the new offset method: its connection breaks and comes back,
           and the gain page goes on with its init on the break (an answer to 3412 is its failure) */
        pthread_mutex_lock(&g_lock);
        det->bBusy = 0;
        SetInt(det, ATTR_CURRENTTASK, 0);
        pthread_mutex_unlock(&g_lock);
        Notify(cb, nID, EVT_CONN_BREAK, EVT_LEVEL_INFO, "Connection break", 0, 0, 0, NULL);
        Notify(cb, nID, EVT_CONN_OK, EVT_LEVEL_INFO, "Connection OK", 0, 0, 0, NULL);
        return NULL;
    case CAL_CANCEL_WINDOW:
    case CAL_OPT_CANCEL_WINDOW:
        Notify(cb, nID, EVT_EXP_WINDOW_STOP, EVT_LEVEL_INFO, "Exposure window closed", 0, 0, 0, NULL);
        break;
    default:
        /* the rest changed the detector's state in CalibInvoke */
        break;
    }
    pthread_mutex_lock(&g_lock);
    if (cs->bJoinable && cs->bStreaming && nResult == FPD_OK)
    {
        /* a selection came while the single exposure ran: the sequence goes on */
        pthread_mutex_unlock(&g_lock);
        nResult = RunStream(det, cs, CAL_STREAM_LIMIT);
        pthread_mutex_lock(&g_lock);
    }
    cs->bJoinable = 0;
    cs->bStreaming = 0;
    pthread_mutex_unlock(&g_lock);
    EndTask(det, nResult);
    if (bReady && nResult == FPD_OK)
    {
        /* the grid page enables Acquire and Generate again on the X-ray ready message */
        Notify(cb, nID, EVT_TASK_SUCCEED, EVT_LEVEL_INFO, "X-ray ready", CAL_XRAY_READY, 0, 0, NULL);
    }
    if (nResult != FPD_OK && nResult != TASK_CANCELED && nCmd >= CAL_DOWNLOAD && nCmd <= CAL_HW_OFFSET)
    {
        /* the static mode page knows a failed file task by its SDK_CALLBACK_ERR code */
        static const int kErrs[] = { 6404, 6403, 6405, 6406, 6407 };
        Notify(cb, nID, EVT_TASK_FAILED, EVT_LEVEL_ERROR, "Task failed", kErrs[nCmd - CAL_DOWNLOAD], nResult, 0, NULL);
    }
    return NULL;
}

/* Starts nCmd on the detector's task thread. Caller holds g_lock (released while reaping). */
static int CalibStart(Detector* det, int nCmd)
{
    pthread_t oldThread;
    int bJoin;
    if (det->bBusy)
    {
        return FPD_ERR_FPD_BUSY;
    }
    if (GetInt(det, ATTR_CONNSTATE) != CONNSTATE_SWITCHED)
    {
        return FPD_ERR_NOT_CONNECTED;
    }
    bJoin = det->bHasThread;
    oldThread = det->thread;
    det->bHasThread = 0;
    det->bBusy = 1;
    det->bAbort = 0;
    det->nTaskCmd = nCmd;
    SetInt(det, ATTR_CURRENTTASK, nCmd);
    if (bJoin)
    {
        pthread_mutex_unlock(&g_lock);
        if (pthread_equal(oldThread, pthread_self()))
        {
            pthread_detach(oldThread);
        }
        else
        {
            pthread_join(oldThread, NULL);
        }
        pthread_mutex_lock(&g_lock);
    }
    if (pthread_create(&det->thread, NULL, CalibThread, det) != 0)
    {
        det->bBusy = 0;
        return FPD_ERR_INTERNAL;
    }
    det->bHasThread = 1;
    return FPD_PENDING;
}

/* Answers the command through the running stream (its next frame). Caller holds g_lock. */
static int StreamAck(CalibState* cs, int nCmd)
{
    if (cs->nAckCount < 4)
    {
        cs->nAcks[cs->nAckCount++] = nCmd;
    }
    return FPD_PENDING;
}

/* Adds <folder>/<index>.raw (a frame kept by a defect selection) to the session's frames.
   Caller holds g_lock. */
static int LoadDefectFrame(Detector* det, CalibState* cs, const char* pszFolder, int nIndex)
{
    char folder[MAX_PATH_LEN];
    char path[MAX_PATH_LEN + 32];
    size_t n = (size_t)cs->nWidth * cs->nHeight;
    unsigned short* pixels = (unsigned short*)malloc(n * sizeof(unsigned short));
    unsigned int* sum;
    double mean = 0.0;
    size_t i;
    FILE* fp;
    int bOk;
    if (pixels == NULL)
    {
        return FPD_ERR_INTERNAL;
    }
    MapPath(pszFolder, folder, sizeof(folder));
    snprintf(path, sizeof(path), "%s/%d.raw", folder, nIndex);
    fp = fopen(path, "rb");
    bOk = fp != NULL && fread(pixels, sizeof(unsigned short), n, fp) == n;
    if (fp != NULL)
    {
        fclose(fp);
    }
    if (!bOk)
    {
        free(pixels);
        return FPD_ERR_FILE_NOT_FOUND;
    }
    for (i = 0; i < n; i++)
    {
        mean += pixels[i];
    }
    mean /= n;
    sum = mean > CAL_DARK_BASE + CalibDose() / 2 ? cs->pBright : cs->pDark;
    for (i = 0; i < n; i++)
    {
        sum[i] += pixels[i];
    }
    if (sum == cs->pBright)
    {
        cs->nBright++;
    }
    else
    {
        cs->nDark++;
    }
    SetInt(det, ATTR_DEFECT_VALID, cs->nBright + cs->nDark);
    free(pixels);
    return FPD_OK;
}

/* Writes the templates of the session at once. Caller holds g_lock (released meanwhile). */
static int CalibGenerate(Detector* det, CalibState* cs, int nCmd)
{
    int nRet;
    if (det->bBusy)
    {
        return FPD_ERR_FPD_BUSY;
    }
    det->bBusy = 1;
    SetInt(det, ATTR_CURRENTTASK, nCmd);
    pthread_mutex_unlock(&g_lock);
    switch (nCmd)
    {
    case CAL_GEN_GAIN:
        nRet = WriteGain(det, cs, 0);
        break;
    case CAL_GEN_GRID:
        nRet = WriteGain(det, cs, 1);
        break;
    case CAL_OPT_CREATE:
        nRet = WriteGain(det, cs, 0);
        nRet = nRet == FPD_OK ? WriteDefect(det, cs) : nRet;
        break;
    case CAL_LAG_WRITE:
        nRet = WriteLag(det, cs);
        break;
    default:
        /* groups of light and dark frames (the gain&defect page) make the gain as well */
        nRet = nCmd == CAL_GEN_DEFECT && cs->nDark > 0 ? WriteGain(det, cs, 0) : FPD_OK;
        nRet = nRet == FPD_OK ? WriteDefect(det, cs) : nRet;
        break;
    }
    pthread_mutex_lock(&g_lock);
    det->bBusy = 0;
    SetInt(det, ATTR_CURRENTTASK, 0);
    return nRet;
}

static int ArgInt(const TelmeNiaCmdParam* pars, int nParCount, int i)
{
    if (pars == NULL || i >= nParCount)
    {
        return 0;
    }
    return pars[i].var.vt == VT_FLOAT ? (int)pars[i].var.val.fVal : pars[i].var.val.nVal;
}

/* Answers a calibration command. Called by Invoke with g_lock held; 1 when nCommandID is a
   calibration command, with *pnRet the answer Invoke returns; 0 for any other command. */
static int CalibInvoke(Detector* det, int nCommandID, const TelmeNiaCmdParam* pars, int nParCount, int* pnRet)
{
    CalibState* cs = CalibOf(det);
    int nKind = CAL_NONE;
    int i;

    /* an abort (the pages' Cancel) ends the calibration session */
    if (det->bAbort && !det->bBusy)
    {
        cs->nKind = CAL_NONE;
    }

    switch (nCommandID)
    {
    case CAL_INIT_GAIN:
    case CAL_INIT_GAIN_DARK:
    case CAL_INIT_FAC_GAIN:
        nKind = CAL_GAIN;
        break;
    case CAL_INIT_DEFECT:
    case CAL_INIT_FAC_DEFECT:
        nKind = CAL_DEFECT;
        break;
    case CAL_INIT_GRID:
        nKind = CAL_GRID;
        break;
    case CAL_LAG_ENTRY:
        nKind = CAL_LAG;
        break;
    case CAL_OPT_INIT:
        nKind = CAL_OPT;
        break;
    case CAL_DARK_COLLECT:
        /* collecting dark frames for a defect map opens its own session */
        nKind = cs->nKind == CAL_NONE ? CAL_DEFECT : cs->nKind;
        break;
    default:
        break;
    }
    if (nKind != CAL_NONE)
    {
        if (!EnsureBuffers(det, cs))
        {
            *pnRet = FPD_ERR_INTERNAL;
            return 1;
        }
        if (cs->bStreaming || det->bBusy)
        {
            *pnRet = FPD_ERR_FPD_BUSY;
            return 1;
        }
        if (nCommandID != CAL_DARK_COLLECT || cs->nKind == CAL_NONE)
        {
            ClearSums(cs);
        }
        cs->nKind = nKind;
        /* the optimize pages and the dark-image defect page read the frames as plain images */
        cs->nImageEvent = nKind == CAL_OPT || nCommandID == CAL_DARK_COLLECT ? EVT_IMAGE : EVT_CALIB_IMAGE;
        cs->bFactory = nCommandID == CAL_INIT_GAIN_DARK || nCommandID == CAL_INIT_FAC_GAIN || nCommandID == CAL_INIT_FAC_DEFECT;
        SetInt(det, ATTR_GAIN_VALID, 0);
        SetInt(det, ATTR_DEFECT_VALID, 0);
        SetInt(det, ATTR_LAG_VALID, 0);
        if (nCommandID == CAL_DARK_COLLECT)
        {
            cs->bStreaming = 1;
            cs->bStreamDark = 1;
            cs->bStop = 0;
            cs->nSelectLeft = CAL_STREAM_LIMIT;
            cs->nValidAttr = ATTR_DEFECT_VALID;
        }
        *pnRet = CalibStart(det, nCommandID);
        if (*pnRet != FPD_PENDING)
        {
            cs->bStreaming = 0;
        }
        /* the dark-image defect page takes 0 as "collecting" */
        else if (nCommandID == CAL_DARK_COLLECT)
        {
            *pnRet = FPD_OK;
        }
        return 1;
    }

    switch (nCommandID)
    {
    case CAL_PREP_ACQ:
    case CAL_SINGLE_ACQ:
    case CAL_CLEAR_ACQ:
    case CAL_START_ACQ:
    case CAL_DUAL_ACQ:
    case CAL_AEC_ACQ:
    case CAL_PREP_ACQ2:
    case CAL_STOP_ACQ:
        /* acquisitions are calibration frames only while a session is open */
        if (cs->nKind == CAL_NONE)
        {
            return 0;
        }
        if (nCommandID == CAL_STOP_ACQ)
        {
            if (!cs->bStreaming)
            {
                return 0;
            }
            cs->bStop = 1;
            *pnRet = StreamAck(cs, nCommandID);
            return 1;
        }
        if (det->bBusy)
        {
            *pnRet = FPD_ERR_FPD_BUSY;
            return 1;
        }
        /* a dynamic detector's start streams until the frames it is asked for are selected (the
           other acquisitions are single exposures) */
        cs->bStreaming = nCommandID == CAL_START_ACQ && GetInt(det, ATTR_UROM_EXPMODE) >= 128;
        cs->bJoinable = !cs->bStreaming;
        cs->bStreamDark = 0;
        cs->bStop = 0;
        cs->nSelectLeft = -1;
        *pnRet = CalibStart(det, nCommandID);
        if (*pnRet != FPD_PENDING)
        {
            cs->bStreaming = 0;
        }
        return 1;
    case CAL_OPT_ACQ:
    case CAL_OPT_ACQ_GAINDEFECT:
        if (cs->nKind == CAL_NONE)
        {
            *pnRet = FPD_ERR_EXECUTE;
            return 1;
        }
        *pnRet = CalibStart(det, nCommandID);
        return 1;
    case CAL_SELECT_GAIN:
    case CAL_SELECT_DEFECT:
    case CAL_OPT_SELECT:
    case CAL_OPT_SELECT_GROUP:
        /* the exposure just taken joins the template's frames */
        if (cs->nKind == CAL_NONE || cs->nPending == 0)
        {
            *pnRet = FPD_ERR_EXECUTE;
            return 1;
        }
        for (i = 0; i < cs->nWidth * cs->nHeight; i++)
        {
            cs->pBright[i] += cs->pPending[i];
        }
        cs->nBright += cs->nPending;
        /* the static defect page's Load File reads the selected frames back */
        if (cs->nKind == CAL_DEFECT)
        {
            KeepDefectFrame(det, cs, cs->nBright + cs->nDark - 1);
        }
        cs->nPending = 0;
        cs->nGroups++;
        SetInt(det, cs->nKind == CAL_DEFECT ? ATTR_DEFECT_VALID : ATTR_GAIN_VALID, cs->nBright);
        *pnRet = CalibStart(det, nCommandID);
        return 1;
    case CAL_SELECT_LIST:
    case CAL_ACQ_DARK:
    case CAL_LAG_ACQ:
        if (cs->nKind == CAL_NONE)
        {
            /* outside a session 1010 is the SDK's free sequence acquisition */
            if (nCommandID == CAL_ACQ_DARK)
            {
                return 0;
            }
            *pnRet = FPD_ERR_EXECUTE;
            return 1;
        }
        if (det->bBusy && !cs->bStreaming && !(cs->bJoinable && nCommandID == CAL_SELECT_LIST))
        {
            *pnRet = FPD_ERR_FPD_BUSY;
            return 1;
        }
        if (nCommandID == CAL_SELECT_LIST)
        {
            if (!cs->bStreaming)
            {
                cs->bStreamDark = 0;
            }
            /* nParam 2: light and dark frames of the group, the second half dark */
            cs->nSelectLeft = ArgInt(pars, nParCount, 1) > 0 ? ArgInt(pars, nParCount, 1) : CAL_FRAMES;
            cs->nDarkPart = cs->nSelectLeft - cs->nSelectLeft / 2;
            cs->nValidAttr = cs->nKind == CAL_DEFECT ? ATTR_DEFECT_VALID : ATTR_GAIN_VALID;
        }
        else if (nCommandID == CAL_ACQ_DARK)
        {
            /* X-rays off: the rest of the stream is dark */
            cs->bStreamDark = 1;
            if (cs->nKind == CAL_LAG)
            {
                cs->nSelectLeft = CAL_STREAM_LIMIT;
                cs->nValidAttr = ATTR_LAG_VALID;
            }
        }
        if (cs->bStreaming || (cs->bJoinable && nCommandID == CAL_SELECT_LIST))
        {
            cs->bStreaming = 1;
            *pnRet = StreamAck(cs, nCommandID);
            return 1;
        }
        cs->bStreaming = 1;
        cs->bStop = 0;
        if (nCommandID == CAL_SELECT_LIST)
        {
            cs->bStreamDark = 0;
        }
        else if (nCommandID == CAL_LAG_ACQ)
        {
            /* the lag page counts the light frames from 0 up to Attr_LagTotalFrames */
            cs->bStreamDark = 0;
            cs->nSelectLeft = GetInt(det, ATTR_LAG_TOTAL);
            cs->nDarkPart = 0;
            cs->nValidAttr = ATTR_LAG_VALID;
            SetInt(det, ATTR_LAG_VALID, 0);
        }
        if (nCommandID == CAL_ACQ_DARK && cs->nKind != CAL_LAG)
        {
            cs->nSelectLeft = GetInt(det, ATTR_OFFSET_TOTAL);
            cs->nValidAttr = cs->nKind == CAL_DEFECT ? ATTR_DEFECT_VALID : ATTR_GAIN_VALID;
        }
        *pnRet = CalibStart(det, nCommandID);
        if (*pnRet != FPD_PENDING)
        {
            cs->bStreaming = 0;
        }
        return 1;
    case CAL_LAG_STOP:
    case CAL_LAG_EXIT:
    case CAL_DARK_STOP_READY:
        if (cs->bStreaming)
        {
            cs->bStop = 1;
            if (nCommandID == CAL_LAG_EXIT)
            {
                cs->nKind = CAL_NONE;
            }
            *pnRet = StreamAck(cs, nCommandID);
            return 1;
        }
        if (nCommandID == CAL_LAG_EXIT)
        {
            cs->nKind = CAL_NONE;
        }
        *pnRet = CalibStart(det, nCommandID);
        return 1;
    case CAL_DARK_STOP:
        /* the page makes the defect map from the frames itself */
        if (cs->bStreaming)
        {
            cs->bStop = 1;
            cs->nKind = CAL_NONE;
            *pnRet = StreamAck(cs, nCommandID);
            return 1;
        }
        *pnRet = CalibStart(det, nCommandID);
        return 1;
    case CAL_GEN_GAIN:
    case CAL_GEN_DEFECT:
    case CAL_GEN_GRID:
    case CAL_OPT_CREATE:
    case CAL_OPT_GEN_DEFECT:
    case CAL_LAG_WRITE:
        /* the pages take the answer of generate (and of the lag write) as its result; a
           sequence whose frames are all in is let end first */
        for (i = 0; i < 200 && det->bBusy && cs->bStop; i++)
        {
            pthread_mutex_unlock(&g_lock);
            usleep(10 * 1000);
            pthread_mutex_lock(&g_lock);
        }
        if (cs->nKind == CAL_NONE || cs->bStreaming || (nCommandID == CAL_LAG_WRITE) != (cs->nKind == CAL_LAG))
        {
            *pnRet = FPD_ERR_EXECUTE;
            return 1;
        }
        *pnRet = CalibGenerate(det, cs, nCommandID);
        return 1;
    case CAL_CREATE_OFFSET:
    case CAL_HW_OFFSET:
        if (!EnsureBuffers(det, cs) || cs->bStreaming)
        {
            *pnRet = cs->bStreaming ? FPD_ERR_FPD_BUSY : FPD_ERR_INTERNAL;
            return 1;
        }
        *pnRet = CalibStart(det, nCommandID);
        return 1;
    case CAL_CREATE_REGISTRATION:
    case CAL_MULTI_ENERGY_PARAMS:
        /* registration and energy parameters are for products with several energies */
        if (!HasMultiEnergy(det))
        {
            *pnRet = FPD_ERR_NOT_SUPPORTED;
            return 1;
        }
        if (nCommandID == CAL_MULTI_ENERGY_PARAMS)
        {
            SetInt(det, ATTR_UROM_ENERGYTYPE, GetInt(det, ATTR_UROM_ENERGYTYPE_W));
        }
        *pnRet = CalibStart(det, nCommandID);
        return 1;
    case CAL_UPDATE_CORRECT:
        /* the correction uses the templates of the current subset; an offset method chosen stays */
        i = GetInt(det, ATTR_CORRECTOPTION);
        SetInt(det, ATTR_CORRECTOPTION, i | (SubsetTemplates(det) & ~((i & CAL_OFFSET_BITS) != 0 ? CORRECT_OFFSET : 0)));
        cs->nKind = CAL_NONE;
        *pnRet = CalibStart(det, nCommandID);
        return 1;
    case CAL_DOWNLOAD:
    case CAL_DARK_DOWNLOAD:
    case CAL_UPLOAD:
        /* type, index, path (, description) */
        if (nParCount < 3 || pars[2].var.vt != VT_STRING || cs->bStreaming)
        {
            *pnRet = cs->bStreaming ? FPD_ERR_FPD_BUSY : FPD_ERR_INVALID_PARAMETER;
            return 1;
        }
        cs->nArgs[0] = ArgInt(pars, nParCount, 0);
        cs->nArgs[1] = ArgInt(pars, nParCount, 1);
        CopyStr(cs->szArg, pars[2].var.val.strVal, sizeof(cs->szArg));
        CopyStr(cs->szArg2, nParCount > 3 && pars[3].var.vt == VT_STRING ? pars[3].var.val.strVal : "", sizeof(cs->szArg2));
        *pnRet = CalibStart(det, nCommandID);
        return 1;
    case CAL_LIST:
    case CAL_ACTIVATE:
        cs->nArgs[0] = ArgInt(pars, nParCount, 0);
        cs->nArgs[1] = ArgInt(pars, nParCount, 1);
        *pnRet = CalibStart(det, nCommandID);
        return 1;
    case CAL_SET_SUBSET:
        if (nParCount < 1 || pars[0].var.vt != VT_STRING)
        {
            *pnRet = FPD_ERR_INVALID_PARAMETER;
            return 1;
        }
        SetStr(det, ATTR_CURRENTSUBSET, pars[0].var.val.strVal);
        ApplySubsetMode(det, pars[0].var.val.strVal);
        SubsetTemplates(det);
        SaveModeList(det);
        *pnRet = CalibStart(det, nCommandID);
        return 1;
    case CAL_EDIT_MODE:
    case CAL_EDIT_SEQ_MODE:
        {
            /* (energy,) PGA, binning, frame interval in us */
            int nFirst = nCommandID == CAL_EDIT_SEQ_MODE ? 1 : 0;
            if (nParCount < nFirst + 3)
            {
                *pnRet = FPD_ERR_INVALID_PARAMETER;
                return 1;
            }
            ApplyModeParams(det, ArgInt(pars, nParCount, nFirst), ArgInt(pars, nParCount, nFirst + 1), ArgInt(pars, nParCount, nFirst + 2));
            SubsetTemplates(det);
            *pnRet = CalibStart(det, nCommandID);
            return 1;
        }
    case CAL_LOAD_DEFECT_FILE:
        /* a kept defect frame read back (answered at once): exposed frames are far above dark */
        if (cs->nKind != CAL_DEFECT || cs->bStreaming || nParCount < 2 || pars[0].var.vt != VT_STRING)
        {
            *pnRet = cs->nKind != CAL_DEFECT || cs->bStreaming ? FPD_ERR_EXECUTE : FPD_ERR_INVALID_PARAMETER;
            return 1;
        }
        *pnRet = LoadDefectFrame(det, cs, pars[0].var.val.strVal, ArgInt(pars, nParCount, 1));
        return 1;
    case CAL_AP_DOWNLOAD:
        if (nParCount < 2 || ArgInt(pars, nParCount, 0) < 1 || ArgInt(pars, nParCount, 0) > 64)
        {
            *pnRet = FPD_ERR_INVALID_PARAMETER;
            return 1;
        }
        i = StoreMode(det, ArgInt(pars, nParCount, 0), ArgInt(pars, nParCount, 1));
        if (i == FPD_OK)
        {
            SaveModeList(det);
        }
        *pnRet = i == FPD_OK ? CalibStart(det, nCommandID) : i;
        return 1;
    case CAL_SET_OFFSET_METHOD:
        /* the option's offset bit becomes the one chosen; its hardware part is the offset type */
        SetInt(det, ATTR_CORRECTOPTION, (GetInt(det, ATTR_CORRECTOPTION) & ~CAL_OFFSET_BITS) | (ArgInt(pars, nParCount, 0) & CAL_OFFSET_BITS));
        SetInt(det, ATTR_UROM_HWOFFSETTYPE, ArgInt(pars, nParCount, 0) & 3);
        *pnRet = CalibStart(det, nCommandID);
        return 1;
    case CAL_DARK_OPTION:
        SetInt(det, ATTR_CORRECTOPTION, ArgInt(pars, nParCount, 0));
        *pnRet = CalibStart(det, nCommandID);
        return 1;
    case CAL_OPT_RESTORE:
        /* the optimize pages leave the calibration */
        cs->nKind = CAL_NONE;
        *pnRet = CalibStart(det, nCommandID);
        return 1;
    case CAL_SUBSET_STATUS:
    case CAL_CANCEL_WINDOW:
    case CAL_OPT_CANCEL_WINDOW:
    case CAL_FREQ_COEFF:
    case CAL_EXPODYN_RECOVERY:
    case CAL_HW_AEC_TEMPLATE:
    case CAL_TFT_TEMPLATE:
        *pnRet = CalibStart(det, nCommandID);
        return 1;
    default:
        return 0;
    }
}
