/*
 * Reads and writes the semicolon-separated files of an EEPROM table and of a measurement log, both
 * built on CsvFile, which supplies their readers, writers and open and close calls. The EEPROM
 * writer puts a title line and a column-name line first, and ReadData skips exactly those two
 * lines before parsing records into parallel address and value arrays. Rows are written from the
 * sVal fields of a fixed array of named columns, so callers fill in the values and then call
 * WriteData once per row.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace JalraRen.TCP3500_1048S368G
{
    public class EepromFile_TCP3500_1048S368G : CsvFile
    {
        /// <summary>
        /// Positions of the seven columns in saFileEepromLineValues; this order is also the column
        /// order in the file.
        /// </summary>
        public enum eFileEepromValueIdx
        {
            eByteLoc = 0, eData = 1, eDataType = 2, eDescription = 3, eContentInterp = 4, eContentHex = 5, eContentDec = 6
        }

        public struct FileEepromValue
        {
            public string sValName;
            public string sVal;
            public bool bWriteEnable;
            public FileEepromValue(string _sValName, string _sVal, bool _bWriteEnable)
            {
                this.sValName = _sValName;
                this.sVal = _sVal;
                this.bWriteEnable = _bWriteEnable;
            }
        }
        /// <summary>
        /// Seven columns; ReadData depends on this count, expecting six separators per record.
        /// </summary>
        public FileEepromValue[] saFileEepromLineValues = new FileEepromValue[] { new FileEepromValue("Byte Location", "NA", false),
                                                                                         new FileEepromValue("Data", "", false),
                                                                                         new FileEepromValue("Data Type", "", false),
                                                                                         new FileEepromValue("Description", "", false),
                                                                                         new FileEepromValue("Content (Interp.)", "", false),
                                                                                         new FileEepromValue("Content (HEX)", "", false),
                                                                                         new FileEepromValue("Content (DEC)", "", false)
                                                                                       };
        public string[] saAddress;
        public string[] saValue;
        /// <summary>
        /// Number of records read, including the record that ended the loop.
        /// </summary>
        public ushort uiDataCount;

        /// <summary>
        /// Parses up to 256 records. saAddress[i] and saValue[i] belong to the same record, and
        /// entries at or past uiDataCount stay null.
        /// </summary>
        public override void ReadData()
        {
            string sCsvFileReadLine = null;
            this.saAddress = new string[256];
            this.saValue = new string[256];
            // Skips the title line and the column-name line.
            sCsvFileReadLine = this.swCsvFileRead.ReadLine();
            sCsvFileReadLine = this.swCsvFileRead.ReadLine();

            for (int i = 0; i < 256 && !swCsvFileRead.EndOfStream; i++)
            {
                UInt16 uiSemicolonCount = 0;
                sCsvFileReadLine = null;
                // A description field can hold line breaks, so physical lines are joined until the
                // six separators of a seven-field record are seen.
                do
                {
                    string sCsvFilePart = swCsvFileRead.ReadLine();
                    if (sCsvFilePart == null) break;
                    // Parts are joined with no separator, so a line break inside a description
                    // disappears from the joined text.
                    sCsvFileReadLine += sCsvFilePart;
                    uiSemicolonCount += (UInt16)sCsvFilePart.Count(x => x == ';');
                } while (uiSemicolonCount < this.saFileEepromLineValues.Length - 1);
                // The stream ended inside a record, which is dropped.
                if (uiSemicolonCount < this.saFileEepromLineValues.Length - 1) break;

                this.saAddress[i] = sCsvFileReadLine.Substring(0, sCsvFileReadLine.IndexOf(";"));
                // The address is the text before the first separator and the value is the text
                // after the last one, the DEC column. Example: 5;a;b;c;d;0x0A;10 gives address 5
                // and value 10.
                this.saValue[i] = sCsvFileReadLine.Substring(sCsvFileReadLine.LastIndexOf(";") + 1, sCsvFileReadLine.Length - sCsvFileReadLine.LastIndexOf(";") - 1);
                this.uiDataCount = (ushort)(i + 1);
                // If the first record's address is not 0, reading stops after that one record.
                if (i == 0 && this.saAddress[0] != "0")
                {
                    break;
                }
                else if (this.swCsvFileRead.EndOfStream)
                {
                    break;
                }
                try
                {
                    // Only checks that the address parses as a 16-bit number. A non-number or a
                    // value above 65535 throws and ends the loop, though that record is already
                    // stored and counted.
                    Convert.ToUInt16(saAddress[i]);
                }
                catch
                {
                    break;
                }
            }
            base.ReadData();
        }

        /// <summary>
        /// Writes one row: the seven sVal values joined by ';' with no separator after the last.
        /// Exceptions are swallowed, so a failed write goes unreported and can leave a partial
        /// line.
        /// </summary>
        public override void WriteData()
        {
            try
            {
                for (int i = 0; i < this.saFileEepromLineValues.Length; i++)
                {
                    if (i < this.saFileEepromLineValues.Length - 1)
                    {
                        this.swCsvFileWrite.Write(this.saFileEepromLineValues[i].sVal + ";");
                    }
                    else
                    {
                        this.swCsvFileWrite.Write(this.saFileEepromLineValues[i].sVal);
                    }

                }
                this.swCsvFileWrite.WriteLine();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Writes the title and the column names, each name followed by ';', so this line ends with
        /// a separator, unlike the data rows. It uses the writer as it is, without opening or
        /// closing the file.
        /// </summary>
        public override void WriteHeader()
        {
            this.swCsvFileWrite.WriteLine("EEPROM Table TCP3500_1048S368G");
            for (int i = 0; i < this.saFileEepromLineValues.Length; i++)
            {
                this.swCsvFileWrite.Write(this.saFileEepromLineValues[i].sValName + ";");
            }
            this.swCsvFileWrite.WriteLine();
        }
    }


    public class LogFile_TCP3500_1048S368G : CsvFile
    {
        /// <summary>
        /// Indices into saFileLogValues; they must stay in the same order as that array, which is
        /// also the column order in the log.
        /// </summary>
        public  enum eFileLogValueIdx
        {
            eTime = 0, eVinL12 = 1, eVinL23 = 2, eVinL31 = 3, eFreqL12 = 4, eFreqL23 = 5, eFreqL31 = 6, eTamb = 7, eVout = 8,
            eIout = 9, ePout = 10, eVint = 11, eVref = 12, eTsec = 13, eStatus = 14, eError1 = 15, eError2 = 16, eWarning1 = 17,
            ePSUControlWord = 18
        }
        public struct FileLogValue
        {
            public string sValName;
            public string sVal;
            public bool bWriteEnable;
            public FileLogValue(string _sValName, string _sVal, bool _bWriteEnable)
            {
                this.sValName = _sValName;
                this.sVal = _sVal;
                this.bWriteEnable = _bWriteEnable;
            }
        }
        
        /// <summary>
        /// Every column starts as NA, so any value not filled in since construction is logged as
        /// NA.
        /// </summary>
        public FileLogValue[] saFileLogValues = new FileLogValue[] {  new FileLogValue("Time", "NA", false),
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
                                                                        new FileLogValue("PSU ControlWord", "NA", false) };
        public string[] saLogFileData;
        public LogFile_TCP3500_1048S368G()
        {
        }
        /// <summary>
        /// Sizes saLogFileData to one slot per column and stores the path; the parameterless
        /// constructor sets neither.
        /// </summary>
        public LogFile_TCP3500_1048S368G(string sPath, string sExtension)
        {
            saLogFileData = new string[saFileLogValues.Length];
            this.sFilePath = sPath;
        }

        public override void WriteData()
        {
            try
            {
                // Stamps each row with the current time plus the milliseconds padded to three
                // digits; for example, 7 ms gives ":007".
                this.saFileLogValues[(int)eFileLogValueIdx.eTime].sVal = System.DateTime.Now.ToLongTimeString() + ":"
                                                                   + System.DateTime.Now.Millisecond.ToString("000");
                for (int i = 0; i < saFileLogValues.Length; i++)
                {
                    // Every value, the last one included, is followed by ';'; as in the EEPROM
                    // writer, exceptions are swallowed.
                    this.swCsvFileWrite.Write(this.saFileLogValues[i].sVal + ";");
                }
                this.swCsvFileWrite.WriteLine();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Opens the file, writes today's date and the column names, and closes it again through
        /// CloseFile. WriteData opens nothing itself, so the writer it uses must be made ready
        /// elsewhere before it is called.
        /// </summary>
        public override void WriteHeader()
        {
            this.OpenFile(true);
			this.swCsvFileWrite.WriteLine(System.DateTime.Today.ToShortDateString());
            for (int i = 0; i < this.saFileLogValues.Length; i++)
            {
                this.swCsvFileWrite.Write(this.saFileLogValues[i].sValName + ";");
            }
            this.swCsvFileWrite.WriteLine();
            this.CloseFile();
        }

    }
}
