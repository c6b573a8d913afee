/*
 * Builds OxyPlot PlotModels that overlay a SYVOLIA time series, drawn as a dashed line, on the
 * matching LF series, drawn as hollow square markers, both taken from a CoupledTimeSeries. Each
 * public builder copies and unit-converts the LF values, turns each value list into a LineSeries
 * plus its value range through getCtsSeries, and styles it. It then feeds the combined range to
 * RoundupAxisMinMaxIntervalValues to fix the Y axis limits. Series reach their axes and legends
 * only through string keys: "X" and "Y" for the axes, and syvoliaLegendKey and lfLegendKey for the
 * per-zone legends, so those strings must stay in step across the helpers.
 */
using CForce2.Engine;
using CForce2.Engine.Controller;
using CForce2.ViewModels;
using OxyPlot;
using OxyPlot.Annotations;
using OxyPlot.Axes;
using OxyPlot.Legends;
using OxyPlot.Series;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Linq;
using static CForce2.Engine.Controller.CONSTS;

namespace CForce2.Gui {
    public class OxyPlotModelFactory {

        /// <summary>
        /// Seconds per day. getCtsSeries multiplies the day-based times by it so they match the X
        /// axis, which is titled in seconds; 0.5 day plots at 43200.
        /// </summary>
        const double factorS = 86400.0;
        /// <summary>
        /// Shared by the legend from addSYVOLIALegendToPlot and the per-perforation SYVOLIA series,
        /// which set their LegendKey to it.
        /// </summary>
        private const string syvoliaLegendKey = "SYVOLIA";
        /// <summary>
        /// Used twice: as the Key of the per-zone LF legend and as the Title of the whole-well LF
        /// series.
        /// </summary>
        private const string lfLegendKey = "LedaFlow";

        /// <summary>
        /// True when x has no fractional part, e.g. 40.0 but not 0.5.
        /// </summary>
        static bool IsInteger(double x) => x == Math.Floor(x);

        // get intevals and min and max
        static double GetNiceNumber(double x, int round) {
            // Rounds x to 1, 2, 5 or 10 times its power of ten; a zero or negative x gives NaN,
            // which RoundupAxisMinMaxIntervalValues checks for at its end. For x = 37 the mantissa
            // is 3.7 and both modes give 50; for x = 2.3 rounding gives 2, while the upward mode
            // gives 5.
            if (x <= 0) {
                return Double.NaN;
            }
            //Get the order
            int exp = (int)Math.Floor(Math.Log10(x));
            //The result should be between 1 and 10
            double mantissa = x / Math.Pow(10, exp);
            double niceMantissa;

            // Nearest mode: the thresholds 1.5, 3 and 7 split the mantissa range, so 1.4 maps to 1
            // and 7.0 maps to 10.
            if (round != 0) {
                if (mantissa - 1.5 < 0) {
                    niceMantissa = 1;
                } else if (mantissa - 3.0 < 0) {
                    niceMantissa = 2;
                } else if (mantissa - 7.0 < 0) {
                    niceMantissa = 5;
                } else {
                    niceMantissa = 10;
                }
            } else {
                // Upward mode takes the smallest of 1, 2, 5 and 10 not below the mantissa, so the
                // step never ends up smaller than requested.
                if (mantissa - 1.0 <= 0) {
                    niceMantissa = 1;
                } else if (mantissa - 2.0 <= 0) {
                    niceMantissa = 2;
                } else if (mantissa - 5.0 <= 0) {
                    niceMantissa = 5;
                } else {
                    niceMantissa = 10;
                }
            }
            return niceMantissa * Math.Pow(10, exp);
        }

