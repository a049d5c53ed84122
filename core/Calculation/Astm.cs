using System;
using System.Collections.Generic;
using System.Linq;

namespace TordeZo.BuildingAcoustics.Core.Calculation
{
    /// <summary>
    /// ASTM: field airborne sound by E336 classified by E413 (NNIC from the normalized noise
    /// reduction, NIC from the noise reduction, ASTC from the apparent transmission loss), impact
    /// sound by E1007 classified by E989 (NISR, AIIC, ISR) and facades by E966 classified by E1332
    /// (OINIC from the outdoor-indoor level reduction, OITC from the outdoor-indoor transmission
    /// loss). ASTM has no octave classification: the octave result keeps ISO 717-1.
    /// </summary>
    internal class AstmCalculation : FamilyCalculation
    {
        /// <summary>E413 contour, 125 Hz to 4000 Hz, relative to its value at 500 Hz.</summary>
        private static readonly int[] TransmissionContour = { -16, -13, -10, -7, -4, -1, 0, 1, 2, 3, 4, 4, 4, 4, 4, 4 };

        /// <summary>E989 contour, 100 Hz to 3150 Hz, relative to its value at 500 Hz.</summary>
        private static readonly int[] ImpactContour = { 2, 2, 2, 2, 2, 2, 1, 0, -1, -2, -3, -6, -9, -12, -15, -18 };

        /// <summary>E1332 reference source spectrum, A-weighted, 80 Hz to 4000 Hz.</summary>
        private static readonly double[] OutdoorIndoorSpectrum =
        {
            80.5, 82.9, 84.9, 84.6, 86.1, 86.4, 87.4, 88.2, 89.8, 89.1, 89.2, 89.0, 89.6, 89.0, 89.2, 88.3, 86.2, 85.0
        };

        /// <summary>
        /// The spectra of ASTM: NNR = NR + 10 lg(T/0.5), NISPL = ISPL − 10 lg(T/0.5),
        /// OILR = L(out) − L(in), ATL/OITL as the apparent sound reduction index.
        /// </summary>
        public override Quantity Quantity(Group group, CalculationContext c)
        {
            var quantity = base.Quantity(group, c);
            if (quantity == null || quantity.IsOctave) return quantity;
            switch (group)
            {
                case Group.Airborne:
                    return Name(quantity, "NNR", "NNIC");
                case Group.Impact:
                    return Name(quantity, "NISPL", "NISR");
                case Group.Facade:
                    quantity.Data = Spectra.LevelDifference(c.L1, c.L2);
                    return Name(quantity, "OILR", "OINIC");
                default:
                    return c.StandardPart == StandardPart.Facade ? Name(quantity, "OITL", "OITC") : Name(quantity, "ATL", "ASTC");
            }
        }

        /// <summary>Airborne: NIC and ASTC; impact: AIIC and ISR; the facade has none.</summary>
        public override IEnumerable<Quantity> SecondQuantities(Group group, CalculationContext c)
        {
            switch (group)
            {
                case Group.Airborne:
                    yield return Name(new Quantity { Data = Spectra.LevelDifference(c.L1, c.L2) }, "NR", "NIC");
                    var atl = Quantity(Group.ApparentSoundReductionIndex, c);
                    if (atl != null) yield return atl;
                    break;
                case Group.Impact:
                    if (c.ReceivingRoomVolume > 0)
                        yield return Name(new Quantity { Data = Spectra.NormalizedImpact(c.L2, c.T, c.ReceivingRoomVolume) }, "ANISPL", "AIIC");
                    yield return Name(new Quantity { Data = c.L2 }, "ISPL", "ISR");
                    break;
            }
        }

        public override Rating RateSpectrum(Quantity quantity, CalculationContext c)
        {
            if (quantity.Data == null || quantity.IsOctave) return base.RateSpectrum(quantity, c);
            switch (c.StandardPart)
            {
                case StandardPart.Impact:
                    return ImpactClass(quantity.Data);
                case StandardPart.Facade:
                    return OutdoorIndoorClass(quantity.Data);
                default:
                    return TransmissionClass(quantity.Data);
            }
        }

        /// <summary>An ASTM class has no adaptation terms: "NNIC = 52 dB".</summary>
        protected override string RatingText(Quantity quantity, Rating rating, CalculationContext c)
        {
            return quantity.IsOctave ? base.RatingText(quantity, rating, c) : quantity.RatingLabel + " = " + Number(rating.Value) + " dB";
        }

        private static Quantity Name(Quantity quantity, string symbol, string ratingLabel)
        {
            quantity.Symbol = symbol;
            quantity.RatingLabel = ratingLabel;
            return quantity;
        }

        /// <summary>
        /// E413 classification: the highest contour value at 500 Hz whose deficiencies (contour
        /// above the values, 125 Hz to 4000 Hz) total at most 32 dB and are at most 8 dB in any band.
        /// </summary>
        private static Rating TransmissionClass(double[] values)
        {
            var bands = values.Skip(4).Take(TransmissionContour.Length).ToArray();
            if (bands.Any(double.IsNaN)) return new Rating();
            for (var c = (int) Math.Ceiling(bands.Max()) + 16;; c--)
            {
                var deficiencies = bands.Select((v, i) => Math.Max(0, c + TransmissionContour[i] - v)).ToArray();
                if (deficiencies.Sum() <= 32 && deficiencies.Max() <= 8) return Contour(c, c, TransmissionContour, 4);
            }
        }

        /// <summary>
        /// E989 classification: 110 minus the lowest contour value at 500 Hz whose deficiencies
        /// (values above the contour, 100 Hz to 3150 Hz) total at most 32 dB and are at most 8 dB
        /// in any band.
        /// </summary>
        private static Rating ImpactClass(double[] values)
        {
            var bands = values.Skip(3).Take(ImpactContour.Length).ToArray();
            if (bands.Any(double.IsNaN)) return new Rating();
            for (var c = (int) Math.Floor(bands.Min()) - 2;; c++)
            {
                var deficiencies = bands.Select((v, i) => Math.Max(0, v - c - ImpactContour[i])).ToArray();
                if (deficiencies.Sum() <= 32 && deficiencies.Max() <= 8) return Contour(110 - c, c, ImpactContour, 3);
            }
        }

        /// <summary>The class with its contour at 500 Hz placed at level over the bands from first.</summary>
        private static Rating Contour(double value, int level, int[] contour, int first)
        {
            return new Rating
            {
                Value = value,
                Reference = Enumerable.Range(0, Spectra.Count)
                    .Select(i => i >= first && i < first + contour.Length ? level + contour[i - first] : double.NaN).ToArray()
            };
        }

        /// <summary>
        /// E1332 outdoor-indoor classification: 100.13 dB minus the A-weighted level the reference
        /// source spectrum leaves behind the values, 80 Hz to 4000 Hz, rounded to whole decibels.
        /// </summary>
        private static Rating OutdoorIndoorClass(double[] values)
        {
            var bands = values.Skip(2).Take(OutdoorIndoorSpectrum.Length).ToArray();
            if (bands.Any(double.IsNaN)) return new Rating();
            var level = Spectra.Lg(bands.Select((v, i) => Spectra.Energy(OutdoorIndoorSpectrum[i] - v)).Sum());
            return new Rating { Value = Math.Round(100.13 - level, MidpointRounding.AwayFromZero) };
        }
    }
}
