using System;
using System.Linq;
using TordeZo.BuildingAcoustics.Core;
using TordeZo.BuildingAcoustics.Core.Data;
using Xunit;

namespace TordeZo.BuildingAcoustics.Tests
{
    public class CalculationTests
    {
        // ISO 717-1 reference curve 100 Hz to 3.15 kHz, and 717-2.
        private static readonly double[] Airborne = { 33, 36, 39, 42, 45, 48, 51, 52, 53, 54, 55, 56, 56, 56, 56, 56 };
        private static readonly double[] Impact = { 62, 62, 62, 62, 62, 62, 61, 60, 59, 58, 57, 54, 51, 48, 45, 42 };

        private static MainViewModel Project(StandardPart part, MeasurementMethod method, double volume, params Group[] results)
        {
            var model = new MainViewModel();
            var list = ResultEnabled.CreateDefault(StandardFamily.BauSchG_DIN_4109, part, measurementMethod: method);
            foreach (var r in list.Where(r => results.Contains(r.Group))) r.IsEnabled = true;
            model.New(StandardFamily.BauSchG_DIN_4109, part, SoundSource.Everything, TestArrangement.Standard, method,
                new ProjectSettings { Mapping = Mapping.CreateDefault(), Positions = 2, ResultEnabledList = list });
            model.ReceivingRoomVolume = volume;
            model.AreaOfCommonPartition = 20;
            model.AngleOfIncidence = 45;
            return model;
        }

        /// <summary>A measurement as the parser gives it; the file prefix assigns the block.</summary>
        private static Measurement Add(MainViewModel model, string filename, Func<int, double> band, string rt60Method = "T20")
        {
            return model.AddMeasurement(filename, new ParsedMeasurement(filename.StartsWith("T_"), "A2A-1", "M2230", "5011",
                true, "W4", ImportLevel.Unknown, DateTime.Today, DateTime.Today, rt60Method, string.Empty)
            {
                Data = Enumerable.Range(0, 21).Select(band).ToArray()
            });
        }

        private static MainViewModel Select(MainViewModel model, Group group)
        {
            model.Calculate();
            model.ResultsSelection = model.Results.Single(r => r.Block.Group == group);
            return model;
        }

        /// <summary>D = X: the reference curve + 2 dB from 100 Hz to 3.15 kHz.</summary>
        private static double X(int i) => i < 3 ? 25 + 3 * i : i > 18 ? 58 : Airborne[i - 3] + 2;

        [Fact]
        public void AirborneFieldRatingFollowsIso717()
        {
            // L1 = energy average of 100 and 90 dB = 97.40 dB (the arithmetic 95 would lower every
            // value by 2.4 dB); L2 = 97.4 − X, T = 0.5 s, so DnT = X. Shifting the curve by +4 dB
            // gives 16 bands × 2 dB = 32.0 dB of unfavourable deviations (+5: 48 dB): DnT,w = 52 + 4.
            // C: XA = −10 lg Σ 10^((L1,i − Xi)/10) over 100–3150 Hz with spectrum No. 1 = 54.07 dB,
            // C = 54.07 − 56 = −2; spectrum No. 2: 49.98 dB, Ctr = −6. C50-3150: 52.99 → −3,
            // Ctr,50-3150: 44.65 → −11. R′ = D + 10 lg(S/A), A = 0.16·50/0.5 = 16 m², S = 20 m²:
            // X + 0.97 → X + 1.0, curve +5: R′w = 57.
            var model = Project(StandardPart.Airborne, MeasurementMethod.FieldLong, 50);
            Add(model, "L1_1_a", i => 100);
            Add(model, "L1_2_b", i => 90);
            Add(model, "L2_1_c", i => 97.4 - X(i));
            Add(model, "T_d", i => 0.5);
            Add(model, "T_e", i => 5, "T30");
            Select(model, Group.Airborne);

            Assert.Equal("D_nT,w (C;C_tr) = 56 (-2;-6) dB", model.RatingValue);
            Assert.Equal("R'_w = 57 dB", model.SecondRatingValue);
            Assert.Equal(new double[] { -2, -3, -3, -2, -6, -11, -11, -6 }, model.RatingCorrections.Select(c => c.Value));
            Assert.Equal("tr,50-3150", model.RatingCorrections[5].Subscript);
            Assert.Equal(Airborne[7] + 4, model.DataTable[10].RefValue);
            Assert.Equal(X(10), model.DataTable[10].Value, 1);
            Assert.NotNull(model.ReferenceLevel);
        }

