using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using System.Windows.Forms.DataVisualization.Charting;

namespace ItemTest
{
    public class UniqueTagPlot : Form
    {
        private const int TOOLTIP_DOWN_OFFSET = 15;
        private const int X_THRESHOLD = 5;
        private const int Y_THRESHOLD = 5;
        private const string UNIQUE_TAGS = "Unique Tags";

        private Point? prevPosition;
        private ToolTip tooltip = new ToolTip();
        private object plotLock = new object();
        
        public UniqueTagPlot()
        {
            InitializeComponent();
            plotDisplay.Series[UNIQUE_TAGS].Points.AddXY(0, 0);
            plotDisplay.Refresh();
        }

        internal void Add(int readCount, long elapsed_time)
        {
            double seconds = elapsed_time / 1000.0;
            lock (plotLock)
            {
                if (!plotDisplay.IsDisposed)
                {
                    plotDisplay.Series[UNIQUE_TAGS].Points.AddXY(seconds, readCount);

                    // Set axis.
                    plotDisplay.ChartAreas[UNIQUE_TAGS].AxisX.Maximum = seconds;
                    plotDisplay.Refresh();
                }
            }
        }

        #region Mouse Events

        private void plotDisplay_MouseMove(object sender, MouseEventArgs e)
        {
            Point pos = e.Location;
            if (prevPosition.HasValue && pos == prevPosition.Value)
                return;
            
            lock (plotLock)
            {
                plotDisplay.ChartAreas[UNIQUE_TAGS].CursorX.SetCursorPixelPosition(pos, true);
                plotDisplay.ChartAreas[UNIQUE_TAGS].CursorY.SetCursorPixelPosition(pos, true);
                plotDisplay.Refresh();
            }

            tooltip.RemoveAll();
            
            prevPosition = pos;
            HitTestResult[] results;
            lock(plotLock)
            {
                results = plotDisplay.HitTest(pos.X, pos.Y, false, ChartElementType.DataPoint);
            }

            generateToolTip(results, pos);
        }

        #endregion

        #region Helpers

        private void generateToolTip(HitTestResult[] results, Point pos)
        {
            foreach (var result in results)
            {
                if (result.ChartElementType == ChartElementType.DataPoint)
                {
                    DataPoint point = result.Object as DataPoint;
                    if (point == null)
                        continue;

                    double pointXPixel = result.ChartArea.AxisX.ValueToPixelPosition(point.XValue);
                    double pointYPixel = result.ChartArea.AxisY.ValueToPixelPosition(point.YValues[0]);
                    if (Math.Abs(pos.X - pointXPixel) < X_THRESHOLD &&
                        Math.Abs(pos.Y - pointYPixel) < Y_THRESHOLD)
                    {
                        DataPoint maxYValue = plotDisplay.Series[UNIQUE_TAGS].Points.FindMaxByValue("Y1", 0);
                        double percentMax = maxYValue.YValues[0] == 0 ? 0 : point.YValues[0] / maxYValue.YValues[0] * 100;
                        tooltip.Show("Time: " + point.XValue + " seconds, Tags Read: " + point.YValues[0] + " (" + percentMax.ToString("F2") + "%)",
                            this.plotDisplay, pos.X, pos.Y - TOOLTIP_DOWN_OFFSET);
                    }
                }
            }
        }

        private void UniqueTagPlot_Load(object sender, EventArgs e)
        {
            Screen current = Screen.FromPoint(Location);
            Location = new Point(current.WorkingArea.Right - Width, current.WorkingArea.Bottom - Height);
        }

        private void UniqueTagPlot_ResizeBegin(object sender, EventArgs e)
        {
            SuspendLayout();
        }

        private void UniqueTagPlot_ResizeEnd(object sender, EventArgs e)
        {
            ResumeLayout(true);
        }

        #endregion

        #region Form Methods

