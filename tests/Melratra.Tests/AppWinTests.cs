using System;
using System.Collections.Generic;
using Reactive.EventAggregator;
using Xunit;

namespace Melratra.Tests
{
    public class MessageTests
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
                    MyEventAggregator.InfoMessage("info");
                    MyEventAggregator.LongMessage("log only");
                    MyEventAggregator.TwoMessages(true, "done", "failed");
                    MyEventAggregator.TwoMessages(false, "done", "failed");
                    MyEventAggregator.Report("plain", "X");
                }
            }
            finally { MyEventAggregator.MessageAggregator = old; }

            Assert.Equal(new[] { "I:info", "L:log only", "T:done", "F:⚠ failed", "X:plain" },
                received.ConvertAll(m => m.MessageType + ":" + m.Message).ToArray());
            Assert.Matches(@"^\d\d:\d\d:\d\d$", received[0].MessageTime);

            // Without an aggregator every message is dropped, without an error.
            MyEventAggregator.MessageAggregator = null;
            try { MyEventAggregator.TwoMessages(false, "", "nobody listens"); }
            finally { MyEventAggregator.MessageAggregator = old; }
        }
    }
}
