/*
 * Runs scripted detector test cases read from TestCaseScript.xml and writes their timing to a
 * dated log in the detector's work directory. LoadFileList fills the combo box, and LoadTestStep
 * turns the chosen TestCase element into a table of steps. Run may first send a sleep or wakeup
 * pre-command, and then DoRunTestCase starts at the first step. DoLoadNextExecuItem sends one
 * step's command. Later steps are loaded by the 20 ms OnTimer once a sleep confirmation sets
 * m_nExecuItemClock, by the cycle timer, or straight after a record-info step. SDK callbacks are
 * queued to the UI thread by OnSdkCallback and handled in ProcessEvent, which records timestamps,
 * logs images and completes the pre-command handshake.
 */
using System;
using System.Windows;
using System.Xml;
using System.Windows.Controls;
using System.Runtime.InteropServices;
using System.Xml.XPath;

namespace iDetector.PopupWnds
{
    public partial class AutoTestCaseWnd : Window
    {
        /// <summary>
        /// Compared with Prop_Attr_Battery_Remaining after each step command is sent. When the
        /// return is not busy and the remaining battery is at or below 10, m_nContiSendFailed is
        /// counted up.
        /// </summary>
        public const Int32 BATTERY_LIMIT = 10;

        private XmlDocument m_XmlDoc = new XmlDocument();
        /// <summary>
        /// Step table for the chosen case. It has 50 slots, and only the first m_nCrntExecuItemNum
        /// hold steps loaded by LoadTestStep.
        /// </summary>
        private EXECUITEM[] m_CrntExecuItem = new EXECUITEM[50];
        private Detector Instance;
        private String m_strXMLContents;
        /// <summary>
        /// Combo box position of the chosen case. The TestCase looked up in the XML has an index
        /// one higher, and the start marker in the log shows that higher number.
        /// </summary>
        private Int32 m_crntStepIndex;
        /// <summary>
        /// Seconds between restarts of the whole step list. A value of 0 means the steps wrap
        /// around endlessly and the cycle timer is not used.
        /// </summary>
        private Int32 m_nCrntCycle;
        private String m_strCrntPreCmd;
        private EXECUCMD m_PreCmd;
        private Int32 m_nCrntExecuItemNum;
        /// <summary>
        /// Index of the step sent last. It is -1 just before a run or a cycle restart, so the next
        /// load lands on step 0.
        /// </summary>
        private Int32 m_nCrntExecuItemPtr;
        /// <summary>
        /// Starts at 99, so a first progress reading below it counts as a drop and marks the start
        /// of a new image transfer.
        /// </summary>
        private Int32 m_nLastImageTransProgres = 99;
        /// <summary>
        /// Fires every 20 ms for the life of the window and runs OnTimer.
        /// </summary>
        private UITimer m_nTimer;
        /// <summary>
        /// Started only while a case with a cycle is running. Its interval is reset to the cycle in
        /// seconds before each start.
        /// </summary>
        private UITimer m_nTestCaseTimer;
        /// <summary>
        /// Time at which OnTimer loads the next step. It becomes MaxValue once it has fired, and
        /// only the sleep confirmation in ProcessEvent sets a real time.
        /// </summary>
        private DateTime m_nExecuItemClock;
        private Boolean m_bRunning;
        /// <summary>
        /// Pre-command handshake: 0 idle, 1 pre-command sent from Run, 2 confirmed by its callback.
        /// </summary>
        private Int32 m_nInitRunning;

        private DateTime m_nImageAcqCmdSendTime;
        private DateTime m_nExpProhibitTime;
        private DateTime m_nExpEnableTime;
        private DateTime m_nImageAcquisitionBegin;
        private DateTime m_nFirstPacketRecvTime;
        private DateTime m_nLastPacketRecvTime;
        private Int32 m_nSleep2WakeupTimes;
        private Int32 m_nWakeup2SleepTimes;
        private Int32 m_nSwitchFilureTimes;

        private DateTime m_nSleepStartTime;
        private DateTime m_nSleepEndTime;
        private DateTime m_nWakeupStartTime;
        private DateTime m_nWakeupEndTime;

        private FPDSTATE m_staLast;
        private FPDSTATE m_staNext;
        private FPDSTATE m_staNow;

        /// <summary>
        /// A deadline rather than a count: the send time plus the step's timeout in milliseconds.
        /// </summary>
        private DateTime m_nTimeoutCnt;
        private Int64 m_nLoopTimes;
        private Int32 m_nFpdBusyCnt;
        private Int32 m_nContiSendFailed = 0;

        private Int32 m_nCrntFrameCount;

