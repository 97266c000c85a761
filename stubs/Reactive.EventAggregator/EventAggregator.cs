// Stands in for Reactive.EventAggregator's EventAggregator (not served by any registry here):
// Publish<T> and GetEvent<T>, built on System.Reactive subjects.
using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace Reactive.EventAggregator
{
    public class EventAggregator
    {
        // Messages are published from worker threads as well; the synchronized subject delivers
        // them one at a time.
        private readonly ISubject<object> subject = Subject.Synchronize(new Subject<object>());

        /// <summary>
        /// Every event published after the subscription whose type is TEvent (or derives from it).
        /// </summary>
        public IObservable<TEvent> GetEvent<TEvent>()
        {
            return subject.OfType<TEvent>().AsObservable();
        }

        public void Publish<TEvent>(TEvent sampleEvent)
        {
            subject.OnNext(sampleEvent);
        }
    }
}
