/*
 * Hosts the batch queue view. The constructor creates a cList worker, wires its finish and
 * progress events to the handlers here, and binds the queue grid, counters and buttons to it.
 * Progress events update both progress bars, the percentage, rate and ETA text, and can scroll the
 * grid to the item in work. When the TaskbarDisplayEnabled setting is on, they also mirror the
 * percentage on the window's taskbar button. Double-clicks and locate buttons turn a path into a
 * browser item through OpenPath, which publishes it in the mPath dependency property for bindings
 * elsewhere. Buttons forward pause, continue, stop, rerun, save and clear to the worker, the mode
 * combo writes its chosen tag to the TaskmasterMode setting, and one-way value converters for the
 * grid's columns and headers follow the control.
 */
using Alphaleonis.Win32.Filesystem;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;
using System.Windows.Shell;

namespace Melratra
{
    public partial class TaskmasterControl : UserControl
    {
        /// <summary>
        /// Registered under the name "mPath" so XAML and other controls can bind to the path this
        /// control asks to open; OpenPath is the only code here that sets it.
        /// </summary>
        public static readonly DependencyProperty mPathProperty =
                        DependencyProperty.Register("mPath", typeof(Tuple<string, string>), typeof(TaskmasterControl),
                        new PropertyMetadata(OnPathChanged));

        private static void OnPathChanged(DependencyObject o, DependencyPropertyChangedEventArgs args)
        {

        }

        public Tuple<string, string> mPath
        {
            get { return (Tuple<string, string>)GetValue(mPathProperty); }
            set { SetValue(mPathProperty, value); }
        }


        private bool restartwork;
        public cList BatchWorker;
        /// <summary>
        /// Index of the last report.Current that the follow option acted on, so a run of progress
        /// reports for the same item scrolls the grid once; it starts at 0, which the follow check
        /// never treats as an item.
        /// </summary>
        private int lastscrolltoitem;

        public TaskmasterControl()
        {
            restartwork = false;
            lastscrolltoitem = 0;
            InitializeComponent();

            BatchWorker = new cList();
            // The worker's events are handled on this control: BatchFinishMessage at the end of a
            // batch and BatchProgressMessage for each report.
            BatchWorker.Batch_OnFinish += new System.EventHandler(this.BatchFinishMessage);
            BatchWorker.Batch_OnProgressChange += new System.EventHandler<System.ComponentModel.ProgressChangedEventArgs>(this.BatchProgressMessage);
            BatchWorker.UseBuffer = true;
            // The counters, the button panel and the clear button take the worker as DataContext,
            // so their XAML bindings name worker properties directly.
            BatchItemsPending.DataContext = BatchWorker;
            BatchItemsOK.DataContext = BatchWorker;
            BatchItemsErrors.DataContext = BatchWorker;
            TaskmasterButtonHolder.DataContext = BatchWorker;
            BatchBtnClear.DataContext = BatchWorker;
            // An explicit Source ties the grid's rows to BatchWorker.ListCollection whatever the
            // grid's own DataContext is.
            Binding binding = new Binding("ListCollection") { Source = BatchWorker };
            lstBatchWorker.SetBinding(DataGrid.ItemsSourceProperty, binding);


        }

        #region [Reactive messages]
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Runs when the worker reports the batch finished. The error total is formatted into the
        /// MSG_F_TaskmasterFinished resource (its {0} gets the count) and passed to TwoMessages as
        /// a success flag when it is zero.
        /// </summary>
        private void BatchFinishMessage(object sender, EventArgs e)
        {
            int totalerrors = BatchWorker.GetTotalErrors();
            string title = (string) Application.Current.FindResource("MSG_T_TaskmasterFinished");
            string msg = String.Format((string)Application.Current.FindResource("MSG_F_TaskmasterFinished"), totalerrors);

            MyEventAggregator.TwoMessages(totalerrors == 0, title, msg);
            // Taskbar state is touched only when the setting is on and the hosting window has a
            // TaskbarItemInfo; a run without errors clears the bar (None), while any error sets it
            // to Error.
            if (Melratra.Properties.Settings.Default.TaskbarDisplayEnabled && Window.GetWindow(this).TaskbarItemInfo != null)
            {
                if (totalerrors == 0)
                    Window.GetWindow(this).TaskbarItemInfo.ProgressState = TaskbarItemProgressState.None;
                else 
                    Window.GetWindow(this).TaskbarItemInfo.ProgressState = TaskbarItemProgressState.Error;
            }

            // Rate and ETA go back to placeholders, since no further progress report will
            // overwrite them.
            BatchTransferRate.Text = "--";
            BatchETA.Text = "--";
        }

