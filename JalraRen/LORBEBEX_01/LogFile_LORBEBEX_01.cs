/*
 * Keeps one row of named log values as strings and writes them as semicolon-separated CSV lines
 * through the writer and file helpers inherited from CsvFile. Each column's position in
 * saFileLogValues is the integer value of its eFileLogValueIdx member, and eLogHeader gives other
 * names for the same positions. WriteHeader opens the file, writes the date line and the column
 * names, then closes the file again. WriteData only writes to swCsvFileWrite, so the file must be
 * opened again between a WriteHeader call and any WriteData calls.
 */
using System;

namespace JalraRen.LORBEBEX_01
{
    public class LogFile_LORBEBEX_01 : CsvFile
    {

        /// <summary>
        /// Holds one string per column. The two-argument constructor creates it with every element
        /// null, and the parameterless constructor leaves the array itself null.
        /// </summary>
        public string[] saLogFileData ;



        public LogFile_LORBEBEX_01()
        {

        }
        public LogFile_LORBEBEX_01(string sPath, string sExtension)
        {
            // The saFileLogValues initializer runs before this constructor body, so Length is
            // already the full column count (36) here.
            saLogFileData = new string[saFileLogValues.Length]; //strings initialized with null

            sFilePath = sPath;


        }
        /// <summary>
        /// Adds one CSV row by stamping the current time into column 0 and then writing every value
        /// in table order. Every exception is caught and dropped, so a write to a closed writer
        /// loses the row silently, and part of a row may already have been written.
        /// </summary>
        public override void WriteData()
        {
            try
            {
                // The array holds structs, so indexing it gives the element itself and this
                // assignment changes the stored value. For example, with an HH:mm:ss long-time
                // pattern, 45 ms past 14:03:07 gives "14:03:07:045". The long-time part follows
                // the current culture.
                saFileLogValues[(uint)eFileLogValueIdx.eTime].sVal = DateTime.Now.ToLongTimeString() + ":" + System.DateTime.Now.Millisecond.ToString("000");
                for (int i = 0; i < saFileLogValues.Length; i++)
                {
                    // Every field, the last one included, is followed by ';'. Header and data rows
                    // therefore have the same number of separators, and each row ends with a
                    // trailing ';'.
                    swCsvFileWrite.Write(saFileLogValues[i].sVal + ";");
                }
                swCsvFileWrite.WriteLine();
            }
            catch { }
        }
        public override void WriteHeader()
        {
            // Opens the file with the argument true, and only for the header. CloseFile below
            // closes it again before this method returns.
            OpenFile(true);

            // The first line is the bare date in the current culture's short format. The
            // column-name line comes second.
            swCsvFileWrite.WriteLine(DateTime.Today.ToShortDateString());
            for (int i = 0; i < saFileLogValues.Length; i++)
            {
                // The names are written with their unit suffixes, such as "Vout_1 [V]". Columns
                // with no value set yet appear as "NA" in data rows.
                swCsvFileWrite.Write(saFileLogValues[i].sValName + ";");
            }
            swCsvFileWrite.WriteLine();
            CloseFile();

        }
    
        /// <summary>
        /// Describes one log column, made up of its ID, its header text, its current value as text,
        /// and a flag.
        /// </summary>
        public struct FileLogValue
        {
            public FileLogValue(UInt32 _uiID, String _sValName, String _sVal, bool _bWriteEnable)
            {
                sValName = _sValName;
                sVal = _sVal;
                bWriteEnable = _bWriteEnable;
                uiID = _uiID;
            }
            public UInt32 uiID;
            public string sValName;
            public string sVal;
            public bool bWriteEnable;
        }

