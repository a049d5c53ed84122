/*
 * Runs the main measurement screen: it links window commands, menus, shortcuts and dialogs to a
 * MainViewModel taken from DataContext and to a RemoteViewModel that drives device measurements.
 * The constructor loads or seeds the stored application settings, fills in any missing
 * per-standard result lists, starts a new project and subscribes to collection and remote events.
 * The host window must then call BindWindowCommands to attach command bindings, key gestures, plot
 * watermarks and the recent-projects menu. Project files pass through DoOpen and Save(string),
 * which update CurrentProject, the working folder and the recent list. Slow loads and the Excel
 * export are queued on the dispatcher at Background priority while the window or control is
 * disabled.
 */
using Microsoft.Win32;
using Microsoft.WindowsAPICodePack.Dialogs;
using Microsoft.WindowsAPICodePack.Shell;
using TordeZo.BuildingAcoustics.Core;
using TordeZo.BuildingAcoustics.Core.Data;
using TordeZo.BuildingAcoustics.UI;
using OxyPlot;
using OxyPlot.Annotations;
using OxyPlot.Wpf;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace TordeZo.BuildingAcoustics
{
    /// <summary>
    /// Interaction logic for MainView.xaml.
    /// </summary>
    public partial class MainView : UserControl
    {
        #region Constants

        // ReSharper disable once InconsistentNaming
        private static readonly string defaultWorkingFolder
            = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal),
                Core.Properties.Resources.Text_MyAppName);

        #endregion

        #region Private Fields

        /// <summary>
        /// Logo read from the entry assembly's compiled resources in BindWindowCommands and shared
        /// by every watermark annotation that PlotModelWatermark adds. It stays null when that
        /// resource stream cannot be found, and in that case no watermarks are added.
        /// </summary>
        private OxyImage _logoImage;
        /// <summary>
        /// One converter instance is reused by every device-serial PropertyGroupDescription that
        /// Measurements_CollectionChanged creates, so no converter is allocated per grouping.
        /// </summary>
        private readonly DeviceSnConverter _deviceSnConverter = new DeviceSnConverter();
        /// <summary>
        /// Backing field for CurrentProject. Write it only through the property so that
        /// CurrentProjectChanged fires. Null means the project in memory has not yet been loaded
        /// from or saved to a file.
        /// </summary>
        private FileInfo _currentProject;

        #endregion

        #region Public Properties

        /// <summary>
        /// Yields null when DataContext is not a MainViewModel. The constructor dereferences it
        /// right after InitializeComponent, so a MainViewModel must already be the DataContext by
        /// then, or the Measurements subscription throws.
        /// </summary>
        public MainViewModel MainViewModel => DataContext as MainViewModel;

        /// <summary>
        /// Starting folder for the project, data and export dialogs, kept in user settings. An
        /// empty stored value means the default folder, which is the user's Personal folder
        /// combined with the application name. The setter stores an empty string when given exactly
        /// that default, so the setting stays empty while the user works in the default folder.
        /// Example: assigning the default stores "", and a later read returns the default path
        /// again.
        /// </summary>
        private static string WorkingFolder
        {
            get => string.IsNullOrEmpty(Properties.Settings.Default.WorkingFolder)
                ? defaultWorkingFolder
                : Properties.Settings.Default.WorkingFolder;
            set
            {
                Properties.Settings.Default.WorkingFolder = value == defaultWorkingFolder ? string.Empty : value;
                // Settings are saved on every assignment. DoOpen and Save(string) assign after
                // each successful file operation, so each one writes the settings store.
                Properties.Settings.Default.Save();
            }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Builds the view and its first, empty project from persisted settings, then creates and
        /// initialises the RemoteViewModel so the hardware side matches that project.
        /// </summary>
        public MainView()
        {
            // Must run first because it creates the named elements used below and in the handlers,
            // such as MeasurementListBox, clientTextBox and the plot views.
            InitializeComponent();

            // On first use the serialized settings string is empty. A complete default
            // ApplicationSettings is then built with one result-enabled list per standard family,
            // part, source and method combination, serialized with ToString and saved, so the read
            // below has a string to parse.
            if (string.IsNullOrEmpty(Properties.Settings.Default.ApplicationSettings))
            {
                Properties.Settings.Default.ApplicationSettings = new ApplicationSettings
                {
                    Mapping = Mapping.CreateDefault(),
                    AirborneResultEnabledList = ResultEnabled.CreateDefault(StandardFamily.BauSchG_DIN_4109, StandardPart.Airborne),
                    ImpactResultEnabledList = ResultEnabled.CreateDefault(StandardFamily.BauSchG_DIN_4109, StandardPart.Impact),
                    ImpactRubberBallResultEnabledList = ResultEnabled.CreateDefault(StandardFamily.BauSchG_DIN_4109,
                        StandardPart.Impact, SoundSource.DHammerRubberball),
                    FacadeResultEnabledList = ResultEnabled.CreateDefault(StandardFamily.BauSchG_DIN_4109, StandardPart.Facade),
                    FacadeGlobalResultEnabledList = ResultEnabled.CreateDefault(StandardFamily.BauSchG_DIN_4109, StandardPart.Facade,
                        measurementMethod: MeasurementMethod.FieldLong),
                    FacadeSia2020ResultEnabledList = ResultEnabled.CreateDefault(StandardFamily.SIA_2020,
                        StandardPart.Facade),
                    FacadeGlobalDin4109ResultEnabledList = ResultEnabled.CreateDefault(StandardFamily.DIN_4109,
                        StandardPart.Facade, measurementMethod: MeasurementMethod.FieldLong),
                    AstmAirborneResultEnabledList =
                        ResultEnabled.CreateDefault(StandardFamily.ASTM, StandardPart.Airborne),
                    AstmImpactResultEnabledList = ResultEnabled.CreateDefault(StandardFamily.ASTM, StandardPart.Impact),
                    AstmFacadeResultEnabledList = ResultEnabled.CreateDefault(StandardFamily.ASTM, StandardPart.Facade),
                    Airborne10140ResultEnabledList =
                        ResultEnabled.CreateDefault(StandardFamily.EN_ISO_10140, StandardPart.Airborne),
                    Airborne10140TechnicalElementResultEnabledList =
                        ResultEnabled.CreateDefault(StandardFamily.EN_ISO_10140, StandardPart.Airborne,
                            testArrangement: TestArrangement.TechnicalElement),
                    Impact10140ResultEnabledList =
                        ResultEnabled.CreateDefault(StandardFamily.EN_ISO_10140, StandardPart.Impact),
                    ImpactRubberBall10140ResultEnabledList = ResultEnabled.CreateDefault(StandardFamily.EN_ISO_10140,
                        StandardPart.Impact, SoundSource.DHammerRubberball),
                    AirborneBB93ResultEnabledList = ResultEnabled.CreateDefault(StandardFamily.BB93,
                        StandardPart.Airborne),
                    ImpactBB93ResultEnabledList = ResultEnabled.CreateDefault(StandardFamily.BB93,
                        StandardPart.Impact),
                    FacadeNen5077ResultEnabledList = ResultEnabled.CreateDefault(StandardFamily.NEN_5077_2016,
                        StandardPart.Facade)
                }.ToString();
                // Saving here persists the defaults immediately, so the next start skips this
                // block even if the application ends before anything else writes settings.
                Properties.Settings.Default.Save();
            }

            // Any result list that comes back null from the stored string is replaced below with
            // the same default the first-run block uses. These repairs live only in this in-memory
            // object and are not written back to the settings store here.
            var settings = ApplicationSettings.FromString(Properties.Settings.Default.ApplicationSettings);

            if (settings.AirborneResultEnabledList == null)
            {
                settings.AirborneResultEnabledList =
                    ResultEnabled.CreateDefault(StandardFamily.BauSchG_DIN_4109, StandardPart.Airborne);
            }

            if (settings.ImpactResultEnabledList == null)
            {
                settings.ImpactResultEnabledList = ResultEnabled.CreateDefault(StandardFamily.BauSchG_DIN_4109,
                    StandardPart.Impact);
            }

            if (settings.ImpactRubberBallResultEnabledList == null)
            {
                settings.ImpactRubberBallResultEnabledList = ResultEnabled.CreateDefault(StandardFamily.BauSchG_DIN_4109,
                    StandardPart.Impact, SoundSource.DHammerRubberball);
            }

            if (settings.FacadeResultEnabledList == null)
            {
                settings.FacadeResultEnabledList = ResultEnabled.CreateDefault(StandardFamily.BauSchG_DIN_4109,
                    StandardPart.Facade);
            }

            if (settings.FacadeGlobalResultEnabledList == null)
            {
                settings.FacadeGlobalResultEnabledList = ResultEnabled.CreateDefault(StandardFamily.BauSchG_DIN_4109,
                    StandardPart.Facade, measurementMethod: MeasurementMethod.FieldLong);
            }

            if (settings.FacadeSia2020ResultEnabledList == null)
            {
                settings.FacadeSia2020ResultEnabledList = ResultEnabled.CreateDefault(StandardFamily.SIA_2020,
                    StandardPart.Facade);
            }

            if (settings.FacadeGlobalDin4109ResultEnabledList == null)
            {
                settings.FacadeGlobalDin4109ResultEnabledList = ResultEnabled.CreateDefault(StandardFamily.DIN_4109,
                    StandardPart.Facade, measurementMethod: MeasurementMethod.FieldLong);
            }

            if (settings.AstmAirborneResultEnabledList == null)
            {
                settings.AstmAirborneResultEnabledList = ResultEnabled.CreateDefault(StandardFamily.ASTM,
                    StandardPart.Airborne);
            }

            if (settings.AstmImpactResultEnabledList == null)
            {
                settings.AstmImpactResultEnabledList = ResultEnabled.CreateDefault(StandardFamily.ASTM,
                    StandardPart.Impact);
            }

            if (settings.AstmFacadeResultEnabledList == null)
            {
                settings.AstmFacadeResultEnabledList = ResultEnabled.CreateDefault(StandardFamily.ASTM,
                    StandardPart.Facade);
            }

            if (settings.Airborne10140ResultEnabledList == null)
            {
                settings.Airborne10140ResultEnabledList = ResultEnabled.CreateDefault(StandardFamily.EN_ISO_10140,
                    StandardPart.Airborne);
            }

            if (settings.Airborne10140TechnicalElementResultEnabledList == null)
            {
                settings.Airborne10140TechnicalElementResultEnabledList = ResultEnabled.CreateDefault(
                    StandardFamily.EN_ISO_10140, StandardPart.Airborne, testArrangement: TestArrangement.TechnicalElement);
            }

            if (settings.Impact10140ResultEnabledList == null)
            {
                settings.Impact10140ResultEnabledList = ResultEnabled.CreateDefault(StandardFamily.EN_ISO_10140,
                    StandardPart.Impact);
            }

            if (settings.ImpactRubberBall10140ResultEnabledList == null)
            {
                settings.ImpactRubberBall10140ResultEnabledList = ResultEnabled.CreateDefault(
                    StandardFamily.EN_ISO_10140, StandardPart.Impact, SoundSource.DHammerRubberball);
            }

            if (settings.AirborneBB93ResultEnabledList == null)
            {
                settings.AirborneBB93ResultEnabledList = ResultEnabled.CreateDefault(StandardFamily.BB93,
                    StandardPart.Airborne);
            }

            if (settings.ImpactBB93ResultEnabledList == null)
            {
                settings.ImpactBB93ResultEnabledList = ResultEnabled.CreateDefault(StandardFamily.BB93,
                    StandardPart.Impact);
            }

            if (settings.FacadeNen5077ResultEnabledList == null)
            {
                settings.FacadeNen5077ResultEnabledList = ResultEnabled.CreateDefault(StandardFamily.NEN_5077_2016,
                    StandardPart.Facade);
            }

            // The subscription comes before MainViewModel.New, so any change New makes to
            // Measurements already reaches the device-serial grouping handler.
            MainViewModel.Measurements.CollectionChanged += Measurements_CollectionChanged;

            // The last chosen standard selection is stored as five integers and cast back to the
            // enums. An out-of-range stored integer still casts without error and flows into New
            // unchanged.
            var standardFamily = (StandardFamily) Properties.Settings.Default.StandardFamily;
            var standardPart = (StandardPart) Properties.Settings.Default.StandardPart;
            var soundSource = (SoundSource) Properties.Settings.Default.SoundSource;
            var testArrangement = (TestArrangement) Properties.Settings.Default.TestArrangement;
            var measurementMethod = (MeasurementMethod) Properties.Settings.Default.MeasurementMethod;

            // settings.CopyTo receives the same five values, so the settings object handed to New
            // corresponds to the selection the project is created with.
            MainViewModel.New(standardFamily, standardPart, soundSource, testArrangement, measurementMethod,
                settings.CopyTo(standardFamily, standardPart, soundSource, testArrangement, measurementMethod));

            // Microphone corrections must be loaded before InitRemoteViewModel, which passes
            // MainViewModel.MicrophoneCorrectionList on to the remote model.
            ReloadMicrophoneCorrectionList();

            // The remote model is created only after New, so Init reads the new project's standard
            // selection, room volumes and settings rather than empty values.
            RemoteViewModel = new RemoteViewModel();
            InitRemoteViewModel();
            // Subscribed once here. Measurements produced outside a Play run reach the project
            // through RemoteViewModel_AddAdditionalMeasurement.
            RemoteViewModel.AddAdditionalMeasurement += RemoteViewModel_AddAdditionalMeasurement;
        }

        /// <summary>
        /// Pushes the current project's standard selection, room volumes, highest existing RTA file
        /// number, settings, microphone corrections and import level into RemoteViewModel. It is
        /// called again after New, a successful DoOpen, an accepted settings dialog, and Rt60Method
        /// or Rt60InputRange changes, so the remote side does not keep stale project values.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void InitRemoteViewModel()
        {
            RemoteViewModel.Init(MainViewModel.StandardFamily, MainViewModel.StandardPart, MainViewModel.SoundSource,
                MainViewModel.MeasurementMethod, MainViewModel.SourceRoomVolume, MainViewModel.ReceivingRoomVolume,
                GetMaxRtaNameNumber(), MainViewModel.Settings, MainViewModel.MicrophoneCorrectionList,
                MainViewModel.ImportLevel);
        }

        /// <summary>
        /// Groups the measurement list by device serial number, but only while the measurements
        /// come from more than one device. It returns without change when the list has no
        /// CollectionView or that view cannot group.
        /// </summary>
        private void Measurements_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // GetDefaultView gives the shared view that the ListBox displays, so group
            // descriptions added here change what the user sees.
            if (!(CollectionViewSource.GetDefaultView(MeasurementListBox.ItemsSource) is CollectionView view))
            {
                return;
            }

            if (!view.CanGroup || view.GroupDescriptions == null)
            {
                return;
            }

            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                case NotifyCollectionChangedAction.Remove:
                case NotifyCollectionChangedAction.Replace:
                    // Counts distinct DeviceSN values over all measurements. For example, serials
                    // A, A, B give 2 and grouping is switched on; deleting the B measurement
                    // leaves 1 and grouping is cleared. A null serial counts as one distinct value
                    // of its own.
                    if (MainViewModel.Measurements.Select(x => x.DeviceSN).Distinct().ToList().Count > 1)
                    {
                        var groupDescription =
                            new PropertyGroupDescription(Core.Properties.Resources.Text_DeviceSN, _deviceSnConverter);
                        // Only the count is checked, so once any group description exists no
                        // second one is added on later changes. The grouping is therefore created
                        // once per multi-device period.
                        if (view.GroupDescriptions.Count == 0)
                        {
                            view.GroupDescriptions.Add(groupDescription);
                        }
                    }
                    else
                    {
                        view.GroupDescriptions.Clear();
                    }

                    break;
                case NotifyCollectionChangedAction.Reset:
                    // Reset drops grouping whatever remains in the list. It comes back on the next
                    // Add, Remove or Replace that leaves more than one serial.
                    view.GroupDescriptions.Clear();
                    break;
                // A move only reorders items and does not change the set of serials, so the
                // grouping decision stays as it was.
                case NotifyCollectionChangedAction.Move:

                    break;
                default:
                    // Every NotifyCollectionChangedAction member is handled above, so only a value
                    // outside the enum reaches this throw.
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Adapts the chart rows to the display scale, then either opens a project passed on the
        /// command line or puts focus on the client field.
        /// </summary>
        private void MainView_OnLoaded(object sender, RoutedEventArgs args)
        {
            var resizer = PresentationSource.FromVisual(this);
            if (resizer != null)
            {
                // TransformToDevice M11 and M22 are the horizontal and vertical DPI scale factors.
                // Exactly 1.5 (144 DPI, 150 %) switches the two chart rows to a 60/40 star split.
                // The comparison is exact, so any other scale keeps the heights from XAML.
                var compositionTarget = resizer.CompositionTarget;
                // ReSharper disable CompareOfFloatsByEqualityOperator
                if (compositionTarget != null && compositionTarget.TransformToDevice.M11 == 1.5 &&
                    compositionTarget.TransformToDevice.M22 == 1.5)
                {
                    gridCharts.RowDefinitions[0].Height = new GridLength(60, GridUnitType.Star);
                    gridCharts.RowDefinitions[1].Height = new GridLength(40, GridUnitType.Star);
                }
            }

            // ReSharper restore CompareOfFloatsByEqualityOperator
            if (!(Application.Current is App app))
            {
                return;
            }

            // The argument is opened only when it names an existing file ending in the project
            // extension, compared case-insensitively. File.Exists returns false for a null
            // argument, so starting without arguments takes the focus branch.
            if (File.Exists(app.FirstArgument) && app.FirstArgument.EndsWith(Core.Properties.Resources.File_Extension,
                    StringComparison.CurrentCultureIgnoreCase))
            {
                // No SetFocus here, because DoOpen focuses and selects the client field itself in
                // its finally block once loading has run.
                DoOpen(app.FirstArgument);
            }
            else
            {
                SetFocus();
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SetFocus()
        {
            clientTextBox.Focus();
        }

        /// <summary>
        /// Attaches the application's commands and keyboard shortcuts to the host window, so they
        /// work wherever focus is inside it. It also builds the recent menu and gives each plot its
        /// own zoom-out and copy bindings. Each call adds new window bindings and watermark
        /// annotations, so the host should call it once.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void BindWindowCommands(Window window)
        {
            // Import
            var binding = new CommandBinding
            {
                Command = ApplicationCommands.Import
            };
            // ApplicationCommands here is the application's own command class. The WPF class of
            // the same name is written out in full (System.Windows.Input) for Print, PrintPreview,
            // SelectAll and Copy.
            binding.CanExecute += ApplicationImport_CanExecute;
            binding.Executed += ApplicationImport_Executed;

            window.CommandBindings.Add(binding);

            // Settings
            binding = new CommandBinding
            {
                Command = ApplicationCommands.Settings
            };
            binding.CanExecute += ApplicationSettings_CanExecute;
            binding.Executed += ApplicationSettings_Executed;

            window.CommandBindings.Add(binding);

            // Change view
            binding = new CommandBinding
            {
                Command = ApplicationCommands.ChangeView
            };
            // ChangeView gets no CanExecute handler; the view to switch to arrives as the command
            // parameter.
            binding.Executed += ChangeView_Executed;

            window.CommandBindings.Add(binding);

            // Excel
            binding = new CommandBinding
            {
                Command = ApplicationCommands.ExportToExcel
            };
            // Export to Excel reuses ApplicationSettings_CanExecute, which sets true
            // unconditionally. Export therefore stays available while a measurement runs, unlike
            // Print and Import.
            binding.CanExecute += ApplicationSettings_CanExecute;
            binding.Executed += ExportToExcel_Executed;

            window.CommandBindings.Add(binding);

            // Print
            binding = new CommandBinding
            {
                Command = System.Windows.Input.ApplicationCommands.Print
            };
            // Print and PrintPreview share one CanExecute: both need at least one result and no
            // measurement in progress.
            binding.CanExecute += Print_CanExecute;
            binding.Executed += Print_Executed;

            window.CommandBindings.Add(binding);

            binding = new CommandBinding
            {
                Command = System.Windows.Input.ApplicationCommands.PrintPreview
            };
            binding.CanExecute += Print_CanExecute;
            binding.Executed += Preview_Executed;

            window.CommandBindings.Add(binding);

            // Alt+1, Alt+2 and Alt+3 carry the Core.MainView value as CommandParameter, and
            // ChangeView_Executed casts it back to switch the visible view.
            window.InputBindings.Add(new KeyBinding(ApplicationCommands.ChangeView,
                new KeyGesture(Key.D1, ModifierKeys.Alt))
                {
                    CommandParameter = Core.MainView.Measurements
                });
            window.InputBindings.Add(new KeyBinding(ApplicationCommands.ChangeView,
                new KeyGesture(Key.D2, ModifierKeys.Alt))
                {
                    CommandParameter = Core.MainView.Calculations
                });
            window.InputBindings.Add(new KeyBinding(ApplicationCommands.ChangeView,
                new KeyGesture(Key.D3, ModifierKeys.Alt))
                {
                    CommandParameter = Core.MainView.Results
                });

            // Ctrl+A is bound at window level; SelectAll_CanExecute then enables it only in the
            // measurements view, and only while some items are still unselected.
            window.InputBindings.Add(new KeyBinding(System.Windows.Input.ApplicationCommands.SelectAll,
                new KeyGesture(Key.A, ModifierKeys.Control)));
            window.CommandBindings.Add(new CommandBinding(System.Windows.Input.ApplicationCommands.SelectAll,
                SelectAll_Executed, SelectAll_CanExecute));

            // Escape clears the selection of the current view through ClearSelection_Executed,
            // subject to ClearSelection_CanExecute.
            window.InputBindings.Add(new KeyBinding(ApplicationCommands.ClearSelection, new KeyGesture(Key.Escape)));
            window.CommandBindings.Add(new CommandBinding(ApplicationCommands.ClearSelection, ClearSelection_Executed,
                ClearSelection_CanExecute));

            // Alt+F5 scans for devices and opens the hardware dialog, F5 starts a measurement run,
            // and F8 stops it.
            window.InputBindings.Add(new KeyBinding(ApplicationCommands.Connect,
                new KeyGesture(Key.F5, ModifierKeys.Alt)));
            window.CommandBindings.Add(new CommandBinding(ApplicationCommands.Connect, ApplicationConnect_Executed));

            window.InputBindings.Add(new KeyBinding(MediaCommands.Play, new KeyGesture(Key.F5)));
            window.CommandBindings.Add(new CommandBinding(MediaCommands.Play, MediaCommandsPlay_Executed));

            window.InputBindings.Add(new KeyBinding(MediaCommands.Stop, new KeyGesture(Key.F8)));
            window.CommandBindings.Add(new CommandBinding(MediaCommands.Stop, MediaCommandsStop_Executed));

            // Fills the recent-projects menu from settings at start-up; the argument is not used
            // by that method.
            ApplicationRecentCommandsExecute(null);

            // Bindings declared on the plot are cleared first, so zoom-out and copy reach these
            // handlers. The live RTA, RT60 and calculation plots copy at their on-screen size; the
            // result plot copies at the fixed report ratio.
            RtaPlotView.CommandBindings.Clear();
            RtaPlotView.CommandBindings.Add(new CommandBinding(ApplicationCommands.ZoomAllOut,
                ApplicationZoomAllOut_Executed));
            RtaPlotView.CommandBindings.Add(new CommandBinding(System.Windows.Input.ApplicationCommands.Copy,
                CopyPlotSize_Executed));

            // Skipped in the designer, where the watermark resource is not loaded and no
            // annotations are added.
            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                var entryAssembly = Assembly.GetEntryAssembly();
                // WPF compiles a project's Resource items into the manifest resource named after
                // the assembly plus ".g.resources", keyed by lower-case relative path, so
                // "logo.png" is looked up there with case ignored.
                var stream = entryAssembly.GetManifestResourceStream(entryAssembly.GetName().Name + ".g.resources");
                if (stream != null)
                {
                    var resourceReader = new ResourceSet(stream);
                    // The using disposes the resource stream once the OxyImage has been
                    // constructed from it.
                    using (var strm = resourceReader.GetObject("logo.png", true) as Stream)
                    {
                        _logoImage = new OxyImage(strm);
                    }

                    // All four plot models must already exist here. Each receives its own
                    // annotation, and all of them share the single _logoImage.
                    PlotModelWatermark(RtaPlotView.Model);
                    PlotModelWatermark(Rt60PlotView.Model);
                    PlotModelWatermark(CalculationsPlotView.Model);
                    PlotModelWatermark(ResultPlotView.Model);
                }
            }

            Rt60PlotView.CommandBindings.Clear();
            Rt60PlotView.CommandBindings.Add(new CommandBinding(ApplicationCommands.ZoomAllOut,
                ApplicationZoomAllOut_Executed));
            Rt60PlotView.CommandBindings.Add(new CommandBinding(System.Windows.Input.ApplicationCommands.Copy,
                CopyPlotSize_Executed));

            CalculationsPlotView.CommandBindings.Clear();
            CalculationsPlotView.CommandBindings.Add(new CommandBinding(ApplicationCommands.ZoomAllOut,
                ApplicationZoomAllOut_Executed));
            CalculationsPlotView.CommandBindings.Add(new CommandBinding(System.Windows.Input.ApplicationCommands.Copy,
                CopyPlotSize_Executed));

            ResultPlotView.CommandBindings.Clear();
            ResultPlotView.CommandBindings.Add(new CommandBinding(ApplicationCommands.ZoomAllOut,
                ApplicationZoomAllOut_Executed));
            ResultPlotView.CommandBindings.Add(new CommandBinding(System.Windows.Input.ApplicationCommands.Copy,
                CopyPlotImage_Executed));
        }

        /// <summary>
        /// Switches the visible view to the Core.MainView value passed as parameter; a parameter of
        /// any other type makes the cast throw.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ChangeView_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            MainViewModel.View = (Core.MainView) e.Parameter;
        }

        /// <summary>
        /// Adds the logo at reduced opacity to the bottom-right of the plot area. X and Y of 1
        /// relative to the plot area give that corner, right and bottom alignment make the image
        /// extend up and to the left from it, and the -5 screen-unit offsets pull it five pixels
        /// inward. Width is fixed at 64 screen units.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void PlotModelWatermark(PlotModel model)
        {
            model.Annotations.Add(new OxyPlot.Annotations.ImageAnnotation
            {
                ImageSource = _logoImage,
                Opacity = 0.5,
                Interpolate = false,
                OffsetY = new PlotLength(-5, PlotLengthUnit.ScreenUnits),
                OffsetX = new PlotLength(-5, PlotLengthUnit.ScreenUnits),
                X = new PlotLength(1, PlotLengthUnit.RelativeToPlotArea),
                Y = new PlotLength(1, PlotLengthUnit.RelativeToPlotArea),
                Width = new PlotLength(64, PlotLengthUnit.ScreenUnits),
                HorizontalAlignment = OxyPlot.HorizontalAlignment.Right,
                VerticalAlignment = OxyPlot.VerticalAlignment.Bottom
            });
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// File of the open project, or null while the project is unsaved or after a failed load or
        /// save. Every assignment raises CurrentProjectChanged, even when the value does not
        /// change.
        /// </summary>
        public FileInfo CurrentProject
        {
            get => _currentProject;
            private set
            {
                _currentProject = value;
                NotifyCurrentProjectChanged();
            }
        }

        #endregion

        #region Public Events

        /// <summary>
        /// Raised from the CurrentProject setter, including when it is reset to null after an
        /// error, so subscribers can update anything that shows the project name.
        /// </summary>
        public event EventHandler CurrentProjectChanged;

        #endregion

        #region Notification Methods

        protected void NotifyCurrentProjectChanged()
        {
            CurrentProjectChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Keeps a most-recently-used list of at most ten full paths, newest first, then saves
        /// settings and rebuilds the menu. Example: with [B, A] stored, reopening A removes A,
        /// leaving [B], and inserting it at the front gives [A, B]. Removal matches exact strings,
        /// so the same file reached through a differently spelled path can appear twice.
        /// </summary>
        private void AddRecentProject(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return;
            }

            if (Properties.Settings.Default.RecentProjects == null)
            {
                Properties.Settings.Default.RecentProjects = new StringCollection();
            }

            // Converting to the full path makes relative and absolute spellings of one file
            // collapse to a single entry.
            var fullName = new FileInfo(path).FullName;
            Properties.Settings.Default.RecentProjects.Remove(fullName);
            Properties.Settings.Default.RecentProjects.Insert(0, fullName);
            // The list grows by at most one per call, so this normally removes just the single
            // eleventh entry; the loop also trims a longer stored list.
            while (Properties.Settings.Default.RecentProjects.Count > 10)
            {
                Properties.Settings.Default.RecentProjects.RemoveAt(10);
            }

            Properties.Settings.Default.Save();
            ApplicationRecentCommandsExecute(null);
        }

        /// <summary>
        /// Rebuilds the recent-projects submenu from settings. The submenu is hidden when there are
        /// no entries.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ApplicationRecentCommandsExecute(object e)
        {
            RecentMenuItem.Items.Clear();

            if (Properties.Settings.Default.RecentProjects == null)
            {
                return;
            }

            foreach (var path in Properties.Settings.Default.RecentProjects)
            {
                var s = Path.GetFileNameWithoutExtension(path);
                // GetFileNameWithoutExtension returns null only for a null path, so a null entry
                // in the stored collection is skipped.
                if (s != null)
                {
                    // WPF menu headers treat a single underscore as an access-key marker, so each
                    // underscore is doubled to display literally. The full path is used as tooltip
                    // and as the Open command parameter.
                    var mi = new MenuItem
                    {
                        Header = s.Replace("_", "__"),
                        ToolTip = path,
                        Command = System.Windows.Input.ApplicationCommands.Open,
                        CommandParameter = path,
                        InputGestureText = null
                    };
                    RecentMenuItem.Items.Add(mi);
                }
            }

            // Collapsing the item keeps an empty recent submenu from appearing in the menu.
            RecentMenuItem.Visibility =
                RecentMenuItem.Items.Count > 0
                    ? Visibility.Visible
                    : Visibility.Collapsed;
        }

        #endregion

        #region File Methods

        /// <summary>
        /// Starts a new project from the choices in the NewWindow dialog. It does nothing while
        /// measuring or when the user cancels the save prompt. On acceptance the project is
        /// rebuilt, CurrentProject is cleared so the next save asks for a file name, and the remote
        /// model is reinitialised.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void New()
        {
            if (IsMeasuring)
            {
                return;
            }

            if (!ContinueFromSave())
            {
                return;
            }

            // IsNew tells the dialog to act as the new-project dialog rather than the settings
            // editor opened by ApplicationSettings_Executed, which sets it to false.
            var window = new NewWindow
            {
                Owner = Window.GetWindow(this),
                NewWindowViewModel =
                {
                    IsNew = true
                }
            };

            var dialogResult = window.ShowDialog();
            if (dialogResult.HasValue && dialogResult.Value)
            {
                var newWindowViewModel = window.NewWindowViewModel;
                MainViewModel.New(newWindowViewModel.StandardFamily, newWindowViewModel.StandardPart,
                    newWindowViewModel.SoundSource, newWindowViewModel.TestArrangement,
                    newWindowViewModel.MeasurementMethod,
                    newWindowViewModel.ApplicationSettings.CopyTo(newWindowViewModel.StandardFamily,
                        newWindowViewModel.StandardPart, newWindowViewModel.SoundSource,
                        newWindowViewModel.TestArrangement, newWindowViewModel.MeasurementMethod));

                // Focus goes back to the client field first, then CurrentProject is cleared, which
                // notifies subscribers that there is no file.
                SetFocus();
                CurrentProject = null;

                InitRemoteViewModel();
            }
        }

        /// <summary>
        /// Opens a project after the measuring and unsaved-changes checks pass. A string argument
        /// is taken as a path and opened directly; any other value, null included, shows an
        /// open-file dialog instead.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Load(object e)
        {
            if (IsMeasuring)
            {
                return;
            }

            if (!ContinueFromSave())
            {
                return;
            }

            // A missing path shows an error and returns. The entry remains in the recent list,
            // because only AddRecentProject edits that list.
            if (e is string path)
            {
                if (!File.Exists(path))
                {
                    // The missing-file message is shown as the main text with empty detail.
                    TaskDialog.Show(Properties.Resources.Text_ErrorNoProject, string.Empty, string.Empty,
                        MessageBoxButton.OK, MessageBoxResult.OK, CustomDialogIcons.Stop);
                    return;
                }

                DoOpen(path);
            }
            else
            {
                var openFileDialog = new OpenFileDialog
                {
                    InitialDirectory = HelperInitialFolder(),
                    Filter = Properties.Resources.Filter_FileDialog + Core.Properties.Resources.Filter_Project,
                    FilterIndex = 1
                };

                var dialogResult = openFileDialog.ShowDialog();
                if (dialogResult.HasValue && dialogResult.Value)
                {
                    DoOpen(openFileDialog.FileName);
                }
            }
        }

        /// <summary>
        /// Gives the dialogs a usable starting folder. It returns WorkingFolder when it exists,
        /// otherwise tries to create it. A creation error is swallowed, and the default folder is
        /// returned when the stored one still does not exist, for example one on a drive that is no
        /// longer attached.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string HelperInitialFolder()
        {
            if (Directory.Exists(WorkingFolder))
            {
                return WorkingFolder;
            }

            // Creation failures are ignored on purpose, because the existence check below chooses
            // the fallback.
            try
            {
                Directory.CreateDirectory(WorkingFolder);
                // ReSharper disable once EmptyGeneralCatchClause
            }
            catch
            {
            }

            return Directory.Exists(WorkingFolder)
                ? WorkingFolder
                : defaultWorkingFolder;
        }

        /// <summary>
        /// Writes the project and returns true only when the file was written. With a known file
        /// and saveAs false it overwrites that file without a dialog; otherwise a save dialog
        /// seeded with the current project name asks for the target.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool Save(bool saveAs = false)
        {
            if (IsMeasuring)
            {
                return false;
            }

            // Moving focus to the current view's list takes it out of any text box being edited,
            // so bindings that update on lost focus commit before the data is written.
            ToViewFocus();

            // Both conditions are needed to skip the dialog: an unsaved project or an explicit
            // Save As goes through the dialog below.
            if (CurrentProject != null && !saveAs)
            {
                return Save(CurrentProject.FullName);
            }

            var saveFileDialog = new SaveFileDialog
            {
                InitialDirectory = HelperInitialFolder(),
                Filter = Properties.Resources.Filter_FileDialog + Core.Properties.Resources.Filter_Project,
                FilterIndex = 1
            };

            if (CurrentProject != null)
            {
                var name = Path.GetFileNameWithoutExtension(CurrentProject.FullName);
                saveFileDialog.FileName = name;
            }

            saveFileDialog.OverwritePrompt = true;
            var dialogResult = saveFileDialog.ShowDialog();
            // Short-circuiting means Save(path) runs only when the dialog was confirmed; a
            // cancelled dialog returns false.
            return dialogResult != null && dialogResult.Value && Save(saveFileDialog.FileName);
        }

        /// <summary>
        /// Asks whether the current project may be replaced; false means the caller must abort.
        /// While measuring it informs and returns false. Without changes it returns true. Otherwise
        /// Yes returns the result of Save(), so a cancelled save dialog or failed write also
        /// aborts; No returns true and discards the changes; Cancel or a closed dialog returns
        /// false.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool ContinueFromSave()
        {
            if (IsMeasuring)
            {
                TaskDialog.Show(Properties.Resources.Text_MeasurementInProgress,
                    Properties.Resources.Text_StopMeasurementFirst, string.Empty, MessageBoxButton.OK,
                    MessageBoxResult.OK, CustomDialogIcons.Information);
                return false;
            }

            ToViewFocus();

            // Focus is moved first so that a pending edit is committed and can count toward
            // HasChanged.
            if (!MainViewModel.HasChanged)
            {
                return true;
            }

            var sInformation = CurrentProject == null
                ? Properties.Resources.Text_SaveChangesToProject
                : string.Format(Properties.Resources.Text_SaveChangesToFile,
                    Path.GetFileNameWithoutExtension(CurrentProject.Name));
            var result = TaskDialog.Show(Properties.Resources.Text_SaveChanges, sInformation, string.Empty,
                MessageBoxButton.YesNoCancel, MessageBoxResult.Yes, CustomDialogIcons.Question);
            // The prompt names the file when a project file is known, and uses a generic message
            // otherwise.
            switch (result)
            {
                case MessageBoxResult.Yes:
                    return Save();
                case MessageBoxResult.No:
                    return true;
                case MessageBoxResult.None:
                case MessageBoxResult.Cancel:
                    return false;
                default:
                    // A Yes/No/Cancel dialog is not expected to return OK, so any other result is
                    // treated as an error.
                    throw new ArgumentException();
            }
        }

        /// <summary>
        /// Loads a project file into MainViewModel without blocking the current call: the window is
        /// disabled and a loading status is shown, then the actual read runs later on the UI
        /// thread. Callers return before the outcome is known; success and failure are handled
        /// entirely in the queued delegate.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void DoOpen(string path)
        {
            Window.GetWindow(this).IsEnabled = false;
            txtStatus.Text = Properties.Resources.Status_Loading;
            // Background priority is lower than rendering, so the disabled window and the loading
            // text are drawn before the read starts.
            Dispatcher.BeginInvoke(DispatcherPriority.Background,
                new Action(
                    delegate
                    {
                        try
                        {
                            using (var fs = new FileStream(path, FileMode.Open, FileAccess.Read))
                            using (var reader = new BinaryReader(fs))
                            {
                                MainViewModel.Load(reader);
                            }

                            // CurrentProject, working folder, recent list and jump list are
                            // updated only after Load returned without an exception, so a file
                            // that fails to load is never recorded.
                            CurrentProject = new FileInfo(path);
                            WorkingFolder = CurrentProject.DirectoryName;
                            AddRecentProject(path);
                            // Also adds the path to the Windows taskbar jump list's recent
                            // category.
                            System.Windows.Shell.JumpList.AddToRecentCategory(path);
                            InitRemoteViewModel();
                        }
                        catch (Exception ex)
                        {
                            // Any exception is shown with its message, and the project is treated
                            // as unsaved by clearing CurrentProject.
                            TaskDialog.Show(Properties.Resources.Text_ErrorLoadingProject, ex.Message,
                                string.Empty, MessageBoxButton.OK, MessageBoxResult.OK, CustomDialogIcons.Stop);
                            CurrentProject = null;
                        }
                        finally
                        {
                            txtStatus.Text = string.Empty;
                            clientTextBox.SelectAll();
                            Window.GetWindow(this).IsEnabled = true;
                            clientTextBox.Focus();
                        }
                    }));
        }

        /// <summary>
        /// Writes the project to the given path with a BinaryWriter. On success the path becomes
        /// CurrentProject, the working folder and the newest recent entry, and true is returned. On
        /// any exception the message is shown, CurrentProject is cleared and false is returned, so
        /// the next Save asks for a file name.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool Save(string path)
        {
            try
            {
                // FileMode.Create creates the file or truncates an existing one before
                // MainViewModel.Save writes into it.
                using (var fs = new FileStream(path, FileMode.Create, FileAccess.Write))
                using (var writer = new BinaryWriter(fs))
                {
                    MainViewModel.Save(writer);
                }

                CurrentProject = new FileInfo(path);
                WorkingFolder = CurrentProject.DirectoryName;
                AddRecentProject(path);

                return true;
            }
            catch (Exception ex)
            {
                TaskDialog.Show(Properties.Resources.Text_ErrorSavingProject, ex.Message, string.Empty,
                    MessageBoxButton.OK,
                    MessageBoxResult.OK, CustomDialogIcons.Stop);
                // The project is treated as unsaved after a failed write, even if it was loaded
                // from a file.
                CurrentProject = null;

                return false;
            }
        }

        /// <summary>
        /// Lets the user pick a folder and imports it through the Import command, which expands the
        /// directory into its files.
        /// </summary>
        private void OpenFolders_Click(object sender, RoutedEventArgs e)
        {
            var commonOpenFileDialog = new CommonOpenFileDialog
            {
                IsFolderPicker = true
            };
            if (commonOpenFileDialog.ShowDialog(Window.GetWindow(this)) == CommonFileDialogResult.Ok)
            {
                ShellObject item = null;
                try
                {
                    // If the picked item cannot be turned into a shell object, an error is shown
                    // and nothing is imported.
                    item = commonOpenFileDialog.FileAsShellObject;
                }
                catch
                {
                    TaskDialog.Show(Core.Properties.Resources.Filter_OpenFileDialog, string.Empty, string.Empty,
                        MessageBoxButton.OK, MessageBoxResult.OK, CustomDialogIcons.Stop);
                }

                if (item != null)
                {
                    // ParsingName is the file-system path of the folder; it is passed as a
                    // one-element string array, the parameter type ApplicationImport_Executed
                    // expects. The shell object is disposed after use.
                    ApplicationCommands.Import.Execute(new[] {item.ParsingName}, this);
                    item.Dispose();
                }
            }

            commonOpenFileDialog.Dispose();
        }

        /// <summary>
        /// Lets the user pick several data files and sends their names as a string array to the
        /// Import command. No initial directory is set, so the dialog chooses its own starting
        /// folder.
        /// </summary>
        private void OpenFiles_Click(object sender, RoutedEventArgs e)
        {
            var openFileDialog = new OpenFileDialog
            {
                Filter = Properties.Resources.Filter_OpenFileDialog +
                         Core.Properties.Resources.Filter_AllSupported,
                FilterIndex = 1,
                Multiselect = true
            };

            var dialogResult = openFileDialog.ShowDialog();
            if (dialogResult.HasValue && dialogResult.Value)
            {
                ApplicationCommands.Import.Execute(openFileDialog.FileNames, this);
            }
        }

        /// <summary>
        /// Turns the string[] parameter into a file list and passes it to MainViewModel.Import
        /// along with this view. Any other parameter type is ignored.
        /// </summary>
        private void ApplicationImport_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (!(e.Parameter is string[] paths))
            {
                return;
            }

            var fileInfoList = new List<FileInfo>();

            foreach (var path in paths)
            {
                // A directory contributes its files that match the all-files filter. GetFiles with
                // a pattern searches only the top level, so subfolders are not imported.
                var attr = File.GetAttributes(path);
                if (attr.HasFlag(FileAttributes.Directory))
                {
                    // Any other path, including one naming a single file, is taken as that file.
                    fileInfoList.AddRange(new DirectoryInfo(path).GetFiles(Core.Properties.Resources.Filter_AllFiles));
                }
                else
                {
                    fileInfoList.Add(new FileInfo(path));
                }
            }

            MainViewModel.Import(fileInfoList, this);
        }

        /// <summary>
        /// Import is disabled while a measurement runs.
        /// </summary>
        private void ApplicationImport_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = !IsMeasuring;
        }

        /// <summary>
        /// Adds the measurements from a data file to the current project and selects them, without
        /// replacing the project. CurrentProject stays unchanged, so no save prompt is needed. The
        /// window stays disabled until the queued read has finished.
        /// </summary>
        private void OpenSingle_Click(object sender, RoutedEventArgs e)
        {
            if (IsMeasuring)
            {
                return;
            }

            var openFileDialog = new OpenFileDialog
            {
                InitialDirectory = HelperInitialFolder(),
                Filter = Properties.Resources.Filter_FileDialog + Core.Properties.Resources.Filter_Data,
                FilterIndex = 1
            };

            var dialogResult = openFileDialog.ShowDialog();

            if (dialogResult == null || !dialogResult.Value)
            {
                return;
            }

            Window.GetWindow(this).IsEnabled = false;
            txtStatus.Text = Properties.Resources.Status_Loading;
            // Queued at Background priority like DoOpen, so the loading status is drawn before the
            // file is read.
            Dispatcher.BeginInvoke(DispatcherPriority.Background,
                new Action(
                    delegate
                    {
                        try
                        {
                            using (var fs = new FileStream(openFileDialog.FileName, FileMode.Open, FileAccess.Read))
                            using (var reader = new BinaryReader(fs))
                            {
                                // An empty result is reported as an error; the file was still read
                                // without an exception.
                                var list = MainViewModel.LoadMeasurements(reader);
                                if (list.Any())
                                {
                                    // The selection is cleared first so that only the measurements
                                    // just loaded end up selected; each addition raises
                                    // Measurement_SelectionChanged.
                                    MeasurementListBox.SelectedItems.Clear();
                                    foreach (var measurement in list)
                                    {
                                        MeasurementListBox.SelectedItems.Add(measurement);
                                    }
                                }
                                else
                                {
                                    TaskDialog.Show(Properties.Resources.Text_ErrorLoadingProject,
                                        Properties.Resources.Error_NoMeasurementsInProject,
                                        string.Empty, MessageBoxButton.OK, MessageBoxResult.OK,
                                        CustomDialogIcons.Stop);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            TaskDialog.Show(Properties.Resources.Text_ErrorLoadingProject, ex.Message,
                                string.Empty, MessageBoxButton.OK, MessageBoxResult.OK, CustomDialogIcons.Stop);
                        }
                        finally
                        {
                            txtStatus.Text = string.Empty;
                            Window.GetWindow(this).IsEnabled = true;
                            MeasurementListBox.Focus();
                        }
                    }));
        }

        /// <summary>
        /// Takes one result from another project file and adds it to the current project as a
        /// special-import measurement. The other project is loaded into a separate MainViewModel,
        /// checked for compatibility, calculated, and queried for its result. The return statements
        /// inside try still run the finally block, which re-enables the window.
        /// </summary>
        private void OpenSingleSpecialImport_Click(object sender, RoutedEventArgs e)
        {
            if (IsMeasuring)
            {
                return;
            }

            var openFileDialog = new OpenFileDialog
            {
                InitialDirectory = HelperInitialFolder(),
                Filter = Properties.Resources.Filter_FileDialog + Core.Properties.Resources.Filter_Project,
                FilterIndex = 1
            };

            var dialogResult = openFileDialog.ShowDialog();

            if (dialogResult == null || !dialogResult.Value)
            {
                return;
            }

            Window.GetWindow(this).IsEnabled = false;
            txtStatus.Text = Properties.Resources.Status_Loading;
            Dispatcher.BeginInvoke(DispatcherPriority.Background,
                new Action(
                    delegate
                    {
                        try
                        {
                            // The source project is loaded into a throwaway view model, so the
                            // current project and its measurements are untouched until the final
                            // add.
                            var viewModel = new MainViewModel();
                            using (var fs = new FileStream(openFileDialog.FileName, FileMode.Open, FileAccess.Read))
                            using (var reader = new BinaryReader(fs))
                            {
                                viewModel.Load(reader);
                            }

                            // An incompatible source stops the import with a message built from
                            // SpecialImportProjectNotCompatibleError.
                            if (
                                !MainViewModel.SpecialImportProjectIsCompatible(
                                    viewModel))
                            {
                                TaskDialog.Show(Properties.Resources.Text_ErrorLoadingProject,
                                    string.Format(Properties.Resources.Error_ProjectShouldBe,
                                        MainViewModel.SpecialImportProjectNotCompatibleError()),
                                    string.Empty, MessageBoxButton.OK, MessageBoxResult.OK, CustomDialogIcons.Stop);
                                return;
                            }

                            // The source must be calculated before SpecialImportGetResult can find
                            // a result in it.
                            viewModel.Calculate();

                            var measurement = MainViewModel.SpecialImportGetResult(viewModel);
                            if (measurement == null)
                            {
                                TaskDialog.Show(Properties.Resources.Text_ErrorLoadingProject,
                                    string.Format(Properties.Resources.Error_UnableToFind,
                                        MainViewModel.SpecialImportMenuHeader), string.Empty, MessageBoxButton.OK,
                                    MessageBoxResult.OK, CustomDialogIcons.Stop);
                                return;
                            }

                            Blocks.RefreshAssignable(MainViewModel.Settings.Positions, MainViewModel.StandardFamily,
                                MainViewModel.StandardPart, MainViewModel.SoundSource,
                                MainViewModel.MeasurementMethod, MainViewModel.SourceRoomVolume,
                                MainViewModel.ReceivingRoomVolume);

                            // The device serial comes from the first non-RT60 measurement of the
                            // source project. First throws when there is none, and the catch below
                            // reports that as a loading error.
                            MainViewModel.AddSpecialImportMeasurement(measurement.Data,
                                viewModel.Measurements.First(x => !x.IsRt60).DeviceSN);
                        }
                        catch (Exception ex)
                        {
                            TaskDialog.Show(Properties.Resources.Text_ErrorLoadingProject, ex.Message,
                                string.Empty, MessageBoxButton.OK, MessageBoxResult.OK, CustomDialogIcons.Stop);
                        }
                        finally
                        {
                            txtStatus.Text = string.Empty;
                            clientTextBox.SelectAll();
                            Window.GetWindow(this).IsEnabled = true;
                            clientTextBox.Focus();
                        }
                    }));
        }

        /// <summary>
        /// Hands the current list-box selection to the view model as a fresh list of Measurement
        /// items, ignoring anything else in SelectedItems.
        /// </summary>
        private void Measurement_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            MainViewModel.ChangeMeasurementsSelection(MeasurementListBox.SelectedItems.OfType<Measurement>()
                .ToList());
        }

        /// <summary>
        /// Enables a measurement command only when the sender is a ListBox with at least one
        /// selected item; for other senders CanExecute is left unset.
        /// </summary>
        private void Measurement_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (!(sender is ListBox listBox))
            {
                return;
            }

            e.CanExecute = listBox.SelectedItems.Count > 0;
        }

        /// <summary>
        /// Shows or hides context-menu entries for the current selection. The assignment entry and
        /// its separator appear when at least one selected measurement is assignable; the two T2
        /// entries appear only for a single RT60 measurement.
        /// </summary>
        private void Measurement_MenuOpened(object sender, RoutedEventArgs e)
        {
            if (!(sender is ContextMenu contextMenu))
            {
                return;
            }

            var measurements = MeasurementListBox.SelectedItems.OfType<Measurement>().ToList();
            // Entries are found by fixed position (0, 1, 4 and 5), so reordering the context menu
            // in XAML must be matched here. An entry of a different type casts to null and is
            // skipped.
            var menuItem = contextMenu.Items[0] as MenuItem;
            var separator = contextMenu.Items[1] as Separator;

            // A measurement is assignable when it is one-third-octave, not in a special-import
            // group, and its level equals the project's import level, or the project is
            // TRANSMISSION and the measurement is LEVEL. Example: a LEVEL measurement counts in a
            // TRANSMISSION project but a TRANSMISSION one does not count in a LEVEL project.
            // Apply_OnSubmenuOpened uses the same filter, and the two must stay in step.
            if (measurements.Any(m => m.Is1ThirdOctave && !Groups.IsSpecialImport(m.Block.Group) &&
                                      (MainViewModel.ImportLevel == m.Level ||
                                       MainViewModel.ImportLevel == ImportLevel.TRANSMISSION &&
                                       m.Level == ImportLevel.LEVEL)))
            {
                if (menuItem != null)
                {
                    menuItem.Visibility = Visibility.Visible;
                }

                if (separator != null)
                {
                    separator.Visibility = Visibility.Visible;
                }
            }
            else
            {
                if (menuItem != null)
                {
                    menuItem.Visibility = Visibility.Collapsed;
                }

                if (separator != null)
                {
                    separator.Visibility = Visibility.Collapsed;
                }
            }

            // Positions 4 and 5 hold the two T2 entries; which one shows depends on whether the
            // single RT60 measurement is editable.
            var ct2MenuItem = contextMenu.Items[4] as MenuItem;
            var editMenuItem = contextMenu.Items[5] as MenuItem;

            // For exactly one RT60 measurement, an editable one shows the edit entry and a
            // non-editable one shows the other entry. Any other selection hides both.
            if (measurements.Count == 1 && measurements[0].IsRt60)
            {
                if (measurements[0].IsEditable)
                {
                    if (ct2MenuItem != null)
                    {
                        ct2MenuItem.Visibility = Visibility.Collapsed;
                    }

                    if (editMenuItem != null)
                    {
                        editMenuItem.Visibility = Visibility.Visible;
                    }
                }
                else
                {
                    if (ct2MenuItem != null)
                    {
                        ct2MenuItem.Visibility = Visibility.Visible;
                    }

                    if (editMenuItem != null)
                    {
                        editMenuItem.Visibility = Visibility.Collapsed;
                    }
                }
            }
            else
            {
                if (ct2MenuItem != null)
                {
                    ct2MenuItem.Visibility = Visibility.Collapsed;
                }

                if (editMenuItem != null)
                {
                    editMenuItem.Visibility = Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Opens the T2 editor for the selected measurement. When the user confirms,
        /// MainViewModel.EditT2Measurement receives the edited name and data, and its return value
        /// becomes the sole selection.
        /// </summary>
        private void MeasurementContextMenu_EditT2_Click(object sender, RoutedEventArgs e)
        {
            var m = MeasurementListBox.SelectedItem as Measurement;
            if (m == null)
            {
                return;
            }

            // The editor works on an EditableT2Measurement built from the name and data, and a
            // non-editable source gets the duplicated suffix added to its name.
            var data = new EditableT2Measurement(m.IsEditable ? m.Name : m.Name + Properties.Resources.Text_Duplicated,
                m.Data);

            var w = new EditT2ValuesWindow
            {
                Owner = Window.GetWindow(this),
                DataContext = data
            };

            // When the window has loaded, focus moves to its first focusable element, so the user
            // can type without clicking.
            w.Loaded += (o, args) => { w.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next)); };

            var dialogResult = w.ShowDialog();

            if (dialogResult.HasValue && dialogResult.Value)
            {
                // Assigning SelectedItem replaces the whole selection with the measurement that
                // was returned.
                MeasurementListBox.SelectedItem = MainViewModel.EditT2Measurement(m, data.Name, data.Data);
            }
        }

        /// <summary>
        /// Rebuilds the block-assignment submenu each time it opens, so it reflects the current
        /// selection and mapping. Each entry shows the block's mapped name in its colour, uses any
        /// mapping description as tooltip, and is checked when every qualifying measurement already
        /// belongs to that block.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void Apply_OnSubmenuOpened(object sender, RoutedEventArgs e)
        {
            if (!(sender is MenuItem menuItem))
            {
                return;
            }

            // Existing entries are removed one by one from the front until none remain.
            while (menuItem.Items.Count > 0)
            {
                menuItem.Items.RemoveAt(0);
            }

            var mapping = MainViewModel.Settings.Mapping;
            // Same assignability filter as Measurement_MenuOpened. Measurements in special-import
            // groups are excluded here.
            var measurements = MeasurementListBox.SelectedItems.OfType<Measurement>()
                .Where(x => x.Is1ThirdOctave && !Groups.IsSpecialImport(x.Block.Group) &&
                            (MainViewModel.ImportLevel == x.Level ||
                             MainViewModel.ImportLevel == ImportLevel.TRANSMISSION &&
                             x.Level == ImportLevel.LEVEL)).ToList();

            // All returns true for an empty list, so this branch runs when no selected measurement
            // passes the filter, as well as when every remaining one is in Group.SpecialImport; it
            // then offers only a single checked special-import entry.
            if (measurements.All(x => x.Block.Group == Core.Group.SpecialImport))
            {
                var block = new Block(Core.Group.SpecialImport, 0);

                var menuItemSpecial = new MenuItem
                {
                    Header = block.GetName(mapping), Foreground = RetrieveForeground(block.Color),
                    DataContext = block
                };
                menuItemSpecial.Click += Assign_MenuItem_Click;

                var nickname = mapping.List.FirstOrDefault(x => x.Group == block.Group);
                if (nickname != null)
                {
                    menuItemSpecial.ToolTip = nickname.Description;
                }

                menuItemSpecial.IsChecked = true;

                menuItem.Items.Insert(0, menuItemSpecial);
            }
            else
            {
                // Blocks are walked in reverse and each is inserted at index 0, which restores the
                // original order. Example: A, B, C is walked as C, B, A, and inserting each at the
                // front yields A, B, C.
                foreach (var block in GetBlockList(MainViewModel.ImportLevel, measurements).Reverse())
                {
                    var menuItemSpecial = new MenuItem
                    {
                        Header = block.GetName(mapping), Foreground = RetrieveForeground(block.Color),
                        DataContext = block
                    };
                    menuItemSpecial.Click += Assign_MenuItem_Click;

                    var nickname = mapping.List.FirstOrDefault(x => x.Group == block.Group);
                    if (nickname != null)
                    {
                        menuItemSpecial.ToolTip = nickname.Description;
                    }

                    // This list is non-empty in this branch, so a check mark means every
                    // qualifying measurement already has this block's group and position.
                    if (measurements.All(x =>
                        x.Block.Group == block.Group && x.Block.Position == block.Position))
                    {
                        menuItemSpecial.IsChecked = true;
                    }

                    menuItem.Items.Insert(0, menuItemSpecial);
                }
            }
        }

        /// <summary>
        /// Chooses which assignable blocks to offer. In a TRANSMISSION project, all-TRANSMISSION
        /// measurements get only Impact blocks and all-LEVEL measurements get only Airborne blocks.
        /// A mixed selection, or any other import level, gets the full list.
        /// </summary>
        private static IEnumerable<Block> GetBlockList(ImportLevel e, List<Measurement> measurements)
        {
            // Special-import measurements are dropped first. If none remain, All is true for the
            // empty list and a TRANSMISSION project offers only Impact blocks.
            measurements = measurements.Where(x => x.Block.Group != Core.Group.SpecialImport).ToList();

            // Outside TRANSMISSION projects the levels are not examined at all.
            if (e == ImportLevel.TRANSMISSION)
            {
                if (measurements.All(x => x.Level == ImportLevel.TRANSMISSION))
                {
                    return Blocks.Assignable.Where(x => x.Group == Core.Group.Impact).ToList();
                }

                if (measurements.All(x => x.Level == ImportLevel.LEVEL))
                {
                    return Blocks.Assignable.Where(x => x.Group == Core.Group.Airborne).ToList();
                }
            }

            return Blocks.Assignable;
        }

        /// <summary>
        /// Assigns the block carried by the clicked entry to every selected measurement, not only
        /// those that passed the submenu filter.
        /// </summary>
        private void Assign_MenuItem_Click(object sender, RoutedEventArgs e)
        {
            if (!(sender is MenuItem mi))
            {
                return;
            }

            // DataContext is the Block set when the entry was built; any other value becomes null
            // and is still passed to AssignBlocks.
            var block = mi.DataContext as Block;

            MainViewModel.AssignBlocks(
                    MeasurementListBox.SelectedItems.OfType<Measurement>()
                        .ToList(),
                    block);
        }

        /// <summary>
        /// Converts an OxyPlot colour to a WPF brush through the converter resource defined in
        /// XAML. FindResource throws when that key cannot be found.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private Brush RetrieveForeground(OxyColor color)
        {
            return (FindResource("OxyColorToBrushConverter") as IValueConverter)
                .Convert(color, typeof(Brush), null, CultureInfo.CurrentUICulture) as Brush;
        }

        /// <summary>
        /// Deletes the selected measurements and then recalculates, so calculations and results no
        /// longer include them.
        /// </summary>
        private void Measurement_Delete_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            MainViewModel.DeleteMeasurements(MeasurementListBox.SelectedItems.OfType<Measurement>().ToList());
            MainViewModel.Calculate();
        }

        /// <summary>
        /// Copies the text MainViewModel.Copy produces for the selected measurements, with true as
        /// the second argument. Clipboard calls can throw while another process holds the
        /// clipboard, so errors are shown instead of propagating.
        /// </summary>
        private void Copy_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (!(sender is ListBox listBox))
            {
                return;
            }

            var collection = listBox.SelectedItems.OfType<Measurement>().ToList();
            var s = MainViewModel.Copy(collection, true);

            // Clear comes first so that no formats from an earlier copy remain next to the new
            // text.
            try
            {
                Clipboard.Clear();
                Clipboard.SetText(s);
            }
            catch (Exception ex)
            {
                TaskDialog.Show(Properties.Resources.Text_ErrorCopy, ex.Message, string.Empty, MessageBoxButton.OK,
                    MessageBoxResult.OK, CustomDialogIcons.Stop);
            }
        }

        /// <summary>
        /// Copies the plot at its current on-screen size.
        /// </summary>
        private void CopyPlotSize_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (!(sender is PlotView plotView))
            {
                return;
            }

            CopyPlotViewToClipboard(plotView, false);
        }

        /// <summary>
        /// Copies the plot at the fixed report ratio instead of its screen size.
        /// </summary>
        private void CopyPlotImage_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (!(sender is PlotView plotView))
            {
                return;
            }

            CopyPlotViewToClipboard(plotView, true);
        }

        /// <summary>
        /// Renders the plot in several formats and puts them all on the clipboard in one
        /// DataObject, so each target application can choose one: a bitmap, XAML, SVG under a
        /// custom format name, and the tabular text from MainViewModel.Copy.
        /// </summary>
        private void CopyPlotViewToClipboard(PlotView plotView, bool isRatio)
        {
            try
            {
                var width = plotView.ActualWidth;
                var height = plotView.ActualHeight;

                // Ratio mode fixes the width at 431.58 and makes the height 1.18 times that,
                // 509.2644, matching the 1 : 1.18 proportion ResultsGrid_OnSizeChanged keeps on
                // screen.
                if (isRatio)
                {
                    width = 431.58;
                    height = width * 1.18;
                }

                // The bitmap needs integer sizes, so the ratio case becomes 431 × 509 after
                // truncation, rendered on white at 96 DPI; the XAML and SVG exports keep the
                // fractional sizes.
                var pngBitmapSource =
                    PngExporter.ExportToBitmap(plotView.Model, (int) width, (int) height, OxyColors.White, 96);

                var pngFigure = XamlExporter.ExportToString(plotView.Model, width, height, OxyColors.White);

                var pathFigure = OxyPlot.SvgExporter.ExportToString(plotView.Model, width, height, false);
                // The SVG text is adjusted three times; each call shifts a number inside each
                // matching clipping element by 7, 4 or 8 respectively.
                pathFigure = FixClipping(pathFigure, Core.Properties.Resources.Clipping_MainGroup,
                    Core.Properties.Resources.Clipping_Path1, 7);
                pathFigure = FixClipping(pathFigure, Core.Properties.Resources.Clipping_MainGroup,
                    Core.Properties.Resources.Clipping_Path2, 4);
                pathFigure = FixClipping(pathFigure, Core.Properties.Resources.Clipping_MainGroup,
                    Core.Properties.Resources.Clipping_Path3, 8);
                // One DataObject carries every format, so a single SetDataObject call publishes
                // them together.
                var dataObject = new DataObject();
                dataObject.SetData(DataFormats.Bitmap, pngBitmapSource);
                dataObject.SetData(DataFormats.Xaml, new MemoryStream(Encoding.UTF8.GetBytes(pngFigure)));
                dataObject.SetData(Core.Properties.Resources.Clipboard_SVG,
                    new MemoryStream(Encoding.UTF8.GetBytes(pathFigure)));
                // The text flag is true only for the RT60 plot, so MainViewModel.Copy can produce
                // text for that plot.
                dataObject.SetData(DataFormats.Text, MainViewModel.Copy(plotView == Rt60PlotView));
                Clipboard.Clear();
                // Passing true asks the clipboard to keep the data after the application exits.
                Clipboard.SetDataObject(dataObject, true);
            }
            catch (Exception ex)
            {
                TaskDialog.Show(Properties.Resources.Text_ErrorCopy, ex.Message, string.Empty, MessageBoxButton.OK,
                    MessageBoxResult.OK, CustomDialogIcons.Stop);
            }
        }

        /// <summary>
        /// For each occurrence of search, rewrites the next occurrence of replace after it to the
        /// Clipping_NewPath text, then reads the number that follows, adds delta and writes it
        /// back. The number spans from one character past the start of the Clipping_NewPath match
        /// up to the Clipping_NewPathEnd match. Example: text "12.5" there and delta 7 becomes
        /// "19.5". A string without search comes back unchanged.
        /// </summary>
        private static string FixClipping(string original, string search, string replace, double delta)
        {
            var index = 0;
            var foundIndex = original.IndexOf(search, index, StringComparison.Ordinal);
            while (foundIndex != -1)
            {
                // Regex.Escape makes the replace text match literally; a count of 1 and a start
                // index of foundIndex limit the rewrite to the first match after this occurrence.
                var regex = new Regex(Regex.Escape(replace));
                original = regex.Replace(original, Core.Properties.Resources.Clipping_NewPath, 1, foundIndex);

                // Both markers are searched from foundIndex, so the nearest pair after this
                // occurrence is the one edited.
                var iStartMain = original.IndexOf(Core.Properties.Resources.Clipping_NewPath, foundIndex,
                    StringComparison.Ordinal);
                var iEndMain = original.IndexOf(Core.Properties.Resources.Clipping_NewPathEnd, foundIndex,
                    StringComparison.Ordinal);

                // Parsed and written back with InvariantCulture, so the decimal point stays a dot
                // whatever the user's regional format.
                var i = double.Parse(original.Substring(iStartMain + 1, iEndMain - 1 - iStartMain),
                    CultureInfo.InvariantCulture);
                i += delta;
                original = original.Remove(iStartMain + 1, iEndMain - 1 - iStartMain);
                original = original.Insert(iStartMain + 1, i.ToString(CultureInfo.InvariantCulture));

                // The next search starts at the end marker, so the loop moves forward through the
                // text and each occurrence is handled once.
                index = iEndMain;
                foundIndex = original.IndexOf(search, index, StringComparison.Ordinal);
            }

            return original;
        }

        /// <summary>
        /// Copies measurement text with false as the second argument. With a ListBox as sender its
        /// selection is used, even when empty; any other sender falls back to the enabled entries
        /// of EnableDisableList.
        /// </summary>
        private void EnableDisable_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            var measurements = sender is ListBox listBox
                ? listBox.SelectedItems.OfType<Measurement>().ToList()
                : null;

            // Only a non-ListBox sender reaches this fallback.
            if (measurements == null)
            {
                measurements = MainViewModel.EnableDisableList.Where(m => m.IsEnabled).ToList();
            }

            try
            {
                Clipboard.Clear();
                Clipboard.SetText(MainViewModel.Copy(measurements, false));
            }
            catch (Exception ex)
            {
                TaskDialog.Show(Properties.Resources.Text_ErrorCopy, ex.Message, string.Empty, MessageBoxButton.OK,
                    MessageBoxResult.OK, CustomDialogIcons.Stop);
            }
        }

        /// <summary>
        /// Enablement depends only on EnableDisableList having an enabled entry, not on any
        /// list-box selection.
        /// </summary>
        private void EnableDisable_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = MainViewModel.EnableDisableList.Any(m => m.IsEnabled);
        }

        /// <summary>
        /// Opens NewWindow as a settings editor, pre-filled with the current standard selection and
        /// the matching part of the project settings. On confirmation the edited settings are
        /// applied through UpdateSettings and the remote model is reinitialised.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ApplicationSettings_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            ToViewFocus();

            var newWindow = new NewWindow
            {
                Owner = Window.GetWindow(this),
                NewWindowViewModel =
                {
                    IsNew = false,
                    StandardFamily = MainViewModel.StandardFamily,
                    StandardPart = MainViewModel.StandardPart,
                    SoundSource = MainViewModel.SoundSource,
                    TestArrangement = MainViewModel.TestArrangement,
                    MeasurementMethod = MainViewModel.MeasurementMethod
                }
            };

            // CopyFrom loads the project settings for the current selection into the dialog, and
            // ApplyMeasurementMethod runs on that data before the dialog opens.
            newWindow.NewWindowViewModel.ApplicationSettings.CopyFrom(MainViewModel.Settings,
                MainViewModel.StandardFamily, MainViewModel.StandardPart, MainViewModel.SoundSource,
                MainViewModel.TestArrangement, MainViewModel.MeasurementMethod);
            newWindow.NewWindowViewModel.ApplyMeasurementMethod();

            // An optional command parameter picks the page to open and must be a boxed int;
            // another type makes the cast throw.
            if (e.Parameter != null)
            {
                newWindow.SelectedIndex((int) e.Parameter);
            }

            var dialogResult = newWindow.ShowDialog();
            // UpdateSettings receives the part, source, arrangement and method chosen in the
            // dialog, while CopyTo also receives the family.
            if (dialogResult.HasValue && dialogResult.Value)
            {
                var settings = newWindow.NewWindowViewModel.ApplicationSettings.CopyTo(
                    newWindow.NewWindowViewModel.StandardFamily,
                    newWindow.NewWindowViewModel.StandardPart,
                    newWindow.NewWindowViewModel.SoundSource,
                    newWindow.NewWindowViewModel.TestArrangement,
                    newWindow.NewWindowViewModel.MeasurementMethod);

                MainViewModel.UpdateSettings(settings, newWindow.NewWindowViewModel.StandardPart,
                    newWindow.NewWindowViewModel.SoundSource,
                    newWindow.NewWindowViewModel.TestArrangement,
                    newWindow.NewWindowViewModel.MeasurementMethod);

                InitRemoteViewModel();
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ApplicationSettings_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        /// <summary>
        /// A double-click on a plot raises ZoomAllOut with that plot as target, so it reaches the
        /// plot's own binding added in BindWindowCommands.
        /// </summary>
        private void MouseDoubleClick_Executed(object sender, MouseButtonEventArgs e)
        {
            ApplicationCommands.ZoomAllOut.Execute(null, sender as IInputElement);
        }

        /// <summary>
        /// Resets every axis to its automatic range; InvalidatePlot makes the plot redraw with
        /// those ranges.
        /// </summary>
        private void ApplicationZoomAllOut_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (!(sender is PlotView plotView))
            {
                return;
            }

            plotView.Model.ResetAllAxes();
            plotView.InvalidatePlot();
        }

        #endregion

        #region Selection

        /// <summary>
        /// Select-all acts only on the measurement list; in other views it does nothing.
        /// </summary>
        private void SelectAll_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (MainViewModel.View == Core.MainView.Measurements)
            {
                MeasurementListBox.SelectAll();
            }
        }

        /// <summary>
        /// In the measurements view it stays enabled only while some item is still unselected. The
        /// other views disable it.
        /// </summary>
        private void SelectAll_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            switch (MainViewModel.View)
            {
                case Core.MainView.Measurements:
                    e.CanExecute = MeasurementListBox.SelectedItems.Count < MeasurementListBox.Items.Count;
                    break;
                case Core.MainView.Calculations:
                case Core.MainView.Results:
                    e.CanExecute = false;
                    break;
            }
        }

        /// <summary>
        /// Clears the selection in the measurement or calculation list; the results view has no
        /// selection to clear here.
        /// </summary>
        private void ClearSelection_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            switch (MainViewModel.View)
            {
                case Core.MainView.Measurements:
                    MeasurementListBox.UnselectAll();
                    break;
                case Core.MainView.Calculations:
                    CalculationListBox.UnselectAll();
                    break;
            }
        }

        /// <summary>
        /// Disabled for a TextBox sender; otherwise enabled only when the current view's list has a
        /// selection.
        /// </summary>
        private void ClearSelection_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (sender is TextBox)
            {
                e.CanExecute = false;
                return;
            }

            switch (MainViewModel.View)
            {
                case Core.MainView.Measurements:
                    e.CanExecute = MeasurementListBox.SelectedItems.Count > 0;
                    break;
                case Core.MainView.Calculations:
                    e.CanExecute = CalculationListBox.SelectedItems.Count > 0;
                    break;
                case Core.MainView.Results:
                    e.CanExecute = false;
                    break;
            }
        }

        #endregion

        #region Print

        /// <summary>
        /// Raised for printing, with true for a preview and false for a direct print; the
        /// subscriber does the actual printing.
        /// </summary>
        public event EventHandler<bool> GoPrint;

        protected void NotifyGoPrint(bool preview)
        {
            GoPrint?.Invoke(this, preview);
        }

        /// <summary>
        /// Printing needs at least one result and no measurement in progress.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void Print_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = !IsMeasuring && MainViewModel.Results.Count > 0;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void Print_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            ToViewFocus();
            NotifyGoPrint(false);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void Preview_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            ToViewFocus();
            NotifyGoPrint(true);
        }

        #endregion

        /// <summary>
        /// Focuses the list of the current view. Callers use it before saving, settings, printing
        /// and export so that an edit in progress loses focus and its binding commits.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void ToViewFocus()
        {
            switch (MainViewModel.View)
            {
                case Core.MainView.Measurements:
                    MeasurementListBox.Focus();
                    break;
                case Core.MainView.Calculations:
                    CalculationListBox.Focus();
                    break;
                case Core.MainView.Results:
                    ResultListBox.Focus();
                    break;
            }
        }

        /// <summary>
        /// Reacts to view-model property changes. A view switch redraws the plots of the newly
        /// shown view and moves focus to its list. An image change updates the image control. An
        /// RT60 method or input-range change reinitialises the remote model.
        /// </summary>
        private void MainViewModel_OnPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            if (args.PropertyName == nameof(MainViewModel.View))
            {
                switch (MainViewModel.View)
                {
                    case Core.MainView.Measurements:
                        RtaPlotView.InvalidatePlot();
                        Rt60PlotView.InvalidatePlot();
                        // Focus is queued at Input priority, below rendering and layout, so it is
                        // set after the newly shown list has been laid out.
                        Dispatcher.BeginInvoke(DispatcherPriority.Input, new Action(() => MeasurementListBox.Focus()));
                        break;
                    case Core.MainView.Calculations:
                        CalculationsPlotView.InvalidatePlot();
                        Dispatcher.BeginInvoke(DispatcherPriority.Input, new Action(() => CalculationListBox.Focus()));
                        break;
                    case Core.MainView.Results:
                        ResultPlotView.InvalidatePlot();
                        Dispatcher.BeginInvoke(DispatcherPriority.Input, new Action(() => ResultListBox.Focus()));
                        break;
                }
            }
            else if (args.PropertyName == nameof(MainViewModel.Image))
            {
                // Utilities.ToImageSource converts the model's image for the WPF Image control.
                imageImage.Source = Utilities.ToImageSource(MainViewModel.Image);
            }
            else if (args.PropertyName == nameof(MainViewModel.Rt60Method) ||
                     args.PropertyName == nameof(MainViewModel.Rt60InputRange))
            {
                // The null check covers notifications that arrive before the constructor assigns
                // RemoteViewModel.
                if (RemoteViewModel != null)
                {
                    InitRemoteViewModel();
                }
            }
        }

        /// <summary>
        /// Switches to the view held as the clicked item's DataContext; items without one are
        /// ignored.
        /// </summary>
        private void View_MenuItem_Click(object sender, RoutedEventArgs e)
        {
            if (!(sender is MenuItem menuItem))
            {
                return;
            }

            if (menuItem.DataContext == null)
            {
                return;
            }

            MainViewModel.View = (Core.MainView) menuItem.DataContext;
        }

        /// <summary>
        /// Checks the radio item whose DataContext equals the parent item's DataContext. Equals
        /// compares boxed enum values by value, so matching views are found.
        /// </summary>
        private void View_MenuItem_Opened(object sender, RoutedEventArgs e)
        {
            if (!(sender is MenuItem menuItem))
            {
                return;
            }

            foreach (var miView in menuItem.Items.OfType<RadioMenuItem>())
            {
                miView.IsChecked = Equals(miView.DataContext, menuItem.DataContext);
            }
        }

        /// <summary>
        /// Fits the result plot into the grid at a fixed width : height of 1 : 1.18, leaving 19
        /// units of height free. Example: a 600 × 519 grid gives 500 usable height, 500 / 1.18 ≈
        /// 423.7 is below 600, so the plot becomes about 423.7 × 500. A 300 × 519 grid is limited
        /// by width instead: 300 × 354.
        /// </summary>
        private void ResultsGrid_OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            var maxHeight = e.NewSize.Height - 19.0;
            var maxWidth = e.NewSize.Width;

            var maxHeightRatio = maxHeight / 1.18;
            var maxWidthRatio = maxWidth / 1.0;

            var val = Math.Min(maxHeightRatio, maxWidthRatio);
            ResultPlotView.Height = val * 1.18;
            ResultPlotView.Width = val * 1.0;
        }

        /// <summary>
        /// Resends the current selection to the view model so that whatever
        /// ChangeMeasurementsSelection builds is rebuilt, for example after block nicknames change.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void RefreshBlockNicknames()
        {
            MainViewModel.ChangeMeasurementsSelection(MeasurementListBox.SelectedItems.OfType<Measurement>().ToList());
        }

        /// <summary>
        /// An empty setting gives an empty correction list; otherwise the stored string is
        /// deserialized.
        /// </summary>
        public void ReloadMicrophoneCorrectionList()
        {
            MainViewModel.MicrophoneCorrectionList =
                string.IsNullOrEmpty(Properties.Settings.Default.MicrophoneCorrections)
                    ? new List<DataMicrophoneCorrection>()
                    : DataMicrophoneCorrectionList.Deserialize(Properties.Settings.Default.MicrophoneCorrections);
        }

        /// <summary>
        /// Recalculates, then reapplies the highlight for a measurement still under the mouse, so
        /// the hover highlight carries over to the recalculated data.
        /// </summary>
        private void CalculateButton_OnClick(object sender, RoutedEventArgs e)
        {
            MainViewModel.Calculate();

            if (_highlightedMeasurement == null)
            {
                return;
            }

            MainViewModel.HighlightMeasurementInCalculation(_highlightedMeasurement);
        }

        #region HighlightMeasurementInCalculation

        /// <summary>
        /// The measurement whose count border is under the mouse, or null. Set on mouse enter and
        /// cleared on mouse leave.
        /// </summary>
        private Measurement _highlightedMeasurement;

        private void CountBorder_OnMouseEnter(object sender, MouseEventArgs e)
        {
            var frameworkElement = sender as FrameworkElement;
            var measurement = frameworkElement?.DataContext as Measurement;
            if (measurement == null)
            {
                return;
            }

            _highlightedMeasurement = measurement;
            MainViewModel.HighlightMeasurementInCalculation(measurement);
        }

        private void CountBorder_OnMouseLeave(object sender, MouseEventArgs e)
        {
            MainViewModel.ClearHighlightMeasurementInCalculation();
            _highlightedMeasurement = null;
        }

        #endregion

        /// <summary>
        /// When the date picker holds invalid text after losing focus, UpdateTarget rewrites it
        /// from the bound value, discarding the text that could not be accepted.
        /// </summary>
        private void DateOfTestDatePicker_OnLostFocus(object sender, RoutedEventArgs e)
        {
            if (!Validation.GetHasError(dateOfTestDatePicker))
            {
                return;
            }

            var bindingExpression =
                dateOfTestDatePicker.GetBindingExpression(DatePicker.SelectedDateProperty);
            bindingExpression?.UpdateTarget();
        }

        #region UI Remote

        /// <summary>
        /// Dependency property, so XAML can bind to the measuring state. It defaults to false and
        /// is true for the duration of a Play run.
        /// </summary>
        public static readonly DependencyProperty IsMeasuringProperty = DependencyProperty.Register(
            "IsMeasuring", typeof(bool), typeof(MainView), new PropertyMetadata(false));

        public bool IsMeasuring
        {
            get => (bool) GetValue(IsMeasuringProperty);
            set => SetValue(IsMeasuringProperty, value);
        }

        /// <summary>
        /// Created in the constructor and reinitialised by InitRemoteViewModel whenever project
        /// values it depends on change.
        /// </summary>
        public RemoteViewModel RemoteViewModel { get; set; }

        /// <summary>
        /// Scans for devices, records the scan time so Play can skip an immediate rescan, and opens
        /// the hardware dialog. It is ignored while measuring.
        /// </summary>
        private void ApplicationConnect_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (IsMeasuring)
            {
                return;
            }

            RemoteViewModel.Scan();
            _lastScan = DateTime.Now;

            ShowUpdateMeasurementConfigView();
        }

        /// <summary>
        /// Shows the hardware dialog bound directly to RemoteViewModel and returns whether it was
        /// accepted. On acceptance six measurement options and the committed remote devices go into
        /// the project settings and are persisted. On cancel the six options in RemoteViewModel are
        /// restored from the project settings; the remote devices are not restored here.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool ShowUpdateMeasurementConfigView()
        {
            var updateMeasurementConfigView = new HardwareWindow
            {
                Owner = Window.GetWindow(this),
                DataContext = RemoteViewModel
            };

            var dialogResult = updateMeasurementConfigView.ShowDialog();
            if (dialogResult.HasValue && dialogResult.Value)
            {
                MainViewModel.Settings.MeasurementLength = RemoteViewModel.MeasurementLength;
                MainViewModel.Settings.Rt60InputRange = RemoteViewModel.Rt60InputRange;
                MainViewModel.Settings.Rt60Method = RemoteViewModel.Rt60Method;
                MainViewModel.Settings.Simultaneous = RemoteViewModel.Simultaneous;
                MainViewModel.Settings.UsePa3Amplifier = RemoteViewModel.UsePa3Amplifier;
                MainViewModel.Settings.Rt60MeasurementLength = RemoteViewModel.Rt60MeasurementLength;
                MainViewModel.Settings.RemoteDevices = RemoteViewModel.CommitRemoteDevices();

                // The stored settings are read afresh and only the current selection is merged in,
                // so stored data for other standard combinations stays as it was.
                var settings = ApplicationSettings.FromString(Properties.Settings.Default.ApplicationSettings);
                settings.CopyFrom(MainViewModel.Settings, MainViewModel.StandardFamily, MainViewModel.StandardPart,
                    MainViewModel.SoundSource, MainViewModel.TestArrangement, MainViewModel.MeasurementMethod);
                Properties.Settings.Default.ApplicationSettings = settings.ToString();
                Properties.Settings.Default.Save();
                return true;
            }

            // Cancelling reverts only these six fields from the project settings.
            RemoteViewModel.MeasurementLength = MainViewModel.Settings.MeasurementLength;
            RemoteViewModel.Rt60InputRange = MainViewModel.Settings.Rt60InputRange;
            RemoteViewModel.Rt60Method = MainViewModel.Settings.Rt60Method;
            RemoteViewModel.Simultaneous = MainViewModel.Settings.Simultaneous;
            RemoteViewModel.UsePa3Amplifier = MainViewModel.Settings.UsePa3Amplifier;
            RemoteViewModel.Rt60MeasurementLength = MainViewModel.Settings.Rt60MeasurementLength;

            return false;
        }

        /// <summary>
        /// Starts at MinValue, so the first Play finds the last scan far more than seven days old
        /// and scans.
        /// </summary>
        private DateTime _lastScan = DateTime.MinValue;

        /// <summary>
        /// Runs one measurement cycle. It rescans when the configuration is invalid or stale and
        /// asks for configuration if it is still invalid. It then marks measuring, awaits the
        /// devices, adds each returned measurement, recalculates and selects the new measurements.
        /// Cancelling the hardware dialog ends the method before anything changes.
        /// </summary>
        private async void MediaCommandsPlay_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (IsMeasuring)
            {
                return;
            }

            // Days is the whole-day part of the interval, so 7 days 23 hours gives 7 and does not
            // trigger a rescan; a rescan happens from eight full days.
            if (!RemoteViewModel.ValidConfig || (DateTime.Now - _lastScan).Days > 7)
            {
                RemoteViewModel.Scan();
                _lastScan = DateTime.Now;
            }

            // Only an invalid configuration opens the dialog; a valid one starts measuring
            // directly.
            if (!RemoteViewModel.ValidConfig)
            {
                if (!ShowUpdateMeasurementConfigView())
                {
                    return;
                }
            }

            // The selection is cleared before measuring so that only the measurements added
            // afterwards become selected.
            MeasurementListBox.SelectedItems.Clear();
            MeasurementListBox.Focus();
            IsMeasuring = true;

            // The await frees the UI thread while devices measure. The continuation resumes on the
            // WPF dispatcher, so the following lines may touch controls.
            var measurements = await RemoteViewModel.ExecuteAsync();
            foreach (var m in measurements)
            {
                AddNewMeasurement(m);
            }

            MainViewModel.Calculate();

            HighlightNewMeasurements();

            IsMeasuring = false;
            txtStatus.Text = string.Empty;

            // The command system is not told when IsMeasuring changes, so CanExecute is re-queried
            // here to re-enable Print, Import and the other guarded commands.
            CommandManager.InvalidateRequerySuggested();
        }

        /// <summary>
        /// Marks the clicked entry's measurement type as selected; a DataContext that is not a
        /// MeasurementType is passed on as null.
        /// </summary>
        private void SelectPlay_OnClick(object sender, RoutedEventArgs e)
        {
            if (!(sender is MenuItem menuItem))
            {
                return;
            }

            RemoteViewModel.SelectMeasurementType(menuItem.DataContext as MeasurementType);
        }

        /// <summary>
        /// Forwarded without an IsMeasuring check.
        /// </summary>
        private void MediaCommandsStop_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            RemoteViewModel.Stop();
        }

        /// <summary>
        /// Adds a measurement produced outside a Play run. A measurement without data is ignored.
        /// An existing measurement with the same file name is looked up first, the new one is
        /// added, and only then is the old one deleted, so the earlier reference is removed, not
        /// the new item. Recalculation and selection of new measurements follow.
        /// </summary>
        private void RemoteViewModel_AddAdditionalMeasurement(object sender, ParsedMeasurement m)
        {
            if (m?.Data == null)
            {
                return;
            }

            // The lookup happens before the add, so it finds the earlier measurement with the same
            // name.
            var measurement = MainViewModel.Measurements.FirstOrDefault(x => x.Filename == m.Location);
            MainViewModel.AddMeasurement(m.Location, m);
            if (measurement != null)
            {
                MainViewModel.DeleteMeasurements(new List<Measurement> {measurement});
            }

            MainViewModel.Calculate();

            HighlightNewMeasurements();
        }

        /// <summary>
        /// Adds one measurement returned by a Play run, replacing any measurement with the same
        /// file name. The existing one is deleted even when the new measurement has no data. For a
        /// failed measurement with an error, a message dialog is queued instead.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void AddNewMeasurement(ParsedMeasurement measurement)
        {
            var measurement2 = MainViewModel.Measurements.FirstOrDefault(x => x.Filename == measurement.Location);
            if (measurement2 != null)
            {
                MainViewModel.DeleteMeasurements(new List<Measurement> {measurement2});
            }

            // No data and no error text adds nothing and shows nothing.
            if (measurement.Data == null)
            {
                if (measurement.Error != null)
                {
                    // Queued at Background priority, so the Play loop finishes adding the other
                    // measurements and recalculating before the dialog appears.
                    Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                    {
                        var mainInstructionText = Properties.Resources.Text_Error;
                        CustomDialogIcons icon;

                        // Without a device serial the raw error is shown as a stop message,
                        // without the per-device text.
                        if (measurement.DeviceSN == null)
                        {
                            icon = CustomDialogIcons.Stop;
                            TaskDialog.Show(mainInstructionText, measurement.Error, string.Empty,
                                MessageBoxButton.OK, MessageBoxResult.OK, icon);
                            return;
                        }

                        // The parser's no-data error is shown as information, and any other error
                        // as a stop message; both include the device serial.
                        if (measurement.Error == Core.Properties.Resources.Error_Parser_NoData)
                        {
                            mainInstructionText = Properties.Resources.Text_Information;
                            icon = CustomDialogIcons.Information;
                        }
                        else
                        {
                            mainInstructionText = Properties.Resources.Text_Error;
                            icon = CustomDialogIcons.Stop;
                        }

                        var message = string.Format(Properties.Resources.Text_UnableToMeasureError,
                                          measurement.DeviceSN) + Environment.NewLine + measurement.Error;
                        TaskDialog.Show(mainInstructionText, message, string.Empty, MessageBoxButton.OK,
                            MessageBoxResult.OK, icon);
                    }));
                }
            }
            else
            {
                MainViewModel.AddMeasurement(measurement.Location, measurement);
            }
        }

        /// <summary>
        /// Replaces the list selection with the measurements named in
        /// RemoteViewModel.MeasurementNameList, matched by file name. With no name list the
        /// selection is left empty.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void HighlightNewMeasurements()
        {
            MeasurementListBox.SelectedItems.Clear();
            if (RemoteViewModel.MeasurementNameList == null)
            {
                return;
            }

            foreach (var measurementName in RemoteViewModel.MeasurementNameList)
            {
                MeasurementListBox.SelectedItems.Add(
                    MainViewModel.Measurements.FirstOrDefault(x => x.Filename == measurementName));
            }
        }

        /// <summary>
        /// Finds the highest three-digit number that follows the local or SMS marker in any
        /// measurement file name, or -1 when none has one. The local marker is checked first. Its
        /// length plus one separator character is skipped, and the next three characters are
        /// parsed. Example: a marker of length 8 found at index 10 gives a start of 19, and "042"
        /// there yields 42.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private int GetMaxRtaNameNumber()
        {
            var maxNumber = -1;
            foreach (var measurement in MainViewModel.Measurements)
            {
                var filename = measurement.Filename;
                if (!string.IsNullOrEmpty(filename))
                {
                    // InvariantCulture comparison keeps the match independent of the user's
                    // culture.
                    var index = filename.IndexOf(RemoteViewModel.BliptoneLocalFileName,
                        StringComparison.InvariantCulture);
                    if (index == -1)
                    {
                        index = filename.IndexOf(RemoteViewModel.BliptoneSmsFileName,
                            StringComparison.InvariantCulture);
                        if (index == -1)
                        {
                            continue;
                        }

                        index += RemoteViewModel.BliptoneSmsFileName.Length + 1;
                    }
                    else
                    {
                        index += RemoteViewModel.BliptoneLocalFileName.Length + 1;
                    }

                    // Names whose three characters do not parse are skipped, and the running
                    // maximum keeps the largest number.
                    if (int.TryParse(filename.Substring(index, 3), out var number))
                    {
                        if (number > maxNumber)
                        {
                            maxNumber = number;
                        }
                    }
                }
            }

            return maxNumber;
        }

        /// <summary>
        /// Rebuilds the radio entries of the measurement-type submenu from
        /// RemoteViewModel.MeasurementTypeList each time it opens. Items of other types in that
        /// submenu stay in place.
        /// </summary>
        private void AdditionalMeasurement_OnSubmenuOpened(object sender, RoutedEventArgs e)
        {
            if (!(sender is MenuItem miCatMeasurementList))
            {
                return;
            }

            // ToList takes a snapshot, because removing items from the collection being enumerated
            // would throw.
            foreach (var mi in miCatMeasurementList.Items.OfType<RadioMenuItem>().ToList())
            {
                miCatMeasurementList.Items.Remove(mi);
            }

            foreach (var measurementType in RemoteViewModel.MeasurementTypeList)
            {
                var miCatMeasurementEntry = new RadioMenuItem
                {
                    Header = measurementType.Description,
                    IsChecked = measurementType.IsSelected,
                    DataContext = measurementType,
                    Style = FindResource("Catfood.Style.MenuCatalog") as Style
                };
                miCatMeasurementEntry.Click += SelectPlay_OnClick;
                miCatMeasurementList.Items.Add(miCatMeasurementEntry);
            }
        }

        #endregion

        #region Save to Excel

        /// <summary>
        /// Exports the project to an Excel workbook chosen in a save dialog and then opens the
        /// saved file. Unlike the other file actions it does not check IsMeasuring. This control,
        /// not the whole window, is disabled while the queued export runs.
        /// </summary>
        private void ExportToExcel_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            var saveFileDialog = new SaveFileDialog
            {
                Title = Properties.Resources.Command_ExportToExcel,
                InitialDirectory = HelperInitialFolder(),
                Filter = Properties.Resources.Filter_ExcelWorkbook + Core.Properties.Resources.Filter_AllFiles,
                FilterIndex = 1
            };

            if (CurrentProject != null)
            {
                var name = Path.GetFileNameWithoutExtension(CurrentProject.FullName);
                saveFileDialog.FileName = name;
            }

            saveFileDialog.OverwritePrompt = true;
            var dialogResult = saveFileDialog.ShowDialog();
            if (dialogResult == null || !dialogResult.Value)
            {
                return;
            }

            ToViewFocus();

            // The disabled state must be cleared on every exit path; each catch and the normal end
            // set IsEnabled back to true.
            IsEnabled = false;
            Dispatcher.BeginInvoke(DispatcherPriority.Background,
                new Action(
                    delegate
                    {
                        try
                        {
                            ExportToExcel.Export(saveFileDialog.FileName,
                                "v" + Core.Properties.Resources.Text_AppVersionShort, MainViewModel);
                        }
                        catch (Exception ex)
                        {
                            // An export error re-enables the control, shows the message and
                            // returns, so no attempt is made to open a workbook that may not have
                            // been written.
                            IsEnabled = true;
                            TaskDialog.Show(Properties.Resources.Text_Error, ex.Message, string.Empty,
                                MessageBoxButton.OK,
                                MessageBoxResult.OK, CustomDialogIcons.Stop);
                            return;
                        }

                        try
                        {
                            // Process.Start receives only the workbook path. If opening fails, the
                            // error is shown but the exported file stays on disk.
                            var process = new Process {StartInfo = {FileName = saveFileDialog.FileName}};
                            process.Start();
                        }
                        catch (Exception ex)
                        {
                            IsEnabled = true;
                            TaskDialog.Show(Properties.Resources.Text_Error, ex.Message, string.Empty,
                                MessageBoxButton.OK,
                                MessageBoxResult.OK, CustomDialogIcons.Stop);
                        }

                        IsEnabled = true;
                    }));
        }

        #endregion

        #region Logo & Watermark

        /// <summary>
        /// Asks Utilities.GetImage for an image; a null result leaves the current image in place.
        /// When the Image change reaches MainViewModel_OnPropertyChanged, it updates the image
        /// control.
        /// </summary>
        private void ImageButton_Executed(object sender, RoutedEventArgs e)
        {
            var image = Utilities.GetImage();
            if (image == null)
            {
                return;
            }

            MainViewModel.Image = image;
        }

        /// <summary>
        /// Clearing is enabled only while an image is set.
        /// </summary>
        private void ClearImageButton_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = MainViewModel.Image != null;
        }

        /// <summary>
        /// Setting the image to null removes it from the project through the same Image
        /// property-change path.
        /// </summary>
        private void ClearImageButton_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            MainViewModel.Image = null;
        }

        #endregion
    }
}
