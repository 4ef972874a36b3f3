/*
 * Writes and reads the device's CSV files, with ';' as separator. Each format keeps a table of
 * columns, each holding a header name and the text for the next row, indexed by an enum in the
 * same order. WriteHeader emits a title or date line and then the column names; WriteData emits
 * one row from the current values. The EEPROM format can also be read back: ReadData skips the two
 * header lines and collects each record's address and last field.
 */
using System;
using System.Linq;

namespace JalraRen.TCP3500_H060G
{
    public class EepromFile_TCP3500_H060G : CsvFile
    {
        public struct FileEepromValue
        {
            public String sValName;
            public String sVal;
            public bool bWriteEnable;

            public FileEepromValue(String _sValName, String _sVal, bool _bWriteEnable)
            {
                sValName = _sValName;
                sVal = _sVal;
                bWriteEnable = _bWriteEnable;
            }
        };

        /// <summary>
        /// Names the positions in saFileEepromLineValues. The order must match the array, since
        /// these values serve as indexes.
        /// </summary>
        public enum eFileEepromValueIdx
        {
            eByteLoc,
            eData,
            eDataType,
            eDescription,
            eContentInterp,
            eContentHex,
            eContentDec,
        }

        /// <summary>
        /// Each column's header name and the text written for it in the next data row. sVal keeps
        /// its value between rows until replaced.
        /// </summary>
        public FileEepromValue[] saFileEepromLineValues = new FileEepromValue[] 
        {
            new FileEepromValue("Byte Location", "NA", false),
            new FileEepromValue("Data", "", false),
            new FileEepromValue("Data Type", "", false),
            new FileEepromValue("Description", "", false),
            new FileEepromValue("Content (Interp.)", "", false),
            new FileEepromValue("Content (HEX)", "", false),
            new FileEepromValue("Content (DEC)", "", false)
        };

        /// <summary>
        /// Filled by ReadData: saAddress holds the first field of each record and saValue the last;
        /// uiDataCount is how many entries were stored.
        /// </summary>
        public String[] saAddress;
        public String[] saValue;
        public UInt16 uiDataCount;

        public override void ReadData()
        {
            String s = null;
            UInt16 uMultiLineCounter;

            // Fresh 256-slot arrays on each read, so no records from an earlier read remain, and
            // at most 256 records are taken. The two lines read next, title and column names as
            // WriteHeader writes them, are discarded.
            saAddress = new String[256];
            saValue = new String[256];

            /* read title line */
            s = swCsvFileRead.ReadLine();

            /* read header line */
            s = swCsvFileRead.ReadLine();

            /* read EEPROM content */
            for (int i = 0; i < 256 && !swCsvFileRead.EndOfStream; i++)
            {
                uMultiLineCounter = 0;
                s = null;

                // A quoted field may contain line breaks, so lines are joined until the record
                // holds six separators or the stream ends. The count is taken anew over the whole
                // joined text each time.
                do
                {
                    // ReadLine drops the line break, so the pieces of a multi-line field are
                    // joined without one.
                    s += swCsvFileRead.ReadLine();
                    uMultiLineCounter = (UInt16)s.Count(x => x == ';');
                    
                } while (uMultiLineCounter < saFileEepromLineValues.Length - 1 && !swCsvFileRead.EndOfStream);

                // The stream ended before a full record. The partial text is dropped and reading
                // stops.
                if (uMultiLineCounter < saFileEepromLineValues.Length - 1)
                    break;

                // Example: "0;12;UINT8;Size;12;0C;12" gives address "0" and value "12", taken from
                // the Content (DEC) column.
                saAddress[i] = s.Substring(0, s.IndexOf(";"));
                saValue[i] = s.Substring(s.LastIndexOf(";") + 1, s.Length - s.LastIndexOf(";") - 1);

                // The record is counted before the checks below, so a record that ends the loop
                // stays in the arrays and in the count.
                uiDataCount = (UInt16)(i + 1);

                // The first record must have address "0"; otherwise reading stops after that one
                // record.
                if ((i == 0) && (saAddress[0] != "0"))
                {
                    /* invalid code on beginning of file */
                    break;
                }

                // The last record in the stream is kept, and the address check below is skipped
                // for it.
                if (swCsvFileRead.EndOfStream)
                {
                    break;
                }

                try
                {
                    // This is only a parse check and the result is discarded. A non-number or a
                    // value above 65535 throws, which ends reading.
                    Convert.ToUInt16(saAddress[i]);
                }
                catch
                {
                    /* Invalid file content */
                    break;
                }
            }
            // Runs after parsing, whichever way the loop ended.
            base.ReadData();
        }

