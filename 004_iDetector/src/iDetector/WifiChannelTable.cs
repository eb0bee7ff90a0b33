/*
 * Maps a country code, a frequency band and a bandwidth setting to a fixed list of allowed WiFi
 * channel numbers. The private static array holds every combination as one row, and
 * GetValidChannelList scans it in declaration order. It returns the Channels array of the first
 * row whose three keys all match, or null when none match. Nothing else shares or changes state,
 * and no setup call is needed. The table is built by the static field initializer before the
 * method first reads it.
 */
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Data.Linq.SqlClient;

namespace iDetector
{
    #region Defination
    /// <summary>
    /// Holds only static members, so callers use the class name, as in
    /// WifiChannelTable.GetValidChannelList(...). No instance state exists. Adding a country or
    /// band means adding ChannelTable rows to the array. The lookup method needs no change, because
    /// it compares the three key fields directly and keeps no index or per-country switch.
    /// </summary>
    public class WifiChannelTable
    {
        /// <summary>
        /// Each country code heads one group of seven rows in the same order: _2_4G with standard,
        /// _40M_minus and _40M_Plus, then _5_8G with standard, _40M_minus, _40M_Plus and _80M. No
        /// row pairs _2_4G with _80M, so that request finds nothing. In the 5 GHz rows, the
        /// _40M_minus list takes alternate entries of the standard list and _40M_Plus takes the
        /// ones between. For example, standard {36,40,44,48} splits into {36,44} and {40,48}. Many
        /// lists end in 0, and the Japan 2.4 GHz 40 MHz rows hold only 0. The lookup returns these
        /// zeros as ordinary elements.
        /// </summary>
        private static ChannelTable[] tables = new ChannelTable[]{ 
            new ChannelTable()
            {
                // The first group is keyed by Enm_Wifi_CountryCode.none and is a row like any
                // other. The lookup never falls back to it when another country has no match, so
                // it is returned only when none is passed explicitly. Because rows are scanned
                // from the top, a request for (none, _2_4G, standard) matches after a single
                // comparison and returns channels 1 through 13.
                CountryCode = Enm_Wifi_CountryCode.none,
                Frequency = Enm_Wifi_Frequency._2_4G,
                BandWidth = Enm_Wifi_BandWidth.standard,
                Channels = new int[] { 
                    1,2,3,4,5,6,7,8,9,10,11,12,13
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.none,
                Frequency = Enm_Wifi_Frequency._2_4G,
                BandWidth = Enm_Wifi_BandWidth._40M_minus,
                Channels = new int[] { 
                    1,2,3,4,5,6,7
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.none,
                Frequency = Enm_Wifi_Frequency._2_4G,
                BandWidth = Enm_Wifi_BandWidth._40M_Plus,
                Channels = new int[] { 
                    5,6,7,8,9,10,11,12,13
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.none,
                Frequency = Enm_Wifi_Frequency._5_8G,
                BandWidth = Enm_Wifi_BandWidth.standard,
                Channels = new int[] { 
                    149,153,157,161,165
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.none,
                Frequency = Enm_Wifi_Frequency._5_8G,
                BandWidth = Enm_Wifi_BandWidth._40M_minus,
                Channels = new int[] { 
                    149,157
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.none,
                Frequency = Enm_Wifi_Frequency._5_8G,
                BandWidth = Enm_Wifi_BandWidth._40M_Plus,
                Channels = new int[] { 
                    153,161
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.none,
                Frequency = Enm_Wifi_Frequency._5_8G,
                BandWidth = Enm_Wifi_BandWidth._80M,
                Channels = new int[] { 
                    153,161
                }
            },

            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.ETSI,
                Frequency = Enm_Wifi_Frequency._2_4G,
                BandWidth = Enm_Wifi_BandWidth.standard,
                Channels = new int[] { 
                    1,2,3,4,5,6,7,8,9,10,11,12,13
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.ETSI,
                Frequency = Enm_Wifi_Frequency._2_4G,
                BandWidth = Enm_Wifi_BandWidth._40M_minus,
                Channels = new int[] { 
                    1,2,3,4,5,6,7,8,9
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.ETSI,
                Frequency = Enm_Wifi_Frequency._2_4G,
                BandWidth = Enm_Wifi_BandWidth._40M_Plus,
                Channels = new int[] { 
                    5,6,7,8,9,10,11,12,13
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.ETSI,
                Frequency = Enm_Wifi_Frequency._5_8G,
                BandWidth = Enm_Wifi_BandWidth.standard,
                Channels = new int[] { 
                    36,40,44,48
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.ETSI,
                Frequency = Enm_Wifi_Frequency._5_8G,
                BandWidth = Enm_Wifi_BandWidth._40M_minus,
                Channels = new int[] { 
                    36,44
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.ETSI,
                Frequency = Enm_Wifi_Frequency._5_8G,
                BandWidth = Enm_Wifi_BandWidth._40M_Plus,
                Channels = new int[] { 
                    40,48
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.ETSI,
                Frequency = Enm_Wifi_Frequency._5_8G,
                BandWidth = Enm_Wifi_BandWidth._80M,
                Channels = new int[] { 
                    36,44
                }
            },

            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.FCC,
                Frequency = Enm_Wifi_Frequency._2_4G,
                BandWidth = Enm_Wifi_BandWidth.standard,
                Channels = new int[] { 
                    1,2,3,4,5,6,7,8,9,10,11,12,13
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.FCC,
                Frequency = Enm_Wifi_Frequency._2_4G,
                BandWidth = Enm_Wifi_BandWidth._40M_minus,
                Channels = new int[] { 
                    1,2,3,4,5,6,7,8,9
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.FCC,
                Frequency = Enm_Wifi_Frequency._2_4G,
                BandWidth = Enm_Wifi_BandWidth._40M_Plus,
                Channels = new int[] { 
                    5,6,7,8,9,10,11,12,13
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.FCC,
                Frequency = Enm_Wifi_Frequency._5_8G,
                BandWidth = Enm_Wifi_BandWidth.standard,
                Channels = new int[] { 
                    36,40,44,48
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.FCC,
                Frequency = Enm_Wifi_Frequency._5_8G,
                BandWidth = Enm_Wifi_BandWidth._40M_minus,
                Channels = new int[] { 
                    36,44
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.FCC,
                Frequency = Enm_Wifi_Frequency._5_8G,
                BandWidth = Enm_Wifi_BandWidth._40M_Plus,
                Channels = new int[] { 
                    40,48
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.FCC,
                Frequency = Enm_Wifi_Frequency._5_8G,
                BandWidth = Enm_Wifi_BandWidth._80M,
                Channels = new int[] { 
                    36,44
                }
            },

            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.MKK,
                Frequency = Enm_Wifi_Frequency._2_4G,
                BandWidth = Enm_Wifi_BandWidth.standard,
                Channels = new int[] { 
                    1,2,3,4,5,6,7,8,9,10,11,12,13
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.MKK,
                Frequency = Enm_Wifi_Frequency._2_4G,
                BandWidth = Enm_Wifi_BandWidth._40M_minus,
                Channels = new int[] { 
                    1,2,3,4,5,6,7,8,9
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.MKK,
                Frequency = Enm_Wifi_Frequency._2_4G,
                BandWidth = Enm_Wifi_BandWidth._40M_Plus,
                Channels = new int[] { 
                    5,6,7,8,9,10,11,12,13
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.MKK,
                Frequency = Enm_Wifi_Frequency._5_8G,
                BandWidth = Enm_Wifi_BandWidth.standard,
                Channels = new int[] { 
                    36,40,44,48
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.MKK,
                Frequency = Enm_Wifi_Frequency._5_8G,
                BandWidth = Enm_Wifi_BandWidth._40M_minus,
                Channels = new int[] { 
                    36,44
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.MKK,
                Frequency = Enm_Wifi_Frequency._5_8G,
                BandWidth = Enm_Wifi_BandWidth._40M_Plus,
                Channels = new int[] { 
                    40,48
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.MKK,
                Frequency = Enm_Wifi_Frequency._5_8G,
                BandWidth = Enm_Wifi_BandWidth._80M,
                Channels = new int[] { 
                    36,44
                }
            },

            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.IC,
                Frequency = Enm_Wifi_Frequency._2_4G,
                BandWidth = Enm_Wifi_BandWidth.standard,
                Channels = new int[] { 
                    1,2,3,4,5,6,7,8,9,10,11
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.IC,
                Frequency = Enm_Wifi_Frequency._2_4G,
                BandWidth = Enm_Wifi_BandWidth._40M_minus,
                Channels = new int[] { 
                    1,2,3,4,5,6,7
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.IC,
                Frequency = Enm_Wifi_Frequency._2_4G,
                BandWidth = Enm_Wifi_BandWidth._40M_Plus,
                Channels = new int[] { 
                    5,6,7,8,9,10,11
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.IC,
                Frequency = Enm_Wifi_Frequency._5_8G,
                BandWidth = Enm_Wifi_BandWidth.standard,
                Channels = new int[] { 
                    36,40,44,48,149,153,157,161,165
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.IC,
                Frequency = Enm_Wifi_Frequency._5_8G,
                BandWidth = Enm_Wifi_BandWidth._40M_minus,
                Channels = new int[] { 
                    36,44,149,157
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.IC,
                Frequency = Enm_Wifi_Frequency._5_8G,
                BandWidth = Enm_Wifi_BandWidth._40M_Plus,
                Channels = new int[] { 
                    40,48,153,161
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.IC,
                Frequency = Enm_Wifi_Frequency._5_8G,
                BandWidth = Enm_Wifi_BandWidth._80M,
                Channels = new int[] { 
                    36,44,153,161
                }
            },

            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.China,
                Frequency = Enm_Wifi_Frequency._2_4G,
                BandWidth = Enm_Wifi_BandWidth.standard,
                Channels = new int[] { 
                    1,2,3,4,5,6,7,8,9,10,11,12,13
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.China,
                Frequency = Enm_Wifi_Frequency._2_4G,
                BandWidth = Enm_Wifi_BandWidth._40M_minus,
                Channels = new int[] { 
                    1,2,3,4,5,6,7,8,9
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.China,
                Frequency = Enm_Wifi_Frequency._2_4G,
                BandWidth = Enm_Wifi_BandWidth._40M_Plus,
                Channels = new int[] { 
                    5,6,7,8,9,10,11,12,13
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.China,
                Frequency = Enm_Wifi_Frequency._5_8G,
                BandWidth = Enm_Wifi_BandWidth.standard,
                Channels = new int[] { 
                    36,40,44,48
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.China,
                Frequency = Enm_Wifi_Frequency._5_8G,
                BandWidth = Enm_Wifi_BandWidth._40M_minus,
                Channels = new int[] { 
                    36,44
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.China,
                Frequency = Enm_Wifi_Frequency._5_8G,
                BandWidth = Enm_Wifi_BandWidth._40M_Plus,
                Channels = new int[] { 
                    40,48
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.China,
                Frequency = Enm_Wifi_Frequency._5_8G,
                BandWidth = Enm_Wifi_BandWidth._80M,
                Channels = new int[] { 
                    36,44
                }
            },

            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.Japan,
                Frequency = Enm_Wifi_Frequency._2_4G,
                BandWidth = Enm_Wifi_BandWidth.standard,
                Channels = new int[] { 
                    1,2,3,4,5,6,7,8,9,10,11,12,13
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.Japan,
                Frequency = Enm_Wifi_Frequency._2_4G,
                BandWidth = Enm_Wifi_BandWidth._40M_minus,
                Channels = new int[] { 
                    0
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.Japan,
                Frequency = Enm_Wifi_Frequency._2_4G,
                BandWidth = Enm_Wifi_BandWidth._40M_Plus,
                Channels = new int[] { 
                    0
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.Japan,
                Frequency = Enm_Wifi_Frequency._5_8G,
                BandWidth = Enm_Wifi_BandWidth.standard,
                Channels = new int[] { 
                    36,40,44,48,149,153,157,161
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.Japan,
                Frequency = Enm_Wifi_Frequency._5_8G,
                BandWidth = Enm_Wifi_BandWidth._40M_minus,
                Channels = new int[] { 
                    36,44,149,157
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.Japan,
                Frequency = Enm_Wifi_Frequency._5_8G,
                BandWidth = Enm_Wifi_BandWidth._40M_Plus,
                Channels = new int[] { 
                    40,48,153,161
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.Japan,
                Frequency = Enm_Wifi_Frequency._5_8G,
                BandWidth = Enm_Wifi_BandWidth._80M,
                Channels = new int[] { 
                    36,44,153,161
                }
            },

            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.Taiwan,
                Frequency = Enm_Wifi_Frequency._2_4G,
                BandWidth = Enm_Wifi_BandWidth.standard,
                Channels = new int[] { 
                    1,2,3,4,5,6,7,8,9,10,11,12,13
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.Taiwan,
                Frequency = Enm_Wifi_Frequency._2_4G,
                BandWidth = Enm_Wifi_BandWidth._40M_minus,
                Channels = new int[] { 
                    1,2,3,4,5,6,7,8,9
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.Taiwan,
                Frequency = Enm_Wifi_Frequency._2_4G,
                BandWidth = Enm_Wifi_BandWidth._40M_Plus,
                Channels = new int[] { 
                    5,6,7,8,9,10,11,12,13
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.Taiwan,
                Frequency = Enm_Wifi_Frequency._5_8G,
                BandWidth = Enm_Wifi_BandWidth.standard,
                Channels = new int[] { 
                    36,40,44,48
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.Taiwan,
                Frequency = Enm_Wifi_Frequency._5_8G,
                BandWidth = Enm_Wifi_BandWidth._40M_minus,
                Channels = new int[] { 
                    36,44
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.Taiwan,
                Frequency = Enm_Wifi_Frequency._5_8G,
                BandWidth = Enm_Wifi_BandWidth._40M_Plus,
                Channels = new int[] { 
                    40,48
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.Taiwan,
                Frequency = Enm_Wifi_Frequency._5_8G,
                BandWidth = Enm_Wifi_BandWidth._80M,
                Channels = new int[] { 
                    36,44
                }
            },

            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.US,
                Frequency = Enm_Wifi_Frequency._2_4G,
                BandWidth = Enm_Wifi_BandWidth.standard,
                Channels = new int[] { 
                    1,2,3,4,5,6,7,8,9,10,11,12,13
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.US,
                Frequency = Enm_Wifi_Frequency._2_4G,
                BandWidth = Enm_Wifi_BandWidth._40M_minus,
                Channels = new int[] { 
                    1,2,3,4,5,6,7,8,9
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.US,
                Frequency = Enm_Wifi_Frequency._2_4G,
                BandWidth = Enm_Wifi_BandWidth._40M_Plus,
                Channels = new int[] { 
                    5,6,7,8,9,10,11,12,13
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.US,
                Frequency = Enm_Wifi_Frequency._5_8G,
                BandWidth = Enm_Wifi_BandWidth.standard,
                Channels = new int[] { 
                    36,40,44,48,149,153,157,161,165
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.US,
                Frequency = Enm_Wifi_Frequency._5_8G,
                BandWidth = Enm_Wifi_BandWidth._40M_minus,
                Channels = new int[] { 
                    36,44,149,157
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.US,
                Frequency = Enm_Wifi_Frequency._5_8G,
                BandWidth = Enm_Wifi_BandWidth._40M_Plus,
                Channels = new int[] { 
                    40,48,153,161
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.US,
                Frequency = Enm_Wifi_Frequency._5_8G,
                BandWidth = Enm_Wifi_BandWidth._80M,
                Channels = new int[] { 
                    36,44,153,161
                }
            },

            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.Other,
                Frequency = Enm_Wifi_Frequency._2_4G,
                BandWidth = Enm_Wifi_BandWidth.standard,
                Channels = new int[] { 
                    1,2,3,4,5,6,7,8,9,10,11
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.Other,
                Frequency = Enm_Wifi_Frequency._2_4G,
                BandWidth = Enm_Wifi_BandWidth._40M_minus,
                Channels = new int[] { 
                    1,2,3,4,5,6,7
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.Other,
                Frequency = Enm_Wifi_Frequency._2_4G,
                BandWidth = Enm_Wifi_BandWidth._40M_Plus,
                Channels = new int[] { 
                    5,6,7,8,9,10,11
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.Other,
                Frequency = Enm_Wifi_Frequency._5_8G,
                BandWidth = Enm_Wifi_BandWidth.standard,
                Channels = new int[] { 
                    36,40,44,48,149,153,157,161,165
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.Other,
                Frequency = Enm_Wifi_Frequency._5_8G,
                BandWidth = Enm_Wifi_BandWidth._40M_minus,
                Channels = new int[] { 
                    36,44,149,157
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.Other,
                Frequency = Enm_Wifi_Frequency._5_8G,
                BandWidth = Enm_Wifi_BandWidth._40M_Plus,
                Channels = new int[] { 
                    40,48,153,161
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.Other,
                Frequency = Enm_Wifi_Frequency._5_8G,
                BandWidth = Enm_Wifi_BandWidth._80M,
                Channels = new int[] { 
                    36,44,153,161
                }
            },

            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.HK,
                Frequency = Enm_Wifi_Frequency._2_4G,
                BandWidth = Enm_Wifi_BandWidth.standard,
                Channels = new int[] { 
                    1,2,3,4,5,6,7,8,9,10,11
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.HK,
                Frequency = Enm_Wifi_Frequency._2_4G,
                BandWidth = Enm_Wifi_BandWidth._40M_minus,
                Channels = new int[] { 
                    1,2,3,4,5,6,7
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.HK,
                Frequency = Enm_Wifi_Frequency._2_4G,
                BandWidth = Enm_Wifi_BandWidth._40M_Plus,
                Channels = new int[] { 
                    5,6,7,8,9,10,11
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.HK,
                Frequency = Enm_Wifi_Frequency._5_8G,
                BandWidth = Enm_Wifi_BandWidth.standard,
                Channels = new int[] { 
                    36,40,44,48,149,153,157,161,165
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.HK,
                Frequency = Enm_Wifi_Frequency._5_8G,
                BandWidth = Enm_Wifi_BandWidth._40M_minus,
                Channels = new int[] { 
                    36,44,149,157
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.HK,
                Frequency = Enm_Wifi_Frequency._5_8G,
                BandWidth = Enm_Wifi_BandWidth._40M_Plus,
                Channels = new int[] { 
                    40,48,153,161
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.HK,
                Frequency = Enm_Wifi_Frequency._5_8G,
                BandWidth = Enm_Wifi_BandWidth._80M,
                Channels = new int[] { 
                    36,44,153,161
                }
            },

            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.SA,
                Frequency = Enm_Wifi_Frequency._2_4G,
                BandWidth = Enm_Wifi_BandWidth.standard,
                Channels = new int[] { 
                    1,2,3,4,5,6,7,8,9,10,11,12,13
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.SA,
                Frequency = Enm_Wifi_Frequency._2_4G,
                BandWidth = Enm_Wifi_BandWidth._40M_minus,
                Channels = new int[] { 
                    1,2,3,4,5,6,7,8,9
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.SA,
                Frequency = Enm_Wifi_Frequency._2_4G,
                BandWidth = Enm_Wifi_BandWidth._40M_Plus,
                Channels = new int[] { 
                    5,6,7,8,9,10,11,12,13
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.SA,
                Frequency = Enm_Wifi_Frequency._5_8G,
                BandWidth = Enm_Wifi_BandWidth.standard,
                Channels = new int[] { 
                    36,40,44,48
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.SA,
                Frequency = Enm_Wifi_Frequency._5_8G,
                BandWidth = Enm_Wifi_BandWidth._40M_minus,
                Channels = new int[] { 
                    36,44
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.SA,
                Frequency = Enm_Wifi_Frequency._5_8G,
                BandWidth = Enm_Wifi_BandWidth._40M_Plus,
                Channels = new int[] { 
                    40,48
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.SA,
                Frequency = Enm_Wifi_Frequency._5_8G,
                BandWidth = Enm_Wifi_BandWidth._80M,
                Channels = new int[] { 
                    36,44
                }
            },

            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.TW,
                Frequency = Enm_Wifi_Frequency._2_4G,
                BandWidth = Enm_Wifi_BandWidth.standard,
                Channels = new int[] { 
                    1,2,3,4,5,6,7,8,9,10,11,12,13,0
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.TW,
                Frequency = Enm_Wifi_Frequency._2_4G,
                BandWidth = Enm_Wifi_BandWidth._40M_minus,
                Channels = new int[] { 
                    1,2,3,4,5,6,7,0
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.TW,
                Frequency = Enm_Wifi_Frequency._2_4G,
                BandWidth = Enm_Wifi_BandWidth._40M_Plus,
                Channels = new int[] { 
                    5,6,7,8,9,10,11,12,13,0
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.TW,
                Frequency = Enm_Wifi_Frequency._5_8G,
                BandWidth = Enm_Wifi_BandWidth.standard,
                Channels = new int[] { 
                    36,40,44,48,149,153,157,161,165,0
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.TW,
                Frequency = Enm_Wifi_Frequency._5_8G,
                BandWidth = Enm_Wifi_BandWidth._40M_minus,
                Channels = new int[] { 
                    36,44,149,157,0
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.TW,
                Frequency = Enm_Wifi_Frequency._5_8G,
                BandWidth = Enm_Wifi_BandWidth._40M_Plus,
                Channels = new int[] { 
                    40,48,153,161,0
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.TW,
                Frequency = Enm_Wifi_Frequency._5_8G,
                BandWidth = Enm_Wifi_BandWidth._80M,
                Channels = new int[] { 
                    36,44,153,161
                }
            },

            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.Israel,
                Frequency = Enm_Wifi_Frequency._2_4G,
                BandWidth = Enm_Wifi_BandWidth.standard,
                Channels = new int[] { 
                    1,2,3,4,5,6,7,8,9,10,11,0
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.Israel,
                Frequency = Enm_Wifi_Frequency._2_4G,
                BandWidth = Enm_Wifi_BandWidth._40M_minus,
                Channels = new int[] { 
                    1,2,3,4,5,6,7,0
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.Israel,
                Frequency = Enm_Wifi_Frequency._2_4G,
                BandWidth = Enm_Wifi_BandWidth._40M_Plus,
                Channels = new int[] { 
                    5,6,7,8,9,10,11,0
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.Israel,
                Frequency = Enm_Wifi_Frequency._5_8G,
                BandWidth = Enm_Wifi_BandWidth.standard,
                Channels = new int[] { 
                    36,40,44,48,149,153,157,161,165,0
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.Israel,
                Frequency = Enm_Wifi_Frequency._5_8G,
                BandWidth = Enm_Wifi_BandWidth._40M_minus,
                Channels = new int[] { 
                    36,44,149,157,0
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.Israel,
                Frequency = Enm_Wifi_Frequency._5_8G,
                BandWidth = Enm_Wifi_BandWidth._40M_Plus,
                Channels = new int[] { 
                    40,48,153,161,0
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.Israel,
                Frequency = Enm_Wifi_Frequency._5_8G,
                BandWidth = Enm_Wifi_BandWidth._80M,
                Channels = new int[] { 
                    36,44,153,161
                }
            },

            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.Italy,
                Frequency = Enm_Wifi_Frequency._2_4G,
                BandWidth = Enm_Wifi_BandWidth.standard,
                Channels = new int[] { 
                    1,2,3,4,5,6,7,8,9,10,11,12,13,0
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.Italy,
                Frequency = Enm_Wifi_Frequency._2_4G,
                BandWidth = Enm_Wifi_BandWidth._40M_minus,
                Channels = new int[] { 
                    1,2,3,4,5,6,7,0
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.Italy,
                Frequency = Enm_Wifi_Frequency._2_4G,
                BandWidth = Enm_Wifi_BandWidth._40M_Plus,
                Channels = new int[] { 
                    5,6,7,8,9,10,11,12,13,0
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.Italy,
                Frequency = Enm_Wifi_Frequency._5_8G,
                BandWidth = Enm_Wifi_BandWidth.standard,
                Channels = new int[] { 
                    36,40,44,48,149,153,157,161,165,0
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.Italy,
                Frequency = Enm_Wifi_Frequency._5_8G,
                BandWidth = Enm_Wifi_BandWidth._40M_minus,
                Channels = new int[] { 
                    36,44,149,157,0
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.Italy,
                Frequency = Enm_Wifi_Frequency._5_8G,
                BandWidth = Enm_Wifi_BandWidth._40M_Plus,
                Channels = new int[] { 
                    40,48,153,161,0
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.Italy,
                Frequency = Enm_Wifi_Frequency._5_8G,
                BandWidth = Enm_Wifi_BandWidth._80M,
                Channels = new int[] { 
                    36,44,153,161
                }
            },

            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.KR,
                Frequency = Enm_Wifi_Frequency._2_4G,
                BandWidth = Enm_Wifi_BandWidth.standard,
                Channels = new int[] { 
                    1,2,3,4,5,6,7,8,9,10,11,12,13,0
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.KR,
                Frequency = Enm_Wifi_Frequency._2_4G,
                BandWidth = Enm_Wifi_BandWidth._40M_minus,
                Channels = new int[] { 
                    1,2,3,4,5,6,7,0
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.KR,
                Frequency = Enm_Wifi_Frequency._2_4G,
                BandWidth = Enm_Wifi_BandWidth._40M_Plus,
                Channels = new int[] { 
                    5,6,7,8,9,10,11,12,13,0
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.KR,
                Frequency = Enm_Wifi_Frequency._5_8G,
                BandWidth = Enm_Wifi_BandWidth.standard,
                Channels = new int[] { 
                    36,40,44,48,149,153,157,161,165,0
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.KR,
                Frequency = Enm_Wifi_Frequency._5_8G,
                BandWidth = Enm_Wifi_BandWidth._40M_minus,
                Channels = new int[] { 
                    36,44,149,157,0
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.KR,
                Frequency = Enm_Wifi_Frequency._5_8G,
                BandWidth = Enm_Wifi_BandWidth._40M_Plus,
                Channels = new int[] { 
                    40,48,153,161,0
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.KR,
                Frequency = Enm_Wifi_Frequency._5_8G,
                BandWidth = Enm_Wifi_BandWidth._80M,
                Channels = new int[] { 
                    36,44,153,161
                }
            },

            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.Mexico,
                Frequency = Enm_Wifi_Frequency._2_4G,
                BandWidth = Enm_Wifi_BandWidth.standard,
                Channels = new int[] { 
                    1,2,3,4,5,6,7,8,9,10,11,12,13,0
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.Mexico,
                Frequency = Enm_Wifi_Frequency._2_4G,
                BandWidth = Enm_Wifi_BandWidth._40M_minus,
                Channels = new int[] { 
                    1,2,3,4,5,6,7,0
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.Mexico,
                Frequency = Enm_Wifi_Frequency._2_4G,
                BandWidth = Enm_Wifi_BandWidth._40M_Plus,
                Channels = new int[] { 
                    5,6,7,8,9,10,11,12,13,0
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.Mexico,
                Frequency = Enm_Wifi_Frequency._5_8G,
                BandWidth = Enm_Wifi_BandWidth.standard,
                Channels = new int[] { 
                    36,40,44,48,149,153,157,161,165,0
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.Mexico,
                Frequency = Enm_Wifi_Frequency._5_8G,
                BandWidth = Enm_Wifi_BandWidth._40M_minus,
                Channels = new int[] { 
                    36,44,149,157,0
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.Mexico,
                Frequency = Enm_Wifi_Frequency._5_8G,
                BandWidth = Enm_Wifi_BandWidth._40M_Plus,
                Channels = new int[] { 
                    40,48,153,161,0
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.Mexico,
                Frequency = Enm_Wifi_Frequency._5_8G,
                BandWidth = Enm_Wifi_BandWidth._80M,
                Channels = new int[] { 
                    36,44,153,161
                }
            },

            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.Slovakia,
                Frequency = Enm_Wifi_Frequency._2_4G,
                BandWidth = Enm_Wifi_BandWidth.standard,
                Channels = new int[] { 
                    1,2,3,4,5,6,7,8,9,10,11,12,13,0
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.Slovakia,
                Frequency = Enm_Wifi_Frequency._2_4G,
                BandWidth = Enm_Wifi_BandWidth._40M_minus,
                Channels = new int[] { 
                    1,2,3,4,5,6,7,0
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.Slovakia,
                Frequency = Enm_Wifi_Frequency._2_4G,
                BandWidth = Enm_Wifi_BandWidth._40M_Plus,
                Channels = new int[] { 
                    5,6,7,8,9,10,11,12,13,0
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.Slovakia,
                Frequency = Enm_Wifi_Frequency._5_8G,
                BandWidth = Enm_Wifi_BandWidth.standard,
                Channels = new int[] { 
                    149,153,157,161,0
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.Slovakia,
                Frequency = Enm_Wifi_Frequency._5_8G,
                BandWidth = Enm_Wifi_BandWidth._40M_minus,
                Channels = new int[] { 
                    149,157,0
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.Slovakia,
                Frequency = Enm_Wifi_Frequency._5_8G,
                BandWidth = Enm_Wifi_BandWidth._40M_Plus,
                Channels = new int[] { 
                    153,161,0
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.Slovakia,
                Frequency = Enm_Wifi_Frequency._5_8G,
                BandWidth = Enm_Wifi_BandWidth._80M,
                Channels = new int[] { 
                    153,161
                }
            },

            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.Portugal,
                Frequency = Enm_Wifi_Frequency._2_4G,
                BandWidth = Enm_Wifi_BandWidth.standard,
                Channels = new int[] { 
                    1,2,3,4,5,6,7,8,9,10,11,0
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.Portugal,
                Frequency = Enm_Wifi_Frequency._2_4G,
                BandWidth = Enm_Wifi_BandWidth._40M_minus,
                Channels = new int[] { 
                    1,2,3,4,5,6,7,0
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.Portugal,
                Frequency = Enm_Wifi_Frequency._2_4G,
                BandWidth = Enm_Wifi_BandWidth._40M_Plus,
                Channels = new int[] { 
                    5,6,7,8,9,10,11,0
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.Portugal,
                Frequency = Enm_Wifi_Frequency._5_8G,
                BandWidth = Enm_Wifi_BandWidth.standard,
                Channels = new int[] { 
                    149,153,157,161,165,0
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.Portugal,
                Frequency = Enm_Wifi_Frequency._5_8G,
                BandWidth = Enm_Wifi_BandWidth._40M_minus,
                Channels = new int[] { 
                    149,157,0
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.Portugal,
                Frequency = Enm_Wifi_Frequency._5_8G,
                BandWidth = Enm_Wifi_BandWidth._40M_Plus,
                Channels = new int[] { 
                    153,161,0
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.Portugal,
                Frequency = Enm_Wifi_Frequency._5_8G,
                BandWidth = Enm_Wifi_BandWidth._80M,
                Channels = new int[] { 
                    153,161
                }
            },

            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.Denmark,
                Frequency = Enm_Wifi_Frequency._2_4G,
                BandWidth = Enm_Wifi_BandWidth.standard,
                Channels = new int[] { 
                    1,2,3,4,5,6,7,8,9,10,11,12,13,0
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.Denmark,
                Frequency = Enm_Wifi_Frequency._2_4G,
                BandWidth = Enm_Wifi_BandWidth._40M_minus,
                Channels = new int[] { 
                    1,2,3,4,5,6,7,0
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.Denmark,
                Frequency = Enm_Wifi_Frequency._2_4G,
                BandWidth = Enm_Wifi_BandWidth._40M_Plus,
                Channels = new int[] { 
                    5,6,7,8,9,10,11,12,13,0
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.Denmark,
                Frequency = Enm_Wifi_Frequency._5_8G,
                BandWidth = Enm_Wifi_BandWidth.standard,
                Channels = new int[] { 
                    36,40,44,48,149,153,157,161,165,0
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.Denmark,
                Frequency = Enm_Wifi_Frequency._5_8G,
                BandWidth = Enm_Wifi_BandWidth._40M_minus,
                Channels = new int[] { 
                    36,44,149,157,0
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.Denmark,
                Frequency = Enm_Wifi_Frequency._5_8G,
                BandWidth = Enm_Wifi_BandWidth._40M_Plus,
                Channels = new int[] { 
                    40,48,153,161,0
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.Denmark,
                Frequency = Enm_Wifi_Frequency._5_8G,
                BandWidth = Enm_Wifi_BandWidth._80M,
                Channels = new int[] { 
                    36,44,153,161
                }
            },

            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.Slovenia,
                Frequency = Enm_Wifi_Frequency._2_4G,
                BandWidth = Enm_Wifi_BandWidth.standard,
                Channels = new int[] { 
                    1,2,3,4,5,6,7,8,9,10,11,12,13,0
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.Slovenia,
                Frequency = Enm_Wifi_Frequency._2_4G,
                BandWidth = Enm_Wifi_BandWidth._40M_minus,
                Channels = new int[] { 
                    1,2,3,4,5,6,7,0
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.Slovenia,
                Frequency = Enm_Wifi_Frequency._2_4G,
                BandWidth = Enm_Wifi_BandWidth._40M_Plus,
                Channels = new int[] { 
                    5,6,7,8,9,10,11,12,13,0
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.Slovenia,
                Frequency = Enm_Wifi_Frequency._5_8G,
                BandWidth = Enm_Wifi_BandWidth.standard,
                Channels = new int[] { 
                    149,153,157,161,165,0
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.Slovenia,
                Frequency = Enm_Wifi_Frequency._5_8G,
                BandWidth = Enm_Wifi_BandWidth._40M_minus,
                Channels = new int[] { 
                    149,157,0
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.Slovenia,
                Frequency = Enm_Wifi_Frequency._5_8G,
                BandWidth = Enm_Wifi_BandWidth._40M_Plus,
                Channels = new int[] { 
                    153,161,0
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.Slovenia,
                Frequency = Enm_Wifi_Frequency._5_8G,
                BandWidth = Enm_Wifi_BandWidth._80M,
                Channels = new int[] { 
                    153,161
                }
            },

            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.Finland,
                Frequency = Enm_Wifi_Frequency._2_4G,
                BandWidth = Enm_Wifi_BandWidth.standard,
                Channels = new int[] { 
                    1,2,3,4,5,6,7,8,9,10,11,12,13,0
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.Finland,
                Frequency = Enm_Wifi_Frequency._2_4G,
                BandWidth = Enm_Wifi_BandWidth._40M_minus,
                Channels = new int[] { 
                    1,2,3,4,5,6,7,0
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.Finland,
                Frequency = Enm_Wifi_Frequency._2_4G,
                BandWidth = Enm_Wifi_BandWidth._40M_Plus,
                Channels = new int[] { 
                    5,6,7,8,9,10,11,12,13,0
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.Finland,
                Frequency = Enm_Wifi_Frequency._5_8G,
                BandWidth = Enm_Wifi_BandWidth.standard,
                Channels = new int[] { 
                    36,40,44,48,149,153,157,161,165,0
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.Finland,
                Frequency = Enm_Wifi_Frequency._5_8G,
                BandWidth = Enm_Wifi_BandWidth._40M_minus,
                Channels = new int[] { 
                    36,44,149,157,0
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.Finland,
                Frequency = Enm_Wifi_Frequency._5_8G,
                BandWidth = Enm_Wifi_BandWidth._40M_Plus,
                Channels = new int[] { 
                    40,48,153,161,0
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.Finland,
                Frequency = Enm_Wifi_Frequency._5_8G,
                BandWidth = Enm_Wifi_BandWidth._80M,
                Channels = new int[] { 
                    36,44,153,161
                }
            },

            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.Greece,
                Frequency = Enm_Wifi_Frequency._2_4G,
                BandWidth = Enm_Wifi_BandWidth.standard,
                Channels = new int[] { 
                    1,2,3,4,5,6,7,8,9,10,11,12,13,0
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.Greece,
                Frequency = Enm_Wifi_Frequency._2_4G,
                BandWidth = Enm_Wifi_BandWidth._40M_minus,
                Channels = new int[] { 
                    1,2,3,4,5,6,7,0
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.Greece,
                Frequency = Enm_Wifi_Frequency._2_4G,
                BandWidth = Enm_Wifi_BandWidth._40M_Plus,
                Channels = new int[] { 
                    5,6,7,8,9,10,11,12,13,0
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.Greece,
                Frequency = Enm_Wifi_Frequency._5_8G,
                BandWidth = Enm_Wifi_BandWidth.standard,
                Channels = new int[] { 
                    36,40,44,48,149,153,157,161,165,0
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.Greece,
                Frequency = Enm_Wifi_Frequency._5_8G,
                BandWidth = Enm_Wifi_BandWidth._40M_minus,
                Channels = new int[] { 
                    36,44,149,157,0
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.Greece,
                Frequency = Enm_Wifi_Frequency._5_8G,
                BandWidth = Enm_Wifi_BandWidth._40M_Plus,
                Channels = new int[] { 
                    40,48,153,161,0
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.Greece,
                Frequency = Enm_Wifi_Frequency._5_8G,
                BandWidth = Enm_Wifi_BandWidth._80M,
                Channels = new int[] { 
                    36,44,153,161
                }
            },

            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.Switzerland,
                Frequency = Enm_Wifi_Frequency._2_4G,
                BandWidth = Enm_Wifi_BandWidth.standard,
                Channels = new int[] { 
                    1,2,3,4,5,6,7,8,9,10,11,12,13,0
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.Switzerland,
                Frequency = Enm_Wifi_Frequency._2_4G,
                BandWidth = Enm_Wifi_BandWidth._40M_minus,
                Channels = new int[] { 
                    1,2,3,4,5,6,7,0
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.Switzerland,
                Frequency = Enm_Wifi_Frequency._2_4G,
                BandWidth = Enm_Wifi_BandWidth._40M_Plus,
                Channels = new int[] { 
                    5,6,7,8,9,10,11,12,13,0
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.Switzerland,
                Frequency = Enm_Wifi_Frequency._5_8G,
                BandWidth = Enm_Wifi_BandWidth.standard,
                Channels = new int[] { 
                    149,153,157,161,165,0
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.Switzerland,
                Frequency = Enm_Wifi_Frequency._5_8G,
                BandWidth = Enm_Wifi_BandWidth._40M_minus,
                Channels = new int[] { 
                    149,157,0
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.Switzerland,
                Frequency = Enm_Wifi_Frequency._5_8G,
                BandWidth = Enm_Wifi_BandWidth._40M_Plus,
                Channels = new int[] { 
                    153,161,0
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.Switzerland,
                Frequency = Enm_Wifi_Frequency._5_8G,
                BandWidth = Enm_Wifi_BandWidth._80M,
                Channels = new int[] { 
                    153,161
                }
            },

            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.Tunisia,
                Frequency = Enm_Wifi_Frequency._2_4G,
                BandWidth = Enm_Wifi_BandWidth.standard,
                Channels = new int[] { 
                    1,2,3,4,5,6,7,8,9,10,11,12,13,0
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.Tunisia,
                Frequency = Enm_Wifi_Frequency._2_4G,
                BandWidth = Enm_Wifi_BandWidth._40M_minus,
                Channels = new int[] { 
                    1,2,3,4,5,6,7,0
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.Tunisia,
                Frequency = Enm_Wifi_Frequency._2_4G,
                BandWidth = Enm_Wifi_BandWidth._40M_Plus,
                Channels = new int[] { 
                    5,6,7,8,9,10,11,12,13,0
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.Tunisia,
                Frequency = Enm_Wifi_Frequency._5_8G,
                BandWidth = Enm_Wifi_BandWidth.standard,
                Channels = new int[] { 
                    36,40,44,48,0
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.Tunisia,
                Frequency = Enm_Wifi_Frequency._5_8G,
                BandWidth = Enm_Wifi_BandWidth._40M_minus,
                Channels = new int[] { 
                    36,44,0
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.Tunisia,
                Frequency = Enm_Wifi_Frequency._5_8G,
                BandWidth = Enm_Wifi_BandWidth._40M_Plus,
                Channels = new int[] { 
                    40,48,0
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.Tunisia,
                Frequency = Enm_Wifi_Frequency._5_8G,
                BandWidth = Enm_Wifi_BandWidth._80M,
                Channels = new int[] { 
                    36,44
                }
            },

            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.Poland,
                Frequency = Enm_Wifi_Frequency._2_4G,
                BandWidth = Enm_Wifi_BandWidth.standard,
                Channels = new int[] { 
                    1,2,3,4,5,6,7,8,9,10,11,12,13,0
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.Poland,
                Frequency = Enm_Wifi_Frequency._2_4G,
                BandWidth = Enm_Wifi_BandWidth._40M_minus,
                Channels = new int[] { 
                    1,2,3,4,5,6,7,0
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.Poland,
                Frequency = Enm_Wifi_Frequency._2_4G,
                BandWidth = Enm_Wifi_BandWidth._40M_Plus,
                Channels = new int[] { 
                    5,6,7,8,9,10,11,12,13,0
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.Poland,
                Frequency = Enm_Wifi_Frequency._5_8G,
                BandWidth = Enm_Wifi_BandWidth.standard,
                Channels = new int[] { 
                    36,40,44,48,0
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.Poland,
                Frequency = Enm_Wifi_Frequency._5_8G,
                BandWidth = Enm_Wifi_BandWidth._40M_minus,
                Channels = new int[] { 
                    36,44,0
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.Poland,
                Frequency = Enm_Wifi_Frequency._5_8G,
                BandWidth = Enm_Wifi_BandWidth._40M_Plus,
                Channels = new int[] { 
                    40,48,0
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.Poland,
                Frequency = Enm_Wifi_Frequency._5_8G,
                BandWidth = Enm_Wifi_BandWidth._80M,
                Channels = new int[] { 
                    36,44
                }
            },

            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.Ukraine,
                Frequency = Enm_Wifi_Frequency._2_4G,
                BandWidth = Enm_Wifi_BandWidth.standard,
                Channels = new int[] { 
                    1,2,3,4,5,6,7,8,9,10,11,12,13,0
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.Ukraine,
                Frequency = Enm_Wifi_Frequency._2_4G,
                BandWidth = Enm_Wifi_BandWidth._40M_minus,
                Channels = new int[] { 
                    1,2,3,4,5,6,7,0
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.Ukraine,
                Frequency = Enm_Wifi_Frequency._2_4G,
                BandWidth = Enm_Wifi_BandWidth._40M_Plus,
                Channels = new int[] { 
                    5,6,7,8,9,10,11,12,13,0
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.Ukraine,
                Frequency = Enm_Wifi_Frequency._5_8G,
                BandWidth = Enm_Wifi_BandWidth.standard,
                Channels = new int[] { 
                    36,40,44,48,149,153,157,161,165,0
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.Ukraine,
                Frequency = Enm_Wifi_Frequency._5_8G,
                BandWidth = Enm_Wifi_BandWidth._40M_minus,
                Channels = new int[] { 
                    36,44,149,157,0
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.Ukraine,
                Frequency = Enm_Wifi_Frequency._5_8G,
                BandWidth = Enm_Wifi_BandWidth._40M_Plus,
                Channels = new int[] { 
                    40,48,153,161,0
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.Ukraine,
                Frequency = Enm_Wifi_Frequency._5_8G,
                BandWidth = Enm_Wifi_BandWidth._80M,
                Channels = new int[] { 
                    36,44,153,161
                }
            },

            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.Austria,
                Frequency = Enm_Wifi_Frequency._2_4G,
                BandWidth = Enm_Wifi_BandWidth.standard,
                Channels = new int[] { 
                    1,2,3,4,5,6,7,8,9,10,11,12,13,0
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.Austria,
                Frequency = Enm_Wifi_Frequency._2_4G,
                BandWidth = Enm_Wifi_BandWidth._40M_minus,
                Channels = new int[] { 
                    1,2,3,4,5,6,7,0
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.Austria,
                Frequency = Enm_Wifi_Frequency._2_4G,
                BandWidth = Enm_Wifi_BandWidth._40M_Plus,
                Channels = new int[] { 
                    5,6,7,8,9,10,11,12,13,0
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.Austria,
                Frequency = Enm_Wifi_Frequency._5_8G,
                BandWidth = Enm_Wifi_BandWidth.standard,
                Channels = new int[] { 
                    36,40,44,48,149,153,157,161,165,0
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.Austria,
                Frequency = Enm_Wifi_Frequency._5_8G,
                BandWidth = Enm_Wifi_BandWidth._40M_minus,
                Channels = new int[] { 
                    36,44,149,157,0
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.Austria,
                Frequency = Enm_Wifi_Frequency._5_8G,
                BandWidth = Enm_Wifi_BandWidth._40M_Plus,
                Channels = new int[] { 
                    40,48,153,161,0
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.Austria,
                Frequency = Enm_Wifi_Frequency._5_8G,
                BandWidth = Enm_Wifi_BandWidth._80M,
                Channels = new int[] { 
                    36,44,153,161
                }
            },

            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.Luxembourg,
                Frequency = Enm_Wifi_Frequency._2_4G,
                BandWidth = Enm_Wifi_BandWidth.standard,
                Channels = new int[] { 
                    1,2,3,4,5,6,7,8,9,10,11,12,13,0
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.Luxembourg,
                Frequency = Enm_Wifi_Frequency._2_4G,
                BandWidth = Enm_Wifi_BandWidth._40M_minus,
                Channels = new int[] { 
                    1,2,3,4,5,6,7,0
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.Luxembourg,
                Frequency = Enm_Wifi_Frequency._2_4G,
                BandWidth = Enm_Wifi_BandWidth._40M_Plus,
                Channels = new int[] { 
                    5,6,7,8,9,10,11,12,13,0
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.Luxembourg,
                Frequency = Enm_Wifi_Frequency._5_8G,
                BandWidth = Enm_Wifi_BandWidth.standard,
                Channels = new int[] { 
                    36,40,44,48,149,153,157,161,165,0
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.Luxembourg,
                Frequency = Enm_Wifi_Frequency._5_8G,
                BandWidth = Enm_Wifi_BandWidth._40M_minus,
                Channels = new int[] { 
                    36,44,149,157,0
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.Luxembourg,
                Frequency = Enm_Wifi_Frequency._5_8G,
                BandWidth = Enm_Wifi_BandWidth._40M_Plus,
                Channels = new int[] { 
                    40,48,153,161,0
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.Luxembourg,
                Frequency = Enm_Wifi_Frequency._5_8G,
                BandWidth = Enm_Wifi_BandWidth._80M,
                Channels = new int[] { 
                    36,44,153,161
                }
            },

            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.Sweden,
                Frequency = Enm_Wifi_Frequency._2_4G,
                BandWidth = Enm_Wifi_BandWidth.standard,
                Channels = new int[] { 
                    1,2,3,4,5,6,7,8,9,10,11,12,13,0
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.Sweden,
                Frequency = Enm_Wifi_Frequency._2_4G,
                BandWidth = Enm_Wifi_BandWidth._40M_minus,
                Channels = new int[] { 
                    1,2,3,4,5,6,7,0
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.Sweden,
                Frequency = Enm_Wifi_Frequency._2_4G,
                BandWidth = Enm_Wifi_BandWidth._40M_Plus,
                Channels = new int[] { 
                    5,6,7,8,9,10,11,12,13,0
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.Sweden,
                Frequency = Enm_Wifi_Frequency._5_8G,
                BandWidth = Enm_Wifi_BandWidth.standard,
                Channels = new int[] { 
                    36,40,44,48,149,153,157,161,165,0
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.Sweden,
                Frequency = Enm_Wifi_Frequency._5_8G,
                BandWidth = Enm_Wifi_BandWidth._40M_minus,
                Channels = new int[] { 
                    36,44,149,157,0
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.Sweden,
                Frequency = Enm_Wifi_Frequency._5_8G,
                BandWidth = Enm_Wifi_BandWidth._40M_Plus,
                Channels = new int[] { 
                    40,48,153,161,0
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.Sweden,
                Frequency = Enm_Wifi_Frequency._5_8G,
                BandWidth = Enm_Wifi_BandWidth._80M,
                Channels = new int[] { 
                    36,44,153,161
                }
            },

            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.Romania,
                Frequency = Enm_Wifi_Frequency._2_4G,
                BandWidth = Enm_Wifi_BandWidth.standard,
                Channels = new int[] { 
                    1,2,3,4,5,6,7,8,9,10,11,12,13,0
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.Romania,
                Frequency = Enm_Wifi_Frequency._2_4G,
                BandWidth = Enm_Wifi_BandWidth._40M_minus,
                Channels = new int[] { 
                    1,2,3,4,5,6,7,0
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.Romania,
                Frequency = Enm_Wifi_Frequency._2_4G,
                BandWidth = Enm_Wifi_BandWidth._40M_Plus,
                Channels = new int[] { 
                    5,6,7,8,9,10,11,12,13,0
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.Romania,
                Frequency = Enm_Wifi_Frequency._5_8G,
                BandWidth = Enm_Wifi_BandWidth.standard,
                Channels = new int[] { 
                    36,40,44,48,149,153,157,161,165,0
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.Romania,
                Frequency = Enm_Wifi_Frequency._5_8G,
                BandWidth = Enm_Wifi_BandWidth._40M_minus,
                Channels = new int[] { 
                    36,44,149,157,0
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.Romania,
                Frequency = Enm_Wifi_Frequency._5_8G,
                BandWidth = Enm_Wifi_BandWidth._40M_Plus,
                Channels = new int[] { 
                    40,48,153,161,0
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.Romania,
                Frequency = Enm_Wifi_Frequency._5_8G,
                BandWidth = Enm_Wifi_BandWidth._80M,
                Channels = new int[] { 
                    36,44,153,161
                }
            },

            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.Belgium,
                Frequency = Enm_Wifi_Frequency._2_4G,
                BandWidth = Enm_Wifi_BandWidth.standard,
                Channels = new int[] { 
                    1,2,3,4,5,6,7,8,9,10,11,12,13,0
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.Belgium,
                Frequency = Enm_Wifi_Frequency._2_4G,
                BandWidth = Enm_Wifi_BandWidth._40M_minus,
                Channels = new int[] { 
                    1,2,3,4,5,6,7,0
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.Belgium,
                Frequency = Enm_Wifi_Frequency._2_4G,
                BandWidth = Enm_Wifi_BandWidth._40M_Plus,
                Channels = new int[] { 
                    5,6,7,8,9,10,11,12,13,0
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.Belgium,
                Frequency = Enm_Wifi_Frequency._5_8G,
                BandWidth = Enm_Wifi_BandWidth.standard,
                Channels = new int[] { 
                    36,40,44,48,149,153,157,161,165,0
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.Belgium,
                Frequency = Enm_Wifi_Frequency._5_8G,
                BandWidth = Enm_Wifi_BandWidth._40M_minus,
                Channels = new int[] { 
                    36,44,149,157,0
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.Belgium,
                Frequency = Enm_Wifi_Frequency._5_8G,
                BandWidth = Enm_Wifi_BandWidth._40M_Plus,
                Channels = new int[] { 
                    40,48,153,161,0
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.Belgium,
                Frequency = Enm_Wifi_Frequency._5_8G,
                BandWidth = Enm_Wifi_BandWidth._80M,
                Channels = new int[] { 
                    36,44,153,161
                }
            },

            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.Netherlands,
                Frequency = Enm_Wifi_Frequency._2_4G,
                BandWidth = Enm_Wifi_BandWidth.standard,
                Channels = new int[] { 
                    1,2,3,4,5,6,7,8,9,10,11,0
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.Netherlands,
                Frequency = Enm_Wifi_Frequency._2_4G,
                BandWidth = Enm_Wifi_BandWidth._40M_minus,
                Channels = new int[] { 
                    1,2,3,4,5,6,7,0
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.Netherlands,
                Frequency = Enm_Wifi_Frequency._2_4G,
                BandWidth = Enm_Wifi_BandWidth._40M_Plus,
                Channels = new int[] { 
                    5,6,7,8,9,10,11,0
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.Netherlands,
                Frequency = Enm_Wifi_Frequency._5_8G,
                BandWidth = Enm_Wifi_BandWidth.standard,
                Channels = new int[] { 
                    36,40,44,48,149,153,157,161,165,0
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.Netherlands,
                Frequency = Enm_Wifi_Frequency._5_8G,
                BandWidth = Enm_Wifi_BandWidth._40M_minus,
                Channels = new int[] { 
                    36,44,149,157,0
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.Netherlands,
                Frequency = Enm_Wifi_Frequency._5_8G,
                BandWidth = Enm_Wifi_BandWidth._40M_Plus,
                Channels = new int[] { 
                    40,48,153,161,0
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.Netherlands,
                Frequency = Enm_Wifi_Frequency._5_8G,
                BandWidth = Enm_Wifi_BandWidth._80M,
                Channels = new int[] { 
                    36,44,153,161
                }
            },

            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.Germany,
                Frequency = Enm_Wifi_Frequency._2_4G,
                BandWidth = Enm_Wifi_BandWidth.standard,
                Channels = new int[] { 
                    1,2,3,4,5,6,7,8,9,10,11,12,13,0
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.Germany,
                Frequency = Enm_Wifi_Frequency._2_4G,
                BandWidth = Enm_Wifi_BandWidth._40M_minus,
                Channels = new int[] { 
                    1,2,3,4,5,6,7,8,9,0
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.Germany,
                Frequency = Enm_Wifi_Frequency._2_4G,
                BandWidth = Enm_Wifi_BandWidth._40M_Plus,
                Channels = new int[] { 
                    5,6,7,8,9,10,11,12,13,0
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.Germany,
                Frequency = Enm_Wifi_Frequency._5_8G,
                BandWidth = Enm_Wifi_BandWidth.standard,
                Channels = new int[] { 
                    36,40,44,48,149,153,157,161,165,0
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.Germany,
                Frequency = Enm_Wifi_Frequency._5_8G,
                BandWidth = Enm_Wifi_BandWidth._40M_minus,
                Channels = new int[] { 
                    36,44,149,157,0
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.Germany,
                Frequency = Enm_Wifi_Frequency._5_8G,
                BandWidth = Enm_Wifi_BandWidth._40M_Plus,
                Channels = new int[] { 
                    40,48,153,161,0
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.Germany,
                Frequency = Enm_Wifi_Frequency._5_8G,
                BandWidth = Enm_Wifi_BandWidth._80M,
                Channels = new int[] { 
                    36,44,153,161
                }
            },

            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.France,
                Frequency = Enm_Wifi_Frequency._2_4G,
                BandWidth = Enm_Wifi_BandWidth.standard,
                Channels = new int[] { 
                    1,2,3,4,5,6,7,8,9,10,11,12,13,0
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.France,
                Frequency = Enm_Wifi_Frequency._2_4G,
                BandWidth = Enm_Wifi_BandWidth._40M_minus,
                Channels = new int[] { 
                    1,2,3,4,5,6,7,0
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.France,
                Frequency = Enm_Wifi_Frequency._2_4G,
                BandWidth = Enm_Wifi_BandWidth._40M_Plus,
                Channels = new int[] { 
                    5,6,7,8,9,10,11,12,13,0
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.France,
                Frequency = Enm_Wifi_Frequency._5_8G,
                BandWidth = Enm_Wifi_BandWidth.standard,
                Channels = new int[] { 
                    36,40,44,48,149,153,157,161,165,0
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.France,
                Frequency = Enm_Wifi_Frequency._5_8G,
                BandWidth = Enm_Wifi_BandWidth._40M_minus,
                Channels = new int[] { 
                    36,44,149,157,0
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.France,
                Frequency = Enm_Wifi_Frequency._5_8G,
                BandWidth = Enm_Wifi_BandWidth._40M_Plus,
                Channels = new int[] { 
                    40,48,153,161,0
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.France,
                Frequency = Enm_Wifi_Frequency._5_8G,
                BandWidth = Enm_Wifi_BandWidth._80M,
                Channels = new int[] { 
                    36,44,153,161
                }
            },

            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.Spain,
                Frequency = Enm_Wifi_Frequency._2_4G,
                BandWidth = Enm_Wifi_BandWidth.standard,
                Channels = new int[] { 
                    1,2,3,4,5,6,7,8,9,10,11,12,13,0
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.Spain,
                Frequency = Enm_Wifi_Frequency._2_4G,
                BandWidth = Enm_Wifi_BandWidth._40M_minus,
                Channels = new int[] { 
                    1,2,3,4,5,6,7,0
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.Spain,
                Frequency = Enm_Wifi_Frequency._2_4G,
                BandWidth = Enm_Wifi_BandWidth._40M_Plus,
                Channels = new int[] { 
                    5,6,7,8,9,10,11,12,13,0
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.Spain,
                Frequency = Enm_Wifi_Frequency._5_8G,
                BandWidth = Enm_Wifi_BandWidth.standard,
                Channels = new int[] { 
                    149,153,157,161,165,0
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.Spain,
                Frequency = Enm_Wifi_Frequency._5_8G,
                BandWidth = Enm_Wifi_BandWidth._40M_minus,
                Channels = new int[] { 
                    149,157,0
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.Spain,
                Frequency = Enm_Wifi_Frequency._5_8G,
                BandWidth = Enm_Wifi_BandWidth._40M_Plus,
                Channels = new int[] { 
                    153,161,0
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.Spain,
                Frequency = Enm_Wifi_Frequency._5_8G,
                BandWidth = Enm_Wifi_BandWidth._80M,
                Channels = new int[] { 
                    153,161
                }
            },

            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.UK,
                Frequency = Enm_Wifi_Frequency._2_4G,
                BandWidth = Enm_Wifi_BandWidth.standard,
                Channels = new int[] { 
                    1,2,3,4,5,6,7,8,9,10,11,12,13,0
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.UK,
                Frequency = Enm_Wifi_Frequency._2_4G,
                BandWidth = Enm_Wifi_BandWidth._40M_minus,
                Channels = new int[] { 
                    1,2,3,4,5,6,7,0
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.UK,
                Frequency = Enm_Wifi_Frequency._2_4G,
                BandWidth = Enm_Wifi_BandWidth._40M_Plus,
                Channels = new int[] { 
                    5,6,7,8,9,10,11,12,13,0
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.UK,
                Frequency = Enm_Wifi_Frequency._5_8G,
                BandWidth = Enm_Wifi_BandWidth.standard,
                Channels = new int[] { 
                    36,40,44,48,0
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.UK,
                Frequency = Enm_Wifi_Frequency._5_8G,
                BandWidth = Enm_Wifi_BandWidth._40M_minus,
                Channels = new int[] { 
                    36,44,0
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.UK,
                Frequency = Enm_Wifi_Frequency._5_8G,
                BandWidth = Enm_Wifi_BandWidth._40M_Plus,
                Channels = new int[] { 
                    40,48,0
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.UK,
                Frequency = Enm_Wifi_Frequency._5_8G,
                BandWidth = Enm_Wifi_BandWidth._80M,
                Channels = new int[] { 
                    36,44
                }
            },

            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.Ireland,
                Frequency = Enm_Wifi_Frequency._2_4G,
                BandWidth = Enm_Wifi_BandWidth.standard,
                Channels = new int[] { 
                    1,2,3,4,5,6,7,8,9,10,11,12,13,0
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.Ireland,
                Frequency = Enm_Wifi_Frequency._2_4G,
                BandWidth = Enm_Wifi_BandWidth._40M_minus,
                Channels = new int[] { 
                    1,2,3,4,5,6,7,0
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.Ireland,
                Frequency = Enm_Wifi_Frequency._2_4G,
                BandWidth = Enm_Wifi_BandWidth._40M_Plus,
                Channels = new int[] { 
                    5,6,7,8,9,10,11,12,13,0
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.Ireland,
                Frequency = Enm_Wifi_Frequency._5_8G,
                BandWidth = Enm_Wifi_BandWidth.standard,
                Channels = new int[] { 
                    36,40,44,48,0
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.Ireland,
                Frequency = Enm_Wifi_Frequency._5_8G,
                BandWidth = Enm_Wifi_BandWidth._40M_minus,
                Channels = new int[] { 
                    36,44,0
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.Ireland,
                Frequency = Enm_Wifi_Frequency._5_8G,
                BandWidth = Enm_Wifi_BandWidth._40M_Plus,
                Channels = new int[] { 
                    40,48,0
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.Ireland,
                Frequency = Enm_Wifi_Frequency._5_8G,
                BandWidth = Enm_Wifi_BandWidth._80M,
                Channels = new int[] { 
                    36,44
                }
            },

            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.Norway,
                Frequency = Enm_Wifi_Frequency._2_4G,
                BandWidth = Enm_Wifi_BandWidth.standard,
                Channels = new int[] { 
                    1,2,3,4,5,6,7,8,9,10,11,12,13,0
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.Norway,
                Frequency = Enm_Wifi_Frequency._2_4G,
                BandWidth = Enm_Wifi_BandWidth._40M_minus,
                Channels = new int[] { 
                    1,2,3,4,5,6,7,0
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.Norway,
                Frequency = Enm_Wifi_Frequency._2_4G,
                BandWidth = Enm_Wifi_BandWidth._40M_Plus,
                Channels = new int[] { 
                    5,6,7,8,9,10,11,12,13,0
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.Norway,
                Frequency = Enm_Wifi_Frequency._5_8G,
                BandWidth = Enm_Wifi_BandWidth.standard,
                Channels = new int[] { 
                    36,40,44,48,149,153,0
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.Norway,
                Frequency = Enm_Wifi_Frequency._5_8G,
                BandWidth = Enm_Wifi_BandWidth._40M_minus,
                Channels = new int[] { 
                    36,44,149,0
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.Norway,
                Frequency = Enm_Wifi_Frequency._5_8G,
                BandWidth = Enm_Wifi_BandWidth._40M_Plus,
                Channels = new int[] { 
                    40,48,153,0
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.Norway,
                Frequency = Enm_Wifi_Frequency._5_8G,
                BandWidth = Enm_Wifi_BandWidth._80M,
                Channels = new int[] { 
                    36,44,153
                }
            },

            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.Hungary,
                Frequency = Enm_Wifi_Frequency._2_4G,
                BandWidth = Enm_Wifi_BandWidth.standard,
                Channels = new int[] { 
                    1,2,3,4,5,6,7,8,9,10,11,12,13,0
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.Hungary,
                Frequency = Enm_Wifi_Frequency._2_4G,
                BandWidth = Enm_Wifi_BandWidth._40M_minus,
                Channels = new int[] { 
                    1,2,3,4,5,6,7,0
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.Hungary,
                Frequency = Enm_Wifi_Frequency._2_4G,
                BandWidth = Enm_Wifi_BandWidth._40M_Plus,
                Channels = new int[] { 
                    5,6,7,8,9,10,11,12,13,0
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.Hungary,
                Frequency = Enm_Wifi_Frequency._5_8G,
                BandWidth = Enm_Wifi_BandWidth.standard,
                Channels = new int[] { 
                    36,40,44,48,149,153,157,161,165,0
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.Hungary,
                Frequency = Enm_Wifi_Frequency._5_8G,
                BandWidth = Enm_Wifi_BandWidth._40M_minus,
                Channels = new int[] { 
                    36,44,149,157,0
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.Hungary,
                Frequency = Enm_Wifi_Frequency._5_8G,
                BandWidth = Enm_Wifi_BandWidth._40M_Plus,
                Channels = new int[] { 
                    40,48,153,161,0
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.Hungary,
                Frequency = Enm_Wifi_Frequency._5_8G,
                BandWidth = Enm_Wifi_BandWidth._80M,
                Channels = new int[] { 
                    36,44,153,161
                }
            },

            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.Czech,
                Frequency = Enm_Wifi_Frequency._2_4G,
                BandWidth = Enm_Wifi_BandWidth.standard,
                Channels = new int[] { 
                    1,2,3,4,5,6,7,8,9,10,11,12,13,0
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.Czech,
                Frequency = Enm_Wifi_Frequency._2_4G,
                BandWidth = Enm_Wifi_BandWidth._40M_minus,
                Channels = new int[] { 
                    1,2,3,4,5,6,7,0
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.Czech,
                Frequency = Enm_Wifi_Frequency._2_4G,
                BandWidth = Enm_Wifi_BandWidth._40M_Plus,
                Channels = new int[] { 
                    5,6,7,8,9,10,11,12,13,0
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.Czech,
                Frequency = Enm_Wifi_Frequency._5_8G,
                BandWidth = Enm_Wifi_BandWidth.standard,
                Channels = new int[] { 
                    36,40,44,48,149,153,157,161,165,0
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.Czech,
                Frequency = Enm_Wifi_Frequency._5_8G,
                BandWidth = Enm_Wifi_BandWidth._40M_minus,
                Channels = new int[] { 
                    36,44,149,157,0
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.Czech,
                Frequency = Enm_Wifi_Frequency._5_8G,
                BandWidth = Enm_Wifi_BandWidth._40M_Plus,
                Channels = new int[] { 
                    40,48,153,161,0
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.Czech,
                Frequency = Enm_Wifi_Frequency._5_8G,
                BandWidth = Enm_Wifi_BandWidth._80M,
                Channels = new int[] { 
                    36,44,153,161
                }
            },

            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.Bulgaria,
                Frequency = Enm_Wifi_Frequency._2_4G,
                BandWidth = Enm_Wifi_BandWidth.standard,
                Channels = new int[] { 
                    1,2,3,4,5,6,7,8,9,10,11,12,13,0
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.Bulgaria,
                Frequency = Enm_Wifi_Frequency._2_4G,
                BandWidth = Enm_Wifi_BandWidth._40M_minus,
                Channels = new int[] { 
                    1,2,3,4,5,6,7,0
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.Bulgaria,
                Frequency = Enm_Wifi_Frequency._2_4G,
                BandWidth = Enm_Wifi_BandWidth._40M_Plus,
                Channels = new int[] { 
                    5,6,7,8,9,10,11,12,13,0
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.Bulgaria,
                Frequency = Enm_Wifi_Frequency._5_8G,
                BandWidth = Enm_Wifi_BandWidth.standard,
                Channels = new int[] { 
                    36,40,44,48,0
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.Bulgaria,
                Frequency = Enm_Wifi_Frequency._5_8G,
                BandWidth = Enm_Wifi_BandWidth._40M_minus,
                Channels = new int[] { 
                    36,44,0
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.Bulgaria,
                Frequency = Enm_Wifi_Frequency._5_8G,
                BandWidth = Enm_Wifi_BandWidth._40M_Plus,
                Channels = new int[] { 
                    40,48,0
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.Bulgaria,
                Frequency = Enm_Wifi_Frequency._5_8G,
                BandWidth = Enm_Wifi_BandWidth._80M,
                Channels = new int[] { 
                    36,44
                }
            },

            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.Croatia,
                Frequency = Enm_Wifi_Frequency._2_4G,
                BandWidth = Enm_Wifi_BandWidth.standard,
                Channels = new int[] { 
                    1,2,3,4,5,6,7,8,9,10,11,12,13,0
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.Croatia,
                Frequency = Enm_Wifi_Frequency._2_4G,
                BandWidth = Enm_Wifi_BandWidth._40M_minus,
                Channels = new int[] { 
                    1,2,3,4,5,6,7,0
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.Croatia,
                Frequency = Enm_Wifi_Frequency._2_4G,
                BandWidth = Enm_Wifi_BandWidth._40M_Plus,
                Channels = new int[] { 
                    5,6,7,8,9,10,11,12,13,0
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.Croatia,
                Frequency = Enm_Wifi_Frequency._5_8G,
                BandWidth = Enm_Wifi_BandWidth.standard,
                Channels = new int[] { 
                    36,40,44,48,0
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.Croatia,
                Frequency = Enm_Wifi_Frequency._5_8G,
                BandWidth = Enm_Wifi_BandWidth._40M_minus,
                Channels = new int[] { 
                    36,44,0
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.Croatia,
                Frequency = Enm_Wifi_Frequency._5_8G,
                BandWidth = Enm_Wifi_BandWidth._40M_Plus,
                Channels = new int[] { 
                    40,48,0
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.Croatia,
                Frequency = Enm_Wifi_Frequency._5_8G,
                BandWidth = Enm_Wifi_BandWidth._80M,
                Channels = new int[] { 
                    36,44
                }
            },

            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.Lithuania,
                Frequency = Enm_Wifi_Frequency._2_4G,
                BandWidth = Enm_Wifi_BandWidth.standard,
                Channels = new int[] { 
                    1,2,3,4,5,6,7,8,9,10,11,12,13,0
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.Lithuania,
                Frequency = Enm_Wifi_Frequency._2_4G,
                BandWidth = Enm_Wifi_BandWidth._40M_minus,
                Channels = new int[] { 
                    1,2,3,4,5,6,7,0
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.Lithuania,
                Frequency = Enm_Wifi_Frequency._2_4G,
                BandWidth = Enm_Wifi_BandWidth._40M_Plus,
                Channels = new int[] { 
                    5,6,7,8,9,10,11,12,13,0
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.Lithuania,
                Frequency = Enm_Wifi_Frequency._5_8G,
                BandWidth = Enm_Wifi_BandWidth.standard,
                Channels = new int[] { 
                    36,40,44,48,0
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.Lithuania,
                Frequency = Enm_Wifi_Frequency._5_8G,
                BandWidth = Enm_Wifi_BandWidth._40M_minus,
                Channels = new int[] { 
                    36,44,0
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.Lithuania,
                Frequency = Enm_Wifi_Frequency._5_8G,
                BandWidth = Enm_Wifi_BandWidth._40M_Plus,
                Channels = new int[] { 
                    40,48,0
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.Lithuania,
                Frequency = Enm_Wifi_Frequency._5_8G,
                BandWidth = Enm_Wifi_BandWidth._80M,
                Channels = new int[] { 
                    36,44
                }
            },

            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.Latvia,
                Frequency = Enm_Wifi_Frequency._2_4G,
                BandWidth = Enm_Wifi_BandWidth.standard,
                Channels = new int[] { 
                    1,2,3,4,5,6,7,8,9,10,11,12,13,0
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.Latvia,
                Frequency = Enm_Wifi_Frequency._2_4G,
                BandWidth = Enm_Wifi_BandWidth._40M_minus,
                Channels = new int[] { 
                    1,2,3,4,5,6,7,0
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.Latvia,
                Frequency = Enm_Wifi_Frequency._2_4G,
                BandWidth = Enm_Wifi_BandWidth._40M_Plus,
                Channels = new int[] { 
                    5,6,7,8,9,10,11,12,13,0
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.Latvia,
                Frequency = Enm_Wifi_Frequency._5_8G,
                BandWidth = Enm_Wifi_BandWidth.standard,
                Channels = new int[] { 
                    36,40,44,48,0
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.Latvia,
                Frequency = Enm_Wifi_Frequency._5_8G,
                BandWidth = Enm_Wifi_BandWidth._40M_minus,
                Channels = new int[] { 
                    36,44,0
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.Latvia,
                Frequency = Enm_Wifi_Frequency._5_8G,
                BandWidth = Enm_Wifi_BandWidth._40M_Plus,
                Channels = new int[] { 
                    40,48,0
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.Latvia,
                Frequency = Enm_Wifi_Frequency._5_8G,
                BandWidth = Enm_Wifi_BandWidth._80M,
                Channels = new int[] { 
                    36,44
                }
            },

            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.Estonia,
                Frequency = Enm_Wifi_Frequency._2_4G,
                BandWidth = Enm_Wifi_BandWidth.standard,
                Channels = new int[] { 
                    1,2,3,4,5,6,7,8,9,10,11,12,13,0
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.Estonia,
                Frequency = Enm_Wifi_Frequency._2_4G,
                BandWidth = Enm_Wifi_BandWidth._40M_minus,
                Channels = new int[] { 
                    1,2,3,4,5,6,7,0
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.Estonia,
                Frequency = Enm_Wifi_Frequency._2_4G,
                BandWidth = Enm_Wifi_BandWidth._40M_Plus,
                Channels = new int[] { 
                    5,6,7,8,9,10,11,12,13,0
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.Estonia,
                Frequency = Enm_Wifi_Frequency._5_8G,
                BandWidth = Enm_Wifi_BandWidth.standard,
                Channels = new int[] { 
                    36,40,44,48,149,153,157,161,165,0
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.Estonia,
                Frequency = Enm_Wifi_Frequency._5_8G,
                BandWidth = Enm_Wifi_BandWidth._40M_minus,
                Channels = new int[] { 
                    36,44,149,157,0
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.Estonia,
                Frequency = Enm_Wifi_Frequency._5_8G,
                BandWidth = Enm_Wifi_BandWidth._40M_Plus,
                Channels = new int[] { 
                    40,48,153,161,0
                }
            },
            new ChannelTable()
            {
                CountryCode = Enm_Wifi_CountryCode.Estonia,
                Frequency = Enm_Wifi_Frequency._5_8G,
                BandWidth = Enm_Wifi_BandWidth._80M,
                Channels = new int[] { 
                    36,44,153,161
                }
            },
		};

        /// <summary>
        /// Gets its result by scanning the table once, not through a dictionary, so a miss compares
        /// against every row before returning null. Worked example: (US, _5_8G, _40M_Plus) skips
        /// the earlier groups and returns {40,48,153,161}. (Norway, _5_8G, _80M) returns
        /// {36,44,153}, and (Japan, _2_4G, _40M_minus) returns {0}. Callers must handle a null
        /// result and treat a 0 element as data, since the method filters neither. The returned
        /// array is the one stored in the table, not a copy.
        /// </summary>
        public static int[] GetValidChannelList(Enm_Wifi_CountryCode countryCode, Enm_Wifi_Frequency freq, Enm_Wifi_BandWidth band)
        {
            // Iterates the array in declaration order, and each item is a copy of the ChannelTable
            // struct. The copy still holds the same Channels array reference as the stored row, so
            // reading through item reaches the shared table data.
            foreach (var item in tables)
            {
                // All three keys must be equal. No partial match exists: a known country with an
                // unlisted band or width does not fall back to the none or Other rows or to a
                // narrower width. Enum comparison uses the underlying values, so two enum names
                // with the same value would match the same rows. In that case the earlier row
                // wins.
                if (item.CountryCode == countryCode && item.Frequency == freq && item.BandWidth == band)
                {
                    // Returns on the first match, so any later row with the same three keys is
                    // never reached. The array goes back by reference. Writing to its elements
                    // would change the table for every later caller in the process, so callers
                    // that need to edit the list should copy it first.
                    return item.Channels;
                }
            }
            // Reached only when no row matches. Examples are a _2_4G request with _80M, or a
            // country code value that has no group in the table. The method returns null here
            // rather than an empty array, so code that reads Length or indexes the result without
            // checking will throw.
            return null;
        }

        /// <summary>
        /// Private value type used only as a row of the static table. Each entry in the array
        /// initializer sets all four fields. A default instance would instead carry the zero value
        /// of each enum and a null Channels array, which the lookup would return as null for a
        /// matching request.
        /// </summary>
        private struct ChannelTable
        {
            /// <summary>
            /// First lookup key; it selects the group of rows for one country or regulatory code.
            /// </summary>
            public Enm_Wifi_CountryCode CountryCode;
            /// <summary>
            /// Second lookup key. Only the _2_4G and _5_8G values appear in the table.
            /// </summary>
            public Enm_Wifi_Frequency Frequency;
            /// <summary>
            /// Third lookup key. _80M appears only in rows whose Frequency is _5_8G.
            /// </summary>
            public Enm_Wifi_BandWidth BandWidth;
            /// <summary>
            /// Allowed channel numbers, in the order they are listed and not sorted by the lookup.
            /// Some arrays end in 0 and some consist of 0 alone. Length counts those zeros, so
            /// callers that display or iterate the list see them unless they skip them.
            /// </summary>
            public int[] Channels;
        }
    }

    #endregion
}
