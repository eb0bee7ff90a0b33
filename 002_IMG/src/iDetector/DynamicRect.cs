/*
 * Rectangle overlays drawn on an image view. DynamicRect, DynamicRectWithLabel and RegionRect are
 * each a Canvas holding a Path whose RectangleGeometry is recomputed on each paint. A fixed start
 * point and a moving end point, kept in the coordinates of the view size given at Init, are scaled
 * to the current view size and shifted by the view offset. DynamicRectWithLabel adds a text label
 * near the rectangle's top-right corner. The creator classes build one overlay, keep it, and
 * forward paint, border and label calls to it, so CreatePainter must run first.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace iDetector
{
    /// <summary>
    /// Only stores the three actions and the key handler given to it; nothing here invokes them.
    /// </summary>
    class DynamicRectDelegate
    {
        public Action PreProcess, Processing, PostProcess;
        public KeyEventHandler KeyDownEventAdded;
        public DynamicRectDelegate(Action preProcess, Action processing, Action postProcess, KeyEventHandler delEvent)
        {
            this.PreProcess = preProcess;
            this.Processing = processing;
            this.PostProcess = postProcess;
            this.KeyDownEventAdded = delEvent;
        }
    }
    public class DynamicRect : Canvas
    {
        /// <summary>
        /// Null until Init; Selected and UnSelected use it directly, so they need Init first.
        /// </summary>
        private Path ROIViewPath;
        //ROI RectGeometry in image view
        protected RectangleGeometry ROIRectGeometry;

        //Base Window's width and height
        protected double mBaseImageViewWidth;
        /// <summary>
        /// View size at Init, the denominator of every later scale; a zero here gives an infinite
        /// scale.
        /// </summary>
        protected double mBaseImageViewHeight;

        //ROI start and end point
        protected Point mStartPosToImageView;
        /// <summary>
        /// Last end point, reused when only the window size changes.
        /// </summary>
        protected Point mEndPosToImageView;

        //Get ROI Selected Color
        private Brush SelectedColor = Brushes.Yellow;
        private Brush NormalColor = Brushes.SpringGreen;

        //ROI bound point in imagestatus
        public Point StartPosInImageData { get; private set; }
        /// <summary>
        /// Stored only; drawing uses the view points, not these.
        /// </summary>
        public Point EndPosInImageData { get; private set; }

        //Remeber ROI bounds
        public void SetBoundInImageData(Point start, Point end)
        {
            StartPosInImageData = start;
            EndPosInImageData = end;
        }

        /// <summary>
        /// Starts with an empty rectangle drawn in the selected colour; must run before any bound
        /// or border call.
        /// </summary>
        public virtual void Init(Point startPosToImageView, double pyhViewWidth, double pyhViewHeight)
        {
            ROIRectGeometry = new RectangleGeometry();

            //View
            ROIViewPath = new Path();
            //ROI RectGeometry
            ROIViewPath.Data = ROIRectGeometry;
            //RECT opacity
            ROIViewPath.Opacity = 0.7;
            //ROI Border color
            ROIViewPath.Stroke = SelectedColor;

            Children.Add(ROIViewPath);

            //Ref: https://msdn.microsoft.com/en-us/library/system.windows.rect.rect.aspx
            //X := 0.0, Y := 0.0, Width := 0.0, Height := 0.0
            ROIRectGeometry.Rect = new Rect(0, 0, 0, 0);

            // The start point is fixed from here on; only the end point changes.
            mStartPosToImageView = startPosToImageView;
            mBaseImageViewWidth = pyhViewWidth;
            mBaseImageViewHeight = pyhViewHeight;
        }

        //Set Rect Bound for painting by console coordinate is not in view coordinate
        public virtual void SetRectBound(Point curImageViewOffset, Point endPosToImageView, double curViewWidth,
                                         double curViewHeight, double imageScale = 0)
        {
            // Before Init this is a silent no-op.
            if (ROIRectGeometry == null) return;

            //Update
            mEndPosToImageView = endPosToImageView;

            // Example: base width 400, current width 800, offset X 10 and start X 50 give a left
            // edge of 10+50*2=110.
            double horiScale = curViewWidth / mBaseImageViewWidth;
            double vertScale = curViewHeight / mBaseImageViewHeight;

            // Rect built from two points covers both, so an end point left of or above the start
            // still yields a positive size.
            ROIRectGeometry.Rect = new Rect(new Point(curImageViewOffset.X + mStartPosToImageView.X * horiScale,
                                                      curImageViewOffset.Y + mStartPosToImageView.Y * vertScale),
                                            new Point(curImageViewOffset.X + endPosToImageView.X * horiScale,
                                                      curImageViewOffset.Y + endPosToImageView.Y * vertScale));
        }

        //ViewRect Changed on window size changed
        public void SetRectBoundForWindowSizeChange(Point curImageViewOffset, double curViewWidth, double curViewHeight)
        {
            // imageScale falls back to 0, so a labelled rectangle places its label as for scale 1
            // or below.
            SetRectBound(curImageViewOffset, this.mEndPosToImageView, curViewWidth, curViewHeight);
        }

        /// <summary>
        /// Thickness starts as view width per image pixel, then is replaced by steps: below 0.5
        /// gives 10, below 1 gives 5, below 5 gives 1. From 5 up the ratio stays, e.g. view 1000
        /// and image 2000 give 0.5.
        /// </summary>
        public void SetRectBorder(double imageScale, double pyhViewWidth, int imageWidth)
        {
            if (ROIViewPath == null) return;

            ROIViewPath.StrokeThickness = pyhViewWidth / (double)imageWidth;

            if (imageScale < 0.5)
            {
                ROIViewPath.StrokeThickness = 10;
                return;
            }
            if (imageScale < 1)
            {
                ROIViewPath.StrokeThickness = 5;
                return;
            }
            if (imageScale < 5)
            {
                ROIViewPath.StrokeThickness = 1;
                return;
            }
        }

        public void Selected()
        {
            ROIViewPath.Stroke = SelectedColor;
        }

        public void UnSelected()
        {
            ROIViewPath.Stroke = NormalColor;
        }

        /// <summary>
        /// No label here; DynamicRectWithLabel overrides it.
        /// </summary>
        virtual public void UpdateCommitment(string info, double imageScale = 0) { return; }

    }

    /// <summary>
    /// Traditional Rect ROI by MouseDown;
    /// </summary>
    public class DynamicRectWithLabel : DynamicRect
    {
        //Label on corner of rect ROI
        private Label AnnotationLabel;
        /// <summary>
        /// Font size captured at Init; scaling always starts from it, so repeated calls do not
        /// compound.
        /// </summary>
        private double LabelFontSize;

        /// <summary>
        /// Init the drawing paint property in Console;
        /// </summary>
        public override void Init(Point startPosToImageView, double pyhViewWidth, double pyhViewHeight)
        {
            // Base Init runs first, so the path is added to Children before the label.
            base.Init(startPosToImageView, pyhViewWidth, pyhViewHeight);
            AnnotationLabel = new Label() { Foreground = Brushes.White };

            LabelFontSize = AnnotationLabel.FontSize;

            Children.Add(AnnotationLabel);
        }

        //Ref: https://msdn.microsoft.com/en-us/library/system.windows.rect.aspx Rect Class Defination
        //Start point: TopLeft; End point: BottomRight
        //Label translate Bound calculate
        public override void SetRectBound(Point curImageViewOffset, Point endPosToImageView, double curViewWidth,
                                          double curViewHeight, double imageScale = 0)
        {
            //Base setting;
            base.SetRectBound(curImageViewOffset, endPosToImageView, curViewWidth, curViewHeight);

            // Distances subtracted from the rectangle's right edge and top edge, chosen in bands
            // of scale. E.g. scale 1 gives 0 and 101/20=5.05; scale 15 gives 60/20=3 and
            // 95/20=4.75.
            double LabelTransHorizonRatio, LabelTransVerticalRatio;
            {
                if (imageScale <= 1)
                { LabelTransHorizonRatio = 0; LabelTransVerticalRatio = (imageScale + 100) / 20.0; }
                else if (imageScale < 10)
                {
                    LabelTransHorizonRatio = (imageScale + 40) / 20.0;
                    LabelTransVerticalRatio = (imageScale + 90) / 20.0;
                }
                else if (imageScale < 20)
                {
                    LabelTransHorizonRatio = (imageScale + 45) / 20.0;
                    LabelTransVerticalRatio = (imageScale + 80) / 20.0;
                }
                else if (imageScale < 30)
                {
                    LabelTransHorizonRatio = (imageScale + 45) / 20.0;
                    LabelTransVerticalRatio = (imageScale + 70) / 20.0;
                }
                else if (imageScale < 40)
                {
                    LabelTransHorizonRatio = (imageScale + 50) / 20.0;
                    LabelTransVerticalRatio = (imageScale + 60) / 20.0;
                }
                else if (imageScale < 50)
                {
                    LabelTransHorizonRatio = (imageScale + 40) / 20.0;
                    LabelTransVerticalRatio = (imageScale + 50) / 20.0;
                }
                else if (imageScale < 60)
                {
                    LabelTransHorizonRatio = (imageScale + 30) / 20.0;
                    LabelTransVerticalRatio = (imageScale + 40) / 20.0;
                }
                else if (imageScale < 70)
                {
                    LabelTransHorizonRatio = (imageScale + 20) / 20.0;
                    LabelTransVerticalRatio = (imageScale + 30) / 20.0;
                }
                else if (imageScale < 80)
                {
                    LabelTransHorizonRatio = (imageScale + 12) / 20.0;
                    LabelTransVerticalRatio = (imageScale + 20) / 20.0;
                }
                else if (imageScale < 90)
                {
                    LabelTransHorizonRatio = (imageScale + 1) / 20.0;
                    LabelTransVerticalRatio = (imageScale + 10) / 20.0;
                }
                else { LabelTransHorizonRatio = (imageScale - 10) / 20.0; LabelTransVerticalRatio = (imageScale - 2) / 20.0; }
            }

            // The label's top-left corner goes to the rectangle's right edge and top edge, moved
            // left and up by those distances.
            AnnotationLabel.Margin = new Thickness(this.ROIRectGeometry.Rect.BottomRight.X - LabelTransHorizonRatio,
                                            this.ROIRectGeometry.Rect.TopLeft.Y - LabelTransVerticalRatio, 0, 0);
        }

        /// <summary>
        /// Annotation Label
        /// </summary>
        public override void UpdateCommitment(string info, double imageScale = 0)
        {
            // Scales at 0.01 or below keep the current font and colour, which avoids dividing by
            // 0; e.g. base size 12 at scale 2 gives 6.
            if (imageScale > 0.01)
            {
                AnnotationLabel.Foreground = System.Windows.Media.Brushes.RoyalBlue;
                AnnotationLabel.FontWeight = FontWeights.Bold;
                AnnotationLabel.FontSize = LabelFontSize / imageScale;

            }

            // Max takes the right and bottom edges even when the end point lies left of or above
            // the start.
            var v_EndPosToImageView_X = Math.Max(this.mStartPosToImageView.X, mEndPosToImageView.X);
            var v_EndPosToImageView_Y = Math.Max(this.mStartPosToImageView.Y, mEndPosToImageView.Y);

            // Within 50 view units of the base view's right or bottom edge the colour becomes
            // SkyBlue, replacing RoyalBlue.
            if (v_EndPosToImageView_X + 50 > this.mBaseImageViewWidth ||
                v_EndPosToImageView_Y + 50 > this.mBaseImageViewHeight)
            {
                AnnotationLabel.Foreground = Brushes.SkyBlue;
            }

            AnnotationLabel.Content = info;
        }

    }//class end

    /// <summary>
    /// Holds the last created rectangle; every other method uses it, and each CreatePainter
    /// replaces it.
    /// </summary>
    class DynamicRectCreator
    {
        DynamicRect mDynamicRect;
        //Remeber ROI bounds
        public void SetBoundInImageData(Point start, Point end)
        {
            this.mDynamicRect.SetBoundInImageData(start, end);
        }
        public virtual DynamicRect CreatePainter(bool hasAnnotation, Point startPosToImageView, double pyhViewWidth,
                                                    double pyhViewHeight)
        {
            this.mDynamicRect = hasAnnotation ? new DynamicRectWithLabel() : new DynamicRect();
            this.mDynamicRect.Init(startPosToImageView, pyhViewWidth, pyhViewHeight);
            return this.mDynamicRect;
        }

        public void Paint(Point curImageViewOffset, Point endPosToImageView, double curViewWidth,
                                          double curViewHeight, double imageScale = 0)
        {
            this.mDynamicRect.SetRectBound(curImageViewOffset, endPosToImageView, curViewWidth, curViewHeight, imageScale);
        }

        public void SetRectBorder(double imageScale, double pyhViewWidth, int imageWidth)
        {
            this.mDynamicRect.SetRectBorder(imageScale, pyhViewWidth, imageWidth);
        }
        public void UpdateCommitment(string info, double imageScale )
        {
            this.mDynamicRect.UpdateCommitment(info, imageScale);
        }
    }

    /// <summary>
    /// Same geometry rules as DynamicRect, but filled, with no border to start, and coloured at
    /// Init from bDelete and nFuncType.
    /// </summary>
    public class RegionRect : Canvas
    {
        private Path ROIViewPath;
        //ROI RectGeometry in image view
        protected RectangleGeometry ROIRectGeometry;

        //Base Window's width and height
        protected double mBaseImageViewWidth;
        protected double mBaseImageViewHeight;

        //ROI start and end point
        protected Point mStartPosToImageView;
        protected Point mEndPosToImageView;

        //Get ROI Selected Color
        private Brush SelectedColor = Brushes.Yellow;
        private Brush NormalColor = Brushes.LightBlue;
        private Brush DeleteColor = Brushes.LightPink;

        //ROI bound point in imagestatus
        public Point StartPosInImageData { get; private set; }
        public Point EndPosInImageData { get; private set; }

        //Remeber ROI bounds
        public void SetBoundInImageData(Point start, Point end)
        {
            StartPosInImageData = start;
            EndPosInImageData = end;
        }

        public virtual void Init(Point startPosToImageView, double pyhViewWidth, double pyhViewHeight,bool bDelete=false,int nFuncType=0,double dOpacity=0.7)
        {
            ROIRectGeometry = new RectangleGeometry();

            //View
            ROIViewPath = new Path();
            //ROI RectGeometry
            ROIViewPath.Data = ROIRectGeometry;
            //RECT opacity
            ROIViewPath.Opacity = dOpacity;

            //ROI Border color
            ROIViewPath.StrokeThickness = 0;
            // nFuncType 0 gives light blue, or pink when bDelete is set; 1 gives yellow; any other
            // value leaves stroke and fill unset.
            if (nFuncType == 0)
            {
                if (bDelete)
                {
                    ROIViewPath.Stroke = DeleteColor;
                    ROIViewPath.Fill = DeleteColor;
                }
                else
                {
                    ROIViewPath.Stroke = NormalColor;
                    ROIViewPath.Fill = NormalColor;
                }
            }
            else if (nFuncType == 1)
            {
                ROIViewPath.Stroke = SelectedColor;
                ROIViewPath.Fill = SelectedColor;
            }


            Children.Add(ROIViewPath);

            //Ref: https://msdn.microsoft.com/en-us/library/system.windows.rect.rect.aspx
            //X := 0.0, Y := 0.0, Width := 0.0, Height := 0.0
            ROIRectGeometry.Rect = new Rect(0, 0, 0, 0);

            mStartPosToImageView = startPosToImageView;
            mBaseImageViewWidth = pyhViewWidth;
            mBaseImageViewHeight = pyhViewHeight;
        }

        //Set Rect Bound for painting by console coordinate is not in view coordinate
        public virtual void SetRectBound(Point curImageViewOffset, Point endPosToImageView, double curViewWidth,
                                         double curViewHeight, double imageScale = 0)
        {
            if (ROIRectGeometry == null) return;

            //Update
            mEndPosToImageView = endPosToImageView;

            double horiScale = curViewWidth / mBaseImageViewWidth;
            double vertScale = curViewHeight / mBaseImageViewHeight;

            ROIRectGeometry.Rect = new Rect(new Point(curImageViewOffset.X + mStartPosToImageView.X * horiScale,
                                                      curImageViewOffset.Y + mStartPosToImageView.Y * vertScale),
                                            new Point(curImageViewOffset.X + endPosToImageView.X * horiScale,
                                                      curImageViewOffset.Y + endPosToImageView.Y * vertScale));
        }

        //ViewRect Changed on window size changed
        public void SetRectBoundForWindowSizeChange(Point curImageViewOffset, double curViewWidth, double curViewHeight)
        {
            SetRectBound(curImageViewOffset, this.mEndPosToImageView, curViewWidth, curViewHeight);
        }

        /// <summary>
        /// The ratio is overwritten at once, so the thickness ends at 0.5 whatever the arguments.
        /// </summary>
        public void SetRectBorder(double imageScale, double pyhViewWidth, int imageWidth)
        {
            if (ROIViewPath == null) return;

            ROIViewPath.StrokeThickness = pyhViewWidth / (double)imageWidth;

            ROIViewPath.StrokeThickness = 0.5;
        }

        public void Selected()
        {
            ROIViewPath.Stroke = SelectedColor;
        }

        /// <summary>
        /// Restores light blue on the border only, whatever colour Init chose; the fill keeps its
        /// colour.
        /// </summary>
        public void UnSelected()
        {
            ROIViewPath.Stroke = NormalColor;
        }

        virtual public void UpdateCommitment(string info, double imageScale = 0) { return; }

    }

    /// <summary>
    /// Holds the last created region; every other method uses it, and each CreatePainter replaces
    /// it.
    /// </summary>
    public class RegionRectCreator
    {
        RegionRect mDynamicRect;
        //Remeber ROI bounds
        public void SetBoundInImageData(Point start, Point end)
        {
            this.mDynamicRect.SetBoundInImageData(start, end);
        }
        public virtual RegionRect CreatePainter(bool bDelete,Point startPosToImageView, double pyhViewWidth,
                                                    double pyhViewHeight, int nFuncType = 0, double dOpacity = 0.7)
        {
            this.mDynamicRect = new RegionRect();
            this.mDynamicRect.Init(startPosToImageView, pyhViewWidth, pyhViewHeight, bDelete, nFuncType, dOpacity);
            return this.mDynamicRect;
        }

        public void Paint(Point curImageViewOffset, Point endPosToImageView, double curViewWidth,
                                          double curViewHeight, double imageScale = 0)
        {
            this.mDynamicRect.SetRectBound(curImageViewOffset, endPosToImageView, curViewWidth, curViewHeight, imageScale);
        }

        public void SetRectBorder(double imageScale, double pyhViewWidth, int imageWidth)
        {
            this.mDynamicRect.SetRectBorder(imageScale, pyhViewWidth, imageWidth);
        }
        public void UpdateCommitment(string info, double imageScale)
        {
            this.mDynamicRect.UpdateCommitment(info, imageScale);
        }
    }

}
