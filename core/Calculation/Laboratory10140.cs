using System.Collections.Generic;
using System.Linq;

namespace TordeZo.BuildingAcoustics.Core.Calculation
{
    /// <summary>
    /// EN ISO 10140 laboratory measurements rated by ISO 717-1/-2: airborne the sound reduction
    /// index R (10140-2), a technical element the element-normalized level difference Dn,e, impact
    /// the normalized impact level Ln (10140-3) and the reduction of impact sound pressure level ΔL
    /// of a floor covering (Impact_12247Result) against the bare floor's Ln,0, which comes as a
    /// finished spectrum (block Impact_12247, or the special import of the bare floor's project).
    /// The laboratory has no apparent (field) quantities as further ratings.
    /// </summary>
    internal class Laboratory10140Calculation : FamilyCalculation
    {
        private const string DeltaSymbol = "ΔL";

        /// <summary>ISO 717-2 reference floor Ln,r,0, 100 Hz to 3.15 kHz, rated Ln,r,0,w = 78 dB with CI,r,0 = −11 dB.</summary>
        private static readonly double[] ReferenceFloor =
            { 67, 67.5, 68, 68.5, 69, 69.5, 70, 70.5, 71, 71.5, 72, 72, 72, 72, 72, 72 };

        /// <summary>The generic calculations and, for impact, the bare floor's Ln,0.</summary>
        public override void BuildCalculations(CalculationContext c)
        {
            base.BuildCalculations(c);
            var bare = c.InGroup(Group.Impact_12247).Concat(c.InGroup(Group.SpecialImport)).ToList();
            if (c.StandardPart == StandardPart.Impact && bare.Count > 0)
                c.AddCalculation(Group.Impact_12247, Spectra.EnergyAverage(bare.Where(m => m.IsEnabled).Select(c.Data).ToList()), bare);
        }

        /// <summary>R = D + 10 lg(S/A), Dn,e = D − 10 lg(A/A0), Ln = Li + 10 lg(A/A0), ΔL = Ln,0 − Ln.</summary>
        public override Quantity Quantity(Group group, CalculationContext c)
        {
            if (group == Group.Impact_12247Result) return FloorCovering(c);
            var quantity = base.Quantity(group, c);
            if (quantity == null || group != Group.Airborne && group != Group.Impact) return quantity;
            if (c.ReceivingRoomVolume <= 0) return null;
            var d = Spectra.LevelDifference(c.L1, c.L2);
            if (group == Group.Impact)
            {
                quantity.Symbol = "L_n";
                quantity.Data = Spectra.NormalizedImpact(c.L2, c.T, c.ReceivingRoomVolume);
            }
            else if (c.TestArrangement == TestArrangement.TechnicalElement)
            {
                quantity.Symbol = "D_n,e";
                quantity.Data = Spectra.Normalized(d, c.T, c.ReceivingRoomVolume);
            }
            else
            {
                if (c.AreaOfCommonPartition <= 0) return null;
                quantity.Symbol = "R";
                quantity.Data = Spectra.SoundReduction(d, c.T, c.ReceivingRoomVolume, c.AreaOfCommonPartition);
            }

            return quantity;
        }

        private Quantity FloorCovering(CalculationContext c)
        {
            var ln = Quantity(Group.Impact, c);
            var bare = c.Spectrum(Group.Impact_12247);
            if (ln == null || bare == null) return null;
            ln.Symbol = DeltaSymbol;
            ln.Data = Spectra.LevelDifference(bare, ln.Data);
            ln.Children.AddRange(c.CalculationsOf(Group.Impact_12247));
            return ln;
        }

        public override IEnumerable<Quantity> SecondQuantities(Group group, CalculationContext c)
        {
            return Enumerable.Empty<Quantity>();
        }

        /// <summary>
        /// ΔL by ISO 717-2 with the reference floor: Ln,r = Ln,r,0 − ΔL is rated as Ln,r,w with
        /// CI,r; ΔLw = 78 − Ln,r,w, CI,Δ = −11 − CI,r and ΔLlin = ΔLw + CI,Δ.
        /// </summary>
        public override Rating RateSpectrum(Quantity quantity, CalculationContext c)
        {
            if (quantity.Symbol != DeltaSymbol || quantity.Data == null) return base.RateSpectrum(quantity, c);
            var floor = Enumerable.Range(0, Spectra.Count)
                .Select(i => i >= 3 && i <= 18 ? ReferenceFloor[i - 3] - quantity.Data[i] : double.NaN).ToArray();
            var reference = Iso717.Impact(floor, 3, 18);
            var rating = new Rating { Value = 78 - reference.Value };
            var delta = -11 - reference.Corrections[0].Value;
            rating.Corrections.Add(new RatingCorrection { Text = "C", Subscript = "I,Δ", Value = delta });
            rating.Corrections.Add(new RatingCorrection { Text = "ΔL", Subscript = "lin", Value = rating.Value + delta });
            return rating;
        }

        protected override string RatingText(Quantity quantity, Rating rating, CalculationContext c)
        {
            return quantity.Symbol != DeltaSymbol
                ? base.RatingText(quantity, rating, c)
                : string.Format("{0} (C_I,Δ) = {1} ({2}) dB", quantity.RatingLabel, Number(rating.Value), Number(rating.Corrections[0].Value));
        }
    }
}
