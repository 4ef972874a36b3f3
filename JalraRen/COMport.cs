/*
 * Wraps one static SerialPort for the whole app. connect configures the port, opens it and hooks
 * DataReceivedHandler. That handler drains every pending byte into a 256-byte ring buffer through
 * PutFifoByte. Callers take data back out with GetFifoByte or GetFifoWord, or use WriteAndRead,
 * which clears the ring, sends a request and polls GetFifoByte until the expected reply length has
 * arrived. While the handler fills the ring it raises the LockBuff flag, and both readers return
 * false while that flag is set. A reader that finds the ring empty clears ComBinding.bComActivity.
 */
using System.IO.Ports;
using System.Windows;

using JalraRen;

namespace JalraRen
{
    public static class COMport
    {
        /// <summary>
        /// Bound by the UI; GetFifoByte and GetFifoWord set bComActivity to false when they find
        /// the ring empty.
        /// </summary>
        public static SerialComBinding ComBinding = new SerialComBinding();
        /// <summary>
        /// The single port instance behind every member; disconnect disposes it, and connect then
        /// configures and opens that same instance again.
        /// </summary>
        private static SerialPort comPort = new SerialPort();
        private static int _baudRate = 9600;
        private static int _parity = (int)Parity.None;
        private static bool _connected = false;
        private static bool _messagerexeived = false;
        private static bool _ignoreRxFail = false;

        private static string _portName;

        public static string[] sPortNames = SerialPort.GetPortNames();

        /// <summary>
        /// Offered to the UI through GetSupportedBaudRates; connect uses whatever BaudRate holds
        /// and does not check it against this list.
        /// </summary>
        private static int[] iPortBaudRates = {2400, 4800, 9600, 14400, 19200, 38400, 57600, 115200, 187500, 460800,476190, 500000, 800000, 921600 };


        public static byte[] RxBuffer = new byte[30];

        /// <summary>
        /// Ring storage. Only indices 0 to 253 are used, because head and tail wrap to 0 on
        /// reaching Length - 2 (254). Head is where the next received byte goes, tail is the next
        /// byte to read, and tail == head means empty.
        /// </summary>
        private static byte[] bRxFifo = new byte[256];
        private static byte bRxFifoHead = 0;
        private static byte bRxFifoTail = 0;

        /// <summary>
        /// A plain flag, not a lock. DataReceivedHandler sets it for the length of one drain, and
        /// while it is true GetFifoByte and GetFifoWord return false without touching the ring.
        /// </summary>
        private static bool _lockBuff = false;
        public static byte BRxFifoHead
        {
            get { return bRxFifoHead; }
        }
        
        public static byte BRxFifoTail
        {
            get { return bRxFifoTail; }
        }

        public static string PortName
        {
            get { return _portName; }
            set { _portName = value; }
        }

        public static int BaudRate   
        {
            get { return _baudRate; }
            set { _baudRate = value; }
        }
        

        public static int ParitySet
        {
            get { return _parity; }
            set { _parity = value; }
        }


        public static bool Connected
        {
            get { return _connected; }
        }


        public static bool IgnoreRxFail
        {
            get { return _ignoreRxFail; }
            set { _ignoreRxFail = value; }
        }


        public static string[] GetPortNames
        {
            get
            {
                // Queries the system again on every read, so ports attached later show up; the
                // result also replaces the sPortNames field.
                sPortNames = SerialPort.GetPortNames();
                return sPortNames;
            }
        }



        public static int[] GetSupportedBaudRates
        {
            get { return iPortBaudRates; }
        }

        public static bool MessageReceived
        {
            get { return _messagerexeived; }
            set { _messagerexeived = value; }
        }

        public static bool LockBuff
        {
            get { return _lockBuff; }
            set { _lockBuff = value; }
        }

