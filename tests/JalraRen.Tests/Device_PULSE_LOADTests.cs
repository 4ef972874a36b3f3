/*
 * Tests the PULSE_LOAD serial protocol and file helpers without a WPF runtime. A firmware-revision
 * reply is built with a byte-sum checksum and fed one byte at a time through the static reply
 * parser. The parser's state carries over between calls, so each frame test resets it first. One
 * test runs Device_PULSE_LOAD's receive queue on an object created without its constructor. The
 * CSV tests write EEPROM and log files to unique temp paths, read them back and delete them in a
 * finally block.
 */
using System.Runtime.CompilerServices;
using JalraRen.PULSE_LOAD;
using Xunit;

namespace JalraRen.Tests
{
    // PULSE_LOAD: the reply parser, channel table and CRC8 of Protocol_PULSE_LOAD and the device's EEPROM/log CSV files.
    // The frame builder (SerialCom_PULSE_LOAD.CreateCompleteTxMessage) and Device_PULSE_LOAD hold DispatcherTimers
    // in their static/instance init, so they can't run without the WPF runtime.
    public class Device_PULSE_LOADTests
    {
        // FW revision reply of device 5 to the host (0x80): channel, status 0, six revision bytes; last byte = low byte of the sum.
        private static byte[] FwRevReply()
        {
            // The channel code comes from the table rather than a literal, so the frame follows
            // saChannels; the first test pins it to 0x95.
            byte code = Protocol_PULSE_LOAD.saChannels[(int)Protocol_PULSE_LOAD.RxMsgChannels.eFwRev].bChannel_code;
            // Byte 1 is the frame length and equals the array length, 15. The final 0 is
            // overwritten by the checksum loop below.
            byte[] f = { 0xFF, 15, 0x80, 5, 0, 1, code, 0, 1, 2, 3, 4, 5, 6, 0 };
            int sum = 0;
            // The sum covers every byte before the checksum, including the 0xFF start byte. With
            // code 0x95 the sum is 574, so the last byte becomes 574 & 0xFF = 0x3E.
            for (int i = 0; i < f.Length - 1; i++) sum += f[i];
            f[f.Length - 1] = (byte)(sum & 0xFF);
            return f;
        }

        /// <summary>
        /// Passes the bytes to the parser one at a time and returns only the result of the last
        /// call. A frame therefore counts only if its final byte completes it, and msg holds what
        /// that last call returned.
        /// </summary>
        private static bool Feed(byte[] frame, out Protocol_PULSE_LOAD.RxMessage msg)
        {
            bool done = false;
            msg = default;
            foreach (byte b in frame)
                done = Protocol_PULSE_LOAD.RxedMessageFrame(b, out msg);
            return done;
        }

        [Fact]
        public void Reply_frame_is_parsed_and_its_channel_code_leads_back_to_the_named_channel()
        {
            byte[] frame = FwRevReply();
            // The parser keeps its state between calls, so this reset discards any partial frame
            // an earlier test left behind.
            Protocol_PULSE_LOAD.ResetRxedMessageFrame();

            Assert.True(Feed(frame, out var msg));
            Assert.Equal(0x80, msg.bReceiverAddress);
            Assert.Equal(5, msg.bSenderAddress);
            // The message holds the whole raw frame, including the start byte and checksum, not
            // just the payload.
            Assert.Equal(frame, msg.baRxMessageData);
            // the lookup Device_PULSE_LOAD.ExecuteRxedMessages does on byte 6
            byte code = msg.baRxMessageData[(int)Protocol_PULSE_LOAD.eFrameData.PACKET_DATA_CHANNEL];
            Assert.Equal(0x95, code);
            // First throws if no entry has this code, so the lookup also checks that the code is
            // in the table.
            var ch = Protocol_PULSE_LOAD.saChannels.First(c => c.bChannel_code == code);
            Assert.Equal((byte)Protocol_PULSE_LOAD.RxMsgChannels.eFwRev, ch.bChannel_id);
        }

        [Fact]
        public void Reply_word_is_read_from_the_data_bytes_not_the_channel_and_status()
        {
            // FW revision reply: channel 0x95, status 0, data bytes 1, 2 (low byte first: 0x0201).
            byte[] frame = FwRevReply();
            // Bytes 8 and 9 are the first two revision bytes, 1 and 2. Taken low byte first they
            // give 2 << 8 | 1 = 0x0201; the channel and status bytes at 6 and 7 would give a
            // different word.
            Assert.Equal(0x0201, SerialCom_PULSE_LOAD.RxMsg_SendChanelValue_n(frame, out _));

            // During a search the device lists the replying unit with that revision word.
            var dev = (Device_PULSE_LOAD)RuntimeHelpers.GetUninitializedObject(typeof(Device_PULSE_LOAD));
            // dev comes from GetUninitializedObject, which skips the constructor and field
            // initializers, so every field starts null or zero. These three assignments set the
            // fields this receive path needs.
            dev.saDeviceRxMsgEventsBuf = new Device_PULSE_LOAD.sRxMsgEvent[Device_PULSE_LOAD.DEV_RX_BUF_SIZE];
            dev.DevReadBackData = new BindingData();
            dev.bSearchEnabled = true;
            // The event is only queued here and is handled when ExecuteRxedMessages runs. With
            // search enabled, handling the revision reply adds an entry to DevicesConnectedList.
            dev.AddRxedEvent(5, 1, frame);
            dev.ExecuteRxedMessages();
            Assert.Equal("5", dev.DevReadBackData.DevicesConnectedList[0].sAddress);
            Assert.Equal(0x0201, dev.DevReadBackData.DevicesConnectedList[0].uiFwRevision);
        }

