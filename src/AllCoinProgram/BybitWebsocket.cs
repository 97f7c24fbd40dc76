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
    /// One instance holds one socket of Bybit's public stream for one category ("spot" or
    /// "linear"). Trades from every instance go out through the shared static event.
    /// </summary>
    public class BybitWebsocket
    {
        private Timer pingTimer;
        private WebSocket webSocket;

        public static event DEL.Delegate_WebsocketFunc Event_WebsocketFunc;

        /// <summary>
        /// Subscribes "publicTrade.{symbol}" for every symbol, 10 to a request (spot takes no more)
        /// and pings every 20 s so Bybit keeps the socket open.
        /// </summary>
        public void StartBybitWebSocket(string[] symbols, string category)
        {
            try
            {
                webSocket = new WebSocket($"wss://stream.bybit.com/v5/public/{category}");
                webSocket.SslConfiguration.EnabledSslProtocols = SslProtocols.Tls12;

                webSocket.OnMessage += (sender, e) => ReceiveMessage(e.Data, category);
                webSocket.OnError += (sender, e) => Console.WriteLine("!!!!!! Bybit WebSocket error " + e.Message);
                webSocket.OnClose += (sender, e) => Console.WriteLine("!!!!!! Bybit WebSocket closed");

                webSocket.Connect();

                pingTimer = new Timer(_ => SendPing("{\"op\":\"ping\"}"), null, 20000, 20000);

                foreach (var topics in symbols.Select(symbol => "publicTrade." + symbol).Chunk(10))
                {
                    if (webSocket.ReadyState == WebSocketState.Open)
                    {
                        webSocket.Send(JsonConvert.SerializeObject(new { op = "subscribe", args = topics }));
                        Thread.Sleep(100);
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

        private void ReceiveMessage(string message, string category)
        {
            try
            {
                JObject jsonObj = JObject.Parse(message);

                var topic = jsonObj["topic"]?.ToString();
                if (topic != null && topic.StartsWith("publicTrade."))
                {
                    // The whole message goes out; the handler reads the first trade of "data".
                    Event_WebsocketFunc?.Invoke(topic.Substring("publicTrade.".Length), jsonObj, category == "linear");
                }
                else if (jsonObj["success"]?.ToObject<bool>() == false)
                {
                    Console.WriteLine("Bybit Receive: " + message);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error parsing message: " + ex.Message);
            }
        }
    }
}
