/*
 * Plain data carriers for correction file transfer: one describes an upload by mode and notice
 * text, the other a typed, indexed download entry.
 */
using iDetector;

namespace iDetector.CorrectExUI
{
    public struct UploadFileInfo
    {
        public string uploadInfo;
        public string modeName;
        public string noticeInfo;
    }

    public struct DownloadInfo
    {
        public int index;
        public Enm_FileTypes fileType;
        public string modeName;
        public string fullPath;
        public string desc;
        public int indexCount;
        public bool FixedIndex;
    };
}
