using System;
using Alphaleonis.Win32.Filesystem;
using System.Windows.Media;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Collections.Concurrent;

namespace Melratra
{
    public class FileData : INotifyPropertyChanged
    {
        #region Default properties

        public bool ScheduledRemove = false;
        FileSystemInfo fsi;

        /// <summary>
        /// Gets the object type.
        /// </summary>
        /// <value>
        /// The type of the object.
        /// </value>
        public int ObjectType
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return 1;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FileData"/> class.
        /// </summary>
        /// <param name="f">The f.</param>
        public FileData(FileSystemInfo f)
        {
            fsi = f;
        }

        /// <summary>
        /// Checks if the file/folder still exists
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool bExists()
        {
            // A missing entry only gets flagged here; it is removed elsewhere.
            if (!fsi.Exists)
            {
                ScheduledRemove = true;
                return false;
            }

            return true;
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
        /// Gets the full path of the file.
        /// </summary>
        /// <value>
        /// The full path of the file.
        /// </value>
        public string FullPath
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return this.fsi.FullName; }
        }

        /// <summary>
        /// Gets the full path to the parent of the file.
        /// </summary>
        /// <value>
        /// The full path to the parent of the file.
        /// </value>
        public string ParentPath
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                try
                {
                    // If the path is rejected, the directory falls back to
                    // cHelperFiles.ExtractDir.
                    return Alphaleonis.Win32.Filesystem.Path.GetDirectoryName(fsi.FullName);
                }
                catch
                {
                    return cHelperFiles.ExtractDir(fsi.FullName);
                }
            }
        }

        /// <summary>
        /// Gets the name of the file (without file extension)
        /// </summary>
        /// <value>
        /// The name of the file.
        /// </value>
        public string FileName
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                try
                {
                    return Alphaleonis.Win32.Filesystem.Path.GetFileNameWithoutExtension(fsi.Name);
                }
                catch
                {
                    return cHelperFiles.ExtractFilename(fsi.FullName);
                }
            }
        }

        /// <summary>
        /// Forces the update of the file name. Used when a file is renamed.
        /// </summary>
        /// <param name="newname">The new name.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void FileNameUpdate(string newname)
        {
            // A renamed entry is always rebuilt as a FileInfo, even if it was a folder before.
            fsi = new Alphaleonis.Win32.Filesystem.FileInfo(newname);
            OnPropertyChanged("FileName");

            // Clearing the cached type and icon makes the next read work them out again from the
            // new name.
            fileType = null;
            OnPropertyChanged("FileType");
            OnPropertyChanged("FullPath");

            icon = null;
            OnPropertyChanged("Icon");
        }

        /// <summary>
        /// Gets the size of the file in mebibytes (MiB)
        /// </summary>
        /// <value>
        /// The size of the file in MiB
        /// </value>
        public double FileSize
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                try
                {
                    // Divides by 1048576 (1024 squared) for MiB or by 1000000 for MB, so 2097152
                    // bytes shows as 2 MiB or about 2.097 MB.
                    if (Properties.Settings.Default.UseMebibytes)
                        return ((double)fsi.EntryInfo.FileSize / (double)1048576); //as Mebibytes (MiB)
                    else
                        return ((double)fsi.EntryInfo.FileSize / (double)1000000); //as Megabyte (MB)
                }
                catch
                {
                    // Any failure, such as on a folder entry, returns 0.001 instead of throwing.
                    return 0.001; // default for folders
                }
            }
        }

        /// <summary>
        /// Forces the file size update. Used when a file has been modified.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void FileSizeUpdate()
        {
            try
            {
                // The info object is rebuilt so that the size is read from disk again; any
                // exception leaves the old object in place and raises no notice.
                fsi = new Alphaleonis.Win32.Filesystem.FileInfo(fsi.FullName);
                OnPropertyChanged("FileSize");
                OnPropertyChanged("FileSizeHuman");
            }
            catch { }
        }

        /// <summary>
        /// Gets the file size as a human readable string e.g. 10MB
        /// </summary>
        /// <value>
        /// The size of the file file as a readable string.
        /// </value>
        public string FileSizeHuman
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                try
                {
                    return cHelperFiles.FileSizeConverter(fsi.EntryInfo.FileSize);
                }
                catch
                {
                    return "?";
                }
            }
        }

        string fileType;
        /// <summary>
        /// Gets the type of the file. E.g. doc, pdf, png
        /// </summary>
        /// <value>
        /// The type of the file (lower case, can be an empty string for folders)
        /// </value>
        public string FileType
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                // Cached after the first read; FileNameUpdate sets it back to null.
                if (fileType != null)
                    return fileType;

                string s = string.Empty;
                try
                {
                    s = Alphaleonis.Win32.Filesystem.Path.GetExtension(fsi.FullName).ToLower();
                }
                catch { }

                // Drops the leading dot, so ".PDF" becomes "pdf". A path without an extension, or
                // one that throws, caches an empty string.
                int length = s.Length;
                if (length > 0)
                    s = s.Substring(1, length - 1); //remove leading dot

                fileType = s;
                return s;
            }
        }

        /// <summary>
        /// Gets the tooltip of FileType. This defaults to "N/A" when FileType is an empty string.
        /// </summary>
        /// <value>
        /// The type of the file tooltip.
        /// </value>
        public string FileTypeTooltip
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                if (string.IsNullOrWhiteSpace(FileType))
                    return "N/A";
                else
                    return FileType;
            }
        }

        /// <summary>
        /// Gets the file date.
        /// </summary>
        /// <value>
        /// The file date.
        /// </value>
        public DateTime FileDate
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                try
                {
                    // Write times before 1901 are shown as the current time, as is any read that
                    // throws.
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
        /// Gets the file date date as a human readable string.
        /// </summary>
        /// <value>
        /// The file date date as a string.
        /// </value>
        public string FileDateDate
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                try
                {
                    return fsi.LastWriteTime.ToString("d");
                }
                catch
                {
                    return "-";
                }
            }
        }

        /// <summary>
        /// Gets the file date time as a human readable string.
        /// </summary>
        /// <value>
        /// The file date time as a string.
        /// </value>
        public string FileDateTime
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                try
                {
                    return fsi.LastWriteTime.ToString("t");
                }
                catch
                {
                    return "-";
                }
            }
        }

        /// <summary>
        /// Forces the updates of the date. Used when the date of the file been changed.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void FileDateUpdate()
        {
            try
            {
                // Rebuilt so the write time is read again; the relative-date and color caches are
                // cleared so their notices hand back values worked out from the new date.
                fsi = new Alphaleonis.Win32.Filesystem.FileInfo(fsi.FullName);
                fileDateRelative = null;
                fileDateColor = null;
                OnPropertyChanged("FileDate");
                OnPropertyChanged("FileDateDate");
                OnPropertyChanged("FileDateTime");
                OnPropertyChanged("FileDateRelative");
                OnPropertyChanged("FileDateColor");
            }
            catch { }
        }

        string fileDateRelative;
        /// <summary>
        /// Gets the file date relative. E.g. 1 second ago
        /// </summary>
        /// <value>
        /// The file date relative as a string.
        /// </value>
        public string FileDateRelative
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                // Worked out once from FileDate and kept, so the text does not move on as time
                // passes.
                if (fileDateRelative != null)
                    return fileDateRelative;

                fileDateRelative = cHelper.ConvertToFileDateRelative(this.FileDate);
                return fileDateRelative;
            }
        }

        SolidColorBrush fileDateColor;
        /// <summary>
        /// Gets the file date color. For coloring file dates.
        /// </summary>
        /// <value>
        /// The file date color.
        /// </value>
        public SolidColorBrush FileDateColor
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                if (fileDateColor != null)
                    return fileDateColor;

                // Frozen so the brush, made once and cached, can be shared between threads.
                fileDateColor = new SolidColorBrush(cHelper.ConvertToFileColor(this.FileDate));
                fileDateColor.Freeze();
                return fileDateColor;
            }
        }

        bool isIconLoading = false;
        bool IsIconBlacklisted = false;
        ImageSource icon;
        /// <summary>
        /// Gets or sets the icon to be displayed in the GridView or ListView.
        /// </summary>
        /// <value>
        /// The icon.
        /// </value>
        public ImageSource Icon
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                if (icon == null && !isIconLoading && !IsIconBlacklisted)
                {
                    // Checked first, so a blacklisted extension never starts a background lookup;
                    // the flag keeps later reads off the shared dictionary.
                    if (MainWindow.IconBlacklist.ContainsKey(FileType))
                    {
                        IsIconBlacklisted = true;
                        return null;
                    }

                    isIconLoading = true;
                    bool isDefaultIconStored = false;
                    // Shows the shared per-extension icon at once while the task below fetches a
                    // better one.
                    if (MainWindow.IconCollection.ContainsKey(FileType))
                    {
                        Icon = MainWindow.IconCollection[FileType];
                        isDefaultIconStored = true;
                    }

                    // The lookup runs on the FactorySTA.MyStaIcon scheduler. isIconLoading stays
                    // true until the task ends, so repeated binding reads start no second lookup;
                    // a failing GetFileIcon would leave it true and no later read would retry.
                    Task.Factory.StartNew(delegate
                    {
                        cIcon2 sysIcon = new cIcon2();
                        
                        //icons for files with these file extensions are unique per file
                        //so don't restore default icon from memory
                        if (FileType != "exe" && FileType != "bmp" && FileType != "lnk" && FileType != "msc"
                            && !isDefaultIconStored)
                        {
                            ImageSource icon_for_ext = sysIcon.GetFileIcon(FullPath, false);

                            if (icon_for_ext != null)
                            {
                                // The first icon found for an extension is stored under that
                                // extension, so later files of the same type show it at once. A
                                // null result blacklists the extension, and from then on every
                                // file of that type returns a null icon.
                                this.Icon = icon_for_ext;
                                MainWindow.IconCollection[this.FileType] = icon_for_ext;
                                this.FiletypeMeta = this.FileType;
                                ExtVisible = Visibility.Collapsed;
                            }
                            else
                            {
                                //cache thread safe blacklist for faster lookups
                                MainWindow.IconBlacklist.TryAdd(FileType, true);
                            }
                        }

                        // The high-quality icon is always requested, also for cached or
                        // blacklisted extensions, and it replaces the quick icon only when it is
                        // not null.
                        ImageSource hqIcon = sysIcon.GetFileIcon(FullPath, true);

                        if (hqIcon != null)
                            Icon = hqIcon;

                        isIconLoading = false;
                    }, CancellationToken.None, TaskCreationOptions.None, FactorySTA.MyStaIcon);
                }

                return icon;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                if (this.icon == value)
                    return;

                this.icon = value;
                OnPropertyChanged("Icon");
            }
        }

        /// <summary>
        /// Most of the time not needed, however in case the default icon must be
        /// extracted, the default icon with a special icon indicator (image overlay)
        /// must not use FileType as key. This is a special case.
        /// e.g. for zip files, the default icon uses the key "filetype" while files
        /// with an actual icon are used with a special key such as "path"
        /// </summary>
        string filetypeMeta;
        public string FiletypeMeta
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return filetypeMeta;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                if (this.filetypeMeta != value)
                {
                    this.filetypeMeta = value;
                    OnPropertyChanged("FiletypeMeta");
                }
            }
        }

        bool thumbLoading = false;
        ImageSource thumbnail;
        CancellationTokenSource tokenSource = new CancellationTokenSource();
        /// <summary>
        /// Gets or sets the thumbnail to be dislayed in the preview flowdocument.
        /// </summary>
        /// <value>
        /// The thumbnail.
        /// </value>
        public ImageSource Thumbnail
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                if (!Properties.Settings.Default.ShowThumbnails)
                    return null;

                // IsFailed is shared with icon and big-thumbnail failures, and once set it is
                // never cleared, so a failed item never loads a thumbnail again.
                if (thumbnail == null && !this.IsFailed && !thumbLoading)
                {
                    if (!cHelperFiles.IsSupportedThumbFormat(this.FileType))
                    {
                        this.IsFailed = true; //don't try again
                        // Unsupported types other than exe set FiletypeMeta to their own type; exe
                        // is left out.
                        if(!FileType.Equals("exe", StringComparison.InvariantCultureIgnoreCase))
                            FiletypeMeta = FileType;
                        return null;
                    }

                    // Set before the task starts, so reads made while it runs start no second
                    // extraction; the task clears it when done.
                    thumbLoading = true;
                    ExtractShellThumbnail();
                }

                return thumbnail;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                if (this.thumbnail == value)
                    return;

                this.thumbnail = value;
                OnPropertyChanged("Thumbnail");
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ImageSource GetThumbnail()
        {
            if (thumbnail != null)
                return thumbnail;

            return null;
        }

        /// <summary>
        /// Extracts the shell thumbnail from the file. 
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ExtractShellThumbnailNOW()
        {
            try
            {
                cShellThumb cst = new cShellThumb();
                ImageSource thumb = null;

                if (FileType.ToLower() == "max")
                    thumb = cst.GetThumbnailSmall(FullPath);

                if (FileType.ToLower() == "pdf")
                {
                    // The pdf request is made twice and only the second result is kept, because
                    // some pdfs answer the first request late. The size check of the other branch
                    // is skipped here, so a null result is caught further down instead.
                    thumb = cst.GetThumbnail(FullPath, 96); //workaround for pdfs (some have a delayed response)
                    thumb = cst.GetThumbnail(FullPath, 96);
                }
                else
                {
                    thumb = cst.GetThumbnail(FullPath, 96);

                    // When the first fetch returns nothing the item is marked failed and nothing
                    // further is requested.
                    if (thumb == null)
                    {
                        IsFailed = true;
                        this.FiletypeMeta = this.FileType;
                        return;
                    }

                    //found that 96x96 is sometimes a bit too small for 16:9 etc.
                    double aspectRatio = thumb.Height / thumb.Width;
                    // Taller-than-wide images look small at 96px, so they are fetched again at a
                    // larger size: a ratio above 3.0 gets 256 and one above 1.25 gets 128, while
                    // wide or square images stay at 96. For example 96 high by 64 wide gives 1.5
                    // and a 128 fetch. Height and width are read before the image is frozen.
                    if (aspectRatio > 3.0)
                        thumb = cst.GetThumbnail(FullPath, 256);
                    else if (aspectRatio > 1.25)
                        thumb = cst.GetThumbnail(FullPath, 128);

                    this.FiletypeMeta = this.FileType;
                }

                if (thumb == null)
                {
                    IsFailed = true;
                    return;
                }

                // Freezing lets an image made on the worker thread be used by the UI thread.
                if (thumb.CanFreeze)
                    thumb.Freeze();

                Thumbnail = thumb;
                ThumbnailVisible = Visibility.Visible;
            }
            catch (Exception) { IsFailed = true; }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ImageSource ExtractBigShellThumbnail()
        {
            try
            {
                cShellThumb cst = new cShellThumb();
                ImageSource thumb = null;

                if (FileType.ToLower() == "pdf")
                {
                    // Like the small thumbnail, a pdf is requested twice and only the second
                    // result is kept; other files use 512 instead of 1024.
                    thumb = cst.GetThumbnail(FullPath, 1024); //workaround for pdfs (some have a delayed response)
                    thumb = cst.GetThumbnail(FullPath, 1024);
                }
                else
                {
                    thumb = cst.GetThumbnail(FullPath, 512);
                }

                if (thumb == null)
                {
                    IsFailed = true;
                    return null;
                }

                if (thumb.CanFreeze)
                    thumb.Freeze();

                return thumb;
            }
            catch (Exception)
            {
                IsFailed = true;
                return null;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ExtractShellThumbnail()
        {
            Task.Factory.StartNew(delegate
            {
                ExtractShellThumbnailNOW();
                thumbLoading = false;
            }, CancellationToken.None, TaskCreationOptions.None, FactorySTA.MyStaThumb);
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
            // The notice is raised on whichever thread made the change, often a background task
            // here.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion

        #region toggle controls

        /// <summary>
        /// Gets or sets the thumbnail visibility.
        /// </summary>
        /// <value>
        /// The thumbnail visibility.
        /// </value>
        public Visibility ThumbnailVisible
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return thumbnailVisible;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                if (thumbnailVisible == value)
                    return;

                thumbnailVisible = value;
                OnPropertyChanged("ThumbnailVisible");
            }
        }

        Visibility thumbnailVisible = Visibility.Collapsed;
        Visibility extVisible = Visibility.Visible;

        /// <summary>
        /// Gets or sets the value indicating whether the extension is visible. This is used when
        /// the thumbnail or meta is shown instead.
        /// </summary>
        /// <value>
        /// The extension visibility value.
        /// </value>
        public Visibility ExtVisible
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return extVisible;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                if (extVisible == value)
                    return;

                extVisible = value;
                OnPropertyChanged("ExtVisible");
            }
        }

        #endregion

        #region metadata 

        //MP3
        bool bMetadataMP3 = false;
        cMetadataMP3 metadataMP3 = null;

        /// <summary>
        /// Gets the metadata MP3 object if available.
        /// </summary>
        /// <value>
        /// The metadata MP3 object if successful. otherwise returns null
        /// </value>
        public cMetadataMP3 MetadataMP3
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                // The flag is set before the load starts, so a null result is never requested
                // again.
                if (metadataMP3 == null && !bMetadataMP3)
                {
                    bMetadataMP3 = true;
                    GetMetadataMP3();
                }

                return metadataMP3;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                if (value == metadataMP3)
                    return;

                metadataMP3 = value;
                OnPropertyChanged("MetadataMP3");
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void GetMetadataMP3()
        {
            Task.Factory.StartNew(delegate
            {
                MetadataMP3 = UtilMetadataMP3.GetMeta(FullPath);
            }, CancellationToken.None, TaskCreationOptions.None, FactorySTA.MyStaMetadata);
        }

        //AUDIO
        bool bMetadataAudio = false;
        cMetadataAudio metadataAudio = null;

        /// <summary>
        /// Gets the metadata audio object if available.
        /// </summary>
        /// <value>
        /// The metadata audio object if successful. otherwise returns null
        /// </value>
        public cMetadataAudio MetadataAudio
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                if (metadataAudio == null && !bMetadataAudio)
                {
                    bMetadataAudio = true;
                    GetMetadataAudio();
                }

                return metadataAudio;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                if (value == metadataAudio)
                    return;

                metadataAudio = value;
                OnPropertyChanged("MetadataAudio");
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void GetMetadataAudio()
        {
            // Types that are not supported return without a task, but the flag is already set, so
            // they are never checked again.
            if (!UtilMetadataAudio.isMetadataSupported(FileType))
                return;

            Task.Factory.StartNew(delegate
            {
                MetadataAudio = UtilMetadataAudio.GetMeta(FullPath);
            }, CancellationToken.None, TaskCreationOptions.None, FactorySTA.MyStaMetadata);
        }

        //VIDEO
        bool bMetadataVideo = false;
        cMetadataVideo metadataVideo = null;

        /// <summary>
        /// Gets the metadata video object if available
        /// </summary>
        /// <value>
        /// The metadata video object if successfull, otherwise returns null
        /// </value>
        public cMetadataVideo MetadataVideo
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                if (metadataVideo == null && !bMetadataVideo)
                {
                    bMetadataVideo = true;
                    GetMetadataVideo();
                }

                return metadataVideo;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                if (metadataVideo == value)
                    return;

                metadataVideo = value;
                OnPropertyChanged("MetadataVideo");
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void GetMetadataVideo()
        {
            if (!UtilMetadataVideo.isMetadataSupported(FileType))
                return;

            Task.Factory.StartNew(delegate
            {
                MetadataVideo = UtilMetadataVideo.GetMeta(FullPath);
            }, CancellationToken.None, TaskCreationOptions.None, FactorySTA.MyStaMetadata);
        }

        //DOCUMENT
        bool bMetadataDocument = false;
        cMetadataDocument metadataDocument = null;

        /// <summary>
        /// Gets the metadata document object if available
        /// </summary>
        /// <value>
        /// The metadata document object if succesful otherwise null
        /// </value>
        public cMetadataDocument MetadataDocument
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                if (metadataDocument == null && !bMetadataDocument)
                {
                    bMetadataDocument = true;
                    GetMetadataDocument();
                }

                return metadataDocument;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                if (value == metadataDocument)
                    return;

                metadataDocument = value;
                OnPropertyChanged("MetadataDocument");
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void GetMetadataDocument()
        {
            if (!UtilMetadataDocument.isMetadataSupported(FileType))
                return;

            Task.Factory.StartNew(delegate
            {
                MetadataDocument = UtilMetadataDocument.GetMeta(FullPath);
            }, CancellationToken.None, TaskCreationOptions.None, FactorySTA.MyStaMetadata);
        }

        //OTHER
        bool bMetadataOther = false;
        cMetadataOther metadataOther = null;

        /// <summary>
        /// Gets the metadata other object if available
        /// </summary>
        /// <value>
        /// The metadata other object if successful otherwise null
        /// </value>
        public cMetadataOther MetadataOther
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                if (metadataOther == null && !bMetadataOther)
                {
                    bMetadataOther = true;
                    GetMetadataOther();
                }

                return metadataOther;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                if (value == metadataOther)
                    return;

                metadataOther = value;
                OnPropertyChanged("MetadataOther");
            }
        }

        /// <summary>
        /// Eager load the first part of the text content to display in preview window without delay
        /// </summary>
        /// <value>
        /// The text content of the metadata for other.
        /// </value>
        string metadataTextContent = String.Empty;
        public string MetadataTextContent
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                // Every read of this property queues a read of the file contents, and only an
                // empty or whitespace cache stops it inside the task. The caller gets the current
                // value, which is empty until the task sets it and raises the change notice.
                Task.Factory.StartNew(async delegate
                {
                    if (!string.IsNullOrWhiteSpace(metadataTextContent))
                        return;

                    // For url files the second argument to ReadFileContent is "URL=", while every
                    // other type passes an empty string.
                    if (FileType.ToLower() == "url")
                        MetadataTextContent = await cHelperFiles.ReadFileContent(FullPath, "URL=").ConfigureAwait(false);
                    else
                        MetadataTextContent = await cHelperFiles.ReadFileContent(FullPath, "").ConfigureAwait(false);
                }, CancellationToken.None, TaskCreationOptions.None, FactorySTA.MyStaMetadata);

                return metadataTextContent;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                if (value == metadataTextContent)
                    return;

                metadataTextContent = value;
                OnPropertyChanged("MetadataTextContent");
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void GetMetadataOther()
        {
            Task.Factory.StartNew(delegate
            {
                MetadataOther = UtilMetadataOther.GetMeta(FullPath, FileType);
            }, CancellationToken.None, TaskCreationOptions.None, FactorySTA.MyStaMetadata);
        }

        public bool HasMetadata;
        //IMAGE
        bool bMetadataImage = false;
        cMetadataImage metadataImage = null;

        /// <summary>
        /// Gets the metadata image object if available
        /// </summary>
        /// <value>
        /// The metadata image object if successful otherwise null
        /// </value>
        public cMetadataImage MetadataImage
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                if (metadataImage == null && !bMetadataImage)
                {
                    bMetadataImage = true;
                    GetMetadataImage();
                }

                return metadataImage;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                if (value == metadataImage)
                    return;

                metadataImage = value;
                // HasMetadata is set for any new value, including null.
                HasMetadata = true;
                OnPropertyChanged("MetadataImage");
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void GetMetadataImage()
        {
            Task.Factory.StartNew(delegate
            {
                MetadataImage = UtilMetadata.GetMeta(FullPath);
            }, CancellationToken.None, TaskCreationOptions.None, FactorySTA.MyStaMetadata);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void GetMetadataImageNow()
        {
            // Runs on the calling thread and blocks until the metadata is read.
            MetadataImage = UtilMetadata.GetMeta(FullPath);
        }

        #endregion

        #region selection and display state

        bool isSelected;
        /// <summary>
        /// Gets or sets a value indicating whether this instance is selected.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is selected; otherwise, <c>false</c>.
        /// </value>
        public bool IsSelected
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return isSelected;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                if (isSelected == value)
                    return;

                isSelected = value;
                OnPropertyChanged("IsSelected");
            }
        }

        bool showPath = false;
        /// <summary>
        /// Gets whether the file path should be displayed.
        /// The grouped container expander header has a context menu for toggling.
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

        System.Windows.Media.Color colorTag = System.Windows.Media.Colors.Transparent;
        /// <summary>
        /// Gets or sets the color tag. Used in the color filter button.
        /// </summary>
        /// <value>
        /// The color tag to be highlighted with a filter.
        /// </value>
        public System.Windows.Media.Color ColorTag
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return colorTag;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                if (colorTag == value)
                    return;

                colorTag = value;
                OnPropertyChanged("ColorTag");
            }
        }

        bool isFailed = false;
        /// <summary>
        /// Gets or sets a value indicating whether the operation (e.g. extracting icon or thumbnail) failed.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is failed; otherwise, <c>false</c>.
        /// </value>
        public bool IsFailed
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return isFailed; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set { isFailed = value; }
        }

        #endregion

        /// <summary>
        /// Creates a new object that is a copy of the current instance.
        /// </summary>
        /// <returns>A new object that is a copy of this instance.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public FileData ShallowCopy()
        {
            // Fields are copied as they are, so the copy shares its image, metadata and
            // FileSystemInfo objects with the original. Event subscribers are copied too.
            return (FileData)this.MemberwiseClone();
        }
    }
}
