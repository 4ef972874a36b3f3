/*
 * Holds the EEPROM table as an ObservableCollection of EepromData rows that a view can bind to.
 */
using System;
using System.ComponentModel;
using System.Collections.ObjectModel;

namespace JalraRen.TestDev
{
     public class Eeprom : INotifyPropertyChanged
    {
        #region ***EEPROM Table TestDev***

        #region ***Property Changed Event Handling***

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string name)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }
        #endregion

        /// <summary>
        /// The collection itself reports rows being added or removed; replacing the whole
        /// collection goes through the setter and raises PropertyChanged.
        /// </summary>
        private ObservableCollection<EepromData> _EepromContent = new ObservableCollection<EepromData>();
        public ObservableCollection<EepromData> EepromContent
        {
            get { return _EepromContent; }
            set
            {
                _EepromContent = value;
                this.OnPropertyChanged("EepromContent");
            }
        }
        #endregion

    }

    /// <summary>
    /// Rows raise no change events, so editing a row that is already in EepromContent is not
    /// reported to bound views.
    /// </summary>
    public class EepromData
    {
        // the model object is a simple CLR object that exposes
        // properties of type String
        public string sAddress { get; set; }
        public string sValDec { get; set; }
        public string sValHex { get; set; }
        public string sValAscii { get; set; }
    }
}
