/*
 * Shows grayscale frames in a WPF control: 16-bit frames are stored in an ImageBufferProxy, mapped
 * to 8-bit through a window width/level lookup table, written to a bitmap, rotated and published
 * through the ImageSrc object bound to xImageView, while 8-bit frames are shown directly. Incoming
 * 16-bit frames only raise EnablePaintFlag; the periodic PaintImageTimer then runs OnPaintTimer,
 * which paints once per raised flag, and the EnablePaintTimer delay stops the periodic timer when
 * no new request arrives in time. Window width and level change through SetWindow under LockerLut,
 * from mouse drags, F3/F4 keys, double clicks or background threads that compute them from the
 * image. Zoom, pan and mirroring act on the TransformGroup resource, and the cursor is mapped back
 * to unrotated pixel coordinates for the gray readout. OnInitialize must run before any painting
 * because it creates the lookup table, rotation transform and timers, and the Draw methods lay
 * green block and gate grids over the image.
 */
#pragma warning disable 1591

namespace IMG
{
    using iDetector;
    using System;
    using System.Collections.Generic;
    using System.Threading;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;
    using System.Windows.Shapes;

    /// <summary>
    ///  image processing and displaying control
    /// </summary>
    public partial class ImageProcessor : UserControl, System.ComponentModel.INotifyPropertyChanged
    {
        #region variables
        /// <summary>
        /// Overlay elements that the drawing methods add to xViewArea; they are recorded here so
        /// the hide branch of DrawAFELine or DrawGICLine can remove them again.
        /// </summary>
        private List<Line> lineListAfe = new List<Line>();
        private List<Line> lineListGic = new List<Line>();
        private List<DockPanel> dockListAfe = new List<DockPanel>();
        private List<StackPanel> StackListGic = new List<StackPanel>();
        #region data
        /// <summary>
        /// Returns the proxy's current frame, which can be newer than OriGray16ImgBuffer; that
        /// buffer is refreshed only when Paint or AdjustWinWith(true) copies from the proxy.
        /// </summary>
        public ushort[] CurOriGray16Buffer
        {
            get { return this.ImageBufProxy.GetCurFrame(); }
        }
        /// <summary>
        /// Guards lut, which is read by Paint on the UI thread and rebuilt by the background
        /// threads started in AdjustWinWith.
        /// </summary>
        private object LockerLut = new object();
        /// <summary>
        /// Created by SetDisplaySize, or lazily by Paint as an interpolating queue; CurPainterType
        /// records which kind exists so SetDisplaySize only replaces it when the kind changes.
        /// </summary>
        private ImagePainter WriteBitmapQ;
        private PainterType CurPainterType;
        private ImageBufferProxy ImageBufProxy = new ImageBufferProxy();
        /// <summary>
        /// DrawLine refuses any AFE block size that is not a multiple of this value.
        /// </summary>
        private const ushort PrePixelBlockCount = 16;
        /// <summary>
        /// Upper clamp for window width and center in SetWindow, and the input range given to the
        /// lookup table; replaced by SetMaxWindowWidth.
        /// </summary>
        private ushort m_MaxWW = 0xffff;
        public ushort RegionWidth = 16;
        public ushort RegionHeight = 16;
        private CWLLUT lut;
        /// <summary>
        /// Output of the lookup table, one byte per pixel; Paint reallocates it whenever the frame
        /// size changes.
        /// </summary>
        private byte[] mGray8Data = null;
        /// <summary>
        /// In 16-bit mode Paint refills it from the proxy on every frame; after ShowGray8Image it
        /// holds the 8-bit pixels widened to ushort, so gray readout and rotation still work.
        /// </summary>
        public ushort[] OriGray16ImgBuffer = null;
        /// <summary>
        /// Set by ShowGray8Image and cleared by the 16-bit entry points; while true, window changes
        /// are ignored and OnRotation redraws without the lookup table.
        /// </summary>
        public bool bDispDefect = false;
        private Point m_lastPoint;
        private bool m_bMouseIn = false;
        private bool m_bMouseDown = false;
        public bool m_bMouseRightBtnDown = false;
        /// <summary>
        /// Rotation in degrees; GetMousePos maps coordinates only for 0, 90, 180 and 270.
        /// </summary>
        private double m_curAngle = 0;
        private ImageSrc mImageView;
        private System.Windows.Media.Imaging.TransformedBitmap _tb;
        private DelayTimer EnablePaintTimer;
        /// <summary>
        /// Backing field only; code should set EnablePaintFlag, whose setter also starts the
        /// timers.
        /// </summary>
        private bool enablePaintFlag = false;
        private RotateTransform transform;
        private UITimer PaintImageTimer;
        /// <summary>
        /// Children[0] is used as the ScaleTransform and Children[1] as the TranslateTransform by
        /// every zoom, pan, mirror and reset method.
        /// </summary>
        private TransformGroup m_ResGroup;
        private int mPosX = 0;
        private int mPosY = 0;
        private int ww = 0;
        private int wl = 0;
        private int grayValue = 0;
        private string _FPSLabelName = null;
        #endregion data
        #endregion variables

        #region public function
        public ImageProcessor()
        {
            InitializeComponent();
            // Starts at the identity zoom; ZoomImage and the left double-click reset update it.
            this.transformScale = 1.0;
        }

