/*
 * Reads, rewrites and writes Intel HEX files as flat byte buffers. HexLine parses one record's
 * text into count, address, type, data and checksum, and it rebuilds the text from those fields;
 * readers compare CalcLineCRC against the stored checksum, and writers store it. ReadHexFileAsBin
 * first calls CheckIsHex32 to choose a mode. It then expands the data records into a buffer that
 * starts at the first data record's address, fills gaps with 0xFF, and keeps that address in
 * StartAddress. GetBytes and CreateHexFile use StartAddress. NormalizeHexFile reads a file through
 * ReadHexFileAsBin and writes a fixed-size record for each chunk that is not all 0xFF.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;

namespace ZennoTec
{
    public class BinaryFile
    {
        /// <summary>
        /// ulong.MaxValue marks that no data record has been seen yet; the readers replace it with
        /// the absolute address of the first data record.
        /// </summary>
        private ulong _StartAddress = ulong.MaxValue;
        public ulong StartAddress
        {
            get
            {
                return this._StartAddress;
            }
            set
            {
                this._StartAddress = value;
            }
        }


        /// <summary>
        /// Rewrites filename into normalizedFileName so that each data record holds exactly dataLen
        /// bytes, then copies the rows that lie beyond endAddr unchanged; returns true whenever it
        /// completes.
        /// </summary>
        public bool NormalizeHexFile(string filename, string normalizedFileName, int dataLen, uint startAddr = 0, uint endAddr = 0xffffFFFF)
        {
            List<string> startRows = new List<string>();
            List<string> endRows = new List<string>();
            byte[] binarydata;
            bool is32hex;

            // Besides the buffer, this call sets StartAddress and the hex32 flag, and it fills
            // endRows with the raw rows past endAddr.
            ReadHexFileAsBin(filename, out binarydata, out is32hex, ref startRows, ref endRows, startAddr, endAddr);
            using (FileStream fs = File.Create(normalizedFileName))
            {
                byte[] baData;

                HexLine line = new HexLine();

                //create data array for empty data
                byte[] baEmptyMemorySegment = new byte[dataLen].Select(x => Convert.ToByte(0xff)).ToArray();

                // Start of the 64 KiB window last announced by an extended address record; it
                // begins at 0, so offsets below 0x10000 need no such record.
                int prevExtAddr = 0;

                // Walks the buffer in dataLen steps; each record's address comes from the buffer
                // offset i, not from StartAddress plus i.
                for (int i = 0; i < binarydata.Length; i += dataLen)
                {
                    //Take one segment from the binary data
                    if (i + dataLen < binarydata.Length)
                    {
                        baData = new ArraySegment<byte>(binarydata, i, dataLen).ToArray();
                    }
                    else
                    {
                        // The last chunk takes the remaining bytes and is padded with 0xFF up to
                        // dataLen, even when it ends exactly at the buffer end. For example, 40
                        // bytes with dataLen 16 give full chunks at 0 and 16, and at 32 a chunk of
                        // 8 data bytes plus 8 pad bytes.
                        baData = new ArraySegment<byte>(binarydata, i, binarydata.Length - (i)).ToArray().Concat(new ArraySegment<byte>(baEmptyMemorySegment, 0, dataLen - (binarydata.Length - (i)))).ToArray();
                    }

                    //compare the segment against reference array full of 0xff
                    //if different then add the segment to the normalized file
                    if (!baData.SequenceEqual(baEmptyMemorySegment))
                    {
                        //if beyond full 16bit segment, add the extended linear address type row
                        if (i > (prevExtAddr + 0xffff))
                        {
                            // Extended Linear Address record whose two data bytes carry the upper
                            // 16 bits of the offset. For example, i = 0x10000 writes data 00 01
                            // and moves prevExtAddr to 0x10000, so records up to 0x1FFFF need no
                            // new one.
                            line.ByteCount = 2;
                            line.Address = 0;
                            line.Record_type = 4;
                            line.Data = new byte[] { (byte)(i >> 24), (byte)(i >> 16) };
                            // The checksum covers every line byte except the last, which is the
                            // checksum slot itself.
                            line.CRC = CalcLineCRC(line.Line_bytes, (byte)((line.Line_bytes.Length) - 1));
                            // The byte count equals Line.Length because the record text is ASCII
                            // hex.
                            fs.Write(new UTF8Encoding(true).GetBytes(line.Line), 0, line.Line.Length);
                            fs.Write(new UTF8Encoding(true).GetBytes("\r\n"), 0, 2);
                            prevExtAddr = (int)(i & 0xffff0000);
                        }

                        // ByteCount is set before Data, because the ByteCount setter replaces Data
                        // with a fresh array of that length.
                        line.ByteCount = (byte)dataLen;
                        // Only the low 16 bits of the offset go into the record; the last extended
                        // address record carries the upper bits.
                        line.Address = (ushort)i;
                        line.Record_type = 0;
                        line.Data = baData;
                        line.CRC = CalcLineCRC(line.Line_bytes, (byte)((line.Line_bytes.Length) - 1));
                        fs.Write(new UTF8Encoding(true).GetBytes(line.Line), 0, line.Line.Length);
                        fs.Write(new UTF8Encoding(true).GetBytes("\r\n"), 0, 2);
                    }
                }

                // Rows that the reader placed beyond endAddr are appended verbatim after the data
                // records.
                foreach (string s in endRows)
                {
                    fs.Write(new UTF8Encoding(true).GetBytes(s), 0, s.Length);
                    fs.Write(new UTF8Encoding(true).GetBytes("\r\n"), 0, 2);
                }
            }

            return true;
        }
        /// <summary>
        /// Convenience overload that discards the rows outside the address window.
        /// </summary>
        public bool ReadHexFileAsBin(string filename, out byte[] binarydata, out bool hex32bit, uint startAddr = 0, uint endAddr = 0xffffFFFF)
        {
            List<string> startRows = new List<string>();
            List<string> endRows = new List<string>();
            return ReadHexFileAsBin(filename, out binarydata, out hex32bit, ref startRows, ref endRows, startAddr, endAddr);
        }
        /// <summary>
        /// Expands the data records into one byte array. startAddr and endAddr are offsets relative
        /// to StartAddress, and they select which data records are copied. A checksum mismatch or a
        /// read error returns false and leaves binarydata null.
        /// </summary>
        public bool ReadHexFileAsBin(string filename, out byte[] binarydata, out bool hex32bit, ref List<string> startRows, ref List<string> endRows, uint startAddr = 0, uint endAddr = 0xffffFFFF)
        {

            ulong addr;
            uint seg = 0;
            // Reset so that the first data record of this file defines StartAddress; CheckIsHex32
            // below reads the same file and normally leaves StartAddress at that same address.
            this.StartAddress = ulong.MaxValue;

            hex32bit = CheckIsHex32(filename);
            binarydata = null;

            ArrayList binArray = new ArrayList();
            binArray.Capacity = 18;

            HexLine line = new HexLine();

            StreamReader r = new StreamReader(filename);
            while (!r.EndOfStream)
            {
                try
                {
                    line.Line = r.ReadLine();
                }
                catch
                {
                    return false;
                }
                // A record whose stored checksum disagrees with the computed one aborts the whole
                // read.
                if (CalcLineCRC(line.Line_bytes, (byte)((line.Line_bytes.Length) - 1)) != line.CRC)
                {
                    r.Close();
                    return false;
                }
                RecordTypes type = (RecordTypes)line.Record_type;
                switch (type)
                {
                    case RecordTypes.Data:
                        if (this.StartAddress == ulong.MaxValue)
                        {
                            this.StartAddress = (uint)(seg << 16) + line.Address;
                        }

                        // Offset relative to the first data record. For example, seg 0x0001,
                        // address 0x0010 and StartAddress 0x00010000 give 0x10.
                        addr = ((uint)seg << 16) + line.Address - this.StartAddress;
                        if (addr>=startAddr && addr<=endAddr)
                        {
                            int count = binArray.Count;
                            // Pads with 0xFF up to the record's position, which is addr, or twice
                            // addr in hex32bit mode; the record's data is then appended in file
                            // order.
                            for (uint i = 0; i < addr * (uint)(hex32bit ? 2 : 1) - (uint)count; i++) binArray.Add((byte)255);
                            binArray.AddRange(line.Data.Take(line.ByteCount).ToArray());
                        }

                        break;
                    case RecordTypes.ExtendedLinearAddress:
                        // Upper 16 bits of the absolute addresses that follow, taken from the
                        // record's two big-endian data bytes.
                        seg = (uint)(line.Data[0] << 8) + (uint)line.Data[1];
                        break;
                    case RecordTypes.StartLinearAddress:
                        //nothing to do
                        break;
                }



                // Computed again for every record type with the current segment, so non-data rows
                // are also sorted into startRows or endRows by where they fall.
                addr = ((uint)seg << 16) + line.Address - this.StartAddress;
                if (addr < startAddr)
                {
                    startRows.Add(line.Line);
                }
                if (addr > endAddr)
                {
                    endRows.Add(line.Line);
                }
            }

            if (r.EndOfStream)
            {
                // The ArrayList holds boxed bytes; ToArray(typeof(byte)) unboxes them into the
                // result array.
                binarydata = (byte[])binArray.ToArray(typeof(byte));
                r.Close();
                return true;
            }
            else
            {
                r.Close();
                return false;
            }
        }
        /// <summary>
        /// Chooses the mode from the first two data records. It returns true when the first record
        /// sits at absolute address 0x00078000, or when the second record does not start right
        /// after the first. It returns false when the two are contiguous, when fewer than two data
        /// records exist, or on a read or checksum error. For example, 16 bytes at 0x0000 followed
        /// by a record at 0x0010 give false, while a next record at 0x0020 gives true. It also sets
        /// StartAddress as a side effect.
        /// </summary>
        private bool CheckIsHex32(string filename)
        {
            ulong addr, addrprev = 0;
            uint seg = 0;
            this.StartAddress = ulong.MaxValue;
            byte firstline = 0;

            HexLine line = new HexLine();

            StreamReader r = new StreamReader(filename);
            while (!r.EndOfStream)
            {
                try
                {
                    line.Line = r.ReadLine();
                }
                catch
                {
                    return false;
                }
                if (CalcLineCRC(line.Line_bytes, (byte)((line.Line_bytes.Length) - 1)) != line.CRC)
                {
                    r.Close();
                    return false;
                }
                RecordTypes type = (RecordTypes)line.Record_type;
                switch (type)
                {
                    case RecordTypes.Data:
                        if (this.StartAddress == ulong.MaxValue)
                        {
                            this.StartAddress = (uint)(seg << 16) + line.Address;
                            if (this.StartAddress == 0x00078000)
                            {
                                r.Close();
                                return true;
                            }
                        }
                        // Counts the data records; after the first one, addrprev holds the offset
                        // just past its data.
                        firstline++;
                        addr = ((uint)seg << 16) + line.Address - this.StartAddress;
                        if (firstline == 2)
                        {
                            if (addr == addrprev)
                            {
                                r.Close();
                                return false;
                            }
                            else
                            {
                                r.Close();
                                return true;
                            }
                        }
                        else addrprev = addr + line.ByteCount;
                        break;
                    case RecordTypes.ExtendedLinearAddress:
                        seg = ((uint)line.Data[0] << 8) + line.Data[1];
                        break;
                    case RecordTypes.StartLinearAddress:
                        //nothing to do
                        break;

                }
            }
            r.Close();
            return false;
        }
        /// <summary>
        /// Returns each text line unchanged as ASCII bytes; an empty file returns false with null.
        /// The row count is held in UInt16.
        /// </summary>
        public bool ReadHexFileAsAciiHexLines(string filename, out byte[][] baHexFileTxt)
        {
            char[][] caHexFileTxt;
            byte[][] hexFileTxt;
            UInt16 i;
            UInt16 rows;
            string txt;

            // The file is read once to size the arrays, then again line by line to fill them.
            rows = (UInt16)File.ReadAllLines(filename).Length;
            if (rows > 0)
            {
                caHexFileTxt = new char[rows][];
                hexFileTxt = new byte[rows][];
                StreamReader r = new StreamReader(filename);
                i = 0;

                while (!r.EndOfStream)
                {
                    txt = r.ReadLine();
                    caHexFileTxt[i] = txt.ToCharArray();
                    hexFileTxt[i] = Encoding.ASCII.GetBytes(txt);
                    i++;
                }
                baHexFileTxt = hexFileTxt;
                r.Close();
                return true;
            }
            else
            {
                baHexFileTxt = null;
                return false;
            }
        }
        /// <summary>
        /// Converts each line, after its first character, from hex text to bytes, so each entry
        /// holds count, address, type, data and checksum; an empty file returns false with null.
        /// </summary>
        public bool ReadHexFileAsBinHexLines(string filename, out byte[][] hexLines)
        {
            int i;
            int rows;

            rows = (UInt16)File.ReadAllLines(filename).Length;
            i = 0;
            if (rows > 0)
            {
                hexLines = new byte[rows][];
                StreamReader r = new StreamReader(filename);

                while (!r.EndOfStream)
                {
                    hexLines[i++] = ByteConvert.StringToByteArray(r.ReadLine().Substring(1));
                }
                r.Close();
                return true;
            }
            else
            {
                hexLines = null;
                return false;
            }
        }
        /// <summary>
        /// Copies from a buffer laid out by ReadHexFileAsBin. In hex32bit mode each value takes two
        /// bytes, so uiLength doubles. The source index is twice the distance from StartAddress, so
        /// ulAddress = StartAddress + 8 starts at index 16. An address below StartAddress yields an
        /// empty array.
        /// </summary>
        public byte[] GetBytes(byte[] baBinaryData, uint ulAddress, uint uiLength, bool bHex32bit)
        {
            if (bHex32bit)
            {
                uiLength *= 2;
            }
            byte[] bytes = new byte[uiLength];

            if (ulAddress >= StartAddress)
            {
                Array.Copy(baBinaryData, (uint)(ulAddress - StartAddress) * 2, bytes, 0, uiLength);
            }
            else
            {
                bytes = new byte[0];
            }

            return bytes;
        }

        /// <summary>
        /// Intel HEX record types; the readers act only on Data and ExtendedLinearAddress, and
        /// other types pass through the switches without effect.
        /// </summary>
        enum RecordTypes
        {
            Data = 0,                   // 00 
            EndOfFile = 1,              // 01
            ExtendedSegmentAddress = 2, // 02
            StartSegmentAddress = 3,    // 03
            ExtendedLinearAddress = 4,  // 04
            StartLinearAddress = 5      // 05
        }

        /// <summary>
        /// Writes binarydata as records of 16 bytes, or 32 bytes in hex32bit mode, at addresses
        /// counted from StartAddress. It skips any record whose bytes are all 0xFF and ends with an
        /// end-of-file record. The buffer length must be a non-zero multiple of the record size,
        /// because the loop stops only when count equals that length.
        /// </summary>
        public bool CreateHexFile(string filename, ref byte[] binarydata, bool hex32bit)
        {
            UInt16 i, ii;
            ulong extendedAddr = 0;
            ulong count = 0;
            uint addr;
            ulong offset = 0;
            ulong segment = StartAddress;

            StreamWriter w = new StreamWriter(filename);
            HexLine line = new HexLine();
            do
            {
                line.ByteCount = (byte)(16 + Convert.ToByte(hex32bit) * 16);
                addr = 0;
                for (i = 0; i < line.ByteCount; i++)
                {
                    // Sums the block's bytes; the sum reaches ByteCount * 0xFF only when every
                    // byte is 0xFF, which the check below uses to skip empty blocks.
                    addr += binarydata[i + (line.ByteCount * offset)];
                    count++;
                }

                offset++;
                if (addr != (line.ByteCount * 0xff))
                {
                    // Address of this block: the bytes before it, halved in hex32bit mode, are
                    // added to StartAddress and made relative to the current extended base. For
                    // example, with StartAddress 0x8000 and 16-byte records, the third block has
                    // count 48, giving segment 0x8000 + 32 = 0x8020.
                    segment = StartAddress + (count - line.ByteCount) / (Convert.ToByte(hex32bit) + 1ul) - extendedAddr;

                    if (segment > 0xffff)
                    {
                        // Leaving the 64 KiB window writes an Extended Linear Address record and
                        // moves extendedAddr to the new window's base; segment becomes absolute
                        // here and is masked to 16 bits below.
                        line.ByteCount = 2;
                        line.Record_type = (byte)RecordTypes.ExtendedLinearAddress;
                        line.Address = 0;
                        segment += extendedAddr;
                        addr = (ushort)((segment >> 16) & 0xffff);
                        extendedAddr = segment & 0xffff0000;
                        line.Data[0] = (byte)((addr >> 8) & 0xff);
                        line.Data[1] = (byte)((addr) & 0xff);
                        line.CRC = CalcLineCRC(line.Line_bytes, (byte)((line.Line_bytes.Length) - 1));
                        w.WriteLine(line.Line);
                    }

                    line.Address = (ushort)(segment & 0xffff);
                    // ByteCount is set again because the extended record changed it, and the
                    // setter allocates the Data array that the loop then fills.
                    line.ByteCount = (byte)(16 + Convert.ToByte(hex32bit) * 16);
                    line.Record_type = (byte)RecordTypes.Data;
                    for (ii = 0; ii < line.ByteCount; ii++)
                    {
                        line.Data[ii] = binarydata[ii + (line.ByteCount * (offset - 1))];
                    }
                    line.CRC = CalcLineCRC(line.Line_bytes, (byte)((line.Line_bytes.Length) - 1));
                    w.WriteLine(line.Line);
                }

            } while ((long)count != binarydata.Length);

            // End-of-file record with no data; its checksum works out to 0xFF, giving :00000001FF.
            line.ByteCount = 0;
            line.Record_type = (byte)RecordTypes.EndOfFile;
            line.Address = 0;
            line.CRC = CalcLineCRC(line.Line_bytes, (byte)((line.Line_bytes.Length) - 1));
            w.WriteLine(line.Line);
            w.Close();

            return true;
        }
        /// <summary>
        /// Intel HEX checksum: the two's complement of the low byte of the sum of the first
        /// data_len bytes. For example, 02 00 00 04 00 01 sums to 7, giving 0xF9.
        /// </summary>
        public byte CalcLineCRC(byte[] data, byte data_len)
        {
            UInt32 checksum = 0;

            for (int i = 0; i < data_len; i++)
            {
                checksum += data[i];
            }
            checksum = (0x100 - (checksum & 0xff));
            checksum &= 0xff;
            return ((byte)checksum);
        }

        /// <summary>
        /// One Intel HEX record. Assigning Line parses a record text, and the other setters change
        /// single fields. Reading Line or Line_bytes rebuilds them from the current fields, so CRC
        /// must be recomputed after any edit.
        /// </summary>
        public struct HexLine
        {
            private string _line;
            private byte _byte_cnt;
            private UInt16 _address;
            private byte _record_type;
            private byte[] _data;
            private byte _crc;
            private byte[] _line_bytes;

            /// <summary>
            /// Sets every field to empty or zero; a record text is parsed only by assigning Line.
            /// </summary>
            public HexLine(string line)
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
                    // Rebuilds the text from the fields as ':' followed by uppercase hex without
                    // separators.
                    _line = ":" + BitConverter.ToString(Line_bytes).Replace("-", "");
                    return _line;
                }
                set
                {
                    _line = value;
                    // Fixed text layout: ':' first, then the count at index 1, the address at 3,
                    // the type at 7 and the data from 9, with the checksum after 2 * count data
                    // characters. The checksum is kept as read so that readers can compare it.
                    _byte_cnt = Byte.Parse(_line.Substring(1, 2), System.Globalization.NumberStyles.AllowHexSpecifier);
                    _record_type = Byte.Parse(_line.Substring(7, 2), System.Globalization.NumberStyles.AllowHexSpecifier);
                    _address = UInt16.Parse(_line.Substring(3, 4), System.Globalization.NumberStyles.AllowHexSpecifier);
                    _crc = Byte.Parse(_line.Substring(9 + (_byte_cnt * 2), 2), System.Globalization.NumberStyles.AllowHexSpecifier);

                    // Count, two big-endian address bytes, type, data and checksum make ByteCount
                    // + 5 bytes.
                    _line_bytes = new byte[_byte_cnt + 1 + 2 + 1 + 1];
                    _line_bytes[0] = _byte_cnt;
                    _line_bytes[1] = (byte)(_address / 0x100);
                    _line_bytes[2] = (byte)(_address % 0x100);
                    _line_bytes[3] = _record_type;

                    _data = new byte[_byte_cnt];
                    for (int i = 0; i < _byte_cnt; i++)
                    {
                        _data[i] = Byte.Parse(_line.Substring(9 + (i * 2), 2), System.Globalization.NumberStyles.AllowHexSpecifier);
                        _line_bytes[i + 4] = _data[i];
                    }
                    _line_bytes[_line_bytes.Length - 1] = _crc;
                }
            }
            public byte[] Data
            {
                get
                {
                    return _data;
                }
                set
                {
                    _data = value;
                }
            }
            public byte ByteCount
            {
                get
                {
                    return _byte_cnt;
                }
                set
                {
                    _byte_cnt = value;
                    // Changing the count discards the existing data, so Data must be assigned
                    // after ByteCount.
                    _data = new byte[_byte_cnt];
                }
            }
            public byte Record_type
            {
                get
                {
                    return _record_type;
                }
                set
                {
                    _record_type = value;
                }
            }
            public UInt16 Address
            {
                get
                {
                    return _address;
                }
                set
                {
                    _address = value;
                }
            }
            public byte CRC
            {
                get
                {
                    return _crc;
                }
                set
                {
                    _crc = value;
                }
            }
            public byte[] Line_bytes
            {
                get
                {
                    // Reads _data for ByteCount entries, so Data must be at least that long.
                    _line_bytes = new byte[_byte_cnt + 1 + 2 + 1 + 1];
                    _line_bytes[0] = _byte_cnt;
                    _line_bytes[1] = (byte)(_address / 0x100);
                    _line_bytes[2] = (byte)(_address % 0x100);
                    _line_bytes[3] = _record_type;
                    for (int i = 0; i < _byte_cnt; i++)
                    {
                        _line_bytes[i + 4] = _data[i];
                    }
                    _line_bytes[_line_bytes.Length - 1] = _crc;
                    return _line_bytes;
                }
                set
                {
                    _line_bytes = value;
                }
            }
        }

        public ushort[] GetBinaryData(byte[] binarydata, uint address, ushort len )
        {
            ushort[] binarray = new ushort[len];

            return binarray;
        }
    }
}
