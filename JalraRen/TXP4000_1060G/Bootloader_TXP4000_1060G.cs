/*
 * Runs a firmware upload to a device bootloader as a state machine that a timer steps. OpenHexFile
 * loads the hex file both as text lines and as a binary image. StartFWUpload resets the state and
 * enables the timers. Each tick of the 1 ms timer then calls UploadFW for one step: jump to the
 * bootloader, read bootloader info, erase flash, wait for the erase, write the lines as packets,
 * then jump to the application. Commands go out through BldCommand. The receive handlers store the
 * reply status in uiBldStatus and move eReplyStatus from eWaitForReply to eReplyRxed. A 100 ms
 * timer sets bBldCmdTimeOuted when no reply arrives in time.
 */
using System;
using System.Text;
using System.Windows.Controls;
using System.Windows.Threading;
using ZennoTec;
using GardeRex_Devices;

namespace JalraRen.TXP4000_1060G
{
  /// <summary>
  /// tbLog, pbarLog and btnBreakUpload must be assigned before StartFWUpload, because UploadFW and
  /// UpdateStatusLog write to them on every step.
  /// </summary>
  public class Bootloader_TXP4000_1060G
  {
    /// <summary>
    /// Binary image of the hex file; OpenHexFile reads the revision block from it.
    /// </summary>
    public byte[] baHexFileAsBinary;
    /// <summary>
    /// Holds one entry per hex-file line; each entry is sent unchanged as one write packet, indexed
    /// by uiPacketIdx.
    /// </summary>
    public byte[][] baHexFileAsString;
    public UInt64 hex_start_address;
    /// <summary>
    /// Filled by ReadHexFileAsBin and handed back to GetBytes together with the same image.
    /// </summary>
    public Boolean hexformat_32bit;

    private byte _bDevAddr;

    /// <summary>
    /// Read by WaitForReply: a pending wait becomes eReplyRxed there only when this is true.
    /// </summary>
    private bool bMsgRxedSuccesfully;

    /// <summary>
    /// Status word of the last reply, big-endian from reply bytes 8 and 9. The steps compare it by
    /// equality with the BLD_STATUS_* values, so any extra bit makes a check fail.
    /// </summary>
    private UInt16 uiBldStatus;

    /// <summary>
    /// Boot-control command codes, passed as uiBootControl to TxMsg_WriteBootloader.
    /// </summary>
    public const UInt16 BLD_JUMP_TO_BLD = 0x80;
    public const UInt16 BLD_BOOT_CONTROL = 0x04;
    public const UInt16 BLD_WRITE_PAGE = 0x02;
    public const UInt16 BLD_CLEAR_FLASH = 0x01;
    public const UInt16 BLD_READ_BOOT_STATUS = 0x00;

    /// <summary>
    /// Status bits. The jump-to-bootloader step accepts READY alone or READY combined with NO_APP
    /// or APP_WORD, that is 0x0001, 0x0005 or 0x8001.
    /// </summary>
    public const UInt16 BLD_STATUS_READY = 0x01;
    public const UInt16 BLD_STATUS_CRC_FAIL = 0x02;
    public const UInt16 BLD_STATUS_NO_APP = 0x04;
    public const UInt16 BLD_STATUS_ERASE_FAIL = 0x08;
    public const UInt16 BLD_STATUS_WRITE_FAIL = 0x10;
    public const UInt16 BLD_STATUS_BROADCAST_UPLOAD = 0x4000;
    public const UInt16 BLD_STATUS_APP_WORD = 0x8000;

    public const UInt16 BLD_BROADCAST_GLOBAL_ADDRESS = 0xFF;
    public const UInt16 BLD_JMP_TO_BLD_KEY = 0x3355;
    public const UInt16 BLD_CLEAR_FLASH_KEY = (UInt16)0xA55A;

    public byte bDevAddr
    {
      set { _bDevAddr = value; }
      get { return (_bDevAddr); }
    }

    private byte _bPacketSize;
    public byte bPacketSize
    {
      set { _bPacketSize = value; }
      get { return (_bPacketSize); }
    }

    private UInt16 _bPageSize = 1024;
    public UInt16 bPageSize
    {
      set { _bPageSize = value; }
      get { return (_bPageSize); }
    }

