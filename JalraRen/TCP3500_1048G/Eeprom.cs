/*
 * Defines a bindable container for a list of EEPROM rows and the two plain row types it and the
 * device list use. Eeprom raises PropertyChanged only when EepromContent is replaced; added rows
 * show up through the ObservableCollection's own events. EepromData carries one cell's address and
 * its value as decimal, hex and ASCII text. ConnectedDevice carries an address, a 16-bit firmware
 * revision and a selection flag. Neither row type notifies when its fields change.
 */
using System;
using System.ComponentModel;
using System.Collections.ObjectModel;

namespace JalraRen.TCP3500_1048G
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
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }
    }
    
    public class EepromData
    {
        public string sAddress
        {
            get;
            set;
        }
        public string sValDec
        {
            get;
            set;
        }
        public string sValHex
        {
            get;
            set;
        }
        public string sValAscii
        {
            get;
            set;
        }
    }

    public class ConnectedDevice
    {
        public string sAddress
        {
            get;
            set;
        }
        public UInt16 uiFwRevision
        {
            get;
            set;
        }
        public bool bSelected
        {
            get;
            set;
        }
    }
}