        /// <summary>
        /// Handles each progress report; e.UserState must be a CopyProgressReport or the cast
        /// throws. PBarSingle shows the current item's percent and PBar the whole batch.
        /// </summary>
        private void BatchProgressMessage(object sender, ProgressChangedEventArgs e)
        {
            CopyProgressReport report = (CopyProgressReport)e.UserState;

            PBarSingle.Value = report.PercentSingle;
            PBar.Value = e.ProgressPercentage;

            // Out-of-range percentages still go to the bar but show "-- %" as text; e.g. 45 shows
            // "45 %", while 120 or -1 shows "-- %".
            if (e.ProgressPercentage > 100)
                PBarLBL.Text = "-- %";
            else if (e.ProgressPercentage < 0)
                PBarLBL.Text = "-- %";
            else
                PBarLBL.Text = e.ProgressPercentage.ToString("0") + " %";

            double transfer = report.TransferRate;
            // Rate and ETA text change only while the rate is positive, so a report with no rate
            // leaves the previous values on screen.
            if (transfer > 0)
            {
                BatchTransferRate.Text = report.TransferRate.ToString("#");
                // An ETA above 60 is split with / and % into two parts marked ' and ", e.g. an
                // integer ETA of 125 gives 2'5"; 60 or less is shown whole with a trailing ".
                if (report.ETA > 60)
                    BatchETA.Text = (report.ETA / 60).ToString() + "'" + (report.ETA % 60).ToString() + "\"";
                else if (report.ETA <0)
                    BatchETA.Text = "-- %";
                else
                    BatchETA.Text = report.ETA + "\"";
            }

            // Following needs both a bound grid and the BatchToggleFollow button checked.
            if (lstBatchWorker.ItemsSource != null)
                if (BatchToggleFollow.IsChecked.Value) //only if user checked the button
                {
                    int c = report.Current;
                    // Only a new positive index moves the grid; lastscrolltoitem is updated even
                    // when CurrentItem is null, so that index is not tried again on later reports.
                    if (c > 0 && c != lastscrolltoitem)
                    {
                        cListEntry f = report.CurrentItem;
                        if (f !=null)
                        { 
                            this.lstBatchWorker.ScrollIntoView(f);
                            // UpdateLayout makes the scroll take effect at once instead of on the
                            // next layout pass.
                            this.lstBatchWorker.UpdateLayout();
                        }
                        lastscrolltoitem = c;
                    }
                }

            if (Melratra.Properties.Settings.Default.TaskbarDisplayEnabled && Window.GetWindow(this).TaskbarItemInfo != null)
            {
                // TaskbarItemInfo takes a fraction from 0 to 1, so the percentage is divided by
                // 100, e.g. 45 becomes 0.45; the state follows report.Errors on each report, Error
                // when above zero and Normal otherwise.
                Window.GetWindow(this).TaskbarItemInfo.ProgressValue = ((double)e.ProgressPercentage /(double) 100);
                if ( report.Errors > 0)
                    Window.GetWindow(this).TaskbarItemInfo.ProgressState = TaskbarItemProgressState.Error;
                else 
                    Window.GetWindow(this).TaskbarItemInfo.ProgressState = TaskbarItemProgressState.Normal;
            }
        }

