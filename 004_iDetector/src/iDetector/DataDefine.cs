/*
 * Shared data definitions for the detector application, with no behaviour of their own. Delegates
 * fix the shape of SDK and control-box event callbacks, and plain structs carry image regions,
 * channel statistics, binding, database, update and editor settings. The Wi-Fi enums give several
 * names to one value so that differently spelled names compare equal. Structs with MarshalAs sizes
 * are mapped byte for byte to native memory, so their field order, types and array lengths fix
 * their size.
 */
using System;
using System.Runtime.InteropServices;

namespace iDetector
{
	#region SDK Callback Definition
	/// <summary>
	/// SDK的回调函数
	/// 调用语法：如果有回调函数，并且需处理回调事件，则实现本函数，并可添加自定义函数。
	/// </summary>
    public delegate void SdkCallbackEventHandler_WithImgParam(Detector sender,
        int nEventID,
        int nEventLevel,
        string strMsg,
        int nParam1,
        int nParam2,
        int nPtrParamLen,
        object pParam);

    /// <summary>
    /// Carries the same trailing parameters as the SDK callback but no sender, level or message
    /// string, so handlers get only the event ID and its parameters.
    /// </summary>
    public delegate void CtrlboxCallbackEventHandler_WithParam(int nEventID,
        int nParam1,
        int nParam2,
        int nPtrParamLen,
        object pParam);
    #endregion

	#region Detector Related Structures

	/// <summary>
	/// 探测器的当前状态
	/// </summary>
	public enum DetectorState
	{
		/// <summary>
		/// Bind is the first member, so the default value 0 means Bind, not Unknown.
		/// </summary>
		Bind,
		Ready,
		Unknown
	}

    public struct RegionInfo
    {
        public int nWidth;
        public int nHeight;
        public int nGateSize; //Gate尺寸
        public int nAfeSize; //Afe尺寸
        public int nGateTopEdge;//Gate上边沿
        public int nGateBottomEdge;//Gate下边沿
        public int nAfeLeftEdge;//Afe左边沿
        public int nAfeRightEdge ;//Afe右边沿
        /// <summary>
        /// ImgData is a separate managed array, and nothing here ties its length to nWidth *
        /// nHeight; a 3072 x 3072 region needs 9,437,184 elements, which the caller sets.
        /// </summary>
        public UInt16[] ImgData;
    };

    public struct GateLineInfo
    {
        public int nHeight;
        public int nGateSize;
        public int nGateEdge; //Gate边沿
    };

    public struct AfeLineInfo
    {
        public int nWidth;
        public int nAfeSize; //Afe尺寸
    };

    public struct RectInfo
    {
        public int top;
        public int bottom;
        public int left;
        public int right;
    };

    public struct ValueInfo
    {
        /// <summary>
        /// 偶通道平均值
        /// </summary>
        public double dwEvenAVG;
        /// <summary>
        /// 偶通道标准方差
        /// </summary>
        public double dwEvenSV;
        /// <summary>
        /// 奇通道平均值
        /// </summary>
        public double dwOddAVG;
        /// <summary>
        /// 奇通道标准方差
        /// </summary>
        public double dwOddSV;		
    };

	public struct DeteBindInfo
	{
		public string strBindName;
		public int nDetectorID;
	};

	public struct DataBaseInfo
	{
		public string Server;
		public uint Port;
		public string DataBaseName;
		public string DataBaseUserName;
		public string DataBaseUserPassword;
		public string UserName;
		public string UserPassWord;
	}

	public struct DetectorBind
	{
		public string	strWorkDir;
		public string	strSN;
		public string	strBindName;
        public string   strLocalIP;
        public string strProductType;
    };

	/// <summary>
	/// Numbering starts at 1, so default(Enm_SeqSettingtype), which is 0, matches none of the named
	/// members.
	/// </summary>
	public enum Enm_SeqSettingtype
	{
		Save = 1,
		Setting = 2,
		ProcessImg = 3,
		Correction = 4
	}

    /// <summary>
    /// Zero is enum_state_unknown, so an unset field of this type reads as unknown rather than as a
    /// real state.
    /// </summary>
    public enum Enum_MACState
    {
        enum_state_unknown = 0,     ///Unknown
        enum_state_unused = 1,      ///Unused
        enum_state_applied = 2,     ///Applied
        enum_state_inProcess = 3,   ///InProcess
        enum_state_used = 4,        ///Used
        enum_state_recyclied = 5    ///Recyclide mac ID
    };

