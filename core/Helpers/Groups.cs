/*
 * Keeps the per-group tables used for display and recording: a readable title for every group that
 * can be shown as a result, a default nickname for the groups a recording can belong to, and a
 * colour that cycles through a fixed palette. It also sets how each group is shown: unit, rounding
 * step and number format. The lookups index the dictionaries directly, so a group missing from the
 * table in question throws instead of falling back to a default. Unit, Rounding and Format treat
 * reverberation time as the only group in seconds; every other group is in decibels.
 */
using System.Collections.Generic;
using OxyPlot;

namespace TordeZo.BuildingAcoustics.Core
{
    public static class Groups
    {
        /// <summary>Readable name of each group; for result groups the title of the report.</summary>
        public static readonly IReadOnlyDictionary<Group, string> ResultsTitles = new Dictionary<Group, string>
        {
            { Group.BackgroundAirborneSourceRoom, "Source room level" },
            { Group.CornerAirborneSourceRoom, "Source room level, corner position" },
            { Group.BackgroundAirborneReceivingRoom, "Receiving room level" },
            { Group.CornerAirborneReceivingRoom, "Receiving room level, corner position" },
            { Group.NoiseDevice, "Background noise" },
            { Group.CornerNoiseDevice, "Background noise, corner position" },
            { Group.Rt60, "Reverberation time" },
            { Group.Airborne, "Airborne sound insulation" },
            { Group.Impact, "Impact sound insulation" },
            { Group.Facade, "Facade sound insulation" },
            { Group.Airborne_12247, "Airborne sound insulation 12247" },
            { Group.Impact_12247, "Impact sound insulation 12247" },
            { Group.Facade_12354, "Facade sound insulation 12354" },
            { Group.Uilities, "Building services" },
            { Group.Doors, "Doors" },
            { Group.Shading, "Shading" },
            { Group.SpecialImport, "Imported result" },
            { Group.ApparentSoundReductionIndex, "Apparent sound reduction index" },
            { Group.ApparentSoundReductionIndexOctave, "Apparent sound reduction index in octave bands" },
            { Group.yBGroup, "yB" },
            { Group.Impact_12247Result, "Reduction of impact sound pressure level" },
            { Group.ClassCheck, "Sound insulation class" },
            { Group.Standard_12354Check, "Comparison with EN 12354" },
            { Group.Facade_12354Check, "Facade comparison with EN 12354" },
            { Group.FacadeClassCheck, "Facade sound insulation class" }
        };

        /// <summary>Groups a recording can belong to, in export order, with default nicknames.</summary>
        private static readonly Dictionary<Group, string> Nicknames = new Dictionary<Group, string>
        {
            { Group.BackgroundAirborneSourceRoom, "L1" },
            { Group.CornerAirborneSourceRoom, "L1Corner" },
            { Group.BackgroundAirborneReceivingRoom, "L2" },
            { Group.CornerAirborneReceivingRoom, "L2Corner" },
            { Group.NoiseDevice, "B" },
            { Group.CornerNoiseDevice, "BCorner" },
            { Group.Rt60, "T" },
            { Group.Airborne, "Airborne" },
            { Group.Impact, "Impact" },
            { Group.Airborne_12247, "Airborne12247" },
            { Group.Impact_12247, "Impact12247" },
            { Group.Facade_12354, "Facade12354" },
            { Group.Uilities, "Utilities" },
            { Group.Doors, "Doors" },
            { Group.Shading, "Shading" },
            { Group.SpecialImport, "Import" }
        };

        /// <summary>
        /// Only the 16 groups that have a default nickname are mappable, so result-only groups such
        /// as ApparentSoundReductionIndex or ClassCheck are never offered here.
        /// </summary>
        internal static IEnumerable<Group> Mappable => Nicknames.Keys;

        /// <summary>
        /// The indexer throws KeyNotFoundException for a group that is not in Nicknames, e.g.
        /// Group.ClassCheck, so callers should pass only groups taken from Mappable.
        /// </summary>
        internal static string DefaultNickname(Group group) => Nicknames[group];

        /// <summary>
        /// Reads ResultsTitles directly, so a group absent from that table throws rather than
        /// returning an empty description.
        /// </summary>
        internal static string Description(Group group) => ResultsTitles[group];

        /// <summary>
        /// 17 colours; groups whose enum values differ by a multiple of 17 share a colour.
        /// </summary>
        private static readonly OxyColor[] Palette =
        {
            OxyColors.Red, OxyColors.DarkOrange, OxyColors.Blue, OxyColors.SteelBlue, OxyColors.Gray,
            OxyColors.DimGray, OxyColors.Green, OxyColors.DarkRed, OxyColors.DarkBlue, OxyColors.DarkGreen,
            OxyColors.Brown, OxyColors.Purple, OxyColors.Teal, OxyColors.Olive, OxyColors.Maroon, OxyColors.Navy,
            OxyColors.Black
        };

        /// <summary>
        /// The enum value is wrapped around the palette: a group with value 20 gets index 20 % 17 =
        /// 3, SteelBlue, the same colour as a group with value 3.
        /// </summary>
        internal static OxyColor Color(Group group) => Palette[(int)group % Palette.Length];

        /// <summary>A result imported from another project; it cannot be re-assigned.</summary>
        public static bool IsSpecialImport(Group group) => group == Group.SpecialImport;

        /// <summary>The reduction of impact sound pressure level (ΔL).</summary>
        public static bool IsDelta(Group group) => group == Group.Impact_12247Result;

        /// <summary>
        /// Reverberation time is the only group given in seconds; levels, indices and differences
        /// are all decibels.
        /// </summary>
        public static string Unit(Group group) => group == Group.Rt60 ? "s" : "dB";

        /// <summary>Step that values of the group are rounded to.</summary>
        public static double Rounding(Group group) => group == Group.Rt60 ? 0.01 : 0.1;

        /// <summary>
        /// Matches Rounding: two decimals for the 0.01 s step of reverberation time, e.g. 0.456
        /// shown as "0.46", and one decimal for the 0.1 dB step of all other groups.
        /// </summary>
        public static string Format(Group group) => group == Group.Rt60 ? "0.00" : "0.0";
    }
}