        /// <summary>
        /// Draws the worker's speedBuffer.qaverage history as a line in SpeedGraphCanvas, starting
        /// at location percent of the control's width plus 4 px; e.g. width 800 and location 50
        /// start at x = 404.
        /// </summary>
        private void DrawSpeedGraph(double location)
        {
            double w = ActualWidth;
            double sg = w * location /100 + 4 ;

            var geometry = new StreamGeometry();
            using (var context = geometry.Open())
            {
                var data = BatchWorker.speedBuffer.qaverage.ToArray();
                // The last buffered value is the centre line, and the source range given to
                // cHelper.Remap is that value plus or minus twice the largest deviation from it,
                // mapped onto 0 to 40; e.g. samples 10, 20, 15 give centre 15, deviation 5 and
                // range 5 to 25.
                var average = data[data.Count() - 1];
                var maxDev = data.Max() - average;
                var minDev = average - data.Min();
                var maxDeviation = Math.Max(maxDev, minDev);
                var doubledDev = maxDeviation * 2;


                double yy = cHelper.Remap(data[0], average - doubledDev, average + doubledDev, 0, 40);
                context.BeginFigure(new Point(sg + 0, yy), false, false);
                for (int i = 0; i < data.Length; i++)
                {
                    yy = cHelper.Remap(data[i], average - doubledDev, average + doubledDev, 0, 40);

                    // Each sample is placed 4 px to the right of the one before.
                    context.LineTo(new Point(sg + i * 4, yy), true, true);                       
                }
                // Freezing makes the finished geometry read-only, so WPF can render it without
                // tracking changes.
                geometry.Freeze();
                System.Windows.Shapes.Path path = new System.Windows.Shapes.Path();
                path.StrokeThickness = 2;
                path.Data = geometry;
                path.VerticalAlignment = VerticalAlignment.Center;
                var stroke = (LinearGradientBrush)App.Current.FindResource("SpeedGraph");
                path.Stroke = stroke;
                // The canvas holds only the latest graph, so the previous path is removed before
                // the new one is added.
                SpeedGraphCanvas.Children.Clear();
                SpeedGraphCanvas.Children.Add(path);
            }


        }
        #endregion

