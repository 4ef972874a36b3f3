/*
 * Uploads a firmware image to a device bootloader over a CAN-style command protocol, with frames
 * carried over a serial link. OpenHexFile loads the image and its start address. StartFWUpload
 * only resets the state and enables tmrUpload. Each tick then calls UploadFW, which runs one step
 * of the state machine: jump to the bootloader, read its info, clear flash, poll until clearing
 * finishes, write one page per tick, then jump out. Every command goes through SendBldCommand,
 * which fills a shared template from BldCmds and waits for the reply that ReceivedBldReply pushes
 * into CAN_Master's buffers.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Controls;
using System.Windows.Threading;

namespace JalraRen.LORBEBEX_01
{
    /// <summary>
    /// Holds the upload state between timer ticks, so the fields below describe progress through
    /// one upload and must not be shared between concurrent uploads.
    /// </summary>
    public class Bootloader_LORBEBEX_01_PowerModule
    {
        /// <summary>
        /// Filled by OpenHexFile and passed by ref to UploadFW on each tick, so the 0xFF padding
        /// added while clearing flash replaces the array this field holds.
        /// </summary>
        public byte[] baHexFileAsBinary;
        /// <summary>
        /// Both controls must be assigned before an upload starts, because UpdateStatusLog and
        /// UploadFW dereference them without checks.
        /// </summary>
        public TextBox tb_log;
        public ProgressBar pbar_log;

        /// <summary>
        /// These flags sit in the high byte of the 16-bit value GetBldStatus builds, and the group
        /// below sits in the low byte; a resend request therefore reads as 0x200 | 0x4 = 0x204.
        /// </summary>
        private const int BLD_STATUS_IDLE = 0;
        private const int BLD_STATUS_BUSY = 0x100;
        private const int BLD_STATUS_ERROR = 0x200;
        private const int BLD_STATUS_APPMODE = 0x400;

        private const int   BLD_STATUS_OK = 0;
        private const int   BLD_STATUS_CLR_FLASH_ERROR = 0x1;
        private const int   BLD_STATUS_WRITE_PAGE_OK = 0x2;
        private const int   BLD_STATUS_WRITE_RESEND_LAST_DATA = 0x4;
        
        public bool BootMode = false;
        /// <summary>
        /// Ticks once per second while flash is being cleared; OnTimedOutEvent counts the seconds
        /// in iTimerS and raises bTimerTickElapsed for the clearing state to consume.
        /// </summary>
        public DispatcherTimer TimeOut = new DispatcherTimer();
        private bool bTimerTickElapsed = false;
        private int iTimerS = 0;

        /// <summary>
        /// Drives UploadFW with a 1 ms interval; the tick handler stops it before each step and
        /// restarts it afterwards.
        /// </summary>
        public DispatcherTimer tmrUpload;
        public DispatcherTimer tmrBldCmdTimeOut;

        /// <summary>
        /// Each value is also the index of its entry in BldCmds, so the two lists must stay in the
        /// same order.
        /// </summary>
        public enum BldCmdId
        {
            BLD_JUMP_TO_BLD = 0,
            BLD_CMD_CLEAR_FLASH = 1,
            BLD_CMD_SEND_DATA = 2,
            BLD_CMD_WRITE_PAGE = 3,
            BLD_GET_INFO = 4,
            BLD_GET_STATUS = 5,
            BLD_PS_MODE = 6
        };

        /// <summary>
        /// These five values are filled only from the GetBldInfo reply and size the packets and
        /// pages of the write phase.
        /// </summary>
        private int _bldMajorVer = 0;
        private int _bldMinorVer = 0;
        private int _packetSize = 0;
        private int _pageSize = 0;
        private int _supportedSpecRev = 0;
        private bool _uploadingComplete = false;
        /// <summary>
        /// Static ring buffer shared by every instance and replaced by each constructor call;
        /// AddRxedEvent writes at the head and GetRxedEvent reads at the tail.
        /// </summary>
        public static CAN_Master.CANMessageBuff RxCANMsgBuff;
        private int bldStatus = 0;

        /// <summary>
        /// SendBldCommand uses UploaderAddr as the source and DeviceAddr as the destination of
        /// every command; DeviceAddr switches to BootloaderAddr after the jump.
        /// </summary>
        private byte _subDeviceAddr = 0;
        private byte _deviceAddr = 0;
        private byte _bootloaderAddr = 0;
        private byte _uploaderAddr = 0;
        private byte _bDevSciAddr = 0;

        private static System.Timers.Timer UploaderTimeoutTimer = new System.Timers.Timer(100);
        /// <summary>
        /// page_count and iPageIdx persist across ticks so that each eStateWriteFlash call sends
        /// the next page.
        /// </summary>
        private int page_count = 0;
        private int iPageIdx = 0;
        /// <summary>
        /// Filled with BitConverter.GetBytes of a ulong, so it holds 8 bytes in machine byte order;
        /// WritePage sends the first four.
        /// </summary>
        private byte[] address = new byte[4];
        /// <summary>
        /// Counts consecutive resend requests for one packet; the write loop aborts when it passes
        /// 2.
        /// </summary>
        private int repeat_packet_count = 0;
        /// <summary>
        /// Set by BinaryFile.ReadBinaryFile; when true, each page advances the target address by
        /// half the page size instead of the full size.
        /// </summary>
        public bool hexformat_32bit = false;

        public const int JUMP_BLD_KEY = 0x3345;
        /// <summary>
        /// Sent low byte first by ClearFlash, giving the bytes 0x5A then 0xA5.
        /// </summary>
        public const int CLR_FLASH_KEY = 0xA55A;
        public const int BOOT_MODE_KEY = 0x1188;
        /// <summary>
        /// Placed in the last byte of the final WritePage command to mark the final page.
        /// </summary>
        public const int LAST_PAGE_KEY = 0xA5;
        /// <summary>
        /// Added to PacketSize to size the SEND_DATA frame after GetBldInfo.
        /// </summary>
        public const byte BLD_SEND_DATA_LEN = 3;

        private bool _bRxMsgExecuteThreadEnable = false;

        /// <summary>
        /// States run in declaration order; only eStateClearingFlash and eStateWriteFlash stay put
        /// across several ticks.
        /// </summary>
        private enum eStateUpload
        {
            eStateJumpToBld = 0,
            eStateGetBldInfo,
            eStateClearFlash,
            eStateClearingFlash,
            eStateWriteFlash,
            eStateExitBld,
            eStateUploadFinished
        };

        private eStateUpload eState;
        /// <summary>
        /// Start address from the hex file, passed to UploadFW as the base of every page address.
        /// </summary>
        private ulong ulStartAddr;

        /// <summary>
        /// Invokes an empty delegate synchronously at Background priority, so the dispatcher first
        /// runs pending work of higher priority, such as input and rendering. This keeps the window
        /// responsive during SendBldCommand's reply polling. It needs a running WPF Application.
        /// </summary>
        public static void DoEvents()
        {
            System.Windows.Application.Current.Dispatcher.Invoke(
                DispatcherPriority.Background,
                new ThreadStart(() => { })
            );
        }

        public int BldMajorVer
        {
            set { _bldMajorVer = value; }
            get { return _bldMajorVer; }
        }

        public int BldMinorVer
        {
            set { _bldMinorVer = value; }
            get { return _bldMinorVer; }
        }

        public byte SubDeviceAddr
        {
            set { _subDeviceAddr = value; }
            get { return _subDeviceAddr; }
        }

        public byte BootloaderAddr
        {
            set { _bootloaderAddr = value; }
            get { return _bootloaderAddr; }
        }

        public byte DeviceAddr
        {
            set { _deviceAddr = value; }
            get { return _deviceAddr; }
        }

        public byte UploaderAddr
        {
            set { _uploaderAddr = value; }
            get { return _uploaderAddr; }
        }

        public int PacketSize
        {
            set { _packetSize = value; }
            get { return _packetSize; }
        }

        public int SupportedSpecRev
        {
            set { _supportedSpecRev = value; }
            get { return _supportedSpecRev; }
        }

        public int PageSize
        {
            set { _pageSize = value; }
            get { return _pageSize; }
        }

        public bool UploadingComplete
        {
            set { _uploadingComplete = value; }
            get { return _uploadingComplete; }
        }

        public byte bDevSciAddr
        {
            set { _bDevSciAddr = value; }
            get { return _bDevSciAddr; }
        }

        /// <summary>
        /// Entries are indexed by BldCmdId and give the id, the command code, a message template
        /// and the reply length. The command code goes in data[0] and is matched against data[0] of
        /// the reply, and a reply length of 0 means no reply is awaited. The templates are shared
        /// and changed in place by each send.
        /// </summary>
        public ProtocolCAN.CANCmd[] BldCmds =
            {
            new ProtocolCAN.CANCmd(0, 0x0c1, new ProtocolCAN.CANMessage(new ProtocolCAN.CANID(6, 0x1EE00u), new byte[8], 8), 0),
            new ProtocolCAN.CANCmd(1, 0x0c2, new ProtocolCAN.CANMessage(new ProtocolCAN.CANID(6, 0x1EE00u), new byte[8], 8), 0),
            new ProtocolCAN.CANCmd(2, 0x0c3, new ProtocolCAN.CANMessage(new ProtocolCAN.CANID(6, 0x1EE00u), new byte[3], 3), 0),
            new ProtocolCAN.CANCmd(3, 0x0c4, new ProtocolCAN.CANMessage(new ProtocolCAN.CANID(6, 0x1EE00u), new byte[8], 8), 0),
            new ProtocolCAN.CANCmd(4, 0x0d1, new ProtocolCAN.CANMessage(new ProtocolCAN.CANID(6, 0x1EE00u), new byte[8], 8), 8),
            new ProtocolCAN.CANCmd(5, 0x0d2, new ProtocolCAN.CANMessage(new ProtocolCAN.CANID(6, 0x1EE00u), new byte[8], 8), 8),
            new ProtocolCAN.CANCmd(6, 0x0d3, new ProtocolCAN.CANMessage(new ProtocolCAN.CANID(6, 0x1FFFFu), new byte[8], 8), 8),
        };

        /// <summary>
        /// The upload timer is started and then disabled at once, so it stays idle until
        /// StartFWUpload sets IsEnabled to true.
        /// </summary>
        public Bootloader_LORBEBEX_01_PowerModule()
        {
            tmrUpload = new DispatcherTimer();
            tmrBldCmdTimeOut = new DispatcherTimer();
            tmrUpload.Tick += new EventHandler(tmrUpload_Tick);
            tmrUpload.Interval = new TimeSpan(0, 0, 0, 0, 1);
            tmrUpload.Start();
            tmrUpload.IsEnabled = false;
            TimeOut.Tick += new EventHandler(OnTimedOutEvent);
            //init rx cyclic buffer
            RxCANMsgBuff = new CAN_Master.CANMessageBuff();
            RxCANMsgBuff.CANMessageBufInit(100);

            UploaderAddr = LAST_PAGE_KEY;
        }

        /// <summary>
        /// On success the image and its start address are stored for the upload and sAppInfo is
        /// empty; on failure sAppInfo carries the error text.
        /// </summary>
        public bool OpenHexFile(string filename, out string sAppInfo)
        {
            BinaryFile binaryfile = new BinaryFile();
            if (binaryfile.ReadBinaryFile(filename, out baHexFileAsBinary, out hexformat_32bit))
            {
                ulStartAddr = binaryfile.StartAddress;

                sAppInfo = "";
                return true;
            }
            else
            {
                sAppInfo = "No Application Info in hex file";

                return false;
            }

        }
        
        /// <summary>
        /// Returns at once; the upload runs later, one state per tick. A sub-device address of 0
        /// makes the jump state address sub-devices 1 to 3 in turn.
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

        #region Bootloader commands execution
        /// <summary>
        /// Runs one state per call and returns false to abort; the timer handler stops on false.
        /// binarycode is passed by ref because the clearing state may pad it to a whole number of
        /// pages.
        /// </summary>
        public bool UploadFW(ref byte[] binarycode, ulong start_address)
        {
            switch (eState)
            {
                case eStateUpload.eStateJumpToBld:
                    pbar_log.Value = 0;
                    UpdateStatusLog("Uploading Subdevice " + SubDeviceAddr.ToString() + Environment.NewLine, 0);
                    UpdateStatusLog("Jumping to bootloader...", 0); 
                    // With receiver address 0, the jump command goes to sub-devices 1, 2 and 3 one
                    // after another, with 1.5 s between them, and both addresses are reset to 0
                    // afterwards.
                    if (ProtocolCAN.ReceiverAddress == 0)
                    {
                        for (byte sd = 0; sd < 3; sd++)
                        {
                            ProtocolCAN.ReceiverAddress = (byte)(sd + 1);
                            SubDeviceAddr = (byte)(sd + 1);
                        if (JumpToBld() == false)
                        {
                            UpdateStatusLog(Messages.sStatusFail, 1);
                            return false;
                        }
                        // From here on, commands are addressed to the bootloader address instead
                        // of the application address.
                        DeviceAddr = BootloaderAddr;
                        Thread.Sleep(1500);
                    }
                    ProtocolCAN.ReceiverAddress = 0x00;
                    SubDeviceAddr = 0x00; 
            }
                    else
                    {
                        if (JumpToBld() == false)
                        {
                            UpdateStatusLog(Messages.sStatusFail, 1);
                            return false;
                        }
                        DeviceAddr = BootloaderAddr;
                        Thread.Sleep(1500);
                    }
                    //begin timeout timer
                    DateTime jumpTimeOut = DateTime.Now;
                    jumpTimeOut = jumpTimeOut.AddMilliseconds(10000); //10s timeout

                    UpdateStatusLog(Messages.sStatusSucces, 1);
                    Thread.Sleep(1000);
                    UpdateStatusLog("Get Bootloader Status...", 0);

                    //potreban je ovaj dodatni query. U suprotnom, sledeca komanda getInfo nece pojesti ispravan odgovor
                    if (GetBldStatus() != 0)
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
                    if (GetBldInfo() != true)
                    {
                        UpdateStatusLog(Messages.sStatusFail, 1);
                        return false;
                    }
                    else
                    {
                        UpdateStatusLog(Messages.sStatusSucces, 1);
                    }

                    UpdateStatusLog("   Bootloader firmware revision :" + BldMajorVer.ToString() + "." + BldMinorVer.ToString(), 1);
                    UpdateStatusLog("   Packet Size : " + PacketSize.ToString() + " bytes ", 1);
                    UpdateStatusLog("   Page Size : " + PageSize.ToString() + " bytes ", 1);
                    UpdateStatusLog("   Supported Spec Rev : " + SupportedSpecRev.ToString(), 1);

                    eState = eStateUpload.eStateClearFlash;

                    // Pages are sent as whole packets, so the page size must divide evenly; for
                    // example, 256 / 8 gives 32 packets per page. Otherwise the upload aborts
                    // here.
                    if (PageSize % PacketSize != 0)
                        return false;

                    // The SEND_DATA frame becomes the command code plus packet number, data and
                    // CRC; with PacketSize 5, DLC = 3 + 5 = 8.
                    BldCmds[(int)BldCmdId.BLD_CMD_SEND_DATA].msg.DLC = (byte)(BLD_SEND_DATA_LEN + PacketSize);
                    BldCmds[(int)BldCmdId.BLD_CMD_SEND_DATA].msg.data = new byte[BldCmds[(int)BldCmdId.BLD_CMD_SEND_DATA].msg.DLC];

                    break;

                case eStateUpload.eStateClearFlash:
                    UpdateStatusLog("Start to clearing application part of flash memory ...", 0);
                    if (ClearFlash())
                    {
                        UpdateStatusLog(Messages.sStatusSucces, 1);
                        UpdateStatusLog("Clearing (it can take few seconds)...", 0);
                        // Arms the one-second poll: the clearing state checks status once per tick
                        // of TimeOut and gives up after 30 ticks, about 30 seconds.
                        TimeOut.Interval = new TimeSpan(0, 0, 0, 1, 0);
                        TimeOut.Start();
                        iTimerS = 0; 

                        Thread.Sleep(1000);
                        
                        eState = eStateUpload.eStateClearingFlash;
                    }
                    else
                    {
                        return false;
                    }
                    
                    break;
                case eStateUpload.eStateClearingFlash:
                    // tmrUpload calls this state every millisecond, but work is done only when the
                    // one-second flag has been raised.
                    if (bTimerTickElapsed == true){
                        bTimerTickElapsed = false;
                        if (iTimerS < 30)
                        {
                            // Relaxes reply checking while the device is busy clearing; it is set
                            // back to false only after the clear succeeds.
                            ProtocolCAN.IgnoreWrongReplay = true;
                            bldStatus = GetBldStatus();
                            if (bldStatus == BLD_STATUS_OK)
                            {
                                TimeOut.Stop();
                                UpdateStatusLog(Messages.sStatusSucces, 1);

                                // Pads the image to whole pages with 0xFF. For example, length
                                // 1000 with PageSize 256 gives page_count 3 and a remainder of
                                // 232, so the array grows to 1024 bytes and page_count becomes 4.
                                page_count = (int)binarycode.Length / PageSize;
                                if (binarycode.Length % PageSize != 0)
                                {
                                    int old_length = binarycode.Length;
                                    Array.Resize(ref binarycode, PageSize * (page_count + 1));
                                    for (int i = old_length; i < binarycode.Length; i++)
                                    {
                                        binarycode[i] = 0xFF;
                                    }
                                    page_count++;
                                }
                                iPageIdx = 0;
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
                            UpdateStatusLog(Messages.sStatusFail, 1);
                            TimeOut.Stop();
                            return false;
                        }
                    }

                    break;

                case eStateUpload.eStateWriteFlash:
                    // Sends one page per call: its packets first, then a WritePage command with
                    // the page's CRC16.
                    byte[] tmp_packetdata = new byte[PacketSize];
                    byte[] tmp_pagedata = new byte[PageSize];
                    int bldstatus;
                    ulong sum_byte = 0;
                    UpdateStatusLog("Page " + iPageIdx + "...", 0);

                    for (int i = 0; i < PageSize; i++)
                    {
                        sum_byte = sum_byte + binarycode[(PageSize * iPageIdx) + i];
                        tmp_pagedata[i] = binarycode[(PageSize * iPageIdx) + i];
                    }

                    // The sum equals 0xFF times PageSize only when every byte is 0xFF, and such
                    // pages are skipped. The final page is always sent so the bootloader receives
                    // the last-page marker.
                    if ((sum_byte != ((ulong)0xFF * (ulong)PageSize)) || (iPageIdx == page_count - 1))
                    {
                        repeat_packet_count = 0;
                        UpdateStatusLog("loading...", 0);
                        // For example, with PageSize 256 and page 3, the 32-bit format gives start
                        // + 384; otherwise it gives start + 768.
                        if (hexformat_32bit)
                            address = BitConverter.GetBytes(start_address + (ulong)((iPageIdx) * (PageSize / 2)));
                        else
                            address = BitConverter.GetBytes(start_address + (ulong)((iPageIdx) * (PageSize)));
                        for (int i = 0; i < (PageSize / PacketSize); i++)
                        {
                            for (int j = 0; j < PacketSize; j++)
                                tmp_packetdata[j] = binarycode[(PageSize * iPageIdx) + (PacketSize * i) + j];
                            if (!SendData((byte)i, tmp_packetdata))
                                return false;

                            bldstatus = GetBldStatus();

                            // Only a status of exactly 0x204 repeats the same packet, by stepping
                            // i back. A third consecutive repeat aborts. Other non-OK values
                            // neither repeat nor reset the count.
                            if (bldstatus != BLD_STATUS_OK)
                            {
                                if (bldstatus == (BLD_STATUS_WRITE_RESEND_LAST_DATA | BLD_STATUS_ERROR))
                                {
                                    i--;
                                    repeat_packet_count++;
                                    UpdateStatusLog(Messages.sStatusFail, 1); ;

                                    if (repeat_packet_count > 2)
                                        return false;
                                }
                            }
                            else
                            {
                                repeat_packet_count = 0;
                            }
                        }


                        // The last-page marker is set only on the final page.
                        if (iPageIdx < page_count - 1)
                        {
                            if (!WritePage(address, CRC16(tmp_pagedata, tmp_pagedata.Length), false))
                            {
                                return false;
                            }
                        }
                        else
                        {
                            if (!WritePage(address, CRC16(tmp_pagedata, tmp_pagedata.Length), true))
                            {
                                return false;
                            }
                        }

                        Thread.Sleep(400);

                        // After a 400 ms pause, the device must report status 0 for the page to
                        // count as written.
                        if (GetBldStatus() != BLD_STATUS_OK)
                        {
                            return false;
                        }

                        UpdateStatusLog(Messages.sStatusSucces, 1);
                    }
                    else
                    {
                        UpdateStatusLog("skipped, no data...", 1);
                    }

                    // Computed before the index advances, so with 4 pages the bar shows 0, 25, 50
                    // and 75.
                    pbar_log.Value = (iPageIdx * 100) / page_count;

                    iPageIdx++;
                    // The message box is modal, so the next state waits until the user closes it.
                    if (page_count == iPageIdx)
                    {
                        eState = eStateUpload.eStateExitBld;
                        System.Windows.MessageBox.Show("Uploading has been done succesfully", "Info", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
                    }
                    break;

                case eStateUpload.eStateExitBld:
                    Thread.Sleep(300);
                    UpdateStatusLog("Jumping to application...", 0);
                    // The same jump command used on entry is sent here to leave the bootloader.
                    if (JumpToBld() != true)
                        return false;
                    DateTime exitTimeOut = DateTime.Now;
                    exitTimeOut = exitTimeOut.AddMilliseconds(2000);

                    // eStateUploadFinished tells the tick handler not to restart tmrUpload.
                    UploadingComplete = true;

                    eState = eStateUpload.eStateUploadFinished;
                    break;

                case eStateUpload.eStateUploadFinished:
                    break;
            }

            return true;
        }

        /// <summary>
        /// Sends three bytes: two fixed values and the sub-device address. This command has no
        /// reply length, so success only means it was sent. IgnoreAck is set back to false on both
        /// paths.
        /// </summary>
        public bool JumpToBld()
        {
            byte[] databytes = new byte[3];

            ProtocolCAN.IgnoreAck = true;

            databytes[0] = 0x55;
            databytes[1] = 0x33;
            databytes[2] = SubDeviceAddr;

            byte[] rxdata = null;
            if(SendBldCommand((byte)BldCmdId.BLD_JUMP_TO_BLD, databytes, out rxdata)) {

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
        /// Reply layout: data[1] holds the major version in its high nibble and the minor in its
        /// low nibble (0x23 gives 2.3), data[2] the packet size, and data[3..4] the page size low
        /// byte first (0x00, 0x01 gives 256). A zero packet or page size is rejected.
        /// </summary>
        public bool GetBldInfo()
        {
            byte[] rxdata = null;
            if (SendBldCommand((byte)BldCmdId.BLD_GET_INFO, null, out rxdata))
            {
                BldMajorVer = (rxdata[1] & 0xF0) >> 4;
                BldMinorVer = (rxdata[1] & 0x0F);
                PacketSize = rxdata[2];
                PageSize = (rxdata[3] + rxdata[4] * 256);
                SupportedSpecRev = rxdata[5];
                if ((PacketSize == 0) || (PageSize == 0))
                {
                    System.Windows.MessageBox.Show("Wrong bootloader information read from bootloader", "Error", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                    return false;
                }
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Builds the status high byte first from data[1] and data[2]; for example, 0x02, 0x04
        /// gives 0x204. A failed command yields 0xFFFF, which callers treat as not OK.
        /// </summary>
        public int GetBldStatus()
        {
            byte[] rxdata = null;
            if (SendBldCommand((byte)BldCmdId.BLD_GET_STATUS, null, out rxdata))
            {
                if (rxdata != null)
                {
                    int bldStatus = (rxdata[1] * 0x100) + rxdata[2];

                     return bldStatus;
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
        /// Consumes at most one message from the ring buffer. BootMode changes only when that
        /// message carries the PS_MODE command code, and it becomes true only if bytes 1 to 3 are
        /// 0x88, 0x11 and SubDeviceAddr.
        /// </summary>
        public bool GetPSMode()
        {
            ProtocolCAN.CANMessage rxpsmode = new ProtocolCAN.CANMessage();

            if (GetRxedEvent(ref rxpsmode))
            {
                if (rxpsmode.data[0] == BldCmds[(int)BldCmdId.BLD_PS_MODE].cmd_code)
                {
                    if ((rxpsmode.data[1] == 0x88) && (rxpsmode.data[2] == 0x11) && (rxpsmode.data[3] == SubDeviceAddr))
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
            }

            return false;
        }
        /// <summary>
        /// The command has no reply length, so true means only that the frame was sent.
        /// </summary>
        public bool ClearFlash()
        {
            byte[] rxdata = null;
            byte[] txdata = new byte[2];
            txdata[0] = (byte)(CLR_FLASH_KEY & 0xFF);
            txdata[1] = (byte)((CLR_FLASH_KEY >> 8) & 0xFF);

            if (SendBldCommand((byte)BldCmdId.BLD_CMD_CLEAR_FLASH, txdata, out rxdata) == true)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Builds the packet number, then the data, then a CRC8 over those bytes, for PacketSize +
        /// 2 bytes in all. With PacketSize 5 that is 7 bytes, which follow the command code to fill
        /// the 8-byte frame.
        /// </summary>
        public bool SendData(byte packet_number, byte[] packet_data)
        {
            byte[] rxdata = null;
            byte[] packet_number_bytearray = new byte[1];
            packet_number_bytearray[0] = packet_number;
            byte[] txdata = new byte[packet_number_bytearray.Length + packet_data.Length + 1];

            System.Buffer.BlockCopy(packet_number_bytearray, 0, txdata, 0, packet_number_bytearray.Length);
            System.Buffer.BlockCopy(packet_data, 0, txdata, packet_number_bytearray.Length, packet_data.Length);

            txdata[packet_number_bytearray.Length + packet_data.Length + 1 - 1] 
                = (byte)CRC8(txdata, packet_number_bytearray.Length + packet_data.Length + 1 - 1); //addition of one extra byte crc

            if (SendBldCommand((byte)BldCmdId.BLD_CMD_SEND_DATA, txdata, out rxdata) == true)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Layout: address in bytes 0 to 3, CRC16 low then high in bytes 4 and 5, last-page flag in
        /// byte 6. The copy moves five address bytes, but byte 4 is overwritten by the CRC, so
        /// memory_adress needs at least 5 bytes.
        /// </summary>
        public bool WritePage(byte[] memory_adress, ushort CRC16, bool bLastPage)
        {
            byte[] rxdata = null;
            byte[] txdata = new byte[7];

            Array.Copy(memory_adress, txdata, txdata.Length - 2);

            txdata[4] = (byte)(CRC16 & 0xFF);
            txdata[5] = (byte)(CRC16 >> 8);

            if (bLastPage)
                txdata[6] = LAST_PAGE_KEY;
            else
                txdata[6] = 0x00;

            if (SendBldCommand((byte)BldCmdId.BLD_CMD_WRITE_PAGE, txdata, out rxdata) == true)
                return true;
            else
                return false;
        }

        /// <summary>
        /// The payload is written from data[1] into the shared template, so template bytes past the
        /// payload keep values from earlier sends. When a reply is expected, ReadBuffers is polled
        /// with DoEvents until a message whose first byte is the command code arrives, or until 2 s
        /// pass.
        /// </summary>
        public bool SendBldCommand(byte bldcmd_id, byte[] data, out byte[] rxdata)
        {
            ProtocolCAN.CANCmd BldCmdAct = BldCmds[(int)bldcmd_id];
            ProtocolCAN.CANMessage rxmsg = new ProtocolCAN.CANMessage();
            rxmsg.data = new byte[8];
            int index = 0;

            byte[] str = new byte[30];
            byte[] rx_buf = new byte[]{};

            if (BldCmdAct.response_len > 0)
                rx_buf = new byte[BldCmdAct.response_len];

            rxdata = new byte[BldCmdAct.response_len];
            byte[] index_array = new byte[BldCmdAct.response_len];

            BldCmdAct.msg.data[index] = BldCmdAct.cmd_code;
            if (data != null)
            {
                for (int i = 0; i < data.Length; i++)
                    BldCmdAct.msg.data[++index] = data[i];
            }
            DateTime TimeOut = DateTime.Now;
            TimeOut = TimeOut.AddMilliseconds(2000); //2s timeout

            BldCmdAct.msg.CAN_ID.SA = UploaderAddr;
            BldCmdAct.msg.CAN_ID.DA = DeviceAddr;

            if (CAN_Master.SendMessage(BldCmdAct.msg) == true)
            {
                // Commands with reply length 0 get an empty rxdata and return true once sent.
                if (rxdata.Length != 0)
                {
                    do
                    {
                        if (DateTime.Now > TimeOut)
                        {
                            return false;
                        }

                        DoEvents();

                        CAN_Master.ReadBuffers(0, ref rxmsg);

                    } while (rxmsg.data[0] != BldCmdAct.cmd_code);


                    // Copies DLC bytes into rxdata, whose length is the command's reply length (8
                    // for every command that waits).
                    for (int i = 0; i < rxmsg.DLC; i++)
                    {
                        rxdata[i] = rxmsg.data[i];
                    }
                }
                return true;
            }
            else
            {
                if (data != null)
                {
                    System.Windows.MessageBox.Show("Error occur during sending bootload command", "Error", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                    return false;
                }
                else
                {
                    System.Windows.MessageBox.Show("Error occur during sending bootload command", "Error", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);

                    return false;
                }
            }
        }

        /// <summary>
        /// Runs on each one-second tick of TimeOut, counting the seconds the clearing state allows
        /// and raising its poll flag.
        /// </summary>
        private void OnTimedOutEvent(object sender, EventArgs e)
        {
            iTimerS++;
            bTimerTickElapsed = true;
        }

        #endregion

        /// <summary>
        /// CRC-8 with polynomial 0x07, initial value 0 and no reflection, over the first datalength
        /// bytes; an empty range gives 0.
        /// </summary>
        public int CRC8(byte[] data, int datalength)
        {
            int crc_value = 0;

            for (int i = 0; i < datalength; i++)
            {
                crc_value ^= data[i] & 0xFF; /* XOR byte into least sig. byte of crc */

                for (int j = 8; j > 0; j--)
                {
                    /* Check if the MSB is set (if MSB is 1, then the POLYNOMIAL can divide into the "remainder") */
                    if ((crc_value & 0x80) != 0)
                    {
                        /*00000111 (0x07) is X^8 + X^2 + X + 1. Because the X^8 (the 9 bit) is implied, 
                         * the 8 bit is dropped off a uchar and thereby replaced by the 
                         * 7 right most bits.
                         */
                        crc_value = crc_value << 1;
                        crc_value ^= 0x07; /* Quotient is 1 therefore, XOR the remainder bits with the polynomial */
                    }
                    else
                    {
                        crc_value = crc_value << 1; /* Quotient is 0, therefore no XORing with polynimial,
                                                     * only shift by 1.
                                                     */
                    }
                }
                crc_value &= 0xFF; /* Because the C operator (<<) automatically increases the storage size of the
                                    * result to an int. This clears the high byte of the result, since we only want byte
                                    * sized remainders.
                                    */
            }
            return crc_value; /* The remainder is in essences the CRC */
        }

        /// <summary>
        /// CRC-16 with polynomial 0x1021, initial value 0xFFFF, most significant bit first and no
        /// final XOR, the well-known CCITT-FALSE form; an empty range gives 0xFFFF.
        /// </summary>
        public UInt16 CRC16(byte[] data, int datalength)
        {
            UInt16 crc = 0xFFFF;

            for (int i = 0; i < datalength; i++)
            {
                crc ^= (UInt16)((data[i] & 0xFF) << 8);

                for (int j = 0; j < 8; j++)
                {
                    if ((crc & 0x8000) != 0)
                    {
                        crc = (UInt16)((crc << 1) ^ 0x1021);
                    }
                    else
                    {
                        crc = (UInt16)(crc << 1);
                    }
                }
            }

            return crc;
        }

        /// <summary>
        /// Touches the TextBox directly, so it must run on the UI thread; a new_line of 1 ends the
        /// line.
        /// </summary>
        public void UpdateStatusLog(string text, byte new_line)
        {
            if (new_line == 1)
                text = text + Environment.NewLine;

            tb_log.AppendText(text);
            tb_log.ScrollToEnd();
        }

        /// <summary>
        /// Stores a copy of the message at the head slot, then advances the head, wrapping to 0 at
        /// BuffSize.
        /// </summary>
        public void AddRxedEvent(ProtocolCAN.CANMessage Msg)
        {
            RxCANMsgBuff.CANMsgsBuffer[RxCANMsgBuff.BuffHeadPtr].CAN_ID = Msg.CAN_ID;
            RxCANMsgBuff.CANMsgsBuffer[RxCANMsgBuff.BuffHeadPtr].DLC = Msg.DLC;
            RxCANMsgBuff.CANMsgsBuffer[RxCANMsgBuff.BuffHeadPtr].data = new byte[Msg.DLC];
            System.Array.Copy(Msg.data, (RxCANMsgBuff.CANMsgsBuffer[RxCANMsgBuff.BuffHeadPtr].data), Msg.data.Length);

            RxCANMsgBuff.BuffHeadPtr++;
            if (RxCANMsgBuff.BuffHeadPtr == RxCANMsgBuff.BuffSize)
                RxCANMsgBuff.BuffHeadPtr = 0;
        }

        /// <summary>
        /// Head equal to tail means the buffer is empty and the method returns false; otherwise it
        /// copies the tail entry out and advances the tail with the same wrap.
        /// </summary>
        public bool GetRxedEvent(ref ProtocolCAN.CANMessage Msg)
        {
            if (RxCANMsgBuff.BuffTailPtr != RxCANMsgBuff.BuffHeadPtr)
            {
                Msg.CAN_ID = RxCANMsgBuff.CANMsgsBuffer[RxCANMsgBuff.BuffTailPtr].CAN_ID;
                Msg.DLC = RxCANMsgBuff.CANMsgsBuffer[RxCANMsgBuff.BuffTailPtr].DLC;

                Msg.data = new byte[RxCANMsgBuff.CANMsgsBuffer[RxCANMsgBuff.BuffTailPtr].DLC];
                Array.Copy(RxCANMsgBuff.CANMsgsBuffer[RxCANMsgBuff.BuffTailPtr].data, Msg.data, RxCANMsgBuff.CANMsgsBuffer[RxCANMsgBuff.BuffTailPtr].data.Length);
                
                RxCANMsgBuff.BuffTailPtr++;
                if (RxCANMsgBuff.BuffTailPtr == RxCANMsgBuff.BuffSize)
                    RxCANMsgBuff.BuffTailPtr = 0;

                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Expects at least 20 bytes: the CAN id high byte first in bytes 8 to 11 (0x18, 0xEE,
        /// 0x00, 0x01 gives 0x18EE0001), then 8 data bytes at 12. The frame goes both to
        /// CAN_Master, which SendBldCommand polls, and to the ring buffer, which GetPSMode reads.
        /// </summary>
        public bool ReceivedBldReply(byte[] baRxData)
        {
            UInt32 ulCanId;
            byte[] baData = new byte[baRxData.Length];


            ulCanId = (UInt32)(baRxData[11] + (baRxData[10] << 8) + (baRxData[9] << 16) + (baRxData[8] << 24));
            Array.Copy(baRxData, 4, baData, 0, 8);

            ProtocolCAN.CANMessage _CCANMessageAuxRsp = new ProtocolCAN.CANMessage();
            _CCANMessageAuxRsp.data = new byte[8];
            _CCANMessageAuxRsp.CAN_ID.can_id = ulCanId;
            _CCANMessageAuxRsp.DLC = 8;
            Array.Copy(baRxData, 12, _CCANMessageAuxRsp.data, 0, 8);
            CAN_Master.WriteBuffers(ulCanId, _CCANMessageAuxRsp.data, 8);

            AddRxedEvent(_CCANMessageAuxRsp);

            return true;
        }

        /// <summary>
        /// Packs the CAN id high byte first into bytes 0 to 3 and 8 data bytes after it, the same
        /// order ReceivedBldReply unpacks; baData must hold at least 8 bytes.
        /// </summary>
        public bool Write(byte bDLC, byte[] baData, uint ulCanId, bool waitReply)
        {
            byte[] baDataAux = new byte[12];

            int i = 0;
            baDataAux[i++] = (byte)(ulCanId >> 24);
            baDataAux[i++] = (byte)(ulCanId >> 16);
            baDataAux[i++] = (byte)(ulCanId >> 8);
            baDataAux[i++] = (byte)(ulCanId & 0x000000ff);

            Array.Copy(baData, 0, baDataAux, i, 8);

            SerialCom_LORBEBEX_01.TxMsg_WriteBootloaderPowerModule(bDevSciAddr, baDataAux, waitReply);

            return true;
        }

        /// <summary>
        /// Stopping first keeps the timer from firing again while UploadFW runs, including inside
        /// the DoEvents calls made during reply polling; the timer restarts only if the upload
        /// neither failed nor finished.
        /// </summary>
        private void tmrUpload_Tick(object sender, EventArgs e)
        {
            tmrUpload.Stop();
            if (UploadFW(ref baHexFileAsBinary, ulStartAddr) == false)
            {
                tmrUpload.IsEnabled = false;
                UpdateStatusLog("New firmware upload process failed...", 0);
                tmrUpload.Stop();
                return;
            }

            if (eState == Bootloader_LORBEBEX_01_PowerModule.eStateUpload.eStateUploadFinished)
            {
                tmrUpload.Stop();
            }
            else
            {
                tmrUpload.Start();
            }
        }

    }
}
