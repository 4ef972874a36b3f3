/*
 * Owns one static serial port and a 256-byte receive ring. DataReceivedHandler runs on the port's
 * event thread and appends every pending byte to the ring, while GetFifoByte and GetFifoWord drain
 * it on the calling thread. LockBuff is raised during the append, so readers report no data
 * instead of reading indices that are being updated. WriteAndRead clears the driver buffers and
 * the ring, sends a frame, then polls the ring one byte at a time, repeating the whole exchange up
 * to three times. connect must succeed before either send method transmits anything.
 */
using System;
using System.IO.Ports;
using System.Threading;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Xml.Serialization;

namespace JalraRen;

public static class COMport2
{
    /// <summary>
    /// bComActivity is cleared whenever a read finds the ring empty.
    /// </summary>
    public static SerialComBinding ComBinding = new();
    private static readonly SerialPort COMport = new();

    /// <summary>
    /// Null until it is set. connect passes it to the port, so a null or unknown name ends in the
    /// catch with Connected false.
    /// </summary>
    private static string? _portName;

    public static string? PortName
    {
        get => _portName;
        set => _portName = value;
    }

    private static int _baudRate = 9600;

    public static int BaudRate
    {
        get => _baudRate;
        set => _baudRate = value;
    }

    private static bool _connected = false;

    public static bool Connected => _connected;

    private static bool _messagerexeived = false;
    private static bool _ignoreRxFail = false;

    public static bool IgnoreRxFail
    {
        get => _ignoreRxFail;
        set => _ignoreRxFail = value;
    }

    public static string[] sPortNames = SerialPort.GetPortNames();

    public static string[] GetPortNames
    {
        get
        {
            sPortNames = SerialPort.GetPortNames();
            return sPortNames;
        }
    }
    
    /// <summary>
    /// These rates are choices to offer; BaudRate accepts any value without checking it against
    /// this list.
    /// </summary>
    private static int[] iPortBaudRates = new int[]
        { 2400, 4800, 9600, 14400, 19200, 38400, 57600, 115200, 187500, 460800, 476190, 500000, 921600 };

    public static int[] GetSupportedBaudRates
    {
        get => iPortBaudRates;
    }

    public static bool MessageReceived
    {
        get => _messagerexeived;
        set => _messagerexeived = value;
    }


    public static byte[] RxBuffer = new byte[30];

    /// <summary>
    /// Returns true only when Open succeeded. disconnect runs first, so the settings are applied to
    /// a closed port.
    /// </summary>
    public static bool connect()
    {
        disconnect();

        try
        {
            COMport.PortName = _portName;
            COMport.BaudRate = _baudRate;
            COMport.DataBits = 8;
            COMport.StopBits = StopBits.One;
            COMport.Parity = Parity.None;
            COMport.Handshake = Handshake.None;
            COMport.ReadBufferSize = 512;
            COMport.WriteTimeout = 10;
            // ReadTimeout also sets how long WriteAndRead waits for each reply byte, 10 ms here.
            COMport.ReadTimeout = 10;
            COMport.Open();
            _connected = true;
            COMport.DataReceived += DataReceivedHandler;
        }
        catch
        {
            if (COMport.IsOpen)
                COMport.Close();

            _connected = false;
        }

        return _connected;
    }

    public static bool disconnect()
    {
        try
        {
            if (COMport.IsOpen)
                COMport.Close();

            _connected = false;
            COMport.Dispose();
        }
        catch
        {
        }

        return true;
    }

    /// <summary>
    /// Both indices wrap at Length - 2, so only slots 0 to 253 hold data. Head equal to tail means
    /// empty.
    /// </summary>
    private static byte[] bRxFifo = new byte[256];
    private static byte bRxFifoHead = 0;
    private static byte bRxFifoTail = 0;

    private static bool _lockBuff = false;

    public static bool LockBuff
    {
        get => _lockBuff;
        set => _lockBuff = value;
    }

    /// <summary>
    /// Drops unread bytes by moving the tail to the head. WriteAndRead calls it so that stale bytes
    /// cannot appear at the start of a reply.
    /// </summary>
    public static void InitFifo()
    {
        bRxFifoTail = bRxFifoHead;
    }

    private static void DataReceivedHandler(object sender, SerialDataReceivedEventArgs e)
    {
        int length = COMport.BytesToRead;
        LockBuff = true;
        if (COMport.IsOpen)
        {
            for (int i = 0; i < length; i++)
            {
                PutFifoByte((byte) COMport.ReadByte());
            }
        }

        LockBuff = false;
    }

