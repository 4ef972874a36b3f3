/*
 * Plots named values as line series in a WPF chart control that can also move between a host Grid
 * and a window of its own. A DispatcherTimer drives sampling: each tick reloads its interval from
 * AdditionalData and passes the current value of every RefList entry to the ChartManager. The Add
 * button toggles the selected name, creating or deleting both its LineSeries_Data in the shared
 * ChartData and its chart series, and raises AddClicked after an add. AdditionalData serves as the
 * DataContext and keeps the original grid placement that W_Closed uses to return the control.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Microsoft.CSharp.RuntimeBinder;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.DataVisualization.Charting;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;
using ZennoTec;

namespace WelviNix
{
    /// <summary>
    /// Interaktionslogik für ChartUserControl.xaml
    /// </summary>
    public partial class ChartUserControl : UserControl
    {
        #region Props

        /// <summary>
        /// Created in both constructors; Start, Stop and btnStartStop_Click control it, and its
        /// Tick handler does the sampling.
        /// </summary>
        private DispatcherTimer chartTimer;
        public DispatcherTimer ChartTimer { 
            get { return chartTimer; }
            set { chartTimer = value; } }

        internal ChartManager chartManager;
        public ChartManager ChartManager { get { return chartManager; } }

        /// <summary>
        /// Records whether Start or Stop ran last; btnStartStop_Click uses it to choose which one
        /// to call.
        /// </summary>
        private bool isWorking;
        public bool IsWorking { get { return isWorking; } set { isWorking = value; } }

        public Chart ThisChart { get { return this.TheChart; } }

        private string name;
        /// <summary>
        /// Hides FrameworkElement.Name; GetSelectedChartByName and the separate window's name and
        /// title use this field, not the element's WPF name.
        /// </summary>
        public string Name { get { return name; } set { name = value; } }

        /// <summary>
        /// Each entry pairs a series key with a shared Ref box; the timer reads the box on every
        /// tick, so any holder of the same Ref can change the plotted value without touching this
        /// control. Entries are dropped by key when that value is removed from the chart.
        /// </summary>
        public List<KeyValuePair<string, Ref<ReadBackValue>>> RefList = new List<KeyValuePair<string, Ref<ReadBackValue>>>();

        public List<KeyValuePair<string, Reference<double>>> DoublesRefList = new List<KeyValuePair<string, Reference<double>>>();

        internal ObservableCollection<ObservableCollection<KeyValuePair<double, double>>> ChartLines { get; set; }
        internal ObservableCollection<KeyValuePair<double, double>> LineData { get; set; }



        ////Additional data used for Chart Manipulation
        private AdditionalData additional = new AdditionalData();
        public AdditionalData AdditionalData { get { return additional; } }

        private ChartData chartDataReference;
        public ChartData ChartDataReference { get { return chartDataReference; } set { chartDataReference = value; } }

        #endregion
        #region events
        public event EventHandler AddClicked;
        #endregion
        public ChartUserControl()
        {
            this.InitializeComponent();
            // Bindings resolve against AdditionalData, so bound properties such as BtnAddText,
            // ValueNames and SelectedValue are read from there rather than from the control.
            this.DataContext = this.AdditionalData;

            this.chartTimer = new DispatcherTimer();
            // Starts at the 500 ms default held by AdditionalData; later interval changes are
            // picked up by the Tick handler.
            this.ChartTimer.Interval = this.AdditionalData.ChartInterval;
            this.ChartTimer.Tick += ChartTimer_Tick;
        }

        //Starts the timer
        public void Start()
        {
            this.ChartTimer.Start();
            this.IsWorking = true;
        }

        //Stops the timer
        public void Stop()
        {
            this.ChartTimer.Stop();
            this.IsWorking = false;
        }

        //Update the interval of the ChartTimer
        private void ChartTimer_Tick(object sender, EventArgs e)
        {
            // Re-reading the interval here lets a change of AdditionalData.ChartIntervalInMs take
            // effect from the next tick without restarting the timer; it also replaces any
            // interval set through SetTimerInterval.
            ChartTimer.Interval = this.AdditionalData.ChartInterval;
            foreach (var val in RefList)
            {
                // val.Value is the shared Ref box; the value it holds is reached through two
                // further Value steps, converted to double and handed to the ChartManager under
                // the entry's key.
                this.ChartManager.AddValue_ToChart_Auto(val.Key, (Convert.ToDouble(val.Value.Value.Value)));
            }
            
        }

        //If the Chart is not STandalone constructor is used
        public ChartUserControl(ChartData ChartData, Grid DestinationDataGrid, int Column, int Row, double Width, double Height, ObservableCollection<string> valueNames)
        {
            this.InitializeComponent();

            //initialize Bindings
            this.DataContext = this.AdditionalData;


            //this will be our reference container:
            this.chartDataReference = ChartData;

            // A null list leaves ValueNames at what AdditionalData already holds, which is null
            // for a fresh instance.
            AssignListOfValuesToUCControl(valueNames);

            this.chartTimer = new DispatcherTimer();
            this.ChartTimer.Interval = this.AdditionalData.ChartInterval;
            this.ChartTimer.Tick += ChartTimer_Tick;

            // The original cell and size are recorded before the control is placed, so W_Closed
            // can restore the same placement after the control has lived in its own window.
            this.AdditionalData.OwnerGrid = DestinationDataGrid;
            this.AdditionalData.OriginalColumn = Column;
            this.AdditionalData.OriginalRow = Row;
            this.AdditionalData.OriginalWidth = Width;
            this.AdditionalData.OriginalHeight = Height;
            AssignOneChartToGrid(Column, Row, Height, Width);

        }

        public void SetTimerInterval(int valueInMs)
        {
            // Milliseconds become a TimeSpan, e.g. 250 gives 0.25 s. The Tick handler resets the
            // interval from AdditionalData.ChartInterval, so this value holds only until the next
            // tick.
            this.ChartTimer.Interval = new TimeSpan(0, 0, 0, 0, valueInMs);
        }

        //Method to add new series/line to the chart inside the UseControl
        private void AddLineToChart(LineSeries_Data lineSeriesData)
        {

            // Points are KeyValuePair<double,double> bound by path, Key as X and Value as Y; the
            // chart follows the change notifications of the ItemsSource collection, so adding
            // points to it updates the line.
            LineSeries lineSeries = new LineSeries();

            lineSeries.DependentValuePath = "Value";
            lineSeries.IndependentValuePath = "Key";
            lineSeries.ItemsSource = lineSeriesData.series;
            // The title is the value name; btnAddValue_Click later finds this series by comparing
            // Title with that name when removing it.
            lineSeries.Title = lineSeriesData.dependentLineName;

            this.ThisChart.Series.Add(lineSeries);

            //main axis (independent) gets shared to all data
            foreach (var lineSeries_data in ChartDataReference.OC_ChartSeries)
            {
                LineSeries ls = new LineSeries();
                LinearAxis sharedAxis = new LinearAxis();
                sharedAxis.Orientation = AxisOrientation.X;
                sharedAxis.Title = this.ChartDataReference.chartName;
                sharedAxis.Location = AxisLocation.Left;
                sharedAxis.Foreground = Brushes.Blue;

                ls.DependentValuePath = "Value";
                ls.IndependentValuePath = "Key";
                ls.ItemsSource = lineSeries_data.series;
                ls.Title = lineSeries_data.dependentLineName;
                ls.DependentRangeAxis = sharedAxis;
            }
        }

        private void AssignListOfValuesToUCControl(ObservableCollection<string> valueNames)
        {
            if(valueNames != null)
            {
                ////if valueNames were provided, assign them to the list
                this.AdditionalData.ValueNames = valueNames;
            }

        }

        private void AssignOneChartToGrid(int Column, int Row, double Height, double Width)
        {
            // Precondition: AdditionalData.OwnerGrid is set and the control has no other parent,
            // because a WPF element can be the child of only one panel; callers remove it from its
            // previous grid first.
            this.Width = Width;
            this.Height = Height;

            // Column and row are attached properties, read by whichever Grid the control is added
            // to.
            Grid.SetColumn(this, Column);
            Grid.SetRow(this, Row);
            this.AdditionalData.OwnerGrid.Children.Add(this);
        }

        public ChartUserControl GetSelectedChartByName(string nameChartUC, Grid gridToCheck)
        {

            // Linear scan of the grid's direct children; returns the first ChartUserControl whose
            // Name, as declared in this class, matches, or null when none does.
            foreach (var ctrl in gridToCheck.Children)
            {
                if (ctrl is ChartUserControl)
                {

                    ChartUserControl chartCtrl = (ChartUserControl)ctrl;

                    if (chartCtrl.Name == nameChartUC)
                    {
                        return (ChartUserControl)ctrl;
                    }
                }

            }
            return null;
        }

        /// <summary>
        /// Moves the control out of ActualGrid into a new window; the removal must come before
        /// adding it to the window's grid, since the element can have only one parent. Closing the
        /// window calls W_Closed, which puts the control back.
        /// </summary>
        public void SeparateChartToOwnWindow(Grid ActualGrid)
        {
            Window w = new Window();
            w.Name = this.name + "_Window";
            w.Title = this.name + " Separate View";
            Grid g = new Grid();

            w.Content = g;
            ActualGrid.Children.Remove(this);

            g.Children.Add(this);

            w.Closed += W_Closed;

            w.Show();
            // Size follows the window's Width and Height properties once the window is shown.
            this.Width = w.Width;
            this.Height = w.Height;

        }
        
        //method that returns the chart back to the grid once its separated
        internal void W_Closed(object sender, EventArgs e)
        {

            ChartUserControl chartControl = new ChartUserControl();

            Window w = (Window)sender;
            // The content is the Grid created in SeparateChartToOwnWindow.
            Grid gridOfChart = (Grid)w.Content;

            foreach (var ctrl in gridOfChart.Children)
            {
                if (ctrl is ChartUserControl)
                {
                    // Removal detaches the control from the window's grid before it is added to
                    // OwnerGrid again; the return right after keeps the loop from advancing over
                    // the changed Children collection.
                    gridOfChart.Children.Remove((UIElement)ctrl);
                    chartControl = (ChartUserControl)ctrl;


                    // Row, column and size come from the values recorded by the placing
                    // constructor; for a control never placed that way, width and height stay NaN,
                    // which WPF treats as automatic sizing.
                    this.AssignOneChartToGrid(chartControl.AdditionalData.OriginalColumn, chartControl.AdditionalData.OriginalRow, chartControl.AdditionalData.OriginalHeight, chartControl.AdditionalData.OriginalWidth);


                    return;
                }
            }
        }

        /// <summary>
        /// Returns a new empty collection on each call, so no instance is shared between callers.
        /// </summary>
        public ObservableCollection<KeyValuePair<double, double>> ReturnEmptyLine()
        {
            return new ObservableCollection<KeyValuePair<double, double>>();
        }
        public ObservableCollection<LineSeries_Data> ReturnEmptyOC_LineData()
        {
            return new ObservableCollection<LineSeries_Data>();
        }

        #region Buttons
        /// <summary>
        /// One button both adds and removes: valueSelector_SelectionChanged sets its label, and
        /// this method decides by whether the selected name is already in ValueUsed.
        /// </summary>
        private void btnAddValue_Click(object sender, RoutedEventArgs e)
        {
            var val = this.AdditionalData.SelectedValue; 

            //Lets find out if there is existing List of values already in use

                if (this.AdditionalData.ValueUsed == null)
                {
                    // Lazy creation lets the rest of the method assume ValueUsed and
                    // OC_ChartSeries are not null.
                    this.AdditionalData.ValueUsed = new ObservableCollection<string>();
                }
                //Check is ChartLines has any series in it
                if (chartDataReference.OC_ChartSeries == null)
                {
                    chartDataReference.OC_ChartSeries = new ObservableCollection<LineSeries_Data>();
                }

                //A value already on the chart is removed (the button reads "Remove")
                if (this.AdditionalData.ValueUsed.Contains(val))
                {
                    // Removal clears the name from ValueUsed, drops its RefList entries, its
                    // LineSeries_Data and the chart series with the same Title; First throws
                    // InvalidOperationException if either match is missing.
                    this.AdditionalData.ValueUsed.Remove(val);
                    RefList.RemoveAll(r => r.Key == val);
                    ChartDataReference.OC_ChartSeries.Remove(ChartDataReference.OC_ChartSeries.First(s => s.dependentLineName == val));
                    this.ThisChart.Series.Remove(this.ThisChart.Series.OfType<LineSeries>().First(s => (string)s.Title == val));
                    return;
                }

                //Lets check if theres any series, and if not, add first one with default name
            if (ChartDataReference.OC_ChartSeries.Count == 0)
                {
                    //FIRST TIME ADDING THE LINE, so first, gather the data
                    ChartDataReference.OC_ChartSeries.Add(new LineSeries_Data(new ObservableCollection<KeyValuePair<double, double>>(), val, true));

                    // Raised once the new LineSeries_Data is in OC_ChartSeries, so handlers can
                    // see it, but before the chart series is drawn below.
                    if (AddClicked != null)
                    {
                        AddClicked(this, e);
                    }

                    //then, add line/series to the chart IN THIS CLASS...
                    if (this.AdditionalData.ValueUsed != null)
                    {
                        // Not reached: a val already marked used is removed at the top of this
                        // method, before a series is added.
                        if (this.AdditionalData.ValueUsed.Contains((val)))
                        {
                            this.AdditionalData.ValueUsed.Remove(val);
                            foreach (var series in ChartDataReference.OC_ChartSeries)
                            {
                                if (series.dependentLineName == val)
                                {
                                    ChartDataReference.OC_ChartSeries.Remove(series);
                                    return;
                                }
                            }
                        }
                        else
                        {
                            // Index 0 is the entry added just above, since the collection was
                            // empty.
                            AddLineToChart(ChartDataReference.OC_ChartSeries[0]);
                            this.AdditionalData.ValueUsed.Add((val));
                        }
                    }
                    else
                    {
                        this.AdditionalData.ValueUsed = new ObservableCollection<string>();
                        this.AdditionalData.ValueUsed.Add((val));
                    }
                }
                //If there is one or more charts, match their length/interval with the first one
                else
                {
                    //check if there is one of the same name as the val

                    foreach (var series in ChartDataReference.OC_ChartSeries)
                    {
                        // Only the first element is ever examined: every path through the loop
                        // body returns, which also stops the loop from advancing after the Add
                        // below changes the collection. ValueUsed cannot contain val here, so only
                        // the first series' name decides whether nothing is done.
                        if (series.dependentLineName == val || this.AdditionalData.ValueUsed.Contains(val))
                        {
                            //found series with the name of the selected val
                            return;
                        }

                        //If the series does not carry the val(name), create one new
                        ChartDataReference.OC_ChartSeries.Add(new LineSeries_Data(new ObservableCollection<KeyValuePair<double, double>>(), val, true));
                        // The last index is the entry just added; e.g. with two series already
                        // present, Count becomes 3 and index 2 is drawn.
                        AddLineToChart(ChartDataReference.OC_ChartSeries[ChartDataReference.OC_ChartSeries.Count - 1]);


                        //make sure that all new series are using the same chartTimebase as previous, first one
                        foreach (var existingSeries in ChartDataReference.OC_ChartSeries)
                        {
                            // Every series copies the first series' time base; e.g. if series 0
                            // holds 250, each new and existing entry gets 250. Entries built with
                            // the three-argument constructor start at 0.
                            existingSeries.uiChartTimeBase = ChartDataReference.OC_ChartSeries[0].uiChartTimeBase;
                        }


                        //after the new series are added to OC_...
                        if (AddClicked != null)
                        {
                            // Raised after the series is both in OC_ChartSeries and on the chart.
                            AddClicked(this, e);
                        }


                        //then, mark the value as used IN THIS CLASS...
                        if (this.AdditionalData.ValueUsed != null)
                        {
                            if (this.AdditionalData.ValueUsed.Contains((val)))
                            {
                                this.AdditionalData.ValueUsed.Remove(val);
                                foreach (var usedSeries in ChartDataReference.OC_ChartSeries)
                                {
                                    if (usedSeries.dependentLineName == val)
                                    {
                                        ChartDataReference.OC_ChartSeries.Remove(usedSeries);
                                        return;
                                    }
                                }
                            }
                            else
                            {
                                // Marking the name as used is what makes the next click on it
                                // remove the series instead of adding it.
                                this.AdditionalData.ValueUsed.Add((val));
                            }
                        }
                        else
                        {
                            this.AdditionalData.ValueUsed = new ObservableCollection<string>();
                            this.AdditionalData.ValueUsed.Add((val));
                        }
                        return;
                    }
                }

        }

        #endregion

        /// <summary>
        /// Sets the button label to Remove when the newly selected name is already plotted and to
        /// Add otherwise, including when ValueUsed is null or empty; btnAddValue_Click makes its
        /// own matching check against ValueUsed.
        /// </summary>
        private void valueSelector_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            //if ValuuseUsed is not null and the count of Values user is not 0 run this condition:
            if (this.AdditionalData.ValueUsed != null && this.AdditionalData.ValueUsed.Count() != 0)
            {
                //if selected value is already on chart:
                if (this.AdditionalData.ValueUsed.Contains(this.AdditionalData.SelectedValue))
                {
                    this.AdditionalData.BtnAddText = "Remove";
                }
                //if selected value in not in the chart:
                else
                {
                    this.AdditionalData.BtnAddText = "Add";
                }
            }
            else
            {
                this.AdditionalData.BtnAddText = "Add";
            }
        }

        private void btnPlot_Click(object sender, RoutedEventArgs e)
        {
        }

        private void btnStartStop_Click(object sender, RoutedEventArgs e)
        {
            // IsWorking mirrors the last Start or Stop call, so one button toggles the timer.
            if (this.IsWorking == true)
            {
                Stop();
            }
            else
            {
                Start();
            }
        }

        private void toNewWindow_Click(object sender, RoutedEventArgs e)
        {
            // Precondition: the control's direct parent is a Grid; a parent of another type makes
            // the cast throw.
            SeparateChartToOwnWindow((Grid)this.Parent);
        }
        ///<Summary>
        ///Method used to assign one chart to the MainProject's, one dimensional Chart
        /// One dimensional for - separate chart instance for each value!
        ///</Summary>
        ///<Param>
        ///YAxisName - Number unit of the Y axis
        ///dataName - Name of the value that is plotted
        ///ExistingChart - Reference to the MainProject's Chart which is currently parsed in
        ///theData - KeyValuePair<double,double> : X axis, time           Y axis, adc value
        ///</Param>
        ///<Returns>Returns nothing</Returns>
        public static void AssingDataSimple(string y_axisName, string dataName, Chart ExistingChart, ObservableCollection<KeyValuePair<double, double>> theData)
        {
            LineSeries lineSeries = new LineSeries();
            // Each call creates its own Y axis with the given title, so series added this way do
            // not share a dependent axis with each other.
            LinearAxis axis = new LinearAxis();
            axis.Orientation = AxisOrientation.Y;
            axis.Title = y_axisName;
            axis.Location = AxisLocation.Left;
            axis.Foreground = Brushes.Blue;

            lineSeries.DependentValuePath = "Value";
            lineSeries.IndependentValuePath = "Key";
            lineSeries.ItemsSource = theData;
            lineSeries.Title = dataName;
            lineSeries.DependentRangeAxis = axis;

            ExistingChart.Series.Add(lineSeries);
        }
    }

    #region structs/classes
    /// <summary>
    /// Bindable state of one chart control: interval settings, value names, the selected and used
    /// values, the Add button's label and the placement to restore after a separate window closes.
    /// The placement properties, MarginSettings and ValueUsed raise no change notification when
    /// set.
    /// </summary>
    public class AdditionalData : INotifyPropertyChanged
    {
        #region Props + events
        private int chartIntervalInMs = 500;  // in ms for now...

        private Thickness marginSettings;
        public Thickness MarginSettings { get { return this.marginSettings; } set { this.marginSettings = value; } }

        private string message;

        /// <summary>
        /// Millisecond choices exposed through ChartIntervals.
        /// </summary>
        private int[] chartIntervals = { 100, 500, 1000, 1500, 2000 };

        private TimeSpan chartInterval = new TimeSpan(0, 0, 0, 0, 500); //in ms for no...

        public event PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }

        public int ChartIntervalInMs
        {
            get { return this.chartIntervalInMs; }
            set
            {
                // Keeps ChartInterval in step with the millisecond value, e.g. 1500 becomes 1.5 s,
                // which ChartTimer_Tick applies on its next tick; setting ChartInterval directly
                // leaves this field unchanged.
                this.chartIntervalInMs = value;
                this.ChartInterval = new TimeSpan(0, 0, 0, 0, value);
                OnPropertyChanged("ChartIntervalInMs");
            }
        }

        public int[] ChartIntervals
        {
            get { return this.chartIntervals; }
            set
            {
                this.chartIntervals = value;
                OnPropertyChanged("ChartIntervals");
            }
        }

        public TimeSpan ChartInterval
        {
            get { return this.chartInterval; }
            set
            {
                this.chartInterval = value;
                OnPropertyChanged("ChartInterval");
            }
        }

        public string Message { get { return this.message; } set { this.message = value; OnPropertyChanged("Message"); } }
        private int selectedTimebase = 12000;
        public int SelectedTimebase { get { return this.selectedTimebase; } set { this.selectedTimebase = value; OnPropertyChanged("SelectedTimebase"); } }
        private DateTime startTime;
        public DateTime StartTime { get { return this.startTime; } set { this.startTime = value; OnPropertyChanged("StartTime"); } }

        private string btnAddText = "Add";
        public string BtnAddText { get { return btnAddText; } set { btnAddText = value; OnPropertyChanged("BtnAddText"); } }
        private ObservableCollection<string> valueNames;
        public ObservableCollection<string> ValueNames { get { return this.valueNames; } set { this.valueNames = value; OnPropertyChanged("ValueNames"); } }

        private string selectedValue;
        public string SelectedValue { get { return this.selectedValue; } set { this.selectedValue = value; OnPropertyChanged("SelectedValue"); } }

        private ObservableCollection<string> valueUsed;
        public ObservableCollection<string> ValueUsed { get { return this.valueUsed; } set { this.valueUsed = value; } }

        #endregion
        #region aditional thigns

        private Grid ownerGrid;
        public Grid OwnerGrid { get { return this.ownerGrid; } set { this.ownerGrid = value; } }

        private int originalColumn;
        public int OriginalColumn { get { return this.originalColumn; } set { this.originalColumn = value; } }

        private int originalRow;
        public int OriginalRow { get { return this.originalRow; } set { this.originalRow = value; } }

        /// <summary>
        /// NaN is WPF's automatic size, kept when no placement was recorded.
        /// </summary>
        private double originalWidth = double.NaN;
        public double OriginalWidth { get { return this.originalWidth; } set { this.originalWidth = value; } }
        private double originalHeight = double.NaN;
        public double OriginalHeight { get { return this.originalHeight; } set { this.originalHeight = value; } }
        #endregion
    }

    //Pairs a chart with its additional data
    public class ChartAndData
    {
        private AdditionalData additional;
        public AdditionalData AdditionalData { get { return this.additional; } }

        private Chart chart;
        public Chart Chart { get { return this.chart; } }

        /// <summary>
        /// Both references are fixed here and exposed read-only.
        /// </summary>
        public ChartAndData(Chart chart, AdditionalData data)
        {
            this.chart = chart;
            this.additional = data;
        }
    }

    //Defines LineSeries data model
    public class LineSeries_Data
    {
        /// <summary>
        /// Points of one line, Key as X and Value as Y; the chart's LineSeries uses this very
        /// collection as its ItemsSource.
        /// </summary>
        public ObservableCollection<KeyValuePair<double, double>> series;
        public short iSeriesSourceValIdx;
        public double uiChartTimeBase;
        public bool bSeriesEnabled;
        public int uiMaxValue;
        public int uiMinValue;
        public ushort uiSeriesLength;
        /// <summary>
        /// Value name of the line; the add and remove logic matches series against the selected
        /// value by this field.
        /// </summary>
        public string dependentLineName;

        public LineSeries_Data(ObservableCollection<KeyValuePair<double, double>> _series, string _seriesName, short _iSeriesSourceValIdx,
                               ushort _uiChartTimeBase, bool _bSeriesEnabled)
        {
            this.dependentLineName = _seriesName;
            this.series = _series;
            this.bSeriesEnabled = _bSeriesEnabled;
            this.iSeriesSourceValIdx = _iSeriesSourceValIdx;
            this.uiChartTimeBase = _uiChartTimeBase;
            // Sets the remaining numeric fields to zero explicitly; the three-argument constructor
            // leaves these and the time base at their zero defaults.
            this.uiMaxValue = default(int);
            this.uiMinValue = default(int);
            this.uiSeriesLength = default(ushort);
        }
        public LineSeries_Data(ObservableCollection<KeyValuePair<double, double>> _series, string _seriesName, bool _bSeriesEnabled)
        {
            this.dependentLineName = _seriesName;
            this.series = _series;
            this.bSeriesEnabled = _bSeriesEnabled;
        }


    }

    //Defines Chartdata model, which has all the info about Chart and Line in it
    public class ChartData
    {
        /// <summary>
        /// Left null by the parameterless constructor; btnAddValue_Click creates it on first use.
        /// </summary>
        public ObservableCollection<LineSeries_Data> OC_ChartSeries;
        public string chartName;
        public string independentLineName;
        public ChartData(ObservableCollection<LineSeries_Data> _OC_ChartSeries, string _chartName, string _independentLineName)
        {
            OC_ChartSeries = _OC_ChartSeries;
            chartName = _chartName;
            independentLineName = _independentLineName;
        }

        public ChartData()
        {
        }
    }


    //Structure to store value even outside class
    public class Ref<T> where T : class
    { public T Value { get; set; } }

    //structure to store referenced value 
    public class Reference<T>
        where T : struct
    { public T Value { get; set; } }


    #endregion
}
