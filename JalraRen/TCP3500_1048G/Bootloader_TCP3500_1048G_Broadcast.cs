/*
 * Runs a firmware upload to one or more bootloader devices over a serial link, driven from the WPF
 * dispatcher thread as a state machine. OpenHexFile loads the image as per-packet byte arrays plus
 * a flat binary, and StartFWUpload builds one sDeviceData record per address and enables the
 * timers. Each tmrUpload tick calls UploadFW for one step. The steps are: jump to the bootloader
 * per device, then broadcast a status read, a flash clear and every packet write, then jump to the
 * application per device. ReceivedBldReply marks device records as replied; UploadFW folds those
 * records into the shared eReplyStatus and polls bBldCmdTimeOuted, which the 100 ms
 * tmrBldCmdTimeOut raises.
 */
#region

using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

#endregion

namespace JalraRen.TCP3500_1048G {
  public class Bootloader_TCP3500_1048G_Broadcast {
    #region Enumerators

    /// <summary>
    /// The numeric values matter: UploadFW ANDs device statuses starting from eReplyRxed (2), so
    /// any eWaitForReply (1) or eNoReply (0) drives the result to 0.
    /// </summary>
    public enum eBldMsgStatus {
      eNoReply = 0,
      eWaitForReply,
      eReplyRxed,
      eTxError
    } ;

    /// <summary>
    /// Normal order is JumpToBld, GetBldInfo, ClearFlash, ClearingFlash, WriteFlash, JumpToApp,
    /// UploadFinished; the write state switches to eStateBreakUpload when bUploadEnabled is false.
    /// </summary>
    private enum eStateUpload {
      eStateJumpToBld = 0,
      eStateGetBldInfo,
      eStateClearFlash,
      eStateClearingFlash,
      eStateWriteFlash,
      eStateJumpToApp,
      eStateBreakUpload,
      eStateUploadFinished
    } ;

    #endregion

    #region Public Structs
    /// <summary>
    /// One record per target device. Since it is a struct held in an array, code writes
    /// saDevData[i].field in place; copying an element out would detach it from the array.
    /// </summary>
    public struct sDeviceData {
      public byte bDevAddr;
      public byte bBldMajorVer;
      public byte bBldMinorVer;
      public ushort uiBldStatus;
      public ushort uiLastPacketIdx;
      public eBldMsgStatus eReplyStatus;
    };

    #endregion

    #region Bootloader constants

    public const ushort BLD_JUMP_TO_BLD = 128;
    public const ushort BLD_BOOT_CONTROL = 4;
    public const ushort BLD_WRITE_PAGE = 2;
    public const ushort BLD_CLEAR_FLASH = 1;
    public const ushort BLD_READ_BOOT_STATUS = 0;
    /// <summary>
    /// Status values are bit flags that devices combine, e.g. BLD_STATUS_APP_WORD |
    /// BLD_STATUS_READY = 32769; the broadcast phases accept only exactly BLD_STATUS_READY.
    /// </summary>
    public const ushort BLD_STATUS_READY = 1;
    public const ushort BLD_STATUS_CRC_FAIL = 2;
    public const ushort BLD_STATUS_NO_APP = 4;
    public const ushort BLD_STATUS_ERASE_FAIL = 8;
    public const ushort BLD_STATUS_WRITE_FAIL = 16;
    public const ushort BLD_STATUS_BROADCAST_UPLOAD = 16384;
    public const ushort BLD_STATUS_APP_WORD = 32768;
    /// <summary>
    /// Cast to byte when sent, so broadcast commands go to address 255 instead of to a listed
    /// device.
    /// </summary>
    public const ushort BLD_BROADCAST_GLOBAL_ADDRESS = 255;
    public const ushort BLD_JMP_TO_BLD_KEY = 13141;
    public const ushort BLD_CLEAR_FLASH_KEY = 42330;

    #endregion

    #region Public Fields

    /// <summary>
    /// Flat image filled by BinaryFile.ReadBinaryFile; OpenHexFile reads the application info block
    /// out of it.
    /// </summary>
    public byte[] baHexFileAsBinary;
    /// <summary>
    /// One byte array per packet: its Length becomes uiTotalPacketCount, and element n is the
    /// payload sent as packet n.
    /// </summary>
    public byte[][] baHexFileAsString;

    #endregion

    #region Public Properties

    public byte[] bDevAddr {
      get { return _bDevAddr; }
      set { _bDevAddr = value; }
    }

    public byte bPacketSize {
      get { return _bPacketSize; }
      set { _bPacketSize = value; }
    }

    public ushort bPageSize {
      get { return _bPageSize; }
      set { _bPageSize = value; }
    }

    public bool bUploadEnabled {
      get { return _bUploadEnabled; }
      set { _bUploadEnabled = value; }
    }

    public byte bFWrevMinor {
      get { return _bFWrevMinor; }
      set { _bFWrevMinor = value; }
    }

    public byte bFWrevMajor {
      get { return _bFWrevMajor; }
      set { _bFWrevMajor = value; }
    }

    #endregion

    #region Control constant
    public ulong hex_start_address = 0;
    /// <summary>
    /// Set as an out value by ReadBinaryFile and passed on to GetBytes so addresses are interpreted
    /// in the same format.
    /// </summary>
    public bool hexformat_32bit = false; 
    #endregion
    #region Private Fields

