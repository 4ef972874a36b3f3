/*
 * Holds the EEPROM table rows as an observable collection that views can bind to. Replacing the
 * whole collection raises PropertyChanged for EepromContent, while rows added or removed are
 * reported by the collection itself. EepromData is one row of text fields.
 */
using System.Collections.ObjectModel;

using GARDEREX_Library;
using System.ComponentModel;

namespace JalraRen.TLS_4_90
{
    public class Eeprom : INotifyPropertyChanged
    {
        #region EEPROM Data
        private ObservableCollection<EepromData> _EepromContent = new ObservableCollection<EepromData>();
        #endregion

        #region Events
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        #region Properties - PUBLIC
        public ObservableCollection<EepromData> EepromContent
        {
            get { return _EepromContent; }
            set
            {
                _EepromContent = value;
                OnPropertyChanged("EepromContent");
            }
        }
        #endregion

        protected void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(name));
        }
    }


    public class EepromData
    {
        public string sAddress { get; set; }
        public string sValDec { get; set; }
        public string sValHex { get; set; }
        public string sValAscii { get; set; }
    }
}
