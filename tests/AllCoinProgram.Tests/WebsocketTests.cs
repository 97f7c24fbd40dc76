using System.Reflection;
using AllCoinProgram;
using WebSocketSharp;
using Xunit;

namespace AllCoinProgram.Tests
{
    public class BitgetWebsocketTests
    {
        [Fact]
        public void ThePingTimerSkipsASocketThatIsNotOpen()
        {
            // The state StartBitgetWebSocket leaves when Connect fails: a socket that never opened,
            // which the 20-second ping timer then reaches on a pool thread.
            var bitget = new BitgetWebsocket();
            typeof(BitgetWebsocket).GetField("webSocket", BindingFlags.NonPublic | BindingFlags.Instance)
                .SetValue(bitget, new WebSocket("ws://127.0.0.1:9/"));

            typeof(BitgetWebsocket).GetMethod("SendPing", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(bitget, null);
        }
    }
}
