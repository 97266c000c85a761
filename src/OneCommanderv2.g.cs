using System;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using Alphaleonis.Win32.Filesystem;

namespace Melratra {
    
    
    /// <summary>
    /// MainWindow
    /// </summary>
    public partial class MainWindow : System.Windows.Window, System.Windows.Markup.IComponentConnector {

		private void PopupBlankControlResponseLayout(bool result, string action)
		{
			PopupBlank.IsOpen = false;
			CurrentPopupOpen = string.Empty;
			AdornDialogRemove();

			switch (action)
			{
				case "one":
					SetLayoutMode(LayoutModes.SINGLE);
					Properties.Settings.Default.LayoutMode = 1;
					break;
				case "two":
					SetLayoutMode(LayoutModes.DUAL, true);
					Properties.Settings.Default.LayoutMode = 2;
					break;
				case "oc":
					SetLayoutMode(LayoutModes.OC);
					Properties.Settings.Default.LayoutMode = 0;
					break;
			}
		}

		private void PopupBlank_Closed(object sender, EventArgs e)
		{
			PopupBlankControl.ResetSubscriptions();
		}

		private void BrowserColumn1FoldersHolder_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			if (BrowserColumn1FoldersHolder.Children.Count == 0) return;
			if (myColumnUserControl1 != null) myColumnUserControl1.UpdateWidth();
		}

		private void SetLayoutMode(LayoutModes lm, bool showMessage = false)
		{
			LayoutMode = lm;

			switch (lm)
			{
				case LayoutModes.SINGLE:
					Properties.Settings.Default.SecondPanelUseIfWideEnough = false;
					LayoutModeDual();
					break;
				case LayoutModes.DUAL:
					Properties.Settings.Default.SecondPanelUseIfWideEnough = true;
					LayoutModeDual();
					if (showMessage && MainGrid.ActualWidth < GetLayoutBreakpoint()) MyEventAggregator.InfoMessage((string)Application.Current.FindResource("MSG_I_WindowTooNarrow"));
					break;
				case LayoutModes.OC:
					LayoutModeOC();
					break;
			}

			UpdateWindowTitle(1);
			BrowserPanelsUpdateSize(0);
		}

		private void LayoutModeOC()
		{
			// Change maximum width of columns
			thiswindow.MinWidth = 700;
			double OCModeFilesWidth = Properties.Settings.Default.OCModeFilesColumnsDesiredWidth;
			if (OCModeFilesWidth < 1 || OCModeFilesWidth > 5000) OCModeFilesWidth = 1;
			BrowserColumn1Folders.MinWidth = 120;
			SetBrowserColumn1FilesMaxWidth(false);
			BrowserColumn1Folders.Width = new GridLength(1, GridUnitType.Star);
			BrowserColumn1Files.Width = new GridLength(OCModeFilesWidth, GridUnitType.Pixel);

			if (myColumnUserControl1 == null) ColumnUserControl1Create();
			ColumnHolder1Parent.Visibility = Visibility.Collapsed;
			ColumnHolder1.Children.Clear();

			// Removes the column usercontrol from the floating holder in DUAL mode and adds it to the original holder in OC mode
			BrowserColumn1FoldersHolder.Children.Clear();
			BrowserColumn1FoldersHolder.Children.Add(myColumnUserControl1);
			BrowserColumn1FoldersHolder.Dispatcher.Invoke(DispatcherPriority.Render, EmptyDelegate);
			myColumnUserControl1.Dispatcher.Invoke(DispatcherPriority.Render, EmptyDelegate);
			myColumnUserControl1.InitMode(true);

			BrowserColumn1Path.Visibility = Visibility.Visible;
			myFFControl1.Margin = new Thickness(0, 24, 0, 0);
			myFFControl1Title.Visibility = Visibility.Visible;

			Properties.Settings.Default.SecondPanelUseIfWideEnough = false;
			InterpanelStackPanel.Visibility = Visibility.Collapsed;
			GridSplitterPanels.Visibility = Visibility.Collapsed;
			PanelBrowser2.Visibility = Visibility.Collapsed;
			GridSplitterBetweenColumnsAndFiles.Visibility = Visibility.Visible;
		}

