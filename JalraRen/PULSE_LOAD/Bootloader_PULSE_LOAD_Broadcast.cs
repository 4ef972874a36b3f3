using System;

namespace JalraRen.PULSE_LOAD
{
    /// <summary>
    /// Upload of several pulse loads, after Bootloader_TCP3500_H048G_Broadcast with only the
    /// members its callers use (Device_PULSE_LOAD.RunUpload / BreakUpload): StartFWUpload sends the
    /// jump-to-bootloader command to each listed address, BreakUpload ends the upload.
    /// </summary>
    public class Bootloader_PULSE_LOAD_Broadcast
    {
        public const UInt16 BLD_JUMP_TO_BLD = 0x8000;      // start bootloader

        private byte[] _bDevAddr = new byte[0];
        public byte[] bDevAddr
        {
            get { return _bDevAddr; }
            set { _bDevAddr = value; }
        }

        private Boolean _bUploadEnabled = false;
        public Boolean bUploadEnabled
        {
            get { return _bUploadEnabled; }
            set { _bUploadEnabled = value; }
        }

        public bool StartFWUpload(byte[] bAddress)
        {
            this.bDevAddr = bAddress;
            bUploadEnabled = true;
            //Reset the message frame
            Protocol_PULSE_LOAD.ResetRxedMessageFrame();
            // As the sibling's JumpToBld: each device by its own address, the address as packet number.
            bool bSent = true;
            for (int devCnt = 0; devCnt < bAddress.Length; devCnt++)
            {
                bSent &= SerialCom_PULSE_LOAD.TxMsg_WriteBootloader(bAddress[devCnt], BLD_JUMP_TO_BLD, bAddress[devCnt], new byte[0], SerialCom_PULSE_LOAD.WAIT_REPLY);
            }
            return bSent;
        }

        public bool BreakUpload()
        {
            bUploadEnabled = false;
            return true;
        }
    }
}
