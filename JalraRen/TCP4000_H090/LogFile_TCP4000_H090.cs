using System;

using System.IO;


namespace JalraRen.TCP4000_H090
{
    /**
     *  This class holds data specific to the MeasureLog.csv file
     *      It contains...
     *          variables           - holds any data necessary for purpose of this file AND to be written to the file
     *          Write Function      - appends the current contents of the LogFile_TCP4000_H090 to the LogFile_TCP4000_H090 in .csv format
     *          Write Header Funct  - writes the header for the log file
     * */
    public class LogFile_TCP4000_H090 : CsvFile
    {
        /*
         *  Data Log variables
         */
        public string[] saLogFileData;

        //Enums
        public enum eFileLogValueIdx
        {
            /// <summary>
            /// These indexes follow the order of saFileLogValues; adding a column means changing
            /// both in step.
            /// </summary>
            eTime = 0,
            eVinL12,
            eVinL23,
            eVinL31,
            eFreqL12,
            eFreqL23,
            eFreqL31,
            eTamb,
            eVout,
            eIout,
            ePout,
            eVint,
            eVref,
            eTsec,
            eStatus,
            eError1,
            eError2,
            eWarning1,
            ePSUControlWord
        };

        //Structures
        public struct FileLogValue
        {
            public string sValName;
            public string sVal;
            public bool bWriteEnable;

            public FileLogValue(string _sValName, string _sVal, bool _bWriteEnable)
            {
                this.sValName = _sValName;
                this.sVal = _sVal;
                this.bWriteEnable = _bWriteEnable;
            }
        };

        //Variables
        public FileLogValue[] saFileLogValues = new FileLogValue[19]
        {

            new FileLogValue("Time", "NA", false),
            new FileLogValue("VinL12 [Vac]", "NA", false),
            new FileLogValue("VinL23 [Vac]", "NA", false),
            new FileLogValue("VinL31 [Vac]", "NA", false),
            new FileLogValue("FreqL12 [Hz]", "NA", false),
            new FileLogValue("FreqL23 [Hz]", "NA", false),
            new FileLogValue("FreqL31 [Hz]", "NA", false),
            new FileLogValue("Tamb [degC]", "NA", false),
            new FileLogValue("Vout [V]", "NA", false),
            new FileLogValue("Iout [A]", "NA", false),
            new FileLogValue("Pout [W]", "NA", false),
            new FileLogValue("Vint [V]", "NA", false),
            new FileLogValue("Vref [mV]", "NA", false),
            new FileLogValue("Tsec [degC]", "NA", false),
            new FileLogValue("Status", "NA", false),
            new FileLogValue("Error1", "NA", false),
            new FileLogValue("Error2", "NA", false),
            new FileLogValue("Warning1", "NA", false),
            new FileLogValue("PSU ControlWord", "NA", false)
        };

        //Constructors
        public LogFile_TCP4000_H090()
        {
        }

        /// <summary>
        /// sExtension is not used; only the path is stored.
        /// </summary>
        public LogFile_TCP4000_H090(string sPath, string sExtension)
        {
            // Sized to match saFileLogValues, 19 entries.
            saLogFileData = new string[this.saFileLogValues.Length];

            this.sFilePath = sPath;
           
        }

        //Functions

        //Write Data to File    
        public override void WriteData()
        {

            try
            {
                //calculate system time
                this.saFileLogValues[(UInt16)eFileLogValueIdx.eTime].sVal = DateTime.Now.ToLongTimeString() + ":" + DateTime.Now.Millisecond.ToString("000");

                //write Data with semicolon delimiter
                for (int uiLoopLimit = 0; uiLoopLimit < this.saFileLogValues.Length; uiLoopLimit++ )
                {
                    // Every value ends with a semicolon, so each row has 19 separators and ends
                    // with an empty field.
                    swCsvFileWrite.Write(this.saFileLogValues[uiLoopLimit].sVal + ";");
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
            // The file is opened and closed here. WriteData uses the writer without opening it, so
            // the caller must open the file before writing rows.
            OpenFile(true);
            
            //Header Line - Specifies Date when This File Was Created
            swCsvFileWrite.WriteLine(DateTime.Today.ToShortDateString());

            //Write Header
            for (int uiLoopLimit = 0; uiLoopLimit < this.saFileLogValues.Length; uiLoopLimit++)
            {
                swCsvFileWrite.Write(this.saFileLogValues[uiLoopLimit].sValName + ";");
            }

            //go to new line
            swCsvFileWrite.WriteLine();

            //Close file
            CloseFile();

        }
    }
}
