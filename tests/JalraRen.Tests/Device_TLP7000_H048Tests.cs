/*
 * Checks the TLP7000_H048 settings write at byte level, the parse of the unit's reply, the control
 * word a device builds, an EEPROM table export and import, and a log header and row. Frames are
 * built with CreateCompleteTxMessage, and replies are fed byte by byte into a parser instance. The
 * control-word test creates the device with GetUninitializedObject, so no constructor runs, and
 * reads the private uiControlWord by reflection. File tests reserve a unique temp path and delete
 * the placeholder so the code under test creates the file itself. They delete the file again in
 * finally.
 */
using System.Collections.ObjectModel;
using System.Reflection;
using System.Runtime.CompilerServices;
using EepromData = GardeRex_Devices.EepromData;
using GardeRex_Devices;
using GardeRex_Devices.TLP7000_H048;
using JalraRen.TLP7000_H048;
using Xunit;

namespace JalraRen.Tests
{
    // TLP7000_H048: the settings-write frame (DeviceCommandsChannelIdx into Protocol_TLP7000_H048.saChannels)
    // and the unit's reply parsed by the protocol; the EEPROM table export/import (EepromTable/EepromFile, as
    // Device_TLP7000_H048.Export/ImportEepromTable call them) and the log file (LogFile_TLP7000_H048).
    // Device_TLP7000_H048 and SerialComMessages_TLP7000_H048 hold WPF types, so they can't run here; the control word
    // is built on a device made without its constructor.
    public class Device_TLP7000_H048Tests
    {
        [Fact]
        public void Settings_write_goes_to_the_psu_control_channel_and_its_reply_parses()
        {
            // Device_TLP7000_H048.WriteSettings -> TxMsg_WriteChnannelVal(eGlobSettings, {hi, lo}, 0): {code, WRITE, data}
            var ch = Protocol_TLP7000_H048.saChannels[(int)DeviceCommandsChannelIdx.eGlobSettings];
            // Index eGlobSettings resolves to channel code 150.
            Assert.Equal(150, ch.bChannel_code);
            // Data is channel, WRITE (0x80 in the frame), then the word high byte first; 4 data
            // bytes plus 6 header bytes and the checksum give length 11, and 0 as third argument
            // leaves byte 4 at 0.
            byte[] frame = Protocol_TLP7000_H048.CreateCompleteTxMessage(5, new byte[] { ch.bChannel_code, Protocol_TLP7000_H048.WRITE, 0x00, 0x14 }, 0);
            // start, length 11, address 5, host 0, no reply, token, channel, write, word 0x0014, sum 570 & 0xFF
            Assert.Equal(new byte[] { 0xFF, 11, 5, 0, 0, 1, 150, 0x80, 0x00, 0x14, 0x3A }, frame);

            // The unit answers from address 5 (byte 3) to the host (byte 2).
            byte[] reply = { 0xFF, 10, 0x00, 5, 0, 1, 150, 0x80, 0x00, 0 };
            // Bytes 0 to 8 sum to 549 = 0x225; the byte cast keeps 0x25.
            reply[9] = (byte)reply.Take(9).Sum(b => b);
            // A fresh parser instance; reply byte 2 is read as the receiver (host 0) and byte 3 as
            // the sender (5).
            var p = new Protocol_TLP7000_H048();
            GARDEREX_Library.Protocol.RxMessage rx = null;
            bool done = false;
            // done reflects the last byte only, so it is true only if the final byte closes the
            // frame.
            foreach (byte b in reply) done = p.RxedMessageFrame(b, out rx);
            Assert.True(done);
            Assert.Equal(0, rx.bReceiverAddress);
            Assert.Equal(5, rx.bSenderAddress);
            Assert.Equal(150, rx.baRxMessageData[(int)Protocol_TLP7000_H048.eFrameData.PACKET_DATA_CHANNEL]);
            // The delivered data is the full reply, start byte and checksum included.
            Assert.Equal(reply, rx.baRxMessageData);

            // A reply whose sum byte is off is not handed on.
            byte[] bad = (byte[])reply.Clone();
            bad[^1] ^= 0x01;
            // Fed right after a delivered frame with no reset, so the parser must begin again at
            // this 0xFF.
            foreach (byte b in bad) done = p.RxedMessageFrame(b, out rx);
            Assert.False(done);
        }

