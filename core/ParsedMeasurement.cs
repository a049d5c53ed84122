using System;

namespace TordeZo.BuildingAcoustics.Core
{
    /// <summary>
    /// One spectrum read from a meter file or a remote measurement, with its header. A result
    /// holding only Error reports a failure.
    /// </summary>
    public class ParsedMeasurement
    {
        public ParsedMeasurement(string error)
        {
            Error = error;
        }

        public ParsedMeasurement(bool isRt60, string deviceSN, string micType, string micSN, bool is1ThirdOctave,
            string setting, ImportLevel level, DateTime start, DateTime end, string rt60Method, string location)
        {
            IsRt60 = isRt60;
            DeviceSN = deviceSN;
            MicType = micType;
            MicSN = micSN;
            Is1ThirdOctave = is1ThirdOctave;
            Setting = setting;
            Level = level;
            StartDateTime = start;
            EndDateTime = end;
            Rt60Method = rt60Method;
            Location = location;
        }

        /// <summary>Null when the measurement is valid.</summary>
        public string Error { get; set; }

        /// <summary>Band values (NaN = no value); null when there is no data.</summary>
        public double[] Data { get; set; }

        public string DeviceSN { get; set; }
        public string MicType { get; set; }
        public string MicSN { get; set; }
        public bool IsRt60 { get; set; }
        public bool Is1ThirdOctave { get; set; }

        /// <summary>"W4"/"W5" for levels, the input range for reverberation times.</summary>
        public string Setting { get; set; }

        public ImportLevel Level { get; set; }
        public DateTime StartDateTime { get; set; }
        public DateTime EndDateTime { get; set; }
        public string Rt60Method { get; set; }
        public string Location { get; set; }

        /// <summary>A copy of the header without the data.</summary>
        public ParsedMeasurement CloneHeader()
        {
            return new ParsedMeasurement(IsRt60, DeviceSN, MicType, MicSN, Is1ThirdOctave, Setting, Level,
                StartDateTime, EndDateTime, Rt60Method, Location) { Error = Error };
        }
    }
}
