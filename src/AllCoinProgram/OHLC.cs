using System;

namespace AllCoinProgram
{
    public class OHLC
    {
        public double Open { get; set; }
        public double High { get; set; }
        public double Low { get; set; }
        public double Close { get; set; }
        /// <summary>Start of the trading day the prices belong to, in local time.</summary>
        public DateTime? DateTime { get; set; }
    }
}
