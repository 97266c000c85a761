/*
 * Keeps a list of folder tabs in the list box LB, backed by a cPath whose path collection is built
 * from the control's Tag when it loads. The dependency property mPath1 carries the current folder
 * in its first item. Clicks, arrow keys and tab closing set it from the selected tab, and every
 * change except the (empty, empty) tuple runs UpdateSelectedTab, which writes the path back into
 * the selected tab or creates the first tab. AddTab, UpdateSelectedTab, GetFromHistory and Save
 * return early while Tabs is still null, that is before Loaded has run.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Melratra
{
    public partial class TabListControl : UserControl
    {
        /// <summary>
        /// Null until the Loaded handler creates it.
        /// </summary>
        private cPath Tabs;

        /// <summary>
        /// Any change runs OnPath1Changed, so every write to mPath1 also updates the selected tab's
        /// path.
        /// </summary>
        public static readonly DependencyProperty mPath1Property =
                                   DependencyProperty.Register("mPath1",
                                   typeof(System.Tuple<string, string>),
                                   typeof(TabListControl),
                                   new PropertyMetadata(new PropertyChangedCallback(OnPath1Changed)));

        public TabListControl()
        {
            InitializeComponent();
        }

        private void LB_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            PathData item = (PathData)LB.SelectedItem;
            if (item == null) return;
            string xPath=item.FullPath;
            // Publishing the clicked tab's path makes the change callback write that same path
            // back into the selected tab, so the view switches folder without altering the tab.
            mPath1 = new System.Tuple<string, string>(xPath, "");

            // Shown only while the setting is still on, there are at least two tabs and LayoutMode
            // is not 0; clearing the setting afterwards stops this handler from showing it again.
            if (Properties.Settings.Default.TipTabDoubleclick && LB.Items.Count > 1 && Properties.Settings.Default.LayoutMode != 0)
            { 
                MyEventAggregator.TwoMessages(true, (string)Application.Current.FindResource("MSG_T_TipTabDoubleclick"), ""); 
                Properties.Settings.Default.TipTabDoubleclick = false;
            }
        }

        public System.Tuple<string, string> mPath1
        {
            get
            {
                return (System.Tuple<string, string>)GetValue(mPath1Property);
            }
            set
            {
                SetValue(mPath1Property, value);
            }
        }

        public void UpdateSelectedTab()
        {
            if (Tabs == null) return;
            PathData item = (PathData)LB.SelectedItem;
            // With a tab selected, the new path overwrites that tab's FullPath, so navigating
            // changes the current tab instead of adding one.
            if (item == null)
            { 
                //we have to update current tab and there is no tab. create first tab
                PathData p = new PathData(mPath1.Item1, true);
                Tabs._PathCollection.Insert(0, p);
                LB.SelectedIndex=0;
                return;
            }
            else item.FullPath = mPath1.Item1;
        }
        /// <summary>
        /// Steps through the selected tab's own history: a negative n goes back, zero or positive
        /// goes forward; with no tabs or no selection the current path is returned unchanged.
        /// </summary>
        public string GetFromHistory(int n)
        {
            if (Tabs == null) return mPath1.Item1;
            PathData item = (PathData)LB.SelectedItem;
            if (item != null)
            {
                if (n < 0) return item.GetPrevious();
                else return item.GetNext();
            }
            else return mPath1.Item1;
        }

        /// <summary>
        /// Appends the current folder as a new last tab and selects it; mPath1 keeps its value
        /// because the new tab already holds that path.
        /// </summary>
        public void AddTab()
        {
            if (Tabs == null) return;
            PathData p = new PathData(mPath1.Item1, true);
            Tabs._PathCollection.Insert(Tabs._PathCollection.Count, p);
            LB.UpdateLayout();
            LB.SelectedIndex = Tabs._PathCollection.Count-1;
        }
        public void AddTab(string newpath, bool shouldOpen)
        {
            if (Tabs == null) return;
            // Paths that are not existing directories are ignored, so no tab is added.
            if (!Alphaleonis.Win32.Filesystem.Directory.Exists(newpath)) return;
            PathData p = new PathData(newpath, true);
            Tabs._PathCollection.Insert(Tabs._PathCollection.Count, p);
            // Without shouldOpen the tab is only appended, and the selection and current path stay
            // as they were.
            if (shouldOpen)
            {
                LB.UpdateLayout();
                LB.SelectedIndex = Tabs._PathCollection.Count - 1;
                mPath1 = new System.Tuple<string, string>(newpath, "");
            }
        }

        private void LB_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Middle-clicking a tab closes it, unless it is the only tab.
            if (e.ChangedButton == MouseButton.Middle && e.ButtonState == MouseButtonState.Pressed)
            {
                if (LB.Items.Count == 1) return;
                // Maps the clicked visual to its ListBoxItem; a click on empty list space gives
                // null and is ignored.
                var item = ItemsControl.ContainerFromElement((ListBox)sender, e.OriginalSource as DependencyObject) as ListBoxItem;
                if (item == null) return;
                var itemContent = item.Content;
                if (itemContent is PathData)
                {
                    // Index and selection state are captured before removal, so SelectOneTab can
                    // pick the tab that slides into this index, or the new last one.
                    var index = LB.ItemContainerGenerator.IndexFromContainer(item);
                    bool wasSelected = item.IsSelected;
                    Tabs.PathCollection.Remove(itemContent as PathData);
                    // Only closing the shown tab moves the view to a neighbour, as the close button does.
                    if (wasSelected) SelectOneTab(index);
                }
            }
        }


        /// <summary>
        /// Closes the selected tab unless nothing is selected or it is the last tab, then selects
        /// its neighbour as middle-click closing does.
        /// </summary>
        public void RemoveSelectedTab()
        {
            int selectedid = LB.SelectedIndex;
            if (selectedid == -1) return;
            if (LB.Items.Count == 1) return;
            Tabs.PathCollection.RemoveAt(selectedid);
            SelectOneTab(selectedid);
        }

        public void SelectedNextTab()
        {
            int selectedid = LB.SelectedIndex;
            if (selectedid == -1) return;
            if (LB.Items.Count == 1) return;
            int nextitem = selectedid + 1;
            // Wraps past the end: with 3 tabs and index 2 selected, 3 is out of range and index 0
            // is chosen.
            if (nextitem >= LB.Items.Count) nextitem = 0;
               SelectOneTab(nextitem);
        }

        public void SelectedPreviousTab()
        {
            int selectedid = LB.SelectedIndex;
            if (selectedid == -1) return;
            if (LB.Items.Count == 1) return;
            int nextitem = selectedid - 1;
            // Wraps before the start: from index 0 the last tab is chosen.
            if (nextitem < 0) nextitem = LB.Items.Count - 1 ;
            SelectOneTab(nextitem);
        }

        private void BtnDelPath(object sender, System.Windows.RoutedEventArgs e)
        {
            Button bu = (Button)sender;
            // Only a button whose DataContext is exactly PathData closes a tab, and the last
            // remaining tab is never closed.
            if (bu.DataContext.GetType() != typeof(PathData)) return;
            PathData dataContext = (PathData)bu.DataContext;
            if (dataContext == null) return;
            if (LB.Items.Count == 1) return;
            // The enclosing ListBoxItem tells whether the closed tab is the one shown; closing an
            // unselected tab leaves the selection and mPath1 alone.
            ListBoxItem item = cHelper.FindAnchestor<ListBoxItem>((DependencyObject)e.OriginalSource);
            int selectedTabID = -1;
            if (item.IsSelected) selectedTabID= LB.SelectedIndex ;
            Tabs.RemoveEntry(dataContext);
            if (selectedTabID != -1) SelectOneTab(selectedTabID);
        }

        /// <summary>
        /// Selects the given index, or the last tab when the index is past the end, then publishes
        /// that tab's path. Example: with 2 tabs left, nearWhichTab 2 selects index 1. An empty
        /// list changes nothing.
        /// </summary>
        private void SelectOneTab(int nearWhichTab)
        {
            if (LB.Items.Count > nearWhichTab) LB.SelectedIndex =nearWhichTab;
            else if (LB.Items.Count > 0) LB.SelectedIndex = LB.Items.Count - 1;
            else return;
            mPath1 = new System.Tuple<string, string>((LB.SelectedItem as PathData).FullPath, "");
        }

        private static void OnPath1Changed(DependencyObject o, DependencyPropertyChangedEventArgs args)
        {
            // Tuple equality compares by value, so any (empty, empty) tuple is skipped and never
            // creates or overwrites a tab.
            if(args.NewValue.Equals(new System.Tuple<string, string>(string.Empty, string.Empty))) return;
            TabListControl _this =(TabListControl)o;
            _this.UpdateSelectedTab();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The Tag's string is handed to cPath as it stands, and the list binds to the
            // resulting collection.
            Tabs = new cPath(Tag.ToString(),true);
            LB.DataContext = Tabs._PathCollection;
            LB.AllowDrop = true;
            LB.UpdateLayout();
            // Selects the first tab whose path equals the current folder; a match without a
            // generated container is skipped and the search goes on.
            foreach (var j in LB.Items)
            {
                PathData pLV1 = j as PathData;
                if (pLV1.FullPath == mPath1.Item1)
                {
                    ListBoxItem itemBox = (ListBoxItem)LB.ItemContainerGenerator.ContainerFromItem(j);
                    if (itemBox == null)
                    {
                        continue;
                    }
                    itemBox.IsSelected = true;
                    break;
                }
            }
        }

        private void LB_KeyUp(object sender, KeyEventArgs e)
        {
            // Only arrow keys publish the newly selected tab's path; other keys leave mPath1
            // alone.
            if (e.Key == Key.Up || e.Key == Key.Down)
            {
                object item = LB.SelectedItem;
                if (item == null) return;
                mPath1 = new System.Tuple<string, string>(((PathData)item).FullPath, "");
            }
        }    
        /// <summary>
        /// Persists the tab list through cPath.SaveList; before Loaded there is nothing to save.
        /// </summary>
        public void Save()
        {
            if (Tabs == null) return;
            Tabs.SaveList();
            return;
        }

    }
}
