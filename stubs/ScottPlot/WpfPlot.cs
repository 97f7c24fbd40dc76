// Plain stand-in for ScottPlot.WPF 4 (assembly ScottPlot.WPF), which no registry here serves.
// It keeps what it is given (the arrays by reference, the axis limits, each new line the next
// palette colour) and draws nothing: a renderer is not rebuilt here.
using System.Windows.Controls;
using System.Windows.Input;

namespace ScottPlot
{
    public class WpfPlot : UserControl
    {
        public Plot Plot { get; } = new Plot();

        /// <summary>Draws nothing: the stand-in has no renderer.</summary>
        public void Refresh()
        {
        }

        /// <summary>Draws nothing: the stand-in has no renderer.</summary>
        public void Render()
        {
        }

        /// <summary>
        /// The mouse position mapped through the current axis limits onto the control's area.
        /// </summary>
        public (double x, double y) GetMouseCoordinates()
        {
            System.Windows.Point position = Mouse.GetPosition(this);
            double x = Plot.XMin + position.X / ActualWidth * (Plot.XMax - Plot.XMin);
            double y = Plot.YMax - position.Y / ActualHeight * (Plot.YMax - Plot.YMin);
            return (x, y);
        }
    }
}
