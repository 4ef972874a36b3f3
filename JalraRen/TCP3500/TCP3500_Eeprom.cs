/*
 * Exposes EEPROM contents to a bound view as an observable list of rows, each holding an address
 * and its value as decimal, hex and ASCII text. Adding or removing rows notifies through the
 * collection itself, while assigning a new collection raises PropertyChanged.
 */
using System.ComponentModel;
using System.Collections.ObjectModel;

namespace JalraRen.TCP3500
{
    public class Eeprom : INotifyPropertyChanged
    {
        private ObservableCollection<EepromData> _EepromContent = new ObservableCollection<EepromData>();

        //Public events for declared properties.
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /*******************************************/
        public ObservableCollection<EepromData> EepromContent
        {
            get { return _EepromContent; }
            set
            {
                _EepromContent = value;
                OnPropertyChanged("EepromContent");
            }
        }
        /*******************************************/

        protected void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }
    }

    /// <summary>
    /// Plain auto-properties with no change notification, so editing a row already shown does not
    /// refresh the view.
    /// </summary>
    public class EepromData
    {
        public string sAddress { get; set; }
        public string sValDec { get; set; }
        public string sValHex { get; set; }
        public string sValAscii { get; set; }
    }
}
