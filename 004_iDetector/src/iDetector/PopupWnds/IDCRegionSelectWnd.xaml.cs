using System;
using System.Runtime.InteropServices;
using System.Windows;

namespace iDetector.PopupWnds
{
    /// <summary>
    /// AEC region select: shows the current image with its gate/AFE cells; the cells picked are
    /// written straight into the caller's state buffer (one byte per cell, gate * AfeCount + afe).
    /// </summary>
    public partial class IDCRegionSelectWnd : Window
    {
        /// <summary>
        /// Region state the SDK sends with event 2017.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct RegionSelectState
        {
            public ushort usAfeSize;
        }

        private TelmeNiaImageData mImage;
        private byte[] mState;
        private Detector Instance;

        public IDCRegionSelectWnd(TelmeNiaImageData image, ref byte[] state, Detector instance)
        {
            InitializeComponent();
            this.ShowInTaskbar = false;
            this.Owner = Application.Current.MainWindow;
            mImage = image;
            mState = state;
            Instance = instance;
            this.DataContext = new IDCRegionSelectWndVM();
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            int width = Instance.Prop_Attr_Width;
            int height = Instance.Prop_Attr_Height;
            int pixel = Instance.Prop_Attr_Prod_PhysicalPixelSize;
            int gateSize = Instance.Prop_Attr_Prod_PhysicalGateSize / pixel;
            int afeSize = Instance.Prop_Attr_Prod_PhysicalAfeChSize / pixel;
            int topEdge = Instance.Prop_Attr_Prod_PhysicalGateTopEdgeSize / pixel;
            int bottomEdge = Instance.Prop_Attr_Prod_PhysicalGateBottomEdgeSize / pixel;
            int rightEdge = width % afeSize;
            // The same cell counts as the image view's region state, so the flat index
            // gate * afeCount + afe means the same cell in both.
            int gateCount = (height - topEdge - bottomEdge) / gateSize;
            int afeCount = (width - rightEdge) / afeSize;

            xRegionPresent.SetImageSize(width, height);
            if (mImage != null && mImage.ImgData != null)
            {
                xRegionPresent.DisplayImage(mImage.ImgData, mImage.nWidth, mImage.nHeight);
            }
            // Gates run down the height, as the acquire page's region info says (product 152 not).
            xRegionPresent.DrawLine(height, width, gateSize, afeSize, topEdge, bottomEdge, 0, rightEdge,
                gateCount, afeCount, (int)Enm_ProdType.PRODUCT_NO_152 != Instance.Prop_Attr_UROM_ProductNo,
                Instance.Prop_Attr_UROM_ProductNo);
            xRegionPresent.UpdateRegionSelectRectGroup(ref mState);
        }

        private void OnOK(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void OnClosed(object sender, EventArgs e)
        {
            xRegionPresent.OnClose();
        }
    }
}
