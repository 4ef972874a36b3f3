using System.ComponentModel;

namespace JalraRen
{
    /// <summary>
    /// Holds one byte per supply, PS1 to PS5, each 0 to 255.
    /// </summary>
    public class busNamesAndPositions_ViewModel : INotifyPropertyChanged
    {
        //Event raised when property changes
        //The Interface INotifyPropertyChanged forces to provide the definition
        //of the event PropertyChanged.
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged for the named property. When nothing is subscribed the event is
        /// null, so the check skips raising.
        /// </summary>
        protected void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }


        //Properties
        #region

        private byte ps1Name;
        private byte ps2Name;
        private byte ps3Name;
        private byte ps4Name;
        private byte ps5Name;

        /// <summary>
        /// Each setter raises the event on every assignment, even if the value is the same. The
        /// name passed must match the property name exactly, or bound controls will not refresh.
        /// </summary>
        public byte PS1Name
        {
            get { return ps1Name; }
            set
            {
                ps1Name = value;
                //Automatically interface changes are performed by this function:
                OnPropertyChanged("PS1Name");
            }
        }
        public byte PS2Name
        {
            get { return ps2Name; }
            set
            {
                ps2Name = value;
                //Automatically interface changes are performed by this function:
                OnPropertyChanged("PS2Name");
            }
        }
        public byte PS3Name
        {
            get { return ps3Name; }
            set
            {
                ps3Name = value;
                //Automatically interface changes are performed by this function:
                OnPropertyChanged("PS3Name");
            }
        }
        public byte PS4Name
        {
            get { return ps4Name; }
            set
            {
                ps4Name = value;
                //Automatically interface changes are performed by this function:
                OnPropertyChanged("PS4Name");
            }
        }
        public byte PS5Name
        {
            get { return ps5Name; }
            set
            {
                ps5Name = value;
                //Automatically interface changes are performed by this function:
                OnPropertyChanged("PS5Name");
            }
        }

        #endregion
    }
}
