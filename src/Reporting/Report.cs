/*
 * Lays out a WPF FixedDocument report of measurement results. GenerateDocument switches the view
 * model's ResultsSelection to each entry of model.Results in turn and calls GeneratePage, which
 * starts a new page and places a header, a description with room data, a frequency table, the
 * results chart, a rating block and a signature footer. All placement shares one vertical cursor,
 * _dataY, and one current page, _page. AddTextBlock, AddRowTables and AddGraphicalResults each put
 * an element at the cursor, advance the cursor by the element's height, and move the element to a
 * fresh page when it reaches the usable bottom. Table rows too wide for the page carry their
 * remaining cells onto the following page at the same height, and AddPage adds each page to the
 * document only once. GenerateDocument has to run before GeneratePage, because GeneratePage reads
 * the document's page size and the margins that GenerateDocument stores.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using TordeZo.BuildingAcoustics.Core;
using TordeZo.BuildingAcoustics.Core.Properties;
using TordeZo.BuildingAcoustics.UI;
using Resources = TordeZo.BuildingAcoustics.Core.Properties.Resources;

namespace TordeZo.BuildingAcoustics.Reporting
{
    /// <summary>
    /// Keeps all layout state in instance fields that every helper reads and changes, so one
    /// instance can build only one document at a time.
    /// </summary>
    public class Report
    {
        /// <summary>
        /// Both content fields are the page size minus the side margins. GeneratePage(model) sets
        /// them before it calls GetNewPage, which sizes each page's frame rectangle from them.
        /// </summary>
        private double _contentHeight;
        private double _contentWidth;
        /// <summary>
        /// Vertical cursor, measured from the top page margin. Text blocks and grids set
        /// FixedPage.Top to this value and carry the top margin in their own Margin, while
        /// rectangles add _pageSideMargins.Top explicitly. GetNewPage resets it to 0.
        /// </summary>
        private double _dataY;
        private FixedDocument _document;

        /// <summary>
        /// GenerateDocument resets both counters and GetNewPage increments them.
        /// </summary>
        private int _pageCount;
        private int _pageNumber;
        /// <summary>
        /// Given as the Margin of nearly every placed element, so FixedPage.Left and FixedPage.Top
        /// positions are relative to the content frame.
        /// </summary>
        private Thickness _pageSideMargins;
        /// <summary>
        /// The page currently being filled. AddRowTables and the overflow checks swap it for a
        /// later or a new page.
        /// </summary>
        private FixedPage _page;

        /// <summary>
        /// Shared instance used both to turn math-style label templates into inlines and to look up
        /// localized format strings.
        /// </summary>
        private static readonly MathTextConverter MathTextConverter = new MathTextConverter();

        /// <summary>
        /// Width of each narrow table column when a reference column is shown: three columns of 72
        /// give 216, the same total as two columns of 108.
        /// </summary>
        public static GridLength DataTableSmallGridLength { get; } = new GridLength(72);

        /// <summary>
        /// The right pad of 25 equals the rightFlagMargin that GeneratePage uses with the 72-wide
        /// columns; the big pad's 43 matches the 108-wide columns.
        /// </summary>
        public static Thickness DataTableSmallRightPad { get; } = new Thickness(2, 2, 25, 2);

        public static GridLength DataTableBigGridLength { get; } = new GridLength(108);

        public static Thickness DataTableBigRightPad { get; } = new Thickness(2, 2, 43, 2);

        /// <summary>
        /// Unbounded size, so Measure returns the natural size of the content.
        /// </summary>
        private static readonly Size MaxMeasureSize = new Size(double.PositiveInfinity, double.PositiveInfinity);

        private static readonly DoubleNoDecimalValueConverter DecimalValueConverter = new DoubleNoDecimalValueConverter();

        /// <summary>
        /// Builds a new FixedDocument on every call and lays out one report section for each entry
        /// in model.Results.
        /// </summary>
        public FixedDocument GenerateDocument(Size pageSize, Thickness pageSideMargins, MainViewModel model)
        {
            _document = new FixedDocument();

            _pageCount = 0;
            _pageNumber = 0;
            // Set on the paginator because GeneratePage and GetNewPage read the page size back
            // from it.
            _document.DocumentPaginator.PageSize = pageSize;
            _pageSideMargins = pageSideMargins;

            // The first ImageAnnotation is taken off the results chart while the pages are
            // rendered, so it does not appear in any rendered chart. It is added back afterwards,
            // and Add places it at the end of the annotation collection.
            var boundaryAnnotation = model.ResultsChart.Annotations.FirstOrDefault(x => x is OxyPlot.Annotations.ImageAnnotation);

            if (boundaryAnnotation != null)
            {
                model.ResultsChart.Annotations.Remove(boundaryAnnotation);
            }

            var currentResult = model.ResultsSelection;

            foreach (var resultsSelection in model.Results)
            {
                model.ResultsSelection = resultsSelection;

                GeneratePage(model);
            }

            model.ResultsSelection = currentResult;

            if (boundaryAnnotation != null)
            {
                model.ResultsChart.Annotations.Add(boundaryAnnotation);
            }

            return _document;
        }

        /// <summary>
        /// Lays out one report section. It always starts a new page, and it commits that page, plus
        /// any overflow pages, through the AddPage call at its end.
        /// </summary>
        public void GeneratePage(MainViewModel model)
        {
            _contentWidth = _document.DocumentPaginator.PageSize.Width - _pageSideMargins.Left - _pageSideMargins.Right;
            _contentHeight = _document.DocumentPaginator.PageSize.Height - _pageSideMargins.Top - _pageSideMargins.Bottom;
            // Leaves 3 units on each side, the same inset that grids and text blocks get from
            // Margin.Left + 3 and Margin.Right + 3.
            var pageContentWidth = _contentWidth - 6;
            _page = GetNewPage(_document.DocumentPaginator);
            // A direct cast, so the selected result must be a Measurement or this throws.
            var block = ((Measurement) model.ResultsSelection).Block;
            var standardFamily = model.StandardFamily;
            var standardPart = model.StandardPart;
            var soundSource = model.SoundSource;
            var measurementMethod = model.MeasurementMethod;

            if (model.Settings.ShowAppendix)
            {
                // Moving the cursor up by 17 places the appendix text above the top of the content
                // frame; the text then advances the cursor, and 5 more units add a gap.
                _dataY -= 17;
                AddTextBlock(model.Appendix, FontWeights.Normal, 12, true, TextAlignment.Right);
                _dataY += 5;
            }

            // A logo from the settings takes precedence over the default; if both are null, no
            // logo is drawn.
            var logo = model.Settings.Logo ??
                       UI.Utilities.GetDefaultLogo();

            if (logo != null)
            {
                var width = _contentWidth - 2;
                var bitmapImageLogo = UI.Utilities.ToBitmapImage(logo, width);

                var imageLogo = new Image
                {
                    Source = bitmapImageLogo,
                    Margin = _pageSideMargins,
                    Width = width,
                    Height = Math.Min(_contentHeight - 2, bitmapImageLogo.Height),
                    HorizontalAlignment = HorizontalAlignment.Right,
                    VerticalAlignment = VerticalAlignment.Top
                };

                // The logo sits 1 unit inside the frame and never moves _dataY, so the title below
                // is placed without regard to the logo's height.
                FixedPage.SetTop(imageLogo, 1);
                FixedPage.SetLeft(imageLogo, 1);

                _page.Children.Add(imageLogo);
            }

            _dataY += 2;

            var title = string.Format(
                Standards.ReportTitleFormat(standardFamily, standardPart, soundSource),
                Groups.ResultsTitles[block.Group],
                Standards.GetStandard(standardFamily, standardPart, false));

            // center = true makes the text block span the full content width minus 6, so the
            // chosen alignment applies across the whole page.
            AddTextBlock(title, FontWeights.Bold, 12, true, model.Settings.AlignTitleToTheLeft
                ? TextAlignment.Left
                : TextAlignment.Center);

            _dataY += 2;

            // The box runs from the top margin with a height of the current _dataY, so it encloses
            // everything drawn so far on the page.
            var rectangle = GetRectangle(_pageSideMargins.Top, _pageSideMargins.Left, _contentWidth, _dataY);

            _page.Children.Add(rectangle);

            _dataY += 5;

            // The client value takes what is left after 80 + 82 + 82 and another 22. For
            // pageContentWidth 700 it is 700 − 266 = 434, and the row totals 678.
            var headerList = new List<DataTableRow>()
            {
                CreateColumn(Resources.Header_Client, 80),
                CreateValueColumn(model.Client, pageContentWidth - 80 - 164 - 22),
                CreateColumn(Resources.Header_DateOfTest, 82),
                CreateValueColumn(model.DateOfTest.ToShortDateString(), 82, TextAlignment.Right)
            };

            AddRowTables(headerList);

            // The object row, about 22 high, is reserved only when there is object text; 5 more
            // units of gap give dataOffset.
            var objectOffset = string.IsNullOrEmpty(model.Object) ? 0 : 22;
            var dataOffset = objectOffset + 5;
            // rowCount counts the fixed-height rows drawn under the description (equipment, common
            // partition, source volume, receiving volume, angle). Their height is subtracted when
            // the description's font size is chosen.
            var rowCount = 0;

            var showEquipment = !model.Settings.HideEquipment && model.GetEquipment() != null;

            if (showEquipment)
            {
                rowCount++;
            }

            // && binds tighter than ||, so the row shows when (volume < 24.5 and corner
            // measurement is supported) or when the hide setting is off.
            var showSourceVolume = model.SourceRoomVolume < 24.5 &&
                                   Standards.SupportsCorner(standardFamily, standardPart, soundSource, measurementMethod) ||
                                   !model.Settings.HideSourceRoomVolume;

            // The area row shows if any enabled result belongs to either apparent sound reduction
            // index group, or if the hide setting is off.
            var showCommonPartition = model.Settings.ResultEnabledList.Any(x =>
                                          x.Group == Group.ApparentSoundReductionIndex && x.IsEnabled ||
                                          x.Group == Group.ApparentSoundReductionIndexOctave && x.IsEnabled) ||
                                      !model.Settings.HideAreaOfCommonPartition;

            if ((standardPart == StandardPart.Airborne || standardPart == StandardPart.Facade) && showCommonPartition)
            {
                rowCount++;
            }

            if (standardPart == StandardPart.Airborne && showSourceVolume)
            {
                rowCount++;
            }

            // The receiving room volume row is drawn for every measurement, so it is counted
            // unconditionally.
            rowCount++;

            if ((standardFamily == StandardFamily.EN_ISO_ASTM_16283 && standardPart == StandardPart.Facade) ||
                (standardFamily == StandardFamily.EN_ISO_17497_1 && standardPart == StandardPart.Facade &&
                 MeasurementMethods.IsLoudspeaker(measurementMethod)))
            {
                rowCount++;
            }

            // Each note line costs 17: a 22-high row in AddRowTables less the 5 the note loop
            // takes back. The extra 10 matches the gap added before the notes.
            var referenceHeight = string.IsNullOrEmpty(model.DataTableNote)
                ? 0
                : 10 + model.DataTableNote.Split('\n').Length * 17.0;

            // 51 is reserved for the table header and 19 for each data row, because AddRowTables
            // makes a header-styled 12 pt cell 10 + 12 − 3 = 19 high. For example, 21 rows and no
            // note give 51 + 399 = 450.
            var dataTableHeight = 51 + 19.0 * model.DataTable.Count + referenceHeight;

            var chartHeight = 432;
            // Computed from the base 432 before the possible +5 below, giving 432 × 1.18 = 509.76.
            var graphImageRequiredHeight = chartHeight * 1.18;

            // chartHeight is later passed to AddGraphicalResults as the canvas width. When the
            // second axis goes below 0 or reaches 100, it grows by 5.
            if (model.ResultsChart.Axes[1].AbsoluteMinimum < 0 ||
                model.ResultsChart.Axes[1].AbsoluteMaximum >= 100)
            {
                chartHeight += 5;
            }

            // The table and the chart sit side by side, so the taller of the two sets the block
            // height. With the numbers above this is max(450, 501.76) = 501.76.
            var availableHeight = Math.Max(dataTableHeight, graphImageRequiredHeight - 8);

            // The space left beside the image for the description and room rows. 15 is the gap
            // before the table and 95 is the rating box height. Example: 1050 − 60 − 27 − 15 −
            // 501.76 − 95 − 10 − 92 = 249.24.
            var availableSideHeight = _contentHeight - _dataY - dataOffset - 15 - availableHeight - 95 - 10 - 92;

            var dataTableMaxWidth = pageContentWidth;

            // With an image, the text side first gets half the width. The image is then given
            // height r (the side space plus the object row) and width r times its aspect ratio,
            // capped at that half width, and the text side takes the rest.
            if (model.Image != null)
            {
                dataTableMaxWidth = pageContentWidth / 2 - 3;
                var bitmapImage = UI.Utilities.ToBitmapImage(model.Image, dataTableMaxWidth);

                var r = Math.Max(availableSideHeight, 0) + dataOffset;
                // Example: r = 249.24 + 27 = 276.24. A square image gives f = 276.24, so the text
                // width becomes 700 − 276.24 − 6 = 417.76.
                var f = r * bitmapImage.Width / bitmapImage.Height;

                f = Math.Min(f, dataTableMaxWidth);

                dataTableMaxWidth = pageContentWidth - f - 6;

                var imageViewImage = new Image
                {
                    Source = bitmapImage,
                    Margin = _pageSideMargins,
                    Width = f,
                    Height = r,
                    HorizontalAlignment = HorizontalAlignment.Right,
                    VerticalAlignment = VerticalAlignment.Top
                };

                FixedPage.SetTop(imageViewImage, _dataY);
                // The image starts at the current cursor, level with the object row, and sits 9
                // units past the text column, which includes the 3-unit inset.
                FixedPage.SetLeft(imageViewImage, dataTableMaxWidth + 9);

                _page.Children.Add(imageViewImage);
            }

            if (!string.IsNullOrEmpty(model.Object))
            {
                headerList = new List<DataTableRow>()
                {
                    CreateColumn(Resources.Header_Object, 80),
                    CreateValueColumn(model.Object, dataTableMaxWidth - 80)
                };
                AddRowTables(headerList);
            }

            // The cursor advances past the object row; the image does not move the cursor.
            _dataY += 5;

            var minimumFontSize = 12D;

            // When no side space is left, the description is skipped and the rows below keep the
            // 12 pt default.
            if (availableSideHeight > 0)
            {
                minimumFontSize = GetMinimumFontSizeFromAvailableSideHeight(model, availableSideHeight, rowCount,
                    dataTableMaxWidth);

                // The description box gets a fixed height equal to the side space minus the rows
                // below it at the chosen size. Text that still does not fit ends in an ellipsis.
                var maxRowsHeight = GetMaxRowsHeightFromFontSize(availableSideHeight, rowCount, minimumFontSize);

                AddTextBlock(model.Description, default(FontWeight), minimumFontSize, false, TextAlignment.Left,
                    TextWrapping.WrapWithOverflow, maxRowsHeight, TextTrimming.CharacterEllipsis, dataTableMaxWidth);
            }

            // Uses the same condition as showEquipment, so the row is drawn exactly when it was
            // counted in rowCount.
            var equipment = model.Settings.HideEquipment ? null : model.GetEquipment();

            if (equipment != null)
            {
                var headerRowList = new List<DataTableRow>()
                {
                    CreateValueColumn(equipment, dataTableMaxWidth, TextAlignment.Left, minimumFontSize)
                };

                AddRowTables(headerRowList, autoHeight: true);
            }

            // autoHeight makes each of these rows fontSize × 1.5 high, the same factor
            // GetMaxRowsHeightFromFontSize reserves for them. The value column spans to
            // pageContentWidth, not to the narrowed text width.
            if ((standardPart == StandardPart.Airborne || standardPart == StandardPart.Facade) && showCommonPartition)
            {
                var headerRowList = new List<DataTableRow>()
                {
                    CreateSmallSubColumn(Resources.Header_AreaOfCommonPartition, 180, minimumFontSize),
                    CreateValueColumn(string.Format(MathTextConverter.LocalizedStringByKey("measureTemplateArea"),
                        model.AreaOfCommonPartition, model.AreaUnit), pageContentWidth - 180,
                        TextAlignment.Left, minimumFontSize)
                };

                AddRowTables(headerRowList, autoHeight: true);
            }

            if (standardPart == StandardPart.Airborne && showSourceVolume)
            {
                var headerList1 = new List<DataTableRow>()
                {
                    CreateSmallSubColumn(Resources.Header_SourceRoomVolume, 180, minimumFontSize),
                    CreateValueColumn(string.Format(MathTextConverter.LocalizedStringByKey("measureTemplateVolume"),
                        model.SourceRoomVolume,
                        model.VolumeUnit), pageContentWidth - 180,
                        TextAlignment.Left, minimumFontSize)
                };

                AddRowTables(headerList1, autoHeight: true);
            }

            var headerList2 = new List<DataTableRow>()
            {
                CreateSmallSubColumn(Resources.Header_ReceivingRoomVolume, 180, minimumFontSize),
                CreateValueColumn(string.Format(MathTextConverter.LocalizedStringByKey("measureTemplateVolume"),
                    model.ReceivingRoomVolume,
                    model.VolumeUnit), pageContentWidth - 180,
                    TextAlignment.Left, minimumFontSize)
            };

            AddRowTables(headerList2, autoHeight: true);

            if ((standardFamily == StandardFamily.EN_ISO_ASTM_16283 && standardPart == StandardPart.Facade) ||
                (standardFamily == StandardFamily.EN_ISO_17497_1 && standardPart == StandardPart.Facade &&
                 MeasurementMethods.IsLoudspeaker(measurementMethod)))
            {
                var headerList3 = new List<DataTableRow>()
                {
                    CreateSmallSubColumn(Resources.Header_AngleOfIncidence, 180, minimumFontSize),
                    CreateValueColumn($"{model.AngleOfIncidence} {MathTextConverter.LocalizedStringByKey("value_degree")}",
                        pageContentWidth - 180,
                        TextAlignment.Left, minimumFontSize)
                };

                AddRowTables(headerList3, autoHeight: true);
            }

            // This 15-unit gap is the 15 subtracted in availableSideHeight.
            _dataY += 15;

            // Top of the data table. The chart is later placed level with it, and the dashed
            // reference rectangle is measured from it.
            var dataYTemp = _dataY;

            var pageContent = _page;

            // 108 for two columns or 72 for three, so the table keeps the same 216 width either
            // way.
            var narrowColumnWidth = model.ReferenceLevel == null ? DataTableBigGridLength.Value : DataTableSmallGridLength.Value;

            var dataTableHeader = new List<DataTableRow>
            {
                new DataTableRow($"{Resources.Report_FrequencyF}{MathTextConverter.LocalizedStringByKey("value_hertz")}")
                {
                    Width = narrowColumnWidth,
                    TextAlignment = TextAlignment.Center
                }
            };

            if (model.ReferenceLevel != null)
            {
                var refColumn = CreateValueCell(MathLabelFromText(string.Format(MathTextConverter.LocalizedStringByKey("measurementIdTemplateBand"),
                                model.ReferenceLevel.BlockNameWithSubscript, Resources.Report_OneThirdOctave, model.AxesSettings.VerticalValueLabel)), narrowColumnWidth);

                refColumn.TextAlignment = TextAlignment.Center;
                refColumn.IsHeader = true;

                dataTableHeader.Add(refColumn);
            }

            var column1 = CreateValueCell(MathLabelFromText(string.Format(MathTextConverter.LocalizedStringByKey("measurementIdTemplateBand"),
                ((Measurement) model.ResultsSelection).BlockNameWithSubscript, Resources.Report_OneThirdOctave,
                model.AxesSettings.VerticalValueLabel)), narrowColumnWidth);

            column1.TextAlignment = TextAlignment.Center;
            column1.IsHeader = true;

            dataTableHeader.Add(column1);

            // center = true gives the header its full border and a height that follows the line
            // count of its labels.
            AddRowTables(dataTableHeader, true);

            var converter = new DoubleValueConverter();

            // The right text margin for value cells, matching the right value of
            // DataTableSmallRightPad or DataTableBigRightPad.
            var rightFlagMargin = model.ReferenceLevel != null ? 25 : 43;

            for (var i = 0; i < model.DataTable.Count; i++)
            {
                var line = new List<DataTableRow>();

                var frequencyCell = new DataTableRow(string.Format(MathTextConverter.LocalizedStringByKey("format_Hz"), model.DataTable[i].Frequency))
                {
                    Width = narrowColumnWidth,
                    TextAlignment = TextAlignment.Center
                };

                line.Add(frequencyCell);

                if (model.ReferenceLevel != null)
                {
                    // The converter result may be null; then the cell's text is null.
                    var valueRef = converter
                        .Convert(model.DataTable[i].RefValue, typeof(string), null, System.Globalization.CultureInfo.CurrentCulture)?
                        .ToString();

                    var cellRef = new DataTableRow(valueRef)
                    {
                        Width = narrowColumnWidth,
                        TextAlignment = TextAlignment.Right,
                        RightFlagMargin = rightFlagMargin
                    };

                    line.Add(cellRef);
                }

                var value = converter
                    .Convert(model.DataTable[i].Value, typeof(string), null, System.Globalization.CultureInfo.CurrentCulture)?
                    .ToString();

                // The cell's Flag is drawn as a second, right-aligned text over the value (see
                // AddRowTables).
                var cell = new DataTableRow(value)
                {
                    Width = narrowColumnWidth,
                    TextAlignment = TextAlignment.Right,
                    Flag = model.DataTable[i].Flag,
                    RightFlagMargin = rightFlagMargin
                };

                line.Add(cell);

                // A bottom border is drawn only under every third row: i = 2, 5, 8 and so on.
                AddRowTables(line,
                    hideBottomBorder: (i + 1) % 3 != 0);
            }

            // Draws a dashed box over the table rows from the minimum to the maximum frequency
            // range, using the same 51 header and 19-per-row heights as the estimate.
            if (model.ImportLevel != ImportLevel.NoData)
            {
                var minFrequencyRange = Standards.GetMinFrequencyRange(standardFamily, standardPart);
                var frequencyRangeCount = Standards.GetMaxFrequencyRange(standardFamily, standardPart) - minFrequencyRange + 1;

                // Example: minimum 2 and maximum 17 give 16 rows. The box starts 51 + 38 + 1 = 90
                // below the table top and is 304 high, inset 6 from the left.
                var rectangleRefSpectra = GetRectangle(_pageSideMargins.Top + dataYTemp + 51 + 19 * minFrequencyRange + 1,
                    _pageSideMargins.Left + 3 + 3,
                    (model.ReferenceLevel == null ? 2 : 3) * narrowColumnWidth - 6,
                    frequencyRangeCount * 19.0);

                rectangleRefSpectra.StrokeDashArray = new DoubleCollection {5, 5};
                rectangleRefSpectra.Stroke = Brushes.Gray;

                _page.Children.Add(rectangleRefSpectra);
            }

            if (!string.IsNullOrEmpty(model.DataTableNote))
            {
                _dataY += 10;

                var lines = model.DataTableNote.Split('\n');

                foreach (var line in lines)
                {
                    var headerRowList = new List<DataTableRow>()
                    {
                        CreateValueColumn(line, 300)
                    };

                    AddRowTables(headerRowList);

                    // Pulls each 22-high note row up by 5, giving the 17 per line assumed in
                    // referenceHeight.
                    _dataY -= 5;
                }
            }

            _page = pageContent;
            // Puts the chart back on the table's page, 8 units above the table top.
            _dataY = dataYTemp - 8;

            // Canvas width is chartHeight and canvas height is graphImageRequiredHeight. Its left
            // edge is min(width, height) − width − 20, so with a 700-wide frame and a 432 chart it
            // sits at 248, beside the table.
            AddGraphicalResults(model.ResultsChart, chartHeight, graphImageRequiredHeight, TextFormattingMode.Display,
                Math.Min(_contentWidth, _contentHeight) - chartHeight - 20);

            var ratingValues = model.RatingCorrections;
            // A 95-high box framing the rating block, drawn from the cursor left after the chart.
            var rect = GetRectangle(_pageSideMargins.Top + _dataY, _pageSideMargins.Left, _contentWidth, 95);

            _page.Children.Add(rect);

            _dataY += 5;

            headerList = new List<DataTableRow>()
            {
                CreateColumn(string.Format(Resources.Report_RatingInAccordance,
                Standards.GetRatingStandard(standardFamily, standardPart)), 300)
            };

            AddRowTables(headerList);

            _dataY += 2;

            // Without rating corrections, only the rating value and a fixed statement or
            // evaluation text are shown (else branch below).
            if (ratingValues.Count != 0)
            {
                var valueCell = CreateValueCell(MathLabelFromText(model.RatingValue), 285);
                // The second rating value may hold two parts separated by a newline; each part is
                // converted separately.
                var tocWithTcValues = model.SecondRatingValue?.Split('\n');

                List<DataTableRow> secondValuesRow;

                if (!string.IsNullOrEmpty(model.SecondRatingValue))
                {
                    // Two parts get 105 + 180 = 285, the same width as the single-cell cases, so
                    // the correction cells in the next column line up with the row above.
                    secondValuesRow = tocWithTcValues.Length != 1
                        ? new List<DataTableRow>
                        {
                            CreateValueCell(MathLabelFromText(tocWithTcValues[0].Trim()), 105),
                            CreateValueCell(MathLabelFromText(tocWithTcValues[1].Trim()), 180)
                        }
                        : new List<DataTableRow>
                        {
                            CreateValueCell(MathLabelFromText(tocWithTcValues[0].Trim()), 285)
                        };
                }
                else
                {
                    secondValuesRow = new List<DataTableRow>
                    {
                        CreateColumn(string.Empty, 285)
                    };
                }

                // Uses correction entries 1, 2 and 3 in the first row and 5, 6 and 7 in the
                // second, so the collection needs at least eight entries here. Entries 0 and 4 are
                // not shown.
                if (standardPart != StandardPart.Impact)
                {
                    var headerRows = new List<DataTableRow> {valueCell};

                    var tocLeft = new List<DocText>
                    {
                        new DocText(ratingValues[1].Text),
                        new DocText(ratingValues[1].Subscript)
                        {
                            Size = 10,
                            BaselineAlignment = BaselineAlignment.Subscript
                        },
                        new DocText("="),
                        new DocText(GetDecimalString(ratingValues[1].Value)),
                        new DocText(Resources.Report_LeftBracket)
                    };

                    // Each correction cell is 130 wide. The first row is 285 + 3 × 130 = 675 wide,
                    // and AddRowTables carries any cells beyond the page width onto the next page.
                    headerRows.Add(CreateValueCell(tocLeft, 130));

                    var tocNone = new List<DocText>
                    {
                        new DocText(ratingValues[2].Text),
                        new DocText(ratingValues[2].Subscript)
                        {
                            Size = 10,
                            BaselineAlignment = BaselineAlignment.Subscript
                        },
                        new DocText("="),
                        new DocText(GetDecimalString(ratingValues[2].Value)),
                        new DocText(Resources.Report_NoneBracket)
                    };

                    headerRows.Add(CreateValueCell(tocNone, 130));

                    var tocAlt = new List<DocText>
                    {
                        new DocText(ratingValues[3].Text),
                        new DocText(ratingValues[3].Subscript)
                        {
                            Size = 10,
                            BaselineAlignment = BaselineAlignment.Subscript
                        },
                        new DocText("="),
                        new DocText(GetDecimalString(ratingValues[3].Value)),
                        new DocText(Resources.Report_ContfinuousBracket)
                    };

                    headerRows.Add(CreateValueCell(tocAlt, 130));

                    AddRowTables(headerRows);

                    var headerRowList2 = new List<DataTableRow>(secondValuesRow);

                    var tocHeavy = new List<DocText>
                    {
                        new DocText(ratingValues[5].Text),
                        new DocText(ratingValues[5].Subscript)
                        {
                            Size = 10,
                            BaselineAlignment = BaselineAlignment.Subscript
                        },
                        new DocText( "="),
                        new DocText(GetDecimalString(ratingValues[5].Value)),
                        new DocText(Resources.Report_HeavyBracket)
                    };

                    headerRowList2.Add(CreateValueCell(tocHeavy, 130));

                    var tocTraffic = new List<DocText>
                    {
                        new DocText(ratingValues[6].Text),
                        new DocText(ratingValues[6].Subscript)
                        {
                            Size = 10,
                            BaselineAlignment = BaselineAlignment.Subscript
                        },
                        new DocText( "="),
                        new DocText(GetDecimalString(ratingValues[6].Value)),
                        new DocText(Resources.Report_TrafficBracket)
                    };

                    headerRowList2.Add(CreateValueCell(tocTraffic, 130));

                    var tocCoefficient = new List<DocText>
                    {
                        new DocText(ratingValues[7].Text),
                        new DocText(ratingValues[7].Subscript)
                        {
                            Size = 10,
                            BaselineAlignment = BaselineAlignment.Subscript
                        },
                        new DocText( "="),
                        new DocText(GetDecimalString(ratingValues[7].Value)),
                        new DocText(Resources.Report_CoefficientBracket)
                    };

                    headerRowList2.Add(CreateValueCell(tocCoefficient, 130));

                    AddRowTables(headerRowList2);
                }
                else if (Groups.IsDelta(block.Group))
                {
                    var headerRows = new List<DataTableRow> {valueCell};

                    var toc = new List<DocText>
                    {
                        new DocText(ratingValues[0].Text),
                        new DocText(ratingValues[0].Subscript)
                        {
                            Size = 10,
                            BaselineAlignment = BaselineAlignment.Subscript
                        },
                        new DocText("="),
                        new DocText(GetDecimalString(ratingValues[0].Value)),
                        new DocText(Resources.Report_CpDeltaBracket)
                    };

                    headerRows.Add(CreateValueCell(toc, 130));

                    var tocNone = new List<DocText>
                    {
                        new DocText(ratingValues[1].Text),
                        new DocText(ratingValues[1].Subscript)
                        {
                            Size = 10,
                            BaselineAlignment = BaselineAlignment.Subscript
                        },
                        new DocText("="),
                        new DocText(GetDecimalString(ratingValues[1].Value)),
                        new DocText(Resources.Report_NoneBracket)
                    };

                    headerRows.Add(CreateValueCell(tocNone, 130));

                    AddRowTables(headerRows);
                    AddRowTables(secondValuesRow);
                }
                else
                {
                    var headerRows = new List<DataTableRow> {valueCell};

                    var toc = new List<DocText>
                    {
                        new DocText(ratingValues[1].Text),
                        new DocText(ratingValues[1].Subscript)
                        {
                            Size = 10,
                            BaselineAlignment = BaselineAlignment.Subscript
                        },
                        new DocText("="),
                        new DocText(GetDecimalString(ratingValues[1].Value)),
                        new DocText(Resources.Report_StandardBracket)
                    };

                    headerRows.Add(CreateValueCell(toc, 130));

                    AddRowTables(headerRows);
                    AddRowTables(secondValuesRow);
                }

                _dataY += 3;

                // EN_ISO_10140 uses the laboratory wording of the first sentence. The second
                // sentence is appended in every case.
                var evaluation2 = (standardFamily == StandardFamily.EN_ISO_10140
                                      ? Resources.Report_Evaluation1Laboratory
                                      : Resources.Report_Evaluation1) + Resources.Report_Evaluation2;

                AddRowTables(new List<DataTableRow>()
                {
                    CreateColumn(standardFamily == StandardFamily.EN_ISO_140_5 ? string.Empty : evaluation2, pageContentWidth)
                });
            }
            else
            {
                AddRowTables(new List<DataTableRow>()
                {
                    CreateValueCell(MathLabelFromText(model.RatingValue), 285)
                });

                // With no imported data, a blank row is followed by the evaluation text. Otherwise
                // two 10 pt statement lines are shown.
                if (model.ImportLevel == ImportLevel.NoData)
                {
                    _dataY += 5;

                    AddRowTables(new List<DataTableRow>()
                    {
                        CreateColumn(string.Empty, pageContentWidth)
                    });

                    var evaluation2 = (standardFamily == StandardFamily.EN_ISO_10140
                                          ? Resources.Report_Evaluation1Laboratory
                                          : Resources.Report_Evaluation1) + Resources.Report_Evaluation2;

                    // Pulls the evaluation row 2 units closer to the blank row above.
                    _dataY -= 2;

                    AddRowTables(new List<DataTableRow>()
                    {
                        CreateColumn(evaluation2, pageContentWidth)
                    });
                }
                else
                {
                    _dataY += 8;

                    AddRowTables(new List<DataTableRow>()
                    {
                        CreateSmallSubColumn(Resources.Report_Statement1, pageContentWidth, 10.0)
                    });

                    _dataY -= 3;

                    AddRowTables(new List<DataTableRow>()
                    {
                        CreateSmallSubColumn(Resources.Report_Statement2, pageContentWidth, 10.0)
                    });
                }
            }

            _dataY += 5;

            // 82 + 168 = 250 on the left and 82 for the label, so the last value takes
            // pageContentWidth − 332 and the row fills the full width.
            AddRowTables(new List<DataTableRow>()
            {
                CreateColumn(Resources.Report_ReportNo, 82), 
                CreateValueColumn(model.NumberOfTest, 168),
                CreateColumn(Resources.Report_Name, 82), 
                CreateValueColumn(model.Settings.TestInstitute, pageContentWidth - 250 - 82)
            });

            AddRowTables(new List<DataTableRow>()
            {
                CreateColumn(Resources.Report_Date, 82),
                CreateValueColumn((model.Date?.ToShortDateString() ?? string.Empty), 168),
                CreateColumn(Resources.Report_Signature, 82),
                CreateValueColumn(string.Empty, pageContentWidth - 250 - 82)
            });

            if (model.Settings.Signature != null)
            {
                // Width of the signature value column, the same page width less the 332 taken by
                // the other three columns, less 2 more, and never negative.
                var widthSignature = Math.Max(0, _page.Width - _pageSideMargins.Left - _pageSideMargins.Right - 2 -
                                             250 - 82);

                var bitmapImageSignature = UI.Utilities.ToBitmapImage(model.Settings.Signature, widthSignature);

                var imageSignature = new Image
                {
                    Source = bitmapImageSignature,
                    Margin = new Thickness(_pageSideMargins.Left + 250 + 82, _pageSideMargins.Top,
                        _pageSideMargins.Right, _pageSideMargins.Bottom),
                    Width = widthSignature,
                    Height = Math.Min(bitmapImageSignature.Height, 70),
                    Stretch = Stretch.None,
                    HorizontalAlignment = HorizontalAlignment.Left,
                    VerticalAlignment = VerticalAlignment.Top
                };

                // The signature row is 22 high (10 + 12), so _dataY − 22 is that row's top. The
                // image, up to 70 high and not stretched, starts there and may extend below it.
                FixedPage.SetTop(imageSignature, _dataY - 22);

                _page.Children.Add(imageSignature);
            }

            // Commits the last page of this section. AddPage skips pages that are already in the
            // document.
            AddPage();
        }

        /// <summary>
        /// Returns the largest font size from 12 down to 9 at which the description fits in the
        /// side space left after the rows below it. The rows take maxItems × size × 1.5, and the
        /// loop stops at 9 even if the text is still too tall.
        /// </summary>
        private double GetMinimumFontSizeFromAvailableSideHeight(
            MainViewModel model, double availableSideHeight, int maxItems,
            double pageContentWidth)
        {
            const double defaultSize = 12;
            const double minSize = 9;

            // Styled like the block AddTextBlock will create, so the measured height matches the
            // final layout.
            var textBlock = new TextBlock
            {
                Text = model.Description,
                FontSize = defaultSize,
                FontWeight = default(FontWeight),
                TextWrapping = System.Windows.TextWrapping.WrapWithOverflow,
                TextTrimming = TextTrimming.CharacterEllipsis,
                TextAlignment = TextAlignment.Left,
                Margin = new Thickness(_pageSideMargins.Left + 3, _pageSideMargins.Top, _pageSideMargins.Right + 3,
                    _pageSideMargins.Bottom),
                Padding = new Thickness(2, 0, 2, 0),
                Width = pageContentWidth
            };

            FixedPage.SetTop(textBlock, _dataY);
            _page.Children.Add(textBlock);

            textBlock.Measure(MaxMeasureSize);

            var maxRowsHeight = GetMaxRowsHeightFromFontSize(availableSideHeight, maxItems, defaultSize);

            // DesiredSize includes the margins, so they are subtracted. Example: side height
            // 249.24 with 3 rows allows 195.24 at 12 pt and 199.74 at 11 pt; each step lowers the
            // size by 1 and measures again.
            while (textBlock.DesiredSize.Height - _pageSideMargins.Top - _pageSideMargins.Bottom > maxRowsHeight &&
                   textBlock.FontSize > minSize)
            {
                textBlock.FontSize--;
                maxRowsHeight = GetMaxRowsHeightFromFontSize(availableSideHeight, maxItems, textBlock.FontSize);
                textBlock.Measure(MaxMeasureSize);
            }

            _page.Children.Remove(textBlock);

            return textBlock.FontSize;
        }

        /// <summary>
        /// Can return a negative value when the rows alone are taller than the side space.
        /// </summary>
        private double GetMaxRowsHeightFromFontSize(double availableSideHeight, int maxItems, double fontSize)
        {
            return availableSideHeight - (maxItems * fontSize * 1.5);
        }

        /// <summary>
        /// A cell of preformatted runs, drawn without borders because IsHeader is false.
        /// </summary>
        private static DataTableRow CreateValueCell(List<DocText> values, double width)
        {
            return new DataTableRow
            {
                Items = values,
                Width = width,
                IsHeader = false
            };
        }

        /// <summary>
        /// Formats a rating value with DoubleNoDecimalValueConverter in the current culture; a null
        /// result becomes an empty string.
        /// </summary>
        private static string GetDecimalString(double value)
        {
            return DecimalValueConverter.Convert(value, typeof(string), null, System.Globalization.CultureInfo.CurrentCulture)?.ToString() ?? string.Empty;
        }

        /// <summary>
        /// Creates a page that is not yet in the document (AddPage adds it), starts the cursor at
        /// the top and draws the light grey content frame.
        /// </summary>
        private FixedPage GetNewPage(System.Windows.Documents.DocumentPaginator dp)
        {
            _pageCount++;
            _pageNumber++;

            var pageContent = new FixedPage {Width = dp.PageSize.Width, Height = dp.PageSize.Height};

            _dataY = 0;

            var rect = GetRectangle(_pageSideMargins.Top, _pageSideMargins.Left, _contentWidth, _contentHeight);

            pageContent.Children.Add(rect);

            return pageContent;
        }

        /// <summary>
        /// Changes only the first run's size; the cells built by CreateColumn have exactly one run.
        /// </summary>
        private DataTableRow CreateSmallSubColumn(string text, double width, double fontSize)
        {
            var cell = CreateColumn(text, width);

            cell.Items[0].Size = fontSize;

            return cell;
        }

        /// <summary>
        /// Removes every Report_NewLine occurrence, so resource labels are shown on one line.
        /// </summary>
        private DataTableRow CreateColumn(string text, double width)
        {
            return CreateValueColumn(text.Replace(Resources.Report_NewLine, string.Empty), width);
        }

        /// <summary>
        /// Single-run cell without borders, trimmed with an ellipsis when wider than its column.
        /// </summary>
        private DataTableRow CreateValueColumn(string text, double width, TextAlignment alignment = TextAlignment.Left, double size = 12)
        {
            var cell = new DataTableRow()
            {
                Items = new List<DocText>
                {
                    new DocText(text) {Size = size}
                },
                Width = width,
                IsHeader = false,
                TextTrimming = TextTrimming.CharacterEllipsis,
                TextAlignment = alignment
            };

            return cell;
        }

        /// <summary>
        /// Turns text with math markup into runs that keep each inline's font size and baseline.
        /// Inlines that are not a Run get null text, and a null conversion result gives an empty
        /// list.
        /// </summary>
        private List<DocText> MathLabelFromText(string text)
        {
            var mathTextInline = (IList<Inline>) MathTextConverter.Convert(text, null, 12.0, null);

            return mathTextInline?.Select(x =>
            {
                var label = new DocText((x as Run)?.Text)
                {
                    Size = x.FontSize,
                    BaselineAlignment = x.BaselineAlignment
                };
                return label;
            }).ToList() ?? new List<DocText>();
        }

        /// <summary>
        /// Thin light grey outline at an absolute position; callers add the page margins to the
        /// coordinates themselves.
        /// </summary>
        private Rectangle GetRectangle(double topPosition, double leftPosition, double width, double height)
        {
            var rect = new Rectangle
            {
                Stroke = Brushes.LightGray,
                StrokeThickness = 1
            };

            FixedPage.SetTop(rect, topPosition);
            FixedPage.SetLeft(rect, leftPosition);
            rect.Width = width;
            rect.Height = height;

            return rect;
        }

        /// <summary>
        /// Renders the OxyPlot model into a WPF Canvas of the given size, places it at (x, _dataY)
        /// inside the margins and advances the cursor by the canvas's measured height.
        /// </summary>
        private void AddGraphicalResults(OxyPlot.IPlotModel resultsChart, double width,  double height, TextFormattingMode textFormattingMode,
            double x = 0)
        {
            var canvas = new Canvas {Width = width, Height = height};

            // The canvas is measured and arranged before rendering, so it has its final size when
            // OxyPlot draws into it.
            canvas.Measure(new Size(width, height));
            canvas.Arrange(new Rect(0, 0, width, height));

            var context = new OxyPlot.Wpf.CanvasRenderContext(canvas)
            {
                TextFormattingMode = textFormattingMode
            };

            // Update(true) refreshes the plot from the current selection's data before it is
            // drawn.
            resultsChart.Update(true);

            resultsChart.Render(context, width, height);

            canvas.Margin = _pageSideMargins;

            FixedPage.SetLeft(canvas, x);
            FixedPage.SetTop(canvas, _dataY);

            _page.Children.Add(canvas);
            canvas.UpdateLayout();

            _dataY += canvas.DesiredSize.Height;

            // If the chart reaches the usable bottom, the current page is committed and the chart
            // moves to the top of a new one.
            if (_dataY >= _page.Height - _pageSideMargins.Top - _pageSideMargins.Bottom)
            {
                _page.Children.Remove(canvas);
                GeneratePage();
                _page.Children.Add(canvas);
                FixedPage.SetTop(canvas, _dataY);
                _dataY += canvas.DesiredSize.Height;
            }
        }

        /// <summary>
        /// Wraps _page in a PageContent and appends it only if no existing page already holds it.
        /// This lets AddRowTables call it after every row without creating duplicates.
        /// </summary>
        private void AddPage()
        {
            var pageContent = new PageContent();

            var add = _document.Pages
                .Select(x => x.Child)
                .FirstOrDefault(fe => fe.Equals(_page));

            if (add == null)
            {
                ((System.Windows.Markup.IAddChild) pageContent).AddChild(_page);
                _document.Pages.Add(pageContent);
            }
        }

        /// <summary>
        /// Renders an element onto a white background in a 96 dpi Pbgra32 bitmap, sized to its
        /// actual size truncated to whole pixels.
        /// </summary>
        private static RenderTargetBitmap GetBitmap(FrameworkElement element)
        {
            // Returns null when either truncated dimension is 0, for example an element that has
            // not been laid out.
            if ((int)element.ActualWidth > 0 && (int)element.ActualHeight > 0)
            {

                var bitmap = new RenderTargetBitmap(
                    (int)element.ActualWidth, (int)element.ActualHeight,
                    96d, 96d, System.Windows.Media.PixelFormats.Pbgra32);

                // The white rectangle is drawn first so that transparent parts of the element come
                // out white.
                var white = new Rectangle();
                white.Width = element.ActualWidth;
                white.Height = element.ActualHeight;
                white.Fill = Brushes.White;

                white.Arrange(new Rect(0, 0, white.Width, white.Height));

                bitmap.Render(white);

                var dc = new DrawingVisual();

                using (var ctx = dc.RenderOpen())
                {
                    // A VisualBrush is used so the element is drawn at its current size without
                    // being re-parented.
                    var vb = new VisualBrush(element);
                    ctx.DrawRectangle(vb, null, new Rect(new Point(), new Size(element.ActualWidth, element.ActualHeight)));
                }

                bitmap.Render(dc);

                return bitmap;
            }

            return null;
        }

        /// <summary>
        /// Commits the current page and starts a blank one with _dataY at 0.
        /// </summary>
        private void GeneratePage()
        {
            AddPage();

            _page = GetNewPage(_document.DocumentPaginator);
        }

        /// <summary>
        /// Moves to the page after _page if one is already in the document; otherwise commits _page
        /// and creates a new page. AddRowTables uses this to carry cells that do not fit across the
        /// page.
        /// </summary>
        private void GoToNextPage()
        {
            var allPages = _document.Pages.Select(x => x.Child).ToList();

            var index = allPages.IndexOf(_page);

            if (index != -1 && index < allPages.Count - 1)
            {
                _page = allPages[index + 1];
            }
            else
            {
                GeneratePage();
            }
        }

        /// <summary>
        /// Adds a text block at the cursor and advances the cursor by its height. With center =
        /// true the width is the full content width minus 6; otherwise it is the width argument.
        /// </summary>
        private void AddTextBlock(string text, FontWeight fontWeight, double fontSize, bool center = false,
            TextAlignment alignment = TextAlignment.Left, TextWrapping wrapping = System.Windows.TextWrapping.WrapWithOverflow,
            double height = double.NaN, TextTrimming trim = TextTrimming.None, double width = 0)
        {

            var textBlock = new TextBlock
            {
                Text = text,
                FontSize = fontSize,
                FontWeight = fontWeight,
                TextWrapping = wrapping,
                TextTrimming = trim,
                TextAlignment = alignment,
                Margin = new Thickness(_pageSideMargins.Left + 3, _pageSideMargins.Top, _pageSideMargins.Right + 3,
                    _pageSideMargins.Bottom),
                Padding = new Thickness(2, 0, 2, 0),
                Width = center ? _page.Width - _pageSideMargins.Left - _pageSideMargins.Right - 6 : width
            };

            // NaN leaves the height automatic; a given height fixes the box, and the trimming
            // setting then cuts off any text that does not fit.
            if (!double.IsNaN(height))
            {
                textBlock.Height = height;
            }
            
            FixedPage.SetTop(textBlock, _dataY);
            _page.Children.Add(textBlock);
            textBlock.Measure(MaxMeasureSize);
            // DesiredSize includes the margins, which only position the block, so they are
            // subtracted to get the text height.
            _dataY += textBlock.DesiredSize.Height - textBlock.Margin.Top - textBlock.Margin.Bottom;

            // Checked after the block is placed. A block that reaches the bottom is moved to the
            // top of a new page and the cursor advances again from 0.
            if (_dataY >= _page.Height - _pageSideMargins.Top - _pageSideMargins.Bottom)
            {
                _page.Children.Remove(textBlock);
                GeneratePage();
                _page.Children.Add(textBlock);
                FixedPage.SetTop(textBlock, _dataY);
                _dataY += textBlock.DesiredSize.Height - textBlock.Margin.Top - textBlock.Margin.Bottom;
            }
        }

        /// <summary>
        /// Despite its name, describes one cell of a table row; AddRowTables takes a list of these
        /// and lays them out left to right.
        /// </summary>
        private class DataTableRow
        {
            public List<DocText> Items { get; set; }

            public double Width { get; set; }

            public Brush Background { get; set; }

            public Brush Foreground { get; set; }

            /// <summary>
            /// For cells that are not centered, true draws black left, right and bottom borders and
            /// makes the cell 3 units shorter; centered header rows always get a top border as
            /// well.
            /// </summary>
            public bool IsHeader { get; set; }

            public TextAlignment TextAlignment { get; set; }

            public TextTrimming TextTrimming { get; set; }

            /// <summary>
            /// Extra text drawn right-aligned inside the same cell, offset from the right edge by
            /// 54 or 80 (see AddRowTables).
            /// </summary>
            public string Flag { get; set; }

            /// <summary>
            /// Right margin of the value text in header-styled cells, keeping right-aligned numbers
            /// clear of the cell edge.
            /// </summary>
            public double RightFlagMargin { get; set; }

            /// <summary>
            /// Defaults: one empty 12 pt run, width 100 and header styling.
            /// </summary>
            public DataTableRow()
            {
                var items = new List<DocText>
                {
                    new DocText(string.Empty) {Size = 12, Bold = false}
                };

                Items = items;
                Width = 100;
                Background = null;
                Foreground = null;
                IsHeader = true;
                TextAlignment = TextAlignment.Left;
                RightFlagMargin = 2;
            }

            /// <summary>
            /// Same defaults as the empty constructor but with the given text and width 75;
            /// GeneratePage overrides the width with the narrow column width.
            /// </summary>
            public DataTableRow(string text)
            {
                var items = new List<DocText>
                {
                    new DocText(text) {Size = 12, Bold = false}
                };

                Items = items;
                Width = 75;
                Background = null;
                Foreground = null;
                IsHeader = true;
                TextAlignment = TextAlignment.Left;
                RightFlagMargin = 2;
            }
        }

        /// <summary>
        /// One styled run of text within a cell: 12 pt on the normal baseline unless set otherwise.
        /// </summary>
        private class DocText
        {
            public string Text { get; set; }

            public bool Bold { get; set; }

            public bool Italic { get; set; }

            public double Size { get; set; }

            public BaselineAlignment BaselineAlignment { get; set; }

            public DocText(string text)
            {
                Text = text;
                Size = 12;
                BaselineAlignment = BaselineAlignment.Baseline;
            }

        }

        /// <summary>
        /// Lays out one table row in two passes. The first pass works out which cells go to which
        /// page when the row is wider than the page; the second pass builds a Grid of bordered
        /// cells for each page at the row's start height. The cursor ends on the page where the row
        /// started.
        /// </summary>
        private void AddRowTables(List<DataTableRow> values, bool center = false, bool hideBottomBorder = false, bool autoHeight = false)
        {
            var totalWidth = _page.Width - _pageSideMargins.Left - _pageSideMargins.Right - 6;

            var currentPage = _page;
            var currentLeftMargin = 0.0;
            // Maps each page the row touches to a vertical position: first where the row starts on
            // that page, later where it ends.
            var pageLeftMargins = new Dictionary<FixedPage, double>();
            pageLeftMargins[_page] = _dataY;

            // First pass: no drawing, only stepping to the next page each time the running width
            // would pass the page width.
            foreach (var dataTableRow in values)
            {
                if (currentLeftMargin + dataTableRow.Width > totalWidth)
                {
                    currentLeftMargin = 0;

                    var currentYPosition = _dataY;

                    GoToNextPage();
                    // GoToNextPage may create a page, which resets _dataY to 0; restoring it keeps
                    // the continuation at the same height as the row's start.
                    _dataY = currentYPosition;

                    pageLeftMargins[_page] = _dataY;
                }

                currentLeftMargin += dataTableRow.Width;
            }

            // Commits any pages the first pass created before the second pass draws on them.
            AddPage();

            var iColumn = 0;
            var firstLeftMargin = 0;
            const int headerRows = 1;

            // For centered headers, the largest number of lines in any run's text; for other rows,
            // 1.
            var maximumHeight = center
                ? values.Max(x => x.Items.Max(item => item.Text.Split('\n').Length))
                : headerRows;

            _page = currentPage;

            _dataY = pageLeftMargins[_page];

            currentLeftMargin = 0;

            var grid = new Grid()
            {
                Margin = new Thickness(_pageSideMargins.Left + 3, _pageSideMargins.Top, _pageSideMargins.Right + 3, _pageSideMargins.Bottom),
                Width = totalWidth
            };

            for (var i = 0; i < values.Count; i++)
            {
                // When the next cell would overflow, the finished grid is placed and measured,
                // this page's end position is saved, and a new grid is started on the next page.
                if (currentLeftMargin + values[i].Width > totalWidth)
                {
                    FixedPage.SetTop(grid, _dataY);
                    _page.Children.Add(grid);
                    grid.Measure(new Size(grid.Width, double.PositiveInfinity));
                    _dataY += grid.DesiredSize.Height - grid.Margin.Top - grid.Margin.Bottom;

                    // A grid part that reaches the bottom moves to a new page, which becomes the
                    // page the cursor returns to at the end.
                    if (_dataY >= _page.Height - _pageSideMargins.Top - _pageSideMargins.Bottom)
                    {
                        _page.Children.Remove(grid);
                        GeneratePage();
                        _page.Children.Add(grid);
                        currentPage = _page;
                        FixedPage.SetTop(grid, _dataY);
                        _dataY += grid.DesiredSize.Height - grid.Margin.Top - grid.Margin.Bottom;
                    }

                    pageLeftMargins[_page] = _dataY;

                    // Column indices restart at 0 in the new grid by subtracting the index of the
                    // first cell that went into it.
                    firstLeftMargin = i;
                    currentLeftMargin = 0.0;

                    GoToNextPage();

                    // Continues at the height the first pass recorded for that page, if any.
                    if (pageLeftMargins.ContainsKey(_page))
                    {
                        _dataY = pageLeftMargins[_page];
                    }

                    grid = new Grid()
                    {
                        Margin = new Thickness(_pageSideMargins.Left + 3, _pageSideMargins.Top, _pageSideMargins.Right + 3,
                            _pageSideMargins.Bottom),
                        Width = totalWidth
                    };
                }

                // A cell wider than the page is narrowed to the page width.
                var width = Math.Min(values[i].Width, totalWidth);

                currentLeftMargin += width;

                grid.ColumnDefinitions.Add(new ColumnDefinition
                {
                    Width = new GridLength(width)
                });

                var border = new Border();

                // Centered header heights: 12 plus the largest run size (24 for 12 pt). If any
                // label has more lines, the height is 22 − 5 = 17 per line, so 3 lines give 51.
                if (center)
                {
                    if (values[i].IsHeader)
                    {
                        // Only the first cell gets a left border, so neighbouring cells share one
                        // line.
                        border.BorderThickness = new Thickness(iColumn == 0 ? 1 : 0, 1, 1, 1);
                    }

                    border.BorderBrush = Brushes.Black;
                    border.Height = 12 + values[i].Items.Max(x => x.Size);

                    if (maximumHeight > headerRows)
                    {
                        border.Height = 22;
                    }

                    if (maximumHeight > headerRows)
                    {
                        border.Height = (border.Height - 5) * maximumHeight;
                    }
                }

                else
                {
                    // autoHeight rows are size × 1.5 high (18 at 12 pt, 13.5 at 9 pt); other rows
                    // are 10 + size, or 22 at 12 pt.
                    if (autoHeight)
                    {
                        border.Height = values[i].Items.Max(x => x.Size) * 1.5;
                    }
                    else
                    {
                        border.Height = 10 + values[i].Items.Max(x => x.Size);
                    }

                    if (values[i].IsHeader)
                    {
                        border.BorderThickness = new Thickness(iColumn == 0 ? 1 : 0, 0, 1, hideBottomBorder ? 0 : 1);
                        border.BorderBrush = Brushes.Black;
                        border.Height -= 3;
                    }

                    if (values[i].Background != null)
                    {
                        border.Background = values[i].Background;
                    }

                }

                // Puts the cell in its column of the current grid, numbered from 0 after any
                // carry-over.
                Grid.SetColumn(border, iColumn - firstLeftMargin);

                grid.Children.Add(border);

                var textBlock = new TextBlock();

                foreach (var item in values[i].Items)
                {
                    var run = new Run(item.Text)
                    {
                        FontSize = item.Size
                    };

                    if (item.Bold) run.FontWeight = FontWeights.Bold;

                    if (item.Italic) run.FontStyle = FontStyles.Italic;

                    run.BaselineAlignment = item.BaselineAlignment;

                    textBlock.Inlines.Add(run);
                }

                // Setting the block's own size to the largest run size keeps the line height
                // consistent with the border height computed above.
                textBlock.FontSize = values[i].Items.Max(x => x.Size);

                if (values[i].Foreground != null)
                {
                    textBlock.Foreground = values[i].Foreground;
                }

                if (values[i].TextAlignment != TextAlignment.Left)
                {
                    textBlock.TextAlignment = values[i].TextAlignment;
                }

                if (values[i].TextTrimming != TextTrimming.None)
                {
                    textBlock.TextTrimming = values[i].TextTrimming;
                }

                // Centered cells get 7 on each side. Header-styled cells are lifted 1 from the
                // bottom and use RightFlagMargin; other cells get 2 at the top.
                textBlock.Margin = center
                    ? new Thickness(7, 0, 7, 0)
                    : values[i].IsHeader
                        ? new Thickness(2, 0, values[i].RightFlagMargin, 1)
                        : new Thickness(2, 2, values[i].RightFlagMargin, 0);

                // With a flag, the flag and the value are layered in one Grid cell, the flag
                // right-aligned with a larger right margin so it sits left of the value.
                if (string.IsNullOrEmpty(values[i].Flag))
                {
                    border.Child = textBlock;
                }
                else
                {
                    var grid2 = new Grid();

                    // The margin is 54 for the 72-wide columns and 80 for any other width.
                    var flagMargin = values[i].Width == DataTableSmallGridLength.Value ? 54 : 80;

                    var flagBlock = new TextBlock
                    {
                        Text = values[i].Flag,
                        FontSize = values[i].Items.Max(x => x.Size),
                        TextAlignment = TextAlignment.Right,
                        Margin = new Thickness(0, 0, flagMargin, 0)
                    };

                    grid2.Children.Add(flagBlock);
                    grid2.Children.Add(textBlock);

                    border.Child = grid2;
                }

                iColumn++;
            }

            // Places the last or only grid and stores where the row ends on that page.
            FixedPage.SetTop(grid, _dataY);
            _page.Children.Add(grid);
            grid.Measure(new Size(grid.Width, double.PositiveInfinity));
            _dataY += grid.DesiredSize.Height - grid.Margin.Top - grid.Margin.Bottom;
            pageLeftMargins[_page] = _dataY;

            AddPage();

            // Goes back to the page where the row started, or to the new page it moved to, at the
            // end position stored for it.
            _page = currentPage;

            _dataY = pageLeftMargins[_page];

            // If the row ended at or past the usable bottom, the grid moves to the top of a new
            // page and the cursor advances past it.
            if (_dataY >= _page.Height - _pageSideMargins.Top - _pageSideMargins.Bottom)
            {
                _page.Children.Remove(grid);
                GeneratePage();
                _page.Children.Add(grid);
                FixedPage.SetTop(grid, _dataY);
                _dataY += grid.DesiredSize.Height - grid.Margin.Top - grid.Margin.Bottom;
            }
        }
    }
}
