/*
 * A TextBox whose default style key is its own type, so themes can style it apart from TextBox.
 */
using System.Windows;
using System.Windows.Controls;

namespace TordeZo.BuildingAcoustics.UI
{
    public class TextBoxRange : TextBox
    {
        static TextBoxRange()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TextBoxRange), new FrameworkPropertyMetadata(typeof(TextBoxRange)));
        }
    }
}
