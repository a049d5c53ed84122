namespace TordeZo.BuildingAcoustics.Core
{
    /// <summary>
    /// A meter's licence: from its data file, the licence embedded there or the licence server's reply.
    /// </summary>
    public class LicenseResult
    {
        public string SerialNumber { get; set; }

        /// <summary>"v" followed by the firmware version, e.g. "v2.41".</summary>
        public string FwVersion { get; set; }

        /// <summary>Start of the measurement the licence is for, or "not_specified".</summary>
        public string ValidFrom { get; set; }

        /// <summary>End of the measurement the licence is for, or "not_specified".</summary>
        public string ValidUntil { get; set; }

        public string[] Licenses { get; set; }

        /// <summary>0 = expired, 1..370 = days of trial left, uint.MaxValue = unlimited.</summary>
        public uint MaxMeasurementsPerDay { get; set; }
    }
}
