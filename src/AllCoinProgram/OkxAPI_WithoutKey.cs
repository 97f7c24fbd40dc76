using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows.Threading;
using Newtonsoft.Json.Linq;

namespace AllCoinProgram;

/// <summary>
/// OKX's public REST API (no key) for spot ("SPOT") and USDT perpetual swaps ("SWAP").
/// </summary>
public class OkxAPI_WithoutKey
{
    private const string BaseUrl = "https://www.okx.com/api/v5";
    public static event DEL.Delegate_OkxApiRead Event_Delegate_OkxApiRead;
    /// <summary>
    /// Contract value (coins per contract) of each swap instId, such as "BTC-USDT-SWAP".
    /// </summary>
    public static ConcurrentDictionary<string, double> ctValDic = new ConcurrentDictionary<string, double>();

    /// <summary>
    /// The live instIds quoted in USDT ("BTC-USDT", or "BTC-USDT-SWAP" for swaps). For swaps
    /// each contract value is kept in ctValDic. Blocks the caller until OKX answers.
    /// </summary>
    public List<string> GetCoinNames(string instType)
    {
        var coinNames = new List<string>();
        string suffix = instType == "SWAP" ? "-USDT-SWAP" : "-USDT";

        JObject data = JObject.Parse(CMN_FUNC.CallAPI_HttpClient(BaseUrl + "/public/instruments",
            new NameValueCollection { { "instType", instType } }));

        if (data["code"].ToString() == "0")
        {
            foreach (var item in data["data"])
            {
                var instId = item["instId"].ToString();
                if (item["state"].ToString() != "live" || !instId.EndsWith(suffix))
                    continue;

                if (instType == "SWAP")
                    ctValDic[instId] = double.Parse(item["ctVal"].ToString());
                coinNames.Add(instId);
            }
        }
        else
        {
            Console.WriteLine($"Error: {data["msg"]}");
        }

        return coinNames;
    }

    /// <summary>
    /// One ticker request for the whole instType. Each listed instId gets its open since 00:00
    /// UTC (09:00 KST, the ticker's sodUtc0), 24-hour high and low and last price, stamped with
    /// the 09:00 boundary as in BybitAPI, and is raised on Event_Delegate_OkxApiRead on the UI
    /// thread. An instId without a ticker is logged and left out.
    /// </summary>
    public async Task<Dictionary<string, OHLC>> GetTodayOHLCAsync(List<string> instIds, string instType)
    {
        var tempDic = new Dictionary<string, OHLC>();

        using var client = new HttpClient();
        string response = await client.GetStringAsync($"{BaseUrl}/market/tickers?instType={instType}");
        Dictionary<string, JToken> tickers = JObject.Parse(response)["data"].ToDictionary(ticker => ticker["instId"].ToString());

        DateTime marketOpenTime;
        if (DateTime.Now.Hour < 9)
            marketOpenTime = DateTime.Today.AddDays(-1).AddHours(9);
        else
            marketOpenTime = DateTime.Today.AddHours(9);

        foreach (var instId in instIds)
        {
            if (!tickers.TryGetValue(instId, out JToken ticker))
            {
                Console.WriteLine($"Okx no ticker for {instId}");
                continue;
            }

            OHLC element = new OHLC
            {
                Open = double.Parse(ticker["sodUtc0"].ToString()),
                High = double.Parse(ticker["high24h"].ToString()),
                Low = double.Parse(ticker["low24h"].ToString()),
                Close = double.Parse(ticker["last"].ToString()),
                DateTime = marketOpenTime
            };
            tempDic.Add(instId, element);

            System.Windows.Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
            {
                Event_Delegate_OkxApiRead?.Invoke(instId, element, instType);
            }));
        }

        Console.WriteLine($"Okx[{instType}] All Coin API Read Success !!");

        return tempDic;
    }
}
