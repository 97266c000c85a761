using System;
using Alphaleonis.Win32.Filesystem;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Melratra
{
    /// <summary>
    /// A folder row in the file lists, the counterpart of FileData.
    /// </summary>
    public class FolderData : INotifyPropertyChanged
    {
        #region Default properties

        public bool ScheduledRemove = false;
        FileSystemInfo fsi;

        /// <summary>
        /// Gets the object type.
        /// </summary>
        /// <value>
        /// The type of the object: 0 for folders (FileData returns 1).
        /// </value>
        public int ObjectType
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return 0;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FolderData"/> class.
        /// </summary>
        /// <param name="f">The folder (a DirectoryInfo or a directory entry of a listing).</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public FolderData(FileSystemInfo f)
        {
            fsi = f;
        }

        /// <summary>
        /// Checks if the folder still exists
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool bExists()
        {
            // Asks the disk again, since the info object caches what it read first.
            try
            {
                if (Directory.Exists(fsi.FullName))
                    return true;
            }
            catch { }

            ScheduledRemove = true;
            return false;
        }

        /// <summary>
        /// Gets or sets the file system information object.
        /// </summary>
        /// <value>
        /// The file system information object.
        /// </value>
        public FileSystemInfo FSI
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return fsi; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { fsi = value; }
        }

        #endregion

        #region Public properties

        /// <summary>
        /// Gets the full path of the folder.
        /// </summary>
        /// <value>
        /// The full path of the folder.
        /// </value>
        public string FullPath
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return this.fsi.FullName; }
        }

        /// <summary>
        /// Gets the full path to the parent of the folder.
        /// </summary>
        /// <value>
        /// The full path to the parent of the folder.
        /// </value>
        public string ParentPath
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                try
                {
                    return Alphaleonis.Win32.Filesystem.Path.GetDirectoryName(fsi.FullName);
                }
                catch
                {
                    return cHelperFiles.ExtractDir(fsi.FullName);
                }
            }
        }

        /// <summary>
        /// Gets the name of the folder.
        /// </summary>
        /// <value>
        /// The name of the folder (the drive, e.g. "C:\", for a root).
        /// </value>
        public string FolderName
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                try
                {
                    return fsi.Name;
                }
                catch
                {
                    return cHelperFiles.ExtractFilename(fsi.FullName);
                }
            }
        }

        /// <summary>
        /// Forces the update of the folder name. Used when a folder is renamed.
        /// </summary>
        /// <param name="newFullPath">The new full path.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void FolderNameUpdate(string newFullPath)
        {
            fsi = new Alphaleonis.Win32.Filesystem.DirectoryInfo(newFullPath);
            OnPropertyChanged("FolderName");
            OnPropertyChanged("FullPath");
            OnPropertyChanged("ParentPath");
        }

        /// <summary>
        /// Gets the size. Folders are not measured, so this is always the default for folders.
        /// </summary>
        /// <value>
        /// 0.001, the size FileData reports for folders
        /// </value>
        public double FileSize
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return 0.001; // default for folders
            }
        }

        string folderType = "default";
        /// <summary>
        /// Gets or sets the type of the folder: "default" or "reparse" (junctions and links).
        /// </summary>
        /// <value>
        /// The type of the folder.
        /// </value>
        public string FolderType
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return folderType;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                if (folderType == value)
                    return;

                folderType = value;
                OnPropertyChanged("FolderType");
            }
        }

        /// <summary>
        /// Gets the folder date.
        /// </summary>
        /// <value>
        /// The folder date.
        /// </value>
        public DateTime FileDate
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                try
                {
                    // Like FileData, write times before 1901 and failed reads give the current
                    // time.
                    if (fsi.LastWriteTime.Year < 1901)
                        return System.DateTime.Now;
                    else
                        return fsi.LastWriteTime;
                }
                catch
                {
                    return System.DateTime.Now;
                }
            }
        }

        /// <summary>
        /// Forces the updates of the date. Used when the date of the folder been changed.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void FileDateUpdate()
        {
            try
            {
                // Rebuilt so the write time is read again.
                fsi = new Alphaleonis.Win32.Filesystem.DirectoryInfo(fsi.FullName);
                OnPropertyChanged("FileDate");
            }
            catch { }
        }

        bool showPath = false;
        /// <summary>
        /// Gets whether the folder path should be displayed (lists other than the browser).
        /// </summary>
        public bool ShowPath
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return showPath;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                if (showPath == value)
                    return;

                showPath = value;
                OnPropertyChanged("ShowPath");
            }
        }

        #endregion

        #region INotifyPropertyChanged

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Called when property changed.
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
