// Stand-in for the chart elements of System.Windows.Forms.DataVisualization.Charting (MS Chart):
// ChartArea, Axis, Series and their collections, with only the members the EMU application sets.
using System.Collections.ObjectModel;
using System.Linq;

namespace System.Windows.Forms.DataVisualization.Charting
{
    public enum ChartValueType { Auto, DateTime }

    public enum AxisType { Primary, Secondary }

    public abstract class ChartNamedElement
    {
        public string Name { get; set; }
    }

    public class ChartNamedElementCollection<T> : Collection<T> where T : ChartNamedElement
    {
        public T this[string name]
        {
            get
            {
                T item = this.FirstOrDefault(x => x.Name == name);
                if (item == null)
                    throw new ArgumentException("No chart element named '" + name + "'");
                return item;
            }
        }
    }

    public class ChartAreaCollection : ChartNamedElementCollection<ChartArea>
    {
    }

    public class SeriesCollection : ChartNamedElementCollection<Series>
    {
    }

    public class LabelStyle
    {
        public string Format { get; set; } = "";
    }

    public class Axis
    {
        // NaN means automatic (the data's range), as in MS Chart.
        public double Minimum { get; set; } = double.NaN;
        public double Maximum { get; set; } = double.NaN;
        // 0 means automatic.
        public double Interval { get; set; }
        public string Title { get; set; } = "";
        public LabelStyle LabelStyle { get; set; } = new LabelStyle();

        // The zoomed view (MSChartExtension); NaN when not zoomed.
        internal double ViewMinimum = double.NaN;
        internal double ViewMaximum = double.NaN;
    }

    public class ChartArea : ChartNamedElement
    {
        public ChartArea(string name)
        {
            Name = name;
        }

        public Axis AxisX { get; } = new Axis();
        public Axis AxisY { get; } = new Axis();
        public Axis AxisY2 { get; } = new Axis();
    }

    public class DataPoint
    {
    }

    public class Series : ChartNamedElement
    {
        public Series(string name)
        {
            Name = name;
        }

        public AxisType YAxisType { get; set; } = AxisType.Primary;
        public string XValueMember { get; set; } = "";
        public ChartValueType XValueType { get; set; } = ChartValueType.Auto;
        public string YValueMembers { get; set; } = "";
        public bool Enabled { get; set; } = true;
        // The chart draws its bound DataSource; the points are only cleared
        public Collection<DataPoint> Points { get; } = new Collection<DataPoint>();
    }
}
