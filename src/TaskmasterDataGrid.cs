/*
 * Holds the queue grid subclass and an attached behaviour for DataGrids. TaskmasterDataGrid
 * follows each Delete-command removal by refreshing its ItemsSource binding, asking the hosting
 * control's worker to recount, and clearing taskbar progress. DataGridBehavior's FillColumn hooks
 * the grid's Loaded event so column widths are adjusted once the columns exist.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shell;
using System.Windows.Threading;

namespace Melratra
{
    public class TaskmasterDataGrid : DataGrid
    {
        /// <summary>
        /// After the base removes the rows, this needs the grid's DataContext to be the
        /// TaskmasterControl and an ItemsSource binding to exist; otherwise the cast throws or
        /// GetBindingExpression returns null.
        /// </summary>
        protected override void OnExecutedDelete(ExecutedRoutedEventArgs e)
        {
            base.OnExecutedDelete(e);
            this.GetBindingExpression(DataGrid.ItemsSourceProperty).UpdateTarget();
            TaskmasterControl myControl = (TaskmasterControl)this.DataContext;
            myControl.BatchWorker.UpdateCounts();
            if (Melratra.Properties.Settings.Default.TaskbarDisplayEnabled && Window.GetWindow(this).TaskbarItemInfo != null)
                Window.GetWindow(this).TaskbarItemInfo.ProgressState = TaskbarItemProgressState.None;
        }
    }

    /// <summary>
    /// FillColumn="True" on a DataGrid makes its columns fill the grid's width: when no column is
    /// star-sized, the last one takes the room that is left.
    /// </summary>
    public static class DataGridBehavior
    {
        public static readonly DependencyProperty FillColumnProperty =
            DependencyProperty.RegisterAttached("FillColumn", typeof(bool), typeof(DataGridBehavior),
            new PropertyMetadata(false, OnFillColumnChanged));

        public static bool GetFillColumn(DependencyObject obj)
        {
            return (bool)obj.GetValue(FillColumnProperty);
        }

        public static void SetFillColumn(DependencyObject obj, bool value)
        {
            obj.SetValue(FillColumnProperty, value);
        }

        private static void OnFillColumnChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DataGrid grid = d as DataGrid;
            if (grid == null) return;
            // The change callback runs only when the value changes, so setting True twice adds a
            // single handler, and False removes it.
            if ((bool)e.NewValue)
                grid.Loaded += Grid_Loaded;
            else
                grid.Loaded -= Grid_Loaded;
        }

        private static void Grid_Loaded(object sender, RoutedEventArgs e)
        {
            DataGrid grid = (DataGrid)sender;
            if (grid.Columns.Count == 0) return;
            // A star column already fills the width, so nothing is changed then; e.g. three Auto
            // columns make the third 1*.
            if (grid.Columns.Any(c => c.Width.IsStar)) return;
            grid.Columns[grid.Columns.Count - 1].Width = new DataGridLength(1, DataGridLengthUnitType.Star);
        }
    }
}
