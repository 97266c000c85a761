/*
 * Routes the main window's keyboard shortcuts and sets up its layout. Window-level keys go through
 * thiswindow_KeyDown, file-list keys through anyFFControl_KeyDown and anyFFControl_KeyUp, and
 * drive-list keys through LB_KeyUp. Every handler checks modifier combinations from most to least
 * specific. thiswindow_Loaded restores saved panel sizes, wires the filter, drive, preview and
 * shell-notification hooks, and applies the saved layout and window mode. WindowModeChanged then
 * docks the window to the right edge of the cursor's screen or restores its saved floating
 * position. Several handlers record the last used file list in LastUsedFFControlLB, which later
 * popups such as new file or new folder use as their target.
 */
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Linq.Expressions;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using Alphaleonis.Win32.Filesystem;
using Path = Alphaleonis.Win32.Filesystem.Path;
using Directory = Alphaleonis.Win32.Filesystem.Directory;
using DirectoryInfo = Alphaleonis.Win32.Filesystem.DirectoryInfo;
using File = Alphaleonis.Win32.Filesystem.File;
using FileInfo = Alphaleonis.Win32.Filesystem.FileInfo;

namespace Melratra {
    public partial class MainWindow : Window {

        #region Key input

        /// <summary>
        /// Handles window-wide shortcuts: the layout keys, Ctrl+1/2/3 for single, dual and OC
        /// layouts, plus tab, navigation, filter and theme keys. Held-down keys are swallowed so a
        /// shortcut fires once per press. Nothing runs while any popup is open.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void thiswindow_KeyDown(object sender, KeyEventArgs e) {
            // Auto-repeat is marked handled as well as ignored, so children never see it either.
            if (e.IsRepeat) {
                e.Handled = true;
                return;
            }

