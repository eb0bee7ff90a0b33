using System;
using System.Runtime.InteropServices;

namespace iDetector
{
    /// <summary>
    /// Binding of the control box (iAEC box) library: scan, session, read/write/upgrade
    /// requests (Invoke) and their progress; results come back through the registered callbacks
    /// (RAYEVT_DEVICE_TASK_RESULT events, IDCCtrlBoxParams for a read).
    /// </summary>
    public static class IDCCtrlBoxInterface
    {
        private const string DllName = "IDCCtrlBox";

        /// <summary>One found box: pProfile points to an IDCCtrlBoxParams.</summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void ScanCallbackHandler(IntPtr pProfile);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void DeviceTaskResultCallback(int nEventID, int nParam1, int nParam2, int nPtrParamLen, IntPtr pParam);

        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int RegisterTaskResultNotify(DeviceTaskResultCallback callback);

        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int RegisterScanNotify(ScanCallbackHandler callback);

        /// <summary>Opens the session to one box; pConnParams points to an IDCCtrlBoxConnParams.</summary>
        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int InitLibrary(IntPtr pConnParams);

        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int UnInitLibrary();

        /// <summary>Scans from the given local address; 0 when the scan started.</summary>
        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public static extern int ScanDevice(string strLocalIP);

        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int Invoke(int nCmdId, [In, Out] TelmeNiaCmdParam[] pars, int nParCount);

        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int QueryTransactionProgress(ref int nProgress);
    }
}