        [Fact]
        public void Frame_with_wrong_checksum_is_dropped_and_the_next_frame_parses()
        {
            byte[] bad = FwRevReply();
            // Adding one turns the checksum from 0x3E into 0x3F, so it no longer matches the byte
            // sum.
            bad[bad.Length - 1]++;
            Protocol_PULSE_LOAD.ResetRxedMessageFrame();

            Assert.False(Feed(bad, out _));
            // There is no reset between the two frames, so the parser must recover on its own
            // after dropping the bad one.
            Assert.True(Feed(FwRevReply(), out var msg));
            Assert.Equal(5, msg.bSenderAddress);
        }

        [Fact]
        public void Parser_takes_a_frame_without_data_and_clears_its_sum_on_reset_and_on_a_bad_length()
        {
            byte[] noData = { 0xFF, 7, 0x80, 5, 0, 1, 0x8C };   // sum 0x18C
            Protocol_PULSE_LOAD.ResetRxedMessageFrame();

            Assert.True(Feed(noData, out var msg));
            Assert.Equal(noData, msg.baRxMessageData);
            Feed(new byte[] { 0xFF, 15, 0x80 }, out _);          // cut off, then reset
            // The reset drops the three cut-off bytes, so the next frame starts with a fresh sum.
            Protocol_PULSE_LOAD.ResetRxedMessageFrame();
            Assert.True(Feed(noData, out _));
            Feed(new byte[] { 0xFF, 3, 0x80, 5 }, out _);        // length 3 overruns its buffer
            // No reset is needed here: after the bad length the parser has already started over.
            Assert.True(Feed(noData, out _));
        }

        [Fact]
        public void Crc8_of_the_second_port_frame_uses_poly_07_from_FF()
        {
            byte[] data = System.Text.Encoding.ASCII.GetBytes("123456789");
            // The expected 0xFB for the check string "123456789" fixes the polynomial, start value
            // and bit order named in the test.
            Assert.Equal(0xFB, Protocol_PULSE_LOAD.CRC8(data, data.Length));
        }

        [Fact]
        public void Eeprom_table_written_as_csv_reads_back_address_and_value()
        {
            // The GUID in the file name stops parallel runs from sharing a file. The finally block
            // deletes the file even when an assertion fails.
            string path = Path.Combine(Path.GetTempPath(), "eeprom_pulse_" + Guid.NewGuid() + ".csv");
            try
            {
                var wr = new EepromFile_PULSE_LOAD { sFilePath = path };
                Assert.True(wr.OpenFile(true));
                // For the EEPROM file the header is written after OpenFile(true); the log tests
                // below call WriteHeader before opening.
                wr.WriteHeader();
                byte[] vals = { 0x12, 0xFF, 7 };
                for (int i = 0; i < vals.Length; i++)
                {
                    // the columns Device_PULSE_LOAD.ExportEepromTable fills
                    wr.saFileEepromLineValues[0].sVal = i.ToString();
                    // Column 0 holds the address, column 5 the hex text and column 6 the decimal
                    // text of each byte.
                    wr.saFileEepromLineValues[5].sVal = vals[i].ToString("X");
                    wr.saFileEepromLineValues[6].sVal = vals[i].ToString();
                    wr.WriteData();
                }
                wr.CloseFile();

                var rd = new EepromFile_PULSE_LOAD { sFilePath = path };
                Assert.True(rd.OpenFile(false));
                rd.ReadData();
                rd.CloseFile();

                // Only the three data rows are counted, not the title or column-name lines.
                Assert.Equal(3, rd.uiDataCount);
                Assert.Equal(new[] { "0", "1", "2" }, rd.saAddress.Take(3));
                // Values come back as decimal text: 0x12 reads as "18" and 0xFF as "255".
                Assert.Equal(new[] { "18", "255", "7" }, rd.saValue.Take(3));
            }
            finally { File.Delete(path); }
        }

        [Fact]
        public void Log_file_gets_header_and_a_row_of_readings()
        {
            string path = Path.Combine(Path.GetTempPath(), "log_pulse_" + Guid.NewGuid() + ".csv");
            try
            {
                var log = new LogFile_PULSE_LOAD(path, "CSV");
                // WriteHeader runs before OpenFile(true), and the file still ends up with the
                // header lines above the data row.
                log.WriteHeader();
                Assert.True(log.OpenFile(true));
                log.saFileLogValues[(int)LogFile_PULSE_LOAD.eFileLogValueIdx.eFreq].sVal = "1000";
                log.WriteData();
                log.CloseFile();

                string[] lines = File.ReadAllLines(path);
                // The three lines are a first header line, the column names and the single data
                // row.
                Assert.Equal(3, lines.Length);
                Assert.StartsWith("Time;Vout[mV];", lines[1]);
                string[] cells = lines[2].Split(';');
                // The cell index equals the enum value, so the order of eFileLogValueIdx is the
                // column order.
                Assert.Equal("1000", cells[(int)LogFile_PULSE_LOAD.eFileLogValueIdx.eFreq]);
                // Values that were never set are written as "NA".
                Assert.Equal("NA", cells[1]);
                // The row width is tied to the value array, so a log value added to the array but
                // not written to the row fails here.
                Assert.Equal(log.saFileLogValues.Length + 1, cells.Length);
            }
            finally { File.Delete(path); }
        }
    }
}
