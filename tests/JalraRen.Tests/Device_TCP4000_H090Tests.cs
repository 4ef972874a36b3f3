/*
 * Tests the TCP4000_H090 reply parser, the mapping from wire channel code back to channel id, and
 * the CSV EEPROM and log files. Replies are built with a sum checksum and fed byte by byte into
 * the static parser, which is reset first. The checksum tests cover resets, aborted frames and
 * frames without payload. File tests use unique temp paths deleted in finally.
 */
using JalraRen.TCP4000_H090;
using Xunit;

namespace JalraRen.Tests
{
    // TCP4000_H090: the reply parser and channel table of Protocol_TCP4000_H090 and the device's EEPROM/log
    // CSV files. The frame builder (SerialCom_TCP4000_H090.CreateCompleteTxMessage), Device_TCP4000_H090 and
    // both bootloaders hold DispatcherTimers in their static/instance init, so they can't run without the WPF runtime.
    public class Device_TCP4000_H090Tests
    {
        // Reply of device 7 to the host (0x80): channel Vout, status 0, value 4800 (0x12C0); last byte = low byte of the sum.
        private static byte[] VoutReply()
        {
            // eChannel_ch0 indexes the array without a cast, so it is an integer constant rather
            // than an enum member.
            byte code = Protocol_TCP4000_H090.saChannels[Protocol_TCP4000_H090.eChannel_ch0].bChannel_code;
            // 0x12C0 = 18 * 256 + 192 = 4800, sent high byte first in bytes 8 and 9.
            byte[] f = { 0xFF, 11, 0x80, 7, 0, 1, code, 0, 0x12, 0xC0, 0 };
            int sum = 0;
            for (int i = 0; i < f.Length - 1; i++) sum += f[i];
            f[f.Length - 1] = (byte)(sum & 0xFF);
            return f;
        }

        /// <summary>
        /// Feeds the frame one byte at a time and keeps only the result and msg of the last call.
        /// </summary>
        private static bool Feed(byte[] frame, out Protocol_TCP4000_H090.RxMessage msg)
        {
            bool done = false;
            msg = default;
            foreach (byte b in frame)
                done = Protocol_TCP4000_H090.RxedMessageFrame(b, out msg);
            return done;
        }

        [Fact]
        public void Reply_frame_is_parsed_and_its_code_maps_back_to_the_channel_index()
        {
            byte[] frame = VoutReply();
            // The reset clears parser state left in static fields by another test.
            Protocol_TCP4000_H090.ResetRxedMessageFrame();

            Assert.True(Feed(frame, out var msg));
            Assert.Equal(7, msg.bReceiverAddress);
            Assert.Equal(0x80, msg.bSenderAddress);
            Assert.Equal(4800, (msg.baRxMessageData[8] << 8) + msg.baRxMessageData[9]);
            Assert.Equal(frame, msg.baRxMessageData);
            // Device_TCP4000_H090.ExecuteRxedMessages: wire code -> saChannels entry -> eChannel_chN case
            byte ch = msg.baRxMessageData[(int)Protocol_TCP4000_H090.eFrameData.PACKET_DATA_CHANNEL];
            // First throws if no entry carries the code, so an unknown code fails the test instead
            // of matching a default; the match shows the table's ids equal its eChannel_chN
            // indexes.
            Assert.Equal(Protocol_TCP4000_H090.eChannel_ch0, Protocol_TCP4000_H090.saChannels.First(c => c.bChannel_code == ch).bChannel_id);
        }

        [Fact]
        public void Frame_with_wrong_checksum_is_dropped_and_the_next_frame_parses()
        {
            byte[] bad = VoutReply();
            bad[bad.Length - 1]++;
            Protocol_TCP4000_H090.ResetRxedMessageFrame();

            Assert.False(Feed(bad, out _));
            Assert.True(Feed(VoutReply(), out var msg));
            Assert.Equal(7, msg.bReceiverAddress);
        }

