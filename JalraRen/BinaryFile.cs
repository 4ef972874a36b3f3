/*
 * Reads Intel HEX text into one flat byte image and writes such an image back out as Intel HEX.
 * ReadBinaryFile parses each line through the hexline struct and checks it with CalcLineCRC. It
 * pads gaps with 0xFF and records the first data address in StartAddress. CreateBinaryFile walks
 * an image from StartAddress and writes data, extended-linear-address and end-of-file records,
 * leaving out lines that are all 0xFF. GetBytes turns an address into an image offset through
 * StartAddress. In word mode (hex32bit) each address covers two image bytes.
 */
using System;
using System.Collections;
using System.Linq;
using System.Text;
using System.IO;

namespace JalraRen
{
    class BinaryFile
    {
        /// <summary>
        /// Holds a value above any 32-bit address, meaning no data record has been seen yet.
        /// ReadBinaryFile resets it and then replaces it with the full address of the first data
        /// record.
        /// </summary>
        private UInt64 _start_address = 0xffffffffff;
        private UInt32 start_address_H;
        private UInt32 start_address_L;
        public UInt64 StartAddress { get => _start_address; set => _start_address = value; }

        private enum records_type
        {
            DATA = 0x00,
            END_OF_FILE,
            EXT_SEG_ADDR,
            START_SEG_ADDR,
            EXT_LINEAR_ADDR,
            START_LINEAR_ADDR
        };

        /// <summary>
        /// One Intel HEX record, kept both as parsed fields and as the raw sequence count, address
        /// high, address low, type, data, checksum. The checksum is computed over that raw
        /// sequence.
        /// </summary>
        public struct hexline
        {
            private string _line;
            private byte _byte_cnt;
            private UInt16 _address;
            private byte _record_type;
            private byte[] _data;
            private byte _crc;
            private byte[] _line_bytes;

            /// <summary>
            /// Sets every field to zero or null. A record gets its content by assigning Line, or
            /// field by field with Byte_cnt set before Data.
            /// </summary>
            public hexline(string line)
            {
                _line = "";
                _byte_cnt = 0;
                _address = 0;
                _record_type = 0;
                _data = null;
                _crc = 0;
                _line_bytes = null;
            }

            public string Line
            {
                get
                {
                    // The text is rebuilt from the current fields, so changes made through the
                    // other properties show up. BitConverter gives upper-case hex pairs joined by
                    // dashes, and the dashes are removed.
                    _line = ":" + BitConverter.ToString(Line_bytes).Replace("-", "");
                    return _line;
                }
                set
                {
                    // Expects ":" and then hex pairs: count at 1, address at 3, type at 7, data
                    // from 9, and the checksum right after the data. ":02000004ABCD82" gives count
                    // 2, address 0, type 4, data AB CD and checksum 0x82. A short line throws in
                    // Substring and a non-hex pair throws in Parse.
                    _line = value;
                    _byte_cnt = byte.Parse(_line.Substring(1, 2), System.Globalization.NumberStyles.AllowHexSpecifier);
                    _record_type = byte.Parse(_line.Substring(7, 2), System.Globalization.NumberStyles.AllowHexSpecifier);
                    _address = UInt16.Parse(_line.Substring(3, 4), System.Globalization.NumberStyles.AllowHexSpecifier);
                    _crc = byte.Parse(_line.Substring((9 + _byte_cnt * 2), 2), System.Globalization.NumberStyles.AllowHexSpecifier);

                    _line_bytes = new byte[_byte_cnt + 1 + 2 + 1 + 1];
                    _line_bytes[0] = _byte_cnt;
                    _line_bytes[1] = (byte)(_address / 256);
                    _line_bytes[2] = (byte)(_address % 256);
                    _line_bytes[3] = _record_type;

                    _data = new byte[_byte_cnt];
                    for (int i = 0; i < _byte_cnt; i++)
                    {
                        _data[i] = byte.Parse(_line.Substring(9 + i * 2, 2), System.Globalization.NumberStyles.AllowHexSpecifier);
                        _line_bytes[i + 4] = _data[i];
                    }
                    _line_bytes[(_line_bytes.Length - 1)] = _crc;
                }
            }
            public byte[] Data
            {
                get { return _data; }
                set { _data = value; }
            }

