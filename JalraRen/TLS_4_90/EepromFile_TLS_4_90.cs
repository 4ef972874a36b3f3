/*
 * Reads and writes the EEPROM table as semicolon-separated text for Device_TLS_4_90's import and
 * export. WriteHeader emits a title line and a line of the seven column names, and WriteData emits
 * one row from the current sVal entries. ReadData skips those two lines, then collects address and
 * value per row into saAddress and saValue, with uiDataCount telling how many slots are filled.
 */
using System;
using System.Linq;
using System.IO;

using GARDEREX_Library;
using System.Windows;

namespace JalraRen.TLS_4_90
{
    public class EepromFile_TLS_4_90 : CsvFile
    {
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

        #region Structuring for EEPROM in file
        public struct FileEepromValue
        {
            public string sValName;
            public string sVal;
            public Boolean bWriteEnable;

            public FileEepromValue(string _sValName, string _sVal, Boolean _bWriteEnable)
            {
                sValName = _sValName;
                sVal = _sVal;
                bWriteEnable = _bWriteEnable;
            }
        }
        #endregion

        #region EEPROM File Strings
        /// <summary>
        /// Column order matches eFileEepromValueIdx, so the enum values index this array.
        /// </summary>
        public FileEepromValue[] saFileEepromLineValues = new FileEepromValue[]
        {
            new FileEepromValue(    "Byte Location",        "NA",            false),
            new FileEepromValue(    "Data",                 "",              false),
            new FileEepromValue(    "Data Type",            "",              false),  
            new FileEepromValue(    "Description",          "",              false),
            new FileEepromValue(    "Content (Interp.)",    "",              false),
            new FileEepromValue(    "Content (HEX)",        "",              false),
            new FileEepromValue(    "Content (DEC)",        "",              false),
        };
        #endregion

        #region CSV File Values Stringsconst
        public string[] saAddress;
        public string[] saValue;
        public UInt16 uiDataCount;

        const string csvSeperator = ";";
        #endregion

        #region Functions
        public override void ReadData()
        {
            string csvData = null;

            // Up to 256 rows are read, matching the array size.
            saAddress = new string[256];
            saValue = new string[256];

            // Revision
            csvData = swCsvFileRead.ReadLine();

            // Note
            csvData = swCsvFileRead.ReadLine();

            // EEPROM Data
            for (int i = 0; i < 256 && !swCsvFileRead.EndOfStream; i++)
            {
                UInt16 uiLineCnt = 0;
                csvData = null;
                // A row may span several physical lines. Lines are joined without their line
                // breaks until at least six separators, one fewer than the column count, have been
                // seen.
                do
                {
                    string csvPart = swCsvFileRead.ReadLine();
                    if (csvPart == null) break;
                    csvData += csvPart;
                    uiLineCnt += (UInt16)csvPart.Count(x => x == csvSeperator[0]);
                }
                while (uiLineCnt < saFileEepromLineValues.Length - 1);  // Poll till all entrys are readed, looking for the ";"
                // The stream ended before a full row, so reading stops without counting it.
                if (uiLineCnt < saFileEepromLineValues.Length - 1) break;

                // The address is the text before the first separator and the value is the text
                // after the last; for example, "5;;;;;A;10" gives "5" and "10".
                saAddress[i] = csvData.Substring(0, csvData.IndexOf(csvSeperator));
                saValue[i] = csvData.Substring(csvData.LastIndexOf(csvSeperator) + 1, csvData.Length - (csvData.LastIndexOf(csvSeperator)) - 1);

                // Look if EOF is reached
                uiDataCount = (UInt16)(i + 1);
                // uiDataCount is set before these checks, so the row that ends the loop is still
                // counted. Reading stops after the first row if its address is not "0", or after
                // the row that reaches the end of the stream.
                if ((i == 0 && saAddress[0] != "0") || swCsvFileRead.EndOfStream)  //Escape out if no data arrived from EEprom
                    break;

                try
                {
                    // An address that does not parse as a UInt16 ends the loop, and that row stays
                    // counted.
                    Convert.ToUInt16(saAddress[i]);
                }
                catch
                {
                    break;          //EOF reached
                }
            }

            base.ReadData();
        }

        /// <summary>
        /// Separators go between values only, six per row; any write exception is swallowed.
        /// </summary>
        public override void WriteData()
        {
            try
            {
                for (int i = 0; i < saFileEepromLineValues.Length; i++)
                {
                    if (i < saFileEepromLineValues.Length - 1)
                        swCsvFileWrite.Write(saFileEepromLineValues[i].sVal + csvSeperator);
                    else
                        swCsvFileWrite.Write(saFileEepromLineValues[i].sVal);
                }
                swCsvFileWrite.WriteLine();
            }
            catch
            {

            }
        }

        /// <summary>
        /// Every column name is followed by a separator, the last one too, so this line has seven.
        /// </summary>
        public override void WriteHeader()
        {
            swCsvFileWrite.WriteLine("EEPROM Table TLS_4_90");
            #region Table Header
            for (int i = 0; i < saFileEepromLineValues.Length; i++)
            {
                swCsvFileWrite.Write(saFileEepromLineValues[i].sValName + csvSeperator);
            }
            swCsvFileWrite.WriteLine();
            #endregion
        }
        #endregion
    }
}
