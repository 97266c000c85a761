/*
 * Code-behind for a WPF user control whose constructor just loads its XAML layout.
 */
namespace Melratra
{
    using Melratra.Properties;
	using System.Reactive.Subjects;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Controls.Primitives;

	public partial class DropListUserControl : UserControl
	{
		public DropListUserControl()
		{
			this.InitializeComponent();
		}
	}
}
