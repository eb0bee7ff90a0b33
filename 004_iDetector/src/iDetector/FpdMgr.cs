using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace iDetector.Core
{
    /// <summary>
    /// Creates and destroys the SDK's detector instances, hands each SDK event to its detector's
    /// SdkCallbackEvent, scans the network and polls the monitored attributes.
    /// </summary>
    public class FpdMgr
    {
        private Dictionary<int, Detector> _detectors = new Dictionary<int, Detector>();

        // Kept in fields so the native side never calls a collected delegate.
        private SdkInterface.FnCallback _fnCallback;
        private SdkInterface.FnScanResult _fnScanResult;

        public event EventHandler ScanResultNotify;

        /// <summary>
        /// Detectors found by the last scan.
        /// </summary>
        public List<DetectorProfile> ScanProfiles { get; private set; }

        public FpdMgr()
        {
            _fnCallback = OnSdkCallback;
            _fnScanResult = OnScanResult;
            ScanProfiles = new List<DetectorProfile>();
        }

        /// <summary>
        /// Creates the instance for a work directory (its config.ini names the product and SN).
        /// </summary>
        public int Create(string workDir, ref int id)
        {
            int nResult = SdkInterface.Create(workDir, _fnCallback, ref id);
            if (nResult == (int)ErrorCode.NO_ERROR)
            {
                lock (_detectors)
                {
                    _detectors[id] = new Detector(id);
                }
            }
            return nResult;
        }

        public Detector FindDetector(int id)
        {
            lock (_detectors)
            {
                Detector det;
                _detectors.TryGetValue(id, out det);
                return det;
            }
        }

        public int Destroy(int id)
        {
            int nResult = SdkInterface.Destroy(id);
            if (nResult == (int)ErrorCode.NO_ERROR)
            {
                lock (_detectors)
                {
                    _detectors.Remove(id);
                }
            }
            return nResult;
        }

        /// <summary>
        /// Scans once; ScanResultNotify reports the detectors found in ScanProfiles.
        /// </summary>
        public int StartScan()
        {
            return SdkInterface.ScanOnce(_fnScanResult);
        }

        public object GetVersion()
        {
            StringBuilder version = new StringBuilder(SdkInterface.MAX_STR_LEN);
            SdkInterface.GetSdkVersion(version);
            return version.ToString();
        }

        /// <summary>
        /// Reads the monitored attributes of every detector and reports the changed ones.
        /// </summary>
        public void DoCheckAttrValChanging()
        {
            Detector[] detectors;
            lock (_detectors)
            {
                detectors = _detectors.Values.ToArray();
            }
            foreach (Detector det in detectors)
            {
                det.AttrChangingMonitor.Update();
            }
        }

        private void OnSdkCallback(int nDetectorID, int nEventID, int nEventLevel, IntPtr pszMsg, int nParam1, int nParam2, int nPtrParamLen, IntPtr pParam)
        {
            Detector det = FindDetector(nDetectorID);
            if (det != null)
            {
                det.RaiseSdkCallbackEvent(nEventID, nEventLevel, Marshal.PtrToStringAnsi(pszMsg), nParam1, nParam2, nPtrParamLen, pParam);
            }
        }

        private void OnScanResult(int nCount, IntPtr pProfiles)
        {
            List<DetectorProfile> profiles = new List<DetectorProfile>();
            int nSize = Marshal.SizeOf(typeof(DetectorProfile));
            for (int i = 0; i < nCount; i++)
            {
                profiles.Add((DetectorProfile)Marshal.PtrToStructure(new IntPtr(pProfiles.ToInt64() + i * nSize), typeof(DetectorProfile)));
            }
            ScanProfiles = profiles;
            EventHandler handler = ScanResultNotify;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
    }
}