        Int32 m_nFpdImageLoss = 0;
        Int32 m_nContiCmdSendFailed = 0;

        /// <summary>
        /// Command code sent last. Completion events are matched against it through nParam1.
        /// </summary>
        public Int32 m_cmdInvoked;
        public CMDSTATE m_cmdState;

        System.IO.TextWriter m_TxtLog;

        public AutoTestCaseWnd(Detector instance)
        {
            this.Instance = instance;
            // Set before InitializeComponent, whose Initialized handler subscribes to the SDK.
            this.SdkEventHandler = new SdkCallbackEventHandler_WithImgParam(ProcessEvent);

            this.InitializeComponent();

            this.ShowInTaskbar = false;
            this.Owner = Application.Current.MainWindow;

            // The date is in the file name, so all runs of one day append to one file. The writer
            // is opened in append mode with ASCII encoding and is closed in Window_Closed.
            String dir = this.Instance.Prop_Attr_WorkDir;
            String file = DateTime.Now.ToString("yyyyMMdd") + " TestCase.log";
            String path = dir + "\\";
            Utility.CreateDirectory(path);
            this.m_TxtLog = new System.IO.StreamWriter(path + file, true, System.Text.Encoding.ASCII);

            // Only the 20 ms timer starts here. It runs even when idle because it also finishes
            // the pre-command handshake.
            this.m_nTimer = new UITimer(20, OnTimer);
            this.m_nTestCaseTimer = new UITimer(1000, OnTestCaseTimer);

            this.m_nTimer.Start();
        }

        private event SdkCallbackEventHandler_WithImgParam SdkEventHandler;

 
        private void Window_Initialized(object sender, EventArgs e)
        {
            // OnSdkCallback queues every callback to this window's Dispatcher, so ProcessEvent and
            // the state it changes stay on the UI thread.
            this.Instance.SubscribeCBEvent(new SdkCallbackEventHandler(OnSdkCallback));

            this.LoadFileList();

            this.btnStop.IsEnabled = false;
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            // Stop is enabled exactly while a run is active, so closing ends the run and writes
            // the end marker before the log is closed.
            if (this.btnStop.IsEnabled)
            {
                this.StopButton_Click(null, null);
            }
            // The cycle timer was stopped by StopButton_Click, so only the 20 ms timer is left to
            // stop here.
            this.m_nTimer.Stop();

            // A new delegate for the same method and target compares equal to the one that was
            // subscribed.
            this.Instance.UnSubscribeCBEvent(new SdkCallbackEventHandler(OnSdkCallback));
            this.m_TxtLog.Close();
            this.m_TxtLog.Dispose();
        }

        private void ComboBox_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Selecting a case reloads its steps, cycle and pre-command. The combo box is disabled
            // during a run, so the step table does not change while a run is going.
            this.m_crntStepIndex = this.cboTestCase.SelectedIndex;
            this.LoadTestStep(this.m_crntStepIndex);

            
        }

        private void RunButton_Click(object sender, RoutedEventArgs e)
        {
            this.cboTestCase.IsEnabled = false;
            this.btnRun.IsEnabled = false;
            this.btnStop.IsEnabled = true;

            // The detector state is read once, here. m_staNow is assigned nowhere else in this
            // window, so it keeps the state it had at Run.
            switch ((Enm_DetectorState)(this.Instance.Prop_Attr_State))
            {
                case Enm_DetectorState.DS_SLEEP:
                    m_staNow = FPDSTATE.STA_SLEEP;
                    break;
                case Enm_DetectorState.DS_OPERATION:
                    m_staNow = FPDSTATE.STA_OPERATION;
                    break;
                case Enm_DetectorState.DS_WAKEUP:
                    m_staNow = FPDSTATE.STA_WAKEUP;
                    break;
                case Enm_DetectorState.DS_OFFLINE:
                default:
                    m_staNow = FPDSTATE.STA_OFFLINE;
                    break;
            }
            // The pre-command is sent only when the detector is not already in the target state.
            // For example, precmd "sleep" with the detector in DS_OPERATION sends sleep and waits,
            // while with it in DS_SLEEP the test starts at once.
            switch (m_PreCmd) 
            {
                case EXECUCMD.WZD_SLEEP:
                    if (m_staNow != FPDSTATE.STA_SLEEP)
                    {
                        this.m_nInitRunning = 1;
                        m_staNext = FPDSTATE.STA_SLEEP;
                        // The sleep or wakeup callback advances m_nInitRunning to 2, and the test
                        // then starts from OnTimer.
                        InstanceInvoke(CECommand.CE_CMD_F_SLEEP);
                        break;
                    }
                    DoRunTestCase();
                    break;
                case EXECUCMD.WZD_WAKEUP:
                    if (m_staNow != FPDSTATE.STA_WAKEUP)
                    {
                        this.m_nInitRunning = 1;
                        m_staNext = FPDSTATE.STA_WAKEUP;
                        InstanceInvoke(CECommand.CE_CMD_F_WAKEUP);
                        break;
                    }
                    DoRunTestCase();
                    break;
                default:
                    DoRunTestCase();
                    break;
            }

            
        }

