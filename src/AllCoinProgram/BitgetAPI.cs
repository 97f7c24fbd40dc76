/*
 * Reads Bitget public market data: the USDT symbols of the spot or USDT-futures market, and one
 * daily candle per symbol. GetCoinNames blocks on a single tickers request. GetTodayOHLCAsync
 * starts one task per symbol and throttles them with a shared counter and a shared error map. Each
 * result is handed to the UI thread, where it is stored and announced through
 * Event_Delegate_BitgetApiRead. Unlike the Binance lists, symbol names here keep their USDT
 * suffix.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

namespace AllCoinProgram
{
    public class BitgetAPI
    {
        public static event DEL.Delegate_BitgetApiRead Event_Delegate_BitgetApiRead;

        /// <summary>
        /// marketType goes into the URL path, so it must be spot or mix; mix adds
        /// productType=USDT-FUTURES to ask for USDT-margined futures only.
        /// </summary>
        public static List<string> GetCoinNames(string marketType)
        {
            var coinNames = new List<string>();
            // The request runs inside Task.Run and is waited on, so the await resumes on a pool
            // thread rather than on the caller's thread; an HTTP failure comes out of Wait as an
            // AggregateException.
            Task.Run(async () => {
                var apiUrl = "https://api.bitget.com/api/v2/" + marketType + "/market/tickers";
                if (marketType == "mix")    
                    apiUrl += "?productType=USDT-FUTURES";

                var CallApiRes = await CallAPI_HttpClient(apiUrl);
                JObject data = JObject.Parse(CallApiRes);
                // Bitget marks a successful reply with code 00000; any other code is logged and an
                // empty list is returned.
                if (data["code"].ToString() == "00000")
                {
                    foreach (var item in data["data"])
                    {
                        var coinName = item["symbol"].ToString();
                        if (coinName.EndsWith("USDT"))
                        {
                            if (marketType == "spot")
                            {
                                // Spot tickers whose open field is the string 0 are logged and
                                // skipped; futures symbols are kept without this check.
                                if (item["open"].ToString() == "0")
                                {
                                    Console.WriteLine("coinName[" + coinName + "] openprice == 0");
                                }
                                else
                                    coinNames.Add(coinName);
                            }
                            else
                            {
                                coinNames.Add(coinName);
                            }
                        }
                    }
                }
                else
                {
                    Console.WriteLine($"Error: {data["msg"]}");
                }
            }).Wait();

            return coinNames;
        }

        /// <summary>
        /// Shared by every candle request in GetTodayOHLCAsync.
        /// </summary>
        static HttpClient client = new HttpClient();

        // OHLC 데이터를 가져오는 메서드
        public static async Task<Dictionary<string, OHLC>> GetTodayOHLCAsync(List<string> instrumentList, string instType)
        {
            // Written only inside the Dispatcher.Invoke below, so every write runs on the UI
            // thread, one at a time.
            Dictionary<string, OHLC> tempDic = new Dictionary<string, OHLC>();

            List<Task> tasks = new List<Task>();
            int totalCount = instrumentList.Count;
            int requestCount = 0;
            // Allows up to 20 stored candles, then a one-second pause; requestCount is shared by
            // all tasks and is raised only after a candle is stored.
            int maxRequestsPerSecond = 20;
            int maxErrorsPerSymbol = 10;
            TimeSpan delay = TimeSpan.FromSeconds(1);

            // Maps each currently failing symbol to its failure count. While the map is not empty,
            // tasks for the other symbols wait, so one failing symbol holds back the rest until it
            // succeeds or is skipped.
            ConcurrentDictionary<string, int> ErrDic = new();
            foreach (var instrumentName in instrumentList)
            {
                tasks.Add(Task.Run(async () =>
                {
                    int errCnt = 0;
                    while (true)
                    {
                        try
                        {
                            // A task whose own symbol is in ErrDic goes on retrying; every other
                            // task waits one second and checks again.
                            if(ErrDic.Count>0)
                            if(!ErrDic.ContainsKey(instrumentName))
                                {
                                    Console.WriteLine("Bitget Wait.. [" + instrumentName + "]"); 
                                    await Task.Delay(1000);
                                    continue;
                                }

                            // After the 20th stored candle, for example, the next task to reach
                            // this point waits one second and resets the count to 0.
                            if (requestCount >= maxRequestsPerSecond)
                            {
                                await Task.Delay(delay); // Wait for 1 second before resetting the count
                                requestCount = 0;
                            }

                            var url = @"https://api.bitget.com/api/v2/spot/market/candles?symbol=" + instrumentName + "&granularity=1day&limit=1";
                            if (instType == "mix")
                                url = @"https://api.bitget.com/api/v2/mix/market/candles?symbol=" + instrumentName + "&granularity=1D&limit=1&productType=USDT-FUTURES";

                            var response = await client.GetStringAsync(url);

                            // Parse response into OHLC data model
                            JObject data = JObject.Parse(response);
                            JArray result = (JArray)data["data"];

                            var currentTime = DateTime.Now;
                            DateTime marketOpenTime;
                            // The trading day is taken to start at 09:00 local time: at 08:30 the
                            // open is yesterday at 09:00, and at 10:00 it is today at 09:00.
                            if (currentTime.Hour < 9)
                                marketOpenTime = DateTime.Today.AddDays(-1).AddHours(9);
                            else
                                marketOpenTime = DateTime.Today.AddHours(9);

                            if (result.Count > 0)
                            {
                                var candle = result[0];
                                var timestamp = long.Parse(candle[0].ToString());
                                var openPrice = double.Parse(candle[1].ToString());
                                var highPrice = double.Parse(candle[2].ToString());
                                var lowPrice = double.Parse(candle[3].ToString());
                                var closePrice = double.Parse(candle[4].ToString());
                                var openTime = DateTimeOffset.FromUnixTimeMilliseconds(timestamp).DateTime;

                                // Dispatcher.Invoke blocks this task until the UI thread runs the
                                // action, so the UI thread must stay free to process it, for
                                // instance by awaiting this method rather than waiting on it.
                                Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() => {
                                    //openTime을 쓰지 않고 시장 오픈시간을 사용한다. ( 미장은 전날로 넘어감, 한국장은 한국시간이아니라 currentTime을 기준으로해야함. 한국장은 한국으로했을 때 오전엔 이전 하루치가 조회됨.)
                                    var curCoinOHLC = new OHLC() { Open = openPrice, High = highPrice, Low = lowPrice, Close = closePrice, DateTime = marketOpenTime };
                                    tempDic.Add(instrumentName, curCoinOHLC);
                                    Event_Delegate_BitgetApiRead.Invoke(instrumentName, curCoinOHLC, instType);
                                    requestCount++;
                                }));
                            }
                            else
                            {
                                // An empty data array is logged and the loop still breaks, so that
                                // symbol is left out of the result.
                                Console.WriteLine($"API 조회 안됨 [{instrumentName}] - result[{result}]");
                            }
                            // A success clears the symbol's error entry, which lets the waiting
                            // tasks go on.
                            if (ErrDic.ContainsKey(instrumentName))
                                ErrDic.TryRemove(instrumentName, out _);
                            break;
                        }
                        catch (HttpRequestException ex)
                        {
                            ErrDic[instrumentName] = ++errCnt;
                            // A symbol that still fails after maxErrorsPerSymbol tries, such as a
                            // delisted pair, is left out of the result, so it stops holding back
                            // the other symbols and the method can end.
                            if (errCnt >= maxErrorsPerSymbol)
                            {
                                Console.WriteLine("Bitget Error fetching OHLC data for " + instrumentName + ": " + ex.Message + ". Skipped.");
                                ErrDic.TryRemove(instrumentName, out _);
                                break;
                            }
                            // The first two failures retry without a message; from the third
                            // failure on, each retry is logged.
                            if (ErrDic[instrumentName] >= 3)
                                Console.WriteLine("Bitget Error fetching OHLC data for " + instrumentName + ": " + ex.Message + ". Retrying in 1 sec...");

                            await Task.Delay(TimeSpan.FromSeconds(1)); // Retry after 1 second

                        }
                        catch (Exception ex)
                        {
                            // Other failures, such as a parse error, are retried every second
                            // without counting toward the skip limit.
                            Console.WriteLine("Bitget Error fetching OHLC data for " + instrumentName + ": " + ex.Message);
                            await Task.Delay(TimeSpan.FromSeconds(1)); // Retry after 1 second
                        }
                    }
                }));
                // Tasks start 50 ms apart, so 100 symbols take about 5 s just to launch.
                await Task.Delay(TimeSpan.FromMilliseconds(50));
            }

            // Completes only when every task has broken out of its loop: by storing a candle, by
            // getting no data, or by being skipped after ten HTTP failures.
            await Task.WhenAll(tasks);
            Console.WriteLine("Bitget["+instType+"] All Coin API Read Success !!");

            return tempDic;
        }

        /// <summary>
        /// Creates a new HttpClient for each call. EnsureSuccessStatusCode throws
        /// HttpRequestException on a non-success status, so the caller never parses an error body.
        /// </summary>
        private static async Task<string> CallAPI_HttpClient(string apiUrl)
        {
            using (HttpClient client = new HttpClient())
            {
                HttpResponseMessage response = await client.GetAsync(apiUrl);
                response.EnsureSuccessStatusCode();
                return await response.Content.ReadAsStringAsync();
            }
        }
    }
}
