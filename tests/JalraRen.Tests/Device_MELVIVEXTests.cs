/*
 * Exercises the MELVIVEX serial layer through its static parts: SerialCom_BPEU2509 builds request
 * frames and decodes reply payloads, and Protocol_BPEU2509 assembles received frames one byte at a
 * time in shared static state. Reply builds a device-5 reply with a valid low-byte sum and a
 * chosen token. Feed pushes bytes through the parser without resetting it, so tests reset first,
 * and a test can leave broken bytes behind for the next Feed to recover from. Reader methods are
 * also called directly on hand-made arrays to check how they handle short replies. The EEPROM and
 * log tests round-trip rows through CSV files in the temp folder.
 */
using JalraRen.MELVIVEX;
using Xunit;

namespace JalraRen.Tests
{
    // MELVIVEX (device type "BPEU2509"): the frame builder and reply readers of SerialCom_BPEU2509 (static
    // methods that touch none of its DispatcherTimer fields), the reply parser of Protocol_BPEU2509, and the
    // device's EEPROM/log CSV files. Device_BPEU2509 creates DispatcherTimers and its screen, so it can't run here.
    public class Device_MELVIVEXTests
    {
        // Reply of device 5 to the host (0x80): start byte, length, host, device, status, token 1,
        // channel code, control status, value high/low, checksum (low byte of the sum of all bytes before it).
        private static byte[] Reply(Protocol_BPEU2509.eChannelID ch, ushort value, byte token = 1)
        {
            // The value goes high byte first, so 500 = 0x01F4 becomes 0x01, 0xF4; the last byte is
            // filled in below.
            byte[] f = { 0xFF, 11, 0x80, 5, 0, token, Protocol_BPEU2509.saChannels[(int)ch].bChannel_code, 0, (byte)(value >> 8), (byte)value, 0 };
            int sum = 0;
            for (int i = 0; i < f.Length - 1; i++) sum += f[i];
            f[f.Length - 1] = (byte)sum;
            return f;
        }

        private static bool Feed(byte[] frame, out Protocol_BPEU2509.RxMessage msg)
        {
            bool done = false;
            msg = default;
            // done keeps only the last byte's result, so a frame completed earlier in the same
            // array would not show.
            foreach (byte b in frame)
                done = Protocol_BPEU2509.RxedMessageFrame(b, out msg);
            return done;
        }

        [Fact]
        public void Read_request_frame_holds_address_channel_and_sum_checksum()
        {
            // what TxMsg_ReadChnannelVal builds for the firmware revision of device 5
            byte[] data = { Protocol_BPEU2509.saChannels[(int)Protocol_BPEU2509.eChannelID.CHNID_FW_REV].bChannel_code, 0x00 };

            // In the request the device address 5 comes before the host 0x80, the reverse of a
            // reply, and the length 9 counts every byte including the checksum.
            byte[] frame = SerialCom_BPEU2509.CreateCompleteTxMessage(5, data, 1);

            // FF 09 05 80 01 01 95 00 -> sum 0x224, checksum 0x24
            Assert.Equal(new byte[] { 0xFF, 9, 5, 0x80, 1, 1, 0x95, 0x00, 0x24 }, frame);
        }

        [Fact]
        public void Reply_frame_is_parsed_with_address_channel_payload_and_checksum()
        {
            byte[] frame = Reply(Protocol_BPEU2509.eChannelID.CHNID_VOUT, 500);
            Protocol_BPEU2509.ResetRxedMessageFrame();

            Assert.True(Feed(frame, out var msg));
            Assert.Equal(0x80, msg.bReceiverAddress);
            Assert.Equal(5, msg.bSenderAddress);
            // 0x81 is the code saChannels holds for CHNID_VOUT, found at the channel position of
            // the frame.
            Assert.Equal(0x81, msg.baRxMessageData[(int)Protocol_BPEU2509.eFrameData.PACKET_DATA_CHANNEL]);
            Assert.Equal(frame, msg.baRxMessageData);
            // The reader rebuilds 0x01 * 256 + 0xF4 = 500 from the two value bytes and hands back
            // the control status byte, here 0.
            Assert.Equal(500, SerialCom_BPEU2509.RxMsg_SendChannelValue(msg.baRxMessageData, out byte status));
            Assert.Equal(0, status);
        }

