/*
 * Feeds hand-built text reports through Parser and checks the header fields, band values and error
 * messages it extracts. The parsed measurements are then added to a MainViewModel the way the
 * import adds them. Row writes one tab-separated line of 23 values to match the 40 Hz to 6.3 kHz
 * Bands header, and the parser keeps 21 of them. The last test wraps a licence chunk inside a
 * general chunk, Base64-encodes it, and checks that reading it returns null.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using TordeZo.BuildingAcoustics.Core;
using Xunit;

namespace TordeZo.BuildingAcoustics.Tests
{
    public class ParserTests
    {
        /// <summary>
        /// The parser receives this name, and it is also the prefix of each measurement's name when
        /// the measurement is added to the model.
        /// </summary>
        private const string FileName = "B_0001_l.txt";

        private const string Bands = "Band [Hz]\t40\t50\t63\t80\t100\t125\t160\t200\t250\t315\t400\t500\t630\t800\t1000\t1250\t1600\t2000\t2500\t3150\t4000\t5000\t6300";

        private static Parser Parse(string text)
        {
            // Uses the default mapping and the Normal import level. Each parsed measurement
            // reports that level back.
            var parser = new Parser(FileName, Mapping.CreateDefault(), ImportLevel.Normal);
            using (var reader = new StreamReader(new MemoryStream(Encoding.ASCII.GetBytes(text))))
            {
                parser.Parse(reader);
            }
            return parser;
        }

        private static string Row(string label, Func<int, string> value)
        {
            // value receives the band index 0 to 22. Index 0 is the 40 Hz column, which is
            // dropped, so value(1) becomes Data[0] and value(21), at 5 kHz, becomes Data[20].
            return label + "\t" + string.Join("\t", Enumerable.Range(0, 23).Select(value)) + "\n";
        }

        [Fact]
        public void ReportIsParsedAndAdded()
        {
            // Sections begin with "#" lines: the device line supplies the serial and firmware, and
            // the time lines supply start and end. The T20 row has "-.-" at band index 3 (80 Hz)
            // and elsewhere "0.4" followed by the last digit of the index.
            var parser = Parse("XL2 Sound Level Meter\n# Hardware Configuration\n\tDevice Info:\tXL2, SNo. A2A-12345-E0, FW3.01\n" +
                               "# Time\n\tStart:\t2014-01-15, 10:20:30\n\tEnd:\t2014-01-15, 10:20:40\n" +
                               "# RTA Results\n\t" + Bands + "\n" + Row("LZeq", i => (40 + i) + ".5") +
                               "# RT60 Results\n" + Bands + "\n" + Row("T20", i => i == 3 ? "-.-" : "0.4" + i % 10));

            Assert.Equal("A2A-12345-E0", parser.DeviceSN);
            Assert.Equal(new Version(3, 1), parser.FwVersion);
            // Start is compared to the minute, while End is compared with seconds and
            // milliseconds.
            Assert.Equal(new DateTime(2014, 1, 15, 10, 20, 30).ToString("yyyy-MM-dd_HH:mm"), parser.Start);
            Assert.Equal(new DateTime(2014, 1, 15, 10, 20, 40).ToString("yyyy-MM-dd_HH:mm:ss.fff"), parser.End);

            var level = parser.ParsedMeasurementList[0];
            // Location is the row label with a leading space, so FileName + Location gives
            // "B_0001_l.txt LZeq".
            Assert.Equal(" LZeq", level.Location);
            Assert.False(level.IsRt60);
            Assert.Equal(21, level.Data.Length);
            Assert.Equal(41.5, level.Data[0]);   // 50 Hz; the 40 Hz column is dropped
            Assert.Equal(61.5, level.Data[20]);  // 5 kHz
            Assert.Equal(ImportLevel.Normal, level.Level);
            Assert.Equal("A2A-12345-E0", level.DeviceSN);
            Assert.Null(level.Error);

            var rt60 = parser.ParsedMeasurementList[1];
            Assert.True(rt60.IsRt60);
            // Band index 1 gives 0.41 at 50 Hz. Data[2] is 80 Hz, where "-.-" becomes NaN.
            Assert.Equal(0.41, rt60.Data[0]);
            Assert.True(double.IsNaN(rt60.Data[2]));

            // Added as the import adds them once the licence is checked.
            var model = new MainViewModel();
            foreach (var pm in parser.ParsedMeasurementList)
                model.AddMeasurement(FileName + pm.Location, pm);
            Assert.Equal(new[] { "B_0001_l.txt LZeq", "B_0001_l.txt T20" }, model.Measurements.Select(x => x.Filename));
            // New was never called on this model, and both measurements land in the NoiseDevice
            // group.
            Assert.All(model.Measurements, x => Assert.Equal(Group.NoiseDevice, x.Block.Group));
            Assert.Equal(61.5, model.Measurements[0].Data[20]);
        }

        [Fact]
        public void Rt60SnapshotGivesTValues()
        {
            // The snapshot header line alone makes the bare band table count as RT60 data. Here
            // value(1), "1.1", becomes Data[0].
            var parser = Parse("XL2RT60  FILENAME: RT0001\n" + Bands + "\n" + Row("T20", i => "1." + i));

            Assert.True(parser.ParsedMeasurementList[0].IsRt60);
            Assert.Equal(1.1, parser.ParsedMeasurementList[0].Data[0]);
        }

        [Fact]
        public void TextWithoutValuesIsNoReport()
        {
            // A Time section with no band table is rejected with the no-report message rather than
            // producing an empty measurement.
            var ex = Assert.Throws<ArgumentException>(() => Parse("Hello\n# Time\n\tStart:\t2014-01-15, 10:20:30\n"));
            Assert.Equal(Core.Properties.Resources.Error_Parser_NoReport, ex.Message);
        }

        [Fact]
        public void AllValuesMissingIsNoData()
        {
            // A table where every value is "-.-" still gives one measurement, with all-NaN data
            // and the no-data message in Error rather than an exception.
            var measurement = Parse("# RTA Results\n" + Bands + "\n" + Row("LZeq", i => "-.-")).ParsedMeasurementList.Single();

            Assert.True(measurement.Data.All(double.IsNaN));
            Assert.Equal(Core.Properties.Resources.Error_Parser_NoData, measurement.Error);
        }

        [Fact]
        public void EmbeddedLicenceWithoutKeyIsRefused()
        {
            // A data file whose general chunk embeds a licence chunk: without the key resources
            // the licence can't be read, so the import goes on to the online check (which refuses).
            var chunk = new byte[4 + 32];
            chunk[0] = 1;
            // The layout is: general-chunk magic, its length, licence magic, its length, then the
            // 36 bytes. The outer length, 8 + chunk.Length, covers the inner magic and length
            // field together with the payload.
            var file = Encoding.ASCII.GetBytes(Controller.Magics.GeneralChunk).Concat(BitConverter.GetBytes(8 + chunk.Length))
                .Concat(Encoding.ASCII.GetBytes(Controller.Magics.LicenseFile)).Concat(BitConverter.GetBytes(chunk.Length)).Concat(chunk).ToArray();
            // The whole byte file is Base64-encoded first, so ReadLicenseFileBinary reads Base64
            // text. It must return null for this input.
            using (var reader = new BinaryReader(new MemoryStream(Encoding.ASCII.GetBytes(Convert.ToBase64String(file)))))
                Assert.Null(LicenseHelper.ReadLicenseFileBinary(reader));
        }
    }
}
