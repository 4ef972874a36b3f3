using System;
using System.Linq;

using System.IO;

namespace JalraRen.TCP4000_H090
{
    /**
     *  This class holds data specific to the EEPROM Data Log Files
     *      It contains...
     *          variables           - holds any data necessary for purpose of this file AND to be written to the file
     *          Read Function       - reads the contents of the EEPROM Data Log file in .csv formatt
     *          Write Function      - appends the current contents of the Log File data variable to the Log File in .csv format
     *          Write Header Funct  - writes the header for the log file
     * */
    public class EepromFile_TCP4000_H090 : CsvFile
    {
        //EEP file variables
        public string[] saAddress;  //Holds address
        /// <summary>
        /// Filled by ReadData with the last field of each row, one entry per row read.
        /// </summary>
        public string[] saValue;    //Holds EEP Value
        /// <summary>
        /// Number of rows stored by the last ReadData, at most 256.
        /// </summary>
        public UInt16 uiDataCount; 
   

        //Enums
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

        //Structures
        public struct FileEepromValue
        {
            public string sValName;
            public string sVal;
            public bool bWriteEnable;

            public FileEepromValue(string _sValName, string _sVal, bool _bWriteEnable)
            {
                this.sValName = _sValName;
                this.sVal = _sVal;
                this.bWriteEnable = _bWriteEnable;
            }
        };


        //Variables
        public FileEepromValue[] saFileEepromLineValues = new FileEepromValue[7]
        {

            new FileEepromValue("Byte Location", "NA", false),
            new FileEepromValue("Data", "", false),
            new FileEepromValue("Data Type", "", false),
            new FileEepromValue("Description", "", false),
            new FileEepromValue("Content (Interp.)", "", false),
            new FileEepromValue("Content (HEX)", "", false),
            new FileEepromValue("Content (DEC)", "", false),
        };


        //Functions
        
        //Read File
        public override void ReadData()
        {
            //open file
            string uiLineData = null;

            //Create Storage Arrays - TCP4000 H090 EEPROM Map consists of 256 Bytes
            saAddress = new string[256];
            // The arrays are built new on every read, so rows left from an earlier file are
            // dropped.
            saValue = new string[256];

            // The first two lines are the device line and the column names written by WriteHeader,
            // so they are skipped.
            uiLineData = this.swCsvFileRead.ReadLine(); //Header 1 - device
            uiLineData = this.swCsvFileRead.ReadLine(); //Header 2 - variables


            for (UInt16 uiLoopLimit = 0; uiLoopLimit < 256 && !this.swCsvFileRead.EndOfStream; uiLoopLimit++)
            {
                //csv semicolon delimited
                UInt16 uiSemiColonCount = 0;
                uiLineData = null;
                // A row may span several physical lines; lines are joined until six semicolons are
                // seen, one fewer than the seven columns. A row is then "address;...;decimal".
                do
                {
                    string uiLinePart = this.swCsvFileRead.ReadLine();
                    // ReadLine returns null at end of file, so a stream that ends mid-row ends
                    // the read.
                    if (uiLinePart == null) break;
                    uiLineData += uiLinePart;
                    uiSemiColonCount += (UInt16)uiLinePart.Count(x => x == ';');
                } while (uiSemiColonCount < (this.saFileEepromLineValues.Length - 1));
                if (uiSemiColonCount < (this.saFileEepromLineValues.Length - 1)) break;
                
                /**
                 * Get the value (Decimal format)
                 */
                saAddress[uiLoopLimit]  = uiLineData.Substring(0, uiLineData.IndexOf(";"));
                // The last field is kept as the value, taken as the text after the final
                // semicolon.
                saValue[uiLoopLimit]    = uiLineData.Substring(uiLineData.LastIndexOf(";")+1, uiLineData.Length - uiLineData.LastIndexOf(";")-1);

                // Set before the exit checks, so a row that ends the read still counts.
                uiDataCount = (UInt16)(uiLoopLimit+1);

                /**
                 * Exit conditions for the next loop
                 */
                //if our first address is not 0, something is wrong with the file, exit
                if (uiLoopLimit == 0 && (saAddress[0] != "0"))
                {
                    // A first address other than "0" stops the read after one row, leaving
                    // uiDataCount at 1.
                    break;
                }
                //if we have reached the end of the file, exit
                if (swCsvFileRead.EndOfStream)
                {
                    break;
                }
                // A non-numeric address stops the read; the row is already stored and counted by
                // then.
                try
                {
                    //if our read location is not an integer, exit
                    UInt16 uiDummy = Convert.ToUInt16(saAddress[uiLoopLimit]);
                }
                catch
                {
                    break;
                }
                
            }

            //Execute Base
            base.ReadData();
        }

        //Write Data to File    
        public override void WriteData()
        {

            try
            {
                //write Data with semicolon delimiter
                for (int uiLoopLimit = 0; uiLoopLimit < this.saFileEepromLineValues.Length; uiLoopLimit++ )
                {
                    // The last field gets no trailing semicolon, so each row has six separators,
                    // which ReadData relies on.
                    if (uiLoopLimit < (this.saFileEepromLineValues.Length-1))
                    {
                        swCsvFileWrite.Write(this.saFileEepromLineValues[uiLoopLimit].sVal + ";");
                    }
                    else
                    {
                        swCsvFileWrite.Write(this.saFileEepromLineValues[uiLoopLimit].sVal);
                    }
                }
                
                //go to new line
                swCsvFileWrite.WriteLine(); 
            }
            catch
            {
                //file write failed
            }
        }

        //Writes Header
        public override void WriteHeader()
        {
            
            //Header Line - Specifies Device
            swCsvFileWrite.WriteLine( "EEPROM Table TCP4000_H090");

            //Writes Header
            for (int uiLoopLimit = 0; uiLoopLimit < this.saFileEepromLineValues.Length; uiLoopLimit++)
            {
                // Unlike data rows, every header name ends with a semicolon, including the last
                // one.
                swCsvFileWrite.Write(this.saFileEepromLineValues[uiLoopLimit].sValName + ";");
            }

            //go to new line
            swCsvFileWrite.WriteLine(); 

        }
    }
}