        [Fact]
        public void Frame_with_wrong_checksum_is_dropped_and_the_next_frame_parses()
        {
            byte[] bad = Reply(Protocol_BPEU2509.eChannelID.CHNID_IOUT, 42);
            // Adding one changes the checksum even when it is 0xFF, which wraps to 0x00.
            bad[bad.Length - 1]++;
            Protocol_BPEU2509.ResetRxedMessageFrame();

            Assert.False(Feed(bad, out _));
            Assert.True(Feed(Reply(Protocol_BPEU2509.eChannelID.CHNID_IOUT, 42), out var msg));
            Assert.Equal(5, msg.bSenderAddress);
        }

        [Fact]
        public void Frame_with_token_other_than_1_is_dropped()
        {
            Protocol_BPEU2509.ResetRxedMessageFrame();

            // Reply adds the token into the checksum, so this frame is dropped because of its
            // token alone.
            Assert.False(Feed(Reply(Protocol_BPEU2509.eChannelID.CHNID_VOUT, 500, token: 2), out _));
        }

        [Fact]
        public void Parser_takes_a_frame_without_data_and_clears_its_sum_on_reset_and_on_a_bad_length()
        {
            byte[] noData = { 0xFF, 7, 0x80, 5, 0, 1, 0x8C };   // sum 0x18C
            Protocol_BPEU2509.ResetRxedMessageFrame();

            // With no data the frame is only header and checksum, and it comes back whole.
            Assert.True(Feed(noData, out var msg));
            Assert.Equal(noData, msg.baRxMessageData);
            // Three bytes of an eleven-byte frame leave the parser mid-frame; the reset then
            // clears that state, running sum included.
            Feed(new byte[] { 0xFF, 11, 0x80 }, out _);          // cut off, then reset
            Protocol_BPEU2509.ResetRxedMessageFrame();
            Assert.True(Feed(noData, out _));
            // No reset follows this length-3 frame, so the next Feed has to recover on its own and
            // still reach a correct sum.
            Feed(new byte[] { 0xFF, 3, 0x80, 5 }, out _);        // length 3 overruns its buffer
            Assert.True(Feed(noData, out _));
        }

        [Fact]
        public void Replies_too_short_for_their_value_give_FFFF_not_the_checksum()
        {
            byte[] chn = Reply(Protocol_BPEU2509.eChannelID.CHNID_VOUT, 500);
            // shortChn ends after the value high byte, so the low byte's slot holds the checksum;
            // the reader returns 0xFFFF instead of using it.
            byte[] shortChn = { 0xFF, 10, 0x80, 5, 0, 1, chn[6], 0, 1, 0 };
            // These arrays go to the readers directly, not through the parser, so their checksum
            // byte is left 0.
            byte[] cal = { 0xFF, 12, 0x80, 5, 0, 1, 0, 0, 3, 0x12, 0x34, 0 };
            byte[] shortCal = { 0xFF, 11, 0x80, 5, 0, 1, 0, 0, 3, 0x12, 0 };

            Assert.Equal(0xFFFF, SerialCom_BPEU2509.RxMsg_SendChannelValue(shortChn, out _));
            // The calibration reply gives the pointer from byte 8, here 3, and the value from
            // bytes 9 and 10, here 0x1234.
            Assert.Equal(0x1234, SerialCom_BPEU2509.RxMsg_ReadCalibrationData(cal, out _, out byte ptr));
            Assert.Equal(3, ptr);
            // shortCal is one byte shorter, so byte 10 would be its checksum, and 0xFFFF comes
            // back.
            Assert.Equal(0xFFFF, SerialCom_BPEU2509.RxMsg_ReadCalibrationData(shortCal, out _, out _));
        }

