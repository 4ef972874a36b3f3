/*
 * Wraps a list of EepromData rows for binding. Replacing EepromContent raises PropertyChanged with
 * that name. Adding, removing or replacing rows inside the collection is reported by the
 * ObservableCollection's own CollectionChanged event, not by this class.
 */
using System.ComponentModel;
using System.Collections.ObjectModel;

namespace JalraRen.MELVIVEX
{
    public class Eeprom : INotifyPropertyChanged
    {
        // Declare Event
        public event PropertyChangedEventHandler PropertyChanged;

        private ObservableCollection<EepromData> _EepromContent = new ObservableCollection<EepromData>();
        public ObservableCollection<EepromData> EepromContent
        {
            set
            {
                _EepromContent = value;
                OnPropertyChanged("EepromContent");
            }
            get
            {
                return _EepromContent;
            }
        }

        protected void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }
    } // class Eeprom
} // namespace
