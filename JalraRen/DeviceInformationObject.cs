/*
 * Groups one device template with its bus address and a new WPF label, chart line series and
 * one-point chart array for display.
 */
using System.Collections.Generic;
using System.Windows.Controls.DataVisualization.Charting;
using System.Windows.Controls;


namespace JalraRen
{
    /// <summary>
    /// Holds all needed information for one device in deviceoverview
    /// </summary>
    public class DeviceInformationObject
    {
        public Device_Template DTactualDevice;
        public int IactualDeviceAddress;
        public Label LactualDeviceShownLabel;
        public LineSeries LSactualinLine;
        public KeyValuePair<double, double>[] DeviceChartSeries;

        public DeviceInformationObject(Device_Template _dtactualDevice)
        {
            DTactualDevice = _dtactualDevice;
            // Copied once here; later changes to bDevAddr are not tracked.
            IactualDeviceAddress = _dtactualDevice.bDevAddr;
            LactualDeviceShownLabel = new System.Windows.Controls.Label();
            LSactualinLine = new LineSeries();
            // Holds one default (0, 0) pair until replaced.
            DeviceChartSeries = new KeyValuePair<double, double>[1];
        }

        /// <summary>
        /// Leaves all fields null for callers to fill.
        /// </summary>
        public DeviceInformationObject()
        {

        }
    }
}
