/*
 * Handles the sort controls, the width of the sort column, item removal, and opening and focusing
 * items from the keyboard. The sort toggles write SortFiles, or the folder-sort settings when Alt
 * is held. SortFilesFunction then applies SortFiles to ItemCollectionView through a custom
 * comparer or a SortDescription, and stores the choice for BROWSER panels. SortSetActiveToggle
 * maps SortFiles back to a checked toggle, and SortTogglesGroup makes the nine toggles one radio
 * group. The removal methods take FLock and edit _fileCollection directly or through RemoveItems.
 */
using Alphaleonis.Win32.Filesystem;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using static Melratra.cHelper;

namespace Melratra
{
    public partial class FFControl : UserControl
    {

        /// <summary>
        /// With Alt held, the click sets the folder sort instead and then calls
        /// MainWindow.RefreshPath(true). Only the date and name toggles apply; any other toggle
        /// returns with nothing changed.
        /// </summary>
        private void SortOpt_Click(object sender, RoutedEventArgs e)
        {
            if (Keyboard.Modifiers.HasFlag(ModifierKeys.Alt))
            {
                // Date1 means descending and Date2 ascending, the reverse of the other pairs,
                // where 1 is ascending.
                if (SortOptDate1.IsChecked == true)
                {
                    Properties.Settings.Default.SortFoldersBy = "FolderDate";
                    Properties.Settings.Default.SortFoldersDirection = System.ComponentModel.ListSortDirection.Descending;
                }
                else if (SortOptDate2.IsChecked == true)
                {
                    Properties.Settings.Default.SortFoldersBy = "FolderDate";
                    Properties.Settings.Default.SortFoldersDirection = System.ComponentModel.ListSortDirection.Ascending;
                }
                else if (SortOptName1.IsChecked == true)
                {
                    Properties.Settings.Default.SortFoldersBy = "FolderName";
                    Properties.Settings.Default.SortFoldersDirection = System.ComponentModel.ListSortDirection.Ascending;
                }
                else if (SortOptName2.IsChecked == true)
                {
                    Properties.Settings.Default.SortFoldersBy = "FolderName";
                    Properties.Settings.Default.SortFoldersDirection = System.ComponentModel.ListSortDirection.Descending;
                }
                else return;

                MainWindow w = Application.Current.MainWindow as MainWindow;
                w.RefreshPath(true);

                return;
            }

            if (SortOptDate1.IsChecked == true)
            {
                SortFiles.SortBy = "FileDate";
                SortFiles.SortDirection = System.ComponentModel.ListSortDirection.Descending;
            }
            else if (SortOptDate2.IsChecked == true)
            {
                SortFiles.SortBy = "FileDate";
                SortFiles.SortDirection = System.ComponentModel.ListSortDirection.Ascending;
            }
            else if (SortOptType1.IsChecked == true)
            {
                SortFiles.SortBy = "FileType";
                SortFiles.SortDirection = System.ComponentModel.ListSortDirection.Ascending;
            }
            else if (SortOptType2.IsChecked == true)
            {
                SortFiles.SortBy = "FileType";
                SortFiles.SortDirection = System.ComponentModel.ListSortDirection.Descending;
            }
            else if (SortOptName1.IsChecked == true)
            {
                SortFiles.SortBy = "FileName";
                SortFiles.SortDirection = System.ComponentModel.ListSortDirection.Ascending;
            }
            else if (SortOptName2.IsChecked == true)
            {
                SortFiles.SortBy = "FileName";
                SortFiles.SortDirection = System.ComponentModel.ListSortDirection.Descending;
            }
            else if (SortOptSize1.IsChecked == true)
            {
                SortFiles.SortBy = "FileSize";
                SortFiles.SortDirection = System.ComponentModel.ListSortDirection.Ascending;
            }
            else if (SortOptSize2.IsChecked == true)
            {
                SortFiles.SortBy = "FileSize";
                SortFiles.SortDirection = System.ComponentModel.ListSortDirection.Descending;
            }
            else if (SortOptPath.IsChecked == true)
            {
                // Path order clears the sort descriptions and returns before SortFilesFunction,
                // leaving SortFiles unchanged.
                ItemCollectionView.SortDescriptions.Clear();
                myFFListBox.ScrollIntoView(myFFListBox.SelectedItem);
                return;
            }

            // Also reached when no toggle is checked, in which case the current SortFiles is
            // applied again.
            SortFilesFunction();
            myFFListBox.ScrollIntoView(myFFListBox.SelectedItem);

        }


