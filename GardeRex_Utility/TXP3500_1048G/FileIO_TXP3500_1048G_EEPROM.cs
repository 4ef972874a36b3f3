/*
 * Reads and writes the EEPROM table as semicolon-separated text and holds table rows for display.
 * EepromFile_TXP3500_1048G builds on CsvFile. WriteHeader emits a title line and a column-name
 * line, and WriteData emits one row from the sVal fields of saFileEepromLineValues. ReadData skips
 * the two header lines, then collects each row's first field as an address and its last field as a
 * value. Eeprom and EepromData carry rows to a bound view.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.ComponentModel;

namespace JalraRen.TXP3500_1048G
{
    public class EepromFile_TXP3500_1048G : CsvFile
    {
        /// <summary>
        /// ReadData allocates 256 slots for each array. Entries past uiDataCount stay null.
        /// </summary>
        public string[] saAddress;
        public string[] saValue;
        public UInt16 uiDataCount;
        public override void ReadData()
        {
            string sLine = null;

            saAddress = new string[256];
            saValue = new string[256];

            // These two reads discard the title line and the column-name line that WriteHeader
            // writes.
            sLine = swCsvFileRead.ReadLine();
            sLine = swCsvFileRead.ReadLine();

            for (int i = 0; i < 256 && !swCsvFileRead.EndOfStream; i++)
            {
                UInt16 uiSemicolonCount = 0;
                sLine = null;
                // A record may span several physical lines. Parts are joined without a separator
                // until they contain at least one semicolon fewer than there are columns, which is
                // 6 for the seven columns. If the stream ends first, ReadLine returns null and the
                // loop stops.
                do {
                    string sPart = swCsvFileRead.ReadLine();
                    if (sPart == null) break;
                    sLine += sPart;
                    uiSemicolonCount += (UInt16)sPart.Count(x => x == ';');
                }
                while (uiSemicolonCount < saFileEepromLineValues.Length-1);
                // An incomplete final record is dropped and reading ends.
                if (uiSemicolonCount < saFileEepromLineValues.Length-1) break;

                // The address is the text before the first semicolon, and the value is the text
                // after the last one, which is the Content (DEC) column. For example,
                // "5;x;u8;d;A;0x41;65" gives address "5" and value "65".
                saAddress[i] = sLine.Substring(0, sLine.IndexOf(";"));
                saValue[i] = sLine.Substring(sLine.LastIndexOf(";")+1, sLine.Length - sLine.LastIndexOf(";") - 1);

                // The count is set before the checks below, so the record that ends the loop is
                // still included in uiDataCount.
                uiDataCount = (UInt16)(i+1);

                // A table whose first address is not "0" is read only up to that one record.
                if (i == 0 && (saAddress[0]!="0")) break;
                if (swCsvFileRead.EndOfStream) break;

                try
                {
                    // Parsed only as a check. An address that is not a whole number in 0..65535
                    // throws and ends reading, although that record stays stored and counted.
                    System.Convert.ToUInt16(saAddress[i]);
                }
                catch
                {
                    break;
                }
            }
            base.ReadData();    
        }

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
        /// The column order here defines both the header and every written row. eFileEepromValueIdx
        /// indexes into this array, so the two must change together.
        /// </summary>
        public FileEepromValue[] saFileEepromLineValues =  new FileEepromValue[]{
                new FileEepromValue("Byte Location", "NA",  false),
                new FileEepromValue("Data", "", false),
                new FileEepromValue("Data Type", "", false),
                new FileEepromValue("Description", "", false),
                new FileEepromValue("Content (Interp.)", "", false),
                new FileEepromValue("Content (HEX)", "", false),
                new FileEepromValue("Content (DEC)", "", false)
        };

        public enum eFileEepromValueIdx { eByteLoc, eData, eDataType, eDescription, eContentInterp, eContentHex, eContentDec };

        /// <summary>
        /// Values are joined with semicolons with no trailing separator, then a line break is
        /// written. Any exception while writing is swallowed, so a failed row leaves no trace.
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
            catch { }
        }
        public override void WriteHeader()
        {
            swCsvFileWrite.WriteLine("EEPROM Table TXP3500_1048G");
            for (int i = 0; i < saFileEepromLineValues.Length; i++)
            {
                // Every column name, the last one included, gets a trailing semicolon, unlike data
                // rows. ReadData discards this line, so the extra separator never reaches its
                // semicolon counting.
                swCsvFileWrite.Write(saFileEepromLineValues[i].sValName + ";");
            }
            swCsvFileWrite.WriteLine();
        }
    }

    public class Eeprom : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Replacing EepromContent raises PropertyChanged. Adding or removing rows is reported by
        /// the ObservableCollection itself.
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
                PropertyChanged(this, new PropertyChangedEventArgs(name));
        }
    }

    /// <summary>
    /// Plain auto-properties without change notification, so editing an existing row does not by
    /// itself update a bound view.
    /// </summary>
    public class EepromData
    {
        public String sAddress { get; set; }
        public String sValDec { get; set; }
        public String sValHex { get; set; }
        public String sValAscii { get; set; }
    }
}
