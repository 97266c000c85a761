/*
 * Watches a folder with a FileSystemWatcher and collects its change events in a thread-safe queue
 * for other code to read. Init subscribes the handlers and chooses the mode. Local mode also
 * reports directory names but stays in the top folder, and the other mode includes subdirectories.
 * FSWSetPath then stops the watcher, empties the queue, sets the folder and starts events again.
 * Init adds handlers on each call, so it should run once before FSWSetPath.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;

namespace Melratra
{
    public class FSW
    {
        public ConcurrentQueue<Object> fileQueue;
        private string inputPath;

        public AutoResetEvent FSMonitorResetEvent;
        private bool WatchLocal;
        
        private FileSystemWatcher _watcherFile;

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void LogFileAdd(object sender, FileSystemEventArgs e)
        {
            //Check for duplicates
            foreach (Object obj in fileQueue)
            {
                // RenamedEventArgs derives from FileSystemEventArgs, so a queued rename also
                // blocks a later event whose path matches its new path.
                if (obj is FileSystemEventArgs)
                    if ((obj as FileSystemEventArgs).FullPath == e.FullPath)
                    {                        
                        return;
                    }
            }
            // Only the first event for a path is queued, so a create followed by a change on the
            // same file leaves just the create.
            fileQueue.Enqueue(e);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void LogFileRenamed(object sender, RenamedEventArgs e)
        {
            // Renames skip the duplicate check, so each rename gets its own entry.
            fileQueue.Enqueue(e);            
        }     

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ClearFileQueue()
        {
            while (fileQueue.TryDequeue(out _))
            {
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public FSW()
        {
            fileQueue = new ConcurrentQueue<Object>();
            _watcherFile = new FileSystemWatcher();
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Init(bool local)
        {
            WatchLocal = local;

            if (WatchLocal)
            {
                _watcherFile.NotifyFilter = NotifyFilters.FileName | NotifyFilters.DirectoryName | NotifyFilters.Size | NotifyFilters.LastWrite;
                _watcherFile.Created += new FileSystemEventHandler(LogFileAdd);
                _watcherFile.Deleted += new FileSystemEventHandler(LogFileAdd);
                _watcherFile.Changed += new FileSystemEventHandler(LogFileAdd);
                _watcherFile.Renamed += new RenamedEventHandler(LogFileRenamed);
                _watcherFile.IncludeSubdirectories = false;

            }
            else
            {
                _watcherFile.NotifyFilter = NotifyFilters.FileName | NotifyFilters.Size | NotifyFilters.LastWrite;
                _watcherFile.Created += new FileSystemEventHandler(LogFileAdd);
                _watcherFile.Deleted += new FileSystemEventHandler(LogFileAdd);
                _watcherFile.Changed += new FileSystemEventHandler(LogFileAdd);
                _watcherFile.Renamed += new RenamedEventHandler(LogFileRenamed);
                _watcherFile.IncludeSubdirectories = true;
            }


        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void FSWSetPath(string mypath)
        {
            // Events are switched off first so nothing from the old folder is queued while the
            // queue is emptied.
            _watcherFile.EnableRaisingEvents = false;

            ClearFileQueue();

            inputPath = mypath;
            // A bad path, such as a missing directory, makes the Path setter throw. The exception
            // is swallowed, which leaves the watcher disabled and the queue empty.
            try
            {
                _watcherFile.Path = inputPath;
                _watcherFile.EnableRaisingEvents = true;
            }
            catch
            {
            }
        }
    }


}
