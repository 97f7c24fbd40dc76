using System;
using System.Collections.Specialized;
using System.Globalization;

namespace AllCoinProgram;

public static class UpbitAPI
{
    /// <summary>
    /// The minute unit of /candles/minutes/{unit}.
    /// </summary>
    public enum UpbitMinuteCandleType
    {
        _1 = 1
    }

    /// <summary>
    /// The body of up to count minute candles ending before "to", newest first, whatever the
    /// status. "to" is local time and is sent with its offset, because Upbit reads a bare time as
    /// UTC.
    /// </summary>
    public static string GetCandles_Minute(string market, UpbitMinuteCandleType type, DateTime to, int count)
    {
        var queryParams = new NameValueCollection
        {
            { "market", market },
            { "to", to.ToString("yyyy-MM-ddTHH:mm:sszzz", CultureInfo.InvariantCulture) },
            { "count", count.ToString() }
        };

        return CMN_FUNC.CallAPI_HttpClient($"https://api.upbit.com/v1/candles/minutes/{(int)type}", queryParams);
    }
}
