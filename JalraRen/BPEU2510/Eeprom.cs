/*
 * Exposes an ObservableCollection of EepromData rows for binding. Adding or removing rows notifies
 * through the collection itself, while assigning a new collection to EepromContent raises
 * PropertyChanged so bindings move to the new instance.
 */
using System.Collections.ObjectModel;

namespace JalraRen.BPEU2510
{
    public class Eeprom : System.ComponentModel.INotifyPropertyChanged
    {
        #region Event handling
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Starts as an empty collection.
        /// </summary>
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
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(name));
            }
        }
        #endregion

    }
}
