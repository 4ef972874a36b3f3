/*
 * Drives a device bootloader through four timer-stepped state machines: firmware upload, log read,
 * log erase and force boot. A 10 ms timer calls each machine's step method on every tick, and each
 * call advances its machine by at most one state. The decisions rest on retry counters,
 * stopwatches and a reply status that ProcessMsg sets as incoming messages arrive. Outgoing
 * messages go through BldCommand, which passes them to TxMsgDelegate and, for requests that expect
 * an answer, arms a one-second reply wait that the tick turns into a timeout. The start methods
 * only move a machine out of eNone when bind reports nothing in progress, and Break sends the
 * first active machine to its done state. All four machines share retryCnt, swProcessing and
 * eReplyStatus, so each relies on being the only one active.
 */
using System;
using DradeZa;
using ZennoTec;
using FenriTro;
using System.Timers;
using System.Diagnostics;

namespace FenriTro
{
    public class Uploader : base_Uploader
    {        
        /// <summary>
        /// Raises tmr_Tick, which steps every state machine; the constructor sets it to 10 ms and
        /// enables it.
        /// </summary>
        System.Timers.Timer tmr = new System.Timers.Timer();
        /// <summary>
        /// State of each machine; eNone means idle. The explicit eNone initializers matter because
        /// eStart is each enum's first member, so a default value would start that machine as soon
        /// as the timer ticks.
        /// </summary>
        eUploadState uploadState = eUploadState.eNone;
        eReadLogState readLogState = eReadLogState.eNone;
        eEraseLogState eraseLogState = eEraseLogState.eNone;
        eForceState forceState = eForceState.eNone;
        /// <summary>
        /// Upload state that eGetStatus moves to once a status reply has arrived; SetGetStatusState
        /// sets it before every use.
        /// </summary>
        eUploadState uploadStateAfterGetStatus;
        private int bldTimeoutMs;

        /// <summary>
        /// Reassembles multi-part replies that arrive as commands 240 and 241; eReadLog replaces it
        /// with a fresh instance before each log request.
        /// </summary>
        private DradeZa.ProtocolObbetixTransport obbetixTransportProtocol = new DradeZa.ProtocolObbetixTransport();
       
        /// <summary>
        /// Pacing clock shared by all machines. Processing reads and restarts it, and every
        /// SetNextState restarts it, so it measures time spent in the current state or since the
        /// last paced action.
        /// </summary>
        Stopwatch swProcessing = new Stopwatch();
        /// <summary>
        /// Times the whole firmware upload for the elapsed-time line in eDone.
        /// </summary>
        Stopwatch swUpdateTime = new Stopwatch();
        Stopwatch swlogReadTime = new Stopwatch();
        /// <summary>
        /// Time since a reply wait was armed; the tick marks eTimeout once it passes 1000 ms while
        /// still waiting.
        /// </summary>
        Stopwatch swWaitForReply = new Stopwatch();
        /// <summary>
        /// Time since the last log part arrived; eReading gives up after 2000 ms without one.
        /// </summary>
        Stopwatch swLogReceivedTimeStamp = new Stopwatch();

        /// <summary>
        /// Status flags from command 210; zero means no flag set. SetGetStatusState clears it
        /// before each status request so that only the fresh reply is judged.
        /// </summary>
        ProtocolObbetixBld.fBldStatus bldStatus;
        /// <summary>
        /// Firmware as hex lines, sent in order and indexed by packetId.
        /// </summary>
        byte[][] hexLines;

        int packetId;
        /// <summary>
        /// Shared retry counter, reset to 0 by every SetNextState overload so that each state
        /// counts its own attempts.
        /// </summary>
        int retryCnt = -1;
        /// <summary>
        /// Number of status polls made while waiting for flash init; compared with
        /// WaitForInitTimeoutMs / 1000.
        /// </summary>
        int retryWaitInitCnt = -1;
        /// <summary>
        /// Count of send-data-error retries for the current batch; reset after a batch succeeds.
        /// </summary>
        int retryWrite = -1;
        int numOfLogs;
        int logVersion;

        /// <summary>
        /// Set by the command 227 parse; cleared at erase start so that only a reply received after
        /// the erase can report success.
        /// </summary>
        bool logIsErased;
        /// <summary>
        /// Cleared at upload start and checked after the log-info reply, where true stops the
        /// upload.
        /// </summary>
        bool isLogMemoryFull;

        /// <summary>
        /// Concatenated log payloads, each without its first byte; SaveLog writes this buffer.
        /// </summary>
        byte[] logData;
        /// <summary>
        /// Command code of the last request sent with a reply expected. ProcessMsg marks the reply
        /// received when a message with the same code arrives, and a value of 0 never matches.
        /// </summary>
        byte waitForCmd;
        byte connected_bldVerMajor;
        byte connected_bldVerMinor;

        /// <summary>
        /// Makes a tick skip its work while an earlier tick is still running, since
        /// System.Timers.Timer can raise Elapsed again on another thread pool thread before the
        /// handler returns.
        /// </summary>
        bool lockTimer = false;
        /// <summary>
        /// Lines sent since the last write command; it is the count passed to GetMsg_Write and the
        /// amount packetId is rewound by when a batch is retried.
        /// </summary>
        uint numOfWriteHexLines;
        /// <summary>
        /// Reply tracking shared by all machines: eNoReply before a request, eWaitForReply once
        /// BldCommand arms it, eReplyRxed from ProcessMsg, eTimeout from the tick.
        /// </summary>
        eBldMsgStatus eReplyStatus;

