using System.Runtime.CompilerServices;
using JalraRen.LORBEBEX_01;
using Xunit;

namespace JalraRen.Tests
{
    // LORBEBEX-01: the reply parser and channel table of Protocol_LORBEBEX_01 and the device's EEPROM/log CSV
    // files. The frame builder (SerialCom_LORBEBEX_01.CreateCompleteTxMessage) sits in a class whose static
    // init makes DispatcherTimers, so it can't run without the WPF runtime.
    public class Device_LORBEBEX_01Tests
    {
        // Reply of device 5 to the host (0x80) on the module 1 read-back channel (id 0): status 0,
        // Vin12 = 300 (0x012C, twentieths of a volt); last byte = low byte of the sum of all bytes before it.
        private static byte[] Module1Reply()
        {
            byte[] f = { 0xFF, 11, 0x80, 5, 0, 1, Protocol_LORBEBEX_01.saChannels[0].bChannel_code, 0, 0x01, 0x2C, 0 };
            int sum = 0;
            for (int i = 0; i < f.Length - 1; i++) sum += f[i];
            f[f.Length - 1] = (byte)(sum & 0xFF);
            return f;
        }

        private static bool Feed(byte[] frame, out Protocol_LORBEBEX_01.RxMessage msg)
        {
            bool done = false;
            msg = default;
            foreach (byte b in frame)
                done = Protocol_LORBEBEX_01.RxedMessageFrame(b, out msg);
            return done;
        }

        [Fact]
        public void Reply_frame_is_parsed_with_address_channel_payload_and_checksum()
        {
            byte[] frame = Module1Reply();
            Protocol_LORBEBEX_01.ResetRxedMessageFrame();

            Assert.True(Feed(frame, out var msg));
            // the device's address is what SerialCom_LORBEBEX_01 matches against each device
            Assert.Equal(0x80, msg.bReceiverAddress);
            Assert.Equal(5, msg.bSenderAddress);
            Assert.Equal(frame, msg.baRxMessageData);
            // Device_LORBEBEX_01 maps the code at byte 6 to the channel id through the first 16 rows
            var ch = Protocol_LORBEBEX_01.saChannels.Take(16).First(c => c.bChannel_code == msg.baRxMessageData[6]);
            Assert.Equal(0, ch.bChannel_id);
            Assert.True(ch.bChannel_code < 230);
            Assert.Equal(15.0, ((msg.baRxMessageData[8] << 8) + msg.baRxMessageData[9]) / 20.0);
        }

        [Fact]
        public void Frame_with_wrong_checksum_is_dropped_and_the_next_frame_parses()
        {
            byte[] bad = Module1Reply();
            bad[bad.Length - 1]++;
            Protocol_LORBEBEX_01.ResetRxedMessageFrame();

            Assert.False(Feed(bad, out _));
            Assert.True(Feed(Module1Reply(), out var msg));
            Assert.Equal(5, msg.bSenderAddress);
        }

        [Fact]
        public void Frame_without_data_bytes_parses_and_the_next_frame_too()
        {
            byte[] noData = { 0xFF, 7, 0x80, 5, 0, 1, 0x8C };   // sum 0x18C
            Protocol_LORBEBEX_01.ResetRxedMessageFrame();

            Assert.True(Feed(noData, out var msg));
            Assert.Equal(noData, msg.baRxMessageData);
            Assert.True(Feed(Module1Reply(), out _));
        }

        [Fact]
        public void End_of_message_ack_of_a_CAN_transfer_of_256_bytes_or_more_is_accepted()
        {
            // TP.CM_EOMAck (0x13) for 300 bytes = 0x012C, low byte first, in 43 packets, PGN 0x00EF00
            byte[] ack = { 0x13, 0x2C, 0x01, 43, 0xFF, 0x00, 0xEF, 0x00 };

            Assert.True(ProtocolCAN.Check_Msg_TP_CM_EOM_ACK(300, 43, ack, 0x00EF00));
        }

        [Fact]
        public void Serial_number_with_a_letter_is_refused_before_any_write()
        {
            var dev = (Device_LORBEBEX_01)RuntimeHelpers.GetUninitializedObject(typeof(Device_LORBEBEX_01));

            Assert.False(dev.WriteSerialNumber("1234567800A42"));
        }

        [Fact]
        public void Eeprom_table_written_as_csv_reads_back_address_and_value()
        {
            string path = Path.Combine(Path.GetTempPath(), "eeprom_lorbebex_" + Guid.NewGuid() + ".csv");
            try
            {
                var wr = new EepromFile_LORBEBEX_01 { sFilePath = path };
                Assert.True(wr.OpenFile(true));
                wr.WriteHeader();
                byte[] vals = { 0x41, 0xFF, 7 };
                for (int i = 0; i < vals.Length; i++)
                {
                    // the columns Device_LORBEBEX_01.ExportEepromTable fills
                    wr.saFileEepromLineValues[(int)EepromFile_LORBEBEX_01.eFileEepromValueIdx.eByteLoc].sVal = i.ToString();
                    wr.saFileEepromLineValues[(int)EepromFile_LORBEBEX_01.eFileEepromValueIdx.eContentHex].sVal = vals[i].ToString("X");
                    wr.saFileEepromLineValues[(int)EepromFile_LORBEBEX_01.eFileEepromValueIdx.eContentDec].sVal = vals[i].ToString();
                    wr.WriteData();
                }
                wr.CloseFile();

                var rd = new EepromFile_LORBEBEX_01 { sFilePath = path };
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
        public void Log_row_puts_each_value_under_its_column_header()
        {
            string path = Path.Combine(Path.GetTempPath(), "log_lorbebex_" + Guid.NewGuid() + ".csv");
            try
            {
                File.Create(path).Close();
                var log = new LogFile_LORBEBEX_01(path, "CSV");
                log.WriteHeader();
                // the names Device_LORBEBEX_01 writes module 1's status word and states through
                log.saFileLogValues[(int)LogFile_LORBEBEX_01.eLogHeader.state1].sVal = "18000";
                log.saFileLogValues[(int)LogFile_LORBEBEX_01.eLogHeader.mainState1].sVal = "3";
                log.saFileLogValues[(int)LogFile_LORBEBEX_01.eLogHeader.Tcontroller_1].sVal = "41.5";
                Assert.True(log.OpenFile(true));
                log.WriteData();
                log.CloseFile();

                string[] lines = File.ReadAllLines(path);
                string[] head = lines[1].Split(';');
                string[] row = lines[2].Split(';');
                Assert.Equal("18000", row[Array.IndexOf(head, "StatusWord1")]);
                Assert.Equal("3", row[Array.IndexOf(head, "State1")]);
                Assert.Equal("41.5", row[Array.IndexOf(head, "Tcontrol_1 [degC]")]);
                Assert.Equal("NA", row[Array.IndexOf(head, "Vin12_1 [V]")]);
            }
            finally { File.Delete(path); }
        }
    }
}
