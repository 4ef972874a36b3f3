/*
 * Drives one chart from a 500 ms DispatcherTimer: each tick first moves the axis bounds and then
 * samples every enabled series. AddDevice and RemoveDevice maintain the parallel device and name
 * lists. AddChartSource and RemoveChartSource assign and free the four series slots and their
 * legend entries. The X values count ticks of chartTimeBase, so SetChartXRange must run before
 * points are kept, because a SeriesLength of 0 makes UpdateChart drop each new point at once.
 */
using ZennoTec;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.DataVisualization;
using System.Windows.Controls.DataVisualization.Charting;
using System.Windows.Media;

namespace SydaRel
{
	public class ChartObj
	{
		private double chartTimeBase = 0;
		/// <summary>
		/// Parsed in SetChartXRange and multiplied by 60; the index is a position in this array.
		/// </summary>
		public string[] axisXRangeInMinutes = { "1", "10", "30", "60" };
		public Brush[] chartBrushes = { Brushes.Blue, Brushes.Red, Brushes.Green, Brushes.Brown };
		/// <summary>
		/// A DispatcherTimer raises Tick on its dispatcher's thread, so each tick updates the bound
		/// collections on that thread.
		/// </summary>
		System.Windows.Threading.DispatcherTimer tmr = new System.Windows.Threading.DispatcherTimer();
		public BindingData_Chart bind = new BindingData_Chart();
		public ChartObj()
		{
			tmr.Tick += new EventHandler(tmr_Tick);
			tmr.Interval = new TimeSpan(0, 0, 0, 0, 500);  //500 ms
			tmr.Start();
			tmr.IsEnabled = true;
		}

