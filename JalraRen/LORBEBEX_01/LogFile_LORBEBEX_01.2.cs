/*
 * LogFile_LORBEBEX_01 writes a semicolon-separated log in which each row holds a time stamp
 * followed by 35 values kept as text in saFileLogValues. Callers set sVal entries by
 * eFileLogValueIdx, and WriteData then stamps the time and writes all 36 entries as one row.
 * WriteHeader opens the file with OpenFile(true), writes today's date and the captions, and closes
 * it again. WriteData does not open the writer itself, so the writer must already be open when it
 * runs.
 */
using System;

namespace JalraRen.LORBEBEX_01
{
    public class LogFile_LORBEBEX_01 : CsvFile
    {
        
        /// <summary>
        /// Only the two-argument constructor allocates this array, with one slot per column (36);
        /// the parameterless constructor leaves it null.
        /// </summary>
        public string[] saLogFileData;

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

        /// <summary>
        /// There are 36 entries, and each uiID equals its array position and the matching
        /// eFileLogValueIdx value. Since WriteData writes by position, the table, the IDs and the
        /// enum must stay in the same order.
        /// </summary>
        public FileLogValue[] saFileLogValues =
        {
            new FileLogValue(0, "Time", "NA", false),
            new FileLogValue(1, "Vin12_1 [V]", "NA", false),
            new FileLogValue(2, "Vin23_1 [V]", "NA", false),
            new FileLogValue(3, "Vin31_1 [V]", "NA", false),
            new FileLogValue(4, "Vout_1 [V]", "NA", false),
            new FileLogValue(5, "Iout_1 [A]", "NA", false),
            new FileLogValue(6, "Tsec_1 [degC]", "NA", false),

            new FileLogValue(7, "State1", "NA", false),
            new FileLogValue(8, "ShutdownState1", "NA", false),
            new FileLogValue(9, "StatusWord1", "NA", false),

            new FileLogValue(10, "Vin12_2 [V]", "NA", false),
            new FileLogValue(11, "Vin23_2 [V]", "NA", false),
            new FileLogValue(12, "Vin31_2 [V]", "NA", false),
            new FileLogValue(13, "Vout_2 [V]", "NA", false),
            new FileLogValue(14, "Iout_2 [A]", "NA", false),
            new FileLogValue(15, "Tsec_2 [degC]", "NA", false),
            new FileLogValue(16, "State2", "NA", false),
            new FileLogValue(17, "ShutdownState2", "NA", false),
            new FileLogValue(18, "StatusWord2", "NA", false),

            new FileLogValue(19, "Vin12_3 [V]", "NA", false),
            new FileLogValue(20, "Vin23_3 [V]", "NA", false),
            new FileLogValue(21, "Vin31_3 [V]", "NA", false),
            new FileLogValue(22, "Vout_3 [V]", "NA", false),
            new FileLogValue(23, "Iout_3 [A]", "NA", false),
            new FileLogValue(24, "Tsec_3 [degC]", "NA", false),
            new FileLogValue(25, "State3", "NA", false),
            new FileLogValue(26, "ShutdownState3", "NA", false),
            new FileLogValue(27, "StatusWord3", "NA", false),

            new FileLogValue(28, "Trtd_1 [degC]", "NA", false),
            new FileLogValue(29, "Tcontrol_1 [degC]", "NA", false),
            new FileLogValue(30, "Trtd_2 [degC]", "NA", false),
            new FileLogValue(31, "Tcontrol_2 [degC]", "NA", false),
            new FileLogValue(32, "StatusWord4", "NA", false),

            new FileLogValue(33, "Rchim_1 [Ohm]", "NA", false),
            new FileLogValue(34, "Rchim_2 [Ohm]", "NA", false),
            new FileLogValue(35, "Rchim_3 [Ohm]", "NA", false)
        };

        /// <summary>
        /// These values index saFileLogValues directly; reordering one without the other puts
        /// values under the wrong captions.
        /// </summary>
        public enum eFileLogValueIdx
        {
            eTime = 0,
            eVin12_1 = 1,
            eVin23_1 = 2,
            eVin31_1 = 3,
            eVout_1 = 4,
            eIout_1 = 5,
            eTsec_1 = 6,

            eState1 = 7,
            eShutDownState1 = 8,
            eStatusWord1 = 9,

            eVin12_2 = 10,
            eVin23_2 = 11,
            eVin31_2 = 12,
            eVout_2 = 13,
            eIout_2 = 14,
            eTsec_2 = 15,
            eState2 = 16,
            eShutDownState2 = 17,
            eStatusWord2 = 18,

            eVin12_3 = 19,
            eVin23_3 = 20,
            eVin31_3 = 21,
            eVout_3 = 22,
            eIout_3 = 23,
            eTsec_3 = 24,
            eState3 = 25,
            eShutDownState3 = 26,
            eStatusWord3 = 27,

            eTrtd_1 = 28,
            eTcontrol_1 = 29,
            eTrtd_2 = 30,
            eTcontrol_2 = 31,
            eStatusWord4 = 32,

            eRchim1 = 33,
            eRchim2 = 34,
            eRchim3 = 35
        }

        /// <summary>
        /// Leaves saLogFileData null and does not set sFilePath.
        /// </summary>
        public LogFile_LORBEBEX_01()
        {
            // nothing to do
        }

        /// <summary>
        /// Stores sPath in the base's sFilePath and sizes saLogFileData to the column count.
        /// </summary>
        public LogFile_LORBEBEX_01(string sPath, string sExtension)
        {
            saLogFileData = new string[saFileLogValues.Length];
            sFilePath = sPath;
        }

        public override void WriteData()
        {
            try
            {
                // The long time string follows the current culture and is joined with a colon to
                // the milliseconds padded to three digits. For example, 14:03:07 and 5 ms give
                // 14:03:07:005 in a culture whose long time is HH:mm:ss.
                saFileLogValues[(int)LogFile_LORBEBEX_01.eFileLogValueIdx.eTime].sVal = DateTime.Now.ToLongTimeString()
                                                                                    + ":" + DateTime.Now.Millisecond.ToString("000");
                
                // Every value, including the last, is followed by a semicolon, so a row ends with
                // one. Values are not reset after writing, so a column not updated in the meantime
                // repeats its previous text, or NA, in the next row.
                for (int i = 0; i < (saFileLogValues.Length); i++)
                {
                    swCsvFileWrite.Write(saFileLogValues[i].sVal + ";");
                }
                swCsvFileWrite.WriteLine();
            }
            catch { } // dummy catch
        }


        /// <summary>
        /// The header is written in its own open and close cycle, separate from the rows that
        /// WriteData writes.
        /// </summary>
        public override void WriteHeader()
        {
            OpenFile(true);
            // Only the date is written here, in the current culture's short date format; the time
            // appears per row in the Time column.
            swCsvFileWrite.WriteLine(DateTime.Today.ToShortDateString());
            for (int i = 0; i < (saFileLogValues.Length); i++)
            {
                swCsvFileWrite.Write(saFileLogValues[i].sValName + ";");
            }
            swCsvFileWrite.WriteLine();
            CloseFile();
        }
    }
}
