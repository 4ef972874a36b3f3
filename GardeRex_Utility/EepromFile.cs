/*
 * Reads and writes semicolon-separated EEPROM tables of seven columns, from byte location to
 * decimal content. ReadData skips the two lines that WriteHeader writes, then fills the parallel
 * arrays saAddress and saValue and sets uiDataCount; ImportEepromTable turns those entries into
 * EepromData rows with hex, character and decimal forms. ExportEepromTable writes the header, then
 * for each row overwrites three cells of the shared saFileEepromLineValues buffer and calls
 * WriteData. Each import or export sets sFilePath, calls OpenFile, reads or writes, then calls
 * CloseFile.
 */
using GardeRex_Devices;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;

namespace JalraRen
{
    public class EepromFile : CsvFile
    {
        #region file data storage and names
        /// <summary>
        /// One column of a table row: sValName is the label WriteHeader prints and sVal the cell
        /// text WriteData prints.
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
        /// Indices into saFileEepromLineValues in file column order; ReadData takes eContentDec,
        /// the seventh column, as the text after the sixth semicolon.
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
        /// Shared write buffer: WriteData prints whatever each sVal holds at that moment, so cells
        /// the caller does not set keep their earlier or initial text ("NA" for the byte location,
        /// empty for the rest). Its length of seven also sets the six semicolons ReadData waits for
        /// per row.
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
        public string[] saAddress;
        /// <summary>
        /// Parallel to saAddress; ReadData fills only the first uiDataCount entries of both arrays
        /// and leaves the rest null.
        /// </summary>
        public string[] saValue;
        public UInt16 uiDataCount;
        /// <summary>
        /// uiDataLen sizes both arrays and caps the rows read; with 0 no row is read and
        /// uiDataCount stays 0. The first two lines, the title and column names, are skipped.
        /// </summary>
        public override void ReadData(UInt16 uiDataLen)
        {
            string sLine;

            sLine = null;
            saAddress = new string[uiDataLen]; //Initialize String arrays
            saValue = new string[uiDataLen];
            uiDataCount = 0;

            //erste zeile unwichtig
            sLine = swCsvFileRead.ReadLine();
            //zweite zeile unwichtig
            sLine = swCsvFileRead.ReadLine();

            for (int i = 0; i < uiDataLen && !swCsvFileRead.EndOfStream; i++) //read all lines
            {
                UInt16 semicolonCounter = 0;
                sLine = null;

                // A row may span several physical lines, e.g. a description holding a line break;
                // lines are joined without a separator until six semicolons have been seen or the
                // stream ends.
                do //read current line until all semicolons are read
                {
                    string sNextLine = swCsvFileRead.ReadLine();
                    if (sNextLine == null)
                    {
                        break;
                    }
                    sLine += sNextLine;
                    semicolonCounter += (ushort)sNextLine.Count(x => x == ';');
                }
                while (semicolonCounter < (saFileEepromLineValues.Length - 1));

                // The file ended before the row had all its separators, so the partial row is
                // dropped and not counted.
                if (semicolonCounter < (saFileEepromLineValues.Length - 1))
                {
                    break;
                }


                int findsemicolon = 0;
                int findsemicolonfinish = 0;

                // The address is the text before the first semicolon; if it does not parse as
                // UInt16 (empty, negative, above 65535 or not a number), reading stops and this
                // row is not counted.
                saAddress[i] = sLine.Substring(0, sLine.IndexOf(";"));
                try
                {
                    Convert.ToUInt16(saAddress[i]);
                }
                catch
                {
                    break;
                }

                // Since the address is non-empty, the first semicolon is at index 1 or later, so
                // six searches from findsemicolon + 1 land on the sixth semicolon; in
                // "12;a;b;c;d;e;200" that is the one before "200".
                for (int valueparse = 0; valueparse < 6; valueparse++) //jump to start of data value
                {
                    findsemicolon = sLine.IndexOf(";", findsemicolon + 1);
                }

                findsemicolonfinish = sLine.IndexOf(";", findsemicolon + 1);
                // Without a seventh semicolon the value runs to the line end ("200" above); in
                // "12;a;b;c;d;e;200;x" only "200" is taken.
                if(findsemicolonfinish == -1) //last digit of write value 
                {
                    saValue[i] = sLine.Substring(findsemicolon+1, sLine.Length-findsemicolon-1);//read until end
                }
                else
                {
                    findsemicolonfinish = sLine.IndexOf(";", findsemicolon + 1);
                    saValue[i] = sLine.Substring(findsemicolon + 1, findsemicolonfinish - findsemicolon - 1);//read to semicolon
                }

                uiDataCount = (UInt16)(i + 1);

                // A first row whose address is not exactly "0", such as "00" or "5", is kept but
                // ends the read.
                if ((i == 0 && saAddress[0] != "0") || (swCsvFileRead.EndOfStream))
                {
                    break;
                }
            }

            base.ReadData();
        }

