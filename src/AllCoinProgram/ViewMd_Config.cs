#region using

using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;

#endregion

namespace AllCoinProgram
{
    /// <summary>
    /// One coin row of an exchange: the list columns, the chart line key and the 3-minute trade
    /// window behind the volume, swing and trades-a-minute columns.
    /// </summary>
    public class ViewMd_Config : INotifyPropertyChanged
    {
        /// <summary>
        /// The first price is set without recording a trade; only later prices are trades.
        /// </summary>
        public ViewMd_Config(bool isChecked, string coinName, SolidColorBrush fontColor, string exchange, int listNumber,
            double standardPrice, double todayPrice, double changeRate, DateTime lastUpdated, DateTime? onConnectTime,
            Visibility progressVisibility, bool isEnabled)
        {
            this._IsChecked = isChecked;
            this._GraphLineKey = coinName;
            this._Color = fontColor;
            this.Exchange = exchange;
            this._Number = listNumber;
            this.Standard = standardPrice;
            this._CurrentPrice = todayPrice;
            this._ChangePercent = changeRate;
            this.StandardDateTime = lastUpdated;
            this._LastTickDateTime = onConnectTime;
            this.ProgressVisibility = progressVisibility;
            this.IsEnabled = isEnabled;
            this.tsQueue = new TimeSeriesQueue(exchange);
            this.AskOrBidQueue = new TickDataQueue();
        }

        /// <summary>
        /// A new row with the same values and contract size, and queues of its own.
        /// </summary>
        public ViewMd_Config(ViewMd_Config config)
            : this(config.IsChecked, config.GraphLineKey, config.Color, config.Exchange, config.Number, config.Standard,
                  config.CurrentPrice, config.ChangePercent, config.StandardDateTime, config.LastTickDateTime,
                  config.ProgressVisibility, config.IsEnabled)
        {
            this.ContractSize = config.ContractSize;
        }

        public string Exchange { get; set; }
        public string FullPath { get { return Exchange; } }
        /// <summary>The coin part of GraphLineKey: "BTC" for "BTC:UPBIT".</summary>
        public string CoinName { get { return GraphLineKey.Split(':')[0]; } }
        /// <summary>Price the change percentages are measured from.</summary>
        public double Standard { get; set; }
        /// <summary>Start of the trading day; the chart history loads from it.</summary>
        public DateTime StandardDateTime { get; set; }
        public Visibility ProgressVisibility { get; set; }
        public bool IsEnabled { get; set; }
        public bool IsLoaded { get; set; }
        /// <summary>Coins per contract; OKX swaps count their volume in contracts.</summary>
        public double ContractSize { get; set; } = 1;
        /// <summary>True for a buy, false for a sell, null when unknown.</summary>
        public bool? LastTradeType { get; set; }
        public decimal LastTradeVolume { get; set; }
        public TimeSeriesQueue tsQueue { get; set; }
        public TickDataQueue AskOrBidQueue { get; set; }

        private bool _IsChecked;
        public bool IsChecked
        {
            get { return _IsChecked; }
            set { _IsChecked = value; OnPropertyChanged("IsChecked"); }
        }

        private string _GraphLineKey;
        public string GraphLineKey
        {
            get { return _GraphLineKey; }
            set { _GraphLineKey = value; OnPropertyChanged("GraphLineKey"); }
        }

        private SolidColorBrush _Color;
        public SolidColorBrush Color
        {
            get { return _Color; }
            set { _Color = value; OnPropertyChanged("Color"); }
        }

        private int _Number;
        public int Number
        {
            get { return _Number; }
            set { _Number = value; OnPropertyChanged("Number"); }
        }

        private double _CurrentPrice;
        /// <summary>
        /// Every websocket handler sets the trade's type, volume and time before its price, so a
        /// new price records that trade in the 3-minute window and the 1-minute tick count.
        /// </summary>
        public double CurrentPrice
        {
            get { return _CurrentPrice; }
            set
            {
                _CurrentPrice = value;
                OnPropertyChanged("CurrentPrice");

                DateTime tradeTime = LastTickDateTime ?? DateTime.Now;
                tsQueue.AddData(new TimeSeriesData { Time = tradeTime, TradePrice = value, TradeVolume = LastTradeVolume, TradeType = LastTradeType, viewMd_Config = this });
                AskOrBidQueue.AddData(new TickData { Time = tradeTime });
                APM = AskOrBidQueue._queue.Count;
            }
        }

        private double _ChangePercent;
        public double ChangePercent
        {
            get { return _ChangePercent; }
            set { _ChangePercent = value; OnPropertyChanged("ChangePercent"); }
        }

        private DateTime? _LastTickDateTime;
        /// <summary>Null until the first trade arrives.</summary>
        public DateTime? LastTickDateTime
        {
            get { return _LastTickDateTime; }
            set { _LastTickDateTime = value; OnPropertyChanged("LastTickDateTime"); }
        }

        private Visibility _Visibility = Visibility.Visible;
        public Visibility Visibility
        {
            get { return _Visibility; }
            set { _Visibility = value; OnPropertyChanged("Visibility"); }
        }

        private int _APM;
        /// <summary>Trades in the last minute.</summary>
        public int APM
        {
            get { return _APM; }
            set { _APM = value; OnPropertyChanged("APM"); }
        }

        private double _FluctuationRate;
        /// <summary>Largest swing of the last 3 minutes' prices, in percent.</summary>
        public double FluctuationRate
        {
            get { return _FluctuationRate; }
            set { _FluctuationRate = value; OnPropertyChanged("FluctuationRate"); }
        }

        private decimal _VolumeKRW;
        public decimal VolumeKRW
        {
            get { return _VolumeKRW; }
            set { _VolumeKRW = value; OnPropertyChanged("VolumeKRW"); }
        }

        private decimal _VolumeBuyKRW;
        public decimal VolumeBuyKRW
        {
            get { return _VolumeBuyKRW; }
            set { _VolumeBuyKRW = value; OnPropertyChanged("VolumeBuyKRW"); }
        }

        private decimal _VolumeSellKRW;
        public decimal VolumeSellKRW
        {
            get { return _VolumeSellKRW; }
            set { _VolumeSellKRW = value; OnPropertyChanged("VolumeSellKRW"); }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string propName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }
    }
}
