/*
 * Holds per-device state for a device user control (address, name, handle, last selected tab, two
 * flags and the hosting main window). It also declares virtual hooks for tab handling, received
 * events, communication control, read-interval updates and monitor read-back values. In this class
 * every hook is empty or returns a default (tab 0 or an empty string array), so a derived class
 * supplies the behaviour by overriding them. Two nested structs describe read-back values and
 * chart series, and a static helper turns a GDI bitmap into a WPF image.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Collections.ObjectModel;

namespace JalraRen
{
    /// <summary>
    /// Device specific user control template
    /// </summary>
    public class Device_Template
    {
        /// <summary>
        /// Plain wrapper over _bMultiViewSupported; like the other properties here, its setter
        /// neither validates the value nor raises a change notification.
        /// </summary>
        public bool bMultiViewSupported
        {
            get
            {
                return _bMultiViewSupported;
            }
            set
            {
                _bMultiViewSupported = value;
            }
        }
        public byte bDevAddr
        {
            get
            {
                return _bDevAddr;
            }
            set
            {
                _bDevAddr = value;
            }
        }
        public string sDevName
        {
            get
            {
                return _sDevName;
            }
            set
            {
                _sDevName = value;
            }
        }
        public Int16 iUserControlDeviceHandle
        {
            get
            {
                return _iUserControlDeviceHandle;
            }
            set
            {
                _iUserControlDeviceHandle = value;
            }
        }
        public byte bLastSelectedTab
        {
            get
            {
                return _bLastSelectedTab;
            }
            set
            {
                _bLastSelectedTab = value;
            }
        }
        public bool bRxMsgExecuteThreadEnable
        {
            get
            {
                return _bRxMsgExecuteThreadEnable;
            }
            set
            {
                _bRxMsgExecuteThreadEnable = value;
            }
        }

        /// <summary>
        /// Public field that this class never assigns, so it stays null until some caller sets it.
        /// </summary>
        public UserControl ucDevice; //User control
        /// <summary>
        /// Interval choices in display order: "once" first, millisecond-like numeric strings in
        /// between, "custom" last; as a public array field, any caller can replace its elements.
        /// </summary>
        public string[] sReadIntervals = { "once", "250", "500", "1000", "2000", "5000" , "custom"};
        /// <summary>
        /// Starts false, so a device reports no multi-view support unless the property is set.
        /// </summary>
        private bool _bMultiViewSupported = false;
        /// <summary>
        /// Device address starts at 0 until assigned.
        /// </summary>
        private byte _bDevAddr = 0;
        private string _sDevName;
        private Int16 _iUserControlDeviceHandle;        
        private byte _bLastSelectedTab;
        private bool _bRxMsgExecuteThreadEnable;
        public winMainWindow winMain
        {
            get
            {
                return _winMain;
            }
            set
            {
                _winMain = value;
            }
        }
        private winMainWindow _winMain;

        /// <summary>
        /// One named value read back for monitoring; uiChartIdx and bShowInChart link it to a chart
        /// slot, and uiVal holds the value as a double.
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
        /// <summary>
        /// Null until assigned; this class never allocates the array.
        /// </summary>
        public MonitorReadBackValue[] saMonitorReadBackValues;

        /// <summary>
        /// One chart line: (x, y) points kept in an observable collection so bound views see
        /// additions, plus the index of its source value, a time base, a maximum value and a length
        /// field.
        /// </summary>
        public struct ChartSeries
        {
            public ObservableCollection<KeyValuePair<double, double>> series;
            public short iSeriesSourceValIdx;
            public double uiChartTimeBase;
            public bool bSeriesEnabled;
            public UInt16 uiMaxValue;
            public UInt16 uiSeriesLength;

            /// <summary>
            /// The time base arrives as UInt16 and widens to double without loss, e.g. 500 becomes
            /// 500.0; uiMaxValue and uiSeriesLength have no parameters, so they are set to 0 to
            /// give every struct field a value.
            /// </summary>
            public ChartSeries(ObservableCollection<KeyValuePair<double, double>> _series, short _iSeriesSourceValIdx, UInt16 _uiChartTimeBase, bool _bSeriesEnabled)
            {
                series = _series;
                bSeriesEnabled = _bSeriesEnabled;
                iSeriesSourceValIdx = _iSeriesSourceValIdx;
                uiChartTimeBase = _uiChartTimeBase;
                uiMaxValue = 0;
                uiSeriesLength = 0;
            }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public Device_Template()
        {
        }
        /// <summary>
        /// Selects a tab on the user control
        /// </summary>
        /// <param name="bTab">Tab index</param>
        public virtual void SelectTab(byte bTab)
        {
        }
        /// <summary>
        /// Get the Currently selected tab on the user control
        /// </summary>
        /// <returns>Tab index</returns>
        public virtual byte GetSelectedTab()
        {
            // Base default, so a control that does not override this always reports tab 0.
            return 0;
        }
        /// <summary>
        /// Receives an event code and payload for a device address; empty here, so received events
        /// are ignored unless overridden.
        /// </summary>
        public virtual void AddRxedEvent(byte bDevAddr, byte bEvent, byte[] baData)
        {
        }
        /// <summary>
        /// Process Windows application events
        /// </summary>
        public virtual void DoEvents()
        {            
        }
        /// <summary>
        /// Close the user control communication process
        /// </summary>
        public virtual void Close()
        {            
        }
        /// <summary>
        /// Start communication on user control
        /// </summary>
        public virtual void EnableCommunication()
        {            
        }
        /// <summary>
        /// Stop communication on user control
        /// </summary>        
        public virtual void StopCommunication()
        {
        }

        /// <summary>
        /// Update read intervals used on communication
        /// </summary>
        public virtual void UpdateReadInterval()
        {
        }
        
        /// <summary>
        /// Get the tab names on the user control
        /// </summary>
        /// <returns>names</returns>
        public virtual string[] RenameTabs()
        {
            string[] sTemp;

            // Returns an empty array rather than null so callers can loop over the result without
            // a null check.
            sTemp = new string[0];
            return sTemp;
        }

        public virtual string[] GetMonitorReadBackValuesNames()
        {
            string[] sTemp;

            // Empty, non-null default: a device without overrides exposes no read-back value
            // names.
            sTemp = new string[0];
            return sTemp;
        }
 

        public virtual string[] GetMonitorReadBackValues()
        {
            string[] sTemp;

            // Empty default matching the empty name list above.
            sTemp = new string[0];
            return sTemp;
        }

        public static BitmapImage ReturnImage(System.Drawing.Bitmap bitmap)
        {
            // The stream is not disposed here because the BitmapImage uses it as its source.
            var stream = new System.IO.MemoryStream();
            bitmap.Save(stream, System.Drawing.Imaging.ImageFormat.Bmp);
            // Save leaves the position at the end of the written data; rewinding to 0 lets the
            // decoder read the BMP from its start.
            stream.Position = 0;
            BitmapImage result = new BitmapImage();
            // StreamSource must be set between BeginInit and EndInit; the image takes its content
            // from the stream when EndInit runs.
            result.BeginInit();
            result.StreamSource = stream;
            result.EndInit();
            
            return result;
        }

        public string[] GetReadIntervals
        {
            get
            {
                // Returns the same array instance as sReadIntervals, not a copy, so edits made
                // through it change the field.
                return sReadIntervals;
            }
        }
    }
}
