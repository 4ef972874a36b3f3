/*
 * Saves and loads a device memory table as semicolon-separated text, and writes a
 * semicolon-separated measurement log. For the table, WriteHeader writes a title line and a
 * column-name line, and each WriteData call then writes one row from the sVal of every
 * saFileEepromLineValues entry. ReadData skips those two lines and keeps each row's first field as
 * an address and its last field as a value. For the log, WriteHeader opens and closes the file
 * itself, while each WriteData call appends one row to a file the caller has already opened.
 */
using System;
using System.Linq;

namespace JalraRen.TCP3500_1048S545G
{
    /// <summary>
    /// Reads and writes the memory table as semicolon-separated text with seven columns per row, in
    /// the order of saFileEepromLineValues.
    /// </summary>
    public class EepromFile_TCP3500_1048S545G : CsvFile
    {
        /// <summary>
        /// ReadData fills entry x with row x's first field, the address text; saValue's entry x
        /// gets that row's last field. Both arrays hold at most 256 rows.
        /// </summary>
        public string[] saAddress;
        public string[] saValue;
        /// <summary>
        /// ReadData does not reset this at its start, so it keeps its previous value when no row is
        /// stored.
        /// </summary>
        public ushort uiDataCount;
        
        /// <summary>
        /// WriteHeader writes sValName as the column title and WriteData writes sVal as the cell;
        /// ReadData uses neither.
        /// </summary>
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
        /// The column order is the row's field order, and its length sets how many semicolons
        /// make a complete row.
        /// </summary>
        public FileEepromValue[] saFileEepromLineValues = new FileEepromValue[] {
		    new FileEepromValue("Byte Location", "NA", false),
        	new FileEepromValue("Data", "", false),
	        new FileEepromValue("Data Type", "", false),
            new FileEepromValue("Description", "", false),
            new FileEepromValue("Content (Interp.)", "", false),
            new FileEepromValue("Content (HEX)", "", false),
            new FileEepromValue("Content (DEC)", "", false)
        };

        public override void ReadData()
        {
            String sLine = null;
            
            saAddress = new string[256];
            saValue = new string[256];

            // These two lines are the title and column-name lines that WriteHeader writes, so they
            // are dropped.
            sLine = swCsvFileRead.ReadLine();
            sLine = swCsvFileRead.ReadLine();
            

                    
            for (int x = 0; x < 256 && !swCsvFileRead.EndOfStream; x++)
            {
                ushort uiDelimiterCount=0;
                sLine = null;
                // A field may hold a line break, so physical lines are joined until the row has
                // six semicolons. For example, a row split over two lines with 3 and 3 semicolons
                // is joined into one. A row cut off by the end of the stream ends reading.
                do
                {
                    sLine += swCsvFileRead.ReadLine();
                    uiDelimiterCount = (ushort)sLine.Count(c => c == ';');
                }
                while (uiDelimiterCount < saFileEepromLineValues.Length - 1 && !swCsvFileRead.EndOfStream);

                // Fewer than six semicolons means the stream ended in the middle of a row; that
                // row is neither stored nor counted.
                if (uiDelimiterCount < saFileEepromLineValues.Length - 1)
                    break;

                saAddress[x] = sLine.Substring(0, sLine.IndexOf(";"));
                // The last field is the DEC column. For "0;;;;;41;65" the address is "0" and the
                // value is "65".
                saValue[x] = sLine.Substring(sLine.LastIndexOf(";") + 1, sLine.Length - sLine.LastIndexOf(";") - 1);
                uiDataCount = Convert.ToUInt16(x + 1);
                // The row is already stored and counted when these checks run, so they only decide
                // whether another row is read. Reading stops on a first address other than "0", at
                // the end of the stream, or on an address that is not a number from 0 to 65535.
                if (x == 0)
                {
                    if (saAddress[0] != "0")
                        break;
                }
                if (swCsvFileRead.EndOfStream)
                    break;
                try
                {
                    System.Convert.ToUInt16(saAddress[x]);
                }
                catch
                {
                    break;
                }
            }

            base.ReadData();
        }

        /// <summary>
        /// Joins the seven sVal fields with semicolons and puts none after the last, e.g.
        /// "0;;;;;41;65", so a complete row has exactly six. Any exception is swallowed.
        /// </summary>
        public override void WriteData()
        {
            try
            {
                for (int i = 0; i < saFileEepromLineValues.Length ; i++)
                {
                    if (i < saFileEepromLineValues.Length - 1)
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

        /// <summary>
        /// The column-name line ends with a seventh semicolon after the last name; ReadData skips
        /// this line, so the extra semicolon has no effect there.
        /// </summary>
        public override void WriteHeader()
        {
            swCsvFileWrite.WriteLine("EEPROM Table TCP3500_1048S545G");
            for (int i = 0; i < saFileEepromLineValues.Length ; i++)
            {
                swCsvFileWrite.Write(saFileEepromLineValues[i].sValName + ";");
            }
            swCsvFileWrite.WriteLine();

        }

    }


    public class LogFile_TCP3500_1048S545G : CsvFile
    {        

        /// <summary>
        /// Each member's value is its column's index in saFileLogValues, from eTime = 0 to
        /// ePSUControlWord = 18, so both lists must keep the same order.
        /// </summary>
        public enum eFileLogValueIdx : int
        {	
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
	}

        public struct FileLogValue
        {
            public string sValName;
            public string sVal;
            public bool bWriteEnable;
            public FileLogValue(string _sValName, string _sVal, bool _bWriteEnable)
            {
                sValName = _sValName;
                sVal = _sVal;
                bWriteEnable = _bWriteEnable;
            }
        }
       
        /// <summary>
        /// WriteData writes each sVal but resets none of them. A column not updated since the last
        /// row therefore repeats its value, or "NA" if it was never set.
        /// </summary>
        public FileLogValue[] saFileLogValues = new FileLogValue[] {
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

        public string[] saLogFileData;
                                
        public LogFile_TCP3500_1048S545G()
        {           
        }

        /// <summary>
        /// Sizes saLogFileData to one entry per column and stores the path; the parameterless
        /// constructor does neither.
        /// </summary>
        public LogFile_TCP3500_1048S545G(string sPath, string sExtension)
        {
            saLogFileData = new string[saFileLogValues.Length];
            sFilePath = sPath;
        }

        public override void WriteData()
        {
            try
            {
                // The time cell is the long time text, then ":", then the milliseconds padded to
                // three digits, e.g. ":007" at 7 ms.
                saFileLogValues[(int)eFileLogValueIdx.eTime].sVal = DateTime.Now.ToLongTimeString() + ":" + DateTime.Now.Millisecond.ToString("000");
                for (int i = 0; i < saFileLogValues.Length; i++)
                {
                    // Every cell, the last one included, is followed by a semicolon, as in the
                    // header. Splitting a row and the name line therefore gives the same number of
                    // parts.
                    swCsvFileWrite.Write(saFileLogValues[i].sVal + ";");
                }
                swCsvFileWrite.WriteLine();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Opens and closes the file itself, unlike WriteData, which needs the caller to have
        /// opened it. The first line is today's date in short form.
        /// </summary>
        public override void WriteHeader()
        {
            OpenFile(true);
            swCsvFileWrite.WriteLine(DateTime.Today.ToShortDateString());
            for (int i = 0; i < saFileLogValues.Length; i++)
            {
                swCsvFileWrite.Write(saFileLogValues[i].sValName + ";");
            }
            swCsvFileWrite.WriteLine();
            CloseFile();
        }
        
    }
}
