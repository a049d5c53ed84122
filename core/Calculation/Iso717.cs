using System;
using System.Collections.Generic;
using System.Linq;

namespace TordeZo.BuildingAcoustics.Core.Calculation
{
    /// <summary>A single-number rating: the value, the shifted reference curve and the adaptation terms.</summary>
    internal class Rating
    {
        /// <summary>The single-number value; NaN when a rated band has no value.</summary>
        public double Value { get; set; } = double.NaN;

        /// <summary>The shifted reference curve over the rated bands (21 bands, NaN elsewhere).</summary>
        public double[] Reference { get; set; }

        /// <summary>The spectrum adaptation terms in the order of the standard's list.</summary>
        public List<RatingCorrection> Corrections { get; } = new List<RatingCorrection>();
    }

    /// <summary>
    /// Single-number ratings of ISO 717-1 (airborne: R′w, DnT,w, D2m,nT,w with C and Ctr) and
    /// ISO 717-2 (impact: L′n,w, L′nT,w with CI). Band indices count Const.Frequencies.
    /// </summary>
    internal static class Iso717
    {
        private const double N = double.NaN;

        /// <summary>Index of the 500 Hz band, where the shifted reference curve gives the rating.</summary>
        private const int Band500 = 10;

        // ISO 717-1 table 3, 100 Hz to 3.15 kHz, and octaves 125 Hz to 2 kHz.
        private static readonly double[] AirborneReference =
            { N, N, N, 33, 36, 39, 42, 45, 48, 51, 52, 53, 54, 55, 56, 56, 56, 56, 56, N, N };
        private static readonly double[] AirborneOctaveReference =
            { N, N, N, N, 36, N, N, 45, N, N, 52, N, N, 55, N, N, 56, N, N, N, N };

        // ISO 717-2 table 3, 100 Hz to 3.15 kHz.
        private static readonly double[] ImpactReference =
            { N, N, N, 62, 62, 62, 62, 62, 62, 61, 60, 59, 58, 57, 54, 51, 48, 45, 42, N, N };

        // ISO 717-1 table 4: spectrum No. 1 (C) and No. 2 (Ctr), 50 Hz to 5 kHz, and in octaves 63 Hz to 4 kHz.
        private static readonly double[] Spectrum1 =
            { -40, -36, -33, -29, -26, -23, -21, -19, -17, -15, -13, -12, -11, -10, -9, -9, -9, -9, -9, -9, -9 };
        internal static readonly double[] Spectrum2 =
            { -25, -23, -21, -20, -20, -18, -16, -15, -14, -13, -12, -11, -9, -8, -9, -10, -11, -13, -15, -16, -18 };
        private static readonly double[] Spectrum1Octave =
            { N, -31, N, N, -21, N, N, -14, N, N, -8, N, N, -5, N, N, -4, N, N, -4, N };
        private static readonly double[] Spectrum2Octave =
            { N, -18, N, N, -14, N, N, -10, N, N, -7, N, N, -4, N, N, -6, N, N, -11, N };

        /// <summary>
        /// ISO 717-1 in one-third octaves: the reference curve is shifted in 1 dB steps as far up as
        /// the sum of unfavourable deviations (value below the curve) over the rated bands stays at
        /// most 32.0 dB; the rating is the curve at 500 Hz. The terms are C, C50-3150, C50-5000,
        /// C100-5000, Ctr, Ctr,50-3150, Ctr,50-5000, Ctr,100-5000.
        /// </summary>
        public static Rating Airborne(double[] values, int min, int max)
        {
            var rating = Rate(values, AirborneReference, min, max, 32, false);
            AddTerms(rating, values, Spectrum1, string.Empty, min, max);
            AddTerms(rating, values, Spectrum2, "tr", min, max);
            return rating;
        }

