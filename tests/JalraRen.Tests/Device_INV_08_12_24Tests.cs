using System.Runtime.CompilerServices;
using JalraRen.INV_08_12_24;
using Xunit;

namespace JalraRen.Tests
{
    // INV_08_12_24: the request frame (SerialCom_INV_08_12_24.CreateCompleteTxMessage, as TxMsg_ReadChnannelVal
    // builds it), the device's reply parsed by the transport protocol (Protocol_INV_08_12_24.RxedMessageFrame) and
    // read as Device_INV_08_12_24.ExecuteRxedMessages reads it (channel lookup, RxMsg_*), the EEPROM table file
    // (EepromFile_INV_08_12_24, as Export/ImportEepromTable use it) and the log (LogFile_INV_08_12_24).
    // The TxMsg_* senders queue into GARDEREX_Library.SerialCom and Device/ucDevice create DispatcherTimers, so
    // they can't be built without the WPF runtime (Read runs on an uninitialized device). The parser state is
    // static: these tests run one after another.
    public class Device_INV_08_12_24Tests
    {
        // A reply of device 5 to the host (0x80): byte 3 is the device, which the parser keeps as bSenderAddress.
        private static byte[] Reply(byte code, params byte[] payload)
        {
            byte[] f = new byte[8 + payload.Length + 1];
            byte[] head = { 0xFF, (byte)f.Length, 0x80, 5, 0, 1, code, 0 };
            head.CopyTo(f, 0);
            payload.CopyTo(f, 8);
            f[f.Length - 1] = (byte)f.Take(f.Length - 1).Sum(b => b);
            return f;
        }

        private static bool Feed(byte[] frame, out GARDEREX_Library.Protocol.RxMessage rx)
        {
            var p = new Protocol_INV_08_12_24();
            bool done = false;
            rx = null;
            foreach (byte b in frame) done = p.RxedMessageFrame(b, out rx);
            return done;
        }

        private static byte Code(eRxChannelIndexes ch) => Protocol_INV_08_12_24.saChannels[(int)ch].bChannel_code;

        [Fact]
        public void Product_id_request_goes_to_the_device_and_its_reply_parses()
        {
            // ReadProductID -> TxMsg_ReadChnannelVal(5, eChI_Product_ID): {code, READ, read args}
            var ch = Protocol_INV_08_12_24.saChannels[(int)eTxChannelIndexes.eChI_Product_ID];
            byte[] data = new byte[ch.bReadArgsLengthInBytes + 2];
            data[0] = ch.bChannel_code;
            byte[] frame = SerialCom_INV_08_12_24.CreateCompleteTxMessage(5, data, Protocol_INV_08_12_24.RESPONSE_REQUEST);
            // start, length 9, device 5, host 0x80, reply request, token, channel 0x99, read, sum 0x228 & 0xFF
            Assert.Equal(new byte[] { 0xFF, 9, 5, 0x80, 1, 1, 0x99, 0, 0x28 }, frame);

            byte[] reply = Reply(0x99, 0x01, 0x2C);
            Assert.True(Feed(reply, out var rx));
            Assert.Equal(0x80, rx.bReceiverAddress);
            Assert.Equal(5, rx.bSenderAddress);
            Assert.Equal(reply, rx.baRxMessageData);
            // ExecuteRxedMessages: code -> bChannel_id -> eRxChannelIndexes
            byte id = Protocol_INV_08_12_24.saChannels.First(c => c.bChannel_code == rx.baRxMessageData[6]).bChannel_id;
            Assert.Equal((byte)eRxChannelIndexes.eChI_Product_ID, id);
            Assert.Equal(300, SerialCom_INV_08_12_24.RxMsg_SendChannelValue(rx.baRxMessageData, out _));
        }

        [Fact]
        public void Reply_with_a_wrong_checksum_is_dropped_and_the_next_one_parses()
        {
            byte[] bad = Reply(Code(eRxChannelIndexes.eChI_Vout_ReadBackVal), 0x03, 0xE8);
            bad[bad.Length - 1]++;
            Assert.False(Feed(bad, out _));
            byte[] good = Reply(Code(eRxChannelIndexes.eChI_Vout_ReadBackVal), 0x03, 0xE8);
            Assert.True(Feed(good, out var rx));
            Assert.Equal(1000, SerialCom_INV_08_12_24.RxMsg_SendChannelValue(rx.baRxMessageData, out _));
        }

        [Fact]
        public void Parser_takes_a_frame_without_data_and_clears_its_sum_on_reset_and_on_a_bad_length()
        {
            byte[] noData = { 0xFF, 7, 0x80, 5, 0, 1, 0x8C };   // sum 0x18C
            Protocol_INV_08_12_24.ResetRxedMessageFrame();

            Assert.True(Feed(noData, out var rx));
            Assert.Equal(noData, rx.baRxMessageData);
            Feed(new byte[] { 0xFF, 11, 0x80 }, out _);          // cut off, then reset
            Protocol_INV_08_12_24.ResetRxedMessageFrame();
            Assert.True(Feed(noData, out _));
            Feed(new byte[] { 0xFF, 3, 0x80, 5 }, out _);        // length 3 overruns its buffer
            Assert.True(Feed(noData, out _));
        }

