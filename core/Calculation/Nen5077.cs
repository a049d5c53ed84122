using System.Linq;

namespace TordeZo.BuildingAcoustics.Core.Calculation
{
    /// <summary>
    /// NEN 5077:2016: field measurements rated as the generic family; the facade is rated by the
    /// characteristic facade sound insulation GA;k = GA − 10 lg(V/(6·T0·S)), T0 = 0.5 s, S the
    /// facade area, where GA = −10 lg Σ 10^((Li − D2m,nT,i)/10) is the A-weighted level difference
    /// for the traffic noise spectrum Li (ISO 717-1 spectrum No. 2) over 100 Hz to 3.15 kHz.
    /// D2m,nT,w with its adaptation terms stays on the page as the further rating.
    /// </summary>
    internal class Nen5077Calculation : FamilyCalculation
    {
        public override ResultState Rate(Group group, Quantity quantity, CalculationContext c)
        {
            var state = base.Rate(group, quantity, c);
            if (group != Group.Facade || state.RatingValue == null || c.ReceivingRoomVolume <= 0 || c.AreaOfCommonPartition <= 0)
                return state;
            var ga = -Spectra.Lg(Enumerable.Range(3, 16).Sum(i => Spectra.Energy(Iso717.Spectrum2[i] - quantity.Data[i])));
            var gak = ga - Spectra.Lg(c.ReceivingRoomVolume / (6 * Spectra.T0 * c.AreaOfCommonPartition));
            state.InsertSecondRating(quantity.RatingLabel + " = " + Number(RateSpectrum(quantity, c).Value) + " dB");
            state.RatingValue = "G_A;k = " + Number(gak) + " dB";
            return state;
        }
    }
}
