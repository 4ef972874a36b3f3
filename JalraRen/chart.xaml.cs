/*
 * Backs a WPF window that plots one chosen readback value of several devices against time, one
 * coloured line per device. Devices are picked from a combo whose items read "[address]_name";
 * adding one appends it to the static SelectedDevices list, places a coloured label and keeps a
 * matching ObservableCollection slot in theChartSeries.series, and removing one hides its label
 * and re-spaces the rest. The combos set the plotted value, the X range in seconds and the read
 * interval in milliseconds, which SetSeriesLength turns into how many points each line keeps.
 * Read_Click rebuilds the lines and starts tmrRead; while bReadEndless holds, each tick runs
 * updateData, which appends one (time, value) point per device, drops the oldest beyond
 * uiSeriesLength and slides the axes through UpdateChart1Axis. The Read button's caption, "Read"
 * or "Stop", doubles as the running state that the add, remove and read handlers test.
 */
using GardeRex_Devices;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using System.Collections.ObjectModel;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Markup;
using System.Windows.Shapes;
using System.Windows.Controls.DataVisualization.Charting;

namespace JalraRen
{
    public partial class chart 
    {  
        /// <summary>
        /// Static, and emptied by each new chart window, whose series are built anew.
        /// Each entry's position matches its index in theChartSeries.series and SelectedColors.
        /// </summary>
        public static List<DeviceInformationObject> SelectedDevices = new List<DeviceInformationObject>();
        /// <summary>
        /// Run flag for sampling: tmrRead_Tick calls updateData only while it is true and copies it
        /// into the timer's IsEnabled, so clearing it stops the timer at its next tick.
        /// </summary>
        private bool _bReadEndless = false;
        private uint uiReadInterval = 0;
        /// <summary>
        /// Read interval in milliseconds; it drives the series length in SetSeriesLength and the x
        /// step and timer period of a running read, and 0 means no reading.
        /// </summary>
        private uint ulReadInterval = 0;
        private int _iseriesSize = 1;       
        /// <summary>
        /// Starting length of theChartSeries.series, read by the constructor; 1 gives a single
        /// empty slot ahead of the first device.
        /// </summary>
        private int uidefaultsize = 1;
        public int _uiDefaultsize
        {
            get { return uidefaultsize; }
            set { uidefaultsize = value; }
        }
        public int setChartSize
        {
            get { return _iseriesSize; }
            set { _iseriesSize = value; }
        }
        public bool bReadEndless
        {
            get { return _bReadEndless; }
            set { _bReadEndless = value; }
        }
        public string[] ValNames
        {
            get { return valNames; }
            set { valNames = value; }
        }

