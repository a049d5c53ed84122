/*
 * Checkable menu item that replaces its check glyph with one circle geometry, created once and
 * shared by every instance, after its template is applied.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace TordeZo.BuildingAcoustics
{
    public class RadioMenuItem : MenuItem
    {
        private static readonly EllipseGeometry pak;
        public RadioMenuItem()
        {
            IsCheckable = true;
        }
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // Looks for a Path template part named Glyph and falls back to Icon; if neither is a
            // Path, the template's own glyph is kept.
            Path path = this.GetTemplateChild("Glyph") as Path ?? GetTemplateChild("Icon") as Path;
            if (path != null)
            {
                path.Data = pak;
            }
        }
        static RadioMenuItem()
        {
            pak = new EllipseGeometry
            {
                RadiusX = 4d,
                RadiusY = 4d,
                Center = new Point(5.0, 5.0)
            };
        }
    }
}
