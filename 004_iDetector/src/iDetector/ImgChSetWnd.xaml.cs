/*
 * Builds two attribute editor rows, each pairing a read attribute with the attribute written to
 * set it, and registers all four attributes with the detector's attribute change monitor while the
 * window is open. OK lets each row accept its edit and stops at the first refusal, then asks the
 * detector to write its factory ROM, where a pending status counts as success. However the window
 * closes, the monitor references are released and each row is closed.
 */
using System;
using System.Windows;

namespace iDetector
{
    /// <summary>
    /// Sets the detector's image channel and its protocol (factory ROM attributes): one editor row
    /// each, written to the detector and then to its factory ROM on OK.
    /// </summary>
    public partial class ImgChSetWnd : Window
    {
        private Detector _det;
        private int[] _monitorAttrs;

        public ImgChSetWnd(Detector det)
        {
            InitializeComponent();
            ShowInTaskbar = false;
            Owner = Application.Current.MainWindow;
            _det = det;

            AddItem("Image Channel", SdkInterface.Attr_FROM_ImageIndexChannelMode_W, SdkInterface.Attr_FROM_ImageIndexChannelMode_W_SetVal);
            AddItem("Image Channel Protocol", SdkInterface.Attr_FROM_ImageIndexChannelProtocol_W, SdkInterface.Attr_FROM_ImageIndexChannelProtocol_W_SetVal);
            // The same array goes to AddRef here and to ReleaseRef in OnClosed, so the references
            // taken and released match.
            _monitorAttrs = new int[] { SdkInterface.Attr_FROM_ImageIndexChannelMode_W, SdkInterface.Attr_FROM_ImageIndexChannelMode_W_SetVal,
                SdkInterface.Attr_FROM_ImageIndexChannelProtocol_W, SdkInterface.Attr_FROM_ImageIndexChannelProtocol_W_SetVal };
            _det.AttrChangingMonitor.AddRef(_monitorAttrs);
            // Hooked to Closed, not to Cancel, so the release also runs when the window is closed
            // by other means.
            Closed += OnClosed;
        }

        private void AddItem(string strLabel, int nReadAttrID, int nWriteAttrID)
        {
            CtrAttrEditor attr = new CtrAttrEditor(strLabel, nReadAttrID, nWriteAttrID, _det);
            attr.Height = 32;
            attr.SetCtrlStyle(new AttrEditorStyle
            {
                nLabelColWidth = 200,
                nReadColWidth = 180,
                nEditorColWidth = 190
            });
            _panel.Children.Add(attr);
        }

        private void Button_Click_OK(object sender, RoutedEventArgs e)
        {
            foreach (UIElement item in _panel.Children)
            {
                // A false Accept leaves the window open and skips the ROM write below.
                if (!(item as CtrAttrEditor).Accept())
                    return;
            }
            int err = SdkInterface.Invoke(_det.ID, SdkInterface.Srv_FROM_Write, null, 0);
            if (err != SdkInterface.GEV_STATUS_SUCCESS && err != SdkInterface.GEV_STATUS_PENDING)
            {
                MessageBox.Show(this, "Write ROM failed! Err = " + ErrorHelper.GetErrorDesp(err));
                return;
            }
            Close();
        }

        private void Button_Click_Cancel(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void OnClosed(object sender, EventArgs e)
        {
            _det.AttrChangingMonitor.ReleaseRef(_monitorAttrs);
            foreach (UIElement item in _panel.Children)
            {
                (item as CtrAttrEditor).OnClose();
            }
        }
    }
}
