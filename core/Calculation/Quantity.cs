using System.Collections.Generic;

namespace TordeZo.BuildingAcoustics.Core.Calculation
{
    /// <summary>The spectrum of a result group, e.g. DnT, with what its rating and report need.</summary>
    internal class Quantity
    {
        /// <summary>Symbol in math markup (an underscore starts the subscript), e.g. "D_nT" or "R'".</summary>
        public string Symbol { get; set; }

        /// <summary>21 bands; an octave result holds its values at the octaves' centre bands.</summary>
        public double[] Data { get; set; }

        public bool IsOctave { get; set; }

        /// <summary>Bands marked in the table (e.g. limited by background noise); null for none.</summary>
        public string[] Flags { get; set; }

        /// <summary>The calculations the quantity is built from.</summary>
        public List<Measurement> Children { get; set; } = new List<Measurement>();

        private string ratingLabel;

        /// <summary>Symbol of the single-number value: "D_nT" gives "D_nT,w", "R'" gives "R'_w"; a family may name its own.</summary>
        public string RatingLabel
        {
            get { return ratingLabel ?? (Symbol.Contains("_") ? Symbol + ",w" : Symbol + "_w"); }
            set { ratingLabel = value; }
        }
    }
}
