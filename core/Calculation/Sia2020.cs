namespace TordeZo.BuildingAcoustics.Core.Calculation
{
    /// <summary>
    /// SIA 181:2020: field measurements rated as the generic family; the facade's requirement
    /// value is De = D2m,nT,w + Ctr (road traffic noise), the first further rating.
    /// </summary>
    internal class Sia2020Calculation : FamilyCalculation
    {
        public override ResultState Rate(Group group, Quantity quantity, CalculationContext c)
        {
            var state = base.Rate(group, quantity, c);
            if (group != Group.Facade || state.RatingValue == null) return state;
            var rating = RateSpectrum(quantity, c);
            state.InsertSecondRating("D_e = " + Number(rating.Value + rating.Corrections[4].Value) + " dB");
            return state;
        }
    }
}
