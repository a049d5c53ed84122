// Plain stand-in for the OxyPlot.Wpf exporters: render the model on a canvas, then to a bitmap or XAML.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace OxyPlot.Wpf
{
    internal static class CanvasExport
    {
        internal static Canvas Render(IPlotModel model, double width, double height, OxyColor background)
        {
            var canvas = new Canvas
            {
                Width = width, Height = height,
                Background = new SolidColorBrush(Color.FromArgb(background.A, background.R, background.G, background.B))
            };
            PlotView.Draw(model, canvas, width, height, true);
            canvas.Measure(new Size(width, height));
            canvas.Arrange(new Rect(0, 0, width, height));
            canvas.UpdateLayout();
            return canvas;
        }
    }

    /// <summary>Exports a plot model to a bitmap.</summary>
    public class PngExporter
    {
        public static BitmapSource ExportToBitmap(IPlotModel model, int width, int height, OxyColor background, double resolution = 96)
        {
            var canvas = CanvasExport.Render(model, width, height, background);
            var bitmap = new RenderTargetBitmap((int) (width * resolution / 96), (int) (height * resolution / 96),
                resolution, resolution, PixelFormats.Pbgra32);
            bitmap.Render(canvas);
            return bitmap;
        }
    }

    /// <summary>Exports a plot model to XAML text.</summary>
    public class XamlExporter
    {
        public static string ExportToString(IPlotModel model, double width, double height, OxyColor background) =>
            XamlWriter.Save(CanvasExport.Render(model, width, height, background));
    }
}
