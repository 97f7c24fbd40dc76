/*
 * Streams live Binance trades over WebSocketSharp and forwards each one through the static
 * Event_WebsocketFunc event. BinanceWebsocketSTART splits a coin list into groups of 20.
 * StartBinanceWebSocket opens one connection per group and sends a SUBSCRIBE request tagged with
 * the group id. Open sockets are kept in one dictionary for spot and another for futures. The
 * message handlers skip error and subscription replies and pass each trade message, with its base
 * symbol, to subscribers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Web;
using System.Windows;
using WebSocketSharp;
using Newtonsoft.Json.Linq;
using System.Collections.Concurrent;

namespace AllCoinProgram
{
    public static class BinanceWebsocket
    {
        /// <summary>
        /// Raised from the OnMessage handlers with the symbol minus USDT, the parsed JSON and the
        /// futures flag.
        /// </summary>
        public static event DEL.Delegate_WebsocketFunc Event_WebsocketFunc;
        /// <summary>
        /// Keyed by subscription id (1, 2, 3 and so on); an id is added only after its socket is
        /// open and the SUBSCRIBE request has been sent.
        /// </summary>
        public static ConcurrentDictionary<int, WebSocket> BinanceWebsocketIdDic = new();
        public static ConcurrentDictionary<int, WebSocket> BinanceWebsocketIdFuturesDic = new();

        private static void Ws_OnMessage(object sender, MessageEventArgs e)
        {
            try
            {
                // 메시지를 받아 처리
                var ResJson = JObject.Parse(Encoding.UTF8.GetString(e.RawData));
                if (ResJson[BinanceDefines.WS_ERROR] != null)
                {
                    // An error reply is shown in a message box and logged, and it is not forwarded
                    // to subscribers.
                    MessageBox.Show($"{nameof(Ws_OnMessage)} [{ResJson}]");
                    Console.WriteLine($"{nameof(Ws_OnMessage)} [{ResJson}]");
                    return;
                }

                //무시해도 되는 응답
                if (ResJson[BinanceDefines.WS_ID] != null)
                {
                    // Replies to a SUBSCRIBE request carry its id and hold no trade data.
                    return;
                }

                // The spot socket uses the combined /stream endpoint, which wraps each payload as
                // stream plus data, so the symbol sits under data.s.
                var coinName = ResJson[BinanceDefines.WS_DATA]["s"].ToString();
                InputRecentWebsocketData(coinName, ResJson);
            }
            catch (Exception ex)
            {
                // A parse failure or a missing field is logged, and that message is dropped.
                Console.WriteLine(ex.ToString());
            }
        }

        private static void Ws_OnMessage_Futures(object sender, MessageEventArgs e)
        {
            try
            {
                // 메시지를 받아 처리
                var ResJson = JObject.Parse(Encoding.UTF8.GetString(e.RawData));
                if (ResJson[BinanceDefines.WS_ERROR] != null)
                {
                    MessageBox.Show($"{nameof(Ws_OnMessage)} [{ResJson}]");
                    Console.WriteLine($"{nameof(Ws_OnMessage)} [{ResJson}]");
                    return;
                }

                //무시해도 되는 응답
                if (ResJson[BinanceDefines.WS_ID] != null)
                {
                    return;
                }

                // The futures socket uses the raw /ws endpoint, so the payload is the top-level
                // object and s is read from it directly.
                var coinName = ResJson["s"].ToString();
                InputRecentWebsocketData(coinName, ResJson, true);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
        }

        private static void InputRecentWebsocketData(string coinName, JObject ResJson, bool futures = false)
        {
            // Drops the last four characters, e.g. BTCUSDT becomes BTC. A name shorter than four
            // characters throws, and the calling handler's catch logs it.
            var baaSymbol = coinName.Substring(0, coinName.Length - "USDT".Length);

            if (futures)
            {
                Event_WebsocketFunc?.Invoke(baaSymbol, ResJson, futures);
            }
            else
            {
                // Spot subscribes to both the aggTrade and the ticker stream for each coin, but
                // only aggTrade messages are forwarded.
                if (ResJson["stream"].ToString().EndsWith("aggTrade"))
                {
                    Event_WebsocketFunc?.Invoke(baaSymbol, ResJson, futures);
                }
                else if (ResJson["stream"].ToString().EndsWith("ticker"))
                {
                    //24hr 최근정보 Update
                }
            }
        }

        public static void BinanceWebsocketSTART(List<string> coinList, bool futures = false)
        {
            var paramCount = 0;
            var subsctibeCount = 0;
            //웹소켓은 param당 최대 30개 가능. 20개씩 보낸다.
            var separate = 20;
            // For 45 coins this makes groups of 20, 20 and 5 with ids 1, 2 and 3. Spot asks for
            // two streams per coin, so a full spot group requests 40 streams; a futures group
            // requests 20.
            for (int i = 0; i < coinList.Count; i = i + separate)
            {
                IEnumerable<string> enumerable;
                if (futures)
                    enumerable = coinList.Skip(i).Take(separate).Select(x => "\"" + x.ToLower() + "usdt@aggTrade\"");
                else
                    enumerable = coinList.Skip(i).Take(separate).Select(x => "\"" + x.ToLower() + "usdt@aggTrade\",\"" + x.ToLower() + "usdt@ticker\"");
                var param = string.Join(",", enumerable);
                // Counts coins, not streams, because each spot element holds both of a coin's
                // stream names.
                paramCount += enumerable.Count();
                var id = ++subsctibeCount;
                StartBinanceWebSocket(id, param, futures);
            }
            var binanceWebsocketIdDic = BinanceWebsocketIdDic;
            if (futures) binanceWebsocketIdDic = BinanceWebsocketIdFuturesDic;

            var startTime = DateTime.Now;
            while (true)
            {
                // Ceiling division gives the number of groups, e.g. (45 + 19) / 20 = 3; the wait
                // ends only when the dictionary holds exactly that many sockets.
                var idCount = (coinList.Count + separate - 1) / separate;
                if (subsctibeCount == binanceWebsocketIdDic.Count && binanceWebsocketIdDic.Count == idCount)//마지막에 들어간게 코인 개수보다 작아질 수 있다.
                {
                    Console.WriteLine($"coinList[{coinList.Count}] == paramCount[{paramCount}]개 모두 웹소켓 등록 완료");
                    break;
                }
                else
                {
                    Console.WriteLine($"idCount[{idCount}] != {binanceWebsocketIdDic.Count} 웹소켓 등록 대기");
                }

                var elapse = DateTime.Now - startTime;
                // If a group failed to connect, its id never reaches the dictionary, so the loop
                // runs to the 180 s limit, shows a timeout message and returns without throwing.
                if (elapse >= TimeSpan.FromSeconds(BinanceDefines.MaxMonSeconds))
                {
                    MessageBox.Show($"{nameof(BinanceWebsocketSTART)}({futures}) TimeOut!");
                    break;
                }
                Thread.Sleep(BinanceDefines.TimeInterval);
            }
            Console.WriteLine("END");
        }

        private static void StartBinanceWebSocket(int id = 1, string param = "", bool futures = false)
        {
            var binanceWebsocketIdDic = BinanceWebsocketIdDic;
            if (futures) binanceWebsocketIdDic = BinanceWebsocketIdFuturesDic;

            // Ids restart at 1 on every BinanceWebsocketSTART call, so a repeated call with the
            // same flag finds them here and opens no new socket for those groups.
            if (binanceWebsocketIdDic.ContainsKey(id)) { Console.WriteLine($"해당 id[{id}] 이미 존재함"); return; }

            // WebSocket 연결
            WebSocket ws;
            if (futures)
                ws = new WebSocket("wss://fstream.binance.com/ws");
            else
                ws = new WebSocket("wss://stream.binance.com:9443/stream");
            try
            {
                // 구독(SUBSCRIBE), 구독취소(UNSUBSCRIBE), 구독중인 스트림목록(LIST_SUBSCRIPTIONS)
                if (param == "")
                {
                    // An empty param falls back to a single eosusdt aggTrade stream, so the
                    // request still carries one entry.
                    param = "\"eosusdt@aggTrade\"";
                }

                // For example, id 1 with the streams btcusdt@aggTrade and btcusdt@ticker gives
                // {"id": 1,"method": "SUBSCRIBE","params": ["btcusdt@aggTrade","btcusdt@ticker"]}.
                var listSub = "{\"id\": " + id + ",\"method\": \"SUBSCRIBE\",\"params\": [" + param + "]}";

                // 이벤트 핸들러 등록
                if (futures)
                    ws.OnMessage += Ws_OnMessage_Futures;
                else
                    ws.OnMessage += Ws_OnMessage;
                // The handlers are attached before Connect, so messages that arrive right after
                // the handshake reach them.
                ws.OnClose += (sender, e) => Console.WriteLine("!!!!!! Binance WebSocket closed");

                // 연결
                ws.Connect();

                // Only an open socket is subscribed and stored; otherwise the exception thrown
                // below lands in the catch, and the id stays out of the dictionary.
                if (ws.ReadyState == WebSocketState.Open)
                {
                    //구독
                    ws.Send(listSub);

                    binanceWebsocketIdDic.TryAdd(id, ws);
                }
                else
                {
                    MessageBox.Show($"ReadyState[{ws.ReadyState}]");
                    throw new Exception();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show($"{ex}");
            }
        }
    }
}
