// Stand-in for LiveCharts.Wpf 0.9 so the WPF app compiles where the real package can't be had; only the members the app uses.
// CartesianChart, Axis and LineSeries keep their properties and nothing is drawn. A chart hands
// its Series collection a ChartCore that reaches the chart's axes, and marks each axis in AxisX
// and AxisY with its orientation. RangeChangedCommand/PreviewRangeChangedCommand are run by user
// zooming or panning, which this stand-in never does.
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using LiveCharts.Charts;
using LiveCharts.Definitions.Charts;
using LiveCharts.Definitions.Series;

namespace LiveCharts.Wpf
{
    /// <summary>
    /// WPF chart types that only hold their settings as dependency properties for views to bind to.
    /// A CartesianChart makes one ChartCore in its constructor, whose axis lists are read from the
    /// chart's AxisX and AxisY at each access, so a collection set later is seen without rebuilding
    /// it. That core is taken back from a replaced SeriesCollection only while the collection still
    /// points at this chart's core. Every time an axes collection is set or changes, each Axis in
    /// it is marked X or Y again. Axis.Model is made once, on first use, and its View is that same
    /// Axis, so a range set through it lands in the Axis' MinValue and MaxValue.
    /// </summary>
    public class AxesCollection : ObservableCollection<Axis>
    {
    }

    public class Axis : FrameworkElement, IAxisView
    {
        private AxisCore model;

        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register(
            nameof(Title), typeof(string), typeof(Axis), new PropertyMetadata(null));

        public static readonly DependencyProperty LabelFormatterProperty = DependencyProperty.Register(
            nameof(LabelFormatter), typeof(Func<double, string>), typeof(Axis), new PropertyMetadata(null));

        public static readonly DependencyProperty MinValueProperty = DependencyProperty.Register(
            nameof(MinValue), typeof(double), typeof(Axis), new PropertyMetadata(double.NaN));

        public static readonly DependencyProperty MaxValueProperty = DependencyProperty.Register(
            nameof(MaxValue), typeof(double), typeof(Axis), new PropertyMetadata(double.NaN));

        public static readonly DependencyProperty PositionProperty = DependencyProperty.Register(
            nameof(Position), typeof(AxisPosition), typeof(Axis), new PropertyMetadata(AxisPosition.LeftBottom));

        public static readonly DependencyProperty RangeChangedCommandProperty = DependencyProperty.Register(
            nameof(RangeChangedCommand), typeof(ICommand), typeof(Axis), new PropertyMetadata(null));

        public static readonly DependencyProperty PreviewRangeChangedCommandProperty = DependencyProperty.Register(
            nameof(PreviewRangeChangedCommand), typeof(ICommand), typeof(Axis), new PropertyMetadata(null));

        public AxisCore Model => model ?? (model = new AxisCore(this));

        public AxisOrientation AxisOrientation { get; internal set; }

        public string Title
        {
            get => (string)GetValue(TitleProperty);
            set => SetValue(TitleProperty, value);
        }

        public Func<double, string> LabelFormatter
        {
            get => (Func<double, string>)GetValue(LabelFormatterProperty);
            set => SetValue(LabelFormatterProperty, value);
        }

        /// <summary>NaN means automatic.</summary>
        public double MinValue
        {
            get => (double)GetValue(MinValueProperty);
            set => SetValue(MinValueProperty, value);
        }

        /// <summary>NaN means automatic.</summary>
        public double MaxValue
        {
            get => (double)GetValue(MaxValueProperty);
            set => SetValue(MaxValueProperty, value);
        }

        public AxisPosition Position
        {
            get => (AxisPosition)GetValue(PositionProperty);
            set => SetValue(PositionProperty, value);
        }

        public ICommand RangeChangedCommand
        {
            get => (ICommand)GetValue(RangeChangedCommandProperty);
            set => SetValue(RangeChangedCommandProperty, value);
        }

        public ICommand PreviewRangeChangedCommand
        {
            get => (ICommand)GetValue(PreviewRangeChangedCommandProperty);
            set => SetValue(PreviewRangeChangedCommandProperty, value);
        }

        public void SetRange(double min, double max)
        {
            MinValue = min;
            MaxValue = max;
        }
    }

    public abstract class Series : FrameworkElement, ISeriesView
    {
        public static readonly DependencyProperty ValuesProperty = DependencyProperty.Register(
            nameof(Values), typeof(IChartValues), typeof(Series), new PropertyMetadata(null));

        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register(
            nameof(Title), typeof(string), typeof(Series), new PropertyMetadata(null));

        public static readonly DependencyProperty FillProperty = DependencyProperty.Register(
            nameof(Fill), typeof(Brush), typeof(Series), new PropertyMetadata(null));

        public static readonly DependencyProperty ScalesYAtProperty = DependencyProperty.Register(
            nameof(ScalesYAt), typeof(int), typeof(Series), new PropertyMetadata(0));

        public static readonly DependencyProperty PointGeometryProperty = DependencyProperty.Register(
            nameof(PointGeometry), typeof(Geometry), typeof(Series), new PropertyMetadata(null));

        public IChartValues Values
        {
            get => (IChartValues)GetValue(ValuesProperty);
            set => SetValue(ValuesProperty, value);
        }

        public string Title
        {
            get => (string)GetValue(TitleProperty);
            set => SetValue(TitleProperty, value);
        }

