/*
 * Code-behind for a hardware settings dialog whose DataContext is expected to be a
 * RemoteViewModel. The OK command is enabled only while the view model reports a valid
 * configuration. Both scan handlers disable the whole window until their scan finishes. On load it
 * may start an amplifier scan, then hooks the measurement-length combo box's editable text box so
 * the value is shown raw while editing and clamped when focus leaves.
 */
using TordeZo.BuildingAcoustics.UI;
using System;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace TordeZo.BuildingAcoustics
{
    public partial class HardwareWindow : Window
    {
        public HardwareWindow()
        {
            InitializeComponent();
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            // Done here because the window's native handle exists from this point on.
            Utilities.HideMinimizeAndMaximizeButtons(this);
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        private void Ok_Click(object sender, ExecutedRoutedEventArgs e)
        {
            // Moving focus first makes a focused editor lose focus, so its LostFocus handling,
            // such as the measurement-length clamp, runs before the dialog closes.
            btnOk.Focus();
            this.DialogResult = true;
        }

        private bool ActualValid(DependencyObject parent)
        {
            // True only when the element and every logical descendant have no validation error;
            // children that are not DependencyObjects, such as plain strings, are skipped.
            return !Validation.GetHasError(parent) && LogicalTreeHelper.GetChildren(parent).OfType<DependencyObject>().All(ActualValid);
        }


        private void Ok_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // A missing or differently typed DataContext leaves OK disabled.
            e.CanExecute = (this.DataContext as RemoteViewModel)?.ValidConfig ?? false;
        }

        private void ScanButton_Click(object sender, RoutedEventArgs e)
        {
            IsEnabled = false;
            // Background priority lets the disabled state render before Scan runs synchronously on
            // the UI thread.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(Scan));
        }

        private async void ScanPa3_Click(object sender, RoutedEventArgs e)
        {
            IsEnabled = false;
            try
            {
                if (this.DataContext is RemoteViewModel model)
                {
                    await model.ScanPa3();
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                // Runs even if the scan throws, so the window is never left disabled.
                IsEnabled = true;
                // Forces OK's CanExecute to be re-queried, since the scan may have changed
                // ValidConfig.
                CommandManager.InvalidateRequerySuggested();
            }
        }

        private void HardwareWindow_Loaded(object sender, RoutedEventArgs e)
        {
            if (this.DataContext is RemoteViewModel vm && vm.UsePa3Amplifier)
            {
                // Null sender and arguments are acceptable because the handler reads neither.
                this.ScanPa3_Click(null, null);
            }
            
            // The editable text box is a template part, so it can only be found once the template
            // has been applied, as it has been by Loaded.
            var textBox = (TextBox)measurementLengthComboBox.Template.FindName("PART_EditableTextBox", measurementLengthComboBox);
            if (textBox != null)
            {
                textBox.GotFocus += MeasurementLengthTextBox_GotFocus;
                textBox.LostFocus += MeasurementLengthTextBox_LostFocus;
            }
            measurementLengthComboBox.Focus();
        }

        private void MeasurementLengthTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            var textBox = sender as TextBox;
            if (textBox == null) return;

            var binding = measurementLengthComboBox.GetBindingExpression(ComboBox.TextProperty);
            if (binding == null) return;

            try
            {
                var valueStr = textBox.Text;
                if (valueStr.EndsWith(" T (s)"))
                {
                    valueStr = valueStr.Remove(valueStr.Length - 1);
                }

                if (int.TryParse(valueStr, out var value))
                {
                    // Clamps to 6..99, e.g. 3 becomes 6, 150 becomes 99 and 20 stays 20.
                    if (value < 6) value = 6;
                    if (value > 99) value = 99;

                    // Writes the bound source property directly through reflection rather than
                    // through the binding.
                    var sourceProperty = binding.ResolvedSource.GetType().GetProperty(binding.ResolvedSourcePropertyName);
                    sourceProperty?.SetValue(binding.ResolvedSource, value);
                }
                // Refreshes the text from the source, so input that does not parse reverts to the
                // stored value.
                binding.UpdateTarget();
            }
            catch (Exception)
            {
                binding.UpdateTarget();
            }
        }

        private void MeasurementLengthTextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            var textBox = sender as TextBox;
            if (textBox == null) return;

            var binding = measurementLengthComboBox.GetBindingExpression(ComboBox.TextProperty);
            if (binding == null) return;
            
            var sourceProperty = binding.ResolvedSource.GetType().GetProperty(binding.ResolvedSourcePropertyName);
            if (sourceProperty == null) return;

            // Replaces the displayed text with the source property's plain value for editing.
            textBox.Text = sourceProperty.GetValue(binding.ResolvedSource).ToString();
        }

        private void Scan()
        {
            (this.DataContext as RemoteViewModel)?.Scan();
            // Scan is synchronous, so the window is re-enabled only after it returns.
            IsEnabled = true;
        }

    }
}
