/*
 * Tests TXP3500_1048G framing through static members. Requests come from
 * SerialCom_TXP3500_1048G.CreateCompleteTxMessage, and replies built by Reply are pushed one byte
 * at a time through the static Protocol_TXP3500_1048G.RxedMessageFrame by Feed. That parser keeps
 * its state between calls and across tests, so each test that feeds it calls ResetRxedMessageFrame
 * first. The RxMsg_ parsers are called directly on raw arrays, including frames too short to hold
 * a value, where they return 0xFFFF. The last three tests write and read back the EEPROM table CSV
 * and check the log CSV header and a row.
 */
using JalraRen.TXP3500_1048G;
using Xunit;

namespace JalraRen.Tests
{
    // TXP3500_1048G: frames built by SerialCom_TXP3500_1048G.CreateCompleteTxMessage, replies parsed by
    // Protocol_TXP3500_1048G and SerialCom's RxMsg_ parsers, and the device's EEPROM/log CSV files.
    // SerialCom's queues and timers (static DispatcherTimers) and Device_TXP3500_1048G need the WPF runtime.
    public class Device_TXP3500_1048GTests
    {
        /// <summary>
        /// Indexes saChannels by the enum value, which relies on the table order matching EChannel.
        /// </summary>
        private static byte Code(Protocol_TXP3500_1048G.EChannel ch)
        {
            return Protocol_TXP3500_1048G.saChannels[(int)ch].bChannel_code;
        }

        // Reply of device 5 to the host (0x80) in the layout the parser reads: start, length, host, device,
        // status, token 1, channel code, control/status, two value bytes, checksum (low byte of the sum).
        private static byte[] Reply(byte code, byte hi, byte lo)
        {
            // The bytes are start 0xFF, total length 11, receiver 0x80, sender 5, status 0, token
            // 1, channel, control 0, value high and low, and a checksum slot filled below. For
            // example, Reply(code, 0xBB, 0x80) carries the value 0xBB80.
            byte[] f = { 0xFF, 11, 0x80, 5, 0, 1, code, 0, hi, lo, 0 };
            int sum = 0;
            for (int i = 0; i < f.Length - 1; i++) sum += f[i];
            // The (byte) cast keeps only the low 8 bits of the running int sum.
            f[f.Length - 1] = (byte)sum;
            return f;
        }

        /// <summary>
        /// Returns the result and the message from the last byte only. A frame must therefore end
        /// exactly at the array's end for this to report true.
        /// </summary>
        private static bool Feed(byte[] frame, out Protocol_TXP3500_1048G.RxMessage msg)
        {
            bool done = false;
            // The out parameter must be assigned even when the frame is empty and the loop never
            // runs.
            msg = default;
            foreach (byte b in frame)
                done = Protocol_TXP3500_1048G.RxedMessageFrame(b, out msg);
            return done;
        }

        [Fact]
        public void Read_request_frame_has_header_payload_and_sum_checksum()
        {
            byte[] payload = { Code(Protocol_TXP3500_1048G.EChannel.eStatusWord), Protocol_TXP3500_1048G.READ };
            // RESPONSE_REQUEST asks the device to answer. The payload is the status-word channel
            // code followed by READ.
            byte[] f = SerialCom_TXP3500_1048G.CreateCompleteTxMessage(5, payload, Protocol_TXP3500_1048G.RESPONSE_REQUEST);

            // The status-word code is 0x98 and byte 3 is the library's own address. Only the first
            // 8 bytes are compared, because the checksum is checked separately.
            Assert.Equal(new byte[] { 0xFF, 9, 5, Protocol_TXP3500_1048G.SenderAddress, 1, 1, 0x98, 0x00 }, f.Take(8));
            // The checksum is the low byte of the sum of the 8 bytes before it.
            Assert.Equal((byte)f.Take(8).Sum(b => b), f[8]);
        }

