/*
 * Builds calculated airborne or impact projects in the same order the program does: New,
 * AddMeasurement, then Calculate. Each project is exported to an .xlsx file, and the single
 * worksheet is read back as a map from cell reference to cell text. The tests find rows by their
 * label in column B. They then compare the client cells, the frequency header, the 21 band values
 * and the rating and correction columns against what the view model computed. The export goes to a
 * temporary file that is deleted even when export or reading throws.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using TordeZo.BuildingAcoustics.Core;
using TordeZo.BuildingAcoustics.UI;
using Xunit;

namespace TordeZo.BuildingAcoustics.Tests
{
    public class ExportTests
    {
        /// <summary>A calculated project as the program builds it: New, measurements as parsed, Calculate.</summary>
        private static MainViewModel Project(StandardPart part, double receivingVolume, bool uncertainty)
        {
            var model = new MainViewModel();
            model.New(StandardFamily.BauSchG_DIN_4109, part, SoundSource.Everything, TestArrangement.Standard,
                MeasurementMethod.FieldLong, new ProjectSettings
                {
                    Mapping = Mapping.CreateDefault(), Positions = 2, Uncertainty = uncertainty,
                    ResultEnabledList = ResultEnabled.CreateDefault(StandardFamily.BauSchG_DIN_4109, part)
                });
            model.Client = "Client A";
            model.Object = "Flat 3";
            model.ReceivingRoomVolume = receivingVolume;
            model.AreaOfCommonPartition = 12;
            // Impact projects get a receiving-room level and a reverberation file, and airborne
            // ones add a source-room level first. Names starting with "T_" are flagged as RT60.
            // Their data rises from 0.4 s by 0.01 per band; L1 is a flat 95 dB, and L2 falls from
            // 70 dB by 0.77 per band, reaching 54.6 dB at band 20.
            foreach (var file in part == StandardPart.Impact ? new[] { "L2_1_a", "T_b" } : new[] { "L1_1_a", "L2_1_b", "T_c" })
                model.AddMeasurement(file, new ParsedMeasurement(file.StartsWith("T_"), "A2A-1", "M2230", "5011", true, "W4",
                    ImportLevel.Unknown, DateTime.Today, DateTime.Today, "T20", string.Empty)
                {
                    Data = Enumerable.Range(0, 21).Select(i => file.StartsWith("T_") ? 0.4 + i * 0.01 : file.StartsWith("L1") ? 95.0 : 70 - i * 0.77).ToArray()
                });
            // Calculate runs after all measurements are added. The tests read the Results, ratings
            // and corrections it produces.
            model.Calculate();
            return model;
        }

        /// <summary>Exports the project and reads the cells back by reference (e.g. "D8").</summary>
        private static Dictionary<string, string> Export(MainViewModel model)
        {
            // A new GUID in the name keeps each export in its own file inside the temp folder.
            var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xlsx");
            try
            {
                ExportToExcel.Export(file, "v1", model);
                // The file is opened read-only. Single requires exactly one worksheet, and
                // ToDictionary would throw if two cells shared a reference.
                using (var document = SpreadsheetDocument.Open(file, false))
                    return document.WorkbookPart.WorksheetParts.Single().Worksheet.Descendants<Cell>()
                        .ToDictionary(c => c.CellReference.Value, c => c.CellValue.Text);
            }
            finally
            {
                File.Delete(file);
            }
        }

        private static int RowOf(Dictionary<string, string> cells, string columnBText)
        {
            // Takes the only column-B cell with the given text and returns its row. For example,
            // the key "B12" gives 12 through Substring(1). Single throws if the label is missing
            // or appears twice.
            return int.Parse(cells.Single(c => c.Key.StartsWith("B") && c.Value == columnBText).Key.Substring(1));
        }

        [Theory]
        [InlineData(StandardPart.Airborne)]
        [InlineData(StandardPart.Impact)]
        public void ExportWritesHeaderBandsAndRatingOfTheResult(StandardPart part)
        {
            var model = Project(part, 50, false);
            // The project must produce exactly one result for this lookup to succeed.
            var result = model.Results.Single();
            var selection = model.ResultsSelection;

            var cells = Export(model);

            Assert.Equal("Client:", cells["A1"]);
            Assert.Equal("Client A", cells["D1"]);
            Assert.Equal("Flat 3", cells["D2"]);
            var header = RowOf(cells, "Frequency [Hz]");
            // The 21 band columns start at D: 'D' + 20 is 'X', so the frequencies fill D to X of
            // the header row.
            Assert.Equal(Const.Frequencies, Enumerable.Range(0, 21).Select(i => double.Parse(cells[(char)('D' + i) + header.ToString()], CultureInfo.InvariantCulture)));
            var row = RowOf(cells, result.Name).ToString();
            for (var i = 0; i < 21; i++)
                Assert.Equal(result.Data[i], double.Parse(cells[(char)('D' + i) + row], CultureInfo.InvariantCulture), 1);
            // The rating number is taken from the displayed text, between "= " and the next space,
            // and must match column Z. The second rating goes in AA.
            Assert.Equal(Regex.Match(model.RatingValue, "= (-?[0-9]+) ").Groups[1].Value, cells["Z" + row]);
            Assert.Equal(Regex.Match(model.SecondRatingValue, "= (-?[0-9]+) ").Groups[1].Value, cells["AA" + row]);
            Assert.Equal(model.RatingCorrections[1].Value, double.Parse(cells["AF" + row], CultureInfo.InvariantCulture));
            // Column AF holds the second rating correction, headed with "C" followed by its
            // subscript.
            Assert.Equal("C" + model.RatingCorrections[1].Subscript, cells["AF" + header]);
            // Exporting must leave the same result object selected.
            Assert.Same(selection, model.ResultsSelection);
        }

        [Theory]
        [InlineData(50, "Uncertainty", "0.9")]
        [InlineData(20, "Rating R'w", null)] // small room: no uncertainty; the second rating takes its column
        public void UncertaintyColumnIsLeftOutForASmallRoom(double receivingVolume, string headerText, string value)
        {
            // Uncertainty is switched on for both cases, so only the receiving-room volume decides
            // whether column AA holds the uncertainty or the second rating.
            var model = Project(StandardPart.Airborne, receivingVolume, true);

            var cells = Export(model);

            var header = RowOf(cells, "Frequency [Hz]");
            var row = RowOf(cells, model.Results.Single().Name);
            Assert.Equal(headerText, cells["AA" + header]);
            // A null value means the expected cell is the second rating number, parsed from
            // SecondRatingValue the same way as in the header test.
            Assert.Equal(value ?? Regex.Match(model.SecondRatingValue, "= (-?[0-9]+) ").Groups[1].Value, cells["AA" + row]);
        }
    }
}
