using System;
using System.IO;

namespace iDetector
{
    public struct DicomInfo
    {
        public int nWidth;
        public int nHeight;
    }

    /// <summary>
    /// Reads the image description of a DICOM file written by DCMSave.
    /// </summary>
    public static class IDicom
    {
        /// <summary>
        /// 0 when the header was read.
        /// </summary>
        public static int DCM_LoadDicomFileInfo(string path, ref DicomInfo info)
        {
            try
            {
                using (FileStream file = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    long pixelOffset = 0;
                    int frames = 1;
                    if (!Cinema.DCMSave.ReadHeader(file, ref info.nWidth, ref info.nHeight, ref frames, ref pixelOffset))
                    {
                        return 1;
                    }
                    return 0;
                }
            }
            catch (Exception)
            {
                return 1;
            }
        }
    }
}