        [Fact]
        public void Reply_is_parsed_with_address_channel_payload_and_checksum()
        {
            byte[] frame = Reply(Code(Protocol_TXP3500_1048G.EChannel.eVout), 0xBB, 0x80);
            // Clears any partial frame left in the static parser by an earlier test.
            Protocol_TXP3500_1048G.ResetRxedMessageFrame();

            Assert.True(Feed(frame, out var msg));
            Assert.Equal(0x80, msg.bReceiverAddress);
            Assert.Equal(5, msg.bSenderAddress);
            Assert.Equal(frame, msg.baRxMessageData);
            // the device looks the code up in saChannels and switches on the channel id
            byte code = msg.baRxMessageData[(int)Protocol_TXP3500_1048G.eFrameData.PACKET_DATA_CHANNEL];
            var entry = Protocol_TXP3500_1048G.saChannels.First(c => c.bChannel_code == code);
            Assert.Equal((byte)Protocol_TXP3500_1048G.EChannel.eVout, entry.bChannel_id);
            // The value bytes are read big-endian: 0xBB * 256 + 0x80 = 47872 + 128 = 48000.
            Assert.Equal(48000, SerialCom_TXP3500_1048G.RxMsg_SendChannelValue(msg.baRxMessageData, out _));
        }

        [Fact]
        public void Reply_with_wrong_checksum_is_dropped_and_the_next_one_parses()
        {
            // The raw code 0x81 is used directly; nothing here looks it up in the channel table.
            byte[] bad = Reply(0x81, 0, 1);
            bad[bad.Length - 1]++;
            Protocol_TXP3500_1048G.ResetRxedMessageFrame();

            Assert.False(Feed(bad, out _));
            // No reset between the two feeds, so the parser must accept the good frame right after
            // rejecting the bad one.
            Assert.True(Feed(Reply(0x81, 0, 1), out _));
        }

        [Fact]
        public void Reply_without_data_bytes_is_reported()
        {
            // A 7-byte frame with no channel or value bytes; its checksum at index 6 covers the
            // first six bytes.
            byte[] f = { 0xFF, Protocol_TXP3500_1048G.PACKET_LENGTH_NODATA, 0x80, 5, 0, 1, 0 };
            f[6] = (byte)f.Take(6).Sum(b => b);
            Protocol_TXP3500_1048G.ResetRxedMessageFrame();

            Assert.True(Feed(f, out var msg));
            Assert.Equal(5, msg.bSenderAddress);
        }

        [Fact]
        public void Reply_without_value_bytes_reads_as_FFFF()
        {
            // In this 9-byte frame, index 8 is the checksum position, so there are no value bytes
            // and the parser returns 0xFFFF instead of a value.
            byte[] shortReply = { 0xFF, 9, 0x80, 5, 0, 1, 0x96, 0, 0 };
            Assert.Equal(0xFFFF, SerialCom_TXP3500_1048G.RxMsg_SendChannelValue(shortReply, out _));
        }

        [Fact]
        public void Reply_one_byte_short_of_its_value_reads_as_FFFF_not_the_checksum()
        {
            // channel reply with one byte before the checksum; calibration reply with the pointer
            // and one byte before the checksum
            byte[] channel = { 0xFF, 10, 0x80, 5, 0, 1, 0x96, 0, 0x12, 0x34 };
            byte[] calib = { 0xFF, 11, 0x80, 5, 0, 1, 0xE8, 0, 3, 0x12, 0x34 };
            // If the checksum were taken as the low value byte, these would read 0x1234; the test
            // expects 0xFFFF from both parsers.
            Assert.Equal(0xFFFF, SerialCom_TXP3500_1048G.RxMsg_SendChannelValue(channel, out _));
            Assert.Equal(0xFFFF, SerialCom_TXP3500_1048G.RxMsg_ReadCalibrationData(calib, out _, out _));
        }

