/*
 * Subscribes to Bithumb's public transaction stream for the given symbols and passes each
 * transaction to the static Event_WebsocketFunc with isSwap set to false. AllCoinStr is inserted
 * verbatim into the JSON symbols array, so it must already be quoted and comma-separated, such as
 * "BTC_KRW","ETH_KRW".
 */
using System;
using WebSocketSharp;
using Newtonsoft.Json.Linq;

namespace AllCoinProgram;

public static class BithumbWebsocket
{
    public static event DEL.Delegate_WebsocketFunc Event_WebsocketFunc;
    
    public static void StartBithumbWebSocket(string AllCoinStr)
    {
        try
        {
            var request =
                "{\"type\": \"transaction\", " +
                $"\"symbols\": [{AllCoinStr}]}}";

            var ws = new WebSocket("wss://pubwss.bithumb.com/pub/ws");
            ws.OnMessage += Ws_OnMessage;
            ws.Connect();
            
            // If the connection did not open, the request is not sent and nothing retries.
            if (ws.ReadyState == WebSocketState.Open)
            {
                ws.Send(request);
            }
        }
        catch (Exception e)
        {
            Console.WriteLine(e.ToString());
        }
    }
    
    private static void Ws_OnMessage(object? sender, MessageEventArgs e)
    {
        try
        {
            var jsonObj = JObject.Parse(System.Text.Encoding.UTF8.GetString(e.RawData));
            // Only messages with a content.list array carry transactions; other messages are
            // ignored without logging.
            if (jsonObj.ContainsKey("content") && jsonObj["content"]["list"] is JArray tickerArr)
            {
                foreach(var data in tickerArr)
                {
                    var symbol = string.Format("{0}", data["symbol"]);

                    // Each list element goes to handlers separately, with its own symbol field as
                    // the key.
                    Event_WebsocketFunc?.Invoke(symbol, (JObject)data, false);
                }
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex);
        }
    }
}