    private bool bMsgRxedSuccesfully = false;
    private ushort uiBldStatus = 0;
    private byte[] _bDevAddr;
    private byte _bPacketSize = 0;
    private ushort _bPageSize = 1024;
    private ushort uiLastPacketIdx = 0;
    /// <summary>
    /// Selects how ReceivedBldReply reads reply bytes 10-11: as bootloader version when true (info
    /// phase), as the echoed packet index when false.
    /// </summary>
    private bool bStatusOnlyReply = true;
    private bool _bUploadEnabled = false;
    private const bool TMR_BLD_TIMEOUT_EN = true;
    private const bool TMR_BLD_TIMEOUT_DIS = false;
    private bool bBldCmdTimeOuted = false;
    /// <summary>
    /// Timeout limit and count in tmrBldCmdTimeOut ticks, not milliseconds; BldTimeout converts.
    /// </summary>
    private ushort uiBldCmdTimeOutTickCnt = 0, uiBldCmdTimeOut = 0;
    private byte _bFWrevMinor = 0;
    private byte _bFWrevMajor = 0;
    /// <summary>
    /// uiPacketIdx is the next packet to send; uiRepeatPacketCnt counts retries of the current
    /// packet and aborts past 2; uiRepeatedPacketSum totals retries for the final log;
    /// uiProgressVal is the progress bar level when writing began.
    /// </summary>
    private ushort uiPacketIdx = 0, uiTotalPacketCount = 0, uiRepeatPacketCnt = 0, uiRepeatedPacketSum = 0, uiProgressVal = 0;
    /// <summary>
    /// Static, so all instances of this class share one upload state.
    /// </summary>
    private static eStateUpload eState;
    private sDeviceData[] saDevData;
    /// <summary>
    /// Index into saDevData for the per-device jump phases; reset to 0 when a phase has handled
    /// every device.
    /// </summary>
    private ushort uiDevIdx = 0;

    /// <summary>
    /// dtStart marks when the clear command was sent; dtInterval paces the once-per-second progress
    /// dots.
    /// </summary>
    private DateTime dtStart, dtInterval;
    private ushort uiTickCounter;
    /// <summary>
    /// Aggregate reply state used by the broadcast phases and as the gate in BldCommandBroadcast
    /// and ReceivedBldReply.
    /// </summary>
    private eBldMsgStatus eReplyStatus;

    #endregion

    #region Timer Declaration
    // Uploading timers
    public DispatcherTimer tmrUpload;
    public DispatcherTimer tmrBldCmdTimeOut;
    #endregion

    #region UI Declaration
    // UI elements
    public TextBox tbLog;
    /// <summary>
    /// These must be assigned before an upload starts; UploadFW and UpdateStatusLog dereference
    /// them without null checks.
    /// </summary>
    public ProgressBar pbarLog;
    public Button btnBreakUpload;
    #endregion
    /// <summary>
    /// Constructor
    /// </summary>
    public Bootloader_TCP3500_1048G_Broadcast() {
      // Bootloader process timers initialization
      tmrUpload = new DispatcherTimer();
      tmrBldCmdTimeOut = new DispatcherTimer();
      // Firmware upload process timer
      tmrUpload.Tick += tmrUpload_Tick;
      // 1 ms interval: the tick handler restarts the timer after each step, so steps run back to
      // back with minimal delay.
      tmrUpload.Interval = new TimeSpan(0, 0, 0, 0, 1);
      tmrUpload.Start();
      // Start followed by IsEnabled = false leaves the timer stopped; StartFWUpload enables it.
      tmrUpload.IsEnabled = false;
      // Bootloader command timeout timer
      tmrBldCmdTimeOut.Tick += tmrBldCmdTimeOut_Tick;
      // BldTimeout divides milliseconds by this interval, so 1500 ms becomes 15 ticks.
      tmrBldCmdTimeOut.Interval = new TimeSpan(0, 0, 0, 0, 100); // 100ms, OK if not changed ik CPU (in PPC 5 sec is ok)
      tmrBldCmdTimeOut.Start();
      tmrBldCmdTimeOut.IsEnabled = false;

      bUploadEnabled = true;
    }

    #region File Opening and Input control

    /// <summary>
    /// Open Hex file and store it into string and binary array.
    /// </summary>
    /// <param name="filename"></param>
    /// <returns></returns>
    public bool OpenHexFile(string filename, out string sAppInfo) {
      byte[] baReservedAreaBinary;
      var bf = new BinaryFile();
      // Both reads must succeed; because of && the binary read is skipped when the text read
      // fails.
      if (bf.ReadBinaryFileAsText(filename, out baHexFileAsString) && bf.ReadBinaryFile(filename, out baHexFileAsBinary, out hexformat_32bit)) {
        // Reads a 16-byte block at a fixed image address that holds the revision and date fields
        // used below.
        baReservedAreaBinary = bf.GetBytes(baHexFileAsBinary, 4153326u, 16, hexformat_32bit);
        bFWrevMajor = baReservedAreaBinary[1];
        bFWrevMinor = baReservedAreaBinary[3];
        // Date bytes are printed as hex without padding, so a byte 0x05 appears as "5".
        sAppInfo = "    Firmware Revision : " + bFWrevMajor + "." + bFWrevMinor + Environment.NewLine + "    Firmware Date      : " + baReservedAreaBinary[9].ToString("X") + "." + baReservedAreaBinary[8].ToString("X") + "." + baReservedAreaBinary[6].ToString("X") + baReservedAreaBinary[7].ToString("X") + Environment.NewLine + Environment.NewLine;
        return true;
      }
      // The out value must be assigned on every path, so failure also returns a message.
      sAppInfo = "No Application Info in hex file";
      return false;
    }
    #endregion

