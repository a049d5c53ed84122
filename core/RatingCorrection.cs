namespace TordeZo.BuildingAcoustics.Core
{
    /// <summary>A spectrum adaptation term of the rating, e.g. C with subscript "50-3150".</summary>
    public class RatingCorrection
    {
        public string Text { get; set; }

        public string Subscript { get; set; }

        public double Value { get; set; }
    }
}
