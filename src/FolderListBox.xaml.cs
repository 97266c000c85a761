/*
 * Shows the subfolders of the folder in pPath as a WPF list and keeps that list current as folders
 * are created, deleted or renamed. Setting pPath updates Title and calls ListSubfolders, which
 * stops the watcher, enumerates the folders with AlphaFS, fills the bound collection, reapplies
 * sorting and then restarts the watcher. FileSystemWatcher callbacks arrive off the UI thread, so
 * they pass their changes to the dispatcher, and they act only while PanelContains is "folders".
 * The owner hears of changes through FolderListBoxChanged, whose Panel number comes from Tag.
 * Loading creates the watcher, and unloading or a TargetWidth of zero disposes it. SetIsActive
 * decides whether listing happens at all.
 */
using Alphaleonis.Win32.Filesystem;
using Alphaleonis.Win32.Security;
using Melratra.Properties;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using DirectoryInfo = Alphaleonis.Win32.Filesystem.DirectoryInfo;
using Directory = Alphaleonis.Win32.Filesystem.Directory;

namespace Melratra
{
    public class FolderListBox : ListBox
    {
        /// <summary>
        /// Raised by ReportCurrentFolderRemoved and ReturnMessage, and each event carries the panel
        /// number cast from Tag.
        /// </summary>
        public event EventHandler<FolderListBoxEventArgs> FolderListBoxChanged;
        public static string SomeString = "defaultValue";
        public bool testt = true;
        /// <summary>
        /// Holds the previous pPath, which OnPPathChanged records; ListSubfolders compares it with
        /// pPath to skip a reload.
        /// </summary>
        private string oldPath = "";
        public string FolderName = "";
        public string SelectedFolder="";
        private double targetwidth=230;
        /// <summary>
        /// Built from the saved sort settings. It is built again on every load and every listing,
        /// so a changed setting takes effect the next time either runs.
        /// </summary>
        private cSorting SortFolder = new cSorting(Melratra.Properties.Settings.Default.SortFoldersBy, Melratra.Properties.Settings.Default.SortFoldersDirection);
        /// <summary>
        /// The default view of FolderCollection; FilterByString and FilterClear set its Filter.
        /// </summary>
        private ICollectionView viewFolders = null;

        /// <summary>
        /// ListSubfolders sets this to "folders". The watcher callbacks do nothing for any other
        /// value, and SortFolders skips sorting when it is "computers".
        /// </summary>
        private string panelContains;

        protected virtual void OnFolderListBoxChanged(FolderListBoxEventArgs e)
        {
            FolderListBoxChanged?.Invoke(this, e);
        }

        /// <summary>
        /// Set to null by UnloadEverything, and FolderListBox_Reloaded uses that null to know it
        /// must build a new watcher.
        /// </summary>
        private System.IO.FileSystemWatcher _watcherDir;

        /// <summary>
        /// The field is static, so every FolderListBox shares this one lock while ListSubfolders
        /// clears or fills a collection.
        /// </summary>
        public static object FLock = new object();

        public RangeObservableCollection<object> _FolderCollection = new RangeObservableCollection<object>();
        /// <summary>
        /// Set by FolderListBox_Loaded; until then UnloadEverything has nothing to release and
        /// returns.
        /// </summary>
        private bool isFolderListboxReady = false;

        public ConcurrentDictionary<string, string> selection = new ConcurrentDictionary<string, string>();

        /// <summary>
        /// The view is taken before binding. FolderListBox_Loaded runs at once, so the binding and
        /// the watcher exist before the control is first loaded, and the Loaded handler rebuilds
        /// them only after an unload.
        /// </summary>
        public FolderListBox()
        {
            viewFolders = CollectionViewSource.GetDefaultView(FolderCollection);
            FolderListBox_Loaded();
            this.Loaded += FolderListBox_Reloaded;
        }

        // A list that was unloaded, which released its watcher, gets a new one on its path when
        // it is loaded again.
        private void FolderListBox_Reloaded(object sender, RoutedEventArgs e)
        {
            // A watcher that still exists means no unload took place. Returning keeps
            // FolderListBox_Loaded, which subscribes Unloaded each time it runs, from adding a
            // second handler and a second watcher.
            if (_watcherDir != null) return;
            FolderListBox_Loaded();
            // The watcher is started only when there is a path to watch, because isRaisingEvents
            // reads pPath.Length.
            if (!string.IsNullOrEmpty(pPath)) isRaisingEvents(true);
        }

