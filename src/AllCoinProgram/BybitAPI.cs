/*
 * Fetches Bybit market data over REST. GetCoinNames blocks while it reads every ticker of a
 * category and keeps the symbols ending in USDT. GetTodayOHLCAsync requests the daily kline of
 * each instrument in parallel over one shared HttpClient. It adds each parsed candle to the result
 * and raises Event_Delegate_BybitApiRead on the WPF dispatcher, so both run on the UI thread and
 * need a running WPF Application.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using OHLC = AllCoinProgram.OHLC;

namespace AllCoinProgram;

public class BybitAPI
{
    
    private const string BaseUrl = "https://api.bybit.com";
    /// <summary>
    /// Raised once for each instrument whose candle was read, with that instrument's OHLC and the
    /// category.
    /// </summary>
    public static event DEL.Delegate_BybitApiRead? Event_Delegate_BybitApiRead;

    /// <summary>
    /// 바이빗의 모든 코인명 가져오기.
    /// </summary>
    public List<String> GetCoinNames(string marketType)
    {
        var coinNames = new List<string>();

        // Wait blocks the caller, and failures reach the caller wrapped in an AggregateException.
        Task.Run(async () =>
        {
            // API 엔드포인트 URL
            var apiUrl = $"https://api.bybit.com/v5/market/tickers?category={marketType}";

            // API 호출
            string CallApiRes = await CallAPI_HttpClient(apiUrl);

            // JSON 파싱
            JObject data = JObject.Parse(CallApiRes);

            // API 응답 결과 처리
            if (data["retCode"].ToString() == "0")
            {
                foreach (var item in data["result"]["list"])
                {
                    var coinName = item["symbol"].ToString();

                    // For example "BTCUSDT" is kept and "BTCPERP" is dropped.
                    if (coinName.EndsWith("USDT"))
                        coinNames.Add(coinName);
                }
            }
            else
            {
                Console.WriteLine($"Error: {data["retMsg"]}");
            }
        }).Wait();
        
        return coinNames;
    }

    private async Task<string> CallAPI_HttpClient(string apiUrl)
    {
        using var client = new HttpClient();

        // API 호출
        HttpResponseMessage response = await client.GetAsync(apiUrl);
        // Throws HttpRequestException for a non-success status, which GetCoinNames does not catch.
        response.EnsureSuccessStatusCode();

        // 응답 데이터 파싱
        return await response.Content.ReadAsStringAsync();
    }

    public async Task<Dictionary<string, OHLC>> GetTodayOHLCAsync(List<string> instrumentList, string instType)
    {
        var tempDic = new Dictionary<string, OHLC>();

        var tasks = new List<Task>();

        // One client serves every request; it is disposed only after WhenAll, when all tasks have
        // finished.
        using var client = new HttpClient();
        foreach (var instrumentName in instrumentList)
        {
            tasks.Add(Task.Run(async () =>
            {
                try
                {
                    var url = $"{BaseUrl}/v5/market/kline?category={instType}&symbol={instrumentName}&interval=D";
                    var response = await client.GetStringAsync(url);
                    JObject data = JObject.Parse(response);
                    // Only the first row of the list is used: the daily candle open since 00:00
                    // UTC (09:00 KST), whose close is the last price. Its fields are parsed from
                    // strings in the order start time, open, high, low, close.
                    JArray result = (JArray)data["result"]["list"];

                    // The same 09:00 rule as Bithumb sets the stamp, so every instrument gets
                    // marketOpenTime rather than the candle's own start time.
                    var currentTime = DateTime.Now;
                    DateTime marketOpenTime = default;
                    if (currentTime.Hour < 9)
                    {
                        marketOpenTime = DateTime.Today.AddDays(-1).AddHours(9);
                    }
                    else
                    {
                        marketOpenTime = DateTime.Today.AddHours(9);
                    }
                        
                    // An empty list skips the instrument without logging.
                    if (result.Count > 0)
                    {
                        JToken candle = result[0];
                        var timestamp = Int64.Parse(candle[0].ToString());
                        var openPrice = Double.Parse(candle[1].ToString());
                        var highPrice = Double.Parse(candle[2].ToString());
                        var lowPrice = Double.Parse(candle[3].ToString());
                        var closePrice = Double.Parse(candle[4].ToString());
                            
                        var openTime = DateTimeOffset.FromUnixTimeMilliseconds(timestamp).DateTime;

                        // Runs the dictionary Add and the event on the UI thread, one at a time,
                        // since Dictionary is not thread-safe; the worker waits until this
                        // completes.
                        System.Windows.Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal,
                            new Action(() =>
                            {
                                OHLC element = new OHLC
                                {
                                    Open = openPrice,
                                    High = highPrice,
                                    Low = lowPrice,
                                    Close = closePrice,
                                    DateTime = marketOpenTime
                                };

                                tempDic.Add(instrumentName, element);

                                Event_Delegate_BybitApiRead.Invoke(instrumentName, element, instType);

                            }));
                    }
                }
                catch (Exception ex)
                {
                    // A failure only drops this instrument from the result; the other requests
                    // continue.
                    Console.WriteLine($"Bybit Error fetching OHLC data for {instrumentName}: {ex.Message}");
                }
            }));
        }
        
        await Task.WhenAll(tasks);

        // Printed after every task ends, whether or not some instruments failed.
        Console.WriteLine("Bybit All Coin API Read Success !!");

        return tempDic;
    }
}
