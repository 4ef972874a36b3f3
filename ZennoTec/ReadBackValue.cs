using System;
using System.ComponentModel;

namespace ZennoTec
{
    /// <summary>
    /// A value read back from a device: its name, its value (a number or a text), its chart index,
    /// whether it is shown in a chart and whether it is written to the log.
    /// </summary>
    public class ReadBackValue : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public string sValueName;
        public UInt16 uiChartIdx;
        public bool bShowInChart;
        public bool bEnabledLog;

        private dynamic _Value;
        public dynamic Value
        {
            get { return _Value; }
            set
            {
                _Value = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Value"));
            }
        }

        public ReadBackValue(string _sValueName, object _Value, int _uiChartIdx, bool _bShowInChart, bool _bEnabledLog)
        {
            sValueName = _sValueName;
            Value = _Value;
            uiChartIdx = (UInt16)_uiChartIdx;
            bShowInChart = _bShowInChart;
            bEnabledLog = _bEnabledLog;
        }
    }
}