    #region Upload process

    /// <summary>
    /// Initialize the variables to start the e-FU
    /// </summary>
    public bool StartFWUpload(byte[] bAddress) {
      // Reset variables for firmware upload and set the new value of packet

      // Set devices' address and alocate memory for structure
      bDevAddr = bAddress;
      // Records keep the order of bAddress. At least one address is expected, since the first
      // UploadFW step reads saDevData[0].
      saDevData = new sDeviceData[bAddress.Length];
      for (var i = 0; i < bAddress.Length; i++)
        saDevData[i].bDevAddr = bAddress[i];
      // Set start values and states
      eState = eStateUpload.eStateJumpToBld;
      bUploadEnabled = true;
      tmrUpload.IsEnabled = true;
      tmrBldCmdTimeOut.IsEnabled = true;
      eReplyStatus = eBldMsgStatus.eNoReply;
      // Requires a prior successful OpenHexFile; the cast to ushort keeps only the low 16 bits of
      // the array length.
      uiTotalPacketCount = (ushort)baHexFileAsString.Length;
      uiRepeatedPacketSum = 0;
      uiRepeatPacketCnt = 0;
      uiPacketIdx = 0;
      // Clear previously received messeage
      Protocol_TCP3500_1048G.ResetRxedMessageFrame();
      // Reset device counter
      uiDevIdx = 0;
      // Always returns true; problems surface later as UploadFW returning false.
      return true;
    }

    /// <summary>
    /// Stops both timers and resets eState so a later StartFWUpload begins with the bootloader
    /// jump; device records are left as they are until StartFWUpload reallocates them.
    /// </summary>
    public bool BreakUpload() {
      // Stop the uploading process
      bUploadEnabled = false;
      tmrUpload.IsEnabled = false;
      tmrBldCmdTimeOut.IsEnabled = false;
      eState = eStateUpload.eStateJumpToBld;
      UpdateStatusLog("Uploading has been interrupted by user!", 1);
      return true;
    }

    /// <summary>
    /// Timer for upload, bootloading processs. State machine approach
    /// </summary>
    /// <tmrepeats>tmrUpload while bootloading</tmrepeats>
    private void tmrUpload_Tick(object sender, EventArgs e) {
      // The timer is stopped while UploadFW runs, including its Thread.Sleep calls, and started
      // again afterwards, so the next step is scheduled after this one completes.
      tmrUpload.Stop();
      // Start the state machine for sending bootloader messages
      if (!UploadFW()) {
        tmrUpload.IsEnabled = false;
        UpdateStatusLog("New firmware upload process failed...", 0);
        tmrUpload.Stop();
      }
      else {
        // Once the upload finishes, the timer stays stopped.
        if (eState == eStateUpload.eStateUploadFinished)
          tmrUpload.Stop();
        else
          tmrUpload.Start();
      }
    }

