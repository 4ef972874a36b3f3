/*
 * Tests the TXP4000_1110G reply parser, its CRC8 and the device's EEPROM and log CSV files, using
 * only static protocol members and the file classes. StatusWordReply builds a checksummed reply
 * from device 7, and Feed pushes it one byte at a time through the static parser. The parser keeps
 * its state between calls, so each parsing test calls ResetRxedMessageFrame first. The bootloader
 * test lays out a write payload from the BOOT_LOADER table row and checks that appending its CRC8
 * leaves a zero remainder.
 */
using JalraRen.TXP4000_1110G;
using Xunit;

namespace JalraRen.Tests
{
    // TXP4000_1110G: the reply parser and CRC8 of Protocol_TXP4000_1110G and the device's EEPROM/log CSV files.
    // The frame builder (SerialCom_TXP4000_1110G.CreateCompleteTxMessage), the bootloader and Device_TXP4000_1110G
    // hold DispatcherTimers in their static/instance init, so they can't run without the WPF runtime.
    public class Device_TXP4000_1110GTests
    {
        // Reply of device 7 to the host (0x80): PSU status word channel, control/status 0, value 0x0044
        // (present + standby); last byte = low byte of the sum of all bytes before it.
        private static byte[] StatusWordReply(byte token = Protocol_TXP4000_1110G.RESPONSE_REQUEST)
        {
            // The code comes from the CHNID_PSU_STATUS slot of the table, and the lookup below
            // must lead back to the same id.
            byte code = Protocol_TXP4000_1110G.saChannels[(int)Protocol_TXP4000_1110G.eChannelID.CHNID_PSU_STATUS].bChannel_code;
            // Device 7 replies to host 0x80. The token at index 5 can be swapped to build a frame
            // that asks for no response.
            byte[] f = { 0xFF, 11, 0x80, 7, 0, token, code, 0, 0x00, 0x44, 0 };
            int sum = 0;
            for (int i = 0; i < f.Length - 1; i++) sum += f[i];
            // Only the low byte of the running sum is kept.
            f[f.Length - 1] = (byte)(sum & 0xFF);
            return f;
        }

        /// <summary>
        /// Only the result for the last byte is returned, along with the message from that call.
        /// </summary>
        private static bool Feed(byte[] frame, out Protocol_TXP4000_1110G.RxMessage msg)
        {
            bool done = false;
            msg = default;
            foreach (byte b in frame)
                done = Protocol_TXP4000_1110G.RxedMessageFrame(b, out msg);
            return done;
        }

        [Fact]
        public void Reply_frame_is_parsed_with_address_channel_payload_and_checksum()
        {
            byte[] frame = StatusWordReply();
            Protocol_TXP4000_1110G.ResetRxedMessageFrame();

            Assert.True(Feed(frame, out var msg));
            Assert.Equal(0x80, msg.bReceiverAddress);
            Assert.Equal(7, msg.bSenderAddress);
            Assert.Equal(frame, msg.baRxMessageData);
            // Big-endian value bytes: (0x00 << 8) + 0x44 = 68.
            Assert.Equal(0x0044, (msg.baRxMessageData[8] << 8) + msg.baRxMessageData[9]);

            // Device_TXP4000_1110G.ExecuteRxedMessages: channel code -> table entry -> bChannel_id -> switch case
            byte chCode = msg.baRxMessageData[(int)Protocol_TXP4000_1110G.eFrameData.PACKET_DATA_CHANNEL];
            var ch = Protocol_TXP4000_1110G.saChannels.First(c => c.bChannel_code == chCode);
            Assert.Equal((byte)Protocol_TXP4000_1110G.eChannelID.CHNID_PSU_STATUS, ch.bChannel_id);
        }

        [Fact]
        public void Frame_with_wrong_checksum_is_dropped_and_the_next_frame_parses()
        {
            byte[] bad = StatusWordReply();
            bad[bad.Length - 1]++;
            Protocol_TXP4000_1110G.ResetRxedMessageFrame();

            Assert.False(Feed(bad, out _));
            // Fed without a reset, so the parser must accept a valid frame right after dropping
            // one.
            Assert.True(Feed(StatusWordReply(), out var msg));
            Assert.Equal(7, msg.bSenderAddress);
        }

        [Fact]
        public void Frame_without_response_token_is_dropped()
        {
            Protocol_TXP4000_1110G.ResetRxedMessageFrame();

            // The helper recomputes the checksum, so the token byte is the only difference from a
            // valid reply.
            Assert.False(Feed(StatusWordReply(Protocol_TXP4000_1110G.NO_RESPONSE_REQUEST), out _));
            // The test expects the parser's eEvtMng to read 0 after a frame that asks for no
            // response.
            Assert.Equal(0, Protocol_TXP4000_1110G.eEvtMng);
        }

