/*
 * Writes one log line per call, holding a time stamp and 21 measured or status values, with ';'
 * after each column. Callers fill sVal of the entries in saFileLogValues, indexed by
 * eFileLogValueIdx, and WriteData then writes every entry in array order through the writer of the
 * CsvFile base. WriteHeader opens the file itself, writes the date and the column names, and
 * closes it again, while WriteData writes to swCsvFileWrite as it stands.
 */
namespace JalraRen.TestDev
{
    using System;
    using System.IO;
    using System.Windows.Forms;
    using System.Windows;

    public class LogFile_TestDev : CsvFile
    {
        // File Log inits
        public LogFile_TestDev()
        {
        }

        /// <summary>
        /// Sizes saLogFileData to one slot per log column, 22 here, and stores the path for the
        /// base class.
        /// </summary>
        public LogFile_TestDev(string sPath, string sExtension)
        {
            saLogFileData = new string[saFileLogValues.Length];

            sFilePath = sPath;

        }

        public string[] saLogFileData;

        /// <summary>
        /// Each column starts with sVal "NA", so a column never filled in is logged as NA; the
        /// array order is the column order in the file.
        /// </summary>
        public FileLogValue[] saFileLogValues =
      {
            new FileLogValue("Time","NA",false),
            new FileLogValue("VinL12 [Vac]","NA",false),
            new FileLogValue("VinL23 [Vac]","NA",false),
            new FileLogValue("VinL31 [Vac]","NA",false),
            new FileLogValue("FreqL12 [Hz]","NA",false),
            new FileLogValue("FreqL23 [Hz]","NA",false),
            new FileLogValue("FreqL31 [Hz]","NA",false),
            new FileLogValue("Tamb [degC]","NA",false),
            new FileLogValue("Vout [V]","NA",false),
            new FileLogValue("Iout [A]","NA",false),
            new FileLogValue("Pout [W]","NA",false),
            new FileLogValue("Vint [V]","NA", false),
            new FileLogValue("Vref [mV]","NA", false),
            new FileLogValue("Tsec [degC]","NA", false),
            new FileLogValue("Status","NA", false),
            new FileLogValue("Error1","NA", false),
            new FileLogValue("Error2","NA", false),
            new FileLogValue("Warning1","NA", false),
            new FileLogValue("PSU ControlWord","NA", false),
            new FileLogValue("Fan Rpm","NA", false),
            new FileLogValue("Fan Duty","NA", false),
            new FileLogValue("V Margin","NA",false)
        };
        public struct FileLogValue
        {
            public string sValName;
            public string sVal;
            public bool bWriteEnable; //Data that is relevent to be written to file
            public FileLogValue(string _sValName, string _sVal, bool _bWriteEnable)
            {
                sValName = _sValName;
                sVal = _sVal;
                bWriteEnable = _bWriteEnable;
            }
        }

        /// <summary>
        /// Values must stay in the same order as saFileLogValues, since each one is used as an
        /// index into it; a new column has to be added to both at the same position.
        /// </summary>
        public enum eFileLogValueIdx : int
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
        }
        /// <summary>
        /// The time is refreshed on every call; for example, a long time of 14:05:09 at 7 ms gives
        /// 14:05:09:007, in the current culture's format. Every column, the last one included, is
        /// followed by ';', matching the header line. Any exception, for example one from a writer
        /// that is not open, is caught, and the rest of the line is skipped without notice.
        /// </summary>
        public override void WriteData()
        {
            try
            {
                //Update time
                saFileLogValues[(int)eFileLogValueIdx.eTime].sVal = System.DateTime.Now.ToLongTimeString() +
                    ":" + System.DateTime.Now.Millisecond.ToString("000");

                for (int i = 0; i < saFileLogValues.Length; i++)
                {
                    swCsvFileWrite.Write(saFileLogValues[i].sVal + ";");
                }
                //Write line terminator
                swCsvFileWrite.WriteLine();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Unlike WriteData, this opens and closes the file itself around the header; the date line
        /// uses the current culture's short date format.
        /// </summary>
        public override void WriteHeader()
        {
            //Open File
            OpenFile(true);
            //Write header File
            swCsvFileWrite.WriteLine(DateTime.Today.ToShortDateString());
            for ( int i = 0; i < saFileLogValues.Length; i++)
            {
                swCsvFileWrite.Write(saFileLogValues[i].sValName + ";");
            }
            //Write line terminator
            swCsvFileWrite.WriteLine();
            //Close File
            CloseFile();
        }

    }
}
