/*
 * Provides the data models that a WPF view binds to for one connected device, plus two
 * semicolon-separated CSV file classes for its EEPROM table and its running log. Every settable
 * property on the binding models stores its value and raises PropertyChanged with its own name, so
 * bound controls refresh on each assignment. The EEPROM file class reads a table into parallel
 * address and value arrays, and writes lines from a seven-column value table. The log file class
 * writes a dated header, then one timestamped row per call from a nineteen-column table. Both file
 * classes build on CsvFile and use its read and write streams.
 */
using System;
using System.Linq;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using System.Windows;

namespace JalraRen.TCP3500_1024G
{
    #region BINDING CLASSES
    /// <summary>
    /// Live readings are kept as strings ready for display, while the status, error, warning and
    /// control words are raw ushort values. A view binds to one instance and sees each change
    /// through PropertyChanged.
    /// </summary>
    public class BindingData : INotifyPropertyChanged
    {
        public BindingData()
        {
        }
        #region TEST VARIABLES
        private string _uiVinL1;
        private string _uiVinL2;
        private string _uiVinL3;
        private string _uiFreqL1;
        private string _uiFreqL2;
        private string _uiFreqL3;
        private string _uiVout;
        private string _uiIout;
        private string _uiVref;
        private string _uiVint;
        private string _uiPout;
        private string _uiTamb;
        private string _uiTsec;
        private string _bComActivity;
        private string _sFWrev;
        private string _sDebug;
        private string _uixtst;
        private string _uiatst;

        /// <summary>
        /// The property name tst differs from its backing field _uixtst. The event carries "tst",
        /// which is the name a binding must use.
        /// </summary>
        public string tst
        {
            get { return _uixtst; }

            set
            {
                _uixtst = value;
                this.OnPropertyChanged("tst");
            }
        }
        public string uiatst
        {
            get { return _uiatst; }

            set
            {
                _uiatst = value;
                this.OnPropertyChanged("uiatst");
            }
        }
        public string bComActivity
        {
            get { return _bComActivity; }

            set
            {
                _bComActivity = value;
                this.OnPropertyChanged("bComActivity");
            }
        }
        /// <summary>
        /// Each setter raises PropertyChanged even when the new value equals the old one, so
        /// assigning the same reading again still refreshes bound controls.
        /// </summary>
        public string uiVinL1
        {
            get { return _uiVinL1; }

            set
            {
                _uiVinL1 = Convert.ToString(value);
                this.OnPropertyChanged("uiVinL1");
            }
        }
        public string uiVinL2
        {
            get { return _uiVinL2; }

            set
            {
                _uiVinL2 = Convert.ToString(value);
                this.OnPropertyChanged("uiVinL2");
            }
        }
        public string uiVinL3
        {
            get { return _uiVinL3; }

            set
            {
                _uiVinL3 = Convert.ToString(value);
                this.OnPropertyChanged("uiVinL3");
            }
        }
        public string uiFreqL1
        {
            get { return _uiFreqL1; }

            set
            {
                _uiFreqL1 = Convert.ToString(value);
                this.OnPropertyChanged("uiFreqL1");
            }
        }
        public string uiFreqL2
        {
            get { return _uiFreqL2; }

            set
            {
                _uiFreqL2 = Convert.ToString(value);
                this.OnPropertyChanged("uiFreqL2");
            }
        }
        public string uiFreqL3
        {
            get { return _uiFreqL3; }

            set
            {
                _uiFreqL3 = Convert.ToString(value);
                this.OnPropertyChanged("uiFreqL3");
            }
        }
        public string uiVout
        {
            get { return _uiVout; }

            set
            {
                _uiVout = Convert.ToString(value);
                this.OnPropertyChanged("uiVout");
            }
        }
        public string uiIout
        {
            get { return _uiIout; }

            set
            {
                _uiIout = Convert.ToString(value);
                this.OnPropertyChanged("uiIout");
            }
        }
        public string uiVref
        {
            get { return _uiVref; }

            set
            {
                _uiVref = Convert.ToString(value);
                this.OnPropertyChanged("uiVref");
            }
        }
        public string uiVint
        {
            get { return _uiVint; }

            set
            {
                _uiVint = Convert.ToString(value);
                this.OnPropertyChanged("uiVint");
            }
        }
        public string uiPout
        {
            get { return _uiPout; }

            set
            {
                _uiPout = Convert.ToString(value);
                this.OnPropertyChanged("uiPout");
            }
        }
        public string uiTamb
        {
            get { return _uiTamb; }

            set
            {
                _uiTamb = Convert.ToString(value);
                this.OnPropertyChanged("uiTamb");
            }
        }
        public string uiTsec
        {
            get { return _uiTsec; }

            set
            {
                _uiTsec = Convert.ToString(value);
                this.OnPropertyChanged("uiTsec");
            }
        }
        public string sFWrev
        {
            get { return _sFWrev; }

            set
            {
                _sFWrev = Convert.ToString(value);
                this.OnPropertyChanged("sFWrev");
            }
        }
        public string sDebug
        {
            get { return _sDebug; }

            set
            {
                _sDebug = Convert.ToString(value);
                this.OnPropertyChanged("sDebug");
            }
        }
        #endregion

