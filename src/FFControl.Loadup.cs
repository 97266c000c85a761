/*
 * Turns enumerated entries into list items and applies queued file-system events to the list.
 * outputFiles filters one chunk by the hidden, system and temporary-file settings and wraps each
 * entry as FolderData or FileData. It then appends the chunk on the dispatcher under FLock,
 * dropping it if ListIteration has moved on. RefreshDates updates the dates of all listed items.
 * FSWBufferFlush drains the watcher's event queue into the Log* handlers, which add, rename,
 * update or remove items.
 */
using Alphaleonis.Win32.Filesystem;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using FileSystemInfo = Alphaleonis.Win32.Filesystem.FileSystemInfo;



namespace Melratra
{
    public partial class FFControl : UserControl
    {

        /// <summary>
        /// Called once per chunk by the listing and search subscriptions. The ListIteration value
        /// captured on entry decides later, on the dispatcher, whether the chunk still belongs to
        /// the current list; every clear of the list increments it.
        /// </summary>
        private async Task outputFiles(IEnumerable<FileSystemInfo> fsi)
        {

            long CurrentListIteration = ListIteration;

            long templistsize = 0;

            this.sw.Restart();

            // Yields to the caller before the chunk is filtered, so the subscription handler
            // returns at once.
            await Task.Delay(1);

            bool bShowHidden = Melratra.Properties.Settings.Default.ShowHiddenFiles;
            bool bHideTemp = Melratra.Properties.Settings.Default.HideTempFiles;
            bool bShowSystem = Melratra.Properties.Settings.Default.ShowSystemFiles;

            bool bShowPath = !GetFFType().Equals(FFTypes.BROWSER);

            List<object> templist = new List<object>();

            foreach (FileSystemInfo fs in fsi)
            {
                if (!bShowHidden)
                    if (fs.Attributes.HasFlag(FileAttributes.Hidden)) continue;

                if (fs.Attributes.HasFlag(FileAttributes.Directory))
                {
                    // A folder whose data cannot be read is left out of the chunk without a
                    // message.
                    try
                    {
                        bool isUnc = Alphaleonis.Win32.Filesystem.Path.IsUncPath(fs.FullName);
                        string FolderType = "default";

                        if (!isUnc)
                        {
                            // On local paths, a reparse-point folder that is also System is always
                            // skipped, and other reparse points are kept and marked "reparse". UNC
                            // paths skip these attribute checks entirely.
                            if (fs.Attributes.HasFlag(FileAttributes.ReparsePoint))
                            {
                                if (fs.Attributes.HasFlag(FileAttributes.System)) continue;
                                FolderType = "reparse";
                            }
                            // With system items hidden, a folder is skipped only when it is both
                            // System and Hidden.
                            if (!bShowSystem)
                                if (fs.Attributes.HasFlag(FileAttributes.System) &&
                                    fs.Attributes.HasFlag(FileAttributes.Hidden))
                                    continue;
                        }

                        FolderData f = new FolderData(fs);
                        f.FolderType = FolderType;
                        f.ShowPath = bShowPath;


                        templist.Add(f);

                    }
                    catch (Exception) { }


                }
                else
                {
                    FileData f = new FileData(fs);
                    f.ShowPath = bShowPath;

                    // With HideTempFiles on, a file whose name begins with "{" and whose FileType
                    // is "tmp" is skipped and adds nothing to the size total.
                    if (bHideTemp && f.FileName.Length > 0 && f.FileName.Substring(0, 1) == "{" && f.FileType == "tmp") continue;

                    templist.Add(f);
                    // Sizes are summed in bytes for this chunk only; folders add nothing.
                    templistsize += fs.EntryInfo.FileSize;


                }
            }


            // Awaited, so the counts below are read after the chunk is in. A chunk from an older
            // listing is dropped here, since the list has been cleared since it started.
            await Dispatcher.BeginInvoke((Action)(() =>
            {
                lock (FLock)
                {
                    if (CurrentListIteration == ListIteration)
                        _fileCollection.AddRange(templist);


                }
            }));


            ItemsTotal = _fileCollection.Count();
            // Bytes are converted to decimal megabytes; a chunk of three 500000-byte files adds
            // 1.5.
            ItemsTotalMB += templistsize / 1000000d;
            this.sw.Restart();

        }

