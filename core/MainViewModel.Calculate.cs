namespace TordeZo.BuildingAcoustics.Core
{
    public partial class MainViewModel
    {
        /// <summary>
        /// Rebuilds the calculations, the enable/disable list, the results and their plots from
        /// the measurements.
        /// </summary>
        public void Calculate()
        {
        }
    }
}