        [Fact]
        public void Control_word_holds_network_voltage_code_and_save_flag_of_this_write_only()
        {
            // No constructor runs, so no WPF members are built and all fields start at zero.
            var dev = (Device_TLP7000_H048)RuntimeHelpers.GetUninitializedObject(typeof(Device_TLP7000_H048));
            // uiControlWord is private, so reflection reads it after each call.
            FieldInfo word = typeof(Device_TLP7000_H048).GetField("uiControlWord", BindingFlags.NonPublic | BindingFlags.Instance);

            dev.uiEuUsNetwork = 1;
            dev.uiOutVoltage = 6;
            dev.CreateControlWord(1);
            // Both expected words fit network in bit 0, voltage code times 4 and the save flag in
            // bit 15: 1 + 6*4 + 0x8000 = 0x8019.
            Assert.Equal((ushort)0x8019, word.GetValue(dev));
            dev.uiEuUsNetwork = 0;
            dev.uiOutVoltage = 1;
            dev.CreateControlWord(0);
            // 1*4 = 0x0004; bit 0 and bit 15 from the first call are gone, so each call builds the
            // word anew.
            Assert.Equal((ushort)0x0004, word.GetValue(dev));
        }

        /// <summary>
        /// Hex is left empty, so import must derive it from the decimal value.
        /// </summary>
        static EepromData Row(int addr, string dec) => new EepromData { sAddress = addr.ToString(), sValDec = dec, sValHex = "" };

        [Fact]
        public void Eeprom_table_exports_and_imports_back()
        {
            // GetTempFileName creates a file; deleting it leaves a unique path that export creates
            // itself.
            string path = Path.GetTempFileName();
            File.Delete(path);
            try
            {
                var table = new ObservableCollection<EepromData> { Row(0, "65"), Row(1, "255"), Row(2, "7") };
                Assert.True(EepromTable.ExportEepromTable(path, table, new EepromFile(), "EEPROM Table"));

                var back = new ObservableCollection<EepromData>();
                Assert.True(EepromTable.ImportEepromTable(path, back, new EepromFile(), 256));
                Assert.Equal(new[] { "0", "1", "2" }, back.Select(r => r.sAddress));
                Assert.Equal(new[] { "65", "255", "7" }, back.Select(r => r.sValDec));
                // Hex is derived from decimal: 65 gives "41", 255 "FF", 7 "7".
                Assert.Equal(new[] { "41", "FF", "7" }, back.Select(r => r.sValHex));
                // 65 is 'A', so the ASCII column is filled as well.
                Assert.Equal("A", back[0].sValAscii);
            }
            finally { File.Delete(path); }
        }

        [Fact]
        public void Log_file_writes_header_and_row()
        {
            string path = Path.GetTempFileName();
            File.Delete(path);
            try
            {
                var log = new LogFile_TLP7000_H048(path, ".csv");
                // The header is written before any value is set and before OpenFile(true) opens
                // the file for rows.
                log.WriteHeader();
                log.saFileLogValues[(int)LogFile_TLP7000_H048.eFileLogValueIdx.eVout].sVal = "48.5";
                log.saFileLogValues[(int)LogFile_TLP7000_H048.eFileLogValueIdx.ePSUControlWord].sVal = "3";
                Assert.True(log.OpenFile(true));
                log.WriteData();
                log.CloseFile();

                string[] lines = File.ReadAllLines(path);
                // Three lines: one before the column names, the names, then the row.
                Assert.Equal(3, lines.Length);
                Assert.StartsWith("Time;Vout [V];Iout [A];Vin [V];", lines[1]);
                Assert.EndsWith("Fan Rpm1;Fan Rpm2;", lines[1]);
                string[] cells = lines[2].Split(';');
                Assert.Equal(16, cells.Length); // 15 columns, each followed by ';'
                Assert.Equal("48.5", cells[(int)LogFile_TLP7000_H048.eFileLogValueIdx.eVout]);
                Assert.Equal("3", cells[(int)LogFile_TLP7000_H048.eFileLogValueIdx.ePSUControlWord]);
                // The time cell is filled by the log itself rather than left as NA.
                Assert.NotEqual("NA", cells[0]);
            }
            finally { File.Delete(path); }
        }
    }
}
