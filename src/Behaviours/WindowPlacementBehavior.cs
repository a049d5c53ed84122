/*
 * Remembers where a window was. On closing, its Win32 placement is stored in the shared settings
 * under the window's type name and saved; when its handle is created, the stored placement is
 * applied again. All windows of the same type share one entry.
 */
using System;
using System.Windows;
using System.Windows.Interactivity;

namespace TordeZo.BuildingAcoustics.Behaviours
{
	public class WindowPlacementBehavior : Behavior<Window>
	{
		protected override void OnAttached()
		{
			base.OnAttached();
			AssociatedObject.SourceInitialized += AssociatedObject_SourceInitialized;
			AssociatedObject.Closing += AssociatedObject_Closing;
		}

		void AssociatedObject_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			WindowPlacementSettings.Default.Placements[AssociatedObject.GetType().Name] = WindowPlacementHelper.GetWindowPlacement(AssociatedObject);
			WindowPlacementSettings.Default.Save();
		}

		/// <summary>
		/// SourceInitialized is the first point at which the window has the native handle that
		/// SetWindowPlacement works on.
		/// </summary>
		void AssociatedObject_SourceInitialized(object sender, EventArgs e)
		{
			if (WindowPlacementSettings.Default.Placements.ContainsKey(AssociatedObject.GetType().Name))
			{
				WindowPlacementHelper.SetWindowPlacement(AssociatedObject, WindowPlacementSettings.Default.Placements[AssociatedObject.GetType().Name]);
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
