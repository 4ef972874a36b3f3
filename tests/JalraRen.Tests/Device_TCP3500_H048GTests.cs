/*
 * Drives the TCP3500_H048G receive parser with hand-made reply frames, checks which frames are
 * delivered, checks CRC8 against a known input, and round-trips the EEPROM table and a log row
 * through CSV. Parser state is static, so each test calls ResetRxedMessageFrame first; Feed then
 * pushes bytes one at a time and returns the result for the last byte. Several tests feed a second
 * frame right after a dropped one, with no reset, to show the parser is ready again. File tests
 * use a GUID-named path in the temp folder and delete it in finally.
 */
using JalraRen.TCP3500_H048G;
using Xunit;

namespace JalraRen.Tests
{
    // TCP3500_H048G: the reply parser and CRC8 of Protocol_TCP3500_H048G and the device's EEPROM/log CSV files.
    // The frame builder (SerialCom_TCP3500_H048G.CreateCompleteTxMessage) and Device_TCP3500_H048G hold
    // DispatcherTimers in their static/instance init, so they can't run without the WPF runtime.
    public class Device_TCP3500_H048GTests
    {
        // Reply of device 5 to the host (0x80): channel Vout, status 0, value 48000 (0xBB80); last byte = low byte of the sum.
        private static byte[] VoutReply()
        {
            // Channel code from the table; the parse test expects 0x81 in the channel byte.
            byte code = Protocol_TCP3500_H048G.saChannels[(int)Protocol_TCP3500_H048G.eChannelID.CHNID_VOUT].bChannel_code;
            // Byte 2 is read back as the receiver (0x80) and byte 3 as the sender (5); length 11
            // counts the whole frame, checksum included.
            byte[] f = { 0xFF, 11, 0x80, 5, 0, 1, code, 0, 0xBB, 0x80, 0 };
            int sum = 0;
            for (int i = 0; i < f.Length - 1; i++) sum += f[i];
            // 255+11+128+5+0+1+129+0+187+128 = 844 = 0x34C, so the checksum byte is 0x4C.
            f[f.Length - 1] = (byte)(sum & 0xFF);
            return f;
        }

        private static bool Feed(byte[] frame, out Protocol_TCP3500_H048G.RxMessage msg)
        {
            // Each byte's result overwrites the last, so done and msg describe only the final
            // byte.
            bool done = false;
            msg = default;
            foreach (byte b in frame)
                done = Protocol_TCP3500_H048G.RxedMessageFrame(b, out msg);
            return done;
        }

        [Fact]
        public void Reply_frame_is_parsed_with_address_channel_payload_and_checksum()
        {
            byte[] frame = VoutReply();
            // Clears the static state so a frame left unfinished by another test can't absorb
            // these bytes.
            Protocol_TCP3500_H048G.ResetRxedMessageFrame();

            Assert.True(Feed(frame, out var msg));
            Assert.Equal(0x80, msg.bReceiverAddress);
            Assert.Equal(5, msg.bSenderAddress);
            Assert.Equal(0x81, msg.baRxMessageData[(int)Protocol_TCP3500_H048G.eFrameData.PACKET_DATA_CHANNEL]);
            // Value bytes come high first: 0xBB * 256 + 0x80 = 48000.
            Assert.Equal(48000, (msg.baRxMessageData[8] << 8) + msg.baRxMessageData[9]);
            // The delivered data is the entire frame, start byte and checksum included.
            Assert.Equal(frame, msg.baRxMessageData);
        }

        [Fact]
        public void Frame_with_wrong_checksum_is_dropped_and_the_next_frame_parses()
        {
            byte[] bad = VoutReply();
            // 0x4C becomes 0x4D, so only the checksum is off.
            bad[bad.Length - 1]++;
            Protocol_TCP3500_H048G.ResetRxedMessageFrame();

            Assert.False(Feed(bad, out _));
            // No reset in between: the dropped frame must leave the parser waiting for a new start
            // byte.
            Assert.True(Feed(VoutReply(), out var msg));
            Assert.Equal(5, msg.bSenderAddress);
        }

        [Fact]
        public void Frame_with_token_other_than_1_is_dropped()
        {
            byte[] bad = VoutReply();
            // Byte 5 is the token, 1 in every frame the parser accepts here.
            bad[5] = 2;
            Protocol_TCP3500_H048G.ResetRxedMessageFrame();

            Assert.False(Feed(bad, out _));
            // The following good frame still parses with no reset in between.
            Assert.True(Feed(VoutReply(), out _));
        }

        [Fact]
        public void Frame_without_data_bytes_is_delivered()
        {
            // FF, length 7, sender, receiver, status, token; last byte = low byte of 0x18C
            byte[] f = { 0xFF, 7, 0x80, 5, 0, 1, 0x8C };
            Protocol_TCP3500_H048G.ResetRxedMessageFrame();

            // Length 7 is the six header bytes plus the checksum, so there is no payload; as in
            // VoutReply, byte 3 comes back as the sender.
            Assert.True(Feed(f, out var msg));
            Assert.Equal(5, msg.bSenderAddress);
        }

