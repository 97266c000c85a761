/*
 * Handles mouse input on the two panel list boxes and turns it into panel activation, drag-start
 * state, and context menus, then runs the shell verbs, clipboard transfers and popup dialogs those
 * menus lead to. A left press records the last used list box and which panel is active, and a
 * right release picks either the app's own popup menu or the Windows shell menu (Shift or the
 * UseShellContextMenuAsPrimary setting). Shell commands go through ShellBrowser, optionally on a
 * separate STA thread. Shared state includes LastUsedFFControlLB, startPoint, _adornerItem and
 * CurrentPopupOpen, so a list-box mouse event must set LastUsedFFControlLB before the popup
 * openers that read it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using Jam.Shell;
using Alphaleonis.Win32.Filesystem;
using System.Collections.Specialized;
using System.Windows.Media.TextFormatting;
using Melratra.Properties;
using Microsoft.VisualBasic.FileIO;
using System.Windows.Documents.Serialization;
using System.Xml.Linq;
using System.Windows.Media.Effects;
using System.Threading;

namespace Melratra
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {

        /// <summary>
        /// Runs on every left press in a panel list box, before the ListBox handles selection, so
        /// setting e.Handled here can stop the default selection change.
        /// </summary>
        void FF_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ListBox thisListBox = (ListBox)sender;

            if (thisListBox == null) return;

            SetLastUsedFFControlLB(thisListBox);
            // LastUsedFFControlLB is the list box that the popup openers and the cut/copy/delete
            // routing in OpenShellContextMenu later act on.
            LastUsedFFControlLB = thisListBox;

            // A result of 1 or 2 moves the active flag to that panel; any other result leaves both
            // IsActivePanel flags as they were.
            int workingBrowser = cHelper.SetLastUsedBrowser(thisListBox);

            if (workingBrowser == 1)
            {
                myFFControl1.IsActivePanel = true;
                myFFControl2.IsActivePanel = false;
            }
            else if (workingBrowser == 2)
            {
                myFFControl1.IsActivePanel = false;
                myFFControl2.IsActivePanel = true;
            }

            // A press on a GridSplitter is resize input, so handling stops after panel activation
            // and before any drag or selection logic.
            if ((cHelper.FindAnchestor<GridSplitter>(e.OriginalSource as DependencyObject)) != null) return;

            // ContainerFromElement walks up from the clicked visual to its row container; null
            // means the press landed outside every row and goes to the blank-space branch.
            ListBoxItem thisListBoxItem = ItemsControl.ContainerFromElement(thisListBox, e.OriginalSource as DependencyObject) as ListBoxItem;

            if (thisListBoxItem != null)
            {
                // Drag Start Event
                this.startPoint = e.GetPosition(null);
                // startPoint, startPointItem, DragStartTime and dragcount together form the
                // drag-start state; OpenShellContextMenu clears it by resetting startPoint to
                // (0,0).
                this.startPointItem = thisListBoxItem;
                this.DragStartTime = DateTime.Now;
                this.dragcount = thisListBox.SelectedItems.Count;

                if (thisListBoxItem.Content is FileData)
                {
                    // Ctrl+Click on the checkbox middle: a press on any element inside the row's
                    // toggle button is let through to it
                    if (e.OriginalSource is DependencyObject)
                    {
                        System.Windows.Controls.Primitives.ToggleButton mytb = cHelper.FindAnchestor<System.Windows.Controls.Primitives.ToggleButton>(e.OriginalSource as DependencyObject);

                        // Returning before Focus and e.Handled leaves the click to the toggle
                        // button, so its checked state changes without touching the row selection.
                        if (mytb != null) return;
                    }

                    // Focus moves to the pressed row so keyboard handling follows the mouse,
                    // whether or not the selection changes.
                    thisListBoxItem.Focus();

                    // If mutli-selecting then leave all alone
                    // if single select, don't allow multiselect to occur
                    if (!Keyboard.IsKeyDown(Key.LeftCtrl) && !Keyboard.IsKeyDown(Key.RightCtrl))
                        if (thisListBoxItem.IsSelected)
                        {
                            // Without Ctrl, marking a press on an already selected row as handled
                            // keeps a multi-selection intact for a drag: with three rows selected,
                            // pressing one keeps all three selected and dragcount is 3. A press on
                            // a Button inside the row is left unhandled so the button still fires.
                            if (cHelper.FindAnchestor<System.Windows.Controls.Button>(e.OriginalSource as DependencyObject) == null)
                                e.Handled = true;
                        }
                }
                else if (thisListBoxItem.Content is FolderData)
                {
                    // Folder rows keep the same multi-selection rule as file rows but have no
                    // toggle-button pass-through.
                    if (!Keyboard.IsKeyDown(Key.LeftCtrl) && !Keyboard.IsKeyDown(Key.RightCtrl))
                        if (thisListBoxItem.IsSelected)
                        {
                            if (cHelper.FindAnchestor<System.Windows.Controls.Button>(e.OriginalSource as DependencyObject) == null)
                                e.Handled = true;
                        }

                }

            }
            else
            {
                // mouse down - left - click back into blank space left
                if (e.OriginalSource is ScrollViewer)
                {
                    // A plain click on empty ScrollViewer space clears the selection, while Ctrl
                    // held keeps it.
                    if (!Keyboard.IsKeyDown(Key.LeftCtrl) && !Keyboard.IsKeyDown(Key.RightCtrl))
                    {
                        thisListBox.UnselectAll();
                    }
                }
            }
        }

        /// <summary>
        /// A right release on a row opens a menu for the selection or that row; a release on blank
        /// space (ScrollViewer or Path) of a browser panel opens a menu for the folder that panel
        /// is showing.
        /// </summary>
        private void FF_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            ListBox thisListBox = (ListBox)sender;

            if (thisListBox == null) return;

            SetLastUsedFFControlLB(thisListBox);
            LastUsedFFControlLB = thisListBox;

            ListBoxItem thisListBoxItem = ItemsControl.ContainerFromElement(thisListBox, e.OriginalSource as DependencyObject) as ListBoxItem;

            if (thisListBoxItem != null)
            {
                FFOpenContextMenuForSelection(sender, thisListBoxItem);
            }
            else
            {
                // if it is a scrollviewer
                if (e.OriginalSource is ScrollViewer || e.OriginalSource is System.Windows.Shapes.Path)
                {
                    // The FFControl is found by walking up from the clicked element, so the menu
                    // targets the panel that was clicked even if it is not the last used one.
                    FFControl ff = cHelper.FindAnchestor<FFControl>(e.OriginalSource as DependencyObject);
                    if (ff == null) return;

                    // Only BROWSER panels get a blank-space menu, since other panel types are not
                    // treated as showing a single folder.
                    if (!(ff.GetFFType() == FFTypes.BROWSER)) return;

                    // mPath.Item1 holds the panel's current folder; blank or failing
                    // cHelperFiles.Check ends handling with no menu.
                    string mypath = ff.mPath.Item1;
                    if (string.IsNullOrWhiteSpace(mypath)) return;

                    if (!cHelperFiles.Check(mypath)) return;

                    DirectoryInfo[] files = new DirectoryInfo[1];
                    try
                    {
                        // Building a DirectoryInfo acts as a check on the path: if it throws, the
                        // message is shown with trailing CR/LF trimmed and no menu opens.
                        files[0] = new DirectoryInfo(mypath);
                    }
                    catch (Exception myerror0)
                    {
                        MyEventAggregator.TwoMessages(false, "", myerror0.Message.ToString().TrimEnd(new char[] { '\r', '\n' }));
                        return;
                    }

                    // The list box itself is passed as the sender, so the whole list flashes to
                    // show the menu applies to the folder rather than to a row.
                    OpenQuickContextMenuOne(mypath, thisListBox, FileItemType.FOLDER_ACTIVE);
                }

            }
        }

        private void FFOpenContextMenuForScrollviewer(FFControl a)
        {
        }

        #region Shell Context Menu Open

        /// <summary>
        /// Resolves the selection to paths: one path opens the single-item menu anchored on that
        /// row, several open the mixed menu at the current mouse position. With an empty selection
        /// it falls back to lbi, the row under the mouse, which covers a right-click on a row's
        /// checkbox or button.
        /// </summary>
        void FFOpenContextMenuForSelection(object sender, ListBoxItem lbi = null)
        {
            // Called from FF_MouseRightButtonUp

            ListBox thisListBox = cHelper.FindAnchestor<ListBox>(sender as DependencyObject);

            // A null list box, or an empty selection with no lbi, opens no menu.
            if (thisListBox == null) return;

            List<string> myfileList = SelectionToList(thisListBox);

            if (myfileList.Count() > 0)
            {
                // only one
                if (myfileList.Count() == 1)
                {
                    object ooo0 = null;

                    // ContainerFromItem returns null when the selected row has no generated
                    // container, for example when it is scrolled out of view; the list box is then
                    // used as the flash target instead.
                    System.Windows.FrameworkElement fe1 = thisListBox.ItemContainerGenerator.ContainerFromItem(thisListBox.SelectedItem) as System.Windows.FrameworkElement;
                    if (fe1 != null)
                        ooo0 = fe1;
                    else
                        ooo0 = thisListBox;

                    // cHelperFiles.isFile decides whether the menu is built for a file or a folder
                    // inside the panel.
                    OpenQuickContextMenuOne(myfileList[0], ooo0, cHelperFiles.isFile(myfileList[0]) ? FileItemType.FILE : FileItemType.FOLDER_IN_FF);
                }
                else
                    OpenQuickContextMenuMultiple(myfileList, System.Windows.Forms.Control.MousePosition, sender);

                return;
            }


            // Reached only when the selection yields no FileData or FolderData paths.
            if (lbi == null) return;

            // selected items is 0, but there is a mouse over a item
            // Scenario: Right-click on checkbox folder or file or button
            if (lbi.Content is FileData)
                OpenQuickContextMenuOne((lbi.Content as FileData).FullPath, lbi, FileItemType.FILE);
            else if (lbi.Content is FolderData)
                OpenQuickContextMenuOne((lbi.Content as FolderData).FullPath, lbi, FileItemType.FOLDER_IN_FF);

        }

        /// <summary>
        /// Opens the menu for one path, either the shell menu at the cursor (Shift held or shell
        /// menu set as primary) or the app popup filled for FIT. A path failing cHelperFiles.Check
        /// opens nothing.
        /// </summary>
        private void OpenQuickContextMenuOne(string f, object sender0, FileItemType FIT)
        {
            if (!cHelperFiles.Check(f)) return;

            List<string> sl0 = new List<string>();
            sl0.Add(f);

            if (Keyboard.Modifiers.HasFlag(ModifierKeys.Shift) || Melratra.Properties.Settings.Default.UseShellContextMenuAsPrimary)
            {
                OpenShellContextMenu(sl0, System.Windows.Forms.Cursor.Position, sender0);
            }
            else
            {
                PopupContextMenuControl.Init(sender0, sl0, FIT);

                if (sender0 != null)
                {
                    // Every caller in this file passes a list box, a row container or a
                    // FrameworkElement here, all of which are UIElements.
                    UIElement ooo0 = (UIElement)sender0;

                    if (ooo0 != null)
                        AdornByFlash(ooo0);

                }

                // PopupAnchor is moved to the mouse first, so placing the popup on the anchor puts
                // it at the pointer.
                MovePopupAnchorToMouse();
                // CurrentPopupOpen labels which popup is open; the context menus use "Context
                // Menu".
                CurrentPopupOpen = "Context Menu";

                PopupContextMenu.PlacementTarget = PopupAnchor;
                PopupContextMenu.IsOpen = true;

                // First Time users tip
                if (Melratra.Properties.Settings.Default.TipRMB)
                {
                    MyEventAggregator.TwoMessages(true, (string)Application.Current.FindResource("MSG_T_TipRMB"), "");
                    // Clearing TipRMB after showing it keeps the first-time tip from appearing on
                    // later right-clicks while the setting stays false.
                    Melratra.Properties.Settings.Default.TipRMB = false;
                }

            }
        }

        /// <summary>
        /// Works like OpenQuickContextMenuOne for several paths, but skips the per-path check,
        /// fills the popup as MIXED, and passes the caller's screen point P to the shell menu
        /// instead of the current cursor position.
        /// </summary>
        private void OpenQuickContextMenuMultiple(List<string> sl0, System.Drawing.Point P, object sender0)
        {

            if (Keyboard.Modifiers.HasFlag(ModifierKeys.Shift) || Melratra.Properties.Settings.Default.UseShellContextMenuAsPrimary)
            {
                OpenShellContextMenu(sl0, P, sender0);
            }
            else
            {

                PopupContextMenuControl.Init(sender0, sl0, FileItemType.MIXED);

                if (sender0 != null)
                {
                    UIElement ooo0 = (UIElement)sender0;

                    if (ooo0 != null)
                        AdornByFlash(ooo0);

                }

                MovePopupAnchorToMouse();
                CurrentPopupOpen = "Context Menu";



                PopupContextMenu.PlacementTarget = PopupAnchor;
                PopupContextMenu.IsOpen = true;

                // First Time users tip
                if (Melratra.Properties.Settings.Default.TipRMB)
                {
                    MyEventAggregator.TwoMessages(true, (string)Application.Current.FindResource("MSG_T_TipRMB"), "");
                    Melratra.Properties.Settings.Default.TipRMB = false;
                }
            }

        }

        /// <summary>
        /// Highlights element, and element2 when given, with an AdornerItem on the window root's
        /// adorner layer. The previous flash is removed first so only the one tracked in
        /// _adornerItem is shown at a time.
        /// </summary>
        private void AdornByFlash(UIElement element, UIElement element2 = null)
        {

            // remove old adorners
            AdornByFlashRemove();

            List<UIElement> myStuff = new List<UIElement>();

            // The adorner is attached to the window's root content, so it can draw over any
            // element inside the window.
            FrameworkElement parent = (FrameworkElement)thiswindow.Content;

            // Get the AdornerLayer
            AdornerLayer myAL = AdornerLayer.GetAdornerLayer(parent);


            myStuff.Add(element);
            if (element2 != null)
                myStuff.Add(element2);

            // Add the adorner
            _adornerItem = null;

            _adornerItem = new AdornerItem(parent, myStuff);

            myAL.Add(_adornerItem);

        }

        /// <summary>
        /// Removes the adorner tracked in _adornerItem; the field keeps its reference afterwards
        /// and is replaced on the next AdornByFlash.
        /// </summary>
        private void AdornByFlashRemove()
        {
            FrameworkElement parent = (FrameworkElement)thiswindow.Content;

            // Get the AdornerLayer
            AdornerLayer myAL = AdornerLayer.GetAdornerLayer(parent);

            // Remove the adorner
            if (_adornerItem != null)
            {
                myAL.Remove(_adornerItem);
            }
        }

        /// <summary>
        /// Shows the Windows shell context menu for the paths f at screen point P through a
        /// WinForms ContextMenuStrip. When the user picks a command, this code runs it through
        /// ShellContextMenuCommandRunInNewThread. An empty list returns before anything is shown.
        /// </summary>
        private void OpenShellContextMenu(List<string> f, System.Drawing.Point P, object sender0 = null)
        {
            // Open the Shell Menu at this point on the screen

            // First remove Drag&Drop marker
            startPoint = new Point(0, 0);

            if (f.Count() == 0) return;

            bool useright = false;
            // workingLB is the list box containing sender0, or null when sender0 is null or not
            // inside a list box; the command handler uses it to act on the list box's live
            // selection.
            ListBox workingLB = cHelper.FindAnchestor<ListBox>(sender0 as DependencyObject);
            if (workingLB == myFFControl1.myFFListBox || workingLB == myFFControl2.myFFListBox)
                useright = true;

            if (sender0 != null)
            {
                UIElement ooo0 = (UIElement)sender0;

                if (ooo0 != null)
                    AdornByFlash(ooo0);
            }

            try
            {

                // The using block disposes the ShellBrowser after the menu call returns, so its
                // BeforeShellCommand handler only sees commands from this one menu.
                using (ShellBrowser sb1 = new ShellBrowser())
                {

                    // ContextMenuStrip
                    System.Windows.Forms.ContextMenuStrip cm1 = new System.Windows.Forms.ContextMenuStrip();

                    // Help our users by telling them how to open
                    // for next launch, that menu directly
                    if (sender0 == null)
                    {
                        // A null sender0 means the menu was opened without an anchor element, so a
                        // hint about Shift+RightClick is added at the top.
                        var itemNew = cm1.Items.Add("You can open this menu directly with Shift+RightClick") as System.Windows.Forms.ToolStripMenuItem;
                    }

                    if (f.Count() == 1)
                    {
                        bool isfile1 = cHelperFiles.isFile(f[0]);
                        sb1.FullPath = f[0];
                    }
                    else
                    {
                        // For several paths the first path's directory becomes Folder. If every
                        // path shares it, only file names go into MultiObjects; otherwise the full
                        // paths do. Example: C:\a\x.txt and C:\a\y.txt give x.txt and y.txt, while
                        // C:\a\x.txt and C:\b\y.txt give both full paths.
                        sb1.Folder = Path.GetDirectoryName(f[0]);
                        bool objects_in_same_folder = true;

                        string firstpath = Path.GetDirectoryName(f[0]);

                        foreach (string f1 in f)
                        {
                            string f2 = f1;
                            string thispath = Path.GetDirectoryName(f2);
                            // string.Equals is an ordinal, case-sensitive compare, so C:\A and
                            // C:\a count as different folders and the full-path form is used.
                            if (!thispath.Equals(firstpath)) objects_in_same_folder = false;
                        }

                        if (objects_in_same_folder)
                        {
                            foreach (string f1 in f)
                            {
                                string f2 = f1;
                                sb1.MultiObjects.Add(Path.GetFileName(f2));
                            }
                        }
                        else
                            sb1.MultiObjects.AddRange(f.ToArray());
                    }

                    // Add spacer
                    cm1.Items.Add("-");

                    // Show context menu at point
                    sb1.BeforeShellCommand += delegate (object sender, BeforeShellCommandEventArgs e)
                    {
                        // Check selected menu item
                        // ignore new
                        if (e.CommandString == "{D969A300-E7FF-11d0-A93B-00A0C90F2719}") return;

                        // Commands that pass the early return always run through
                        // ShellContextMenuCommandRunInNewThread. With the shell menu set as
                        // primary, or no list box found, they run on the menu's own paths f.
                        if (Properties.Settings.Default.UseShellContextMenuAsPrimary)
                            ShellContextMenuCommandRunInNewThread(f.ToArray().ToStringCollection(), e.CommandString);
                        else
                        {
                            if (workingLB == null)
                            {
                                ShellContextMenuCommandRunInNewThread(f.ToArray().ToStringCollection(), e.CommandString);
                            }
                            else
                            {
                                // When opened from a list box, cut, copy and delete take that list
                                // box's current selection, while every other verb keeps the
                                // original paths f.
                                if (e.CommandString.Equals("cut") || e.CommandString.Equals("copy") || e.CommandString.Equals("delete"))
                                    ShellContextMenuCommandRunInNewThread(SelectionToStringCollection(workingLB), e.CommandString);
                                else
                                    ShellContextMenuCommandRunInNewThread(f.ToArray().ToStringCollection(), e.CommandString);
                            }
                        }
                    };
                    // Shows the shell menu at P, with the items already added to cm1 included.
                    sb1.ShowContextMenu(P, cm1);

                }

            }
            catch (System.Exception)
            {
            }

            // Runs after the menu call returns or throws, since any exception from building or
            // showing the menu is caught and dropped above.
            AdornByFlashRemove();

        }

        /// <summary>
        /// Runs a shell verb directly on the calling thread for a list box's selected files and
        /// folders; a null list box or empty selection does nothing.
        /// </summary>
        private void RunShellContextMenuCommandOnSelection(ListBox lb, string command)
        {
            if (lb == null) return;

            List<string> thisOne = SelectionToList(lb);
            if (thisOne.Count() == 0) return;

            ShellContextMenuCommandRun(thisOne, command);
        }

        private void ShellContextMenuPasteRun(string path)
        {

            // Paste is only attempted when the clipboard holds a file drop list; otherwise an info
            // message explains why nothing happened.
            if (!System.Windows.Clipboard.ContainsFileDropList())
            {
                MyEventAggregator.InfoMessage((string)Application.Current.FindResource("MSG_I_ShellPasteNoFiles"));
                return;
            }

            List<string> sl0 = new List<string>();
            sl0.Add(path);

            // The destination folder is passed as the single object, so the shell's paste verb
            // runs on that folder.
            ShellContextMenuCommandRun(sl0, "paste");

            // The executed message follows once the call returns; ShellContextMenuCommandRun
            // reports no result back to this method.
            MyEventAggregator.InfoMessage((string)Application.Current.FindResource("MSG_I_ShellPasteExecuted"));
        }

        /// <summary>
        /// One path builds a ShellBrowser on that path; more paths use the first path's directory
        /// as Folder with all full paths in MultiObjects. An empty list throws at f[0] inside the
        /// try and is ignored like any other failure.
        /// </summary>
        private void ShellContextMenuCommandRun(List<string> f, string command)
        {
            try
            {

                if (f.Count == 1)
                {
                    using (ShellBrowser sb1 = new ShellBrowser(f[0]))
                    {
                        bool bbb0 = sb1.InvokeContextMenuCommand(command);
                    }
                }
                else
                {
                    using (ShellBrowser sb1 = new ShellBrowser())
                    {
                        sb1.Folder = Path.GetDirectoryName(f[0]);
                        sb1.MultiObjects.AddRange(f.ToArray());
                        sb1.InvokeContextMenuCommand(command);
                    }
                }

            }
            catch
            {

            }
        }

        /// <summary>
        /// Same routine for a StringCollection; the collection is copied into a string array first,
        /// matching the array form given to AddRange in the List overload.
        /// </summary>
        private void ShellContextMenuCommandRun(System.Collections.Specialized.StringCollection f, string command)
        {
            try
            {
                if (f.Count == 1)
                {
                    using (ShellBrowser sb1 = new ShellBrowser(f[0]))
                    {
                        bool bbb0 = sb1.InvokeContextMenuCommand(command);
                    }
                }
                else
                {
                    string[] tempArr = new string[f.Count];
                    f.CopyTo(tempArr, 0);

                    using (ShellBrowser sb1 = new ShellBrowser())
                    {
                        sb1.Folder = Path.GetDirectoryName(f[0]);
                        sb1.MultiObjects.AddRange(tempArr);
                        bool bbb0 = sb1.InvokeContextMenuCommand(command);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// When ShellUseNewThread is on, the verb runs on a new foreground STA thread, the
        /// apartment model shell COM objects need. Being foreground, the thread keeps the process
        /// alive until the command finishes. Otherwise the verb runs synchronously on the caller's
        /// thread.
        /// </summary>
        private void ShellContextMenuCommandRunInNewThread(StringCollection f, string command)
        {

            if (Melratra.Properties.Settings.Default.ShellUseNewThread)
            {

                // The closure captures f; SelectionToStringCollection builds a new collection, so
                // later selection changes do not alter what the thread receives.
                Thread thisthread = new Thread(delegate () { ShellContextMenuCommandRun(f, command); });
                thisthread.IsBackground = false;
                thisthread.SetApartmentState(ApartmentState.STA);
                thisthread.Start();
            }
            else
                ShellContextMenuCommandRun(f, command);
        }
        #endregion


        /// <summary>
        /// Sets a single string to the MS Windows OS Clipoard
        /// </summary>
        /// <param name="sc">This takes a StringCollection, but only uses the first entry 'sc[0]'.</param>
        public void ClipboardSetText(StringCollection sc)
        {
            // An empty collection returns with no message and the clipboard unchanged.
            if (sc.Count < 1)
            {
                return;
            }
            else
            {
                try
                {
                    // If SetText throws, SetDataObject is tried with the same string. Only this
                    // first path shows the success message, and if both fail the error text is
                    // stored in the LastError setting.
                    Clipboard.SetText(sc[0]);

                    MyEventAggregator.TwoMessages(true, "Path is on the Clipboard", "");
                }
                catch (System.Exception)
                {
                    try
                    {
                        Clipboard.SetDataObject(sc[0]);
                    }
                    catch (System.Exception myerror1)
                    {
                        MyEventAggregator.TwoMessages(false, "", "Couldn't send path to Clipboard");
                        Melratra.Properties.Settings.Default.LastError = myerror1.Message;
                    }
                }
            }
        }

        /// <summary>
        /// Paste files from the MS WIndows OS clipboard
        /// </summary>
        /// <param name="destination"></param>
        public async void ClipboardPasteFiles(string @destination)
        {
            // Loops so that, after a paste, the user can paste again when the clipboard still
            // holds usable files.
            bool pasteAgain;

            do
            {
                pasteAgain = false;

                // check operation (copy/move)
                string operation = ClipboardGetOperation();

                // Covers both null (no file drop, or an effect other than move or copy) and empty
                // (no Preferred DropEffect data, already reported as an error inside
                // ClipboardGetOperation).
                if (string.IsNullOrWhiteSpace(operation))
                {
                    // error.
                    MyEventAggregator.InfoMessage((string)Application.Current.FindResource("MSG_I_ShellPasteNoFilesImage"));
                    return;
                }

                if (!operation.Equals("move") && !operation.Equals("copy"))
                {
                    // no clipboard data usable for this operation, cancel
                    MyEventAggregator.InfoMessage((string)Application.Current.FindResource("MSG_I_ShellPasteNoFilesMove"));
                    return;
                }

                // Because the method is async void, callers return at this first await and cannot
                // wait for the paste to finish.
                await FileOperationsManager.DoClipboardPasteFilesOperation(@destination, operation);

                // check for more clipboard content
                string clipboard = ClipboardGetOperation();

                // The prompt appears only when the clipboard still holds a file drop whose effect
                // byte maps to move or copy; OK repeats the whole loop against the same
                // destination.
                if (!string.IsNullOrWhiteSpace(clipboard))
                {
                    MessageBoxResult r = MessageBox.Show((string)Application.Current.FindResource("MSG_F_HasContent"), "", MessageBoxButton.OKCancel, MessageBoxImage.Question, MessageBoxResult.OK);

                    if (r == MessageBoxResult.OK)
                    {
                        pasteAgain = true;
                    }

                }
            }
            while (pasteAgain);

        }

        /// <summary>
        /// Reads the clipboard's file drop and its "Preferred DropEffect" data to choose the paste
        /// operation. Returns null when there is no file drop or the effect is not usable,
        /// string.Empty when the effect data is missing, and otherwise "move" or "copy".
        /// </summary>
        private string ClipboardGetOperation()
        {

            System.Windows.IDataObject clippy = Clipboard.GetDataObject();

            if (!clippy.GetDataPresent(DataFormats.FileDrop))
                return null;

            clippy.GetData(DataFormats.FileDrop);

            // Use effects to determine operation
            // https://www.codeproject.com/Articles/17388/Using-Drag-Drop-and-Clipboard-with-Explorer-style
            System.IO.MemoryStream dropEffect = (System.IO.MemoryStream)clippy.GetData(
                   "Preferred DropEffect", true);

            if (dropEffect == null)
            {
                // something went wrong
                MyEventAggregator.TwoMessages(false, "", (string)Application.Current.FindResource("MSG_F_ShellPasteFilesError"));
                return string.Empty;
            }

            // Convert the MemoryStream to a int to get the effect value:
            int DropEffect = dropEffect.ReadByte();

            // ReadByte takes only the first byte of the effect stream, and returns -1 for an empty
            // stream. Traced: 2 gives "move", 5 gives "copy", and 1 or -1 give null.
            if (DropEffect != 2 && DropEffect != 5)
                return null;

            // Determine wether to move the files to the new location or copy them:
            bool move = DropEffect == 2;
            if (move)
                return "move";
            else
                return "copy";


        }

        /// <summary>
        /// Adds files to the Clipboard to be copied/moved
        /// </summary>
        /// <param name="sc"></param>
        /// <param name="isCut"></param>
        private void ClipboardFilesAdd(StringCollection sc, bool isCut = false)
        {
            if (isCut)
            {
                ShellContextMenuCommandRun(sc, "cut");

                MyEventAggregator.InfoMessage((string)Application.Current.FindResource("MSG_I_ClipboardCut"));
                return;
            }
            else
            {
                ShellContextMenuCommandRun(sc, "copy");

                MyEventAggregator.InfoMessage((string)Application.Current.FindResource("MSG_I_ClipboardCopy"));
                return;
            }

        }

        // Methods for returning the selected files as either a List<string>, or StringCollection
        private List<string> SelectionToList(System.Windows.Controls.ListBox lb)
        {
            // Only FileData and FolderData items are collected, in SelectedItems order; other item
            // types are skipped and an empty selection gives an empty list.
            List<string> l0 = new List<string>();

            foreach (object i0 in lb.SelectedItems)
            {
                if (i0 is FileData)
                    l0.Add((i0 as FileData).FullPath);
                else
                if (i0 is FolderData)
                    l0.Add((i0 as FolderData).FullPath);
            }

            return l0;
        }

        private System.Collections.Specialized.StringCollection SelectionToStringCollection(System.Windows.Controls.ListBox lb)
        {
            // Same rules as SelectionToList, returned as a StringCollection for the shell-command
            // overloads that take one.
            StringCollection l0 = new StringCollection();

            foreach (object i0 in lb.SelectedItems)
            {
                if (i0 is FileData)
                    l0.Add((i0 as FileData).FullPath);
                else
                if (i0 is FolderData)
                    l0.Add((i0 as FolderData).FullPath);
            }

            return l0;
        }

        private void MakeItemsGrayForDeletion(System.Windows.Controls.ListBox lb)
        {
            // Halves the opacity of each selected row. A row with no generated container yields
            // null, and the exception from setting Opacity is swallowed so the remaining rows are
            // still grayed.
            ListBoxItem myListBoxItem;

            foreach (object i0 in lb.SelectedItems)
            {
                try
                {
                    myListBoxItem = (ListBoxItem)(lb.ItemContainerGenerator.ContainerFromItem(i0));
                    myListBoxItem.Opacity = 0.5;
                }
                catch { };
            }

        }

        private List<object> SelectionToObjectList(System.Windows.Controls.ListBox lb)
        {
            // Copies SelectedItems into a new list, so later selection changes do not alter the
            // returned items.
            List<object> l0 = new List<object>();

            foreach (object i0 in lb.SelectedItems)
            {
                l0.Add(i0);
            }
            return l0;
        }


        #region ToDO - Response and opening method

        public void PopupToDoControlResponse(bool result)
        {
            // Closes the popup and removes the dialog adorner whatever the result is.
            PopupToDo.IsOpen = false;
            AdornDialogRemove();
        }

        private void PopupToDoOpen(object sender)
        {
            FFControl ffTab = cHelper.GetFFControlFromLB(LastUsedFFControlLB);
            if (!ffTab.GetFFType().Equals(FFTypes.BROWSER)) return;

            if (sender == null)
                PopupToDo.PlacementTarget = PopupAnchor;
            else
                PopupToDo.PlacementTarget = (UIElement)sender;

            PopupToDoControl.ToDoFileName = string.Empty;
            CurrentPopupOpen = "ToDo";
            PopupToDo.IsOpen = true;

            AdornDialog(PopupToDo);

            // The control gets the panel's current folder only after the popup is open and
            // adorned.
            PopupToDoControl.SetFolder(ffTab.mPath.Item1);
        }

        private void ToDoRenamerOpen(string mypath, object sender)
        {
            // Closing first resets a popup that may already be open before its target and content
            // are replaced.
            PopupToDo.IsOpen = false;

            // Position the Popup
            if (sender == null)
                PopupToDo.PlacementTarget = PopupAnchor;
            else
                PopupToDo.PlacementTarget = (UIElement)sender;


            // Load ToDo content
            cToDo myToDo = new cToDo();
            string theToDo = myToDo.LoadToDo(mypath);

            PopupToDoControl.SetFolder(Alphaleonis.Win32.Filesystem.Path.GetDirectoryName(mypath));
            PopupToDoControl.ToDoFileName = mypath;
            PopupToDoControl.ToDoText.Text = theToDo;

            CurrentPopupOpen = "ToDo Renamer";
            PopupToDo.IsOpen = true;

            AdornDialog(PopupToDo);
            PopupToDoControl.SetFocus();
        }

        #endregion
        #region New File - Response and opening method

        private void CreateNewFileTemplate(String file)
        {
            // Passes file straight to the new-file control's template creation.
            PopupNewFileControl.NewFileCreateTemplate(file);
        }

        public void PopupNewFileControlResponse(bool result, string returnpath)
        {
            if (!result)
            {
                // The last used panel navigates to returnpath only when result is false and
                // returnpath is not blank; the new mPath tuple has an empty second item.
                if (!string.IsNullOrWhiteSpace(returnpath)) cHelper.GetFFControlFromLB(LastUsedFFControlLB).mPath = new Tuple<string, string>(returnpath, "");
            }

            PopupNewFile.IsOpen = false;
            AdornDialogRemove();

        }

        private void PopupNewFileOpen(object sender)
        {
            FFControl ffTab = cHelper.GetFFControlFromLB(LastUsedFFControlLB);
            if (!ffTab.GetFFType().Equals(FFTypes.BROWSER)) return;

            if (sender == null)
                PopupNewFile.PlacementTarget = PopupAnchor;
            else
                PopupNewFile.PlacementTarget = (UIElement)sender;


            CurrentPopupOpen = "New File";
            PopupNewFile.IsOpen = true;

            AdornDialog(PopupNewFile);

            PopupNewFileControl.Init(ffTab.mPath.Item1);
        }

        #endregion
        #region New Folder - response and opening method

        public void PopupNewFolderControlResponse(bool result, string pathToOpen)
        {

            PopupNewFolder.IsOpen = false;
            AdornDialogRemove();

            // Runs after the popup is closed; a non-blank pathToOpen navigates the last used panel
            // to it.
            if (!string.IsNullOrWhiteSpace(pathToOpen)) cHelper.GetFFControlFromLB(LastUsedFFControlLB).mPath = new Tuple<string, string>(pathToOpen, "");
        }

        /// <summary>
        /// The sender picks the target folder. A list box uses the last used panel's current folder
        /// (BROWSER panels only), a row holding FolderData uses that folder, and any other sender,
        /// including null, opens nothing.
        /// </summary>
        private void PopupNewFolderOpen(object sender)
        {
            // open FFControl or position on the folder right-clicked on
            string mypath = "";

            if (sender is System.Windows.Controls.ListBox)
            {
                FFControl ffTab = cHelper.GetFFControlFromLB(LastUsedFFControlLB);
                mypath = ffTab.mPath.Item1;

                if (!ffTab.GetFFType().Equals(FFTypes.BROWSER)) return;
            }
            else if (sender is System.Windows.Controls.ListBoxItem)
            {
                object ooo0 = ((System.Windows.Controls.ListBoxItem)sender).Content;
                if (ooo0 is FolderData)
                { mypath = (ooo0 as FolderData).FullPath; }
                else
                    return;
            }
            else
                return;

            if (sender == null)
                PopupNewFolder.PlacementTarget = PopupAnchor;
            else
                PopupNewFolder.PlacementTarget = (UIElement)sender;

            CurrentPopupOpen = "New Folder";
            PopupNewFolder.IsOpen = true;

            AdornDialog(PopupNewFolder);

            // Besides the folder, the control gets the last used list box's current selection as
            // paths.
            PopupNewFolderControl.Init(mypath, SelectionToStringCollection(LastUsedFFControlLB));
        }

        #endregion
        #region Color Picker - Response and opening method

        /// <summary>
        /// Opens only for a row sender; the objects list holds just that row, and unlike the dialog
        /// popups no adorner is added.
        /// </summary>
        private void PopupColorOpen(object sender)
        {
            List<object> objects = new List<object>();
            objects.Add(sender);

            if (sender is System.Windows.Controls.ListBoxItem)
            {
                MovePopupAnchorToMouse();
                CurrentPopupOpen = "Color";
                PopupColor.PlacementTarget = PopupAnchor;
                PopupColor.IsOpen = true;

                PopupColorControl.Init(objects);
            }
        }

        public void PopupColorControlResponse(System.Windows.Media.Color color, List<object> objects)
        {

            // Only closes the popup; there is no adorner to remove because PopupColorOpen adds
            // none.
            PopupColor.IsOpen = false;

        }

        #endregion
        #region Duplicate - Response and opening method

        private void PopupDuplicateOpen(object sender)
        {
            // Acts on the last used list box's selection, not on sender, which only sets the
            // popup's placement.
            System.Windows.Controls.ListBox thisLb = LastUsedFFControlLB;

            string currentPath = "";

            IList selectedItemsAll = thisLb.SelectedItems;

            // Exactly one selected FileData whose path passes cHelperFiles.Check is needed. Two
            // selected files, for example, return here with no popup, and a single folder shows a
            // not-supported message.
            if (selectedItemsAll.Count == 0) return;

            if (selectedItemsAll.Count == 1)
            {
                var parent = selectedItemsAll[0];

                if (parent is FileData)
                {
                    var file = (FileData)parent;
                    if (!cHelperFiles.Check(file.FullPath)) return;

                    currentPath = file.FullPath;
                    // The file is set before the popup opens, and SelectText runs once it is open
                    // and adorned.
                    PopupDuplicateControl.SetFile(currentPath);
                }
                else if (parent is FolderData)
                {
                    MyEventAggregator.TwoMessages(false, "", "Folder duplication not supported yet");
                    return;
                }
                else
                    return;
            }
            else
            {
                return;
            }

            if (sender == null)
                PopupDuplicate.PlacementTarget = PopupAnchor;
            else
                PopupDuplicate.PlacementTarget = (UIElement)sender;

            CurrentPopupOpen = "Duplicate";
            PopupDuplicate.IsOpen = true;

            AdornDialog(PopupDuplicate);

            PopupDuplicateControl.SelectText();
        }

        public void PopupDuplicateControlResponse(bool result, string newfile)
        {
            // Closes and removes the dialog adorner whatever the result is.
            PopupDuplicate.IsOpen = false;
            AdornDialogRemove();
        }

        #endregion


        private void PopupDeleteOpen(object sender)
        {
            // The anchor is moved to the mouse first, so it is in place when sender is null; no
            // selection check is made before the popup opens.
            MovePopupAnchorToMouse();

            if (sender == null)
                PopupDelete.PlacementTarget = PopupAnchor;
            else
                PopupDelete.PlacementTarget = (UIElement)sender;

            CurrentPopupOpen = "Delete";
            PopupDelete.IsOpen = true;

            AdornDialog(PopupDelete);
        }

    }
}
