/*
 * Reads Bithumb's public REST endpoints without an API key, blocking the caller until each
 * response arrives. GetAll_KRWCoinName takes the coin codes from the all-ticker response and
 * appends "_KRW". GetTodayOHLC builds an OHLC entry per coin, stamped with the most recent 09:00
 * local time. GetCandles_Minute(symbol, to, count) builds the query for one-minute candles and
 * hands it to CMN_FUNC.CallAPI_HttpClient.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace AllCoinProgram;

public static class BithumbAPI_WithoutKey
{
    private const string ApiBaseUrl = "https://api.bithumb.com/public/ticker/ALL";
    
    /// <summary>
    /// Bithumb의 모든 코인명 가져오기.
    /// </summary>
    public static List<String> GetAll_KRWCoinName()
    {
        var coinNames = new List<string>();

        // Wait blocks the caller, and an exception thrown inside, including the one for a null
        // name list, reaches the caller wrapped in an AggregateException.
        Task.Run(async () =>
        {
            var virtualCurrencyNames = await GetVirtualCurrencyNames();

            if (virtualCurrencyNames == null)
            {
                throw new Exception("virtualCurrencyNames????");
            }

            foreach (var virtualCurrencyName in virtualCurrencyNames)
            {
                // Skips the "date" entry that sits beside the coin entries; any name containing
                // "date" is skipped too.
                if (virtualCurrencyName.Contains("date") == false)
                {
                    // For example "BTC" becomes "BTC_KRW".
                    var coinName = virtualCurrencyName + "_KRW";
                    coinNames.Add(coinName);
                }
            }
        }).Wait();
        
        return coinNames;
    }
    
    /// <summary>
    /// Bithumb API 모든 코인명 가져오기.
    /// </summary>
    private static async Task<string[]?> GetVirtualCurrencyNames()
    {
        try
        {
            using var httpClient = new HttpClient();
            // API 호출
            HttpResponseMessage response = await httpClient.GetAsync(ApiBaseUrl);
            response.EnsureSuccessStatusCode();

            // 응답 데이터 파싱
            string responseContent = await response.Content.ReadAsStringAsync();
            JObject json = JObject.Parse(responseContent);
            
            var data = json["data"];

            if (data == null)
            {
                throw new Exception("Failed to retrieve data from the response.");
            }

            // Takes the property names of the data object; for data shaped like
            // {"BTC":{...},"ETH":{...},"date":...} this yields BTC, ETH and date.
            string[] virtualCurrencyNames = data.Children<JProperty>().Select(p => p.Name).ToArray();

            return virtualCurrencyNames;
        }
        catch (HttpRequestException httpEx)
        {
            // Both handlers print the error and fall through to return null, which
            // GetAll_KRWCoinName turns into an exception.
            Console.WriteLine("Failed to make a request: " + httpEx.Message);
        }
        catch (Exception ex)
        {
            Console.WriteLine("Error occurred: " + ex.Message);
        }

        return null; // 실패 시 기본값 반환
    }
    
    /// <summary>
    /// 빗썸 당일 09시부터의 Open, High, Low, Close 리턴
    /// </summary>
    /// <returns></returns>
    public static Dictionary<string, OHLC> GetTodayOHLC()
    {
        var dic = new Dictionary<string, OHLC>();

        // 25-02-07 : 09시 이전인 경우에는 전날의 값 가져오도록 로직 수정
        string url = "https://api.bithumb.com/public/ticker/ALL_KRW";
        
        // WebClient 객체 생성 및 GET 요청
        using WebClient proxy = new WebClient();
        // Blocks until the download completes; network errors are not caught here and propagate to
        // the caller.
        string response = proxy.DownloadString(url);

        // JSON 파싱
        JObject json = JObject.Parse(response);

        DateTime todayOH = default;

        // For example, at 08:30 the stamp is 09:00 of the previous day, and from 09:00 on it is
        // 09:00 today; every coin gets the same stamp.
        if (DateTime.Now.Hour < 9)
        {
            todayOH = DateTime.Today.AddDays(-1).AddHours(9);
        }
        else
        {
            todayOH = DateTime.Today.AddHours(9);
        }
        
        // "data" 항목 내의 모든 코인 정보 순회
        foreach (var coinData in json["data"].ToObject<JObject>())
        {
            string coinName = coinData.Key;
            var coinInfo = coinData.Value;

            // "date" 항목은 제외
            if (coinName == "date")
                continue;
            
            // The explicit JToken casts convert the price values to double; a missing field makes
            // a cast throw and ends the whole call.
            var open = (double)coinInfo["opening_price"];
            var highPrice = (double)coinInfo["max_price"];
            var lowPrice = (double)coinInfo["min_price"];
            var closePrice = (double)coinInfo["closing_price"];

            var elementOHLC = new OHLC
            {
                Open = open,
                High = highPrice,
                Low = lowPrice,
                Close = closePrice,
                DateTime = todayOH
            };
            dic.Add(coinName, elementOHLC);
        }
        
        // A response with no coin entries is treated as an error rather than returned empty.
        if(dic.Count <= 0) throw new Exception("GetTodayOHLC() Error!");

        return dic;
    }
    
    public static string GetCandles_Minute(string symbol, DateTime to, int count)
    {
        var requestUrl = "https://api.bithumb.com/v1/candles/minutes/1";
        
        // Query 파라미터를 설정함
        // market=KRW-BTC&count=1&to=2024년 10월 10일 10시//
        var queryParams = new System.Collections.Specialized.NameValueCollection
        {
            { "market", symbol },
            { "to", to.ToString("yyyy-MM-ddTHH:mm:ss") },
            { "count", count.ToString() }
        };
        
        return CMN_FUNC.CallAPI_HttpClient(requestUrl, queryParams);
    }
    
    /// <summary>
    /// Downloads the BTC_KRW candlestick data and walks its data array; nothing is returned or
    /// stored.
    /// </summary>
    public static void GetCandles_Minute()
    {
        using (var client = new WebClient())
        {
            var apiUrl = "https://api.bithumb.com/public/candlestick/BTC_KRW/1M";
            
            // 응답 받기
            string responseString = client.DownloadString(apiUrl);
                
            // JSON 문자열을 C# 객체로 변환
            dynamic response = JsonConvert.DeserializeObject(responseString);
            
            foreach (var day in response["data"])
            {
                var temp = day;
            }
        }
    }
}
