/*
 * Picks the template for a FolderData item by its ShowPath flag: the search template when the path
 * is shown, the plain folder template otherwise.
 */
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;

namespace Melratra
{
    public class FFDataTemplateSelectorFolder : DataTemplateSelector
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // The item must be a FolderData, because the as cast gives null for any other item and
            // reading ShowPath on it throws NullReferenceException.
            if ((item as FolderData).ShowPath)
                return TemplateFolderSearch;

            return TemplateFolder;
        }

        public DataTemplate TemplateFolder { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
        public DataTemplate TemplateFolderSearch { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
    }
}
