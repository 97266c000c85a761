using Alphaleonis.Win32.Filesystem;
using FileInfo = Alphaleonis.Win32.Filesystem.FileInfo;
using Path = Alphaleonis.Win32.Filesystem.Path;

using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Versioning;
using System.Windows;
using System.Collections.Concurrent;
using System.Windows.Controls;

namespace Melratra
{
    /// <summary>
    /// A single file the user requested to modify in one way or other (copy/move or rename)
    /// </summary>
    public class cListEntry : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Notify GUI that some property has changed
        /// </summary>
        /// <param name="propertyName">Name of the changed property</param>
        public void OnPropertyChanged(string propertyName)
        {
            // The handler is copied to a local first so a subscriber removed on another thread
            // between the null check and the call cannot leave a null delegate to invoke.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Target folder to move the file to
        /// </summary>
        private string folderTo = null;

        /// <summary>
        /// New name of the file
        /// </summary>
        private string fileName;

        /// <summary>
        /// Logic operation to perform on this file move
        /// </summary>
        private string operation;

        #region start properties

        /// <summary>
        /// Filesystem object that represents file to move
        /// </summary>
        private FileSystemInfo fsi;

        /// <summary>
        /// Message whether the operation succeeded
        /// Shown to user
        /// </summary>
        private string _Message;

        /// <summary>
        /// operation okay = ok, error = error, "" = skipped
        /// Shown to user
        /// </summary>
        public string _isOK;

        /// <summary>
        /// Final combined path.
        /// </summary>
        private string fullNameFinal = string.Empty;

        #endregion start properties

        /// <summary>
        /// File size
        /// </summary>
        private long fileSize = 0;

        /// <summary>
        /// Files within this folder / or 1 is file
        /// </summary>
        private int filesTotal = 0;

        /// <summary>
        /// Files we have already processed
        /// </summary>
        private int filesFinished = 0;

        /// <summary>
        /// Bytes transfered for this task so far
        /// </summary>
        private long bytesTransfered = 0;

        /// <summary>
        /// Ready for execution = queued task
        /// </summary>
        private bool isReady = false;

        /// <summary>
        /// If task has been started task items will be locked from modifications
        /// </summary>
        private bool isLocked = false;

        /// <summary>
        /// Index in which the main listening control put this item
        /// </summary>
        private int taskID = 0;

        private string scriptToRun;

        /// <summary>
        /// Script to run with the operation
        /// </summary>
        public string ScriptToRun { get => scriptToRun; set => scriptToRun = value; }

        /// <summary>
        /// last write time
        /// </summary>
        public DateTime dateTime
        {
            get
            {
                // Each read builds a new FileInfo and queries the disk, so the value follows the
                // current path held in fsi rather than a cached time.
                FileInfo info = new FileInfo(FullPath);
                return info.LastWriteTime;
            }
        }

        public FileSystemInfo FSI
        {
            get
            {
                return fsi;
            }

            set
            {
                // Only the derived names are announced; there is no notification named "FSI", so
                // bindings to the raw object itself are not refreshed.
                if (fsi != value)
                {
                    fsi = value;
                    OnPropertyChanged("FileName");
                    OnPropertyChanged("FullPath");
                }
            }
        }

        public string Message
        {
            get
            {
                return _Message;
            }

            set
            {
                if (_Message != value)
                {
                    _Message = value;
                    OnPropertyChanged("Message");
                }
            }
        }

        public string IsOK
        {
            get
            {
                return _isOK;
            }

            set
            {
                if (_isOK != value)
                {
                    _isOK = value;
                    OnPropertyChanged("IsOK");
                }
            }
        }

        /// <summary>
        /// Original full path
        /// </summary>
        public string FullPath
        {
            get
            {
                // Throws if fsi is null, which can happen after the single-argument constructor
                // swallowed a failure; the same holds for FileName, Extension, FolderFrom and the
                // name parts below.
                return fsi.FullName;
            }
        }

        /// <summary>
        /// Original file name
        /// </summary>
        public string FileName
        {
            get
            {
                return fsi.Name;
            }
        }

        /// <summary>
        /// Original file extension
        /// </summary>
        public string Extension
        {
            get
            {
                return Path.GetExtension(fsi.Name);
            }
        }

        /// <summary>
        /// Original name without extension
        /// </summary>
        public string FileNameWithoutExtension
        {
            get
            {
                return Path.GetFileNameWithoutExtension(fsi.Name);
            }
        }

        /// <summary>
        /// Final path with possibly modified folder and dir name
        /// If FullNameFinal is set, this is given, else combined path generated from the
        /// target folder and file name
        /// </summary>
        public string FullNameFinal
        {
            get
            {
                // The combined path is cached on first read, so later changes to FolderTo or the
                // source name are not reflected until this is set to a blank value again.
                if (string.IsNullOrWhiteSpace(fullNameFinal))
                {
                    // build it up
                    fullNameFinal = Path.Combine(FolderTo, FileName);
                    return fullNameFinal;
                }
                return fullNameFinal;
            }

            set
            {
                if (fullNameFinal != value)
                {
                    fullNameFinal = value;
                }
            }
        }

        /// <summary>
        /// Original folder
        /// </summary>
        public string FolderFrom
        {
            get
            {
                return Path.GetDirectoryName(fsi.FullName);
            }
        }

        /// <summary>
        /// Maybe modified target folder
        /// </summary>
        public string FolderTo
        {
            get
            {
                // An empty or whitespace-only target means "stay in place": the source folder is
                // returned instead.
                if (string.IsNullOrWhiteSpace(folderTo))
                    // default is same as from actually
                    return FolderFrom;

                return folderTo;
            }

            set
            {
                if (folderTo != value)
                {
                    folderTo = value;
                    OnPropertyChanged("FolderTo");
                }
            }
        }

        /// <summary>
        /// Returns true if the target folder name contains no invalid characters
        /// </summary>
        /// <returns></returns>
        public bool IsFolderToValid()
        {
            // Because FolderTo falls back to FolderFrom, this also checks the source folder when
            // no target is set.
            return !cHelperFiles.ContainsInvalidPathCharacters(FolderTo);
        }

        /// <summary>
        /// Returns true if the new file name contains no invalid characters
        /// </summary>
        /// <returns></returns>
        public bool IsFileNameNewValid()
        {
            return !cHelperFiles.ContainsInvalidFilenameCharacters(FileNameNew);
        }

        /// <summary>
        /// Operation, move or copy
        /// </summary>
        public string Operation
        {
            get
            {
                return operation;
            }

            set
            {
                if (operation != value)
                {
                    operation = value;
                    OnPropertyChanged("Operation");
                }
            }
        }

        /// <summary>
        /// Size in bytes
        /// </summary>
        public long FileSize
        {
            get
            {
                return fileSize;
            }
            set
            {
                if (fileSize != value)
                {
                    fileSize = value;
                    // Both the raw size (shown by the Taskmaster grid) and the formatted size are announced.
                    OnPropertyChanged("FileSizeMB");
                    OnPropertyChanged("FileSize");
                }
            }
        }

        /// <summary>
        /// Size in MB as string
        /// </summary>
        public string FileSizeMB
        {
            get
            {
                // Dividing by 1024 * 1024 gives binary megabytes, so 1572864 bytes shows as
                // "1.500"; the ".000" format drops the leading zero, so 524288 bytes shows as
                // ".500".
                return (FileSize / (double)(1024 * 1024)).ToString(".000");
            }
        }

        // Is true when fsi is a file
        public bool IsFile
        {
            get
            {
                try
                {
                    // Any failure reading the entry info, such as a path that no longer exists,
                    // falls through to treating the item as a file.
                    return !fsi.EntryInfo.IsDirectory;
                }
                catch
                {
                    return true; // unknown, treat it as a file
                }
            }
        }

        /// <summary>
        /// Files within this folder / or 1 is file
        /// </summary>
        public int FilesTotal
        {
            get
            {
                return filesTotal;
            }

            set
            {
                filesTotal = value;
            }
        }

        /// <summary>
        /// Files we have already processed
        /// </summary>
        public int FilesFinished
        {
            get
            {
                return filesFinished;
            }

            set
            {
                filesFinished = value;
            }
        }

        /// <summary>
        /// Bytes transfered for this task so far
        /// </summary>
        public long BytesTransfered
        {
            get
            {
                return bytesTransfered;
            }

            set
            {
                bytesTransfered = value;
            }
        }

        /// <summary>
        /// Ready = queued for copy / move
        /// </summary>
        public bool IsReady
        {
            get
            {
                return isReady;
            }

            set
            {
                if (isReady != value)
                {
                    isReady = value;
                    OnPropertyChanged("IsReady");
                }
            }
        }

        /// <summary>
        /// If task has been started task items will be locked from modifications
        /// </summary>
        public bool IsLocked
        {
            get
            {
                return isLocked;
            }

            set
            {
                isLocked = value;
            }
        }

        /// <summary>
        /// Index in which the main listening control put this item
        /// </summary>
        public int TaskID
        {
            get
            {
                return taskID;
            }

            set
            {
                taskID = value;
            }
        }

        /// <summary>
        /// Constructor given a path, target folder and operation
        /// </summary>
        /// <param name="fullpath"></param>
        public cListEntry(string fullpath, string folderTo, string operation, int ID)
        {
            // The source is always wrapped as a FileInfo, even when the path names a folder;
            // IsFile checks the entry info to tell them apart.
            fsi = new FileInfo(fullpath);
            FolderTo = folderTo;
            Operation = operation;
            TaskID = ID;
        }

        /// <summary>
        /// Constructor given file with final path to move or copy to
        /// </summary>
        /// <param name="fullpath"></param>
        public cListEntry(string fullpath, string fullnamefinal, int ID)
        {
            fsi = new FileInfo(fullpath);
            // Writes the field directly, so FolderTo stays unset and this entry's target comes
            // only from the given final path.
            fullNameFinal = fullnamefinal;
            Operation = "move";
            TaskID = ID;
        }

        /// <summary>
        /// Constructor given only file path
        /// </summary>
        public cListEntry(string fullpath)
        {
            // If the path cannot be wrapped, fsi stays null and most name and path properties will
            // throw when read.
            try
            {
                fsi = new FileInfo(fullpath);
            }
            catch (Exception)
            {
                /* do nothing */
            }
        }

        /// <summary>
        /// New name of the file
        /// </summary>
        public string FileNameNew
        {
            get
            {
                return fileNameNew;
            }

            set
            {
                if (fileNameNew != value)
                {
                    fileNameNew = value;
                    OnPropertyChanged("FileNameNew");
                }
            }
        }

        /// <summary>
        /// Full path to target with new file name
        /// </summary>
        public string FullPathNew { get { return Path.Combine(FolderTo, fileNameNew); } }

        /// <summary>
        /// True if target file already exists
        /// </summary>
        public bool FileNameNewExists { get { return File.Exists(FullPathNew); } }

        /// <summary>
        /// File name new
        /// </summary>
        private string fileNameNew = string.Empty;

        /// <summary>
        /// Rename source to target
        /// </summary>
        public void ProcessRename()
        {
            // Same name, same target
            if (FolderFrom == FolderTo && FileName == FileNameNew)
            {
                // Renaming to the identical name in the same folder is reported as an error rather
                // than skipped.
                Message = (string)Application.Current.FindResource("MSG_F_RenameFileErrorSameName");
                IsOK = "false";
                return;
            }

            // Target already exists
            if (FileNameNewExists)
                if (FileName.ToLower() != FileNameNew.ToLower())
                {
                    Message = (string)Application.Current.FindResource("MSG_F_RenameFileErrorExists");
                    IsOK = "false";
                    return;
                }

            // Move the file
            try
            {
                // Ensure target directry exists
                if (!Directory.Exists(FolderTo))
                    Directory.CreateDirectory(FolderTo);

                File.Move(FullPath, FullPathNew, MoveOptions.None);
                Message = (string)Application.Current.FindResource("MSG_T_RenameFileOK");
                // After success the entry points at the new file, so FullPath, FileName and
                // FolderFrom now describe the renamed file and a second call would compare against
                // it.
                FSI = new FileInfo(FullPathNew);
                IsOK = "true";
                return;
            }
            catch (Exception ex)
            {
                // return the error message as string
                string errmsg = ex.Message.ToString().TrimEnd(new char[] { '\r', '\n' });
                IsOK = "false";
                Message = errmsg;
                return;
            }
        }
    } // cListEntry end
}
