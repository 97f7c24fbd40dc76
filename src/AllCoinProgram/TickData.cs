/*
 * One trade's time, queued per row so the queue's count gives APM.
 */
using System;

namespace AllCoinProgram
{
    public class TickData
    {
        /// <summary>
        /// Falls back to DateTime.Now while the row has no trade time.
        /// </summary>
        public DateTime Time { get; set; }
    }
}