        private void StopButton_Click(object sender, RoutedEventArgs e)
        {
            SetMessageInfo("====Test_End====");
            this.m_bRunning = false;
            m_nTestCaseTimer.Stop();
            this.cboTestCase.IsEnabled = true;
            this.btnRun.IsEnabled = true;
            this.btnStop.IsEnabled = false;
        }

        private Int32 InstanceInvoke(Int32 cmd)
        {
            // The command is recorded before the call, so its completion event can be matched in
            // ProcessEvent.
            this.m_cmdInvoked = cmd;
            Int32 nRet = this.Instance.Invoke(cmd);

            // A busy return maps to Proc_Called. Any value other than success or busy maps to
            // Proc_Failed. Unlike the direct Invoke calls in DoLoadNextExecuItem, this wrapper
            // also updates m_cmdState.
            if (nRet == (int)Activity_RetVal.RET_SUCCEED)
            {
                this.m_cmdState = CMDSTATE.Proc_Succeed;
            }
            else if (nRet == (int)Activity_RetVal.RET_ACTIVITY_BUSY)
            {
                this.m_cmdState = CMDSTATE.Proc_Called;
            }
            else
            {
                this.m_cmdState = CMDSTATE.Proc_Failed;
            }

            return nRet;
        }

        private void LoadFileList()
        {
            // The script is read from the application's base directory, not from the detector work
            // directory.
            String filePath = System.AppDomain.CurrentDomain.BaseDirectory + @"TestCaseScript.xml";
            // With no resolver, the document does not fetch external DTDs or entities while
            // loading.
            this.m_XmlDoc.XmlResolver = null;
            this.m_XmlDoc.Load(filePath);

            XmlNode scriptNode = this.m_XmlDoc.SelectSingleNode("/TestCaseScript");
            if (scriptNode==null)
            {
                MessageBox.Show("XML file ERROR!");
                return;
            }
            // Every child of the root is read as a test case and needs index and name attributes.
            // The combo box keeps list position, and LoadTestStep looks up position plus one, so
            // the cases are expected to be indexed 1, 2, 3 in document order.
            for (XmlNode caseNode = scriptNode.FirstChild; caseNode != null;caseNode= caseNode.NextSibling)
            {
                int index = Convert.ToInt32(caseNode.Attributes.GetNamedItem("index").Value);
                String name = caseNode.Attributes.GetNamedItem("name").Value;

                this.cboTestCase.Items.Add(String.Format("{0} - {1}",index,name));
            }

            this.cboTestCase.SelectedIndex = 0;
            this.LoadTestStep(0);
        }

