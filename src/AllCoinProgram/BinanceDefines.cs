/*
 * Holds shared Binance constants: websocket wait timing, slot indexes into a per-coin value array,
 * JSON field names from Binance payloads, chat-style menu command prefixes and the settings file
 * path. CheckIP_Ban also parses Binance ban replies to find when a ban ends.
 */
using System;
using System.Text.RegularExpressions;
using System.Windows;

namespace AllCoinProgram
{
    public static class BinanceDefines
    {
        // 기본 Binance 속도: 5, 1코인 10초 기준 650개 2분 10초, 1분내 요보이기를 보려면 10으로 변경 .. 5분 등락률 순위가 현명하다
        public const int speed = 5;
        /// <summary>
        /// BinanceWebsocketSTART polls every TimeInterval ms and gives up after MaxMonSeconds, so
        /// 200 ms and 180 s allow about 900 checks before the timeout message.
        /// </summary>
        public const int TimeInterval = 200; // 웹소켓 대기할 때 정하는 Interval ms
        public const int MaxMonSeconds = 60 * 3; // 웹소켓 대기 할 때 Max 3분 기다림
        public const int CoinDataLength = 900;
        public const int WebSocketTimeoutSeconds = 20; //웹소켓 ping-pong 타임아웃 설정
        public const int WebSocketMonitoringSeconds = 3; //웹소켓 ping-pong 타임아웃 설정

        public const double LeastTickPer = 5;
        //arr index
        public const int ArrTickPerIndex = 0;
        /// <summary>
        /// The slot indexes run from 0 to 7 without gaps, so an array addressed by them needs at
        /// least 8 elements.
        /// </summary>
        public const int ArrUpPerIndex = 1;
        public const int ArrDownPerIndex = 2;
        public const int ArrTradeVolume = 3; //24시간 거래량 구하기
        public const int ArrOpenPriceIndex = 4; //가격 표시
        public const int ArrHighPriceIndex = 5; //가격 표시
        public const int ArrLowPriceIndex = 6; //가격 표시
        public const int ArrIsWorkingFlag = 7; //상승하는 코인인지 Check

        public const int Count_OrderBy = 5;

        /// <summary>
        /// These are keys as they appear in Binance JSON: the long names are 24hr ticker fields,
        /// while p and E are the price and event-time fields of trade stream messages.
        /// </summary>
        public const string TodayOpenPrice = "prevClosePrice";
        public const string CurTradePrice = "p";
        public const string EventTradeTime = "E";
        public const string TodayLowPrice = "lowPrice";
        public const string TodayHighPrice = "highPrice";

        /// <summary>
        /// Keys of websocket replies: combined-stream messages wrap the payload under data and name
        /// the stream under stream, subscription replies carry id, failures carry error, and s is
        /// the symbol inside a payload.
        /// </summary>
        public const string WS_DATA = "data";
        public const string WS_ERROR = "error";
        public const string WS_ID = "id";
        public const string WS_STREAM = "stream";
        public const string BTC = "btcusdt";
        public const string WS_EVENT = "e";
        public const string CoinName = "s";

        public const int LowPriceCount = 20;
        public const int HighPriceCount = 30;

        /// <summary>
        /// Prefixes that end in a space take an argument after them; /menu, /show, /show2 and /save
        /// have no trailing space.
        /// </summary>
        public const string Menu_showMenu = "/menu";
        public const string Menu_setMinVal = "/min ";
        public const string Menu_noReboundMinVal = "/min_n ";
        public const string Menu_reboundMinVal = "/min_r ";
        public const string Menu_setMaxVal = "/max ";
        public const string Menu_exclude = "/ex ";
        public const string Menu_excludeDel = "/exdel ";
        public const string Menu_autoBuyPrice = "/autobid ";
        public const string Menu_safeBuyPrice = "/safebid ";
        public const string Menu_upperBuyPrice = "/upperbid ";
        public const string Menu_targetAutoBuyPrice = "/target ";
        public const string Menu_targetAutoBuyPriceDel = "/targetdel ";
        public const string Menu_timeout = "/waitcnt ";
        public const string Menu_autoBuyBottomPer = "/bidper ";
        public const string Menu_autoSellTopPer = "/sellper ";
        public const string Menu_sendmsg = "/sendmsg ";
        public const string Menu_rebound = "/rebound ";
        public const string Menu_decreasecoinShow = "/show";
        public const string Menu_increasecoinShow = "/show2";
        public const string Menu_datasave = "/save";
        public const string Menu_autoTargetSell = "/autoask "; //목표도달시 시장가 매도
        public const string Menu_autoTargetSellDel = "/autoaskdel "; //목표도달시 시장가 매도
        public const string Menu_noReboundPer = "/nor ";

        public const double Working = 1;
        public const double NoWorking = -1;

        public const int ApiMaxCandleCount = 500;

        /// <summary>
        /// Returns true whenever the text contains banned, even when no end time can be read, and
        /// sets until only if the text matches banned until followed by digits and a period. For a
        /// reply containing "banned until 123.", group 1 is 123, which is parsed as a Unix
        /// timestamp and converted by CMN_FUNC.UtcToLocalTime. A digit run too long for Int64 makes
        /// Int64.Parse throw.
        /// </summary>
        public static bool CheckIP_Ban(string result, out DateTime? until)
        {
            until = null;
            if (result.Contains("banned"))
            {
                // 정규 표현식 패턴
                string pattern = @"banned until (\d+)\.";
                // 정규 표현식 매칭
                Match match = Regex.Match(result, pattern);
                if (match.Success)
                {
                    // 매칭된 결과에서 숫자 부분을 추출합니다.
                    string extractedNumber = match.Groups[1].Value;
                    Int64 banIp_UssilUnixTime = Int64.Parse(extractedNumber);
                    until = CMN_FUNC.UtcToLocalTime(banIp_UssilUnixTime);
                    Console.WriteLine($"Extracted : {until}");
                }
                return true;
            }
            else return false;
        }

        /// <summary>
        /// The paths are built by plain string concatenation, so CONFIG_SETTING is the application
        /// base directory followed by DataFolder\Setting.ini.
        /// </summary>
        private static readonly string BaseDir = System.AppDomain.CurrentDomain.BaseDirectory + "\\";
        public static readonly string CONFIG_DIR = BaseDir + @"DataFolder\";
        public static readonly string CONFIG_SETTING = CONFIG_DIR + "Setting.ini";
    }
}
