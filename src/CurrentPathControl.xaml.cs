/*
 * Shows a path as a row of clickable folder crumbs, one for each level from the drive down.
 * Setting mPath runs OnPathChanged, which rebuilds FolderCollection through SplitPath. The list
 * box shows that collection, and clicking a folder crumb writes its full path back to mPath, which
 * rebuilds the row again.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace Melratra
{
    /// <summary>
    /// Interaction logic for CurrentPathControl.xaml
    /// </summary>
    public partial class CurrentPathControl : UserControl
    {
      
        ObservableCollection<FolderData> FolderCollection = new ObservableCollection<FolderData>();
        public CurrentPathControl()
        {
            InitializeComponent();
            // The collection is observable, so the Clear and Add calls in SplitPath update the
            // list box directly.
            LB.SetBinding(ListBox.ItemsSourceProperty,new Binding() { Source = FolderCollection });
        }

        public void SplitPath()
        {
            List<string> eachFolder = mPath.Split(new char[] { System.IO.Path.DirectorySeparatorChar }, StringSplitOptions.RemoveEmptyEntries).ToList();
            // A path with no segments returns before the clear, so the previous crumbs stay shown.
            if (eachFolder.Count == 0) return;
            // Splitting drops the separator after the drive, so it is added back. For example,
            // C:\Data\Logs gives the segments C:, Data and Logs, which build the paths C:\,
            // C:\Data and C:\Data\Logs, one crumb each.
            eachFolder[0] = eachFolder[0] + @"\";
            string cumPath = "";
            FolderCollection.Clear();
            foreach (string s in eachFolder)
            {
                cumPath = Alphaleonis.Win32.Filesystem.Path.Combine(cumPath, s);
                FolderCollection.Add(new FolderData(new Alphaleonis.Win32.Filesystem.DirectoryInfo(cumPath)));
            }
        }

        private static void OnPathChanged(DependencyObject o, DependencyPropertyChangedEventArgs args)
        {
            
            CurrentPathControl c = (CurrentPathControl)o;
            c.SplitPath();
        }


        // currenty path text - string
        public string mPath
        {
            get { return (string)GetValue(mPathProperty); }
            set { SetValue(mPathProperty, value); }
        }

        /// <summary>
        /// WPF calls OnPathChanged only when the value really changes, so clicking a crumb whose
        /// path equals mPath leaves the row as it is.
        /// </summary>
        public static readonly DependencyProperty mPathProperty =
DependencyProperty.Register("mPath", typeof(string), typeof(CurrentPathControl),
new PropertyMetadata(OnPathChanged));


        private void LB_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var ctrl = sender as ListBox;
            // Finds the ListBoxItem that holds the clicked element; clicks on empty space give
            // null and are ignored.
            var questionsItem = ItemsControl.ContainerFromElement(ctrl, e.OriginalSource as DependencyObject) as ListBoxItem;

            if (questionsItem != null)
            {

                object content = questionsItem.Content;

                if (content is FileData)
                {
                    e.Handled = false;
                }
                else if (content is FolderData)
                {
                    FolderData current = (FolderData)questionsItem.Content;
                    this.mPath = current.FullPath;
                }
            }
        }
    }
}
