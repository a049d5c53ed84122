// Plain stand-in for the OxyPlot.Wpf canvas renderer: draws lines, polygons and texts as WPF shapes.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace OxyPlot.Wpf
{
    /// <summary>Renders a plot model onto a canvas.</summary>
    public class CanvasRenderContext : RenderContextBase
    {
        private readonly Canvas _canvas;

        public CanvasRenderContext(Canvas canvas)
        {
            _canvas = canvas;
            RendersToScreen = true;
        }

        public TextFormattingMode TextFormattingMode { get; set; }

        private static Brush ToBrush(OxyColor color) =>
            color.IsVisible() ? new SolidColorBrush(Color.FromArgb(color.A, color.R, color.G, color.B)) : null;

        private static PointCollection ToPoints(IList<ScreenPoint> points) =>
            new PointCollection(points.Select(p => new Point(p.X, p.Y)));

        /// <summary>
        /// This stub ignores lineJoin and aliased, so every line gets WPF's default miter join and
        /// anti-aliasing, whereas OxyPlot.Wpf applies the join and turns off anti-aliasing for
        /// aliased lines.
        /// </summary>
        public override void DrawLine(IList<ScreenPoint> points, OxyColor stroke, double thickness, double[] dashArray,
            LineJoin lineJoin, bool aliased)
        {
            if (!stroke.IsVisible() || thickness <= 0 || points.Count < 2)
                return;
            _canvas.Children.Add(new Polyline
            {
                Points = ToPoints(points), Stroke = ToBrush(stroke), StrokeThickness = thickness,
                StrokeDashArray = dashArray == null ? null : new DoubleCollection(dashArray.Select(d => d / thickness))
            });
        }

        /// <summary>
        /// Only fill, stroke and thickness reach the polygon. The dash array, join and aliasing
        /// that OxyPlot.Wpf applies are dropped here.
        /// </summary>
        public override void DrawPolygon(IList<ScreenPoint> points, OxyColor fill, OxyColor stroke, double thickness,
            double[] dashArray, LineJoin lineJoin, bool aliased)
        {
            _canvas.Children.Add(new Polygon
            {
                Points = ToPoints(points), Fill = ToBrush(fill), Stroke = ToBrush(stroke), StrokeThickness = thickness
            });
        }

        /// <summary>
        /// This stub ignores maxSize, so long texts are not clipped as they are in OxyPlot.Wpf.
        /// </summary>
        public override void DrawText(ScreenPoint p, string text, OxyColor fill, string fontFamily, double fontSize,
            double fontWeight, double rotation, HorizontalAlignment halign, VerticalAlignment valign, OxySize? maxSize)
        {
            if (string.IsNullOrEmpty(text))
                return;
            var size = MeasureText(text, fontFamily, fontSize, fontWeight);
            var block = new TextBlock
            {
                Text = text, Foreground = ToBrush(fill), FontSize = fontSize,
                FontWeight = System.Windows.FontWeight.FromOpenTypeWeight((int) fontWeight)
            };
            if (fontFamily != null)
                block.FontFamily = new FontFamily(fontFamily);
            TextOptions.SetTextFormattingMode(block, TextFormattingMode);
            var dx = halign == HorizontalAlignment.Center ? -size.Width / 2 : halign == HorizontalAlignment.Right ? -size.Width : 0;
            var dy = valign == VerticalAlignment.Middle ? -size.Height / 2 : valign == VerticalAlignment.Bottom ? -size.Height : 0;
            var transform = new TransformGroup();
            transform.Children.Add(new TranslateTransform(dx, dy));
            transform.Children.Add(new RotateTransform(rotation));
            transform.Children.Add(new TranslateTransform(p.X, p.Y));
            block.RenderTransform = transform;
            _canvas.Children.Add(block);
        }

        public override OxySize MeasureText(string text, string fontFamily, double fontSize, double fontWeight)
        {
            if (string.IsNullOrEmpty(text))
                return OxySize.Empty;
            var formatted = new FormattedText(text, CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
                new Typeface(new FontFamily(fontFamily ?? "Segoe UI"), FontStyles.Normal,
                    System.Windows.FontWeight.FromOpenTypeWeight((int) fontWeight), FontStretches.Normal),
                fontSize, Brushes.Black, 1.0);
            return new OxySize(formatted.WidthIncludingTrailingWhitespace, formatted.Height);
        }
    }
}
