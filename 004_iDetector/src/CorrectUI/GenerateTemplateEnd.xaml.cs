/*
 * Final template generation page; its back action routes to one of three acquisition pages based
 * on the detector's product type. Products with a dynamic gain-defect flow go to
 * GenerateDynamicGainDefectPage, XD0808I goes to the dynamic lag acquisition, and every other
 * value goes to the defect page. The detector bundle and dose algorithm are stored so they can be
 * passed on to the chosen page.
 */
using System.Windows;
using System.Windows.Controls;
using iDetector;

namespace CorrectUI
{
    /// <summary>
    /// Interaction logic for GenerateTemplateEnd.xaml
    /// </summary>
    public partial class GenerateTemplateEnd : Page
    {
        DoseAlgorithm DoseAlgorithm;
        DetectorInfo DetInstance;

        public GenerateTemplateEnd(DetectorInfo instance, DoseAlgorithm doseAlgorithm)
        {
            InitializeComponent();
            this.DoseAlgorithm = doseAlgorithm;
            DetInstance = instance;
        }

        private void OnBrowseBack(object sender, RoutedEventArgs e)
        {
            if (NavigationService != null)
            {
                // The raw product number is cast directly, so a value with no matching name still
                // reaches the switch and falls to default.
                Enm_ProdType prodMode = (Enm_ProdType)DetInstance.Detector.Prop_Attr_UROM_ProductNo;
                // Unknow is grouped with the dynamic products, so an unidentified detector takes
                // the gain-defect path.
                switch (prodMode)
                {
                    case Enm_ProdType.XD1611P: //静动态切换
                    case Enm_ProdType.XD0909P:
                    case Enm_ProdType.XD2121P:
                    case Enm_ProdType.XD1717P:
                    case Enm_ProdType.XD0812P:

                    case Enm_ProdType.XD1616P:
                    case Enm_ProdType.XD0909I:
                    case Enm_ProdType.X75_59:
                    case Enm_ProdType.XD1013P:

                    case Enm_ProdType.XD4343P:
                    case Enm_ProdType.XD1617I:
                    case Enm_ProdType.Unknow:
                    case Enm_ProdType.Binning1byt425Row4k:
                    case Enm_ProdType.BingingCameraTest:
                    case Enm_ProdType.XD1012PT:
                    case Enm_ProdType.XD1013PT:
                    case Enm_ProdType.XD1417P:

                    case Enm_ProdType.XD0808PT:
                    case Enm_ProdType.XD1417C:
                    case Enm_ProdType.XD1417C_Test:
                    case Enm_ProdType.DY4343C:
                    case Enm_ProdType.DR0908E_9Mode:

                    case Enm_ProdType.Detector_1RDI1223C:
                        // All cases stacked above this call share it; add a product here to give
                        // it the dynamic gain-defect step.
                        NavigationService.Navigate(new GenerateDynamicGainDefectPage(this.DetInstance, DoseAlgorithm));
                        break;
                    case Enm_ProdType.XD0808I:
                        // The lag file type makes that page use its defect view model and show the
                        // load-file button.
                        NavigationService.Navigate(new GenerateDynamicAcqPage(this.DetInstance, DoseAlgorithm, Enm_FileTypes.Enm_File_Lag));
                        break;
                    case Enm_ProdType.Center8M:
                    case Enm_ProdType.XD0808P:
                    case Enm_ProdType.XD0808C:
                    case Enm_ProdType.XD0909C:
                    case Enm_ProdType.XD1010C:
                    case Enm_ProdType.Peph0808N:
                    case Enm_ProdType.PephS0808N:
                    case Enm_ProdType.XD0808CM:
                    case Enm_ProdType.XD1010CM:
                    case Enm_ProdType.DR0505D_9Mode:
                    case Enm_ProdType.Peph0606N:
                    case Enm_ProdType.DR3131V_4Mode:
                    case Enm_ProdType.XD1313PT:
                    case Enm_ProdType.XD1313PT3236:
                    // The named cases above default behave exactly like it; any unlisted product
                    // number also ends here, with false passed to the defect page.
                    default:
                        NavigationService.Navigate(new GenerateDefectPage(this.DetInstance, this.DoseAlgorithm, false));
                        break;

                }
            }
        }
    }
}
