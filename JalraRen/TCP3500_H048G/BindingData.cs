using System;
using System.Linq;
using System.ComponentModel;
using System.Collections.ObjectModel;

namespace JalraRen.TCP3500_H048G
{
	// Binding data for this project
	public class BindingData : INotifyPropertyChanged
	{
		#region PSU Binding variables
		//Binding variables
		private string _uiVinL1;		//AC Line1 voltage (RMS)
		private string _uiVinL2;		//AC Line2 voltage (RMS)
		private string _uiVinL3;		//AC Line3 voltage (RMS)
		private string _uiFreqL1;		//L1 Input frequency
		private string _uiFreqL2;		//L2 Input frequency
		private string _uiFreqL3;		//L3 Input frequency
		private string _uiVout;			//Output voltage
		private string _uiIout;			//Output current
		private string _uiVref;			//Voltage reference
		private string _uiVint;			//Voltage at INT pin
		private string _uiPout;			//Output Power
		private string _uiTamb;			//Ambient temperature
		private string _uiTsec;			//Temperature of secondary side heatsink
		/// <summary>
		/// Example from the field comment: a transmit sets 00000100, a receive sets 00001000 and
		/// the refresh wait sets 00010000.
		/// </summary>
		private string _bComActivity;	//Communication activity between PC and MCU coded in bits - example when MCU uart transmit - 00000100 and then receive - 00001000, auto refresh timer is waiting the comm. to be finished - 00010000 - if there is no three indicators active there are some problem with waiting for some response or transmission
		private string _sFWrev;			//Data retrieved from PSU via Modbus
		private string _sDebug;			//Content of received data in debug mode - must be switched ON in Panel1_PSUSettings
		private string _uixtst;			//Binding variable (2 chars) just for debug purpose 
		private string _uiatst;			//Binding variable (more chars) just for debug purpose
		private ushort[] _uiaDebugStatusWords = new ushort[4];		//This debug field contains 4 status word values, first is control register (I register lower 16 bits), second is status word with bit 16 active permanently (I register higher 16 bits), thirs is D register lower 16 bits and fourth is D register high 16 bits
		private ushort _uiStatusWord;					//Bit status field
		private ushort _uiErrorIndicator1;				//Error indicator1 register
		private ushort _uiErrorIndicator2;				//Error indicator2 register
		private ushort _uiWarningIndicator;				//Warning indicator register
		private ushort _uiControlWord;					//Control word reflects settings in EEPROM
		/// <summary>
		/// The 17 slots split as 8 for VinL1, 1 for VinL2, 6 for VinL3, 1 for Vout and 1 for Iout;
		/// a change in one group shifts every later index.
		/// </summary>
		private ushort[] _uiaCalibrationConstantsValues = new ushort[17];	//Buffer for calibration consts values: 8 consts for VinL1, 1 for VinL2, 6 for VinL3, 1 for Vout and 1 for Iout

		public event PropertyChangedEventHandler PropertyChanged;

