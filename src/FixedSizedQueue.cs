/*
 * Keeps a window of recent speed samples plus running totals, so callers can read a recent average
 * and an average since the last reset. Enqueue adds a sample to q and both sums, trims q to Limit,
 * then stores the overall average in qaverage, trimmed the same way. Reset empties both queues and
 * zeroes the totals.
 */
using System.Collections.Concurrent;

namespace Melratra
{
    public class FixedSizedQueue
    {
        public ConcurrentQueue<double> q;
        public ConcurrentQueue<double> qaverage;
        private double totalMB40;
        private double totalMB;
        private long totalUpdates;
        public int Limit;

        public void Enqueue(double speed)
        {
            // The sample and its sums change under one lock, which Reset takes too, so the queue
            // and the sums always agree.
            double result;
            lock (this)
            {
                q.Enqueue(speed);
                totalMB40 += speed;
                totalMB += speed;
                // Each dropped sample is subtracted, so totalMB40 stays the sum of what q holds,
                // while totalMB keeps every sample.
                while (q.Count > Limit && q.TryDequeue(out result))
                {
                    totalMB40 -= result;
                }

                // Counted before the average is read, so it includes this sample: samples 2 then 4
                // put 2 then 3 into qaverage.
                totalUpdates += 1;

                qaverage.Enqueue(AverageSpeedTotal);
                while (qaverage.Count > Limit && qaverage.TryDequeue(out result))
                {
                }
            }
        }

        public void Reset()
        {
            double result;
            lock (this)
            {
                while (q.TryDequeue(out result))
                {
                }

                while (qaverage.TryDequeue(out result))
                {
                }

                totalMB40 = 0;
                totalMB = 0;
                totalUpdates = 0;
            }
        }

        public double AverageSpeedTotal
        {
            get
            {
                // Returns 1 instead of dividing by zero before any sample.
                if (totalUpdates == 0)
                    return 1;
                else
                    return (totalMB / totalUpdates);
            }
        }

        public double AverageSpeedNow
        {
            get
            {
                if (q.Count == 0)
                    return 1;
                else
                    return totalMB40 / q.Count;
            }
        }

        public FixedSizedQueue()
        {
            q = new ConcurrentQueue<double>();
            qaverage = new ConcurrentQueue<double>();
            totalMB40 = 0;
            totalMB = 0;
            Limit = 40;
        }
    }
}
