/*
 * Holds the state that a WPF chart view binds to, with change notification, while ChartObj updates
 * that state. BindingData_Chart carries the axis bounds, the pause flag, the device and
 * readback-name lists shown for selection, the Y-axis legend entries and a visibility flag, and
 * each setter raises PropertyChanged. Its ChartSeries array is four fixed slots that hold the
 * plotted points. YAxisListClass legend entries point into those slots through TrendIndex and into
 * DevicesList through DeviceIndex, so removing a device or a source must keep both indexes in
 * step. ChartSeries and its numeric members are plain fields, so changes to them raise no
 * notification; only their ObservableCollection of points does.
 */
using ZennoTec;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Media;

namespace SydaRel
{
    public class BindingData_Chart : INotifyPropertyChanged
    {
        /// <summary>
        /// Four slots, matching the four brushes in ChartObj; a slot is in use while
        /// IsSeriesEnabled is true, and AddChartSource takes the first free one.
        /// </summary>
        public ChartSeries[] ChartSeries = { new ChartSeries(), new ChartSeries(), new ChartSeries(), new ChartSeries()};
        public event PropertyChangedEventHandler PropertyChanged;
        private double _AxisXMinimum;
        private double _AxisXMaximum;
        private double _AxisYMinimum;
        private double _AxisYMaximum;
        /// <summary>
        /// X-axis window width in time-base units; ChartObj sets it to 60 times the chosen minutes
        /// entry and keeps AxisXMaximum minus AxisXMinimum equal to it.
        /// </summary>
        private uint _AxisXRange;

        /// <summary>
        /// While true, UpdateChart adds no points and the time base stops advancing.
        /// </summary>
        private bool _IsPaused;
		public bool IsPaused
        {
            get { return _IsPaused; }
            set
            {
                _IsPaused = value;
                OnPropertyChanged("IsPaused");
            }
        }
       
        public uint AxisXRange
        {
            get { return _AxisXRange; }
            set
            {
                _AxisXRange = value;
                OnPropertyChanged("AxisXRange");
            }
        }
        public double AxisXMinimum
        {
            get { return _AxisXMinimum; }
            set
            {
                _AxisXMinimum = value;
                OnPropertyChanged("AxisXMinimum");
            }
        }
        public double AxisXMaximum
        {
            get { return _AxisXMaximum; }
            set
            {
                _AxisXMaximum = value;
                OnPropertyChanged("AxisXMaximum");
            }
        }
        public double AxisYMinimum
        {
            get { return _AxisYMinimum; }
            set
            {
                _AxisYMinimum = value;
                OnPropertyChanged("AxisYMinimum");
            }
        }
        public double AxisYMaximum
        {
            get { return _AxisYMaximum; }
            set
            {
                _AxisYMaximum = value;
                OnPropertyChanged("AxisYMaximum");
            }
        }
        /// <summary>
        /// One entry per active chart source, in the order the sources were added; an entry's
        /// position is the chartIndex that RemoveChartSource takes.
        /// </summary>
        private ObservableCollection<YAxisListClass> _AxisYList = new ObservableCollection<YAxisListClass>();
        public ObservableCollection<YAxisListClass> AxisYList
        {
            get { return _AxisYList; }
            set
            {
                _AxisYList = value;
                OnPropertyChanged("AxisYList");
            }
        }
        private ObservableCollection<DevicesClass> _DevicesList = new ObservableCollection<DevicesClass>();
        public ObservableCollection<DevicesClass> DevicesList
        {
            get {return _DevicesList; }
            set
            {
                _DevicesList =  value;
                OnPropertyChanged("DevicesList");
            }
        }
        /// <summary>
        /// Kept parallel to DevicesList: the name at position i belongs to DevicesList[i], and
        /// AddDevice and RemoveDevice change both.
        /// </summary>
        private ObservableCollection<string> _DeviceNamesList = new ObservableCollection<string>();
		public ObservableCollection<string> DeviceNamesList
        {
            get { return _DeviceNamesList; }
            set
            {
                _DeviceNamesList = value;
                OnPropertyChanged("DeviceNamesList");
            }
        }
        /// <summary>
        /// Names of one device's readback values that have bShowInChart set, in array order; a
        /// position here is the yNameIndex that AddChartSource maps back to the full array.
        /// </summary>
        private ObservableCollection<string> _ReadbackValuesNamesList = new ObservableCollection<string>();
		public ObservableCollection<string> ReadbackValuesNamesList
        {
            get { return _ReadbackValuesNamesList; }
            set
            {
                _ReadbackValuesNamesList = value;
                OnPropertyChanged("ReadbackValuesNamesList");
            }
        }

