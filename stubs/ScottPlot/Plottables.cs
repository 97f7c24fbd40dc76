// Plain stand-in for ScottPlot.WPF 4 (assembly ScottPlot.WPF): the plottables the program adds.
// They keep what they are given and draw nothing.
using System;
using System.Drawing;

namespace ScottPlot.Plottable
{
    /// <summary>
    /// IPlottable is an empty marker here, whereas ScottPlot 4's interface carries rendering,
    /// axis-limit and visibility members. Each class keeps only the properties the program sets,
    /// and Crosshair passes its X, Y and Color through to its two lines.
    /// </summary>
    public interface IPlottable
    {
    }

    public class SignalPlotXY : IPlottable
    {
        /// <summary>Kept by reference: the caller writes new points into these arrays.</summary>
        public double[] Xs { get; set; } = new double[0];
        public double[] Ys { get; set; } = new double[0];
        /// <summary>The last index drawn.</summary>
        public int MaxRenderIndex { get; set; }
        public Color Color { get; set; }
        public Color LineColor { get => Color; set => Color = value; }
        public double LineWidth { get; set; } = 1;

        /// <summary>
        /// The drawn point (index 0 to MaxRenderIndex) whose X is nearest to x. Xs is sorted, so
        /// a binary search finds the neighbours of x.
        /// </summary>
        public (double x, double y, int index) GetPointNearestX(double x)
        {
            int last = Math.Min(MaxRenderIndex, Xs.Length - 1);
            int index = Array.BinarySearch(Xs, 0, last + 1, x);
            if (index < 0)
            {
                index = ~index;
                if (index > last || (index > 0 && x - Xs[index - 1] <= Xs[index] - x))
                    index--;
            }
            return (Xs[index], Ys[index], index);
        }
    }

    public class AxisLine : IPlottable
    {
        public double Position { get; set; }
        public Color Color { get; set; }
        public float LineWidth { get; set; } = 1;
        public LineStyle? LineStyle { get; set; }
        public bool PositionLabel { get; set; }
        public Func<double, string> PositionFormatter { get; set; } = position => position.ToString();
        public bool PositionLabelOppositeAxis { get; set; }
    }

    public class VLine : AxisLine
    {
        public double X { get => Position; set => Position = value; }
    }

    public class HLine : AxisLine
    {
        public double Y { get => Position; set => Position = value; }
    }

    public class Crosshair : IPlottable
    {
        public VLine VerticalLine { get; } = new VLine();
        public HLine HorizontalLine { get; } = new HLine();
        public double X { get => VerticalLine.X; set => VerticalLine.X = value; }
        public double Y { get => HorizontalLine.Y; set => HorizontalLine.Y = value; }

        public Color Color
        {
            get => VerticalLine.Color;
            set
            {
                VerticalLine.Color = value;
                HorizontalLine.Color = value;
            }
        }
    }

    public class MarkerPlot : IPlottable
    {
        public double X { get; set; }
        public double Y { get; set; }
        public Color Color { get; set; }
        public Color MarkerColor { get => Color; set => Color = value; }
        public float MarkerSize { get; set; } = 5;
        public float MarkerLineWidth { get; set; } = 1;
        public MarkerShape MarkerShape { get; set; }
        public bool IsVisible { get; set; } = true;
        public string Label { get; set; }
    }

    public class BarPlot : IPlottable
    {
        public double[] Values { get; set; }
        public double PositionOffset { get; set; }
        public Color FillColor { get; set; }
    }
}
