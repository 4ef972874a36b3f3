/*
 * Holds the display data for a device and its group, and writes the device's values to a
 * semicolon-separated log file. BindingData_TCP4000_H090 carries one unit's sub-address, fourteen
 * named read-back values, five single-word status arrays and its communication state and times.
 * BindingData_TLS_4_90 carries the Isum and Psum read-back values and a base address. Both classes
 * raise PropertyChanged from only some setters, and UpdateAllPropertyChanged refreshes every
 * binding at once. LogFile_TLS_4_90 keeps one text value per log column: WriteHeader writes the
 * date and the column names, and each WriteData call appends one timestamped row of the current
 * values.
 */
using ZennoTec;
using MelroLio;
using System;
using System.Windows;
using static GardeRex_Devices.TLS_4_90.LogFile_TLS_4_90;

namespace GardeRex_Devices.TLS_4_90
{
    /// <summary>
    /// Binding source for one unit, identified by the sub-address passed to the constructor.
    /// </summary>
    public class BindingData_TCP4000_H090: System.ComponentModel.INotifyPropertyChanged
    {
        ReadBackValue[] _ReadBackValuesTCP;

        public ReadBackValue[] ReadBackValuesTCP
        {
            get { return _ReadBackValuesTCP; }
            set { _ReadBackValuesTCP = value; }
        }

        public Protocol_TLS_4_90.eVIComplete VICompleteRead;
        Protocol_TLS_4_90.eComState _ComStateTCP;

        /// <summary>
        /// Each status word sits in a one-element array, so readers and writers use index 0.
        /// Replacing an array through its property raises no PropertyChanged.
        /// </summary>
        ushort[] _StatusWordsPSUStatus = new ushort[1];
        ushort[] _StatusWordsError1 = new ushort[1];
        ushort[] _StatusWordsError2 = new ushort[1];
        ushort[] _StatusWordsWarning = new ushort[1];
        ushort[] _StatusWordsPSUControl = new ushort[1];

        /// <summary>
        /// The address goes through the SubAddrTCP setter, so it raises PropertyChanged, but no
        /// handler can be attached yet.
        /// </summary>
        public BindingData_TCP4000_H090(byte subAdddr)
        {
            SubAddrTCP = subAdddr;

            // This order differs from eFileLogValueIdx. For example, Tamb is index 10 here but log
            // column 7, and Vout is 6 here but column 8, so copying values into the log needs an
            // explicit mapping rather than a shared index.
            ReadBackValuesTCP = new ReadBackValue[]
            {
                new ReadBackValue("Vin L12",0d,0,true,true),
                new ReadBackValue("Vin L23",0d,0,true,true),
                new ReadBackValue("Vin L31",0d,0,true,true),
                new ReadBackValue("Freq L12",0d,0,true,true),
                new ReadBackValue("Freq L23",0d,0,true,true),
                new ReadBackValue("Freq L31",0d,0,true,true),
                new ReadBackValue("Vout",0d,0,true,true),
                new ReadBackValue("Iout",0d,0,true,true),
                new ReadBackValue("Vint",0d,0,true,true),
                new ReadBackValue("Vref",0d,0,true,true),
                new ReadBackValue("Tamb",0d,0,true,true),
                new ReadBackValue("Tsec",0d,0,true,true),
                new ReadBackValue("Pout",0d,0,true,true),
                new ReadBackValue("Pcnt",0d,0,true,true)
            };
        }

        public ushort[] StatusWordsPSUStatus
        {
            get { return _StatusWordsPSUStatus; }
            set { _StatusWordsPSUStatus = value; }
        }

        public ushort[] StatusWordsError1
        {
            get { return _StatusWordsError1; }
            set { _StatusWordsError1 = value; }
        }

        public ushort[] StatusWordsError2
        {
            get { return _StatusWordsError2; }
            set { _StatusWordsError2 = value; }
        }

        public ushort[] StatusWordsWarning
        {
            get { return _StatusWordsWarning; }
            set { _StatusWordsWarning = value; }
        }

