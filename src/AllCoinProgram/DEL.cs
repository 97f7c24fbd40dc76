using Newtonsoft.Json.Linq;

namespace AllCoinProgram
{
    public class DEL
    {
        /// <summary>One trade message of an exchange's websocket, for the coin it names.</summary>
        public delegate void Delegate_WebsocketFunc(string coinName, JObject ResJson, bool futures);
        public delegate void Delegate_BybitApiRead(string coinName, OHLC ohlc, string instType);
        public delegate void Delegate_BitgetApiRead(string coinName, OHLC ohlc, string instType);
        public delegate void Delegate_OkxApiRead(string coinName, OHLC ohlc, string instType);
        /// <summary>1: recolour the selected lines, 2: load the checked coins into the chart.</summary>
        public delegate void DelListviewContextMenu(int flag);
    }
}
