/*
 * Reads and writes a semicolon-separated table of EEPROM bytes on the streams inherited from
 * CsvFile. ReadData skips two lines and then gathers up to 256 rows, joining physical lines until
 * a row has enough separators. For each row it keeps the first field in saAddress and the last in
 * saValue, and it sets uiDataCount after each row it keeps. WriteHeader writes a title line and
 * the column names, and WriteData writes the current sVal of each entry in saFileEepromLineValues
 * as one row, so the caller fills those entries before each call.
 */
using System;
using System.Linq;

namespace JalraRen.BPEU2510
{
    public class EepromFile_BPEU2510 : CsvFile
    {
        public string[] saAddress;
        public string[] saValue;
        public ushort uiDataCount;


        public enum eFileEepromValueIdx : int
        {
            eByteLoc = 0,
            eData = 1,
            eDataType = 2,
            eDescription = 3,
            eContentInterp = 4,
            eContentHex = 5,
            eContentDec = 6
        }

        // Current values stored in a file          
        public FileEepromValue[] saFileEepromLineValues = 
        {     
            new FileEepromValue("Byte Location", "NA", false),
            new FileEepromValue("Data", "", false),
            new FileEepromValue("Data Type", "", false),            
            new FileEepromValue("Description", "", false),
            new FileEepromValue("Content (Interp.)", "", false),
            new FileEepromValue("Content (HEX)", "", false),
            new FileEepromValue("Content (DEC)", "", false)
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


        public override void ReadData()
        {
            // Each call allocates fresh 256-slot arrays; entries past the last stored row stay
            // null.
            string[] sRaw = new string[256];
            saAddress = new string[256];
            saValue = new string[256];
            // Skip 2 lines
            sRaw[0] = swCsvFileRead.ReadLine();
            // The two skipped lines are the title and column-name lines that WriteHeader produces.
            sRaw[0] = swCsvFileRead.ReadLine();

            for (int i = 0; i < 256 && !swCsvFileRead.EndOfStream; i++)
            {
                ushort sc = 0;
                sRaw[i] = null;
                do
                {
                    // char count which is required for long lines
                    sRaw[i] = sRaw[i] + swCsvFileRead.ReadLine();
                    // A complete row has seven fields and therefore six semicolons. Fewer means a
                    // field held a line break, and the next physical line is appended with no
                    // separator: for example "3;0x41;byte;first" (3 semicolons) plus
                    // "half;A;0x41;65" gives six.
                    sc = (ushort)(sRaw[i].Count(x => x == ';'));
                }
                while (sc < (saFileEepromLineValues.Length - 1) && swCsvFileRead.EndOfStream == false);

                // An incomplete row at end of stream is not stored.
                if (sc < (saFileEepromLineValues.Length - 1)) break;

                saAddress[i] = sRaw[i].Substring(0, sRaw[i].IndexOf(";"));
                // The value is the text after the last semicolon, the Content (DEC) column. For
                // "5;x;y;z;w;0x1F;31" the address is "5" and the value is "31".
                saValue[i] = sRaw[i].Substring(sRaw[i].LastIndexOf(";") + 1, sRaw[i].Length - sRaw[i].LastIndexOf(";") - 1);
                
                uiDataCount = (ushort)(i + 1);

                // If the first row's address is not "0", reading stops with that one row counted.
                if (i == 0) { if (saAddress[0] != "0") break; }

                // End of file check
                if (swCsvFileRead.EndOfStream == true) break;
                //Try and convert the next read address index to a UINT. 
                try
                {
                    // The current row's address must parse as a number from 0 to 65535. A row that
                    // fails, such as one whose address is "Total", stays stored and counted, and
                    // reading ends.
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
                // Semicolons go between values only, so a written row has the six separators
                // ReadData counts.
                for (int i = 0; i < saFileEepromLineValues.Length; i++)
                {
                    if (i < (saFileEepromLineValues.Length - 1))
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
                
            }
            
        }

        public override void WriteHeader()
        {
            swCsvFileWrite.WriteLine("EEPROM Table BPEU2510");
            for (int i = 0; i < saFileEepromLineValues.Length; i++)
            {
                swCsvFileWrite.Write(saFileEepromLineValues[i].sValName + ";");
            }
            swCsvFileWrite.WriteLine();
        }
    }    


}
