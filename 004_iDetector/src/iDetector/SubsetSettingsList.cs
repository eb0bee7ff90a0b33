/*
 * Display row holding one subset's name, activity, and the offset, gain, defect and lag validity
 * texts as strings.
 */
using System.ComponentModel;

namespace iDetector
{
    public class SubsetSettingsList : INotifyPropertyChanged
    {
        #region 成员变量
        /// <summary>
        /// Plain auto-properties raise no change events; after assigning, call NotifyView with the
        /// property name so bound views refresh.
        /// </summary>
        public string SubsetName { get; set; }
        public string Activity { get; set; }
        public string OffsetValidity { get; set; }
        public string GainValidity { get; set; }
        public string DefectValidity { get; set; }
        public string LagValidity { get; set; }
        #endregion
        #region 方法
        public event PropertyChangedEventHandler PropertyChanged;
        public void NotifyView(string property)
        {
            // With no subscribers attached, notifying does nothing.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }
        #endregion
    }
}
