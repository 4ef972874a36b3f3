/*
 * Writes a time-stamped measurement log as semicolon-separated text through the CsvFile base.
 * saFileLogValues lists the 16 columns in output order. Callers put readings into each entry's
 * sVal, then call WriteData to append one row. WriteHeader opens the file, writes today's date and
 * the column names, and closes it again. WriteData neither opens nor closes the stream, so the
 * caller must have it open.
 */
using System;

namespace JalraRen.INV_08_12_24
{
    public class LogFile_INV_08_12_24 : CsvFile
    {
        public string[] saLogFileData;
        /// <summary>
        /// Each entry's position matches eFileLogValueIdx and its uiID (0 to 15). Code indexes by
        /// the enum, so reordering one without the other puts values under the wrong heading.
        /// </summary>
        public FileLogValue[] saFileLogValues = new FileLogValue[]
        {  //                    ID    Name in the File     Source value of ObbetixSupervisor       WriteEn
            new FileLogValue(0,"Time", "NA", false), //0
            new FileLogValue(1,"Vout [V]", "NA", false),
            new FileLogValue(2,"Iout [A]", "NA", false),
            new FileLogValue(3,"Vin [V]", "NA",false),
            new FileLogValue(4,"Vmtr","NA",false),
            new FileLogValue(5,"Tamb","NA",false),
            new FileLogValue(6,"Ths","NA",false),
            new FileLogValue(7,"Tmtr","NA",false),
            new FileLogValue(8,"Tint","NA",false),
            new FileLogValue(9,"Vjstc1","NA",false),
            new FileLogValue(10,"Vjstc2","NA",false),
            new FileLogValue(11,"ControlWord","NA",false),
            new FileLogValue(12,"ShutDownWord","NA",false),
            new FileLogValue(13,"Fan Rpm1","NA",false),
            new FileLogValue(14,"Fan Rpm2","NA",false),
            new FileLogValue(15,"ExtendedErrorReg","NA",false),
        };
        public enum eFileLogValueIdx
        {
            eTime,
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
            eExtendedErrorReg,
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

        public LogFile_INV_08_12_24()
        {
        }

        /// <summary>
        /// Sizes saLogFileData to one slot per column (16); the parameterless constructor leaves it
        /// null and sFilePath unset.
        /// </summary>
        public LogFile_INV_08_12_24(string sPath, string sExtension)
        {
            saLogFileData = new String[saFileLogValues.Length];
            sFilePath = sPath;
        }





        public override void WriteData()
        {
            try
            {
                // The Time column is overwritten with the local long time plus milliseconds padded
                // to three digits, so 45 ms becomes ":045". Every value, including the last, is
                // followed by ';', and exceptions are swallowed.
                saFileLogValues[(int)eFileLogValueIdx.eTime].sVal = DateTime.Now.ToLongTimeString() + ":" + DateTime.Now.Millisecond.ToString("000"); ;
                for (int i = 0; i < saFileLogValues.Length; i++)
                {
                    swCsvFileWrite.Write(saFileLogValues[i].sVal + ";");
                }
                swCsvFileWrite.WriteLine();
            }
            catch {};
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
