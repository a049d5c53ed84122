using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using TordeZo.BuildingAcoustics.Core.Properties;

namespace TordeZo.BuildingAcoustics.Core
{
    /// <summary>
    /// Reads a text report of the meter, or the RT60 snapshot it sends over the serial port. The
    /// cells of a line are separated by tabs:
    /// <code>
    /// # Hardware Configuration
    /// Device Info:  XL2, SNo. A2A-12345-E0, FW3.01
    /// # Time
    /// Start:        2014-01-15, 10:20:30
    /// End:          2014-01-15, 10:20:40
    /// # RTA Results
    /// Band [Hz]     50     63     ...  5000
    /// LZeq          45.1   43.2   ...  -.-
    /// </code>
    /// Each row after a band row is one spectrum; its label is the measurement's Location. A
    /// section whose title holds "RT60" holds reverberation times (e.g. rows T20 and T30). The
    /// snapshot starts with "XL2RT60  FILENAME:" in place of a section title. The view model
    /// assigns the block from the file name.
    /// </summary>
    public class Parser
    {
        private const string ReportDateTimeFormat = "yyyy-MM-dd, HH:mm:ss";

        private readonly ImportLevel importLevel;

        public Parser(string fileName, Mapping mapping) : this(fileName, mapping, ImportLevel.Unknown)
        {
        }

        public Parser(string fileName, Mapping mapping, ImportLevel importLevel)
        {
            this.importLevel = importLevel;
        }

        public List<ParsedMeasurement> ParsedMeasurementList { get; } = new List<ParsedMeasurement>();

        public string DeviceSN { get; private set; }

        public Version FwVersion { get; private set; }

        /// <summary>Start as the licence holds it: "yyyy-MM-dd_HH:mm".</summary>
        public string Start { get; private set; }

        /// <summary>End as the licence holds it: "yyyy-MM-dd_HH:mm:ss.fff".</summary>
        public string End { get; private set; }

        /// <summary>A value of the meter; a text that is no number ("-.-", empty) gives NaN. The
        /// meter's "stopped" value -999 is returned as it is.</summary>
        public static double ParseValue(string s, IFormatProvider provider)
        {
            double value;
            return double.TryParse(s, NumberStyles.Float, provider, out value) ? value : double.NaN;
        }

        /// <summary>Throws ArgumentException when the text holds no band row with values.</summary>
        public void Parse(StreamReader reader)
        {
            var start = DateTime.MinValue;
            var end = DateTime.MaxValue;
            var isRt60 = false;
            double[] bands = null;

            string line;
            while ((line = reader.ReadLine()) != null)
            {
                var cells = line.Trim().Split('\t').Select(x => x.Trim()).ToArray();
                var label = cells[0];
                var value = cells.Length > 1 ? cells[1] : string.Empty;

                if (label.Length == 0)
                    continue;

                if (label.StartsWith("#") || label.StartsWith("XL2RT60"))
                {
                    isRt60 = label.Contains("RT60");
                    bands = null;
                }
                else if (label == "Device Info:")
                {
                    foreach (var item in value.Split(',').Select(x => x.Trim()))
                    {
                        if (item.StartsWith("SNo."))
                            DeviceSN = item.Substring(4).Trim();
                        else if (item.StartsWith("FW"))
                            FwVersion = new Version(item.Substring(2));
                    }
                }
                else if (label == "Start:")
                {
                    start = DateTime.ParseExact(value, ReportDateTimeFormat, CultureInfo.InvariantCulture);
                    // Formatted as src/Xl2Parser.cs formats the times of the data file.
                    Start = start.ToString("yyyy-MM-dd_HH:mm");
                }
                else if (label == "End:")
                {
                    end = DateTime.ParseExact(value, ReportDateTimeFormat, CultureInfo.InvariantCulture);
                    End = end.ToString("yyyy-MM-dd_HH:mm:ss.fff");
                }
                else if (label.StartsWith("Band"))
                {
                    bands = cells.Skip(1).Select(x => ParseValue(x, CultureInfo.InvariantCulture)).ToArray();
                }
                else if (bands != null)
                {
                    // Bands of the report outside 50 Hz to 5 kHz are dropped; missing ones are NaN.
                    var data = Const.Frequencies.Select(f => Array.IndexOf(bands, f) + 1)
                        .Select(i => i > 0 && i < cells.Length ? ParseValue(cells[i], CultureInfo.InvariantCulture) : double.NaN)
                        .ToArray();

                    var pm = new ParsedMeasurement(isRt60, DeviceSN, null, null, true, string.Empty, importLevel, start,
                        end, isRt60 ? label : string.Empty, " " + label) { Data = data };
                    if (data.All(double.IsNaN))
                        pm.Error = Resources.Error_Parser_NoData;
                    ParsedMeasurementList.Add(pm);
                }
            }

            if (ParsedMeasurementList.Count == 0)
                throw new ArgumentException(Resources.Error_Parser_NoReport);
        }
    }
}
