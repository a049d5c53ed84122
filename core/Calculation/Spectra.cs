using System;
using System.Collections.Generic;
using System.Linq;

namespace TordeZo.BuildingAcoustics.Core.Calculation
{
    /// <summary>
    /// Band arithmetic on spectra of the 21 one-third-octave bands of Const.Frequencies (NaN = no
    /// value), and the quantities of the field standards (ISO 16283-1/-2/-3) built from them.
    /// </summary>
    internal static class Spectra
    {
        /// <summary>Reference absorption area A0, m².</summary>
        public const double A0 = 10;

        /// <summary>Reference reverberation time T0, s.</summary>
        public const double T0 = 0.5;

        /// <summary>Bands of the low-frequency procedure with corner positions: 50, 63 and 80 Hz.</summary>
        public const int LowFrequencyBands = 3;

        /// <summary>Centre bands of the octaves 63 Hz to 4 kHz; each octave is its band and the two beside it.</summary>
        public static readonly int[] OctaveCentres = { 1, 4, 7, 10, 13, 16, 19 };

        public static int Count => Const.Frequencies.Length;

        public static double Lg(double x) => 10 * Math.Log10(x);

        public static double Energy(double level) => Math.Pow(10, level / 10);

        /// <summary>Per band the function of the bands; null when a spectrum is missing.</summary>
        public static double[] Map(Func<double, double, double> f, double[] a, double[] b)
        {
            if (a == null || b == null) return null;
            return Enumerable.Range(0, Count).Select(i => f(a[i], b[i])).ToArray();
        }

        /// <summary>Energy average of the positions per band, over the positions that have the band.</summary>
        public static double[] EnergyAverage(IList<double[]> spectra)
        {
            return Average(spectra, values => Lg(values.Average(Energy)));
        }

        /// <summary>Arithmetic average per band (reverberation times).</summary>
        public static double[] ArithmeticAverage(IList<double[]> spectra)
        {
            return Average(spectra, values => values.Average());
        }

        /// <summary>Highest value per band (the corner level of ISO 16283-1).</summary>
        public static double[] Maximum(IList<double[]> spectra)
        {
            return Average(spectra, values => values.Max());
        }

        private static double[] Average(IList<double[]> spectra, Func<IEnumerable<double>, double> f)
        {
            if (spectra.Count == 0) return null;
            return Enumerable.Range(0, Count).Select(i =>
            {
                var values = spectra.Where(s => i < s.Length && !double.IsNaN(s[i])).Select(s => s[i]).ToList();
                return values.Count == 0 ? double.NaN : f(values);
            }).ToArray();
        }

        /// <summary>
        /// Low-frequency procedure of ISO 16283-1/-2 for rooms under 25 m³: in the 50, 63 and
        /// 80 Hz bands L = 10 lg[(2·10^(Lcorner/10) + 10^(L/10)) / 3].
        /// </summary>
        public static double[] LowFrequency(double[] level, double[] corner)
        {
            if (level == null || corner == null) return level;
            var result = (double[]) level.Clone();
            for (var i = 0; i < LowFrequencyBands; i++)
                if (!double.IsNaN(corner[i]))
                    result[i] = Lg((2 * Energy(corner[i]) + Energy(level[i])) / 3);
            return result;
        }

        /// <summary>
        /// Background-noise correction of ISO 16283: a level 10 dB or more above the noise stays,
        /// between 6 and 10 dB the noise is subtracted, 6 dB or less is corrected by 1.3 dB and
        /// the band marked in limited (the value is then a limit of measurement).
        /// </summary>
        public static double[] CorrectBackground(double[] level, double[] noise, bool[] limited)
        {
            if (level == null || noise == null) return level;
            var result = (double[]) level.Clone();
            for (var i = 0; i < Count; i++)
            {
                var difference = level[i] - noise[i];
                if (double.IsNaN(difference) || difference >= 10) continue;
                if (difference > 6)
                {
                    result[i] = Lg(Energy(level[i]) - Energy(noise[i]));
                }
                else
                {
                    result[i] = level[i] - 1.3;
                    limited[i] = true;
                }
            }

            return result;
        }

        /// <summary>Energy sums of the three bands of each octave, at the octave's centre band; NaN elsewhere.</summary>
        public static double[] OctaveSum(double[] thirds)
        {
            return Octaves(thirds, values => Lg(values.Sum(Energy)));
        }

        /// <summary>Arithmetic means of the three bands of each octave (reverberation times).</summary>
        public static double[] OctaveMean(double[] thirds)
        {
            return Octaves(thirds, values => values.Average());
        }

        private static double[] Octaves(double[] thirds, Func<double[], double> f)
        {
            if (thirds == null) return null;
            var result = Enumerable.Repeat(double.NaN, Count).ToArray();
            foreach (var centre in OctaveCentres)
                result[centre] = f(new[] { thirds[centre - 1], thirds[centre], thirds[centre + 1] });
            return result;
        }

        /// <summary>Equivalent absorption area A = 0.16·V/T per band.</summary>
        public static double[] AbsorptionArea(double[] reverberationTime, double volume)
        {
            return reverberationTime?.Select(t => 0.16 * volume / t).ToArray();
        }

        /// <summary>Level difference D = L1 − L2.</summary>
        public static double[] LevelDifference(double[] l1, double[] l2) => Map((a, b) => a - b, l1, l2);

        /// <summary>Normalized level difference Dn = D − 10 lg(A/A0).</summary>
        public static double[] Normalized(double[] d, double[] t, double volume) =>
            Map((a, area) => a - Lg(area / A0), d, AbsorptionArea(t, volume));

        /// <summary>Standardized level difference DnT = D + 10 lg(T/T0).</summary>
        public static double[] Standardized(double[] d, double[] t) => Map((a, time) => a + Lg(time / T0), d, t);

        /// <summary>Apparent sound reduction index R′ = D + 10 lg(S/A).</summary>
        public static double[] SoundReduction(double[] d, double[] t, double volume, double area) =>
            Map((a, absorption) => a + Lg(area / absorption), d, AbsorptionArea(t, volume));

        /// <summary>Normalized impact level L′n = Li + 10 lg(A/A0).</summary>
        public static double[] NormalizedImpact(double[] li, double[] t, double volume) =>
            Map((a, area) => a + Lg(area / A0), li, AbsorptionArea(t, volume));

        /// <summary>Standardized impact level L′nT = Li − 10 lg(T/T0).</summary>
        public static double[] StandardizedImpact(double[] li, double[] t) => Map((a, time) => a - Lg(time / T0), li, t);
    }
}
