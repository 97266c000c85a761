using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace Melratra
{
    /// <summary>
    /// Runs tasks on its own single-threaded-apartment threads, as the shell (icons, thumbnails,
    /// info tips) wants. Queued tasks that have not started yet can be dropped with ClearTasks.
    /// </summary>
    public sealed class StaTaskScheduler : TaskScheduler
    {
        private readonly BlockingCollection<Task> tasks = new BlockingCollection<Task>();
        private readonly List<Thread> threads;

        /// <summary>
        /// True on the threads of this scheduler, so a task waiting on another one of its tasks
        /// may run it inline.
        /// </summary>
        private readonly ThreadLocal<bool> isSchedulerThread = new ThreadLocal<bool>();

        /// <param name="numberOfThreads">How many STA threads take tasks from the queue.</param>
        /// <param name="name">Name given to the threads (seen in the debugger).</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public StaTaskScheduler(int numberOfThreads, string name)
        {
            if (numberOfThreads < 1)
                throw new ArgumentOutOfRangeException(nameof(numberOfThreads));

            threads = new List<Thread>(numberOfThreads);
            for (int i = 0; i < numberOfThreads; i++)
            {
                Thread thread = new Thread(Work);
                thread.Name = name;
                // Background threads do not keep the program alive at exit.
                thread.IsBackground = true;
                thread.SetApartmentState(ApartmentState.STA);
                threads.Add(thread);
            }

            foreach (Thread thread in threads)
                thread.Start();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void Work()
        {
            isSchedulerThread.Value = true;
            foreach (Task task in tasks.GetConsumingEnumerable())
                TryExecuteTask(task);
        }

        /// <summary>
        /// Drops every queued task that has not started yet. Tasks already running finish.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ClearTasks()
        {
            Task task;
            while (tasks.TryTake(out task)) { }
        }

        /// <summary>
        /// Gets the number of threads that run the tasks.
        /// </summary>
        public override int MaximumConcurrencyLevel
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return threads.Count; }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void QueueTask(Task task)
        {
            tasks.Add(task);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override bool TryExecuteTaskInline(Task task, bool taskWasPreviouslyQueued)
        {
            // Only the scheduler's own STA threads may run a task inline; other threads leave it
            // to the queue.
            if (!isSchedulerThread.Value)
                return false;

            // A task run here while still queued is not run again later: TryExecuteTask runs a
            // task only once and the worker's call then returns false.
            return TryExecuteTask(task);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override IEnumerable<Task> GetScheduledTasks()
        {
            return tasks.ToArray();
        }
    }
}
