/*
 * Builds the correction study page and picks its view model from the detector's product number.
 * Product types in the case list get a CorrectionDynamicStudyPageVM and every other type gets a
 * CorrectionStudyPageVM, both held in one field of the base view-model type. The chosen view model
 * receives the page's progress bar, becomes the DataContext and registers its callbacks while the
 * constructor runs. After that, Loaded passes the navigation service to the view model, and
 * visibility changes add or remove its callbacks.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using iDetector;
using CorrectUI.ViewModel;


namespace CorrectUI
{
    public partial class CorrectionStudyPage : Page
    {
        /// <summary>
        /// Set once in the constructor to either the dynamic or the plain study view model; the
        /// handlers below use it without checking which one it is.
        /// </summary>
        private CorrectionStudyPageVM CorrectionStudyPageVM;

        public CorrectionStudyPage(DetectorInfo instance)
        {
            InitializeComponent();

            // The raw product number is cast straight to Enm_ProdType, so a number with no
            // matching member reaches the default branch.
            Enm_ProdType type = (Enm_ProdType)instance.Detector.Prop_Attr_UROM_ProductNo;

            // Each listed case label falls through to one shared block, so a product type gets the
            // dynamic study view model only if its label is added to this list.
            switch (type)
            {
                case Enm_ProdType.FPD_N1417V:
                case Enm_ProdType.FPD_N1417_UC:

                case Enm_ProdType.FPD_N1717UD1:

                case Enm_ProdType.FPD_N1717UD1_CAS2:

                case Enm_ProdType.FPD_N1417UD1_CAS2:

                case Enm_ProdType.FPD_N127UD1_CAS2:

                case Enm_ProdType.FPD_MM3686N1717:
                case Enm_ProdType.FPD_Medical:
                case Enm_ProdType.FPD_N1717UD1_CAS2_HALCnFOV:

                case Enm_ProdType.FPD_N1717UD2_PaxScan:

                case Enm_ProdType.FPD_N1417UD3:

                case Enm_ProdType.FPD_N1717UD1_CAS3:

                case Enm_ProdType.FPD_N1417UD2_HCG:

                case Enm_ProdType.FPD_N1417UD2_HCG_HALCnFOV:

                case Enm_ProdType.FPD_N1417UD1_HALCn:

                case Enm_ProdType.FPD_N1417UD3_HALCn:

                case Enm_ProdType.FPD_N1717UD3_HALCn:

                case Enm_ProdType.FPD_N1417V2:

                case Enm_ProdType.FPD_PSN1417UD1:

                case Enm_ProdType.FPD_HUGEPS1417UD1:

                case Enm_ProdType.FPD_N1417UD2:

                case Enm_ProdType.FPD_N1417UD3_V4:

                    {
                        CorrectionStudyPageVM = new CorrectionDynamicStudyPageVM(instance);
                    }break;

                // Any product type not listed above, including unknown numbers, uses the plain
                // study view model.
                default:
                    {
                        CorrectionStudyPageVM = new CorrectionStudyPageVM(instance);
                    }break;
            }
          
            // The view model gets the progress bar control itself, not a binding to it.
            CorrectionStudyPageVM.ProgressTimer = xProgressBar;
            this.DataContext = CorrectionStudyPageVM;
            // Callbacks are registered here, before Loaded or any visibility change has fired.
            CorrectionStudyPageVM.AddCallbackHandler();

            this.IsVisibleChanged += VisibleChanged;
            this.Loaded += Onload;
        }

        void Onload(object sender, RoutedEventArgs e)
        {
            // NavigationService is null when the page is not hosted in a navigation container, and
            // then the view model is never given one.
            if (this.NavigationService != null)
            {
                CorrectionStudyPageVM.InitNavigationService(NavigationService);
            }
        }

        void VisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // NewValue is true when the page becomes visible; callbacks are re-added only if the
            // page is hosted for navigation, but they are removed on every hide.
            if ((bool)e.NewValue)
            {
                if (this.NavigationService != null)
                {
                    CorrectionStudyPageVM.AddCallbackHandler();
                }
            }
            else
            {
                CorrectionStudyPageVM.RemoveCallbackHandler();
            }
        }
    }
}
