/*
 * Checks a TCP3500_24S590 Vout request and its reply byte by byte, then round-trips an EEPROM
 * table through CSV and writes a log header and row. The protocol test builds the request with
 * CreateCompleteTxMessage. It then hand-builds the unit's answer with an additive checksum and
 * feeds it into one parser, calling the static ResetRxedMessageFrame first. The EEPROM and log
 * tests each write into a fresh temporary subdirectory, so runs don't see each other's files.
 */
using System.Collections.ObjectModel;
using GardeRex_Devices;
using GardeRex_Devices.StaticMethods;
using GardeRex_Devices.TCP3500_24S590;
using JalraRen.TCP3500_24S590;
using Xunit;

namespace JalraRen.Tests
{
    // TCP3500_24S590: the Vout request/reply the Monitor job exchanges (Protocol_TCP3500_24S590), the slot the
    // screen shows it in, the EEPROM table export/import (JalraRen.EepromTable) and the CSV log Device.EnableLog writes.
    // Device_TCP3500_24S590 and its screen hold DispatcherTimers/WPF controls, so they can't run without the WPF runtime.
    public class Device_TCP3500_24S590Tests
    {
        [Fact]
        public void Vout_request_is_framed_and_the_reply_parses_into_the_monitor_slot()
        {
            // The channel code comes from the protocol's table; the expected frame below pins it
            // to 0x81 at byte 6.
            byte code = Protocol_TCP3500_24S590.saChannels[(int)Protocol_TCP3500_24S590.eChannelID.CHNID_VOUT].bChannel_code;
            byte[] tx = Protocol_TCP3500_24S590.CreateCompleteTxMessage(5, new byte[] { code, 0 }, Protocol_TCP3500_24S590.RESPONSE_REQUEST);
            // Layout: start 0xFF, length 9 counting every byte including the checksum, unit 5,
            // host 0x80, byte 4 set to 1 with RESPONSE_REQUEST passed, token 1, channel, then the
            // single data byte.
            Assert.Equal(new byte[] { 0xFF, 9, 5, 0x80, 1, 1, 0x81, 0 }, tx.Take(8).ToArray());
            // The checksum is the low byte of the plain sum: 0xFF+9+5+0x80+1+1+0x81+0 = 528 =
            // 0x210, so tx[8] is 0x10.
            Assert.Equal((byte)(tx.Take(8).Sum(b => b) & 0xFF), tx[8]);

            // Unit 5 answers the host (0x80): Vout 0x09C4 = 2500 x 0.01 V; last byte = low byte of the sum.
            byte[] rx = { 0xFF, 11, 0x80, 5, 0, 1, code, 0, 0x09, 0xC4, 0 };
            // Here the ten bytes sum to 734 = 0x2DE, so the last byte is 0xDE.
            rx[10] = (byte)(rx.Take(10).Sum(b => b) & 0xFF);
            var p = new Protocol_TCP3500_24S590();
            // Clears the static receive state so bytes left over from another test can't shift
            // this frame.
            Protocol_TCP3500_24S590.ResetRxedMessageFrame();
            bool done = false;
            GARDEREX_Library.Protocol.RxMessage msg = null;
            // done keeps only the result for the last byte, so it is true only if the final byte
            // completes the frame.
            foreach (byte b in rx) done = p.RxedMessageFrame(b, out msg);

            Assert.True(done);
            Assert.Equal(0x80, msg.bReceiverAddress);
            Assert.Equal(5, msg.bSenderAddress);
            // baRxMessageData holds the whole frame from the 0xFF start byte on, so the channel
            // sits at index 6 and the value bytes at 8 and 9.
            Assert.Equal(0x81, msg.baRxMessageData[(int)Protocol_TCP3500_24S590.eFrameData.PACKET_DATA_CHANNEL]);
            // ReadAsUInt16 joins 0x09 and 0xC4 high byte first into 2500 and scales it by the
            // channel's dRes to 25.0.
            Assert.Equal(25.0, RxDataConvert.ReadAsUInt16(msg.baRxMessageData[8], msg.baRxMessageData[9], Protocol_TCP3500_24S590.saChannels[(int)Protocol_TCP3500_24S590.eChannelID.CHNID_VOUT].dRes, 2));
            // The screen's Vout field reads the slot SerialComMessages fills for this channel.
            Assert.Equal("Vout", new BindingData_TCP3500_24S590().ReadBackValues[(int)BinString_TCP3500_24S590_ReadBack.Index_Value_Vout].sValueName);

            // A reply whose sum byte is off is not handed on.
            byte[] bad = (byte[])rx.Clone();
            bad[^1] ^= 0x01;
            // No reset precedes this frame: after delivering the good one, the same parser must
            // start cleanly on the next 0xFF.
            foreach (byte b in bad) done = p.RxedMessageFrame(b, out _);
            Assert.False(done);
        }

