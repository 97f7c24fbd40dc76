/*
 * Hosts a ScottPlot chart that draws one line per string key, with X values as OLE Automation
 * dates, and lets the user switch between three axis modes. A caller registers each series with
 * AddSignalPlotXYGraph and then pushes points with AddXYGraph. Each series keeps fixed-size X and
 * Y arrays that shift left once they are full. A 200 ms DispatcherTimer calls Render, which fits
 * the view to all data or to the last N minutes depending on the checked mode, then refreshes.
 * Mouse movement drives a crosshair and a marker on the nearest point, and clicking or wheeling on
 * the plot leaves the full-length mode.
 */
using ScottPlot;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Color = System.Drawing.Color;
using Point = System.Windows.Point;

namespace AllCoinProgram
{
    /// <summary>
    /// UC_ScottPlotChart.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class UC_ScottPlotChart : UserControl
    {
        /// <summary>
        /// Rebuilt by every SetWpfPlot call, which also subscribes its mouse handlers.
        /// </summary>
        public ScottPlot.WpfPlot wpfPlot1 = null;
        System.Windows.Threading.DispatcherTimer _renderTimer = null;
        /// <summary>
        /// Marker that OnMouseMove places on the point nearest the mouse; it stays hidden until the
        /// first move.
        /// </summary>
        private ScottPlot.Plottable.MarkerPlot HighlightedPoint = null;

        /// <summary>
        /// The four per-series dictionaries share the same keys; a key added to one by
        /// AddSignalPlotXYGraph must exist in all of them, or the indexers elsewhere throw.
        /// </summary>
        public Dictionary<string, ScottPlot.Plottable.SignalPlotXY> GraphPlotXYDic = null;
        private Dictionary<string, double[]> GraphYposDic = null;
        private Dictionary<string, double[]> GraphXposDic = null;
        /// <summary>
        /// Count of filled slots per series, which is also the slot the next point is written to.
        /// </summary>
        private Dictionary<string, int> NextDataIndex = null;

        /// <summary>
        /// Capacity of each series array, read from CMN_VAR.MAX_INDEX in SetWpfPlot and again in
        /// AddSignalPlotXYGraph.
        /// </summary>
        private int XPosCnt;

        private ScottPlot.Plottable.Crosshair CrossHair = null;
        public ScottPlot.Plottable.VLine vline1 = null, vline2 = null;
        /// <summary>
        /// Dotted lines made by AddCrossHair, kept so RemoveAllVerticalLine can take them off the
        /// plot together.
        /// </summary>
        List<ScottPlot.Plottable.VLine> vLinesForText = null;

        double InitLimitsY_Max = 0, InitLimitsY_Min = 0;

        /// <summary>
        /// Serialises wpfPlot1.Refresh calls made through RefreshLock.
        /// </summary>
        readonly object refresh_obj = new object();

        public UC_ScottPlotChart()
        {
            InitializeComponent();
            InitWpfPlot();
        }



        /// <summary>
        /// SetWpfPlot must run first because every later step configures or adds to the new
        /// wpfPlot1. Calling this again drops every series and starts a fresh timer.
        /// </summary>
        public void InitWpfPlot()
        {
            SetWpfPlot();
            SetDesign();
            SetXYLabel();
            SetHighLightedPoint();
            SetRenderTimer();
            SetCrossHair();
            RefreshLock();
        }




        private void SetWpfPlot()
        {
            // Stops the old timer so only the timer created by SetRenderTimer keeps ticking.
            _renderTimer?.Stop();
            _renderTimer = null;

            XPosCnt = CMN_VAR.MAX_INDEX;

            GraphPlotXYDic = new Dictionary<string, ScottPlot.Plottable.SignalPlotXY>();
            GraphYposDic = new Dictionary<string, double[]>();
            GraphXposDic = new Dictionary<string, double[]>();
            NextDataIndex = new Dictionary<string, int>();

            vLinesForText = new List<ScottPlot.Plottable.VLine>();
            // The crosshair belongs to the old plot, so SetCrossHair adds a new one to this plot.
            CrossHair = null;

            // Removes the previous plot control from the grid before the new one is added.
            x_gridWpfPlot.Children.Clear();
            wpfPlot1 = new ScottPlot.WpfPlot();
            wpfPlot1.MouseMove += OnMouseMove;
            wpfPlot1.MouseDoubleClick += wpfPlot1_MouseDoubleClick;
            wpfPlot1.PreviewMouseWheel += OnMouseWheel;
            wpfPlot1.PreviewMouseLeftButtonDown += WpfPlot1_MouseLeftButtonDown;

            x_gridWpfPlot.Children.Add(wpfPlot1);
        }

        /// <summary>
        /// In full-length mode a click switches to the free mode, so Render stops refitting the
        /// view the user is about to drag. In the fixed-window mode the press is marked handled,
        /// which keeps it from the plot's normal mouse handlers.
        /// </summary>
        private void WpfPlot1_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (AutoAxisCheckbox1.IsChecked == true)
            {
                AutoAxisCheckbox1.IsChecked = false;
                AutoAxisCheckbox3.IsChecked = true;
            }
            if (AutoAxisCheckbox2.IsChecked == true)
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// In the fixed-window mode the wheel changes the window length instead of zooming. Wheel
        /// up shortens the window, so "5" becomes "4", and "1" stays at 1 through the clamp. If the
        /// text does not parse, the event is left alone and the plot zooms as usual.
        /// </summary>
        private void OnMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (AutoAxisCheckbox1.IsChecked == true)
            {
                AutoAxisCheckbox1.IsChecked = false;
                AutoAxisCheckbox3.IsChecked = true;
            }
            if (AutoAxisCheckbox2.IsChecked == true)
            {
                if (int.TryParse(x_FixMinTb.Text, out int value))
                {
                    if (e.Delta > 0) value -= 1;
                    else value += 1;
                    if (value <= 0) value = 1;

                    x_FixMinTb.Text = value.ToString();
                    e.Handled = true;
                }
            }
        }

