using AllCoinProgram;
using System;
using System.Collections.Concurrent;

namespace AllCoinProgram
{
    /// <summary>
    /// Holds ticks from roughly the last minute; trimming happens only when a tick is added, so an
    /// idle queue keeps stale entries.
    /// </summary>
    public class TickDataQueue
    {
        public ConcurrentQueue<TickData> _queue = new ConcurrentQueue<TickData>();
        public void AddData(TickData data)
        {
            _queue.Enqueue(data);
            RemoveOldData();
        }

        public void RemoveOldData()
        {
            var thresholdTime = DateTime.Now.AddMinutes(-1);
            // Stops at the first recent tick, so ticks added out of time order can stay behind it.
            // The lock keeps two trimming threads from both dequeuing after peeking the same tick.
            lock (_queue)
            {
                while (_queue.TryPeek(out TickData tickData) && tickData.Time < thresholdTime)
                {
                    _queue.TryDequeue(out var _);
                }
            }
        }
    }
}
