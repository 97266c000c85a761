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
        /// After a Delete-key removal the binding is refreshed and the pending, OK and error counts
        /// are recomputed. The cast requires DataContext to be a TaskmasterControl, and the taskbar
        /// bar is cleared.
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
}
