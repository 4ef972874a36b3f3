/*
 * Drives a firmware upload into a bootloader over CAN, one step per tick of a dispatcher timer.
 * OpenHexFile loads the image and its start address. StartFWUpload resets the state machine and
 * enables tmrUpload, and each tick calls UploadFW. UploadFW jumps the target into its bootloader,
 * reads its packet and page sizes and erases flash. It then sends each page that is not all 0xFF,
 * and always the last one, as CRC8-checked packets followed by a CRC16-checked write-page command,
 * and finally sends the jump command again. Every command goes through SendBldCommand, which fills
 * an entry of the BldCmds table, sends it through CAN_Master and, when a reply is expected, polls
 * CAN_Master's buffers for a frame echoing the command code; ReceivedBldReply feeds those buffers
 * and a local ring read by GetPSMode.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using System.Threading;
using System.Windows.Controls;
using System.Timers;

namespace JalraRen.LORBEBEX_01
{
    public class Bootloader_LORBEBEX_01_PowerModule
    {
        /// <summary>
        /// Runs an empty delegate synchronously at Background priority, so the WPF dispatcher first
        /// handles pending work of higher priority such as input and rendering. SendBldCommand
        /// calls this while it polls for a reply. Application.Current must exist.
        /// </summary>
        public static void DoEvents()
        {
            System.Windows.Application.Current.Dispatcher.Invoke(System.Windows.Threading.
                                                 DispatcherPriority.Background,
                                                 new ThreadStart(delegate { }));
        }

        /// <summary>
        /// Values double as indexes into BldCmds, so their order must match the table's entries;
        /// SendBldCommand looks up BldCmds[bldcmd_id] directly.
        /// </summary>
        public enum BldCmdId
        {
            BLD_JUMP_TO_BLD,
            BLD_CMD_CLEAR_FLASH,
            BLD_CMD_SEND_DATA,
            BLD_CMD_WRITE_PAGE,
            BLD_GET_INFO,
            BLD_GET_STATUS,
            BLD_PS_MODE,
        }

        /// <summary>
        /// Steps of UploadFW, advanced at most one per timer tick. eStateClearingFlash repeats
        /// until the bootloader reports idle or 30 one-second timeouts pass, and eStateWriteFlash
        /// repeats once per page.
        /// </summary>
        private enum eStateUpload
        {
            eStateJumpToBld,
            eStateGetBldInfo,
            eStateClearFlash,
            eStateClearingFlash,
            eStateWriteFlash,
            eStateExitBld,
            eStateUploadFinished
        }

        public int BldMajorVer { get { return _bldMajorVer; } set { _bldMajorVer = value; } }

        public int BldMinorVer { get { return _bldMinorVer; } set { _bldMinorVer = value; } }

        public Byte SubDeviceAddr { get { return _subDeviceAddr; } set { _subDeviceAddr = value; } }

        public Byte BootloaderAddr { get { return _bootloaderAddr; } set { _bootloaderAddr = value; } }

        public Byte DeviceAddr { get { return _deviceAddr; } set { _deviceAddr = value; } }

        public Byte UploaderAddr { get { return _uploaderAddr; } set { _uploaderAddr = value; } }
        
        public int PacketSize { get { return _packetSize; } set { _packetSize = value; } }

        public int SupportedSpecRev { get { return _supportedSpecRev; } set { _supportedSpecRev = value; } }
        
        public int PageSize { get { return _pageSize; } set { _pageSize = value; } }

        public bool UploadingComplete { get { return _uploadingComplete; } set { _uploadingComplete = value; } }

        public Byte bDevSciAddr { get { return _bDevSciAddr; } set { _bDevSciAddr = value; } }

        /// <summary>
        /// Image loaded by OpenHexFile. UploadFW receives it by ref, so the 0xFF padding added to
        /// fill the last page stays in this field.
        /// </summary>
        public byte[] baHexFileAsBinary;
        /// <summary>
        /// One-second tick source while flash is erased; each tick only bumps iTimerS and sets
        /// bTimerTickElapsed through OnTimedOutEvent.
        /// </summary>
        public DispatcherTimer TimeOut = new DispatcherTimer();
        public TextBox tb_log;
        public ProgressBar pbar_log;
        /// <summary>
        /// Set by GetPSMode from the last frame carrying the PS mode code; left unchanged when no
        /// frame, or a frame with another command code, is read.
        /// </summary>
        public bool BootMode;
        /// <summary>
        /// Shared with OnTimedOutEvent: the flag lets eStateClearingFlash poll the status once per
        /// second, and iTimerS counts the seconds waited, reset to 0 when erasing starts.
        /// </summary>
        private bool bTimerTickElapsed;
        private int iTimerS;

        /// <summary>
        /// Two-byte keys are sent low byte first as command arguments: JUMP_BLD_KEY by JumpToBld
        /// and CLR_FLASH_KEY by ClearFlash. LAST_PAGE_KEY flags the last WritePage and is also the
        /// uploader's source address set in the constructor.
        /// </summary>
        public const int JUMP_BLD_KEY = 13141;
        public const int CLR_FLASH_KEY = 42330;
        public const int BOOT_MODE_KEY = 4488;
        public const int LAST_PAGE_KEY = 165;
        /// <summary>
        /// Bit flags in the high byte of the status word returned by GetBldStatus; idle is 0, and
        /// 0xFFFF stands for no reply.
        /// </summary>
        private const int BLD_STATUS_IDLE = 0;
        private const int BLD_STATUS_BUSY = 256;
        private const int BLD_STATUS_ERROR = 512;
        private const int BLD_STATUS_APPMODE = 1024;

        /// <summary>
        /// Detail codes in the low byte of the same word. UploadFW retries a packet only when the
        /// whole word equals BLD_STATUS_ERROR + BLD_STATUS_WRITE_RESEND_LAST_DATA, that is 512 + 4
        /// = 516.
        /// </summary>
        private const int BLD_STATUS_OK = 0;
        private const int BLD_STATUS_CLR_FLASH_ERROR = 1;
        private const int BLD_STATUS_WRITE_PAGE_OK = 2;
        private const int BLD_STATUS_WRITE_RESEND_LAST_DATA = 4;

        /// <summary>
        /// Bytes of a send-data frame besides the payload: the command code, the packet number and
        /// the CRC8. The frame length is therefore 3 + PacketSize.
        /// </summary>
        public const byte BLD_SEND_DATA_LEN = 3;
        
        private int _bldMajorVer;
        private int _bldMinorVer;
        private int _packetSize;
        private int _pageSize;
        private int _supportedSpecRev;
        private bool _uploadingComplete;

        private int bldStatus;
        private Byte _subDeviceAddr;
        private Byte _deviceAddr;
        private Byte _bootloaderAddr;
        private Byte _uploaderAddr;
        private Byte _bDevSciAddr;

        /// <summary>
        /// Little-endian bytes of the current page's target address, rebuilt with BitConverter for
        /// each page written.
        /// </summary>
        private byte[] address = new byte[4];
        private static System.Timers.Timer UploaderTimeoutTimer = new System.Timers.Timer(100);
        /// <summary>
        /// One entry per BldCmdId in enum order: id, command code placed in the first data byte,
        /// message template with its data length, and expected reply length. Entries with reply
        /// length 0 return as soon as the frame is sent, and those with 8 wait for an echoing
        /// frame. The send-data entry's length and buffer are replaced once the packet size is
        /// known.
        /// </summary>
        public ProtocolCAN.CANCmd[] BldCmds =
        new ProtocolCAN.CANCmd[]
        {
            new ProtocolCAN.CANCmd( (int)BldCmdId.BLD_JUMP_TO_BLD,      193, new ProtocolCAN.CANMessage(new ProtocolCAN.CANID(6, 126720), new byte[8], 8), 0),
            new ProtocolCAN.CANCmd( (int)BldCmdId.BLD_CMD_CLEAR_FLASH,  194, new ProtocolCAN.CANMessage(new ProtocolCAN.CANID(6, 126720), new byte[8], 8), 0),
            new ProtocolCAN.CANCmd( (int)BldCmdId.BLD_CMD_SEND_DATA,    195, new ProtocolCAN.CANMessage(new ProtocolCAN.CANID(6, 126720), new byte[3], 3), 0),
            new ProtocolCAN.CANCmd( (int)BldCmdId.BLD_CMD_WRITE_PAGE,   196, new ProtocolCAN.CANMessage(new ProtocolCAN.CANID(6, 126720), new byte[8], 8), 0),
            new ProtocolCAN.CANCmd( (int)BldCmdId.BLD_GET_INFO,         209, new ProtocolCAN.CANMessage(new ProtocolCAN.CANID(6, 126720), new byte[8], 8), 8),
            new ProtocolCAN.CANCmd( (int)BldCmdId.BLD_GET_STATUS,       210, new ProtocolCAN.CANMessage(new ProtocolCAN.CANID(6, 126720), new byte[8], 8), 8),
            new ProtocolCAN.CANCmd( (int)BldCmdId.BLD_PS_MODE,          211, new ProtocolCAN.CANMessage(new ProtocolCAN.CANID(6, 131071), new byte[8], 8), 8),
        };
        
        /// <summary>
        /// page_count and iPageIdx step through the padded image in eStateWriteFlash.
        /// repeat_packet_count counts resends of one packet and is reset at the start of each page
        /// and on each idle status.
        /// </summary>
        private int page_count;
        private int iPageIdx;
        private int repeat_packet_count;
        public bool hexformat_32bit = false;

        /// <summary>
        /// Static ring of received frames, filled by AddRxedEvent and drained by GetRxedEvent. Each
        /// new instance replaces it, so all instances share one buffer.
        /// </summary>
        public static CAN_Master.CANMessageBuff RxCANMsgBuff;
        private bool _bRxMsgExecuteThreadEnable;


        /// <summary>
        /// Current upload step and the image start address from OpenHexFile, which tmrUpload_Tick
        /// passes to UploadFW.
        /// </summary>
        private eStateUpload eState;
        private ulong ulStartAddr;
        public DispatcherTimer tmrUpload;
        public DispatcherTimer tmrBldCmdTimeOut;



        public Bootloader_LORBEBEX_01_PowerModule()
        {
            tmrUpload = new DispatcherTimer();
            tmrBldCmdTimeOut = new DispatcherTimer();
            tmrUpload.Tick += new EventHandler(tmrUpload_Tick);
            tmrUpload.Interval = new TimeSpan(0, 0, 0, 0, 1);
            tmrUpload.Start();
            // Start followed by IsEnabled = false leaves the 1 ms upload timer wired but stopped
            // until StartFWUpload enables it.
            tmrUpload.IsEnabled = false;

            TimeOut.Tick += OnTimedOutEvent;
            RxCANMsgBuff = new CAN_Master.CANMessageBuff();
            RxCANMsgBuff.CANMessageBufInit(100);
            // Source address written into every outgoing command by SendBldCommand.
            UploaderAddr = LAST_PAGE_KEY;
        }

        /// <summary>
        /// Returns true and an empty sAppInfo when the hex file converts to a binary image. The
        /// image, the 32-bit format flag and the start address become the input of the next upload.
        /// On failure sAppInfo holds an error text and ulStartAddr keeps its old value.
        /// </summary>
        public bool OpenHexFile(string filename, out string sAppInfo)
        {
            ZennoTec.BinaryFile bf = new ZennoTec.BinaryFile();
            if (bf.ReadHexFileAsBin(filename, out baHexFileAsBinary, out hexformat_32bit, 0, 0xFFFFFFFF))
            {
                ulStartAddr = bf.StartAddress;
                sAppInfo = "";
                return true;
            }
            sAppInfo = "No Application Info in hex file";
            return false;
        }

        /// <summary>
        /// Must follow OpenHexFile and the assignment of tb_log and pbar_log, since the ticks read
        /// the image and write to both controls. Enabling tmrUpload starts the ticks that run
        /// UploadFW. A subdevice address of 0 makes the jump step address subdevices 1 to 3 in
        /// turn. Always returns true.
        /// </summary>
        public bool StartFWUpload(byte bAddress, byte bSubdeviceAddr)
        {
            bDevSciAddr = bAddress;
            eState = eStateUpload.eStateJumpToBld;
            tmrUpload.IsEnabled = true;
            UploadingComplete = false;
            ProtocolCAN.ReceiverAddress = bSubdeviceAddr;
            return true;
        }

        /// <summary>
        /// Runs one step of the upload per call. Returning false makes tmrUpload_Tick stop the
        /// timer and log the failure; returning true lets it tick again.
        /// </summary>
        public bool UploadFW(ref byte[] binarycode, ulong start_address)
        {
            int packet_size;

            switch (eState)
            {
                case eStateUpload.eStateJumpToBld:

                    pbar_log.Value = 0;
                    UpdateStatusLog("Uploading Subdevice " + this.SubDeviceAddr.ToString() + System.Environment.NewLine, 0);

                    UpdateStatusLog("Jumping to bootloader...", 0);

                    // With receiver 0, each of subdevices 1 to 3 gets its own jump command, 1.5 s
                    // apart, and both addresses are set back to 0 afterwards. Any failed jump ends
                    // the upload.
                    if (ProtocolCAN.ReceiverAddress == (Byte)0)
                    {
                        for (int i = 0; i < 3; i++)
                        {
                            ProtocolCAN.ReceiverAddress = (Byte)(i + 1);
                            SubDeviceAddr = (Byte)(i + 1);
                            if (!this.JumpToBld())
                            {
                                UpdateStatusLog(Messages.sStatusFail, 1);
                                return false;
                            }
                            // From here on, commands go to the bootloader's address instead of the
                            // device's.
                            DeviceAddr = BootloaderAddr;
                            Thread.Sleep(1500);
                        }

                        ProtocolCAN.ReceiverAddress = (Byte)0;
                        SubDeviceAddr = (Byte)0;
                    }
                    else
                    {
                        if (!this.JumpToBld())
                        {
                            UpdateStatusLog(Messages.sStatusFail, 1);
                            return false;
                        }
                        DeviceAddr = BootloaderAddr;
                        Thread.Sleep(1500);
                    }

                    var timeoutExpirationTime = DateTime.Now;
                    timeoutExpirationTime = timeoutExpirationTime.AddMilliseconds(10000);

                    
                    UpdateStatusLog(Messages.sStatusSucces, 1);
                    Thread.Sleep(1000);
                    UpdateStatusLog("Get Bootloader Status...", 0);
                    // A non-idle or missing status is only logged; the upload still moves on to
                    // reading the bootloader info.
                    if (GetBldStatus() != BLD_STATUS_IDLE)
                    {
                        UpdateStatusLog(Messages.sStatusFail, 1);
                    }
                    else
                    {
                        UpdateStatusLog(Messages.sStatusSucces, 1);
                    }

                    Thread.Sleep(500);
                    eState = eStateUpload.eStateGetBldInfo;
                    break;
                case eStateUpload.eStateGetBldInfo:

                    UpdateStatusLog("Getting bootloader information...", 0);
                    if (!this.GetBldInfo())
                    {
                        UpdateStatusLog(Messages.sStatusFail, 1);
                        return false;
                    }
                    UpdateStatusLog(Messages.sStatusSucces, 1);
                    UpdateStatusLog("   Bootloader firmware revision :" + this.BldMajorVer.ToString() +
                                                               "." + this.BldMinorVer.ToString(), 1);
                    UpdateStatusLog("   Packet Size : " + this.PacketSize.ToString() + " bytes ", 1);
                    UpdateStatusLog("   Page Size : " + this.PageSize.ToString() + " bytes ", 1);
                    UpdateStatusLog("   Supported Spec Rev : " + this.SupportedSpecRev.ToString(), 1);

                    // eState advances before the size check, but a false return stops the timer,
                    // so the next state is not reached.
                    eState = eStateUpload.eStateClearFlash;

                    // check if page size is an integer multiple of packet_size
                    if (this.PageSize % this.PacketSize != 0)
                    {
                        // With PageSize 256 and PacketSize 5, 256 % 5 = 1, so the upload stops
                        // here before any erase.
                        return false;
                    }

                    // Sizes the send-data frame for command code, packet number, payload and CRC8:
                    // with PacketSize 4 the DLC becomes 7. A fresh data array of that length
                    // replaces the table's template.
                    this.BldCmds[(int)BldCmdId.BLD_CMD_SEND_DATA].msg.DLC = (byte)(BLD_SEND_DATA_LEN + this.PacketSize);
                    BldCmds[(int)BldCmdId.BLD_CMD_SEND_DATA].msg.data = new Byte[this.BldCmds[(int)BldCmdId.BLD_CMD_SEND_DATA].msg.DLC];
                    break;
                case eStateUpload.eStateClearFlash:

                    UpdateStatusLog("Start to clearing application part of flash memory ...", 0);

                    // After a successful erase command, the one-second TimeOut timer starts and
                    // the counter is reset; the next state polls the status on those ticks.
                    if (ClearFlash() == true)
                    {
                        UpdateStatusLog(Messages.sStatusSucces, 1);
                        UpdateStatusLog("Clearing (it can take few seconds)...", 0);
                        TimeOut.Interval = new TimeSpan(0, 0, 0, 1, 0);
                        TimeOut.Start();
                        iTimerS = 0;
                        Thread.Sleep(1000);
                        eState = eStateUpload.eStateClearingFlash;
                    }
                    else
                    {
                        return (false);
                    }
                    break;
                case eStateUpload.eStateClearingFlash:

                    // Between TimeOut ticks this state does nothing, so tmrUpload's 1 ms ticks
                    // just return true until the flag is set once per second.
                    if (bTimerTickElapsed == true)
                    {
                        bTimerTickElapsed = false;

                        // after 30s stop waiting and fail
                        if (iTimerS < 30)
                        {
                            ProtocolCAN.IgnoreWrongReplay = true;
                            bldStatus = this.GetBldStatus();
                            if (bldStatus == BLD_STATUS_IDLE)
                            {
                                TimeOut.Stop();
                                UpdateStatusLog(Messages.sStatusSucces, 1);
                                // Pads the image with 0xFF to a whole number of pages. For
                                // example, 1000 bytes with PageSize 256 give page_count 3 and a
                                // remainder of 232. The array grows to 1024, bytes 1000 to 1023
                                // become 0xFF and page_count becomes 4.
                                page_count = binarycode.Length / this.PageSize;

                                if (binarycode.Length % this.PageSize != 0)
                                {
                                    int removed_bytes = binarycode.Length;
                                    Array.Resize(ref binarycode, (int)this.PageSize * (page_count + 1));
                                    for (int i = removed_bytes; i < binarycode.Length; i++)
                                    {
                                        binarycode[i] = 0xFF;
                                    }
                                    page_count++;
                                }

                                this.iPageIdx = 0;
                                eState = eStateUpload.eStateWriteFlash;
                                Thread.Sleep(3000);
                                ProtocolCAN.IgnoreWrongReplay = false;
                            }
                            else
                            {
                                UpdateStatusLog(".", 0);
                            }
                        }
                        else
                        {
                            // Reached on the 30th TimeOut tick since erasing started.
                            UpdateStatusLog(Messages.sStatusFail, 1);
                            TimeOut.Stop();
                            return (false);
                        }
                    }
                    break;
                case eStateUpload.eStateWriteFlash:
                    int status_ok;
                    // Each tick handles exactly one page, indexed by iPageIdx.
                    byte[] data = new byte[this.PacketSize];
                    byte[] page = new byte[this.PageSize];
                    ulong page_sum = 0;
                    UpdateStatusLog("Page " + iPageIdx.ToString() + "...", 0);
                    // page_sum reaches 255 * PageSize only when every byte is 0xFF, since no byte
                    // exceeds 255.
                    for (int i = 0; i < PageSize; i++)
                    {
                        page_sum += binarycode[this.PageSize * iPageIdx + i];
                        page[i] = binarycode[this.PageSize * iPageIdx + i];
                    }

                    // All-0xFF pages are skipped, but the last page is always written, since only
                    // it carries LAST_PAGE_KEY in WritePage.
                    if (((long)page_sum != 255L * PageSize) || (iPageIdx == page_count - 1))
                    {
                        repeat_packet_count = 0;
                        UpdateStatusLog("loading...", 0);

                        // Page address, for example with start 0x1000 and PageSize 256: page 3
                        // gives 0x1000 + 384 in 32-bit hex format and 0x1000 + 768 otherwise.
                        // BitConverter yields its bytes little-endian.
                        if (hexformat_32bit)
                            address = BitConverter.GetBytes(start_address + (ulong)(iPageIdx * (this.PageSize / 2)));
                        else
                            address = BitConverter.GetBytes(start_address + (ulong)(iPageIdx * (this.PageSize)));
                        
                        packet_size = this.PacketSize;

                        // Sends PageSize / PacketSize packets numbered from 0, each followed by a
                        // status read.
                        for (int i = 0; i < (PageSize / packet_size); i++)
                        {
                            for (int ii = 0; ii < packet_size; ii++)
                            {
                                data[ii] = binarycode[this.PageSize * iPageIdx + packet_size * i + ii];
                            }
                            if (!SendData((byte)i, data))
                            {
                                return false;
                            }
                            status_ok = GetBldStatus();
                            if (status_ok != BLD_STATUS_IDLE)
                            {
                                // Only status 516 repeats the packet, with i-- cancelling the
                                // loop's increment. The third 516 in a row for the same packet
                                // fails the upload. Other non-idle values let the loop go on to
                                // the next packet.
                                if (status_ok == BLD_STATUS_ERROR + BLD_STATUS_WRITE_RESEND_LAST_DATA)
                                {
                                    i--;
                                    repeat_packet_count++;
                                    UpdateStatusLog(Messages.sStatusFail, 1);
                                    if (repeat_packet_count > 2)
                                        return (false);
                                }
                            }
                            else
                            {
                                repeat_packet_count = 0;
                            }
                        }
                        
                        // Every page but the last is written with flag 0, and the last carries
                        // LAST_PAGE_KEY. Both pass the CRC16 of the whole page.
                        if (iPageIdx < page_count - 1)
                        {
                            if (!WritePage(address, this.CRC16(page, page.Length), false))
                            {
                                return false;
                            }
                        }
                        else if (!WritePage(address, this.CRC16(page, page.Length), true))
                        {
                            return false;
                        }

                        // After the write, the bootloader gets 400 ms and must then report idle,
                        // otherwise the upload fails.
                        Thread.Sleep(400);
                        if (GetBldStatus() != BLD_STATUS_IDLE)
                        {
                            return (false);
                        }
                        UpdateStatusLog(Messages.sStatusSucces, 1);
                    }
                    else
                    {
                        UpdateStatusLog("skipped, no data...", 1);
                    }

                    // Progress uses the index before it is incremented, so with 4 pages the bar
                    // shows 0, 25, 50 and 75. Once the index equals page_count, the exit step
                    // follows.
                    pbar_log.Value = iPageIdx * 100 / page_count;
                    iPageIdx++;

                    if (page_count == iPageIdx)
                    {
                        eState = eStateUpload.eStateExitBld;
                        MessageBox.Show("Uploading has been done succesfully", "Info", MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                    break;
                case eStateUpload.eStateExitBld:
                    Thread.Sleep(300);
                    UpdateStatusLog("Jumping to application...", 0);
                    // The same jump command is sent again to leave the bootloader; no reply is
                    // awaited, since its table entry has reply length 0.
                    if (!this.JumpToBld())
                    {
                        return (false);
                    }

                    DateTime now = DateTime.Now;
                    DateTime send_time = now.AddMilliseconds(2000);

                    // Public completion flag. The finished state then makes tmrUpload_Tick stop
                    // the timer.
                    this.UploadingComplete = true;
                    eState = eStateUpload.eStateUploadFinished;
                    break;
                case eStateUpload.eStateUploadFinished:

                    break;
            }
            return true;
        }
		
        /// <summary>
        /// Arguments are the low and high bytes of JUMP_BLD_KEY and the subdevice address.
        /// IgnoreAck is set only for this send and cleared on both outcomes. The result only says
        /// whether SendBldCommand reported the frame sent.
        /// </summary>
        public bool JumpToBld()
        {
            byte[] data = new byte[BLD_SEND_DATA_LEN];
            ProtocolCAN.IgnoreAck = true;
            data[0] = JUMP_BLD_KEY & 0xFF;
            data[1] = JUMP_BLD_KEY >> 8;
            data[2] = SubDeviceAddr;
            byte[] rxdata = null;
            if (SendBldCommand((byte)BldCmdId.BLD_JUMP_TO_BLD, data, out rxdata))
            {
                ProtocolCAN.IgnoreAck = false;
                return true;
            }
            else
            {
                ProtocolCAN.IgnoreAck = false;
                return false;
            }
        }

        /// <summary>
        /// Reply layout: byte 1 holds major and minor version in its high and low nibbles, byte 2
        /// the packet size, bytes 3 and 4 the page size low byte first, and byte 5 the spec
        /// revision. For example, bytes 0x12, 0x04, 0x00, 0x01 give version 1.2, packets of 4 bytes
        /// and pages of 256 bytes. Zero sizes are rejected because UploadFW divides by both.
        /// </summary>
        public bool GetBldInfo()
        {
            byte[] rxdata = null;

            if (SendBldCommand((byte)BldCmdId.BLD_GET_INFO, null, out rxdata))
            {
                BldMajorVer = (rxdata[1] & 0xF0) >> 4;
                BldMinorVer = rxdata[1] & 0x0F;
                PacketSize = rxdata[2];
                PageSize = (int)rxdata[3] + (int)rxdata[4] * 256;
                SupportedSpecRev = rxdata[5];
                if(PacketSize == 0 || PageSize == 0)
                {
                    MessageBox.Show("Wrong bootloader information read from bootloader", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    return false;
                }
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Builds the status word from reply bytes 1 and 2, high byte first, so 0x02 and 0x04 give
        /// 516. 0xFFFF means a send failure or no reply within the timeout, and never equals idle.
        /// </summary>
        public int GetBldStatus()
        {
            byte[] rxdata = null;

            if (SendBldCommand((byte)BldCmdId.BLD_GET_STATUS, null, out rxdata))
            {
                if (rxdata != null)
                {
                    return rxdata[1] * 256 + rxdata[2];
                }
                else
                {
                    return 0xFFFF;
                }
            }
            else
            {
                return 0xFFFF;
            }
        }

        /// <summary>
        /// Reads one frame from the local ring filled by ReceivedBldReply, not from CAN_Master, so
        /// each call consumes at most one frame. It sets BootMode and returns true only when byte 0
        /// is BLD_PS_MODE's code, bytes 1 and 2 are 0x88 and 0x11 (the low and high bytes of
        /// 0x1188, equal to BOOT_MODE_KEY) and byte 3 is SubDeviceAddr. A matching code with other
        /// bytes clears BootMode.
        /// </summary>
        public bool GetPSMode()            
        {
            ProtocolCAN.CANMessage data = new ProtocolCAN.CANMessage();

            if (this.GetRxedEvent(ref data))
            {
                if (data.data[0] == BldCmds[(int)BldCmdId.BLD_PS_MODE].cmd_code)
                {
                    if ((data.data[1] == 0x88) && (data.data[2] == 0x11) && (data.data[3] == SubDeviceAddr))
                    {
                        BootMode = true;
                        return true;
                    }
                    else
                    {
                        BootMode = false;
                        return false;
                    }
                }
                else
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
        /// Sends CLR_FLASH_KEY low byte first. No reply is awaited, so true only means the frame
        /// was sent; UploadFW polls the status to see the erase finish.
        /// </summary>
        public bool ClearFlash()
        {
            byte[] rxdata = null;

            byte[] data = new byte[2];
            data[0] = CLR_FLASH_KEY & 0xFF;
            data[1] = CLR_FLASH_KEY >> 8;

            if (SendBldCommand((byte)BldCmdId.BLD_CMD_CLEAR_FLASH, data, out rxdata))
            {
                return true;
            }
            else
            {
                return false;
            }
        }


        /// <summary>
        /// The payload is the packet number, the packet bytes and a CRC8 over those two parts, and
        /// SendBldCommand puts the command code in front. With PacketSize 4 that is 1 + 4 + 1 = 6
        /// bytes after the code, filling the DLC of 7 set in UploadFW.
        /// </summary>
        public bool SendData(byte packet_number, byte[] packet_data)
        {
            byte[] rxdata = null;
            byte[] header = new byte[1];
            header[0] = packet_number;
            byte[] data = new byte[header.Length + packet_data.Length + 1];
            System.Buffer.BlockCopy(header, 0, data, 0, header.Length);
            System.Buffer.BlockCopy(packet_data, 0, data, header.Length, packet_data.Length);

            data[header.Length + packet_data.Length + 1 - 1] = (byte)CRC8(data, header.Length + packet_data.Length + 1 - 1);

            if (SendBldCommand((byte)BldCmdId.BLD_CMD_SEND_DATA, data, out rxdata))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Copies five address bytes, then overwrites byte 4 with the CRC16 low byte. The arguments
        /// are thus address bytes 0 to 3 little-endian, the CRC low and high bytes, and the
        /// last-page flag: 7 bytes behind the command code.
        /// </summary>
        public bool WritePage(byte[] memory_adress, UInt16 CRC16, bool bLastPage)
        {
            byte[] rxdata = null;
            byte[] data = new byte[7];
            Array.Copy(memory_adress, data, data.Length - 2);
            data[data.Length - 3] = (byte)(CRC16 & 0xFF);
            data[data.Length - 2] = (byte)((CRC16 >> 8) & 0xFF);
            if (bLastPage == true)
            {
                data[data.Length - 1] = (byte)(LAST_PAGE_KEY);
            }
            else
            {
                data[data.Length - 1] = 0;
            }

            if (SendBldCommand((byte)BldCmdId.BLD_CMD_WRITE_PAGE, data, out rxdata))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Writes the command code into byte 0 of the table entry's message and the arguments after
        /// it, so the arguments must fit the message's data length minus one. Source and
        /// destination addresses come from UploaderAddr and DeviceAddr on each call. For commands
        /// with a reply length above 0, it pumps the dispatcher and reads CAN_Master's buffer for
        /// at most 2 s until a frame whose first byte is the command code arrives. It then copies
        /// DLC bytes into rxdata.
        /// </summary>
        public bool SendBldCommand(byte bldcmd_id, byte[] data, out byte[] rxdata)
        {
            int i;
            int rxData_i = 0;
            ProtocolCAN.CANCmd bldcmd = BldCmds[bldcmd_id];
            ProtocolCAN.CANMessage RxMsg = new ProtocolCAN.CANMessage();
            RxMsg.data = new byte[8];
            byte[] txdata = new byte[30];
            byte[] temp_txdata = new byte[0];
            byte[] temp_rxdata = new byte[30];
            
            if (bldcmd.response_len > 0)
            {
                temp_rxdata = new byte[bldcmd.response_len];
            }
            rxdata = new byte[bldcmd.response_len];
            Array.Resize(ref rxdata, bldcmd.response_len);
            i = 0;


            bldcmd.msg.data[rxData_i] = bldcmd.cmd_code;
            if (data != null)
            {
                for (i = 0; i < data.Length; i++)
                {
                    bldcmd.msg.data[++rxData_i] = data[i];
                }
            }

            
            DateTime now = DateTime.Now;
            DateTime responseTimeoutExpirationTime = now.AddMilliseconds(2000);


            bldcmd.msg.CAN_ID.SA = this.UploaderAddr;
            bldcmd.msg.CAN_ID.DA = this.DeviceAddr;
            if (CAN_Master.SendMessage(bldcmd.msg) == true)
            {

                // rxdata has the table's reply length, so 0 means no wait and a bare true.
                if (rxdata.Length > 0)
                {
                    do
                    {

                        if (DateTime.Now > responseTimeoutExpirationTime)
                        {
                            return false;
                        }
                        
                        DoEvents();
                        CAN_Master.ReadBuffers(0, ref RxMsg);
                    }
                    while (RxMsg.data[0] != bldcmd.cmd_code);



                    for (i = 0; i < RxMsg.DLC; i++)
                    {
                        rxdata[i] = RxMsg.data[i];
                    }
                }
                return true;
            }
            else
            {
                // A failed send shows the same error box whatever the arguments and returns false.
                if (data != null)
                {
                    int data_len = data.Length;
                    MessageBox.Show("Error occur during sending bootload command", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }
                else
                {
                    MessageBox.Show("Error occur during sending bootload command", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }
                return false;
            }
        }

        /// <summary>
        /// Tick handler of TimeOut; like tmrUpload's handler, it runs on the dispatcher thread,
        /// where UploadFW reads the flag and the counter.
        /// </summary>
        private void OnTimedOutEvent(object sender, EventArgs e)
        {
            iTimerS++;
            bTimerTickElapsed = true;
        }

        /// <summary>
        /// CRC-8 with polynomial 0x07 and initial value 0, processed most significant bit first
        /// with no final XOR. The mask after each byte drops bits shifted past bit 7. Only the
        /// first datalength bytes count, which SendData sets to exclude the CRC slot itself.
        /// </summary>
        public int CRC8(byte[] data, int datalength)
        {
            int crc = 0;

            for (int i = 0; i < datalength; i++)
            {
                crc = crc ^ (data[i] & 0xFF);

                for (int ii = 0; ii < (int)8; ii++)
                {
                    if ((crc & 0x80) != 0)
                    {
                        crc = crc << 1;
                        crc = crc ^ 0x07;
                    }
                    else
                    {
                        crc = crc << 1;
                    }
                }
                crc = crc & 0xFF;
            }

            return crc;

        }

        /// <summary>
        /// CRC-16 with polynomial 0x1021 and initial value 0xFFFF, most significant bit first, with
        /// no final XOR. Each byte enters the high half, and the UInt16 casts drop the bit shifted
        /// out. An empty input returns 0xFFFF.
        /// </summary>
        public UInt16 CRC16(byte[] data, int datalength)
        {
            UInt16 crc = 0xffff;

            for (int i = 0; i < datalength; i++)
            {
                crc = (UInt16)(crc ^ ((data[i] & 0xFF) << 8));

                for (int ii = 0; ii < (int)8; ii++)
                {
                    if ((crc & 0x8000) != 0)
                    {
                        crc = (UInt16)(crc << 1);
                        crc = (UInt16)(crc ^ 0x1021);
                    }
                    else
                    {
                        crc = (UInt16)(crc << 1);
                    }
                }
            }
            return (crc);

        }

        /// <summary>
        /// new_line 1 ends the line; any other value appends inline, which lets a step's text and
        /// its later result share a line. It touches a TextBox, so it must run on that control's UI
        /// thread.
        /// </summary>
        public void UpdateStatusLog(string text, byte new_line)
        {
            if (new_line == 1)
            {
                text += System.Environment.NewLine;
            }
            this.tb_log.AppendText(text);
            this.tb_log.ScrollToEnd();
        }

        /// <summary>
        /// Stores a copy of the frame in the head slot and advances the head, wrapping to 0 at
        /// BuffSize (100 from the constructor).
        /// </summary>
        public void AddRxedEvent(ProtocolCAN.CANMessage Msg)
        {
            RxCANMsgBuff.CANMsgsBuffer[RxCANMsgBuff.BuffHeadPtr].CAN_ID = Msg.CAN_ID;
            RxCANMsgBuff.CANMsgsBuffer[RxCANMsgBuff.BuffHeadPtr].DLC = Msg.DLC;
            RxCANMsgBuff.CANMsgsBuffer[RxCANMsgBuff.BuffHeadPtr].data = new Byte[Msg.DLC];
            Array.Copy(Msg.data, RxCANMsgBuff.CANMsgsBuffer[RxCANMsgBuff.BuffHeadPtr].data, Msg.data.Length);

            RxCANMsgBuff.BuffHeadPtr++;
            if (RxCANMsgBuff.BuffHeadPtr == RxCANMsgBuff.BuffSize)
            {
                RxCANMsgBuff.BuffHeadPtr = 0;
            }
        }

        /// <summary>
        /// Returns false when tail equals head, meaning nothing is unread. Otherwise it copies the
        /// oldest frame into Msg and advances the tail with the same wrap as AddRxedEvent.
        /// </summary>
        public bool GetRxedEvent(ref ProtocolCAN.CANMessage Msg)
        {
            if (RxCANMsgBuff.BuffTailPtr != RxCANMsgBuff.BuffHeadPtr)
            {
                Msg.CAN_ID = RxCANMsgBuff.CANMsgsBuffer[RxCANMsgBuff.BuffTailPtr].CAN_ID;
                Msg.DLC = RxCANMsgBuff.CANMsgsBuffer[RxCANMsgBuff.BuffTailPtr].DLC;
                Msg.data = new Byte[RxCANMsgBuff.CANMsgsBuffer[RxCANMsgBuff.BuffTailPtr].DLC];
                Array.Copy(RxCANMsgBuff.CANMsgsBuffer[RxCANMsgBuff.BuffTailPtr].data, Msg.data, RxCANMsgBuff.CANMsgsBuffer[RxCANMsgBuff.BuffTailPtr].data.Length);


                RxCANMsgBuff.BuffTailPtr++;
                if (RxCANMsgBuff.BuffTailPtr == RxCANMsgBuff.BuffSize)
                {
                    RxCANMsgBuff.BuffTailPtr = 0;
                }
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Expects at least 20 bytes: bytes 8 to 11 are the CAN ID big-endian, so 0x12, 0x34, 0x56,
        /// 0x78 give 0x12345678, and bytes 12 to 19 are the eight data bytes. The frame goes to
        /// CAN_Master's buffers, where SendBldCommand looks for replies, and to the local ring read
        /// by GetPSMode. Always returns true.
        /// </summary>
        public bool ReceivedBldReply(byte[] baRxData)
        {
            uint ulCanId;
            byte[] data = new byte[baRxData.Length];

            ulCanId = (uint)(baRxData[11] + ((int)baRxData[10] << 8) + ((int)baRxData[9] << 16) + ((int)baRxData[8] << 24));
            System.Array.Copy(baRxData, 4, data, 0, 8);

            ProtocolCAN.CANMessage Msg = new ProtocolCAN.CANMessage();
            Msg.data = new Byte[8];
            Msg.CAN_ID.can_id = ulCanId;
            Msg.DLC = 8;
            System.Array.Copy(baRxData, 12, Msg.data, 0, 8);
            CAN_Master.WriteBuffers((uint)ulCanId,Msg.data, 8);
            AddRxedEvent(Msg);

            return true;
        }

        /// <summary>
        /// Packs the CAN ID big-endian into bytes 0 to 3, followed by eight data bytes, and hands
        /// the 12 bytes to the serial link with bDevSciAddr. baData needs at least 8 bytes. Always
        /// returns true.
        /// </summary>
        public bool Write(byte bDLC, byte[] baData, uint ulCanId, bool waitReply)
        {
            int iData_i = 0;

            byte[] buffer_data = new byte[12];
            buffer_data[iData_i++] = (byte)((ulCanId >> 24) & 0xFF);
            buffer_data[iData_i++] = (byte)((ulCanId >> 16) & 0xFF);
            buffer_data[iData_i++] = (byte)((ulCanId >> 8) & 0xFF);
            buffer_data[iData_i++] = (byte)((ulCanId >> 0) & 0xFF);

            System.Array.Copy(baData, 0, buffer_data, iData_i, 8);

            SerialCom_LORBEBEX_01.TxMsg_WriteBootloaderPowerModule(this.bDevSciAddr, buffer_data, waitReply);
            return true;
        }

        /// <summary>
        /// Stops the timer while UploadFW runs, so the DoEvents calls inside a step cannot start
        /// another tick. It restarts the timer unless the step failed or the state is finished.
        /// </summary>
        void tmrUpload_Tick(object sender, EventArgs e)
        {
            tmrUpload.Stop();

            if (UploadFW(ref baHexFileAsBinary, ulStartAddr) == false)
            {
                tmrUpload.IsEnabled = false;
                UpdateStatusLog("New firmware upload process failed...", 0);
                tmrUpload.Stop();
                return;
            }

            if (eState == eStateUpload.eStateUploadFinished)
            {
                tmrUpload.Stop();
            }
            else
            {
                tmrUpload.Start();
            }

            return;
        }
    }
}