    /// <summary>
    /// Upload firmware to device
    /// </summary>
    public bool UploadFW() {
      // Each call does one step and returns; false means abort, true means call again. Replies
      // arrive between calls and are only inspected on the next call.
      switch (eState) {
        case eStateUpload.eStateJumpToBld:
          {
            // Send command to device to jump to bootloader if application mode is running
            if (saDevData[uiDevIdx].eReplyStatus == eBldMsgStatus.eNoReply) {
              // The break button stays disabled until flash clearing completes.
              pbarLog.Value = 0;
              btnBreakUpload.IsEnabled = false;
              eReplyStatus = eBldMsgStatus.eNoReply;
              for (int i = 0; i < saDevData.Length; i++) {
                saDevData[i].eReplyStatus = eBldMsgStatus.eNoReply;
                saDevData[i].uiBldStatus = 0;
              }
              // The old timeout is stopped before sending; BldCommand restarts it with 1000 ms (10
              // ticks).
              BldTimeout(false, 0);
              bStatusOnlyReply = false;
              UpdateStatusLog("Device Address : " + saDevData[uiDevIdx].bDevAddr + " - Jumping to bootloader...", 0);
              eReplyStatus = eBldMsgStatus.eWaitForReply;
              // uiDevIdx is cast to byte, so device indexes above 255 would wrap.
              if (!JumpToBld((byte)uiDevIdx)) {
                UpdateStatusLog(Messages.sStatusFail, 1);
                return false;
              }
            }
            else if (saDevData[uiDevIdx].eReplyStatus == eBldMsgStatus.eWaitForReply &&
                             bBldCmdTimeOuted) {
              BldTimeout(false, 0);
              UpdateStatusLog(Messages.sStatusFail, 1);
              return false;
            }
            else if (saDevData[uiDevIdx].eReplyStatus == eBldMsgStatus.eReplyRxed) {
              // Accepted statuses are 1, 5 (READY|NO_APP) and 32769 (APP_WORD|READY); any other
              // value aborts.
              if (saDevData[uiDevIdx].uiBldStatus == (BLD_STATUS_APP_WORD | BLD_STATUS_READY) ||
                   saDevData[uiDevIdx].uiBldStatus == (BLD_STATUS_READY | BLD_STATUS_NO_APP) ||
                   saDevData[uiDevIdx].uiBldStatus == BLD_STATUS_READY) {
                // Received jumped to bootloader
                UpdateStatusLog(Messages.sStatusSucces, 1);
                eReplyStatus = eBldMsgStatus.eNoReply;
                // Blocks the dispatcher thread for 3 s per device; no ticks, replies or input are
                // handled meanwhile.
                Thread.Sleep(3000);

                uiDevIdx++;
                // After the last device, records are cleared so the broadcast phase starts from
                // eNoReply.
                if (uiDevIdx == saDevData.Length) {
                  eState = eStateUpload.eStateGetBldInfo;
                  uiDevIdx = 0;
                  for (int i = 0; i < saDevData.Length; i++) {
                    saDevData[i].eReplyStatus = eBldMsgStatus.eNoReply;
                    saDevData[i].uiBldStatus = 0;
                  }
                }

              }
              else {
                UpdateStatusLog(Messages.sStatusFail, 1);
                return false;
              }
            }
          }
          break;

        case eStateUpload.eStateGetBldInfo:
          {
            // Read Bld Version and status
            bStatusOnlyReply = true;
            if (eReplyStatus == eBldMsgStatus.eNoReply) {
              UpdateStatusLog("Reading bootloader info...", 0);
              // Fails if the send fails or if eReplyStatus is still eWaitForReply;
              // BldCommandBroadcast does not resend in that case.
              if (!GetBldStatusAndInfo()) {
                UpdateStatusLog(Messages.sStatusFail, 1);
                return false;
              }
              UpdateStatusLog(Messages.sStatusSucces, 1);
            }
            else if (eReplyStatus == eBldMsgStatus.eWaitForReply) {
              if (bBldCmdTimeOuted) {
                BldTimeout(false, 0);
                UpdateStatusLog(Messages.sStatusFail, 1);
                return false;
              }
              else {
                // Folds every device: the status becomes eReplyRxed only when all have replied,
                // and the device status words are ORed together. For example, replies of 1 and 3
                // give 3.
                eBldMsgStatus eStatus = eBldMsgStatus.eReplyRxed;
                uiBldStatus = 0;
                for (int i = 0; i < saDevData.Length; i++) {
                  eStatus &= saDevData[i].eReplyStatus;
                  uiBldStatus |= saDevData[i].uiBldStatus;
                }
                if (eStatus == eBldMsgStatus.eReplyRxed) {
                  eReplyStatus = eBldMsgStatus.eReplyRxed;
                }
              }
            }
            else if (eReplyStatus == eBldMsgStatus.eReplyRxed) {
              // Response already received, check out the response and status
              if (uiBldStatus == BLD_STATUS_READY) {
                for (int i = 0; i < saDevData.Length; i++) {
                  UpdateStatusLog("Device Address : " + saDevData[i].bDevAddr + " - Bootloader firmware revision :" + saDevData[i].bBldMajorVer + "." + saDevData[i].bBldMinorVer, 1);
                  UpdateStatusLog("", 1);
                }
                UpdateStatusLog(Messages.sStatusSucces, 1);
                eState = eStateUpload.eStateClearFlash;
                eReplyStatus = eBldMsgStatus.eNoReply;
                for (int i = 0; i < saDevData.Length; i++) {
                  saDevData[i].eReplyStatus = eBldMsgStatus.eNoReply;
                  saDevData[i].uiBldStatus = 0;

                }
                // Adds half a unit to the progress bar; clearing adds more below.
                pbarLog.Value += 0.5;
              }
              else {
                UpdateStatusLog(Messages.sStatusFail, 1);
                return false;
              }
            }
            // Exit with true and send another build command
            break;
          }

        case eStateUpload.eStateClearFlash:
          // Check application part of flash memory
          // This operation means to earase the application part of µC's program memory.
          // This takes some seconhds: max. 12 seconds for the TM4 1 MB flash parts.
          {
            bStatusOnlyReply = false;
            if (eReplyStatus == eBldMsgStatus.eNoReply) {
              // Send command to device to clear flash memory of application
              UpdateStatusLog("Start to clearing application part of flash memory ...", 0);
              // Returns false without logging when the broadcast cannot be sent.
              if (ClearFlash()) {
                UpdateStatusLog(Messages.sStatusSucces, 1);
                UpdateStatusLog("Clearing (it can takes few seconds)...", 0);
                // Update state and leave
                eState = eStateUpload.eStateClearingFlash;
                // Replaces the 1500 ms set by BldCommandBroadcast with 15000 ms, which is 150
                // ticks.
                BldTimeout(TMR_BLD_TIMEOUT_EN, 15000);    // 15 sec
                uiTickCounter = 0;
                dtStart = System.DateTime.Now;
                dtInterval = System.DateTime.Now;
              }
              else
                return false;
            }
          }
          break;

        case eStateUpload.eStateClearingFlash:
          // Adds one dot and 0.5 progress per elapsed second, so about 6 units accumulate over the
          // 12 s wait.
          if (System.DateTime.Now - dtInterval > TimeSpan.FromMilliseconds(1000)) {
            UpdateStatusLog(".", 0);
            pbarLog.Value += 0.5;
            dtInterval = System.DateTime.Now;
          } // update once a secs
          uiTickCounter++;
          // Replies are not examined until 12 s after the clear command, even if they arrive
          // sooner. Between 12 s and the 15 s timeout a missing reply fails the upload.
          if (System.DateTime.Now - dtStart > TimeSpan.FromMilliseconds(12000)) {
            if (eReplyStatus == eBldMsgStatus.eWaitForReply) {
              if (bBldCmdTimeOuted) {
                BldTimeout(false, 0);
                UpdateStatusLog(Messages.sStatusFail, 1);
                return false;
              }
              else {
                // uiBldStatus is not zeroed here, so device statuses are ORed onto the READY value
                // left from the info phase.
                eBldMsgStatus eStatus = eBldMsgStatus.eReplyRxed;
                for (int i = 0; i < saDevData.Length; i++) {
                  eStatus &= saDevData[i].eReplyStatus;
                  uiBldStatus |= saDevData[i].uiBldStatus;
                }

                if (eStatus == eBldMsgStatus.eReplyRxed) {
                  eReplyStatus = eBldMsgStatus.eReplyRxed;
                }
              }
            }
            else if (eReplyStatus == eBldMsgStatus.eReplyRxed) {
              if (uiBldStatus == BLD_STATUS_READY) {
                UpdateStatusLog(Messages.sStatusSucces, 1);
                eState = eStateUpload.eStateWriteFlash;
                eReplyStatus = eBldMsgStatus.eNoReply;
                // Only reply states are reset; the write phase zeroes uiBldStatus itself before
                // folding.
                for (int i = 0; i < saDevData.Length; i++)
                  saDevData[i].eReplyStatus = eBldMsgStatus.eNoReply;
                btnBreakUpload.IsEnabled = true;
                // Truncated to ushort, e.g. 6.5 becomes 6; the write phase scales from this value
                // up to 100.
                uiProgressVal = (ushort)pbarLog.Value;
              }
              else {
                UpdateStatusLog(Messages.sStatusFail, 1);
                return false;
              }
            }
          }
          break;

        case eStateUpload.eStateWriteFlash:
          // Write packet data into flash memory
          {
            var baPacketBuffer = new byte[bPacketSize];
            // Send write flash command with data
            if (eReplyStatus == eBldMsgStatus.eNoReply) {
              // Send the data over serial connection
              uiLastPacketIdx = uiPacketIdx;
              UpdateStatusLog("Packet " + uiPacketIdx + "...", 0);
              // A send failure leaves uiPacketIdx unchanged, so the next tick resends the same
              // packet; the third failure (count 3 > 2) aborts.
              if (!WriteDataToFlash(uiPacketIdx, baHexFileAsString[uiPacketIdx])) {
                UpdateStatusLog(Messages.sStatusFail, 1);
                eReplyStatus = eBldMsgStatus.eNoReply;
                uiRepeatPacketCnt++;
                if (uiRepeatPacketCnt > 2) {
                  return false;
                }
              }
            }
            else if (eReplyStatus == eBldMsgStatus.eWaitForReply) {
              // On timeout all records are reset so the same packet is resent on the next tick.
              // Because they are reset, the fold below cannot find a complete reply in this call.
              if (bBldCmdTimeOuted) {
                uiRepeatPacketCnt++;
                eReplyStatus = eBldMsgStatus.eNoReply;
                for (int i = 0; i < saDevData.Length; i++) {
                  saDevData[i].eReplyStatus = eBldMsgStatus.eNoReply;
                  saDevData[i].uiBldStatus = 0;
                }
                if (uiRepeatPacketCnt > 2)
                  return false;
                else {
                  BldTimeout(false, 0);
                  UpdateStatusLog(Messages.sStatusFail, 1);
                  Thread.Sleep(500);
                }
              }
              eBldMsgStatus eStatus = eBldMsgStatus.eReplyRxed;
              uiBldStatus = 0;
              for (int i = 0; i < saDevData.Length; i++) {
                // Every unit is folded in; one still waiting or reset makes eStatus 0, so the
                // packet counts as answered once all units have replied.
                eStatus &= saDevData[i].eReplyStatus;
                // Only devices that have replied contribute status bits.
                if (saDevData[i].eReplyStatus == eBldMsgStatus.eReplyRxed) {
                  uiBldStatus |= saDevData[i].uiBldStatus;
                }
              }
              if (eStatus == eBldMsgStatus.eReplyRxed) {
                eReplyStatus = eBldMsgStatus.eReplyRxed;
              }
            }
            else if (eReplyStatus == eBldMsgStatus.eReplyRxed) {
              // Advanced before the status check; the CRC-fail path steps it back so the same
              // packet is resent.
              uiPacketIdx++;
              // Analyze received response
              if (uiBldStatus == BLD_STATUS_READY) {
                // Write flash was succesfull
                uiRepeatedPacketSum += uiRepeatPacketCnt;
                uiRepeatPacketCnt = 0;
                UpdateStatusLog(Messages.sStatusSucces, 1);
              }
              else if ((uiBldStatus & BLD_STATUS_CRC_FAIL) != 0) {
                // Write flash failed, do the same packet again
                uiPacketIdx--;
                // The retry count resets only after a successful packet, so three consecutive CRC
                // failures abort.
                uiRepeatPacketCnt++;
                UpdateStatusLog(Messages.sStatusFail, 1);
                if (uiRepeatPacketCnt > 2) {
                  return false;
                }
              }
              else {
                UpdateStatusLog(Messages.sStatusFail, 1);
                return false;
              }
              // Set progress value and clear the status
              pbarLog.Value = uiProgressVal + uiPacketIdx * (100 - uiProgressVal) / (uiTotalPacketCount - 1d);
              eReplyStatus = eBldMsgStatus.eNoReply;              
              for (int i = 0; i < saDevData.Length; i++) saDevData[i].eReplyStatus = eBldMsgStatus.eNoReply;
            }

            // Check if it was last packet, upload Finished
            if (!bUploadEnabled) {
              eState = eStateUpload.eStateBreakUpload;
              return true;
            }

            // Checked after reply handling. With 101 arrays, the state moves on once the reply has
            // raised the index to 100.
            if (uiPacketIdx == (uiTotalPacketCount - 1)) {
              // We are finished, restart to jump to app
              UpdateStatusLog("Packet Transmitt Fail Count :" + uiRepeatedPacketSum, 1);
              eReplyStatus = eBldMsgStatus.eNoReply;
              eState = eStateUpload.eStateJumpToApp;
              for (int i = 0; i < saDevData.Length; i++) {
                saDevData[i].eReplyStatus = eBldMsgStatus.eNoReply;
                saDevData[i].uiBldStatus = 0;
              }
            }

            break;
          }

        case eStateUpload.eStateJumpToApp:
          {
            // Blocks the dispatcher for 100 ms on every tick in this state.
            Thread.Sleep(100);
            // Send command to device to jump to application
            if (saDevData[uiDevIdx].eReplyStatus == eBldMsgStatus.eNoReply) {
              pbarLog.Value = 0;
              btnBreakUpload.IsEnabled = false;
              eReplyStatus = eBldMsgStatus.eNoReply;
              for (int i = 0; i < saDevData.Length; i++) {
                saDevData[i].eReplyStatus = eBldMsgStatus.eNoReply;
                saDevData[i].uiBldStatus = 0;
              }
              BldTimeout(false, 0);
              bStatusOnlyReply = false;
              UpdateStatusLog("Device Address : " + saDevData[uiDevIdx].bDevAddr + " - Jumping to application...", 0);
              eReplyStatus = eBldMsgStatus.eWaitForReply;
              if (!JumpToApp((byte)uiDevIdx)) {
                UpdateStatusLog(Messages.sStatusFail, 1);
                return false;
              }
            }
            else if (saDevData[uiDevIdx].eReplyStatus == eBldMsgStatus.eWaitForReply &&
                             bBldCmdTimeOuted) {
              BldTimeout(false, 0);
              UpdateStatusLog(Messages.sStatusFail, 1);
              return false;
            }
            else if (saDevData[uiDevIdx].eReplyStatus == eBldMsgStatus.eReplyRxed) {
              if (saDevData[uiDevIdx].uiBldStatus == (BLD_STATUS_APP_WORD | BLD_STATUS_READY) ||
                   saDevData[uiDevIdx].uiBldStatus == (BLD_STATUS_READY | BLD_STATUS_NO_APP) ||
                   saDevData[uiDevIdx].uiBldStatus == BLD_STATUS_READY) {
                // Received jumped to application
                UpdateStatusLog(Messages.sStatusSucces, 1);
                // Blocks 500 ms between devices before the next device is addressed.
                Thread.Sleep(500);
                uiDevIdx++;
                if (uiDevIdx == saDevData.Length) {
                  eState = eStateUpload.eStateUploadFinished;
                  UpdateStatusLog("Uploading has been done succesfully!", 1);
                  btnBreakUpload.IsEnabled = true;
                  eReplyStatus = eBldMsgStatus.eNoReply;
                  uiDevIdx = 0;
                  for (int i = 0; i < saDevData.Length; i++)
                    saDevData[i].eReplyStatus = eBldMsgStatus.eNoReply;

                }
              }
              else {
                UpdateStatusLog(Messages.sStatusFail, 1);
                return false;
              }
            }
          }
          break;
        case eStateUpload.eStateUploadFinished:
          // Resets to the first state if UploadFW is stepped again after completion.
          eState = eStateUpload.eStateJumpToBld;
          break;
        case eStateUpload.eStateBreakUpload:
          // Returning false also makes the tick handler log its failure message.
          UpdateStatusLog("Uploading has been interrupted by user!", 1);
          return false;
      }
      // Return true, we still want to jump to App
      return true;
    }

