/*
 * Checks ApplicationInstanceManager.CreateSingleInstance: the first call for a name returns true
 * and registers its callback, and a later call for the same name returns false and hands its
 * command-line arguments to that callback.
 */
using System;
using System.Threading;
using SingleInstanceApplication;
using Xunit;

namespace Melratra.Tests
{
    public class SingleInstanceTests
    {
        [Fact]
        public void SecondStartHandsItsArgumentsToTheFirst()
        {
            // A new name on each run keeps this test from meeting any other instance.
            string name = "MelratraTest_" + Guid.NewGuid().ToString("N");
            string[] received = null;
            bool? receivedIsFirst = null;
            // The handover may arrive after the second call returns, so the test waits on this
            // event.
            var handedOver = new ManualResetEvent(false);

            bool first = ApplicationInstanceManager.CreateSingleInstance(name, new string[0], (s, e) =>
            {
                receivedIsFirst = e.IsFirstInstance;
                received = e.CommandLineArgs;
                handedOver.Set();
            });

            // The second start runs on its own thread, as another process would (Mono's named
            // mutexes and events are per process).
            bool second = true;
            var other = new Thread(() => second = ApplicationInstanceManager.CreateSingleInstance(name, new[] { @"C:\Some Folder" }, null));
            other.Start();
            other.Join();

            Assert.True(first);
            Assert.False(second);
            // Up to ten seconds for the handover; the callback reports IsFirstInstance false since
            // the arguments came from the second start.
            Assert.True(handedOver.WaitOne(TimeSpan.FromSeconds(10)));
            Assert.False(receivedIsFirst);
            Assert.Equal(new[] { @"C:\Some Folder" }, received);
        }
    }
}
