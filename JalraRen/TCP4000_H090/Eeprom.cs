/*
 * Wraps a bindable collection of EepromData rows. Assigning a new collection to EepromContent
 * raises PropertyChanged under that name when a listener is attached; adding or removing rows in
 * place is reported only through the collection's own CollectionChanged event.
 */
using System.ComponentModel;
using System.Collections.ObjectModel;

namespace JalraRen.TCP4000_H090
{
    public class Eeprom : INotifyPropertyChanged
    {
        /// <summary>
        /// Starts empty rather than null, so a view can bind before any rows are loaded.
        /// </summary>
        private ObservableCollection<EepromData> _EepromContent = new ObservableCollection<EepromData>();
        //Bindable Property - INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;

        //Bindable Propert - ObservableCollection
        public ObservableCollection<EepromData> EepromContent
        {
            get { return _EepromContent; }
            set
            {
                _EepromContent = value;
                OnPropertyChanged("EepromContent");
            }
        }

        //Event Handling Methods - INotifyPropertyChanged
        protected void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }
    }
}