	/// <summary>
	/// 升级信息
	/// </summary>
	public struct stUpdateFileInfo
	{
		public int nCur;
		public int nDeviceType;
		public string strDesc;
		/// <summary>
		/// The new version is kept both as display text and as the integer NewVerValue, which pairs
		/// with CurVerValue for a numeric comparison.
		/// </summary>
		public string NewVersion;
		public string DeviceTypeName ;
		public int NewVerValue;
		public int CurVerValue ;
	}

	#region 升级相关
	/// <summary>
	/// Serves only as a holder of constants: the culture names are read as StringLanguage.English
	/// and StringLanguage.Chinese without any instance.
	/// </summary>
	public struct StringLanguage
	{
        public const string English = "en-US";
        public const string Chinese = "zh-CN";
	};
	#endregion
	#endregion

	#region Array Image Display
    /// <summary>
    /// 缺陷数据处理
    /// </summary>
    public delegate void SaveDefectHandler(byte[] data);
    public delegate void ToolTipMsgDel(string msg);
    public delegate void UpdateTitleDel(string title);
    #endregion

	#region 定义传感器事件

    public enum SensorType
    {
        ReadOnly,
        ReadWrite,
        ReadInput
    }

	// SensorEventHandler stands in CtrSensorEditor.xaml.cs (the copy its events use); this second copy is dropped.
	#endregion

	#region Generic Attributes
	// Enm_EditorType stands in CtrCfgEditor.cs (EDIT_ENM = 0, the copy its editor uses); this second copy is dropped.

	public struct APWriteParams
	{
		/// <summary>
		/// Holds both an integer and a string value next to a type field; the struct itself does
		/// not choose between them.
		/// </summary>
		public int AttrWriteID;
		public int nValue;
		public string strValue;
		public TELMENIA_VAR_TYPE type;
	};

	public struct AttrEditorStyle
	{
		public bool bCheckBoxForIntType;
		public int nLabelColWidth;
		public int nReadColWidth;
		public int nWriteColWidth;

		public int nEditorColWidth;
		public int nBtnColWidth;
	};
	#endregion

