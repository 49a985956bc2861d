// Stand-in for MSChartExtension (zoom and pan for MS Chart): a mouse drag zooms the X axis, the cursor
// position in axis values goes to the callbacks, Unzoom restores the view.
using System.Drawing;

namespace System.Windows.Forms.DataVisualization.Charting
{
    public static class MSChartExtension
    {
        public delegate void CursorPositionChanged(double x, double y);

        /// <summary>
        /// Unlike the library, this stub adds no context menu, panning or Y-axis zoom; a left drag
        /// only zooms the X axis.
        /// </summary>
        public static void EnableZoomAndPanControls(this Chart chart, CursorPositionChanged selectionChanged, CursorPositionChanged cursorMoved)
        {
            bool dragging = false;
            int startX = 0;

            chart.MouseDown += (sender, e) =>
            {
                if (e.Button == MouseButtons.Left && chart.PlotRectangle.Contains(e.Location))
                {
                    dragging = true;
                    startX = e.X;
                }
            };
            chart.MouseMove += (sender, e) =>
            {
                Rectangle plot = chart.PlotRectangle;
                if (plot.Contains(e.Location))
                    cursorMoved?.Invoke(chart.XValueAt(e.X), chart.YValueAt(e.Y));
                if (dragging)
                {
                    int x = Math.Max(plot.Left, Math.Min(plot.Right, e.X));
                    chart.Selection = Rectangle.FromLTRB(Math.Min(startX, x), plot.Top, Math.Max(startX, x), plot.Bottom);
                    chart.Invalidate();
                }
            };
            chart.MouseUp += (sender, e) =>
            {
                if (!dragging)
                    return;
                dragging = false;
                Rectangle selection = chart.Selection;
                chart.Selection = Rectangle.Empty;
                if (selection.Width > 3 && chart.ChartAreas.Count > 0)
                {
                    Axis axis = chart.ChartAreas[0].AxisX;
                    axis.ViewMinimum = chart.XValueAt(selection.Left);
                    axis.ViewMaximum = chart.XValueAt(selection.Right);
                }
                if (chart.PlotRectangle.Contains(e.Location))
                    selectionChanged?.Invoke(chart.XValueAt(e.X), chart.YValueAt(e.Y));
                chart.Invalidate();
            };
        }

        public static void Unzoom(this Chart chart)
        {
            foreach (ChartArea area in chart.ChartAreas)
            {
                area.AxisX.ViewMinimum = double.NaN;
                area.AxisX.ViewMaximum = double.NaN;
            }
            chart.Invalidate();
        }
    }
}
