/*
 * Reads and writes EEPROM tables as semicolon-separated text on top of the CsvFile base, using its
 * reader and writer. A file starts with a title line and a column-name line, as WriteHeader
 * produces, followed by rows of seven columns in the order of saFileEepromLineValues. ReadData
 * skips the two header lines and, for up to 256 rows, keeps the first column as the address and
 * the last as the value in saAddress and saValue, setting uiDataCount to the number of rows
 * stored. WriteData emits one row built from the sVal fields.
 */
using System;
using System.Linq;

namespace JalraRen.TXP4000_1060G
{
    public class EepromFile_TXP4000_1060G : CsvFile
    {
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

        public string[] saAddress;
        public string[] saValue;
        public ushort uiDataCount;

        /// <summary>
        /// Column order of every row; eFileEepromValueIdx indexes into this array, and ReadData
        /// takes its expected six separators from its length of seven.
        /// </summary>
        public FileEepromValue[] saFileEepromLineValues = {
            new FileEepromValue("Byte Location","NA",false),
            new FileEepromValue("Data", "", false),
            new FileEepromValue("Data Type", "", false),
            new FileEepromValue("Description", "", false),
            new FileEepromValue("Content (Interp.)", "", false),
            new FileEepromValue("Content (HEX)", "", false),
            new FileEepromValue("Content (DEC)", "", false)
        };

        public enum eFileEepromValueIdx
        {
            eByteLoc = 0,
            eData = 1,
            eDataType = 2,
            eDescription = 3,
            eContentInterp = 4,
            eContentHex = 5,
            eContentDec = 6
        }

        // Read data
        public override void ReadData()
        {
            string sCsvFileString = null;
                      
            // Loop through whole csv file
            saAddress = new string[256];
            saValue = new string[256];

            // These two lines hold the title and the column names written by WriteHeader, not
            // data.
            sCsvFileString = swCsvFileRead.ReadLine(); // Skip first line
            sCsvFileString = swCsvFileRead.ReadLine(); // Skip first 2 lines
            // Stops after 256 rows, the size of both arrays, or once the reader reaches the end of
            // the file.
            for (int iFileLineIdx = 0; iFileLineIdx < 256 && !swCsvFileRead.EndOfStream; iFileLineIdx++)
            {
                ushort uiLineValueCount = 0;
                sCsvFileString = null;
                // A row may span several physical lines; lines are joined until six separators are
                // found. A row cut off by the end of the file ends reading.
                do
                {
                    string sCsvFilePart = swCsvFileRead.ReadLine();
                    if (sCsvFilePart == null) break;
                    sCsvFileString = sCsvFileString + sCsvFilePart;
                    // ReadLine drops the line break, so parts are joined directly: "5;a;b;text"
                    // with three separators and "more;c;d;e" with three more become one row with
                    // six.
                    uiLineValueCount += (ushort)(sCsvFilePart.Count(x => x == ';'));

                } while (uiLineValueCount < (saFileEepromLineValues.Length - 1));
                if (uiLineValueCount < (saFileEepromLineValues.Length - 1)) break;

                // The address is the text before the first separator and the value is the text
                // after the last, so "12;x;y;z;w;0x41;65" gives "12" and "65"; the middle columns
                // are not kept.
                saAddress[iFileLineIdx] = sCsvFileString.Substring(0, sCsvFileString.IndexOf(";"));
                saValue[iFileLineIdx] = sCsvFileString.Substring(sCsvFileString.LastIndexOf(";") + 1, sCsvFileString.Length - sCsvFileString.LastIndexOf(";") - 1);
                // Set before the checks below, so a row that then stops reading still counts.
                uiDataCount = (ushort)(iFileLineIdx + 1);

                if (iFileLineIdx == 0)
                {
                    // When the first address is not exactly "0", only that first row is read.
                    if (saAddress[0] != "0")
                    {
                        break;
                    }
                }
                // Checked before the address test, so the last row of the file ends reading
                // without its address being parsed.
                if (swCsvFileRead.EndOfStream)
                {                    
                    break;
                }

                try
                {
                    // Used only as a test: text, or a number outside 0 to 65535 such as 70000,
                    // makes the conversion throw, and reading stops after this row.
                    Convert.ToUInt16(saAddress[iFileLineIdx]);
                }
                catch
                {
                    break;
                }
            }

            // Reached on every exit from the loop, whether all 256 rows were read or reading
            // stopped early.
            base.ReadData();
        }
        // Write data
        public override void WriteData()
        {
            // Any exception while writing is swallowed, so a failed row is dropped and the caller
            // is not told.
            try
            {
                for (int idxCsvFileLine = 0; idxCsvFileLine < saFileEepromLineValues.Length; idxCsvFileLine++)
                {
                    // The last column gets no trailing separator, so a data row has exactly the
                    // six separators ReadData counts.
                    if (idxCsvFileLine < (saFileEepromLineValues.Length - 1))
                    {
                        swCsvFileWrite.Write(saFileEepromLineValues[idxCsvFileLine].sVal + ";");
                    }
                    else
                    {
                        swCsvFileWrite.Write(saFileEepromLineValues[idxCsvFileLine].sVal);
                    }
                }
                swCsvFileWrite.WriteLine();
            }
            catch
            {
            }
        }
        public override void WriteHeader()
        {
            swCsvFileWrite.WriteLine("EEPROM Table TXP4000_1060G");
            for (int idxCsvFileLine = 0; idxCsvFileLine < saFileEepromLineValues.Length; idxCsvFileLine++)
            {
                // Unlike a data row, every name here is followed by a separator, including the
                // last.
                swCsvFileWrite.Write(saFileEepromLineValues[idxCsvFileLine].sValName + ";");
            }
            swCsvFileWrite.WriteLine();
        }
    }
}