        public void RemoveAllVerticalLine()
        {
            foreach (var vLine in vLinesForText) wpfPlot1.Plot.Remove(vLine);
        }

        /// <summary>
        /// Despite its name, this adds a dotted vertical line at X = v whose label shows the text
        /// v1 on the opposite axis.
        /// </summary>
        private void AddCrossHair(double v, string v1)
        {
            ScottPlot.Plottable.VLine vline = wpfPlot1.Plot.AddVerticalLine(v, color: CMN_FUNC.GetColorWithFarFrom(new List<System.Drawing.Color>() { System.Drawing.Color.Black }), lineWidth: 1f, style: ScottPlot.LineStyle.Dot);
            vline.PositionLabel = true;
            vline.PositionFormatter = (x) => $"{v1}";
            vline.PositionLabelOppositeAxis = true;
            vLinesForText.Add(vline);
        }

        /// <summary>
        /// v1 is the X value (an OA date) and v2 is the Y value. The call does nothing while no
        /// series exist; otherwise coinName must already be registered. A point whose X is not
        /// strictly after the last stored X is logged and dropped, which keeps each X array
        /// increasing.
        /// </summary>
        public void AddXYGraph(string coinName, double v1, double v2)
        {
            if (NextDataIndex.Count == 0) return;
            if (NextDataIndex[coinName] > 0)
            {
                // x 시간이 이전과 같거나 뒤로 올때 Drop
                if (GraphXposDic[coinName][NextDataIndex[coinName] - 1] >= v1)
                {
                    Console.WriteLine($"[{coinName}] xs[{NextDataIndex[coinName] - 1}]={DateTime.FromOADate(GraphXposDic[coinName][NextDataIndex[coinName] - 1])} but xs[{NextDataIndex[coinName]}]={DateTime.FromOADate(v1)}");
                    return;
                }
            }

            // When the buffer is full, it shifts left and the oldest point is lost. For example,
            // with capacity 3 and [a,b,c], the index drops to 2, the arrays become [b,c,c], and
            // the write below gives [b,c,new].
            if (NextDataIndex[coinName] >= XPosCnt)
            {
                // SignalPlotXY에서 이전 값 Deque하고 인덱스 밀어주기
                NextDataIndex[coinName]--;
                for (int i = 0; i < NextDataIndex[coinName]; i++)
                {
                    GraphYposDic[coinName][i] = GraphYposDic[coinName][i + 1];
                    GraphXposDic[coinName][i] = GraphXposDic[coinName][i + 1];
                }
            }

            // Rendering stops at the slot about to be written, so the zero-filled tail of a buffer
            // that is not full is left out.
            GraphPlotXYDic[coinName].MaxRenderIndex = NextDataIndex[coinName];

            GraphXposDic[coinName][NextDataIndex[coinName]] = v1;
            GraphYposDic[coinName][NextDataIndex[coinName]] = v2;
            NextDataIndex[coinName]++;
        }