        [Fact]
        public void Eeprom_table_written_as_csv_reads_back_address_and_value()
        {
            string path = Path.Combine(Path.GetTempPath(), "eeprom_melvivex_" + Guid.NewGuid() + ".csv");
            try
            {
                var wr = new EepromFile_MELVIVEX { sFilePath = path };
                Assert.True(wr.OpenFile(true));
                wr.WriteHeader();
                byte[] vals = { 0x12, 0xFF, 7 };
                // Each pass fills address column 0, hex column 5 and decimal column 6 and writes
                // one row; saValue reads the decimal column, so 0x12 returns as "18".
                for (int i = 0; i < vals.Length; i++)
                {
                    // the columns Device_BPEU2509.ExportEepromTable fills
                    wr.saFileEepromLineValues[0].sVal = i.ToString();
                    wr.saFileEepromLineValues[5].sVal = vals[i].ToString("X");
                    wr.saFileEepromLineValues[6].sVal = vals[i].ToString();
                    wr.WriteData();
                }
                wr.CloseFile();

                var rd = new EepromFile_MELVIVEX { sFilePath = path };
                Assert.True(rd.OpenFile(false));
                rd.ReadData();
                rd.CloseFile();

                Assert.Equal(3, rd.uiDataCount);
                Assert.Equal(new[] { "0", "1", "2" }, rd.saAddress.Take(3));
                Assert.Equal(new[] { "18", "255", "7" }, rd.saValue.Take(3));
            }
            finally { File.Delete(path); }
        }

        [Fact]
        public void Eeprom_table_not_starting_at_address_0_stops_after_first_record()
        {
            string path = Path.Combine(Path.GetTempPath(), "eeprom_melvivex_" + Guid.NewGuid() + ".csv");
            try
            {
                // A title line and a header row, then records at addresses 4 and 5 with their hex
                // and decimal content in columns 5 and 6.
                File.WriteAllText(path, "EEPROM Table MELVIVEX\nhead;;;;;;;\n4;;;;;4;4\n5;;;;;5;5\n");
                var rd = new EepromFile_MELVIVEX { sFilePath = path };
                Assert.True(rd.OpenFile(false));
                rd.ReadData();
                rd.CloseFile();

                // Only the first record is stored: the count stops at 1 and the next address slot
                // stays null.
                Assert.Equal(1, rd.uiDataCount);
                Assert.Null(rd.saAddress[1]);
            }
            finally { File.Delete(path); }
        }

        [Fact]
        public void Log_file_gets_header_and_a_row_of_readings()
        {
            string path = Path.Combine(Path.GetTempPath(), "log_melvivex_" + Guid.NewGuid() + ".csv");
            try
            {
                var log = new LogFile_MELVIVEX(path, "CSV");
                log.WriteHeader();
                Assert.True(log.OpenFile(true));
                log.saFileLogValues[(int)LogFile_MELVIVEX.eFileLogValueIdx.eVout].sVal = "24.5";
                log.WriteData();
                log.CloseFile();

                string[] lines = File.ReadAllLines(path);
                // Three lines: one before the header, the header itself, and the data row.
                Assert.Equal(3, lines.Length);
                Assert.StartsWith("Time;Vout [V];Iout [A];", lines[1]);
                string[] cells = lines[2].Split(';');
                Assert.Equal("24.5", cells[1]);
                Assert.Equal("NA", cells[2]);
                // Each value gets a cell after the Time cell, so a row has one more cell than the
                // array; cells left unset read "NA".
                Assert.Equal(log.saFileLogValues.Length + 1, cells.Length);
            }
            finally { File.Delete(path); }
        }
    }
}