        public string[] ListOfVals
        {
            get {return _listofvals;}
            set{_listofvals = value;}
        }
        /// <summary>
        /// X-axis range in seconds, set by the range combo as minutes times 60; it stays 0 until a
        /// range other than "Off" is chosen.
        /// </summary>
        public UInt16 uiChart1AxisXRange = 0;
        private string[] _listofvals;
        /// <summary>
        /// Pairs a value text and name with a one-way Binding whose path is the given source
        /// property name.
        /// </summary>
        struct ReadBackValue
        {
            public ReadBackValue(string _tbVal, string _sLabel, string _sBindingSource, string _sValueName)
            {
                tbVal = _tbVal;
                sValueName = _sValueName;
                bind = new Binding();
                bind.Path = new System.Windows.PropertyPath(_sBindingSource);
                bind.Mode = BindingMode.OneWay;
                bind.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
            }
            public string tbVal;
            public string sValueName;
            public Binding bind;
        }
        /// <summary>
        /// Names of the readback values offered in the value combo; Load_params lists them after
        /// "Off", so combo index minus one is the readback index.
        /// </summary>
        public string[] valNames = new string[0];
        /// <summary>
        /// Index 0 "Off" leaves the range unchanged; the other entries are minutes, looked up by
        /// index rather than from the combo text, which gets " min" appended.
        /// </summary>
        public string[] sAxisXRangeInMinutes = { "Off", "1", "10", "30", "60" };
        /// <summary>
        /// Millisecond choices framed by "once" and "custom"; Load_params offers only the numeric
        /// entries between them, while the constructor lists all of them.
        /// </summary>
        public string[] sReadIntervals = new string[] { "once", "250", "500", "1000", "2000", "5000", "custom" };
        /// <summary>
        /// Sampling timer; Read_Click sets its period and starts it, and tmrRead_Tick turns it off
        /// once bReadEndless is false.
        /// </summary>
        public DispatcherTimer tmrRead = new DispatcherTimer();
        /// <summary>
        /// Shared sample store: series[k] holds (seconds, value) points for SelectedDevices[k], and
        /// the other fields track the plotted readback index, the running time, the largest value
        /// seen and the point limit per line.
        /// </summary>
        public struct ChartSeries
        {
            public ObservableCollection<KeyValuePair<double, double>>[] series;
            public Int16 iSeriesSourceValIdx;
            public double uiChartTimeBase;
            public bool bSeriesEnabled;
            public ChartSeries(ObservableCollection<KeyValuePair<double, double>>[] _series, Int16 _iSeriesSourceValIdx, UInt16 _uiChartTimeBase, Boolean _bSeriesEnabled)
            {
                series = _series;
                
                bSeriesEnabled = _bSeriesEnabled;
                iSeriesSourceValIdx = _iSeriesSourceValIdx;
                uiChartTimeBase = _uiChartTimeBase;
                uiMaxValue = 20;
                uiSeriesLength = 60;
            }
            public UInt16 uiMaxValue;
            public UInt16 uiSeriesLength;
        }
        /// <summary>
        /// Created with the parameterless form, so uiMaxValue and uiSeriesLength start at 0 and
        /// series at null rather than the constructor's 20 and 60; the window constructor then
        /// allocates series.
        /// </summary>
        public ChartSeries theChartSeries = new ChartSeries();
        /// <summary>
        /// Line and label colours, picked by list position modulo six through SetSolidBrushColor.
        /// </summary>
        public System.Windows.Media.SolidColorBrush[] SelectedColors = {
            System.Windows.Media.Brushes.Blue,
            System.Windows.Media.Brushes.Red,
            System.Windows.Media.Brushes.Green,
            System.Windows.Media.Brushes.Magenta,
            System.Windows.Media.Brushes.Cyan,
            System.Windows.Media.Brushes.DarkOrange
        };
        /// <summary>
        /// The device last passed to AddDeviceToSelectList.
        /// </summary>
        public Device_Template device;
        public DeviceInformationObject deviceInChart;
        public chart()
        {
            InitializeComponent();
            // series gets _uiDefaultsize slots, all null; Button_Click puts collections into them
            // as devices are added.
            theChartSeries.series = new ObservableCollection<KeyValuePair<double, double>>[_uiDefaultsize];
            theChartSeries.iSeriesSourceValIdx = 0;
            theChartSeries.uiChartTimeBase = 0;
            theChartSeries.bSeriesEnabled = false;
            // The list is static, so entries left by an earlier window are dropped here, before
            // Window_Loaded tests its count.
            SelectedDevices.Clear();

            foreach (string s in sReadIntervals)
            {
                cbTabMonitorRefresh.Items.Add(s.ToString());
            }
        }
        /// <summary>
        /// Sets up the device wrapper's own label as "[address]_name", places it in row 1, column 0
        /// of gTabWindow at 125 units per already listed device and colours it like its line.
        /// </summary>
        public Label SetLabel(DeviceInformationObject newObjectToBeAddedLabelMember)
        {
            Label labelToAdd = newObjectToBeAddedLabelMember.LactualDeviceShownLabel;
            labelToAdd.Name = "lab_" + newObjectToBeAddedLabelMember.DTactualDevice.bDevAddr.ToString();
            labelToAdd.Content = "[" + newObjectToBeAddedLabelMember.DTactualDevice.bDevAddr.ToString() + "]_" + newObjectToBeAddedLabelMember.DTactualDevice.sDevName;
            labelToAdd.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
            labelToAdd.Height = 25;
            labelToAdd.Width = 120;
            // Counts the devices already listed; AddDeviceToSelectList calls this before adding
            // the new one, so the count equals the index the device will get, e.g. the third
            // device gets 2 and a left margin of 250.
            int counter = 0;
            foreach (var item in SelectedDevices)
            {
                counter++;
            }
            labelToAdd.Margin = new System.Windows.Thickness(125 * counter, 5, 0, 5);
            labelToAdd.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
            // The colour index is that same count; past the six entries of SelectedColors the
            // colours start again.
            labelToAdd.Foreground = SetSolidBrushColor(SelectedColors, counter);
            Grid.SetRow(labelToAdd, 1);
            Grid.SetColumn(labelToAdd, 0);
            this.gTabWindow.Children.Add(labelToAdd);
            return labelToAdd;
        }
        public SolidColorBrush SetSolidBrushColor(SolidColorBrush[] _SelectedColors, int counter)
        {
            // Wraps with modulo: counter 7 with six colours gives index 1, Red; an empty array
            // would throw DivideByZeroException.
            return _SelectedColors[counter % _SelectedColors.Length];
        }

