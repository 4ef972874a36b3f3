using System;

namespace JalraRen.PULSE_LOAD
{
    /// <summary>
    /// Upload of one pulse load, after Bootloader_TCP3500_H048G with only the members its callers
    /// use (Device_PULSE_LOAD.RunUpload / BreakUpload): StartFWUpload sends the jump-to-bootloader
    /// command through SerialCom_PULSE_LOAD, BreakUpload ends the upload.
    /// </summary>
    public class Bootloader_PULSE_LOAD
    {
        public const UInt16 BLD_JUMP_TO_BLD = 0x8000;      // start bootloader

        private byte _bDevAddr = 0x00;
        public byte bDevAddr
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

        // Start to upload
        public Boolean StartFWUpload(byte bAddress)
        {
            bDevAddr = bAddress;
            bUploadEnabled = true;
            //Reset the message frame
            Protocol_PULSE_LOAD.ResetRxedMessageFrame();
            return SerialCom_PULSE_LOAD.TxMsg_WriteBootloader(bDevAddr, BLD_JUMP_TO_BLD, 0, new byte[0], SerialCom_PULSE_LOAD.WAIT_REPLY);
        }

        //Break Uploading when cancel button clicked
        public Boolean BreakUpload()
        {
            bUploadEnabled = false;
            return true;
        }
    }
}
