using System;

namespace TordeZo.BuildingAcoustics.Core
{
    public static class Partition
    {
        /// <summary>Rounds to a multiple of the step, e.g. 0.1; NaN stays NaN.</summary>
        public static double Round(double value, double step)
        {
            if (double.IsNaN(value) || step <= 0) return value;
            return Math.Round(value / step, MidpointRounding.AwayFromZero) * step;
        }
    }
}
