/*
 * Asks the user which offset correction to pair with gain and returns it as an int in
 * _setCorrectOption. The constructor reads the product number and trigger-related attributes from
 * the Detector, then shows, hides and pre-checks the two radio buttons. The OK handler combines
 * the checked button with the detector's current correct-option bits. The detector must be passed
 * in before the hint logic runs, because both steps read from it.
 */
using System.Windows;
using System.Windows.Controls;

namespace iDetector.PopupWnds
{
    /// <summary>
    /// SelectOffsetTypeWnd.xaml 的交互逻辑
    /// </summary>
    public partial class SelectOffsetTypeWnd : Window
    {
        /// <summary>
        /// Detector whose attributes drive both the radio-button layout and the OK result; it is
        /// assigned in the constructor before any read.
        /// </summary>
        private Detector Instance = null;

        /// <summary>
        /// Result read by the caller after the dialog returns true; it keeps None when the dialog
        /// closes without a choice.
        /// </summary>
        public int _setCorrectOption = (int)PresetOffsetOption.None;

        public SelectOffsetTypeWnd(Detector detector)
        {
            // InitializeComponent creates the named label and radio buttons, so it must run before
            // OpenPresetOffsetHint touches them.
            this.InitializeComponent();
            this.Instance = detector;
            this.Owner = Application.Current.MainWindow;
            this._labSelectOffset.Content = "Please select offset type for gain";
            OpenPresetOffsetHint();
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            // Maps the checked radio button to an option: xSWPreOffsetRB yields HWPreOffset, and
            // the option stays None when neither button is checked.
            PresetOffsetOption lCorrectOption = PresetOffsetOption.None;
            if (this.xSWPreOffsetRB.IsChecked == true)
            {
                lCorrectOption = PresetOffsetOption.HWPreOffset;
            }
            else if (this.xSWPostOffsetRB.IsChecked == true)
            {
                lCorrectOption = PresetOffsetOption.SWPostOffset;
            }

            int nCorrectOptionMask = 0x30003;

            // bIsAllCorrectOption is true when the current option shares any bit with the mask;
            // bOnlyPreSw is true when it has no bit outside the mask, so a value of 0 also passes
            // that second test.
            bool bIsAllCorrectOption = (nCorrectOptionMask & Instance.Prop_Attr_CurrentCorrectOption) != 0;
            bool bOnlyPreSw = (Instance.Prop_Attr_CurrentCorrectOption & ~nCorrectOptionMask) == 0;

            // Both are true when the current option is non-zero and lies wholly inside the mask;
            // the handler then returns without setting DialogResult, so the window stays open and
            // _setCorrectOption keeps its value.
            if (bIsAllCorrectOption && bOnlyPreSw)
            {
                return;
            }

            if (bIsAllCorrectOption)
            {
                // When masked and unmasked bits are mixed, only the masked part is kept and the
                // radio buttons are ignored, e.g. 0x10101 & 0x30003 = 0x10001.
                _setCorrectOption = Instance.Prop_Attr_CurrentCorrectOption & nCorrectOptionMask;
            }

            else if (lCorrectOption != PresetOffsetOption.None)
            {
                _setCorrectOption = (int)lCorrectOption;
            }
            else
            {
                // With no mask bits and no checked button the result falls back to HWPreOffset, so
                // an OK that closes the dialog never reports None.
                _setCorrectOption = (int)PresetOffsetOption.HWPreOffset;
            }

            // Setting DialogResult closes the modal dialog and makes ShowDialog return true, which
            // is when the caller should read _setCorrectOption.
            DialogResult = true;
        }

