/*
 * Lets the user pick a binning mode and a zoom mode for a detector. The constructor asks the SDK
 * for each enumeration's items, fills a combo box with them and preselects the item matching the
 * detector's current value. On OK both choices are set as attributes and then a RAM write is
 * invoked through the proxy, whose return code decides Result. Cancel sets Result to false.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace iDetector
{
    /// <summary>
    /// Interaction logic for BinningZoomSetWnd.xaml
    /// </summary>
    public partial class BinningZoomSetWnd : Window
    {
        /// <summary>
        /// Stays false unless OK is pressed and the RAM write invoke returns 1; the caller reads it
        /// after the window closes.
        /// </summary>
        public bool Result;
        private Detector _det;

        public BinningZoomSetWnd(Detector det)
        {
            InitializeComponent();

            ShowInTaskbar = false;
            Owner = Application.Current.MainWindow;
            if (DesignerProperties.GetIsInDesignMode(this)) return;

            _det = det;

            int nCount = 0;
            // Size of one unmanaged item. Each buffer below holds nCount items of this size, e.g.
            // 3 items of 72 bytes need 216 bytes.
            int nLen = Marshal.SizeOf(typeof(EnumItem));
            IntPtr pIntPtr;
            EnumDisplayItem selItem = null;

            
            //
            // Binning Mode Setting
            //
            SdkInterface.GetEnumItemsCount("Enm_Binning", ref nCount);
            {
                // The SDK fills an unmanaged buffer of nCount structs, which is copied into the
                // managed array and freed before the loop uses the copies.
                EnumItem[] arrEnumItem = new EnumItem[nCount];
                pIntPtr = System.Runtime.InteropServices.Marshal.AllocHGlobal(nLen * nCount);
                SdkInterface.GetEnumItemList("Enm_Binning", pIntPtr, nCount);
                SdkParamConvertor<EnumItem>.IntPtrToStructArray(pIntPtr, ref arrEnumItem);
                System.Runtime.InteropServices.Marshal.FreeHGlobal(pIntPtr);

                foreach (EnumItem item in arrEnumItem)
                {
                    EnumDisplayItem comboItem = new EnumDisplayItem();
                    comboItem.Val = item.nVal;
                    comboItem.Label = item.strName;
                    this._comboBinning.Items.Add(comboItem);

                    // The last item whose value equals the detector's current binning mode becomes
                    // the selection.
                    if (item.nVal == det.Prop_Attr_UROM_BinningMode) selItem = comboItem;
                }
            }

            //the selected item must be set after it has been assigned to ComboBox
            _comboBinning.SelectedItem = selItem;

            //
            // Zoom Mode Setting
            //
            SdkInterface.GetEnumItemsCount("Enm_Zoom", ref nCount);
            {
                // nCount was refreshed by the zoom count call, so this array and buffer are sized
                // for the zoom list, not the binning one.
                EnumItem[] arrEnumItem = new EnumItem[nCount];
                pIntPtr = System.Runtime.InteropServices.Marshal.AllocHGlobal(nLen * nCount);
                SdkInterface.GetEnumItemList("Enm_Zoom", pIntPtr, nCount);
                SdkParamConvertor<EnumItem>.IntPtrToStructArray(pIntPtr, ref arrEnumItem);
                System.Runtime.InteropServices.Marshal.FreeHGlobal(pIntPtr);

                foreach (EnumItem item in arrEnumItem)
                {
                    EnumDisplayItem comboItem = new EnumDisplayItem();
                    comboItem.Val = item.nVal;
                    comboItem.Label = item.strName;
                    this._comboZoom.Items.Add(comboItem);

                    // The same match rule as for binning, against the detector's current zoom
                    // mode.
                    if (item.nVal == det.Prop_Attr_UROM_ZoomMode) selItem = comboItem;
                }

                //the selected item must be set after it has been assigned to ComboBox
                _comboZoom.SelectedItem = selItem;
            }
        }

        public virtual Detector Instance
        {
            get { return _det; }
            set { _det = value; }
        }

        private void Button_Click_OK(object sender, RoutedEventArgs e)
        {
            // Casts the Val stored in each selected display item back to the SDK enum.
            Enm_Binning eBinning = (Enm_Binning)(_comboBinning.SelectedItem as EnumDisplayItem).Val;
            Enm_Zoom eZoom = (Enm_Zoom)(_comboZoom.SelectedItem as EnumDisplayItem).Val;

            // The choice is written to the detector's RAM; Result tells the page the command was
            // accepted, and the page waits for its feedback.
            SdkInterface.SetAttr(_det.ID, (int)Enm_AttrId.Attr_UROM_BinningMode_W, (int)eBinning);
            SdkInterface.SetAttr(_det.ID, (int)Enm_AttrId.Attr_UROM_ZoomMode_W, (int)eZoom);
            // Both attributes are set before the RAM write is invoked; only a return value of 1
            // from that invoke sets Result to true.
            Result = (1 == new SDKInvokeProxy(_det, new Shell(this)).Invoke(DetectorAttrID.RAM_Write_Attrs));
            Close();
        }

        private void Button_Click_Cancel(object sender, RoutedEventArgs e)
        {
            // Cancel writes no attributes to the detector.
            Result = false;
            this.Close();
        }
    }
}
