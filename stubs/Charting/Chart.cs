// Stand-in for System.Windows.Forms.DataVisualization.Charting.Chart (MS Chart; Mono's build throws
// NotImplementedException once a chart area is added). A plain control that keeps what the code sets and
// draws each enabled series of the bound DataTable as a line over the first chart area's axes.
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Globalization;

namespace System.Windows.Forms.DataVisualization.Charting
{
    /// <summary>
    /// Unlike MS Chart, which draws every chart area and shows a legend only when one is added to
    /// Legends, this control draws only ChartAreas[0] and puts all enabled series on it. It always
    /// writes the series names across the top as a legend.
    /// </summary>
    public class Chart : Control
    {
        /// <summary>
        /// Series colours come from this fixed list by series index, and disabled series still use
        /// up their slot. MS Chart instead takes colours from its Palette setting.
        /// </summary>
        private static readonly Color[] Palette =
        {
            Color.RoyalBlue, Color.OrangeRed, Color.ForestGreen, Color.DarkOrchid, Color.DarkGoldenrod, Color.Teal, Color.Crimson
        };
        private static readonly double[] TimeSteps =   // seconds
        {
            1, 2, 5, 10, 15, 30, 60, 120, 300, 600, 900, 1800, 3600, 7200, 10800, 21600, 43200, 86400, 172800, 604800
        };

        private object dataSource;

        public Chart()
        {
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer |
                     ControlStyles.ResizeRedraw | ControlStyles.UserPaint, true);
            BackColor = Color.White;
        }

        public object DataSource
        {
            get { return dataSource; }
            set { dataSource = value; Invalidate(); }
        }

        public ChartAreaCollection ChartAreas { get; } = new ChartAreaCollection();

        public SeriesCollection Series { get; } = new SeriesCollection();

        // Set by each paint and read by MSChartExtension: the plot rectangle and the ranges drawn in it.
        internal Rectangle PlotRectangle { get; private set; }
        internal Rectangle Selection { get; set; }
        private double XMin, XMax, YMin, YMax;

        internal double XValueAt(int px)
        {
            return XMin + (px - PlotRectangle.Left) * (XMax - XMin) / Math.Max(1, PlotRectangle.Width);
        }

