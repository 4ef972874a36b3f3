/*
 * Tests the TestDev reply parser, its CRC8 and CRC16, and the device's EEPROM and log CSV files,
 * using only static protocol members and the file classes. VintReply builds a checksummed Vint
 * reply, and Feed pushes it one byte at a time through the static parser. The parser keeps its
 * state between calls, so each parsing test resets it first. The parse test follows the channel
 * code back to its table entry, its property id and its unit. Both CRCs are checked against fixed
 * results for the same check string.
 */
using System.Text;
using JalraRen.TestDev;
using Xunit;

namespace JalraRen.Tests
{
    // TestDev: the reply parser and checksums of Protocol_TestDev and the device's EEPROM/log CSV files.
    // The frame builder (SerialCom_TestDev.CreateCompleteTxMessage) and Device_TestDev hold
    // DispatcherTimers in their static/instance init, so they can't run without the WPF runtime.
    public class Device_TestDevTests
    {
        // Reply of device 5 to the host (0x80): channel Vint, status 0, value 12000 (0x2EE0); last byte = low byte of the sum.
        private static byte[] VintReply()
        {
            // Gets the Vint code from the table slot for CHNID_VINT; the test below expects it to
            // be 0x8B.
            byte code = Protocol_TestDev.saChannels[(int)Protocol_TestDev.eChannelID.CHNID_VINT].bChannel_code;
            // Value bytes 0x2E, 0xE0 read big-endian as 46 * 256 + 224 = 12000.
            byte[] f = { 0xFF, 11, 0x80, 5, 0, 1, code, 0, 0x2E, 0xE0, 0 };
            int sum = 0;
            for (int i = 0; i < f.Length - 1; i++) sum += f[i];
            f[f.Length - 1] = (byte)(sum & 0xFF);
            return f;
        }

        /// <summary>
        /// Only the result for the last byte is returned, along with the message from that call.
        /// </summary>
        private static bool Feed(byte[] frame, out Protocol_TestDev.RxMessage msg)
        {
            bool done = false;
            msg = default;
            foreach (byte b in frame)
                done = Protocol_TestDev.RxedMessageFrame(b, out msg);
            return done;
        }

        [Fact]
        public void Reply_frame_is_parsed_and_its_channel_code_leads_to_the_readback_property()
        {
            byte[] frame = VintReply();
            Protocol_TestDev.ResetRxedMessageFrame();

            Assert.True(Feed(frame, out var msg));
            Assert.Equal(0x80, msg.bReceiverAddress);
            Assert.Equal(5, msg.bSenderAddress);
            Assert.Equal(frame, msg.baRxMessageData);
            byte code = msg.baRxMessageData[(int)Protocol_TestDev.eFrameData.PACKET_DATA_CHANNEL];
            Assert.Equal(0x8B, code);
            Assert.Equal(12000, (msg.baRxMessageData[8] << 8) + msg.baRxMessageData[9]);

            // the lookup Device_TestDev.ExecuteRxedMessages does: channel code -> bChannel_id -> ePropIds case and unit
            var ch = Protocol_TestDev.saChannels.First(c => c.bChannel_code == code);
            // The code must lead to the entry whose id is ePropId_Vint.
            Assert.Equal((byte)Protocol_TestDev.ePropIds.ePropId_Vint, ch.bChannel_id);
            // The table is indexed here by the property id, so that slot must be the Vint entry.
            // Its unit is expected to be 100.
            Assert.Equal(100, Protocol_TestDev.saChannels[(byte)Protocol_TestDev.ePropIds.ePropId_Vint].uiUnit);
        }

        [Fact]
        public void Frame_with_wrong_checksum_is_dropped_and_the_next_frame_parses()
        {
            byte[] bad = VintReply();
            bad[bad.Length - 1]++;
            Protocol_TestDev.ResetRxedMessageFrame();

            Assert.False(Feed(bad, out _));
            // Fed without a reset, so the parser must take the next valid frame right after the
            // dropped one.
            Assert.True(Feed(VintReply(), out var msg));
            Assert.Equal(5, msg.bSenderAddress);
        }

