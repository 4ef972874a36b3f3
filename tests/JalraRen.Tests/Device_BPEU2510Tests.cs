/*
 * Checks the BPEU2510 reply parser by pushing hand-built frames into the static
 * Protocol_BPEU2510.RxedMessageFrame one byte at a time, then reads back the CSV files written by
 * the EEPROM and log file classes. Reply builds a checksummed frame, Feed pushes it and reports
 * whether the last byte completed a message, and ChannelOf maps the code byte to a channel id.
 * Parser state lives in static members, so each parser test calls ResetRxedMessageFrame first,
 * keeping a partial frame left by another test from merging into its own.
 */
using System.Runtime.CompilerServices;
using JalraRen.BPEU2510;
using Xunit;

namespace JalraRen.Tests
{
    // BPEU2510: the reply parser of Protocol_BPEU2510 (fed a frame laid out with the protocol's frame
    // constants) and the device's EEPROM/log CSV files. The frame builder (SerialCom_BPEU2510.CreateCompleteTxMessage)
    // and Device_BPEU2510 hold DispatcherTimers in their static/instance init, so they can't run without the WPF runtime;
    // ReadVout touches none of them and runs on a device made without its constructor.
    public class Device_BPEU2510Tests
    {
        // Reply of device 7 to the host (0x80) on a channel: SYNC, LENGTH, host, device, status, token,
        // channel code, control status, value high/low, checksum (low byte of the sum of all bytes before it).
        private static byte[] Reply(Protocol_BPEU2510.eChannelIdx ch, ushort value, byte token = Protocol_BPEU2510.MSG_RESERVED)
        {
            // Value goes high byte first: 253 gives 0x00, 0xFD.
            byte[] payload = { Protocol_BPEU2510.saChannels[(int)ch].bChannel_code, Protocol_BPEU2510.Read_cmd, (byte)(value >> 8), (byte)value };
            // Header of MSG_FRAME_SIZE bytes, then the payload, then one checksum byte.
            byte[] f = new byte[Protocol_BPEU2510.MSG_FRAME_SIZE + payload.Length + 1];
            f[0] = Protocol_BPEU2510.SYNC;
            f[1] = (byte)(Protocol_BPEU2510.MSG_BODY_MIN_SIZE + payload.Length);
            f[2] = 0x80;
            f[3] = 7;
            f[4] = 0;
            f[5] = token;
            // Payload starts right after the header.
            payload.CopyTo(f, Protocol_BPEU2510.MSG_FRAME_SIZE);
            int sum = 0;
            // Sum of every byte except the last, truncated to its low byte when stored.
            for (int i = 0; i < f.Length - 1; i++) sum += f[i];
            f[f.Length - 1] = (byte)sum;
            return f;
        }

        private static bool Feed(byte[] frame, out Protocol_BPEU2510.RxMessage msg)
        {
            // Only the result for the final byte is kept, so true means the frame completed
            // exactly at its end.
            bool done = false;
            // Assigns the out value even for an empty frame.
            msg = default;
            foreach (byte b in frame)
                done = Protocol_BPEU2510.RxedMessageFrame(b, out msg);
            return done;
        }

        // The channel lookup Device_BPEU2510.ExecuteRxedMessages does on the code byte.
        private static int ChannelOf(byte code)
        {
            // Returns the table's bChannel_id, not the loop index, and -1 when no entry has that
            // code.
            for (int i = 0; i < (int)Protocol_BPEU2510.eChannelIdx.eChCount; i++)
                if (Protocol_BPEU2510.saChannels[i].bChannel_code == code)
                    return Protocol_BPEU2510.saChannels[i].bChannel_id;
            return -1;
        }

        [Fact]
        public void Reply_frame_is_parsed_with_address_channel_payload_and_checksum()
        {
            byte[] frame = Reply(Protocol_BPEU2510.eChannelIdx.eChTamb, 253);
            // Clears any half-read frame left in the static parser.
            Protocol_BPEU2510.ResetRxedMessageFrame();

            Assert.True(Feed(frame, out var msg));
            Assert.Equal(0x80, msg.bReceiverAddress);
            Assert.Equal(7, msg.bSenderAddress);
            // The parser reports the whole frame length, not the LENGTH byte.
            Assert.Equal(frame.Length, msg.bLength);
            Assert.Equal(frame, msg.baRxMessageData);
            byte code = msg.baRxMessageData[(int)Protocol_BPEU2510.MessageRxChar.CODE];
            Assert.Equal(0xA0, code);
            Assert.Equal((int)Protocol_BPEU2510.eChannelIdx.eChTamb, ChannelOf(code));
            // Bytes 8 and 9 are the value, high byte first: (0x00 << 8) + 0xFD = 253.
            Assert.Equal(253, (msg.baRxMessageData[8] << 8) + msg.baRxMessageData[9]);
        }

        [Fact]
        public void Frame_with_wrong_checksum_is_dropped_and_the_next_frame_parses()
        {
            byte[] bad = Reply(Protocol_BPEU2510.eChannelIdx.eChVmod, 1200);
            // One more on the checksum makes the sum mismatch.
            bad[bad.Length - 1]++;
            Protocol_BPEU2510.ResetRxedMessageFrame();

            Assert.False(Feed(bad, out _));
            // A fresh frame parses after the rejected one without a reset.
            Assert.True(Feed(Reply(Protocol_BPEU2510.eChannelIdx.eChVmod, 1200), out var msg));
            Assert.Equal(0x81, msg.baRxMessageData[(int)Protocol_BPEU2510.MessageRxChar.CODE]);
        }

