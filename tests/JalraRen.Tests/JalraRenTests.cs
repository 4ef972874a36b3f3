using GardeRex_Devices;
using Xunit;
using ZennoTec;

namespace JalraRen.Tests
{
    /// <summary>The program's frame (007_JalraRen): its log file, its serial port and its licence refusal.</summary>
    public class JalraRenTests
    {
        [Fact]
        public void CsvFile_WritesAndReadsBackLog()
        {
            string path = Path.Combine(Directory.CreateTempSubdirectory("jalraren").FullName, "log.csv");
            var log = new CsvFile { sFilePath = path };
            var values = new[]
            {
                new ReadBackValue("Vout", 12.5, 0, true, true),
                new ReadBackValue("Iout", 3, 1, true, false),
                new ReadBackValue("Temp", 41, 2, false, true),
            };

            log.WriteHeaderReadBackValues(values);
            log.WriteDataReadBackValues(values, "yyyy");

            Assert.True(log.OpenFile(false));
            string[] lines = log.swCsvFileRead.ReadToEnd().Split(Environment.NewLine);
            log.CloseFile();
            // A blank line sets the header apart; only values with bEnabledLog are written.
            Assert.Equal("", lines[0]);
            Assert.Equal("DateTime;Vout;Temp;", lines[1]);
            Assert.Equal(DateTime.Now.ToString("yyyy") + ";" + 12.5.ToString() + ";41;", lines[2]);
        }

        [Fact]
        public void COMport_ConnectsWritesAndReceivesThroughPty()
        {
            using var pty = new PtyPair();
            COMport.PortName = pty.PortA;
            COMport.BaudRate = 9600;
            Assert.True(COMport.connect());
            try
            {
                using var device = new System.IO.Ports.SerialPort(pty.PortB, 9600);
                device.Open();

                Assert.True(COMport.Write(3, new byte[] { 0x05, 0x10, 0xAA }));
                Assert.Equal(new byte[] { 0x05, 0x10, 0xAA }, PtyPair.Read(device, 3));

                COMport.InitFifo();
                device.Write(new byte[] { 0x34, 0x12 }, 0, 2);
                var got = new List<byte>();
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
            Assert.False(COMport.connect());
            Assert.False(COMport.Write(1, new byte[] { 0x01 }));
        }

        [Fact]
        public void License_FileThatDoesNotDecryptIsRefused()
        {
            // The path License reads (Windows separators kept, as in the program).
            string path = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\Obbetix\\JalraRen\\License\\newlicense.lic";
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, "<scUtility><device><DeviceName>TCP3500_1048G</DeviceName></device></scUtility><masterLicence>true</masterLicence>");
            try
            {
                // EncDec.dll cannot be had, so nothing decrypts: no licensed device, no master licence.
                License.GetDevListLicensed();
                Assert.Empty(License.DevListLicensed);
                Assert.False(License.isMasterLicense);
                Assert.Equal("none", License.user);
                Assert.False(License.LicenseFileExist());
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}