        [Fact]
        public void ImpactFieldRatingFollowsIso717Part2()
        {
            // L′nT = Li − 10 lg(T/0.5) with T = 1 s: Li = X + 3 gives L′nT = X = reference − 2 dB
            // (100–3150 Hz, 60 dB below). Shifting by −4 dB: 16 × 2 = 32.0 dB above the curve
            // (−5: 48): L′nT,w = 60 − 4 = 56. CI = 10 lg Σ 10^(Xi/10) over 100–2500 Hz − 15 − 56
            // = 69.51 − 71 = −1.49 → −1; CI,50-2500: 70.77 − 71 → 0. L′n = Li + 10 lg(A/10) with
            // A = 0.16·50/1 = 8: X + 2.03 → X + 2.0, the reference curve; −2 dB: 32.0: L′n,w = 58.
            Func<int, double> x = i => i < 3 ? 60 : i > 18 ? 40 - 2 * (i - 18) : Impact[i - 3] - 2;
            var model = Project(StandardPart.Impact, MeasurementMethod.FieldLong, 50);
            model.Settings.Uncertainty = true;
            Add(model, "L2_1_a", i => x(i) + 3);
            Add(model, "T_b", i => 1);
            Select(model, Group.Impact);

            Assert.Equal("L'_nT,w (C_I) = 56 (-1) dB, u = 1.5 dB", model.RatingValue);
            Assert.Equal("L'_n,w = 58 dB", model.SecondRatingValue);
            Assert.Equal(0, model.RatingCorrections[1].Value);
        }

        [Theory]
        [InlineData(15, 40.0, null)] // 10 dB or more: no correction
        [InlineData(8, 40.749, null)] // 10 lg(10^6 − 10^5.2) = 59.251
        [InlineData(3, 41.3, "*")] // 6 dB or less: 1.3 dB and the band marked
        public void BackgroundNoiseCorrectsTheReceivingLevel(double difference, double expected, string flag)
        {
            var model = Project(StandardPart.Airborne, MeasurementMethod.FieldLong, 50);
            Add(model, "L1_1_a", i => 100);
            Add(model, "L2_1_b", i => 60);
            Add(model, "B_c", i => 60 - difference);
            Add(model, "T_d", i => 0.5);
            Select(model, Group.Airborne);

            Assert.Equal(expected, model.DataTable[10].Value, 3);
            Assert.Equal(flag, model.DataTable[10].Flag);
            Assert.Equal(flag != null, !string.IsNullOrEmpty(model.DataTableNote));
        }

        [Fact]
        public void OctaveSoundReductionIndexSumsTheBandLevels()
        {
            // Octave levels are energy sums of their three bands: L1 = 100 + 4.77, L2 at 500 Hz
            // 10 lg(10^4.8 + 10^4.5 + 10^4.2) = 50.44, elsewhere 48 + 4.77. S = A = 16 m², so
            // R′ = D: 54.33 at 500 Hz, 52 elsewhere. ISO 717-1 octaves (36, 45, 52, 55, 56): the
            // curve +1 gives 4 + 5 = 9 dB of deviations, +2 gives 11 > 10: R′w = 53.
            var model = Project(StandardPart.Airborne, MeasurementMethod.FieldLong, 50, Group.ApparentSoundReductionIndexOctave);
            model.AreaOfCommonPartition = 16;
            Add(model, "L1_1_a", i => 100);
            Add(model, "L2_1_b", i => i >= 9 && i <= 11 ? 48 - 3 * (i - 9) : 48);
            Add(model, "T_c", i => 0.5);
            Select(model, Group.ApparentSoundReductionIndexOctave);

            Assert.Equal(54.335, model.DataTable[10].Value, 3);
            Assert.True(double.IsNaN(model.DataTable[9].Value));
            Assert.StartsWith("R'_w (C;C_tr) = 53 ", model.RatingValue);
        }

