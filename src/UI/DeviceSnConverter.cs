using System;
using System.Globalization;
using System.Windows.Data;
using TordeZo.BuildingAcoustics.Properties;

namespace TordeZo.BuildingAcoustics.UI
{
    /// <summary>
    /// Turns a device serial number into the header of its group in the measurement list; a
    /// measurement without a serial number gets an empty header.
    /// </summary>
    public class DeviceSnConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return string.IsNullOrEmpty(value as string) ? string.Empty : Resources.Text_SerialNumber + ": " + value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
