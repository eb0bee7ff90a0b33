/*
 * A list control of correction files is tuned to a product: the constructor builds the XAML tree,
 * keeps the file type, then hides the grid columns that do not apply to the given product ID.
 * Callers read the current selection through FileList and the full row set through ItemCollection.
 * Column hiding happens once, at construction, and nothing restores removed columns, so a product
 * change needs a new instance.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
namespace iDetector
{
    /// <summary>
    /// Interaction logic for HWFileList.xaml
    /// </summary>
    public partial class HWFileList : UserControl
    {
        /// <summary>
        /// Set only in the constructor and exposed read-only through FileType.
        /// </summary>
        private Enm_FileTypes fileType;

        public Enm_FileTypes FileType
        {
            get
            {
                return fileType;
            }
        }

        /// <summary>
        /// Uses the as-cast, so this is null when no row is selected or when the selected row is
        /// not an FPDCorrFileList.
        /// </summary>
        public FPDCorrFileList FileList
        {
            get
            {
                return xListView.SelectedItem as FPDCorrFileList;
            }
        }

        public ItemCollection ItemCollection
        {
            get
            {
                return xListView.Items;
            }
        }
        /// <summary>
        /// InitializeComponent has to run first, because the xView and column fields InitPanel
        /// removes are created by it.
        /// </summary>
        public HWFileList(int productID, Enm_FileTypes _fileType)
        {
            InitializeComponent();

            fileType = _fileType;

            InitPanel(productID);
        }

        private void InitPanel(int productID)
        {
            // The raw int is cast without a range check; an ID matching no listed case falls to
            // default and keeps every column up to this point.
            switch ((Enm_ProdType)productID)
            {
                case Enm_ProdType.E2735_3336_96V:
                case Enm_ProdType.E1921_0909:
                case Enm_ProdType.E1921_0909_96V:
                case Enm_ProdType.E1717_3436:
                case Enm_ProdType.E1717_17:
                case Enm_ProdType.E2020_3030_32V:
                case Enm_ProdType.PE_Product1:
                    xView.Columns.Remove(xZoom);
                    break;
                // This group keeps Binning, Validity and Desp but hides PGA and Zoom.
                case Enm_ProdType.E2520_25: // E2520
                case Enm_ProdType.PE_3636_IGZO_VCOM10:
                case Enm_ProdType.PE_3636_IGZO_VCOM10V2:
                case Enm_ProdType.E2520_25H:
                case Enm_ProdType.Dalsatro_Jaltaro_22C_DF_1:
                case Enm_ProdType.Dalsatro_Jaltaro_2530C:
                case Enm_ProdType.PE_1717_DF3_1:
                    xView.Columns.Remove(xPGA);
                    xView.Columns.Remove(xZoom);
                    break;
                // The largest group hides five columns, for example E1207 loses PGA, Binning,
                // Zoom, Validity and Desp here, then FullWell and ROIRange below.
                case Enm_ProdType.E1207: //  Mercury 1207
                case Enm_ProdType.E1512: //  Mercury 1512
                case Enm_ProdType.E1717_30: //  Mercury 1717
                case Enm_ProdType.EIRAY_Product1:
                case Enm_ProdType.DORTEFEN_4343N:
                case Enm_ProdType.PE431V002_C: //  Mercury 4343N
                case Enm_ProdType.E1921_30_C: //  Mercury 1921
                case Enm_ProdType.DalneDex:
                case Enm_ProdType.Mercury_0909_2: //  Mercury 0909_2
                case Enm_ProdType.DalneDex_2517DX2:
                case Enm_ProdType.ZallaRo_Intereye_22FW:
                case Enm_ProdType.ALLANO_14JF_xray_Sensor:
                case Enm_ProdType.E1717_30_B_SR:
                case Enm_ProdType.E1921_30B_SR:
                case Enm_ProdType.PE_1717_30B_SR3:
                case Enm_ProdType.AdfPlus:
                case Enm_ProdType.Mercury3030Rev4:
                case Enm_ProdType.DRX1600:
                case Enm_ProdType.PE_1717M_SR_VA:
                case Enm_ProdType.E1207Rev27_SR1_DalneDex_PQ:
                case Enm_ProdType.DRX3335:
                case Enm_ProdType.PE_1717_30B_SR3_VA:
                case Enm_ProdType.PE_2520M_SR_VA:
                case Enm_ProdType.Mercury_2517DX2:
                case Enm_ProdType.PE_1717M_SR_3M:
                case Enm_ProdType.Mercury_1717_3030H:
                case Enm_ProdType.PE_1921M_SR_3M:
                case Enm_ProdType.PE_1921M_SR_VA:
                case Enm_ProdType.DRX3643_GateLift:
                case Enm_ProdType.DRX1528:
                    xView.Columns.Remove(xPGA);
                    xView.Columns.Remove(xBinning);
                    xView.Columns.Remove(xZoom);
                    xView.Columns.Remove(xValidity);
                    xView.Columns.Remove(xDesp);
                    break;
                default:
                    break;
            }

            // Applies to every product ID, listed or not: only E2520_25 keeps FullWell and
            // ROIRange, while E2520_25H, though grouped with it above, loses them.
            if ((Enm_ProdType)productID != Enm_ProdType.E2520_25)
            {
                xView.Columns.Remove(xFullWell);
                xView.Columns.Remove(xROIRange);
            }
        }
    }
}