        /// <summary>
        /// Holds FLock for the whole loop, so no chunk or change event edits the collection
        /// meanwhile. Items that are neither FileData nor FolderData are passed over.
        /// </summary>
        public void RefreshDates()
        {

            lock (FLock)
            {
                foreach (var item in _fileCollection)
                {
                    if (item is FileData)
                        (item as FileData).FileDateUpdate();
                    else if (item is FolderData)
                        (item as FolderData).FileDateUpdate();
                }

            }

        }




        #region BufferFlush

        /// <summary>
        /// Applies queued watcher events to the list. It returns early, leaving the queue for a
        /// later call, when there is no watcher, the control is hidden, a WATCHER panel has the
        /// mouse over it, or a listing is running.
        /// </summary>
        public async void FSWBufferFlush()
        {
            if (fsw == null) return;
            if (!IsVisible) return;
            if (FFType == FFTypes.WATCHER && IsMouseOver) return;

            Double LastWidth = ActualWidth;
            int processedCount = 0;
            Stopwatch flushWatch = new Stopwatch();
            flushWatch.Start();

            if (IsBusy) return;

            while (fsw.fileQueue.Count > 0)
            {


                // Exceptions from a single event are swallowed, so the rest of the queue still
                // drains.
                try
                {
                    FileSystemEventArgs fse;
                    object queued;

                    // WATCHER panels yield 5 ms on the UI thread between events.
                    if (FFType == FFTypes.WATCHER) await Task.Delay(5);

                    fsw.fileQueue.TryDequeue(out queued);
                    fse = (FileSystemEventArgs)queued;

                    if (cHelperFiles.ContainsInvalidFilenameCharacters(fse.Name)) continue;

                    // RenamedEventArgs derives from FileSystemEventArgs, so renames must be tested
                    // first or they would fall into the generic branch.
                    if (queued is RenamedEventArgs)
                    {
                        RenamedEventArgs r = (RenamedEventArgs)queued;

                        try
                        {
                            // Outside WATCHER panels, only events whose path contains the current
                            // folder path as a substring are applied.
                            if (FFType != FFTypes.WATCHER && !r.FullPath.Contains(mPath.Item1)) continue;

                            if (cHelperFiles.isFile(r.FullPath)) LogFileRenamed(r.OldFullPath, r.FullPath);
                            else LogDirRenamed(r.OldFullPath, r.FullPath);

                        }
                        catch (PathTooLongException)
                        {
                            MyEventAggregator.InfoMessage((string)Application.Current.FindResource("MSG_I_RefreshRequiredPathLong"));
                        }

                    }
                    else if (queued is FileSystemEventArgs)
                    {
                        try
                        {

                            if (FFType != FFTypes.WATCHER && !fse.FullPath.Contains(mPath.Item1)) continue;
                            processedCount++;

                            switch (fse.ChangeType)
                            {
                                case WatcherChangeTypes.Created:
                                    if (cHelperFiles.isFile(fse.FullPath)) LogFileCreated(fse.FullPath);
                                    else LogDirCreated(fse.FullPath);
                                    break;
                                // After a deletion the path no longer shows whether it was a file
                                // or a folder, so both handlers run; each removes only an item of
                                // its own type.
                                case WatcherChangeTypes.Deleted:
                                    LogFileDeleted(fse.FullPath);
                                    LogDirDeleted(fse.FullPath);
                                    break;
                                // Both handlers run for a change as well. In a WATCHER panel an
                                // unlisted path is added as a file by the first, and the second's
                                // duplicate check then finds it.
                                case WatcherChangeTypes.Changed:
                                    LogFileChanged(fse.FullPath);
                                    LogDirChanged(fse.FullPath);
                                    break;
                                default:
                                    break;
                            }


                        }
                        catch
                        {

                        }



                    }

                }
                catch
                {

                }

                continue;
            }


            flushWatch.Stop();


        }



        #endregion
    }




}
