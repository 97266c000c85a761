/*
 * Chooses the container style for a list item: FileData items get StyleFile, and every other item,
 * null included, gets StyleFolder. Both styles are settable properties that stay null until they
 * are assigned.
 */
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;

namespace Melratra
{
    public class FFItemContainerStyleSelector : StyleSelector
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override Style SelectStyle(object item, DependencyObject container)
        {
            if (item is FileData)
                return StyleFile;

            return StyleFolder;
        }

        public Style StyleFile { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
        public Style StyleFolder { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
    }
}