        private void Window_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            Reset.IsEnabled = false;
            bAddNewChart.IsEnabled = false;
            // Every device other than one named "utility" in any case is offered as
            // "[address]_name", the form the add and remove handlers split back into an address;
            // ValNames ends up holding the names of the last such device.
            foreach (Device_Template i in DeviceManager.DevList)
            {
                if (i.sDevName.ToLower() != "utility")
                {
                    ValNames = i.GetMonitorReadBackValuesNames();
                 cbTabMonitorChart1ShownDevices.Items.Add("[" + i.bDevAddr.ToString() + "]_" + i.sDevName.ToString());
                    // With the list empty, as after the constructor cleared it, the combos are
                    // filled with "N/A" instead.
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

        private void cbTabMonitorChart1AxisXRange_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (cbTabMonitorChart1AxisXRange.SelectedIndex > 0)
            {
                // E.g. index 2 is "10" minutes, so the range is 600 seconds and the X maximum
                // becomes the minimum plus 600; the point limit is then recomputed for the new
                // range.
                this.uiChart1AxisXRange = (UInt16)(60 * Convert.ToUInt16(sAxisXRangeInMinutes[cbTabMonitorChart1AxisXRange.SelectedIndex]));
                this.axisTabMonitorChart1AxisX.Maximum = this.axisTabMonitorChart1AxisX.Minimum + this.uiChart1AxisXRange;
                SetSeriesLength(1, this.uiChart1AxisXRange);
            }
        }
        /// <summary>
        /// Leaves each of the value, range and refresh combos with one selected "N/A" item, used
        /// when no device is listed.
        /// </summary>
        private void setAllNa()
        {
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

        /// <summary>
        /// Rebuilds the value, range and refresh combos when at least one device is listed, each
        /// with its first item selected; clearing the items also raises their SelectionChanged
        /// handlers.
        /// </summary>
        private void Load_params(string[] _valNames)
        {
            string[] valNames2 = _valNames;
            

            cbTabMonitorChart1Selection.Items.Clear();

            cbTabMonitorChart1AxisXRange.Items.Clear();

            cbTabMonitorRefresh.Items.Clear();
            if (SelectedDevices.Count > 0)
            {
                // "Off" sits at index 0, so a chosen value's index in the device's readback array
                // is SelectedIndex - 1.
                cbTabMonitorChart1Selection.Items.Add("Off");
                for (int i = 0; i < valNames2.Length; i++)
                {
                    cbTabMonitorChart1Selection.Items.Add(valNames2[i].ToString());
                }
                cbTabMonitorChart1Selection.SelectedIndex = 0;
                foreach (string s in sAxisXRangeInMinutes)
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
                // Starts at 1 and stops one short of the end, skipping "once" and "custom" so that
                // every item parses as milliseconds.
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
        /// <summary>
        /// Adds the device picked in cbTabMonitorChart1ShownDevices to the chart list, refusing a
        /// second device with the same address, and then readies a collection for it in
        /// theChartSeries.series.
        /// </summary>
        private void Button_Click(object sender, System.Windows.RoutedEventArgs e)
        {  
            // A running read ("Stop" shown) is ended and the caption reset before the list
            // changes.
            if (Read.Content.ToString() == "Stop")
            {
                ReadDeviceDataStop();
                this.SetMonitorReadInterval(0);
                bReadEndless = false;
                tmrRead.Stop();
                Read.Content = "Read";
                System.GC.Collect();
            }

            if (cbTabMonitorChart1ShownDevices.SelectedItem == null)
            {
                Info.Content = "Do select Device first !";
                Info.Visibility = Visibility.Visible;
            }
            else
            {
                foreach (Device_Template i in DeviceManager.DevList)
                {

                    // The item "[3]_Name" splits at ']' into "[3" and "_Name"; dropping the first
                    // character leaves "3", which is compared with each device's address.
                    String[] n = cbTabMonitorChart1ShownDevices.SelectedItem.ToString().Split(']');



                    if (i.bDevAddr == Convert.ToInt16(n[0].Remove(0, 1)))
                    {
                        if (i.sDevName.ToLower() != "utility")
                        {
                            if ( SelectedDevices.Count == 0)
                            {
                                if (AddDeviceToSelectList(i))
                                {
                                    // Count - 1 is the new device's list, colour and series index;
                                    // the slot this line binds to is filled at the end of this
                                    // handler, and Read_Click binds fresh lines before plotting.
                                    SelectedDevices[SelectedDevices.Count - 1].LSactualinLine = addNewLineSeries(SelectedDevices[SelectedDevices.Count - 1], SelectedDevices.Count - 1);
                                    Info.Content = "Device: " + i.sDevName + "\n with address [" + i.bDevAddr.ToString() + "] \n was added to chart";
                                }
                            }
                            else
                            {
                                // Duplicate check by address across the listed devices.
                                bool present = false;
                                foreach (DeviceInformationObject d in SelectedDevices)
                                {
                                    if (i.bDevAddr == d.DTactualDevice.bDevAddr)
                                    {
                                        present = true;
                                        Info.Content = " Device with this exact address \n is already in the list";
                                        Info.Visibility = Visibility.Visible;
                                        break;

                                    }
                                    else
                                    {
                                        continue;
                                    }
                                }

                                if (present == false)
                                {
                                  if(AddDeviceToSelectList(i))
                                {
                                    SelectedDevices[SelectedDevices.Count - 1].LSactualinLine = addNewLineSeries(SelectedDevices[SelectedDevices.Count - 1], SelectedDevices.Count - 1);
                                    Info.Content = "Device: " + i.sDevName + "\n with address [" + i.bDevAddr.ToString() + "] \n was added to chart";
                                }
                                }

                            }
                        } 

                    }
                }
                // Refills the combos with valNames, which resets each selection to its first item.
                if(SelectedDevices.Count != 0)
                {
                    Load_params(valNames);
                }
            }
            // Keeps one collection per listed device: when the array is no longer than the list,
            // its last slot gets a new collection and the array grows by one null slot. Trace:
            // length 1, first device added, slot 0 filled, length 2 with slot 1 null; if a press
            // adds nothing, the else branch fills that last slot instead.
            if(theChartSeries.series.Length <= System.Linq.Enumerable.Count(SelectedDevices))
            {
                theChartSeries.series[this.theChartSeries.series.Length - 1] = new ObservableCollection<KeyValuePair<double, double>>();

                Array.Resize(ref this.theChartSeries.series, theChartSeries.series.Length + 1);
            }
            else
            {
                theChartSeries.series[this.theChartSeries.series.Length - 1] = new ObservableCollection<KeyValuePair<double, double>>();

            }
        }


        /// <summary>
        /// The label is set up before the Add so SetLabel's count gives the new device's index; the
        /// result is always true.
        /// </summary>
        private bool AddDeviceToSelectList(Device_Template _device)
        {
            device = _device;
            DeviceInformationObject d = new DeviceInformationObject(device);
            d.LactualDeviceShownLabel = SetLabel(d);
            SelectedDevices.Add(d);
            return true;
        }
        /// <summary>
        /// Removes the device picked in the shown-devices combo from the chart list, hiding its
        /// label and re-spacing the remaining labels; an empty list also resets the stored series.
        /// </summary>
        private void Remove_from_list_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (Read.Content.ToString() == "Stop")
            {
                ReadDeviceDataStop();
                this.SetMonitorReadInterval(0);
                bReadEndless = false;
                tmrRead.Stop();
                
                Read.Content = "Read";
                System.GC.Collect();
            }
            if (SelectedDevices.Count == 0)
            {
                // Acts only when the range combo is not already showing "N/A"; the chart store is
                // reset either way.
                if (cbTabMonitorChart1AxisXRange.SelectedItem.ToString()!="N/A")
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
                    foreach (DeviceInformationObject i in SelectedDevices)
                    {

                        String[] n = cbTabMonitorChart1ShownDevices.SelectedItem.ToString().Split(']');

                        // Same "[address]_name" parsing as in Button_Click.
                        if (i.DTactualDevice.bDevAddr == Convert.ToInt16(n[0].Remove(0, 1)))
                        {
                            i.LactualDeviceShownLabel.Visibility = Visibility.Hidden;
                            // The removal inside the foreach is followed directly by break;
                            // continuing the loop after changing the list would make the
                            // enumerator throw InvalidOperationException.
                            SelectedDevices.Remove(i);
                            // When the last device goes, the combos fall back to "N/A" and the
                            // series are cleared; the removal message below then replaces the "No
                            // device" text.
                            if (SelectedDevices.Count == 0)
                            {
                                Info.Content = "No device to show in chart";
                                setAllNa();
                                ReSetChart(1, 0, false);
                            }

                            Info.Content = "Device with address:\n [" + Convert.ToInt16(n[0].Remove(0, 1)).ToString() + "] \n has been removed from Chart";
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
                // Closes the gap left by the hidden label.
                updateLabelPosition();
            }
            System.GC.Collect();
        }

        /// <summary>
        /// Lays the labels out left to right by list position, 125 units apart as in SetLabel;
        /// their colours are not reassigned.
        /// </summary>
        public void updateLabelPosition()
        {
            int counter = 0;
            foreach (DeviceInformationObject i in SelectedDevices)
            {
                i.LactualDeviceShownLabel.Margin = new System.Windows.Thickness(125 * counter, 5, 0, 5);
                counter++;

            }
            System.GC.Collect();
        }
        /// <summary>
        /// Called by updateData with the elapsed seconds truncated to a whole number and the
        /// largest value seen.
        /// </summary>
        public void UpdateChart1Axis( UInt16 uiCount, UInt16 uiMaxVal )
        {
            // The X window moves only once the newest time passes its maximum; e.g. with range 60
            // and time 61 the axis then shows 1 to 61.
            if ( (double)uiCount > this.axisTabMonitorChart1AxisX.Maximum )
            {
               
                this.axisTabMonitorChart1AxisX.Maximum = (double)uiCount;
                // The X window trails the newest time by the chosen range in seconds. That is the
                // range last set by the range combo, so switching it back to "Off" while reading
                // keeps the width, as it keeps the axis.
                this.axisTabMonitorChart1AxisX.Minimum = this.axisTabMonitorChart1AxisX.Maximum - this.uiChart1AxisXRange;
            }
            // Y grows with 25% headroom when a value reaches the top: a value of 40 against a
            // maximum of 40 raises it to 50; it never shrinks here.
            if (((double)uiMaxVal) >= this.axisTabMonitorChart1AxisY.Maximum)
            {
                this.axisTabMonitorChart1AxisY.Maximum = uiMaxVal * 1.25;
            }
            this.theChartSeries.uiMaxValue = uiMaxVal;

        }
        /// <summary>
        /// Picking a value (index above 0) resets the X axis to 0 through the range and titles Y
        /// with the value name; picking "Off" disables the series with source index -1.
        /// </summary>
        private void cbTabMonitorChart1Selection_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (SelectedDevices.Count != 0)
            {
                if (cbTabMonitorChart1Selection.SelectedIndex > 0)
                {
                    this.axisTabMonitorChart1AxisX.Minimum = 0;
                    this.axisTabMonitorChart1AxisX.Maximum = this.uiChart1AxisXRange;
                    this.axisTabMonitorChart1AxisY.Title = this.cbTabMonitorChart1Selection.SelectedItem.ToString();
                    SetSeriesLength(1, this.uiChart1AxisXRange);
                   
                }
                else
                {
                    SetChartSeriesSource(1, (short)(this.cbTabMonitorChart1Selection.SelectedIndex - 1), false);
                    this.axisTabMonitorChart1AxisY.Title = "";
                }
                System.GC.Collect();
            }
        }

        /// <summary>
        /// Restarts the time base and the largest value and records which readback value to plot
        /// and whether the series is on.
        /// </summary>
        public void SetChartSeriesSource(UInt16 uiChartIdx, Int16 iReadbackValueIdx, Boolean bSeriesEnabled)
        {
            this.theChartSeries.uiChartTimeBase = 0;
            this.theChartSeries.bSeriesEnabled = bSeriesEnabled;
            theChartSeries.iSeriesSourceValIdx = iReadbackValueIdx;
            theChartSeries.uiMaxValue = 0;


        }
        /// <summary>
        /// Derives how many points each line keeps from the range in seconds and the read interval,
        /// then trims stored points down to that limit.
        /// </summary>
        public void SetSeriesLength(UInt16 uiChartIdx, UInt16 uiChartRange)
        {
            if (ulReadInterval > 0)
            {
                // Samples in the range plus 10%: 600 s at 500 ms gives 600000 / 500 = 1200, times
                // 110 / 100 = 1320. With no interval the previous limit stays.
                this.theChartSeries.uiSeriesLength = (UInt16)((uiChartRange * 1000) / this.ulReadInterval * 110 / 100);
            }
            UInt16 uiCount;
            try
            {
                // The first collection's count stands for all lines; a null or missing slot 0
                // gives 0, so nothing is trimmed.
                uiCount = (UInt16)theChartSeries.series[0].Count;
            }
            catch
            {
                uiCount = 0;
            }

            // Each listed device's line loses its oldest points by the excess, e.g. 1500 stored
            // with a limit of 1320 drops 180 from each; within the limit the inner loop does not
            // run.
            for (int k = 0; k <Enumerable.Count(SelectedDevices); k++)
                for (int i = 0; i < uiCount - this.theChartSeries.uiSeriesLength; i++)
                {

                    this.theChartSeries.series[k].RemoveAt(0);
                }
        }
        private void cbTabMonitorChart1ShownDevices_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
           
        }

        /// <summary>
        /// The selected item is taken as milliseconds; "once", "custom" or "N/A" throw and are
        /// ignored, leaving the interval unchanged, while a null selection, as when the items are
        /// cleared, converts to 0 and clears bReadEndless.
        /// </summary>
        private void cbTabMonitorRefresh_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                this.SetMonitorReadInterval(Convert.ToUInt16(cbTabMonitorRefresh.SelectedItem));
                SetSeriesLength( 1 , this.uiChart1AxisXRange);
            }
            catch
            {
 
            }
        }

        /// <summary>
        /// Copying bReadEndless into IsEnabled stops the timer on the first tick after a stop, so
        /// no point is added once the flag is cleared.
        /// </summary>
        private void tmrRead_Tick(object sender, EventArgs e)
        {
            this.tmrRead.IsEnabled = this.bReadEndless;

            if (this.bReadEndless)
            {
                this.updateData();
            }
          
        }

        /// <summary>
        /// Starts plotting when both a value and an X range are chosen: it rebuilds one line per
        /// listed device bound to its collection, starts tmrRead and lets ReadBackEnable set the
        /// interval; when "Stop" is shown, ReadBackEnable ends the read instead.
        /// </summary>
        private void Read_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Same axis setup as the value combo handler, run again so that a read starts from the
            // current selection.
            if (this.cbTabMonitorChart1Selection.SelectedIndex > 0)
            {
                this.axisTabMonitorChart1AxisX.Minimum = 0;
                this.axisTabMonitorChart1AxisX.Maximum = this.uiChart1AxisXRange;
                this.axisTabMonitorChart1AxisY.Title = this.cbTabMonitorChart1Selection.SelectedItem.ToString();
                SetSeriesLength(1, this.uiChart1AxisXRange);
            }
            else
            {
                SetChartSeriesSource(1, (short)(this.cbTabMonitorChart1Selection.SelectedIndex - 1), false);
                this.axisTabMonitorChart1AxisY.Title = "";
            }
            System.GC.Collect();
            if (SelectedDevices.Count != 0)
            {

                if (this.cbTabMonitorChart1Selection.SelectedIndex != 0 && this.cbTabMonitorChart1AxisXRange.SelectedIndex != 0)
                {

                    this.theChartSeries.bSeriesEnabled = true;
                    // The stored source index is the combo index minus one, matching the "Off"
                    // entry at 0.
                    this.theChartSeries.iSeriesSourceValIdx = Convert.ToInt16(this.cbTabMonitorChart1Selection.SelectedIndex - 1);

                    // The lines of an earlier Read are removed; only the XAML series (index 0) stays.
                    while (this.chartTabMonitorChart1.Series.Count > 1) this.chartTabMonitorChart1.Series.RemoveAt(1);
                    for (int i = 0; i < Enumerable.Count(SelectedDevices); i++)
                    {
                        this.chartTabMonitorChart1.Series.Add(addNewLineSeries(SelectedDevices[i], i));
                    }
                    this.bReadEndless = true;
                    tmrRead.Tick -= new EventHandler(tmrRead_Tick); // one handler however often Read is pressed
                    tmrRead.Tick += new EventHandler(tmrRead_Tick);
                    // A one-second period is set first and replaced below; ReadBackEnable has to
                    // run before that line, as it is what sets ulReadInterval.
                    tmrRead.Interval = new TimeSpan(0, 0, 0, 1);
                    tmrRead.Start();
                    tmrRead.IsEnabled = true;
                    ReadBackEnable();
                    // The chart samples at the chosen read interval, the step updateData adds to the x value.
                    if (ulReadInterval > 0) tmrRead.Interval = TimeSpan.FromMilliseconds(ulReadInterval);
                }
                else
                {
                    Info.Content = "Do select X and Y axis values";
                    Info.Visibility = Visibility.Visible;
                }
            }
            else
            {
                    // With no device listed, an explanatory item is put into the device combo.
                    cbTabMonitorChart1ShownDevices.Items.Add("No connected device");
                    Info.Content = "Do connect device and press \n Read button in main window ";
                    Info.Visibility = Visibility.Visible;

            }
        }
        /// <summary>
        /// Builds a line for the device at list position i: Key (seconds) on X, Value on Y, bound
        /// to theChartSeries.series[i], coloured like its label by i modulo six; the line is also
        /// stored on the device wrapper.
        /// </summary>
        public LineSeries addNewLineSeries(DeviceInformationObject DIO_ConectedSupplyPackage, int i)
        {
            LineSeries s = new LineSeries();

            s.Title = DIO_ConectedSupplyPackage.DTactualDevice.sDevName;
            s.Name = "Line" + DIO_ConectedSupplyPackage.DTactualDevice.bDevAddr.ToString();
            s.DependentValuePath = "Value";
            s.IndependentValuePath = "Key";

            s.Foreground = SetSolidBrushColor(SelectedColors, i);
            s.IsEnabled = true;
            s.Visibility = System.Windows.Visibility.Visible;


            s.Opacity = 1.0;

            s.ItemsSource = theChartSeries.series[i];

            // data points are drawn in the series colour
            Style linedatapoint = new Style();
            linedatapoint.TargetType = typeof(System.Windows.Controls.DataVisualization.Charting.LineDataPoint);
            linedatapoint.Setters.Add(new Setter(System.Windows.Controls.DataVisualization.Charting.LineDataPoint.BackgroundProperty, SetSolidBrushColor(SelectedColors, i)));

            s.DataPointStyle = linedatapoint;
            DIO_ConectedSupplyPackage.LSactualinLine = s;
            return s;
        }

