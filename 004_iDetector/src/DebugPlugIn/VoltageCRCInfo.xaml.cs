/*
 * Panel that reads CRC information from the detector. The button sends command 10001. While the
 * panel is visible it subscribes to SDK callbacks: event 4 for that command reloads CRCInfo.xml
 * from the detector's working directory into xCRCLists, and event 5 shows the error. Callback work
 * that touches the UI goes through Dispatcher.Invoke.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using iDetector;

namespace DebugPlugIn
{
    /// <summary>
    /// VoltageCRCInfo.xaml 的交互逻辑
    /// </summary>
    public partial class VoltageCRCInfo : UserControl
    {
        Detector DetInstance;
        public VoltageCRCInfo(Detector det)
        {
            InitializeComponent();
            DetInstance = det;
            this.IsVisibleChanged += new DependencyPropertyChangedEventHandler(OnVisibleChanged);
        }

        /// <summary>
        /// Subscription follows visibility, so callbacks are handled only while the panel is shown.
        /// </summary>
        private void OnVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (DetInstance == null)
            {
                return;
            }

            // NewValue is a boxed bool, and Equals(true) compares its value.
            if (e.NewValue.Equals(true))
            {
                DetInstance.SubscribeCBEvent(new SdkCallbackEventHandler(OnSdkCallback));
            }
            else
            {
                DetInstance.UnSubscribeCBEvent(new SdkCallbackEventHandler(OnSdkCallback));
            }
        }

        public void OnSdkCallback(Detector sender, int nEventID, int nEventLevel, String strMsg, int nParam1, int nParam2, int nPtrParamLen, IntPtr pParam)
        {
            switch (nEventID)
            {
                case 4:
                    // 10001 is the command sent by Button_ReadCRC. Events for other commands are
                    // ignored.
                    if (nParam1 == 10001)
                    {
                        ParseCRCInfoFromLocalFile();
                    }
                    break;

                case 5:
                    if (nParam1 == 10001)
                    {
                        this.Dispatcher.Invoke(new Action(() =>
                        {
                            MessageBoxShow("ReadCRCInfo Failed! Err = " + ErrorHelper.GetErrorDesp(nParam2));
                        }));
                    }
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Only starts the read. The list is filled later, when event 4 arrives for command 10001.
        /// </summary>
        private void Button_ReadCRC(object sender, RoutedEventArgs e)
        {
            if (DetInstance == null)
            {
                MessageBoxShow("Detector instance is null!");
                return;
            }

            int nRet = DetInstance.Invoke(10001);
            // Both 0 and 1 count as accepted, and any other code is reported at once. A failure
            // that comes later arrives as event 5.
            if (nRet != 0 && nRet != 1)
            {
                MessageBoxShow("ReadCRCInfo Failed!" + " Err = " + ErrorHelper.GetErrorDesp(nRet));
            }
        }

        void ParseCRCInfoFromLocalFile()
        {
            var xmlParser = new XmlParser();
            // The path is plain concatenation, so Prop_Attr_WorkDir must end with a path
            // separator.
            xmlParser.Load(DetInstance.Prop_Attr_WorkDir + "CRCInfo.xml");
            this.Dispatcher.Invoke(new Action(() =>
            {
                xCRCLists.Items.Clear();
                foreach (var noteItem in xmlParser.GetAllNotes())
                {
                    // Each underscore is doubled so the label shows it literally instead of taking
                    // it as an access-key marker. For example, "VCOM_1" is passed as "VCOM__1".
                    xCRCLists.Items.Add(new ReadTextBlock(noteItem.name.Replace(@"_", @"__"), noteItem.value));
                }
            }));
        }

        /// <summary>
        /// The box is owned by the application's main window, not by this panel.
        /// </summary>
        void MessageBoxShow(string content)
        {
            MessageBox.Show(Application.Current.MainWindow, content);
        }
    }
}