        public override void WriteData()
        {
            // Any exception while writing is swallowed, so a row may be left partly written with
            // no sign to the caller.
            try
            {
                // Seven fields are joined by ';' with none after the last, so a row has exactly
                // the six separators ReadData counts.
                for (int i = 0; i < saFileEepromLineValues.Length; i++)
                {
                    if (i < saFileEepromLineValues.Length - 1)
                    {
                        swCsvFileWrite.Write(saFileEepromLineValues[i].sVal + ";");
                    }
                    else
                    {
                        swCsvFileWrite.Write(saFileEepromLineValues[i].sVal);
                    }
                }
                swCsvFileWrite.WriteLine();
            }
            catch
            {
                /* no action */
            }
        }

        public override void WriteHeader()
        {
            // Title line, then column names, which ReadData skips as its two header lines. The
            // names line ends in a separator, unlike data rows.
            swCsvFileWrite.WriteLine("EEPROM Table TCP3500_H060G");

            for (int i = 0; i < saFileEepromLineValues.Length; i++)
            {
                swCsvFileWrite.Write(saFileEepromLineValues[i].sValName + ";");
            }
            swCsvFileWrite.WriteLine();
        }

    }

    /// <summary>
    /// Appends time-stamped rows of 19 measurement and status columns; the date and column names
    /// are written separately by WriteHeader.
    /// </summary>
    public class LogFile_TCP3500_H060G : CsvFile
    {
        public struct FileLogValue
        {
            public String sValName;
            public String sVal;
            public bool bWriteEnable;

            public FileLogValue(String _sValName, String _sVal, bool _bWriteEnable)
            {
                sValName = _sValName;
                sVal = _sVal;
                bWriteEnable = _bWriteEnable;
            }
        };

        /// <summary>
        /// The order must match saFileLogValues, because eTime is cast to an index in WriteData.
        /// </summary>
        public enum eFileLogValueIdx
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
        }

        /// <summary>
        /// Every value starts as "NA" and appears as "NA" in each row until set. A set value
        /// repeats in later rows until changed.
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
            new FileLogValue("PSU ControlWord", "NA", false),
        };

        public String[] saLogFileData;

        public LogFile_TCP3500_H060G() { }

        public LogFile_TCP3500_H060G(String sPath, String sExtension)
        {
            // One slot per column, so saLogFileData has 19 entries.
            saLogFileData = new String[saFileLogValues.Length];
            sFilePath = sPath;
        }

        public override void WriteData()
        {
            // Exceptions are ignored. This method does not open the file, so swCsvFileWrite must
            // already be usable when it runs.
            try
            {
                // The time column becomes the culture's long time plus ":" and milliseconds padded
                // to three digits; for example, 7 ms gives a value ending in ":007".
                saFileLogValues[(UInt16)eFileLogValueIdx.eTime].sVal = DateTime.Now.ToLongTimeString() + ":" + DateTime.Now.Millisecond.ToString("000");

                // Unlike the EEPROM row, every field including the last is followed by ';'.
                for (int i = 0; i < saFileLogValues.Length; i++)
                {
                    swCsvFileWrite.Write(saFileLogValues[i].sVal + ";");
                }
                swCsvFileWrite.WriteLine();
            }
            catch
            {
                /* no action */
            }
        }

        public override void WriteHeader()
        {
            // WriteHeader opens and closes the file itself, while WriteData writes to
            // swCsvFileWrite as it finds it.
            OpenFile(true);

            // The first line is today's date in the culture's short format; rows carry only the
            // time of day.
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
