/*
 * Exercises the program's own helpers. CsvFile writes a header and a row of read-back values. The
 * static COMport and COMport2 classes talk through a pseudo-terminal pair, and their receive ring
 * is forced to wrap by setting its private head and tail. The internal BinaryFile class is reached
 * through reflection to write and reread an Intel HEX image larger than 64 KiB. License must
 * refuse a licence file it cannot decrypt. The port classes are static, so each test sets PortName
 * first, and the tests that connect call disconnect in a finally block.
 */
using GardeRex_Devices;
using Xunit;
using ZennoTec;

namespace JalraRen.Tests
{
    /// <summary>The program's frame (JalraRen): its log file, its serial port and its licence refusal.</summary>
    public class JalraRenTests
    {
        [Fact]
        public void CsvFile_WritesAndReadsBackLog()
        {
            // CreateTempSubdirectory gives a fresh empty folder, so the log starts with no file.
            string path = Path.Combine(Directory.CreateTempSubdirectory("jalraren").FullName, "log.csv");
            var log = new CsvFile { sFilePath = path };
            var values = new[]
            {
                new ReadBackValue("Vout", 12.5, 0, true, true),
                new ReadBackValue("Iout", 3, 1, true, false),
                new ReadBackValue("Temp", 41, 2, false, true),
            };

            // Neither write call needs OpenFile first. The file is then opened with
            // OpenFile(false) and read through swCsvFileRead.
            log.WriteHeaderReadBackValues(values);
            log.WriteDataReadBackValues(values, "yyyy");

            Assert.True(log.OpenFile(false));
            // The expected lines hold only if the file uses the platform's line ending.
            string[] lines = log.swCsvFileRead.ReadToEnd().Split(Environment.NewLine);
            log.CloseFile();
            // A blank line sets the header apart; only values with bEnabledLog are written.
            Assert.Equal("", lines[0]);
            // The fifth constructor argument decides what is logged. Iout (true, false) is left
            // out and Temp (false, true) is kept, so the fourth argument does not control logging.
            // Every cell, including the last, ends in a semicolon.
            Assert.Equal("DateTime;Vout;Temp;", lines[1]);
            // The time cell uses the format passed to WriteDataReadBackValues, and 12.5 is
            // formatted in the current culture. The expected text is therefore built the same way
            // instead of being written out.
            Assert.Equal(DateTime.Now.ToString("yyyy") + ";" + 12.5.ToString() + ";41;", lines[2]);
        }

        [Fact]
        public void COMport_ConnectsWritesAndReceivesThroughPty()
        {
            using var pty = new PtyPair();
            COMport.PortName = pty.PortA;
            COMport.BaudRate = 9600;
            // COMport connects before the device end of the pair is opened.
            Assert.True(COMport.connect());
            try
            {
                using var device = new System.IO.Ports.SerialPort(pty.PortB, 9600);
                device.Open();

                Assert.True(COMport.Write(3, new byte[] { 0x05, 0x10, 0xAA }));
                Assert.Equal(new byte[] { 0x05, 0x10, 0xAA }, PtyPair.Read(device, 3));

                // InitFifo empties the receive ring, so only the two bytes written next are
                // counted.
                COMport.InitFifo();
                device.Write(new byte[] { 0x34, 0x12 }, 0, 2);
                var got = new List<byte>();
                // The loop polls up to 300 times, 10 ms apart, which is about three seconds, and
                // takes the bytes out of the ring one at a time.
                for (int i = 0; i < 300 && got.Count < 2; i++)
                {
                    if (COMport.GetFifoByte(out byte b)) got.Add(b); else Thread.Sleep(10);
                }
                Assert.Equal(new byte[] { 0x34, 0x12 }, got.ToArray());
            }
            finally
            {
                COMport.disconnect();
            }
            Assert.False(COMport.Connected);
        }

        [Fact]
        public void COMport_ConnectFailsForMissingPort()
        {
            COMport.PortName = "/nonexistent/ttyJalraRen";
            // Nothing exists at this path, so connect fails, and Write must then return false.
            Assert.False(COMport.connect());
            Assert.False(COMport.Write(1, new byte[] { 0x01 }));
        }

        [Fact]
        public void FifoWords_AreReadAcrossTheRingWrap()
        {
            // Both ports keep a ring whose head and tail wrap at slot 254.
            RingWrap(typeof(COMport), p => COMport.PortName = p, COMport.connect, COMport.disconnect,
                () => COMport.GetFifoByte(out byte b) ? new[] { b } : null,
                () => COMport.GetFifoWord(out byte l, out byte m) ? new[] { l, m } : null);
            RingWrap(typeof(COMport2), p => COMport2.PortName = p, COMport2.connect, COMport2.disconnect,
                () => COMport2.GetFifoByte(out byte b) ? new[] { b } : null,
                () => COMport2.GetFifoWord(out byte l, out byte m) ? new[] { l, m } : null);
        }

