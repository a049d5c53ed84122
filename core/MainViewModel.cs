using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using OxyPlot;
using TordeZo.BuildingAcoustics.Core.Data;
using TordeZo.BuildingAcoustics.Core.Mvvm;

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
        private MainView view = MainView.Measurements;
        private byte[] image;
        private double areaOfCommonPartition;
        private double sourceRoomVolume;
        private double receivingRoomVolume;
        private double angleOfIncidence;
        private object resultsSelection;

        public MainViewModel()
        {
            Settings = new ProjectSettings();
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
            set { this.SetChanged(ref this.areaOfCommonPartition, value); }
        }

        /// <summary>m³</summary>
        public double SourceRoomVolume
        {
            get { return this.sourceRoomVolume; }
            set { this.SetChanged(ref this.sourceRoomVolume, value); }
        }

        /// <summary>m³</summary>
        public double ReceivingRoomVolume
        {
            get { return this.receivingRoomVolume; }
            set { this.SetChanged(ref this.receivingRoomVolume, value); }
        }

        /// <summary>Angle of incidence of the loudspeaker on the facade, degrees.</summary>
        public double AngleOfIncidence
        {
            get { return this.angleOfIncidence; }
            set { this.SetChanged(ref this.angleOfIncidence, value); }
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

        /// <summary>The selected item of Results.</summary>
        public object ResultsSelection
        {
            get { return this.resultsSelection; }
            set { this.SetProperty(ref this.resultsSelection, value); }
        }

        /// <summary>The chart of the selected result; the same model as ResultPlotModel.</summary>
        public PlotModel ResultsChart => ResultPlotModel;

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
        public string SpecialImportMenuHeader => string.Empty;

        /// <summary>The meters and microphones of the measurements; null when there are none.</summary>
        public string GetEquipment()
        {
            return null;
        }

        public void New(StandardFamily standardFamily, StandardPart standardPart, SoundSource soundSource,
            TestArrangement testArrangement, MeasurementMethod measurementMethod, ProjectSettings settings)
        {
        }

        public void UpdateSettings(ProjectSettings settings, StandardPart standardPart, SoundSource soundSource,
            TestArrangement testArrangement, MeasurementMethod measurementMethod)
        {
        }

        public void Save(BinaryWriter writer)
        {
        }

        public void Load(BinaryReader reader)
        {
        }

        public List<Measurement> LoadMeasurements(BinaryReader reader)
        {
            return new List<Measurement>();
        }

        public Measurement AddMeasurement(string filename, ParsedMeasurement parsedMeasurement)
        {
            return null;
        }

        public void DeleteMeasurements(List<Measurement> measurements)
        {
        }

        public void AssignBlocks(List<Measurement> measurements, Block block)
        {
        }

        public void ChangeMeasurementsSelection(List<Measurement> measurements)
        {
        }

        public Measurement EditT2Measurement(Measurement original, string name, double[] data)
        {
            return original;
        }

        public void HighlightMeasurementInCalculation(Measurement measurement)
        {
        }

        public void ClearHighlightMeasurementInCalculation()
        {
        }

        public string Copy(List<Measurement> measurements, bool withHeader)
        {
            return string.Empty;
        }

        public string Copy(bool rt60)
        {
            return string.Empty;
        }

        public bool SpecialImportProjectIsCompatible(MainViewModel other)
        {
            return false;
        }

        public string SpecialImportProjectNotCompatibleError()
        {
            return string.Empty;
        }

        public Measurement SpecialImportGetResult(MainViewModel other)
        {
            return null;
        }

        public void AddSpecialImportMeasurement(double[] data, string deviceSN)
        {
        }

        private void SetChanged<T>(ref T storage, T value, [System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            if (this.SetProperty(ref storage, value, propertyName)) HasChanged = true;
        }
    }
}