            public byte Byte_cnt
            {
                get { return _byte_cnt; }
                // Setting the count replaces Data with a new zeroed array of that size, so Data
                // must be filled after Byte_cnt is set.
                set { _byte_cnt = value; _data = new byte[_byte_cnt]; }
            }
            public byte Record_type
            {
                get { return _record_type; }
                set { _record_type = value; }
            }
            public UInt16 Address
            {
                get
                { return _address; }
                set { _address = value; }
            }
            public byte CRC
            {
                get { return _crc; }
                set { _crc = value; }
            }
            /// <summary>
            /// Rebuilt on each read, so Data must hold at least Byte_cnt bytes. The last byte is
            /// the stored checksum, which is why callers pass Length - 1 to CalcLineCRC.
            /// </summary>
            public byte[] Line_bytes
            {
                get
                {
                    _line_bytes = new byte[_byte_cnt + 1 + 2 + 1 + 1];
                    _line_bytes[0] = _byte_cnt;
                    _line_bytes[1] = (byte)(_address / 256);
                    _line_bytes[2] = (byte)(_address % 256);
                    _line_bytes[3] = _record_type;

                    for (int i = 0; i < _byte_cnt; i++)
                    {
                        _line_bytes[i + 4] = _data[i];
                    }
                    _line_bytes[(_line_bytes.Length - 1)] = _crc;

                    return _line_bytes;
                }
                set { _line_bytes = value; }
            }
        }
        
        /// <summary>
        /// A type 4 record sets the upper address half m. For each data record, its full address
        /// minus StartAddress gives the offset j. The image is padded with 0xFF up to j (2*j in
        /// word mode), and then the record's bytes are appended. If any line fails its checksum,
        /// the method returns false and binarydata stays null.
        /// </summary>
        public bool ReadBinaryFile(string filename, out byte[] binarydata, out bool hex32bit)
        {
            long j = 0;//skupan byte_cnt na zaciatku binarneho suboru
            uint k;
            uint m = 0;
            bool addr_changed = false;
            byte fl_cnt = 0; //flashovany pocet bajtov kvoli rozhodnutiu ci hex_32 alebo hex_8 formatu
            bool flag_ok_flash_under_bytes = false;

            hex32bit = false;
            binarydata = null;

            ArrayList file_data = new ArrayList();
            file_data.Capacity = 18;
            file_data.Clear();

            BinaryFile.hexline line = new hexline();
            StreamReader sr = new StreamReader(filename);
            StartAddress = 0xffffffffff;

            while (!sr.EndOfStream)
            {
                line.Line = sr.ReadLine();
                if (CalcLineCRC(line.Line_bytes, (byte)(line.Line_bytes.Length - 1)) != line.CRC)
                {
                    sr.Close();
                    return false;
                }
               
                switch (line.Record_type)
                {
                    case 0: //data line
                        // Only the first data record sets the start address. It uses the upper
                        // half from the last type 4 record, or 0 if none came yet.
                        if (StartAddress == 0xffffffffff)
                        {
                            start_address_H = m;
                            start_address_L = line.Address;
                            StartAddress = ((start_address_H << 16) + start_address_L);
                        }

                        if (addr_changed)
                        {
                            k = line.Address;
                            addr_changed = false;
                        }
                        // fl_cnt counts data records since the last type 4 record, and the mode
                        // test runs once, at the second of them. If this offset equals the
                        // previous offset j plus this record's count, addresses step by bytes and
                        // the image is in byte mode; otherwise it is in word mode. Example:
                        // 16-byte records at 0x0000 then 0x0010 give 16 == 0 + 16, so byte mode.
                        // Records at 0x0000 then 0x0008 give 8 != 16, so word mode.
                        fl_cnt++;
                        if (fl_cnt == 2 && flag_ok_flash_under_bytes == false )
                        {
                            Int64 ipom = ((m << 16) + line.Address) - (((start_address_H) << 16) + (start_address_L));
                            if (ipom == j + line.Byte_cnt)
                                hex32bit = false;
                            else
                                hex32bit = true;
                            flag_ok_flash_under_bytes = true;
                        }
                        j = ((m << 16) + line.Address) - (((start_address_H) << 16) + (start_address_L));

                        // Example: with 16 bytes already held, a byte-mode record at offset 0x20
                        // adds 16 bytes of 0xFF first. If the list is already past the target,
                        // nothing is added and the record lands at the current end.
                        int n = file_data.Count;
                        if (hex32bit)
                            for (int i = 0; i < (j * 2 - n); i++)//zaplnanie chybajucej casti hex suboru
                                file_data.Add((Byte)0xff);
                        else
                            for (int i = 0; i < (j - n); i++)//zaplnanie chybajucej casti hex suboru
                                file_data.Add((Byte)0xff);

                        for (int i = 0; i < line.Byte_cnt; i++)// precitanie datovych bajtov riadku hex suboru
                            file_data.Add(line.Data[i]);
                        break;
                    case 1: //end of file
                        break;
                    case 2: //extended segment address record - obsolete
                        break;
                    case 3: //start segment address record
                        break;
                    // The two data bytes form the upper half, high byte first: ":02000004ABCD82"
                    // gives m = 0xABCD. Resetting fl_cnt restarts the record count used by the
                    // mode test.
                    case 4: //extended linear address
                        fl_cnt = 0;
                        m = (((uint)line.Data[0] << 8) + line.Data[1]);
                        addr_changed = true;
                        break;
                    case 5: //start linear address
                        break;
                    default:
                        break;
                }
            }

            if (sr.EndOfStream)
            {
                binarydata = (byte[])file_data.ToArray(typeof(byte));
                sr.Close();
                return true;
            }
            else
            {
                sr.Close();
                return false;
            }
        }

