using System;
using System.Text;
using WebSocketSharp;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace AllCoinProgram;

public static class UpbitWebsocket
{
    public static event DEL.Delegate_WebsocketFunc Event_WebsocketFunc;

    /// <summary>
    /// codes are comma-joined market codes without quotes, such as "KRW-BTC,KRW-ETH". The
    /// subscription is sent once, only if the socket is Open right after Connect.
    /// </summary>
    public static void StartUpbitWebSocket(string codes)
    {
        try
        {
            var request = JsonConvert.SerializeObject(new object[]
            {
                new { ticket = Guid.NewGuid().ToString() },
                new { type = "trade", codes = codes.Split(',') }
            });

            var ws = new WebSocket("wss://api.upbit.com/websocket/v1");
            ws.OnMessage += Ws_OnMessage;
            ws.Connect();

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

    private static void Ws_OnMessage(object sender, MessageEventArgs e)
    {
        try
        {
            // Upbit sends each trade as a binary frame of UTF-8 JSON.
            var jsonObj = JObject.Parse(Encoding.UTF8.GetString(e.RawData));
            if (jsonObj.ContainsKey("code"))
            {
                Event_WebsocketFunc?.Invoke(jsonObj["code"].ToString(), jsonObj, false);
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex);
        }
    }
}
