/*
 * Exposes three fixed SQLite file names for WiFi channel data: one in the program directory, one
 * in the work directory and one in the detector directory. This class only returns the names and
 * opens nothing itself.
 */
using System.Data.SQLite;

namespace iDetector
{
    /// <summary>
    ///  WifiPage请求加载信道数据库类
    /// </summary>
    public class WifiChannelLoader
    {
        //程序运行目录的Wifi信道配置库
        public static string WIFI_CHANNEL_IN_RUNPATH
        {
            get { return "CountryChannels.db"; }
        }

        //检测器工作目录的Wifi信道配置库
        public static string WIFI_CHANNEL_IN_WORKDIR
        {
            get { return "CountryChannelsDir.db"; }
        }

        //检测器目录的Wifi信道配置库
        public static string WIFI_CHANNEL_IN_DETECTOR
        {
            get { return "CountryChannelsDet.db"; }
        }
    }
}
