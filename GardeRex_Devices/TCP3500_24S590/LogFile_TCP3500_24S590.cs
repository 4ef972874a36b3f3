/*
 * Writes one power-supply unit's readings to a semicolon-separated log file. saFileLogValues holds
 * one slot per column, in eFileLogValueIdx order, and each slot's sVal is written as it stands, so
 * a slot that was never filled stays "NA". WriteHeader opens the file, writes a date line and the
 * column names, and closes it again. Each WriteData call stamps the time slot and appends one row
 * of the current values to swCsvFileWrite.
 */
using System;

namespace GardeRex_Devices.TCP3500_24S590
{
    public class LogFile_TCP3500_24S590 : CsvFile
    {
        public enum eFileLogValueIdx : int
        {
            eTime,
            eVinL12,
            eFreqL12,
            eVout,
            eIout,
            eVint,
            eVref,
            eTamb,
            eTsec,
            ePout,
            eStatus,
            eError1,
            eError2,
            eWarning1,
            ePSUControlWord,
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
        /// Array position is column position. WriteData finds the time slot by
        /// eFileLogValueIdx.eTime, and both writers walk the array in order. A new column therefore
        /// needs an enum member and an entry at the same position. Every slot starts as "NA" with
        /// bWriteEnable false, and neither writer reads bWriteEnable.
        /// </summary>
        public FileLogValue[] saFileLogValues = new FileLogValue[] {new FileLogValue((uint)eFileLogValueIdx.eTime, "Time", // NOTE: Index Must Match With eFileLogValueIdx
                                                                                                                       "NA", false),
            new FileLogValue((uint)eFileLogValueIdx.eVinL12, "VinL12 [Vac]", "NA", false),
            new FileLogValue((uint)eFileLogValueIdx.eFreqL12, "FreqL12 [Hz]", "NA", false),
            new FileLogValue((uint)eFileLogValueIdx.eVout, "Vout [V]", "NA", false),
            new FileLogValue((uint)eFileLogValueIdx.eIout, "Iout [A]", "NA", false),
            new FileLogValue((uint)eFileLogValueIdx.eVint, "Vint [V]", "NA", false),
            new FileLogValue((uint)eFileLogValueIdx.eVref, "Vref [mV]", "NA", false),
            new FileLogValue((uint)eFileLogValueIdx.eTamb, "Tamb [degC]", "NA", false),
            new FileLogValue((uint)eFileLogValueIdx.eTsec, "Tsec [degC]", "NA", false),
            new FileLogValue((uint)eFileLogValueIdx.ePout, "Pout [W]", "NA", false),
            new FileLogValue((uint)eFileLogValueIdx.eStatus, "Status", "NA", false),
            new FileLogValue((uint)eFileLogValueIdx.eError1, "Error1", "NA", false),
            new FileLogValue((uint)eFileLogValueIdx.eError2, "Error2", "NA", false),
            new FileLogValue((uint)eFileLogValueIdx.eWarning1, "Warning1", "NA", false),
            new FileLogValue((uint)eFileLogValueIdx.ePSUControlWord, "PSU ControlWord", "NA", false)
        };

        /// <summary>
        /// Only the two-argument constructor allocates this, one string for each of the 15 columns;
        /// the parameterless constructor leaves it null.
        /// </summary>
        public string[] saLogFileData;

        public LogFile_TCP3500_24S590() : base()
        {
        }

        public LogFile_TCP3500_24S590(string sPath, string sExtension) : base()
        {
            saLogFileData = new string[saFileLogValues.Length];
            sFilePath = sPath;
        }

        public override void WriteData()
        {
            // DateTime.Now is read twice, so the time string and the millisecond part come from
            // two separate clock reads. Milliseconds are padded to three digits, so 7 ms is
            // written as ":007".
            try
            {
                // Log Time
                saFileLogValues[(uint)eFileLogValueIdx.eTime].sVal = DateTime.Now.ToLongTimeString() + ":" + DateTime.Now.Millisecond.ToString("000");
                // Each value is followed by ';', so a row ends with a separator before the line
                // break. This method neither opens nor closes swCsvFileWrite. Any exception while
                // writing is caught, and the row stays as far as it got.
                for (int x = 0; x < saFileLogValues.Length; x++)
                {
                    swCsvFileWrite.Write(saFileLogValues[x].sVal + ';');
                }
                swCsvFileWrite.WriteLine();
            }
            catch
            {

            }
        }

        public override void WriteHeader()
        {
            // Unlike WriteData, this opens and closes the file around its own writes. The first
            // line is today's short date and the second is the column names.
            OpenFile(true);
            swCsvFileWrite.WriteLine(DateTime.Today.ToShortDateString());
            for (int x = 0; x < saFileLogValues.Length; x++)
            {
                swCsvFileWrite.Write(saFileLogValues[x].sValName + ';');
            }
            swCsvFileWrite.WriteLine();
            CloseFile();
        }

    }
}
