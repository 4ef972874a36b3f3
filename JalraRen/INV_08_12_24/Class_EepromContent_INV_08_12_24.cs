/*
 * Gives a view a bindable list of EEPROM rows. Each row holds an address and the same content as
 * decimal, hex and ASCII text. Replacing the whole collection raises PropertyChanged, while adding
 * or removing rows is announced by the ObservableCollection itself.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace JalraRen.INV_08_12_24
{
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
        /// <summary>
        /// Starts empty rather than null, so bindings can attach before any rows are loaded.
        /// </summary>
        private ObservableCollection<EepromData> _EepromContent = new ObservableCollection<EepromData>();

        public ObservableCollection<EepromData> EepromContent
        {
            get
            { return _EepromContent; }
            set
            {
                this._EepromContent = value;
                this.OnPropertyChanged("EepromContent");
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
}
