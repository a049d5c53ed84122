/*
 * A WPF control that edits a double through a templated TextBoxRange, using NaN for an empty box.
 * Value, Minimum and Maximum are dependency properties kept consistent by change callbacks: a
 * bound change re-clamps Value, and each Value change raises the bubbling ValueChanged event and
 * redraws the text. Typed text is committed when the text box loses focus, the mouse wheel steps
 * by SmallChange or, with Shift, LargeChange, and StringFormat sets both the display format and
 * the rounding precision. Text handling waits for OnApplyTemplate to find PART_TextBox; before
 * that UpdateTextBox does nothing.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace TordeZo.BuildingAcoustics.UI
{
    /// <summary>
    /// PART_TextBox must be a TextBoxRange in the control template; without it the control shows no
    /// text and ignores wheel and focus forwarding.
    /// </summary>
    [DefaultProperty("Value"), DefaultEvent("ValueChanged"), TemplatePart(Name = "PART_TextBox", Type = typeof(TextBoxRange))]
    public class NaNDoubleBox : System.Windows.Controls.Control
    {
        #region value changed event
        // norm event
        [Category("Behavior")]
        public event RoutedPropertyChangedEventHandler<double> ValueChanged
        {
            add { AddHandler(ValueChangedEvent, value); }
            remove { RemoveHandler(ValueChangedEvent, value); }
        }

        // routed event
        public static readonly RoutedEvent ValueChangedEvent = EventManager.RegisterRoutedEvent("ValueChanged", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<double>), typeof(NaNDoubleBox));
        #endregion

        #region minimum
        // dependency property - forced minimum
        public static readonly DependencyProperty MinimumProperty = DependencyProperty.Register("Minimum", typeof(double), typeof(NaNDoubleBox),
            new FrameworkPropertyMetadata(0.0, (e, m) =>
            {
                // update maximum
                var n = (NaNDoubleBox)e;
                // Re-runs Maximum's coerce callback first so Value is clamped against the updated
                // upper bound; e.g. raising Minimum to 1500 with Maximum 1000 makes the effective
                // Maximum 1500 and then lifts Value to 1500.
                n.CoerceValue(MaximumProperty);

                // update value
                n.Value = CoerceValue(e, n.Value);
                n.OnMinimumChanged((double)m.OldValue, (double)m.NewValue);
            }), (o) => { return !double.IsInfinity((double)o); });

        [Category("Behavior")]
        [Bindable(true)]
        public double Minimum
        {
            get { return (double)GetValue(MinimumProperty); }
            set { SetValue(MinimumProperty, value); }
        }

        // virtual call
        protected virtual void OnMinimumChanged(double e, double m){}

        #endregion

        #region maximum
        // dependency property - forced maximum
        public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register("Maximum", typeof(double), typeof(NaNDoubleBox),
            new FrameworkPropertyMetadata(1000.0, (e, m) =>
            {
                // update value
                var n = (NaNDoubleBox)e;
                // A lowered Maximum pulls Value down into range before the virtual hook runs.
                n.Value = CoerceValue(e, n.Value);
                n.OnMaximumChanged((double)m.OldValue, (double)m.NewValue);
            }, (e, m) =>
            {
                // enforce bounding
                double x = ((NaNDoubleBox)e).Minimum;
                // Keeps Maximum at least Minimum; the locally set Maximum is kept and comes back
                // if Minimum later drops below it.
                return ((double)m < x) ? x : m;
            }), (o) => { return !double.IsInfinity((double)o); });

        [Category("Behavior")]
        [Bindable(true)]
        public double Maximum
        {
            get { return (double)GetValue(MaximumProperty); }
            set { SetValue(MaximumProperty, value); }
        }

        // virtual call
        protected virtual void OnMaximumChanged(double e, double m) {}
        #endregion

        #region value
        // dependency property - current state
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(double), typeof(NaNDoubleBox),
            new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.Journal | FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (e, m) =>
            {
                // add routed event - value updated
                var numeric = (NaNDoubleBox)e;
                // The event reports the clamped value, while the stored Value is what was set,
                // since this property has no coerce callback; the parse and wheel paths clamp
                // before setting. Infinity fails validation, but NaN passes.
                var newValue = CoerceValue(e, (double)m.NewValue);
                numeric.OnValueChanged((double)m.OldValue, newValue);

                // update display
                numeric.UpdateTextBox();
            }), (o) => { return !double.IsInfinity((double)o); });

        // reconcile to boundaries
        internal static double CoerceValue(DependencyObject e, double m)
        {
            // NaN fails both comparisons and is returned unchanged, so an empty box survives bound
            // changes; finite values outside the range snap to the nearer bound.
            var numeric = (NaNDoubleBox)e;
            double minimum = numeric.Minimum;
            var newValue = m;
            if (newValue < minimum)
                return minimum;
            double maximum = numeric.Maximum;
            if (newValue > maximum)
                return maximum;
            return m;
        }

        // routed event
        protected virtual void OnValueChanged(double e, double m)
        {
            // The routed event carries the old and new values and bubbles up from this control.
            var args = new RoutedPropertyChangedEventArgs<double>(e, m) { RoutedEvent = ValueChangedEvent };
            RaiseEvent(args);
        }

        [Category("Behavior")]
        [Bindable(true)]
        public double Value
        {
            get { return (double)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        #endregion

        #region large change
        // dependency property - large step value
        public static readonly DependencyProperty LargeChangeProperty = DependencyProperty.Register("LargeChange", typeof(double), typeof(NaNDoubleBox),
            new FrameworkPropertyMetadata(1.0), (o) => { return !double.IsInfinity((double)o) && ((double)o) >= 0.0; });

        /// <summary>
        /// Validation requires a finite, non-negative step; NaN is rejected because NaN &gt;= 0 is
        /// false.
        /// </summary>
        [Category("Behavior")]
        [Bindable(true)]
        public double LargeChange
        {
            get { return (double)GetValue(LargeChangeProperty); }
            set { SetValue(LargeChangeProperty, value); }
        }
        #endregion

        #region small change
        // dependency property - small step value
        public static readonly DependencyProperty SmallChangeProperty = DependencyProperty.Register("SmallChange", typeof(double), typeof(NaNDoubleBox),
            new FrameworkPropertyMetadata(0.1), (o) => { return !double.IsInfinity((double)o) && ((double)o) >= 0.0; });

        [Category("Behavior")]
        [Bindable(true)]
        public double SmallChange
        {
            get { return (double)GetValue(SmallChangeProperty); }
            set { SetValue(SmallChangeProperty, value); }
        }

        #endregion

        #region string formatted property

        // format string (used for showing in textbox)
        public static readonly DependencyProperty StringFormatProperty = DependencyProperty.Register("StringFormat", typeof(string), typeof(NaNDoubleBox),
            new FrameworkPropertyMetadata("F1", FrameworkPropertyMetadataOptions.AffectsRender, (e, m) =>
            {
                // make sure we are the target
                NaNDoubleBox v = e as NaNDoubleBox;
                // Rounding to the new format's decimals keeps Value equal to what is shown, e.g.
                // 2.456 under "0.0" becomes 2.5; a NaN Value stays NaN.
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

        public string StringFormat
        {
            get { return (string)GetValue(StringFormatProperty); }
            set { SetValue(StringFormatProperty, value); }
        }

        #endregion

        #region constructor
        // constructor
        static NaNDoubleBox()
        {
            // enforce styling
            DefaultStyleKeyProperty.OverrideMetadata(typeof(NaNDoubleBox), new FrameworkPropertyMetadata(typeof(NaNDoubleBox)));

            // forward focus to textbox
            EventManager.RegisterClassHandler(typeof(NaNDoubleBox), UIElement.GotFocusEvent, new RoutedEventHandler((o, m) =>
            {
                // ignore if handled or textbox missing
                NaNDoubleBox n = (NaNDoubleBox)o;
                // Runs for every NaNDoubleBox; events already handled and a box without its
                // template part are left alone.
                if (m.Handled || n._textBox == null)
                    return;
                
                // focus landed on ourself
                if (m.OriginalSource == n)
                {
                    // forward focus and flag as handled
                    n._textBox.Focus();
                    // Focusing the text box raises GotFocus again with the text box as source,
                    // which then reaches the select-all branch below.
                    m.Handled = true;
                    return;
                }

                // ignore if not textbox
                if (m.OriginalSource != n._textBox)
                    return;

                // select all text
                n._textBox.SelectAll();
                m.Handled = true;
            }));

            // skip the control itself when tabbing
            KeyboardNavigation.TabNavigationProperty.OverrideMetadata(typeof(NaNDoubleBox), new FrameworkPropertyMetadata(KeyboardNavigationMode.Once));
            // With the control not a tab stop and tab navigation set to Once, Tab moves straight
            // into the inner text box.
            KeyboardNavigation.IsTabStopProperty.OverrideMetadata(typeof(NaNDoubleBox), new FrameworkPropertyMetadata(false));
        }
        #endregion

        #region textbox property
        // adds a textbox to the template
        protected TextBoxRange _textBox;

        // textbox ready
        public override void OnApplyTemplate()
        {
            // apply template
            base.OnApplyTemplate();

            // acquire template parts
            _textBox = GetTemplateChild("PART_TextBox") as TextBoxRange;
            // Without the template part the handlers below are never attached, so the control
            // stays inert.
            if (_textBox == null)
                return;
            // Shows the current Value now that the text box exists; on LostFocus the text is
            // parsed and then redrawn, so rejected or clamped input is replaced by the stored
            // value.
            UpdateTextBox();

            // parse text when focus is lost
            _textBox.LostFocus += (o, m) => { ParseInsertedText(); UpdateTextBox(); };

            // handle mouse click
            _textBox.PreviewMouseLeftButtonDown += (o, m) =>
            {
                // A click on an unfocused box takes focus and is swallowed so no caret is placed,
                // leaving the select-all from the focus handler in effect; once focused, clicks
                // reach the text box normally.
                if (_textBox.IsKeyboardFocusWithin)
                    return;
                _textBox.Focus();
                m.Handled = true;
            };

            // handle wheel
            _textBox.PreviewMouseWheel += (o, m) =>
            {
                // Each wheel notch steps one unit by the sign of Delta, whatever its size. On an
                // empty box the text does not parse, Value is NaN, and Math.Min and Math.Max keep
                // NaN, so the box stays empty.
                Value = Math.Max(Minimum, Math.Min(Maximum, WheelValue((m.Delta > 0) ? 1 : -1)));
                UpdateTextBox();
                _textBox.SelectAll();
            };
        }
        #endregion

        #region handlers for parsing and update
        // update textbox
        protected virtual void UpdateTextBox()
        {
            if (_textBox == null)
                return;
            // NaN is the only value shown as an empty box.
            _textBox.Text = double.IsNaN(Value) ? string.Empty : Value.ToString(StringFormat);
        }

        // increment value
        protected virtual double WheelValue(int e)
        {
            double temp;
            // Steps from the typed text if it parses, else from Value; Shift switches to
            // LargeChange.
            try { temp = Math.Round(double.Parse(_textBox.Text), GetDecimals(), MidpointRounding.AwayFromZero); }
            catch (Exception) { temp = Value; }
            return temp + (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift) ? LargeChange : SmallChange) * e;
        }

        // change value from inserted text
        protected virtual void ParseInsertedText()
        {
            try
            {
                // An emptied box commits NaN, bypassing the range clamp.
                if(_textBox.Text == string.Empty)
                {
                    Value = double.NaN;
                    return;
                }
                double temp = Math.Round(double.Parse(_textBox.Text), GetDecimals(), MidpointRounding.AwayFromZero);
                // When Value is NaN this comparison is false, so the parsed value is stored; parse
                // failures fall to the empty catch and leave Value untouched.
                if (temp == Value)
                    return;
                Value = Math.Max(Minimum, Math.Min(Maximum, temp));
            }
            catch (Exception){ }
        }
        #endregion

        #region decimals
        // locate decimals
        private int GetDecimals()
        {
            // Counts the characters after the first dot, e.g. "0.00" gives 2; without a dot,
            // IndexOf gives -1 and the whole format's length is counted, so "F1" gives 2.
            return StringFormat.Substring(StringFormat.IndexOf(".", System.StringComparison.InvariantCulture) + 1).Length;
        }
        #endregion

    }
}
