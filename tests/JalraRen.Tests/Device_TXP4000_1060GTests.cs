/*
 * Tests the TXP4000_1060G reply parser, its two CRCs and the device's EEPROM and log CSV files,
 * using only static protocol members and the file classes. StatusWordReply builds a checksummed
 * status-word reply, and Feed pushes it one byte at a time through the static parser. The parser
 * keeps its state between calls, so each parsing test calls ResetRxedMessageFrame first. Some
 * tests feed a second frame without a reset to show the parser recovers after a dropped or short
 * frame. The CRC test checks CRC16 against a known check value and CRC8 by its zero-remainder
 * property.
 */
using System.Text;
using JalraRen.TXP4000_1060G;
using Xunit;

namespace JalraRen.Tests
{
    // TXP4000_1060G: the reply parser and CRCs of Protocol_TXP4000_1060G and the device's EEPROM/log CSV files.
    // The frame builder (SerialCom_TXP4000_1060G.CreateCompleteTxMessage), the bootloader and Device_TXP4000_1060G
    // hold DispatcherTimers in their static/instance init, so they can't run without the WPF runtime.
    public class Device_TXP4000_1060GTests
    {
        // Reply of device 5 to the host (0x80): PSU status word channel, control/status 0, value 0x0044
        // (present + standby); last byte = low byte of the sum of all bytes before it.
        private static byte[] StatusWordReply(byte token = Protocol_TXP4000_1060G.RESPONSE_REQUEST)
        {
            // Gets the channel code from the table slot for CHNID_PSU_STATUS, so the frame carries
            // whatever code that entry holds.
            byte code = Protocol_TXP4000_1060G.saChannels[(int)Protocol_TXP4000_1060G.eChannelID.CHNID_PSU_STATUS].bChannel_code;
            // The token byte at index 5 is a parameter, so the same helper can build a frame that
            // asks for no response.
            byte[] f = { 0xFF, 11, 0x80, 5, 0, token, code, 0, 0x00, 0x44, 0 };
            int sum = 0;
            for (int i = 0; i < f.Length - 1; i++) sum += f[i];
            // Masking with 0xFF and the (byte) cast both keep only the low byte of the sum.
            f[f.Length - 1] = (byte)(sum & 0xFF);
            return f;
        }

        /// <summary>
        /// Only the result for the last byte is returned, along with the message from that call.
        /// </summary>
        private static bool Feed(byte[] frame, out Protocol_TXP4000_1060G.RxMessage msg)
        {
            bool done = false;
            msg = default;
            foreach (byte b in frame)
                done = Protocol_TXP4000_1060G.RxedMessageFrame(b, out msg);
            return done;
        }

        [Fact]
        public void Reply_frame_is_parsed_with_address_channel_payload_and_checksum()
        {
            byte[] frame = StatusWordReply();
            Protocol_TXP4000_1060G.ResetRxedMessageFrame();

            Assert.True(Feed(frame, out var msg));
            Assert.Equal(0x80, msg.bReceiverAddress);
            Assert.Equal(5, msg.bSenderAddress);
            Assert.Equal(frame, msg.baRxMessageData);
            // Big-endian value bytes: (0x00 << 8) + 0x44 = 68.
            Assert.Equal(0x0044, (msg.baRxMessageData[8] << 8) + msg.baRxMessageData[9]);

            // Device_TXP4000_1060G.ExecuteRxedMessages: channel code -> table entry -> bChannel_id -> switch case
            byte chCode = msg.baRxMessageData[(int)Protocol_TXP4000_1060G.eFrameData.PACKET_DATA_CHANNEL];
            var ch = Protocol_TXP4000_1060G.saChannels.First(c => c.bChannel_code == chCode);
            // The status-word code must lead to the table entry whose id is ePaCmd.eStatusWord.
            Assert.Equal((byte)Protocol_TXP4000_1060G.ePaCmd.eStatusWord, ch.bChannel_id);
        }

        [Fact]
        public void Frame_with_wrong_checksum_is_dropped_and_the_next_frame_parses()
        {
            byte[] bad = StatusWordReply();
            bad[bad.Length - 1]++;
            Protocol_TXP4000_1060G.ResetRxedMessageFrame();

            Assert.False(Feed(bad, out _));
            // Fed without a reset, so the parser must be back at frame start after dropping the
            // bad frame.
            Assert.True(Feed(StatusWordReply(), out var msg));
            Assert.Equal(5, msg.bSenderAddress);
        }

        [Fact]
        public void Reply_without_data_bytes_is_reported_and_the_next_frame_parses()
        {
            // The hard-coded checksum fits only if PACKET_LENGTH_NODATA is 7: 255+7+128+5+0+1 =
            // 396 = 0x18C, whose low byte is 0x8C.
            byte[] noData = { 0xFF, Protocol_TXP4000_1060G.PACKET_LENGTH_NODATA, 0x80, 5, 0, 1, 0x8C };   // sum 0x18C
            Protocol_TXP4000_1060G.ResetRxedMessageFrame();

            Assert.True(Feed(noData, out var msg));
            Assert.Equal(noData, msg.baRxMessageData);
            // A no-data frame must leave the parser ready for the next full frame without a reset.
            Assert.True(Feed(StatusWordReply(), out _));
        }