    /// <summary>
    /// Returns the new state as a byte. Any status other than eWaitForReply is overwritten with
    /// eWaitForReply.
    /// </summary>
    public byte WaitForReply() {
      if (eReplyStatus == eBldMsgStatus.eWaitForReply && bMsgRxedSuccesfully)
        eReplyStatus = eBldMsgStatus.eReplyRxed;
      else {
        eReplyStatus = eBldMsgStatus.eWaitForReply;
      }
      return (byte)eReplyStatus;
    }

    #endregion

    #region Commands

    /// <summary>
    /// Sends at most one broadcast at a time: while eReplyStatus is eWaitForReply nothing is sent
    /// and false is returned.
    /// </summary>
    public bool BldCommandBroadcast(ushort uiBldCmd, ushort uiPacketNumber, byte[] baPacketData) {
      if (eReplyStatus != eBldMsgStatus.eWaitForReply) {
        // The aggregate and every record are marked waiting before transmission, so
        // ReceivedBldReply accepts replies to this command.
        eReplyStatus = eBldMsgStatus.eWaitForReply;
        for (int i = 0; i < saDevData.Length; i++) {
          saDevData[i].eReplyStatus = eBldMsgStatus.eWaitForReply;
        }
        if (SerialCom_TCP3500_1048G.TxMsg_WriteBootloader((byte)BLD_BROADCAST_GLOBAL_ADDRESS, uiBldCmd,
                                 uiPacketNumber, baPacketData, true)) {
          // 1500 ms, which is 15 ticks at the 100 ms interval.
          BldTimeout(TMR_BLD_TIMEOUT_EN, 1500);
          return true;
        }
        else {
          // The records stay at eWaitForReply; only the aggregate shows the error.
          eReplyStatus = eBldMsgStatus.eTxError;
          return false;
        }
      }
      else {
        // New command cannot be send yet because last command was not responsed
        eReplyStatus = (eBldMsgStatus)WaitForReply();
        return false;
      }
    }

