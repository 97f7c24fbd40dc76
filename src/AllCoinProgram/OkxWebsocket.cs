using WebSocketSharp;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Linq;
using System.Security.Authentication;
using System.Threading;

namespace AllCoinProgram
{
    /// <summary>
    /// One instance holds one socket of OKX's public trades channel. Trades from every instance
    /// go out through the shared static event, tagged by base currency and isSwap.
    /// </summary>
    public class OkxWebsocket
    {
        private static readonly Uri uri = new Uri("wss://ws.okx.com:8443/ws/v5/public");
        private Timer pingTimer;
        private WebSocket webSocket;

        public static event DEL.Delegate_WebsocketFunc Event_WebsocketFunc;

        /// <summary>
        /// instIds are comma-joined, such as "BTC-USDT,ETH-USDT". They are subscribed 50 to a
        /// request, at most 3 requests a second as OKX allows; a "ping" every 20 s keeps the socket
        /// open, since OKX closes it after 30 s without one.
        /// </summary>
        public void StartOkxWebSocket(string instIds)
        {
            try
            {
                webSocket = new WebSocket(uri.ToString());
                webSocket.SslConfiguration.EnabledSslProtocols = SslProtocols.Tls12;

                webSocket.OnMessage += (sender, e) => ReceiveMessage(e.Data);
                webSocket.OnError += (sender, e) => Console.WriteLine("!!!!!! Okx WebSocket error " + e.Message);
                webSocket.OnClose += (sender, e) => Console.WriteLine("!!!!!! Okx WebSocket closed");

                webSocket.Connect();

                pingTimer = new Timer(_ => SendPing("ping"), null, 20000, 20000);

                var args = instIds.Split(',').Select(instId => new { channel = "trades", instId = instId });
                foreach (var subArgs in args.Chunk(50))
                {
                    if (webSocket.ReadyState == WebSocketState.Open)
                    {
                        webSocket.Send(JsonConvert.SerializeObject(new { op = "subscribe", args = subArgs }));
                        Thread.Sleep(400);
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
            }
        }

        /// <summary>
        /// A closed socket is not pinged: Send would throw on the timer's thread.
        /// </summary>
        private void SendPing(string ping)
        {
            if (webSocket.ReadyState == WebSocketState.Open)
                webSocket.Send(ping);
        }

        private void ReceiveMessage(string message)
        {
            // "pong" is plain text and would not parse as JSON.
            if (message == "pong")
                return;

            try
            {
                JObject jsonObj = JObject.Parse(message);

                if (jsonObj["arg"]?["channel"]?.ToString() == "trades" && jsonObj.ContainsKey("data"))
                {
                    // "BTC-USDT" and "BTC-USDT-SWAP" both go out as "BTC"; the handler adds the
                    // exchange and the futures suffix.
                    var instId = jsonObj["arg"]["instId"].ToString();
                    Event_WebsocketFunc?.Invoke(instId.Split('-')[0], jsonObj, instId.EndsWith("-SWAP"));
                }
                else
                {
                    Console.WriteLine("Okx Receive: " + message);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error parsing message: " + ex.Message);
            }
        }
    }
}