    private byte bBldMajorVer;
    private byte bBldMinorVer;
    /// <summary>
    /// Chooses how ReceivedBldReply reads bytes 10 and 11. It is false during the
    /// jump-to-bootloader step and true from the info step on, when those bytes hold the bootloader
    /// major and minor version.
    /// </summary>
    private Boolean bStatusOnlyReply = true;

    private UInt16 uiLastPacketIdx;

    private bool _bUploadEnabled;

    /// <summary>
    /// Cleared by BreakUpload; the write step checks it on every tick and switches to
    /// eStateBreakUpload when it is false.
    /// </summary>
    public bool bUploadEnabled
    {
      set { _bUploadEnabled = value; }
      get { return (_bUploadEnabled); }
    }

    /// <summary>
    /// Set by tmrBldCmdTimeOut_Tick once the armed timeout runs out; each waiting state checks it
    /// to give up or to retry.
    /// </summary>
    private bool bBldCmdTimeOuted;
    private UInt16 uiBldCmdTimeOutTickCnt;
    /// <summary>
    /// Timeout in timer ticks, converted from milliseconds by BldTimeout.
    /// </summary>
    private UInt16 uiBldCmdTimeOut;
    /// <summary>
    /// Tracks the one outstanding command. WaitForReply returns it cast to byte, so the member
    /// order fixes the values 0 to 3.
    /// </summary>
    public enum eBldMsgStatus
    {
      eNoReply,
      eWaitForReply,
      eReplyRxed,
      eTxError
    }

    /// <summary>
    /// Values for the enable argument of BldTimeout.
    /// </summary>
    private const bool TMR_BLD_TIMEOUT_EN = true;
    private const bool TMR_BLD_TIMEOUT_DIS = !TMR_BLD_TIMEOUT_EN;

    private eBldMsgStatus eReplyStatus;
    public DispatcherTimer tmrUpload;
    public DispatcherTimer tmrBldCmdTimeOut;
    public TextBox tbLog;
    public System.Windows.Controls.ProgressBar pbarLog;
    public System.Windows.Controls.Button btnBreakUpload;

    private enum eStateUpload
    {
      eStateJumpToBld,
      eStateGetBldInfo,
      eStateClearFlash,
      eStateClearingFlash,
      eStateWriteFlash,
      eStateJumpToApp,
      eStateBreakUpload,
      eStateUploadFinished
    }

    private byte _bFWrevMinor;
    public byte bFWrevMinor
    {
      set { _bFWrevMinor = value; }
      get { return (_bFWrevMinor); }
    }

    private byte _bFWrevMajor;
    public byte bFWrevMajor
    {
      set { _bFWrevMajor = value; }
      get { return (_bFWrevMajor); }
    }

    private byte _bFWrevBuild;
    public byte bFWrevBuild
    {
      set { _bFWrevBuild = value; }
      get { return (_bFWrevBuild); }
    }

    /// <summary>
    /// Static, so every instance shares one upload state.
    /// </summary>
    private static eStateUpload eState;
    private UInt16 uiPacketIdx;
    private UInt16 uiTotalPacketCount;
    /// <summary>
    /// Failed tries of the current packet; the count reaching 3 aborts the upload.
    /// </summary>
    private UInt16 uiRepeatPacketCnt;
    /// <summary>
    /// Sum of retries over all packets, logged when writing ends.
    /// </summary>
    private UInt16 uiRepeatedPacketSum;
    /// <summary>
    /// Progress-bar value, truncated to a whole number, at the moment writing starts; the write
    /// step scales the rest of the bar from it.
    /// </summary>
    private UInt16 uiProgressVal;
    /// <summary>
    /// dtStart marks when the erase was acknowledged; dtInterval marks the last progress dot.
    /// </summary>
    private DateTime dtStart;
    private DateTime dtInterval;
    private UInt16 uiTickCounter;

    /// <summary>
    /// Creates both timers stopped. Start followed by IsEnabled = false leaves them idle, with
    /// handlers and intervals set, until StartFWUpload enables them.
    /// </summary>
    public Bootloader_TXP4000_1060G()
    {
      tmrUpload = new DispatcherTimer();
      tmrBldCmdTimeOut = new DispatcherTimer();

      tmrUpload.Tick += new EventHandler(tmrUpload_Tick);
      // The tick handler stops this timer while a step runs and restarts it afterwards, so the
      // next step is scheduled only after the current one returns.
      tmrUpload.Interval = new TimeSpan(0, 0, 0, 0, 1);
      tmrUpload.Start();
      tmrUpload.IsEnabled = false;

      tmrBldCmdTimeOut.Tick += new EventHandler(tmrBldCmdTimeOut_Tick);
      // 100 ms per tick; BldTimeout divides its millisecond timeout by this value to get a tick
      // count.
      tmrBldCmdTimeOut.Interval = new TimeSpan(0, 0, 0, 0, 100);
      tmrBldCmdTimeOut.Start();
      tmrBldCmdTimeOut.IsEnabled = false;

      bUploadEnabled = true;
    }