        [Fact]
        public void Eeprom_table_exported_to_csv_imports_back()
        {
            // A unique temporary subdirectory keeps this file apart from other runs.
            string path = Path.Combine(Directory.CreateTempSubdirectory("tcp24s590").FullName, "eeprom.csv");
            var table = new ObservableCollection<EepromData>();
            // Each row's address is the table's count before the Add, giving 0, 1, 2; sValAscii is
            // left unset.
            foreach (byte v in new byte[] { 0x12, 0x41, 0xFF })
                table.Add(new EepromData { sAddress = table.Count.ToString(), sValDec = v.ToString(), sValHex = v.ToString("X") });

            Assert.True(EepromTable.ExportEepromTable(path, table, new EepromFile(), "EEPROM Table TCP3500-24S590"));
            var back = new ObservableCollection<EepromData>();
            Assert.True(EepromTable.ImportEepromTable(path, back, new EepromFile(), 256));

            Assert.Equal(new[] { "0", "1", "2" }, back.Select(e => e.sAddress));
            Assert.Equal(new[] { "18", "65", "255" }, back.Select(e => e.sValDec));
            Assert.Equal(new[] { "12", "41", "FF" }, back.Select(e => e.sValHex));
            // sValAscii was never set before export, so import derives it: 0x41 becomes "A".
            Assert.Equal("A", back[1].sValAscii);
        }

        [Fact]
        public void Eeprom_import_replaces_a_value_that_is_no_byte_with_255()
        {
            string path = Path.Combine(Directory.CreateTempSubdirectory("tcp24s590").FullName, "eeprom.csv");
            // Title, column line, then rows with the address in the first cell and the decimal
            // value in the seventh; the hex cell is empty, so import has to derive it.
            File.WriteAllText(path, "EEPROM Table TCP3500-24S590\nByte Location;;;;;;\n0;;;;;;7\n1;;;;;;300\n");
            var back = new ObservableCollection<EepromData>();

            Assert.True(EepromTable.ImportEepromTable(path, back, new EepromFile(), 256));
            // 300 does not fit in a byte, so row 1 reads back as 255.
            Assert.Equal(new[] { "7", "255" }, back.Select(e => e.sValDec));
            Assert.Equal("FF", back[1].sValHex);
        }

        [Fact]
        public void Log_file_gets_the_device_columns_and_a_row()
        {
            string path = Path.Combine(Directory.CreateTempSubdirectory("tcp24s590").FullName, "log.csv");
            // Creates the empty file so ExistFile returns true before the header is written into
            // it.
            File.Create(path).Close();
            // Fresh read-back values: every one but Vout stays 0, which the row check at the end
            // relies on.
            var values = new BindingData_TCP3500_24S590().ReadBackValues;
            values[(int)Protocol_TCP3500_24S590.eReadbackValue.eVout].Value = 27.5;

            // as Device_TCP3500_24S590.EnableLog and LogDataToFile do
            var log = new LogFile_TCP3500_24S590(path, "CSV");
            Assert.True(log.ExistFile(path));
            log.WriteHeaderReadBackValues(values);
            // Vout 27.5 is written with format "G", and the expected row below builds the same
            // text by string concatenation, so both use the current culture's decimal separator.
            log.WriteDataReadBackValues(values, "G");

            string[] lines = File.ReadAllLines(path);
            // The file starts with an empty line before the column names.
            Assert.Equal("", lines[0]);
            // the firmware revision is not logged
            Assert.Equal("DateTime;Vin L12;Freq L12;Vout;Iout;Vint;Vref;Tamb;Tsec;Pout;PsuStatus_s;ErrorIndicator1_s;ErrorIndicator2_s;WarningIndicator_s;PsuControl_s;", lines[1]);
            // Cutting everything up to the first ';' drops the time cell, leaving Vin L12 0, Freq
            // L12 0, then Vout.
            Assert.StartsWith("0;0;" + 27.5 + ";", lines[2].Substring(lines[2].IndexOf(';') + 1));
        }
    }
}
