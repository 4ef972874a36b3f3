using System;
using System.Linq;
using System.Windows;

namespace JalraRen.PULSE_LOAD
{
    /// <summary>
    /// EEPROM table file: a title line, a header line, then one semicolon-separated row of seven
    /// columns per address.
    /// </summary>
    public class EepromFile_PULSE_LOAD : CsvFile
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
        /// <summary>
        /// The order must match saFileEepromLineValues, since these values are used as indexes into
        /// it.
        /// </summary>
        public enum eFileEepromValueIdx
        {
            eByteLoc,
            eData,
            eDataType,
            eDescription,
            eContentInterp,
            eContentHex,
            eContentDec
        }
        /// <summary>
        /// The sVal of each entry is what WriteData writes for the current row.
        /// </summary>
        public FileEepromValue[] saFileEepromLineValues = new FileEepromValue[]
        {
            new FileEepromValue("Byte Location","NA",false),
            new FileEepromValue("Data",        "",false),
            new FileEepromValue("Data Type",   "",false),
            new FileEepromValue("Description", "",false),
            new FileEepromValue("Content (Interp.)","",false),
            new FileEepromValue("Content (HEX)",    "",false),
            new FileEepromValue("Content (DEC)",    "",false)
            
        };
        public string[] saAddress;
        public string[] saValue;

        public ushort uiDataCount;

        //*******************************************************************************/
        //* Method: ReadData
        //* Description: reads data of file
        //* Date: 19.05.22
        //*******************************************************************************/
        public override void ReadData() //<- this override function read CSV file
        {
            string sCsvFileLine = null;
            // The arrays are reallocated on each read, so an earlier read is discarded; slots past
            // uiDataCount stay null.
            saAddress = new string[256];        // creates eeprom addresses of 256 size
            saValue = new string[256];          //  creates eeprom values of 256 size

            // These two lines match what WriteHeader writes and are skipped unparsed.
            sCsvFileLine = swCsvFileRead.ReadLine(); // Dummy read for file title
            sCsvFileLine = swCsvFileRead.ReadLine(); // Dummy read for file header

            for (int idx = 0; idx < 256 && !swCsvFileRead.EndOfStream; idx++) // loop for reading 256 eeprom data
            {
                ushort usSemicloncnt = 0;   // counter for the semicolons read

                sCsvFileLine = null; // clears the line buffer

                // Physical lines are joined until at least six semicolons, one fewer than the
                // column count, have been counted, so a field holding a line break is rejoined.
                // ReadLine drops the line break, so the joined parts run together.
                do
                {
                    sCsvFileLine += swCsvFileRead.ReadLine();   // stores the line values from CSV file in sCsvFileLine
                    usSemicloncnt = (ushort)sCsvFileLine.Count(x => x == ';'); // counts the semi coloumn

                } while ((usSemicloncnt < (saFileEepromLineValues.Length) - 1) && !swCsvFileRead.EndOfStream); // checks the semi coloumn count
                if (sCsvFileLine.IndexOf(";") < 0) // a line with no separator ends the table
                {
                    break;
                }
                // The address is the first field and the value the last (decimal content). For
                // example "5;x;u8;d;A;41;65" gives address "5" and value "65".
                saAddress[idx] = sCsvFileLine.Substring(0, (sCsvFileLine.IndexOf(";"))); // parces the values before the first semicolon from string
                saValue[idx] = sCsvFileLine.Substring((sCsvFileLine.LastIndexOf(";")) + 1, sCsvFileLine.Length - (sCsvFileLine.LastIndexOf(";")) - 1); // parces the values after the last semicolon from string
                // This is counted before the break checks, so the row that ends reading is still
                // stored and counted.
                uiDataCount = (ushort)(idx + 1);

                // Reading stops after the first row when its address is not exactly "0", or after
                // the row that reaches end of file.
                if ((0 == idx) && (saAddress[0] != "0") || (false != swCsvFileRead.EndOfStream)) // breaks the loops if address value != 0 or end of stream
                {
                    break;
                }
                else
                {
                    try
                    {
                        ushort l;
                        // An address that does not convert to a ushort (0 to 65535) ends reading,
                        // and that row is already stored and counted.
                        l = System.Convert.ToUInt16(saAddress[idx]); // tries to validate the address while storing
                    }
                    catch
                    {
                        break;
                    }
                }
            }
            base.ReadData(); // calls the base class of Read Data
        }

        //*******************************************************************************/
        //* Method: WriteData
        //* Description: writes data of file
        //* Date: 19.05.22
        //*******************************************************************************/
        public override void WriteData()    //<- this override function writes data to file
        {
            // Errors while writing are caught here and not passed to the caller.
            try
            {
                for (int j = 0; j < (saFileEepromLineValues.Length); j++) // loop for storing the EEPROM data to CSV file
                {
                    // Seven fields with six separators and none after the last, which is the
                    // semicolon count ReadData waits for.
                    if (j < (saFileEepromLineValues.Length) - 1) // checks for end of string 
                    {
                        swCsvFileWrite.Write(saFileEepromLineValues[j].sVal + ";"); // writes EEPROM values till last string and adds semi coloumn to the file
                    }
                    else
                    {
                        swCsvFileWrite.Write(saFileEepromLineValues[j].sVal);  // writes the last EEPROM value without semicoloumn
                    }
                }
                swCsvFileWrite.WriteLine(); // ends the line of the CSV file
            }
            catch
            {
            }
        }

        //*******************************************************************************/
        //* Method: WriteHeader
        //* Description: writes header of the file
        //* Date: 19.05.22
        //*******************************************************************************/
        public override void WriteHeader()  //<- this override function writes header to the CSV file
        {
            swCsvFileWrite.WriteLine("EEPROM Table PULSE_LOADG"); // writes file title in CSV
            for (int j = 0; j < (saFileEepromLineValues.Length); j++) 
            {
                // Every column name is followed by a semicolon, the last one included; ReadData
                // skips this line, so the extra separator has no effect there.
                swCsvFileWrite.Write(saFileEepromLineValues[j].sValName + ";"); // writes the EEPROM header strings sepereated by semicoloumn until end of line
            }
            swCsvFileWrite.WriteLine(); // writes header line
        }
    }
}
