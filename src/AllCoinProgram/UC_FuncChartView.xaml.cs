/*
 * Plots live price changes for coins from several exchanges on a ScottPlot chart beside a coin
 * list. Loaded starts a dispatcher timer and subscribes one handler per exchange websocket event
 * plus the list's event, and Unloaded undoes both. Each websocket handler builds a "COIN:exchange"
 * key, looks up the row's view model in x_ChartListView.listData, updates its price, change, time
 * and trade fields, and appends a point only when periodicMode is false. GraphReLoad adds or
 * removes chart lines to match the checked rows and queues StartChart, which picks an exchange
 * loader that backfills one-minute candles as four points each and then sets the row's IsLoaded.
 * Only loaded rows receive live points, either from the handlers or from the timer sampling
 * CurrentPrice when periodicMode is true.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ScottPlot;
using ScottPlot.Plottable;

namespace AllCoinProgram
{
    /// <summary>
    /// UC_FuncChartView.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class UC_FuncChartView : UserControl
    {

        private string Mode1 = "개장시간 모드";

        /// <summary>
        /// Picks the live feed: true makes each timer tick sample every loaded row's CurrentPrice,
        /// false makes the websocket handlers plot each trade as it arrives; the first tick that
        /// sees false disables the timer.
        /// </summary>
        private bool periodicMode = true;
        /// <summary>
        /// Created on every Loaded and stopped, unhooked and nulled on Unloaded, so repeated load
        /// and unload cycles leave at most one running timer.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer periodicTimer = null;
        /// <summary>
        /// Reapplied at each tick, so a new value here takes effect from the next tick without
        /// recreating the timer.
        /// </summary>
        private TimeSpan periodicInterval = TimeSpan.FromMilliseconds(CMN_VAR.PERIODIC_INTERVAL_MS);
        /// <summary>
        /// Number of loaded plus newly checked rows at the last reload; GraphReLoad prompts about
        /// load only when the count grows past this value.
        /// </summary>
        private int LastLoaded = 0;

        public UC_FuncChartView()
        {
            InitializeComponent();
            // Event wiring lives in Loaded and Unloaded rather than here, so every subscription
            // made on load has a matching removal when the control leaves the tree.
            Loaded += UC_FuncChartView_loaded;
            Unloaded += UC_FuncChartView_Unloaded;
        }

        private void UC_FuncChartView_loaded(object sender, RoutedEventArgs e)
        {
            InitPeriodicTimer();

            // Each handler receives the exchange's symbol, the raw JSON message and a futures
            // flag, and ignores any symbol without a row in listData.
            BinanceWebsocket.Event_WebsocketFunc += BinanceWebsocket_Event_WebsocketFunc;
            UpbitWebsocket.Event_WebsocketFunc += UpbitWebsocket_Event_WebsocketFunc;
            BithumbWebsocket.Event_WebsocketFunc += BithumbWebsocket_Event_WebsocketFunc;
            OkxWebsocket.Event_WebsocketFunc += OkxWebsocket_Event_WebsocketFunc;
            BybitWebsocket.Event_WebsocketFunc += BybitWebsocket_Event_WebsocketFunc;
            BitgetWebsocket.Event_WebsocketFunc += BitgetWebsocket_Event_WebsocketFunc;
            // The list raises this with flag 1 to recolor selected lines and flag 2 to reload the
            // chart.
            x_ChartListView.ExcuteMainFuncEvent += X_ChartListView_ExcuteMainFuncEvent;
        }

        /// <summary>
        /// Handles a Bitget trade message. Example: coinName "BTCUSDT" with futures true and
        /// LanguageMode "en" gives the key "BTC:" + DF.BITGET + "_Futures", which must match the
        /// row's GraphLineKey.
        /// </summary>
        private void BitgetWebsocket_Event_WebsocketFunc(string coinName, JObject ResJson, bool futures = false)
        {
            // Replace removes every "USDT" in the symbol, not only a trailing one.
            string exchangePath = $"{coinName.Replace("USDT", "")}:{DF.BITGET}";

            if (futures)
            {
                string ss = "_선물";
                // StartChart chooses the suffix by the same rule, so keys from handlers and
                // loaders agree only while LanguageMode stays the same.
                if (WsClientLib.ClientBaseData.LanguageMode == "en") ss = "_Futures";

                exchangePath += ss;
            }

            // Unlisted symbols return here, before any JSON is parsed.
            if (x_ChartListView.listData.ContainsKey(exchangePath) == false) return;

            var vm = x_ChartListView.listData[exchangePath];

            if (ResJson.ContainsKey("data") == false) return;

            // Only the first element of the data array is used; further trades in the same message
            // update nothing.
            var resTmp = (JObject)ResJson["data"].First;
            if (resTmp.ContainsKey("price") == false) return;

            var price = Double.Parse(resTmp["price"].ToString());

            // The change is measured against vm.Standard, which the exchange loader sets while
            // backfilling history.
            var change = CMN_FUNC.CalculateChangeRate(vm.Standard, price);

            // ts is epoch milliseconds; LocalDateTime converts it to the machine's local zone,
            // whatever the variable name says.
            DateTimeOffset epochTimeAsDateTimeOffset = DateTimeOffset.FromUnixTimeMilliseconds(long.Parse(resTmp["ts"].ToString()));
            DateTime kstTime = epochTimeAsDateTimeOffset.LocalDateTime;

            vm.LastTickDateTime = kstTime;
            vm.CurrentPrice = price;
            vm.ChangePercent = change;

            // IsLoaded turns true only after the backfill has been written, so live points are
            // appended after the history; periodic mode leaves plotting to the timer instead.
            if (vm.IsLoaded == true && periodicMode == false && x_ScottPlotChart.GraphPlotXYDic.ContainsKey(exchangePath))
            {
                Console.WriteLine($"[{kstTime}] [{exchangePath}] [{price}]");

                // X values are OLE Automation dates in days, the same axis the loaders and the
                // timer use.
                x_ScottPlotChart.AddXYGraph(exchangePath, kstTime.ToOADate(), change);
            }
        }

        /// <summary>
        /// Keeps only the coins named in checkedCoinList, marks them checked, widens the list
        /// column and reloads the chart for them.
        /// </summary>
        public void NewWindowChartManage(List<string> checkedCoinList)
        {
            // Enumerates a copied list so entries can be removed from listData inside the loop.
            foreach (var coindata in x_ChartListView.listData.ToList())
            {
                if (checkedCoinList.Contains(coindata.Key) == false)
                {
                    // Removed from both the view collection and the keyed map so the two stay in
                    // step.
                    x_ChartListView.listViewData.Remove(coindata.Value);
                    x_ChartListView.listData.TryRemove(coindata.Key, out _);
                }
                else
                {
                    coindata.Value.IsChecked = true;
                }
            }

            // Gives the list column three star units of the grid width.
            this.x_chartListviewGrid.Width = new GridLength(3, GridUnitType.Star);
            // A null sender keeps GraphReLoad from showing its "select a coin first" message.
            Button_Click(null, null);
        }


        private void UC_FuncChartView_Unloaded(object sender, RoutedEventArgs e)
        {
            if (periodicTimer != null)
            {
                // The timer is stopped and unhooked before the reference is dropped so no tick
                // runs against an unloaded control.
                periodicTimer.Stop();
                periodicTimer.Tick -= AddRealtimeDataPeriodically;
                periodicTimer = null;
            }


            // Mirrors the subscriptions made in Loaded, one for one.
            BinanceWebsocket.Event_WebsocketFunc -= BinanceWebsocket_Event_WebsocketFunc;
            UpbitWebsocket.Event_WebsocketFunc -= UpbitWebsocket_Event_WebsocketFunc;
            BithumbWebsocket.Event_WebsocketFunc -= BithumbWebsocket_Event_WebsocketFunc;
            OkxWebsocket.Event_WebsocketFunc -= OkxWebsocket_Event_WebsocketFunc;
            BybitWebsocket.Event_WebsocketFunc -= BybitWebsocket_Event_WebsocketFunc;
            BitgetWebsocket.Event_WebsocketFunc -= BitgetWebsocket_Event_WebsocketFunc;
            x_ChartListView.ExcuteMainFuncEvent -= X_ChartListView_ExcuteMainFuncEvent;
        }

        /// <summary>
        /// Handles a Bybit trade message; like the Bitget handler it strips "USDT", adds the
        /// language-dependent futures suffix and reads only the first element of data.
        /// </summary>
        private void BybitWebsocket_Event_WebsocketFunc(string coinName, JObject ResJson, bool futures = false)
        {
            string exchangePath = $"{coinName.Replace("USDT", "")}:{DF.BYBIT}";

            if (futures)
            {
                string ss = "_선물";
                if (WsClientLib.ClientBaseData.LanguageMode == "en") ss = "_Futures";

                exchangePath += ss;
            }

            if (x_ChartListView.listData.ContainsKey(exchangePath) == false) return;

            // A message without data returns early; fields inside the first trade are read without
            // checks, and a missing one throws to whoever raised the event.
            if (ResJson.ContainsKey("data") == false) return;

            var vm = x_ChartListView.listData[exchangePath];

            var ret = ResJson["data"].First;

            // Fields used: p is the price, T the epoch-millisecond time, S the side and v the
            // volume.
            var price = Double.Parse(ret["p"].ToString());

            var change = CMN_FUNC.CalculateChangeRate(vm.Standard, price);

            DateTimeOffset epochTimeAsDateTimeOffset = DateTimeOffset.FromUnixTimeMilliseconds(long.Parse(ret["T"].ToString()));
            DateTime kstTime = epochTimeAsDateTimeOffset.LocalDateTime;

            // "Buy" maps to true, the same meaning LastTradeType has in the other handlers.
            vm.LastTradeType = ret["S"].ToString() == "Buy" ? true : false;
            vm.LastTradeVolume = Decimal.Parse(ret["v"].ToString());
            vm.LastTickDateTime = kstTime;
            vm.CurrentPrice = price;
            vm.ChangePercent = change;

            if (vm.IsLoaded == true && periodicMode == false && x_ScottPlotChart.GraphPlotXYDic.ContainsKey(exchangePath))
            {
                Console.WriteLine($"[{kstTime}] [{exchangePath}] [{price}]");

                x_ScottPlotChart.AddXYGraph(exchangePath, kstTime.ToOADate(), change);
            }


        }

        /// <summary>
        /// Handles an OKX message; only messages whose arg.channel is "trades" are processed, and
        /// every trade in the data array is applied in order, so the row ends with the last one.
        /// </summary>
        private void OkxWebsocket_Event_WebsocketFunc(string coinName, JObject ResJson, bool futures = false)
        {
            try
            {
                // The null-conditional reads make messages lacking arg or channel compare as null
                // and fall through silently.
                if (ResJson["arg"]?["channel"]?.ToString() == "trades")
                {
                    // Every "-" is removed from the instrument name before the exchange is
                    // appended.
                    string exchangePath = $"{coinName.Replace("-", "")}:{DF.OKX}";

                    if (futures)
                    {
                        string ss = "_선물";
                        if (WsClientLib.ClientBaseData.LanguageMode == "en") ss = "_Futures";

                        exchangePath += ss;
                    }

                    if (x_ChartListView.listData.ContainsKey(exchangePath) == false)
                        return;

                    var vm = x_ChartListView.listData[exchangePath];

                    // A message without data yields null here and nothing is updated.
                    var trades = ResJson["data"]?.ToObject<List<JObject>>();

                    if (trades != null)
                    {
                        foreach (var trade in trades)
                        {
                            string side = trade["side"]?.ToString();
                            string size = trade["sz"]?.ToString();
                            // A missing px hands null to Double.Parse, which throws; the catch
                            // below then drops the rest of the batch.
                            double price = Double.Parse(trade["px"]?.ToString());

                            double change = CMN_FUNC.CalculateChangeRate(vm.Standard, price);

                            DateTimeOffset epochTimeAsDateTimeOffset = DateTimeOffset.FromUnixTimeMilliseconds(long.Parse(trade["ts"].ToString()));
                            DateTime kstTime = epochTimeAsDateTimeOffset.LocalDateTime;

                            // "buy" maps to true, matching the other handlers.
                            vm.LastTradeType = side == "buy" ? true : false;
                            vm.LastTradeVolume = Decimal.Parse(size);
                            vm.LastTickDateTime = kstTime;
                            vm.CurrentPrice = price;
                            vm.ChangePercent = change;

                            if (vm.IsLoaded == true && periodicMode == false && x_ScottPlotChart.GraphPlotXYDic.ContainsKey(exchangePath))
                            {
                                Console.WriteLine($"[{kstTime}] [{exchangePath}] [{price}]");

                                x_ScottPlotChart.AddXYGraph(exchangePath, kstTime.ToOADate(), change);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are only written to the console; the row keeps whatever the earlier
                // trades in the batch set.
                Console.WriteLine($"{ex}");
            }
        }

        /// <summary>
        /// Handles a Bithumb trade message; the third argument is ignored and "_KRW" is stripped
        /// from the symbol to build the key.
        /// </summary>
        private void BithumbWebsocket_Event_WebsocketFunc(string coinName, JObject ResJson, bool a)
        {
            coinName = $"{coinName.Replace("_KRW", "")}:{DF.BITHUMB}";

            if (x_ChartListView.listData.ContainsKey(coinName) == false)
                return;

            var vm = x_ChartListView.listData[coinName];

            var ret = ResJson;

            // The JSON is used as it arrives, with contPrice as price, contDtm as a date string,
            // buySellGb as side and contQty as volume.
            var price = Double.Parse(ret["contPrice"].ToString());
            var timestampString = ret["contDtm"].ToString();
            // contDtm is parsed as text with DateTime.Parse rather than from epoch milliseconds as
            // the other exchanges are.
            DateTime kstTime = DateTime.Parse(timestampString);
            var change = CMN_FUNC.CalculateChangeRate(vm.Standard, price);

            // Side code "2" maps to true, meaning a buy as in the other handlers.
            vm.LastTradeType = ret["buySellGb"].ToString() == "2" ? true : false;
            vm.LastTradeVolume = Decimal.Parse(ret["contQty"].ToString());
            vm.LastTickDateTime = kstTime;
            // A trade time ahead of the local clock is clamped to now for the row, while the
            // plotted point below still uses the parsed time.
            if (vm.LastTickDateTime > DateTime.Now)
                vm.LastTickDateTime = DateTime.Now;
            vm.CurrentPrice = price;

            // A zero price returns after CurrentPrice and the time are written but before
            // ChangePercent and the chart are touched, so the previous change stays shown.
            if (vm.CurrentPrice == 0)
                return;

            vm.ChangePercent = change;

            if (vm.IsLoaded == true && periodicMode == false && x_ScottPlotChart.GraphPlotXYDic.ContainsKey(coinName))
            {
                Console.WriteLine($"[{kstTime}] [{coinName}] [{price}]");

                x_ScottPlotChart.AddXYGraph(coinName, kstTime.ToOADate(), change);
            }
        }

        /// <summary>
        /// Handles an Upbit trade message; "KRW-" is stripped from the symbol to build the key.
        /// </summary>
        private void UpbitWebsocket_Event_WebsocketFunc(string coinName, JObject ResJson, bool a)
        {
            coinName = $"{coinName.Replace("KRW-", "")}:{DF.UPBIT}";

            if (x_ChartListView.listData.ContainsKey(coinName) == false)
                return;

            var vm = x_ChartListView.listData[coinName];

            var ret = ResJson;

            var price = Double.Parse(ret["trade_price"].ToString());
            var change = CMN_FUNC.CalculateChangeRate(vm.Standard, price);


            DateTimeOffset epochTimeAsDateTimeOffset = DateTimeOffset.FromUnixTimeMilliseconds(long.Parse(ret["trade_timestamp"].ToString()));
            DateTime kstTime = epochTimeAsDateTimeOffset.LocalDateTime;

            // "BID" maps to true, matching the other handlers.
            vm.LastTradeType = ret["ask_bid"].ToString() == "BID" ? true : false;
            // NumberStyles.Float accepts exponent notation, so a volume sent as "1.5E-05" parses
            // to 0.000015 instead of failing.
            vm.LastTradeVolume = Decimal.Parse(ret["trade_volume"].ToString(), System.Globalization.NumberStyles.Float);
            vm.LastTickDateTime = kstTime;
            vm.CurrentPrice = price;
            vm.ChangePercent = change;

            if (vm.IsLoaded == true && periodicMode == false && x_ScottPlotChart.GraphPlotXYDic.ContainsKey(coinName))
            {
                Console.WriteLine($"[{kstTime}] [{coinName}] [{price}]");

                x_ScottPlotChart.AddXYGraph(coinName, kstTime.ToOADate(), change);
            }
        }

        /// <summary>
        /// Handles a Binance trade message; the key takes DF.BINANCE or DF.BINANCE_FUTURES by the
        /// futures flag and the symbol is used as given.
        /// </summary>
        private void BinanceWebsocket_Event_WebsocketFunc(string coinName, JObject ResJson, bool futures = false)
        {
            if (!futures)
                coinName = $"{coinName}:{DF.BINANCE}";
            else
                coinName = $"{coinName}:{DF.BINANCE_FUTURES}";

            if (x_ChartListView.listData.ContainsKey(coinName) == false)
                return;

            var vm = x_ChartListView.listData[coinName];

            var ret = ResJson;
            // Spot messages wrap the trade in a data object, while futures messages carry the
            // fields at the top level.
            if (!futures)
                ret = (JObject)ResJson["data"];

            var price = Double.Parse(ret["p"].ToString());
            var change = CMN_FUNC.CalculateChangeRate(vm.Standard, price);

            // The time comes from the E field through CMN_FUNC.UtcToLocalTime; the cast throws if
            // the field is missing.
            var time = CMN_FUNC.UtcToLocalTime((long)ret["E"]);

            // "m" is Binance's buyer-is-maker flag: true means the taker sold, so the trade is a
            // sell (LastTradeType false).
            vm.LastTradeType = ret["m"].ToString().ToLower() == "true" ? false : true;
            // q supplies the traded quantity.
            vm.LastTradeVolume = Decimal.Parse(ret["q"].ToString());
            vm.LastTickDateTime = time;
            vm.CurrentPrice = price;
            vm.ChangePercent = change;

            if (vm.IsLoaded == true && periodicMode == false
                    && x_ScottPlotChart.GraphPlotXYDic.ContainsKey(coinName))
            {
                Console.WriteLine($"[{time}] [{coinName}] [{price}]");

                x_ScottPlotChart.AddXYGraph(coinName, time.ToOADate(), change);
            }
        }

        /// <summary>
        /// Flag 1 gives every selected line a new color, flag 2 reloads the chart, and any other
        /// flag does nothing.
        /// </summary>
        private void X_ChartListView_ExcuteMainFuncEvent(int flag)
        {
            if (flag == 1) // 마우스 더블 클릭 이벤트
            {
                for (int i = 0; i < x_ChartListView.x_listView.SelectedItems.Count; i++)
                {
                    // The as-cast yields null for an item of another type, and the next line would
                    // then throw.
                    var selectedItem = x_ChartListView.x_listView.SelectedItems[i] as ViewMd_Config;

                    if (x_ScottPlotChart.GraphPlotXYDic.ContainsKey(selectedItem.GraphLineKey) == false)
                        continue;

                    // Each selected line gets its own pool task, so the color search runs off the
                    // UI thread.
                    Task.Run(() =>
                    {
                        DateTime now = DateTime.Now;
                        // Five seconds; now is refreshed only after a rejected color, so the
                        // search stops once candidates have been rejected for five seconds and the
                        // color then stays as it was.
                        DateTime until = now.Add(new TimeSpan(0, 0, 0, 0, 5000));

                        while (until >= now)
                        {
                            // A candidate color from CMN_FUNC.GetColorWithFarFrom, given black as
                            // the only color in the list.
                            var ChangedColor = CMN_FUNC.GetColorWithFarFrom(new List<System.Drawing.Color> { System.Drawing.Color.Black });

                            // The selected line's own key is skipped so its current color does not
                            // reject a candidate.
                            bool CheckContainsColor(System.Drawing.Color changedColor)
                            {
                                foreach (var graph in x_ScottPlotChart.GraphPlotXYDic)
                                {
                                    if (graph.Key != selectedItem.GraphLineKey && CMN_FUNC.IsColorSimilar(graph.Value.Color, changedColor))
                                        return true;
                                }

                                return false;
                            }

                            // A candidate close to another line's color is dropped and a new one
                            // tried.
                            if (CheckContainsColor(ChangedColor))
                            {
                                now = DateTime.Now;
                                continue;
                            }


                            // The row's brush belongs to the UI thread, so it is set through
                            // Dispatcher.Invoke, which blocks this task until the UI thread has
                            // run it.
                            Dispatcher.Invoke(DispatcherPriority.Normal, new Action(delegate
                            {
                                selectedItem.Color.Color = Color.FromArgb(ChangedColor.A, ChangedColor.R, ChangedColor.G, ChangedColor.B);
                            }));

                            // The chart line color is then set from the pool task itself.
                            x_ScottPlotChart.GraphPlotXYDic[selectedItem.GraphLineKey].Color = ChangedColor;

                            // Ends the search after the first accepted color.
                            break;
                        }
                    });
                }
            }
            else if (flag == 2) // 차트에 코인 로딩 이벤트
            {
                // A null sender keeps the "select a coin first" message from showing.
                Button_Click(null, null);
            }
        }

        private void InitPeriodicTimer()
        {
            // A DispatcherTimer raises Tick on the UI thread, so the handler may touch the chart
            // and the list directly.
            periodicTimer = new DispatcherTimer();
            periodicTimer.Interval = periodicInterval;
            periodicTimer.Tick += AddRealtimeDataPeriodically;
            periodicTimer.Start();
        }

        /// <summary>
        /// Timer tick: in periodic mode it starts one pool task per chart line to add a point from
        /// that row's latest price.
        /// </summary>
        public void AddRealtimeDataPeriodically(object sender, EventArgs e)
        {
            if (periodicMode == false)
            {
                // Disabling the timer here stops the ticks; nothing in this handler turns it back
                // on.
                periodicTimer.IsEnabled = false;
                return;
            }

            // Applies a changed periodicInterval without restarting the timer.
            if (periodicTimer.Interval != periodicInterval)
                periodicTimer.Interval = periodicInterval;

            // taskQueue가 아닌 당장 차트 추가 코드 (이쪽이 바로 그려지고 눈으로 씹힘 확인됨)
            var tasks = new List<Task>();                  

            // One task per chart line; each calls InputData with that line's key.
            foreach (var i in x_ScottPlotChart.GraphPlotXYDic)
                tasks.Add(Task.Run(() => InputData(i.Key ?? "")));

            if (tasks.Count != 0)
                Task.WhenAll(tasks);
        }

        /// <summary>
        /// Adds one point at the current local time for a loaded row, computed from the row's
        /// CurrentPrice; if the price has not moved since the last tick, the same change is
        /// repeated and the line runs flat.
        /// </summary>
        private void InputData(string coinName)
        {
            if (x_ChartListView.listData.ContainsKey(coinName) == false)
                return;

            var vm = x_ChartListView.listData[coinName];

            // Both checks are repeated here because they are read on a pool thread, some time
            // after the tick that queued the task.
            if (vm.IsLoaded == true && periodicMode == true)
            {
                DateTime kstTime = DateTime.Now;

                var maxIndex = x_ScottPlotChart.GraphPlotXYDic[coinName].MaxRenderIndex;
                var maxDataOADate = x_ScottPlotChart.GraphPlotXYDic[coinName].Xs[maxIndex];

                // The change is recomputed from vm.Standard rather than taken from
                // vm.ChangePercent.
                var change = CMN_FUNC.CalculateChangeRate(vm.Standard, vm.CurrentPrice);
                x_ScottPlotChart.AddXYGraph(coinName, kstTime.ToOADate(), change);
            }
        }


        /// <summary>
        /// The sender is passed through; code paths send null and the button click sends a real
        /// sender.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            GraphReLoad(sender);
        }

        /// <summary>
        /// Rebuilds the chart from the list: asks before loading many lines, resets the axes, adds
        /// lines for newly checked rows and removes lines of unchecked ones, waits for every queued
        /// backfill, then matches colors. async void means an exception after an await goes to the
        /// dispatcher instead of any caller.
        /// </summary>
        public async void GraphReLoad(object sender)
        {
            int ListViewLoadCnt = 0;
            int GraphLoadCnt = 0;

            // Example: 8 rows already loaded and 3 newly checked give 8 and 3, a total of 11;
            // loaded rows that are now unchecked still count in the first figure.
            foreach (var i in x_ChartListView.listViewData)
            {
                if (i.IsLoaded)
                    ListViewLoadCnt++;

                if (!i.IsLoaded && i.IsChecked)
                    GraphLoadCnt++;
            }

            // Prompting only when the total grew keeps a repeated reload of the same set from
            // asking again.
            if (ListViewLoadCnt + GraphLoadCnt > LastLoaded)
            {
                // With the example numbers, 11 exceeds 10 and 3 rows are pending, so the question
                // is shown if 11 is above LastLoaded.
                if (ListViewLoadCnt + GraphLoadCnt > 10 && GraphLoadCnt > 0)
                {
                    var dialogResult = System.Windows.Forms.MessageBox.Show($"[주의]\n  너무 많은 차트를 표시하면 CPU에 부하가 일어날 수 있습니다.\n" +
                            $"  CPU 점유율을 확인해가면서 진행하시길 권고드립니다.\n\n" +
                            $"  확인을 누르시면 진행됩니다.", "확인", System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Asterisk);

                    // Choosing No returns before LastLoaded is updated, so the same count asks
                    // again next time.
                    if (dialogResult == System.Windows.Forms.DialogResult.No)
                        return;
                }
            }

            LastLoaded = ListViewLoadCnt + GraphLoadCnt;

            Console.WriteLine($"click Time[{DateTime.Now}]");
            // The button stays disabled until the whole reload, including the awaited backfills,
            // has ended, which stops a second reload from overlapping.
            x_button.IsEnabled = false;

            x_ScottPlotChart.RemoveAllVerticalLine();

            // Shows two days back to one day ahead on X and -100 to 100 on Y; the
            // null-conditionals skip this when the plot is not created yet.
            x_ScottPlotChart.wpfPlot1?.Plot?.SetAxisLimits(DateTime.Now.AddDays(-2).ToOADate(), DateTime.Now.AddDays(1).ToOADate(),
                    -100, 100);

            List<Task> tasksQueueList = new List<Task>();

            bool noneSelectionFlag = false;

            // Checked rows without a line get a line and a queued backfill, checked rows with a
            // line are left as they are, and unchecked rows with a line lose it.
            foreach (var i in x_ChartListView.listViewData)
            {
                if (i.IsChecked)
                {
                    if (!x_ScottPlotChart.GraphPlotXYDic.ContainsKey(i.GraphLineKey ?? ""))
                    {
                        // The line exists before its history arrives, but live points wait for
                        // IsLoaded, which the loader sets last.
                        x_ScottPlotChart.AddSignalPlotXYGraph(i.GraphLineKey ?? "");

                        // Each loop pass captures its own row, so every queued StartChart loads
                        // the right row; 10 is passed as hours.
                        var tmp = AsyncTaskManager.EnqueueTaskAsync(() => StartChart(i, 10));
                        tasksQueueList.Add(tmp);
                    }



                }
                else
                {
                    if (x_ScottPlotChart.GraphPlotXYDic.ContainsKey(i.GraphLineKey ?? ""))
                    {
                        x_ScottPlotChart.RemoveSignalPlotXYGraph(i.GraphLineKey ?? "");


                        // Clearing IsLoaded stops live and timer points for the row and lets a
                        // later check load it again from scratch.
                        var ii = x_ChartListView.listData[i.GraphLineKey];
                        ii.IsLoaded = false;
                        noneSelectionFlag = true;
                    }
                }


            }

            // Awaiting a pool task keeps the UI responsive while the loaders run; Full_LengthMode
            // runs after every queued load has finished.
            if (tasksQueueList.Count > 0)
                await Task.Run(async () =>
                {
                    await Task.WhenAll(tasksQueueList);

                    x_ScottPlotChart.Full_LengthMode();
                });
            else
            {
                // The message appears only for a user click that neither added nor removed a line.
                if (noneSelectionFlag == false && sender != null) // 생성등록쪽만 표시
                {
                    if (WsClientLib.ClientBaseData.LanguageMode == "ko")
                        System.Windows.MessageBox.Show($"먼저 코인을 선택하세요.");
                    else
                        System.Windows.MessageBox.Show($"Please select a coin first."); ;
                }
            }


            // Runs after the backfills, so lines added in this reload take part in color matching.
            GraphAndListViewColorMatching();

            x_button.IsEnabled = true;
        }


        internal void StopThread()
        {
        }


        internal void UnsubscribeEvents()
        {
        }

        /// <summary>
        /// 그래프 라인과 ListView 색 맞추기
        /// <para> * 차트 및 리스트뷰 에서 색상중복 방지, 구별이 어렵기때문에 이런 알고리즘을 구현해둠</para>
        /// </summary>
        private void GraphAndListViewColorMatching()
        {
            // Compares every ordered pair of lines and recolors the second of a similar pair; a
            // color picked late in the pass is checked only against the pairs still to come.
            for (int i = 0; i < x_ScottPlotChart.GraphPlotXYDic.Count; i++)
            {
                // ElementAt walks the dictionary from its start on every call, so the double loop
                // grows with the cube of the line count.
                var src = x_ScottPlotChart.GraphPlotXYDic.ElementAt(i);
                for (int j = 0; j < x_ScottPlotChart.GraphPlotXYDic.Count; j++)
                {
                    if (i == j)
                        continue;

                    var dest = x_ScottPlotChart.GraphPlotXYDic.ElementAt(j);

                    // The replacement is picked with the source line's LineColor and black as the
                    // colors to keep away from.
                    if (CMN_FUNC.IsColorSimilar(src.Value.Color, dest.Value.Color))
                        dest.Value.Color = CMN_FUNC.GetColorWithFarFrom(new List<System.Drawing.Color> { src.Value.LineColor, System.Drawing.Color.Black });
                }
            }

            // Each row takes the brush of its chart line, and rows with no line turn white.
            foreach (var i in x_ChartListView.listViewData)
            {
                bool loadCheckFlag = false; //차트에 코인 로딩됐는지 체크
                foreach (var j in x_ScottPlotChart.GraphPlotXYDic)
                {
                    if (i.GraphLineKey == j.Key)
                    {
                        i.Color = ConvertBrush(j.Value.Color);
                        loadCheckFlag = true;
                        break;
                    }
                }

                if (loadCheckFlag == false)
                    i.Color = System.Windows.Media.Brushes.White;
            }
        }

        /// <summary>
        /// 바이낸스-거래소
        /// </summary>
        /// <param name="vm"></param>
        /// <param name="hours"></param>
        /// <param name="maxReq"></param>
        private void GetBinanceOHLC_BackHours(ViewMd_Config vm, int hours, bool futures = false, int maxReq = 100)
        {
            //지난 xx 시간 ( 바이낸스 1분봉 ) 
            try
            {

                // The coin part of GraphLineKey, sent with "USDT" appended as the symbol.
                string code = vm.GraphLineKey.Split(':')[0];

                double standardPrice = Double.NegativeInfinity;
                var xy_XS = new List<double[]>();
                // Example: hours 10 gives 600 minutes.
                int HourToMin = (int)hours * 60;

                DateTime? time = null;
                bool Timecheck = false;
                int cnt = 0;
                while (cnt++ < maxReq)
                {
                    // The window end moves back by only 500 milliseconds per pass: 1 s before now
                    // on pass 2.
                    var FromTime = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() - (500 * cnt);

                    if (cnt == 1)
                    {
                        DateTime kstTime = CMN_FUNC.UtcToLocalTime(FromTime);
                        // Example: a first pass at local 14:37:22 with 600 minutes sets time to
                        // 04:37:00, the minute boundary 10 hours back.
                        time = (new DateTime(kstTime.Year, kstTime.Month, kstTime.Day, kstTime.Hour, kstTime.Minute, 0)).AddMinutes(HourToMin * -1);
                    }

                    // The window start moves back 500 minutes times the pass number: pass 1 spans
                    // 500 minutes and pass 2 spans 1000 minutes before its end.
                    var ToTime = FromTime - (60L * 1000 * (500 * cnt));

                    var url = "https://api.binance.com/api/v3/klines";
                    if (futures)
                        url = "https://fapi.binance.com/fapi/v1/klines";

                    var jsonData = CMN_FUNC.CallAPI_HttpClient(url,
                                new NameValueCollection(){
                                    { "symbol", $"{code}USDT" },
                                    { "interval", "1m" },
                                    { "startTime", $"{ToTime}" },
                                    { "endTime", $"{FromTime}" },
                                });

                    // Each row is an array of mixed numbers and strings, laid out as in the table
                    // below.
                    var d = JsonConvert.DeserializeObject<object[][]>(jsonData);

                    //============================================================================================ 
                    //0) 1521595500000 (Open_time_13자) 
                    //1) 7000.05 (Open) 
                    //2) 7000.49 (High) 
                    //3) 6996.99 (Low)
                    //4) 6998.00 (Close)
                    //5) 66.56284 (Volume)
                    //6) 1521595559999 (Close_time_ 13자) 
                    //7) 465865.22143960 (Quote_asset_value) 
                    //8) 223 (Number_of_trades)
                    //============================================================================================

                    int cntCheck = 0;
                    // Rows are walked from last to first, so points are collected newest first and
                    // reversed later.
                    foreach (var data in d.Reverse())
                    {
                        // Indexes up to 11 are read, so a row with fewer columns throws and the
                        // catch below ends the load.
                        Int64 openTime = Convert.ToInt64(data[0]);
                        double open = Convert.ToDouble(data[1]);
                        double high = Convert.ToDouble(data[2]);
                        double low = Convert.ToDouble(data[3]);
                        double close = Convert.ToDouble(data[4]);
                        double volume = Convert.ToDouble(data[5]);
                        Int64 Close_time_13 = Convert.ToInt64(data[6]);
                        string Quote_asset_value = Convert.ToString(data[7]);
                        int Number_of_trades = Convert.ToInt32(data[8]);
                        string a = Convert.ToString(data[9]);
                        string b = Convert.ToString(data[10]);
                        string c = Convert.ToString(data[11]);

                        if (cntCheck++ == 0 || cntCheck == d.Count())
                            standardPrice = close;


                        var rClose = CMN_FUNC.CalculateChangeRate(vm.Standard, close);
                        var rOpen = CMN_FUNC.CalculateChangeRate(vm.Standard, high); //해당 바이낸스 차트는 서버시간이라서, 시간을 바꿔줌 (하는김에 최대최소도 바꿔줌 - 크아)
                        var rLow = CMN_FUNC.CalculateChangeRate(vm.Standard, low);
                        var rHigh = CMN_FUNC.CalculateChangeRate(vm.Standard, open);

                        // The open time in epoch milliseconds, converted to local time.
                        DateTime kstTime = CMN_FUNC.UtcToLocalTime(openTime);


                        // Only an exact minute match with the computed start or StandardDateTime
                        // ends the paging; otherwise the passes continue up to maxReq.
                        if (kstTime == time || kstTime == vm.StandardDateTime)
                            Timecheck = true;

                        // Each candle becomes four points at +0, +15, +30 and +45 seconds, the
                        // same layout the other loaders use.
                        xy_XS.Add(new double[] { kstTime.AddSeconds(45).ToOADate(), rClose });
                        //OHLC로 차트 출력
                        xy_XS.Add(new double[] { kstTime.AddSeconds(30).ToOADate(), rOpen });
                        xy_XS.Add(new double[] { kstTime.AddSeconds(15).ToOADate(), rLow });
                        xy_XS.Add(new double[] { kstTime.ToOADate(), rHigh });

                        if (Timecheck)
                        {
                            break;
                        }
                    }

                    if (Timecheck)
                    {
                        break;
                    }
                }

                // Reversing turns the newest-first list into ascending time.
                xy_XS.Reverse();

                foreach (var data in xy_XS)
                {
                    // Points ahead of the clock are dropped; for the current minute at 14:37:20
                    // the +30 and +45 points are left out.
                    if (data[0] < DateTime.Now.ToOADate())
                        x_ScottPlotChart.AddXYGraph(vm.GraphLineKey, data[0], data[1]);
                }

                // Reached only without an exception; after a failure IsLoaded stays false and the
                // row receives no live points.
                vm.IsLoaded = true;
            }
            catch (Exception e)
            {
                MessageBox.Show($"{e}");
            }
        }

        /// <summary>
        /// Runs one exchange loader on a pool thread, chosen by vm.FullPath; synchronous loaders
        /// block that thread and the async ones are awaited, so the returned task ends when the
        /// backfill is written.
        /// </summary>
        private async Task StartChart(ViewMd_Config vm, int hours, int maxReq = 100)
        {
            //지난 xx시간 차트 가져오기
            await Task.Run(async () =>
            {

                // Same suffix rule as the websocket handlers, used to tell futures keys from spot
                // keys.
                var suffix = "_선물";
                if (WsClientLib.ClientBaseData.LanguageMode == "en") suffix = "_Futures";

                Console.WriteLine($"[{vm.GraphLineKey}]!");

                // A FullPath that matches no branch loads nothing, and the row stays not loaded.
                if (vm.FullPath == DF.BINANCE)
                {
                    // Binance futures are detected by the key ending in DF.BINANCE_FUTURES; the
                    // null-coalescing guards a null value.
                    GetBinanceOHLC_BackHours(vm, hours, vm.GraphLineKey.EndsWith(DF.BINANCE_FUTURES ?? ""));
                }
                else if (vm.FullPath == DF.UPBIT)
                {
                    GetUpbitOHLC_BackHours(vm, hours);

                }
                else if (vm.FullPath == DF.BITHUMB)
                {
                    GetBithumbOHLC_BackHours(vm, hours);

                }
                else if (vm.FullPath == DF.OKX)
                {
                    await GetokxOHLC_BackHours(vm, hours, vm.GraphLineKey.EndsWith(suffix));
                }
                else if (vm.FullPath == DF.BYBIT)
                {
                    await GetBybitOHLC_BackHours(vm, hours, vm.GraphLineKey.EndsWith(suffix));
                }
                else if (vm.FullPath == DF.BITGET)
                {
                    await GetBitgetOHLC_BackHours(vm, hours, vm.GraphLineKey.EndsWith(suffix));
                }
            });
        }

        /// <summary>
        /// Loads one-minute Bitget candles from StandardDateTime up to now and draws them as a
        /// percentage change from the first candle's open. StartChart awaits it, so its queued
        /// load ends only when the history is in; exceptions are only written to the console.
        /// </summary>
        private async Task GetBitgetOHLC_BackHours(ViewMd_Config vm, int hours, bool futures = false, int maxReq = 100)
        {
            try
            {
                // Page size in minutes, also sent as the request limit.
                int addMin = 1000;
                // Example: StandardDateTime 09:00 gives 08:59 plus 1000 minutes, so the first
                // request uses 01:39 of the next day; each later page moves 1000 minutes further.
                DateTime addTime = vm.StandardDateTime.AddMinutes(-1).AddMinutes(addMin);
                long afterTime = new DateTimeOffset(addTime).ToUnixTimeMilliseconds();
                string coinName = vm.GraphLineKey.Split(':')[0];
                coinName += "USDT";

                List<double[]> xy = new List<double[]>();
                bool allMinScan = false;
                int apiCount = 0;
                string instrumentType = futures ? "mix" : "spot";
                string productType = futures ? "&productType=USDT-FUTURES" : "";
                string min = futures ? "m" : "min";
                // Starting one minute early lets a candle stamped exactly StandardDateTime pass
                // the newer-than test below.
                DateTime scanningTime = vm.StandardDateTime.AddMinutes(-1);

                using HttpClient client = new HttpClient();
                // At most maxReq requests, which is 100 pages of 1000 minutes with the default.
                while (apiCount < maxReq)
                {
                    string url = $"https://api.bitget.com/api/v2/{instrumentType}/market/candles?symbol={coinName}&granularity=1{min}&limit={addMin}";
                    url += $"&start={afterTime}{productType}";

                    string response = await client.GetStringAsync(url);
                    apiCount++;

                    JObject data = JObject.Parse(response);

                    // A reply without data leaves candles null and the Count check throws into the
                    // catch.
                    JArray candles = (JArray)data["data"];

                    if (candles.Count == 0)
                    {
                        break;
                    }

                    foreach (var candle in candles)
                    {
                        DateTime timestamp = DateTimeOffset.FromUnixTimeMilliseconds((long.Parse(candle[0].ToString()))).LocalDateTime;
                        // Candles no newer than the last accepted one are skipped, which drops
                        // overlaps between pages and keeps X ascending.
                        if (scanningTime >= timestamp)
                            continue;
                        scanningTime = timestamp;

                        double openPrice = double.Parse(candle[1].ToString());
                        double highPrice = double.Parse(candle[2].ToString());
                        double lowPrice = double.Parse(candle[3].ToString());
                        double closePrice = double.Parse(candle[4].ToString());

                        // The first accepted candle's open becomes the reference, so the first
                        // point compares the open with itself.
                        if (xy.Count == 0)
                            vm.Standard = openPrice;

                        var closePer = CMN_FUNC.CalculateChangeRate(vm.Standard, closePrice);
                        var highPer = CMN_FUNC.CalculateChangeRate(vm.Standard, highPrice);
                        var lowPer = CMN_FUNC.CalculateChangeRate(vm.Standard, lowPrice);
                        var openPer = CMN_FUNC.CalculateChangeRate(vm.Standard, openPrice);

                        // Open, low, high and close go at +0, +15, +30 and +45 seconds.
                        xy.Add(new double[] { scanningTime.ToOADate(), openPer });
                        xy.Add(new double[] { scanningTime.AddSeconds(15).ToOADate(), lowPer });
                        xy.Add(new double[] { scanningTime.AddSeconds(30).ToOADate(), highPer });
                        xy.Add(new double[] { scanningTime.AddSeconds(45).ToOADate(), closePer });
                    }

                    // After the page fetched with the current time, the loop ends.
                    if (allMinScan)
                    {
                        break;
                    }

                    addTime = addTime.AddMinutes(addMin);

                    // Once the next page boundary passes the clock, one last request uses now and
                    // flags the scan as complete.
                    if (addTime > DateTime.Now)
                    {
                        afterTime = new DateTimeOffset(DateTime.Now).ToUnixTimeMilliseconds();
                        allMinScan = true;
                    }
                    else
                        afterTime = new DateTimeOffset(addTime).ToUnixTimeMilliseconds();
                }


                foreach (var data in xy)
                {
                    // Points ahead of the clock are not drawn.
                    if (data[0] < DateTime.Now.ToOADate())
                    {
                        x_ScottPlotChart.AddXYGraph(vm.GraphLineKey, data[0], data[1]);
                    }
                }
                // Set only when every page was read and plotted without an exception.
                vm.IsLoaded = true;
            }
            catch (Exception ex)
            {
                // Failures are only logged, and IsLoaded stays false so the row gets no live
                // points.
                Console.WriteLine("Error fetching OHLC data: " + ex.Message);
            }
        }

        /// <summary>
        /// Pages through Bybit one-minute candles from StandardDateTime up to now in 1000-minute
        /// steps, resets vm.Standard to the first accepted open, and plots four points per candle.
        /// </summary>
        private async Task GetBybitOHLC_BackHours(ViewMd_Config vm, int hours, bool futures = false, int maxReq = 100)
        {
            using HttpClient client = new HttpClient();
            try
            {
                int addMin = 1000;
                DateTime addTime = vm.StandardDateTime.AddMinutes(-1).AddMinutes(addMin);
                long afterTime = new DateTimeOffset(addTime).ToUnixTimeMilliseconds();
                string coinName = vm.GraphLineKey.Split(':')[0];
                coinName += "USDT";

                List<double[]> xy = new List<double[]>();
                bool allMinScan = false;
                int apiCount = 0;
                // "linear" for futures, "spot" otherwise.
                string instrumentSuffix = futures ? "linear" : "spot";
                DateTime scanningTime = vm.StandardDateTime.AddMinutes(-1);

                while (apiCount < maxReq)
                {
                    string url = $"https://api.bybit.com/v5/market/kline?category={instrumentSuffix}&symbol={coinName}&interval=1&limit={addMin}";
                    // Each page is requested by its end time, 999 minutes after StandardDateTime
                    // for the first one.
                    url += $"&end={afterTime}";

                    string response = await client.GetStringAsync(url);
                    apiCount++;

                    JObject data = JObject.Parse(response);

                    // A reply without result or list throws, and the catch below only logs it.
                    JArray candles = (JArray)data["result"]["list"];

                    if (candles.Count == 0)
                    {
                        break;
                    }

                    // Each page is walked in reverse so the ascending time filter meets the oldest
                    // candle first.
                    foreach (var candle in candles.Reverse())
                    {
                        DateTime timestamp = DateTimeOffset.FromUnixTimeMilliseconds((long.Parse(candle[0].ToString()))).LocalDateTime;
                        // Skips overlaps between pages and anything before StandardDateTime.
                        if (scanningTime >= timestamp)
                            continue;
                        scanningTime = timestamp;

                        double openPrice = double.Parse(candle[1].ToString());
                        double highPrice = double.Parse(candle[2].ToString());
                        double lowPrice = double.Parse(candle[3].ToString());
                        double closePrice = double.Parse(candle[4].ToString());

                        // The first accepted open becomes the reference for every later point.
                        if (xy.Count == 0)
                            vm.Standard = openPrice;

                        var closePer = CMN_FUNC.CalculateChangeRate(vm.Standard, closePrice);
                        var highPer = CMN_FUNC.CalculateChangeRate(vm.Standard, highPrice);
                        var lowPer = CMN_FUNC.CalculateChangeRate(vm.Standard, lowPrice);
                        var openPer = CMN_FUNC.CalculateChangeRate(vm.Standard, openPrice);

                        xy.Add(new double[] { scanningTime.ToOADate(), openPer });
                        xy.Add(new double[] { scanningTime.AddSeconds(15).ToOADate(), lowPer });
                        xy.Add(new double[] { scanningTime.AddSeconds(30).ToOADate(), highPer });
                        xy.Add(new double[] { scanningTime.AddSeconds(45).ToOADate(), closePer });
                    }

                    // Stops after the page requested with the current time.
                    if (allMinScan)
                    {
                        break;
                    }

                    addTime = addTime.AddMinutes(addMin);

                    // When the next boundary passes the clock, the last page is requested up to
                    // now.
                    if (addTime > DateTime.Now)
                    {
                        afterTime = new DateTimeOffset(DateTime.Now).ToUnixTimeMilliseconds();
                        allMinScan = true;
                    }
                    else
                        afterTime = new DateTimeOffset(addTime).ToUnixTimeMilliseconds();
                }


                foreach (var data in xy)
                {
                    if (data[0] < DateTime.Now.ToOADate())
                    {
                        x_ScottPlotChart.AddXYGraph(vm.GraphLineKey, data[0], data[1]);
                    }
                }
                // Only reached without an exception.
                vm.IsLoaded = true;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error fetching OHLC data: " + ex.Message);
            }
        }

        /// <summary>
        /// Pages through OKX one-minute candles like the Bybit loader, with 300-minute pages and an
        /// after parameter; the coin part of the key gets "-USDT" or "-USDT-SWAP".
        /// </summary>
        private async Task GetokxOHLC_BackHours(ViewMd_Config vm, int hours, bool futures = false, int maxReq = 100)
        {
            using HttpClient client = new HttpClient();
            try
            {
                int addMin = 300;
                // Unlike the Bitget and Bybit loaders, no minute is subtracted: the first page
                // boundary is StandardDateTime plus 300 minutes.
                DateTime addTime = vm.StandardDateTime.AddMinutes(addMin);
                long afterTime = new DateTimeOffset(addTime).ToUnixTimeMilliseconds();
                string coinName = vm.GraphLineKey.Split(':')[0];

                List<double[]> xy = new List<double[]>();
                bool allMinScan = false;
                int apiCount = 0;
                string instrumentSuffix = futures ? "-USDT-SWAP" : "-USDT";
                // One minute before StandardDateTime, so a candle stamped exactly then is
                // accepted.
                DateTime scanningTime = vm.StandardDateTime.AddMinutes(-1);

                while (apiCount < maxReq)
                {
                    string url = $"https://www.okx.com/api/v5/market/candles?instId={coinName}{instrumentSuffix}&bar=1m&limit={addMin}";
                    url += $"&after={afterTime}";

                    string response = await client.GetStringAsync(url);
                    apiCount++;

                    JObject data = JObject.Parse(response);

                    JArray candles = (JArray)data["data"];

                    if (candles.Count == 0)
                    {
                        break;
                    }

                    foreach (var candle in candles.Reverse()) // okex의 경우 반대로 돌아야한다.
                    {
                        DateTime timestamp = DateTimeOffset.FromUnixTimeMilliseconds((long.Parse(candle[0].ToString()))).LocalDateTime;
                        // Older or repeated candles are skipped, which keeps X ascending across
                        // overlapping pages.
                        if (scanningTime >= timestamp)
                            continue;
                        scanningTime = timestamp;

                        double openPrice = double.Parse(candle[1].ToString());
                        double highPrice = double.Parse(candle[2].ToString());
                        double lowPrice = double.Parse(candle[3].ToString());
                        double closePrice = double.Parse(candle[4].ToString());

                        // The first accepted open becomes vm.Standard.
                        if (xy.Count == 0)
                            vm.Standard = openPrice;

                        var closePer = CMN_FUNC.CalculateChangeRate(vm.Standard, closePrice);
                        var highPer = CMN_FUNC.CalculateChangeRate(vm.Standard, highPrice);
                        var lowPer = CMN_FUNC.CalculateChangeRate(vm.Standard, lowPrice);
                        var openPer = CMN_FUNC.CalculateChangeRate(vm.Standard, openPrice);


                        xy.Add(new double[] { scanningTime.ToOADate(), openPer });
                        xy.Add(new double[] { scanningTime.AddSeconds(15).ToOADate(), lowPer });
                        xy.Add(new double[] { scanningTime.AddSeconds(30).ToOADate(), highPer });
                        xy.Add(new double[] { scanningTime.AddSeconds(45).ToOADate(), closePer });
                    }

                    // The page requested with the current time is the last one.
                    if (allMinScan)
                    {
                        break;
                    }

                    addTime = addTime.AddMinutes(addMin);

                    if (addTime > DateTime.Now)
                    {
                        afterTime = new DateTimeOffset(DateTime.Now).ToUnixTimeMilliseconds();
                        allMinScan = true;
                    }
                    else
                        afterTime = new DateTimeOffset(addTime).ToUnixTimeMilliseconds();
                }


                foreach (var data in xy)
                {
                    if (data[0] < DateTime.Now.ToOADate())
                    {
                        x_ScottPlotChart.AddXYGraph(vm.GraphLineKey, data[0], data[1]);
                    }
                }
                // Set only after all points were added without an exception.
                vm.IsLoaded = true;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error fetching OHLC data: " + ex.Message);
            }
        }

        /// <summary>
        /// 빗썸-거래소
        /// </summary>
        /// <param name="vm"></param>
        /// <param name="hours"></param>
        /// <param name="maxReq"></param>
        private void GetBithumbOHLC_BackHours(ViewMd_Config vm, int hours, int maxReq = 100)
        {
            try
            {
                // The coin part of GraphLineKey, sent with "_KRW" appended.
                var code = vm.GraphLineKey.Split(':')[0];

                double standardPrice = Double.NegativeInfinity; //정규장 열렸을 시 기준가격(20시) 
                var xy_XS = new List<double[]>();
                int HourToMin = (int)hours * 60;

                DateTime time = DateTime.Now;

                bool Timecheck = false;
                int j = 1;
                int cnt = 0; //체결 카운트
                int cnttest = 0;
                using (WebClient client = new WebClient())
                {
                    string url = "https://api.bithumb.com/public/candlestick/" + code + "_KRW/1M";

                    // Fetched once before the loop; the loop only refetches on a rate-limited
                    // reply.
                    var outcoming = client.DownloadString(url);

                    // The loop repeats only to refetch a rate-limited reply; the first response
                    // that parses is walked once and ends it.
                    while (cnttest < maxReq)
                    {
                        // A rate-limited reply is matched by its text, so the first letter's case
                        // does not matter.
                        if (outcoming.Contains("oo many"))
                        {
                            // Waits 300 ms before asking again.
                            Thread.Sleep(300);
                            outcoming = client.DownloadString(url);
                            continue;
                        }

                        //{
                        //  "status" : "0000",
                        //  "data" :
                        //  [
                        //    [ 1551680400000 , "3946000" , "3946000" , "3934000" , "3939000" , "178.04188900" ]
                        //  ]
                        //}
                        JObject o1 = JObject.Parse(outcoming);

                        int CntCheckCont = 0;
                        // First walk, oldest first: the open of the first candle at or after
                        // StandardDateTime becomes the reference; if none qualifies, vm.Standard
                        // keeps its old value.
                        foreach (var check1 in o1["data"])
                        {
                            var kk1 = Convert.ToInt64(check1[0]);
                            DateTime kstTime = DateTimeOffset.FromUnixTimeMilliseconds(kk1).LocalDateTime;
                            time = kstTime;
                            if (time >= vm.StandardDateTime)
                            {
                                var _standardPrice = Convert.ToDouble(check1[1]);
                                vm.Standard = _standardPrice;
                                break;
                            }
                        }

                        // Second walk, newest first: a candle at exactly StandardDateTime is kept
                        // and ends the walk, the first earlier one ends it without being kept.
                        foreach (var data in o1["data"].Reverse())
                        {
                            var kk = Convert.ToInt64(data[0]);
                            DateTime kstTime = DateTimeOffset.FromUnixTimeMilliseconds(kk).LocalDateTime;
                            cnt++;

                            var open = Convert.ToDouble(data[1]);
                            var high = Convert.ToDouble(data[2]);
                            var low = Convert.ToDouble(data[3]);
                            var close = Convert.ToDouble(data[4]);
                            var volume = Convert.ToDouble(data[5]);

                            var rClose = CMN_FUNC.CalculateChangeRate(vm.Standard, close);
                            var rOpen = CMN_FUNC.CalculateChangeRate(vm.Standard, high);
                            var rLow = CMN_FUNC.CalculateChangeRate(vm.Standard, low);
                            var rHigh = CMN_FUNC.CalculateChangeRate(vm.Standard, open);

                            time = kstTime;

                            if (time == vm.StandardDateTime)
                                Timecheck = true;
                            else if (time < vm.StandardDateTime)
                            {
                                Timecheck = true;
                                break;
                            }

                            // Same four-point layout as the other loaders, collected newest first.
                            xy_XS.Add(new double[] { time.AddSeconds(45).ToOADate(), rClose });
                            xy_XS.Add(new double[] { time.AddSeconds(30).ToOADate(), rOpen });
                            xy_XS.Add(new double[] { time.AddSeconds(15).ToOADate(), rLow });
                            xy_XS.Add(new double[] { time.ToOADate(), rHigh });

                            if (Timecheck)
                            {
                                break;
                            }
                        }

                        // The response is not fetched again, so one walk has used all it holds,
                        // also when it has no candle at or before StandardDateTime.
                        break;
                    }


                    // Reversed to ascending time before plotting.
                    xy_XS.Reverse();
                    foreach (var data in xy_XS)
                    {
                        if (data[0] < DateTime.Now.ToOADate())
                            x_ScottPlotChart.AddXYGraph(vm.GraphLineKey, data[0], data[1]);
                    }
                }

                // Set after the client is disposed, only when nothing threw.
                vm.IsLoaded = true;
            }
            catch (Exception e)
            {
                MessageBox.Show($"{e}");
            }
        }

        /// <summary>
        /// 업비트-거래소
        /// </summary>
        /// <param name="vm"></param>
        /// <param name="hours"></param>
        /// <param name="maxReq"></param>
        private void GetUpbitOHLC_BackHours(ViewMd_Config vm, int hours, int maxReq = 100)
        {
            try
            {
                // Upbit symbols take the "KRW-" prefix before the coin part of the key.
                var code = $"KRW-{vm.GraphLineKey.Split(':')[0]}";

                double standardPrice = Double.NegativeInfinity; //정규장 열렸을 시 기준가격(20시) 
                var xy_XS = new List<double[]>();
                int HourToMin = (int)hours * 60;

                // Paging cursor: it starts at now and after each page holds the oldest candle time
                // seen, so the next request continues from there.
                DateTime time = DateTime.Now.AddMinutes(0);
                bool Timecheck = false;
                UpbitAPI.UpbitMinuteCandleType candleType = UpbitAPI.UpbitMinuteCandleType._1;
                int cnt = 0; //체결 카운트
                int j = 0;

                while (j < maxReq)
                {
                    // Example: reaching 600 minutes back takes at least three pages of 200
                    // candles.
                    var outcoming = UpbitAPI.GetCandles_Minute(code, candleType, time, 200);


                    // A rate-limited reply waits 300 ms and retries without advancing j, so it
                    // does not count toward maxReq.
                    if (outcoming.Equals("Too many API requests.") || outcoming.Contains("too_many_requests"))
                    {
                        Thread.Sleep(300);
                        continue;
                    }

                    JArray a = JArray.Parse(outcoming);

                    int CntCheckCont = 0;

                    foreach (var data in a)
                    {
                        // candle_date_time_kst is converted straight to DateTime and compared with
                        // StandardDateTime as it is.
                        DateTime kstTime = (DateTime)data["candle_date_time_kst"];
                        cnt++;

                        var open = Convert.ToDouble(data["opening_price"]);
                        var high = Convert.ToDouble(data["high_price"]);
                        var low = Convert.ToDouble(data["low_price"]);
                        var close = Convert.ToDouble(data["trade_price"]);

                        var rClose = CMN_FUNC.CalculateChangeRate(vm.Standard, close);
                        var rOpen = CMN_FUNC.CalculateChangeRate(vm.Standard, high);
                        var rLow = CMN_FUNC.CalculateChangeRate(vm.Standard, low);
                        var rHigh = CMN_FUNC.CalculateChangeRate(vm.Standard, open);

                        time = kstTime;

                        // A candle at exactly StandardDateTime is kept and ends the paging; the
                        // first earlier one ends it without being kept.
                        if (time == vm.StandardDateTime)
                            Timecheck = true;
                        else if (time < vm.StandardDateTime)
                        {
                            Timecheck = true;
                            break;
                        }

                        xy_XS.Add(new double[] { time.AddSeconds(45).ToOADate(), rClose });
                        xy_XS.Add(new double[] { time.AddSeconds(30).ToOADate(), rOpen });
                        xy_XS.Add(new double[] { time.AddSeconds(15).ToOADate(), rLow });
                        xy_XS.Add(new double[] { time.ToOADate(), rHigh });

                        if (Timecheck)
                        {
                            break;
                        }
                    }
                    // Carries the stop out of the page loop.
                    if (Timecheck)
                    {
                        break;
                    }

                    // Pauses 200 ms between pages.
                    Thread.Sleep(200);
                    j++;
                }

                // Reversed to ascending time before plotting.
                xy_XS.Reverse();

                foreach (var data in xy_XS)
                {
                    if (data[0] < DateTime.Now.ToOADate())
                        x_ScottPlotChart.AddXYGraph(vm.GraphLineKey, data[0], data[1]);
                }

                // Set only when nothing threw.
                vm.IsLoaded = true;
            }
            catch (Exception e)
            {
                MessageBox.Show($"{e}");
            }
        }

        /// <summary>
        /// Keyboard shortcuts for the list: Enter or Space reloads the chart, Escape unchecks every
        /// row and reloads, which removes every line.
        /// </summary>
        private void x_ChartListView_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {

                if (e.Key == Key.Return || e.Key == Key.Space)
                {
                    // A null sender keeps the "select a coin first" message from showing.
                    Button_Click(null, null);  //확인
                }
                else if (e.Key == Key.Escape)
                {
                    // The checkbox is set to false and the list's click handler is called
                    // directly, with AllCheckFlag set to true beforehand.
                    x_ChartListView.x_AllCheckBox.IsChecked = false;
                    x_ChartListView.AllCheckFlag = true;
                    x_ChartListView.x_AllCheckBox_Click(null, null);
                    // Reload after the uncheck removes the chart lines of every unchecked row.
                    Button_Click(null, null); //초기화
                }
            }
            catch (Exception ee)
            {
                MessageBox.Show($"{ee}");
            }
        }

        /// <summary>
        /// Copies the ARGB channels of a System.Drawing color into a new WPF brush on every call.
        /// </summary>
        internal static SolidColorBrush ConvertBrush(System.Drawing.Color color)
        {
            return new SolidColorBrush(Color.FromArgb(color.A, color.R, color.G, color.B));
        }
    }
}
