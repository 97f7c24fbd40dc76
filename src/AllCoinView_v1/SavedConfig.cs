/*
 * Settings holder: UI language defaulting to Korean, the do-not-ask-again flag, and one flag per
 * exchange, all on by default.
 */
namespace AllCoinView_v1
{
    public class SavedConfig
    {
        public string LanguageMode = "ko";
        public bool DoNotAskAgain = false;
        public bool Upbit = true;
        public bool Bithumb = true;
        public bool Binance = true;
        public bool Bybit = true;
        public bool OKX = true;
    }
}
