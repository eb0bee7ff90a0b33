/*
 * Declares cdecl entry points into the native PostProcess library, each returning an int status.
 * Denoise by previous frames runs as Initialize (pixel count, noise coefficient, frame limit),
 * then Do per frame from a source to a destination buffer, then Uninitialize. Offline correction
 * follows the same Initialize, Apply and Uninitialize pattern around an instance pointer.
 */
using System;
using System.Runtime.InteropServices;

namespace iDetector
{
    /// <summary>
    /// The PostProcess library: sequence denoise by previous frames and offline correction.
    /// It processes only after SetUserCode has been given its licence code.
    /// </summary>
    public static class PostProcess
    {
        /// <summary>
        /// CharSet.Ansi passes the code as a single-byte string.
        /// </summary>
        [DllImport("PostProcess", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public static extern int SetUserCode(string pszUserCode);

        [DllImport("PostProcess", CallingConvention = CallingConvention.Cdecl)]
        public static extern int InitializeDynamicProcessingByPreviousFrames(uint nPixels, float fNoiseCoeff, ushort nMaxFrames);

        [DllImport("PostProcess", CallingConvention = CallingConvention.Cdecl)]
        public static extern int DoDynamicProcessingByPreviousFrames(IntPtr pSrc, IntPtr pDst);

        [DllImport("PostProcess", CallingConvention = CallingConvention.Cdecl)]
        public static extern int UninitializeDynamicProcessingByPreviousFrames();

        /// <summary>
        /// The info struct is passed by reference, and its string fields are marshalled as ANSI by
        /// its layout. ppInstance is a raw pointer to memory the caller supplies to receive the
        /// instance.
        /// </summary>
        [DllImport("PostProcess", CallingConvention = CallingConvention.Cdecl)]
        public static extern int InitializeOfflineCorrection(ref OfflineCorrectionInfo info, IntPtr ppInstance);

        /// <summary>
        /// pImage and pParams are unmanaged pointers, so the caller must pin or allocate their
        /// buffers.
        /// </summary>
        [DllImport("PostProcess", CallingConvention = CallingConvention.Cdecl)]
        public static extern int ApplyOfflineCorrection(IntPtr pInstance, IntPtr pImage, IntPtr pParams, int nParamCount, int nReserved);

        [DllImport("PostProcess", CallingConvention = CallingConvention.Cdecl)]
        public static extern int UninitializeOfflineCorrection(IntPtr pInstance);
    }
}
