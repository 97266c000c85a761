/*
 * Shows a window whose code only loads its XAML-defined content in the constructor, with no
 * further logic.
 */
using System.Windows;

namespace Melratra
{
    /// <summary>
    /// Interaction logic for WindowHelpFileAge.xaml
    /// </summary>
    public partial class WindowHelpFileAge : Window
    {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public WindowHelpFileAge()
        {
            InitializeComponent();
        }

    }
}
