/*
 * Plain property bag of string values plus one integer, Serial, with no logic of its own; callers
 * fill and read it directly.
 */
using System;

namespace TordeZo.BuildingAcoustics.PA3Amplifier
{
    public class Announcement
    {
        public String MAC { get; set; }
        public String PC_PacketId { get; set; }
        public String HW_PacketId { get; set; }
        public String broadcasted_skin { get; set; }
        public String HWVersion { get; set; }
        public String PICVersion { get; set; }
        public int Serial { get; set; }
        public String ProductionDate { get; set; }
        public String Ip { set; get; }
    }
}