        /// <summary>
        /// Lines hold 16 bytes in byte mode and 32 in word mode. In word mode every two bytes share
        /// one address, so each line advances the address by 16. An empty array yields only the
        /// optional start record and the end-of-file record.
        /// </summary>
        public bool CreateBinaryFile(string filename, ref Byte[] binarydata, bool hex32bit)
        {
            UInt64 i=0;
            UInt32 j = 0;
            UInt32 k = 0;
            UInt32 suma=0;
            UInt64 addr_b=0;

            StreamWriter sw = new StreamWriter(filename);

            BinaryFile.hexline file_line = new hexline(); //vytvorenie premennej hex line param a nastavenie adresy   
            addr_b= StartAddress;

            // Word images start with an explicit upper address record, whatever the start address.
            // Byte images get one only when the start address does not fit in 16 bits.
            if (hex32bit || StartAddress > 0xffff)
            {
                // Example: StartAddress 0x12340 has upper half 0x0001 and produces
                // ":020000040001F9".
                file_line.Byte_cnt = 2;
                file_line.Record_type = 4;//zapisanie adresy typu record* vzdy
                file_line.Address = 0;
                j= (UInt16)((addr_b >> 16) & (UInt64)0x00000000000000ffff);
                file_line.Data[0]= (byte)((j >> 8) & 0xff);
                file_line.Data[1] = (byte)(j & 0xff);
                
                file_line.CRC = CalcLineCRC(file_line.Line_bytes, (byte)(file_line.Line_bytes.Length - 1));
                sw.WriteLine(file_line.Line);
            }
            
            do
            {
                // i counts image bytes consumed, and dividing by 2 in word mode turns it into a
                // word offset. A further type 4 record is written whenever a line starts exactly
                // on a 64K boundary, under the same mode or address condition as above.
                addr_b = StartAddress + i / (Convert.ToByte(hex32bit)+1ul);
                if ((hex32bit || addr_b > 0xffff) && ((UInt16)(addr_b & (UInt64)0x00000000000000ffff) == 0))
                {
                    file_line.Byte_cnt = 2;
                    file_line.Record_type = 4;
                    file_line.Address = 0;
                    j = (UInt16)((addr_b >> 16) & (UInt64)0x00000000000000ffff);
                    file_line.Data[0] = (byte)((j >> 8) & 0xff);
                    file_line.Data[1] = (byte)(j & 0xff);
                    file_line.CRC = CalcLineCRC(file_line.Line_bytes, (byte)(file_line.Line_bytes.Length - 1));
                    sw.WriteLine(file_line.Line);
                }
                
                suma = 0;
                file_line.Address = Convert.ToUInt16(addr_b & (UInt64)0xffff);
                // A line holds 16 data bytes in byte mode and 32 in word mode; the last line holds
                // whatever bytes remain.
                file_line.Byte_cnt = Convert.ToByte(Math.Min(16ul + Convert.ToByte(hex32bit) * 16ul, (UInt64)binarydata.Length - i)); //nacitavanie datovych bajtov - moze byt 8/16 bit v zavislosti od param hex32bit
                file_line.Record_type = 0;
                // k numbers the lines, so line k starts at byte k*16 in byte mode or k*32 in word
                // mode. The sum only detects an all-0xFF line, whose sum is exactly Byte_cnt *
                // 255; any other byte makes it smaller.
                for (int j1 = 0; j1 < file_line.Byte_cnt; j1++)
                {
                    suma += binarydata[j1 + (16 + Convert.ToByte(hex32bit) * 16) * k];
                    i++;
                }
                k++;
                // All-0xFF lines, like the padding ReadBinaryFile adds, are not written, but i and
                // k still move past them.
                if (suma != (file_line.Byte_cnt * 255))
                {
                    for (int j1 = 0; j1 < file_line.Byte_cnt; j1++)
                    {
                        file_line.Data[j1] = binarydata[j1 + (16 + Convert.ToByte(hex32bit) * 16) * (k - 1)];
                    }
                    file_line.CRC = CalcLineCRC(file_line.Line_bytes, (byte)(file_line.Line_bytes.Length - 1));
                    sw.WriteLine(file_line.Line);
                }
            } while (i!= (UInt64)binarydata.Length);

            file_line.Byte_cnt = 0x00;//data length - 0 pre koncovy record
            file_line.Record_type = 1; // end of file record
            file_line.Address = 0x0000; // EOF record isn't using address
            // Count 0, address 0 and type 1 give checksum 0xFF, so the line is ":00000001FF".
            file_line.CRC = CalcLineCRC(file_line.Line_bytes, (byte)(file_line.Line_bytes.Length - 1)); //vypocet crc pre riadok hex suboru
            sw.WriteLine(file_line.Line);
            sw.Close();

            return true;
        }

