/*
 * Code-behind for a settings dialog whose view model comes from DataContext. The OK command
 * validates in this order: bound-control errors across the logical tree, then at least one enabled
 * result in every result list, then a swap of reversed min/max ranges, then the nickname mapping;
 * it may save the choices as defaults before closing with DialogResult true. Logo and signature
 * images follow ApplicationSettings through its PropertyChanged event, and the browse and clear
 * handlers write those settings. Collection-view filters hide standard parts and nickname groups
 * based on the chosen standard family, and are refreshed when the selection changes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using TordeZo.BuildingAcoustics.Core;
using TordeZo.BuildingAcoustics.Core.Mvvm;
using TordeZo.BuildingAcoustics.Properties;
using TordeZo.BuildingAcoustics.UI;
using Microsoft.Win32;

namespace TordeZo.BuildingAcoustics
{
	public partial class NewWindow
	{
		/// <summary>
		/// CheckMapping rejects a nickname that contains any of these characters; the first nine
		/// are the ones Windows disallows in file names, plus the underscore.
		/// </summary>
		readonly char[] Cat = new char[10]
		{
			'\\', '/', ':', '*', '?', '"', '<', '>', '|', '_'
		};

		public NewWindow()
		{
			InitializeComponent();
			// NewWindowViewModel reads DataContext, so DataContext must already be a
			// NewWindowViewModel here or this line throws NullReferenceException.
			NewWindowViewModel.ApplicationSettings.PropertyChanged += OnApplicationSettingsPropertyChanged;
			// With no stored logo the default one is shown; a null signature leaves the image
			// empty instead.
			imgLogo.Source = (NewWindowViewModel.ApplicationSettings.Logo ?? Utilities.GetDefaultLogo()).ToImageSource();
			imgSignature.Source = NewWindowViewModel.ApplicationSettings.Signature?.ToImageSource();
			// Focusing waits for Loaded so that the tab and list containers exist.
			Loaded += (ws, ng) => FocusFirstItem();
		}
		public void SelectedIndex(int index)
		{
			TabControl.SelectedIndex = index;
		}

		private void OnApplicationSettingsPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Only Logo and Signature changes refresh an image; other property names are ignored.
			if (e.PropertyName == "Logo")
			{
				imgLogo.Source = (NewWindowViewModel.ApplicationSettings.Logo ?? Utilities.GetDefaultLogo()).ToImageSource();
			}
			else if (e.PropertyName == "Signature")
			{
				imgSignature.Source = NewWindowViewModel.ApplicationSettings.Signature?.ToImageSource();
			}
		}

		private void BtnCancel_Click(object sender, RoutedEventArgs e)
		{
			// Setting DialogResult closes a window shown with ShowDialog and returns false to the
			// caller.
			DialogResult = false;
		}

		private void CommandExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			// Taking focus from the edited control before validating lets bindings that update on
			// lost focus push their values first.
			btnOk.Focus();
			// Walks from the command's sender down the logical tree; any validation error aborts
			// silently, since the error templates already show it.
			if (!CheckInput(sender as DependencyObject))
			{
				return;
			}
			ApplicationSettings applicationSettings = NewWindowViewModel.ApplicationSettings;
			// All is true for an empty list, so an empty result list blocks OK just like a list
			// with every entry disabled.
			if (applicationSettings.AirborneResultEnabledList.All((ResultEnabled x) => !x.IsEnabled) ||
				applicationSettings.ImpactResultEnabledList.All((ResultEnabled x) => !x.IsEnabled) ||
				applicationSettings.ImpactRubberBallResultEnabledList.All((ResultEnabled x) => !x.IsEnabled) ||
				applicationSettings.FacadeResultEnabledList.All((ResultEnabled x) => !x.IsEnabled) ||
				applicationSettings.FacadeGlobalResultEnabledList.All((ResultEnabled x) => !x.IsEnabled) ||
				applicationSettings.FacadeSia2020ResultEnabledList.All((ResultEnabled x) => !x.IsEnabled) ||
				applicationSettings.FacadeGlobalDin4109ResultEnabledList.All((ResultEnabled x) => !x.IsEnabled) ||
				applicationSettings.AstmAirborneResultEnabledList.All((ResultEnabled x) => !x.IsEnabled) ||
				applicationSettings.AstmImpactResultEnabledList.All((ResultEnabled x) => !x.IsEnabled) ||
				applicationSettings.AstmFacadeResultEnabledList.All((ResultEnabled x) => !x.IsEnabled) ||
				applicationSettings.Airborne10140ResultEnabledList.All((ResultEnabled x) => !x.IsEnabled) ||
				applicationSettings.Airborne10140TechnicalElementResultEnabledList.All((ResultEnabled x) => !x.IsEnabled) ||
				applicationSettings.Impact10140ResultEnabledList.All((ResultEnabled x) => !x.IsEnabled) ||
				applicationSettings.ImpactRubberBall10140ResultEnabledList.All((ResultEnabled x) => !x.IsEnabled) ||
				applicationSettings.AirborneBB93ResultEnabledList.All((ResultEnabled x) => !x.IsEnabled) ||
				applicationSettings.ImpactBB93ResultEnabledList.All((ResultEnabled x) => !x.IsEnabled) ||
				applicationSettings.FacadeNen5077ResultEnabledList.All((ResultEnabled x) => !x.IsEnabled))
			{
				TaskDialog.Show(Properties.Resources.Text_Error, Properties.Resources.Text_AtLeastOneResultShouldBeSelected, string.Empty, MessageBoxButton.OK, MessageBoxResult.OK, CustomDialogIcons.Stop);
				// Returns the user to the first tab, where the result choices live.
				TabControl.SelectedIndex = 0;
				return;
			}
			// Reversed bounds are swapped rather than rejected, e.g. MinRta 5 and MaxRta 2 become
			// 2 and 5.
			if (applicationSettings.MinRta > applicationSettings.MaxRta)
			{
				double minRta = applicationSettings.MinRta;
				applicationSettings.MinRta = applicationSettings.MaxRta;
				applicationSettings.MaxRta = minRta;
			}
			if (applicationSettings.MinRt60 > applicationSettings.MaxRt60)
			{
				double minRt = applicationSettings.MinRt60;
				applicationSettings.MinRt60 = applicationSettings.MaxRt60;
				applicationSettings.MaxRt60 = minRt;
			}
			// The mapping is checked after the swaps, so a mapping failure still leaves the
			// swapped ranges in the settings.
			if (!CheckMapping())
			{
				return;
			}
			// Defaults are only written for a new document with SaveAsDefault set; enums are
			// stored as ints and the settings as their string form.
			if (NewWindowViewModel.IsNew && NewWindowViewModel.SaveAsDefault)
			{
				Settings.Default.StandardFamily = (int)NewWindowViewModel.StandardFamily;
				Settings.Default.StandardPart = (int)NewWindowViewModel.StandardPart;
				Settings.Default.SoundSource = (int)NewWindowViewModel.SoundSource;
				Settings.Default.TestArrangement = (int)NewWindowViewModel.TestArrangement;
				Settings.Default.MeasurementMethod = (int)NewWindowViewModel.MeasurementMethod;
				Settings.Default.ApplicationSettings = NewWindowViewModel.ApplicationSettings.ToString();
				Settings.Default.Save();
			}
			DialogResult = true;
		}

		/// <summary>
		/// Stops at the first failure: empty nickname, then forbidden characters, then a duplicate.
		/// It shows the message, selects tab 1 and returns false. A null nickname fails the empty
		/// test, throws in IndexOfAny, and is reported through the same catch.
		/// </summary>
		bool CheckMapping()
		{
			try
			{
				List<GroupNickname> list = NewWindowViewModel.ApplicationSettings.Mapping.List;
				foreach (GroupNickname item in list)
				{
					if (item.Nickname == string.Empty)
					{
						throw new ArgumentException(string.Format(Properties.Resources.Text_Mapping_CannotBeEmpty, item.Description));
					}
					if (item.Nickname.IndexOfAny(Cat) != -1)
					{
						throw new ArgumentException(string.Format(Properties.Resources.Text_Mapping_SpecialCharacters, item.Description));
					}
				}
				// Each pair is compared once, ignoring case, so "A1" and "a1" collide and both
				// descriptions go into the message.
				for (int i = 0; i < list.Count - 1; i++)
				{
					for (int j = i + 1; j < list.Count; j++)
					{
						if (list[i].Nickname.Equals(list[j].Nickname, StringComparison.OrdinalIgnoreCase))
						{
							throw new ArgumentException(string.Format(Properties.Resources.Text_Mapping_CannotHaveTheSameMapping, list[i].Description, list[j].Description));
						}
					}
				}
			}
			catch (Exception ex)
			{
				TaskDialog.Show(Properties.Resources.Text_Error, ex.Message, string.Empty, MessageBoxButton.OK, MessageBoxResult.OK, CustomDialogIcons.Stop);
				TabControl.SelectedIndex = 1;
				return false;
			}
			return true;
		}

		/// <summary>
		/// Depth-first check that returns false at the first element with a validation error; All
		/// short-circuits, so later siblings are not visited. Non-DependencyObject children such as
		/// strings are skipped.
		/// </summary>
		bool CheckInput(DependencyObject parent)
		{
			if (Validation.GetHasError(parent))
			{
				return false;
			}
			return LogicalTreeHelper.GetChildren(parent).OfType<DependencyObject>().All(CheckInput);
		}

		public NewWindowViewModel NewWindowViewModel
		{
			get
			{
				// Null when DataContext is not a NewWindowViewModel, which makes the callers below
				// throw.
				return DataContext as NewWindowViewModel;
			}
		}

		/// <summary>
		/// When tabs come from ItemsSource, SelectedItem is a data item, not a TabItem. The
		/// container at the selected index is tried first and kept only if it maps back to that
		/// item; otherwise it is looked up by item. Null if no container has been generated.
		/// </summary>
		TabItem GetSelectedTabItem()
		{
			object selectedItem = this.TabControl.SelectedItem;
			if (selectedItem != null)
			{
				TabItem tabItem = selectedItem as TabItem;
				if (tabItem == null)
				{
					tabItem = (this.TabControl.ItemContainerGenerator.ContainerFromIndex(this.TabControl.SelectedIndex) as TabItem);
					if (tabItem == null || !object.Equals(selectedItem, this.TabControl.ItemContainerGenerator.ItemFromContainer(tabItem)))
					{
						tabItem = (this.TabControl.ItemContainerGenerator.ContainerFromItem(selectedItem) as TabItem);
					}
				}
				return tabItem;
			}
			return null;
		}

		public void FocusFirstItem()
		{
			// On the first tab an enabled part list takes focus directly; any other case waits for
			// the dispatcher so the tab content is built.
			if (TabControl.SelectedIndex == 0 && partListBox.IsEnabled)
			{
				FocusListBox(partListBox);
			}
			else
			{
				Dispatcher.BeginInvoke(DispatcherPriority.Input, new Action(() =>
				{
					TabItem selectedTabItem = GetSelectedTabItem();
					if (selectedTabItem != null)
					{
						// Layout is forced so the content's children exist before MoveFocus; the
						// tab's Content must be a UIElement for the cast.
						TabControl.UpdateLayout();
						((UIElement)selectedTabItem.Content).MoveFocus(new TraversalRequest(FocusNavigationDirection.First));
					}
				}));
			}
		}

		/// <summary>
		/// Returns whether the list itself took focus. Focus on the selected item's container
		/// happens later, at Input priority, once ScrollIntoView and UpdateLayout have realized
		/// that container under virtualization.
		/// </summary>
		public bool FocusListBox(ListBox lstBox)
		{
			bool ret = lstBox.Focus();
			if (lstBox.SelectedItem != null)
			{
				lstBox.ScrollIntoView(lstBox.SelectedItem);
				lstBox.UpdateLayout();
				Dispatcher.BeginInvoke(DispatcherPriority.Input, new Action(() =>
				{
					UIElement uiSelectedItem = lstBox.ItemContainerGenerator.ContainerFromItem(lstBox.SelectedItem) as UIElement;
					if (uiSelectedItem != null)
					{
						uiSelectedItem.Focus();
					}
				}));
			}
			return ret;
		}

		private void ExportToTextFile(object sender, RoutedEventArgs e)
		{
			// Export uses the same mapping rules as OK, so an invalid mapping is never written.
			if (!CheckMapping())
			{
				return;
			}
			SaveFileDialog saveFileDialog = new SaveFileDialog();
			saveFileDialog.Filter = Properties.Resources.Filter_TextDocuments + "|*.txt";
			saveFileDialog.FilterIndex = 1;
			saveFileDialog.FileName = "Mapping.txt";
			saveFileDialog.OverwritePrompt = true;
			bool? nullable = saveFileDialog.ShowDialog();
			if (nullable == true)
			{
				// Overwrites the chosen file in code page 1252: a header line, then one prefix
				// line per block.
				using (StreamWriter streamWriter = new StreamWriter(saveFileDialog.FileName, false, Encoding.GetEncoding(1252)))
				{
					Mapping mapping = NewWindowViewModel.ApplicationSettings.Mapping;
					streamWriter.WriteLine("//Mapping");
					// Blocks are listed for the larger of the impact and airborne position counts,
					// with fixed Airborne, Lab, SurfaceMethod and 10.0 arguments. NonAssignable is
					// added and the whole list is sorted by Group.
					List<Block> list = Blocks.GetAssignable(Math.Max(this.NewWindowViewModel.ApplicationSettings.ImpactPositions, this.NewWindowViewModel.ApplicationSettings.AirbornePositions), this.NewWindowViewModel.StandardFamily, StandardPart.Airborne, SoundSource.Lab, MeasurementMethod.SurfaceMethod, 10.0, 10.0);
					list.Add(Blocks.NonAssignable);
					foreach (Block block in list.OrderBy((Block t) => t.Group))
					{
						streamWriter.WriteLine(block.ToFilePrefix(mapping));
					}
				}
			}
		}

		private void ApplicationSettings_ClearLogo(object sender, RoutedEventArgs e)
		{
			if (this.NewWindowViewModel.ApplicationSettings == null)
			{
				return;
			}
			// Clearing to null makes the PropertyChanged handler show the default logo.
			this.NewWindowViewModel.ApplicationSettings.Logo = (byte[])null;
		}

		private void ApplicationSettings_BrowseLogo(object sender, RoutedEventArgs e)
		{
			if (this.NewWindowViewModel.ApplicationSettings == null)
			{
				return;
			}
			// A null image leaves the current logo unchanged.
			byte[] image = Utilities.GetImage();
			if (image == null)
			{
				return;
			}
			this.NewWindowViewModel.ApplicationSettings.Logo = image;
		}

		private void ClearSignature(object sender, RoutedEventArgs e)
		{
			if (this.NewWindowViewModel.ApplicationSettings == null)
			{
				return;
			}
			// With a null signature the PropertyChanged handler clears the signature image.
			this.NewWindowViewModel.ApplicationSettings.Signature = (byte[])null;
		}

		private void LoadSignature(object sender, RoutedEventArgs e)
		{
			if (this.NewWindowViewModel.ApplicationSettings == null)
			{
				return;
			}
			// A null image leaves the current signature unchanged.
			byte[] image = Utilities.GetImage();
			if (image == null)
			{
				return;
			}
			this.NewWindowViewModel.ApplicationSettings.Signature = image;
		}

		private void Blocks_Filter(object sender, FilterEventArgs e)
		{
			StandardPart part = (StandardPart)e.Item;
			// The Facade part is shown only for the listed families; every other part is always
			// accepted.
			e.Accepted = (this.NewWindowViewModel.StandardFamily == StandardFamily.BauSchG_DIN_4109 || this.NewWindowViewModel.StandardFamily == StandardFamily.DIN_4109 || this.NewWindowViewModel.StandardFamily == StandardFamily.NEN_5077_2016 || this.NewWindowViewModel.StandardFamily == StandardFamily.FinnishTairisaTilaSiistaKorjaus || this.NewWindowViewModel.StandardFamily == StandardFamily.TairisaTilaSiistaKorjaus || this.NewWindowViewModel.StandardFamily == StandardFamily.FinnishTilavaatimukset || this.NewWindowViewModel.StandardFamily == StandardFamily.Tilavaatimukset || this.NewWindowViewModel.StandardFamily == StandardFamily.Svenska || (part != StandardPart.Facade));
		}

		private void GroupNickname_Filter(object sender, FilterEventArgs e)
		{
			GroupNickname nickname = (GroupNickname)e.Item;
			// Groups Uilities, Doors and Shading are hidden unless the family supports corners for
			// airborne, lab, surface-method measurements.
			e.Accepted = Standards.SupportsCorner(this.NewWindowViewModel.StandardFamily, StandardPart.Airborne, SoundSource.Lab, MeasurementMethod.SurfaceMethod) || (nickname.Group != Group.Uilities && nickname.Group != Group.Doors && nickname.Group != Group.Shading);
		}

		/// <summary>
		/// Both filters read StandardFamily, which the views do not watch, so they are refreshed by
		/// hand.
		/// </summary>
		private void Standards_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			((CollectionViewSource)this.FindResource("StandardPart")).View.Refresh();
			((CollectionViewSource)this.FindResource("NicList")).View.Refresh();
		}
	}
}