    /// <summary>
    /// Returns true only when both reads succeed; otherwise sAppInfo holds a fixed message. On
    /// success it takes 16 bytes at a fixed address of the image and reads bytes 5, 7 and 9 as
    /// major, minor and build, so 2, 1, 7 gives "2.1.7". The date bytes are printed in hexadecimal.
    /// </summary>
    public Boolean OpenHexFile(string filename, out string sAppInfo)
    {
      byte[] ret = new byte[16];
      ZennoTec.BinaryFile bf = new ZennoTec.BinaryFile();
      // Because of &&, the binary read runs only after the line read has succeeded.
      if (bf.ReadHexFileAsAciiHexLines(filename, out baHexFileAsString) && bf.ReadHexFileAsBin(filename, out baHexFileAsBinary, out hexformat_32bit, 0x0, 0xffffffff))
      {
        ret = bf.GetBytes(baHexFileAsBinary, 0x3F5FEC, 16, hexformat_32bit);
        bFWrevMajor = ret[5];
        bFWrevMinor = ret[7];
        bFWrevBuild = ret[9];
        sAppInfo = "    Firmware Revision : " + bFWrevMajor.ToString()
                   + "." + bFWrevMinor.ToString()
                   + "." + bFWrevBuild.ToString() + Environment.NewLine
                   + "    Firmware Date      : " + ret[17].ToString("X")
                   + "." + ret[16].ToString("X")
                   + "." + ret[14].ToString("X") + ret[15].ToString("X")
                   + Environment.NewLine + Environment.NewLine;
        return (true);
      }
      else
      {
        sAppInfo = "No Application Info in hex file";
        return (false);
      }
    }

    /// <summary>
    /// Requires OpenHexFile to have filled baHexFileAsString. Resets the state to the jump step and
    /// the handshake to eNoReply, enables both timers, and always returns true. The line count is
    /// cast to UInt16, so it wraps above 65535.
    /// </summary>
    public bool StartFWUpload(byte bAddress)
    {
      bDevAddr = bAddress;
      eState = eStateUpload.eStateJumpToBld;
      bUploadEnabled = true;
      tmrUpload.IsEnabled = true;
      tmrBldCmdTimeOut.IsEnabled = true;
      eReplyStatus = eBldMsgStatus.eNoReply;

      uiTotalPacketCount = (UInt16)baHexFileAsString.Length;
      uiRepeatedPacketSum = 0;
      uiRepeatPacketCnt = 0;
      uiPacketIdx = 0;
      return (true);
    }

    /// <summary>
    /// Stops both timers at once, so no further UploadFW step runs, and resets the state so a later
    /// StartFWUpload begins at the jump. It also clears bUploadEnabled, which the write step
    /// checks.
    /// </summary>
    public bool BreakUpload()
    {
      bUploadEnabled = false;
      tmrUpload.IsEnabled = false;
      tmrBldCmdTimeOut.IsEnabled = false;
      eState = eStateUpload.eStateJumpToBld;
      UpdateStatusLog("Uploading has been interrupted by user!", 1);
      return true;
    }

    /// <summary>
    /// Runs one UploadFW step per tick. A false result stops the timer and logs the failure, and
    /// reaching eStateUploadFinished also stops it. Otherwise the timer restarts for the next step.
    /// </summary>
    void tmrUpload_Tick(object sender, EventArgs e)
    {
      tmrUpload.Stop();
      if (!UploadFW())
      {
        tmrUpload.IsEnabled = false;
        UpdateStatusLog("New firmware upload process failed...", 0);
        tmrUpload.Stop();
        return;
      }
      if (eState == eStateUpload.eStateUploadFinished)
      {
        tmrUpload.Stop();
        return;
      }
      else
      {
        tmrUpload.Start();
      }
    }


