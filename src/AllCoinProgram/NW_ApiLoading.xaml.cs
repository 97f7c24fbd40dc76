using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Threading;

namespace AllCoinProgram
{
    /// <summary>
    /// Shows each exchange's list loading. Bars 3/4 are Bybit spot/linear, 5/6 OKX spot/swap,
    /// 7/8 Binance spot/futures, 9 Upbit and 10 Bithumb.
    /// </summary>
    public partial class NW_ApiLoading : Window
    {
        private DispatcherTimer checkTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };

        public NW_ApiLoading()
        {
            InitializeComponent();
            Resources.MergedDictionaries.Add(new ResourceDictionary { Source = new Uri($"pack://application:,,,/UC_LanguageMode/StringResources.{(WsClientLib.ClientBaseData.LanguageMode == "ko" ? "ko" : "en")}.xaml") });

            checkTimer.Tick += CheckTimer_Tick;
            checkTimer.Start();
            this.Closed += NW_ApiLoading_Closed;
        }

        /// <summary>
        /// Loading ends when every bar of the exchanges SavedConfig enables is full.
        /// </summary>
        private void CheckTimer_Tick(object sender, EventArgs e)
        {
            var bars = new List<UC_ProgressBar>();
            if (CMN_VAR.SavedConfig.Bybit) bars.AddRange(new[] { progressBar3, progressBar4 });
            if (CMN_VAR.SavedConfig.OKX) bars.AddRange(new[] { progressBar5, progressBar6 });
            if (CMN_VAR.SavedConfig.Binance) bars.AddRange(new[] { progressBar7, progressBar8 });
            if (CMN_VAR.SavedConfig.Upbit) bars.Add(progressBar9);
            if (CMN_VAR.SavedConfig.Bithumb) bars.Add(progressBar10);

            if (bars.All(bar => bar.ProgressPer >= 100))
                Close();
        }

        /// <summary>
        /// However the window closes (by itself, by the user or with the main window), loading is
        /// over for the list's sort loop.
        /// </summary>
        private void NW_ApiLoading_Closed(object sender, EventArgs e)
        {
            checkTimer.Stop();
            CMN_VAR.isApiLoading = false;
        }
    }
}