        [Fact]
        public void Frame_without_the_response_token_is_dropped()
        {
            Protocol_BPEU2510.ResetRxedMessageFrame();

            // NO_REPLY in the token byte instead of MSG_RESERVED makes the parser reject a frame
            // that is otherwise valid.
            Assert.False(Feed(Reply(Protocol_BPEU2510.eChannelIdx.eChVin, 5, Protocol_BPEU2510.NO_REPLY), out _));
        }

        [Fact]
        public void Parser_takes_a_frame_without_data_and_clears_its_sum_on_reset_and_on_a_bad_length()
        {
            // Seven bytes: header with PACKET_LENGTH_NODATA, a zero, and the checksum filled in
            // below.
            byte[] noData = { Protocol_BPEU2510.SYNC, Protocol_BPEU2510.PACKET_LENGTH_NODATA, 0x80, 7, 0, Protocol_BPEU2510.MSG_RESERVED, 0 };
            int sum = 0;
            for (int i = 0; i < noData.Length - 1; i++) sum += noData[i];
            noData[noData.Length - 1] = (byte)sum;
            Protocol_BPEU2510.ResetRxedMessageFrame();

            Assert.True(Feed(noData, out var msg));
            Assert.Equal(noData, msg.baRxMessageData);
            Feed(new byte[] { Protocol_BPEU2510.SYNC, 11, 0x80 }, out _);   // cut off, then reset
            Protocol_BPEU2510.ResetRxedMessageFrame();
            Assert.True(Feed(noData, out _));
            Feed(new byte[] { Protocol_BPEU2510.SYNC, 3, 0x80, 7 }, out _);   // length 3 overruns its buffer
            // No reset here: the parser has to recover from the bad length by itself.
            Assert.True(Feed(noData, out _));
        }

        [Fact]
        public void ReadVout_returns_the_output_voltage()
        {
            // Skips the constructor, so none of the device's fields or timers are set up.
            var dev = (Device_BPEU2510)RuntimeHelpers.GetUninitializedObject(typeof(Device_BPEU2510));
            // ReadVout only needs DevReadBackData, so that is the only field set.
            dev.DevReadBackData = new BindingData { uiVin = "230", uiVout = "48" };

            Assert.Equal("48", dev.ReadVout());
        }

        [Fact]
        public void Eeprom_table_written_as_csv_reads_back_address_and_value()
        {
            // A Guid in the name keeps runs from sharing a file; the finally block deletes it.
            string path = Path.Combine(Path.GetTempPath(), "eeprom_bpeu2510_" + Guid.NewGuid() + ".csv");
            try
            {
                var wr = new EepromFile_BPEU2510 { sFilePath = path };
                // As used here, true opens the file for writing and false for reading.
                Assert.True(wr.OpenFile(true));
                wr.WriteHeader();
                byte[] vals = { 0x12, 0xFF, 7 };
                for (int i = 0; i < vals.Length; i++)
                {
                    // the columns Device_BPEU2510.ExportEepromTable fills
                    wr.saFileEepromLineValues[0].sVal = i.ToString();
                    // Column 5 holds the hex form and column 6 the decimal form of the byte.
                    wr.saFileEepromLineValues[5].sVal = vals[i].ToString("X");
                    wr.saFileEepromLineValues[6].sVal = vals[i].ToString();
                    wr.WriteData();
                }
                wr.CloseFile();

                var rd = new EepromFile_BPEU2510 { sFilePath = path };
                Assert.True(rd.OpenFile(false));
                rd.ReadData();
                rd.CloseFile();

                // Three data rows are counted; the header lines are not.
                Assert.Equal(3, rd.uiDataCount);
                Assert.Equal(new[] { "0", "1", "2" }, rd.saAddress.Take(3));
                // Values come back from the decimal column: 0x12 reads as "18".
                Assert.Equal(new[] { "18", "255", "7" }, rd.saValue.Take(3));
            }
            finally { File.Delete(path); }
        }

        [Fact]
        public void Log_file_gets_header_and_a_row_with_the_extended_error_column()
        {
            string path = Path.Combine(Path.GetTempPath(), "log_bpeu2510_" + Guid.NewGuid() + ".csv");
            try
            {
                // WriteHeader runs before OpenFile(true) here, in the order the device uses.
                var log = new LogFile_BPEU2510(path, "CSV");
                log.WriteHeader();
                Assert.True(log.OpenFile(true));
                // Device_BPEU2510.ExecuteRxedMessages writes the error status into column 15
                log.saFileLogValues[(int)LogFile_BPEU2510.eFileLogValueIdx.eExtendedErrorReg].sVal = "4";
                log.WriteData();
                log.CloseFile();

                string[] lines = File.ReadAllLines(path);
                // Three lines: one before the column names, the column names, and the single data
                // row.
                Assert.Equal(3, lines.Length);
                Assert.StartsWith("Time;Vout [V];", lines[1]);
                string[] cells = lines[2].Split(';');
                // A column nobody filled is written as "NA".
                Assert.Equal("NA", cells[1]);
                Assert.Equal("4", cells[15]);
            }
            finally { File.Delete(path); }
        }
    }
}