        private void LoadTestStep(Int32 index)
        {
            XPathNavigator nav = this.m_XmlDoc.CreateNavigator();
            // Combo position 0 selects TestCase index="1". Only the first match is used.
            XPathNodeIterator Item = nav.Select(String.Format("/TestCaseScript/TestCase[@index={0}]",index+1));

            if (Item.MoveNext())
            {
                if (!string.IsNullOrEmpty(Item.Current.GetAttribute("name", "")))
                {
                    String strScriptName = Item.Current.GetAttribute("name", "");
                }

                if (!string.IsNullOrEmpty(Item.Current.GetAttribute("cycle", "")))
                {
                    // Attributes that are missing fall back to no cycle and no precmd.
                    m_nCrntCycle = Convert.ToInt32(Item.Current.GetAttribute("cycle", ""));
                }
                else
                {
                    m_nCrntCycle = 0;
                }
                // Any precmd value other than sleep or wakeup becomes empty, so Run starts the
                // steps directly.
                if (!string.IsNullOrEmpty(Item.Current.GetAttribute("precmd", "")))
                {
                    m_strCrntPreCmd = Item.Current.GetAttribute("precmd", "");
                    switch (m_strCrntPreCmd)
                    {
                        case "sleep":
                            m_PreCmd = EXECUCMD.WZD_SLEEP;
                            break;
                        case "wakeup":
                            m_PreCmd = EXECUCMD.WZD_WAKEUP;
                            break;
                        default:
                            m_PreCmd = EXECUCMD.WZD_EMPTY;
                            break;
                    }
                }
                else
                {
                    m_PreCmd = EXECUCMD.WZD_EMPTY;
                }

                // Steps are rebuilt from slot 0. Old slots beyond the new count are never reached,
                // because the pointer wraps at m_nCrntExecuItemNum.
                m_nCrntExecuItemNum = 0;

                Item = Item.Current.SelectChildren(XPathNodeType.Element);

                while (Item.MoveNext())
                {
                    // The slot is cleared first, so a cycle or param the element omits reads as 0
                    // or empty instead of the previous case's value.
                    ClearExecuItem(m_nCrntExecuItemNum);

                    // An unknown cmd becomes WZD_EMPTY. uartsend, _judge_image and writeram are
                    // recognised here, but DoLoadNextExecuItem sends nothing for them.
                    switch (Item.Current.GetAttribute("cmd", ""))
                    {
                        case "wakeup":
                            m_CrntExecuItem[m_nCrntExecuItemNum].cmd = EXECUCMD.WZD_WAKEUP;
                            break;
                        case "sleep":
                            m_CrntExecuItem[m_nCrntExecuItemNum].cmd = EXECUCMD.WZD_SLEEP;
                            break;
                        case "prepcap":
                            m_CrntExecuItem[m_nCrntExecuItemNum].cmd = EXECUCMD.WZD_PREPCAP;
                            break;
                        case "acq2":
                            m_CrntExecuItem[m_nCrntExecuItemNum].cmd = EXECUCMD.WZD_ACQ2;
                            break;
                        case "_rec_info":
                            m_CrntExecuItem[m_nCrntExecuItemNum].cmd = EXECUCMD.WZD_REC_INFO;
                            break;
                        case "uartsend":
                            m_CrntExecuItem[m_nCrntExecuItemNum].cmd = EXECUCMD.WZD_UART_SEND;
                            break;
                        case "_judge_image":
                            m_CrntExecuItem[m_nCrntExecuItemNum].cmd = EXECUCMD.WZD_JUDGE_IMG;
                            break;
                        case "writeram":
                            m_CrntExecuItem[m_nCrntExecuItemNum].cmd = EXECUCMD.WZD_WRITE_RAM;
                            break;
                        case "startacq":
                            m_CrntExecuItem[m_nCrntExecuItemNum].cmd = EXECUCMD.WZD_STARTACQ;
                            break;
                        default:
                            m_CrntExecuItem[m_nCrntExecuItemNum].cmd = EXECUCMD.WZD_EMPTY;
                            break;
                    }

                    // A step's cycle in seconds is read only by the sleep confirmation, to space
                    // out the next step.
                    if (!string.IsNullOrEmpty(Item.Current.GetAttribute("cycle", "")))
                    {
                        m_CrntExecuItem[m_nCrntExecuItemNum].cycle = Convert.ToInt32(Item.Current.GetAttribute("cycle", ""));
                    }
                    // Timeout in milliseconds. OnTimer checks the state switch only for steps
                    // whose timeout is above 0.
                    if (!string.IsNullOrEmpty(Item.Current.GetAttribute("timeout", "")))
                    {
                        m_CrntExecuItem[m_nCrntExecuItemNum].timeout = Convert.ToInt32(Item.Current.GetAttribute("timeout", ""));
                    }
                    else
                    {
                        m_CrntExecuItem[m_nCrntExecuItemNum].timeout = 0;
                    }
                    if (!string.IsNullOrEmpty(Item.Current.GetAttribute("param", "")))
                    {
                        m_CrntExecuItem[m_nCrntExecuItemNum].cmdparam = Item.Current.GetAttribute("param", "");
                    }

                    m_nCrntExecuItemNum++;
                }


                // DoRunTestCase sets the pointer to -1 again before the first load.
                this.m_nCrntExecuItemPtr = 0;

                this.txtHint.Text = String.Format("Total step: {0}",m_nCrntExecuItemNum);
            }
            else
            {
                // No TestCase has that index. The steps, cycle and pre-command from the earlier
                // selection stay loaded.
                MessageBox.Show("NULL");
            }
        }

        private void ClearExecuItem(Int32 index)
        {
            m_CrntExecuItem[index].cmd = EXECUCMD.WZD_EMPTY;
            m_CrntExecuItem[index].cmdparam = "";
            m_CrntExecuItem[index].cycle = 0;
            m_CrntExecuItem[index].timeout = 0;
        }

        private void SetMessageInfo(String message)
        {
            // Each line gets a millisecond timestamp and is flushed at once, so the file stays
            // current while a run is going.
            this.m_TxtLog.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff \t") + message);
            this.m_TxtLog.Flush();
        }

