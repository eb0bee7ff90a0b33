/*
 * Shows a detector's hardware correction readings in a list of ReadTextBlock rows. Binding a
 * detector fills the list with one empty row per enum member for its product type; showing the
 * panel subscribes to the detector's callback, and hiding it unsubscribes. The read button asks
 * the detector for WS_ReadHwCorrectInfo. When that status comes back, CRCInfo.xml in the work
 * directory is loaded and either fills an empty list with every child of the root or sets each
 * existing row's value from the element of the same name. GetAllNotes extends the SDK's XmlParser
 * for the first case.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using PlugInInterface;
using System.Windows.Threading;
using System.Xml;

namespace DebugPlugIn
{
    public class XmlNoteItem
    {
        public XmlNoteItem(string _name, string _value)
        {
            name = _name;
            value = _value;
        }
        public string name;
        public string value;
    }

    static class ExtendXmlParser
    {
        /// <summary>
        /// Returns the direct children of the top-level node that follows the first one, which is
        /// the root when the document opens with an XML declaration. For example, &lt;?xml
        /// ...?&gt;&lt;CRCInfoList&gt;&lt;A&gt;1&lt;/A&gt;&lt;/CRCInfoList&gt; gives one item, A
        /// with value 1. A document with no node after its first one yields an empty list.
        /// </summary>
        public static List<XmlNoteItem> GetAllNotes(this iDetector.XmlParser xmlParser)
        {
            List<XmlNoteItem> itmCol = new List<XmlNoteItem>();

            if (xmlParser.xmlDoc.FirstChild == null)
                return itmCol;
            XmlNode node = xmlParser.xmlDoc.FirstChild.NextSibling;
            if (node == null)
                return itmCol;

            if (node.HasChildNodes == true)
            {
                for (int i = 0; i < node.ChildNodes.Count; i++)
                {
                    // InnerText joins the text of all descendants, so a nested element becomes one
                    // flat value.
                    XmlNoteItem itm = new XmlNoteItem(node.ChildNodes[i].Name, node.ChildNodes[i].InnerText);
                    itmCol.Add(itm);
                }
            }
            return itmCol;
        }
    }

    /// <summary>
    /// Interaction logic for VoltageCRCInfo.xaml
    /// </summary>
    public partial class VoltageCRCInfo : UserControl, IPlugIn
    {
        private iDetector.Detector DetInstance;

        public VoltageCRCInfo()
        {
            InitializeComponent();
            this.IsVisibleChanged += new DependencyPropertyChangedEventHandler(OnVisibleChanged);
        }

        /// <summary>
        /// The form DetCfgPage uses: the panel bound to the detector straight away.
        /// </summary>
        public VoltageCRCInfo(iDetector.Detector det)
            : this()
        {
            InitDetectorInstance(det);
        }

        void OnVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Without a detector nothing subscribes, and binding one later does not subscribe
            // until the next visibility change.
            if (null == DetInstance)
                return;

            // NewValue is the boxed bool of IsVisible. Because the panel subscribes only while
            // shown, read results reach it only when it is visible.
            if (e.NewValue.Equals(true))
            {
                DetInstance.SubscribeCBEvent(new iDetector.SdkCallbackEventHandler(OnSdkCallback));
            }
            else
            {
                DetInstance.UnSubscribeCBEvent(new iDetector.SdkCallbackEventHandler(OnSdkCallback));
            }
        }

        private bool InitCRCItems()
        {
            if (null == DetInstance)
                return false;

            // Cleared first so that binding a detector again does not add the rows twice.
            xCRCLists.Items.Clear();

            switch ((iDetector.Enm_ProdType)DetInstance.Prop_Attr_UROM_ProductNo)
            {
                // Jupiter types add no rows but still return true. The list then stays empty until
                // a read, when ParseCRCInfoFromLocalFile builds it from the file.
                case iDetector.Enm_ProdType.PT_Jupiter_0505BN_REV2:
                case iDetector.Enm_ProdType.PT_Jupiter_0604V:
                case iDetector.Enm_ProdType.PT_Jupiter_0505XN_V:
                    {
                        break;
                    }

                case iDetector.Enm_ProdType.PT_Mercu_0909V:
                case iDetector.Enm_ProdType.PT_Mercu_0909F_AX:
                    {
                        // The enum ++ steps through member values 1 to 26, adding one row per
                        // reading named after its member.
                        for (Mercu0909F_CRCItemName index = Mercu0909F_CRCItemName.Read_Input3_7V;
                            index < Mercu0909F_CRCItemName.MAX_CRC_ITEMS; index++)
                        {
                            xCRCLists.Items.Add(new ReadTextBlock(index.ToString()));
                        }
                        break;
                    }
                case iDetector.Enm_ProdType.PT_Mercu_1012CT:
                case iDetector.Enm_ProdType.PT_Mercu_1717V_A:
                case iDetector.Enm_ProdType.PT_Pluto_1613C:
                case iDetector.Enm_ProdType.PT_Europa_1616C:
                case iDetector.Enm_ProdType.PT_Mercu_0907V:
                    {
                        for (Mercu1717V_CRCItemName index = Mercu1717V_CRCItemName.Core_M_VCC_3_3V_FPGA;
                           index < Mercu1717V_CRCItemName.MAX_CRC_ITEMS; index++)
                        {
                            xCRCLists.Items.Add(new ReadTextBlock(index.ToString()));
                        }
                        break;
                    }
                // Unknown product types return false and leave the list empty.
                default:
                    {
                        return false;
                    }
            }
            return true;
        }

        public object LoadComponent()
        {
            return this;
        }

        public bool InitDetectorInstance(object obj)
        {
            if (obj is iDetector.Detector)
            {
                DetInstance = obj as iDetector.Detector;
                bool bRst = InitCRCItems();
                return bRst;
            }

            return false;
        }

        public void OnSdkCallback(iDetector.Detector sender, int nEventID, int nEventLevel,
            string strMsg, int nParam1, int nParam2, int nPtrParamLen, IntPtr pParam)
        {
            switch (nEventID)
            {
                case (int)iDetector.Enm_Callback_ID.DETECTOR_WORKSTATUS:
                    {
                        if (nParam1 == (int)iDetector.Enm_WorkStatus.WS_ReadHwCorrectInfo)
                        {
                            // Called on the callback's thread. The file is loaded there, and only
                            // the list update is passed to the UI thread.
                            ParseCRCInfoFromLocalFile();
                        }
                        break;
                    }
                case (int)iDetector.Enm_Callback_ID.DETECTOR_REJECTWORK:
                    {
                        if (nParam1 == (int)iDetector.Enm_WorkStatus.WS_ReadHwCorrectInfo)
                        {
                            // The SDK's thread: the box is shown on the UI thread.
                            this.Dispatcher.BeginInvoke((Action)(() => MessageBoxShow("ReadCRCInfo Failed! Err = " + iDetector.ErrorHelper.GetErrorDesp(nParam2))));
                        }
                        break;
                    }
            }
        }

        private void Button_ReadCRC(object sender, RoutedEventArgs e)
        {
            if (null == DetInstance)
            {
                MessageBoxShow("Detector instance is null!");
                return;
            }
            // No subscription is made here, so the result comes back only if the panel is visible
            // and therefore subscribed. Err_WaitACK means the read continues and ends in a
            // callback.
            int nRst = DetInstance.Invoke((int)iDetector.Enm_WorkStatus.WS_ReadHwCorrectInfo);
            if (nRst != (int)iDetector.Enm_ErrorCode.Err_OK
                && nRst != (int)iDetector.Enm_ErrorCode.Err_WaitACK)
            {
                MessageBoxShow("ReadCRCInfo Failed! Err = " + iDetector.ErrorHelper.GetErrorDesp(nRst));
            }
        }

        private void ParseCRCInfoFromLocalFile()
        {
            // The file name is appended with no separator, so the work directory string is
            // expected to end with one.
            string strXmlPath = DetInstance.Prop_Attr_WorkDir + "CRCInfo.xml";
            iDetector.XmlParser xmlParser = new iDetector.XmlParser();
            xmlParser.Load(strXmlPath);

            // Dispatcher.Invoke waits until the UI thread has applied the values.
            this.Dispatcher.Invoke((Action)(() =>
            {
                if (xCRCLists.Items.Count == 0)
                {
                    List<XmlNoteItem> noteItems = xmlParser.GetAllNotes();
                    foreach (var item in noteItems)
                    {
                        xCRCLists.Items.Add(new ReadTextBlock(item.name, item.value));
                    }
                }
                else
                {
                    foreach (ReadTextBlock readTxtBlock in xCRCLists.Items)
                    {
                        // Each row's name, taken from its enum member, is the element looked up
                        // under CRCInfoList; for example, row Core_FPGA1V reads
                        // CRCInfoList/Core_FPGA1V.
                        readTxtBlock.ElementValue = xmlParser.GetSingleNoteValue("CRCInfoList/" + readTxtBlock.ElementName);
                    }
                }
            }));
        }

        private void MessageBoxShow(string content)
        {
            // Owned by the main window so the box stays over it.
            MessageBox.Show(Application.Current.MainWindow, content);
        }
    }

    /// <summary>
    /// Interaction logic for ReadTextBlock.xaml
    /// </summary>
    public partial class ReadTextBlock : UserControl
    {
        private string elementName;
        public string ElementName
        {
            get { return elementName; }
        }

        /// <summary>
        /// Write-only: the value is only shown in xTxtValue and cannot be read back through this
        /// property.
        /// </summary>
        public string ElementValue
        {
            set { xTxtValue.Text = value; }
        }

        public ReadTextBlock(string strLabel)
        {
            InitializeComponent();
            xDispName.Content = strLabel;
            // The label doubles as the key ParseCRCInfoFromLocalFile uses to find this row's
            // value.
            elementName = strLabel;
        }

        public ReadTextBlock(string strLabel, string value)
        {
            InitializeComponent();
            xDispName.Content = strLabel;
            elementName = strLabel;
            ElementValue = value;
        }
    }
}
