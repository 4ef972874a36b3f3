/*
 * Checks the LORVOVEL_01 byte parser and its LORVOVEL counterpart against frames built here from
 * the Protocol_LORVOVEL_01 constants, then round-trips an EEPROM table and a log row through their
 * CSV files. Frame lays out start byte, length, two address bytes, status, token, payload and a
 * low-byte sum. Feed resets the shared static parser and then pushes one frame through it byte by
 * byte, so each Feed call starts from an empty state. Tests that call RxedMessageFrame directly
 * keep whatever state earlier bytes left, which is how the resync case is built. The CSV tests use
 * a unique temp file and delete it in finally.
 */
using JalraRen.LORVOVEL_01;
using Xunit;

namespace JalraRen.Tests
{
    // LORVOVEL_01: the reply parser and channel table of Protocol_LORVOVEL_01 and the device's EEPROM/log CSV files.
    // The frame builder (SerialCom_LORVOVEL_01.CreateCompleteTxMessage) and Device_LORVOVEL_01 hold DispatcherTimers
    // in their static/instance init, so they can't run without the WPF runtime; the layout they build is checked
    // against the receiver through the same Protocol constants.
    public class Device_LORVOVEL_01Tests
    {
        // Frame: start, length (whole frame), byte 2, byte 3, status, token, payload, low byte of the sum.
        private static byte[] Frame(byte b2, byte b3, byte status, params byte[] payload)
        {
            // Sized as payload plus control bytes plus one trailing checksum byte; the payload is
            // copied in from index 6, right after the token.
            byte[] f = new byte[payload.Length + Protocol_LORVOVEL_01.MSG_CONTROL_LENGHT + 1];
            f[0] = (byte)Protocol_LORVOVEL_01.MsgHeader.BEG_OF_MESSAGE;
            // The length byte is derived from the Protocol constant instead of being written out,
            // so the test follows any change to that constant.
            f[1] = (byte)(Protocol_LORVOVEL_01.MSG_HEADER_LENGHT_WITHOUT_CRC + payload.Length);
            f[2] = b2;
            f[3] = b3;
            f[4] = status;
            f[5] = (byte)Protocol_LORVOVEL_01.MessageType.InstrumentCommand;
            payload.CopyTo(f, 6);
            int sum = 0;
            for (int i = 0; i < f.Length - 1; i++) sum += f[i];
            // Casting the running sum to byte keeps its low eight bits; for example a sum of 0x18C
            // gives 0x8C.
            f[f.Length - 1] = (byte)sum;
            return f;
        }

        private static bool Feed(byte[] frame, out Protocol_LORVOVEL_01.RxMessage msg)
        {
            bool done = false;
            msg = default;
            // Resetting first stops a frame left half-fed by an earlier call from merging with
            // this one; the result is what the last byte returned.
            Protocol_LORVOVEL_01.ResetRxedMessageFrame();
            foreach (byte b in frame)
                done = Protocol_LORVOVEL_01.RxedMessageFrame(b, out msg);
            return done;
        }

        [Fact]
        public void Reply_frame_is_parsed_and_its_channel_code_leads_to_the_channel_and_unit()
        {
            // Device 5 answers the host (0x80): Vint channel, control status 0, value 2400 (0x0960).
            byte code = Protocol_LORVOVEL_01.saChannels[(int)Protocol_LORVOVEL_01.eChannelIdx.eVInt].bChannel_code;
            // The payload is channel code, control status 0, then the value high byte 0x09 and low
            // byte 0x60.
            byte[] frame = Frame(0x80, 5, 0, code, 0, 0x09, 0x60);

            Assert.True(Feed(frame, out var msg));
            Assert.Equal(0x80, msg.bReceiverAddress);
            Assert.Equal(5, msg.bSenderAddress);
            Assert.Equal(frame, msg.baRxMessageData);

            // As Device_LORVOVEL_01.ExecuteRxedMessages: the code is looked up in saChannels.
            byte id = 0;
            // id starts at 0 and stays there when no row matches; the first row with a matching
            // code wins.
            for (int i = 0; i < Protocol_LORVOVEL_01.saChannels.Length; i++)
                if (Protocol_LORVOVEL_01.saChannels[i].bChannel_code == msg.baRxMessageData[(int)Protocol_LORVOVEL_01.eFrameData.PACKET_DATA_CHANNEL])
                { id = Protocol_LORVOVEL_01.saChannels[i].bChannel_id; break; }
            Assert.Equal((byte)Protocol_LORVOVEL_01.eChannelIdx.eVInt, id);
            // raw is 0x09 * 256 + 0x60 = 2400, so the 24.0 check passes only when the Vint row's
            // uiUnit is 100.
            int raw = (msg.baRxMessageData[(int)Protocol_LORVOVEL_01.eFrameData.PACKET_DATABYTE1] << 8) + msg.baRxMessageData[9];
            Assert.Equal(24.0, raw / (double)Protocol_LORVOVEL_01.saChannels[id].uiUnit);
        }

        [Fact]
        public void Frame_with_wrong_checksum_is_dropped_and_the_next_frame_parses()
        {
            byte[] bad = Frame(0x80, 5, 0, 0x98, 0, 0x00, 0x04);
            // XOR with 0x01 flips the lowest bit, so the checksum no longer matches the sum
            // whatever its value, 0xFF included.
            bad[bad.Length - 1] ^= 0x01;

            Assert.False(Feed(bad, out _));
            Assert.True(Feed(Frame(0x80, 5, 0, 0x98, 0, 0x00, 0x04), out var msg));
            Assert.Equal(5, msg.bSenderAddress);
        }

