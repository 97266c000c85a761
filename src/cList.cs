/*
 * Keeps a WPF-bound list of copy and move entries and processes them one at a time on a
 * BackgroundWorker. AddFiles queues a batch under a new task ID: it sizes single files at once and
 * counts directory contents on background tasks. Run starts the worker. DoWork walks the list from
 * StartIndex and settles each conflict by the task's mode or by blocking on a conflict dialog run
 * on the UI thread. Transfers go through AlphaFS with a chunk callback that feeds the speed buffer
 * and honours pause and cancel. ListLock guards the collection across threads, and the counter
 * properties are set on the Dispatcher because they are dependency properties.
 */
using Alphaleonis.Win32.Filesystem;
using Microsoft.Win32;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using System.Windows.Threading;

namespace Melratra {
    /// <summary>
    /// Derives from DependencyObject so that the counters can be dependency properties bound by the
    /// UI. Its Dispatcher is what the worker thread uses to reach those counters and to show the
    /// conflict dialog.
    /// </summary>
    public class cList : DependencyObject {
        /// <summary>
        /// The same instance is returned by ListCollection. Reads and writes from other threads
        /// take ListLock.
        /// </summary>
        public RangeObservableCollection<cListEntry> _ListCollection;
        public RangeObservableCollection<cListEntry> ListCollection {
            get {
                return this._ListCollection;
            }
        }

        /// <summary>
        /// Static, so every instance shares one lock. It is the lock passed to
        /// EnableCollectionSynchronization, so WPF takes it too when it reads the collection, and
        /// each Monitor.Enter in this class uses it.
        /// </summary>
        static public object ListLock = new object();

        /// <summary>
        /// Set by ReRun while a run is active. DoWork checks it after each entry, resets the
        /// counters and starts again from index 0.
        /// </summary>
        bool restartwork = false;
        public event EventHandler<ProgressChangedEventArgs> Batch_OnProgressChange;
        public event EventHandler Batch_OnFinish;
        /// <summary>
        /// Null when no run exists. Continue uses that to decide whether to call Run, and
        /// ClearWorker sets it back to null.
        /// </summary>
        public BackgroundWorker copyWorker;
        /// <summary>
        /// Read by CopyMoveProgressHandler after each chunk, so a set flag aborts the file being
        /// transferred. Stop sets it and Continue and ClearWorker clear it.
        /// </summary>
        bool isCanceled;
        /// <summary>
        /// Index where DoWork begins. AddFiles moves it to the end of the list when not paused, so
        /// a new batch starts at its own first entry. A cancel moves it to one before the cancelled
        /// entry.
        /// </summary>
        int StartIndex;
        /// <summary>
        /// Last task ID handed out. Each AddFiles call and each GetNextTaskID call raise it by one.
        /// </summary>
        int TaskIDLast = 0;
        /// <summary>
        /// Snapshot of TaskIDLast taken when DoWork starts. removeItem changes the size totals only
        /// for entries whose TaskID is at least this value.
        /// </summary>
        int TaskIDLastWorkingFrom = 0;

        /// <summary>
        /// Waits and halts for user response.
        /// </summary>
        bool WaitingForInput = false;

        #region Properties


        /// <summary>
        /// Holds MB/s samples pushed by the chunk callback. AverageSpeedNow is shown as the current
        /// rate and AverageSpeedTotal divides the ETA. Run empties it before each run.
        /// </summary>
        public FixedSizedQueue speedBuffer = new FixedSizedQueue();
        #endregion
        #region Var and Dependency properties

        /// <summary>
        /// The worker passed into DoWork, kept so that ProgressReset and the chunk callback can
        /// call ReportProgress on it.
        /// </summary>
        private BackgroundWorker bw;

        /// <summary>
        /// Reset to 0 at the start of each DoWork and by ProgressReset, and recounted from the list
        /// by ClearSelection and ClearAll.
        /// </summary>
        private int totalErrors = 0;

        /// <summary>
        /// Set by Pause. The chunk callback spins while it is set, and Run refuses to start while
        /// it is set.
        /// </summary>
        private bool isPaused { get; set; } = false;

        /// <summary>
        /// Run sets it to true and ClearWorker sets it to false. Run and ReRun read it to avoid
        /// starting a second worker.
        /// </summary>
        public static readonly DependencyProperty isWorkingProperty = DependencyProperty.Register(
            "IsWorking", typeof(Boolean), typeof(cList), new PropertyMetadata(false));

        private bool IsCanceled {
            get {
                return this.isCanceled;
            }
            set {
                this.isCanceled = value;
            }
        }
        protected int TotalErrors {
            get {
                return this.totalErrors;
            }
            set {
                this.totalErrors = value;
            }
        }

        public bool IsWorking {
            get {
                return (bool)this.GetValue(isWorkingProperty);
            }
            set {
                this.SetValue(isWorkingProperty, value);
            }
        }

        /// <summary>
        /// Counts entries whose IsOK is neither "true" nor "false". AddFile and AddFiles raise it,
        /// and DoWork lowers it through the Dispatcher as each entry settles.
        /// </summary>
        public static readonly DependencyProperty ItemsPendingProperty = DependencyProperty.Register(
            "ItemsPending", typeof(int), typeof(cList), new PropertyMetadata(0));

        public int ItemsPending {
            get { return (int)GetValue(ItemsPendingProperty); }
            set { SetValue(ItemsPendingProperty, value); }
        }

        /// <summary>
        /// Entries whose IsOK is "true", raised by DoWork through the Dispatcher and lowered by
        /// removeItem.
        /// </summary>
        public static readonly DependencyProperty ItemsOKProperty = DependencyProperty.Register(
               "ItemsOK", typeof(int), typeof(cList), new PropertyMetadata(0));

        public int ItemsOK {
            get { return (int)GetValue(ItemsOKProperty); }
            set { SetValue(ItemsOKProperty, value); }
        }
        /// <summary>
        /// Entries whose IsOK is "false", kept the same way as ItemsOK.
        /// </summary>
        public static readonly DependencyProperty ItemsErrorsProperty = DependencyProperty.Register(
       "ItemsErrors", typeof(int), typeof(cList), new PropertyMetadata(0));

        public int ItemsErrors {
            get { return (int)GetValue(ItemsErrorsProperty); }
            set { SetValue(ItemsErrorsProperty, value); }
        }
        /// <summary>
        /// Recounts all three counters from the list. IsOK is a string with three states: "true" is
        /// done, "false" is failed, and any other value is pending. For example, entries holding
        /// "true", "false" and "" give 1, 1 and 1. Because it sets dependency properties it must
        /// run on the object's own thread.
        /// </summary>
        public void UpdateCounts() {
            if(this._ListCollection.Count == 0) {
                ItemsOK = 0;
                ItemsErrors = 0;
                ItemsPending = 0;
            } else {
                int i_ok = 0;
                int i_err = 0;
                int i_pen = 0;
                // The lock is taken around each entry's check, not around the whole walk, so the
                // foreach itself runs outside ListLock.
                foreach(var item in this._ListCollection) {
                    bool lockTaken = false;
                    try {
                        Monitor.Enter(ListLock, ref lockTaken);
                        if(item.IsOK == "true") i_ok++;
                        else if(item.IsOK == "false") i_err++;
                        else i_pen++;
                    } finally {
                        if(lockTaken)
                            Monitor.Exit(ListLock);
                    }
                }
                ItemsOK = i_ok;
                ItemsErrors = i_err;
                ItemsPending = i_pen;
            }
        }
        /// <summary>
        /// Returns the error count of the current or last run, which counts failures from this run
        /// only, not every "false" entry in the list.
        /// </summary>
        public int GetTotalErrors() {
            return this.TotalErrors;
        }
        #endregion
        #region Stats
        /// <summary>
        /// Byte totals behind the overall percent, computed as transferred / total * 100. The
        /// worker, the directory-scan tasks and removeItem all write them.
        /// </summary>
        long sizeTotal, sizeTransfered;
        public long SizeTotal {
            get {
                return this.sizeTotal;
            }
            set {
                this.sizeTotal = value;
            }
        }
        public long SizeTransfered {
            get {
                return this.sizeTransfered;
            }
            set {
                this.sizeTransfered = value;
            }
        }
        #endregion
        #region Variables


