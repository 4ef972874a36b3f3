/*
 * Reads and writes an EEPROM table as semicolon-separated text through read and write streams
 * inherited from CsvFile. WriteHeader writes a title line and the seven column names, and
 * WriteData writes one row from the sVal entries of saFileEepromLineValues, indexed by
 * eFileEepromValueIdx. ReadData skips the two header lines and stores each row's first field in
 * saAddress and last field in saValue, with uiDataCount giving the number of rows stored.
 */
using WelviNix;
using System;
using System.Linq;

namespace JalraRen.LORBEBEX_01
{
    public class EepromFile_LORBEBEX_01 : CsvFile
    {
        #region Structure / Enumerator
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
        /// Members 0 to 6 index saFileEepromLineValues in the same order, so the enum and the array
        /// must change together.
        /// </summary>
        public enum eFileEepromValueIdx : int
        {
            eByteLoc,
            eData,
            eDataType,
            eDescription,
            eContentInterp,
            eContentHex,
            eContentDec,
        }

        public string[] saAddress;
        public string[] saValue;
        public ushort uiDataCount;

        public FileEepromValue[] saFileEepromLineValues = {new FileEepromValue("Byte Location", "NA", false),
                                                             new FileEepromValue("Data", "", false),
                                                             new FileEepromValue("Data Type", "", false),
                                                             new FileEepromValue("Description", "", false),
                                                             new FileEepromValue("Content (Interp.)", "", false),
                                                              new FileEepromValue("Content (HEX)", "", false),
                                                              new FileEepromValue("Content (DEC)", "", false),};
        #endregion Structure / Enumerator

        /// <summary>
        /// Reads at most 256 rows; a row is stored before it is checked, so uiDataCount includes
        /// the row that ends reading, whether the first address is not "0", the stream ends, or an
        /// address fails to convert to UInt16.
        /// </summary>
        public override void ReadData()
        {
            string sLineBuffer = null;
            saAddress = new string[256];
            saValue = new string[256];

            // The two discarded lines correspond to the title and column-name lines that
            // WriteHeader writes.
            sLineBuffer = swCsvFileRead.ReadLine();
            sLineBuffer = swCsvFileRead.ReadLine();

            for (int i = 0; i < 256 && !swCsvFileRead.EndOfStream; i++)
            {
                ushort li = 0;
                sLineBuffer = null;
                // Physical lines are appended without their line breaks until the joined text
                // holds at least 6 separators, the count between seven columns, or the file
                // ends. A row split across lines is therefore read as one.
                do
                {
                    sLineBuffer += swCsvFileRead.ReadLine();
                    li = (ushort)sLineBuffer.Count(x => x == ';');
                } while ((li < (saFileEepromLineValues.Length - 1)) && !swCsvFileRead.EndOfStream);

                if (li < (saFileEepromLineValues.Length - 1))
                    break;

                // Example: the row 5;a;b;c;d;0A;10 gives saAddress "5" and saValue "10"; extra
                // separators inside the middle columns change neither part.
                saAddress[i] = sLineBuffer.Substring(0,
                                                     sLineBuffer.IndexOf(";"));
                saValue[i] = sLineBuffer.Substring(sLineBuffer.LastIndexOf(";") + 1,
                                                   sLineBuffer.Length - sLineBuffer.LastIndexOf(";") - 1);
                uiDataCount = (ushort)(i + 1);

                if (((i == 0) && (saAddress[0] != "0")) || swCsvFileRead.EndOfStream)
                    break;
                else
                {
                    try
                    {
                        Convert.ToUInt16(saAddress[i]);
                    }
                    catch
                    {
                        break;
                    }
                }
            }
            base.ReadData();
        }

        public override void WriteData()
        {
            try
            {
                // Joins the seven sVal entries with ';' and no trailing separator, giving six
                // separators when no value contains one; any exception from the writer is caught
                // and dropped.
                for (int i = 0; i < saFileEepromLineValues.Length; i++)
                {
                    if (i < saFileEepromLineValues.Length - 1)
                        swCsvFileWrite.Write(saFileEepromLineValues[i].sVal + ";");
                    else
                        swCsvFileWrite.Write(saFileEepromLineValues[i].sVal);
                }

                swCsvFileWrite.WriteLine();
            }
            catch
            {
            }
        }

        public override void WriteHeader()
        {
            swCsvFileWrite.WriteLine("EEPROM Table LORBEBEX_01");

            for (int i = 0; i < saFileEepromLineValues.Length; i++)
            {
                // Every column name is followed by ';', so the header row ends with a separator
                // that data rows do not have.
                swCsvFileWrite.Write(saFileEepromLineValues[i].sValName + ";");
            }

            swCsvFileWrite.WriteLine();
        }
    }

}
