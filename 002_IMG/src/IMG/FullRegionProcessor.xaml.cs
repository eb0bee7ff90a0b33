/*
 * Displays grayscale frames in a WPF control with zoom, pan, mirror and rotation, and can draw a
 * numbered grid of region boundaries over the image. A 16-bit frame from ShowGray16To8Image is
 * copied into OriGray16ImgBuffer and only marked for painting; a periodic timer then calls Paint,
 * which maps the frame through the window width/level lookup table to 8-bit pixels, rotates it and
 * publishes it through mImageView, to which xImageView's Source is bound. Setting EnablePaintFlag
 * starts that timer and rearms a second timer that stops painting once no request is pending.
 * ShowGray8Image instead shows 8-bit data at once and disables window changes. OnInitialize must
 * run before zooming, painting or windowing, because it creates the transform group, LUT, image
 * source and timers.
 */
#region

using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using iDetector;
using System.ComponentModel;
using System.Threading;
using Application = System.Windows.Application;
using Image = System.Windows.Controls.Image;
using RotateTransform = System.Windows.Media.RotateTransform;
using Size = System.Windows.Size;
using ScaleTransform = System.Windows.Media.ScaleTransform;
using System.Collections.Generic;
using System.IO;
using System.Windows.Markup;
using System.Windows.Media.Animation;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Shapes;
#endregion

namespace IMG
{
    /// <summary>
    /// FullRegionProcessor.xaml 的交互逻辑
    /// </summary>
    public partial class FullRegionProcessor : UserControl, INotifyPropertyChanged
    {
       

        #region member variables
        
