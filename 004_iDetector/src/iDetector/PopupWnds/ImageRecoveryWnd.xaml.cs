/*
 * Provides a popup window for querying the last image ID, requesting an image by ID, reading and
 * writing license data and, optionally, reading and writing a custom ROM area on a detector
 * through the Detector's Invoke method. Invoke only returns a status code. The actual results
 * arrive later through OnSdkCallback, which is subscribed when the window initializes and
 * unsubscribed when it closes. Each result is posted to the UI thread with Dispatcher.BeginInvoke.
 * The custom ROM controls are shown only when the WorkFlow/CustomRom_Enable entry in
 * iDetectorConfig.ini is nonzero.
 */
using System;
using System.Data.Common;
using System.Windows;
using System.Windows.Controls;
using System.Runtime.InteropServices;

namespace iDetector.PopupWnds
{
    /// <summary>
    /// ImageRecoveryWnd.xaml 的交互逻辑
    /// </summary>
    public partial class ImageRecoveryWnd : Window
    {
        private Detector Instance;
        /// <summary>
        /// Set only in the constructor. It stays false when the ini entry is absent or zero, so the
        /// custom ROM controls stay collapsed.
        /// </summary>
        private bool bCfgReadWriteCustomRom_Ena = false;

        public ImageRecoveryWnd(Detector instance)
        {
            Instance = instance;

            this.InitializeComponent();
            this.ShowInTaskbar = false;
            this.Owner = Application.Current.MainWindow;

            // Plain concatenation, so Prop_Attr_WorkDir must already end with a path separator for
            // this path to resolve.
            string strIniFilePath = Instance.Prop_Attr_WorkDir + "iDetectorConfig.ini";
            {
                // 0 is passed as the default, so a missing key or section leaves the feature
                // disabled.
                uint u32Read = IniParser.GetPrivateProfileInt("WorkFlow", "CustomRom_Enable", 0, strIniFilePath);
                if (u32Read > 0)
                {
                    bCfgReadWriteCustomRom_Ena = true;
                }
            }
            if (bCfgReadWriteCustomRom_Ena)
            {
                BtnWriteCustom.Visibility = Visibility.Visible;
                BtnReadCustom.Visibility = Visibility.Visible;
                txtCustomROM.Visibility = Visibility.Visible;
            }
            else
            {
                BtnWriteCustom.Visibility = Visibility.Collapsed;
                BtnReadCustom.Visibility = Visibility.Collapsed;
                txtCustomROM.Visibility = Visibility.Collapsed;  
            }
        }

        private void Window_Initialized(object sender, EventArgs e)
        {
            // Every query and read started by the buttons reports its result through this handler
            // while the window is open.
            Instance.SubscribeCBEvent(new SdkCallbackEventHandler(OnSdkCallback));
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            Instance.UnSubscribeCBEvent(new SdkCallbackEventHandler(OnSdkCallback));
        }

        /// <summary>
        /// Control updates are queued through Dispatcher.BeginInvoke rather than made directly, so
        /// this handler can be called from a thread other than the UI thread.
        /// </summary>
        public void OnSdkCallback(Detector sender, int nEventID, int nEventLevel, string strMsg, int nParam1, int nParam2, int nPtrParamLen, IntPtr pParam)
        {
            switch (nEventID)
            {
                case (int)EventCallbackIndex.IDEC_CBEVENT_QUERY_IMAGE_ID:
                    // nParam1 carries the image ID and is converted to text before being queued.
                    Dispatcher.BeginInvoke(new Action<string>((str) =>
                        {
                            txtLastImageID.Text = str;
                        }), nParam1.ToString());
                    break;

                case (int)EventCallbackIndex.IDEC_CBEVENT_QUERY_LICENSE_DATA:
                    // nParam1 carries the license value, shown as a decimal number.
                    Dispatcher.BeginInvoke(new Action<string>((str) =>
                    {
                        txtLicenseData.Text = str;
                    }), nParam1.ToString());
                    break;

                case (int)EventCallbackIndex.IDEC_CBEVENT_QUERY_CUSTOM_ROM:
                    {
                        string str_r = "";
                        // When the length is zero or negative, an empty string is posted, which
                        // clears the text box.
                        if (nPtrParamLen > 0)
                        {
                            byte[] gainValues = new byte[nPtrParamLen];
                            Marshal.Copy(pParam, gainValues, 0, nPtrParamLen);
                            // Each byte is written as unpadded lowercase hex, so 0x0A becomes "a"
                            // and 0xFF becomes "ff". After indexes 15, 31 and so on, a CRLF is
                            // added; otherwise a space is added. For example, 32 bytes produce two
                            // rows of 16 values.
                            for (int index = 0; index < nPtrParamLen; index++)
                            {
                                { str_r += Convert.ToString(gainValues[index], 16); }

                                if ((index % 16) == 15)
                                { str_r += "\r\n"; }
                                else { str_r += " "; }
                            }
                        }
                        this.Dispatcher.BeginInvoke(new Action<string>((str) =>
                        {
                            txtCustomROM.Text = str;
                        }), str_r);
                    }
                    break;

                // Connection changes and SDK-not-initialized events need no action in this window.
                case (int)EventCallbackIndex.IDEC_CBEVENT_UNCONNECTED:
                case (int)EventCallbackIndex.IDEC_CBEVENT_CONNECTED:
                case (int)EventCallbackIndex.IDEC_CBEVENT_Error_SDK_NotInit:
                    break;

                default:
                    break;
            }
        }