        /// <summary>
        /// With bAFELine true, draws a vertical line at each AFE block boundary across the
        /// displayed image plus a DockPanel of numbered labels, one per block; with false it
        /// removes the elements recorded by the previous call. Image columns convert to screen
        /// units as actualWidth / nWidth: for nWidth 1024, nAfeSize 256 and actualWidth 512, nCount
        /// is 3, each step adds 128, lines fall at 128, 256 and 384, and four labels are each 128
        /// wide.
        /// </summary>
        public void DrawAFELine(bool bAFELine, int nWidth, int nAfeSize)
        {
            if (bAFELine)
            {
                // Offset of the image inside the view area, added to every coordinate so the
                // overlay lines up with the image and not with the panel corner.
                Point pZero = xImageView.TranslatePoint(new Point(0, 0), this.xViewArea);
                Log.Instance().Write("offset :{0}", pZero.X);

                double actualWidth = xImageView.ActualWidth;
                double actualHeigt = xImageView.ActualHeight;
                double zeroX = pZero.X;
                double zeroY = pZero.Y;
                double iNextPos = 0;
                double iLast = 0;


                // Resets the records so they hold only the elements this call creates.
                lineListAfe.Clear();
                dockListAfe.Clear();

 

                DockPanel dock = new DockPanel();
                dock.Width = actualWidth;
                dock.VerticalAlignment = VerticalAlignment.Top;
                dock.Margin = new Thickness(0, pZero.Y, 0, 0);
               
                // nCount is the index of the last segment; the loop makes nCount + 1 segments and
                // draws lines only between them.
                int nCount = nWidth / nAfeSize - 1;
                int nPosChange = 0;

                // For this width and block pair only, the first and last segments are 200 pixels
                // wide and all others are 256, which takes one extra iteration.
                if (nWidth == 2448 && nAfeSize == 256)
                {
                    // 2448 / 256 is 9, so nCount goes from 8 to 9 and gives ten segments: 200 + 8
                    // × 256 + 200 = 2448.
                    nPosChange = 200;
                    nCount += 1;
                }
                else if (nWidth % nAfeSize != 0)
                {
                    // Adds a segment for the leftover partial block; every step here still
                    // advances by a full block width.
                    nCount++;
                }

                for (int i = 0; i <= nCount; ++i)//Note:Remove update line when count = max 
                {
                    if (nPosChange == 0)
                    {
                        iNextPos += (actualWidth * nAfeSize) / nWidth;
                    }
                    else
                    {
                        if (i == 0)
                        {
                            iNextPos += (actualWidth * nPosChange) / nWidth;
                        }
                        else if (i == nCount)
                        {
                            iNextPos += (actualWidth * nPosChange) / nWidth;
                        }
                        else
                        {
                            iNextPos += (actualWidth * nAfeSize) / nWidth;
                        }
                    }

                    // The end of the last segment is the image's right edge, so no line is drawn
                    // there.
                    if (i != nCount)
                    {
                        Line line = new Line();
                        line.X1 = zeroX + iNextPos;
                        line.Y1 = zeroY;
                        line.X2 = zeroX + iNextPos;
                        line.Y2 = zeroY + actualHeigt;
                        line.Stroke = Brushes.LawnGreen;
                        line.StrokeThickness = 0.2;
                        xViewArea.Children.Add(line);
                        lineListAfe.Add(line);
                    }

                    Label label = new Label();
                    label.Foreground = Brushes.LawnGreen;
                    label.Content = (i + 1).ToString();
                    // DockPanel docks children to the left by default, so each label sized to its
                    // segment sits side by side under that segment.
                    label.Width = iNextPos - iLast;
                    label.Height = 40;
                    label.HorizontalAlignment = HorizontalAlignment.Left;
                    dock.Children.Add(label);
                    iLast = iNextPos;
                }
                dockListAfe.Add(dock);
                xViewArea.Children.Add(dock);
            }
            else 
            {
                foreach (Line line in lineListAfe)
                {
                    xViewArea.Children.Remove(line);
                }
                foreach (DockPanel dock in dockListAfe)
                {
                    xViewArea.Children.Remove(dock);
                }
            }
            
        }

        /// <summary>
        /// Horizontal counterpart of DrawAFELine for gate rows: nGateEdge rows at the top and
        /// bottom form their own segments, and the labels stack vertically in a StackPanel. For
        /// nHeight 520, nGateSize 256 and nGateEdge 4, nCount is 512 / 256 + 1 = 3, segments are 4,
        /// 256, 256 and 4 rows, and lines fall after rows 4, 260 and 516. With nGateEdge 0 and
        /// nHeight 3072, nGateSize 512, nCount is 5 and six segments get five lines.
        /// </summary>
        public void DrawGICLine(bool bGICLine, int nHeight, int nGateSize, int nGateEdge)
        {
            if (bGICLine)
            {
                Point pZero = xImageView.TranslatePoint(new Point(0, 0), this.xViewArea);
                Log.Instance().Write("offset :{0}", pZero.X);

                double actualWidth = xImageView.ActualWidth;
                double actualHeigt = xImageView.ActualHeight;
                double zeroX = pZero.X;
                double zeroY = pZero.Y;
                double iNextPos = 0;
                double iLast = 0;

                lineListGic.Clear();
                StackListGic.Clear();


                StackPanel stack = new StackPanel();
                stack.VerticalAlignment = VerticalAlignment.Top;
                stack.Margin = new Thickness(pZero.X, pZero.Y, 0, 0);
                
                // Counts whole gates between the edges, then turns that into the last segment
                // index: one less without edges, one more with them, so the two edge segments are
                // included.
                int nCount = (nHeight - 2 * nGateEdge) / nGateSize;
                if (nGateEdge == 0)
                    nCount--;
                else
                    nCount++;

                for (int i = 0; i <= nCount; ++i)//Note:Remove update line when count = max 
                {
                    // Without edges every segment is a full gate; otherwise the first and last
                    // segments are the edge height.
                    if (nGateEdge == 0)
                        iNextPos += (actualHeigt * nGateSize) / nHeight;
                    else
                    {
                        if (i == 0 )
                            iNextPos += (actualHeigt * nGateEdge) / nHeight;
                        else if (i ==  nCount)
                            iNextPos += (actualHeigt * nGateEdge) / nHeight;
                        else
                            iNextPos += (actualHeigt * nGateSize) / nHeight;
                    }
                    // The last boundary is the image's bottom edge, so no line is drawn there.
                    if (i != nCount)
                    {
                        Line line = new Line();
                        line.X1 = zeroX;
                        line.Y1 = iNextPos + zeroY;
                        line.X2 = zeroX + actualWidth;
                        line.Y2 = iNextPos + zeroY;
                        line.Stroke = Brushes.LawnGreen;
                        line.StrokeThickness = 0.2;
                        xViewArea.Children.Add(line);
                        lineListGic.Add(line);
                    }
                    Label label = new Label();
                    label.Foreground = Brushes.LawnGreen;
                    label.Content = (i + 1).ToString();
                    label.Width = 40;
                    // The label height equals its segment's height, so the stacked labels follow
                    // the gate rows.
                    label.Height = iNextPos - iLast;
                    label.HorizontalAlignment = HorizontalAlignment.Left;
                    stack.Children.Add(label);
                    iLast = iNextPos;
                }
                StackListGic.Add(stack);
                xViewArea.Children.Add(stack);
            }
            else
            {
                foreach (Line line in lineListGic)
                {
                    xViewArea.Children.Remove(line);
                }
                foreach (StackPanel stack in StackListGic)
                {
                    xViewArea.Children.Remove(stack);
                }
            }
        }

