/*
 * Code-behind for a dialog window. Once the native window exists it hides the minimize and
 * maximize buttons, and it closes with a true or false DialogResult.
 */
using TordeZo.BuildingAcoustics.UI;
using System;
using System.Windows;
using System.Windows.Input;

namespace TordeZo.BuildingAcoustics
{
    public partial class EditT2ValuesWindow : Window
    {
        public EditT2ValuesWindow()
        {
            InitializeComponent();
        }
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            Utilities.HideMinimizeAndMaximizeButtons(this);
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        private void OkCommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Moving focus to OK first makes any text box being edited lose focus, so bindings
            // that update on lost focus commit before the dialog closes.
            this.btnOk.Focus();
            this.DialogResult = true;
        }
    }
}