        #endregion
        /// <summary>
        /// The collection is created here and registered with ListLock before any entry can be
        /// added from another thread.
        /// </summary>
        public cList() {

            this._ListCollection = new RangeObservableCollection<cListEntry>();
            //Need this to allow modifying this list from background threads
            BindingOperations.EnableCollectionSynchronization(this._ListCollection, ListLock);
            this.TotalErrors = 0;
            this.isCanceled = false;
            this.isPaused = false;
        }
        #region Restart Pause Run etc
        /// <summary>
        /// Public RERUN
        /// </summary>
        public void ReRun() {
            // While a run is active, ReRun only raises the flag. DoWork finishes the current
            // entry, then resets the counters itself and restarts from the first entry.
            if(this.IsWorking) {
                this.restartwork = true;
                this.isPaused = false;
                return;
            }

            // When idle, the walk restarts from the first entry and every entry counts as pending
            // again. Entries already "true" are skipped by DoWork but still move from pending to
            // OK. With 5 entries, 3 of them done, pending starts at 5 and ends at 0 with 3 OK.
            this.StartIndex = 0;
            this.ItemsPending = this._ListCollection.Count();
            this.ItemsOK = 0;
            this.ItemsErrors = 0;
            this.isPaused = false;
            this.isCanceled = false;
            // Detaches any leftover worker so that Run, which returns early while IsWorking is
            // set, can build a new one.
            this.ClearWorker();
            this.Run();
        }
        // PUBLIC PAUSE
        public void Pause() {
            // Only raises the flag. DoWork does not read it between entries, so the pause takes
            // hold inside the next chunk callback of a transfer.
            this.isPaused = true;
        }
        //PUBLIC RESUME
        public void Continue() {
            // Clears both flags. A paused callback loop then resumes by itself; a new run is
            // started only when there is neither an active run nor a worker object.
            this.isCanceled = false;
            this.isPaused = false;
            if(!this.IsWorking && this.copyWorker == null)
                this.Run();
        }
        /// <summary>
        /// Public Stop
        /// </summary>
        public void Stop() {
            // Does nothing when no worker exists. ProgressReset sends a zeroed report first.
            // CancelAsync makes DoWork leave before the next entry, and IsCanceled makes the chunk
            // callback abort the current file.
            if(this.copyWorker != null) {
                this.ProgressReset();
                this.copyWorker.CancelAsync();
                this.IsCanceled = true;
            }
        }
        /// <summary>
        /// Public Runner
        /// </summary>
        public void Run() {
            // Returns without starting while paused or while a run is active; Continue and ReRun
            // clear those states first.
            if(this.isPaused)
                return;
            if(this.IsWorking)
                return;
            // IsWorking is set before the worker is built, so a second call made meanwhile returns
            // at the check above.
            this.IsWorking = true;
            // A new worker is made for each run; ClearWorker detaches these same handlers and
            // drops the reference.
            this.copyWorker = new BackgroundWorker();
            this.copyWorker.DoWork += new DoWorkEventHandler(CopyWorker_DoWork);
            this.copyWorker.WorkerReportsProgress = true;
            this.copyWorker.WorkerSupportsCancellation = true;
            this.copyWorker.ProgressChanged +=
                new ProgressChangedEventHandler(CopyWorker_ProgressChanged);
            this.copyWorker.RunWorkerCompleted +=
                new RunWorkerCompletedEventHandler(CopyWorker_Completed);

            //for speed
            this.speedBuffer.Reset();

            // A freshly made worker is never busy here. The stopwatch restarts at zero because
            // per-item start times and chunk timings are measured on it.
            if(!copyWorker.IsBusy) {
                sw.Reset();
                sw.Start();
                this.copyWorker.RunWorkerAsync();

            }
        }
        #endregion
        #region copyworker + Ctor/Dtor
        /// <summary>
        /// Called from the completion handler, from ReRun and, through the Dispatcher, from a
        /// cancel inside DoWork. Removing with new delegate instances works because delegates
        /// compare equal on target and method. It also resets IsWorking, which has to be set on the
        /// UI thread.
        /// </summary>
        private void ClearWorker() {
            if(this.copyWorker != null) {
                this.copyWorker.DoWork -= new DoWorkEventHandler(CopyWorker_DoWork);
                this.copyWorker.ProgressChanged -=
                    new ProgressChangedEventHandler(CopyWorker_ProgressChanged);
                this.copyWorker.RunWorkerCompleted -=
                    new RunWorkerCompletedEventHandler(CopyWorker_Completed);
                this.copyWorker = null;
                this.IsWorking = false;
                this.isCanceled = false;
            }
        }
        #endregion
        /// <summary>
        /// Raises the shared counter and returns the new value, for callers that then add entries
        /// one by one with AddFile.
        /// </summary>
        public int GetNextTaskID() {
            TaskIDLast++;
            return TaskIDLast;
        }
        // ADDFILE addes individual file.
        public void AddFile(String tempfile, String fullnamefinal, int taskid) {
            // Entries added this way always use "ask", so their conflicts open the dialog. This
            // replaces any mode stored earlier for the same ID.
            this.SetTaskMode(taskid, "ask");
            cListEntry entry = new cListEntry(tempfile, fullnamefinal, taskid);
            bool lockTaken = false;
            try {
                Monitor.Enter(ListLock, ref lockTaken);
                // Added and counted under ListLock. ItemsPending is a dependency property, so the
                // caller must be on the object's thread.
                this._ListCollection.Add(entry);
                this.ItemsPending++;
            } finally {
                if(lockTaken)
                    Monitor.Exit(ListLock);
            }

        }
        /// <summary>
        /// AddFiles checks to see if its a file, in which case it calls addfile, else uses enumerator to dive deeper
        /// </summary>
        /// <param name="sc"></param>
        /// <param name="destination"></param>
        /// <param name="operation"></param>
        /// <returns></returns>
        public async Task AddFiles(StringCollection sc, String destination,
                string operation) {
            // While paused, StartIndex is left alone so that Continue resumes where the run
            // stopped instead of jumping to this batch.
            if(!this.isPaused)
                this.StartIndex = _ListCollection.Count();
            // Each call gets its own task ID, and the whole batch takes the mode from the
            // settings. A later "…all" answer in the dialog changes the mode for this ID only.
            this.TaskIDLast++;
            int mytaskid = this.TaskIDLast;
            this.SetTaskMode(mytaskid, Melratra.Properties.Settings.Default.TaskmasterMode);
            // Lowercased so that DoWork's comparison with "move" matches whatever case the caller
            // used.
            operation = operation.ToLower();
            // Entries are collected here and added in one AddRange on the Dispatcher rather than
            // one by one.
            var tempList = new List<cListEntry>();
            foreach(String file in sc) {
                String tempfilename = Alphaleonis.Win32.Filesystem.Path.GetFileName(file);
                String folderfrom = Alphaleonis.Win32.Filesystem.Path.GetDirectoryName(file);
                // An entry whose file name or folder cannot be derived, or any entry when no
                // destination is given, is dropped without a message.
                if(tempfilename == null || folderfrom == null || destination == null) {
                    continue;
                }
                // Built before the same-location check, and captured by progressAction for the
                // directory scan.
                cListEntry tempfile = new cListEntry(file, destination, operation, mytaskid);
                Action progressAction = () => this.EnumerateAllFiles(tempfile);
                // Dont bother adding files, when the files are the same and are on the same folder!
                if(file.Equals(Alphaleonis.Win32.Filesystem.Path.Combine(destination, tempfilename), StringComparison.InvariantCultureIgnoreCase)) {
                    continue;
                }
                // What path is that?
                String path = Alphaleonis.Win32.Filesystem.Path.Combine(folderfrom, tempfilename);

                // Check if exists
                if(!FileOrDirectoryExists(path)) {
                    // A missing source is still queued and counted as pending; DoWork marks it
                    // "false" when it reaches it.
                    tempfile.Message = (String)Application.Current.FindResource("MSG_DoesNotExist");
                    tempList.Add(tempfile);
                    this.ItemsPending++;
                } else {
                    // Files are sized right away through FileSizeUpdate. Directories get a
                    // counting message and a scan task that is not awaited and sets IsReady when
                    // done; DoWork waits for that flag before it copies the directory.
                    tempList.Add(tempfile);
                    this.ItemsPending++;
                    if(tempfile.IsFile) {
                        // if single file just add that single file
                        this.FileSizeUpdate(tempfile);
                    } else {
                        // if directory. just do the added messaging, then enumerate it as separate task
                        tempfile.Message = (String)Application.Current.FindResource("MSG_FilesCounting");
                        // first adding files then second step for directory scanning.
                        Task.Run(progressAction);
                    }
                }
            }
            // The new entries appear only once this call runs, while ItemsPending has already been
            // raised above. The lock is taken inside the Dispatcher call so that it matches the
            // lock registered for the collection.
            await this.Dispatcher.InvokeAsync(() =>
			{
				bool lockTaken = false;
				try {
                    Monitor.Enter(ListLock, ref lockTaken);
                    this._ListCollection.AddRange(tempList);
                } finally {
                    if(lockTaken)
                        Monitor.Exit(ListLock);
                }
            });
        }
        /// <summary>
        /// Applies the change in size rather than the size itself, so repeated calls do not
        /// double-count. Sizes 0 then 1000 add 1000 to SizeTotal; a later 1200 adds 200 more. On
        /// failure only the message changes.
        /// </summary>
        private void FileSizeUpdate(cListEntry tempfile) {
            long oldsize = tempfile.FileSize;

            String tempname = Alphaleonis.Win32.Filesystem.Path.Combine(tempfile.FolderFrom, tempfile.FileName);
            try {
                var fInfo = new FileInfo(tempname);
                long newsize = fInfo.Length;
                // Post delta change
                this.SizeTotal += (newsize - oldsize);
                // Immeditate change on itself
                tempfile.FileSize = newsize;

            } catch(Exception ex) {
                tempfile.Message = ex.Message.ToString();
            }
        }

