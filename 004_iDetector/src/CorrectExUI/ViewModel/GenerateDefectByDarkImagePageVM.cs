/*
 * Drives a WPF page that builds a defect map from dark frames. StartGeneration checks that the
 * current mode's defect template exists, sizes one buffer for the expected frames, switches the
 * detector to normal correction mode and asks the SDK to collect offset images. OnSdkCallback only
 * receives events after AddCallbackHandler. It drops the first two frames, copies the next
 * ExpectFrames frames into the buffer, then stops collection and hands the buffer to
 * GenerateDefect. GenerateDefect runs on the UI dispatcher, computes the defect data, writes it
 * into the existing template file and may offer to download that file to the detector. Success,
 * failure and cancellation reset the bound properties and clear bCorrectTemplating; the success,
 * failure and stop paths also put back the correction option saved at start.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Shapes;
using Microsoft.Win32;
using System.Runtime.InteropServices;
using iDetector;


namespace iDetector.CorrectExUI.ViewModel
{
    /// <summary>
    /// 暗场生成缺陷模版 ViewModel
    /// </summary>
    internal class GenerateDefectByDarkImagePageVM : NotifyObject
    {
        private const int TaskTimeOutSeconds = 30;  // 任务超时定时器
        private readonly string InitInfo = "Defect Map Generating...";
        private readonly string FinishedInfo = "Defect MAP Generated!";
        private readonly string FailedInfo = "Defect MAP generation Failed!";
        /// <summary>
        /// The cancel text is looked up in the string resources when the object is built, unlike
        /// the three fixed English messages above.
        /// </summary>
        private readonly string CancelInfo = StringResource.FindString("GenerateTemplateCancel");
        /// <summary>
        /// Orange hex value bound to the status text for warnings, cancellation and failure;
        /// preparation and success use NormalColor instead.
        /// </summary>
        private string WarningColor = "#EE7600";
        private string NormalColor = "";

        #region MVVM 属性 - 绑定到XAML

        private string generatingInfo;
        /// <summary>
        /// 生成状态信息文本
        /// </summary>
        public string GeneratingInfo
        {
            get { return generatingInfo; }
            // Like every property in this region, the setter raises PropertyChanged on each
            // assignment, even when the value does not change, so the XAML bindings refresh.
            set
            {
                this.generatingInfo = value;
                NotifyPropertyChanged("GeneratingInfo");
            }
        }

        /// <summary>
        /// StartProgressBarRoll animates the bar while ProgressBarVisibility shows or hides it, and
        /// the code sets them separately; for example, CancelGeneration stops the roll before it
        /// knows whether the stop succeeded.
        /// </summary>
        private bool startProgressBarRoll;
        /// <summary>
        /// 启动进度条滚动
        /// </summary>
        public bool StartProgressBarRoll
        {
            get { return startProgressBarRoll; }
            set
            {
                startProgressBarRoll = value;
                NotifyPropertyChanged("StartProgressBarRoll");
            }
        }

        private bool createButtonEnable;
        /// <summary>
        /// 创建按钮是否启用
        /// </summary>
        public bool CreateButtonEnable
        {
            get { return createButtonEnable; }
            set
            {
                createButtonEnable = value;
                NotifyPropertyChanged("CreateButtonEnable");
            }
        }

        private bool cancelButtonEnable;
        /// <summary>
        /// 取消按钮是否启用
        /// </summary>
        public bool CancelButtonEnable
        {
            get { return cancelButtonEnable; }
            set
            {
                cancelButtonEnable = value;
                NotifyPropertyChanged("CancelButtonEnable");
            }
        }

        private bool expectFrameEnable;
        /// <summary>
        /// 帧数输入框是否启用
        /// </summary>
        public bool ExpectFrameEnable
        {
            get { return expectFrameEnable; }
            set
            {
                expectFrameEnable = value;
                NotifyPropertyChanged("ExpectFrameEnable");
            }
        }

        private bool progressBarVisibility;
        /// <summary>
        /// 进度条可见性
        /// </summary>
        public bool ProgressBarVisibility
        {
            get { return progressBarVisibility; }
            set
            {
                progressBarVisibility = value;
                NotifyPropertyChanged("ProgressBarVisibility");
            }
        }

        private string offsetMessageColor;
        /// <summary>
        /// 状态信息颜色
        /// </summary>
        public string OffsetMessageColor
        {
            get { return offsetMessageColor; }
            set
            {
                offsetMessageColor = value;
                NotifyPropertyChanged("OffsetMessageColor");
            }
        }

        /// <summary>
        /// Read in StartGeneration to size the buffer and seed _LeftFrames, and read again in the
        /// image callback to compute each frame's offset, so a change during a run would misplace
        /// frames; ExpectFrameEnable turns the input off while a run is active.
        /// </summary>
        private int expectFrames;
        /// <summary>
        /// 期望帧数(绑定到TextBox)
        /// </summary>
        public int ExpectFrames
        {
            get { return expectFrames; }
            set
            {
                expectFrames = value;
                NotifyPropertyChanged("ExpectFrames");
            }
        }

        #endregion

        #region 构造函数

        /// <summary>
        /// Gives access to the detector, its invoke proxy and the shell used for messages and for
        /// the UI dispatcher.
        /// </summary>
        private DetectorInfo Instance;

        /// <summary>
        /// Starts idle: frame input and create button on, cancel off, bar hidden, no run flagged,
        /// 10 frames.
        /// </summary>
        public GenerateDefectByDarkImagePageVM(DetectorInfo instance)
        {
            Instance = instance;
            ButtonEnable(false);
            bCorrectTemplating = false;
            ProgressBarVisibility = false;
            ExpectFrames = 10;  // 默认帧数
        }

        #endregion

        #region 公开方法 - 供XAML命令调用

        /// <summary>
        /// 开始生成缺陷模板
        /// </summary>
        public void StartGeneration(bool bEnableSkip)
        {
            // Generation only updates an existing template, so without defect_WxH.dft in the
            // current subset folder it shows a message and returns before touching the UI or the
            // detector.
            if (!Utility.IsFileExisted(GetCurrentDefectFilePath()))
            {
                Instance.Shell.ShowMessage("defect template does not exist");
                return;
            }

            // 准备UI状态
            Prepare(bEnableSkip);
            // ButtonEnable(true) is the busy layout: frame input and create button off, cancel on.
            ButtonEnable(true);
            // The run flag is raised before the allocation, so GetCancelStatus already reports a
            // run in progress; the catch below clears it again through CancelGui.
            bCorrectTemplating = true;
            ProgressBarVisibility = true;

            // 初始化业务参数
            _IgrnoreFrames = 2;
            _LeftFrames = ExpectFrames;
            try
            {
                // One contiguous buffer holds all frames back to back: width*height*ExpectFrames
                // shorts. If allocation fails nothing is started: the page shows the failure and
                // leaves the generating state, with no correction context to restore yet.
                _DarkImageData = new short[Instance.Detector.Prop_Attr_Width * Instance.Detector.Prop_Attr_Height * ExpectFrames];
            }
            catch (Exception ex)
            {
                Log.Instance().Write("Alloc buffer failed,err:{0}", ex.Message);
                // CancelGui sets the orange cancel text and idle buttons, then the lines below
                // stop the roll and replace the text with the failure message.
                CancelGui();
                StartProgressBarRoll = false;
                GeneratingInfo = FailedInfo;
                return;
            }

            // 开始生成缺陷
            StartCrate();
        }

        /// <summary>
        /// 取消生成缺陷模板
        /// </summary>
        public void CancelGeneration()
        {
            // The roll stops first, even if the stop request below fails.
            StartProgressBarRoll = false;

            // Waits up to 2000 ms for the SDK to confirm that collection has stopped; on any other
            // result the run stays active with its busy buttons, and only the orange error text
            // changes.
            int ret = ExtendDetector.SyncInvoke(Instance.Detector, (int)SdkCallbackEventType.SdkCallbackEventStopCollectReady, 2000);
            if (ret != (int)SdkEventErrorCode.ErrorNone)
            {
                OffsetMessageColor = WarningColor;
                GeneratingInfo = "Abort failed ! Err=" + ErrorHelper.GetErrorDesp(ret);
                return;
            }
            // Only after a confirmed stop are the saved correction option put back and the page
            // reset to its cancelled look.
            PopbackContext();
            CancelGui();
        }

        #endregion

        #region 状态栏显示

        /// <summary>
        /// True from StartGeneration until a success, failure or cancel path clears it; the
        /// callback checks it so calibration and stop-error events are ignored when no run is
        /// active.
        /// </summary>
        private bool bCorrectTemplating = false;
        /// <summary>
        /// 外部接口：设置取消状态（按钮状态管理）
        /// </summary>
        public void SetCancelStatus(bool bValue)
        {
            bCorrectTemplating = bValue;
            // Resets the page to its cancelled look without stopping collection or restoring the
            // correction option.
            CancelGui();
        }

        /// <summary>
        /// 显示警告状态信息（状态栏橙色显示）
        /// </summary>
        public void DoCancel()
        {
            // Only shows the warning; it changes no run state, buttons or flag, so an active run
            // continues.
            OffsetMessageColor = WarningColor;
            GeneratingInfo = "The correction is going on and can not be switched!";
        }
        #endregion

        #region 取消状态管理

        /// <summary>
        /// 外部接口：获取取消状态
        /// </summary>
        public bool GetCancelStatus()
        {
            return bCorrectTemplating;
        }

        #endregion

        #region UI管理方法

        /// <summary>
        /// 取消生成并更新UI
        /// </summary>
        private void CancelGui()
        {
            // Leaves StartProgressBarRoll and the detector alone; callers that need the roll
            // stopped or the context restored do that themselves.
            OffsetMessageColor = WarningColor;
            GeneratingInfo = CancelInfo;
            ButtonEnable(false);
            bCorrectTemplating = false;
            ProgressBarVisibility = false;
        }

        /// <summary>
        /// 准备生成过程，更新UI状态
        /// </summary>
        private void Prepare(bool bEnableSkip)
        {
            // Sets the running look (bar rolling, normal colour, generating text); the caller sets
            // buttons and bar visibility afterwards.
            StartProgressBarRoll = true;
            OffsetMessageColor = NormalColor;
            GeneratingInfo = InitInfo;
        }

        /// <summary>
        /// 在暗场生成缺陷模板前保存当前校正模式上下文
        /// </summary>
        private void PushbackContext()
        {
            // The option is read before switching so that PopbackContext can restore it; a Popback
            // without a prior Push would send the field's default of 0.
            _CurCorrectOption = Instance.Detector.Prop_Attr_CurrentCorrectOption;
            // Switches the detector to SETTINGS_MODE_NORMAL through a calibration-operation call
            // that waits up to 3000 ms.
            ExtendDetector.SyncInvoke(Instance.Detector,
                (int)SdkCallbackEventType.SdkCallbackEventCalibOpProcess, 3000, (int)SettingsMode.SETTINGS_MODE_NORMAL);
        }

        /// <summary>
        /// 在暗场生成缺陷模板后恢复之前的校正模式上下文
        /// </summary>
        private void PopbackContext()
        {
            // Sends back the option saved by PushbackContext, with the same 3000 ms wait.
            ExtendDetector.SyncInvoke(Instance.Detector,
               (int)SdkCallbackEventType.SdkCallbackEventCalibOpProcess, 3000, _CurCorrectOption);
        }

        #endregion

        #region 暗场生成缺陷模板逻辑
        /// <summary>
        /// Switches the correction mode first, then asks the proxy to start offset-image
        /// collection, after which frames arrive through OnSdkCallback. A busy service is treated
        /// as started; any other error goes to GenerateFailed, which restores the mode.
        /// </summary>
        private void StartCrate()
        {
            PushbackContext();

            if (Instance.InvokeProxy != null)
            {
                int ret = Instance.InvokeProxy.Invoke((int)SdkCallbackEventType.SdkCallbackEventStartCollectOffsetImage, 0);
                if (ret != (int)SdkEventErrorCode.ErrorNone && ret != (int)SdkEventWarningCode.StServiceBusy)
                {
                    GenerateFailed(ret);
                    return;
                }
                StartProgressBarRoll = true;
            }
        }

        #endregion

        #region UI更新方法
        /// <summary>
        /// 启用/禁用按钮区域 - 更新绑定属性
        /// </summary>
        private void ButtonEnable(bool bEnable)
        {
            // One flag drives three controls: true (running) turns off frame input and create and
            // turns on cancel, and false is the idle layout.
            ExpectFrameEnable =CreateButtonEnable= !bEnable;
            CancelButtonEnable = bEnable;
        }

        /// <summary>
        /// 初始化Overlay区域UI
        /// </summary>
        private void InitOffsetGui()
        {
            // Returns the page to idle with an empty status line; it runs when the page detaches
            // from SDK events.
            ButtonEnable(false);
            StartProgressBarRoll = false;
            OffsetMessageColor = NormalColor;
            GeneratingInfo = "";
        }

        /// <summary>
        /// 生成成功处理 - 更新绑定属性
        /// </summary>
        private void GenerateSucceed()
        {
            // The saved correction option goes back before the UI shows success; GenerateDefect
            // queues the download prompt after this.
            PopbackContext();

            OffsetMessageColor = NormalColor;
            GeneratingInfo = FinishedInfo;
            StartProgressBarRoll = false;
            ButtonEnable(false);
            bCorrectTemplating = false;
            ProgressBarVisibility = false;
        }

        /// <summary>
        /// 生成失败处理 - 更新绑定属性
        /// </summary>
        private void GenerateFailed(int errorCode)
        {
            // Also restores the correction option, so it belongs only after PushbackContext;
            // unlike CancelGui, it stops the roll and shows the failure text in orange.
            PopbackContext();
            OffsetMessageColor = WarningColor;
            GeneratingInfo = FailedInfo;
            StartProgressBarRoll = false;
            ButtonEnable(false);
            ProgressBarVisibility = false;
            bCorrectTemplating = false;
        }

        #endregion

        #region 事件处理

        /// <summary>
        /// 添加SDK回调事件监听
        /// </summary>
        public void AddCallbackHandler()
        {
            // Must be called before StartGeneration or no frames are counted; subscribing twice
            // delivers each event twice, so each frame would be counted and stored twice.
            Instance.Detector.SdkCallbackEvent += OnSdkCallback;
        }

        /// <summary>
        /// 移除SDK回调事件监听
        /// </summary>
        public void RemoveCallbackHandler()
        {
            // Resets the UI to idle first, then unsubscribes and releases a reference on the
            // attribute monitor for UROM_PROGRESS.
            InitOffsetGui();
            Instance.Detector.SdkCallbackEvent -= OnSdkCallback;
            Instance.Detector.AttrChangingMonitor.ReleaseRef((int)DetectorPropID.UROM_PROGRESS);
        }

        public void Release()
        {
            GC.Collect();
        }
        #endregion

        #region 业务逻辑
        /// <summary>
        /// Called from the image callback once the last frame is stored. The whole computation is
        /// queued on the parent UI dispatcher, so the property updates, the file write and the
        /// later dialog all run there. Any exception, including one from the write, is logged and
        /// ends in GenerateFailed.
        /// </summary>
        private void GenerateDefect()
        {
            Instance.Shell.ParentUI.Dispatcher.BeginInvoke(new Action(() =>
            {
                try
                {
                    FindDefectSdkParams _ParamsForDefect = new FindDefectSdkParams();
                    byte[] DefectData;

                    // init before Generate Defect Template By Dark
                    InitParamsForCreateDefect(ref _ParamsForDefect);

                    // The algorithm gets the parameters, the full-size defect template from the
                    // Mode1 folder and the frame buffer, and returns the defect bytes that are
                    // then copied into the current template.
                    DefectData = SpliceCorrect.CrateDefectByDarkImage(_ParamsForDefect, GetB0FullSizeDefectFilePath(), _DarkImageData);

                    // Update Current Defect Data
                    int ret = UpdateCurrentDefectData(DefectData);
                    if (ret != (int)SdkEventErrorCode.ErrorNone)
                    {
                        GenerateFailed(ret);
                        return;
                    }

                    GenerateSucceed();

                    // The download prompt is queued as a separate dispatcher item, so it runs only
                    // after this item, with its success status, has finished.
                    Instance.Shell.ParentUI.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        DownloadFile();
                    }));

                    return;
                }
                catch (Exception ex)
                {
                    Log.Instance().Write("Generate defect by dark failed, err:{0}", ex.Message);
                    GenerateFailed(ex.HResult);
                    return;
                }
            }));
        }

        /// <summary>
        /// 获取当前设备的校正文件路径
        /// </summary>
        /// <returns></returns>
        private string GetCurrentDefectFilePath()
        {
            // Example: a 1024 by 1024 current image gives defect_1024x1024.dft under
            // WorkDir\Correct\<current subset folder>; the existence check, the template update
            // and the SDK parameters all use this path.
            string file = string.Format("defect_{0}x{1}.dft",
                Instance.Detector.Prop_Attr_Width,
                Instance.Detector.Prop_Attr_Height);
            string path = System.IO.Path.Combine(Instance.Detector.Prop_Attr_WorkDir, "Correct",
                Instance.Detector.GetCurSubsetFolderName(), file);
            return path;
        }

        private string GetB0FullSizeDefectFilePath(bool isBackupFile = false)
        {
            // Uses the product's full width and height and the fixed Mode1 folder, not the current
            // subset; with isBackupFile the name gains _bak, e.g. defect_3072x3072_bak.dft.
            string file = string.Format("defect_{0}x{1}{2}.dft",
                Instance.Detector.Prop_Attr_Prod_FullWidth,
                Instance.Detector.Prop_Attr_Prod_FullHeight,
                isBackupFile ? "_bak" : ""
                );
            string path = System.IO.Path.Combine(Instance.Detector.Prop_Attr_WorkDir, "Correct", "Mode1", file);
            return path;
        }

        /// <summary>
        /// 将算法生成的缺陷数据写到缺陷模版中, 并写到当前模式的目录中
        /// </summary>
        /// <param name="data">缺陷数据</param>
        private int UpdateCurrentDefectData(byte[] data)
        {
            // OpenDefectTemplateFile fills in the sizes and buffer pointers; the copy length comes
            // from the template's own width and height, not from data.Length, so data must hold at
            // least that many bytes or Marshal.Copy throws.
            ushort nImageWidth = 0;
            ushort nImageHeight = 0;
            IntPtr pDefectDll = new IntPtr();
            IntPtr pDefectBuf = new IntPtr();
            IntPtr pCoordinateBuf = new IntPtr();
            IntPtr pCommentsBuf = new IntPtr();
            IntPtr pFpdModeCoordinateBuf = new IntPtr();

            // 打开校正文件
            int ret = SdkInterface.OpenDefectTemplateFile(GetCurrentDefectFilePath(), ref pDefectDll, ref nImageWidth,
                 ref nImageHeight,
                ref pDefectBuf, ref pCoordinateBuf, ref pCommentsBuf, ref pFpdModeCoordinateBuf);
            // When the open fails there is no handle, so the SDK code is returned without a close.
            if (ret != (int)SdkEventErrorCode.ErrorNone)
            {
                return ret;
            }

            // Copy data to defect buf
            Marshal.Copy(data, 0, pDefectBuf, nImageWidth * nImageHeight);

            // Save And Close
            ret = SdkInterface.SaveDefectTemplateFile(pDefectDll);
            // The template is closed after the save whatever the save returned, and the save
            // result, not the close result, is what the caller gets.
            SdkInterface.CloseDefectTemplateFile(pDefectDll);
            return ret;

        }

        /// <summary>
        /// 初始化调用 SDK 创建缺陷地图时需要的参数
        /// </summary>
        /// <returns></returns>
        private void InitParamsForCreateDefect(ref FindDefectSdkParams _ParamsForDefect)
        {
            // calib.ini is appended directly to WorkDir, so WorkDir is expected to end with a path
            // separator; iDetectorConfig.ini in DownloadFile is built the same way.
            string pszCalibFilePath = Instance.Detector.Prop_Attr_WorkDir + "calib.ini";
            _ParamsForDefect.pszProductDir = Instance.Detector.Prop_Attr_WorkDir;

            _ParamsForDefect.pszDefectTemplateFilePath = GetCurrentDefectFilePath();
            _ParamsForDefect.nImageWidth = Instance.Detector.Prop_Attr_Width;
            _ParamsForDefect.nImageHeight = Instance.Detector.Prop_Attr_Height;
            // A missing key falls back to 5 percent, and the value is cast to a byte.
            _ParamsForDefect.nMaxBadPointsInLinePercent = (byte)IniParser.GetPrivateProfileInt("defect", "Cfg_MaxBadPointsInLinePercent", 5, pszCalibFilePath);
            // A single TFT, at index 0.
            _ParamsForDefect.nTftCount = 1;
            _ParamsForDefect.nTftIndex = 0;
            // A missing offset base falls back to 100; the gain-map base on the next line reuses
            // the same value.
            _ParamsForDefect.nImageBaseValue = (int)IniParser.GetPrivateProfileInt("offset", "Cfg_Base", 100, pszCalibFilePath);
            _ParamsForDefect.nGainMapBaseValue = _ParamsForDefect.nImageBaseValue;

            _ParamsForDefect.nFpdProductNo = Instance.Detector.Prop_Attr_UROM_ProductNo;
            _ParamsForDefect.nFpdFullWidth = Instance.Detector.Prop_Attr_Prod_FullWidth;
            _ParamsForDefect.nFpdFullHeight = Instance.Detector.Prop_Attr_Prod_FullHeight;

            _ParamsForDefect.nFpdBinningMode = Instance.Detector.Prop_Attr_UROM_BinningMode;
            _ParamsForDefect.nFpdZoomMode = Instance.Detector.Prop_Attr_UROM_ZoomMode;

            _ParamsForDefect.nFpdRoiColStartPos = Instance.Detector.Prop_Attr_UROM_ROIColStartPos;
            _ParamsForDefect.nFpdRoiColEndPos = Instance.Detector.Prop_Attr_UROM_ROIColEndPos;
            _ParamsForDefect.nFpdRoiRowStartPos = Instance.Detector.Prop_Attr_UROM_ROIRowStartPos;
            _ParamsForDefect.nFpdRoiRowEndPos = Instance.Detector.Prop_Attr_UROM_ROIRowEndPos;

            _ParamsForDefect.nFpdCombWiseTypeX = Instance.Detector.Prop_Attr_UROM_XCombWiseType;
            _ParamsForDefect.nFpdCombWiseTypeY = Instance.Detector.Prop_Attr_UROM_YCombWiseType;
            _ParamsForDefect.nFpdDummyLeft = Instance.Detector.Prop_Attr_Prod_DummyLeft;
            _ParamsForDefect.nFpdDummyRight = Instance.Detector.Prop_Attr_Prod_DummyRight;
            _ParamsForDefect.nFpdDummyTop = Instance.Detector.Prop_Attr_Prod_DummyTop;
            _ParamsForDefect.nFpdDummyBottom = Instance.Detector.Prop_Attr_Prod_DummyBottom;
            // Any nonzero drive mode counts as dual drive: 0 gives 0, and 2 gives 1.
            _ParamsForDefect.bFpdDualDriveMode = (byte)((Instance.Detector.Prop_Attr_Prod_DriveMode == 0) ? 0 : 1);
            _ParamsForDefect.nFpdGateSize = Instance.Detector.Prop_Attr_Prod_PhysicalGateSize;
        }

        /// <summary>
        /// Offers to write the new defect file to the detector only when
        /// EnableDownloadFactoryDefect under [System] in iDetectorConfig.ini is 1; a missing key
        /// reads as 0 and skips everything.
        /// </summary>
        private void DownloadFile()
        {
            List<DownloadInfo> downloadNameList=new List<DownloadInfo>();
            string sFname = Instance.Detector.Prop_Attr_WorkDir + "iDetectorConfig.ini";
            bool bDownLoad = IniParser.GetPrivateProfileInt("System", "EnableDownloadFactoryDefect", 0, sFname) == 1u;
            if (bDownLoad)
            {
                // The file name comes from CorrectionExModeFilePage.GetDefectName, and the file
                // sits in the current subset folder.
                string defectName = CorrectionExModeFilePage.GetDefectName(Instance.Detector);
                string path = System.IO.Path.Combine(Instance.Detector.Prop_Attr_WorkDir, "Correct", Instance.Detector.GetCurSubsetFolderName(), defectName);
                if (File.Exists(path))
                {
                    FileInfo inifileinfo = new FileInfo(path);

                    try
                    {
                        Enm_ProdType type = BinningZoomInfo.GetProductNo((Enm_ProdType)Instance.Detector.Prop_Attr_UROM_ProductNo);
                        DownloadInfo Name = new DownloadInfo();
                        // The index is the position of the current binning mode in the product's
                        // binning table plus one: the first mode gives 1, the third gives 3, and a
                        // mode not in the table gives 0. A product missing from the table throws,
                        // leaving the list empty.
                        Name.index = BinningZoomInfo.biningzoomTable[type].Keys.ToList().IndexOf((Enm_Binning)Instance.Detector.Prop_Attr_UROM_BinningMode) + 1;
                        Name.modeName = Instance.Detector.Prop_Attr_CurrentSubset;
                        Name.fileType = Enm_FileTypes.Enm_File_Defect;
                        Name.fullPath = path;
                        Name.desc = "";
                        Name.FixedIndex = true;
                        // One more than index, e.g. 3 for index 2.
                        Name.indexCount = Name.index + 1;

                        downloadNameList.Add(Name);
                    }
                    catch (Exception ec)
                    {

                    }
                }
                // The list is empty when the file was missing or the lookup threw, and the dialog
                // reads its first entry, so nothing is offered then.
                if (downloadNameList.Count == 0)
                {
                    return;
                }

                DownloadToFpdWnd downloadwnd = new DownloadToFpdWnd(downloadNameList);
                // ShowDialog blocks until the window closes, and only a true (OK) result starts
                // the transfer.
                bool? dlgret = downloadwnd.ShowDialog();
                if ((dlgret == true) && dlgret != null)
                {
                    // Uses the first list entry.
                    Instance.Detector.Invoke((int)SdkCallbackEventType.SdkCallbackEventDownloadSoftwareStart,
                     (int)downloadNameList[0].fileType, downloadNameList[0].index, downloadNameList[0].fullPath, downloadNameList[0].desc);
                    // The progress window is modal; CloseProgressBar closes it when the callback
                    // reports a download error or warning.
                    _progressBar = new DownloadCorrProgressWnd(Instance.Detector, "downloading defect...");
                    _progressBar.ShowDialog();
                }
            }

        }

        private iDetector.DownloadCorrProgressWnd _progressBar;

        /// <summary>
        /// Closing is posted to the UI dispatcher because it is triggered from OnSdkCallback; if no
        /// download window was ever created, nothing happens.
        /// </summary>
        private void CloseProgressBar()
        {
            Instance.Shell.ParentUI.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (_progressBar != null)
                {
                    _progressBar.OnClose();
                }
            }));
        }

        // 当前循环的帧数（还有多少帧数未收到）
        private int _LeftFrames;

        // 要丢弃前若干帧
        private int _IgrnoreFrames;

        // 最终的暗场图
        private short[] _DarkImageData;

        /// <summary>
        /// Correction option saved by PushbackContext and sent back by PopbackContext.
        /// </summary>
        private int _CurCorrectOption;
        /// <summary>
        /// Every SDK event passes through here while the page is subscribed, and
        /// ExtendDetector.NotifyEvent receives each one before the page reacts.
        /// </summary>
        private void OnSdkCallback(Detector sender,
            int nEventID,
            int nEventLevel, string strMsg, int nParam1, int nParam2, int nPtrParamLen, IntPtr pParam)
        {
            ExtendDetector.NotifyEvent(nEventID, nParam1, nParam2);

            switch (nEventID)
            {
                case (int)SdkCallbackEventType.SdkCallbackEventImage:
                    {
                        // Post-decrement: with _IgrnoreFrames at 2, the first two images see 2 and
                        // 1 and are dropped, the third sees 0 and is kept, and the counter stays
                        // negative for the rest of the run.
                        if (_IgrnoreFrames-- > 0)
                            return;

                        // Frames that arrive after the last one, before collection stops, are
                        // ignored; with ExpectFrames 0, every frame is ignored here.
                        if (_LeftFrames == 0)
                            return;

                        TelmeNiaImage img = (TelmeNiaImage)Marshal.PtrToStructure(pParam, typeof(TelmeNiaImage));
                        int nPixels = img.nWidth * img.nHeight;
                        // Frames fill the buffer in arrival order: with ExpectFrames 10, the first
                        // kept frame (_LeftFrames 10) goes to offset 0 and the last (_LeftFrames
                        // 1) to 9 × nPixels, so each frame must match the pixel count of the
                        // buffer layout.
                        Marshal.Copy(img.pData, _DarkImageData, (ExpectFrames - _LeftFrames) * nPixels, nPixels);
                        _LeftFrames--;
                        if (_LeftFrames != 0)
                            return;

                        // stop collection
                        Instance.Detector.Invoke((int)SdkCallbackEventType.SdkCallbackEventStopCollect);

                        // then to gen defect
                        GenerateDefect();

                        break;
                    }

                case (int)SdkCallbackEventType.SdkCallbackEventCalibOpProcess:
                    {
                        // A reported calibration-mode change affects the page only during a run,
                        // when it resets the page to the cancelled look.
                        if (bCorrectTemplating == true)
                        {
                            CancelGui();
                        }
                        break;
                    }
                case (int)SdkCallbackEventType.SdkCallbackEventError:
                    {
                        // An error on the stop request ends an active run as cancelled and
                        // restores the correction option; with no run active it is ignored.
                        if (nParam1 == (int)(SdkCallbackEventType.SdkCallbackEventStopCollectReady))
                        {
                            if (bCorrectTemplating == true)
                            {
                                PopbackContext();
                                CancelGui();
                            }
                            break;
                        }
                        else if (nParam1 == (int)(SdkCallbackEventType.SdkCallbackEventDownloadSoftware))
                        {
                            // A download error closes the progress window opened by DownloadFile.
                            CloseProgressBar();
                            break;
                        }
                        break;
                    }

                case (int)SdkCallbackEventType.SdkCallbackEventWarning:
                    {
                        if (nParam1 == (int)(SdkCallbackEventType.SdkCallbackEventStopCollectReady))
                        {
                            // A warning on the stop request is handled as a generation failure,
                            // which restores the correction option and clears the run flag,
                            // whether or not a run is active.
                            GenerateFailed(nParam2);
                            break;
                        }
                        else if (nParam1 == (int)(SdkCallbackEventType.SdkCallbackEventDownloadSoftware))
                        {
                            // A download warning closes the progress window as well.
                            CloseProgressBar();
                            break;
                        }
                        break;
                    }
            }
        }

        #endregion
    }
}
