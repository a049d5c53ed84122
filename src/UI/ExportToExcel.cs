using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using TordeZo.BuildingAcoustics.Core;
using TordeZo.BuildingAcoustics.Properties;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace TordeZo.BuildingAcoustics.UI
{
    public static class ExportToExcel
    {
        /// <summary>
        /// Write the given rows into a new workbook with a single sheet.
        /// </summary>
        /// <param name="e"></param>
        /// <param name="m"></param>
        /// <param name="rows"></param>
        public static void Export(string e, string m, List<Row> rows)
        {
            SpreadsheetDocument ssd = SpreadsheetDocument.Create(e, SpreadsheetDocumentType.Workbook);
            WorkbookPart workbookpart = ssd.AddWorkbookPart();
            workbookpart.Workbook = new Workbook();
            WorksheetPart worksheetPart = workbookpart.AddNewPart<WorksheetPart>();
            worksheetPart.Worksheet = new Worksheet(new SheetData());

            // Add Sheets to the Workbook.
            var sheets = ssd.WorkbookPart.Workbook.AppendChild(new Sheets());

            // Append a new worksheet and associate it with the workbook.
            Sheet sheet = new Sheet()
            {
                Id = ssd.WorkbookPart.GetIdOfPart(worksheetPart),
                SheetId = 1,
                Name = m
            };

            var data = worksheetPart.Worksheet.GetFirstChild<SheetData>();
            foreach (var values in rows)
                data.AppendChild(values);

            sheets.AppendChild(sheet);

            workbookpart.Workbook.Save();

            ssd.Close();
        }

        /// <summary>
        /// Give information about the client 
        /// Copy all measurements 
        /// Copy calculation result
        /// </summary>
        /// <param name="e"></param>
        /// <param name="m"></param>
        /// <param name="o"></param>
        public static void Export(string e, string m, MainViewModel o)
        { 
            // if no value is added first name somewhat below and not at the very left
            var rows = new List<Row>(); uint variableForCleaner = 1;
            var row = new Row { RowIndex = (uint)rows.Count + variableForCleaner }; // new empty line before first values
            
            // write information about the client
            row.AppendChild(Clean(Core.Properties.Resources.Header_Client), 1, CellValues.String);
            row.AppendChild(o.Client, 4, CellValues.String);
            rows.Add(row);

            row = new Row { RowIndex = (uint)rows.Count + variableForCleaner };
            row.AppendChild(Clean(Core.Properties.Resources.Header_Object), 1, CellValues.String);
            row.AppendChild(o.Object, 4, CellValues.String);
            rows.Add(row);

            row = new Row { RowIndex = (uint)rows.Count + variableForCleaner };
            row.AppendChild(Clean(Core.Properties.Resources.Header_Description), 1, CellValues.String);
            row.AppendChild(o.Description, 4, CellValues.String);
            rows.Add(row);
            
            // information about the used sizes and geometries
            if (o.StandardPart == StandardPart.Airborne || o.StandardPart == StandardPart.Facade)
            {
                row = new Row { RowIndex = (uint)rows.Count + variableForCleaner };
                row.AppendChild(Clean(Core.Properties.Resources.Header_AreaOfCommonPartition), 1, CellValues.String);
                row.AppendChild(o.AreaOfCommonPartition.ToString(Const.Decimal1Digits, CultureInfo.InvariantCulture), 4, CellValues.Number);
                row.AppendChild(o.AreaUnit, 5, CellValues.String);
                rows.Add(row);
            }
            if (o.StandardPart == StandardPart.Airborne)
            {
                row = new Row { RowIndex = (uint)rows.Count + variableForCleaner };
                row.AppendChild(Clean(Core.Properties.Resources.Header_SourceRoomVolume), 1, CellValues.String);
                row.AppendChild(o.SourceRoomVolume.ToString(Const.Decimal1Digits, CultureInfo.InvariantCulture), 4, CellValues.Number);
                row.AppendChild(o.VolumeUnit, 5, CellValues.String);
                rows.Add(row);
            }

            row = new Row { RowIndex = (uint)rows.Count + variableForCleaner };
            row.AppendChild(Clean(Core.Properties.Resources.Header_ReceivingRoomVolume), 1, CellValues.String);
            row.AppendChild(o.ReceivingRoomVolume.ToString(Const.Decimal1Digits, CultureInfo.InvariantCulture), 4, CellValues.Number);
            row.AppendChild(o.VolumeUnit, 5, CellValues.String);
            rows.Add(row);

            if ((o.StandardFamily == StandardFamily.EN_ISO_ASTM_16283 && o.StandardPart == StandardPart.Facade) || (o.StandardFamily == StandardFamily.EN_ISO_17497_1 && o.StandardPart == StandardPart.Facade && MeasurementMethods.IsLoudspeaker(o.MeasurementMethod)))
            {
                row = new Row { RowIndex = (uint)rows.Count + variableForCleaner };
                row.AppendChild(Clean(Core.Properties.Resources.Header_AngleOfIncidence), 1, CellValues.String);
                row.AppendChild(o.AngleOfIncidence.ToString(Const.Decimal0Digits, CultureInfo.InvariantCulture), 4, CellValues.Number);
                row.AppendChild(Const.Degree, 5, CellValues.String);
                rows.Add(row);
            }

            variableForCleaner++; // empty row before the header line

            // header line with names for frequency bands
            row = new Row { RowIndex = (uint)rows.Count + variableForCleaner };
            row.AppendChild(Clean(Core.Properties.Resources.Text_Frequency), 2, CellValues.String);
            row.AppendChild(@".", 3, CellValues.String);
            uint colIndex = 4;
            for (int i = 0; i < o.MaxFrequencyIndex; i++)
            {
                row.AppendChild(Const.Frequencies[i].ToString(Const.Integer, CultureInfo.InvariantCulture), colIndex++, CellValues.Number);
            }
            
            colIndex++;
            var ratingColumnStart = colIndex + 5;
            row.AppendChild(string.Format(Const.PatternRatingHeader, Resources.Text_Rating, o.ImportLevel == ImportLevel.Normal ? Const.In_ : Const.Out_), colIndex++, CellValues.String);
            if (o.Settings.Uncertainty && !((o.StandardPart == StandardPart.Airborne || o.StandardPart == StandardPart.Facade) && o.ReceivingRoomVolume < 24.5))
                row.AppendChild(Clean(Properties.Resources.Text_Uncertainty), colIndex++, CellValues.String);
            if (o.StandardFamily == StandardFamily.BauSchG_DIN_4109 || o.StandardFamily == StandardFamily.EN_ISO_ASTM_16283)
            {
                var isoPart = Resources.Text_Rating + (o.StandardPart == StandardPart.Airborne ? Const.SoundReductionIndex : o.StandardPart == StandardPart.Impact ? Const.SoundInsulationIndexGeneral : Const.SoundInsulationIndex);
                row.AppendChild(isoPart, colIndex++, CellValues.String);
                if (o.StandardFamily == StandardFamily.EN_ISO_ASTM_16283 && o.StandardPart == StandardPart.Airborne)
                    row.AppendChild(Resources.Text_Rating + Const.SoundInsulationIndexGeneral, colIndex++, CellValues.String);
            }
            if (o.StandardFamily == StandardFamily.EN16042)
            {
                var enPart = Resources.Text_Rating + Const.SoundReductionImpactIndex;
                row.AppendChild(enPart, colIndex++, CellValues.String);
                if (o.StandardPart == StandardPart.Airborne || o.StandardPart == StandardPart.Facade)
                    row.AppendChild(Resources.Text_Rating + Const.SoundReductionImpactIndex0, colIndex++, CellValues.String);
            }
            if (o.StandardFamily == StandardFamily.EN12354 && o.StandardPart == StandardPart.Impact && o.SoundSource == SoundSource.Airborne)
                row.AppendChild(Resources.Text_Rating + Const.FacadeSoundInstullationIndex, colIndex++, CellValues.String);
            colIndex = ratingColumnStart;
            foreach (var correction in o.RatingCorrections)
                row.AppendChild(correction.Text + correction.Subscript, colIndex++, CellValues.String);

            rows.Add(row);

            variableForCleaner++;
            
            // frequency bands of all values to write
            foreach (var item in o.Calculations) // only calculations; individual measurement is a child!
            {
                if (item.Data != null) // empty calculations no evaluation
                {
                    AppendRow(item, rows, variableForCleaner, o);
                    foreach (var child in item.Children.Where(x => x.IsEnabled))
                        AppendRow(child, rows, variableForCleaner, o);
                    variableForCleaner++; // like the empty rows before the beginning
                }
            } // writing measurements finished

            variableForCleaner++; // empty row before the results

            var r0 = o.ResultsSelection; // save
            foreach (var result in o.Results)
            {
                o.ResultsSelection = result; // setting "current" to result value
                AppendRow(result, rows, variableForCleaner, o);
            }
            
            o.ResultsSelection = r0;
            
            Export(e, m, rows);
        }



        /// <summary>
        /// Extensions helps to add some content in a new cell.
        /// From http://openxmldeveloper.org/discussions/development_tools/f/17/p/6953/24412.aspx#24412 
        /// and Large Amounts of data in Excel-File - much faster line by line generation.docx
        /// </summary>
        /// <param name="r"></param>
        /// <param name="v"></param>
        /// <param name="i"></param>
        /// <param name="t"></param>
        public static void AppendChild(this Row r, string v, uint i, CellValues t)
        {
            string columnName;
            if (i <= 26)
                columnName = ((char)(64 + i)).ToString();
            else
            {
                var s = i % 26;
                var m = i / 26;
                if (s == 0)
                {
                    s = 26;
                    m--;
                }
                columnName = ((char)(64 + m)).ToString() + (char)(64 + s);
            }
            
            r.AppendChild(new Cell
            {
                CellValue = new CellValue(v),
                CellReference = columnName + r.RowIndex,
                DataType = t
            });
        }

        /// <summary>
        /// remove forbidden characters (x02) so that Excel is able to open the file
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        private static string Clean(string s) { return s.Replace(@".", string.Empty); }

        /// <summary>
        /// write all frequency values in a new row; and a result values too
        /// </summary>
        /// <param name="m"></param>
        /// <param name="rows"></param>
        /// <param name="r"></param>
        /// <param name="v"></param>
        private static void AppendRow(Measurement m, List<Row> rows, uint r, MainViewModel v)
        {
            var row = new Row { RowIndex = (uint)rows.Count + r }; // #431
            
            string blockName = m.IsResult ? string.Empty : m.BlockName; // otherwise there are sometimes names which dont fit the used standard
            uint c = 1;
            row.AppendChild(blockName, c++, CellValues.String);
            
            var title = Const.SubstitutePlaceholder(m.Name, v.MeasurementMethod, v.AngleOfIncidence); // #18265 the coupling dependent name of reference sample
            row.AppendChild(title, c++, CellValues.String);
            
            row.AppendChild(Core.Groups.Unit(m.Block.Group), c++, CellValues.String);

            var groupRounding = Core.Groups.Rounding(m.Block.Group);
            var groupFormat = Core.Groups.Format(m.Block.Group); // #18066 #18046 #17508 convert to strings which Excel can understand as floatiung point numbers
            
            for (int f = 0; f < v.MaxFrequencyIndex; f++)
                AppendRow(row, m.Data[f], Partition.Round(m.Data[f], groupRounding).ToString(groupFormat, CultureInfo.InvariantCulture), c++);

            if (m.IsResult) // calculations always marked as Result 
            {
                c++;
                var ratingValueColumn = c + 5;

                if (m.Block.Group == Core.Group.yBGroup) c++;

                if (!string.IsNullOrEmpty(v.RatingValue))
                {
                    var idx = v.RatingValue.IndexOf('=') + 2;
                    var len = v.RatingValue.IndexOf(' ', idx) - idx;
                    var s = v.RatingValue.Substring(idx, len); // the rating number 
                    row.AppendChild(s, c, CellValues.Number);
                }

                c++;
                
                if (v.Settings.Uncertainty && !((v.StandardPart == StandardPart.Airborne || v.StandardPart == StandardPart.Facade) && v.ReceivingRoomVolume < 24.5))
                    AppendRow(row, Standards.ToUncertaintyCorrectionValue(v.StandardFamily, v.StandardPart), c++);

                if (!string.IsNullOrEmpty(v.SecondRatingValue))
                {
                    var es = v.SecondRatingValue.Split('\n'); // there are two ratings in one text block separated by a new line 
                    
                    foreach (string t in es)
                    {
                        var idx = t.IndexOf('=') + 2;
                        var len = t.LastIndexOf(' ') - idx;
                        var s = t.Substring(idx, len); // the rating number 
                        row.AppendChild(s, c++, CellValues.Number);
                    }
                }

                c = ratingValueColumn;
                foreach (var correction in v.RatingCorrections)
                    AppendRow(row, correction.Value, c++);
            }
            rows.Add(row);
        }

        private static void AppendRow(Row r, double d, uint i) => AppendRow(r, d, d.ToString(CultureInfo.InvariantCulture), i);
        private static void AppendRow(Row r, double d, string s, uint i)
        {
            if (double.IsNaN(d))
            {
                r.AppendChild(Const.NaNString, i, CellValues.String);
                return;
            }

            r.AppendChild(s, i, CellValues.Number);
        }
    }
}