        /// <summary>
        /// Draws AFE column lines and gate row lines together without labels, then records the
        /// block sizes as the region size. Returns false and draws nothing when nAfeSize is not a
        /// multiple of PrePixelBlockCount, for example 250; otherwise returns true.
        /// </summary>
        public bool DrawLine(int nHeight, int nWidth, int nGateSize, int nAfeSize,
            int nTopEdge, int nBottomEdge, int nLeftEdge, int nAfeCount)
        {
            if ((nAfeSize % PrePixelBlockCount) != 0)
            {
                return false;
            }

            Point pZero = xImageView.TranslatePoint(new Point(0, 0), this.xViewArea);
            Log.Instance().Write("offset :{0}", pZero.X);

            double actualWidth = xImageView.ActualWidth;
            double actualHeigt = xImageView.ActualHeight;
            double zeroX = pZero.X;
            double zeroY = pZero.Y;
            double iNextPos = 0;
            double iEdgePos = 0;

            lineListAfe.Clear();
            lineListGic.Clear();
            dockListAfe.Clear();
            StackListGic.Clear();
            // Number of interior column boundaries: 2048 / 256 gives 7 lines, and a remainder adds
            // one line for the partial block.
            int nCount = nWidth / nAfeSize - 1;

            if ((nWidth % nAfeSize) != 0)
            {
                nCount++;
            }

            for (int i = 0; i < nCount; ++i)
            {
                iNextPos += (actualWidth * nAfeSize) / nWidth;
                Line line = new Line();
                line.X1 = zeroX + iNextPos;
                line.Y1 = zeroY;
                line.X2 = zeroX + iNextPos;
                line.Y2 = zeroY + actualHeigt;
                line.Stroke = Brushes.LawnGreen;
                line.StrokeThickness = 0.2;
                xViewArea.Children.Add(line);
                lineListAfe.Add(line);
            }

            // Interior gate boundaries between the edges; the remainder check below uses the full
            // nHeight, not the height without edges.
            nCount = (nHeight - nTopEdge - nBottomEdge) / nGateSize - 1;

            if ((nHeight % nGateSize) != 0)
            {
                nCount++;
            }

            // A line marking the end of the top edge rows, placed before the gate lines so they
            // continue from it.
            if (nTopEdge > 0)
            {
                iEdgePos += (actualHeigt * nTopEdge) / nHeight;
                Line line = new Line();
                line.X1 = zeroX;
                line.Y1 = iEdgePos + zeroY;
                line.X2 = zeroX + actualWidth;
                line.Y2 = iEdgePos + zeroY;
                line.Stroke = Brushes.LawnGreen;
                line.StrokeThickness = 0.2;
                xViewArea.Children.Add(line);
                lineListGic.Add(line);
            }

            // One extra gate line marks where the bottom edge begins. Example: nHeight 1024 with
            // 256-row top and bottom edges and nGateSize 256 gives nCount 1, then 2, with lines at
            // rows 256, 512 and 768.
            if (nBottomEdge > 0)
            {
                nCount++;
            }

            for (int i = 0; i < nCount; ++i)
            {
                iEdgePos += (actualHeigt * nGateSize) / nHeight;
                Line line = new Line();
                line.X1 = zeroX;
                line.Y1 = iEdgePos + zeroY;
                line.X2 = zeroX + actualWidth;
                line.Y2 = iEdgePos + zeroY;
                line.Stroke = Brushes.LawnGreen;
                line.StrokeThickness = 0.2;
                xViewArea.Children.Add(line);
                lineListGic.Add(line);
            }
            // Region size follows the drawn grid: one AFE block wide and one gate tall.
            this.UpdateRegionSize((ushort)nAfeSize, (ushort)nGateSize);
            return true;
        }

        /// <summary>
        /// Accepts a 16-bit frame of width × height pixels, two bytes each; any other length
        /// returns without change, except that bDispDefect is already cleared. The frame goes to
        /// the proxy and is only painted later by the timer.
        /// </summary>
        public void ShowGray16To8Image(byte[] srcBytes, int width, int height)
        {
            this.bDispDefect = false;
            if (srcBytes == null || srcBytes.Length != width * height * 2)
            {
                return;
            }

            this.ImgViewWidth = width;
            this.ImgViewHeight = height;

            this.ImageBufProxy.UpdateImage(srcBytes);
            // Compares the byte count with twice the element count, so the working buffer is
            // reallocated only when the pixel count changes.
            if (this.OriGray16ImgBuffer == null || srcBytes.Length != this.OriGray16ImgBuffer.Length * 2)
            {
                this.OriGray16ImgBuffer = new ushort[this.ImgViewWidth * this.ImgViewHeight];
            }
            // A hidden control leaves the flag false, so no timer is started and no paint is
            // queued.
            this.EnablePaintFlag = IsVisible;
        }