        public Brush Fill
        {
            get => (Brush)GetValue(FillProperty);
            set => SetValue(FillProperty, value);
        }

        public int ScalesYAt
        {
            get => (int)GetValue(ScalesYAtProperty);
            set => SetValue(ScalesYAtProperty, value);
        }

        public Geometry PointGeometry
        {
            get => (Geometry)GetValue(PointGeometryProperty);
            set => SetValue(PointGeometryProperty, value);
        }
    }

    public class LineSeries : Series
    {
    }

    public class CartesianChart : UserControl
    {
        private readonly ChartCore core;

        public static readonly DependencyProperty SeriesProperty = DependencyProperty.Register(
            nameof(Series), typeof(SeriesCollection), typeof(CartesianChart), new PropertyMetadata(null, OnSeriesChanged));

        public static readonly DependencyProperty AxisXProperty = DependencyProperty.Register(
            nameof(AxisX), typeof(AxesCollection), typeof(CartesianChart), new PropertyMetadata(null, OnAxesChanged));

        public static readonly DependencyProperty AxisYProperty = DependencyProperty.Register(
            nameof(AxisY), typeof(AxesCollection), typeof(CartesianChart), new PropertyMetadata(null, OnAxesChanged));

        public static readonly DependencyProperty DisableAnimationsProperty = DependencyProperty.Register(
            nameof(DisableAnimations), typeof(bool), typeof(CartesianChart), new PropertyMetadata(false));

        public static readonly DependencyProperty HoverableProperty = DependencyProperty.Register(
            nameof(Hoverable), typeof(bool), typeof(CartesianChart), new PropertyMetadata(true));

        public static readonly DependencyProperty DataTooltipProperty = DependencyProperty.Register(
            nameof(DataTooltip), typeof(UserControl), typeof(CartesianChart), new PropertyMetadata(null));

        public static readonly DependencyProperty ZoomProperty = DependencyProperty.Register(
            nameof(Zoom), typeof(ZoomingOptions), typeof(CartesianChart), new PropertyMetadata(ZoomingOptions.None));

        public static readonly DependencyProperty LegendLocationProperty = DependencyProperty.Register(
            nameof(LegendLocation), typeof(LegendLocation), typeof(CartesianChart), new PropertyMetadata(LegendLocation.None));

        public CartesianChart()
        {
            core = new ChartCore(() => AxisX ?? Enumerable.Empty<Axis>(), () => AxisY ?? Enumerable.Empty<Axis>());
            SetCurrentValue(AxisXProperty, new AxesCollection());
            SetCurrentValue(AxisYProperty, new AxesCollection());
        }

        public SeriesCollection Series
        {
            get => (SeriesCollection)GetValue(SeriesProperty);
            set => SetValue(SeriesProperty, value);
        }

        public AxesCollection AxisX
        {
            get => (AxesCollection)GetValue(AxisXProperty);
            set => SetValue(AxisXProperty, value);
        }

        public AxesCollection AxisY
        {
            get => (AxesCollection)GetValue(AxisYProperty);
            set => SetValue(AxisYProperty, value);
        }

        public bool DisableAnimations
        {
            get => (bool)GetValue(DisableAnimationsProperty);
            set => SetValue(DisableAnimationsProperty, value);
        }

        public bool Hoverable
        {
            get => (bool)GetValue(HoverableProperty);
            set => SetValue(HoverableProperty, value);
        }

        public UserControl DataTooltip
        {
            get => (UserControl)GetValue(DataTooltipProperty);
            set => SetValue(DataTooltipProperty, value);
        }

        public ZoomingOptions Zoom
        {
            get => (ZoomingOptions)GetValue(ZoomProperty);
            set => SetValue(ZoomProperty, value);
        }

        public LegendLocation LegendLocation
        {
            get => (LegendLocation)GetValue(LegendLocationProperty);
            set => SetValue(LegendLocationProperty, value);
        }

        private static void OnSeriesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var chart = (CartesianChart)d;
            if (e.OldValue is SeriesCollection oldSeries && oldSeries.Chart == chart.core)
            {
                oldSeries.Chart = null;
            }

            if (e.NewValue is SeriesCollection newSeries)
            {
                newSeries.Chart = chart.core;
            }
        }

        private static void OnAxesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var chart = (CartesianChart)d;
            var orientation = e.Property == AxisXProperty ? AxisOrientation.X : AxisOrientation.Y;

            if (e.OldValue is AxesCollection oldAxes)
            {
                oldAxes.CollectionChanged -= orientation == AxisOrientation.X ? chart.OnAxisXCollectionChanged : chart.OnAxisYCollectionChanged;
            }

            if (e.NewValue is AxesCollection newAxes)
            {
                newAxes.CollectionChanged += orientation == AxisOrientation.X ? chart.OnAxisXCollectionChanged : chart.OnAxisYCollectionChanged;
                SetOrientation(newAxes, orientation);
            }
        }

        private void OnAxisXCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            SetOrientation((AxesCollection)sender, AxisOrientation.X);
        }

        private void OnAxisYCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            SetOrientation((AxesCollection)sender, AxisOrientation.Y);
        }

        private static void SetOrientation(AxesCollection axes, AxisOrientation orientation)
        {
            foreach (var axis in axes)
            {
                axis.AxisOrientation = orientation;
            }
        }
    }
}
