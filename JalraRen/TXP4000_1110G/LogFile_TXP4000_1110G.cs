/*
 * Writes a semicolon-separated log with 22 columns, one for each entry in saFileLogValues, whose
 * positions are named by eFileLogValueIdx. Callers fill each column's sVal, which starts as "NA";
 * WriteData then stamps the time and appends one row. WriteHeader opens the file, writes the date
 * and the column names, and closes it again. WriteData does no opening of its own and writes to
 * swCsvFileWrite as it stands.
 */
using System;

namespace JalraRen.TXP4000_1110G
{
    public class LogFile_TXP4000_1110G : CsvFile
    {
        //Log File Values
        public string[] saLogFileData;
        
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
            ePSUControlWord,
            eFanRpm,
            eFanDuty,
            eVmargin
        };

        public struct FileLogValue
        {
            public string sValName;     //File log value(Column) title
            public string sVal;        //Every time the data need to be saved on the file, this value will be written in the csv format
            public bool bWriteEnable;   //Defines if the above value need to saved in the file or not.

            public FileLogValue(string _sValName, string _sVal, bool _bWriteEnable)
            {
                sValName = _sValName;
                sVal = _sVal;
                bWriteEnable = _bWriteEnable;
            }
        }

        /// <summary>
        /// This is an array of structs, so a column must be updated by writing through the index,
        /// as in saFileLogValues[i].sVal = x; changing a copy held in a local leaves the array
        /// unchanged. Columns that are never set write "NA" in every row.
        /// </summary>
        public FileLogValue[] saFileLogValues = new[] 
        {
            new FileLogValue("Time", "NA", false),
            new FileLogValue("VinL12 [Vac]", "NA" ,false),
            new FileLogValue("VinL23 [Vac]", "NA" ,false),
            new FileLogValue("VinL31 [Vac]", "NA" ,false),
            new FileLogValue("FreqL12 [Hz]", "NA" ,false),
            new FileLogValue("FreqL23 [Hz]", "NA" ,false),
            new FileLogValue("FreqL31 [Hz]", "NA" ,false),
            new FileLogValue("Tamb [degC]", "NA" ,false),
            new FileLogValue("Vout [V]", "NA" ,false),
            new FileLogValue("Iout [A]", "NA" ,false),
            new FileLogValue("Pout [W]", "NA" ,false),
            new FileLogValue("Vint [V]", "NA" ,false),
            new FileLogValue("Vref [mV]", "NA" ,false),
            new FileLogValue("Tsec [degC]", "NA" ,false),
            new FileLogValue("Status", "NA" ,false),
            new FileLogValue("Error1", "NA" ,false),
            new FileLogValue("Error2", "NA" ,false),
            new FileLogValue("Warning1", "NA" ,false),
            new FileLogValue("PSU ControlWord", "NA" ,false),
            new FileLogValue("Fan Rpm", "NA" ,false),
            new FileLogValue("Fan Duty", "NA" ,false),
            new FileLogValue("V Margin", "NA" ,false)
            
        };

        public LogFile_TXP4000_1110G()
        {

        }

        /// <summary>
        /// Gives saLogFileData one slot for each column; the parameterless constructor leaves it
        /// null and does not set sFilePath.
        /// </summary>
        public LogFile_TXP4000_1110G(string sPath, string sExtension)
        {
            saLogFileData = new string[saFileLogValues.Length];
            sFilePath = sPath;
        }

        public override void WriteData()
        {
            // Any exception while writing is caught here, so a failed write loses that row without
            // any error being reported.
            try
            {
                // Example: at 7 ms past the second, this gives the current culture's long time
                // string followed by ":007", because the format pads milliseconds to three digits.
                saFileLogValues[(int)eFileLogValueIdx.eTime].sVal = DateTime.Now.ToLongTimeString() + ":" + DateTime.Now.Millisecond.ToString("000");
                
                for (int i = 0; i < saFileLogValues.Length; i++)
                {
                    // Every value, the last one included, is followed by a semicolon, just like
                    // the names in the header row.
                    swCsvFileWrite.Write(saFileLogValues[i].sVal + ";");
                }
                swCsvFileWrite.WriteLine();
            }
            catch
            {
                //nothing to do...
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
