/*
 * Reads and writes the EEPROM table as a semicolon-separated CSV through the CsvFile base streams.
 * ReadData skips two header lines, then collects up to 256 address/value pairs. A record counts as
 * complete once it holds as many separators as the column table has columns minus one. WriteHeader
 * writes a title line and the column names. WriteData writes one row from the sVal fields of
 * saFileEepromLineValues.
 */
using System;
using System.Linq;

namespace JalraRen.INV_08_12_24
{
    public class EepromFile_INV_08_12_24 : CsvFile
    {
        //Data IO routines
        public enum eFileEepromValueIdx
        {
            eByteLoc = 0,
            eData = 1,
            eDataType = 2,
            eDescription = 3,
            eContentInterp = 4,
            eContentHex = 5,
            eContentDec = 6
        };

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
        /// Seven columns in eFileEepromValueIdx order. This length sets the six-separator record
        /// test in ReadData and the column count written by WriteHeader and WriteData.
        /// </summary>
        public FileEepromValue[] saFileEepromLineValues = new FileEepromValue[]
        {
            // Index No. eByteLoc
            new FileEepromValue("Byte Location","NA",false),
            // Index No. eData
            new FileEepromValue("Data","",false),
            // Index No. eDataType
            new FileEepromValue("Data Type","",false),
            // Index No. eDescription
            new FileEepromValue("Description","",false),
            // Index No. eContentInterp
            new FileEepromValue("Content (Interp.)","",false),
            // Index No. eContentHex
            new FileEepromValue("Content (HEX)","",false),
            // Index No. eContentDec
            new FileEepromValue("Content (DEC)","",false),
        };

        public string[] saAddress = null;
        public string[] saValue = null;
        public ushort uiDataCount = 0;


        public override void ReadData()
        {
            string strTestLine = null;
            // Fixed at 256 slots. uiDataCount says how many were filled by the last read.
            saAddress = new string[256];
            saValue = new string[256];

            //The following reads the 2 header lines,
            //then reads the EEPROM data.
            strTestLine = swCsvFileRead.ReadLine();
            strTestLine = swCsvFileRead.ReadLine();

            for (int i = 0; i < 256; i++)
            {
                ushort semicolonCount = 0;
                strTestLine = null;
                // A record may span several physical lines. ReadLine strips line breaks, so the
                // joined pieces lose them. Reading stops at six semicolons or at end of stream.
                do
                {
                    strTestLine += swCsvFileRead.ReadLine();
                    semicolonCount = (ushort)(strTestLine.Count(x => x == ';'));
                }
                while (semicolonCount < saFileEepromLineValues.Length -1 && swCsvFileRead.EndOfStream == false);

                int iFirstSep = strTestLine.IndexOf(";");
                saAddress[i] = iFirstSep < 0 ? strTestLine : strTestLine.Substring(0, iFirstSep);
                // The address is taken before the first ';' and the value after the last one. For
                // example "12;a;b;c;d;0C;12" gives address "12" and value "12". With no ';',
                // LastIndexOf is -1 and the whole line becomes the value.
                saValue[i] = strTestLine.Substring((strTestLine.LastIndexOf(";") + 1), (strTestLine.Length - strTestLine.LastIndexOf(";") - 1));
                // The count is set before the stop checks, so the record that ends the loop is
                // still counted.
                uiDataCount = (ushort)(i + 1);

                // If the first address is not exactly "0", only that one record is read.
                if (i == 0 && saAddress[0] != "0")
                    break;
                if (swCsvFileRead.EndOfStream == true)
                    break;
                try
                {
                    // Only a parse check. A non-numeric address, or one above 65535, throws and
                    // ends the loop.
                    Convert.ToUInt16(saAddress[i]);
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
                for (int i = 0; i < saFileEepromLineValues.Length; i++)
                {
                    // The last column gets no trailing ';', unlike the header, which ends every
                    // name with one.
                    if (i < saFileEepromLineValues.Length - 1)
                        swCsvFileWrite.Write(saFileEepromLineValues[i].sVal + ";");
                    else
                        swCsvFileWrite.Write(saFileEepromLineValues[i].sVal);
                }
                swCsvFileWrite.WriteLine();
            }
            catch
            { }
        }

        public override void WriteHeader()
        {
            swCsvFileWrite.WriteLine("EEPROM Table INV_08_12_24");
            for (int i = 0; i < saFileEepromLineValues.Length; i++)
            {
                swCsvFileWrite.Write(saFileEepromLineValues[i].sValName + ";");
            }
            swCsvFileWrite.WriteLine();
        }
    }
}
