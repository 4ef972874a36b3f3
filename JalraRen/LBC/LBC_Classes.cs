using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

namespace JalraRen.LBC
{
    /// <summary>
    /// Binding, EEPROM-table and file classes of the LBC device, after the LORVOVEL sibling's
    /// (LORVOVEL/LORVOVEL_Classes.cs), with only the members the LBC files use.
    /// </summary>
    public class BindingData : INotifyPropertyChanged
    {
        ushort[] _uiaDebugStatusWords = new ushort[4];
        ushort[] _uiaCalibrationConstantsValues = new ushort[17];
        ObservableCollection<ConnectedDevice> devicesConnectedList = new ObservableCollection<ConnectedDevice>();

        public event PropertyChangedEventHandler PropertyChanged;
        /* measurements */
        string _uiVinL1, _uiVinL2, _uiVinL3, _uiFreqL1, _uiFreqL2, _uiFreqL3, _uiVout, _uiIout, _uiVref, _uiVint, _uiPout, _uiTamb, _uiTsec;
        /* version */
        string _sFWrev;
        /* indicators */
        ushort _uiStatusWord, _uiErrorIndicator1, _uiErrorIndicator2, _uiWarningIndicator, _uiControlWord;

        public string uiVinL1 { get { return _uiVinL1; } set { _uiVinL1 = value; OnPropertyChanged("uiVinL1"); } }
        public string uiVinL2 { get { return _uiVinL2; } set { _uiVinL2 = value; OnPropertyChanged("uiVinL2"); } }
        public string uiVinL3 { get { return _uiVinL3; } set { _uiVinL3 = value; OnPropertyChanged("uiVinL3"); } }
        public string uiFreqL1 { get { return _uiFreqL1; } set { _uiFreqL1 = value; OnPropertyChanged("uiFreqL1"); } }
        public string uiFreqL2 { get { return _uiFreqL2; } set { _uiFreqL2 = value; OnPropertyChanged("uiFreqL2"); } }
        public string uiFreqL3 { get { return _uiFreqL3; } set { _uiFreqL3 = value; OnPropertyChanged("uiFreqL3"); } }
        public string uiVout { get { return _uiVout; } set { _uiVout = value; OnPropertyChanged("uiVout"); } }
        public string uiIout { get { return _uiIout; } set { _uiIout = value; OnPropertyChanged("uiIout"); } }
        public string uiVref { get { return _uiVref; } set { _uiVref = value; OnPropertyChanged("uiVref"); } }
        public string uiVint { get { return _uiVint; } set { _uiVint = value; OnPropertyChanged("uiVint"); } }
        public string uiPout { get { return _uiPout; } set { _uiPout = value; OnPropertyChanged("uiPout"); } }
        public string uiTamb { get { return _uiTamb; } set { _uiTamb = value; OnPropertyChanged("uiTamb"); } }
        public string uiTsec { get { return _uiTsec; } set { _uiTsec = value; OnPropertyChanged("uiTsec"); } }
        public string sFWrev { get { return _sFWrev; } set { _sFWrev = value; OnPropertyChanged("sFWrev"); } }

        /// <summary>
        /// Changing elements in place raises no notification; assign a new array to update bindings.
        /// </summary>
        public ushort[] uiaDebugStatusWords { get { return _uiaDebugStatusWords; } set { _uiaDebugStatusWords = value; OnPropertyChanged("uiaDebugStatusWords"); } }
        public ushort[] uiaCalibrationConstantsValues { get { return _uiaCalibrationConstantsValues; } set { _uiaCalibrationConstantsValues = value; OnPropertyChanged("uiaCalibrationConstantsValues"); } }

        public ushort uiStatusWord { get { return _uiStatusWord; } set { _uiStatusWord = value; OnPropertyChanged("uiStatusWord"); } }
        public ushort uiErrorIndicator1 { get { return _uiErrorIndicator1; } set { _uiErrorIndicator1 = value; OnPropertyChanged("uiErrorIndicator1"); } }
        public ushort uiErrorIndicator2 { get { return _uiErrorIndicator2; } set { _uiErrorIndicator2 = value; OnPropertyChanged("uiErrorIndicator2"); } }
        public ushort uiWarningIndicator { get { return _uiWarningIndicator; } set { _uiWarningIndicator = value; OnPropertyChanged("uiWarningIndicator"); } }
        public ushort uiControlWord { get { return _uiControlWord; } set { _uiControlWord = value; OnPropertyChanged("uiControlWord"); } }

