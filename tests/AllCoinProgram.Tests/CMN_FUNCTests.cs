/*
 * Checks the CMN_FUNC helpers against fixed inputs. The HTTP test runs a one-request HttpListener
 * on a free loopback port, so it needs no network, and it checks both the query the client sent
 * and the string it returns. The colour test draws many random colours, so it checks properties
 * rather than exact values.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Drawing;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using AllCoinProgram;
using Xunit;

namespace AllCoinProgram.Tests
{
    public class CMN_FUNCTests
    {
        [Fact]
        public void CalculateChangeRate_GivesThePercentRiseOrFallFromTheStandard()
        {
            // A rise of 10 on a base of 100 gives 10, and a fall of 50 on 200 gives -25. The last
            // argument is the number of digits of precision.
            Assert.Equal(10, CMN_FUNC.CalculateChangeRate(100, 110), 10);
            Assert.Equal(-25, CMN_FUNC.CalculateChangeRate(200, 150), 10);
        }

        [Fact]
        public void UtcToLocalTime_GivesTheSameInstantInLocalTime()
        {
            // The assertion below fixes this millisecond count as 2024-01-01 00:00 UTC. Comparing
            // the instant rather than the wall time lets the test pass in any time zone.
            DateTime local = CMN_FUNC.UtcToLocalTime(1704067200000);

            Assert.Equal(DateTimeKind.Local, local.Kind);
            Assert.Equal(new DateTime(2024, 1, 1, 0, 0, 0, DateTimeKind.Utc), local.ToUniversalTime());
        }

        [Fact]
        public async Task CallAPI_HttpClient_EscapesTheQueryAndReturnsAnErrorStatusBody()
        {
            // Binding port 0 makes the system pick a free port, which is then released so
            // HttpListener can take it.
            var portFinder = new TcpListener(IPAddress.Loopback, 0);
            portFinder.Start();
            int port = ((IPEndPoint)portFinder.LocalEndpoint).Port;
            portFinder.Stop();

            using var listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            Task<string> server = Task.Run(async () =>
            {
                HttpListenerContext context = await listener.GetContextAsync();
                string rawUrl = context.Request.RawUrl;
                byte[] body = Encoding.UTF8.GetBytes("{\"code\":-1003,\"msg\":\"Too much request weight used; IP banned\"}");
                context.Response.StatusCode = 418;
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
                return rawUrl;
            });

            string result = CMN_FUNC.CallAPI_HttpClient($"http://127.0.0.1:{port}/api/v3/klines", new NameValueCollection
            {
                { "to", "2024-01-01T09:00:00+09:00" },
                { "symbol", "BTC USDT" },
            });

            // Colon, plus and space are percent-escaped, the space as %20 rather than +, and the
            // parameters keep the order they were added in.
            Assert.Equal("/api/v3/klines?to=2024-01-01T09%3A00%3A00%2B09%3A00&symbol=BTC%20USDT", await server);
            // The body of the 418 answer is returned as the result, not thrown.
            Assert.Contains("Too much request weight used;", result);
        }

        [Fact]
        public void IsColorSimilar_NearColoursAreSimilarAndFarOnesAreNot()
        {
            Assert.True(CMN_FUNC.IsColorSimilar(Color.FromArgb(20, 30, 10), Color.Black));
            Assert.False(CMN_FUNC.IsColorSimilar(Color.FromArgb(0, 0, 200), Color.Black));
            Assert.False(CMN_FUNC.IsColorSimilar(Color.White, Color.Black));
        }

        [Fact]
        public void GetColorWithFarFrom_VariesAndIsNeverSimilarToAGivenColour()
        {
            var given = new List<Color> { Color.Black, Color.White, Color.Red };

            var colors = Enumerable.Range(0, 200).Select(_ => CMN_FUNC.GetColorWithFarFrom(given)).ToList();

            Assert.All(colors, color => Assert.DoesNotContain(given, other => CMN_FUNC.IsColorSimilar(color, other)));
            // More than one distinct colour among 200 draws shows the result is not a fixed
            // colour.
            Assert.True(colors.Distinct().Count() > 1);
        }
    }
}