		private void LayoutModeDual()
		{
			// Change maximum width of columns
			thiswindow.MinWidth = 512;
			SetBrowserColumn1FilesMaxWidth(true);
			BrowserColumn1Folders.MinWidth = 0;
			BrowserColumn1Folders.Width = new GridLength(0, GridUnitType.Pixel);
			BrowserColumn1Files.Width = new GridLength(1, GridUnitType.Star);

			if (myColumnUserControl1 == null) ColumnUserControl1Create();

			// Removes the column usercontrol from the original holder in OC mode and adds it to the floating holder in DUAL mode
			BrowserColumn1FoldersHolder.Children.Clear();
			ColumnHolder1.Children.Clear();
			ColumnHolder1Parent.Visibility = Visibility.Visible;
			ColumnHolder1.Children.Add(myColumnUserControl1);
			myColumnUserControl1.InitMode(false, ColumnHolder1.ActualHeight < 50);

			BrowserColumn1Path.Visibility = Visibility.Collapsed;
			myFFControl1.Margin = new Thickness(0, 0, 0, 0);
			myFFControl1Title.Visibility = Visibility.Collapsed;

			PanelBrowser2.Visibility = Visibility.Visible;

			GridSplitterBetweenColumnsAndFiles.Visibility = Visibility.Collapsed;

			UpdateColumnsStateToSettings();
		}

		#region Watcher, find duplicates

		/// <summary>
		/// Initializes the FileSystemWatcher timer.
		/// </summary>
		private void FSWTimerStart()
		{
			FSWTimer = new Timer(FSWTimer_Callback, null, 2000, Timeout.Infinite);
		}

		#endregion

		#region Favorites

		private void FavoritesProjectAddBtn_Click(object sender, RoutedEventArgs e)
		{
			var dialog = new WindowTextInput((string)Application.Current.FindResource("TXT_FavGroupName"), "");
			dialog.Owner = Window.GetWindow(this);
			if (dialog.ShowDialog() == true)
			{
				string text = dialog.ResponseText;
				if (text != null)
				{
					text = text.Replace("<", "");
					text = text.Replace(">", "");
					text = text.Replace("|", "");
				}
				PanelFavorites.AddFav(text);
			}
		}
		#endregion

		#region Panels Columns

		#region Column user control

		private void ColumnUserControl1Create()
		{
			myColumnUserControl1 = new ColumnsUserControl();

			// Binding to catch a path change
			Binding myBinding = new Binding();
			myBinding.Source = this.thiswindow;
			myBinding.Path = new PropertyPath("mPathBinder1");
			myBinding.Mode = BindingMode.TwoWay;
			myBinding.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;

			BindingOperations.SetBinding(myColumnUserControl1, ColumnsUserControl.mPathProperty, myBinding);

			// Handling dragging over the entire panel height
			myColumnUserControl1.Drop += cHelper_ListBox_Drop;
			myColumnUserControl1.MouseRightButtonUp += FLB_MouseRightButtonUp;
			myColumnUserControl1.MouseDown += PathPanel_MouseDown;
			KeyboardNavigation.SetTabNavigation(myColumnUserControl1, KeyboardNavigationMode.Local);
			myColumnUserControl1.IsTabStop = false;
		}

		private void ColumnUserControl2Create()
		{
			myColumnUserControl2 = new ColumnsUserControl();

			// Binding to catch a path change
			Binding myBinding = new Binding();
			myBinding.Source = this.thiswindow;
			myBinding.Path = new PropertyPath("mPathBinder2");
			myBinding.Mode = BindingMode.TwoWay;
			myBinding.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;

			BindingOperations.SetBinding(myColumnUserControl2, ColumnsUserControl.mPathProperty, myBinding);

			// Handling dragging over the entire panel height
			myColumnUserControl2.Drop += cHelper_ListBox_Drop;
			myColumnUserControl2.MouseRightButtonUp += FLB_MouseRightButtonUp;
			myColumnUserControl2.MouseDown += PathPanel_MouseDown;
			KeyboardNavigation.SetTabNavigation(myColumnUserControl2, KeyboardNavigationMode.Local);
			myColumnUserControl2.IsTabStop = false;
		}

