/*
 * Core of the list panel: it owns the item collection, the path and count dependency properties,
 * and the handlers that keep the list in step with the disk. Setting mPath on a BROWSER panel
 * triggers OpenPath. OpenPath stops any running listing, clears the collection under FLock,
 * increments ListIteration and starts List or a share listing. OnFinally then selects the entry
 * named in mPath.Item2 and looks for a cover image. Change notifications arrive through
 * ProcessChange or the watcher queue and reach the Log* methods, which find items by path and
 * adjust ItemsTotal and ItemsTotalMB. Find reuses the same observer and outputFiles path for
 * recursive searches.
 */
using Alphaleonis.Win32.Filesystem;
using Jam.Shell;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using FileAttributes = System.IO.FileAttributes;
using static Melratra.cHelper;
using Melratra.Properties;


namespace Melratra
{
    /// <summary>
    /// Interaction logic for FFControl.xaml
    /// </summary>
    public partial class FFControl : UserControl
    {
        /// <summary>
        /// Watcher whose queue FSWBufferFlush drains; OpenPath and SetWatchDrive set its path.
        /// </summary>
        FSW fsw;
        /// <summary>
        /// Restarted whenever IsBusy is assigned and on each chunk handled by outputFiles.
        /// </summary>
        Stopwatch sw;
        /// <summary>
        /// Generation counter for the list. Each clear increments it, and outputFiles adds a chunk
        /// only if the value it captured is still current.
        /// </summary>
        long ListIteration = 0;
        FFTypes FFType = FFTypes.NONE;

        /// <summary>
        /// Subscription of the listing or search now running; null means idle. List and Find start
        /// only when it is null, and Stop nulls it before disposing.
        /// </summary>
        private System.IDisposable observer;
        /// <summary>
        /// First-pass pipeline of List, or the whole pipeline of Find.
        /// </summary>
        private IObservable<IList<FileSystemInfo>> bufferedFSI;
        /// <summary>
        /// Remaining-items pipeline of List, subscribed by OnFinallyPass1.
        /// </summary>
        private IObservable<IList<FileSystemInfo>> bufferedFSI2;

        private long _ItemsTotalMB = 0;

        /// <summary>
        /// Items are added and removed under FLock, whether from chunks, change events or removal
        /// calls.
        /// </summary>
        private RangeObservableCollection<object> _fileCollection;
        /// <summary>
        /// Static, so one lock is shared by every instance; EnableCollectionSynchronization makes
        /// WPF take the same lock when it reads the collection.
        /// </summary>
        public static object FLock = new object();

        cSorting _sortFiles;

        public FFControl()
        {
            sw = new Stopwatch();
            _fileCollection = new RangeObservableCollection<object>();
            IsActivePanel = true;
            // Set before InitializeComponent from the saved file sort; SetFFType replaces it for
            // each panel type.
            SortFiles = new cSorting(Melratra.Properties.Settings.Default.SortFilesBy, Melratra.Properties.Settings.Default.SortFilesDirection);
            InitializeComponent();
            fsw = new FSW();
            // Needs the toggles that InitializeComponent creates.
            SortTogglesGroup();
            // Registered before the binding, so the list box reads the collection under FLock from
            // the start.
            BindingOperations.EnableCollectionSynchronization(_fileCollection, FLock);

            myFFListBox.SetBinding(ItemsControl.ItemsSourceProperty, new Binding { Source = _fileCollection });

            ItemCollectionView = CollectionViewSource.GetDefaultView(_fileCollection);

            myFFListBox.PreviewMouseDoubleClick += new MouseButtonEventHandler(myFFListBox_PreviewMouseDoubleClick);
            myFFListBox.SelectionChanged += new SelectionChangedEventHandler(myFFListBox_SelectionChanged);
            myFFListBox.GotMouseCapture += new MouseEventHandler(myFFListBox_GotMouseCapture);
            myFFListBox.LostMouseCapture += new MouseEventHandler(myFFListBox_LostMouseCapture);
        }


        private void myFFListBox_GotMouseCapture(object sender, MouseEventArgs e)
        {
        }

        private void myFFListBox_LostMouseCapture(object sender, MouseEventArgs e)
        {
            // Capture lost by a scrollbar Thumb ends a scroll drag, so the scrolling blocker is
            // cleared.
            if (e.OriginalSource is System.Windows.Controls.Primitives.Thumb) Blockers.ScrollingInProgress = false;
        }
        /// <summary>
        /// Set around code that changes mPath itself, so OnPathChanged does not reopen the path.
        /// </summary>
        public bool suppressNotification = false;


