using System;

namespace JalraRen.INV_08_12_24
{
    /// <summary>
    /// Writes a timestamped CSV log of live readings, one semicolon-terminated row per WriteData
    /// call. Columns come from saFileLogValues, whose sVal fields are stamped here for time only.
    /// WriteHeader opens the file, writes today's date and the column names, and closes it again.
    /// WriteData neither opens nor closes the stream.
    /// </summary>
    public class LogFile_INV_08_12_24 : CsvFile
    {
        //Data IO routines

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
            eVjstc2 = 10,
            ePSUControlWord = 11,
            ePSUShutDownWord = 12,
            eFanRpm1 = 13,
            eFanRpm2 = 14,
            eExtendedErrorReg = 15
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

        /// <summary>
        /// Fifteen columns, where each array index equals its uiID and the matching
        /// eFileLogValueIdx value. Every entry starts as "NA".
        /// </summary>
        public FileLogValue[] saFileLogValues = new FileLogValue[]
        {
            // Index No. eTime
            new FileLogValue(0, "Time","NA",false),
            // Index No. eVout
            new FileLogValue(1, "Vout [V]","NA",false),
            // Index No. eIout
            new FileLogValue(2,"Iout [A]","NA",false),
            // Index No. eVin
            new FileLogValue(3, "Vin [V]","NA",false),
            // Index No. eVmtr
            new FileLogValue(4, "Vmtr","NA",false),
            // Index No. eTamb
            new FileLogValue(5,"Tamb","NA",false),
            // Index No. eThs
            new FileLogValue(6,"Ths","NA",false),
            // Index No. eTmtr
            new FileLogValue(7,"Tmtr","NA",false),
            // Index No. eTint
            new FileLogValue(8,"Tint","NA",false),
            // Index No. eVjstc1
            new FileLogValue(9,"Vjstc1","NA",false),
            // Index No. eVjstc2
            new FileLogValue(10,"Vjstc2","NA",false),
            // Index No. ePSUControlWord
            new FileLogValue(11,"ControlWord","NA",false),
            // Index No. ePSUShutDownWord
            new FileLogValue(12,"ShutDownWord","NA",false),
            // Index No. eFanRpm1
            new FileLogValue(13,"Fan Rpm1","NA",false),
            // Index No. eFanRpm2
            new FileLogValue(14,"Fan Rpm2","NA",false)
        };

        public string[] saLogFileData;

        public LogFile_INV_08_12_24()
        {
        }

        /// <summary>
        /// Sizes saLogFileData to one slot per column (15) and stores the path. The parameterless
        /// constructor leaves saLogFileData null.
        /// </summary>
        public LogFile_INV_08_12_24(string sPath, string sExtension)
        {
            saLogFileData = new string[saFileLogValues.Length];
            sFilePath = sPath;
        }

        public override void WriteData()
        {
            // Any exception while writing is swallowed, so the row may be left partly written and
            // the caller is not told.
            try
            {
                // The millisecond part is zero-padded to three digits, so 42 ms becomes ":042"
                // after the culture-formatted long time.
                saFileLogValues[(int)eFileLogValueIdx.eTime].sVal = DateTime.Now.ToLongTimeString() + ":" + DateTime.Now.Millisecond.ToString("000");

                for (int i = 0; i < saFileLogValues.Length; i++)
                {
                    // Every value, the last included, is followed by ';', which matches the header
                    // layout.
                    swCsvFileWrite.Write(saFileLogValues[i].sVal + ";");
                }
                swCsvFileWrite.WriteLine();
            }
            catch
            { }
        }


        public override void WriteHeader()
        {
            // The header call handles its own open and close, so it can run before any data rows.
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
