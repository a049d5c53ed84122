/*
 * Holds one building-acoustics project: header fields, room dimensions, the chosen standard with
 * its settings, and the measurements with their block assignments. Measurements come in through
 * AddMeasurement, which picks a block from the file name, through AddSpecialImportMeasurement,
 * which takes another project's result, or through EditT2Measurement. Edits go through setters
 * that set HasChanged, and some of them call Calculate. Settings must be present before SetBlock
 * or ChangeMeasurementsSelection run, because both read it. The list last given to
 * ChangeMeasurementsSelection is kept, so later edits and Copy(bool) work on that same selection.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using TordeZo.BuildingAcoustics.Core.Data;
using TordeZo.BuildingAcoustics.Core.Mvvm;
using TordeZo.BuildingAcoustics.Core.Properties;

namespace TordeZo.BuildingAcoustics.Core
{
    /// <summary>
    /// The project: header fields, standard, settings, measurements, and the calculations and
    /// results built from them.
    /// </summary>
    public partial class MainViewModel : BindableBase
    {
        private string client;
        private DateTime dateOfTest = DateTime.Today;
        private string @object;
        private string description;
        private string appendix;
        private string numberOfTest;
        private DateTime? date;
        /// <summary>
        /// Defaults to the measurements page; its setter uses SetProperty rather than SetChanged,
        /// so switching pages does not mark the project as changed.
        /// </summary>
        private MainView view = MainView.Measurements;
        private byte[] image;
        private double areaOfCommonPartition;
        private double sourceRoomVolume;
        private double receivingRoomVolume;
        private double angleOfIncidence;
        private object resultsSelection;
        /// <summary>
        /// The list last passed to ChangeMeasurementsSelection, stored by reference, so the calls
        /// that redraw after an edit show the same measurements again.
        /// </summary>
        private List<Measurement> selection = new List<Measurement>();

        public MainViewModel()
        {
            // Settings is assigned first because the next call reads Settings.MinRta and related
            // limits, and SetBlock reads Settings.Mapping; with Settings null that call would
            // throw.
            Settings = new ProjectSettings { Mapping = Mapping.CreateDefault() };
            // With an empty selection this only creates the axes of the RTA and RT60 plots, which
            // ShowSpectra adds on its first call for each model.
            ChangeMeasurementsSelection(selection);
            // Switching a measurement on or off is an edit of the project.
            Measurements.CollectionChanged += (sender, e) =>
            {
                // NewItems is null for Clear (a Reset) and for removals, hence the empty fallback;
                // only added measurements get a handler.
                foreach (var m in e.NewItems?.OfType<Measurement>() ?? Enumerable.Empty<Measurement>())
                    m.PropertyChanged += (o, args) => HasChanged = true;
            };
        }

        public string Client
        {
            get { return this.client; }
            set { this.SetChanged(ref this.client, value); }
        }

        public DateTime DateOfTest
        {
            get { return this.dateOfTest; }
            set { this.SetChanged(ref this.dateOfTest, value); }
        }

        public string Object
        {
            get { return this.@object; }
            set { this.SetChanged(ref this.@object, value); }
        }

        public string Description
        {
            get { return this.description; }
            set { this.SetChanged(ref this.description, value); }
        }

        public string Appendix
        {
            get { return this.appendix; }
            set { this.SetChanged(ref this.appendix, value); }
        }

        public string NumberOfTest
        {
            get { return this.numberOfTest; }
            set { this.SetChanged(ref this.numberOfTest, value); }
        }

        public DateTime? Date
        {
            get { return this.date; }
            set { this.SetChanged(ref this.date, value); }
        }

        public MainView View
        {
            get { return this.view; }
            set { this.SetProperty(ref this.view, value); }
        }

        /// <summary>Raw bytes of the project's image file; null when there is none.</summary>
        public byte[] Image
        {
            get { return this.image; }
            set { this.SetChanged(ref this.image, value); }
        }

        /// <summary>m²</summary>
        public double AreaOfCommonPartition
        {
            get { return this.areaOfCommonPartition; }
            // Calculate runs only when SetChanged reports a real change, so assigning the same
            // area again does no work. The same pattern applies to the volume and angle setters
            // below.
            set { if (this.SetChanged(ref this.areaOfCommonPartition, value) && Settings != null) this.Calculate(); }
        }

        /// <summary>m³</summary>
        public double SourceRoomVolume
        {
            get { return this.sourceRoomVolume; }
            set { if (this.SetChanged(ref this.sourceRoomVolume, value) && Settings != null) this.Calculate(); }
        }

        /// <summary>m³</summary>
        public double ReceivingRoomVolume
        {
            get { return this.receivingRoomVolume; }
            set { if (this.SetChanged(ref this.receivingRoomVolume, value) && Settings != null) this.Calculate(); }
        }

        /// <summary>Angle of incidence of the loudspeaker on the facade, degrees.</summary>
        public double AngleOfIncidence
        {
            get { return this.angleOfIncidence; }
            set { if (this.SetChanged(ref this.angleOfIncidence, value) && Settings != null) this.Calculate(); }
        }

        public string AreaUnit => "m²";

        public string VolumeUnit => "m³";

        public ProjectSettings Settings { get; private set; }

        public StandardFamily StandardFamily { get; private set; }
        public StandardPart StandardPart { get; private set; } = StandardPart.Airborne;
        public SoundSource SoundSource { get; private set; }
        public TestArrangement TestArrangement { get; private set; }
        public MeasurementMethod MeasurementMethod { get; private set; }

        /// <summary>Level kind of the project's imports.</summary>
        public ImportLevel ImportLevel { get; private set; }

        public List<DataMicrophoneCorrection> MicrophoneCorrectionList { get; set; } =
            new List<DataMicrophoneCorrection>();

        /// <summary>Mirror of Settings.Rt60Method.</summary>
        public Rt60Method Rt60Method
        {
            get { return Settings.Rt60Method; }
            set
            {
                // Settings.Rt60Method is a property of another object, and a property cannot be
                // passed by ref, so SetProperty cannot be used; the comparison, notification and
                // HasChanged are done by hand. Unlike the room dimensions, this setter does not
                // call Calculate.
                if (Settings.Rt60Method == value) return;
                Settings.Rt60Method = value;
                OnPropertyChanged(nameof(Rt60Method));
                HasChanged = true;
            }
        }

        /// <summary>Mirror of Settings.Rt60InputRange.</summary>
        public InputRange Rt60InputRange
        {
            get { return Settings.Rt60InputRange; }
            set
            {
                if (Settings.Rt60InputRange == value) return;
                Settings.Rt60InputRange = value;
                OnPropertyChanged(nameof(Rt60InputRange));
                HasChanged = true;
            }
        }

        /// <summary>True when the project has changes that are not saved.</summary>
        public bool HasChanged { get; private set; }

        public ObservableCollection<Measurement> Measurements { get; } = new ObservableCollection<Measurement>();
        public ObservableCollection<Measurement> Calculations { get; } = new ObservableCollection<Measurement>();
        public ObservableCollection<Measurement> EnableDisableList { get; } = new ObservableCollection<Measurement>();
        public ObservableCollection<Measurement> Results { get; } = new ObservableCollection<Measurement>();

        public PlotModel RtaPlotModel { get; } = new PlotModel();
        public PlotModel Rt60PlotModel { get; } = new PlotModel();
        public PlotModel CalculationsPlotModel { get; } = new PlotModel();
        public PlotModel ResultPlotModel { get; } = new PlotModel();

        // Result page state: the selected result and what is shown of it.

        /// <summary>The selected item of Results; setting it shows that result's page state and chart.</summary>
        public object ResultsSelection
        {
            get { return this.resultsSelection; }
            set
            {
                // The return of SetProperty is ignored, so ShowResult runs even when the same
                // result is selected again.
                this.SetProperty(ref this.resultsSelection, value);
                ShowResult();
            }
        }

        /// <summary>The chart of the selected result; the same model as ResultPlotModel.</summary>
        public PlotModel ResultsChart => ResultPlotModel;

        /// <summary>
        /// These start empty or at their defaults, so readers see empty lists rather than null
        /// before anything sets them.
        /// </summary>
        public IList<DataTableRow> DataTable { get; private set; } = new List<DataTableRow>();
        public string DataTableNote { get; private set; }
        public Measurement ReferenceLevel { get; private set; }
        public AxesSettings AxesSettings { get; private set; } = new AxesSettings();
        public string RatingValue { get; private set; }
        public string SecondRatingValue { get; private set; }
        public IList<RatingCorrection> RatingCorrections { get; private set; } = new List<RatingCorrection>();

        /// <summary>Number of bands of the results.</summary>
        public int MaxFrequencyIndex { get; private set; } = Const.Frequencies.Length;

        /// <summary>Name of the result that a special import takes from another project.</summary>
        public string SpecialImportMenuHeader => Groups.ResultsTitles[SpecialImportGroup];

        /// <summary>The meters and microphones of the measurements; null when there are none.</summary>
        public string GetEquipment()
        {
            // Only measurements with a device serial number count. For example, DeviceSN "S1",
            // MicType "M" and MicSN "7" give "S1, M 7"; with an empty MicSN the Trim drops the
            // trailing space and gives "S1, M". With no MicType the result is just "S1". Distinct
            // merges identical texts from several measurements made with the same equipment.
            var equipment = Measurements.Where(m => !string.IsNullOrEmpty(m.DeviceSN))
                .Select(m => string.IsNullOrEmpty(m.MicType) ? m.DeviceSN : m.DeviceSN + ", " + (m.MicType + " " + m.MicSN).Trim())
                .Distinct().ToList();
            // Entries are joined with "; ".
            return equipment.Count == 0 ? null : string.Join("; ", equipment);
        }

        /// <summary>Starts an empty project of the given standard with the given settings.</summary>
        public void New(StandardFamily standardFamily, StandardPart standardPart, SoundSource soundSource,
            TestArrangement testArrangement, MeasurementMethod measurementMethod, ProjectSettings settings)
        {
            // StandardFamily is set here; the part and the other choices are set by UpdateSettings
            // below.
            StandardFamily = standardFamily;
            // Rubber-ball impact is rated by the fast maximum level (FastImpactLevel of the remote
            // recording); every other project takes the levels as the meter reports them.
            ImportLevel = standardPart == StandardPart.Impact && soundSource == SoundSource.DHammerRubberball
                ? ImportLevel.Fast
                : ImportLevel.Unknown;
            // Each of these setters runs SetChanged and so sets HasChanged; the flag is cleared at
            // the end.
            Client = null;
            DateOfTest = DateTime.Today;
            Object = null;
            Description = null;
            Appendix = null;
            NumberOfTest = null;
            Date = null;
            Image = null;
            // Set past the setters, which recalculate: UpdateSettings calculates once at the end.
            SetChanged(ref areaOfCommonPartition, 0, nameof(AreaOfCommonPartition));
            SetChanged(ref sourceRoomVolume, 0, nameof(SourceRoomVolume));
            SetChanged(ref receivingRoomVolume, 0, nameof(ReceivingRoomVolume));
            SetChanged(ref angleOfIncidence, 0, nameof(AngleOfIncidence));
            // Clear raises a Reset whose NewItems is null, which the constructor's handler allows
            // for.
            Measurements.Clear();
            // UpdateSettings sets HasChanged and calls Calculate. It runs after the fields above
            // are zeroed, so the calculation sees the fresh project.
            UpdateSettings(settings, standardPart, soundSource, testArrangement, measurementMethod);
            // Must stay after UpdateSettings, which sets HasChanged to true; a new project starts
            // with no unsaved changes.
            HasChanged = false;
        }

        /// <summary>Takes the settings and standard from the settings dialog and recalculates.</summary>
        public void UpdateSettings(ProjectSettings settings, StandardPart standardPart, SoundSource soundSource,
            TestArrangement testArrangement, MeasurementMethod measurementMethod)
        {
            // Replacing Settings changes what the Rt60Method and Rt60InputRange mirrors return,
            // which is why their notifications are raised by hand below.
            Settings = settings;
            StandardPart = standardPart;
            SoundSource = soundSource;
            TestArrangement = testArrangement;
            MeasurementMethod = measurementMethod;
            OnPropertyChanged(nameof(Settings));
            OnPropertyChanged(nameof(Rt60Method));
            OnPropertyChanged(nameof(Rt60InputRange));
            // Redraws both plots with the new limits. Through SetBlock it also rebuilds every
            // block name from the new mapping.
            ChangeMeasurementsSelection(selection);
            HasChanged = true;
            Calculate();
        }

        /// <summary>
        /// Adds a measurement read from a file or recorded remotely. A file named after a block
        /// (Block.ToFilePrefix, e.g. "L2_1_...") is assigned to that block.
        /// </summary>
        public Measurement AddMeasurement(string filename, ParsedMeasurement parsedMeasurement)
        {
            // Data is cloned, so later changes to the parsed array do not reach the measurement; a
            // null Data stays null through the ?. operator.
            var measurement = new Measurement
            {
                Name = filename,
                Filename = filename,
                DeviceSN = parsedMeasurement.DeviceSN,
                MicType = parsedMeasurement.MicType,
                MicSN = parsedMeasurement.MicSN,
                IsRt60 = parsedMeasurement.IsRt60,
                Is1ThirdOctave = parsedMeasurement.Is1ThirdOctave,
                Setting = parsedMeasurement.Setting,
                Level = parsedMeasurement.Level,
                StartDateTime = parsedMeasurement.StartDateTime,
                EndDateTime = parsedMeasurement.EndDateTime,
                Rt60Method = parsedMeasurement.Rt60Method,
                Data = (double[]) parsedMeasurement.Data?.Clone()
            };
            // Without a mapping an empty Mapping is used.
            var mapping = Settings.Mapping ?? new Mapping();
            // Candidate blocks are every mapped group except SpecialImport, at positions 0 through
            // Settings.Positions inclusive; with Positions = 3 each group yields four blocks. Only
            // blocks whose prefix starts the file name, compared case-insensitively, are kept.
            // When several prefixes match, the longest one wins, so a prefix that extends a
            // shorter one is preferred. A null file name matches nothing.
            var block = mapping.List.Where(x => x.Group != Group.SpecialImport)
                .SelectMany(x => Enumerable.Range(0, Settings.Positions + 1).Select(p => new Block(x.Group, p)))
                .Where(b => filename != null && filename.StartsWith(b.ToFilePrefix(mapping), StringComparison.OrdinalIgnoreCase))
                .OrderByDescending(b => b.ToFilePrefix(mapping).Length).FirstOrDefault();
            // With no matching block the measurement stays unassigned.
            SetBlock(measurement, block ?? Measurement.NoBlock);
            // Adding raises CollectionChanged, which hooks the measurement's PropertyChanged to
            // HasChanged. Unlike AddSpecialImportMeasurement, this method does not call Calculate.
            Measurements.Add(measurement);
            HasChanged = true;
            return measurement;
        }

        public void DeleteMeasurements(List<Measurement> measurements)
        {
            // A measurement that is not in the list is skipped by Remove. HasChanged is set even
            // when nothing was removed, and no recalculation follows.
            foreach (var m in measurements) Measurements.Remove(m);
            HasChanged = true;
        }

        /// <summary>Assigns the measurements to the block and recalculates.</summary>
        public void AssignBlocks(List<Measurement> measurements, Block block)
        {
            // Each measurement gets a Block built from the target's group and position; SetBlock
            // also refreshes its block names.
            foreach (var m in measurements) SetBlock(m, new Block(block.Group, block.Position));
            HasChanged = true;
            // Redraws the plots so that series colours follow the new blocks.
            ChangeMeasurementsSelection(selection);
            Calculate();
        }

        /// <summary>
        /// Shows the selected levels in the RTA plot and the selected reverberation times in the
        /// RT60 plot; block names follow changed nicknames.
        /// </summary>
        public void ChangeMeasurementsSelection(List<Measurement> measurements)
        {
            selection = measurements;
            // Re-applies each measurement's own block, which rebuilds BlockName from the current
            // mapping, for example after a nickname was changed.
            foreach (var m in Measurements) SetBlock(m, m.Block);
            // Levels go to the RTA plot and reverberation times to the RT60 plot, each with its
            // own limits from Settings.
            ShowSpectra(RtaPlotModel, measurements.Where(m => !m.IsRt60), Settings.MinRta, Settings.MaxRta);
            ShowSpectra(Rt60PlotModel, measurements.Where(m => m.IsRt60), Settings.MinRt60, Settings.MaxRt60);
        }

        /// <summary>
        /// Stores the values of the T2 editor: an editable measurement is changed in place, any
        /// other gets an editable copy named name. Returns the measurement to select.
        /// </summary>
        public Measurement EditT2Measurement(Measurement original, string name, double[] data)
        {
            var measurement = original;
            // A measurement that is not editable is left unchanged; a copy marked IsRt60 and
            // IsEditable takes the new values instead.
            if (!original.IsEditable)
            {
                measurement = new Measurement
                {
                    Filename = name,
                    DeviceSN = original.DeviceSN,
                    MicType = original.MicType,
                    MicSN = original.MicSN,
                    IsRt60 = true,
                    IsEditable = true,
                    Is1ThirdOctave = original.Is1ThirdOctave,
                    Setting = original.Setting,
                    Level = original.Level,
                    StartDateTime = original.StartDateTime,
                    EndDateTime = original.EndDateTime,
                    Rt60Method = original.Rt60Method
                };
                // The copy starts without a block.
                SetBlock(measurement, Measurement.NoBlock);
                // The copy is inserted directly after the original. If the original is not in
                // Measurements, IndexOf returns -1 and the copy goes to index 0.
                Measurements.Insert(Measurements.IndexOf(original) + 1, measurement);
            }

            // Name and data are set on both paths. The data is cloned, so the caller's array can
            // be reused; a null data would throw here.
            measurement.Name = name;
            measurement.Data = (double[]) data.Clone();
            HasChanged = true;
            ChangeMeasurementsSelection(selection);
            Calculate();
            return measurement;
        }

        /// <summary>Draws the series of the measurement (its Tag) in the calculations plot thicker.</summary>
        public void HighlightMeasurementInCalculation(Measurement measurement)
        {
            // Tag is compared by reference with the measurement.
            // ClearHighlightMeasurementInCalculation passes null, so every series tagged with a
            // measurement returns to thickness 2.
            foreach (var series in CalculationsPlotModel.Series.OfType<LineSeries>())
                series.StrokeThickness = series.Tag == measurement ? 4 : 2;
            // false redraws without updating the data, since only the line thickness changed.
            CalculationsPlotModel.InvalidatePlot(false);
        }

        public void ClearHighlightMeasurementInCalculation()
        {
            HighlightMeasurementInCalculation(null);
        }

        /// <summary>
        /// The measurements as tab-separated text: a column per measurement, a row per band. With
        /// withHeader the project's header lines come first.
        /// </summary>
        public string Copy(List<Measurement> measurements, bool withHeader)
        {
            var text = new StringBuilder();
            if (withHeader)
            {
                text.AppendLine(Resources.Header_Client + "\t" + Client);
                text.AppendLine(Resources.Header_Object + "\t" + Object);
                // Environment.NewLine is replaced first and any remaining '\n' after it, so a
                // multi-line description stays in one row.
                text.AppendLine(Resources.Header_Description + "\t" + Description?.Replace(Environment.NewLine, " ").Replace('\n', ' '));
                text.AppendLine(Resources.Header_DateOfTest + "\t" + DateOfTest.ToShortDateString());
                // Numbers are written with ToString in the current culture.
                text.AppendLine(Resources.Header_AreaOfCommonPartition + "\t" + AreaOfCommonPartition + "\t" + AreaUnit);
                text.AppendLine(Resources.Header_SourceRoomVolume + "\t" + SourceRoomVolume + "\t" + VolumeUnit);
                text.AppendLine(Resources.Header_ReceivingRoomVolume + "\t" + ReceivingRoomVolume + "\t" + VolumeUnit);
                text.AppendLine(Resources.Header_AngleOfIncidence + "\t" + AngleOfIncidence + Const.Degree);
                text.AppendLine();
            }

            // The first row is the frequency label followed by one column per measurement name.
            text.AppendLine(Resources.Text_Frequency + string.Concat(measurements.Select(m => "\t" + m.Name)));
            // There is one row per entry of Const.Frequencies. A null Data, an index past the end
            // of a shorter array, or a NaN value writes Const.NaNString, so every row has a cell
            // for each measurement.
            for (var i = 0; i < Const.Frequencies.Length; i++)
                text.AppendLine(Const.Frequencies[i] + string.Concat(measurements.Select(m =>
                    "\t" + (m.Data == null || i >= m.Data.Length || double.IsNaN(m.Data[i]) ? Const.NaNString : m.Data[i].ToString()))));
            return text.ToString();
        }

        /// <summary>The text of the copied chart: the RT60 chart, otherwise the chart of the current view.</summary>
        public string Copy(bool rt60)
        {
            // The RT60 chart always takes the reverberation times of the stored selection,
            // whatever page is shown.
            if (rt60) return Copy(selection.Where(m => m.IsRt60).ToList(), false);
            switch (View)
            {
                case MainView.Calculations:
                    // Calculations with null Data are left out.
                    return Copy(Calculations.Where(m => m.Data != null).ToList(), false);
                case MainView.Results:
                    // Only the selected result is copied; if the selection is not one of Results,
                    // only the frequency column is written.
                    return Copy(Results.Where(m => m == ResultsSelection).ToList(), false);
                default:
                    return Copy(selection.Where(m => !m.IsRt60).ToList(), false);
            }
        }

        /// <summary>A special import takes the main result of a project of the same standard and part.</summary>
        public bool SpecialImportProjectIsCompatible(MainViewModel other)
        {
            // Only the family and the part are compared; the sound source, test arrangement and
            // method may differ.
            return other.StandardFamily == StandardFamily && other.StandardPart == StandardPart;
        }

        public string SpecialImportProjectNotCompatibleError()
        {
            return Standards.GetStandard(StandardFamily, StandardPart, false);
        }

        /// <summary>The result of the calculated other project that a special import takes; null when it has none.</summary>
        public Measurement SpecialImportGetResult(MainViewModel other)
        {
            // The first result of this project's special-import group that has data; null when the
            // other project has no such result, for example when it has not been calculated.
            return other.Results.FirstOrDefault(m => m.Block.Group == SpecialImportGroup && m.Data != null);
        }

        /// <summary>Adds a result of another project as a measurement of the special import block and recalculates.</summary>
        public void AddSpecialImportMeasurement(double[] data, string deviceSN)
        {
            // The name and file name are the result title; the level kind is this project's
            // ImportLevel. The data is cloned, so the caller's array stays separate.
            var measurement = new Measurement
            {
                Name = SpecialImportMenuHeader,
                Filename = SpecialImportMenuHeader,
                DeviceSN = deviceSN,
                Is1ThirdOctave = true,
                Level = ImportLevel,
                StartDateTime = DateTime.Now,
                EndDateTime = DateTime.Now,
                Data = (double[]) data.Clone()
            };
            // AddMeasurement leaves the SpecialImport group out of its file-name matching, so this
            // method is the way measurements get into that block, always at position 0.
            SetBlock(measurement, new Block(Group.SpecialImport, 0));
            Measurements.Add(measurement);
            HasChanged = true;
            // Unlike AddMeasurement, this method recalculates straight away.
            Calculate();
        }

        /// <summary>The main result group of the project's part, the one a special import takes.</summary>
        private Group SpecialImportGroup => StandardPart == StandardPart.Impact ? Group.Impact
            : StandardPart == StandardPart.Facade ? Group.Facade : Group.Airborne;

        private void SetBlock(Measurement measurement, Block block)
        {
            measurement.Block = block;
            // An unassigned measurement gets an empty name. A missing mapping falls back to an
            // empty Mapping, the same as in AddMeasurement.
            measurement.BlockName = block == Measurement.NoBlock ? string.Empty : block.GetName(Settings.Mapping ?? new Mapping());
            // Here the markup label is the same as the plain label.
            measurement.BlockNameWithSubscript = measurement.BlockName;
        }

        private static void ShowSpectra(PlotModel plotModel, IEnumerable<Measurement> measurements, double minimum, double maximum)
        {
            // The axes are created on the first call for each model: a logarithmic frequency axis
            // from 40 to 6300 and a linear value axis. Axes[1] is therefore always the value axis.
            if (plotModel.Axes.Count == 0)
            {
                plotModel.Axes.Add(new LogarithmicAxis
                {
                    Position = AxisPosition.Bottom, Title = Resources.Text_Frequency,
                    Minimum = 40, Maximum = 6300, MajorGridlineStyle = LineStyle.Solid
                });
                plotModel.Axes.Add(new LinearAxis { Position = AxisPosition.Left, MajorGridlineStyle = LineStyle.Solid });
            }

            // The limits are applied only for a real range. For example, minimum 0 and maximum 0
            // leave the axis as it was: automatic on the first call, or the earlier limits after
            // that.
            if (maximum > minimum)
            {
                plotModel.Axes[1].Minimum = minimum;
                plotModel.Axes[1].Maximum = maximum;
            }

            // The series are rebuilt on every call; measurements without data get none.
            plotModel.Series.Clear();
            foreach (var m in measurements.Where(m => m.Data != null))
            {
                var series = new LineSeries { Title = m.Name, Tag = m, MarkerType = MarkerType.Circle };
                // Unassigned measurements keep the plot's default colour.
                if (m.Block != Measurement.NoBlock) series.Color = m.Block.Color;
                // Taking the shorter of the two lengths keeps both indices in range when Data does
                // not have one value per band.
                for (var i = 0; i < Math.Min(m.Data.Length, Const.Frequencies.Length); i++)
                    series.Points.Add(new DataPoint(Const.Frequencies[i], m.Data[i]));
                plotModel.Series.Add(series);
            }

            // true makes the plot update its data from the new series.
            plotModel.InvalidatePlot(true);
        }

        /// <summary>
        /// Runs SetProperty and sets HasChanged only on a real change. The result tells the
        /// room-dimension setters whether to recalculate. CallerMemberName supplies the property
        /// name inside setters, so New passes the names explicitly.
        /// </summary>
        private bool SetChanged<T>(ref T storage, T value, [System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            if (!this.SetProperty(ref storage, value, propertyName)) return false;
            HasChanged = true;
            return true;
        }
    }
}