        //numTicks for the ticks including
        //both top and bottom ticks and at least one interval in between.
        //Hence to get at least two intervals, 
        //numTicks must be at least 3.
        // i.e., numTicks <= 2 is not practical
        static void RoundupAxisMinMaxIntervalValues(int numTicks, float min, float max,
                                                   ref float roundMin, ref float roundMax, ref float interval) {
            // Keeps the caller's bounds because min and max may be widened below; the final checks
            // compare against these originals. Results leave only through the ref parameters.
            float localMin = min;
            float localMax = max;
            // numTicks - 1 is the divisor in the step computation, so a count below 2 is replaced
            // by 6.
            if (numTicks <= 1) {
                numTicks = 6;
            }

            // An all-zero range has no span to scale, so a fixed 0 to 1 axis in quarters is
            // returned.
            if (min == 0 && max == 0) {
                roundMin = 0.0f;
                roundMax = 1.0f;
                interval = 0.25f;
                return;
            }
            // Bounds count as identical when their spread is under 1e-4 of the magnitude of their
            // sum, or of max when the sum is zero; 100 and 100.005 give 0.005 / 200.005, about
            // 2.5e-5, so they count.
            bool identical = false;
            if ((max + min) != 0) {
                if (Math.Abs(max - min) / Math.Abs(max + min) < 1.0E-4) {
                    identical = true;
                }
            } else if (max != 0) {
                if (Math.Abs(max - min) / Math.Abs(max) < 1.0E-4) {
                    identical = true;
                }
            } else if (Math.Abs(max - min) / Math.Abs(min) < 1.0E-4) {
                identical = true;
            }
            // Pads a near-flat range by 2.5 percent, moving each bound away from the other
            // whatever its sign: 100 and 100 become 97.5 and 102.5, while -100 and -100 become
            // -102.5 and -97.5.
            if (identical) {
                if (min >= 0.0) {
                    min *= 0.975f;
                } else {
                    min *= 1.025f;
                }
                if (max >= 0.0) {
                    max *= 1.025f;
                } else {
                    max *= 0.975f;
                }
            }

            double ymin = min;
            double ymax = max;
            // Rounds the span, splits it into numTicks - 1 intervals and rounds that share up to a
            // nice step. With 11 ticks and a range of 0 to 37, the span 37 becomes 50, 50 / 10 = 5
            // stays 5, and the axis runs from 0 to 40.
            double ystep = GetNiceNumber(GetNiceNumber(ymax - ymin, 1) / (numTicks - 1), 0);
            // Floor and Ceiling snap both bounds outward to whole multiples of the step, so the
            // data stays inside the axis.
            double graphyMin = Math.Floor(ymin / ystep) * ystep;
            double graphyMax = Math.Ceiling(ymax / ystep) * ystep;
            roundMin = (float)graphyMin;
            roundMax = (float)graphyMax;
            interval = (float)ystep;
            // When both snapped bounds are whole numbers, the step is rebuilt from the integer
            // part of step times (numTicks - 1), raised to at least 1. A step of 5 with 11 ticks
            // gives 50 / 10 = 5 unchanged, while a step of 0.05 truncates to 0, is raised to 1,
            // and becomes 0.1.
            if (IsInteger(graphyMin) && IsInteger(graphyMax)) {
                int truncatedSpan = (int)(ystep * (numTicks - 1));
                if (truncatedSpan <= 0) {
                    truncatedSpan = 1;
                }
                ystep = (double)truncatedSpan / (numTicks - 1);
                roundMin = (float)graphyMin;
                roundMax = (float)graphyMax;
                interval = (float)ystep;
            }
            //graphyMin / roundMin and graphyMax / roundMax 
            //are usually the same directly derived from calculations above.
            //but they will be distinct when both min and max are really the same (identical)
            //and, if both are zero, they will be zero after calculations above
            if (localMin < roundMin) {
                // Widens the range by one interval when the caller's original minimum lies below
                // the rounded one; the next check does the same for the maximum.
                roundMin = roundMin - interval;
            }
            if (localMax > roundMax) {
                roundMax = roundMax + interval;
            }
            // NaN, infinite and near-zero minima become exactly 0. float.Equals, unlike ==, treats
            // NaN as equal to NaN, so the first test does detect NaN.
            if (roundMin.Equals(float.NaN) || Double.IsInfinity(roundMin) || Math.Abs(roundMin) < 1.0E-12) {
                //roundenough to zero          
                roundMin = 0.0f;
            }
            // A bad or collapsed maximum becomes the minimum plus one interval, or plus 10 when
            // the interval is unusable too.
            if (roundMax.Equals(float.NaN) || Double.IsInfinity(roundMax) || Math.Abs(roundMax - roundMin) < 1.0E-12) {
                //when both min and max are really zeros, 
                // roundMax now should also be zero; it is not, when they are identical
                if (!interval.Equals(float.NaN) &&
                       !Double.IsInfinity(interval) &&
                       !(Math.Abs(interval) < 1.0E-12)) {
                    roundMax = roundMin + interval;
                } else {
                    //both roundMin and roundMax are really zero, 
                    //and interval is either NaN or 0 (coulde not happen now)
                    roundMax = roundMin + 10;
                }
            }
            // An interval that is still unusable becomes a tenth of the final span, so 0 to 10
            // gives 1.
            if (interval.Equals(float.NaN) || Double.IsInfinity(interval) || Math.Abs(interval) < 1.0E-12) {
                //interval is still not defined
                //divided by 10 is necessary to leave enough room for slope lines etc
                interval = (roundMax - roundMin) / 10.0f;
            }
        }

