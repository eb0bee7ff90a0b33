/*
 * Plain data holder for one wireless network's SSID and signal level as text.
 */
namespace iDetector
{
    public class WirelessNetwork
    {
        public string SSID
        {
            get;
            set;
        }
        public string SignalLevel
        {
            get;
            set;
        }
    }
}