        /// <summary>
        /// Counts every selected item but sums FileSize for files only; folders add nothing to the
        /// total.
        /// </summary>
        private void UpdateSelectedCount()
        {
            var ss = myFFListBox.SelectedItems;

            ItemsSelected = ss.Count;

            double ItemsSelectedMBnew = 0;

            foreach (var o in ss)
            {
                if (o is FileData)
                {
                    FileData f = (FileData)o;
                    ItemsSelectedMBnew += f.FileSize;
                }
            }

            ItemsSelectedMB = ItemsSelectedMBnew;
        }

        private void myFFListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            UpdateSelectedCount();
        }

        /// <summary>
        /// Returns true for any FileData or FolderData, whether or not opening succeeds, and false
        /// for anything else. A file whose open returns a non-blank path makes the panel navigate
        /// there; a folder is entered with nothing to select.
        /// </summary>
        public bool OpenItem(object item)
        {
            bool bOpened = false;

            if (item is FileData)
            {

                FileData f = (FileData)item;

                string intPath = FileOperations.OpenFile(f);

                if (!string.IsNullOrWhiteSpace(intPath))
                    mPath = new Tuple<string, string>(intPath, "");

                bOpened = true;

            }
            else if (item is FolderData)
            {

                FolderData f = (FolderData)item;
                mPath = new Tuple<string, string>(f.FullPath, "");

                bOpened = true;
            }

            return bOpened;

        }

        public void ReList()
        {
        }

        /// <summary>
        /// Lists mPath.Item1 from scratch. With bClearFilter false the view's filter survives the
        /// reload. loginprompt applies only when the path names a network host rather than a
        /// folder.
        /// </summary>
        public void OpenPath(bool bClearFilter = true, bool loginprompt = false)
        {
            if (string.IsNullOrWhiteSpace(mPath.Item1)) return;

            // The watcher moves only to an existing folder whose path is not too long; failures
            // here do not stop the listing.
            if (!cHelperFiles.IsPathTooLong(mPath.Item1))
            {
                try
                {
                    if (Alphaleonis.Win32.Filesystem.Directory.Exists(mPath.Item1))
                        fsw.FSWSetPath(mPath.Item1);
                }
                catch { }
            }

            // The running subscription is ended before the clear, and chunks already in flight are
            // rejected because ListIteration changes.
            Stop();
            lock (FLock)
            {
                _fileCollection.ClearWithoutNotification();
                if (bClearFilter) ItemCollectionView.Filter = null;
                ItemsTotal = 0;
                ItemsTotalMB = 0;
                ListIteration++;
            }

            cover.Visibility = Visibility.Collapsed;
            cover.Background = null;


            if (Alphaleonis.Win32.Filesystem.Directory.Exists(mPath.Item1)) List(mPath.Item1, mPath.Item2);
            else
            {
                List<string> nodes = cHelper.SplitPathIntoArray(mPath.Item1);


                // A missing path that starts with a backslash and splits into exactly two nodes is
                // listed as shares; any other missing path reports an error.
                if (mPath.Item1.Length > 1 && mPath.Item1.Substring(0, 1).Equals("\\") && nodes.Count == 2)
                {
                    ListShares(loginprompt);
                }
                else MyEventAggregator.TwoMessages(false, "", (string)Application.Current.FindResource("MSG_F_FolderDoesNotExist") + " : " + mPath.Item1);
            }

        }

        /// <summary>
        /// Sets the watched path and stores it in the Workdrive setting.
        /// </summary>
        /// <param name="path">File system path</param>
        public void SetWatchDrive(string path)
        {
            fsw.FSWSetPath(path);
            Settings.Default.Workdrive = path;
        }	
		
        
        
