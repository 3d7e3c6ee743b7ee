// Stand-in for Telerik UI for Xamarin's chart (served by no registry): a plain renderer stand-in that holds the chart's
// parts and data, so the host can say how many points the series has and the last one.
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using Xamarin.Forms;

namespace Telerik.XamarinForms.Chart
{
    public class RadCartesianChart : View
    {
        public CartesianAxis HorizontalAxis { get; set; }
        public CartesianAxis VerticalAxis { get; set; }
        public ObservableCollection<CartesianSeries> Series { get; } = new ObservableCollection<CartesianSeries>();
        public CartesianChartGrid Grid { get; set; }
        public ObservableCollection<ChartBehavior> ChartBehaviors { get; } = new ObservableCollection<ChartBehavior>();

        public RadCartesianChart()
        {
            Series.CollectionChanged += (sender, e) =>
            {
                foreach (CartesianSeries series in e.NewItems ?? new CartesianSeries[0])
                {
                    series.Parent = this;
                }
            };
        }

        public override IEnumerable<Element> LogicalChildren => Series;

        // "chart: N points, last (x, y)" for the first series.
        public string Describe()
        {
            var series = Series.FirstOrDefault();
            // Only the first series is described; an item that lacks the named property gives
            // null, which prints as an empty value.
            var points = series?.ItemsSource?.Cast<object>().ToList() ?? new List<object>();
            if (points.Count == 0)
            {
                return "chart: 0 points";
            }
            var last = points[points.Count - 1];
            return string.Format(CultureInfo.InvariantCulture, "chart: {0} points, last ({1:0.###}, {2:0.###})", points.Count,
                Read(last, series.XPropertyName), Read(last, series.YPropertyName));
        }

        static object Read(object item, string propertyName)
        {
            return item.GetType().GetProperty(propertyName)?.GetValue(item);
        }
    }

    public abstract class CartesianAxis
    {
        public Color LineColor { get; set; }
        public Color LabelTextColor { get; set; }
        public AxisLabelFitMode LabelFitMode { get; set; }
    }

    public class NumericalAxis : CartesianAxis
    {
        public string LabelFormat { get; set; }
        public double MajorStep { get; set; }
    }

    public class CategoricalAxis : CartesianAxis
    {
        public bool ShowLabels { get; set; } = true;
    }

    public enum AxisLabelFitMode
    {
        None,
        MultiLine
    }

    public abstract class CartesianSeries : Element
    {
        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(CartesianSeries), null);

        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public Color Stroke { get; set; }

        internal abstract string XPropertyName { get; }
        internal abstract string YPropertyName { get; }
    }

    public class ScatterLineSeries : CartesianSeries
    {
        /// <summary>
        /// Here the bindings are plain property names that Describe reads by reflection, unlike
        /// Telerik UI for Xamarin, where XValueBinding and YValueBinding take DataPointBinding
        /// objects such as PropertyNameDataPointBinding.
        /// </summary>
        public string XValueBinding { get; set; }
        public string YValueBinding { get; set; }
        internal override string XPropertyName => XValueBinding;
        internal override string YPropertyName => YValueBinding;
    }

    public class SplineSeries : CartesianSeries
    {
        public string CategoryBinding { get; set; }
        public string ValueBinding { get; set; }
        internal override string XPropertyName => CategoryBinding;
        internal override string YPropertyName => ValueBinding;
    }

    public class CartesianChartGrid
    {
        public GridLineVisibility StripLinesVisibility { get; set; }
        public GridLineVisibility MajorLinesVisibility { get; set; }
        public Color MajorLineColor { get; set; }
        public double MajorLineThickness { get; set; }
    }

    public enum GridLineVisibility
    {
        None,
        X,
        Y
    }

    public abstract class ChartBehavior
    {
    }

    public class ChartPanAndZoomBehavior : ChartBehavior
    {
        public ChartPanZoomMode ZoomMode { get; set; }
        public ChartPanZoomMode PanMode { get; set; }
        public bool HandleDoubleTap { get; set; }
    }

    public enum ChartPanZoomMode
    {
        None,
        Horizontal
    }
}
