using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Drawing;
using System.Linq;
using System.Net.Http;

namespace AllCoinProgram
{
    public static class CMN_FUNC
    {
        private static readonly HttpClient httpClient = new HttpClient();
        /// <summary>RGB distance below which two colours are told apart with difficulty.</summary>
        private const double SimilarColorDistance = 100;

        /// <summary>Percent change of price from standard: 100 to 110 gives 10.</summary>
        public static double CalculateChangeRate(double standard, double price)
        {
            return (price - standard) / standard * 100;
        }

        public static DateTime UtcToLocalTime(long unixMilliseconds)
        {
            return DateTimeOffset.FromUnixTimeMilliseconds(unixMilliseconds).LocalDateTime;
        }

        /// <summary>
        /// Synchronous GET with the query escaped and appended. The body is returned whatever the
        /// status, so callers can read an exchange's error text (such as a rate-limit reply).
        /// </summary>
        public static string CallAPI_HttpClient(string url, NameValueCollection query = null)
        {
            if (query != null && query.Count > 0)
                url += "?" + string.Join("&", query.AllKeys.Select(key => $"{Uri.EscapeDataString(key)}={Uri.EscapeDataString(query[key])}"));

            using (HttpResponseMessage response = httpClient.GetAsync(url).GetAwaiter().GetResult())
            {
                return response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
            }
        }

        public static bool IsColorSimilar(Color color1, Color color2)
        {
            int r = color1.R - color2.R;
            int g = color1.G - color2.G;
            int b = color1.B - color2.B;
            return Math.Sqrt(r * r + g * g + b * b) < SimilarColorDistance;
        }

        /// <summary>A random opaque colour that is similar to none of the given colours.</summary>
        public static Color GetColorWithFarFrom(List<Color> colors)
        {
            while (true)
            {
                Color color = Color.FromArgb(Random.Shared.Next(256), Random.Shared.Next(256), Random.Shared.Next(256));
                if (!colors.Any(other => IsColorSimilar(color, other)))
                    return color;
            }
        }
    }
}
