/*
 * Evaluates a 16-bit frame block by block and marks blocks with a large imbalance between odd and
 * even columns. Initialize accepts only 3072×3072 (6 rows × 24 columns) or 2304×2800 (5 × 18),
 * copies the pixels and draws an empty grid. StartStatistics runs from the constructor and again
 * from the button. It cuts the frame into those blocks, gets each block's odd- and even-column
 * means from EvaluatePerGate, flags blocks whose mean difference exceeds the threshold typed in
 * GateValueTxt, updates the count and average labels, and redraws. The index row × nAfe + col is
 * shared by nGateDataArray, valueInfoList and Draw.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Shapes;

namespace iDetector
{
    /// <summary>
    /// GateStatisticsPage.xaml 的交互逻辑
    /// </summary>
    public partial class GateStatisticsPage : Window
    {
        #region 内部常量
        /// <summary>
        /// Capacity of nGateDataArray; both supported layouts (144 and 90 blocks) fit.
        /// </summary>
        private const int nTotal = 500;
        #endregion
        #region 内部变量
        /// <summary>
        /// Canvas area, in device-independent units, into which Draw scales the block grid.
        /// </summary>
        private int nAreaWidth = 1250;
        private int nAreaHeight = 500;
        private RectInfo rc;
        private int nWidth;
        private int nHeight;
        private int nGateIC;
        private int nAfe;
        private int nGateCount;
        /// <summary>
        /// Running sum of |even − odd| over all blocks, later divided by the block count for the
        /// average label.
        /// </summary>
        private double dwGateSubAve;
        private int[] nGateDataArray;             /*标记每个gate是否失效*/
        public ushort[] ImgData;                  /*原始数据*/
        /// <summary>
        /// Threshold for |even mean − odd mean|. It stays 0 until GateValueTxt holds a number, and
        /// at 0 any nonzero difference flags a block.
        /// </summary>
        private double dwGateValue;               /*gate本底值*/
        private List<ValueInfo> valueInfoList;    /*统计信息*/
        #endregion
        /*界面构造函数*/
        public GateStatisticsPage(GateValueInfo info)
        {
            InitializeComponent();
            Owner = Application.Current.MainWindow;
            // On an unsupported size the button is hidden, so StartStatistics, which needs the
            // arrays that Initialize creates, can't run.
            if (0 != Initialize(info))
            {
                MessageBox.Show("Image size error!", "warning", MessageBoxButton.OK, MessageBoxImage.Warning);             
                this.StatisticsButton.Visibility = Visibility.Collapsed;
            }
            else
            {
                StartStatistics();
            }
        }
        /*校验只能输入数字*/
        private void GateValueTxt_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox box = sender as TextBox;
            TextChange[] change = new TextChange[e.Changes.Count];
            e.Changes.CopyTo(change, 0);
            // Only the first change is checked. If the whole text no longer parses as a double,
            // the added characters are cut out and the caret returns to where they were typed,
            // e.g. typing "a" after "12" restores "12". Deletions are never undone.
            int offset = change[0].Offset;
            if (change[0].AddedLength > 0)
            {
                double num = 0;
                if (!double.TryParse(box.Text, out num))
                {
                    box.Text = box.Text.Remove(offset, change[0].AddedLength);
                    box.Select(offset, 0);
                }
            }
        }
        /*开始统计*/
        private void StatisticsButton_Click(object sender, RoutedEventArgs e)
        {
            StartStatistics();
        }
        /*绘制结果图形及其值*/
        private void Draw()
        {
            this.GateCanvas.Margin = new Thickness(100, 20, 500, 500);
            for (int j = 0; j < this.nGateIC; j++ )
            {
                for (int i = 0; i < this.nAfe; i++)
                {                 
                    Rectangle rect = new Rectangle();
                    rect.Stroke = new SolidColorBrush(Colors.Silver);
                    rect.StrokeThickness = 1;
                    // The arithmetic is done in integers before conversion to double: with 24
                    // columns, column 1 starts at 1250 * 1 / 24 = 52.
                    double x1 = this.nAreaWidth * i / this.nAfe;
                    // Rows are drawn as fixed 600-pixel bands scaled to 500 units, since
                    // (j-1)*600+600 equals j*600. For a 3072-high frame, row 1 starts at 500 * 600
                    // / 3072 = 97.
                    double y1 = this.nAreaHeight * ((j-1) * 600 + 600) / this.nHeight;
                    double x2 = this.nAreaWidth * (i + 1) / this.nAfe;
                    double y2 = this.nAreaHeight * (j * 600 + 600) / this.nHeight;                    
                    double width = x2 - x1;
                    double height = y2 - y1;
                    rect.SetValue(Canvas.LeftProperty, x1);
                    rect.SetValue(Canvas.TopProperty, y1);
                    rect.Width = width;
                    rect.Height = height;
                    // Unflagged blocks are plain yellow with no values. This is why Draw can run
                    // from Initialize before valueInfoList has entries: every flag is 0 at that
                    // point.
                    if (0 == this.nGateDataArray[j * this.nAfe + i])
                    {
                        rect.Fill = new SolidColorBrush(Colors.LightYellow);
                        GateCanvas.Children.Add(rect);
                    }
                    else
                    {
                        rect.Fill = new SolidColorBrush(Colors.Gray);
                        //显示TextBlock控件
                        TextBlock dataBox = new TextBlock();
                        dataBox.Margin = new Thickness(x1, y1, x2, y2);
                        dataBox.VerticalAlignment = VerticalAlignment.Center;                        
                        dataBox.Width = width;
                        dataBox.Height = height;
                        //显示Odd/Even/Sub
                        double dwOdd = this.valueInfoList[j * this.nAfe + i].dwOddAVG;
                        double dwEven = this.valueInfoList[j * this.nAfe + i].dwEvenAVG;
                        double dwSub = Math.Abs(this.valueInfoList[j * this.nAfe + i].dwOddAVG - this.valueInfoList[j * this.nAfe + i].dwEvenAVG);
                        dataBox.Inlines.Add("Odd:\n");
                        dataBox.Inlines.Add(dwOdd.ToString("0.00"));
                        dataBox.Inlines.Add("\nEven:\n");
                        dataBox.Inlines.Add(dwEven.ToString("0.00"));
                        dataBox.Inlines.Add("\nSub:\n");
                        dataBox.Inlines.Add(dwSub.ToString("0.00"));

                        GateCanvas.Children.Add(rect);
                        GateCanvas.Children.Add(dataBox);
                    }
                }
            }
            
        }
        /*开始统计gate评估信息，包括实例化gate信息并报保存值：每行画素点数/每个画素点数/失效gate数量*/
        private void StartStatistics()
        {
            // Totals, per-block results and flags are reset so that a rerun with a new threshold
            // starts from zero.
            this.nGateCount = 0;
            this.dwGateSubAve = 0;            
            this.valueInfoList.Clear();
            Array.Clear(this.nGateDataArray, 0, this.nGateDataArray.Length);

            int total = this.nGateIC * this.nAfe;
            // Empty or non-numeric text keeps the previous threshold. The TextChanged filter only
            // rejects added characters, so deleting everything leaves an empty box.
            float gateValue;
            if (float.TryParse(this.GateValueTxt.Text, out gateValue))
            {
                this.dwGateValue = gateValue;
            }

            // Height of the first row band and of each following band; the last band runs to the
            // frame bottom. For 3072×3072 the bands are 0–336, 336–936 … 2136–2736, 2736–3072. For
            // 2304×2800 they are 0–500, 500–1100 … 2300–2800.
            int onestartHeight = 0;
            int otherHeight = 0;
            if ((3072 == this.nWidth) && (3072 == this.nHeight))
            {
                onestartHeight = 336;
                otherHeight = 600;
            }
            else if ((2304 == this.nWidth) && (2800 == this.nHeight))
            {
                onestartHeight = 500;
                otherHeight = 600;
            }

            for (int row = 0; row < this.nGateIC; row++)
            {
                for (int col = 0; col < this.nAfe; col++)
                {
                    //计算评估点位置
                    if (0 == row)
                    {
                        this.rc.top = 0;
                        this.rc.bottom = onestartHeight;
                    }
                    else
                    {
                        this.rc.top = onestartHeight + otherHeight * (row - 1);
                        if ((3072 == this.nWidth) && (3072 == this.nHeight))
                        {
                            if (5 == row)
                            {
                                this.rc.bottom = nHeight;
                            }
                            else
                            {
                                this.rc.bottom = onestartHeight + otherHeight * row;
                            }
                        }
                        else if ((2304 == this.nWidth) && (2800 == this.nHeight))
                        {
                            if (4 == row)
                            {
                                this.rc.bottom = nHeight;
                            }
                            else
                            {
                                this.rc.bottom = onestartHeight + otherHeight * row;
                            }
                        }

                    }
                    //计算afe宽度
                    if (0 == col)
                    {
                        // Column 0 starts at x = 5 instead of 0. Other columns start at col ×
                        // nWidth / nAfe, which gives 128-pixel slices in both layouts.
                        this.rc.left = 5;
                    }
                    else
                    {
                        this.rc.left = col * this.nWidth / this.nAfe;
                    }
                    // Column 23 ends at nWidth - 4. It exists only in the 24-column layout, so
                    // with 18 columns the last block ends at nWidth.
                    if ((23 == col))
                    {
                        this.rc.right = this.nWidth - 4;
                    }
                    else
                    {
                        this.rc.right = (col + 1) * this.nWidth / this.nAfe;
                    }
                    ValueInfo info = new ValueInfo();                    
                    EvaluatePerGate(rc, ref info);        //计算gate每行画素点数/每个画素点数
                    // IsValidGate returns 1 for a block over the threshold and also adds the
                    // block's difference to dwGateSubAve.
                    int isGateOk = IsValidGate(ref info);     //计算失效gate数量
                    this.nGateDataArray[row * this.nAfe + col] = isGateOk;
                    if (1 == isGateOk)
                    {
                        this.nGateCount++;
                    }
                    this.valueInfoList.Add(info);
                }
            }
            // Average difference over all blocks, flagged or not: a summed difference of 288 over
            // 144 blocks shows 2.00.
            double AveTotal = this.dwGateSubAve / total;
            this.LabelTotal.Content = this.nGateCount.ToString();
            this.LabelSubAve.Content = AveTotal.ToString("0.00");
            Draw();
        }
        /*单位gate评估*/
        private void EvaluatePerGate(RectInfo Rect, ref ValueInfo info)
        {
            int x, y;
            int[] Count = new int[2] { 0, 0 };
            double[] SV = new double[2] { 0, 0 };
            double[] Sum = new double[2] { 0, 0 };
            // Index 0 collects even x and index 1 odd x. Each parity's pixel count is its column
            // count times the row span: columns 5–127 give 61 even and 62 odd columns, each
            // multiplied by the block height.
            for (x = Rect.left; x < Rect.right; x++)
            {
                Count[x & 1]++;
            }
            Count[0] *= (Rect.bottom - Rect.top);
            Count[1] *= (Rect.bottom - Rect.top);
            for (y = Rect.top; y < Rect.bottom; y++)
            {
                for (x = Rect.left; x < Rect.right; x++)
                {
                    // ImgData is row-major, so pixel (x, y) sits at y * nWidth + x.
                    Sum[x & 1] += this.ImgData[y * this.nWidth + x];
                }
            }
            Sum[0] = Sum[0] / Count[0];
            Sum[1] = Sum[1] / Count[1];
            info.dwEvenAVG = Sum[0];
            info.dwOddAVG = Sum[1];
            for (y = Rect.top; y < Rect.bottom; y++)
            {
                for (x = Rect.left; x < Rect.right; x++)
                {
                    SV[x & 1] += Math.Pow((this.ImgData[y * this.nWidth + x] - Sum[x & 1]), 2);
                }
            }
            // Sample standard deviation per parity, dividing by count − 1.
            SV[0] = Math.Sqrt((SV[0] / (Count[0] - 1)));
            SV[1] = Math.Sqrt((SV[1] / (Count[1] - 1)));
            info.dwEvenSV = SV[0];
            info.dwOddSV = SV[1];
        }
        /*判断gate状态*/
        private int IsValidGate(ref ValueInfo info)
        {
            double dwSub = Math.Abs(info.dwEvenAVG - info.dwOddAVG);
            this.dwGateSubAve=dwSub+this.dwGateSubAve;
            // Strictly greater, so a difference equal to the threshold is not flagged.
            if (dwSub > this.dwGateValue)   
            {
                return 1;
            }
            return 0;
        }
        /*初始化*/
        private int Initialize(GateValueInfo info)
        {
            this.nWidth = info.nWidth;
            this.nHeight = info.nHeight;
            // Only these two sizes have a block layout. Any other size zeroes the dimensions and
            // returns 1, which the constructor reports.
            if ((3072 == this.nWidth) && (3072 == this.nHeight))
            {
                this.nGateIC = 6;
                this.nAfe = 24;
            }
            else if ((2304 == this.nWidth) && (2800 == this.nHeight))
            {
                this.nGateIC = 5;
                this.nAfe = 18;
            }
            else
            {
                this.nWidth = 0;
                this.nHeight = 0;
                return 1;                
            }

            this.nGateDataArray = new int[nTotal];
            int total = this.nGateIC * this.nAfe;
            //gate失效信息初始化,1为失效
            for (int i = 0; i < total; i++)
            {
                this.nGateDataArray[i] = 0;
            }
            this.nGateCount = 0;
            this.dwGateSubAve = 0;
            this.valueInfoList = new List<ValueInfo>();
            // Copies exactly nWidth × nHeight values, so info.ImgData must hold at least that
            // many.
            this.ImgData = new ushort[nWidth * nHeight];
            Array.Copy(info.ImgData, this.ImgData, this.ImgData.Length);
            Draw();
            return 0;
        }
    }
}
