/*
 * Manages a sync box connection from a window that can be hidden and shown again. Connecting
 * starts a DispatcherTimer that calls SetSyncboxInfo(1) every timeStateDelay milliseconds (1000).
 * That call queries the box state, enables the matching controls, shows the tube ready time and
 * refreshes the bind selection. Disconnecting stops the timer, and SetSyncboxInfo(0) resets the
 * controls; the timer reference doubles as the connected flag. The caller supplies the bindable
 * detectors through SetBindInfo, the bind button binds the box to the detector named in the combo
 * box, and the write button sends a validated ready time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;


namespace iDetector
{
    /// <summary>
    /// SyncboxWnd.xaml ½»»¥Âß¼­
    /// </summary>
    public partial class SyncboxWnd : Window
    {
        /// <summary>
        /// Created in Initialize after SetSyncboxInfo(0), the only mode that does not touch it.
        /// </summary>
        private Syncbox _sync;
        /// <summary>
        /// Non-null only while connected: it is created on a successful connect and cleared on a
        /// successful disconnect, so SyncboxDisconnect uses it to decide whether there is anything
        /// to close.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer timerState = null;
        /// <summary>
        /// Private copy of the bindable detectors; it stays null until SetBindInfo runs, and
        /// CreateBindItem needs it to be non-null.
        /// </summary>
        private List<iDetector.DeteBindInfo> deteBindList = null;
        private int nBindId = 0;
        /// <summary>
        /// Combo index remembered from SelectionChanged and reapplied on every poll, so the
        /// periodic refresh keeps the user's pick.
        /// </summary>
        private int nBindSelectItem = 0;
        /// <summary>
        /// Name of the last detector bound from this window; it is shown as the current binding
        /// only while the box reports a positive bind ID.
        /// </summary>
        private String strBindName;
        /// <summary>
        /// Holds -1 until the first poll; 0, 1 and 2 are shown as unknown, ready and busy, and any
        /// other value leaves the controls as they were.
        /// </summary>
        int nSyncboxState = -1;
        int timeStateDelay = 1000;
        public SyncboxWnd()
        {
            InitializeComponent();

            Initialize();
        }

        private void Initialize()
        {
            labState.FontWeight = FontWeights.Bold;
            labState.FontSize = 16;
            txtTubeReadyTimeCur.VerticalContentAlignment = VerticalAlignment.Center;
            txtTubeReadyTime.VerticalContentAlignment = VerticalAlignment.Center;
            txtBindDetectorCur.VerticalContentAlignment = VerticalAlignment.Center;
            comBindDetector.VerticalContentAlignment = VerticalAlignment.Center;
            labState.VerticalContentAlignment = VerticalAlignment.Center;

            SetSyncboxInfo(0);
            _sync = new Syncbox();
        }
        public int SetBindInfo(List<DeteBindInfo> deteBindInfo)
        {
            if (null == deteBindList)
            {
                deteBindList = new List<DeteBindInfo>();
            }

            deteBindList.Clear();
            comBindDetector.Items.Clear();

            // Count() throws ArgumentNullException for a null list. Each entry is copied field by
            // field, and its name is added to the combo box in the same order, so combo indexes
            // match list indexes.
            int nCount = deteBindInfo.Count();
            for (int i = 0; i < nCount; i++)
            {
                DeteBindInfo deteBind = new DeteBindInfo();
                deteBind.strBindName = deteBindInfo[i].strBindName;
                deteBind.nDetectorID = deteBindInfo[i].nDetectorID;

                deteBindList.Add(deteBind);
                comBindDetector.Items.Add(deteBind.strBindName);
            }
            // Always returns 0.
            return 0;
        }

        private void CreateBindItem()
        {
            int nCount = deteBindList.Count();

            if (nCount > 0)
            {
                // Reapplies the remembered index on each poll; -1 leaves nothing selected.
                comBindDetector.SelectedIndex = nBindSelectItem;

                btnSyncBind.IsEnabled = true;
                comBindDetector.IsEnabled = true;

                // The box's current bind ID decides whether the remembered name is shown: zero or
                // negative clears it.
                _sync.SyncBoxBindId(ref nBindId);
                if (nBindId <= 0)
                {
                    txtBindDetectorCur.Text = "";
                }
                else
                {
                    txtBindDetectorCur.Text = strBindName;
                }

            }
            else
            {
                // An empty list disables binding even when the state branch has just enabled it.
                btnSyncBind.IsEnabled = false;
                comBindDetector.IsEnabled = false;
                txtBindDetectorCur.Text = "";
                comBindDetector.Text = "";
            }
        }
        private void SetSyncboxInfo(int nMode)
        {
            // Mode 0 resets the UI to the disconnected look without calling the box; any other
            // mode polls it.
            if (nMode == 0)
            {
                txtTubeReadyTime.IsEnabled = false;
                comBindDetector.IsEnabled = false;
                btnSyncWrite.IsEnabled = false;
                btnSyncBind.IsEnabled = false;
                btnSyncConncet.IsEnabled = true;
                btnSyncDisconnect.IsEnabled = false;

                labState.Content = "";
                txtTubeReadyTimeCur.Text = "";
                txtTubeReadyTime.Text = "";
                txtBindDetectorCur.Text = "";
                comBindDetector.Text = "";
                strBindName = "";
            }
            else
            {
                _sync.SyncBoxState(ref nSyncboxState);
                // In the unknown state binding is allowed but writing is not.
                if (0 == nSyncboxState)
                {
                    labState.Content = "unknown";
                    labState.Foreground = System.Windows.Media.Brushes.Red;

                    comBindDetector.IsEnabled = true;
                    btnSyncBind.IsEnabled = true;

                    txtTubeReadyTime.IsEnabled = false;
                    btnSyncWrite.IsEnabled = false;

                    btnSyncConncet.IsEnabled = false;
                    btnSyncDisconnect.IsEnabled = true;

                    CreateBindItem();
                }
                else if (2 == nSyncboxState)
                {
                    // Busy disables binding and writing; only disconnect stays available.
                    labState.Content = "busy";
                    labState.Foreground = System.Windows.Media.Brushes.DarkOrange;

                    comBindDetector.IsEnabled = false;
                    btnSyncBind.IsEnabled = false;

                    txtTubeReadyTime.IsEnabled = false;
                    btnSyncWrite.IsEnabled = false;

                    btnSyncConncet.IsEnabled = false;
                    btnSyncDisconnect.IsEnabled = true;
                }
                else if (1 == nSyncboxState)
                {
                    // Ready enables writing and reads the box's stored ready time into the
                    // current-value box; whether binding is enabled is left to CreateBindItem.
                    labState.Content = "ready";
                    labState.Foreground = System.Windows.Media.Brushes.Green;

                    txtTubeReadyTime.IsEnabled = true;
                    btnSyncWrite.IsEnabled = true;

                    btnSyncConncet.IsEnabled = false;
                    btnSyncDisconnect.IsEnabled = true;

                    int nReadyTime = 0;
                    _sync.SyncBoxRead(ref nReadyTime);
                    txtTubeReadyTimeCur.Text = nReadyTime.ToString();

                    CreateBindItem();
                }
            }
        }
        /// <summary>
        /// DispatcherTimer ticks run on the UI thread, so the handler may update controls directly.
        /// </summary>
        private void TimerState_Tick(Object sender, EventArgs e)
        {
            SetSyncboxInfo(1);
        }
        private void SyncboxDisconnect()
        {
            if (null != timerState)
            {
                // The timer is stopped and cleared only when the box reports 0; on any other
                // result polling continues and the window stays in the connected state.
                int nRtn = _sync.SyncboxDisconncet();
                if (0 == nRtn)
                {
                    timerState.Stop();
                    timerState = null;
                    SetSyncboxInfo(0);
                    Log.Instance().Write("Syncbox disconnect successfully!");
                }
                else
                {
                    Log.Instance().Write("Syncbox disconnect failed!");
                }

            }
        }
        private void btnSyncConncet_Click(object sender, RoutedEventArgs e)
        {
            int nRtn = _sync.SyncboxConncet();
            if (0 == nRtn)
            {
                // A repeated successful connect reuses the running timer instead of adding a
                // second Tick handler.
                if (null == timerState)
                {
                    timerState = new System.Windows.Threading.DispatcherTimer();
                    timerState.Interval = TimeSpan.FromMilliseconds(timeStateDelay);
                    timerState.Tick += new EventHandler(TimerState_Tick);
                    timerState.Start();
                }
                Log.Instance().Write("Syncbox connect successfully!");
            }
            else
            {
                Log.Instance().Write("Syncbox connect failed!");
            }
        }

        private void btnSyncDisconnect_Click(object sender, RoutedEventArgs e)
        {
            SyncboxDisconnect();
        }

        private void btnSyncWrite_Click(object sender, RoutedEventArgs e)
        {
            if ("" == txtTubeReadyTime.Text.Trim())
            {
                MessageBox.Show("The tube ready time value can not be empty!");
                return;
            }
            // Text that cannot be parsed is rejected; parsing uses the current culture.
            // Fractions are truncated, so 250.9 becomes 250.
            float fReadyTime;
            if (!float.TryParse(txtTubeReadyTime.Text, out fReadyTime))
            {
                MessageBox.Show("The tube ready time is error, the value is 0 ~ 10000ms!");
                return;
            }
            int nReadyTime = (int)fReadyTime;
            // The range is checked after truncation toward zero, so 10000.9 becomes 10000 and -0.5
            // becomes 0, and both pass.
            if (nReadyTime < 0 || nReadyTime > 10000)
            {
                MessageBox.Show("The tube ready time is error, the value is 0 ~ 10000ms!");
                return;
            }
            int nRtn = _sync.SyncBoxWrite(nReadyTime);
            if (0 != nRtn)
            {
                // The failure code goes to the log; the user sees only a generic message.
                Log.Instance().Write("Syncbox write failed:{0}!", nRtn);
                MessageBox.Show("Syncbox write failed!");
            }
        }

        private void btnSyncBind_Click(object sender, RoutedEventArgs e)
        {
            int nCount = deteBindList.Count();
            for (int i = 0; i < nCount; i++)
            {
                // Matches the trimmed combo text against the stored names; the first match is
                // bound and the loop ends, and text matching no name does nothing.
                if (deteBindList[i].strBindName == comBindDetector.Text.Trim())
                {
                    int nRtn = _sync.SyncBoxBind(deteBindList[i].nDetectorID);
                    if (0 == nRtn)
                    {
                        // strBindName changes only after a successful bind, so a failed attempt
                        // keeps the previous name on display.
                        strBindName = comBindDetector.Text.Trim();
                        txtBindDetectorCur.Text = strBindName;
                        MessageBox.Show("Detector bind successfully!");
                    }
                    else
                    {
                        ErrorInfo stErrInfo = new ErrorInfo();
                        // Looks up a description for the error code so the log line holds both the
                        // code and its text.
                        SdkInterface.GetErrInfo(nRtn, ref stErrInfo);
                        String strErrMsg = "Detector bind failed!" + nRtn;
                        Log.Instance().Write(strErrMsg + stErrInfo.strDescription);
                        MessageBox.Show("Detector bind failed!");
                    }
                    break;
                }
            }
        }

        private void btnSyncClose_Click(object sender, RoutedEventArgs e)
        {
            // Hiding keeps the connection and the polling timer running.
            this.Visibility = Visibility.Hidden;
        }

        private void SyncboxWnd1_Loaded(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Closing disconnects the sync box and only hides the window, so the main window can show
        /// it again (the Close button hides it with the connection kept).
        /// </summary>
        private void SyncboxWnd1_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            SyncboxDisconnect();
            // Cancelling stops WPF from destroying the window, so its controls and the Syncbox
            // object survive for the next show.
            e.Cancel = true;
            this.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Runs when the owner closes this window at shutdown.
        /// </summary>
        private void SyncboxWnd1_Closed(object sender, EventArgs e)
        {
            // SyncboxDisconnect does nothing once the timer is null, so calling it after Closing
            // has already disconnected has no further effect.
            SyncboxDisconnect();
        }

        private void txtTubeReadyTime_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox textBox = sender as TextBox;

            // Get added text
            var changes = new TextChange[e.Changes.Count];
            // Only the first change in the batch is inspected.
            e.Changes.CopyTo(changes, 0);
            int offset = changes[0].Offset;

            // Deletions are not checked, so removing characters can leave text that does not
            // parse, such as an empty box.
            if (changes[0].AddedLength > 0)
            {
                double resultNumber = 0;
                // Any insertion that makes the whole text unparseable is removed again, e.g.
                // typing 'a' after '12' restores '12' with the caret at the insert point.
                if (!double.TryParse(textBox.Text, out resultNumber))
                {
                    // Wrong format last input
                    textBox.Text = textBox.Text.Remove(offset, changes[0].AddedLength);

                    // Cancel selection
                    textBox.Select(offset, 0);
                }
            }
        }

        private void comBindDetector_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectedIndex is -1 when the combo is cleared or nothing is selected, and that value
            // is stored too.
            nBindSelectItem = comBindDetector.SelectedIndex;
        }
    }
}
