/*
 * Writes a semicolon-separated log of TLP7000_H048 values through the CsvFile base class.
 * saFileLogValues is the column table. WriteHeader writes today's date and then one row of column
 * names. WriteData stamps the time column and writes each column's current sVal as one row. Values
 * start as "NA" and are written as they stand.
 */
using System;
namespace GardeRex_Devices.TLP7000_H048
{
    public class LogFile_TLP7000_H048 : CsvFile
    {
        public enum eFileLogValueIdx
        {
            eTime,
            eVout,
            eIout,
            eVin,
            eVmtr,
            eTamb,
            eThs,
            eTmtr,
            eTint,
            eVjstc1,
            eVjstc2,
            ePSUControlWord,
            ePSUShutDownWord,
            eFanRpm1,
            eFanRpm2,
            eExtendedErrorReg
        }

        public struct FileLogValue
        {
            public uint uiID;
            public string sValName;
            public string sVal;
            public bool bWriteEnable;

            public FileLogValue(uint _uiID, string _sValName, string _sVal, bool _bWriteEnable)
            {
                this.sValName = _sValName;
                this.sVal = _sVal;
                this.bWriteEnable = _bWriteEnable;
                this.uiID = _uiID;
            }
        }

        public string[] saLogFileData;

        /// <summary>
        /// The entries follow the enum order from eTime through eFanRpm2, so each of those enum
        /// values indexes its own column.
        /// </summary>
        public FileLogValue[] saFileLogValues = new FileLogValue[]
        {
            new FileLogValue((uint)eFileLogValueIdx.eTime ,"Time","NA",false),
            new FileLogValue((uint)eFileLogValueIdx.eVout ,"Vout [V]","NA",false),
            new FileLogValue((uint)eFileLogValueIdx.eIout ,"Iout [A]","NA",false),
            new FileLogValue((uint)eFileLogValueIdx.eVin ,"Vin [V]","NA",false),
            new FileLogValue((uint)eFileLogValueIdx.eVmtr ,"Vmtr","NA",false),
            new FileLogValue((uint)eFileLogValueIdx.eTamb ,"Tamb","NA",false),
            new FileLogValue((uint)eFileLogValueIdx.eThs ,"Ths","NA",false),
            new FileLogValue((uint)eFileLogValueIdx.eTmtr ,"Tmtr","NA",false),
            new FileLogValue((uint)eFileLogValueIdx.eTint ,"Tint","NA",false),
            new FileLogValue((uint)eFileLogValueIdx.eVjstc1 ,"Vjstc1","NA",false),
            new FileLogValue((uint)eFileLogValueIdx.eVjstc2 ,"Vjstc2","NA",false),
            new FileLogValue((uint)eFileLogValueIdx.ePSUControlWord ,"ControlWord","NA",false),
            new FileLogValue((uint)eFileLogValueIdx.ePSUShutDownWord ,"ShutDownWord","NA",false),
            new FileLogValue((uint)eFileLogValueIdx.eFanRpm1 ,"Fan Rpm1","NA",false),
            new FileLogValue((uint)eFileLogValueIdx.eFanRpm2 ,"Fan Rpm2","NA",false),
        };

        public LogFile_TLP7000_H048(string sPath,string sExtension)
        {
            // One slot for each column in the table.
            this.saLogFileData = new string[this.saFileLogValues.Length];
            this.sFilePath = sPath;
            

        }
        /// <summary>
        /// Leaves saLogFileData null and sets no file path.
        /// </summary>
        public LogFile_TLP7000_H048() { }
        public override void WriteData()
        {

            // Any exception is swallowed, so a failed write can leave a partial row with nothing
            // reported.
            try
            {
                // Example: long time text, a colon, then milliseconds padded to three digits, so a
                // millisecond value of 7 becomes "007".
                saFileLogValues[(byte)eFileLogValueIdx.eTime].sVal = DateTime.Now.ToLongTimeString() + ":" + DateTime.Now.Millisecond.ToString("000");
                
                for (int i = 0; i < this.saFileLogValues.Length; i++)
                {
                    // Every value, the last included, is followed by ';', so each row ends with a
                    // separator.
                    swCsvFileWrite.Write(saFileLogValues[i].sVal + ";");
                }

                swCsvFileWrite.WriteLine();
            }
            catch { }

        }

        public override void WriteHeader()
        {
            // WriteHeader opens and closes the file around its own writes. WriteData writes to
            // swCsvFileWrite without opening anything.
            OpenFile(true);

            swCsvFileWrite.WriteLine(System.DateTime.Today.ToShortDateString());
            for (int i = 0; i < this.saFileLogValues.Length; i++)
            {
                swCsvFileWrite.Write(saFileLogValues[i].sValName + ";");

            }
            swCsvFileWrite.WriteLine();

            CloseFile();

        }

    }
}
