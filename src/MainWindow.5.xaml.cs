/*
 * Runs the main window's preview pane, routes toolbar and inter-panel commands to the file panel
 * that has keyboard focus, opens a PowerShell or cmd console in a panel's folder, and handles
 * small buttons that resize MainGrid rows or open other windows. Each CanExecute handler reads
 * keyboard focus inside myFFControl1 and myFFControl2 and, for some commands, the selection count
 * of that panel's list box. The matching Executed handler then acts on that panel, or on
 * LastUsedFFControlLB. Shared state includes mPathBinder1 and mPathBinder2, LastUsedFFControlLB,
 * Properties.Settings.Default and the windowFileProcessor that is created once when first needed.
 * Row changes go through GridBehaviour with ParentGrid and MainGrid and row indexes 0, 1 and 2.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reactive.Linq;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;
using System.Runtime.CompilerServices;
using System.Windows.Shell;
using System.Diagnostics.Eventing.Reader;
using System.Windows.Forms.VisualStyles;

namespace Melratra
{
    public partial class MainWindow : Window
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void PreviewShow(object sender)
        {
            // Toolbar callers pass a panel's myFFListBox as sender; other callers pass an element
            // inside a list box, and the enclosing ListBox is found from there.
            var lb = cHelper.FindAnchestor<ListBox>((DependencyObject)sender);
            // SelectedItem is the first item of the selection, or null when nothing is selected,
            // which is why the toolbar preview checks the selection count first.
            object SelItem = ((ListBox)lb).SelectedItem;
            ListBoxItem widget = lb.ItemContainerGenerator.ContainerFromItem(SelItem) as ListBoxItem;

            // The tip appears on the first preview only: the setting is cleared right after the
            // message, so later calls skip it.
            if (Properties.Settings.Default.TipPreview)
            {
                MyEventAggregator.TwoMessages(true, (string)Application.Current.FindResource("MSG_T_TipPreview"), "");
                Properties.Settings.Default.TipPreview = false;
            }

            // A list box that belongs to no FFControl ends the method here, before any layout or
            // preview change, though the tip above may already have been shown.
            FFControl lbffcontrol = cHelper.GetFFControlFromLB(lb);
            if (lbffcontrol == null) return;

            // The layout mode picks the column span and the slot passed to PreviewReAttach. OC
            // spans one column with slot 1; DUAL and any other mode span two columns.
            if (LayoutMode == LayoutModes.OC)
            {
                PreviewReAttach(1);

                Grid.SetColumnSpan(this.PreviewControlHolderGrid, 1);
            }
            else if (LayoutMode == LayoutModes.DUAL)
            {
                Grid.SetColumnSpan(this.PreviewControlHolderGrid, 2);
                // With both panels visible the preview goes to the slot opposite the asking panel:
                // myFFControl1 gets slot 2, myFFControl2 gets slot 1, and any other name falls
                // back to slot 2. With one panel visible it always uses slot 1.
                if (Properties.Settings.Default.SecondPanelVisible)
                {
                    if (lbffcontrol.Name == "myFFControl1") PreviewReAttach(2);
                    else if (lbffcontrol.Name == "myFFControl2") PreviewReAttach(1);
                    else PreviewReAttach(2);
                }
                else
                {
                    PreviewReAttach(1);
                }
            }
            else
            {
                Grid.SetColumnSpan(this.PreviewControlHolderGrid, 2);
                PreviewReAttach(1);
            }


            // A FileData is assigned directly; a FolderData first clears the preview and then
            // loads the folder. Any other item, null included, leaves the preview content as it
            // was, but the holder below is still made visible.
            if (SelItem is FileData) MyPreviewControl.file = (FileData)SelItem;
            else if (SelItem is FolderData)
            {
                MyPreviewControl.Clear(true);
                MyPreviewControl.PreviewFolder(SelItem as FolderData);
            }

            PreviewControlHolder.Visibility = Visibility.Visible;
            // When the docked holder already has the preview control nothing more is needed;
            // otherwise, if the separate preview window holds it, that window is shown instead.
            if (PreviewControlHolder.Children.Count > 0)
            {
            }
            else if (MyWindowPreview.PreviewControlHolder.Children.Count > 0)
            {
                // PreviewDock runs only before the first time the window is shown; the flag then
                // keeps later calls from docking it again.
                if (!bPreviewShownBefore) PreviewDock();
                bPreviewShownBefore = true;
                MyWindowPreview.Show();
                // Setting Topmost to true and back to false brings the window to the front without
                // keeping it above other windows.
                MyWindowPreview.Topmost = true;
                MyWindowPreview.Topmost = false;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void PreviewClose_Click(object sender, RoutedEventArgs e)
        {
            PreviewClose();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private async void TabButtonDroplist_Click(object sender, RoutedEventArgs e)
        {
            DropListShow();
        }

        //Actually expand the droplist panel and focus the tab we need
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void DropListShow()
        {
            TabItemDroplist.IsSelected = true;
            // The tab is selected first, so it is current whether or not the row needed expanding;
            // ExpandOne runs only when the row is not yet expanded.
            if (!isDropListExpanded()) GridBehaviour.ExpandOne(ParentGrid, MainGrid, 1);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool isDropListExpanded()
        {
            // Row 1 counts as expanded at a height of 180 or more: 179.5 gives false and 180 gives
            // true. ActualHeight is 0 before the first layout pass, so the row reads as collapsed
            // then.
            return MainGrid.RowDefinitions[1].ActualHeight >= 180;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void GridSplitterDrives_DragStarted(object sender, DragStartedEventArgs e)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void TabAddBtn1_Click(object sender, RoutedEventArgs e)
        {
            // Each add button adds a tab to its own panel's tab strip, PanelTabs1 here and
            // PanelTabs2 below.
            PanelTabs1.AddTab();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void TabAddBtn2_Click(object sender, RoutedEventArgs e)
        {
            PanelTabs2.AddTab();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void CommandInterpanelSwap_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Any exception leaves CanExecute at its default of false, so the command stays
            // disabled.
            try
            {
                e.CanExecute = Properties.Settings.Default.SecondPanelVisible;
            }
            catch
            {
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void CommandInterpanelSwap_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            SwapPanels();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SwapPanels()
        {
              // The second panel's path is saved first because mPathBinder2 is overwritten on the
              // next line. Example: panel 1 at C:\A and panel 2 at D:\B end as D:\B and C:\A.
              // Item2 of both tuples is reset to an empty string.
              var fa = mPathBinder2.Item1;
              mPathBinder2 = new Tuple<string, string>(mPathBinder1.Item1,"");
              mPathBinder1 = new Tuple<string, string>(fa, "");
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void CommandInterpanelRight_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            try
            {
                // Sending to the right needs the second panel visible, focus inside myFFControl1
                // and at least one item selected there; the left command below mirrors this for
                // myFFControl2.
                e.CanExecute = Properties.Settings.Default.SecondPanelVisible && myFFControl1.IsKeyboardFocusWithin && myFFControl1.myFFListBox.SelectedItems.Count > 0;
            }
            catch
            {
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void CommandInterpanelLeft_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            try
            {
                e.CanExecute = Properties.Settings.Default.SecondPanelVisible && myFFControl2.IsKeyboardFocusWithin && myFFControl2.myFFListBox.SelectedItems.Count > 0;
            }
            catch
            {
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private async void CommandInterpanelCopyRight_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Copy and move to the right use ActionCopyFilesClick and ActionMoveFilesClick; the
            // left direction uses the variants ending in 2.
            ActionCopyFilesClick(sender, e);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private async void CommandInterpanelMoveRight_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            ActionMoveFilesClick(sender, e);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private async void CommandInterpanelCopyLeft_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            ActionCopyFiles2Click(sender, e);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private async void CommandInterpanelMoveLeft_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            ActionMoveFiles2Click(sender, e);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool ToolbarIsBrowserFocused()
        {
            // Returns false instead of throwing while either panel field is null.
            if (myFFControl1 == null || myFFControl2 == null) return false;
            return myFFControl1.IsKeyboardFocusWithin || myFFControl2.IsKeyboardFocusWithin;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool ToolbarIsBrowserFocusedAndSomethingSelected()
        {
            if (myFFControl1 == null || myFFControl2 == null) return false;
            // Because && binds tighter than ||, a panel's selection counts only while that same
            // panel has focus. Example: focus in panel 1 with nothing selected and three items
            // selected in panel 2 gives false.
            return myFFControl1.IsKeyboardFocusWithin && myFFControl1.myFFListBox.SelectedItems.Count > 0 || myFFControl2.IsKeyboardFocusWithin && myFFControl2.myFFListBox.SelectedItems.Count > 0;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void CommandToolbarNewFile_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // New file, new folder, new note, paste and console only need a focused panel; cut,
            // copy, rename, delete and preview also need a selection.
            e.CanExecute = ToolbarIsBrowserFocused();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private async void CommandToolbarNewFile_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Panel 2 is checked first; if focus is in neither panel when the command runs,
            // nothing happens.
            if (myFFControl2.IsKeyboardFocusWithin) PopupNewFileOpen(myFFControl2.myFFListBox);
            else if (myFFControl1.IsKeyboardFocusWithin) PopupNewFileOpen(myFFControl1.myFFListBox);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void CommandToolbarNewFolder_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = ToolbarIsBrowserFocused();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private async void CommandToolbarNewFolder_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (myFFControl2.IsKeyboardFocusWithin) PopupNewFolderOpen(myFFControl2.myFFListBox);
            else if (myFFControl1.IsKeyboardFocusWithin) PopupNewFolderOpen(myFFControl1.myFFListBox);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void CommandToolbarNewNote_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = ToolbarIsBrowserFocused();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private async void CommandToolbarNewNote_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (myFFControl2.IsKeyboardFocusWithin) PopupToDoOpen(myFFControl2.myFFListBox);
            else if (myFFControl1.IsKeyboardFocusWithin) PopupToDoOpen(myFFControl1.myFFListBox);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void CommandToolbarCut_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = ToolbarIsBrowserFocusedAndSomethingSelected();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private async void CommandToolbarCut_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // The clipboard holds one selection: the focused pane's, which is the last used one.
            CommandCut(LastUsedFFControlLB);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void CommandToolbarCopy_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = ToolbarIsBrowserFocusedAndSomethingSelected();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private async void CommandToolbarCopy_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            CommandCopy(LastUsedFFControlLB);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void CommandToolbarPaste_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = ToolbarIsBrowserFocused();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private async void CommandToolbarPaste_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Pastes into the focused pane, which is the last used one.
            TEditPaste_Click(sender, e);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void CommandToolbarRename_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = ToolbarIsBrowserFocusedAndSomethingSelected();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private async void CommandToolbarRename_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // The rename popup holds one item: the first selected one of the focused pane.
            ActionRenameClick(sender, e);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void CommandToolbarDelete_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = ToolbarIsBrowserFocusedAndSomethingSelected();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private async void CommandToolbarDelete_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // As the Delete key: the focused pane's selection, through the delete popup when the
            // settings ask for it, else to the recycle bin.
            System.Collections.Specialized.StringCollection toDelete = SelectionToStringCollection(LastUsedFFControlLB);
            // The path collection is built once above, so both branches act on the same items.
            // With the prompt on, it is stored in ItemsToDelete and the popup is opened with null.
            if (Properties.Settings.Default.DeletePrompt)
            {
                ItemsToDelete = toDelete;
                PopupDeleteOpen(null);
            }
            else
            {
                // The items are marked gray in the list first, and then the shell's delete verb is
                // run on the collected paths.
                MakeItemsGrayForDeletion(LastUsedFFControlLB);
                ShellContextMenuCommandRunInNewThread(toDelete, "delete");
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void CommandToolbarCMD_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = ToolbarIsBrowserFocused();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private async void CommandToolbarCMD_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Opens a console in the folder of the panel that holds keyboard focus.
            if (myFFControl2.IsKeyboardFocusWithin) CMDOpen(myFFControl2.myFFListBox);
            if (myFFControl1.IsKeyboardFocusWithin) CMDOpen(myFFControl1.myFFListBox);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void CommandToolbarPreview_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = ToolbarIsBrowserFocusedAndSomethingSelected();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private async void CommandToolbarPreview_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // The selection count is checked again because PreviewShow works on the list box's
            // selected item.
            if (myFFControl2.IsKeyboardFocusWithin && myFFControl2.myFFListBox.SelectedItems.Count > 0) PreviewShow(myFFControl2.myFFListBox);
            else if (myFFControl1.IsKeyboardFocusWithin && myFFControl1.myFFListBox.SelectedItems.Count > 0) PreviewShow(myFFControl1.myFFListBox);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void CMDOpen(ListBox LB)
        {
            // The console needs the panel's current path, so a list box that belongs to no
            // FFControl ends the method silently.
            var FFControl = cHelper.GetFFControlFromLB(LB);
            if (FFControl == null) return;
            // The UsePowershell setting chooses PowerShell with the user's argument template;
            // otherwise cmd.exe starts with the panel's folder as its working directory.
            if (Properties.Settings.Default.UsePowershell)
            {
                try
                {

                    ProcessStartInfo startInfo = new ProcessStartInfo();
                    startInfo.FileName = "powershell.exe";
                    // The Shift key state is read at the moment the command runs; holding either
                    // Shift key sets the Runas verb.
                    if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift)) { startInfo.Verb = "Runas"; }

                    // The $CurrentPath placeholder in the user's argument template is replaced
                    // with the panel's path text, each single quote doubled as a PowerShell
                    // single-quoted string needs. For example, "-NoExit -Command cd '$CurrentPath'"
                    // becomes the same string with the folder path in its place.
                    string argsholder = Properties.Settings.Default.PowershellArguments.Replace("$CurrentPath", System.Text.RegularExpressions.Regex.Replace(FFControl.mPath.Item1, "['\u2018\u2019\u201A\u201B]", "$0$0"));
                    startInfo.Arguments = argsholder;

                    // Any exception from building or starting the process is caught and shown as
                    // the PowerShell failure message instead of propagating.
                    Process RunClient = new Process { StartInfo = startInfo }; RunClient.Start();
                }
                catch (Exception)
                {
                    MyEventAggregator.TwoMessages(false, "", (string)Application.Current.FindResource("MSG_F_PowershellFail"));
                }
            }
            else
            {
                try
                {
                    Process p = new Process();
                    p.StartInfo.FileName = "cmd.exe";
                    if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift)) { p.StartInfo.Verb = "runas /elevated"; }
                    p.StartInfo.UseShellExecute = false;
                    // cmd.exe gets the folder through WorkingDirectory, so the path is not put
                    // into any argument text, unlike the PowerShell template.
                    p.StartInfo.WorkingDirectory = FFControl.mPath.Item1;
                    p.StartInfo.WindowStyle = ProcessWindowStyle.Normal;
                    p.Start();
                }
                catch
                {
                    MyEventAggregator.TwoMessages(false, "", (string)Application.Current.FindResource("MSG_F_CMDFail"));
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void TSettings_Click(object sender, RoutedEventArgs e)
        {
            // The settings window is modal, owned by this window, and holds a reference back to it
            // through mainwindowref.
            SettingsWindow WindowSettings = new SettingsWindow();
            WindowSettings.Owner = this;
            WindowSettings.mainwindowref = this;
            WindowSettings.ShowDialog();
            WindowSettings.Height = thiswindow.Height;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void TAbout_Click(object sender, RoutedEventArgs e)
        {
            // About opens modally with ShowDialog; Help below opens modelessly with Show. Both are
            // owned by this window, so they stay in front of it and close when it closes.
            var w = new WindowAbout();
            w.Owner = this;
            w.ShowDialog();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void THelp_Click(object sender, RoutedEventArgs e)
        {
            var w = new WindowHelp();
            w.Owner = this;
            w.Show();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void TaskmasterOpenBtn_Click(object sender, RoutedEventArgs e)
        {
            // Row 2 is expanded only when it is under 200 tall: at 150 ExpandOne runs, at 250
            // nothing happens.
            if (MainGrid.RowDefinitions[2].ActualHeight < 200) GridBehaviour.ExpandOne(ParentGrid, MainGrid, 2);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void TaskmasterClose_Click(object sender, RoutedEventArgs e)
        {
            // Row 2 is minimized when it is taller than 40 and expanded when it is 40 or less. A
            // row between 40 and 200 tall is minimized here but expanded by the open button.
            if (MainGrid.RowDefinitions[2].ActualHeight > 40)
            {
                GridBehaviour.MinimizeRow(ParentGrid, MainGrid, 2);
            }
            else
            {
                GridBehaviour.ExpandOne(ParentGrid, MainGrid, 2);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void Panel2Close_Click(object sender, RoutedEventArgs e)
        {
            // Minimizes row 1, the droplist row that DropListShow expands.
            GridBehaviour.MinimizeRow(ParentGrid, MainGrid, 1);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void GridSplitterDrives_DragOver(object sender, DragEventArgs e)
        {
            // Column widths are updated only while the column view has folder children and its
            // control exists.
            if (BrowserColumn1FoldersHolder.Children.Count == 0) return;
            if (myColumnUserControl1 != null) myColumnUserControl1.UpdateWidth();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void GridSplitterDrives_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            thiswindow_refreshsize();
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void thiswindow_refreshsize()
        {
            // The width is raised by 1 and then restored, so it ends unchanged but goes through
            // two size changes that make size-dependent layout run again.
            thiswindow.Width += 1.0;
            thiswindow.Width -= 1.0;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void TRadarClearBtn_Click(object sender, RoutedEventArgs e)
        {
            WatcherControl.Clear();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void DroplistClearBtn_Click(object sender, RoutedEventArgs e)
        {
            DroplistControl.Clear();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void TReloadTheme_Click(object sender, RoutedEventArgs e)
        {
            // Reapplies the theme named in the ThemeName setting.
            Themer.ThemeChange(Properties.Settings.Default.ThemeName);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void TRadarSetBtn_Click(object sender, RoutedEventArgs e)
        {
            // The watch is always set from panel 1's path, whichever panel has focus. The drive
            // text shown is read from the Workdrive setting after SetWatchDrive has run.
            WatcherControl.SetWatchDrive(this.mPathBinder1.Item1);
            WatcherDriveTxt.Text = Properties.Settings.Default.Workdrive;
            Properties.Settings.Default.RadarEnabled = true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void BrowserExpandBtn_Click(object sender, RoutedEventArgs e)
        {
            // Maximizes row 0, the browser area.
            GridBehaviour.MaximizePanel(ParentGrid, MainGrid, 0);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void BrowserHolder_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The overlay appears when the height drops below 25 and is hidden when it rises above
            // 25; at exactly 25 it keeps its current state. Example: 24 shows it, 30 hides it, 25
            // changes nothing.
            if (e.NewSize.Height < 25) BrowserExpandOverlay.Visibility = Visibility.Visible;
            if (BrowserExpandOverlay.Visibility == Visibility.Visible && e.NewSize.Height > 25) BrowserExpandOverlay.Visibility = Visibility.Collapsed;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void HistoryClearBtnBtn_Click(object sender, RoutedEventArgs e)
        {
            // Both the stored setting string and the in-memory list are cleared, and Save writes
            // the change to settings at once.
            Properties.Settings.Default.ListRecentPaths = "";
            PanelRecentPaths.Clear();
            Properties.Settings.Default.Save();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void TRadarHelp_Click(object sender, RoutedEventArgs e)
        {
            // The radar explanation text comes from the application resources.
            MessageBox.Show((string)Application.Current.FindResource("TXT_RadarExplanation"));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void TFileProcessor_Click(object sender, RoutedEventArgs e)
        {
            WindowFileProcessorOpen();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void WindowFileProcessorOpen(string operation="", List<string> files=null)
        {
            // The processor window is created once and reused; later calls show the same window
            // again.
            if (windowFileProcessor == null) windowFileProcessor = new WindowFileProcessor(thiswindow);
            windowFileProcessor.Show();

            // A null, empty or whitespace-only operation just shows the window. Otherwise the
            // operation is set before the files are added, and files may still be null, its
            // default.
            if (!string.IsNullOrWhiteSpace(operation))
            {
                windowFileProcessor.myFileProcessor.SetOperation(operation);
                windowFileProcessor.myFileProcessor.AddFiles(files, "");
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void UpdateCurrentPathText(string newpath)
        {
			// Does nothing while the CurrentPathAutomation element is null.
			if (CurrentPathAutomation!=null) CurrentPathAutomation.Text = newpath;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void CurrentPathAutomationSet_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                // Sets the last used panel's path from the text, with an empty Item2. If there is
                // no last used list box or it has no FFControl, the exception is swallowed and the
                // text change is ignored.
                cHelper.GetFFControlFromLB(LastUsedFFControlLB).mPath = new Tuple<string, string>(CurrentPathAutomationSet.Text, "");
            }
            catch
            {
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void BtnGetPro_Click(object sender, RoutedEventArgs e)
        {
        }
    }

}
