/*
 * Models one folder entry in a path list: its full path, an optional project and alias, a display
 * string, and an icon loaded in the background. Changing the path or alias raises PropertyChanged
 * for DisplayPath, and a finished icon load raises it for Icon, so a bound view refreshes. Entries
 * created as tabs also carry a cPathHistory that records each new FullPath for back and forward
 * navigation.
 */
using Melratra;
using System.Threading.Tasks;
using System.ComponentModel;
using System.Windows.Media;
using System.IO;

namespace Melratra
{
    public class PathData : INotifyPropertyChanged
    {


        /// <summary>
        /// Null unless PathHistoryInit ran; the FullPath setter and GetPrevious/GetNext check for
        /// null before using it.
        /// </summary>
        public cPathHistory PathHistory;

        private string fullPath;
        private string project;
        private string alias;
        private string displayPath;
        private bool iconLoading;
        private ImageSource icon;

        public void PathHistoryInit()
        {
            this.PathHistory = new cPathHistory();
            // The current path is stored explicitly because the FullPath setter records paths only
            // once PathHistory exists.
            this.PathHistory.PathStore(this.fullPath);
        }

        public string GetPrevious()
        {
            // Without history the current path is returned, so back and forward change nothing for
            // non-tab entries.
            if (this.PathHistory == null) return this.fullPath;
            return PathHistory.PathGetPrevious();
        }

        public string GetNext()
        {
            if (this.PathHistory == null) return this.fullPath;
            return PathHistory.PathGetNext();
        }

        public string FullPath
        {
            get
            {
                return this.fullPath;
            }
            set
            {
                this.fullPath = value;
                if (this.PathHistory != null) this.PathHistory.PathStore(this.fullPath);
                // Only DisplayPath is announced, because it follows the path whenever no alias is
                // set.
                this.OnPropertyChanged("DisplayPath");
            }
        }

        public PathData(string fullPath, bool isTab = false)
        {
            project = "";
            alias = "";
            iconLoading = false;
            icon = null;

            // Assigned through the property while PathHistory is still null, so the path is not
            // recorded twice when PathHistoryInit stores it. Project is then set to "Default" for
            // this constructor.
            this.FullPath = fullPath;
            this.project = "Default";
            if (isTab == true)
                PathHistoryInit();
        }

        public PathData(string fullPath, string proj, string _alias = "")
        {
            project = "";
            this.alias = "";
            iconLoading = false;
            icon = null;

            this.FullPath = fullPath;
            this.Project = proj;
            // The field is written directly, so no DisplayPath change is raised; during
            // construction no handler can be attached yet.
            this.alias = _alias;
        }



        public string Project
        {
            get
            {
                return project;
            }
            set
            {
                project = value;
            }
        }

        public string Foldername
        {
            get
            {
                // A path ending in a separator, such as the drive root "C:\", has an empty file
                // name, so the whole path is returned instead; "C:\Data\Work" gives "Work".
                string myfoldername = Alphaleonis.Win32.Filesystem.Path.GetFileName(fullPath);
                if (string.IsNullOrWhiteSpace(myfoldername))
                    return fullPath;
                else
                    return Alphaleonis.Win32.Filesystem.Path.GetFileName(fullPath);
            }
        }

        public string Alias
        {
            get
            {
                return alias;
            }
            set
            {
                alias = value;
                OnPropertyChanged("DisplayPath");
            }
        }

        public string DisplayPath
        {
            get
            {
                // An alias "Docs" is shown as "[Docs]" in place of the path.
                if (string.IsNullOrWhiteSpace(alias))
                    return FullPath;
                else
                    return "[" + alias + "]";
            }
        }

        public ImageSource Icon
        {
            get
            {

                // The default folder icon is returned at once and a background load starts unless
                // one is already running. If that load yields null, the default stays and the next
                // read starts another attempt.
                if (icon == null || icon == MainWindow.FolderIconDefault)
                {
                    icon = MainWindow.FolderIconDefault;
                    if (iconLoading == false) ExtractFolderIcon();
                }

                return icon;
            }
            set
            {
                if (icon != value)
                {
                    icon = value;
                    OnPropertyChanged("Icon");
                }
            }
        }

        private void ExtractFolderIcon()
        {

            // Set before the task starts so repeated Icon reads during the load do not queue
            // duplicate extractions; cleared when the task ends.
            iconLoading = true;
            Task.Factory.StartNew(() =>
            {
                cIcon2 IconClass = new cIcon2();
                ImageSource myIcon = IconClass.GetFolderIcon(this.FullPath, true);
                if (myIcon != null)
                {
                    // Goes through the setter so PropertyChanged("Icon") fires and the view swaps
                    // the default for the loaded icon.
                    this.Icon = myIcon;
                }
                iconLoading = false;
            }, System.Threading.CancellationToken.None, TaskCreationOptions.None, FactorySTA.MyStaIcon);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }


    }
}
