using System;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Threading;

namespace JalraRen.TCP3500_H048G
{
	public class LogFile_TCP3500_H048G : CsvFile
	{
		/// <summary>
		/// This is current measured data that is updated in FileLogValue delivered to .cs configuray on data log
		/// </summary>
		public string[] saLogFileData;
		/// <summary>
		/// This is working space where you can insert whatever you want with updating .cs configuration file with FileLogValue configuration entries
		/// Must match to eFileLogValueIdx to have proper data visible in Excel sheet and SaveLogOnBtnClick2 method where sValName is defined
		/// </summary>
		public FileLogValue[] saFileLogValues = new FileLogValue[]{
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
		public LogFile_TCP3500_H048G()
		{
		}
		public LogFile_TCP3500_H048G(string sPath, string sExtension)
		{
			//Assigning number of bind values to data to be log on file
			saLogFileData = new string[saFileLogValues.Length];
			sFilePath = sPath;
		}
		/// <summary>
		/// Writing data to CSV file
		/// </summary>
		public override void WriteData()
		{
			try
			{
				//WriteLine of the stuff you want to have in log file wile SETTINGS_LOGGING are on or 
				//But there is some fixed time that have to be defined better
				saFileLogValues[(int)eFileLogValueIdx.eTime].sVal = DateTime.Now.ToLongTimeString() + ":" + DateTime.Now.Millisecond.ToString("000");

				//Writing passed data from binded list - SW writes pointers to all the contents sequentially
				for (int i = 0; i < saFileLogValues.Length; i++)
				{
					// Each value, including the last, is followed by ';', matching the header line
					// so the columns line up.
					swCsvFileWrite.Write(saFileLogValues[i].sVal + ";");	//the rest is usual CSV delimeter
				}
				swCsvFileWrite.WriteLine();
			}
			catch
			{
				//Do nothing
			}
		}
		/// <summary>
		/// Overriden method to write HEADER in log file that is defined by FileLogValue entries - Time, Iin, Iout etc..
		/// This writing must be configured and must match measured data log
		///</summary>
		public override void WriteHeader()
		{
			//Writing header - can be extended to some other stuff - now it is only header of collected data log
			OpenFile(true);
			// The first line of the log is today's date, because each row carries only the time of
			// day.
			swCsvFileWrite.WriteLine(System.DateTime.Today.ToShortDateString());

			for (int i = 0; i < saFileLogValues.Length; i++)
			{
				swCsvFileWrite.Write(saFileLogValues[i].sValName + ";");
			}
			swCsvFileWrite.WriteLine();
			CloseFile();
		}
		/// <summary>
		/// Structure used for creating log file content
		/// </summary>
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
		}
		/// <summary>
		/// Index for these entries must be implemented same as in .cs configuration file in array that is used for data in FileLogValue
		/// </summary>
		public enum eFileLogValueIdx
		{
			eTime = 0,
			eVinL12 = 1,
			eVinL23 = 2,
			eVinL31 = 3,
			eFreqL12 = 4,
			eFreqL23 = 5,
			eFreqL31 = 6,
			eTamb = 7,
			eVout = 8,
			eIout = 9,
			ePout = 10,
			eVint = 11,
			eVref = 12,
			eTsec = 13,
			eStatus = 14,
			eError1 = 15,
			eError2 = 16,
			eWarning1 = 17,
			ePSUControlWord = 18
		}
	}
}
