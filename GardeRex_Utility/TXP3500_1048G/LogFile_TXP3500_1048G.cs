/*
 * Writes a semicolon-separated live log of unit readings, one row per WriteData call.
 * saFileLogValues is the column table. WriteHeader opens the file, writes today's date and the
 * column names, then closes it again. WriteData stamps the Time column and writes every column's
 * current sVal. Callers fill sVal entries by eFileLogValueIdx before each WriteData, and
 * swCsvFileWrite must already be open then, because WriteData does not open the file itself.
 */
using System;
using System.Windows.Controls;

namespace JalraRen.TXP3500_1048G
{
    public class LogFile_TXP3500_1048G : CsvFile
    {
        public string[] saLogFileData;
        public LogFile_TXP3500_1048G()
        {
        }

        public LogFile_TXP3500_1048G(string sPath, string sExtension)
        {
            // Sized to the column count. The parameterless constructor leaves both this array and
            // sFilePath unset.
            saLogFileData = new string[saFileLogValues.Length];
            sFilePath = sPath;
        }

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
        /// Each entry starts as "NA", so a column that is never filled is logged as NA.
        /// </summary>
        public FileLogValue[] saFileLogValues =
        {
            new FileLogValue("Time", "NA", false), //eTime
            new FileLogValue("VinL12 [Vac]","NA", false), //eVinL12
            new FileLogValue("VinL23 [Vac]","NA", false), //eVinL23
            new FileLogValue("VinL31 [Vac]","NA", false), //eVinL31
            new FileLogValue("FreqL12 [Hz]","NA", false), //eFreqL12
            new FileLogValue("FreqL23 [Hz]","NA", false), //eFreqL23
            new FileLogValue("FreqL31 [Hz]","NA", false), //eFreqL31
            new FileLogValue("Tamb [degC]","NA", false), //eTamb
            new FileLogValue("Vout [V]", "NA", false), //eVout
            new FileLogValue("Iout [A]", "NA", false), //eIout
            new FileLogValue("Pout [W]", "NA", false), //ePout
            new FileLogValue("Vint [V]", "NA", false), //eVint
            new FileLogValue("Vref [mV]", "NA", false), //eVref
            new FileLogValue("Tsec [degC]","NA", false), //eTsec
            new FileLogValue("Status", "NA", false), //eStatus
            new FileLogValue("Error1", "NA", false), //eError1
            new FileLogValue("Error2", "NA", false), //eError2
            new FileLogValue("Warning1", "NA", false), //eWarning1
            new FileLogValue("PSU ControlWord", "NA", false), //ePSUControlWord
            new FileLogValue("Fan Rpm", "NA", false), //eFanRpm
            new FileLogValue("Fan Duty", "NA", false), //eFanDuty
            new FileLogValue("V Margin", "NA", false) //eVmargin
        };

        /// <summary>
        /// Positions must match saFileLogValues one-to-one, with 22 entries each. Inserting a
        /// column means changing both lists at the same index.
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
            ePSUControlWord,
            eFanRpm,
            eFanDuty,
            eVmargin
        };
    
        public override void WriteData()
        {
            try
            {
                // The time is the long time string plus the milliseconds padded to three digits;
                // for example, 7 ms appends ":007". DateTime.Now is read twice, so the two parts
                // come from separate clock reads.
                saFileLogValues[(int)eFileLogValueIdx.eTime].sVal = DateTime.Now.ToLongTimeString() + ":" + DateTime.Now.Millisecond.ToString("000");
                for (int i = 0; i < saFileLogValues.Length; i++)
                {
                    // Every column, including the last, ends with a semicolon, matching the header
                    // line. Errors while writing are swallowed by the catch below.
                    swCsvFileWrite.Write(saFileLogValues[i].sVal + ";");
                }
                swCsvFileWrite.WriteLine();
            }
            catch{ }
        }

        public override void WriteHeader()
        {
            OpenFile(true);
            // The date line comes before the column names, so each log starts with two header
            // lines.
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