    /// <summary>
    /// Each call does one step of the current state. Most states branch the same way on
    /// eReplyStatus: eNoReply sends the command, eWaitForReply only checks for a timeout, and
    /// eReplyRxed judges uiBldStatus and advances. Returns false to abort the upload.
    /// </summary>
    public bool UploadFW()
    {
      switch (eState)
      {
        case eStateUpload.eStateJumpToBld:
          {
            // First call in this state: resets the progress bar, disables the break button until
            // writing starts, and sends the jump command with status-only replies off.
            if (eReplyStatus == eBldMsgStatus.eNoReply)
            {
              pbarLog.Value = 0;
              btnBreakUpload.IsEnabled = false;
              eReplyStatus = eBldMsgStatus.eNoReply;
              // Stops any timeout still armed from an earlier command before sending.
              BldTimeout(TMR_BLD_TIMEOUT_DIS, 0);
              bStatusOnlyReply = false;
              UpdateStatusLog("Jumping to bootloader...", 0);
              if (!JumpToBld())
              {
                UpdateStatusLog(Messages.sStatusFail, 1);
                return false;
              }
            }
            else if (eReplyStatus == eBldMsgStatus.eWaitForReply)
            {
              if (bBldCmdTimeOuted)
              {
                BldTimeout(TMR_BLD_TIMEOUT_DIS, 0);
                UpdateStatusLog(Messages.sStatusFail, 1);
                return false;
              }
            }
            else if (eReplyStatus == eBldMsgStatus.eReplyRxed)
            {
              // Equality checks: 0x0005, 0x0001 and 0x8001 pass, while 0x0009 (ready plus erase
              // failure) fails.
              if ((uiBldStatus == (BLD_STATUS_NO_APP + BLD_STATUS_READY)) ||
                (uiBldStatus == BLD_STATUS_READY) ||
                (uiBldStatus == (BLD_STATUS_APP_WORD + BLD_STATUS_READY)))
              {
                UpdateStatusLog(Messages.sStatusSucces, 1);
                eState = eStateUpload.eStateGetBldInfo;
                eReplyStatus = eBldMsgStatus.eNoReply;
                // Pauses 3 s on the dispatcher thread before the info request; the window handles
                // no input and no repaint during it.
                System.Threading.Thread.Sleep(3000);
              }
              else
              {
                UpdateStatusLog(Messages.sStatusFail, 1);
                return false;
              }
            }
          }
          break;
        case eStateUpload.eStateGetBldInfo:
          {
            // From here on, ReceivedBldReply reads bytes 10 and 11 as the bootloader version.
            bStatusOnlyReply = true;
            if (eReplyStatus == eBldMsgStatus.eNoReply)
            {
              UpdateStatusLog("Reading bootloader info...", 0);
              // A true result only means the command was sent; the reply is judged on a later
              // tick.
              if (!GetBldStatusAndInfo())
              {
                UpdateStatusLog(Messages.sStatusFail, 1);
                return false;
              }
              else
                UpdateStatusLog(Messages.sStatusSucces, 1);
            }
            else if (eReplyStatus == eBldMsgStatus.eWaitForReply)
            {
              if (bBldCmdTimeOuted)
              {
                BldTimeout(TMR_BLD_TIMEOUT_DIS, 0);
                UpdateStatusLog(Messages.sStatusFail, 1);
                return false;
              }
            }
            else if (eReplyStatus == eBldMsgStatus.eReplyRxed)
            {
              if (uiBldStatus == BLD_STATUS_READY)
              {
                UpdateStatusLog("   Bootloader firmware revision :"
                                + bBldMajorVer.ToString() + "." + bBldMinorVer.ToString(), 1);
                UpdateStatusLog("   Packet Size : " + bPacketSize.ToString() + " bytes ", 1);
                UpdateStatusLog(Messages.sStatusSucces, 1);
                eState = eStateUpload.eStateClearFlash;
                eReplyStatus = eBldMsgStatus.eNoReply;
                // The 0.5 steps here and in each second of the erase wait build the base that the
                // write phase starts from.
                pbarLog.Value += 0.5;
              }
              else
              {
                UpdateStatusLog(Messages.sStatusFail, 1);
                return false;
              }
            }
          }
          break;
        case eStateUpload.eStateClearFlash:
          {
            if (eReplyStatus == eBldMsgStatus.eNoReply)
            {
              UpdateStatusLog("Start to clearing application part of flash memory ...", 0);
              // A send failure here aborts without logging a status.
              if (!ClearFlash()) return false;
            }
            else if (eReplyStatus == eBldMsgStatus.eWaitForReply)
            {
              if (bBldCmdTimeOuted)
              {
                BldTimeout(TMR_BLD_TIMEOUT_DIS, 0);
                UpdateStatusLog(Messages.sStatusFail, 1);
                return false;
              }
            }
            else if (eReplyStatus == eBldMsgStatus.eReplyRxed)
            {
              if (uiBldStatus == BLD_STATUS_READY)
              {
                UpdateStatusLog(Messages.sStatusSucces, 1);
                UpdateStatusLog("Clearing (it can takes few seconds)...", 0);
                eState = eStateUpload.eStateClearingFlash;
                eReplyStatus = eBldMsgStatus.eNoReply;
                // Both clocks start at the erase acknowledgement: dtStart for the 12 s wait and
                // dtInterval for the dots printed each second.
                uiTickCounter = 0;
                dtStart = DateTime.Now;
                dtInterval = DateTime.Now;
              }
              else
              {
                UpdateStatusLog(Messages.sStatusFail, 1);
                return false;
              }
            }
          }
          break;
        case eStateUpload.eStateClearingFlash:
          {
            // Each second of the wait appends a dot and adds 0.5 to the bar, giving about 12 dots
            // and 6 points before polling starts.
            if (((DateTime.Now) - dtInterval) > TimeSpan.FromMilliseconds(1000.0))
            {
              UpdateStatusLog(".", 0);
              pbarLog.Value += 0.5;
              dtInterval = DateTime.Now;
            }
            uiTickCounter++;

            // No status request goes out until 12 s after the erase was acknowledged; after that,
            // this block sends one info request and waits for READY.
            if (((DateTime.Now) - dtStart) > TimeSpan.FromMilliseconds((double)12000.0))
            {
              if (eReplyStatus == eBldMsgStatus.eNoReply)
              {
                if (!GetBldStatusAndInfo())
                {
                  UpdateStatusLog(Messages.sStatusFail, 1);
                  return false;
                }
              }
              else if (eReplyStatus == eBldMsgStatus.eWaitForReply)
              {
                if (bBldCmdTimeOuted)
                {
                  BldTimeout(TMR_BLD_TIMEOUT_DIS, 0);
                  UpdateStatusLog(Messages.sStatusFail, 1);
                  return false;
                }
              }
              else if (eReplyStatus == eBldMsgStatus.eReplyRxed)
              {
                if (uiBldStatus == BLD_STATUS_READY)
                {
                  UpdateStatusLog(Messages.sStatusSucces, 1);
                  eState = eStateUpload.eStateWriteFlash;
                  eReplyStatus = eBldMsgStatus.eNoReply;
                  btnBreakUpload.IsEnabled = true;
                  // The cast truncates, so 6.5 becomes 6.
                  uiProgressVal = (UInt16)pbarLog.Value;
                }
                else
                {
                  UpdateStatusLog(Messages.sStatusFail, 1);
                  return false;
                }
              }
            }
          }
          break;
        case eStateUpload.eStateWriteFlash:
          {
            byte[] baDataSendBuffer = new byte[bPacketSize];

            if (eReplyStatus == eBldMsgStatus.eNoReply)
            {
              // Sends line uiPacketIdx, using its index as the packet number.
              UpdateStatusLog("Packet " + uiPacketIdx.ToString() + "...", 0);

              if (!WriteDataToFlash(uiPacketIdx, baHexFileAsString[uiPacketIdx]))
              {
                UpdateStatusLog(Messages.sStatusFail, 1);
                eReplyStatus = eBldMsgStatus.eNoReply;
                // A send failure counts as a retry; with eReplyStatus back at eNoReply, the same
                // line is sent again on the next tick.
                uiRepeatPacketCnt++;
                if (uiRepeatPacketCnt > 2) return false;
              }
            }
            else if (eReplyStatus == eBldMsgStatus.eWaitForReply)
            {
              if (bBldCmdTimeOuted)
              {
                // On timeout the same packet is resent on the next tick; the third failed try of
                // one packet aborts.
                uiRepeatPacketCnt++;
                eReplyStatus = eBldMsgStatus.eNoReply;
                if (uiRepeatPacketCnt > 2) return false;
                BldTimeout(TMR_BLD_TIMEOUT_DIS, 0);
                UpdateStatusLog(Messages.sStatusFail, 1);
              }
            }
            else if (eReplyStatus == eBldMsgStatus.eReplyRxed)
            {
              // The index advances first and is undone on a CRC failure. After the status check
              // the bar becomes base + index × (100 − base) / (total − 1). With base 6, 101 lines
              // and index 50, that is 6 + 50 × 94 / 100 = 53.
              uiPacketIdx++;
              if (uiBldStatus == BLD_STATUS_READY)
              {
                // Adds this packet's retries to the total and resets the counter.
                uiRepeatedPacketSum += uiRepeatPacketCnt;
                uiRepeatPacketCnt = 0;
                UpdateStatusLog(Messages.sStatusSucces, 1);
              }
              else if (uiBldStatus == BLD_STATUS_CRC_FAIL)
              {
                // On a CRC failure the same index is resent, under the same limit of three tries.
                uiPacketIdx--;
                uiRepeatPacketCnt++;
                UpdateStatusLog(Messages.sStatusFail, 1);
                if (uiRepeatPacketCnt > 2) return false;
              }
              else
              {
                UpdateStatusLog(Messages.sStatusFail, 1);
                return false;
              }

              // itt fromvalom a progressbart es jelenitem meg statuszt, hogy kb. hol tarunk
              pbarLog.Value = uiProgressVal + ((double)uiPacketIdx * (double)(100 - uiProgressVal) / (uiTotalPacketCount - 1d));

              eReplyStatus = eBldMsgStatus.eNoReply;
            }

            // Checked on every write tick, including ticks spent waiting for a reply.
            if (!bUploadEnabled)
            {
              eState = eStateUpload.eStateBreakUpload;
              return true;
            }

            // Writing ends once the index reaches total − 1, so with 100 lines the last packet
            // sent is index 98.
            if (uiPacketIdx == (uiTotalPacketCount - 1))
            {
              UpdateStatusLog("Packet Transmitt Fail Count :" + uiRepeatedPacketSum.ToString(), 1);
              eReplyStatus = eBldMsgStatus.eNoReply;
              eState = eStateUpload.eStateJumpToApp;
            }
          }
          break;
        case eStateUpload.eStateJumpToApp:
          {
            // Short pause on each tick spent in this state.
            System.Threading.Thread.Sleep(100);

            if (eReplyStatus == eBldMsgStatus.eNoReply)
            {
              UpdateStatusLog("Jumping to application...", 0);
              // Sends through JumpToApp; the reply must be READY for the upload to finish.
              if (!JumpToApp())
              {
                UpdateStatusLog(Messages.sStatusFail, 1);
                return false;
              }
            }
            else if (eReplyStatus == eBldMsgStatus.eWaitForReply)
            {
              if (bBldCmdTimeOuted)
              {
                BldTimeout(TMR_BLD_TIMEOUT_DIS, 0);
                UpdateStatusLog(Messages.sStatusFail, 1);
                return false;
              }
            }
            else if (eReplyStatus == eBldMsgStatus.eReplyRxed)
            {
              if (uiBldStatus == BLD_STATUS_READY)
              {
                UpdateStatusLog(Messages.sStatusSucces, 1);
                eState = eStateUpload.eStateUploadFinished;
                UpdateStatusLog("Uploading has been done succesfully!", 1);

                btnBreakUpload.IsEnabled = true;
                eReplyStatus = eBldMsgStatus.eNoReply;
              }
              else
              {
                UpdateStatusLog(Messages.sStatusFail, 1);
                return false;
              }
            }
          }
          break;
        case eStateUpload.eStateUploadFinished:
          // Sets the first state again if UploadFW is called after finishing; the tick handler
          // already stops on the finished state.
          eState = eStateUpload.eStateJumpToBld;
          break;
        case eStateUpload.eStateBreakUpload:
          // Reached only from the write step once bUploadEnabled is false. Returning false makes
          // the tick handler stop and also log its failure line.
          UpdateStatusLog("Uploading has been interrupted by user!", 1);
          return false;
        default:
          break;
      }

      return true;
    }