        /// <summary>
        /// Appends data to the proxy instead of replacing a frame; the view height is the given
        /// height scaled by ImageViewZoomCoef and truncated, for example 100 rows with a
        /// coefficient of 2 gives 200. No length check is made on srcBytes.
        /// </summary>
        public void PushGray16LinearImage(byte[] srcBytes, int width, int height)
        {
            this.bDispDefect = false;
            if (srcBytes == null)
            {
                return;
            }
            this.ImgViewWidth = width;
            this.ImgViewHeight = (int)(height*this.ImageBufProxy.ImageViewZoomCoef);

            this.ImageBufProxy.PushData(srcBytes);

            // The buffer is sized to the scaled view so Paint's length check passes.
            if (this.OriGray16ImgBuffer == null || this.OriGray16ImgBuffer.Length != this.ImgViewHeight * this.ImgViewWidth)
            {
                this.OriGray16ImgBuffer = new ushort[this.ImgViewWidth * this.ImgViewHeight];
            }

            this.EnablePaintFlag = IsVisible;
        }

        /// <summary>
        /// Shows an 8-bit frame at once, bypassing the proxy, the lookup table and the timers; the
        /// row stride passed to BitmapSource.Create equals width because each pixel is one byte.
        /// </summary>
        public void ShowGray8Image(byte[] bytes, ushort width, ushort height)
        {
            if (bytes == null || bytes.Length != width * height)
            {
                return;
            }
            if (this.OriGray16ImgBuffer == null || bytes.Length != this.OriGray16ImgBuffer.Length)
            {
                this.OriGray16ImgBuffer = new ushort[bytes.Length];
            }

            for (int i = 0; i < bytes.Length; i++)
            {
                // Keeps a widened copy for the gray readout and for OnRotation, which redraws from
                // it.
                this.OriGray16ImgBuffer[i] = (ushort)(bytes[i]);
            }
            this.bDispDefect = true;
            this.ImgViewWidth = width;
            this.ImgViewHeight = height;

            this.NewImage = BitmapSource.Create(width, height, 96, 96, System.Windows.Media.PixelFormats.Gray8, BitmapPalettes.BlackAndWhite, bytes, width);
        }

        public ImageDisplayMode GetImageType()
        {
            return ImageBufProxy.ImgType;
        }

        /// <summary>
        /// Passes the proxy's long-frame data through unchanged.
        /// </summary>
        public byte[] GetLongFrameData()
        {
            return ImageBufProxy.GetLongFrameData();
        }

        #endregion public function

        #region private function
        /// <summary>
        /// Paint pipeline: copy the current frame from the proxy into OriGray16ImgBuffer, map it to
        /// 8-bit through the lookup table, write it into WriteBitmapQ, wrap it with the rotation
        /// and publish a clone. A size mismatch between the view and the buffer logs and returns,
        /// and any exception in the bitmap stage is logged and swallowed, leaving the previous
        /// image on screen.
        /// </summary>
        private void Paint()
        {
            if (OriGray16ImgBuffer == null || ImgViewWidth * ImgViewHeight != OriGray16ImgBuffer.Length)
            {
                Log.Instance().Write("Paint failed! No data or data length error.");
                return;
            }

            if ((this.mGray8Data == null) || (this.ImgViewWidth * this.ImgViewHeight != this.mGray8Data.Length))
            {
                this.mGray8Data = new byte[this.ImgViewWidth * this.ImgViewHeight];
            }
            ImageBufProxy.GetFrameData(OriGray16ImgBuffer);
            // Locked because the AdjustWinWith threads rebuild the table through SetWindow at the
            // same time.
            lock (LockerLut)
                this.lut.GetLUTResult(this.OriGray16ImgBuffer, this.mGray8Data);
            try
            {
                // Used when SetDisplaySize was never called: an interpolating queue sized to the
                // image.
                if (WriteBitmapQ == null)
                {
                    WriteBitmapQ = new WritebitmapQueue();
                    WriteBitmapQ.InitCompressor(ImgViewWidth, ImgViewHeight);
                }
                WriteBitmapQ.UpdateData(mGray8Data, ImgViewWidth, ImgViewHeight);

                // The rotation angle is applied here, so DoRotate alone only takes effect at the
                // next paint.
                if (this.transform.Angle != this.m_curAngle)
                    this.transform.Angle = this.m_curAngle;

                // An initialized TransformedBitmap cannot be changed, so a new one is built for
                // each frame, and the rotation is applied through the shared RotateTransform.
                if (_tb == null)
                {
                    _tb = new System.Windows.Media.Imaging.TransformedBitmap();
                    _tb.BeginInit();
                    _tb.Transform = transform;
                    _tb.Source = this.WriteBitmapQ.GetWrittenBitmap();
                    _tb.EndInit();
                }
                else
                {
                    _tb = new System.Windows.Media.Imaging.TransformedBitmap(this.WriteBitmapQ.GetWrittenBitmap(), transform);
                }
                // The view gets a Freezable clone, so later frames do not change an image already
                // on screen.
                NewImage = _tb.Clone();
            }
            catch (Exception ex)
            {
                Log.Instance().Write("Paint error:{0}", ex.Message);
            }
        }

