using System.Diagnostics;

// The parts keep protocol and port state in statics: test classes run one after another.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace JalraRen.Tests
{
    /// <summary>Two linked pseudo-terminals (socat) standing in for a serial device on the bus.</summary>
    public sealed class PtyPair : IDisposable
    {
        readonly Process socat;
        public readonly string PortA, PortB;

        public PtyPair()
        {
            string dir = Directory.CreateTempSubdirectory("pty").FullName;
            PortA = Path.Combine(dir, "ttyA");
            PortB = Path.Combine(dir, "ttyB");
            socat = Process.Start(new ProcessStartInfo("socat",
                $"pty,raw,echo=0,link={PortA} pty,raw,echo=0,link={PortB}") { RedirectStandardError = true });
            for (int i = 0; i < 50 && !(File.Exists(PortA) && File.Exists(PortB)); i++) Thread.Sleep(100);
        }

        public static byte[] Read(System.IO.Ports.SerialPort port, int count)
        {
            var got = new List<byte>();
            var until = DateTime.Now.AddSeconds(3);
            while (got.Count < count && DateTime.Now < until)
            {
                if (port.BytesToRead > 0) got.Add((byte)port.ReadByte()); else Thread.Sleep(10);
            }
            return got.ToArray();
        }

        public void Dispose()
        {
            if (!socat.HasExited) socat.Kill();
        }
    }
}
