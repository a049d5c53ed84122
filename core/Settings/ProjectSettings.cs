/*
 * Plain data for one project: a single standard combination's result list, positions and meters,
 * plus copies of the shared values. ApplicationSettings.CopyTo fills it and CopyFrom writes it
 * back. It has no change notification.
 */
using System.Collections.Generic;

namespace TordeZo.BuildingAcoustics.Core
{
    /// <summary>
    /// The settings of one project: one standard's slot of the application settings, built by
    /// ApplicationSettings.CopyTo.
    /// </summary>
    public class ProjectSettings
    {
        /// <summary>
        /// Written back through a deep copy, so edits here do not touch the defaults before
        /// CopyFrom.
        /// </summary>
        public Mapping Mapping { get; set; }

        /// <summary>Number of measurement positions of the project's part.</summary>
        public int Positions { get; set; }

        /// <summary>
        /// Null when the application settings had no list for this slot.
        /// </summary>
        public List<ResultEnabled> ResultEnabledList { get; set; }

        /// <summary>
        /// CopyFrom stores these in the impact, simultaneous or sequential slot.
        /// </summary>
        public List<RemoteDevice> RemoteDevices { get; set; }

        public int MeasurementLength { get; set; }
        public InputRange Rt60InputRange { get; set; }
        public Rt60Method Rt60Method { get; set; }
        /// <summary>
        /// CopyFrom reads this to choose the airborne meter slot.
        /// </summary>
        public bool Simultaneous { get; set; }
        public bool UsePa3Amplifier { get; set; }
        public int Rt60MeasurementLength { get; set; }

        public double MinRta { get; set; }
        public double MaxRta { get; set; }
        public double MinRt60 { get; set; }
        public double MaxRt60 { get; set; }

        public bool ShowAppendix { get; set; }
        public bool AlignTitleToTheLeft { get; set; }
        public bool HideEquipment { get; set; }
        public bool HideSourceRoomVolume { get; set; }
        public bool HideAreaOfCommonPartition { get; set; }
        public bool Uncertainty { get; set; }
        public string TestInstitute { get; set; }
        /// <summary>
        /// CopyTo assigns the application's arrays, so these share them with the defaults.
        /// </summary>
        public byte[] Logo { get; set; }
        public byte[] Signature { get; set; }
    }
}
