/*
 * Keeps a three-minute sliding window of trades and writes derived figures back into each trade's
 * viewMd_Config. Each AddData call enqueues the trade, adds its volume to the buy or sell running
 * total, widens the price range, drops trades older than three minutes by the clock while
 * subtracting their volume, then sets FluctuationRate from the range and the new price. The
 * running totals and the min and max are shared state kept in step with the queue, so trades
 * should enter only through AddData. Queue<T> is not thread-safe and no lock is taken here.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using static AllCoinProgram.CMN_FUNC;

namespace AllCoinProgram
{
    public class TimeSeriesData
    {
        public DateTime Time { get; set; }
        public double TradePrice { get; set; }
        public decimal TradeVolume { get; set; }
        public bool? TradeType { get; set; } // true for buy, false for sell, null for unknown
        public ViewMd_Config viewMd_Config { get; set; }
    }
    public class TimeSeriesQueue
    {
        private Queue<TimeSeriesData> _queue = new Queue<TimeSeriesData>();
        /// <summary>
        /// Rate change is computed only once the window holds at least this many trades.
        /// </summary>
        private double MinCount = 3;
        private double MaxCount = 1000;
        private decimal _buyVolume = 0m;
        private decimal _sellVolume = 0m;
        /// <summary>
        /// These sentinels mean an empty window, and a rescan restores them when no trades remain.
        /// </summary>
        private double _minValue = double.MaxValue;
        private double _maxValue = double.MinValue;
        private TimeSeriesData LastTimeSeriesData = null;
        public bool isUSD = true;
        public TimeSeriesQueue(string fullPath)
        {
            // For the UPBIT and BITHUMB paths the KRW conversion uses a factor of 1 instead of
            // ClientBaseData.ExchangeRate.
            if (fullPath == DF.UPBIT || fullPath == DF.BITHUMB)
                isUSD = false;
        }
        public void AddData(TimeSeriesData data)
        {
            LastTimeSeriesData = data;
            _queue.Enqueue(data);
            UpdateTradeVolume(data, true);
            UpdateMinMaxOnEnqueue(data);
            RemoveOldData();
            CalculateRateChange(data);
        }

        /// <summary>
        /// Called with isEnqueue true on arrival and false on expiry, so each trade's volume is
        /// added once and later subtracted once. The KRW figure is the whole running total times
        /// the config's CurrentPrice, not this trade's price: a buy total of 2 at CurrentPrice 100
        /// with rate 1300 gives 260000. A null TradeType changes neither total, but VolumeKRW is
        /// still recomputed.
        /// </summary>
        private void UpdateTradeVolume(TimeSeriesData data, bool isEnqueue)
        {
            decimal adjustmentFactor = isEnqueue ? data.TradeVolume : -data.TradeVolume;
            // For keys containing OKX_FUTURES the KRW figures are further multiplied by
            // ContractSize.
            bool isInversed = data.viewMd_Config.GraphLineKey.Contains(DF.OKX_FUTURES);
            decimal exchangeRate = this.isUSD ? WsClientLib.ClientBaseData.ExchangeRate : 1;
            decimal currentPrice = (decimal)data.viewMd_Config.CurrentPrice;

            switch (data.TradeType)
            {
                case true:
                    _buyVolume += adjustmentFactor;
                    data.viewMd_Config.VolumeBuyKRW = _buyVolume * currentPrice * exchangeRate;
                    if (isInversed)
                        data.viewMd_Config.VolumeBuyKRW *= (decimal)data.viewMd_Config.ContractSize;
                    break;
                case false:
                    _sellVolume += adjustmentFactor;
                    data.viewMd_Config.VolumeSellKRW = _sellVolume * currentPrice * exchangeRate;
                    if (isInversed)
                        data.viewMd_Config.VolumeSellKRW *= (decimal)data.viewMd_Config.ContractSize;
                    break;
            }
            data.viewMd_Config.VolumeKRW = data.viewMd_Config.VolumeBuyKRW + data.viewMd_Config.VolumeSellKRW;

        }

        private void UpdateMinMaxOnEnqueue(TimeSeriesData data)
        {
            if (data.TradePrice < _minValue) _minValue = data.TradePrice;
            if (data.TradePrice > _maxValue) _maxValue = data.TradePrice;
        }

        /// <summary>
        /// This full O(n) rescan runs only when an expired trade held the current min or max price.
        /// </summary>
        private void UpdateMinMaxOnDequeue()
        {
            _minValue = double.MaxValue;
            _maxValue = double.MinValue;
            foreach (var item in _queue)
            {
                if (item.TradePrice < _minValue) _minValue = item.TradePrice;
                if (item.TradePrice > _maxValue) _maxValue = item.TradePrice;
            }
        }

        public void RemoveOldData()
        {
            var thresholdTime = DateTime.Now.AddMinutes(-3);
            // The loop stops at the first trade still inside the window, so trades added out of
            // time order can keep older ones behind it.
            while (_queue.Count > 0 && _queue.Peek().Time < thresholdTime)
            {
                var oldData = _queue.Dequeue();
                UpdateTradeVolume(oldData, false);
                // Exact equality is enough because the extremes are copied from TradePrice values.
                if (oldData.TradePrice == _minValue || oldData.TradePrice == _maxValue)
                {
                    UpdateMinMaxOnDequeue();
                }
            }
        }
        public void CalculateRateChange(TimeSeriesData newData = null)
        {
            if (_queue.Count < MinCount) return;

            if (newData != null)
            {
                // 최저점과 최고점 모두 새로운 데이터와의 등락률을 계산
                double minChangeRate = CalculateChangeRate(_minValue, newData.TradePrice);
                double maxChangeRate = CalculateChangeRate(_maxValue, newData.TradePrice);

                // 절대값 기준으로 더 큰 등락률을 선정
                if (Math.Abs(maxChangeRate) > minChangeRate)
                    newData.viewMd_Config.FluctuationRate = maxChangeRate;
                else
                    newData.viewMd_Config.FluctuationRate = minChangeRate;
            }
            else
            {
                // newData가 null인 경우 LastTimeSeriesData로 비교 계산
                double minChangeRate = CalculateChangeRate(_minValue, LastTimeSeriesData.TradePrice);
                double maxChangeRate = CalculateChangeRate(_maxValue, LastTimeSeriesData.TradePrice);

                // 절대값 기준으로 더 큰 등락률을 선정
                if (Math.Abs(maxChangeRate) > minChangeRate)
                    LastTimeSeriesData.viewMd_Config.FluctuationRate = maxChangeRate;
                else
                    LastTimeSeriesData.viewMd_Config.FluctuationRate = minChangeRate;
            }
        }
        /// <summary>
        /// These are raw totals in trade units, before price, exchange-rate or contract-size
        /// scaling.
        /// </summary>
        public (decimal, decimal) GetTradeVolumes() => (_buyVolume, _sellVolume);
        public (double minValue, double maxValue) GetMinMaxValues()
        {
            return (_minValue, _maxValue);
        }
    }

}
