/*
 * Context menu that wraps each item in a RadioMenuItem, so checked entries show a round dot
 * instead of a check mark.
 */
using System.Windows;
using System.Windows.Controls;

namespace TordeZo.BuildingAcoustics
{
    [StyleTypedProperty(StyleTargetType = typeof(RadioMenuItem), Property = ("ItemContainerStyle"))]
    public class RadioContextMenu : ContextMenu
    {
        protected override DependencyObject GetContainerForItemOverride()
        {
            return new RadioMenuItem();
        }
    }
}
