/*
 * Shows a list of folder paths whose purpose is chosen by the control's Tag and is backed by a
 * cPath instance, and sends a chosen path to one of two browser panels through the mPath1 and
 * mPath2 dependency properties. The list is created in the Loaded handler, so Paths is null until
 * the control has loaded and Tag must be set by then. With Tag "Favorites", entries are grouped by
 * Project, seeded with the user's known folders on first start, and saved after a drag reorder.
 * With Tag "RecentPaths", each change of mPath1 or mPath2 adds that path to the list. Rows support
 * opening, deleting, alias editing, group renaming and drag-and-drop reordering.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace Melratra
{
    /// <summary>
    /// Interaction logic for PathListControl.xaml
    /// </summary>
    public partial class PathListControl : UserControl
    {
        public const string c_ExpanderDelimiter = ":::::!!!!!:::::";

        /// <summary>
        /// Created from the Tag in the Loaded handler. AddFromLeft, AddFromRight and AddFav check
        /// it for null, but Reload, Clear and AddPath2DEL do not.
        /// </summary>
        cPath Paths;
        /// <summary>
        /// Window-relative position of the last left press, taken with GetPosition(null). The
        /// mouse-move handler measures the drag distance from it.
        /// </summary>
        private Point _startPoint;
        /// <summary>
        /// Entry under the last left press. It is set to null when the press lands outside every
        /// item, which stops BeginDrag.
        /// </summary>
        PathData draggedItem;

        public PathListControl()
        {
            InitializeComponent();

            // Setup waits for Loaded because it reads Tag to choose which list to load.
            Loaded += PathListControl_Loaded;
        }

        public void Reload()
        {
            Paths.LoadList();
        }

        public void Clear()
        {
            Paths.ClearList();
        }

        void PathListControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Detaching the handler keeps a later Loaded event from building a second cPath and
            // adding the handlers twice.
            Loaded -= PathListControl_Loaded;

            Paths = new cPath(Tag.ToString(), true);
            LB.DataContext = Paths._PathCollection;
            LB.AllowDrop = true;
            LB.DragEnter += LB_DragEnter;
            LB.Drop += LB_Drop;

            if (Tag.ToString() == "Favorites")
            {
                // Grouping the default view by the Project property puts favorites under group
                // headers. The expander handlers below track those headers.
                CollectionView view = (CollectionView)CollectionViewSource.GetDefaultView(Paths._PathCollection);
                PropertyGroupDescription groupDescription = new PropertyGroupDescription("Project");

                view.GroupDescriptions.Add(groupDescription);


                // Seeding runs only when first start is flagged and no favorites are stored.
                // FirstStart is cleared before any folder is added, so a failure part way through
                // does not cause seeding to repeat on the next load.
                if (Melratra.Properties.Settings.Default.FirstStart && Melratra.Properties.Settings.Default.ListFavorites.Length < 1)
                {
                    try
                    {
                        Melratra.Properties.Settings.Default.FirstStart = false;

                        // Each known folder is added with the current user name and a display
                        // label.
                        Paths.PathCollection.Add(new PathData(System.Environment.GetFolderPath(Environment.SpecialFolder.UserProfile) , Environment.UserName, Environment.UserName));
                        Paths.PathCollection.Add(new PathData(System.Environment.GetFolderPath(Environment.SpecialFolder.Desktop), Environment.UserName, "Desktop"));
                        Paths.PathCollection.Add(new PathData(System.Environment.GetFolderPath(Environment.SpecialFolder.Personal), Environment.UserName, "Documents"));
                        Paths.PathCollection.Add(new PathData(System.Environment.GetFolderPath(Environment.SpecialFolder.MyPictures), Environment.UserName, "Pictures"));
                        Paths.PathCollection.Add(new PathData(System.Environment.GetFolderPath(Environment.SpecialFolder.MyVideos), Environment.UserName, "Videos"));
                        Paths.PathCollection.Add(new PathData(System.Environment.GetFolderPath(Environment.SpecialFolder.MyMusic), Environment.UserName, "Music"));
                        // Downloads has no SpecialFolder value, so its path is built from the
                        // profile folder. It is added only if that folder exists.
                        string DownloadsPath = Alphaleonis.Win32.Filesystem.Path.Combine(System.Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Downloads");
                        if (Alphaleonis.Win32.Filesystem.Directory.Exists(DownloadsPath))
                            Paths.PathCollection.Add(new PathData(DownloadsPath, Environment.UserName, "Downloads"));
                        string ProgramsPath = System.Environment.GetFolderPath(Environment.SpecialFolder.CommonStartMenu) + "\\Programs";
                        Paths.PathCollection.Add(new PathData(ProgramsPath, Environment.UserName, "Programs"));
                    }
                    catch
                    {

                    }

                    // Saves whatever was added before a failure, since the empty catch ends
                    // seeding early.
                    Paths.SaveList();
                }
            }
        }

        public void AddPath2DEL(string mypath, string project = "")
        {
            Paths.AddPath(mypath, project);
        }

        /// <summary>
        /// Adds the left panel's current path (Item1 of mPath1). OnPath1Changed calls it for
        /// recent-path lists.
        /// </summary>
        public void AddFromLeft(string project = "")
        {
            if (Paths == null)
                return;

            Paths.AddPath(mPath1.Item1, project);
        }

        public void AddFromRight(string project = "")
        {
            if (Paths == null)
                return;

            Paths.AddPath(mPath2.Item1, project);
        }

        /// <summary>
        /// Adds the path of the panel last used: the right panel when cHelper.LastUsedBrowser is 2,
        /// and the left panel for any other value. The project argument names the group.
        /// </summary>
        public void AddFav(string project = "")
        {
            if (Paths == null)
                return;
            
            if(cHelper.LastUsedBrowser == 2)
                Paths.AddPath(mPath2.Item1, project);
            else
                Paths.AddPath(mPath1.Item1, project);
        }

        /// <summary>
        /// The button's DataContext is its row's PathData. The entry is removed only when the
        /// button sits inside a ListBox.
        /// </summary>
        void BtnDelPath(object sender, RoutedEventArgs e)
        {
            Button btn = (Button)sender;

            // This is an exact type check, so a subclass of PathData is ignored.
            if (btn.DataContext.GetType() != typeof(PathData))
                return;

            PathData rec = (PathData)btn.DataContext;

            if (rec == null)
                return;

            ListBox LBparent = cHelper.FindAnchestor<ListBox>(btn);
            if (LBparent != null)
                Paths.RemoveEntry(rec);
        }

        void LB_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            ListBox LB = (ListBox)sender;
            PathData SelectedFav = (PathData)LB.SelectedItem;
            if (SelectedFav == null)
                return;

            String usr = SelectedFav.FullPath;

            // Ctrl, or the remember-last-browser setting combined with a last-used value of 2,
            // routes the path to the right panel. If the second panel is hidden, nothing opens;
            // the path does not fall back to the left panel.
            if (Keyboard.Modifiers.HasFlag(ModifierKeys.Control) || (Properties.Settings.Default.RemeberLastUsedBrowser && cHelper.LastUsedBrowser == 2))
            {
                if (Properties.Settings.Default.SecondPanelVisible)
                    mPath2 = new Tuple<string, string>(usr, "");
            }
            else
                mPath1 = new Tuple<string, string>(usr, "");
        }


        private void LB_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The press point is kept so the mouse-move handler can tell a click from a drag.
            _startPoint = e.GetPosition(null);

            // Get the dragged ListViewItem
            ListBoxItem listViewItem =
                ItemsControl.ContainerFromElement((ListBox)sender,
                e.OriginalSource as DependencyObject) as ListBoxItem;

            // Find the data behind the ListViewItem; a press outside any entry (empty space, the
            // scrollbar) forgets the last one, so it starts no drag
            if (listViewItem == null)
            {
                draggedItem = null;
                return;
            }

            if (listViewItem.Content.GetType() == typeof(PathData))
            {
                draggedItem = (PathData)listViewItem.Content;
            }
        }


        private void LB_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                Point mousePos = e.GetPosition(null);

                // A drag starts once the pointer leaves the system threshold on either axis while
                // the left button is held. For example, with a horizontal threshold of 4, a move
                // of 5 pixels to the right starts it.
                if (Math.Abs(mousePos.X - _startPoint.X) > SystemParameters.MinimumHorizontalDragDistance ||
                    Math.Abs(mousePos.Y - _startPoint.Y) > SystemParameters.MinimumVerticalDragDistance)
                {
                    BeginDrag(e);
                }
            }            
        }


        /// <summary>
        /// A local copy of draggedItem is taken before the null check. The entry travels in a
        /// DataObject under the custom "FavoritePath" format, which LB_DragEnter and LB_Drop look
        /// for.
        /// </summary>
        void BeginDrag(MouseEventArgs e)
        {
            PathData TmpDrag = draggedItem;
            if (TmpDrag == null)
                return;

            // Initialize the drag & drop operation
            DataObject dragData = new DataObject("FavoritePath", TmpDrag);

            // The rearrange template is shown only while dragging. DoDragDrop blocks until the
            // drop ends, and then the thin template is restored.
            LB.ItemTemplate = this.Resources["TemplatePathsThinRearrange"] as DataTemplate; ;

            try
            {
                // Drag


                DragDropEffects de = DragDrop.DoDragDrop(LB, dragData, DragDropEffects.Move);
                LB.ItemTemplate = this.Resources["TemplatePathsThin"] as DataTemplate;

            }
            catch
            {
            }
        }


        private void LB_DragEnter(object sender, DragEventArgs e)
        {
            // An internal "FavoritePath" drag raised by this list gets no effect. A file drop
            // coming from another element gets every effect. Anything else gets none.
            if (e.Data.GetDataPresent("FavoritePath") && sender == e.Source)
            {
                e.Effects = DragDropEffects.None;
            }
            else if (!e.Data.GetDataPresent(DataFormats.FileDrop) || sender == e.Source)
                e.Effects = DragDropEffects.None;
            else
                e.Effects = DragDropEffects.All;
        }

        private void LB_Drop(object sender, DragEventArgs e)
        {
            // Only internal reorder drags are handled here. File-drop data is not processed by
            // this handler.
            if (e.Data.GetDataPresent("FavoritePath"))
            {
                ListViewDrop(sender, e);
            }
        }

        private void ListViewDrop(object sender, DragEventArgs e)
        {
            // The dragged entry is taken from the custom format set in BeginDrag.
            var TmpFavItem = e.Data.GetData("FavoritePath") as PathData;

            // Find the data behind the ListViewItem
            var TargetItem = cHelper.FindAnchestor<ListBoxItem>((DependencyObject)e.OriginalSource);

            if (TargetItem != null)
            {
                if (TargetItem.Content.GetType() != typeof(PathData))
                    return;

                // Find the data behind the ListViewItem
                PathData TmpCatalog = (PathData)LB.ItemContainerGenerator.ItemFromContainer(TargetItem);

                string TargetCategory = TmpCatalog.Project;
                // The dragged entry takes the target's Project, so dropping onto a row in another
                // group moves it into that group.
                TmpFavItem.Project = TargetCategory;

                //find the location of target item
                int TargetItemIndex = Paths._PathCollection.IndexOf(TmpCatalog);
                int SourceItemIndex = Paths._PathCollection.IndexOf(TmpFavItem);

                if (TargetItemIndex < 0)
                    return;

                try
                {
                    // Example with [A,B,C,D]: dragging A (index 0) onto C (index 2) removes A,
                    // which shifts C to index 1, so the insert at 2-1 gives [B,A,C,D]. Dragging D
                    // (3) onto B (1) needs no shift and gives [A,D,B,C].
                    int remIdx = 0;
                    // If the dragged item is not in this collection, SourceItemIndex is -1 and
                    // nothing is removed, so the insert point stays at the target.
                    if (SourceItemIndex >= 0 && SourceItemIndex < TargetItemIndex)
                        remIdx = -1;

                    //remove the source from the list
                    Paths._PathCollection.Remove(TmpFavItem);
                    Paths._PathCollection.Insert(TargetItemIndex + remIdx, TmpFavItem);

                    // Only favorites are saved after a reorder. Other lists change only in memory
                    // here.
                    if (Tag.ToString().Equals("Favorites"))
                        Paths.SaveList();
                }
                catch { }        }
        }



        #region MPath1
        /// <summary>
        /// Path for the left panel. Item1 holds the path, and this control always sets Item2 to an
        /// empty string.
        /// </summary>
        public Tuple<string, string> mPath1
        {
            get { return (Tuple<string, string>)GetValue(mPath1Property); }
            set { SetValue(mPath1Property, value); }
        }

        public static readonly DependencyProperty mPath1Property =
          DependencyProperty.Register("mPath1", typeof(Tuple<string, string>), typeof(PathListControl), new PropertyMetadata(new PropertyChangedCallback(OnPath1Changed)));

        private static void OnPath1Changed(DependencyObject o, DependencyPropertyChangedEventArgs args)
        {
            // Tuple.Equals compares items, so any (empty, empty) tuple is ignored, not just one
            // particular instance.
            if (args.NewValue.Equals(new Tuple<String, String>(string.Empty, string.Empty)))
                return;

            PathListControl SpecificUC = (PathListControl)o;

            // Only recent-path lists record a newly set left path. Favorites change only through
            // explicit adds.
            if(SpecificUC.Tag.ToString().Equals("RecentPaths"))
                SpecificUC.AddFromLeft("");
        }
        #endregion


        #region MyRegion
        /// <summary>
        /// Path for the right panel, in the same form as mPath1.
        /// </summary>
        public Tuple<string, string> mPath2
        {
            get { return (Tuple<string, string>)GetValue(mPath2Property); }
            set { SetValue(mPath2Property, value); }
        }

        public static readonly DependencyProperty mPath2Property =
          DependencyProperty.Register("mPath2",
            typeof(Tuple<string, string>),
            typeof(PathListControl),
            new PropertyMetadata(new PropertyChangedCallback(OnPath2Changed)));

        private static void OnPath2Changed(DependencyObject o, DependencyPropertyChangedEventArgs args)
        {
            if (args.NewValue.Equals(new Tuple<String, String>(string.Empty, string.Empty)))
                return;

            PathListControl SpecificUC = (PathListControl)o;
            
            // Recent-path lists record a newly set right path through AddFromRight.
            if (SpecificUC.Tag.ToString().Equals("RecentPaths"))
                SpecificUC.AddFromRight("");
        }
        #endregion


        /// <summary>
        /// Names of the groups whose expanders are open. exp_Expanded and exp_Collapsed keep it up
        /// to date, and the ExpandersStates setter can replace it entirely.
        /// </summary>
        List<String> _expandersStates = new List<string>();

        public List<string> ExpandersStates
        {
            get => _expandersStates;
            set => _expandersStates = value;
        }

        private void exp_Expanded(object sender, RoutedEventArgs e)
        {
            ExpandCollapseExpander(sender as Expander, e, true);
        }

        private void exp_Collapsed(object sender, RoutedEventArgs e)
        {
            ExpandCollapseExpander(sender as Expander, e, false);
        }

        void ExpandCollapseExpander(Expander exp, RoutedEventArgs e, bool doExpand)
        {
            // A group header's expander has its CollectionViewGroup as DataContext, and the
            // group's Name is the Project value. Expanders without a group are ignored.
            CollectionViewGroup TmpObj = exp.DataContext as CollectionViewGroup;

            if (TmpObj == null)
                return;

            String GroupName = TmpObj.Name.ToString();

            if (doExpand)
            {
                // The list holds the names of expanded groups without duplicates.
                if (!ExpandersStates.Contains(GroupName))
                {
                    ExpandersStates.Add(GroupName);
                }
            }
            else
            {
                ExpandersStates.Remove(GroupName);
            }

            // Marking the event handled stops Expanded and Collapsed from bubbling further up.
            e.Handled = true; 
        }

        private void FavoritesAddBtn_Click(object sender, RoutedEventArgs e)
        {
            Button senderBtn = (Button)sender;

            // The button's Tag carries the group name, so the new favorite joins that group from
            // the panel used last.
            AddFav(senderBtn.Tag.ToString());
        }

        private void EditAlias_Click(object sender, RoutedEventArgs e)
        {
            Button senderBtn = (Button)sender;

            PathData sender_pathdata = (PathData)senderBtn.Tag;

            // The dialog is prefilled with the alias, or with the folder name when the alias is
            // blank.
            string CurAlias = (String.IsNullOrWhiteSpace(sender_pathdata.Alias) ? sender_pathdata.Foldername : sender_pathdata.Alias);

            WindowTextInput dialog = new WindowTextInput((string)System.Windows.Application.Current.FindResource("PopupAlias"), CurAlias);
            dialog.Owner = System.Windows.Window.GetWindow(this);

            // Control.MousePosition is in device pixels, and TransformFromDevice converts it to
            // WPF units so the dialog opens beside the cursor. At 150% scaling, the cursor at
            // (600,300) maps to (400,200), and the dialog opens at (430,160).
            System.Windows.Media.Matrix m = PresentationSource.FromVisual(this).CompositionTarget.TransformFromDevice;
            System.Windows.Point mouse = m.Transform(new System.Windows.Point(System.Windows.Forms.Control.MousePosition.X, System.Windows.Forms.Control.MousePosition.Y));

            dialog.WindowStartupLocation = WindowStartupLocation.Manual;
            dialog.Left = (mouse.X + 30);
            dialog.Top = (mouse.Y - 40);


            if (dialog.ShowDialog() == true)
            {
                // A blank answer keeps the old alias. SaveList below runs even when the dialog is
                // cancelled.
                if (!string.IsNullOrWhiteSpace(dialog.ResponseText))
                    sender_pathdata.Alias = dialog.ResponseText;
            }

            Paths.SaveList();
        }

        private void FavoritesRenameBtn_Click(object sender, RoutedEventArgs e)
        {
            Button senderBtn = (Button)sender;
            string CurrentGroupName = senderBtn.Tag.ToString();

            WindowTextInput dialog = new WindowTextInput("New Group/Project name", CurrentGroupName);
            System.Windows.Media.Matrix m = PresentationSource.FromVisual(this).CompositionTarget.TransformFromDevice;
            System.Windows.Point mouse = m.Transform(new System.Windows.Point(System.Windows.Forms.Control.MousePosition.X, System.Windows.Forms.Control.MousePosition.Y));

            dialog.WindowStartupLocation = WindowStartupLocation.Manual;
            dialog.Left = (mouse.X + 30);
            dialog.Top = (mouse.Y - 40);
            dialog.Owner = System.Windows.Window.GetWindow(this);


            if (dialog.ShowDialog() == true)
            {
                // The pattern needs at least one character, so an empty name is rejected here. The
                // later whitespace check then only filters names made entirely of spaces.
                if (!System.Text.RegularExpressions.Regex.IsMatch(dialog.ResponseText, "^[-a-zA-Z0-9_ ]+$"))
                {
                    MessageBox.Show("Please use only letters, numbers, and - or _");
                    return;
                }

                CollectionView view = (CollectionView)CollectionViewSource.GetDefaultView(Paths._PathCollection);

                if (!string.IsNullOrWhiteSpace(dialog.ResponseText))
                    Paths.RenameList(CurrentGroupName, dialog.ResponseText);

                Paths.SaveList();

                // Refreshing the view regroups the entries under the renamed project.
                view.Refresh();
            }
        }

        private void LB_KeyUp(object sender, KeyEventArgs e)
        {
            // Enter or the Right arrow opens the selected entry using the same panel rules as a
            // mouse click.
            if (e.Key == Key.Return || e.Key == Key.Right)
            {
                object temp = LB.SelectedItem;
                if (temp == null)
                    return;

                string usr = ((PathData)temp).FullPath;

                if (Keyboard.Modifiers.HasFlag(ModifierKeys.Control) || (Properties.Settings.Default.RemeberLastUsedBrowser && cHelper.LastUsedBrowser == 2))
                {
                    if (Properties.Settings.Default.SecondPanelVisible)
                        mPath2 = new Tuple<string, string>(usr, "");
                }
                else
                    mPath1 = new Tuple<string, string>(usr, "");
            }
        }

        private void BTNOpenRight_Click(object sender, RoutedEventArgs e)
        {
            Button senderBtn = (Button)sender;

            PathData sender_pathdata = (PathData)senderBtn.Tag;
            // This always targets the right panel and does not check whether the second panel is
            // visible.
            mPath2 = new Tuple<string, string>(sender_pathdata.FullPath, "");
        }

        private void TOpenRight_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
        }

        void Default_PreviewMouseRightButtonDown_Disabled(object sender, MouseButtonEventArgs e)
        {
            // Marking the right-button press handled stops any further handling of it.
            e.Handled = true;
        }
    }



    /// <summary>
    /// Convert returns false for every input. ConvertBack returns a two-element array of nulls,
    /// whatever the number of target types.
    /// </summary>
    public class ExpanderStateConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return false;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter,System.Globalization.CultureInfo culture)
        {
            object[] Ret = new object[2];

            return Ret;
        }
    }
}