        internal double YValueAt(int py)
        {
            return YMin + (PlotRectangle.Bottom - py) * (YMax - YMin) / Math.Max(1, PlotRectangle.Height);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (ChartAreas.Count == 0)
                return;
            Graphics g = e.Graphics;
            ChartArea area = ChartAreas[0];
            Font font = Font;
            int fh = font.Height;

            // the lines to draw: x and y values of each enabled series
            var lines = new List<(Series series, Color color, double[] x, double[] y)>();
            for (int i = 0; i < Series.Count; i++)
            {
                Series s = Series[i];
                if (!s.Enabled)
                    continue;
                GetValues(s, out double[] xs, out double[] ys);
                lines.Add((s, Palette[i % Palette.Length], xs, ys));
            }
            bool secondary = lines.Exists(l => l.series.YAxisType == AxisType.Secondary);
            bool dates = lines.Exists(l => l.series.XValueType == ChartValueType.DateTime);

            int left = 2 * fh + 40, right = secondary ? 2 * fh + 40 : 36, top = fh + 12, bottom = 2 * fh + 10;
            Rectangle plot = new Rectangle(left, top, ClientSize.Width - left - right, ClientSize.Height - top - bottom);
            if (plot.Width < 20 || plot.Height < 20)
                return;

            Range(area.AxisX, lines.ConvertAll(l => l.x), out double x0, out double x1);
            Range(area.AxisY, lines.FindAll(l => l.series.YAxisType == AxisType.Primary).ConvertAll(l => l.y), out double y0, out double y1);
            Range(area.AxisY2, lines.FindAll(l => l.series.YAxisType == AxisType.Secondary).ConvertAll(l => l.y), out double z0, out double z1);
            PlotRectangle = plot;
            XMin = x0; XMax = x1; YMin = y0; YMax = y1;

            using (var gridPen = new Pen(Color.Gainsboro))
            using (var textBrush = new SolidBrush(ForeColor))
            {
                var far = new StringFormat { Alignment = StringAlignment.Far, LineAlignment = StringAlignment.Center };
                var near = new StringFormat { Alignment = StringAlignment.Near, LineAlignment = StringAlignment.Center };
                var center = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Near };

                foreach (double v in Ticks(area.AxisX, x0, x1, plot.Width / 100, dates))
                {
                    float px = (float)(plot.Left + (v - x0) * plot.Width / (x1 - x0));
                    g.DrawLine(gridPen, px, plot.Top, px, plot.Bottom);
                    g.DrawString(Label(area.AxisX, v, dates), font, textBrush, px, plot.Bottom + 3, center);
                }
                foreach (double v in Ticks(area.AxisY, y0, y1, plot.Height / 40, false))
                {
                    float py = (float)(plot.Bottom - (v - y0) * plot.Height / (y1 - y0));
                    g.DrawLine(gridPen, plot.Left, py, plot.Right, py);
                    g.DrawString(Label(area.AxisY, v, false), font, textBrush, plot.Left - 3, py, far);
                }
                if (secondary)
                {
                    foreach (double v in Ticks(area.AxisY2, z0, z1, plot.Height / 40, false))
                    {
                        float py = (float)(plot.Bottom - (v - z0) * plot.Height / (z1 - z0));
                        g.DrawLine(Pens.Gray, plot.Right, py, plot.Right + 4, py);
                        g.DrawString(Label(area.AxisY2, v, false), font, textBrush, plot.Right + 6, py, near);
                    }
                }
                g.DrawRectangle(Pens.Gray, plot);

                // axis titles
                g.DrawString(area.AxisX.Title, font, textBrush, plot.Left + plot.Width / 2, plot.Bottom + fh + 5, center);
                DrawVertical(g, area.AxisY.Title, font, textBrush, 2, plot);
                if (secondary)
                    DrawVertical(g, area.AxisY2.Title, font, textBrush, ClientSize.Width - fh - 2, plot);

                // legend: the series names across the top
                float lx = plot.Left;
                foreach (var l in lines)
                {
                    using (var pen = new Pen(l.color, 2))
                        g.DrawLine(pen, lx, 4 + fh / 2, lx + 20, 4 + fh / 2);
                    g.DrawString(l.series.Name, font, textBrush, lx + 24, 4);
                    lx += 34 + g.MeasureString(l.series.Name, font).Width;
                }
            }

