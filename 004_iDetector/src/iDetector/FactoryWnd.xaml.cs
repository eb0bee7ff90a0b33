using System;
using System.Windows;
using iDetector.Core;

namespace iDetector
{
    /// <summary>
    /// Hosts the factory page for the work dir it is given: makes its own detector instance
    /// there (the detector is offline in the main window), connects it, and destroys it on close.
    /// </summary>
    public partial class FactoryWnd : Window
    {
        private FpdMgr _detMgr;
        private Detector _det;

        public FactoryWnd(string workDir)
        {
            InitializeComponent();
            _detMgr = ((MainWindow)Application.Current.MainWindow)._detMgr;
            Closing += new System.ComponentModel.CancelEventHandler(OnClosing);
            Closed += new EventHandler(OnClosed);

            int nDetectorID = 0;
            int nResult = _detMgr.Create(workDir, ref nDetectorID);
            if (nResult != (int)ErrorCode.NO_ERROR)
            {
                MessageBox.Show("Create detector instance failed! Err = " + ErrorHelper.GetErrorDesp(nResult));
                return;
            }
            _det = _detMgr.FindDetector(nDetectorID);
            _factoryPage.HideAcquireMACButton = () => _factoryPage.btnAcqiueMAC.Visibility = Visibility.Collapsed;
            _factoryPage.Instance = _det;
            _factoryPage.MessageNotifyProxy += new SubPageMessageHandler(OnPageMessage);

            nResult = _det.Invoke((int)Enm_Command.Cmd_ConnectToDetector);
            if (nResult != (int)ErrorCode.NO_ERROR && nResult != (int)ErrorCode.ERROR_TASK_PENDING)
            {
                MessageBox.Show("Connect to device failed! Err = " + ErrorHelper.GetErrorDesp(nResult));
            }
        }

        void OnPageMessage(string info)
        {
            Title = "Factory - " + info;
        }

        // The page refuses to be left while a ROM read or write is pending.
        void OnClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (_det != null && !_factoryPage.Exit())
                e.Cancel = true;
        }

        void OnClosed(object sender, EventArgs e)
        {
            if (_det == null)
                return;
            _factoryPage.OnClose();
            _detMgr.Destroy(_det.ID);
        }
    }
}
