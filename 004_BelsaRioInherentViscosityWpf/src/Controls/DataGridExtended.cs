/*
 * Adds a bindable SelectedItemsList dependency property to a DataGrid and keeps it filled with a
 * snapshot of the grid's selected items. The constructor hooks SelectionChanged, and the handler
 * replaces the list on each change. Data flows from the grid to the property only: the metadata
 * registers no change callback, so assigning SelectedItemsList does not alter the grid's
 * selection.
 */
using System.Collections;
using System.Windows;
using System.Windows.Controls;

namespace BelsaRio.InherentViscosity.Wpf.Controls
{
    /// <summary>
    /// Source: https://social.msdn.microsoft.com/Forums/vstudio/en-US/68cf736f-5a48-4a7b-aeb8-dfa5a3563658/how-to-bind-and-get-the-collection-of-selceteditems-in-multiselect-datatgrid-in-wpf?forum=wpf
    /// </summary>
    [TemplatePart(Name = "PART_ItemsHolder", Type = typeof(DataGrid))]
    public class DataGridExtended : DataGrid
    {
        /// <summary>
        /// Defaults to null until the first selection change.
        /// </summary>
        public static readonly DependencyProperty SelectedItemsListProperty = DependencyProperty.Register("SelectedItemsList", typeof(IList), typeof(DataGridExtended), new PropertyMetadata(null));

        public DataGridExtended()
        {
            this.SelectionChanged += new SelectionChangedEventHandler(DataGridExtended_SelectionChanged);
        }

        private void DataGridExtended_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Runs on every selection change. It passes a new list with the selected items, so the
            // bound property changes each time.
            SelectedItemsList = new ArrayList(this.SelectedItems);
        }

        public IList SelectedItemsList
        {
            get { return (IList)GetValue(SelectedItemsListProperty); }
            set { SetValue(SelectedItemsListProperty, value); }
        }
    }
}
