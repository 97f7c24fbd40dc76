using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace AllCoinProgram;

/// <summary>
/// Upbit's public REST API, which needs no key.
/// </summary>
public static class UpbitAPI_WithoutKey
{
    private const string ApiBaseUrl = "https://api.upbit.com/v1";

    /// <summary>
    /// Every KRW market code, such as "KRW-BTC".
    /// </summary>
    public static List<string> GetAll_KRWCoinName()
    {
        JArray markets = JArray.Parse(CMN_FUNC.CallAPI_HttpClient(ApiBaseUrl + "/market/all"));

        return markets.Select(market => market["market"].ToString())
                      .Where(code => code.StartsWith("KRW-"))
                      .ToList();
    }

    /// <summary>
    /// Today's open (Upbit's day starts at 09:00 KST), high, low and last price of each market,
    /// keyed by market code, stamped with the 09:00 day start as BithumbAPI_WithoutKey does.
    /// </summary>
    public static Dictionary<string, OHLC> GetTodayOHLC(List<string> markets)
    {
        var dic = new Dictionary<string, OHLC>();

        DateTime todayOH;
        if (DateTime.Now.Hour < 9)
            todayOH = DateTime.Today.AddDays(-1).AddHours(9);
        else
            todayOH = DateTime.Today.AddHours(9);

        string response = CMN_FUNC.CallAPI_HttpClient(ApiBaseUrl + "/ticker",
            new NameValueCollection { { "markets", string.Join(",", markets) } });

        foreach (var ticker in JArray.Parse(response))
        {
            dic.Add(ticker["market"].ToString(), new OHLC
            {
                Open = (double)ticker["opening_price"],
                High = (double)ticker["high_price"],
                Low = (double)ticker["low_price"],
                Close = (double)ticker["trade_price"],
                DateTime = todayOH
            });
        }

        return dic;
    }
}
