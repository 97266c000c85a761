/*
 * Lets the user pick a user.config saved by an earlier version of the application and load its
 * settings. Both the window and the static loader climb from the current per-user config file to a
 * shared ancestor folder. They search it recursively for user.config files and sort them newest
 * first by last write time. The window lists each match as a cSettingsItem, preselects the newest,
 * and Apply passes the chosen path to cHelperFiles.LoadSettingsFromFile. The static method skips
 * the list and loads the newest file directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using AlphaFS = Alphaleonis.Win32.Filesystem;
using System.IO;
using System.Configuration;

namespace Melratra
{
    /// <summary>
    /// Interaction logic for UpgradeSettingsWindow.xaml
    /// </summary>
    public partial class UpgradeSettingsWindow : Window
    {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public UpgradeSettingsWindow()
        {
            InitializeComponent();

            GetPreviuosSettings();
        }

        /// <summary>
        /// Loads the user settings from the latest previous version
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void LoadPreviousSettingsItems()
        {
            string userAppInfo = System.Configuration.ConfigurationManager.OpenExeConfiguration(System.Configuration.ConfigurationUserLevel.PerUserRoamingAndLocal).FilePath;
            string dir = AlphaFS.Path.GetDirectoryName(userAppInfo);
            string dirparent = AlphaFS.Path.GetDirectoryName(dir);
            string dirparent2 = AlphaFS.Path.GetDirectoryName(dirparent);
            // Sorting by LastWriteTime descending puts the most recently saved settings first,
            // including the running version's own file when it exists.
            var files = from vm in AlphaFS.Directory.EnumerateFileSystemEntryInfos<AlphaFS.FileInfo>(dirparent2, "user.config", AlphaFS.DirectoryEnumerationOptions.Recursive)
                        orderby vm.LastWriteTime descending
                        select vm;

            // When no user.config exists anywhere under the folder, nothing is loaded and the
            // current settings stay as they are.
            if (files.Count() == 0)
                return;

            // Index 0 is the newest file by write time.
            cHelperFiles.LoadSettingsFromFile(files.ToList()[0].FullName);
        }


        /// <summary>
        /// Loads all user.config files in sorted order
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void GetPreviuosSettings()
        {
            // Any exception during the search or listing is swallowed, leaving the list with
            // whatever items were added before it.
            try
            {
                string userAppInfo = System.Configuration.ConfigurationManager.OpenExeConfiguration(System.Configuration.ConfigurationUserLevel.PerUserRoamingAndLocal).FilePath;
                string dir = AlphaFS.Path.GetDirectoryName(userAppInfo);
                string dirparent = AlphaFS.Path.GetDirectoryName(dir);
                string dirparent2 = AlphaFS.Path.GetDirectoryName(dirparent);
                var files = from vm in AlphaFS.Directory.EnumerateFileSystemEntryInfos<AlphaFS.FileInfo>(dirparent2, "user.config", AlphaFS.DirectoryEnumerationOptions.Recursive)
                            orderby vm.LastWriteTime descending
                            select vm;

                foreach (var f in files)
                {
                    // Each item keeps the full path for loading and displays the name of the
                    // folder holding the file.
                    var it = new cSettingsItem(f.FullName);
                    LB.Items.Add(it);
                }
                // Preselecting index 0 selects the newest file, so Apply works without the user
                // choosing one.
                if (LB.Items.Count > 0)
                    LB.SelectedIndex = 0;
            }
            catch
            {

            }

          
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void BTNApply_Click(object sender, RoutedEventArgs e)
        {
            // The cast yields null when nothing is selected; the window then stays open and
            // nothing is loaded.
            var it  = ((cSettingsItem)LB.SelectedItem);
            if (it == null)
                return;

            cHelperFiles.LoadSettingsFromFile(it.SettingsPath);

            // Setting DialogResult closes a window opened with ShowDialog and reports true to the
            // caller, only after the settings were loaded.
            DialogResult = true;

 
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void Window_Closing(object sender, EventArgs e)
        {
        }
    }


    /// <summary>
    /// Settings item object
    /// </summary>
    public class cSettingsItem
    {
        private string settingsPath = string.Empty;
        private string settingsName = string.Empty;

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public cSettingsItem(string path)
        {
            SettingsPath = path;
            SettingsName = AlphaFS.Path.GetFileName(AlphaFS.Path.GetDirectoryName(path));
        }

        public string SettingsPath { [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)] get => settingsPath; [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)] set => settingsPath = value; }
        public string SettingsName { [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)] get => settingsName; [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)] set => settingsName = value; }
    }


    /// <summary>
    /// Compares two objects as Version instances using Version.CompareTo, through the non-generic
    /// IComparer interface.
    /// </summary>
    public class VersionComparer : System.Collections.IComparer
    {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        int System.Collections.IComparer.Compare(object x, object y)
        {
            Version tX = x as Version;
            Version tY = y as Version;

            return tX.CompareTo(tY);
        }
    }

}
