/*
 * Shows a detector image and overlays a grid of region rectangles indexed gate × AfeRegionCount +
 * afe, with each cell's on/off state kept in RegionList, a byte array shared with the caller.
 * DrawLine sets the grid geometry, and UpdateRegionSelectRectGroup takes the array and draws one
 * rectangle per entry equal to 1. The selection handlers write into both arrays, so these calls
 * come first. With the select toggle on, a right-button drag previews a cell-snapped rectangle
 * and, on release, adds or removes every cell it covers. For product type 152, checkboxes and move
 * buttons instead place four-cell blocks on the gate pairs starting at 2, 5 and 8.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace iDetector
{
    /// <summary>
    /// Interaction logic for FullRegionPresent.xaml
    /// </summary>
    public partial class FullRegionPresent : UserControl, INotifyPropertyChanged
    {
        private const int preRegionGateCount = 2;
        private const int PRE_REGION_AFE_COUNT = 4;
        /// <summary>
        /// Number of gate-pair strips offered for product type 152. It equals the length of
        /// regionInGate and the number of entries added to xRegionIndex, so a strip index from
        /// either can be used on the other.
        /// </summary>
        private const int REGION_COUNT = 3;
        /// <summary>
        /// First afe column of a block placed by RegionSelectionChanged. A block in the second half
        /// starts at this value plus AfeRegionCount / 2, for example 4 + 16 = 20 when
        /// AfeRegionCount is 32.
        /// </summary>
        private const int REGION_DEFAULT_POS = 4;
        //监控变量声明
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged with the given property name. With no subscribers it does
        /// nothing, so the setters below may call it before any binding is attached.
        /// </summary>
        public void PropertyChangedInvoke(string path)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(path));
            }
        }
        /// <summary>
        /// 当前显示器的图像
        /// </summary>
        public IMG.FullRegionProcessor ImgView
        {
            get
            {
                // Returns the view declared in XAML. OnClose sets that view to null, so after
                // closing this returns null.
                return ImageView;
            }
        }
        /// <summary>
        /// Pixel size of the displayed image. It is written through ImgWidth/ImgHeight, whose
        /// setters rebuild the display and drop every region rectangle when the value changes.
        /// </summary>
        private int imgWidth = 0;
        private int imgHeight = 0;
        /// <summary>
        /// Creates and sizes the overlay rectangles. It is built lazily by RegionSelect_Click or
        /// UpdateRegionSelectRectGroup, and the drawing methods dereference it, so one of those two
        /// must have run before any rectangle is drawn.
        /// </summary>
        private RegionRectCreator RectCreator = null;
        /// <summary>
        /// Cell-snapped corners of the drag rectangle in image pixels. They are what the preview
        /// shows and, on release, what UpdateRegionGroup tests each cell against. When dragging
        /// left or up, the start lies to the right of or below the end.
        /// </summary>
        Point mStartPosInImageData_4Paint = new Point();
        Point mEndPosInImageData_4Paint = new Point();
        /// <summary>
        /// Raw image-pixel positions of the mouse at the press and at the latest move or release,
        /// read from ImageView.XPos and ImageView.YPos.
        /// </summary>
        Point mStartPosInImageData = new Point();
        Point mEndPosInImageData = new Point();
        /// <summary>
        /// Overlay rectangle per cell, indexed gate * AfeRegionCount + afe and null where the cell
        /// has none. The selection and block handlers write 1 or 0 into RegionList at the same
        /// index as they add or remove a rectangle. ReleaseRect and ConvertRegionRect take visuals
        /// off the view without touching RegionList.
        /// </summary>
        private RegionRect[] RegionGroup = null;
        /// <summary>
        /// Selection flags, one byte per cell, with the same indexing as RegionGroup.
        /// UpdateRegionSelectRectGroup assigns the caller's array object itself, so the flags
        /// written here are visible to whoever passed it in.
        /// </summary>
        public byte[] RegionList;
        /// <summary>
        /// Cell counts along the gate axis and the afe axis. ConvertRegionRect sets them only when
        /// both cell sizes it receives are non-zero.
        /// </summary>
        private int GateRegionCount = 0;
        private int AfeRegionCount = 0;
        private int GateRegionSize = 0;
        private int AfeRegionSize = 0;
        /// <summary>
        /// Edge sizes from DrawLine. A non-zero edge replaces the span of the first cell (top or
        /// left) or the last cell (bottom or right) on that axis, so a row reads: edge, full cells,
        /// edge. The full cells use ImageView.RegionWidth and RegionHeight.
        /// </summary>
        private int GateTopEdgeSize = 0;
        private int GateBottomEdgeSize = 0;
        private int AfeLeftEdgeSize = 0;
        private int AfeRightEdgeSize = 0;

        /// <summary>
        /// Preview rectangle drawn during a drag. It is kept outside RegionGroup and is removed at
        /// the next press, on a change of drag direction, and on release.
        /// </summary>
        private RegionRect CurPaintRect = null;

        /// <summary>
        /// Screen units per image pixel: ActualWidth / ImgWidth and ActualHeight / ImgHeight of the
        /// image element. Every image-pixel coordinate is multiplied by these before drawing. For a
        /// 1024-pixel-wide image shown 512 units wide, xRatio is 0.5.
        /// </summary>
        private double xRatio = 0;
        private double yRatio = 0;
        /// <summary>
        /// Drag direction seen at the last move. A flip sets bSetRect in PaintRegionRect, so the
        /// preview is recreated from the other corner. Both flags are reset to true at each press.
        /// </summary>
        bool bMoveRight = true;
        bool bMoveBottom = true;
        /// <summary>
        /// True when the current drag adds cells and false when it removes them. MousePressPainter
        /// sets it from the element under the mouse.
        /// </summary>
        bool bIsSelect = true;
        /// <summary>
        /// Grid orientation. True lays gates along Y and afes along X; false swaps the axes.
        /// ConvertRegionRect copies it from DrawLine's bHeightIsGate.
        /// </summary>
        bool bCalGateCountByHeight = true;
        /// <summary>
        /// Product type passed to DrawLine. The value 152 makes UpdateRegionSelectRectGroup also
        /// tick the Left/Center/Right checkboxes.
        /// </summary>
        int nProdType = 0;
        /// <summary>
        /// Wraps the press, move and release painting methods. It is rebuilt on each select-toggle
        /// click and on each UpdateRegionSelectRectGroup call.
        /// </summary>
        private DynamicRectDelegate mDelegate;
        /// <summary>
        /// First gate index of the Left, Center and Right strips. Each strip covers that gate and
        /// the next one: 2 and 3, 5 and 6, 8 and 9. The position in this array matches
        /// xRegionIndex.SelectedIndex and the order of the three checkboxes.
        /// </summary>
        int[] regionInGate = new int[] { 2, 5, 8 };
        public int ImgWidth
        {
            set
            {
                // The change check guards only the redraw; PropertyChanged is raised on every
                // assignment. Dispatcher.Invoke runs the redraw and the rectangle removal
                // synchronously on the UI thread, so a caller on another thread waits until the
                // grid is gone.
                int Old = imgWidth;
                imgWidth = value;
                if (Old != value)
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        UpdateDisplaySize(true);
                        DestoryRect();
                    }));
                this.PropertyChangedInvoke("ImgWidth");
            }
            get
            {
                return imgWidth;
            }
        }

        public int ImgHeight
        {
            set
            {
                // Same pattern as ImgWidth. Setting both dimensions in turn can redraw twice, and
                // the second DestoryRect then finds RegionGroup already null, which ReleaseRect
                // accepts.
                int Old = imgHeight;
                imgHeight = value;
                if (Old != value)
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        UpdateDisplaySize(true);
                        DestoryRect();
                    }));
                this.PropertyChangedInvoke("ImgHeight");
            }
            get
            {
                return imgHeight;
            }
        }

        private int PhysicalPixelSize
        {
            get;
            set;
        }


        private int AcqImgWidth
        {
            get;
            set;
        }

        private int AcqImgHeight
        {
            get;
            set;
        }

        public FullRegionPresent()
        {
            // Connects the property panel to the view and to this control, fills the strip
            // selector and hooks the panel buttons. Right-button presses start out as window
            // width/level adjustment on the view; RegisterEvents swaps that handler out while the
            // select toggle is on.
            InitializeComponent();
            this.ImagePropPanel.SetSource(this.ImageView);
            this.ImagePropPanel.SetImageParamSource(this);


            // The item order must match regionInGate: SelectedIndex 0, 1 and 2 pick gates 2, 5 and
            // 8 in the move handlers.
            this.ImagePropPanel.xRegionIndex.Items.Add("Left");
            this.ImagePropPanel.xRegionIndex.Items.Add("Center");
            this.ImagePropPanel.xRegionIndex.Items.Add("Right");

            this.ImagePropPanel.moveUpBtn.Click += MoveUp_Click;
            this.ImagePropPanel.moveDownBtn.Click += MoveDown_Click;
            this.ImagePropPanel.selectBtn.Click += RegionSelect_Click;

            // All three checkboxes share one handler, which tells them apart by comparing the
            // sender with each checkbox.
            this.ImagePropPanel.btnLeftUsing.Click += RegionSelectionChanged;
            this.ImagePropPanel.btnRightUsing.Click += RegionSelectionChanged;
            this.ImagePropPanel.btnCenterUsing.Click += RegionSelectionChanged;


            // The subscribe methods later remove and re-add this same handler. Removal with a
            // newly created delegate succeeds because delegates compare equal when their target
            // and method match.
            this.MouseRightButtonDown += new MouseButtonEventHandler(ImageView.PrepareAdjustWWAndWL);

            //region 选中框初始化图标
            this.ImagePropPanel.selectBtn.Content = "Select";
            this.ImagePropPanel.selectBtn.ToolTip = "Please use the Right mouse button";
            // If setting the post-processing user code throws, the failure is logged and
            // construction continues.
            try
            {
                PostProcess.SetUserCode("<POSTPROCESS_USER_CODE>");
            }
            catch (Exception)
            {
                Log.Instance().Write("load PostProcess dll failed!");
            }
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
        }
        /// <summary>
        /// 让当前Panel隐藏,防止在别的Panel上出现该Panel
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void HidePanel(object sender, RoutedEventArgs e)
        {
            // Hidden keeps the panel's layout space, unlike the Collapsed state that
            // ShowImageProperyView uses when hiding.
            this.ImagePropPanel.Visibility = Visibility.Hidden;
        }
        /// <summary>
        /// 控制显示小窗口属性块，如果设置为true，打开小窗口属性块。相反
        /// </summary>
        /// <param name="bShow"></param>
        public void ShowImageProperyView(bool bShow)
        {
            this.ImagePropPanel.Visibility = bShow ? Visibility.Visible : Visibility.Collapsed;
        }

        public void OnClose()
        {
            // Order matters here. Rectangles are removed through ImageView.xViewArea, so
            // DestoryRect has to run while the view still exists. Afterwards ImgView returns null,
            // and the methods that reach into ImageView need a view to be present.
            DestoryRect();
            this.ImageView.Deinit();
            this.ImagePropPanel.SetSource(null);
            this.ImageView = null;
            GC.Collect();
        }

        public void DisplayImage(byte[] data, int width, int height)
        {
            try
            {
                // Setting the size first means a frame of a new size clears all region rectangles
                // before it is drawn, while a frame of the same size keeps them. Any exception
                // raised along the way is logged and swallowed.
                this.ImgWidth = width;
                this.ImgHeight = height;
                this.SetFullSizeOfDisplay();
                // ImageView is null after OnClose. In that state the frame is not drawn, but the
                // size is still recorded.
                if (this.ImageView != null)
                {
                    // Width and height are narrowed to UInt16, so values above 65535 keep only
                    // their low 16 bits. Window width/level is recomputed after each frame.
                    this.ImageView.ShowGray16To8Image(data, (UInt16)width, (UInt16)height);
                    this.AdjustWinWith();
                }
            }
            catch (Exception e)
            {
                Log.Instance().Write("DisplayImage Exception:" + e.ToString());
            }
        }

        public void SetImageBuffer(int nPhysicalPixelSize, int nFrames, int width, int height)
        {
            PhysicalPixelSize = nPhysicalPixelSize;
        }


        public void SetImageSize(int nWidth, int nHeight)
        {
            // Goes through the ImgWidth/ImgHeight setters, so a size change clears the rectangles.
            // The size is also recorded as the acquisition size.
            this.ImgWidth = nWidth;
            this.ImgHeight = nHeight;
            AcqImgWidth = nWidth;
            AcqImgHeight = nHeight;
        }

        private void AdjustWinWith()
        {
            this.ImageView.AdjustWinWith();
        }

        private bool IsSameImage(byte[] sourceImg, byte[] destImg)
        {
            // A null source counts as equal, and a null or different-length destination counts as
            // different. Otherwise the bytes in the first eighth of each array are summed as
            // unsigned integers and the sums are compared; for 64-byte arrays, only bytes 0 to 7
            // take part.
            if (sourceImg == null)
                return true;
            if (destImg == null)
                return false;
            if (sourceImg.Length != destImg.Length)
                return false;
            uint scrValue = 0;
            uint dstValue = 0;
            for (int i = 0; i < sourceImg.Length / 8; i++)
            {
                scrValue += sourceImg[i];
                dstValue += destImg[i];
            }
            if (scrValue == dstValue)
                return true;
            return false;
        }

        private void UpdateDisplaySize(bool bFullEnable)
        {
            this.SetFullSizeOfDisplay();
        }
        private void SetFullSizeOfDisplay()
        {

            this.SetDisplaySize(this.ImgWidth, this.ImgHeight);
        }

        private void SetDisplaySize(int width, int height)
        {
            this.ImageView.SetDisplaySize(width, height, true);
        }

        public void ClearLine()
        {
            this.ImageView.ClearLine();
        }

        public void DrawLine(int nHeight, int nWidth, int nGateSize, int nAfeSize, int nTopEdge, int nBottomEdge,
                             int nLeftEdge, int nRightEdge, int nGateCount, int nAfeCount, bool bHeightIsGate, int nProdNo = 0, bool bDrawGateIndex = false)
        {
            // Sets the product type, which switches the panel controls, then stores the grid
            // geometry and reallocates RegionGroup, then draws the grid lines in the view. The old
            // rectangles leave the screen but their RegionList flags remain;
            // UpdateRegionSelectRectGroup redraws from those flags.
            this.SetProduct(nProdNo);
            this.ConvertRegionRect(nGateSize, nAfeSize, nTopEdge, nBottomEdge, nLeftEdge, nRightEdge, nGateCount, nAfeCount, bHeightIsGate);
            this.ImageView.DrawLine(nHeight, nWidth, nGateSize, nAfeSize, nTopEdge, nBottomEdge, nLeftEdge, nRightEdge, nProdNo, bDrawGateIndex);
        }

        public void OnRotation(double nAngle)
        {
            this.ImageView.OnRotation(nAngle);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            Key key = e.Key;
            base.OnKeyDown(e);
        }
        private void RegionSelect_Click(object sender, RoutedEventArgs e)
        {
            // Each click rebuilds the painting delegate. A checked toggle routes right-button
            // presses into region selection, and an unchecked one hands them back to width/level
            // adjustment. Only IsChecked == true counts as on, so an indeterminate toggle counts
            // as off.
            var myToggleButton = sender as System.Windows.Controls.Primitives.ToggleButton;
            if (RectCreator == null)
            {
                RectCreator = new RegionRectCreator();
            }
            mDelegate = new DynamicRectDelegate(MousePressPaint, PaintRegionRect, MouseReleasePaint, null);
            RegisterEvents(myToggleButton.IsChecked == true ? true : false);
        }

        private void RegionSelectionChanged(object sender, RoutedEventArgs e)
        {
            // Adds or removes a strip's block for product type 152. Checking a box places a
            // four-cell block in both gates of its strip; unchecking removes every rectangle in
            // those two gates and zeroes their RegionList entries.
            var check = sender as CheckBox;
            if (check.IsChecked==true)
            {
                // Maps the sender to strip index 0, 1 or 2. Any other sender leaves -1, and the
                // range check further down then skips the drawing.
                int posIndex = -1;
                if (check.Equals(ImagePropPanel.btnLeftUsing))
                {
                    posIndex = 0;
                }
                else if(check.Equals(ImagePropPanel.btnCenterUsing))
                {
                    posIndex = 1;
                }
                else if(check.Equals(ImagePropPanel.btnRightUsing))
                {
                    posIndex = 2;
                }

                // Finds which half an already placed block sits in, so the new block lines up with
                // it. Strips are scanned in order, and the first strip gate holding a rectangle
                // decides: 0 for a column below AfeRegionCount / 2, 1 otherwise. With no rectangle
                // in any strip, xIndex stays 0; with 32 afes, a block at column 20 gives 1.
                int xIndex = 0;
                for (int i = 0; i < REGION_COUNT; i++)
                {
                    bool bFind = false;
                    for (int j = 0; j < AfeRegionCount; j++)
                    {
                        int posInRegionG = regionInGate[i] * AfeRegionCount + j;
                        if (RegionGroup[posInRegionG] != null)
                        {
                            bFind = true;
                            xIndex = j < AfeRegionCount / 2 ? 0 : 1;
                            break;
                        }
                    }
                    if (bFind)
                        break;
                }
                if (posIndex >= 0 && posIndex < regionInGate.Length)
                {
                    int gateIndex = regionInGate[posIndex];
                    // The outer loop visits the same cells three times. Cells that already hold a
                    // rectangle are skipped, so only the first pass adds anything.
                    for(int i=0;i<REGION_COUNT;i++)
                    {
                        // Block columns are 4 to 7 in the first half, or shifted by half the afe
                        // count in the second half. With AfeRegionCount 32 and xIndex 1, gate 5
                        // gets indices 5*32+20 = 180 to 183 and gate 6 gets 212 to 215.
                        int nIndex = REGION_DEFAULT_POS;
                        if (xIndex > 0)
                        {
                            nIndex += AfeRegionCount / 2;
                        }
                        for (int j = nIndex; j < nIndex + 4; j++)
                        {
                            int posInRegionG = gateIndex * AfeRegionCount + j;
                            int posInRegionGDes = (gateIndex + 1) * AfeRegionCount + j;
                            if (RegionGroup[posInRegionG] == null)
                            {
                                RegionList[posInRegionG] = 1;
                                // In this layout gates lie along screen X and afes along Y. The
                                // afe index is scaled by RegionHeight into the point's Y, the gate
                                // index by RegionWidth into its X, and the right end is held to
                                // ImgWidth.
                                int startxPos = j * ImageView.RegionHeight;
                                int endxPos = startxPos + ImageView.RegionHeight;
                                int startyPos = gateIndex * ImageView.RegionWidth;
                                int endyPos = startyPos + ImageView.RegionWidth;
                                Point startPos = new Point(startyPos * xRatio, startxPos * yRatio);
                                RegionGroup[posInRegionG] = this.RectCreator.CreatePainter(false, startPos, this.ImageView.xImageView.ActualWidth, this.ImageView.xImageView.ActualHeight, 0, 0.7);

                                ImageView.xViewArea.Children.Add(RegionGroup[posInRegionG]);
                                var destPos = new Point((endyPos > ImgWidth ? ImgWidth : endyPos) * xRatio, endxPos * yRatio);
                                var offsetToScreen = ImageView.xImageView.TranslatePoint(new Point(0, 0), ImageView.xViewArea);
                                // Paint receives no rectangle argument. As in each cell-drawing
                                // block here, it is called right after CreatePainter and Add for
                                // the rectangle it sizes, with no other CreatePainter call in
                                // between.
                                RectCreator.Paint(offsetToScreen, destPos, ImageView.xImageView.ActualWidth,
                                    ImageView.xImageView.ActualHeight, ImageView.TransformScale);
                            }

                            // The strip's second gate gets the same column, one RegionWidth
                            // further along X.
                            if (RegionGroup[posInRegionGDes] == null)
                            {
                                RegionList[posInRegionGDes] = 1;
                                int startxPos = j * ImageView.RegionHeight;
                                int endxPos = startxPos + ImageView.RegionHeight;
                                int startyPos = (gateIndex + 1) * ImageView.RegionWidth;
                                int endyPos = startyPos + ImageView.RegionWidth;
                                Point startPos = new Point(startyPos * xRatio, startxPos * yRatio);
                                RegionGroup[posInRegionGDes] = this.RectCreator.CreatePainter(false, startPos, ImageView.xImageView.ActualWidth, ImageView.xImageView.ActualHeight, 0, 0.7);

                                ImageView.xViewArea.Children.Add(RegionGroup[posInRegionGDes]);
                                var destPos = new Point((endyPos > ImgWidth ? ImgWidth : endyPos) * xRatio, endxPos * yRatio);
                                var offsetToScreen = ImageView.xImageView.TranslatePoint(new Point(0, 0), ImageView.xViewArea);
                                RectCreator.Paint(offsetToScreen, destPos, ImageView.xImageView.ActualWidth,
                                    ImageView.xImageView.ActualHeight, ImageView.TransformScale);
                            }
                        }
                    }
                }
            }
            else
            {
                int posIndex = -1;
                if (check.Equals(ImagePropPanel.btnLeftUsing))
                {
                    posIndex = 0;
                }
                else if (check.Equals(ImagePropPanel.btnCenterUsing))
                {
                    posIndex = 1;
                }
                else if (check.Equals(ImagePropPanel.btnRightUsing))
                {
                    posIndex = 2;
                }

                // Clears every afe column of both strip gates, wherever the block sits. After the
                // first pass of the outer loop, each cell is already null and is skipped.
                if (posIndex >= 0 && posIndex < regionInGate.Length)
                {
                    int gateIndex = regionInGate[posIndex];
                    for (int i = 0; i < REGION_COUNT; i++)
                    {
                        for (int j = 0; j < AfeRegionCount; j++)
                        {
                            int posInRegionG = gateIndex * AfeRegionCount + j;
                            int posInRegionGDes = (gateIndex + 1) * AfeRegionCount + j;
                            if (RegionGroup[posInRegionG] != null)
                            {
                                ImageView.xViewArea.Children.Remove(RegionGroup[posInRegionG]);
                                RegionGroup[posInRegionG] = null;
                                RegionList[posInRegionG] = 0;
                            }
                            if (RegionGroup[posInRegionGDes] != null)
                            {
                                ImageView.xViewArea.Children.Remove(RegionGroup[posInRegionGDes]);
                                RegionGroup[posInRegionGDes] = null;
                                RegionList[posInRegionGDes] = 0;
                            }
                        }
                    }
                }
            }
        }

        private void MoveUp_Click(object sender, RoutedEventArgs e)
        {
            // Shifts the selected strip's block one cell toward lower afe indices, in both of the
            // strip's gates. Nothing happens when no strip is chosen in xRegionIndex. The first
            // column holding a rectangle is taken as the block's start, and the four cells from
            // there are removed. The target columns are collected in movePosList and drawn at the
            // end.
            Log.Instance().Write("MoveUp_Click");
            //1、计算pos mod 32
            int posIdx = ImagePropPanel.xRegionIndex.SelectedIndex;
            if (posIdx < 0)
                return;
            // Strip index 0, 1 or 2 becomes gate 2, 5 or 8, the first of the strip's two gates.
            int gateIndex = regionInGate[posIdx];
            byte[] movePosList = new byte[AfeRegionCount];
            //1-8用对角块补
            for (int i = 0; i < AfeRegionCount; i++)
            {
                int posInRegionG = gateIndex * AfeRegionCount + i;
                int posInRegionGDes = (gateIndex + 1) * AfeRegionCount + i;
                if (RegionGroup[posInRegionG] != null)
                {
                    // A block starting at the top of a half (column 0 or AfeRegionCount / 2) wraps
                    // to the last four columns of the other half. With AfeRegionCount 32, a start
                    // of 0 marks columns 28 to 31 and a start of 16 marks 12 to 15.
                    if (i == 0 || i == AfeRegionCount / 2)
                    {
                        for (int j = 0; j < 4; j++)
                        {
                            ImageView.xViewArea.Children.Remove(RegionGroup[posInRegionG + j]);
                            RegionGroup[posInRegionG + j] = null;
                            RegionList[posInRegionG + j] = 0;
                            ImageView.xViewArea.Children.Remove(RegionGroup[posInRegionGDes + j]);
                            RegionGroup[posInRegionGDes + j] = null;
                            RegionList[posInRegionGDes + j] = 0;
                            movePosList[(i + j + AfeRegionCount - 4) % AfeRegionCount] = 1;
                        }
                        // The other two strips follow the moved block. Each strip's block, found
                        // at its first occupied column j, is removed and redrawn at (j + k +
                        // AfeRegionCount / 2) % AfeRegionCount; with 32 columns, a block at 20 to
                        // 23 moves to 4 to 7. Only the first occupied column of each strip is
                        // handled before the scan breaks.
                        for (int h = 0; h < REGION_COUNT; h++)
                        {
                            if (h != posIdx)
                            {
                                int tempGateIndex = regionInGate[h];
                                for (int j = 0; j < AfeRegionCount; j++)
                                {
                                    posInRegionG = tempGateIndex * AfeRegionCount + j;
                                    posInRegionGDes = (tempGateIndex + 1) * AfeRegionCount + j;
                                    if (RegionGroup[posInRegionG] != null)
                                    {
                                        for (int k = 0; k < 4; k++)
                                        {
                                            ImageView.xViewArea.Children.Remove(RegionGroup[posInRegionG + k]);
                                            RegionGroup[posInRegionG + k] = null;
                                            RegionList[posInRegionG + k] = 0;
                                            ImageView.xViewArea.Children.Remove(RegionGroup[posInRegionGDes + k]);
                                            RegionGroup[posInRegionGDes + k] = null;
                                            RegionList[posInRegionGDes + k] = 0;

                                            // Target indices of this cell in both gates of the
                                            // other strip. Their flags are set before the
                                            // rectangles are drawn.
                                            int posExchange = (tempGateIndex * AfeRegionCount + (j + k + AfeRegionCount / 2) % AfeRegionCount);
                                            int posExchangeDest = ((tempGateIndex + 1) * AfeRegionCount + (j + k + AfeRegionCount / 2) % AfeRegionCount);
                                            RegionList[posExchange] = 1;
                                            RegionList[posExchangeDest] = 1;
                                            //参照UpdateRegionGroup 20150327

                                            int startxPos = (j + k + AfeRegionCount / 2) % AfeRegionCount * ImageView.RegionHeight;
                                            int endxPos = startxPos + ImageView.RegionHeight;
                                            int startyPos = tempGateIndex * ImageView.RegionWidth;
                                            int endyPos = startyPos + ImageView.RegionWidth;
                                            Point startPos = new Point(startyPos * xRatio, startxPos * yRatio);
                                            RegionGroup[posExchange] = this.RectCreator.CreatePainter(false, startPos, this.ImageView.xImageView.ActualWidth, this.ImageView.xImageView.ActualHeight, 0, 0.7);
                                            ImageView.xViewArea.Children.Add(RegionGroup[posExchange]);
                                            var destPos = new Point((endyPos > ImgWidth ? ImgWidth : endyPos) * xRatio, endxPos * yRatio);
                                            var offsetToScreen = ImageView.xImageView.TranslatePoint(new Point(0, 0), ImageView.xViewArea);
                                            RectCreator.Paint(offsetToScreen, destPos, ImageView.xImageView.ActualWidth,
                                                ImageView.xImageView.ActualHeight, ImageView.TransformScale);

                                            startyPos = (tempGateIndex + 1) * ImageView.RegionWidth;
                                            endyPos = startyPos + ImageView.RegionWidth;
                                            startPos = new Point(startyPos * xRatio, startxPos * yRatio);
                                            RegionGroup[posExchangeDest] = this.RectCreator.CreatePainter(false, startPos, this.ImageView.xImageView.ActualWidth, this.ImageView.xImageView.ActualHeight, 0, 0.7);
                                            ImageView.xViewArea.Children.Add(RegionGroup[posExchangeDest]);
                                            destPos = new Point((endyPos > ImgWidth ? ImgWidth : endyPos) * xRatio, endxPos * yRatio);
                                            offsetToScreen = ImageView.xImageView.TranslatePoint(new Point(0, 0), ImageView.xViewArea);
                                            RectCreator.Paint(offsetToScreen, destPos, ImageView.xImageView.ActualWidth,
                                                ImageView.xImageView.ActualHeight, ImageView.TransformScale);
                                        }
                                        break;
                                    }
                                }
                            }
                        }
                        break;
                    }
                    else
                    {
                        for (int j = 0; j < 4; j++)
                        {
                            ImageView.xViewArea.Children.Remove(RegionGroup[posInRegionG + j]);
                            RegionGroup[posInRegionG + j] = null;
                            RegionList[posInRegionG + j] = 0;
                            ImageView.xViewArea.Children.Remove(RegionGroup[posInRegionGDes + j]);
                            RegionGroup[posInRegionGDes + j] = null;
                            RegionList[posInRegionGDes + j] = 0;
                            // Ordinary step: each cell moves down one column index, so a block at
                            // 5 to 8 marks 4 to 7. Only starts other than 0 and AfeRegionCount / 2
                            // reach this branch, so i + j - 1 is never negative.
                            movePosList[(i + j - 1) % AfeRegionCount] = 1;

                        }

                        break;
                    }
                }
            }


            // Draws the marked columns in both gates of the moved strip and sets their flags, with
            // the afe index along Y and the gate index along X, as in RegionSelectionChanged. If
            // the strip held no rectangle, movePosList stays all zero and nothing is drawn.
            for (int i = 0; i < AfeRegionCount; i++)
            {
                if (movePosList[i] == 1)
                {
                    int posInMainG = gateIndex * AfeRegionCount + i;
                    int posInMainGDes = (gateIndex + 1) * AfeRegionCount + i;
                    RegionList[posInMainG] = 1;
                    RegionList[posInMainGDes] = 1;

                    int startxPos = i * ImageView.RegionHeight;
                    int endxPos = startxPos + ImageView.RegionHeight;
                    int startyPos = gateIndex * ImageView.RegionWidth;
                    int endyPos = startyPos + ImageView.RegionWidth;
                    Point startPos = new Point(startyPos * xRatio, startxPos * yRatio);
                    RegionGroup[posInMainG] = this.RectCreator.CreatePainter(false, startPos, this.ImageView.xImageView.ActualWidth, this.ImageView.xImageView.ActualHeight, 0, 0.7);
                    ImageView.xViewArea.Children.Add(RegionGroup[posInMainG]);
                    var destPos = new Point((endyPos > ImgWidth ? ImgWidth : endyPos) * xRatio, endxPos * yRatio);
                    var offsetToScreen = ImageView.xImageView.TranslatePoint(new Point(0, 0), ImageView.xViewArea);
                    RectCreator.Paint(offsetToScreen, destPos, ImageView.xImageView.ActualWidth,
                        ImageView.xImageView.ActualHeight, ImageView.TransformScale);


                    startyPos = (gateIndex + 1) * ImageView.RegionWidth;
                    endyPos = startyPos + ImageView.RegionWidth;
                    startPos = new Point(startyPos * xRatio, startxPos * yRatio);
                    RegionGroup[posInMainGDes] = this.RectCreator.CreatePainter(false, startPos, this.ImageView.xImageView.ActualWidth, this.ImageView.xImageView.ActualHeight, 0, 0.7);
                    ImageView.xViewArea.Children.Add(RegionGroup[posInMainGDes]);
                    destPos = new Point((endyPos > ImgWidth ? ImgWidth : endyPos) * xRatio, endxPos * yRatio);
                    offsetToScreen = ImageView.xImageView.TranslatePoint(new Point(0, 0), ImageView.xViewArea);
                    RectCreator.Paint(offsetToScreen, destPos, ImageView.xImageView.ActualWidth,
                        ImageView.xImageView.ActualHeight, ImageView.TransformScale);
                }
            }
        }

        private void MoveDown_Click(object sender, RoutedEventArgs e)
        {
            // Mirror of MoveUp_Click toward higher afe indices. The same block scan, the half swap
            // of the other strips and the final drawing apply; only the wrap condition and the
            // step direction differ.
            Log.Instance().Write("MoveDown_Click");
            //1、计算pos mod 32
            int posIdx = ImagePropPanel.xRegionIndex.SelectedIndex;
            if (posIdx < 0)
                return;
            int gateIndex = regionInGate[posIdx];
            byte[] movePosList = new byte[AfeRegionCount];
            //13-16 29-32用对角块补
            for (int i = 0; i < AfeRegionCount; i++)
            {
                // The scan stops at the first column of the strip's first gate that holds a
                // rectangle; that column is taken as the block's start.
                int posInRegionG = gateIndex * AfeRegionCount + i;
                int posInRegionGDes = (gateIndex + 1) * AfeRegionCount + i;
                if (RegionGroup[posInRegionG] != null)
                {
                    // Starts in columns 12 to 15, or from 28 on, take the wrap path: the block
                    // jumps four columns on with wrap-around, and the other blocks switch half.
                    // With AfeRegionCount 32, a start of 28 lands on 0–3 and a start of 12 on
                    // 16–19; a start of 16 is already in the second half and steps by one.
                    if ((i >= 12 && i <= 15) || (i >= 28))
                    {
                        for (int j = 0; j < 4; j++)
                        {
                            ImageView.xViewArea.Children.Remove(RegionGroup[posInRegionG + j]);
                            RegionGroup[posInRegionG + j] = null;
                            RegionList[posInRegionG + j] = 0;
                            ImageView.xViewArea.Children.Remove(RegionGroup[posInRegionGDes + j]);
                            RegionGroup[posInRegionGDes + j] = null;
                            RegionList[posInRegionGDes + j] = 0;

                            movePosList[(i + j + 4) % AfeRegionCount] = 1;
                        }
                        // As in MoveUp_Click, the blocks of the other two strips move by half the
                        // afe count, with wrap-around.
                        for (int h = 0; h < REGION_COUNT; h++)
                        {
                            if (h != posIdx)
                            {
                                int tempGateIndex = regionInGate[h];
                                for (int j = 0; j < AfeRegionCount; j++)
                                {
                                    posInRegionG = tempGateIndex * AfeRegionCount + j;
                                    posInRegionGDes = (tempGateIndex + 1) * AfeRegionCount + j;
                                    if (RegionGroup[posInRegionG] != null)
                                    {
                                        for (int k = 0; k < 4; k++)
                                        {
                                            ImageView.xViewArea.Children.Remove(RegionGroup[posInRegionG + k]);
                                            RegionGroup[posInRegionG + k] = null;
                                            RegionList[posInRegionG + k] = 0;
                                            ImageView.xViewArea.Children.Remove(RegionGroup[posInRegionGDes + k]);
                                            RegionGroup[posInRegionGDes + k] = null;
                                            RegionList[posInRegionGDes + k] = 0;

                                            int posExchange = (tempGateIndex * AfeRegionCount + (j + k + AfeRegionCount / 2) % AfeRegionCount);
                                            int posExchangeDest = ((tempGateIndex + 1) * AfeRegionCount + (j + k + AfeRegionCount / 2) % AfeRegionCount);
                                            RegionList[posExchange] = 1;
                                            RegionList[posExchangeDest] = 1;
                                            //参照UpdateRegionGroup 20150327

                                            int startxPos = (j + k + AfeRegionCount / 2) % AfeRegionCount * ImageView.RegionHeight;
                                            int endxPos = startxPos + ImageView.RegionHeight;
                                            int startyPos = tempGateIndex * ImageView.RegionWidth;
                                            int endyPos = startyPos + ImageView.RegionWidth;
                                            Point startPos = new Point(startyPos * xRatio, startxPos * yRatio);
                                            RegionGroup[posExchange] = this.RectCreator.CreatePainter(false, startPos, this.ImageView.xImageView.ActualWidth, this.ImageView.xImageView.ActualHeight, 0, 0.7);
                                            ImageView.xViewArea.Children.Add(RegionGroup[posExchange]);
                                            var destPos = new Point((endyPos > ImgWidth ? ImgWidth : endyPos) * xRatio, endxPos * yRatio);
                                            var offsetToScreen = ImageView.xImageView.TranslatePoint(new Point(0, 0), ImageView.xViewArea);
                                            RectCreator.Paint(offsetToScreen, destPos, ImageView.xImageView.ActualWidth,
                                                ImageView.xImageView.ActualHeight, ImageView.TransformScale);

                                            startyPos = (tempGateIndex + 1) * ImageView.RegionWidth;
                                            endyPos = startyPos + ImageView.RegionWidth;
                                            startPos = new Point(startyPos * xRatio, startxPos * yRatio);
                                            RegionGroup[posExchangeDest] = this.RectCreator.CreatePainter(false, startPos, this.ImageView.xImageView.ActualWidth, this.ImageView.xImageView.ActualHeight, 0, 0.7);
                                            ImageView.xViewArea.Children.Add(RegionGroup[posExchangeDest]);
                                            destPos = new Point((endyPos > ImgWidth ? ImgWidth : endyPos) * xRatio, endxPos * yRatio);
                                            offsetToScreen = ImageView.xImageView.TranslatePoint(new Point(0, 0), ImageView.xViewArea);
                                            RectCreator.Paint(offsetToScreen, destPos, ImageView.xImageView.ActualWidth,
                                                ImageView.xImageView.ActualHeight, ImageView.TransformScale);
                                        }
                                        break;
                                    }
                                }
                            }
                        }
                        break;
                    }
                    else
                    {
                        for (int j = 0; j < 4; j++)
                        {
                            ImageView.xViewArea.Children.Remove(RegionGroup[posInRegionG + j]);
                            RegionGroup[posInRegionG + j] = null;
                            RegionList[posInRegionG + j] = 0;
                            ImageView.xViewArea.Children.Remove(RegionGroup[posInRegionGDes + j]);
                            RegionGroup[posInRegionGDes + j] = null;
                            RegionList[posInRegionGDes + j] = 0;
                            // Ordinary step: a block at 5 to 8 marks 6 to 9.
                            movePosList[(i + j + 1) % AfeRegionCount] = 1;

                        }

                        break;
                    }
                }
            }


            // Draws the marked columns in both gates and sets their flags, as at the end of
            // MoveUp_Click.
            for (int i = 0; i < AfeRegionCount; i++)
            {
                if (movePosList[i] == 1)
                {
                    int posInMainG = gateIndex * AfeRegionCount + i;
                    int posInMainGDes = (gateIndex + 1) * AfeRegionCount + i;
                    RegionList[posInMainG] = 1;
                    RegionList[posInMainGDes] = 1;

                    int startxPos = i * ImageView.RegionHeight;
                    int endxPos = startxPos + ImageView.RegionHeight;
                    int startyPos = gateIndex * ImageView.RegionWidth;
                    int endyPos = startyPos + ImageView.RegionWidth;
                    Point startPos = new Point(startyPos * xRatio, startxPos * yRatio);
                    RegionGroup[posInMainG] = this.RectCreator.CreatePainter(false, startPos, this.ImageView.xImageView.ActualWidth, this.ImageView.xImageView.ActualHeight, 0, 0.7);
                    ImageView.xViewArea.Children.Add(RegionGroup[posInMainG]);
                    var destPos = new Point((endyPos > ImgWidth ? ImgWidth : endyPos) * xRatio, endxPos * yRatio);
                    var offsetToScreen = ImageView.xImageView.TranslatePoint(new Point(0, 0), ImageView.xViewArea);

                    RectCreator.Paint(offsetToScreen, destPos, ImageView.xImageView.ActualWidth,
                        ImageView.xImageView.ActualHeight, ImageView.TransformScale);

                    startyPos = (gateIndex + 1) * ImageView.RegionWidth;
                    endyPos = startyPos + ImageView.RegionWidth;
                    startPos = new Point(startyPos * xRatio, startxPos * yRatio);

                    RegionGroup[posInMainGDes] = this.RectCreator.CreatePainter(false, startPos, this.ImageView.xImageView.ActualWidth, this.ImageView.xImageView.ActualHeight, 0, 0.7);
                    ImageView.xViewArea.Children.Add(RegionGroup[posInMainGDes]);
                    destPos = new Point((endyPos > ImgWidth ? ImgWidth : endyPos) * xRatio, endxPos * yRatio);
                    offsetToScreen = ImageView.xImageView.TranslatePoint(new Point(0, 0), ImageView.xViewArea);
                    RectCreator.Paint(offsetToScreen, destPos, ImageView.xImageView.ActualWidth,
                        ImageView.xImageView.ActualHeight, ImageView.TransformScale);
                }
            }

        }

        private void RegisterEvents(bool bSubscribe)
        {
            if (bSubscribe)
            {
                SubscribeMouseRightButtonDown();
            }
            else
            {
                UnSubscribeMouseRightButtonDown();
            }
        }

        private void SubscribeMouseRightButtonDown()
        {
            // Adding MousePressPainter and removing the view's adjust handler happen together, so
            // a right press does exactly one of the two jobs.
            this.MouseRightButtonDown += MousePressPainter;
            this.MouseRightButtonDown -= new MouseButtonEventHandler(ImageView.PrepareAdjustWWAndWL);
        }

        private void UnSubscribeMouseRightButtonDown()
        {
            this.MouseRightButtonDown -= MousePressPainter;
            this.MouseRightButtonDown += new MouseButtonEventHandler(ImageView.PrepareAdjustWWAndWL);
        }

        private void SubscribePaintEvent()
        {
            // These handlers are hooked only for the length of one drag. Release, or leaving the
            // control, finishes the rectangle, and each move repaints it. CompleteRect unhooks all
            // three again, so a new press does not stack handlers.
            this.MouseRightButtonUp += new MouseButtonEventHandler(this.CompleteRect);
            this.MouseMove += PaintRegionRect;
            this.MouseLeave += new MouseEventHandler(this.CompleteRect2);
        }

        private void UnSubscribePaintEvent()
        {
            this.MouseRightButtonUp -= this.CompleteRect;
            this.MouseMove -= PaintRegionRect;
            this.MouseLeave -= new MouseEventHandler(this.CompleteRect2);
        }

        private void CompleteRect2(object sender, MouseEventArgs e)
        {
            // Leaving the control ends the drag the way a release does. CompleteRect does not read
            // its event argument, so null is passed.
            this.CompleteRect(sender, null);
        }

        private void ReleaseRect()
        {
            // Takes each rectangle off the view, then drops the array itself. RegionGroup is
            // therefore null afterwards and must be reallocated by ConvertRegionRect or
            // UpdateRegionSelectRectGroup before any cell is indexed again. RegionList keeps its
            // flags, and a null RegionGroup is accepted.
            if (RegionGroup != null)
            {
                int index = 0;
                foreach (var region in RegionGroup)
                {
                    if (region != null)
                    {
                        ImageView.xViewArea.Children.Remove(region);
                        RegionGroup[index] = null;
                    }
                    index++;
                }
            }
            RegionGroup = null;
        }

        public void DestoryRect()
        {
            ReleaseRect();
        }

        private void CompleteRect(object sender, MouseButtonEventArgs e)
        {
            // Ends a drag. It records the final mouse position, hands the raw press and release
            // positions to the creator, unhooks the move, release and leave handlers, and then
            // calls the delegate's PostProcess hook. It returns early if no creator exists.
            if (RectCreator == null)
                return;
            mEndPosInImageData = new Point(ImageView.XPos, ImageView.YPos);
            RectCreator.SetBoundInImageData(mStartPosInImageData, mEndPosInImageData);
            UnSubscribePaintEvent();

            mDelegate.PostProcess();
        }

        private void MousePressPainter(object sender, MouseButtonEventArgs e)
        {
            // Starts a drag. A press on an Image, TextBlock or Border enters add mode; a press on
            // any other element enters remove mode. The preview style and UpdateRegionGroup follow
            // that flag for the rest of the drag.
            if (RectCreator == null)
                return;

            if (!(e.OriginalSource is Image) && !(e.OriginalSource is TextBlock) && !(e.OriginalSource is Border))
            {
                bIsSelect = false;
            }
            else
            {
                this.bIsSelect = true;
            }
            // The paint handlers are hooked before the delegate's PreProcess hook runs, so moves
            // are caught from the first one after the press.
            SubscribePaintEvent();
            mDelegate.PreProcess();
        }

        private void PaintRegionRect(object sender, MouseEventArgs e)
        {
            // Mouse moves without the right button held are ignored, so only a right-button drag
            // repaints.
            if (e.RightButton == MouseButtonState.Released)
                return;
            mDelegate.Processing();
        }

        private void MousePressPaint()
        {
            // Starts the preview. It resets the direction flags, removes any earlier preview and
            // refreshes the pixel-to-screen ratios. It then snaps the press point to its enclosing
            // cell on each axis, so the preview begins as one whole cell. ImgWidth and ImgHeight
            // must be non-zero for the ratios to be finite.
            Log.Instance().Write("Clicked width:{0}, height:{1}",ImgWidth,ImgHeight);            
            bMoveRight = true;
            bMoveBottom = true; 
            ImageView.xViewArea.Children.Remove(this.CurPaintRect);
            xRatio = ImageView.xImageView.ActualWidth / ImgWidth;
            yRatio = ImageView.xImageView.ActualHeight / ImgHeight;

            mStartPosInImageData = new Point(ImageView.XPos, ImageView.YPos);
            mEndPosInImageData = mStartPosInImageData;

            // X snapping with a left edge. A press inside the edge spans 0 to AfeLeftEdgeSize, or
            // 0 to 0 at X = 0. A press in the body snaps to the cell grid offset by the edge. A
            // press in the right edge spans that edge up to ImgWidth. With an edge of 40 and
            // RegionWidth 64, X = 100 gives (100 - 40) % 64 = 60, so the span is 40 to 104.
            if (AfeLeftEdgeSize > 0)
            {
                if (mStartPosInImageData.X < AfeLeftEdgeSize)
                {
                    mStartPosInImageData_4Paint.X = 0;
                    mEndPosInImageData_4Paint.X = mEndPosInImageData.X - (mEndPosInImageData.X % AfeLeftEdgeSize) + (mEndPosInImageData.X % AfeLeftEdgeSize > 0 ? AfeLeftEdgeSize : 0);
                }
                else if (mStartPosInImageData.X <= ImgWidth - AfeRightEdgeSize)
                {
                    mStartPosInImageData_4Paint.X = mStartPosInImageData.X - (mStartPosInImageData.X - AfeLeftEdgeSize) % ImageView.RegionWidth;
                    mEndPosInImageData_4Paint.X = mEndPosInImageData.X - (mEndPosInImageData.X - AfeLeftEdgeSize) % ImageView.RegionWidth + ImageView.RegionWidth;
                }
                else
                {
                    mStartPosInImageData_4Paint.X = ImgWidth - AfeRightEdgeSize;
                    mEndPosInImageData_4Paint.X = ImgWidth;
                }

            }
            else
            {
                // Without a left edge, the grid starts at 0. X = 100 with RegionWidth 64 snaps to
                // 64 to 128. A press exactly on a boundary, such as X = 128, gives 128 to 128
                // until the mouse moves.
                mStartPosInImageData_4Paint.X = mStartPosInImageData.X - (mStartPosInImageData.X % ImageView.RegionWidth);
                mEndPosInImageData_4Paint.X = mEndPosInImageData.X - (mEndPosInImageData.X % ImageView.RegionWidth) + (mEndPosInImageData.X % ImageView.RegionWidth > 0 ? ImageView.RegionWidth : 0);

            }
            // Y follows the same three cases, using GateTopEdgeSize, GateBottomEdgeSize and
            // RegionHeight.
            if (GateTopEdgeSize > 0)
            {
                if (mStartPosInImageData.Y < GateTopEdgeSize)
                {
                    mStartPosInImageData_4Paint.Y = 0;
                    mEndPosInImageData_4Paint.Y = mEndPosInImageData.Y - (mEndPosInImageData.Y % GateTopEdgeSize) + (mEndPosInImageData.Y % GateTopEdgeSize > 0 ? GateTopEdgeSize : 0);
                }
                else if (mStartPosInImageData.Y <= ImgHeight - GateBottomEdgeSize)
                {
                    // With a top edge of 40 and RegionHeight 64, Y = 150 gives (150 - 40) % 64 =
                    // 46, so the span is 104 to 168.
                    mStartPosInImageData_4Paint.Y = mStartPosInImageData.Y - (mStartPosInImageData.Y - GateTopEdgeSize) % ImageView.RegionHeight;
                    mEndPosInImageData_4Paint.Y = mEndPosInImageData.Y - (mEndPosInImageData.Y - GateTopEdgeSize) % ImageView.RegionHeight + ((mEndPosInImageData.Y - GateTopEdgeSize) % ImageView.RegionHeight > 0 ? ImageView.RegionHeight : 0);
                }
                else
                {
                    mStartPosInImageData_4Paint.Y = ImgHeight - GateBottomEdgeSize;
                    mEndPosInImageData_4Paint.Y = ImgHeight;
                }


            }
            else
            {
                mStartPosInImageData_4Paint.Y = mStartPosInImageData.Y - (mStartPosInImageData.Y % ImageView.RegionHeight);
                mEndPosInImageData_4Paint.Y = mEndPosInImageData.Y - (mEndPosInImageData.Y % ImageView.RegionHeight) + (mEndPosInImageData.Y % ImageView.RegionHeight > 0 ? ImageView.RegionHeight : 0);

            }

            // The preview is created at the snapped start and is sized at once by one paint pass.
            this.CurPaintRect = CreateRegionSelectRect();
            PaintRegionRect();
        }

        private void PaintRegionRect()
        {
            // Recomputes the snapped preview on each move. On each axis, the sign of the drag
            // picks the case. Dragging back puts the start on the far side of the press cell and
            // the end on the near boundary of the mouse cell. Dragging forward puts the start on
            // the near boundary and the end on the far side. No movement gives the press cell
            // alone, with its direction taken from the other axis.
            bool bSetRect = false;
            mEndPosInImageData = new Point(ImageView.XPos, ImageView.YPos);
            // The X difference is truncated to whole pixels, so a move of less than one pixel
            // counts as no movement.
            int dbWidth = (int)(mEndPosInImageData.X - mStartPosInImageData.X);
            if (dbWidth < 0)
            {
                // A flip to a leftward drag moves the anchor corner, so the preview has to be
                // recreated rather than resized.
                if (bMoveRight)
                {
                    this.bMoveRight = false;
                    bSetRect = true;
                }
                // Leftward with a left edge. A press within the edge spans from AfeLeftEdgeSize
                // back to 0. Otherwise, cell boundaries are measured from the edge, and a mouse
                // that reaches into the edge takes the end to 0.
                if (AfeLeftEdgeSize > 0)
                {
                    if (mStartPosInImageData.X <= AfeLeftEdgeSize)
                    {
                        mStartPosInImageData_4Paint.X = AfeLeftEdgeSize;
                        mEndPosInImageData_4Paint.X = 0;
                    }
                    else if (mStartPosInImageData.X <= ImgWidth - AfeLeftEdgeSize)
                    {
                        int temp = (int)mStartPosInImageData.X - AfeLeftEdgeSize;
                        temp = temp % ImageView.RegionWidth;
                        if (-dbWidth > temp)
                        {
                            if (temp > 0)
                            {
                                mStartPosInImageData_4Paint.X = mStartPosInImageData.X + ImageView.RegionWidth - temp;
                            }
                            else
                            {
                                mStartPosInImageData_4Paint.X = mStartPosInImageData.X;
                            }
                            if (mEndPosInImageData.X < AfeLeftEdgeSize)
                            {
                                mEndPosInImageData_4Paint.X = 0;
                            }
                            else
                            {
                                mEndPosInImageData_4Paint.X = mEndPosInImageData.X - ((mEndPosInImageData.X - AfeLeftEdgeSize) % ImageView.RegionWidth);
                            }
                        }
                        else
                        {
                            mStartPosInImageData_4Paint.X = mStartPosInImageData.X + ImageView.RegionWidth - temp;
                            mEndPosInImageData_4Paint.X = mEndPosInImageData.X - (mEndPosInImageData.X - AfeLeftEdgeSize) % ImageView.RegionWidth;
                        }
                    }
                    else
                    {
                        int temp = (int)mStartPosInImageData.X - ImgWidth + AfeRightEdgeSize;
                        if (-dbWidth > temp)
                        {
                            mStartPosInImageData_4Paint.X = ImgWidth;
                            if (mEndPosInImageData.X < AfeLeftEdgeSize)
                            {
                                mEndPosInImageData_4Paint.X = 0;
                            }
                            else
                            {
                                mEndPosInImageData_4Paint.X = mEndPosInImageData.X - ((mEndPosInImageData.X - AfeLeftEdgeSize) % ImageView.RegionWidth);
                            }
                        }
                        else
                        {
                            mStartPosInImageData_4Paint.X = ImgWidth;
                            mEndPosInImageData_4Paint.X = ImgWidth - AfeRightEdgeSize;
                        }
                    }
                }
                else if (AfeRightEdgeSize > 0)
                {
                    if (mStartPosInImageData.X <= ImgWidth - AfeRightEdgeSize)
                    {
                        int temp = (int)mStartPosInImageData.X % ImageView.RegionWidth;
                        if (-dbWidth > temp)
                        {
                            if (temp > 0)
                            {
                                mStartPosInImageData_4Paint.X = mStartPosInImageData.X + ImageView.RegionWidth - temp;
                            }
                            else
                            {
                                mStartPosInImageData_4Paint.X = mStartPosInImageData.X;
                            }

                            mEndPosInImageData_4Paint.X = mEndPosInImageData.X - (mEndPosInImageData.X % ImageView.RegionWidth);
                        }
                        else
                        {
                            mStartPosInImageData_4Paint.X = mStartPosInImageData.X + ImageView.RegionWidth - temp;
                            mEndPosInImageData_4Paint.X = mEndPosInImageData.X - (mEndPosInImageData.X % ImageView.RegionWidth);
                        }
                    }
                    else
                    {
                        int temp = (int)mStartPosInImageData.X % ImageView.RegionWidth;
                        if (-dbWidth > temp)
                        {
                            mEndPosInImageData_4Paint.X = mEndPosInImageData.X - (mEndPosInImageData.X % ImageView.RegionWidth);
                        }
                        else
                        {
                            mEndPosInImageData_4Paint.X = ImgHeight - AfeRightEdgeSize;
                        }
                        mStartPosInImageData_4Paint.X = ImgWidth;
                    }
                }
                else
                {
                    // Leftward with no edges. The start goes to the right boundary of the press
                    // cell and the end to the left boundary of the mouse cell. With RegionWidth 64
                    // and a press at X = 100, a move to 20 gives 128 and 0, and a move to 80 gives
                    // 128 and 64.
                    int temp = (int)mStartPosInImageData.X % ImageView.RegionWidth;
                    if (-dbWidth > temp)
                    {
                        if (temp > 0)
                        {
                            mStartPosInImageData_4Paint.X = mStartPosInImageData.X + ImageView.RegionWidth - temp;
                        }
                        else
                        {
                            mStartPosInImageData_4Paint.X = mStartPosInImageData.X;
                        }

                        mEndPosInImageData_4Paint.X = mEndPosInImageData.X - (mEndPosInImageData.X % ImageView.RegionWidth);

                    }
                    else
                    {

                        mStartPosInImageData_4Paint.X = mStartPosInImageData.X + ImageView.RegionWidth - temp;
                        mEndPosInImageData_4Paint.X = mEndPosInImageData.X - (mEndPosInImageData.X % ImageView.RegionWidth);

                    }
                }
            }
            else if (dbWidth > 0)
            {
                if (!bMoveRight)
                {
                    this.bMoveRight = true;
                    bSetRect = true;
                }
                // Rightward with a left edge. A press inside the edge starts at 0. The end snaps
                // to the edge, to the far side of the mouse cell, or to ImgWidth once the mouse
                // passes into the right edge. With an edge of 40, RegionWidth 64, a press at 10
                // and the mouse at 120, the span is 0 to 168.
                if (AfeLeftEdgeSize > 0)
                {
                    if (mStartPosInImageData.X <= AfeLeftEdgeSize)
                    {
                        mStartPosInImageData_4Paint.X = 0;
                        if (mEndPosInImageData.X <= AfeLeftEdgeSize)
                        {
                            mEndPosInImageData_4Paint.X = AfeLeftEdgeSize;
                        }
                        else if (mEndPosInImageData.X <= ImgWidth - AfeRightEdgeSize)
                        {
                            mEndPosInImageData_4Paint.X = mEndPosInImageData.X - (mEndPosInImageData.X - AfeLeftEdgeSize) % ImageView.RegionWidth + ImageView.RegionWidth;
                        }
                        else
                        {
                            mEndPosInImageData_4Paint.X = ImgWidth;
                        }
                    }
                    else if (mStartPosInImageData.X <= ImgWidth - AfeRightEdgeSize)
                    {
                        mStartPosInImageData_4Paint.X = mStartPosInImageData.X - (mStartPosInImageData.X - AfeLeftEdgeSize) % ImageView.RegionWidth;
                        mEndPosInImageData_4Paint.X = mEndPosInImageData.X - (mEndPosInImageData.X - AfeLeftEdgeSize) % ImageView.RegionWidth + ImageView.RegionWidth;
                    }
                    else
                    {
                        mStartPosInImageData_4Paint.X = ImgWidth - AfeLeftEdgeSize;
                        mEndPosInImageData_4Paint.X = ImgWidth;
                    }
                }
                else if (AfeRightEdgeSize > 0)
                {
                    // Rightward with only a right edge. The grid starts at 0, and a span reaching
                    // the right edge ends at ImgWidth.
                    if (mStartPosInImageData.X <= ImgWidth - AfeRightEdgeSize)
                    {
                        mStartPosInImageData_4Paint.X = mStartPosInImageData.X - mStartPosInImageData.X % ImageView.RegionWidth;
                        if (mEndPosInImageData.X <= ImgWidth - AfeRightEdgeSize)
                        {
                            mEndPosInImageData_4Paint.X = mEndPosInImageData.X - (mEndPosInImageData.X % ImageView.RegionWidth) + ImageView.RegionWidth;
                        }
                        else
                        {
                            mEndPosInImageData_4Paint.X = ImgWidth;
                        }
                    }
                    else
                    {
                        mStartPosInImageData_4Paint.X = ImgWidth - AfeRightEdgeSize;
                        mEndPosInImageData_4Paint.X = ImgWidth;
                    }
                }
                else
                {
                    // Rightward with no edges. Both branches snap the start down and the end up to
                    // cell boundaries. With RegionWidth 64, a press at 100 and the mouse at 150
                    // give 64 to 192; a mouse on a boundary, such as 192, ends exactly there.
                    int temp = (int)mStartPosInImageData.X % ImageView.RegionWidth;
                    if (dbWidth > ImageView.RegionWidth - temp)
                    {
                        if (temp > 0)
                        {
                            mStartPosInImageData_4Paint.X = mStartPosInImageData.X - temp;
                        }
                        else
                        {
                            mStartPosInImageData_4Paint.X = mStartPosInImageData.X;
                        }

                        mEndPosInImageData_4Paint.X = mEndPosInImageData.X + (mEndPosInImageData.X % ImageView.RegionWidth > 0 ? ImageView.RegionWidth - mEndPosInImageData.X % ImageView.RegionWidth : 0);
                    }
                    else
                    {
                        mStartPosInImageData_4Paint.X = mStartPosInImageData.X - temp;
                        mEndPosInImageData_4Paint.X = mEndPosInImageData.X - (mEndPosInImageData.X % ImageView.RegionWidth) + (mEndPosInImageData.X % ImageView.RegionWidth > 0 ? ImageView.RegionWidth : 0);

                    }
                }
            }
            else if (mEndPosInImageData.Y >= mStartPosInImageData.Y)
            {
                // No horizontal movement, with the mouse level with or below the press. The X span
                // is the press cell alone, with the start on its left boundary.
                if (AfeLeftEdgeSize > 0)
                {
                    if (mStartPosInImageData.X <= AfeLeftEdgeSize)
                    {
                        mStartPosInImageData_4Paint.X = 0;
                        mEndPosInImageData_4Paint.X = AfeLeftEdgeSize;
                    }
                    else if (mStartPosInImageData.X <= ImgWidth - AfeRightEdgeSize)
                    {
                        // Body case with a left edge: press X = 100, with an edge of 40 and
                        // RegionWidth 64, gives the single cell 40 to 104.
                        mStartPosInImageData_4Paint.X = mStartPosInImageData.X - (mStartPosInImageData.X - AfeLeftEdgeSize) % ImageView.RegionWidth;
                        mEndPosInImageData_4Paint.X = mStartPosInImageData_4Paint.X + ImageView.RegionWidth;
                    }
                    else
                    {
                        mStartPosInImageData_4Paint.X = ImgWidth - AfeRightEdgeSize;
                        mEndPosInImageData_4Paint.X = ImgWidth;
                    }

                }
                else if (AfeRightEdgeSize > 0)
                {
                    if (mStartPosInImageData.X <= ImgWidth - AfeRightEdgeSize)
                    {
                        mStartPosInImageData_4Paint.X = mStartPosInImageData.X - mStartPosInImageData.X % ImageView.RegionWidth;
                        mEndPosInImageData_4Paint.X = mStartPosInImageData_4Paint.X + ImageView.RegionWidth;
                    }
                    else
                    {
                        mStartPosInImageData_4Paint.X = mStartPosInImageData.X - mStartPosInImageData.X % ImageView.RegionWidth;
                        mEndPosInImageData_4Paint.X = ImgWidth;
                    }
                }
                else
                {
                    mStartPosInImageData_4Paint.X = mStartPosInImageData.X - mStartPosInImageData.X % ImageView.RegionWidth;
                    mEndPosInImageData_4Paint.X = mEndPosInImageData.X - (mEndPosInImageData.X % ImageView.RegionWidth) + (mEndPosInImageData.X % ImageView.RegionWidth > 0 ? ImageView.RegionWidth : 0);
                }
            }
            else
            {
                if (AfeRightEdgeSize > 0)
                {
                    if (mStartPosInImageData.X <= AfeLeftEdgeSize)
                    {
                        mStartPosInImageData_4Paint.X = AfeLeftEdgeSize;
                        mEndPosInImageData_4Paint.X = 0;
                    }
                    else if (mStartPosInImageData.X <= ImgWidth - AfeRightEdgeSize)
                    {
                        mEndPosInImageData_4Paint.X = mStartPosInImageData.X - (mStartPosInImageData.X - AfeLeftEdgeSize) % ImageView.RegionWidth;
                        mStartPosInImageData_4Paint.X = mEndPosInImageData_4Paint.X + ImageView.RegionWidth;
                    }
                    else
                    {
                        mStartPosInImageData_4Paint.X = ImgWidth;
                        mEndPosInImageData_4Paint.X = ImgWidth - GateBottomEdgeSize;
                    }
                }
                else if (AfeRightEdgeSize > 0)
                {
                    if (mStartPosInImageData.X <= ImgWidth - AfeRightEdgeSize)
                    {
                        mEndPosInImageData_4Paint.X = mStartPosInImageData.X - mStartPosInImageData.X % ImageView.RegionWidth;
                        mStartPosInImageData_4Paint.X = mStartPosInImageData_4Paint.X + ImageView.RegionWidth;
                    }
                    else
                    {
                        mStartPosInImageData_4Paint.X = ImgWidth;
                        mEndPosInImageData_4Paint.X = ImgWidth - AfeRightEdgeSize;
                    }
                }
                else
                {
                    // No horizontal movement, with the mouse above the press. X is reversed, so
                    // the start sits on the cell's right boundary and the end on its left: a press
                    // at X = 100 with RegionWidth 64 gives 128 and 64.
                    mStartPosInImageData_4Paint.X = mEndPosInImageData.X - (mEndPosInImageData.X % ImageView.RegionWidth) + (mEndPosInImageData.X % ImageView.RegionWidth > 0 ? ImageView.RegionWidth : 0);
                    mEndPosInImageData_4Paint.X = mStartPosInImageData.X - mStartPosInImageData.X % ImageView.RegionWidth;
                }
            }
            // Y repeats the X cases using the gate edge sizes and RegionHeight. Its no-movement
            // case takes its direction from X.
            double dbHeight = mEndPosInImageData.Y - mStartPosInImageData.Y;
            if (dbHeight < 0)
            {
                if (bMoveBottom)
                {
                    this.bMoveBottom = false;
                    bSetRect = true;
                }
                if (GateTopEdgeSize > 0)
                {
                    if (mStartPosInImageData.Y <= GateTopEdgeSize)
                    {
                        mStartPosInImageData_4Paint.Y = GateTopEdgeSize;
                        mEndPosInImageData_4Paint.Y = 0;
                    }
                    else if (mStartPosInImageData.Y <= ImgHeight - GateBottomEdgeSize)
                    {
                        // Upward with a top edge of 40 and RegionHeight 64. A press at Y = 150 has
                        // temp (150 - 40) % 64 = 46. A move to 60, which is 90 up and more than
                        // 46, puts the start at 150 + 64 - 46 = 168 and the end at 60 - 20 = 40.
                        int temp = (int)mStartPosInImageData.Y - GateTopEdgeSize;
                        temp = temp % ImageView.RegionHeight;
                        if (-dbHeight > temp)
                        {
                            if (temp > 0)
                            {
                                mStartPosInImageData_4Paint.Y = mStartPosInImageData.Y + ImageView.RegionHeight - temp;
                            }
                            else
                            {
                                mStartPosInImageData_4Paint.Y = mStartPosInImageData.Y;
                            }
                            if (mEndPosInImageData.Y < GateTopEdgeSize)
                            {
                                mEndPosInImageData_4Paint.Y = 0;
                            }
                            else
                            {
                                mEndPosInImageData_4Paint.Y = mEndPosInImageData.Y - ((mEndPosInImageData.Y - GateTopEdgeSize) % ImageView.RegionHeight);
                            }


                        }
                        else
                        {
                            mStartPosInImageData_4Paint.Y = mStartPosInImageData.Y + ImageView.RegionHeight - temp;
                            mEndPosInImageData_4Paint.Y = mEndPosInImageData.Y - ((mEndPosInImageData.Y - GateTopEdgeSize) % ImageView.RegionHeight);
                        }
                    }
                    else
                    {
                        int temp = (int)mStartPosInImageData.Y - ImgHeight + GateBottomEdgeSize;

                        if (-dbHeight > temp)
                        {
                            mStartPosInImageData_4Paint.Y = ImgHeight;
                            if (mEndPosInImageData.Y < GateTopEdgeSize)
                            {
                                mEndPosInImageData_4Paint.Y = 0;
                            }
                            else
                            {
                                mEndPosInImageData_4Paint.Y = mEndPosInImageData.Y - (mEndPosInImageData.Y - GateTopEdgeSize) % ImageView.RegionHeight;
                            }
                        }
                        else
                        {
                            mStartPosInImageData_4Paint.Y = ImgHeight;
                            mEndPosInImageData_4Paint.Y = ImgHeight - GateBottomEdgeSize;

                        }
                    }
                }
                else if (GateBottomEdgeSize > 0)
                {
                    if (mStartPosInImageData.Y <= ImgHeight - GateBottomEdgeSize)
                    {
                        int temp = (int)mStartPosInImageData.Y % ImageView.RegionHeight;
                        if (-dbHeight > temp)
                        {
                            if (temp > 0)
                            {
                                mStartPosInImageData_4Paint.Y = mStartPosInImageData.Y + ImageView.RegionHeight - temp;
                            }
                            else
                            {
                                mStartPosInImageData_4Paint.Y = mStartPosInImageData.Y;
                            }

                            mEndPosInImageData_4Paint.Y = mEndPosInImageData.Y - (mEndPosInImageData.Y % ImageView.RegionHeight);
                        }
                        else
                        {
                            mStartPosInImageData_4Paint.Y = mStartPosInImageData.Y + ImageView.RegionHeight - temp;
                            mEndPosInImageData_4Paint.Y = mEndPosInImageData.Y - (mEndPosInImageData.Y % ImageView.RegionHeight);
                        }
                    }
                    else
                    {
                        int temp = (int)mStartPosInImageData.Y % ImageView.RegionHeight;
                        if (-dbHeight > temp)
                        {
                            mEndPosInImageData_4Paint.Y = mEndPosInImageData.Y - (mEndPosInImageData.Y % ImageView.RegionHeight);
                        }
                        else
                        {
                            mEndPosInImageData_4Paint.Y = ImgHeight - GateBottomEdgeSize;
                        }
                        mStartPosInImageData_4Paint.Y = ImgHeight;
                    }
                }
                else
                {
                    int temp = (int)mStartPosInImageData.Y % ImageView.RegionHeight;
                    if (-dbHeight > temp)
                    {
                        if (temp > 0)
                        {
                            mStartPosInImageData_4Paint.Y = mStartPosInImageData.Y + ImageView.RegionHeight - temp;
                        }
                        else
                        {
                            mStartPosInImageData_4Paint.Y = mStartPosInImageData.Y;
                        }


                        mEndPosInImageData_4Paint.Y = mEndPosInImageData.Y - (mEndPosInImageData.Y % ImageView.RegionHeight);
                    }
                    else
                    {
                        mStartPosInImageData_4Paint.Y = mStartPosInImageData.Y + ImageView.RegionHeight - temp;
                        mEndPosInImageData_4Paint.Y = mEndPosInImageData.Y - (mEndPosInImageData.Y % ImageView.RegionHeight);
                    }
                }

            }
            else if (dbHeight > 0)
            {
                if (!bMoveBottom)
                {
                    this.bMoveBottom = true;
                    bSetRect = true;
                }
                if (GateTopEdgeSize > 0)
                {
                    if (mStartPosInImageData.Y <= GateTopEdgeSize)
                    {
                        mStartPosInImageData_4Paint.Y = 0;
                        if (mEndPosInImageData.Y <= GateTopEdgeSize)
                        {
                            mEndPosInImageData_4Paint.Y = GateTopEdgeSize;
                        }
                        else if (mEndPosInImageData.Y <= ImgHeight - GateBottomEdgeSize)
                        {
                            mEndPosInImageData_4Paint.Y = mEndPosInImageData.Y - (mEndPosInImageData.Y - GateTopEdgeSize) % ImageView.RegionHeight + ImageView.RegionHeight;
                        }
                        else
                        {
                            mEndPosInImageData_4Paint.Y = ImgHeight;
                        }
                    }
                    else if (mStartPosInImageData.Y <= ImgHeight - GateBottomEdgeSize)
                    {
                        // Downward in the body with a top edge: the start snaps down on the
                        // edge-offset grid, and an end that enters the bottom edge runs to
                        // ImgHeight.
                        mStartPosInImageData_4Paint.Y = mStartPosInImageData.Y - (mStartPosInImageData.Y - GateTopEdgeSize) % ImageView.RegionHeight;
                        if (mEndPosInImageData.Y <= ImgHeight - GateBottomEdgeSize)
                        {
                            mEndPosInImageData_4Paint.Y = mEndPosInImageData.Y - (mEndPosInImageData.Y - GateTopEdgeSize) % ImageView.RegionHeight + ImageView.RegionHeight;
                        }
                        else
                        {
                            mEndPosInImageData_4Paint.Y = ImgHeight;
                        }
                    }
                    else
                    {
                        mStartPosInImageData_4Paint.Y = ImgHeight - GateBottomEdgeSize;
                        mEndPosInImageData_4Paint.Y = ImgHeight;
                    }
                }
                else if (GateBottomEdgeSize > 0)
                {
                    if (mStartPosInImageData.Y <= ImgHeight - GateBottomEdgeSize)
                    {
                        mStartPosInImageData_4Paint.Y = mStartPosInImageData.Y - mStartPosInImageData.Y % ImageView.RegionHeight;
                        if (mEndPosInImageData.Y <= ImgHeight - GateBottomEdgeSize)
                        {
                            mEndPosInImageData_4Paint.Y = mEndPosInImageData.Y - (mEndPosInImageData.Y % ImageView.RegionHeight) + ImageView.RegionHeight;
                        }
                        else
                        {
                            mEndPosInImageData_4Paint.Y = ImgHeight;
                        }
                    }
                    else
                    {
                        mStartPosInImageData_4Paint.Y = ImgHeight - GateBottomEdgeSize;
                        mEndPosInImageData_4Paint.Y = ImgHeight;
                    }
                }
                else
                {
                    // Downward with no edges. With RegionHeight 64, a press at Y = 70 and the
                    // mouse at 200 give 64 to 256.
                    int temp = (int)mStartPosInImageData.Y % ImageView.RegionHeight;
                    if (dbHeight > ImageView.RegionHeight - temp)
                    {
                        if (temp > 0)
                        {
                            mStartPosInImageData_4Paint.Y = mStartPosInImageData.Y - temp;
                        }
                        else
                        {
                            mStartPosInImageData_4Paint.Y = mStartPosInImageData.Y;
                        }


                        mEndPosInImageData_4Paint.Y = mEndPosInImageData.Y + (mEndPosInImageData.Y % ImageView.RegionHeight > 0 ? ImageView.RegionHeight - mEndPosInImageData.Y % ImageView.RegionHeight : 0);
                    }
                    else
                    {
                        mStartPosInImageData_4Paint.Y = mStartPosInImageData.Y - temp;
                        mEndPosInImageData_4Paint.Y = mEndPosInImageData.Y - (mEndPosInImageData.Y % ImageView.RegionHeight) + (mEndPosInImageData.Y % ImageView.RegionHeight > 0 ? ImageView.RegionHeight : 0);
                    }

                }
            }
            else if (mEndPosInImageData.X >= mStartPosInImageData.X)
            {
                if (GateTopEdgeSize > 0)
                {
                    // No vertical movement, with the mouse at or to the right of the press. The Y
                    // span is the press cell alone; inside the top edge, that cell is 0 to
                    // GateTopEdgeSize.
                    if (mStartPosInImageData.Y <= GateTopEdgeSize)
                    {
                        mStartPosInImageData_4Paint.Y = 0;
                        mEndPosInImageData_4Paint.Y = GateTopEdgeSize;
                    }
                    else if (mStartPosInImageData.Y <= ImgHeight - GateBottomEdgeSize)
                    {
                        mStartPosInImageData_4Paint.Y = mStartPosInImageData.Y - (mStartPosInImageData.Y - GateTopEdgeSize) % ImageView.RegionHeight;
                        mEndPosInImageData_4Paint.Y = mStartPosInImageData_4Paint.Y + ImageView.RegionHeight;
                    }
                    else
                    {
                        mStartPosInImageData_4Paint.Y = ImgHeight - GateBottomEdgeSize;
                        mEndPosInImageData_4Paint.Y = ImgHeight;
                    }
                }
                else if (GateBottomEdgeSize > 0)
                {
                    if (mStartPosInImageData.Y <= ImgHeight - GateBottomEdgeSize)
                    {
                        mStartPosInImageData_4Paint.Y = mStartPosInImageData.Y - mStartPosInImageData.Y % ImageView.RegionHeight;
                        mEndPosInImageData_4Paint.Y = mStartPosInImageData_4Paint.Y + ImageView.RegionHeight;
                    }
                    else
                    {
                        mStartPosInImageData_4Paint.Y = ImgHeight - GateBottomEdgeSize;
                        mEndPosInImageData_4Paint.Y = ImgHeight;
                    }
                }
                else
                {
                    mStartPosInImageData_4Paint.Y = mStartPosInImageData.Y - mStartPosInImageData.Y % ImageView.RegionHeight;
                    mEndPosInImageData_4Paint.Y = mEndPosInImageData.Y - (mEndPosInImageData.Y % ImageView.RegionHeight) + (mEndPosInImageData.Y % ImageView.RegionHeight > 0 ? ImageView.RegionHeight : 0);
                }
            }
            else
            {
                if (GateTopEdgeSize > 0)
                {
                    if (mStartPosInImageData.Y <= GateTopEdgeSize)
                    {
                        mStartPosInImageData_4Paint.Y = GateTopEdgeSize;
                        mEndPosInImageData_4Paint.Y = 0;
                    }
                    else if (mStartPosInImageData.Y <= ImgHeight - GateBottomEdgeSize)
                    {
                        mEndPosInImageData_4Paint.Y = mStartPosInImageData.Y - (mStartPosInImageData.Y - GateTopEdgeSize) % ImageView.RegionHeight;
                        mStartPosInImageData_4Paint.Y = mEndPosInImageData_4Paint.Y + ImageView.RegionHeight;
                    }
                    else
                    {
                        mStartPosInImageData_4Paint.Y = ImgHeight;
                        mEndPosInImageData_4Paint.Y = ImgHeight - GateBottomEdgeSize;
                    }
                }
                else if (GateBottomEdgeSize > 0)
                {
                    if (mStartPosInImageData.Y <= ImgHeight - GateBottomEdgeSize)
                    {
                        mEndPosInImageData_4Paint.Y = mStartPosInImageData.Y - mStartPosInImageData.Y % ImageView.RegionHeight;
                        mStartPosInImageData_4Paint.Y = mStartPosInImageData_4Paint.Y + ImageView.RegionHeight;
                    }
                    else
                    {
                        mStartPosInImageData_4Paint.Y = ImgHeight;
                        mEndPosInImageData_4Paint.Y = ImgHeight - GateBottomEdgeSize;
                    }
                }
                else
                {
                    mStartPosInImageData_4Paint.Y = mEndPosInImageData.Y - (mEndPosInImageData.Y % ImageView.RegionHeight) + (mEndPosInImageData.Y % ImageView.RegionHeight > 0 ? ImageView.RegionHeight : 0);
                    mEndPosInImageData_4Paint.Y = mStartPosInImageData.Y - mStartPosInImageData.Y % ImageView.RegionHeight;
                }
            }
            // Only X is clamped. A start or end computed past ImgWidth, such as a full cell added
            // beyond the image, is cut back to it.
            if (mStartPosInImageData_4Paint.X > ImgWidth)
            {
                mStartPosInImageData_4Paint.X = ImgWidth;
            }
            if (mEndPosInImageData_4Paint.X > ImgWidth)
            {
                mEndPosInImageData_4Paint.X = ImgWidth;
            }
            // A direction flip swaps the anchor corner, so the old preview is discarded and a new
            // one is started at the new snapped start. Otherwise the existing preview is only
            // resized.
            if (bSetRect)
            {
                this.ImageView.xViewArea.Children.Remove(this.CurPaintRect);
                this.CurPaintRect = CreateRegionSelectRect();
                PaintRegionSelectRect();
            }
            else
            {
                PaintRegionSelectRect();
            }
        }

        private void MouseReleasePaint()
        {
            Log.Instance().Write("Released");
            // The preview is removed before UpdateRegionGroup runs, so only the cell rectangles
            // stay on screen.
            ImageView.xViewArea.Children.Remove(this.CurPaintRect);
            UpdateRegionGroup();
        }

        /// <summary>
        /// 根据Region对象计算Region Rect的布局，便于后续XP自动检测程序倒角
        /// </summary>
        private void ConvertRegionRect(int nGateSize, int nAfeSize, int nTopEdgeSize, int nBottomEdgeSize,
                             int nLeftEdgeSize, int nRightEdgeSize, int nGateCount, int nAfeCount,bool bHeightIsGate)
        {
            // Stores the geometry from DrawLine. Old rectangles are taken off the view, but their
            // array entries are not cleared here. A zero gate or afe size returns before the
            // counts and the array are updated, so the previous counts and RegionGroup stay in
            // place. Otherwise RegionGroup becomes a new all-null array of nGateCount * nAfeCount
            // cells.
            bCalGateCountByHeight = bHeightIsGate;
            if (this.RegionGroup != null)
            {
                foreach (var region in RegionGroup)
                {
                    if (region != null)
                    {
                        ImageView.xViewArea.Children.Remove(region);
                    }
                }
            }
            GateRegionSize = nGateSize;
            AfeRegionSize = nAfeSize;
            GateTopEdgeSize = nTopEdgeSize;
            GateBottomEdgeSize = nBottomEdgeSize;
            AfeLeftEdgeSize = nLeftEdgeSize;
            AfeRightEdgeSize = nRightEdgeSize;
            if (nGateSize == 0 || nAfeSize == 0)
            {
                return;
            }
            GateRegionCount = nGateCount;
            AfeRegionCount = nAfeCount;
            Log.Instance().Write("Gate cout:{0}, Afe count:{1},H:{2},W:{3}",GateRegionCount,AfeRegionCount,ImgHeight,ImgWidth);
            RegionGroup = new RegionRect[GateRegionCount * AfeRegionCount];
        }

        private void SetProduct(int nType)
        {
            nProdType = nType;
            // Type 152 shows the strip move controls and the Left/Center/Right checkboxes and
            // hides the drag-select toggle. Any other type does the reverse.
            if (152 == nType)
            {
                ImagePropPanel.xRegionMove.Visibility = System.Windows.Visibility.Visible;
                ImagePropPanel.RegionUsing.Visibility = System.Windows.Visibility.Visible;
                ImagePropPanel.selectBtn.Visibility = System.Windows.Visibility.Collapsed;
            }
            else
            {
                ImagePropPanel.selectBtn.Visibility = System.Windows.Visibility.Visible;
                ImagePropPanel.xRegionMove.Visibility = System.Windows.Visibility.Collapsed;
                ImagePropPanel.RegionUsing.Visibility = System.Windows.Visibility.Collapsed;
            }
        }

        private RegionRect CreateRegionSelectRect()
        {
            // Creates the preview at the snapped start, scaled to screen units. It passes
            // !bIsSelect as the first CreatePainter argument, which is true in remove mode, where
            // the cell rectangles always pass false. The preview is added to xViewArea and sized
            // later by PaintRegionSelectRect.
            Point startPos = new Point(mStartPosInImageData_4Paint.X * xRatio, mStartPosInImageData_4Paint.Y * yRatio);
            RegionRect rect = this.RectCreator.CreatePainter(!bIsSelect, startPos, ImageView.xImageView.ActualWidth, ImageView.xImageView.ActualHeight, 0, 0.7);
            RectCreator.SetRectBorder(ImageView.TransformScale, ImageView.xImageView.ActualWidth, ImgWidth);
            ImageView.xViewArea.Children.Add(rect);
            return rect;
        }

        private void PaintRegionSelectRect()
        {
            // Sizes the current preview to the snapped end, scaled to screen units. The image
            // element's offset inside xViewArea is passed on, as in each Paint call here, because
            // the rectangles live in xViewArea while the scaled coordinates are relative to the
            // image's origin.
            Point endPos = new Point(mEndPosInImageData_4Paint.X * xRatio, mEndPosInImageData_4Paint.Y * yRatio);
            var offsetToScreen = ImageView.xImageView.TranslatePoint(new Point(0, 0), ImageView.xViewArea);
            var pCurrent = new Point(ImageView.XPos, ImageView.YPos);
            RectCreator.Paint(offsetToScreen, endPos, ImageView.xImageView.ActualWidth, ImageView.xImageView.ActualHeight, ImageView.TransformScale);
        }
        /// <summary>
        /// 根据区域region及其点所在region计算pos
        /// </summary>
        private void UpdateRegionGroup()
        {
            // Applies the released drag to the grid. Each cell's span on both axes is rebuilt from
            // the edge sizes, and a point one pixel inside the cell's start corner is tested
            // strictly against the snapped drag bounds, in either order. In add mode, a hit cell
            // without a rectangle gets one and a 1 in RegionList; in remove mode, a hit cell with
            // one loses it and gets 0.
            double offset = 1;
            // Negative counts stop here; zero counts simply skip the loops.
            if (AfeRegionCount < 0 || GateRegionCount < 0)
            {
                return;
            }
            // Gates along X, afes along Y. endxPos accumulates over gates, and endyPos over the
            // afes of one gate, so each end is the running sum of the spans so far. With a top
            // edge of 40 and RegionWidth 64, the gate ends run 40, 104, 168.
            if (!bCalGateCountByHeight)
            {
                int startxPos = 0;
                int endxPos = 0;
                for (int i = 0; i < GateRegionCount; i++)
                {
                    if (GateTopEdgeSize > 0)
                    {
                        if (i == 0)
                        {
                            startxPos = 0;
                            endxPos += GateTopEdgeSize;
                        }
                        else if (i == GateRegionCount - 1)
                        {
                            startxPos = (i - 1) * ImageView.RegionWidth + GateTopEdgeSize;
                            endxPos += (GateBottomEdgeSize > 0 ? GateBottomEdgeSize : ImageView.RegionWidth);
                        }
                        else
                        {
                            startxPos = (i - 1) * ImageView.RegionWidth + GateTopEdgeSize;
                            endxPos += ImageView.RegionWidth;
                        }

                    }
                    else
                    {
                        startxPos = i * ImageView.RegionWidth;
                        endxPos += ImageView.RegionWidth;
                    }

                    int startyPos = 0;
                    int endyPos = 0;
                    // The one-pixel offset makes the far boundary exclusive. With a drag from 64
                    // to 128, a cell starting at 64 is tested at 65 and is hit, while a cell
                    // starting at 128 is tested at 129 and is missed.
                    double xPos = startxPos + offset;

                    for (int j = 0; j < AfeRegionCount; j++)
                    {
                        if (AfeLeftEdgeSize > 0)
                        {
                            if (j == 0)
                            {
                                startyPos = 0;
                                endyPos += AfeLeftEdgeSize;
                            }
                            else if (j == AfeRegionCount - 1)
                            {
                                startyPos = (j - 1) * ImageView.RegionHeight + AfeLeftEdgeSize;
                                endyPos += GateBottomEdgeSize;
                            }
                            else
                            {
                                startyPos = (j - 1) * ImageView.RegionHeight + AfeLeftEdgeSize;
                                endyPos += ImageView.RegionHeight;
                            }
                        }
                        else
                        {
                            startyPos = j * ImageView.RegionHeight;
                            endyPos += ImageView.RegionHeight;
                        }

                        double yPos = startyPos + offset;
                        // The drag bounds are tested in both orders because a leftward or upward
                        // drag leaves the snapped start greater than the snapped end.
                        if ((yPos > mStartPosInImageData_4Paint.Y && yPos < mEndPosInImageData_4Paint.Y) ||
                            (yPos < mStartPosInImageData_4Paint.Y && yPos > mEndPosInImageData_4Paint.Y))
                        {

                            if ((xPos > mStartPosInImageData_4Paint.X && xPos < mEndPosInImageData_4Paint.X) ||
                                (xPos < mStartPosInImageData_4Paint.X && xPos > mEndPosInImageData_4Paint.X))
                            {
                                // In remove mode, only cells that have a rectangle change, so
                                // removing the same cell again does nothing.
                                if (!bIsSelect)
                                {
                                    if (RegionGroup[i * AfeRegionCount + j] != null)
                                    {
                                        ImageView.xViewArea.Children.Remove(RegionGroup[i * AfeRegionCount + j]);
                                        RegionGroup[i * AfeRegionCount + j] = null;
                                        RegionList[i * AfeRegionCount + j] = 0;
                                        Log.Instance().Write("gate :{0}, afe:{1} pos{2} was removed.", i, j, i * AfeRegionCount + j);
                                    }

                                }
                                else if (RegionGroup[i * AfeRegionCount + j] == null)
                                {
                                    // In add mode, the cell's rectangle runs from its start to its
                                    // accumulated end, with the X end held to ImgWidth. Cells that
                                    // already have a rectangle are left as they are.
                                    Point startPos = new Point(startxPos * xRatio, startyPos * yRatio);
                                    RegionGroup[i * AfeRegionCount + j] = RectCreator.CreatePainter(false, startPos, this.ImageView.xImageView.ActualWidth, this.ImageView.xImageView.ActualHeight, 0, 0.7);
                                    RectCreator.SetRectBorder(ImageView.TransformScale, ImageView.xImageView.ActualWidth, ImgWidth);
                                    ImageView.xViewArea.Children.Add(RegionGroup[i * AfeRegionCount + j]);
                                    var destPos = new Point((endxPos > ImgWidth ? ImgWidth : endxPos) * xRatio, endyPos * yRatio);
                                    var offsetToScreen = ImageView.xImageView.TranslatePoint(new Point(0, 0), ImageView.xViewArea);
                                    RectCreator.Paint(offsetToScreen, destPos, ImageView.xImageView.ActualWidth,
                                        ImageView.xImageView.ActualHeight, ImageView.TransformScale);
                                    RegionList[i * AfeRegionCount + j] = 1;
                                    Log.Instance().Write("gate :{0}, afe:{1} pos{2} was selected.", i, j, i * AfeRegionCount + j);
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                // Gates along Y, afes along X. The same accumulation applies, with endyPos running
                // over gates and endxPos over the afes of one gate.
                int startyPos = 0;
                int endyPos = 0;
                for (int i = 0; i < GateRegionCount; i++)
                {
                    if (GateTopEdgeSize > 0)
                    {
                        if (i == 0)
                        {
                            startyPos = 0;
                            endyPos += GateTopEdgeSize;
                        }
                        else if (i == GateRegionCount - 1)
                        {
                            startyPos = (i - 1) * ImageView.RegionHeight + GateTopEdgeSize;
                            endyPos += (GateBottomEdgeSize > 0 ? GateBottomEdgeSize : ImageView.RegionHeight);
                        }
                        else
                        {
                            startyPos = (i - 1) * ImageView.RegionHeight + GateTopEdgeSize;
                            endyPos += ImageView.RegionHeight;
                        }

                    }
                    else
                    {
                        startyPos = i * ImageView.RegionHeight;
                        endyPos += ImageView.RegionHeight;
                    }

                    int startxPos = 0;
                    int endxPos = 0;
                    double yPos = startyPos + offset;

                    for (int j = 0; j < AfeRegionCount; j++)
                    {
                        if (AfeLeftEdgeSize > 0)
                        {
                            if (j == 0)
                            {
                                startxPos = 0;
                                endxPos += AfeLeftEdgeSize;
                            }
                            else if (j == AfeRegionCount - 1)
                            {
                                startxPos = (j - 1) * ImageView.RegionWidth + AfeLeftEdgeSize;
                                endxPos += GateBottomEdgeSize;
                            }
                            else
                            {
                                startxPos = (j - 1) * ImageView.RegionWidth + AfeLeftEdgeSize;
                                endxPos += ImageView.RegionWidth;
                            }
                        }
                        else
                        {
                            startxPos = j * ImageView.RegionWidth;
                            endxPos += ImageView.RegionWidth;
                        }


                        double xPos = startxPos + offset;
                        if ((xPos > mStartPosInImageData_4Paint.X && xPos < mEndPosInImageData_4Paint.X) ||
                            (xPos < mStartPosInImageData_4Paint.X && xPos > mEndPosInImageData_4Paint.X))
                        {

                            if ((yPos > mStartPosInImageData_4Paint.Y && yPos < mEndPosInImageData_4Paint.Y) ||
                                (yPos < mStartPosInImageData_4Paint.Y && yPos > mEndPosInImageData_4Paint.Y))
                            {
                                if (!bIsSelect)
                                {
                                    if (RegionGroup[i * AfeRegionCount + j] != null)
                                    {
                                        ImageView.xViewArea.Children.Remove(RegionGroup[i * AfeRegionCount + j]);
                                        RegionGroup[i * AfeRegionCount + j] = null;
                                        RegionList[i * AfeRegionCount + j] = 0;
                                        Log.Instance().Write("gate :{0}, afe:{1} pos{2} was removed.", i, j, i * AfeRegionCount + j);
                                    }
                                }
                                else if (RegionGroup[i * AfeRegionCount + j] == null)
                                {
                                    Point startPos = new Point(startxPos * xRatio, startyPos * yRatio);
                                    RegionGroup[i * AfeRegionCount + j] = RectCreator.CreatePainter(false, startPos, this.ImageView.xImageView.ActualWidth, this.ImageView.xImageView.ActualHeight, 0, 0.7);
                                    RectCreator.SetRectBorder(ImageView.TransformScale, ImageView.xImageView.ActualWidth, ImgWidth);
                                    ImageView.xViewArea.Children.Add(RegionGroup[i * AfeRegionCount + j]);
                                    var destPos = new Point((endxPos > ImgWidth ? ImgWidth : endxPos) * xRatio, endyPos * yRatio);
                                    var offsetToScreen = ImageView.xImageView.TranslatePoint(new Point(0, 0), ImageView.xViewArea);
                                    RectCreator.Paint(offsetToScreen, destPos, ImageView.xImageView.ActualWidth,
                                        ImageView.xImageView.ActualHeight, ImageView.TransformScale);
                                    RegionList[i * AfeRegionCount + j] = 1;
                                    Log.Instance().Write("gate :{0}, afe:{1} pos{2} was selected.", i, j, i * AfeRegionCount + j);
                                }
                            }
                        }
                    }
                }
            }

        }

        public void UpdateRegionSelectRectGroup(ref byte[] Regionlist)
        {
            // Takes the caller's selection array and rebuilds every rectangle from it; a null
            // array changes nothing. The ratios come from ActualWidth and ActualHeight, which are
            // 0 before layout. The creator is made if it is missing, and the delegate is rebuilt
            // on every call.
            if (Regionlist == null)
            {
                return;
            }
            // The array object is shared, not copied, so selection changes made here reach the
            // caller.
            RegionList = Regionlist;
            xRatio = ImageView.xImageView.ActualWidth / ImgWidth;
            yRatio = ImageView.xImageView.ActualHeight / ImgHeight;
            if (RectCreator == null)
            {
                RectCreator = new RegionRectCreator();
            }
            mDelegate = new DynamicRectDelegate(MousePressPaint, PaintRegionRect, MouseReleasePaint, null);
            // For type 152, the checkbox of each strip whose first gate has any flag set is
            // ticked. The strip's second gate is not checked.
            if (nProdType == 152)
            {
                for (int i = 0; i < REGION_COUNT; i++)
                {
                    for (int j = 0; j < AfeRegionCount; j++)
                    {
                        // The break leaves only the inner loop, so each checkbox is set at most
                        // once and the scan moves on to the next strip.
                        if (Regionlist[regionInGate[i] * AfeRegionCount + j] == 1)
                        {
                            if (i == 0)
                            {
                                this.ImagePropPanel.btnLeftUsing.IsChecked = true;
                                break;
                            }
                            else if (i == 1)
                            {
                                this.ImagePropPanel.btnCenterUsing.IsChecked = true;
                                break;
                            }
                            else if (i == 2)
                            {
                                this.ImagePropPanel.btnRightUsing.IsChecked = true;
                                break;
                            }
                        }
                    }
                }
            }

            // All existing rectangles are dropped first, so the new array starts empty and no
            // rectangle is left on screen without an entry.
            ReleaseRect();
            // Sized from the list's length rather than from the gate and afe counts. AddRegionRect
            // splits each index using AfeRegionCount.
            RegionGroup = new RegionRect[RegionList.Length];
            int pos = 0;
            // Each byte is widened to ushort. Only entries equal to 1 are drawn; other values are
            // skipped.
            foreach (ushort region in RegionList)
            {
                if (region == 1)
                {
                    AddRegionRect(pos);
                }
                pos++;
            }
        }

        private int GetGateRegionPaintStartPos(int nGateIndex)
        {
            // Start of a gate's span, in image pixels along the gate axis. With a top edge T, gate
            // 0 starts at 0 and gate n at (n - 1) * RegionHeight + T; without one, gate n starts
            // at n * RegionHeight. With T = 40 and RegionHeight 64, gate 3 starts at 168.
            int pos = 0;
            if (GateTopEdgeSize > 0)
            {
                if (nGateIndex == 0)
                {
                    pos = 0;
                }
                else
                {
                    pos = (nGateIndex - 1) * ImageView.RegionHeight + GateTopEdgeSize;
                }
            }
            else
            {
                pos = nGateIndex * ImageView.RegionHeight;
            }
            return pos;
        }

        private int GetGateRegionPaintEndPos(int nGateIndex)
        {
            // End of a gate's span. With T = 40, RegionHeight 64, a bottom edge of 30 and 10
            // gates, gate 0 ends at 40, gate 3 at 3 * 64 + 40 = 232, and gate 9 at 8 * 64 + 40 +
            // 30 = 582. Without a top edge, the last gate ends one bottom edge past its start.
            int pos = 0;
            if (GateTopEdgeSize > 0)
            {
                //第一项
                if (nGateIndex == 0)
                {
                    pos = GateTopEdgeSize;
                }
                else if (GateBottomEdgeSize > 0 && nGateIndex == GateRegionCount - 1)
                {
                    //最后一项
                    pos = (nGateIndex - 1) * ImageView.RegionHeight + GateTopEdgeSize + GateBottomEdgeSize;
                }
                else
                {
                    //既不是第一项也不是最后一项
                    pos = nGateIndex * ImageView.RegionHeight + GateTopEdgeSize;
                }
            }
            else if (GateBottomEdgeSize > 0)
            {
                //无GateTopEdgeSize，但存在GateBottomEdgeSize
                if (nGateIndex == GateRegionCount - 1)
                {
                    pos = nGateIndex * ImageView.RegionHeight + GateBottomEdgeSize;
                }
                else
                {
                    pos = (nGateIndex + 1) * ImageView.RegionHeight;
                }
            }
            else
            {
                //无GateTopEdgeSize、无GateBottomEdgeSize
                pos = (nGateIndex + 1) * ImageView.RegionHeight;
            }
            return pos;
        }
        /// <summary>
        /// 返回选中的GateRegion上Afe区域的起始点
        /// </summary>
        private int GetAfeRegionPaintStartPos(int nAfeIndex)
        {
            // Same layout across afes, using AfeLeftEdgeSize and RegionWidth. With a left edge of
            // 40 and RegionWidth 64, afe 0 starts at 0 and afe 2 at 104.
            int pos = 0;
            if (AfeLeftEdgeSize > 0)
            {
                if (nAfeIndex == 0)
                {
                    pos = 0;
                }
                else
                {
                    pos = (nAfeIndex - 1) * ImageView.RegionWidth + AfeLeftEdgeSize;
                }
            }
            else
            {
                pos = nAfeIndex * ImageView.RegionWidth;
            }
            return pos;
        }

        private int GetAfeRegionPaintEndPos(int nAfeIndex)
        {
            // Afe ends mirror the gate ends, using the left and right edges. With a left edge of
            // 40, a right edge of 30, RegionWidth 64 and 32 afes, afe 31 runs from 30 * 64 + 40 =
            // 1960 to 1990.
            int pos = 0;
            if (AfeLeftEdgeSize > 0)
            {
                //第一项
                if (nAfeIndex == 0)
                {
                    pos = AfeLeftEdgeSize;
                }
                else if (AfeRightEdgeSize > 0 && nAfeIndex == AfeRegionCount - 1)
                {
                    //最后一项
                    pos = (nAfeIndex - 1) * ImageView.RegionWidth + AfeLeftEdgeSize + AfeRightEdgeSize;
                }
                else
                {
                    //既不是第一项也不是最后一项
                    pos = nAfeIndex * ImageView.RegionWidth + AfeLeftEdgeSize;
                }
            }
            else if (AfeRightEdgeSize > 0)
            {
                if (nAfeIndex == AfeRegionCount - 1)
                {
                    pos = nAfeIndex * ImageView.RegionWidth + AfeRightEdgeSize;
                }
                else
                {
                    pos = (nAfeIndex + 1) * ImageView.RegionWidth;
                }
            }
            else
            {
                pos = (nAfeIndex + 1) * ImageView.RegionWidth;
            }
            return pos;
        }

        private void AddRegionRect(int nIndex)
        {
            // Draws the rectangle for one flat index without touching RegionList. The index is
            // split by AfeRegionCount, so 70 with 32 afes is gate 2, afe 6.
            int afeIndex = nIndex % AfeRegionCount;
            int gateIndex = nIndex / AfeRegionCount;
            int stxPos = 0;
            int etxPos = 0;
            int styPos = 0;
            int etyPos = 0;
            // When gates run along the height, the gate span goes to Y and the afe span to X;
            // otherwise the two are swapped. The span helpers keep using RegionHeight for gates
            // and RegionWidth for afes either way.
            if (!bCalGateCountByHeight)
            {
                styPos = GetAfeRegionPaintStartPos(afeIndex);
                etyPos = GetAfeRegionPaintEndPos(afeIndex);
                stxPos = GetGateRegionPaintStartPos(gateIndex);
                etxPos = GetGateRegionPaintEndPos(gateIndex);
            }
            else
            {
                styPos = GetGateRegionPaintStartPos(gateIndex);
                etyPos = GetGateRegionPaintEndPos(gateIndex);
                stxPos = GetAfeRegionPaintStartPos(afeIndex);
                etxPos = GetAfeRegionPaintEndPos(afeIndex);
            }

            Point startPos = new Point(stxPos * xRatio, styPos * yRatio);
            RegionGroup[gateIndex * AfeRegionCount + afeIndex] = RectCreator.CreatePainter(false, startPos, this.ImageView.xImageView.ActualWidth, this.ImageView.xImageView.ActualHeight, 0, 0.7);
            ImageView.xViewArea.Children.Add(RegionGroup[gateIndex * AfeRegionCount + afeIndex]);
            // Only the X end is held to ImgWidth; the Y end is used as computed.
            var destPos = new Point((etxPos > ImgWidth ? ImgWidth : etxPos) * xRatio, etyPos * yRatio);
            var offsetToScreen = ImageView.xImageView.TranslatePoint(new Point(0, 0), ImageView.xViewArea);
            RectCreator.Paint(offsetToScreen, destPos, ImageView.xImageView.ActualWidth,
                ImageView.xImageView.ActualHeight, ImageView.TransformScale);
        }

        protected override void OnPreviewMouseWheel(MouseWheelEventArgs e)
        {
            base.OnPreviewMouseWheel(e);
        }
    }
}