        /// <summary>
        /// Each member's integer value is the index of its column in saFileLogValues. The enum and
        /// the table must keep the same order and length, which is 36 entries.
        /// </summary>
        public enum eFileLogValueIdx
        {
            eTime = 0,
            eVin12_1,
            eVin23_1,
            eVin31_1,
            eVout_1,
            eIout_1,
            eTsec_1,
            eState1,
            eShutDownState1,
            eStatusWord1,
            eVin12_2,
            eVin23_2,
            eVin31_2,
            eVout_2,
            eIout_2,
            eTsec_2,
            eState2,
            eShutDownState2,
            eStatusWord2,
            eVin12_3,
            eVin23_3,
            eVin31_3,
            eVout_3,
            eIout_3,
            eTsec_3,
            eState3,
            eShutDownState3,
            eStatusWord3,
            eTrtd_1,
            eTcontrol_1,
            eTrtd_2,
            eTcontrol_2,
            eStatusWord4,
            eRchim1,
            eRchim2,
            eRchim3
        }

        /// <summary>
        /// Column names Device_LORBEBEX_01 writes through; each is the position of its column in
        /// saFileLogValues (stateN is the status word, mainStateN the state).
        /// </summary>
        public enum eLogHeader
        {
            /// <summary>
            /// Each alias takes its value straight from eFileLogValueIdx, so it indexes the same
            /// column. Trtd_2, Tcontrol_2, StatusWord4 and Time have no alias here.
            /// </summary>
            Vin12_1 = eFileLogValueIdx.eVin12_1, Vin23_1 = eFileLogValueIdx.eVin23_1, Vin31_1 = eFileLogValueIdx.eVin31_1,
            Vout_1 = eFileLogValueIdx.eVout_1, Iout_1 = eFileLogValueIdx.eIout_1, Tsec_1 = eFileLogValueIdx.eTsec_1,
            mainState1 = eFileLogValueIdx.eState1, shutdownState1 = eFileLogValueIdx.eShutDownState1, state1 = eFileLogValueIdx.eStatusWord1,
            Vin12_2 = eFileLogValueIdx.eVin12_2, Vin23_2 = eFileLogValueIdx.eVin23_2, Vin31_2 = eFileLogValueIdx.eVin31_2,
            Vout_2 = eFileLogValueIdx.eVout_2, Iout_2 = eFileLogValueIdx.eIout_2, Tsec_2 = eFileLogValueIdx.eTsec_2,
            mainState2 = eFileLogValueIdx.eState2, shutdownState2 = eFileLogValueIdx.eShutDownState2, state2 = eFileLogValueIdx.eStatusWord2,
            Vin12_3 = eFileLogValueIdx.eVin12_3, Vin23_3 = eFileLogValueIdx.eVin23_3, Vin31_3 = eFileLogValueIdx.eVin31_3,
            Vout_3 = eFileLogValueIdx.eVout_3, Iout_3 = eFileLogValueIdx.eIout_3, Tsec_3 = eFileLogValueIdx.eTsec_3,
            mainState3 = eFileLogValueIdx.eState3, shutdownState3 = eFileLogValueIdx.eShutDownState3, state3 = eFileLogValueIdx.eStatusWord3,
            Trtd_1 = eFileLogValueIdx.eTrtd_1, Tcontroller_1 = eFileLogValueIdx.eTcontrol_1,
            Rchim1 = eFileLogValueIdx.eRchim1, Rchim2 = eFileLogValueIdx.eRchim2, Rchim3 = eFileLogValueIdx.eRchim3
        }

