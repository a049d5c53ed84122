/*
 * Defines string constants for four-character tags, so code reading the meter's data files can
 * compare a chunk's tag against them.
 */
namespace TordeZo.BuildingAcoustics.Controller
{
    /// <summary>
    /// Four-character chunk tags of the meter's data files (src/Xl2Parser.cs).
    /// </summary>
    public static class Magics
    {
        public const string GeneralChunk = "XL2F";
        public const string LicenseFile = "LKEY";
        public const string CHFGFile = "CFGF";
        public const string MI3004LPT = "MILP";
        public const string LUMP = "LUMP";
        public const string OLD_CHFG = "CHFO";
        public const string CHFG = "CHFG";
        public const string HEAD = "HEAD";
        /// <summary>
        /// LumpSlc2 and LzSlc2 hold the same four characters, so a tag equal to one also equals the
        /// other.
        /// </summary>
        public const string LumpSlc2 = "SLC2";
        public const string LzRtc3 = "RTC3";
        public const string LzSlc2 = "SLC2";
        public const string LzMi3004 = "M304";
    }
}
