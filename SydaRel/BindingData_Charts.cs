/*
 * Holds a bindable list of chart entries and a list of devices, raising PropertyChanged when
 * either list is replaced as a whole. Changes inside the lists are reported by
 * ObservableCollection itself.
 */
using ZennoTec;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;

namespace SydaRel
{
    public class BindingData_Charts : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        
        private ObservableCollection<ucChart> _ChartList = new ObservableCollection<ucChart>();
		public ObservableCollection<ucChart> ChartList
        {
            get {return _ChartList; }
            set
            {
                _ChartList = value;
                OnPropertyChanged("ChartList");
            }
        }
        private ObservableCollection<DevicesClass> _DevicesList = new ObservableCollection<DevicesClass>();
		public ObservableCollection<DevicesClass> DevicesList
        {
            get { return _DevicesList; }
            set
            {
                _DevicesList = value;
                OnPropertyChanged("DevicesList");
            }
        }
        /// <summary>
        /// Copies the handler locally before testing it for null; callers in this code pass the
        /// name explicitly.
        /// </summary>
        public void OnPropertyChanged([CallerMemberName]string propertyName = "")
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Raises PropertyChanged once with an empty property name.
        /// </summary>
        public void UpdateAllPropertyChanged()
        {
            string propertyName = "";
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