    /// <summary>
    /// Send Bootloader command
    /// </summary>
    /// <returns>True if succeeded</returns>
    public bool BldCommand(byte bDevIdx, ushort uiBootControl, ushort uiPacketNumber, byte[] baPacketData) {
      // Gated on the device's own record rather than on the aggregate status.
      if (saDevData[bDevIdx].eReplyStatus != eBldMsgStatus.eWaitForReply) {
        // Send the New command and wait for Reply
        saDevData[bDevIdx].eReplyStatus = eBldMsgStatus.eWaitForReply;
        if (SerialCom_TCP3500_1048G.TxMsg_WriteBootloader(saDevData[bDevIdx].bDevAddr, uiBootControl,
                                 uiPacketNumber, baPacketData, true)) {
          // 1000 ms, which is 10 ticks.
          BldTimeout(TMR_BLD_TIMEOUT_EN, 1000);
          return true;
        }
        else {
          saDevData[bDevIdx].eReplyStatus = eBldMsgStatus.eTxError;
          return false;
        }
      }
      else {
        // New command cannot be send yet because last command was not responsed
        saDevData[bDevIdx].eReplyStatus = (eBldMsgStatus)WaitForReply();
        return false;
      }
    }

    /// <summary>
    /// Send command to device to jump to application
    /// </summary>
    public bool JumpToApp(byte bDevIdx) {
      // The device address is carried in the packet number field, with no payload.
      return BldCommand(bDevIdx, BLD_JUMP_TO_BLD, saDevData[bDevIdx].bDevAddr,
                   new byte[0]);
    }
    /// <summary>
    /// Send command to device to jump to bootloader
    /// </summary>
    public bool JumpToBld(byte bDevIdx) {
      return BldCommand(bDevIdx, BLD_JUMP_TO_BLD, saDevData[bDevIdx].bDevAddr,
                   new byte[0]);
    }