        #region UI Init
        /// <summary>
        /// Toggles a file between the .2do and .2dx extensions by renaming it: C:\a\task.2do
        /// becomes C:\a\task.2dx, and back again. Any other extension is treated as .2dx, so the
        /// code looks for a .2dx sibling and does nothing if there is none. Errors are caught and
        /// not shown.
        /// </summary>
        private void ToDoCheckbox_clicked(object sender, RoutedEventArgs e)
        {
            System.Windows.Controls.Primitives.ToggleButton cb = (System.Windows.Controls.Primitives.ToggleButton)sender;
            FileData f = (FileData)cb.DataContext;

            string p = f.FullPath;
            string dir = Alphaleonis.Win32.Filesystem.Path.GetDirectoryName(p);
            string name = Alphaleonis.Win32.Filesystem.Path.GetFileNameWithoutExtension(p);
            string newpath = Alphaleonis.Win32.Filesystem.Path.Combine(dir, name);
            string ext = Alphaleonis.Win32.Filesystem.Path.GetExtension(p).ToLower();
            string origPath = "";
            string destPath = "";
            string dateMarker = "";

            if (ext == ".2do")
            {
                origPath = newpath + ".2do";
                destPath = newpath + ".2dx";
                dateMarker = "2dx";
            }
            else
            {
                origPath = newpath + ".2dx";
                destPath = newpath + ".2do";
                dateMarker = "2do";
            }

            try
            {
                Alphaleonis.Win32.Filesystem.FileInfo fi = new Alphaleonis.Win32.Filesystem.FileInfo(origPath);
                if (fi.Exists)
                {
                    Alphaleonis.Win32.Filesystem.File.Move(origPath, destPath);
                }
            }
            catch (Exception exc)
            {
                string s = exc.Message.ToString().TrimEnd('\r', '\n');
            }
        }

        /// <summary>
        /// Same as Button_PreviewMouseLeftButtonDown: points mPath at the item's parent folder,
        /// with the item marked for selection.
        /// </summary>
        private void LocateFile_Click(object sender, RoutedEventArgs e)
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

        private void BatchFolderBtn_Click(object sender, RoutedEventArgs e)
        {
        }


        #endregion



        #region DependencyProperties


        /// <summary>
        /// Item1 is the folder to list; Item2 is the full path of an entry to select when listing
        /// ends, or empty for none.
        /// </summary>
        public Tuple<string, string> mPath
        {
            get { return (Tuple<string, string>)GetValue(mPathProperty); }
            set { SetValue(mPathProperty, value); }
        }
        string mPathOld = "";
        public static readonly DependencyProperty mPathProperty =
            DependencyProperty.Register("mPath", typeof(Tuple<string, string>), typeof(FFControl), new PropertyMetadata(OnPathChanged));




        public bool IsBusy
        {
            get { return (bool)GetValue(IsBusyProperty); }
            set
            {
                // The stopwatch restarts on every assignment, even when the value does not change.
                sw.Restart();

                SetValue(IsBusyProperty, value);
            }
        }

        public static readonly DependencyProperty IsBusyProperty =
            DependencyProperty.Register("IsBusy", typeof(bool), typeof(FFControl), new FrameworkPropertyMetadata((bool)false));


        public int ItemsSelected
        {
            get { return (int)GetValue(ItemsSelectedProperty); }
            set { SetValue(ItemsSelectedProperty, value); }
        }

        public static readonly DependencyProperty ItemsSelectedProperty =
            DependencyProperty.Register("ItemsSelected", typeof(int), typeof(FFControl), new PropertyMetadata(0));


        public int ItemsTotal
        {
            get { return (int)GetValue(ItemsTotalProperty); }
            set { SetValue(ItemsTotalProperty, value); }
        }

        public static readonly DependencyProperty ItemsTotalProperty =
            DependencyProperty.Register("ItemsTotal", typeof(int), typeof(FFControl), new PropertyMetadata(OnItemsTotalChanged));


        /// <summary>
        /// Updates the watermark only when the total crosses zero: 0 to 5 or 5 to 0 updates it, 5
        /// to 7 does not.
        /// </summary>
        static void OnItemsTotalChanged(DependencyObject o, DependencyPropertyChangedEventArgs args)
        {
            int itemsOld = (int)args.OldValue;
            int itemsNew = (int)args.NewValue;

            if ((itemsOld == 0 || itemsNew == 0) && (itemsOld > 0 || itemsNew > 0))
            {
                FFControl c = (FFControl)o;
                c.UpdateWatermark();
            }

        }

        public double ItemsTotalMB
        {
            get { return (double)GetValue(ItemsTotalMBProperty); }
            set { SetValue(ItemsTotalMBProperty, value); }
        }

        public static readonly DependencyProperty ItemsTotalMBProperty =
            DependencyProperty.Register("ItemsTotalMB", typeof(double), typeof(FFControl), new PropertyMetadata(0d));


        public double ItemsSelectedMB
        {
            get { return (double)GetValue(ItemsSelectedMBProperty); }
            set { SetValue(ItemsSelectedMBProperty, value); }
        }

        public static readonly DependencyProperty ItemsSelectedMBProperty =
            DependencyProperty.Register("ItemsSelectedMB", typeof(double), typeof(FFControl), new PropertyMetadata(0d));



