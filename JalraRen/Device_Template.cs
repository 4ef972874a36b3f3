/*
 * Base class shared by the device objects. It holds what the main window needs for any device,
 * such as address, name, ID, user control, chart manager and last selected tab. It also declares
 * virtual hooks that do nothing, or return empty results, until a device class overrides them.
 * Changing bDevAddr raises PropertyChanged and then calls CallChangeAddress with the new address
 * and the ID. ReturnImage turns a GDI bitmap into a WPF image source.
 */
using System.Collections.Generic;
using System.IO;
using System.Windows;
using GardeRex_Devices;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Controls;
using System.Windows.Media.TextFormatting;
using System.Xml.Serialization;
using GardeRex_API;
using WelviNix;


namespace JalraRen;

// define virtual functions with optional or default configuration

public class Device_Template : INotifyPropertyChanged
{
    public event PropertyChangedEventHandler? PropertyChanged;

    protected void OnPropertyChanged(string name)
    {
        // Copying the handler first means that an unsubscribe on another thread, between the check
        // and the call, cannot cause a null reference.
        PropertyChangedEventHandler? handler = PropertyChanged;
        handler?.Invoke(this, new PropertyChangedEventArgs(name));
    }
    
    private WelviNix.ChartManager devicChartManager;

    public WelviNix.ChartManager DeviceChartManager
    {
        get => devicChartManager;
        set => devicChartManager = value;
    }

    private bool _bMultiViewSupported;

    public bool bMultiViewSupported
    {
        get => _bMultiViewSupported;
        set => _bMultiViewSupported = value;
    }

    private byte _bDevAddr;

    public byte bDevAddr
    {
        get => _bDevAddr;
        set
        {
            // Assigning the current address does nothing, so neither the notification nor the
            // callback fires.
            if (bDevAddr == value)
                return;
            _bDevAddr = value;
            OnPropertyChanged("bDevAddr");

            // The callback runs after PropertyChanged and is skipped while no delegate is
            // assigned.
            if (CallChangeAddress is not null)
                CallChangeAddress(bDevAddr, ID);
        }
    }

    public CallBusDelegate CallChangeAddress;

    private string _sDevName;
    /// <summary>
    /// A derived class that declares a field with this name hides it, while code holding a
    /// Device_Template reference still reads this array. The entries "once" and "custom" are not
    /// numbers, so code that parses the entries has to skip them.
    /// </summary>
    public string[] sReadIntervals = new[] {"once", "250", "500", "1000", "2000", "5000", "custom" };
    public string[] GetReadIntervals
    {
        get => sReadIntervals;
    }

    private short _iUserControlDeviceHandle;

    public System.Windows.Controls.UserControl ucDevice;

    public string sDevName
    {
        get => _sDevName;
        set => _sDevName = value;
    }

    static public System.Windows.Media.Imaging.BitmapImage ReturnImage(System.Drawing.Bitmap bitmap)
    {
        MemoryStream ms = new MemoryStream();
        // The bitmap is encoded as BMP into memory. The position goes back to 0 so that
        // BitmapImage reads from the start of the data rather than from its end.
        bitmap.Save(ms, System.Drawing.Imaging.ImageFormat.Bmp);
        ms.Position = 0;

        System.Windows.Media.Imaging.BitmapImage bi = new System.Windows.Media.Imaging.BitmapImage();
        bi.BeginInit();
        bi.StreamSource = ms;
        bi.EndInit();

        return bi;
    }

    public short iUserControlDeviceHandle
    {
        get => _iUserControlDeviceHandle;
        set => _iUserControlDeviceHandle = value;
    }

    private byte _bLastSelectedTab;

    public byte bLastSelectedTab
    {
        get => _bLastSelectedTab;
        set => _bLastSelectedTab = value;
    }
      
    private bool _bRxMsgExecuteThreadEnable;

    public bool bRxMsgExecuteThreadEnable
    {
        get => _bRxMsgExecuteThreadEnable;
        set => _bRxMsgExecuteThreadEnable = value;
    }

    private winMainWindow _winMain;

    public winMainWindow winMain
    {
        get => _winMain;
        set => _winMain = value;
    }

    // Constructor
    public Device_Template()
    {
    }

    // Methods
    public virtual void SelectTab(byte bTab)
    {
    }

    public virtual byte GetSelectedTab()
    {
        return 0;
    }

    public virtual void AddRxedEvent(byte bDevAddr, byte bEvent, byte[] baData)
    {
    }

    public virtual void DoEvents()
    {
    }

    public virtual void Close()
    {
    }
    
    public virtual void EnableCommunication()
    {
    }

    public virtual void StopCommunication()
    {
    }

    // read back sensors
    public virtual void UpdateReadInterval()
    {
    }

    // tab renaming from device (rather not override the property methods)
    public virtual string[] RenameTabs()
    {
        // Empty arrays are the default for devices that rename no tabs or show no monitored
        // values.
        return new string[0];
    }
    
    // defines monitored values names to display
    public virtual string[] GetMonitorReadBackValuesNames()
    {
        return new string[0];
    }
    
    // defines monitored values to display
    public virtual string[] GetMonitorReadBackValues()
    {
        return new string[0];
    }

    private int id;

    public int ID
    {
        get => id;
        set => id = value;
    }

    /// <summary>
    /// Struct elements of an array are changed in place through the index; a copy taken into a
    /// local variable does not write back.
    /// </summary>
    public struct MonitorReadBackValue
    {
        public string sValName;
        public double uiVal;
        public ushort uiChartIdx;
        public bool bShowInChart;

        public MonitorReadBackValue(string _sValName, double _uiVal, ushort _uiChartIdx, bool _bShowInChart)
        {
            sValName = _sValName;
            uiVal = _uiVal;
            uiChartIdx = _uiChartIdx;
            bShowInChart = _bShowInChart;
        }
    }

    public MonitorReadBackValue[] saMonitorReadBackValues;

    public struct ChartSeries
    {
        public System.Collections.ObjectModel.ObservableCollection<KeyValuePair<double, double>> series;
        public short iSeriesSourceValIdx;
        public double uiChartTimeBase;
        public bool bSeriesEnabled;
        public ushort uiMaxValue;
        public ushort uiSeriesLength;

        /// <summary>
        /// The time base arrives as a ushort and is stored as a double. The maximum and the length
        /// both start at 0.
        /// </summary>
        public ChartSeries(System.Collections.ObjectModel.ObservableCollection<KeyValuePair<double, double>> _series, short _iSeriesSourceValIdx, ushort _uiChartTimeBase, bool _bSeriesEnabled)
        {
            series = _series;
            bSeriesEnabled = _bSeriesEnabled;
            iSeriesSourceValIdx = _iSeriesSourceValIdx;
            uiChartTimeBase = _uiChartTimeBase;
            uiMaxValue = 0;
            uiSeriesLength = 0;
        }
    }
}