        #region STATUS WORDS VARIABLES
        /// <summary>
        /// Writing one element of this array raises no event. Only assigning a whole new array
        /// through the setter notifies bindings, which is why ClearBindingData replaces it with a
        /// fresh four-element array.
        /// </summary>
        private ushort[] _uiaDebugStatusWords = new ushort[4];
        public ushort[] uiaDebugStatusWords
        {
            get { return _uiaDebugStatusWords; }

            set
            {
                _uiaDebugStatusWords = value;
                this.OnPropertyChanged("uiaDebugStatusWords");
            }
        }
        private ushort _uiStatusWord;
        public ushort uiStatusWord
        {
            get { return _uiStatusWord; }

            set
            {
                _uiStatusWord = value;
                this.OnPropertyChanged("uiStatusWord");
            }
        }
        private ushort _uiErrorIndicator1;
        public ushort uiErrorIndicator1
        {
            get { return _uiErrorIndicator1; }

            set
            {
                _uiErrorIndicator1 = value;
                this.OnPropertyChanged("uiErrorIndicator1");
            }
        }
        private ushort _uiErrorIndicator2;
        public ushort uiErrorIndicator2
        {
            get { return _uiErrorIndicator2; }

            set
            {
                _uiErrorIndicator2 = value;
                this.OnPropertyChanged("uiErrorIndicator2");
            }
        }
        private ushort _uiWarningIndicator;
        public ushort uiWarningIndicator
        {
            get { return _uiWarningIndicator; }

            set
            {
                _uiWarningIndicator = value;
                this.OnPropertyChanged("uiWarningIndicator");
            }
        }
        private ushort _uiControlWord;

        #endregion
        #region CONTROL WORD VARIABLES
        public ushort uiControlWord
        {
            get { return _uiControlWord; }

            set
            {
                _uiControlWord = value;
                this.OnPropertyChanged("uiControlWord");
            }
        }
        #endregion
        /// <summary>
        /// Seventeen slots. As with the debug status words, element writes are not seen by bindings
        /// until the array itself is reassigned.
        /// </summary>
        private ushort[] _uiaCalibrationConstantsValues = new ushort[17];
        public ushort[] uiaCalibrationConstantsValues
        {
            get { return _uiaCalibrationConstantsValues; }

            set
            {
                _uiaCalibrationConstantsValues = value;
                this.OnPropertyChanged("uiaCalibrationConstantsValues");
            }
        }


        /// <summary>
        /// With no subscribers PropertyChanged is null and nothing is raised. The name passed must
        /// match the property name exactly, or bindings won't refresh.
        /// </summary>
        protected void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
			{
				this.PropertyChanged(this, new PropertyChangedEventArgs(name));
			}
        }
        
        /// <summary>
        /// Resets the readings to empty strings and the words to zero through the property setters,
        /// so each reset raises its change event. The firmware revision, debug text, tst, uiatst,
        /// second error indicator, calibration constants and device list keep their values.
        /// </summary>
        public void ClearBindingData()
        {
            // Clear running voltages
            this.uiVinL1 = "";
            this.uiVinL2 = "";
            this.uiVinL3 = "";
            // Clear running frequencies
            this.uiFreqL1 = "";
            this.uiFreqL2 = "";
            this.uiFreqL3 = "";
            // Clear output voltage & current text box
            this.uiVout = "";
            this.uiIout = "";
            this.uiVref = "";
            this.uiVint = "";
            this.uiPout = "";
            this.uiTamb = "";
            this.uiTsec = "";
            // Clear comm activity indicator
            this.bComActivity = "";
            // Clear Debug Status Words
            this.uiaDebugStatusWords = new ushort[4];
            // Clear Status Word
            this.uiStatusWord = 0;
            // Clear Error Indicator 1
            this.uiErrorIndicator1 = 0;
            // Clear Warning Indicator
            this.uiWarningIndicator = 0;
            // Clear ControlWord
            this.uiControlWord = 0;
        }