        /// <summary>
        /// Default view over _fileCollection, set in the constructor; sorting and filtering act on
        /// this view, not on the collection.
        /// </summary>
        public ICollectionView ItemCollectionView;


        /// <summary>
        /// Rebuilds the view's sort from SortFiles inside DeferRefresh, so clearing and setting the
        /// sort cause one refresh instead of several.
        /// </summary>
        private void SortFilesFunction()
        {
            System.Diagnostics.Stopwatch sw = new System.Diagnostics.Stopwatch();
            sw.Start();

            bool bSortFoldersFirst = false;
            if (FFType == FFTypes.BROWSER)
            {
                // Tag must hold the panel number as an integer or int.Parse throws; only panels 1
                // and 2 have a folders-on-top setting.
                int screenNo = int.Parse(this.Tag.ToString());
                if (screenNo == 1 && Melratra.Properties.Settings.Default.FoldersOnTopBrowser1) bSortFoldersFirst = true;
                if (screenNo == 2 && Melratra.Properties.Settings.Default.FoldersOnTopBrowser2) bSortFoldersFirst = true;
            }


            using (ItemCollectionView.DeferRefresh())
            {
                ItemCollectionView.SortDescriptions.Clear();
                ItemCollectionView.GroupDescriptions.Clear();

                if (SortFiles.SortBy == "FileName")
                {
                    if (bSortFoldersFirst)
                    {
                        ListCollectionView lcv = (ListCollectionView)CollectionViewSource.GetDefaultView(ItemCollectionView);
                        // Name and type sorts always use a natural-order comparer, whose flag
                        // reverses it for descending. Date and size sorts use a comparer only when
                        // folders go on top, and the casts require a ListCollectionView.
                        lcv.CustomSort = new NaturalStringComparerFilesByNameGrouped(SortFiles.SortDirection == ListSortDirection.Descending);
                    }
                    else
                    {
                        ListCollectionView lcv = (ListCollectionView)CollectionViewSource.GetDefaultView(ItemCollectionView);
                        lcv.CustomSort = new NaturalStringComparerFilesByName(SortFiles.SortDirection == ListSortDirection.Descending);
                    }
                }
                else if (SortFiles.SortBy == "FileType")
                {
                    ListCollectionView lcv = (ListCollectionView)CollectionViewSource.GetDefaultView(ItemCollectionView);
                    lcv.CustomSort = new NaturalStringComparerFilesType(SortFiles.SortDirection == ListSortDirection.Descending);
                }
                else if (SortFiles.SortBy == "FileDate")
                {
                    if (bSortFoldersFirst)
                    {
                        ListCollectionView lcv = (ListCollectionView)ItemCollectionView;

                        if (Melratra.Properties.Settings.Default.FoldersSortByNameAlways) lcv.CustomSort = new NaturalStringComparerFilesByDateGroupedFolderByName(SortFiles.SortDirection == ListSortDirection.Descending);
                        else lcv.CustomSort = new NaturalStringComparerFilesByDateGrouped2(SortFiles.SortDirection == ListSortDirection.Descending);
                    }
                    else ItemCollectionView.SortDescriptions.Add(new SortDescription(SortFiles.SortBy, SortFiles.SortDirection));
                }
                else if (SortFiles.SortBy == "FileSize")
                {
                    if (bSortFoldersFirst)
                    {
                        ListCollectionView lcv = (ListCollectionView)ItemCollectionView;
                        lcv.CustomSort = new NaturalStringComparerFilesBySizeGrouped(SortFiles.SortDirection == ListSortDirection.Descending);
                    }
                    else ItemCollectionView.SortDescriptions.Add(new SortDescription(SortFiles.SortBy, SortFiles.SortDirection));
                }
                else
                {
                    // Fallback for any other key, such as the "FullPath" given to SEARCHER panels:
                    // a plain SortDescription on the property of that name.
                    ItemCollectionView.SortDescriptions.Add(new SortDescription(SortFiles.SortBy, SortFiles.SortDirection));
                }

                if (GetFFType() == FFTypes.BROWSER)
                {
                    // Only BROWSER panels store their file sort, so the WATCHER and SEARCHER
                    // defaults never overwrite it.
                    Properties.Settings.Default.SortFilesBy = SortFiles.SortBy;
                    Properties.Settings.Default.SortFilesDirection = SortFiles.SortDirection;
                }


            }

            sw.Stop();

        }
        




