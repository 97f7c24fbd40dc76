// Plain stand-in for ScottPlot.WPF 4 (assembly ScottPlot.WPF): the plot model. It keeps the
// plottables, axis limits and settings it is given and draws nothing.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using ScottPlot.Plottable;

namespace ScottPlot
{
    /// <summary>
    /// Each Add method stores the plottable and returns it for the caller to style. Signal, point
    /// and bar plots take the next palette colour in turn, while vertical lines and crosshairs take
    /// none.
    /// </summary>
    public enum Alignment { LowerRight }

    public enum MarkerShape { openCircle }

    public enum LineStyle { Dot, Dash }

    public interface IStyle
    {
    }

    public static class Style
    {
        private class NamedStyle : IStyle
        {
        }

        public static IStyle Black { get; } = new NamedStyle();
    }

    public class Palette
    {
        /// <summary>The Okabe-Ito colour-blind safe colours, black left out.</summary>
        public static Palette ColorblindFriendly { get; } = new Palette(
            Color.FromArgb(230, 159, 0), Color.FromArgb(86, 180, 233), Color.FromArgb(0, 158, 115),
            Color.FromArgb(240, 228, 66), Color.FromArgb(0, 114, 178), Color.FromArgb(213, 94, 0),
            Color.FromArgb(204, 121, 167));

        private readonly Color[] colors;

        public Palette(params Color[] colors)
        {
            this.colors = colors;
        }

        public Color GetColor(int index) => colors[index % colors.Length];
    }

    public class Axis
    {
        public bool IsDateTime { get; private set; }

        public void DateTimeFormat(bool enable) => IsDateTime = enable;
    }

    public class Plot
    {
        private readonly List<IPlottable> plottables = new List<IPlottable>();
        private int nextColorIndex = 0;

        public double XMin { get; private set; } = -10;
        public double XMax { get; private set; } = 10;
        public double YMin { get; private set; } = -10;
        public double YMax { get; private set; } = 10;

        public Axis XAxis { get; } = new Axis();
        public Palette Palette { get; set; } = Palette.ColorblindFriendly;
        public IStyle CurrentStyle { get; private set; }
        public bool LegendEnabled { get; private set; }
        public Alignment? LegendLocation { get; private set; }
        public string XAxisLabel { get; private set; }
        public string YAxisLabel { get; private set; }
        public string TitleText { get; private set; }
        public bool BenchmarkEnabled { get; private set; }

        private T Add<T>(T plottable) where T : IPlottable
        {
            plottables.Add(plottable);
            return plottable;
        }

        public SignalPlotXY AddSignalXY(double[] xs, double[] ys)
        {
            return Add(new SignalPlotXY { Xs = xs, Ys = ys, MaxRenderIndex = xs.Length - 1, Color = Palette.GetColor(nextColorIndex++) });
        }

        public VLine AddVerticalLine(double x, Color color, float lineWidth, LineStyle style)
        {
            return Add(new VLine { X = x, Color = color, LineWidth = lineWidth, LineStyle = style });
        }

        public Crosshair AddCrosshair(double x, double y)
        {
            return Add(new Crosshair { X = x, Y = y });
        }

        public MarkerPlot AddPoint(double x, double y)
        {
            return Add(new MarkerPlot { X = x, Y = y, Color = Palette.GetColor(nextColorIndex++) });
        }

        public BarPlot AddBar(double[] values)
        {
            return Add(new BarPlot { Values = values, FillColor = Palette.GetColor(nextColorIndex++) });
        }

        public void Remove(IPlottable plottable) => plottables.Remove(plottable);

        public void Legend(bool enable = true, Alignment? location = null)
        {
            LegendEnabled = enable;
            LegendLocation = location;
        }

        public void Style(IStyle style) => CurrentStyle = style;

        public void SetAxisLimits(double? xMin = null, double? xMax = null, double? yMin = null, double? yMax = null)
        {
            XMin = xMin ?? XMin;
            XMax = xMax ?? XMax;
            YMin = yMin ?? YMin;
            YMax = yMax ?? YMax;
        }

        public void SetAxisLimitsX(double xMin, double xMax) => SetAxisLimits(xMin, xMax);

        /// <summary>Fits the limits to the drawn points of every signal line.</summary>
        public void AxisAuto()
        {
            // Unlike ScottPlot 4, whose AxisAuto pads the fitted range (by default 5% horizontally
            // and 10% vertically) and weighs every plottable, this stub sets the exact minimum and
            // maximum of the drawn signal points, with no margin, and ignores the other
            // plottables.
            var points = plottables.OfType<SignalPlotXY>()
                .SelectMany(signal => Enumerable.Range(0, Math.Min(signal.MaxRenderIndex + 1, signal.Xs.Length))
                .Select(i => (x: signal.Xs[i], y: signal.Ys[i])))
                .ToList();
            if (points.Count == 0)
                return;
            SetAxisLimits(points.Min(p => p.x), points.Max(p => p.x), points.Min(p => p.y), points.Max(p => p.y));
        }

        public void XLabel(string label) => XAxisLabel = label;

        public void YLabel(string label) => YAxisLabel = label;

        public void Title(string title) => TitleText = title;

        public void Benchmark(bool enable) => BenchmarkEnabled = enable;
    }
}
