/*
 * Attached property that fills a TextBlock's Inlines from a bound collection of Inline elements,
 * replacing whatever inlines were there.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Interactivity;

namespace TordeZo.BuildingAcoustics.Behaviours
{
	public class InlinesBehavior
	{
		public static readonly DependencyProperty InlinesProperty = DependencyProperty.RegisterAttached(
			"Inlines",
			typeof(IEnumerable<Inline>),
			typeof(InlinesBehavior),
			new PropertyMetadata(null, OnInlinesChanged));

		public static IEnumerable<Inline> GetInlines(DependencyObject obj)
		{
			return (IEnumerable<Inline>)obj.GetValue(InlinesProperty);
		}

		public static void SetInlines(DependencyObject obj, IEnumerable<Inline> value)
		{
			obj.SetValue(InlinesProperty, value);
		}

		/// <summary>
		/// Only a TextBlock reacts; on any other element the value is stored but not used. Setting
		/// null leaves the current inlines in place rather than clearing them.
		/// </summary>
		private static void OnInlinesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var textBlock = d as TextBlock;
			if (textBlock != null && e.NewValue != null)
			{
				textBlock.Inlines.Clear();
				textBlock.Inlines.AddRange((IEnumerable<Inline>)e.NewValue);
			}
		}
	}
}