    #region 探测器新增功能
    /// <summary>
    /// No StructLayout is given, so the default sequential layout applies, and the three fixed
    /// arrays marshal inline as 20 + 64 + 64 = 148 bytes.
    /// </summary>
    public struct IDCCtrlBoxConnParams
    {
        [System.Runtime.InteropServices.MarshalAs(UnmanagedType.ByValArray, SizeConst = 20)]
        public byte[] bySN;
        [System.Runtime.InteropServices.MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public byte[] byHostIP;
        [System.Runtime.InteropServices.MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public byte[] byRemoteIP;
    }
}

/// <summary>
/// Aliases share their underlying value, so _2_4G, Low_Frequency and Enm_Wifi_Freq_2GHz all equal
/// 0, and Enum.ToString on such a value is not guaranteed to return a particular one of its names.
/// </summary>
public enum Enm_Wifi_Frequency
{
    Enm_Wifi_Freq_2GHz,
    Enm_Wifi_Freq_5GHz,
    // The spellings the channel table, the channel database and the Wi-Fi page use.
    _2_4G = Enm_Wifi_Freq_2GHz,
    _5_8G = Enm_Wifi_Freq_5GHz,
    Low_Frequency = Enm_Wifi_Freq_2GHz,
    High_Frequency = Enm_Wifi_Freq_5GHz,
    __Enm_Wifi_Frequency5G = Enm_Wifi_Freq_5GHz
}

/// <summary>
/// Only four distinct values, 0 to 3, exist, each with three names, so a switch cannot list two
/// aliases of the same value as separate cases.
/// </summary>
public enum Enm_Wifi_BandWidth
{
	Enm_Wifi_Band_HT20,
	Enm_Wifi_Band_HT40_Plus,
	Enm_Wifi_Band_HT40_Minus,
	Enm_Wifi_Band_HT80,
	// The spellings the channel table and the channel database use.
	standard = Enm_Wifi_Band_HT20,
	_40M_Plus = Enm_Wifi_Band_HT40_Plus,
	_40M_minus = Enm_Wifi_Band_HT40_Minus,
	_80M = Enm_Wifi_Band_HT80,
	BandWidth_20M = Enm_Wifi_Band_HT20,
	BandWidth_40MPlus = Enm_Wifi_Band_HT40_Plus,
	BandWidth_40MMinus = Enm_Wifi_Band_HT40_Minus,
	BandWidth_80M = Enm_Wifi_Band_HT80
}

/// <summary>
/// Unlike HighFrequencyChannel, the low band carries no HT80 channel string.
/// </summary>
public struct LowFrequencyChannel
{
    public string HT20;
    public string HT40Plus;
    public string HT40Minus;
}

public struct HighFrequencyChannel
{
    public string HT20;
    public string HT40Plus;
    public string HT40Minus;
    public string HT80;
}

public struct CountryChannels
{
    public LowFrequencyChannel LowFrequency;
    public HighFrequencyChannel HighFrequency;
    /// <summary>
    /// default(CountryChannels) has Empty false and every channel string null, so a
    /// zero-initialised value does not mark itself as empty.
    /// </summary>
    public bool Empty;
}

namespace iDetector
{
    /// <summary>
    /// Same name as the struct in PopWndProg.cs, which lives in iDetector.PopupWnds; each window
    /// uses its own. Packed: 20 + 4 + 4 + 2 + 4 + 2 + 4 + 8 + 80 = 128 bytes, the same
    /// total as that struct.
    /// </summary>
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Pack = 1)]
    public struct IDCCtrlBoxParams
    {
        [System.Runtime.InteropServices.MarshalAs(UnmanagedType.ByValArray, SizeConst = 20)]
        public byte[] strSN;
        public byte ucVerM;
        public byte ucVerR;
        public byte ucVerP;
        public byte ucVerS;
        public byte ucIPByte0;
        public byte ucIPByte1;
        public byte ucIPByte2;
        public byte ucIPByte3;
        public byte TriggerSignal;      //能否支持信号触发0/不支持 1/支持
        public byte TriggerVoltage;     //能否支持电压触发0/不支持 1/支持
        //探测器配置信息
        public byte ucDetIPByte0;
        public byte ucDetIPByte1;
        public byte ucDetIPByte2;
        public byte ucDetIPByte3;
        /// <summary>
        /// With Pack = 1 this 2-byte port sits unaligned at offset 34, after 20 + 4 + 4 + 2 + 4
        /// bytes; strDgSN starts at 40 and byReserved at 48.
        /// </summary>
        public UInt16 usDetPort;
        //软件版本号
        public byte ucDgVerM;
        public byte ucDgVerR;
        public byte ucDgVerP;
        public byte ucDgVerS;
        //探测器序列号
        [System.Runtime.InteropServices.MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        public byte[] strDgSN;
        [System.Runtime.InteropServices.MarshalAs(UnmanagedType.ByValArray, SizeConst = 80)]
        public byte[] byReserved;
    }

    //补偿效率验数据定义
    public struct GateValueInfo
    {
        public int nWidth;
        public int nHeight;
        public UInt16[] ImgData;
    }

    public struct DefectMapInfo
    {
        public int nWidth;
        public int nHeight;
        /// <summary>
        /// The defect map is a byte array, unlike the UInt16 image arrays of the region and gate
        /// structs, and its length is not checked against nWidth * nHeight.
        /// </summary>
        public byte[] defectMapData;
    }

    /// <summary>
    /// Calib Pass Map & VT Map Item
    /// </summary>
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Pack = 1)]
    public struct stVTMapItem
    {
        /// <summary>
        /// Packs to 16 bytes; the first 12 match stOldVTMapItem field for field, with CapSel added
        /// at offset 12.
        /// </summary>
        public int PGA;
        public int Binning;
        public float VTValue;
        public int CapSel;
    }

    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Pack = 1)]
    public struct stOldVTMapItem
    {
        public int PGA;
        public int Binning;
        public float VTValue;
    }
    #endregion

    #region FPD Sleep/Wakeup
    /// <summary>
    /// Internal and numbered from 1, so 0 is neither Wakeup nor Sleep.
    /// </summary>
    enum Enm_FPDSleepStatus
    {
        Wakeup = 1,
        Sleep = 2
    };
    #endregion
    #region 自检

    public enum Enm_SupportEnmType
    {
        Enm_TriggerVoltage = 0,
        Enm_TriggerSingal = 1
    }
    #endregion
}