        [Fact]
        public void Replies_too_short_for_their_value_give_FFFF_not_the_checksum()
        {
            byte code = Code(eRxChannelIndexes.eChI_Vout_ReadBackVal);
            // one value byte before the checksum; a calibration pointer and one value byte before it
            Assert.Equal(0xFFFF, SerialCom_INV_08_12_24.RxMsg_SendChannelValue(Reply(code, 0x01), out _));
            Assert.Equal(0xFFFF, SerialCom_INV_08_12_24.RxMsg_ReadCalibrationData(Reply(code, 3, 0x12), out _, out _));
            Assert.Equal(0x1234, SerialCom_INV_08_12_24.RxMsg_ReadCalibrationData(Reply(code, 3, 0x12, 0x34), out _, out byte ptr));
            Assert.Equal(3, ptr);
        }

        [Fact]
        public void Eeprom_reply_gives_its_address_and_bytes()
        {
            // customer EEPROM page at address 0x20: four bytes
            byte[] reply = Reply(Code(eRxChannelIndexes.eChI_Customer_Data), 0x00, 0x20, 10, 20, 30, 40);
            Assert.True(Feed(reply, out var rx));
            byte[] bytes = SerialCom_INV_08_12_24.RxMsg_ReadEepromData(rx.baRxMessageData, out _, out ushort addr);
            Assert.Equal(0x20, addr);
            Assert.Equal(new byte[] { 10, 20, 30, 40 }, bytes);
        }

        [Fact]
        public void Firmware_revision_reply_prints_its_three_groups()
        {
            byte[] reply = Reply(Code(eRxChannelIndexes.eChI_FW_Rev), 1, 2, 3, 0x2C, 0xAA, 0, 0x04, 0xAA, 0);
            Assert.True(Feed(reply, out var rx));
            // the second group marked 0x2C 0xAA is left out, the third marked 0x04 0xAA prints NA
            Assert.Equal("01.02.03-NA", SerialCom_INV_08_12_24.RxMsg_SendFwValue(rx.baRxMessageData, out _));
        }

        [Fact]
        public void Read_sends_its_voltage_once_and_returns()
        {
            // Read only touches plain flags and TxMsg_SetOutputVoltage, so the device needs none of its timers.
            var dev = (Device_INV_08_12_24)RuntimeHelpers.GetUninitializedObject(typeof(Device_INV_08_12_24));
            Assert.True(Task.Run(() => dev.Read(200)).Wait(3000));
        }

        [Fact]
        public void Eeprom_table_file_writes_and_reads_back()
        {
            string path = Path.GetTempFileName();
            File.Delete(path);
            try
            {
                // as ExportEepromTable writes it: title, column names, address/hex/dec per row
                var file = new EepromFile_INV_08_12_24 { sFilePath = path };
                Assert.True(file.OpenFile(true));
                file.WriteHeader();
                foreach (var (addr, dec) in new[] { ("0", "65"), ("1", "255") })
                {
                    file.saFileEepromLineValues[0].sVal = addr;
                    file.saFileEepromLineValues[5].sVal = Convert.ToByte(dec).ToString("X");
                    file.saFileEepromLineValues[6].sVal = dec;
                    file.WriteData();
                }
                file.CloseFile();

                var back = new EepromFile_INV_08_12_24 { sFilePath = path };
                Assert.True(back.OpenFile(false));
                back.ReadData();
                back.CloseFile();
                Assert.Equal(2, back.uiDataCount);
                Assert.Equal(new[] { "0", "1" }, back.saAddress.Take(2));
                Assert.Equal(new[] { "65", "255" }, back.saValue.Take(2));
            }
            finally { File.Delete(path); }
        }

        [Fact]
        public void Log_row_holds_every_column_the_device_fills()
        {
            string path = Path.GetTempFileName();
            try
            {
                // EnableLog writes the header; the read start opens the file; each reply fills its column
                var log = new LogFile_INV_08_12_24(path, "CSV");
                log.WriteHeader();
                Assert.True(log.OpenFile(true));
                log.saFileLogValues[(int)eLogFileDataIndexes.eLFDI_Vout].sVal = "50";
                log.saFileLogValues[(int)eLogFileDataIndexes.eLFDI_ErrorIndicator1].sVal = "4";
                log.WriteData();
                log.CloseFile();

                string[] lines = File.ReadAllLines(path);
                string[] names = lines[1].Split(';');
                string[] row = lines[2].Split(';');
                Assert.Equal(names.Length, row.Length);
                Assert.Equal("50", row[(int)eLogFileDataIndexes.eLFDI_Vout]);
                Assert.Equal("4", row[(int)eLogFileDataIndexes.eLFDI_ErrorIndicator1]);
            }
            finally { File.Delete(path); }
        }
    }
}
