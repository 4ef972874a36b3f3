/*
 * Tests the TCP3500 frame CRC, one length guard of the static reply parser, and the EEPROM and log
 * CSV helpers. The CRC test appends the checksum high byte first and shows that a CRC over the
 * whole frame then comes out as zero. The parser test sets the state field directly to skip the
 * command-byte lookup. The file tests write to unique temp paths, read the files back and delete
 * them in a finally block.
 */
using JalraRen.TCP3500;
using Xunit;

namespace JalraRen.Tests
{
    // TCP3500: the frame CRC of Protocol_TCP3500 and the device's EEPROM/log CSV files.
    // The frame builder (SerialCom_TCP3500.CreateCompleteTxMessage) and the reply parser
    // (Protocol_TCP3500.RxedMessageFrame, which reads SerialCom_TCP3500.saCmds) need SerialCom_TCP3500's
    // static DispatcherTimers, and Device_TCP3500 holds DispatcherTimers: they can't run without the WPF runtime.
    public class Device_TCP3500Tests
    {
        [Fact]
        public void Frame_crc_is_ccitt_and_a_frame_with_its_crc_high_byte_first_checks_to_zero()
        {
            // Channel-value reply of device 5: code 0x84, 3 words, status 0, address, channel Vin L1 (5), value 230.
            byte[] f = { 0x84, 3, 0, 0, 5, 5, 0x00, 0xE6, 0, 0 };
            // The CRC covers every byte except its own two slots: the code and length bytes plus 3
            // words of data, 8 bytes in total.
            ushort crc = Protocol_TCP3500.CRC16(f, f.Length - 2);
            f[f.Length - 2] = (byte)(crc >> 8);
            f[f.Length - 1] = (byte)(crc & 0xFF);

            // The value 0x29B1 for the check string "123456789" fixes the exact CRC-16 variant:
            // polynomial, start value and bit order.
            Assert.Equal(0x29B1, Protocol_TCP3500.CRC16(System.Text.Encoding.ASCII.GetBytes("123456789"), 9));
            // With the CRC appended high byte first, the receiver can run the CRC over the whole
            // frame and test for zero instead of comparing two bytes.
            Assert.Equal(0, Protocol_TCP3500.CRC16(f, f.Length));
        }

        [Fact]
        public void Reply_length_of_128_words_or_more_is_dropped()
        {
            // Only the length state is fed: the command byte lookup reads SerialCom_TCP3500 (WPF timers).
            // 128 words are 256 bytes, more than the byte counter can count to.
            Protocol_TCP3500.eEvtMng = 1;
            // 0x80 is the length byte, meaning 128 words.
            Assert.False(Protocol_TCP3500.RxedMessageFrame(0x80, out _));
            Assert.Equal(0, Protocol_TCP3500.eEvtMng); // waits for a new command byte
        }

        [Fact]
        public void Eeprom_table_written_as_csv_reads_back_address_and_value()
        {
            string path = Path.Combine(Path.GetTempPath(), "eeprom_tcp3500_" + Guid.NewGuid() + ".csv");
            try
            {
                var wr = new EepromFile_TCP3500 { sFilePath = path };
                Assert.True(wr.OpenFile(true));
                wr.WriteHeader();
                byte[] vals = { 0x30, 0x00, 0xAA };
                for (int i = 0; i < vals.Length; i++)
                {
                    // the columns Device_TCP3500.ExportEepromTable fills
                    wr.saFileEepromLineValues[(int)EepromFile_TCP3500.eFileEepromValueIdx.eByteLoc].sVal = i.ToString();
                    wr.saFileEepromLineValues[(int)EepromFile_TCP3500.eFileEepromValueIdx.eContentHex].sVal = vals[i].ToString("X");
                    wr.saFileEepromLineValues[(int)EepromFile_TCP3500.eFileEepromValueIdx.eContentDec].sVal = vals[i].ToString();
                    wr.WriteData();
                }
                wr.CloseFile();

                var rd = new EepromFile_TCP3500 { sFilePath = path };
                Assert.True(rd.OpenFile(false));
                rd.ReadData();
                rd.CloseFile();

                Assert.Equal(3, rd.uiDataCount);
                Assert.Equal(new[] { "0", "1", "2" }, rd.saAddress.Take(3));
                // Values read back as decimal text: 0x30 becomes "48" and 0xAA becomes "170".
                Assert.Equal(new[] { "48", "0", "170" }, rd.saValue.Take(3));
            }
            finally { File.Delete(path); }
        }

        [Fact]
        public void Eeprom_table_whose_first_address_is_not_zero_is_not_read_on()
        {
            string path = Path.Combine(Path.GetTempPath(), "eeprom_tcp3500_" + Guid.NewGuid() + ".csv");
            try
            {
                // A hand-written file with a title line, a column-name line and rows at addresses
                // 5 and 6. The address is the first cell and the decimal value the last; lines end
                // in "\n" only.
                File.WriteAllText(path, "EEPROM Table\nhead;;;;;;\n5;;;;;1;1\n6;;;;;2;2\n");
                var rd = new EepromFile_TCP3500 { sFilePath = path };
                Assert.True(rd.OpenFile(false));
                rd.ReadData();
                rd.CloseFile();

                // The first row is still stored, but reading stops there because its address is
                // not 0.
                Assert.Equal(1, rd.uiDataCount);
                // Slots of saAddress past the last stored row stay null, so the array is longer
                // than the row count.
                Assert.Null(rd.saAddress[1]);
            }
            finally { File.Delete(path); }
        }

        [Fact]
        public void Log_file_gets_date_header_and_a_row_of_readings()
        {
            string path = Path.Combine(Path.GetTempPath(), "log_tcp3500_" + Guid.NewGuid() + ".csv");
            try
            {
                var log = new LogFile_TCP3500(path, "CSV");
                // The header is written before the file is opened, as in the other log tests.
                log.WriteHeader();
                Assert.True(log.OpenFile(true));
                log.saFileLogValues[(int)LogFile_TCP3500.eFileLogValueIdx.eVout].sVal = "48.25";
                log.WriteData();
                log.CloseFile();

                string[] lines = File.ReadAllLines(path);
                // The three lines are the date line, the column names and the data row.
                Assert.Equal(3, lines.Length);
                Assert.StartsWith("Time;VinL12 [Vac];", lines[1]);
                string[] cells = lines[2].Split(';');
                Assert.Equal("48.25", cells[(int)LogFile_TCP3500.eFileLogValueIdx.eVout]);
                Assert.Equal("NA", cells[(int)LogFile_TCP3500.eFileLogValueIdx.eIout]);
                Assert.Equal(log.saFileLogValues.Length + 1, cells.Length);
            }
            finally { File.Delete(path); }
        }
    }
}