        /// <summary>
        /// Chooses the painter: full pixels use StaticBitMapSource1, otherwise WritebitmapQueue.
        /// The painter is replaced, with the old one deinitialized, only when the kind changes, but
        /// it is reinitialized on every call. A zero area returns early, and the interpolating
        /// width is rounded down to a multiple of 4, so 1023 becomes 1020.
        /// </summary>
        public void SetDisplaySize(int width, int height, bool fullpixels = false)
        {
            if (width * height == 0)
                return;
            var tmp = (fullpixels == true) ? PainterType.FullPix : PainterType.Interpolation;
            if (this.WriteBitmapQ == null || tmp != CurPainterType)
            {
                if (WriteBitmapQ != null)
                    WriteBitmapQ.Deinit();
                if (fullpixels == true)
                    this.WriteBitmapQ = new StaticBitMapSource1();
                else
                    this.WriteBitmapQ = new WritebitmapQueue();
            }
            if (fullpixels == false)
                width = width & ~0x3;
            CurPainterType = tmp;
            this.WriteBitmapQ.InitCompressor(width, height);
        }

        /// <summary>
        /// Runs when the EnablePaintTimer delay ends; if a paint request is still pending it
        /// restarts the delay instead, so that frame still gets painted before the periodic timer
        /// stops. Exceptions are logged.
        /// </summary>
        public void StopPaintTimer()
        {
            try
            {
                if (PaintImageTimer != null)
                {
                    if (EnablePaintFlag)
                        ResetMonitorPaintFlagTimer();
                    else
                        PaintImageTimer.Stop();
                }
            }
            catch (Exception ex)
            {
                Log.Instance().Write("stop paint:{0}", ex.Message);
            }
        }

        public void StartPaintTimer()
        {
            if (PaintImageTimer != null)
                PaintImageTimer.Start();
        }

        /// <summary>
        /// Stopping then starting restarts the countdown, so each new paint request pushes the stop
        /// further back.
        /// </summary>
        private void ResetMonitorPaintFlagTimer()
        {
            this.EnablePaintTimer.Stop();
            this.EnablePaintTimer.Start();
        }

        /// <summary>
        /// Periodic tick: paints only when a request is pending, and clears the flag before
        /// painting so a request that arrives during Paint is handled on the next tick. The gray
        /// readout is then refreshed from the new frame.
        /// </summary>
        void OnPaintTimer()
        {
            if (!EnablePaintFlag)
            {
                return;
            }
            EnablePaintFlag = false;
            this.Paint();
            this.GetGrayValue();
        }

        /// <summary>
        /// Computes window width and level from the pixels between the two ROI points on a
        /// background thread. Ignored for 8-bit images or before the timers exist; the paint timer
        /// stops first, and setting EnablePaintFlag at the end restarts it and queues a paint with
        /// the new table.
        /// </summary>
        public void AdjustWinWith(Point ROIStart, Point ROIEnd)
        {
            if (this.bDispDefect || PaintImageTimer == null)
                return;
            PaintImageTimer.Stop();

            Thread adjustThread = new Thread(new ThreadStart(() =>
            {
                int iWindowW = 0;
                int iWindowH = 0;
                CalcWinLevelWinWidth.GetWinLevelAndWidthByROIArea(this.OriGray16ImgBuffer, ref iWindowW, ref iWindowH, ImgViewWidth, ImgViewHeight, ROIStart, ROIEnd);
                lock (LockerLut)
                {
                    // The first ref result goes to SetWindow as the center and the second as the
                    // width.
                    SetWindow(iWindowH, iWindowW);
                }
                EnablePaintFlag = true;
            }));
            adjustThread.Start();
        }

        /// <summary>
        /// Same as the ROI version but over the whole image. With bReload the buffer is first
        /// refreshed from the proxy on the calling thread; otherwise it uses the frame from the
        /// last Paint.
        /// </summary>
        public void AdjustWinWith(bool bReload)
        {
            if (this.bDispDefect || PaintImageTimer == null)
                return;
            PaintImageTimer.Stop();
            if (bReload)
                ImageBufProxy.GetFrameData(OriGray16ImgBuffer);

            Thread adjustThread = new Thread(new ThreadStart(() =>
            {
                int iWindowW = 0;
                int iWindowH = 0;
                CalcWinLevelWinWidth.GetWinLevelAndWidth(this.OriGray16ImgBuffer, ref iWindowW, ref iWindowH, ImgViewWidth, ImgViewHeight);
                lock (LockerLut)
                {
                    SetWindow(iWindowH, iWindowW);
                }
                EnablePaintFlag = true;
            }));
            adjustThread.Start();
        }

        /// <summary>
        /// Applies a window under the lock and queues a repaint; ignored while an 8-bit image is
        /// shown.
        /// </summary>
        public void SetWindowAndPaint(int nWW, int nWC)
        {
            if (bDispDefect)
                return;
            lock (LockerLut)
            {
                SetWindow(nWW, nWC);
            }
            EnablePaintFlag = true;
        }

        /// <summary>
        /// Clamps width and center separately into 4 to m_MaxWW and rebuilds the table to map
        /// 0..m_MaxWW onto 0..255. With m_MaxWW 4095, (5000, 1) becomes (4095, 4). Only (0, 0) is
        /// ignored; (0, 5) still sets a width of 4. Callers hold LockerLut, and the WinWidth and
        /// WinLevel setters raise PropertyChanged.
        /// </summary>
        public void SetWindow(int nWW, int nWC)
        {
            if (nWW == 0 && nWC == 0) return;
            if (nWW > m_MaxWW)
                nWW = m_MaxWW;
            else if (nWW < 4)
                nWW = 4;
            if (nWC > m_MaxWW)
                nWC = m_MaxWW;
            else if (nWC < 4)
                nWC = 4;

            WinWidth = nWW;
            WinLevel = nWC;
            this.lut.RebuildLUT(m_MaxWW, 0xff, nWW, nWC);
        }

        public void SetImageType(ImageDisplayMode imgType)
        {
            this.ImageBufProxy.SetImageType(imgType);
        }

        public void InitImageViewBuffer()
        {
            ImageBufProxy.Init();
        }

