/*
 * Writes a time-stamped log as semicolon-separated text through the CsvFile base. saFileLogValues
 * defines the columns in order, and eFileLogValueIdx names each position so callers can set sVal
 * by index before each WriteData call. WriteHeader opens the file, writes the current date and the
 * column names, then closes it; WriteData writes one row to the write stream without opening or
 * closing it, stamping the time column first.
 */
using System;


namespace JalraRen.TXP4000_1060G
{
    public class LogFile_TXP4000_1060G : CsvFile
    {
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

        public string[] saLogFileData = null;

        /// <summary>
        /// 22 columns, each starting as "NA", which is what gets written for any value a caller has
        /// not set.
        /// </summary>
        public FileLogValue[] saFileLogValues = {
            new FileLogValue("Time", "NA", false), // Location0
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
            new FileLogValue("PSU ControlWord", "NA", false),
            new FileLogValue("Fan Rpm", "NA", false),
            new FileLogValue("Fan Duty", "NA", false),
            new FileLogValue("V Margin", "NA", false)
        };

        /// <summary>
        /// Members take implicit values in array order, so eVmargin is 21, the last index of
        /// saFileLogValues; a new column must go at the same position in both.
        /// </summary>
        public enum eFileLogValueIdx
        {
            eTime = 0, // Location0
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
        }

        /// <summary>
        /// Leaves saLogFileData null and does not set sFilePath.
        /// </summary>
        public LogFile_TXP4000_1060G()
        {
        }
        public LogFile_TXP4000_1060G(string sPath, string sExtension)
        {
            // One slot per log column, 22 in all.
            saLogFileData = new string[saFileLogValues.Length];
            sFilePath = sPath;
        }
        public override void WriteData()
        {
            // Slot 0 is overwritten on every row with the long time string plus the milliseconds
            // padded to three digits, so 7 ms appends ":007"; any write exception is swallowed and
            // the row is lost without notice.
            try
            {
                //Update time:
                saFileLogValues[0].sVal = System.DateTime.Now.ToLongTimeString() + ":" + System.DateTime.Now.Millisecond.ToString("000");
                // Each value, the last one included, is followed by a separator, the same layout
                // as the header line.
                for (int idxCsvFileLine = 0; idxCsvFileLine < saFileLogValues.Length; idxCsvFileLine++)
                {
                    swCsvFileWrite.Write(saFileLogValues[idxCsvFileLine].sVal + ";");
                }
                  
                swCsvFileWrite.WriteLine();
            }
            catch
            {
            }
        }
        public override void WriteHeader()
        {
                // The header opens and closes the file itself, while WriteData only writes to the
                // current stream.
                OpenFile(true);             

            // Write header
                swCsvFileWrite.WriteLine(DateTime.Today.ToShortDateString());

                for (int idxCsvFileLine = 0; idxCsvFileLine < saFileLogValues.Length; idxCsvFileLine++)
                {
                    swCsvFileWrite.Write(saFileLogValues[idxCsvFileLine].sValName + ";");
                }
                swCsvFileWrite.WriteLine();

            CloseFile();

        }
    }
}
