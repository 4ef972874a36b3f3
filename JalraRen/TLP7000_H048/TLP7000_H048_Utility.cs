using System;
using System.Linq;
using System.Windows;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Runtime.CompilerServices;
using System.Collections.ObjectModel;

namespace JalraRen.TLP7000_H048
{
    public class Eeprom : INotifyPropertyChanged
    {
        ObservableCollection<EepromData> _EepromContent = new ObservableCollection<EepromData>();

        public event PropertyChangedEventHandler PropertyChanged;

        public ObservableCollection<EepromData> EepromContent
        {
            get => _EepromContent;
            // Raising PropertyChanged lets bindings pick up a replaced collection; item changes
            // are reported by the ObservableCollection itself.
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
                PropertyChanged(this, new PropertyChangedEventArgs(name));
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

    public class EepromFile_TLP7000_H048 : CsvFile
    {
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

        public struct FileEepromValue
        {
            public string sValName;
            public string sVal;
            public bool bWriteEnable;

            public FileEepromValue(string _sValName, string _sVal, bool _bWriteEnable)
            {
                this.sValName = _sValName;
                this.sVal = _sVal;
                this.bWriteEnable = _bWriteEnable;
            }
        }

        /// <summary>
        /// Order must match eFileEepromValueIdx; sVal holds the row WriteData writes next.
        /// </summary>
        public FileEepromValue[] saFileEepromLineValues = new FileEepromValue[] {
            new FileEepromValue("Byte Location", "NA", false),
            new FileEepromValue("Data","",false),
            new FileEepromValue("Data Type","",false),
            new FileEepromValue("Description","",false),
            new FileEepromValue("Content (Interp.)","",false),
            new FileEepromValue("Content (HEX)","",false),
            new FileEepromValue("Content (DEC)","",false),
            
        };

        public string[] saAddress;
        public string[] saValue;
        public ushort uiDataCount;

        public override void ReadData()
        {
            string sLine = null;
            uint i = 0;
            UInt16 uiCommaCount = 0;
            saAddress = new string[256];
            saValue = new string[256];
            //Skip header        
            sLine = swCsvFileRead.ReadLine();
            sLine = swCsvFileRead.ReadLine();
            for (i = 0; i < 256; i++)
            { 
                uiCommaCount = 0;
                sLine = null;
                do
                {   
                    sLine += swCsvFileRead.ReadLine();
                    // Physical lines are joined until the row holds at least six ';' separators
                    // (one fewer than the column count), so a field with line breaks is read back
                    // as one row.
                    uiCommaCount = (UInt16)sLine.Count(x => x == (char)';');                    
                } while(uiCommaCount< (saFileEepromLineValues.Length - 1) && !swCsvFileRead.EndOfStream);
                // The file ended before a whole row, e.g. no rows or a blank last line.
                if (uiCommaCount < (saFileEepromLineValues.Length - 1))
                {
                    break;
                }
                
                    // The address is the text before the first ';' and the value the text after
                    // the last one, i.e. the Content (DEC) column.
                    saAddress[i] = sLine.Substring(0, sLine.IndexOf(";"));
                    saValue[i] = sLine.Substring(sLine.LastIndexOf(";") + 1, (sLine.Length) - (sLine.LastIndexOf(";") + 1));
                    // Set before the checks below, so a row that ends the loop is still counted.
                    uiDataCount = (ushort)(i + 1);
                    // && binds tighter than ||: reading stops after the first row when its address
                    // is not "0", or after any row once the stream is exhausted.
                    if ((i == 0) && (saAddress[0] != "0") || (swCsvFileRead.EndOfStream == true))
                    {
                        break;
                    }

                try
                {
                    // The result is discarded; this only tests that the address parses as
                    // 0..65535.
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
                // Exceptions while writing are swallowed; a failed row leaves no error.
                for (int i = 0; i < saFileEepromLineValues.Length; i++)
                {
                    // No ';' after the last column, so a row has exactly the six separators
                    // ReadData waits for.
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
            {
               
            }
        }

        public override void WriteHeader()
        {
            swCsvFileWrite.WriteLine("EEPROM Table TLP7000_H048");
            for (int i = 0; i < saFileEepromLineValues.Length; i++)
            {
                // Unlike data rows, header names each get a trailing ';'.
                swCsvFileWrite.Write(saFileEepromLineValues[i].sValName + ";");
            }
            swCsvFileWrite.WriteLine();
        }
    }

#if false // repeat of GardeRex_Devices.TLP7000_H048.LogFile_TLP7000_H048 (device library, same members), which is built
    public class LogFile_TLP7000_H048 : CsvFile
    {
        public enum eFileLogValueIdx
        {
            eTime,
            eVout,
            eIout,
            eVin,
            eVmtr,
            eTamb,
            eThs,
            eTmtr,
            eTint,
            eVjstc1,
            eVjstc2,
            ePSUControlWord,
            ePSUShutDownWord,
            eFanRpm1,
            eFanRpm2,
            eExtendedErrorReg
        };

        public struct FileLogValue
        {
            public UInt32 uiID;
            public string sValName;
            public string sVal;
            public bool bWriteEnable;            
            public FileLogValue(UInt32 _uiID, string _sValName, string _sVal, bool _bWriteEnable)
            {
                this.sValName = _sValName;
                this.sVal = _sVal;                
                this.bWriteEnable = _bWriteEnable;
                this.uiID = _uiID;
            }
        }

        /// <summary>
        /// Entries must stay in eFileLogValueIdx order. There is no entry for eExtendedErrorReg, so
        /// that index is outside this array.
        /// </summary>
        public FileLogValue[] saFileLogValues = new FileLogValue[] {
            new FileLogValue((UInt32)eFileLogValueIdx.eTime, "Time", "NA", false),
            new FileLogValue((UInt32)eFileLogValueIdx.eVout, "Vout [V]", "NA", false),
            new FileLogValue((UInt32)eFileLogValueIdx.eIout, "Iout [A]", "NA", false),
            new FileLogValue((UInt32)eFileLogValueIdx.eVin, "Vin [V]", "NA", false),
            new FileLogValue((UInt32)eFileLogValueIdx.eVmtr, "Vmtr", "NA", false),
            new FileLogValue((UInt32)eFileLogValueIdx.eTamb, "Tamb", "NA", false),
            new FileLogValue((UInt32)eFileLogValueIdx.eThs, "Ths", "NA", false),
            new FileLogValue((UInt32)eFileLogValueIdx.eTmtr, "Tmtr", "NA", false),
            new FileLogValue((UInt32)eFileLogValueIdx.eTint, "Tint", "NA", false),
            new FileLogValue((UInt32)eFileLogValueIdx.eVjstc1, "Vjstc1", "NA", false),
            new FileLogValue((UInt32)eFileLogValueIdx.eVjstc2, "Vjstc2", "NA", false),
            new FileLogValue((UInt32)eFileLogValueIdx.ePSUControlWord, "ControlWord", "NA", false),
            new FileLogValue((UInt32)eFileLogValueIdx.ePSUShutDownWord, "ShutDownWord", "NA", false),
            new FileLogValue((UInt32)eFileLogValueIdx.eFanRpm1, "Fan Rpm1", "NA", false),
            new FileLogValue((UInt32)eFileLogValueIdx.eFanRpm2, "Fan Rpm2", "NA", false),
        };

        public string[] saLogFileData;

        public LogFile_TLP7000_H048()
        {

        }

        public LogFile_TLP7000_H048(string sPath, string sExtension)
        {
            // One slot per logged column.
            saLogFileData = new string[saFileLogValues.Length];
            this.sFilePath = sPath;
        }

        public override void WriteData()
        {
            try
            {
                // Indexing by the enum requires saFileLogValues to follow the enum order.
                // Millisecond 7 gives e.g. "14:05:09:007"; the time part follows the current
                // culture.
                saFileLogValues[(uint)eFileLogValueIdx.eTime].sVal = DateTime.Now.ToLongTimeString() + ":" + DateTime.Now.Millisecond.ToString("000");
                for (int i = 0; i < saFileLogValues.Length; i++)
                {
                    // Every log value, the last included, is followed by ';'.
                    swCsvFileWrite.Write(saFileLogValues[i].sVal + ";");
                }
                swCsvFileWrite.WriteLine();
            }
            catch
            {
               
            }
        }

        public override void WriteHeader()
        {
            // The header opens and closes the file itself, while WriteData writes to
            // swCsvFileWrite as found.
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
#endif
}