        /// <summary>
        /// Target Width
        /// </summary>

        public double TargetWidth
        {
            get { return targetwidth; }
            set
            {
                targetwidth = value;
                // A width of zero releases the watcher just as Unloaded does.
                if (targetwidth == 0) UnloadEverything();
            }
        }

        public string PanelContains
        {
            get { return panelContains; }
            set { panelContains = value; }
        }

        public RangeObservableCollection<object> FolderCollection => _FolderCollection;

        // ########################################################################################################################################

        private void FolderListBox_Loaded()
        {
            // UnloadEverything removes this handler again, so each load and unload pair leaves one
            // subscription.
            this.Unloaded += FolderListBox_Unloaded;

            _watcherDir = new System.IO.FileSystemWatcher();
            _watcherDir.IncludeSubdirectories = false;
            // Only directory names are watched, so creating, deleting or renaming a folder raises
            // an event and file changes do not.
            _watcherDir.NotifyFilter = System.IO.NotifyFilters.DirectoryName;


            _watcherDir.Created += LogDirCreated;
            _watcherDir.Deleted += LogDirDeleted;
            _watcherDir.Renamed += LogDirChanged;
            _watcherDir.Error += LogBufferError;

            SetBinding(ItemsSourceProperty, new Binding()
            {
                Source = FolderCollection
            });

            isFolderListboxReady = true;

            // The saved sort settings are read again here so a reload uses the current values.
            SortFolder = new cSorting(Melratra.Properties.Settings.Default.SortFoldersBy, Melratra.Properties.Settings.Default.SortFoldersDirection);
            SortFolders(SortFolder);

        }


        private void FolderListBox_Unloaded(object sender, RoutedEventArgs e)
        {
            UnloadEverything();
        }

        private void UnloadEverything()
        {
            // Nothing has been created before FolderListBox_Loaded runs.
            if (!isFolderListboxReady) return;

            this.Unloaded -= FolderListBox_Unloaded;

            if (_watcherDir != null)
            {
                // Raising is turned off before the handlers are detached and the watcher is
                // disposed. The field then goes to null so FolderListBox_Reloaded can tell it must
                // recreate the watcher.
                _watcherDir.EnableRaisingEvents = false;
                _watcherDir.Created -= LogDirCreated;
                _watcherDir.Deleted -= LogDirDeleted;
                _watcherDir.Renamed -= LogDirChanged;
                _watcherDir.Error -= LogBufferError;
                _watcherDir.Dispose();
                _watcherDir = null;
            }
        }
        // ###################################################### File Watcher ################################################

        private void LogDirCreated(object sender, FileSystemEventArgs e)
        {

            if (panelContains != "folders") return;

            // The collection is bound to the UI, so this change is made through the dispatcher
            // rather than on the watcher's thread.
            this.Dispatcher.BeginInvoke((Action)delegate {

                // Check if already there
                foreach (FolderData fd in _FolderCollection)
                {
                    // Names are compared without case, so an event for a folder the last listing
                    // already added, such as "docs" against "Docs", adds no duplicate.
                    if (fd.FolderName.ToLower().Equals(e.Name.ToLower()))
                        return;
                }

                // The new entry is appended, and the view's CustomSort decides where it shows.
                FolderData directory = new FolderData(new DirectoryInfo(e.FullPath));

                _FolderCollection.Add(directory);

            });

        }

        private void LogDirDeleted(object sender, FileSystemEventArgs e)
        {

            if (panelContains != "folders") return;

            this.Dispatcher.BeginInvoke((Action)delegate {

                foreach (FolderData fd in _FolderCollection)
                {
                    // Entries are matched by full path.
                    if (fd.FullPath == e.FullPath)
                    {
                        if (SelectedItem == fd) // If the folder we where browsing was removed
                            ReportCurrentFolderRemoved();
                        // Breaking right after Remove is needed, because changing the collection
                        // inside foreach would make the next loop step throw.
                        _FolderCollection.Remove(fd);
                        break;
                    }
                }

            });
        }