        [Fact]
        public void Frame_cut_by_a_too_small_length_does_not_spoil_the_next_checksum()
        {
            Protocol_TCP3500_H048G.ResetRxedMessageFrame();

            // Length 3 is shorter than the six header bytes, and no reset follows; the valid frame
            // fed next only passes if none of these four bytes count towards its sum.
            Assert.False(Feed(new byte[] { 0xFF, 3, 0x80, 5 }, out _));
            Assert.True(Feed(VoutReply(), out _));
        }

        [Fact]
        public void Crc8_of_the_bootloader_payload_uses_poly_07_from_FF()
        {
            byte[] data = System.Text.Encoding.ASCII.GetBytes("123456789");
            // 0xFB is the expected result for the nine ASCII digits with this CRC8.
            Assert.Equal(0xFB, Protocol_TCP3500_H048G.CRC8(data, data.Length));
        }

        [Fact]
        public void Eeprom_table_written_as_csv_reads_back_address_and_value()
        {
            // A GUID in the name keeps runs apart; finally removes the file even when an assert
            // fails.
            string path = Path.Combine(Path.GetTempPath(), "eeprom_h048g_" + Guid.NewGuid() + ".csv");
            try
            {
                var wr = new EepromFile_TCP3500_H048G { sFilePath = path };
                // sFilePath has to be set before OpenFile(true) opens it for writing.
                Assert.True(wr.OpenFile(true));
                wr.WriteHeader();
                byte[] vals = { 0x12, 0xFF, 7 };
                for (int i = 0; i < vals.Length; i++)
                {
                    // the columns Device_TCP3500_H048G.ExportEepromTable fills
                    wr.saFileEepromLineValues[0].sVal = i.ToString();
                    // Column 5 gets hex and column 6 decimal; saValue later returns the decimal
                    // text, so 0x12 reads back as "18".
                    wr.saFileEepromLineValues[5].sVal = vals[i].ToString("X");
                    wr.saFileEepromLineValues[6].sVal = vals[i].ToString();
                    wr.WriteData();
                }
                // Closing before reading lets the second instance open the finished file.
                wr.CloseFile();

                var rd = new EepromFile_TCP3500_H048G { sFilePath = path };
                Assert.True(rd.OpenFile(false));
                // ReadData fills saAddress and saValue from the rows and counts them in
                // uiDataCount.
                rd.ReadData();
                rd.CloseFile();

                Assert.Equal(3, rd.uiDataCount);
                // Take(3) because the arrays are longer than the rows read, as the null slot in
                // the next test shows.
                Assert.Equal(new[] { "0", "1", "2" }, rd.saAddress.Take(3));
                Assert.Equal(new[] { "18", "255", "7" }, rd.saValue.Take(3));
            }
            finally { File.Delete(path); }
        }

        [Fact]
        public void Eeprom_table_not_starting_at_address_0_stops_after_first_record()
        {
            string path = Path.Combine(Path.GetTempPath(), "eeprom_h048g_" + Guid.NewGuid() + ".csv");
            try
            {
                // Title, column line, then rows whose first address is 4 rather than 0.
                File.WriteAllText(path, "EEPROM Table TCP3500_H048G\nhead;;;;;;;\n4;;;;;4;4\n5;;;;;5;5\n");
                var rd = new EepromFile_TCP3500_H048G { sFilePath = path };
                Assert.True(rd.OpenFile(false));
                rd.ReadData();
                rd.CloseFile();

                // Only the first record is taken: the count is 1 and slot 1 stays null.
                Assert.Equal(1, rd.uiDataCount);
                Assert.Null(rd.saAddress[1]);
            }
            finally { File.Delete(path); }
        }

        [Fact]
        public void Log_file_gets_header_and_a_row_of_readings()
        {
            string path = Path.Combine(Path.GetTempPath(), "log_h048g_" + Guid.NewGuid() + ".csv");
            try
            {
                var log = new LogFile_TCP3500_H048G(path, "CSV");
                // WriteHeader runs before OpenFile(true); the file then holds a line before the
                // column names, the names, and the row.
                log.WriteHeader();
                Assert.True(log.OpenFile(true));
                // The enum index picks the Vout cell, and the same index finds it again in the
                // written row.
                log.saFileLogValues[(int)LogFile_TCP3500_H048G.eFileLogValueIdx.eVout].sVal = "48000";
                log.WriteData();
                log.CloseFile();

                string[] lines = File.ReadAllLines(path);
                Assert.Equal(3, lines.Length);
                Assert.StartsWith("Time;VinL12 [Vac];", lines[1]);
                string[] cells = lines[2].Split(';');
                Assert.Equal("48000", cells[(int)LogFile_TCP3500_H048G.eFileLogValueIdx.eVout]);
                // Cell 1 was never set, so it holds NA.
                Assert.Equal("NA", cells[1]);
                // Every cell ends with ';', so Split gives one extra empty element.
                Assert.Equal(log.saFileLogValues.Length + 1, cells.Length);
            }
            finally { File.Delete(path); }
        }
    }
}