        #endregion

        /// <summary>
        /// Tuple equality compares both items, so assigning the same folder and selection again is
        /// ignored. Only BROWSER panels react, by reopening with the view filter cleared.
        /// </summary>
        private static void OnPathChanged(DependencyObject o, DependencyPropertyChangedEventArgs args)
        {
            if (args.OldValue != null) if (args.OldValue.Equals(args.NewValue)) return;

            FFControl c = (FFControl)o;

            if (c.suppressNotification) return;

            if (c.GetFFType().Equals(FFTypes.BROWSER))
            {
                c.OpenPath(true);
            }

        }


        public bool IsActivePanel
        {
            get { return (bool)GetValue(IsActivePanelProperty); }
            set { SetValue(IsActivePanelProperty, value); }
        }
        public static readonly DependencyProperty IsActivePanelProperty =
            DependencyProperty.Register("IsActivePanel", typeof(bool), typeof(FFControl), new PropertyMetadata(false));


        #region FSW Event Handlers
        /// <summary>
        /// Shell notifications map one to one onto the Log* handlers; Path2 is used only by
        /// renames, as the new path.
        /// </summary>
        public void ProcessChange(ChangeNotificationEventArgs e)
        {
            if (e.Event == Jam.Shell.NotificationEvents.ItemCreated)
                LogFileCreated(e.Path1);
            else if (e.Event == Jam.Shell.NotificationEvents.ItemDeleted)
                LogFileDeleted(e.Path1);
            else if (e.Event == Jam.Shell.NotificationEvents.ItemUpdated)
                LogFileChanged(e.Path1);
            else if (e.Event == Jam.Shell.NotificationEvents.ItemRenamed)
                LogFileRenamed(e.Path1, e.Path2);

            if (e.Event == Jam.Shell.NotificationEvents.DirectoryCreated)
                LogDirCreated(e.Path1);
            if (e.Event == Jam.Shell.NotificationEvents.DirectoryDeleted)
                LogDirDeleted(e.Path1);
            if (e.Event == Jam.Shell.NotificationEvents.DirectoryRenamed)
                LogDirRenamed(e.Path1, e.Path2);
        }

        #region Directories
        /// <summary>
        /// The FolderData is built before the lock is taken. It is added and counted only if no
        /// folder with the same path, ignoring case, is listed yet.
        /// </summary>
        public void LogDirCreated(string path)
        {
            Alphaleonis.Win32.Filesystem.DirectoryInfo d = new Alphaleonis.Win32.Filesystem.DirectoryInfo(path);
            FolderData f = new FolderData(d);
            f.ShowPath = !GetFFType().Equals(FFTypes.BROWSER);

            lock (FLock)
            {
                if (FindItemFolder(path) == null)
                {
                    _fileCollection.Add(f);
                    ItemsTotal += 1;
                }
            }

        }

        /// <summary>
        /// Updates the listed folder with its new path; an unknown old path is ignored.
        /// </summary>
        public void LogDirRenamed(string path1, string path2)
        {
            FolderData o;

            lock (FLock)
            {
                o = FindItemFolder(path1);
                if (o == null) return;
                o.FolderNameUpdate(path2);
            }

        }

        public void LogDirDeleted(string path)
        {
            FolderData o;

            lock (FLock)
            {
                o = FindItemFolder(path);
                if (o != null)
                {
                    ItemsTotal -= 1;
                    _fileCollection.Remove(o);
                }
            }

        }
        /// <summary>
        /// A listed folder that no longer exists is removed. An unlisted path goes to
        /// LogFileCreated, but only in WATCHER panels.
        /// </summary>
        public void LogDirChanged(string path)
        {
            FolderData o;

            lock (FLock)
            {
                o = FindItemFolder(path);
                if (o != null)
                {
                    Alphaleonis.Win32.Filesystem.DirectoryInfo d = new Alphaleonis.Win32.Filesystem.DirectoryInfo(path);
                    if (!d.Exists)
                    {
                        ItemsTotal -= 1;
                        _fileCollection.Remove(o);
                    }

                    return;
                }
            }

            if (FFTypes.WATCHER == FFType) LogFileCreated(path);

        }


        #endregion


        #region Files
        /// <summary>
        /// Updates the listed file with its new path; an unknown old path is ignored.
        /// </summary>
        public void LogFileRenamed(string path1, string path2)
        {
            FileData o;

            lock (FLock)
            {
                o = FindItemFile(path1);
                if (o == null) return;
                o.FileNameUpdate(path2);
            }
        }

