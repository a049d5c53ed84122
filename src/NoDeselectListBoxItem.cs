/*
 * List box item that swallows a Ctrl+left-click on an item that is already selected, so that click
 * cannot deselect it; every other click goes to the base ListBoxItem handling.
 */
using System.Windows.Controls;
using System.Windows.Input;

namespace TordeZo.BuildingAcoustics
{
    public class NoDeselectListBoxItem : ListBoxItem
    {
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control && IsSelected)
            {
                e.Handled = true;
            }
            else
            {
                base.OnMouseLeftButtonDown(e);
            }
        }
    }
}