    /// <summary>
    /// Read status (and info?) from bootloader command
    /// </summary>
    /// <returns></returns>
    public bool GetBldStatusAndInfo() {
      // Packet number 0; replies are parsed as version data because the info phase sets
      // bStatusOnlyReply.
      return BldCommandBroadcast(BLD_BOOT_CONTROL, 0, new byte[0]);
    }

    /// <summary>
    /// Process Bootloader message after received succesfully
    /// </summary>
    /// <param name="bRxAddr"></param>
    /// <param name="baRxData"></param>
    public bool ReceivedBldReply(byte bRxAddr, byte[] baRxData) {
      // Replies count only while the aggregate is eWaitForReply; otherwise they are ignored and
      // false is returned.
      if (eReplyStatus == eBldMsgStatus.eWaitForReply) {
        // update and continue
        for (int i = 0; i < saDevData.Length; i++) {
          // The first record with this address that is still waiting takes the reply, so with
          // duplicate addresses each reply fills the next waiting record.
          if (bRxAddr == saDevData[i].bDevAddr && saDevData[i].eReplyStatus == eBldMsgStatus.eWaitForReply) {
            // Bytes 8-9 form a big-endian status word, e.g. 0x80, 0x01 gives 32769.
            saDevData[i].uiBldStatus = (ushort)((baRxData[8] << 8) + baRxData[9]);
            if (!bStatusOnlyReply) {
              saDevData[i].uiLastPacketIdx = uiLastPacketIdx;
              // The echoed index in bytes 10-11 is compared, but both outcomes mark the record
              // replied and return true.
              if (saDevData[i].uiLastPacketIdx ==
                   (ushort)((baRxData[10] << 8) + baRxData[11])) {
                saDevData[i].eReplyStatus = eBldMsgStatus.eReplyRxed;
                return true;
              }
              else {
                saDevData[i].eReplyStatus = eBldMsgStatus.eReplyRxed;
                return true;
              }
            }
            else {
              saDevData[i].bBldMajorVer = (byte)baRxData[10];
              saDevData[i].bBldMinorVer = (byte)baRxData[11];
              saDevData[i].eReplyStatus = eBldMsgStatus.eReplyRxed;
              return true;
            }
          }
        }
      }
      // Also returned when no waiting record matches, which includes a second reply from a device
      // that has already answered.
      return false;      
    }
    
