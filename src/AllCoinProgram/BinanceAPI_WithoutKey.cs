/*
 * Reads public Binance market data over REST without any API key. It can list the tradable
 * USDT-quoted coins for spot and for USD-M futures, fetch the 24-hour ticker of every USDT spot
 * pair keyed by lowercase symbol, or fetch the current daily candle for one coin. Each method
 * makes its own blocking request and parses the JSON with Newtonsoft. The coin lists come back
 * without the USDT suffix, so a caller such as GetTodayOHLC appends it again. The ticker read
 * retries on a weight-limit reply, while the other methods throw or show a message box on failure.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Windows;

namespace AllCoinProgram
{
    public static class BinanceAPI_WithoutKey
    {
        const string BaseUrl = "https://api.binance.com";
        const string FbaseUrl = "https://fapi.binance.com";
        // API Key, Secret Key를 사용하지 않고도 조회가능
        public static List<string> Binance_GetAllCoinNameOnlyUSDT()
        {
            string path = "/api/v3/exchangeInfo";

            // Both the request and the body read block on .Result, so the calling thread waits
            // until Binance answers.
            using (var client = new HttpClient())
            {
                client.BaseAddress = new Uri(BaseUrl);
                HttpResponseMessage response = client.GetAsync(path).Result;

                string responseString = response.Content.ReadAsStringAsync().Result;

                // The body is read before the status check so that a failed reply's text can go
                // into the exception message.
                if (!response.IsSuccessStatusCode)
                {
                    throw new Exception($"Failed to get symbols. {response.StatusCode}: {responseString}");
                }

                // JSON을 파싱합니다.
                JObject json = JObject.Parse(responseString);

                var usdtPairs = json["symbols"];
                var resultCoinList = new StringBuilder();
                foreach (var coin in usdtPairs)
                {
                    string coinNameWithType = coin["symbol"].ToString();
                    // Only symbols ending in USDT are kept, and only while their status is
                    // TRADING; USDT pairs in any other state are logged to the console, and pairs
                    // with other quote assets are dropped without a message.
                    if (coinNameWithType.EndsWith("USDT") && $"{coin["status"]}" == "TRADING")
                    {
                        // AppendLine ends each entry with Environment.NewLine, which is \r\n on
                        // Windows, so the split below yields one name per line; e.g. BTCUSDT is
                        // stored as BTC.
                        resultCoinList.AppendLine(coin["symbol"].ToString().Replace("USDT", ""));
                    }
                    else if (coinNameWithType.EndsWith("USDT") && $"{coin["status"]}" != "TRADING")
                    {
                        Console.WriteLine($"[{coin["symbol"].ToString().Replace("USDT", "")}] : status[{coin["status"]}] ");
                    }
                }
                // RemoveEmptyEntries drops the empty piece after the last line break, and an empty
                // builder yields an empty list.
                return resultCoinList.ToString().Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries).ToList();
            }
        }

        public static Dictionary<string, JToken> GetUsdtJsonList()
        {
            int loopCount = 0;

            List<JToken> dataList = new();
            // Allows up to 99 attempts, with loopCount running from 1 to 99. Only a weight-limit
            // reply retries, after 300 ms; any other reply ends the loop. If every attempt hits
            // the limit, dataList stays empty and an empty dictionary is returned.
            while (++loopCount < 100)
            {
                var resultStr = CMN_FUNC.CallAPI_HttpClient(@"https://api.binance.com/api/v3/ticker/24hr");
                if (resultStr.Contains("Too much request weight used;"))
                {
                    Console.WriteLine($"Too much request weight used;");
                    Thread.Sleep(300);
                }
                else
                {
                    // A reply without any symbol field counts as an error: a message box is shown
                    // and the loop still ends, leaving dataList empty.
                    if (resultStr.Contains("symbol"))
                    {
                        JArray list = JArray.Parse(resultStr);
                        dataList = list.ToList();
                        // The USDT suffix is matched case-insensitively, so the whole 24hr array
                        // is narrowed to USDT pairs before sorting.
                        dataList = dataList.Where(item => item["symbol"].ToString().ToLower().EndsWith("usdt")).ToList();
                        // Comparing b to a sorts by quoteVolume in descending order, so the pair
                        // with the largest 24-hour quote turnover comes first.
                        dataList.Sort((a, b) =>
                        {
                            double x = double.Parse(b["quoteVolume"].ToString()); // 24시간 내 거래된 'quote asset'의 총가치로, 가격을 곱해 산출된 거래액을 보여줍니다. (예: LTCBTC 거래액)
                            double y = double.Parse(a["quoteVolume"].ToString()); // 24시간 내 거래된 'quote asset'의 총가치로, 가격을 곱해 산출된 거래액을 보여줍니다. (예: LTCBTC 거래액)
                            return x.CompareTo(y);
                        });
                    }
                    else
                    {
                        MessageBox.Show("ERROR");
                    }
                    break;
                }
            }

            // Keys are lowercase full symbols such as btcusdt; Dictionary.Add throws if the reply
            // holds the same symbol twice.
            var dataDic = new Dictionary<string, JToken>();
            foreach (var eachItem in dataList)
            {
                var symbol = eachItem["symbol"].ToString().ToLower();
                dataDic.Add(symbol, eachItem);
            }
            return dataDic;
        }

        public static void test()
        {

        }

        /// <summary>
        /// Requests exactly one daily kline (interval 1d, limit 1) for coinName plus USDT, from the
        /// spot or the futures klines endpoint, so coinName must be the base asset alone, e.g. BTC.
        /// It returns the open, high, low and close of that row, with its open time converted by
        /// CMN_FUNC.UtcToLocalTime. If no row comes back the method throws; if a step throws, the
        /// exception is first shown in a message box. It never returns null.
        /// </summary>
        public static OHLC GetTodayOHLC(string coinName, bool futures = false)
        {
            try
            {
                var url = @"https://api.binance.com/api/v3/klines";
                if (futures) url = @"https://fapi.binance.com/fapi/v1/klines";

                var resultStr = CMN_FUNC.CallAPI_HttpClient(url, new NameValueCollection() {
                    { "symbol", coinName + "USDT" },
                    { "interval", "1d" },
                    { "limit", "1" } });
                object[][] klines = Newtonsoft.Json.JsonConvert.DeserializeObject<object[][]>(resultStr);

                foreach (var data in klines)
                {
                    // A Binance kline row has 12 fields; a row of another length is only logged,
                    // and the parsing below still indexes fields 0 to 11.
                    if (data.Count() != 12)
                    {
                        Console.WriteLine($"data[{data.Count()}]");
                    }

                    // Parsing the data
                    Int64 openTime = Convert.ToInt64(data[0]);
                    double open = Convert.ToDouble(data[1]);
                    double high = Convert.ToDouble(data[2]);
                    double low = Convert.ToDouble(data[3]);
                    double close = Convert.ToDouble(data[4]);
                    double volume = Convert.ToDouble(data[5]);
                    Int64 closeTime = Convert.ToInt64(data[6]);
                    string quoteAssetVolume = Convert.ToString(data[7]);
                    int numberOfTrades = Convert.ToInt32(data[8]);
                    string takerBuyBaseAssetVolume = Convert.ToString(data[9]);
                    string takerBuyQuoteAssetVolume = Convert.ToString(data[10]);
                    string ignore = Convert.ToString(data[11]);

                    DateTime CandleOpenTimeLocal = CMN_FUNC.UtcToLocalTime(openTime);

                    // Returns from inside the loop, so only the first row is used, which with
                    // limit 1 is the current day's candle.
                    return new OHLC() { Open = open, High = high, Low = low, Close = close, DateTime = CandleOpenTimeLocal };
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show($"{ex}");
            }

            throw new Exception("GetTodayOHLC() Error !");
        }

        // API Key, Secret Key를 사용하지 않고도 조회가능
        public static List<string> Binance_GetAllCoinNameOnlyUSDT_Futures()
        {
            // Follows the same flow as the spot list, against the USD-M futures exchangeInfo on
            // the futures host.
            string path = "/fapi/v1/exchangeInfo";

            using (var client = new HttpClient())
            {
                client.BaseAddress = new Uri(FbaseUrl);
                HttpResponseMessage response = client.GetAsync(path).Result;

                string responseString = response.Content.ReadAsStringAsync().Result;

                if (!response.IsSuccessStatusCode)
                {
                    throw new Exception($"Failed to get symbols. {response.StatusCode}: {responseString}");
                }

                // JSON을 파싱합니다.
                JObject json = JObject.Parse(responseString);

                var usdtPairs = json["symbols"];
                var resultCoinList = new StringBuilder();
                foreach (var coin in usdtPairs)
                {
                    string coinNameWithType = coin["symbol"].ToString();
                    if (coinNameWithType.EndsWith("USDT") && $"{coin["status"]}" == "TRADING")
                    {
                        var symbol = coin["symbol"].ToString().Replace("USDT", "");
                        resultCoinList.AppendLine(symbol);
                    }
                    else if (coinNameWithType.EndsWith("USDT") && $"{coin["status"]}" != "TRADING")
                    {
                        Console.WriteLine($"[{coin["symbol"].ToString().Replace("USDT", "")}] : status[{coin["status"]}] ");
                    }
                }
                return resultCoinList.ToString().Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries).ToList();
            }
        }
    }
}
