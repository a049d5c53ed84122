/*
 * Restores a window's last size when its handle is created and stores its actual size when it
 * closes. Both use the window's type name as the key in the shared settings.
 */
using System;
using System.Windows;
using System.Windows.Interactivity;

namespace TordeZo.BuildingAcoustics.Behaviours
{
	public class WindowSizeBehavior : Behavior<Window>
	{
		protected override void OnAttached()
		{
			base.OnAttached();
			AssociatedObject.SourceInitialized += AssociatedObject_SourceInitialized;
			AssociatedObject.Closing += AssociatedObject_Closing;
		}

		void AssociatedObject_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// ActualWidth and ActualHeight are stored, not Width and Height, so the rendered size
			// is what comes back next time.
			WindowPlacementSettings.Default.Sizes[AssociatedObject.GetType().Name] = new Size(AssociatedObject.ActualWidth, AssociatedObject.ActualHeight);
			WindowPlacementSettings.Default.Save();
		}

		/// <summary>
		/// Unless the startup location is Manual, the window is shifted by half the size change so
		/// its centre stays put, then clamped at 0 on the top and left edges. For example, width
		/// 800 restored to 1000 gives widthDiff 200 and moves Left 100 to the left.
		/// </summary>
		void AssociatedObject_SourceInitialized(object sender, EventArgs e)
		{
			if (WindowPlacementSettings.Default.Sizes.ContainsKey(AssociatedObject.GetType().Name))
			{
				double widthDiff = WindowPlacementSettings.Default.Sizes[AssociatedObject.GetType().Name].Width - AssociatedObject.Width;
				double heightDiff = WindowPlacementSettings.Default.Sizes[AssociatedObject.GetType().Name].Height - AssociatedObject.Height;

				AssociatedObject.Width = WindowPlacementSettings.Default.Sizes[AssociatedObject.GetType().Name].Width;
				AssociatedObject.Height = WindowPlacementSettings.Default.Sizes[AssociatedObject.GetType().Name].Height;

				if (AssociatedObject.WindowStartupLocation != System.Windows.WindowStartupLocation.Manual)
				{
					AssociatedObject.Top -= heightDiff/2;
					AssociatedObject.Left -= widthDiff/2;
					
					if (AssociatedObject.Top < 0)
					{
						AssociatedObject.Top = 0;
					}
					if (AssociatedObject.Left < 0)
					{
						AssociatedObject.Left = 0;
					}
				}
			}
		}

		protected override void OnDetaching()
		{
			base.OnDetaching();
			AssociatedObject.SourceInitialized -= AssociatedObject_SourceInitialized;
			AssociatedObject.Closing -= AssociatedObject_Closing;
		}
	}
}