        [Fact]
        public void Bootloader_payload_crc8_appended_leaves_zero_remainder()
        {
            // payload as SerialCom_TXP4000_1110G.TxMsg_WriteBootloader lays it out: code, write, control, packet no., data, CRC8
            var row = Protocol_TXP4000_1110G.saChannels[(int)Protocol_TXP4000_1110G.enChannelIDs.BOOT_LOADER];
            byte[] data = { 0x3A, 0x31 };
            // The array length is the row's write-args length, plus two data bytes, plus one CRC
            // byte. The data is copied from index 5, so the write args must leave room before the
            // CRC slot.
            byte[] bld = new byte[row.bWriteArgsLengthInBytes + data.Length + 1];
            bld[0] = row.bChannel_code;
            bld[1] = 0x80;
            bld[2] = 0x02;
            // Byte 3 is left at 0.
            bld[4] = 0x07;
            data.CopyTo(bld, 5);
            // The CRC covers every byte but the last and is stored in the last byte.
            bld[bld.Length - 1] = (byte)Protocol_TXP4000_1110G.CRC8(bld, bld.Length - 1);

            Assert.Equal(0xEA, bld[0]);
            // A CRC with no final XOR yields 0 over data followed by its own CRC.
            Assert.Equal(0, Protocol_TXP4000_1110G.CRC8(bld, bld.Length));
        }

        [Fact]
        public void Eeprom_table_written_as_csv_reads_back_address_and_value()
        {
            string path = Path.Combine(Path.GetTempPath(), "eeprom_1110g_" + Guid.NewGuid() + ".csv");
            try
            {
                var wr = new EepromFile_TXP4000_1110G { sFilePath = path };
                Assert.True(wr.OpenFile(true));
                wr.WriteHeader();
                byte[] vals = { 0x12, 0xFF, 7 };
                for (int i = 0; i < vals.Length; i++)
                {
                    // the columns Device_TXP4000_1110G.ExportEepromTable fills
                    wr.saFileEepromLineValues[0].sVal = i.ToString();
                    // Column 5 gets the hex text and column 6 the decimal text.
                    wr.saFileEepromLineValues[5].sVal = vals[i].ToString("X");
                    wr.saFileEepromLineValues[6].sVal = vals[i].ToString();
                    wr.WriteData();
                }
                wr.CloseFile();

                var rd = new EepromFile_TXP4000_1110G { sFilePath = path };
                Assert.True(rd.OpenFile(false));
                rd.ReadData();
                rd.CloseFile();

                Assert.Equal(3, rd.uiDataCount);
                Assert.Equal(new[] { "0", "1", "2" }, rd.saAddress.Take(3));
                // The reader returns the decimal column, so 0x12 comes back as "18".
                Assert.Equal(new[] { "18", "255", "7" }, rd.saValue.Take(3));
            }
            finally { File.Delete(path); }
        }

        [Fact]
        public void Eeprom_table_not_starting_at_address_0_stops_after_first_record()
        {
            string path = Path.Combine(Path.GetTempPath(), "eeprom_1110g_" + Guid.NewGuid() + ".csv");
            try
            {
                // The table starts at address 4, so only its first row is taken in.
                File.WriteAllText(path, "EEPROM Table TXP4000_1110G\nhead;;;;;;;\n4;;;;;4;4\n5;;;;;5;5\n");
                var rd = new EepromFile_TXP4000_1110G { sFilePath = path };
                Assert.True(rd.OpenFile(false));
                rd.ReadData();
                rd.CloseFile();

                Assert.Equal(1, rd.uiDataCount);
                // Slot 1 of the preallocated address array is never filled and stays null.
                Assert.Null(rd.saAddress[1]);
            }
            finally { File.Delete(path); }
        }

        [Fact]
        public void Log_file_gets_header_and_a_row_of_readings()
        {
            string path = Path.Combine(Path.GetTempPath(), "log_1110g_" + Guid.NewGuid() + ".csv");
            try
            {
                var log = new LogFile_TXP4000_1110G(path, "CSV");
                log.WriteHeader();
                Assert.True(log.OpenFile(true));
                log.saFileLogValues[(int)LogFile_TXP4000_1110G.eFileLogValueIdx.eVout].sVal = "110";
                log.WriteData();
                log.CloseFile();

                string[] lines = File.ReadAllLines(path);
                Assert.Equal(3, lines.Length);
                Assert.StartsWith("Time;VinL12 [Vac];", lines[1]);
                string[] cells = lines[2].Split(';');
                // eVout doubles as the cell index, so the column order must match
                // eFileLogValueIdx.
                Assert.Equal("110", cells[(int)LogFile_TXP4000_1110G.eFileLogValueIdx.eVout]);
                // Cell 1 follows the time cell and was never set, so it reads "NA".
                Assert.Equal("NA", cells[1]);
                // The trailing ';' after the last column adds one empty cell to the split.
                Assert.Equal(log.saFileLogValues.Length + 1, cells.Length);
            }
            finally { File.Delete(path); }
        }
    }
}
