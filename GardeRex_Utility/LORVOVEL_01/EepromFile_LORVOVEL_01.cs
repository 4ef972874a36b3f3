/*
 * Reads and writes semicolon-separated CSV files for the EEPROM table and for measurement logs,
 * both built on CsvFile and its swCsvFileRead and swCsvFileWrite streams. EepromFile_LORVOVEL_01
 * parses up to 256 rows into parallel address and value arrays, keeping only the first and last
 * field of each row, and writes rows from its seven-column saFileEepromLineValues.
 * LogFile_LORVOVEL_01 writes a dated header of column names and then one timestamped row per
 * WriteData call from saFileLogValues. In both classes the enums index those value arrays, so each
 * enum member's position must stay aligned with the array entry it names.
 */
using System;
using System.Linq;

namespace JalraRen.LORVOVEL_01
{
    public class EepromFile_LORVOVEL_01 : CsvFile
    {
        /// <summary>
        /// Parallel arrays filled by ReadData: index i holds the first and the last CSV field of
        /// stored row i.
        /// </summary>
        public String[] saAddress;
        public String[] saValue;

        /// <summary>
        /// Set by ReadData to i + 1 after each stored row, so it never exceeds 256.
        /// </summary>
        public UInt16 uiDataCount;

        /// <summary>
        /// Positions of the seven columns in saFileEepromLineValues; member order must match the
        /// array order.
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

        public struct FileEepromValue
        {
            public String sValName;
            public String sVal;
            public Boolean bWriteEnable;

            public FileEepromValue(String _sValName, String _sVal, Boolean _bWriteEnable)
            {
                this.sValName = _sValName;
                this.sVal = _sVal;
                this.bWriteEnable = _bWriteEnable;
            }
        }

        /// <summary>
        /// Column names and current values for one EEPROM row; callers fill sVal before each
        /// WriteData. Seven columns means ReadData expects six semicolons per row.
        /// </summary>
        public FileEepromValue[] saFileEepromLineValues = 
                    {
                        new FileEepromValue("Byte Location", "NA", false),
                        new FileEepromValue("Data", "", false),
                        new FileEepromValue("Data Type", "", false),
                        new FileEepromValue("Description", "", false),
                        new FileEepromValue("Content (Interp.)", "", false),
                        new FileEepromValue("Content (HEX)", "", false),
                        new FileEepromValue("Content (DEC)", "", false),
                    };

        #region Read Data
        /// <summary>
        /// Skips two header lines, then reads up to 256 rows, storing each row's first field as its
        /// address and its last field as its value.
        /// </summary>
        public override void ReadData()
        {
            String sLine = null;
            
            // Fresh 256-slot arrays on each call; slots after the last stored row stay null.
            saAddress = new String[256];
            saValue = new String[256];


            sLine = swCsvFileRead.ReadLine();       // Dummy read header
            sLine = swCsvFileRead.ReadLine();       // Dummy read header

            for (int i = 0; i < 256; i++)
            {
                UInt16 uiCharCounter = 0;         // This counter will be used for counting the number of semicolons in a single CSV read content line. this is currently needed because the header of the eeprom bin file
                sLine = null;                    // has a few lines that include certain contents like a web address that adds more compared to the fields during CSV reads

                // Appends physical lines, with no separator, until the gathered text holds at
                // least six semicolons or the stream ends, so a row split over lines is joined.
                // Example: "0;1;2;3" has three semicolons, so the next line ";4;5;165" is appended
                // to give "0;1;2;3;4;5;165" with six.
                while ((uiCharCounter < saFileEepromLineValues.Length - 1) && (swCsvFileRead.EndOfStream == false))
                {
                    // Appending to null yields just the read line, since C# treats null as empty
                    // in string concatenation.
                    sLine += swCsvFileRead.ReadLine();
                    uiCharCounter = (UInt16)sLine.Count(x => x == ';');
                }

                // Stops when nothing was read or the text has no semicolon, before anything is
                // stored for this index.
                if ((sLine == null) || (sLine.IndexOf(";") < 0))
                {
                    break;
                }

                // Address is the text before the first semicolon and value the text after the
                // last; the middle columns are discarded. For "0;1;2;3;4;5;165" this gives "0" and
                // "165".
                saAddress[i] = sLine.Substring(0, (sLine.IndexOf(";")));
                saValue[i] = sLine.Substring((sLine.LastIndexOf(";") + 1), (sLine.Length - sLine.LastIndexOf(";") - 1));

                // Counted before the stop checks below, so the row that ends the loop is still
                // included in the count.
                uiDataCount = (UInt16)(i + 1);

                // A first row whose address is not exactly "0" ends reading after that one stored
                // row.
                if ((i == 0) && (saAddress[0] != "0"))
                {
                    break;
                }
                // Reaching the end of the stream stops here, after the final row has been stored
                // and counted.
                if (swCsvFileRead.EndOfStream == true)
                {
                    break;
                }

                try
                {
                    // Only checks that the address parses as a UInt16 (0 to 65535); the result is
                    // discarded. A row that fails ends the loop but stays stored and counted.
                    Convert.ToUInt16(saAddress[i]);
                }
                catch(Exception ex)  // this is needed because there are lines on the bin file that only has 2 columns, with no value under the 3rd, which will then give exception if read directly from CSV
                {
                    break;
                }
            }

            // Hands over to CsvFile's own ReadData once parsing has finished.
            base.ReadData();
        }
        #endregion

