using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace TordeZo.BuildingAcoustics.Core.Calculation
{
    /// <summary>
    /// The calculation of a family of standards, in three steps that a family may override:
    /// BuildCalculations (measurements → intermediate spectra), Quantity (result group → spectrum)
    /// and Rate (spectrum → single-number rating and the result page). This class is the generic
    /// family: field measurements of ISO 16283-1/-2/-3 rated by ISO 717-1/-2.
    /// </summary>
    internal class FamilyCalculation
    {
        /// <summary>Marks a band whose background correction was limited to 1.3 dB.</summary>
        public const string LimitedFlag = "*";

        public const string LimitedNote =
            "* Background noise within 6 dB of the level:\ncorrected by 1.3 dB, the value is a limit.";

        /// <summary>The calculation of the family; a family with its own rules gets its class here.</summary>
        public static FamilyCalculation For(StandardFamily standardFamily, SoundSource soundSource)
        {
            if (soundSource == SoundSource.DHammerRubberball) return new RubberBallCalculation();
            switch (standardFamily)
            {
                case StandardFamily.ASTM:
                    return new AstmCalculation();
                case StandardFamily.EN_ISO_10140:
                    return new Laboratory10140Calculation();
                case StandardFamily.DIN_4109:
                    return new Din4109Calculation();
                case StandardFamily.SIA_2020:
                    return new Sia2020Calculation();
                case StandardFamily.NEN_5077_2016:
                    return new Nen5077Calculation();
                case StandardFamily.FinnishTairisaTilaSiistaKorjaus:
                case StandardFamily.TairisaTilaSiistaKorjaus:
                case StandardFamily.FinnishTilavaatimukset:
                case StandardFamily.Tilavaatimukset:
                case StandardFamily.Svenska:
                    return new NordicCalculation();
                default:
                    return new FamilyCalculation();
            }
        }

        /// <summary>
        /// Energy averages of the positions: source room level L1 (not for impact), receiving
        /// room level L2 (impact: Li) with the corner positions of small rooms and corrected for
        /// background noise, the background noise B (and at the corners), and the arithmetic
        /// average of the reverberation times T.
        /// </summary>
        public virtual void BuildCalculations(CalculationContext c)
        {
            var receivingCorner = c.UsesCorner(c.ReceivingRoomVolume);
            var noise = Spectra.EnergyAverage(c.EnabledData(Group.NoiseDevice));
            var cornerNoise = receivingCorner ? Spectra.EnergyAverage(c.EnabledData(Group.CornerNoiseDevice)) : null;

            if (c.StandardPart != StandardPart.Impact)
                AddLevel(c, Group.BackgroundAirborneSourceRoom, Group.CornerAirborneSourceRoom,
                    c.UsesCorner(c.SourceRoomVolume), null, null);
            AddLevel(c, Group.BackgroundAirborneReceivingRoom, Group.CornerAirborneReceivingRoom, receivingCorner, noise,
                cornerNoise ?? noise);
            c.AddCalculation(Group.NoiseDevice, noise, c.InGroup(Group.NoiseDevice));
            if (receivingCorner) c.AddCalculation(Group.CornerNoiseDevice, cornerNoise, c.InGroup(Group.CornerNoiseDevice));
            c.AddCalculation(Group.Rt60, Spectra.ArithmeticAverage(c.EnabledData(Group.Rt60)), c.InGroup(Group.Rt60));
        }

        /// <summary>
        /// The energy average of the group's positions, with the highest corner level of the
        /// low-frequency procedure in small rooms, each corrected for its background noise.
        /// </summary>
        protected static void AddLevel(CalculationContext c, Group group, Group cornerGroup, bool corner, double[] noise,
            double[] cornerNoise)
        {
            var level = Spectra.CorrectBackground(Spectra.EnergyAverage(c.EnabledData(group)), noise, c.Limited);
            var children = c.InGroup(group);
            if (corner)
            {
                var cornerLimited = new bool[Spectra.Count];
                var cornerLevel = Spectra.CorrectBackground(Spectra.Maximum(c.EnabledData(cornerGroup)), cornerNoise, cornerLimited);
                level = Spectra.LowFrequency(level, cornerLevel);
                for (var i = 0; i < Spectra.LowFrequencyBands && cornerLevel != null; i++)
                    c.Limited[i] |= cornerLimited[i];
                children.AddRange(c.InGroup(cornerGroup));
            }

            c.AddCalculation(group, level, children);
        }

        /// <summary>
        /// The spectrum of a result group; null when the group is not one of the family or its
        /// inputs are missing. Airborne: DnT; impact: L′nT; facade: D2m,nT; apparent sound
        /// reduction index: R′ (facade: R′45° with a loudspeaker, else R′tr,s), in octaves from
        /// the energy sums of the levels.
        /// </summary>
        public virtual Quantity Quantity(Group group, CalculationContext c)
        {
            var facade = c.StandardPart == StandardPart.Facade;
            Quantity quantity;
            switch (group)
            {
                case Group.Airborne:
                case Group.Facade:
                    quantity = new Quantity
                    {
                        Symbol = facade ? "D_2m,nT" : "D_nT", Data = Spectra.Standardized(Spectra.LevelDifference(c.L1, c.L2), c.T)
                    };
                    break;
                case Group.Impact:
                    quantity = new Quantity { Symbol = "L'_nT", Data = Spectra.StandardizedImpact(c.L2, c.T) };
                    break;
                case Group.ApparentSoundReductionIndex:
                case Group.ApparentSoundReductionIndexOctave:
                    if (c.StandardPart == StandardPart.Impact || c.AreaOfCommonPartition <= 0 || c.ReceivingRoomVolume <= 0)
                        return null;
                    var octave = group == Group.ApparentSoundReductionIndexOctave;
                    var loudspeaker = MeasurementMethods.IsLoudspeaker(c.MeasurementMethod);
                    var d = octave
                        ? Spectra.LevelDifference(Spectra.OctaveSum(c.L1), Spectra.OctaveSum(c.L2))
                        : Spectra.LevelDifference(c.L1, c.L2);
                    var r = Spectra.SoundReduction(d, octave ? Spectra.OctaveMean(c.T) : c.T, c.ReceivingRoomVolume,
                        c.AreaOfCommonPartition);
                    quantity = new Quantity
                    {
                        Symbol = !facade ? "R'" : loudspeaker
                            ? Const.SubstitutePlaceholder("R'_" + Const.AngleOfIncidencePlaceholder, c.MeasurementMethod, c.AngleOfIncidence)
                            : "R'_tr,s",
                        Data = facade ? r?.Select(v => v - (loudspeaker ? 1.5 : 3)).ToArray() : r,
                        IsOctave = octave
                    };
                    break;
                default:
                    return null;
            }

            if (quantity.Data == null) return null;
            quantity.Children = c.CalculationsOf(Group.BackgroundAirborneSourceRoom, Group.BackgroundAirborneReceivingRoom,
                Group.NoiseDevice, Group.CornerNoiseDevice, Group.Rt60);
            quantity.Flags = Flags(c.Limited, quantity.IsOctave);
            return quantity;
        }

        /// <summary>The limited bands as flags; an octave is flagged when one of its bands is.</summary>
        protected static string[] Flags(bool[] limited, bool octave)
        {
            if (!limited.Any(x => x)) return null;
            return Enumerable.Range(0, Spectra.Count).Select(i =>
                (octave ? Spectra.OctaveCentres.Contains(i) && (limited[i - 1] || limited[i] || limited[i + 1]) : limited[i])
                    ? LimitedFlag
                    : null).ToArray();
        }

        /// <summary>
        /// The further quantities rated with a result (SecondRatingValue, at most two): airborne
        /// R′w, impact L′n,w, facade D2m,n,w; each needs the receiving room volume.
        /// </summary>
        public virtual IEnumerable<Quantity> SecondQuantities(Group group, CalculationContext c)
        {
            if (c.ReceivingRoomVolume <= 0) yield break;
            switch (group)
            {
                case Group.Airborne:
                    var r = Quantity(Group.ApparentSoundReductionIndex, c);
                    if (r != null) yield return r;
                    break;
                case Group.Impact:
                    yield return new Quantity { Symbol = "L'_n", Data = Spectra.NormalizedImpact(c.L2, c.T, c.ReceivingRoomVolume) };
                    break;
                case Group.Facade:
                    yield return new Quantity
                    {
                        Symbol = "D_2m,n",
                        Data = Spectra.Normalized(Spectra.LevelDifference(c.L1, c.L2), c.T, c.ReceivingRoomVolume)
                    };
                    break;
            }
        }

        /// <summary>The single-number rating of the spectrum: ISO 717-2 for impact, else ISO 717-1.</summary>
        public virtual Rating RateSpectrum(Quantity quantity, CalculationContext c)
        {
            if (quantity.Data == null) return new Rating();
            if (quantity.IsOctave) return Iso717.AirborneOctave(quantity.Data);
            var min = Standards.GetMinFrequencyRange(c.StandardFamily, c.StandardPart);
            var max = Standards.GetMaxFrequencyRange(c.StandardFamily, c.StandardPart);
            return c.StandardPart == StandardPart.Impact
                ? Iso717.Impact(quantity.Data, min, max)
                : Iso717.Airborne(quantity.Data, min, max);
        }

        /// <summary>
        /// The result page of the quantity: the band table with the shifted reference curve, the
        /// rating "label (terms) = value (terms) dB" (with the uncertainty when the settings ask
        /// for it) and the further ratings.
        /// </summary>
        public virtual ResultState Rate(Group group, Quantity quantity, CalculationContext c)
        {
            var rating = RateSpectrum(quantity, c);
            var rated = !double.IsNaN(rating.Value);
            var state = new ResultState
            {
                VerticalValueLabel = Groups.Unit(group),
                DataTableNote = quantity.Flags != null ? LimitedNote : null,
                DataTable = Enumerable.Range(0, Spectra.Count).Select(i => new DataTableRow
                {
                    Frequency = Const.Frequencies[i],
                    Value = quantity.Data[i],
                    RefValue = rated && rating.Reference != null ? rating.Reference[i] : double.NaN,
                    Flag = quantity.Flags?[i]
                }).ToList()
            };

            if (rated)
            {
                state.ReferenceLevel = rating.Reference == null ? null : new Measurement
                {
                    Name = "Reference curve", Block = new Block(group, 0), BlockName = "Ref.", BlockNameWithSubscript = "Ref.",
                    IsResult = true, Is1ThirdOctave = true, Data = rating.Reference
                };
                state.RatingCorrections = rating.Corrections;
                var impact = c.StandardPart == StandardPart.Impact;
                state.RatingValue = RatingText(quantity, rating, c);
                if (c.Settings.Uncertainty && !(!impact && c.ReceivingRoomVolume < CalculationContext.SmallRoomVolume))
                    state.RatingValue += ", u = " + Standards.ToUncertaintyCorrectionValue(c.StandardFamily, c.StandardPart)
                        .ToString(Const.Decimal1Digits, CultureInfo.InvariantCulture) + " dB";
            }

            var second = SecondQuantities(group, c).Where(q => q.Data != null)
                .Select(q => new { q.RatingLabel, RateSpectrum(q, c).Value }).Where(x => !double.IsNaN(x.Value))
                .Select(x => x.RatingLabel + " = " + Number(x.Value) + " dB").Take(2).ToList();
            state.SecondRatingValue = second.Count == 0 ? null : string.Join("\n", second);
            return state;
        }

        /// <summary>The rating "label (terms) = value (terms) dB": CI for impact, C and Ctr otherwise.</summary>
        protected virtual string RatingText(Quantity quantity, Rating rating, CalculationContext c)
        {
            return c.StandardPart == StandardPart.Impact
                ? string.Format("{0} (C_I) = {1} ({2}) dB", quantity.RatingLabel, Number(rating.Value), Number(rating.Corrections[0].Value))
                : string.Format("{0} (C;C_tr) = {1} ({2};{3}) dB", quantity.RatingLabel, Number(rating.Value),
                    Number(rating.Corrections[0].Value), Number(rating.Corrections[4].Value));
        }

        /// <summary>A whole-decibel number in the invariant culture; NaN as Const.NaNString.</summary>
        protected static string Number(double value)
        {
            // -0 would be written "-0".
            return double.IsNaN(value) ? Const.NaNString : (value == 0 ? 0 : value).ToString(Const.Decimal0Digits, CultureInfo.InvariantCulture);
        }
    }
}
