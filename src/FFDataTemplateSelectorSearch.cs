/*
 * Picks a search-result template for a list item: FileData items get TemplateFileSearch, and every
 * other item gets TemplateFolderSearch.
 */
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;

namespace Melratra
{
    public class FFDataTemplateSelectorSearch : DataTemplateSelector
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {            
            // A null item fails the type test and falls through to the folder search template.
            if (item is FileData)
                return TemplateFileSearch;

            return TemplateFolderSearch;
        }

        public DataTemplate TemplateFileData1 { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
        public DataTemplate TemplateFolderData1 { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

        /// <summary>
        /// Returned exactly as assigned, so it is null until something sets it.
        /// </summary>
        public DataTemplate TemplateFileSearch { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
        public DataTemplate TemplateFolderSearch { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
    }
}