        [Fact]
        public void Eeprom_reply_gives_address_and_data_bytes()
        {
            // The frame has 0xE6 as the channel, control 0, a big-endian address 0x0020 at bytes
            // 8–9, and four data bytes at 10–13 before the last byte. The last byte is left 0, and
            // the test still expects a result.
            byte[] f = { 0xFF, 15, 0x80, 5, 0, 1, 0xE6, 0, 0x00, 0x20, 1, 2, 3, 4, 0 };
            byte[] data = SerialCom_TXP3500_1048G.RxMsg_ReadEepromData(f, out _, out ushort addr);

            // The address is (0x00 << 8) | 0x20 = 32.
            Assert.Equal(0x20, addr);
            Assert.Equal(new byte[] { 1, 2, 3, 4 }, data);
        }

        [Fact]
        public void Eeprom_table_written_as_csv_reads_back_address_and_value()
        {
            // A GUID in the name keeps parallel or repeated runs from sharing a file.
            string path = Path.Combine(Path.GetTempPath(), "eeprom_txp3500_" + Guid.NewGuid() + ".csv");
            try
            {
                var wr = new EepromFile_TXP3500_1048G { sFilePath = path };
                Assert.True(wr.OpenFile(true));
                wr.WriteHeader();
                byte[] vals = { 0x12, 0xFF, 7 };
                for (int i = 0; i < vals.Length; i++)
                {
                    // the columns Device_TXP3500_1048G.ExportEepromTable fills
                    wr.saFileEepromLineValues[0].sVal = i.ToString();
                    // Column 5 gets the hex text and column 6 the decimal text, so 0x12 is written
                    // as "12" and "18".
                    wr.saFileEepromLineValues[5].sVal = vals[i].ToString("X");
                    wr.saFileEepromLineValues[6].sVal = vals[i].ToString();
                    wr.WriteData();
                }
                wr.CloseFile();

                var rd = new EepromFile_TXP3500_1048G { sFilePath = path };
                Assert.True(rd.OpenFile(false));
                rd.ReadData();
                rd.CloseFile();

                Assert.Equal(3, rd.uiDataCount);
                Assert.Equal(new[] { "0", "1", "2" }, rd.saAddress.Take(3));
                // The reader returns the decimal column: 0x12 comes back as "18", not "12".
                Assert.Equal(new[] { "18", "255", "7" }, rd.saValue.Take(3));
            }
            finally { File.Delete(path); }
        }

        [Fact]
        public void Eeprom_table_not_starting_at_address_0_stops_after_first_row()
        {
            string path = Path.Combine(Path.GetTempPath(), "eeprom_txp3500_" + Guid.NewGuid() + ".csv");
            try
            {
                // The file uses "\n" line endings, then a title, a header row and two rows whose
                // table starts at address 4.
                File.WriteAllText(path, "EEPROM Table TXP3500_1048G\nhead;;;;;;;\n4;;;;;4;4\n5;;;;;5;5\n");
                var rd = new EepromFile_TXP3500_1048G { sFilePath = path };
                Assert.True(rd.OpenFile(false));
                rd.ReadData();
                rd.CloseFile();

                Assert.Equal(1, rd.uiDataCount);
                // The address array is longer than the count, and slot 1 is never filled, so it
                // stays null.
                Assert.Null(rd.saAddress[1]);
            }
            finally { File.Delete(path); }
        }

        [Fact]
        public void Log_file_gets_header_and_a_row_of_readings()
        {
            string path = Path.Combine(Path.GetTempPath(), "log_txp3500_" + Guid.NewGuid() + ".csv");
            try
            {
                var log = new LogFile_TXP3500_1048G(path, "CSV");
                log.WriteHeader();
                Assert.True(log.OpenFile(true));
                log.saFileLogValues[(int)LogFile_TXP3500_1048G.eFileLogValueIdx.eVout].sVal = "48000";
                log.WriteData();
                log.CloseFile();

                string[] lines = File.ReadAllLines(path);
                Assert.Equal(3, lines.Length);
                Assert.StartsWith("Time;VinL12 [Vac];", lines[1]);
                // The enum value is used directly as the cell index, so the column order must
                // match eFileLogValueIdx.
                Assert.Equal("48000", lines[2].Split(';')[(int)LogFile_TXP3500_1048G.eFileLogValueIdx.eVout]);
            }
            finally { File.Delete(path); }
        }
    }
}