		internal void AddDevice(string deviceName, ReadBackValue[] ReadBackValues)
		{
			//Need to make complete reinstantiation to make third sublevel field work. If we will add directly,
			//No update will given to Card parameter change level. May be B bug of WPF
			string[] st = new string[bind.DeviceNamesList.Count];
			for (int i = 0; i < bind.DeviceNamesList.Count; i++)
			{
				st[i] = bind.DeviceNamesList[i];
			}
			bind.DeviceNamesList.Clear();
			for (int i = 0; i < st.Length; i++)
			{
				bind.DeviceNamesList.Add(st[i]);
			}
			bind.DeviceNamesList.Add(deviceName);
			bind.DevicesList.Add(new DevicesClass() { DeviceName = deviceName, ReadBackValues = ReadBackValues });
			// Shows the readback names of the device just added.
			SetReadbackValuesNamesInList(bind.DeviceNamesList.Count - 1);
		}
		internal void RemoveDevice(int index)
		{
			// Goes from the end so that RemoveChartSource, which shortens AxisYList, does not
			// shift entries that are still to be checked.
			for (int i = bind.AxisYList.Count - 1; i >= 0; i--)
			{
				if (bind.AxisYList[i].DeviceIndex == index)
				{
					RemoveChartSource(i);
				}
			}
			foreach (YAxisListClass ls in bind.AxisYList)
			{
				if (ls.DeviceIndex > index)
				{
					ls.DeviceIndex--;
				}
			}

			// Copies each later device's data one place down and then drops the last object, so
			// the DevicesClass objects before index stay the same instances.
			for (int i = index; i < bind.DevicesList.Count - 1; i++)
			{
				bind.DevicesList[i].DeviceName = bind.DevicesList[i + 1].DeviceName;
				bind.DevicesList[i].ReadBackValues = bind.DevicesList[i + 1].ReadBackValues;
			}
			bind.DevicesList.RemoveAt(bind.DevicesList.Count-1);

			//Need to make complete reinstantiation to make third sublevel field work. If we will add directly,
			//No update will given to Card parameter change level. May be B bug of WPF
			string[] st = new string[bind.DeviceNamesList.Count];
			for (int i = 0; i < bind.DeviceNamesList.Count; i++)
			{
				st[i] = bind.DeviceNamesList[i];
			}
			bind.DeviceNamesList.Clear();
			for (int i = 0; i < st.Length; i++)
			{
				bind.DeviceNamesList.Add(st[i]);
			}
			bind.DeviceNamesList.RemoveAt(index);
			// Points the readback name list at the first device; it is left empty when no device
			// remains.
			SetReadbackValuesNamesInList(0);


			for (int i = 0; i < bind.ChartSeries.Length; i++)
			{
				if (bind.ChartSeries[i].DeviceIndex > index)
				{
					bind.ChartSeries[i].DeviceIndex--;
				}
			}
		}
		internal void SelectDeviceEnable(bool enable)
		{
			if (enable)
			{
				bind.VisibilityCbDevice = Visibility.Visible;
			}
			else
			{
				bind.VisibilityCbDevice = Visibility.Collapsed;
			}
		}
		internal void Pause(bool isPaused)
		{
			bind.IsPaused = isPaused;
		}
		internal void SetReadbackValuesNamesInList(int deviceIndex)
		{
			bind.ReadbackValuesNamesList.Clear();
			if (bind.DevicesList.Count > 0)
			{
				foreach (var b in bind.DevicesList[deviceIndex].ReadBackValues)
				{
					if (b.bShowInChart)
					{
						bind.ReadbackValuesNamesList.Add(b.sValueName);
					}
				}
			}
		}
		private void tmr_Tick(object sender, EventArgs e)
		{
			UpdateChartAxisMinMax();
			UpdateChart();
		}
		private void UpdateChart()
		{
			try
			{
				bool isAnySeriesEnabled = false;
				foreach (var samp in bind.ChartSeries)
				{
					// ORs across all four slots; for example, slots with flags false, true, false,
					// false give true.
					isAnySeriesEnabled |= samp.IsSeriesEnabled;
				}
				if (isAnySeriesEnabled && !bind.IsPaused)
				{
					chartTimeBase++;
					int tempMax = 0;
					int tempMin = 0;
					for (int i = 0; i < bind.ChartSeries.Length; i++)
					{
						if (bind.ChartSeries[i].IsSeriesEnabled)
						{
							var st = Convert.ToDouble(bind.DevicesList[bind.ChartSeries[i].DeviceIndex].ReadBackValues[bind.ChartSeries[i].SeriesSourceValIdx].Value);
							bind.ChartSeries[i].series.Add(new KeyValuePair<double, double>(chartTimeBase, (double)st));
							// The check runs after the add, so a series settles at SeriesLength
							// minus 1 points; with 660, the 660th add brings the count to 660 and
							// it drops back to 659.
							if (bind.ChartSeries[i].series.Count >= bind.ChartSeries[i].SeriesLength)
							{
								bind.ChartSeries[i].series.RemoveAt(0);
							}
							// Reads the same value again as an int for the extents; tempMax and
							// tempMin start at 0, so the tracked range always includes 0.
							var v = Convert.ToInt32(bind.DevicesList[bind.ChartSeries[i].DeviceIndex].ReadBackValues[bind.ChartSeries[i].SeriesSourceValIdx].Value);
							if (tempMax < v) { tempMax = v; }
							if (tempMin > v) { tempMin = v; }
						}
					}
					for (int i = 0; i < bind.ChartSeries.Length; i++)
					{
						// Applied to every slot, enabled or not, so all slots share the widest
						// extents seen.
						if (bind.ChartSeries[i].MaxValue < tempMax) { bind.ChartSeries[i].MaxValue = tempMax + 1; }
						if (bind.ChartSeries[i].MinValue > tempMin) { bind.ChartSeries[i].MinValue = tempMin - 1; }
					}
				}
			}
			catch { }
		}

		internal void SetChartXRange(int index)
		{
			if (index > -1)
			{
				// For example, index 1 selects "10", giving 600.
				bind.AxisXRange =  (ushort)(60*Convert.ToUInt16(axisXRangeInMinutes[index]));
				bind.AxisXMaximum = bind.AxisXMinimum + bind.AxisXRange;
				//Recalculate series len according 
				for (int i = 0; i < bind.ChartSeries.Length; i++)
				{
					// Room for the window plus 10 percent: 600 gives 600 * 110 / 100 = 660, and
					// 3600 gives 3960.
					bind.ChartSeries[i].SeriesLength = (ushort)(((bind.AxisXRange*1000)/ 1000) * 110 / 100);
					var cnt = (ushort)bind.ChartSeries[i].series.Count;
					// Removes the oldest points beyond the new length; when cnt is at most
					// SeriesLength the loop does not run.
					for (int j = 0; j < cnt- bind.ChartSeries[i].SeriesLength; j++)
					{
						bind.ChartSeries[i].series.RemoveAt(0);
					}
				}
			}
		}
		private void UpdateChartAxisMinMax()
		{
			//MaxMin update
			if (chartTimeBase > bind.AxisXMaximum)
			{
				bind.AxisXMaximum = chartTimeBase;
				bind.AxisXMinimum = bind.AxisXMaximum - bind.AxisXRange;
			}
			int tempMax = 0;
			int tempMin = 0;
			for (int i = 0; i < bind.ChartSeries.Length; i++)
			{
				if (tempMax < bind.ChartSeries[i].MaxValue)tempMax = bind.ChartSeries[i].MaxValue;
				if (tempMin > bind.ChartSeries[i].MinValue)tempMin = bind.ChartSeries[i].MinValue;
			}
			// The Y bounds only grow until ClearChart resets them; for example, a MaxValue of 11
			// against a maximum of 10 gives 13.2, and a MinValue of -6 against 0 gives -7.2.
			if (tempMax > bind.AxisYMaximum) bind.AxisYMaximum = tempMax * 1.2;
			if (tempMin < bind.AxisYMinimum) bind.AxisYMinimum = tempMin * 1.2;

		}

