/*
 * Shows SDK configuration on a detector sub-page: a log level picker, plus one editor row for each
 * attribute that the SDK marks as a config item and that also appears as a key in the work
 * directory's config.ini. The page is filled when it first becomes visible. Every read or write
 * attribute id shown is collected, so that visibility changes add and release references on the
 * detector's attribute change monitor with the same list. Log level changes go straight to the SDK
 * through an invoke action.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace iDetector
{
    /// <summary>
    /// Configurations for SDK
    /// </summary>
    public partial class SdkCfgPage : UserControl, IDetSubPage
    {
        /// <summary>
        /// Backing delegate for MessageNotifyProxy; subscribers are combined into it.
        /// </summary>
        SubPageMessageHandler hb;        
        public event SubPageMessageHandler MessageNotifyProxy
        {
            add { hb += value; }
            remove { hb -= value; }
        }

        private Detector _det = null;
        /// <summary>
        /// Set at the end of OnLoaded so the list and editor rows are built once, even though every
        /// change to visible calls OnLoaded again.
        /// </summary>
        private bool _bIsLoaded = false;
        /// <summary>
        /// Ids of all editor rows, used for both AddRef and ReleaseRef so the calls pair up.
        /// </summary>
        private List<int> _monitorAttrs;

        public bool bHandled       { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        public SdkCfgPage()
        {
            InitializeComponent();
            if (DesignerProperties.GetIsInDesignMode(this)) return;

            _bIsLoaded = false;
            IsVisibleChanged += new DependencyPropertyChangedEventHandler(OnIsVisibleChanged);
            _monitorAttrs = new List<int>();
        }

        /// <summary>
        /// Items of the log level combo box
        /// </summary>
        public ObservableCollection<EnumDisplayItem> LogLevelList { get; set; } 

        public virtual Detector Instance
        {
            get { return _det; }
            set { _det = value; }
        }

        /// <summary>
        /// Fills the page once: the log level list and the configurable attributes
        /// that are listed in "config.ini";
        /// </summary>
        /// <param name="sender">unused</param>
        /// <param name="e">unused</param>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            if(_bIsLoaded) return;

            //Fill up the log level list
            LogLevelList = SDKEnumCollector.LoadParam("Enm_LogLevel");
            xLogLevelCB.ItemsSource = LogLevelList;

            //Add the attributes that marked as a configurable item in "config.ini"
            //Get instance attribute list from config file            
            var config_file = from item in File.ReadAllLines(string.Format("{0}\\config.ini", Instance.Prop_Attr_WorkDir))
                              where item.Trim().Length > 0 && item.Trim().ElementAt(0) != ';' && item.Trim().ElementAt(0) != '['
                              select item.Split('=')[0].ToLower();

            int nCfgItemCount = 0;
            // The count comes first; the array of that size is then filled with attribute ids by
            // the SDK.
            SdkInterface.GetAttrsCount(_det.ID, ref nCfgItemCount);
            int[] lstAttrIds = new int[nCfgItemCount];
            SdkInterface.GetAttrIDList(_det.ID, lstAttrIds, nCfgItemCount);
            foreach (int id in lstAttrIds)
            {
                AttrInfo info = new AttrInfo();
                int r = SdkInterface.GetAttrInfo(_det.ID, id, ref info);
                // An attribute is skipped if GetAttrInfo fails, if it is not a config item, or if
                // its lowercased name is not among the config.ini keys.
                if (r == 0 && info.bIsConfigItem == 1 && config_file.Contains<string>(info.strName.ToLower()))
                {
                    // Writable attributes get a write-only row (read id 0); the others get a
                    // read-only row (write id 0).
                    if (info.bIsWritable == 1)
                        AddItem(info.strDisplayName, 0, info.nAttrID);
                    else
                        AddItem(info.strDisplayName, info.nAttrID,  0);
                }
            }            

            _bIsLoaded = true;
        }

        private CtrAttrEditor AddItem(string strLabel, int nReadAttrID, int nWriteAttrID, bool bIsBooleanVal = false)
        {
            CtrAttrEditor ui = new CtrAttrEditor(strLabel, nReadAttrID, nWriteAttrID, _det);
            ui.Height = 32;
            AttrEditorStyle style = new AttrEditorStyle();
            // A zero id hides its columns. A read-only row is 200 label + 180 read + 80 button
            // wide; a write row is 200 + 180 + 190 + 80.
            style.nLabelColWidth = (strLabel == null || strLabel.Length == 0) ? 0 : 200;
            style.nReadColWidth = nReadAttrID == 0 ? 0 : 180;
            style.nWriteColWidth = nWriteAttrID == 0 ? 0 : 180;
            style.nEditorColWidth = nWriteAttrID == 0 ? 0 : 190;
            style.bCheckBoxForIntType = bIsBooleanVal;
            style.nBtnColWidth = 80;
            ui.SetCtrlStyle(style);
            _panel.Children.Add(ui);

            // Only positive ids are monitored.
            if (nReadAttrID > 0) _monitorAttrs.Add(nReadAttrID);
            if (nWriteAttrID > 0) _monitorAttrs.Add(nWriteAttrID);

            return ui;
        }

        /// <summary>
        /// Callback fired when Log Level value changed;
        /// We set the new value to SDK without save to config file;
        /// </summary>
        /// <param name="sender">unknown </param>
        /// <param name="e"></param>
        private void OnSetLogLevel(object sender, RoutedEventArgs e)
        {
            if (null != Instance)
            {
                EnumDisplayItem item = xLogLevelCB.SelectedItem as EnumDisplayItem;
                int nVal = item.Val;
                int nRet = Instance.Invoke((int)Enm_InvokeAction.ACT_SETLOGLEVEL, nVal);
                // ERR_NO_INITIALIZE is treated like ERR_OK here, so no error box appears for it.
                if (nRet != (int)Enm_Error.ERR_OK && nRet != (int)Enm_Error.ERR_NO_INITIALIZE)
                {
                    MessageBox.Show("Set log level failed! Error=" + ErrorHelper.GetErrorDesp(nRet));
                    return;
                }
            }
            else
            {
                MessageBox.Show("Detector had not been initialized!");
            }
        }

        private void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (null == Instance)
            {
                return;
            }

            if (e.NewValue.Equals(true))
            {
                this.OnLoaded(null, null);
                // Shows the detector's configured log level; OnLoaded above must run first so that
                // LogLevelList exists.
                xLogLevelCB.SelectedItem = SDKEnumCollector.GetItem(LogLevelList, Instance.Prop_Cfg_LogLevel);
                // Each time the page becomes visible, references are added for every monitored id;
                // hiding the page releases the same ids.
                _det.AttrChangingMonitor.AddRef(_monitorAttrs.ToArray());
            }
            else
            {
                _det.AttrChangingMonitor.ReleaseRef(_monitorAttrs.ToArray());
            }
        }

        public void OnSdkCallback(Detector sender, int nEventID, int nEventLevel, string strMsg, int nParam1, int nParam2, int nPtrParamLen, IntPtr pParam)
        {
        }

        public void ProcessEvent(Detector sender, int nEventID, int nEventLevel, string strMsg, int nParam1, int nParam2, int nPtrParamLen, TelmeNiaImageData pParam)
        {
        }

        public void OnClose()
        {
            // Removes every editor row from the panel.
            if (null != _panel.Children) _panel.Children.Clear();
        }

        public bool Exit()
        {
            // Always allows leaving the page; Enter below likewise always allows entering.
            return true;
        }

        public bool Enter()
        {
            return true;
        }
    }
}
