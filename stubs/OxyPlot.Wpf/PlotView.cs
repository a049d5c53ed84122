// Plain stand-in for the WPF renderer of OxyPlot 2.0 (OxyPlot.Wpf, not served by any registry here):
// the members the program calls (PlotView with Model and InvalidatePlot, CanvasRenderContext,
// PngExporter, XamlExporter) and the XAML namespace http://oxyplot.org/wpf. It draws the model's
// lines, polygons and texts as WPF shapes on a canvas; no interaction, tracker or zoom.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://oxyplot.org/wpf", "OxyPlot.Wpf")]

namespace OxyPlot.Wpf
{
    /// <summary>Shows a plot model on a canvas.</summary>
    public class PlotView : ContentControl, IPlotView
    {
        public static readonly DependencyProperty ModelProperty = DependencyProperty.Register(nameof(Model),
            typeof(PlotModel), typeof(PlotView), new PropertyMetadata(null, (d, e) => ((PlotView) d).OnModelChanged((PlotModel) e.OldValue)));

        private readonly Canvas _canvas = new Canvas {ClipToBounds = true};

        public PlotView()
        {
            Content = _canvas;
            SizeChanged += (s, e) => InvalidatePlot(false);
        }

        public PlotModel Model
        {
            get => (PlotModel) GetValue(ModelProperty);
            set => SetValue(ModelProperty, value);
        }

        public PlotModel ActualModel => Model;

        Model IView.ActualModel => Model;

        public IController ActualController => null;

        public OxyRect ClientArea => new OxyRect(0, 0, ActualWidth, ActualHeight);

        private void OnModelChanged(PlotModel oldModel)
        {
            ((IPlotModel) oldModel)?.AttachPlotView(null);
            ((IPlotModel) Model)?.AttachPlotView(this);
            InvalidatePlot();
        }

        /// <summary>Updates the model (with its data when asked) and draws it again.</summary>
        public void InvalidatePlot(bool updateData = true)
        {
            _canvas.Children.Clear();
            if (Model == null || ActualWidth <= 0 || ActualHeight <= 0)
                return;
            Draw(Model, _canvas, ActualWidth, ActualHeight, updateData);
        }

        internal static void Draw(IPlotModel model, Canvas canvas, double width, double height, bool updateData)
        {
            model.Update(updateData);
            model.Render(new CanvasRenderContext(canvas), width, height);
        }

        public void HideTracker()
        {
        }

        public void ShowTracker(TrackerHitResult trackerHitResult)
        {
        }

        public void SetClipboardText(string text) => Clipboard.SetText(text);

        public void SetCursorType(CursorType cursorType)
        {
        }

        public void HideZoomRectangle()
        {
        }

        public void ShowZoomRectangle(OxyRect rectangle)
        {
        }
    }
}
