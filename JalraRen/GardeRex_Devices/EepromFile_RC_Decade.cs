/*
 * ReadData skips the title and column-name lines that WriteHeader writes, then fills saAddress and
 * saValue from each row and counts rows in uiDataCount. WriteData emits whatever the
 * saFileEepromLineValues buffer holds as one row, so a caller sets the cells it needs before each
 * call, with the file open and after WriteHeader.
 */
using System;
using System.Linq;

namespace GardeRex_Devices
{
    namespace RC_Decade
    {
        /// <summary>
        /// Same seven-column layout as GARDEREX_Utility.EepromFile, but with a fixed maximum of 256
        /// rows and the value taken after the last semicolon.
        /// </summary>
        public class EepromFile_RC_Decade : CsvFile
        {
            #region file data storage and names
            /// <summary>
            /// One column: sValName is printed as a header label, sVal as the cell text of the next
            /// written row.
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
            };
            /// <summary>
            /// Indices into saFileEepromLineValues in file column order.
            /// </summary>
            public enum eFileEepromValueIdx
            {
                eByteLoc,
                eData,
                eDataType,
                eDescription,
                eContentInterp,
                eContentHex,
                eContentDec
            };
            /// <summary>
            /// Write buffer whose seven entries also set the six semicolons ReadData waits for per
            /// row; cells never set keep their initial "NA" or empty text.
            /// </summary>
            public FileEepromValue[] saFileEepromLineValues = new FileEepromValue[] {                                                                 new FileEepromValue("Byte Location", "NA", false),
                                                                                                                                                  new FileEepromValue("Data", "", false),
                                                                                                                                                  new FileEepromValue("Data Type", "", false),
                                                                                                                                                  new FileEepromValue("Description", "", false),
                                                                                                                                                  new FileEepromValue("Content (Interp.)", "", false),
                                                                                                                                                  new FileEepromValue("Content (HEX)", "", false),
                                                                                                                                                  new FileEepromValue("Content (DEC)", "", false)
                                                                                                                                                  };
            #endregion
            //Liest die daten in Zeilen ein, und trennt an den evtl vorhandenen Semikolons, um nur visible bereiche anzeigen zu können
            //Trennt die erste oder die ersten beiden Zeilen im Array, sollten erste headerzeile und eine initial Zeile exisitieren
            #region Read&Write
            //hier ausgeben, alles andere liegt außerhalb (EepromTable.cs -> ImportEepromTable)
            public string[] saAddress;
            public string[] saValue;
            public UInt16 uiDataCount;
            /// <summary>
            /// Both arrays are replaced on every call, and only the first uiDataCount entries hold
            /// data.
            /// </summary>
            public override void ReadData()
            {
                string sLine;
                                
                sLine = null;
                saAddress = new string[256]; //Initialize String arrays
                saValue = new string[256];

                //erste zeile unwichtig
                sLine = swCsvFileRead.ReadLine();
                //zweite zeile unwichtig
                sLine = swCsvFileRead.ReadLine();

                for (int i = 0; i < 256; i++)
                {
                    UInt16 semicolonCounter = 0;
                    sLine = null;

                    // Physical lines are joined without a separator until the accumulated text
                    // holds six semicolons or the stream ends; at the end ReadLine returns null,
                    // which appends nothing.
                    do
                    {
                        sLine += swCsvFileRead.ReadLine();
                        semicolonCounter = (ushort)sLine.Count(x => x == ';');
                    }
                    while (semicolonCounter < (saFileEepromLineValues.Length - 1) && !swCsvFileRead.EndOfStream);
                    // The file ended before a whole row, e.g. no rows or a blank last line.
                    if (semicolonCounter < (saFileEepromLineValues.Length - 1))
                    {
                        break;
                    }

                    // For "12;a;b;c;d;e;200" the address is "12" and the value "200"; a row ending
                    // in a semicolon gives an empty value.
                    saAddress[i] = sLine.Substring(0, sLine.IndexOf(";"));
                    saValue[i] = sLine.Substring(sLine.LastIndexOf(";") + 1, sLine.Length - sLine.LastIndexOf(";") - 1);
                    // The row is stored and counted before its address is checked, so a row whose
                    // address does not parse as UInt16 is still counted and then ends the read.
                    uiDataCount = (ushort)(i + 1);

                    // A first row whose address is not exactly "0", such as "00" or "5", ends the
                    // read after that row.
                    if ((i == 0 && saAddress[0] != "0") || swCsvFileRead.EndOfStream)
                    {
                        break;
                    }
                    try
                    {
                        Convert.ToUInt16(saAddress[i]);
                    }
                    catch
                    {
                        break;
                    }
                }

                base.ReadData();
            }
            
            /// <summary>
            /// Joins the seven sVal entries with semicolons, none after the last, and ends the
            /// line; exceptions are swallowed.
            /// </summary>
            public override void WriteData()
            {
                try
                {
                    for (int i = 0; i < saFileEepromLineValues.Length; i++)
                    {
                        if (i < (saFileEepromLineValues.Length - 1))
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
            /// Writes a fixed title line, then the column labels, each followed by a semicolon.
            /// </summary>
            public override void WriteHeader()
            {
                swCsvFileWrite.WriteLine("EEPROM Table RC_DecadeG");

                for (int i = 0; i < saFileEepromLineValues.Length; i++)
                {
                    swCsvFileWrite.Write(saFileEepromLineValues[i].sValName + ";");
                }
                swCsvFileWrite.WriteLine();
            }
            #endregion
        }
    }
}
