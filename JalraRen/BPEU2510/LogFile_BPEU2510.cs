/*
 * Writes a semicolon-separated measurement log. WriteHeader opens the file, writes today's date
 * and one name per column, and closes the file again. WriteData stamps the current time into
 * column 0 and writes each entry's sVal as one row on swCsvFileWrite, which it does not open
 * itself. Callers set the other sVal fields by eFileLogValueIdx before each WriteData.
 */
using System;

namespace JalraRen.BPEU2510
{
    public class LogFile_BPEU2510 : CsvFile
    {
        public string[] saLogFileData;
        
        /// <summary>
        /// Each value equals the index of its column in saFileLogValues and that entry's uiID, from
        /// eTime at 0 to eExtendedErrorReg at 15.
        /// </summary>
        public enum eFileLogValueIdx : int
        {
            eTime = 0,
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
        }

        // Current values stored in a file          
        public FileLogValue[] saFileLogValues = 
        {     
            new FileLogValue(0, "Time", "NA", false),
            new FileLogValue(1, "Vout [V]", "NA", false),                     
            new FileLogValue(2 ,"Iout [A]", "NA", false),
            new FileLogValue(3, "Vin [V]", "NA", false), 
            new FileLogValue(4, "Vmtr", "NA", false),
            new FileLogValue(5, "Tamb", "NA", false),
            new FileLogValue(6, "Ths", "NA", false),
            new FileLogValue(7, "Tmtr", "NA", false),
            new FileLogValue(8, "Tint", "NA", false),
            new FileLogValue(9, "Vjstc1", "NA", false),
            new FileLogValue(10, "Vjstc2", "NA", false),
            new FileLogValue(11, "ControlWord", "NA", false),
            new FileLogValue(12, "ShutDownWord", "NA", false),
            new FileLogValue(13, "Fan Rpm1", "NA", false),
            new FileLogValue(14, "Fan Rpm2", "NA", false),
            new FileLogValue(15, "ExtendedErrorReg", "NA", false),
        };
     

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


        public LogFile_BPEU2510()
        {
            
        }


        public LogFile_BPEU2510(string sPath, string sExtension)
        {
            // Only this constructor allocates saLogFileData, one slot per column (16); the
            // parameterless one leaves it null.
            saLogFileData = new string[saFileLogValues.Length];
            sFilePath = sPath;
        }


        public override void WriteData()
        {
            // Exceptions from the writer are caught and dropped, so a failed write can leave a
            // partial row and the caller is not told.
            try
            {
                // With a culture whose long time format is HH:mm:ss, a time of 14:03:07 and 45 ms
                // gives "14:03:07:045".
                saFileLogValues[(byte)eFileLogValueIdx.eTime].sVal = DateTime.Now.ToLongTimeString() + ":" + DateTime.Now.Millisecond.ToString("000"); 

                for (int i = 0; i < saFileLogValues.Length; i++)
                {
                         // Every value, the last one included, is followed by a semicolon, which
                         // matches the header line, where each name is written the same way.
                         swCsvFileWrite.Write(saFileLogValues[i].sVal + ";"  ) ;   
                }             
                swCsvFileWrite.WriteLine();
            }
            catch
            {
                
            }
            
        }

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
