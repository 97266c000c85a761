/*
 * Builds a folder listing for the control in two reactive passes. List normalizes the filter,
 * checks the folder and probes it. It then builds a first observable with just enough sorted
 * entries to fill the visible height, and a second observable with the rest. The first is
 * subscribed at once; when it ends, OnFinallyPass1 subscribes the second, whose chunks are
 * released at most once every 100 ms. Both hand their chunks to outputFiles on the captured
 * synchronization context. The observer field holds whichever subscription is live, so Stop can
 * end either one.
 */
using Alphaleonis.Win32.Filesystem;

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;



namespace Melratra
{
    public partial class FFControl : UserControl
    {
        #region List

        /// <summary>
        /// Lists myfolder with the given wildcard filter, sorted by SortFiles. A new run starts
        /// only when observer is null, so callers such as OpenPath call Stop and clear the
        /// collection first.
        /// </summary>
        public void List(string myfolder, string filter)
        {

            // Converts the item font size from points to device-independent pixels (96/72) and
            // adds a border at top and bottom. A 12 pt font with a 2 px border gives 16 + 4 = 20
            // px per row.
            double itemHeight = Properties.Settings.Default.ItemFontSize * 96d / 72d + Properties.Settings.Default.ItemBorder * 2;

            // Rows that fit in the current height, plus two spare; a 400 px panel with 20 px rows
            // gives 22. This count is where the first pass ends and the second begins. It is held
            // at 10 or more, so a control with no height yet still gets 10 rather than 2.
            int numItems = (int)(this.ActualHeight / itemHeight + 2);
            if (numItems < 10) numItems = 10;

            try
            {
                // A blank filter, or one that is itself the path of an existing file or folder,
                // lists everything. A filter that makes the existence checks throw is also
                // replaced by "*".
                if (string.IsNullOrWhiteSpace(filter)) filter = "*";
                else if (Alphaleonis.Win32.Filesystem.File.Exists(filter)) filter = "*";
                else if (Alphaleonis.Win32.Filesystem.Directory.Exists(filter)) filter = "*";
            }
            catch { filter = "*"; }

            // Work still queued on the three STA factories is cleared before the new listing
            // starts.
            FactorySTA.MyStaIcon.ClearTasks();
            FactorySTA.MyStaThumb.ClearTasks();
            FactorySTA.MyStaMetadata.ClearTasks();
            WatermarkTXT.Text = "";
            _ItemsTotalMB = 0;

            // A folder path rejected by cHelperFiles.Check shows a watermark and ends the call
            // before any enumeration.
            if (!cHelperFiles.Check(myfolder))
            {
                WatermarkTXT.Text = (string)Application.Current.FindResource("Watermark_InvalidFolderCharacters"); ;

                return;
            }



            // Captured here, on the calling thread, so that ObserveOn can bring every chunk back
            // to it; the enumeration itself runs on NewThreadScheduler threads.
            SynchronizationContext context = SynchronizationContext.Current;

            // A folder that does not exist ends the call without any message.
            if (!Alphaleonis.Win32.Filesystem.Directory.Exists(myfolder)) return;

            DirectoryInfo d;

            try
            {
                // Only one leading whitespace character is stripped; " C:\Data" becomes "C:\Data".
                if (string.IsNullOrWhiteSpace(myfolder.Substring(0, 1))) myfolder = myfolder.Substring(1);

                d = new DirectoryInfo(myfolder);

                // This probe passes no ContinueOnException, so a folder that cannot be read throws
                // here, where the error can be reported. The pipelines below pass
                // ContinueOnException and enumerate again.
                var fsi = d.EnumerateFileSystemInfos(filter);

                fsi.Any(); //Enumerate and handle any exceptions

            }
            catch (UnauthorizedAccessException)
            {
                // Access denial is shown in the watermark, where the list would otherwise be.
                WatermarkTXT.Text = (string)Application.Current.FindResource("Watermark_NoAccess");
                return;
            }
            catch (Exception)
            {

                // Any other failure while opening the folder goes to the event aggregator instead
                // of the watermark.
                MyEventAggregator.TwoMessages(false, "", "Error opening path.");
                return;

            }


            // Cleared first, so a pipeline from a previous listing cannot be subscribed when no
            // case below matches.
            bufferedFSI = null;


            try
            {


                //sorting
                if (SortFiles.SortDirection == ListSortDirection.Ascending)
                {
                    // Each case builds the same pair of pipelines with a different sort key. Each
                    // pipeline enumerates and sorts the whole folder on its own, because OrderBy
                    // has to read every entry before Take or Skip can pass one on.
                    switch (SortFiles.SortBy)
                    {
                        // Reading Name can throw for unusual entries; such entries sort under
                        // "-Invalid Name" instead of failing the listing.
                        case "FileName":
                            //Observer for the first visible items, Buffer to fill faster
                            bufferedFSI = d
                                .EnumerateFileSystemInfos(filter, DirectoryEnumerationOptions.ContinueOnException)
                                .OrderBy(p => { try { return p.Name; } catch { return "-Invalid Name"; } })
                                .Take(numItems)
                                .ToObservable(NewThreadScheduler.Default)
                                .Buffer(50)
                                .ObserveOn(context)
                                .Finally(OnFinallyPass1);

                            //Observer for the remaining items
                            bufferedFSI2 = d
                                .EnumerateFileSystemInfos(filter, DirectoryEnumerationOptions.ContinueOnException)
                                .OrderBy(p => { try { return p.Name; } catch { return "-Invalid Name"; } })
                                .Skip(numItems)
                                .ToObservable(NewThreadScheduler.Default)
                                .Buffer(1000);

                            //Zip with a timer to send one every x so not too many dispatches
                            bufferedFSI2 = Observable.Interval(TimeSpan.FromSeconds(0.1))
                                .StartWith(0)
                                .Zip(bufferedFSI2, (a, b) => b)
                                .ObserveOn(context)
                                .DelaySubscription(new TimeSpan(0, 0, 0, 0, 1))
                                .Finally(OnFinally);

                            break;

                        // An entry whose LastWriteTime cannot be read is keyed by the current
                        // time, so it sorts among the newest entries.
                        case "FileDate":
                            // First pass: the numItems earliest entries, in chunks of 50, so the
                            // visible rows fill in a few UI dispatches. Finally runs
                            // OnFinallyPass1 when this pass completes, fails or is disposed.
                            bufferedFSI = d
                                .EnumerateFileSystemInfos(filter, DirectoryEnumerationOptions.ContinueOnException)
                                .OrderBy(p => { try { return p.LastWriteTime; } catch { return DateTime.Now; } })
                                .Take(numItems)
                                .ToObservable(NewThreadScheduler.Default)
                                .Buffer(50)
                                .ObserveOn(context)
                                .Finally(OnFinallyPass1);

                            // Second pass: the same sorted query with the first numItems skipped,
                            // in chunks of 1000. Nothing is enumerated for it until OnFinallyPass1
                            // subscribes it.
                            bufferedFSI2 = d
                                .EnumerateFileSystemInfos(filter, DirectoryEnumerationOptions.ContinueOnException)
                                .OrderBy(p => { try { return p.LastWriteTime; } catch { return DateTime.Now; } })
                                .Skip(numItems)
                                .ToObservable(NewThreadScheduler.Default)
                                .Buffer(1000);

                            // Zip pairs each chunk with a timer tick, and StartWith(0) makes the
                            // first tick immediate. With 3500 remaining entries, the four chunks
                            // arrive at about 0, 100, 200 and 300 ms. The 1 ms DelaySubscription
                            // defers the start past the Subscribe call, and Finally runs OnFinally
                            // once this pass ends or is stopped.
                            bufferedFSI2 = Observable.Interval(TimeSpan.FromSeconds(0.1))
                                .StartWith(0)
                                .Zip(bufferedFSI2, (a, b) => b)
                                .ObserveOn(context)
                                .DelaySubscription(new TimeSpan(0, 0, 0, 0, 1))
                                .Finally(OnFinally);

                            break;
                        // Entries of equal size keep the order in which the folder enumerated
                        // them, since OrderBy is a stable sort.
                        case "FileSize":
                            bufferedFSI = d
                                .EnumerateFileSystemInfos(filter, DirectoryEnumerationOptions.ContinueOnException)
                                .OrderBy(p => p.EntryInfo.FileSize)
                                .Take(numItems)
                                .ToObservable(NewThreadScheduler.Default)
                                .Buffer(50)
                                .ObserveOn(context)
                                .Finally(OnFinallyPass1);

                            bufferedFSI2 = d
                                .EnumerateFileSystemInfos(filter, DirectoryEnumerationOptions.ContinueOnException)
                                .OrderBy(p => p.EntryInfo.FileSize)
                                .Skip(numItems)
                                .ToObservable(NewThreadScheduler.Default)
                                .Buffer(1000);

                            bufferedFSI2 = Observable.Interval(TimeSpan.FromSeconds(0.1))
                                .StartWith(0)
                                .Zip(bufferedFSI2, (a, b) => b)
                                .ObserveOn(context)
                                .DelaySubscription(new TimeSpan(0, 0, 0, 0, 1))
                                .Finally(OnFinally);

                            break;
                        // Entries with the same extension also keep their enumeration order, for
                        // the same reason.
                        case "FileType":

                            bufferedFSI = d
                                .EnumerateFileSystemInfos(filter, DirectoryEnumerationOptions.ContinueOnException)
                                .OrderBy(p => p.Extension)
                                .Take(numItems)
                                .ToObservable(NewThreadScheduler.Default)
                                .Buffer(50)
                                .ObserveOn(context)
                                .Finally(OnFinallyPass1);

                            bufferedFSI2 = d
                                .EnumerateFileSystemInfos(filter, DirectoryEnumerationOptions.ContinueOnException)
                                .OrderBy(p => p.Extension)
                                .Skip(numItems)
                                .ToObservable(NewThreadScheduler.Default)
                                .Buffer(1000);

                            bufferedFSI2 = Observable.Interval(TimeSpan.FromSeconds(0.1))
                                .StartWith(0)
                                .Zip(bufferedFSI2, (a, b) => b)
                                .ObserveOn(context)
                                .DelaySubscription(new TimeSpan(0, 0, 0, 0, 1))
                                .Finally(OnFinally);

                            break;
                    }
                }
                else
                {
                    //Descending Direction
                    switch (SortFiles.SortBy)
                    {
                        // The descending cases differ from the ascending ones only in the sort
                        // call and in buffering the first pass as one chunk of numItems, so the
                        // visible rows arrive in a single dispatch.
                        case "FileName":
                            //Observer for the first visible items
                            bufferedFSI = d
                                .EnumerateFileSystemInfos(filter, DirectoryEnumerationOptions.ContinueOnException)
                                .OrderByDescending(p => { try { return p.Name; } catch { return "-Invalid Name"; } })
                                .Take(numItems)
                                .ToObservable(NewThreadScheduler.Default)
                                .Buffer(numItems)
                                .ObserveOn(context)
                                .Finally(OnFinallyPass1);

                            //Observer for the remaining items
                            bufferedFSI2 = d
                                .EnumerateFileSystemInfos(filter, DirectoryEnumerationOptions.ContinueOnException)
                                .OrderByDescending(p => { try { return p.Name; } catch { return "-Invalid Name"; } })
                                .Skip(numItems)
                                .ToObservable(NewThreadScheduler.Default)
                                .Buffer(1000);

                            //Zip with a timer to send one every x
                            bufferedFSI2 = Observable.Interval(TimeSpan.FromSeconds(0.1))
                                .StartWith(0)
                                .Zip(bufferedFSI2, (a, b) => b)
                                .ObserveOn(context)
                                .DelaySubscription(new TimeSpan(0, 0, 0, 0, 1))
                                .Finally(OnFinally);

                            break;

                        case "FileDate":
                            bufferedFSI = d
                                .EnumerateFileSystemInfos(filter, DirectoryEnumerationOptions.ContinueOnException)
                                .OrderByDescending(p => { try { return p.LastWriteTime; } catch { return DateTime.Now; } })
                                .Take(numItems)
                                .ToObservable(NewThreadScheduler.Default)
                                .Buffer(numItems)
                                .ObserveOn(context)
                                .Finally(OnFinallyPass1);

                            bufferedFSI2 = d
                                .EnumerateFileSystemInfos(filter, DirectoryEnumerationOptions.ContinueOnException)
                                .OrderByDescending(p => { try { return p.LastWriteTime; } catch { return DateTime.Now; } })
                                .Skip(numItems)
                                .ToObservable(NewThreadScheduler.Default)
                                .Buffer(1000);

                            bufferedFSI2 = Observable.Interval(TimeSpan.FromSeconds(0.1))
                                .StartWith(0)
                                .Zip(bufferedFSI2, (a, b) => b)
                                .ObserveOn(context)
                                .DelaySubscription(new TimeSpan(0, 0, 0, 0, 1))
                                .Finally(OnFinally);

                            break;
                        // OrderByDescending is stable too: entries with equal keys stay in
                        // enumeration order rather than being reversed.
                        case "FileSize":
                            bufferedFSI = d
                                .EnumerateFileSystemInfos(filter, DirectoryEnumerationOptions.ContinueOnException)
                                .OrderByDescending(p => p.EntryInfo.FileSize)
                                .Take(numItems)
                                .ToObservable(NewThreadScheduler.Default)
                                .Buffer(numItems)
                                .ObserveOn(context)
                                .Finally(OnFinallyPass1);

                            bufferedFSI2 = d
                                .EnumerateFileSystemInfos(filter, DirectoryEnumerationOptions.ContinueOnException)
                                .OrderByDescending(p => p.EntryInfo.FileSize)
                                .Skip(numItems)
                                .ToObservable(NewThreadScheduler.Default)
                                .Buffer(1000);

                            bufferedFSI2 = Observable.Interval(TimeSpan.FromSeconds(0.1))
                                .StartWith(0)
                                .Zip(bufferedFSI2, (a, b) => b)
                                .ObserveOn(context)
                                .DelaySubscription(new TimeSpan(0, 0, 0, 0, 1))
                                .Finally(OnFinally);

                            break;
                        case "FileType":
                            bufferedFSI = d
                                .EnumerateFileSystemInfos(filter, DirectoryEnumerationOptions.ContinueOnException)
                                .OrderByDescending(p => p.Extension)
                                .Take(numItems)
                                .ToObservable(NewThreadScheduler.Default)
                                .Buffer(numItems)
                                .ObserveOn(context)
                                .Finally(OnFinallyPass1);

                            bufferedFSI2 = d
                                .EnumerateFileSystemInfos(filter, DirectoryEnumerationOptions.ContinueOnException)
                                .OrderByDescending(p => p.Extension)
                                .Skip(numItems)
                                .ToObservable(NewThreadScheduler.Default)
                                .Buffer(1000);

                            bufferedFSI2 = Observable.Interval(TimeSpan.FromSeconds(0.1))
                                .StartWith(0)
                                .Zip(bufferedFSI2, (a, b) => b)
                                .ObserveOn(context)
                                .DelaySubscription(new TimeSpan(0, 0, 0, 0, 1))
                                .Finally(OnFinally);

                            break;
                    }

                }

            }
            catch
            {
                // Only errors raised while the pipelines are composed land here. Enumeration is
                // deferred, so errors while reading entries happen later, inside the
                // subscriptions.
                MessageBox.Show("Error listing directory content. You may have characters in filenames that are not supported by Windows OS - for example the '|'.");
            }


            // No listing was built when the sort key is unknown or building it failed.
            if (observer == null && bufferedFSI != null)
            {
                // Each chunk goes to outputFiles. The handler is async and returns at its first
                // await, so the pipeline does not wait for one chunk to be added before delivering
                // the next.
                observer = bufferedFSI
                .Subscribe(async x =>
                {
                    await outputFiles(x);
                });
                // Both flags stay set until OnFinally clears them after the second pass;
                // FSWBufferFlush does nothing while IsBusy is true.
                IsBusy = true;
                Blockers.ListingInProgress = true;

            }
        }
        #endregion
        #region Buffer2
        /// <summary>
        /// Runs through Finally when the first pass completes, fails or is disposed. Stop nulls
        /// observer before disposing, so a stopped listing ends here without starting the rest.
        /// Otherwise the finished first subscription in observer is replaced by the second, which
        /// Stop can then end.
        /// </summary>
        void OnFinallyPass1()
        {
            if (observer == null) return; //the listing was stopped
            observer = bufferedFSI2.Subscribe(async x =>
            {
                await outputFiles(x);
            });

        }

        #endregion



    }




}
