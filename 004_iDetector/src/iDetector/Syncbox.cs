/*
 * Exposes the native SyncBox library to managed code: each public method forwards to one cdecl
 * export and returns its int status code unchanged, with no checks, retries or exceptions of its
 * own. Values the box reports come back through ref int arguments that the native side writes.
 */
using System;
using System.Runtime.InteropServices;

namespace iDetector
{
    /// <summary>
    /// Binding of the sync box library: connect, state (0 unknown, 1 ready, 2 busy), tube ready
    /// time read/write and the detector bound to the box. 0 is success.
    /// </summary>
    public class Syncbox
    {
        /// <summary>
        /// The library name has no extension; on Windows, P/Invoke also tries it with .dll
        /// appended, and a missing library shows up as DllNotFoundException on the first call.
        /// </summary>
        private const string DllName = "SyncBox";

        /// <summary>
        /// Cdecl must match how the library exports its functions; a mismatch unbalances the stack
        /// in 32-bit processes.
        /// </summary>
        [DllImport(DllName, EntryPoint = "SyncboxConnect", CallingConvention = CallingConvention.Cdecl)]
        private static extern int NativeConnect();

        [DllImport(DllName, EntryPoint = "SyncboxDisconnect", CallingConvention = CallingConvention.Cdecl)]
        private static extern int NativeDisconnect();

        /// <summary>
        /// A ref int is marshalled as a pointer to the caller's variable, so the value the native
        /// call writes lands directly in it.
        /// </summary>
        [DllImport(DllName, EntryPoint = "SyncboxGetState", CallingConvention = CallingConvention.Cdecl)]
        private static extern int NativeGetState(ref int nState);

        [DllImport(DllName, EntryPoint = "SyncboxReadTubeReadyTime", CallingConvention = CallingConvention.Cdecl)]
        private static extern int NativeReadTubeReadyTime(ref int nReadyTime);

        [DllImport(DllName, EntryPoint = "SyncboxWriteTubeReadyTime", CallingConvention = CallingConvention.Cdecl)]
        private static extern int NativeWriteTubeReadyTime(int nReadyTime);

        [DllImport(DllName, EntryPoint = "SyncboxBindDetector", CallingConvention = CallingConvention.Cdecl)]
        private static extern int NativeBindDetector(int nDetectorID);

        [DllImport(DllName, EntryPoint = "SyncboxGetBindDetector", CallingConvention = CallingConvention.Cdecl)]
        private static extern int NativeGetBindDetector(ref int nDetectorID);

        public int SyncboxConncet()
        {
            return NativeConnect();
        }

        public int SyncboxDisconncet()
        {
            return NativeDisconnect();
        }

        public int SyncBoxState(ref int nState)
        {
            return NativeGetState(ref nState);
        }

        public int SyncBoxRead(ref int nReadyTime)
        {
            return NativeReadTubeReadyTime(ref nReadyTime);
        }

        public int SyncBoxWrite(int nReadyTime)
        {
            return NativeWriteTubeReadyTime(nReadyTime);
        }

        public int SyncBoxBind(int nDetectorID)
        {
            return NativeBindDetector(nDetectorID);
        }

        public int SyncBoxBindId(ref int nDetectorID)
        {
            return NativeGetBindDetector(ref nDetectorID);
        }
    }
}
