namespace TordeZo.BuildingAcoustics.Core
{
    /// <summary>One band of the result table of the report.</summary>
    public class DataTableRow
    {
        public double Frequency { get; set; }

        public double Value { get; set; }

        /// <summary>Value of the reference level, shown when the result has one.</summary>
        public double RefValue { get; set; }

        /// <summary>Small marker printed beside the value (e.g. a limited band).</summary>
        public string Flag { get; set; }
    }
}
