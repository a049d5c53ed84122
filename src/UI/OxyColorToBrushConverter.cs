/*
 * Turns a series' OxyColor into a frozen WPF SolidColorBrush with the same alpha and colour
 * channels. Any other value gives null, and converting back throws.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;
using OxyPlot;

namespace TordeZo.BuildingAcoustics.UI
{
    /// <summary>
    /// Turns a series' OxyColor into a WPF brush of the same colour.
    /// </summary>
    public class OxyColorToBrushConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is OxyColor color))
                return null;
            var brush = new SolidColorBrush(Color.FromArgb(color.A, color.R, color.G, color.B));
            // A frozen brush is read-only, so one instance can be shared between bindings and
            // threads.
            brush.Freeze();
            return brush;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
