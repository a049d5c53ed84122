using System;
using System.Collections.Generic;
using System.Linq;
using TordeZo.BuildingAcoustics.Core.Data;

namespace TordeZo.BuildingAcoustics.Core.Calculation
{
    /// <summary>
    /// What a calculation works from: the project's standard, dimensions and assigned
    /// measurements, and the intermediate spectra (calculations) built from them.
    /// </summary>
    internal class CalculationContext
    {
        /// <summary>Rooms smaller than this (m³) get corner positions; also the uncertainty limit of airborne and facade.</summary>
        public const double SmallRoomVolume = 24.5;

        private readonly List<DataMicrophoneCorrection> microphoneCorrections;
        private readonly Dictionary<Group, Measurement> calculations = new Dictionary<Group, Measurement>();

        public CalculationContext(MainViewModel model)
        {
            StandardFamily = model.StandardFamily;
            StandardPart = model.StandardPart;
            SoundSource = model.SoundSource;
            TestArrangement = model.TestArrangement;
            MeasurementMethod = model.MeasurementMethod;
            Settings = model.Settings;
            AreaOfCommonPartition = model.AreaOfCommonPartition;
            SourceRoomVolume = model.SourceRoomVolume;
            ReceivingRoomVolume = model.ReceivingRoomVolume;
            AngleOfIncidence = model.AngleOfIncidence;
            Measurements = model.Measurements.Where(m => m.Block.Position >= 0 && m.Data != null).ToList();
            microphoneCorrections = model.MicrophoneCorrectionList ?? new List<DataMicrophoneCorrection>();
        }

        public StandardFamily StandardFamily { get; }
        public StandardPart StandardPart { get; }
        public SoundSource SoundSource { get; }
        public TestArrangement TestArrangement { get; }
        public MeasurementMethod MeasurementMethod { get; }
        public ProjectSettings Settings { get; }
        public double AreaOfCommonPartition { get; }
        public double SourceRoomVolume { get; }
        public double ReceivingRoomVolume { get; }
        public double AngleOfIncidence { get; }

        /// <summary>The measurements assigned to a block (Measurement.NoBlock has position −1), enabled or not.</summary>
        public List<Measurement> Measurements { get; }

        /// <summary>The intermediate spectra in the order they were added.</summary>
        public List<Measurement> Calculations { get; } = new List<Measurement>();

        /// <summary>Bands of the receiving-room level whose background correction was limited to 1.3 dB.</summary>
        public bool[] Limited { get; } = new bool[Spectra.Count];

        /// <summary>The measurements of the group, enabled or not; reverberation times only of the project's method.</summary>
        public List<Measurement> InGroup(Group group)
        {
            // A file holds T20 and T30 rows (Rt60Method "T20"/"T30"), the meter sends
            // "RtGraph_T20"; a time of the other evaluation range is left out.
            var other = Settings.Rt60Method == Rt60Method.RtGraph_T20 ? "T30" : "T20";
            return Measurements.Where(m => m.Block.Group == group &&
                                           !(group == Group.Rt60 && (m.Rt60Method ?? string.Empty).EndsWith(other))).ToList();
        }

        /// <summary>The band values of the measurement, levels with the correction of its microphone added.</summary>
        public double[] Data(Measurement measurement)
        {
            if (measurement.IsRt60) return measurement.Data;
            var correction = microphoneCorrections.Where(c => c.Data != null && c.Type == measurement.MicType &&
                                                              (string.IsNullOrEmpty(c.SerialNumber) || c.SerialNumber == measurement.MicSN))
                .OrderBy(c => string.IsNullOrEmpty(c.SerialNumber)).FirstOrDefault();
            if (correction == null) return measurement.Data;
            return measurement.Data.Select((v, i) => i < correction.Data.Length && !double.IsNaN(correction.Data[i]) ? v + correction.Data[i] : v).ToArray();
        }

        /// <summary>The corrected band values of the enabled measurements of the group.</summary>
        public List<double[]> EnabledData(Group group)
        {
            return InGroup(group).Where(m => m.IsEnabled).Select(Data).ToList();
        }

        /// <summary>Adds an intermediate spectrum standing for the group.</summary>
        public Measurement AddCalculation(Group group, double[] data, IEnumerable<Measurement> children)
        {
            var block = new Block(group, 0);
            var name = block.GetName(Settings.Mapping ?? new Mapping());
            var calculation = new Measurement
            {
                Name = Groups.ResultsTitles[group] + " (" + name + ")",
                Block = block,
                BlockName = name,
                BlockNameWithSubscript = name,
                IsResult = true,
                IsRt60 = group == Group.Rt60,
                Is1ThirdOctave = true,
                Data = data,
                Children = children.ToList()
            };
            calculations[group] = calculation;
            Calculations.Add(calculation);
            return calculation;
        }

        /// <summary>The spectrum of the calculation standing for the group; null when there is none.</summary>
        public double[] Spectrum(Group group)
        {
            Measurement calculation;
            return calculations.TryGetValue(group, out calculation) ? calculation.Data : null;
        }

        /// <summary>The calculations standing for the groups (for a result's Children).</summary>
        public List<Measurement> CalculationsOf(params Group[] groups)
        {
            return groups.Where(calculations.ContainsKey).Select(g => calculations[g]).ToList();
        }

        /// <summary>Source room level L1 (facade: level outside), background-corrected receiving level L2 (impact: Li), background noise B, reverberation time T.</summary>
        public double[] L1 => Spectrum(Group.BackgroundAirborneSourceRoom);
        public double[] L2 => Spectrum(Group.BackgroundAirborneReceivingRoom);
        public double[] B => Spectrum(Group.NoiseDevice);
        public double[] T => Spectrum(Group.Rt60);

        /// <summary>Whether a room of this volume gets the corner positions of the low-frequency procedure.</summary>
        public bool UsesCorner(double volume)
        {
            return volume < SmallRoomVolume && Standards.SupportsCorner(StandardFamily, StandardPart, SoundSource, MeasurementMethod);
        }
    }
}
