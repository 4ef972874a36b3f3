/*
 * Checks rules that many device folders share by looping one assertion over a list of types, and
 * reaches members through reflection, dynamic or uninitialized objects when a constructor can't
 * run here. The hex test writes a temp file and expects every bootloader's OpenHexFile to refuse
 * it. The ring test fills each device's reply ring and then reads its head and tail. The EEPROM
 * tests round-trip empty and hand-written CSV tables through each CsvFile subclass, with a time
 * limit on every read. The last test drives each static protocol parser through a cut-off frame, a
 * reset and then a whole reply.
 */
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using GardeRex_Devices;
using Xunit;

namespace JalraRen.Tests
{
    // Rules that the device folders repeat, one test a rule over every built class that runs here.
    // The bootloaders' constructors start DispatcherTimers (WPF), so their hex read runs on an
    // instance made without the constructor; OpenHexFile itself touches no WPF type.
    public class DeviceRulesTests
    {
        [Fact]
        public void Browse_of_a_hex_file_with_a_bad_record_checksum_is_refused()
        {
            string path = Path.GetTempFileName();
            // The same temp file is shared by every bootloader in the loop and is deleted only
            // after all of them have refused it.
            File.WriteAllText(path, ":10000000000102030405060708090A0B0C0D0E0F00\n:00000001FF\n");
            Type[] bootloaders =
            {
                typeof(TestDev.Bootloader_TestDev), typeof(BPEU2510.Bootloader_BPEU2510), typeof(MELVIVEX.Bootloader_BPEU2509),
                typeof(TCP3500.Bootloader_TCP3500_Broadcast), typeof(TCP3500_1024G.Bootloader_TCP3500_1024G_Broadcast),
                typeof(TCP3500_1048G.Bootloader_TCP3500_1048G_Broadcast), typeof(TCP3500_1048S101G.Bootloader_TCP3500_1048S101G_Broadcast),
                typeof(TCP3500_1048S368G.Bootloader_TCP3500_1048S368G_Broadcast), typeof(TCP3500_1048S545G.Bootloader_TCP3500_1048S545G_Broadcast),
                typeof(TCP3500_H048G.Bootloader_TCP3500_H048G_Broadcast), typeof(TCP3500_H060G.Bootloader_TCP3500_H060G_Broadcast),
                typeof(GardeRex_Devices.TCP3500_24S590.Bootloader_TCP3500_24S590_Broadcast), typeof(TCP3500_24S590.Bootloader_TCP3500_24S590),
                typeof(TCP4000_H090.Bootloader_TCP4000_H090_Broadcast), typeof(TCP4000_H090.Bootloader_TCP4000_H090),
                typeof(TXP3500_1048G.Bootloader_TXP3500_1048G), typeof(TXP4000_1060G.Bootloader_TXP4000_1060G),
                typeof(TXP4000_1110G.Bootloader_TXP4000_1110G),
            };
            // Each type name is passed as the assertion message, so a failure names the bootloader
            // that accepted the file.
            foreach (Type t in bootloaders)
            {
                // GetUninitializedObject skips the constructor, so every field starts at its
                // default, and dynamic lets the same call reach OpenHexFile on types that share no
                // base type here.
                dynamic bootloader = RuntimeHelpers.GetUninitializedObject(t);
                string info;
                // OpenHexFile returns its status as a bool and a message through the out string;
                // the message is not checked.
                Assert.False((bool)bootloader.OpenHexFile(path, out info), t.Name);
            }
            File.Delete(path);
        }