        /// <summary>
        /// Runs the same wrap check on either port class. It gets the class type for reflection and
        /// the class members as delegates. The result of disconnect is ignored.
        /// </summary>
        private static void RingWrap(Type port, Action<string> setPortName, Func<bool> connect, Func<bool> disconnect, Func<byte[]> getByte, Func<byte[]> getWord)
        {
            using var pty = new PtyPair();
            setPortName(pty.PortA);
            Assert.True(connect());
            try
            {
                using var device = new System.IO.Ports.SerialPort(pty.PortB, 9600);
                device.Open();
                var flags = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static;
                // The reply's first byte lands in slot 253: read as the low byte of a word, then
                // as a single byte followed by a word.
                foreach (bool byteFirst in new[] { false, true })
                {
                    // Head and tail are private static bytes. Setting both to 253 through
                    // reflection leaves no old bytes to read, and the reply starts at slot 253.
                    port.GetField("bRxFifoHead", flags).SetValue(null, (byte)253);
                    port.GetField("bRxFifoTail", flags).SetValue(null, (byte)253);
                    device.Write(new byte[] { 1, 2, 3, 4, 5 }, 0, 5);
                    // With the word read first, the reads return 1,2, then 3,4, then byte 5. With
                    // the byte read first, they return 1, then 2,3, then 4,5.
                    var reads = byteFirst ? new[] { getByte, getWord, getWord } : new[] { getWord, getWord, getByte };
                    // GetFifoWord hands out the earlier byte as l, and the delegate packs l before
                    // m. The concatenated reads therefore equal the bytes in arrival order.
                    Assert.Equal(new byte[] { 1, 2, 3, 4, 5 }, reads.SelectMany(Poll).ToArray());
                }
            }
            finally
            {
                disconnect();
            }
        }

        /// <summary>
        /// Each read gets about three seconds. On timeout Poll yields an empty array, so a missing
        /// byte fails the comparison instead of hanging the test.
        /// </summary>
        private static byte[] Poll(Func<byte[]> read)
        {
            for (int i = 0; i < 300; i++)
            {
                byte[] got = read();
                if (got != null) return got;
                Thread.Sleep(10);
            }
            return new byte[0];
        }

        // JalraRen.BinaryFile is internal to the program, so it is reached by reflection.
        private static Func<string, object[], object> BinaryFile()
        {
            Type t = typeof(COMport).Assembly.GetType("JalraRen.BinaryFile");
            // The true argument lets Activator use a non-public constructor.
            object f = Activator.CreateInstance(t, true);
            t.GetProperty("StartAddress").SetValue(f, 0ul);
            // Every call goes to the same instance, so StartAddress 0 holds for all of them.
            // Methods are looked up by name alone on each call.
            return (name, args) => t.GetMethod(name).Invoke(f, args);
        }

        [Fact]
        public void BinaryFile_ByteImageOf1MiBIsWrittenAndReadBack()
        {
            string path = Path.Combine(Directory.CreateTempSubdirectory("jalraren").FullName, "image.hex");
            var call = BinaryFile();
            // 1 MiB and one byte: more than 65535 lines, past 64 KiB, and a last line of one byte.
            byte[] image = Enumerable.Range(0, 0x100001).Select(i => (byte)(i % 251)).ToArray();
            Assert.True((bool)call("CreateBinaryFile", new object[] { path, image, false }));
            string[] lines = File.ReadAllLines(path);
            // This is an Intel HEX extended linear address record that selects upper address
            // 0x0001. Its checksum is 0x100 minus 02+00+00+04+00+01, which is 0x100-7 = 0xF9.
            Assert.Contains(":020000040001F9", lines);

            // Reflection writes the method's out values back into this array, so the image and the
            // flag are read from slots 1 and 2 after the call.
            object[] read = { path, null, null };
            Assert.True((bool)call("ReadBinaryFile", read));
            Assert.False((bool)read[2]);
            Assert.Equal(image, (byte[])read[1]);
            // Byte addresses: the bytes at address 0x10010 are those at offset 0x10010.
            Assert.Equal(image.Skip(0x10010).Take(4), (byte[])call("GetBytes", new object[] { read[1], 0x10010u, (ushort)4, false }));

            // Read as text, every line is kept and the file is released.
            object[] text = { path, null };
            // Reading as text returns one byte array per line, in slot 1 of the argument array.
            Assert.True((bool)call("ReadBinaryFileAsText", text));
            Assert.Equal(lines.Length, ((byte[][])text[1]).Length);
            // Opening with FileShare.None throws if any handle on the file is still open, so this
            // line passes only after ReadBinaryFileAsText has released the file.
            File.Open(path, FileMode.Open, FileAccess.ReadWrite, FileShare.None).Dispose();
        }

        [Fact]
        public void License_FileThatDoesNotDecryptIsRefused()
        {
            // The path License reads (Windows separators kept, as in the program).
            string path = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\Obbetix\\JalraRen\\License\\newlicense.lic";
            // On Windows this creates the License folder. Elsewhere the backslashes are ordinary
            // file-name characters, so the directory is LocalApplicationData itself and the file
            // lands there.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            // The file holds plain, unencrypted XML that names a device and a master licence.
            File.WriteAllText(path, "<scUtility><device><DeviceName>TCP3500_1048G</DeviceName></device></scUtility><masterLicence>true</masterLicence>");
            try
            {
                // EncDec.dll cannot be had, so nothing decrypts: no licensed device, no master licence.
                License.GetDevListLicensed();
                Assert.Empty(License.DevListLicensed);
                Assert.False(License.isMasterLicense);
                Assert.Equal("none", License.user);
                // LicenseFileExist reports false even though the file was just written.
                Assert.False(License.LicenseFileExist());
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}