            // the lines
            g.SetClip(plot);
            foreach (var l in lines)
            {
                bool sec = l.series.YAxisType == AxisType.Secondary;
                double b0 = sec ? z0 : y0, b1 = sec ? z1 : y1;
                var run = new List<PointF>();
                using (var pen = new Pen(l.color, 1.5f))
                {
                    for (int i = 0; i <= l.x.Length; i++)
                    {
                        bool ok = i < l.x.Length && !double.IsNaN(l.x[i]) && !double.IsNaN(l.y[i]);
                        if (ok)
                        {
                            double px = plot.Left + (l.x[i] - x0) * plot.Width / (x1 - x0);
                            double py = plot.Bottom - (l.y[i] - b0) * plot.Height / (b1 - b0);
                            run.Add(new PointF((float)Math.Max(-1e5, Math.Min(1e5, px)), (float)Math.Max(-1e5, Math.Min(1e5, py))));
                            continue;
                        }
                        if (run.Count > 1)
                            g.DrawLines(pen, run.ToArray());
                        else if (run.Count == 1)
                            g.DrawRectangle(pen, run[0].X - 1, run[0].Y - 1, 2, 2);
                        run.Clear();
                    }
                }
            }
            if (!Selection.IsEmpty)
            {
                using (var brush = new SolidBrush(Color.FromArgb(60, Color.SteelBlue)))
                    g.FillRectangle(brush, Selection);
            }
            g.ResetClip();
        }

        // The x and y values of a series from the bound DataTable (XValueMember / YValueMembers)
        private void GetValues(Series s, out double[] xs, out double[] ys)
        {
            DataTable table = dataSource as DataTable;
            DataColumn xc = table?.Columns[s.XValueMember ?? ""];
            DataColumn yc = table?.Columns[s.YValueMembers ?? ""];
            int n = yc == null ? 0 : table.Rows.Count;
            xs = new double[n];
            ys = new double[n];
            for (int i = 0; i < n; i++)
            {
                DataRow row = table.Rows[i];
                xs[i] = xc == null ? i + 1 : ToDouble(row[xc]);
                ys[i] = ToDouble(row[yc]);
            }
        }

        private static double ToDouble(object v)
        {
            if (v is DateTime d)
                return d.ToOADate();
            if (v == null || v is DBNull)
                return double.NaN;
            try
            {
                return Convert.ToDouble(v, CultureInfo.InvariantCulture);
            }
            catch (FormatException)
            {
                return double.NaN;
            }
        }

        // The range shown on an axis: the zoomed view, else Minimum/Maximum, else the data's range.
        private static void Range(Axis axis, List<double[]> data, out double min, out double max)
        {
            min = axis.Minimum;
            max = axis.Maximum;
            if (double.IsNaN(min) || double.IsNaN(max))
            {
                double dmin = double.MaxValue, dmax = double.MinValue;
                foreach (double[] values in data)
                    foreach (double v in values)
                        if (!double.IsNaN(v))
                        {
                            dmin = Math.Min(dmin, v);
                            dmax = Math.Max(dmax, v);
                        }
                if (dmin > dmax)
                {
                    dmin = 0;
                    dmax = 1;
                }
                if (double.IsNaN(min))
                    min = dmin;
                if (double.IsNaN(max))
                    max = dmax;
            }
            if (!double.IsNaN(axis.ViewMinimum))
            {
                min = axis.ViewMinimum;
                max = axis.ViewMaximum;
            }
            if (max <= min)
                max = min + 1;
        }

        private static List<double> Ticks(Axis axis, double min, double max, int count, bool dates)
        {
            double step = axis.Interval;
            if (step <= 0)
            {
                double raw = (max - min) / Math.Max(2, count);
                if (dates)
                {
                    step = TimeSteps[TimeSteps.Length - 1] / 86400;
                    foreach (double t in TimeSteps)
                        if (t / 86400 >= raw)
                        {
                            step = t / 86400;
                            break;
                        }
                }
                else
                {
                    double mag = Math.Pow(10, Math.Floor(Math.Log10(raw)));
                    step = raw <= mag ? mag : raw <= 2 * mag ? 2 * mag : raw <= 5 * mag ? 5 * mag : 10 * mag;
                }
            }
            double origin = axis.Interval > 0 && !double.IsNaN(axis.Minimum) ? axis.Minimum : 0;
            var ticks = new List<double>();
            for (double v = origin + Math.Ceiling((min - origin) / step - 1e-9) * step; v <= max + step * 1e-9 && ticks.Count < 100; v += step)
                ticks.Add(v);
            return ticks;
        }

        private static string Label(Axis axis, double v, bool dates)
        {
            string format = axis.LabelStyle.Format;
            if (dates)
                return DateTime.FromOADate(v).ToString(string.IsNullOrEmpty(format) ? "HH:mm" : format);
            return Math.Round(v, 10).ToString(string.IsNullOrEmpty(format) ? "G6" : format);
        }

        private static void DrawVertical(Graphics g, string text, Font font, Brush brush, float x, Rectangle plot)
        {
            if (string.IsNullOrEmpty(text))
                return;
            var state = g.Save();
            g.TranslateTransform(x, plot.Top + plot.Height / 2);
            g.RotateTransform(-90);
            g.DrawString(text, font, brush, 0, 0, new StringFormat { Alignment = StringAlignment.Center });
            g.Restore(state);
        }
    }
}
