using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Documents;
using TordeZo.BuildingAcoustics.Properties;

namespace TordeZo.BuildingAcoustics.UI
{
    /// <summary>
    /// Turns a label in math markup into runs. An underscore starts a subscript, which runs up to
    /// the next space, line break, '(', ')', ';' or '=': "R'_w (C;C_tr) = 52 (-1;-4) dB" or
    /// "D_nT,w". Nicknames may not contain an underscore for this reason. The parameter is the
    /// font size; subscripts are drawn at 10/12 of it, as the report's own subscripts.
    /// </summary>
    public class MathTextConverter : IValueConverter
    {
        private const string SubscriptEnd = " \n\r();=";

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var text = value as string ?? string.Empty;
            var fontSize = parameter is double size ? size : 12.0;
            var inlines = new List<Inline>();

            var start = 0;
            while (start < text.Length)
            {
                var underscore = text.IndexOf('_', start);
                var end = underscore < 0 ? text.Length : underscore;
                if (end > start)
                    inlines.Add(new Run(text.Substring(start, end - start)) {FontSize = fontSize, BaselineAlignment = BaselineAlignment.Baseline});
                if (underscore < 0)
                    break;

                start = underscore + 1;
                end = text.IndexOfAny(SubscriptEnd.ToCharArray(), start);
                if (end < 0)
                    end = text.Length;
                if (end > start)
                    inlines.Add(new Run(text.Substring(start, end - start)) {FontSize = fontSize * 10 / 12, BaselineAlignment = BaselineAlignment.Subscript});
                start = end;
            }

            return inlines;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// The report's units and templates (e.g. "measureTemplateArea", "value_hertz"), looked up
        /// in the program's resources so that they follow the UI language.
        /// </summary>
        public static string LocalizedStringByKey(string key)
        {
            return Resources.ResourceManager.GetString(key, Resources.Culture);
        }
    }
}
