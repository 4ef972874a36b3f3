/*
 * Writes a semicolon-separated log of nineteen columns through the CsvFile base class.
 * saFileLogValues holds one name and one current text value per column, and eFileLogValueIdx gives
 * each column's position in it. WriteHeader opens the file, writes the date and the column names
 * and closes it again; WriteData writes one row of the current values, stamping the time column
 * itself, and relies on the writer already being open.
 */
using System;

namespace JalraRen.TCP3500_1048S101G
{
    public class LogFile_TCP3500_1048S101G : CsvFile
    {        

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
        /// Every value starts as "NA", so a column that is never assigned writes that text in each
        /// row.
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
                                
        public LogFile_TCP3500_1048S101G()
        {           
        }

        /// <summary>
        /// Sizes saLogFileData to one slot per column and sets sFilePath; the parameterless
        /// constructor leaves both unset.
        /// </summary>
        public LogFile_TCP3500_1048S101G(string sPath, string sExtension)
        {
            saLogFileData = new string[saFileLogValues.Length];
            sFilePath = sPath;
        }

        public override void WriteData()
        {
            // Any exception while writing is caught and dropped, so a failed row does not reach
            // the caller.
            try
            {
                // The long time string plus milliseconds padded to three digits, e.g. 14:05:09 and
                // 7 ms give 14:05:09:007; the time layout follows the current culture.
                saFileLogValues[(int)eFileLogValueIdx.eTime].sVal = DateTime.Now.ToLongTimeString() + ":" + DateTime.Now.Millisecond.ToString("000");
                for (int i = 0; i < saFileLogValues.Length; i++)
                {
                    swCsvFileWrite.Write(saFileLogValues[i].sVal + ";");
                }
                swCsvFileWrite.WriteLine();
            }
            catch
            {
            }
        }

        public override void WriteHeader()
        {
            // Opens and closes the file around the header itself, so it can run before any row is
            // written.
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
