/*
 * Rebuilds everything derived from the measurements and draws it. Calculate asks the family chosen
 * from the standard family and sound source to fill a CalculationContext, then copies its
 * calculations into Calculations. It lists the measurements those calculations use in
 * EnableDisableList, and for each group enabled in the settings builds a result Measurement whose
 * ResultState is stored in resultStates. ShowResult reads that stored state for the selected
 * result to fill the result page and chart. Both plots get their axes through AddAxes, which adds
 * them only to an empty model, so the level axis is always Axes[1].
 */
using System;
using System.Collections.Generic;
using System.Linq;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using TordeZo.BuildingAcoustics.Core.Calculation;
using TordeZo.BuildingAcoustics.Core.Properties;

namespace TordeZo.BuildingAcoustics.Core
{
    public partial class MainViewModel
    {
        /// <summary>Key of the reverberation-time axis of the calculations plot.</summary>
        private const string TimeAxisKey = "T";

        /// <summary>
        /// Keyed by the result instances created in Calculate; it is cleared and refilled there, so
        /// a result from an earlier run finds no entry and ShowResult falls back to an empty
        /// ResultState.
        /// </summary>
        private readonly Dictionary<Measurement, ResultState> resultStates = new Dictionary<Measurement, ResultState>();

        /// <summary>
        /// Rebuilds the calculations, the enable/disable list, the results and their plots from
        /// the measurements. The steps are those of the project's family (FamilyCalculation.For);
        /// the selected result stays selected when its group is still calculated.
        /// </summary>
        public void Calculate()
        {
            // The family object decides which calculation steps, quantities and ratings apply;
            // BuildCalculations fills the context, which later calls to Quantity and Rate read
            // from.
            var family = FamilyCalculation.For(StandardFamily, SoundSource);
            var context = new CalculationContext(this);
            family.BuildCalculations(context);

            // The existing collection is cleared and refilled rather than replaced, so the same
            // Calculations object stays in place.
            Calculations.Clear();
            foreach (var calculation in context.Calculations) Calculations.Add(calculation);

            // The measurements themselves are listed, so the user's IsEnabled choices stay.
            var used = new HashSet<Measurement>(context.Calculations.SelectMany(m => m.Children));
            // The list follows the order of Measurements; a measurement used by several
            // calculations is listed once because of the HashSet.
            EnableDisableList.Clear();
            foreach (var m in Measurements.Where(used.Contains)) EnableDisableList.Add(m);

            // Remembers the group, not the instance, because the result objects are recreated
            // below; it is null when nothing or a non-Measurement item is selected.
            var selectedGroup = (ResultsSelection as Measurement)?.Block.Group;
            resultStates.Clear();
            Results.Clear();
            // A null list yields no results; Distinct keeps a group listed twice in the settings
            // from producing two results, and the settings' order sets the order of Results.
            foreach (var group in (Settings.ResultEnabledList ?? new List<ResultEnabled>()).Where(r => r.IsEnabled)
                         .Select(r => r.Group).Distinct())
            {
                var quantity = family.Quantity(group, context);
                // The family returns null for a group it does not calculate, so that group gets no
                // result even when enabled.
                if (quantity == null) continue;
                // BlockName drops the underscores of the symbol, e.g. "D_nT,w" gives "DnT,w",
                // while BlockNameWithSubscript keeps them.
                var result = new Measurement
                {
                    Name = Groups.ResultsTitles[group],
                    Block = new Block(group, 0),
                    BlockName = quantity.Symbol.Replace("_", string.Empty),
                    BlockNameWithSubscript = quantity.Symbol,
                    IsResult = true,
                    Is1ThirdOctave = !quantity.IsOctave,
                    Data = quantity.Data,
                    Children = quantity.Children
                };
                // The rating is computed once here and stored, so changing the selection later
                // needs no recalculation.
                resultStates[result] = family.Rate(group, quantity, context);
                Results.Add(result);
            }

            // Runs after Calculations is refilled, since it plots from that collection.
            ShowCalculations();
            // Selection is set last, after resultStates is filled: the earlier group is reselected
            // if it still has a result, otherwise the first result, or null when Results is empty.
            ResultsSelection = Results.FirstOrDefault(m => m.Block.Group == selectedGroup) ?? Results.FirstOrDefault();
        }

