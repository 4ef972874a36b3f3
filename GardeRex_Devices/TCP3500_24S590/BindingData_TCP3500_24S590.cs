/*
 * Holds the readback and status state of one TCP3500_24S590 unit for data binding and raises
 * PropertyChanged so bound views refresh. Readbacks go into the preallocated ReadBackValues array,
 * status words into the one-element arrays and EEPROM rows into EepromContent, after which
 * UpdateAllPropertyChanged refreshes every binding at once. Only BaseAddrTLS, ComState,
 * EepromContent and uiaDebugStatusWords raise notifications from their own setters; the other
 * members change without any event.
 */
using ZennoTec;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics.Eventing.Reader;
using System.Runtime.CompilerServices;

namespace GardeRex_Devices.TCP3500_24S590
{

    /// <summary>
    /// Class to hold and update data fields
    /// </summary>
    public class BindingData_TCP3500_24S590 : INotifyPropertyChanged
    {
        /// <summary>
        /// Entries are reached by position, so the order in the constructor fixes each index, from
        /// 0 for Vin L12 to 14 for FWrevision_s; reordering that list changes what every index
        /// refers to.
        /// </summary>
        ReadBackValue[] _ReadBackValues;
        private int _BaseAddrTLS = 0;
        private Protocol_TCP3500_24S590.eComState _ComState;
        public DateTime LastTxComTime;
        private DateTime _LastComTime;
        public bool SearchConnectedDevices = false;

        public ReadBackValue[] ReadBackValues
        {
            get { return _ReadBackValues; }
            // Swapping the array raises no notification, so bound views keep showing the old
            // entries until a full refresh.
            set
            {
                _ReadBackValues = value;
            }
        }

        /// <summary>
        /// Row type for DevicesConnectedList; it does not implement INotifyPropertyChanged, so
        /// changing bSelected or the other properties of a row already shown does not update the
        /// view by itself.
        /// </summary>
        public class ConnectedDevice
        {
            public string sAddress { get; set; }
            public string uiFwRevision { get; set; }
            public bool bSelected { get; set; }
        }

        /// <summary>
        /// Adding or removing rows notifies bound lists through the collection's own events;
        /// replacing the whole collection through the setter raises nothing.
        /// </summary>
        public ObservableCollection<ConnectedDevice> DevicesConnectedList { get; set; } = new ObservableCollection<ConnectedDevice>();

        public ushort[] StatusWordsPSUStatus { get => _StatusWordsPSUStatus; set => _StatusWordsPSUStatus = value; }
        public ushort[] StatusWordsError1 { get => _StatusWordsError1; set => _StatusWordsError1 = value; }
        public ushort[] StatusWordsError2 { get => _StatusWordsError2; set => _StatusWordsError2 = value; }
        public ushort[] StatusWordsWarning { get => _StatusWordsWarning; set => _StatusWordsWarning = value; }
        public ushort[] StatusWordsPSUControl { get => _StatusWordsPSUControl; set => _StatusWordsPSUControl = value; }

        private ObservableCollection<EepromData> _EepromContent = new ObservableCollection<EepromData>();

        /// <summary>
        /// Each status word lives at element 0 of a one-element array; writing that element keeps
        /// the reference and raises no event, so UpdateAllPropertyChanged is needed to show the new
        /// word.
        /// </summary>
        private ushort[] _StatusWordsPSUStatus = new ushort[1],
                          _StatusWordsError1 = new ushort[1],
                          _StatusWordsError2 = new ushort[1],
                          _StatusWordsWarning = new ushort[1],
                          _StatusWordsPSUControl = new ushort[1];

        /// <summary>
        /// Four debug words; the setter notifies only when the whole array is replaced, not when an
        /// element changes.
        /// </summary>
        private UInt16[] _uiaDebugStatusWords = new UInt16[4];

        /// <summary>
        /// Nine numeric entries start at 0.0 and six text entries start at String.Empty.
        /// </summary>
        public BindingData_TCP3500_24S590()
        {
            // value in input voltage
            ReadBackValues = new ReadBackValue[] {
                new ReadBackValue("Vin L12", 0.0, 0, true, true),
                new ReadBackValue("Freq L12", 0.0, 0, true, true),
                new ReadBackValue("Vout", 0.0, 0, true, true),
                new ReadBackValue("Iout", 0.0, 0, true, true),
                new ReadBackValue("Vint", 0.0, 0, true, true),
                new ReadBackValue("Vref", 0.0, 0, true, true),
                new ReadBackValue("Tamb", 0.0, 0, true, true),
                new ReadBackValue("Tsec", 0.0, 0, true, true),
                new ReadBackValue("Pout", 0.0, 0, true, true),
                new ReadBackValue("PsuStatus_s", String.Empty, 0, false, true),
                new ReadBackValue("ErrorIndicator1_s", String.Empty, 0, false, true),
                new ReadBackValue("ErrorIndicator2_s",String.Empty, 0, false, true),
                new ReadBackValue("WarningIndicator_s",String.Empty, 0, false, true),
                new ReadBackValue("PsuControl_s",String.Empty, 0, false, true),
                new ReadBackValue("FWrevision_s",String.Empty, 0, false, false) };
        }

        //---PropertyChanged definition
        public int BaseAddrTLS
        {
            get { return _BaseAddrTLS; }
            set
            {
                _BaseAddrTLS = value;
                // Raised on every assignment, even when the value is unchanged, unlike ComState.
                OnPropertyChanged("BaseAddrTLS");
            }
        }

        public Protocol_TCP3500_24S590.eComState ComState
        {
            get
            {
                return _ComState;
            }
            set
            {
                // Notification only on a real change, so writing the same state again does not
                // refresh bindings.
                if (this._ComState != value)
                {
                    _ComState = value;
                    this.OnPropertyChanged("ComState");
                }
            }
        }

        public DateTime LastComTime
        {
            get
            {
                return _LastComTime;
            }
            set
            {
                _LastComTime = value;
                // LastComTimeString is refreshed here in the current culture's long time format,
                // but neither property raises PropertyChanged, so views see the new time only
                // after UpdateAllPropertyChanged.
                LastComTimeString = _LastComTime.ToLongTimeString();
            }
        }

        public string LastComTimeString { get; set; }

        /// <summary>
        /// Property changed notification
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// create event
        /// </summary>
        /// <param name="propertyName"></param>
        public void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            // Without subscribers the event is null and nothing is raised.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// create event for all properties
        /// </summary>
        public void UpdateAllPropertyChanged()
        {
            // An empty property name tells INotifyPropertyChanged consumers such as WPF bindings
            // that all properties changed, so one event refreshes every binding on this object.
            string propertyName = "";
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public ObservableCollection<EepromData> EepromContent
        {
            get { return _EepromContent; }
            set
            {
                // Replacing the collection notifies bindings; changes inside the current
                // collection are reported by the ObservableCollection itself.
                _EepromContent = value;
                this.OnPropertyChanged("EepromContent");
            }
        }

        public ushort[] uiaDebugStatusWords
        {
            get => _uiaDebugStatusWords;
            set
            {
                _uiaDebugStatusWords = value;
                this.OnPropertyChanged("uiaDebugStatusWords");
            }
        }
    }
}
