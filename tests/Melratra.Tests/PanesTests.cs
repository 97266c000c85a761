using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace Melratra.Tests
{
    public class FSWTests
    {
        static bool WaitFor(Func<bool> condition)
        {
            for (int i = 0; i < 100; i++)
            {
                if (condition()) return true;
                Thread.Sleep(50);
            }
            return condition();
        }

        static int Queued(FSW fsw, string path)
        {
            return fsw.fileQueue.OfType<FileSystemEventArgs>().Count(e => e.FullPath == path);
        }

        [Fact]
        public void Queue_TakesCreatedAndRenamedPathsOnceAndIsClearedByANewPath()
        {
            var dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            var other = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            Directory.CreateDirectory(other);
            try
            {
                var fsw = new FSW();
                fsw.Init(true);
                fsw.FSWSetPath(dir);

                // Created, then written twice: the later Changed events find the path queued. The
                // first write's own events may race each other in, so only growth is checked.
                var created = Path.Combine(dir, "new.txt");
                File.WriteAllText(created, "a");
                Assert.True(WaitFor(() => Queued(fsw, created) > 0));
                Thread.Sleep(500);
                int first = Queued(fsw, created);
                File.AppendAllText(created, "b");
                File.AppendAllText(created, "c");
                Thread.Sleep(500);
                Assert.Equal(first, Queued(fsw, created));

                // Windows reports a rename, Mono's watcher a delete and a create: either way the
                // new path reaches the queue.
                var renamed = Path.Combine(dir, "renamed.txt");
                File.Move(created, renamed);
                Assert.True(WaitFor(() => Queued(fsw, renamed) > 0));
                Thread.Sleep(500);

                fsw.FSWSetPath(other);
                Assert.True(fsw.fileQueue.IsEmpty);
            }
            finally
            {
                Directory.Delete(dir, true);
                Directory.Delete(other, true);
            }
        }
    }

    public class FolderSortTests
    {
        [Fact]
        public void NaturalStringComparerFolders_PutsFoldersFirstAndLeavesOtherItemsInPlace()
        {
            // Folders compare by name through the shell; an item that is no folder (a file row)
            // goes after every folder, and two such items compare equal.
            var comparer = new NaturalStringComparerFolders();
            var folder = new FolderData(null);
            var items = new ArrayList { "b.txt", folder, "a.txt" };
            items.Sort(comparer);

            Assert.Same(folder, items[0]);
            Assert.Equal(1, comparer.Compare("a.txt", folder));
            Assert.Equal(0, comparer.Compare("a.txt", "b.txt"));
            Assert.Equal(0, comparer.Compare("b.txt", "a.txt"));
        }
    }
}
