/*
 * A WPF dialog for picking a firmware device type and file and starting a firmware upgrade on a
 * detector. The constructor fills the device-type combo from an SDK enumeration. Browse puts the
 * chosen file path in the text box. Upgrade checks the file suffix against the type, sends the
 * upgrade command, sets DiagResult and closes. OnSdkCallback records completion in _bUpgraded,
 * which the OK handler uses to decide whether to disconnect and offer a reconnect.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Runtime.InteropServices;

namespace iDetector
{
    /// <summary>
    /// Interaction logic for FirmwareUpgradeWnd.xaml
    /// </summary>
    public partial class FirmwareUpgradeWnd : System.Windows.Window
    {
        /// <summary>
        /// Set to true only after the detector accepts the upgrade command.
        /// </summary>
        public bool DiagResult = false;
        /// <summary>
        /// Set only by OnSdkCallback on the complete event; controls whether OK disconnects the
        /// detector.
        /// </summary>
        private bool _bUpgraded;
        private Detector _det;

        public FirmwareUpgradeWnd(Detector det)
        {
            InitializeComponent();
            ShowInTaskbar = false;
            Owner = System.Windows.Application.Current.MainWindow;
            // Leaves the SDK calls below out of design mode, so the designer shows an empty combo.
            if (DesignerProperties.GetIsInDesignMode(this))
            {
                //designer
                return;
            }

            _det = det;

            int nCnt = 0;
            // Gets the item count first so the unmanaged buffer below can be sized to hold exactly
            // nCnt structs.
            int nRes = SdkInterface.GetEnumItemsCount("Enm_FW_DeviceType", ref nCnt);

            EnumItem[] itemArr = new EnumItem[nCnt];
            // For example, three items allocate three times the marshalled EnumItem size; the
            // buffer is freed once its contents are copied into itemArr.
            IntPtr pArr = Marshal.AllocHGlobal(nCnt * Marshal.SizeOf(typeof(EnumItem)));
            nRes = SdkInterface.GetEnumItemList("Enm_FW_DeviceType", pArr, nCnt);
            SdkParamConvertor<EnumItem>.IntPtrToStructArray(pArr, ref itemArr);
            Marshal.FreeHGlobal(pArr);

            
            EnumDisplayItem disItem;
            foreach (EnumItem item in itemArr)
            {
                disItem = new EnumDisplayItem();
                disItem.Val = item.nVal;
                disItem.Label = item.strName;
                _comboDeviceType.Items.Add(disItem);
            }
            _comboDeviceType.SelectedIndex = 0;
            _bUpgraded = false;
        }

        public virtual Detector Instance
        {
            get { return _det; }
            set { _det = value; }
        }
        private void Button_Click_Browse(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
            dlg.Filter = "Firmware setup files(*.mcs)|*.mcs|Firmware setup files(*.ma)|*.ma|Firmware setup files(*.sa)|*.sa|Firmware setup files(*.img)|*.img";
            if (dlg.ShowDialog() == true)
            {
                _txtFilePath.Text = dlg.FileName;
            }
        }
        private void Button_Click_Upgrade(object sender, RoutedEventArgs e)
        {

            _progressBar.Value = 0;
            Enm_FW_DeviceType devType = (Enm_FW_DeviceType)(_comboDeviceType.SelectedItem as EnumDisplayItem).Val;
            
            string strFileName = _txtFilePath.Text;
            // Takes the text after the last dot, so "C:\fw\a.MA" gives "MA", which is then
            // compared in lower case.
            string strSfx = strFileName.Substring(strFileName.LastIndexOf(".") + 1, strFileName.Length - strFileName.LastIndexOf(".") - 1);
            // Only the ma and sa suffixes are tied to a device type; mcs and img files pass this
            // check for any type.
            if ((strSfx.ToLower().Equals("ma") && devType != Enm_FW_DeviceType.Device_Series_MA) || (strSfx.ToLower().Equals("sa") && devType != Enm_FW_DeviceType.Device_Series_SA))
            {
                MessageBox.Show("Upgrade file does not match with the Device type!");
                return;
            }

            int nRes = Instance.Invoke((int)Enm_Command.Cmd_PerformFirmwareUpgrade, (int)devType, _txtFilePath.Text);
            // Both OK and OPERATING count as accepted; the final outcome arrives later as a
            // complete or failed event.
            if(!(nRes== (int)Enm_Answer.AR_OK|| nRes == (int)Enm_Answer.AR_OPERATING))
            {
                MessageBox.Show("Upgrade firmware failed! Err = " + ErrorHelper.GetErrorDesp(nRes));
                return;
            }
            _btnStart.IsEnabled = false;
            _btnOK.IsEnabled = false;
            DiagResult = true;
            Close();
        }
        private void Button_Click_OK(object sender, RoutedEventArgs e)
        {
            if (_bUpgraded)
            {
                // Disconnects first, then asks the user whether to reconnect straight away.
                _det.Invoke((int)Enm_Command.Cmd_DisconnectFromDetector, (TelmeNiaCmdParam[])null, 0);
                MessageBoxResult res = MessageBox.Show("Detector will be disconnected after the Firmware upgrading, \r\nDo you want to  re-connect it at once?", "iDetector", 
                    MessageBoxButton.YesNo, MessageBoxImage.Question);
                if (res == MessageBoxResult.Yes)
                    _det.Invoke((int)Enm_Command.Cmd_ConnectToDetector, (TelmeNiaCmdParam[])null, 0);
            }
            Close();
        }
        /// <summary>
        /// completed handle
        /// </summary>
        private void OnSdkCallback(Detector sender, Int32 nEventID, Int32 nEventLevel, string strMsg, Int32 nParam1, Int32 nParam2, Int32 nPtrParamLen, IntPtr pParam)
        {
            // Ignores events whose first parameter is not the upgrade command.
            if (nParam1 != (int)Enm_Command.Cmd_PerformFirmwareUpgrade)
                return;
            if (nEventID ==(int) Enm_EventID.EventID_FirmwareUpgradeComplete)
            {
                _bUpgraded = true;
                MessageBox.Show("Succeed!");
            }
            else if (nEventID == (int)Enm_EventID.EventID_FirmwareUpgradeFailed)
            {
                // On failure, nParam2 holds the error code shown to the user.
                MessageBox.Show("Download failed! Err = " + ErrorHelper.GetErrorDesp(nParam2));
            }

            // Re-enables the buttons on the UI thread, for any event about the upgrade command.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                _btnStart.IsEnabled = true;
                _btnOK.IsEnabled = true;
            }));
        }

    }
}
