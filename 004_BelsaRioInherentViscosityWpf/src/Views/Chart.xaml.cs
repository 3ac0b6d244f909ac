/*
 * Chart user control that exposes two boolean flags as dependency properties, both defaulting to
 * false. The constructor binds each flag two-way to the property of the same name on the control's
 * DataContext. This lets the view model set whether the chart is historical or maintenance, and
 * lets changes made on the control flow back to it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace BelsaRio.InherentViscosity.Wpf.Views
{
	/// <summary>
	/// Interaction logic for Chart.xaml
	/// </summary>
	public partial class Chart : UserControl
	{
		public static readonly DependencyProperty IsHistoricalChartProperty = DependencyProperty.Register(
			nameof(IsHistoricalChart),
			typeof(bool),
			typeof(Chart),
			new PropertyMetadata(false));

		public bool IsHistoricalChart
		{
			get
			{
				return (bool)GetValue(IsHistoricalChartProperty);
			}
			set
			{
				SetValue(IsHistoricalChartProperty, value);
			}
		}

		public static readonly DependencyProperty IsMaintenanceChartProperty = DependencyProperty.Register(
			nameof(IsMaintenanceChart),
			typeof(bool),
			typeof(Chart),
			new PropertyMetadata(false));

		public bool IsMaintenanceChart
		{
			get
			{
				return (bool)GetValue(IsMaintenanceChartProperty);
			}
			set
			{
				SetValue(IsMaintenanceChartProperty, value);
			}
		}

		#region init
		public Chart()
		{
			InitializeComponent();

			// The binding has no source, so it resolves against the inherited DataContext. If that
			// property is missing, the flag stays false.
			SetBinding(IsMaintenanceChartProperty, new Binding()
			{
				Path = new PropertyPath(nameof(IsMaintenanceChart)),
				Mode = BindingMode.TwoWay
			});

			SetBinding(IsHistoricalChartProperty, new Binding()
			{
				Path = new PropertyPath(nameof(IsHistoricalChart)),
				Mode = BindingMode.TwoWay
			});
		}
		#endregion
	}
}
