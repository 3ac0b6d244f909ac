// Stand-in for LiveCharts 0.9 (the LiveCharts core package) so the WPF app compiles where the real package can't be had; only the members the app uses.
// The collections work as collections; nothing is drawn. SeriesCollection.Chart is set when the
// collection is given to a CartesianChart, and its AxisX/AxisY reach that chart's Axis objects, so
// setting View.MinValue/MaxValue or calling View.SetRange changes the Axis' MinValue/MaxValue.
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using LiveCharts.Charts;
using LiveCharts.Definitions.Charts;
using LiveCharts.Definitions.Series;

namespace LiveCharts
{
    public enum AxisOrientation
    {
        X,
        Y
    }

    public enum AxisPosition
    {
        LeftBottom,
        RightTop
    }

    public enum ZoomingOptions
    {
        None,
        Xy
    }

    public enum LegendLocation
    {
        None,
        Top
    }

    public interface IChartValues : IList, INotifyPropertyChanged
    {
    }

    public class ChartValues<T> : ObservableCollection<T>, IChartValues
    {
    }

    public class SeriesCollection : ObservableCollection<ISeriesView>
    {
        /// <summary>The chart this collection is shown in; null until a chart shows it.</summary>
        public ChartCore Chart { get; set; }

        public void AddRange(IEnumerable<ISeriesView> items)
        {
            foreach (var item in items)
            {
                Add(item);
            }
        }
    }

    public class AxisCore
    {
        public AxisCore(IAxisView view)
        {
            View = view;
        }

        public IAxisView View { get; }
    }
}

namespace LiveCharts.Charts
{
    public class ChartCore
    {
        private readonly System.Func<IEnumerable<IAxisView>> axisX;
        private readonly System.Func<IEnumerable<IAxisView>> axisY;

        public ChartCore(System.Func<IEnumerable<IAxisView>> axisX, System.Func<IEnumerable<IAxisView>> axisY)
        {
            this.axisX = axisX;
            this.axisY = axisY;
        }

        public List<AxisCore> AxisX => axisX().Select(x => x.Model).ToList();

        public List<AxisCore> AxisY => axisY().Select(x => x.Model).ToList();
    }
}

namespace LiveCharts.Definitions.Charts
{
    public interface IAxisView
    {
        AxisCore Model { get; }

        double MinValue { get; set; }

        double MaxValue { get; set; }

        void SetRange(double min, double max);
    }
}

namespace LiveCharts.Definitions.Series
{
    public interface ISeriesView
    {
    }
}

namespace LiveCharts.Defaults
{
    public class ObservableValue : INotifyPropertyChanged
    {
        private double value;

        public ObservableValue(double value)
        {
            this.value = value;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public double Value
        {
            get => value;
            set
            {
                this.value = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Value)));
            }
        }
    }
}

namespace LiveCharts.Events
{
    public class RangeChangedEventArgs
    {
        /// <summary>The axis whose range changed (a LiveCharts.Wpf.Axis).</summary>
        public object Axis { get; set; }
    }

    public class PreviewRangeChangedEventArgs : RangeChangedEventArgs
    {
        public bool Cancel { get; set; }
    }
}
