using System.Collections.Generic;
using System.Linq;

namespace TordeZo.BuildingAcoustics.Core.Calculation
{
    /// <summary>What the result page shows of one result (MainViewModel's result-page state).</summary>
    internal class ResultState
    {
        public IList<DataTableRow> DataTable { get; set; } = new List<DataTableRow>();
        public string DataTableNote { get; set; }

        /// <summary>The shifted reference curve; null when the result has none.</summary>
        public Measurement ReferenceLevel { get; set; }

        public string VerticalValueLabel { get; set; }

        /// <summary>"&lt;label&gt; = &lt;number&gt; &lt;rest&gt;" in math markup; null when there is no rating.</summary>
        public string RatingValue { get; set; }

        /// <summary>Up to two lines "&lt;label&gt; = &lt;number&gt; &lt;unit&gt;"; null for none.</summary>
        public string SecondRatingValue { get; set; }

        public IList<RatingCorrection> RatingCorrections { get; set; } = new List<RatingCorrection>();

        /// <summary>Puts a further rating of a family first; at most two lines stay.</summary>
        public void InsertSecondRating(string line)
        {
            SecondRatingValue = string.Join("\n", new[] { line }.Concat(SecondRatingValue?.Split('\n') ?? new string[0]).Take(2));
        }
    }
}