        /// <summary>
        /// The timer is enabled here, so ticks run from construction on, but every machine stays in
        /// eNone until a start method is called.
        /// </summary>
        public Uploader()
        {
            tmr.Elapsed += new System.Timers.ElapsedEventHandler(this.tmr_Tick);
            tmr.Interval = 10;
            tmr.Enabled = true;
        }
       
        /// <summary>
        /// Steps all four machines in a fixed order, then checks the reply timeout. A timeout set
        /// here is seen by the machines only on the next tick.
        /// </summary>
        private void tmr_Tick(object sender, EventArgs e)
        {

            if (lockTimer == false)
            {
                lockTimer = true;
                UploadFW();
                ReadLog();
                EraseLog();
                ForceBoot();
                if ((eReplyStatus == eBldMsgStatus.eWaitForReply) && (swWaitForReply.ElapsedMilliseconds > 1000))
                {
                    eReplyStatus = eBldMsgStatus.eTimeout;
                }
                lockTimer = false;
            }

        }

        /// <summary>
        /// Returns true and restarts the pacing clock once at least timeMs has passed since its
        /// last restart, and false otherwise. For example, a state calling Processing(100) on every
        /// 10 ms tick gets true about every tenth tick, so it acts once per 100 ms. Processing(0)
        /// always restarts the clock and is used that way to reset it.
        /// </summary>
        private bool Processing(uint timeMs)
        {
            if(swProcessing.ElapsedMilliseconds >= timeMs)
            {
                swProcessing.Restart();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Appends text to bind.UploadLog; UpdateStatusLog("", true) adds an empty line as a
        /// separator.
        /// </summary>
        private void UpdateStatusLog(string text, bool newLine)
        {
            if (newLine)
            {
                text += Environment.NewLine;
            }
            bind.UploadLog += text;
        }

        /// <summary>
        /// Stores the fields carried by the handled command codes, then checks the code against the
        /// pending reply. Because parsing comes first, a machine that sees eReplyRxed also sees the
        /// values parsed from that reply.
        /// </summary>
        public override void ProcessMsg(Message msg)
        {
            switch(msg.Cmd)
            {
                case 209:
                    ushort bldId;
                    byte additions;                    
                    ProtocolObbetixBld.ParseMsg_BldInfo(msg, out connected_bldVerMajor, out connected_bldVerMinor, out bldId, out additions);
                    break;
                case 210:
                    ProtocolObbetixBld.ParseMsg_BldStatus(msg, out bldStatus);
                    break;
                case 227:
                    ProtocolObbetixBld.ParseMsg_LogInfo(msg, out numOfLogs, out logIsErased, out logVersion);
                    break;
                // Log data parts go to the reassembler with MsgDataLen - 1 as the length argument,
                // and the receive timeout restarts on each part.
                case 240:
                    obbetixTransportProtocol.ParseMsg_ObbetixTransportMsg(msg, (config.MsgDataLen -1));
                    swLogReceivedTimeStamp.Restart();
                    break;               
                case 241:
                    obbetixTransportProtocol.ParseMsg_ObbetixTransportMsg(msg, (config.MsgDataLen - 1));
                    swLogReceivedTimeStamp.Restart();

                    break;
                  
            }

            // Any message whose code equals waitForCmd counts as the reply, whichever request
            // produced it.
            if ((msg.Cmd == waitForCmd) && (waitForCmd != 0)) 
            {
                eReplyStatus = eBldMsgStatus.eReplyRxed;
            }
        }

        /// <summary>
        /// Sends msg through TxMsgDelegate when a delegate is set. When waitForReply is true, it
        /// records the command code to match and arms the reply wait.
        /// </summary>
        private void BldCommand(Message msg, bool waitForReply)
        {
            msg.WaitForReplay = waitForReply;
            if (TxMsgDelegate != null)
            {
                TxMsgDelegate(msg);
            }

            if (waitForReply)
            {
                waitForCmd = msg.Cmd;
                // The wait clock restarts only when no wait is already armed, so repeated requests
                // do not push the 1 s deadline back. For example, eSendForce sends two
                // reply-expecting requests each tick: the clock runs from the first request, and
                // waitForCmd ends up holding the code of the status request, the last one sent.
                if (eReplyStatus != eBldMsgStatus.eWaitForReply)
                {
                    swWaitForReply.Restart();
                }
                     eReplyStatus = eBldMsgStatus.eWaitForReply;
            }
        }

        /// <summary>
        /// Only marks the upload as started; the next timer tick does the actual work.
        /// </summary>
        public override void StartFWUpload()
        {
            if (bind.UploaderNotInProgress)
            {
                uploadState = eUploadState.eStart;
            }
        }

        /// <summary>
        /// Checks the machines in the order upload, force boot, read log, erase log, and sends only
        /// the first active one to its done state. That done state clears progress and returns the
        /// machine to eNone on the next tick; an interrupted upload also logs "Uploading done" with
        /// the elapsed time.
        /// </summary>
        public override void Break()
        {
            if (uploadState != eUploadState.eNone)
            {
                UpdateStatusLog("", true);
                UpdateStatusLog("Uploading was interrupted", true);
                uploadState = eUploadState.eDone;
            }
            else if (forceState != eForceState.eNone)
            {
                UpdateStatusLog("", true);
                UpdateStatusLog("Force boot was interrupted", true);
                forceState = eForceState.eDone;
            }
            else if (readLogState != eReadLogState.eNone)
            {
                UpdateStatusLog("", true);
                UpdateStatusLog("Read log was interrupted", true);
                readLogState = eReadLogState.eDone;
            }
            else if (eraseLogState != eEraseLogState.eNone)
            {
                UpdateStatusLog("", true);
                UpdateStatusLog("Erase log was interrupted", true);
                eraseLogState = eEraseLogState.eDone;          
            }
            
        }

        /// <summary>
        /// Enters an upload state with a restarted pacing clock and retryCnt at 0; the three other
        /// overloads do the same for their own machines.
        /// </summary>
        private void SetNextState(eUploadState nextState)
        {
            Processing(0);
            retryCnt = 0;            
            uploadState = nextState;
        }

        /// <summary>
        /// Routes the upload through eGetStatus and back to nextState. Clearing bldStatus and the
        /// reply status makes eGetStatus send a new request and makes the return state see only
        /// flags from that reply.
        /// </summary>
        private void SetGetStatusState(eUploadState nextState)
        {            
            Processing(0);
            retryCnt = 0;
            uploadStateAfterGetStatus = nextState;
            bldStatus = 0;
            eReplyStatus = eBldMsgStatus.eNoReply;
            uploadState = eUploadState.eGetStatus;
        }

        /// <summary>
        /// Returns true only when the file loads, the app ID, app revision, app date and bootloader
        /// revision can all be read, and the product and subdevice IDs match config. bind.FilePath
        /// is stored as soon as the four reads succeed, even if the IDs then differ. Any exception
        /// is caught, logged and turned into false.
        /// </summary>
        public override bool LoadHexFile(string path, bool updateLog)
        {
            try
            {
                HexFileUtility f = new HexFileUtility();
                f.LoadFile(path);
                // The processor type and info addresses from config are set on the parser after
                // the file is loaded and before the ID and revision reads.
                f.ProcesorType = config.ProcesorType;
                f.InfoAddressFw = config.InfoAddressFw;
                f.InfoAddressBld = config.InfoAddressBld;
                ushort subDeviceId;
                ushort productId;
                byte major;
                byte minor;
                byte revision;
                ushort year;
                ushort month;
                ushort day;
                byte bldMajor;
                byte bldMinor;
                if (f.GetAppId(out subDeviceId, out productId) &&
                    f.GetAppRevision(out major, out minor, out revision) &&
                    f.GetAppDate(out year, out month, out day) &&
                    f.GetBldRevision(out bldMajor, out bldMinor))
                {
                    bind.FilePath = path;
                    if (updateLog)
                    {
                        bind.UploadLog += Environment.NewLine + "Firmware was loaded successfully" + Environment.NewLine +
                                          "Product ID : " + productId + Environment.NewLine +
                                          "Subdevice ID : " + subDeviceId + Environment.NewLine +
                                          "Firmware version  : " + major + "." + minor + "." + revision + Environment.NewLine +
                                          "Firmware date : " + year + "." + month + "." + day + Environment.NewLine +
                                          "Bootloader version : " + bldMajor + "." + bldMinor + Environment.NewLine;
                        if (productId != config.ProductId)
                        {
                            bind.UploadLog += "Error, Product ID is different" + Environment.NewLine;
                        }
                        if (subDeviceId != config.SubdeviceId)
                        {
                            bind.UploadLog += "Error, Subdevice ID is different" + Environment.NewLine;
                        }
                    }

                    // The ID check is repeated outside the updateLog branch so that the result
                    // does not depend on whether logging was requested.
                    if ((productId != config.ProductId) || (subDeviceId != config.SubdeviceId))
                    {
                        return false;
                    }
                    return true;
                }
                bind.UploadLog += "Firmware loaded failed" + Environment.NewLine;
            }

            catch
            {
                bind.UploadLog += "Firmware loaded failed" + Environment.NewLine;
            }
            return false;
        }

        /// <summary>
        /// Logs one line for each flag set in bldStatus, so several lines can appear together.
        /// </summary>
        private void ShowBldErrorStatus()
        {
            UpdateStatusLog("Bootloader status error,", true);

            if ((bldStatus & ProtocolObbetixBld.fBldStatus.fBusyState) == ProtocolObbetixBld.fBldStatus.fBusyState)
            {
                UpdateStatusLog("Bootloader is busy", true);
            }

            if ((bldStatus & ProtocolObbetixBld.fBldStatus.fErraseError) == ProtocolObbetixBld.fBldStatus.fErraseError)
            {
                UpdateStatusLog("Bootloader errase flash error", true);
            }

            if ((bldStatus & ProtocolObbetixBld.fBldStatus.fGeneralError) == ProtocolObbetixBld.fBldStatus.fGeneralError)
            {
                UpdateStatusLog("Bootloader general error", true);
            }

            if ((bldStatus & ProtocolObbetixBld.fBldStatus.fSendDataError) == ProtocolObbetixBld.fBldStatus.fSendDataError)
            {
                UpdateStatusLog("Bootloader send data error", true);
            }

            if ((bldStatus & ProtocolObbetixBld.fBldStatus.fWriteLogError) == ProtocolObbetixBld.fBldStatus.fWriteLogError)
            {
                UpdateStatusLog("Bootloader write log error", true);
            }

            if ((bldStatus & ProtocolObbetixBld.fBldStatus.fEraseLogError) == ProtocolObbetixBld.fBldStatus.fEraseLogError)
            {
                UpdateStatusLog("Bootloader errase log error", true);
            }

            if ((bldStatus & ProtocolObbetixBld.fBldStatus.fWriteError) == ProtocolObbetixBld.fBldStatus.fWriteError)
            {
                UpdateStatusLog("Bootloader write error", true);
            }

            if ((bldStatus & ProtocolObbetixBld.fBldStatus.fNewBldShaError) == ProtocolObbetixBld.fBldStatus.fNewBldShaError)
            {
                UpdateStatusLog("New Bootloader SHA256 error", true);
            }

            if ((bldStatus & ProtocolObbetixBld.fBldStatus.fAppShaError) == ProtocolObbetixBld.fBldStatus.fAppShaError)
            {
                UpdateStatusLog("New App SHA256 error", true);
            }
        }

        /// <summary>
        /// Upload sequence: open a session and read the bootloader version, check log info, write a
        /// log record, init flash, wait until status is clear, send hex lines in batches with a
        /// write command and status check after each, finish with the signature, check the final
        /// status, close the session. Each call makes at most one step of this.
        /// </summary>
        private void UploadFW()
        {
            // Runs on every tick, so the wait used after each write command is always 2000 ms,
            // whatever config held before.
            config.WaitAfterWriteMs = 2000;
            switch (uploadState)
            {

                case eUploadState.eNone:
                    return;

                case eUploadState.eStart:
                    bind.UploadInProgress = true;
                    UpdateStatusLog("", true);

                    if (new BinaryFile().ReadHexFileAsBinHexLines(bind.FilePath, out hexLines))
                    {                        
                        // Progress counts batches and rounds up. For example, 105 lines with 10
                        // per batch gives 10, plus 1 for the remainder, so 11.
                        bind.ProgressMax = hexLines.Length / config.CntHexLinesToWrite;
                        if ((hexLines.Length % config.CntHexLinesToWrite) != 0)
                        {
                            bind.ProgressMax++;
                        }
                        bind.ProgressVal = 0;
                        packetId = 0;
                        swUpdateTime.Restart();
                        bldStatus = 0;
                        retryWaitInitCnt = 0;
                        isLogMemoryFull = false;
                        
                        UpdateStatusLog("Init programming session..", true);
                        eReplyStatus = eBldMsgStatus.eNoReply;
                        SetNextState(eUploadState.eInitProgrammingSession);
                    }
                    else
                    {
                        UpdateStatusLog("Reading binary file failed", true);
                        SetNextState(eUploadState.eDone);
                    }
                    break;

                // Every 100 ms, odd attempts send InitProgrammingSession without a reply and even
                // attempts ask for bootloader info with a reply. A timeout does not end this loop,
                // because it only looks for eReplyRxed; after 50 attempts, about 5 s, it gives up.
                case eUploadState.eInitProgrammingSession:
                    
                    if (eReplyStatus != eBldMsgStatus.eReplyRxed)
                    {
                        if (retryCnt == 50)
                        {
                            UpdateStatusLog("Get info failed", true);
                            SetNextState(eUploadState.eDone);                        
                        }
                        else if (Processing(100))
                        {
                            retryCnt++;
                            if ((retryCnt % 2) == 0)
                            {
                                BldCommand(ProtocolObbetixBld.GetMsg_BldInfo(), true);
                            }
                            else
                            {
                                BldCommand(ProtocolObbetixBld.InitProgrammingSession(config.SubdeviceId, config.ProductId), false);
                            }
                        }
                    }                    
                    else
                    {
                        UpdateStatusLog("Connected bootloader version : " + connected_bldVerMajor + "." + connected_bldVerMinor, true);
                        SetNextState(eUploadState.eGetLogInfo);
                        // Reset after the state change so that eGetLogInfo sees eNoReply and sends
                        // its request.
                        eReplyStatus = eBldMsgStatus.eNoReply;
                    }

                    break;

                // Sends the log-info request once on eNoReply and waits. A reply moves on, unless
                // the log memory flag is set, and a 1 s timeout ends the upload.
                case eUploadState.eGetLogInfo:

                    switch (eReplyStatus)
                    {
                        case eBldMsgStatus.eNoReply:
                            BldCommand(ProtocolObbetixBld.GetMsg_LogGetInfo(config.SubdeviceId), true);
                            break;

                        case eBldMsgStatus.eWaitForReply:

                            break;

                        case eBldMsgStatus.eReplyRxed:
                            if(isLogMemoryFull)
                            {
                                UpdateStatusLog("Error, memory to store log is full", true);
                                SetNextState(eUploadState.eDone);
                                
                            }
                            else
                            {
                                SetNextState(eUploadState.eWriteLog);
                            }
                            break;

                        case eBldMsgStatus.eTimeout:
                            UpdateStatusLog("Get bootloader log info failed", true);
                            SetNextState(eUploadState.eDone);
                            break;
                    }

                    break;
                // After 100 ms in this state, builds a log record from
                // UploaderLog.CreateLogDataVer2 and sends it without waiting for a reply. A
                // message longer than MsgDataLen - 1 bytes is split by BuildTPData and its parts
                // are sent in order.
                case eUploadState.eWriteLog:
                    if(Processing(100))
                    {
                        UpdateStatusLog("Write log...", true);
                        Message msg = ProtocolObbetixBld.GetMsg_LogWrite(UploaderLog.CreateLogDataVer2());
                        if (msg.Data.Length > (config.MsgDataLen - 1))
                        { 
                            Message[] msgData = ProtocolObbetixTransport.BuildTPData(msg, config.PacketSize, config.MsgDataLen - 1);
                            for(int i = 0; i < msgData.Length; i++)
                            {
                                Message msgSend = msgData[i];
                                BldCommand(msgSend, false);                            
                            }
                        }
                        else
                        {
                            BldCommand(msg, false);
                        }
                        SetNextState(eUploadState.eInit);
                    }
                    break;

                // Sends the flash init command without waiting; eWaitForInit then polls status to
                // see whether it completed.
                case eUploadState.eInit:
                    UpdateStatusLog("Preparing..", true);
                    BldCommand(ProtocolObbetixBld.GetMsg_InitFlash(config.SubdeviceId), false);
                    SetNextState(eUploadState.eWaitForInit);
                    break;

                // Checks 1 s after entering the state. After at least one poll, a status of 0
                // starts writing, and any flag other than fInitReady is an error; fInitReady alone
                // falls through to another poll. For example, a WaitForInitTimeoutMs of 10000
                // allows 10 polls. Each poll goes through eGetStatus and comes back here with a
                // restarted clock.
                case eUploadState.eWaitForInit:
                    if (swProcessing.ElapsedMilliseconds >= 1000)
                    {
                        if (retryWaitInitCnt > 0)
                        {
                            if (bldStatus == 0)
                            {
                                SetNextState(eUploadState.eWrite);
                                retryWrite = 0;
                                break;
                            }
                            else if ((bldStatus & ~ProtocolObbetixBld.fBldStatus.fInitReady) != 0)
                            {
                                ShowBldErrorStatus();
                                SetNextState(eUploadState.eDone);
                                break;
                            }
                        }

                        if (retryWaitInitCnt >= (config.WaitForInitTimeoutMs/ 1000))
                        {
                            UpdateStatusLog("Init programming session error", true);
                            SetNextState(eUploadState.eDone);
                        }
                        else if (Processing(config.WaitAfterInitMs))
                        { 
                            retryWaitInitCnt++;
                            SetGetStatusState(eUploadState.eWaitForInit);
                        }
                    }

                    break;

                // Once WaitAfterSendHexLineMs has passed, sends up to CntHexLinesToWrite / 2 lines
                // in this tick. A batch ends when packetId reaches a multiple of
                // CntHexLinesToWrite or the last line. For example, with 10 lines per batch, 5
                // lines go out per tick and Write(10) follows the second tick.
                case eUploadState.eWrite:
                    if (Processing(config.WaitAfterSendHexLineMs))
                    {
                        Message msg;
                        for (int i = 0; i < (config.CntHexLinesToWrite / 2); i++)
                        {
                            if ((packetId == 0) && (retryWrite == 0)) 
                                
                            {
                                UpdateStatusLog("Write...", true);
                                numOfWriteHexLines = 0;
                            }
                            msg = ProtocolObbetixBld.GetMsg_SendData(hexLines[packetId]);
                            if (msg.Data.Length > (config.MsgDataLen - 1))
                            {
                                Message[] msgData = ProtocolObbetixTransport.BuildTPData(msg, config.PacketSize, config.MsgDataLen - 1);
                                for (int j = 0; j < msgData.Length; j++)
                                {
                                    Message msgSend = msgData[j];
                                    BldCommand(msgSend, false);
                                }
                            }
                            else
                            {
                                BldCommand(msg, false);
                            }

                         
                            packetId++;
                            numOfWriteHexLines++; 
                            if (((packetId % (config.CntHexLinesToWrite)) == 0) || (packetId == hexLines.Length))
                            {
                                
                                    // The write command carries the number of lines sent since the
                                    // previous write command, and the break ends this tick's
                                    // sending loop.
                                    BldCommand(ProtocolObbetixBld.GetMsg_Write(numOfWriteHexLines), false);
                                    SetNextState(eUploadState.eWaitAfteSendrWrite);
                                    break;
                                
                            }                            
                        }
                    }
                    break;

                // Waits WaitAfterWriteMs, then fetches the status that eParseWriteStatus judges.
                case eUploadState.eWaitAfteSendrWrite:
                    if (Processing(config.WaitAfterWriteMs))
                    {
                        SetGetStatusState(eUploadState.eParseWriteStatus);
                 
                    }
                    break;

                // On a send-data error the batch is resent by rewinding packetId. retryWrite++ ==
                // 3 compares before incrementing, so errors one to three are retried and the
                // fourth error gives up. That failure path still goes to eFinishTransfer rather
                // than straight to eDone. Any other flag ends the upload, and a clear status
                // counts a finished batch.
                case eUploadState.eParseWriteStatus:
                    if ((bldStatus & ProtocolObbetixBld.fBldStatus.fSendDataError) == ProtocolObbetixBld.fBldStatus.fSendDataError)
                    {
                        if (retryWrite++ == 3)
                        {
                            UpdateStatusLog("Uploading failed, send data error", true);
                            SetNextState(eUploadState.eFinishTransfer);
                        }
                        else
                        {
                            packetId -= (int)numOfWriteHexLines;
                            numOfWriteHexLines = 0;
                            SetNextState(eUploadState.eWrite);
                        }
                    }
                    else if (bldStatus != 0)
                    {
                        ShowBldErrorStatus();
                        SetNextState(eUploadState.eDone);
                    }
                    else
                    {
                        retryWrite = 0;
                        bind.ProgressVal++;
                        numOfWriteHexLines = 0; 
                        if (packetId == hexLines.Length)
                        {
                            SetNextState(eUploadState.eFinishTransfer);
                        }
                        else
                        {                            
                            SetNextState(eUploadState.eWrite);
                        }
                    }
                    break;

                // Sends the finish message carrying config.Signature, split into parts when it is
                // too long, then waits WaitAfterFinishMs before the final status check.
                case eUploadState.eFinishTransfer:
                    Message msgS = ProtocolObbetixBld.GetMsg_FinishTransfer(config.Signature);
                    if (msgS.Data.Length > (config.MsgDataLen - 1))
                    {
                        Message[] msgData = ProtocolObbetixTransport.BuildTPData(msgS, config.PacketSize, config.MsgDataLen - 1);
                        for (int i = 0; i < msgData.Length; i++)
                        {
                            Message msgSend = msgData[i];
                            BldCommand(msgSend, false);
                        }
                    }
                    else
                    {
                        BldCommand(msgS, false);
                    }
                    UpdateStatusLog("Finishing transfer", true);
                    SetNextState(eUploadState.eWaitAfterFinishTransfer);
                    break;

                case eUploadState.eWaitAfterFinishTransfer:
                    if (Processing(config.WaitAfterFinishMs))
                    {
                        SetGetStatusState(eUploadState.eCloseProgrammingSession);                        
                    }
                    break;

                // The first request goes out at once, because retryCnt is 0, and later ones go out
                // every 5 s. The limit check runs before the wait, so after the tenth request the
                // state ends on the next tick unless that request's reply has already arrived.
                // Only eReplyRxed ends the loop early; a 1 s timeout just leaves it waiting for
                // the next request.
                case eUploadState.eGetStatus:
                    if (eReplyStatus != eBldMsgStatus.eReplyRxed)
                    {
                        if (retryCnt == 10)
                        {
                            UpdateStatusLog("Get bootloader status failed", true);
                            SetNextState(eUploadState.eDone);                            
                        }
                        else if ((retryCnt <= 0) || ((retryCnt > 0) && (Processing(5000))))
                        {
                            retryCnt++;
                            BldCommand(ProtocolObbetixBld.GetMsg_BldStatus(), true);                            
                        }
                    }
                    else if (eReplyStatus == eBldMsgStatus.eReplyRxed)
                    {
                        SetNextState(uploadStateAfterGetStatus);
                    }
                    break;

                // Judges the status from the last check: an app SHA error skips the close command,
                // while a new-bootloader SHA error is logged but the session is still closed. Both
                // paths end in eDone.
                case eUploadState.eCloseProgrammingSession:
                    if((bldStatus & ProtocolObbetixBld.fBldStatus.fNewBldShaError)== ProtocolObbetixBld.fBldStatus.fNewBldShaError)
                    {
                        UpdateStatusLog("New Bootloader SHA256 error", true);
                    }
                    if ((bldStatus & ProtocolObbetixBld.fBldStatus.fAppShaError) == ProtocolObbetixBld.fBldStatus.fAppShaError)
                    {
                        UpdateStatusLog("New App SHA256 error", true);
                    }
                    else
                    {
                        BldCommand(ProtocolObbetixBld.CloseProgrammingSession(config.SubdeviceId, config.ProductId), false);
                    }
                    SetNextState(eUploadState.eDone);
                    break;

                // Reports the result and elapsed time, clears progress and the in-progress flag,
                // and returns to idle.
                case eUploadState.eDone:
                    UpdateStatusLog("Uploading done", true);
                    UpdateStatusLog("Elapsed time: " + Math.Round(swUpdateTime.Elapsed.TotalSeconds,0) + " seconds", true);
                    bind.UploadInProgress = false;
                    bind.ProgressVal = 0;
                    bind.ProgressMax = 1;
                    SetNextState(eUploadState.eNone);
                    break;
            }
        }

        public override void StartReadLog()
        {
            if (bind.UploaderNotInProgress)
            {                
                readLogState = eReadLogState.eStart;
            }
        }

        private void SetNextState(eReadLogState nextState)
        {
            Processing(0);
            retryCnt = 0;
            readLogState = nextState;
        }

        /// <summary>
        /// Log read sequence: open a session the same way the upload does, ask how many logs exist,
        /// then request each log by index and wait for its reassembled data, appending it to
        /// logData, and close the session. bind.ProgressVal serves as both the progress value and
        /// the 0-based log index.
        /// </summary>
        private void ReadLog()
        {
            switch (readLogState)
            {
                case eReadLogState.eNone:
                    return;

                case eReadLogState.eStart:
                    bind.LogReadInProgress = true;
                    UpdateStatusLog("", true);
                    bind.ProgressMax = 1;
                    bind.ProgressVal = 0;
                    bind.LogIsReaded = false;
                    swlogReadTime.Restart();                    
                    eReplyStatus = eBldMsgStatus.eNoReply;
                    UpdateStatusLog("Init programming session..", true);
                    SetNextState(eReadLogState.eInitProgrammingSession);                
                    break;

                case eReadLogState.eInitProgrammingSession:
                    if (eReplyStatus != eBldMsgStatus.eReplyRxed)
                    {
                        if (retryCnt == 50)
                        {
                            UpdateStatusLog("Init programming session failed", true);
                            SetNextState(eReadLogState.eDone);                            
                        }
                        else if(Processing(100))
                        {
                            retryCnt++;
                            if ((retryCnt % 2) == 0)
                            {
                                BldCommand(ProtocolObbetixBld.GetMsg_BldInfo(), true);
                            }
                            else
                            {
                                BldCommand(ProtocolObbetixBld.InitProgrammingSession(config.SubdeviceId, config.ProductId), false);
                            }     
                        }
                    }
                    else
                    {
                        UpdateStatusLog("Connected bootloader version : " + connected_bldVerMajor + "." + connected_bldVerMinor, true);
                        eReplyStatus = eBldMsgStatus.eNoReply;
                        SetNextState(eReadLogState.eGetLogInfo);
                    }
                    break;

                // The request is sent only while the reply status is eNoReply, so it goes out
                // once. The reply count then decides between finishing at once and reading logs,
                // and a 1 s timeout ends the read.
                case eReadLogState.eGetLogInfo:                    
                    if (eReplyStatus == eBldMsgStatus.eNoReply)
                    {                        
                        BldCommand(ProtocolObbetixBld.GetMsg_LogGetInfo(config.SubdeviceId), true);                        
                    }

                    if (eReplyStatus == eBldMsgStatus.eReplyRxed)
                    {
                        UpdateStatusLog("Bootloader num of logs : " + numOfLogs, true);
                        if (numOfLogs == 0)
                        {
                            UpdateStatusLog("Done", true);
                            // An empty, non-null buffer lets SaveLog write an empty log when the
                            // device holds none.
                            logData = new byte[0];
                            bind.LogIsReaded = true;
                            SetNextState(eReadLogState.eDone);
                        }
                        else
                        {
                            bind.ProgressMax = numOfLogs;
                            logData = new byte[0];
                            SetNextState(eReadLogState.eReadLog);
                        }
                    }
                    else if (eReplyStatus == eBldMsgStatus.eTimeout)
                    {
                        UpdateStatusLog("Get bootloader log info failed", true);
                        SetNextState(eReadLogState.eDone);
                    }
                    break;

                // A fresh reassembler drops any partial data left from the previous log. The
                // request waits for no reply because the log arrives as transport messages 240 and
                // 241, which eReading collects.
                case eReadLogState.eReadLog:
                    obbetixTransportProtocol = new ProtocolObbetixTransport();
                    BldCommand(ProtocolObbetixBld.GetMsg_LogGetFromDevice(config.SubdeviceId, (UInt16)bind.ProgressVal), false);
                    if (bind.ProgressVal == 0)
                    {
                        UpdateStatusLog("Reading..", true);
                    }                    
                    swLogReceivedTimeStamp.Restart();
                    SetNextState(eReadLogState.eReading);
                    break;

                // Ends after 2 s without a new part, but still sets LogIsReaded, so the logs read
                // so far can be saved. Each complete message adds all but its first byte; for
                // example, 65 bytes received add 64 bytes to logData. Once the count reaches
                // ProgressMax, the session is closed.
                case eReadLogState.eReading:
                    if(swLogReceivedTimeStamp.ElapsedMilliseconds > 2000)
                    {
                        UpdateStatusLog("Reading timeout", true);
                        bind.LogIsReaded = true;
                        SetNextState(eReadLogState.eDone);
                    }
                    else
                    {
                        byte[] data = obbetixTransportProtocol.GetParsedMsg();
                        if (data != null)
                        {
                            swLogReceivedTimeStamp.Restart();
                            int startIndex = logData.Length;
                                Array.Resize<byte>(ref logData, (logData.Length + data.Length - 1));
                                Array.Copy(data, 1, logData, startIndex, data.Length - 1);
                            
                            bind.ProgressVal++;
                            if (bind.ProgressVal == bind.ProgressMax)
                            {
                                UpdateStatusLog("Done", true);
                                bind.LogIsReaded = true;
                                SetNextState(eReadLogState.eCloseProgrammingSession);
                            }
                            else
                            {
                                SetNextState(eReadLogState.eReadLog);
                            }
                        }
                    }
                    break;

                case eReadLogState.eCloseProgrammingSession:
                    BldCommand(ProtocolObbetixBld.CloseProgrammingSession(config.SubdeviceId, config.ProductId), false);
                    SetNextState(eReadLogState.eDone);
                    break;

                case eReadLogState.eDone:
                    bind.ProgressVal = 0;
                    bind.ProgressMax = 1;
                    bind.LogReadInProgress = false;
                    SetNextState(eReadLogState.eNone);
                    break;
            }
        }
        
        /// <summary>
        /// Does nothing until a read has set LogIsReaded, and reports whether UploaderLog.Savelog
        /// succeeded.
        /// </summary>
        public override void SaveLog(string path)
        {
            if (bind.LogIsReaded)
            {
                if(UploaderLog.Savelog(path, logData))
                {
                    UpdateStatusLog("Log is saved", true);
                }
                else
                {
                    UpdateStatusLog("Log saving error !", true);
                }
            }
        }

        public override void StartEraseLog()
        {
            if (bind.UploaderNotInProgress)
            {
                eraseLogState = eEraseLogState.eStart;
            }
        }

        private void SetNextState(eEraseLogState nextState)
        {
            Processing(0);
            retryCnt = 0;
            eraseLogState = nextState;
        }

        /// <summary>
        /// Erase sequence: open a session, send the log clear command without waiting, poll log
        /// info to read the erased flag, then close the session.
        /// </summary>
        private void EraseLog()
        {
            switch (eraseLogState)
            {
                case eEraseLogState.eNone:
                    return;

                case eEraseLogState.eStart:
                    bind.LogEraseInProgress = true;
                    UpdateStatusLog("", true);
                    logIsErased = false;                    
                    eReplyStatus = eBldMsgStatus.eNoReply;
                    UpdateStatusLog("Init programming session..", true);
                    SetNextState(eEraseLogState.eInitProgrammingSession);
                    break;

                case eEraseLogState.eInitProgrammingSession:
                    if (eReplyStatus != eBldMsgStatus.eReplyRxed)
                    {
                        if (retryCnt == 50)
                        {
                            UpdateStatusLog("Init programming session failed", true);
                            SetNextState(eEraseLogState.eDone);                            
                        }
                        else if(Processing(100))
                        {
                            retryCnt++;
                            if((retryCnt % 2) == 0)
                            {
                                BldCommand(ProtocolObbetixBld.GetMsg_BldInfo(), true);
                            }
                            else
                            {
                                BldCommand(ProtocolObbetixBld.InitProgrammingSession(config.SubdeviceId, config.ProductId), false);
                            }
                        }
                    }
                    else
                    {
                        UpdateStatusLog("Connected bootloader version : " + connected_bldVerMajor + "." + connected_bldVerMinor, true);
                        SetNextState(eEraseLogState.eSendErase);
                    }
                    break;

                case eEraseLogState.eSendErase:
                    UpdateStatusLog("Erasing..", true);
                    BldCommand(ProtocolObbetixBld.GetMsg_LogClear(config.SubdeviceId), false);
                    eReplyStatus = eBldMsgStatus.eNoReply;
                    UpdateStatusLog("Get Erase state..", true);
                    SetNextState(eEraseLogState.eGetInfo);
                    break;

                // Polls every 200 ms with a reply-expecting log-info request; a reply decides
                // success from logIsErased. After 5 requests without a reply, any bldStatus flags
                // are logged, and otherwise the bootloader is reported as not responding; both
                // outcomes close the session.
                case eEraseLogState.eGetInfo:
                    if(Processing(200))
                    {
                        if (eReplyStatus == eBldMsgStatus.eReplyRxed)
                        {
                            if(logIsErased == false)
                            {
                                UpdateStatusLog("Bootloader log erase error", true);
                            }
                            else
                            {
                                UpdateStatusLog("Bootloader log is erased", true);
                            }
                            SetNextState(eEraseLogState.eCloseProgrammingSession);
                        }
                        else
                        {
                            if (retryCnt < 5)
                            {
                                retryCnt++;
                                BldCommand(ProtocolObbetixBld.GetMsg_LogGetInfo(config.SubdeviceId), true);
                            }
                            else
                            {                                
                                if (bldStatus != 0)
                                {
                                    ShowBldErrorStatus();
                                }
                                else
                                {
                                    UpdateStatusLog("Erase log failed, bootloader not responding", true);
                                }

                                SetNextState(eEraseLogState.eCloseProgrammingSession);
                            }
                        }
                    }
                    break;

                case eEraseLogState.eCloseProgrammingSession:
                    BldCommand(ProtocolObbetixBld.CloseProgrammingSession(config.SubdeviceId, config.ProductId), false);
                    SetNextState(eEraseLogState.eDone);
                    break;

                case eEraseLogState.eDone:
                    bind.ProgressVal = 0;
                    bind.ProgressMax = 1;
                    bind.LogEraseInProgress = false;
                    SetNextState(eEraseLogState.eNone);
                    break;
            }
        }

        public override void StartForceBoot()
        {
            if (bind.UploaderNotInProgress)
            {
                forceState = eForceState.eStart;
            }
        }

        private void SetNextState(eForceState nextState)
        {
            Processing(0);
            retryCnt = 0;
            forceState = nextState;
        }

        /// <summary>
        /// Force boot: from start, sends a force request and a status request on every tick with no
        /// pacing, which is about every 10 ms. The matched reply is to the status request, because
        /// it is sent last and sets waitForCmd. The 1500 attempts match ProgressMax, about 15 s of
        /// ticks.
        /// </summary>
        private void ForceBoot()
        {
            switch (forceState)
            {
                case eForceState.eNone:
                    return;

                case eForceState.eStart:
                    bind.ForceBootInProgress = true;
                    bind.ProgressMax = 1500;
                    bind.ProgressVal = 0;
                    eReplyStatus = eBldMsgStatus.eNoReply;
                    SetNextState(eForceState.eSendForce);
                    break;

                case eForceState.eSendForce:
                    if (eReplyStatus != eBldMsgStatus.eReplyRxed)
                    {
                        if (retryCnt == 1500)
                        {
                            UpdateStatusLog("Force bootloader failed", true);
                            SetNextState(eForceState.eDone);
                        }
                        else 
                        {
                            retryCnt++;
                            BldCommand(ProtocolObbetixBld.GetMsg_ForceBootloader(config.SubdeviceId), true);
                            BldCommand(ProtocolObbetixBld.GetMsg_BldStatus(), true);
                            bind.ProgressVal++;
                        }
                    }
                    else
                    {
                        UpdateStatusLog("Force bootloader successful", true);
                        SetNextState(eForceState.eDone);
                    }
                    break;

                case eForceState.eDone:
                    bind.ProgressVal = 0;
                    bind.ProgressMax = 1;
                    bind.ForceBootInProgress = false;
                    SetNextState(eForceState.eNone);
                    break;
            }
        }

        /// <summary>
        /// Tracks one outstanding request at a time; the value is shared by all four machines.
        /// </summary>
        private enum eBldMsgStatus
        {
            eNoReply,
            eWaitForReply,
            eReplyRxed,
            eTimeout,
        }

        /// <summary>
        /// For each state enum, eNone marks the machine as idle, and eDone does the cleanup before
        /// returning to eNone.
        /// </summary>
        private enum eEraseLogState
        {
            eStart,
            eInitProgrammingSession,
            eSendErase,
            eGetInfo,
            eCloseProgrammingSession,
            eDone,
            eNone,
        }

        private enum eForceState
        {
            eStart,
            eSendForce,            
            eDone,
            eNone,
        }

        private enum eReadLogState
        {
            eStart,
            eInitProgrammingSession,
            eGetLogInfo,
            eReadLog,
            eReading,
            eCloseProgrammingSession,
            eDone,
            eNone,
        }

        /// <summary>
        /// Ordered roughly as the upload runs; eGetStatus is a shared sub-step entered through
        /// SetGetStatusState and left through uploadStateAfterGetStatus.
        /// </summary>
        private enum eUploadState
        {
            eStart,
            eInitProgrammingSession,
            eGetLogInfo,
            eWriteLog,
            eInit,
            eWaitForInit,
            eWrite,
            eWaitAfteSendrWrite,
            eParseWriteStatus,
            eFinishTransfer,
            eWaitAfterFinishTransfer,
            eGetStatus,
            eCloseProgrammingSession,
            eDone,
            eNone,
        }
    }
}