        #region [Open folder/launch explorer]
        /// <summary>
        /// The clicked button's Tag holds the folder to open; a button with no Tag does nothing.
        /// </summary>
        private void BatchFolderBtn_Click(object sender, RoutedEventArgs e)
        {
            Button b = sender as Button;
            if (b == null) return;
            if (b.Tag == null) return;
            OpenPath(b.Tag.ToString());
        }
        private void BatchFolder_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Only a double-click opens the folder, using the TextBlock's text as the path.
            if (e.ClickCount == 2)
            {
                TextBlock t = sender as TextBlock;
                if (t != null)
                {
                    OpenPath(t.Text);
                }
            }
        }
        private void BatchFileName_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount == 2)
            {
                TextBlock t = sender as TextBlock;
                if (t != null)
                {
                    cListEntry item = (cListEntry)t.DataContext;
                    string folder;
                    // A move that has succeeded ("true") leaves the file in FolderTo, so that
                    // folder is opened; any other operation or state uses FolderFrom. Only the
                    // file-name part is passed as the selection.
                    if (item.Operation == "move" & item.IsOK == "true")
                        folder = item.FolderTo; //if move, check destination;
                    else
                        folder = item.FolderFrom;
                    OpenPath(folder, new List<string> { Alphaleonis.Win32.Filesystem.Path.GetFileName(item.FileName) });
                }
            }
        }

        /// <summary>
        /// Tag holds a full file path; its directory is opened with the file passed as the
        /// selection, and any exception from path parsing is swallowed, so the click then has no
        /// effect.
        /// </summary>
        private void LocateFile_Click(object sender, RoutedEventArgs e)
        {
            
            Button b = sender as Button;
            if (b == null) return;
            if (b.Tag == null) return;
            try
            {
                string thepath = Alphaleonis.Win32.Filesystem.Path.GetDirectoryName(b.Tag.ToString());
                OpenPath(thepath, new List<string> { b.Tag.ToString() });
            }
            catch { }
        }

        /// <summary>
        /// Converts the path with cHelperFiles.ConvertPathToTupple and, when that gives a result,
        /// publishes it through mPath; a null result leaves mPath unchanged. The return value is
        /// true in every case.
        /// </summary>
        public bool OpenPath(string mypath, List<string> selection = null)
        {
            Tuple<string, string> browser_item = cHelperFiles.ConvertPathToTupple(mypath);
            if (browser_item != null)
                mPath = browser_item;
            return true;
        }

        #endregion
        #region [My buttons]
        /// <summary>
        /// Checked means paused: the worker's Pause or Continue is called to match the toggle, and
        /// the taskbar shows Paused or Normal under the same setting and window checks as the
        /// progress handler.
        /// </summary>
        private void BatchTogglePause_Click(object sender, RoutedEventArgs e)
        {
            if ((sender as System.Windows.Controls.Primitives.ToggleButton).IsChecked.Value)
                {
                BatchWorker.Pause();
                if (Melratra.Properties.Settings.Default.TaskbarDisplayEnabled && Window.GetWindow(this).TaskbarItemInfo != null)
                        Window.GetWindow(this).TaskbarItemInfo.ProgressState = TaskbarItemProgressState.Paused;

            }
            else
            {
                BatchWorker.Continue();
                if (Melratra.Properties.Settings.Default.TaskbarDisplayEnabled && Window.GetWindow(this).TaskbarItemInfo != null)
                    Window.GetWindow(this).TaskbarItemInfo.ProgressState = TaskbarItemProgressState.Normal;

            }
        }

        private void BatchBtnCancel_Click(object sender, RoutedEventArgs e)
        {
            BatchWorker.Stop();
        }

        private void BatchBtnClear_Click(object sender, RoutedEventArgs e)
        {
            
            // Clears the worker's collection first; the try block swallows any exception from
            // either call, so a failure ends the handler without a message.
            try
            {
                BatchWorker.ListCollection.Clear();
                lstBatchWorker.Items.Clear();
            }
            catch (Exception)
            {
            }
        }

        private void BatchBtnRerun_Click(object sender, RoutedEventArgs e)
        {
            // The pause toggle is reset before rerunning so it does not show paused; setting
            // IsChecked in code raises no Click, so BatchTogglePause_Click and Continue are not
            // called here.
            BatchTogglePause.IsChecked = false;
            BatchWorker.ReRun();
        }


        /// <summary>
        /// The selected item's Tag names the mode; each known tag is stored as the same string in
        /// TaskmasterMode, while a missing or unknown tag leaves the setting unchanged.
        /// </summary>
        private void TaskmasterModesCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox cb = (ComboBox) sender;
            ComboBoxItem item = (ComboBoxItem)cb.SelectedItem;
            if (item.Tag == null) return;
            string tag = item.Tag.ToString();

            switch (tag)
            {
                case "update":
                    Properties.Settings.Default.TaskmasterMode = "update";
                    break;
                case "overwrite":
                    Properties.Settings.Default.TaskmasterMode = "overwrite";
                    break;
                case "skip":
                    Properties.Settings.Default.TaskmasterMode = "skip";
                    break;
                case "rename":
                    Properties.Settings.Default.TaskmasterMode = "rename";
                    break;
                case "ask":
                    Properties.Settings.Default.TaskmasterMode = "ask";
                    break;
                default:
                    break;
            }


        }

        private void BatchBtnSave_Click(object sender, RoutedEventArgs e)
        {
            BatchWorker.SaveMessages();
        }
        #endregion
    }

    /// <summary>
    /// Shows the date of a row, e.g. the source's last write time; anything that is not a date
    /// shows empty.
    /// </summary>
    [ValueConversion(typeof(DateTime), typeof(string))]
    public class DateTimeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Only DateTime values are formatted, using the "g" short date-and-time pattern of the
            // binding's culture; null or any other type gives an empty string.
            if (value is DateTime)
                return ((DateTime)value).ToString("g", culture);
            return "";
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // These converters are one-way; a two-way binding that writes back would hit this
            // exception.
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Shows a size in bytes the way the file lists do (cHelperFiles.FileSizeConverter), e.g. "3.2 MB".
    /// </summary>
    [ValueConversion(typeof(long), typeof(string))]
    public class FilesizeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Only boxed long values are converted, so an int or null gives an empty string.
            if (value is long)
                return cHelperFiles.FileSizeConverter((long)value);
            return "";
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Gives a column header's sort direction as its name ("Ascending", "Descending") for the
    /// header's triggers; an unsorted column gives null.
    /// </summary>
    public class SortDirectionConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is ListSortDirection)
                return value.ToString();
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// True while a column header is sorted, false when it is not, so the sort arrow can be hidden.
    /// </summary>
    public class DataGridHeaderConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value is ListSortDirection;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Shows a status icon only for the item state named by State: "true" done, "false" failed,
    /// "" (or no value yet) pending.
    /// </summary>
    [ValueConversion(typeof(string), typeof(Visibility))]
    public class IsOKToVisibilityConverter : IValueConverter
    {
        public string State { get; set; } = "";

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A null or non-string value counts as "", so an item with no state yet matches the
            // pending State, which is also the default.
            string isOK = value as string ?? "";
            return isOK == State ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
