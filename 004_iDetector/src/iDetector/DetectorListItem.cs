/*
 * A bindable row of the detector list. Each text, state and occupied setter stores its value and
 * then calls NotifyPropertyChanged with that property's own name, so the list's bindings show the
 * change. Instance and Page are plain auto properties that notify nothing.
 */
namespace iDetector
{
    /// <summary>
    /// A row of the main window's detector list: a bound work directory and, once created, its
    /// detector instance and page.
    /// </summary>
    public class DetectorListItem : NotifyObject
    {
        private string _bindName;
        private string _sn;
        private string _productType;
        private string _workDir;
        private string _curConnInfo;
        private DetectorState _state;
        private bool _isOccupied;

        public string BindName { get { return _bindName; } set { _bindName = value; NotifyPropertyChanged("BindName"); } }
        public string SN { get { return _sn; } set { _sn = value; NotifyPropertyChanged("SN"); } }
        public string ProductType { get { return _productType; } set { _productType = value; NotifyPropertyChanged("ProductType"); } }
        public string WorkDir { get { return _workDir; } set { _workDir = value; NotifyPropertyChanged("WorkDir"); } }
        /// <summary>
        /// The notified name must match the property's exact spelling, lowercase start included, or
        /// bindings to curConnInfo will not refresh.
        /// </summary>
        public string curConnInfo { get { return _curConnInfo; } set { _curConnInfo = value; NotifyPropertyChanged("curConnInfo"); } }
        public DetectorState State { get { return _state; } set { _state = value; NotifyPropertyChanged("State"); } }
        public bool IsOccupied { get { return _isOccupied; } set { _isOccupied = value; NotifyPropertyChanged("IsOccupied"); } }

        /// <summary>
        /// Replacing Instance or Page raises no notification, so bindings to them keep showing the
        /// old value.
        /// </summary>
        public Detector Instance { get; set; }
        public DetPage Page { get; set; }
    }
}