        [Fact]
        public void Reply_without_data_bytes_is_reported_and_the_next_frame_parses()
        {
            // The hard-coded checksum fits only if PACKET_LENGTH_NODATA is 7: 255+7+128+5+0+1 =
            // 396, whose low byte is 0x8C.
            byte[] noData = { 0xFF, Protocol_TestDev.PACKET_LENGTH_NODATA, 0x80, 5, 0, 1, 0x8C };   // sum 0x18C
            Protocol_TestDev.ResetRxedMessageFrame();

            Assert.True(Feed(noData, out var msg));
            Assert.Equal(noData, msg.baRxMessageData);
            // After the no-data frame, the parser must be ready for a full frame without a reset.
            Assert.True(Feed(VintReply(), out _));
        }

        [Fact]
        public void Crc8_and_crc16_of_the_check_string()
        {
            byte[] data = Encoding.ASCII.GetBytes("123456789");
            Assert.Equal(0xFB, Protocol_TestDev.CRC8(data, data.Length));
            // 0x29B1 is the standard CRC-16/CCITT-FALSE check value for "123456789".
            Assert.Equal(0x29B1, Protocol_TestDev.CRC16(data, data.Length));
        }

        [Fact]
        public void Eeprom_table_written_as_csv_reads_back_address_and_value()
        {
            string path = Path.Combine(Path.GetTempPath(), "eeprom_testdev_" + Guid.NewGuid() + ".csv");
            try
            {
                var wr = new EepromFile_TestDev { sFilePath = path };
                Assert.True(wr.OpenFile(true));
                wr.WriteHeader();
                byte[] vals = { 0x12, 0xFF, 7 };
                for (int i = 0; i < vals.Length; i++)
                {
                    // The cells are set through the enum names rather than raw column numbers, one
                    // row per byte.
                    wr.saFileEepromLineValues[(int)EepromFile_TestDev.eFileEepromValueIdx.eByteLoc].sVal = i.ToString();
                    wr.saFileEepromLineValues[(int)EepromFile_TestDev.eFileEepromValueIdx.eContentHex].sVal = vals[i].ToString("X");
                    wr.saFileEepromLineValues[(int)EepromFile_TestDev.eFileEepromValueIdx.eContentDec].sVal = vals[i].ToString();
                    wr.WriteData();
                }
                wr.CloseFile();

                var rd = new EepromFile_TestDev { sFilePath = path };
                Assert.True(rd.OpenFile(false));
                rd.ReadData();
                rd.CloseFile();

                Assert.Equal(3, rd.uiDataCount);
                Assert.Equal(new[] { "0", "1", "2" }, rd.saAddress.Take(3));
                // The reader returns the decimal column: 0x12 comes back as "18", not "12".
                Assert.Equal(new[] { "18", "255", "7" }, rd.saValue.Take(3));
            }
            finally { File.Delete(path); }
        }

        [Fact]
        public void Log_file_gets_header_and_a_row_of_readings()
        {
            string path = Path.Combine(Path.GetTempPath(), "log_testdev_" + Guid.NewGuid() + ".csv");
            try
            {
                var log = new LogFile_TestDev(path, "CSV");
                log.WriteHeader();
                Assert.True(log.OpenFile(true));
                log.saFileLogValues[(int)LogFile_TestDev.eFileLogValueIdx.eVint].sVal = "12000";
                log.WriteData();
                log.CloseFile();

                string[] lines = File.ReadAllLines(path);
                Assert.Equal(3, lines.Length);
                Assert.StartsWith("Time;VinL12 [Vac];", lines[1]);
                string[] cells = lines[2].Split(';');
                // eVint doubles as the cell index, so the column order must match
                // eFileLogValueIdx.
                Assert.Equal("12000", cells[(int)LogFile_TestDev.eFileLogValueIdx.eVint]);
                // Cell 1 follows the time cell and was never set, so it reads "NA".
                Assert.Equal("NA", cells[1]);
                // Each value is followed by ';', so the split yields one more cell than there are
                // values.
                Assert.Equal(log.saFileLogValues.Length + 1, cells.Length);
            }
            finally { File.Delete(path); }
        }
    }
}