        [Fact]
        public void Reply_event_ring_drops_the_event_that_would_fill_it()
        {
            // 20 replies before the device's timer drains them: the 20th is dropped instead of
            // moving head onto tail, which would make the 19 waiting events read as none.
            Type[] devices =
            {
                typeof(TCP3500_1048S368G.Device_TCP3500_1048S368G), typeof(PULSE_LOAD.Device_PULSE_LOAD), typeof(MELVIVEX.Device_BPEU2509),
                typeof(TXP4000_1060G.Device_TXP4000_1060G), typeof(TestDev.Device_TestDev),
            };
            foreach (Type t in devices)
            {
                // DEV_RX_BUF_SIZE is a static byte field, so GetValue gets null as the instance
                // and the result is unboxed as byte before it widens to int.
                int size = (byte)t.GetField("DEV_RX_BUF_SIZE").GetValue(null);
                object dev = RuntimeHelpers.GetUninitializedObject(t);
                // With no constructor run, the ring array is null, so the test creates it at the
                // declared size from the nested sRxMsgEvent type.
                t.GetField("saDeviceRxMsgEventsBuf").SetValue(dev, Array.CreateInstance(t.GetNestedType("sRxMsgEvent"), size));
                // With size N, the first N−1 adds move head from 0 to N−1. Moving head once more
                // would wrap it to 0, which equals tail, so the N-th add must be dropped.
                for (int i = 0; i < size; i++)
                    t.GetMethod("AddRxedEvent").Invoke(dev, new object[] { (byte)5, (byte)1, new byte[8] });
                // Head stays at size−1 and tail stays at 0 after all adds, which is only true if
                // the last event was refused.
                Assert.True(size - 1 == (byte)t.GetField("bDeviceRxMsgEventsBufHead").GetValue(dev), t.Name);
                Assert.True(0 == (byte)t.GetField("bDeviceRxMsgEventsBufTail").GetValue(dev), t.Name);
            }
        }

        // The EEPROM files of the device folders, each a CsvFile whose ReadData fills saAddress/saValue.
        private static readonly Type[] EepromFiles =
        {
            typeof(TestDev.EepromFile_TestDev), typeof(BPEU2510.EepromFile_BPEU2510), typeof(MELVIVEX.EepromFile_MELVIVEX),
            typeof(PULSE_LOAD.EepromFile_PULSE_LOAD), typeof(LORBEBEX_01.EepromFile_LORBEBEX_01), typeof(LBC.EepromFile_LBC),
            typeof(TXP3500_1048G.EepromFile_TXP3500_1048G), typeof(TXP4000_1060G.EepromFile_TXP4000_1060G),
            typeof(TXP4000_1110G.EepromFile_TXP4000_1110G), typeof(TCP3500.EepromFile_TCP3500),
            typeof(TCP3500_1024G.EepromFile_TCP3500_1024G), typeof(TCP3500_1048G.EepromFile_TCP3500_1048G),
            typeof(TCP3500_1048S101G.EepromFile_TCP3500_1048S101G), typeof(TCP3500_1048S368G.EepromFile_TCP3500_1048S368G),
            typeof(TCP3500_1048S545G.EepromFile_TCP3500_1048S545G), typeof(TCP3500_H048G.EepromFile_TCP3500_H048G),
            typeof(TCP3500_H060G.EepromFile_TCP3500_H060G), typeof(TCP4000_H090.EepromFile_TCP4000_H090),
            typeof(TLS_4_90.EepromFile_TLS_4_90), typeof(INV_08_12_24.EepromFile_INV_08_12_24),
            typeof(TLP7000_H048.EepromFile_TLP7000_H048), typeof(LORVOVEL_01.EepromFile_LORVOVEL_01),
            typeof(LORVOVEL.EepromFile_LORVOVEL), typeof(GardeRex_Devices.RC_Decade.EepromFile_RC_Decade),
        };

        [Fact]
        public void Import_of_an_exported_empty_eeprom_table_returns()
        {
            // Every EEPROM class reads back its own empty export, so its header and its reader
            // must agree on where the rows start.
            foreach (Type t in EepromFiles)
            {
                string path = ExportEmptyTable(t);
                // Activator.CreateInstance runs the parameterless constructor, unlike the
                // uninitialized objects used above.
                var r = (CsvFile)Activator.CreateInstance(t);
                r.sFilePath = path;
                r.OpenFile(false);
                // Wait(3000) returns false if ReadData hasn't finished within three seconds, so a
                // read that never ends on a header-only file fails the test instead of hanging it.
                Assert.True(Task.Run(() => r.ReadData()).Wait(3000), t.Name);
                r.CloseFile();
            }
            // The table import of the TLP7000_H048 and TCP3500_24S590 screens.
            string table = ExportEmptyTable(EepromFiles[0]);
            // The table import gets the empty export of the first listed class, a fresh collection
            // and a new EepromFile, and must also return within three seconds.
            Assert.True(Task.Run(() => EepromTable.ImportEepromTable(table, new ObservableCollection<EepromData>(), new EepromFile(), 256)).Wait(3000));
        }

