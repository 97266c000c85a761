/*
 * Opens double-clicked items and lists a network host's shares in place of a folder listing. Both
 * share methods query cNetwork.GetSharedDrives on a background task and post the result to the
 * dispatcher. There the result is dropped if mPath.Item1 changed in the meantime; otherwise each
 * share becomes a FolderData in the collection. LoginAndListShares also sets mPath and clears the
 * list itself, while ListShares relies on OpenPath having done so.
 */
using Alphaleonis.Win32.Filesystem;

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;



namespace Melratra
{
    public partial class FFControl : UserControl
    {
        /// <summary>
        /// Maps the element that was hit to its ListBoxItem; a double-click outside any item finds
        /// none and is ignored.
        /// </summary>
        public void myFFListBox_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {

            ListBoxItem item = ItemsControl.ContainerFromElement(sender as ListBox, e.OriginalSource as DependencyObject) as ListBoxItem;
            if (item != null)
            {
                object o = item.Content;
                OpenItem(o);
            }

        }


        /// <summary>
        /// Requests shares with the login prompt on. The second element of the split path is used
        /// as the host, so a path that splits into fewer parts throws, and the exception is
        /// swallowed below.
        /// </summary>
        public void LoginAndListShares(string path)
        {
            if (string.IsNullOrWhiteSpace(path)) return;

            try
            {
                List<string> nodes = cHelper.SplitPathIntoArray(path);

                string previousPath = mPath.Item1;
                string comp = nodes[1];
                cNetwork n = new cNetwork();

                WatermarkTXT.Text = (string)Application.Current.FindResource("Watermark_SearchingShares");

                var task = System.Threading.Tasks.Task
                    .Factory
                    .StartNew(() => n.GetSharedDrives(comp, true))
                    .ContinueWith(tsk => //ContinueWith is run when the above Task finishes:
                    {
                        Dispatcher.BeginInvoke((Action)(() =>
                        {

                            // Compared with the path captured before the task started, so a late
                            // result is dropped once the panel has moved elsewhere.
                            if (previousPath == mPath.Item1)
                            {
                                // suppressNotification keeps OnPathChanged from reopening the new
                                // path as a folder, which would replace the share list.
                                suppressNotification = true;
                                mPath = new Tuple<string, string>(path, "");
                                suppressNotification = false;

                                lock (FLock)
                                {
                                    _fileCollection.ClearWithoutNotification();
                                    ItemCollectionView.Filter = null;
                                    ItemsTotal = 0;
                                    ItemsTotalMB = 0;
                                    // Incremented so chunks still arriving from an earlier listing
                                    // are dropped by outputFiles.
                                    ListIteration++;
                                }

                                cover.Visibility = Visibility.Collapsed;
                                cover.Background = null;

                                ObservableCollection<object> t = tsk.Result;

                                if (tsk.Result.Count == 0)
                                {
                                    WatermarkTXT.Text = (string)Application.Current.FindResource("Watermark_NoShares");
                                }
                                else
                                {
                                    WatermarkTXT.Text = "";

                                    lock (FLock)
                                    {
                                        foreach (ShareData s in tsk.Result)
                                        {
                                            FolderData fi = new FolderData(new Alphaleonis.Win32.Filesystem.DirectoryInfo(s.FolderFullPath));
                                            _fileCollection.Add(fi);
                                        }
                                    }

                                }
                                // The collection was cleared without notification, so
                                // notifications are turned back on and a refresh is raised for the
                                // view to show the shares.
                                _fileCollection.EnableNotifications();
                                IsBusy = false;
                                _fileCollection.Refresh();

                            }
                        }));
                    });

            }
            catch
            { }


        }

        /// <summary>
        /// Used by OpenPath, after it has cleared the list, for a path that starts with a backslash
        /// and splits into two parts. The login prompt appears only when loginPrompt is true.
        /// </summary>
        private void ListShares(bool loginPrompt = false)
        {

            List<string> nodes = cHelper.SplitPathIntoArray(mPath.Item1);

            string previousPath = mPath.Item1;
            string comp = nodes[1];
            cNetwork n = new cNetwork();

            WatermarkTXT.Text = (string)Application.Current.FindResource("Watermark_SearchingShares");

            var task = System.Threading.Tasks.Task
                .Factory
                .StartNew(() => n.GetSharedDrives(comp,loginPrompt ))
                .ContinueWith(tsk => //ContinueWith is run when the above Task finishes:
                {

                    Dispatcher.BeginInvoke((Action)(() =>
                    {

                        if (previousPath == mPath.Item1)
                        {

                            ObservableCollection<object> t = tsk.Result;

                            if (tsk.Result.Count == 0)
                            {
                                WatermarkTXT.Text = (string)Application.Current.FindResource("Watermark_NoShares");
                            }
                            else
                            {
                                WatermarkTXT.Text = "";

                                lock (FLock)
                                {
                                    foreach (ShareData s in tsk.Result)
                                    {
                                        FolderData fi = new FolderData(new Alphaleonis.Win32.Filesystem.DirectoryInfo(s.FolderFullPath));
                                        _fileCollection.Add(fi);
                                    }
                                }

                            }
                            _fileCollection.EnableNotifications();
                            IsBusy = false;
                            _fileCollection.Refresh();

                        }
                    }));
                });
        }

    }




}
