/*
 * Tests FixedSizedQueue, a speed buffer with a short running average and an average over the whole
 * run, the single Reset that RangeObservableCollection raises when filling an empty list, and
 * cToDo, which keeps each note as a .2do file named after its text.
 */
using System.Collections.Specialized;
using System.IO;
using Xunit;

namespace Melratra.Tests
{
    public class QueueTests
    {
        [Fact]
        public void FixedSizedQueue_AveragesOnlyTheLastLimitSamples()
        {
            var q = new FixedSizedQueue { Limit = 3 };
            // An empty buffer reports an average of 1, not 0.
            Assert.Equal(1, q.AverageSpeedNow);
            foreach (var s in new double[] { 100, 10, 20, 30 })
                q.Enqueue(s);
            // With Limit 3 the 100 is pushed out: (10 + 20 + 30) / 3 = 20, while the total still
            // counts all four samples: 160 / 4 = 40.
            Assert.Equal(20, q.AverageSpeedNow);
            Assert.Equal(40, q.AverageSpeedTotal);
            Assert.Equal(3, q.qaverage.Count);
        }

        [Fact]
        public void FixedSizedQueue_ResetStartsANewRunWithoutTheOldSamples()
        {
            // Each queue run resets the buffer, so its ETA divides by this run's speeds only.
            var q = new FixedSizedQueue();
            q.Enqueue(10);
            q.Enqueue(30);
            q.Reset();
            // Reset sets both averages back to 1.
            Assert.Equal(1, q.AverageSpeedTotal);
            Assert.Equal(1, q.AverageSpeedNow);
            Assert.Empty(q.qaverage);
            q.Enqueue(8);
            // After Reset one sample of 8 is the whole run, so both averages are 8.
            Assert.Equal(8, q.AverageSpeedTotal);
            Assert.Equal(8, q.AverageSpeedNow);
        }

        [Fact]
        public void RangeObservableCollection_AddRangeToEmptyListRaisesOneReset()
        {
            var c = new RangeObservableCollection<int>();
            var actions = new System.Collections.Generic.List<NotifyCollectionChangedAction>();
            c.CollectionChanged += (s, e) => actions.Add(e.Action);
            c.AddRange(new[] { 1, 2, 3 });
            // Filling an empty collection raises one Reset, not one Add for each item.
            Assert.Equal(new[] { NotifyCollectionChangedAction.Reset }, actions.ToArray());
            c.AddRange(new[] { 4, 5 });
            // Adding to a collection that already has items raises two further events for the two
            // items.
            Assert.Equal(3, actions.Count);
            Assert.Equal(5, c.Count);
        }
    }

    public class ToDoTests
    {
        [Fact]
        public void Create2Do_NamesTheNoteFromItsTextAndRenamesOnEdit()
        {
            var dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            try
            {
                var todo = new cToDo();
                Assert.Equal("OK", todo.Create2Do(dir, "Buy milk. Call: Bob", null));
                // The file name is the note's text with '.' and ':' turned into '_', plus the .2do
                // extension.
                var first = Path.Combine(dir, "Buy milk_ Call_ Bob.2do");
                Assert.Equal("Buy milk. Call: Bob", todo.LoadToDo(first));

                // Passing the old file as the third argument renames it: the old file is gone and
                // the new one is named after the new text.
                Assert.Equal("OK", todo.Create2Do(dir, "Call Bob", first));
                Assert.False(File.Exists(first));
                Assert.Equal("Call Bob", todo.LoadToDo(Path.Combine(dir, "Call Bob.2do")));
                // A folder that does not exist returns a message instead of "OK", without an
                // exception.
                Assert.Equal("Location does not exsist", todo.Create2Do(Path.Combine(dir, "none"), "x", null));
            }
            finally { Directory.Delete(dir, true); }
        }
    }
}
