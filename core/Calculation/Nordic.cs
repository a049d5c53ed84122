using System.Linq;

namespace TordeZo.BuildingAcoustics.Core.Calculation
{
    /// <summary>
    /// The Nordic families rate as the generic family and add the sum their requirements use as
    /// the first further rating: airborne R′w + C50-3150; impact L′n,w + CI,50-2500 (Finland) or
    /// L′nT,w + CI,50-2500 (Sweden, SS 25267).
    /// </summary>
    internal class NordicCalculation : FamilyCalculation
    {
        public override ResultState Rate(Group group, Quantity quantity, CalculationContext c)
        {
            var state = base.Rate(group, quantity, c);
            Quantity rated = null;
            if (group == Group.Airborne)
                rated = Quantity(Group.ApparentSoundReductionIndex, c);
            else if (group == Group.Impact)
                rated = c.StandardFamily == StandardFamily.Svenska ? quantity : SecondQuantities(group, c).FirstOrDefault();
            if (rated?.Data == null) return state;
            var rating = RateSpectrum(rated, c);
            var term = rating.Corrections.Count > 1 ? rating.Corrections[1] : null;
            if (term == null || double.IsNaN(rating.Value + term.Value)) return state;
            state.InsertSecondRating(rated.RatingLabel + " + " + term.Text + "_" + term.Subscript + " = " + Number(rating.Value + term.Value) + " dB");
            return state;
        }
    }
}
