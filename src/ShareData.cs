/*
 * Holds one folder entry for display, with change notifications for its name and icon. The icon is
 * loaded lazily: the first read of Icon returns the default folder icon and starts a background
 * task that asks cIcon2 for the shell icon. When that task stores the result through the Icon
 * setter, listeners are told to read the icon again.
 */
using System.Threading.Tasks;
using Alphaleonis.Win32.Filesystem;
using System.ComponentModel;
using System.Windows.Interop;
using System.Windows;
using System.Windows.Media;

namespace Melratra
{
    public class ShareData : INotifyPropertyChanged
    {
        private string folderName;
        private string folderFullPath;

        public string FolderName
        {
            get
            {
                return folderName;
            }
            set
            {
                if (folderName != value)
                {
                    folderName = value;
                    OnPropertyChanged("FolderName");
                }
            }
        }

        /// <summary>
        /// Unlike FolderName, setting this raises no PropertyChanged event.
        /// </summary>
        public string FolderFullPath
        {
            get
            {
                return folderFullPath;
            }
            set
            {
                folderFullPath = value;
            }
        }

        public ShareData(string folderName, string folderFullPath)
        {
            iconLoading = false;
            icon = null;
            FolderName = folderName;
            FolderFullPath = folderFullPath;
        }

        /// <summary>
        /// Keeps the parent directory and swaps in the current folder name, e.g. C:\a\old with
        /// FolderName new becomes C:\a\new. Changing FolderName does not update the path by itself,
        /// so this must run for the two to match.
        /// </summary>
        public void UpdateFullPath()
        {
            string directoryName = Path.GetDirectoryName(folderFullPath);
            folderFullPath = Path.Combine(directoryName, folderName);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        bool iconLoading;
        ImageSource icon;

        public ImageSource Icon
        {
            get 
            {
                if (icon != null)
                    return icon;
                else
                {
                    icon = MainWindow.FolderIconDefault;
                    if(!iconLoading)
                        ExtractFolderIcon();
                    return icon;
                }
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
            // The flag is set before the task is queued, so reads of Icon while the task runs do
            // not start a second extraction; the task runs on the FactorySTA.MyStaIcon scheduler.
            iconLoading = true;
            Task.Factory.StartNew(() =>
            {

                cIcon2 ico = new cIcon2();
                // This call resolves to the two-parameter GetFolderIcon overload, so true asks for
                // overlays on a small folder icon.
                ImageSource  imgsrc = ico.GetFolderIcon(FolderFullPath, true);
                if (imgsrc != null)
                {
                    Icon = imgsrc;
                }

                iconLoading = false;

            }, System.Threading.CancellationToken.None, TaskCreationOptions.None,
            FactorySTA.MyStaIcon);
        }
    }
}
