/*
 * Writes a semicolon-separated measurement log for the pulse load. WriteHeader opens the file,
 * writes a date line and a row of column names, then closes it. Each WriteData call adds one row
 * made of the current sVal of every saFileLogValues entry. Callers set those values by index
 * through eFileLogValueIdx before each write. WriteData only fills the time column itself and
 * writes through swCsvFileWrite without opening it, so the writer has to be open already.
 */
using System;
using System.Windows;

namespace JalraRen.PULSE_LOAD
{
    public class LogFile_PULSE_LOAD : CsvFile
    {
        /// <summary>
        /// One log column: its header text, the value written in the next row, and a write-enable
        /// flag that nothing in this class reads.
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
        }
        /// <summary>
        /// Positions into saFileLogValues; the 17 members match the 17 entries in order, so casting
        /// a member to int selects its column.
        /// </summary>
        public enum eFileLogValueIdx
        {
            eTime,
            eVouto,
            eTone,
            eTtwo,
            eFreq,
            eDuty,
            o1,
            o2,
            o3,
            o4,
            o5,
            o6,
            o7,
            o8,
            o9,
            o10,
            estatus,
        }
        /// <summary>
        /// Every value starts as "NA", and a column keeps its last assigned value until it is
        /// overwritten, so a stale reading is repeated in later rows.
        /// </summary>
        public LogFile_PULSE_LOAD.FileLogValue[] saFileLogValues = new LogFile_PULSE_LOAD.FileLogValue[]
        {
            new LogFile_PULSE_LOAD.FileLogValue("Time","NA",false),
            new LogFile_PULSE_LOAD.FileLogValue("Vout[mV]",        "NA",false),
            new LogFile_PULSE_LOAD.FileLogValue("Temp1[°C]",   "NA",false),
            new LogFile_PULSE_LOAD.FileLogValue("Temp2[°C]", "NA",false),
            new LogFile_PULSE_LOAD.FileLogValue("Freq[Hz]","NA",false),
            new LogFile_PULSE_LOAD.FileLogValue("Duty[%]", "NA",false),
            new LogFile_PULSE_LOAD.FileLogValue("O1","NA",false),
            new LogFile_PULSE_LOAD.FileLogValue("O2","NA",false),
            new LogFile_PULSE_LOAD.FileLogValue("O3","NA",false),
            new LogFile_PULSE_LOAD.FileLogValue("O4","NA",false),
            new LogFile_PULSE_LOAD.FileLogValue("O5","NA",false),
            new LogFile_PULSE_LOAD.FileLogValue("O6","NA",false),
            new LogFile_PULSE_LOAD.FileLogValue("O7","NA",false),
            new LogFile_PULSE_LOAD.FileLogValue("O8","NA",false),
            new LogFile_PULSE_LOAD.FileLogValue("O9","NA",false),
            new LogFile_PULSE_LOAD.FileLogValue("10","NA",false),
             new LogFile_PULSE_LOAD.FileLogValue("Status[]","NA",false)
        };
        public string[] saLogFileData;
        /// <summary>
        /// Leaves saLogFileData null and sFilePath unset; only the path constructor sets them.
        /// </summary>
        public LogFile_PULSE_LOAD()
        {

        }
        /// <summary>
        /// Sizes saLogFileData to one slot per column (17) and stores the path the CsvFile base
        /// opens.
        /// </summary>
        public LogFile_PULSE_LOAD(string sPath, string sExtension)
        {
            saLogFileData = new string[saFileLogValues.Length];
            this.sFilePath = sPath;
        }
        //*******************************************************************************/
        //* Method: WriteData
        //* Description: writes data to a file
        //* Date: 21.03.22
        //* Modification History   : 13Apr22
        //*******************************************************************************/
        public override void WriteData()
        {
            try
            {
                // Stamps each row with the current local time in the current culture's long time
                // format plus zero-padded milliseconds, e.g. "14:03:07" and 45 ms become
                // "14:03:07:045".
                saFileLogValues[(int)LogFile_PULSE_LOAD.eFileLogValueIdx.eTime].sVal = DateTime.Now.ToLongTimeString() + ":" + DateTime.Now.Millisecond.ToString("000");
                for (int j = 0; j < saFileLogValues.Length; j++)
                {
                    // Every value is followed by ";", including the last, so each row ends with a
                    // separator, just like the header row.
                    swCsvFileWrite.Write(saFileLogValues[j].sVal + ";");
                }
                swCsvFileWrite.WriteLine();
            }
            catch
            {

            }
        }
        //*******************************************************************************/
        //* Method: WriteHeader
        //* Description: write file header  to a file
        //* Date: 21.03.22
        //* Modification History   : 13Apr22
        //*******************************************************************************/
        public override void WriteHeader()
        {
            // The header path opens and closes the file itself, unlike WriteData, which expects
            // the writer to be open already.
            this.OpenFile(true);
            // The first line holds only today's date in the current culture's short format; the
            // column names follow on the second line.
            swCsvFileWrite.WriteLine(DateTime.Today.ToShortDateString());
            for (int j = 0; j < (saFileLogValues.Length); j++)
            {
                swCsvFileWrite.Write(saFileLogValues[j].sValName + ";");
            }
            swCsvFileWrite.WriteLine();
            this.CloseFile();
        }
    }
}