        /// <summary>
        /// Refreshes the size and date of a listed file. In a WATCHER panel, a changed file that is
        /// not listed is added.
        /// </summary>
        public void LogFileChanged(string path)
        {
            FileData o;

            lock (FLock)
            {
                o = FindItemFile(path);
                if (o != null)
                {
                    o.FileSizeUpdate();
                    o.FileDateUpdate();

                    return;
                }
            }

            if (FFTypes.WATCHER == FFType) LogFileCreated(path);
        }

        /// <summary>
        /// Applies the hidden-file and temp-file rules of outputFiles, but tests the temp case by
        /// Extension ".tmp" instead of FileType. A path that is already listed is not added twice.
        /// </summary>
        public void LogFileCreated(string path)
        {
            Alphaleonis.Win32.Filesystem.FileInfo fi = new Alphaleonis.Win32.Filesystem.FileInfo(path);
            FileData f = new FileData(fi);
            f.ShowPath = !GetFFType().Equals(FFTypes.BROWSER);

            lock (FLock)
            {
                if (FindItemFile(path) == null)
                {
                    if (!Melratra.Properties.Settings.Default.ShowHiddenFiles) if (fi.Attributes.HasFlag(FileAttributes.Hidden)) return;
                    if (Melratra.Properties.Settings.Default.HideTempFiles && fi.Name.Length > 0 && fi.Name.Substring(0, 1) == "{" && fi.Extension == ".tmp") return;

                    _fileCollection.Add(f);
                    ItemsTotal += 1;
                    ItemsTotalMB += f.FileSize;
                }

            }

        }

        /// <summary>
        /// Removes a listed file and subtracts its count and size from the totals; an unknown path
        /// does nothing.
        /// </summary>
        public void LogFileDeleted(string path)
        {
            FileData o;

            lock (FLock)
            {
                o = FindItemFile(path);
                if (o != null)
                {
                    ItemsTotal -= 1;
                    ItemsTotalMB -= o.FileSize;
                    _fileCollection.Remove(o);
                }
            }

        }


        #endregion



        /// <summary>
        /// Linear scan with a case-sensitive comparison, unlike FindItemFolder, which ignores case.
        /// Entries marked ScheduledRemove are removed as they are passed, but only those before the
        /// match. Its callers hold FLock.
        /// </summary>
        FileData FindItemFile(string path)
        {
            for (int i = 0; i < _fileCollection.Count; i++)
            {
                if (!(_fileCollection[i] is FileData)) continue;
                FileData f = (FileData)_fileCollection[i];
                if (f == null)
                {
                    continue;
                }

                if (f.FullPath.Equals(path))
                {
                    return f;
                }

                // The next entry moves into this slot, so the index steps back to read it.
                if (f.ScheduledRemove) { _fileCollection.Remove(f); i--; }


            }

            return null;
        }
        /// <summary>
        /// Case-insensitive match on FullPath; unlike FindItemFile, it removes nothing.
        /// </summary>
        FolderData FindItemFolder(string path)
        {
            for (int i = 0; i < _fileCollection.Count; i++)
            {
                if (!(_fileCollection[i] is FolderData)) continue;
                FolderData f = (FolderData)_fileCollection[i];
                if (f == null)
                {

                    continue;
                }

                if (f.FullPath.Equals(path, StringComparison.InvariantCultureIgnoreCase))
                {
                    return f;
                }
            }

            return null;
        }
        #endregion

        /// <summary>
        /// observer is cleared before Dispose because disposing runs the pipeline's Finally
        /// handler, and OnFinallyPass1 must then see null so it does not start the second pass.
        /// </summary>
        public void Stop()
        {
            if(observer != null)
            {
                var o = observer;
                observer = null;
                o.Dispose();
            }
            
        }

        void OnCompleted()
        {
            IsBusy = false;
        }

        /// <summary>
        /// End of a search run, whether it completed or was stopped.
        /// </summary>
        void OnFindFinally()
        {
            Stop();
            IsBusy = false;
        }

        /// <summary>
        /// Runs when the second listing pass ends or is disposed. Collection notifications are
        /// turned back on, and an empty result also forces a refresh and shows the no-files
        /// watermark. The entry named by mPath.Item2 is then selected, and a cover image is looked
        /// for.
        /// </summary>
        void OnFinally()
        {
            Stop();

            _fileCollection.EnableNotifications();
            IsBusy = false;
            Blockers.ListingInProgress = false;

            if (ItemsTotal == 0)
            {
                _fileCollection.Refresh();
                WatermarkTXT.Text = (string)Application.Current.FindResource("Watermark_NoFiles");
            }

            SelectFileFromMPath();

            CoverUpdate();
        }

