/*
 * Models EEPROM content for data binding, and writes and reads EEPROM tables as
 * semicolon-separated text. Eeprom holds a collection of EepromData rows and raises
 * PropertyChanged when the whole collection is replaced. EepromFile_TCP3500_24S590 uses CsvFile's
 * reader and writer streams. WriteHeader emits a title line and a column-name line, and WriteData
 * emits one row of the current column values. ReadData skips those two lines, then collects
 * address and last-column value pairs into parallel arrays.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO.Ports;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.DataVisualization.Charting;
using System.Windows.Documents;
using System.Windows.Resources;
using System.Windows.Media.Animation;
using System.Xml;
using Microsoft.VisualBasic;
using System.ComponentModel.Design;

namespace JalraRen.TCP3500_24S590
{
    #region Eeprom

    public class Eeprom : INotifyPropertyChanged
    {
        #region Fields

        private ObservableCollection<EepromData> _EepromContent = new ObservableCollection<EepromData>();
        #endregion

        // Create the OnPropertyChanged method to raise the event
        protected void OnPropertyChanged(string name)
        {
            // The handler is copied to a local first, so a subscriber removed between the null
            // check and the call cannot cause a null invocation.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;

        public ObservableCollection<EepromData> EepromContent
        {
            get { return _EepromContent; }
            // Only replacing the collection is reported here; adding or removing rows in the
            // existing collection is reported by ObservableCollection's own events.
            set
            {
                _EepromContent = value;
                OnPropertyChanged("EepromContent");
            }
        }
    }

    #endregion

    public class EepromData
    {
        public string sAddress { get; set; }
        public string sValDec { get; set; }
        public string sValHex { get; set; }
        public string sValAscii { get; set; }
    }

    public class EepromFile_TCP3500_24S590 : CsvFile
    {
        #region Aditional variables

        public enum eFileEepromValueIdx
        {
            eByteLoc = (0),
            eData = (1),
            eDataType = (2),
            eDescription = (3),
            eContentInterp = (4),
            eContentHex = (5),
            eContentDec = (6)
        }

        /// <summary>
        /// sValName feeds WriteHeader and sVal feeds WriteData. Seven columns mean a complete
        /// record holds six semicolons, which is ReadData's completeness test.
        /// </summary>
        public FileEepromValue[] saFileEepromLineValues =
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
        /// ReadData fills up to 256 entries, and saAddress[i] and saValue[i] come from the same
        /// record. uiDataCount gives how many leading slots are set; later slots stay null because
        /// the arrays are recreated on each read.
        /// </summary>
        public string[] saAddress;
        public string[] saValue;
        public ushort uiDataCount;
        #endregion

        #region Struct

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

        #endregion

        #region -- Xml file functions --

        #region ReadData

        public override void ReadData()
        {
            string sRead = null;

            saAddress = new string[256];
            saValue = new string[256];

            // skip the two header lines of the file
            sRead = swCsvFileRead.ReadLine();
            sRead = swCsvFileRead.ReadLine();

            // The two skipped lines correspond to the title and column-name lines that WriteHeader
            // produces.
            for (int x = 0; x < 256; x++)
            {
                ushort lastigen = 0;
                sRead = null;
                // A record may span several physical lines, which are appended without a separator
                // until six semicolons are present. For example, "5;1" followed by ";a;b;c;d;7"
                // joins to "5;1;a;b;c;d;7", giving address "5" and value "7".
                do
                {
                    // read sequence
                    sRead += swCsvFileRead.ReadLine();
                    // calculate number of occurances of ";"
                    lastigen = (ushort)sRead.Count(f => f == ';');
                } while (lastigen < saFileEepromLineValues.Length - 1 && !swCsvFileRead.EndOfStream);    // read until number of occurances is equal with expected
                // an incomplete record at the end of the file ends reading
                if (lastigen < saFileEepromLineValues.Length - 1)
                    break;
                // get address
                saAddress[x] = sRead.Substring(0, sRead.IndexOf(";"));
                // get value
                saValue[x] = sRead.Substring(sRead.LastIndexOf(";") + 1, (sRead.Length - sRead.LastIndexOf(";") - 1));
                // increment data counter
                uiDataCount = (ushort)(x + 1);
                // Reading stops after this record if the first address is not "0" or the file has
                // ended. The record is already stored and counted at that point.
                if ((x == 0 && saAddress[0] != "0") || swCsvFileRead.EndOfStream)
                    break;
                else
                {
                    // try parse
                    try
                    {
                        // A record whose address is not a UInt16 number ends reading, but it is
                        // still counted because uiDataCount was updated first.
                        ushort numVal = Convert.ToUInt16(saAddress[x]);
                    }
                    catch
                    {
                        // end of read data
                        break;
                    }
                }

            }

            base.ReadData();

        }

        #endregion

        #region WriteData

        public override void WriteData()
        {
            // Any write error is discarded, so a failed row leaves whatever part of it was already
            // written.
            try
            {
                // Values are joined by ';' with none after the last, which gives the six
                // separators that ReadData expects per record.
                for (int lp0 = 0; lp0 < saFileEepromLineValues.Length; lp0++)
                {
                    if (lp0 < saFileEepromLineValues.Length - 1)
                    {
                        swCsvFileWrite.Write(saFileEepromLineValues[lp0].sVal + ";");
                    }
                    else
                    {
                        swCsvFileWrite.Write(saFileEepromLineValues[lp0].sVal);
                    }
                }
                // add line
                swCsvFileWrite.WriteLine("");
            }
            catch { }
        }

        #endregion

        #region WriteHeader

        public override void WriteHeader()
        {
            // add description
            swCsvFileWrite.WriteLine("EEPROM Table TCP3500_24S590");

            // add names of parameters
            for (int lp0 = 0; lp0 < saFileEepromLineValues.Length; lp0++)
            {
                // Every name is followed by ';', including the last one.
                swCsvFileWrite.Write(saFileEepromLineValues[lp0].sValName + ";");
            }
            // add line to end of line
            swCsvFileWrite.WriteLine("");
        }

        #endregion
        #endregion
    }

    public class LogFile_TCP3500_24S590 : CsvFile
    {
        #region LogFile

        public LogFile_TCP3500_24S590()
        { }

        public LogFile_TCP3500_24S590(string sPath, string sExtension)
        {
            this.sFilePath = sPath;
        }
        #endregion
    }
}