        /// <summary>
        /// Writes one row: each sVal joined by semicolons with none after the last, then a line
        /// break. Any exception is caught and ignored, so a failed row write is silent.
        /// </summary>
        public override void WriteData()
        {
            try
            {
                for (int i = 0; i < saFileEepromLineValues.Length; i++)
                {
                    if (i < (saFileEepromLineValues.Length - 1))    swCsvFileWrite.Write(saFileEepromLineValues[i].sVal + ";");
                    else                                            swCsvFileWrite.Write(saFileEepromLineValues[i].sVal);
                }
                swCsvFileWrite.WriteLine();
            }
            catch { }
        }


        /// <summary>
        /// Writes a title line, then the column names each followed by a semicolon, so the header
        /// ends in a semicolon while data rows do not. Uses swCsvFileWrite as it is, without
        /// opening the file.
        /// </summary>
        public override void WriteHeader()
        {
            swCsvFileWrite.WriteLine("EEPROM Table LORVOVEL_01");

            for (int i = 0; i < saFileEepromLineValues.Length; i++)
            {
                swCsvFileWrite.Write(saFileEepromLineValues[i].sValName + ";");
            }
            swCsvFileWrite.WriteLine();
        }
    }

    public class LogFile_LORVOVEL_01 : CsvFile
    {
        public String[] saLogFileData;

        /// <summary>
        /// Positions of the 20 log columns in saFileLogValues; members must stay in the same order
        /// as that array.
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
            eIoutB1,
            eIoutB2,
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

        // The names the device gives the log columns of eFileLogValueIdx.
        public enum eFileLogValueType
        {
            eVin1 = (int)eFileLogValueIdx.eVinL12,
            eVin2 = (int)eFileLogValueIdx.eVinL23,
            eVin3 = (int)eFileLogValueIdx.eVinL31,
            eFreq1 = (int)eFileLogValueIdx.eFreqL12,
            eFreq2 = (int)eFileLogValueIdx.eFreqL23,
            eFreq3 = (int)eFileLogValueIdx.eFreqL31,
            eTemp1 = (int)eFileLogValueIdx.eTamb,
            eVout = (int)eFileLogValueIdx.eVout,
            eIout1 = (int)eFileLogValueIdx.eIoutB1,
            eIout2 = (int)eFileLogValueIdx.eIoutB2,
            ePout = (int)eFileLogValueIdx.ePout,
            eVint = (int)eFileLogValueIdx.eVint,
            eVref = (int)eFileLogValueIdx.eVref,
            eTemp2 = (int)eFileLogValueIdx.eTsec,
            eStatusWordIndicator = (int)eFileLogValueIdx.eStatus,
            eErrorIndicator1 = (int)eFileLogValueIdx.eError1,
            eErrorIndicator2 = (int)eFileLogValueIdx.eError2,
            eWarningIndicator = (int)eFileLogValueIdx.eWarning1,
            eControlWordIndicator = (int)eFileLogValueIdx.ePSUControlWord,
        }

        // Columns of EepromFile_LORVOVEL_01.saFileEepromLineValues the EEPROM export fills.
        public enum eEepromFileValIdx
        {
            eEepromAddress = (int)EepromFile_LORVOVEL_01.eFileEepromValueIdx.eByteLoc,
            eEepromValHex = (int)EepromFile_LORVOVEL_01.eFileEepromValueIdx.eContentHex,
            eEepromValDec = (int)EepromFile_LORVOVEL_01.eFileEepromValueIdx.eContentDec,
        }

        public struct FileLogValue
        {
            public String sValName;
            public String sVal;
            public Boolean bWriteEnable;

            public FileLogValue(String _sValName, String _sVal, Boolean _bWriteEnable)
            {
                this.sValName = _sValName;
                this.sVal = _sVal;
                this.bWriteEnable = _bWriteEnable;
            }
        }

        /// <summary>
        /// One entry per log column, each starting as "NA"; callers set sVal for the measured
        /// columns before WriteData, which fills the Time column itself.
        /// </summary>
        public FileLogValue[] saFileLogValues = 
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
                        new FileLogValue("IoutB1 [A]", "NA", false),
                        new FileLogValue("IoutB2 [A]", "NA", false),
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

        /// <summary>
        /// Leaves saLogFileData null and sFilePath unset.
        /// </summary>
        public LogFile_LORVOVEL_01()
        {
        }

        /// <summary>
        /// Field initializers run before this body, so saFileLogValues.Length is already 20 and
        /// saLogFileData gets one slot per log column.
        /// </summary>
        public LogFile_LORVOVEL_01(String sPath, String sExtension)
        {
            saLogFileData = new String[saFileLogValues.Length];
            this.sFilePath = sPath;
        }
        
        /// <summary>
        /// Stamps column 0 with the current time and writes every value followed by a semicolon,
        /// including the last, then a line break; exceptions are caught and ignored. It does not
        /// open the file, and WriteHeader closes it, so swCsvFileWrite must be opened again before
        /// rows are written.
        /// </summary>
        public override void WriteData()
        {
            try
            {
                // Long time string, a colon, then milliseconds padded to three digits, e.g. 7 ms
                // becomes "007"; the time text follows the current culture.
                saFileLogValues[0].sVal = DateTime.Now.ToLongTimeString() + ":" + DateTime.Now.Millisecond.ToString("000");

                for (int i = 0; i < saFileLogValues.Length; i++)
                {
                    swCsvFileWrite.Write(saFileLogValues[i].sVal + ";");
                }
                swCsvFileWrite.WriteLine();
            }
            catch { }
        }

        /// <summary>
        /// Opens the file through the base, writes today's short date as the first line, then the
        /// column names each followed by a semicolon, and closes the file again.
        /// </summary>
        public override void WriteHeader()
        {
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
