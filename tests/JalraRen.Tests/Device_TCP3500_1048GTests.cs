/*
 * Tests the TCP3500_1048G protocol and file helpers without a WPF runtime. An Iout reply with a
 * byte-sum checksum is fed one byte at a time into the static reply parser, which is reset before
 * frame tests because its state lasts between calls. The tests cover a good frame, a bad checksum,
 * a frame without data bytes, and frames cut short by a reset or a tiny length. A separate test
 * checks that the CRC8 used on the second COM port frame comes out as zero over a whole frame. The
 * CSV tests round-trip EEPROM and log files through unique temp paths.
 */
using JalraRen.TCP3500_1048G;
using Xunit;

namespace JalraRen.Tests
{
    // TCP3500_1048G: the reply parser and CRC8 of Protocol_TCP3500_1048G and the device's EEPROM/log CSV files.
    // The frame builder (SerialCom_TCP3500_1048G.CreateCompleteTxMessage) and Device_TCP3500_1048G hold
    // DispatcherTimers in their static/instance init, so they can't run without the WPF runtime.
    public class Device_TCP3500_1048GTests
    {
        // Reply of device 7 to the host (0x80): channel Iout, status 0, value 7300 (0x1C84); last byte = low byte of the sum.
        private static byte[] IoutReply()
        {
            // The channel code comes from the CHNID_IOUT table entry rather than a literal.
            byte code = Protocol_TCP3500_1048G.saChannels[(int)Protocol_TCP3500_1048G.eChannelID.CHNID_IOUT].bChannel_code;
            // The frame is 11 bytes, matching byte 1. Bytes 8 and 9 carry 7300 as 0x1C then 0x84,
            // high byte first, and the last byte is filled by the checksum loop.
            byte[] f = { 0xFF, 11, 0x80, 7, 0, 1, code, 0, 0x1C, 0x84, 0 };
            int sum = 0;
            for (int i = 0; i < f.Length - 1; i++) sum += f[i];
            f[f.Length - 1] = (byte)(sum & 0xFF);
            return f;
        }

        /// <summary>
        /// Passes the bytes one at a time and returns only the last call's result and message.
        /// </summary>
        private static bool Feed(byte[] frame, out Protocol_TCP3500_1048G.RxMessage msg)
        {
            bool done = false;
            msg = default;
            foreach (byte b in frame)
                done = Protocol_TCP3500_1048G.RxedMessageFrame(b, out msg);
            return done;
        }

        [Fact]
        public void Reply_frame_is_parsed_with_address_channel_payload_and_checksum()
        {
            byte[] frame = IoutReply();
            // The reset clears parser state left over from earlier tests.
            Protocol_TCP3500_1048G.ResetRxedMessageFrame();

            Assert.True(Feed(frame, out var msg));
            Assert.Equal(0x80, msg.bReceiverAddress);
            Assert.Equal(7, msg.bSenderAddress);
            // The channel byte is compared with CMD_CODE_GET_VOUT, so that constant and the
            // CHNID_IOUT table entry must hold the same code.
            Assert.Equal(Protocol_TCP3500_1048G.CMD_CODE_GET_VOUT, msg.baRxMessageData[(int)Protocol_TCP3500_1048G.eFrameData.PACKET_DATA_CHANNEL]);
            // PACKET_DATABYTE1 is the high byte: 0x1C << 8 + 0x84 = 7168 + 132 = 7300.
            Assert.Equal(7300, (msg.baRxMessageData[(int)Protocol_TCP3500_1048G.eFrameData.PACKET_DATABYTE1] << 8) + msg.baRxMessageData[9]);
            Assert.Equal(frame, msg.baRxMessageData);
        }

        [Fact]
        public void Frame_with_wrong_checksum_is_dropped_and_the_next_frame_parses()
        {
            byte[] bad = IoutReply();
            // XOR with 0x01 always changes the checksum byte, so it cannot match the sum.
            bad[bad.Length - 1] ^= 0x01;
            Protocol_TCP3500_1048G.ResetRxedMessageFrame();

            Assert.False(Feed(bad, out _));
            Assert.True(Feed(IoutReply(), out var msg));
            Assert.Equal(7, msg.bSenderAddress);
        }

        [Fact]
        public void Reply_without_data_bytes_is_reported()
        {
            // The length comes from PACKET_LENGTH_NODATA; the frame has the header bytes and then
            // goes straight to the checksum at index 6.
            byte[] f = { 0xFF, Protocol_TCP3500_1048G.PACKET_LENGTH_NODATA, 0x80, 7, 0, 1, 0 };
            // The checksum is the sum of the first six bytes; the byte cast keeps only its low 8
            // bits.
            f[6] = (byte)f.Take(6).Sum(b => b);
            Protocol_TCP3500_1048G.ResetRxedMessageFrame();

            Assert.True(Feed(f, out var msg));
            Assert.Equal(7, msg.bSenderAddress);
        }

        [Fact]
        public void Frame_cut_by_a_reset_or_a_too_short_length_does_not_spoil_the_next_checksum()
        {
            Protocol_TCP3500_1048G.ResetRxedMessageFrame();
            // Only the first five bytes (0xFF, 11, 0x80, 7, 0) are fed, so the frame stops midway
            // through its header.
            Feed(IoutReply().Take(5).ToArray(), out _);
            // The reset drops the partial header and sum, so the full reply after it parses.
            Protocol_TCP3500_1048G.ResetRxedMessageFrame();
            Assert.True(Feed(IoutReply(), out _));

            // length 2 leaves no room for the header: the parser throws inside and starts over
            Assert.False(Feed(new byte[] { 0xFF, 2, 0x80, 7 }, out _));
            // No reset is needed after the length-2 frame; the parser has already started over.
            Assert.True(Feed(IoutReply(), out _));
        }

