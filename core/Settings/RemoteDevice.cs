namespace TordeZo.BuildingAcoustics.Core
{
    /// <summary>A meter and the room it is assigned to.</summary>
    public class RemoteDevice
    {
        public string DeviceSN { get; set; }

        public Room Room { get; set; }
    }
}
