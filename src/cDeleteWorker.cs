/*
 * Queues file and directory paths as list entries and deletes them on a BackgroundWorker, each
 * entry either to the Recycle Bin or permanently. AddFiles appends a batch and records where it
 * begins. Run starts a worker that walks the shared collection from that index under a lock. The
 * worker removes each entry that deletes and keeps failed ones with a message, so ReRun can retry
 * them from index zero. Progress and completion reach callers through the two events, and the
 * collection is bound for WPF through the same lock.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows.Data;
using System.IO;
using System.Windows;
using Alphaleonis.Win32.Filesystem;
using System.Runtime.CompilerServices;

namespace Melratra
{
    public class cDeleteWorker
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public cDeleteWorker()
        {
            _ListCollection = new ObservableCollection<cListEntry>();
            _lock = new object();
            isWorking = false;
            TotalErrors = 0;
            StartIndex = 0;
            TaskIDLast = 0;
            // Registers _lock with WPF so that bound views read the collection under the same lock
            // the worker holds while it removes entries off the UI thread.
            BindingOperations.EnableCollectionSynchronization(_ListCollection, _lock);
        }

        #region Private data

        /// <summary>
        /// A successful delete removes its entry from this list, while a failed one stays so it can
        /// be shown and retried.
        /// </summary>
        public ObservableCollection<cListEntry> _ListCollection;
        private object _lock;
        public BackgroundWorker delWorker;

        public bool isWorking;
        /// <summary>
        /// Counts failures in the current run and is reset at the start of each worker pass and by
        /// Clear.
        /// </summary>
        Int32 TotalErrors;
        /// <summary>
        /// Index at which the worker starts scanning, so entries before it are skipped until ReRun
        /// resets it to zero.
        /// </summary>
        Int32 StartIndex;
        Int32 TaskIDLast;

        #endregion

        #region Additional API to use this class in xaml-binding

        public ObservableCollection<cListEntry> ListCollection
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _ListCollection; }
        }
        public Boolean IsWorking
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return isWorking; }
        }
        #endregion
        #region Event on progress change

        /// <summary>
        /// The progress value is the number of entries still ahead of the index. UserState is an
        /// int array of total count, current index and error count.
        /// </summary>
        public event EventHandler<ProgressChangedEventArgs> Del_OnProgressChange;
        /// <summary>
        /// Receives the worker's RunWorkerCompletedEventArgs passed as plain EventArgs.
        /// </summary>
        public event EventHandler Del_OnFinish;

        #endregion

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void AddFiles(StringCollection sc, bool delpermanent = false)
        {
            // After the message the method still continues and adds nothing.
            if (sc.Count == 0) MessageBox.Show("No files to delete (please report this error)");

            // Example: with two failed entries kept and three new paths, StartIndex becomes 2, so
            // the next Run begins at the first new path.
            StartIndex = _ListCollection.Count();
            foreach (String o in sc)
            {
                cListEntry item = new cListEntry(o);
                if (item == null)
                {
                    MyEventAggregator.TwoMessages(false, "", "Invalid File: " + o);
                    continue;
                }

                // The worker tests only for "del1" (Recycle Bin), so any other value, here "del2",
                // means permanent deletion.
                if (delpermanent)
                    item.Operation = "del2";
                else
                    item.Operation = "del1";

                lock (_lock)
                {
                    _ListCollection.Add(item);
                }

            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Clear()
        {
            lock (_lock)
            {
                _ListCollection.Clear();
            }

            StartIndex = 0;
            TotalErrors = 0;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ReRun()
        {
            // Starting from zero retries kept failures, while entries already marked "true" are
            // skipped by the worker.
            StartIndex = 0;
            Run();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Run()
        {

            // While a run is active this returns at once. Entries added meanwhile are still
            // reached, because the worker rereads Count on each pass.
            if (isWorking) return;

            isWorking = true;

            // A fresh worker is built for every run, and DelWorker_Completed detaches its handlers
            // afterwards.
            delWorker = new BackgroundWorker();
            delWorker.DoWork += new DoWorkEventHandler(DelWorker_DoWork);
            delWorker.WorkerReportsProgress = true;
            delWorker.WorkerSupportsCancellation = true;
            delWorker.ProgressChanged += new ProgressChangedEventHandler(DelWorker_ProgressChanged);
            delWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(DelWorker_Completed);

            if (!delWorker.IsBusy)
            {
                delWorker.RunWorkerAsync();
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        bool isFile(string mypath)
        {
            // GetAttributes throws for a missing path, so the worker calls this only after
            // FileOrDirectoryExists succeeds.
            FileAttributes attr = Alphaleonis.Win32.Filesystem.File.GetAttributes(mypath);

            //detect whether its a directory or file
            if ((attr & FileAttributes.Directory) == FileAttributes.Directory)
                return false;
            else
                return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool FileOrDirectoryExists(string name)
        {
            return Alphaleonis.Win32.Filesystem.Directory.Exists(name) || Alphaleonis.Win32.Filesystem.File.Exists(name);
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        private void DelWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            TotalErrors = 0;
            int i = StartIndex;

            var worker = sender as BackgroundWorker;
            // Count is read outside the lock, so the check inside the lock guards against a
            // concurrent Clear.
            while (i < _ListCollection.Count())
            {
                lock (_lock)
                {
                    // Clear may have emptied the list since the loop test, which ran outside the lock.
                    if (i >= _ListCollection.Count()) break;
                    cListEntry item = _ListCollection[i];

                    // Cancellation is checked once per entry, and the early return makes the
                    // completed event report Cancelled.
                    if (worker.CancellationPending == true)
                    {
                        e.Cancel = true;
                        return;
                    }

                    string MyPath = Alphaleonis.Win32.Filesystem.Path.Combine(item.FolderFrom, item.FileName);

                    if (item.IsOK == "true")
                    {
                        i++;
                        continue;
                    }
                    // A missing source is marked, counted and reported here, then skipped without
                    // reaching the removal step below.
                    if (!FileOrDirectoryExists(MyPath))
                    {
                        item.Message = "Source unavailable";
                        item.IsOK = "false";
                        TotalErrors++;
                        ++i;
                        // Example: five entries with the first one missing gives i=1, a progress
                        // value of 4 and the state {5,1,1}.
                        worker.ReportProgress(_ListCollection.Count() - i, new int[] { _ListCollection.Count(), i, TotalErrors });
                        continue;
                    }
                    if (isFile(MyPath))
                    {
                        // Delete File
                        // Delete one file or directory, specifying options for progress dialog, confirmation dialogs, and whether to move the file or directory to the Recycle Bin
                        try
                        {
                            if(item.Operation == "del1")
                            {
                                // OnlyErrorDialogs shows Windows dialogs only when the delete
                                // fails, and the file goes to the Recycle Bin.
                                Microsoft.VisualBasic.FileIO.FileSystem.DeleteFile(MyPath, Microsoft.VisualBasic.FileIO.UIOption.OnlyErrorDialogs, Microsoft.VisualBasic.FileIO.RecycleOption.SendToRecycleBin);

                            }
                            else
                            {
                                System.IO.File.Delete(MyPath);
                            }
                            item.IsOK = "true";
                            item.Message = "Done";
                        }
                        catch (System.IO.PathTooLongException)
                        {
                            // The Recycle Bin path rejects this file, so the message points the
                            // user to permanent deletion.
                            string errmsg = "Try deleting permanently because path is too long for Recycle Bin";
                            // Error
                            item.IsOK = "false";
                            item.Message = errmsg;
                        }

                        catch (Exception ex)
                        {

                            // Trailing line breaks are trimmed so the message fits on one display
                            // line.
                            string messageToShow = ex.Message.ToString().TrimEnd('\r', '\n');


                            // Error
                            item.IsOK = "false";
                            item.Message = messageToShow;
                        }
                    }
                    else
                    {
                        // Delete Directory
                        try
                        {

                            // With ThrowException, a cancelled error dialog throws, and the catch
                            // below records it as a failure. The permanent branch deletes
                            // recursively through AlphaFS.
                            if (item.Operation == "del1")
                                // Delete one file or directory, specifying options for progress dialog, confirmation dialogs, and whether to move the file or directory to the Recycle Bin
                                Microsoft.VisualBasic.FileIO.FileSystem.DeleteDirectory(MyPath,
                                    Microsoft.VisualBasic.FileIO.UIOption.OnlyErrorDialogs,
                                    Microsoft.VisualBasic.FileIO.RecycleOption.SendToRecycleBin,
                                    Microsoft.VisualBasic.FileIO.UICancelOption.ThrowException);
                            else
                                // force recursive with true on second argument
                                Alphaleonis.Win32.Filesystem.Directory.Delete(MyPath, true, true);

                            item.IsOK = "true";
                            item.Message = "Done";
                        }
                        catch (Exception ex)
                        {
                            string messageToShow = ex.Message.ToString().TrimEnd('\r', '\n');
                            // Error
                            item.IsOK = "false";
                            item.Message = messageToShow;
                        }
                    }

                    // do not remove item if there are errors (to allow display and re-run)
                    if (item.IsOK == "true")
                        _ListCollection.RemoveAt(i);
                    else
                    {
                        // A success removes the entry at i, so the next entry slides into i
                        // without incrementing, while a failure stays and i moves past it.
                        // Example: with A, B and C and A succeeding, B becomes index 0 and i
                        // remains 0.
                        TotalErrors++;
                        i++;
                    }
                    worker.ReportProgress(_ListCollection.Count() - i, new int[] { _ListCollection.Count(), i, TotalErrors });
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void DelWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // Copying the handler to a local first keeps a concurrent unsubscribe from leaving a
            // null between the check and the call.
            var handler = Del_OnProgressChange;
            handler?.Invoke(this, e);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void DelWorker_Completed(object sender, RunWorkerCompletedEventArgs e)
        {
            String result = "";
            // Check if there was an error
            if (e.Cancelled)
            {
                result = "Canceled!";
            }
            else if (e.Error != null)
            {
                result = "Error: " + e.Error.Message;
                // Only exceptions that escape the per-entry handling in DoWork end up here.
                MessageBox.Show("Del Error: " + e.Error.Message);
            }
            else
            {
                result = "Done!";
            }

            var handler = Del_OnFinish;
            // isWorking is still true here, so a handler that calls Run at this point returns
            // without starting a new run.
            handler?.Invoke(this, e);

            // Finished => un-register
            delWorker.DoWork -= new DoWorkEventHandler(DelWorker_DoWork);
            // Removing newly created delegates works because delegate equality compares the target
            // and the method.
            delWorker.ProgressChanged -= new ProgressChangedEventHandler(DelWorker_ProgressChanged);
            delWorker.RunWorkerCompleted -= new RunWorkerCompletedEventHandler(DelWorker_Completed);
            isWorking = false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public int GetTotalErrors()
        {
            // Returns the failures of the most recent or current run.
            return TotalErrors;
        }

    }
}
