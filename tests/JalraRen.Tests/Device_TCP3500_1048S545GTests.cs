using JalraRen.TCP3500_1048S545G;
using Xunit;

namespace JalraRen.Tests
{
    // Device TCP3500_1048S545G: reply frame and CRC, EEPROM table file, log file.
    // Frames are built by SerialCom_TCP3500_1048S545G, whose static DispatcherTimers need WPF: not runnable here.
    public class Device_TCP3500_1048S545GTests
    {
        static string TempFile(string name) =>
            Path.Combine(Directory.CreateTempSubdirectory("s545g").FullName, name);

        // Reply after the command byte: length 3 (words), status 0x0001, address 5 | write bit,
        // channel FW revision, value 0x0312; then the CRC over the byte-swapped words of
        // command (0 here), length and data, high byte first.
        static byte[] FwRevReply(out byte[] body, out ushort crc)
        {
            body = new byte[] { 0x00, 0x01, 0x85, (byte)SerialCom_TCP3500_1048S545G.eChannel.eFwRev, 0x03, 0x12 };
            byte[] covered = new byte[] { 0x00, 3 }.Concat(body).ToArray();
            byte[] swapped = new byte[covered.Length];
            for (int i = 0; i < covered.Length; i += 2) { swapped[i] = covered[i + 1]; swapped[i + 1] = covered[i]; }
            crc = Protocol_TCP3500_1048S545G.CRC16(swapped, swapped.Length);
            return new byte[] { 3 }.Concat(body).Concat(new[] { (byte)(crc >> 8), (byte)crc }).ToArray();
        }

        // The command byte is looked up in SerialCom's table (WPF timers), so feeding starts at the
        // length byte and the command code stays 0.
        static bool Feed(byte[] frame, out Protocol_TCP3500_1048S545G.RxMessage msg)
        {
            Protocol_TCP3500_1048S545G.eEvtMng = 1;
            msg = default;
            bool done = false;
            for (int i = 0; i < frame.Length; i++)
            {
                done = Protocol_TCP3500_1048S545G.RxedMessageFrame(frame[i], out msg);
                Assert.True(!done || i == frame.Length - 1);
            }
            return done;
        }

        [Fact]
        public void Protocol_ParsesChannelReplyAndChecksCrc()
        {
            // CRC-16/CCITT-FALSE check value.
            Assert.Equal(0x29B1, Protocol_TCP3500_1048S545G.CRC16("123456789"u8.ToArray(), 9));

            byte[] frame = FwRevReply(out byte[] body, out ushort crc);
            Assert.True(Feed(frame, out var msg));

            Assert.Equal(5, msg.bReceiverAddress);          // write bit masked off
            Assert.Equal(3, msg.bLength);
            Assert.Equal(body, msg.baRxMessageData);        // status, address, channel 0x15, value 0x0312
            Assert.Equal(0x15, msg.baRxMessageData[3]);     // the channel byte of CHNID_FW_REV
            Assert.Equal(crc, msg.uiCRC);
            Assert.Equal(0, Protocol_TCP3500_1048S545G.eEvtMng); // ready for the next frame
        }

        [Fact]
        public void Protocol_DropsFrameWithWrongCrc()
        {
            byte[] frame = FwRevReply(out _, out _);
            frame[^1] ^= 0xFF;

            Assert.False(Feed(frame, out _));
            Assert.Equal(0, Protocol_TCP3500_1048S545G.eEvtMng); // waits for a new command byte
        }

        [Fact]
        public void Protocol_DropsLengthOf128Words()
        {
            // 128 words are 256 bytes, more than the byte counter can count to.
            Protocol_TCP3500_1048S545G.eEvtMng = 1;
            Assert.False(Protocol_TCP3500_1048S545G.RxedMessageFrame(0x80, out _));
            Assert.Equal(0, Protocol_TCP3500_1048S545G.eEvtMng); // waits for a new command byte
        }

        [Fact]
        public void EepromFile_WritesAndReadsBackTable()
        {
            string path = TempFile("eeprom.csv");
            var w = new EepromFile_TCP3500_1048S545G { sFilePath = path };
            Assert.True(w.OpenFile(true));
            w.WriteHeader();
            foreach (var (addr, val) in new[] { ("0", (byte)0x41), ("1", (byte)200), ("2", (byte)7) })
            {
                // Same columns as Device_TCP3500_1048S545G.ExportEepromTable.
                w.saFileEepromLineValues[0].sVal = addr;
                w.saFileEepromLineValues[5].sVal = val.ToString("X");
                w.saFileEepromLineValues[6].sVal = val.ToString();
                w.WriteData();
            }
            w.CloseFile();
            Assert.Equal("EEPROM Table TCP3500_1048S545G", File.ReadLines(path).First());

            var r = new EepromFile_TCP3500_1048S545G { sFilePath = path };
            Assert.True(r.OpenFile(false));
            r.ReadData();
            r.CloseFile();

            Assert.Equal(3, r.uiDataCount);
            Assert.Equal(new[] { "0", "1", "2" }, r.saAddress.Take(3));
            Assert.Equal(new[] { "65", "200", "7" }, r.saValue.Take(3));
        }

        [Fact]
        public void LogFile_WritesHeaderAndRow()
        {
            string path = TempFile("log.csv");
            var log = new LogFile_TCP3500_1048S545G(path, "CSV");
            log.WriteHeader();
            Assert.True(log.OpenFile(true));
            // Device_TCP3500_1048S545G.UpdateReadValue fills column 8 with Vout in volts.
            log.saFileLogValues[8].sVal = "48.25";
            log.WriteData();
            log.CloseFile();

            string[] lines = File.ReadAllLines(path);
            Assert.Equal(DateTime.Today.ToShortDateString(), lines[0]);
            string[] names = lines[1].Split(';');
            string[] values = lines[2].Split(';');
            Assert.Equal(20, names.Length);                  // 19 columns, each ended by ';'
            Assert.Equal("Vout [V]", names[8]);
            Assert.Equal("48.25", values[8]);
            Assert.Equal("NA", values[9]);
            Assert.Matches(@":\d{3}$", values[0]);          // time ends with milliseconds
        }
    }
}