        /// <summary>
        /// ISO 717-1 in octaves 125 Hz to 2 kHz: sum of unfavourable deviations at most 10.0 dB; the
        /// extended terms span 63–2000, 63–4000 and 125–4000 Hz.
        /// </summary>
        public static Rating AirborneOctave(double[] values)
        {
            var rating = Rate(values, AirborneOctaveReference, 4, 16, 10, false);
            AddTerms(rating, values, Spectrum1Octave, string.Empty, 4, 16);
            AddTerms(rating, values, Spectrum2Octave, "tr", 4, 16);
            foreach (var correction in rating.Corrections)
                correction.Subscript = correction.Subscript.Replace("50-3150", "63-2000").Replace("50-5000", "63-4000")
                    .Replace("100-5000", "125-4000");
            return rating;
        }

        /// <summary>
        /// ISO 717-2 in one-third octaves: the reference curve is shifted as far down as the sum of
        /// unfavourable deviations (value above the curve) stays at most 32.0 dB; the rating is the
        /// curve at 500 Hz. The terms are CI = Ln,sum(100–2500 Hz) − 15 − Ln,w and CI,50-2500.
        /// </summary>
        public static Rating Impact(double[] values, int min, int max)
        {
            var rating = Rate(values, ImpactReference, min, max, 32, true);
            foreach (var from in new[] { min, 0 })
            {
                var sum = Spectra.Lg(Enumerable.Range(from, 17 - from + 1).Sum(i => Spectra.Energy(Round(values[i]))));
                rating.Corrections.Add(new RatingCorrection
                {
                    Text = "C", Subscript = from == 0 ? "I,50-2500" : "I",
                    Value = Math.Round(sum - 15 - rating.Value, MidpointRounding.AwayFromZero)
                });
            }

            return rating;
        }

        /// <summary>Values rated to 0.1 dB, as the standard asks.</summary>
        private static double Round(double value) => Partition.Round(value, 0.1);

        private static Rating Rate(double[] values, double[] reference, int min, int max, double maxSum, bool impact)
        {
            var rating = new Rating();
            var bands = Enumerable.Range(min, max - min + 1).Where(i => !double.IsNaN(reference[i])).ToList();
            if (bands.Any(i => double.IsNaN(values[i]) || double.IsInfinity(values[i]))) return rating;

            // Sum of unfavourable deviations with the curve shifted by s; it grows with s for
            // airborne and falls with s for impact sound.
            Func<int, double> sum = s => bands.Sum(i => Math.Max(0, impact
                ? Round(values[i]) - (reference[i] + s)
                : reference[i] + s - Round(values[i])));
            var shift = impact ? -200 : 200;
            while (sum(shift) > maxSum + 1e-9) shift += impact ? 1 : -1;

            rating.Value = reference[Band500] + shift;
            rating.Reference = reference.Select((r, i) => i >= min && i <= max ? r + shift : double.NaN).ToArray();
            return rating;
        }

        /// <summary>
        /// C = XA − Xw with XA = −10 lg Σ 10^((Li − Xi)/10), over the rated range and the three
        /// extended ranges; NaN when a band of the range has no value.
        /// </summary>
        private static void AddTerms(Rating rating, double[] values, double[] spectrum, string name, int min, int max)
        {
            var last = Spectra.Count - 1;
            var ranges = new[]
            {
                Tuple.Create(min, max, string.Empty), Tuple.Create(0, max, "50-3150"), Tuple.Create(0, last, "50-5000"),
                Tuple.Create(min, last, "100-5000")
            };
            foreach (var range in ranges)
            {
                var bands = Enumerable.Range(range.Item1, range.Item2 - range.Item1 + 1)
                    .Where(i => !double.IsNaN(spectrum[i])).ToList();
                var xa = -Spectra.Lg(bands.Sum(i => Spectra.Energy(spectrum[i] - Round(values[i]))));
                rating.Corrections.Add(new RatingCorrection
                {
                    Text = "C",
                    Subscript = name.Length > 0 && range.Item3.Length > 0 ? name + "," + range.Item3 : name + range.Item3,
                    Value = Math.Round(xa - rating.Value, MidpointRounding.AwayFromZero)
                });
            }
        }
    }
}
