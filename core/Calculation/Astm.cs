using System;
using System.Linq;

namespace TordeZo.BuildingAcoustics.Core
{
    /// <summary>
    /// The ASTM single-number ratings. Spectra are the 21 one-third-octave bands of
    /// Const.Frequencies (index 0 = 50 Hz); a rated band without a value gives NaN.
    /// </summary>
    public static class Astm
    {
        /// <summary>E413 contour, 125 Hz to 4000 Hz, relative to its value at 500 Hz.</summary>
        private static readonly int[] TransmissionContour = { -16, -13, -10, -7, -4, -1, 0, 1, 2, 3, 4, 4, 4, 4, 4, 4 };

        /// <summary>E989 contour, 100 Hz to 3150 Hz, relative to its value at 500 Hz.</summary>
        private static readonly int[] ImpactContour = { 2, 2, 2, 2, 2, 2, 2, 0, -1, -2, -3, -6, -9, -12, -15, -18 };

        /// <summary>E1332 reference source spectrum, A-weighted, 80 Hz to 4000 Hz.</summary>
        private static readonly double[] OutdoorIndoorSpectrum =
        {
            80.5, 82.9, 84.9, 84.6, 86.1, 86.4, 87.4, 88.2, 89.8, 89.1, 89.2, 89.0, 89.6, 89.0, 89.2, 88.3, 86.2, 85.0
        };

        /// <summary>
        /// E413 classification (STC, ASTC, NIC, NNIC by the input): the highest contour value at
        /// 500 Hz whose deficiencies (contour above the values, 125 Hz to 4000 Hz) total at most
        /// 32 dB and are at most 8 dB in any band.
        /// </summary>
        public static double TransmissionClass(double[] values)
        {
            var bands = values.Skip(4).Take(TransmissionContour.Length).ToArray();
            if (bands.Any(double.IsNaN)) return double.NaN;
            for (var c = (int)Math.Ceiling(bands.Max()) + 16; ; c--)
            {
                var deficiencies = bands.Select((v, i) => Math.Max(0, c + TransmissionContour[i] - v)).ToArray();
                if (deficiencies.Sum() <= 32 && deficiencies.Max() <= 8) return c;
            }
        }

        /// <summary>
        /// E989 classification (IIC, AIIC, NISR by the input): 110 minus the lowest contour value
        /// at 500 Hz whose deficiencies (values above the contour, 100 Hz to 3150 Hz) total at most
        /// 32 dB and are at most 8 dB in any band.
        /// </summary>
        public static double ImpactClass(double[] values)
        {
            var bands = values.Skip(3).Take(ImpactContour.Length).ToArray();
            if (bands.Any(double.IsNaN)) return double.NaN;
            for (var c = (int)Math.Floor(bands.Min()) - 2; ; c++)
            {
                var deficiencies = bands.Select((v, i) => Math.Max(0, v - c - ImpactContour[i])).ToArray();
                if (deficiencies.Sum() <= 32 && deficiencies.Max() <= 8) return 110 - c;
            }
        }

        /// <summary>
        /// E1332 outdoor-indoor classification (OITC from a transmission loss, OINIC from a level
        /// reduction): 100.13 dB minus the A-weighted level the reference source spectrum leaves
        /// behind the values, 80 Hz to 4000 Hz, rounded to whole decibels.
        /// </summary>
        public static double OutdoorIndoorClass(double[] values)
        {
            var bands = values.Skip(2).Take(OutdoorIndoorSpectrum.Length).ToArray();
            if (bands.Any(double.IsNaN)) return double.NaN;
            var level = 10 * Math.Log10(bands.Select((v, i) => Math.Pow(10, (OutdoorIndoorSpectrum[i] - v) / 10)).Sum());
            return Math.Round(100.13 - level, MidpointRounding.AwayFromZero);
        }
    }
}
