/*
 * Holds an EEPROM table for display as a replaceable observable collection of EepromData rows.
 * Each row keeps an address and its value as decimal, hex and ASCII text. Replacing the collection
 * raises PropertyChanged so bindings switch to it, while rows added or removed are reported by the
 * collection itself.
 */
using System;
using System.ComponentModel;
using System.Collections.ObjectModel;

namespace JalraRen.TCP3500_H060G
{
    public class Eeprom : INotifyPropertyChanged
    {
        ObservableCollection<EepromData> _EepromContent = new ObservableCollection<EepromData>();

        public ObservableCollection<EepromData> EepromContent
        {
            get { return _EepromContent; }
            set { _EepromContent = value; OnPropertyChanged("EepromContent"); }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string name)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }
    }

    public class EepromData
    {
        public String sAddress { get; set; }
        public String sValDec { get; set; }
        public String sValHex { get; set; }
        public String sValAscii { get; set; }
    }
}
