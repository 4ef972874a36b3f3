/*
 * Collects bus messages into a fixed ring buffer and shows them in the monitor list of its
 * ucUtility control. AddMessage formats each message into the head slot under a lock. A 10 ms
 * DispatcherTimer on the UI thread takes one slot per tick from the tail, copies it under the same
 * lock and appends it as a row. WriteMessage turns hex text into bytes and sends them through
 * COMport, and GetUtilityInfo supplies the fixed text for the information tab.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using System.IO.Ports;
using System.Windows.Controls;


namespace GardeRex_Utility
{
    /// <summary>
    /// Utility device: monitors and sends bus messages
    /// </summary>
    public class Utility : Device_Template
    {

        #region streucts and variables

        /// <summary>
        /// The same control object as ucDevice, kept with its concrete type so the tick can reach
        /// lvTabMonitorBus.
        /// </summary>
        private ucUtility ucDeviceUtility;

        #region Private Data

        #region Utility message
        /// <summary>
        /// Holds the bytes most recently parsed by WriteMessage.
        /// </summary>
        public struct TxMessage
        {
            public bool bWaitReply;

            public byte[] baTxMessage;

        }
        /// <summary>
        /// When true the tick still appends rows but stops scrolling to the newest one.
        /// </summary>
        private bool _bFreezeMonitor = false;

        #endregion
        #endregion

        #region Public Data

        public bool bFreezeMonitor
        {
            get { return _bFreezeMonitor; }
            set { _bFreezeMonitor = value; }
        }

        #region Utility message
        /// <summary>
        /// Ring capacity; one slot always stays empty to tell full from empty, so at most 19
        /// messages wait.
        /// </summary>
        public const byte UTIL_BUF_SIZE = 20;
        public TxMessage saTxMessage;

        /// <summary>
        /// Guards the ring's head, tail and slots, which AddMessage and the timer tick share.
        /// </summary>
        private readonly object oMsgBufLock = new object();

        #endregion

        public DispatcherTimer tmrExecuteRxedData = new DispatcherTimer();

        /// <summary>
        /// Tail is the next slot the tick reads and head the next slot AddMessage writes; equal
        /// values mean the ring is empty.
        /// </summary>
        public Byte bUtilityMsgBufTail = 0;
        public Byte bUtilityMsgBufHead = 0;

        /// <summary>
        /// Slots are reused in place; a slot is written again only after the tick has read it.
        /// </summary>
        public sUtilityMsg[] saUtilityMessages = new sUtilityMsg[UTIL_BUF_SIZE];

        /// <summary>
        /// Fields are formatted as strings in AddMessage, so the tick only has to copy them.
        /// </summary>
        public struct sUtilityMsg
        {
            public string sIsRxMsg;

            public string bEventID;

            public string sMsgData;

            public string sAddress;
        };


        #endregion

        #endregion

        /// <summary>
        /// Builds the control first, passing this so the control can call back, then starts the
        /// drain timer.
        /// </summary>
        public Utility(string sDeviceName)
        {
            ucDevice = new ucUtility(this);
            ucDeviceUtility = (ucUtility)ucDevice;
            sDevName = sDeviceName;

            DeviceInitialize();
        }

        public void DeviceInitialize()
        {
            tmrExecuteRxedData.Tick += new EventHandler(tmrExecuteRxedData_Tick);//execDataBufTimerTick
            // One message per 10 ms tick drains at most about 100 messages a second; a burst
            // beyond 19 pending messages is dropped by AddMessage.
            tmrExecuteRxedData.Interval = new TimeSpan(0, 0, 0, 0, 10);
            tmrExecuteRxedData.Start();
            tmrExecuteRxedData.IsEnabled = true;
        }


        #region Utility Message Buff
        private void tmrExecuteRxedData_Tick(object sender, EventArgs e)
        {
            #region Utility message

            UtilityData uData = new UtilityData();
            lock (oMsgBufLock)
            {
                if (bUtilityMsgBufHead == bUtilityMsgBufTail)
                {
                    return;
                }
                uData.sAddress = saUtilityMessages[bUtilityMsgBufTail].sAddress;
                uData.sIsRxMsg = saUtilityMessages[bUtilityMsgBufTail].sIsRxMsg;
                uData.sMsgData = saUtilityMessages[bUtilityMsgBufTail].sMsgData;

                // Wraps from 19 to 0 so the index stays inside the 20-slot array.
                bUtilityMsgBufTail++;
                if (bUtilityMsgBufTail == UTIL_BUF_SIZE) bUtilityMsgBufTail = 0;
            }

            ListViewItem listViewItem = new ListViewItem();
            listViewItem.DataContext = uData;
            if (uData.sIsRxMsg == "Rx")
                listViewItem.Foreground = (Brush)Brushes.Green;
            else
                listViewItem.Foreground = (Brush)Brushes.Red;

            // The list is updated after the lock is released, so AddMessage waits only for the
            // copy.
            ucDeviceUtility.lvTabMonitorBus.Items.Add(uData);

            if (!bFreezeMonitor)
            {
                ucDeviceUtility.lvTabMonitorBus.ScrollIntoView(ucDeviceUtility.lvTabMonitorBus.Items[ucDeviceUtility.lvTabMonitorBus.Items.Count - 1]);
            }

            #endregion
        }
        #endregion

        public override void SelectTab(byte bIdx)
        {
            ucDeviceUtility.SelectTab(bIdx);
        }

        public override byte GetSelectedTab()
        {
            return ucDeviceUtility.GetSelecteTab();
        }

        #region Utility message Monitor

        /// <summary>
        /// Writes the head slot and advances head; a full buffer (19 unread) drops the new message.
        /// </summary>
        public void AddMessage(bool bIsRxMsg, byte bAddress, byte[] baData)
        {
            // Any exception, for example from a null baData, is swallowed; head is not advanced,
            // so that message is lost.
            try
            {
                UtilityData uData = new UtilityData();

                lock (oMsgBufLock)
                {
                    // Full test: with head 19 and tail 0, (19 + 1) % 20 is 0, equal to tail, so
                    // the new message is dropped instead of overwriting an unread slot.
                    if ((bUtilityMsgBufHead + 1) % UTIL_BUF_SIZE == bUtilityMsgBufTail)
                        return;
                    //update monitor buffer
                    if (bIsRxMsg)
                    {
                        saUtilityMessages[bUtilityMsgBufHead].sIsRxMsg = "Rx";
                    }
                    else
                    {
                        saUtilityMessages[bUtilityMsgBufHead].sIsRxMsg = "Tx";
                    }
                    saUtilityMessages[bUtilityMsgBufHead].sAddress = bAddress.ToString();
                    saUtilityMessages[bUtilityMsgBufHead].sMsgData = "";
                    // Format "X" does not pad, so bytes 0x0A and 0xFF give "A FF " with a trailing
                    // space.
                    for (int i = 0; i < (int)baData.Length; i++)
                    {
                        saUtilityMessages[bUtilityMsgBufHead].sMsgData += baData[i].ToString("X") + " ";

                    }

                    bUtilityMsgBufHead++;
                    if (bUtilityMsgBufHead == UTIL_BUF_SIZE) bUtilityMsgBufHead = 0;
                }
            }
            catch
            {
            }
        }

        #endregion

        #region Write / Update to Sensor

        /// <summary>
        /// Parses pairs of hex digits into bytes: "A2B0" gives 0xA2, 0xB0. Odd length, or a pair
        /// whose conversion throws FormatException or ArgumentException, returns false and sends
        /// nothing; an empty string passes and sends zero bytes.
        /// </summary>
        public bool WriteMessage(string sMessageString)
        {

            if (sMessageString.Length % 2 == 0)
            {
                saTxMessage.baTxMessage = new byte[sMessageString.Length /2];
                for (int i = 0; i < sMessageString.Length; i+=2)
                {
                    try
                    {
                        saTxMessage.baTxMessage[i/2] = Convert.ToByte(sMessageString.Substring(i,2),16);
                    }
                    catch (FormatException)
                    {
                        return false;
                    }
                    catch (ArgumentException)
                    {
                        return false;
                    }
                }

                // Reached only after every pair has parsed, so nothing partial is written to the
                // port.
                COMport.Write(saTxMessage.baTxMessage.Length, saTxMessage.baTxMessage);

                return true;
            }
            else
            {
                return false;
            }
        }
        #endregion
        public string GetUtilityInfo()
        {
            // Fixed text; the byte 6 is concatenated as the digit 6.
            string sUtilityInfo = "   Maximum number of devices :           " + (byte)6 + Environment.NewLine + Environment.NewLine + "   Communication interface :                           RS485 "
                + Environment.NewLine + "   Communication Bitrate Range :                            2400...970000 bit/s         " + Environment.NewLine;

            return sUtilityInfo;
        }
    }

    /// <summary>
    /// One monitor row; it uses properties rather than fields because WPF bindings read properties
    /// only.
    /// </summary>
    public class UtilityData 
    {
        public string sIsRxMsg
        {
            get;
            set;
        }
        public string sAddress
        {
            get;
            set;
        }
        public string sMsgData
        {
            get;
            set;
        }
    }
}
