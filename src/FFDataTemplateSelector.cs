/*
 * Chooses the WPF data template for a list item of files and folders, switching between two
 * template sets by the ShowDates user setting. Any item that is not FileData gets a folder
 * template, null included. All four templates are settable properties with no defaults, so one
 * that is never assigned comes back as null.
 */
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using Melratra.Properties;

namespace Melratra
{
    public class FFDataTemplateSelector : DataTemplateSelector
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // The setting is read on every call and not cached, so only templates chosen after a
            // change follow the new value.
            if (Settings.Default.ShowDates)
            {               
                if (item is FileData)
                    return TemplateFileData2;

                return TemplateFolderData2;
            }
                    
            if (item is FileData)
                return TemplateFileData1;

            return TemplateFolderData1;
        }

        public DataTemplate TemplateFileData1 { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
        public DataTemplate TemplateFolderData1 { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

        public DataTemplate TemplateFileData2 { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
        public DataTemplate TemplateFolderData2 { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
    }
}
