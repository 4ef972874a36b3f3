/*
 * Writes a semicolon-separated log of device readings through the CsvFile base, one timed row per
 * WriteData call. The columns follow saFileLogValues, whose order the eFileLogValueIdx enum
 * mirrors. Callers fill each sVal, and WriteData stamps the time column itself. WriteHeader opens
 * the file, writes today's date and the column names, and closes it again, while WriteData writes
 * to swCsvFileWrite without opening or closing it.
 */
using System;
using System.Windows;

namespace JalraRen.TCP3500_1048G
{
    public class LogFile_TCP3500_1048G : CsvFile
    {
        /// <summary>
        /// These values must stay in step with the entry order of saFileLogValues, because they are
        /// cast to int to index it.
        /// </summary>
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
            ePSUControlWord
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

        public LogFile_TCP3500_1048G()
        {
        }

        public LogFile_TCP3500_1048G(string sPath, string sExtension)
        {
            // Sized to the column count, one string per log column.
            saLogFileData = new string[saFileLogValues.Length];
            sFilePath = sPath;
        }

        public string[] saLogFileData;

        /// <summary>
        /// Every column starts as "NA", so a value the caller has not yet set is logged as NA.
        /// </summary>
        public FileLogValue[] saFileLogValues = new FileLogValue[]
        {
            new FileLogValue("Time", "NA", false),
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
            new FileLogValue("PSU ControlWord", "NA", false)
        };


        public override void WriteData()
        {
            try
            {
                // The time of day plus milliseconds padded to three digits. At 14:05:09 and 7 ms
                // the cell reads 14:05:09:007 in a culture whose long time format is HH:mm:ss.
                saFileLogValues[(int)eFileLogValueIdx.eTime].sVal = System.DateTime.Now.ToLongTimeString() + ":" + (System.DateTime.Now.Millisecond).ToString("000");

                //For at once write
                for (int i = 0; i < saFileLogValues.Length; i++)
                {
                    // Unlike the EEPROM rows, every cell including the last is followed by ';'.
                    // Exceptions are swallowed, so a failed write may leave a partial row without
                    // raising an error.
                    swCsvFileWrite.Write(saFileLogValues[i].sVal + ";");
                }
                swCsvFileWrite.WriteLine();
            }
            catch { }
        }

        public override void WriteHeader()
        {
            OpenFile(true);

            swCsvFileWrite.WriteLine(System.DateTime.Today.ToShortDateString());

            for (int i = 0; i < saFileLogValues.Length; i++)
            {
                swCsvFileWrite.Write(saFileLogValues[i].sValName + ";");
            }
            swCsvFileWrite.WriteLine();

            CloseFile();
        }
    }
}
