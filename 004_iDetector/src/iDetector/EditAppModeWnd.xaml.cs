/*
 * A WPF dialog that edits one numbered acquisition-mode slot on a detector, or downloads a whole
 * list of modes read from an XML file into consecutive slots. The constructor fills the combo
 * boxes, shows or hides panels by product type, and fills the fields either from the given mode or
 * from the detector's current UROM attributes. OK copies changed values into editInfo, writes the
 * detector's AcqParam write attributes and then invokes EN_AP_DOWNLOAD for the chosen slot. Load
 * file parses the list, and a one-second DispatcherTimer sends one entry per tick while the
 * detector reports EN_INITIALIZED. Stop, completion or a failed download closes the dialog with
 * DialogResult false.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Collections.ObjectModel;
using System.IO;
using Microsoft.Win32;

namespace iDetector
{
    /// <summary>
    /// EditAppModeWnd.xaml 的交互逻辑
    /// </summary>
    public partial class EditAppModeWnd : Window
    {
        /// <summary>
        /// The mode being edited. btnOK_Click overwrites its PGA or CofPGA, Binning and Freq fields
        /// when the dialog's values differ or the frequency text parses.
        /// </summary>
        public AcquisitionMode editInfo;

        /// <summary>
        /// Kept from the constructor so that btnOK_Click can choose between the COF gain path and
        /// the plain PGA path.
        /// </summary>
        private Enm_ProdType ProductNo;

        public EditAppModeWnd(Detector instance, AcquisitionMode modeinfo, int _productNo)
        {
            InitializeComponent();
            ShowInTaskbar = false;

            ProductNo = (Enm_ProdType)_productNo;
            
            Owner = Application.Current.MainWindow;
            editInfo = modeinfo;
            Instance = instance;

            // Slot choices 1 to 10. The combo index is the slot minus one, so Index 3 selects item
            // "3" at position 2, and btnOK_Click adds one back when it passes the slot to the
            // download.
            ObservableCollection<EnumDisplayItem> items = new ObservableCollection<EnumDisplayItem>();
            for (int i = 1; i <= 10; i++)
            {
                items.Add(new EnumDisplayItem { Label = i.ToString(), Val = i });
            }
            _comboIndex.ItemsSource = items;
            _comboIndex.SelectedIndex = modeinfo.Index - 1;

            _comboValid.ItemsSource = SDKEnumCollector.LoadParam("Enm_Switch");
            // The text "invalid" selects position 0 and any other text selects position 1.
            // btnOK_Click passes this position unchanged as the validity flag of the download, so
            // the order of the Enm_Switch list matters.
            _comboValid.SelectedIndex = (modeinfo.Activity == "invalid") ? 0 : 1;

            _comboAcqMode.ItemsSource = AcqModeInfo.LoadParam((Enm_ProdType)_productNo);
            // The binning choices depend on the product number after BinningZoomInfo.GetProductNo
            // maps it.
            _comboBinning.ItemsSource = BinningZoomInfo.LoadBinning(BinningZoomInfo.GetProductNo((Enm_ProdType)_productNo));

            _comboHwOffsetEn.ItemsSource = SDKEnumCollector.LoadParam("Enm_Switch");
            _comboFluroSync.ItemsSource = SDKEnumCollector.LoadParam("Enm_FluroSync");
            _comboIntegrationMethod.ItemsSource = SDKEnumCollector.LoadParam("Enm_IntegrationMethod");
            _comboOffsetType.ItemsSource = SDKEnumCollector.LoadParam("Enm_HWOffsetType");

            // PaxScan and Cesium products use the COF gain list and show offset type and
            // integration method. EML_CX uses the plain gain list and shows fluoro sync and the
            // pre-offset and discard fields. Other products only get the plain gain list, and
            // their panels keep the visibility set in XAML.
            switch ((Enm_ProdType)_productNo)
            {
                case Enm_ProdType.EN_Prod_PaxScan_CX:
                case Enm_ProdType.EN_Prod_PaxScan_CY:
                case Enm_ProdType.EN_Prod_PaxScan_CF:
                case Enm_ProdType.EN_Prod_PaxScan_CE2:
                case Enm_ProdType.EN_Prod_CesiumA7:
                case Enm_ProdType.EN_Prod_CesiumA7_Plus:
                    _comboPGA.ItemsSource = SDKEnumCollector.LoadParam("Enm_COF_PGA");

                    _txtROIPanel.Visibility = Visibility.Collapsed;
                    _txtFluroSyncPanel.Visibility = Visibility.Collapsed;
                    _txtOffsetTypePanel.Visibility = Visibility.Visible;
                    _txtIntegrationMethodPanel.Visibility = Visibility.Visible;

                    _txtPreClrNumPanel.Visibility = Visibility.Collapsed;
                    _txtPreSampNumPanel.Visibility = Visibility.Collapsed;
                    _txtNumOfFrameDiscardPanel.Visibility = Visibility.Collapsed;
                    break;

                case Enm_ProdType.EN_Prod_EML_CX:
                    _comboPGA.ItemsSource = SDKEnumCollector.LoadParam("Enm_PGA");

                    _txtROIPanel.Visibility = Visibility.Collapsed;
                    _txtFluroSyncPanel.Visibility = Visibility.Visible;
                    _txtOffsetTypePanel.Visibility = Visibility.Visible;

                    _txtPreClrNumPanel.Visibility = Visibility.Visible;
                    _txtPreSampNumPanel.Visibility = Visibility.Visible;
                    _txtNumOfFrameDiscardPanel.Visibility = Visibility.Visible;
                    break;

                default:
                    _comboPGA.ItemsSource = SDKEnumCollector.LoadParam("Enm_PGA");
                    break;
            }

            Enm_AcqMode val;
            // A mode whose AcqMode text names an Enm_AcqMode member is shown with its stored
            // values. Otherwise the fields come from the detector's UROM attributes and fixed
            // defaults, and the acquisition-mode combo is left unselected.
            if (Enum.TryParse(modeinfo.AcqMode, out val))
            {
                _comboAcqMode.SelectedItem = SDKEnumCollector.GetItem(_comboAcqMode.ItemsSource as ObservableCollection<EnumDisplayItem>, Convert.ToInt32(val));
                _txtSetDelay.Text = modeinfo.SetDelayTime.ToString();
                _txtFreq.Text = modeinfo.Freq.ToString();
                _comboBinning.SelectedItem = SDKEnumCollector.GetItem(_comboBinning.ItemsSource as ObservableCollection<EnumDisplayItem>, modeinfo.Binning);
                _txtZoom.Text = ((Enm_Zoom)modeinfo.Zoom).ToString();
                _txtROI.Text = modeinfo.ROIRange;
                _txtPreClrNum.Text = modeinfo.PreClrNum.ToString();
                _txtPreSampNum.Text = modeinfo.PreSampNum.ToString();

                // The stored value is used directly as a list position, so it relies on the order
                // of the Enm_Switch list.
                _comboHwOffsetEn.SelectedIndex = modeinfo.HwOffsetEn;
                _comboFluroSync.SelectedItem = SDKEnumCollector.GetItem(_comboFluroSync.ItemsSource as ObservableCollection<EnumDisplayItem>, modeinfo.FluroSync);
                _txtNumOfFrameDiscard.Text = modeinfo.NumberOfFramesDiscardedInSeqAcq.ToString();

                switch ((Enm_ProdType)_productNo)
                {
                    case Enm_ProdType.EN_Prod_PaxScan_CX:
                    case Enm_ProdType.EN_Prod_PaxScan_CY:
                    case Enm_ProdType.EN_Prod_PaxScan_CF:
                    case Enm_ProdType.EN_Prod_PaxScan_CE2:
                    case Enm_ProdType.EN_Prod_CesiumA7:
                    case Enm_ProdType.EN_Prod_CesiumA7_Plus:
                        // The gain shown follows the same product grouping as the list chosen
                        // above: CofPGA for the COF group and PGA for all others.
                        _comboPGA.SelectedItem = SDKEnumCollector.GetItem(_comboPGA.ItemsSource as ObservableCollection<EnumDisplayItem>, modeinfo.CofPGA);
                        break;
                    default:
                        _comboPGA.SelectedItem = SDKEnumCollector.GetItem(_comboPGA.ItemsSource as ObservableCollection<EnumDisplayItem>, modeinfo.PGA);
                        break;
                }

                _comboIntegrationMethod.SelectedItem = SDKEnumCollector.GetItem(_comboIntegrationMethod.ItemsSource as ObservableCollection<EnumDisplayItem>, modeinfo.IntegrationMethod);
                _comboOffsetType.SelectedItem = SDKEnumCollector.GetItem(_comboOffsetType.ItemsSource as ObservableCollection<EnumDisplayItem>, modeinfo.OffsetType);
            }
            else
            {
                _txtSetDelay.Text = Instance.Prop_Attr_UROM_SetDelayTime.ToString();
                // Frequency is 1000 divided by the interval, using integer division: 100 gives 10
                // and 300 gives 3. A zero interval shows 0 instead of dividing by zero.
                int freq = Instance.Prop_Attr_UROM_SequenceIntervalTime == 0 ? 0 : 1000 / Instance.Prop_Attr_UROM_SequenceIntervalTime;
                _txtFreq.Text = freq.ToString();
                _comboBinning.SelectedItem = SDKEnumCollector.GetItem(_comboBinning.ItemsSource as ObservableCollection<EnumDisplayItem>, Instance.Prop_Attr_UROM_BinningMode);
                _txtZoom.Text = ((Enm_Zoom)Instance.Prop_Attr_UROM_ZoomMode).ToString();
                _txtROI.Text = "";
                // Fixed defaults for a new mode: 4 pre-clear frames, 2 pre-sample frames, hardware
                // offset at position 1, fluoro sync at position 0 and no discarded frames.
                _txtPreClrNum.Text = "4";
                _txtPreSampNum.Text = "2";

                _comboHwOffsetEn.SelectedIndex = 1;
                _comboFluroSync.SelectedIndex = 0;
                _txtNumOfFrameDiscard.Text = "0";

                switch ((Enm_ProdType)_productNo)
                {
                    case Enm_ProdType.EN_Prod_PaxScan_CX:
                    case Enm_ProdType.EN_Prod_PaxScan_CY:
                    case Enm_ProdType.EN_Prod_PaxScan_CF:
                    case Enm_ProdType.EN_Prod_PaxScan_CE2:
                    case Enm_ProdType.EN_Prod_CesiumA7:
                    case Enm_ProdType.EN_Prod_CesiumA7_Plus:
                        _comboPGA.SelectedItem = SDKEnumCollector.GetItem(_comboPGA.ItemsSource as ObservableCollection<EnumDisplayItem>, Instance.Prop_Attr_UROM_CofPGA);
                        break;
                    default:
                        _comboPGA.SelectedItem = SDKEnumCollector.GetItem(_comboPGA.ItemsSource as ObservableCollection<EnumDisplayItem>, Instance.Prop_Attr_UROM_PGA);
                        break;
                }

                _comboIntegrationMethod.SelectedItem = SDKEnumCollector.GetItem(_comboIntegrationMethod.ItemsSource as ObservableCollection<EnumDisplayItem>, Instance.Prop_Attr_UROM_IntegrationMethod);
                _comboOffsetType.SelectedItem = SDKEnumCollector.GetItem(_comboOffsetType.ItemsSource as ObservableCollection<EnumDisplayItem>, Instance.Prop_Attr_UROM_HWOffsetType);
            }
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // The slot is downloaded only when this flag is set. PGA or binning set it when they
            // differ from editInfo, and any frequency text that parses also sets it.
            bool bChange = false;

            // 255 only marks "nothing selected". In that case editInfo's gain is left as it was.
            int pga = 255;
            if (_comboPGA.SelectedValue != null)
            {
                pga = (int)_comboPGA.SelectedValue;
                switch (ProductNo)
                {
                    case Enm_ProdType.EN_Prod_PaxScan_CX:
                    case Enm_ProdType.EN_Prod_PaxScan_CY:
                    case Enm_ProdType.EN_Prod_PaxScan_CF:
                    case Enm_ProdType.EN_Prod_PaxScan_CE2:
                    case Enm_ProdType.EN_Prod_CesiumA7:
                    case Enm_ProdType.EN_Prod_CesiumA7_Plus:
                        if (editInfo.CofPGA != pga)
                        {
                            bChange = true;
                            editInfo.CofPGA = pga;
                        }
                        break;

                    default:
                        if (editInfo.PGA != pga)
                        {
                            bChange = true;
                            editInfo.PGA = pga;
                        }
                        break;
                }
            }

            int binning = 255;
            if (_comboBinning.SelectedValue != null)
            {
                binning = (int)_comboBinning.SelectedValue;
                if (editInfo.Binning != binning)
                {
                    bChange = true;
                    editInfo.Binning = binning;
                }
            }

            double freq = 0;
            // A frequency that parses always counts as a change, so pressing OK on an unedited
            // mode still downloads it. The value is stored rounded to three decimals, so 7.12345
            // becomes 7.123.
            if (double.TryParse(_txtFreq.Text, out freq))
            {
                bChange = true;
                editInfo.Freq = Math.Round(freq, 3);
            }

            // If no slot or mode is selected, or a number field does not parse, nothing is
            // written and the dialog stays open.
            int setDelay = 0, preClrNum = 0, preSampNum = 0, numOfFrameDiscard = 0;
            if (bChange && _comboIndex.SelectedIndex >= 0 && _comboAcqMode.SelectedIndex >= 0
                && double.TryParse(_txtFreq.Text, out freq)
                && int.TryParse(_txtSetDelay.Text, out setDelay)
                && int.TryParse(_txtPreClrNum.Text, out preClrNum)
                && int.TryParse(_txtPreSampNum.Text, out preSampNum)
                && int.TryParse(_txtNumOfFrameDiscard.Text, out numOfFrameDiscard))
            {
                // Every parameter is first written to a detector write attribute. The single
                // Invoke below then sends them to the slot together.
                Instance.Prop_Attr_AcqParam_Mode_W = (int)_comboAcqMode.SelectedValue;
                Instance.Prop_Attr_AcqParam_Binning_W = editInfo.Binning;

                // Zoom is reset to ZOOM_0 and the ROI to the full frame, whatever the zoom and ROI
                // text fields show. A width of 3072 gives columns 0 to 3071.
                Instance.Prop_Attr_AcqParam_Zoom_W = (int)Enm_Zoom.ZOOM_0;
                Instance.Prop_Attr_AcqParam_ROIColStartPos_W = 0;
                Instance.Prop_Attr_AcqParam_ROIColEndPos_W = Instance.Prop_Attr_Prod_FullWidth - 1;
                Instance.Prop_Attr_AcqParam_ROIRowStartPos_W = 0;
                Instance.Prop_Attr_AcqParam_ROIRowEndPos_W = Instance.Prop_Attr_Prod_FullHeight - 1;
                // The interval is 1,000,000 divided by the frequency and truncated, so 15 gives
                // 66666. A frequency of 0 sends 0.
                Instance.Prop_Attr_AcqParam_SequenceIntervalTime_HighPrecision_W = freq == 0 ? 0 : (int)(1000 * 1000 / freq);
                Instance.Prop_Attr_AcqParam_SetDelayTime_W = setDelay;

                Instance.Prop_Attr_AcqParam_HWPreoffsetDiscardNumberBeforeAcq_W = preClrNum;
                Instance.Prop_Attr_AcqParam_HWPreoffsetAcqNumber_W = preSampNum;
                // The hardware-offset and fluoro-sync combo positions are sent as values, so they
                // depend on the order of their lists.
                Instance.Prop_Attr_AcqParam_HWCorrectionEnable_W = _comboHwOffsetEn.SelectedIndex;

                Instance.Prop_Attr_AcqParam_FluroSync_W = _comboFluroSync.SelectedIndex;
                Instance.Prop_Attr_AcqParam_NumberOfFramesDiscardedInSequenceAcquire_W = numOfFrameDiscard;

                switch (ProductNo)
                {
                    // PGA, IntegrationMethod
                    case Enm_ProdType.EN_Prod_PaxScan_CX:
                    case Enm_ProdType.EN_Prod_PaxScan_CY:
                    case Enm_ProdType.EN_Prod_PaxScan_CF:
                    case Enm_ProdType.EN_Prod_PaxScan_CE2:
                    case Enm_ProdType.EN_Prod_CesiumA7:
                    case Enm_ProdType.EN_Prod_CesiumA7_Plus:
                        // COF products send the COF gain and integration method and zero the plain
                        // PGA. All other products send the plain PGA and zero the other two.
                        Instance.Prop_Attr_AcqParam_PGA_W = 0;
                        Instance.Prop_Attr_AcqParam_CofPGA_W = (int)_comboPGA.SelectedValue;
                        Instance.Prop_Attr_AcqParam_IntegrationMethod_W = (int)_comboIntegrationMethod.SelectedValue;
                        break;

                    default:
                        Instance.Prop_Attr_AcqParam_PGA_W = (int)_comboPGA.SelectedValue;
                        Instance.Prop_Attr_AcqParam_CofPGA_W = 0;
                        Instance.Prop_Attr_AcqParam_IntegrationMethod_W = 0;
                        break;
                }
                Instance.Prop_Attr_AcqParam_OffsetType_W = (int)_comboOffsetType.SelectedValue;
                // The slot is the combo position plus one, and the validity flag is the switch
                // position. A result of 1 means success. Only then does DialogResult become
                // bChange, which is already true inside this branch.
                int res = Instance.Invoke((int)Enm_IDetOp.EN_AP_DOWNLOAD, _comboIndex.SelectedIndex+1, _comboValid.SelectedIndex);
                DialogResult = (1 == res) ? bChange : false;
                Close();
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Cancelling leaves the detector and editInfo untouched.
            DialogResult = false;
            Close();
        }

        private Detector Instance;

        private void OnSelectBinning(object sender, SelectionChangedEventArgs e)
        {
        }

        /// <summary>
        /// Rejects any insertion that makes the whole text fail Double.TryParse. It removes the
        /// inserted characters at their offset and puts the caret back there.
        /// </summary>
        private void FreqValueTxt_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox obj = sender as TextBox;

            TextChange[] change = new TextChange[e.Changes.Count];
            e.Changes.CopyTo(change, 0);

            // Only the first change is examined. Deletions always pass, so clearing the field is
            // allowed, but a lone "-" typed first is removed because it does not parse.
            int offset = change[0].Offset;

            if (change[0].AddedLength > 0)
            {
                double num = 0;
                if (!Double.TryParse(obj.Text, out num))
                {
                    obj.Text = obj.Text.Remove(offset, change[0].AddedLength);
                    obj.Select(offset, 0);
                }
            }
        }
        /// <summary>
        /// State for the batch download. progress is both the index of the next list entry and its
        /// slot number minus one.
        /// </summary>
        private List<AcquisitionMode> _mAcqModeList;
        private int progress;

        private void btnLoadFile_Click(object sender, RoutedEventArgs e)
        {
            var dlgOpen = new Microsoft.Win32.OpenFileDialog();
            dlgOpen.DefaultExt = ".xml";
            dlgOpen.Filter = "xml file(*.xml)|*.xml";

            // A cancelled or closed file dialog returns false and ends here without changing
            // anything.
            Nullable<bool> isOpen = dlgOpen.ShowDialog();
            if (false == isOpen)
                return;

            string text = File.ReadAllText(dlgOpen.FileName);

            // A null result covers both an unparsable file and an empty one. The message is shown
            // and the dialog stays in edit mode.
            _mAcqModeList = AcquisitionMode.ParseAppModeList(text, false);
            if (null == _mAcqModeList)
            {
                MessageBox.Show("File format error or empty", "iDetector", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            progress = 0;
            barProgress.Value = progress;
            barProgress.Maximum = _mAcqModeList.Count;

            // Swaps the edit controls for the progress panel. From here on, only Stop or the timer
            // can close the dialog.
            btnLoadFile.Visibility = Visibility.Hidden;
            spnlConfig.Visibility = Visibility.Hidden;
            spnlProgress.Visibility = Visibility.Visible;

            // A timer is created only when none exists. A second load while one is running resets
            // progress and replaces the list, and the existing timer keeps going.
            if (null == timerUpdate)
            {
                timerUpdate = new System.Windows.Threading.DispatcherTimer();
                timerUpdate.Interval = TimeSpan.FromMilliseconds(1000);
                timerUpdate.Tick += TimerUpdate_Tick;
                timerUpdate.Start();
            }
        }

        private void btnStop_Click(object sender, RoutedEventArgs e)
        {
            if (null != timerUpdate)
            {
                timerUpdate.Stop();
                timerUpdate = null;
            }
            DialogResult = false;
            Close();
        }

        private System.Windows.Threading.DispatcherTimer timerUpdate;
        /// <summary>
        /// Each tick first shows progress on the bar and finishes once every entry has been sent.
        /// If the detector is not EN_INITIALIZED, the tick is skipped without advancing, so the
        /// entry is retried one second later. Otherwise the current entry goes to slot progress+1,
        /// so the third entry (progress 2) goes to slot 3.
        /// </summary>
        private void TimerUpdate_Tick(object sender, object e)
        {
            barProgress.Value = progress;
            if (progress >= _mAcqModeList.Count)
            {
                timerUpdate.Stop();
                timerUpdate = null;

                DialogResult = false;
                Close();
                return;
            }

            if (Instance.Prop_Attr_State != (int)Enm_IDetState.EN_INITIALIZED)
                return;
            
            // If the AcqMode text does not parse, val keeps the default value 0 and is sent as
            // such.
            Enum.TryParse(_mAcqModeList[progress].AcqMode, out Enm_AcqMode val);

            Instance.Prop_Attr_AcqParam_Mode_W = (int)val;
            Instance.Prop_Attr_AcqParam_Binning_W = _mAcqModeList[progress].Binning;
            // Unlike btnOK_Click, the entry's own zoom is sent, and both PGA and CofPGA are sent
            // as stored, without regard to product type.
            Instance.Prop_Attr_AcqParam_Zoom_W = _mAcqModeList[progress].Zoom;
            Instance.Prop_Attr_AcqParam_ROIColStartPos_W = 0;
            Instance.Prop_Attr_AcqParam_ROIColEndPos_W = Instance.Prop_Attr_Prod_FullWidth - 1;
            Instance.Prop_Attr_AcqParam_ROIRowStartPos_W = 0;
            Instance.Prop_Attr_AcqParam_ROIRowEndPos_W = Instance.Prop_Attr_Prod_FullHeight - 1;
            Instance.Prop_Attr_AcqParam_PGA_W = _mAcqModeList[progress].PGA;
            Instance.Prop_Attr_AcqParam_SequenceIntervalTime_HighPrecision_W = _mAcqModeList[progress].Freq == 0 ? 0 : (int)(1000 * 1000 / _mAcqModeList[progress].Freq);
            Instance.Prop_Attr_AcqParam_SetDelayTime_W = _mAcqModeList[progress].SetDelayTime;

            Instance.Prop_Attr_AcqParam_HWPreoffsetDiscardNumberBeforeAcq_W = _mAcqModeList[progress].PreClrNum;
            Instance.Prop_Attr_AcqParam_HWPreoffsetAcqNumber_W = _mAcqModeList[progress].PreSampNum;
            Instance.Prop_Attr_AcqParam_HWCorrectionEnable_W = _mAcqModeList[progress].HwOffsetEn;

            Instance.Prop_Attr_AcqParam_FluroSync_W = _mAcqModeList[progress].FluroSync;
            Instance.Prop_Attr_AcqParam_NumberOfFramesDiscardedInSequenceAcquire_W = _mAcqModeList[progress].NumberOfFramesDiscardedInSeqAcq;

            Instance.Prop_Attr_AcqParam_CofPGA_W = _mAcqModeList[progress].CofPGA;
            Instance.Prop_Attr_AcqParam_IntegrationMethod_W = _mAcqModeList[progress].IntegrationMethod;
            Instance.Prop_Attr_AcqParam_OffsetType_W = _mAcqModeList[progress].OffsetType;

            // The text "invalid" sends validity 0, and any other text sends 1.
            int ret = Instance.Invoke((int)Enm_IDetOp.EN_AP_DOWNLOAD, (progress + 1), (_mAcqModeList[progress].Activity == "invalid") ? 0 : 1);
            // On failure the timer stops without advancing, and the error description is shown
            // before the dialog closes.
            if (1 != ret)
            {
                timerUpdate.Stop();
                timerUpdate = null;
                
                AsyncInvokeMethod syncDelegate = new AsyncInvokeMethod(AsyncInvokeMessageShow);
                syncDelegate.Invoke(string.Format("Download list occur error: {0}", ErrorHelper.GetErrorDesp(ret)));
                return;
            }

            // The count advances only after a successful download. The bar shows the new value on
            // the next tick, so the dialog closes one tick after the last entry is sent.
            progress++;
        }

        /// <summary>
        /// Invoke on this delegate runs the method synchronously on the calling thread, which for
        /// DispatcherTimer ticks is the UI thread.
        /// </summary>
        public delegate void AsyncInvokeMethod(string Msg);
        /// <summary>
        /// Shows the error, then closes the dialog with DialogResult false, the same result as Stop
        /// or normal completion.
        /// </summary>
        private void AsyncInvokeMessageShow(string Msg)
        {
            MessageBox.Show(Msg, "iDetector", MessageBoxButton.OK, MessageBoxImage.Error);
            DialogResult = false;
            Close();
        }
    }
}
