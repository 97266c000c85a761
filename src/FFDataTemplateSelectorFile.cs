/*
 * Picks the template for a FileData item by its ShowPath flag: the search template when the path
 * is shown, the plain file template otherwise.
 */
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;

namespace Melratra
{
    public class FFDataTemplateSelectorFile : DataTemplateSelector
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // The item must be a FileData, because the as cast gives null for any other item and
            // reading ShowPath on it throws NullReferenceException.
            if ((item as FileData).ShowPath)
                return TemplateFileSearch;

            return TemplateFile;
        }

        public DataTemplate TemplateFile { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
        public DataTemplate TemplateFileSearch { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
    }
}
