/*
 * Builds a TLS_4_90 PSU-control read request and compares it byte for byte, then feeds a module
 * reply one byte at a time into a fresh Protocol_TLS_4_90 instance and decodes the control word
 * from it. The same parser instance then receives a copy with a corrupted checksum, so it must be
 * idle again after a completed frame. The EEPROM tests write a table with one EepromFile_TLS_4_90
 * and read it back through a second one. The log test checks the header and row layout that
 * LogFile_TLS_4_90 produces.
 */
using GardeRex_Devices.TLS_4_90;
using JalraRen.TLS_4_90;
using Xunit;

namespace JalraRen.Tests
{
    // TLS_4_90: the PSU-control read frame (Device_TLS_4_90.Read_PSU_Control) and the module's reply parsed by
    // the protocol; the EEPROM table file (EepromFile_TLS_4_90, as
    // Device_TLS_4_90.Export/ImportEepromTable use it) and the log (the device library's LogFile_TLS_4_90).
    // Device_TLS_4_90 and SerialComMessages_TLS_4_90 hold WPF types, so they can't run here.
    public class Device_TLS_4_90Tests
    {
        [Fact]
        public void Psu_control_read_goes_to_the_module_and_its_reply_parses()
        {
            // Read_PSU_Control -> TxMsg_ReadChnannelVal(SubAddrTCP 17, CHNID_PSU_CONTROL): {code, READ, read args}
            var ch = Protocol_TLS_4_90.saChannels[(int)Protocol_TLS_4_90.eChannelID.CHNID_PSU_CONTROL];
            Assert.Equal(0, ch.bReadArgsLengthInBytes);
            // Read args are 0 bytes long, so the payload is only the channel code and READ. The
            // length byte 9 counts every byte of the frame, from the start byte to the checksum.
            byte[] frame = Protocol_TLS_4_90.CreateCompleteTxMessage(17, new byte[] { ch.bChannel_code, Protocol_TLS_4_90.READ }, 1);
            // start, length 9, module 17, host 0, reply request, token, channel 0x96, read, sum 433 & 0xFF
            Assert.Equal(new byte[] { 0xFF, 9, 17, 0, 1, 1, 0x96, 0x00, 0xB1 }, frame);

            // Module 17 (byte 3) answers the host with the control word 0x0003 (stand-by and inhibit).
            byte[] reply = { 0xFF, 11, 0, 17, 0, 1, 0x96, 0x00, 0x00, 0x03, 0 };
            // Checksum: 255+11+0+17+0+1+150+0+0+3 = 437, and the (byte) cast keeps the low byte,
            // 0xB5.
            reply[10] = (byte)reply.Take(10).Sum(b => b);
            var p = new Protocol_TLS_4_90();
            GARDEREX_Library.Protocol.RxMessage rx = null;
            bool done = false;
            // done is overwritten on each byte, so only the result for the last byte counts, and
            // rx is only meaningful when that result is true.
            foreach (byte b in reply) done = p.RxedMessageFrame(b, out rx);
            Assert.True(done);
            Assert.Equal(0, rx.bReceiverAddress);
            Assert.Equal(17, rx.bSenderAddress);
            // The parser returns the whole frame, including the start, length and checksum bytes,
            // so payload offsets count from the start byte (the value is at 8 and 9).
            Assert.Equal(reply, rx.baRxMessageData);
            byte code = rx.baRxMessageData[(int)Protocol_TLS_4_90.eFrameData.PACKET_DATA_CHANNEL];
            // FindIndex returns the table slot of the first entry with code 0x96, so this also
            // requires that slot to equal the CHNID_PSU_CONTROL id.
            Assert.Equal((int)Protocol_TLS_4_90.eChannelID.CHNID_PSU_CONTROL, Array.FindIndex(Protocol_TLS_4_90.saChannels, c => c.bChannel_code == code));
            // The word is big-endian: (0x00 << 8) | 0x03 = 3, which sets bits 0 and 1. The next
            // two asserts pass only if the standby and inhibit enums name those bit positions.
            ushort word = (ushort)((rx.baRxMessageData[8] << 8) | rx.baRxMessageData[9]);
            // the bits the screen's control flags show
            Assert.NotEqual(0, word & (1 << (int)Protocol_TLS_4_90.eStatusWordsTCP_PSUControl.eStandbyMode));
            Assert.NotEqual(0, word & (1 << (int)Protocol_TLS_4_90.eStatusWordsTCP_PSUControl.eInhibitModeSW));

            // A reply whose sum byte is off is not handed on.
            byte[] bad = (byte[])reply.Clone();
            // Flipping the low bit turns 0xB5 into 0xB4. Because p is the same instance, this also
            // checks that it accepts a new frame after the previous one.
            bad[^1] ^= 0x01;
            foreach (byte b in bad) done = p.RxedMessageFrame(b, out rx);
            Assert.False(done);
        }

