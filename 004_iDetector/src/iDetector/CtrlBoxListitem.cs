/*
 * Holds one device's serial number, device type, current IP address, list position and hint color
 * as bindable properties. Each setter stores its value and then raises PropertyChanged with that
 * property's name, so a bound view can refresh the changed field. The setters never compare old
 * and new values, so assigning an unchanged value still raises the event.
 */
using System;
using System.ComponentModel;

namespace iDetector
{
    public class CtrlBoxListItem : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private string _strSN;
        public string SN
        {
            get { return _strSN; }
            set
            {
                _strSN = value;
                NotifyPropertyChanged("SN");
            }
        }

        private string _DeviceType;
        public string DeviceType
        {
            get { return _DeviceType; }
            set
            {
                _DeviceType = value;
                NotifyPropertyChanged("DeviceType");
            }
        }

        private string _IPAddress;
        /// <summary>
        /// The backing field is named _IPAddress, but the event carries the property name
        /// "CurIPAddress", which is what bindings match on.
        /// </summary>
        public string CurIPAddress
        {
            get { return _IPAddress; }
            set
            {
                _IPAddress = value;
                NotifyPropertyChanged("CurIPAddress");
            }
        }

        private int _Index;
        public int Index
        {
            get { return _Index; }
            set 
            {
                _Index = value;
                NotifyPropertyChanged("Index");
            }
        }

        private string _HintColor;
        public string HintColor
        {
            get { return _HintColor; }
            set 
            { 
                _HintColor = value;
                NotifyPropertyChanged("HintColor");
            }
        }

        /// <summary>
        /// The event args are built first, and the event is raised only if a handler is attached;
        /// with no subscribers the call does nothing.
        /// </summary>
        private void NotifyPropertyChanged(string strPropertyName)
        {
            PropertyChangedEventArgs oArgs = new PropertyChangedEventArgs(strPropertyName);
            if (PropertyChanged != null)
            {
                PropertyChanged(this, oArgs);
            }
        }
    }
}