        public ObservableCollection<ConnectedDevice> DevicesConnectedList { get { return devicesConnectedList; } set { devicesConnectedList = value; OnPropertyChanged("DevicesConnectedList"); } }

        protected void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(name));
        }

        /// <summary>
        /// Resets the values shown on screen. Firmware revision, calibration constants and the
        /// device list are kept.
        /// </summary>
        public void ClearBindingData()
        {
            uiVinL1 = ""; uiVinL2 = ""; uiVinL3 = "";
            uiFreqL1 = ""; uiFreqL2 = ""; uiFreqL3 = "";
            uiVout = ""; uiIout = ""; uiVref = ""; uiVint = ""; uiPout = ""; uiTamb = ""; uiTsec = "";
            uiaDebugStatusWords = new ushort[4];
            uiStatusWord = 0;
            uiErrorIndicator1 = 0;
            uiErrorIndicator2 = 0;
            uiWarningIndicator = 0;
            uiControlWord = 0;
        }
    }

    /* EEPROM table shown in the EEPROM tab */
    public class Eeprom : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        ObservableCollection<EepromData> _EepromContent = new ObservableCollection<EepromData>();
        public ObservableCollection<EepromData> EepromContent
        {
            get { return _EepromContent; }
            set
            {
                _EepromContent = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("EepromContent"));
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

    public class ConnectedDevice
    {
        public string sAddress { get; set; }
        public ushort uiFwRevision { get; set; }
        public bool bSelected { get; set; }
    }

    /// <summary>
    /// EEPROM table CSV: a title line, the column names, then one row per byte
    /// (address first, decimal value last).
    /// </summary>
    public class EepromFile_LBC : CsvFile
    {
        public FileEepromValue[] saFileEepromLineValues = new FileEepromValue[7]
        {
        new FileEepromValue("Byte Location", "NA"),
        new FileEepromValue("Data", ""),
        new FileEepromValue("Data Type", ""),
        new FileEepromValue("Description", ""),
        new FileEepromValue("Content (Interp.)", ""),
        new FileEepromValue("Content (HEX)", ""),
        new FileEepromValue("Content (DEC)", "")
        };

        public struct FileEepromValue
        {
            public string sValName;
            public string sVal;
            public FileEepromValue(string _sValName, string _sVal) { sValName = _sValName; sVal = _sVal; }
        };

        public string[] saAddress;
        public string[] saValue;
        public UInt16 uiDataCount;

        /// <summary>
        /// Skips the two header lines, then reads up to 256 rows into saAddress and saValue
        /// (first and last column). Stops after the first row if its address is not "0", at the end
        /// of the stream, or at an address that does not parse; uiDataCount counts the rows stored.
        /// </summary>
        public override void ReadData()
        {
            string line = null;
            saAddress = new string[256];
            saValue = new string[256];

            line = swCsvFileRead.ReadLine();    // Read 1st line header
            line = swCsvFileRead.ReadLine();    // Read 2nd line header

            for (int i = 0; i < 256 && !swCsvFileRead.EndOfStream; i++)
            {
                UInt16 count = 0;
                line = null;
                // A row has 6 separators; physical lines are joined until they are all seen.
                while (count < saFileEepromLineValues.Length - 1 && !swCsvFileRead.EndOfStream)
                {
                    line += swCsvFileRead.ReadLine();
                    count = (UInt16)(line.Count(x => x == ';'));
                }
                if (line == null || line.IndexOf(";") < 0)
                    break;
                saAddress[i] = line.Substring(0, line.IndexOf(";"));
                saValue[i] = line.Substring((line.LastIndexOf(";") + 1), (line.Length - line.LastIndexOf(";") - 1));

                uiDataCount = (UInt16)(i + 1);
                if (i == 0 && saAddress[0] != "0")
                    break;
                if (swCsvFileRead.EndOfStream)
                    break;
                try
                {
                    Convert.ToUInt16(saAddress[i]);
                }
                catch
                {
                    break;
                }
            }
            base.ReadData();
        }

        public override void WriteData()
        {
            try
            {
                for (int i = 0; i < saFileEepromLineValues.Length; i++)
                {
                    if (i < saFileEepromLineValues.Length - 1)
                        swCsvFileWrite.Write(saFileEepromLineValues[i].sVal + ";");
                    else
                        swCsvFileWrite.Write(saFileEepromLineValues[i].sVal);
                }
                swCsvFileWrite.WriteLine();
            }
            catch
            { }
        }

        public override void WriteHeader()
        {
            swCsvFileWrite.WriteLine("EEPROM Table LBC");
            for (int i = 0; i < saFileEepromLineValues.Length; i++)
                swCsvFileWrite.Write(saFileEepromLineValues[i].sValName + ";");
            swCsvFileWrite.WriteLine();
        }
    }

    /// <summary>
    /// Measurement log: a time stamp, then the latest value of each column in the order of
    /// saFileLogValues (Device_LBC fills columns 1..18 by these indexes).
    /// </summary>
    public class LogFile_LBC : CsvFile
    {
        public FileLogValue[] saFileLogValues = new FileLogValue[19]
        {
        new FileLogValue("Time", "NA"),
        new FileLogValue("VinL12 [Vac]", "NA"),
        new FileLogValue("VinL23 [Vac]", "NA"),
        new FileLogValue("VinL31 [Vac]", "NA"),
        new FileLogValue("FreqL12 [Hz]", "NA"),
        new FileLogValue("FreqL23 [Hz]", "NA"),
        new FileLogValue("FreqL31 [Hz]", "NA"),
        new FileLogValue("Tamb [degC]", "NA"),
        new FileLogValue("Vout [V]", "NA"),
        new FileLogValue("Iout [A]", "NA"),
        new FileLogValue("Pout [W]", "NA"),
        new FileLogValue("Vint [V]", "NA"),
        new FileLogValue("Vref [mV]", "NA"),
        new FileLogValue("Tsec [degC]", "NA"),
        new FileLogValue("Status", "NA"),
        new FileLogValue("Error1", "NA"),
        new FileLogValue("Error2", "NA"),
        new FileLogValue("Warning1", "NA"),
        new FileLogValue("PSU ControlWord", "NA")
        };

        public struct FileLogValue
        {
            public string sValName;
            public string sVal;
            public FileLogValue(string _sValName, string _sVal) { sValName = _sValName; sVal = _sVal; }
        };

        public string[] saLogFileData;

        public LogFile_LBC()
        {
        }

        /// <summary>
        /// sExtension is not used. saLogFileData gets one slot per log column.
        /// </summary>
        public LogFile_LBC(string sPath, string sExtension)
        {
            saLogFileData = new string[saFileLogValues.Length];
            sFilePath = sPath;
        }

        /// <summary>
        /// One row: the time stamp (long time and milliseconds) and every column, each ending with ';'.
        /// The caller opens and closes the file.
        /// </summary>
        public override void WriteData()
        {
            try
            {
                saFileLogValues[0].sVal = DateTime.Now.ToLongTimeString() + ":" + DateTime.Now.Millisecond.ToString("000");
                for (int i = 0; i < saFileLogValues.Length; i++)
                    swCsvFileWrite.Write(saFileLogValues[i].sVal + ";");
                swCsvFileWrite.WriteLine();
            }
            catch
            { }
        }

        /// <summary>
        /// Opens the file, writes the date and the column names, and closes it again.
        /// </summary>
        public override void WriteHeader()
        {
            OpenFile(true);
            swCsvFileWrite.WriteLine(DateTime.Today.ToShortDateString());
            for (int i = 0; i < saFileLogValues.Length; i++)
                swCsvFileWrite.Write(saFileLogValues[i].sValName + ";");
            swCsvFileWrite.WriteLine();
            CloseFile();
        }
    }

    /// <summary>
    /// Bootloader constants of Bootloader_LBC: values of the sibling bootloaders (page 1024 bytes,
    /// abort after the third retry, 1000 ms reply timeout).
    /// </summary>
    public static class Constants
    {
        public const ushort FIRST_PAGE_SIZE = 1024;
        public const UInt16 MAX_REPEAT_COUNT = 2;
        public const UInt16 BLD_CMD_TIMEOUT_MS = 1000;
    }

    /// <summary>
    /// Positions in DeviceManager.DevList: the Utility device is always first, devices follow.
    /// </summary>
    public enum deviceList
    {
        DevUtils = 0,
        Device_1 = 1
    }
}