    /// <summary>
    /// Turns a pending wait into eReplyRxed only when bMsgRxedSuccesfully is true. Any other state,
    /// including eReplyRxed and eTxError, is forced to eWaitForReply. Returns the new state as a
    /// byte.
    /// </summary>
    public byte WaitForReply()
    {
      if ((eReplyStatus == eBldMsgStatus.eWaitForReply) && bMsgRxedSuccesfully)
      {
        eReplyStatus = eBldMsgStatus.eReplyRxed;
      }
      else
      {
        eReplyStatus = eBldMsgStatus.eWaitForReply;
      }
      return ((byte)eReplyStatus);
    }

    /// <summary>
    /// Sends a command only when no reply is pending. It arms a 1000 ms timeout if the send
    /// succeeds, or sets eTxError if it fails. If a reply is already pending, it sends nothing,
    /// updates the state through WaitForReply and returns false.
    /// </summary>
    public bool BldCommand(UInt16 uiBootControl, UInt16 uiPacketNumber, byte[] baPacketData)
    {

      if (eReplyStatus != eBldMsgStatus.eWaitForReply)
      {
        // Set before transmitting because the receive handlers accept data only in this state.
        eReplyStatus = eBldMsgStatus.eWaitForReply;
        if (SerialCom_TXP4000_1060G.TxMsg_WriteBootloader(bDevAddr, uiBootControl, uiPacketNumber,
          baPacketData, true))
        {
          BldTimeout(TMR_BLD_TIMEOUT_EN, 1000);
          return true;
        }
        else
        {
          eReplyStatus = eBldMsgStatus.eTxError;
          return false;
        }
      }
      else
      {
        eReplyStatus = (eBldMsgStatus)WaitForReply();
        return false;
      }
    }

