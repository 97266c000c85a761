/*
 * Exercises cPathHistory, the back and forward list of visited paths, and checks that cNetwork
 * finds this machine by its own name.
 */
using System;
using Xunit;

namespace Melratra.Tests
{
    public class PathHistoryTests
    {
        [Fact]
        public void BackAndForward_WalkTheHistoryAndStopAtTheEnds()
        {
            var h = new cPathHistory();
            foreach (var p in new[] { "A", "B", "C" })
                h.PathStore(p);

            // After three stores C is current, so one step back gives B.
            Assert.Equal("B", h.PathGetPrevious());
            // A tab stores the path it was sent back to: that leaves the history as it is.
            h.PathStore("B");
            Assert.Equal("A", h.PathGetPrevious());
            // A is the oldest entry: a further step back stays on it instead of failing or
            // wrapping round.
            Assert.Equal("A", h.PathGetPrevious());
            Assert.Equal("B", h.PathGetNext());
            Assert.Equal("C", h.PathGetNext());
            // Forward stops the same way at C, the newest entry.
            Assert.Equal("C", h.PathGetNext());
        }

        [Fact]
        public void PathStore_FromBackInHistoryDropsTheForwardEntriesAndKeepsOneCopy()
        {
            var h = new cPathHistory();
            foreach (var p in new[] { "A", "B", "C" })
                h.PathStore(p);
            // PathList holds the newest path first.
            Assert.Equal(new[] { "C", "B", "A" }, h.PathList);

            Assert.Equal("B", h.PathGetPrevious());
            h.PathStore("D");
            // Storing D while back on B drops C, the forward entry, and puts D in front.
            Assert.Equal(new[] { "D", "B", "A" }, h.PathList);

            h.PathStore("A");
            // A path stored again moves to the front instead of being added twice, so the list
            // keeps three entries.
            Assert.Equal(new[] { "A", "D", "B" }, h.PathList);
            Assert.Equal("D", h.PathGetPrevious());
        }
    }

    public class NetworkTests
    {
        [Fact]
        public void ComputerExists_TrueForThisMachine()
        {
            Assert.True(new cNetwork().computerExists(Environment.MachineName));
        }
    }
}