        private void DoRunTestCase()
        {
            this.SetMessageInfo(String.Format("\n====Test_Start (Test_Case_{0})====", this.m_crntStepIndex + 1));

            // With a cycle, the timer restarts the list from step 0 every m_nCrntCycle seconds.
            // For example, cycle 30 restarts it every 30 s. Without a cycle, DoLoadNextExecuItem
            // wraps around by itself.
            if (this.m_nCrntCycle > 0) 
            {
                m_nTestCaseTimer.SetIntervalSeconds(m_nCrntCycle);
                m_nTestCaseTimer.Start();
            }
            

            m_nLoopTimes = 0;
            this.m_nSwitchFilureTimes = 0;
            m_staLast = m_staNow;
            // The pointer is -1, so the first load wraps to step 0 and counts round 1.
            m_nCrntExecuItemPtr = -1; 
            m_bRunning = true;
            this.m_nFpdBusyCnt = 0;
            this.m_nContiSendFailed = 0;
            this.m_nCrntFrameCount = 0;
            this.m_nFpdImageLoss = 0;
            this.m_nContiCmdSendFailed = 0;
            DoLoadNextExecuItem();
        }

        private void DoLoadNextExecuItem()
        {
            // With a cycle, the list halts after its last step until OnTestCaseTimer resets the
            // pointer. For example, with 3 steps and the pointer at 2, the method returns without
            // sending anything.
            if (m_nCrntCycle > 0)
            {
                if (m_nCrntExecuItemPtr == m_nCrntExecuItemNum - 1)
                {//最后一项执行完毕
                    return;
                }
            }
            // Without a cycle, the pointer wraps. With 3 steps, pointer 2 becomes (2+1)%3 = 0 and
            // the round count goes up. The modulo needs at least one loaded step.
            m_nCrntExecuItemPtr = (m_nCrntExecuItemPtr + 1) % m_nCrntExecuItemNum;
            if (m_nCrntExecuItemPtr == 0)
                m_nLoopTimes++;

            this.txtHint.Text = String.Format("Round: {0}, Step: {1}/{2}", m_nLoopTimes, m_nCrntExecuItemPtr + 1, m_nCrntExecuItemNum);

            this.m_staLast = m_staNow;

            Int32 ret = 0;
            switch (this.m_CrntExecuItem[this.m_nCrntExecuItemPtr].cmd)
            {
                case EXECUCMD.WZD_ACQ2:
                    // The 100 ms pause blocks the UI thread, so the 20 ms timer and queued
                    // callbacks wait for it too.
                    System.Threading.Thread.Sleep(100);
                    this.SetMessageInfo("FD_Acquisition2_Start");
                    this.m_nImageAcqCmdSendTime = DateTime.Now;
                    // m_cmdInvoked is set directly instead of through InstanceInvoke, so these
                    // sends leave m_cmdState unchanged.
                    this.m_cmdInvoked = CECommand.CE_CMD_F_IMAGE_ACQUISITION_2;
                    ret = this.Instance.Invoke(CECommand.CE_CMD_F_IMAGE_ACQUISITION_2);
                    // A busy return is the only case that clears the failure and loss counters.
                    // Other returns add to m_nContiSendFailed only when the battery is at or below
                    // BATTERY_LIMIT.
                    if (ret == (int)Activity_RetVal.RET_ACTIVITY_BUSY)
                    {
                        m_nFpdBusyCnt = 0;
                        m_nContiSendFailed = 0;
                        m_nFpdImageLoss = 0;
                        m_nContiCmdSendFailed = 0;
                    }
                    else if (this.Instance.Prop_Attr_Battery_Remaining <= BATTERY_LIMIT)
                    {
                        m_nContiSendFailed++;
                    }

                    break;
                // Same pattern as acq2, but sends CE_CMD_F_IMAGE_ACQUISITION.
                case EXECUCMD.WZD_PREPCAP:
                    System.Threading.Thread.Sleep(100);
                    this.SetMessageInfo("FD_Acquisition_Start");
                    this.m_nImageAcqCmdSendTime = DateTime.Now;
                    this.m_cmdInvoked = CECommand.CE_CMD_F_IMAGE_ACQUISITION;
                    ret = this.Instance.Invoke(CECommand.CE_CMD_F_IMAGE_ACQUISITION);
                    if (ret == (int)Activity_RetVal.RET_ACTIVITY_BUSY)
                    {
                        m_nFpdBusyCnt = 0;
                        m_nContiSendFailed = 0;
                        m_nFpdImageLoss = 0;
                        m_nContiCmdSendFailed = 0;
                    }
                    else if (this.Instance.Prop_Attr_Battery_Remaining <= BATTERY_LIMIT)
                    {
                        m_nContiSendFailed++;
                    }

                    break;
                // Same pattern, but sends CE_CMD_F_FLUORO_ACQ.
                case EXECUCMD.WZD_STARTACQ:
                    System.Threading.Thread.Sleep(100);
                    this.SetMessageInfo("FD_StartAcq_Start");
                    this.m_nImageAcqCmdSendTime = DateTime.Now;
                    this.m_cmdInvoked = CECommand.CE_CMD_F_FLUORO_ACQ;
                    ret = this.Instance.Invoke(CECommand.CE_CMD_F_FLUORO_ACQ);
                    if (ret == (int)Activity_RetVal.RET_ACTIVITY_BUSY)
                    {
                        m_nFpdBusyCnt = 0;
                        m_nContiSendFailed = 0;
                        m_nFpdImageLoss = 0;
                        m_nContiCmdSendFailed = 0;
                    }
                    else if (this.Instance.Prop_Attr_Battery_Remaining <= BATTERY_LIMIT)
                    {
                        m_nContiSendFailed++;
                    }
                    break;
                case EXECUCMD.WZD_SLEEP:
                    System.Threading.Thread.Sleep(100);
                    this.SetMessageInfo("FD_Sleep_Start");
                    this.m_nSleepStartTime = DateTime.Now;
                    this.m_cmdInvoked = CECommand.CE_CMD_F_SLEEP;
                    ret = this.Instance.Invoke(CECommand.CE_CMD_F_SLEEP);
                    // After a busy return the sleep is expected to finish later, so the target
                    // state is kept for the timeout check in OnTimer. Otherwise the end time is
                    // taken at once.
                    if (ret == (int)Activity_RetVal.RET_ACTIVITY_BUSY)
                    {
                        m_staNext = FPDSTATE.STA_SLEEP;
                        m_nFpdBusyCnt = 0;
                        m_nContiSendFailed = 0;
                        m_nFpdImageLoss = 0;
                        m_nContiCmdSendFailed = 0;
                    }
                    else
                    {
                        this.m_nSleepEndTime = DateTime.Now;
                        if (this.Instance.Prop_Attr_Battery_Remaining <= BATTERY_LIMIT)
                        {
                            m_nContiSendFailed++;
                        }
                    }
                    
                    break;
                case EXECUCMD.WZD_WAKEUP:
                    System.Threading.Thread.Sleep(100);
                    this.SetMessageInfo("FD_Wakeup_Start");
                    this.m_nWakeupStartTime = DateTime.Now;
                    this.m_cmdInvoked = CECommand.CE_CMD_F_WAKEUP;
                    ret = this.Instance.Invoke(CECommand.CE_CMD_F_WAKEUP);
                    // m_nWakeupEndTime is later replaced by the wakeup confirmation. The next
                    // sleep confirmation uses it to shorten the delay before the following step.
                    if (ret == (int)Activity_RetVal.RET_ACTIVITY_BUSY)
                    {
                        m_staNext = FPDSTATE.STA_WAKEUP;
                        m_nFpdBusyCnt = 0;
                        m_nContiSendFailed = 0;
                        m_nFpdImageLoss = 0;
                        m_nContiCmdSendFailed = 0;
                    }
                    else
                    {
                        this.m_nWakeupEndTime = DateTime.Now;
                        if (this.Instance.Prop_Attr_Battery_Remaining <= BATTERY_LIMIT)
                        {
                            m_nContiSendFailed++;
                        }
                    }
                    break;
                case EXECUCMD.WZD_REC_INFO:
                    // Same record as the one written after each image. A network interface value
                    // of 2 is shown as WiFi.
                    this.SetMessageInfo(String.Format("Battery Capacity: {0}-{1}, Net Mode: {2} , WiFi Link Quality: {3} (ESSID: {4}) , Signal Intensity: {5}",
                        this.Instance.Prop_Attr_Battery_Remaining.ToString(),
                        this.Instance.Prop_Attr_Battery_ChargingStatus.ToString(),
                        this.Instance.Prop_Attr_NetworkInterface == 2 ? "WiFi" : "Other",
                        this.Instance.Prop_Attr_WifiStatu_WorkingLinkQuality,
                        this.Instance.Prop_Attr_WifiStatu_LinkedAP,
                        this.Instance.Prop_Attr_WifiStatu_WorkingSignalIntensity
                        ));

                    // This step sends no command, so the next step is loaded at once by recursion.
                    // The deadline set after the switch then uses the step that the recursive call
                    // loaded.
                    if (this.m_bRunning)
                    {
                        this.DoLoadNextExecuItem();
                    }
                    break;
                // The step sends nothing and stays current until a sleep confirmation, the cycle
                // timer or a record-info step loads the next one.
                default:
                    break;
            }
            // A timeout of 0 gives a deadline of now, which OnTimer ignores.
            m_nTimeoutCnt = DateTime.Now.AddMilliseconds(this.m_CrntExecuItem[this.m_nCrntExecuItemPtr].timeout);
        }

