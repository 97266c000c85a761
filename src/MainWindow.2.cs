/*
 * Event handlers for the main window: resizing the rows between the splitters, turning
 * drag-and-drop and clipboard pastes into files in the target folder, the shell context menu,
 * file-system and drive notifications, refreshing on window activation, and expanding or
 * collapsing the column panels. File copies and moves are not done in these handlers. They are
 * queued with MyTaskmasterControl.BatchWorker.AddFiles and then started with BatchWorker.Run. Work
 * that arrives from other threads (watcher events, timer ticks, new drives) is posted back to the
 * UI thread through the Dispatcher. Shared window state read here includes DragStartTime,
 * ProgramStartTime, ClipboardOldDataHash, FSWTimer and Blockers.AnimationInProgress.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace Melratra
{
    public partial class MainWindow : Window
    {
        #region Gridsplitter events
        /// <summary>
        /// Toggles the splitter's own grid row. A row taller than 100 px is minimized and any
        /// shorter row is maximized, so a 300 px row shrinks and a 24 px row grows. PanelBrowser is
        /// held at a fixed height while the animation runs and is released afterwards.
        /// </summary>
        private async void SimpleGridSplitter_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            int row = Grid.GetRow((SimpleGridSplitter)sender);

            if (this.MainGrid.ActualHeight < 0) return;

            PanelBrowser.Height = this.MainGrid.ActualHeight;

            if (this.MainGrid.RowDefinitions[row].ActualHeight > 100)
                GridBehaviour.MinimizeRow(this.ParentGrid as Grid, this.MainGrid, row);
            else
                GridBehaviour.MaximizePanel(this.ParentGrid as Grid, this.MainGrid, row);

            // Polls every 100 ms. The await keeps the UI thread free, and the height is released
            // only after the animation flag clears.
            while (Blockers.AnimationInProgress)
            {
                await Task.Delay(100);
            }

            PanelBrowser.Height = Double.NaN;
        }
        #endregion

        #region Drag drop events

        /// <summary>
        /// Works out a destination folder from where the drop landed, then tries the drag formats
        /// in order: a file list is queued for copy or move; virtual-file descriptors go to
        /// OutlookDrop; HTML has its first image src downloaded or its text saved; plain text
        /// becomes a URL shortcut, a download or a .txt file. The batch worker is started at the
        /// end.
        /// </summary>
        private async void cHelper_ListBox_Drop(object sender, DragEventArgs e)
        {
            // don't attempt to drop until 0.7 seconds after drag 
            // operation start to avoid click-and-drop (#704)
            if ((DateTime.Now - this.DragStartTime).TotalSeconds < 0.7) return;
            // Copy over files

            ListBox sourceListBox = cHelper.FindAnchestor<ListBox>((DependencyObject)e.OriginalSource);

            // A drop that did not land inside a ListBox does nothing.
            if (sourceListBox == null) return;

            String destinationPath = "";

            // Dropping on an item uses that item's folder. A FileData item gives its parent
            // folder, so dropping onto a file puts the data next to it.
            ListBoxItem li = cHelper.FindAnchestor<ListBoxItem>((DependencyObject)e.OriginalSource);

            if (li == null)
            {
                // Both ancestors are looked up. An FFControl wins only when its type is BROWSER;
                // otherwise a FolderListBox path is used.
                FFControl ffc = cHelper.FindAnchestor<FFControl>((DependencyObject)e.OriginalSource);
                FolderListBox flb = cHelper.FindAnchestor<FolderListBox>((DependencyObject)e.OriginalSource);
                if (ffc != null && ffc.GetFFType() == FFTypes.BROWSER)
                {
                    destinationPath = ffc.mPath.Item1;
                }
                else if (flb != null)
                {
                    destinationPath = flb.pPath;
                }
                else
                {
                    return; // no valid drop target outside listbox
                }
            }
            else if (li.Content.GetType() == typeof(FolderData))
            {
                FolderData f = (FolderData)li.Content;
                destinationPath = f.FullPath;
            }
            else if (li.Content.GetType() == typeof(PathData))
            {
                PathData f = (PathData)li.Content;
                destinationPath = f.FullPath;
            }
            else if (li.Content.GetType() == typeof(DriveData))
            {
                DriveData f = (DriveData)li.Content;
                destinationPath = f.DrivePath;
            }
            else if (li.Content.GetType() == typeof(FileData))
            {
                FileData f = (FileData)li.Content;
                destinationPath = f.ParentPath;
            }
            else
            {
                MyEventAggregator.TwoMessages(false, "", "Drop canceled");
                return;
            }

            bool dropDone = false;
            bool textSaved = false;

            String[] dragDataFormats = e.Data.GetFormats(true);


            // A file list is turned into a batch job. An exception anywhere here, such as an empty
            // list reaching index 0, leaves dropDone false, so the other formats below are still
            // tried.
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                try
                {
                    string[] MyDragAndDropFileList = (string[])e.Data.GetData(DataFormats.FileDrop);

                    StringCollection myStringCollection = new StringCollection();
                    myStringCollection.AddRange(MyDragAndDropFileList);

                    // With DragAsSystem on, the choice depends on the drive: on the same root,
                    // moving is the default and Ctrl copies; across roots, copying is the default
                    // and Shift moves. For example, C:\a.txt dropped on C:\Docs is moved, but on
                    // D:\ it is copied. Only the first file's root is compared.
                    if (Properties.Settings.Default.DragAsSystem)
                    {
                        string sourceRoot = Alphaleonis.Win32.Filesystem.Path.GetPathRoot(MyDragAndDropFileList[0]);
                        string destinationRoot = Alphaleonis.Win32.Filesystem.Path.GetPathRoot(destinationPath);
                        string command;
                        if (sourceRoot == destinationRoot)
                        {
                            if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                                command = "copy";
                            else
                                command = "move";
                        }
                        else
                        {
                            if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
                                command = "move";
                            else
                                command = "copy";
                        }

                        // AddFiles only queues the job; nothing runs until BatchWorker.Run at the
                        // end of the handler. The message reports the count through a format
                        // string from the application resources.
                        await MyTaskmasterControl.BatchWorker.AddFiles(myStringCollection, destinationPath, command);
                        MyEventAggregator.InfoMessage(string.Format(Application.Current.FindResource("MSG_I_TaskmasterItemsAdded") as string, myStringCollection.Count));
                    }
                    else
                    {
                        // Without DragAsSystem the drive is ignored: Ctrl copies and anything else
                        // moves.
                        String command;
                        if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                            command = "copy";
                        else
                            command = "move";

                        await MyTaskmasterControl.BatchWorker.AddFiles(myStringCollection, destinationPath, command);
                        MyEventAggregator.InfoMessage(string.Format(Application.Current.FindResource("MSG_I_TaskmasterItemsAdded") as string, myStringCollection.Count));
                    }
                    dropDone = true;

                }
                catch (Exception ex)
                {

                }

            }

            // Reached when no file list was queued, or when the drag also carries the Mozilla
            // native-image format, so an image dragged from a browser is handled again even after
            // its file list was queued. The braceless if takes the whole if/else-if chain below as
            // its single statement.
            if (dropDone == false || e.Data.GetDataPresent("application/x-moz-nativeimage"))
                if ((e.Data.GetDataPresent("FileGroupDescriptor")) || (e.Data.GetDataPresent("FileGroupDescriptorW")))
                {

                    OutlookDrop(e, destinationPath);

                }
                else if (e.Data.GetDataPresent("text/html"))
                {

                    try
                    {
                        // The HTML format can arrive either as a string or as a MemoryStream of
                        // raw bytes.
                        Object myObject = e.Data.GetData("text/html");
                        String myHTMLstring = String.Empty;

                        if (myObject is String)
                        {
                            myHTMLstring = (String)myObject;
                        }
                        else if (myObject is MemoryStream)
                        {
                            MemoryStream myMemoryStream = (MemoryStream)myObject;
                            byte[] myByteArray = new byte[myMemoryStream.Length];
                            myMemoryStream.Read(myByteArray, 0, (Int32)myMemoryStream.Length);
                            // The encoding is guessed from the second byte: zero means UTF-16
                            // little-endian, anything else is read as ASCII. For example, "<h" in
                            // UTF-16 is 3C 00 68 00, so byte 1 is zero. A stream shorter than two
                            // bytes throws and lands in the catch.
                            if (myByteArray[1] == '\0')
                            {
                                myHTMLstring = Encoding.Unicode.GetString(myByteArray);
                            }
                            else
                            {
                                myHTMLstring = Encoding.ASCII.GetString(myByteArray);
                            }
                        }

                        // Only the first src="..." attribute is used. Its value must be an
                        // absolute URI, or the Uri constructor throws and nothing is saved.
                        Regex myRegularExpression = new Regex("src=\"([^\"]*)\"");
                        Match myMatch = myRegularExpression.Match(myHTMLstring);
                        if (myMatch.Success)
                        {
                            Uri myUri = new Uri(myMatch.Groups[1].Value);


                            // The file name is the text after the last '/', with any query
                            // removed. For example, a URI ending in /img/cat.png?w=200 gives
                            // "cat.png?w=200" and then "cat.png".
                            string newName = myUri.ToString().Substring(myUri.ToString().LastIndexOf("/") + 1);
                            int endIndex = newName.IndexOf("?");
                            if (endIndex > -1) newName = newName.Substring(0, newName.IndexOf("?"));

                            newName = cHelperFiles.GetPathClean(newName);

                            string fullOutputPath = Alphaleonis.Win32.Filesystem.Path.Combine(destinationPath, newName);


                            using (System.Net.WebClient myWebClient = new System.Net.WebClient())
                            {
                                // DownloadFile is synchronous, so the drop handler waits here
                                // until the file is written.
                                myWebClient.DownloadFile(myUri, fullOutputPath);
                            }

                            e.Handled = true;
                        }
                        else
                        {
                            // HTML without an image src falls back to saving the plain text.
                            // textSaved stops the Text block below from saving it a second time.
                            if (e.Data.GetDataPresent("Text"))
                            {
                                string dragText = (string)e.Data.GetData("Text");
                                cHelperFiles.CreateFile(destinationPath, "txt", dragText);
                                textSaved = true;
                            }

                        }

                    }
                    catch (Exception ex)
                    {

                    }

                }


            // This runs even when an earlier branch already handled the drop, so a dragged link
            // can also produce a shortcut here; text the HTML branch saved is not saved twice.
            if (e.Data.GetDataPresent("Text"))
            {
                try
                {
                    string dragText = (string)e.Data.GetData("Text");
                    if (dragText.Contains("http://") || dragText.Contains("https://"))
                    {
                        cHelperFiles.CreateShortcutFromUrl(destinationPath, dragText);

                        string maybeUrl = dragText.Substring(0, 4);

                        if (dragText.Length > 7 && dragText.Substring(0, 4) == "http")
                        {
                            using (System.Net.WebClient myWebClient = new System.Net.WebClient())
                            {
                                // The URL is cleaned and resolved first. The saved name comes from
                                // the resolved URL's last path segment, with the query stripped as
                                // in the HTML branch.
                                string finalURL = cHelperFiles.GetFinalURL(cHelperFiles.GetCleanURL(dragText));


                                string newName = finalURL.Substring(finalURL.LastIndexOf("/") + 1);
                                int endIndex = newName.IndexOf("?");
                                if (endIndex > -1) newName = newName.Substring(0, endIndex);

                                newName = cHelperFiles.GetPathClean(newName);

                                string fileExt = Alphaleonis.Win32.Filesystem.Path.GetExtension(newName);

                                string fullOutputPath = Alphaleonis.Win32.Filesystem.Path.Combine(destinationPath, newName);

                                // Only names with an extension are downloaded. A URL ending in
                                // /page gets just the shortcut, while one ending in /file.zip is
                                // also fetched in the background.
                                if (!string.IsNullOrWhiteSpace(fileExt))
                                    myWebClient.DownloadFileAsync(new Uri(finalURL), fullOutputPath);

                            }
                        }
                    }
                    else if (!textSaved)
                        cHelperFiles.CreateFile(destinationPath, "txt", dragText);
                }
                catch (Exception ex)
                {

                }
            }


            // Run is called on every drop that reaches this point, whether or not anything was
            // queued.
            MyTaskmasterControl.BatchWorker.Run();
        }
        #endregion

        #region Shell context menu
        /// <summary>
        /// Builds a handler that captures the selected paths. The "paste" verb is done by the
        /// program's own paste into f[0], and ExecuteShellCommand is set to false so the shell does
        /// not also paste. All other verbs go on to the shell.
        /// </summary>
        private EventHandler<Jam.Shell.BeforeShellCommandEventArgs> afterContextMenuShow(List<string> f)
        {
            return (o, args) =>
            {
                var verb = args.Verb;

                switch (verb)
                {
                    case "paste":

                        ShellContextMenuPasteRun(f[0]);

                        args.ExecuteShellCommand = false;

                        break;
                    default:


                        break;

                }
            };
        }

        private void commandRun(StringCollection f, string command)
        {
            // Posts the command to the UI thread's dispatcher, so it runs after the current work
            // there finishes.
            Dispatcher.BeginInvoke((System.Action)(() =>
            {
                ShellContextMenuCommandRun(f, command);
            }));
        }


        #endregion

        #region Clipboard
        /// <summary>
        /// Clipboard formats are checked in order: a file list is queued with the recorded copy or
        /// move operation and started at once; text is saved as a .txt file; an image is passed to
        /// the image overload of CreateFile. Text is checked before the image, so a clipboard
        /// holding both produces a text file.
        /// </summary>
        private async void TheWin_CommandExecute_Paste(string destination)
        {
            StringCollection myStringCollection = null;
            if (Clipboard.ContainsFileDropList())
            {
                try
                {
                    myStringCollection = Clipboard.GetFileDropList();
                }
                catch (Exception ex)
                {
                    MyEventAggregator.TwoMessages(false, "", @"Clipboard data format is invalid. Please report which program sent it");
                    return;
                }
                if (myStringCollection == null)
                {
                    MyEventAggregator.TwoMessages(false, "", @"Clipboard has invalid files. Please report");
                    return;
                }

                // Without a recorded operation the files are not queued; an empty or whitespace
                // result aborts with a message.
                string operation = ClipboardGetOperation();
                if (String.IsNullOrWhiteSpace(operation))
                {
                    MyEventAggregator.TwoMessages(false, "", @"Clipboard operation was not set");
                    return;
                }

                await MyTaskmasterControl.BatchWorker.AddFiles(myStringCollection, destination, operation);
                MyTaskmasterControl.BatchWorker.Run();
                return;
            }

            if (Clipboard.ContainsText())
            {
                try
                {
                    String txt = Clipboard.GetText();
                    cHelperFiles.CreateFile(destination, "txt", txt);
                }
                catch (Exception ex)
                {
                    MyEventAggregator.TwoMessages(false, "", @"Could not create text file from Clipboard data. " + ex.Message.ToString().TrimEnd('\r', '\n'));
                    return;
                }
            }
            else if (Clipboard.ContainsImage())
            {
                try
                {
                    BitmapSource image = Clipboard.GetImage();
                    cHelperFiles.CreateFile(destination, image);
                }
                catch (Exception ex)
                {
                    MyEventAggregator.TwoMessages(false, "", @"Could not create text file from Clipboard data. " + ex.Message.ToString().TrimEnd('\r', '\n'));
                    return;
                }
            }

        }
        #endregion

        #region Filesystem watcher events
        /// <summary>
        /// Takes an object so it can serve as a callback. Handling is marshalled to the UI thread.
        /// Each of the two panels that contains the changed path logs it, so one event can appear
        /// in both panels. Change types other than Created, Deleted and Changed are ignored.
        /// </summary>
        void FSW_OnChanged3(object o)
        {
            this.Dispatcher.BeginInvoke((System.Action)(() =>
            {
                if (o is System.IO.FileSystemEventArgs)
                {
                    FileSystemEventArgs file = (System.IO.FileSystemEventArgs)o;


                    for (int panelIndex = 1; panelIndex <= 2; panelIndex++)
                    {
                        if (IsInMyFFControl(panelIndex, file.FullPath))
                        {
                            FFControl panel = panelIndex == 1 ? this.myFFControl1 : this.myFFControl2;
                            switch (file.ChangeType)
                            {
                                case WatcherChangeTypes.Created:
                                    panel.LogFileCreated(file.FullPath);
                                    break;
                                case WatcherChangeTypes.Deleted:
                                    panel.LogFileDeleted(file.FullPath);
                                    break;
                                case WatcherChangeTypes.Changed:
                                    panel.LogFileChanged(file.FullPath);
                                    break;
                            }
                        }
                    }
                }
            }));
        }
        #endregion



        #region Drives events
        private void DriveAdd(string ev)
        {

            // Background priority lets the drive list update after pending input and rendering
            // work.
            Dispatcher.BeginInvoke((System.Action)(() =>
            {
                myDrivesControl.DriveAdd(ev);
            }), DispatcherPriority.Background, null);
        }
        #endregion

        /// <summary>
        /// Activations in the first 10 seconds after startup are ignored. Otherwise, after a 300 ms
        /// delay, it refreshes dates in panel 1 (and in panel 2 when visible), lists the drives
        /// again, and shows one clipboard hint.
        /// </summary>
        private async Task Main_OnActivate()
        {
            if (DateTime.Now.Subtract(this.ProgramStartTime).TotalSeconds < 10) return;

            await Task.Delay(300);

            myFFControl1.RefreshDates();
            if (Properties.Settings.Default.SecondPanelVisible)
            {
                myFFControl2.RefreshDates();
            }

            myDrivesControl.ListDrives();

            if (IsPathOnClipboard())
            {
                try
                {
                    string path = System.Windows.Clipboard.GetText();
                    // A clipboard path already open in either panel returns from the whole method,
                    // so no hint is shown.
                    if (this.mPathBinder1.Item1 == path || this.mPathBinder2.Item1 == path)
                        return;
                }
                catch
                {

                }
                MyEventAggregator.InfoMessage(@"New path on clipboard. Press Ctrl+Shift+T to open it in a new tab");
            }
            else
            {
                try
                {
                    var data = Clipboard.GetDataObject();
                    // Comparing the hash of the clipboard text with ClipboardOldDataHash shows the
                    // hint once per new content. A null data object gives 0; a null text value
                    // makes GetHashCode throw, and the catch skips the hint.
                    int dataHash = data != null ? data.GetData(DataFormats.Text).GetHashCode() : 0;

                    if (dataHash != this.ClipboardOldDataHash)
                    {
                        this.ClipboardOldDataHash = dataHash;

                        if (Clipboard.ContainsText()) MyEventAggregator.InfoMessage(@"Detected Text on Clipboard. Press CTRL + V to Paste as a New File");
                        else if (Clipboard.ContainsImage()) MyEventAggregator.InfoMessage(@"Detected Image on Clipboard. Press CTRL + V to Paste as a New PNG file");
                    }


                }
                catch
                {

                }
            }
        }

        private async void TheWin_CommandFindExecute(object sender, RoutedEventArgs e)
        {
            this.TabItemSearch.IsSelected = true;

            // Row 1 is expanded only when it is under 200 px, so the search tab's field is visible
            // before it takes focus.
            if (MainGrid.RowDefinitions[1].ActualHeight < 200) GridBehaviour.ExpandOne(this.ParentGrid as Grid, this.MainGrid, 1);

            SearchFileNameTxt.Focus();

        }

        /// <summary>
        /// Posts mWatcher_Changed to the UI thread at Background priority, then re-arms the timer
        /// for one tick 1000 ms later. Timeout.Infinite as the period makes each Change fire once,
        /// so every tick schedules the next.
        /// </summary>
        private async void FSWTimer_Callback(object state)
        {
            this.Dispatcher.BeginInvoke(new System.Action(mWatcher_Changed), DispatcherPriority.Background);
            FSWTimer.Change(1000, Timeout.Infinite);
        }

        #region Specific Column events
        /// <summary>
        /// Returns a handler bound to one holder grid and panel number. n equal to 1 targets the
        /// first column control and any other value targets the second. Expanding sets the holder
        /// to 200 px, leaves path mode and focuses the active folder, then records the state.
        /// </summary>
        private EventHandler Columnspanel_Expanded(Grid columnholder, int n)
        {
            return (sender, e) =>
            {
                columnholder.Height = 200;
                if (n == 1)
                {
                    myColumnUserControl1.ColumnPathMode = false;
                    myColumnUserControl1.FocusActiveFolder();
                }
                else
                {
                    myColumnUserControl2.ColumnPathMode = false;
                    myColumnUserControl2.FocusActiveFolder();
                }
                ColumnStateUpdate(n, true);
            };
        }

        /// <summary>
        /// Collapsing shrinks the holder to 24 px and switches the column control back to path mode
        /// before recording the state.
        /// </summary>
        private EventHandler Columnspanel_Collapsed(Grid columnholder, int n)
        {
            return (sender, e) =>
            {
                columnholder.Height = 24;
                if (n == 1)
                    myColumnUserControl1.ColumnPathMode = true;
                else
                    myColumnUserControl2.ColumnPathMode = true;
                ColumnStateUpdate(n, false);
            };
        }

        #endregion
    }
}
