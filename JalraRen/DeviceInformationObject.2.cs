/*
 * Bundles one device's display state: its Device_Template, its address copied from bDevAddr, a
 * Label, a chart LineSeries, and a point array that starts with a single (0, 0) point.
 */
using System.Windows.Controls;
using System.Windows.Controls.DataVisualization.Charting;
using System.Collections.Generic;

namespace JalraRen
{
    public class DeviceInformationObject
    {
        public Device_Template DTactualDevice;
        public int IactualDeviceAddress;
        public Label LactualDeviceShownLabel;
        public LineSeries LSactualinLine;
        public KeyValuePair<double, double>[] DeviceChartSeries;  //pomocne pole pro kreslení grafu

        public DeviceInformationObject(Device_Template _dtactualDevice)
        {
            this.DTactualDevice = _dtactualDevice;
            this.IactualDeviceAddress = _dtactualDevice.bDevAddr;
            this.LactualDeviceShownLabel = new Label();
            this.LSactualinLine = new LineSeries();
            this.DeviceChartSeries = new KeyValuePair<double, double>[1];    //initializace pomocneho pole na prazdne
        }

        /// <summary>
        /// Leaves every field null or 0 for the caller to fill.
        /// </summary>
        public DeviceInformationObject()
        {
        }
    }
}