        public ushort[] StatusWordsPSUControl
        {
            get { return _StatusWordsPSUControl; }
            set { _StatusWordsPSUControl = value; }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// With no subscriber the event is null and the call does nothing. CallerMemberName fills
        /// in the calling property's name when none is passed.
        /// </summary>
        public void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }

        public Protocol_TLS_4_90.eComState ComStateTCP
        {
            get { return _ComStateTCP; }

            set
            {
                // An event is raised only when the state actually changes, so repeated assignments
                // of the same state raise no further events.
                if (_ComStateTCP != value)
                {
                    _ComStateTCP = value;
                    this.OnPropertyChanged("ComStateTCP");
                }
            }
        }

        /// <summary>
        /// Plain public field: writing it raises no event and updates no string.
        /// </summary>
        public DateTime LastTxComTimeTCP = new DateTime();
        DateTime _LastComTimeTCP = new DateTime();

        public DateTime LastComTimeTCP
        {
            get { return _LastComTimeTCP; }

            // The string uses the current culture's long time pattern. Neither this property nor
            // LastComTimeStringTCP raises PropertyChanged, so bound views see the new text only
            // after UpdateAllPropertyChanged.
            set
            {
                _LastComTimeTCP = value;
                LastComTimeStringTCP = _LastComTimeTCP.ToLongTimeString();
            }
        }

        public string LastComTimeStringTCP { get; set; }