        private void Button_Click_QueryLastImageID(object sender, RoutedEventArgs e)
        {
            int ret = Instance.Invoke((int)DetectorMethod.METHOD_Query_Last_ImageID);
            if (ret != (int)ErrorCode.Code_OK)
            {
                MessageBox.Show("Invoke Failed!");
            }
        }

        private void Button_Click_GetImageByID(object sender, RoutedEventArgs e)
        {
            // Any int value is accepted and passed on without a range check.
            int u16Id = 0;
            if (int.TryParse(txtGetImageByID.Text, out u16Id))
            {
                // The requested image arrives asynchronously, not through this return value.
                int ret = Instance.Invoke((int)DetectorMethod.METHOD_Query_Last_Image, u16Id);
                if (ret != (int)ErrorCode.Code_OK)
                {
                    MessageBox.Show("Invoke Failed!");
                }
            }
            else
            {
                MessageBox.Show("Image ID Error");
            }
        }

        private void Button_Click_WriteLicenseData(object sender, RoutedEventArgs e)
        {
            int u16Id = 0;
            // Only a value that parses as an int is sent. Non-numeric input shows an error
            // instead.
            if (int.TryParse(txtLicenseData_W.Text, out u16Id))
            {
                int ret = Instance.Invoke((int)DetectorMethod.METHOD_Write_LicenseData, u16Id);
                if (ret != (int)ErrorCode.Code_OK)
                {
                    MessageBox.Show("Invoke Failed!");
                }
            }
            else
            {
                MessageBox.Show("License Data Error");
            }
        }

        private void Button_Click_ReadLicenseData(object sender, RoutedEventArgs e)
        {

            int ret = Instance.Invoke((int)DetectorMethod.METHOD_Read_LicenseData);
            if (ret != (int)ErrorCode.Code_OK)
            {
                MessageBox.Show("Invoke Failed!");
            }

        }

        private void Button_Click_WriteCustomROM(object sender, RoutedEventArgs e)
        {
            // Builds two fixed 512-byte blocks. The first repeats 0 to 127, because i & 0x7F makes
            // index 128 become 0 again. The second is filled entirely with 0xFF.
            byte[] dataArray = new byte[512];
            byte[] feffArray = new byte[512];
            for (int i = 0; i < 512; i++)
            {
                dataArray[i] = (byte)(i & 0x7F);
                feffArray[i] = 0xff;
            }

            TelmeNiaCmdParam[] wparam = new TelmeNiaCmdParam[2];
            wparam[0].pt = TELMENIA_PARAM_TYPE.IRP_CUSTOM_ROM_DATA;
            wparam[0].blc.uBytes = 512;
            // The unmanaged buffers must stay valid for the whole Invoke call and are released
            // right after it returns.
            wparam[0].blc.pData = Marshal.AllocHGlobal(512);
            Marshal.Copy(dataArray, 0, wparam[0].blc.pData, 512);

            wparam[1].pt = TELMENIA_PARAM_TYPE.IRP_CUSTOM_ROM_DATA;
            wparam[1].blc.uBytes = 512;
            wparam[1].blc.pData = Marshal.AllocHGlobal(512);
            Marshal.Copy(feffArray, 0, wparam[1].blc.pData, 512);

            // The count 2 must match the number of entries in wparam.
            int ret = Instance.Invoke((int)DetectorMethod.METHOD_Write_Custom_Rom, wparam, 2); 
            
            Marshal.FreeHGlobal(wparam[0].blc.pData);
            Marshal.FreeHGlobal(wparam[1].blc.pData);

            if (ret != (int)ErrorCode.Code_OK)
            {
                MessageBox.Show("Invoke Failed!");
            }

        }

        private void Button_Click_ReadCustomROM(object sender, RoutedEventArgs e)
        {
            // The ROM contents come back through IDEC_CBEVENT_QUERY_CUSTOM_ROM and are then shown
            // in txtCustomROM.
            int ret = Instance.Invoke((int)DetectorMethod.METHOD_Read_Custom_Rom);
            if (ret != (int)ErrorCode.Code_OK)
            {
                MessageBox.Show("Invoke Failed!");
            }
        }
    }
}
