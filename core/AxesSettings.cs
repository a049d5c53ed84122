namespace TordeZo.BuildingAcoustics.Core
{
    /// <summary>Labels of the result chart's axes.</summary>
    public class AxesSettings
    {
        /// <summary>Quantity of the vertical axis, also the header of the report's band table.</summary>
        public string VerticalValueLabel { get; set; }
    }
}