    /// <summary>
    /// Sends the same command code as JumpToBld, with no data.
    /// </summary>
    public bool JumpToApp()
    {
      byte[] baPacketData = new byte[0];
      return (BldCommand(BLD_JUMP_TO_BLD, 0, baPacketData));
    }

    public bool JumpToBld()
    {

      byte[] baPacketData = new byte[0];

      return (BldCommand(BLD_JUMP_TO_BLD, 0, baPacketData));
    }

    /// <summary>
    /// Sends BOOT_CONTROL with no data; the reply carries the status and, when bStatusOnlyReply is
    /// true, the bootloader version.
    /// </summary>
    public bool GetBldStatusAndInfo()
    {
      byte[] baPacketData = new byte[0];
      return (BldCommand(BLD_BOOT_CONTROL, 0, baPacketData));
    }

    /// <summary>
    /// Accepts data only while a reply is awaited; otherwise it returns false and changes nothing.
    /// Bytes 8 and 9 form the status, so 0x80, 0x01 gives 0x8001. The array must hold at least 12
    /// bytes.
    /// </summary>
    public bool ReceivedBldReply(byte[] baRxData)
    {
      if (eReplyStatus == eBldMsgStatus.eWaitForReply)
      {
        uiBldStatus = (UInt16)((baRxData[8] << 8) + baRxData[9]);

        if (bStatusOnlyReply == false)
        {
          UInt16 uiPacketIdxOld = uiLastPacketIdx;
          UInt16 uiPacketIdxRxed = (UInt16)((baRxData[10] << 8) + baRxData[11]);

          eReplyStatus = eBldMsgStatus.eReplyRxed;
          return (true);
        }
        else
        {
          // The version bytes are stored only in status-only mode.
          bBldMajorVer = baRxData[10];
          bBldMinorVer = baRxData[11];


          eReplyStatus = eBldMsgStatus.eReplyRxed;
          return (true);
        }
      }
      return (false);
    }