        /// <summary>
        /// Joins the seven sVal entries with semicolons, none after the last, and ends the line; an
        /// exception while writing is swallowed, so the caller gets no sign of it.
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
        /// Writes the given title line, then the column labels each followed by a semicolon, so
        /// this line has one semicolon more than a data row.
        /// </summary>
        public void WriteHeader(string header)
        {
            swCsvFileWrite.WriteLine(header);

            for (int i = 0; i < saFileEepromLineValues.Length; i++)
            {
                swCsvFileWrite.Write(saFileEepromLineValues[i].sValName + ";");
            }
            swCsvFileWrite.WriteLine();
        }
        #endregion
    }
    public static class EepromTable
    {
        /// <summary>
        /// EepromContent is cleared first, so it stays empty when the file cannot be opened; true
        /// is returned only after the file opened and every read row was added.
        /// </summary>
        public static bool ImportEepromTable(string sFileName, ObservableCollection<EepromData> EepromContent, EepromFile eepromFile,
            UInt16 eepromLength)
        {
            EepromContent.Clear();
            eepromFile.sFilePath = sFileName;
            if (eepromFile.OpenFile(false))
            {
                eepromFile.ReadData(eepromLength);

                if (eepromFile.uiDataCount > eepromLength)
                {
                    return false;
                }
                for (int i = 0; i < eepromFile.uiDataCount; i++)
                {
                    //Add single eeprom accesses

                    try
                    {
                        // Convert.ToByte accepts only decimal text from 0 to 255; "65" gives hex
                        // "41", character 'A' and decimal "65", and values below 16 get no leading
                        // zero, e.g. "A" for 10.
                        EepromContent.Add(new EepromData()
                        {
                            sAddress = eepromFile.saAddress[i],
                            sValHex = Convert.ToByte(eepromFile.saValue[i]).ToString("X"),
                            sValAscii = Convert.ToChar(Convert.ToByte(eepromFile.saValue[i])).ToString(),
                            sValDec = eepromFile.saValue[i]
                        });
                    }
                    catch 
                    {
                        // A value that fails that conversion, such as "", "300" or "abc", is
                        // replaced by "255" in saValue and shown as hex "FF" and character 255.
                        eepromFile.saValue[i] = "255";
                        EepromContent.Add(new EepromData()
                        {
                            sAddress = eepromFile.saAddress[i],
                            sValHex = Convert.ToByte(eepromFile.saValue[i]).ToString("X"),
                            sValAscii = Convert.ToChar(Convert.ToByte(eepromFile.saValue[i])).ToString(),
                            sValDec = eepromFile.saValue[i]
                        });
                    }

                }
                eepromFile.CloseFile();
                return true;
            }
            else
            {
                EepromContent.Clear();
            }
            eepromFile.CloseFile();
            return false;
        }

        /// <summary>
        /// Returns false when the file does not open or an exception escapes the header or row
        /// writes; true once all rows are written and the file is closed.
        /// </summary>
        public static bool ExportEepromTable(string sFileName, ObservableCollection<EepromData> EepromContent, EepromFile eepromFile, string header)
        {
            eepromFile.sFilePath = sFileName;

                if (eepromFile.OpenFile(true))
                {
                    try
                    {
                        eepromFile.WriteHeader(header);

                        for (int i = 0; i < EepromContent.Count; i++)
                        {
                            // Assigning a field of an array element changes the struct stored in
                            // the array, so WriteData sees it; Data, Data Type, Description and
                            // Content (Interp.) are not set here and keep what they held.
                            eepromFile.saFileEepromLineValues[(int)EepromFile.eFileEepromValueIdx.eByteLoc].sVal = EepromContent[i].sAddress;
                            eepromFile.saFileEepromLineValues[(int)EepromFile.eFileEepromValueIdx.eContentHex].sVal = EepromContent[i].sValHex;
                            eepromFile.saFileEepromLineValues[(int)EepromFile.eFileEepromValueIdx.eContentDec].sVal = EepromContent[i].sValDec;
                            eepromFile.WriteData();
                        }
                        eepromFile.CloseFile();
                        return true;
                    }
                    catch
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            
        }
    }
}