        // When the main folder is enumerated call this again to update size
        public void EnumerateAllFiles(cListEntry item) {
            // Runs on the thread pool from AddFiles and sums the size of every file below the
            // directory.
            String tempname = Alphaleonis.Win32.Filesystem.Path.Combine(item.FolderFrom, item.FileName);
            long tempsize = 0;
            int tempcount = 0;
            var dir = new Alphaleonis.Win32.Filesystem.DirectoryInfo(tempname);
            try {
                // Recursive and lazy, so a failure partway through ends in the catch with no size
                // stored.
                var files = dir.EnumerateFiles("*", DirectoryEnumerationOptions.Recursive);
                foreach(var file in files) {
                    tempsize += file.Length;
                    tempcount++;
                }
                item.FilesTotal = tempcount;
                item.FileSize = tempsize;
                // Adds the whole sum here, since a directory entry starts with no size counted.
                // Files of 10, 20 and 30 bytes give FilesTotal 3, FileSize 60 and SizeTotal + 60.
                this.SizeTotal += tempsize;
                item.IsReady = true;
                // The pending message is written only while the entry has no outcome, so an entry
                // that has already finished keeps its result text.
                if(string.IsNullOrWhiteSpace(item.IsOK)) {
                    String msg = (String)Application.Current.FindResource("MSG_FilesPending");
                    item.Message = String.Format(msg, item.FilesTotal);
                }
            } catch(Exception e) {
                item.Message = e.Message.ToString();
                // IsReady is set on failure too, since DoWork's wait ends only on that flag or on
                // cancel.
                item.IsReady = true;
            }
        }
        #region Do Work n Arg
        /// <summary>
        /// True for either a directory or a file at the path.
        /// </summary>
        internal static bool FileOrDirectoryExists(String name) {
            return (Alphaleonis.Win32.Filesystem.Directory.Exists(name) || Alphaleonis.Win32.Filesystem.File.Exists(name));
        }
        /// <summary>
        /// Runs on the worker thread and processes entries in list order until the index passes the
        /// end of the list.
        /// </summary>
        private void CopyWorker_DoWork(object sender, DoWorkEventArgs e) {

            bw = sender as BackgroundWorker;
            // The walk begins at StartIndex, which AddFiles, a cancel or ReRun have set.
            int loop = this.StartIndex;

            // Per-run totals start fresh. TaskIDLastWorkingFrom marks which entries removeItem may
            // still subtract from the sizes.
            this.TotalErrors = 0;
            this.SizeTransfered = 0;
            this.TaskIDLastWorkingFrom = this.TaskIDLast;

            // An opening report at 0 percent carrying the entry count and the start index.
            CopyProgressReport progressReport = new CopyProgressReport();
            progressReport.Total = _ListCollection.Count();
            progressReport.Current = loop;
            progressReport.Errors = this.TotalErrors;
            double perc = 0;
            bw.ReportProgress((int)perc, progressReport);
            // Pre count total size + recount anyway 

            // We need to loop this way, since on Drag and Drop it will ADD to already running list.
            if(loop != 0) {
                // When starting partway, SizeTotal is recounted from the entries ahead only, so
                // the percent covers the remaining work. With sizes 5, 5, 10 and 20 and a start at
                // 2, SizeTotal becomes 30. From 0 the accumulated total is kept.
                this.SizeTotal = 0; 
                bool lockTaken = false;
                try {
                    Monitor.Enter(ListLock, ref lockTaken);
                    for(int i = loop; i < _ListCollection.Count; i++) {
                        var tempfile = (cListEntry)_ListCollection[i];
                        this.SizeTotal += tempfile.FileSize;
                    }
                } finally {
                    if(lockTaken)
                        Monitor.Exit(ListLock);
                }
            }

            // Count is read again on each pass, so entries appended during the run are reached
            // too.
            while(loop < this._ListCollection.Count()) {
                var item = _ListCollection[loop];
                // Cleared for each entry so that one answer from the dialog is not reused for the
                // next conflict; "…all" answers live on as task modes.
                this.dialogResult = String.Empty;
                // If it is cancel pending, we just go straight on and exit
                if(bw.CancellationPending) {
                    // Marks the run cancelled so that the completion handler does not raise
                    // Batch_OnFinish.
                    e.Cancel = true;
                    // Posted to the UI thread because ClearWorker sets IsWorking.
                    Dispatcher.BeginInvoke(new Action(() => {
                        ClearWorker();
                    })); // sets to Refresh all
                    // Continue restarts one entry earlier. An earlier entry that is already "true"
                    // is skipped on that pass.
                    if(loop != 0)
                        this.StartIndex = loop - 1; // - if we cancel we have had an error, so we should set it to loop-1 for prober restart from GUI ContinueButton
                    // Sends the zeroed report so the progress display resets.
                    this.ProgressReset(); // Notify its done
                    return;
                }
                // This is the internal runnger per item
                this.itemStartTime = sw.ElapsedMilliseconds;
                // A locked entry is skipped by removeItem, so the entry being worked on cannot be
                // removed from the list.
                item.IsLocked = true;

                // Later reports carry the entry being processed.
                progressReport.CurrentItem = item; //publish
                // is it ok already, then skip it first.
                if(item.IsOK != "true") {

                    // get the files placed and names

                    String sourceFile = Alphaleonis.Win32.Filesystem.Path.Combine(item.FolderFrom, item.FileName);
                    // Where the entry ends up: the full target path, including any new name.
                    string destFile = item.FullNameFinal;
                    // if file does not exist fail it
                    if(!FileOrDirectoryExists(sourceFile)) {
                        // A source that vanished after queueing fails the entry and counts as an
                        // error.
                        item.Message = (String)Application.Current.FindResource("MSG_DoesNotExist");
                        item.IsOK = "false";
                        this.TotalErrors++;
                    } else {
                        // Check some paths
                        if(sourceFile.Length < destFile.Length)
                            if(destFile.Substring(0, sourceFile.Length).Equals(sourceFile, StringComparison.InvariantCultureIgnoreCase))
                                if(destFile.Substring(sourceFile.Length, 1).Equals("\\")) {
                                    // Stops a directory from being copied into itself. Source C:\A
                                    // with destination C:\A\B\A matches the prefix followed by a
                                    // backslash, while C:\AB does not. The entry is marked "true",
                                    // so the continue re-enters the same index, skips it as done
                                    // and moves on.
                                    item.Message = (String)Application.Current.FindResource("MSG_InvalidLoop");
                                    item.IsOK = "true";
                                    continue;
                                }
                        // Same folder and same name means nothing to do. The entry counts as done
                        // and is passed over on the next pass, as above.
                        if(item.FolderFrom.Equals(item.FolderTo, StringComparison.InvariantCultureIgnoreCase)) {
                            // And folder the same and Filename only is different
                            if(item.FileName.Equals(item.FileNameNew, StringComparison.InvariantCultureIgnoreCase)) {
                                item.Message = (String)Application.Current.FindResource("MSG_SameFolder");
                                item.IsOK = "true";
                                continue;
                            }
                        }
                        // This waits for directory scan, before processing
                        if(!item.IsFile) {
                            // Polls every 50 ms until the background scan has set the size and
                            // file count, and gives up when a cancel is pending.
                            while(!item.IsReady) {
                                Thread.Sleep(50);
                                if(bw.CancellationPending) {
                                    break;
                                }
                            }
                            // On cancel the continue leads back to the top of the loop, where the
                            // pending cancel ends the run.
                            if(bw.CancellationPending) {
                                continue;
                            }
                            item.Message = (String)Application.Current.FindResource("MSG_InProgress");
                            item.FilesFinished = 0;
                            bool isMove = false;
                            // The operation was lowercased by AddFiles, so a plain comparison is
                            // enough.
                            if(item.Operation == "move")
                                isMove = true;
                            var problemList = new List<cProblemFile>();
                            // On the same drive paths. just move is ok no recursion needed                    
                            if(isMove && sourceFile.Substring(0, 1).Equals(destFile.Substring(0, 1)) && !sourceFile.Substring(0, 1).Equals(@"\") && !Alphaleonis.Win32.Filesystem.Directory.Exists(destFile) && !Alphaleonis.Win32.Filesystem.File.Exists(destFile)) {
                                try {
                                    // Fast path: a move whose source and destination start with
                                    // the same character, whose source is not a UNC path starting
                                    // with a backslash, and whose target does not exist yet is
                                    // done as one directory move. If it throws, the recursive copy
                                    // takes over. After the fast path FilesFinished stays 0, so
                                    // the whole entry size is counted at the end.
                                    Alphaleonis.Win32.Filesystem.Directory.Move(sourceFile, destFile);
                                } catch(Exception) {
                                    problemList = DirectoryCopy(bw, item, sourceFile, destFile, isMove);
                                }
                            } else
                                problemList = DirectoryCopy(bw, item, sourceFile, destFile, isMove);

                            // No problems means the directory counts as done; otherwise the
                            // message lists each problem on its own line.
                            if(problemList.Count() == 0) {
                                item.Message = (String)Application.Current.FindResource("MSG_Done");
                                item.IsOK = "true";
                            } else {
                                item.Message = String.Format((String)Application.Current.FindResource("MSG_DirOperationError"), problemList.Count()) + Environment.NewLine;
                                foreach(var err in problemList) {
                                    item.Message += err.file + ": " + err.problem + Environment.NewLine;
                                }
                                // Only the text of the first problem is checked. A cancelled entry
                                // gets no "false", so it stays pending for a later run.
                                if(problemList[0].problem == "Canceled") {
                                    item.Message = (String)Application.Current.FindResource("MSG_Canceled");
                                } else {
                                    // Any other problem fails the entry and counts one error,
                                    // however many files failed.
                                    item.IsOK = "false";
                                    this.TotalErrors++;
                                }
                            }
                        } else {

                            // Dir exists?
                            if(Alphaleonis.Win32.Filesystem.Directory.Exists(destFile)) {
                                // A directory at the target path of a file fails the entry.
                                item.Message = (String)Application.Current.FindResource("MSG_ErrorDirectoryExists");
                                item.IsOK = "false";
                            } else
                                // File exists?
                                if(Alphaleonis.Win32.Filesystem.File.Exists(destFile)) {
                                // Check which mode?
                                if(this.GetTaskMode(item.TaskID) == "ask") {
                                    // In "ask" mode the worker blocks until the dialog on the UI
                                    // thread has an answer.
                                    item.Message = (String)Application.Current.FindResource("MSG_Conflict");
                                    this.dialogResult = "";
                                    // initiate a block
                                    this.WaitingForInput = true;
                                    // Stopping the stopwatch keeps the time spent waiting out of
                                    // the speed and ETA figures.
                                    sw.Stop(); // freeze work
                                    // Invoke waits for the modal dialog to close.
                                    // OpenConflictDialog clears WaitingForInput on every path, and
                                    // the loop below waits for that.
                                    this.Dispatcher.Invoke(() => {
                                        this.OpenConflictDialog(sourceFile, destFile, item.TaskID);
                                    }, DispatcherPriority.Background);
                                    while(this.WaitingForInput) {
                                        Thread.Sleep(250);
                                    }
                                    sw.Start(); // Continue SW
                                }
                                // From here the answer, or the task mode when no dialog was shown,
                                // picks the branch. Modes earlier in the chain win over later
                                // ones.
                                item.Message = (String)Application.Current.FindResource("MSG_InProgress");
                                // we want to recheck after opening dialog stuff. the globla var is used for switching the bottom loop
                                if(this.dialogResult == "error") {
                                    // An "error" answer leaves both files as they are and fails
                                    // the entry.
                                    item.Message = (String)Application.Current.FindResource("MSG_Error");
                                    item.IsOK = "false";
                                } else
                                if(this.dialogResult == "cancel") {
                                    item.Message = (String)Application.Current.FindResource("MSG_Canceled");
                                    item.IsOK = "false";
                                    // Also asks the worker to stop, so the run ends at the top of
                                    // the next pass.
                                    bw.CancelAsync(); // Skip rest
                                } else
                                # region Skip  
                                if(this.GetTaskMode(item.TaskID) == "skip" || this.dialogResult == "skip") {
                                    // We dont delete files!!!
                                    item.Message = (String)Application.Current.FindResource("MSG_Skipped") + ": " + (String)Application.Current.FindResource("MSG_SkippedExists");
                                    // A skip leaves source and target untouched, even in a move,
                                    // and counts as done.
                                    item.IsOK = "true";
                                } else
                                #endregion
                                #region Update
                                if(this.GetTaskMode(item.TaskID) == "update" || this.dialogResult == "update") {
                                    // If source is newer, we update destination to source
                                    if(IsNewer(sourceFile, destFile)) {
                                        // Only a source written more than 5 seconds after the
                                        // target replaces it.
                                        CopyMoveResult returnFile = CopyMove(sourceFile, destFile, (item.Operation == "move"));
                                        // A result code of 0 means success; any other code becomes
                                        // a message through ErrToMsg.
                                        if(returnFile.ErrorCode == 0) {
                                            item.Message = (String)Application.Current.FindResource("MSG_Updated");
                                            item.IsOK = "true";
                                        } else {
                                            item.Message = this.ErrToMsg(returnFile.ErrorCode);
                                            item.IsOK = "false";
                                            this.TotalErrors++;
                                        }
                                    } else {
                                        // Dont delete source file.
                                        item.Message = (String)Application.Current.FindResource("MSG_Skipped") + ": " + (String)Application.Current.FindResource("MSG_SkippedSame");
                                        // When the source is not newer, the move does not delete
                                        // it; the entry counts as done.
                                        item.IsOK = "true";

                                    }
                                } else
                                #endregion
                                #region Replace
                                if(this.GetTaskMode(item.TaskID) == "overwrite" || this.dialogResult == "overwrite") {
                                    // Copies pass overwrite = true and moves use ReplaceExisting,
                                    // so the target is replaced.
                                    CopyMoveResult returnFile = CopyMove(sourceFile, destFile, (item.Operation == "move"));
                                    if(returnFile.ErrorCode == 0) {
                                        item.Message = (String)Application.Current.FindResource("MSG_Replaced");
                                        item.IsOK = "true";
                                    } else {
                                        item.Message = this.ErrToMsg(returnFile.ErrorCode);
                                        item.IsOK = "false";
                                        this.TotalErrors++;
                                    }
                                } else
                                #endregion
                                #region Rename
                                if(this.GetTaskMode(item.TaskID) == "rename" || this.dialogResult == "rename") {
                                    // Builds a free name next to the target, for example "name
                                    // (2).ext".
                                    String newName = GetUniqueFilename(destFile);
                                    // GetUniqueFilename returns its input unchanged only when it
                                    // fails, so an equal name means no free name was built.
                                    if(item.FullNameFinal.Equals(newName)) {
                                        item.Message = "Something wrong with filaname; Please report this";
                                        item.IsOK = "false";
                                        this.TotalErrors++;
                                    } else {
                                        CopyMoveResult returnFile = CopyMove(sourceFile, GetUniqueFilename(destFile), (item.Operation == "move"));
                                        if(returnFile.ErrorCode == 0) {
                                            item.Message = (String)Application.Current.FindResource("MSG_Renamed");
                                            item.IsOK = "true";
                                        } else {
                                            item.Message = this.ErrToMsg(returnFile.ErrorCode);
                                            item.IsOK = "false";
                                            this.TotalErrors++;
                                        }
                                    }
                                }
                                #endregion
                            } else {
                                // No conflict: a plain copy or move.
                                item.Message = (String)Application.Current.FindResource("MSG_InProgress");
                                // this is the the work!
                                CopyMoveResult returnFile = CopyMove(sourceFile, destFile, (item.Operation == "move"));
                                if(returnFile.ErrorCode == 0) {
                                    item.Message = (String)Application.Current.FindResource("MSG_Done");
                                    item.IsOK = "true";
                                } else {
                                    item.Message = this.ErrToMsg(returnFile.ErrorCode);
                                    item.IsOK = "false";
                                    this.TotalErrors++;
                                }
                            }
                        }
                    }

                    // The whole item size is counted when the item ends, whatever the outcome. A
                    // directory whose files DirectoryCopy went through has had each file's size
                    // added there already.
                    if(item.IsFile || item.FilesFinished == 0)
                        this.SizeTransfered += item.FileSize;
                    // Important that the Current is set in order for this to work
                    progressReport.Total = _ListCollection.Count();
                    // Current holds the entry's index; the chunk callback sends -1 in this field
                    // instead.
                    progressReport.Current = loop;
                    progressReport.Errors = this.TotalErrors;
                    // The entry is finished, so the per-file bar shows 100.
                    progressReport.PercentSingle = 100;
                    //Item done!
                    // compute transfered / total * 100
                    if(this.SizeTotal == 0)
                        perc = 0;
                    else
                        perc = ((double)this.SizeTransfered / (double)this.SizeTotal * (double)100);
                    double elapsedTime = sw.Elapsed.TotalMilliseconds;

                    // -1 is reported as the per-item rate, the same negative value that
                    // ProgressReset uses to reset the graph; it is no speed sample, so the buffer
                    // keeps only the measured ones.
                    progressReport.TransferRate = -1;
                    // Remaining bytes turned into whole MB and divided by the average MB/s gives
                    // seconds, plus 1. With 100 MB left at 20 MB/s the ETA is 6.
                    progressReport.ETA = (long)((this.SizeTotal - this.SizeTransfered) / 1024 / 1024 / speedBuffer.AverageSpeedTotal) + 1; // ETA
                    // The overall percent is passed as the progress value, truncated to an int.
                    bw.ReportProgress((int)perc, progressReport);
                }

                // The counters change on the UI thread without waiting. An entry that is still
                // pending, such as a cancelled directory, changes none of them.
                this.Dispatcher.BeginInvoke(new Action(() => {
                    if(item.IsOK == "true") {
                        ItemsOK++;
                        ItemsPending--;
                    } else
                   if(item.IsOK == "false") {
                        ItemsErrors++;
                        ItemsPending--;
                    }
                }));
                // Restart asked for by ReRun during the run.
                if(this.restartwork) {
                    // Dont start until we process all events.
                    Dispatcher.Invoke(new Action(() => {
                        // Invoke, not BeginInvoke, so the counters are reset before the next pass
                        // begins.
                        this.ItemsPending = this._ListCollection.Count();
                        this.ItemsOK = 0;
                        this.ItemsErrors = 0;
                    }));
                    this.isPaused = false;
                    this.isCanceled = false;
                    this.SizeTransfered = 0;
                    // The walk goes back to the first entry, and entries already done are skipped
                    // there.
                    loop = 0; // start over
                    this.restartwork = false;
                } else
                    loop = this._ListCollection.IndexOf(item) + 1;
                // Unlocked only after its result and the next index are set.
                item.IsLocked = false;
            } // While

            // After the loop a pending cancel is passed on to the completion handler; otherwise a
            // final 100 percent report is sent.
            if(bw.CancellationPending) {
                e.Cancel = true;
            } else {
                double perc2 = 100;
                CopyProgressReport progressReport2 = new CopyProgressReport();
                progressReport2.Total = _ListCollection.Count();
                progressReport2.Current = loop;
                progressReport2.Errors = this.TotalErrors;
                // A fresh report with no current entry, sent after all work is done.
                bw.ReportProgress(Convert.ToInt32(perc2), progressReport2);
            }
        }

        /// <summary>
        /// Filename in C:\Folder\filename.ext returns a name that does not exist yet, eg C:\Folder\filename (2).ext
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        private string GetUniqueFilename(string filename) {
            // Numbering starts at 2 and skips names taken by a file or a directory: "report.txt"
            // becomes "report (2).txt", or "report (3).txt" when that exists too. Any exception
            // returns the input unchanged, which is what the callers check for.
            try {
                string folderPath = Alphaleonis.Win32.Filesystem.Path.GetDirectoryName(filename, false);
                string fileNameOnly = Alphaleonis.Win32.Filesystem.Path.GetFileNameWithoutExtension(filename, false);
                string extension = Alphaleonis.Win32.Filesystem.Path.GetExtension(filename, false);

                bool workWasDone = false;

                string tempFileName = "";
                int i = 2;
                while(!workWasDone) {
                    string s = String.Format(" ({0})", i);
                    tempFileName = Alphaleonis.Win32.Filesystem.Path.Combine(folderPath,
                        fileNameOnly + s + extension);

                    if(Alphaleonis.Win32.Filesystem.File.Exists(tempFileName) ||
                        Alphaleonis.Win32.Filesystem.Directory.Exists(tempFileName))
                        i++;
                    else
                        workWasDone = true;
                }

                return tempFileName;
            } catch {
                return filename;
            }

        }
        /// <summary>
        /// Just resets info to 0 after we cancel in case a single file is copied
        /// </summary>
        private void ProgressReset() {
            // A report with no totals and no entry, so the display goes back to empty.
            CopyProgressReport ExplorerStyleProgress = new CopyProgressReport();
            ExplorerStyleProgress.Total = 0;
            ExplorerStyleProgress.Current = 0;
            this.TotalErrors = 0;
            // The negative rate is what tells the receiver to reset the speed graph.
            ExplorerStyleProgress.TransferRate = -1; // Note: Negative does resets graph
            ExplorerStyleProgress.PercentSingle = 0;
            // Goes through bw, the worker DoWork stored, not through copyWorker.
            this.bw.ReportProgress(0, ExplorerStyleProgress);
        }

        /// <summary>
        /// When true every copy is buffered. When false, local copies are buffered and a copy
        /// touching a UNC path uses NoBuffering; moves ignore this setting.
        /// </summary>
        public bool UseBuffer { get; set; } = false;


        /// <summary>
        /// Only the UNC form counts as network; a path given through a drive letter counts as local
        /// here.
        /// </summary>
        bool IsOnNetwork(string f1, string f2) {
            if(Alphaleonis.Win32.Filesystem.Path.IsUncPath(f1) || Alphaleonis.Win32.Filesystem.Path.IsUncPath(f2))
                return true;
            return false;
        }
        private void CopyWorker_ProgressChanged(
            object sender, ProgressChangedEventArgs e) {
            // Raised on the thread that receives the worker's progress reports.
            this.Batch_OnProgressChange?.Invoke(this, e);
        }
        private void CopyWorker_Completed(object sender,
            RunWorkerCompletedEventArgs e) {
            string result;

            // Batch_OnFinish is raised only when the run neither was cancelled nor threw;
            // ClearWorker runs in every case.
            if(e.Cancelled) {
                result = "Canceled!";
            } else if(e.Error != null) {
                result = "Error: " + e.Error.Message;
            } else {
                result = "Done!";
                this.Batch_OnFinish?.Invoke(this, e);
            }

            this.ClearWorker();
        }
        #endregion

        /// <summary>
        /// Copies or moves a directory recursively and returns the problems found.
        /// </summary>
        /// <param name="worker"></param>
        /// <param name="item"></param>
        /// <param name="sourceDirName"></param>
        /// <param name="destDirName"></param>
        /// <param name="isMove"></param>
        /// <returns></returns>
        private List<cProblemFile> DirectoryCopy(BackgroundWorker worker, cListEntry item, String sourceDirName, String destDirName, bool isMove = false) {
            // Set true only when this call creates the destination folder; only then are the
            // source folder's dates copied at the end.
            bool directoryExisted = false;
            var problemList = new List<cProblemFile>();
            var dir = new Alphaleonis.Win32.Filesystem.DirectoryInfo(sourceDirName);
            // A missing source is recorded and the walk goes on; the failure that follows is
            // caught further down.
            if(!dir.Exists)
                problemList.Add(new cProblemFile(sourceDirName, "Source dir does not exists"));

            IEnumerable<Alphaleonis.Win32.Filesystem.DirectoryInfo> dirs;
            try {
                // Only immediate subfolders; deeper levels are handled by this method calling
                // itself for each one.
                dirs = dir.EnumerateDirectories("*", DirectoryEnumerationOptions.Folders);
            } catch {
                problemList.Add(new cProblemFile(sourceDirName, "GetDirectories Problem"));
                return problemList;
            }
            // A folder that cannot be created is recorded, and its files are still attempted.
            if(!Alphaleonis.Win32.Filesystem.Directory.Exists(destDirName)) {
                try {
                    Alphaleonis.Win32.Filesystem.Directory.CreateDirectory(destDirName);
                    directoryExisted = true;
                } catch(Exception e) {
                    problemList.Add(new cProblemFile(destDirName, "Could not create dir. " + e.Message.ToString().TrimEnd('\r', '\n')));
                }
            }
            try {
                // Files of this level only, read all at once.
                Alphaleonis.Win32.Filesystem.FileInfo[] files = dir.GetFiles();
                foreach(Alphaleonis.Win32.Filesystem.FileInfo file in files) {
                    // A cancel between files returns the problems found so far; callers higher up
                    // return at their own checks.
                    if(worker.CancellationPending) {
                        return problemList;
                    }
                    long fileSize = file.Length;
                    string temppath = Alphaleonis.Win32.Filesystem.Path.Combine(destDirName, file.Name);
                    // The file counter text is updated for each copy, but for a move only when a
                    // file is larger than 300000 bytes.
                    if((isMove && fileSize > 300000) || !isMove)
                        item.Message = (String)Application.Current.FindResource("MSG_InProgress") + (item.FilesFinished + 1).ToString() + "/" + item.FilesTotal.ToString();
                    // A directory with the file's name at the target is a problem for that file
                    // only.
                    if(Alphaleonis.Win32.Filesystem.Directory.Exists(temppath)) {
                        problemList.Add(new cProblemFile(file.FullName, (String)Application.Current.FindResource("MSG_ErrorDirectoryExists")));
                    } else
                    // if file exists, check if we actually have done it.
                    if(Alphaleonis.Win32.Filesystem.File.Exists(temppath)) {
                        // The same conflict handling as for a single file, but applied per file.
                        // The mode checks below are separate ifs, and after a "…all" answer the
                        // stored task mode answers later files without asking again.
                        try {
                            // Check which mode?
                            if(this.GetTaskMode(item.TaskID) == "ask") {
                                item.Message = (String)Application.Current.FindResource("MSG_Conflict");
                                this.dialogResult = "";
                                // The worker is blocked and the stopwatch paused until the dialog
                                // has been answered.
                                this.WaitingForInput = true;
                                sw.Stop();
                                this.Dispatcher.Invoke(() => {
                                    this.OpenConflictDialog(file.FullName, temppath, item.TaskID);
                                });
                                while(this.WaitingForInput) {
                                    Thread.Sleep(300);
                                }
                                sw.Start();
                            }
                            // After an "error" answer, the matching mode checks below do not run,
                            // so the file is left as it is and recorded as a problem. The code
                            // still falls through and counts its bytes.
                            if(this.dialogResult == "error") {
                                item.Message = (String)Application.Current.FindResource("MSG_Error");
                                problemList.Add(new cProblemFile(file.FullName, item.Message));
                                item.IsOK = "false";
                                this.dialogResult = "";
                                item.IsLocked = false;
                            }

                            // A cancel ends this level at once, leaving the rest of the files. The
                            // pending cancel makes the calling levels and DoWork stop too.
                            if(this.dialogResult == "cancel") {
                                item.Message = (String)Application.Current.FindResource("MSG_Canceled");
                                item.IsOK = "false";
                                this.dialogResult = "";
                                item.IsLocked = false;
                                bw.CancelAsync(); // Skip rest
                                return problemList;
                            }

                            # region Skip  
                            // A skipped file ("skip" mode or answer) needs no branch: it is left
                            // alone, in a move too, as for a single file; its source folder is then
                            // not empty and stays. The destination copy is kept.
                            #endregion
                            #region Update
                            if(this.GetTaskMode(item.TaskID) == "update" || this.dialogResult == "update") {
                                // Replaces the target only when the source was written more than 5
                                // seconds after it.
                                if(IsNewer(file.FullName, temppath)) {
                                    CopyMoveResult returnFile = CopyMove(file.FullName, temppath, isMove);
                                    if(returnFile.ErrorCode != 0) {
                                        problemList.Add(new cProblemFile(file.FullName, this.ErrToMsg(returnFile.ErrorCode))); 
                                    }
                                }
                                // Dont Delete if No Error except From Move!!!
                                else {
                                    // When the target is kept in a move, the source file is
                                    // deleted, so the source folder can empty and be removed.
                                    if(isMove) {
                                        try {
                                            file.Delete();
                                        } catch(Exception e) {
                                            problemList.Add(new cProblemFile(file.FullName, e.Message.ToString()));
                                        }
                                    }
                                }
                            }
                            #endregion
                            #region Replace
                            // Overwrites the target regardless of dates.
                            if(this.GetTaskMode(item.TaskID) == "overwrite" || this.dialogResult == "overwrite") {
                                CopyMoveResult returnFile = CopyMove(file.FullName, temppath, isMove);
                                if(returnFile.ErrorCode != 0) {
                                    problemList.Add(new cProblemFile(file.FullName, this.ErrToMsg(returnFile.ErrorCode)));
                                }
                            }
                            #endregion
                            #region Rename
                            if(this.GetTaskMode(item.TaskID) == "rename" || this.dialogResult == "rename") {
                                string newName = GetUniqueFilename(temppath);
                                if(item.FullNameFinal.Equals(newName)) {
                                    problemList.Add(new cProblemFile(file.FullName, "Could not find unique filename"));
                                } else {
                                    // Copies or moves to a free "name (n)" path next to the
                                    // target.
                                    CopyMoveResult returnFile = CopyMove(file.FullName, GetUniqueFilename(temppath), isMove);
                                    if(returnFile.ErrorCode != 0) {
                                        problemList.Add(new cProblemFile(file.FullName, this.ErrToMsg(returnFile.ErrorCode)));
                                    }
                                }
                            }
                            #endregion
                            // Per-entry byte total for files that had a conflict.
                            item.BytesTransfered += fileSize;
                        } catch(Exception e) {
                            // Any exception while resolving the conflict becomes a problem for
                            // this file, and the loop goes on.
                            string tempPath = e.Message.ToString().TrimEnd('\r', '\n');
                            problemList.Add(new cProblemFile(file.FullName, tempPath));
                        }
                    } else {
                        // No conflict: a plain copy or move; a non-zero code is turned into a
                        // problem.
                        CopyMoveResult returnFile = CopyMove(file.FullName, temppath, isMove);
                        if(returnFile.ErrorCode != 0) {
                            problemList.Add(new cProblemFile(file.FullName, this.ErrToMsg(returnFile.ErrorCode)));

                        }
                    }
                    // Counted for every file, whether it worked or not. Files of 10, 20 and 30
                    // bytes give FilesFinished 3 and SizeTransfered + 60, so DoWork does not add
                    // the entry size again.
                    item.FilesFinished++;
                    this.SizeTransfered += fileSize;
                }
                // Subfolders are handled after the files of this level, and their problems are
                // merged into this list.
                foreach(Alphaleonis.Win32.Filesystem.DirectoryInfo subdir in dirs) {
                    if(worker.CancellationPending) {
                        return problemList;
                    }
                    string temppath = Alphaleonis.Win32.Filesystem.Path.Combine(destDirName, subdir.Name);
                    problemList.AddRange(DirectoryCopy(worker, item, subdir.FullName, temppath, isMove));
                }
                // In a move the source folder is deleted only when it is empty, without recursing,
                // so skipped or failed files keep their folder.
                if(isMove)
                    if(IsDirectoryEmpty(sourceDirName)) {
                        try {
                            Alphaleonis.Win32.Filesystem.Directory.Delete(sourceDirName, false);
                        } catch(Exception e) {
                            problemList.Add(new cProblemFile(sourceDirName, "Could not delete empty folder" + Environment.NewLine + e.Message.ToString()));
                        }
                    }

            } catch(Exception e) {
                // Failures in reading or walking this level are recorded against the destination
                // path.
                problemList.Add(new cProblemFile(destDirName, "Source Folder does not exist. " + e.Message.ToString().TrimEnd('\r', '\n')));
            }
            // If the folder was created, keep the source folder dates.
            if(Melratra.Properties.Settings.Default.KeepFolderDate && directoryExisted) {
                // Set after the contents, because adding entries to a folder changes its
                // last-write time.
                Alphaleonis.Win32.Filesystem.Directory.SetCreationTime(destDirName, dir.CreationTime);
                Alphaleonis.Win32.Filesystem.Directory.SetLastWriteTime(destDirName, dir.LastWriteTime);
            }
            return problemList;
        }

        public bool IsDirectoryEmpty(string path) {
            // Any file or subfolder counts as content.
            return !Alphaleonis.Win32.Filesystem.Directory.EnumerateFileSystemEntries(path).Any();
        }

        /// <summary>
        /// Source must be more than 5 seconds newer by last write time. A source written 7 seconds
        /// after the target gives true; 3 seconds later, older, or any exception gives false.
        /// </summary>
        private bool IsNewer(string sourceFile, string destFile) {
            try {
                var sInfo = new FileInfo(sourceFile);
                var dInfo = new FileInfo(destFile);
                var diff = sInfo.LastWriteTime - dInfo.LastWriteTime;
                if(Math.Abs(diff.TotalSeconds) > 5 && diff.TotalSeconds > 0)
                    return true;
                return false;
            } catch {
                return false;
            }
        }
        /// <summary>
        /// Removes done entries; removeItem skips locked ones and adjusts the counters.
        /// </summary>
        public void ClearOKs() {
            bool lockTaken = false;
            try {
                Monitor.Enter(ListLock, ref lockTaken);
                // A snapshot of the matches is taken first because removing from the collection
                // while walking it would throw.
                var removeList = _ListCollection.Where(x => x._isOK == "true").ToList();
                foreach(var file in removeList)
                    removeItem(file);
            } finally {
                if(lockTaken)
                    Monitor.Exit(ListLock);
            }
        }
        /// <summary>
        /// Clears Items in Selection and removes them
        /// </summary>
        /// <param name="sel"></param>
        public void ClearSelection(IEnumerable<cListEntry> sel) {
            // Removes the selected entries that are not locked. The caller's sequence is read
            // while ListLock is held.
            bool lockTaken = false;
            try {
                Monitor.Enter(ListLock, ref lockTaken);
                var removeList = sel.Where(x => !x.IsLocked).ToList();
                foreach(var file in removeList) {
                    this.removeItem(file);
                }
                // The error count becomes the number of failed entries still in the list.
                var tempList = _ListCollection.Where(x => x._isOK == "false").ToList();
                this.TotalErrors = tempList.Count();
            } finally {
                if(lockTaken)
                    Monitor.Exit(ListLock);
            }
        }

        /// <summary>
        /// Removes every unlocked entry, so the entry being worked on stays.
        /// </summary>
        public void ClearAll() {
            bool lockTaken = false;
            try {
                Monitor.Enter(ListLock, ref lockTaken);
                // Locked entries are filtered here, and removeItem checks again.
                var removeList = _ListCollection.Where(x => !x.IsLocked).ToList();
                foreach(var file in removeList) {
                    this.removeItem(file);
                }
                this.TotalErrors = _ListCollection.Where(x => x._isOK == "false").ToList().Count();
            } finally {
                if(lockTaken)
                    Monitor.Exit(ListLock);
            }
        }
        /// <summary>
        /// The callers hold ListLock. Sizes are subtracted only for entries of the current run's
        /// batch or later. A run that started when TaskIDLast was 3 leaves sizes alone for a task-2
        /// entry, but a 100-byte task-3 entry takes 100 off SizeTotal, and off the transferred
        /// bytes too if it is done.
        /// </summary>
        private void removeItem(cListEntry item) {
            if(item.IsLocked)
                return;
            if(item.TaskID >= this.TaskIDLastWorkingFrom) {
                this.SizeTotal -= item.FileSize;
                if(item._isOK == "true")
                    sizeTransfered -= item.FileSize;
            }

            // Lowers the counter that matches the entry's state; these are dependency properties,
            // so the caller must be on the object's thread.
            switch(item.IsOK) {
                case "true":
                    this.ItemsOK--;
                    break;
                case "false":
                    this.ItemsErrors--;
                    break;
                default:
                    this.ItemsPending--;
                    break;
            }
            this._ListCollection.Remove(item);
        }

        /// <summary>
        /// Writes one line per failed entry: source, " -&gt; ", target, then its message. It shows
        /// a save dialog, so it needs the UI thread.
        /// </summary>
        public void SaveMessages() {
            // Create SaveFileDialog 
            Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog();
            // Set filter for file extension and default file extension 
            dlg.Filter = "Text file (*.txt)|*.txt|Log file (*.log)|*.log";
            // Display SaveFileDialog by calling ShowDialog method 
            Nullable<bool> result = dlg.ShowDialog();
            // Only an explicit false leaves without writing.
            if(result == false)
                return;
            // Write the failed items to the selected file
            string contents = String.Empty;
            try {
                // The list is read without ListLock. Write failures are ignored.
                for(int i = 0; i < _ListCollection.Count; i++) {
                    if(this._ListCollection[i].IsOK == "false") {
                        string temp = _ListCollection[i].FullPath + " -> " + this._ListCollection[i].FullPathNew + " Message: " + this._ListCollection[i].Message + Environment.NewLine;
                        contents += temp;
                    }
                }
                Alphaleonis.Win32.Filesystem.File.WriteAllText(dlg.FileName, contents);
            } catch {
                //dont care
            }
        }

        /// <summary>
        /// Buffering is turned off only when useBuffer is false. The overwrite flag is always true,
        /// and swLastTime is set so that the first chunk of this file is timed from its own start.
        /// </summary>
        CopyMoveResult XCopy(string oldFile, string newFile, bool useBuffer) {
            global::Alphaleonis.Win32.Filesystem.CopyOptions opt = 0;
            if(!useBuffer)
                opt = CopyOptions.NoBuffering;
            // The chunk callback measures each chunk from this point.
            swLastTime = sw.Elapsed.TotalMilliseconds;// Reset for progress

            CopyMoveResult returnFile;
            Alphaleonis.Win32.Filesystem.FileInfo f = new FileInfo(oldFile);
            returnFile = f.CopyTo(newFile, opt, true, CopyMoveProgressHandler, null, PathFormat.FullPath);
            return returnFile;
        }

        CopyMoveResult XMove(string oldFile, string newFile) {

            // Same timing reset as in XCopy. The options allow copying with delete across volumes,
            // replace an existing target and write through.
            swLastTime = sw.Elapsed.TotalMilliseconds;// Reset for progress
                                                      // Allow the MoveFileEx API function to "simulate" a move on the same volume by copying the data to the new location then deleting the source.

            global::Alphaleonis.Win32.Filesystem.MoveOptions moveOption = MoveOptions.ReplaceExisting | MoveOptions.CopyAllowed | MoveOptions.WriteThrough;

            // Progress comes through the same chunk callback as copies.
            Alphaleonis.Win32.Filesystem.FileInfo f = new FileInfo(oldFile);
            CopyMoveResult returnFile = f.MoveTo(newFile, moveOption, CopyMoveProgressHandler, null, PathFormat.FullPath);
            return returnFile;
        }

        // This is per item
        private double GetItemSpeed(long itemsize) {
            // MB/s for the current entry since it started: 50 MB in 2000 ms gives 25.
            double ellapsedtime = sw.Elapsed.TotalMilliseconds - itemStartTime;
            double itemspeedMBs = ((double)itemsize / 1024 / 1024) * (1000 / ellapsedtime);
            return itemspeedMBs;

        }
        /// <summary>
        /// Stopwatch milliseconds at which the current entry started, set by DoWork.
        /// </summary>
        long itemStartTime = 0;


        /// <summary>
        /// Reports the progress of a single file copy or move and handles pause and cancel.
        /// </summary>
        /// <param name="total"></param>
        /// <param name="transferred"></param>
        /// <param name="streamSize"></param>
        /// <param name="StreamByteTrans"></param>
        /// <param name="dwStreamNumber"></param>
        /// <param name="reason"></param>
        /// <param name="progressArgs"></param>
        /// <returns></returns>
        private CopyMoveProgressResult CopyMoveProgressHandler(long total, long transferred, long streamSize, long StreamByteTrans, int dwStreamNumber, CopyMoveProgressCallbackReason reason, object progressArgs) {
            // Only ChunkFinished does any work; every other reason just continues.
            switch(reason) {
                case CopyMoveProgressCallbackReason.ChunkFinished:
                    // Working on one chunk.

                    double ellapsedtime = sw.Elapsed.TotalMilliseconds - swLastTime;
                    // Timestamp kept so the next chunk is measured from here.
                    swLastTime = sw.Elapsed.TotalMilliseconds;// Reset for progress



                    // Bytes since the previous callback. TransferedChunk is reset to 0 by CopyMove
                    // for each file, so callbacks at 1 MB and then 3 MB give a delta of 2 MB.
                    double TransferredChunkDelta = transferred - this.TransferedChunk; // Chunk sized progress.
                    this.TransferedChunk = transferred; // Reset counter if needed.




                    // Turns the delta into MB/s: 2 MB in 500 ms gives 2 * (1000 / 500) = 4.
                    double byteToMb = Convert.ToDouble(TransferredChunkDelta) / 1024 / 1024;
                    double transferRateInMbs = byteToMb * (1000 / ellapsedtime);
                    this.speedBuffer.Enqueue(transferRateInMbs);


                    // Percent of the current file, truncated: 3 of 4 MB gives 75.
                    var perc = (int)(((double)transferred / (double)total) * 100);

                    CopyProgressReport progressReport = new CopyProgressReport();
                    progressReport.TransferRate = speedBuffer.AverageSpeedNow;
                    progressReport.PercentSingle = perc;
                    // -1 marks a report from inside a file rather than the end of an entry.
                    progressReport.Current = -1;
                    // Like DoWork's ETA, but also subtracts the bytes of the current file already
                    // done.
                    progressReport.ETA = (long)((this.SizeTotal - this.SizeTransfered - transferred) / 1024 / 1024 / speedBuffer.AverageSpeedTotal) + 1; // ETA

                    // Adds the current file's bytes, since SizeTransfered grows only once a file
                    // or entry ends.
                    double totalperc = ((double)(this.SizeTransfered + transferred) / (double)this.SizeTotal) * (double)100;
                    // Reports only when the file percent changes, so each file sends about 100
                    // reports at most.
                    if(this.oldpercentage != perc) {
                        bw.ReportProgress((int)totalperc, progressReport);
                        this.oldpercentage = perc;
                    }

                    // Pause spins in 100 ms steps, and a cancel while paused aborts the file.
                    // swLastTime is refreshed each step, so the paused time does not lower the
                    // next rate sample.
                    while(this.isPaused) {
                        Thread.Sleep(100);
                        if(this.isCanceled == true)
                            return CopyMoveProgressResult.Cancel;
                        this.swLastTime = sw.Elapsed.TotalMilliseconds;
                    }
                    // Cancel returns Cancel, and AlphaFS then stops the transfer; CopyMove hands
                    // its result code back to the caller.
                    if(this.isCanceled == true)
                        return CopyMoveProgressResult.Cancel;

                    return global::Alphaleonis.Win32.Filesystem.CopyMoveProgressResult.Continue;
                default:
                    return global::Alphaleonis.Win32.Filesystem.CopyMoveProgressResult.Continue;
            }
        }

        #region Conflicts

        /// <summary>
        /// Runs on the UI thread through Dispatcher.Invoke from the worker. On every path it sets
        /// dialogResult before clearing WaitingForInput, so the worker reads the answer as soon as
        /// its wait ends.
        /// </summary>
        private void OpenConflictDialog(string src, string dst, int task) {
            var dialog = new DialogConflict();
            dialog.Owner = Application.Current.MainWindow;
            bool success = dialog.SetSourceAndDestination(src, dst);
            // When the dialog cannot be set up, its Response is used without showing it.
            if(!success) {
                this.dialogResult = dialog.Response;
                this.WaitingForInput = false;
                return;
            }
            dialog.ShowData();
            var result = dialog.ShowDialog();
            if(result == true) {
                // "…all" answers store the plain mode for the task, so later conflicts in it do
                // not ask. dialogResult still gets the "…all" text, which matches none of the
                // single checks, but the stored mode does.
                switch(dialog.Response) {
                    case "updateall":
                        SetTaskMode(task, "update");
                        break;

                    case "overwriteall":
                        SetTaskMode(task, "overwrite");
                        break;

                    case "skipall":
                        SetTaskMode(task, "skip");
                        break;

                    case "renameall":
                        SetTaskMode(task, "rename");
                        break;

                    default:
                        break;
                }

                this.dialogResult = dialog.Response;
            } else {
                // Closing without confirming counts as cancel and stops the run.
                this.dialogResult = "cancel";
            }

            this.WaitingForInput = false;
        }

        /// <summary>
        /// An ID with no mode gives an empty string, which equals none of the mode names the
        /// workers check.
        /// </summary>
        private string GetTaskMode(int task) {
            string mode = string.Empty;
            var res = this.TaskModesDict.TryGetValue(task, out mode);
            if(res)
                return mode;
            return string.Empty;
        }

        private void SetTaskMode(int task, string mode) {
            // Adds the mode or replaces the stored one; the last call for an ID wins.
            this.TaskModesDict.AddOrUpdate(task, mode, (key, oldValue) => mode);
        }

        private Alphaleonis.Win32.Filesystem.CopyMoveResult CopyMove(string sourceFile, string destFile, bool isMove) {
            // Reset so that the first chunk delta of this file is measured from zero.
            TransferedChunk = 0;
            CopyMoveResult returnFile = null;
            if(isMove) {
                returnFile = XMove(sourceFile, destFile);
            } else {
                // UseBuffer forces buffered copies; otherwise a copy with a UNC side turns
                // buffering off.
                if(this.UseBuffer)
                    returnFile = XCopy(sourceFile, destFile, true);
                else
                    returnFile = XCopy(sourceFile, destFile, !IsOnNetwork(sourceFile, destFile));
            }
            return returnFile;
        }

        /// <summary>
        /// Bytes of the current file done at the last chunk callback.
        /// </summary>
        long TransferedChunk = 0; // Tracks work per chunk.

        /// <summary>
        /// Stopwatch time of the last chunk callback or file start, in ms.
        /// </summary>
        double swLastTime = 0;
        /// <summary>
        /// Last file percent reported, used to drop repeated reports.
        /// </summary>
        int oldpercentage = 0;
        /// <summary>
        /// Runs for the whole run and is stopped while the conflict dialog is open.
        /// </summary>
        private Stopwatch sw = new Stopwatch();
        /// <summary>
        /// Written on the UI thread by OpenConflictDialog and read by the worker once
        /// WaitingForInput is false.
        /// </summary>
        private string dialogResult = "";

        /// <summary>
        /// Maps task ID to conflict mode: "ask", "skip", "update", "overwrite", "rename" or a value
        /// from the settings. It is written from the UI thread and read by the worker.
        /// </summary>
        private ConcurrentDictionary<int, string> TaskModesDict = new ConcurrentDictionary<int, string>();

        #endregion

        /// <summary>
        /// Puts the system message first and the number after it: code N becomes "&lt;system
        /// message&gt;. (Error code N)".
        /// </summary>
        private string ErrToMsg(int errorCode) {
            return String.Format(System.Globalization.CultureInfo.CurrentCulture,
                "{1}. (Error code {0})", errorCode, new System.ComponentModel.Win32Exception(errorCode).Message);
        }



    }



}