		private void ColumnUserControl1Dock()
		{
			if (myColumnUserControl1 == null) ColumnUserControl1Create();
			ColumnHolder1.Height = 24;
			ColumnHolder1.Children.Clear();
			myColumnUserControl1.InitMode(false, true);
			myColumnUserControl1.OpenPath(null, false);
			ColumnHolder1.Children.Add(myColumnUserControl1);
		}

		private void ColumnUserControl2Dock()
		{
			if (myColumnUserControl2 == null) ColumnUserControl2Create();
			ColumnHolder2.Height = 24;
			ColumnHolder2.Children.Clear();
			myColumnUserControl2.InitMode(false, true);
			myColumnUserControl2.OpenPath(null, false);
			ColumnHolder2.Children.Add(myColumnUserControl2);
		}

		private void ColumnUserControlFloat()
		{
			if (myColumnUserControl1 == null) ColumnUserControl1Create();
			ColumnHolder1.Height = 0;
			ColumnHolder1.Children.Clear();
			
			myColumnUserControl1.InitMode(true);

			myColumnUserControl1.OpenPath(null, false);
			PopupColumns.PlacementTarget = myFFControl1.myFFListBox;
			PopupColumns.HorizontalOffset = 0;
			PopupColumns.VerticalOffset = 0;
			PopupColumns.Width = 800;
			PopupColumns.Height = 400;
			PopupColumnsGrid.Children.Add(myColumnUserControl1);
			PopupColumns.IsOpen = true;
			PopupColumnsMaxWidthSet();
		}

		private void PopupColumnsOpen()
		{
			ColumnsUserControl ccc = new ColumnsUserControl();
			PopupColumns.PlacementTarget = myFFControl1.myFFListBox;
			PopupColumns.HorizontalOffset = 0;
			PopupColumns.VerticalOffset = 0;
			PopupColumns.Width = 800;
			PopupColumns.Height = 400;
			PopupColumnsGrid.Children.Add(ccc);
			PopupColumns.IsOpen = true;

			// Binding to catch a path change
			Binding myBinding = new Binding();
			myBinding.Source = this.thiswindow;
			myBinding.Path = new PropertyPath("mPathBinder1");
			myBinding.Mode = BindingMode.TwoWay;
			myBinding.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;

			BindingOperations.SetBinding(ccc, ColumnsUserControl.mPathProperty, myBinding);

			PopupColumnsMaxWidthSet();
		}

		private void PopupColumnsMaxWidthSet()
		{
			Point p1 = myFFControl1.myFFListBox.PointToScreen(new Point(0, 0));
			PresentationSource source = PresentationSource.FromVisual(this);
			Point p2 = source.CompositionTarget.TransformFromDevice.Transform(p1);
			var p3 = new System.Drawing.Point(Convert.ToInt32(p2.X), Convert.ToInt32(p2.Y));
			var screen = System.Windows.Forms.Screen.FromPoint(p3);
			
			double maxWidth = p2.X - screen.WorkingArea.Left;
			if (maxWidth < PopupColumns.Width || maxWidth > PopupColumns.Width + 60)
			{
				if (maxWidth < 200) PopupColumns.Width = 130; else PopupColumns.Width = maxWidth - 50;
			}
		}

		/// <summary>
		/// Fixes the popup location and width when the host window is moved
		/// </summary>
		private void PopupColumnsPositionFix()
		{
			if (PopupColumns.IsOpen)
			{
				PopupColumnsMaxWidthSet();
				var methodInfo = typeof(Popup).GetMethod("Reposition", BindingFlags.Instance | BindingFlags.NonPublic);
				methodInfo.Invoke(PopupColumns, null);
			}
		}

		#endregion

		#region Window for columns

		private void WindowColumnsOpen()
		{
			windowColumns = new WindowColumns(this.thiswindow);
			WindowColumnssSetLocation();
			windowColumns.Show();
		}
		#endregion