    private static void PutFifoByte(byte rxbyte)
    {
        bRxFifo[bRxFifoHead] = rxbyte;
        bRxFifoHead += 1;
        if (bRxFifoHead == (bRxFifo.Length - 2))
        {
            bRxFifoHead = 0;
        }
    }

    /// <summary>
    /// The tail is not wrapped after the increment. A tail of 254 is reset to 0 at the start of the
    /// next call, before it is compared with the head. Example: reading slot 253 leaves the tail at
    /// 254, and the next call moves it to 0.
    /// </summary>
    public static bool GetFifoByte(out byte rxbyte)
    {
        if (!_lockBuff)
        {
            if (bRxFifoTail == (bRxFifo.Length - 2))
            {
                bRxFifoTail = 0;
            }

            rxbyte = bRxFifo[bRxFifoTail];;
            if (bRxFifoTail != bRxFifoHead)
            {
                bRxFifoTail += 1;
                return true;
            }
            else
            {
                ComBinding.bComActivity = false;
            }
        }

        rxbyte = 0x00;
        return false;
    }

    /// <summary>
    /// Needs at least two stored bytes and returns them low byte first; a single byte is left in
    /// the ring and false is returned. Example: head 3 and tail 250 give (3 - 250 + 254) % 254 = 7
    /// stored bytes.
    /// </summary>
    public static bool GetFifoWord(out byte rxbyte_LSB, out byte rxbyte_MSB)
    {
        if (!_lockBuff)
        {
            if (bRxFifoTail == (bRxFifo.Length - 2))
            {
                bRxFifoTail = 0;
            }

            if (bRxFifoTail != bRxFifoHead)
            {
                if ((bRxFifoHead - bRxFifoTail + (bRxFifo.Length - 2)) % (bRxFifo.Length - 2) >= 2)
                {
                    rxbyte_LSB = bRxFifo[bRxFifoTail];
                    bRxFifoTail += 1;
                    if (bRxFifoTail == (bRxFifo.Length - 2))
                    {
                        bRxFifoTail = 0;
                    }

                    rxbyte_MSB = bRxFifo[bRxFifoTail];
                    bRxFifoTail += 1;

                    if (bRxFifoTail == (bRxFifo.Length - 2))
                    {
                        bRxFifoTail = 0;
                    }
                    return true;
                }
            }
            else
            {
                ComBinding.bComActivity = false;
            }
        }

        rxbyte_LSB = 0x00;
        rxbyte_MSB = 0x00;
        return false;
    }

    /// <summary>
    /// Each attempt waits up to ReadTimeout for every reply byte. Example: rx_length 4 with the 10
    /// ms timeout allows about 40 ms per attempt and about 120 ms over all three. Returns false
    /// when the port is closed, when the write throws, or when no attempt receives every byte.
    /// </summary>
    public static bool WriteAndRead(int tx_length, byte[] txData, int rx_length, ref byte[] rxData)
    {
        if (COMport.IsOpen)
            try
            {
                int i;
                for (i = 0; i < 3; i++)
                {
                    COMport.DiscardOutBuffer();
                    COMport.DiscardInBuffer();
                    InitFifo();
                    MessageReceived = false;

                    try
                    {
                        COMport.Write(txData, 0, tx_length);
                    }
                    catch
                    {
                        MessageBox.Show("COM port error", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                        COMport.Close();
                        return false;
                    }


                    try
                    {
                        byte rxData_temp;
                        bool complete = true;
                        // complete becomes false at the first byte that does not arrive in time.
                        // That ends this attempt and starts the next one.
                        for (int j = 0; j < rx_length && complete; j++)
                        {
                            long deadline = Environment.TickCount64 + COMport.ReadTimeout;
                            while (!(complete = GetFifoByte(out rxData_temp)) && Environment.TickCount64 < deadline)
                                Thread.Sleep(1);
                            // After a timeout this stores 0, the value GetFifoByte returns when it
                            // has no data.
                            rxData[j] = rxData_temp;
                        }
                        if (complete)
                            return true;
                    }
                    catch
                    {
                    }
                }
            }
            catch
            {
            }

        return false;
    }

    /// <summary>
    /// Returns true only when the write did not throw. A closed port also shows an error box.
    /// </summary>
    public static bool Write(int tx_length, byte[] txData)
    {
        if (COMport.IsOpen)
        {
            try
            {
                COMport.DiscardOutBuffer();
                COMport.Write(txData, 0, tx_length);
            }
            catch
            {
                return false;
            }

            return true;
        }
        
        MessageBox.Show("COM port error", "error", MessageBoxButton.OK, MessageBoxImage.Hand);
        return false;
    }
}
