/*
 * Reads and writes a semicolon-separated EEPROM table through the CsvFile base, one row per EEPROM
 * cell, with seven columns in the order of eFileEepromValueIdx. WriteHeader emits a title line and
 * the column names, and WriteData then emits one row from the sVal fields the caller has filled in
 * saFileEepromLineValues. ReadData skips those two header lines and, for each row, stores the
 * first column as the address and the last column as the value in saAddress and saValue. It counts
 * the rows in uiDataCount before handing over to base.ReadData.
 */
using System;
using System.Linq;
using System.Windows;

namespace JalraRen.TCP3500_1048G
{
    public class EepromFile_TCP3500_1048G : CsvFile
    {
        public enum eFileEepromValueIdx
        {
            eByteLoc = 0,
            eData,
            eDataType,
            eDescription,
            eContentInterp,
            eContentHex,
            eContentDec
        }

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
        /// <summary>
        /// Column template shared by header and row writing: sValName gives the heading, and sVal
        /// holds the current row's cell, which must be set before each WriteData call.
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

        public string[] saAddress;
        public string[] saValue;
        public UInt16 uiDataCount;

        public override void ReadData()
        {
            string sRead = null;

            // Fresh arrays on each read; at most 256 rows are kept, matching the loop bound below.
            saAddress = new string[256];
            saValue = new string[256];

            //Header line (read without data usage)
            sRead = swCsvFileRead.ReadLine(); //First read is to move into second line on table

            //Column names line (read without data usage)
            sRead = swCsvFileRead.ReadLine();

            //Only read until max Values possible on EEPROM, use sAddress for double check
            for (int ui = 0; ui < 256 && !swCsvFileRead.EndOfStream; ui++) 
            {
                UInt16 uiMaxValues = 0;
                sRead = null;

                // A field may contain a line break, so physical lines are joined until six
                // separators are seen or the stream ends. The count is taken anew over the whole
                // joined text.
                do
                {
                    // ReadLine strips the line break, so a field split over lines is joined
                    // without it. Appending to the initial null simply yields the first line.
                    sRead += swCsvFileRead.ReadLine();
                    uiMaxValues = (UInt16)sRead.Count(x => x == ';');//Count the separators read so far

                } while (uiMaxValues < saFileEepromLineValues.Length - 1 && !swCsvFileRead.EndOfStream);

                // A trailing fragment with fewer than six separators is not stored, and it ends
                // the read.
                if (uiMaxValues < saFileEepromLineValues.Length - 1)
                    break;

                    // The address is the text before the first ';' and the value is the text after
                    // the last one, the DEC column. For "3;x;uint8;desc;int;0x1F;31" this gives
                    // "3" and "31".
                    saAddress[ui] = sRead.Substring(0, sRead.IndexOf(";"));
                    saValue[ui] = sRead.Substring(sRead.LastIndexOf(";") + 1, sRead.Length - sRead.LastIndexOf(";") - 1);
                    uiDataCount = (UInt16)(ui + 1);

                    // A first row whose address is not "0" is still stored and counted
                    // (uiDataCount 1), and then reading stops.
                    if ((ui == 0)
                        && (saAddress[0] != "0"))
                    {
                        break;
                    }

                if(swCsvFileRead.EndOfStream)
                {
                    break;
                }

                // A row whose address is not a valid UInt16 stops the read, but that row has
                // already been stored and counted.
                try
                {
                    var x = Convert.ToUInt16(saAddress[ui]);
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
                for(int i = 0; i < saFileEepromLineValues.Length; i++)
                {
                    // Rows get a separator between cells but none after the last, while
                    // WriteHeader puts one after every name. Any exception while writing is
                    // swallowed.
                    if(i<saFileEepromLineValues.Length-1)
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
            catch { }
        }
        public override void WriteHeader()
        {
            swCsvFileWrite.WriteLine("EEPROM Table TCP3500_1048G");

            for (int i = 0; i < saFileEepromLineValues.Length; i++)
            {
                swCsvFileWrite.Write(saFileEepromLineValues[i].sValName + ";");
            }
            swCsvFileWrite.WriteLine();
        }
    }
}
