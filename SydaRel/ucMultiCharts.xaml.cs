/*
 * Stacks several ucChart controls in a list view and keeps them in step. bind.DevicesList is the
 * master device list, and it is replayed into each chart added later. Device add and remove,
 * pause, clear and the device-select setting go out to every chart in bind.ChartList. Chart
 * heights are recomputed to share the list height whenever charts are added or removed or the grid
 * is resized.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace SydaRel {
    public partial class ucMultiCharts : UserControl {
        BindingData_Charts bind = new BindingData_Charts();
        /// <summary>
        /// Kept so that charts created later start with the same setting as the existing ones.
        /// </summary>
        bool selectDeviceEnable = false;

        public ucMultiCharts() {
            InitializeComponent();
            // The list items are the ucChart controls themselves, so removing an item removes that
            // chart from view.
            lvCharts.ItemsSource = bind.ChartList;
        }

        public void AddDevice(string deviceName, ZennoTec.ReadBackValue[] ReadBackValues) {
            bind.DevicesList.Add(new DevicesClass { DeviceName = deviceName, ReadBackValues = ReadBackValues });
            foreach (ucChart ch in bind.ChartList) {
                ch.chartObj.AddDevice(deviceName, ReadBackValues);
            }
        }
        public void RemoveDevice(int index) {
            // Moves the names and values of later devices down one slot, then drops the last
            // entry. For example, with A, B, C and index 0, the first two objects end up holding B
            // and C. The same index is then sent to each chart.
            for (int i = index; i < (bind.DevicesList.Count - 1); i++) {
                bind.DevicesList[i].DeviceName      = bind.DevicesList[i + 1].DeviceName;
                bind.DevicesList[i].ReadBackValues  = bind.DevicesList[i + 1].ReadBackValues;
            }
            bind.DevicesList.RemoveAt(bind.DevicesList.Count - 1);

            foreach (ucChart ch in bind.ChartList) {
                ch.chartObj.RemoveDevice(index);
            }
        }

        public void AddCharts(int num) {
            for (int i = 0; i < num; i++) {
                ucChart newChart = new ucChart() { HorizontalAlignment = HorizontalAlignment.Stretch };
                // Applied before the devices are replayed into the new chart.
                newChart.chartObj.SelectDeviceEnable(selectDeviceEnable);
                foreach (DevicesClass device in bind.DevicesList) {
                    newChart.chartObj.AddDevice(device.DeviceName, device.ReadBackValues);
                }
                // The chart is added only after it is filled with devices.
                bind.ChartList.Add(newChart);
            }

            FitChartsToListHeight();
        }

        public void SelectDeviceEnable(bool enable) {
            selectDeviceEnable = enable;
            foreach (ucChart ch in bind.ChartList) {
                ch.chartObj.SelectDeviceEnable(enable);
            }
        }

        public void Pause(bool isPaused) {
            foreach (ucChart ch in bind.ChartList) {
                ch.Pause(isPaused);
            }
        }

        public void ClearChart() {
            foreach (ucChart ch in bind.ChartList) {
                ch.ClearChart();
            }
        }

        private void btnAddChart_Click(object sender, RoutedEventArgs e) {
            AddCharts(1);
        }

        private void btnRemoveChart_Click(object sender, RoutedEventArgs e) {
            if (lvCharts.SelectedIndex > -1) {
                // Only the chart is removed; the device list is left as it is.
                bind.ChartList.RemoveAt(lvCharts.SelectedIndex);
                FitChartsToListHeight();
            }
        }

        private void btnPauseAll_Checked(object sender, RoutedEventArgs e) {
            // Calls chartObj directly, with the same effect as Pause(true) on each chart.
            foreach (ucChart ch in bind.ChartList) {
                ch.chartObj.Pause(true);
            }
        }

        private void btnPauseAll_Unchecked(object sender, RoutedEventArgs e) {
            foreach (ucChart ch in bind.ChartList) {
                ch.chartObj.Pause(false);
            }
        }

        private void btnClearAll_Click(object sender, RoutedEventArgs e) {
            foreach (ucChart ch in bind.ChartList) {
                ch.chartObj.ClearChart();
            }
        }

        private void lvCharts_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            if (lvCharts.SelectedIndex > -1) {
                btnRemoveChart.IsEnabled = true;
            }
            else {
                btnRemoveChart.IsEnabled = false;
            }
        }

        private void FitChartsToListHeight() {
            // Before the first layout, ActualHeight is 0, so nothing is resized here;
            // Grid_SizeChanged does the sizing once layout runs.
            if (lvCharts.ActualHeight > 0 && bind.ChartList.Count > 0) {
                // Leaves 7 pixels per chart for item chrome. For example, a 500 pixel list with 3
                // charts gives 500 / 3 - 7 ≈ 159.7. Max stops a very short list from giving a
                // negative height.
                double chartHeight = Math.Max(0, lvCharts.ActualHeight / bind.ChartList.Count - 7);
                foreach (ucChart chart in bind.ChartList) {
                    chart.Height = chartHeight;
                }
            }
        }

        /// <summary>
        /// Re-splits the height whenever the hosting grid changes size.
        /// </summary>
        private void Grid_SizeChanged(object sender, SizeChangedEventArgs e) {
            FitChartsToListHeight();
        }
    }
}
