/*
 * Reads and writes an EEPROM table as semicolon-separated text using the read and write streams
 * inherited from CsvFile. WriteHeader puts out a title line and the seven column names from
 * saFileEepromLineValues. Each WriteData call appends one row built from the sVal fields of that
 * table. ReadData reads such a file back and keeps, per row, only the first column as the address
 * and the last as the value, in saAddress and saValue, with uiDataCount rows filled.
 */
using System;
using System.Linq;
using System.IO;


namespace JalraRen.INV_08_12_24
{
    public class EepromFile_INV_08_12_24: CsvFile
    {
        /// <summary>
        /// The table's length (7) sets the column count used below: ReadData expects 6 semicolons
        /// per row and WriteData writes 6. eFileEepromValueIdx indexes this table, so both must
        /// keep the same order.
        /// </summary>
        public FileEepromValue[] saFileEepromLineValues = new FileEepromValue[]

        {
          //            Name in the File       Source value of ObbetixSupervisor       WriteEn
          new FileEepromValue("Byte Location",       "NA",                           false),     //0
          new FileEepromValue("Data",                       "",                     false),
          new FileEepromValue("Data Type",                       "",                 false),
          new FileEepromValue("Description",                       "",                 false),
          new FileEepromValue("Content (Interp.)",                         "",                 false),
          new FileEepromValue("Content (HEX)",                       "",                 false),
          new FileEepromValue("Content (DEC)",                       "",                 false),
        };

        public struct FileEepromValue
        {
            public string sValName;
            public string sVal;
            public bool bWriteEnable;

            public FileEepromValue(string _sValName, string _sVal, bool _bWriteEnable)
            {
                sValName = _sValName;
                sVal = _sVal;
                bWriteEnable = _bWriteEnable;
            }
        }

        public enum eFileEepromValueIdx
        {
            eByteLoc,
            eData,
            eDataType,
            eDescription,
            eContentInterp,
            eContentHex,
            eContentDec
        };

        public string[] saAddress;
        public string[] saValue;
        public UInt16 uiDataCount;

        public override void ReadData()
        {
            String sInputFileData = null;
            UInt16 CommaCount = 0;
            
            saAddress = new string[256];
            saValue = new string[256];


            //Read header line
            sInputFileData = swCsvFileRead.ReadLine();
            // These two reads skip the title line and the column-name line that WriteHeader
            // writes.
            sInputFileData = swCsvFileRead.ReadLine();
            //Read all lines in the log file in a loop
            for (UInt16 uiLineCount = 0; uiLineCount < 256; uiLineCount++)
            {
                CommaCount = 0;
                sInputFileData = null;
                // A row may span several physical lines, so lines are appended, without the line
                // break, until 6 semicolons are seen or the file ends.
                do
                {
                    string sLine = swCsvFileRead.ReadLine(); //read single line with all delimiters
                    if (sLine == null)
                    {
                        break;
                    }
                    sInputFileData += sLine;
                    CommaCount += (UInt16)sLine.Count(x => x == ';');
                }
                while (CommaCount < (saFileEepromLineValues.Length - 1));

                if (CommaCount < (saFileEepromLineValues.Length - 1))
                {
                    // End of file reached before the row was complete; stop reading log file
                    break;
                }

                // The address is the text before the first semicolon and the value the text after
                // the last one. For example, "0;ab;x;d;x;0A;10" gives "0" and "10".
                saAddress[uiLineCount] = sInputFileData.Substring(0, sInputFileData.IndexOf(";"));
                saValue[uiLineCount] = sInputFileData.Substring(sInputFileData.LastIndexOf(";") + 1, sInputFileData.Length - (sInputFileData.LastIndexOf(";") + 1));

                // The count is set before the checks below, so a row that triggers one of those
                // stops is still kept and counted.
                uiDataCount = (UInt16)(uiLineCount + 1);

                if (((uiLineCount == 0) && (saAddress[0] != "0")) ||
                    (swCsvFileRead.EndOfStream == true))
                {
                    // At least first EEPROM address has to start from zero; stop reading log file
                    break;
                }

                // Convert.ToUInt16 throws on anything but a whole number from 0 to 65535; it
                // serves only as the stop test, and the number is discarded.
                try
                {
                    Convert.ToUInt16(saAddress[uiLineCount]);
                }
                catch
                {
                    // Stop reading log file at an invalid address
                    break;
                }
            }
            // Closing cvs file
            base.ReadData();
        }

        public override void WriteData()
        {
            try
            {
                // No separator follows the last field. Any exception is swallowed, so a failed
                // write can leave a partial row with no error reported.
                for (int i = 0; i < saFileEepromLineValues.Length; i++)
                {
                    if (i < (saFileEepromLineValues.Length -1))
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
            catch {};
        }

        /// <summary>
        /// The caller must already have swCsvFileWrite open. Every column name, including the last,
        /// is followed by ';'.
        /// </summary>
        public override void WriteHeader()
        {
            swCsvFileWrite.WriteLine("EEPROM Table INV_08_12_24");

            for (int i = 0; i < saFileEepromLineValues.Length; i++)
            {
                swCsvFileWrite.Write(saFileEepromLineValues[i].sValName + ";");
            }
            swCsvFileWrite.WriteLine();
        }
    }
}