        /// <summary>
        /// By the INotifyPropertyChanged convention, an empty property name tells listeners that
        /// every property may have changed, so all bindings on this object re-read.
        /// </summary>
        public void UpdateAllPropertyChanged()
        {
            string s = string.Empty;
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(s));
            }
        }

        byte _SubAddrTCP;
        public byte SubAddrTCP
        {
            get { return _SubAddrTCP; }

            // Unlike ComStateTCP, this notifies even when the value is unchanged.
            set
            {
                _SubAddrTCP = value;
                this.OnPropertyChanged("SubAddrTCP");
            }
        }
    }

    /// <summary>
    /// Binding source for the group-level values, keyed by an integer base address.
    /// </summary>
    public class BindingData_TLS_4_90 : System.ComponentModel.INotifyPropertyChanged
    {
        ReadBackValue[] _ReadBackValuesTLS;

        public ReadBackValue[] ReadBackValuesTLS
        {
            get { return _ReadBackValuesTLS; }
            set { _ReadBackValuesTLS = value; }
        }

        int _BaseAddrTLS;
        public int IsumCnt, PsumCnt;

        public BindingData_TLS_4_90()
        {
            ReadBackValuesTLS = new ReadBackValue[]
            {
                new ReadBackValue("Isum",0d,0,true,true),
                new ReadBackValue("Psum",0d,0,true,true)
            };                
        }

        public int BaseAddrTLS
        {
            get { return _BaseAddrTLS; }
            // Notifies on every assignment, including one with an unchanged value.
            set
            {
                _BaseAddrTLS = value;
                this.OnPropertyChanged("BaseAddrTLS");
            }
        }

        Protocol_TLS_4_90.eComState _ComStateTLS;

        public Protocol_TLS_4_90.eComState ComStateTLS
        {
            get { return _ComStateTLS; }

            set
            {
                // Same change-only rule as ComStateTCP.
                if (_ComStateTLS != value)
                {
                    _ComStateTLS = value;
                    this.OnPropertyChanged("ComStateTLS");
                }
            }
        }

        DateTime _LastComTimeTLS = new DateTime();

        public DateTime LastComTimeTLS
        {
            get { return _LastComTimeTLS; }

            // As with LastComTimeTCP, the string is refreshed but no event is raised until
            // UpdateAllPropertyChanged.
            set
            {
                _LastComTimeTLS = value;
                LastComTimeStringTLS = _LastComTimeTLS.ToLongTimeString();
            }
        }

        public string LastComTimeStringTLS { get; set; }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Empty name signals that all properties changed.
        /// </summary>
        public void UpdateAllPropertyChanged()
        {
            string s = string.Empty;
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(s));
            }
        }
    }

    /// <summary>
    /// CSV log with one fixed column per entry of saFileLogValues. The file handling comes from
    /// CsvFile.
    /// </summary>
    public class LogFile_TLS_4_90 : CsvFile
    {
        /// <summary>
        /// Each member's value equals the entry's position in saFileLogValues and its uiID (eTime =
        /// 0 through ePSUControlWord = 18). Adding or moving a column means keeping both lists in
        /// step.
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
        }

        /// <summary>
        /// Sized only by the two-argument constructor. After the parameterless constructor it stays
        /// null.
        /// </summary>
        public string[] saLogFileData;

        public struct FileLogValue
        {
            public uint uiID;
            public string sValName;
            public string sVal;
            public bool bWriteEnable;
            public FileLogValue(uint _uiID, string _sValName, string _sVal, bool _bWriteEnable)
            {
                sValName = _sValName;
                sVal = _sVal;
                bWriteEnable = _bWriteEnable;
                uiID = _uiID;
            }
        }

        /// <summary>
        /// Every value starts as "NA", so any column not yet filled is written as NA in each row.
        /// </summary>
        public FileLogValue[] saFileLogValues = new FileLogValue[]
        {
            new FileLogValue(0u,"Time","NA",false),                        
            new FileLogValue(1u,"VinL12 [Vac]","NA",false),
            new FileLogValue(2u,"VinL23 [Vac]","NA",false),
            new FileLogValue(3u,"VinL31 [Vac]","NA",false),
            new FileLogValue(4u,"FreqL12 [Hz]","NA",false),        
            new FileLogValue(5u,"FreqL23 [Hz]","NA",false),   
            new FileLogValue(6u,"FreqL31 [Hz]","NA",false),   
            new FileLogValue(7u,"Tamb [degC]","NA",false),                               
            new FileLogValue(8u,"Vout [V]","NA",false),        
            new FileLogValue(9u,"Iout [A]","NA",false), 
            new FileLogValue(10u,"Pout [W]","NA",false),
            new FileLogValue(11u,"Vint [V]","NA",false),
            new FileLogValue(12u,"Vref [mV]","NA",false),    
            new FileLogValue(13u,"Tsec [degC]","NA",false),                  
            new FileLogValue(14u,"Status","NA",false),
            new FileLogValue(15u,"Error1","NA",false),
            new FileLogValue(16u,"Error2","NA",false),
            new FileLogValue(17u,"Warning1","NA",false),
            new FileLogValue(18u,"PSU ControlWord","NA",false)
        };

        public LogFile_TLS_4_90() {}

        //constructor
        public LogFile_TLS_4_90(string sPath, string sExtension)
        {
            // One slot per log column, 19 in all.
            saLogFileData = new string[saFileLogValues.Length];
            this.sFilePath = sPath;
        }

        public override void WriteData()
        {
            // Any exception while writing is caught and discarded, so a failed write drops that
            // row without reaching the caller.
            try
            {
                // Column 0 gets the wall-clock time plus zero-padded milliseconds. With an
                // HH:mm:ss long-time pattern at 14:03:07 and 42 ms, this gives "14:03:07:042".
                saFileLogValues[0].sVal = DateTime.Now.ToLongTimeString() 
                                          + ":" + DateTime.Now.Millisecond.ToString("000");
                // All entries are written in array order, each followed by ';', so every row also
                // ends with a trailing semicolon.
                for (int i = 0; i < saFileLogValues.Length; i++)
                {
                    swCsvFileWrite.Write(saFileLogValues[i].sVal + ";");
                }
                swCsvFileWrite.WriteLine();
            }
            catch (Exception)
            {
            }
        }

        public override void WriteHeader()
        {
            // Unlike WriteData, this opens and closes the file itself. It writes a line with
            // today's short date, then a line of column names, e.g. "Time;VinL12 [Vac];...;PSU
            // ControlWord;".
            this.OpenFile(true);
            swCsvFileWrite.WriteLine(DateTime.Today.ToShortDateString());            
            for (int i = 0; i < saFileLogValues.Length; i++)
            {
                swCsvFileWrite.Write(saFileLogValues[i].sValName + ";");
            }
            swCsvFileWrite.WriteLine();
            this.CloseFile();
        }
    }
}