        [Fact]
        public void Frame_without_response_token_is_dropped()
        {
            Protocol_TXP4000_1060G.ResetRxedMessageFrame();

            // The helper recomputes the checksum, so the token byte is the only thing that differs
            // from a valid reply.
            Assert.False(Feed(StatusWordReply(Protocol_TXP4000_1060G.NO_RESPONSE_REQUEST), out _));
            // The test expects the parser's eEvtMng to read 0 after a frame that asks for no
            // response.
            Assert.Equal(0, Protocol_TXP4000_1060G.eEvtMng);
        }

        [Fact]
        public void Crc16_is_ccitt_false_and_crc8_appended_leaves_zero_remainder()
        {
            byte[] check = Encoding.ASCII.GetBytes("123456789");
            // 0x29B1 is the standard CRC-16/CCITT-FALSE check value for "123456789".
            Assert.Equal(0x29B1, Protocol_TXP4000_1060G.CRC16(check, check.Length));

            // bootloader frame tail as SerialCom_TXP4000_1060G.TxMsg_WriteBootloader lays it out
            byte[] bld = { 234, 0x80, 0x02, 0x00, 0x07, 0x3A, 0x31, 0 };
            // CRC8 runs over every byte but the last and is stored in the last byte. Running it
            // over the whole array must then give 0, which holds for a CRC with no final XOR.
            bld[bld.Length - 1] = (byte)Protocol_TXP4000_1060G.CRC8(bld, bld.Length - 1);
            Assert.Equal(0, Protocol_TXP4000_1060G.CRC8(bld, bld.Length));
        }

        [Fact]
        public void Eeprom_table_written_as_csv_reads_back_address_and_value()
        {
            string path = Path.Combine(Path.GetTempPath(), "eeprom_1060g_" + Guid.NewGuid() + ".csv");
            try
            {
                var wr = new EepromFile_TXP4000_1060G { sFilePath = path };
                Assert.True(wr.OpenFile(true));
                wr.WriteHeader();
                byte[] vals = { 0x12, 0xFF, 7 };
                for (int i = 0; i < vals.Length; i++)
                {
                    // the columns Device_TXP4000_1060G.ExportEepromTable fills
                    wr.saFileEepromLineValues[0].sVal = i.ToString();
                    // Column 5 gets the hex text and column 6 the decimal text, so 0xFF is written
                    // as "FF" and "255".
                    wr.saFileEepromLineValues[5].sVal = vals[i].ToString("X");
                    wr.saFileEepromLineValues[6].sVal = vals[i].ToString();
                    wr.WriteData();
                }
                wr.CloseFile();

                var rd = new EepromFile_TXP4000_1060G { sFilePath = path };
                Assert.True(rd.OpenFile(false));
                rd.ReadData();
                rd.CloseFile();

                Assert.Equal(3, rd.uiDataCount);
                Assert.Equal(new[] { "0", "1", "2" }, rd.saAddress.Take(3));
                // The reader returns the decimal column: 0x12 comes back as "18".
                Assert.Equal(new[] { "18", "255", "7" }, rd.saValue.Take(3));
            }
            finally { File.Delete(path); }
        }

        [Fact]
        public void Eeprom_table_not_starting_at_address_0_stops_after_first_record()
        {
            string path = Path.Combine(Path.GetTempPath(), "eeprom_1060g_" + Guid.NewGuid() + ".csv");
            try
            {
                // The table starts at address 4, so only its first row should be taken in.
                File.WriteAllText(path, "EEPROM Table TXP4000_1060G\nhead;;;;;;;\n4;;;;;4;4\n5;;;;;5;5\n");
                var rd = new EepromFile_TXP4000_1060G { sFilePath = path };
                Assert.True(rd.OpenFile(false));
                rd.ReadData();
                rd.CloseFile();

                Assert.Equal(1, rd.uiDataCount);
                // Rows after the first are not stored, so slot 1 of the preallocated array stays
                // null.
                Assert.Null(rd.saAddress[1]);
            }
            finally { File.Delete(path); }
        }

        [Fact]
        public void Log_file_gets_header_and_a_row_of_readings()
        {
            string path = Path.Combine(Path.GetTempPath(), "log_1060g_" + Guid.NewGuid() + ".csv");
            try
            {
                var log = new LogFile_TXP4000_1060G(path, "CSV");
                log.WriteHeader();
                Assert.True(log.OpenFile(true));
                // Only this one column is set; the others keep their unset text.
                log.saFileLogValues[(int)LogFile_TXP4000_1060G.eFileLogValueIdx.eVinL12].sVal = "230";
                log.WriteData();
                log.CloseFile();

                string[] lines = File.ReadAllLines(path);
                Assert.Equal(3, lines.Length);
                Assert.StartsWith("Time;VinL12 [Vac];", lines[1]);
                string[] cells = lines[2].Split(';');
                // Cell 0 holds the time, so cell 1 is eVinL12, and cell 2, never set, reads "NA".
                Assert.Equal("230", cells[1]);
                Assert.Equal("NA", cells[2]);
                // Each value is followed by ';', so splitting gives one extra empty cell after the
                // last column.
                Assert.Equal(log.saFileLogValues.Length + 1, cells.Length);
            }
            finally { File.Delete(path); }
        }
    }
}