        /// <summary>
        /// Overlay elements added to xViewArea by DrawLine; they are kept so that ClearLine can
        /// take them off again. DrawLine puts every grid line into lineListGic.
        /// </summary>
        private List<Line> lineListAfe = new List<Line>();
        private List<Line> lineListGic = new List<Line>();
        private List<DockPanel> dockListAfe = new List<DockPanel>();
        private List<StackPanel> StackListGic = new List<StackPanel>();
        /// <summary>
        /// Removes every tracked overlay from xViewArea and empties the lists. DrawLine calls it
        /// first, so a redraw replaces the old grid instead of stacking on it; Deinit also calls
        /// it.
        /// </summary>
        public void ClearLine()
        {
            foreach (Line item in lineListAfe)
            {
                xViewArea.Children.Remove(item);
            }
            foreach (DockPanel item in dockListAfe)
            {
                xViewArea.Children.Remove(item);
            }
            foreach (Line item in lineListGic)
            {
                xViewArea.Children.Remove(item);
            }
            foreach (DockPanel item in dockListAfe)
            {
                xViewArea.Children.Remove(item);
            }
            foreach (StackPanel item in StackListGic)
            {
                xViewArea.Children.Remove(item);
            }
            lineListAfe.Clear();
            lineListGic.Clear();
            dockListAfe.Clear();
            StackListGic.Clear();
        }
        /// <summary>
        /// Draws grid lines at each region boundary over the displayed image, plus optional
        /// numbered labels for columns and rows. Edges in pixels are skipped before the first line.
        /// nAfeSize and nGateSize must be non-zero, or the integer division that counts lines
        /// throws DivideByZeroException. Ends by storing the region size in RegionWidth and
        /// RegionHeight.
        /// </summary>
        public bool DrawLine(int nHeight,int nWidth,int nGateSize,int nAfeSize,
            int nTopEdge,int nBottomEdge,int nLeftEdge,int nRightEdge,
            int nProdNo=0, bool bDrawGateIndex = false)
        {
            ClearLine();
            // Lines are placed in xViewArea coordinates, so every position is shifted by the
            // image's top-left offset inside that area.
            Point pos = xImageView.TranslatePoint(new Point(0, 0), xViewArea);
            double totalWidth = xImageView.ActualWidth;
            double totalHeight = xImageView.ActualHeight;

            double horOffset = pos.X;
            double verOffset = pos.Y;

            double horPos = 0;
            double verPos = 0;

            // Screen size of one region. Example: a 768-unit-wide view of a 3072-pixel-wide image
            // with nAfeSize 256 gives stepW = 768 * 256 / 3072 = 64.
            double stepW = totalWidth * nAfeSize / nWidth;
            double stepH = totalHeight * nGateSize / nHeight;

            double indexOffset = 9;

            // When nProdNo is 152, the region sizes are swapped between the two axes.
            // UpdateRegionSize at the end still receives the unswapped values.
            if (nProdNo == 152)
            {
                stepW = totalWidth * nGateSize / nWidth;
                stepH = totalHeight * nAfeSize / nHeight;
            }
            Log.Instance().Write("offset :{0},{1}, viewH:{2} viewW:{3}, H:{4} W:{5}, Gate:{6} Afe:{7}, DrawW:{8} DrawH:{9}",
                                 pos.X, pos.Y, totalHeight, totalWidth, nHeight, nWidth, nGateSize, nAfeSize, stepW, stepH);
            #region 数据面横线
            // Number of interior vertical lines. Example: nWidth 3072 and nAfeSize 256 with no
            // edges gives 3072 / 256 - 1 = 11 lines, which make 12 columns. nWidth 3000 gives 11 -
            // 1 = 10, and the remainder check below raises it to 11 so that the partial last
            // column is also closed off.
            int iCount = (nWidth - nLeftEdge - nRightEdge) / nAfeSize - 1;
            if (nWidth % nAfeSize != 0)
            {
                iCount ++;
            }
            if (nLeftEdge > 0)
            {
                // The left edge line sits at the edge width scaled to the view, and the regular
                // steps below continue from there.
                horPos += totalWidth * nLeftEdge / nWidth;
                Line line = new Line();
                line.X1 = horOffset + horPos;
                line.Y1 = verOffset;
                line.X2 = horOffset + horPos;
                line.Y2 = verOffset + totalHeight;
                line.Stroke = Brushes.LawnGreen;
                line.StrokeThickness = 0.2;
                xViewArea.Children.Add(line);
                lineListGic.Add(line);
            }

            if (nRightEdge > 0)
            {
                iCount ++;    
            }

            for (int i = 0; i < iCount; i++)
            {
                horPos += stepW;
                // Clamps the running position so a line never goes past the right side of the
                // image.
                if (horPos > totalWidth) 
                {
                    horPos = totalWidth;
                }
                Line line = new Line();
                line.X1 = horOffset + horPos;
                line.Y1 = verOffset;
                line.X2 = horOffset + horPos;
                line.Y2 = verOffset + totalHeight;
                line.Stroke = Brushes.LawnGreen;
                line.StrokeThickness = 0.2;
                xViewArea.Children.Add(line);
                lineListGic.Add(line);
            }
            // Column labels go into a DockPanel laid out left to right. Each label's width is the
            // span between successive line positions, so the labels line up with the columns.
            // horPos restarts at 0 here, measured from the panel's left side.
            if (bDrawGateIndex)
            {
                horPos = 0;
                int index = 1;
                double hPosPrev = (0);
                DockPanel dockPanel = new DockPanel();
                dockPanel.Width = totalWidth;
                dockPanel.VerticalAlignment = VerticalAlignment.Top;
                dockPanel.Margin = new Thickness(0, pos.Y, 0, 0);
                for (int i = 0; i < iCount; i++)
                {
                    horPos += stepW;
                    if (horPos > totalWidth)
                    {
                        horPos = totalWidth;
                    }
                    Label label = new Label();
                    if (nProdNo == 152)
                    {
                        // For product 152 only the labels with zero-based loop indexes 2, 3, 5, 6,
                        // 8 and 9 are red; the others and the final label are dark gray.
                        if (i == 2 || i == 3 || i == 5 || i == 6 || i == 8 || i == 9)
                        {
                            label.Foreground = Brushes.Red;
                        }
                        else
                        {
                            label.Foreground = Brushes.DarkGray;
                        }
                    }
                    else
                    {
                        label.Foreground = Brushes.Red;
                    }
                    label.Content = index.ToString();
                    label.FontSize = indexOffset;
                    label.Width = horPos - hPosPrev;
                    label.Height = 20;
                    label.HorizontalAlignment = HorizontalAlignment.Left;
                    dockPanel.Children.Add(label);
                    hPosPrev = horPos;
                    index++;
                }
                // The loop labels only the columns ending at a line, so one more label is added
                // for the last column. This gives the numbers 1 to iCount + 1.
                horPos += totalWidth * nAfeSize / nWidth;
                Label label2 = new Label();
                if (nProdNo == 152)
                {
                    label2.Foreground = Brushes.DarkGray;
                }
                else
                {
                    label2.Foreground = Brushes.Red;
                }
                label2.Content = index.ToString();
                label2.FontSize = indexOffset;
                label2.Width = horPos - hPosPrev;
                label2.Height = 20;
                label2.HorizontalAlignment = HorizontalAlignment.Left;
                dockPanel.Children.Add(label2);
                hPosPrev = horPos;
                dockListAfe.Add(dockPanel);
                xViewArea.Children.Add(dockPanel);
            }
            #endregion
            #region 数据面竖线
            // Horizontal lines are counted the same way as the vertical ones, using image height
            // and gate size.
            iCount = (nHeight - nTopEdge - nBottomEdge) / nGateSize - 1;
            
            if (nHeight % nGateSize != 0)
            {
                iCount++;
            }
            if (nTopEdge > 0)
            {
                verPos += totalHeight * nTopEdge / nHeight;
                Line line = new Line();
                line.X1 = horOffset;
                line.Y1 = verPos + verOffset;
                line.X2 = horOffset + totalWidth;
                line.Y2 = verPos + verOffset;
                line.Stroke = Brushes.LawnGreen;
                line.StrokeThickness = 0.2;
                xViewArea.Children.Add(line);
                lineListGic.Add(line);
            }

            for (int i = 0; i < iCount; i++)
            {
                verPos += stepH;
                Line line = new Line();
                line.X1 = horOffset;
                line.Y1 = verPos + verOffset;
                line.X2 = horOffset + totalWidth;
                line.Y2 = verPos + verOffset;
                line.Stroke = Brushes.LawnGreen;
                line.StrokeThickness = 0.2;
                xViewArea.Children.Add(line);
                lineListGic.Add(line);
            }

            // Row labels stack top to bottom in a StackPanel, and each label's height is the gap
            // between successive row positions.
            if (bDrawGateIndex)
            {
                verPos = 0;
                int index = 1;
                double vPosPrev = 0;
                StackPanel stackPanel = new StackPanel();
                stackPanel.Width = totalWidth;
                stackPanel.VerticalAlignment = VerticalAlignment.Top;
                stackPanel.Margin = new Thickness(0, pos.Y, 0, 0);
                for (int i = 0; i < iCount; i++)
                {   
                    verPos += stepH;
                    Label label = new Label();
                    // For product 152 the first row's end is forced to 18 units, so the first
                    // label is 18 units tall and later rows are measured from there.
                    if (nProdNo == 152 && i == 0)
                    {
                        verPos = 18;
                        label.Foreground =Brushes.DarkGray;
                    }
                    else
                    {
                        label.Foreground = Brushes.Red;
                    }
                    label.Content = index.ToString();
                    label.FontSize = indexOffset;
                    label.Width = 20;
                    label.Height = verPos - vPosPrev;
                    label.HorizontalAlignment = HorizontalAlignment.Left;
                    stackPanel.Children.Add(label);
                    vPosPrev = verPos;
                    index++;
                }
                verPos += stepH;
                Label label2 = new Label();
                label2.Foreground = Brushes.Red;
                label2.Content =index.ToString();
                label2.FontSize = indexOffset;
                label2.Width = 40;
                label2.Height = verPos - vPosPrev;
                label2.HorizontalAlignment = HorizontalAlignment.Left;
                stackPanel.Children.Add(label2);
                vPosPrev = verPos;
                StackListGic.Add(stackPanel);
                xViewArea.Children.Add(stackPanel);
            }
            #endregion
            // The casts to ushort keep only the low 16 bits of larger values.
            UpdateRegionSize((ushort)nAfeSize, (ushort)nGateSize);
            return true;
        }
        #endregion
        #region 属性定义
        /// <summary>
        /// Last angle passed to OnRotation. GetMousePos and GetGrayValue use it to map cursor
        /// positions back to the unrotated buffer.
        /// </summary>
        public double RotationAngle
        {
            get
            {
                return m_curAngle;
            }
        }

