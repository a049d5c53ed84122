using System;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace TordeZo.BuildingAcoustics.UI
{
    /// <summary>
    /// A numeric box on RangeBase's Minimum, Maximum, Value and steps. The template must supply a
    /// TextBoxRange named PART_TextBox; its text is parsed when focus leaves it, and the mouse
    /// wheel steps the value. DoubleBox overrides the formatting and parsing.
    /// </summary>
    [TemplatePart(Name = "PART_TextBox", Type = typeof(TextBoxRange))]
    public class ValueBox : RangeBase
    {
        #region constructor
        static ValueBox()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ValueBox), new FrameworkPropertyMetadata(typeof(ValueBox)));
            // RangeBase's default range 0..1 would clamp every value typed into the box, and
            // microphone corrections may be negative.
            MinimumProperty.OverrideMetadata(typeof(ValueBox), new FrameworkPropertyMetadata(-1000.0));
            MaximumProperty.OverrideMetadata(typeof(ValueBox), new FrameworkPropertyMetadata(1000.0));
        }
        #endregion

        #region textbox property
        protected TextBoxRange _textBox;

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            _textBox = GetTemplateChild("PART_TextBox") as TextBoxRange;
            if (_textBox == null)
                return;
            UpdateTextBox();

            _textBox.LostFocus += (o, m) => { ParseInsertedText(); UpdateTextBox(); };

            _textBox.PreviewMouseWheel += (o, m) =>
            {
                Value = Math.Max(Minimum, Math.Min(Maximum, WheelValue((m.Delta > 0) ? 1 : -1)));
                UpdateTextBox();
                _textBox.SelectAll();
            };
        }

        protected override void OnValueChanged(double oldValue, double newValue)
        {
            base.OnValueChanged(oldValue, newValue);
            UpdateTextBox();
        }
        #endregion

        #region handlers for parsing and update
        protected virtual void UpdateTextBox()
        {
            if (_textBox == null) return;
            _textBox.Text = Value.ToString();
        }

        protected virtual double WheelValue(int e)
        {
            return Value + (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift) ? LargeChange : SmallChange) * e;
        }

        protected virtual void ParseInsertedText()
        {
            try
            {
                double temp = double.Parse(_textBox.Text);
                if (temp == Value) return;
                Value = Math.Max(Minimum, Math.Min(Maximum, temp));
            }
            catch (Exception) { }
        }
        #endregion
    }
}
