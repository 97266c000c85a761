using System;
using System.Collections.Generic;
using System.Linq;
using Reactive.EventAggregator;
using Xunit;

namespace Melratra.Tests
{
    /// <summary>
    /// Tests that set the static MyEventAggregator.MessageAggregator; one class, so they run one
    /// after another. Other tests may publish meanwhile, so each looks only at its own messages.
    /// </summary>
    public partial class AppWinTests
    {
        [Fact]
        public void MyEventAggregator_EachKindReachesTheSubscriberWithItsType()
        {
            var received = new List<MessageEvent>();
            var bus = new EventAggregator();
            var old = MyEventAggregator.MessageAggregator;
            MyEventAggregator.MessageAggregator = bus;
            try
            {
                using (bus.GetEvent<MessageEvent>().Subscribe(received.Add))
                {
                    MyEventAggregator.InfoMessage("aw info");
                    MyEventAggregator.LongMessage("aw log only");
                    MyEventAggregator.TwoMessages(true, "aw done", "aw failed");
                    MyEventAggregator.TwoMessages(false, "aw done", "aw failed");
                    MyEventAggregator.Report("aw plain", "X");
                }
            }
            finally { MyEventAggregator.MessageAggregator = old; }

            var mine = received.Where(m => m.Message.Contains("aw ")).ToList();
            Assert.Equal(new[] { "I:aw info", "L:aw log only", "T:aw done", "F:⚠ aw failed", "X:aw plain" },
                mine.Select(m => m.MessageType + ":" + m.Message).ToArray());
            Assert.Matches(@"^\d\d:\d\d:\d\d$", mine[0].MessageTime);

            // Without an aggregator every message is dropped, without an error.
            MyEventAggregator.MessageAggregator = null;
            try { MyEventAggregator.TwoMessages(false, "", "aw nobody listens"); }
            finally { MyEventAggregator.MessageAggregator = old; }
        }
    }
}
