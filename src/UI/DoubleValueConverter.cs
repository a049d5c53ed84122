using System;
using System.Globalization;
using System.Windows.Data;

namespace TordeZo.BuildingAcoustics.UI
{
    /// <summary>
    /// Formats a band value with one decimal in the given culture; NaN (no value) gives an empty
    /// text, as in NaNDoubleBox.
    /// </summary>
    public class DoubleValueConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is double d && !double.IsNaN(d) ? d.ToString("F1", culture) : string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
