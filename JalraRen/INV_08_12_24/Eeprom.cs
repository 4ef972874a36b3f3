/*
 * Eeprom exposes a bindable ObservableCollection of EepromData rows; replacing the whole
 * collection raises PropertyChanged, while adding or removing rows is reported by the collection
 * itself.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace JalraRen.INV_08_12_24
{
    public class Eeprom : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        private ObservableCollection<EepromData> _EepromContent = new ObservableCollection<EepromData>();

        public ObservableCollection<EepromData> EepromContent
        {
            get { return _EepromContent; }
            set { _EepromContent = value; OnPropertyChanged("EepromContent"); }
        }

        protected void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(name));
        }
    }

    /// <summary>
    /// One row as display strings. It has no change notification, so editing a row after binding
    /// does not refresh the view.
    /// </summary>
    public class EepromData
    {
        public string sAddress { get; set; }
        public string sValDec { get; set; }
        public string sValHex { get; set; }
        public string sValAscii { get; set; }
    }
}
