/*
 * Hosts one detector's page: it binds status-bar fields to a Detector, switches between four
 * sub-pages, and turns SDK callback events into log entries, tip messages and exposure-window
 * actions. Assigning Instance sets the DataContext, hands the detector to every sub-page and the
 * exposure window, and subscribes OnSdkCallback. InitSubPageParam then runs one-time setup and
 * adds attribute-monitor references. SDK callbacks arrive through OnSdkCallback, which posts them
 * to the UI dispatcher so ProcessEvent runs on the page's thread and may touch controls. ClosePage
 * undoes the event hookups, the subscription, the monitor references and the bindings, and resets
 * the flag so setup can run again.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Windows.Threading;
using iDetector.AttrVisibilityManager;
using iDetector.CorrectExUI.ViewModel;

namespace iDetector
{
    /// <summary>
    /// Interaction logic for DetPage.xaml
    /// </summary>
    public partial class DetPage
    {
        /// <summary>
        /// One converter instance is shared by both bindings on _txtState, text and background,
        /// each passing the same default enum value as parameter.
        /// </summary>
        VelueConverter conveter;
        
        /// <summary>
        /// The sub-page that ShowPage must ask to Exit before another is shown; it starts as the
        /// acquisition page.
        /// </summary>
        private IDetSubPage mCurSubPage;
        public IDetSubPage CurSubPage
        {
            get { return mCurSubPage; }
        }

        /// <summary>
        /// Sink for tip messages; ShowTipMessage drops messages while it is null.
        /// </summary>
        public ToolTipMsgDel ShowToolTip;
        /// <summary>
        /// Writes event and sub-page messages into _comboMsg; the constructor creates it with
        /// callback-event logging switched on.
        /// </summary>
        GenerateEventMsg CallbackEventMsg;

        /// <summary>
        /// Points at ProcessEvent and is the delegate OnSdkCallback queues on the dispatcher;
        /// ClosePage sets it to null.
        /// </summary>
        private event SdkCallbackEventHandler_WithImgParam SdkEventHandler;

        /// <summary>
        /// Guards InitSubPageParam so its subscription and AddRef calls happen once, until
        /// ClosePage clears it.
        /// </summary>
        bool bInited = false;
        Detector _instance = null;

        private IProgress WaitStopProgress;

        public Detector Instance
        {
            get { return _instance; }
            // Assigning null only stores it: DataContext, the sub-pages and the callback
            // subscription keep what they had. A non-null detector becomes the source for the
            // status-bar bindings set in the constructor.
            set
            {
                _instance = value;
                if (_instance == null)
                {
                    return;
                }
                DataContext = _instance;

                // Sub-pages get the detector before the callback is subscribed, so events handled
                // by ProcessEvent find them already pointing at it.
                InitSubpageInstance();
                _instance.SubscribeCBEvent(OnSdkCallback);
            }
        }

        /// <summary>
        /// The four sub-pages in a fixed order; the constructor walks it to hook their messages,
        /// and Release and ClosePage walk it to close each one.
        /// </summary>
        List<UIElement> PageList;

        public DetPage()
        {
            InitializeComponent();
            conveter = new VelueConverter();

            // _instance is still null here, so the bindings below show nothing until the Instance
            // setter supplies a detector as DataContext.
            DataContext = _instance;

            Enm_PropertyName value = default(Enm_PropertyName);
            _txtSN.SetBinding(TextBox.TextProperty,
                new Binding("Prop_Attr_UROM_SerialNo") { Mode = BindingMode.OneWay});
            _txtState.SetBinding(TextBox.TextProperty,
                new Binding("Prop_Attr_State") { Mode = BindingMode.OneWay, Converter = conveter, ConverterParameter = value });
            _txtState.SetBinding(TextBox.BackgroundProperty,
                new Binding("Prop_Attr_State") { Mode = BindingMode.OneWay, Converter = conveter, ConverterParameter = value });
            _txtTask.SetBinding(TextBox.TextProperty,
                new Binding("TASK") { Mode = BindingMode.OneWay });
            _txtTemperature.SetBinding(TextBox.TextProperty,
                new Binding("Prop_Attr_RdResult_T1") { Mode = BindingMode.OneWay });

            // Only the acquisition page starts visible, matching mCurSubPage; ShowPage keeps at
            // most one of the four visible after that.
            _acqPage.Visibility = Visibility.Visible;
            _caliEx2Page.Visibility = Visibility.Collapsed;
            _detCfgPage.Visibility = Visibility.Collapsed;
            _sdkCfgPage.Visibility = Visibility.Collapsed;
            mCurSubPage = _acqPage;

            // These three subscriptions are removed again in ClosePage.
            xExposeWnd.CancelHandler += OnCancelExpWindow;
            _acqPage.StartExposeWindow += ShowExpWindow;
            _acqPage.StopExposeWindow += CloseExpWindow;

            PageList = new List<UIElement>();
            PageList.Add(_acqPage);
            PageList.Add(_caliEx2Page);
            PageList.Add(_detCfgPage);
            PageList.Add(_sdkCfgPage);

            SdkEventHandler = ProcessEvent;
            // Every sub-page's messages go to AddSdkInfo and so end up in the same message combo
            // as SDK events; the cast assumes each element implements IDetSubPage.
            foreach (UIElement page in PageList)
            {
                IDetSubPage daPage = page as IDetSubPage;
                daPage.MessageNotifyProxy += AddSdkInfo;
            }

            CallbackEventMsg = new GenerateEventMsg(_comboMsg);
            CallbackEventMsg.EnableLogCallbackEvent = true;
        }

        ~DetPage()
        {
        }

        /// <summary>
        /// Closes each sub-page, removes their message handlers and the callback subscription, then
        /// empties PageList, so a later ClosePage walks an empty list.
        /// </summary>
        public void Release()
        {
            BindingOperations.ClearAllBindings(_txtSN);

            foreach (UIElement page in PageList)
            {
                IDetSubPage daPage = page as IDetSubPage;
                daPage.OnClose();
                daPage.MessageNotifyProxy -= AddSdkInfo;
            }

            if (Instance != null)
            {
                Instance.UnSubscribeCBEvent(OnSdkCallback);
            }
            PageList.Clear();
            GC.Collect();
        }

        /// <summary>
        /// Returns false and changes nothing when there is no current page, no target, or the
        /// current page refuses to Exit. Otherwise the target is entered and becomes current if it
        /// is a sub-page. Each of the four pages is then made visible only if it equals the target,
        /// so a target outside the four collapses all of them.
        /// </summary>
        public bool ShowPage(UIElement page)
        {
            if (mCurSubPage == null || page == null || !mCurSubPage.Exit())
            {
                return false;
            }
            IDetSubPage nextPage = page as IDetSubPage;
            if (nextPage != null)
            {
                nextPage.Enter();
                mCurSubPage = nextPage;
            }

            _acqPage.Visibility = page.Equals(_acqPage) ? Visibility.Visible : Visibility.Collapsed;
            _caliEx2Page.Visibility = page.Equals(_caliEx2Page) ? Visibility.Visible : Visibility.Collapsed;
            _detCfgPage.Visibility = page.Equals(_detCfgPage) ? Visibility.Visible : Visibility.Collapsed;
            _sdkCfgPage.Visibility = page.Equals(_sdkCfgPage) ? Visibility.Visible : Visibility.Collapsed;
            return true;
        }

        private void InitStatusbar()
        {
            // The product number chooses the status-bar layout: the long list shows one battery,
            // 152 shows two, and any other product hides both battery areas.
            switch (Instance.Prop_Attr_UROM_ProductNo)
            {
                case 24:
                case 32:
                case 37:
                case 39:
                case 41:
                case 42:
                case 45:
                case 51:
                case 52:
                case 53:
                case 59:
                case 61:
                case 62:
                case 85:
                case 92:
                case 93:
                case 98:
                case 101:
                case 109:
                case 123:
                case 128:
                case 150:
                case 153:
                case 160:
                case 166:
                case 167:
                case 173:
                case 174:
                case 179:
                case 187:
                case 255:
                case 270:
                case 272:
                case 288:
                     // Each monitor AddRef is made just before a battery property is bound, and
                     // the second battery area stays collapsed for this single-battery group.
                     Instance.AttrChangingMonitor.AddRef(5037);
                     xBatteryPower.SetBinding(Label.ContentProperty,
                         new Binding("Prop_Attr_Battery_Remaining")
                             {
                                 Mode = BindingMode.OneWay
                             });

                     x2ndBattery.Visibility = Visibility.Collapsed;

                     Instance.AttrChangingMonitor.AddRef(5038);
                     xBattery1Status.SetBinding(Image.SourceProperty,
                         new Binding("Prop_Attr_Battery_ChargingStatus")
                             {
                                 Mode = BindingMode.OneWay,
                                 Converter = new BatterStatusConverter()
                             });
                     break;
                // Binds both the first and second battery's remaining charge and charging status,
                // each preceded by its own monitor reference.
                case 152:
                    Instance.AttrChangingMonitor.AddRef(5037);
                    xBatteryPower.SetBinding(Label.ContentProperty,
                        new Binding("Prop_Attr_Battery_Remaining")
                            {
                                Mode = BindingMode.OneWay
                            });

                    Instance.AttrChangingMonitor.AddRef(5103);
                    x2ndBatteryPower.SetBinding(Label.ContentProperty,
                        new Binding("Prop_Attr_Battery_2nd_Remaining")
                            {
                                Mode = BindingMode.OneWay
                            });


                    Instance.AttrChangingMonitor.AddRef(5038);
                    xBattery1Status.SetBinding(Image.SourceProperty,
                        new Binding("Prop_Attr_Battery_ChargingStatus")
                            {
                                Mode = BindingMode.OneWay,
                                Converter = new BatterStatusConverter()
                            });

                    Instance.AttrChangingMonitor.AddRef(5104);
                    xBattery2Status.SetBinding(Image.SourceProperty,
                        new Binding("Prop_Attr_Battery_2nd_ChargingStatus")
                            {
                                Mode = BindingMode.OneWay,
                                Converter = new BatterStatusConverter()
                            });

                    break;
                default:
                    xBattery.Visibility = Visibility.Collapsed;
                    x2ndBattery.Visibility = Visibility.Collapsed;
                    break;
            }
        }

        /// <summary>
        /// Called through the detector's callback subscription. It does no work itself but queues
        /// ProcessEvent on the page's dispatcher with the same arguments, except that the pointer
        /// argument is replaced by null, so ProcessEvent never sees pParam.
        /// </summary>
        public void OnSdkCallback(Detector sender, int nEventID, int nEventLevel, string strMsg, int nParam1,
                                  int nParam2, int nPtrParamLen, IntPtr pParam)
        {
            Dispatcher.BeginInvoke(SdkEventHandler,
                              new object[]
                                  {
                                      sender, nEventID, nEventLevel, strMsg, nParam1, nParam2, nPtrParamLen, null
                                  });
        }

        /// <summary>
        /// Every event is first logged to the message combo, then written to the log file with its
        /// name if EventTable knows the ID. The switch then acts on the ID: state refreshes,
        /// opening or closing the exposure window, or tip messages built from nParam1, nParam2 and
        /// strMsg.
        /// </summary>
        public void ProcessEvent(Detector sender, int nEventID, int nEventLevel, string strMsg, int nParam1, int nParam2, int nPtrParamLen, object pParam)
        {
            CallbackEventMsg.AddSdkInfo(sender.ID, (Enm_EventLevel)nEventLevel, nEventID, nParam1, nParam2, strMsg);
            // Entry 0 is the fallback name, replaced when the ID is in the table; the file log
            // line is written only for known IDs.
            string eventNameString = SdkInterface.EventTable[0];
            if (SdkInterface.EventTable.ContainsKey(nEventID))
            {
                eventNameString = SdkInterface.EventTable[nEventID];
                Log.Instance().Write("Detector[{0}] receive event[{1}]:{2}, state:[{3}], task[{4}]", sender.ID, nEventID, eventNameString, sender.Prop_Attr_FsmState, sender.Prop_Attr_CurrentTask);
            }

            // For event 4 with nParam1 of 2 or 8, the attribute monitor is updated before the
            // state property is re-raised in the switch below.
            if (nEventID == 4)
            {
                if (nParam1 == 2 || nParam1 == 8)
                {
                    sender.AttrChangingMonitor.Update(false);
                }
            }

            switch (nEventID)
            {
                case 4:
                    sender.ForceUpdatePropertyChanged("Prop_Attr_State", 5002);
                    switch (nParam1)
                    {
                        case 2:
                            // Uses the page's Instance, not sender, so the task text belongs to
                            // the detector bound to this page.
                            this.Instance.TASK = "No Task";
                            break;
                        case 1005:
                            if (WaitStopProgress != null)
                            {
                                WaitStopProgress.StopTask();
                            }
                            break;
                        case 4:
                            CloseExpWindow();
                            break;
                        case 1004:
                            CloseExpWindow();
                            break;
                        case 3:
                        case 7:
                        default:
                            break;
                    }
                    break;
                case 5:
                    sender.ForceUpdatePropertyChanged("Prop_Attr_State", 5002);
                    break;
                case 6:
                    CloseExpWindow();
                    break;
                case 1005:
                    // The exposure window is started only while the acquisition page is showing.
                    if (_acqPage.Visibility != Visibility.Visible)
                    {
                        break;
                    }
                    // nParam1 is converted to whole seconds, with 1 as a floor for small positive
                    // values: 500 gives 1, 2500 gives 2 by integer division, and 0 gives 0. Only
                    // values of -1000 or less give a negative delay.
                    StartExpWindow(sender,
                                   0 < nParam1 && nParam1 < 1000 ? 1 : nParam1/1000);
                    break;
                case 1006:
                    if (Instance.Prop_Attr_UROM_TriggerMode == 1 &&
                        Instance.Prop_Attr_UROM_InnerSubFlow == 1)
                    {
                        CloseExpWindow();
                    }
                    break;
                case 1008:
                    CloseExpWindow();
                    break;
                // Both events let CloseExpWindowAfterRecvImage decide whether the window closes,
                // and only while the acquisition page is showing.
                case 1001:
                case 1002:
                    if (_acqPage.Visibility != Visibility.Visible)
                    {
                        break;
                    }
                    CloseExpWindowAfterRecvImage(sender);
                    break;
                // Panel self-test fail
                case 2031:
                    MessageBox.Show("Panel self-test failed, please contact engineer.",
                           "Error",
                           MessageBoxButton.OK,
                           MessageBoxImage.Hand);
                    break;
                case 1020:
                    ShowTipMessage("FPD auto power off because of in Sleep mode long time.");
                    break;
                case 2005:
                    if (1 == nParam1)
                    {
                        ShowTipMessage("FPD battery low power warning!");
                    }
                    else if (2 == nParam1)
                    {
                        ShowTipMessage("FPD battery power off warning!");
                    }
                    break;
                case 2011:
                    // nParam1 is shown as its Enm_SignalWarning name and nParam2 as the
                    // temperature.
                    ShowTipMessage(string.Format("{0}:{1} [{2}, temperature:{3}]", sender.Prop_Attr_UROM_SerialNo, strMsg, ((Enm_SignalWarning)nParam1).ToString(), nParam2));
                    break;
                case 2003:
                    ShowTipMessage(sender.Prop_Attr_UROM_SerialNo + ": " + strMsg);
                    break;
                case 2004:
                    ShowTipMessage(sender.Prop_Attr_UROM_SerialNo + ": Real framerate isn't corresponds to setting value!");
                    break;
                case 2032:
                    Log.Instance().Write("Warning: iAEC box connection is instability, Please request iAEC control again!");
                    break;
                case 2010:
                    ShowTipMessage("Region Selection Conflict, DR:" + nParam1 + " CtrlBox:" + nParam2);
                    break;
                // Values of nParam1 other than 0, 1 and 2 show no message.
                case 2009:
                    if (1 == nParam1)
                    {
                        ShowTipMessage("Control Box Online");
                    }
                    else if (0 == nParam1)
                    {
                        ShowTipMessage("Control Box Offline");
                    }
                    else if (2 == nParam1)
                    {
                        ShowTipMessage("Control Box Connection High Latency");
                    }
                    break;
                case 2018:
                    ShowTipMessage("FPD Lose control of the Ctrlbox, Please request IDC control again.");
                    break;
            }
        }

        /// <summary>
        /// Decides whether and how to show the exposure window, passing a time and a flag to
        /// xExposeWnd.Show. Products with a configuration entry and the dynamic-panel button
        /// visible use delayTimeSecond when it is at least 1. Otherwise the product number and
        /// trigger mode choose the time, and most paths show nothing for a time below 1.
        /// </summary>
        private void StartExpWindow(Detector sender, int delayTimeSecond)
        {

            if (VisibilityManager.Instance.IsProductCfgExisted(sender.Prop_Attr_UROM_ProductNo) && 
                VisibilityManager.Instance.IsAcqPageButtonVisible(sender, "IsDynamicDetectorPanel"))
            {
                if (delayTimeSecond >= 1)
                {
                    xExposeWnd.Show(delayTimeSecond, false);
                }
            }

            else  switch (Instance.Prop_Attr_UROM_ProductNo)
            {
                case 111:
                case 146:
                case 179:
                case 214:
                case 229:
                case 247:
                case 259:
                    if (delayTimeSecond < 1)
                    {
                        break;
                    }
                    xExposeWnd.Show(delayTimeSecond, false);
                    break;
                default:
                    // Dual-energy static detectors show the window with the delay as given, even
                    // zero or negative, and skip the trigger-mode rules.
                    if (GenerateExStaticTemplate.IsDualEnergyModeForStaticDetectors(Instance))
                    {
                        xExposeWnd.Show(delayTimeSecond, true);
                        return;
                    }

                    switch (Instance.Prop_Attr_UROM_TriggerMode)
                    {
                        case 1:
                            // A negative delay, which needs nParam1 of -1000 or below in
                            // ProcessEvent, shows the window with time 0 when the inner sub-flow
                            // is 1; other values below 1 show nothing.
                            if (0 > delayTimeSecond && 1 == Instance.Prop_Attr_UROM_InnerSubFlow)
                            {
                                xExposeWnd.Show(0, true);
                                return;
                            }
                            if (delayTimeSecond < 1)
                            {
                                break;
                            }
                            xExposeWnd.Show(delayTimeSecond, true);
                            break;
                        case 2:
                            int nDelayTime;
                            // For these products, unless the current task is 1002, the window
                            // opens with a fixed 180 and the rest of this case is skipped.
                            if (Instance.Prop_Attr_UROM_ProductNo == 61 ||
                                Instance.Prop_Attr_UROM_ProductNo == 98 ||
                                Instance.Prop_Attr_UROM_ProductNo == 109 ||
                                Instance.Prop_Attr_UROM_ProductNo == 123 ||
                                Instance.Prop_Attr_UROM_ProductNo == 166 ||
                                Instance.Prop_Attr_UROM_ProductNo == 167 ||
                                Instance.Prop_Attr_UROM_ProductNo == 150 ||
                                Instance.Prop_Attr_UROM_ProductNo == 270 ||
                                Instance.Prop_Attr_UROM_ProductNo == 288 ||
                                Instance.Prop_Attr_UROM_ProductNo == 272 ||
                                Instance.Prop_Attr_UROM_ProductNo == 255)
                            {
                                if (1002 != Instance.Prop_Attr_CurrentTask)
                                {
                                    xExposeWnd.Show(180, false);
                                    return;
                                }
                            }

                            // The default time is the configured window time in whole seconds, so
                            // 5000 gives 5. Prep-cap mode 1 or task 1002 replace it with the delay
                            // from the event.
                            nDelayTime = Instance.Prop_Attr_UROM_ExpWindowTime / 1000;
                            if (1 == Instance.Prop_Attr_UROM_PrepCapMode ||
                                1002 == Instance.Prop_Attr_CurrentTask)
                            {
                                nDelayTime = delayTimeSecond;
                            }

                            if (nDelayTime < 1 || Instance.Prop_Attr_UROM_TriggerMode != 2)
                            {
                                break;
                            }

                            // These products pass true as the second argument to Show, and all
                            // others in this trigger mode pass false.
                            if (Instance.Prop_Attr_UROM_ProductNo == 42 ||
                                Instance.Prop_Attr_UROM_ProductNo == 24 ||
                                Instance.Prop_Attr_UROM_ProductNo == 174 ||
                                Instance.Prop_Attr_UROM_ProductNo == 153 ||
                                Instance.Prop_Attr_UROM_ProductNo == 53 ||
                                Instance.Prop_Attr_UROM_ProductNo == 173)
                            {
                                xExposeWnd.Show(nDelayTime, true);
                            }
                            else
                            {
                                xExposeWnd.Show(nDelayTime, false);
                            }
                            break;
                        case 5:
                            // In this trigger mode only the listed products show the window, and
                            // only for a delay of at least 1.
                            switch (Instance.Prop_Attr_UROM_ProductNo)
                            {
                                case 109:
                                case 150:
                                case 167:
                                case 270:
                                case 272:
                                case 288:
                                    if (delayTimeSecond >= 1)
                                    {
                                        xExposeWnd.Show(delayTimeSecond, false);
                                    }
                                    break;
                            }
                            break;
                    }
                    break;
            }
        }

        /// <summary>
        /// Raised by the exposure window's cancel action. It sends command 1005 to the detector,
        /// treats return codes 0 and 1 as success, and shows the error description otherwise.
        /// </summary>
        private void OnCancelExpWindow()
        {
            int ret = Instance.Invoke(1005);
            if (ret != 0 && 1 != ret)
            {
                MessageBox.Show("Cancel ExpWindow failed! Err = " + ErrorHelper.GetErrorDesp(ret));
            }
        }

        private void ShowExpWindow()
        {
        }

        /// <summary>
        /// Leaves the window open for exposure modes 1 and 2 and for product 152; for everything
        /// else, receiving an image closes it.
        /// </summary>
        private void CloseExpWindowAfterRecvImage(Detector sender)
        {
            if (sender.Prop_Attr_UROM_ExpMode == 2 ||
                sender.Prop_Attr_UROM_ExpMode == 1)
            {
                return;
            }
            switch (sender.Prop_Attr_UROM_ProductNo)
            {
                case 152:
                    return;
                default:
                    xExposeWnd.Close();
                    break;
            }
        }

        private void CloseExpWindow()
        {
            xExposeWnd.Close();
        }

        /// <summary>
        /// Runs once until ClosePage resets bInited: it subscribes the callback, builds the status
        /// bar, initializes the calibration and acquisition pages, and adds the monitor references
        /// that ClosePage releases. Instance must be set first, since every step reads it.
        /// </summary>
        public void InitSubPageParam()
        {
            if (bInited)
            {
                return;
            }

            
            bInited = true;
            Instance.SubscribeCBEvent(OnSdkCallback);
            InitStatusbar();

            _caliEx2Page.Initialize();
            _acqPage.InitImageParam();

            Instance.AttrChangingMonitor.AddRef(5002);
            Instance.AttrChangingMonitor.AddRef(5017);
            Instance.AttrChangingMonitor.AddRef(5006);
        }


        /// <summary>
        /// The exposure window receives the same detector as the four sub-pages, so its cancel and
        /// the page's event handling act on one device.
        /// </summary>
        void InitSubpageInstance()
        {
            _acqPage.Instance = _instance;
            _caliEx2Page.Instance = _instance;
            _detCfgPage.Instance = _instance;
            _sdkCfgPage.Instance = _instance;
            xExposeWnd.Instance = _instance;
        }
        /// <summary>
        /// Shared target for sub-page messages, adding them to the same combo as SDK events.
        /// </summary>
        public void AddSdkInfo(string info)
        {
            CallbackEventMsg.AddSdkInfo(info);
        }


        /// <summary>
        /// Reverses the constructor's window and acquisition-page hookups, closes the sub-pages,
        /// and drops the callback subscription and the three monitor references from
        /// InitSubPageParam. It then clears the status-bar bindings. Resetting bInited lets
        /// InitSubPageParam run again later.
        /// </summary>
        public void ClosePage()
        {
            xExposeWnd.CancelHandler -= OnCancelExpWindow;
            _acqPage.StartExposeWindow -= ShowExpWindow;
            _acqPage.StopExposeWindow -= CloseExpWindow;

            foreach (UIElement page in PageList)
            {
                IDetSubPage daPage = page as IDetSubPage;
                // Unlike Release, this loop skips elements that are not sub-pages instead of
                // calling through a null reference.
                if (daPage != null)
                {
                    daPage.OnClose();
                }
            }
            if (Instance != null)
            {
                Instance.UnSubscribeCBEvent(OnSdkCallback);

                Instance.AttrChangingMonitor.ReleaseRef(5002);
                Instance.AttrChangingMonitor.ReleaseRef(5017);
                Instance.AttrChangingMonitor.ReleaseRef(5006);
            }             
            bInited = false;
            SdkEventHandler = null;

            BindingOperations.ClearAllBindings(_txtSN);
            BindingOperations.ClearAllBindings(_txtState);
            BindingOperations.ClearAllBindings(_txtTask);
            BindingOperations.ClearAllBindings(_txtTemperature);
            
        }

        public bool IsInAcquireMode()
        {
            return false;
        }

        /// <summary>
        /// Tip messages are dropped when no ShowToolTip handler is set.
        /// </summary>
        private void ShowTipMessage(string info)
        {
            if (ShowToolTip != null)
            {
                ShowToolTip(info);
            }
        }

        /// <summary>
        /// Forwards a location change to the acquisition page's image view, and does nothing if
        /// that page is absent.
        /// </summary>
        public void OnLocationChanged()
        {
            if (_acqPage == null)
                return;
            _acqPage.ImageViewCtrl.OnLocationChanged();
        }
    }
}
