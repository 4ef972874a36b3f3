/*
 * Keeps one static serial port and one receive ring buffer for the whole process. connect sets up
 * the port with 8 data bits, no parity and one stop bit, and subscribes DataReceivedHandler. That
 * handler runs on the port's event thread and copies every pending byte into the ring, while
 * GetFifoByte and GetFifoWord take bytes out on the caller's thread. LockBuff is raised while the
 * handler writes, and both readers report no data rather than read during that time. Write sends a
 * frame; WriteAndRead sends one, then copies rx_length bytes out of the ring, trying up to three
 * times.
 */
using System.Windows;
using System.IO.Ports;
using System.Windows.Threading;

namespace JalraRen
{
    public static class COMport2
    {
        /// <summary>
        /// Its bComActivity flag is cleared whenever a read finds the ring empty.
        /// </summary>
        public static SerialComBinding ComBinding = new SerialComBinding();
        private static SerialPort comPort = new SerialPort();
        private static int _baudRate = 9600;
        private static bool _connected = false;
        private static bool _messagerexeived = false;
        private static bool _ignoreRxFail = false;

        /// <summary>
        /// Null until it is set. connect passes it to the port, so a null or unknown name makes
        /// opening fail and connect return false.
        /// </summary>
        private static string _portName;
        public static string PortName
        {
            get
            {
                return _portName;
            }
            set
            {
                _portName = value;
            }
        }

        public static int BaudRate
        {
            get
            {
                return _baudRate;
            }

            set
            {
                _baudRate = value;
            }
        }

        public static bool Connected
        {
            get
            {
                return _connected;
            }
        }

        public static bool IgnoreRxFail
        {
            get
            {
                return _ignoreRxFail;
            }

            set
            {
                _ignoreRxFail = value;
            }
        }

        /// <summary>
        /// Filled once when the class is first used; reading GetPortNames refreshes it from the
        /// system each time.
        /// </summary>
        public static string[] sPortNames = SerialPort.GetPortNames();
        /// <summary>
        /// These rates are only offered as choices; the BaudRate setter accepts any value without
        /// checking it against this list.
        /// </summary>
        private static int[] iPortBaudRates = { 2400, 4800, 9600, 14400, 19200, 38400, 57600, 115200, 512000, 970000 };

        public static string[] GetPortNames
        {
            get
            {
                sPortNames = SerialPort.GetPortNames();
                return sPortNames;
            }
        }

        public static int[] GetSupportedBaudRates
        {
            get
            {
                return iPortBaudRates;
            }
        }

        public static byte[] RxBuffer = new byte[30];

        /// <summary>
        /// Only slots 0 to 253 are used, because both indices wrap when they reach Length - 2,
        /// which is 254. Head equal to tail means the ring is empty.
        /// </summary>
        private static byte[] bRxFifo = new byte[256];
        private static byte bRxFifoHead = 0;
        private static byte bRxFifoTail = 0;
        static public bool MessageReceived
        {
            get
            {
                return _messagerexeived;
            }

            set
            {
                _messagerexeived = value;
            }
        }
        private static bool _lockBuff = false;
        public static bool LockBuff
        {
            get
            {
                return _lockBuff; ;
            }

            set
            {
                _lockBuff = value;
            }
        }

        
        /// <summary>
        /// Returns true only if the port opened. disconnect runs first. Any exception while
        /// configuring or opening closes the port if it got that far and leaves Connected false.
        /// </summary>
        public static bool connect()
        {
            COMport2.disconnect();

            try
            {
                comPort.PortName = _portName;
                comPort.BaudRate = _baudRate;
                comPort.DataBits = 8;
                comPort.StopBits = StopBits.One;
                comPort.Parity = Parity.None;
                comPort.Handshake = Handshake.None;
                comPort.ReadBufferSize = 512;
                // With 10 ms timeouts, a write that cannot finish throws quickly, and Write and
                // WriteAndRead catch that exception.
                comPort.WriteTimeout = 10;
                comPort.ReadTimeout = 10;
                comPort.Open();
                _connected = true;

                comPort.DataReceived += new System.IO.Ports.SerialDataReceivedEventHandler(DataReceivedHandler);                
            }
            catch
            {
                if (comPort.IsOpen)
                    comPort.Close();
                _connected = false;
            }
            return _connected;
        }

        /// <summary>
        /// Always returns true; any exception while closing or disposing is swallowed.
        /// </summary>
        public static bool disconnect()
        {
            try
            {
                if (comPort.IsOpen)
                    comPort.Close();

                _connected = false;
                comPort.Dispose();
            }
            catch
            {
                // Something has gone wrong.
            }
            return true;
        }

        /// <summary>
        /// Discards unread bytes by moving the tail up to the head. The stored bytes stay in place
        /// and are overwritten later.
        /// </summary>
        public static void InitFifo()
        {
            bRxFifoTail = bRxFifoHead;
        }

