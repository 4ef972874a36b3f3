// Stand-in for the outside CAN adapter library, which can't be had here, written for this project:
// a plain one that only carries the power modules' CAN frames through the unit's serial link.
// The channel codes in Protocol_LORBEBEX_01.cs (channel 15 below included) are not given anywhere
// in the sources.
namespace JalraRen.LORBEBEX_01
{
    /// <summary>
    /// CAN master of the power-module bootloader, written from its callers: the power modules sit
    /// on the unit's internal CAN bus, which the unit tunnels over its serial channel 15. Frames
    /// go out through the bootloader's Write (CAN id + 8 data bytes on channel 15); the CAN frames
    /// the unit sends back reach WriteBuffers (Bootloader_LORBEBEX_01_PowerModule.ReceivedBldReply)
    /// and are taken with ReadBuffers.
    /// </summary>
    public static class CAN_Master
    {
        /// <summary>
        /// Ring buffer of CAN messages: head equal to tail means empty.
        /// </summary>
        public class CANMessageBuff
        {
            public ProtocolCAN.CANMessage[] CANMsgsBuffer;
            public int BuffHeadPtr;
            public int BuffTailPtr;
            public int BuffSize;

            public void CANMessageBufInit(int iSize)
            {
                CANMsgsBuffer = new ProtocolCAN.CANMessage[iSize];
                BuffSize = iSize;
                BuffHeadPtr = 0;
                BuffTailPtr = 0;
            }
        }

        /// <summary>
        /// The power-module bootloader whose serial link carries the CAN frames (set by the upload tab).
        /// </summary>
        public static Bootloader_LORBEBEX_01_PowerModule bootloader;

        private static CANMessageBuff RxBuff = NewBuff();

        private static CANMessageBuff NewBuff()
        {
            CANMessageBuff buff = new CANMessageBuff();
            buff.CANMessageBufInit(100);
            return buff;
        }

        /// <summary>
        /// Sends one CAN frame through the unit; false when no power-module bootloader is set.
        /// </summary>
        public static bool SendMessage(ProtocolCAN.CANMessage msg)
        {
            if (bootloader == null)
                return false;
            return bootloader.Write(msg.DLC, msg.data, msg.CAN_ID.can_id, true);
        }

        /// <summary>
        /// Stores a received CAN frame (id, first iLength data bytes).
        /// </summary>
        public static void WriteBuffers(uint ulCanId, byte[] baData, int iLength)
        {
            ProtocolCAN.CANMessage msg = new ProtocolCAN.CANMessage();
            msg.CAN_ID.can_id = ulCanId;
            msg.DLC = (byte)iLength;
            msg.data = new byte[iLength];
            System.Array.Copy(baData, msg.data, iLength);
            RxBuff.CANMsgsBuffer[RxBuff.BuffHeadPtr] = msg;
            RxBuff.BuffHeadPtr++;
            if (RxBuff.BuffHeadPtr == RxBuff.BuffSize)
                RxBuff.BuffHeadPtr = 0;
        }

        /// <summary>
        /// Takes the oldest received frame into msg; false (msg unchanged) when none is waiting.
        /// The unit has one CAN channel, so iChannel is not used.
        /// </summary>
        public static bool ReadBuffers(int iChannel, ref ProtocolCAN.CANMessage msg)
        {
            if (RxBuff.BuffTailPtr == RxBuff.BuffHeadPtr)
                return false;
            msg = RxBuff.CANMsgsBuffer[RxBuff.BuffTailPtr];
            RxBuff.BuffTailPtr++;
            if (RxBuff.BuffTailPtr == RxBuff.BuffSize)
                RxBuff.BuffTailPtr = 0;
            return true;
        }
    }
}