        [Fact]
        public void Eeprom_table_file_writes_and_reads_back()
        {
            // GetTempFileName creates an empty file. Deleting it makes OpenFile(true) start with
            // no file, and the finally block removes the file even if an assert fails.
            string path = Path.GetTempFileName();
            File.Delete(path);
            try
            {
                // as ExportEepromTable writes it: title, column names, one row per entry
                var file = new EepromFile_TLS_4_90 { sFilePath = path };
                Assert.True(file.OpenFile(true));
                file.WriteHeader();
                foreach (var (addr, dec) in new[] { ("0", "65"), ("1", "255"), ("2", "7") })
                {
                    // The same value array is reused for every row, and WriteData writes whatever
                    // the cells hold, so only these two cells change from row to row.
                    file.saFileEepromLineValues[(int)EepromFile_TLS_4_90.eFileEepromValueIdx.eByteLoc].sVal = addr;
                    file.saFileEepromLineValues[(int)EepromFile_TLS_4_90.eFileEepromValueIdx.eContentDec].sVal = dec;
                    file.WriteData();
                }
                file.CloseFile();
                Assert.Equal("EEPROM Table TLS_4_90", File.ReadLines(path).First());

                // A second instance reads the file back, so nothing carries over from the writer's
                // state.
                var back = new EepromFile_TLS_4_90 { sFilePath = path };
                Assert.True(back.OpenFile(false));
                back.ReadData();
                back.CloseFile();
                // Addresses come from the byte-location column and values from the decimal column,
                // one per written row.
                Assert.Equal(3, back.uiDataCount);
                Assert.Equal(new[] { "0", "1", "2" }, back.saAddress.Take(3));
                Assert.Equal(new[] { "65", "255", "7" }, back.saValue.Take(3));
            }
            finally { File.Delete(path); }
        }

        [Fact]
        public void Eeprom_table_not_starting_at_address_0_reads_one_row()
        {
            string path = Path.GetTempFileName();
            try
            {
                // In "5;;;;;;9" the address sits in column 0 and the value in column 6, after six
                // separators. The table starts at address 5, not 0.
                File.WriteAllLines(path, new[] { "EEPROM Table TLS_4_90", "names", "5;;;;;;9", "6;;;;;;8" });
                var back = new EepromFile_TLS_4_90 { sFilePath = path };
                Assert.True(back.OpenFile(false));
                back.ReadData();
                back.CloseFile();
                // Only the first row is counted and its value "9" lands in slot 0; the row for
                // address 6 is not read in.
                Assert.Equal(1, back.uiDataCount);
                Assert.Equal("9", back.saValue[0]);
            }
            finally { File.Delete(path); }
        }

        [Fact]
        public void Log_file_writes_header_and_row()
        {
            string path = Path.GetTempFileName();
            File.Delete(path);
            try
            {
                var log = new LogFile_TLS_4_90(path, ".csv");
                // The header is written before OpenFile(true), and the 3-line check below expects
                // that opening afterwards keeps those lines.
                log.WriteHeader();
                log.saFileLogValues[(int)LogFile_TLS_4_90.eFileLogValueIdx.eVout].sVal = "90.5";
                Assert.True(log.OpenFile(true));
                log.WriteData();
                log.CloseFile();

                string[] lines = File.ReadAllLines(path);
                // The three lines are the title, the column names and one data row.
                Assert.Equal(3, lines.Length);
                Assert.StartsWith("Time;VinL12 [Vac];VinL23 [Vac];VinL31 [Vac];", lines[1]);
                string[] cells = lines[2].Split(';');
                Assert.Equal(20, cells.Length); // 19 columns, each followed by ';'
                Assert.Equal("90.5", cells[(int)LogFile_TLS_4_90.eFileLogValueIdx.eVout]);
                // The time column is filled by the writer rather than left as an unset value.
                Assert.NotEqual("NA", cells[0]);
            }
            finally { File.Delete(path); }
        }
    }
}