		private void thiswindow_LocationChanged(object sender, EventArgs e)
		{
			PopupColumnsPositionFix();
			if (windowColumns == null) return;
			WindowColumnssSetLocation();
		}

		private void WindowColumnssSetLocation()
		{
			Point p1 = myFFControl1.myFFListBox.PointToScreen(new Point(0, 0));
			PresentationSource source = PresentationSource.FromVisual(this);			
			Point p2 = source.CompositionTarget.TransformFromDevice.Transform(p1);
			windowColumns.Width = 600;
			windowColumns.Height = 400;
			windowColumns.Left = p2.X - windowColumns.Width;
			windowColumns.Top = p2.Y;
		}

		private void FLB_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
		{
			// Look for an anchestor of the source element that is a FolderListBox
			var lb = cHelper.FindAnchestor<FolderListBox>((DependencyObject)e.OriginalSource);
			if (lb == null) return;
			// Once we know the original source element is inside a folderlistbox, we look for a ListBoxItem that is or is inside an anchestor
			var sourceItem = ItemsControl.ContainerFromElement(lb, e.OriginalSource as DependencyObject) as ListBoxItem;
			
			// It there is one, open QuickMenu showing commands for that specific item
			if (sourceItem != null)
			{
				if (sourceItem.Content is FolderData)
				{
					var foldata = (FolderData)sourceItem.Content;
					OpenQuickContextMenuOne(foldata.FullPath, sourceItem, FileItemType.FOLDER_FLB);
				}
			}
			else
			{
				// If the source element is a folderlistbox's internal scrollviewer, open a context menu with commands to act on new folder in root path
				if (e.OriginalSource is ScrollViewer)
				{
					var path = lb.pPath;
					if (string.IsNullOrWhiteSpace(path)) return;                 
					var dirinfo = new DirectoryInfo(path);
					OpenQuickContextMenuOne(path, lb, FileItemType.FOLDER_PATH);
				}
			}

			// Set last used ListBox to the right one
			var cuc = cHelper.FindAnchestor<ColumnsUserControl>((DependencyObject)e.OriginalSource);
			if (cuc != null)
			{
				if (cuc == myColumnUserControl1) SetLastUsedFFControlLB(myFFControl1.myFFListBox);
				else if (cuc == myColumnUserControl2) SetLastUsedFFControlLB(myFFControl2.myFFListBox);
			}
		}

		private void TWindowClose_Click(object sender, RoutedEventArgs e)
		{
			Application.Current.Shutdown();
		}

		private void TabButtonWatcher_Click(object sender, RoutedEventArgs e)
		{
			TabItemWatcher.IsSelected = true;
			if (MainGrid.RowDefinitions[1].ActualHeight < 200) GridBehaviour.ExpandOne(ParentGrid, MainGrid, 1);

			RadarFlushCount = 2;
		}

		#region Sleep point column expander

		private void ShowColumnsTrigger_MouseEnter(object sender, MouseEventArgs e)
		{
			
		}

		private void ColumnStateUpdate(int column, bool open)
		{
			if (column == 1) Properties.Settings.Default.Column1Open = open;
			else Properties.Settings.Default.Column2Open = open;
		}

		private void ColumnsShow(int n)
		{
			var columnholder = ColumnHolder2;
			if (n == 1) columnholder = ColumnHolder1;

			DoubleAnimation opacityAnimation = new DoubleAnimation(200, TimeSpan.FromMilliseconds(50));
			opacityAnimation.FillBehavior = FillBehavior.HoldEnd;			
			opacityAnimation.Completed += Columnspanel_Expanded(columnholder, n);
			columnholder.BeginAnimation(FrameworkElement.HeightProperty, opacityAnimation);
		}

		private void ColumnsHide(int n)
		{
			var columnholder = ColumnHolder2;
			if (n == 1) columnholder = ColumnHolder1;

			DoubleAnimation opacityAnimation = new DoubleAnimation(24, TimeSpan.FromMilliseconds(100));
			opacityAnimation.FillBehavior = FillBehavior.HoldEnd;
			opacityAnimation.Completed += Columnspanel_Collapsed(columnholder, n);
			columnholder.BeginAnimation(FrameworkElement.HeightProperty, opacityAnimation);
		}

