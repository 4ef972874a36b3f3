/*
 * Data holders for the EEPROM table and the device list shown in the view. Eeprom wraps an
 * observable collection of EepromData rows, each an address with its value as decimal, hex and
 * ASCII text, and raises PropertyChanged only when the whole collection is replaced.
 * ConnectedDevice records a device address, its firmware revision and whether it is selected.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace JalraRen.LORVOVEL_01
{
    public class Eeprom : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private ObservableCollection<EepromData> _EepromContent = new ObservableCollection<EepromData>();

        public ObservableCollection<EepromData> EepromContent
        {
            get
            {
                return _EepromContent;
            }
            set
            {
                _EepromContent = value;
                OnPropertyChanged("EepromContent");
            }
        }

        protected void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }
    }

    /// <summary>
    /// Plain row type with no change notification, so editing a row already in the collection is
    /// not announced to a view.
    /// </summary>
    public class EepromData
    {
        public string sAddress { get; set; }
        public string sValDec { get; set; }
        public string sValHex { get; set; }
        public string sValAscii { get; set; }
    }

    #region Connected Devices
    public class ConnectedDevice
    {
        public string sAddress { get; set; }
        public UInt16 uiFwRevision { get; set; }
        public Boolean bSelected { get; set; }
    } 
    #endregion
}