        /// <summary>
        /// Converts the list in place from the flow simulator's fixed units to syvoliaUnit, choosing
        /// the conversion by the property's position in strSyvoliaNames; any other property leaves it
        /// unchanged. Callers pass a copy, so the stored values keep their own units.
        /// </summary>
        public static void lstLFValuesUnitConverted(string syvoliaProp, string syvoliaUnit, ref List<double> lstLfValues) {
            // Entries 1 and 3 share the pressure conversion, and entries 4 and 5 share the
            // conversion from kg/m3; the list keeps its length and order.
            if (syvoliaProp == CoupledTimeSeries.strSyvoliaNames[0]) {
                for (int i = 0; i < lstLfValues.Count; i++) {
                    lstLfValues[i] = CONSTS.multiUnitConversion(lstLfValues[i], CONSTS.cfSTGUnit, syvoliaUnit);
                }
            } else if (syvoliaProp == CoupledTimeSeries.strSyvoliaNames[1] || syvoliaProp == CoupledTimeSeries.strSyvoliaNames[3]) {
                for (int i = 0; i < lstLfValues.Count; i++) {
                    lstLfValues[i] = CONSTS.singlePressureConversion(lstLfValues[i], CONSTS.cfPUnit, syvoliaUnit);
                }
            } else if (syvoliaProp == CoupledTimeSeries.strSyvoliaNames[2]) {
                for (int i = 0; i < lstLfValues.Count; i++) {
                    lstLfValues[i] = CONSTS.singleTemperatureConversion(lstLfValues[i], CONSTS.cfTUnit, syvoliaUnit);
                }
            } else if (syvoliaProp == CoupledTimeSeries.strSyvoliaNames[4] || syvoliaProp == CoupledTimeSeries.strSyvoliaNames[5]) {
                for (int i = 0; i < lstLfValues.Count; i++) {
                    lstLfValues[i] = CONSTS.multiUnitConversion(lstLfValues[i], "kg/m3", syvoliaUnit);
                }
            }
        }