        /// <summary>
        /// Runs on each tick while reading: appends the current readback value of every listed
        /// device at the new time, caps each line at uiSeriesLength, tracks the largest value and
        /// moves the axes.
        /// </summary>
        public void updateData()
        {
            // The x value advances by the configured read interval in seconds (500 ms gives 0.5),
            // which Read_Click also sets as the timer period.
            double uiTimeStep = ulReadInterval / 1000d;
            System.GC.Collect();
            this.theChartSeries.uiChartTimeBase = this.theChartSeries.uiChartTimeBase + uiTimeStep;
            for (int i = 0; i < Enumerable.Count(SelectedDevices); i++)
            {
                // The plotted value is the device's readback entry at the value combo's index
                // minus one, read as uiVal.
                this.theChartSeries.series[i].Add(new KeyValuePair<double, double>(this.theChartSeries.uiChartTimeBase, (double)SelectedDevices[i].DTactualDevice.saMonitorReadBackValues[this.cbTabMonitorChart1Selection.SelectedIndex - 1].uiVal));


                // Checked after the Add, so a full line stays one below the limit: with a limit of
                // 1320 the 1320th point pushes out the oldest, leaving 1319.
                if (this.theChartSeries.series[i].Count >= this.theChartSeries.uiSeriesLength)
                {
                    this.theChartSeries.series[i].RemoveAt(0);
                }


                // The largest value is compared through the stored source index and cast to UInt16
                // for the axis.
                if ((double)this.theChartSeries.uiMaxValue < SelectedDevices[i].DTactualDevice.saMonitorReadBackValues[this.theChartSeries.iSeriesSourceValIdx].uiVal)
                {
                    this.theChartSeries.uiMaxValue = (UInt16)SelectedDevices[i].DTactualDevice.saMonitorReadBackValues[this.theChartSeries.iSeriesSourceValIdx].uiVal;
                }
            }
            // The time is truncated to whole seconds for the axis: 12.5 becomes 12.
            UpdateChart1Axis((UInt16)(theChartSeries.uiChartTimeBase), theChartSeries.uiMaxValue);
            System.GC.Collect();
        }