        [Fact]
        public void CornerPositionsOfASmallRoomRaiseTheLowBands()
        {
            // 20 m³ < 24.5: 50–80 Hz take 10 lg[(2·10^(66/10) + 10^(60/10))/3] = 64.75 dB, the
            // highest corner level (66) with the default average (60); 100 Hz stays 60.
            // No uncertainty for airborne sound in a room this small.
            var model = Project(StandardPart.Airborne, MeasurementMethod.FieldLong, 20);
            model.Settings.Uncertainty = true;
            Add(model, "L1_1_a", i => 100);
            Add(model, "L2_1_b", i => 60);
            Add(model, "L2Corner_1_c", i => 66);
            Add(model, "L2Corner_2_d", i => 63);
            Add(model, "T_e", i => 0.5);
            Select(model, Group.Airborne);

            Assert.Equal(100 - 64.753, model.DataTable[2].Value, 3);
            Assert.Equal(40, model.DataTable[3].Value, 3);
            Assert.EndsWith(") dB", model.RatingValue);
        }

        [Fact]
        public void MicrophoneCorrectionOfTheMicrophoneIsAdded()
        {
            var model = Project(StandardPart.Impact, MeasurementMethod.FieldLong, 50);
            model.MicrophoneCorrectionList.Add(new DataMicrophoneCorrection { Type = "M2230", SerialNumber = "9", Data = new double[21] });
            model.MicrophoneCorrectionList.Add(new DataMicrophoneCorrection
            {
                Type = "M2230", SerialNumber = "5011", Data = Enumerable.Repeat(1.5, 21).ToArray()
            });
            Add(model, "L2_1_a", i => 60);
            Add(model, "T_b", i => 0.5);

            Assert.Equal(61.5, Select(model, Group.Impact).DataTable[10].Value, 3);
        }

        [Fact]
        public void FacadeGivesD2mnTAndR45WithTheAngle()
        {
            // Loudspeaker at 45°: D2m,nT = L1,2m − L2 + 10 lg(T/0.5) = X: 56 as in the airborne
            // case. R′45° = D + 10 lg(S/A) − 1.5 with S = A = 16 m²: X − 1.5, curve +2: 54.
            var model = Project(StandardPart.Facade, MeasurementMethod.LabShort, 50, Group.ApparentSoundReductionIndex);
            model.AreaOfCommonPartition = 16;
            Add(model, "L1_1_a", i => 100);
            Add(model, "L2_1_b", i => 100 - X(i));
            Add(model, "T_c", i => 0.5);

            Assert.StartsWith("D_2m,nT,w (C;C_tr) = 56 ", Select(model, Group.Facade).RatingValue);
            Assert.StartsWith("R'_45°,w (C;C_tr) = 54 ", Select(model, Group.ApparentSoundReductionIndex).RatingValue);
        }

        [Fact]
        public void DisabledMeasurementLeavesTheResultAndStaysListed()
        {
            var model = Project(StandardPart.Airborne, MeasurementMethod.FieldLong, 50);
            Add(model, "L1_1_a", i => 100);
            Add(model, "L2_1_b", i => 60);
            var loud = Add(model, "L2_2_c", i => 70);
            Add(model, "T_d", i => 0.5);
            var before = Select(model, Group.Airborne).DataTable[10].Value;

            model.EnableDisableList.Single(m => m == loud).IsEnabled = false;
            Select(model, Group.Airborne);

            Assert.Equal(100 - 10 * Math.Log10((1e6 + 1e7) / 2), before, 3);
            Assert.Equal(40, model.DataTable[10].Value, 3);
            Assert.Contains(loud, model.EnableDisableList);
        }
    }
}
