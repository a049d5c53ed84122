using System;
using System.Collections.Generic;
using System.Linq;

namespace TordeZo.BuildingAcoustics.Core.Calculation
{
    /// <summary>
    /// Impact sound of the heavy/soft impact source (rubber ball), in any family: the project
    /// imports the receiving-room levels as fast maximum levels (ImportLevel.Fast, L_Fmax), their
    /// energy average is the maximum impact level Li,Fmax, and ISO 717-2 rates it by its A-weighted
    /// sum over 50 Hz to 630 Hz, Li,Fmax,AW. It has no reference curve and no adaptation terms.
    /// </summary>
    internal class RubberBallCalculation : FamilyCalculation
    {
        /// <summary>A-weighting of the bands 50 Hz to 630 Hz.</summary>
        private static readonly double[] AWeighting =
            { -30.2, -26.2, -22.5, -19.1, -16.1, -13.4, -10.9, -8.6, -6.6, -4.8, -3.2, -1.9 };

        public override Quantity Quantity(Group group, CalculationContext c)
        {
            if (group != Group.Impact) return base.Quantity(group, c);
            if (c.L2 == null) return null;
            return new Quantity
            {
                Symbol = "L_i,Fmax", RatingLabel = "L_i,Fmax,AW", Data = c.L2, Flags = Flags(c.Limited, false),
                Children = c.CalculationsOf(Group.BackgroundAirborneReceivingRoom, Group.NoiseDevice, Group.CornerNoiseDevice)
            };
        }

        public override IEnumerable<Quantity> SecondQuantities(Group group, CalculationContext c)
        {
            return Enumerable.Empty<Quantity>();
        }

        /// <summary>Li,Fmax,AW = 10 lg Σ 10^((Li,Fmax + A)/10) over 50–630 Hz, rounded to whole decibels.</summary>
        public override Rating RateSpectrum(Quantity quantity, CalculationContext c)
        {
            var bands = quantity.Data?.Take(AWeighting.Length).ToArray();
            if (bands == null || bands.Any(double.IsNaN)) return new Rating();
            var sum = Spectra.Lg(bands.Select((v, i) => Spectra.Energy(v + AWeighting[i])).Sum());
            return new Rating { Value = Math.Round(sum, MidpointRounding.AwayFromZero) };
        }

        protected override string RatingText(Quantity quantity, Rating rating, CalculationContext c)
        {
            return quantity.RatingLabel + " = " + Number(rating.Value) + " dB";
        }
    }
}
