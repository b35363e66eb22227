/*
 * Buffers (x, y, key) samples for one channel in arrival order and reports the newest sample and
 * the y range. Enqueue keeps x non-decreasing by wiping the queue when x goes backwards, and keeps
 * a running min and max of y. Those running values are used only until the first TryDequeue; after
 * that MinY and MaxY rescan the queue, and Clear resets both the values and that switch.
 */
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace Melmevo.WPF.Controls
{
    public class RealTimeFastChartDataQueue : IEnumerable<(double X, double Y, string key)>
    {
        ConcurrentQueue<(double x, double y, string key)> _queue = new ConcurrentQueue<(double x, double y, string key)>();
        private (double x, double y, string key)? _lastItem = null;
        /// <summary>
        /// Set by TryDequeue and reset only by Clear; removing items can remove the current
        /// extreme, so MinY and MaxY then scan instead.
        /// </summary>
        private bool deQueued = false;
        private double minY = double.MaxValue;
        private double maxY = double.MinValue;
        /// <summary>
        /// While true, Enqueue discards incoming items, so nothing is added during the wipe.
        /// </summary>
        private bool clearing = false;

        internal RealTimeFastChartDataQueue(string channelkey, int groupid)
        {
            this.ChannelKey = channelkey;
            this.GroupId = groupid;
        }

        public string ChannelKey { get; private set; }

        public int GroupId { get; private set; }

        public void Enqueue((double x, double y, string key) item)
        {
            if (clearing)
            {
                return;
            }

            // A step back in x, such as x = 3 after x = 5, empties the queue and drops the new
            // item too; an equal x is kept.
            if (_lastItem != null)
            {
                if (item.x < (_lastItem?.x ?? double.MinValue))
                {
                    Clear();
                    return;
                }
            }

            if (item.y < minY)
            {
                minY = item.y;
            }

            if (item.y > maxY)
            {
                maxY = item.y;
            }

            _queue.Enqueue(item);

            _lastItem = item;
        }

        public bool TryDequeue(out (double X, double Y, string key) result)
        {
            deQueued = true;
            return _queue.TryDequeue(out result);
        }

        public bool TryPeek(out (double X, double Y, string key) result)
        {
            return _queue.TryPeek(out result);
        }

        public void Clear()
        {
            clearing = true;

            try
            {
                while (_queue.TryDequeue(out _)) ;
                _lastItem = null;
                minY = double.MaxValue;
                maxY = double.MinValue;
                deQueued = false;
            }
            finally
            {
                clearing = false;
            }
        }

        /// <summary>
        /// _lastItem is the newest enqueued sample, which stays queued until all earlier items are
        /// dequeued, so it is present whenever the queue is non-empty.
        /// </summary>
        public bool TryPeekLast(out (double X, double Y, string key)? result)
        {
            if (_queue.IsEmpty)
            {
                // On failure result holds the zeroed tuple (0, 0, null) as a value, not a null.
                result = default((double x, double y, string key));
                return false;
            }

            result = _lastItem;
            return true;
        }

        public int Count { get { return _queue.Count; } }

        public double MinY()
        {
            if (!this.deQueued)
            {
                return this.minY;
            }

            // An empty queue after a dequeue reports double.MaxValue here and double.MinValue
            // from MaxY.
            return this._queue.Select(c => c.y).DefaultIfEmpty(double.MaxValue).Min();
        }

        public double MaxY()
        {
            if (!this.deQueued)
            {
                return this.maxY;
            }

            return this._queue.Select(c => c.y).DefaultIfEmpty(double.MinValue).Max();
        }

        public IEnumerator<(double X, double Y, string key)> GetEnumerator()
        {
            return _queue.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
