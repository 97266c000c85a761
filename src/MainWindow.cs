/*
 * Handles the main window's layout, saved state and user commands. A resize goes from
 * thiswindow_SizeChanged into BrowserPanelsUpdateSize. That method decides whether the second
 * browser panel fits, caps the side column through BrowserColumn0MaxWidthUpdate, then fits the
 * files column. Several of these steps write layout values back into the shared application
 * settings. Closing runs a guarded sequence that may cancel or minimize instead; otherwise it
 * releases resources, records paths, tabs and geometry, and only then persists the settings
 * through SettingsSave. Context-menu, toolbar and navigation handlers act on the last used list
 * box or on the two path binders, mPathBinder1 and mPathBinder2.
 */
using Alphaleonis.Win32.Filesystem;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Reactive.Disposables;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;

namespace Melratra
{
	public partial class MainWindow : Window, IComponentConnector
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void WindowLoaded()
		{
			// Until this runs, window resizes and moves do not reach BrowserPanelsUpdateSize or
			// the location handler.
			thiswindow.LocationChanged += thiswindow_LocationChanged;
			thiswindow.SizeChanged += thiswindow_SizeChanged;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void TWindowModeToggle_Click(object sender, RoutedEventArgs e)
		{
			// Passes the negation of WindowDock, so a true setting saves the normal or maximized
			// rectangle and a false one saves only the docked width; WindowModeChanged then
			// applies the mode.
			WindowPositionSave(!Melratra.Properties.Settings.Default.WindowDock);
			WindowModeChanged();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void thiswindow_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			// Any exception from the layout pass is swallowed, so a failed resize never escapes
			// the event handler.
			try
			{
				BrowserPanelsUpdateSize(e.NewSize.Width);
			}
			catch
			{
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void ColumnHolder1_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			// Nothing to resize while the holder has no column control.
			if (ColumnHolder1.Children.Count == 0)
			{
				return;
			}
			// Height-only changes leave the width alone, so UpdateWidth is skipped when the width
			// is unchanged.
			if (e.PreviousSize.Width == e.NewSize.Width)
			{
				return;
			}
			if (myColumnUserControl1 != null)
			{
				myColumnUserControl1.UpdateWidth();
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void ColumnHolder2_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			// Unlike the first holder, this one calls UpdateWidth on every size change,
			// height-only ones included.
			if (ColumnHolder2.Children.Count == 0)
			{
				return;
			}
			if (myColumnUserControl2 != null)
			{
				myColumnUserControl2.UpdateWidth();
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private double GetLayoutBreakpoint()
		{
			// Example: a side column 250 wide gives 710 + 250 + 30 + 5 = 995, so the grid must be
			// wider than 995 to show two panels.
			return 710.0 + BrowserColumn0.ActualWidth + 30.0 + 5.0;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void BrowserPanelsUpdateSize(double newWidth = 0.0)
		{
			// Values below 1, including the default 0, mean the grid's current width is used.
			if (newWidth < 1.0)
			{
				newWidth = MainGrid.ActualWidth;
			}
			// Below 300 pixels the layout is left untouched.
			if (newWidth < 300.0)
			{
				return;
			}
			double layoutBreakpoint = GetLayoutBreakpoint();
			double value = MainGrid.ActualWidth - BrowserColumn0.ActualWidth - 30.0;
			// The breakpoint test reads MainGrid.ActualWidth, not newWidth; newWidth only gates
			// the 300 check above.
			if (MainGrid.ActualWidth <= layoutBreakpoint || !Melratra.Properties.Settings.Default.SecondPanelUseIfWideEnough)
			{
				// MinWidth is cleared before Width so the zero width is not held at the 350
				// minimum that BrowserPanelsSplitEqual sets.
				BrowserColumn2.MinWidth = 0.0;
				BrowserColumn2.Width = new GridLength(0.0);
				// SecondPanelVisible is set here, and BrowserColumn0MaxWidthUpdate reads it below
				// to decide how much room to reserve.
				Melratra.Properties.Settings.Default.SecondPanelVisible = false;
				GridSplitterPanels.Visibility = Visibility.Collapsed;
				PanelBrowser2.Visibility = Visibility.Collapsed;
				InterpanelStackPanel.Visibility = Visibility.Collapsed;
				SetLastUsedFFControlLB(1);
			}
			else
			{
				BrowserPanelsSplitEqual();
				Melratra.Properties.Settings.Default.SecondPanelVisible = true;
				GridSplitterPanels.Visibility = Visibility.Visible;
				PanelBrowser2.Visibility = Visibility.Visible;
				InterpanelStackPanel.Visibility = Visibility.Visible;
			}
			// Must follow the visibility update, because the side column's limit reserves 350
			// extra pixels only while the second panel shows.
			BrowserColumn0MaxWidthUpdate();
			// The files column is resized only when a folders column is present.
			if (BrowserColumn1FoldersHolder.Children.Count == 0)
			{
				return;
			}
			if (myColumnUserControl1 != null)
			{
				double num = MainGrid.ActualWidth - BrowserColumn0.ActualWidth - 30.0;
				double actualWidth = GridColumnsAndFiles.ActualWidth;
				if (actualWidth < 0.0)
				{
					return;
				}
				double ocModeFilesColumnsDesiredWidth = Melratra.Properties.Settings.Default.OCModeFilesColumnsDesiredWidth;
				// Example: grid 1000 and side 250 give num 720; with a desired width of 700, 720 <
				// 820, so the files column gets 720 - 120 = 600 and 120 pixels are left beside it.
				if (num < ocModeFilesColumnsDesiredWidth + 120.0)
				{
					BrowserColumn1Files.Width = new GridLength(num - 120.0, GridUnitType.Pixel);
				}
				else
				{
					BrowserColumn1Files.Width = new GridLength(Melratra.Properties.Settings.Default.OCModeFilesColumnsDesiredWidth, GridUnitType.Pixel);
				}
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void BrowserColumn0MaxWidthUpdate()
		{
			// Reserves 350 pixels for the second panel when it is visible, otherwise nothing.
			double num = (double)(Melratra.Properties.Settings.Default.SecondPanelVisible ? 350 : 0);
			// Example: grid 1200 with the second panel visible reserves 350 + 350 + 30 + 30 = 760,
			// so a wider side column is cut to 440, and its MaxWidth becomes 1200 - 350 - 350 - 30
			// = 470.
			if (BrowserColumn0.ActualWidth + 350.0 + num + 30.0 + 30.0 > MainGrid.ActualWidth)
			{
				BrowserColumn0.Width = new GridLength(MainGrid.ActualWidth - 350.0 - num - 30.0 - 30.0, GridUnitType.Pixel);
			}
			BrowserColumn0.MaxWidth = MainGrid.ActualWidth - 350.0 - num - 30.0;
			// The resulting side width is kept in settings as SidePanelWidth.
			Melratra.Properties.Settings.Default.SidePanelWidth = BrowserColumn0.ActualWidth;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void BrowserPanelsSplitEqual()
		{
			// The remaining width is halved. Column 1 gets half plus 30 as its star weight and
			// column 2 the other half. Example: 800 remaining gives weights 430 and 400.
			double width = MainGrid.ActualWidth - BrowserColumn0.ActualWidth - 30.0;
			double num = width / 2.0;
			GridLength width2 = new GridLength(num + 30.0, GridUnitType.Star);
			GridLength width3 = new GridLength(width - num, GridUnitType.Star);
			BrowserColumn1.Width = width2;
			BrowserColumn2.Width = width3;
			// Keeps the second panel at least 350 wide when the splitter is dragged.
			BrowserColumn2.MinWidth = 350.0;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void WindowPositionSave(bool forDockedWindow)
		{
			// Docked mode stores only the window width.
			if (forDockedWindow)
			{
				Melratra.Properties.Settings.Default.WindowDockWidth = thiswindow.ActualWidth;
				return;
			}
			// Normal mode stores position and rendered size; a minimized window stores nothing.
			if (WindowState == WindowState.Normal)
			{
				Melratra.Properties.Settings.Default.WindowPosition = new Rect(new Point(thiswindow.Left, thiswindow.Top), thiswindow.RenderSize);
			}
			else if (WindowState == WindowState.Maximized)
			{
				// A maximized window stores the working area of the screen under the window's
				// center, with coordinates truncated to integers, rather than the window's own
				// bounds.
				System.Drawing.Point point = new System.Drawing.Point((int)(thiswindow.Left + thiswindow.RenderSize.Width / 2.0), (int)(thiswindow.Top + thiswindow.RenderSize.Height / 2.0));
				var screen = System.Windows.Forms.Screen.FromPoint(point);
				Melratra.Properties.Settings.Default.WindowPosition = new Rect(new Point(screen.WorkingArea.X, (double)screen.WorkingArea.Y), new System.Windows.Size(screen.WorkingArea.Width, (double)screen.WorkingArea.Height));
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void SettingsSave()
		{
			// Counts as maximized only when Left and Top are both above -20; any other case is
			// saved as not maximized.
			if (WindowState == WindowState.Maximized && thiswindow.Left > -20.0 && thiswindow.Top > -20.0)
			{
				Melratra.Properties.Settings.Default.WindowMaximized = true;
			}
			else
			{
				Melratra.Properties.Settings.Default.WindowMaximized = false;
			}
			try
			{
				// A failed save is ignored, so closing continues either way.
				Melratra.Properties.Settings.Default.Save();
			}
			catch
			{
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void SaveSnapshot()
		{
			// A minimized window is not captured.
			if (thiswindow.WindowState == WindowState.Minimized)
			{
				return;
			}
			try
			{
				// Captures the window through PrintWindowHelper and writes it as a BMP named
				// LastScreen in the settings folder, replacing any earlier file; any failure is
				// ignored.
				WindowInteropHelper windowInteropHelper = new WindowInteropHelper(this);
				hWndSource = HwndSource.FromHwnd(windowInteropHelper.Handle);
				System.Drawing.Bitmap bitmap = PrintWindowHelper.PrintWindow(windowInteropHelper.Handle);
				string path = System.IO.Path.Combine(cHelperFiles.GetSettingsDir(), "LastScreen");
				bitmap.Save(path, System.Drawing.Imaging.ImageFormat.Bmp);
			}
			catch (Exception)
			{
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public bool WindowCanClose()
		{
			// Closing is refused, with a message, while the batch worker is running.
			if (MyTaskmasterControl.BatchWorker.IsWorking)
			{
				MyEventAggregator.TwoMessages(false, "", (string)Application.Current.FindResource("MSG_F_ShutdownCanceledByTaskmaster"));
				return false;
			}
			return true;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void thiswindow_Closing(object sender, CancelEventArgs e)
		{
			if (!WindowCanClose())
			{
				e.Cancel = true;
				return;
			}
			// With InterceptClose on, closing minimizes the window instead. Holding either Ctrl
			// key, or a system shutdown (SM_SHUTTINGDOWN nonzero), lets the close go ahead.
			if (Melratra.Properties.Settings.Default.InterceptClose && !Keyboard.IsKeyDown(Key.LeftCtrl) && !Keyboard.IsKeyDown(Key.RightCtrl) && (Win32.GetSystemMetrics(Win32.SystemMetric.SM_SHUTTINGDOWN) == 0))
			{
				WindowState = WindowState.Minimized;
				MyEventAggregator.TwoMessages(false, "", (string)Application.Current.FindResource("MSG_F_InterceptClose"));
				e.Cancel = true;
				return;
			}
			// The adu handler is detached before the watcher is stopped and disposed. A failure in
			// any of these only shows a message, and closing continues.
			if (USBWatcher != null)
			{
				try
				{
					USBWatcher.EventArrived -= adu;
					USBWatcher.Stop();
					USBWatcher.Dispose();
				}
				catch (Exception)
				{
					MyEventAggregator.TwoMessages(false, "", (string)Application.Current.FindResource("MSG_F_CanNotStopUSBMonitor"));
				}
			}
			try
			{
				SaveSnapshot();
			}
			catch (Exception)
			{
			}
			// Favorites are written as text to the backup path, replacing its contents. An error
			// shows a blocking message box, but closing still continues.
			if (!string.IsNullOrWhiteSpace(Melratra.Properties.Settings.Default.FavoritesBackupPath))
			{
				try
				{
					global::Alphaleonis.Win32.Filesystem.File.WriteAllText(Melratra.Properties.Settings.Default.FavoritesBackupPath, Melratra.Properties.Settings.Default.ListFavorites);
				}
				catch (Exception ex3)
				{
					Exception ex4 = ex3;
					global::System.Windows.MessageBox.Show("Could not backup the favorites because of issue with path from Setting>Debug>Backup is not valid. " + Environment.NewLine + ex4.Message.ToString());
				}
			}
			SearchControl.Stop();
			// The position is saved for the current dock mode, the same setting the toggle handler
			// negates.
			WindowPositionSave(Melratra.Properties.Settings.Default.WindowDock);
			Melratra.Properties.Settings.Default.LastPathLeft = myFFControl1.mPath.Item1;
			Melratra.Properties.Settings.Default.LastPathRight = myFFControl2.mPath.Item1;
			PanelTabs1.Save();
			PanelTabs2.Save();
			// Must come after the settings assignments above, because this is the only place in
			// the closing path that persists them.
			SettingsSave();
			MyWindowPreview.Terminate();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void SettingsChangeRefresh(object sender, RoutedEventArgs e)
		{
			RefreshPath(false);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void RefreshPath(bool force = false)
		{
			// The second panel and its column control are refreshed only while that panel is
			// visible; force reaches only the column controls.
			myDrivesControl.ListDrives();
			myFFControl1.OpenPath(false, false);
			if (Melratra.Properties.Settings.Default.SecondPanelVisible)
			{
				myFFControl2.OpenPath(false, false);
				myColumnUserControl2.OpenPath(null, force);
			}
			myColumnUserControl1.OpenPath(null, force);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void RefreshFolderColumnsSizing()
		{
			// Both column controls are resized whether or not the second panel is shown.
			myColumnUserControl1.ResizeAll(false, -1);
			myColumnUserControl2.ResizeAll(false, -1);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private Point GetElementCenterOnWindow(Visual parent, FrameworkElement o)
		{
			// Subtracts the two screen origins, adds half the element's size, then divides by the
			// device scale. Example: at 150% scaling (M11 = 1.5), an offset of 300 plus a half
			// width of 60 gives 360 / 1.5 = 240.
			Point point = parent.PointToScreen(new Point(0.0, 0.0));
			Point point2 = o.PointToScreen(new Point(0.0, 0.0));
			Point point3 = new Point(point2.X - point.X + o.ActualWidth / 2.0, point2.Y - point.Y + o.ActualHeight / 2.0);
			PresentationSource presentationSource = PresentationSource.FromVisual(o);
			Matrix transformToDevice = presentationSource.CompositionTarget.TransformToDevice;
			return new Point(point3.X / transformToDevice.M11, point3.Y / transformToDevice.M22);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void MovePopupAnchorToElement(FrameworkElement o)
		{
			Point elementCenterOnWindow = GetElementCenterOnWindow((System.Windows.Media.Visual)thiswindow, o);
			// The anchor is placed by its top-left margin, so its corner sits at the element's
			// center.
			PopupAnchor.Margin = new Thickness(elementCenterOnWindow.X, elementCenterOnWindow.Y, 0.0, 0.0);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void MovePopupAnchorToMouse()
		{
			// Mouse.GetPosition is relative to the window, so the point is used as the margin
			// without conversion.
			Point position = Mouse.GetPosition(thiswindow);
			PopupAnchor.Margin = new Thickness(position.X, position.Y, 0.0, 0.0);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void ZipFiles(List<string> files)
		{
			// The window is shown before Init receives the files.
			WindowCompress windowCompress = new WindowCompress();
			windowCompress.Show();
			windowCompress.Init(files);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void PopupContextMenuClickHandler(object sender, RoutedEventArgs e)
		{
			// A populated context-menu control is required; otherwise nothing happens.
			if (PopupContextMenuControl == null || PopupContextMenuControl.Shellitems == null)
			{
				return;
			}
			StringCollection stringCollection = new StringCollection();
			stringCollection.AddRange(PopupContextMenuControl.Shellitems.ToArray());
			// If any path fails cHelperFiles.Check, the whole command is dropped and the menu
			// stays open.
			foreach (string item in stringCollection)
			{
				if (!cHelperFiles.Check(item))
				{
					return;
				}
			}
			FrameworkElement menuItem = e.Source as FrameworkElement;
			MovePopupAnchorToElement(e.Source as FrameworkElement);
			PopupContextMenu.IsOpen = false;
			CurrentPopupOpen = string.Empty;
			// Dispatches on the clicked element's Name. An unmatched name does nothing but clear
			// the control at the end.
			switch (menuItem.Name)
			{
			case "TEditCut":
				ClipboardFilesAdd(stringCollection, true);
				break;
			case "TEditCopy":
				ClipboardFilesAdd(stringCollection, false);
				break;
			case "TEditCopyPath":
				ClipboardSetText(stringCollection);
				break;
			case "TEditPaste":
				// InterceptPaste selects the app's own paste over the shell's paste; both use the
				// first item as the target.
				if (Melratra.Properties.Settings.Default.InterceptPaste)
				{
					ClipboardPasteFiles(PopupContextMenuControl.Shellitems[0]);
				}
				else
				{
					ShellContextMenuPasteRun(PopupContextMenuControl.Shellitems[0]);
				}
				break;
			case "TNewFile":
				PopupNewFileOpen(null);
				break;
			case "TNewFolder":
				PopupNewFolderOpen((PopupContextMenuControl.ShellSender == null) ? null : PopupContextMenuControl.ShellSender);
				break;
			case "TNewToDo":
				PopupToDoOpen(null);
				break;
			case "TNewZip":
				ZipFiles(PopupContextMenuControl.Shellitems);
				break;
			case "TNewTemplate":
				CreateNewFileTemplate(PopupContextMenuControl.Shellitems[0]);
				break;
			case "TRename":
				PopupRenameOpen(null);
				break;
			case "TRenameExpression":
				WindowFileProcessorOpen("rename", PopupContextMenuControl.Shellitems);
				break;
			case "TConvert":
				WindowFileProcessorOpen("Jpg", PopupContextMenuControl.Shellitems);
				break;
			case "TDelete":
				ItemsToDelete = stringCollection;
				PopupDeleteOpen(null);
				break;
			case "TDuplicate":
				PopupDuplicateOpen(null);
				break;
			case "TOpenLeft":
				// Assigning a binder opens the first item in that panel, paired with "*" as its
				// second element.
				mPathBinder1 = new Tuple<string, string>(PopupContextMenuControl.Shellitems[0], "*");
				break;
			case "TOpenRight":
				mPathBinder2 = new Tuple<string, string>(PopupContextMenuControl.Shellitems[0], "*");
				break;
			case "TOpenInNewTab":
				// The tab goes to the second panel only when the last used list box belongs to
				// myFFControl2; any other case uses the first panel.
				if (cHelper.GetFFControlFromLB(LastUsedFFControlLB) == myFFControl2)
				{
					PanelTabs2.AddTab(PopupContextMenuControl.Shellitems[0], true);
				}
				else
				{
					PanelTabs1.AddTab(PopupContextMenuControl.Shellitems[0], true);
				}
				break;
			case "TOpenFile":
			{
				// The extension is compared in lower case, so ".2DX" or ".2DO" also opens the
				// rename popup instead of the file.
				string text = global::Alphaleonis.Win32.Filesystem.Path.GetExtension(PopupContextMenuControl.Shellitems[0]).ToLowerInvariant();
				if (text == ".2dx" || text == ".2do")
				{
					PopupRenameOpen(null);
				}
				else
				{
					FileOperations.OpenFile(new FileData(new global::Alphaleonis.Win32.Filesystem.FileInfo(PopupContextMenuControl.Shellitems[0])));
				}
				break;
			}
			case "TOpenFileWith":
				ShellContextMenuCommandRun(stringCollection, "openas");
				break;
			case "TOpenFolder":
				FileOperations.OpenFile(new FileData(new global::Alphaleonis.Win32.Filesystem.FileInfo(PopupContextMenuControl.Shellitems[0])));
				break;
			case "TOpenExe":
				ShellContextMenuCommandRun(stringCollection, "open");
				break;
			case "TOpenExeAdmin":
				ShellContextMenuCommandRun(stringCollection, "runas");
				break;
			case "TOpenExeParam":
				LaunchExeWithParams(stringCollection[0]);
				break;
			case "TExtract":
				PopupExtractOpen(PopupContextMenuControl.Shellitems[0]);
				break;
			case "TOpenPreview":
				PreviewShow(LastUsedFFControlLB);
				break;
			case "TShellContextMenu":
				OpenShellContextMenu(PopupContextMenuControl.Shellitems, System.Windows.Forms.Cursor.Position, null);
				break;
			}
			// Runs after every dispatched or unmatched name, but not after the early returns
			// above.
			PopupContextMenuControl.Clear();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void LaunchExeWithParams(string exe)
		{
			// The prompt is owned by this window and shown modally.
			WindowTextInput windowTextInput = new WindowTextInput((string)Application.Current.FindResource("PopupLaunchWithParams"), "")
			{
				Owner = Window.GetWindow(this)
			};
			bool? flag = windowTextInput.ShowDialog();
			// Only an accepted dialog (true) launches; a cancel or close yields false or null and
			// does nothing.
			if (flag == true)
			{
				try
				{
					Process proc = new Process();
					proc.StartInfo.FileName = exe;
					proc.StartInfo.Arguments = windowTextInput.ResponseText;
					// Start runs on a worker thread, so an exception from a failed start is not
					// caught by the catch below but reported there. The launched message shows
					// first, before the outcome is known.
					MyEventAggregator.TwoMessages(true, (string)Application.Current.FindResource("MSG_I_ProgramLaunched"), "");
					Task.Factory.StartNew(() =>
					{
						try { proc.Start(); }
						catch (Exception ex) { MyEventAggregator.TwoMessages(false, "", ex.Message.ToString().TrimEnd('\r', '\n')); }
					});
				}
				catch (Exception ex)
				{
					Exception ex2 = ex;
					MyEventAggregator.TwoMessages(false, "", ex2.Message.ToString().TrimEnd(new char[]
					{
						'\r',
						'\n'
					}));
				}
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void TNewFolder_Click(object sender, RoutedEventArgs e)
		{
			// The toolbar passes the last used list box, whereas the context menu passes
			// ShellSender.
			PopupNewFolderOpen(LastUsedFFControlLB);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void TNewFile_Click(object sender, RoutedEventArgs e)
		{
			PopupNewFileOpen(sender);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void TNewToDo_Click(object sender, RoutedEventArgs e)
		{
			PopupToDoOpen(sender);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void TRename_Click(object sender, RoutedEventArgs e)
		{
			PopupRenameOpen(sender);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void TDelete_Click(object sender, RoutedEventArgs e)
		{
			// Deletion targets the selection as it stands at the moment of the click.
			ItemsToDelete = SelectionToStringCollection(LastUsedFFControlLB);
			PopupDeleteOpen(sender);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void TDuplicate_Click(object sender, RoutedEventArgs e)
		{
			PopupDuplicateOpen(sender);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void TEditCut_Click(object sender, RoutedEventArgs e)
		{
			// The selection is converted to a StringCollection; true marks a cut and false, in
			// CommandCopy, a copy.
			CommandCut(LastUsedFFControlLB);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void CommandCut(ListBox lb)
		{
			List<string> source = SelectionToList(lb);
			StringCollection stringCollection = new StringCollection();
			stringCollection.AddRange(source.ToArray<string>());
			ClipboardFilesAdd(stringCollection, true);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void TEditCopy_Click(object sender, RoutedEventArgs e)
		{
			CommandCopy(LastUsedFFControlLB);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void CommandCopy(ListBox lb)
		{
			List<string> source = SelectionToList(lb);
			StringCollection stringCollection = new StringCollection();
			stringCollection.AddRange(source.ToArray<string>());
			ClipboardFilesAdd(stringCollection, false);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void TEditPaste_Click(object sender, RoutedEventArgs e)
		{
			string text;
			// LastUsedBrowser equal to 1 pastes into the first panel's path; any other value uses
			// the second panel.
			if (cHelper.LastUsedBrowser == 1)
			{
				text = myFFControl1.mPath.Item1;
			}
			else
			{
				text = myFFControl2.mPath.Item1;
			}
			if (Melratra.Properties.Settings.Default.InterceptPaste)
			{
				ClipboardPasteFiles(text);
				return;
			}
			ShellContextMenuPasteRun(text);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void thiswindow_MouseUp(object sender, MouseButtonEventArgs e)
		{
			// The mouse's back button (XButton1) goes back and the forward button (XButton2) goes
			// forward, both in the last used panel.
			if (e.ChangedButton == MouseButton.XButton1)
			{
				NavigateBack(0);
				return;
			}
			if (e.ChangedButton == MouseButton.XButton2)
			{
				NavigateForward(0);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void CommandNavigateBack_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			// The command parameter must be a numeric string. 1 or 2 picks that panel; 0 or any
			// other number uses the last used panel.
			NavigateBack(int.Parse(e.Parameter.ToString()));
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void CommandNavigateForward_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			NavigateForward(int.Parse(e.Parameter.ToString()));
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void NavigateBack(int panelNumber = 0)
		{
			// A step of -1 through the panel's tab history, with an empty second element, is
			// assigned to that panel's binder.
			if (panelNumber == 1)
			{
				mPathBinder1 = new Tuple<string, string>(PanelTabs1.GetFromHistory(-1), "");
				return;
			}
			if (panelNumber == 2)
			{
				mPathBinder2 = new Tuple<string, string>(PanelTabs2.GetFromHistory(-1), "");
				return;
			}
			FFControl fFControlFromLB = cHelper.GetFFControlFromLB(LastUsedFFControlLB);
			// The last used control counts as the second panel only when its Name is
			// "myFFControl2"; otherwise the first panel moves.
			if (fFControlFromLB.Name != null && fFControlFromLB.Name == "myFFControl2")
			{
				mPathBinder2 = new Tuple<string, string>(PanelTabs2.GetFromHistory(-1), "");
				return;
			}
			mPathBinder1 = new Tuple<string, string>(PanelTabs1.GetFromHistory(-1), "");
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void NavigateForward(int panelNumber = 0)
		{
			if (panelNumber == 1)
			{
				// Same as NavigateBack but steps +1 through the tab history.
				mPathBinder1 = new Tuple<string, string>(PanelTabs1.GetFromHistory(1), "");
				return;
			}
			if (panelNumber == 2)
			{
				mPathBinder2 = new Tuple<string, string>(PanelTabs2.GetFromHistory(1), "");
				return;
			}
			FFControl fFControlFromLB = cHelper.GetFFControlFromLB(LastUsedFFControlLB);
			if (fFControlFromLB.Name != null && fFControlFromLB.Name == "myFFControl2")
			{
				mPathBinder2 = new Tuple<string, string>(PanelTabs2.GetFromHistory(1), "");
				return;
			}
			mPathBinder1 = new Tuple<string, string>(PanelTabs1.GetFromHistory(1), "");
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void CommandNavigateUp_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			NavigateUp(int.Parse(e.Parameter.ToString()));
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void NavigateUp(int panelNumber = 0)
		{
			if (panelNumber == 1)
			{
				// Moves the binder to the parent of the panel's current binder path.
				mPathBinder1 = new Tuple<string, string>(cHelperFiles.GetParent(mPathBinder1.Item1), "");
				return;
			}
			if (panelNumber == 2)
			{
				mPathBinder2 = new Tuple<string, string>(cHelperFiles.GetParent(mPathBinder2.Item1), "");
				return;
			}
			FFControl fFControlFromLB = cHelper.GetFFControlFromLB(LastUsedFFControlLB);
			if (fFControlFromLB.Name != null && fFControlFromLB.Name == "myFFControl2")
			{
				mPathBinder2 = new Tuple<string, string>(cHelperFiles.GetParent(mPathBinder2.Item1), "");
				return;
			}
			mPathBinder1 = new Tuple<string, string>(cHelperFiles.GetParent(mPathBinder1.Item1), "");
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void MyWindowPreview_ClosingResponse(bool result)
		{
			// The preview window's response and the close button both end in PreviewClose.
			PreviewClose();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void PreviewCloseBtn_Click(object sender, RoutedEventArgs e)
		{
			PreviewClose();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void myFFListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// The preview follows the selection only while its holder is visible.
			if (PreviewControlHolder.IsVisible)
			{
				PreviewShow(sender);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void PreviewToggle(object sender)
		{
			if (PreviewControlHolder.IsVisible)
			{
				PreviewClose();
				return;
			}
			PreviewShow(sender);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void PreviewCloseIfOpen()
		{
			// The null check allows calls before the holder exists.
			if (PreviewControlHolder != null && PreviewControlHolder.IsVisible)
			{
				PreviewClose();
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void PreviewClose()
		{
			// Focus goes back to the selected item of the last used panel before the preview is
			// hidden and cleared.
			FFControl fFControlFromLB = cHelper.GetFFControlFromLB(LastUsedFFControlLB);
			if (fFControlFromLB != null)
			{
				fFControlFromLB.FocusSelected();
			}
			PreviewControlHolder.Visibility = Visibility.Collapsed;
			MyPreviewControl.Clear(true);
			MyWindowPreview.Hide();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void PreviewShowInWindow()
		{
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void PreviewDock()
		{
			// The preview window fills the space left of the main window. Example: main window
			// Left 500 gives a preview 500 wide at x 0, with the main window's top and height.
			// Less than 300 pixels of room leaves the preview as it is.
			double left = thiswindow.Left;
			if (left < 300.0)
			{
				return;
			}
			MyWindowPreview.Width = left;
			MyWindowPreview.Left = 0.0;
			MyWindowPreview.Top = thiswindow.Top;
			MyWindowPreview.Height = thiswindow.Height;
		}

	}
}
