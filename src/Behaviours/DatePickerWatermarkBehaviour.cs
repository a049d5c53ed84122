/*
 * Puts a text watermark into a DatePicker once it loads, by pushing the Watermark value into the
 * PART_Watermark content control inside the picker's DatePickerTextBox template. The lookup runs
 * only on the Loaded event, so a later change to Watermark shows only after the picker loads
 * again.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Controls.Primitives;
using System.Windows.Interactivity;

namespace TordeZo.BuildingAcoustics.Behaviours
{
	public class DatePickerWatermarkBehaviour : Behavior<DatePicker>
	{
		public static readonly DependencyProperty WatermarkProperty = DependencyProperty.Register(
			"Watermark", typeof(string), typeof(DatePickerWatermarkBehaviour),
			new PropertyMetadata(null));

		public string Watermark
		{
			get { return (string)GetValue(WatermarkProperty); }
			set { SetValue(WatermarkProperty, value); }
		}

		protected override void OnAttached()
		{
			base.OnAttached();
			AssociatedObject.Loaded += AssociatedObject_Loaded;
		}

		protected override void OnDetaching()
		{
			base.OnDetaching();
			AssociatedObject.Loaded -= AssociatedObject_Loaded;
		}

		/// <summary>
		/// Each step returns quietly when the template lacks the expected part, and the picker
		/// keeps whatever watermark it already had.
		/// </summary>
		private void AssociatedObject_Loaded(object sender, RoutedEventArgs e)
		{
			DatePicker datePicker = sender as DatePicker;
			if (datePicker == null)
			{
				return;
			}

			DatePickerTextBox datePickerTextBox = FindVisualChild<DatePickerTextBox>(datePicker);

			if (datePickerTextBox == null)
			{
				return;
			}

			ContentControl watermarkContentControl = datePickerTextBox.Template.FindName("PART_Watermark", datePickerTextBox) as ContentControl;
			if (watermarkContentControl == null)
			{
				return;
			}

			watermarkContentControl.Content = Watermark;
		}

		/// <summary>
		/// Searches depth-first in child order: a direct match wins before that child's descendants
		/// are searched. It returns null for a null parent or when nothing matches.
		/// </summary>
		private static T FindVisualChild<T>(DependencyObject parent)
			where T : DependencyObject
		{
			if (parent == null)
			{
				return null;
			}
			for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
			{
				DependencyObject child = VisualTreeHelper.GetChild(parent, i);
				T childTypee = child as T ?? FindVisualChild<T>(child);
				if (childTypee != null)
				{
					return childTypee;
				}
			}
			return null;
		}
	}
}
