/*
 * Holds the data a LORVOVEL device view binds to, and reads and writes that device's EEPROM table
 * and measurement log as ';'-separated CSV. BindingData and Eeprom store a value in each setter
 * and then raise PropertyChanged with the property name, so bound views refresh.
 * EepromFile_LORVOVEL and LogFile_LORVOVEL build on CsvFile and use its swCsvFileRead and
 * swCsvFileWrite streams. Each keeps an array of column slots: callers put a row's text into the
 * sVal fields and then call WriteData, which writes one line. EEPROM rows read back are kept in
 * saAddress and saValue.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

namespace JalraRen.LORVOVEL
{
    /* Binding Data class */
    public class BindingData : INotifyPropertyChanged
    {
        /// <summary>
        /// Four-word array. ClearBindingData replaces it with a new zeroed array. Writing single
        /// elements in place raises no notification; only assigning a whole array through the
        /// property does.
        /// </summary>
        ushort[] _uiaDebugStatusWords = new ushort[4];
        ushort[] _uiaDebugGpioStatus = new ushort[4];
        /// <summary>
        /// Holds 17 entries and is not reset by ClearBindingData.
        /// </summary>
        ushort[] _uiaCalibrationConstantsValues = new ushort[17];
        ObservableCollection<ConnectedDevice> devicesConnectedList = new ObservableCollection<ConnectedDevice>();

        /// <summary>
        /// Raised by OnPropertyChanged after every setter in this class stores its value.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        /* measurements */
        string _uiVinL1, _uiVinL2, _uiVinL3, _uiFreqL1, _uiFreqL2, _uiFreqL3, _uiVout, _uiIout, _uiVref, _uiVint, _uiPout, _uiTamb, _uiTsec;
        /* version */
        string _bComActivity, _sFWrev, _sDebug;
        /// <summary>
        /// Backing fields of the tst and uiatst properties.
        /// </summary>
        string _uixtst, _uiatst;

        /// <summary>
        /// This property raises its notification under the name "tst". Each name string in this
        /// class must match its public property name for bindings to update.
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
        public string uiVinL1
        {
            get { return _uiVinL1; }
            set
            {
                // Convert.ToString on a string returns it unchanged, so this stores the value as
                // given. The same holds for the other string setters below.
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

        /// <summary>
        /// The setter stores the caller's array reference, not a copy.
        /// </summary>
        public ushort[] uiaDebugStatusWords
        {
            get { return _uiaDebugStatusWords; }
            set { _uiaDebugStatusWords = value; this.OnPropertyChanged("uiaDebugStatusWords"); }
        }
        public ushort[] uiaDebugGpioStatus
        {
            get { return _uiaDebugGpioStatus; }
            set { _uiaDebugGpioStatus = value; this.OnPropertyChanged("uiaDebugGpioStatus"); }
        }

        /* indicators */
        ushort _uiStatusWord, _uiErrorIndicator1, _uiErrorIndicator2, _uiWarningIndicator, _uiControlWord;
        /// <summary>
        /// Raw 16-bit indicator word. It is stored and passed on as-is, with no bit decoding here.
        /// </summary>
        public ushort uiStatusWord
        {
            get { return _uiStatusWord; }
            set
            {
                _uiStatusWord = value;
                this.OnPropertyChanged("uiStatusWord");
            }
        }
        public ushort uiErrorIndicator1
        {
            get { return _uiErrorIndicator1; }
            set
            {
                _uiErrorIndicator1 = value;
                this.OnPropertyChanged("uiErrorIndicator1");
            }
        }
        public ushort uiErrorIndicator2
        {
            get { return _uiErrorIndicator2; }
            set
            {
                _uiErrorIndicator2 = value;
                this.OnPropertyChanged("uiErrorIndicator2");
            }
        }
        public ushort uiWarningIndicator
        {
            get { return _uiWarningIndicator; }
            set
            {
                _uiWarningIndicator = value;
                this.OnPropertyChanged("uiWarningIndicator");
            }
        }
        public ushort uiControlWord
        {
            get { return _uiControlWord; }
            set
            {
                _uiControlWord = value;
                this.OnPropertyChanged("uiControlWord");
            }
        }

        /// <summary>
        /// Replacing the array notifies; changing its elements does not.
        /// </summary>
        public ushort[] uiaCalibrationConstantsValues
        {
            get { return _uiaCalibrationConstantsValues; }
            set { _uiaCalibrationConstantsValues = value; this.OnPropertyChanged("uiaCalibrationConstantsValues"); }
        }


        /// <summary>
        /// Raises the event only when at least one handler is attached.
        /// </summary>
        protected void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }

        /// <summary>
        /// Sends each of 21 properties through its setter, so each raises its own notification: 14
        /// strings set to "", two arrays replaced with four zeros, and five indicator words set to
        /// 0. sFWrev, sDebug, tst, uiatst, the calibration constants and the device list keep their
        /// values.
        /// </summary>
        public void ClearBindingData()
        {
            uiVinL1 = "";
            uiVinL2 = "";
            uiVinL3 = "";
            uiFreqL1 = "";
            uiFreqL2 = "";
            uiFreqL3 = "";
            uiVout = "";
            uiIout = "";
            uiVref = "";
            uiVint = "";
            uiPout = "";
            uiTamb = "";
            uiTsec = "";
            bComActivity = "";
            uiaDebugStatusWords = new ushort[4];
            uiaDebugGpioStatus = new ushort[4];
            uiStatusWord = 0;
            uiErrorIndicator1 = 0;
            uiErrorIndicator2 = 0;
            uiWarningIndicator = 0;
            uiControlWord = 0;

        }
        /// <summary>
        /// Assigning a new collection raises PropertyChanged. Adding or removing devices raises the
        /// collection's own CollectionChanged instead.
        /// </summary>
        public ObservableCollection<ConnectedDevice> DevicesConnectedList
        {
            get { return devicesConnectedList; }
            set
            {
                devicesConnectedList = value;
                this.OnPropertyChanged("DevicesConnectedList");
            }
        }
    }

    /* EEPROM class */
    public class Eeprom: INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Rows of the EEPROM view. Replacing the whole collection through EepromContent notifies
        /// bindings.
        /// </summary>
        ObservableCollection<EepromData> _EepromContent = new ObservableCollection<EepromData>();
        public ObservableCollection<EepromData> EepromContent
        {
            get { return _EepromContent; }
            set
            {
                _EepromContent = value;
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


    /// <summary>
    /// One row of the EEPROM view. The address and the value in decimal, hex and ASCII form are all
    /// held as display text.
    /// </summary>
    public class EepromData
    {
        public string sAddress { get; set; }
        public string sValDec { get; set; }
        public string sValHex { get; set; }
        public string sValAscii { get; set; }
    }

    /// <summary>
    /// An entry of BindingData.DevicesConnectedList. It holds the device address, firmware revision
    /// word and a selection flag.
    /// </summary>
    public class ConnectedDevice
    {
        public string sAddress { get; set; }
        public ushort uiFwRevision { get; set; }
        public bool bSelected { get; set; }
    }

    public class EepromFile_LORVOVEL : CsvFile
    {
        /// <summary>
        /// Seven CSV columns, indexed by eFileEepromValueIdx. sValName is the header text and sVal
        /// the value WriteData writes for the current row. bWriteEnable is false for every column
        /// and is not read in this file.
        /// </summary>
        public FileEepromValue[] saFileEepromLineValues = new FileEepromValue[7]
        {
        new FileEepromValue("Byte Location", "NA", false),
        new FileEepromValue("Data", "", false),
        new FileEepromValue("Data Type", "", false),
        new FileEepromValue("Description", "", false),
        new FileEepromValue("Content (Interp.)", "", false),
        new FileEepromValue("Content (HEX)", "", false),
        new FileEepromValue("Content (DEC)", "", false)
        };

        /// <summary>
        /// A value type. Writing saFileEepromLineValues[i].sVal changes the array element in place,
        /// but a copy taken into a local variable would not change the array.
        /// </summary>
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
        };

        /// <summary>
        /// Enum order matches the column array. For example, eContentHex is 5 and selects "Content
        /// (HEX)".
        /// </summary>
        public enum eFileEepromValueIdx
        {
            eByteLoc,
            eData,
            eDataType,
            eDescription,
            eContentInterp,
            eContentHex,
            eContentDec
        };

        /// <summary>
        /// Filled by ReadData. saAddress gets each row's first column and saValue its last column.
        /// uiDataCount is the number of rows stored.
        /// </summary>
        public string[] saAddress;
        public string[] saValue;
        public UInt16 uiDataCount;

        /// <summary>
        /// Skips two header lines, then reads at most 256 rows. Each row is built by appending
        /// lines until it holds six ';' (seven columns) or the stream ends. Reading stops on an
        /// empty row or one with no ';'. It also stops after the first row if that row's address is
        /// not "0", at end of stream, or when an address does not parse as UInt16. base.ReadData
        /// runs after the loop in every case.
        /// </summary>
        public override void ReadData()
        {
            string line = null;
            saAddress = new string[256];
            saValue = new string[256];

            // These two lines match what WriteHeader writes: a title line, then the column-name
            // line.
            line = swCsvFileRead.ReadLine();    // Read 1st line header
            line = swCsvFileRead.ReadLine();    // Read 2nd line header

            for (int i = 0; i < 256; i++)
            {
                UInt16 count = 0;
                line = null;

                // Lines are joined with no separator, so a row split over several lines is rebuilt
                // until it has six ';'. Example: "5;a;b" and then ";c;d;e;9" joins into
                // "5;a;b;c;d;e;9".
                while (count < saFileEepromLineValues.Length - 1 && !swCsvFileRead.EndOfStream)
                {
                    // The joined text is counted again on each pass; the end of the stream also
                    // ends the row.
                    line += swCsvFileRead.ReadLine();
                    count = (UInt16)(line.Count(x => x == ';'));
                }

                // The first column is the byte location. Nothing read, or a row with no ';', ends
                // the table.
                if (line == null || line.IndexOf(";") < 0)
                {
                    break;
                }
                // Takes the text before the first ';'. For "5;a;b;c;d;e;9" the address is "5".
                saAddress[i] = line.Substring(0, line.IndexOf(";"));
                // Takes the text after the last ';'. For "5;a;b;c;d;e;9" the value is "9"; a row
                // ending in ';' gives "".
                saValue[i] = line.Substring((line.LastIndexOf(";") + 1), (line.Length - line.LastIndexOf(";") - 1));

                // Set before the stop checks below, so the row that triggers a stop is still
                // stored and counted.
                uiDataCount = (UInt16)(i + 1);
                if (i == 0)
                {
                    // A table must start at byte location "0". Otherwise reading ends with
                    // uiDataCount at 1.
                    if (saAddress[0] != "0")
                    {
                        break;
                    }
                }
                // At end of stream the last row read is kept and counted.
                if (swCsvFileRead.EndOfStream)
                {
                    break;
                }
                try
                {
                    // Convert.ToUInt16 throws on text such as "x1" or on values above 65535 such
                    // as "70000". That ends reading, but the row just stored stays counted.
                    Convert.ToUInt16(saAddress[i]);
                }
                catch
                {
                    break;
                }
            }
            base.ReadData();
        }

        /// <summary>
        /// Writes the seven sVal values joined by ';' with no trailing ';', so each row has six
        /// separators, the count ReadData looks for. Exceptions are caught and discarded, so a row
        /// may be left partly written.
        /// </summary>
        public override void WriteData()
        {
            try
            {
                for (int i = 0; i < saFileEepromLineValues.Length; i++)
                {
                    if (i < saFileEepromLineValues.Length - 1)
                    {
                        swCsvFileWrite.Write(saFileEepromLineValues[i].sVal + ";");
                    }
                    else
                    {
                        swCsvFileWrite.Write(saFileEepromLineValues[i].sVal);
                    }
                }
                swCsvFileWrite.WriteLine();
            }
            catch
            { }
        }
        /// <summary>
        /// Uses swCsvFileWrite as it stands and does not open or close the file. Each column name
        /// is followed by ';', so this header line has seven separators where data rows have six.
        /// </summary>
        public override void WriteHeader()
        {
            swCsvFileWrite.WriteLine("EEPROM Table LORVOVEL");
            for (int i = 0; i < saFileEepromLineValues.Length; i++)
            {
                swCsvFileWrite.Write(saFileEepromLineValues[i].sValName + ";");
            }
            swCsvFileWrite.WriteLine();
        }
    }

    public class LogFile_LORVOVEL : CsvFile
    {
        /// <summary>
        /// Nineteen log columns, indexed by eFileLogValueIdx. Every sVal starts as "NA", so a
        /// column the caller never sets is logged as "NA". WriteData overwrites column 0 with the
        /// time.
        /// </summary>
        public FileLogValue[] saFileLogValues = new FileLogValue[19]
        {
        new FileLogValue("Time", "NA", false),
        new FileLogValue("VinL12 [Vac]", "NA", false),
        new FileLogValue("VinL23 [Vac]", "NA", false),
        new FileLogValue("VinL31 [Vac]", "NA", false),
        new FileLogValue("FreqL12 [Hz]", "NA", false),
        new FileLogValue("FreqL23 [Hz]", "NA", false),
        new FileLogValue("FreqL31 [Hz]", "NA", false),
        new FileLogValue("Tamb [degC]", "NA", false),
        new FileLogValue("Vout [V]", "NA", false),
        new FileLogValue("Iout [A]", "NA", false),
        new FileLogValue("Pout [W]", "NA", false),
        new FileLogValue("Vint [V]", "NA", false),
        new FileLogValue("Vref [mV]", "NA", false),
        new FileLogValue("Tsec [degC]", "NA", false),
        new FileLogValue("Status", "NA", false),
        new FileLogValue("Error1", "NA", false),
        new FileLogValue("Error2", "NA", false),
        new FileLogValue("Warning1", "NA", false),
        new FileLogValue("PSU ControlWord", "NA", false)
        };

        /// <summary>
        /// A value type, so callers set values through saFileLogValues[i].sVal to change the array
        /// itself.
        /// </summary>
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
        };

        /// <summary>
        /// Enum order matches saFileLogValues. For example, eStatus is 14 and selects "Status".
        /// </summary>
        public enum eFileLogValueIdx
        {
            eTime,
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
        };

        /// <summary>
        /// Leaves saLogFileData null and sFilePath unset.
        /// </summary>
        public LogFile_LORVOVEL()
        {

        }

        public string[] saLogFileData;

        /// <summary>
        /// Sizes saLogFileData to one entry per log column (19) and stores the path in sFilePath.
        /// </summary>
        public LogFile_LORVOVEL(string sPath, string sExtension)
        {
            saLogFileData = new string[saFileLogValues.Length];
            sFilePath = sPath;
        }

        public override void WriteData()
        {
            try
            {
                // Writes the time as the long time string, ':' and the milliseconds padded to
                // three digits. For example, 7 ms gives "…:007".
                saFileLogValues[0].sVal = DateTime.Now.ToLongTimeString() + ":" + DateTime.Now.Millisecond.ToString("000");

                // Every value is followed by ';', including the last, so a log row has 19
                // separators, the same as the header.
                for (int i = 0; i < saFileLogValues.Length; i++)
                {
                    swCsvFileWrite.Write(saFileLogValues[i].sVal + ";");
                }
                swCsvFileWrite.WriteLine();
            }
            catch
            { }
        }
        /// <summary>
        /// Opens the file with OpenFile(true), writes today's short date and then the column names,
        /// and closes it again. WriteData does not open the file, so swCsvFileWrite must be open
        /// when it is called.
        /// </summary>
        public override void WriteHeader()
        {
            OpenFile(true);
            swCsvFileWrite.WriteLine(DateTime.Today.ToShortDateString());
            for (int i = 0; i < saFileLogValues.Length; i++)
            {
                swCsvFileWrite.Write(saFileLogValues[i].sValName + ";");
            }
            swCsvFileWrite.WriteLine();
            CloseFile();
        }
    }

}