        private IContainer components = null;
        private Chart plotDisplay;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            if (disposing)
            {
                tooltip.Dispose();
            }
            base.Dispose(disposing);
        }
        private void InitializeComponent()
        {
            var chartArea1 = new ChartArea();
            var series1 = new Series();
            var title1 = new Title();
            var resources = new ComponentResourceManager(typeof(UniqueTagPlot));
            this.plotDisplay = new Chart();
            ((System.ComponentModel.ISupportInitialize)(this.plotDisplay)).BeginInit();
            this.SuspendLayout();
            // 
            // plotDisplay
            // 
            this.plotDisplay.Anchor = ((AnchorStyles)((((AnchorStyles.Top | AnchorStyles.Bottom)
            | AnchorStyles.Left)
            | AnchorStyles.Right)));
            chartArea1.AxisX.IsLabelAutoFit = false;
            chartArea1.AxisX.MajorGrid.Interval = 0;
            chartArea1.AxisX.MajorTickMark.Interval = 0;
            chartArea1.AxisX.Minimum = 0;
            chartArea1.AxisX.ScaleBreakStyle.StartFromZero = StartFromZero.Yes;
            chartArea1.AxisX.ScrollBar.BackColor = Color.Silver;
            chartArea1.AxisX.ScrollBar.ButtonColor = Color.Maroon;
            chartArea1.AxisX.ScrollBar.ButtonStyle = ScrollBarButtonStyles.SmallScroll;
            chartArea1.AxisX.ScrollBar.Enabled = false;
            chartArea1.AxisX.ScrollBar.LineColor = Color.Maroon;
            chartArea1.AxisX.ScrollBar.Size = 12D;
            chartArea1.AxisX.Title = "Time (in seconds)";
            chartArea1.AxisX2.Enabled = AxisEnabled.False;
            chartArea1.AxisY.MajorGrid.Interval = 0;
            chartArea1.AxisY.Minimum = 0;
            chartArea1.AxisY.Title = "# of Unique Tag Reads";
            chartArea1.AxisY2.Enabled = AxisEnabled.False;
            chartArea1.BackColor = Color.FromArgb(((int)(((byte)(94)))), ((int)(((byte)(106)))), ((int)(((byte)(113)))));
            chartArea1.BackSecondaryColor = Color.White;
            chartArea1.BorderWidth = 3;
            chartArea1.CursorX.Interval = 0.05D;
            chartArea1.CursorX.LineColor = Color.Black;
            chartArea1.CursorX.LineDashStyle = ChartDashStyle.Dash;
            chartArea1.CursorY.Interval = 0.05D;
            chartArea1.CursorY.LineColor = Color.Black;
            chartArea1.CursorY.LineDashStyle = ChartDashStyle.Dash;
            chartArea1.Name = UNIQUE_TAGS;
            this.plotDisplay.ChartAreas.Add(chartArea1);
            this.plotDisplay.Cursor = Cursors.Default;
            this.plotDisplay.Location = new System.Drawing.Point(12, 12);
            this.plotDisplay.Name = "plotDisplay";
            series1.BorderWidth = 3;
            series1.ChartArea = UNIQUE_TAGS;
            series1.ChartType = SeriesChartType.FastLine;
            series1.Color = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(30)))), ((int)(((byte)(50)))));
            series1.IsValueShownAsLabel = true;
            series1.Name = UNIQUE_TAGS;
            series1.XValueType = ChartValueType.Single;
            series1.YValueType = ChartValueType.Int32;
            this.plotDisplay.Series.Add(series1);
            this.plotDisplay.Size = new System.Drawing.Size(811, 610);
            this.plotDisplay.TabIndex = 0;
            this.plotDisplay.Text = "chart1";
            title1.Font = new Font("Microsoft Sans Serif", 12F, FontStyle.Bold);
            title1.Name = "chartTitle";
            title1.Text = "Unique Tags Read";
            this.plotDisplay.Titles.Add(title1);
            this.plotDisplay.MouseMove +=
                new MouseEventHandler(this.plotDisplay_MouseMove);
            // 
            // UniqueTagPlot
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(835, 634);
            this.Controls.Add(this.plotDisplay);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "UniqueTagPlot";
            this.Text = "Unique Tags Plot";
            this.Load += new EventHandler(this.UniqueTagPlot_Load);
            this.ResizeBegin += new EventHandler(this.UniqueTagPlot_ResizeBegin);
            this.ResizeEnd += new EventHandler(this.UniqueTagPlot_ResizeEnd);
            ((System.ComponentModel.ISupportInitialize)(this.plotDisplay)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

    }
}