        /// <summary>
        /// Creates a crosshair only when none exists; SetWpfPlot clears the field so each new plot
        /// gets its own. The vertical label shows X as a date and time, and it shows "zero" at 0,
        /// which is where the crosshair starts.
        /// </summary>
        private void SetCrossHair()
        {
            if (CrossHair == null)
            {
                CrossHair = wpfPlot1.Plot.AddCrosshair(0, 0);
                CrossHair.HorizontalLine.PositionFormatter = pos => $"{pos:F2}";
                CrossHair.VerticalLine.PositionFormatter = pos =>
                {
                    if (pos == 0) return "zero";
                    return DateTime.FromOADate(Math.Abs(pos)).ToString("yy/MM/dd\n HH:mm:ss.fff");
                };

                CrossHair.VerticalLine.PositionLabelOppositeAxis = false;

                CrossHair.Color = System.Drawing.Color.Green;
            }
        }

        private void SetXYofCrossHair(ref ScottPlot.Plottable.Crosshair _Crosshair, double _X_, double _Y_)
        {
            _Crosshair.X = _X_;
            _Crosshair.Y = _Y_;
        }

        /// <summary>
        /// The key must be new, because Dictionary.Add throws on a duplicate. The arrays start
        /// zeroed, and Render, Full_LengthMode and GetDataLimitsX treat zero X values as empty
        /// slots.
        /// </summary>
        public void AddSignalPlotXYGraph(string key)
        {
            XPosCnt = CMN_VAR.MAX_INDEX;

            GraphPlotXYDic.Add(key, new ScottPlot.Plottable.SignalPlotXY());
            GraphXposDic.Add(key, new double[XPosCnt]);
            GraphYposDic.Add(key, new double[XPosCnt]);



            // Replaces the placeholder entry added above with the series actually added to the
            // plot.
            GraphPlotXYDic[key] = wpfPlot1.Plot.AddSignalXY(GraphXposDic[key], GraphYposDic[key]);
            NextDataIndex[key] = 0;

            GraphPlotXYDic[key].LineWidth = 2;
        }

        /// <summary>
        /// The new line is written back through the ref, so passing the same variable again removes
        /// the earlier line first. The label shows dt to the minute on the opposite axis.
        /// </summary>
        public void SetVLine(ref ScottPlot.Plottable.VLine vline, DateTime dt, Color color)
        {
            // CAUTION : if same line exists, it would overlap each other
            //           if you wwan to use same line, you must remove or update

            if (vline != null) wpfPlot1.Plot.Remove(vline);
            vline = wpfPlot1.Plot.AddVerticalLine(dt.ToOADate(), color: color, lineWidth: 1f, style: ScottPlot.LineStyle.Dash);
            vline.PositionLabel = true;
            vline.PositionFormatter = (x) => $"{dt.ToString("yy-MM-dd\nHH:mm")}";
            vline.PositionLabelOppositeAxis = true;
        }

        /// <summary>
        /// The key must exist, because the indexer throws otherwise. The chart is redrawn at once
        /// rather than waiting for the timer.
        /// </summary>
        public void RemoveSignalPlotXYGraph(string key)
        {
            wpfPlot1.Plot.Remove(GraphPlotXYDic[key]);
            GraphPlotXYDic.Remove(key);
            GraphXposDic.Remove(key);
            GraphYposDic.Remove(key);
            NextDataIndex.Remove(key);
            RefreshLock();
        }

        private void SetDesign()
        {
            wpfPlot1.Plot.Legend(enable: true, location: ScottPlot.Alignment.LowerRight);
            wpfPlot1.Plot.XAxis.DateTimeFormat(true);
            wpfPlot1.Plot.Style(ScottPlot.Style.Black);
            wpfPlot1.Plot.Palette = ScottPlot.Palette.ColorblindFriendly;
            // X is in days as OA dates, so this opens the view one day on each side of the current
            // time.
            wpfPlot1.Plot.SetAxisLimitsX(DateTime.Now.ToOADate() - 1, DateTime.Now.ToOADate() + 1);
        }