        /// <summary>
        /// Styles a SYVOLIA series as a dashed line without markers. The whole-well form is blue
        /// and thick; the per-perforation form is thinner and takes its colour from idxColor, so it
        /// pairs with the LF zone series of the same index. XAxisKey and YAxisKey must equal the
        /// Keys set in addAXAxisToPlot and addAYAxisToPlot.
        /// </summary>
        private static void formatGEMSeries(LineSeries lineSeries, bool bWell=true, int idPerf=1, int idxColor=0) {
            if(bWell) {
                lineSeries.Title = "GEM";
                lineSeries.Color = OxyColors.Blue;
                lineSeries.StrokeThickness = 4;
            } else {
                lineSeries.Title = $"PERF {idPerf}";
                lineSeries.StrokeThickness = 2;
                lineSeries.Color = OxyPlotControllerFactory.gemSeriesColor(idxColor);
            }
            lineSeries.LineStyle = OxyPlot.LineStyle.Dash;
            lineSeries.MarkerType = OxyPlot.MarkerType.None;
            lineSeries.XAxisKey = "X";
            lineSeries.YAxisKey = "Y";
        }
        /// <summary>
        /// Styles an LF series as markers only, with no line: white-filled squares whose stroke
        /// takes the series colour. The whole-well form has larger markers and thicker strokes than
        /// the per-zone form, which draws its colour from ledaFlowSeriesColor by idxColor.
        /// </summary>
        private static void formatLFSeries(LineSeries lineSeries, bool bWell = true, int idZone=1, int idxColor=0) {
            if (bWell) {
                lineSeries.Title = lfLegendKey;
                lineSeries.StrokeThickness = 2;
                lineSeries.Color = OxyColors.MediumVioletRed;
                lineSeries.MarkerSize = 5;
                lineSeries.MarkerStroke = OxyColors.MediumVioletRed;
                lineSeries.MarkerStrokeThickness = 2;
            } else {
                lineSeries.Title = $"ZONE {idZone}";
                lineSeries.StrokeThickness = 1;
                lineSeries.Color = OxyPlotControllerFactory.ledaFlowSeriesColor(idxColor);
                lineSeries.MarkerSize = 3;
                lineSeries.MarkerStroke = OxyPlotControllerFactory.ledaFlowSeriesColor(idxColor);
                lineSeries.MarkerStrokeThickness = 1;
            }
            lineSeries.LineStyle = OxyPlot.LineStyle.None;
            lineSeries.MarkerType = OxyPlot.MarkerType.Square;
            lineSeries.MarkerFill = OxyColors.White;
            lineSeries.XAxisKey = "X";
            lineSeries.YAxisKey = "Y";
        }
        /// <summary>
        /// Right-top legend outside the plot area, listing the series whose LegendKey is
        /// syvoliaLegendKey.
        /// </summary>
        private static void addSYVOLIALegendToPlot(PlotModel pm) {
            Legend legend = new Legend() {
                LegendPlacement = LegendPlacement.Outside,
                LegendPosition = LegendPosition.RightTop,
                LegendItemAlignment = HorizontalAlignment.Left,
                LegendOrientation = LegendOrientation.Vertical,
                LegendMaxWidth = 120,
                LegendFontSize = 10,
                LegendTitleFontSize = 10,
                LegendTitleFontWeight = 700,
                LegendTitle = "GEM-to-LedaFlow",
                AllowUseFullExtent = true,
                Key = syvoliaLegendKey,
            };
            pm.Legends.Add(legend);
        }
        /// <summary>
        /// Same layout as the SYVOLIA legend but at right-middle and keyed by lfLegendKey, so the
        /// two per-zone lists stack on the right.
        /// </summary>
        private static void addLedaFlowLegendToPlot(PlotModel pm) {
            Legend legend = new Legend() {
                LegendPlacement = LegendPlacement.Outside,
                LegendPosition = LegendPosition.RightMiddle,
                LegendItemAlignment = HorizontalAlignment.Left,
                LegendOrientation = LegendOrientation.Vertical,
                LegendMaxWidth = 120,
                LegendFontSize = 10,
                LegendTitleFontSize = 10,
                LegendTitleFontWeight = 700,
                LegendTitle = "LedaFlow-to-GEM",
                AllowUseFullExtent = true,
                Key = lfLegendKey,
            };
            pm.Legends.Add(legend);
        }

        /// <summary>
        /// Wide horizontal legend above the plot for the whole-well pair; it sets no Key, so it
        /// takes the series that set no LegendKey.
        /// </summary>
        private static void addLegendToPlot(PlotModel pm) {
            Legend legend = new Legend() {
                LegendPlacement = LegendPlacement.Outside,
                LegendPosition = LegendPosition.TopCenter,
                LegendItemAlignment = HorizontalAlignment.Left,
                LegendOrientation = LegendOrientation.Horizontal,
                LegendMaxWidth = 3000,
                LegendMaxHeight = 450,
                LegendFontSize = 12,
                LegendTitleFontSize = 12,
                LegendTitleFontWeight = 700,
                AllowUseFullExtent = true,
            };
            pm.Legends.Add(legend);
        }
        /// <summary>
        /// X axis keyed "X" with no fixed limits, so OxyPlot fits it to the data.
        /// </summary>
        private static void addAXAxisToPlot(PlotModel pm) {
            LinearAxis xAxis = new LinearAxis() {
                Position = AxisPosition.Bottom,
                AxislineThickness = 3,
                TitleFontSize = 15,
                Title = "Time from Coupling Start (s)",
                Key = "X"
            };
            pm.Axes.Add(xAxis);
        }