        /// <summary>
        /// Adds to the existing selection rather than replacing it, trying files before folders,
        /// then focuses the selected row.
        /// </summary>
        void SelectFileFromMPath()
        {
            if (string.IsNullOrWhiteSpace(mPath.Item2)) return;

            FileData f;
            FolderData d;

            lock (FLock)
            {
                f = FindItemFile(mPath.Item2);
                if (f != null)
                {
                    myFFListBox.SelectedItems.Add(f);
                    myFFListBox.ScrollIntoView(f);
                }
                else //Or try finding FolderData
                {
                    d = FindItemFolder(mPath.Item2);
                    if (d != null)
                    {
                        myFFListBox.SelectedItems.Add(d);
                        myFFListBox.ScrollIntoView(d);
                    }


                }


            }

            FocusSelected();



        }

        /// <summary>
        /// UpdateLayout runs first so the selected item's container exists; with no container,
        /// focus does not change.
        /// </summary>
        public void FocusSelected()
        {
            myFFListBox.UpdateLayout();
            var item = (ListBoxItem)myFFListBox.ItemContainerGenerator.ContainerFromItem(myFFListBox.SelectedItem);
            if (item != null)
                item.Focus();
        }


        /// <summary>
        /// Uses the first of cover.jpg, folder.jpg and front.jpg found in the listed folder; if
        /// none exists, the cover stays hidden as OpenPath left it.
        /// </summary>
        private void CoverUpdate()
        {
            string covername = Alphaleonis.Win32.Filesystem.Path.Combine(mPath.Item1, "cover.jpg");
            string foldername = Alphaleonis.Win32.Filesystem.Path.Combine(mPath.Item1, "folder.jpg");
            string frontname = Alphaleonis.Win32.Filesystem.Path.Combine(mPath.Item1, "front.jpg");

            if (Alphaleonis.Win32.Filesystem.File.Exists(covername)) CoverUpdateImage(covername);
            else if (Alphaleonis.Win32.Filesystem.File.Exists(foldername)) CoverUpdateImage(foldername);
            else if (Alphaleonis.Win32.Filesystem.File.Exists(frontname)) CoverUpdateImage(frontname);
        }

        /// <summary>
        /// Loads the image on a worker task. OnLoad reads the whole file at once, IgnoreImageCache
        /// rereads a changed file, and Freeze lets the brush be used on the UI thread. The brush is
        /// shown at ApplicationIdle priority, after pending UI work, and an image that fails to
        /// load leaves no cover.
        /// </summary>
        private void CoverUpdateImage(string mypath)
        {
            Task.Factory.StartNew(() =>
            {
                BitmapImage ib = new BitmapImage();
                try
                {
                    ib.BeginInit();
                    ib.CreateOptions = BitmapCreateOptions.IgnoreImageCache;
                    ib.CacheOption = BitmapCacheOption.OnLoad;
                    ib.UriSource = new Uri(mypath);
                    ib.EndInit();
                    ib.Freeze();
                    ImageBrush b = new ImageBrush(ib);
                    b.Stretch = Stretch.UniformToFill;
                    b.Freeze();

                    Dispatcher.BeginInvoke((Action)(() =>
                       {
                           cover.Background = null;
                           cover.Background = b;
                           cover.Visibility = Visibility.Visible;
                       }), DispatcherPriority.ApplicationIdle);

                }
                catch (Exception) { }


            });
        }

        /// <summary>
        /// Adds only items that FFComparer does not find already listed, then recounts everything.
        /// ItemsTotal becomes the full count, every item gets ShowPath, and ItemsTotalMB is
        /// recomputed from all file sizes in bytes divided by 1000000.
        /// </summary>
        public void AddToFileCollection(List<object> l)
        {
            FFComparer ffComparer = new FFComparer();
            long templistsize = 0;

            lock (FLock)
            {
                List<object> newinsert = new List<object>();

                foreach (object i in l)
                {
                    if (!_fileCollection.Contains(i, ffComparer)) newinsert.Add(i);
                }

                _fileCollection.AddRange(newinsert);

                ItemsTotal = _fileCollection.Count();

                foreach (object i in _fileCollection)
                {
                    if (i is FileData)
                    {
                        FileData f = (FileData)i;
                        f.ShowPath = true;
                        templistsize += f.FSI.EntryInfo.FileSize;
                    }
                    else if(i is FolderData)
                    {
                        FolderData f = (FolderData)i;
                        f.ShowPath = true;
                    }

                }
            }

            ItemsTotalMB = templistsize / 1000000d;

        }