        /// <summary>
        /// The collection raises its own change events when devices are added or removed. The
        /// setter's PropertyChanged is only for swapping in a whole new collection.
        /// </summary>
        private ObservableCollection<ConnectedDevice> devicesConnectedList = new ObservableCollection<ConnectedDevice>();
		public ObservableCollection<ConnectedDevice> DevicesConnectedList
		{
			get { return devicesConnectedList; }
            set
            {
                devicesConnectedList = value;
                this.OnPropertyChanged("DevicesConnectedList");
            }
		}
		public event PropertyChangedEventHandler PropertyChanged;      

    };
    /// <summary>
    /// Uses the same notification pattern as BindingData. Rows added to EepromContent update a
    /// bound list through the collection's own events, and replacing the collection raises
    /// PropertyChanged.
    /// </summary>
    public class Eeprom : INotifyPropertyChanged
    {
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
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }
    }
    public class EepromData
    {
        public string sAddress { get; set; }
        public string sValDec { get; set; }
        public string sValHex { get; set; }
        public string sValAscii { get; set; }
    }
    /// <summary>
    /// One entry in DevicesConnectedList. Its properties are plain auto-properties with no change
    /// notification, so setting bSelected or the others from code does not refresh a bound view.
    /// </summary>
    public class ConnectedDevice
    {
        public string sAddress { get; set; }
        public ushort uiFwRevision { get; set; }
        public bool bSelected { get; set; }
    }
    #endregion

    #region FILE CLASSES
    /// <summary>
    /// The seven-column table serves writing: callers fill each sVal and call WriteData to produce
    /// one line. Reading instead fills saAddress and saValue from the first and last columns of
    /// each record.
    /// </summary>
    public class EepromFile_TCP3500_1024G : CsvFile
    {
        public struct FileEepromValue
        {
            public string sValName;
            public string sVal;
            public bool bWriteEnable;
            public FileEepromValue(string _sValName, string _sVal, bool _bWriteEnable)
            {
                sValName = _sValName;
                sVal = _sVal;
                bWriteEnable = _bWriteEnable;
            }
        }

        /// <summary>
        /// Each value is the index of its column in saFileEepromLineValues, with eByteLoc first and
        /// eContentDec last. Keep the enum and the table in the same order when adding a column.
        /// </summary>
        public enum eFileEepromValueIdx
        {
            eByteLoc = 0,
            eData,
            eDataType,
            eDescription,
            eContentInterp,
            eContentHex,
            eContentDec
        }

        public FileEepromValue[] saFileEepromLineValues = { new FileEepromValue("Byte Location","NA",false),
                                                        new FileEepromValue("Data","",false),
                                                        new FileEepromValue("Data Type","",false),
                                                        new FileEepromValue("Description","",false),
                                                        new FileEepromValue("Content (Interp.)","",false),
                                                        new FileEepromValue("Content (HEX)","",false),
                                                        new FileEepromValue("Content (DEC)","",false)
                                                        };

        public EepromFile_TCP3500_1024G()
            : base()
        {
        }

        /// <summary>
        /// Parallel arrays of up to 256 entries filled by ReadData. Only the first uiDataCount
        /// slots hold data from the last read.
        /// </summary>
        public string[] saAddress;
        public string[] saValue;
        public UInt16 uiDataCount;
        /// <summary>
        /// Skips the title and header lines, then reads records until one of these happens: 256 are
        /// stored, the stream ends, a record is incomplete, or an address check fails. A record
        /// that fails an address check is already counted in uiDataCount when reading stops.
        /// base.ReadData runs after the loop however it ended.
        /// </summary>
        public override void ReadData()
        {
            string sLineData = null;
            // New arrays are allocated on each call, so values from an earlier read don't linger
            // past uiDataCount.
            saAddress = new string[256];
            saValue = new string[256];
			// Read first line
			sLineData = this.swCsvFileRead.ReadLine();
            // Read header line
            sLineData = this.swCsvFileRead.ReadLine();
            // i counts stored records, not physical lines, so a record joined from several lines
            // takes a single slot.
            for (int i = 0; i<256 && !this.swCsvFileRead.EndOfStream; i++)
            {
                UInt16 uiSemicolon = 0;
                sLineData = null;
                // A value may span several physical lines when a field contains a line break, so
                // lines are concatenated until the record holds six semicolons, one fewer than the
                // seven columns. The joined text is counted anew on each pass; a stream that ends
                // mid-record ends reading.
                while (uiSemicolon < saFileEepromLineValues.Length - 1 && !this.swCsvFileRead.EndOfStream)
                {
                    // ReadLine drops the line break, so the pieces are joined without it. The
                    // semicolon count is then taken again over the whole joined text.
                    sLineData += this.swCsvFileRead.ReadLine();
                    uiSemicolon = Convert.ToUInt16((sLineData.Count(x => x == ';')));
                }
                // This is reached with fewer than six semicolons only when the stream ended
                // mid-record. That partial record is discarded and not counted.
                if (uiSemicolon < saFileEepromLineValues.Length - 1)
                    break;
					// The address is the text before the first semicolon. For the record
					// 0;A;B;C;D;E;18 it is "0", and the value on the next line is "18", the text
					// after the last semicolon, which is the decimal content column.
					saAddress[i] = sLineData.Substring(0, sLineData.IndexOf(";"));
                    saValue[i] = sLineData.Substring(sLineData.LastIndexOf(";") + 1, (sLineData.Length - sLineData.LastIndexOf(";") - 1));
                    // The count is set before the checks below, so a record that then fails a
                    // check is still counted.
                    this.uiDataCount = Convert.ToUInt16(i+1);
                    // Check 1st value of column address (should be 0)
                    if ((i == 0) && (saAddress[0]!="0"))
                    {
                        // A table whose first address is not literally "0" stops after one record,
                        // leaving uiDataCount at 1.
                        break;
                    }
                    // Check end of file
                    if (this.swCsvFileRead.EndOfStream == true)
                    {
                        // Leaves the loop once the last record has been stored; the loop condition
                        // would also stop it.
                        break;
                    }
                    // Check address value is a number
                    try
                    {
                        // Only parsing is tested, and the result is dropped. An address that is
                        // not numeric, or lies outside 0 to 65535, ends reading with this record
                        // already counted.
                        Convert.ToUInt16(saAddress[i]);
                    }
                    catch
                    {
                        break;
                    }
            }
            
            // Hands on to the CsvFile base once the arrays and count are set.
            base.ReadData();
        }

        /// <summary>
        /// Writes the sVal of each column in table order, separated by semicolons with none after
        /// the last, then ends the line. Any exception is caught and dropped, so a failed write
        /// raises nothing and may leave a partial line. swCsvFileWrite must already be open.
        /// </summary>
        public override void WriteData()
        {
            try
            {
                for (int i = 0; i < saFileEepromLineValues.Length; i++)
                {
                    if (i < (saFileEepromLineValues.Length - 1))
                    {
                        this.swCsvFileWrite.Write(saFileEepromLineValues[i].sVal + ";");
                    }
                    else
                    {
                        this.swCsvFileWrite.Write(saFileEepromLineValues[i].sVal);
                    }
                }
                this.swCsvFileWrite.WriteLine();
            }
            catch
            {
            }
        }
        /// <summary>
        /// Writes a title line and then the column names, each followed by a semicolon. The header
        /// line therefore has seven semicolons where data lines have six, but ReadData skips this
        /// line without counting it. This method does not open or close the file.
        /// </summary>
        public override void WriteHeader()
        {
            this.swCsvFileWrite.WriteLine("EEPROM Table TCP3500_1024G");
            for (int i = 0; i < (saFileEepromLineValues.Length); i++)
            {
                this.swCsvFileWrite.Write(saFileEepromLineValues[i].sValName + ";");
            }
            this.swCsvFileWrite.WriteLine();
        }
    }
    /// <summary>
    /// Each WriteData call adds one row stamped with the current time, using whatever sVal values
    /// callers last placed in saFileLogValues. WriteHeader opens the file, writes and closes it
    /// itself.
    /// </summary>
    public class LogFile_TCP3500_1024G : CsvFile
    {
        public struct FileLogValue
        {
            public string sValName;
            public string sVal;
            public bool bWriteEnable;
            public FileLogValue(string _sValName, string _sVal, bool _bWriteEnable)
            {
                sValName = _sValName;
                sVal = _sVal;
                bWriteEnable = _bWriteEnable;
            }
        }

        /// <summary>
        /// Each value is a column index in saFileLogValues, nineteen in all, from eTime at 0 to
        /// ePSUControlWord at 18. Columns hold "NA" until a caller stores a reading.
        /// </summary>
        public enum eFileLogValueIdx
        {
            eTime = 0,
            eVinL12,
            eVinL23,
            eVinL31,
            eFreqL12,
            eFreqL23,
            eFreqL31,
            eTamb,
            eVout,
            eIout,
            ePout,
            eVint,
            eVref,
            eTsec,
            eStatus,
            eError1,
            eError2,
            eWarning1,
            ePSUControlWord
        }

        public FileLogValue[] saFileLogValues = { new FileLogValue("Time","NA",false),
                                                        new FileLogValue("VinL12 [Vac]","NA",false),
                                                        new FileLogValue("VinL23 [Vac]","NA",false),
                                                        new FileLogValue("VinL31 [Vac]","NA",false),
                                                        new FileLogValue("FreqL12 [Hz]","NA",false),
                                                        new FileLogValue("FreqL23 [Hz]","NA",false),
                                                        new FileLogValue("FreqL31 [Hz]","NA",false),
                                                        new FileLogValue("Tamb [degC]","NA",false),
                                                        new FileLogValue("Vout [V]","NA",false),
                                                        new FileLogValue("Iout [A]","NA",false),
                                                        new FileLogValue("Pout [W]","NA",false),
                                                        new FileLogValue("Vint [V]","NA",false),
                                                        new FileLogValue("Vref [mV]","NA",false),
                                                        new FileLogValue("Tsec [degC]","NA",false),
                                                        new FileLogValue("Status","NA",false),
                                                        new FileLogValue("Error1","NA",false),   
                                                        new FileLogValue("Error2","NA",false),   
                                                        new FileLogValue("Warning1","NA",false),
                                                        new FileLogValue("PSU ControlWord","NA",false),
                                                        
                                                        };

        /// <summary>
        /// Sized to the column count by the two-argument constructor only; the parameterless
        /// constructor leaves it null.
        /// </summary>
        public string[] saLogFileData;
        public LogFile_TCP3500_1024G()
            : base()
        {
        }

        /// <summary>
        /// Stores sPath in sFilePath and sizes saLogFileData to the nineteen columns.
        /// </summary>
        public LogFile_TCP3500_1024G(string sPath, string sExtension)
        {
            saLogFileData = new string[saFileLogValues.Length];
            sFilePath = sPath;
        }

        /// <summary>
        /// Column 0 is overwritten with the time on each call, so any value a caller put there is
        /// lost. Every column, the last included, is followed by a semicolon. Exceptions are caught
        /// and dropped, and the file must already be open.
        /// </summary>
        public override void WriteData()
        {
            try
            {
                // Milliseconds are padded to three digits, so 5 ms becomes "005", appended after a
                // colon to the long time string.
                saFileLogValues[0].sVal = DateTime.Now.ToLongTimeString() + ":" + DateTime.Now.Millisecond.ToString("000");
                for (int i = 0; i < saFileLogValues.Length; i++)
                {
                    this.swCsvFileWrite.Write(saFileLogValues[i].sVal + ";");
                }
                this.swCsvFileWrite.WriteLine();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Opens the file, writes the current date line and the column names, then closes it.
        /// WriteData therefore needs the file opened again afterwards.
        /// </summary>
        public override void WriteHeader()
        {
            this.OpenFile(true);
            this.swCsvFileWrite.WriteLine(DateTime.Today.ToShortDateString());
            for (int i = 0; i < (saFileLogValues.Length); i++)
            {
                this.swCsvFileWrite.Write(saFileLogValues[i].sValName + ";");
            }
            this.swCsvFileWrite.WriteLine();
            this.CloseFile();
        }
    }
    #endregion
}
