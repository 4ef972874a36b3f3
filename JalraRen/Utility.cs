/*
 * Records bus traffic as hex text in a small ring buffer and shows it on a monitor list. It also
 * sends hex messages typed by the user. The serial Rx and Tx handlers and WriteMessage all go
 * through AddMessage, which writes one slot and advances the head under oMsgBufLock. A
 * DispatcherTimer, started by the constructor, takes at most one slot per 10 ms tick, advances the
 * tail under the same lock and then appends the copy to lvTabMonitorBus outside the lock. The head
 * and tail indices and the slot array are the state shared between the writers and the timer.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Controls;
using System.Windows.Threading;
using GARDEREX_Library;
using static GARDEREX_Library.Protocol;
using ZennoTec;

namespace JalraRen
{
    public class Utility : Device_Template
    {
        /// <summary>
        /// Same object as the base ucDevice, cast once in the constructor so that controls such as
        /// lvTabMonitorBus can be reached without casting again.
        /// </summary>
        private ucUtility ucDeviceUtility;

        /// <summary>
        /// Head equal to tail means empty. AddMessage drops a new message while nineteen unread
        /// ones fill the ring.
        /// </summary>
        public const byte UTIL_BUF_SIZE = 20;

        /// <summary>
        /// Guards both indices and the slot contents, so the timer never reads a slot that
        /// AddMessage is still filling.
        /// </summary>
        private readonly object oMsgBufLock = new object();

        /// <summary>
        /// Next slot the timer reads, kept in 0..19 by wrapping at UTIL_BUF_SIZE.
        /// </summary>
        public byte bUtilityMsgBufTail;
        /// <summary>
        /// Next slot AddMessage writes, kept in 0..19 by the same wrap.
        /// </summary>
        public byte bUtilityMsgBufHead;
        /// <summary>
        /// Holds the bytes last parsed by WriteMessage. This is the nested Utility.TxMessage, not
        /// the Protocol type.
        /// </summary>
        public TxMessage saTxMessage;

        private bool _bFreezeMonitor;
        /// <summary>
        /// When true, the tick still appends messages but stops scrolling to the newest one. It is
        /// flipped by the monitor's Freeze button.
        /// </summary>
        public bool bFreezeMonitor
        {
            get { return _bFreezeMonitor; }
            set { _bFreezeMonitor = value; }
        }

        private WelviNix.ChartData device_Utility_ChartData = new WelviNix.ChartData();

        /// <summary>
        /// Created with no dispatcher argument, so Tick runs on the thread that constructed this
        /// object, and that is where the tick touches the list view.
        /// </summary>
        public DispatcherTimer tmrExecuteRxedData = new DispatcherTimer();

        /// <summary>
        /// Array of structs, so assignments such as saUtilityMessages[i].sAddress change the stored
        /// element in place.
        /// </summary>
        public sUtilityMsg[] saUtilityMessages = new sUtilityMsg[UTIL_BUF_SIZE];

        #region Device Initialization

        /****************************************************************************
        * @brief Utility constructor.
        ****************************************************************************/
        public Utility(string sDeviceName) : base()
        {
            ucDevice = new ucUtility(this);

            ucDeviceUtility = (ucUtility)ucDevice;

            sDevName = sDeviceName;
            // Call this only once per object, because each call adds another Tick handler and
            // every tick would then drain more than one message.
            DeviceInitialize();
        }

        /****************************************************************************
        * @brief Starts the timer that moves buffered messages to the monitor.
        ****************************************************************************/
        public void DeviceInitialize()
        {
            tmrExecuteRxedData.Tick += new EventHandler(tmrExecuteRxedData_Tick);
            // One message per 10 ms tick drains at most about 100 messages a second. A burst
            // larger than the 19 usable slots within that rate loses the extra messages in
            // AddMessage.
            tmrExecuteRxedData.Interval = new TimeSpan(0, 0, 0, 0, 10);
            tmrExecuteRxedData.Start();
            tmrExecuteRxedData.IsEnabled = true;
        }

        /****************************************************************************
        * @brief Collects the read back value names of all decade devices.
        ****************************************************************************/
        public void InitializeCharts()
        {
            List<string> valueNames = new List<string>();
            // Only RC_Decade devices add names, and each of their read back values adds one.
            foreach (Device_Template device in DeviceManager.DevList)
            {
                if (device is RC_Decade.Device_RC_Decade)
                {
                    RC_Decade.Device_RC_Decade decadeDevice = (RC_Decade.Device_RC_Decade)device;
                    foreach (ReadBackValue readBackValue in decadeDevice.ReadBackValues)
                    {
                        // Name form is device:address:value. For example, device "RC" at address 3
                        // with value "V" gives "RC:3:V".
                        string sValueName = decadeDevice.sDevName + ":" + decadeDevice.bDevAddr.ToString() + ":" + readBackValue.sValueName;
                        valueNames.Add(sValueName);
                    }
                }
            }
            ObservableCollection<string> chartValueNames = new ObservableCollection<string>(valueNames);
        }

        #endregion Device Initialization

        #region event handlers

        public void SerialCom_AddToRxed(object sender, RxMessage e)
        {
            // Received messages are labelled with the sender's address taken from the message.
            AddMessage(true, e.bSenderAddress, e.baRxMessageData);
        }

        /// <summary>
        /// Fully qualified because the nested Utility.TxMessage would otherwise be chosen over the
        /// imported Protocol.TxMessage.
        /// </summary>
        public void SerialCom_AddToTxed(object sender, GARDEREX_Library.Protocol.TxMessage e)
        {
            // Sent messages are labelled with this device's own bDevAddr.
            AddMessage(false, bDevAddr, e.baTxMessage);
        }

        private void tmrExecuteRxedData_Tick(object sender, EventArgs e)
        {
            // Built before taking the lock so that the list view work below runs after the lock is
            // released.
            UtilityData utilityData = new UtilityData();
            lock (oMsgBufLock)
            {
                // Empty buffer: leaving the lock block through return still releases the lock.
                if (bUtilityMsgBufHead == bUtilityMsgBufTail)
                {
                    return;
                }
                // The strings are copied into a new object so the slot can be overwritten by
                // AddMessage as soon as the tail moves.
                utilityData.sAddress = saUtilityMessages[bUtilityMsgBufTail].sAddress;
                utilityData.sIsRxMsg = saUtilityMessages[bUtilityMsgBufTail].sIsRxMsg;
                utilityData.sMsgData = saUtilityMessages[bUtilityMsgBufTail].sMsgData;

                // Wraps from 19 back to 0.
                bUtilityMsgBufTail++;
                if (bUtilityMsgBufTail == UTIL_BUF_SIZE)
                {
                    bUtilityMsgBufTail = 0;
                }
            }

            ucDeviceUtility.lvTabMonitorBus.Items.Add(utilityData);
            ucDeviceUtility.lvTabMonitorBus.Items.Refresh();
            if (!bFreezeMonitor)
            {
                // Count - 1 is at least 0 here, because an item was just added.
                ucDeviceUtility.lvTabMonitorBus.ScrollIntoView(ucDeviceUtility.lvTabMonitorBus.Items[ucDeviceUtility.lvTabMonitorBus.Items.Count - 1]);
            }
        }

        #endregion event handlers

        #region Public methods

        /****************************************************************************
        * @brief Overloaded method for device selection.
        * @details The method must have the same name among all devices.
        ****************************************************************************/
        public override void SelectTab(byte bIdx)
        {
            ucDeviceUtility.SelectTab(bIdx);
        }

        /****************************************************************************
        * @brief Overloaded method for device getting tab.
        * @details The method must have the same name among all devices.
        ****************************************************************************/
        public override byte GetSelectedTab()
        {
            // Forwards to the control method as it is spelled there.
            return ucDeviceUtility.GetSelecteTab();
        }

        /****************************************************************************
        * @brief Puts a bus message into the monitor buffer.
        ****************************************************************************/
        public void AddMessage(bool bIsRxMsg, byte bAddress, byte[] baData)
        {
            // Any exception, for example a null baData, is swallowed and the message is dropped.
            // The lock statement still releases the lock.
            try
            {
                lock (oMsgBufLock)
                {
                    // Full check: with head 19 and tail 0, (19 + 1) % 20 = 0 equals tail, so the
                    // message is dropped and one slot always stays unused.
                    if ((bUtilityMsgBufHead + 1) % UTIL_BUF_SIZE == bUtilityMsgBufTail)
                        return;
                    if (bIsRxMsg)
                    {
                        saUtilityMessages[bUtilityMsgBufHead].sIsRxMsg = "Rx";
                    }
                    else
                    {
                        saUtilityMessages[bUtilityMsgBufHead].sIsRxMsg = "Tx";
                    }
                    saUtilityMessages[bUtilityMsgBufHead].sAddress = bAddress.ToString();
                    // Cleared before appending, because the slot still holds the text of an older
                    // message.
                    saUtilityMessages[bUtilityMsgBufHead].sMsgData = "";
                    for (int i = 0; i < baData.Length; i++)
                    {
                        // "X" has no zero padding, so 0x0A becomes "A " and 0xFF becomes "FF".
                        // Every byte is followed by a space, including the last.
                        saUtilityMessages[bUtilityMsgBufHead].sMsgData += baData[i].ToString("X") + " ";
                    }

                    bUtilityMsgBufHead++;
                    if (bUtilityMsgBufHead == UTIL_BUF_SIZE)
                    {
                        bUtilityMsgBufHead = 0;
                    }
                }
            }
            catch
            {
            }
        }

        /****************************************************************************
        * @brief Sends a message given as a hex string to the bus.
        ****************************************************************************/
        public bool WriteMessage(string sMessageString)
        {
            // Two hex characters per byte, so an odd length returns false. An empty string is even
            // and gives a zero-length message.
            if (sMessageString.Length % 2 == 0)
            {
                // Replaced on every call, so saTxMessage always holds the latest parsed message.
                saTxMessage.baTxMessage = new byte[sMessageString.Length / 2];
                try
                {
                    for (int i = 0; i < sMessageString.Length; i += 2)
                    {
                        // Each pair is parsed as base 16, for example "0A1B" gives 0x0A and 0x1B.
                        // A pair with a non-hex character throws FormatException, and the method
                        // returns false before anything is sent. A pair is at most 0xFF, so the
                        // byte cast keeps the value.
                        saTxMessage.baTxMessage[i / 2] = (byte)Convert.ToUInt32(sMessageString.Substring(i, 2), 16);
                    }
                }
                catch (FormatException)
                {
                    return false;
                }

                try
                {
                    GARDEREX_Library.COM.WriteDirectToCom(saTxMessage.baTxMessage.Length, saTxMessage.baTxMessage);
                    // Logged with address 0, and only when WriteDirectToCom did not throw.
                    AddMessage(false, 0, saTxMessage.baTxMessage);
                }
                catch
                {
                }

                try
                {
                    // This second write is tried whether or not the first one threw, and its
                    // failure is swallowed too.
                    COMport.Write(saTxMessage.baTxMessage.Length, saTxMessage.baTxMessage);
                }
                catch
                {
                }
                // True means the string parsed, not that either write succeeded.
                return true;
            }
            return false;
        }

        /****************************************************************************
        * @brief Returns the text shown on the info tab.
        ****************************************************************************/
        public string GetUtilityInfo()
        {
            return "   Maximum number of devices :           " + 6.ToString()
                + Environment.NewLine
                + Environment.NewLine
                + "   Communication interface :                           RS485 "
                + Environment.NewLine
                + "   Communication Bitrate Range :                            2400...970000 bit/s         "
                + Environment.NewLine;
        }

        #endregion Public methods

        public struct TxMessage
        {
            public bool bWaitReply;
            public byte[] baTxMessage;
        }

        /// <summary>
        /// One ring slot. AddMessage fills the direction, address and hex text fields.
        /// </summary>
        public struct sUtilityMsg
        {
            public string sIsRxMsg;
            public string bEventID;
            public string sMsgData;
            public string sAddress;
        }
    }
}
