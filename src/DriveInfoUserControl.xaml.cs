/*
 * Shows one drive's data and its usage percentage. SetDrive stores a DriveData, makes it the data
 * context and calls Refresh. Refresh copies the drive's used percentage into PctComplete and hosts
 * the drive in a list item that is reused across calls. DoubleToPctConverter turns a number into
 * percent text for display.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Melratra
{
    /// <summary>
    /// Interaction logic for DriveInfoUserControl.xaml
    /// </summary>
    public partial class DriveInfoUserControl : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// The empty default handler means raising the event never needs a null check.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged = delegate { };
        protected virtual void OnPropertyChanged(string prop)
        {
            PropertyChanged(this, new PropertyChangedEventArgs(prop));
        }

        double pctComplete;
        public double PctComplete
        {
            get { return pctComplete; }
            set
            {
                // Raising the event only on a real change keeps repeated Refresh calls with the
                // same percentage from notifying bindings.
                if (pctComplete != value)
                {
                    pctComplete = value;
                    OnPropertyChanged("PctComplete");   // this line fires an event, and will cause the UI to update
                }
            }
        }

        DriveData drive;
        public DriveData Drive
        {
            get { return drive; }
            set
            {
                if (drive != value)
                {
                    drive = value;
                    OnPropertyChanged("Drive");
                }
            }
        }
        public DriveInfoUserControl()
        {
            pctComplete = 0.0;
            lbi = new ListBoxItem();
            // Bindings resolve against the control itself until SetDrive switches the context to
            // the drive.
            this.DataContext = this;       // ### important for databinding!
            InitializeComponent();
        }
        public void SetDrive(DriveData dd)
        {
            // Assigns the field directly, so no Drive change is raised. Bindings pick up the drive
            // through the new DataContext instead.
            drive = dd;
            this.DataContext = this.Drive;  // ### important for databinding!
            Refresh();
        }
        ListBoxItem lbi;
        /// <summary>
        /// Requires a drive set by SetDrive or Drive, or else reading PercentTaken throws
        /// NullReferenceException. Clearing first detaches the reused item before it is added
        /// again, because an element can have only one parent.
        /// </summary>
        public void Refresh()
        {
            PctComplete = drive.PercentTaken;
            DriveDataHolder.Children.Clear();

            lbi.Content = Drive;
            DriveDataHolder.Children.Add(lbi);
        }
    }

    public class DoubleToPctConverter : IValueConverter
    {
        /// <summary>
        /// Throws InvalidCastException for any value that is not a double. Formatting uses the
        /// current culture, so 42.5 becomes 42.5% where the decimal separator is a dot.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string s = "";
            double val = (double)value;
            s = string.Format("{0}%", val);
            return s;
        }

        /// <summary>
        /// Conversion works one way only: a binding that writes back through this converter throws.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