        /// <summary>
        /// Y axis keyed "Y", pinned to the limits from RoundupAxisMinMaxIntervalValues so that
        /// every series shares one scale.
        /// </summary>
        private static void addAYAxisToPlot(PlotModel pm, double yMin, double yMax, string yTitle) {
            LinearAxis yAxis = new LinearAxis() {
                Position = AxisPosition.Left,
                Minimum = yMin, Maximum = yMax,
                Title = yTitle,
                AxislineThickness = 3,
                TitleFontSize = 15,
                Key = "Y"
            };
            pm.Axes.Add(yAxis);
        }
        /// <summary>
        /// Builds the plot in two modes that can combine: the whole-well pair when bPerfZone is
        /// false or the series is well-only, and one SYVOLIA/LF pair per perforation when bPerfZone
        /// is set and the series is zone-only. Times come from the caller in days, and lfValueFlags
        /// hides LF points whose flag is false. The Y range accumulates over every added series
        /// before it is rounded.
        /// </summary>
        public static PlotModel GetPm_CoupledTimeSeries(CoupledTimeSeries cts,
            List<double> syvoliaTimesDay, List<double> lfTimesDay,
            List<bool> lfValueFlags,
            bool bPerfZone=false) {
            bool bWell = cts.plotWellOnly();
            bool bZone = cts.plotZoneLayerOnly();
            // Passed to getCtsSeries to shift the SYVOLIA values against their times.
            int nSyvoliaOffSet = cts.plotSYVOLIADataOffset();

            PlotModel pm = new PlotModel() { Title = cts.DisplayName, };
            // add series
            List<double> ledaFlowValues;
            List<bool> ledaFlowValueFlags = new List<bool>(lfValueFlags);
            // Starts at opposite extremes so the first Math.Min and Math.Max take series values.
            // If no series is added, they stay there, and the float casts below turn them into
            // infinities.
            double yMin = double.MaxValue;
            double yMax = double.MinValue;

            // also add legend
            if (!bPerfZone | bWell) {
                // Whole-well pair. The LF values are copied before conversion so
                // cts.LedaFlowValues keeps its units.
                addLegendToPlot(pm);
                ledaFlowValues = new List<double>(cts.LedaFlowValues);
                lstLFValuesUnitConverted(cts.SyvoliaPropertyName, cts.SyvoliaValueUnit, ref ledaFlowValues);
                // The SYVOLIA values get the offset but no flags; the LF call below uses offset 0
                // and the flags.
                var retTuple = getCtsSeries(true, syvoliaTimesDay, cts.SyvoliaValues,
                    null, nSyvoliaOffSet);
                LineSeries lineSeriesSYVOLIA = retTuple.series;
                double syvoliaMin = retTuple.Item2;
                double syvoliaMax = retTuple.Item3;

                formatGEMSeries(lineSeriesSYVOLIA);
                pm.Series.Add(lineSeriesSYVOLIA);
                retTuple = getCtsSeries(false, lfTimesDay, ledaFlowValues,
                    ledaFlowValueFlags, 0);
                LineSeries lineSeriesLF = retTuple.series;
                double lfMin = retTuple.Item2;
                double lfMax = retTuple.Item3;
                formatLFSeries(lineSeriesLF);
                pm.Series.Add(lineSeriesLF);

                yMin = Math.Min(syvoliaMin, lfMin);
                yMax = Math.Max(syvoliaMax, lfMax);
            }
            int idxColor = 0;
            // The per-perforation series go into the two keyed legends; when the whole-well branch
            // also ran, they share the plot and the Y range with it.
            if (bPerfZone & bZone) {
                // different legend for series in differnt zones
                addSYVOLIALegendToPlot(pm);
                addLedaFlowLegendToPlot(pm);
                // LedaFlowZoneValues holds one list per zone and is indexed by physical zone
                // number minus 1.
                int nPerfZone = cts.LedaFlowZoneValues.Count;
                if (nPerfZone == 1) {
                    nPerfZone = 0;
                    // cts.LedaFlowZoneValues.Count = 1 means there is just one entry for whole well; 
                    // which is convenient for ploting the whole well
                }
                // Perforations count up while zones count down: with 3 zones, perforation 1 pairs
                // with zone 3, 2 with 2, and 3 with 1.
                for (int idPerf = 1; idPerf <= nPerfZone; idPerf++) {
                    int idZone = nPerfZone - idPerf + 1;
                    // lstLFZonePhysical remaps the zone only when it has exactly one entry per
                    // zone; a list {4, 5, 6} with 3 zones maps idZone 3 to physical zone 6. The
                    // result indexes LedaFlowZoneValues, so it must lie between 1 and that list's
                    // count.
                    int idZonePhysical = (cts.WellCouple.lstLFZonePhysical != null
                        && cts.WellCouple.lstLFZonePhysical.Count == nPerfZone) ?
                        cts.WellCouple.lstLFZonePhysical[idZone - 1] : idZone;
                    // SyvoliaPerfValues must hold at least one list per perforation; empty lists are
                    // skipped.
                    if (cts.SyvoliaPerfValues[idPerf - 1].Count > 0) {
                        var retTuple = getCtsSeries(true, syvoliaTimesDay, cts.SyvoliaPerfValues[idPerf - 1], 
                            null, nSyvoliaOffSet);
                        
                        LineSeries lineSeriesSYVOLIA = retTuple.series;
                        formatGEMSeries(lineSeriesSYVOLIA, false, idPerf, idxColor);
                        // Replaces the title from formatGEMSeries so the legend names both the
                        // perforation and its zone.
                        lineSeriesSYVOLIA.Title = $"PERF{idPerf}-Zone{idZonePhysical}";
                        double syvoliaMin = retTuple.Item2, syvoliaMax = retTuple.Item3;
                        lineSeriesSYVOLIA.LegendKey = syvoliaLegendKey;
                        pm.Series.Add(lineSeriesSYVOLIA);

                        yMin = Math.Min(syvoliaMin, yMin); yMax = Math.Max(syvoliaMax, yMax);
                    }

                    if (cts.LedaFlowZoneValues[idZonePhysical - 1].Count > 0) {
                        ledaFlowValues = new List<double>(cts.LedaFlowZoneValues[idZonePhysical - 1]);
                        lstLFValuesUnitConverted(cts.SyvoliaPropertyName, cts.SyvoliaValueUnit, ref ledaFlowValues);
                        // Each zone gets a fresh copy of the same lfValueFlags, so every zone
                        // hides the same time steps.
                        ledaFlowValueFlags = new List<bool>(lfValueFlags);

                        var retTuple = getCtsSeries(false, lfTimesDay, ledaFlowValues,
                                                    ledaFlowValueFlags, 0);
                        LineSeries lineSeriesLF = retTuple.series;
                        double lfMin = retTuple.Item2, lfMax = retTuple.Item3;
                        formatLFSeries(lineSeriesLF, false, idZonePhysical, idxColor);
                        lineSeriesLF.Title = $"Zone{idZonePhysical}-PERF{idPerf}";
                        lineSeriesLF.LegendKey = lfLegendKey;
                        pm.Series.Add(lineSeriesLF);

                        yMin = Math.Min(lfMin, yMin); yMax = Math.Max(lfMax, yMax);
                    }
                    // Advances once per perforation, whether or not either series was added, so a
                    // perforation and its zone share one colour index.
                    idxColor++;
                }
            }
            // 11 ticks give ten intervals over the combined range.
            float yMinF = (float)yMin, yMaxF = (float)yMax;
            float roundMin = 0, roundMax = 0, interval = 0;
            RoundupAxisMinMaxIntervalValues(11, yMinF, yMaxF, ref roundMin, ref roundMax,
                                            ref interval);

            addAXAxisToPlot(pm);
            // Names the property and the unit the LF values were converted to.
            string yTitle = cts.SyvoliaPropertyName + " (" + cts.SyvoliaValueUnit + ")";
            addAYAxisToPlot(pm, roundMin, roundMax, yTitle);

            return pm;
        }
        /// <summary>
        /// Maps a point count to a stride that grows with the count: 50 points give 1, 100 give 2,
        /// 300 give 4, 1000 give 10, and 50000 or more give 100.
        /// </summary>
        private static int calMarkerIntervals(int nPoints) {
            if (nPoints <= 50) {
                return 1;
            } else if (nPoints <= 100) {
                return 2;
            } else if (nPoints < 300) {
                return 3;
            } else if (nPoints < 600) {
                return 4;
            } else if (nPoints < 1000) {
                return 5;
            } else if (nPoints < 5000) {
                return 10;
            } else if (nPoints < 10000) {
                return 20;
            } else if (nPoints < 50000) {
                return 50;
            } else {
                return 100;
            }
        }

