using JalraRen.LBC;
using Xunit;

namespace JalraRen.Tests
{
    // LBC: the reply parser and channel table of Protocol_LBC and the device's EEPROM/log CSV files.
    // The frame builder (SerialCom_LBC.CreateCompleteTxMessage) sits in a class whose static init makes a
    // DispatcherTimer on Application.Current, so it can't run without the WPF runtime.
    public class Device_LBCTests
    {
        // Reply of device 5 to the host (0x80): channel Vin L1 (id 4), status 0, value 400 (0x0190);
        // last byte = low byte of the sum of all bytes before it.
        private static byte[] VinL1Reply()
        {
            byte[] f = { 0xFF, 11, 0x80, 5, 0, 1, Protocol_LBC.saChannels[4].bChannel_code, 0, 0x01, 0x90, 0 };
            int sum = 0;
            for (int i = 0; i < f.Length - 1; i++) sum += f[i];
            f[f.Length - 1] = (byte)(sum & 0xFF);
            return f;
        }

        private static bool Feed(byte[] frame, out Protocol_LBC.RxMessage msg)
        {
            bool done = false;
            msg = default;
            foreach (byte b in frame)
                done = Protocol_LBC.RxedMessageFrame(b, out msg);
            return done;
        }

        [Fact]
        public void Reply_frame_is_parsed_with_address_channel_payload_and_checksum()
        {
            byte[] frame = VinL1Reply();
            Protocol_LBC.ResetRxedMessageFrame();

            Assert.True(Feed(frame, out var msg));
            // the device's address is what SerialCom_LBC matches against each device
            Assert.Equal(0x80, msg.bReceiverAddress);
            Assert.Equal(5, msg.bSenderAddress);
            Assert.Equal(frame, msg.baRxMessageData);
            // Device_LBC maps the code at byte 6 to the channel id through saChannels
            var ch = Protocol_LBC.saChannels.First(c => c.bChannel_code == msg.baRxMessageData[6]);
            Assert.Equal(4, ch.bChannel_id);
            Assert.True(ch.bChannel_code < 230);
            Assert.Equal(400, (msg.baRxMessageData[8] << 8) + msg.baRxMessageData[9]);
        }

        [Fact]
        public void Frame_with_wrong_checksum_is_dropped_and_the_next_frame_parses()
        {
            byte[] bad = VinL1Reply();
            bad[bad.Length - 1]++;
            Protocol_LBC.ResetRxedMessageFrame();

            Assert.False(Feed(bad, out _));
            Assert.True(Feed(VinL1Reply(), out var msg));
            Assert.Equal(5, msg.bSenderAddress);
        }

        [Fact]
        public void Frame_without_data_bytes_parses_and_the_next_frame_too()
        {
            // length 7 = header + checksum: the byte after the message type is the checksum
            byte[] empty = { 0xFF, Protocol_LBC.MIN_MESSAGE_LENGTH, 0x80, 5, 0, 1, 0 };
            empty[6] = (byte)empty.Take(6).Sum(b => b);
            Protocol_LBC.ResetRxedMessageFrame();

            Assert.True(Feed(empty, out _));
            Assert.True(Feed(VinL1Reply(), out var msg));
            Assert.Equal(5, msg.bSenderAddress);
        }

        [Fact]
        public void Eeprom_table_written_as_csv_reads_back_address_and_value()
        {
            string path = Path.Combine(Path.GetTempPath(), "eeprom_lbc_" + Guid.NewGuid() + ".csv");
            try
            {
                var wr = new EepromFile_LBC { sFilePath = path };
                Assert.True(wr.OpenFile(true));
                wr.WriteHeader();
                byte[] vals = { 0x41, 0xFF, 7 };
                for (int i = 0; i < vals.Length; i++)
                {
                    // the columns Device_LBC.ExportEepromTable fills
                    wr.saFileEepromLineValues[0].sVal = i.ToString();
                    wr.saFileEepromLineValues[5].sVal = vals[i].ToString("X");
                    wr.saFileEepromLineValues[6].sVal = vals[i].ToString();
                    wr.WriteData();
                }
                wr.CloseFile();

                var rd = new EepromFile_LBC { sFilePath = path };
                Assert.True(rd.OpenFile(false));
                rd.ReadData();
                rd.CloseFile();

                Assert.Equal(3, rd.uiDataCount);
                Assert.Equal(new[] { "0", "1", "2" }, rd.saAddress.Take(3));
                Assert.Equal(new[] { "65", "255", "7" }, rd.saValue.Take(3));
            }
            finally { File.Delete(path); }
        }

        [Fact]
        public void Log_file_gets_header_and_a_row_of_readings()
        {
            string path = Path.Combine(Path.GetTempPath(), "log_lbc_" + Guid.NewGuid() + ".csv");
            try
            {
                var log = new LogFile_LBC(path, "CSV");
                log.WriteHeader();
                Assert.True(log.OpenFile(true));
                log.saFileLogValues[1].sVal = "400";   // column Device_LBC fills for Vin L1
                log.WriteData();
                log.CloseFile();

                string[] lines = File.ReadAllLines(path);
                Assert.Equal(3, lines.Length);
                Assert.StartsWith("Time;VinL12 [Vac];", lines[1]);
                string[] cells = lines[2].Split(';');
                Assert.Equal("400", cells[1]);
                Assert.Equal("NA", cells[2]);
                Assert.Equal(log.saFileLogValues.Length + 1, cells.Length);
            }
            finally { File.Delete(path); }
        }
    }
}
