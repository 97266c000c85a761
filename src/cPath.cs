/*
 * Keeps a named, observable list of PathData entries and stores it in the application settings as
 * one string. The list name picks the settings property that LoadList reads and SaveList writes.
 * Entries are joined with '|', and the "Favorites" list writes each one as path<project>alias so
 * project and alias survive a reload. AddPath moves a path to the front without duplicates and
 * trims "RecentPaths" to the configured maximum; with autosave on, RemoveEntry, AddPath and
 * ClearList write the list back at once. When SettingsSaveLocal is set, loading leaves the list
 * empty and saving writes nothing.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;

namespace Melratra
{
    public class cPath
    {




        /// <summary>
        /// Exposed both as a public field and through PathCollection, which return the same
        /// collection, so a bound view sees every Insert and Remove.
        /// </summary>
        public ObservableCollection<PathData> _PathCollection;
        public ObservableCollection<PathData> PathCollection { get { return _PathCollection; } }


        /// <summary>
        /// Starts at -1; LoadList sets it for "RecentPaths", and AddPath re-reads it from
        /// HistoryPathsMax before trimming.
        /// </summary>
        int pathLimit; //If path limit supplied, remember it for use in further AddPathToList calls
        bool autosave;
        string listname;



        public void SetPathLimit(int lim) //Loading a list and you want to trim it, then supply a max parameter
        {
            this.pathLimit = lim;
        }

        public void RenameList(string oldname, string newname)
        {

            // Only the Project of matching entries changes. The list is not saved here, so a later
            // SaveList or autosaving call persists the rename.
            foreach (PathData item in _PathCollection)
            {
                if (item.Project == oldname)
                    item.Project = newname;
            }


        }

        public void SaveList()
        {

            int count = _PathCollection.Count();
            List<string> paths = new List<string>();

            // Only Favorites keep project and alias, as in "C:\Data<Work>Docs". Other lists store
            // the bare path, and LoadList gives such rows the "Default" project.
            if (this.listname == "Favorites")
            {
                foreach (PathData path in _PathCollection)
                {
                    PathData mypath = path;
                    paths.Add(mypath.FullPath + "<" + mypath.Project + ">" + mypath.Alias);
                    if (mypath.Alias != "") mypath.Alias = mypath.Alias;
                }
            }
            else
            {
                foreach (PathData path in _PathCollection)
                {
                    PathData mypath = path;
                    paths.Add(mypath.FullPath);
                }

            }

            // Entries are collected first, but nothing is written to the settings when
            // SettingsSaveLocal is set.
            if (Properties.Settings.Default.SettingsSaveLocal)
            {
                return;

            }

            string mylist = string.Join("|", paths.ToArray());

            // A list name not covered here leaves every list property unchanged, though Save still
            // runs below.
            switch (listname)
            {
                case "RecentPaths":
                    Properties.Settings.Default.ListRecentPaths = mylist;
                    break;
                case "RecentDestinations":
                    Properties.Settings.Default.ListRecentDestinations = mylist;
                    break;
                case "PreviousTabs1":
                    Properties.Settings.Default.ListPreviousTabs1 = mylist;
                    break;
                case "PreviousTabs2":
                    Properties.Settings.Default.ListPreviousTabs2 = mylist;
                    break;
                case "Favorites":
                    Properties.Settings.Default.ListFavorites = mylist;
                    break;
            }

            try
            {
                Properties.Settings.Default.Save();
            }
            catch (Exception)
            {
                // A failed save is reported to the user and not rethrown, so the in-memory list
                // stays as it is.
                MessageBox.Show("Could not save settings. Is there enough disk space?");
            }


        }


        public cPath(string ln, bool autos)
        {
            this._PathCollection = new ObservableCollection<PathData>();
            this.pathLimit = -1;
            this.autosave = false; //Default off
            this.listname = "";

            this.listname = ln;
            this.autosave = autos;
            // An empty name gives a list that is never loaded, and its SaveList changes no list
            // property.
            if (ln != "")
                LoadList();
        }



        ////Project and Alias strings separated by "<>"
        public bool LoadList()
        {
            // Cleared before the SettingsSaveLocal check, so a false return still leaves the list
            // empty.
            _PathCollection.Clear();

            if (Properties.Settings.Default.SettingsSaveLocal)
            {
                return false;

            }

            List<string> items = new List<string>();

            switch (listname)
            {
                case "RecentPaths":
                    items = Properties.Settings.Default.ListRecentPaths.Split('|').ToList();
                    // Only "RecentPaths" records a limit here. The loaded entries are not trimmed
                    // now; AddPath trims on the next insert.
                    this.SetPathLimit(Properties.Settings.Default.HistoryPathsMax);
                    break;
                case "RecentDestinations":
                    items = Properties.Settings.Default.ListRecentDestinations.Split('|').ToList();
                    break;
                case "PreviousTabs1":
                    items = Properties.Settings.Default.ListPreviousTabs1.Split('|').ToList();
                    break;
                case "PreviousTabs2":
                    items = Properties.Settings.Default.ListPreviousTabs2.Split('|').ToList();
                    break;
                case "Favorites":
                    items = Properties.Settings.Default.ListFavorites.Split('|').ToList();
                    break;
            }

            // Blank pieces, such as the single empty piece from an empty setting string, are
            // dropped so they create no entries.
            items.RemoveAll(string.IsNullOrWhiteSpace);

            foreach (string item in items)
            {
                // Each piece may hold several rows separated by Environment.NewLine, and each row
                // becomes its own entry.
                string[] rows = item.Split(new string[] { Environment.NewLine }, StringSplitOptions.None);

                foreach (string row in rows)
                {
                    if (row.IndexOf("<") == -1)
                    {
                        PathData path;
                        // Rows from the PreviousTabs lists become tab entries with their own
                        // navigation history; other rows get none.
                        if (listname.Contains("PreviousTabs"))
                            path = new PathData(row, true);
                        else
                            path = new PathData(row, false);
                        _PathCollection.Add(path);
                    }
                    else
                    {
                            // For "C:\Data<Work>Docs" the path is the text before '<' ("C:\Data"),
                            // the project is the second piece of a split on '<' and '>' ("Work"),
                            // and the alias is everything after the first '>' ("Docs").
                            string mypath = row.Substring(0, row.IndexOf("<"));
                            string myproj = row.Split('<', '>')[1]; ;
                            string myalias = row.Substring(row.IndexOf(">") + 1);
                            PathData path = new PathData(mypath, myproj, myalias);
                            _PathCollection.Add(path);
                    }
                }
            }

            return true;
        }



        public void RemoveEntry(PathData item)
        { 
            _PathCollection.Remove(item);
            // Saved only with autosave; otherwise the removal stays in memory until SaveList is
            // called.
            if (autosave == true) SaveList();
        }

        public void AddPath(string mypath, string project="")
        {
            // The path is checked by cHelperFiles.IsPathValidAndReport, and the call returns with
            // no change when that gives false.
            if (!cHelperFiles.IsPathValidAndReport(mypath))
                return;
            if (string.IsNullOrWhiteSpace(mypath)) return;

            // An existing entry with the same path ignoring case, the same project and no alias is
            // removed, so the new entry replaces it at index 0. Aliased entries are never treated
            // as duplicates.
            PathData match = _PathCollection.FirstOrDefault(i => i.FullPath.ToLower() == mypath.ToLower() && i.Project == project && string.IsNullOrWhiteSpace(i.Alias));
            if (match != null)
                _PathCollection.Remove(match);
            _PathCollection.Insert(0, new PathData(mypath, project, ""));

            if (listname == "RecentPaths")
            {
                pathLimit = Properties.Settings.Default.HistoryPathsMax;
                // The oldest entries sit at the end, so removing at index pathLimit drops them;
                // with a limit of 10 and 11 entries, the entry at index 10 goes.
                if (_PathCollection.Count > pathLimit)
                    _PathCollection.RemoveAt(pathLimit);

                if (pathLimit < this.PathCollection.Count)
                {

                    // Repeats until the list fits, for when it exceeds the limit by more than one,
                    // such as after the maximum setting was lowered.
                    while (this.PathCollection.Count > pathLimit)
                        this.PathCollection.RemoveAt(pathLimit);
                }
            }

            if (autosave == true) SaveList();

        }

        public void ClearList()
        {
            _PathCollection.Clear();
            // With autosave on, the empty list is written back, which clears the stored setting
            // for this list name.
            if (autosave == true) SaveList();
        }

    }
}
