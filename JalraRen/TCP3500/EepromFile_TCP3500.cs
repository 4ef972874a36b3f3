/*
 * Reads and writes an EEPROM table kept as a semicolon-separated CSV file with seven columns per
 * row. WriteHeader writes a title line and the column names. WriteData writes one row from the
 * sVal fields of saFileEepromLineValues, whose order follows eFileEepromValueIdx. ReadData skips
 * the two header lines, then collects up to 256 rows into parallel arrays: the text before the
 * first semicolon goes into saAddress and the text after the last one into saValue. uiDataCount
 * gives how many entries are filled.
 */
using System;
using System.Linq;
using System.ComponentModel;

namespace JalraRen.TCP3500
{
    public class EepromFile_TCP3500 : CsvFile
    {
        public enum eFileEepromValueIdx
        {
            eByteLoc = 0,
            eData = 1,
            eDataType = 2,
            eDescription = 3,
            eContentInterp = 4,
            eContentHex = 5,
            eContentDec = 6
        };
    
        public struct FileEepromValue
        {
            public string sValName;
            public string sVal;
            public bool bWriteEnable;

            public FileEepromValue(string _sValName, string _sVal, bool _bWriteEnable) {
                sValName = _sValName; sVal = _sVal; bWriteEnable = _bWriteEnable;
            }
        };

        /// <summary>
        /// Seven entries, so a full row has six separators; ReadData uses Length - 1 as that count.
        /// </summary>
        public FileEepromValue[] saFileEepromLineValues = new FileEepromValue[]
           {new FileEepromValue("Byte Location", "NA", false),
            new FileEepromValue("Data", "", false),
            new FileEepromValue("Data Type", "", false),
            new FileEepromValue("Description", "", false),
            new FileEepromValue("Content (Interp.)", "", false),
            new FileEepromValue("Content (HEX)", "", false),
            new FileEepromValue("Content (DEC)", "", false),
           };

        public string[] saAddress;
        public string[] saValue;
        public UInt16 uiDataCount = 0;

        /**********************************************/
        public override void ReadData()
        {
            string sLineRead = null;

            saAddress = new string[256];
            saValue = new string[256];

            sLineRead = swCsvFileRead.ReadLine();       //EEPROM Table TCP3500-1048G...
            sLineRead = swCsvFileRead.ReadLine();       //Verbose header

            for (int i = 0; i < 0x100 && !swCsvFileRead.EndOfStream; i++)             //0x100 = 256
            {      
                UInt16 uiCSVLineCount = 0;

                sLineRead = null;
                // A row can span several physical lines. They are joined without line breaks until
                // six semicolons are seen or the file ends, so "5;A;u8;Desc;" followed by
                // "x;0x12;18" joins to "5;A;u8;Desc;x;0x12;18".
                do
                {
                    //Save the lines until obtaining the 7 header items.
                    sLineRead += swCsvFileRead.ReadLine();
                    // The joined text is counted anew, and the end of file stops the join, so a
                    // truncated last row ends reading below.
                    uiCSVLineCount = (UInt16)(sLineRead.Count(x => x == (';')));

                }while (uiCSVLineCount < (saFileEepromLineValues.Length-1) && !swCsvFileRead.EndOfStream);

                if (uiCSVLineCount < (saFileEepromLineValues.Length - 1))
                    break;

                // From "5;A;u8;Desc;x;0x12;18" this yields address "5" and value "18", the decimal
                // content column.
                saAddress[i] = sLineRead.Substring(0, sLineRead.IndexOf(";"));
                saValue[i] = sLineRead.Substring(sLineRead.LastIndexOf(";") + 1, sLineRead.Length - sLineRead.LastIndexOf(";")-1); 

                // The count is raised before the checks below, so a row that stops reading is
                // still counted.
                uiDataCount = (UInt16)(i + 1);

                if ((i == 0) && (saAddress[0] != "0"))      //Hex section doesn't contain data. Abort reading.
                    break;

                //Detect end of CSV file or in case no message count being read. (For backward compatibility)
                if (swCsvFileRead.EndOfStream)
                        break;

                // A non-numeric or out-of-range address ends the loop after that row has already
                // been stored and counted.
                try{ Convert.ToUInt16(saAddress[i]);  }        //Not a number? Stop reading.
                catch { break; }
               
            }

            base.ReadData();
        }
        /**********************************************/
        public override void WriteData()
        {
            try
            {
                for (int i = 0; i < saFileEepromLineValues.Length; i++)
                {
                    // Separators go only between fields, so a data row has no trailing semicolon,
                    // unlike the header row.
                    if (i < (saFileEepromLineValues.Length - 1))
                        swCsvFileWrite.Write(saFileEepromLineValues[i].sVal + ";");
                    else
                        swCsvFileWrite.Write(saFileEepromLineValues[i].sVal);
                }
                swCsvFileWrite.WriteLine();
            }
            catch
            {
                ;//Some error.
            }
        }
        /**********************************************/
        public override void WriteHeader()
        {
            swCsvFileWrite.WriteLine("EEPROM Table TCP3500-1048G");

            for (int i = 0; i < saFileEepromLineValues.Length; i++)
            {
                swCsvFileWrite.Write(saFileEepromLineValues[i].sValName + ";");
            }

            swCsvFileWrite.WriteLine();
        }
    }

}
