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

            // Two-way binding to the owner's mPathBinder: navigating in the columns view changes
            // the owner's path, and changing the owner's path changes the view. The owner must
            // expose that property, or the binding does nothing.
            Binding binding = new Binding();
            binding.Source = this.Owner;
            binding.Path = new PropertyPath("mPathBinder");
            binding.Mode = BindingMode.TwoWay;
            binding.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
            BindingOperations.SetBinding(fsItems, ColumnsUserControl.mPathProperty, binding);
        }
    }
}
