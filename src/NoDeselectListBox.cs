/*
 * List box that wraps its items in NoDeselectListBoxItem containers and ignores every key press
 * made while Control is held, so keyboard shortcuts such as Ctrl+Space cannot toggle an item out
 * of the selection.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace TordeZo.BuildingAcoustics
{
    [StyleTypedProperty(StyleTargetType = typeof(NoDeselectListBoxItem), Property = ("ItemContainerStyle"))]
    public class NoDeselectListBox : ListBox
    {
        protected override void OnKeyDown(KeyEventArgs e)
        {
            if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
            {
                e.Handled = true;
            }
            else
            {
                base.OnKeyDown(e);
            }
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new NoDeselectListBoxItem();
        }
    }
}
