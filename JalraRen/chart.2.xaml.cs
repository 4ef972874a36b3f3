/*
 * Drives a WPF window that plots one chosen read-back value of several devices over time as line
 * series. Devices come from a combo filled at load. Each added device gets a coloured label and a
 * slot in theChartSeries.series, and its index in the static SelectedDevices list also picks its
 * point collection and its colour. Pressing Read binds a fresh line per device and starts tmrRead.
 * Each tick runs updateData, which appends one point per device, trims old points and slides or
 * stretches the axes. Read interval, X range and series length are linked through SetSeriesLength,
 * and a zero interval ends endless reading.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Collections.ObjectModel;
using System.Windows.Controls.DataVisualization.Charting;
using System.Windows.Media;
using System.Windows.Threading;


namespace JalraRen
{
    /// <summary>
    /// Interaction logic for chart.xaml
    /// </summary>
    public partial class chart : Window
    {
        /// <summary>
        /// Holds a value text, a value name and a one-way Binding whose Path is the given binding
        /// source; each constructor call creates its own Binding, and copies of the struct share
        /// that same object.
        /// </summary>
        private struct ReadBackValue
        {
            public string tbVal;
            public string sValueName;
            public Binding bind;

            public ReadBackValue(
                string _tbVal,
                string _sLabel,
                string _sBindingSource,
                string _sValueName
                )
            {
                this.tbVal = _tbVal;
                this.sValueName = _sValueName;
                this.bind = new Binding();
                this.bind.Path = new PropertyPath(_sBindingSource);
                this.bind.Mode = BindingMode.OneWay;
                this.bind.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
            }
        };

        /// <summary>
        /// Shared plot state. series holds one point collection per selected device, with Key the
        /// time in seconds and Value the read-back value. iSeriesSourceValIdx picks which read-back
        /// value is tracked, uiChartTimeBase is the running X position, and uiMaxValue is the
        /// largest value seen, used to stretch the Y axis.
        /// </summary>
        public struct ChartSeries
        {
            public ObservableCollection<KeyValuePair<double, double>>[] series;
            public short iSeriesSourceValIdx;   // index of reabback value; -1 = no data displayed
            public double uiChartTimeBase;
            public bool bSeriesEnabled;
            public ushort uiMaxValue;
            public ushort uiSeriesLength;    // well, number of points/values to show in chart
            /// <summary>
            /// theChartSeries is built with the parameterless form, so it starts with every field
            /// zero or null rather than the 20 and 60 set here; uiSeriesLength first gets a real
            /// value in SetSeriesLength.
            /// </summary>
            public ChartSeries(
                                ObservableCollection<KeyValuePair<double, double>>[] _series,
                                short _iSeriesSourceValIdx,
                                ushort _uiChartTimeBase,
                                bool _bSeriesEnabled
                             )
            {
                this.series = _series;
                this.bSeriesEnabled = _bSeriesEnabled;
                this.iSeriesSourceValIdx = _iSeriesSourceValIdx;
                this.uiChartTimeBase = _uiChartTimeBase;
                this.uiMaxValue = 20;
                this.uiSeriesLength = 60;
            }
        };

        public int _uiDefaultsize
        {
            get { return uidefaultsize; }
            set { uidefaultsize = value; }
        }

        public int setChartSize
        {
            get
            { 
            return _iseriesSize;
            }
            set
            {
                _iseriesSize = value;
            }
        }

        /// <summary>
        /// Controls both the timer and plotting: tmrRead_Tick copies this flag into the timer's
        /// IsEnabled on each tick.
        /// </summary>
        public bool bReadEndless
        {
            get
            { return _bReadEndless; }
            set
            {
                _bReadEndless = value;
            }
        }

        public string[] ValNames
        {
            get
            {
                return valNames;
            }
            set
            {
                valNames = value;
            }
        }

        private bool _bReadEndless = false;
        private int _iseriesSize = 1;
        private int uidefaultsize = 1;
        private uint uiReadInterval;  // 0= off, 1= FullReadOnce, otherwise = ms to wait before next block read on monitor tab
        /// <summary>
        /// This is the interval that drives plotting: updateData turns it into the X step per point
        /// and SetSeriesLength turns it into the number of points kept.
        /// </summary>
        private uint ulReadInterval;  // 0= off, 1= FullReadOnce, otherwise = ms to wait before next block read on monitor tab
        /// <summary>
        /// Set only from a non-Off range choice (index 2 gives 600); picking Off keeps the last
        /// value.
        /// </summary>
        public ushort uiChart1AxisXRange;   // in     s
        public string[] valNames = new string[0];
        /// <summary>
        /// Positions match the X range combo filled by Load_params, so the combo's SelectedIndex
        /// indexes this array directly; index 0 is Off.
        /// </summary>
        public string[] sAxisXRangeInMinutes = new string[5]
        {
            "Off",
            "1",
            "10",
            "30",
            "60"
        };
        /// <summary>
        /// The constructor puts all seven entries into the refresh combo, but Load_params replaces
        /// them with only the numeric ones from 250 to 5000.
        /// </summary>
        public string[] sReadIntervals = new string[] { "once", "250", "500", "1000", "2000", "5000", "custom" };
        public ChartSeries theChartSeries = new ChartSeries();
        private string[] _listofvals;

        public string[] ListOfVals
        {
            get { return _listofvals; }
            set { _listofvals = value; }
        }

        public Device_Template device = null;
        public DeviceInformationObject deviceInChart = null;

        /// <summary>
        /// Static, and emptied by each new chart window, whose series are built anew.
        /// </summary>
        public static List<DeviceInformationObject> SelectedDevices = new List<DeviceInformationObject>();
        public DispatcherTimer tmrRead = new DispatcherTimer();

        /// <summary>
        /// Six colours picked by position through SetSolidBrushColor; a device's label, line and
        /// data points all use the brush at its index.
        /// </summary>
        public SolidColorBrush[] SelectedColors = new SolidColorBrush[] { Brushes.Blue, Brushes.Red, Brushes.Green, Brushes.Magenta, Brushes.Cyan, Brushes.DarkOrange };

        public chart()
        {
            InitializeComponent();

            // One slot, since _uiDefaultsize is 1; Button_Click fills and grows the array as
            // devices are added.
            theChartSeries.series = new ObservableCollection<KeyValuePair<double, double>>[_uiDefaultsize];
            theChartSeries.iSeriesSourceValIdx = 0;
            theChartSeries.uiChartTimeBase = 0;
            theChartSeries.bSeriesEnabled = false;
            SelectedDevices.Clear();

            // feed the combobox with all available read intervals

            foreach (var s in sReadIntervals)
            {
                cbTabMonitorRefresh.Items.Add(s.ToString());
            }
        }

        /// <summary>
        /// Reuses the label object held by the device info, names it after the device address and
        /// places it in row 1 at a left offset of 125 times the number of devices already selected.
        /// It runs before the device joins SelectedDevices, so the first device sits at 0 in Blue
        /// and the third at 250 in Green.
        /// </summary>
        public Label SetLabel(DeviceInformationObject newObjectToBeAddedLabelMember)
        {
            Label Result = newObjectToBeAddedLabelMember.LactualDeviceShownLabel;
            Result.Name = "lab_" + newObjectToBeAddedLabelMember.DTactualDevice.bDevAddr.ToString();

            Result.Content = "[" + newObjectToBeAddedLabelMember.DTactualDevice.bDevAddr.ToString() + "]" + "_" + newObjectToBeAddedLabelMember.DTactualDevice.sDevName;
            Result.HorizontalAlignment = HorizontalAlignment.Left;
            Result.Height = 25;
            Result.Width = 120;
            var counter = 0;
            foreach (var item in SelectedDevices)  // nont greate br.. with increasing number of items in list counter have problems 
            {
                counter++;
            }

            Result.Margin = new Thickness(125 * counter, 5, 0, 5);
            Result.HorizontalAlignment = HorizontalAlignment.Left;

            // The colour is taken by position from the palette of 6 brushes; a 7th device starts
            // the palette again.
            Result.Foreground = SetSolidBrushColor(SelectedColors, counter);

            Grid.SetRow(Result, 1);
            Grid.SetColumn(Result, 0);

            gTabWindow.Children.Add(Result);
            return Result;
        }

        public SolidColorBrush SetSolidBrushColor(SolidColorBrush[] _SelectedColors, int counter)
        {
            SolidColorBrush Brush;
            // Wraps the counter over the palette length: counter 7 with six brushes gives index 1,
            // Red.
            Brush = _SelectedColors[counter % _SelectedColors.Length];
            return Brush;
        }

        /// <summary>
        /// Lists every device from DeviceManager.DevList except ones named utility, in any letter
        /// case, as "[address]_name". The add and remove handlers later split that text to find the
        /// address.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Reset.IsEnabled = false;
            bAddNewChart.IsEnabled = false;

            // feed chart device list with currently recognized devices

            foreach (var deviceinc in DeviceManager.DevList)
            {

                if (deviceinc.sDevName.ToLower() != "utility")  // do not log utility card, for now....
                {
                    // Overwritten on each pass, so valNames ends up holding the read-back names of
                    // the last listed device; Load_params later offers those names for every
                    // selected device.
                    ValNames = deviceinc.GetMonitorReadBackValuesNames();

                    // fill combobos on monitor tab ....

                    cbTabMonitorChart1ShownDevices.Items.Add("[" + deviceinc.bDevAddr.ToString() + "]" + "_" + deviceinc.sDevName.ToString());
                    // SelectedDevices was cleared in the constructor, so on a fresh window this
                    // branch normally shows the no-device message and N/A in all three combos.
                    if (SelectedDevices.Count > 0)
                    {
                        Load_params(valNames);
                        cbTabMonitorRefresh.SelectedIndex = 0;
                    }
                    else
                    {
                        Info.Content = "No device to show in chart";
                        setAllNa();
                    }
                }
            }
        }

        // X Axis Range changed in main window
        private void cbTabMonitorChart1AxisXRange_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Index 0 is Off and leaves the range and axis as they are. Otherwise minutes become
            // seconds: index 4, "60", gives 3600, which still fits a ushort. The X axis then spans
            // Minimum to Minimum + 3600, and the series are trimmed to the new length.
            if (cbTabMonitorChart1AxisXRange.SelectedIndex > 0)
            {
                uiChart1AxisXRange = (ushort)(60 * Convert.ToUInt16(sAxisXRangeInMinutes[cbTabMonitorChart1AxisXRange.SelectedIndex]));
                axisTabMonitorChart1AxisX.Maximum = axisTabMonitorChart1AxisX.Minimum + uiChart1AxisXRange;
                SetSeriesLength(1, uiChart1AxisXRange);
            }
        }

        // set state of all combo boxes on monitor tab to "N/A"
        private void setAllNa()
        {
            // With a single N/A item at index 0, each combo's handler either does nothing or takes
            // its Off branch; for the refresh combo the N/A text fails to convert and is ignored.
            cbTabMonitorChart1Selection.Items.Clear();
            cbTabMonitorChart1Selection.Items.Add("N/A");
            cbTabMonitorChart1Selection.SelectedIndex = 0;
            cbTabMonitorChart1AxisXRange.Items.Clear();
            cbTabMonitorChart1AxisXRange.Items.Add("N/A");
            cbTabMonitorChart1AxisXRange.SelectedIndex = 0;
            cbTabMonitorRefresh.Items.Clear();
            cbTabMonitorRefresh.Items.Add("N/A");
            cbTabMonitorRefresh.SelectedIndex = 0;
        }

        // display CMC parameters (valid for device(s) in headline selected with combox for the monitor charts
        private void Load_params(string[] _valNames)
        {
            var temp = _valNames; //device in Device Manager

            cbTabMonitorChart1Selection.Items.Clear();
            cbTabMonitorChart1AxisXRange.Items.Clear();
            cbTabMonitorRefresh.Items.Clear();

            if (SelectedDevices.Count > 0)
            {
                // Off is index 0, so list index i+1 stands for read-back value i; the selection
                // handlers, Read_Click and updateData subtract one for that reason.
                cbTabMonitorChart1Selection.Items.Add("Off");  // added a default selection
                for (int i = 0; i < temp.Length; i++)
                {
                    cbTabMonitorChart1Selection.Items.Add(temp[i].ToString());
                }
                // Setting SelectedIndex raises SelectionChanged, so this assignment and the two
                // below also run the matching handlers.
                cbTabMonitorChart1Selection.SelectedIndex = 0;

                foreach (String s in sAxisXRangeInMinutes)
                {
                    if (s.ToString() == "Off")
                    {
                        cbTabMonitorChart1AxisXRange.Items.Add(s.ToString());
                    }
                    else
                    {
                        cbTabMonitorChart1AxisXRange.Items.Add(s.ToString() + " min");
                    }
                }
                cbTabMonitorChart1AxisXRange.SelectedIndex = 0;

                // Skips the first entry, once, and the last, custom, leaving 250 to 5000;
                // selecting index 0 then sets a 250 ms interval through
                // cbTabMonitorRefresh_SelectionChanged.
                for (int i = 1; i < sReadIntervals.Length - 1; i++)
                {
                    cbTabMonitorRefresh.Items.Add(sReadIntervals[i]);
                }
                cbTabMonitorRefresh.SelectedIndex = 0;
            }
            else
            {
                setAllNa();
            }
        }

        // Add to Chart 
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // A running read is ended first: the interval goes to zero, endless reading is off,
            // the timer stops and the Read control shows Read again.
            if (((string)Read.Content) == "Stop")
            {
                ReadDeviceDataStop();
                SetMonitorReadInterval(0);
                bReadEndless = false;
                tmrRead.Stop();

                Read.Content = "Read";
                GC.Collect();
            }
            if (cbTabMonitorChart1ShownDevices.SelectedItem == null)
            {
                Info.Content = "Do select Device first !";
                Info.Visibility = Visibility.Visible;
            }
            else
            {

                foreach (Device_Template device in DeviceManager.DevList)
                {

                    // The item text "[12]_Name" splits at ']' into "[12" and "_Name"; removing the
                    // first character leaves "12", which is compared with bDevAddr.
                    String[] Address = cbTabMonitorChart1ShownDevices.SelectedItem.ToString().Split(']');

                    if (device.bDevAddr == Convert.ToInt16(Address[0].Remove(0, 1)) && device.sDevName.ToLower() != "utility")  // do not connect utility cards, for now
                    {

                        if (SelectedDevices.Count == 0) // for first time selection with clear list (count == 0)
                        {
                            if (AddDeviceToSelectList(device))
                            {

                                // The new device is last in the list, so its index is Count - 1;
                                // that index chooses its colour and its slot in the series array.
                                SelectedDevices[SelectedDevices.Count - 1].LSactualinLine = addNewLineSeries(SelectedDevices[SelectedDevices.Count - 1], SelectedDevices.Count - 1);
                                Info.Content = "Device: " + device.sDevName + "\n with address [" + device.bDevAddr.ToString() + "] \n" + " was added to chart";
                            }

                        }
                        else
                        {
                            // Devices are told apart by address only; a second device with the
                            // same address is refused with a message.
                            bool NotFind = false;
                            foreach (DeviceInformationObject DO in SelectedDevices)
                            {
                                if (device.bDevAddr == DO.DTactualDevice.bDevAddr)
                                {
                                    NotFind = true;
                                    Info.Content = " Device with this exact address \n is already in the list";
                                    Info.Visibility = Visibility.Visible;
                                    break;
                                }
                            }
                            if (!NotFind)
                            {
                                if (AddDeviceToSelectList(device))
                                {
                                    SelectedDevices[SelectedDevices.Count - 1].LSactualinLine = addNewLineSeries(SelectedDevices[SelectedDevices.Count - 1], SelectedDevices.Count - 1);
                                    Info.Content = "Device: " + device.sDevName + "\n with address [" + device.bDevAddr.ToString() + "] \n" + " was added to chart";
                                }
                            }
                        }
                    }
                }

                if (SelectedDevices.Count != 0)
                {
                    // Refilling the combos resets them to Off, Off and 250 ms through their
                    // SelectionChanged handlers.
                    Load_params(valNames);
                }
            }
            // Keeps the series array one slot longer than the device list. On the first add,
            // length and count are both 1, so slot 0 gets a collection and the array grows to 2
            // with a null last slot; the second add fills slot 1 and grows it to 3. When nothing
            // was added, count is below length and the spare last slot just receives a new
            // collection. This runs after addNewLineSeries, so Read_Click rebuilds the lines
            // against the filled slots.
            if (theChartSeries.series.Length <= SelectedDevices.Count())
            {
                theChartSeries.series[theChartSeries.series.Length - 1] = new ObservableCollection<KeyValuePair<double, double>>();
                Array.Resize(ref theChartSeries.series, theChartSeries.series.Length + 1);
            }
            else
            {
                theChartSeries.series[theChartSeries.series.Length - 1] = new ObservableCollection<KeyValuePair<double, double>>();
            }
        }


        /// <summary>
        /// Returns true in every case. The label is made before the object joins SelectedDevices,
        /// which SetLabel relies on for its position count.
        /// </summary>
        private bool AddDeviceToSelectList(Device_Template _device)
        {
            device = _device;
            DeviceInformationObject Result = new DeviceInformationObject(device);

            Result.LactualDeviceShownLabel = SetLabel(Result);
            SelectedDevices.Add(Result);  // we have element in list...
            return true;
        }

        private void Remove_from_list_Click(object sender, RoutedEventArgs e)
        {
            if (((string)Read.Content) == "Stop")
            {
                ReadDeviceDataStop();
                SetMonitorReadInterval(0);
                bReadEndless = false;
                tmrRead.Stop();

                Read.Content = "Read";
                GC.Collect();
            }
            // With an empty list, N/A is added to the range combo and selected unless it is
            // already shown, and the chart is reset; the handler then still goes on to the
            // selection checks below.
            if (SelectedDevices.Count == 0)
            {
                if (cbTabMonitorChart1AxisXRange.SelectedItem.ToString() != "N/A")
                {
                    cbTabMonitorChart1AxisXRange.Items.Add("N/A");
                    cbTabMonitorChart1AxisXRange.SelectedIndex = 0;

                    Info.Content = " Device list is empty \n or\n  device to remove is not selected ";
                    Info.Visibility = Visibility.Visible;


                }
                ReSetChart(1, 0, false);
            }
            if (cbTabMonitorChart1ShownDevices.SelectedItem == null)
            {
                Info.Content = " Device to remove is not selected ";
                Info.Visibility = Visibility.Visible;
            }
            else
            {

                if (SelectedDevices.Count != 0)
                {
                    foreach (DeviceInformationObject DO in SelectedDevices)
                    {
                        String[] Address = cbTabMonitorChart1ShownDevices.SelectedItem.ToString().Split(']');

                        // Same address parse as in Button_Click: "[12]_Name" yields 12.
                        if (DO.DTactualDevice.bDevAddr == Convert.ToInt16(Address[0].Remove(0, 1)))
                        {
                            DO.LactualDeviceShownLabel.Visibility = Visibility.Hidden;
                            // Breaking right after Remove keeps the foreach from moving on over a
                            // changed List, which would throw. The point collections stay in
                            // place, so devices after this one now map to the slot of their new
                            // index.
                            SelectedDevices.Remove(DO);

                            if (SelectedDevices.Count == 0)
                            {

                                Info.Content = "No device to show in chart";
                                setAllNa();
                                ReSetChart(1, 0, false);
                            }

                            // This message replaces the one set just above when the list became
                            // empty.
                            Info.Content = "Device with address:\n" + " [" + Convert.ToInt16(Address[0].Remove(0, 1)) + "]" + " \n has been removed from Chart";
                            Info.Visibility = Visibility.Visible;

                            break;
                        }
                    }
                }
                else
                {
                    Info.Content = "No  device in device list";
                    Info.Visibility = Visibility.Visible;
                }
                updateLabelPosition();
            }
            GC.Collect();
        }
        /// <summary>
        /// Closes the gap left by a removed label: each remaining label moves to 125 times its new
        /// index, matching the layout SetLabel uses.
        /// </summary>
        public void updateLabelPosition()
        {
            int counter = 0;
            foreach (DeviceInformationObject DO in SelectedDevices)
            {
                DO.LactualDeviceShownLabel.Margin = new Thickness(125 * counter, 5, 0, 5);
                counter++;
            }
            GC.Collect();
        }

        /// <summary>
        /// Slides the X window once time passes its right edge: with range 60 and uiCount 61,
        /// Maximum becomes 61 and Minimum 1. The Y axis grows to 125% of a value that reaches its
        /// top, so 40 against a maximum of 40 gives 50, leaving headroom until the next rise.
        /// </summary>
        public void UpdateChart1Axis(ushort uiCount, ushort uiMaxVal)
        {
            if (uiCount > axisTabMonitorChart1AxisX.Maximum)
            {
                axisTabMonitorChart1AxisX.Maximum = uiCount;
                // The width is the range last set by the range combo, so switching it back to
                // "Off" while reading keeps the width, as it keeps the axis.
                axisTabMonitorChart1AxisX.Minimum = axisTabMonitorChart1AxisX.Maximum - uiChart1AxisXRange;
            }
            if (uiMaxVal >= axisTabMonitorChart1AxisY.Maximum)
            {
                axisTabMonitorChart1AxisY.Maximum = uiMaxVal * 1.25;
            }
            // Stored for the next updateData, which only raises it further.
            theChartSeries.uiMaxValue = uiMaxVal;

        }
        private void cbTabMonitorChart1Selection_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A real value (index above 0) restarts the X axis at 0 to the range, titles the Y
            // axis with the value name and trims the series. Off disables the series with source
            // index -1 and clears the title.
            if (SelectedDevices.Count != 0)
            {
                if (cbTabMonitorChart1Selection.SelectedIndex > 0)
                {
                    axisTabMonitorChart1AxisX.Minimum = 0;
                    axisTabMonitorChart1AxisX.Maximum = uiChart1AxisXRange;
                    axisTabMonitorChart1AxisY.Title = cbTabMonitorChart1Selection.SelectedItem.ToString();
                    SetSeriesLength(1, uiChart1AxisXRange);
                }
                else
                {
                    SetChartSeriesSource(1, (short)(cbTabMonitorChart1Selection.SelectedIndex - 1), false);
                    axisTabMonitorChart1AxisY.Title = "";
                }
                GC.Collect();
            }
        }

        public void SetChartSeriesSource(
            ushort uiChartIdx,
            short iReadbackValueIdx,
            bool bSeriesEnabled
        )
        {
            // Resets the timeline and the maximum and points the series at read-back index
            // iReadbackValueIdx, where -1 means none, as noted on the field.
            theChartSeries.uiChartTimeBase = 0;
            theChartSeries.bSeriesEnabled = bSeriesEnabled;
            theChartSeries.iSeriesSourceValIdx = iReadbackValueIdx;
            theChartSeries.uiMaxValue = 0;

        }

        /// <summary>
        /// Keeps about 10% more points than fit the X range: range 60 s at 250 ms gives 60000 / 250
        /// = 240, then 240 * 110 / 100 = 264. A zero interval leaves the last length in place.
        /// </summary>
        public void SetSeriesLength(
            ushort uiChartIdx,
            ushort uiChartRange
        )
        {
            if (ulReadInterval != 0)
            {
                theChartSeries.uiSeriesLength = (ushort)((((uint)uiChartRange * 1000) / ulReadInterval) * 110 / 100);
            }

            ushort iSeriesLen;
            // A null first slot makes Count throw, which is caught and read as zero points.
            try
            {
                iSeriesLen = (ushort)theChartSeries.series[0].Count;
            }
            catch
            {
                iSeriesLen = 0;
            }

            // The subtraction is done in int, so when series 0 holds no more points than the
            // length, the count is zero or negative and nothing is removed. With 300 points and
            // length 264, the 36 oldest points go from every device's series, the number taken
            // from series 0.
            for (int i = 0; i < SelectedDevices.Count(); i++)
            {
                for (int k = 0; k < ((ushort)iSeriesLen - theChartSeries.uiSeriesLength); k++) theChartSeries.series[i].RemoveAt(0);
            }
        }
        private void cbTabMonitorChart1ShownDevices_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }

        private void cbTabMonitorRefresh_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Items from Load_params are numbers such as "250"; text such as N/A or once fails
            // Convert, and the swallowed exception leaves interval and length unchanged.
            try
            {
                SetMonitorReadInterval(Convert.ToUInt16(cbTabMonitorRefresh.SelectedItem));
                SetSeriesLength(1, uiChart1AxisXRange);
            }
            catch { }
        }
        private void tmrRead_Tick(object sender, EventArgs e)
        {
            // Mirrors bReadEndless into the timer, so once reading is ended elsewhere, the next
            // tick switches the timer off without plotting.
            tmrRead.IsEnabled = bReadEndless;
            if (bReadEndless)
            {
                updateData();
            }
        }

        private void Read_Click(object sender, RoutedEventArgs e)
        {
            if (cbTabMonitorChart1Selection.SelectedIndex > 0)
            {
                axisTabMonitorChart1AxisX.Minimum = 0;
                axisTabMonitorChart1AxisX.Maximum = uiChart1AxisXRange;
                axisTabMonitorChart1AxisY.Title = cbTabMonitorChart1Selection.SelectedItem.ToString();
                SetSeriesLength(1, uiChart1AxisXRange);
            }
            else
            {
                SetChartSeriesSource(1, (short)(cbTabMonitorChart1Selection.SelectedIndex - 1), false);
                axisTabMonitorChart1AxisY.Title = "";
            }
            GC.Collect();

            if (SelectedDevices.Count != 0)
            {
                // Plotting starts only when both the value and the range are other than Off;
                // otherwise a hint is shown.
                if (cbTabMonitorChart1Selection.SelectedIndex != 0 && cbTabMonitorChart1AxisXRange.SelectedIndex != 0)
                {
                    theChartSeries.bSeriesEnabled = true;
                    theChartSeries.iSeriesSourceValIdx = Convert.ToInt16(cbTabMonitorChart1Selection.SelectedIndex - 1);

                    // The lines of an earlier Read are removed; only the XAML series (index 0) stays.
                    while (chartTabMonitorChart1.Series.Count > 1) chartTabMonitorChart1.Series.RemoveAt(1);
                    // Fresh lines are bound to the current slots series[i] in list order, so line
                    // i, colour i and collection i stay matched.
                    for (int i = 0; i < SelectedDevices.Count(); i++)
                    {
                        chartTabMonitorChart1.Series.Add(addNewLineSeries(SelectedDevices[i], i));
                    }

                    bReadEndless = true;
                    tmrRead.Tick -= tmrRead_Tick; // one handler however often Read is pressed
                    tmrRead.Tick += tmrRead_Tick;
                    // The tick period is fixed at one second; the X step per point comes from
                    // ulReadInterval in updateData, not from this timer interval.
                    tmrRead.Interval = new TimeSpan(0, 0, 0, 1, 0);
                    tmrRead.Start();
                    tmrRead.IsEnabled = true;
                    // Sets the read interval and the Stop text; if the interval cannot be read, it
                    // stops the timer again.
                    ReadBackEnable();
                }
                else
                {
                    Info.Content = "Do select X and Y axis values";
                    Info.Visibility = Visibility.Visible;
                }
            }
            else
            {
                // With no selected devices, each press adds another placeholder entry to the
                // device combo.
                cbTabMonitorChart1ShownDevices.Items.Add("No connected device");
                Info.Content = "Do connect device and press \n Read button in main window ";
                Info.Visibility = Visibility.Visible;

            }
        }

        /// <summary>
        /// Builds one line whose points are the Key/Value pairs of series[i], coloured like the
        /// device's label by index i, with data points painted the same through a LineDataPoint
        /// style. It also stores the line on the device object, so callers that assign the result
        /// set the same reference again.
        /// </summary>
        public LineSeries addNewLineSeries(DeviceInformationObject DIO_ConectedSupplyPackage, int i)
        {

            LineSeries lineSeriesItem = new LineSeries();
            lineSeriesItem.Title = DIO_ConectedSupplyPackage.DTactualDevice.sDevName;
            lineSeriesItem.Name = "Line" + DIO_ConectedSupplyPackage.DTactualDevice.bDevAddr.ToString();

            lineSeriesItem.DependentValuePath = "Value";
            lineSeriesItem.IndependentValuePath = "Key";
            lineSeriesItem.Foreground = SetSolidBrushColor(SelectedColors, i);
            lineSeriesItem.IsEnabled = true;
            lineSeriesItem.Visibility = Visibility.Visible;
            lineSeriesItem.Opacity = 1;

            lineSeriesItem.ItemsSource = theChartSeries.series[i];

            Style style = new Style();
            style.TargetType = typeof(LineDataPoint);
            style.Setters.Add(new Setter(Control.BackgroundProperty, SetSolidBrushColor(SelectedColors, i)));

            lineSeriesItem.DataPointStyle = style;
            DIO_ConectedSupplyPackage.LSactualinLine = lineSeriesItem;

            return lineSeriesItem;
        }

        public void updateData()
        {
            // Advances time by the read interval in seconds, so 250 ms adds 0.25 per tick, then
            // adds one point per device from its current read-back values.
            double ChartRefreshSpan = (double)ulReadInterval / 1000;
            GC.Collect();
            theChartSeries.uiChartTimeBase += ChartRefreshSpan;
            for (int i = 0; i < SelectedDevices.Count(); i++)
            {
                // The plotted value is read at the combo's index minus one, the same index
                // Read_Click stored in iSeriesSourceValIdx.
                theChartSeries.series[i].Add(new KeyValuePair<double, double>(theChartSeries.uiChartTimeBase, SelectedDevices[i].DTactualDevice.saMonitorReadBackValues[cbTabMonitorChart1Selection.SelectedIndex - 1].uiVal));

                // Dropping one point once the count reaches uiSeriesLength holds each series at
                // uiSeriesLength - 1 points, such as 263 for a length of 264.
                if (theChartSeries.series[i].Count >= theChartSeries.uiSeriesLength)
                {
                    theChartSeries.series[i].RemoveAt(0);
                }
                // The maximum is taken over all devices and never falls until SetChartSeriesSource
                // or ReSetChart sets it to zero.
                if (theChartSeries.uiMaxValue < SelectedDevices[i].DTactualDevice.saMonitorReadBackValues[(byte)theChartSeries.iSeriesSourceValIdx].uiVal)
                {
                    theChartSeries.uiMaxValue = (ushort)SelectedDevices[i].DTactualDevice.saMonitorReadBackValues[(byte)theChartSeries.iSeriesSourceValIdx].uiVal;
                }
            }

            // The time base is cut to whole seconds for the axis check, so 1.25 s counts as 1.
            UpdateChart1Axis((ushort)theChartSeries.uiChartTimeBase, theChartSeries.uiMaxValue);
            GC.Collect();

        }

        /// <summary>
        /// Toggles on the Read control text. From Read, the interval comes from the custom box in
        /// seconds times 1000 if that box is enabled, otherwise from the refresh combo text in ms.
        /// Success turns on endless reading, shows Stop and recomputes the series length. A failed
        /// conversion sets the interval to zero, stops the timer and keeps Read. From Stop, reading
        /// ends and Read is shown.
        /// </summary>
        public void ReadBackEnable()
        {
            bool success = false;
            if ((string)Read.Content == "Read")
            {
                if (tbTabMonitorCustomReadInterval.IsEnabled)

                {
                    try
                    {
                        // A non-number or negative text makes Convert throw, which leads to the
                        // error box.
                        SetMonitorReadInterval(Convert.ToUInt32(tbTabMonitorCustomReadInterval.Text) * 1000);

                        success = true;
                    }

                    catch
                    {
                        MessageBox.Show("Incorrect custom read interval! ", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                        success = false;
                    }
                }
                else
                {
                    try
                    {
                        SetMonitorReadInterval(Convert.ToUInt16(cbTabMonitorRefresh.Text)); // could be "once" !!!

                        success = true;
                    }
                    catch { }
                }

                if (success)
                {
                    bReadEndless = true;
                    uiReadInterval = Convert.ToUInt16(cbTabMonitorRefresh.Text);

                    Read.Content = "Stop";
                    SetSeriesLength(1, uiChart1AxisXRange);
                }
                else
                {
                    SetMonitorReadInterval(0);
                    bReadEndless = false;
                    tmrRead.Stop();

                    Read.Content = "Read";
                }
            }
            else if ((string)Read.Content == "Stop")
            {
                ReadDeviceDataStop();
                Read.Content = "Read";
                GC.Collect();
            }
            GC.Collect();
        }

        // set monitor read (refresh) interval
        public void SetMonitorReadInterval(uint ulSetReadInterval)  // in ms
        {
            ulReadInterval = ulSetReadInterval;  // ulReadInterval internal = 'monitor' read (refreshing chart2 
            // Zero is the off value, so it also ends endless reading; a nonzero value does not
            // start it.
            if (ulReadInterval == 0)
            {
                bReadEndless = false;  // only by readinterval !=0 endless read (with tmrRead.Tick) is realized !
            }
        }
        /// <summary>
        /// Ends reading without touching the timer; tmrRead_Tick switches the timer off on its next
        /// tick.
        /// </summary>
        public void ReadDeviceDataStop()
        {
            ulReadInterval = 0;  // ulReadInterval internal = 'monitor' read (refreshing chart2 
            bReadEndless = false;  // only by readinterval !=0 endless read (with tmrRead.Tick) is realized !
        }

        private void Reset_Click(object sender, RoutedEventArgs e)
        {

        }
        public void ReSetChart(
               ushort uiChartIdx,
               short iReadbackValueIdx,
               bool bSeriesEnabled
           )
        {
            // Empties every point collection except the spare last slot and restarts the timeline
            // at zero.
            theChartSeries.uiChartTimeBase = 0;
            // The enable flag, source index and maximum are set inside the loop, so with a
            // single-slot array, where no device was ever added, none of them changes.
            for (int i = 0; i < theChartSeries.series.Length - 1; i++)
            {
                theChartSeries.series[i].Clear();

                theChartSeries.bSeriesEnabled = bSeriesEnabled;
                theChartSeries.iSeriesSourceValIdx = iReadbackValueIdx;
                theChartSeries.uiMaxValue = 0;
            }
        }
    }
}
