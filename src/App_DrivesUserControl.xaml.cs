using System.Windows;
using System.Windows.Controls;

namespace Melratra
{
    /// <summary>
    /// Lógica de interacción para DriveDetailsUserControl.xaml
    /// </summary>
    public partial class DriveDetailsUserControl : UserControl
    {
        public DriveDetailsUserControl()
        {
            InitializeComponent();
        }



        /// <summary>
        /// A CLR wrapper for the dependency property. Bindings bypass this getter and setter, so no
        /// logic belongs here.
        /// </summary>
        public DriveData MyDrive
        {
            get { return (DriveData)GetValue(MyDriveProperty); }
            set { SetValue(MyDriveProperty, value); }
        }


        // Using a DependencyProperty as the backing store for MyDrive.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty MyDriveProperty =
            DependencyProperty.Register("MyDrive", typeof(DriveData), typeof(DriveDetailsUserControl), new FrameworkPropertyMetadata(null));

    }
}
