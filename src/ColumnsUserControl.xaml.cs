/*
 * Shows a folder path as a row of FolderListBox columns, one per path segment, hosted in
 * PanelHolder and laid out by animations on one shared storyboard. Navigation runs through the
 * mPath dependency property: clicks, key presses and messages from child panels set mPath, and its
 * change callback calls OpenPath. OpenPath splits the path, adds or trims panels to match the
 * segment count, gives each panel its folder and selection, then calls ResizeAll. ResizeAll
 * rebuilds the storyboard with position and width animations, chosen by ColumnPathMode and the
 * FolderColumnsMode setting. InitMode sets IsOCv1Mode, which changes how OpenPath reads every
 * later path.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.Threading.Tasks;
using System.Threading;
using Microsoft.VisualBasic.FileIO;
using Alphaleonis.Win32.Filesystem;
using System.Management;
using Melratra.Properties;

namespace Melratra
{
    /// <summary>
    /// Interaction logic for ColumnsUserControl.xaml
    /// </summary>
    public partial class ColumnsUserControl : UserControl
    {
        /// <summary>
        /// Panels in left-to-right order. Each panel's Tag holds its index here, and handlers
        /// convert the Tag back to find it. Panels are only ever removed from the right end, so the
        /// Tags stay equal to the indexes.
        /// </summary>
        List<FolderListBox> FolderPanel;
        /// <summary>
        /// Set by OpenPath to 150 per path segment; for example, 3 segments give 450.
        /// </summary>
        double PanelDesiredWidth;
        /// <summary>
        /// When true, OpenPath treats an incoming path as a file or folder. It opens that item's
        /// parent directory and selects the item's name in the last panel.
        /// </summary>
        bool IsOCv1Mode;
        /// <summary>
        /// Shared by every layout pass. ResizeAll stops and clears it before adding new animations,
        /// so only the latest layout plays.
        /// </summary>
        Storyboard storyboard;
        public bool isResizing;
        public bool isResized;

        CancellationTokenSource tokenSource;		
		public Storyboard sbpanel;
		
        /// <summary>
        /// Does nothing. UpdateSize only queues it on the dispatcher at Render priority.
        /// </summary>
        static Action EmptyDelegate = delegate () { };
        /// <summary>
        /// Time of the last item click handled by Folders_OpenItem.
        /// Folders_PreviewMouseLeftButtonDown swallows any mouse press within 0.5 s of it.
        /// </summary>
        private DateTime LastFolderClickTime;

        public ColumnsUserControl()
        {
            FolderPanel = new List<FolderListBox>();
            PanelDesiredWidth = 100;
            IsOCv1Mode = false;
            storyboard = new Storyboard();
            isResizing = false;
            isResized = false;
            sbpanel = new Storyboard();
            LastFolderClickTime = DateTime.Now;

            // Setting this raises OnColumnPathModeChanged. With no panels yet,
            // ActivateFolderListing loops over nothing. ResizeAll also does nothing, because the
            // control has no FrameworkElement parent yet.
            ColumnPathMode = true;
            InitializeComponent();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Sets the mode, then reopens the current mPath so the panels follow it. Writing
        /// ColumnPathModeProperty also runs OnColumnPathModeChanged, which updates each panel's
        /// active state and resizes. OCv1 mode always forces path mode off and collapses the
        /// element named path.
        /// </summary>
        public void InitMode(bool _IsOCv1Mode, bool isPathMode = false)
        {
            IsOCv1Mode = _IsOCv1Mode;

            if (IsOCv1Mode)
            {
                SetValue(ColumnPathModeProperty, false);
                OpenPath(null, false);
                path.Visibility = Visibility.Collapsed;
            }
            else
            {
                SetValue(ColumnPathModeProperty, isPathMode);
                OpenPath(null, false);
                path.Visibility = Visibility.Visible;
            }
        }
        /// <summary>
        /// Brings the panels in line with a path: either mypath, or mPath.Item1 when mypath is
        /// null. It returns without changes when mPath is null, even if mypath is given. It also
        /// returns when the path is blank or cHelperFiles.Check rejects it. force makes every panel
        /// relist its subfolders.
        /// </summary>
        public void OpenPath(string mypath = null, bool force = false)
        {
            if (mPath == null) return;

            // Get full path
            
            string fullpath = String.Empty;
            if (mypath == null)
            {
                fullpath = mPath.Item1;
            }
            else
            {
                fullpath= mypath;
            }
            if (string.IsNullOrWhiteSpace(fullpath)) return;

            if (!cHelperFiles.Check(fullpath)) return;

            // CB and OCv1 send a file or folder path, not the current dir.
            // For OCv1 mode (Edit>Path) we want to open the folder or dirname for files
            if (IsOCv1Mode)
            {
                mypath = Path.GetDirectoryName(fullpath);
            }
            else
            {
                mypath = fullpath;
            }

            // Refactor the path
            List<string> pathArray = cHelper.SplitPathIntoArray(mypath);

            // A null split result clears every panel.
            if (pathArray == null) { RemoveAllPanels(); return; }

            mypath = Path.Combine(pathArray.ToArray());
            try
            {
                if (!Directory.Exists(Path.GetFullPath(mypath)))
                {
                    // A missing folder normally leaves the panels as they are. A path of one or
                    // two segments starting with "\\" instead clears all panels and goes on to
                    // rebuild them. An exception from the existence check also clears the panels
                    // and continues.
                    if (pathArray.Count > 0 && pathArray.Count < 3 && pathArray[0] == "\\\\") RemoveAllPanels();
                    else return;
                }
            }
            catch { RemoveAllPanels(); }

            // Example: 4 segments and 2 panels add 2 new panels. 2 segments and 5 panels call
            // RemovePanels(1), which drops panels 2 to 4 and clears the selection of panel 1, the
            // new last panel.
            int npanelsneeded = (pathArray.Count() - FolderPanel.Count());

            // Create (empty) panels if needed or remove if too many
            if (npanelsneeded > 0)
            {
                for (int i = 0; i < npanelsneeded; i++)
                    AddPanel(true);
            }
            else if (npanelsneeded < 0)
            {
                int pnlnum = pathArray.Count() - 1;
                RemovePanels(pnlnum, "", true);
                FolderPanel[pnlnum].UnselectAll();
            }

            // Open and select folders for each panel
            string tempfullfoldersofar = "";
            // tempfullfoldersofar grows by one segment per pass. Panel i's pPath is therefore the
            // path made of segments 0 to i, and the next segment is the name that panel selects.
            for (int i = 0; i < pathArray.Count(); i++)
            {
                string subSelectFolder = null; // specific folder to select if we are not in ColumnPathMode, extract it from the array
             
                tempfullfoldersofar = Path.Combine(tempfullfoldersofar, pathArray[i]);

                // select name of subfolder for a particular panel... from the next subfolder in the array
                // No subfolder selected for last panel, if in column path mode unless we are in OCv1 mode and forcing it
                if (i + 1 < pathArray.Count())
                    subSelectFolder = pathArray[i + 1];
                else
                {
                    // Only OCv1 mode selects something in the last panel: the name of the file or
                    // folder that was passed in.
                    if (IsOCv1Mode)
                        subSelectFolder = Path.GetFileName(fullpath);
                }

                FolderPanel[i].pPath = tempfullfoldersofar;
                
                // Get each panel folder list
                if (force) FolderPanel[i].ListSubfolders("", null);

                // In column path mode, panels carry no selection.
                if (!ColumnPathMode)
                {
                    // select the folder (listbox)
                    FolderPanel[i].SelectFolder(subSelectFolder);
                }
            }

            PanelDesiredWidth = pathArray.Count() * 150;
            // Animates with the configured duration rather than instantly.
            ResizeAll(false);
        }

        /// <summary>
        /// New panels start as wide as the control plus one pixel, or 2000 before the control has
        /// any width. They are also shifted right by the same amount, so the next ResizeAll
        /// animation slides them in from beyond the right edge. Each handler added here must also
        /// be removed in FolderPanelCleanup.
        /// </summary>
        private void AddPanel(bool newPanelCreated = false)
        {
            double panelwidth = this.ActualWidth + 1;
            if (this.ActualWidth < 1) panelwidth = 2000;


            int pnum = FolderPanel.Count;
            FolderPanel.Add(new FolderListBox { Title = "" });
            FolderPanel[pnum].Tag = pnum;
            FolderPanel[pnum].Name = "FolderPanel" + pnum;
            FolderPanel[pnum].Height = Double.NaN;
            FolderPanel[pnum].Width = panelwidth;

            TranslateTransform BasicMovement = new TranslateTransform();
            FolderPanel[pnum].RenderTransform = BasicMovement;
            BasicMovement.X = panelwidth;
            ScrollViewer.SetCanContentScroll(FolderPanel[pnum], true);

            PanelHolder.Children.Add(FolderPanel[pnum]);

            FolderPanel[pnum].SelectionChanged += Folders_SelectionChanged;
            FolderPanel[pnum].KeyUp += Folders_KeyUp;

            FolderPanel[pnum].PreviewMouseLeftButtonDown += Folders_PreviewMouseLeftButtonDown;
            FolderPanel[pnum].MouseLeftButtonUp += Folders_MouseLeftButtonUp;
            FolderPanel[pnum].PreviewMouseRightButtonDown += Folders_PreviewRightMouseButtonDown;
            FolderPanel[pnum].AddHandler(ScrollViewer.ScrollChangedEvent, new ScrollChangedEventHandler(FolderPanel_ScrollChanged));
            // Matches the active state that ActivateFolderListing gives existing panels: inactive
            // in column path mode.
            FolderPanel[pnum].SetIsActive = !ColumnPathMode;
            FolderPanel[pnum].FolderListBoxChanged += FolderListBoxMessageReceived;
			
            KeyboardNavigation.SetTabIndex(FolderPanel[pnum], 20);
            FolderPanel[pnum].AllowDrop = true;
        }

        /// <summary>
        /// Setting mPath here runs OnPathChanged, which rebuilds the panels through OpenPath.
        /// </summary>
        private void FolderListBoxMessageReceived(object sender, FolderListBoxEventArgs e)
        {
            // Message sent by child FolderListBox to force a refersh of the dependencyobject mPath (and update the path textbox)
            if (e.Refresh)
            {
                string s = e.Path;
                mPath = new Tuple<string, string>(s, "");
            }
        }

        /// <summary>
        /// Handles arrow keys and Return for keyboard navigation between panels. Opening goes
        /// through OpenFolderOrShare, which sets mPath. The change callback runs synchronously, so
        /// FolderPanel may already hold more panels on the lines after each open.
        /// </summary>
        private void Folders_KeyUp(object sender, KeyEventArgs e)
        {
            FolderListBox folderListBox = (FolderListBox)sender;
            int panelnumber = Convert.ToInt32(folderListBox.Tag.ToString());

            // pressing right will open up the item and will set the focus on the next panel
            if (e.Key == Key.Right)
            {
                // if we are on the last panel, open up the focused item
                if (FolderPanel.Count() == panelnumber + 1)
                {
                    ListBoxItem lbiClicked = cHelper.GetFocusedLBI(folderListBox);
                    if (lbiClicked == null) return;
                    // Opening the last panel's focused folder appends a panel for it, so the
                    // checks below see a next panel.
                    OpenFolderOrShare(panelnumber, lbiClicked);

                    // if we have a second panel, focus first item right away
                    if (FolderPanel.Count() > panelnumber + 1) FolderPanel[panelnumber + 1].KeyboardFocusFirstItem(false);
                }

                // if next panel is not empty, select the first item and open it up
                if (FolderPanel.Count() > panelnumber + 1)
                {
                    FolderData fd = FolderPanel[panelnumber + 1].KeyboardFocusFirstItem(false);
                    if (fd != null) OpenFolderOrShare(panelnumber + 1, null, fd);
                }
            }
            else if (e.Key == Key.Left)
            {
                // if we are not on the first panel, move to the left
                if (panelnumber != 0)
                {
                    // selected item in the panel to the left
                    string path = FolderPanel[panelnumber - 1].pPath;
                    int SelectedIndex = FolderPanel[panelnumber - 1].SelectedIndex;

                    // When nothing is selected, SelectedIndex is -1. Any failure to get or focus
                    // the container is ignored.
                    try  // catch error if folder is empty
                    {
                        ListBoxItem listBoxItem = FolderPanel[panelnumber - 1].ItemContainerGenerator.ContainerFromIndex(SelectedIndex) as ListBoxItem;
                        if (listBoxItem != null)
                            listBoxItem.Focus();
                    }
                    catch
                    {
                    }
                }
            }
            else if (e.Key == Key.Down || e.Key == Key.Up)
            {
                int SelectedIndex = FolderPanel[panelnumber].SelectedIndex;
                // With a selection, WPF's own navigation moves focus between items. Only an
                // unselected panel needs focus moved onto its first item.
                if (SelectedIndex != -1) return;  // dont do anyting because the focus goes to the panel selection, not the item

                // if theres nothing in the folder, dont try to change the focus to an item
                if (FolderPanel[panelnumber].Items.Count == 0) return;

                // The container can be null when the item has not been generated. Focus then stays
                // where it is.
                ListBoxItem listBoxItem = FolderPanel[panelnumber].ItemContainerGenerator.ContainerFromIndex(0) as ListBoxItem;
                if (listBoxItem != null)
                    listBoxItem.Focus();
            }
            else if (e.Key == Key.Return)
            {
                ListBoxItem lbiFocused = cHelper.GetFocusedLBI(folderListBox);
                if (lbiFocused != null)
                    if (lbiFocused.Content is FolderData)
                        OpenFolderOrShare(panelnumber, null, lbiFocused.Content as FolderData);
            }

        }

        /// <summary>
        /// After a 500 ms wait, focuses the selected entry in the panel before the last one.
        /// Nothing happens with fewer than two panels or with no selection there.
        /// </summary>
        public async void FocusActiveFolder()
        {
            await Task.Delay(500);
            int i = FolderPanel.Count() - 2;
            if (i < 0) return;
            int SelectedIndex = FolderPanel[i].SelectedIndex;
            if (SelectedIndex == -1) return;

            ListBoxItem listBoxItem = FolderPanel[i].ItemContainerGenerator.ContainerFromIndex(SelectedIndex) as ListBoxItem;
            if (listBoxItem != null)
                listBoxItem.Focus();
        }

        /// <summary>
        /// Acts only while Up or Down is held down. Arrow-key selection therefore opens the newly
        /// selected folder at once, while selection changes made with the mouse are left to the
        /// click handlers.
        /// </summary>
        private void Folders_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // happens with keyboard events
            if (Keyboard.IsKeyDown(Key.Up) || Keyboard.IsKeyDown(Key.Down))
            {
                // guard against the event being raised when no selection has actually changed.
                if (e.AddedItems.Count == 0) return;

                FolderData fd = (e.AddedItems[0] as FolderData);
                if (fd != null)
                {
                    int panelnumber = Convert.ToInt32(((ListBox)sender).Tag.ToString());

                    OpenFolderOrShare(panelnumber, null, fd);
                }


            }

        }
        /// <summary>
        /// Undoes the subscriptions made in AddPanel before a panel is discarded. RemoveHandler
        /// works with a new delegate instance because delegates compare by target and method.
        /// </summary>
        private void FolderPanelCleanup(int n)
        {
            FolderPanel[n].SelectionChanged -= Folders_SelectionChanged;
            FolderPanel[n].KeyUp -= Folders_KeyUp;
            FolderPanel[n].PreviewMouseLeftButtonDown -= Folders_PreviewMouseLeftButtonDown;
            FolderPanel[n].MouseLeftButtonUp -= Folders_MouseLeftButtonUp;
            FolderPanel[n].PreviewMouseRightButtonDown -= Folders_PreviewRightMouseButtonDown;
            FolderPanel[n].RemoveHandler(ScrollViewer.ScrollChangedEvent, new ScrollChangedEventHandler(FolderPanel_ScrollChanged));
            FolderPanel[n].FolderListBoxChanged -= FolderListBoxMessageReceived;
        }

        private void Folders_PreviewRightMouseButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Stops the right-button press from reaching the panel and its items.
            e.Handled = true;
            return;
        }

        /// <summary>
        /// The first RemovePanels(-1) call removes every panel, so the loop ends after one pass.
        /// With no panels left, ResizeAll only animates the drive info area to full width.
        /// </summary>
        private void RemoveAllPanels(bool ResizeFast = false)
        {

            for (int i = 0; i < FolderPanel.Count; i++)
            {
                RemovePanels(-1, "", true);
            }
            ResizeAll();
        }
        /// <summary>
        /// Removes every panel to the right of fromPanel, detaching its handlers first. i stays
        /// fixed because RemoveAt shifts the later panels down. No resize follows; callers do that.
        /// </summary>
        private void RemovePanels(int fromPanel, string FullPath, bool ResizeFast = false)
        {
            int i = fromPanel + 1;
            while (i < FolderPanel.Count)
            {
                FolderPanelCleanup(i);
                PanelHolder.Children.Remove(FolderPanel[i]);
                FolderPanel.RemoveAt(i);
            }
        }

        /// <summary>
        /// Queues the empty delegate at Render priority and returns without waiting.
        /// </summary>
        public void UpdateSize()
        {
            PanelHolder.Dispatcher.BeginInvoke(DispatcherPriority.Render, EmptyDelegate);
        }

        // create a textfield and measure the actual text pixel width of a string
        public double MeasureTitle(string str)
        {
            if (str == null) return 0;
            double FontSize = 16;
            FormattedText text = new FormattedText(str, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, cHelper.TypefaceGlobalLight, FontSize, Brushes.Black, null, TextFormattingMode.Display);
            // Example: text measuring 80 px at 16 px size gives 95 px.
            return text.Width + 10 + 5;  // padding
        }
        private double ArraySum(double[] s)
        {
            double tot = 0;
            for (int i = 0; i < s.Length; i++)
                tot += s[i];

            return tot;
        }
        /// <summary>
        /// Rebuilds and starts the layout animation from the parent's width. Nothing happens when
        /// the parent is not a FrameworkElement. resizeFast uses a zero duration. With no panels,
        /// only the drive info area is animated.
        /// </summary>
        public void ResizeAll(bool resizeFast = false, int IZB = -1)
        {
            if (!(Parent is FrameworkElement ParentElement))
            {
            }
            else
            {
                double Width = ParentElement.ActualWidth + 2;
                double panesWidth = Width;
                double TotalWidth = Width;

                // clamp the value if width is not known yet
                if (ParentElement.ActualWidth < 1)
                    panesWidth = 1000;

                // panesWidth is the parent width plus 2, or 1000 before layout, minus 50. Header
                // widths are measured against it.
                panesWidth = panesWidth - 50;

                // Get Animation time
                TimeSpan dur = TimeSpan.FromMilliseconds(Melratra.Properties.Settings.Default.AnimationLength);
                if (resizeFast) dur = TimeSpan.FromMilliseconds(0);

                int count = FolderPanel.Count();

                // if we don't have any panel added, done - this only happens at program start
                if (count == 0)
                {
                    AddDriveInfoToStoryboard(TotalWidth, TotalWidth, dur);

                    // run animation
                    storyboard.Begin();                    
                    return;
                }

                if (resizeFast) isResizing = false;

                // Hook object to ease glide
                QuarticEase glide = new QuarticEase();
                glide.EasingMode = EasingMode.EaseOut;

                // Create Needed Resizing Objects
                Control[] controlRow = new Control[FolderPanel.Count()];
                for (int i = 0; i < FolderPanel.Count(); i++)
                {
                    controlRow[i] = FolderPanel[i];
                }

                DoubleAnimation[] daWidth = new DoubleAnimation[count];
                DoubleAnimation[] daTranslate = new DoubleAnimation[count];

                // figure out the max header size, from per folder to all folders
                double perPanelHeaderSize = 0;
                double[] headerSizes = new double[count];

                int i2 = 0;
                while (i2 < FolderPanel.Count())
                {
                    headerSizes[i2] = MeasureTitle(FolderPanel[i2].Title);
                    if (headerSizes[i2] > panesWidth - 50) headerSizes[i2] = panesWidth - 50; // arbitrary, but needed because off screen scroll calcs W10
                    perPanelHeaderSize += headerSizes[i2];
                    i2++;
                }
                // Example: a parent width of 802 gives TotalWidth 804 and panesWidth 754. Headers
                // of 300, 300 and 250 total 850, so ExtraWidth is 96. In path mode the panels then
                // start at -96, 204 and 504, shifting the whole row left by the overflow.
                double ExtraWidth = perPanelHeaderSize - panesWidth;

                if (ExtraWidth < 0) ExtraWidth = 0;

                // Used by FolderColumnsMode 1. Example: TotalWidth 800 with 3 panels gives 200, so
                // the panels start at 0, 200 and 400 and each later panel takes half of what
                // remains.
                double resizeDivider = (TotalWidth / (Math.Pow(2, FolderPanel.Count() - 1)));
                

                // Stop running storyboards
                storyboard.Stop();
                // And clear contents
                storyboard.Children.Clear();

                double previousEnd = 0;
                double[] allPanelsStartPosition = CalculateAllPanelStartingPoints(FolderPanel.Count(), TotalWidth);

                // Go resize valious controls

                if (ColumnPathMode == false)
                {

                    for (int i = FolderPanel.Count() - 1; i >= 0; i--)
                    {
                        daTranslate[i] = new DoubleAnimation();

                        // Mode 0 gives equal slots: with 800 and 4 panels, the starts are 0, 200,
                        // 400 and 600. Mode 2 right-aligns widths from CalculateAllPanelWidths.
                        if (Melratra.Properties.Settings.Default.FolderColumnsMode == 0)
                        {
                            daTranslate[i].To = TotalWidth / FolderPanel.Count() * i;
                        }
                        else if (Melratra.Properties.Settings.Default.FolderColumnsMode == 1)
                        {
                            double originalPos = Math.Pow(2, i - 1) * resizeDivider;
                            if (i == 0) originalPos = 0;
                            daTranslate[i].To = originalPos;
                        }
                        else if (Melratra.Properties.Settings.Default.FolderColumnsMode == 2)
                        {
                            daTranslate[i].To = allPanelsStartPosition[i];
                        }

                        // ensure we stay between duration bounds
                        daTranslate[i].Duration = dur;
                        daTranslate[i].EasingFunction = glide;
                        Storyboard.SetTarget(daTranslate[i], controlRow[i]);
                        Storyboard.SetTargetProperty(daTranslate[i], new PropertyPath("(FrameworkElement.RenderTransform).(TranslateTransform.X)", new object[0]));
                        storyboard.Children.Add(daTranslate[i]);
                    }
                }
                else
                {
                    for (int i = 0; i < FolderPanel.Count(); i++)
                    {
                        daTranslate[i] = new DoubleAnimation();

                        // In path mode each panel starts where the previous header ends, all
                        // shifted left by ExtraWidth.
                        if (i == 0)
                        {
                            daTranslate[i].To = 0 - ExtraWidth;
                        }
                        else
                        {
                            previousEnd += headerSizes[i - 1];
                            daTranslate[i].To = previousEnd - ExtraWidth;
                        }

                        // ensure we stay between duration bounds
                        daTranslate[i].Duration = dur;
                        daTranslate[i].EasingFunction = glide;
                        Storyboard.SetTarget(daTranslate[i], controlRow[i]);
                        Storyboard.SetTargetProperty(daTranslate[i], new PropertyPath("(FrameworkElement.RenderTransform).(TranslateTransform.X)", new object[0]));
                        storyboard.Children.Add(daTranslate[i]);
                    }
                }

                if (ColumnPathMode == false)
                {
                    for (int i = 0; i < FolderPanel.Count(); i++)
                    {
                        daWidth[i] = new DoubleAnimation();

                        daWidth[i].Duration = dur;
                        daWidth[i].EasingFunction = glide;

                        // If this last panel, Width will last will be equal to the panel animation Width - last panel end position.
                        // As we get to the last panel, the Width becomes a function of how many pixels lay behind the waining panels
                        if (i == FolderPanel.Count() - 1)
                            daWidth[i].To = TotalWidth - daTranslate[i].To;
                        else
                            daWidth[i].To = daTranslate[i + 1].To - daTranslate[i].To + 0.5; // make it 0.5px wider to avoid clipping due to double rounding

                        // Set initial Width to match the animation
                        if (i == FolderPanel.Count() - 1) daWidth[i].From = TotalWidth;

                        // Set who needs what & Add to storyboard
                        Storyboard.SetTarget(daWidth[i], controlRow[i]);
                        Storyboard.SetTargetProperty(daWidth[i], new PropertyPath("(FrameworkElement.Width)", new object[0]));
                        storyboard.Children.Add(daWidth[i]);
                    }

                    // Add Drive Info to this row animation
                    AddDriveInfoToStoryboard(TotalWidth, (double)daTranslate[0].To, dur);

                }
                else
                {
                   
                    // let last panel width be the header Width
                    if (ExtraWidth != 0)
                        FolderPanel[FolderPanel.Count() - 1].Width = headerSizes[FolderPanel.Count() - 1];
                }

                // Then animate everthing!
                storyboard.FillBehavior = FillBehavior.HoldEnd;
                // HoldEnd keeps every animated value at its final state after the storyboard ends.
                storyboard.Begin();
            }
        }
        /// <summary>
        /// Adds an animation of DriveInfoHolder's MinWidth toward width, or toward TotalWidth when
        /// width is 0 or less. It has no easing.
        /// </summary>
        private void AddDriveInfoToStoryboard(double TotalWidth, double width, Duration dur)
        {
            // Add Drive Info to this row animation
            DoubleAnimation daWidth = new DoubleAnimation();
            // move the diriveinfo to the end of the last panel
            daWidth.To = width;
            if (daWidth.To <= 0) daWidth.To = TotalWidth;
            daWidth.Duration = dur;
            Storyboard.SetTarget(daWidth, DriveInfoHolder);
            Storyboard.SetTargetProperty(daWidth, new PropertyPath("(FrameworkElement.MinWidth)", new object[0]));
            storyboard.Children.Add(daWidth);
        }

        /// <summary>
        /// Relists every panel's folders by passing "*" to ListSubfolders, from left to right.
        /// </summary>
        public void ReloadAllPanels()
        {
            for (int i = 0; i < FolderPanel.Count; i++)
            {
                FolderPanel[i].ListSubfolders("*", null);
            }
        }

        /// <summary>
        /// While a stylus is over a panel's scroll viewer, its vertical scrollbar appears as
        /// needed. Leaving disables it.
        /// </summary>
        private void FolderListBoxScrollViewer_StylusEnter(object sender, StylusEventArgs e)
        {
            ScrollViewer sv = (ScrollViewer)sender;
            sv.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
        }

        private void FolderListBoxScrollViewer_StylusLeave(object sender, StylusEventArgs e)
        {
            ScrollViewer sv = (ScrollViewer)sender;
            sv.VerticalScrollBarVisibility = ScrollBarVisibility.Disabled;
        }

        /// <summary>
        /// A double click opens the path edit box in MainWindow. A single click on a panel title
        /// opens that panel's own folder, dropping the panels to its right. Setting mPath
        /// afterwards runs OpenPath again through OnPathChanged.
        /// </summary>
        private void FolderPanelTitle_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount > 1)
            {
                string str = Name;
                OpenPathEditBox();
            }
            else
            {
                TextBlock sen = (TextBlock)sender;
                if (sen == null) return;

                FolderListBox pan = cHelper.FindAnchestor<FolderListBox>(sen);
                if (pan == null) return;

                string fullpath = pan.pPath;
                OpenPath(fullpath);
                mPath = new Tuple<string, string>(fullpath, "");
            }
        }

        /// <summary>
        /// Marks a panel as scrolled whenever its vertical offset is not zero. Back at the top, it
        /// also clears the panel's padding.
        /// </summary>
        private void FolderPanel_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            FolderListBox panel = (FolderListBox)sender;
            double halfHeight = (Settings.Default.ItemHeight/2);

            if (e.VerticalOffset == 0)
            {
                panel.Padding = new Thickness(0,0,0,0);
                panel.IsScrolled = false;
                return;
            }
            panel.IsScrolled = true;
        }

        public void Folders_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// Opens items on mouse down instead of on click. A press with Control held, or within 0.5
        /// s of the last opened item, is marked handled and goes no further. A press off any item
        /// counts only when ColumnClickToOpen is on.
        /// </summary>
        private void Folders_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ListBoxItem ClickedItem = cHelper.FindAnchestor<ListBoxItem>((DependencyObject)e.OriginalSource);
            ListBox FolderPanel = cHelper.FindAnchestor<ListBox>((DependencyObject)e.OriginalSource);

            // Not clicked ON an item, not interested if the feature is not enabled
            if (ClickedItem == null && !Melratra.Properties.Settings.Default.ColumnClickToOpen)
                return;
            
            if (Keyboard.Modifiers.HasFlag(ModifierKeys.Control) || (DateTime.Now - LastFolderClickTime).TotalSeconds < 0.5)
            {
                e.Handled = true;
            }
            else
                Folders_OpenItem(sender, e);
        }

        /// <summary>
        /// Button content is let through so the button handles the press. FolderData is opened, and
        /// becomes selected when OpenFolderOrShare reports success.
        /// </summary>
        public void Folders_OpenItem(object sender, MouseButtonEventArgs e)
        {
            ListBoxItem ClickedItem = (ListBox.ContainerFromElement((ListBox)sender, e.OriginalSource as DependencyObject) as ListBoxItem);
            if (ClickedItem != null)
            {
                object itemData = ClickedItem.Content;

                if (itemData is Button)
                {
                    e.Handled = false;
                }
                else if (itemData is FolderData)
                {
                    int panelnumber = Convert.ToInt32(((System.Windows.Controls.ListBox)sender).Tag.ToString());

                    bool Opened = OpenFolderOrShare(panelnumber, ClickedItem);
                    if (Opened == false)
                        e.Handled = true;
                    else
                        ClickedItem.IsSelected = true;
                }

                // Recorded for every item press, buttons included.
                LastFolderClickTime = DateTime.Now;
            }
            else   // Didn't click on an item itself, but maybe the empty scroll viewer written over
            {

                // A press on empty panel space opens the panel's own folder when ColumnClickToOpen
                // is on.
                if ((e.OriginalSource is ScrollViewer || e.OriginalSource is Border) && Melratra.Properties.Settings.Default.ColumnClickToOpen)
                {
                    FolderListBox folderBox = sender as FolderListBox;
                    OpenFolderFromScrollviewer(folderBox.pPath);
                }
            }
        }

        /// <summary>
        /// Opens path directly, then stores it in mPath. The change callback then runs OpenPath
        /// once more.
        /// </summary>
        private void OpenFolderFromScrollviewer(string path)
        {
            OpenPath(path);
            mPath = new Tuple<string, string>(path, "");
        }


        /// <summary>
        /// Turns a clicked item (mouse) or a FolderData (keyboard) into a new mPath. The panels are
        /// rebuilt by OnPathChanged, not here. Returns false only for mouse items whose content is
        /// not FolderData.
        /// </summary>
        private bool OpenFolderOrShare(int PanelClicked, ListBoxItem itemClicked, FolderData fd = null)
        {
            string fullpath = "";

            if (fd == null)  // if mouseclick
            {
                // only deal with folders/shares, for files the text event changed will deal with it
                if (itemClicked.Content.GetType() == typeof(FolderData))
                {
                    FolderData fd2 = (FolderData)itemClicked.Content;
                    if (fd2 == null) return false;
                    fullpath = fd2.FullPath; 
                }
                else return false;
            }
            else // if keyboard
            {
                fullpath = fd.FullPath;
            }

            mPath = new Tuple<string, string>(fullpath, "");

            return true;
        }

        /// <summary>
        /// Sets every panel's active state, right to left. When activating, each panel reselects
        /// the folder the next panel shows: the last name of that panel's pPath. The last panel
        /// selects the name from mPath in OCv1 mode and nothing otherwise. Any exception from
        /// GetFileName is ignored and leaves the name empty.
        /// </summary>
        public void ActivateFolderListing(bool b)
        {
            for (int i = FolderPanel.Count() - 1; i >= 0; i--)
            {
                string subfoldername = "";
                try
                {
                    if (i != FolderPanel.Count() - 1) subfoldername = Path.GetFileName(FolderPanel[i + 1].pPath);
                    else
                    {
                        if (IsOCv1Mode)
                            // if the first panel is empty, this fails with Argument exception "Path cannot be the empty string or all whitespace."
                            subfoldername = Path.GetFileName(mPath.Item1);
                    }
                }
                catch
                {

                }

                FolderPanel[i].SetIsActive = b;

                // if activated, highlight again this child folder for this parent panel
                if (b == true)
                {
                    FolderPanel[i].SelectFolder(subfoldername);
                }
            }

        }

        /// <summary>
        /// Item1 holds the current path. This control always stores an empty Item2.
        /// </summary>
        public Tuple<string, string> mPath
        {
            get { return (Tuple<string, string>)GetValue(mPathProperty); }
            set { SetValue(mPathProperty, value); }
        }

        public static readonly DependencyProperty mPathProperty = DependencyProperty.Register(
                "mPath", typeof(Tuple<string, string>), typeof(ColumnsUserControl), new PropertyMetadata(OnPathChanged));

        /// <summary>
        /// Opens the new mPath, then compares the first characters of the old and new paths to spot
        /// a drive change. A missing old value counts as "-", so the first path normally loads
        /// drive info. Example: "C:\a" to "D:\b" calls DriveChanged, but "C:\a" to "C:\b" does not.
        /// Errors here are ignored.
        /// </summary>
        private static void OnPathChanged(DependencyObject o, DependencyPropertyChangedEventArgs args)
        {
            ColumnsUserControl control = (ColumnsUserControl)o;
            control.OpenPath(null);

            try
            {
                string oldPath = (args.OldValue == null) ? "-" : (args.OldValue as Tuple<string, string>).Item1;
                string newPath = (args.NewValue as Tuple<string, string>).Item1;

                if (!oldPath.Substring(0, 1).Equals(newPath.ToString().Substring(0, 1)))
                    control.DriveChanged();
            }
            catch
            {

            }
        }

        /// <summary>
        /// Builds drive info from the root of the current path and shows it in DriveInfoLBI. On
        /// failure, the previous content stays.
        /// </summary>
        public void DriveChanged()
        {
            try
            {
                Alphaleonis.Win32.Filesystem.DriveInfo drive = new Alphaleonis.Win32.Filesystem.DriveInfo(Path.GetPathRoot(mPath.Item1));
                DriveData data = new DriveData(drive);

                DriveInfoLBI.Content = data;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Widens every panel to the control's width plus one pixel, then runs a fast resize. Below
        /// 10 px of width, the method returns before either step.
        /// </summary>
        public void UpdateWidth()
        {
            try
            {
                if (this.ActualWidth < 10) return;
                for (int i = 0; i < FolderPanel.Count(); i++)
                {
                    FolderPanel[i].Width = this.ActualWidth + 1;
                }
            }
            catch { }

            ResizeAll( true);
        }

        /// <summary>
        /// Right-aligns the panel widths to totalWidth. Example: widths 100, 300, 300 and 300 in
        /// 1000 total 1000, giving starts of 0, 100, 400 and 700.
        /// </summary>
        double[] CalculateAllPanelStartingPoints(int count, double totalWidth)
        {
            double[] pos = new double[count];
            double[] widths = CalculateAllPanelWidths(count, totalWidth);

            double totalPanelWidth = 0;
            for (int i = 0; i < count; i++)
                totalPanelWidth += widths[i];

            double pos2 = totalWidth - totalPanelWidth;

            for (int i = 0; i < count; i++)
            {
                pos[i] = pos2;
                if (i < pos.Count()) pos2 += widths[i];
            }

            return pos;
        }

        /// <summary>
        /// The last panel gets FolderPanelWidth, or all of totalWidth when it is alone and the
        /// width is smaller. ResizeAll calls this only with at least one panel.
        /// </summary>
        double[] CalculateAllPanelWidths(int count, double totalWidth)
        {
            double[] widths = new double[count];
            double panelWidth = Melratra.Properties.Settings.Default.FolderPanelWidth;
            widths[count - 1] = panelWidth;

            if (count == 1)
            {
                if (totalWidth < panelWidth)
                    widths[0] = totalWidth;
                return widths;
            }
            else if (count == 2)
            {
                widths[0] = totalWidth - panelWidth;
            }

            // so the min size on the left panels is otherPanelMinSize
            double otherPanelMinSize = 24;

            // get max current width
            double maxWidth = totalWidth - panelWidth - (count - 1) * otherPanelMinSize;
            
            if (maxWidth < 0)
            {
                // pass
                for (int i = 0; i < count - 1; i++)
                    widths[i] = 0;
                widths[count-1] = totalWidth;
            }
            else
            {
                // get the reserved width for each panel
                for (int i = 0; i < count - 1; i++)
                    widths[i] = otherPanelMinSize;

                // subtract the reserved width
                double workingTotalWidth = panelWidth - otherPanelMinSize;
                // this time go back to front and get the remaining widths
                for (int i = count-2; i >= 0 && maxWidth > 0; i--)
                {
                    // if there's width for another pane, give him max space
                    if (maxWidth - workingTotalWidth >= 0)
                    {
                        maxWidth -= workingTotalWidth;
                        widths[i] = panelWidth;
                    }
                    else
                    {
                        widths[i] += maxWidth;
                        maxWidth = 0;
                        break;
                    }
                }
            }

            return widths;
        }

        /// <summary>
        /// True lays the panels out by header width with inactive listings. False uses the column
        /// layouts, with selections.
        /// </summary>
        public bool ColumnPathMode
        {
            get { return (bool)GetValue(ColumnPathModeProperty); }
            set { SetValue(ColumnPathModeProperty, value); }
        }

        public static readonly DependencyProperty ColumnPathModeProperty = DependencyProperty.Register(
            "ColumnPathMode", typeof(bool), typeof(ColumnsUserControl), new PropertyMetadata(OnColumnPathModeChanged));


        private static void OnColumnPathModeChanged(DependencyObject o, DependencyPropertyChangedEventArgs args)
        {
            ColumnsUserControl control = (ColumnsUserControl)o;
            bool isPathMode = (bool)args.NewValue;
            // we have to invert the value because the function ActivateFolderListing implies value should be inverted, 
            // we can't invert it inside of it because setting the state for storyboards to true would invert the logic again
            control.ActivateFolderListing(!isPathMode); 
            // Animates the switch to the other layout.
            control.ResizeAll();
        }

        /// <summary>
        /// Applies only when ShowFolderScrollbars is on. On leave the scrollbar becomes Hidden,
        /// which, unlike Disabled in the stylus handler, keeps the content scrollable.
        /// </summary>
        private void FolderListBoxScrollViewer_StylusEnter(object sender, MouseEventArgs e)
        {
            if (!Settings.Default.ShowFolderScrollbars) return;
            ScrollViewer sv = (ScrollViewer)sender;
            sv.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
        }

        private void FolderListBoxScrollViewer_StylusLeave(object sender, MouseEventArgs e)
        {
            if (!Settings.Default.ShowFolderScrollbars) return;
            ScrollViewer sv = (ScrollViewer)sender;
            sv.VerticalScrollBarVisibility = ScrollBarVisibility.Hidden;
        }

        private void EjectDrive_Click(object sender, RoutedEventArgs e)
        {
            // Hands the current path to MainWindow.EjectDrive.
            MainWindow window = (MainWindow)Application.Current.MainWindow;
            window.EjectDrive(mPath.Item1);
        }

        private void OpenPathEditBox()
        {
            MainWindow window = (MainWindow)Application.Current.MainWindow;
            window.EditBrowserPath();
        }
    }
}
