/*
 * Value type bundling a detector, its shell, and an SDK invoke proxy built from those two, so the
 * correction pages can pass them around together.
 */
using iDetector;

namespace CorrectUI
{
    public struct DetectorInfo
    {
        public SDKInvokeProxy InvokeProxy;
        public Detector Detector;
        public Shell Shell;

        public DetectorInfo(Detector instance, Shell shell)
        {
            Detector = instance;
            Shell = shell;
            // The proxy is created from the detector and shell passed in, so it matches the pair
            // stored in this value.
            InvokeProxy = new SDKInvokeProxy(Detector, shell);
        }
    }
}