        /// <summary>
        /// Toggles reading by the Read caption: from "Read" it sets the interval, in seconds from
        /// the custom text box when that box is enabled or else in milliseconds from the refresh
        /// combo, and switches the caption to "Stop"; from "Stop" it ends the read.
        /// </summary>
        public void ReadBackEnable()
        {
            bool blSetMonitorIntervals = false;
            if (Read.Content.ToString() == "Read")
            {
                if (tbTabMonitorCustomReadInterval.IsEnabled)
                {

                    try
                    {
                        // Custom seconds become milliseconds: "2" gives 2000.
                        this.SetMonitorReadInterval(Convert.ToUInt32(tbTabMonitorCustomReadInterval.Text) * 1000);
                        blSetMonitorIntervals = true;
                    }
                    catch
                    {
                        System.Windows.MessageBox.Show("Incorrect custom read interval! ", "Error", System.Windows.MessageBoxButton.OK, MessageBoxImage.Error);
                        blSetMonitorIntervals = false;
                    }
                }
                else
                {
                    try
                    {
                        // Combo text such as "500" is used as milliseconds; text that is not a
                        // number leaves blSetMonitorIntervals false with no message.
                        this.SetMonitorReadInterval(Convert.ToUInt16(cbTabMonitorRefresh.Text));
                        blSetMonitorIntervals = true;
                    }
                    catch
                    {
                        blSetMonitorIntervals = false;
                    }
                }
                // On success the point limit is recomputed for the new interval; on failure
                // reading is switched off and the timer stopped.
                if (blSetMonitorIntervals == true)
                {
                    this.bReadEndless = true;
                    this.uiReadInterval = Convert.ToUInt16(cbTabMonitorRefresh.Text);
                    Read.Content = "Stop";
                    SetSeriesLength(1, this.uiChart1AxisXRange);

                }
                else
                {
                    this.SetMonitorReadInterval(0);
                    this.bReadEndless = false;
                    tmrRead.Stop();
                    Read.Content = "Read";
                }
            }
            else if (Read.Content.ToString() == "Stop")
            {
                ReadDeviceDataStop();               
                Read.Content = "Read";
                System.GC.Collect();
            }
            System.GC.Collect();
        }