		public string tst
		{
			get { return this._uixtst; }
			set
			{
				this._uixtst = value;
				this.OnPropertyChanged("tst");
			}
		}
		public string uiatst
		{
			get { return this._uiatst; }
			set
			{
				this._uiatst = value;
				this.OnPropertyChanged("uiatst");
			}
		}		
		public string bComActivity
		{
			get { return this._bComActivity; }
			set
			{
				this._bComActivity = value;
				this.OnPropertyChanged("bComActivity");
			}
		}
		public string uiVinL1
		{
			get { return this._uiVinL1; }
			set
			{
				// Convert.ToString on a string returns it unchanged, so the value is stored as
				// given, null included.
				this._uiVinL1 = Convert.ToString(value);
				this.OnPropertyChanged("uiVinL1");
			}
		}
		public string uiVinL2
		{
			get { return this._uiVinL2; }
			set
			{
				this._uiVinL2 = Convert.ToString(value);
				this.OnPropertyChanged("uiVinL2");
			}
		}
		public string uiVinL3
		{
			get { return this._uiVinL3; }
			set
			{
				this._uiVinL3 = Convert.ToString(value);
				this.OnPropertyChanged("uiVinL3");
			}
		}
		public string uiFreqL1
		{
			get { return this._uiFreqL1; }
			set
			{
				this._uiFreqL1 = Convert.ToString(value);
				this.OnPropertyChanged("uiFreqL1");
			}
		}
		public string uiFreqL2
		{
			get { return this._uiFreqL2; }
			set
			{
				this._uiFreqL2 = Convert.ToString(value);
				this.OnPropertyChanged("uiFreqL2");
			}
		}
		public string uiFreqL3
		{
			get { return this._uiFreqL3; }
			set
			{
				this._uiFreqL3 = Convert.ToString(value);
				this.OnPropertyChanged("uiFreqL3");
			}
		}
		public string uiVout
		{
			get { return this._uiVout; }
			set
			{
				this._uiVout = Convert.ToString(value);
				this.OnPropertyChanged("uiVout");
			}
		}
		public string uiIout
		{
			get { return this._uiIout; }
			set
			{
				this._uiIout = Convert.ToString(value);
				this.OnPropertyChanged("uiIout");
			}
		}
		public string uiVref
		{
			get { return this._uiVref; }
			set
			{
				this._uiVref = Convert.ToString(value);
				this.OnPropertyChanged("uiVref");
			}
		}
		public string uiVint
		{
			get { return this._uiVint; }
			set
			{
				this._uiVint = Convert.ToString(value);
				this.OnPropertyChanged("uiVint");
			}
		}
		public string uiPout
		{
			get { return this._uiPout; }
			set
			{
				this._uiPout = Convert.ToString(value);
				this.OnPropertyChanged("uiPout");
			}
		}
		public string uiTamb
		{
			get { return this._uiTamb; }
			set
			{
				this._uiTamb = Convert.ToString(value);
				this.OnPropertyChanged("uiTamb");
			}
		}
		public string uiTsec
		{
			get { return this._uiTsec; }
			set
			{
				this._uiTsec = Convert.ToString(value);
				this.OnPropertyChanged("uiTsec");
			}
		}
		public string sFWrev
		{
			get { return this._sFWrev; }
			set
			{
				this._sFWrev = Convert.ToString(value);
				this.OnPropertyChanged("sFWrev");
			}
		}
		public string sDebug
		{
			get { return this._sDebug; }
			set
			{
				this._sDebug = Convert.ToString(value);
				this.OnPropertyChanged("sDebug");
			}
		}
		public ushort[] uiaDebugStatusWords
		{
			get { return this._uiaDebugStatusWords; }
			set
			{
				// The array is stored by reference. Changing an element in place raises no
				// notification; only assigning a new array does.
				this._uiaDebugStatusWords = value;
				this.OnPropertyChanged("uiaDebugStatusWords");
			}
		}
		public ushort uiStatusWord
		{
			get { return this._uiStatusWord; }
			set
			{
				this._uiStatusWord = value;
				this.OnPropertyChanged("uiStatusWord");
			}
		}
		public ushort uiErrorIndicator1
		{
			get { return this._uiErrorIndicator1; }
			set
			{
				this._uiErrorIndicator1 = value;
				this.OnPropertyChanged("uiErrorIndicator1");
			}
		}
		public ushort uiErrorIndicator2
		{
			get { return this._uiErrorIndicator2; }
			set
			{
				this._uiErrorIndicator2 = value;
				this.OnPropertyChanged("uiErrorIndicator2");
			}
		}
		public ushort uiWarningIndicator
		{
			get { return this._uiWarningIndicator; }
			set
			{
				this._uiWarningIndicator = value;
				this.OnPropertyChanged("uiWarningIndicator");
			}
		}
		public ushort uiControlWord
		{
			get { return this._uiControlWord; }
			set
			{
				this._uiControlWord = value;
				this.OnPropertyChanged("uiControlWord");
			}
		}
		public ushort[] uiaCalibrationConstantsValues
		{
			get { return this._uiaCalibrationConstantsValues; }
			set
			{
				this._uiaCalibrationConstantsValues = value;
				this.OnPropertyChanged("uiaCalibrationConstantsValues");
			}
		}
		// NotifyPropertyChanged will raise the PropertyChanged event passing the
		// source property that is being updated.
		protected void OnPropertyChanged(string name)
		{
			// The handler is checked for null so that setting a property before any binding
			// attaches does nothing.
			if (PropertyChanged != null)
			{
				// The name passed must match the property name exactly, or the bound control will
				// not refresh.
				PropertyChanged(this, new PropertyChangedEventArgs(name));
			}
		}
		/// <summary>
		/// Clearing binding data in Bind Controls Fuction
		/// </summary>
		public void ClearBindingData()
		{
			// Each assignment goes through its setter, so every bound control gets a change
			// notification.
			uiVinL1 = "";  //Line 1 input voltage RMS
			uiVinL2 = "";  //Line 2 input voltage RMS
			uiVinL3 = "";  //Line 3 input voltage RMS
			uiFreqL1 = "";	//Line 1 input frequency RMS
			uiFreqL2 = "";	//Line 2 input frequency RMS
			uiFreqL3 = "";	//Line 3 input frequency RMS
			uiVout = "";	//Output voltage
			uiIout = "";	//Output current
			uiVref = "";	//Voltage reference
			uiVint = "";	//Voltage at INT pin
			uiPout = "";	//Output Power
			uiTamb = "";	//Ambient temperature
			uiTsec = "";	//Temperature of secondary side heatsink
			bComActivity = "";
			// A new zeroed array is assigned so the setter raises a notification.
			uiaDebugStatusWords = new ushort[4];
			// uiErrorIndicator2, sFWrev, sDebug, the calibration array and the device list keep
			// their values here.
			uiStatusWord = 0;
			uiErrorIndicator1 = 0;
			uiWarningIndicator = 0;
			uiControlWord = 0;
		}
		/// <summary>
		/// Setting flags for devices that responding: this is to provide infor for which FW device is accesing if FW is not same for all the PSUs
		/// dependning on how many devices PC see the grid for FWrev is modified
		/// </summary>
		public ObservableCollection<ConnectedDevice> DevicesConnectedList
		{
			get { return this.devicesConnectedList; }
			set
			{
				this.devicesConnectedList = value;
				this.OnPropertyChanged("DevicesConnectedList");
			}
		}
		/// <summary>
		/// The collection starts empty, never null, so bindings see an empty list before any device
		/// responds.
		/// </summary>
		private ObservableCollection<ConnectedDevice> devicesConnectedList = new ObservableCollection<ConnectedDevice>();
		#endregion
	}
}