        private void LogDirChanged(object source, RenamedEventArgs e)
        {

            if (panelContains != "folders") return;

            this.Dispatcher.BeginInvoke((Action)delegate {

                foreach (FolderData fd in _FolderCollection)
                {
                    // The rename is matched on the old name with case, and FolderNameUpdate
                    // receives the new full path.
                    if (fd.FolderName == e.OldName)
                    {
                        if (SelectedItem == fd) // If the folder we where browsing was renamed
                            ReportCurrentFolderRemoved();
                        fd.FolderNameUpdate(e.FullPath);
                        break;
                    }
                }
            });

            // This line runs at once on the watcher's thread, before the queued dispatcher update.
            Console.WriteLine("File: " + e.FullPath + " " + e.ChangeType);
        }

        private void LogBufferError(object sender, ErrorEventArgs e)
        {
            this.Dispatcher.BeginInvoke((Action)delegate {
            });
        }

        /// <summary>
        /// The event carries Refresh true, a null Message and the current pPath. Tag must hold a
        /// boxed int, or the cast throws.
        /// </summary>
        public void ReportCurrentFolderRemoved()
        {
            FolderListBoxEventArgs myarg = new FolderListBoxEventArgs();
            myarg.Message = null;
            myarg.Panel = (int)this.Tag;
            myarg.Refresh = true;
            myarg.Path = pPath;
            OnFolderListBoxChanged(myarg);
        }

        /// <summary>
        /// Message events carry Refresh false and leave Path unset.
        /// </summary>
        protected void ReturnMessage(string message)
        {
            FolderListBoxEventArgs myarg = new FolderListBoxEventArgs();
            myarg.Message = message;
            myarg.Panel = (int)this.Tag;
            myarg.Refresh = false;
            OnFolderListBoxChanged(myarg);
        }

        /// <summary>
        /// Returns true when the first character is a backslash, as in "\\server\share". An empty
        /// string throws at Substring.
        /// </summary>
        public bool isUNCPath(string mypath)
        {
            if (mypath.Substring(0, 1) == "\\") return true;
            else return false;
        }

