/*
 * Holds the Wi-Fi client entries stored on a detector and reads them into a list.
 * WifiClient.LoadParam loops up to the detector's client count, fetches each entry's SSID and key
 * as string attributes, and appends one WifiClientParam per entry to the caller's collection.
 * WifiClientParam raises a change notification from every setter so that bound views refresh, and
 * it treats two entries as equal when their SSID and Key match.
 */
using System;
using System.Collections.ObjectModel;

namespace iDetector
{
    public class WifiClientParam: NotifyObject
    {
        private string _SSID;
        private string _Key;
        private bool _SelectedFlag;
        private string _BKColor;

        public string SSID
        {
            get { return _SSID; }
            set 
            {
                _SSID = value;
                NotifyPropertyChanged("SSID");
            }
        }
        public string Key
        {
            get { return _Key; }
            set
            {
                _Key = value;
                NotifyPropertyChanged("Key");
            }
        }
        public bool SelectedFlag
        {
            get { return _SelectedFlag; }
            set
            {
                _SelectedFlag = value;
                NotifyPropertyChanged("SelectedFlag");
            }
        }
        public string BKColor
        {
            get { return _BKColor; }
            set
            {
                _BKColor = value;
                NotifyPropertyChanged("BKColor");
            }
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            if (this.GetType() != obj.GetType())
            {
                return false;
            }

            WifiClientParam param = obj as WifiClientParam;
            // Equality ignores SelectedFlag and BKColor, so entries that differ only in selection
            // or color compare equal.
            if (this.SSID.Equals(param.SSID) && this.Key.Equals(param.Key))
            {
                return true;
            }
            return false;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }

    public class WifiClient
    {
        /// <summary>
        /// 加载参数
        /// </summary>
        public static void LoadParam(Collection<WifiClientParam> clientList, Detector det)
        {
            // Returns without adding anything when either argument is null.
            if (det == null || clientList == null)
            {
                return;
            }
            int offsetSSID = 4012;
            int offsetKey = 4013;
            for (int i = 0; i < det.Prop_Attr_Wifi_Client_ListNum; i++)
            {
                det.GetAttrStrInfo(offsetSSID);
                WifiClientParam param = new WifiClientParam
                {
                    SSID = det.GetAttrStrInfo(offsetSSID),
                    Key = det.GetAttrStrInfo(offsetKey)
                };
                // Items are appended, so entries already in the collection are kept and are not
                // deduplicated.
                clientList.Add(param);
                // SSID and key attributes are interleaved in pairs, so entry 0 reads 4012 and
                // 4013, and entry 1 reads 4014 and 4015.
                offsetSSID += 2;
                offsetKey += 2;
            }
        }
    }
}
