/*
 * Declares a local-file load status numbered from 1, so 0 matches no member, and a struct of
 * multi-gain point settings.
 */
namespace iDetector.CorrectExUI.ViewModel
{
    public enum LoadLocalFileStatus
    {
        None = 1,
        Incomplete = 2,
        Ok = 3,
    }

    struct MultiGainInfo
    {
        public int IndexOfFirstPoint;
        public int PointNumber;
        public int FramesOfAllPoints;
        public int LightsOfAllPoints;
        public int ExpectedGrayOfFirstPoint;
        public int ExpedtedKV;
    }
}