        //---------------------------------
        public static bool connect() 
        {
            // Closes and disposes any earlier session first, so the settings below are applied to
            // a closed port (changing PortName on an open SerialPort throws).
            disconnect();

            try
            {

                comPort.PortName = _portName;
                comPort.BaudRate = _baudRate;
                comPort.DataBits = 8;
                comPort.StopBits = StopBits.One;
                // Parity is always None here, whatever ParitySet holds; SetParity can change it on
                // the open port afterwards.
                comPort.Parity = Parity.None;
                comPort.Handshake = Handshake.None;
                comPort.ReadBufferSize = 512;
                comPort.WriteBufferSize = 512;
                // Timeouts are in milliseconds; WriteAndRead also uses ReadTimeout as its wait per
                // reply byte.
                comPort.WriteTimeout = 20;
                comPort.ReadTimeout = 10;

                comPort.Open();
                _connected = true;
                // The handler is attached only after Open succeeds, so a failed open leaves it
                // unattached.
                comPort.DataReceived += new SerialDataReceivedEventHandler(DataReceivedHandler);

            }
            catch
            {
                // Any exception while setting up or opening ends here: the port is closed if it
                // got open, and connect returns false.
                if(comPort.IsOpen) comPort.Close();
                _connected = false;
            }
            return _connected;
        }

        /// <summary>
        /// Sets the flag without touching the port; MainWindowBindingData.IsConnected uses it to
        /// bring Connected in line with the other connection flag.
        /// </summary>
        public static void SetFlagConnectedManually(bool value)
        {
            _connected = value;
        }

        //---------------------------------
        public static bool disconnect()
        {

            // Always returns true. Exceptions from Close or Dispose are swallowed, and _connected
            // is cleared only if Close does not throw.
            try
            {
                if (comPort.IsOpen) comPort.Close();
                _connected = false;
                comPort.Dispose();
            }
            catch
            {
            }
            return true;
        }

        //---------------------------------
        public static void InitFifo()
        {
            // Discards unread bytes by moving the read index up to the write index; the stored
            // bytes stay in place until they are overwritten.
            bRxFifoTail = bRxFifoHead;
        }

        private static void DataReceivedHandler(object sender, SerialDataReceivedEventArgs e)
        {
            // The count is taken once, so bytes that arrive during the loop are not read in this
            // call.
            int bytesInComPort = comPort.BytesToRead;
            LockBuff = true;

            if (comPort.IsOpen)
            {
                for (int i = 0; i < bytesInComPort; i++)
                {
                    PutFifoByte((byte)comPort.ReadByte());
                }
            }
            LockBuff = false;
        }

        private static void PutFifoByte(byte rxbyte)
        {
            // No full check is made: if 254 bytes pile up unread, head comes round to tail and the
            // ring reads as empty.
            bRxFifo[bRxFifoHead] = rxbyte;
            bRxFifoHead++;

            // Wraps at 254 rather than 256, so indices 254 and 255 are never written; for example
            // head 253 steps to 254 and is reset to 0.
            if (bRxFifoHead == (bRxFifo.Length - 2))
            {
                bRxFifoHead = 0;
            }
        }
        //---------------------------------
        public static bool GetFifoByte(out byte rxbyte)
        {
            if (!LockBuff)
            { 
                // tail == head means that there is no new data
                if (bRxFifoTail == (bRxFifo.Length - 2)) bRxFifoTail = (byte)0;
                // The byte at tail is read before the empty check; when tail equals head that
                // value is stale, and it is replaced by 0 below.
                rxbyte = bRxFifo[bRxFifoTail];
                if (bRxFifoTail != bRxFifoHead)
                {
                    // Tail may reach 254 here; the wrap check at the top of the next call brings
                    // it back to 0.
                    bRxFifoTail++;
                    return true;
                }
                else
                    ComBinding.bComActivity = false;
            }
            rxbyte = 0;
            return false;
        }
        //---------------------------------
        public static bool GetFifoWord(out byte rxbyte_LSB, out byte rxbyte_MSB)
        {
            byte bConvFail = 0xFF;

            if (!LockBuff)
            {
                if (bRxFifoTail == (bRxFifo.Length - 2)) bRxFifoTail = 0;
                if (bRxFifoTail != bRxFifoHead)
                {
                    // Counts unread bytes modulo 254. For example head 1 and tail 253 give (1 -
                    // 253 + 254) % 254 = 2, so a word that spans the wrap can still be read. With
                    // only one byte waiting, nothing is consumed and false is returned.
                    if ((bRxFifoHead - bRxFifoTail + (bRxFifo.Length - 2)) % (bRxFifo.Length - 2) >= 2)
                    {
                        // The low byte comes first in the stream, then the high byte.
                        rxbyte_LSB = bRxFifo[bRxFifoTail];
                        bRxFifoTail++;
                        if (bRxFifoTail == (bRxFifo.Length - 2))
                            bRxFifoTail = 0;
                        rxbyte_MSB = bRxFifo[bRxFifoTail];
                        bRxFifoTail++;

                        if (bRxFifoTail == (bRxFifo.Length - 2)) 
                            bRxFifoTail = 0;

                        return true;
                    }
                }
                else
                    ComBinding.bComActivity = false;
            }
            // Reached when the ring is locked, empty or holds only one byte; only the empty case
            // clears bComActivity.
            rxbyte_LSB = 0;
            rxbyte_MSB = 0;
            return false;
        }
        