        /// <summary>
        /// False stops the watcher; true points it at pPath and starts it. Setting Path throws for
        /// a missing or unreadable folder, and then the watcher just stays off.
        /// </summary>
        public void isRaisingEvents(bool b)
        {
            // With false the watcher is only stopped, and its Path is left as it was.
            if (!b && _watcherDir != null) _watcherDir.EnableRaisingEvents = false;
            if (b && _watcherDir != null)
            {
                if (pPath.Length > 260) return; // Path to long for the watcher to handle
                try
                {
                    // Path must be set before raising is turned on, since the watcher starts on
                    // that folder.
                    _watcherDir.Path = pPath;
                    _watcherDir.EnableRaisingEvents = b;
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Current path DependencyProperty
        /// </summary>
        /// 
        public static readonly DependencyProperty pPathProperty =
        DependencyProperty.Register(
            "pPath", typeof(string), typeof(FolderListBox), new PropertyMetadata(OnPPathChanged));

        public string pPath {
            get { return (string)GetValue(pPathProperty); }
            set { SetValue(pPathProperty, value); }
        }

        /// <summary>
        /// On the first set OldValue is null, and setting the same path again returns early.
        /// Because oldPath now holds the previous path, the skip test in ListSubfolders fails and a
        /// full listing runs with filter "", which becomes the pattern "*".
        /// </summary>
        private static void OnPPathChanged(DependencyObject o, DependencyPropertyChangedEventArgs args)
        {
            if (args.OldValue != null) if (args.OldValue.Equals(args.NewValue)) return;

            FolderListBox myListBox = (FolderListBox)o;
            if (args.OldValue != null) myListBox.oldPath = args.OldValue.ToString();
            myListBox.TitleSetFromPath(args.NewValue.ToString());

            myListBox.ListSubfolders("", null);
        }

        /// <summary>
        /// Sets Title to the path's last segment, as "C:\Users\Docs" gives "Docs". For "C:\"
        /// GetFileName returns "", the full path is used instead, and the three-character drive
        /// form is cut to "C:". If anything throws, Title stays unchanged.
        /// </summary>
        public void TitleSetFromPath(string path)
        {
            try
            {
                string dirX = System.IO.Path.GetFileName(path);
                if (dirX == "") dirX = path;
                if (dirX.Length == 3 && dirX.Substring(1) == ":\\") dirX = dirX.Substring(0, 2);
                Title = dirX;
            }
            catch (System.Exception)
            {

            }
        }

        /// <summary>
        /// Current Title DependencyProperty
        /// </summary>
        /// 
        public static readonly DependencyProperty TitleProperty =
        DependencyProperty.Register(
            "Title", typeof(string), typeof(FolderListBox), new FrameworkPropertyMetadata(string.Empty));

        public string Title {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        /// <summary>
        /// IsScrolled DependencyProperty
        /// </summary>
        /// 
        public static readonly DependencyProperty IsScrolledProperty =
        DependencyProperty.Register(
            "IsScrolled", typeof(bool), typeof(FolderListBox), new FrameworkPropertyMetadata(false));

        public bool IsScrolled {
            get => (bool)GetValue(IsScrolledProperty);
            set => SetValue(IsScrolledProperty, value);
        }
        /// <summary>
        /// Open a folder
        /// </summary>
        /// <param name="mypath">path</param>
        public void OpenDDD(string mypath, string filter, string FolderToSelect = null)
        {
            if (Directory.Exists(mypath))
            {
                ListSubfolders(filter, FolderToSelect);
            }
            else
            {
                _FolderCollection.Clear();
                pPath = "";
            }
        }

        /// <summary>
        /// Get subfolders
        /// </summary>
        public void ListSubfolders(string Filter, string FolderToSelect = null)
        {
            if (pPath == null) return;

            // Remove spesial cases

            if (!SetIsActive) return;

            // For an unchanged path, only the selection is updated. The filter "*.*", which
            // OnColumnPathModeChanged passes, forces a full reload even then.
            if (pPath == oldPath && Filter != "*.*") {
                SelectFolder(FolderToSelect);
                return;
            }

            // An empty message event goes to the owner before listing starts.
            ReturnMessage("");

            PanelContains = "folders";
            this.IsEnabled = true;
            // The watcher stays off while the collection is rebuilt, so no event edits the
            // collection partway through. It is restarted only after the new items are in, and any
            // exception leaves it off.
            isRaisingEvents(false); // Stop the folder watcher

            string TitleRoot = "";

            try
            {
                // Through AlphaFS this enables the backup privilege for the using scope, so
                // enumeration can reach folders whose access lists would otherwise refuse it, when
                // the process holds that privilege.
                using (var privilege = new PrivilegeEnabler(Privilege.Backup))
                {

                    var d = new DirectoryInfo(pPath);

                    // The filter is a name prefix, so "Pro" becomes "Pro*". ContinueOnException
                    // skips entries that fail instead of ending the enumeration.
                    var drives = d.EnumerateDirectories(Filter+"*", DirectoryEnumerationOptions.Folders |
                                                DirectoryEnumerationOptions.ContinueOnException);

                    bool showHidden = Melratra.Properties.Settings.Default.ShowHiddenFiles;

                    if (drives != null)
                    {
                        lock (FLock) {
                            FolderCollection.ClearWithoutNotification();
                        }
                        // A text filter left by FilterByString is removed for the new folder.
                        FilterClear();

                        SortFolder = new cSorting(Melratra.Properties.Settings.Default.SortFoldersBy, Melratra.Properties.Settings.Default.SortFoldersDirection);
                        SortFolders(SortFolder);

                        bool isUncPath = cHelperFiles.IsUncPath(pPath);
                        // Folders are gathered here first and then added in one AddRange call
                        // under the lock.
                        List<object> folders1 = new List<object>();
                        foreach (DirectoryInfo drive in drives) {
                            try {

                                if (!showHidden && (drive.Attributes.HasFlag(FileAttributes.Hidden)))
                                    continue;
                                string folderType = "default";
                                // Attribute rules apply only to local paths, so on a UNC path
                                // every folder shows apart from hidden ones when hidden folders
                                // are turned off.
                                if (!isUncPath)
                                {
                                    // A reparse point such as a junction is marked "reparse". If
                                    // it also has the System attribute, it is dropped whatever
                                    // ShowSystemFiles says.
                                    if (drive.Attributes.HasFlag(FileAttributes.ReparsePoint))
                                    {
                                        if (
                                            (drive.Attributes.HasFlag(FileAttributes.System)))
                                        {
                                            continue;
                                        }
                                        folderType = "reparse";
                                    }

                                    // With ShowSystemFiles off, only folders that are both System
                                    // and Hidden are dropped, and a folder marked System alone
                                    // still shows.
                                    if (!Melratra.Properties.Settings.Default.ShowSystemFiles)
                                        if ((drive.Attributes.HasFlag(FileAttributes.System)) && (drive.Attributes.HasFlag(FileAttributes.Hidden)))
                                            continue;
                                }

                                // An entry whose attributes or data cannot be read throws into the
                                // catch below and is skipped, and the rest of the folders still
                                // load.
                                FolderData folderData = new FolderData(drive);
                                folderData.FolderType = folderType;
                                folders1.Add(folderData);
                            }

                            catch (Exception e)
                            { }
                        }

                        lock (FLock) {
                            try {
                                FolderCollection.AddRange(folders1);
                            }

                            catch (Exception e) {
                                // When AddRange fails, a message is shown and the method still
                                // goes on to restart the watcher and select a folder.
                                MyEventAggregator.TwoMessages(false, "", "Could not list content; Probably illegal charcters in directory name. ");
                                // Throws empty exception FolderCollection.AddRange(folders1); if directory .HFS+ Private Directory Data contains illegal char
                                if (e.Message.Contains("HFS+ Private Directory Data"))
                                    System.Windows.MessageBox.Show("Crash prevented. HFS+ file system is NOT supported. Directory '.HFS+ Private Directory Data' with an illegal characters (/n - Carriage Return character) found in path. This is not suppored in Windows or by One Commander.");
                            }
                        }

                        string driveroot = Alphaleonis.Win32.Filesystem.Path.GetPathRoot(pPath);

                        if (pPath.Length < 260)
                        {
                            isRaisingEvents(true); // Restart folder watcher
                        }
                      }

                      else
                      {
                        // When enumeration returns null, the list is emptied and disabled.
                        _FolderCollection.Clear();
                        this.IsEnabled = false;
                      }

                      // Runs after every listing; a null name does nothing.
                      SelectFolder(FolderToSelect);
                }
            }
            catch (UnauthorizedAccessException)
            {
                this.IsEnabled = false; // This did not help
            }

            catch (Exception e)
            {
                // Any failure while listing disables the list box, and the collection keeps
                // whatever the run had left in it.
                this.IsEnabled = false;
            }
        }

        /// <summary>
        /// Retrieve and select item based on path
        /// Not very performant, but OK for line edits
        /// </summary>
        public object SelectByPathXXX(string mypath)
        {
            string mydir = Alphaleonis.Win32.Filesystem.Path.GetFileName(mypath);
            for (int i = 0; i < this.Items.Count; i++)
            {
                if (this.Items[i].GetType() == typeof(FolderData))
                {
                    FolderData o = (FolderData)this.Items[i];
                    if (o.FolderName == mydir)
                    {
                        this.SelectedItem = this.Items[i];

                        return this.Items[i];
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Positions are counted over Items, which is the sorted and filtered view, so
        /// SelectedIndex lands on the matching row; names are compared without case. The method is
        /// async void, so the caller continues at the await, and the scroll happens after
        /// AnimationLength milliseconds even when no name matched.
        /// </summary>
        public async void SelectFolder(string FolderToSelect)
        {
            if (FolderToSelect != null)
            {

                ItemCollection icItems = this.Items;
                int itemposition = 0;
                foreach (FolderData fold in icItems)
                {
                    if (fold.FolderName.ToLower().Equals(FolderToSelect.ToLower()))
                    { 
                        this.SelectedIndex = itemposition;
                        break;
                    }
                    itemposition++;
                }
                await Task.Delay(Melratra.Properties.Settings.Default.AnimationLength); // Wait so we get updated list of SelectedItems
                ScrollToSelected();
            }
        }

        /// <summary>
        /// The index comes from _FolderCollection. For an index above zero, the item before it is
        /// scrolled into view first and then the item itself, so the row above stays visible. An
        /// index of 0, or -1 when nothing is selected, scrolls to the first displayed item.
        /// </summary>
        private void ScrollToSelected()
        {
            int currentIndex = _FolderCollection.IndexOf(SelectedItem);
            if (currentIndex > 0)
            {
                object last = _FolderCollection[currentIndex - 1];
                ScrollIntoView(last);
                ScrollIntoView(_FolderCollection[currentIndex]);
            }

            else if (Items.Count > 0) ScrollIntoView(Items[0]);
        }

        private bool loginPrompt = false;
        public bool LoginPrompt
        {
            get { return loginPrompt; }
            set { loginPrompt = value; }
        }

        /// <summary>
        /// Focus moves to the first item only when keyboard focus was already inside this list.
        /// </summary>
        public void FilterByString(string mystring)
        {
            bool focus = false;

            IInputElement focusedEl = FocusManager.GetFocusedElement(Window.GetWindow(this));
            FolderListBox FolderListBox = cHelper.FindAnchestor<FolderListBox>(focusedEl as DependencyObject);
            if (FolderListBox == this) focus = true;

            viewFolders.Filter = o =>
            {
                if (o is FolderData)
                {
                    FolderData folder = o as FolderData;
                    // One character matches as a prefix, so "a" matches "Apps" but not "Data".
                    // Longer text matches anywhere without case, so "ap" matches "Maps". Items
                    // that are not FolderData always pass.
                    if (mystring.Length == 1)
                        return folder.FolderName.StartsWith(mystring, StringComparison.InvariantCultureIgnoreCase);
                    else
                        return folder.FolderName.ToLower().Contains(mystring.ToLower());
                }
                else
                    return true;
            };

            if (focus)
                KeyboardFocusFirstItem();
        }

        public void FilterClear()
        {
            if (viewFolders.Filter != null)
            {
                viewFolders.Filter = null;
            }
        }

        /// <summary>
        /// DeferRefresh holds the view until the using block ends, so clearing and setting the sort
        /// refresh it once. For "computers" the descriptions are cleared and CustomSort is left as
        /// it was.
        /// </summary>
        public void SortFolders(cSorting sort)
        {
            ICollectionView dataView = CollectionViewSource.GetDefaultView(_FolderCollection);

            using (dataView.DeferRefresh())
            {

                dataView.SortDescriptions.Clear();

                if (panelContains == "computers")
                { 
                }
                else
                {
                    if (sort.SortBy == "FolderDate")
                    {
                        ListCollectionView lcv = (ListCollectionView)CollectionViewSource.GetDefaultView(_FolderCollection);
                        // "FolderDate" picks the date comparer and any other value picks the name
                        // comparer; both get a descending flag.
                        lcv.CustomSort = new NaturalStringComparerFoldersByDate(sort.SortDirection == ListSortDirection.Descending);
                    } else {
                        ListCollectionView lcv = (ListCollectionView)CollectionViewSource.GetDefaultView(_FolderCollection);
                        lcv.CustomSort = new NaturalStringComparerFolders(sort.SortDirection == ListSortDirection.Descending);
                    }
                }
            }
        }


        /// <summary>
        /// Focuses the selected item, or selects and focuses the first item
        /// </summary>
        /// <returns>The FolderData that has focus, or the first item</returns>
        public FolderData KeyboardFocusFirstItem(bool andOpen = false)
        {
            ListBoxItem item = this.ItemContainerGenerator.ContainerFromItem(SelectedItem) as ListBoxItem;
            {
                if (item != null)
                {
                    item.Focus();
                }
                else
                {
                    this.UpdateLayout();
                    item = this.ItemContainerGenerator.ContainerFromIndex(0) as ListBoxItem;
                    if (item != null)
                    {
                        item.IsSelected = true;
                        item.Focus();
                    }
                }
            }

            if (item != null)
                return (FolderData)item.Content;
            else
                return null;
        }

        /// <summary>
        /// Its changed callback lists with "*.*" when the value becomes true, forcing a reload even
        /// for an unchanged path, and clears the collection when it becomes false.
        /// </summary>
        public static readonly DependencyProperty SetIsActiveProperty =
    DependencyProperty.Register(
        "SetIsActive", typeof(bool), typeof(FolderListBox), new PropertyMetadata(OnColumnPathModeChanged));

        public bool SetIsActive {
            get => (bool)GetValue(SetIsActiveProperty);
            set => SetValue(SetIsActiveProperty, value);
        }

        private static void OnColumnPathModeChanged(DependencyObject o, DependencyPropertyChangedEventArgs args)
        {
            FolderListBox myListBox = (FolderListBox)o;

            if ((bool)args.NewValue)
                myListBox.ListSubfolders("*.*", null);
            else
                myListBox.FolderCollection.Clear();
        }
    }
}