        private void SetXYLabel()
        {
            wpfPlot1.Plot.YLabel("Y Axis");
            wpfPlot1.Plot.XLabel("Time Stamp");
            wpfPlot1.Plot.Title("Line Graph");
        }

        private void SetHighLightedPoint()
        {
            HighlightedPoint = wpfPlot1.Plot.AddPoint(0, 0);
            HighlightedPoint.Color = Color.Red;
            HighlightedPoint.MarkerSize = 7;
            HighlightedPoint.MarkerLineWidth = 7;
            HighlightedPoint.MarkerShape = MarkerShape.openCircle;
            HighlightedPoint.IsVisible = false;
        }
        /// <summary>
        /// Any exception from Benchmark is logged instead of escaping the UI event handler.
        /// </summary>
        private void wpfPlot1_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                wpfPlot1.Plot.Benchmark(false);
            }
            catch (Exception ee)
            {
                Console.WriteLine($"{ee}");
            }

        }


        /// <summary>
        /// The free mode (Checked3) hides the minutes panel and fits the axes once. Then, when data
        /// exists, it narrows X to run from the earliest stored point to the latest, keeping the Y
        /// range from AxisAuto. Render does not refit in this mode.
        /// </summary>
        private void DisableAutoAxis(object sender, RoutedEventArgs e) // Checked3
        {
            if (wpfPlot1 == null) return;

            if (x_FixMinStackPanel.Visibility != Visibility.Collapsed) x_FixMinStackPanel.Visibility = Visibility.Collapsed;

            wpfPlot1.Plot.AxisAuto();
            if (GetDataLimitsX(out double xMin, out double xMax)) wpfPlot1.Plot.SetAxisLimits(xMin, xMax);
        }

        /// <summary>
        /// Moves the crosshair to the mouse and takes, from each series, the point nearest in X. It
        /// then highlights whichever of those is closest in plain axis units, so a gap of one day
        /// in X weighs the same as a gap of 1 in Y.
        /// </summary>
        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            // highlight the scatter point nearest to the mouse
            try
            {
                if (GraphPlotXYDic.Count == 0) return;

                (double mouseCoordX, double mouseCoordY) = wpfPlot1.GetMouseCoordinates();
                SetXYofCrossHair(ref CrossHair, mouseCoordX, mouseCoordY);

                Point targetPoint = new Point(mouseCoordX, mouseCoordY);
                Dictionary<string, Point> pointsDIct = new Dictionary<string, Point>();

                foreach (var _points in GraphPlotXYDic)
                {
                    var temp = GraphPlotXYDic[_points.Key].GetPointNearestX(mouseCoordX);
                    double dataX = temp.x;
                    double dataY = temp.y;
                    int dataIndex = temp.index;
                    pointsDIct.Add(_points.Key, new Point { X = dataX, Y = dataY });
                }

                // Find the closest point to the target point
                var closestPoint = FindClosestPoint(pointsDIct, targetPoint);
                var key = closestPoint.Key;
                var closestX = closestPoint.Value.X;
                var closestY = closestPoint.Value.Y;

                HighlightedPoint.MarkerColor = GraphPlotXYDic[key].Color;
                HighlightedPoint.X = closestX;
                HighlightedPoint.Y = closestY;
                HighlightedPoint.IsVisible = true;

                HighlightedPoint.Label = $"{key} [{closestY:0.00}]";

                // Redraws directly, not through RefreshLock.
                wpfPlot1.Refresh();
            }
            catch (Exception err)
            {
                Console.WriteLine(err.ToString());
            }
        }

        /// <summary>
        /// Needs at least one entry, because ElementAt(0) throws on an empty dictionary;
        /// OnMouseMove checks the count first. Since the comparison is strictly less-than, a tie
        /// keeps the entry met earlier.
        /// </summary>
        private KeyValuePair<string, Point> FindClosestPoint(Dictionary<string, Point> points, Point targetPoint)
        {
            Point closestPoint = points.ElementAt(0).Value;
            string key = points.ElementAt(0).Key;
            double closestDistance = Math.Sqrt(Math.Pow(targetPoint.X - closestPoint.X, 2) + Math.Pow(targetPoint.Y - closestPoint.Y, 2));

            foreach (var point in points)
            {
                string pKey = point.Key;
                Point currentPoint = point.Value;
                double distance = Math.Sqrt(Math.Pow(targetPoint.X - currentPoint.X, 2) + Math.Pow(targetPoint.Y - currentPoint.Y, 2));

                if (distance < closestDistance)
                {
                    key = point.Key;
                    closestPoint = currentPoint;
                    closestDistance = distance;
                }
            }

            return new KeyValuePair<string, Point>(key, closestPoint);
        }

        /// <summary>
        /// Stops the render timer; the owner calls this when the control closes.
        /// </summary>
        public void UC_ClosedEvent()
        {
            Console.WriteLine("UC_ClosedEvent()");
            _renderTimer?.Stop();
        }

        /// <summary>
        /// DispatcherTimer ticks on the UI thread, so Render can read the check boxes and the text
        /// box directly.
        /// </summary>
        private void SetRenderTimer()
        {
            _renderTimer = new System.Windows.Threading.DispatcherTimer();
            _renderTimer.Interval = TimeSpan.FromMilliseconds(200);
            _renderTimer.Tick += Render;
            _renderTimer.Start();
        }

        /// <summary>
        /// With no series, this returns before refreshing. Otherwise the chosen mode sets the
        /// limits and the chart is always refreshed.
        /// </summary>
        private void Render(object sender, EventArgs e)
        {
            if (GraphPlotXYDic.Count == 0) return;

            if (AutoAxisCheckbox1.IsChecked == true) Full_LengthMode();
            if (AutoAxisCheckbox2.IsChecked == true)
            {
                var allValues = GraphXposDic.Values.SelectMany(arr => arr).Where(x => x != 0);
                // The TextBox takes typed digits only and refills "1" when cleared, but pasted
                // text or a number too long for an int does not parse: the view is then left as
                // it is.
                if (allValues.Any() && int.TryParse(x_FixMinTb.Text, out int fixMin))
                {
                    var xMin = allValues.Min();
                    var xMax = allValues.Max();


                    // The window start is fixMin minutes before now; for example, "5" gives now
                    // minus 300 seconds.
                    var atMinuteAgo = DateTime.Now.AddSeconds(-1 * (fixMin * 60)).ToOADate();
                    // Each series skips its own Y values up to its first X inside the window. If
                    // none of its X is newer than the window start, the index is -1, and Skip(-1)
                    // skips nothing.
                    var allYValues = GraphYposDic.SelectMany(kv => kv.Value.Skip(Array.FindIndex(GraphXposDic[kv.Key], x => x > atMinuteAgo)).Where(x => x != 0));
                    // DefaultIfEmpty turns an empty set into a single 0, so Min and Max do not
                    // throw; both then equal 0 and the check below skips the update.
                    var yMin = allYValues.DefaultIfEmpty().Min();
                    var yMax = allYValues.DefaultIfEmpty().Max();

                    // The view is changed only when X and Y both span a real range; a single point
                    // or a flat line leaves it as it is.
                    if (xMin != 0 && xMin < xMax && yMin < yMax)
                    {
                        // The right edge is 60 seconds after now.
                        var xMax_plus_1s = DateTime.Now.AddSeconds(1 * (60)).ToOADate();
                        // Pads 20% below and 10% above the Y range; for example, Y from 100 to 110
                        // gives limits of 98 and 111.
                        var yMin_minus_0_5 = yMin - (yMax - yMin) * 0.2;
                        var yMax_plus_1 = yMax + (yMax - yMin) * 0.1;


                        wpfPlot1.Plot.SetAxisLimits(atMinuteAgo, xMax_plus_1s, yMin_minus_0_5, yMax_plus_1);
                    }
                }
            }
            RefreshLock();
        }

        /// <summary>
        /// Fits both axes to every stored point. It skips the update when the data has no spread in
        /// X or in Y.
        /// </summary>
        public void Full_LengthMode()
        {
            var allValues = GraphXposDic.Values.SelectMany(arr => arr).Where(x => x != 0);
            if (allValues.Any())
            {
                var xMin = allValues.Min();
                var xMax = allValues.Max();
                // Only the filled slots of each series count, so the zeros of a buffer that is
                // not yet full do not pull yMin to 0.
                var allYValues = GraphYposDic.SelectMany(kv => kv.Value.Take(NextDataIndex[kv.Key]));
                var yMin = allYValues.Min();
                var yMax = allYValues.Max();

                if (xMin != 0 && xMin < xMax && yMin < yMax)
                {
                    wpfPlot1.Plot.SetAxisLimits(xMin, xMax, yMin, yMax);
                }
            }
        }

        /// <summary>
        /// Takes xMin from slot 0 of each series, which holds its oldest point because shifting
        /// keeps the oldest at 0, and skips zero. It takes xMax from each series' last filled slot.
        /// It returns false when no series exist or none holds a point.
        /// </summary>
        private bool GetDataLimitsX(out double xMin, out double xMax)
        {
            xMin = double.PositiveInfinity;
            xMax = double.NegativeInfinity;


            foreach (var kvp in GraphXposDic)
            {
                if (GraphXposDic[kvp.Key][0] < xMin && GraphXposDic[kvp.Key][0] != 0) xMin = GraphXposDic[kvp.Key][0];
                if (NextDataIndex[kvp.Key] > 0)
                {
                    if (GraphXposDic[kvp.Key][NextDataIndex[kvp.Key] - 1] > xMax) xMax = GraphXposDic[kvp.Key][NextDataIndex[kvp.Key] - 1];
                }
            }

            if (xMin != double.PositiveInfinity && xMax != double.NegativeInfinity) return true;
            else return false;
        }


        /// <summary>
        /// Full-length mode (Checked1) fits the axes once and hides the panel; from then on Render
        /// refits on every tick.
        /// </summary>
        private void Mode_Click(object sender, RoutedEventArgs e) // Checked1
        {
            if (wpfPlot1 == null) return;
            wpfPlot1?.Plot?.AxisAuto();
            if (x_FixMinStackPanel.Visibility != Visibility.Collapsed) x_FixMinStackPanel.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// The fixed-window mode (Checked2) shows the minutes panel, whose value Render reads on
        /// every tick.
        /// </summary>
        private void FixMode_Click(object sender, RoutedEventArgs e) // Checked2
        {
            if (wpfPlot1 == null) return;
            wpfPlot1?.Plot?.AxisAuto();
            if (x_FixMinStackPanel.Visibility == Visibility.Collapsed) x_FixMinStackPanel.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Rejects typed input that holds any non-digit; an empty composition string passes.
        /// </summary>
        private void NumberTextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            e.Handled = !IsTextNumeric(e.Text);
        }

        private static bool IsTextNumeric(string text)
        {
            Regex regex = new Regex("[^0-9]+");
            return !regex.IsMatch(text);
        }

        private void IncreaseNumber(object sender, RoutedEventArgs e)
        {
            if (int.TryParse(x_FixMinTb.Text, out int value))
            {
                value++;
                x_FixMinTb.Text = value.ToString();
            }
        }

        /// <summary>
        /// The lower bound is 1 minute, the same clamp the wheel handlers use.
        /// </summary>
        private void DecreaseNumber(object sender, RoutedEventArgs e)
        {
            if (int.TryParse(x_FixMinTb.Text, out int value))
            {
                value--;
                if (value <= 0) value = 1;
                x_FixMinTb.Text = value.ToString();
            }
        }

        /// <summary>
        /// Refills an emptied box with "1" and puts the caret at the end so typing continues after
        /// it. Setting Text fires this handler again, but the text is then no longer empty.
        /// </summary>
        private void x_FixMinTb_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(x_FixMinTb.Text))
            {
                x_FixMinTb.Text = "1";
                x_FixMinTb.CaretIndex = x_FixMinTb.Text.Length;
            }
        }

        /// <summary>
        /// Over the panel, wheel up raises the value ("5" becomes "6"), the reverse of the plot's
        /// wheel handler; the floor is 1.
        /// </summary>
        private void x_FixMinStackPanel_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (int.TryParse(x_FixMinTb.Text, out int value))
            {
                if (e.Delta > 0) value += 1;
                else value -= 1;
                if (value <= 0) value = 1;

                x_FixMinTb.Text = value.ToString();
                e.Handled = true;
            }
        }


        /// <summary>
        /// Errors from Refresh are logged rather than thrown, so a failed draw does not break the
        /// timer tick or the caller.
        /// </summary>
        public void RefreshLock()
        {
            lock (refresh_obj)
            {
                try
                {
                    wpfPlot1.Refresh();
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Fail, RefreshLock Error \n" + ex.ToString());
                }
            }
        }
    }
}