        //---------------------------------
        public static bool WriteAndRead(int tx_length, byte[] txData, int rx_length, ref byte[] rxData) 
        {
            // Holds the latest GetFifoByte result; a wait that times out stores 0 into rxData at
            // that position before the next try.
            byte bVal = 0xFF;

            if (comPort.IsOpen)
            {
                try
                {

                    // Up to three tries. A retry happens when the reply stays short or copying it
                    // throws, for example when rxData is shorter than rx_length.
                    for (int i = 0; i < 3; i++)
                    {
                        // The driver buffers and the ring are cleared, so only the reply is read.
                        comPort.DiscardOutBuffer();
                        comPort.DiscardInBuffer();
                        InitFifo();
                        MessageReceived = false;

                        try
                        {
                            comPort.Write(txData, 0, tx_length);
                        }
                        catch
                        {
                            // A failed write shows a dialog, closes the port and gives up at once,
                            // without the remaining tries.
                            MessageBox.Show("COM port error", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                            comPort.Close();
                            return false;
                        }
                        

                        try
                        {
                            // Each byte is waited for up to ReadTimeout; a reply that stays short
                            // is sent again.
                            bool complete = true;
                            for(int x=0; x<rx_length && complete; x++)
                            {
                                // TickCount64 counts milliseconds, so with the 10 ms ReadTimeout
                                // set in connect each byte gets about 10 ms; a 6-byte reply can
                                // wait up to about 60 ms per try.
                                long deadline = System.Environment.TickCount64 + comPort.ReadTimeout;
                                // The assignment inside the condition leaves complete false when
                                // the deadline passes, and that also ends the outer for loop.
                                while (!(complete = GetFifoByte(out bVal)) && System.Environment.TickCount64 < deadline)
                                    System.Threading.Thread.Sleep(1);
                                rxData[x] = bVal;
                            }
                            if (complete)
                                return true;
                        }
                        catch
                        {
                        }
                    }
                    // All three tries came back short or threw.
                    return false;
                }
                catch
                {
                }
            }
            // The port was closed, or an exception came from outside the per-try handlers.
            return false;
        }

        //---------------------------------
        public static bool Write(int tx_length, byte[] txData) 
        {
            // Returns false when the port is closed or when Write throws, for example on the 20 ms
            // WriteTimeout; the port stays open in both cases.
            if (comPort.IsOpen)
            {
                try
                {
                    comPort.Write(txData, 0, tx_length);
                }
                catch
                {
                    return false;
                }
                return true;
            }
            return false;
        }

        //--------------------------
        public static void SetParity(bool bSet)
        {
            // Switches the live port to None when bSet is false or to Even when it is true,
            // assigning only when the value differs; _parity is not updated.
            if ((comPort.Parity != Parity.None) && (bSet == false))
            {
                comPort.Parity = Parity.None;
            }
            else
                if (comPort.Parity != Parity.Even)
                {
                    if (bSet == true)
                    {
                        comPort.Parity = Parity.Even;
                    }
                }
        }
    }//class serialport
}   // namespace