        /// <summary>
        /// Unlike OpenPath, clears with notification and leaves the view filter in place;
        /// ListIteration is incremented so chunks in flight are dropped.
        /// </summary>
        public void Clear()
        {
            lock (FLock)
            {
                _fileCollection.Clear();
                ListIteration++;
            }
            ItemsTotal = 0;
            ItemsTotalMB = 0;
        }

        public void UpdateWatermark()
        {
            if (ItemsTotal == 0) WatermarkTXT.Text = (string)Application.Current.FindResource("Watermark_NoFiles");
            else WatermarkTXT.Text = string.Empty;
        }

        /// <summary>
        /// Goes through the delete handlers so ItemsTotal and ItemsTotalMB shrink with the
        /// collection; they re-enter the lock taken here.
        /// </summary>
        public void RemoveItems(List<object> items)
        {
            lock (FLock)
            {
                foreach (object o in items)
                {
                    if (o is FileData) LogFileDeleted(((FileData)o).FullPath);
                    else if (o is FolderData) LogDirDeleted(((FolderData)o).FullPath);
                }

            }
        }





        public cSorting SortFiles
        {
            get { return _sortFiles; }
            set { _sortFiles = value; }
        }




        /// <summary>
        /// Sets the field type of this panel. Types include BROWSER [current location browsing], 
        /// WATCHER [folder for watching], SEARCHER [location for searching], DROPLIST [for dropping and 
        /// dragging functionality]
        /// </summary>
        /// <param name="type"></param>
        public void SetFFType(FFTypes type, int panelNumber = 0)
        {
            // Every type first gets the same defaults, then its own branch adjusts them; NONE
            // keeps only the defaults.
            FFType = type;

            myFFListBox.CornerVisibility = System.Windows.Visibility.Collapsed;
            myFFListBox.DropCatcherWidth = 0;
            myFFListBox.ItemContainerStyleSelector = this.FindResource("ffItemContainerStyleSelector") as StyleSelector;

            SortColumn.Width = new GridLength(130, GridUnitType.Pixel);
            SortColumn.MinWidth = 50;
            SortColumnResizer.Visibility = Visibility.Visible;
            SortFoldersToggle.Visibility = Visibility.Collapsed;

            BrowserControls.Visibility = Visibility.Collapsed;

            if (FFType == FFTypes.SEARCHER)
            {

                // SEARCHER panels get a FullPath sort, but no sort is applied to the view here.
                SortFiles = new cSorting("FullPath", ListSortDirection.Ascending);
                PanelWatermarkTXT.Text = (string)Application.Current.FindResource("WATERMARK_Search");


            }
            else if (FFType == FFTypes.WATCHER)
            {
                // WATCHER panels show newest first and start the watcher with Init(false).
                SortFiles = new cSorting("FileDate", ListSortDirection.Descending);
                Resources["ffRowTemplateSelector"] = FindResource("ffDataTemplateSelector2");
                SortSetActiveToggle();
                SortFilesFunction();
                fsw.Init(false);

                PanelWatermarkTXT.Text = (string)Application.Current.FindResource("WATERMARK_Radar");


            }
            else if (FFType == FFTypes.BROWSER)
            {
                if (panelNumber != 0)
                {
                    this.btnNavigateBack.CommandParameter = panelNumber;
                    this.btnNavigateForward.CommandParameter = panelNumber;
                    this.btnNavigateUp.CommandParameter = panelNumber;
                    BrowserControls.Visibility = Visibility.Visible;
                }


                // BROWSER panels restore the saved file sort and collapse the sort column. The
                // folders-on-top toggle is bound two-way to FoldersOnTopBrowser1 or
                // FoldersOnTopBrowser2, chosen by the panel number in Tag.
                SortFiles = new cSorting(Melratra.Properties.Settings.Default.SortFilesBy, Melratra.Properties.Settings.Default.SortFilesDirection);
                Resources["ffRowTemplateSelector"] = FindResource("ffDataTemplateSelector");
                SortSetActiveToggle();
                SortFilesFunction();


                SortColumn.MinWidth = 0;
                SortColumn.Width = new GridLength(0, GridUnitType.Pixel);
                SortColumnResizer.Visibility = Visibility.Collapsed;

                SortFoldersToggle.Visibility = Visibility.Visible;

                Binding myBinding = new Binding();
                myBinding.Source = Melratra.Properties.Settings.Default;

                int screenNo = int.Parse(this.Tag.ToString());
                myBinding.Path = new PropertyPath("FoldersOnTopBrowser" + screenNo);
                myBinding.Mode = BindingMode.TwoWay;
                myBinding.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
                BindingOperations.SetBinding
                (SortFoldersToggle, System.Windows.Controls.Primitives.ToggleButton.IsCheckedProperty, myBinding);


                fsw.Init(true);

                myFFListBox.DropCatcherWidth = 130;
                myFFListBox.DropCatcherAlignment = HorizontalAlignment.Right;

                if (Melratra.Properties.Settings.Default.CornerVisibility) myFFListBox.CornerVisibility = System.Windows.Visibility.Visible;
            }
            else if (FFType == FFTypes.DROPLIST)
            {
                // A NaN width with Stretch alignment lets the drop catcher cover the whole list.
                myFFListBox.DropCatcherWidth = double.NaN;
                myFFListBox.DropCatcherAlignment = HorizontalAlignment.Stretch;

                PanelWatermarkTXT.Text = (string)Application.Current.FindResource("WATERMARK_DropList");
            }


            // Only panels that keep a visible sort column follow size changes; BROWSER panels
            // collapse it to zero width.
            if (FFType != FFTypes.BROWSER)
            {
                this.SizeChanged += new SizeChangedEventHandler(FFControl_SizeChanged);
            }
        }