        [Fact]
        public void LORVOVEL_parser_takes_byte_2_as_receiver_and_byte_3_as_sender()
        {
            // The LORVOVEL frame has the same layout (its eFrameData: receiver at 2, sender at 3).
            bool done = false;
            // Bytes built from the Protocol_LORVOVEL_01 constants go to the other parser, so this
            // passes only while both agree on start byte, token, length rule and checksum.
            JalraRen.LORVOVEL.Protocol_LORVOVEL.RxMessage msg = default;
            JalraRen.LORVOVEL.Protocol_LORVOVEL.ResetRxedMessageFrame();
            foreach (byte b in Frame(0x80, 5, 0, 0x98, 0, 0x00, 0x04))
                done = JalraRen.LORVOVEL.Protocol_LORVOVEL.RxedMessageFrame(b, out msg);

            Assert.True(done);
            Assert.Equal(0x80, msg.bReceiverAddress);
            Assert.Equal(5, msg.bSenderAddress);
        }

        [Fact]
        public void Running_sum_starts_again_after_a_reset_or_a_broken_frame()
        {
            byte[] frame = Frame(0x80, 5, 0, 0x98, 0, 0x00, 0x04);
            // Four bytes leave the parser in the middle of a frame with part of a running sum
            // stored.
            foreach (byte b in frame.Take(4))
                Protocol_LORVOVEL_01.RxedMessageFrame(b, out _);
            Assert.True(Feed(frame, out _));  // Feed resets the parser in the middle of the frame above

            // A length byte of 2 overruns the buffer at the next byte, and the frame is dropped.
            bool done = false;
            // No reset here: the parser has to drop the broken start and sync on the 0xFF of the
            // full frame that follows, with its sum begun afresh; done is the result of the very
            // last byte.
            foreach (byte b in new byte[] { 0xFF, 2, 0x80 }.Concat(frame))
                done = Protocol_LORVOVEL_01.RxedMessageFrame(b, out _);
            Assert.True(done);
        }

        [Fact]
        public void Frame_with_another_token_is_dropped()
        {
            byte[] f = Frame(0x80, 5, 0, 0x98, 0, 0x00, 0x04);
            f[5] = 0x02;

            Assert.False(Feed(f, out _));
        }

        [Fact]
        public void Eeprom_table_exported_as_csv_imports_back_address_and_value()
        {
            string path = Path.Combine(Path.GetTempPath(), "eeprom_lorvovel01_" + Guid.NewGuid() + ".csv");
            try
            {
                // As Device_LORVOVEL_01.ExportEepromTable.
                var wr = new EepromFile_LORVOVEL_01 { sFilePath = path };
                Assert.True(wr.OpenFile(true));
                wr.WriteHeader();
                byte[] vals = { 0x30, 0x00, 0xAA };
                for (int i = 0; i < vals.Length; i++)
                {
                    // The column indices come from LogFile_LORVOVEL_01.eEepromFileValIdx, which
                    // also indexes the EEPROM file's line values.
                    wr.saFileEepromLineValues[(int)LogFile_LORVOVEL_01.eEepromFileValIdx.eEepromAddress].sVal = i.ToString();
                    wr.saFileEepromLineValues[(int)LogFile_LORVOVEL_01.eEepromFileValIdx.eEepromValHex].sVal = vals[i].ToString("X");
                    wr.saFileEepromLineValues[(int)LogFile_LORVOVEL_01.eEepromFileValIdx.eEepromValDec].sVal = vals[i].ToString();
                    wr.WriteData();
                }
                wr.CloseFile();

                // As Device_LORVOVEL_01.ImportEepromTable.
                var rd = new EepromFile_LORVOVEL_01 { sFilePath = path };
                Assert.True(rd.OpenFile(false));
                rd.ReadData();
                rd.CloseFile();

                Assert.Equal(3, rd.uiDataCount);
                Assert.Equal(new[] { "0", "1", "2" }, rd.saAddress.Take(3));
                // saValue holds the decimal column, so 0x30, 0x00 and 0xAA read back as 48, 0 and
                // 170.
                Assert.Equal(new[] { "48", "0", "170" }, rd.saValue.Take(3));
            }
            finally { File.Delete(path); }
        }

        [Fact]
        public void Log_row_puts_each_reading_under_its_own_column()
        {
            string path = Path.Combine(Path.GetTempPath(), "log_lorvovel01_" + Guid.NewGuid() + ".csv");
            try
            {
                var log = new LogFile_LORVOVEL_01(path, ".csv");
                log.WriteHeader();
                // Only three cells are set; the header was written before the file was opened for
                // the data row.
                log.saFileLogValues[(int)LogFile_LORVOVEL_01.eFileLogValueType.eVin2].sVal = "231";
                log.saFileLogValues[(int)LogFile_LORVOVEL_01.eFileLogValueType.eTemp2].sVal = "41";
                log.saFileLogValues[(int)LogFile_LORVOVEL_01.eFileLogValueType.eControlWordIndicator].sVal = "25";
                Assert.True(log.OpenFile(true));
                log.WriteData();
                log.CloseFile();

                string[] lines = File.ReadAllLines(path);
                // lines[0] comes before the header row; looking each cell up by its header text
                // keeps the check independent of column order.
                string[] head = lines[1].Split(';');
                string[] row = lines[2].Split(';');
                Assert.Equal("231", row[Array.IndexOf(head, "VinL23 [Vac]")]);
                Assert.Equal("41", row[Array.IndexOf(head, "Tsec [degC]")]);
                Assert.Equal("25", row[Array.IndexOf(head, "PSU ControlWord")]);
            }
            finally { File.Delete(path); }
        }
    }
}
