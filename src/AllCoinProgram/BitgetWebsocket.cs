/*
 * Connects to Bitget's public WebSocket, subscribes each given instrument to the trade channel,
 * and passes trade pushes to handlers of the static Event_WebsocketFunc. StartBitgetWebSocket
 * opens the socket, starts a 20-second ping timer, and sends subscribe requests in batches of
 * about 800 bytes of arguments, pausing 300 ms between batches. ReceiveMessage runs on the
 * socket's thread. It clears the awaitingPong flag that SendPing sets, counts subscription replies
 * against totalCnt, and routes trade messages to the event. Because the event is static, its
 * handlers receive messages from every instance.
 */
using WebSocketSharp;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Security.Authentication;
using System.Threading; // Timer 기능을 위해 추가
using System.Text;

namespace AllCoinProgram
{
    public class BitgetWebsocket
    {
        private static readonly Uri uri = new Uri("wss://ws.bitget.com/v2/ws/public");
        /// <summary>
        /// Kept in a field so the System.Threading.Timer stays referenced; a timer with no
        /// reference can be collected and stop firing.
        /// </summary>
        private Timer pingTimer;
        private WebSocket webSocket;
        /// <summary>
        /// Time of the last received message of any kind; SendPing prints the seconds since it when
        /// a pong is overdue.
        /// </summary>
        private DateTime recentWsDt;
        private DateTime pingpongDt;
        /// <summary>
        /// Set by SendPing and cleared by a "pong" reply; still true at the next tick means no pong
        /// arrived within 20 seconds.
        /// </summary>
        private bool awaitingPong = false;  // 퐁 응답 대기 중인지 여부
        /// <summary>
        /// totalCnt is the number of instruments requested and wsRecvCnt counts "event" replies, so
        /// the log shows progress such as [3/120].
        /// </summary>
        private int totalCnt = 0;
        private int wsRecvCnt = 0;

        /// <summary>
        /// Handlers receive the instrument id, the whole parsed message, and whether instType was
        /// "USDT-FUTURES".
        /// </summary>
        public static event DEL.Delegate_WebsocketFunc Event_WebsocketFunc;