        /// <summary>
        /// Get the type you set for this field. [BROWSER/WATCHER/SEARCHER/DROPLIST]
        /// </summary>
        /// <returns></returns>
        public FFTypes GetFFType()
        {
            return FFType;
        }

        /// <summary>
        /// Searches under the folder now shown; Stop and Clear end the previous run and empty the
        /// list first.
        /// </summary>
        public void SearchCurrent(string query)
        {
            Stop();
            Clear();
            string currentpath = mPath.Item1;
            Find(currentpath, query);
        }





        public void SearchPath(string path, string query)
        {
            Stop();
            Clear();
            string activepath = path;
            Find(activepath, query);
        }


        /// <summary>
        /// Recursive search whose results reach outputFiles in chunks of five, one chunk per 100
        /// ms. Unlike List, it does not set ListingInProgress, and OnFindFinally ends the run.
        /// </summary>
        public void Find(string myfolder, string filter)
        {
            SynchronizationContext context = SynchronizationContext.Current;
            if (!Alphaleonis.Win32.Filesystem.Directory.Exists(myfolder)) return;

            DirectoryInfo d = new DirectoryInfo(myfolder);

            var cts = new System.Threading.CancellationTokenSource();

            bufferedFSI = null;

            // A filter that is an extension once its stars are removed, such as "*.jpg" giving
            // ".jpg", matches every entry whose lower-cased extension contains it. A lone "."
            // falls through to the name search.
            string filterExt = filter.Replace("*", String.Empty);
            if (filterExt.Length > 1) if (filterExt.StartsWith("."))
                {
                    bufferedFSI = Observable.Interval(TimeSpan.FromSeconds(0.1))
                    .StartWith(0)
                    .Zip(d.EnumerateFileSystemInfos("*.*", DirectoryEnumerationOptions.ContinueOnException | DirectoryEnumerationOptions.Recursive).Where(file => file.Extension.ToLower().Contains(filterExt)).ToObservable(NewThreadScheduler.Default).Buffer(5), (a, b) => b)
                    .ObserveOn(context)
                    .Finally(OnFindFinally);
                }

            if (bufferedFSI == null)
            {
                // Other filters without a wildcard become a substring match: "report" becomes
                // "*report*".
                if (!filter.Contains("*")) filter = "*" + filter + "*";

                bufferedFSI = Observable.Interval(TimeSpan.FromSeconds(0.1))
                .StartWith(0)
                .Zip(d.EnumerateFileSystemInfos(filter, DirectoryEnumerationOptions.ContinueOnException | DirectoryEnumerationOptions.Recursive).ToObservable(NewThreadScheduler.Default).Buffer(5), (a, b) => b)
                .ObserveOn(context)
                .Finally(OnFindFinally);
            }

            // Starts only when nothing is running; SearchCurrent and SearchPath call Stop first
            // for that reason.
            if (observer == null)
            {
                observer = bufferedFSI
                .Subscribe(async x =>
                {
                    await outputFiles(x);
                });

                IsBusy = true;
            }
        }


    }




}
