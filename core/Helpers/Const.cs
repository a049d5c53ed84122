using System.Globalization;

namespace TordeZo.BuildingAcoustics.Core
{
    /// <summary>
    /// Fixed values: the one-third-octave bands, number formats and rating symbols.
    /// </summary>
    public static class Const
    {
        /// <summary>Centre frequencies of the 21 one-third-octave bands, 50 Hz to 5 kHz.</summary>
        public static readonly double[] Frequencies =
        {
            50, 63, 80, 100, 125, 160, 200, 250, 315, 400, 500, 630, 800, 1000, 1250, 1600, 2000, 2500, 3150,
            4000, 5000
        };

        public const string Decimal0Digits = "0";
        public const string Decimal1Digits = "0.0";
        public const string Integer = "0";

        /// <summary>{0} = rating text, {1} = In_ or Out_.</summary>
        public const string PatternRatingHeader = "{0} ({1})";
        public const string In_ = "in";
        public const string Out_ = "out";
        public const string Degree = "°";
        public const string NaNString = "-";

        public const string SoundReductionIndex = " R'w";
        public const string SoundInsulationIndexGeneral = " DnT,w";
        public const string SoundInsulationIndex = " D2m,n,w";
        public const string SoundReductionImpactIndex = " L'n,w";
        public const string SoundReductionImpactIndex0 = " L'nT,w";
        public const string FacadeSoundInstullationIndex = " D2m,nT,w";

        /// <summary>Stands in a measurement name for the angle of incidence of the loudspeaker.</summary>
        public const string AngleOfIncidencePlaceholder = "{AngleOfIncidence}";

        /// <summary>
        /// Puts the angle of incidence into the name, e.g. "R'{AngleOfIncidence}" gives "R'45°";
        /// without a loudspeaker the placeholder is dropped.
        /// </summary>
        public static string SubstitutePlaceholder(string name, MeasurementMethod measurementMethod, double angleOfIncidence)
        {
            if (name == null) return null;
            return name.Replace(AngleOfIncidencePlaceholder, MeasurementMethods.IsLoudspeaker(measurementMethod)
                ? angleOfIncidence.ToString(Decimal0Digits, CultureInfo.InvariantCulture) + Degree
                : string.Empty);
        }
    }
}
