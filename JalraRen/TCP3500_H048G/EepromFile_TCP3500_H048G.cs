using System;
using System.IO;
using System.Linq;
using System.Windows.Controls;
using System.Windows;

namespace JalraRen.TCP3500_H048G
{
	/// <summary>
	/// Columns come from saFileEepromLineValues, and their positions must match
	/// eFileEepromValueIdx.
	/// </summary>
	public class EepromFile_TCP3500_H048G : CsvFile
	{
		/// <summary>
		/// This is temp values - after new file is uploaded some validity check must pass before any value is updated in PSU EEPROM
		/// </summary>
		public string[] saAddress;
		public string[] saValue;
		/// <summary>
		/// Depeneding on how many data read form file - saEepromWriteFileAddress, saEepromWriteFileValue are constructed, so its math must be provided in here
		/// </summary>
		public ushort uiDataCount;

		/// <summary>
		/// Read data from EEPROM Save File
		/// </summary>
		public override void ReadData()
		{
			string sLocalData = null;
			// Both buffers hold at most 256 rows; a file with more data rows is cut off at 256 and
			// the rest is never read.
			saAddress = new string[256];
			saValue = new string[256];

			//Skip first two lines, they are not of interest in read operation, later will parse only integer/int32 data information
			sLocalData = swCsvFileRead.ReadLine();
			sLocalData = swCsvFileRead.ReadLine();

			//Take address and data until you reach empty cell
			for (int i = 0; i < 256 && !swCsvFileRead.EndOfStream; i++)
			{
				ushort uiCommaCount_d = 0;
				sLocalData = null;

				// A logical row is complete once it has as many separators as the column table
				// minus one (7 columns need 6). Physical lines are appended until then, so a
				// quoted field broken over lines still gives one row.
				while (uiCommaCount_d < (saFileEepromLineValues.Length - 1))
				{
					string sLocalPart = swCsvFileRead.ReadLine();
					if (sLocalPart == null) break;
					sLocalData += sLocalPart;
					uiCommaCount_d += (ushort)(from s in sLocalPart where s == (';') select s).Count();
				}
				if (uiCommaCount_d < (saFileEepromLineValues.Length - 1)) break;
				// The first field is the byte location and the last field is the decimal content;
				// the columns in between are skipped.
				saAddress[i] = sLocalData.Substring(0, sLocalData.IndexOf(";"));
				saValue[i] = sLocalData.Substring(sLocalData.LastIndexOf(";") + 1, ((sLocalData.Length - (sLocalData.LastIndexOf(";") + 1))));
				// The count is set before the checks below, so the row that ends the loop is still
				// included in uiDataCount.
				uiDataCount = (ushort)(i + 1);

				//File read format protection
				if (i == 0)
				{
					// A file whose first address is not "0" stops after one row, leaving
					// uiDataCount at 1.
					if (saAddress[i] != "0")
					{
						break;
					}
				}

				// The loop ends after the last line of the file, so uiDataCount equals the number
				// of rows read.
				if (swCsvFileRead.EndOfStream == true)
					break;

				try
				{
					// An address that does not parse as a 16-bit unsigned number ends the table,
					// but that row is still counted.
					Convert.ToUInt16(saAddress[i]);
				}
				catch
				{
					break;
				}
			}
			// The base ReadData runs only after the table is parsed.
			base.ReadData();
		}
		/// <summary>
		/// This is method to create EEPROM table content from Binding_data class
		/// Layout: rednumber, Address value (hex), Data type (int32, int16..), Description (System reset, Vout trim factor..) and value
		/// This component is using FileEepromValue Structure as interface to filling each line of EEPROM data
		/// </summary>
		public FileEepromValue[] saFileEepromLineValues = new FileEepromValue[]{
			new FileEepromValue("Byte Location", "NA", false),
			new FileEepromValue("Data", "", false),
			new FileEepromValue("Data Type", "", false),	
			new FileEepromValue("Description", "", false),
			new FileEepromValue("Content (Interp.)", "", false),
			new FileEepromValue("Content (HEX)", "", false),			
			new FileEepromValue("Content (DEC)", "", false)
		};
		/// <summary>
		/// Writing data to CSV file
		/// </summary>
		public override void WriteData()
		{
			try
			{
				//Writing passed data from binded list - SW writes pointers to all the contents sequentially
				for (int i = 0; i < saFileEepromLineValues.Length; i++)
				{
					// Every column but the last is followed by ';', so a 7-column row has 6
					// separators; ReadData depends on this count.
					if (i < (saFileEepromLineValues.Length - 1))
					{
						swCsvFileWrite.Write(saFileEepromLineValues[i].sVal + ";");	//the rest is usual CSV delimeter
					}
					else
					{
						swCsvFileWrite.Write(saFileEepromLineValues[i].sVal);	//This is last value and there is not comma needed at the end of value
					}
				}
				swCsvFileWrite.WriteLine();
			}
			catch
			{
				//Do nothing
			}
		}
		///<summary>
		///Overriden method to write HEADER in EEPROM file that is defined by FileEepromValue entries
		///This writing must be configured and must match EEPROM data
		///</summary>
		public override void WriteHeader()
		{
			//Writing header - can be extended to some other stuff - now it is only header of EEPROM data
			swCsvFileWrite.WriteLine("EEPROM Table TCP3500_H048G");

			// The header puts ';' after every name, including the last, so it has one more
			// separator than a data row.
			for (int i = 0; i < saFileEepromLineValues.Length; i++)
			{
				swCsvFileWrite.Write(saFileEepromLineValues[i].sValName + ";");
			}
			swCsvFileWrite.WriteLine();
		}
		/// <summary>
		/// Structure used for creating EEPROM content data
		/// </summary>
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
		}
		/// <summary>
		/// Index for these entries must be implemented same as in the FileEepromValue array above
		/// </summary>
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
	}
}
