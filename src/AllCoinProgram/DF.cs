namespace AllCoinProgram
{
    /// <summary>
    /// Exchange names: the exchange part of every list key ("BTC:" + DF.UPBIT) and the keys of
    /// CMN_VAR.AllExchangesCoinList. A futures name is its exchange plus the default language's
    /// futures suffix "_선물", as the loaders build futures keys in Korean.
    /// </summary>
    public static class DF
    {
        public const string UPBIT = "UPBIT";
        public const string BITHUMB = "BITHUMB";
        public const string BINANCE = "BINANCE";
        public const string BINANCE_FUTURES = BINANCE + "_선물";
        public const string BYBIT = "BYBIT";
        public const string BYBIT_FUTURES = BYBIT + "_선물";
        public const string OKX = "OKX";
        public const string OKX_FUTURES = OKX + "_선물";
        public const string BITGET = "BITGET";
        public const string BITGET_FUTURES = BITGET + "_선물";
    }
}