        /// <summary>
        /// Turns paired time and value lists into a LineSeries and returns it with the minimum and
        /// maximum of the values. Each point's X is its time in days times factorS, and its Y is
        /// the value yOffSYVOLIA steps earlier, so with offset 1 the time at index 1 shows the
        /// value at index 0. A null list, or one with fewer than two entries, gives an empty series
        /// with a 0 to 1 range.
        /// </summary>
        private static (LineSeries series, double, double) getCtsSeries(bool bSYVOLIA,
            List<double> xseries, List<double> yseries,
            List<bool> yPltFlags=null,  int yOffSYVOLIA=0) {
            // Fixed at 1 here, so every time step is visited.
            int markerIntervals = 1;
            double yMin, yMax;
            LineSeries lineSeries = new LineSeries();
            if (xseries == null || xseries.Count < 2 ||
                yseries == null || yseries.Count < 2) {
                return (lineSeries, 0, 1);
            }
            
            int idxStart = 0;
            int yIdx = 0;
            yMin = yseries[0]; yMax = yseries[0];
            // need to remove the first zero step as 00:00:00 is also there
            if (bSYVOLIA) {
                // SYVOLIA series skip index 0 for their points and seed the range from index 1;
                // other series start at index 0.
                yMin = yMax = yseries[1];
                idxStart = 1;
            }
            bool bUseFilter = false;
            // Flags apply only when there is one per value; a flag list of any other length is
            // ignored, and all points are drawn.
            if (yPltFlags != null && yPltFlags.Count == yseries.Count) {
                bUseFilter = true;
            }
            if (bUseFilter) {
                // The flag is read at the shifted value index yIdx, not at the time index i.
                for (int i = idxStart; i < xseries.Count; i += markerIntervals) {
                    yIdx = (i - yOffSYVOLIA);
                    if (yIdx < 0 ||
                        yIdx >= yPltFlags.Count) {
                        continue;
                    }
                    if (!yPltFlags[yIdx]) {
                        continue;
                    }
                    if (yIdx >= yseries.Count) {
                        continue;
                    }
                    lineSeries.Points.Add(new DataPoint(xseries[i] * factorS, yseries[yIdx]));
                }
            } else {
                // Time steps whose shifted index falls before the first value or past the last are
                // skipped, so the series can have fewer points than there are times.
                for (int i = idxStart; i < xseries.Count; i += markerIntervals) {
                    yIdx = (i - yOffSYVOLIA);
                    if (yIdx < 0 ||
                        yIdx >= yseries.Count) {
                        continue;
                    }
                    lineSeries.Points.Add(new DataPoint(xseries[i] * factorS, yseries[yIdx]));
                }
            }
            // The range runs from idxStart minus the offset, but not below 0, up to the shorter
            // list's length, and reads every value there, including ones whose flag hid the point.
            // For a SYVOLIA series, offset 1 starts it at 0, while offset 0 starts it at 1 and
            // leaves out the zero-time value.
            int numPoints = Math.Min(yseries.Count, xseries.Count);
            for (int i = Math.Max(idxStart - yOffSYVOLIA, 0); i < numPoints; i++) {
                if (yMin > yseries[i]) { yMin = yseries[i]; }
                if (yMax < yseries[i]) { yMax = yseries[i]; }
            }

            return (lineSeries, yMin, yMax);
        }