        /// <summary>
        /// This is an instance field, so each log object has its own copy of the values. Every
        /// entry starts as "NA", and each entry's uiID equals its position in the array.
        /// </summary>
        public FileLogValue[] saFileLogValues = 
        {
            new FileLogValue((int)eFileLogValueIdx.eTime,          "Time",                "NA", false),
            new FileLogValue((int)eFileLogValueIdx.eVin12_1,       "Vin12_1 [V]",         "NA", false),
            new FileLogValue((int)eFileLogValueIdx.eVin23_1,       "Vin23_1 [V]",         "NA", false),
            new FileLogValue((int)eFileLogValueIdx.eVin31_1,       "Vin31_1 [V]",         "NA", false),
            new FileLogValue((int)eFileLogValueIdx.eVout_1,        "Vout_1 [V]",          "NA", false),
            new FileLogValue((int)eFileLogValueIdx.eIout_1,        "Iout_1 [A]",          "NA", false),
            new FileLogValue((int)eFileLogValueIdx.eTsec_1,        "Tsec_1 [degC]",       "NA", false),
            new FileLogValue((int)eFileLogValueIdx.eState1,        "State1",              "NA", false),
            new FileLogValue((int)eFileLogValueIdx.eShutDownState1,"ShutdownState1",      "NA", false),
            new FileLogValue((int)eFileLogValueIdx.eStatusWord1,   "StatusWord1",         "NA", false),
            new FileLogValue((int)eFileLogValueIdx.eVin12_2,       "Vin12_2 [V]",         "NA", false),
            new FileLogValue((int)eFileLogValueIdx.eVin23_2,       "Vin23_2 [V]",         "NA", false),
            new FileLogValue((int)eFileLogValueIdx.eVin31_2,       "Vin31_2 [V]",         "NA", false),
            new FileLogValue((int)eFileLogValueIdx.eVout_2,        "Vout_2 [V]",          "NA", false),
            new FileLogValue((int)eFileLogValueIdx.eIout_2,        "Iout_2 [A]",          "NA", false),
            new FileLogValue((int)eFileLogValueIdx.eTsec_2,        "Tsec_2 [degC]",       "NA", false),
            new FileLogValue((int)eFileLogValueIdx.eState2,        "State2",              "NA", false),
            new FileLogValue((int)eFileLogValueIdx.eShutDownState2,"ShutdownState2" ,     "NA", false),
            new FileLogValue((int)eFileLogValueIdx.eStatusWord2,   "StatusWord2"    ,     "NA", false),
            new FileLogValue((int)eFileLogValueIdx.eVin12_3,       "Vin12_3 [V]",         "NA", false),
            new FileLogValue((int)eFileLogValueIdx.eVin23_3,       "Vin23_3 [V]",         "NA", false),
            new FileLogValue((int)eFileLogValueIdx.eVin31_3,       "Vin31_3 [V]",         "NA", false),
            new FileLogValue((int)eFileLogValueIdx.eVout_3,        "Vout_3 [V]",          "NA", false),
            new FileLogValue((int)eFileLogValueIdx.eIout_3,        "Iout_3 [A]",          "NA", false),
            new FileLogValue((int)eFileLogValueIdx.eTsec_3,        "Tsec_3 [degC]",       "NA", false),
            new FileLogValue((int)eFileLogValueIdx.eState3,        "State3",              "NA", false),
            new FileLogValue((int)eFileLogValueIdx.eShutDownState3,"ShutdownState3" ,     "NA", false),
            new FileLogValue((int)eFileLogValueIdx.eStatusWord3,   "StatusWord3"    ,     "NA", false),
            new FileLogValue((int)eFileLogValueIdx.eTrtd_1,        "Trtd_1 [degC]",       "NA", false),
            new FileLogValue((int)eFileLogValueIdx.eTcontrol_1,    "Tcontrol_1 [degC]",   "NA", false),
            new FileLogValue((int)eFileLogValueIdx.eTrtd_2,        "Trtd_2 [degC]",       "NA", false),
            new FileLogValue((int)eFileLogValueIdx.eTcontrol_2,    "Tcontrol_2 [degC]",   "NA", false),
            new FileLogValue((int)eFileLogValueIdx.eStatusWord4,   "StatusWord4",         "NA", false),
            new FileLogValue((int)eFileLogValueIdx.eRchim1,        "Rchim_1 [Ohm]",       "NA", false),
            new FileLogValue((int)eFileLogValueIdx.eRchim2,        "Rchim_2 [Ohm]",       "NA", false),
            new FileLogValue((int)eFileLogValueIdx.eRchim3,        "Rchim_3 [Ohm]",       "NA", false)
        };
    }
  
}
