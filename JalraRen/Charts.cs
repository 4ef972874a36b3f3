/*
 * Keeps rolling time series for toolkit line charts. Each ChartSeries pairs an observable list of
 * (time, value) points with the index of the ReadBackValue it plots, a running time base, a point
 * limit and running extremes. SetChartSeriesSource points a chart at a new source and resets it,
 * SetSeriesLength derives the point limit from the shown range and the read interval, UpdateChart
 * appends one sample to each enabled chart per read cycle, and UpdateChartAxis widens the axes to
 * fit. Chart indices passed in are 1-based.
 */
using System;
using System.Collections.Generic;
using WelviNix;
using System.Windows.Controls.DataVisualization.Charting;
using System.Collections.ObjectModel;
using ZennoTec;

namespace JalraRen
{
    public static class Charts
    {
        public class ChartSeries
        {
            /// <summary>
            /// Points are (seconds since the series was reset, sampled value).
            /// </summary>
            public ObservableCollection<KeyValuePair<double, double>> series;
            /// <summary>
            /// Index into the ReadBackValue array; a negative value makes UpdateChart skip this
            /// chart.
            /// </summary>
            public Int16 iSeriesSourceValIdx;
            /// <summary>
            /// Running x position in seconds, advanced by the read interval on each sample.
            /// </summary>
            public double uiChartTimeBase;
            public bool bSeriesEnabled;
            /// <summary>
            /// Set one past the highest sample seen and one below the lowest, both starting at 0,
            /// so the range always includes 0; SetChartSeriesSource resets only the maximum.
            /// </summary>
            public int uiMaxValue;
            public int uiMinValue;
            /// <summary>
            /// Point limit; it stays 0 until SetSeriesLength runs.
            /// </summary>
            public ushort uiSeriesLength;

            public ChartSeries(ObservableCollection<KeyValuePair<double, double>> _series, Int16 _iSeriesSourceValIdx, ushort _uiChartTimeBase, bool _bSeriesEnabled)
            {
                this.series = _series;
                bSeriesEnabled = _bSeriesEnabled;
                iSeriesSourceValIdx = _iSeriesSourceValIdx;
                uiChartTimeBase = _uiChartTimeBase;
                uiMaxValue = 0;
                uiMinValue = 0;
                uiSeriesLength = 0;
            }
        }

        public static void SetChartSeriesSource(ChartSeries[] saChartSeries, ushort uiChartIdx, Int16 iReadbackValueIdx, bool bSeriesEnabled)
        {
            // uiChartIdx is 1-based; passing 0 gives index -1 and throws.
            saChartSeries[uiChartIdx - 1].uiChartTimeBase = 0;
            saChartSeries[uiChartIdx - 1].series.Clear();
            saChartSeries[uiChartIdx - 1].bSeriesEnabled = bSeriesEnabled;
            saChartSeries[uiChartIdx - 1].iSeriesSourceValIdx = iReadbackValueIdx;
            saChartSeries[uiChartIdx - 1].uiMaxValue = 0;
        }

        public static void UpdateChart(ChartSeries[] saChartSeries, ushort readInterval, ReadBackValue[] saReadBackValues)
        {
            double dStep;

            // readInterval is in milliseconds; for example 500 gives a step of 0.5 s on the x
            // axis.
            dStep = readInterval / (double)1000;

            System.GC.Collect();

            //Adding the result to the dataseries of the chart
            Action<ChartSeries> ixx = (chart) =>
            {
                if (chart.bSeriesEnabled == true && chart.iSeriesSourceValIdx >= 0) //only for enabled and on
                {
                    chart.uiChartTimeBase += dStep;
                    // The source index is cast to byte, so only entries 0 to 255 can be reached.
                    dynamic g = Convert.ToDouble(saReadBackValues[(byte)chart.iSeriesSourceValIdx].Value);
                    chart.series.Add(new KeyValuePair<double, double>(chart.uiChartTimeBase, (double)g));
                    // Drops the oldest point once the count reaches uiSeriesLength, so at most
                    // uiSeriesLength - 1 points remain; with the default length of 0, each new
                    // point is removed at once.
                    if (chart.series.Count >= chart.uiSeriesLength) chart.series.RemoveAt(0);

                    if (chart.uiMaxValue < saReadBackValues[(byte)chart.iSeriesSourceValIdx].Value)
                    {
                        // The cast truncates toward zero before the 1 is added: 7.6 gives a
                        // maximum of 8, and a minimum sample of -3.4 gives -4.
                        chart.uiMaxValue = (int)saReadBackValues[(byte)chart.iSeriesSourceValIdx].Value + 1;
                    }
                    if (chart.uiMinValue > saReadBackValues[(byte)chart.iSeriesSourceValIdx].Value)
                    {
                        chart.uiMinValue = (int)saReadBackValues[(byte)chart.iSeriesSourceValIdx].Value - 1;
                    }
                }
            };

            foreach (ChartSeries b in saChartSeries) //for every chart
            {
                ixx(b);

            }
        } //UpdateChart


        public static void SetSeriesLength(ChartSeries[]saChartSeries, ushort uiChartIdx, ushort uiChartRange, ushort readInterval)
        {
            ushort uiChartPts;
            int uiRemovePts;
            
            if(readInterval > 0)
            {
                // Points needed to cover uiChartRange seconds at readInterval ms, plus 10 percent,
                // in integer arithmetic: 60 s at 500 ms gives 60000 / 500 * 110 / 100 = 132.
                // Results above 65535 wrap in the ushort cast, and a zero interval leaves the
                // length unchanged.
                saChartSeries[uiChartIdx - 1].uiSeriesLength = (ushort)((uint)(uiChartRange*1000) / readInterval *110 / 100);
            }

            uiChartPts = (ushort)saChartSeries[uiChartIdx - 1].series.Count;
            // Negative when the series is already shorter than the limit, in which case the loop
            // removes nothing.
            uiRemovePts = uiChartPts - saChartSeries[uiChartIdx - 1].uiSeriesLength;

            for (int i = 0; i < uiRemovePts; ++i)
            {
                saChartSeries[uiChartIdx - 1].series.RemoveAt(0);
            }
        }

        //---------------------------------
        public static void UpdateChartAxis(ushort uiCount, int uiMaxVal, int uiMinVal, LinearAxis chartAxisX, LinearAxis chartAxisY, double rangeInMinutes)
        {
            // Axes only ever grow. X moves to end at uiCount and keeps a window of 60 *
            // rangeInMinutes, so uiCount 300 with a range of 2 gives 180 to 300.
            if (uiCount > (chartAxisX.Maximum))
            {
                chartAxisX.Maximum = uiCount;
                chartAxisX.Minimum = chartAxisX.Maximum - (ushort)(60 * rangeInMinutes); //Reflece the object range setting for minimum range
            }

            if (uiMaxVal > chartAxisY.Maximum)
            {
                // Y is scaled by 1.2 past a new extreme and never shrinks back.
                chartAxisY.Maximum = uiMaxVal * 1.2;
            }

            if (uiMinVal < chartAxisY.Minimum)
            {
                chartAxisY.Minimum = uiMinVal * 1.2;
            }
        }
        //---------------------------------


    }

}