        /// <summary>
        /// Stops painting, releases the painter and closes both timers; after nulling them
        /// StartPaintTimer and AdjustWinWith become no-ops until InitTimer creates new ones.
        /// </summary>
        public void Deinit()
        {
            StopPaintTimer();
            if (WriteBitmapQ != null)
            {
                this.WriteBitmapQ.Deinit();
                this.WriteBitmapQ = null;
            }
            if (PaintImageTimer != null)
                PaintImageTimer.Close();
            if (EnablePaintTimer != null)
                EnablePaintTimer.Close();

            this.PaintImageTimer = null;
            this.EnablePaintTimer = null;
        }

        public void UpdateRegionSize(ushort nWidth, ushort nHeight)
        {
            RegionHeight = nHeight;
            RegionWidth = nWidth;
        }

        /// <summary>
        /// Builds a new table with the full width and the center at half, for example 0xffff gives
        /// 32767. lut stays null until this runs, so SetWindow and Paint depend on it; OnInitialize
        /// calls it with 0xffff.
        /// </summary>
        public void SetMaxWindowWidth(ushort maxWindowWidth)
        {
            this.m_MaxWW = maxWindowWidth;
            this.lut = new CWLLUT(m_MaxWW, 0xff, m_MaxWW, m_MaxWW / 2);
            this.WinWidth = m_MaxWW;
            this.WinLevel = m_MaxWW / 2;
        }

        #endregion private function

        #region Property
        /// <summary>
        /// Write-only; replaces the image exposed by the bound ImageSrc, clearing it to null before
        /// the new value is set.
        /// </summary>
        private ImageSource NewImage
        {
            set
            {
                this.mImageView.Image = null;
                this.mImageView.Image = value;
            }

        }