        /// <summary>
        /// Write-only sink for every displayed bitmap: it goes into mImageView.Image, which
        /// xImageView.Source is bound to in OnInitialize.
        /// </summary>
        private ImageSource NewImage
        {
            set
            {
                mImageView.Image = null;
                mImageView.Image = value;
            }
        }
        /// <summary>
        /// Pending-paint request flag. Setting it to true starts the paint timer and restarts the
        /// monitor timer; setting it to false changes only the flag. OnPaintTimer consumes it.
        /// </summary>
        private bool EnablePaintFlag
        {
            get
            {
                return enablePaintFlag;
            }
            set
            {
                enablePaintFlag = value;
                if (enablePaintFlag)
                {
                    StartPaintTimer();
                    ResetMonitorPaintFlagTimer();
                }
            }
        }

        /// <summary>
        /// Current horizontal zoom factor, set from ScaleX. It is negative while the image is
        /// mirrored, and a left double-click resets it to 1.
        /// </summary>
        private double transformScale { get; set; }
        public double TransformScale
        {
            get { return transformScale; }
        }

        #endregion

        /// <summary>
        /// These setters raise PropertyChanged so that bound displays of cursor position, window
        /// and gray value update.
        /// </summary>
        public int XPos { get { return mPosX; } set { mPosX = value; PropertyChangedInvoke("XPos"); } }
        public int YPos { get { return mPosY; } set { mPosY = value; PropertyChangedInvoke("YPos"); } }
        public int WinWidth { get { return ww; } set { ww = value; PropertyChangedInvoke("WinWidth"); } }
        public int WinLevel { get { return wl; } set { wl = value; PropertyChangedInvoke("WinLevel"); } }
        public int GrayValue { get { return grayValue; } set { grayValue = value; PropertyChangedInvoke("GrayValue"); } }