    /// <summary>
    /// Updates the aggregate status directly instead of a device record; the index comparison does
    /// not change the result.
    /// </summary>
    public bool ReceivedBldPacket(byte[] baRxData) {
      if (eReplyStatus == eBldMsgStatus.eWaitForReply) {
        // update and continue
        uiBldStatus = (ushort)((baRxData[8] << 8) + baRxData[9]);
        if (uiLastPacketIdx == (ushort)((baRxData[10] << 8) + baRxData[11])) {
          eReplyStatus = eBldMsgStatus.eReplyRxed;
          return true;
        }
        else {
          eReplyStatus = eBldMsgStatus.eReplyRxed;
          return true;
        }
      }
      return false;
    }
    /// <summary>
    /// Clear flash memory in bootloader
    /// </summary>
    /// <returns>True if the command successfull</returns>
    public bool ClearFlash() {

      // The clear key is sent in the packet number field.
      return BldCommandBroadcast(BLD_CLEAR_FLASH,
                        BLD_CLEAR_FLASH_KEY, new byte[0]);
    }
    /// <summary>
    /// Write data into flash memory
    /// </summary>
    /// <param name="uiPacketNumber">Packet number</param>
    /// <param name="baPacketData">Packet data</param>
    /// <returns>True if the command sucdessfull</returns>
    public bool WriteDataToFlash(ushort uiPacketNumber, byte[] baPacketData) {
      // The packet index goes in the packet number field so the device can echo it back in bytes
      // 10-11.
      return BldCommandBroadcast(BLD_WRITE_PAGE, uiPacketNumber, baPacketData);
    }

    #endregion

    #region CRC 
    /// <summary>
    /// MSB-first CRC with polynomial 0x07. Masking to 8 bits after each byte means only the low
    /// byte of the initial 0xFFFF takes effect, so the start value is effectively 0xFF. datalength
    /// must not exceed data.Length.
    /// </summary>
    public int CRC8(byte[] data, int datalength) {
      int crc = 0xFFFF;
      int polynomial = 0x07;
      for (int i = 0; i < datalength; i++) {
        crc ^= (data[i] & 0xFF);
        for (int j = 0; j < 8; j++) {
          if ((crc & 0x80) != 0) {
            crc = crc << 1;
            crc ^= polynomial;
          }
          else {
            crc = crc << 1;
          }
        }
        crc &= 0xFF;
      }
      return crc;
    }

    /// <summary>
    /// MSB-first CRC-16 with polynomial 0x1021, initial value 0xFFFF, no reflection and no final
    /// XOR. datalength must not exceed data.Length.
    /// </summary>
    public ushort CRC16(byte[] data, int datalength) {
      ushort crc = 0xFFFF;
      ushort polynomial = 0x1021;
      for (int i = 0; i < datalength; i++) {
        crc = (ushort)(crc ^ ((data[i] & 0xFF) << 8));
        for (int j = 0; j < 8; j++) {
          if ((crc & 0x8000) != 0) {
            crc = (ushort)(crc << 1);
            crc = (ushort)(crc ^ polynomial);
          }
          else {
            crc = (ushort)(crc << 1);
          }
        }
      }
      return crc;
    }
    #endregion
    #region Function in Usage
    /// <summary>
    /// Only new_line == 1 appends a line break; the callers in this class use 0 to continue a line,
    /// e.g. "Packet 3..." followed by the status text.
    /// </summary>
    public void UpdateStatusLog(string text, byte new_line) {
      if (new_line == 1)
        text += Environment.NewLine;
      // WPF requires this to run on the dispatcher thread; the calls in this class come from
      // DispatcherTimer ticks.
      tbLog.AppendText(text);
      tbLog.ScrollToEnd();
    }
    #endregion
    #region Utilities
    /// <summary>
    /// Synchronously invokes an empty delegate at ApplicationIdle priority, so queued work of
    /// higher priority, such as rendering and input, runs first.
    /// </summary>
    public static void DoEvents() {
      Application.Current.Dispatcher.Invoke(DispatcherPriority.ApplicationIdle,
                                   new ThreadStart(delegate{}));
    }
    /// <summary>
    /// Enabling resets the count and the flag and restarts the timer; disabling stops it and clears
    /// the flag.
    /// </summary>
    private void BldTimeout(bool enable, ushort uiTimeOut1Ms) {
      if (enable) {
        // Uses the Milliseconds component of Interval, which must be between 1 and 999 ms; e.g.
        // 15000 / 100 = 150 ticks.
        uiBldCmdTimeOut = (ushort)(uiTimeOut1Ms / Convert.ToUInt16(tmrBldCmdTimeOut.Interval.Milliseconds));
        bBldCmdTimeOuted = false;
        uiBldCmdTimeOutTickCnt = 0;
        tmrBldCmdTimeOut.Start();
      }
      else if (!enable) {
        tmrBldCmdTimeOut.Stop();
        bBldCmdTimeOuted = false;
      }
    }
    
    private void tmrBldCmdTimeOut_Tick(object sender, EventArgs e) {
      uiBldCmdTimeOutTickCnt++;
      // Strictly greater, so a limit of 15 sets the flag on the 16th tick, about 1.6 s; the timer
      // then stops itself.
      if (uiBldCmdTimeOutTickCnt > uiBldCmdTimeOut) {
        tmrBldCmdTimeOut.Stop();
        uiBldCmdTimeOutTickCnt = 0;
        bBldCmdTimeOuted = true;
      }
    }

    
    #endregion
  }
}
