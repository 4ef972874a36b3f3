namespace JalraRen.TestDev
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Windows.Forms;
    using System.Windows;
    using JalraRen;
    using System.ComponentModel;


    /// <summary>
    /// Reads and writes one EEPROM table as a semicolon-separated file of seven columns, up to 256
    /// rows.
    /// </summary>
    public class EepromFile_TestDev : CsvFile
    {
        public string[] saAddress;
        public string[] saValue;
        public ushort uiDataCount;
        public FileEepromValue[] saFileEepromLineValues =
      {
            new FileEepromValue("Byte Location","NA",false),
            new FileEepromValue("Data","",false),
            new FileEepromValue("Data Type","", false),
            new FileEepromValue("Description","",false),
            new FileEepromValue("Content (Interp.)","",false),
            new FileEepromValue("Content (HEX)","",false),
            new FileEepromValue("Content (DEC)","",false)
        };
        public struct FileEepromValue
        {
            public string sValName;
            public string sVal;
            public bool bWriteEnable; //Data that is relevent to be written to file
            public FileEepromValue(string _sValName, string _sVal, bool _bWriteEnable)
            {
                sValName = _sValName;
                sVal = _sVal;
                bWriteEnable = _bWriteEnable;
            }
        }

        public enum eFileEepromValueIdx : int
        {
            eByteLoc,
            eData,
            eDataType,
            eDescription,
            eContentInterp,
            eContentHex,
            eContentDec
        }
        public override void ReadData()
        {
            string sLines = null;

            // Fixed at 256 entries; uiDataCount tells how many were filled.
            saAddress = new string[256];
            saValue = new string[256];

            //Eliminate Title and Header
            sLines = swCsvFileRead.ReadLine(); //Table name line
            sLines = swCsvFileRead.ReadLine(); //Header line

            for (int iLoopCount = 0; iLoopCount < 256 && !swCsvFileRead.EndOfStream; iLoopCount++)
            {
                ushort uValuesIdx = 0;
                sLines = null;
                // A row may span several physical lines, so lines are joined until six separators
                // are found, one fewer than the seven columns, or the stream ends.
                do
                {
                    sLines = sLines + swCsvFileRead.ReadLine(); //Concatenate lines
                    uValuesIdx = (ushort)sLines.Count(x => x == ';'); //Count number of separators
                } while ((uValuesIdx < (saFileEepromLineValues.Length - 1)) && !swCsvFileRead.EndOfStream);
                if (sLines.IndexOf(';') < 0)
                {
                    //A line with no separator ends the table
                    break;
                }
                //For single row, read first and last values only
                saAddress[iLoopCount] = sLines.Substring(0, sLines.IndexOf(';'));
                // Only the first column (address) and the last column are kept; with
                // "5;a;b;c;d;e;7" the address is "5" and the value is "7".
                saValue[iLoopCount] = sLines.Substring(sLines.LastIndexOf(';') + 1, (sLines.Length - sLines.LastIndexOf(';') - 1));
                // Counts the row just read, so a row that ends the loop still counts; a bad first
                // address gives a count of 1.
                uiDataCount = (ushort)(iLoopCount + 1);
                if (iLoopCount == 0)
                {
                    // The table must start at address "0"; otherwise reading stops after the first
                    // row.
                    if (saAddress[0] != "0")
                    {
                        //break if the first address is not zero
                        break;
                    }
                }
                if (swCsvFileRead.EndOfStream)
                {
                    //Check if reached end of file, if so exit
                    break;
                }
                try
                {
                    // A non-numeric address or one above 65535 ends the table; that row is still
                    // counted in uiDataCount.
                    Convert.ToUInt16(saAddress[iLoopCount]);
                }
                catch
                {
                    //Check if value can be converted to a number (i.e. is data), else exit
                    break;
                }
            }
            base.ReadData();
        }

        /// <summary>
        /// Writes one row from the sVal fields in column order, with no separator after the last;
        /// write errors are swallowed.
        /// </summary>
        public override void WriteData()
        {
            try
            {
                for (int i = 0; i < saFileEepromLineValues.Length; i++)
                {
                    if (i < (saFileEepromLineValues.Length - 1))
                    {
                        swCsvFileWrite.Write(saFileEepromLineValues[i].sVal + ";");
                    }
                    else
                    {
                        //No separator at end of line
                        swCsvFileWrite.Write(saFileEepromLineValues[i].sVal);
                    }
                }
                //Write line terminator
                swCsvFileWrite.WriteLine();
            }
            catch
            {
            }
        }


        /// <summary>
        /// The title line and the header are written with a trailing separator after every name,
        /// unlike the data rows.
        /// </summary>
        public override void WriteHeader()
        {
            //Write header File
            swCsvFileWrite.WriteLine("EEPROM Table TestDev");
            for (int i = 0; i < saFileEepromLineValues.Length; i++)
            {
                swCsvFileWrite.Write(saFileEepromLineValues[i].sValName + ";");
            }
            //Write line terminator
            swCsvFileWrite.WriteLine();
        }
    }
}