        /// <summary>
        /// Starts collapsed; SelectDeviceEnable switches it between Visible and Collapsed.
        /// </summary>
        private Visibility _VisibilityCbDevice = Visibility.Collapsed;
		public Visibility VisibilityCbDevice
        {
            get {return _VisibilityCbDevice; }
            set
            {
                _VisibilityCbDevice = value;
                OnPropertyChanged("VisibilityCbDevice");
            }
        }
        /// <summary>
        /// Copies the handler into a local before the null check, so a handler removed between the
        /// check and the call cannot cause a null call; every caller in this code passes the name
        /// explicitly.
        /// </summary>
        public void OnPropertyChanged([CallerMemberName]string propertyName = "")
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Raises PropertyChanged once with an empty property name, using the same local-copy null
        /// guard as OnPropertyChanged.
        /// </summary>
        public void UpdateAllPropertyChanged()
        {
            string propertyName = "";
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    /// <summary>
    /// One device entry: its display name and the readback array whose elements supply the chart
    /// values.
    /// </summary>
    public class DevicesClass : INotifyPropertyChanged
    {
        private string _DeviceName;
		public string DeviceName
        {
            get { return _DeviceName; }
            set
            {
              _DeviceName = value;
              OnPropertyChanged("DeviceName");
            }
        }
        private ReadBackValue[] _ReadBackValues;
		public ReadBackValue[] ReadBackValues
        {
            get { return _ReadBackValues; }
            set
            {
                _ReadBackValues = value;
                OnPropertyChanged("ReadBackValues");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
    /// <summary>
    /// A legend entry for one active source; DeviceIndex selects the device in DevicesList and
    /// TrendIndex selects the ChartSeries slot that draws it.
    /// </summary>
    public class YAxisListClass : INotifyPropertyChanged
    {
        private int _DeviceIndex;
		public int DeviceIndex
        {
            get { return _DeviceIndex; }
            set
            {
                _DeviceIndex = value;
                OnPropertyChanged("DeviceIndex");
            }
        }
        /// <summary>
        /// Slot index into ChartSeries, from 0 to 3; RemoveChartSource reads it to clear and free
        /// that slot.
        /// </summary>
        private int _TrendIndex;
		public int TrendIndex
        {
            get { return _TrendIndex; }
            set
            {
                _TrendIndex = value;
                OnPropertyChanged("TrendIndex");
            }
        }

        /// <summary>
        /// Set from the ChartObj brush with the same index as the slot, so the legend colour
        /// matches the series.
        /// </summary>
        private Brush _BackgroundColor;
		public Brush BackgroundColor
        {
            get { return _BackgroundColor; }
            set
            {
                _BackgroundColor = value;
                OnPropertyChanged("BackgroundColor");
            }
        }
        private string _AxisYName;
		public string AxisYName
        {
            get { return _AxisYName; }
            set
            {
                _AxisYName = value;
                OnPropertyChanged("AxisYName");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
    /// <summary>
    /// One plotted line: a rolling list of points plus the source it reads and its value extents.
    /// </summary>
    public class ChartSeries
    {
        /// <summary>
        /// Each key is the chart time base at the tick the sample was taken, and each value is the
        /// readback value converted to double.
        /// </summary>
        public ObservableCollection<KeyValuePair<double, double>> series = new ObservableCollection<KeyValuePair<double, double>>();

        /// <summary>
        /// Index into the device's full ReadBackValues array, not into the filtered names list.
        /// </summary>
        public short SeriesSourceValIdx;
        public bool IsSeriesEnabled;
        /// <summary>
        /// MaxValue and MinValue only widen: UpdateChart raises MaxValue to one above a larger
        /// reading and lowers MinValue to one below a smaller one, and AddChartSource resets only
        /// MaxValue to 0.
        /// </summary>
        public int MaxValue;
        public int MinValue;
        /// <summary>
        /// Trim bound for series; it stays 0 until SetChartXRange sets it.
        /// </summary>
        public ushort SeriesLength;
        public int DeviceIndex;
    }
}
