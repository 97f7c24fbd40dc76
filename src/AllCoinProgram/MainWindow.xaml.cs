/*
 * Builds the main window of a coin price viewer. At construction it loads or creates
 * SavedConfig.json, asks for or applies the UI language, shows a first-run warning and installs
 * the base window's expiry and websocket callbacks. On Loaded it starts an hourly USD-to-KRW poll,
 * blocks sleep, opens the loading window and waits briefly for the server's free-mode flag, then
 * starts each exchange enabled in the saved config. Each exchange stores its coin names in
 * CMN_VAR.AllExchangesCoinList, starts a websocket and builds one row per coin in
 * CMN_VAR.ListviewData, CMN_VAR.ListData and the chart list, advancing that exchange's progress
 * bar on nW.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using System.Security.Policy;
using System.Web;
using System.Security.Cryptography.X509Certificates;
using WsClientLib;
using AllCoinView_v1;

namespace AllCoinProgram
{
    public partial class MainWindow : WsClientLib.ClientBaseWindow
    {
        #region Variables
        /// <summary>
        /// Created on load by PreventSleep() and disposed in MainWindow_Closing. It is still null
        /// if the window closes before Loaded runs, which is why the dispose call is
        /// null-conditional.
        /// </summary>
        private PreventSleep preventSleep;
        /// <summary>
        /// Loading window that holds one progress bar per exchange market. ApiLoadingWindow assigns
        /// it before any exchange task starts, and every list insert reads it through
        /// SetProgressBar.
        /// </summary>
        NW_ApiLoading nW = null;
        #endregion
        #region APP_Stuff
        #region Initialization

        public MainWindow()
        {
            // Builds the XAML controls first, because the steps below touch x_resourceDic, x_exdt
            // and x_mainGrid.
            InitializeComponent();
            
            // Must run before ShowLanguageSelection, which reads DoNotAskAgain and LanguageMode
            // from CMN_VAR.SavedConfig.
            InitSavedConfigFile();
            // Sets ClientBaseData.LanguageMode before the callbacks and exchange loaders run,
            // because they build Korean or English labels from it.
            ShowLanguageSelection();
            InitWarningInformation();
            ClientBaseActionSetting();

            // Exchange loading waits for Loaded because ApiLoadingWindow positions itself from the
            // main window's Left, Top, Width and Height.
            this.Loaded += MainWindowLoaded;
            this.Closing += MainWindow_Closing;
        }
        /// <summary>
        /// Shows a modal language dialog unless the saved config says not to ask again. If the
        /// dialog does not return true, SetLanguage is not called and ClientBaseData.LanguageMode
        /// keeps whatever value it already had.
        /// </summary>
        private void ShowLanguageSelection()
        {
            if (CMN_VAR.SavedConfig.DoNotAskAgain == false)
            {
                LanguageSelectionWindow languageSelectionWindow = new LanguageSelectionWindow();
                bool? result = languageSelectionWindow.ShowDialog();
                if (result == true)
                {
                    // The choice is written back only when the stop-asking box is ticked. On the
                    // next start the else branch then applies the saved code without showing the
                    // dialog.
                    if (languageSelectionWindow.DoNotAskAgain == true)
                    {
                        CMN_VAR.SavedConfig.DoNotAskAgain = true;
                        CMN_VAR.SavedConfig.LanguageMode = languageSelectionWindow.SelectedLanguage;
                        string UpdateConfigData = JsonConvert.SerializeObject(CMN_VAR.SavedConfig, Formatting.Indented);
                        // Same path that InitSavedConfigFile builds: the base directory, a folder
                        // named after ProgramName, then SavedConfig.json.
                        string saveConfigFilePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory + "\\", WsClientLib.GetClientData.ProgramName, $"SavedConfig.json");

                        WsClientLib.FileHandler.WriteAllText(saveConfigFilePath, UpdateConfigData);
                    }
                    string selectedLanguage = languageSelectionWindow.SelectedLanguage;
                    SetLanguage(selectedLanguage);
                }
            }
            else
            {
                SetLanguage(CMN_VAR.SavedConfig.LanguageMode);
            }

        }
        /// <summary>
        /// Sets both thread cultures to the given code and swaps the merged string resources. Any
        /// code other than "ko" loads the English resources, so after this call LanguageMode is
        /// either "ko" or "en".
        /// </summary>
        private void SetLanguage(string cultureCode)
        {
            CultureInfo culture = new CultureInfo(cultureCode);
            Thread.CurrentThread.CurrentCulture = culture;
            Thread.CurrentThread.CurrentUICulture = culture;

            // 리소스 사전을 다시 로드합니다.
            ResourceDictionary resourceDictionary = new ResourceDictionary();
            switch (cultureCode)
            {
                case "ko":
                    resourceDictionary.Source = new Uri("pack://application:,,,/UC_LanguageMode/StringResources.ko.xaml");
                    ClientBaseData.LanguageMode = "ko";
                    break;
                default:
                    resourceDictionary.Source = new Uri("pack://application:,,,/UC_LanguageMode/StringResources.en.xaml");
                    ClientBaseData.LanguageMode = "en";
                    break;
            }
            
            // Clearing first keeps exactly one string dictionary merged, so a second call replaces
            // the language instead of stacking two dictionaries.
            x_resourceDic.MergedDictionaries.Clear();
            x_resourceDic.MergedDictionaries.Add(resourceDictionary);
        }
        /// <summary>
        /// Releases the sleep block and closes the loading, list-config and payment windows by
        /// type, so they do not stay open after the main window closes.
        /// </summary>
        private void MainWindow_Closing(object sender, CancelEventArgs e)
        {
            preventSleep?.Dispose();

            foreach (Window window in Application.Current.Windows.OfType<Window>())
            {
                if(window is NW_ApiLoading) { window.Close(); }
                if (window is NW_ListviewConfig) { window.Close(); }
                if (window is NW_Payment) { window.Close(); }
            }
        }

        /// <summary>
        /// Shows the warning dialog until the user accepts it once. Acceptance is recorded as an
        /// empty marker file .AgreeInformation.txt next to the executable. Closing the dialog any
        /// other way leaves no file, so the dialog appears again on the next start.
        /// </summary>
        private void InitWarningInformation()
        {
            string exeDir = AppDomain.CurrentDomain.BaseDirectory;
            string FirstAgreeFile = exeDir + "\\.AgreeInformation.txt";

            if (!WsClientLib.FileHandler.Exists(FirstAgreeFile))
            {
                WarningInformation w = new WarningInformation();
                w.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                w.ShowDialog();

                if (w.DialogResult.HasValue && w.DialogResult.Value == true)
                {
                    WsClientLib.FileHandler.Create(FirstAgreeFile, "");
                    // Adds the Hidden flag to the marker's existing attributes instead of
                    // replacing them.
                    FileAttributes attributes = File.GetAttributes(FirstAgreeFile);
                    File.SetAttributes(FirstAgreeFile, attributes | FileAttributes.Hidden);
                }
            }
        }
        #endregion
        #region ClientBaseAction
        /// <summary>
        /// Hooks this window into the base window's shared state. It binds the top bar to
        /// ClientBaseData.VM_Data, adds the shared disable overlay to the main grid, and installs
        /// two callbacks that ClientBaseData invokes: one for expiry commands and one for websocket
        /// messages.
        /// </summary>
        private void ClientBaseActionSetting()
        {
            // 상단바 DataContext setting
            x_exdt.DataContext = WsClientLib.ClientBaseData.VM_Data;
            // Unable Action Setting
            UC_DisableUI disable = UC_DisableUI.SharedInstance;
            // Z-index 2 puts the overlay above grid children left at the default z-index of 0 once
            // it is made visible. It starts out collapsed.
            Panel.SetZIndex(disable, 2);
            disable.Visibility = Visibility.Collapsed;
            x_mainGrid.Children.Add(disable);

            // The body is marshalled with Dispatcher.Invoke before touching controls, so the
            // callback may be invoked from any thread. Both known commands toggle the chart grid
            // and close the other windows. Any other command is only logged.
            ClientBaseData.ExpireDateTimerAction = (cmd) =>
            {
                Console.WriteLine($"ClientBaseAction({cmd}) START");

                this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                {
                    if (cmd == "UI_DISABLE_ON")
                    {
                        x_chartGrid.IsEnabled = false;
                        CloseNewWindows();
                    }
                    else if (cmd == "UI_DISABLE_OFF")
                    {
                        x_chartGrid.IsEnabled = true;
                        CloseNewWindows();
                    }
                    else
                    {
                        Console.WriteLine($"cmd[{cmd}]");
                    }

                }));


            };

            // Only SET_INIT messages are handled, and the null-conditional lets a null command
            // fall through. When isFreeMode is true, the free-use banner replaces the bottom bar.
            // When it is false or null, the reverse happens. The bottom message text is updated in
            // every case.
            ClientBaseData.WebsocketDataAction = (ws_cmd, ws_data) =>
            {
                if (ws_cmd?.CMD == "SET_INIT")
                {
                    this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                    {
                        if (ws_data.isFreeMode == true)
                        {
                            // Visibility is changed only when it differs, so repeated SET_INIT
                            // messages with the same mode leave the layout as it is.
                            if (x_bottom.Visibility != Visibility.Collapsed)
                            {
                                x_bottom.Visibility = Visibility.Collapsed;
                                x_freeUseMode.Visibility = Visibility.Visible;
                            }
                        }
                        else
                        {
                            if (x_bottom.Visibility != Visibility.Visible)
                            {
                                x_bottom.Visibility = Visibility.Visible;
                                x_freeUseMode.Visibility = Visibility.Collapsed;
                            }
                        }

                        x_BottomMessage.Content = ws_data.SocketMessage;

                    }));
                }



            };

        }


        /// <summary>
        /// Closes every open window except this one and any NW_Payment window.
        /// </summary>
        private void CloseNewWindows()
        {
            foreach (Window window in Application.Current.Windows.OfType<Window>())
            {
                // NW_Payment 창은 닫지 않음
                if (window is NW_Payment)
                {
                    continue;
                }
                else
                {
                    if (window != this)
                        window.Close();
                }

            }
        }
        #endregion
        #region Main
        /// <summary>
        /// Runs in order. The rate poll and the sleep block start without being awaited. The server
        /// wait takes at most about two seconds. Then one background task calls the five exchange
        /// loaders one after another. Each loader returns as soon as it has scheduled its own
        /// tasks, so that outer task ends quickly.
        /// </summary>
        private async void MainWindowLoaded(object sender, RoutedEventArgs e)
        {
            GetExchangeRate();
            this.PreventSleep();

            // The loading window must exist before the exchange tasks start, because every list
            // insert calls SetProgressBar on one of nW's progress bars. Loading lasts until that
            // window closes.
            CMN_VAR.isApiLoading = true;
            ApiLoadingWindow();
            await MyServerWait();

            // The loaders are called from a pool thread, so their synchronous parts, such as
            // subscribing handlers and reading config flags, do not hold up the UI.
            await Task.Run(() =>
            {
                UpbitTest();
                BinanceTest();
                BithumbTest();
                BybitTest();
                OkxTest();
            });

        }
        /// <summary>
        /// Starts a background loop. Each pass reads basePrice from the first element of the forex
        /// quote array, stores it in ClientBaseData.ExchangeRate, shows it in x_USDtoKRW, then
        /// sleeps for an hour. Any exception, including a non-success status raised by
        /// EnsureSuccessStatusCode, is logged and ends the loop.
        /// </summary>
        private void GetExchangeRate()
        {
            // One HttpClient is created here and reused by every request the loop makes.
            HttpClient client = new HttpClient();
            Task.Run(async () =>
            {
                try
                {
                    while(true)
                    {
                        string apiUrl = "https://quotation-api-cdn.dunamu.com/v1/forex/recent?codes=FRX.KRWUSD";
                        HttpResponseMessage response = await client.GetAsync(apiUrl);
                        response.EnsureSuccessStatusCode();

                        string responseBody = await response.Content.ReadAsStringAsync();
                        JArray jsonArray = JArray.Parse(responseBody);

                        // An empty array is only logged. The loop then still sleeps an hour before
                        // the next try.
                        if (jsonArray.Count > 0)
                        {
                            JObject jsonObject = (JObject)jsonArray[0];
                            decimal exchangeRate = jsonObject["basePrice"].Value<decimal>();
                            Console.WriteLine($"1 USD to KRW: {exchangeRate} KRW");
                            WsClientLib.ClientBaseData.ExchangeRate = exchangeRate;

                            // x_USDtoKRW belongs to the UI thread, so the label is set through the
                            // dispatcher from this pool thread.
                            this.Dispatcher.Invoke(() =>
                            {
                                return x_USDtoKRW.Content = $"{exchangeRate} KRW";
                            });
                        }
                        else
                            Console.WriteLine("No data available.");

                        // Blocks the pool thread between reads. The loop has no exit other than an
                        // exception.
                        Thread.Sleep(3600000); // 1시간

                    }
                    
                }
                catch (HttpRequestException e)
                {
                    Console.WriteLine("Request error: " + e.Message);
                }
                catch (Exception e)
                {
                    Console.WriteLine("Error: " + e.Message);
                }


            });

        }

        /// <summary>
        /// Polls VM_Data.isFreeMode every 200 ms until the server has set it or two seconds have
        /// passed. It returns normally either way, so exchange loading still starts with no server
        /// reply. With no reply there are about eleven checks (0, 200, …, 2000 ms), and the last
        /// one takes the timeout branch.
        /// </summary>
        private async Task MyServerWait()
        {
            DateTime startTime = DateTime.Now;
            while (true)
            {
                if (ClientBaseData.VM_Data.isFreeMode != null)
                {
                    Console.WriteLine($"ClientBaseData.VM_Data.isFreeMode[{ClientBaseData.VM_Data.isFreeMode}]");
                    break;
                }
                else if (DateTime.Now - startTime >= TimeSpan.FromSeconds(2))
                {
                    Console.WriteLine("서버 연결 실패..");
                    break;
                }
                await Task.Delay(200);

            }
        }

        /// <summary>
        /// Keeps the instance in the preventSleep field so that MainWindow_Closing can dispose it.
        /// </summary>
        private void PreventSleep()
        {
            preventSleep = new PreventSleep();
            preventSleep.StartPreventingSleep();
        }

        /// <summary>
        /// Places the loading window flush against the right edge of
        /// Application.Current.MainWindow, with the same top and height. For example, a main window
        /// at Left 100 with Width 800 puts nW at Left 900. Manual startup location makes WPF use
        /// these Left and Top values instead of centering the window.
        /// </summary>
        private void ApiLoadingWindow()
        {
            nW = new NW_ApiLoading();
            Window mainWindow = Application.Current.MainWindow;

            double mainLeft = mainWindow.Left;
            double mainTop = mainWindow.Top;
            double mainWidth = mainWindow.Width;
            double mainHeight = mainWindow.Height;

            nW.Left = mainLeft + mainWidth;
            nW.Top = mainTop;
            nW.Height = mainHeight;
            nW.Width = nW.Width;
            nW.WindowStartupLocation = WindowStartupLocation.Manual;
            nW.Show();
        }

        #endregion
        #region ExchangeTest
        /// <summary>
        /// Subscribes AddBitgetListItem, then starts spot and mix loaders on separate tasks. Each
        /// loader fetches the coin names, then today's OHLC, then starts the websocket. Subscribing
        /// before any loading begins means no event raised during GetTodayOHLCAsync arrives before
        /// the handler is attached.
        /// </summary>
        private void BitgetTest()
        {
            BitgetAPI.Event_Delegate_BitgetApiRead += AddBitgetListItem; // 이벤트 핸들러 추가

            Task.Run(() =>
            {
                Task.Run(async () =>
                {
                    CMN_VAR.AllExchangesCoinList[DF.BITGET] = BitgetAPI.GetCoinNames("spot");
                    BitgetWebsocket BitgetSpotWebsocket = new BitgetWebsocket();

                    await BitgetAPI.GetTodayOHLCAsync(CMN_VAR.AllExchangesCoinList[DF.BITGET], "spot");
                    BitgetSpotWebsocket.StartBitgetWebSocket(CMN_VAR.AllExchangesCoinList[DF.BITGET].ToArray(), "SPOT");
                });
                Task.Run(async () =>
                {
                    CMN_VAR.AllExchangesCoinList[DF.BITGET_FUTURES] = BitgetAPI.GetCoinNames("mix");
                    BitgetWebsocket BitgetFuturesWebsocket = new BitgetWebsocket();

                    await BitgetAPI.GetTodayOHLCAsync(CMN_VAR.AllExchangesCoinList[DF.BITGET_FUTURES], "mix");
                    BitgetFuturesWebsocket.StartBitgetWebSocket(CMN_VAR.AllExchangesCoinList[DF.BITGET_FUTURES].ToArray(), "USDT-FUTURES");

                });
            });
        }
        /// <summary>
        /// Turns an exchange symbol into a row label: USDT is removed, then ':' and DF.BITGET are
        /// appended, plus a localized futures suffix for mix. For example, BTCUSDT from mix in
        /// Korean mode becomes BTC, then ':', DF.BITGET and _선물.
        /// </summary>
        private void AddBitgetListItem(string coinName, OHLC ohlc, string instType)
        {
            string coinlabel = ":" + DF.BITGET;
            if (instType == "mix")
            {
                if (WsClientLib.ClientBaseData.LanguageMode == "ko")
                    coinlabel += "_선물";
                else
                    coinlabel += "_Futures";
            }

            coinName = coinName.Replace("USDT", "") + coinlabel;

            // The label check keeps one row per coin and market even if the event fires again for
            // the same symbol. ListData.Count + 1 numbers the rows in the order they are inserted.
            if (!CMN_VAR.ListData.ContainsKey(coinName))
            {
                ViewMd_Config config = new ViewMd_Config(
                                isChecked: false,
                                coinName: coinName,
                                fontColor: Brushes.White,
                                exchange: DF.BITGET,
                                listNumber: CMN_VAR.ListData.Count + 1,
                                standardPrice: ohlc.Open,            // 리스트 추가
                                todayPrice: ohlc.Close,
                                changeRate: CMN_FUNC.CalculateChangeRate(ohlc.Open, ohlc.Close),
                                lastUpdated: ohlc.DateTime.Value,
                                onConnectTime: null,
                                progressVisibility: Visibility.Visible,
                                isEnabled: false
                                );

                CMN_VAR.ListviewData.Add(config);
                CMN_VAR.ListData.TryAdd(coinName, config);

                InitMainChart(ohlc, coinName, DF.BITGET);
            }
        }
        /// <summary>
        /// On the first insert for a bar, while MaxVal is still 0, it sets the bar's title and sets
        /// MaxVal to the number of names stored for that exchange. Every call then increments count
        /// and displays it. In the title, underscores become spaces, and a localized Spot suffix is
        /// added unless the key already contains a futures word. For example, a key ABC in English
        /// mode gives "ABC Spot".
        /// </summary>
        private void SetProgressBar(UC_ProgressBar progressBar, string exchange)
        {
            // 알림 창 완성 퍼센트 설정
            if (progressBar.MaxVal == 0)
            {
                string barTitle = exchange;
                barTitle = barTitle.Replace("_", " ");
                if (!barTitle.Contains("선물") && !barTitle.Contains("Futures"))
                {
                    if (WsClientLib.ClientBaseData.LanguageMode == "ko")
                        barTitle += " 현물";
                    else
                        barTitle += " Spot";
                }

                // Only the text block goes through the dispatcher. Callers may be on a pool thread
                // (InitBithumbKRW, InitUpbitKRW) or already on the UI thread (the Binance queue
                // actions).
                this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                {
                    progressBar.x_Txtblk.Text = barTitle;
                }));
                // MaxVal comes from AllExchangesCoinList, so that entry must be filled before the
                // first insert. Rows skipped as duplicates never call this method, so they never
                // advance the count.
                progressBar.MaxVal = CMN_VAR.AllExchangesCoinList[exchange].Count();
            }
            progressBar.SetNowVal(++progressBar.count);
        }
        /// <summary>
        /// Runs only when Bybit is enabled. Spot and linear markets load on separate tasks, each
        /// with its own BybitAPI. The websocket task is started before the OHLC fetch and awaited
        /// after it, so the two run at the same time.
        /// </summary>
        private void BybitTest()
        {
            if (CMN_VAR.SavedConfig.Bybit == false)
                return;
            
            BybitAPI.Event_Delegate_BybitApiRead += AddBybitListItem; // 이벤트 핸들러 추가

            Task.Run(async () =>
            {
                BybitAPI bybitApi = new BybitAPI();
                // The name list is stored before the websocket and the OHLC fetch read it.
                // SetProgressBar later takes its count as the bar's maximum.
                CMN_VAR.AllExchangesCoinList[DF.BYBIT] = bybitApi.GetCoinNames("spot");
                BybitWebsocket BybitSpotWebsocket = new BybitWebsocket();
                Task bybitSpotWebSocketTask = Task.Run(() => BybitSpotWebsocket.StartBybitWebSocket(CMN_VAR.AllExchangesCoinList[DF.BYBIT].ToArray(), "spot"));
                
                await bybitApi.GetTodayOHLCAsync(CMN_VAR.AllExchangesCoinList[DF.BYBIT], "spot");
                
                await Task.WhenAll(bybitSpotWebSocketTask);
            });
            Task.Run(async () =>
            {
                BybitAPI bybitApi = new BybitAPI();

                CMN_VAR.AllExchangesCoinList[DF.BYBIT_FUTURES] = bybitApi.GetCoinNames("linear");
                BybitWebsocket BybitFuturesWebsocket = new BybitWebsocket();
                Task bybitFuturesWebSocketTask = Task.Run(() => BybitFuturesWebsocket.StartBybitWebSocket(CMN_VAR.AllExchangesCoinList[DF.BYBIT_FUTURES].ToArray(), "linear"));
                
                await bybitApi.GetTodayOHLCAsync(CMN_VAR.AllExchangesCoinList[DF.BYBIT_FUTURES], "linear");
                
                await Task.WhenAll(bybitFuturesWebSocketTask);
            });
        }
        /// <summary>
        /// Builds the label from the symbol without USDT, then ':' and DF.BYBIT, plus a futures
        /// suffix for linear. The suffix is Korean unless LanguageMode is exactly "en". For
        /// example, ETHUSDT from linear in English mode becomes ETH, ':', DF.BYBIT and _Futures.
        /// Both markets keep DF.BYBIT as the row's exchange. Only the progress bar differs: bar 3
        /// for spot, bar 4 for linear.
        /// </summary>
        private void AddBybitListItem(string coinName, OHLC ohlc, string instType)
        {
            string coinlabel = "_선물";
            if (WsClientLib.ClientBaseData.LanguageMode == "en")
                coinlabel = "_Futures";

            string coinNameLabel = coinName.Replace("USDT", "") + ":" + DF.BYBIT;
            if (instType == "linear")
                coinNameLabel += coinlabel;

            if (!CMN_VAR.ListData.ContainsKey(coinNameLabel))
            {
                ViewMd_Config config = new ViewMd_Config(
                                isChecked: false,
                                coinName: coinNameLabel,
                                fontColor: Brushes.White,
                                exchange: DF.BYBIT,
                                listNumber: CMN_VAR.ListData.Count + 1,
                                standardPrice: ohlc.Open,            // 리스트 추가
                                todayPrice: ohlc.Close,
                                changeRate: CMN_FUNC.CalculateChangeRate(ohlc.Open, ohlc.Close),
                                lastUpdated: ohlc.DateTime.Value,
                                onConnectTime: null,
                                progressVisibility: Visibility.Visible,
                                isEnabled: false
                                );

                CMN_VAR.ListviewData.Add(config);
                CMN_VAR.ListData.TryAdd(coinNameLabel, config);

                InitMainChart(ohlc, coinNameLabel, DF.BYBIT);
                if (instType != "linear")
                    SetProgressBar(nW.progressBar3, DF.BYBIT);
                else
                    SetProgressBar(nW.progressBar4, DF.BYBIT_FUTURES);
                    
            }
        }
        /// <summary>
        /// Runs only when Binance is enabled. Each market task fetches its USDT names, starts the
        /// websocket on its own task, then runs InitBinanceUSDT. That call blocks the market task
        /// until every coin's action has been dequeued and run.
        /// </summary>
        private void BinanceTest()
        {
            if (CMN_VAR.SavedConfig.Binance == false)
                return;
            Task.Run(() =>
            {
                CMN_VAR.AllExchangesCoinList[DF.BINANCE] = BinanceAPI_WithoutKey.Binance_GetAllCoinNameOnlyUSDT();
                Task.Run(() => BinanceWebsocket.BinanceWebsocketSTART(CMN_VAR.AllExchangesCoinList[DF.BINANCE], futures: false));  // 바이낸스 웹소켓에서 감시할 코인이름 넘기기
                InitBinanceUSDT(CMN_VAR.AllExchangesCoinList[DF.BINANCE], futures: false);

            });
            Task.Run(() =>
            {
                CMN_VAR.AllExchangesCoinList[DF.BINANCE_FUTURES] = BinanceAPI_WithoutKey.Binance_GetAllCoinNameOnlyUSDT_Futures();
                Task.Run(() => BinanceWebsocket.BinanceWebsocketSTART(CMN_VAR.AllExchangesCoinList[DF.BINANCE_FUTURES], futures: true));  // 바이낸스 웹소켓에서 감시할 코인이름 넘기기
                InitBinanceUSDT(CMN_VAR.AllExchangesCoinList[DF.BINANCE_FUTURES], futures: true);
            });
        }
        /// <summary>
        /// Runs only when Upbit is enabled. Unlike the Binance loader, the websocket here starts on
        /// the same task before InitUpbitKRW, with the KRW names joined by commas.
        /// </summary>
        private void UpbitTest()
        {
            if (CMN_VAR.SavedConfig.Upbit == false)
                return;
            Task.Run(() =>
            {

                // TryAdd ensures the key exists. The next line's indexer then replaces that empty
                // placeholder with the fetched list.
                CMN_VAR.AllExchangesCoinList.TryAdd(DF.UPBIT, new List<string>());
                CMN_VAR.AllExchangesCoinList[DF.UPBIT] = UpbitAPI_WithoutKey.GetAll_KRWCoinName();
                UpbitWebsocket.StartUpbitWebSocket(string.Join(",", CMN_VAR.AllExchangesCoinList[DF.UPBIT]));
                InitUpbitKRW(CMN_VAR.AllExchangesCoinList[DF.UPBIT]);

            });
        }
        private void BithumbTest()
        {
            if (CMN_VAR.SavedConfig.Bithumb == false)
                return;
            Task.Run(() =>
            {
                CMN_VAR.AllExchangesCoinList[DF.BITHUMB] = BithumbAPI_WithoutKey.GetAll_KRWCoinName();

                // The websocket receives each name wrapped in double quotes and joined by commas.
                // For example, names A and B become "A","B".
                BithumbWebsocket.StartBithumbWebSocket(string.Join(",", CMN_VAR.AllExchangesCoinList[DF.BITHUMB].Select(item => $"\"{item}\"")));
                // Fetches its own OHLC map inside InitBithumbKRW rather than reading the stored
                // name list. The stored list still sets the progress bar's maximum.
                InitBithumbKRW();
            });
        }
        /// <summary>
        /// Runs only when OKX is enabled. Spot and SWAP each get a fresh OkxAPI_WithoutKey and
        /// OkxWebsocket. Unlike the Bybit loader, the websocket here starts only after
        /// GetTodayOHLCAsync has finished.
        /// </summary>
        private void OkxTest()
        {
            if (CMN_VAR.SavedConfig.OKX == false)
                return;
            OkxAPI_WithoutKey.Event_Delegate_OkxApiRead += AddOkxListItem; // 이벤트 핸들러 추가
            Task.Run(async () =>
            {
                OkxAPI_WithoutKey okxApi = new OkxAPI_WithoutKey();
                OkxWebsocket OkxSpotWebsocket = new OkxWebsocket();

                CMN_VAR.AllExchangesCoinList.TryAdd(DF.OKX, new List<string>());
                CMN_VAR.AllExchangesCoinList[DF.OKX] = okxApi.GetCoinNames("SPOT");

                await okxApi.GetTodayOHLCAsync(CMN_VAR.AllExchangesCoinList[DF.OKX], "SPOT");
                OkxSpotWebsocket.StartOkxWebSocket(string.Join(",", CMN_VAR.AllExchangesCoinList[DF.OKX]));

            });
            Task.Run(async () =>
            {
                OkxAPI_WithoutKey okxApi = new OkxAPI_WithoutKey();
                OkxWebsocket OkxFuturesWebsocket = new OkxWebsocket();

                CMN_VAR.AllExchangesCoinList.TryAdd(DF.OKX_FUTURES, new List<string>());
                CMN_VAR.AllExchangesCoinList[DF.OKX_FUTURES] = okxApi.GetCoinNames("SWAP");

                await okxApi.GetTodayOHLCAsync(CMN_VAR.AllExchangesCoinList[DF.OKX_FUTURES], "SWAP");
                OkxFuturesWebsocket.StartOkxWebSocket(string.Join(",", CMN_VAR.AllExchangesCoinList[DF.OKX_FUTURES]));
            });
        }
        /// <summary>
        /// Symbols containing -USDT-SWAP become futures rows, and all others lose -USDT. For
        /// example, in Korean mode BTC-USDT-SWAP becomes BTC, ':', DF.OKX and _선물, while BTC-USDT
        /// becomes BTC, ':' and DF.OKX. AdjustStandardPrice has no DF.OKX case, so the open is kept
        /// and only Standard and ChangePercent are reassigned from it.
        /// </summary>
        private void AddOkxListItem(string coinName, OHLC ohlc, string instType)
        {
            string coinlabel = "_선물";
            if (WsClientLib.ClientBaseData.LanguageMode == "en")
                coinlabel = "_Futures";

            string coinNameLabel;
            if (coinName.Contains("-USDT-SWAP"))
                coinNameLabel = coinName.Replace("-USDT-SWAP", "") + ":" + DF.OKX + coinlabel;
            else
                coinNameLabel = coinName.Replace("-USDT", "") + ":" + DF.OKX;

            if (!CMN_VAR.ListData.ContainsKey(coinNameLabel))
            {
                ViewMd_Config config = new ViewMd_Config(
                                isChecked: false,
                                coinName: coinNameLabel,
                                fontColor: Brushes.White,
                                exchange: DF.OKX,
                                listNumber: CMN_VAR.ListData.Count + 1,
                                standardPrice: ohlc.Open,            // 리스트 추가
                                todayPrice: ohlc.Close,
                                changeRate: CMN_FUNC.CalculateChangeRate(ohlc.Open, ohlc.Close),
                                lastUpdated: ohlc.DateTime.Value,
                                onConnectTime: null,
                                progressVisibility: Visibility.Visible,
                                isEnabled: false
                                );

                // ViewMd_Config에 전달하기 전에 ohlc 의 시장가격에대한 해당하는 거래소의 기준가격을 대입
                AdjustStandardPrice(config, ref ohlc);

                CMN_VAR.ListviewData.Add(config);
                CMN_VAR.ListData.TryAdd(coinNameLabel, config);

                InitMainChart(ohlc, coinNameLabel, DF.OKX);
                if (instType != "SWAP")
                    SetProgressBar(nW.progressBar5, DF.OKX);
                else
                {
                    SetProgressBar(nW.progressBar6, DF.OKX_FUTURES);
                    // The contract size is looked up by the raw symbol and set on both the list
                    // row and the chart row. InitMainChart adds the chart row synchronously
                    // through Dispatcher.Invoke just above, so the lookup by coinNameLabel finds
                    // it.
                    config.ContractSize = OkxAPI_WithoutKey.ctValDic[coinName];
                    x_chartView.x_ChartListView.listData[coinNameLabel].ContractSize = OkxAPI_WithoutKey.ctValDic[coinName];
                }
            }
        }
        /// <summary>
        /// Starts one task per coin to fetch its OHLC. Each task queues one action that builds the
        /// rows. The calling thread then drains the queue and runs each action on the UI thread,
        /// until it has handled as many actions as there are coins. If 600 seconds pass first, it
        /// shows a message box and throws.
        /// </summary>
        private void InitBinanceUSDT(List<string> coinList, bool futures = false)
        {
            // The pool tasks only produce actions. All row, list and progress-bar writes happen in
            // the dequeued actions, one at a time on the dispatcher.
            ConcurrentQueue<Action> threadSafeQueue = new ConcurrentQueue<Action>();
            foreach (var coinName in coinList)
            {
                // coinName is the foreach variable, which C# 5 and later capture fresh on each
                // iteration, so every task fetches its own coin.
                Task.Run(() =>
                {
                    OHLC ohlc;
                    try
                    {
                        ohlc = BinanceAPI_WithoutKey.GetTodayOHLC(coinName, futures); // ohlc.DateTime = 서울타임 +9시간 , ohlc.Open = 하루시작가격, ohlc.Close = 마지막 체결 가격 (=현재가격)
                    }
                    catch (Exception ex)
                    {
                        // A coin whose OHLC cannot be had still queues an item, so the count
                        // below reaches the list's length and the wait ends.
                        Console.WriteLine($"InitBinanceUSDT(futures:{futures}) [{coinName}] {ex.Message}");
                        threadSafeQueue.Enqueue(() => { });
                        return;
                    }

                    // 초기데이터 UI Main Thread 큐 대입
                    threadSafeQueue.Enqueue(() =>
                    {
                        string exchange = DF.BINANCE;
                        if (futures == true)
                            exchange = DF.BINANCE_FUTURES;

                        // Binance labels keep the full symbol, such as BTCUSDT, then ':' and the
                        // exchange key. Futures rows use DF.BINANCE_FUTURES in the key but
                        // DF.BINANCE as the row's exchange, and the progress bar is chosen by the
                        // futures flag (7 for spot, 8 for futures).
                        if (!CMN_VAR.ListData.ContainsKey(coinName + ":" + exchange))
                        {
                            ViewMd_Config config = new ViewMd_Config(
                                                isChecked: false,
                                                coinName: (coinName + ":" + exchange),
                                                fontColor: Brushes.White,
                                                exchange: DF.BINANCE,
                                                listNumber: CMN_VAR.ListData.Count + 1,
                                                standardPrice: ohlc.Open,            // 리스트 추가
                                                todayPrice: ohlc.Close,
                                                changeRate: CMN_FUNC.CalculateChangeRate(ohlc.Open, ohlc.Close),
                                                lastUpdated: ohlc.DateTime.Value,
                                                onConnectTime: null,
                                                progressVisibility: Visibility.Visible,
                                                isEnabled: false
                                                );


                            CMN_VAR.ListviewData.Add(config);
                            CMN_VAR.ListData.TryAdd(coinName + ":" + exchange, config);

                            InitMainChart(ohlc, coinName + ":" + exchange, DF.BINANCE);
                            if (futures == false)
                                SetProgressBar(nW.progressBar7, DF.BINANCE);
                            else
                                SetProgressBar(nW.progressBar8, DF.BINANCE_FUTURES);
                        }

                    });
                });
            }

            // 초기데이터가 Main Thread에 큐에 다 쌓일때까지 대기함.
            int count = 0;
            DateTime start = DateTime.Now;
            while (count < coinList.Count)
            {
                if (threadSafeQueue.Count > 0)
                {
                    if (threadSafeQueue.TryDequeue(out var result) == true)
                    {
                        // Dispatcher.Invoke waits until the action has run, so count counts
                        // completed actions, not merely dequeued ones.
                        this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                        {
                            result.Invoke();
                        }));
                        count++;
                        Console.WriteLine($"InitBinanceUSDT(futures:{futures}) - [{count}]/[{coinList.Count}]");
                    }
                }
                // The limit is measured from the start of draining, so it covers every coin's
                // fetch together, not each coin separately.
                if (DateTime.Now - start >= TimeSpan.FromSeconds(600))
                {
                    _ = System.Windows.MessageBox.Show($"InitBinanceUSDT({futures}) TimeOut!");
                    throw new Exception();
                }
            }

            Console.WriteLine($"InitBinanceUSDT - [{coinList.Count}] Queue End !");
        }
        /// <summary>
        /// Builds rows from one call that returns OHLC keyed by coin. Labels drop _KRW, so a key
        /// BTC_KRW becomes BTC, ':' and DF.BITHUMB. Each new row's open goes through
        /// AdjustStandardPrice before its chart row and progress bar are updated, which makes one
        /// HTTP request per new coin inside this loop.
        /// </summary>
        private void InitBithumbKRW()
        {
            Dictionary<string, OHLC> ohlcDictionary = BithumbAPI_WithoutKey.GetTodayOHLC();
            foreach (KeyValuePair<string, OHLC> kvp in ohlcDictionary)
            {
                string coinName = kvp.Key;
                string coinName_Label = coinName.Replace("_KRW", "") + ":" + DF.BITHUMB;
                if (!CMN_VAR.ListData.ContainsKey(coinName_Label))
                {
                    // 코인리스트를 Listviewitemsource 에 대입하기
                    OHLC ohlc = kvp.Value;
                    ViewMd_Config config = new ViewMd_Config(
                                    isChecked: false,
                                    coinName: coinName_Label,
                                    fontColor: Brushes.White,
                                    exchange: DF.BITHUMB,
                                    listNumber: CMN_VAR.ListData.Count + 1,
                                    standardPrice: ohlc.Open,            // 리스트 추가
                                    todayPrice: ohlc.Close,
                                    changeRate: CMN_FUNC.CalculateChangeRate(ohlc.Open, ohlc.Close),
                                    lastUpdated: ohlc.DateTime.Value,
                                    onConnectTime: null,
                                    progressVisibility: Visibility.Visible,
                                    isEnabled: false
                                    );
                    // ViewMd_Config에 전달하기 전에 ohlc 의 시장가격에대한 해당하는 거래소의 기준가격을 대입
                    AdjustStandardPrice(config, ref ohlc);

                    CMN_VAR.ListviewData.Add(config);
                    CMN_VAR.ListData.TryAdd(coinName_Label, config);
                    InitMainChart(ohlc, coinName_Label, DF.BITHUMB);
                    SetProgressBar(nW.progressBar10, DF.BITHUMB);
                }
            }
        }

        /// <summary>
        /// Rewrites ohlc.Open according to the row's exchange, then copies it back into the row's
        /// Standard and ChangePercent. For Upbit and both Binance markets the open is divided by
        /// (100 + rate) percent. For Bithumb it takes the open of the first 24h candle dated at or
        /// after today's local midnight. Exchanges with no case keep the open unchanged.
        /// </summary>
        private void AdjustStandardPrice(ViewMd_Config vm, ref OHLC ohlc)
        {
            // ViewMd_Config.ExchangeRate를 이용한 Open(오늘 자정시작가격)값 조정
            switch (vm.Exchange)
            {
                case DF.UPBIT:
                case DF.BINANCE:
                case DF.BINANCE_FUTURES:
                    // With GetExchangeRate returning 5, an open of 21000 becomes 21000 / 105 * 100
                    // = 20000.
                    double changePriceValue = ohlc.Open / Convert.ToDouble(100 + CMN_VAR.GetExchangeRate(vm.Exchange)) * 100;
                    ohlc.Open = changePriceValue;
                    break;
                case DF.BITHUMB:
                    try
                    {
                        using (HttpClient client = new HttpClient())
                        {
                            DateTime k_currentTime = DateTimeOffset.Now.LocalDateTime.Date;
                            var millis = new DateTimeOffset(k_currentTime, TimeSpan.Zero).ToUnixTimeMilliseconds();
                            var startTimeStr = millis.ToString();

                            // .Result blocks the calling thread until the response arrives. Any
                            // exception in this block is swallowed, and Open keeps its value.
                            string responseBody = client.GetStringAsync($"https://api.bithumb.com/public/candlestick/{vm.CoinName}?chart_intervals=24h&{startTimeStr}").Result;
                            JObject jsonObject = JObject.Parse(responseBody);

                            if (jsonObject["data"] is JArray dataArray && dataArray.Count > 0)
                            {
                                foreach (JToken dataToken in dataArray)
                                {
                                    // Candle times are read as milliseconds after 1970-01-01 and
                                    // compared with k_currentTime. The loop stops at the first
                                    // candle that is not earlier than it.
                                    DateTime timeCandle = new DateTime(1970, 1, 1).AddMilliseconds(Convert.ToInt64(dataToken[0]));
                                    var calcOpen = Convert.ToDouble(dataToken[1]);

                                    // 날짜를 비교하여 오늘 날짜의 리스트 인덱스 찾기
                                    if (k_currentTime <= timeCandle)
                                    {
                                        ohlc.Open = calcOpen;
                                        break;
                                    }
                                }
                            }
                        }

                    }
                    catch (Exception ex)
                    {
                    }
                    break;
            }

            // The row was built from the open before this adjustment, so it takes the adjusted
            // open too, as the chart row built from ohlc does.
            vm.Standard = ohlc.Open;
            vm.ChangePercent = CMN_FUNC.CalculateChangeRate(ohlc.Open, ohlc.Close);
        }
        /// <summary>
        /// Fetches OHLC for all KRW names in one call, then walks the names in list order, so row
        /// numbers follow that order. Labels drop the KRW- prefix, so KRW-BTC becomes BTC, ':' and
        /// DF.UPBIT. No standard-price adjustment is applied here.
        /// </summary>
        private void InitUpbitKRW(List<string> krwList)
        {

            Dictionary<string, OHLC> ohlcDictionary = UpbitAPI_WithoutKey.GetTodayOHLC(krwList);

            foreach (var coinName in krwList)
            {
                string coinName_Label = coinName.Replace("KRW-", "") + ":" + DF.UPBIT;
                if (!CMN_VAR.ListData.ContainsKey(coinName_Label))
                {
                    // 코인리스트를 Listviewitemsource 에 대입하기

                    OHLC ohlc = ohlcDictionary[coinName];
                    ViewMd_Config config = new ViewMd_Config(
                                    isChecked: false,
                                    coinName: coinName_Label,
                                    fontColor: Brushes.White,
                                    exchange: DF.UPBIT,
                                    listNumber: CMN_VAR.ListData.Count + 1,
                                    standardPrice: ohlc.Open,            // 리스트 추가
                                    todayPrice: ohlc.Close,
                                    changeRate: CMN_FUNC.CalculateChangeRate(ohlc.Open, ohlc.Close),
                                    lastUpdated: ohlc.DateTime.Value,
                                    onConnectTime: null,
                                    progressVisibility: Visibility.Visible,
                                    isEnabled: false
                                    );

                    CMN_VAR.ListviewData.Add(config);
                    CMN_VAR.ListData.TryAdd(coinName_Label, config);
                    InitMainChart(ohlc, coinName_Label, DF.UPBIT);
                    SetProgressBar(nW.progressBar9, DF.UPBIT);
                }
            }
        }

        /// <summary>
        /// Adds a chart row keyed by the same label unless one already exists. Its number is the
        /// chart list's own count plus one, independent of ListData. The add runs synchronously on
        /// the UI thread, so callers can read the row right afterwards, as AddOkxListItem does.
        /// </summary>
        private void InitMainChart(OHLC ohlc, string coinName, string exchange)
        {
            if (!x_chartView.x_ChartListView.listData.ContainsKey(coinName))
            {
                this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                {
                    x_chartView.x_ChartListView.listData.TryAdd(coinName, new ViewMd_Config(
                    isChecked: false,
                    coinName: coinName ?? "",
                    fontColor: Brushes.White,
                    exchange: exchange,
                    listNumber: x_chartView.x_ChartListView.listData.Count + 1,
                    standardPrice: ohlc.Open,            // 리스트 추가
                    todayPrice: ohlc.Close,
                    changeRate: CMN_FUNC.CalculateChangeRate(ohlc.Open, ohlc.Close),
                    lastUpdated: ohlc.DateTime.Value,
                    onConnectTime: null,
                    progressVisibility: Visibility.Visible,
                    isEnabled: false
                    ));
                    // The same object goes into both listData and listViewData, so a change made
                    // through either one, such as ContractSize, shows in the view.
                    x_chartView.x_ChartListView.listViewData.Add(x_chartView.x_ChartListView.listData[coinName]);
                }));
            }
        }

        /// <summary>
        /// Sets ProgramName from the entry assembly and ensures a folder of that name, containing
        /// SavedConfig.json, next to the executable. A newly created file gets default settings.
        /// The file is then deserialized into CMN_VAR.SavedConfig. A file that deserializes to
        /// null, such as one holding only the JSON literal null, falls back to new defaults without
        /// the file being rewritten.
        /// </summary>
        private void InitSavedConfigFile()
        {
            // Must be set first, because this path and the one written in ShowLanguageSelection
            // are both built from ProgramName.
            WsClientLib.GetClientData.ProgramName = WsClientLib.GetClientData.GetEntryAssemblyName();

            string exeDir = AppDomain.CurrentDomain.BaseDirectory + "\\";
            // CreateDirectory does nothing when the folder already exists, so this is safe to
            // repeat on every start.
            Directory.CreateDirectory(Path.Combine(exeDir, WsClientLib.GetClientData.ProgramName));
            string saveConfigFilePath = Path.Combine(exeDir, WsClientLib.GetClientData.ProgramName, $"SavedConfig.json");
            if (!WsClientLib.FileHandler.Exists(saveConfigFilePath))
            {
                WsClientLib.FileHandler.Create(saveConfigFilePath, "");
                string defaultConfigData = JsonConvert.SerializeObject(new SavedConfig(), Formatting.Indented);
                WsClientLib.FileHandler.WriteAllText(saveConfigFilePath, defaultConfigData);
            }

            string LoadedConfigData = WsClientLib.FileHandler.ReadAllText(saveConfigFilePath);
            CMN_VAR.SavedConfig = JsonConvert.DeserializeObject<SavedConfig>(LoadedConfigData) ?? new SavedConfig();
        }
        #endregion


        #endregion


        /// <summary>
        /// Collects the GraphLineKey of every checked chart row and opens those keys in a new plain
        /// window that hosts a UC_FuncChartView. With nothing checked, it shows a prompt (Korean
        /// only when LanguageMode is "ko") and opens no window.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            var resultList = new List<string>();
            foreach (var item in x_chartView.x_ChartListView.listViewData)
            {
                if (item.IsChecked == true)
                {
                    resultList.Add(item.GraphLineKey);
                }
            }

            if (resultList.Count == 0)
            {
                if (WsClientLib.ClientBaseData.LanguageMode == "ko")
                    System.Windows.MessageBox.Show("먼저 코인을 선택하세요.");
                else
                    System.Windows.MessageBox.Show("Please select a coin first.");
                return;
            }

            Window NW_Chart = new Window();
            UC_FuncChartView ucView = new UC_FuncChartView();
            // The language is set on the new view before NewWindowChartManage builds its chart
            // from the keys.
            ucView.x_ChartListView.SetLanguage(WsClientLib.ClientBaseData.LanguageMode);

            NW_Chart.Content = ucView;
            ucView.NewWindowChartManage(resultList);
            NW_Chart.Show();
        }

        private void ExpireDateAddButtonClick(object sender, RoutedEventArgs e)
        {
            // Hands off to the base window's payment window.
            ClientBasePaymentWindowOpen();
        }

        private void TestBtnClick(object sender, RoutedEventArgs e)
        {
            // Calls the base window's test routine.
            ClientBaseWindowTest();
        }
    }
}