        /// <summary>
        /// Every id shares the one instType; any exception is printed and ends the method, leaving
        /// batches already sent subscribed.
        /// </summary>
        public void StartBitgetWebSocket(string[] instIds, string instType)
        {
            try
            {
                // WebSocket 연결 초기화 및 TLS 1.2 활성화
                webSocket = new WebSocket(uri.ToString());
                // Restricts the handshake to TLS 1.2.
                webSocket.SslConfiguration.EnabledSslProtocols = SslProtocols.Tls12;

                // OnMessage는 WebSocketSharp의 이벤트
                webSocket.OnMessage += (sender, e) => ReceiveMessage(e.Data, instType); 
                webSocket.OnError += (sender, e) => Console.WriteLine("!!!!!! Bitget WebSocket closed");
                webSocket.OnClose += (sender, e) => Console.WriteLine("!!!!!! Bitget WebSocket closed");

                // If the socket is not open after this call, the ReadyState check below skips
                // every subscribe send.
                webSocket.Connect();

                // WebSocket 연결 후 PING 메시지 전송 타이머 설정
                pingTimer = new Timer(_ => SendPing(), null, 20000, 20000); // 20초마다 PING 전송

                totalCnt = instIds.Length;
                // Coin 목록 생성
                var argsList = new List<object>();
                foreach (var instId in instIds)
                {
                    // Each entry serializes as an object with instType, channel "trade" and
                    // instId, the form the subscribe args take.
                    argsList.Add(new { instType = instType, channel = "trade", instId = instId });
                }

                // 배치 단위로 전송 생성
                var batches = CreateBatches(argsList);

                // 웹소켓으로 메시지 전송
                foreach (var subArgs in batches)
                {
                    var subscribeReq = new
                    {
                        op = "subscribe",
                        args = subArgs
                    };

                    var subscribeMessage = JsonConvert.SerializeObject(subscribeReq);
                    
                    // Checked per batch, so a socket that closes midway stops the remaining
                    // batches from being sent.
                    if (webSocket.ReadyState == WebSocketState.Open)
                    {
                        SendMessage(subscribeMessage);
                        // Blocks the calling thread; for example 10 batches hold it about 3
                        // seconds before the method returns.
                        Thread.Sleep(300); // 메시지 전송 간격 설정 (필요에 따라 조정)
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
            }
        }

        /// <summary>
        /// Groups args greedily, measuring each one's own UTF-8 JSON length and starting a new
        /// batch when adding it would pass 800 bytes; for example, args of 70 bytes each give 11
        /// per batch (770), since a 12th would make 840. An empty input returns an empty list.
        /// </summary>
        private List<List<object>> CreateBatches(List<object> argsList)
        {
            var batches = new List<List<object>>();
            var currentBatch = new List<object>();
            int currentBatchSize = 0;

            foreach (var arg in argsList)
            {
                var jsonArg = JsonConvert.SerializeObject(arg);
                var jsonArgLength = Encoding.UTF8.GetByteCount(jsonArg);

                if (currentBatchSize + jsonArgLength > 800)
                {
                    batches.Add(currentBatch);
                    currentBatch = new List<object>();
                    currentBatchSize = 0;
                }

                currentBatch.Add(arg);
                currentBatchSize += jsonArgLength;
            }

            if (currentBatch.Count > 0)
            {
                batches.Add(currentBatch);
            }

            return batches;
        }

        // PING 메시지 전송 메서드
        private void SendPing()
        {
            // A socket that failed to connect or has closed is not pinged: Send would throw on
            // the timer's thread and end the process.
            if (webSocket.ReadyState != WebSocketState.Open)
                return;

            // The previous ping got no pong before this tick; only a message is printed and the
            // ping is sent again.
            if (awaitingPong)
            {
                Console.WriteLine($"Bitget Ping timeout [{(DateTime.Now - recentWsDt).TotalSeconds}]");
            }

            byte[] pingMessage = Encoding.UTF8.GetBytes("ping");
            webSocket.Send(pingMessage);
            awaitingPong = true;  // 퐁 응답을 기다리는 상태로 설정
            pingpongDt = DateTime.Now;
        }
        // 메시지 전송 메서드
        private void SendMessage(string message)
        {
            webSocket.Send(message);
        }

        // 메시지 수신 처리 메서드
        private void ReceiveMessage(string message, string instType)
        {
            // Updated before parsing, so even unparsable messages count as activity.
            recentWsDt = DateTime.Now;

            // The pong reply is plain text rather than JSON, so it is matched before
            // JObject.Parse.
            if (message == "pong")
            {
                awaitingPong = false;
            }
            else
            {
                try
                {
                    JObject jsonObj = JObject.Parse(message);

                    // Messages carrying "event" are subscription replies; the count is incremented
                    // on the WPF dispatcher, which runs the increments one at a time, and Invoke
                    // blocks the socket thread until it runs.
                    if (jsonObj.ContainsKey("event"))
                    {
                        System.Windows.Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                        {
                            Console.WriteLine(
                                $"Bitget[{++wsRecvCnt}/{totalCnt}] Receive: {message}");
                        }));
                        
                        var symbol = jsonObj["arg"]?["instId"]?.ToString();
                    }
                    else if(jsonObj.ContainsKey("arg"))
                    {
                        var channel = jsonObj["arg"]["channel"]?.ToString();
                        
                        if (channel == "trade")
                        {
                            var symbol = jsonObj["arg"]?["instId"]?.ToString();
                            if (symbol != null)
                            {
                                // Only "USDT-FUTURES" marks the data as swap; any other instType
                                // is passed as false.
                                var isSwap = instType == "USDT-FUTURES";
                                Event_WebsocketFunc?.Invoke(symbol, jsonObj, isSwap);
                            }
                        }
                        else
                        {
                            Console.WriteLine("Unhandled message: " + message);
                        }
                    }
                    else
                    {
                        Console.WriteLine("Unhandled message: " + message);
                    }
                }
                catch (Exception ex)
                {
                    // Parse errors and exceptions thrown by event handlers both land here, and the
                    // message is dropped.
                    Console.WriteLine("Error parsing message: " + ex.Message);
                }
            }
        }
    }
}