		internal void AddChartSource(int yNameIndex, int deviceIndex)
		{
			int chIdx = 0;
			if (bind.AxisYList.Count < bind.ChartSeries.Length)
			{
				if (yNameIndex >= 0)
				{
					byte ctr = 0;
					byte idx = (byte)yNameIndex;
					// Maps the position among shown values to the full array index. With shown,
					// hidden, shown and yNameIndex 1, the hidden entry pushes idx to 2 and the
					// loop stops with ctr 2.
					while (ctr != idx || !(bind.DevicesList[deviceIndex].ReadBackValues[ctr].bShowInChart))
					{
						if(!(bind.DevicesList[deviceIndex].ReadBackValues[ctr].bShowInChart))
						{
							idx++;
						}
						ctr++;
					}
					// Finds the first slot that is not enabled; the AxisYList count guard above
					// limits active sources to the slot count.
					for (int i = 0; i < bind.ChartSeries.Length; i++)
					{
						if (bind.ChartSeries[i].IsSeriesEnabled == false)
						{
							break;
						}
						chIdx++;
					}
					bind.ChartSeries[chIdx].IsSeriesEnabled = true;
					bind.ChartSeries[chIdx].SeriesSourceValIdx = (short)ctr;
					bind.ChartSeries[chIdx].MaxValue = 0;
					bind.ChartSeries[chIdx].DeviceIndex = deviceIndex;
					bind.AxisYList.Add(new YAxisListClass()
					{
						DeviceIndex = (int)deviceIndex,
						BackgroundColor = chartBrushes[chIdx],
						AxisYName = bind.DevicesList[deviceIndex].ReadBackValues[ctr].sValueName,
						TrendIndex = (int)chIdx
					});
				}
					
			}
		}
		//Search series to remove
		internal void RemoveChartSource(int  chartIndex)
		{
			// The slot is read before the entries shift, because the shift overwrites this entry's
			// TrendIndex.
			int yIdx = bind.AxisYList[chartIndex].TrendIndex;
			// Shifts legend data left instead of removing the entry at chartIndex, so the entry
			// objects before chartIndex stay the same instances.
			for (int i = chartIndex; i < bind.AxisYList.Count - 1; i++)
			{
				bind.AxisYList[i].BackgroundColor = bind.AxisYList[i + 1].BackgroundColor;
				bind.AxisYList[i].AxisYName = bind.AxisYList[i + 1].AxisYName;
				bind.AxisYList[i].DeviceIndex = bind.AxisYList[i + 1].DeviceIndex;
				bind.AxisYList[i].TrendIndex = bind.AxisYList[i + 1].TrendIndex;
			}
			bind.AxisYList.RemoveAt(bind.AxisYList.Count-1);
			bind.ChartSeries[yIdx].series.Clear();
			bind.ChartSeries[yIdx].IsSeriesEnabled = false;
			bind.OnPropertyChanged("RemoveChartSource");
		}
        internal void ClearChart()
        {
            foreach (var ser in bind.ChartSeries)
            {
                ser.series.Clear();
            }
            // Restarts the time base and restores the X window to 0 through AxisXRange and the Y
            // bounds to 0 through 10.
            chartTimeBase = 0;
            bind.AxisXMinimum = 0;
            bind.AxisXMaximum = bind.AxisXRange;
            bind.AxisYMaximum = 10;
            bind.AxisYMinimum = 0;
        }
    }
}