        /// <summary>
        /// Checks the toggle that matches SortFiles, with the date pair mapped the reverse way
        /// round (Ascending to Date2). An unknown key such as "FullPath" leaves the toggles as they
        /// are.
        /// </summary>
        private void SortSetActiveToggle()
        {
            switch (SortFiles.SortBy)
            {
                case "FileType":
                    if (SortFiles.SortDirection == ListSortDirection.Ascending)
                    {
                        SortOptType1.IsChecked = true;
                    }
                    else
                    {
                        SortOptType2.IsChecked = true;
                    }
                    break;
                case "FileName":
                    if (SortFiles.SortDirection == ListSortDirection.Ascending)
                    {
                        SortOptName1.IsChecked = true;
                    }
                    else
                    {
                        SortOptName2.IsChecked = true;
                    }
                    break;
                case "FileDate":
                    if (SortFiles.SortDirection == ListSortDirection.Ascending)
                    {
                        SortOptDate2.IsChecked = true;
                    }
                    else
                    {
                        SortOptDate1.IsChecked = true;
                    }
                    break;
                case "FileSize":
                    if (SortFiles.SortDirection == ListSortDirection.Ascending)
                    {
                        SortOptSize1.IsChecked = true;
                    }
                    else
                    {
                        SortOptSize2.IsChecked = true;
                    }
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// One random GroupName shared by all nine toggles makes them one exclusive group. Each
        /// instance draws its own number from 0 to 9998, so different instances normally get
        /// different groups.
        /// </summary>
        private void SortTogglesGroup()
        {
            System.Random r = new System.Random();
            string rnddigits = r.Next(0, 9999).ToString();

            SortOptPath.GroupName = rnddigits;
            SortOptType1.GroupName = rnddigits;
            SortOptName1.GroupName = rnddigits;
            SortOptDate1.GroupName = rnddigits;
            SortOptSize1.GroupName = rnddigits;
            SortOptType2.GroupName = rnddigits;
            SortOptName2.GroupName = rnddigits;
            SortOptDate2.GroupName = rnddigits;
            SortOptSize2.GroupName = rnddigits;
        }

        private void GroupToggle_Click(object sender, RoutedEventArgs e)
        {
        }



        private void HeaderDockPanel_MouseEnter(object sender, MouseEventArgs e)
        {

        }

        /// <summary>
        /// Sets mPath to the item's parent folder, with the item's full path as the entry to
        /// select. A BROWSER panel then reopens that folder, and OnFinally selects the entry. The
        /// exact type test means subclasses of FileData or FolderData are not handled.
        /// </summary>
        private void Button_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Button b = sender as Button;
            if (b == null) return;

            var item = FindAnchestor<ListBoxItem>((DependencyObject)e.OriginalSource);
            if (item == null) return;

            if (item.Content.GetType() == typeof(FileData))
            {
                FileData f = (FileData)item.Content;
                mPath = new Tuple<string, string>(f.ParentPath, f.FullPath);


            }
            else if (item.Content.GetType() == typeof(FolderData))
            {
                FolderData f = (FolderData)item.Content;
                mPath = new Tuple<string, string>(f.ParentPath, f.FullPath);

            }

        }

        private void FFControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Changes in height only are ignored, since only width affects the sort column.
            if (e.NewSize.Width == e.PreviousSize.Width) return;
            UpdateSortColumnSize();

        }

        /// <summary>
        /// Keeps at least 300 px for the rest of the row. With the control 500 px wide and the
        /// column at 250 px, 250 + 300 exceeds 500, so the column shrinks to 200. Both limits are
        /// clamped at 0 for narrow controls.
        /// </summary>
        private void UpdateSortColumnSize()
        {

            if (SortColumn.ActualWidth + 300 > this.ActualWidth)
                SortColumn.Width = new GridLength(Math.Max(0, this.ActualWidth - 300), GridUnitType.Pixel);

            SortColumn.MaxWidth = Math.Max(0, SortControls.ActualWidth - 300);

        }