        [Fact]
        public void Reply_without_payload_completes_on_its_checksum_byte()
        {
            byte[] f = { 0xFF, 7, 0x80, 7, 0, 1, 0x8E };   // checksum: low byte of 0xFF + 7 + 0x80 + 7 + 0 + 1
            Protocol_TCP4000_H090.ResetRxedMessageFrame();

            // Completion on the seventh byte shows the length byte tells the parser where the
            // checksum sits, with no channel field needed.
            Assert.True(Feed(f, out _));
        }

        // A frame cut off by ResetRxedMessageFrame, or aborted by a length byte too small for its
        // header (index 3 of a 3-byte buffer), must not leave its checksum sum to the next frame.
        [Fact]
        public void Checksum_restarts_after_reset_and_after_an_aborted_frame()
        {
            Protocol_TCP4000_H090.ResetRxedMessageFrame();
            Feed(new byte[] { 0xFF, 11, 0x80 }, out _);
            Protocol_TCP4000_H090.ResetRxedMessageFrame();
            Assert.True(Feed(VoutReply(), out _));

            // No reset here: a length byte of 3 must abort the frame and clear the sum by itself.
            Feed(new byte[] { 0xFF, 3, 0x80, 7 }, out _);
            Assert.True(Feed(VoutReply(), out _));
        }

        [Fact]
        public void Eeprom_table_written_as_csv_reads_back_address_and_value()
        {
            string path = Path.Combine(Path.GetTempPath(), "eeprom_h090_" + Guid.NewGuid() + ".csv");
            try
            {
                var wr = new EepromFile_TCP4000_H090 { sFilePath = path };
                Assert.True(wr.OpenFile(true));
                wr.WriteHeader();
                // 0x33 should read back as "51", zero as "0" and 200 as "200".
                byte[] vals = { 0x33, 0x00, 200 };
                for (int i = 0; i < vals.Length; i++)
                {
                    // Column 0 is the address, 5 the hex text and 6 the decimal text that ReadData
                    // returns as the value.
                    wr.saFileEepromLineValues[0].sVal = i.ToString();
                    wr.saFileEepromLineValues[5].sVal = vals[i].ToString("X");
                    wr.saFileEepromLineValues[6].sVal = vals[i].ToString();
                    wr.WriteData();
                }
                wr.CloseFile();

                var rd = new EepromFile_TCP4000_H090 { sFilePath = path };
                Assert.True(rd.OpenFile(false));
                rd.ReadData();
                rd.CloseFile();

                // All three rows are counted because their addresses run 0, 1, 2.
                Assert.Equal(3, rd.uiDataCount);
                Assert.Equal(new[] { "0", "1", "2" }, rd.saAddress.Take(3));
                Assert.Equal(new[] { "51", "0", "200" }, rd.saValue.Take(3));
            }
            finally { File.Delete(path); }
        }

        [Fact]
        public void Log_file_gets_header_and_a_row_of_readings()
        {
            string path = Path.Combine(Path.GetTempPath(), "log_h090_" + Guid.NewGuid() + ".csv");
            try
            {
                var log = new LogFile_TCP4000_H090(path, "CSV");
                // The header goes in before OpenFile(true) and still precedes the data row in the
                // file.
                log.WriteHeader();
                Assert.True(log.OpenFile(true));
                // Only the control word cell is set for this row.
                log.saFileLogValues[(int)LogFile_TCP4000_H090.eFileLogValueIdx.ePSUControlWord].sVal = "25";
                log.WriteData();
                log.CloseFile();

                string[] lines = File.ReadAllLines(path);
                Assert.Equal(3, lines.Length);
                Assert.StartsWith("Time;VinL12 [Vac];", lines[1]);
                string[] cells = lines[2].Split(';');
                Assert.Equal("25", cells[(int)LogFile_TCP4000_H090.eFileLogValueIdx.ePSUControlWord]);
                // Vout was not set in this row and comes out as "NA".
                Assert.Equal("NA", cells[(int)LogFile_TCP4000_H090.eFileLogValueIdx.eVout]);
            }
            finally { File.Delete(path); }
        }
    }
}
