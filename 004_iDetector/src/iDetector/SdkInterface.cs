/*
 * Binds the FpdSdk native detector library through P/Invoke and declares the structs and constants
 * that cross that boundary. Create registers a native callback and hands back a detector ID, which
 * SetAttr, GetAttr, Invoke and the other per-detector calls then take. Events return through
 * FnCallback. For image events the host copies the TelmeNiaImage into a TelmeNiaImageData with
 * Write, optionally downsampled, while the native memory is still valid. Listing calls follow a
 * count-then-fill order, and EventTable turns event IDs into display text.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;

namespace iDetector
{
    /// <summary>
    /// Callback raised for every SDK event of a detector. pParam points to native data (an image,
    /// a struct) that is only valid until the callback returns.
    /// </summary>
    public delegate void SdkCallbackEventHandler(Detector sender, int nEventID, int nEventLevel, string strMsg, int nParam1, int nParam2, int nPtrParamLen, IntPtr pParam);

    /// <summary>
    /// Events and attribute-change codes of the SDK's connection layer.
    /// </summary>
    public static class IMGSDK
    {
        /// <summary>
        /// The same three values are keys of SdkInterface.EventTable, so a new member gets no
        /// display text until an entry is added there.
        /// </summary>
        public enum EventEnum
        {
            EN_SDK_INIT_EVENT = 3001,
            EN_DETECTOR_CONNECTION_EVENT = 3002,
            EN_DETECTOR_ATTRIB_CHANGED = 3003,
        }

        public enum AttrChangeEnum
        {
            AttrChange_CurState = 1,
        }
    }

    /// <summary>
    /// Sequential layout gives nVal, fVal and strVal separate offsets, so this is not a native
    /// union: all three take space, and only the member named by the enclosing vt carries the
    /// value.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct TelmeNiaVariantValue
    {
        public int nVal;
        public float fVal;
        /// <summary>
        /// strVal is marshaled inline as a fixed ANSI buffer of MAX_STR_LEN characters, which keeps
        /// the struct a fixed size; text longer than the buffer is truncated on the way to native
        /// code.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = SdkInterface.MAX_STR_LEN)]
        public string strVal;
    }

    /// <summary>
    /// Typed value of an attribute or command parameter: vt tells which member of val holds it.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct TelmeNiaVariant
    {
        /// <summary>
        /// vt must agree with the member written into val; the SetAttr overloads below set both
        /// together.
        /// </summary>
        public TELMENIA_VAR_TYPE vt;
        public TelmeNiaVariantValue val;
    }

    /// <summary>
    /// Arrays of these are read from native memory at a stride of
    /// Marshal.SizeOf(TelmeNiaVariantMapItem), so field order and types must keep matching the
    /// native layout.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct TelmeNiaVariantMapItem
    {
        public int nMapKey;
        public TelmeNiaVariant varMapVal;
    }

    /// <summary>
    /// uBytes is the length in bytes of the block at pData; this struct only carries the pointer,
    /// and the memory belongs to whoever supplied it.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct TelmeNiaBlock
    {
        public uint uBytes;
        public IntPtr pData;
    }

    /// <summary>
    /// pt gives the parameter's type; var and blc are both always present in the layout, and Invoke
    /// sends an array of these structs.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct TelmeNiaCmdParam
    {
        public TELMENIA_PARAM_TYPE pt;
        public TelmeNiaVariant var;
        public TelmeNiaBlock blc;
    }

    /// <summary>
    /// Image handed by the SDK in an image event: pData holds nWidth x nHeight pixels of
    /// nBytesPerPixel bytes, pParams nParamCount TelmeNiaVariantMapItem tags. Valid only until
    /// the callback returns.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct TelmeNiaImage
    {
        /// <summary>
        /// Pixel byte count is nWidth * nHeight * nBytesPerPixel, e.g. 3072 x 3072 at 2 bytes is
        /// 18,874,368 bytes.
        /// </summary>
        public int nWidth;
        public int nHeight;
        public int nBytesPerPixel;
        public IntPtr pData;
        public int nParamCount;
        public IntPtr pParams;
    }

    /// <summary>
    /// Managed copy of an image and its tags.
    /// </summary>
    public class TelmeNiaImageData
    {
        /// <summary>
        /// Pixels in row-major order, nBytesPerPixel bytes each; row y starts at y * nWidth *
        /// nBytesPerPixel, as the sampling code indexes it.
        /// </summary>
        public byte[] ImgData;
        public int nWidth;
        public int nHeight;
        public int nBytesPerPixel;
        public int nPhysicalPixelSize;
        /// <summary>
        /// Stays null after the size-only constructors; GetImageAttr treats null as no tags and
        /// returns 0.
        /// </summary>
        public TelmeNiaVariantMapItem[] Params;

        public TelmeNiaImageData()
        {
        }

        /// <summary>
        /// Allocates a zeroed buffer of width * height * bytesPerPixel bytes, e.g. 4 x 3 at 2 bytes
        /// gives 24; Params stays null.
        /// </summary>
        public TelmeNiaImageData(int width, int height, int bytesPerPixel)
        {
            nWidth = width;
            nHeight = height;
            nBytesPerPixel = bytesPerPixel;
            ImgData = new byte[width * height * bytesPerPixel];
        }

        /// <summary>
        /// Keeps the caller's array itself, not a copy, and does not check its length against the
        /// given sizes.
        /// </summary>
        public TelmeNiaImageData(byte[] data, int width, int height, int bytesPerPixel)
        {
            nWidth = width;
            nHeight = height;
            nBytesPerPixel = bytesPerPixel;
            ImgData = data;
        }

        /// <summary>
        /// Copies at construction time, so it must run inside the SDK callback while the native
        /// image is still valid.
        /// </summary>
        public TelmeNiaImageData(ref TelmeNiaImage image)
        {
            Write(ref image);
        }

        /// <summary>
        /// Copies the pixels and tags out of the native image; call it before the callback returns.
        /// </summary>
        public void Write(ref TelmeNiaImage image)
        {
            // Sizes are taken first, so they describe the native image even when no pixels are
            // copied below.
            nWidth = image.nWidth;
            nHeight = image.nHeight;
            nBytesPerPixel = image.nBytesPerPixel;
            int nPixels = image.nWidth * image.nHeight;
            // A null pointer or a zero or negative pixel count leaves ImgData null rather than
            // empty; tags are still copied afterwards.
            if (image.pData == IntPtr.Zero || nPixels <= 0)
            {
                ImgData = null;
            }
            else
            {
                // Computed in int, so width * height * bytesPerPixel must stay within int range
                // for the buffer size to be right.
                int nBytes = nPixels * image.nBytesPerPixel;
                // The array is reused when its length already matches, so repeated Writes on one
                // instance overwrite pixels in place, and any reference to the old ImgData sees
                // the new frame.
                if (ImgData == null || ImgData.Length != nBytes)
                {
                    ImgData = new byte[nBytes];
                }
                Marshal.Copy(image.pData, ImgData, 0, nBytes);
            }
            // A negative count becomes an empty array; unlike ImgData, a fresh Params array is
            // made on every call.
            Params = new TelmeNiaVariantMapItem[Math.Max(image.nParamCount, 0)];
            // Tags are read one struct at a time at this stride, and the address is summed as a
            // 64-bit value so it holds in 64-bit processes.
            int nItemSize = Marshal.SizeOf(typeof(TelmeNiaVariantMapItem));
            for (int i = 0; i < Params.Length; i++)
            {
                Params[i] = (TelmeNiaVariantMapItem)Marshal.PtrToStructure(new IntPtr(image.pParams.ToInt64() + i * nItemSize), typeof(TelmeNiaVariantMapItem));
            }
        }

        /// <summary>
        /// Copies the image reduced by nSamplingRate in each direction (every nSamplingRate-th
        /// pixel of every nSamplingRate-th row; the sizes are divided and truncated) and its tags.
        /// </summary>
        public void Write(ref TelmeNiaImage image, int nSamplingRate)
        {
            // The full-resolution copy is made first; sampling then reads it and replaces it, so
            // the full-size buffer is needed in memory once.
            Write(ref image);
            // With no pixels, or a rate of 1 or below, the full-resolution copy stays as it is.
            if (ImgData == null || nSamplingRate <= 1)
            {
                return;
            }
            // The source width is saved because nWidth is overwritten next but still gives the
            // source row stride.
            int nSrcWidth = nWidth;
            // Truncating division: 1023 columns at rate 2 give 511, so the last source column,
            // 1022, is never read.
            nWidth = nSrcWidth / nSamplingRate;
            nHeight = nHeight / nSamplingRate;
            byte[] sampled = new byte[nWidth * nHeight * nBytesPerPixel];
            for (int y = 0; y < nHeight; y++)
            {
                for (int x = 0; x < nWidth; x++)
                {
                    // With rate 2, source width 1024 and 2 bytes per pixel, target pixel (x 3, y
                    // 5) reads source offset ((5*2)*1024 + 3*2)*2 = 20492 and writes target offset
                    // (5*512 + 3)*2 = 5126.
                    Buffer.BlockCopy(ImgData, ((y * nSamplingRate) * nSrcWidth + x * nSamplingRate) * nBytesPerPixel,
                        sampled, (y * nWidth + x) * nBytesPerPixel, nBytesPerPixel);
                }
            }
            // Params still holds the full image's tags; only the pixels and the sizes are reduced.
            ImgData = sampled;
        }

        /// <summary>
        /// Integer value of an image tag, 0 when the image has no such tag.
        /// </summary>
        public int GetImageAttr(Enm_ImageTag tag)
        {
            // Linear scan that returns the first matching key. nVal is read whatever vt says, so a
            // float or string tag does not yield its value here, and a real 0 cannot be told apart
            // from a missing tag.
            if (Params != null)
            {
                foreach (TelmeNiaVariantMapItem item in Params)
                {
                    if (item.nMapKey == (int)tag)
                    {
                        return item.varMapVal.val.nVal;
                    }
                }
            }
            return 0;
        }

        /// <summary>
        /// Goes through GetImageAttr, so 0 also stands for an image without a frame number tag.
        /// </summary>
        public int GetFrameNo()
        {
            return GetImageAttr(Enm_ImageTag.CurrentFrameNo);
        }

        // Tag 32794 is the energy index of a multi-energy frame.
        public int GetEnergyIndex()
        {
            return GetImageAttr((Enm_ImageTag)32794);
        }
    }

    /// <summary>
    /// Passed by ref to GetAttrInfo, so field order, types and inline string sizes must keep
    /// matching the native struct.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct AttrInfo
    {
        public int nAttrID;
        public TELMENIA_VAR_TYPE nDataType;
        /// <summary>
        /// The three flags are int-sized to match the native layout; compare them against 0 rather
        /// than treating them as bool.
        /// </summary>
        public int bIsEnum;
        public int bIsWritable;
        public int bIsConfigItem;
        /// <summary>
        /// The range is held as floats whatever nDataType says, so an integer attribute's bounds
        /// are read from here as floats.
        /// </summary>
        public float fMinValue;
        public float fMaxValue;
        public PARAM_VALIDATOR eValidator;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string strName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string strDisplayName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = SdkInterface.MAX_STR_LEN)]
        public string strDescription;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
        public string strUnit;
        /// <summary>
        /// A name of the form that GetEnumItemsCount and GetEnumItemList take as pszEnumTypeName.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string strEnumTypeName;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct EnumItem
    {
        /// <summary>
        /// Items are read from the buffer GetEnumItemList fills, at a stride of
        /// Marshal.SizeOf(EnumItem).
        /// </summary>
        public int nVal;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string strName;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct ErrorInfo
    {
        /// <summary>
        /// Filled by GetErrInfo for one result code, such as an int returned by the calls of
        /// SdkInterface.
        /// </summary>
        public int nErrorCode;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string strName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = SdkInterface.MAX_STR_LEN)]
        public string strDescription;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct ProdInfo
    {
        /// <summary>
        /// Items come from the buffer GetProdList fills; nProdNo is the number that GetProdInfoEx
        /// takes.
        /// </summary>
        public int nProdNo;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string strProdName;
    }

    /// <summary>
    /// Detector answering a network scan (see SdkInterface.ScanOnce).
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct DetectorProfile
    {
        /// <summary>
        /// Profiles are read in the ScanOnce callback at a stride of
        /// Marshal.SizeOf(DetectorProfile); serial and IP are inline 64-character ANSI buffers.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string strSN;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string strIP;
        public int nProdNo;
    }

    /// <summary>
    /// Binding of the detector SDK's native library (FpdSdk; here the stand-in stubs/FpdSdk, which
    /// finds detectors in the FpdSdk.ini of the current directory). Every call takes the detector
    /// ID that Create handed out, except the product, enum, error and authority queries.
    /// </summary>
    public class SdkInterface
    {
        /// <summary>
        /// Changing this changes the marshaled size of TelmeNiaVariantValue, AttrInfo and
        /// ErrorInfo, so it must match the native library. It also sets the room needed by
        /// GetSdkVersion's buffer.
        /// </summary>
        public const int MAX_STR_LEN = 256;

        /// <summary>
        /// Native callback of one detector; pszMsg is an ANSI string.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void FnCallback(int nDetectorID, int nEventID, int nEventLevel, IntPtr pszMsg, int nParam1, int nParam2, int nPtrParamLen, IntPtr pParam);

        /// <summary>
        /// Called once by ScanOnce, before it returns, with the detectors found; pProfiles holds
        /// nCount DetectorProfile structs.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void FnScanResult(int nCount, IntPtr pProfiles);

        /// <summary>
        /// Filled by GetProdInfoEx for one nProdNo; it adds the full frame size and geometry fields
        /// to the number and name that ProdInfo carries.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public struct ProdInfoEx
        {
            public int nProdNo;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public string strProdName;
            public int nFullWidth;
            public int nFullHeight;
            public int nPhysicalPixelSize;
            public int nGateSize;
            public int nGateEdge;
            public int nAfeChSize;
        }

        // Factory ROM read/write services (commands of Invoke) and their completion events.
        public const int Srv_FROM_Read = 8001;
        public const int Srv_FROM_Write = 8002;
        /// <summary>
        /// The event IDs reuse 8001 and 8002, but they belong to a separate space: the Srv values
        /// are command IDs for Invoke, and these arrive as nEventID.
        /// </summary>
        public const int Evt_FROM_CmdOk = 8001;
        public const int Evt_FROM_CmdFail = 8002;

        // Result codes, the same values as ErrorCode.
        public const int GEV_STATUS_SUCCESS = (int)ErrorCode.NO_ERROR;
        /// <summary>
        /// These are consts taken from enum values, so they are compiled into every user; a change
        /// to ErrorCode takes effect only after dependents are rebuilt.
        /// </summary>
        public const int GEV_STATUS_PENDING = (int)ErrorCode.ERROR_TASK_PENDING;
        public const int GEV_STATUS_INVALID_PARAMETER = (int)ErrorCode.ERR_INVALID_PARAMETER;
        public const int GEV_STATUS_IS_OCCUPIED = (int)ErrorCode.ERR_IS_OCCUPIED;
        public const int GEV_STATUS_WRITE_CHECK_FAIL = (int)ErrorCode.ERR_DEVICE_NOT_FOUND;

        // Factory ROM attributes: each read ID and the ID its new value is written to. Names that
        // Enm_AttrId also holds take its value. Fields of the ROM image take FacBinParser's read ID
        // and write to read ID + 500 (3127 to 3623, as FacBinParser pairs them); the rest 8xxx.
        public const int Attr_FROM_SrcMAC_W_SetVal = 3537;
        /// <summary>
        /// The same compile-time fixing applies to the IDs taken from Enm_AttrId here and below.
        /// </summary>
        public const int Attr_FROM_SerialNo_W = (int)Enm_AttrId.Attr_FROM_SerialNo_W;
        public const int Attr_FROM_SerialNo_W_SetVal = 3502;
        public const int Attr_FROM_ProductNo = (int)Enm_AttrId.Attr_FROM_ProductNo;
        /// <summary>
        /// In the 8xxx range the write ID is the read ID plus 1 where a pair exists; for example,
        /// SubProductNo is read at 8005 and written at 8006.
        /// </summary>
        public const int Attr_FROM_SubProductNo = 8005;
        public const int Attr_FROM_SubProductNo_W_SetVal = 8006;
        public const int Attr_FROM_SubProductVersion_R_GetVal = 8007;
        public const int Attr_FROM_ProductConfigCode = 8008;
        public const int Attr_FROM_ProductConfigCode_W_SetVal = 8009;
        public const int Attr_FROM_BatchId = 8010;
        public const int Attr_FROM_BatchId_W_SetVal = 8011;
        /// <summary>
        /// IDs 8012 to 8024 are version and build-time readings and have no write ID.
        /// </summary>
        public const int Attr_FROM_ArmVersion = 8012;
        public const int Attr_FROM_KernelVersion = 8013;
        public const int Attr_FROM_MainFwVersion = 8014;
        public const int Attr_FROM_MainMbCpuVersion = 8015;
        public const int Attr_FROM_ReadFwVersion = 8016;
        public const int Attr_FROM_MainFwBuildTime = 8017;
        public const int Attr_FROM_MainMbCpuBuildTime = 8018;
        public const int Attr_FROM_ReadFwBuildTime = 8019;
        public const int Attr_FROM_McuFwBuildTime = 8020;
        public const int Attr_FROM_CbxFwBuildTime = 8021;
        public const int Attr_FROM_McuFwVersion = 8022;
        public const int Attr_FROM_ProtocolVer_Host = 8023;
        public const int Attr_FROM_ProtocolVer_Edition = 8024;
        /// <summary>
        /// Example of the ROM-field pairing: SrcIP_W is 3036 and its new value goes to 3036 + 500 =
        /// 3536; DestPort 3038 goes to 3538 the same way.
        /// </summary>
        public const int Attr_FROM_SrcIP_W = 3036;
        public const int Attr_FROM_SrcIP_W_SetVal = 3536;
        public const int Attr_FROM_SrcMAC_W = 3037;
        public const int Attr_FROM_DestPort_W = 3038;
        public const int Attr_FROM_DestPort_W_SetVal = 3538;
        public const int Attr_FROM_DestIP_W = 3039;
        public const int Attr_FROM_DestIP_W_SetVal = 3539;
        public const int Attr_FROM_DestMAC_W = 3040;
        public const int Attr_FROM_DestMAC_W_SetVal = 3540;
        public const int Attr_FROM_SyncBoxIP_W = 3041;
        public const int Attr_FROM_SyncBoxIP_W_SetVal = 3541;
        public const int Attr_FROM_CbxIp_W = 3127;
        public const int Attr_FROM_CbxIp_W_SetVal = 3623;
        public const int Attr_FROM_TriggerMode_W = (int)Enm_AttrId.Attr_FROM_TriggerMode_W;
        public const int Attr_FROM_TriggerMode_W_SetVal = 8039;
        public const int Attr_FROM_FluroSyncSwitch_W = 8040;
        public const int Attr_FROM_FluroSyncSwitch_W_SetVal = 8041;
        public const int Attr_FROM_DynamicMode = 8042;
        public const int Attr_FROM_DynamicMode_W = 8043;
        public const int Attr_FROM_BinningMode_W = (int)Enm_AttrId.Attr_FROM_BinningMode;
        public const int Attr_FROM_BinningMode_W_SetVal = 8045;
        public const int Attr_FROM_ZoomMode_W = 8046;
        public const int Attr_FROM_ZoomMode_W_SetVal = 8047;
        public const int Attr_FROM_PrepCapMode_W = (int)Enm_AttrId.Attr_FROM_PrepCapMode_W;
        public const int Attr_FROM_PrepCapMode_W_SetVal = 8049;
        public const int Attr_FROM_SelfCapEnable_W = 8050;
        public const int Attr_FROM_SelfCapEnable_W_SetVal = 8051;
        public const int Attr_FROM_RowPreDelayTime_W = 8052;
        public const int Attr_FROM_RowPreDelayTime_W_SetVal = 8053;
        public const int Attr_FROM_RowPostDelayTime_W = 8054;
        public const int Attr_FROM_RowPostDelayTime_W_SetVal = 8055;
        public const int Attr_FROM_IntegrateTime_W = 8056;
        public const int Attr_FROM_IntegrateTime_W_SetVal = 8057;
        public const int Attr_FROM_LevelSignal_W = 8058;
        public const int Attr_FROM_LevelSignal_W_SetVal = 8059;
        public const int Attr_FROM_SelfClear_W = 8060;
        public const int Attr_FROM_SelfClear_W_SetVal = 8061;
        public const int Attr_FROM_SelfClear_SpanTime_W = 8062;
        public const int Attr_FROM_SelfClear_SpanTime_W_SetVal = 8063;
        public const int Attr_FROM_SequenceIntervalTime_W = 8064;
        public const int Attr_FROM_SequenceIntervalTime_W_SetVal = 8065;
        public const int Attr_FROM_TubeReadyTime_W = 8066;
        public const int Attr_FROM_TubeReadyTime_W_SetVal = 8067;
        public const int Attr_FROM_SetDelayTime_W = (int)Enm_AttrId.Attr_FROM_SetDelayTime_W;
        public const int Attr_FROM_SetDelayTime_W_SetVal = 8069;
        public const int Attr_FROM_AcquireDelayTime_W = 8070;
        public const int Attr_FROM_AcquireDelayTime_W_SetVal = 8071;
        public const int Attr_FROM_ExpWindowTime_W = (int)Enm_AttrId.Attr_FROM_ExpWindowTime_W;
        public const int Attr_FROM_ExpWindowTime_W_SetVal = 8073;
        public const int Attr_FROM_SyncExpTime = 8074;
        public const int Attr_FROM_ExpTimeValidPercent = 8075;
        public const int Attr_FROM_ExpTimeValidPercent_W_SetVal = 8076;
        public const int Attr_FROM_VT_W = 8077;
        public const int Attr_FROM_VT_W_SetVal = 8078;
        public const int Attr_FROM_COFPGA_W = 8079;
        public const int Attr_FROM_COFPGA_W_SetVal = 8080;
        public const int Attr_FROM_PGA_W = 8081;
        public const int Attr_FROM_PGA_W_SetVal = 8082;
        public const int Attr_FROM_OffsetType_W = 8083;
        public const int Attr_FROM_OffsetType_W_SetVal = 8084;
        public const int Attr_FROM_ExpMode_W = 8085;
        public const int Attr_FROM_ExpMode_W_SetVal = 8086;
        public const int Attr_FROM_PreMode_W = 8087;
        public const int Attr_FROM_PreMode_W_SetVal = 8088;
        public const int Attr_FROM_PowSeriesCorrectEnable_W = 8089;
        public const int Attr_FROM_PowSeriesCorrectEnable_W_SetVal = 8090;
        public const int Attr_FROM_Clear_Times = 8091;
        public const int Attr_FROM_Clear_Times_W_SetVal = 8092;
        public const int Attr_FROM_AEC_PreMain_TimeGap = 8093;
        public const int Attr_FROM_AEC_PreMain_TimeGap_W_SetVal = 8094;
        public const int Attr_FROM_DynOffset_GapTime = 8095;
        public const int Attr_FROM_DynOffset_GapTime_W_SetVal = 8096;
        public const int Attr_FROM_DynOffsetMode = 8097;
        public const int Attr_FROM_DynOffsetMode_W_SetVal = 8098;
        public const int Attr_FROM_ImagePktGapTime = 8099;
        public const int Attr_FROM_ImagePktGapTime_W_SetVal = 8100;
        public const int Attr_FROM_OutModeCapTriggerSwitch = 8101;
        public const int Attr_FROM_OutModeCapTriggerSwitch_W_SetVal = 8102;
        public const int Attr_FROM_HvgPrepOn_W = 8103;
        public const int Attr_FROM_HvgPrepOn_W_SetVal = 8104;
        public const int Attr_FROM_HvgXrayEnable_W = 8105;
        public const int Attr_FROM_HvgXrayEnable_W_SetVal = 8106;
        public const int Attr_FROM_HvgXrayOn_W = 8107;
        public const int Attr_FROM_HvgXrayOn_W_SetVal = 8108;
        public const int Attr_FROM_HvgXraySyncOut_W = 8109;
        public const int Attr_FROM_HvgXraySyncOut_W_SetVal = 8110;
        public const int Attr_FROM_HvgXraySyncIn_W = 8111;
        public const int Attr_FROM_HvgXraySyncIn_W_SetVal = 8112;
        public const int Attr_FROM_ImageIndexChannelMode_W = 8113;
        public const int Attr_FROM_ImageIndexChannelMode_W_SetVal = 8114;
        public const int Attr_FROM_ImageIndexChannelProtocol_W = 8115;
        public const int Attr_FROM_ImageIndexChannelProtocol_W_SetVal = 8116;
        public const int Attr_FROM_InnerSubFlowSwitch_W = (int)Enm_AttrId.Attr_FROM_InnerSubFlow_W;
        public const int Attr_FROM_InnerSubFlowSwitch_W_SetVal = 8118;
        public const int Attr_FROM_AutoSleepIdleTime_W = 8119;
        public const int Attr_FROM_AutoSleepIdleTime_W_SetVal = 8120;
        public const int Attr_FROM_ROIColStartPos_W = 8121;
        public const int Attr_FROM_ROIColStartPos_W_SetVal = 8122;
        public const int Attr_FROM_ROIRowStartPos_W = 8123;
        public const int Attr_FROM_ROIRowStartPos_W_SetVal = 8124;
        public const int Attr_FROM_ROIColEndPos_W = 8125;
        public const int Attr_FROM_ROIColEndPos_W_SetVal = 8126;
        public const int Attr_FROM_ROIRowEndPos_W = 8127;
        public const int Attr_FROM_ROIRowEndPos_W_SetVal = 8128;
        public const int Attr_FROM_HighPrecisionSyncExpTime = 8129;
        public const int Attr_FROM_HighPrecisionSequenceIntervalTime = 8130;
        public const int Attr_FROM_HighPrecisionSequenceIntervalTime_W_SetVal = 8131;
        public const int Attr_FROM_HWPreOffsetBase = 8132;
        public const int Attr_FROM_HWPreOffsetBase_W_SetVal = 8133;
        public const int Attr_FROM_NetworkBand = 8134;
        public const int Attr_FROM_NetworkBand_W_SetVal = 8135;
        public const int Attr_FROM_NUMAfterExp = 8136;
        public const int Attr_FROM_NUMAfterExp_W_SetVal = 8137;
        public const int Attr_FROM_XCombWiseType = 8138;
        public const int Attr_FROM_XCombWiseType_W_SetVal = 8139;
        public const int Attr_FROM_YCombWiseType = 8140;
        public const int Attr_FROM_YCombWiseType_W_SetVal = 8141;
        public const int Attr_FROM_DataPacketSize = 8142;
        public const int Attr_FROM_DataPacketSize_W_SetVal = 8143;
        /// <summary>
        /// Both names here carry a direction suffix: 8144 reads the value and 8145 writes it.
        /// </summary>
        public const int Attr_FROM_AutoWakeUpTime_R_GetVal = 8144;
        public const int Attr_FROM_AutoWakeUpTime_W_SetVal = 8145;
        public const int Attr_FROM_AutoPowerOffTime = 8146;
        public const int Attr_FROM_AutoPowerOffTime_W_SetVal = 8147;
        public const int Attr_FROM_WarningTemperatureLevel = 8148;
        public const int Attr_FROM_WarningTemperatureLevel_W_SetVal = 8149;
        public const int Attr_FROM_PowerOffTemperatureLevel = 8150;
        public const int Attr_FROM_PowerOffTemperatureLevel_W_SetVal = 8151;
        public const int Attr_FROM_FreesyncInnerRatio = 8152;
        public const int Attr_FROM_FreesyncInnerRatio_W_SetVal = 8153;
        public const int Attr_FROM_FreesyncOuterRatio = 8154;
        public const int Attr_FROM_FreesyncOuterRatio_W_SetVal = 8155;
        public const int Attr_FROM_AnitInterferLevel = 8156;
        public const int Attr_FROM_AnitInterferLevel_W_SetVal = 8157;
        public const int Attr_FROM_AEDMethod = 8158;
        public const int Attr_FROM_AEDMethod_W_SetVal = 8159;
        public const int Attr_FROM_FactoryMapMethod = 8160;
        public const int Attr_FROM_FactoryMapMethod_W_SetVal = 8161;
        /// <summary>
        /// The iAEC and HVG pairs name the write ID with a bare _W suffix, but it is still the read
        /// ID plus 1.
        /// </summary>
        public const int Attr_FROM_iAEC_Total_Region_Count = 8162;
        public const int Attr_FROM_iAEC_Total_Region_Count_W = 8163;
        public const int Attr_FROM_iAEC_Read_Fill_Count = 8164;
        public const int Attr_FROM_iAEC_Read_Fill_Count_W = 8165;
        public const int Attr_FROM_iAEC_Read_Location = 8166;
        public const int Attr_FROM_iAEC_Read_Location_W = 8167;
        public const int Attr_FROM_iAEC_Read_Space_Num = 8168;
        public const int Attr_FROM_iAEC_Read_Space_Num_W = 8169;
        public const int Attr_FROM_iAEC_Gate_Fill_Count = 8170;
        public const int Attr_FROM_iAEC_Gate_Fill_Count_W = 8171;
        public const int Attr_FROM_iAEC_Gate_Location = 8172;
        public const int Attr_FROM_iAEC_Gate_Location_W = 8173;
        public const int Attr_FROM_iAEC_Gate_Space_Num = 8174;
        public const int Attr_FROM_iAEC_Gate_Space_Num_W = 8175;
        public const int Attr_FROM_iAEC_Line_In_Gate = 8176;
        public const int Attr_FROM_iAEC_Line_In_Gate_W = 8177;
        public const int Attr_FROM_iAEC_Connect_Type = 8178;
        public const int Attr_FROM_iAEC_Connect_Type_W = 8179;
        public const int Attr_FROM_HVG_Delay_Time = 8180;
        public const int Attr_FROM_HVG_Delay_Time_W = 8181;
        /// <summary>
        /// The Fsync pairs use a _SetVal suffix without _W, still read ID plus 1.
        /// </summary>
        public const int Attr_FROM_FsyncParalClearTimes = 8182;
        public const int Attr_FROM_FsyncParalClearTimes_SetVal = 8183;
        public const int Attr_FROM_FsyncFastScanCpvCycle = 8184;
        public const int Attr_FROM_FsyncFastScanCpvCycle_SetVal = 8185;
        public const int Attr_FROM_FsyncTriggerCheckTimeout = 8186;
        public const int Attr_FROM_FsyncTriggerCheckTimeout_SetVal = 8187;
        public const int Attr_FROM_FsyncSegmentThreshold = 8188;
        public const int Attr_FROM_FsyncSegmentThreshold_SetVal = 8189;
        public const int Attr_FROM_FsyncLineThreshold = 8190;
        public const int Attr_FROM_FsyncLineThreshold_SetVal = 8191;
        public const int Attr_FROM_FsyncFalseTrigUnresponseStageTime = 8192;
        public const int Attr_FROM_FsyncFalseTrigUnresponseStageTime_SetVal = 8193;
        public const int Attr_FROM_FsyncParalClearLine = 8194;
        public const int Attr_FROM_FsyncParalClearLine_SetVal = 8195;
        public const int Attr_FROM_LowPowerWarnThreshold = 8196;
        public const int Attr_FROM_LowPowerWarnThreshold_SetVal = 8197;
        public const int Attr_FROM_ShutDownWarnThreshold = 8198;
        public const int Attr_FROM_ShutDownWarnThreshold_SetVal = 8199;
        // 16 test parameters and 32 debug parameters with consecutive IDs from each base.
        public const int Attr_FROM_UserPara0 = 8400;
        public const int Attr_FROM_UserPara0_SetVal = 8420;
        public const int Attr_FROM_UserPara0_rsrv = 8440;
        public const int Attr_FROM_UserPara0_SetVal_rsrv = 8480;
        public const int Attr_Flat_DongleVersion = 8520;

        /// <summary>
        /// Display text for each nEventID. Keys must be distinct, because a duplicate in this
        /// initializer throws when SdkInterface is first used. An ID missing from the table is not
        /// found, and key 0 holds the text for an unknown event.
        /// </summary>
        public static readonly Dictionary<int, string> EventTable = new Dictionary<int, string>
        {
            { 0, "Unknown event" },
            { 4, "Task succeed" },
            { 5, "Task failed" },
            { 6, "Task canceled" },
            { 1001, "Image received" },
            { 1002, "Preview image received" },
            { 1005, "Exposure window opened" },
            { 1006, "Exposure window closed" },
            { 1008, "Exposure prohibited" },
            { 1012, "Image received (multi-frame)" },
            { 1020, "Auto power off" },
            { 2003, "Warning" },
            { 2004, "Frame rate mismatch" },
            { 2005, "Battery warning" },
            { 2009, "Control box connection" },
            { 2010, "Region selection conflict" },
            { 2011, "Signal warning" },
            { 2017, "Region state" },
            { 2018, "Control box control lost" },
            { 2031, "Panel self-test failed" },
            { 2032, "iAEC box connection unstable" },
            { (int)IMGSDK.EventEnum.EN_SDK_INIT_EVENT, "SDK init" },
            { (int)IMGSDK.EventEnum.EN_DETECTOR_CONNECTION_EVENT, "Connection" },
            { (int)IMGSDK.EventEnum.EN_DETECTOR_ATTRIB_CHANGED, "Attribute changed" },
            { Evt_FROM_CmdOk, "Factory ROM command succeed" },
            { Evt_FROM_CmdFail, "Factory ROM command failed" },
        };

        /// <summary>
        /// The ID comes back through nDetectorID. Managed code must keep fpCallback referenced
        /// until Destroy, since the marshaler does not keep a delegate alive after the call, and
        /// native code would then call a collected delegate.
        /// </summary>
        [DllImport("FpdSdk", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public static extern int Create(string pszWorkDir, FnCallback fpCallback, ref int nDetectorID);

        /// <summary>
        /// Ends the detector started by Create; only after this can the callback delegate passed to
        /// Create be released.
        /// </summary>
        [DllImport("FpdSdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern int Destroy(int nDetectorID);

        /// <summary>
        /// pszVersion needs room for MAX_STR_LEN characters.
        /// </summary>
        [DllImport("FpdSdk", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public static extern int GetSdkVersion(StringBuilder pszVersion);

        /// <summary>
        /// Because the callback finishes before ScanOnce returns, a delegate held for the length of
        /// this call is enough; pProfiles is read inside the callback.
        /// </summary>
        [DllImport("FpdSdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern int ScanOnce(FnScanResult fpCallback);

        /// <summary>
        /// [In] sends the array to native code without copying changes back; nParCount is passed
        /// separately and must match the number of elements the native side may read.
        /// </summary>
        [DllImport("FpdSdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern int Invoke(int nDetectorID, int nCommandID, [In] TelmeNiaCmdParam[] pars, int nParCount);

        /// <summary>
        /// Cancels the running task; it ends with a task-canceled event.
        /// </summary>
        [DllImport("FpdSdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern int Abort(int nDetectorID);

        [DllImport("FpdSdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern int EnablePullImage(int nDetectorID, int nEnable);

        [DllImport("FpdSdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern int MonitorImage(int nDetectorID, int nEnable);

        /// <summary>
        /// var goes by ref, so native code reads the struct in place; vt must name the member of
        /// val that holds the value.
        /// </summary>
        [DllImport("FpdSdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern int SetAttr(int nDetectorID, int nAttrID, ref TelmeNiaVariant var);

        /// <summary>
        /// fVal stays 0 and strVal null; only nVal and vt carry the value.
        /// </summary>
        public static int SetAttr(int nDetectorID, int nAttrID, int nValue)
        {
            TelmeNiaVariant var = new TelmeNiaVariant();
            var.vt = TELMENIA_VAR_TYPE.TELMENIA_VAR_INT;
            var.val.nVal = nValue;
            return SetAttr(nDetectorID, nAttrID, ref var);
        }

        public static int SetAttr(int nDetectorID, int nAttrID, float fValue)
        {
            TelmeNiaVariant var = new TelmeNiaVariant();
            var.vt = TELMENIA_VAR_TYPE.TELMENIA_VAR_FLOAT;
            var.val.fVal = fValue;
            return SetAttr(nDetectorID, nAttrID, ref var);
        }

        /// <summary>
        /// The text travels in strVal's fixed MAX_STR_LEN buffer, so longer values do not arrive
        /// whole.
        /// </summary>
        public static int SetAttr(int nDetectorID, int nAttrID, string strValue)
        {
            TelmeNiaVariant var = new TelmeNiaVariant();
            var.vt = TELMENIA_VAR_TYPE.TELMENIA_VAR_STRING;
            var.val.strVal = strValue;
            return SetAttr(nDetectorID, nAttrID, ref var);
        }

        /// <summary>
        /// Fills var by ref; read the member of val that the returned vt names.
        /// </summary>
        [DllImport("FpdSdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern int GetAttr(int nDetectorID, int nAttrID, ref TelmeNiaVariant var);

        /// <summary>
        /// Integer value of an attribute, 0 when it cannot be read.
        /// </summary>
        public static int GetAttrInt(int nDetectorID, int nAttrID)
        {
            // The variant starts zeroed and GetAttr's result code is not examined, which is where
            // the 0 for an unreadable attribute comes from; a float attribute also yields nVal
            // here, not fVal.
            TelmeNiaVariant var = new TelmeNiaVariant();
            GetAttr(nDetectorID, nAttrID, ref var);
            return var.val.nVal;
        }

        [DllImport("FpdSdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern int GetAttrInfo(int nDetectorID, int nAttrID, ref AttrInfo info);

        /// <summary>
        /// First step of listing attributes: the count returned here sizes the array passed to
        /// GetAttrIDList.
        /// </summary>
        [DllImport("FpdSdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern int GetAttrsCount(int nDetectorID, ref int nCount);

        /// <summary>
        /// [Out] copies the IDs written by native code back into the managed array; nCount must not
        /// exceed its length.
        /// </summary>
        [DllImport("FpdSdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern int GetAttrIDList(int nDetectorID, [Out] int[] pnAttrIDs, int nCount);

        /// <summary>
        /// The count returned here sizes the unmanaged buffer for GetEnumItemList, nCount *
        /// Marshal.SizeOf(EnumItem) bytes; e.g. 5 items take 5 times that size.
        /// </summary>
        [DllImport("FpdSdk", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public static extern int GetEnumItemsCount(string pszEnumTypeName, ref int nCount);

        /// <summary>
        /// pItems must hold nCount EnumItem structs.
        /// </summary>
        [DllImport("FpdSdk", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public static extern int GetEnumItemList(string pszEnumTypeName, IntPtr pItems, int nCount);

        [DllImport("FpdSdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern int GetAuthority(ref int nAuthority);

        [DllImport("FpdSdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern int GetErrInfo(int nErrorCode, ref ErrorInfo info);

        /// <summary>
        /// The count returned here sizes the unmanaged buffer of ProdInfo structs passed to
        /// GetProdList.
        /// </summary>
        [DllImport("FpdSdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern int GetProdCount(ref int nCount);

        /// <summary>
        /// pProdList must hold nCount ProdInfo structs.
        /// </summary>
        [DllImport("FpdSdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern int GetProdList(IntPtr pProdList, int nCount);

        /// <summary>
        /// Takes a product number such as ProdInfo.nProdNo or DetectorProfile.nProdNo and fills
        /// info by ref.
        /// </summary>
        [DllImport("FpdSdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern int GetProdInfoEx(int nProdNo, ref ProdInfoEx info);

        /// <summary>
        /// Opens a defect template; the buffers stay valid until CloseDefectTemplateFile.
        /// pDefectBuf holds one byte per pixel (non-zero: defect).
        /// </summary>
        [DllImport("FpdSdk", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public static extern int OpenDefectTemplateFile(string pszFilePath, ref IntPtr pHandle, ref ushort nWidth, ref ushort nHeight,
            ref IntPtr pDefectBuf, ref IntPtr pCoordinateBuf, ref IntPtr pCommentsBuf, ref IntPtr pFpdModeCoordinateBuf);

        /// <summary>
        /// Takes the handle that OpenDefectTemplateFile returned through pHandle.
        /// </summary>
        [DllImport("FpdSdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern int SaveDefectTemplateFile(IntPtr pHandle);

        /// <summary>
        /// After this the buffers returned by OpenDefectTemplateFile are no longer valid and must
        /// not be read.
        /// </summary>
        [DllImport("FpdSdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern int CloseDefectTemplateFile(IntPtr pHandle);

        /// <summary>
        /// Tags the defects of a 16-bit image into pDefectTags (one byte per pixel); the dummy
        /// borders are not tagged. pPoints/pPointCount may be null.
        /// </summary>
        [DllImport("FpdSdk", CallingConvention = CallingConvention.Cdecl)]
        public static extern int CalcDefectWithImageData(IntPtr pImageData, ushort nWidth, ushort nHeight, ushort nDummyTop, ushort nDummyBottom,
            ushort nDummyLeft, ushort nDummyRight, IntPtr pDefectTags, IntPtr pPoints, IntPtr pPointCount);
    }
}
