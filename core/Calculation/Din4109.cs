using System.Collections.Generic;
using System.Linq;

namespace TordeZo.BuildingAcoustics.Core.Calculation
{
    /// <summary>
    /// DIN 4109: field measurements rated as the generic family, except the global facade method
    /// (FieldLong), which DIN 4109 rates by the total apparent sound reduction index R′w,ges: the
    /// spectrum R′ges = D2m,nT − 10 lg(V/(6·T0·S)) (EN ISO 12354-3 with ΔLfs = 0, T0 = 0.5 s, S
    /// the facade area) rated by ISO 717-1, with D2m,nT,w and D2m,n,w as the further ratings.
    /// </summary>
    internal class Din4109Calculation : FamilyCalculation
    {
        public override Quantity Quantity(Group group, CalculationContext c)
        {
            var quantity = base.Quantity(group, c);
            if (quantity == null || !IsGlobalFacade(group, c)) return quantity;
            var correction = Spectra.Lg(c.ReceivingRoomVolume / (6 * Spectra.T0 * c.AreaOfCommonPartition));
            quantity.Symbol = "R'_ges";
            quantity.RatingLabel = "R'_w,ges";
            quantity.Data = quantity.Data.Select(d => d - correction).ToArray();
            return quantity;
        }

        public override IEnumerable<Quantity> SecondQuantities(Group group, CalculationContext c)
        {
            if (IsGlobalFacade(group, c)) yield return base.Quantity(group, c);
            foreach (var quantity in base.SecondQuantities(group, c)) yield return quantity;
        }

        private static bool IsGlobalFacade(Group group, CalculationContext c)
        {
            return group == Group.Facade && c.MeasurementMethod == MeasurementMethod.FieldLong && c.ReceivingRoomVolume > 0 &&
                   c.AreaOfCommonPartition > 0;
        }
    }
}