        /// <summary>
        /// Setting true starts the periodic paint timer and restarts the stop delay; setting false
        /// only clears the request.
        /// </summary>
        private bool EnablePaintFlag
        {
            get { return enablePaintFlag; }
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
        /// Current horizontal scale including its sign, so it is negative while mirrored;
        /// TransformScale exposes it read-only.
        /// </summary>
        private double transformScale
        {
            set;
            get;
        }

        public double TransformScale
        {
            get { return transformScale; }
        }

        /// <summary>
        /// Pixel size of the current frame; set only by the image entry points.
        /// </summary>
        public int ImgViewWidth
        {
            private set;
            get;
        }

        public int ImgViewHeight
        {
            private set;
            get;
        }

        /// <summary>
        /// Pixel coordinates under the cursor in unrotated image space, written by GetMousePos;
        /// each setter here raises PropertyChanged even when the value does not change.
        /// </summary>
        public int XPos
        {
            get { return mPosX; }
            set { mPosX = value; PropertyChangedInvoke("XPos"); }
        }

        public int YPos
        {
            get { return mPosY; }
            set { mPosY = value; PropertyChangedInvoke("YPos"); }
        }

        public int WinWidth
        {
            get { return ww; }
            set { ww = value; PropertyChangedInvoke("WinWidth"); }
        }

        public int WinLevel
        {
            get { return wl; }
            set { wl = value; PropertyChangedInvoke("WinLevel"); }
        }

        public int GrayValue
        {
            get { return grayValue; }
            set { grayValue = value; PropertyChangedInvoke("GrayValue"); }
        }

        public string FPSLabelName
        {
            get { return _FPSLabelName; }
            set { _FPSLabelName = value; PropertyChangedInvoke("FPSLabelName"); }
        }
        #endregion Property

        #region Event deal function
        /// <summary>
        /// Setup order matters: the lookup table must exist before any paint, and the transform
        /// before the first Paint or OnRotation uses it. xImageView's Source is bound to the Image
        /// property of mImageView, so NewImage updates the screen.
        /// </summary>
        private void OnInitialize(object sender, EventArgs e)
        {
            m_ResGroup = ImagePanel.FindResource("ImageChangeResources") as TransformGroup;
            m_curAngle = 0;
            m_bMouseIn = false;
            m_bMouseDown = false;
            SetMaxWindowWidth(0xffff);

            this.mImageView = new ImageSrc();
            this.xImageView.SetBinding(Image.SourceProperty, new Binding("Image") { Source = mImageView });

            this.transform = new RotateTransform();
            InitTimer();
        }

        /// <summary>
        /// Creates only the missing timers, so repeat calls are harmless. PaintImageTimer calls
        /// OnPaintTimer at Normal dispatcher priority with an interval argument of 40;
        /// EnablePaintTimer calls StopPaintTimer after a delay argument of 10 × 200.
        /// </summary>
        public void InitTimer()
        {
            if (this.PaintImageTimer == null)
            {
                PaintImageTimer = new UITimer(System.Windows.Threading.DispatcherPriority.Normal, 40, OnPaintTimer);
            }
            if (this.EnablePaintTimer == null)
            {
                EnablePaintTimer = new DelayTimer(10 * 200, StopPaintTimer);
            }
        }

        /// <summary>
        /// Each wheel event changes the scale by 20 % of its current value: ScaleX 1 becomes 1.2
        /// when zooming in and 0.8 when zooming out. Zoom in stops at 15 × ImgViewWidth /
        /// actualWidth, for example 60 for 3072 pixels shown 768 wide; zoom out stops above 0.2.
        /// Abs keeps a mirrored, negative ScaleX working, and ScaleY stays positive.
        /// </summary>
        private void ZoomImage(System.Windows.Point point, int delta)
        {
            if (0 == delta)
                return;

            ScaleTransform target = m_ResGroup.Children[0] as ScaleTransform;

            double changeRatio = 0;
            double max_ratio = 15 * ImgViewWidth / this.xImageView.ActualWidth;
            if (delta > 0)
            {
                changeRatio = target.ScaleX * 0.2;
                if (Math.Abs(target.ScaleX + changeRatio) >= max_ratio)
                    return;
            }
            else
            {
                changeRatio = target.ScaleX * (-0.2);
                if (Math.Abs(target.ScaleX + changeRatio) <= 0.2)
                    return;
            }
            target.CenterX = xViewArea.ActualWidth / 2;
            target.CenterY = xViewArea.ActualHeight / 2;
            target.ScaleX += changeRatio;
            target.ScaleY = Math.Abs(target.ScaleX);
            this.transformScale = target.ScaleX;

            TranslateTransform translate = m_ResGroup.Children[1] as TranslateTransform;

            // Shifting by changeRatio × (center − cursor) keeps the point under the cursor roughly
            // fixed. changeRatio carries ScaleX's sign while ScaleY is positive, so the Y shift is
            // negated when mirrored.
            translate.X += changeRatio * (target.CenterX - point.X);
            if (target.ScaleX > 0)
                translate.Y += changeRatio * (target.CenterY - point.Y);
            else
                translate.Y -= changeRatio * (target.CenterY - point.Y);
        }

        /// <summary>
        /// Pans by the cursor movement since m_lastPoint; both points are in control coordinates,
        /// as Mouse.GetPosition(this) returns them.
        /// </summary>
        private void DoImageMove(Point position)
        {
            TranslateTransform translate = m_ResGroup.Children[1] as TranslateTransform;

            translate.X += position.X - m_lastPoint.X;
            translate.Y += position.Y - m_lastPoint.Y;
            m_lastPoint = position;
        }

        /// <summary>
        /// Retrieve current gray value.
        /// </summary>
        private int GetGrayValue()
        {
            // With no buffer the result is 0; outside the image it returns m_MaxWW / 10 without
            // changing GrayValue.
            if (OriGray16ImgBuffer == null) return 0;
            if (!m_bMouseIn) return m_MaxWW / 10;
            try
            {
                if (GetMousePos())
                {
                    // Row-major index into the unrotated buffer; an index past the end, or any
                    // exception, sets 0. If GetMousePos returns false, the earlier GrayValue is
                    // returned unchanged.
                    int position = mPosY * ImgViewWidth + mPosX;
                    if (position < OriGray16ImgBuffer.Length)
                        GrayValue = OriGray16ImgBuffer[position];
                    else
                        GrayValue = 0;
                }
            }
            catch
            {
                GrayValue = 0;
            }
            return GrayValue;
        }

        /// <summary>
        /// Retrieve current position related to image
        /// </summary>
        private bool GetMousePos()
        {
            double actualHeigt = xImageView.ActualHeight;
            double actualWidth = xImageView.ActualWidth;
            int viewWidth = ImgViewWidth;
            int viewHeigt = ImgViewHeight;

            if (!m_bMouseIn || (int)actualWidth == 0)
                return false;

            // At 90 or 270 degrees the displayed image has width and height swapped.
            if ((int)m_curAngle == 90 || (int)m_curAngle == 270)
            {
                viewWidth = ImgViewHeight;
                viewHeigt = ImgViewWidth;
            }

            Point absPoint = Mouse.GetPosition(xImageView);

            // Scales the layout position to displayed pixels, for example X 250.4 with actualWidth
            // 500 and viewWidth 1000 gives floor(500.8) = 500; the result is then clamped into the
            // image.
            int posX = Convert.ToInt32(Math.Floor(absPoint.X * viewWidth / actualWidth));
            int posY = Convert.ToInt32(Math.Floor(absPoint.Y * viewHeigt / actualHeigt));

            if (posX < 0)
            {
                posX = 0;
            }
            else if (posX >= viewWidth)
            {
                posX = viewWidth - 1;
            }
            if (posY < 0)
            {
                posY = 0;
            }
            else if (posY >= viewHeigt)
            {
                posY = viewHeigt - 1;
            }

            // Undoes the rotation to reach original image coordinates; at 90 degrees displayed
            // (posX, posY) maps to X = posY, Y = ImgViewHeight − posX − 1. Any other angle leaves
            // XPos and YPos unchanged but still returns true.
            switch ((int)m_curAngle)
            {
                case 0:
                    XPos = posX;
                    YPos = posY;
                    break;
                case 90:
                    XPos = posY;
                    YPos = ImgViewHeight - posX - 1;
                    break;
                case 180:
                    XPos = ImgViewWidth - posX - 1;
                    YPos = ImgViewHeight - posY - 1;
                    break;
                case 270:
                    XPos = ImgViewWidth - posY - 1;
                    YPos = posX;
                    break;
            }

            return true;
        }

        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            Grid grid = sender as Grid;

            if (grid == null)
                return;

            // The position and gray readout update on every move, whether or not a button is down.
            GetMousePos();
            GetGrayValue();

            // Drag actions need a press recorded by OnMLButtonDown or PrepareAdjustWWAndWL.
            if (!m_bMouseDown)
                return;

            Point currentPoint = Mouse.GetPosition(this);
            if (MouseButtonState.Pressed == e.RightButton)
            {
                //adjust window width and center
                Point distance = new Point();
                distance.X = currentPoint.X - m_lastPoint.X;
                distance.Y = currentPoint.Y - m_lastPoint.Y;
                m_lastPoint = currentPoint;

                int iCurWindowWidth = 0;
                int iCurCenterLevel = 0;
                // Starts from the table's current values; each unit of movement changes them by 8,
                // so 10 right and 5 down adds 80 to the width and 40 to the center.
                this.lut.GetCurrentWL(ref iCurWindowWidth, ref iCurCenterLevel);
                iCurWindowWidth += (int)distance.X * 8;
                iCurCenterLevel += (int)distance.Y * 8;
                SetWindowAndPaint(iCurWindowWidth, iCurCenterLevel);
            }
            else if (MouseButtonState.Pressed == e.LeftButton)
            {
                // The SizeAll cursor is restored to Arrow in OnMouseUp.
                this.Cursor = Cursors.SizeAll;
                //image position change
                DoImageMove(currentPoint);
            }
        }

