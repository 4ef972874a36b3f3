using System.Runtime.CompilerServices;
using JalraRen.TCP3500_1048S368G;
using Xunit;

namespace JalraRen.Tests
{
    // Device TCP3500_1048S368G: reply frame and CRC, hex file read of the upload, EEPROM table file, log file.
    // Frames are built by SerialCom_TCP3500_1048S368G, whose static DispatcherTimers need WPF: not runnable here.
    public class Device_TCP3500_1048S368GTests
    {
        static string TempFile(string name) =>
            Path.Combine(Directory.CreateTempSubdirectory("s368g").FullName, name);

        // Reply after the command byte: length 3 (words), status 0x0001, address 5 | write bit,
        // channel 0x01 (Vout), value 48500 mV; then the CRC over the byte-swapped words of
        // command (0 here), length and data, high byte first.
        static byte[] ChannelReply(out byte[] body, out ushort crc)
        {
            body = new byte[] { 0x00, 0x01, 0x85, 0x01, 0xBD, 0x74 };
            byte[] covered = new byte[] { 0x00, 3 }.Concat(body).ToArray();
            byte[] swapped = new byte[covered.Length];
            for (int i = 0; i < covered.Length; i += 2) { swapped[i] = covered[i + 1]; swapped[i + 1] = covered[i]; }
            crc = Protocol_TCP3500_1048S368G.CRC16(swapped, swapped.Length);
            return new byte[] { 3 }.Concat(body).Concat(new[] { (byte)(crc >> 8), (byte)crc }).ToArray();
        }

        [Fact]
        public void Protocol_ParsesChannelReplyAndChecksCrc()
        {
            // CRC-16/CCITT-FALSE check value.
            Assert.Equal(0x29B1, Protocol_TCP3500_1048S368G.CRC16("123456789"u8.ToArray(), 9));

            byte[] frame = ChannelReply(out byte[] body, out ushort crc);
            // The command byte is looked up in SerialCom's table (WPF timers), so feeding starts at
            // the length byte and the command code stays 0. The byte counter is only reset by a
            // command byte, so one frame per test run.
            Protocol_TCP3500_1048S368G.eEvtMng = 1;
            Protocol_TCP3500_1048S368G.RxMessage msg = default;
            for (int i = 0; i < frame.Length; i++)
                Assert.Equal(i == frame.Length - 1, Protocol_TCP3500_1048S368G.RxedMessageFrame(frame[i], out msg));

            Assert.Equal(5, msg.bReceiverAddress);          // write bit masked off
            Assert.Equal(3, msg.bLength);
            Assert.Equal(body, msg.baRxMessageData);        // status, address, channel 0x01, 0xBD74 = 48500
            Assert.Equal(crc, msg.uiCRC);
            Assert.Equal(0, Protocol_TCP3500_1048S368G.eEvtMng); // ready for the next frame
        }

        [Fact]
        public void Protocol_DropsFrameLongerThanByteCounter()
        {
            // A length of 128 words is 256 data bytes, past what the byte counter can count: the
            // frame is dropped and the parser waits for the next command byte instead of eating
            // every later byte as data.
            Protocol_TCP3500_1048S368G.eEvtMng = 1;
            Assert.False(Protocol_TCP3500_1048S368G.RxedMessageFrame(128, out _));
            Assert.Equal(0, Protocol_TCP3500_1048S368G.eEvtMng);
        }

        [Fact]
        public void EepromFile_WritesAndReadsBackTable()
        {
            string path = TempFile("eeprom.csv");
            var w = new EepromFile_TCP3500_1048S368G { sFilePath = path };
            Assert.True(w.OpenFile(true));
            w.WriteHeader();
            foreach (var (addr, val) in new[] { ("0", (byte)0x41), ("1", (byte)200), ("2", (byte)7) })
            {
                // Same columns as Device_TCP3500_1048S368G.ExportEepromTable.
                w.saFileEepromLineValues[0].sVal = addr;
                w.saFileEepromLineValues[5].sVal = val.ToString("X");
                w.saFileEepromLineValues[6].sVal = val.ToString();
                w.WriteData();
            }
            w.CloseFile();
            Assert.Equal("EEPROM Table TCP3500_1048S368G", File.ReadLines(path).First());

            var r = new EepromFile_TCP3500_1048S368G { sFilePath = path };
            Assert.True(r.OpenFile(false));
            r.ReadData();
            r.CloseFile();

            Assert.Equal(3, r.uiDataCount);
            Assert.Equal(new[] { "0", "1", "2" }, r.saAddress.Take(3));
            Assert.Equal(new[] { "65", "200", "7" }, r.saValue.Take(3));
        }

        [Fact]
        public void Browse_OpenHexFile_GivesImageAndAppInfo()
        {
            // Browse calls OpenHexFile on a new broadcast bootloader; its constructor starts WPF
            // DispatcherTimers that OpenHexFile does not use, so the object is made without it.
            string path = TempFile("app.hex");
            File.WriteAllLines(path, new[] {
                ":02000004003FBB",                              // upper address 0x003F
                ":105FEE00000200070001202415030000000000003D",  // info block at 0x3F5FEE: rev 2.7.1, date bytes 20 24 15 03
                ":105FF600AAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAFB",  // 8 addresses on: word-addressed image
                ":00000001FF" });
            var bld = (Bootloader_TCP3500_1048S368G_Broadcast)RuntimeHelpers.GetUninitializedObject(typeof(Bootloader_TCP3500_1048S368G_Broadcast));

            Assert.True(bld.OpenHexFile(path, out string info));
            Assert.Equal(new byte[] { 0, 2, 0, 7, 0, 1, 0x20, 0x24, 0x15, 3, 0, 0, 0, 0, 0, 0 }.Concat(Enumerable.Repeat((byte)0xAA, 16)), bld.baHexFileAsBinary);
            Assert.Equal(new byte[] { 2, 7, 1 }, new[] { bld.bFWrevMajor, bld.bFWrevMinor, bld.bFWrevBuild });
            Assert.Contains("Firmware Revision : 2.7", info);
            Assert.Contains("Firmware Date      : 3.15.2024", info);
            Assert.Equal(4, bld.baHexFileAsString.Length);  // one upload packet per line
        }

        [Fact]
        public void LogFile_WritesHeaderAndRow()
        {
            string path = TempFile("log.csv");
            var log = new LogFile_TCP3500_1048S368G(path, ".csv");
            log.WriteHeader();
            Assert.True(log.OpenFile(true));
            log.saFileLogValues[(int)LogFile_TCP3500_1048S368G.eFileLogValueIdx.eVout].sVal = "48.5";
            log.WriteData();
            log.CloseFile();

            string[] lines = File.ReadAllLines(path);
            Assert.Equal(DateTime.Today.ToShortDateString(), lines[0]);
            string[] names = lines[1].Split(';');
            string[] values = lines[2].Split(';');
            Assert.Equal(20, names.Length);                  // 19 columns, each ended by ';'
            Assert.Equal("Vout [V]", names[8]);
            Assert.Equal("48.5", values[8]);
            Assert.Equal("NA", values[9]);
            Assert.Matches(@":\d{3}$", values[0]);          // time ends with milliseconds
        }
    }
}
