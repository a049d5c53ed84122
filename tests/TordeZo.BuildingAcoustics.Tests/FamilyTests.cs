using System;
using System.Linq;
using TordeZo.BuildingAcoustics.Core;
using Xunit;

namespace TordeZo.BuildingAcoustics.Tests
{
    public class FamilyTests
    {
        // ISO 717-1 reference curve 100 Hz to 3.15 kHz; E413 contour 125 Hz to 4 kHz at 50; ISO 717-2 / E989 curve at 60.
        private static readonly double[] Iso = { 33, 36, 39, 42, 45, 48, 51, 52, 53, 54, 55, 56, 56, 56, 56, 56 };
        private static readonly double[] Stc = { 34, 37, 40, 43, 46, 49, 50, 51, 52, 53, 54, 54, 54, 54, 54, 54 };
        private static readonly double[] Iic = { 62, 62, 62, 62, 62, 62, 61, 60, 59, 58, 57, 54, 51, 48, 45, 42 };

        /// <summary>The ISO 717-1 curve + 2 dB (as in CalculationTests): rated 56 with C = −2, Ctr = −6, C50-3150 = −3.</summary>
        private static double X(int i) => i < 3 ? 25 + 3 * i : i > 18 ? 58 : Iso[i - 3] + 2;

        /// <summary>A project with V = 50 m³ and S = 16 m², so that T = 0.5 s gives A = 16 m² = S.</summary>
        private static MainViewModel Project(StandardFamily family, StandardPart part, SoundSource source = SoundSource.Everything,
            MeasurementMethod method = MeasurementMethod.LabShort, Group enable = Group.Airborne)
        {
            var list = ResultEnabled.CreateDefault(family, part, source, TestArrangement.Standard, method);
            foreach (var r in list.Where(r => r.Group == enable)) r.IsEnabled = true;
            var model = new MainViewModel();
            model.New(family, part, source, TestArrangement.Standard, method,
                new ProjectSettings { Mapping = Mapping.CreateDefault(), Positions = 1, ResultEnabledList = list });
            model.ReceivingRoomVolume = 50;
            model.AreaOfCommonPartition = 16;
            return model;
        }

        /// <summary>Levels L1 = 100 dB, L2 = 100 − d and T = 0.5 s, added as the import adds files.</summary>
        private static MainViewModel Measure(MainViewModel model, Func<int, double> d, bool sourceRoom = true)
        {
            foreach (var file in sourceRoom ? new[] { "L1_1_a", "L2_1_b", "T_c" } : new[] { "L2_1_b", "T_c" })
                model.AddMeasurement(file, new ParsedMeasurement(file[0] == 'T', "A2A-1", "M2230", "5011", true, "W4",
                    model.ImportLevel, DateTime.Today, DateTime.Today, "T20", string.Empty)
                {
                    Data = Enumerable.Range(0, 21).Select(i => file[0] == 'T' ? 0.5 : file[1] == '1' ? 100 : 100 - d(i)).ToArray()
                });
            return model;
        }

        private static MainViewModel Select(MainViewModel model, Group group)
        {
            model.Calculate();
            model.ResultsSelection = model.Results.Single(r => r.Block.Group == group);
            return model;
        }

        [Fact]
        public void AstmAirborneIsClassifiedByE413WithTheEightDecibelRule()
        {
            // NR = NNR = ATL = the E413 contour at 50, but 9 dB lower at 4 kHz. By the 32 dB sum
            // alone the contour could rise to 51 (10 + 15 × 1 = 25 dB; at 52: 11 + 30 = 41); at 50
            // the 4 kHz deficiency is 9 > 8 dB, so NNIC = NIC = ASTC = 49.
            var model = Measure(Project(StandardFamily.ASTM, StandardPart.Airborne), i => i < 4 ? 30 : i == 19 ? 45 : i > 19 ? 54 : Stc[i - 4]);

            Assert.Equal("NNIC = 49 dB", Select(model, Group.Airborne).RatingValue);
            Assert.Equal("NIC = 49 dB\nASTC = 49 dB", model.SecondRatingValue);
            Assert.Equal(53, model.DataTable[19].RefValue);
        }

        [Fact]
        public void AstmImpactIsClassifiedByE989()
        {
            // ISPL = NISPL (T = 0.5 s) = the E989 contour at 60: at 58 the 16 bands exceed it by
            // 2 dB = 32 dB (57: 48 dB): NISR = ISR = 110 − 58 = 52. ANISPL = ISPL + 10 lg(16/10)
            // = +2.04: at 60 16 × 2.04 = 32.6 dB, at 61 16.6 dB: AIIC = 49.
            var model = Measure(Project(StandardFamily.ASTM, StandardPart.Impact), i => 100 - (i < 3 || i > 18 ? 40 : Iic[i - 3]), false);

            Assert.Equal("NISR = 52 dB", Select(model, Group.Impact).RatingValue);
            Assert.Equal("AIIC = 49 dB\nISR = 52 dB", model.SecondRatingValue);
        }

        [Fact]
        public void AstmFacadeIsClassifiedByE1332()
        {
            // OILR = 30 dB, 10 dB at 80 Hz: the A-weighted reference spectrum leaves 80.5 − 10 =
            // 70.5 dB at 80 Hz and 10 lg Σ 10^((LA − 30)/10) = 70.08 dB above; together 73.31 dB:
            // OITC = 100.13 − 73.31 = 26.8 → 27.
            var model = Measure(Project(StandardFamily.ASTM, StandardPart.Facade, enable: Group.Facade), i => i == 2 ? 10 : 30);

            Assert.Equal("OINIC = 27 dB", Select(model, Group.Facade).RatingValue);
        }

