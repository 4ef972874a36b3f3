/*
 * Writes a semicolon-separated log of device readings, one row per WriteData call, with a time
 * stamp in the first column. saFileLogValues holds the nineteen columns in eFileLogValueIdx order.
 * Callers put the current values into each entry's sVal before writing, and an entry not yet set
 * writes "NA". WriteHeader opens the file itself, writes today's date and the column names, and
 * closes it again. WriteData writes through the current writer without opening anything.
 */
using System;

namespace JalraRen.TCP3500
{
    public class LogFile_TCP3500 : CsvFile
    {
        public enum eFileLogValueIdx
        {
            eTime = 0,
            eVinL12 = 1,
            eVinL23 = 2,
            eVinL31 = 3,
            eFreqL12 = 4,
            eFreqL23 = 5,
            eFreqL31 = 6,
            eTamb = 7,
            eVout = 8,
            eIout = 9,
            ePout = 10,
            eVint = 11,
            eVref = 12,
            eTsec = 13,
            eStatus = 14,
            eError1 = 15,
            eError2 = 16,
            eWarning1 = 17,
            ePSUControlWord = 18           
        };

        public struct FileLogValue
        {
            public string sValName;
            public string sVal;
            public bool bWriteEnable;

            public FileLogValue(string _sValName, string _sVal, bool _bWriteEnable) {
                sValName = _sValName; sVal = _sVal; bWriteEnable = _bWriteEnable;
            }
        };

        public FileLogValue[] saFileLogValues = new FileLogValue[] 
           {new FileLogValue("Time", "NA", false),      //Time
            new FileLogValue("VinL12 [Vac]", "NA", false),  //Vin  L12 [Vac]
            new FileLogValue("VinL23 [Vac]", "NA", false),  //Vin  L23 [Vac]
            new FileLogValue("VinL31 [Vac]", "NA", false),  //Vin  L31 [Vac]
            new FileLogValue("FreqL12 [Hz]", "NA", false),  //Freq L12 [Hz]
            new FileLogValue("FreqL23 [Hz]", "NA", false),  //Freq L23 [Hz]
            new FileLogValue("FreqL31 [Hz]", "NA", false),  //Freq L31 [Hz]
            new FileLogValue("Tamb [degC]", "NA", false),   //Tamb [degC]
            new FileLogValue("Vout [V]", "NA", false),      //Vout [V]
            new FileLogValue("Iout [A]", "NA", false),      //Iout [A]
            new FileLogValue("Pout [W]", "NA", false),      //Pout [W]
            new FileLogValue("Vint [V]", "NA", false),      //Vint [V]
            new FileLogValue("Vref [mV]", "NA", false),     //Vref [mV]
            new FileLogValue("Tsec [degC]", "NA", false),   //Tsec [degC]
            new FileLogValue("Status", "NA", false),        //Status
            new FileLogValue("Error1", "NA", false),        //Error1
            new FileLogValue("Error2", "NA", false),        //Error2
            new FileLogValue("Warning1", "NA", false),      //Warning1
            new FileLogValue("PSU ControlWord", "NA", false) //PSU Control Word
           };

        public string[] saLogFileData;

        /**********************************************/
        public LogFile_TCP3500()
        {

        }
        /**********************************************/
        public LogFile_TCP3500(string sPath, string sExtension)
        {
            // Sized to the nineteen log columns. The parameterless constructor leaves both this
            // array and the file path unset.
            saLogFileData = new string[saFileLogValues.Length];
            sFilePath = sPath;
        }
        /**********************************************/
        public override void WriteData()
        {
            // Any exception is swallowed, so a failure part way can leave a partial row without a
            // line break, and the caller gets no signal.
            try
            {//Time
                // The time is the long time string, a colon, and the milliseconds padded to three
                // digits. If the time string is "14:03:07" and the millisecond is 45, the field
                // becomes "14:03:07:045".
                saFileLogValues[(int)eFileLogValueIdx.eTime].sVal = DateTime.Now.ToLongTimeString();
                saFileLogValues[(int)eFileLogValueIdx.eTime].sVal += ":";
                saFileLogValues[(int)eFileLogValueIdx.eTime].sVal += DateTime.Now.Millisecond.ToString("000");

                // Every field, the last included, is followed by a semicolon, matching the header
                // layout.
                for (int i = 0; i < saFileLogValues.Length; i++)
                    swCsvFileWrite.Write(saFileLogValues[i].sVal + ";");

                swCsvFileWrite.WriteLine();
            }
            catch
            {
                ;//Some error.
            }
        }
        /**********************************************/
        public override void WriteHeader()
        {
            // The header is written between its own open and close, so the writer is closed when
            // this returns; WriteData needs the writer opened again by its caller.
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
