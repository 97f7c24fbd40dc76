using System.Collections.Concurrent;
using System.Collections.Generic;
using AllCoinView_v1;

namespace AllCoinProgram
{
    public static class CMN_VAR
    {
        /// <summary>Each exchange's coin list, keyed by a DF name.</summary>
        public static ConcurrentDictionary<string, List<string>> AllExchangesCoinList = new ConcurrentDictionary<string, List<string>>();
        /// <summary>The loaders' rows, keyed by list key ("BTC:" + DF.UPBIT).</summary>
        public static ConcurrentDictionary<string, ViewMd_Config> ListData = new ConcurrentDictionary<string, ViewMd_Config>();
        /// <summary>The same rows in load order; the loaders add from several threads at once.</summary>
        public static ConcurrentBag<ViewMd_Config> ListviewData = new ConcurrentBag<ViewMd_Config>();
        public static SavedConfig SavedConfig = new SavedConfig();
        /// <summary>True from start-up until the loading window closes.</summary>
        public static bool isApiLoading = false;

        /// <summary>Points kept per chart line: a day of 1-minute candles at 4 points each, plus live points.</summary>
        public const int MAX_INDEX = 20000;
        public const int PERIODIC_INTERVAL_MS = 1000;

        /// <summary>Percentage kept per exchange, stripped from that exchange's day open.</summary>
        public static ConcurrentDictionary<string, double> ExchangeRateDic = new ConcurrentDictionary<string, double>();

        public static double GetExchangeRate(string exchange)
        {
            return ExchangeRateDic.TryGetValue(exchange, out double rate) ? rate : 0;
        }
    }
}
