/*
 * Runs the main window of a detector tool: a home list of bound detectors built from saved bind
 * records, plus one DetPage per connected detector held in a grid container. A connect click hands
 * off to ConnectThread, which creates an SDK instance through FpdMgr, starts the connect and arms
 * a timeout watch. The SDK answers through OnSdkCallback, which posts to ProcessEvent on the
 * dispatcher to mark the row Ready or record why it failed. After that, a 500 ms timer polls each
 * occupied row to mark breaks and restores. Close, delete and shutdown unsubscribe and close a
 * page before destroying its instance.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Data;
using System.Windows.Threading;
using iDetector.Core;
using System.Windows.Media.Imaging;
using System.Diagnostics;

namespace iDetector
{
    public partial class MainWindow : Window
    {
        //Sdk callback handler.
        public delegate void SdkInitHandler(Detector sender, int nEventID, int nParam1, int nParam2, string message);

        // Connect to detector thread fuction.
		public delegate void ConnectDelegate(int index, string path);

        // Disconnect from detector thread fuction.
		public delegate void DisconnectDelegate(DetectorListItem item, string path);

		/// <summary>
		/// Timeouts in milliseconds for the MonitorTask watches: 300 000 ms (5 minutes) for a
		/// started connect to report an outcome before ConnectFailed runs, and 40 000 ms for the
		/// close path before DisconnectFailed reports a timeout.
		/// </summary>
		private const int ConnectTimeout    = 300 * 1000;
		private const int DisconnectTimeout = 40  * 1000;

        //Sdk callback delegate.
        private SdkInitHandler sdkCBHandler;

        //页面控制器.
        private PageButtonControl PageBtnCtrl;

        // The used to monitor connection timeout.
        private IProgress taskTerminate;
        private string curWorkDir;
        /// <summary>
        /// True from a scan click until OnScanResult, so repeated clicks neither start a second
        /// scan nor subscribe OnScanResult twice.
        /// </summary>
        private bool bScanning = false;
        /// <summary>
        /// Flipped by F2; true lists rows in the bind records' sorted order, false in their stored
        /// order.
        /// </summary>
        private bool enableSortDisplayList = false;

        /// <summary>
        /// Created on first use and kept, so the same sync box window object is used on each click.
        /// </summary>
        private SyncboxWnd _syncboxWnd;
        /// <summary>
        /// Rebuilt on each sync box click with the bind name and SDK ID of every Ready detector.
        /// </summary>
        private List<DeteBindInfo> _deteInfoList;

        #region new define

        //DetectorBind.xml manage the bind records of detectors.
        public FpdMgr _detMgr;
        /// <summary>
        /// Saved bind records. Every row is built from them, and the add, scan and delete paths
        /// keep them in step with DisplayList, saving after each change.
        /// </summary>
        BindRecords _bindRecords;


        //当前Detector的页面.
        DetPage _currDetPage;

        //显示时间的定时器.
        DispatcherTimer _timer;

        // The timer for monitor the state of network
        private UITimer ConnectStateTimer;

        /// <summary>
        /// display list
        /// </summary>
        public ObservableCollection<DetectorListItem> DisplayList { get; set; }

        #endregion

        private bool ExistInstance()
        {
            bool tt = false;
            Mutex mutex = new Mutex(true, "iDetector", out tt);
            return !tt;
        }

        /// <summary>
        /// Cleared by DisableDetListView while a connect runs, so OnClosing cancels any close until
        /// EnableDetListView sets it again.
        /// </summary>
        private Boolean mbCanClosed = true;
        public MainWindow()
        {
            // Builds the manager, loads the bind records and the display list, wires the home page
            // buttons and sets up both timers. Detector pages are created later, one per connect.
            StringResource.LoadLanguage("en-US");
            InitializeComponent();

            // The icon is set only when res\logo.ico exists relative to the current directory.
            // GetFullPath turns that relative path into the absolute form that the Uri constructor
            // requires.
            if (Utility.IsFileExisted(@"res\logo.ico"))
            {
                this.Icon = new BitmapImage(new Uri(System.IO.Path.GetFullPath(@"res\logo.ico")));
            }
            this.Title = ParseAssemblyInfo.AssemblyTitle;

            _detMgr = new FpdMgr();

            _bindRecords = new BindRecords();
            // Records must be loaded before RefreshDisplayList, which builds every row from them.
            _bindRecords.Load();

            DisplayList = new ObservableCollection<DetectorListItem>();
            RefreshDisplayList();

            //Binding.
            _homePage.DataContext = this;
#region EventHandler

            //event binding
            _homePage._btnScan.Click          += _btnScan_Click;
            _homePage._btnBind.Click          += _btnBind_Click;
            _homePage._btnRemove.Click        += _btnRemove_Click;
            _homePage._btnConnect.Click       += _btnConnect_Click;
            _homePage._btnClose.Click         += _btnClose_Click;
            _homePage._btnDisplay.Click       += _btnDisplay_Click;

            _homePage._btnAddWorkDir.Click    += _btnAddWorkDir_Click;
            _homePage._btnDelWorkDir.Click    += _btnDelWorkDir_Click;
            _homePage._btnSyncbox.Click       += _btnSyncbox_Click;
            _homePage._btnCtrlbox.Click       += _btnCtrlbox_Click;

            _homePage._listView.SelectionChanged    += _homePage_SelectDetectorItem;
            _homePage._listView.MouseDoubleClick    += _homePage_MouseDoubleClick;

#endregion

            _homePage.Visibility = Visibility.Visible;
            _homePage.SWVersion.Content = _detMgr.GetVersion();
            int nRet = 0;
            // The factory button is shown only when bit 0x4000 of the authority value from the SDK
            // is set. nRet starts at 0, so if the call leaves it unchanged, the button is hidden.
            SdkInterface.GetAuthority(ref nRet);
            if ((nRet & 0x4000) != 0)
            {
                _btnFactory.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                _btnFactory.Visibility = System.Windows.Visibility.Hidden;
            }

            _fileOperPage.Visibility = Visibility.Hidden;
			// When no row is selected, UpdateButtonState returns at once and changes no button.
			UpdateButtonState();

            _tLastAttrValCheck = DateTime.Now;

            //定时执行计时器.
            _timer = new DispatcherTimer();
            // The 200 ms tick drives both the clock text and the throttled attribute check in
            // OnTimer.
            _timer.Interval = TimeSpan.FromMilliseconds(200);
            _timer.Tick += new EventHandler(OnTimer);
            _timer.Start();

			// Create the timer and bind the action
            ConnectStateTimer = new UITimer(500, MonitorChannelStateChange);
            // OnSdkCallback posts this delegate to the dispatcher, so ProcessEvent always runs on
            // the UI thread.
            sdkCBHandler = ProcessEvent;

            _fileOperPage.UpdateTitleHandle += UpdateTitle;
            this.LocationChanged += OnLocationChanged;
            PageBtnCtrl = new PageButtonControl(_btnHome);
           
        }

        // Last time of checking attribute changes.
        private DateTime _tLastAttrValCheck;
        /// <summary>
        /// Updates the clock on every tick, but asks FpdMgr to check attribute changes only when
        /// more than 1000 ms have passed since the last check. With ticks at 200, 400, 600 ms and
        /// so on, the check falls on about the fifth or sixth tick, because exactly 1000 ms fails
        /// the strict comparison.
        /// </summary>
        private void OnTimer(object sender, EventArgs e)
        {
            _CurrDateTime.Text = DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss");

            DateTime curTime = DateTime.Now;
            if (curTime.Subtract(_tLastAttrValCheck) > TimeSpan.FromMilliseconds(1000))
            {
                _tLastAttrValCheck = curTime;
                _detMgr.DoCheckAttrValChanging();
            }
        }

        //查看连接状态是否改变，从而更新UI.
		private void MonitorChannelStateChange()
		{
			// For each occupied row with an instance, compares the cached ConnectState with the
			// live Prop_Attr_ConnState and acts only when they differ. The cache is updated only
			// after acting, so a change that is skipped is seen again on the next tick.
			DetectorListItem curProListItem = null;
			Enm_ConnectionState newConnState;
			foreach (DetectorListItem item in DisplayList)
			{
				if (item.Instance != null && item.IsOccupied)
				{
					newConnState = (Enm_ConnectionState)item.Instance.Prop_Attr_ConnState;
					if (item.Instance.ConnectState != newConnState)
					{
						curProListItem = item;
						switch (newConnState)
						{
							case Enm_ConnectionState.Conn_NORMAL:
							case Enm_ConnectionState.Conn_SWITCHED:
							{
								// A return to normal or switched counts as restored only once
								// Prop_Attr_State is non-zero. Until then the cached state stays
								// old and each tick tests again.
								if (item.Instance.Prop_Attr_State != 0)
								{
									Log.Instance().Write("channel state changed from {0} to {1}", item.Instance.ConnectState.ToString(), newConnState.ToString());
                                    item.Page.AddSdkInfo("Connection is ok");
									DetectorRestoreConnection(ref curProListItem);
									item.Instance.ConnectState = newConnState;
								}
								break;
							}
	
							// Broken, failed and opened all take the row offline through
							// DetectorBreak. Any other live value leaves the cache unchanged.
							case Enm_ConnectionState.Conn_BROKEN:
							case Enm_ConnectionState.Conn_FAILED:
							case Enm_ConnectionState.Conn_OPENED:
							{
								Log.Instance().Write("channel state changed from {0} to {1}", item.Instance.ConnectState.ToString(), newConnState.ToString());
								item.Page.AddSdkInfo("Connection is broken");
								DetectorBreak(ref curProListItem);
								item.Instance.ConnectState = newConnState;
								break;
							}
						}
					}
				}
			}
        }

        //返回false表示调用没有成功.
		private bool ShowPage(UIElement page)
		{
            // Returns false, without switching, when asked for any page other than home or file
            // operations while the current detector page's instance reports connection state 1.
            // Each part of the test runs only if the earlier ones pass, so a missing page or
            // instance never blocks the switch.
            if (_currDetPage != null
                && _currDetPage.Instance != null
                && _currDetPage.Instance.Prop_Attr_ConnState == 1
                && !page.Equals(_homePage)
                && !page.Equals(_fileOperPage))
            {
                return false;
            }

            // Home and file pages are collapsed unless chosen, and the current detector page is
            // visible only when it is the page asked for. Other DetPages in the container are not
            // touched here.
            _homePage.Visibility     = page.Equals(_homePage) ? Visibility.Visible : Visibility.Collapsed;
            _fileOperPage.Visibility = page.Equals(_fileOperPage) ? Visibility.Visible : Visibility.Collapsed;

            if (_currDetPage != null)
            {
                _currDetPage.Visibility = page.Equals(_currDetPage) ? Visibility.Visible : Visibility.Collapsed;
            }

            this.Title = ParseAssemblyInfo.AssemblyTitle;
            if (_currDetPage != null && _currDetPage.Visibility == Visibility.Visible)
            {
                foreach (DetectorListItem item in DisplayList)
                {
                    if (page.Equals(item.Page))
                    {
                        // A WPF label treats a single underscore as an access-key marker, so each
                        // underscore is doubled to show the bind name as written; for example,
                        // ProdA__123 displays as ProdA_123.
                        xDetName.Content = item.BindName.Replace("_", "__");
                        curWorkDir = item.WorkDir;
                        break;
                    }
                }
            }
            else
            {
                xDetName.Content = "";
            }
            return true;
		}
		private bool ShowSDKPage(UIElement page)
		{
            // Unlike ShowPage, makes no connection-state check, and its callers need no Ready row,
            // so the SDK config page can be reached for a row whose connect failed. It always
            // shows _currDetPage and uses page only to find the row whose name and work directory
            // to take.
            if (_currDetPage == null)
            {
                return false;
            }
			_homePage.Visibility     = Visibility.Hidden;
			_fileOperPage.Visibility = Visibility.Hidden;
			_currDetPage.Visibility  = Visibility.Visible;
			_fileOperPage.HidePage();

			this.Title = ParseAssemblyInfo.AssemblyTitle;
			foreach (DetectorListItem item in DisplayList)
			{
				if (page.Equals(item.Page))
				{
					xDetName.Content = item.BindName.Replace("_", "__");
					curWorkDir = item.WorkDir;
					break;
				}
			}
            return true;
		}

        //根据子页面找到对应的菜单按钮.
        Button FindButtonByCurPage(UIElement page)
        {
            // Maps the visible sub-page of the current detector page to its menu button, so the
            // highlight follows what is actually shown. A sub-page matching none of the four gives
            // null. Callers set _currDetPage first, since its sub-pages are read here.
            if (page == _currDetPage._acqPage)
            {
                return _btnAcq;
            }
            else if(page == _currDetPage._sdkCfgPage)
            {
                return _btnSdkCfg;
            }
            else if (page == _currDetPage._caliEx2Page)
            {
                return _btnDetCali;
            }
            else if (page == _currDetPage._detCfgPage)
            {
                return _btnDetCfg;
            }
            return null;
        }
        private void _btnHome_Click(object sender, RoutedEventArgs e)
        {
            // The home button is lit only when ShowPage agrees to switch.
            if (ShowPage(_homePage))
            {
                PageBtnCtrl.LightButton(_btnHome);
            }
        }

        private void _btnFileOper_Click(object sender, RoutedEventArgs e)
        {
            if (ShowPage(_fileOperPage))
            {
                PageBtnCtrl.LightButton(_btnFileOper);
            }
            // The title is refreshed even when ShowPage refused the switch.
            _fileOperPage.UpdateTitle();
        }

        private void _btnAcq_Click(object sender, RoutedEventArgs e)
        {
        	// Acts on the selected row, not on the sender, which is why ProcessEvent can call it
        	// with null arguments after a connect. The row's page becomes _currDetPage even when
        	// the row is not Ready, but pages switch only for a Ready row.
        	DetectorListItem detItem = _homePage._listView.SelectedItem as DetectorListItem;
        	if (detItem == null || detItem.Page == null)
        	{
        		return;
            }
            _currDetPage = detItem.Page;
            if (_currDetPage != null && DetectorState.Ready == detItem.State)
            {
                //启用SDK页上部分的按钮功能菜单

                ShowPage(_currDetPage);
                // DetPage.ShowPage may refuse the sub-page. In that case the button of the
                // sub-page still on screen is lit instead, so the highlight matches the screen.
                if (_currDetPage.ShowPage(_currDetPage._acqPage))
                {
                    PageBtnCtrl.LightButton(_btnAcq);
                }
                else
                {
                    PageBtnCtrl.LightButton(FindButtonByCurPage(_currDetPage.CurSubPage as UIElement));
                }
                 
            }
        }

        private void _btnFactory_Click(object sender, RoutedEventArgs e)
        {
            // DisplayList is indexed by the list view's selected index, which assumes the view
            // lists DisplayList in the same order.
            int index = _homePage._listView.SelectedIndex;
            if (-1 == index)
            {
                MessageBoxShow("Please select a detector!");
                return;
            }

            DetectorListItem item = DisplayList[index];
            if (item == null)
            {
                MessageBoxShow("Selected detector is empty!");
                return;
            }

            // The factory window needs the row's work directory and only runs while the row is
            // offline; each failed check shows a message and stops.
            if (item.WorkDir.Length == 0)
            {
                MessageBoxShow("Please set a work directory");
                return;
            }
            //只能在离线时设置.
            if (item.IsOccupied)
            {
                MessageBoxShow("Please disconnect the detector firstly!");
                return;
            }
            // A failed connect keeps its instance, which holds the work dir the factory window
            // makes its own instance on: it is released first, as Close releases it.
            _btnClose_Click(null, null);
            FactoryWnd flWnd = new FactoryWnd(item.WorkDir);
            flWnd.Owner = this;
            flWnd.ShowDialog();
           
          
        }
        private void _btnSdkCfg_Click(object sender, RoutedEventArgs e)
        {
            // Follows the acquisition button's flow but without the Ready check and through
            // ShowSDKPage. The SDK config page therefore opens for any row that has a page,
            // including one whose connect failed.
            DetectorListItem detItem = _homePage._listView.SelectedItem as DetectorListItem;
            if (detItem == null || detItem.Page == null)
            {
                return;
            }
            _currDetPage = detItem.Page;
            if (_currDetPage != null)
            {
                ShowSDKPage(_currDetPage);
                if (_currDetPage.ShowPage(_currDetPage._sdkCfgPage))
                {
                    PageBtnCtrl.LightButton(_btnSdkCfg);
                }
                else
                {
                    PageBtnCtrl.LightButton(FindButtonByCurPage(_currDetPage.CurSubPage as UIElement));
                }
               
            }
        }

        private void _btnDetCali_Click(object sender, RoutedEventArgs e)
        {
        	// Follows the acquisition button's flow for the calibration page: only a Ready row
        	// switches pages.
        	DetectorListItem detItem = _homePage._listView.SelectedItem as DetectorListItem;
        	if (detItem == null || detItem.Page == null)
        	{
        		return;
            }
            _currDetPage = detItem.Page;
            if (_currDetPage != null && DetectorState.Ready == detItem.State)
            {
                //启用SDK页上部分的按钮功能菜单

                ShowPage(_currDetPage);
                if (_currDetPage.ShowPage(_currDetPage._caliEx2Page))
                {
                    PageBtnCtrl.LightButton(_btnDetCali);
                }
                else
                {
                    PageBtnCtrl.LightButton(FindButtonByCurPage( _currDetPage.CurSubPage as UIElement));
                }
             
            }
        }

        private void _btnDetCfg_Click(object sender, RoutedEventArgs e)
        {
        	// Follows the acquisition button's flow for the detector config page: only a Ready row
        	// switches pages.
        	DetectorListItem detItem = _homePage._listView.SelectedItem as DetectorListItem;
        	if (detItem == null || detItem.Page == null)
        	{
        		return;
            }
            _currDetPage = detItem.Page;
            if (_currDetPage != null && DetectorState.Ready == detItem.State)
            {
                //启用SDK页上部分的按钮功能菜单

                ShowPage(_currDetPage);
                if (_currDetPage.ShowPage(_currDetPage._detCfgPage))
                {
                    PageBtnCtrl.LightButton(_btnDetCfg);
                }
                else
                {
                    PageBtnCtrl.LightButton(FindButtonByCurPage( _currDetPage.CurSubPage as UIElement));
                }
               
            }
        }

        private void _btnScan_Click(object sender, RoutedEventArgs e)
        {
			// Subscribing before StartScan ensures that a result raised during StartScan is still
			// caught. OnScanResult removes the subscription again.
			if (!bScanning)
			{
                bScanning = true;
                _detMgr.ScanResultNotify += OnScanResult;
                _detMgr.StartScan();
				_homePage._btnScan.IsEnabled = false;
			}
		}

        private void _btnBind_Click(object sender, RoutedEventArgs e)
        {
            DetectorListItem curProfile = _homePage._listView.SelectedItem as DetectorListItem;
            if (curProfile == null)
            {
                curProfile = new DetectorListItem();
            }
        }
        private void _btnRemove_Click(object sender, RoutedEventArgs e)
        {
            DetectorListItem curProfile = _homePage._listView.SelectedItem as DetectorListItem;
        }
        private void DisableDetListView()
        {
            // Locks the list, shows a wait cursor and blocks closing while a connect runs.
            // EnableDetListView undoes all three and is called on each connect outcome handled
            // here: success, failure, timeout and an SDK error report.
            _homePage._listView.IsEnabled = false;
            Cursor = Cursors.Wait;
            mbCanClosed = false;
        }
		private void EnableDetListView()
		{
            _homePage._listView.IsEnabled = true;
			Cursor = Cursors.Arrow;
            mbCanClosed = true;
		}

        private void _btnConnect_Click(object sender, RoutedEventArgs e)
        {
            // Indexes DisplayList like the factory button does. SelectedIndex is captured by the
            // thread lambda, so the connect works on the row that was selected at click time.
            int SelectedIndex = _homePage._listView.SelectedIndex;
            if (-1 == SelectedIndex)
            {
                MessageBoxShow("Please select a detector!");
                return;
            }

            DetectorListItem item = DisplayList[SelectedIndex];
            if (item == null)
            {
                MessageBoxShow("Selected detector is empty!");
                return;
            }

            if (item.WorkDir.Length == 0)
            {
                MessageBoxShow("Please set a work directory");
                return;
            }
            curWorkDir = item.WorkDir;

            //beginning
            //检查该设备是否已经初始化了.如果已经初始化，则跳过这些步骤.
            bool bIsInit = false;
            // An instance whose connection state is 4 or 3 and whose state is 1 is taken as
            // already connected and initialized, and the click stops with a message.
            if (item.Instance != null)
            {
                bIsInit = ((item.Instance.Prop_Attr_ConnState == 4 || item.Instance.Prop_Attr_ConnState == 3)
                    && item.Instance.Prop_Attr_State == 1);
            }

            if( item.Instance != null )
            {
                if (bIsInit)
                {
                   
                    MessageBoxShow("Device has been conneced and instance has been inilitized.");
                    Log.Instance().Write("Device has been conneced and instance has been inilitized.");
                    return;
                }
            }
            
            //end

			if (item.Instance == null || item.State == DetectorState.Unknown)
			{
                // A new connect starts only for a row with no instance or one in Unknown state;
                // for any other state the click only logs it.
                _homePage.UpdateConnectInfo("Connecting...");
				DisableDetListView();
				ThreadStart state = () => {
					ConnectThread(this, SelectedIndex, item.WorkDir);
				};
				// The work runs on a new thread, but ConnectThread sends its whole body back to
				// the dispatcher with Invoke.
				Thread thread = new Thread(state);
                Log.Instance().Write("--------------start---------------");
				thread.Start();
			}
			else
            {
				Log.Instance().Write("Instance had been created and state is {0}", item.State.ToString());
            }
        }

        private void ConnectThread(MainWindow obj, int itemIndex, string path)
        {
            // The body runs inside Dispatcher.Invoke, so it executes on the UI thread while the
            // started thread waits. The loop makes at most two passes: it creates an instance if
            // the row has none, then calls SdkInterface.Invoke with 2 on that instance to start
            // the connect.
            int nDetectorID = 0;
            int nResult   = 0;
            bool bInstanceCreated = false;

			this.Dispatcher.Invoke(new Action(() =>
			{
				while (true)
				{
                    DetectorListItem item = DisplayList[itemIndex];
                    if (item.Instance == null)
                    {
                        //create detector instance
                        try
                        {
                            // The flag is set before Create, so after a freshly created instance a
                            // socket timeout counts as a plain failure rather than another retry.
                            bInstanceCreated = true;
                            nResult = obj._detMgr.Create(path, ref nDetectorID);
                        }
                        catch (Exception ex)
                        {
                            //show error.....
                            MessageBoxShow("Create failed!" + path + ":" + ex.ToString());
                            Log.Instance().Write("Create failed!" + path + ":" + ex.ToString());
                            break;
                        }

                        if (nResult != (int)ErrorCode.NO_ERROR)
                        {
                            //show error.....
                            MessageBox.Show(this, "Create detector instance failed!", "iDetector", MessageBoxButton.OK, MessageBoxImage.Warning);
                            Log.Instance().Write("Create detector instance failed!");
                            break;
                        }
                        // A new instance starts in Unknown state, which is also what lets a later
                        // connect click retry it. Its SDK events go to OnSdkCallback, and it
                        // becomes the active detector.
                        item.Instance = obj._detMgr.FindDetector(nDetectorID);
                        item.State     = DetectorState.Unknown;
                        item.Instance.SubscribeCBEvent(obj.OnSdkCallback);
                        CurrentDetectorSingleton.Instance().ActiveDetector = item.Instance;
                        Log.Instance().Write("Main window add sdkcallback.");
                    }

                    nResult = SdkInterface.Invoke(item.Instance.ID, 2, null, 0);
                    // Pending and no-error both count as started. The connect watch is re-armed, a
                    // hidden DetPage is built for the instance and added to the container, and the
                    // outcome arrives later as SDK events.
                    if (nResult == (int)ErrorCode.ERROR_TASK_PENDING || nResult == (int)ErrorCode.NO_ERROR)
                    {
						// Start the connection monitor timer
						TerminateConnectTimer();
						// TerminateConnectTimer stops any earlier watch first, so only one
						// ConnectFailed timeout is armed at a time.
						taskTerminate = new MonitorTask(ConnectTimeout, ConnectFailed);
						taskTerminate.RunTask();
                        Log.Instance().Write("Start connection-monitor-timer. HasCode:{0}", taskTerminate.GetHashCode());

                        //connect to detector succefully.
                        DetPage detPage = new DetPage();
                        detPage.Instance = item.Instance;
                        detPage.Visibility = Visibility.Hidden;
                        item.Page = detPage;
                        AddPage(ref detPage);
                        // A connect that is done at once is handled as its connection event.
                        if (nResult == (int)ErrorCode.NO_ERROR)
                        {
                            ProcessEvent(item.Instance, (int)IMGSDK.EventEnum.EN_DETECTOR_CONNECTION_EVENT, (int)Enm_Connect_State.Conn_Normal, 0, "");
                        }
                        return;
                    }
                    else 
                    {
						//if create failed, need to destroy first.
						if (nResult == (int)ErrorCode.ERROR_IP_SOCKET_TIMEOUT && !bInstanceCreated)
						{
							// Only an instance that existed before this call is destroyed and
							// recreated, and only after a socket timeout. For example, a row left
							// holding an instance by an earlier failed attempt gets a second pass
							// with a fresh Create; every other error ends the loop.
							obj._detMgr.Destroy(item.Instance.ID);
							item.Instance = null;
						}
						else
						{
							Log.Instance().Write("Connect to device failed!Err={0}", ErrorHelper.GetErrorDesp(nResult));
							break;
						}
                    }
				}

                // Connection failed
                EnableDetListView();
				// Reached after any break: the list is unlocked and the home page shows the
				// failure. An instance created before the failure stays on the row.
				obj._homePage.UpdateConnectInfo("Connect failed!");
			}));
        }

        private void ConnectFailed()
        {
            // Runs when the connect watch expires. It stops the watch, then on the UI thread
            // unlocks the list and shows the timeout.
            TerminateConnectTimer();
            this.Dispatcher.Invoke(new Action(() =>
            {
				EnableDetListView();
				_homePage.UpdateConnectInfo("Connect failed! Timeout");
				if (taskTerminate != null)
				{
					Log.Instance().Write("Connect failed! Timeout! Hascode:{0}", taskTerminate.GetHashCode());
				}
            }));
        }

        private void DisconnectFailed()
        {
			// Only reports the timeout; it neither stops Destroy nor changes the row.
			this.Dispatcher.Invoke(new Action(() =>
			{
				_homePage.UpdateConnectInfo("Disconnect failed! Timeout");
				Log.Instance().Write("Disconnect failed! Timeout");
			}));
        }

        private void TerminateConnectTimer()
        {
			// Does nothing when no watch is armed. Otherwise it stops the watch and clears the
			// field, so the next connect arms a new one.
			if (taskTerminate != null)
			{
				taskTerminate.StopTask();
                Log.Instance().Write("Stop connection-monitor-timer. HasCode:{0}", taskTerminate.GetHashCode());
				taskTerminate      = null;
			}
        }

        private void _btnClose_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // A null sender marks an internal call, as from the factory button, and skips the
                // message when no row is selected. AddNewWorkDir passes the button itself, so that
                // path does show the message.
                DetectorListItem item = _homePage._listView.SelectedItem as DetectorListItem;
                if (item == null)
                {
                    if (sender != null)
                    {
                        MessageBoxShow("Please select a detector!");
                    }
                    return;
                }
                if (item.Instance == null)
                {
                    return;
                }

                // Start monitor close timeout
                MonitorTask taskDisconn = new MonitorTask(DisconnectTimeout, DisconnectFailed);
                // The watch covers page closing and Destroy; if they run past DisconnectTimeout,
                // DisconnectFailed reports it. The watch is stopped as soon as Destroy returns.
                taskDisconn.RunTask();

                //先取消事件订阅.否则关闭的时候,页面可能还在接受UDP事件.
                CloseUserControlPage(item.Page);

                //Close
                int nResult = _detMgr.Destroy(item.Instance.ID);

                taskDisconn.StopTask();
                EnableDetListView();
                // After a failed Destroy the row keeps its instance and page, so Close can be
                // tried again.
                if (nResult != (int)ErrorCode.NO_ERROR)
                {
                    Log.Instance().Write("Close failed! Err:" + ErrorHelper.GetErrorDesp(nResult));
                    MessageBoxShow("Close failed! Err:" + ErrorHelper.GetErrorDesp(nResult));
                    return;
                }
                this.Cursor = Cursors.Wait;

                CurrentDetectorSingleton.Instance().ActiveDetector = null;

                //关闭完后删除page
                item.curConnInfo = "Disconnect Succeed";
                _homePage.UpdateConnectInfo(item.curConnInfo);
                // The ID is logged here, before Instance is cleared below.
                Log.Instance().Write(string.Format("Detector[{0}] Disconnect Succeed!", item.Instance.ID));
                Log.Instance().Write("--------------end---------------");

                // The row goes back to the plain Bind state and can be connected again.
                item.Instance = null;
                item.State = DetectorState.Bind;
                item.IsOccupied = false;



                // The page leaves the container only after Destroy succeeded; CloseUserControlPage
                // above has already unsubscribed and closed it.
                RemovePage(item.Page);
                item.Page = null;
                GC.Collect();

                this.Cursor = Cursors.Arrow;
                UpdateButtonState();
            }
            catch (Exception ex)
            {
                Log.Instance().Write("Raise an exception:{0} while closing", ex.Message);
            }
        }

        private void _btnDisplay_Click(object sender, RoutedEventArgs e)
        {
            // Opens the detector page of a Ready row that has an instance and a page, the same
            // target a double click reaches, and lights the button of the sub-page last shown.
            DetectorListItem item = _homePage._listView.SelectedItem as DetectorListItem;
            if (item == null || item.Instance == null || DetectorState.Ready != item.State)
            {
                return;
            }

            DetPage curDetPage = item.Page;
            if (curDetPage == null)
            {
                return;
            }
            curWorkDir = item.WorkDir;
            _currDetPage = curDetPage;
            if (ShowPage(_currDetPage))
            {
                PageBtnCtrl.LightButton(FindButtonByCurPage(_currDetPage.CurSubPage as UIElement));
            }
        }

        private void _btnAddWorkDir_Click(object sender, RoutedEventArgs e)
        {
            // New work folders default to the parent of the first row's work directory; for
            // example, C:\det\ProdA_123 gives C:\det. With no rows, the default is the current
            // directory ".".
            string strParentDir = ".";
            if (DisplayList.Count > 0)
            {
                strParentDir = DisplayList.First().WorkDir;
                strParentDir = strParentDir.Substring(0, strParentDir.LastIndexOf("\\"));
            }

            AddWorkDirWnd wnd = new AddWorkDirWnd(0, "", strParentDir, "");
            // The dialog reports its result through AddBindItem, which appends the row and saves
            // the bind record.
            wnd.AddBindItem += AddDetectorItem;
            wnd.Owner = this;
            wnd.ShowDialog();
        }

        private void _btnDelWorkDir_Click(object sender, RoutedEventArgs e)
        {
            DetectorListItem profile = _homePage._listView.SelectedItem as DetectorListItem;
            if (profile == null)
            {
                MessageBoxShow("Please select a detector!");
                return;
            }
            // A connected row cannot be deleted. A row that holds an instance but is no longer
            // occupied can be, and its instance is destroyed below.
            if (profile.IsOccupied)
            {
                MessageBoxShow("In used, cannot be deleted!");
                return;
            }
            DelWorkDirWnd wnd = new DelWorkDirWnd();
            wnd.Owner = this;
            wnd.ShowDialog();

            if (wnd.DelBind)
            {
                DisplayList.Remove(profile);

                // Only the first record matching name, directory and product type is removed. The
                // loop must stop right after BindList.Remove, because changing a List during
                // foreach makes the next step throw.
                foreach (DetectorBind record in _bindRecords.BindList)
                {
                    if (record.strBindName.Equals(profile.BindName) && Utility.IsSameDirPath(record.strWorkDir, profile.WorkDir) && record.strProductType.Equals(profile.ProductType))
                    {
                        _bindRecords.BindList.Remove(record);
                        _bindRecords.Save();
                        // A row without an instance needs only its record removed. Otherwise its
                        // page is unsubscribed and closed before Destroy, then taken out of the
                        // container.
                        if (profile.Instance == null)
                        {
                            break;
                        }
                        this.Cursor = Cursors.Wait;
                        CloseUserControlPage(profile.Page);
                        _detMgr.Destroy(profile.Instance.ID);
                        RemovePage(profile.Page);
                        this.Cursor = Cursors.Arrow;
                        break;
                    }
                }


                // The folder is deleted only when the dialog asked for it, and only after the
                // record handling above.
                if (wnd.DelDirectorty)
                {
                    Utility.DeleteDirectory(profile.WorkDir);
                }
            }
        }

        private void _homePage_SelectDetectorItem(object sender, SelectionChangedEventArgs e)
        {
            // A new selection refreshes the buttons, the status text and the ctrl box button for
            // the chosen row.
            UpdateButtonState();
            UpdateiAECBoxVisibilityState();
        }
        private void _homePage_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            IInputElement element = Mouse.DirectlyOver;
            if (element is ScrollViewer)
            {
                //是滚动轴的双击事件不理会
                return;
            }
            else
            {
                _btnDisplay_Click(sender, e);
            }
        }
        #region SDK处理相关

		// Handle scan finished event
        private void OnScanResult(object sender, EventArgs e)
        {
            // The handling is posted to the dispatcher so the list and scan button are changed on
            // the UI thread. The handler removes itself, so each scan click subscribes exactly
            // once.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                _detMgr.ScanResultNotify -= OnScanResult;
                bScanning = false;
                _homePage._btnScan.IsEnabled = true;
                ShowScanResultInDisplayList();
            }));
        }

        private void AddPage(ref DetPage page)
        {
            try
            {
            	// Any DetPage already in the container for the same instance ID is released and
            	// removed before the new page is added. The loop breaks at once, because removing
            	// a child while enumerating Children would invalidate the enumeration.
            	foreach (UserControl item in _gridPageContainer.Children)
            	{
            		if (item is DetPage)
            		{
            			DetPage detpage = item as DetPage;
            			if (detpage.Instance.ID == page.Instance.ID)
            			{
            				detpage.Release();
							_gridPageContainer.Children.Remove(detpage);
            				break;
            			}
            		}
            	}
			}
            catch
            {
            }

            // The new page becomes _currDetPage, and tool-tip events from it and from its
            // acquisition sub-page go to ToolTipMessage; RemovePage undoes both subscriptions.
            _gridPageContainer.Children.Add(page);
            _currDetPage = page;
            _currDetPage.ShowToolTip += ToolTipMessage;
            _currDetPage._acqPage.ShowToolTip += ToolTipMessage;
        }

        private void RemovePage(DetPage page)
        {
            // A null page, as on a row that never got one, is ignored.
            if (page == null)
            {
                return;
            }
            page.ShowToolTip -= ToolTipMessage;
            page._acqPage.ShowToolTip -= ToolTipMessage;
            _gridPageContainer.Children.Remove(page);

            GC.Collect();
        }

        /// <summary>
        /// Binds each scanned detector whose SN is in neither the bind records nor the display
        /// list. The template folder is matched case-insensitively against the product enum name
        /// with "Enm_Prd_" removed. The work folder is named "&lt;product&gt;_&lt;SN&gt;", e.g.
        /// product "ProdA" and SN "123" give "ProdA_123", or "&lt;product&gt;_new" when the SN is
        /// empty. The template is copied in and the SN written to config.ini. A folder that cannot
        /// be created, or a product with no template folder, skips only that detector; any exception
        /// ends the whole pass silently.
        /// </summary>
        private void ShowScanResultInDisplayList()
        {
            if (_detMgr.ScanProfiles.Count > 0)
            {
                try
                {
                    foreach (DetectorProfile scanProfile in _detMgr.ScanProfiles)
                    {
						// A scanned SN counts as known if any bind record or any display row
						// already has it; for example, an empty SN matches a record whose SN is
						// also empty.
						bool found = false;
                        foreach (DetectorBind bindProfile in _bindRecords.BindList)
                        {
                            if (bindProfile.strSN == scanProfile.strSN)
                            {
                                found = true;
                                break;
                            }
                        }

                        foreach (DetectorListItem displayProfile in DisplayList)
                        {
                            if (displayProfile.SN == scanProfile.strSN)
                            {
                                found = true;
                                break;
                            }
                        }

                        if (!found)
                        {
                            //strParentDir.
							string strParentDir = ".";
                            if (DisplayList.Count > 0)
                            {
								strParentDir = DisplayList.First().WorkDir;
								strParentDir = strParentDir.Substring(0, strParentDir.LastIndexOf("\\"));
                            }
                            string strParentTmpDir = ".\\work_dir_templates\\";
                            List<string> productDirs = Utility.QuerySubFolders(strParentTmpDir);
							string prdname = ((Enm_ProdType)(scanProfile.nProdNo)).ToString().Replace("Enm_Prd_", "");
                            string productDir = productDirs.Where(item1 => item1.ToLower().Equals(prdname.ToLower())).FirstOrDefault<string>();
                            if (productDir == null)
                            {
                                continue;
                            }

                            string dirname = string.Empty == scanProfile.strSN ? string.Format("{0}_new", productDir) : string.Format("{0}_{1}", productDir, scanProfile.strSN);
                            string strWorkdir = string.Format("{0}\\{1}", strParentDir, dirname);

							if (!Utility.IsDirectoryExisted(strWorkdir))
							{
								if (!Utility.CreateDirectory(strWorkdir))
								{
									continue;
								}
							}

							string strParentProDir = strParentTmpDir + productDir;
                            Utility.CopyFolders(strParentProDir, strWorkdir);
                            //写入SN
                            IniParser.WritePrivateProfileString("System", "Cfg_SN", scanProfile.strSN, strWorkdir + "\\config.ini");

                            DetectorBind profile = new DetectorBind();
                            profile.strSN = scanProfile.strSN;
                            profile.strWorkDir = strWorkdir;
                            profile.strProductType = productDir;
                            profile.strBindName = dirname;
							profile.strLocalIP = scanProfile.strIP;

                            AddDetectorItem(profile);
                        }
                    }
                }
                catch (System.Exception)
                {
                }
            }
        }

        private void RefreshDisplayList(bool sort = false)
        {
            // Rebuilds DisplayList from the bind records while keeping rows that hold a live
            // instance. Each record becomes a fresh Bind row, unless a kept row has the same work
            // directory; then the kept row is reused with its instance and page.
            List<DetectorListItem> valuedProfiles = new List<DetectorListItem>();
            string curSelectItemPath = _homePage._listView.SelectedItem == null ? "" : (_homePage._listView.SelectedItem as DetectorListItem).WorkDir;
			foreach (DetectorListItem profile in DisplayList)
			{
				if (profile.Instance != null)
				{
					valuedProfiles.Add(profile);
				}
			}

			DisplayList.Clear();

            List<DetectorBind> error_dir_list = new List<DetectorBind>();
            List<DetectorBind> bind_list = _bindRecords.BindList;
            // sort only selects the record order: SortedList after Sort, or BindList as stored.
            if (sort)
            {
                _bindRecords.Sort();
                bind_list = _bindRecords.SortedList;
            }
            foreach (DetectorBind record in bind_list)
            {
                DetectorListItem profile = new DetectorListItem();
                profile.BindName = record.strBindName;
                profile.SN = record.strSN;
                profile.ProductType = record.strProductType;
                try
                {
                    // A record whose path GetFullPath rejects is skipped and, after the loop,
                    // removed from BindList in memory. The records are not saved here.
                    profile.WorkDir = System.IO.Path.GetFullPath(record.strWorkDir);
                }
                catch
                {
                    error_dir_list.Add(record);
                    continue;
                }
                profile.State = DetectorState.Bind;
                profile.IsOccupied = false;
                profile.curConnInfo = "";

                bool exist = false;

				foreach (DetectorListItem itemDisplay in valuedProfiles)
				{
                    if (Utility.IsSameDirPath(itemDisplay.WorkDir, profile.WorkDir))
					{
						DisplayList.Add(itemDisplay);
                        if (curSelectItemPath == itemDisplay.WorkDir)
					    {
					        // The reused row was just appended, so Items.Count - 1 is its index in
					        // the view; for example, with three rows shown, the index is 2. This
					        // restores the selection held before the rebuild.
					        _homePage._listView.SelectedIndex = _homePage._listView.Items.Count - 1;
					    }
						exist = true;
					}
				}

				if (!exist)
				{
                	DisplayList.Add(profile);
				}
            }
            foreach (DetectorBind error_dir in error_dir_list)
            {
                _bindRecords.BindList.Remove(error_dir);
            }
        }

		// Add new detector direction
		private void AddNewWorkDir(int productNo,string productType, string workDir, string serialNo)
		{
			// Posted with BeginInvoke, so it runs after the current event handling ends. It first
			// closes the selected row's detector through the Close handler, then opens a modal
			// AddWorkDirWnd prefilled with the product, parent folder and device SN.
			this.Dispatcher.BeginInvoke(new Action(() =>
			{
				_btnClose_Click(_homePage._btnClose, null);
				// Immediately to add work directory
				AddWorkDirWnd wnd = new AddWorkDirWnd(productNo,productType, workDir, serialNo);

				wnd.AddBindItem += AddDetectorItem;
				wnd.Owner      = this;
				wnd.ShowDialog();
			}));
		}

		// Add a detector item
        private void AddDetectorItem(DetectorBind newItem)
        {
            // A record equal in bind name, SN, product type and work directory (compared as paths)
            // is a duplicate and is ignored silently. Otherwise a Bind row is appended and the
            // record is saved at once.
            foreach (DetectorBind item in _bindRecords.BindList)
            {
                if (item.strBindName == newItem.strBindName && item.strSN == newItem.strSN && item.strProductType == newItem.strProductType && Utility.IsSameDirPath(item.strWorkDir, newItem.strWorkDir))
                {
                    //存在
                    return;
                }
            }

            DetectorListItem profile = new DetectorListItem();
            profile.BindName = newItem.strBindName;
            profile.SN = newItem.strSN;
            profile.ProductType = newItem.strProductType;
            profile.WorkDir = newItem.strWorkDir;
            profile.State = DetectorState.Bind;
            profile.IsOccupied = false;
            profile.curConnInfo = "";
            DisplayList.Add(profile);

            _bindRecords.BindList.Add(newItem);
            _bindRecords.Save();
        }

        #endregion

        #region 保存

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
			if (!mbCanClosed)
			{
				e.Cancel = true;
				return;
			}

            // Both timers stop before any page closes, so neither fires during shutdown.
            ConnectStateTimer       .Stop();
            _timer                  .Stop();
            if (_fileOperPage != null)
            {
                 _fileOperPage.ClosePage();
            }
            if (mTipWnd != null && mTipWnd.IsVisible)
            {
                mTipWnd.Close();
            }
            // Each row with a page is unsubscribed and its page closed here; the instances
            // themselves are destroyed later in OnClosed.
            foreach (DetectorListItem item in _homePage._listView.Items)
            {
                if (item.Page != null)
                {
                    item.Instance.UnSubscribeCBEvent(OnSdkCallback);
                    item.Page.ClosePage();
                }
            }
			base.OnClosing(e);

            Log.Instance().Write("Closing the app.");
		}

        private void OnClosed(object sender, EventArgs e)
        {
            // Destory the plug in manager
            PlugInsManager.Destory();

            // The active detector is cleared before the instances it may refer to are destroyed.
            CurrentDetectorSingleton.Instance().ActiveDetector = null;
            foreach (DetectorListItem item in _homePage._listView.Items)
            {
                if (item != null && item.Instance != null)
                {
                    _detMgr.Destroy(item.Instance.ID);
                }
            }

            Log.Instance().Write("Closed the app.");
        }

		private void CloseUserControlPage(DetPage curDetPage)
		{
			if (curDetPage != null)
			{
                // Unsubscribing first keeps SDK events from reaching a page that is being closed.
                curDetPage.Instance.UnSubscribeCBEvent(OnSdkCallback);
                Log.Instance().Write("Main window remove sdkcallback.");
                curDetPage.ClosePage();
                curDetPage = null;
			}

			// The tip is closed and dropped, so the next successful connect creates a new one in
			// AddToolTip.
			if (mTipWnd != null && mTipWnd.IsVisible)
			{
			    mTipWnd.Close();
			    mTipWnd = null;
			}
		}
		#endregion

		private void UpdateButtonState(bool bAllowClose = false)
		{
			// Reflects the selected row: its status text, Connect enabled only when the row is not
			// occupied, and Close enabled when the row is occupied or when bAllowClose forces it,
			// as after a failed connect or a drop that keeps the instance. A Ready row with an
			// instance also becomes the active detector.
			DetectorListItem curProListItem = _homePage._listView.SelectedItem as DetectorListItem;
			if (curProListItem == null)
			{
				return;
			}

			_homePage.UpdateConnectInfo(curProListItem.curConnInfo);
            
			// Connect button
			_homePage._btnConnect.IsEnabled = !curProListItem.IsOccupied;

			// Closed button
			if (bAllowClose)
			{
				_homePage._btnClose.IsEnabled = true;
			}
			else
			{
				_homePage._btnClose.IsEnabled = curProListItem.IsOccupied;
			}

			if (curProListItem.Instance != null && DetectorState.Ready == curProListItem.State)
            {
                CurrentDetectorSingleton.Instance().ActiveDetector = curProListItem.Instance;
            }
		}

        private void UpdateiAECBoxVisibilityState()
        {
            // The ctrl box button stays hidden unless a row is selected, has a work directory, and
            // its config.ini names one of the three listed products under System/Cfg_ProductNo. A
            // missing key reads as 0.
            int SelectedIndex = _homePage._listView.SelectedIndex;
            if (-1 == SelectedIndex)
            {
                _homePage._btnCtrlbox.Visibility = Visibility.Hidden;
                return;
            }

            DetectorListItem item = DisplayList[SelectedIndex];
            if (item == null)
            {
                _homePage._btnCtrlbox.Visibility = Visibility.Hidden;
                return;
            }
            if (item.WorkDir.Length == 0)
            {
                _homePage._btnCtrlbox.Visibility = Visibility.Hidden;
                return;
            }

            #region 获得image size信息
            
            Enm_ProdType curProductType = (Enm_ProdType)IniParser.GetPrivateProfileInt("System", "Cfg_ProductNo", 0, item.WorkDir + "\\config.ini");

            switch (curProductType)
            {
                case Enm_ProdType.Enm_Prd_G43ID:
                case Enm_ProdType.Enm_Prd_G40RID:
                case Enm_ProdType.Enm_Prd_G32RID:
                    _homePage._btnCtrlbox.Visibility = Visibility.Visible;
                    break;
                default:
                    _homePage._btnCtrlbox.Visibility = Visibility.Hidden;
                    break;
            }

            #endregion

        }

		public void OnSdkCallback(Detector sender, int nEventID, int nEventLevel, string strMsg, int nParam1, int nParam2, int nPtrParamLen, IntPtr pParam)
		{
			// Only SDK init, connection and attribute-change events are forwarded; all others are
			// dropped. BeginInvoke queues ProcessEvent on the UI thread without blocking the
			// caller, and the pointer payload is not passed on.
			if (nEventID == (int)IMGSDK.EventEnum.EN_SDK_INIT_EVENT || nEventID == (int)IMGSDK.EventEnum.EN_DETECTOR_CONNECTION_EVENT ||
                nEventID == (int)IMGSDK.EventEnum.EN_DETECTOR_ATTRIB_CHANGED)
			{
				this.Dispatcher.BeginInvoke(sdkCBHandler, sender, nEventID, nParam1, nParam2, strMsg);
			}
        }

        private void ProcessEvent(Detector sender, int nEventID, int nParam1, int nParam2, string message)
        {
            // Events from a detector that is on no row are ignored.
            DetectorListItem item = GetListItem(sender);
            if (item == null)
            {
                return;
            }

            switch (nEventID)
            {
                case (int)IMGSDK.EventEnum.EN_SDK_INIT_EVENT:
                    _homePage.UpdateConnectInfo(message);
                    break;
                case (int)IMGSDK.EventEnum.EN_DETECTOR_CONNECTION_EVENT:
                    {
                        // A normal connection completes the connect. The watch stops, the 500 ms
                        // channel monitor starts, the row becomes Ready and occupied with the SN
                        // read from the device, and the sub-pages are initialized before
                        // _btnAcq_Click shows the acquisition page of the selected row.
                        if (nParam1 == (int)Enm_Connect_State.Conn_Normal)
                        {
                            // Stop the connection monitor timer
                            TerminateConnectTimer();

                            ConnectStateTimer.Start();
                            Log.Instance().Write(string.Format("Detector[{0}] Connect succeed. name:{1}, dir:{2}", sender.ID, item.BindName, item.WorkDir));
                            item.curConnInfo = "Connect Succeed!";
                            _homePage.UpdateConnectInfo(item.curConnInfo);
                            item.State = DetectorState.Ready;
                            item.IsOccupied = true;
                            item.SN = sender.Prop_Attr_UROM_SerialNo;



                            item.Page.InitSubPageParam();

                            _btnAcq_Click(null, null);

                            // Seeding the cached state as switched gives MonitorChannelStateChange
                            // its starting point; later ticks act only when the live connection
                            // state differs from it.
                            sender.ConnectState = Enm_ConnectionState.Conn_SWITCHED;
                            UpdateButtonState();
							EnableDetListView();

                            AddToolTip();

                            // When GetCorrectBreakError on the calibration prepare page returns
                            // true, the active detector is told to abort.
                            if(_currDetPage != null)
                            {
                                if( _currDetPage._caliEx2Page != null)
                                {
                                    if (_currDetPage._caliEx2Page._preparePage.GetCorrectBreakError() == true)
                                    {
                                        CurrentDetectorSingleton.Instance().ActiveDetector.Abort();
                                    }
                                }
                            }
                        }
                        else if (nParam1 == (int)Enm_Connect_State.Conn_Offline)
                        {
                            // Offline sets the cached state to broken, so a live broken state
                            // matches it on later monitor ticks. The row is then reset through
                            // DetectorDisconnect.
                            sender.ConnectState = Enm_ConnectionState.Conn_BROKEN;
                            //Offline
                            Log.Instance().Write(string.Format("Detector[{0}] Disconnect succeed. name:{1}, dir:{2}", sender.ID, item.BindName, item.WorkDir));
                            DetectorDisconnect(ref item);
                        }
                        break;
                    }
				case (int)IMGSDK.EventEnum.EN_DETECTOR_ATTRIB_CHANGED:
				{
					// A current-state change while connecting ends the connect watch. A Ready row
					// ignores it; otherwise nParam2 chooses the status text.
					if (nParam1 == (int)IMGSDK.AttrChangeEnum.AttrChange_CurState)
					{
						TerminateConnectTimer();

						if (item.State == DetectorState.Ready)
						{
							return;
						}

						switch (nParam2)
						{
							case 45: // The address is in use
							{
								item.curConnInfo = "IP address or port  is being occupied!";
								break;
							}
							case 35: // The device is occupied
							{
								item.curConnInfo = "Device is being occupied!";
								break;
							}
							case 36: // The address is invalid
							{
								item.curConnInfo = "Param error, please check IP address!";
								break;
							}
							case 1007:// The detector is busy
							{
								item.curConnInfo = "FPD busy!";
								break;
							}
							case 23: // Product info doesn't match
							{
								item.curConnInfo = "Product info doesn't match!";
								break;
							}
						    case 24: // The detector isn't response.
						    {
						        item.curConnInfo = "FPD no response!";
						        break;
						    }
						    case 30: // The image channel isn't ok
							{
								item.curConnInfo = "Image Chanel isn't ok!";
								break;
							}
						    case 33: // The detector not found
						    {
                                 item.curConnInfo = "Current detector's SN doesn't match with the config!";
                                //重新构建该item.
                                //拷贝出该产品模板出来.然后将SN重新写入该文件夹内.
                                string path = item.WorkDir.Substring(0,item.WorkDir.LastIndexOf("\\"));
                                // The parent folder is the work directory minus its last part; for
                                // example, C:\det\ProdA_123 gives C:\det. AddNewWorkDir then
                                // offers a new work directory there for the device's own product
                                // number and SN.
                                AddNewWorkDir(sender.Prop_Attr_UROM_ProductNo, item.ProductType, path, sender.Prop_Attr_UROM_SerialNo);
                                break;
							}
						    case 34: // Not found the device
							{
								item.curConnInfo = "Cannot find device!";
								break;
							}
						    default:
							{
								item.curConnInfo = "Connect failed! " + ErrorHelper.GetErrorDesp(nParam2);
								break;
							}
					    }

						// The status line changes only if this row is selected; curConnInfo keeps
						// the text for when it is selected later.
						if (item == _homePage._listView.SelectedItem as DetectorListItem)
						{
							_homePage.UpdateConnectInfo(item.curConnInfo);
						}
	           
						EnableDetListView();
						// The kept instance can still be closed, as after a disconnect.
						UpdateButtonState(true);
						// The page stays in the container (the SDK Config page is still
						// reached through the row); AddPage replaces it on reconnect.
					}
					break;
				}

            }
        }

        /// <summary>
        /// Detector break the connection automatically
        /// </summary>
        /// <param name="item">Detector list item</param>
        private void DetectorDisconnect(ref DetectorListItem item)
        {
            // A row already in Unknown state is left alone, so repeated offline reports act only
            // once.
            if (item.State == DetectorState.Unknown)
            {
                return;
            }
            item.State = DetectorState.Unknown;
      

            item.curConnInfo = "Disconnected";
            _homePage.UpdateConnectInfo(item.curConnInfo);


            item.State = DetectorState.Unknown;
            item.IsOccupied = false;

            UpdateButtonState(true);

            if (item.Page != null)
            {
                // The acquisition page is told the link broke even when another page is on screen.
                item.Page._acqPage.NotifyConnectionBroken();
            }

            // If this detector's page is on screen, the view returns home, and the list is
            // unlocked because State was just set to Unknown.
            if (_currDetPage == item.Page)
            {
                ShowPage(_homePage);
                PageBtnCtrl.LightButton(_btnHome);
                if (item.State != DetectorState.Ready)
                {
                    EnableDetListView();
                }
            }


            DetectorListItem curProfile = _homePage._listView.SelectedItem as DetectorListItem;
            if (curProfile == item)
            {
                _homePage.UpdateConnectInfo(item.curConnInfo);
            }
        }

        private void DetectorBreak(ref DetectorListItem item)
        {
            // Called by the monitor for a broken, failed or opened channel. Offline becomes the
            // status only on the first break. Unlike DetectorDisconnect, the row stays occupied,
            // so the monitor keeps watching it and can restore it.
            if (item.State != DetectorState.Unknown)
            {
                item.curConnInfo = "Offline";
            }

            item.State = DetectorState.Unknown;
        

            if (item.Page != null)
            {
                item.Page._acqPage.NotifyConnectionBroken();
            }

            if (_currDetPage == item.Page)
            {
                ShowPage(_homePage);
                PageBtnCtrl.LightButton(_btnHome);
                if (item.State != DetectorState.Ready)
                {
                    EnableDetListView();
                }
            }


            DetectorListItem curProfile = _homePage._listView.SelectedItem as DetectorListItem;
            if (curProfile == item)
            {
                _homePage.UpdateConnectInfo(item.curConnInfo);
            }
        }

        private void DetectorRestoreConnection(ref DetectorListItem item)
        {
            // Called by the monitor when the channel is back: the row is Ready again, the SN is
            // read again from the device, and the acquisition and detector config pages are told
            // about the reconnect.
            item.State = DetectorState.Ready;
            item.curConnInfo = "Connect Succeed!";
            item.SN = item.Instance.Prop_Attr_UROM_SerialNo;

            DetectorListItem curProfile = _homePage._listView.SelectedItem as DetectorListItem;
            if (curProfile == item)
            {
                _homePage.UpdateConnectInfo(item.curConnInfo);
            }

            if (item.Page != null)
            {
                item.Page._acqPage.NotifyReconnected();
				item.Page._detCfgPage.NotifyReconnected();
            }
        }

        private DetectorListItem GetListItem(Detector dector)
        {
            DetectorListItem curProfile = null;
            // Searches the rows in order by instance equality and returns the first match, or null
            // if none matches.
            foreach (DetectorListItem profile in DisplayList)
            {
                if (profile.Instance != null && profile.Instance.Equals(dector))
                {
                    curProfile = profile;
                    break;
                }
            }
            return curProfile;
        }

        private void UpdateTitle(string title)
        {
            this.Title = title;
        }
        private void MessageBoxShow(string content)
        {
			MessageBox.Show(this, content);
        }
        
        //增加气泡消息提示.只有在采集界面显示.
        ToolTip mTipWnd;


        private void AddToolTip()
        {
            // Creates the tip once and adds it to the page grid. Later calls remove and re-add it,
            // making it the last child so it is drawn above any DetPage added since.
            if (mTipWnd == null)
            {
                mTipWnd = new ToolTip();
                mTipWnd.VerticalAlignment = VerticalAlignment.Bottom;
                mTipWnd.HorizontalAlignment = HorizontalAlignment.Right;

                _gridPageContainer.Children.Add(mTipWnd);
            }
            else
            {
                _gridPageContainer.Children.Remove(mTipWnd);
                _gridPageContainer.Children.Add(mTipWnd);
            }
        }

        private void RemoveToolTip()
        {
        }
		private void ToolTipMessage(String msg)
		{
            // Ignored until AddToolTip has created the tip; otherwise any tip on screen is closed
            // before the new message is shown.
            if (mTipWnd == null)
            {
                return;
            }

            mTipWnd.Close();
            mTipWnd.ShowTip(msg);
		}

		private void SetToolTipPosition()
		{

        }

		protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
		{
			SetToolTipPosition();
			base.OnRenderSizeChanged(sizeInfo);
		}

		private void OnLocationChanged(Object sender, EventArgs e)
		{
			SetToolTipPosition();

            // A window move is passed on to the current detector page and to the file page.
            if (_currDetPage != null)
            {
                _currDetPage.OnLocationChanged();
            }

			if (_fileOperPage != null)
			{
				_fileOperPage.OnLocationChanged();
			}
		}


        #region 增加对同步器界面的处理.
        private void _btnSyncbox_Click(object sender, RoutedEventArgs e)
        {
            if (_syncboxWnd == null)
            {
                _syncboxWnd = new SyncboxWnd();
            }

            #region 更新Detid列表信息

            if (_deteInfoList == null)
            {
                _deteInfoList = new List<DeteBindInfo>();
            }
            _deteInfoList.Clear();

            // Only Ready rows that have an instance are offered, each with its bind name and SDK
            // ID.
            foreach (DetectorListItem item in DisplayList)
            {
                if (item.Instance != null && DetectorState.Ready == item.State)
                {
                    DeteBindInfo deteInfo = new DeteBindInfo();
                    deteInfo.strBindName = item.BindName;
                    deteInfo.nDetectorID = item.Instance.ID;

                    _deteInfoList.Add(deteInfo);
                }
            }
            #endregion
            //设置当前信息到界面.
            _syncboxWnd.SetBindInfo(_deteInfoList);
            //启动界面.
            _syncboxWnd.Owner = this;
            _syncboxWnd.ShowDialog();
        }
        #endregion

        private void _btnCtrlbox_Click(object sender, RoutedEventArgs e)
        {
            //显示界面.
            IDCHvgCtrlBoxCfgOfflineWnd _hvgCtrlBoxCfgWnd;

            // A new offline config window is created on each click and shown modally.
            _hvgCtrlBoxCfgWnd = new IDCHvgCtrlBoxCfgOfflineWnd();
            _hvgCtrlBoxCfgWnd.Owner = this;
            _hvgCtrlBoxCfgWnd.ShowDialog();
        }


		#region on key down
		protected override void OnKeyDown(KeyEventArgs e)
		{
			switch (e.Key)
			{
                //排序列表.
                case Key.F2:
                    // F2 works only on the home page and flips the sort flag, so one press sorts
                    // the list and the next press restores record order. RefreshDisplayList keeps
                    // rows that hold a live instance.
                    if (_homePage.Visibility == Visibility.Visible)
                    {
                        try
                        {
                            enableSortDisplayList = !enableSortDisplayList;
                            RefreshDisplayList(enableSortDisplayList);
                        }
                        catch
                        {
                        }
                        
                    }
                    break;
				// Display config.ini
				case Key.F7:
				{
					try
					{
						// F7 to F12 open files in curWorkDir with the shell's default program.
						// curWorkDir is set by connect and by each detector page shown, and any
						// failure is ignored.
						string strFile = curWorkDir + "\\config.ini";
						Process.Start(strFile);
					}
					catch
					{
					}
					break;
				}
				// Display calibration.ini
				case Key.F8:
				{
					try
					{
						string strFile = curWorkDir + "\\calib.ini";
						Process.Start(strFile);
					}
					catch
					{
					}
					break;
				}
				// Display detector log file
				case Key.F9:
				{
					try
					{
						string strFile = curWorkDir + "\\Detector.Log";
						Process.Start(strFile);
					}
					catch
					{
					}
					break;
				}
				// Display calibration log file
				case Key.F12:
				{
					try
					{
						string strFile = curWorkDir + "\\calibration.log";
						Process.Start(strFile);
					}
					catch
					{
					}
					break;
				}
				// Display detector tool log file
				case Key.F11:
				{
					try
					{
						// F11 opens the tool's own log, named by Log.logFname, rather than a file
						// from the work directory.
						Process.Start(Log.logFname);
					}
					catch
					{
					}
					break;
				}
				default:
					break;
			}
		}
		#endregion

    }
}
