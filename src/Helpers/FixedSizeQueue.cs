/*
 * Keeps at most Limit items and drops the oldest when an enqueue goes past the limit. It is built
 * on a ConcurrentQueue plus an interlocked counter, which Count reports.
 */
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;

namespace EvveRex.Droid.Helpers
{
    public class FixedSizeQueue<T> : IReadOnlyCollection<T>
    {
        private int _count;

        public int Limit { get; private set; }

        private readonly ConcurrentQueue<T> _queue = new ConcurrentQueue<T>();

        public FixedSizeQueue(int limit)
        {
            Limit = limit;
        }

        public bool HasReachedLimit()
        {
            // Reads the inner queue's count rather than _count, so the result can differ from
            // Count while an Enqueue is still trimming.
            return _queue.Count == Limit;
        }

        public void Enqueue(T obj)
        {
            _queue.Enqueue(obj);
            Interlocked.Increment(ref _count);

            int currentCount;
            int finalCount;
            // The compare-and-swap loop caps _count at Limit, and the gap between the count before
            // the cap and the cap is the number of old items to drop. Example: with Limit 3 and
            // three items, an enqueue makes _count 4, the loop sets it back to 3, and one
            // TryDequeue removes the oldest item.
            do
            {
                currentCount = _count;
                finalCount = System.Math.Min(currentCount, Limit);
            } while (currentCount != Interlocked.CompareExchange(ref _count, finalCount, currentCount));

            while (currentCount > finalCount && _queue.TryDequeue(out _))
            {
                currentCount--;
            }
        }

        public int Count => _count;

        public IEnumerator<T> GetEnumerator()
        {
            return _queue.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _queue.GetEnumerator();
        }
    }
}
