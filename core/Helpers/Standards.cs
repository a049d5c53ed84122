namespace TordeZo.BuildingAcoustics.Core
{
    /// <summary>
    /// What each family of standards prescribes. Band indices count the 21 one-third-octave bands
    /// of Const.Frequencies (0 = 50 Hz, 3 = 100 Hz, 18 = 3150 Hz, 20 = 5000 Hz).
    /// </summary>
    public static class Standards
    {
        /// <summary>
        /// The low-frequency procedure with corner positions for rooms under 25 m³ exists in the
        /// field standards for airborne and impact sound (ISO 16283-1/-2); laboratory (ISO 10140),
        /// ASTM, the older ISO 140 and the prediction standards have none, nor has the facade part.
        /// </summary>
        public static bool SupportsCorner(StandardFamily standardFamily, StandardPart standardPart,
            SoundSource soundSource, MeasurementMethod measurementMethod)
        {
            if (standardPart != StandardPart.Airborne && standardPart != StandardPart.Impact) return false;
            switch (standardFamily)
            {
                case StandardFamily.ASTM:
                case StandardFamily.EN_ISO_10140:
                case StandardFamily.EN_ISO_17497_1:
                case StandardFamily.EN_ISO_140_5:
                case StandardFamily.EN12354:
                    return false;
                default:
                    return true;
            }
        }

        /// <summary>The facade standards that offer a choice of measurement method (element or global).</summary>
        public static bool SupportsMeasurementMethod(StandardFamily standardFamily, StandardPart standardPart)
        {
            if (standardPart != StandardPart.Facade) return false;
            return standardFamily == StandardFamily.BauSchG_DIN_4109 || standardFamily == StandardFamily.DIN_4109 ||
                   standardFamily == StandardFamily.EN_ISO_ASTM_16283 || standardFamily == StandardFamily.EN_ISO_17497_1;
        }

        /// <summary>{0} = title of the result, {1} = measurement standard.</summary>
        public static string ReportTitleFormat(StandardFamily standardFamily, StandardPart standardPart, SoundSource soundSource)
        {
            return soundSource == SoundSource.DHammerRubberball
                ? "{0} (heavy impact source) in accordance with {1}"
                : "{0} in accordance with {1}";
        }

        /// <summary>The measurement standard; with the rating standard appended when asked.</summary>
        public static string GetStandard(StandardFamily standardFamily, StandardPart standardPart, bool withRating)
        {
            var standard = GetMeasurementStandard(standardFamily, standardPart);
            return withRating ? standard + ", " + GetRatingStandard(standardFamily, standardPart) : standard;
        }

        private static string GetMeasurementStandard(StandardFamily standardFamily, StandardPart standardPart)
        {
            var part = standardPart == StandardPart.Impact ? 2 : standardPart == StandardPart.Facade ? 3 : 1;
            var field = "ISO 16283-" + part;
            switch (standardFamily)
            {
                case StandardFamily.ASTM:
                    return standardPart == StandardPart.Impact ? "ASTM E1007" :
                        standardPart == StandardPart.Facade ? "ASTM E966" : "ASTM E336";
                case StandardFamily.EN_ISO_10140:
                    return standardPart == StandardPart.Impact ? "EN ISO 10140-3" : "EN ISO 10140-2";
                case StandardFamily.EN_ISO_140_5:
                    return "EN ISO 140-5";
                case StandardFamily.EN_ISO_17497_1:
                    return "EN ISO 17497-1";
                case StandardFamily.EN12354:
                    return "EN 12354-" + part;
                case StandardFamily.EN16042:
                    return "EN 16042";
                case StandardFamily.EN_ISO_ASTM_16283:
                    return "EN " + field;
                case StandardFamily.DIN_4109:
                    return "DIN 4109, DIN EN " + field;
                case StandardFamily.BauSchG_DIN_4109:
                    return field;
                case StandardFamily.SIA_2020:
                    return "SIA 181:2020, " + field;
                case StandardFamily.BB93:
                    return "BB93, " + field;
                case StandardFamily.NEN_5077_2016:
                    return "NEN 5077:2016";
                case StandardFamily.Schallschutzklassen_DIN_EN_717_1_Micro:
                    return "DIN EN " + field;
                default:
                    return standardFamily + ", " + field;
            }
        }

        /// <summary>
        /// ISO 717-1/-2 rate airborne and impact sound; ASTM rates with E413 (STC), E989 (IIC) and
        /// E1332 (OITC).
        /// </summary>
        public static string GetRatingStandard(StandardFamily standardFamily, StandardPart standardPart)
        {
            if (standardFamily == StandardFamily.ASTM)
                return standardPart == StandardPart.Impact ? "ASTM E989" :
                    standardPart == StandardPart.Facade ? "ASTM E1332" : "ASTM E413";
            return standardPart == StandardPart.Impact ? "ISO 717-2" : "ISO 717-1";
        }

        /// <summary>
        /// First rated band: ISO 717 and ASTM E989 100 Hz, ASTM E413 125 Hz, ASTM E1332 80 Hz.
        /// </summary>
        public static int GetMinFrequencyRange(StandardFamily standardFamily, StandardPart standardPart)
        {
            if (standardFamily == StandardFamily.ASTM)
                return standardPart == StandardPart.Impact ? 3 : standardPart == StandardPart.Facade ? 2 : 4;
            return 3;
        }

        /// <summary>
        /// Last rated band: ISO 717 and ASTM E989 3150 Hz, ASTM E413 and E1332 4000 Hz.
        /// </summary>
        public static int GetMaxFrequencyRange(StandardFamily standardFamily, StandardPart standardPart)
        {
            if (standardFamily == StandardFamily.ASTM)
                return standardPart == StandardPart.Impact ? 18 : 19;
            return 18;
        }

        /// <summary>
        /// Standard uncertainty of the single-number value (ISO 12999-1): laboratory airborne 1.2 dB,
        /// field airborne and facade 0.9 dB, impact 1.5 dB.
        /// </summary>
        public static double ToUncertaintyCorrectionValue(StandardFamily standardFamily, StandardPart standardPart)
        {
            if (standardPart == StandardPart.Impact) return 1.5;
            return standardFamily == StandardFamily.EN_ISO_10140 ? 1.2 : 0.9;
        }
    }
}
