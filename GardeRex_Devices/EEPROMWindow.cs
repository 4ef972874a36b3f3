/*
 * Holds EEPROM contents as rows of display strings for WPF binding: Eeprom exposes a collection of
 * EepromData rows and raises PropertyChanged when the whole collection is replaced.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace GardeRex_Devices
{
    /// <summary>
    /// Address and value are kept only as preformatted strings; nothing here converts between the
    /// decimal, hex and ASCII forms.
    /// </summary>
    public class EepromData
    {
        public string sAddress { get; set; }
        public string sValDec { get; set; }
        public string sValHex { get; set; }
        public string sValAscii { get; set; }
    }
    public class Eeprom : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private ObservableCollection<EepromData> _EepromContent = new ObservableCollection<EepromData>();
        /// <summary>
        /// Replacing the collection raises a change for EepromContent. Adding or removing items is
        /// announced by ObservableCollection itself.
        /// </summary>
        public ObservableCollection<EepromData> EepromContent
        {
            get { return _EepromContent; }
            set
            {
                // No equality check, so assigning the same collection still raises the event.
                _EepromContent = value;
                OnPropertyChanged("EepromContent");
            }
        }

        protected void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(name));
        }
    }
}
