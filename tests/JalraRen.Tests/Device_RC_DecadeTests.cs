/*
 * Checks what RC_Decade can do without WPF: the RS485 relay set/reset frame built by
 * SerialComMessages_RC_Decade, and the EEPROM and log CSV files. The frame test compares exact
 * bytes, the byte sum and the reply flag. The file tests write through the same index columns the
 * device uses, read or scan the result, and delete the temp file in finally.
 */
using GardeRex_Devices.RC_Decade;
using JalraRen.RC_Decade;
using Xunit;

namespace JalraRen.Tests
{
    // RC_Decade: the relay frame the device sends and its EEPROM/log CSV files (the reply parser of
    // Protocol_RC_Decade is run in GarnoRenTests).
    // Device_RC_Decade itself (OtherCalc, GeOhmsValue, the sequencer) holds DispatcherTimers and a
    // UserControl, so it can't run without the WPF runtime.
    public class Device_RC_DecadeTests
    {
        [Fact]
        public void Relay_set_frame_carries_both_relay_words_and_checksum()
        {
            // 0xD2FB / 0xDFFF are the relay words Device_RC_Decade.OtherCalc gives for 1234 Ohm.
            var tx = SerialComMessages_RC_Decade.RS485_F165_RelaySetReset(0x20, 0x00, 0xD2FB, 0xDFFF, true);
            byte[] f = tx.baTxMessage;

            Assert.True(tx.bWaitReply);
            // The 16 bytes are the start byte, a length byte equal to the total size, three header
            // bytes, ten payload bytes and the checksum.
            Assert.Equal(16, f.Length);
            Assert.Equal(new byte[] { 0xFF, 16 }, f.Take(2).ToArray());
            // The payload opens with 0xA5 twice, then each relay word low byte first with every
            // byte doubled: 0xD2FB becomes FB FB D2 D2 and 0xDFFF becomes FF FF DF DF.
            Assert.Equal(new byte[] { 0xA5, 0xA5, 0xFB, 0xFB, 0xD2, 0xD2, 0xFF, 0xFF, 0xDF, 0xDF }, f.Skip(5).Take(10).ToArray());
            // The checksum is the low byte of the sum of the 15 bytes before it.
            Assert.Equal((byte)(f.Take(15).Sum(b => b) & 0xFF), f[15]);
        }

        [Fact]
        public void Eeprom_csv_written_reads_back_addresses_and_values()
        {
            string path = Path.Combine(Path.GetTempPath(), "eeprom_rc_" + Guid.NewGuid() + ".csv");
            try
            {
                var w = new EepromFile_RC_Decade { sFilePath = path };
                Assert.True(w.OpenFile(true));
                w.WriteHeader();
                for (int a = 0; a < 3; a++)
                {
                    w.saFileEepromLineValues[(int)EepromFile_RC_Decade.eFileEepromValueIdx.eByteLoc].sVal = a.ToString();
                    // Rows get 5, 15 and 25 from 10 * a + 5, so the read-back order of values can
                    // be told apart.
                    w.saFileEepromLineValues[(int)EepromFile_RC_Decade.eFileEepromValueIdx.eContentDec].sVal = (10 * a + 5).ToString();
                    w.WriteData();
                }
                w.CloseFile();

                var r = new EepromFile_RC_Decade { sFilePath = path };
                Assert.True(r.OpenFile(false));
                r.ReadData();
                r.CloseFile();

                Assert.Equal(3, r.uiDataCount);
                Assert.Equal(new[] { "0", "1", "2" }, r.saAddress.Take(3));
                // saValue comes from the eContentDec column written above.
                Assert.Equal(new[] { "5", "15", "25" }, r.saValue.Take(3));
            }
            finally { File.Delete(path); }
        }

        [Fact]
        public void Log_file_has_header_and_a_row_with_the_set_value()
        {
            string path = Path.Combine(Path.GetTempPath(), "log_rc_" + Guid.NewGuid() + ".csv");
            try
            {
                // The extension is given as ".csv" here and as "CSV" in the other device tests;
                // both produce the expected file.
                var log = new LogFile_RC_Decade(path, ".csv");
                log.WriteHeader();
                log.OpenFile(true);
                log.saFileLogValues[(int)LogFile_RC_Decade.eFileLogValueIdx.eResistance].sVal = "1234";
                log.WriteData();
                log.CloseFile();

                string[] lines = File.ReadAllLines(path);
                Assert.Equal(3, lines.Length);
                // The header line is compared exactly, so adding, dropping or reordering a log
                // column fails here.
                Assert.Equal("Time;Resistance[Ohm];Vout[mV];", lines[1]);
                // The resistance cell holds 1234, the unset Vout cell NA, and the trailing ';'
                // ends the row.
                Assert.EndsWith(";1234;NA;", lines[2]);
            }
            finally { File.Delete(path); }
        }
    }
}
