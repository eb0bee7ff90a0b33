/*
 * Shows a captured frame and lets the user overlay AFE and gate boundary lines on it. Initialize
 * asks the SDK for every product. It keeps the AFE layouts of products whose full width equals the
 * frame width and the gate layouts of products whose full height equals its height, removes
 * duplicates and fills the two combo boxes in list order. Each checkbox then passes the entry at
 * its combo's SelectedIndex to the image view to start drawing, or passes zeros to stop.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace iDetector
{
    /// <summary>
    /// GateAfePage.xaml 的交互逻辑
    /// </summary>
    public partial class GateAfePage : Window
    {
        #region 内部变量
        private int nWidth;
        private int nHeight;
        private int nLength;
        private byte[] imageData;                                 /*原始数据*/
        private List<AfeLineInfo> afeLineInfoList;                /*保存afe线配置*/
        private List<GateLineInfo> gateLineInfoList;              /*保存gate线配置*/
        #endregion
        /*界面构造函数*/
        public GateAfePage(GateValueInfo info)
        {
            InitializeComponent();
            Owner = Application.Current.MainWindow;
            Initialize(info);
            // The view paints only while visible: the frame given above is shown again once it is.
            ContentRendered += (s, e) => ImageViewCtrl.DisplayImage(imageData, nWidth, nHeight);
        }
        /*初始化*/
        private int Initialize(GateValueInfo info)
        {            
            this.nWidth = info.nWidth;
            this.nHeight = info.nHeight;
            this.nLength = this.nWidth * this.nHeight * 2;
            this.afeLineInfoList = new List<AfeLineInfo>();
            this.gateLineInfoList = new List<GateLineInfo>();
            int nProdCount = 0;
            // The product list takes two SDK calls: first the count, then an unmanaged buffer of
            // count × sizeof(ProdInfo). The buffer is copied into the managed array and freed
            // before the array is used.
            int Result = SdkInterface.GetProdCount(ref nProdCount);
            ProdInfo[] prodInfoArray = new ProdInfo[nProdCount];        
            IntPtr prodBufferPtr = Marshal.AllocHGlobal(nProdCount * Marshal.SizeOf(typeof(ProdInfo)));
            Result = SdkInterface.GetProdList(prodBufferPtr, nProdCount);
            SdkParamConvertor<ProdInfo>.IntPtrToStructArray(prodBufferPtr, ref prodInfoArray);
            Marshal.FreeHGlobal(prodBufferPtr);
            // cnt counts matches from both checks below, so a product whose width and height both
            // fit adds 2.
            int cnt=0;
            foreach(ProdInfo tempInfo in prodInfoArray)
            {
                SdkInterface.ProdInfoEx tempExInfo = new SdkInterface.ProdInfoEx();
                Result = SdkInterface.GetProdInfoEx(tempInfo.nProdNo, ref tempExInfo);
                //获取一行afe线的配置
                if (this.nWidth == tempExInfo.nFullWidth)
                {
                    AfeLineInfo tempAfeinfo = new AfeLineInfo();
                    tempAfeinfo.nWidth = this.nWidth;
                    tempAfeinfo.nAfeSize = tempExInfo.nAfeChSize;
                    afeLineInfoList.Add(tempAfeinfo);
                    cnt++; 
                }
                //获取一行gate线的配置
                if (this.nHeight == tempExInfo.nFullHeight)
                {
                    GateLineInfo tempGateinfo = new GateLineInfo();
                    tempGateinfo.nHeight = this.nHeight;
                    tempGateinfo.nGateSize = tempExInfo.nGateSize;
                    tempGateinfo.nGateEdge = tempExInfo.nGateEdge;
                    gateLineInfoList.Add(tempGateinfo);
                    cnt++;
                }
            }
            //从afe线配置中移出重复的单位配置
            afeLineInfoList = afeLineInfoList.Distinct().ToList();
            //从gate线配置中移出重复的单位配置
            gateLineInfoList = gateLineInfoList.Distinct().ToList();
            //定义GicComBox显示内容
            AddGicComBox();
            //定义AfeComBox显示内容
            AddAfeComBox();
            ImageViewCtrl.ShowImageListView(false);    //不显示图像列表
            ImageViewCtrl.CollapsedOperationImageButton(true);  //隐藏图像操作界面
            ImageViewCtrl.CollapsedFpsAndFramesGrid(true);
            //图像数据格式转换
            imageData = new byte[nLength];
            // Copies nLength bytes, two per pixel (a 3072×3072 frame gives 18,874,368), so
            // info.ImgData must hold at least that many bytes.
            Buffer.BlockCopy(info.ImgData, 0, imageData, 0, nLength);
            ImageViewCtrl.ImgViewWidth = nWidth;
            ImageViewCtrl.ImgViewHeight = nHeight;  
            ImageViewCtrl.DisplayImage(imageData,nWidth, nHeight);
            // A checkbox is enabled only when its combo has entries and more than one match was
            // counted overall. A single product matching only the width leaves cnt at 1 and the
            // AFE box disabled, while one matching both width and height gives 2 and enables both.
            if ((AfeComBox.Items.Count > 0) && (cnt > 1))
            {
                AfeCheckBox.IsEnabled = true;               
            }
            else
            {
                AfeCheckBox.IsEnabled = false;               
            }
            if ((GicComBox.Items.Count > 0) && (cnt > 1))
            {
                GicCheckBox.IsEnabled = true;                
            }
            else
            {
                GicCheckBox.IsEnabled = false;               
            }
            return 0;
        }
        /*启用/禁用某一GIC线绘制*/
        private void GicCheckBox_Click(object sender, RoutedEventArgs e)
        {
            if (true == GicCheckBox.IsChecked)
            {
                // The combo box stays locked while lines are drawn, so the entry used here can't
                // change until the box is unchecked. SelectedIndex indexes gateLineInfoList
                // directly; this holds because AddGicComBox adds exactly one item per entry, in
                // list order; the first entry is selected when the box is filled.
                GicComBox.IsEnabled = false;
                //启用GIC线绘制              
                ImageViewCtrl.StartGICLine(true, this.gateLineInfoList[GicComBox.SelectedIndex].nHeight, this.gateLineInfoList[GicComBox.SelectedIndex].nGateSize, this.gateLineInfoList[GicComBox.SelectedIndex].nGateEdge);
            }
            else
            {
                GicComBox.IsEnabled = true;
                //禁用GIC线绘制  
                ImageViewCtrl.StartGICLine(false, 0, 0, 0);
            }
        }
        /*启用/禁用某一AFE线绘制*/
        private void AfeCheckBox_Click(object sender, RoutedEventArgs e)
        {
            if (true == AfeCheckBox.IsChecked)
            {
                // As with the gate box, the combo stays locked while lines are shown, and
                // SelectedIndex maps onto afeLineInfoList because AddAfeComBox adds one item per
                // entry, in order.
                AfeComBox.IsEnabled = false;
                //启用AFE线绘制
                ImageViewCtrl.StartAFELine(true, this.afeLineInfoList[AfeComBox.SelectedIndex].nWidth, this.afeLineInfoList[AfeComBox.SelectedIndex].nAfeSize);
            }
            else
            {
                AfeComBox.IsEnabled = true;
                //禁用AFE线绘制  
                ImageViewCtrl.StartAFELine(false, 0, 0);
            }
        }
        /*添加AfeComBox的显示*/
        private void AddAfeComBox()
        {
            int Len = afeLineInfoList.Count();
            for (int i = 0; i < Len; i++ )
            {
                // Even split: width 3072 with size 128 shows "128*24".
                if (0 == (afeLineInfoList[i].nWidth % afeLineInfoList[i].nAfeSize))
                {
                    int aCount = afeLineInfoList[i].nWidth / afeLineInfoList[i].nAfeSize;
                    AfeComBox.Items.Add(afeLineInfoList[i].nAfeSize + "*" + aCount);
                }
                else if (2448 == afeLineInfoList[i].nWidth && 256 == afeLineInfoList[i].nAfeSize)
                {
                    // Width 2448 with size 256 leaves 144 over (2448 % 256), and this case shows
                    // it as 200 + 8 blocks of 256 + 200, which sums to 2448.
                    AfeComBox.Items.Add("200+" + afeLineInfoList[i].nAfeSize + "*8+" + 200);
                }
                else
                {
                    // Any other remainder is shown after the full blocks: width 3000 with size 256
                    // gives "256*11+184".
                    int count1 = afeLineInfoList[i].nWidth / afeLineInfoList[i].nAfeSize;
                    int count2 = afeLineInfoList[i].nWidth % afeLineInfoList[i].nAfeSize;
                    AfeComBox.Items.Add(afeLineInfoList[i].nAfeSize + "*" + count1 + "+" + count2);
                }
                              
            }
            // Selecting the first entry keeps SelectedIndex valid for the checkbox handler. An
            // empty list leaves it at -1, and Initialize then keeps the checkbox disabled.
            AfeComBox.SelectedIndex = Len > 0 ? 0 : -1;
        }
        /*添加GicComBox的显示*/
        private void AddGicComBox()
        {
            int Len = gateLineInfoList.Count();
            for (int i = 0; i < Len; i++)
            {                
                // Gate blocks are counted after nGateEdge is taken off both ends, using integer
                // division. Height 3072, edge 36 and size 500 give (3072 - 72) / 500 = 6, shown as
                // "36+500*6+36". Edge 0 and size 512 show "512*6".
                int gCount = (gateLineInfoList[i].nHeight - 2 * gateLineInfoList[i].nGateEdge) / gateLineInfoList[i].nGateSize;
                if (0 != gateLineInfoList[i].nGateEdge)
                {
                    GicComBox.Items.Add(gateLineInfoList[i].nGateEdge + "+" + gateLineInfoList[i].nGateSize + "*" + gCount+ "+" + gateLineInfoList[i].nGateEdge);
                }
                else
                {
                    GicComBox.Items.Add(gateLineInfoList[i].nGateSize + "*" + gCount);
                }                
            }
            // Same first-entry selection as the AFE box, because GicCheckBox_Click indexes
            // gateLineInfoList with it.
            GicComBox.SelectedIndex = Len > 0 ? 0 : -1;
        }
    }
}