    /// <summary>
    /// Uses the same acceptance rule as ReceivedBldReply, but stores only the status word, marks
    /// the reply received and leaves the version fields alone.
    /// </summary>
    public bool ReceivedBldPacket(byte[] baRxData)
    {
      if (eReplyStatus == eBldMsgStatus.eWaitForReply)
      {
        uiBldStatus = (UInt16)((baRxData[8] << 8) + baRxData[9]);

        UInt16 uiPacketIdxOld = uiLastPacketIdx;
        UInt16 uiPacketIdxRxed = (UInt16)(((baRxData[10] & 0x7F) << 8) + baRxData[11]);

        eReplyStatus = eBldMsgStatus.eReplyRxed;
        return (true);
      }
      return (false);
    }

    public bool ClearFlash()
    {
      byte[] baPacketData = new byte[0];
      return (BldCommand(BLD_CLEAR_FLASH, 0, baPacketData));
    }

    public bool WriteDataToFlash(UInt16 uiPacketNumber, byte[] baPacketData)
    {
      return (BldCommand(BLD_WRITE_PAGE, uiPacketNumber, baPacketData));
    }

    /// <summary>
    /// CRC-8 with polynomial 0x07 and start value 0, most significant bit first, over the first
    /// datalength bytes (which must not exceed data.Length). Example: the single byte 0x01 shifts
    /// left seven times to 0x80, then the eighth step gives 0x100 ^ 0x07, which is masked to 0x07.
    /// </summary>
    public int CRC8(byte[] data, int datalength)
    {
      int accumulator = 0;
      // take 8 bits of data to calculate crc
      for (int i = 0; i < datalength; i++)
      {

        accumulator ^= (data[i] & 0xFF);

        for (int j = 0; j < 8; j++)
        {
          if ((accumulator & 0x80) != 0)
          {
            accumulator <<= 1;
            accumulator ^= 0x07; // polynominal for CRC-8

          }
          else
          {
            accumulator <<= 1;
          }
        }
        // Bits above bit 7 left by the shifts never affect the bit-7 test, and masking once per
        // byte keeps the result within 0 to 255.
        accumulator &= 0xff;
      }
      return accumulator;
    }