        private void OpenPresetOffsetHint()
        {
            // Chooses visibility and the default check from the product number, then refines them
            // by trigger mode, free-sync sub-flow and prep-cap mode read from the detector.
            Enm_ProdType ProdType = (Enm_ProdType)this.Instance.Prop_Attr_UROM_ProductNo;
            switch (ProdType)
            {
                case Enm_ProdType.PROD_TYPE_1717C7_SOC_V2x:
                case Enm_ProdType.PROD_TYPE_1717C7_SOC_V20:
                    {
                        this.xSWPostOffsetRB.Visibility = Visibility.Visible;
                        this.xSWPostOffsetRB.IsChecked = true;
                        // For these product types the post radio is always shown and checked; the
                        // pre radio is hidden for trigger mode 1, for mode 5 with sub-flow 3, and
                        // for mode 3 with prep-cap mode 1.
                        if ((5 == Instance.Prop_Attr_UROM_TriggerMode && 3 == Instance.Prop_Attr_UROM_FreesyncSubFlow) ||
                            1 == Instance.Prop_Attr_UROM_TriggerMode ||
                            (3 == Instance.Prop_Attr_UROM_TriggerMode && 1 == Instance.Prop_Attr_UROM_PrepCapMode))
                        {
                            this.xSWPreOffsetRB.Visibility = Visibility.Collapsed;
                        }
                        else
                        {
                            this.xSWPreOffsetRB.Visibility = Visibility.Visible;
                        }
                        break;
                    }
                default:
                    {
                        // For every other product, trigger mode 3 with prep-cap mode 1 leaves only
                        // the pre radio, checked, and skips the per-product rules below.
                        if (3 == Instance.Prop_Attr_UROM_TriggerMode && 1 == Instance.Prop_Attr_UROM_PrepCapMode)
                        {
                            this.xSWPostOffsetRB.Visibility = Visibility.Collapsed;
                            this.xSWPreOffsetRB.Visibility = Visibility.Visible;
                            this.xSWPreOffsetRB.IsChecked = true;
                            break;
                        }
                        // Baseline for the remaining products is both buttons shown with pre
                        // checked; the inner switch only overrides parts of it.
                        this.xSWPostOffsetRB.Visibility = Visibility.Visible;
                        this.xSWPreOffsetRB.Visibility = Visibility.Visible;
                        this.xSWPreOffsetRB.IsChecked = true;
                        switch (ProdType)
                        {
                            case Enm_ProdType.PROD_TYPE_1717MGV_SOC_V10_X:
                                {
                                    // Only the post radio is offered for this product.
                                    this.xSWPreOffsetRB.Visibility = Visibility.Collapsed;
                                    this.xSWPostOffsetRB.IsChecked = true;
                                    break;
                                }
                            case Enm_ProdType.PROD_TYPE_1717_948A:
                            case Enm_ProdType.PROD_TYPE_2530W_SOC_V1X:
                                {
                                    this.xSWPreOffsetRB.Visibility = Visibility.Visible;
                                    this.xSWPreOffsetRB.IsChecked = true;
                                    break;
                                }
                            case Enm_ProdType.PROD_TYPE_1717_SOC_V10:
                            case Enm_ProdType.PROD_TYPE_1212A_SOC_V10:
                            case Enm_ProdType.PROD_TYPE_1212B_SOC_V10:
                            case Enm_ProdType.PROD_TYPE_1212C_SOC_V11:
                            case Enm_ProdType.PROD_TYPE_1012C_SOC_V11:
                            case Enm_ProdType.PROD_TYPE_1717C_SOC_V11:
                            case Enm_ProdType.PROD_TYPE_0909C_SOC_V21:
                            case Enm_ProdType.PROD_TYPE_1212G_SOC_V10:
                                {
                                    // Trigger mode 5 with sub-flow 3 hides pre and checks post;
                                    // any other mode keeps the baseline.
                                    if (5 == Instance.Prop_Attr_UROM_TriggerMode && 3 == Instance.Prop_Attr_UROM_FreesyncSubFlow)
                                    {
                                        this.xSWPreOffsetRB.Visibility = Visibility.Collapsed;
                                        this.xSWPostOffsetRB.IsChecked = true;
                                    }
                                    else
                                    {
                                        this.xSWPreOffsetRB.Visibility = Visibility.Visible;
                                        this.xSWPreOffsetRB.IsChecked = true;
                                    }
                                    break;
                                }
                            case Enm_ProdType.PROD_TYPE_1417H_SOC_V11:
                            case Enm_ProdType.PROD_TYPE_1417PDW_SOC_X22:
                            case Enm_ProdType.PROD_TYPE_1417MG_SOC_V40:
                            case Enm_ProdType.PROD_TYPE_1012H_SOC_V40:
                            case Enm_ProdType.PROD_TYPE_1620C_SOC_V40:
                            case Enm_ProdType.PROD_TYPE_3025C_SOC_V40:
                            case Enm_ProdType.PROD_TYPE_2530M_SOC_X22:
                            case Enm_ProdType.PROD_TYPE_2530C_SOC_X22:
                            case Enm_ProdType.PROD_TYPE_3540M37SE_SOC_X22:
                            case Enm_ProdType.PROD_TYPE_3545PF10W_SOC_X22:
                            case Enm_ProdType.PROD_TYPE_2530MG_V2123D_SOC_X22:
                            case Enm_ProdType.PROD_TYPE_1520S_SOC_X2C:
                            case Enm_ProdType.PROD_TYPE_1012C_SOC_X22_E:
                            case Enm_ProdType.PROD_TYPE_1417_SOC_X20:
                            case Enm_ProdType.PROD_TYPE_1212G_SOC_X20:
                            case Enm_ProdType.PROD_TYPE_1700x1000_SOC_V40ida:
                            case Enm_ProdType.PROD_TYPE_3040PDW_SOC_X22:
                            case Enm_ProdType.PROD_TYPE_2530H_SOC_X22:
                            case Enm_ProdType.PROD_TYPE_1520C_SOC_X22:
                                {
                                    // These products always get post only, checked.
                                    this.xSWPreOffsetRB.Visibility = Visibility.Collapsed;
                                    this.xSWPostOffsetRB.IsChecked = true;
                                    break;
                                }
                            case Enm_ProdType.PROD_TYPE_1012H_SOC_V41:
                            case Enm_ProdType.PROD_TYPE_1717C7_SOC_V10:
                            case Enm_ProdType.PROD_TYPE_1717C_SOC_V17:
                            case Enm_ProdType.PROD_TYPE_1717M_SOC_V17:
                            case Enm_ProdType.PROD_TYPE_1012C_SOC_V16_E:
                            case Enm_ProdType.PROD_TYPE_1212_SOC_V17:
                            case Enm_ProdType.PROD_TYPE_1417_SOC_V17:
                            case Enm_ProdType.PROD_TYPE_1212M_SOC_V17:
                            case Enm_ProdType.PROD_TYPE_1417M_SOC_V17:
                                // These listed products, like any unlisted one, keep the baseline
                                // of both buttons shown with pre checked.
                                break;
                            default:
                                break;
                        }
                        break;
                    }
            }
        }
    }
}