            // Returning early leaves the key unhandled, so an open popup still receives it.
            if (isNoPopupOpen() == false) return;
            // With Alt held, WPF reports the key as Key.System, so the branch switches on
            // e.SystemKey instead of e.Key.
            if (Keyboard.Modifiers.HasFlag(ModifierKeys.Alt)) {
                switch (e.SystemKey) {
                    case Key.N:
                        // The new-item popups open against LastUsedFFControlLB, the list that most
                        // recently received a key.
                        PopupToDoOpen(LastUsedFFControlLB);
                        break;
                    case Key.C:
                        // Copy and move go toward the other panel: from panel 1 they run the Right
                        // commands, from panel 2 the Left ones. With focus in neither panel
                        // nothing happens.
                        if (myFFControl1.IsKeyboardFocusWithin) Commands.CommandInterpanelCopyRight.Execute(null, null);
                        else if (myFFControl2.IsKeyboardFocusWithin) Commands.CommandInterpanelCopyLeft.Execute(null, null);
                        break;
                    case Key.M:
                        if (myFFControl1.IsKeyboardFocusWithin) Commands.CommandInterpanelMoveRight.Execute(null, null);
                        else if (myFFControl2.IsKeyboardFocusWithin) Commands.CommandInterpanelMoveLeft.Execute(null, null);
                        break;
                    case Key.Left:
                        NavigateBack(0);
                        break;
                    case Key.Right:
                        NavigateForward(0);
                        break;
                    case Key.D:
                        EditBrowserPath();
                        e.Handled = true;
                        break;
                    case Key.F:
                        myFFControl1.KeyboardFocusSelected();
                        e.Handled = true;
                        break;
                    case Key.G:
                        // Alt+G focuses panel 2 only when the second panel is shown. The key is
                        // marked handled either way.
                        if (Properties.Settings.Default.SecondPanelVisible) myFFControl2.KeyboardFocusSelected();
                        e.Handled = true;
                        break;
                }
            } else if (Keyboard.Modifiers.HasFlag(ModifierKeys.Control) && Keyboard.Modifiers.HasFlag(ModifierKeys.Shift)) {
                switch (e.Key) {
                    case Key.N:
                        PopupNewFolderOpen(LastUsedFFControlLB);
                        break;
                    case Key.F11:
                        // The divisor is a variable, not the literal 0, because a constant
                        // division by zero would not compile. At run time this throws
                        // DivideByZeroException.
                        int zero = 0;
                        int crash = 10 / zero;
                        break;
                    case Key.F5:
                        // Reapplies the named theme, then layers the custom theme file on top if a
                        // path is set.
                        Themer.ThemeChange(Properties.Settings.Default.ThemeName);
                        if (string.IsNullOrWhiteSpace(Properties.Settings.Default.CustomThemePath) == false) {
                            Themer.LoadThemeFromPath(Properties.Settings.Default.CustomThemePath);
                        }
                        break;
                    case Key.T:
                        TabFromClipboardPath();
                        break;
                    case Key.Tab:
                        // Tab commands go to panel 2's tabs only when focus is inside panel 2. Any
                        // other focus falls back to panel 1.
                        if (myFFControl2.IsKeyboardFocusWithin) PanelTabs2.SelectedPreviousTab();
                        else PanelTabs1.SelectedPreviousTab();
                        e.Handled = true;
                        break;
                }
            } else if (Keyboard.Modifiers.HasFlag(ModifierKeys.Control)) {
                switch (e.Key) {
                    case Key.Tab:
                        if (myFFControl2.IsKeyboardFocusWithin) PanelTabs2.SelectedNextTab();
                        else PanelTabs1.SelectedNextTab();
                        e.Handled = true;
                        break;
                    // The stored number is cast back to LayoutModes in thiswindow_Loaded, so these
                    // values (1, 2, 0) must match that enum's members.
                    case Key.D1:
                        SetLayoutMode(LayoutModes.SINGLE);
                        Properties.Settings.Default.LayoutMode = 1;
                        break;
                    case Key.D2:
                        SetLayoutMode(LayoutModes.DUAL, true);
                        Properties.Settings.Default.LayoutMode = 2;
                        break;
                    case Key.D3:
                        SetLayoutMode(LayoutModes.OC);
                        Properties.Settings.Default.LayoutMode = 0;
                        break;
                    case Key.F:
                        SearchFileNameTxt.Focus();
                        break;
                    case Key.N:
                        PopupNewFileOpen(LastUsedFFControlLB);
                        break;
                    case Key.T:
                        if (myFFControl2.IsKeyboardFocusWithin) PanelTabs2.AddTab();
                        else PanelTabs1.AddTab();
                        break;
                    case Key.W:
                        if (myFFControl2.IsKeyboardFocusWithin) PanelTabs2.RemoveSelectedTab();
                        else PanelTabs1.RemoveSelectedTab();
                        break;
                    case Key.F1:
                        // Update history
                        try {
                            // Opens the update-history page in the default browser. Any failure to
                            // start it is ignored.
                            Process.Start("http://updates.example/blog/category/updates/");
                        } catch {

                        }
                        break;
                    case Key.U:
                        SwapPanels();
                        break;
                    case Key.L:
                        EditBrowserPath();
                        e.Handled = true;
                        break;
                }
            } else if (e.KeyboardDevice.Modifiers == ModifierKeys.Shift) {
                switch (e.Key) {
                    case Key.Oem3:
                        myMessageControl.Open();
                        e.Handled = true;
                        break;
                }
            } else {
                switch (e.Key) {
                    case Key.Escape:
                        // Escape clears the filter of whichever panel has focus and marks the key
                        // handled only in that case. It then always closes the preview, message
                        // control and context menu.
                        if(myFFControl1.IsKeyboardFocusWithin && FilterPanel1.Visibility == Visibility.Visible) {
                            FilterClear(1);
                            e.Handled = true;
                        }
                        if (myFFControl2.IsKeyboardFocusWithin && FilterPanel2.Visibility == Visibility.Visible) {
                            FilterClear(2);
                            e.Handled = true;
                        }
                        if (PreviewControlHolder.IsVisible) PreviewClose();
                        myMessageControl.Close();
                        PopupContextMenu.IsOpen = false;
                        break;
                    case Key.F5:
                        RefreshPath(true);
                        break;
                    case Key.F3:
                        SearchFileNameTxt.Focus();
                        break;
                    case Key.F1:
                        WindowHelp wHelp = new WindowHelp();
                        wHelp.Owner = this;
                        wHelp.Show();
                        break;
                    // The guarded case must come before the plain Back case. While a filter panel
                    // is visible, Backspace deletes a filter character instead of navigating up.
                    case Key.Back when isNoPopupOpen() && (FilterPanel1.Visibility == Visibility.Visible || FilterPanel2.Visibility == Visibility.Visible):
                        FilterByLetter("\b");
                        break;
                    case Key.Back:
                        NavigateUp();
                        break;
                    case Key.Left:
                        // Left navigates up only when arrow navigation is enabled. Otherwise the
                        // key stays unhandled for the list's own movement.
                        if (Properties.Settings.Default.UseArrowNavigation) {
                            NavigateUp();
                            e.Handled = true;
                        }
                        break;
                    case Key.Oem3:
                        ToggleColumnsOpen();
                        break;
                    case Key.Oem5:
                        EditBrowserPath();
                        e.Handled = true;
                        break;
                }
            }
        }

