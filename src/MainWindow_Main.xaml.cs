/*
 * Wires mouse, drag and drop handlers for the main window's panels: favorites, recent paths, tab
 * lists, the two browser FFControls, and the search, droplist, watcher and drive lists. Loaded and
 * Init methods attach shared handlers. Mouse handlers find the ListBoxItem from the event's
 * original source and send its path to a tab panel, a path binder or a quick context menu.
 * Dragging from a file list relies on the fields startPoint and startPointItem, which the release
 * and move handlers share, and on cursors built per drag and applied in Drag_GiveFeedback. Dropped
 * virtual files are written into a folder through CombineInFolder, which rejects names that
 * resolve outside that folder.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Collections.Specialized;
using System.IO;
using System.Security.Principal;
using System.Windows.Threading;
using System.Windows.Media.Animation;
using Melratra.Properties;
using System.Windows.Interop;
using Directory = Alphaleonis.Win32.Filesystem.Directory;
using File = Alphaleonis.Win32.Filesystem.File;
using Drive = System.IO.Directory;
using Path = Alphaleonis.Win32.Filesystem.Path;
using FileInfo = Alphaleonis.Win32.Filesystem.FileInfo;
using DirectoryInfo = Alphaleonis.Win32.Filesystem.DirectoryInfo;
using System.Diagnostics.Eventing.Reader;
using Brush = System.Windows.Media.Brush;
using SystemIcons = System.Drawing.SystemIcons;
using System.Runtime.CompilerServices;
using Task = System.Threading.Tasks.Task;
using ListBox = System.Windows.Controls.ListBox;
using System.Reactive.Linq;
using System.Collections.Concurrent;
using System.Threading.Tasks;
using System.Runtime.Remoting.Messaging;
using System.Windows.Forms.Integration;

using System.Security;

namespace Melratra
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {

        /// <summary>
        /// Maps a list box back to its FFControl and records which browser was used last: 1 for a
        /// control named myFFControl1, 2 for myFFControl2. Any other name, such as a search or
        /// droplist control, leaves the last-used browser unchanged. myFFControl_Loaded calls this
        /// so that browser 1 starts as the last-used one.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetLastUsedFFControlLB(ListBox lb)
        {
            FFControl ffc = cHelper.GetFFControlFromLB(lb);
            if (ffc.Name != null)
            {
                if (ffc.Name == "myFFControl1")
                {
                    SetLastUsedFFControlLB(1);
                }
                else if (ffc.Name == "myFFControl2")
                {
                    SetLastUsedFFControlLB(2);
                }
            }
        }



        /// <summary>
        /// Attaches the shared path-panel handlers to the favorites panel. The right-button handler
        /// goes on the panel itself, which works because PathPanel_MouseRightButtonUp finds the
        /// list box from the original source, not from the sender.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void PanelFavorites_Loaded(object sender, RoutedEventArgs e)
        {

            PanelFavorites.MouseRightButtonUp += PathPanel_MouseRightButtonUp;
            PanelFavorites.Drop += cHelper_ListBox_Drop;
            PanelFavorites.LB.MouseDown += PathPanel_MouseDown;
        }



        /// <summary>
        /// Middle-click handler for the favorites and recent-paths lists that opens the clicked
        /// entry as a new tab.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void PathPanel_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if ((e.ChangedButton == MouseButton.Middle) && (e.ButtonState == MouseButtonState.Pressed))
            {
                // The list box is found by walking up from the clicked element, so a press outside
                // any list box ends here.
                ListBox lb = cHelper.FindAnchestor<ListBox>((DependencyObject)e.OriginalSource);
                if (lb == null)
                {
                    return;
                }

                ListBoxItem item = ItemsControl.ContainerFromElement(lb, e.OriginalSource as DependencyObject) as ListBoxItem;
                if (item == null) return;
                object data = item.Content;

                // Only three content types give a path: PathData and FolderData give FullPath, and
                // DriveData gives DrivePath. Any other content opens no tab.
                String path;
                if (data is PathData)
                {
                    PathData myPathData = (PathData)data;
                    path = myPathData.FullPath;
                }
                else if (data is DriveData)
                {
                    DriveData myDriveData = (DriveData)data;
                    path = myDriveData.DrivePath;
                }
                else if (data is FolderData)
                {
                    FolderData myFolderData = (FolderData)data;
                    path = myFolderData.FullPath;                    
                }
                else return;

                // Tab routing: a sender equal to the first column control goes to tab panel 1, and
                // one equal to the second column goes to tab panel 2. Otherwise Ctrl targets tab
                // panel 2 and a plain middle-click targets tab panel 1. With Ctrl held while the
                // second panel is hidden, no tab is added.
                if (sender == myColumnUserControl1)
                    PanelTabs1.AddTab(path, true);
                else if (sender == myColumnUserControl2)
                    PanelTabs2.AddTab(path, true);
                else if (Keyboard.Modifiers.HasFlag(ModifierKeys.Control))
                {
                    if (Settings.Default.SecondPanelVisible) PanelTabs2.AddTab(path, true);
                }
                else
                    PanelTabs1.AddTab(path, true);


            }
        }



        /// <summary>
        /// Same wiring as the favorites panel, except the right-button handler goes on the inner
        /// list.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void PanelRecentPaths_Loaded(object sender, RoutedEventArgs e)
        {

            PanelRecentPaths.LB.MouseRightButtonUp += PathPanel_MouseRightButtonUp;
            PanelRecentPaths.Drop += cHelper_ListBox_Drop;
            PanelRecentPaths.LB.MouseDown += PathPanel_MouseDown;

        }



        /// <summary>
        /// The sender is cast to TabListControl without a check, so this handler must only be
        /// attached to tab list controls. Double clicks are caught through PreviewMouseDown.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void PanelTabs_Loaded(object sender, RoutedEventArgs e)
        {

            TabListControl myTabControl = (TabListControl)sender;

            myTabControl.LB.MouseRightButtonUp += PathPanel_MouseRightButtonUp;
            myTabControl.Drop += cHelper_ListBox_Drop;
            myTabControl.PreviewMouseDown += Tabs_MouseDoubleClick;

        }



        /// <summary>
        /// Hooked to PreviewMouseDown, so it runs on every press and acts only on the second press
        /// of a double click (ClickCount 2). It then puts the matching column's path box into edit
        /// mode.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void Tabs_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount != 2) return;

            TabListControl myTabControl = cHelper.FindAnchestor<TabListControl>((DependencyObject)e.OriginalSource);
            if (myTabControl == null)
            {
                return;
            }

            // Marking the press handled stops it from tunnelling or bubbling further to the
            // elements inside the tab list.
            e.Handled = true;
            // Only a tab list named PanelTabs2 edits the second column's path. Any other name,
            // including none, edits the first.
            if (myTabControl.Name == "PanelTabs2") myColumnUserControl2.path.Edit();
            else myColumnUserControl1.path.Edit();
            
        }



        /// <summary>
        /// Runs for each browser FFControl as it loads. It attaches the shared handlers, sets the
        /// browser type, starts the notifier and the watcher timer, enables the selection helper,
        /// subscribes SelectionChanged and opens the initial path. SelectionChanged is subscribed
        /// before OpenPath, so selection changes caused by the first open already reach the
        /// handler. NotifierInit and FSWTimerStart sit in this per-control handler, so they run on
        /// each browser's Loaded event.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void myFFControl_Loaded(object sender, RoutedEventArgs e)
        {
            

            FFControl myfav = (FFControl)sender;

            myfav.myFFListBox.PreviewMouseLeftButtonDown += FF_PreviewMouseLeftButtonDown;
            myfav.myFFListBox.PreviewMouseLeftButtonUp += FF_PreviewMouseLeftButtonUp;
            myfav.myFFListBox.PreviewMouseMove += FF_MouseMove;
            myfav.myFFListBox.Drop += cHelper_ListBox_Drop;
            myfav.myFFListBox.MouseRightButtonUp += FF_MouseRightButtonUp;
            myfav.myFFListBox.IsKeyboardFocusWithinChanged += MyFFListBox_IsKeyboardFocusedChanged;


            //Define FFControl Type and its FFListBox reference
            int browsernr = 1;
            // Any control not named myFFControl2 counts as browser 1, and only browser 1 is made
            // the last-used list at load.
            if (myfav.Name == "myFFControl2") browsernr = 2;


            //Default active FFListbox set to 1
            if (browsernr == 1)
                SetLastUsedFFControlLB((ListBox)myfav.myFFListBox);


            // Set Browsers here
            myfav.SetFFType(FFTypes.BROWSER, browsernr);
    

            //Initiate Notify Icon
            NotifierInit();


            //START THE FILESYSTEM WATCHER / Drive Watcher
            FSWTimerStart();


            //Start this initially here, cause FFListBox is still null at start
            myfav.myFFListBox.SetValue(ListBoxSelector.EnabledProperty, true);


            //Update last interact selecttion watcher 
            myfav.myFFListBox.SelectionChanged += myFFListBox_SelectionChanged;

            //Fire up Initial Path on both browsers ...
            myfav.OpenPath(true, false);

        }




        /// <summary>
        /// Ignores which list raised the event and checks both browsers. The one now holding
        /// keyboard focus becomes last used. When focus leaves both, for example to the search
        /// list, the previous value stays.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void MyFFListBox_IsKeyboardFocusedChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (myFFControl1.IsKeyboardFocusWithin)
            {
                SetLastUsedFFControlLB(1);
            }
            else if (myFFControl2.IsKeyboardFocusWithin)
            {
                SetLastUsedFFControlLB(2);
            }
        }




        /// <summary>
        /// Gives the search result list the same mouse, drag and drop handlers as the browsers,
        /// with two differences. MouseMove is hooked on the bubbling event, and there is no
        /// keyboard-focus tracking, so searching never changes the last-used browser. Both column
        /// controls are also docked as part of this initialisation.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SearchControl_Init()
        {
            SearchControl.myFFListBox.PreviewMouseLeftButtonDown += FF_PreviewMouseLeftButtonDown;
            SearchControl.myFFListBox.PreviewMouseLeftButtonUp += FF_PreviewMouseLeftButtonUp;
            SearchControl.myFFListBox.MouseMove += FF_MouseMove;
            SearchControl.myFFListBox.Drop += cHelper_ListBox_Drop;
            SearchControl.myFFListBox.MouseRightButtonUp += FF_MouseRightButtonUp;



            // Set FFC Browsers here
            SearchControl.SetFFType(FFTypes.SEARCHER, 0);

            //Start this initially here, cause FFListBox is still null at start
            SearchControl.myFFListBox.SetValue(ListBoxSelector.EnabledProperty, true);

            ColumnUserControl1Dock();
            ColumnUserControl2Dock();

        }



        /// <summary>
        /// The droplist gets the shared click, drag and context handlers, but its Drop goes to
        /// Droplist_Drop. That handler adds items to the droplist's own collection instead of using
        /// the shared drop handler.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void DroplistControl_Init()
        {

            // Configure Droplist Filtype
            DroplistControl.SetFFType(FFTypes.DROPLIST, 0);


            DroplistControl.myFFListBox.Drop += Droplist_Drop;
            DroplistControl.myFFListBox.PreviewMouseLeftButtonDown += FF_PreviewMouseLeftButtonDown;
            DroplistControl.myFFListBox.PreviewMouseLeftButtonUp += FF_PreviewMouseLeftButtonUp;
            DroplistControl.myFFListBox.MouseMove += FF_MouseMove;
            DroplistControl.myFFListBox.MouseRightButtonUp += FF_MouseRightButtonUp;

            //Start this initially here, cause FFListBox is still null at start
            DroplistControl.myFFListBox.SetValue(ListBoxSelector.EnabledProperty, true);

        }



        /// <summary>
        /// Accepts only FileDrop data. Each dropped path becomes FileData when cHelperFiles.isFile
        /// reports a file; otherwise it becomes FolderData, so any path not reported as a file is
        /// wrapped as a folder. The whole batch is added in one call.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void Droplist_Drop(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                List<Object> myFileCollection = new List<object>();
                foreach (var item in ((System.Collections.IEnumerable)e.Data.GetData(DataFormats.FileDrop)))
                {
                    
                    if (cHelperFiles.isFile((string)item))
                    {
                        myFileCollection.Add(new FileData(new FileInfo((string)item)));
                    }
                        
                    else
                        myFileCollection.Add(new FolderData(new DirectoryInfo((string)item)));
                }

                DroplistControl.AddToFileCollection(myFileCollection);
            }
        }



        /// <summary>
        /// A preview handler, so the eject and open-right buttons inside a drive item act before
        /// the list handles the press. The button's name picks the action, and any other button
        /// passes through untouched.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void myDrivesControl_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {

            Button button = cHelper.FindAnchestor<Button>((DependencyObject)e.OriginalSource);
            if (button == null) return;
            
            if (button.Name.ToString().Equals("DriveEject"))
            {
                ListBoxItem item = cHelper.FindAnchestor<ListBoxItem>((DependencyObject)e.OriginalSource);
                if (item == null)
                {
                    return;
                }
                // The enclosing item's content is cast straight to DriveData, so these buttons are
                // expected only inside drive items.
                DriveData myDriveData = (DriveData)item.Content;               
                e.Handled = true;
                this.EjectDrive(myDriveData.DrivePath);
            }

            else if (button.Name.ToString().Equals("DriveOpenRight"))
            {
                ListBoxItem item = cHelper.FindAnchestor<ListBoxItem>((DependencyObject)e.OriginalSource);
                if (item == null)
                {
                    return;
                }
                DriveData myDriveData = (DriveData)item.Content;
                e.Handled = true;

                // Opening on the right sets the second binder directly, without the
                // SecondPanelVisible check that myDrivesControl_MouseLeftButtonUp applies.
                mPathBinder2 = new Tuple<string, string>(myDriveData.DrivePath, "");


            }
        }



        /// <summary>
        /// Ejects the drive of the path currently held in the first binder.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void EjectDrive_Click(object sender, RoutedEventArgs e)
        {
            this.EjectDrive(mPathBinder1.Item1);
        }



        /// <summary>
        /// Reduces the path to its root, so "E:\Docs\a.txt" becomes "E:\". Any binder whose path
        /// contains that root is first moved to the system drive's root: a SystemDirectory of
        /// "C:\Windows\System32" gives "C:\". The shell eject verb runs only after that, so neither
        /// browser points at the drive being ejected.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void EjectDrive(String drive)
        {
            drive = Path.GetPathRoot(drive);

            MyEventAggregator.InfoMessage("Ejecting " + drive + "...");

            //Don't allow to eject used drives
            if (mPathBinder1.Item1 != null && mPathBinder1.Item1.Contains(drive))
                mPathBinder1 = new Tuple<string, string>(Path.GetPathRoot(Environment.SystemDirectory), "");
            if (mPathBinder2.Item1 != null && mPathBinder2.Item1.Contains(drive))
                mPathBinder2 = new Tuple<string, string>(Path.GetPathRoot(Environment.SystemDirectory), "");



            // Runs the "eject" shell verb on a one-item collection holding the drive root.
            ShellContextMenuCommandRun(new StringCollection { drive }, "eject");



        }



        /// <summary>
        /// Left click on a drive. Ctrl, or the remember-last-browser setting with browser 2 used
        /// last, sends the drive to the second binder, but only while the second panel is visible.
        /// Otherwise the drive goes to the first binder.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void myDrivesControl_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {

            ListBoxItem item = ItemsControl.ContainerFromElement((ListBox)sender, e.OriginalSource as DependencyObject) as ListBoxItem;
            
            if (item == null) return;

            DriveData myDriveData = (DriveData)item.Content;

            if (Keyboard.Modifiers.HasFlag(ModifierKeys.Control) || (Settings.Default.RemeberLastUsedBrowser && cHelper.LastUsedBrowser == 2))
            {
                if(Settings.Default.SecondPanelVisible) mPathBinder2 = new Tuple<string, string>(myDriveData.DrivePath, "");
            }
            else
            {
                
                mPathBinder1 = new Tuple<string, string>(myDriveData.DrivePath, "");

                // The Ctrl-click tip is shown only while its setting is true, and the setting is
                // cleared right after. A plain click therefore shows it once, and only when the
                // second panel is visible.
                if(Settings.Default.TipDriveCtrlClick && Settings.Default.SecondPanelVisible)
                {

                    MyEventAggregator.TwoMessages(true, (String)Application.Current.FindResource("MSG_T_TipDriveCtrlClick"), "");
                    Settings.Default.TipDriveCtrlClick = false;
                }
            }

        }



        /// <summary>
        /// Right click on a drive item opens the quick context menu for its path. Clicks between
        /// items and non-DriveData content are ignored.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void myDrivesControl_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {

            ListBoxItem item = ItemsControl.ContainerFromElement((ListBox)sender, e.OriginalSource as DependencyObject) as ListBoxItem;
            if (item != null)
            {
                if (item.Content is DriveData)
                {
                    DriveData myDriveData = (DriveData)item.Content;

                    OpenQuickContextMenuOne(myDriveData.DrivePath, item, FileItemType.Drive);
                }

            }

        }



        /// <summary>
        /// The watcher list gets the shared handlers. The watched drive and its label are set only
        /// when the saved Workdrive directory exists; otherwise both are left as they are.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void WatcherControl_Init()
        {

            WatcherControl.myFFListBox.PreviewMouseLeftButtonDown += FF_PreviewMouseLeftButtonDown;
            WatcherControl.myFFListBox.PreviewMouseLeftButtonUp += FF_PreviewMouseLeftButtonUp;
            WatcherControl.myFFListBox.MouseMove += FF_MouseMove;
            WatcherControl.myFFListBox.Drop += cHelper_ListBox_Drop;
            WatcherControl.myFFListBox.MouseRightButtonUp += FF_MouseRightButtonUp;





            // Configure Watcherview Filtype
            WatcherControl.SetFFType(FFTypes.WATCHER, 0);

            if (Directory.Exists(Settings.Default.Workdrive))
            {
                WatcherControl.SetWatchDrive(Settings.Default.Workdrive);
                WatcherDriveTxt.Text = Settings.Default.Workdrive;
            }

        }



        /// <summary>
        /// Shared right-click handler for the favorites, recent-paths and tab lists. Only content
        /// whose type is exactly PathData opens the menu, so a subclass of PathData would not match
        /// this test.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void PathPanel_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {

            ListBox lb = cHelper.FindAnchestor<ListBox>((DependencyObject)e.OriginalSource);
            ListBoxItem item = ItemsControl.ContainerFromElement(lb, e.OriginalSource as DependencyObject) as ListBoxItem;
            if (item == null) return;

            if (item.Content.GetType() == typeof(PathData))
            {
                PathData myPathData = (PathData)item.Content;

                OpenQuickContextMenuOne(myPathData.FullPath, item, FileItemType.FOLDER_PATH);
            }

        }





        /// <summary>
        /// Builds the copy, move and unknown-operation drag cursors from the dragged paths.
        /// FF_MouseMove calls this before each DoDragDrop, so Drag_GiveFeedback shows cursors for
        /// the current selection.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void CursorsCreate(StringCollection dragSelection)
        {
            CursorCopy = CursorHelper.CreateCursor("COPY", dragSelection);
            CursorMove = CursorHelper.CreateCursor("MOVE", dragSelection);
            CursorUnknownOperation = CursorHelper.CreateCursor("", dragSelection);
        }



        /// <summary>
        /// Handles a drop that carries one virtual file. The name is read from the
        /// "FileGroupDescriptorW" stream and the bytes from the "FileContents" memory stream, which
        /// are then written into path.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void FilesDropFailOnDropFromChrome(DragEventArgs e, string path)
        {
            //Dropfile clutter outlook
            DataObject dataObject = new DataObject(e.Data);

            Stream contents = (Stream)e.Data.GetData("FileGroupDescriptorW");

            // maximum possible path is 260. So file name must be smaller then 260 UTF-16 characters,
            // its closing zero included, which end by offset 76 + 520 = 596
            byte[] bInfo = new byte[596];
            // A single Read call may return fewer than 596 bytes. The return value is ignored, so
            // any bytes not read stay zero and end the name early.
            contents.Read(bInfo, 0, 596); // now contents are in byte format

            StringBuilder str = new StringBuilder("");
            // The file name is read two bytes (one UTF-16 character) at a time starting at offset
            // 76 of the descriptor buffer and stops at the first zero character.
            for (int i = 76; bInfo[i] != 0 || bInfo[i + 1] != 0; i += 2)
            {
                // Low byte first, then high byte, as UTF-16 little-endian stores each character.
                str.Append((char)(bInfo[i] | bInfo[i + 1] << 8));
            }
            contents.Close();

            // Without FileContents only the name is read and nothing is written. A missing target
            // folder also ends the drop without a message.
            if (e.Data.GetDataPresent("FileContents", false) == true)
            {
                MemoryStream stream = (MemoryStream)e.Data.GetData("FileContents", false);

                if (!Directory.Exists(path)) return;

                try
                {

                    // CombineInFolder throws for a name that would land outside path. The catch
                    // turns that, like any create or write error, into an error message.
                    string strPath = CombineInFolder(path, str.ToString());

                    FileStream fs = File.Create(strPath);
                    stream.WriteTo(fs);
                    fs.Close();
                }
                catch (Exception F_ody)
                {
                    MyEventAggregator.TwoMessages(false, "", F_ody.Message.ToString());
                }
            }
        }



        /// <summary>
        /// Multi-file drop. Names and content streams from OutlookDataObject are paired by index,
        /// and each stream is written directly under its final name. A failure on one file is
        /// reported and the loop goes on; that includes an index with no matching stream.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void FilesDropDEL(DragEventArgs e, string path)
        {
            //Dropfile clutter outlook; OutlookDataObject turns the descriptor into names and the
            // contents into one stream a file
            OutlookDataObject dataObject = new OutlookDataObject(e.Data);
            string[] names = (string[])dataObject.GetData("FileGroupDescriptorW");
            MemoryStream[] streams = (MemoryStream[])dataObject.GetData("FileContents");



            // The folder is checked only after the data has been read, so a missing folder drops
            // everything without a message.
            if (!Directory.Exists(path)) return;


            for (int i = 0; i < names.Length; i++)
            {
                try
                {
                    //process the streams to disk
                    string fileName = names[i];
                    MemoryStream stream = streams[i];

                    string tempName = cHelperFiles.GetRandomTempName();

                    string fileName1 = CombineInFolder(path, fileName);
                    FileStream fs = File.Create(fileName1);
                    stream.WriteTo(fs);
                    fs.Close();
                }
                catch (Exception F_ody)
                {
                    MyEventAggregator.TwoMessages(false, "", F_ody.Message.ToString());
                }
            }
        }



        /// <summary>
        /// Like FilesDropDEL, but it prefers the Unicode descriptor when present and falls back to
        /// the ANSI one. Each file is written under a temp-prefixed name, then queued on the batch
        /// worker to be renamed to its final name.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OutlookDrop(DragEventArgs e, string path)
        {
            //Dropfile clutter outlook
            string desiredOutlookData = "FileGroupDescriptor";

            try
            {

                OutlookDataObject dataObject = new OutlookDataObject(e.Data);

                if (e.Data.GetDataPresent("FileGroupDescriptorW")) desiredOutlookData = "FileGroupDescriptorW";

                string[] names = (string[])dataObject.GetData(desiredOutlookData);
                MemoryStream[] streams = (MemoryStream[])dataObject.GetData("FileContents");


                if (!Directory.Exists(path)) return;


                //Get next free taskID for batchprocessing
                int batchID = MyTaskmasterControl.BatchWorker.GetNextTaskID();


                // Every file of this drop is queued under the one batch ID fetched just above.
                for (int i = 0; i < names.Length; i++)
                {
                    try
                    {
                        //process the streams to disk
                        string fileName = names[i];
                        MemoryStream stream = streams[i];

                        string tempName = cHelperFiles.GetRandomTempName();

                        // Both names go through CombineInFolder, so an escaping name fails only
                        // its own file. Example: temp name "t1" and file "a.msg" are written to
                        // path\t1a.msg, and the rename to path\a.msg is queued.
                        string fileName0 = CombineInFolder(path, tempName + fileName);
                        string fileName1 = CombineInFolder(path, fileName);
                        FileStream fs = File.Create(fileName0);
                        stream.WriteTo(fs);
                        fs.Close();


                        //Taskmaster: add Rename Operation after stream has been written
                        MyTaskmasterControl.BatchWorker.AddFile(fileName0, fileName1, batchID);


                    }
                    catch (Exception F_ody)
                    {
                        MyEventAggregator.TwoMessages(false, "", F_ody.Message.ToString());
                    }
                }
            }


            //Ensure correct Outlook Version, handle Exception on downlevel drag 
            catch (Exception F_ody)
            {
                // The outer catch covers failures outside the per-file loop, such as reading the
                // descriptor or contents. With the ANSI fallback the message carries a version
                // hint; otherwise it reports a general data issue.
                if (desiredOutlookData == "FileGroupDescriptor")
                    MyEventAggregator.TwoMessages(false, "", "Invalid Outlook data. Are you using the latest Outlook?" + F_ody.Message.ToString().TrimEnd('\r', '\n'));
                else
                    MyEventAggregator.TwoMessages(false, "", "Issue with Dropped data: " + F_ody.Message.ToString().TrimEnd('\r', '\n'));
            }


        }



        /// <summary>
        /// Joins name to folder and returns the full path, or throws ArgumentException when the
        /// result is not inside folder. baseFull is folder with trailing separators trimmed and
        /// exactly one added back. So "C:\Drop" and "C:\Drop\" both become "C:\Drop\", and the root
        /// "C:\" stays "C:\".
        /// </summary>
        private static string CombineInFolder(string folder, string name)
        {
            string baseFull = Path.GetFullPath(folder).TrimEnd(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar) + System.IO.Path.DirectorySeparatorChar;
            string full = Path.GetFullPath(Path.Combine(folder, name));
            // With folder "C:\Drop", "a.txt" gives "C:\Drop\a.txt" and passes, while "..\a.txt"
            // gives "C:\a.txt" and throws. The trailing separator in baseFull also rejects a
            // sibling such as "C:\DropX\a". Case is ignored.
            if (!full.StartsWith(baseFull, StringComparison.OrdinalIgnoreCase))
                throw new ArgumentException("File name is outside the target folder: " + name);
            return full;
        }



        /// <summary>
        /// Starts a drag from a file list once the held left button has moved further from
        /// startPoint than the system minimum drag distance. The item that gets selected is
        /// startPointItem, recorded at the press, not the item now under the pointer.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void FF_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton != MouseButtonState.Pressed) return;

            Point mousePos = e.GetPosition(null);
            Vector diff = startPoint - mousePos;

            

            if (e.LeftButton == MouseButtonState.Pressed
                && (Math.Abs(diff.X) > SystemParameters.MinimumHorizontalDragDistance ||
                    Math.Abs(diff.Y) > SystemParameters.MinimumVerticalDragDistance))
            {
                //Item is streamlined via original source
                ListBoxItem item = cHelper.FindAnchestor<ListBoxItem>((DependencyObject)e.OriginalSource);

                //Abort on no item
                if (item == null) return;

                //cast ListBox
                ListBox mylb = (ListBox)sender;

                //Abort on no item
                ListBoxItem myListboxItem = startPointItem;
                if (myListboxItem == null) return;


                // The pressed item is selected before SelectedItems is read, so dragging an
                // unselected item still includes it.
                myListboxItem.IsSelected = true;


                Stopwatch DragdropStopwatch = new Stopwatch();
                DragdropStopwatch.Start();
                DragdropStopwatch.Stop();


                if (mylb.SelectedItems.Count > 1)
                {
                    if (dragcount == 1)
                    {
                        item.IsSelected = false;
                    }
                }


                // Only FileData and FolderData entries give paths. If none are selected, no drag
                // starts.
                StringCollection draggedselection = new StringCollection();
                foreach (var it in mylb.SelectedItems)
                {
                    if (it is FileData)
                    {
                        draggedselection.Add(((FileData)it).FullPath);
                    }
                    else if (it is FolderData)
                        draggedselection.Add(((FolderData)it).FullPath);
                }

                if (draggedselection.Count < 1) return;

                //Max Path Fail
                bool startCopyProcedure = true;
                // A single over-long path cancels the whole drag with one message, and the move
                // event is marked handled.
                foreach (string selectedItem in draggedselection)
                {
                    if (cHelperFiles.IsPathTooLong(selectedItem))
                    {
                        startCopyProcedure = false;
                        break;
                    }
                }


                if (!startCopyProcedure)
                {
                    MyEventAggregator.TwoMessages(false, "", (String)Application.Current.FindResource("MSG_F_CopyErrorPathLong"));
                    e.Handled = true;
                    return;
                }
                else
                {

                    // The droplist's expanded state is saved before it is shown, so after the drag
                    // it is minimised again only if it was collapsed before.
                    bool isDropListVisible = isDropListExpanded();

                    if (Settings.Default.AutoExpandDropList) DropListShow();
                    else DropListPopup.Visibility = Visibility.Visible; //Show DropListControl DropArea

                    string dataFormat = DataFormats.FileDrop;


                    //here you build your IDataObject differently depending on your needs
                    DataObject dataObject = new DataObject();
                    dataObject.SetFileDropList(draggedselection);

                    CursorsCreate(draggedselection);
                    try
                    {
                        // DoDragDrop blocks until a drop or a cancel. The feedback handler is
                        // attached just for this drag and removed afterwards, and the returned
                        // effect is not used.
                        DragDrop.AddGiveFeedbackHandler(this, Drag_GiveFeedback);
                        DragDropEffects result = DragDrop.DoDragDrop((DependencyObject)mylb, dataObject, DragDropEffects.All);
                        DragDrop.RemoveGiveFeedbackHandler(this, Drag_GiveFeedback);
                    }
                    catch (Exception F_ody)
                    {
                        MessageBox.Show(F_ody.ToString());
                    }

                    // Clearing startPointItem stops further moves with the button still held from
                    // starting another drag.
                    startPointItem = null;

                    if (Settings.Default.AutoExpandDropList)
                    {
                        if (!isDropListVisible) GridBehaviour.MinimizeRow(ParentGrid, MainGrid, 1);
                    }

                    else DropListPopup.Visibility = Visibility.Collapsed; //Hide DropListControl DropArea


                }
            }

            

        }



        /// <summary>
        /// Runs repeatedly during a drag. Only an effect of exactly Copy or exactly Move gets a
        /// custom cursor; any other effect, including combined flags, uses default cursors. With
        /// DragAsSystem set, the unknown-operation cursor is shown when the copy cursor exists.
        /// Otherwise Ctrl shows the copy cursor and no Ctrl shows the move cursor. When the chosen
        /// cursor is null, UseDefaultCursors is left unchanged.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void Drag_GiveFeedback(object sender, GiveFeedbackEventArgs e)
        {
            customCursor = null;

            if ((e.Effects == DragDropEffects.Copy) || (e.Effects == DragDropEffects.Move))
            {

                //Respect Settings Default for Drag System and OneCommander Cursors
                if (Settings.Default.DragAsSystem)
                {
                    if (CursorCopy != null)
                    {
                        e.UseDefaultCursors = false;
                        Mouse.SetCursor(CursorUnknownOperation);
                    }
                }
                else
                {    //Determine OneCommander operations via CTRL drag / CTRL+SHIFT
                    if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                    {
                        if (CursorCopy != null)
                        {
                            e.UseDefaultCursors = false;
                            Mouse.SetCursor(CursorCopy);
                        }
                    }
                    else
                    {
                        if (CursorMove != null)
                        {
                            e.UseDefaultCursors = false;
                            Mouse.SetCursor(CursorMove);
                        }
                    }

                }
            }

            else e.UseDefaultCursors = true;


            // The event is always marked handled once the cursor choice is made.
            e.Handled = true;
        }

        /// <summary>
        /// On release, startPointItem is cleared so later moves cannot drag. A release within 10
        /// units of startPoint, with no Ctrl or Shift held, counts as a click on the item under the
        /// pointer.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void FF_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {


            startPointItem = null;

            //Actual ListBox Scope
            ListBox lb = (ListBox)sender;
            if (lb == null) return;

            ListBoxItem item = ItemsControl.ContainerFromElement((ListBox)sender, e.OriginalSource as DependencyObject) as ListBoxItem;
            if (item != null)
            {

                Point mousePos = e.GetPosition(null);

                double distance = cHelper.Distance(startPoint, mousePos);



                //mouselifted up after drag was complete, fixate selection if drag was cancelled cause multiselection is restored otherwise
                if (distance < 10f)
                {

                    // With Ctrl or Shift held, the selection stays as the list box made it.
                    if (!Keyboard.IsKeyDown(Key.LeftCtrl) && !Keyboard.IsKeyDown(Key.RightCtrl) && !Keyboard.IsKeyDown(Key.LeftShift) && !Keyboard.IsKeyDown(Key.RightShift))
                    {
                        if (e.OriginalSource is Border)
                        {
                            Border mydrill = (Border)e.OriginalSource;
                            // Clicking the HasSubfoldersArrow border opens the item in its
                            // FFControl instead of changing the selection.
                            if (mydrill.Name != null && mydrill.Name == "HasSubfoldersArrow")
                            {
                                FFControl myffc = cHelper.GetFFControlFromLB(lb);
                                myffc.OpenItem(item.Content);
                                return;
                            }
                        }
                        // Otherwise the multi-selection kept for a possible drag collapses to just
                        // the clicked item.
                        lb.UnselectAll();
                        item.IsSelected = true;
                    }


                }
            }
        }

    }
}
