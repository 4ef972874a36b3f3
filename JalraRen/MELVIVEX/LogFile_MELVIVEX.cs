/*
 * Appends timestamped rows of fifteen named values to a semicolon-separated log through the
 * CsvFile base. WriteHeader opens the file, writes today's date and the column names, and closes
 * it again. WriteData then writes one row from the sVal fields of saFileLogValues and stamps the
 * time column itself, so the other fields must already hold the values to log.
 */
using System;
using System.Windows;

using System.ComponentModel;

namespace JalraRen.MELVIVEX
{
    public class LogFile_MELVIVEX : CsvFile
    {
        /// <summary>
        /// Every entry starts as "NA", which is what a row shows for a value never set. uiID
        /// repeats each entry's array index.
        /// </summary>
        public FileLogValue[] saFileLogValues = new FileLogValue[]
        {
            new FileLogValue(00,"Time","NA",false),            
            new FileLogValue(01,"Vout [V]","NA",false),
            new FileLogValue(02,"Iout [A]","NA",false),
            new FileLogValue(03,"Vin [V]","NA",false),
            new FileLogValue(04,"Vmtr","NA",false),
            new FileLogValue(05,"Tamb","NA",false),
            new FileLogValue(06,"Ths","NA",false),
            new FileLogValue(07,"Tmtr","NA",false),
            new FileLogValue(08,"Tint","NA",false),
            new FileLogValue(09,"Vjstc1","NA",false),
            new FileLogValue(10,"Vjstc2","NA",false), 
            new FileLogValue(11,"ControlWord","NA",false),  
            new FileLogValue(12,"ShutDownWord","NA",false), 
            new FileLogValue(13,"Fan Rpm1","NA",false),
            new FileLogValue(14,"Fan Rpm2","NA",false)
        };
        /// <summary>
        /// The members eTime through eFanRpm2 match positions 0 to 14 of saFileLogValues.
        /// </summary>
        public enum eFileLogValueIdx
        {
            eTime = 0,
            eVout = 1,
            eIout = 2,
            eVin = 3,
            eVmtr = 4,
            eTamb = 5,
            eThs = 6,
            eTmtr = 7,
            eTint = 8,
            eVjstc1 = 9,
            eVjstc2 =10,
            ePSUControlWord = 11,
            ePSUShutDownWord = 12,
            eFanRpm1 = 13,
            eFanRpm2 = 14,           
            eExtendedErrorReg = 15
        };
        public struct FileLogValue
        {
            public UInt32 uiID;
            public string sValName;
            public string sVal;
            public bool bWriteEnable;
            public FileLogValue(UInt32 _uiID, string _sValName, string _sVal, bool _bWriteEnable)
            {
                sValName = _sValName;
                sVal = _sVal;
                bWriteEnable = _bWriteEnable;
                uiID = _uiID;
            }
        }

        // Container for all data for a certain item
        public string[] saLogFileData;

        public LogFile_MELVIVEX()
        {
           
        }
        /// <summary>
        /// Only this constructor sizes saLogFileData, with one slot per log column, and sets
        /// sFilePath; the parameterless one sets neither.
        /// </summary>
        public LogFile_MELVIVEX(string sPath, string sExtension)
        {
            saLogFileData = new string[saFileLogValues.Length];
            sFilePath = sPath;
        }
        /// <summary>
        /// Exceptions are swallowed, so a failed write leaves at most a partial row and reports no
        /// error.
        /// </summary>
        public override void WriteData()
        {
            try
            {
                // Update time
                saFileLogValues[0].sVal = DateTime.Now.ToLongTimeString() + ":" + DateTime.Now.Millisecond.ToString("000");         

                // Every value, the last included, is followed by a semicolon. For the time column,
                // a long time string such as 14:05:09 at 7 ms becomes "14:05:09:007".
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
           // Opens and closes the file around the header itself; WriteData does neither.
           OpenFile(true);
           swCsvFileWrite.WriteLine(DateTime.Today.ToShortDateString());
           for (int i = 0; i < saFileLogValues.Length; i++)
           {
               swCsvFileWrite.Write(saFileLogValues[i].sValName+";");
           }
           swCsvFileWrite.WriteLine();
           CloseFile();
         }
    }
}
