using System;
using System.ComponentModel;
using MelroLio;
using System.Data;

using ZennoTec;

namespace GardeRex_Devices.RC_Decade
{
    /// <summary>       
    /// This class contains properties related to binding
    /// </summary>       
    /// <remarks>       
    /// This class contains binding data of window.
    /// </remarks>
    public class BindingData_RC_Decade : INotifyPropertyChanged
    {

        #region User Values
        /// <summary>
        /// Every setter in this class raises the event, even when the value is unchanged.
        /// </summary>
        public void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(name));
        }
        public event PropertyChangedEventHandler PropertyChanged;
        public ReadBackValue[] saReadBackValues
        {
            get { return _saReadBackValues; }
            set
            {
                _saReadBackValues = value;
                OnPropertyChanged("saReadBackValues");
            }
        }
        public int DataFromDevice
        {
            get { return dataFromDevice; }
            set
            {
                dataFromDevice = value;
                OnPropertyChanged("DataFromDevice");
            }
        }
        public UInt16 Vysledok
        {
            get { return vysledok; }
            set
            {
                vysledok = value;
                OnPropertyChanged("Vysledok");
            }
        }

        public UInt16 Vysledok2
        {
            get { return vysledok2; }
            set
            {
                vysledok2 = value;
                OnPropertyChanged("Vysledok2");
            }
        }
        public ulong ValueInOhm
        {
            get { return valueInOhm; }
            set
            {
                valueInOhm = value;
                OnPropertyChanged("ValueInOhm");
            }
        }
        

        public string bComActivity
        {
            get { return _bComActivity; }
            set
            {
                _bComActivity = value;
                OnPropertyChanged("bComActivity");
            }
        }

        public double MeasuredVoltage
        {
            get { return measuredVoltage; }
            set
            {
                measuredVoltage = value;
                OnPropertyChanged("MeasuredVoltage");
            }
        }

        public double MeasuredResistance
        {
            get { return measuredResistance; }
            set
            {
                measuredResistance = value;
                OnPropertyChanged("MeasuredResistance");
            }
        }


        // Auto Next for Measurements
        public bool AutoNext
        {
            get { return autoNext; }
            set
            {
                // Setting AutoNext does not change AutoNext_Text; the two are updated separately.
                autoNext = value;
                OnPropertyChanged("AutoNext");
            }
        }

        // Auto Next label for text
        public string AutoNext_Text
        {
            get { return autoNext_Text; }
            set
            {
                autoNext_Text = value;
                OnPropertyChanged("AutoNext_Text");
            }
        }



        public int TimeInMiliseconds_Sequencer
        {
            get { return timeInMiliseconds_Sequencer; }

            set
            {
                timeInMiliseconds_Sequencer = value;
                OnPropertyChanged("TimeInMiliseconds_Sequencer");
            }
        }
        #endregion

        /// <summary>       
        /// This is a tringle buffer done by datatable for data binding.
        /// </summary>       
        /// <remarks>       
        /// This variable contains Data compiled into a table, it is usable by binding. After changes of dataTable it is necessary to tell what attribute changed by OnPropertyChanged.
        /// </remarks>
        public DataTable MeasurementTable
        {
            get { return measurementTable; }
            // Assigning a new table does not raise TableDefaultView. Bindings to the view refresh
            // only when TableDefaultView is also set.
            set
            {
                measurementTable = value;
                OnPropertyChanged("MeasurementTable");
            }
        }

        /// <summary>       
        /// This is a dynamic presentation of tringle buffer done by datatable for data binding.
        /// </summary>       
        /// <remarks>       
        /// This variable contains changeable presentation of cyclic buffer and it could be sorted.        /// </remarks>    
        public DataView TableDefaultView
        {
            get
            {
                // Null until a table is assigned.
                if (MeasurementTable != null)
                    return MeasurementTable.DefaultView;
                else
                    return null;
            }
            // The assigned value is ignored. Setting anything only raises a change so bindings
            // reread MeasurementTable.DefaultView.
            set
            {
                OnPropertyChanged("TableDefaultView");
            }
        } 

        public int SelectedIndex
        {
            get { return selectedIndex; }
            set
            {
                selectedIndex = value;
                OnPropertyChanged("SelectedIndex");
            }
        }

        #region variables
        /// <summary>
        /// Starts as a one-element array.
        /// </summary>
        private ReadBackValue[] _saReadBackValues = new ReadBackValue[1];
        private string _bComActivity;
        private int dataFromDevice;
        private UInt16 vysledok;
        private UInt16 vysledok2;
        /// <summary>
        /// Initial values that bindings show before the first set.
        /// </summary>
        private ulong valueInOhm = 120;
        private double measuredVoltage;
        private double measuredResistance;
        private bool autoNext;
        private String autoNext_Text = "Start";
        private int timeInMiliseconds_Sequencer = 5;
        private DataTable measurementTable;
        private Int32 selectedIndex;
        #endregion
    }
}