        private void OnTimer()
        {
            // A rise in progress marks the latest packet, and a fall marks a new transfer. For
            // example, a reading of 100 followed by 3 resets the first-packet time.
            if (this.Instance.Prop_Attr_ImageTransProgress > this.m_nLastImageTransProgres)
            {
                this.m_nLastPacketRecvTime = DateTime.Now;
            }else if(this.Instance.Prop_Attr_ImageTransProgress < this.m_nLastImageTransProgres)
            {
                this.m_nFirstPacketRecvTime = DateTime.Now;
            }
            this.m_nLastImageTransProgres = this.Instance.Prop_Attr_ImageTransProgress;

            // m_nInitRunning works as a small handshake. A value of 1 means a pre-command was sent
            // from Run. A value of 2 means the sleep or wakeup callback confirmed it. When the value is 2,
            // the test starts here on the UI timer and the flag goes back to 0.
            if (this.m_nInitRunning == 2)
            {
                this.m_nInitRunning = 0;
                this.DoRunTestCase();
            }
            else
            {
                // The count grows on every 20 ms tick that is past the deadline while m_staNow
                // differs from m_staNext. A 1 s overrun therefore adds about 50.
                if(this.m_CrntExecuItem[this.m_nCrntExecuItemPtr].timeout > 0)
                {
                    TimeSpan span = DateTime.Now - this.m_nTimeoutCnt;
                   
                    if (span.TotalMilliseconds >= 0 &&
                        this.m_staNow != this.m_staNext)
                    {
                        m_nSwitchFilureTimes++;
                    }
                    
                }
                // The clock starts at DateTime's default minimum, so the first tick passes and
                // sets MaxValue. After that it fires once for each time a sleep confirmation
                // schedules it, and a pending step is dropped if the run has stopped.
                if ((DateTime.Now - m_nExecuItemClock).TotalMilliseconds > 0)
                {
                    if (this.m_bRunning)
                    {
                        this.DoLoadNextExecuItem();
                    }

                    this.m_nExecuItemClock = DateTime.MaxValue;
                }
            }
        }

