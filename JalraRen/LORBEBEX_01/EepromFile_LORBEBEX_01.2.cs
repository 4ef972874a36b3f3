/*
 * EepromFile_LORBEBEX_01 reads and writes semicolon-separated EEPROM tables through the base
 * class's swCsvFileRead and swCsvFileWrite streams, which these methods neither open nor close.
 * ReadData joins physical lines into records of at least six semicolons and stores the text before
 * the first semicolon as the address and the text after the last one as the value. It reads up to
 * 256 records and counts them in uiDataCount. WriteHeader writes a title and the seven column
 * captions, and WriteData writes the current sVal of each column as one row.
 */
using System;
using System.Linq;

namespace JalraRen.LORBEBEX_01
{
    public class EepromFile_LORBEBEX_01 : CsvFile
    {
        public string[] saAddress;
        public string[] saValue;
        public ushort uiDataCount;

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
        /// Array positions match eFileEepromValueIdx. Because this is an array of structs,
        /// saFileEepromLineValues[idx].sVal = x changes the stored element in place before
        /// WriteData.
        /// </summary>
        public FileEepromValue[] saFileEepromLineValues =
        {
            new FileEepromValue("Byte Location", "NA", false),
            new FileEepromValue("Data", "", false),
            new FileEepromValue("Data Type", "", false),
            new FileEepromValue("Description", "", false),
            new FileEepromValue("Content (Interp.)", "", false),
            new FileEepromValue("Content (HEX)", "", false),
            new FileEepromValue("Content (DEC)", "", false)
        };

        public enum eFileEepromValueIdx
        {
            eByteLoc = 0,
            eData = 1,
            eDataType = 2,
            eDescription = 3,
            eContentInterp = 4,
            eContentHex = 5,
            eContentDec = 6
        }

        public override void ReadData()
        {
            string sLineTemp = null;
            // Fresh 256-slot arrays are made on every call, so entries at or beyond uiDataCount
            // stay null.
            saAddress = new string[256];
            saValue = new string[256];

            sLineTemp = swCsvFileRead.ReadLine(); // skip headline
            sLineTemp = swCsvFileRead.ReadLine(); // skip column caption headline

            for (int i = 0; i < (256); i++) // copy file data into address and value tables
            {
                if (swCsvFileRead.EndOfStream)
                {
                    break;
                }
                ushort uiSemicount = 0;
                sLineTemp = null;
                // A record may span several lines. ReadLine drops the line break, so the pieces
                // are joined with no separator until six semicolons are found, which is one fewer
                // than the seven columns. For example, a piece with four semicolons followed by
                // one with two gives a count of 6 and ends the loop.
                do
                {
                    sLineTemp += swCsvFileRead.ReadLine();
                    uiSemicount = (ushort)(sLineTemp.Count(x => x == ';'));
                }
                while (uiSemicount < saFileEepromLineValues.Length - 1 && !swCsvFileRead.EndOfStream);
                // If the stream ends before six semicolons are found, the partial record is
                // discarded and reading stops.
                if (uiSemicount < saFileEepromLineValues.Length - 1)
                {
                    break;
                }

                // save address now
                saAddress[i] = sLineTemp.Substring(0, sLineTemp.IndexOf(";"));

                // save value for write
                saValue[i] = sLineTemp.Substring(sLineTemp.LastIndexOf(";") + 1, sLineTemp.Length - sLineTemp.LastIndexOf(";") - 1);
                // The count is set before the checks below, so a record that fails them is still
                // counted. For example, if the first address is 5, uiDataCount becomes 1 and the
                // loop stops.
                uiDataCount = (ushort)(i + 1);

                // The first address must be exactly the text 0; text such as 00 or a 0 with a
                // leading space ends reading.
                if (i == 0 && saAddress[0] != "0")
                 {
                     break;
                 }

                if(swCsvFileRead.EndOfStream)
                {
                    break;
                }

                // Convert.ToUInt16 throws for an empty, non-numeric or out-of-range address (above
                // 65535), and the catch then ends reading after this record.
                try { UInt16 uiConv = Convert.ToUInt16(saAddress[i]); }
                catch { break; }
            }
            base.ReadData();
        }

        public override void WriteData()
        {
            try
            {
                // The values are joined by semicolons with none after the last, so each row has
                // six semicolons, while WriteHeader puts one after every caption and ends with
                // seven.
                for (int i = 0; i < (saFileEepromLineValues.Length); i++)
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
                // Any exception from the writer is swallowed below, so a row may be left partly
                // written without the caller knowing.
                swCsvFileWrite.WriteLine();
            }
            catch { } // dummy catch
        }


        /// <summary>
        /// Writes a csv table header line with all values.
        /// </summary>
        public override void WriteHeader()
        {
            // The title line comes first, matching the first of the two lines that ReadData skips.
            swCsvFileWrite.WriteLine("EEPROM Table LORBEBEX_01");
            for (int i = 0; i < (saFileEepromLineValues.Length); i++)
            {
                swCsvFileWrite.Write(saFileEepromLineValues[i].sValName + ";");
            }
            swCsvFileWrite.WriteLine();
        }
    }
}