        [Fact]
        public void Second_com_port_frame_carries_a_crc8_the_receiver_can_check()
        {
            // The short frame SerialCom_TCP3500_1048G.TxMsg_SetOutputVoltage sends on COMport2:
            // channel code, Vout 48000 mV high byte first, control low byte (output enabled), CRC8.
            byte[] f = { Protocol_TCP3500_1048G.saChannels[(int)Protocol_TCP3500_1048G.eChannelID.CHNID_VOUTSET].bChannel_code, 0xBB, 0x80, 0x04, 0 };
            // The CRC8 covers the four bytes before its own slot, and its result is stored as a
            // byte.
            f[4] = (byte)Protocol_TCP3500_1048G.CRC8(f, f.Length - 1);

            // The check value for "123456789" is 0xFB, the same value the PULSE_LOAD CRC8 test
            // expects.
            Assert.Equal(0xFB, Protocol_TCP3500_1048G.CRC8(System.Text.Encoding.ASCII.GetBytes("123456789"), 9));
            // Running the CRC8 over the frame including its CRC byte gives zero, which is how the
            // receiver can check it.
            Assert.Equal(0, Protocol_TCP3500_1048G.CRC8(f, f.Length));
        }

        [Fact]
        public void Eeprom_table_written_as_csv_reads_back_address_and_value()
        {
            string path = Path.Combine(Path.GetTempPath(), "eeprom_1048g_" + Guid.NewGuid() + ".csv");
            try
            {
                var wr = new EepromFile_TCP3500_1048G { sFilePath = path };
                Assert.True(wr.OpenFile(true));
                wr.WriteHeader();
                byte[] vals = { 0x30, 0x00, 0xAA };
                for (int i = 0; i < vals.Length; i++)
                {
                    // the columns Device_TCP3500_1048G.ExportEepromTable fills
                    wr.saFileEepromLineValues[(int)EepromFile_TCP3500_1048G.eFileEepromValueIdx.eByteLoc].sVal = i.ToString();
                    wr.saFileEepromLineValues[(int)EepromFile_TCP3500_1048G.eFileEepromValueIdx.eContentHex].sVal = vals[i].ToString("X");
                    wr.saFileEepromLineValues[(int)EepromFile_TCP3500_1048G.eFileEepromValueIdx.eContentDec].sVal = vals[i].ToString();
                    wr.WriteData();
                }
                wr.CloseFile();

                var rd = new EepromFile_TCP3500_1048G { sFilePath = path };
                Assert.True(rd.OpenFile(false));
                rd.ReadData();
                rd.CloseFile();

                Assert.Equal(3, rd.uiDataCount);
                Assert.Equal(new[] { "0", "1", "2" }, rd.saAddress.Take(3));
                // Values read back as decimal text: 0x30 becomes "48" and 0xAA becomes "170".
                Assert.Equal(new[] { "48", "0", "170" }, rd.saValue.Take(3));
            }
            finally { File.Delete(path); }
        }

        [Fact]
        public void Eeprom_table_stops_at_a_row_whose_address_is_not_a_number()
        {
            string path = Path.Combine(Path.GetTempPath(), "eeprom_1048g_" + Guid.NewGuid() + ".csv");
            try
            {
                // The rows are addressed 0, "end", 2 and 3, and the row "end" has no numeric
                // address.
                File.WriteAllText(path, "EEPROM Table TCP3500_1048G\nhead;;;;;;;\n0;;;;;1;1\nend;;;;;;\n2;;;;;2;2\n3;;;;;3;3\n");
                var rd = new EepromFile_TCP3500_1048G { sFilePath = path };
                Assert.True(rd.OpenFile(false));
                rd.ReadData();
                rd.CloseFile();

                // Row 0 and the "end" row are both stored, for a count of 2, and then reading
                // stops; rows 2 and 3 are never read.
                Assert.Equal(2, rd.uiDataCount);
                // The row that stops the reader is still stored with its address text.
                Assert.Equal("end", rd.saAddress[1]);
                // Slots past the last stored row stay null.
                Assert.Null(rd.saAddress[2]);
            }
            finally { File.Delete(path); }
        }

        [Fact]
        public void Log_file_gets_header_and_a_row_of_readings()
        {
            string path = Path.Combine(Path.GetTempPath(), "log_1048g_" + Guid.NewGuid() + ".csv");
            try
            {
                var log = new LogFile_TCP3500_1048G(path, "CSV");
                // The header is written before OpenFile(true), in the same order as the other log
                // tests.
                log.WriteHeader();
                Assert.True(log.OpenFile(true));
                log.saFileLogValues[(int)LogFile_TCP3500_1048G.eFileLogValueIdx.eIout].sVal = "73";
                log.WriteData();
                log.CloseFile();

                string[] lines = File.ReadAllLines(path);
                Assert.Equal(3, lines.Length);
                Assert.StartsWith("Time;VinL12 [Vac];", lines[1]);
                string[] cells = lines[2].Split(';');
                // The cell index equals the enum value, so enum order is the column order.
                Assert.Equal("73", cells[(int)LogFile_TCP3500_1048G.eFileLogValueIdx.eIout]);
                // eVout was never set, so it is written as "NA".
                Assert.Equal("NA", cells[(int)LogFile_TCP3500_1048G.eFileLogValueIdx.eVout]);
                // The row width is tied to the value array, so a log value added to the array but
                // not written to the row fails here.
                Assert.Equal(log.saFileLogValues.Length + 1, cells.Length);
            }
            finally { File.Delete(path); }
        }
    }
}
