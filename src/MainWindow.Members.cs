using Melratra.Properties;
using System;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Melratra
{
    public partial class MainWindow : Window
    {
        // The text typed into each pane's filter bar; index 1 and 2 are the panes.
        private readonly string[] filterStrings = { "", "", "" };

        /// <summary>
        /// Pane 1 or 2 becomes the last used pane: its list is the one the window's commands and
        /// popups act on, and it shows as the active pane.
        /// </summary>
        public void SetLastUsedFFControlLB(int panel)
        {
            if (panel != 2) panel = 1;
            LastUsedFFControlLB = (panel == 2 ? myFFControl2 : myFFControl1).myFFListBox;
            cHelper.LastUsedBrowser = panel;
            myFFControl1.IsActivePanel = panel == 1;
            myFFControl2.IsActivePanel = panel == 2;
        }

        /// <summary>
        /// True while none of the window's dialog popups is open; the floating folder columns are
        /// no dialog. Popups that close themselves on an outside click are seen closed at once.
        /// </summary>
        private bool isNoPopupOpen()
        {
            return !(PopupContextMenu.IsOpen || PopupBlank.IsOpen || PopupToDo.IsOpen || PopupNewFile.IsOpen
                || PopupNewFolder.IsOpen || PopupColor.IsOpen || PopupDuplicate.IsOpen || PopupRename.IsOpen
                || PopupDelete.IsOpen);
        }

        #region Filter by letter

        private bool isFilterPanelVisible(int panel)
        {
            FilterUserControl filterPanel = panel == 1 ? FilterPanel1 : panel == 2 ? FilterPanel2 : null;
            return filterPanel != null && filterPanel.Visibility == Visibility.Visible;
        }

        /// <summary>
        /// Adds a typed letter to the filter of the last used pane; "\b" takes the last one away
        /// and an emptied filter closes. As in the folder columns, one letter keeps the names that
        /// start with it and longer text the names that hold it; text that starts with "." keeps
        /// the files whose type starts with the rest.
        /// </summary>
        private void FilterByLetter(string letter)
        {
            FFControl ff = cHelper.GetFFControlFromLB(LastUsedFFControlLB);
            int panel = ff == myFFControl1 ? 1 : ff == myFFControl2 ? 2 : 0;
            if (panel == 0) return;

            string filter = filterStrings[panel];
            if (letter == "\b")
            {
                if (filter.Length > 0) filter = filter.Substring(0, filter.Length - 1);
                if (filter.Length == 0)
                {
                    FilterClear(panel);
                    return;
                }
            }
            else filter += letter;
            filterStrings[panel] = filter;

            bool byType = filter.StartsWith(".");
            string text = byType ? filter.Substring(1) : filter;
            ff.ItemCollectionView.Filter = o =>
            {
                if (byType) return o is FileData && ((FileData)o).FileType.StartsWith(text, StringComparison.InvariantCultureIgnoreCase);

                string name = o is FileData ? ((FileData)o).FileName : o is FolderData ? ((FolderData)o).FolderName : null;
                if (name == null) return true;
                if (text.Length == 1) return name.StartsWith(text, StringComparison.InvariantCultureIgnoreCase);
                return name.IndexOf(text, StringComparison.InvariantCultureIgnoreCase) >= 0;
            };

            FilterUserControl filterPanel = panel == 1 ? FilterPanel1 : FilterPanel2;
            filterPanel.FilterText.Text = filter;
            filterPanel.Visibility = Visibility.Visible;

            // The selection may be filtered away; the keyboard stays on a shown item.
            if (ff.IsKeyboardFocusWithin) ff.KeyboardFocusSelected();
        }

        /// <summary>
        /// Shows every item of the pane again and closes its filter bar.
        /// </summary>
        private void FilterClear(int panel)
        {
            if (panel != 1 && panel != 2) return;
            filterStrings[panel] = "";

            FFControl ff = panel == 1 ? myFFControl1 : myFFControl2;
            if (ff != null && ff.ItemCollectionView != null) ff.ItemCollectionView.Filter = null;

            FilterUserControl filterPanel = panel == 1 ? FilterPanel1 : FilterPanel2;
            if (filterPanel == null) return;
            filterPanel.FilterText.Text = "";
            filterPanel.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// The clear button of a filter bar; its Tag holds the pane number.
        /// </summary>
        private void FilterClearBtn_Click(object sender, RoutedEventArgs e)
        {
            int panel = 0;
            FrameworkElement button = sender as FrameworkElement;
            if (button != null && button.Tag != null) int.TryParse(button.Tag.ToString(), out panel);
            FilterClear(panel);
        }

        /// <summary>
        /// A letter or digit typed in a pane starts or extends its filter, and "." starts a filter
        /// by file type. It is taken before the list sees it. Space and Backspace reach the filter
        /// through the key handlers; other characters and keys with Ctrl or Alt stay shortcuts.
        /// </summary>
        private void anyFFControl_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            if (string.IsNullOrEmpty(e.Text) || !(char.IsLetterOrDigit(e.Text[0]) || e.Text[0] == '.')) return;
            if (Keyboard.Modifiers.HasFlag(ModifierKeys.Control) || Keyboard.Modifiers.HasFlag(ModifierKeys.Alt)) return;
            if (!isNoPopupOpen()) return;

            FilterByLetter(e.Text);
            e.Handled = true;
        }

        #endregion

        /// <summary>
        /// True when a pane's file system watcher can follow the folder: FFControl.OpenPath
        /// watches a folder that exists and whose path is not too long.
        /// </summary>
        private bool FWWatching(string path)
        {
            if (string.IsNullOrWhiteSpace(path) || cHelperFiles.IsPathTooLong(path)) return false;
            try
            {
                return Alphaleonis.Win32.Filesystem.Directory.Exists(path);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Called by the settings window when the item font size or border changed. A row is one
        /// line of text high, the font's point size in pixels as FFControl.List counts it (the
        /// border pads the row on top of that), and every element of the window and of the
        /// floating folder columns measures itself again with the new settings.
        /// </summary>
        public void RemeasureEverything()
        {
            Settings.Default.ItemHeight = Settings.Default.ItemFontSize * 96d / 72d;
            RemeasureTree(this);
            if (PopupColumns.Child != null) RemeasureTree(PopupColumns.Child);
        }

        private static void RemeasureTree(DependencyObject element)
        {
            if (element is UIElement uiElement) uiElement.InvalidateMeasure();
            int count = VisualTreeHelper.GetChildrenCount(element);
            for (int i = 0; i < count; i++) RemeasureTree(VisualTreeHelper.GetChild(element, i));
        }
    }

    public static class StringArrayExtensions
    {
        /// <summary>
        /// The paths as the StringCollection that the shell commands take.
        /// </summary>
        public static StringCollection ToStringCollection(this string[] items)
        {
            StringCollection collection = new StringCollection();
            collection.AddRange(items);
            return collection;
        }
    }
}
