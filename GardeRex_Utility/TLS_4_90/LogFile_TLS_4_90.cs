/*
 * Writes a device's values as semicolon-separated text rows through the CsvFile base, which
 * provides the file path, the writer and OpenFile/CloseFile. saFileLogValues holds one column per
 * entry, and both writers walk it in array order. WriteHeader opens the file, writes today's date
 * and the column names, then closes it. WriteData stamps the time into the first entry and writes
 * every entry's current text, which stays "NA" until something else sets it. WriteData does not
 * open the file itself, so the writer must already be open when it runs.
 */
using System;
using System.Windows;

namespace GardeRex_Utility.TLS_4_90
{
    public class LogFile_TLS_4_90 : CsvFile
    {
        public string[] saLogFileData;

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
            eExtendedErrorReg = 15,
        }

        /// <summary>
        /// A value type, so sVal must be changed through the array element itself; changing a
        /// copied struct leaves the array unchanged.
        /// </summary>
        public struct FileLogValue
        {
            /// <summary>
            /// 
            /// </summary>
            /// <param name="_uiID"></param>
            /// <param name="_sValName"></param>
            /// <param name="_sVal"></param>
            /// <param name="_bWriteEnable"></param>
            public FileLogValue(uint _uiID, string _sValName, string _sVal, bool _bWriteEnable)
            {
                sValName = _sValName;
                sVal = _sVal;
                bWriteEnable = _bWriteEnable;
                uiID = _uiID;
            }

            public uint uiID;

            public string sValName;

            public string sVal;

            public bool bWriteEnable;
        }

        /// <summary>
        /// WriteData finds the time column by its enum value, so the Time entry must stay at
        /// position 0.
        /// </summary>
        public LogFile_TLS_4_90.FileLogValue[] saFileLogValues = new LogFile_TLS_4_90.FileLogValue[] {
        new LogFile_TLS_4_90.FileLogValue ((uint)LogFile_TLS_4_90.eFileLogValueIdx.eTime, "Time", "NA", false),
        new LogFile_TLS_4_90.FileLogValue ((uint)LogFile_TLS_4_90.eFileLogValueIdx.eVout, "Vout [V]", "NA", false),
        new LogFile_TLS_4_90.FileLogValue ((uint)LogFile_TLS_4_90.eFileLogValueIdx.eIout, "Iout [A]", "NA", false),
        new LogFile_TLS_4_90.FileLogValue ((uint)LogFile_TLS_4_90.eFileLogValueIdx.eVin, "Vin [V]", "NA", false),
        new LogFile_TLS_4_90.FileLogValue ((uint)LogFile_TLS_4_90.eFileLogValueIdx.eVmtr, "Vmtr", "NA", false),
        new LogFile_TLS_4_90.FileLogValue ((uint)LogFile_TLS_4_90.eFileLogValueIdx.eTamb, "Tamb", "NA", false),
        new LogFile_TLS_4_90.FileLogValue ((uint)LogFile_TLS_4_90.eFileLogValueIdx.eThs, "Ths", "NA", false),
        new LogFile_TLS_4_90.FileLogValue ((uint)LogFile_TLS_4_90.eFileLogValueIdx.eTmtr, "Tmtr", "NA", false),
        new LogFile_TLS_4_90.FileLogValue ((uint)LogFile_TLS_4_90.eFileLogValueIdx.eTint, "Tint", "NA", false),
        new LogFile_TLS_4_90.FileLogValue ((uint)LogFile_TLS_4_90.eFileLogValueIdx.eVjstc1, "Vjstc1", "NA", false),
        new LogFile_TLS_4_90.FileLogValue ((uint)LogFile_TLS_4_90.eFileLogValueIdx.eVjstc2, "Vjstc2", "NA", false),
        new LogFile_TLS_4_90.FileLogValue ((uint)LogFile_TLS_4_90.eFileLogValueIdx.ePSUControlWord, "ControlWord", "NA", false),
        new LogFile_TLS_4_90.FileLogValue ((uint)LogFile_TLS_4_90.eFileLogValueIdx.ePSUShutDownWord, "ShutDownWord", "NA", false),
        new LogFile_TLS_4_90.FileLogValue ((uint)LogFile_TLS_4_90.eFileLogValueIdx.eFanRpm1, "Fan Rpm1", "NA", false),
        new LogFile_TLS_4_90.FileLogValue ((uint)LogFile_TLS_4_90.eFileLogValueIdx.eFanRpm2, "Fan Rpm2", "NA", false),};

        public LogFile_TLS_4_90()
        {

        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="sPath"></param>
        /// <param name="sExtension"></param>
        public LogFile_TLS_4_90(string sPath, string sExtension)
        {
            // One slot per column, so 15 with the current array.
            saLogFileData = new string[saFileLogValues.Length];
            sFilePath = sPath;
        }

        public override void WriteData()
        {
            // Any exception while writing is discarded, so a failed write can leave a partial row
            // without any notice.
            try
            {
                // Taken by ref so the new time text lands in the array element rather than in a
                // struct copy.
                ref LogFile_TLS_4_90.FileLogValue curFileLogValue = ref saFileLogValues[(int)LogFile_TLS_4_90.eFileLogValueIdx.eTime];
                // Milliseconds are padded to three digits, so 42 ms is written as "042" after the
                // time of day.
                curFileLogValue.sVal = DateTime.Now.ToLongTimeString() + ":" + DateTime.Now.Millisecond.ToString("000");
                for (int idx = 0; idx < saFileLogValues.Length; idx++)
                {
                    // Each value, the last one included, is followed by ';', which matches the
                    // header's layout.
                    swCsvFileWrite.Write(saFileLogValues[idx].sVal + ";");
                }
                swCsvFileWrite.WriteLine();
            }
            catch
            {
            }
        }

        public override void WriteHeader()
        {
            // The header is written in a single open and close, separate from the later data rows.
            OpenFile(true);
            swCsvFileWrite.WriteLine(DateTime.Today.ToShortDateString());
            for (int idx = 0; idx < saFileLogValues.Length; idx++)
            {
                swCsvFileWrite.Write(saFileLogValues[idx].sValName + ";");
            }
            swCsvFileWrite.WriteLine();
            CloseFile();
        }
    }
}