        /// <summary>
        /// Binds Column2 to the control's BatchWorker once the control has loaded.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void MyTaskmasterControl_Loaded(object sender, RoutedEventArgs e) {
            Column2.DataContext = MyTaskmasterControl.BatchWorker;
        }

        /// <summary>
        /// Leaves the row alone once Column2 is taller than 60 px. Otherwise it asks GridBehaviour
        /// to minimize row 2 of the grid.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnTaskmasterStatusUpdated(object sender, DataTransferEventArgs args) {
            if (Column2.ActualHeight > 60) return;
            GridBehaviour.MinimizeRow(ParentGrid, MainGrid, 2);
        }

        /// <summary>
        /// Handles keys inside either file panel. Paste and Ctrl+Space work with an empty
        /// selection. Every later shortcut needs at least one selected item, a panel that is not
        /// busy, and no open popup.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void anyFFControl_KeyDown(object sender, KeyEventArgs e) {
            if(e.IsRepeat) {
                e.Handled = true;
                return;
            }

            FFControl parent = (FFControl)sender;
            ListBox LB = parent.myFFListBox;
            // Records this list as the target for the popups opened from thiswindow_KeyDown. The
            // field and SetLastUsedFFControlLB are both updated.
            LastUsedFFControlLB = LB;
            SetLastUsedFFControlLB(LB);

            if(Keyboard.Modifiers.HasFlag(ModifierKeys.Control) && Keyboard.Modifiers.HasFlag(ModifierKeys.Shift)) {
                switch (e.Key) {
                    case Key.V:
                        // Ctrl+Shift+V always pastes through the shell context menu into the
                        // panel's current path, mPath.Item1.
                        ShellContextMenuPasteRun(parent.mPath.Item1);
                        return;
                }
            } else if (Keyboard.Modifiers.HasFlag(ModifierKeys.Control)) {
                switch (e.Key) {
                    case Key.Space:
                        // Toggles selection of the focused item. The loop quits the whole handler
                        // at the first item without a generated container, such as an item outside
                        // a virtualized view.
                        for (int i = 0; i < LB.Items.Count; i++) {
                            object it = LB.Items[i];
                            ListBoxItem LBI = (ListBoxItem)LB.ItemContainerGenerator.ContainerFromItem(it);
                            if (LBI is null) return;
                            if (LBI.IsFocused) {
                                LBI.IsSelected = !LBI.IsSelected;
                            }
                        }
                        return;
                    case Key.V:
                        // With InterceptPaste on, the app pastes the clipboard files itself.
                        // Otherwise it uses the shell paste command.
                        if (Properties.Settings.Default.InterceptPaste)
                            ClipboardPasteFiles(parent.mPath.Item1);
                        else ShellContextMenuPasteRun(parent.mPath.Item1);
                        return;
                        
                }
            }

            // Every branch below reads the selection, so an empty selection ends here.
            // LBI_first_selected is the container of the first selected item and may be null if it
            // is not realized.
            if (LB.SelectedItems.Count == 0) return;
            DependencyObject LBI_first_selected = LB.ItemContainerGenerator.ContainerFromItem(LB.SelectedItems[0]);

            if (parent.IsBusy) {
                return;
            }

            if (isNoPopupOpen() == false) return;

            if (Keyboard.Modifiers.HasFlag(ModifierKeys.Alt)) {
                switch (e.SystemKey) {
                    case Key.Return:
                        RunShellContextMenuCommandOnSelection(LB, "properties");
                        break;
                }
            } else if (Keyboard.Modifiers.HasFlag(ModifierKeys.Control) && Keyboard.Modifiers.HasFlag(ModifierKeys.Shift)) {
                switch (e.Key) {
                    case Key.C:
                        ClipboardSetText(SelectionToStringCollection(LB));
                        break;
                    case Key.Return:
                        StringCollection paths = SelectionToStringCollection(LB);
                        // Opening with parameters or "openas" supports one file only. A
                        // multi-selection shows an error message instead.
                        if (paths.Count > 1) {
                            MyEventAggregator.TwoMessages(false, "", (string)Application.Current.FindResource("MSG_F_FileOpenErrorMultipleSelected"));
                        } else {
                            try {
                                string fullpath = paths[0];
                                string ext = Path.GetExtension(fullpath);
                                // An .exe, or a link that cHelperFiles.IsLinkToExe accepts, goes
                                // to LaunchExeWithParams. Anything else gets the shell "openas"
                                // verb. Exceptions in this block are swallowed.
                                if (ext.Equals(".exe", StringComparison.InvariantCultureIgnoreCase) || cHelperFiles.IsLinkToExe(fullpath)) {
                                    LaunchExeWithParams(paths[0]);
                                } else {
                                    ShellContextMenuCommandRun(SelectionToStringCollection(LB), "openas");
                                }
                            } catch {
                                
                            }
                            
                        }
                        break;
                }
            } else if (Keyboard.Modifiers.HasFlag(ModifierKeys.Control)) {
                switch (e.Key) {
                    case Key.C:
                        // Ctrl+C passes false and Ctrl+X passes true as ClipboardFilesAdd's second
                        // argument.
                        ClipboardFilesAdd(SelectionToStringCollection(LB), false);
                        break;
                    case Key.X:
                        ClipboardFilesAdd(SelectionToStringCollection(LB), true);
                        break;
                    case Key.D:
                        PopupDuplicateOpen(LBI_first_selected);
                        break;
                    case Key.I:
                        RunShellContextMenuCommandOnSelection(LB, "properties");
                        break;
                    case Key.Return:
                        StringCollection paths2 = SelectionToStringCollection(LB);
                        if (paths2.Count > 1) {
                            MyEventAggregator.TwoMessages(false, "", (string)Application.Current.FindResource("MSG_F_FileOpenErrorMultipleSelected"));
                        } else {
                            try {
                                string fullpath = paths2[0];
                                string ext = Path.GetExtension(fullpath);
                                // Ctrl+Return runs .exe, .bat and links to executables with the
                                // shell "runas" verb. Other files get "openas", again for a single
                                // selection only.
                                if (ext.Equals(".exe", StringComparison.InvariantCultureIgnoreCase) || ext.Equals(".bat", StringComparison.InvariantCultureIgnoreCase) || cHelperFiles.IsLinkToExe(fullpath)) {
                                    ShellContextMenuCommandRun(paths2, "runas");
                                } else {
                                    ShellContextMenuCommandRun(SelectionToStringCollection(LB), "openas");
                                }
                            } catch {
                            }
                        }
                        break;
                }
            } else if (Keyboard.Modifiers.HasFlag(ModifierKeys.Shift)) {
                switch (e.Key) {
                    case Key.F10:
                        FFOpenContextMenuForSelection(LBI_first_selected);
                        break;
                    case Key.Delete:
                        StringCollection toDelete = SelectionToStringCollection(LB);
                        // With DeletePrompt on, the paths are stored in ItemsToDelete for the
                        // delete popup to act on. Otherwise the items are grayed and handed
                        // straight to DelWorker with true as the second argument.
                        if (Properties.Settings.Default.DeletePrompt) {
                            ItemsToDelete = toDelete;
                            PopupDeleteOpen(null);
                        } else {
                            MakeItemsGrayForDeletion(LB);
                            DelWorker.AddFiles(toDelete, true);
                            DelWorker.Run();
                        }
                        break;
                }
            } else {
                switch (e.Key) {
                    case Key.Return:
                        // Plain Return opens the selection through the panel's own
                        // OpenSelectedFile.
                        parent.OpenSelectedFile();
                        break;
                    case Key.F2:
                        PopupRenameOpen(LBI_first_selected);
                        break;
                    case Key.Right:
                        if (Properties.Settings.Default.UseArrowNavigation) {
                            parent.OpenSelectedFolder();
                            e.Handled = true;
                        }
                        break;
                    case Key.F1:
                        WindowHelp wHelp = new WindowHelp();
                        wHelp.Owner = this;
                        wHelp.Show();
                        break;
                    // This guarded case must precede plain Delete. In a DROPLIST panel, Delete
                    // only removes entries from the list and does not touch files.
                    case Key.Delete when parent.GetFFType() == FFTypes.DROPLIST:
                        parent.RemoveSelectectedItems();
                        break;
                    case Key.Apps:
                        FFOpenContextMenuForSelection(LBI_first_selected);
                        break;
                    case Key.Delete:
                        // Picks an item to focus once the deleted ones are gone. Example: with
                        // items 3–5 selected in a list of 10, it is item 6. If the selection
                        // reaches the end, it is the item before the first selected one. Failures
                        // leave toFocus null.
                        ListBoxItem toFocus = null;
                        try {
                            int firstselectedindex = LB.SelectedIndex;
                            ListBoxItem last = LB.ItemContainerGenerator.ContainerFromItem(LB.SelectedItems[LB.SelectedItems.Count - 1]) as ListBoxItem;
                            int lastselectedindex = LB.ItemContainerGenerator.IndexFromContainer(last);
                            if (lastselectedindex < (LB.Items.Count - 1)) {
                                toFocus = LB.ItemContainerGenerator.ContainerFromIndex(lastselectedindex + 1) as ListBoxItem;
                            } else if (firstselectedindex > 0) toFocus = LB.ItemContainerGenerator.ContainerFromIndex(firstselectedindex - 1) as ListBoxItem;
                        } catch { }

                        StringCollection toDelete = SelectionToStringCollection(LB);
                        if (Properties.Settings.Default.DeletePrompt) {
                            ItemsToDelete = toDelete;
                            PopupDeleteOpen(null);
                        } else {
                            MakeItemsGrayForDeletion(LB);
                            // Without a prompt, deletion runs the shell "delete" verb on a
                            // separate thread, and focus then moves to the item found above.
                            ShellContextMenuCommandRunInNewThread(toDelete, "delete");
                            if (toFocus != null) {
                                toFocus.Focus();
                            }
                        }
                        break;

                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void CheckStore() {
        }

        /// <summary>
        /// Key-up shortcuts for file panels: Alt+P and Space toggle the preview. Up and Down give
        /// the list a starting point when nothing is selected. Keys with Ctrl or Shift held do
        /// nothing here.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void anyFFControl_KeyUp(object sender, KeyEventArgs e) {
            FFControl parent = (FFControl)sender;
            ListBox LB = parent.myFFListBox;

            if (Keyboard.Modifiers.HasFlag(ModifierKeys.Alt)) {
                // Alt turns most keys into Key.System, so the real key is taken from SystemKey in
                // that case.
                Key key = (e.Key == Key.System ? e.SystemKey : e.Key);

                switch (key) {
                    case Key.P:
                        PreviewToggle(LB);
                        break;
                }

            } else if (Keyboard.Modifiers.HasFlag(ModifierKeys.Control) && Keyboard.Modifiers.HasFlag(ModifierKeys.Shift)) {
                return;
            } else if (Keyboard.Modifiers.HasFlag(ModifierKeys.Control)) {
                return;
            } else if (Keyboard.Modifiers.HasFlag(ModifierKeys.Shift)) {
                return;
            } else {
                switch (e.Key) {
                    case Key.Space:
                        // The panel's Tag holds its number as text. If it does not parse, id stays
                        // 0. When that panel's filter is visible, Space becomes a filter character
                        // instead of toggling the preview.
                        if(parent.Tag != null) {
                            int id = 0;
                            int.TryParse(parent.Tag.ToString(), out id);
                            if (isFilterPanelVisible(id)) {
                                FilterByLetter(" ");
                                break;
                            }
                        } 
                        PreviewToggle(LB);
                        break;
                    case Key.Up:
                    case Key.Down:
                        // Acts only when nothing is selected and the list is not empty. It focuses
                        // the first container so further arrow presses start from the top.
                        int index = LB.SelectedIndex;
                        if (index != -1) return;
                        if (LB.Items.Count == 0) return;
                        ListBoxItem LBI = LB.ItemContainerGenerator.ContainerFromIndex(0) as ListBoxItem;
                        if(LBI != null) LBI.Focus();
                        break;
                }
            }
        }

        /// <summary>
        /// Remembers whether the columns popup was open, then closes it so it does not float over
        /// other windows.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void thiswindow_Deactivated(object sender, EventArgs e) {
            PopupColumnsWasOpen = PopupColumns.IsOpen;
            PopupColumns.IsOpen = false;
        }

        /// <summary>
        /// Restores the side and history panel sizes only when a positive size was saved, so 0
        /// keeps the XAML defaults. It then applies window mode and wires every handler and hook
        /// before applying the saved layout.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void thiswindow_Loaded(object sender, RoutedEventArgs e) {
            if (Properties.Settings.Default.SidePanelWidth > 0) {
                BrowserColumn0.Width = new GridLength(Properties.Settings.Default.SidePanelWidth, GridUnitType.Pixel);
            }
            if (Properties.Settings.Default.HistoryPanelHeight > 0) {
                HistoryPanelHeight.Height = new GridLength(Properties.Settings.Default.HistoryPanelHeight, GridUnitType.Pixel);
            }
            WindowModeChanged();
            RoutedEventHandler PopupClickHandler = new RoutedEventHandler(this.PopupContextMenuClickHandler);
            PopupContextMenuControl.toolbar.AddHandler(ButtonBase.ClickEvent, PopupClickHandler);

            // Both clear buttons share FilterClearBtn_Click. Their Tag, "1" or "2", tells the
            // handler which panel's filter to clear.
            FilterPanel1.FilterClearBtn.Tag = "1";
            FilterPanel2.FilterClearBtn.Tag = "2";
            FilterPanel1.FilterClearBtn.Click += FilterClearBtn_Click;
            FilterPanel2.FilterClearBtn.Click += FilterClearBtn_Click;
            BrowserPanelsUpdateSize(0);
            // A window handle exists only after loading. The handle here feeds MainWindowProc
            // through the HwndSource hook and registers shell change notifications for the
            // desktop.
            WindowInteropHelper windowInteropHelper = new WindowInteropHelper(this);
            hWndSource = HwndSource.FromHwnd(windowInteropHelper.Handle);
            hWndSource.AddHook(MainWindowProc);
            Notifications.RegisterChangeNotify(windowInteropHelper.Handle, ShellNotifications.CSIDL.CSIDL_DESKTOP, true);
            USBWatcherInit();

            // Window drops
            myDrivesControl.LB.Drop += cHelper_ListBox_Drop;
            myDrivesControl.LB.MouseRightButtonUp += myDrivesControl_MouseRightButtonUp;
            myDrivesControl.LB.PreviewMouseLeftButtonDown += myDrivesControl_PreviewMouseLeftButtonDown;
            myDrivesControl.LB.MouseLeftButtonUp += myDrivesControl_MouseLeftButtonUp;
            myDrivesControl.LB.MouseDown += PathPanel_MouseDown;
            myDrivesControl.LB.KeyUp += LB_KeyUp;
            PreviewControlHolder.Visibility = Visibility.Hidden;
            SearchControl_Init();
            WatcherControl_Init();
            DroplistControl_Init();
            // Casts the stored number straight to LayoutModes. See the Ctrl+1/2/3 values in
            // thiswindow_KeyDown.
            SetLayoutMode((LayoutModes)Properties.Settings.Default.LayoutMode);

            Assembly EA = Assembly.GetEntryAssembly();
            Version V = EA.GetName().Version;
            WindowTitle = "One Commander";
            Title = WindowTitle;
        }

        /// <summary>
        /// Opens the selected drive on Return or Right. Because &amp;&amp; binds tighter than ||,
        /// the drive goes to panel 2 if Ctrl is held, or if RemeberLastUsedBrowser is on and
        /// cHelper.LastUsedBrowser is 2. In either case panel 1 is used when the second panel is
        /// hidden.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void LB_KeyUp(object sender, KeyEventArgs e) {
            ListBox LB = (ListBox)sender;
            if (e.Key == Key.Return || e.Key == Key.Right) {
                object SelectedItem = LB.SelectedItem;
                if (SelectedItem == null) return;
                // Items of the drives list are expected to be DriveData. The path is assigned as a
                // Tuple with an empty second string.
                string path = ((DriveData)SelectedItem).DrivePath;
                if(Keyboard.Modifiers.HasFlag(ModifierKeys.Control) || Properties.Settings.Default.RemeberLastUsedBrowser && cHelper.LastUsedBrowser == 2) {
                    if (Properties.Settings.Default.SecondPanelVisible) mPathBinder2 = new Tuple<string, string>(path, "");
                    else mPathBinder1 = new Tuple<string, string>(path, "");
                } else mPathBinder1 = new Tuple<string, string>(path, "");
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void UpdateWindowTitle(int panel) {
        }

        #endregion
        /// <summary>
        /// Moves the preview into grid column 1, with a 30 px right margin, or column 2, with no
        /// margin. Any other panel number leaves it where it is.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void PreviewReAttach(int panel) {
            if (panel == 1) {
                Grid.SetColumn(PreviewControlHolder, 1);
                PreviewControlHolder.Margin = new Thickness(0, 0, 30, 0);
            }
            else if (panel == 2) {
                Grid.SetColumn(PreviewControlHolder, 2);
                PreviewControlHolder.Margin = new Thickness(0, 0, 0, 0);
            }
        }

        /// <summary>
        /// Shows license.txt from the executing assembly's folder in a Yes/No box. Yes sets
        /// LicenseAccepted and returns. No, a missing file, or a read error falls through to
        /// shutting the application down.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void LicenseDialogOpen() {
            int res = 0;

            string AppLocation = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            string LicenseLocation = Path.Combine(AppLocation, "license.txt");
            if (Alphaleonis.Win32.Filesystem.File.Exists(LicenseLocation)) {
                try {
                    using (StreamReader sr = new StreamReader(LicenseLocation)) {
                        string License = sr.ReadToEnd();
                        var result = MessageBox.Show(License, "License Agreement", MessageBoxButton.YesNo, MessageBoxImage.Question);
                        switch (result) {
                            case MessageBoxResult.Yes:
                                Properties.Settings.Default.LicenseAccepted = true;
                                return;
                            default:
                                break;
                        }
                    }
                } catch (Exception) {
                    MessageBox.Show("License error. Please report the issue");
                }
            }
            Application currentApp = Application.Current;
            currentApp.Shutdown();
        }

        /// <summary>
        /// Picks the docked or floating layout from the WindowDock setting.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void WindowModeChanged() {
            if (Properties.Settings.Default.WindowDock) WindowDock();
            else WindowFloat();
        }

        /// <summary>
        /// Docked mode is a borderless, non-resizable strip filling the working-area height of the
        /// screen under the mouse cursor.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void WindowDock() {
            WindowState = WindowState.Normal;
            thiswindow.ResizeMode = ResizeMode.NoResize;
            thiswindow.WindowStyle = WindowStyle.None;
            System.Drawing.Point p = System.Windows.Forms.Cursor.Position;
            System.Windows.Forms.Screen ActiveScreen = System.Windows.Forms.Screen.FromPoint(p);
            thiswindow.Height = ActiveScreen.WorkingArea.Height;
            thiswindow.Width = Properties.Settings.Default.WindowDockWidth;
            // Places the right edge at the working area's right edge. Example: Left 1920, width
            // 1920 and a desired width of 400 give Left = 3440. The calculation uses
            // DesiredSize.Width rather than the width just set.
            thiswindow.Left = ActiveScreen.WorkingArea.Width + ActiveScreen.WorkingArea.Left - thiswindow.DesiredSize.Width;
            thiswindow.Top = ActiveScreen.WorkingArea.Top;
            TWindowClose.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Floating mode restores maximized state or the saved bounds, with a normal border,
        /// resizing allowed, and the custom close button hidden.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void WindowFloat() {
            if (Properties.Settings.Default.WindowMaximized) {
                WindowState = WindowState.Maximized;
            } else {
                // A saved position whose left or top lies beyond the primary work area is reset to
                // an empty Rect, so the branch below treats it as unsaved.
                if (Properties.Settings.Default.WindowPosition.Left > SystemParameters.WorkArea.Width ||
                        Properties.Settings.Default.WindowPosition.Top > SystemParameters.WorkArea.Height)
                    Properties.Settings.Default.WindowPosition = new Rect(0, 0, 0, 0);

                WindowState = WindowState.Normal;
                // A saved height of 0 means no usable bounds. The window is then 530 px wide and
                // full work-area height, placed at the work area's top-left corner.
                if (Properties.Settings.Default.WindowPosition.Height != 0) {
                    Left = Properties.Settings.Default.WindowPosition.Left;
                    Top = Properties.Settings.Default.WindowPosition.Top;
                    Width = Properties.Settings.Default.WindowPosition.Width;
                    Height = Properties.Settings.Default.WindowPosition.Height;
                } else {
                    double desiredWidth = SystemParameters.WorkArea.Width;
                    double screenHeight = SystemParameters.WorkArea.Height;
                    thiswindow.Width = 530;
                    thiswindow.Height = screenHeight;
                    thiswindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    Left = SystemParameters.WorkArea.TopLeft.X;
                    Top = SystemParameters.WorkArea.TopLeft.Y;
                }
            }
            thiswindow.ResizeMode = ResizeMode.CanResize;
            thiswindow.WindowStyle = WindowStyle.SingleBorderWindow;
            TWindowClose.Visibility = Visibility.Hidden;
        }
    }
}
