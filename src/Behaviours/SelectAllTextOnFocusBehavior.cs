/*
 * Selects all text in a TextBox whenever it gains focus, whether focus comes by keyboard or by a
 * mouse click.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interactivity;

namespace TordeZo.BuildingAcoustics.Behaviours
{
	public class SelectAllTextOnFocusBehavior : Behavior<TextBox>
	{
		protected override void OnAttached()
		{
			base.OnAttached();
			AssociatedObject.GotFocus += AssociatedObject_GotFocus;
			AssociatedObject.PreviewMouseLeftButtonDown += AssociatedObject_PreviewMouseLeftButtonDown;
		}

		protected override void OnDetaching()
		{
			base.OnDetaching();
			AssociatedObject.GotFocus -= AssociatedObject_GotFocus;
			AssociatedObject.PreviewMouseLeftButtonDown -= AssociatedObject_PreviewMouseLeftButtonDown;
		}

		void AssociatedObject_GotFocus(object sender, RoutedEventArgs e)
		{
			var textBox = sender as TextBox;
			// The check that OriginalSource is the TextBox itself means focus reported from an
			// inner element does not select the text.
			if (!e.Handled && e.OriginalSource == textBox)
			{
				textBox.SelectAll();
			}
		}

		/// <summary>
		/// A click on an unfocused box focuses it and is then marked handled, so the click does not
		/// replace the selection with a caret. Clicks on a box that is already focused pass through
		/// normally.
		/// </summary>
		void AssociatedObject_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			if (!AssociatedObject.IsKeyboardFocusWithin)
			{
				AssociatedObject.Focus();
				e.Handled = true;
			}
		}
	}
}
