/*
 * Tests the TCP3500_1048S101G protocol, EEPROM table and log file without the WPF-bound serial
 * code. The protocol test builds a reply by hand, computes its CRC16 over byte-swapped words as
 * the parser checks it, and feeds it from the length byte with the static state set past the
 * command byte. The EEPROM tests go through WriteTable, which fills the same columns as the device
 * export. The log test checks the date line, the column layout and the time format.
 */
using JalraRen.TCP3500_1048S101G;
using Xunit;

namespace JalraRen.Tests
{
    // Device TCP3500_1048S101G: reply frame and CRC, EEPROM table file, log file.
    // Frames are built by SerialCom_TCP3500_1048S101G, whose static DispatcherTimers need WPF: not runnable here.
    public class Device_TCP3500_1048S101GTests
    {
        /// <summary>
        /// Each call creates a fresh temp subdirectory, so tests that all use the name "eeprom.csv"
        /// never share a file.
        /// </summary>
        static string TempFile(string name) =>
            Path.Combine(Directory.CreateTempSubdirectory("s101g").FullName, name);

        [Fact]
        public void Protocol_ParsesChannelReplyAndChecksCrc()
        {
            // CRC-16/CCITT-FALSE check value.
            Assert.Equal(0x29B1, Protocol_TCP3500_1048S101G.CRC16("123456789"u8.ToArray(), 9));

            // The command byte is looked up in SerialCom's table (WPF timers), so feeding starts at the
            // length byte and the command code stays 0. Reply: 3 words = status, address | write bit,
            // channel 0x15 (firmware revision), value 0x0312.
            byte[] body = { 0x00, 0x01, 0x85, 0x15, 0x03, 0x12 };
            // The CRC covers a zero command byte, the word count 3 and the six body bytes, eight
            // bytes in all.
            byte[] covered = new byte[] { 0x00, 3 }.Concat(body).ToArray();
            byte[] swapped = new byte[covered.Length];
            // Each byte pair is swapped before the CRC is taken, e.g. {0x00, 3} becomes {3, 0x00};
            // the CRC is computed over these swapped bytes.
            for (int i = 0; i < covered.Length; i += 2) { swapped[i] = covered[i + 1]; swapped[i + 1] = covered[i]; }
            ushort crc = Protocol_TCP3500_1048S101G.CRC16(swapped, swapped.Length);
            // What is fed is the word count, the body, and the CRC high byte first; the command
            // byte is not fed.
            byte[] frame = new byte[] { 3 }.Concat(body).Concat(new[] { (byte)(crc >> 8), (byte)crc }).ToArray();

            // The static state is set by hand so the first byte fed is taken as the length.
            Protocol_TCP3500_1048S101G.eEvtMng = 1;
            Protocol_TCP3500_1048S101G.RxMessage msg = default;
            for (int i = 0; i < frame.Length; i++)
                Assert.Equal(i == frame.Length - 1, Protocol_TCP3500_1048S101G.RxedMessageFrame(frame[i], out msg));

            Assert.Equal(5, msg.bReceiverAddress);          // write bit masked off
            // bLength is the count of 16-bit words, 3 here for six body bytes.
            Assert.Equal(3, msg.bLength);
            // The stored data is only the body, without the length or the CRC.
            Assert.Equal(body, msg.baRxMessageData);
            Assert.Equal(crc, msg.uiCRC);
            // After a finished frame the parser puts its static state back to 0 by itself.
            Assert.Equal(0, Protocol_TCP3500_1048S101G.eEvtMng); // ready for the next frame
        }

        /// <summary>
        /// Writes a title and header, then one row per tuple with the address in column 0, hex in
        /// column 5 and decimal in column 6.
        /// </summary>
        static void WriteTable(string path, params (string addr, byte val)[] rows)
        {
            var f = new EepromFile_TCP3500_1048S101G { sFilePath = path };
            Assert.True(f.OpenFile(true));
            f.WriteHeader();
            foreach (var (addr, val) in rows)
            {
                // Same columns as Device_TCP3500_1048S101G.ExportEepromTable.
                f.saFileEepromLineValues[0].sVal = addr;
                f.saFileEepromLineValues[5].sVal = val.ToString("X");
                f.saFileEepromLineValues[6].sVal = val.ToString();
                f.WriteData();
            }
            f.CloseFile();
        }

        [Fact]
        public void EepromFile_WritesAndReadsBackTable()
        {
            string path = TempFile("eeprom.csv");
            WriteTable(path, ("0", 0x41), ("1", 200), ("2", 7));

            var f = new EepromFile_TCP3500_1048S101G { sFilePath = path };
            Assert.True(f.OpenFile(false));
            f.ReadData();
            f.CloseFile();

            Assert.Equal(3, f.uiDataCount);
            Assert.Equal(new[] { "0", "1", "2" }, f.saAddress.Take(3));
            // 0x41 comes back as "65": the reader returns the decimal column.
            Assert.Equal(new[] { "65", "200", "7" }, f.saValue.Take(3));
        }

        [Fact]
        public void EepromFile_TableNotStartingAtZeroStopsAfterFirstRow()
        {
            string path = TempFile("eeprom.csv");
            WriteTable(path, ("5", 1), ("6", 2));

            var f = new EepromFile_TCP3500_1048S101G { sFilePath = path };
            Assert.True(f.OpenFile(false));
            f.ReadData();
            f.CloseFile();

            // The table starts at 5, so only the first row is read.
            Assert.Equal(1, f.uiDataCount);
        }

        [Fact]
        public void LogFile_WritesHeaderAndRow()
        {
            string path = TempFile("log.csv");
            var log = new LogFile_TCP3500_1048S101G(path, ".csv");
            log.WriteHeader();
            Assert.True(log.OpenFile(true));
            log.saFileLogValues[(int)LogFile_TCP3500_1048S101G.eFileLogValueIdx.eVout].sVal = "48.5";
            log.WriteData();
            log.CloseFile();

            string[] lines = File.ReadAllLines(path);
            // The first log line is today's date in the short date format of the current culture.
            Assert.Equal(DateTime.Today.ToShortDateString(), lines[0]);
            string[] names = lines[1].Split(';');
            string[] values = lines[2].Split(';');
            Assert.Equal(20, names.Length);                  // 19 columns, each ended by ';'
            Assert.Equal("Vout [V]", names[8]);
            // Cell 8 of the names line and of the value line belong to the same column, so values
            // line up with their names.
            Assert.Equal("48.5", values[8]);
            Assert.Equal("NA", values[9]);
            // The time cell must end in a colon and three digits.
            Assert.Matches(@":\d{3}$", values[0]);          // time ends with milliseconds
        }
    }
}
