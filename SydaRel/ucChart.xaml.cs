/*
 * Hosts one chart panel around a ChartObj, which holds the data, the device lists and the axis
 * range. The constructor makes chartObj.bind the DataContext, fills the X-range combo box and
 * builds one LineSeries for each ChartSeries entry. Only the first series gets an X axis, and that
 * axis takes its limits from AxisXMinimum and AxisXMaximum. The public methods and the XAML
 * handlers pass user actions straight to chartObj.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.DataVisualization.Charting;
using System.Windows.Data;
using System.Windows.Input;

namespace SydaRel {
    /// <summary>
    /// Interaction logic for ucChart.xaml
    /// </summary>
    public partial class ucChart : UserControl {
        /// <summary>
        /// Public so that ucMultiCharts can call chartObj directly on each chart.
        /// </summary>
        public ChartObj chartObj = new ChartObj();
        public ushort uiChartAxisXRange = 0;

        public ucChart() {
            InitializeComponent();

            // chart Device combobox sources
            this.DataContext = chartObj.bind;
            // A DataGridColumn is not in the visual tree and cannot inherit the DataContext, so
            // its Visibility binding needs an explicit Source.
            Binding b = new Binding();
            b.Source = chartObj.bind;
            b.Path = new PropertyPath("VisibilityCbDevice");
            BindingOperations.SetBinding(ddgYAxisDeviceIndColumn, DataGridColumn.VisibilityProperty, b);

            // range cb
            for (int i = 0; i < chartObj.axisXRangeInMinutes.Length; i++) {
                // Item order must match axisXRangeInMinutes, because the combo box index is passed
                // to SetChartXRange; for example, a value of 5 shows as "5 min".
                this.cbAxisXRange.Items.Add(chartObj.axisXRangeInMinutes[i].ToString() + " min");
            }
            
            for (int i = 0; i < chartObj.bind.ChartSeries.Length; i++) {
                // A null template hides the point markers; the Background carries this series'
                // colour from chartBrushes[i], which must have at least as many entries as
                // ChartSeries.
                Style pointStyle = new Style(typeof(LineDataPoint));
                pointStyle.Setters.Add(new Setter(LineDataPoint.TemplateProperty, null));
                pointStyle.Setters.Add(new Setter(LineDataPoint.BackgroundProperty, chartObj.chartBrushes[i]));
                LineSeries lineSeries = new LineSeries();
                // Each item supplies Key as the X value and Value as the Y value.
                lineSeries.DependentValuePath = "Value";
                lineSeries.IndependentValuePath = "Key";
                lineSeries.DataPointStyle = pointStyle;
                // Only the first Series is the host of the independent axis
                if (i == 0) {
                    LinearAxis independentAxis = new LinearAxis();
                    independentAxis.Orientation = AxisOrientation.X;
                    independentAxis.ShowGridLines = true;
                    // These 0 to 60 limits last only until the Maximum and Minimum bindings below
                    // take values from chartObj.bind.
                    independentAxis.Maximum = 60.0;
                    independentAxis.Minimum = 0.0;

                    Binding max = new Binding();
                    max.Source = chartObj.bind;
                    max.Path = new PropertyPath("AxisXMaximum");
                    independentAxis.SetBinding(LinearAxis.MaximumProperty, max);

                    Binding min = new Binding();
                    min.Source = chartObj.bind;
                    min.Path = new PropertyPath("AxisXMinimum");
                    independentAxis.SetBinding(LinearAxis.MinimumProperty, min);

                    lineSeries.IndependentAxis = independentAxis;
                }
                // plot the data for this Series into the chart
                lineSeries.ItemsSource = chartObj.bind.ChartSeries[i].series;
                chart1.Series.Add(lineSeries);
            }

        }

        public void AddDevice(string deviceName, ZennoTec.ReadBackValue[] ReadBackValues) {
            chartObj.AddDevice(deviceName, ReadBackValues);
        }
        public void RemoveDevice(int index) {
            chartObj.RemoveDevice(index);
        }
        public void Pause(bool isPaused) {
            chartObj.Pause(isPaused);
        }

        public void ClearChart() {
            chartObj.ClearChart();
        }

        public void SelectDeviceEnable(bool enable) {
            chartObj.SelectDeviceEnable(enable);
        }

        // +++++++++++ Events Come From XAML Controls +++++++++++//
        private void btnAdd_Click(object sender, RoutedEventArgs e) {
            // With no device chosen (-1), the first device, index 0, is used.
            int y = cbAxisYDevice.SelectedIndex;
            if (y == -1) {
                y = 0;
            }
            // The name index is passed unchanged, including -1 when no name is selected.
            chartObj.AddChartSource(cbAxisYNames.SelectedIndex, y);
        }

        private void cbAxisXRange_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            chartObj.SetChartXRange(cbAxisXRange.SelectedIndex);
        }
        private void btnClear_Click(object sender, RoutedEventArgs e) {
            chartObj.ClearChart();
        }

        private void btnPause_Checked(object sender, RoutedEventArgs e) {
            chartObj.Pause(true);
        }

        private void btnPause_Unchecked(object sender, RoutedEventArgs e) {
            chartObj.Pause(false);
        }

        private void Remove_Click(object sender, RoutedEventArgs e) {
            // With exactly one row, it is removed even if it is not selected.
            if (dgYAxis.Items.Count == 1) // no Selection and single item left
            {
                chartObj.RemoveChartSource(0); // remove the single item
            }
            else if (dgYAxis.SelectedIndex > - 1) // Something Selected, Remove the item
            {
                chartObj.RemoveChartSource(dgYAxis.SelectedIndex);
            }
        }

        private void cbAxisYDevice_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            // The index becomes -1 when the device list is cleared or reset, so the name list is
            // rebuilt only for a real selection.
            if (cbAxisYDevice.SelectedIndex > -1) {
                chartObj.SetReadbackValuesNamesInList(cbAxisYDevice.SelectedIndex);
            }
        }

        private void GridSplitter_MouseEnter(object sender, MouseEventArgs e) {
            // OverrideCursor acts across the whole application, so MouseLeave must run to put back
            // the arrow.
            Mouse.OverrideCursor = Cursors.SizeWE;
        }

        private void GridSplitter_MouseLeave(object sender, MouseEventArgs e) {
            Mouse.OverrideCursor = Cursors.Arrow;
        }
        // ----------- Events Come From XAML Controls -----------//
    }
}
