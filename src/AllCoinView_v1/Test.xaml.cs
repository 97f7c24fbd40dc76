/*
 * Demo chart that every second refills four series with 100 random values in 0–100 and draws each
 * series' ten largest values as bars. The four bar plots share one chart, side by side. A z-score
 * check over those ten values turns a series red when any lies beyond two deviations, else
 * restores its own colour. The top-values, z-score and statistic fields are scratch state,
 * overwritten for each series in turn.
 */
using ScottPlot.Plottable;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Threading;

namespace AllCoinView_v1
{
    public partial class Test : Window
    {
        private readonly Random _random;
        private Dictionary<string, BarPlot> _barPlots;
        /// <summary>
        /// Each series' own colour, given back once its anomaly has passed.
        /// </summary>
        private readonly Dictionary<string, System.Drawing.Color> _baseColors = new Dictionary<string, System.Drawing.Color>();
        private readonly Dictionary<string, double[]> _stockData;

        private double[] _topValues;
        private double[] _zScores;

        private readonly int _dataSize = 100;
        private readonly int _displaySize = 10;

        private double _movingAverage;
        private double _movingStdDev;

        public Test()
        {
            InitializeComponent();

            _random = new Random();

            _stockData = new Dictionary<string, double[]>
        {
            { "Stock A", new double[_dataSize] },
            { "Stock B", new double[_dataSize] },
            { "Stock C", new double[_dataSize] },
            { "Stock D", new double[_dataSize] }
        };

            _barPlots = new Dictionary<string, BarPlot>();

            int index = 0;
            System.Drawing.Color[] colors = { System.Drawing.Color.Blue, System.Drawing.Color.Green, System.Drawing.Color.Purple, System.Drawing.Color.Orange };
            foreach (var stock in _stockData.Keys)
            {
                var barPlot = wpfPlot.Plot.AddBar(new double[_displaySize]); // 표시할 데이터 크기로 초기화
                // Offsets 0, 0.25, 0.5 and 0.75 place the four bars of each index next to each
                // other.
                barPlot.PositionOffset = index * 0.25;
                barPlot.FillColor = colors[index % colors.Length];
                _barPlots.Add(stock, barPlot);
                _baseColors.Add(stock, barPlot.FillColor);
                index++;
            }

            wpfPlot.Plot.Title("Real-Time Top 10 APM Values and Z-Scores");
            wpfPlot.Plot.YLabel("Value");
            wpfPlot.Plot.XLabel("Index");
            wpfPlot.Plot.SetAxisLimits(yMin: 0);
            wpfPlot.Plot.Legend(true);

            // Start updating the chart
            var timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
            timer.Tick += TimerElapsed;
            timer.Start();
            // Stops the ticks once the window is closed.
            Closed += (sender, e) => timer.Stop();
        }

        private void TimerElapsed(object sender, EventArgs e)
        {
            foreach (var stock in _stockData.Keys.ToList())
            {
                UpdateData(stock);

                // Sorting descending and taking _displaySize gives the ten largest of the 100
                // samples, biggest first, filling the ten bars made in the constructor.
                _topValues = _stockData[stock].OrderByDescending(x => x).Take(_displaySize).ToArray();

                // Calculate moving average and standard deviation
                _movingAverage = _topValues.Average();
                // Population deviation of the ten top values only. A series is flagged when any
                // value lies more than two deviations from the mean; for example, mean 95 and
                // deviation 2 give value 99.5 a z-score of 2.25.
                _movingStdDev = Math.Sqrt(_topValues.Average(v => Math.Pow(v - _movingAverage, 2)));

                // Calculate Z-Scores
                _zScores = _topValues.Select(v => (v - _movingAverage) / _movingStdDev).ToArray();

                // Detect anomalies
                var anomaly = _zScores.Any(z => Math.Abs(z) > 2);
                
                var barPlot = _barPlots[stock];
                barPlot.Values = _topValues;
                // Using the stored base colour instead of the current FillColor lets a red series
                // return to its own colour.
                barPlot.FillColor = anomaly ? System.Drawing.Color.Red : _baseColors[stock]; // 이상치일 경우 빨간색으로 변경
            }

            // 전체 그래프 갱신
            wpfPlot.Render();
        }

        private void UpdateData(string stock)
        {
            for (int i = 0; i < _dataSize; i++)
            {
                _stockData[stock][i] = _random.NextDouble() * 100;
            }
        }
    }
}
