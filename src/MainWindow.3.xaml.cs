/*
 * Wires the main window's popups, file-system and device watching, archive extraction, search and
 * popup placement together. Dialog popups are opened with a shared AdornerPopup overlay in
 * _adornerpopup: AdornDialog adds it and AdornDialogRemove takes it away, clears CurrentPopupOpen
 * and returns focus to the file list. A background worker drains a queue of file-system events
 * filled by fsw and replays each one on the UI thread onto whichever of the two file panels shows
 * the changed folder. Device arrival and removal come from a WMI query and from shell
 * notifications received in the window procedure, and both end in drive list updates. The reusable
 * PopupBlank menu serves extraction and layout choices: each caller subscribes its own response
 * handler, passes (label, action) pairs to Init and gets the chosen action string back.
 */
using Alphaleonis.Win32.Filesystem;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Management;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Path = Alphaleonis.Win32.Filesystem.Path;
using Clipboard = System.Windows.Clipboard;
using Application = System.Windows.Application;
using Point = System.Windows.Point;


namespace Melratra
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Starts as a no-op delegate, so the field is never null; USBWatcherInit replaces it with
        /// the real handler before attaching it to the watcher.
        /// </summary>
        event System.Management.EventArrivedEventHandler USBWatcherEventHandler = (sender, e) => { };


        [MethodImpl(MethodImplOptions.NoInlining)]
        private void PopupDeleteClickHandler(object sender, RoutedEventArgs e)
        {
            // Closing the popup and removing the overlay happen on every path, so the dialog is
            // gone even when the list is empty or no known button was the source.
            FFControl cfocus = cHelper.GetFFControlFromLB(LastUsedFFControlLB);
            if (ItemsToDelete.Count == 0)
            {
                PopupDelete.IsOpen = false;
                AdornDialogRemove();
                return;
            }

            PopupDelete.IsOpen = false;
            AdornDialogRemove();

            var clicked = e.Source as FrameworkElement;
            // The clicked button is told apart by its XAML name; a source with any other name
            // leaves the items untouched.
            switch (clicked.Name)
            {
                case "PopDeleteBtnPermanent":
                    // Items are grayed before deletion starts, so the list shows them as pending
                    // while the worker or shell thread runs.
                    MakeItemsGrayForDeletion(LastUsedFFControlLB);
                    DelWorker.AddFiles(ItemsToDelete, true);
                    DelWorker.Run();
                    break;
                case "PopDeleteBtnRecycle":
                    MakeItemsGrayForDeletion(LastUsedFFControlLB);
                    // Recycling goes through the shell's "delete" verb on a separate thread, while
                    // the other two buttons queue the items on DelWorker and start it.
                    ShellContextMenuCommandRunInNewThread(ItemsToDelete, "delete");
                    break;
                case "PopDeleteBtnSecure":
                    MakeItemsGrayForDeletion(LastUsedFFControlLB);
                    DelWorker.AddFiles(ItemsToDelete, true);
                    DelWorker.Run();
                    break;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void PopupRenameOpen(object sender)
        {
            ListBox lb = LastUsedFFControlLB;
            string relpath = "";
            var mseletedItems = lb.SelectedItems;
            // Rename acts only on exactly one selected item; none or several selected items return
            // without opening anything.
            if (mseletedItems.Count == 0) return;
            if (mseletedItems.Count == 1)
            {
                var o = mseletedItems[0];
                if (o is FileData)
                {
                    FileData f = (FileData)o;
                    if (!cHelperFiles.Check(f.FullPath)) return;
                    // Files of type 2do or 2dx are routed to a separate to-do renamer and never
                    // reach the generic rename popup.
                    if (f.FileType == "2do" || f.FileType == "2dx")
                    {
                        ToDoRenamerOpen(f.FullPath, sender);
                        return;
                    }
                    relpath = f.FullPath;
                    PopupRenameControl.SetFile(relpath);
                }
                else if (o is FolderData)
                {
                    FolderData d = (FolderData)o;
                    if (!cHelperFiles.Check(d.FullPath)) return;
                    relpath = d.FullPath;
                    this.PopupRenameControl.SetFolder(relpath);
                }
                else return;
            }
            else return;
            // With no sender, for example when opened by keyboard, the popup anchors to
            // PopupAnchor; otherwise it opens next to the element that raised it.
            if(sender == null) 
                this.PopupRename.PlacementTarget = (UIElement)this.PopupAnchor;
            else this.PopupRename.PlacementTarget = (UIElement)sender;
            CurrentPopupOpen = "Rename";
            this.PopupRename.IsOpen = true;
            AdornDialog(PopupRename);
            // Text selection runs after IsOpen is set, so the rename box has been shown before its
            // text is selected.
            PopupRenameControl.SelectText();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void PopupRenameControlResponse(bool result, string newfile)
        {
            this.PopupRename.IsOpen = false;
            AdornDialogRemove();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void PopupRename_Closed(object sender, EventArgs e)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void AdornDialog(UIElement element, string message = null)
        {
            // Only one adorner is tracked. Opening a new one overwrites _adornerpopup, so an
            // earlier overlay must be removed with AdornDialogRemove first or it can no longer be
            // reached through the field.
            List<UIElement> popups = new List<UIElement>();
            FrameworkElement adornedElement = (FrameworkElement)this.thiswindow.Content;
            AdornerLayer layer = AdornerLayer.GetAdornerLayer(adornedElement);

            popups.Add(element);
            _adornerpopup = null;
            _adornerpopup = new AdornerPopup(adornedElement, popups, null);

            // A message, when given, is passed to the event aggregator as a long message; the
            // overlay itself only receives the popup list.
            if (message != null)
            {
                string m = message;
                MyEventAggregator.LongMessage(m);
            }

            layer.Add(_adornerpopup);
            // A mouse-up anywhere on the overlay dismisses it, which gives click-outside-to-close
            // for every adorned dialog.
            _adornerpopup.PreviewMouseUp += AdornDialog_PreviewMouseUp;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void AdornDialogRemove()
        {
            FrameworkElement adornedElement = (FrameworkElement)this.thiswindow.Content;
            AdornerLayer layer = AdornerLayer.GetAdornerLayer(adornedElement);
            if (_adornerpopup != null)
            {
                layer.Remove(_adornerpopup);
                _adornerpopup.PreviewMouseUp -= AdornDialog_PreviewMouseUp;
            }
            CurrentPopupOpen = String.Empty;
            // Each dialog close ends here, so keyboard focus goes back to the file list of the
            // last used panel.
            FocusSelectedFile();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void AdornDialog_PreviewMouseUp(object sender, EventArgs e)
        {
            AdornDialogRemove();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void FocusSelectedFile(int inPanel = 0)
        {
            ListBox lb = LastUsedFFControlLB;
            var mseletedItems = lb.SelectedItems;
            if (mseletedItems.Count == 0)
            {
                // With no selection, focus goes to the first row's container; if that container
                // has not been generated yet, nothing is focused.
                if (LastUsedFFControlLB.Items.Count == 0) return;
                var item = LastUsedFFControlLB.ItemContainerGenerator.ContainerFromIndex(0) as ListBoxItem;
                if (item != null) item.Focus();
            }
            else if (mseletedItems.Count == 1)
            {
                // UpdateLayout forces container generation, so ContainerFromItem can find the
                // selected row after a list change. With two or more selected items, focus is left
                // as it is.
                lb.UpdateLayout();
                var item = (ListBoxItem)(lb.ItemContainerGenerator.ContainerFromItem(lb.SelectedItem));
                if (item != null) item.Focus();
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void FSMonitorStart()
        {
            // RunWorkerAsync throws while the worker is running, so a second start call is ignored
            // instead.
            if (!FSMonitorWorker.IsBusy)
                FSMonitorWorker.RunWorkerAsync();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void FSMonitorStop()
        {
            // CancelAsync only sets CancellationPending; the loop checks it after WaitOne returns,
            // so the worker stops only after the next signal from fsw.
            FSMonitorWorker.CancelAsync();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool IsInMyFFControl(int ctrl, string path)
        {
            // Compares the event path's parent folder with the panel folder, ignoring case. Any
            // ctrl other than 1 is checked against panel 2.
            var b = Path.GetDirectoryName(path);
            if (ctrl == 1)
            {
                if (b.ToLower().Equals(mPathBinder1.Item1.ToLower())) return true;
            }
            else
            {
                if (b.ToLower().Equals(mPathBinder2.Item1.ToLower())) return true;
            }
            return false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void FSMonitorWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                while (!FSMonitorWorker.CancellationPending)
                {

                    // Blocks until fsw signals a queued event. A failed dequeue leaves o null, and
                    // the posted action then does nothing.
                    fsw.FSMonitorResetEvent.WaitOne();
                    fsw.fileQueue.TryDequeue(out object q);
                    System.IO.FileSystemEventArgs o = q as System.IO.FileSystemEventArgs;
                    // Panel updates must run on the UI thread; Background priority keeps bursts of
                    // file events behind input and rendering work.
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                    {
                        if (o != null)
                        {
                            // Panel 1 is checked first and panel 2 only in the else branch, so
                            // when both panels show the same folder, only panel 1 receives delete,
                            // create and change events.
                            if (IsInMyFFControl(1, o.FullPath))
                            {
                                switch (o.ChangeType)
                                {
                                    case System.IO.WatcherChangeTypes.Deleted:
                                        myFFControl1.LogFileDeleted(o.FullPath);
                                        break;
                                    // Case guards are tried in order. A Created event is ignored
                                    // when FWAutoNewFF is off, and only the two marker paths built
                                    // from ".rename" and ".search" reload the panel instead of
                                    // logging a change.
                                    case System.IO.WatcherChangeTypes.Created when Properties.Settings.Default.FWAutoNewFF == true:
                                        myFFControl1.OpenPath(false);
                                        break;
                                    case System.IO.WatcherChangeTypes.Changed when o.FullPath.ToLower() == (mPathBinder1.Item1 + ".rename").ToLower():
                                        myFFControl1.OpenPath(false);
                                        break;
                                    case System.IO.WatcherChangeTypes.Changed when o.FullPath.ToLower() == (mPathBinder1.Item1 + ".search").ToLower():
                                        myFFControl1.OpenPath(false);
                                        break;
                                    case System.IO.WatcherChangeTypes.Changed:
                                        myFFControl1.LogFileChanged(o.FullPath);
                                        break;
                                }
                            }
                            else if (IsInMyFFControl(2, o.FullPath) && Properties.Settings.Default.SecondPanelVisible == true)
                            {
                                switch (o.ChangeType)
                                {
                                    case System.IO.WatcherChangeTypes.Deleted:
                                        myFFControl2.LogFileDeleted(o.FullPath);
                                        break;
                                    case System.IO.WatcherChangeTypes.Created when Properties.Settings.Default.FWAutoNewFF == true:
                                        myFFControl2.OpenPath(false);
                                        break;
                                    case System.IO.WatcherChangeTypes.Changed:
                                        myFFControl2.LogFileChanged(o.FullPath);
                                        break;
                                }
                            }
                            // Renames are handled apart from the switch, so a rename can reach
                            // both panes; the event holds the old full path and the new one.
                            if (o.ChangeType == System.IO.WatcherChangeTypes.Renamed)
                            {
                                string o1 = ((System.IO.RenamedEventArgs)o).OldFullPath;
                                string n1 = o.FullPath;

                                // A rename away from panel 1's ".rename" marker path reloads the
                                // panel when its folder is watched; any other rename out of panel
                                // 1's folder is logged with old and new paths.
                                if (FWWatching(myFFControl1.mPath.Item1) &&
                                         o1.Equals(myFFControl1.mPath.Item1 + ".rename",
                                         StringComparison.InvariantCultureIgnoreCase))
                                    myFFControl1.OpenPath(false);
                                else if (IsInMyFFControl(1, o1)) myFFControl1.LogFileRenamed(o1, n1);

                                // Panel 2 additionally requires the control to be visible before
                                // reloading on its marker rename.
                                if (FWWatching(myFFControl2.mPath.Item1) &&
                                    myFFControl2.IsVisible &&
                                    o1.Equals(myFFControl2.mPath.Item1 + ".rename",
                                        StringComparison.InvariantCultureIgnoreCase))
                                    myFFControl2.OpenPath(false);
                                else if (IsInMyFFControl(2, o1)) myFFControl2.LogFileRenamed(o1, n1);
                            }
                        }
                    }));
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                // Any exception ends the loop silently; Cancel is set in every case, so completion
                // always reports the worker as cancelled.
                e.Cancel = true;
            }
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        private void NotifierInit()
        {
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        private void USBWatcherInit()
        {
            try
            {
                // The query listens to every Win32_DeviceChangeEvent. If creation or start fails,
                // the localized MSG_F_CanNotWatchUSB text is shown and no watcher runs.
                USBWatcher = null;
                USBWatcher = new System.Management.ManagementEventWatcher();
                var query = new System.Management.WqlEventQuery(
                    "SELECT * FROM Win32_DeviceChangeEvent");
                USBWatcherEventHandler = new System.Management.EventArrivedEventHandler(USBWatcher_EventArrived);
                USBWatcher.EventArrived += USBWatcherEventHandler;
                USBWatcher.Query = query;
                USBWatcher.Start();
            }
            catch
            {
                string msg = (string)Application.Current.FindResource("MSG_F_CanNotWatchUSB");
                MyEventAggregator.TwoMessages(false, "", msg);
            }
        }

        // Watch for device removal or insertion
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void USBWatcher_EventArrived(object sender, EventArrivedEventArgs e)
        {
            string driveLetter = "";

            // WMI EventType 2 is device arrival and 3 is device removal; only the first character
            // is tested, and other event types are ignored.
            switch (e.NewEvent["EventType"].ToString()[0])
            {
                case '2':
                    try
                    {
                        // Arrival reads the DriveName property; if it is missing or unreadable,
                        // the exception is swallowed and no drive is added.
                        driveLetter = e.NewEvent.GetPropertyValue("DriveName").ToString();
                        // WMI events arrive on a non-UI thread, so drive list changes are posted
                        // to the dispatcher.
                        this.Dispatcher.BeginInvoke((Action)(() =>
                        {
                            this.DriveAdd(driveLetter);
                        }));
                    }
                    catch (Exception)
                    {
                    }
                    break;
                case '3':
                    this.Dispatcher.BeginInvoke((Action)(() =>
                    {
                        // Removal carries no drive name here; DriveAdd is called with an empty
                        // string.
                        this.DriveAdd(""); // drive removed
                    }));
                    break;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void shellChangeNotifier1_Change(object sender, Jam.Shell.ChangeNotificationEventArgs e)
        {
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        private void CommandOpenArchive_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // The anchor is moved under the mouse before opening, so the extract menu appears
            // where the command was invoked. The parameter is taken as the archive's full path.
            MovePopupAnchorToMouse();
            PopupExtractOpen(e.Parameter.ToString());
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void PopupExtractOpen(string file)
        {
            // Any open overlay is removed first, so the new adorner can replace _adornerpopup
            // safely.
            AdornDialogRemove();

            PopupBlankControl.response += PopupBlankControlResponseExtract;
            string path = Path.GetDirectoryName(file);
            string name = Path.GetFileNameWithoutExtension(file);
            string MSG_ExtractHere = (string)Application.Current.FindResource("BTN_ExtractHere");
            string MSG_ExtractTo = (string)Application.Current.FindResource("BTN_ExtractTo");
            string MSG_OpenArchive = (string)Application.Current.FindResource("BTN_ArchiveOpen");
            string path2 = Path.Combine(path, name);
            List<Tuple<string, string>> actions = new List<Tuple<string, string>>();
            // For C:\dl\pack.zip the choices are extract into C:\dl, and extract into C:\dl\pack
            // with the label suffix " \pack". The third "open" choice appears only when
            // HandleAllArchives is on.
            actions.Add(new Tuple<string, string>(MSG_ExtractHere, path));
            actions.Add(new Tuple<string, string>(MSG_ExtractTo + " \\" + name, path2));
            if (Properties.Settings.Default.HandleAllArchives) actions.Add(new Tuple<string, string>(MSG_OpenArchive, "open"));
            // The archive path is kept in a field because the response handler receives only the
            // chosen action string.
            tempArchive = file;

            PopupBlankControl.Init(actions);
            PopupBlank.PlacementTarget = (UIElement)this.PopupAnchor;
            PopupBlank.StaysOpen = false;
            CurrentPopupOpen = "Blank Extract";
            PopupBlank.IsOpen = true;
            AdornDialog(PopupBlank);
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        private void PopupBlankControlResponseExtract(bool result, string action)
        {
            PopupBlank.IsOpen = false;
            AdornDialogRemove();
            // "open" hands the archive to the shell's associated program, and failures are
            // ignored; any other action is a target folder for extraction.
            if (action == "open")
            {
                try
                {
                    Process.Start(tempArchive);
                }
                catch
                {
                }
                return;
            }

            WindowExtract archiveExtractor = new WindowExtract();

            var password = "";
            // Holding Ctrl while choosing prompts for a password; a cancelled prompt leaves it
            // empty.
            if (Keyboard.Modifiers.HasFlag(ModifierKeys.Control))
            {
                WindowTextInput windowTextInput = new WindowTextInput("Password?", "");
                windowTextInput.Owner = Window.GetWindow(this);
                bool? setupresult = windowTextInput.ShowDialog();
                if (setupresult.HasValue && setupresult.Value)
                {
                    password = windowTextInput.ResponseText;
                }
            }

            // The extractor window is shown before Init receives the archive, target folder and
            // password.
            archiveExtractor.Show();
            archiveExtractor.Init(tempArchive, action, password);

        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        private IntPtr MainWindowProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            switch (msg)
            {
                // 0x401 (WM_USER + 1) is treated as a shell change notification. After a
                // successful receipt, the last entry in NotificationsReceived is the one just
                // read.
                case 0x401:

                    if (Notifications.NotificationReceipt(wParam, lParam))
                    {
                        NotifyInfos ntfInfo = (NotifyInfos)Notifications.NotificationsReceived[Notifications.NotificationsReceived.Count - 1];

                        if (ntfInfo.Notification == ShellNotifications.SHCNE.SHCNE_MEDIAINSERTED)
                        {
                            myDrivesControl.DriveAdd(ntfInfo.Item1);
                        }
                        else if (ntfInfo.Notification == ShellNotifications.SHCNE.SHCNE_MEDIAREMOVED)
                        {
                            myDrivesControl.DriveRemove(ntfInfo.Item1);
                        }
                    }
                    break;
            }


            // 0x112 is WM_SYSCOMMAND. Its low four bits are masked off as Windows requires, and
            // 0xF020 is SC_MINIMIZE, so a snapshot is saved on every minimize.
            if (msg == 0x112)
            {
                if ((wParam.ToInt32() & 0xFFF0) == 0xF020)
                {
                    SaveSnapshot();
                }
            }
            // handled is never set, so every message still reaches default processing.
            return IntPtr.Zero;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private async Task WindowRestored()
        {



            cNotifications.CheckLogFile();
            // The setting picks which log files are checked when the window is restored: one trace
            // file normally, two other files when NoNetAlphaleonis is set.
            if (!Properties.Settings.Default.NoNetAlphaleonis)
                cNotifications.CheckAlphaLog("ApplicationEventTraceClosed.txt");
            else
            {
                cNotifications.CheckAlphaLog("TraceFileStatus.txt");
                cNotifications.CheckAlphaLog("CompilerLogFile.txt");
            }

            return;

        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool IsPathOnClipboard()
        {
            try
            {
                string path = Clipboard.GetText();
                if (path == null) return false;
                // Surrounding quotes are stripped, so "\"C:\Temp\"" becomes C:\Temp. Only an
                // existing directory counts, and clipboard errors give false.
                path = path.Trim('\"');
                if (Directory.Exists(path)) return true;

            }
            catch (Exception)
            {
                return false;
            }
            return false;
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        private void TabFromClipboardPath()
        {
            try
            {
                string path = Clipboard.GetText();
                if (path == null) return;
                path = path.Trim('\"');
                // A path equal to panel 1's current folder (case-sensitive) opens no tab;
                // otherwise an existing directory opens as a new tab.
                if(mPathBinder1.Item1== path) return;
                if (Directory.Exists(path)) { PanelTabs1.AddTab(path, true); }
            }
            catch (Exception)
            {
                return;
            }
        }






        // to move popup a bit lefter than normal left placement
        [MethodImpl(MethodImplOptions.NoInlining)]
        private CustomPopupPlacement[] popupFix(Size popupSize, Size targetSize, Point p)
        {
            // Placement callbacks receive p as the configured offset from the target's top-left
            // and return one position. This one moves the popup 12 units up and 12 left.
            p.Y -= 12;
            p.X -= 12;
            return new CustomPopupPlacement[] { new CustomPopupPlacement(p, PopupPrimaryAxis.Horizontal) };
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private CustomPopupPlacement[] popupFixRight(Size popupSize, Size targetSize, Point p)
        {
            // Aligns right edges: a 200-wide popup on a 50-wide target gets X = -150.
            p.X = p.X - popupSize.Width + targetSize.Width;
            return new CustomPopupPlacement[] { new CustomPopupPlacement(p, PopupPrimaryAxis.Horizontal) };
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private CustomPopupPlacement[] popupFixCentered(Size popupSize, Size targetSize, Point p)
        {
            // Centers the popup on the target: popup 200x100 on target 50x20 gives (-75, -40).
            p.X = p.X - popupSize.Width / 2 + targetSize.Width / 2;
            p.Y = p.Y - popupSize.Height / 2 + targetSize.Height / 2;
            return new CustomPopupPlacement[] { new CustomPopupPlacement(p, PopupPrimaryAxis.Horizontal) };
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private CustomPopupPlacement[] popupFixLeftCentered(Size popupSize, Size targetSize, Point p)
        {
            // Pulls the popup 20 units left and centers it vertically on the target.
            p.X = p.X - 20;
            p.Y = p.Y - popupSize.Height / 2 + targetSize.Height / 2;
            return new CustomPopupPlacement[] { new CustomPopupPlacement(p, PopupPrimaryAxis.Horizontal) };
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private CustomPopupPlacement[] popupFixLeftOffset(Size popupSize, Size targetSize, Point p)
        {
            // The 70-unit shift is scaled by the monitor's DPI (105 at 150%). It is skipped for
            // targets 1 unit wide or less, such as a collapsed anchor, while vertical centering
            // still applies.
            DpiScale dpi = VisualTreeHelper.GetDpi(this);

            if (targetSize.Width > 1) p.X = (p.X + (70*dpi.DpiScaleX));
            p.Y = p.Y - popupSize.Height / 2 + targetSize.Height / 2;
            return new CustomPopupPlacement[] { new CustomPopupPlacement(p, PopupPrimaryAxis.Horizontal) };
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private CustomPopupPlacement[] popupFixRightCentered(Size popupSize, Size targetSize, Point p)
        {
            // Places the popup just past the target's right edge, vertically centered.
            p.X = p.X + targetSize.Width;
            p.Y = p.Y - popupSize.Height / 2 + targetSize.Height / 2;
            return new CustomPopupPlacement[] { new CustomPopupPlacement(p, PopupPrimaryAxis.Horizontal) };
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private CustomPopupPlacement[] popupFixLeftTop(Size popupSize, Size targetSize, Point p)
        {
            p.X = p.X;
            // Raises the popup by its own height, so it sits directly above the target.
            p.Y = p.Y - popupSize.Height;
            return new CustomPopupPlacement[] { new CustomPopupPlacement(p, PopupPrimaryAxis.Horizontal) };
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private CustomPopupPlacement[] popupFixContextMenu(Size popupSize, Size targetSize, Point p)
        {
            DpiScale dpi = VisualTreeHelper.GetDpi(this);
            // Centers the popup on p; with acrylic on, it is raised further by the window's resize
            // border and frame thickness.
            p.X = p.X - popupSize.Width / 2;
            p.Y = p.Y - popupSize.Height / 2;

            if (Properties.Settings.Default.UseAcrylic)
            {
                p.Y = p.Y - (SystemParameters.WindowResizeBorderThickness.Top + SystemParameters.WindowNonClientFrameThickness.Top);
            }

            return new CustomPopupPlacement[] { new CustomPopupPlacement(p, PopupPrimaryAxis.Horizontal) };
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private CustomPopupPlacement[] popupFixRightOnLeft(Size popupSize, Size targetSize, Point p)
        {
            // Places the popup left of the target with a 10-unit gap.
            p.X -= popupSize.Width + 10;
            return new CustomPopupPlacement[] { new CustomPopupPlacement(p, PopupPrimaryAxis.Horizontal) };
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private CustomPopupPlacement[] popupFixLeft(Size popupSize, Size targetSize, Point p)
        {
            // Keeps the default position while still using a custom callback.
            p.X = p.X;
            return new CustomPopupPlacement[] { new CustomPopupPlacement(p, PopupPrimaryAxis.Horizontal) };
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private CustomPopupPlacement[] popupFixLeftOnRight(Size popupSize, Size targetSize, Point p)
        {
            // Places the popup at the target's right edge, 10 units higher.
            p.X += targetSize.Width;
            p.Y -= 10;
            return new CustomPopupPlacement[] { new CustomPopupPlacement(p, PopupPrimaryAxis.Horizontal) };
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private CustomPopupPlacement[] popupFixPreview(Size popupSize, Size targetSize, Point p)
        {

            // Centers vertically on the target and puts the popup's horizontal center 48 units
            // right of p.
            p.X = p.X - popupSize.Width / 2 + 48;
            p.Y = p.Y - popupSize.Height / 2 + targetSize.Height / 2;

            return new CustomPopupPlacement[] { new CustomPopupPlacement(p, PopupPrimaryAxis.Horizontal) };
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SearchFileNameTxt_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Focusing the search box switches to the search tab and refreshes the scope list.
            TabItemSearch.IsSelected = true;
            SearchPopupOpen();
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SearchPopupOpen()
        {
            CurrentPopupOpen = "Search";

            List<Tuple<string, string>> actions = new List<Tuple<string, string>>();

            // Scope choices list panel 1's folder and its root, then panel 2's folder and root
            // when panel 2 is visible and differs. Duplicates are skipped with case-sensitive
            // comparison: C:\A\B and D:\X give C:\A\B, C:\, D:\X, D:\.
            string p1 = mPathBinder1.Item1;
            string root1 = Path.GetPathRoot(mPathBinder1.Item1);
            actions.Add(new Tuple<string, string>(p1, p1));
            if (!root1.Equals(p1)) actions.Add(new Tuple<string, string>(root1, root1));

            if (!String.IsNullOrWhiteSpace(mPathBinder2.Item1) && (Properties.Settings.Default.SecondPanelVisible == true) && !(p1.Equals(mPathBinder2.Item1)))
            {
                string p2 = mPathBinder2.Item1;
                string root2 = Path.GetPathRoot(mPathBinder2.Item1);
                if (!p2.Equals(p1) && !p2.Equals(root1)) actions.Add(new Tuple<string, string>(p2, p2));
                if (!root2.Equals(p2) && !root2.Equals(root1)) actions.Add(new Tuple<string, string>(root2, root2));
            }
            PopupSearchControl.Init(actions);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SearchFileNameTxt_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter searches the current scope. Escape stops and clears results but keeps the
            // typed text selected for retyping.
            if (e.Key == Key.Return)
            {
                SearchStartGUIChange();
                SearchControl.SearchCurrent(SearchFileNameTxt.Text);
            }
            else if (e.Key == Key.Escape)
            {
                SearchClear();
                SearchFileNameTxt.Focus();
                SearchFileNameTxt.SelectAll();
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SearchStartGUIChange()
        {
            // The results row is expanded only when it is under 200 units high, so a row the user
            // has enlarged is not resized.
            if (MainGrid.RowDefinitions[1].ActualHeight < 200)
            {
                GridBehaviour.ExpandOne(this.ParentGrid, this.MainGrid, 1);   // Search is  in MainGrid row 1
            }
            SearchPopupOpen();
            TabItemSearch.IsSelected = true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private async void TabButtonSearch_Click(object sender, RoutedEventArgs e)
        {
            SearchControl.SearchCurrent(SearchFileNameTxt.Text);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void PopupBlankControlResponseSearch(bool result, string action)
        {
            SearchStartGUIChange();
            // The action string here is the folder path chosen from the scope list.
            SearchControl.SearchPath(action, SearchFileNameTxt.Text);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SearchFileNameTxt_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            PopupBlank.IsOpen = false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SearchClearBtn_Click(object sender, RoutedEventArgs e)
        {
            SearchClear();
            // Unlike Escape, the clear button also empties the search text.
            SearchFileNameTxt.Text = "";
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SearchClear()
        {
            PopupBlank.IsOpen = false;
            CurrentPopupOpen = string.Empty;
            // Collapses the results row and stops any running search before clearing results.
            GridBehaviour.MinimizeRow(this.ParentGrid, this.MainGrid, 1);
            SearchControl.Stop();
            SearchControl.Clear();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SearchStopBtn_Click(object sender, RoutedEventArgs e)
        {
            SearchControl.Stop();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void thiswindow_Closed(object sender, EventArgs e)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void TLayout_Click(object sender, RoutedEventArgs e)
        {
            // The handler is subscribed before the menu opens. The chosen key "one", "two" or "oc"
            // comes back through PopupBlankControlResponseLayout.
            PopupBlankControl.response += PopupBlankControlResponseLayout;
            List<Tuple<string, string>> actions = new List<Tuple<string, string>>();
            actions.Add(new Tuple<string, string>("One Panel", "one"));
            actions.Add(new Tuple<string, string>("Two Panels", "two"));
            actions.Add(new Tuple<string, string>("Columns Mode", "oc"));
            PopupBlankControl.Init(actions);
            CurrentPopupOpen = "Layout";
            PopupBlank.PlacementTarget = (UIElement)sender;
            PopupBlank.StaysOpen = false;
            PopupBlank.IsOpen = true;
            AdornDialog(PopupBlank);
        }
    }
}