        private void OnTestCaseTimer()
        {
            // Each tick, every m_nCrntCycle seconds, restarts the list from step 0 and counts a
            // new round, whether or not the previous round reached its last step.
            this.m_nCrntExecuItemPtr = -1;
            if (this.m_bRunning)
            {
                this.DoLoadNextExecuItem();
            }
        }

        public void OnSdkCallback(Detector sender, Int32 nEventID, Int32 nEventLevel, String strMsg, Int32 nParam1, Int32 nParam2, Int32 nPtrParamLen, IntPtr pParam)
        {
            switch(nEventID)
            {
                case EventNotify.FPD_ImageReady:
                case EventNotify.FPD_ImageGainCorrected:
                case EventNotify.FPD_ImageReadyPreview:
                    {
                        // The image structure is copied out of pParam here, because the handler
                        // runs later through BeginInvoke and receives managed data instead of the
                        // pointer.
                        TelmeNiaImage info = (TelmeNiaImage)Marshal.PtrToStructure(pParam, typeof(TelmeNiaImage));
                        TelmeNiaImageData data = new TelmeNiaImageData(ref info);
                        this.Dispatcher.BeginInvoke(this.SdkEventHandler, sender, nEventID, nEventLevel, strMsg, nParam1, nParam2, nPtrParamLen, data);
                        break;
                    }
                default:
                    // Other events are queued with no image data.
                    this.Dispatcher.BeginInvoke(this.SdkEventHandler, sender, nEventID, nEventLevel, strMsg, nParam1, nParam2, nPtrParamLen, null);
                    break;
            }
        }

