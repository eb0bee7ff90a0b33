/*
 * Declares command codes, command-outcome states and panel power states for a popup's command
 * execution, where EXECUITEM pairs a command with a cycle count, timeout and string parameter. It
 * also defines a section header and a packed 128-byte control-box parameter block.
 */
namespace iDetector.PopupWnds
{
	public enum CMDSTATE
	{
		Proc_Idle = 0,	//空闲
		Proc_Called = 1,//被调用
		Proc_Succeed = 2,//命令已执行，并且命令执行成功
		Proc_Failed = 3	//命令已执行，并且命令执行失败
	}

	public enum FPDSTATE
	{
		STA_OFFLINE = 0,//平板掉电或未找到平板，退出重新进入
		STA_SLEEP = 1,//平板休眠
		STA_WAKEUP = 2,//平板唤醒
		STA_OPERATION = 3//平板采集
	}

	public enum EXECUCMD
	{ 
		WZD_PREPCAP = 0,//准备采集
		WZD_ACQ2 = 1,//2帧采集并处理,返回ACQ3.2TEST.Raw
		WZD_SLEEP = 2,//平板休眠
		WZD_WAKEUP = 3,//平板唤醒
		WZD_REC_INFO = 4,//记录平板信息
		WZD_UART_SEND =5,//向下位机发送命令
		WZD_JUDGE_IMG = 6,//判断图像是否有效
		WZD_WRITE_RAM = 7,//写SRAM
		WZD_STARTACQ = 8,//开始采集
		WZD_EMPTY = 9//空白
	}

	public struct EXECUITEM
	{
		public EXECUCMD cmd;
		public int cycle;
		public int timeout;
		public string cmdparam;
	}
	

	#region Detector Defined Structures
    /// <summary>
    /// Has no StructLayout attribute, so the default sequential layout applies: a 4-byte length
    /// followed by 12 inline reserved bytes, 16 bytes in all.
    /// </summary>
    public struct SectionHeader
	{
		public uint uDataLen;
		[System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 12)]
		public byte[]	Reserved;
	}

	/// <summary>
	/// Pack = 1 leaves no padding: 20 + 4 + 4 + 2 + 98 = 128 bytes, with the two trigger flags at
	/// offsets 28 and 29.
	/// </summary>
	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Pack =1)]
	public struct IDCCtrlBoxParams
	{
		[System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 20)]
		public byte[]	bySN;
		public byte     ucVerByte0;
		public byte     ucVerByte1;
		public byte     ucVerByte2;
		public byte     ucVerByte3;
		public byte     ucIPByte0;
		public byte     ucIPByte1;
		public byte     ucIPByte2;
		public byte     ucIPByte3;
		public byte     TriggerSignal;      //能否支持信号触发0/不支持 1/支持
		public byte     TriggerVoltage;     //能否支持电压触发0/不支持 1/支持
		[System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 98)]
		public byte[]	byReserved;
	}
	#endregion
}
