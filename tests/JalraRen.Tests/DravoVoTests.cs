/*
 * Checks the static COM class over a linked pseudo-terminal pair. It connects to one end while a
 * SerialPort holds the other end, and it writes raw bytes that must arrive unchanged. After
 * disconnect it must connect and write again with the same PortName and BaudRate.
 */
using System.IO.Ports;
using GARDEREX_Library;
using Xunit;

namespace JalraRen.Tests
{
    public class DravoVoTests
    {
        [Fact]
        public void Com_ConnectsWritesAndReconnectsAfterDisconnect()
        {
            using var pty = new PtyPair();
            using var device = new SerialPort(pty.PortB, 115200);
            device.Open();

            COM.PortName = pty.PortA;
            COM.BaudRate = 115200;
            Assert.True(COM.connect());
            Assert.True(COM.WriteDirectToCom(3, new byte[] { 0xFF, 0x03, 0x10 }));
            Assert.Equal(new byte[] { 0xFF, 0x03, 0x10 }, PtyPair.Read(device, 3));

            COM.disconnect();
            Assert.False(COM.comPortIsOpen());
            Assert.True(COM.connect());
            Assert.True(COM.WriteDirectToCom(2, new byte[] { 0x01, 0x02 }));
            Assert.Equal(new byte[] { 0x01, 0x02 }, PtyPair.Read(device, 2));
            COM.disconnect();
        }
    }
}