        /// <summary>
        /// 事件
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged for the named property when at least one handler is attached.
        /// </summary>
        public void PropertyChangedInvoke(string path)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(path));
            }
        }
        /// <summary>
        /// member variables
        /// </summary>
        /// 
        private ushort m_MaxWW = 0xffff;
        /// <summary>
        /// Dimensions of the frame currently in OriGray16ImgBuffer, set by ShowGray16To8Image and
        /// ShowGray8Image.
        /// </summary>
        private ushort m_width, m_height;
        /// <summary>
        /// Region size from the last DrawLine call: width from the AFE size, height from the gate
        /// size.
        /// </summary>
        public ushort RegionWidth = 16;
        public ushort RegionHeight = 16;
        private const ushort PrePixelBlockCount = 16;
        /// <summary>
        /// Locker guards OriGray16ImgBuffer while it is written or read whole; LockerLut guards the
        /// LUT while it is rebuilt or applied.
        /// </summary>
        private object Locker = new object();
        private object LockerLut = new object();
        private int mPosX = 0, mPosY = 0;
        /// <summary>
        /// Kept in step with the LUT by SetWindow and SetMaxWindowWidth.
        /// </summary>
        private int ww = 0;     // 当前窗宽
        private int wl = 0;     // 当前窗位
        private int grayValue;  // 当前点16位灰度值

        private CWLLUT lut;
        private Point m_lastPoint;
        /// <summary>
        /// 8-bit output of the LUT, reused across paints and reallocated only when the frame size
        /// changes.
        /// </summary>
        private byte[] mGray8Data;
        /// <summary>
        /// Bitmap writer chosen by SetDisplaySize, or created as a WritebitmapQueue by Paint if
        /// none exists yet.
        /// </summary>
        private ImagePainter WriteBitmapQ;
        private PainterType CurPainterType;

        #region image data

        /// <summary>
        /// Frame pixels as written by the Show methods. Paint copies the frame into
        /// OriGray16BackBuffer under Locker and runs the LUT on that copy, so Locker is not held
        /// during the LUT pass.
        /// </summary>
        public ushort[] OriGray16ImgBuffer;
        public ushort[] OriGray16BackBuffer;

        #endregion

        #region status 状态
        private bool m_bMouseIn = false, m_bMouseDown = false;
        /// <summary>
        /// True while an 8-bit frame from ShowGray8Image is shown. In that mode SetWindowAndPaint
        /// does nothing and OnRotation rebuilds the Gray8 bitmap directly.
        /// </summary>
        public bool bDispDefect = false;

        private double m_curAngle = 0.0;
        #endregion

        private ImageSrc mImageView;

        #region  Image View Painter

        private DelayTimer EnablePaintTimer;
        private bool enablePaintFlag = false;
        private RotateTransform transform;

        #endregion

        /// <summary>
        /// Image View 界面显示的定时器，用于让控件的绘制进程异步执行。
        /// </summary>
        private UITimer PaintImageTimer;
        /// <summary>
        /// Shared transform resource: Children[0] must be the ScaleTransform and Children[1] the
        /// TranslateTransform, since zoom, pan, mirror and reset index them that way.
        /// </summary>
        private TransformGroup m_ResGroup = null;

        #region constructor & destructor

        /// <summary>
        ///     构造&析构 函数
        /// </summary>
        public FullRegionProcessor()
        {
            // Only the XAML content and the zoom factor are set up here; the rest waits for
            // OnInitialize.
            InitializeComponent();
            transformScale = 1;
        }
        /// <summary>
        /// Fetches the zoom/pan transform group, resets rotation and mouse state, builds a
        /// full-range LUT, binds xImageView to a new ImageSrc and creates the timers.
        /// </summary>
        private void OnInitialize(object sender, EventArgs e)
        {
            m_ResGroup = RegionPanel.FindResource("ImageChangeResources") as TransformGroup;
            m_curAngle = 0.0;
            m_bMouseIn = false;
            m_bMouseDown = false;
            SetMaxWindowWidth(0xffff);

            mImageView = new ImageSrc();
            xImageView.SetBinding(Image.SourceProperty, new System.Windows.Data.Binding("Image") { Source = mImageView });
            transform = new RotateTransform();

            InitTimer();
        }

        /// <summary>
        /// ///定时绘制界面
        /// </summary>
        public void InitTimer()
        {
            // Creates only the timers that are missing, so repeated calls are harmless. The paint
            // timer is given OnPaintTimer and an interval argument of 40; the monitor timer is
            // given 2000 and StopPaintTimer.
            if (PaintImageTimer == null)
            {
                PaintImageTimer = new UITimer(System.Windows.Threading.DispatcherPriority.Normal, 40,
                    new System.Action(this.OnPaintTimer));
            }
            if (EnablePaintTimer == null)
            {
                EnablePaintTimer = new DelayTimer(2000, StopPaintTimer);
            }
        }

        /// <summary>
        /// Releases the painter, timers, buffers, LUT and rotate transform. lut and transform are
        /// not recreated by InitTimer, so painting or windowing needs OnInitialize to run again
        /// first.
        /// </summary>
        public void Deinit()
        {
            // The flag is cleared first; if it were still set, StopPaintTimer would only rearm the
            // monitor instead of stopping the paint timer.
            EnablePaintFlag = false;
            StopPaintTimer();
            StopMonitorPaintFlagTimer();

            ClearLine();
            if (null != WriteBitmapQ)
            {
                WriteBitmapQ.Deinit();
                WriteBitmapQ = null;
            }
            if (PaintImageTimer != null) PaintImageTimer.Dispose();
            if (EnablePaintTimer != null) EnablePaintTimer.Dispose();
            PaintImageTimer = null;
            EnablePaintTimer = null;
            mGray8Data = null;
            OriGray16ImgBuffer = null;
            OriGray16BackBuffer = null;

            mImageView.Image = null;
            lut = null;
            transform = null;
            GC.Collect();
        }
        private void UpdateRegionSize(ushort nWidth,ushort nHeight)
        {
            RegionHeight = nHeight;
            RegionWidth = nWidth;
        }
        /// <summary>
        /// Sets the top of the input gray range and resets the window to cover all of it. Example:
        /// 0xffff gives WinWidth 65535 and WinLevel 32767, with output mapped to 0..0xFF.
        /// </summary>
        public void SetMaxWindowWidth(ushort maxWindowWidth)
        {
            m_MaxWW = maxWindowWidth;

            lut = new CWLLUT(m_MaxWW, 0xFF, m_MaxWW, m_MaxWW / 2);
            WinWidth = m_MaxWW;
            WinLevel = m_MaxWW/2;
        }

        #endregion

        #region  鼠标事件

        /// <summary>
        /// Only wheel events from a Grid sender with non-zero delta reach ZoomImage.
        /// </summary>
        private void OnMouseWheel(object sender, MouseWheelEventArgs e)
        {
            var view= sender as Grid;
            if (view == null || e.Delta == 0) return;
            ZoomImage(e.GetPosition(xViewArea), e.Delta);
        }
        /// <summary>
        /// Zooms by 20% of the current scale per wheel event, keeping the point under the cursor
        /// roughly in place. The maximum allows about 15 screen units per source pixel: m_width
        /// 3072 at ActualWidth 768 gives maxScale 60. Zooming out stops before the magnitude
        /// reaches 0.2.
        /// </summary>
        private void ZoomImage(Point point,int delta)
        {
            if (delta == 0) return;
            var trans = (m_ResGroup.Children[0] as ScaleTransform);
            double offset = 0.0;
            double maxScale = 15 * this.m_width / xImageView.ActualWidth;
            if (delta > 0)
            {
                // The step takes its sign from ScaleX, so a mirrored (negative) scale grows in
                // magnitude the same way.
                offset = trans.ScaleX * 0.2;
                if (Math.Abs(trans.ScaleX + offset) >= maxScale) return;
            }
            else
            {
                offset = trans.ScaleX * -0.2;
                if (Math.Abs(trans.ScaleX + offset) <= 0.2) return;
            }

            trans.CenterX = xViewArea.ActualWidth/2;
            trans.CenterY = xViewArea.ActualHeight/2;
            trans.ScaleX += offset;
            // ScaleY stays positive, so the vertical axis never flips when mirrored.
            trans.ScaleY = Math.Abs(trans.ScaleX);
            transformScale = trans.ScaleX;
            var translate = (m_ResGroup.Children[1] as TranslateTransform);
            // Moves the image toward the cursor. Example: ScaleX 1 zoomed in gives offset 0.2; a
            // cursor 100 units left of center adds 20 to translate.X.
            translate.X += offset * (trans.CenterX - point.X);
            // With a mirrored scale the offset is negative but ScaleY is positive, so the vertical
            // correction's sign is flipped.
            if (trans.ScaleX > 0)
            {
                translate.Y += offset * (trans.CenterY - point.Y);
            }
            else
            {
                translate.Y -= offset * (trans.CenterY - point.Y);
            }
        }

        /// <summary>
        /// Pans by the cursor's movement since m_lastPoint. Both points are relative to this
        /// control, and m_lastPoint is first set on mouse down.
        /// </summary>
        private void DoImageMove(Point position)
        {
            var translate = (m_ResGroup.Children[1] as TranslateTransform);
            //计算鼠标在一次移动中的偏移量
            translate.X += position.X - m_lastPoint.X;
            translate.Y += position.Y - m_lastPoint.Y;
            //设置当前最优点
            m_lastPoint = position;
        }
        /// <summary>
        /// Reads the 16-bit value under the cursor and publishes it through GrayValue. Returns 0
        /// with no frame and m_MaxWW / 10 when the cursor is outside. If the cursor cannot be
        /// resolved, the last GrayValue is returned unchanged.
        /// </summary>
        private int GetGrayValue()
        {
            if (OriGray16ImgBuffer == null)
            {
                return 0;
            }
            if (!m_bMouseIn)
            {
                return m_MaxWW / 10;
            }

            try
            {
                if (GetMousePos())
                {
                    // Maps the displayed (rotated) position back to the unrotated buffer.
                    int srcX = mPosX;
                    int srcY = mPosY;
                    // Example at 90 degrees with m_height 100: displayed (10, 5) gives srcX 5 and
                    // srcY 89. Any angle other than 90, 180 or 270 reads the position as is.
                    switch ((int)m_curAngle)
                    {
                        case 90:
                            srcX = mPosY;
                            srcY = m_height - 1 - mPosX;
                            break;
                        case 180:
                            srcX = m_width - 1 - mPosX;
                            srcY = m_height - 1 - mPosY;
                            break;
                        case 270:
                            srcX = m_width - 1 - mPosY;
                            srcY = mPosX;
                            break;
                    }
                    int offset = srcY * m_width + srcX;
                        if (offset < OriGray16ImgBuffer.Length)
                        {
                            GrayValue = OriGray16ImgBuffer[offset];
                        }
                        else
                        {
                            GrayValue = 0;
                        }
                }
            }
            catch
            {
                GrayValue = 0;
            }
            
            return GrayValue;
        }
        /// <summary>
        /// Converts the cursor position in xImageView into pixel coordinates of the displayed
        /// image. At 90 or 270 degrees the width and height are swapped. Example: ActualWidth 768,
        /// width 3072, cursor x 100.3 gives floor(401.2) = 401. Results are clamped to the image.
        /// Returns false when the cursor is outside or the view has no width, which also avoids
        /// dividing by zero.
        /// </summary>
        private bool GetMousePos()
        {
            double actualWidth = xImageView.ActualWidth;
            double actualHeight = xImageView.ActualHeight;

            // 宽高反转
            var width = m_width;
            var height = m_height;

            if ((int)m_curAngle == 90 || (int)m_curAngle == 270)
            {
                width = m_height;
                height = m_width;
            }
            if (!m_bMouseIn || (int)actualWidth == 0)
            {
                return false;
            }

            Point loca = Mouse.GetPosition(xImageView);
            int x = Convert.ToInt32(Math.Floor((loca.X * width / actualWidth)));
            int y = Convert.ToInt32(Math.Floor((loca.Y * height / actualHeight)));
            if (x < 0)
            {
                x = 0;
            }
            else if (x >= width)
            {
                x = width - 1;
            }
            if (y < 0)
            {
                y = 0;
            }
            else if (y >= height)
            {
                y = height - 1;
            }
            XPos = x;
            YPos = y;
            return true;
        }

        /// <summary>
        /// Top-left of the image inside xViewArea. With GetActualWidth and GetActualHeight, this
        /// lets callers place the RegionRect overlays that share that area with the grid lines.
        /// </summary>
        public Point GetOffsetPos()
        {
            var pos = xImageView.TranslatePoint(new Point(0, 0), xViewArea);
            return pos;
        }

        public void AddViewRect(RegionRect rect)
        {
            xViewArea.Children.Add(rect);
        }
        public void RemoveViewRect(RegionRect rect)
        {
            xViewArea.Children.Remove(rect);
        }
        public double GetActualWidth()
        {
            return xImageView.ActualWidth;
        }
        public double GetActualHeight()
        {
            return xImageView.ActualHeight;
        }
        /// <summary>
        /// Always updates the cursor position and gray value. Dragging acts only after a mouse-down
        /// inside the control: the right button adjusts the window, the left pans.
        /// </summary>
        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            var mocontrol = sender as Grid;
            if (mocontrol == null) return;
            GetMousePos();
            //显示点灰度值
            GetGrayValue();
            if (!m_bMouseDown) return;

            Point mouse_pos1 = Mouse.GetPosition(this);
            if (MouseButtonState.Pressed == e.RightButton)
            {
                Point pos = new Point();
                pos.X = mouse_pos1.X - m_lastPoint.X;
                pos.Y = mouse_pos1.Y - m_lastPoint.Y;
                m_lastPoint = mouse_pos1;

                int width = 0;
                int level = 0;
                lut.GetCurrentWL(ref width, ref level);

                // Each whole unit of drag changes the value by 8; the casts truncate, so a
                // 3.6-unit move adds 24. Dragging right widens the window and dragging down raises
                // the level.
                width += (int)pos.X * 8;
                level += (int)pos.Y * 8;
                SetWindowAndPaint(width, level);
            }
            else if (MouseButtonState.Pressed == e.LeftButton)
            {
                this.Cursor = Cursors.SizeAll;
                DoImageMove(mouse_pos1);
            }
        }
        /// <summary>
        /// Same as OnMLButtonDown without the focus handling. Recording the start point only on the
        /// first click keeps a double-click from moving it.
        /// </summary>
        public void PrepareAdjustWWAndWL(object sender, MouseButtonEventArgs e)
        {
            m_bMouseDown = true;
            if (e.ClickCount == 1)
            {
                m_lastPoint = Mouse.GetPosition(this);
            }
        }
        protected override void OnMouseDoubleClick(MouseButtonEventArgs e)
        {
            m_bMouseDown = false;
            if (MouseButton.Left == e.ChangedButton)
            {
                var trans = (m_ResGroup.Children[0] as ScaleTransform);
                // Resets the zoom magnitude to 1 but keeps the sign of ScaleX, so a mirrored image
                // stays mirrored.
                trans.ScaleX = trans.ScaleX / Math.Abs(trans.ScaleX);
                trans.ScaleY = 1;
                var translate = (m_ResGroup.Children[1] as TranslateTransform);
                translate.X = 0;
                translate.Y = 0;
                transformScale = 1;
            }
            else
            {
               // Any other button restores the full-range window.
               SetWindowAndPaint(m_MaxWW, m_MaxWW / 2); 
            }

            base.OnMouseDoubleClick(e);
        }
        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            // Keeps the zoom center in the middle of the view after a resize.
            var trans = (m_ResGroup.Children[0] as ScaleTransform);
            trans.CenterX = xViewArea.ActualWidth / 2;
            trans.CenterY = xViewArea.ActualHeight / 2;
            base.OnRenderSizeChanged(sizeInfo);
        }
        private void OnMLButtonDown(object sender, MouseButtonEventArgs e)
        {
            var mocontrol = sender as Grid;
            if (mocontrol != null)
            {
                // Focus lets the F3 and F4 key handling reach the grid.
                mocontrol.Focus();
                mocontrol.Focusable = true;
            }
            m_bMouseDown = true;
            if (e.ClickCount == 1)
            {
                m_lastPoint = Mouse.GetPosition(this);
            }
        }
        private void OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            this.Cursor = Cursors.Arrow;
            m_bMouseDown = false;
        }
        #endregion

        /// 左右镜像图像
        public void DoMirror()
        {
            // Negates ScaleX around the view's horizontal center. The sign survives zooming and
            // the double-click reset.
            ScaleTransform st = (m_ResGroup.Children[0] as ScaleTransform);
            st.CenterX=xViewArea.ActualWidth/2;
            st.ScaleX = -st.ScaleX;     
        }
        /// <summary>
        ///  旋转
        /// </summary>
        public void OnRotation(double angle)
        {
            // The angle is stored before either branch, so later cursor mapping and paints use it.
            m_curAngle = angle;
            // Values in the 8-bit mode came from single bytes, so narrowing them back loses
            // nothing.
            if (bDispDefect && OriGray16ImgBuffer != null && m_width * m_height == OriGray16ImgBuffer.Length)
            {
                // 8-bit frames are shown directly as Gray8 without the LUT.
                byte[] bytes = new byte[OriGray16ImgBuffer.Length];
                for (int i = 0; i < bytes.Length; i++)
                {
                    bytes[i] = (byte)OriGray16ImgBuffer[i];
                }
                transform.Angle = m_curAngle;
                NewImage = new TransformedBitmap(BitmapSource.Create(m_width, m_height, 96, 96, PixelFormats.Gray8,
                    BitmapPalettes.BlackAndWhite, bytes, m_width), transform);
                return;
            }
            Paint();
            
        }
         #region Key Event
        /// <summary>
        /// Both keys act only while the cursor is over the control and have no effect in 8-bit
        /// mode. F3 sets a narrow window of width 100 centered on the gray value under the cursor.
        /// F4 uses the window computed by CalcWinLevelWinWidth.GetWinLevelAndWidth from the whole
        /// frame.
        /// </summary>
        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.F3:
                    {
                        if (!m_bMouseIn) break;

                        int grayValue = GetGrayValue();
                        SetWindowAndPaint(100, grayValue);
                        break;
                    }
                case Key.F4:
                    {
                        if (!m_bMouseIn) break;

                        int nWC = 0;
                        int nWW = 0;
                        CalcWinLevelWinWidth.GetWinLevelAndWidth(OriGray16ImgBuffer, ref nWC, ref nWW, m_width, m_height);
                        SetWindowAndPaint(nWW, nWC);
                        break;
                    }
            }
        }

        private void OnMouseEnter(object sender, MouseEventArgs e)
        {
            m_bMouseIn = true;
        }

        private void OnMouseLeave(object sender, MouseEventArgs e)
        {
            m_bMouseIn = false;
            m_bMouseDown = false;
        }
        #endregion

        /// <summary>
        /// Accepts only data of exactly width * height * 2 bytes. The buffers are reallocated only
        /// when the size changes. The frame is painted on the next paint timer tick, not here.
        /// Clears the 8-bit mode so that window changes take effect again.
        /// </summary>
        public void ShowGray16To8Image(byte[] srcBytes, ushort width, ushort height)
        {
            bDispDefect = false;
            if (srcBytes == null || (srcBytes.Length != width * height * 2))
            {
                return;
            }
            if (OriGray16ImgBuffer == null || srcBytes.Length != OriGray16ImgBuffer.Length * 2)
            {
                OriGray16ImgBuffer = new ushort[srcBytes.Length / 2];
                OriGray16BackBuffer = new ushort[OriGray16ImgBuffer.Length];
            }
            lock (Locker)
            {
                // The raw bytes are copied into the ushort array, so each pair of bytes is read in
                // the platform's byte order.
                Buffer.BlockCopy(srcBytes, 0, OriGray16ImgBuffer, 0, srcBytes.Length);
            }
            EnablePaintFlag = true;
            m_width = width;
            m_height = height;
        }
        /// <summary>
        /// Widens each byte into the 16-bit buffer so that gray readout and rotation still work. It
        /// then shows the bytes directly as a Gray8 bitmap, bypassing the LUT and the paint timer.
        /// </summary>
        public void ShowGray8Image(byte[] bytes, ushort width, ushort height)
        {
            if (bytes == null || (bytes.Length != width * height))
            {
                return;
            }
            if (OriGray16ImgBuffer == null || bytes.Length != OriGray16ImgBuffer.Length)
            {
                OriGray16ImgBuffer = new ushort[bytes.Length];
                OriGray16BackBuffer = new ushort[OriGray16ImgBuffer.Length];
            }

            for (int i = 0; i < bytes.Length; i++)
            {
                OriGray16ImgBuffer[i] = bytes[i];
            }
            bDispDefect = true;
            m_width = width;
            m_height = height;

            NewImage = BitmapSource.Create(width, height, 96, 96, PixelFormats.Gray8,
                 BitmapPalettes.BlackAndWhite, bytes, width);
        }


        /// <summary>
        /// 刷新函数
        /// </summary>
        private void Paint()
        {
            // Stops if the frame and its recorded size disagree, for example before the first
            // frame arrives.
            if (OriGray16ImgBuffer == null || m_width * m_height != OriGray16ImgBuffer.Length)
            {
                Log.Instance().Write("Paint failed! No data or data length unmatch.");
                return;
            }
            if (mGray8Data == null || m_width * m_height != mGray8Data.Length)
            {
                mGray8Data = new byte[m_width * m_height];
            }
            TransformedBitmap transBp;
            lock (Locker)
            {
                Array.Copy(OriGray16ImgBuffer, OriGray16BackBuffer, OriGray16ImgBuffer.Length);
            }
            lock (LockerLut)
            {
                lut.GetLUTResult(OriGray16BackBuffer, mGray8Data);
            }
            
            try
            {
                // Created lazily when SetDisplaySize has not chosen a painter yet.
                if(WriteBitmapQ==null)
                {
                    WriteBitmapQ = new WritebitmapQueue();
                    WriteBitmapQ.InitCompressor(m_width, m_height);
                }
                WriteBitmapQ.UpdateData(mGray8Data, m_width, m_height);
                // Rotate
                transform.Angle=m_curAngle;
                transBp = new TransformedBitmap();
                transBp.BeginInit();
                transBp.Transform = transform;
                transBp.Source = WriteBitmapQ.GetWrittenBitmap();
                transBp.EndInit();

                NewImage = transBp;
                transBp = null;
            }
            catch (Exception e1)
            {
                Log.Instance().Write("Paint error:{0}", e1.Message);
                return;
            }
        }

        /// <summary>
        /// Chooses the bitmap writer: StaticBitMapSource1 for full pixels, WritebitmapQueue
        /// otherwise. It is recreated only when none exists or the type changes. Zero area is
        /// ignored. For the non-full writer the width is rounded down to a multiple of 4: 3070
        /// &amp; ~3 = 3068.
        /// </summary>
        public void SetDisplaySize(int width,int height, bool fullpixels = false)
        {
            if (width*height == 0)
            {
                return;
            }
            PainterType newType = fullpixels ? PainterType.FULL_PIXEL : PainterType.HORIZON_PIXEL;
            if (null == WriteBitmapQ || newType != CurPainterType)
            {
                if (null != WriteBitmapQ)
                {
                    WriteBitmapQ.Deinit();
                }
                if (fullpixels)
                {
                    WriteBitmapQ = new StaticBitMapSource1();
                }
                else
                {
                    WriteBitmapQ = new WritebitmapQueue();
                }
            }
            if (!fullpixels)
                width = width & ~3;
            CurPainterType = newType;
            WriteBitmapQ.InitCompressor(width,height);
        }

        /// <summary>
        /// Callback of the monitor timer. While a paint request is still pending, the monitor is
        /// rearmed and painting continues; otherwise the paint timer stops.
        /// </summary>
        public void StopPaintTimer()
        {
            if (PaintImageTimer != null)
            {
                if (this.EnablePaintFlag)
                {
                    this.ResetMonitorPaintFlagTimer();
                    return;
                }
                PaintImageTimer.Stop();
                GC.Collect();
            }
        }
        /// <summary>
        /// EnablePaintTimer must exist here; Deinit calls this before disposing it.
        /// </summary>
        public void StopMonitorPaintFlagTimer()
        {
            EnablePaintTimer.Stop();
            GC.Collect();
        }

        public void StartPaintTimer()
        {
            if (PaintImageTimer != null)
            {
                PaintImageTimer.Start();
            }
        }
        private void ResetMonitorPaintFlagTimer()
        {
            EnablePaintTimer.Stop();
            EnablePaintTimer.Start();
        }

        /// <summary>
        /// Clears the flag before painting, so a request made while Paint runs sets it again and
        /// gets another paint. Also refreshes the gray value under the cursor after each frame.
        /// </summary>
        private void OnPaintTimer()
        {
            if (EnablePaintFlag == false)
            {
                return;
            }

            EnablePaintFlag = false;
            Paint();

            GetGrayValue();
        }

        /// <summary>
        /// Computes a window from the region between the two points on a worker thread, with the
        /// frame under Locker and the LUT under LockerLut. The paint timer is stopped until the
        /// flag restarts it at the end.
        /// </summary>
        public void AdjustWinWith(Point ROIStart, Point ROIEnd)
        {
            PaintImageTimer.Stop();
            var thread = new System.Threading.Thread(new System.Threading.ThreadStart(
                   () =>
                   {
                       int WC = 0;
                       int WW = 0;
                       lock (Locker)
                       {
                           CalcWinLevelWinWidth.GetWinLevelAndWidthByROIArea(OriGray16ImgBuffer, ref WC, ref WW, m_width, m_height, ROIStart, ROIEnd);
                       }
                       lock (LockerLut)
                       {
                           SetWindow(WW, WC);
                       }

                       EnablePaintFlag = true;

                   }));
            thread.Start();
        }
        /// <summary>
        /// Same as the overload above, but computes the window from the whole frame.
        /// </summary>
        public void AdjustWinWith()
        {
            PaintImageTimer.Stop();
            var thread = new System.Threading.Thread(new System.Threading.ThreadStart(
                   () =>
                   {
                       int WC = 0;
                       int WW = 0;
                       lock (Locker)
                       {
                           CalcWinLevelWinWidth.GetWinLevelAndWidth(OriGray16ImgBuffer, ref WC, ref WW, m_width, m_height);
                       }
                       lock (LockerLut)
                       {
                           SetWindow(WW, WC);
                       }
                       EnablePaintFlag = true;
                   }));
            thread.Start();
        }

        /// <summary>
        /// Ignored in 8-bit mode. Otherwise it rebuilds the LUT under LockerLut and requests a
        /// repaint.
        /// </summary>
        public void SetWindowAndPaint(int nWW, int nWC)
        {
            if (bDispDefect) return;
            lock (LockerLut)
            {
                SetWindow(nWW, nWC);
            }
  
            EnablePaintFlag = true;
        }
        /// <summary>
        /// Clamps both values into [4, m_MaxWW] and rebuilds the LUT. The pair (0, 0) is ignored.
        /// Example with m_MaxWW 65535: width 100000 becomes 65535 and level -20 becomes 4. It takes
        /// no lock itself, so callers hold LockerLut.
        /// </summary>
        public void SetWindow(int nWW, int nWC)
        {
            //设置窗宽窗位
            if (nWW == 0 && nWC == 0) return;
            if (nWW > m_MaxWW)
            {
                nWW = m_MaxWW;
            }
            else if (nWW < 4)
            {
                nWW = 4;
            }
            if (nWC > m_MaxWW)
            {
                nWC = m_MaxWW;
            }
            else if (nWC < 4)
            {
                nWC = 4;
            }

            WinWidth = nWW;
            WinLevel = nWC;
            lut.RebuildLUT(m_MaxWW, 0xff, nWW, nWC);
        }
    }

}