        /// <summary>
        /// Builds the whole-well plot from the times and flags stored in cts. It picks the SYVOLIA
        /// shift itself: 1 for the property at strSyvoliaNames[3], otherwise 0. Both series are
        /// styled inline rather than through formatGEMSeries and formatLFSeries, with slightly
        /// different widths and marker size.
        /// </summary>
        public static PlotModel GetPm_CoupledTimeSeries(CoupledTimeSeries cts) {
            int yOffSYVOLIA = 0;
            if (cts.SyvoliaPropertyName == CoupledTimeSeries.strSyvoliaNames[3]) {
                yOffSYVOLIA = 1;
            }

            List<double> ledaFlowValues = new List<double>(cts.LedaFlowValues);
            lstLFValuesUnitConverted(cts.SyvoliaPropertyName, cts.SyvoliaValueUnit, ref ledaFlowValues);
            List<bool> ledaFlowValueFlags = new List<bool>(cts.LedaFlowValueFlags);
            int idxPlotProperty = cts.idxPlotProperty();
            // add series
            var retTuple = getCtsSeries(true, cts.SyvoliaTimes, cts.SyvoliaValues,
                null, yOffSYVOLIA);
            LineSeries lineSeriesSYVOLIA = retTuple.series;
            double syvoliaMin = retTuple.Item2;
            double syvoliaMax = retTuple.Item3;
            lineSeriesSYVOLIA.Title = "GEM";
            lineSeriesSYVOLIA.Color = OxyColors.Blue;
            lineSeriesSYVOLIA.StrokeThickness = 3;
            lineSeriesSYVOLIA.LineStyle = OxyPlot.LineStyle.Dash;
            lineSeriesSYVOLIA.MarkerType = OxyPlot.MarkerType.None;
            lineSeriesSYVOLIA.XAxisKey = "X";
            lineSeriesSYVOLIA.YAxisKey = "Y";
            retTuple = getCtsSeries(false, cts.LedaFlowTimes, ledaFlowValues, 
                ledaFlowValueFlags, 0);
            LineSeries lineSeriesLF = retTuple.series;
            double lfMin = retTuple.Item2;
            double lfMax = retTuple.Item3;
            lineSeriesLF.Title = lfLegendKey;
            lineSeriesLF.Color = OxyColors.MediumVioletRed;
            lineSeriesLF.StrokeThickness = 1;
            lineSeriesLF.LineStyle = OxyPlot.LineStyle.None;
            lineSeriesLF.MarkerType = OxyPlot.MarkerType.Square;
            lineSeriesLF.MarkerSize = 4;
            lineSeriesLF.MarkerFill = OxyColors.White;
            lineSeriesLF.MarkerStroke = OxyColors.MediumVioletRed;
            lineSeriesLF.MarkerStrokeThickness = 2;
            lineSeriesLF.XAxisKey = "X";
            lineSeriesLF.YAxisKey = "Y";

            // getCtsSeries returns 0 to 1 for a series too short to plot, and that still widens
            // the axis: SYVOLIA values of 5 to 10 with no LF points give 0 to 10.
            double yMin = Math.Min(syvoliaMin, lfMin);
            double yMax = Math.Max(syvoliaMax, lfMax);

            float yMinF = (float)yMin, yMaxF = (float)yMax;
            float roundMin = 0, roundMax = 0, interval = 0;
            RoundupAxisMinMaxIntervalValues(11, yMinF, yMaxF, ref roundMin, ref roundMax, 
                                            ref interval);

            PlotModel pm = new PlotModel() { Title = cts.DisplayName, };
            addAXAxisToPlot(pm);
            string yTitle = cts.SyvoliaPropertyName + " (" + cts.SyvoliaValueUnit + ")";
            addAYAxisToPlot(pm, roundMin, roundMax, yTitle);

            // Series are drawn in the order added, so the dashed lineSeriesSYVOLIA line is painted
            // over the markers.
            pm.Series.Add(lineSeriesLF);
            pm.Series.Add(lineSeriesSYVOLIA);
            addLegendToPlot(pm);

            return pm;
        }
    }

}
