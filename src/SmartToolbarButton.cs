/*
 * A toolbar button that shows itself only for the file item types listed in SupportedFileItemTypes
 * and collapses for all others. An empty list, as set by the constructor, hides it for every type.
 */
using System.Collections.Generic;
using System.Windows.Controls;

namespace Melratra
{
    internal class SmartToolbarButton : Button
    {
       public List<FileItemType> SupportedFileItemTypes;

        public void UpdateVisibility(FileItemType FIT)
        {
            if (SupportedFileItemTypes.Contains(FIT))
                this.Visibility = System.Windows.Visibility.Visible;
            else
                this.Visibility = System.Windows.Visibility.Collapsed;
        }


        public SmartToolbarButton()
        {
            SupportedFileItemTypes = new List<FileItemType>();
        }
    }
}