        /// <summary>
        /// Runs on the UI thread in the order that OnSdkCallback queued the events.
        /// </summary>
        private void ProcessEvent(Detector sender,
            Int32 nEventID,
            Int32 nEventLevel,
            String strMsg,
            Int32 nParam1,
            Int32 nParam2,
            Int32 nPtrParamLen,
            Object pParam)
        {
            switch (nEventID)
            {
                case EventNotify.FPD_ReadDataExpProhibit:
                    {
                        this.m_nExpProhibitTime = DateTime.Now;
                    }
                    break;
                case EventNotify.FPD_ReadDataExpEnable:
                    {
                        this.m_nExpEnableTime = DateTime.Now;
                    }
                    break;
                case EventNotify.FPD_ImageAcquisitionBegin:
                    {
                        this.m_nImageAcquisitionBegin = DateTime.Now;
                        // The first-packet time is also reset here, so transmission time counts
                        // from acquisition begin when OnTimer saw no drop in progress.
                        this.m_nFirstPacketRecvTime = DateTime.Now;
                    }
                    break;
                case EventNotify.FPD_ImageReadyPreview:
                    {
                        if (this.m_bRunning)
                        {
                            // Both packet times come from polling progress every 20 ms in OnTimer,
                            // so the measured time has roughly that resolution.
                            this.SetMessageInfo(String.Format("FD_Acquisition_Preview, Transmission Time: {0}", this.m_nLastPacketRecvTime - this.m_nFirstPacketRecvTime));
                        }
                    }
                    break;
                case EventNotify.FPD_ImageReady:
                    {
                        if (this.m_bRunning)
                        {
                            // The frame count is reset at each DoRunTestCase, so the image number
                            // counts from the start of the current run.
                            m_nCrntFrameCount++;
                            this.SetMessageInfo(String.Format("FD_Acquisition_End: Image {0}, Transmission Time: {1}, Acquisition Time: {2}",
                                m_nCrntFrameCount,
                                this.m_nLastPacketRecvTime - this.m_nFirstPacketRecvTime,
                                this.m_nLastPacketRecvTime - this.m_nImageAcquisitionBegin));
                            this.SetMessageInfo(String.Format("Battery Capacity: {0}-{1}, Net Mode: {2} , WiFi Link Quality: {3} (ESSID: {4}) , Signal Intensity: {5}",
                                this.Instance.Prop_Attr_Battery_Remaining.ToString(),
                                this.Instance.Prop_Attr_Battery_ChargingStatus.ToString(),
                                this.Instance.Prop_Attr_NetworkInterface == 2 ? "WiFi" : "Other",
                                this.Instance.Prop_Attr_WifiStatu_WorkingLinkQuality,
                                this.Instance.Prop_Attr_WifiStatu_LinkedAP,
                                this.Instance.Prop_Attr_WifiStatu_WorkingSignalIntensity
                                ));
                        }
                    }
                    break;
                case CECommand.CE_CMD_F_SLEEP:
                    {
                        // The event ID equals the command code, and nParam1 names the command that
                        // finished. A completion for any other command is ignored.
                        if (m_cmdInvoked == nParam1)
                        {
                            // During the handshake the confirmation only moves the flag to 2.
                            // OnTimer then starts the test, and no step clock is set.
                            if (this.m_nInitRunning == 1)
                            {
                                this.m_nInitRunning = 2;
                            }
                            else
                            {
                                this.m_cmdState = CMDSTATE.Proc_Succeed;
                                if (m_CrntExecuItem[m_nCrntExecuItemPtr].cycle > 0)
                                {
                                    // The whole time elapsed since wakeup ended is subtracted. For
                                    // example, 3.2 s after wakeup with cycle 20 gives 20000 - 3200 =
                                    // 16800. The result is never allowed below 10 s.
                                    Int32 dis = (Int32)(m_CrntExecuItem[m_nCrntExecuItemPtr].cycle * 1000 - (DateTime.Now - this.m_nWakeupEndTime).TotalMilliseconds);
                                    if (dis > 10 * 1000)
                                    {
                                        this.m_nExecuItemClock = DateTime.Now.AddMilliseconds(dis);
                                    }
                                    else
                                    {
                                        this.m_nExecuItemClock = DateTime.Now.AddMilliseconds(10 * 1000);
                                    }
                                }
                                else if (m_nCrntExecuItemPtr < m_nCrntExecuItemNum - 1)
                                {
                                    this.m_nExecuItemClock = DateTime.Now.AddMilliseconds(10 * 1000);
                                }
                            }
                        }
                    }
                    break;
                case CECommand.CE_CMD_F_WAKEUP:
                    {
                        // Matched the same way as sleep. The wakeup end time is kept so the next
                        // sleep confirmation can shorten the delay before the following step.
                        if (m_cmdInvoked == nParam1)
                        {
                            this.m_cmdState = CMDSTATE.Proc_Failed;
                            this.m_nWakeupEndTime = DateTime.Now;
                            if (this.m_nInitRunning == 1)
                            {
                                this.m_nInitRunning = 2;
                            }
                        }
                    }
                    break;
            }
        }
    }
}
