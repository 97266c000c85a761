using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Melratra
{
    public partial class WindowColumns : Window
    {
        public WindowColumns(Window owner)
        {
            Owner = owner;
            InitializeComponent();
        }

        private void GridHolder_Loaded(object sender, RoutedEventArgs e)
        {
            // A new control is made on every Loaded event of the grid.
            ColumnsUserControl fsItems = new ColumnsUserControl();
            GridHolder.Children.Add(fsItems);

            // Two-way binding to the owner's first pane path (the window stands beside that pane):
            // navigating in the columns view changes the pane's path, and changing the pane's
            // path changes the view.
            Binding binding = new Binding();
            binding.Source = this.Owner;
            binding.Path = new PropertyPath("mPathBinder1");
            binding.Mode = BindingMode.TwoWay;
            binding.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
            BindingOperations.SetBinding(fsItems, ColumnsUserControl.mPathProperty, binding);
        }
    }
}