        /// <summary>Sets the result-page state and the result chart from the selected result.</summary>
        private void ShowResult()
        {
            ResultState state;
            var result = ResultsSelection as Measurement;
            // A missing selection or one without stored state shows an empty state instead of
            // stale values.
            if (result == null || !resultStates.TryGetValue(result, out state)) state = new ResultState();
            DataTable = state.DataTable;
            DataTableNote = state.DataTableNote;
            ReferenceLevel = state.ReferenceLevel;
            // A new AxesSettings is made each time; only the vertical label comes from the state.
            AxesSettings = new AxesSettings { VerticalValueLabel = state.VerticalValueLabel };
            RatingValue = state.RatingValue;
            SecondRatingValue = state.SecondRatingValue;
            RatingCorrections = state.RatingCorrections;

            // The model is kept (MainView adds a watermark to it once); only its contents change.
            AddAxes(ResultPlotModel);
            ResultPlotModel.Series.Clear();
            // The selected result and the reference curve, skipping either one when it or its data
            // is null.
            var shown = new[] { result, ReferenceLevel }.Where(m => m?.Data != null).ToList();
            foreach (var m in shown)
                ResultPlotModel.Series.Add(Series(m, m == result ? OxyColors.Blue : OxyColors.Red,
                    m == result ? LineStyle.Solid : LineStyle.Dash, null));

            // NaN and infinite bands are left out so they cannot set the axis range.
            var values = shown.SelectMany(m => m.Data).Where(v => !double.IsNaN(v) && !double.IsInfinity(v)).ToList();
            // Axes[1] is the level axis, because AddAxes adds it second, after the frequency axis.
            var axis = ResultPlotModel.Axes[1];
            axis.Title = result == null ? null : result.BlockName + " / " + AxesSettings.VerticalValueLabel;
            if (values.Count > 0)
            {
                // At least 5 dB of margin, rounded outward to tens: minimum 32.4 gives floor(27.4
                // / 10) * 10 = 20, maximum 61 gives ceil(66 / 10) * 10 = 70. The absolute limits
                // stop panning beyond this range. With no finite values, the previous range stays.
                axis.Minimum = axis.AbsoluteMinimum = Math.Floor((values.Min() - 5) / 10) * 10;
                axis.Maximum = axis.AbsoluteMaximum = Math.Ceiling((values.Max() + 5) / 10) * 10;
            }

            // Passing true makes the plot re-read the series data, not only redraw.
            ResultPlotModel.InvalidatePlot(true);
        }

        /// <summary>The calculations with their enabled measurements (dotted); reverberation times on the right axis.</summary>
        private void ShowCalculations()
        {
            // The right-hand time axis is added only when AddAxes has just added the other two, so
            // it is added once and sits at Axes[2].
            if (AddAxes(CalculationsPlotModel))
                CalculationsPlotModel.Axes.Add(new LinearAxis
                {
                    Position = AxisPosition.Right, Key = TimeAxisKey, Title = "T / " + Groups.Unit(Group.Rt60)
                });

            CalculationsPlotModel.Series.Clear();
            foreach (var calculation in Calculations.Where(m => m.Data != null))
            {
                // Reverberation-time curves use the right axis in seconds; all others use the
                // default level axis.
                var key = calculation.IsRt60 ? TimeAxisKey : null;
                CalculationsPlotModel.Series.Add(Series(calculation, calculation.Block.Color, LineStyle.Solid, key));
                // Only enabled children with data are drawn, dotted in their calculation's colour,
                // so disabling a measurement removes its curve on the next redraw.
                foreach (var child in calculation.Children.Where(m => m.IsEnabled && m.Data != null))
                    CalculationsPlotModel.Series.Add(Series(child, calculation.Block.Color, LineStyle.Dot, key));
            }

            CalculationsPlotModel.InvalidatePlot(true);
        }

        /// <summary>Adds the frequency axis and the level axis (Axes[1]) to an empty model; true when added.</summary>
        private static bool AddAxes(PlotModel plotModel)
        {
            // Any existing axis makes this a no-op, so a model whose axes were already set up
            // keeps them unchanged.
            if (plotModel.Axes.Count > 0) return false;
            // The range 40 to 6300 Hz frames the 50 Hz to 5 kHz band centres with some space at
            // each end.
            plotModel.Axes.Add(new LogarithmicAxis
            {
                Position = AxisPosition.Bottom, Title = Resources.Text_Frequency, Minimum = 40, Maximum = 6300,
                MajorGridlineStyle = LineStyle.Solid
            });
            plotModel.Axes.Add(new LinearAxis { Position = AxisPosition.Left, MajorGridlineStyle = LineStyle.Solid });
            return true;
        }

        /// <summary>The measurement's bands as a line; Tag is the measurement, for highlighting.</summary>
        private static LineSeries Series(Measurement measurement, OxyColor color, LineStyle lineStyle, string yAxisKey)
        {
            // Solid lines get circle markers and dashed or dotted lines none; Tag carries the
            // measurement back from a clicked series.
            var series = new LineSeries
            {
                Title = measurement.Name, Tag = measurement, Color = color, LineStyle = lineStyle, StrokeThickness = 2,
                MarkerType = lineStyle == LineStyle.Solid ? MarkerType.Circle : MarkerType.None, YAxisKey = yAxisKey
            };
            // Data is matched to band centres by index; bands beyond the 21 frequencies are
            // ignored, a shorter array plots only its bands, and NaN or infinite values are left
            // out.
            for (var i = 0; i < Math.Min(measurement.Data.Length, Const.Frequencies.Length); i++)
                if (!double.IsNaN(measurement.Data[i]) && !double.IsInfinity(measurement.Data[i]))
                    series.Points.Add(new DataPoint(Const.Frequencies[i], measurement.Data[i]));
            return series;
        }
    }
}