        [Fact]
        public void LaboratoryAirborneGivesRw()
        {
            // S = 32 m², A = 16 m²: R = D + 10 lg 2 = X + 3.0, the curve + 5.0; shifted by + 7 the
            // curve is 16 × 2 = 32 dB above (+ 8: 48): Rw = 59. C: XA = 54.07 + 3.0 − 59 → −2; Ctr: 49.98 + 3.0 − 59 → −6.
            var model = Measure(Project(StandardFamily.EN_ISO_10140, StandardPart.Airborne), X);
            model.AreaOfCommonPartition = 32;

            Assert.Equal("R_w (C;C_tr) = 59 (-2;-6) dB", Select(model, Group.Airborne).RatingValue);
            Assert.Null(model.SecondRatingValue);
        }

        [Fact]
        public void SpecialImportOfTheBareFloorGivesTheFloorCoveringsReduction()
        {
            // The bare floor's project: Ln = Li + 10 lg(16/10). With the covering Li is 20 dB
            // lower, so ΔL = 20 dB in every band: Ln,r = Ln,r,0 − 20 rates 78 − 20 = 58 with
            // CI,r = −11, as the reference floor: ΔLw = 20, CI,Δ = −11 − (−11) = 0.
            var bare = Select(Measure(Project(StandardFamily.EN_ISO_10140, StandardPart.Impact), i => 40, false), Group.Impact);
            var covered = Measure(Project(StandardFamily.EN_ISO_10140, StandardPart.Impact, enable: Group.Impact_12247Result), i => 60, false);

            Assert.True(covered.SpecialImportProjectIsCompatible(bare));
            covered.AddSpecialImportMeasurement(covered.SpecialImportGetResult(bare).Data, bare.Measurements.First(x => !x.IsRt60).DeviceSN);

            Assert.Equal("ΔL_w (C_I,Δ) = 20 (0) dB", Select(covered, Group.Impact_12247Result).RatingValue);
            Assert.Equal(20, covered.DataTable[10].Value, 3);
            Assert.StartsWith("L_n,w (C_I) = ", Select(covered, Group.Impact).RatingValue);
        }

        [Fact]
        public void RubberBallIsRatedByItsAWeightedMaximumLevel()
        {
            // Li,Fmax = 70 dB, imported as fast maximum levels: 70 + 10 lg Σ 10^(A/10) over
            // 50–630 Hz (A = −30.2 … −1.9 dB: 2.98 dB) = 72.98 → 73.
            var model = Project(StandardFamily.BauSchG_DIN_4109, StandardPart.Impact, SoundSource.DHammerRubberball, enable: Group.Impact);
            Assert.Equal(ImportLevel.Fast, model.ImportLevel);

            Assert.Equal("L_i,Fmax,AW = 73 dB", Select(Measure(model, i => 30, false), Group.Impact).RatingValue);
        }

        [Fact]
        public void Din4109GlobalFacadeGivesTheTotalApparentSoundReductionIndex()
        {
            // D2m,nT = X (56). R′ges = X − 10 lg(50/(6 · 0.5 · 16)) = X − 0.18 → X − 0.2: the curve
            // + 4 gives 16 × 2.2 = 35.2 dB, + 3 gives 19.2 dB: R′w,ges = 55; C: 54.07 − 0.2 − 55 → −1, Ctr: 49.98 − 0.2 − 55 → −5.
            var model = Measure(Project(StandardFamily.DIN_4109, StandardPart.Facade, method: MeasurementMethod.FieldLong, enable: Group.Facade), X);

            Assert.Equal("R'_w,ges (C;C_tr) = 55 (-1;-5) dB", Select(model, Group.Facade).RatingValue);
            Assert.StartsWith("D_2m,nT,w = 56 dB\n", model.SecondRatingValue);
        }

        [Fact]
        public void Sia2020FacadeGivesDe()
        {
            // D2m,nT = X: 56 with Ctr = −6, De = D2m,nT,w + Ctr = 50.
            var model = Measure(Project(StandardFamily.SIA_2020, StandardPart.Facade, enable: Group.Facade), X);

            Assert.StartsWith("D_e = 50 dB\n", Select(model, Group.Facade).SecondRatingValue);
        }

        [Fact]
        public void Nen5077FacadeGivesTheCharacteristicSoundInsulation()
        {
            // D2m,nT = 30 dB: GA = 30 − 10 lg Σ 10^(Li/10) (spectrum No. 2, 100–3150 Hz: −0.02 dB)
            // = 30.02; V = 60 m³, S = 10 m²: GA;k = 30.02 − 10 lg(60/(6 · 0.5 · 10)) = 27.0 → 27.
            var model = Measure(Project(StandardFamily.NEN_5077_2016, StandardPart.Facade, enable: Group.Facade), i => 30);
            model.ReceivingRoomVolume = 60;
            model.AreaOfCommonPartition = 10;

            Assert.Equal("G_A;k = 27 dB", Select(model, Group.Facade).RatingValue);
            Assert.StartsWith("D_2m,nT,w = ", model.SecondRatingValue);
        }

        [Fact]
        public void NordicAirborneGivesTheSumOfItsRequirement()
        {
            // R′ = D = X (S = A): R′w = 56 with C50-3150 = 52.99 − 56 → −3: R′w + C50-3150 = 53.
            var model = Measure(Project(StandardFamily.FinnishTilavaatimukset, StandardPart.Airborne), X);

            Assert.Equal("R'_w + C_50-3150 = 53 dB\nR'_w = 56 dB", Select(model, Group.Airborne).SecondRatingValue);
        }
    }
}
