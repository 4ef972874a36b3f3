/*
 * Reads and writes an EEPROM table as a semicolon-separated CSV file with seven columns, whose
 * order comes from saFileEepromLineValues and is named by eFileEepromValueIdx. WriteHeader writes
 * a title line and a row of column names, and WriteData writes one row from the sVal fields.
 * ReadData skips those same two lines and then reads up to 256 rows, keeping only each row's first
 * column as the address and its last column as the value.
 */
using System;
using System.Linq;

namespace JalraRen.TXP4000_1110G
{
    public class EepromFile_TXP4000_1110G : CsvFile
    {
        //Log File Values
        public string[] saAddress;
        public string[] saValue;
        public ushort uiDataCount;

        public enum eFileEepromValueIdx
        {
            eByteLoc = 0,
            eData,
            eDataType,
            eDescription,
            eContentInterp,
            eContentHex,
            eContentDec
        };

        public struct FileEepromValue
        {
            public string sValName;     //File log value(Column) title
            public string sVal;        //Every time the data need to be saved on the file, this value will be written in the csv format
            public bool bWriteEnable;   //Defines if the above value need to saved in the file or not.

            public FileEepromValue(string _sValName, string _sVal, bool _bWriteEnable)
            {
                sValName = _sValName;
                sVal = _sVal;
                bWriteEnable = _bWriteEnable;
            }
        }

        /// <summary>
        /// The number of entries sets how many separators ReadData expects in each row: seven
        /// columns mean six semicolons.
        /// </summary>
        public FileEepromValue[] saFileEepromLineValues = new[] 
        {
            new FileEepromValue("Byte Location", "NA", false),
            new FileEepromValue("Data", "", false),
            new FileEepromValue("Data Type", "", false),
            new FileEepromValue("Description", "", false),
            new FileEepromValue("Content (Interp.)", "" ,false),
            new FileEepromValue("Content (HEX)", "" ,false),
            new FileEepromValue("Content (DEC)", "" ,false)
        };

        public override void ReadData()
        {
            string line = null;
            
            saAddress = new string[256];
            saValue = new string[256];

            line = swCsvFileRead.ReadLine();         //Skip this line.  Table name.
            line = swCsvFileRead.ReadLine();         //Skip this line.  Table header.

            // A row may span several physical lines, so the inner loop joins them until six
            // separators have been counted. The parts are joined without a line break between
            // them.
            for (int i = 0; i < 256 && !swCsvFileRead.EndOfStream; i++)
            {
                ushort uiSeperatorCount = 0;

                line = null;
                do
                {
                    string part = swCsvFileRead.ReadLine();
                    // A row cut off by the end of the file ends reading.
                    if (part == null) break;
                    line += part;
                    uiSeperatorCount += (ushort)part.Count(x => x == ';');
                } while (uiSeperatorCount < saFileEepromLineValues.Length - 1);       //Read data from csv file till the last seperator.
                // If the file ended in the middle of a row, reading stops before anything is
                // stored, and uiDataCount keeps the previous count.
                if (uiSeperatorCount < saFileEepromLineValues.Length - 1) break;
                
                // Example: the row "5;a;b;c;d;e;42" gives the address "5", taken before the first
                // semicolon, and the value "42", taken after the last one; the middle columns are
                // dropped.
                saAddress[i] = line.Substring(0, line.IndexOf(";"));
                saValue[i] = line.Substring(line.LastIndexOf(";") + 1, line.Length - line.LastIndexOf(";") - 1);

                // The row is counted before the checks below, so a row that stops reading (first
                // address not "0", end of file, or an address that is not a number) is still
                // included.
                uiDataCount = (ushort)(i + 1);

                // Reading must start at address "0"; if it does not, reading ends with only that
                // first row stored.
                if ((i == 0) && (saAddress[0] != "0"))
                {
                    break;
                }

                if (swCsvFileRead.EndOfStream == true)
                {
                    break;
                }

                // An address that does not parse as a 16-bit unsigned number, such as text or a
                // value over 65535, ends reading.
                try
                {
                    Convert.ToUInt16(saAddress[i]);
                }
                catch
                {
                    break;
                }
            }

            base.ReadData();
        }

        public override void WriteData()
        {
            try
            {
                for (int i = 0; i < saFileEepromLineValues.Length; i++)
                {
                    if (i < saFileEepromLineValues.Length - 1)
                    {
                        // Values are joined with semicolons and the last one gets none, so each
                        // row has exactly the six separators ReadData counts.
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
                //nothing to do...
            }
            
        }

        public override void WriteHeader()
        {
            swCsvFileWrite.WriteLine("EEPROM Table TXP4000_1110G");

            for (int i = 0; i < saFileEepromLineValues.Length; i++)
            {
                // Unlike WriteData, this puts a semicolon after every name, including the last;
                // ReadData skips this line whole, so the extra separator does no harm.
                swCsvFileWrite.Write(saFileEepromLineValues[i].sValName + ";");
            }
            swCsvFileWrite.WriteLine();
        }
    }
}
