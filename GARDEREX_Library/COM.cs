/*
 * Wraps one shared static SerialPort, configured as 8 data bits, one stop bit, no parity and no
 * handshake, and exposes port name, baud rate and write delay as static properties that raise a
 * static change event. connect always runs disconnect first and then opens the port with the
 * stored settings; disconnect closes, disposes and replaces the port object. Bytes that arrive are
 * handed one at a time to SerialCom.ReadRxData for framing, each burst is logged as text into
 * SerialCom.RecievedMessagesStrings, and the reply timeout timer is stopped. Write clears the port
 * buffers, waits the configured delay and sends, reopening the port first if it is closed. Most
 * failures are caught and their messages appended to a log file.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.IO.Ports;
using System.Runtime.CompilerServices;

namespace GARDEREX_Library
{
    public static class COM
    {
        /// <summary>
        /// Raised by the property setters with a null sender and the name of the changed property.
        /// </summary>
        private static event EventHandler<PropertyChangedEventArgs> StaticPropertyChanged;


        //STATIC COM PORT OBJECT
        public static int[] BaudRates
        {
            get { return iPortBaudRates; }
            // Replaces the whole list of offered rates; the port itself is not touched.
            set
            {
                iPortBaudRates = value;
                StaticPropertyChanged?.Invoke(null, new PropertyChangedEventArgs("BaudRates"));
            }
        }

        /// <summary>
        /// Milliseconds Write sleeps before sending, cast to int for Thread.Sleep; 0 skips the
        /// sleep entirely.
        /// </summary>
        private static uint delayAfterRead = 0;
        /// <summary>
        /// Only stored here; the port picks it up on the next connect, which copies _baudRate into
        /// the SerialPort.
        /// </summary>
        public static int BaudRate
        {
            get { return _baudRate; }
            set
            {
                _baudRate = Convert.ToInt32(value);
                StaticPropertyChanged?.Invoke(null, new PropertyChangedEventArgs("BaudRate"));
            }
        }
        public static uint DelayBeforeNextWrite
        {
            get { return delayAfterRead; }
            set
            {
                delayAfterRead = value;
                StaticPropertyChanged?.Invoke(null, new PropertyChangedEventArgs("DelayAfterRead"));
            }
        }

        private static ObservableCollection<string> notRecognizedMessages;
        /// <summary>
        /// Null until a caller assigns it, and assigning raises no change event.
        /// </summary>
        public static ObservableCollection<string> NotRecognizedMessages
        {
            get => notRecognizedMessages;
            set => notRecognizedMessages = value;
        }




        /// <summary>
        /// Reflects the current port object, which disconnect replaces, so it is false right after
        /// a disconnect until connect opens the new one.
        /// </summary>
        public static bool comPortIsOpen()
        {
            if (comPort.IsOpen)
                return true;
            else
                return false;
        }



        /// <summary>
        /// File.AppendText creates this file if it does not exist and appends to it otherwise.
        /// </summary>
        public static string ErrorCatchAddress = "//debuglog.txt";
        /// <summary>
        /// Writes the exception message followed by ";" and a newline; any failure while logging is
        /// swallowed so callers never see an exception from here.
        /// </summary>
        internal static void catchException(Exception e)
        {
            try
            {
                using (StreamWriter w = File.AppendText(ErrorCatchAddress))
                {
                    if (w != null)
                    {
                        w.Write(e.Message + ";" + Environment.NewLine);
                        w.Close();
                    }
                }
            }
            catch { ;}
        }




        /// <summary>
        /// Replaced by disconnect whenever it was open, so other code must go through this field
        /// and never keep its own reference to the port.
        /// </summary>
        private static SerialPort comPort = new SerialPort();
        private static int _baudRate = 115200;

        /// <summary>
        /// Filled once when the class is first used; reading GetPortNames refreshes it.
        /// </summary>
        public static string[] sPortNames = SerialPort.GetPortNames();

        private static string _portName;

        public static string PortName
        {
            get { return _portName; }
            set
            {
                _portName = value;
                StaticPropertyChanged?.Invoke(null, new PropertyChangedEventArgs("PortName"));
            }
        }
        private static int[] iPortBaudRates = new int[] { 2400, 4800, 9600, 14400, 19200, 38400, 57600, 115200, 187500, 460800, 500000, 921600 };


        /// <summary>
        /// ParitySet only stores a number; the port's parity comes from connect, which always sets
        /// None, and from SetParity.
        /// </summary>
        private static int _parity = 0;
        public static int ParitySet
        {
            get { return _parity; }
            set { _parity = value; }
        }

        /// <summary>
        /// Set true only after Open succeeds and false only when disconnect closes an open port.
        /// </summary>
        private static bool _connected = false;
        public static bool Connected
        {
            get { return _connected; }
            set { _connected = value; }
        }
        private static bool _messagerexeived = false; //setting up recieve complete
        private static bool _ignoreRxFail = false;

        /// <summary>
        /// Queries the system again on every read and keeps the result in sPortNames.
        /// </summary>
        public static string[] GetPortNames
        {
            get
            {
                sPortNames = SerialPort.GetPortNames();
                return sPortNames;
            }
        }
        /// <summary>
        /// Reopens from scratch: disconnect hands back a fresh SerialPort, all settings are
        /// applied, then Open runs; timeouts are in milliseconds (write 20, read 10). If any step
        /// throws, the error is logged and the returned Connected keeps whatever value it had
        /// before the call.
        /// </summary>
        public static bool connect()
        {
            disconnect();
            try
            {
                comPort.PortName = PortName;
                comPort.BaudRate = _baudRate;
                comPort.DataBits = 8;
                comPort.StopBits = StopBits.One;
                comPort.Parity = Parity.None;
                comPort.Handshake = Handshake.None;
                comPort.ReadBufferSize = 256;
                comPort.WriteBufferSize = 256;
                comPort.WriteTimeout = 20;
                comPort.ReadTimeout = 10;
                // Removing before adding keeps the handler attached once even if connect runs
                // repeatedly on the same port object.
                comPort.DataReceived -= DataReceivedHandler;
                comPort.DataReceived += new SerialDataReceivedEventHandler(DataReceivedHandler);
                comPort.Open();
                Connected = true;

            }
            catch (Exception e)
            {
                catchException(e);
            }
            return Connected;
        }
        /// <summary>
        /// Does nothing when the port is already closed and returns true in every case.
        /// </summary>
        public static bool disconnect()
        {
            try
            {
                if (comPort.IsOpen)
                {
                    comPort.Close();
                    Connected = false;
                    comPort.Dispose();
                    comPort = new SerialPort();
                }
            }
            catch (Exception e)
            {
                catchException(e);
            }
            return true;
        }




        /// <summary>
        /// Data received handler
        /// </summary>
        private static void DataReceivedHandler(object sender, SerialDataReceivedEventArgs e)
        {
            // Runs on the serial port's event thread; any exception here is dropped without
            // logging.
            try
            {
                // Captured once, so the loop reads only the bytes present when the event fired;
                // bytes that arrive during the loop stay in the driver buffer.
                int BytesToread = comPort.BytesToRead;
                string fulString = string.Empty;
                if (comPort.IsOpen)
                {
                    for (int i = 0; i < BytesToread; i++)
                    {
                        byte RXByte = (byte)comPort.ReadByte();
                        // Each byte goes to the framer in arrival order, which depends on that
                        // order to rebuild frames.
                        SerialCom.ReadRxData((byte)RXByte);
                        // Bytes 1 and 255 give the log text "1_255_".
                        fulString += RXByte.ToString() + "_";
                    }
                }
                // One entry per event, and an empty string when the port was closed.
                SerialCom.RecievedMessagesStrings.Add(fulString);  //any serial recieve
                fulString = string.Empty;
                // Any received data, even a partial frame, disarms the reply timeout.
                SerialCom.tmrMsgReplyTimeOut.IsEnabled = false; //recieved massage disable timeout
            }
            catch (Exception)
            {
            }
        }


        #region COM buffer fifo operations 

        //not used
        private static byte[] bRxFifo = new byte[256];
        private static ConcurrentQueue<byte> bRxFifoQueue = new ConcurrentQueue<byte>();
        private static void PutFifoByte(byte rxbyte)
        {
            //put byte in fifo
            bRxFifo[bRxFifoHead] = rxbyte;
            bRxFifoQueue.Enqueue(rxbyte);
            bRxFifoHead++;
            if (bRxFifoHead == (bRxFifo.Length - 2)) { bRxFifoHead = 0; }
        }
        internal static bool GetFifoByte(out byte rxbyte)
        {
            //get byte from fifo
            if (bRxFifoTail == (bRxFifo.Length - 2)) { bRxFifoTail = 0; }
            rxbyte = bRxFifo[bRxFifoTail];
            bRxFifoQueue.TryDequeue(out rxbyte);
            if (bRxFifoTail != bRxFifoHead) { bRxFifoTail++; return true; }
            rxbyte = 0;
            return false;
        }

        private static byte bRxFifoHead = 0;
        private static byte bRxFifoTail = 0;
        #endregion

        /// <summary>
        /// Sends straight to the port, bypassing SerialCom's queues and reply timing; the result is
        /// Write's.
        /// </summary>
        public static bool WriteDirectToCom(int tx_length, byte[] txData)
        {
            //direct Write Function
            return Write(tx_length, txData);
        }

        #region regular Write Functions
        
        /// <summary>
        /// Returns true whenever the port was open on entry, even if the send then threw and was
        /// logged, and false whenever it had to reconnect, even if that send went through;
        /// SerialCom counts false as a crash.
        /// </summary>
        internal static bool Write(int tx_length, byte[] txData)
        {
            if (comPort.IsOpen)  
            {
				try
				{
                    //clear all before writing
					comPort.DiscardOutBuffer();
					// Also drops any received bytes not yet read, so a late reply to an earlier
					// request cannot mix with the next one.
					comPort.DiscardInBuffer();
                    //post write wait
					if (DelayBeforeNextWrite != 0)
                    {
						System.Threading.Thread.Sleep((int)DelayBeforeNextWrite);
					}
					//write
					comPort.Write(txData, 0, tx_length);
				}
				catch (Exception e)
				{
					catchException(e);
				}
                return true;
            }
            else //try to reconnect and respond - but since tx function the message will be lost also with positive return
            {
                try
                {
                    // On this path only the output buffer is cleared before sending.
                    connect();
                    //clear out buffer before writing, if there is anything
                    comPort.DiscardOutBuffer();
                    //wait  asjustable if needed to be executed
                    if (DelayBeforeNextWrite != 0)
                    {
                        System.Threading.Thread.Sleep((int)DelayBeforeNextWrite);
                    }
                    //write data
                    comPort.Write(txData, 0, tx_length);
                }
                catch (Exception e)
                {
                    catchException(e);
                }
                return false;
            }
        }

        /// <summary>
        /// true selects Even and false selects None, changing the port only when it differs: None
        /// with false and Even with true leave it as is. Applies to the current port object only,
        /// and the next connect resets it to None.
        /// </summary>
        public static void SetParity(bool bSet)
        {
            if (comPort.Parity != Parity.None && !bSet)
            {
                comPort.Parity = Parity.None;
            }
            else if (comPort.Parity != Parity.Even)
            {
                if (bSet)
                {
                    comPort.Parity = Parity.Even;
                }
            }
        }
        #endregion
    }
}
