/*
 * Drives the TCP3500_H060G receive parser with hand-built replies, converts a Vout reading with
 * the channel table's unit, checks CRC8, and round-trips EEPROM and log CSV files. The parser
 * keeps its frame state in static members, so each test resets it before Feed pushes bytes one by
 * one; Feed returns the result for the last byte only. One test shows that a frame cut off midway
 * needs ResetRxedMessageFrame before the next frame parses. File tests write to a GUID-named temp
 * path and delete it in finally.
 */
using JalraRen.TCP3500_H060G;
using Xunit;

namespace JalraRen.Tests
{
    // TCP3500_H060G: the reply parser, channel table and CRC8 of Protocol_TCP3500_H060G and the device's
    // EEPROM/log CSV files (FileFormats.cs). The frame builder (SerialCom_TCP3500_H060G.CreateCompleteTxMessage)
    // and Device_TCP3500_H060G hold DispatcherTimers in their static/instance init, so they can't run without
    // the WPF runtime.
    public class Device_TCP3500_H060GTests
    {
        // Reply of device 7 to the host (0x80): channel Vout, status 0, value 4825 (48.25 V x CHN_VOUT_UNITS_EXP);
        // last byte = low byte of the sum of all bytes before it.
        private static byte[] VoutReply()
        {
            // Vout channel code; the parse test expects 0x81 in the channel byte.
            byte code = Protocol_TCP3500_H060G.saChannels[(int)Protocol_TCP3500_H060G.eChannelNbr.eVout].bChannel_code;
            // 4825 = 0x12D9, sent high byte first as 0x12, 0xD9; byte 2 is read as receiver 0x80,
            // byte 3 as sender 7.
            byte[] f = { 0xFF, 11, 0x80, 7, 0, 1, code, 0, 4825 >> 8, 4825 & 0xFF, 0 };
            int sum = 0;
            for (int i = 0; i < f.Length - 1; i++) sum += f[i];
            // 255+11+128+7+0+1+129+0+18+217 = 766 = 0x2FE, so the checksum is 0xFE.
            f[f.Length - 1] = (byte)(sum & 0xFF);
            return f;
        }

        private static bool Feed(byte[] frame, out Protocol_TCP3500_H060G.RxMessage msg)
        {
            // Only the result for the last byte is kept, so a frame has to end exactly at the
            // array's end to count as delivered.
            bool done = false;
            msg = default;
            foreach (byte b in frame)
                done = Protocol_TCP3500_H060G.RxedMessageFrame(b, out msg);
            return done;
        }

        [Fact]
        public void Reply_frame_is_parsed_with_address_channel_payload_and_checksum()
        {
            byte[] frame = VoutReply();
            // Clears static parser state left by other tests.
            Protocol_TCP3500_H060G.ResetRxedMessageFrame();

            Assert.True(Feed(frame, out var msg));
            Assert.Equal(0x80, msg.bReceiverAddress);
            Assert.Equal(7, msg.bSenderAddress);
            Assert.Equal(0x81, msg.baRxMessageData[(int)Protocol_TCP3500_H060G.eFrameData.PACKET_DATA_CHANNEL]);
            // Rebuilds 4825 from the two value bytes, high byte first.
            int raw = (msg.baRxMessageData[8] << 8) + msg.baRxMessageData[9];
            // 4825 / uiUnit = 48.25 holds only when the first channel's unit is 100.
            Assert.Equal(48.25, (double)raw / Protocol_TCP3500_H060G.saChannels[0].uiUnit);
            // The message data is the whole frame, start byte through checksum.
            Assert.Equal(frame, msg.baRxMessageData);
        }

        [Fact]
        public void Frame_with_wrong_checksum_is_dropped_and_the_next_frame_parses()
        {
            byte[] bad = VoutReply();
            // Checksum 0xFE turns into 0xFF; everything else is unchanged.
            bad[bad.Length - 1]++;
            Protocol_TCP3500_H060G.ResetRxedMessageFrame();

            Assert.False(Feed(bad, out _));
            // Without a reset, the next good frame must parse, so a checksum failure leaves the
            // parser waiting for 0xFF.
            Assert.True(Feed(VoutReply(), out var msg));
            Assert.Equal(7, msg.bSenderAddress);
        }

        [Fact]
        public void Parser_takes_a_frame_without_data_and_clears_its_sum_on_reset()
        {
            // Length 7: six header bytes and the checksum, no data.
            byte[] noData = { 0xFF, 7, 0x80, 7, 0, 1, 0x8E };   // sum 0x18E
            Protocol_TCP3500_H060G.ResetRxedMessageFrame();

            Assert.True(Feed(noData, out var msg));
            // A frame without data is still handed on whole, all seven bytes.
            Assert.Equal(noData, msg.baRxMessageData);
            // Start, length 11 and one more byte, then nothing: the parser is left mid-frame.
            Feed(new byte[] { 0xFF, 11, 0x80 }, out _);          // cut off, then reset
            // Going by the test, this reset drops the partial frame and its running sum, so the
            // next 0xFF starts a new frame instead of finishing the 11-byte one.
            Protocol_TCP3500_H060G.ResetRxedMessageFrame();
            Assert.True(Feed(VoutReply(), out _));
        }

