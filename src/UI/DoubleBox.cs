/*
 * Specializes ValueBox into a numeric entry whose shown text and precision follow a .NET numeric
 * format string, and which can show one chosen value as an empty box. A StringFormat change rounds
 * Value to the format's decimals and redraws the text. ParseInsertedText turns typed text back
 * into a rounded, range-clamped Value, and WheelValue computes the next wheel step from the typed
 * text when it parses. SmallChange defaults to 0.1 for this type.
 */
using System;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace TordeZo.BuildingAcoustics.UI
{
    public class DoubleBox : ValueBox
    {
        #region properties

        // Dependency property - format data
        public static readonly DependencyProperty StringFormatProperty = DependencyProperty.Register("StringFormat", typeof(string), typeof(DoubleBox),
            new FrameworkPropertyMetadata("F1", FrameworkPropertyMetadataOptions.AffectsRender, (e, m) =>
            {
                // make sure we are the target
                DoubleBox v = e as DoubleBox;
                // Rounding before redrawing keeps Value at the precision the new format shows,
                // e.g. 2.456 under "0.0" becomes 2.5.
                if (v == null)
                    return;

                // round new value
                double x = Math.Round(v.Value, v.GetDecimals(), MidpointRounding.AwayFromZero);

                // update on change
                if (x != v.Value)
                    v.Value = x;

                // enforce new format
                v.UpdateTextBox();
            }));

        /// <summary>
        /// When true, a Value equal to EmptyStringValue is shown as an empty box, and an emptied
        /// box sets Value back to EmptyStringValue.
        /// </summary>
        public static readonly DependencyProperty UseEmptyStringProperty = DependencyProperty.Register("UseEmptyString", typeof(bool), typeof(DoubleBox), new PropertyMetadata(false));

        public static readonly DependencyProperty EmptyStringValueProperty = DependencyProperty.Register("EmptyStringValue", typeof(double), typeof(DoubleBox), new PropertyMetadata(0.0));

        public string StringFormat
        {
            get { return (string)GetValue(StringFormatProperty); }
            set { SetValue(StringFormatProperty, value); }
        }

        public bool UseEmptyString
        {
            get { return (bool)GetValue(UseEmptyStringProperty); }
            set { SetValue(UseEmptyStringProperty, value); }
        }

        public double EmptyStringValue
        {
            get { return (double)GetValue(EmptyStringValueProperty); }
            set { SetValue(EmptyStringValueProperty, value); }
        }
        #endregion

        #region constructor
        // constructor
        static DoubleBox()
        {
            SmallChangeProperty.OverrideMetadata(typeof(DoubleBox), new FrameworkPropertyMetadata(0.1, FrameworkPropertyMetadataOptions.AffectsMeasure));
        }
        #endregion

        #region getdecimal
        // locate decimals
        private int GetDecimals()
        {
            // Counts the characters after the first dot, e.g. "0.00" gives 2; with no dot, IndexOf
            // returns -1 and the whole format's length is taken.
            return StringFormat.Substring(StringFormat.IndexOf(".", System.StringComparison.InvariantCulture) + 1).Length;
        }
        #endregion

        #region handlers for parsing and update
        // update textbox
        protected override void UpdateTextBox()
        {
            if (_textBox == null) return;
            _textBox.Text = (UseEmptyString && Value == EmptyStringValue) ? string.Empty : Value.ToString(StringFormat);
        }
        // increment value
        protected override double WheelValue(int e)
        {
            double temp;
            // Starts from the typed text so an uncommitted edit is the one stepped; text that
            // fails to parse falls back to the stored Value.
            try { temp = Math.Round(double.Parse(_textBox.Text), GetDecimals(), MidpointRounding.AwayFromZero); }
            catch (Exception) { temp = Value; }
            return temp + (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift) ? LargeChange : SmallChange) * e;
        }
        // change value while typing
        protected override void ParseInsertedText()
        {
            // Any parse failure is swallowed, leaving Value unchanged.
            try
            {
                if (UseEmptyString && _textBox.Text == string.Empty) { Value = EmptyStringValue; return; }
                double temp = Math.Round(double.Parse(_textBox.Text), GetDecimals(), MidpointRounding.AwayFromZero);
                // An unchanged rounded value returns early; otherwise the result is clamped to
                // Minimum and Maximum before it is stored.
                if (temp == Value) return;
                Value = Math.Max(Minimum, Math.Min(Maximum, temp));
            }
            catch (Exception) { }
        }
        #endregion
    }
}
