/*
 * Startup and error hooks for the WPF application. On startup it keeps a lone command-line
 * argument and, while the saved settings are flagged for upgrade, migrates the serialized
 * application settings by adding missing group mappings and result entries and removing retired
 * ones. It then applies saved cultures and sets two OxyPlot static properties through reflection.
 * Unhandled dispatcher exceptions are shown in a dialog and marked handled, and a click handler
 * forwards to the license data context.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using OxyPlot;
using TordeZo.BuildingAcoustics.Core;
using TordeZo.BuildingAcoustics.Properties;

namespace TordeZo.BuildingAcoustics
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App
    {
        /// <summary>
        /// Caption for the message box shown when a saved culture name cannot be resolved.
        /// </summary>
        private const string Title = "Sound Insulation Reporter";

        /// <summary>
        /// Stays empty unless the app was started with exactly one argument.
        /// </summary>
        public string FirstArgument = string.Empty;

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnStartup(object sender, StartupEventArgs e)
        {
            // Zero arguments, or two or more, are ignored and leave FirstArgument empty.
            if (e.Args.Length == 1)
            {
                FirstArgument = e.Args[0];
            }

            // Upgrade settings if necessary
            if (Settings.Default.UpgradeRequired)
            {
                // Upgrade copies values saved by the previous application version into the current
                // settings. The flag is then cleared and saved below, so this block runs only once
                // per upgrade. The parse may yield null, which the checks below allow for.
                Log.Add("Settings UpgradeRequired", nameof(App));
                Settings.Default.Upgrade();
                Settings.Default.UpgradeRequired = false;
                var applicationSettings = ApplicationSettings.FromString(Settings.Default.ApplicationSettings);

                if (applicationSettings?.Mapping != null)
                {
                    // v1.22 -> v1.23
                    if (applicationSettings.Mapping.List.All(x => x.Group != Group.Airborne_12247))
                    {
                        // Missing groups get their enum name as the nickname. Existing entries are
                        // left untouched, so a repeated run adds no duplicates.
                        applicationSettings.Mapping.List.Add(new GroupNickname(Group.Airborne_12247,
                            Group.Airborne_12247.ToString()));
                    }
                    if (applicationSettings.Mapping.List.All(x => x.Group != Group.Facade_12354))
                    {
                        applicationSettings.Mapping.List.Add(new GroupNickname(Group.Facade_12354,
                            Group.Facade_12354.ToString()));
                    }
                    if (applicationSettings.Mapping.List.All(x => x.Group != Group.Impact_12247))
                    {
                        applicationSettings.Mapping.List.Add(new GroupNickname(Group.Impact_12247,
                            Group.Impact_12247.ToString()));
                    }

                    // The mapping changes live on the same object that is serialized again after
                    // the result lists are edited.
                    Settings.Default.ApplicationSettings = applicationSettings.ToString();
                }

                if (applicationSettings != null)
                {
                    if (applicationSettings.Airborne10140ResultEnabledList != null)
                    {
                        // v1.22 -> v1.23
                        if (applicationSettings.Airborne10140ResultEnabledList.Any(x => x.Group == Group.ClassCheck))
                        {
                            // Any guarantees a match, so First cannot throw. Only the first
                            // matching entry is removed; a duplicate would remain.
                            applicationSettings.Airborne10140ResultEnabledList.Remove(
                                applicationSettings.Airborne10140ResultEnabledList.First(x => x.Group == Group.ClassCheck));
                        }
                    }

                    if (applicationSettings.FacadeResultEnabledList != null)
                    {
                        // v1.22 -> v1.23
                        if (applicationSettings.FacadeResultEnabledList.Any(x => x.Group == Group.Standard_12354Check))
                        {
                            // Each check-style group is removed the same way, so at most one entry
                            // of each is dropped per run.
                            applicationSettings.FacadeResultEnabledList.Remove(
                                applicationSettings.FacadeResultEnabledList.First(x =>
                                    x.Group == Group.Standard_12354Check));
                        }
                        if (applicationSettings.FacadeResultEnabledList.Any(x => x.Group == Group.Facade_12354Check))
                        {
                            applicationSettings.FacadeResultEnabledList.Remove(
                                applicationSettings.FacadeResultEnabledList.First(x => x.Group == Group.Facade_12354Check));
                        }
                        if (applicationSettings.FacadeResultEnabledList.Any(x => x.Group == Group.FacadeClassCheck))
                        {
                            applicationSettings.FacadeResultEnabledList.Remove(applicationSettings.FacadeResultEnabledList
                                .First(x => x.Group == Group.FacadeClassCheck));
                        }
                        if (applicationSettings.FacadeResultEnabledList.All(x => x.Group != Group.Facade))
                        {
                            // Facade is inserted disabled at index 0 so it heads the list. An
                            // existing Facade entry is kept where it is.
                            applicationSettings.FacadeResultEnabledList.Insert(0,
                                new ResultEnabled(Group.Facade, false));
                        }
                    }

                    if (applicationSettings.Impact10140ResultEnabledList != null)
                    {
                        // v1.22 -> v1.23
                        if (applicationSettings.Impact10140ResultEnabledList.All(x => x.Group != Group.Impact_12247Result))
                        {
                            // Unlike the Facade and Impact entries, this one is appended at the
                            // end, also disabled.
                            applicationSettings.Impact10140ResultEnabledList.Add(
                                new ResultEnabled(Group.Impact_12247Result, false));
                        }
                    }

                    if (applicationSettings.ImpactRubberBallResultEnabledList != null)
                    {
                        // v1.22 -> v1.23
                        if (applicationSettings.ImpactRubberBallResultEnabledList.All(x => x.Group != Group.Impact))
                        {
                            // Impact is put first in the rubber-ball list, disabled, only when
                            // absent.
                            applicationSettings.ImpactRubberBallResultEnabledList.Insert(0,
                                new ResultEnabled(Group.Impact, false));
                        }
                    }

                    Settings.Default.ApplicationSettings = applicationSettings.ToString();
                }

                // Saves even when parsing gave null, so the cleared upgrade flag persists and the
                // migration does not run again.
                Settings.Default.Save();
            }

            // Cultures must be set to correct decimal separators etc. before localization
            SetCultures();

            // Workaround for OxyPlot polynomial trendline
            var type = typeof(MathRenderingExtensions);
            var leastSquaresConfidenceLevelProperty = type.GetProperty("LeastSquaresConfidenceLevel",
                System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
            // The lookup uses NonPublic | Static because these properties are internal to OxyPlot.
            // If a name is not found, GetProperty returns null and the assignment is skipped. Null
            // is passed as the target since the properties are static.
            leastSquaresConfidenceLevelProperty?.SetValue(null, 0.8);
            var leastSquaresDefaultExtrapolationProperty = type.GetProperty("LeastSquaresDefaultExtrapolation",
                System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
            leastSquaresDefaultExtrapolationProperty?.SetValue(null, 0.25);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void SetCultures()
        {
            try
            {
                // An empty setting leaves the thread's default culture in place.
                if (!string.IsNullOrEmpty(Settings.Default.Culture))
                {
                    // Only the current (UI) thread is changed; other threads keep their own
                    // cultures.
                    Thread.CurrentThread.CurrentCulture = new CultureInfo(Settings.Default.Culture);
                }
                if (!string.IsNullOrEmpty(Settings.Default.UICulture))
                {
                    Thread.CurrentThread.CurrentUICulture = new CultureInfo(Settings.Default.UICulture);
                }

                // WPF elements default to en-US for binding formatting. Overriding the Language
                // metadata makes every FrameworkElement use the culture set just above, for
                // example a comma decimal separator under a German culture.
                FrameworkElement.LanguageProperty.OverrideMetadata(typeof(FrameworkElement),
                    new FrameworkPropertyMetadata(

                        System.Windows.Markup.XmlLanguage.GetLanguage(CultureInfo.CurrentCulture.IetfLanguageTag)));
            }
            catch (CultureNotFoundException exception)
            {
                // Thrown by the CultureInfo constructor for an unknown name.
                MessageBox.Show(exception.Message, Title, MessageBoxButton.OK, MessageBoxImage.Error);
                // Clearing both names and saving lets the next start fall back to default
                // cultures.
                Settings.Default.Culture = string.Empty;
                Settings.Default.UICulture = string.Empty;
                Settings.Default.Save();
                // Requests exit with code 1. SetCultures still returns normally, so OnStartup goes
                // on with its remaining steps.
                Current.Shutdown(1);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnDispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            // Unwraps one level only, for example a TargetInvocationException around the real
            // error, so the dialog shows the underlying message.
            var exception = e.Exception.InnerException ?? e.Exception;
            // Uses the main window as the dialog owner and as the source of its title.
            TaskDialog.Show(Current.MainWindow, Current.MainWindow.Title,
                BuildingAcoustics.Properties.Resources.Text_CriticalError, string.Empty, exception.Message,
                MessageBoxButton.OK, MessageBoxResult.OK, CustomDialogIcons.Stop);
            Trace.WriteLine(exception.Message, nameof(App));
            // Marking the exception handled keeps the application running instead of terminating
            // it.
            e.Handled = true;
        }

        /// <summary>
        /// The link of the GetLicenseDataContext template in App.xaml.
        /// </summary>
        private void GetLicenseLink_Click(object sender, RoutedEventArgs e)
        {
            ((sender as FrameworkContentElement)?.DataContext as GetLicenseDataContext)?.LinkClick();
        }
    }
}