        [Fact]
        public void Crc8_closing_the_second_port_frame_uses_poly_07_from_FF()
        {
            byte[] data = System.Text.Encoding.ASCII.GetBytes("123456789");
            // 0xFB is the expected CRC8 of the nine ASCII digits 1 to 9.
            Assert.Equal(0xFB, Protocol_TCP3500_H060G.CRC8(data, data.Length));
        }

        [Fact]
        public void Eeprom_table_written_as_csv_reads_back_address_and_value()
        {
            // GUID-named temp path, deleted in finally even if an assert fails.
            string path = Path.Combine(Path.GetTempPath(), "eeprom_h060g_" + Guid.NewGuid() + ".csv");
            try
            {
                var wr = new EepromFile_TCP3500_H060G { sFilePath = path };
                Assert.True(wr.OpenFile(true));
                wr.WriteHeader();
                // 0xA5 is written as hex "A5" and decimal "165"; the check below shows which
                // column the reader returns.
                byte[] vals = { 0xA5, 0, 200 };
                for (int i = 0; i < vals.Length; i++)
                {
                    // the columns Device_TCP3500_H060G.ExportEepromTable fills
                    wr.saFileEepromLineValues[0].sVal = i.ToString();
                    wr.saFileEepromLineValues[5].sVal = vals[i].ToString("X");
                    wr.saFileEepromLineValues[6].sVal = vals[i].ToString();
                    wr.WriteData();
                }
                // Closing before the reader opens the file, so all rows are in it.
                wr.CloseFile();

                var rd = new EepromFile_TCP3500_H060G { sFilePath = path };
                Assert.True(rd.OpenFile(false));
                // ReadData fills saAddress and saValue and sets uiDataCount to the rows read.
                rd.ReadData();
                rd.CloseFile();

                Assert.Equal(3, rd.uiDataCount);
                Assert.Equal(new[] { "0", "1", "2" }, rd.saAddress.Take(3));
                // Values come back from the decimal column: 0xA5 as "165".
                Assert.Equal(new[] { "165", "0", "200" }, rd.saValue.Take(3));
            }
            finally { File.Delete(path); }
        }

        [Fact]
        public void Eeprom_table_not_starting_at_address_0_stops_after_first_record()
        {
            string path = Path.Combine(Path.GetTempPath(), "eeprom_h060g_" + Guid.NewGuid() + ".csv");
            try
            {
                // Rows start at address 3, not 0.
                File.WriteAllText(path, "EEPROM Table TCP3500_H060G\nhead;;;;;;;\n3;;;;;3;3\n4;;;;;4;4\n");
                var rd = new EepromFile_TCP3500_H060G { sFilePath = path };
                Assert.True(rd.OpenFile(false));
                rd.ReadData();
                rd.CloseFile();

                // Reading stops after the first record: count 1, slot 1 left null.
                Assert.Equal(1, rd.uiDataCount);
                Assert.Null(rd.saAddress[1]);
            }
            finally { File.Delete(path); }
        }

        [Fact]
        public void Log_file_gets_header_and_a_row_of_readings()
        {
            string path = Path.Combine(Path.GetTempPath(), "log_h060g_" + Guid.NewGuid() + ".csv");
            try
            {
                var log = new LogFile_TCP3500_H060G(path, "CSV");
                // The header is written before OpenFile(true) opens the file for rows.
                log.WriteHeader();
                Assert.True(log.OpenFile(true));
                // the cells Device_TCP3500_H060G.ExecuteRxedMessages fills for the ambient sensor and the status word
                log.saFileLogValues[(int)LogFile_TCP3500_H060G.eFileLogValueIdx.eTamb].sVal = "41";
                // Both cells are set as text and appear in the row exactly as given.
                log.saFileLogValues[(int)LogFile_TCP3500_H060G.eFileLogValueIdx.eStatus].sVal = "64";
                log.WriteData();
                log.CloseFile();

                string[] lines = File.ReadAllLines(path);
                Assert.Equal(3, lines.Length);
                // Column names line up with the row cells under the same enum index.
                string[] head = lines[1].Split(';');
                Assert.Equal("Tamb [degC]", head[(int)LogFile_TCP3500_H060G.eFileLogValueIdx.eTamb]);
                Assert.Equal("Status", head[(int)LogFile_TCP3500_H060G.eFileLogValueIdx.eStatus]);
                string[] cells = lines[2].Split(';');
                Assert.Equal("41", cells[(int)LogFile_TCP3500_H060G.eFileLogValueIdx.eTamb]);
                Assert.Equal("64", cells[(int)LogFile_TCP3500_H060G.eFileLogValueIdx.eStatus]);
                // Cell 1 stays unset and shows NA.
                Assert.Equal("NA", cells[1]);
                // Each cell ends with ';', so Split returns one more element than there are
                // columns.
                Assert.Equal(log.saFileLogValues.Length + 1, cells.Length);
            }
            finally { File.Delete(path); }
        }
    }
}
