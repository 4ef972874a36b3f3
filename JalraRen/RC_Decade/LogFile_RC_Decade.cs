/*
 * Writes measurement rows for the RC decade as semicolon-separated CSV text through the writer and
 * file helpers inherited from CsvFile. WriteHeader opens the file, writes today's date on a line
 * of its own, then one column name per value, and closes the file again. WriteData stamps the
 * current time into the first value and appends every value as one row to the writer that is
 * already open.
 */
using System;
using GardeRex_Devices.RC_Decade;
using System.IO.Ports;
using System.Windows.Controls;
using System.Windows;

namespace JalraRen.RC_Decade
{
    public class LogFile_RC_Decade : CsvFile
    {
        /// <summary>
        /// Each member is the index of its column in saFileLogValues, so the order here must match
        /// the order of that array.
        /// </summary>
        public enum eFileLogValueIdx : int
        {
            eTime = 0,
            eResistance,
            eVout,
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
        /// Column names and current values, in file order; a value reads "NA" until code sets it.
        /// The header comes out as "Time;Resistance[Ohm];Vout[mV];".
        /// </summary>
        public FileLogValue[] saFileLogValues = {
                                                                                new FileLogValue("Time", "NA", false),
                                                                                new FileLogValue("Resistance[Ohm]", "NA", false),
                                                                                new FileLogValue("Vout[mV]", "NA", false)
                                                                            };

        public string[] saLogFileData;

        public LogFile_RC_Decade()
        {
        }

        public LogFile_RC_Decade(string sPath, string sExtension)
            : base()
        {
            // Holds one slot per column (three); the parameterless constructor leaves this array
            // null.
            saLogFileData = new string[saFileLogValues.Length];
            sFilePath = sPath;
        }

        override public void WriteData()
        {
            // Any exception while writing is swallowed, so a failed row is dropped without notice.
            try
            {
                //  "Time"
                saFileLogValues[(int)eFileLogValueIdx.eTime].sVal =
                                                        DateTime.Now.ToLongTimeString() + ":" +
                                                        DateTime.Now.Millisecond.ToString("000");

                // Each value is followed by ';', including the last, matching the trailing
                // separator in the header.
                for (int i = 0; i < saFileLogValues.Length; i++)
                {
                    swCsvFileWrite.Write(saFileLogValues[i].sVal + ";");
                }
                swCsvFileWrite.WriteLine();
            }
            catch {; };
        }

        override public void WriteHeader()
        {
            // The file is closed again at the end, so WriteData depends on the writer having been
            // opened separately.
            OpenFile(true);
            swCsvFileWrite.WriteLine(DateTime.Today.ToShortDateString()); // Nur Datum in die erste Zeile eintragen
            for (int i = 0; i < saFileLogValues.Length; i++)
            {
                swCsvFileWrite.Write(saFileLogValues[i].sValName + ";");
            }
            this.swCsvFileWrite.WriteLine();
            CloseFile();
        }
    }
}
