namespace TordeZo.BuildingAcoustics.Core
{
    public static class MeasurementMethods
    {
        /// <summary>
        /// The long field method records single events (e.g. traffic pass-bys); the equipment noise
        /// steps are not needed for it.
        /// </summary>
        public static bool IsSingleEventLevel(MeasurementMethod measurementMethod)
        {
            return measurementMethod == MeasurementMethod.FieldLong;
        }

        /// <summary>The short and surface methods excite with a loudspeaker at an angle of incidence.</summary>
        public static bool IsLoudspeaker(MeasurementMethod measurementMethod)
        {
            return measurementMethod == MeasurementMethod.LabShort || measurementMethod == MeasurementMethod.SurfaceMethod;
        }
    }
}
