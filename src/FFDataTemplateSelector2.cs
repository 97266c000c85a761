/*
 * Always uses the second template pair, whatever the settings: FileData items get
 * TemplateFileData2, and every other item, null included, gets TemplateFolderData2.
 */
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;

namespace Melratra
{
    public class FFDataTemplateSelector2 : DataTemplateSelector
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (item is FileData)
                return TemplateFileData2;

            return TemplateFolderData2;
        }

        /// <summary>
        /// Both templates stay null until assigned.
        /// </summary>
        public DataTemplate TemplateFileData2 { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
        public DataTemplate TemplateFolderData2 { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
    }
}