        /// <summary>
        /// Stores the interval in milliseconds; 0 also clears bReadEndless, so the timer stops on
        /// its next tick.
        /// </summary>
        public void SetMonitorReadInterval(UInt32 ulSetReadInterval)
        {
            this.ulReadInterval = ulSetReadInterval;
            if (this.ulReadInterval == 0)
            {
                bReadEndless = false;
            }
        }

        /// <summary>
        /// Ends a read by zeroing the interval and the run flag; switching the timer off is left to
        /// tmrRead_Tick.
        /// </summary>
        public void ReadDeviceDataStop()
        {
            ulReadInterval = 0;
            bReadEndless = false;
        }


        private void Reset_Click(object sender, System.Windows.RoutedEventArgs e)
        {

        }
        /// <summary>
        /// Restarts the time base and empties the stored points; the loop stops before the last
        /// slot, which Button_Click can leave null, and the enabled flag, source index and maximum
        /// are set only when at least one collection is cleared, i.e. with two or more slots.
        /// </summary>
        public void ReSetChart(UInt16 uiChartIdx, Int16 iReadbackValueIdx, Boolean bSeriesEnabled)
        {
            theChartSeries.uiChartTimeBase = 0;
            for (int i =  0; i <theChartSeries.series.Length - 1; i++)
            {
            this.theChartSeries.series[i].Clear();
                this.theChartSeries.bSeriesEnabled = bSeriesEnabled;
                theChartSeries.iSeriesSourceValIdx = iReadbackValueIdx;
                theChartSeries.uiMaxValue = 0;
            }
        }
    }
}