        private void SortColumnResizer_DragStarted(object sender, System.Windows.Controls.Primitives.DragStartedEventArgs e)
        {
            UpdateSortColumnSize();
        }


        private void SortFoldersToggle_Click(object sender, RoutedEventArgs e)
        {
            SortFilesFunction();
        }


        #region Operational

        /// <summary>
        /// Walks backwards so removing an entry does not shift the ones still to be checked. Files
        /// are tested with File.Exists and folders with bExists; ItemsTotal is not adjusted here.
        /// </summary>
        public void RemoveMissingFiles()
        {

            int i = _fileCollection.Count - 1;
            lock (FLock)
            {
                while (i > -1)
                {
                    object o = _fileCollection[i];
                    if (o is FileData)
                    {
                        FileData f = (FileData)o;
                        if (!Alphaleonis.Win32.Filesystem.File.Exists(f.FullPath)) _fileCollection.Remove(o);
                    }
                    else if (o is FolderData)
                    {
                        FolderData f = (FolderData)o;
                        if (!f.bExists()) _fileCollection.Remove(o);
                    }
                    i--;
                }
            }
        }

        /// <summary>
        /// SelectedItems is copied first, because removing items changes the selection that would
        /// otherwise be enumerated. RemoveItems takes FLock again, which the reentrant lock allows.
        /// </summary>
        public void RemoveSelectectedItems()
        {
            lock (FLock)
            {
                List<object> l = myFFListBox.SelectedItems.Cast<object>().ToList();
                RemoveItems(l);
            }


        }






        #endregion


        #region Keyboard Interaction

        /// <summary>
        /// Prefers the list item that holds keyboard focus. If there is none, or it is neither a
        /// file nor a folder, a single selected item is opened, and any other selection count shows
        /// a message.
        /// </summary>
        public void OpenSelectedFile()
        {
            object focusedItem = FocusManager.GetFocusedElement(this);
            ListBoxItem focusedListItem = FindAnchestor<ListBoxItem>(FindAnchestor<ListBoxItem>((DependencyObject)focusedItem));

            if (focusedListItem != null)
            {
                if (OpenItem(focusedListItem.Content)) return;
            }


            var ss = myFFListBox.SelectedItems;

            if (ss.Count == 1)
            {
                OpenItem(ss[0]);
            }
            else MyEventAggregator.TwoMessages(false, "", (string)Application.Current.FindResource("MSG_F_FileOpenErrorMultipleSelected"));

        }

        /// <summary>
        /// Navigates into the selection only when exactly one item is selected and it is a folder;
        /// anything else does nothing.
        /// </summary>
        public void OpenSelectedFolder()
        {
            var ss = myFFListBox.SelectedItems;
            if (ss.Count != 1) return;

            if (ss[0] is FolderData)
            {
                FolderData f = (FolderData)ss[0];
                mPath = new Tuple<string, string>(f.FullPath, "");
            }

        }


        /// <summary>
        /// A selected item without a generated container, or no selection at all, falls back to
        /// KeyboardFocusFirstItem.
        /// </summary>
        public void KeyboardFocusSelected()
        {
            var item = myFFListBox.ItemContainerGenerator.ContainerFromItem(myFFListBox.SelectedItem) as ListBoxItem;
            if (item != null)
                Keyboard.Focus(item);
            else KeyboardFocusFirstItem();
        }
        public void KeyboardFocusFirstItem()
        {
            var item = myFFListBox.ItemContainerGenerator.ContainerFromItem(myFFListBox.SelectedItem) as ListBoxItem;
            if (item != null)
            {
                item.Focus();
                return;
            }

            // Forces layout so the first row's container exists before it is looked up; an empty
            // list yields none and nothing is focused.
            this.UpdateLayout();

            ListBoxItem i = myFFListBox.ItemContainerGenerator.ContainerFromIndex(0) as ListBoxItem;

            if (i != null)
            {
                i.IsSelected = true;
                i.Focus();
            }

        }



        #endregion



    }

}
