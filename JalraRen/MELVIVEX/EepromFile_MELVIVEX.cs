/*
 * Reads and writes a seven-column, semicolon-separated EEPROM table through the CsvFile base.
 * ReadData first skips two lines, the title and column-name lines that WriteHeader produces. From
 * each following row it keeps only the text before the first semicolon, in saAddress, and the text
 * after the last one, in saValue, counting the rows in uiDataCount. WriteData writes one row from
 * the sVal fields of saFileEepromLineValues, so those fields must hold the row's text before each
 * call.
 */
using System;
using System.Linq;

namespace JalraRen.MELVIVEX
{
    public class EepromFile_MELVIVEX : CsvFile
    {
        /// <summary>
        /// The order of these entries fixes the CSV column layout, and eFileEepromValueIdx gives
        /// each column's index. Seven columns mean six semicolons, the minimum ReadData requires
        /// per row.
        /// </summary>
        public FileEepromValue[] saFileEepromLineValues = new FileEepromValue[]
        {
            new FileEepromValue("Byte Location","NA",false),
            new FileEepromValue("Data","",false),
            new FileEepromValue("Data Type","",false),
            new FileEepromValue("Description","",false),
            new FileEepromValue("Content (Interp.)","",false),
            new FileEepromValue("Content (HEX)","",false),
            new FileEepromValue("Content (DEC)","",false) 
        };
        public enum eFileEepromValueIdx
        {
            eByteLoc = 0,
            eData = 1,
            eDataType = 2,
            eDescription =3,
            eContentInterp =4,
            eContentHex = 5,
            eContentDec = 6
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

        // Container for all data address
        public string[] saAddress;
        public string[] saValue;
        public UInt16 uiDataCount;

        public override void ReadData()
        {
            //read address + value and count how many arguments
            string sLine = null;
            // Fresh 256-entry arrays are made on each read, so no entries from an earlier file
            // remain. Rows past the 256th are never read.
            saAddress = new string[256];
            saValue = new string[256];

            //header:EEPROM Table, titles
            sLine = swCsvFileRead.ReadLine();
            sLine = swCsvFileRead.ReadLine();

            for (int i = 0; i < 256 && !swCsvFileRead.EndOfStream; i++)
            {
                UInt16 uiSemicolonCount = 0;
                sLine = null;
                // A cell holding a line break splits one row across several physical lines, so
                // lines are joined until the row has at least 6 semicolons, the count for 7
                // columns, or until end of file.
                do
                {
                    // ReadLine strips the line break, so a cell that is joined across lines loses
                    // it.
                    sLine += swCsvFileRead.ReadLine();
                    uiSemicolonCount = (UInt16)sLine.Count(x => x == ';');
                } while (uiSemicolonCount < saFileEepromLineValues.Length-1 && !swCsvFileRead.EndOfStream);
                // An incomplete row at end of file is not stored.
                if (uiSemicolonCount < saFileEepromLineValues.Length-1)
                    break;
                // Example: the row "5;a;b;c;d;e;12" gives the address "5" and the value "12" from
                // the last (DEC) column; the middle columns are discarded.
                saAddress[i] = sLine.Substring(0, sLine.IndexOf(";"));
                saValue[i] = sLine.Substring(sLine.LastIndexOf(";") + 1, sLine.Length - sLine.LastIndexOf(";") - 1);

                // The count is updated before the checks below, so a row that ends the loop is
                // still counted.
                uiDataCount = (UInt16)(i+1);      

                // If the first address is not "0", the read ends after that one row.
                if ((i == 0) && (saAddress[0] != "0"))
                    break;

                // Stops once the file is exhausted; the row just read has already been stored.
                if (swCsvFileRead.EndOfStream == true)
                    break;

                try
                {
                    // Only whether the parse succeeds matters, since its result is discarded. An
                    // address that is not a UInt16 number, such as text or "70000", ends the read.
                    System.Convert.ToUInt16(saAddress[i]);
                }
                catch (Exception)
                {
                    break;
                }              
            }
            base.ReadData();
        }

        /// <summary>
        /// Writes the seven sVal fields with a semicolon between each and none after the last, then
        /// ends the line. Any exception is swallowed, and the row may be left partly written.
        /// </summary>
        public override void WriteData()
        {
            try
            {              
                for (int i = 0; i < saFileEepromLineValues.Length; i++)
                {
                  if (i < saFileEepromLineValues.Length - 1)
                    swCsvFileWrite.Write(saFileEepromLineValues[i].sVal + ";");
                  else
                        swCsvFileWrite.Write(saFileEepromLineValues[i].sVal);
                }
                swCsvFileWrite.WriteLine();
            }
            catch (Exception)
            {
              
            }
        }

        /// <summary>
        /// Unlike WriteData, this puts a semicolon after every column name, the last included, and
        /// it catches no exceptions.
        /// </summary>
        public override void WriteHeader()
        {
            swCsvFileWrite.WriteLine("EEPROM Table MELVIVEX");
            for (int i = 0; i < saFileEepromLineValues.Length; i++)
            {
                swCsvFileWrite.Write(saFileEepromLineValues[i].sValName + ";");
            }
            swCsvFileWrite.WriteLine();
        }

    } // EepromFile_MELVIVEX
} // JalraRen.MELVIVEX
