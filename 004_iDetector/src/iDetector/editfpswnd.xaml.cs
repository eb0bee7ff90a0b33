/*
 * Dialog that edits the PGA or full-well setting, the binning and the frequency or integration
 * time of one ApplicationMode. The constructor fills the controls from the mode and the detector
 * and decides which panels show. btnOK_Click later reads those visibilities back to pick its
 * baselines, compares each control with the stored value and publishes the results in EditPGA,
 * EditBinning and EditFreq. DialogResult is true only when at least one value differs, so callers
 * read the Edit properties after ShowDialog returns true.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

namespace iDetector
{


    /// <summary>
    /// EditFPSWnd.xaml 的交互逻辑
    /// </summary>
    public partial class EditFPSWnd : Window
    {
        /// <summary>
        /// The mode being edited; btnOK_Click takes every original value from it and never writes
        /// back to it.
        /// </summary>
        public ApplicationMode editInfo;

        private Enm_ProdType ProductNo;

        /// <summary>
        /// One-based index into PGAList. When the energy selector is hidden the mode has a single
        /// PGA, so this returns 1, which picks PGAList[0]. The selector holds single-bit energy
        /// values (1, 2, 4...), so the bit position gives the index: 4 gives 3.
        /// </summary>
        public int EnergyIndex
        {
            get
            {
                if (xEnergySelector.Visibility != Visibility.Visible) return 1;
                return (int)Math.Log((int)_comboTft.SelectedValue, 2) + 1;
            }
        }
        /// <summary>
        /// Set only by btnOK_Click: the PGA for the energy selected at that moment, or the stored
        /// value when the combo has no selection.
        /// </summary>
        public int EditPGA
        {
            get;
            private set;
        }

        public int EditBinning
        {
            get;
            private set;
        }

        public Double EditFreq
        {
            get;
            private set;
        }

        public EditFPSWnd(ApplicationMode modeinfo, Detector DetInstance)
        {
            InitializeComponent();
            this.ShowInTaskbar = false;

            // The raw product number from the detector attribute is folded onto a BinningZoomInfo
            // table key before use.
            ProductNo = BinningZoomInfo.GetProductNo((Enm_ProdType)DetInstance.Prop_Attr_UROM_ProductNo);
            this.Owner = Application.Current.MainWindow;

            editInfo = modeinfo;

            _txtIndex.Text = modeinfo.Index.ToString();
            _txtModeName.Text = modeinfo.Subset;
            // With PGAAsFull the PGA combo lists full-well values instead, and the stored PGA list
            // is matched against those.
            if (modeinfo.PGAAsFull)
            {
                _labelPGA.Content = "FullWell";
                _comboPGA.ItemsSource = SDKEnumCollector.LoadParam("Enm_FullWell");
            }
            else
            {
                _comboPGA.ItemsSource = SDKEnumCollector.LoadParam("Enm_PGA");
                if (modeinfo.ExistedAnalogGain)
                {
                    //AnalogGain和PGA区域不能调整
                    _comboPGA.IsEnabled = false;
                    _comboBinning.IsEnabled = false;
                }
            }
            _comboBinning.ItemsSource = BinningZoomInfo.LoadBinning(ProductNo);
            // Selects the item whose value equals the stored binning; the PGA combo below starts
            // at PGAList[0].
            _comboBinning.SelectedItem = SDKEnumCollector.GetItem(_comboBinning.ItemsSource as ObservableCollection<EnumDisplayItem>, modeinfo.Binning);
            _comboPGA.SelectedItem = SDKEnumCollector.GetItem(_comboPGA.ItemsSource as ObservableCollection<EnumDisplayItem>, modeinfo.PGAList[0]);
            if (modeinfo.PGAList.Count > 1)
            {
                xEnergySelector.Visibility = Visibility.Visible;
                _comboTft.ItemsSource = SDKEnumCollector.LoadEnumImageType(DetInstance);
                _comboTft.SelectedIndex = 0;
                // Switching energy reselects the PGA stored for that energy, replacing any edit
                // made under the previous one, so only the PGA shown when OK is pressed is
                // returned.
                _comboTft.SelectionChanged += (s, e) => _comboPGA.SelectedItem = SDKEnumCollector.GetItem(_comboPGA.ItemsSource as ObservableCollection<EnumDisplayItem>, modeinfo.PGAList[EnergyIndex - 1]);
            }
            if (modeinfo.NoZoom)
            {
                _txtZoomPanel.Visibility = Visibility.Collapsed;
            }
            else
            {
                _txtZoom.Text = ((Enm_Zoom)modeinfo.Zoom).ToString();
            }
            if (!modeinfo.ExistedExpMode)
            {
                _txtExpModePanel.Visibility = Visibility.Collapsed;
            }
            else
            {
                _txtExpMode.Text = modeinfo.ExpMode;
            }
            if (!modeinfo.ExistedROIRange)
            {
                _txtROIPanel.Visibility = Visibility.Collapsed;
            }
            else
            {
                _txtROI.Text = modeinfo.ROIRange;
            }

            var VisibilityManager = iDetector.AttrVisibilityManager.VisibilityManager.Instance;

            // Linear-image detectors edit integration time in the Freq box and hide binning. The
            // value is compared against the integration time and returned as EditFreq in
            // btnOK_Click.
            if (VisibilityManager.IsAcqPageButtonVisible(DetInstance, "IsLinearImage"))
            {
                xFreqLabel.Content = "IntegrateTime";
                xBinninUIPanel.Visibility = Visibility.Collapsed;
                _txtFreq.Text = modeinfo.IntegrateTime.ToString();
            }
            else
            {
                _txtFreq.Text = modeinfo.Freq.ToString();
            }
        }

        /// <summary>
        /// Each block starts from the stored value, replaces it with the control's value when the
        /// two differ, and then sets the changed flag.
        /// </summary>
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            bool flage = false;
            int val;
            {
                EditPGA = editInfo.PGAList[EnergyIndex - 1];
                if (_comboPGA.SelectedValue != null)
                {
                    val = (int)_comboPGA.SelectedValue;
                    if (EditPGA != val)
                    {
                        flage = true;
                        EditPGA = val;
                    }
                }
            }
            {
                EditBinning = editInfo.Binning;
                if (_comboBinning.SelectedValue != null)
                {

                    val = (int)_comboBinning.SelectedValue;

                    if (EditBinning != val)
                    {

                        // Example: PT_1512AGx_Plus at ZOOM_9 moving from BINNING_1 to BINNING_2
                        // fails, since BINNING_2 allows only ZOOM_0 and ZOOM_11. The return leaves
                        // the dialog open without a result.
                        if (!editInfo.NoZoom && !BinningZoomInfo.IsBinningZoomMatch(ProductNo, (Enm_Binning)val, (Enm_Zoom)editInfo.Zoom))
                        {
                            MessageBox.Show(string.Format("Cannot change binning to {0} when zoom={1}",
                                (Enm_Binning)val,
                                ((Enm_Zoom)editInfo.Zoom).ToString()));
                            return;
                        }
                        flage = true;
                        EditBinning = val;
                    }
                }
            }
            {
                Double freq;
                // A collapsed binning panel is the linear-image case set up in the constructor, so
                // the baseline is the integration time shown there instead of Freq.
                EditFreq = xBinninUIPanel.Visibility == Visibility.Collapsed ? editInfo.IntegrateTime : editInfo.Freq;
                if (Double.TryParse(_txtFreq.Text, out freq))
                {
                    // Example: a stored 30 with text 30.00004 differs by less than 0.0001 and
                    // stays unchanged, while 30.12345 counts as a change and is stored as 30.123.
                    // Text that does not parse keeps the stored value.
                    if (Math.Abs(EditFreq - freq) >= 0.0001)
                    {
                        flage = true;
                        EditFreq = Math.Round(freq, 3);
                    }
                }
            }

            this.DialogResult = flage;
            this.Close();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }

        private void OnSelectBinning(object sender, SelectionChangedEventArgs e)
        {
        }

        /// <summary>
        /// Undoes a typed or pasted insertion when the whole text no longer parses as a double,
        /// looking only at the first change in the event. Example: in 12, typing a at offset 2
        /// gives 12a, which fails, so the a is removed and the caret returns to offset 2. Deletions
        /// are not checked, so the box can become empty, and btnOK_Click then keeps the stored
        /// value.
        /// </summary>
        private void FreqValueTxt_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox textBox = sender as TextBox;

            TextChange[] change = new TextChange[e.Changes.Count];
            e.Changes.CopyTo(change, 0);

            int offset = change[0].Offset;
            if (change[0].AddedLength > 0)
            {
                double num = 0;
                if (!Double.TryParse(textBox.Text, out num))
                {
                    textBox.Text = textBox.Text.Remove(offset, change[0].AddedLength);
                    textBox.Select(offset, 0);
                }
            }
        }


    }
}
