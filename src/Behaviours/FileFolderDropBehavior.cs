/*
 * Turns a file or folder drop onto any UIElement into a call of the bound Command. Attaching
 * enables AllowDrop and hooks DragEnter and Drop, and detaching undoes all three. Only data in the
 * FileDrop format reaches the command.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Interactivity;

namespace TordeZo.BuildingAcoustics.Behaviours
{
	public class FileFolderDropBehavior : Behavior<UIElement>
	{
		public static readonly DependencyProperty CommandProperty = DependencyProperty.Register(
			"Command", typeof(ICommand), typeof(FileFolderDropBehavior),
			new PropertyMetadata(null));

		protected override void OnAttached()
		{
			base.OnAttached();
			AssociatedObject.DragEnter += AssociatedObject_DragEnter;
			AssociatedObject.Drop += AssociatedObject_Drop;
			AssociatedObject.AllowDrop = true;
		}

		void AssociatedObject_Drop(object sender, DragEventArgs e)
		{
			if (e.Data.GetDataPresent(DataFormats.FileDrop))
			{
				OnDrop(e.Data);
			}
		}

		protected override void OnDetaching()
		{
			base.OnDetaching();
			AssociatedObject.DragEnter -= AssociatedObject_DragEnter;
			AssociatedObject.Drop -= AssociatedObject_Drop;
			AssociatedObject.AllowDrop = false;
		}

		/// <summary>
		/// Non-file data is given no drop effect. For file data, the window hosting the element is
		/// focused, if there is one.
		/// </summary>
		void AssociatedObject_DragEnter(object sender, DragEventArgs e)
		{
			if (!e.Data.GetDataPresent(DataFormats.FileDrop))
			{
				e.Effects = DragDropEffects.None;
			}
			else
			{
				Window Window = Window.GetWindow(AssociatedObject);
				if (Window != null)
				{
					Window.Focus();
				}
			}
		}
		public ICommand Command
		{
			get { return (ICommand)GetValue(CommandProperty); }
			set { SetValue(CommandProperty, value); }
		}

		/// <summary>
		/// The raw FileDrop data becomes the command parameter. Nothing happens when no command is
		/// bound or when CanExecute refuses that parameter.
		/// </summary>
		private void OnDrop(IDataObject data)
		{
			ICommand Command = this.Command;
			if (Command == null)
			{
				return;
			}

			object parameter = data.GetData(DataFormats.FileDrop);
			if (Command.CanExecute(parameter))
			{
				Command.Execute(parameter);
			}
		}
	}
}