    /// <summary>
    /// CRC-16 with polynomial 0x1021 and start value 0xFFFF, most significant bit first, with no
    /// final XOR. Each byte is XORed into the high byte, and the UInt16 shift drops the bit shifted
    /// out.
    /// </summary>
    public UInt16 CRC16(byte[] data, int datalength)
    {
      UInt16 crc = 0xffff;
      for (int i = 0; i < datalength; i++)
      {
        crc ^= (UInt16)((UInt16)(data[i] & 0xFF) << 8);

        for (int j = 0; j < 8; j++)
        {
          if ((crc & 0x8000) != 0)
          {
            crc <<= 1;
            crc ^= 0x1021; // polynominal for CRC-16-CCITT
          }
          else crc <<= 1;
        }
      }
      return crc;
    }

    /// <summary>
    /// Appends to tbLog and scrolls to the end. Only new_line == 1 adds a line break, so a 0 lets
    /// the next call continue the same line, as "Packet n..." followed by its status does.
    /// </summary>
    public void UpdateStatusLog(string text, byte new_line)
    {
      if (new_line == 1) text += Environment.NewLine;
      tbLog.AppendText(text);
      tbLog.ScrollToEnd();

    }

    /// <summary>
    /// Synchronously invokes an empty delegate at ApplicationIdle priority, so the dispatcher first
    /// processes pending higher-priority work such as rendering and input.
    /// </summary>
    public static void DoEvents()
    {
      System.Windows.Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.ApplicationIdle,
          new System.Threading.ThreadStart(delegate { }));
    }

    /// <summary>
    /// Enabling converts milliseconds to ticks and restarts the count: 1000 ms at 100 ms per tick
    /// gives 10, and the tick handler flags the timeout on the 11th tick, after about 1.1 s.
    /// Disabling stops the timer and clears the flag.
    /// </summary>
    private void BldTimeout(bool enable, UInt16 uiTimeOut1Ms)
    {
      if (enable == TMR_BLD_TIMEOUT_EN)
      {
        // Uses only the Milliseconds component of the interval, so the interval must stay under
        // one second and above zero milliseconds; integer division drops any remainder.
        uiBldCmdTimeOut = (UInt16)(uiTimeOut1Ms / (System.Convert.ToUInt16(tmrBldCmdTimeOut.Interval.Milliseconds)));
        bBldCmdTimeOuted = false;
        uiBldCmdTimeOutTickCnt = 0;
        tmrBldCmdTimeOut.Start();
      }
      else if (enable == TMR_BLD_TIMEOUT_DIS)
      {
        tmrBldCmdTimeOut.Stop();
        bBldCmdTimeOuted = false;
      }
    }

    /// <summary>
    /// Counts ticks; once the count passes uiBldCmdTimeOut, it stops itself and sets the flag that
    /// the waiting states check.
    /// </summary>
    void tmrBldCmdTimeOut_Tick(object sender, EventArgs e)
    {
      uiBldCmdTimeOutTickCnt++;

      if (uiBldCmdTimeOutTickCnt > uiBldCmdTimeOut)
      {
        tmrBldCmdTimeOut.Stop();
        uiBldCmdTimeOutTickCnt = 0;
        bBldCmdTimeOuted = true;
      }
    }

  }
}
