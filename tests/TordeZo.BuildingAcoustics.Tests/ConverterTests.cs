/*
 * Checks that the UI value converters turn numbers and device serial numbers into display text,
 * using one normal value and one empty case for each.
 */
using System.Globalization;
using TordeZo.BuildingAcoustics.Properties;
using TordeZo.BuildingAcoustics.UI;
using Xunit;

namespace TordeZo.BuildingAcoustics.Tests
{
    public class ConverterTests
    {
        [Theory]
        [InlineData(52.34, "52.3", "52")]
        [InlineData(double.NaN, "", "")]
        public void BandValuesKeepOneDecimalTermsNoneAndNaNIsEmpty(double value, string band, string term)
        {
            // Each value goes through both converters. For example, 52.34 shows as 52.3 with one
            // decimal and as 52 with none, and NaN gives an empty string from both.
            Assert.Equal(band, new DoubleValueConverter().Convert(value, typeof(string), null, CultureInfo.InvariantCulture));
            Assert.Equal(term, new DoubleNoDecimalValueConverter().Convert(value, typeof(string), null, CultureInfo.InvariantCulture));
        }

        [Theory]
        [InlineData("A2A-12345-E0", true)]
        [InlineData(null, false)]
        public void DeviceSerialNumberBecomesTheGroupHeader(string serial, bool header)
        {
            // The header is the localized serial-number label, then ": ", then the serial. A null
            // serial must give an empty string, not a label with nothing after it.
            var expected = header ? Resources.Text_SerialNumber + ": " + serial : string.Empty;
            Assert.Equal(expected, new DeviceSnConverter().Convert(serial, typeof(string), null, CultureInfo.InvariantCulture));
        }
    }
}
