/*
 * Keeps a shared list of chart controls and drives them by name. InitializeExistingChart registers
 * a control once, recording its grid cell, size and margin and setting its Name, which
 * Chart_SetInterval, Chart_Start and Chart_Stop later match against. Measured values come in
 * through AddValue_ToChart_Auto, which stamps each one with the milliseconds since the chart's
 * StartTime and appends it to each series whose line name equals the value name. It then calls
 * UpdateTimeline so that each series keeps a sliding window bounded by SelectedTimebase. The
 * AddValueProcess overloads split a series' colon-separated line name and link matching
 * ReadBackValue objects into the chart's RefList under its SelectedValue.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.DataVisualization.Charting;
using System.ComponentModel;
using System.Printing;

using ZennoTec;

namespace WelviNix
{
    public class ChartManager : System.ComponentModel.INotifyPropertyChanged
    {

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string name)
        {
            // The handler is copied to a local first, so an unsubscribe on another thread between
            // the null check and the call cannot leave a null delegate to invoke.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }

        }

        //**********************************************************************************
        //for single or multiple charts use same list
        private ObservableCollection<ChartUserControl> managedCharts = new ObservableCollection<ChartUserControl>();

        public ChartManager() { }
        /// <summary>
        /// List of the charts managed by Chart Manager
        /// </summary>
        public ObservableCollection<ChartUserControl> ManagedCharts
        {
            get { return managedCharts; }
            // Replacing the collection raises no PropertyChanged, so anything bound to the old
            // collection keeps showing it.
            set { managedCharts = value;  }
        }

        //**********************************************************************************

        public void SeparateChartToOwnWindow(Grid ActualGrid, ChartUserControl chartUC)
        {
            Window wAdditionalChart = new Window();
            wAdditionalChart.Name = chartUC.Name + "_Window";
            wAdditionalChart.Title = chartUC.Name + " Separate View";
            Grid additionalGrid = new Grid();
            wAdditionalChart.Content = additionalGrid;
           
            // The control is removed from its grid before it is added to the new one, because a
            // WPF element can have only one parent and adding it first would throw.
            ActualGrid.Children.Remove(chartUC);
            additionalGrid.Children.Add(chartUC);
            wAdditionalChart.Closed += new EventHandler(chartUC.W_Closed);
            wAdditionalChart.Show();
            chartUC.Width = wAdditionalChart.Width;
            chartUC.Height = wAdditionalChart.Height;
            
            // The margin is restored from MarginSettings, which InitializeExistingChart captured
            // when the chart was registered.
            chartUC.Margin = chartUC.AdditionalData.MarginSettings;
        }

        /// <summary>
        /// Sets interval in miliseconds between reading data
        /// </summary>
        /// <param name="chartName">Name of chart to set value</param>
        public bool Chart_SetInterval(string chartName, int intervalInMs)
        {
            // The loop goes on after a match, so every chart with that name gets the interval. The
            // method returns true even when no name matched, and returns false only when setting a
            // value throws.
            foreach (var chartUC in ManagedCharts)
            {
                try
                {
                    if (chartUC.Name == chartName)
                    {
                        chartUC.AdditionalData.ChartIntervalInMs = intervalInMs;
                    }
                }
                catch
                {
                    return false;
                }
            }
            return true;
            
        }

        /// <summary>
        /// Starts measurement
        /// </summary>
        /// <param name="chartName">Name of chart to set value</param>
        public bool Chart_Start(string chartName)
        {
            // Returns true whether or not any chart was found; every chart with a matching Name is
            // started.
            foreach (var chartUC in ManagedCharts)
            {
                if (chartUC.Name == chartName)
                {
                    chartUC.Start();
                }
            }
            return true;
        }

        /// <summary>
        /// Stops measurement
        /// </summary>
        /// <param name="chartName">Name of chart to set value</param>
        public bool Chart_Stop(string chartName)
        {
            // Like Chart_Start, this always returns true and stops every chart with the matching
            // name.
            foreach (var chartUC in ManagedCharts)
            {
                if (chartUC.Name == chartName)
                {
                    chartUC.Stop();
                }
            }
            return true;
        }

        //**********************************************************************************

        public void AddValueProcess(ChartUserControl chartUserControl, ChartData chartData, List<object> devices)
        {
            double value;
            // Series already linked are skipped, so only the series just added (named
            // SelectedValue, not yet in ValueUsed) gets a RefList entry.
            Ref<ReadBackValue> rValue = new Ref<ReadBackValue>();
            foreach (var series in chartData.OC_ChartSeries)
            {
                if (IsValueAssignedInThisChart(series.dependentLineName, chartUserControl)) continue;
                // The line name needs at least four ':'-separated parts, or names[3] throws. For
                // "x:Voltage:y:ID5", part 1 "Voltage" is the value name and the address becomes
                // "5".
                string[] names = series.dependentLineName.Split(':');
                string addr = names[3].Replace("ID", string.Empty);
                foreach (dynamic device in devices)
                {
                    // device is dynamic, so bDevAddr and saReadBackValues are resolved at run
                    // time; a device without them throws here.
                    if (device.bDevAddr == addr)
                    {
                        foreach (var rbv in device.saReadBackValues)
                        {
                            if (rbv.sValueName == names[1])
                            {
                                rValue.Value = rbv;
                                chartUserControl.RefList.Add(new KeyValuePair<string, Ref<ReadBackValue>>(chartUserControl.AdditionalData.SelectedValue, rValue));
                            }

                        }
                    }
                }
            }
        }

        /// <summary>
        /// Link values to parameter using its name
        /// </summary>
        public void AddValueProcess(ChartUserControl chartUserControl, ChartData chartData, List<ReadBackValue> saReadBackBValues)
        {
            double value;
            // As above, only the series just added is linked. Only the value name in part 1
            // decides a match here.
            Ref<ReadBackValue> rValue = new Ref<ReadBackValue>();
            foreach (var series in chartData.OC_ChartSeries)
            {
                if (IsValueAssignedInThisChart(series.dependentLineName, chartUserControl)) continue;
                string[] names = series.dependentLineName.Split(':');
                // names[3] is still indexed, so the line name must have at least four parts even
                // though the address plays no role in the match.
                string addr = names[3].Replace("ID", string.Empty);
            
                    foreach (var rbv in saReadBackBValues)
                    {
                        if (rbv.sValueName == names[1])
                        {
                            rValue.Value = rbv;
                            chartUserControl.RefList.Add(new KeyValuePair<string, Ref<ReadBackValue>>(chartUserControl.AdditionalData.SelectedValue, rValue));
                        }

                    }
                
            }
        }

        /// <summary>
        /// Link values to parameter using its name
        /// </summary>
        public void AddValueProcess(ChartUserControl chartUserControl, ChartData chartData, dynamic device, bool isArrayOfDevicesBeeingLoaded)
        {
            Ref<ReadBackValue> rValue = new Ref<ReadBackValue>();
            foreach (var series in chartData.OC_ChartSeries)
            {
                // This overload reads from the end of the name instead: the second-to-last part is
                // the numeric device address and the last part is the value name.
                string[] names = series.dependentLineName.Split(':');
                if (isArrayOfDevicesBeeingLoaded)
                {
                    // In array mode device must be enumerable; each element needs bDevAddr and
                    // ReadBackValues.
                    foreach (var dev in device)
                    {                   
                        // Convert.ToInt32 sits outside the try, so a non-numeric address part
                        // throws out of the method.
                        int addr = Convert.ToInt32(names[names.Count() - 2]);
                        if (dev.bDevAddr == addr)
                        {
                            try
                            {
                                foreach (var rbv in dev.ReadBackValues)
                                {
                                    if (rbv.sValueName == names[names.Count() - 1])
                                    {

                                        if (IsValueAssignedInThisChart(series.dependentLineName, chartUserControl)) {
                                            // An already linked series only breaks out of this
                                            // device's value loop; the search goes on with the
                                            // next device.
                                            break;                                        
                                        }
                                        else {
                                            rValue.Value = rbv;
                                            chartUserControl.RefList.Add(new KeyValuePair<string, Ref<ReadBackValue>>(chartUserControl.AdditionalData.SelectedValue, rValue));
                                            // The return ends the whole method, so array mode
                                            // links at most one value per call.
                                            return;
                                        }
                                    }

                                }
                            }
                            catch { }
                        }
                    }
                }
                else if (!IsValueAssignedInThisChart(series.dependentLineName, chartUserControl))
                {
                    try
                    {
                        foreach (var rbv in device.ReadBackValues)
                        {
                            // The first character of the last part is dropped before comparing, so
                            // for "...: Voltage" the value name "Voltage" is matched. An empty
                            // last part makes Remove throw, and the empty catch swallows that
                            // along with any run-time binding errors.
                            string temp = names[names.Count() - 1].Remove(0, 1);
                            if (rbv.sValueName == temp)
                            {
                                rValue.Value = rbv;
                                chartUserControl.RefList.Add(new KeyValuePair<string, Ref<ReadBackValue>>(chartUserControl.AdditionalData.SelectedValue, rValue));
                            }

                        }
                    }
                    catch {
                        
                    }
                }
            }
        }

        /// <summary>
        /// Registers psuUcControl once and returns false if it is already managed. A null
        /// chartDataReference is replaced with a new ChartData.
        /// </summary>
        public bool InitializeExistingChart(string chartName, ChartUserControl psuUcControl, ObservableCollection<string> valueNames, EventHandler clickedEvtMtd, ChartData chartDataReference)
        {
            string nameOfChart = chartName;
            if (managedCharts.Contains(psuUcControl))
            {
                return false; // no need for adding new chart
            }
            else
            {
                //if chartData is not given - create new one
                if (chartDataReference == null)
                {
                    chartDataReference = new ChartData();
                }


                psuUcControl.AddClicked += clickedEvtMtd;

                psuUcControl.ChartDataReference = chartDataReference;

                psuUcControl.AdditionalData.ValueNames = valueNames;
                // The explicit cast throws if the control's parent is not a Grid; a control that
                // has no parent yields null.
                psuUcControl.AdditionalData.OwnerGrid = (Grid)psuUcControl.Parent;

                var height = psuUcControl.Height;
                var width = psuUcControl.Width;
                psuUcControl.AdditionalData.MarginSettings = psuUcControl.Margin;
                psuUcControl.AdditionalData.OriginalHeight = Convert.ToDouble(height);
                psuUcControl.AdditionalData.OriginalWidth = Convert.ToDouble(width);

                // Row and column default to 0 when the control never set them.
                psuUcControl.AdditionalData.OriginalRow = (int)psuUcControl.GetValue(Grid.RowProperty);
                psuUcControl.AdditionalData.OriginalColumn = (int)psuUcControl.GetValue(Grid.ColumnProperty);

                psuUcControl.ChartDataReference.chartName = chartName;
                psuUcControl.Name = chartName; // ChartManager finds its charts by this Name

                // The back reference gives the control access to this manager; it is set before
                // the control joins managedCharts.
                psuUcControl.chartManager = this;
                managedCharts.Add(psuUcControl);

                return true; //new chart initialized
            }
        }

        public void AddCalbackFunciton(ChartUserControl psuUcControl, EventHandler clickedEvtMtd)
        {
            // Subscribing again adds a second invocation; a handler already attached by
            // InitializeExistingChart would then run twice per click.
            psuUcControl.AddClicked += clickedEvtMtd;
        }

        public void AssingChartDataReference(ChartUserControl psuUcControl, ChartData chartDataReference)
        {
            psuUcControl.ChartDataReference = chartDataReference;
        }

        public void AssignListOfValuesToUCControl(ChartUserControl psuUcControl, ObservableCollection<string> valueNames)
        {
            psuUcControl.AdditionalData.ValueNames = valueNames;
        }

        public void AddValue_ToChart(ChartData psuData, KeyValuePair<double, double> Point, string LineName)
        {
            if (psuData == null)
            {
                ObservableCollection<LineSeries_Data> oc_lineSeries = new ObservableCollection<LineSeries_Data>();
                psuData = new ChartData(oc_lineSeries, string.Empty, "time");
            }

            // When there is no series collection, a single series named LineName is created, so
            // the loop below always finds a target for the point.
            if (psuData.OC_ChartSeries == null)
            {
                psuData.OC_ChartSeries = new ObservableCollection<LineSeries_Data>();
                psuData.OC_ChartSeries.Add(new LineSeries_Data(new ObservableCollection<KeyValuePair<double, double>>(), LineName, true));
            }
            foreach (var item in psuData.OC_ChartSeries)
            {
                // Every series with this name receives the point, not just the first one.
                if (item.dependentLineName == LineName)
                {
                    item.series.Add(Point);
                }
            }
        }

        //***************************************************

        /// <summary>
        /// Returns true if value is already assigned to any chart
        /// </summary>
        public bool IsValueAssignedInChart(string value)
        {
            // Charts whose ValueUsed is null are skipped rather than treated as errors.
            foreach (var chartUC in managedCharts)
            {
                if (chartUC.AdditionalData.ValueUsed != null)
                {
                    if (chartUC.AdditionalData.ValueUsed.Contains(value))
                        return true;
                }
            }
            return false;
        }

        public bool IsValueAssignedInThisChart(string value, ChartUserControl thisChart)
        {

                if (thisChart.AdditionalData.ValueUsed != null)
                {
                    if (thisChart.AdditionalData.ValueUsed.Contains(value))return true;
                }

            return false;
        }

        //***************************************************

        private double CalculateTimeLineForResultInMiliseconds(ChartUserControl chartUC)
        {
            // StartTime is set lazily on the first value, so the first point lands at about 0 ms
            // and later points hold the elapsed milliseconds since then.
            if (chartUC.AdditionalData.StartTime == default(DateTime))
            {
                chartUC.AdditionalData.StartTime = DateTime.Now;

            }

            TimeSpan miliseconds = DateTime.Now - chartUC.AdditionalData.StartTime;

            return miliseconds.TotalMilliseconds;

        }

        public void ResetTimeline(ChartUserControl chartUC)
        {
            
            // Unlike UpdateTimeline, this does not check OC_ChartSeries for null, so it must be
            // set before the call.
            foreach (var lineData in chartUC.ChartDataReference.OC_ChartSeries)
            {
                lineData.series.Clear();
                // Setting the time base to SelectedTimebase means the very next UpdateTimeline
                // goes over the limit and trimming starts at once.
                lineData.uiChartTimeBase = chartUC.AdditionalData.SelectedTimebase;
            }
        }

        public void UpdateTimeline(ChartUserControl chartUC)
        {
            if (chartUC.ChartDataReference.OC_ChartSeries != null)
            {
                foreach (var lineData in chartUC.ChartDataReference.OC_ChartSeries)
                {

                    // The time base grows by one interval per call; once it exceeds
                    // SelectedTimebase, the oldest point is dropped when the series holds at least
                    // timebase/interval points, and the interval is subtracted again. For example,
                    // with a 10000 ms timebase and a 1000 ms interval after a reset, the sum is
                    // 11000 and the threshold is 11 points, so the series stays at about eleven
                    // points.
                    lineData.uiChartTimeBase += chartUC.AdditionalData.ChartIntervalInMs;
                    if (lineData.uiChartTimeBase > chartUC.AdditionalData.SelectedTimebase)
                    {
                        if (lineData.series.Count >= lineData.uiChartTimeBase / chartUC.AdditionalData.ChartIntervalInMs)
                        {
                            try
                            {
                                lineData.series.RemoveAt(0);
                            }
                            catch { }
                        }
                        lineData.uiChartTimeBase -= chartUC.AdditionalData.ChartIntervalInMs;

                    }

                }
            }
        }

        public void ResetTimelineAll()
        {
            foreach (var chartUC in managedCharts)
            {
                // Only the origin of new x values moves; points already in the series keep their
                // old times.
                chartUC.AdditionalData.StartTime = DateTime.Now;
            }
        }

        public void AddValue_ToChart_Auto( string valueName, double value)
        {

            foreach (var chartUC in managedCharts)
            {
                // The check covers all charts, not just chartUC, so once any chart uses the name,
                // every chart is searched and only charts with a series of that name get the
                // point.
                if (IsValueAssignedInChart(valueName))
                {

                    if (chartUC.ChartDataReference.OC_ChartSeries == null)
                    {
                        chartUC.ChartDataReference.OC_ChartSeries = new ObservableCollection<LineSeries_Data>();
                    }

                    foreach (var item in chartUC.ChartDataReference.OC_ChartSeries)
                    {
                        if (item.dependentLineName == valueName)
                        {
                            item.series.Add(new KeyValuePair<double, double>(CalculateTimeLineForResultInMiliseconds(chartUC), value));
                        }
                    }
                }
                // This runs for every chart on every call, even charts with no matching series, so
                // timelines advance once per incoming value rather than by clock time.
                UpdateTimeline(chartUC); //usuwa pierwszy element jesli lista za duza - za dlugi okres czasu
            
            }
        }

        public ChartUserControl GetSelectedChartByName(string nameChartUC, Grid gridToCheck)
        {
            // Only direct children of the grid are searched; the first match is returned, or null
            // if none.
            foreach (UIElement element in gridToCheck.Children)
            {
                if (element is ChartUserControl)
                {
                    ChartUserControl chart = (ChartUserControl)element;
                    if (chart.Name == nameChartUC)
                    {
                        return (ChartUserControl)element;
                    }
                }
                
            }
            return null;
        }

        /// <summary>
        /// Wraps one series in a new collection, matching the shape of ChartData.OC_ChartSeries.
        /// </summary>
        public ObservableCollection<LineSeries_Data> ReturnOC_LineSeriesData_PackedWith_Single_LineSeries_Data(LineSeries_Data yourInitialLineSeries)
        {
            ObservableCollection<LineSeries_Data> newList = new ObservableCollection<LineSeries_Data>();

            newList.Add(yourInitialLineSeries);

            return newList;
        }

    }
}
