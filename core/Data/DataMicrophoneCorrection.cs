namespace TordeZo.BuildingAcoustics.Core.Data
{
    /// <summary>
    /// Stored correction of one microphone: type, serial number (decimal, or null) and the
    /// correction of the 21 one-third-octave bands 50 Hz to 5 kHz in dB.
    /// </summary>
    public class DataMicrophoneCorrection
    {
        public string Type { get; set; }

        public string SerialNumber { get; set; }

        public double[] Data { get; set; }
    }
}