        [Fact]
        public void Import_reads_a_row_split_over_lines_whole_and_ends_at_a_blank_last_line()
        {
            // Title, column names, row 0 over three lines of two separators each, row 1, blank line.
            string path = Path.GetTempFileName();
            // Row 0 is split over three lines with two separators each, six in all, which gives
            // the seven columns a..g. Address 0 is in the first column and value 10 in the last.
            // Row 1 is on one line with address 1 and value 20.
            File.WriteAllText(path, "EEPROM Table\na;b;c;d;e;f;g\n0;x;\nx;x;\nx;x;10\n1;y;y;y;y;y;20\n\n");
            // The base EepromFile is added to the list because it is read through a different
            // ReadData overload.
            foreach (Type t in EepromFiles.Append(typeof(EepromFile)))
            {
                // dynamic is used so that ReadData, uiDataCount, saAddress and saValue can be
                // reached on every class without a shared cast.
                dynamic r = Activator.CreateInstance(t);
                ((CsvFile)r).sFilePath = path;
                ((CsvFile)r).OpenFile(false);
                // EepromFile takes the ReadData(256) overload; every other class calls its own
                // ReadData with no arguments.
                Assert.True(Task.Run(() => { if (r is EepromFile e) e.ReadData(256); else r.ReadData(); }).Wait(3000), t.Name);
                ((CsvFile)r).CloseFile();
                // The values are joined into one string with the type name, so a failure shows the
                // class and all five values at once.
                Assert.Equal(t.Name + " 2 0 10 1 20", $"{t.Name} {r.uiDataCount} {r.saAddress[0]} {r.saValue[0]} {r.saAddress[1]} {r.saValue[1]}");
            }
        }

        // Export of an empty table: the class's own header and no row.
        private static string ExportEmptyTable(Type t)
        {
            // Each call makes a new temp file that is never deleted here; the caller reads it
            // afterwards.
            string path = Path.GetTempFileName();
            var w = (CsvFile)Activator.CreateInstance(t);
            w.sFilePath = path;
            w.OpenFile(true);
            // Only the header is written, so the file holds no data row.
            w.WriteHeader();
            w.CloseFile();
            return path;
        }

        [Fact]
        public void Reply_after_a_cut_off_frame_and_a_reset_is_parsed()
        {
            (byte code, Action reset, Func<byte, bool> feed)[] protocols =
            {
                (TestDev.Protocol_TestDev.saChannels[0].bChannel_code, TestDev.Protocol_TestDev.ResetRxedMessageFrame, b => TestDev.Protocol_TestDev.RxedMessageFrame(b, out _)),
                (TXP3500_1048G.Protocol_TXP3500_1048G.saChannels[0].bChannel_code, TXP3500_1048G.Protocol_TXP3500_1048G.ResetRxedMessageFrame, b => TXP3500_1048G.Protocol_TXP3500_1048G.RxedMessageFrame(b, out _)),
                (TXP4000_1060G.Protocol_TXP4000_1060G.saChannels[0].bChannel_code, TXP4000_1060G.Protocol_TXP4000_1060G.ResetRxedMessageFrame, b => TXP4000_1060G.Protocol_TXP4000_1060G.RxedMessageFrame(b, out _)),
                (TXP4000_1110G.Protocol_TXP4000_1110G.saChannels[0].bChannel_code, TXP4000_1110G.Protocol_TXP4000_1110G.ResetRxedMessageFrame, b => TXP4000_1110G.Protocol_TXP4000_1110G.RxedMessageFrame(b, out _)),
            };
            // The protocol parsers are static, so each one keeps its partial frame between calls
            // until it is reset.
            foreach (var (code, reset, feed) in protocols)
            {
                // Reply of unit 5 to the host: sync, length, host, unit, status, token, channel, control, data, checksum.
                byte[] reply = { 0xFF, 11, 0x80, 5, 0, 1, code, 0, 0x00, 0x44, 0 };
                // The checksum is the low byte of the sum of the first ten bytes, for example a
                // sum of 0x2C5 gives 0xC5.
                reply[10] = (byte)reply.Take(10).Sum(b => b);
                reset();
                // Only the first five bytes are fed, which leaves the parser inside a frame.
                foreach (byte b in reply.Take(5)) feed(b);
                // The reply time-out resets the frame before the next reply starts.
                reset();
                bool done = false;
                // done keeps only the result of the last byte, which is the checksum byte that
                // closes the frame.
                foreach (byte b in reply) done = feed(b);
                Assert.True(done);
            }
        }
    }
}