        /// <summary>
        /// BytesToRead is sampled once, so bytes that arrive during the loop are picked up by the
        /// next DataReceived event.
        /// </summary>
        private static void DataReceivedHandler(object sender, SerialDataReceivedEventArgs e)
        {
            int bytes = comPort.BytesToRead;
            LockBuff = true;
            if (comPort.IsOpen)
            {
                for (int i = 0; i < bytes; i++)
                {
                    PutFifoByte((byte)comPort.ReadByte());
                }
            }
            LockBuff = false;
        }

        /// <summary>
        /// Example: with the head at 253, the byte goes into slot 253 and the head becomes 254,
        /// which wraps to 0.
        /// </summary>
        private static void PutFifoByte(byte rxbyte)
        {
            bRxFifo[bRxFifoHead] = rxbyte;
            bRxFifoHead++;
            if (bRxFifoHead == bRxFifo.Length - 2)
            {
                bRxFifoHead = 0;
            }
        }

        /// <summary>
        /// On success, returns true with the byte at the tail and advances the tail. On an empty
        /// ring, or while LockBuff is set, returns false with 0. An empty ring also clears
        /// bComActivity.
        /// </summary>
        public static bool GetFifoByte(out byte rxbyte)
        {
            if (!LockBuff)
            {
                if (bRxFifoTail == bRxFifo.Length - 2)
                    bRxFifoTail = 0;
                rxbyte = bRxFifo[bRxFifoTail];
                if (bRxFifoTail != bRxFifoHead)
                {
                    bRxFifoTail++;
                    if (bRxFifoTail == bRxFifo.Length - 2)
                        bRxFifoTail = 0;
                    return true;
                }
                else
                {
                    ComBinding.bComActivity = false;
                }
            }
            rxbyte = 0;
            return false;
        }

        /// <summary>
        /// Takes two bytes, low byte first, only when at least two are stored; with just one byte
        /// it returns false and leaves that byte for later. Example: head 1 and tail 252 give (1 -
        /// 252 + 254) % 254 = 3, so slots 252 and 253 are read and the tail wraps to 0.
        /// </summary>
        public static bool GetFifoWord(out byte rxbyte_LSB, out byte rxbyte_MSB)
        {
            if (!LockBuff)
            {
                if (bRxFifoTail != (byte)bRxFifoHead)
                {
                    if ((bRxFifoHead - bRxFifoTail + (bRxFifo.Length - 2)) % (bRxFifo.Length - 2) >= 2)
                    {
                        rxbyte_LSB = bRxFifo[bRxFifoTail];
                        bRxFifoTail++;
                        if (bRxFifoTail == bRxFifo.Length - 2)
                            bRxFifoTail = 0;
                        rxbyte_MSB = bRxFifo[bRxFifoTail];
                        bRxFifoTail++;
                        if (bRxFifoTail == bRxFifo.Length - 2)
                            bRxFifoTail = 0;
                        return true;
                    }
                }
                else
                {
                    ComBinding.bComActivity = false;
                }
            }
            rxbyte_LSB = 0;
            rxbyte_MSB = 0;
            return false;
        }

        /// <summary>
        /// Each attempt discards the driver's input and output buffers, but not the ring. Returns
        /// true once the copy loop finishes, and GetFifoByte gives 0 for any byte not yet in the
        /// ring. rxData must hold rx_length bytes; an index error is caught and the attempt is
        /// repeated.
        /// </summary>
        public static bool WriteAndRead(int tx_length, byte[] txData, int rx_length, ref byte[] rxData)
        {
            if (comPort.IsOpen)
            {
                try
                {
                    for (int i = 0; i < 3; i++)//max try 3 times
                    {
                        comPort.DiscardOutBuffer();
                        comPort.DiscardInBuffer();
                        MessageReceived = false;

                        try
                        {
                            comPort.Write(txData, 0, tx_length);
                        }
                        catch
                        {
                            // A failed write ends the exchange at once: the port is closed and no
                            // further attempt is made.
                            MessageBox.Show("COM port error", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                            comPort.Close();
                            return false;
                        }

                        try
                        {
                            byte rxByte = 0;
                            for (int k = 0; k < rx_length; k++)// wait until received all data
                            {
                                COMport2.GetFifoByte(out rxByte);
                                rxData[k] = rxByte;
                            }
                            return true;
                        }
                        catch
                        {
                            continue;
                        }
                    }
                    return false;
                }
                catch
                {
                    return false;
                }

            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// The catch swallows write errors, so true means only that the port was open.
        /// </summary>
        public static bool Write(int tx_length, byte[] txData)
        {
            if (comPort.IsOpen)
            {
                try
                {
                    comPort.DiscardOutBuffer();
                    comPort.Write(txData, 0, tx_length);
                }
                catch
                {
                 
                }
                return true;
            }
            else
            {
                MessageBox.Show("COM port error", "error", MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
        }
    }



}