        /*******************************************************************
        * Method            ReadBinaryFileAsText
        * Parametr          filename        -- cesta a nazov suboru 
         *               baBinyFileTxt   -- vystupne parametre
        * 
        * Business          cielom metody je precitanie obsahu suboru a ich nasledne 
        *                  ulozenie do byteoveho pola 
        *
        * Return            bool                       - stav operacie 
        *                  byte[][] baHexFileTxt     - nacitany obsah hex suboru
        */
        public bool ReadBinaryFileAsText(string filename, out byte[][] baHexFileTxt)
        {
            char[][] baHexFile;
            byte[][] baTest;
            int Length = 0;
            string sLine;
            UInt32 iCnt = 0;

            // The arrays are sized from the number of lines in the file.
            Length = System.IO.File.ReadAllLines(filename).Length;
            // An empty file returns false with a null result. Otherwise the file is read a second
            // time. Each line, without its line ending, becomes one array of ASCII bytes, and
            // non-ASCII characters become '?'.
            if (Length > 0)
            {
                baHexFile = new char[Length][];
                baTest = new byte[Length][];

                StreamReader sr = new StreamReader(filename);
                while (!sr.EndOfStream)
                {
                    sLine = sr.ReadLine();
                    baHexFile[iCnt] = sLine.ToCharArray();
                    baTest[iCnt] = Encoding.ASCII.GetBytes(sLine);
                    iCnt++;
                }

                sr.Close();
                baHexFileTxt = baTest;
                return true;
            }
            else
            {
                baHexFileTxt = null;
                return false;
            }
        }


        /*******************************************************************
        * Method            GetBytes
        * Parametr          baBinaryData    - binarny subor 
        *                  ulAddress       - adresa
        *                  uiLength        - dlzka
        * Business          cielom metody je vratit pozadovany pocet bajtov
        *
        * Return            BYte[] datove bajty
        */
        /*podla tejto metody sa vyberaju dalsie datove byty, ulAdresa je adresa ktoru chcem flashovat, uiLength je pocet bajtov ktory mi vrati */
        public byte[] GetBytes(byte[] baBinaryData, uint ulAddress, ushort uiLength, bool bHex32bit)
        {
            // uiLength counts addresses, and in word mode each address is two bytes. A doubled
            // length above 65535 wraps in the ushort cast.
            if (bHex32bit)//hex32bit==1
            {
                uiLength = (ushort)(uiLength*2);
            }
            else
            {

            }
            byte[] SendData = new byte[uiLength];
            // Example: StartAddress 0x1000, ulAddress 0x1004 and length 8 in word mode copy 16
            // bytes from image offset 8. An address below StartAddress returns an empty array.
            if (ulAddress >= StartAddress)
            {
                // The byte offset into the image is the address difference, times two in word
                // mode. The copy throws if the range runs past the image.
                Array.Copy(baBinaryData, (ulAddress - (UInt32)StartAddress) * (bHex32bit ? 2u : 1u), SendData, 0, uiLength);
            }
            else
            {
                SendData = new byte[0];
            }

            return SendData;

        }


        //////////////////////////////////////////////////////////////////////////////

        public byte CalcLineCRC(byte[] data, byte data_len)
        {
            // Two's-complement checksum: sum the first data_len bytes, keep the low byte, and
            // subtract it from 256. The mask turns a low byte of 0 into 0 rather than 256.
            // Example: 02 00 00 04 AB CD sums to 0x17E, low byte 0x7E, result 0x82.
            UInt32 sum = 0;

            for (int i = 0; i < data_len; i++)
            {
                sum += data[i];
            }
            sum &= 0xff;
            sum = 256 - sum;

            return (byte)((sum) & 0xff);
        }
    }
}