        /// <summary>
        /// Same press handling as OnMLButtonDown without taking focus. The start point is taken
        /// only on a single click, so the second press of a double click does not move it.
        /// </summary>
        public void PrepareAdjustWWAndWL(object sender, MouseButtonEventArgs e)
        {
            m_bMouseDown = true;
            if (e.ClickCount == 1)
            {
                m_lastPoint = Mouse.GetPosition(this);
            }
        }

        /// <summary>
        /// A left double click resets zoom and pan but keeps the mirror sign, so ScaleX −2.5
        /// becomes −1; any other button resets the window to the full range with the center at
        /// half.
        /// </summary>
        protected override void OnMouseDoubleClick(MouseButtonEventArgs e)
        {
            m_bMouseDown = false;
            if (e.ChangedButton == MouseButton.Left)
            {
                ScaleTransform target = m_ResGroup.Children[0] as ScaleTransform;
                target.ScaleX = target.ScaleX / Math.Abs(target.ScaleX);
                target.ScaleY = 1;
                TranslateTransform translate = m_ResGroup.Children[1] as TranslateTransform;
                translate.X = 0;
                translate.Y = 0;
                this.transformScale = 1.0;
            }
            else
            {
                SetWindowAndPaint(m_MaxWW, m_MaxWW / 2);
            }
            base.OnMouseDoubleClick(e);
        }

        /// <summary>
        /// Keeps the scale center at the middle of the view area after the control is resized.
        /// </summary>
        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            ScaleTransform target = m_ResGroup.Children[0] as ScaleTransform;
            target.CenterX = xViewArea.ActualWidth / 2;
            target.CenterY = xViewArea.ActualHeight / 2;
            base.OnRenderSizeChanged(sizeInfo);
        }

        private void OnMLButtonDown(object sender, MouseButtonEventArgs e)
        {
            Grid grid = sender as Grid;
            if (grid != null)
            {
                // Gives the grid keyboard focus for the F3 and F4 handling in OnKeyDown.
                grid.Focus();
                grid.Focusable = true;
            }
            m_bMouseDown = true;
            if (e.ClickCount == 1)
            {
                m_lastPoint = Mouse.GetPosition(this);
            }
        }

        private void OnMRButtonDown(object sender, MouseButtonEventArgs e)
        {
            m_bMouseRightBtnDown = true;
        }

        private void OnMouseWheel(object sender, MouseWheelEventArgs e)
        {
            Grid grid = sender as Grid;
            if (grid == null)
                return;

            if (e.Delta != 0)
            {
                // Zooms around the cursor position in view-area coordinates.
                this.ZoomImage(e.GetPosition(xViewArea), e.Delta);
            }
        }

        /// <summary>
        /// Ends any drag and restores the arrow cursor.
        /// </summary>
        private void OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            this.Cursor = Cursors.Arrow;
            m_bMouseDown = false;
            m_bMouseRightBtnDown = false;
        }

        /// <summary>
        /// Flips horizontally by negating ScaleX about the view's center; the zoom magnitude stays
        /// the same.
        /// </summary>
        public void DoMirror()
        {
            ScaleTransform target = m_ResGroup.Children[0] as ScaleTransform;
            target.CenterX = this.xViewArea.ActualWidth / 2;
            target.ScaleX = -target.ScaleX;
        }

        /// <summary>
        /// Only stores the angle; Paint or OnRotation applies it to the transform.
        /// </summary>
        public void DoRotate(double angle)
        {
            m_curAngle = angle;
        }

        /// <summary>
        /// Applies a rotation at once: an 8-bit image is rebuilt from its stored copy, and a 16-bit
        /// image is repainted synchronously from the proxy's current frame.
        /// </summary>
        public void OnRotation(double angle)
        {
            this.DoRotate(angle);
            if (this.bDispDefect)
            {
                // 8-bit frames are shown directly as Gray8 without the LUT, as ShowGray8Image does.
                byte[] bytes = new byte[OriGray16ImgBuffer.Length];
                for (int i = 0; i < bytes.Length; i++)
                {
                    bytes[i] = (byte)OriGray16ImgBuffer[i];
                }
                this.transform.Angle = m_curAngle;
                this.NewImage = new System.Windows.Media.Imaging.TransformedBitmap(BitmapSource.Create(ImgViewWidth, ImgViewHeight, 96, 96, System.Windows.Media.PixelFormats.Gray8, BitmapPalettes.BlackAndWhite, bytes, ImgViewWidth), transform);
                return;
            }
            this.Paint();
        }

        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            // F3 sets a narrow window of width 100 centered on the gray value under the cursor, so
            // gray 1200 gives width 100 and center 1200; F4 runs the whole-image automatic window
            // on the last painted buffer without reloading it.
            switch (e.Key)
            {
                case Key.F3:
                    if (m_bMouseIn)
                    {
                        int gray = GetGrayValue();
                        SetWindowAndPaint(100, gray);
                    }
                    break;
                case Key.F4:
                    if (m_bMouseIn)
                    {
                        AdjustWinWith(false);
                    }
                    break;
            }
        }

        private void OnMouseEnter(object sender, MouseEventArgs e)
        {
            m_bMouseIn = true;
        }

        private void OnMouseLeave(object sender, MouseEventArgs e)
        {
            // Leaving also ends a drag, so it does not resume on re-entry without a new press.
            m_bMouseIn = false;
            m_bMouseDown = false;
        }
        #endregion Event function

        /// <summary>
        /// Raises PropertyChanged for the named property, as the bound properties' setters do; does
        /// nothing when nobody has subscribed.
        /// </summary>
        public void PropertyChangedInvoke(string path)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(path));
            }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
    }
}
