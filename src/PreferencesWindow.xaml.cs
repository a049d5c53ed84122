/*
 * Shows a preferences dialog where the user picks the interface language and maintains a list of
 * microphone corrections, then stores both in application settings. The window builds the language
 * list from culture folders beside the executable and takes a PreferencesViewModel from its
 * DataContext. On OK it checks every bound control for validation errors, writes the culture
 * settings and calls the view model's Save. Corrections are edited in a child dialog that requires
 * a type and a unique type/serial pair; existing entries use BeginEdit, EndEdit and CancelEdit so
 * that Cancel restores them. The view model loads corrections from a serialized settings string
 * when it is built and writes them back in Save.
 */
using TordeZo.BuildingAcoustics.Core;
using TordeZo.BuildingAcoustics.Core.Mvvm;
using TordeZo.BuildingAcoustics.Core.Data;
using TordeZo.BuildingAcoustics.Properties;
using TordeZo.BuildingAcoustics.UI;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace TordeZo.BuildingAcoustics
{
	public partial class PreferencesWindow : Window
	{
		/// <summary>
		/// Becomes true only when OK is accepted with a language that differs from the stored
		/// culture; nothing in the window resets it.
		/// </summary>
		public bool RestartRequired { get; private set; }

		public PreferencesWindow()
		{
			InitializeComponent();
			
			// Create list of localizations
			LanguageComboBox.Items.Add(new AvailableLocalization(){Name=Properties.Resources.Text_Auto, TwoLetterISOLanguageName=""});
			// Folders are probed relative to the application base directory. A language is offered
			// only if its folder exists, except English and Spanish, which are always added.
			var assemblyDirectory = AppDomain.CurrentDomain.BaseDirectory;
            // If probing throws, the message is only traced, and the entries added before the
            // failure stay in the list.
            try
            {
                if (Directory.Exists(Path.Combine(assemblyDirectory, "cs")))
                    LanguageComboBox.Items.Add(new AvailableLocalization() { Name = "Čeština", TwoLetterISOLanguageName = "cs" });
                if (Directory.Exists(Path.Combine(assemblyDirectory, "de-DE")))
                    LanguageComboBox.Items.Add(new AvailableLocalization() { Name = "Deutsch", TwoLetterISOLanguageName = "de" });
                LanguageComboBox.Items.Add(new AvailableLocalization() { Name = "English", TwoLetterISOLanguageName = "en" });
                LanguageComboBox.Items.Add(new AvailableLocalization() { Name = "Español", TwoLetterISOLanguageName = "es" });
                if (Directory.Exists(Path.Combine(assemblyDirectory, "fi")))
					LanguageComboBox.Items.Add(new AvailableLocalization(){ Name = "Suomi", TwoLetterISOLanguageName = "fi"});
				if (Directory.Exists(Path.Combine(assemblyDirectory, "fr")))
					LanguageComboBox.Items.Add(new AvailableLocalization(){ Name = "Français", TwoLetterISOLanguageName="fr"});
				if (Directory.Exists(Path.Combine(assemblyDirectory, "it")))
					LanguageComboBox.Items.Add(new AvailableLocalization(){ Name = "Italiano", TwoLetterISOLanguageName="it"});
				if (Directory.Exists(Path.Combine(assemblyDirectory, "nl")))
					LanguageComboBox.Items.Add(new AvailableLocalization(){ Name = "Nederlands", TwoLetterISOLanguageName="nl"});
				if (Directory.Exists(Path.Combine(assemblyDirectory, "pt")))
					LanguageComboBox.Items.Add(new AvailableLocalization(){ Name = "Português", TwoLetterISOLanguageName="pt"});
				if (Directory.Exists(Path.Combine(assemblyDirectory, "ru")))
					LanguageComboBox.Items.Add(new AvailableLocalization(){ Name = "Русский", TwoLetterISOLanguageName="ru"});
			}
			catch (Exception ex)
			{
				Trace.WriteLine(ex.Message);
			}
			
			// The stored code picks the entry, and an empty code selects Auto. If no entry
			// matches, for example a stored "fi" whose folder was removed, nothing is selected,
			// and OK then returns early without saving.
			LanguageComboBox.SelectedItem = LanguageComboBox.Items.OfType<AvailableLocalization>().FirstOrDefault(x=>x.TwoLetterISOLanguageName==Settings.Default.Culture);

			#region Set keyboard focus when the window loads
            // Focus is moved on Loaded because focus traversal needs the element tree to exist.
            Loaded += FocusFirstElement;
			#endregion Set keyboard focus when the window loads
		}

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            // This runs after the native window source has been created, which is later than the
            // constructor.
            UI.Utilities.HideMinimizeAndMaximizeButtons(this);
        }

		private void FocusFirstElement(object sender, RoutedEventArgs e)
		{
			MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
		}

		#region Dialog finish buttons (OK / Cancel)

		private void CancelButtonClick(object sender, RoutedEventArgs e)
		{
			DialogResult = false;
		}

		private void OkButtonExecute(object sender, ExecutedRoutedEventArgs e)
		{
			btnOk.Focus(); // If a text box has focus, its binding will update before continue.

			// The whole logical tree under the command sender is checked. Any element with a
			// validation error stops here and leaves the dialog open.
			if (!NoErrortextboxes(sender as DependencyObject))
				return;

			// Process data.
			var dataContext = DataContext as PreferencesViewModel;
			// If the DataContext is not the view model, nothing is saved, but the dialog still
			// closes as accepted.
			if (dataContext != null)
			{
				try
				{
					// Get selected localization
					var selectedLanguage = LanguageComboBox.SelectedItem as AvailableLocalization;
					// With no language selected, OK does nothing and the dialog stays open.
					if (selectedLanguage == null) return;

					// Indicate if restart is required
					if (dataContext.CurrentCulture != selectedLanguage.TwoLetterISOLanguageName)
					{
						RestartRequired = true;

						// Culture and UICulture get the same two-letter code, which is empty for
						// Auto. The Save call below persists these values together with the
						// corrections.
						Settings.Default.Culture = selectedLanguage.TwoLetterISOLanguageName;
						Settings.Default.UICulture = selectedLanguage.TwoLetterISOLanguageName;
					}
					// Save changes to settings
					dataContext.Save();
				}
				catch (Exception ex)
				{
					// A save error keeps the dialog open, but RestartRequired and the culture
					// settings may already be changed at this point.
					TaskDialog.Show(Properties.Resources.Text_Error, ex.Message, String.Empty, MessageBoxButton.OK, MessageBoxResult.OK, CustomDialogIcons.Stop);
					return;
				}
			}

			DialogResult = true;
		}
        #endregion Dialog finish buttons (OK / Cancel)

		/// <summary>
		/// Recursive. Any node that reports a validation error makes the result false, and All
		/// stops at the first failing child. Children that are not DependencyObjects, such as plain
		/// strings, are skipped.
		/// </summary>
		private bool NoErrortextboxes(DependencyObject source)
        {
            return !Validation.GetHasError(source)
                                    && LogicalTreeHelper.GetChildren(source).OfType<DependencyObject>().All(NoErrortextboxes);
        }

		#region Remove and edit microphone correction
		private void EditMicrophoneCorrectinButtonMouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			// Double-click reuses the edit handler with null arguments, which that handler never
			// reads.
			EditMicrophoneCorrectionButtonExecute(null, null);
		}
		private void AddMicrophoneCorrectionButtonExecute(object sender, ExecutedRoutedEventArgs e)
		{
			EditMicrophoneCorrection(null);
		}
		private void EditMicrophoneCorrectionButtonCanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			// Edit is enabled only while a row is selected.
			e.CanExecute = lstMicCorrections.SelectedIndex != -1;
		}
		private void EditMicrophoneCorrectionButtonExecute(object sender, ExecutedRoutedEventArgs e)
		{
			var selectedMicrophoneCorrection = lstMicCorrections.SelectedItem as MicrophoneCorrection;
			if (selectedMicrophoneCorrection == null) return;
			EditMicrophoneCorrection(selectedMicrophoneCorrection);
		}
		private void EditMicrophoneCorrection(MicrophoneCorrection mc)
		{
			// A null argument means add, and the dialog then edits a fresh, empty correction.
			bool add = mc == null; // IF this is not existing correction, mark it as new one 
			if (mc == null) mc = new MicrophoneCorrection(); // If even mc is null, edit new empty correction

			var dataContext = DataContext as PreferencesViewModel;
			if (dataContext == null) return;
			// Open editing dialog
			var dialog = new MicrophoneCorrectionWindow() { DataContext = mc, Owner = this };
			// Set focus and name validate event
			dialog.btnOk.Click += (o, args) =>
			{
				// Moving focus commits any pending text box binding before the checks below.
				dialog.btnOk.Focus();
				if (string.IsNullOrEmpty(mc.Type))
				{
					TaskDialog.Show(Properties.Resources.Text_Error, Properties.Resources.Error_MicrophoneTypeIsRequired, String.Empty, MessageBoxButton.OK, MessageBoxResult.OK, CustomDialogIcons.Stop);
					dialog.typeTextBox.Focus();
					return;
				}
				// An empty serial number becomes null so that "" and null compare equal in the
				// uniqueness check. For example, an existing type "A" with a null serial and a new
				// "A" with "" counts as a duplicate.
				if (mc.SerialNumber == String.Empty) mc.SerialNumber = null;
				// Now check that the type and serial number are unique
				if (dataContext.MicrophoneCorrections.Any(x => x!=mc && x.Type == mc.Type && x.SerialNumber == mc.SerialNumber))
				{
					TaskDialog.Show(Properties.Resources.Text_Error, Properties.Resources.Error_MicrophoneTypeAndSerialNumberShouldBeUnique, String.Empty, MessageBoxButton.OK, MessageBoxResult.OK, CustomDialogIcons.Stop);
					dialog.typeTextBox.Focus();
					return;
				}

				// Close the dialog
				dialog.DialogResult = true;
			};
			// Select all text when focused (or type new text when the "Type" textbox does not have focus.
			dialog.Loaded += (o, args) => { var entry = dialog.typeTextBox.Template.FindName("PART_EditableTextBox", dialog.typeTextBox) as TextBox;
				if (entry != null)
				{
				    entry.SelectAll();
				    entry.Focus();
				}
    		};
			// Act if dialog was accepted
			if (add)
			{
				dialog.ShowDialog();
				// A new correction is added to the collection only when the dialog is accepted;
				// otherwise it is dropped.
				if (dialog.DialogResult == true)
					// Adding to list
					dataContext.MicrophoneCorrections.Add(dialog.DataContext as MicrophoneCorrection);
			}
			else
			{
				// Edits go straight into the listed object, so BeginEdit must be called before
				// ShowDialog for CancelEdit to restore the earlier values.
				mc.BeginEdit(); // Mark that we are editing an existing correction
				dialog.ShowDialog();
				if (dialog.DialogResult == true)
					mc.EndEdit();
				else
					mc.CancelEdit(); // Restore original values
			}
		}

		private void DeleteMicrophoneCorrectionExecute(object sender, ExecutedRoutedEventArgs e)
		{
			var selectedMicrophoneCorrection = lstMicCorrections.SelectedItem as MicrophoneCorrection;
			if (selectedMicrophoneCorrection == null) return;
			// The index is taken before removal. Afterwards the same index selects the next item,
			// or the last item if the deleted one was at the end. For example, with three items,
			// deleting index 2 leaves two, so index 1 is selected.
			var selectedRow = lstMicCorrections.SelectedIndex;
			var dataContext = DataContext as PreferencesViewModel;
			if (dataContext == null) return;
			// Delete component
			dataContext.MicrophoneCorrections.Remove(selectedMicrophoneCorrection);
			// Restore selection
			if (lstMicCorrections.Items.Count > 0)
				lstMicCorrections.SelectedIndex = selectedRow<lstMicCorrections.Items.Count ? selectedRow : lstMicCorrections.Items.Count-1;
		}
		#endregion Remove and edit microphone correction
	}

	/// <summary>
	/// Pairs a display name with the code stored in settings. ToString returns Name, which is what
	/// the combo box shows.
	/// </summary>
	public class AvailableLocalization
	{
		public string Name { get; set; }
		public string TwoLetterISOLanguageName { get; set; }
		public override string ToString()
		{
			return Name;
		}
	}
	public class PreferencesViewModel : BindableBase
	{
		#region Runtime Settings variables

		private readonly ObservableCollection<MicrophoneCorrection> _microphoneCorrections;
		#endregion Runtime Settings variables

	    public PreferencesViewModel()
		{
			// An empty settings string gives an empty list. Each deserialized record is wrapped in
			// a MicrophoneCorrection.
			_microphoneCorrections = new ObservableCollection<MicrophoneCorrection>();
			// Read collection from settings.
			if (!String.IsNullOrEmpty(Settings.Default.MicrophoneCorrections))
				foreach (var mm in DataMicrophoneCorrectionList.Deserialize(Settings.Default.MicrophoneCorrections))
					_microphoneCorrections.Add(new MicrophoneCorrection(mm));
		}

        /// <summary>
        /// Read live from settings, so once OK has written a new culture this property returns the
        /// new code.
        /// </summary>
        public string CurrentCulture
        {
            get { return Settings.Default.Culture; }
        }

		public void Save()
		{
			List<DataMicrophoneCorrection> lst = new List<DataMicrophoneCorrection>();
			// The whole collection is serialized and replaces the stored string.
			// Settings.Default.Save then persists every pending setting, including any culture
			// change made by the window.
			lst.AddRange(_microphoneCorrections.Select(x => x.ToDataMicrophoneCorrection).ToList());
			Settings.Default.MicrophoneCorrections = DataMicrophoneCorrectionList.Serialize(lst);
			Settings.Default.Save();
		}
		public ObservableCollection<MicrophoneCorrection> MicrophoneCorrections { get { return _microphoneCorrections; } }
    }
}