		private void ShowColumnsTrigger_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			DoubleAnimation opacityAnimation = new DoubleAnimation(24, TimeSpan.FromMilliseconds(100));
			opacityAnimation.FillBehavior = FillBehavior.HoldEnd;
			opacityAnimation.Completed += (s, _) => ColumnHolder1.Height = 24;
			ColumnHolder1.BeginAnimation(FrameworkElement.HeightProperty, opacityAnimation);
		}
		#endregion

		public void EditBrowserPath()
		{
			if (LayoutMode == LayoutModes.OC)
			{
				BrowserColumn1Path.Edit();
				return;
			}

			FFControl ff = cHelper.GetFFControlFromLB(LastUsedFFControlLB);
			if (ff.Name != null && ff.Name == "myFFControl2")
			{
				myColumnUserControl2.path.Edit();
			}
			else
			{
				myColumnUserControl1.path.Edit();
			}
		}

		private void ToggleColumnsOpen(int columnToExpand = 0)
		{
			if (LayoutMode == LayoutModes.OC) return;
			FFControl ff = cHelper.GetFFControlFromLB(LastUsedFFControlLB);
			if ((ff.Name != null && ff.Name == "myFFControl2") || columnToExpand == 2)
			{
				if (myColumnUserControl2.ColumnPathMode)
				{
					ColumnsShow(2);
					RotateControl(ColumnHolderExpandBtn2, 0, 180);
				}
				else
				{
					ColumnsHide(2);
					RotateControl(ColumnHolderExpandBtn2, 180, 360);
				}
			}
			else
			{
				if (myColumnUserControl1.ColumnPathMode)
				{
					ColumnsShow(1);
					RotateControl(ColumnHolderExpandBtn, 0, 180);
				}
				else
				{
					ColumnsHide(1);
					RotateControl(ColumnHolderExpandBtn, 180, 360);
				}
			}
		}

		private void ColumnHolderExpandBtn_Click(object sender, RoutedEventArgs e)
		{
			if (myColumnUserControl1.ColumnPathMode)
			{
				ColumnsShow(1);
				RotateControl((Button)sender, 0, 180);
			}
			else
			{
				ColumnsHide(1);
				RotateControl((Button)sender, 180, 360);
			}
		}

		private void ColumnHolderExpandBtn2_Click(object sender, RoutedEventArgs e)
		{
			if (myColumnUserControl2.ColumnPathMode)
			{
				ColumnsShow(2);
				RotateControl((Button)sender, 0, 180);
			}
			else
			{
				ColumnsHide(2);
				RotateControl((Button)sender, 180, 360);
			}
		}

		private void UpdateColumnsStateToSettings()
		{
			if (Properties.Settings.Default.Column1Open)
			{
				ColumnsShow(1);
				RotateControl(ColumnHolderExpandBtn, 0, 180);
			}
			else
			{
				ColumnsHide(1);
				RotateControl(ColumnHolderExpandBtn, 180, 360);
			}

			if (Properties.Settings.Default.Column2Open)
			{
				ColumnsShow(2);
				RotateControl(ColumnHolderExpandBtn2, 0, 180);
			}
			else
			{
				ColumnsHide(2);
				RotateControl(ColumnHolderExpandBtn2, 180, 360);
			}
		}

		private void RotateControl(UIElement sender, int from, int to)
		{
			DoubleAnimation myDoubleAnimation = new DoubleAnimation(from, to, new Duration(TimeSpan.FromMilliseconds(100)), FillBehavior.HoldEnd);
			RotateTransform myRotateTransform = new RotateTransform();
			sender.RenderTransform = myRotateTransform;
			sender.RenderTransformOrigin = new Point(0.5, 0.5);
			myRotateTransform.BeginAnimation(RotateTransform.AngleProperty, myDoubleAnimation);
		}
		#endregion
	}
}
