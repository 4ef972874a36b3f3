using System.Collections.Concurrent;
using DradeZa;
using FenriTro;
using GARDEREX_Library;
using GardeRex_Devices.RC_Decade;
using GardeRex_Devices.TCP3500_24S590;
using GardeRex_Devices.TLP7000_H048;
using GardeRex_Devices.TLS_4_90;
using ZennoTec;
using Xunit;

namespace JalraRen.Tests
{
    // Device library (GardeRex_Devices): frames, transport split, hex info, bootloader messages, log.
    // The TCP3500_24S590, TLP7000_H048 and TLS_4_90 frames are built and parsed in their Device_*Tests.
    // The Uploader holds a WPF-typed BindingData and SerialComMessages_* reach WPF while parsing replies,
    // so they cannot run here.
    public class GarnoRenTests
    {
        // Feeds a frame byte by byte; returns the parsed message when the last byte completes it.
        static Protocol.RxMessage Feed(Protocol p, byte[] frame)
        {
            Protocol.RxMessage msg = null;
            for (int i = 0; i < frame.Length; i++)
            {
                bool done = p.RxedMessageFrame(frame[i], out Protocol.RxMessage m);
                Assert.Equal(i == frame.Length - 1 && done, done);
                if (done) msg = m;
            }
            return msg;
        }

        static void AssertRoundTripAndBadChecksum(Protocol p, byte[] frame)
        {
            Protocol.RxMessage rx = Feed(p, frame);
            Assert.NotNull(rx);
            Assert.Equal(frame, rx.baRxMessageData);
            Assert.Equal((frame[2], frame[3]), (rx.bReceiverAddress, rx.bSenderAddress)); // receiver in byte 2, sender in byte 3
            byte[] bad = (byte[])frame.Clone();
            bad[^1] ^= 0x01;
            Assert.Null(Feed(p, bad));
        }

        [Fact]
        public void RcDecade_FrameBuiltParsedAndChannelValueRead()
        {
            // Payload starts at the token position: token 1, channel 110, ctrl 0, value 0x012C.
            byte[] frame = SerialComMessages_RC_Decade.CreateCompleteTxMessage(0x05, new byte[] { 0x01, 110, 0x00, 0x01, 0x2C }, 1);
            Assert.Equal(new byte[] { 0xFF, 11, 0x05, 0x00, 0x01, 0x01, 110, 0x00, 0x01, 0x2C }, frame.Take(10).ToArray());
            Assert.Equal((byte)(frame.Take(10).Sum(b => b) & 0xFF), frame[10]);
            AssertRoundTripAndBadChecksum(new Protocol_RC_Decade(), frame);
            Assert.Equal(300, SerialComMessages_RC_Decade.RxMsg_SendChannelValue(frame, out byte ctrl));
            // The relay frame goes to the address the device passes.
            Assert.Equal(7, SerialComMessages_RC_Decade.RS485_F165_RelaySetReset(7, 0, 0x0103, 0, true).baTxMessage[2]);
        }

        [Fact]
        public void RcDecade_ReplyOneByteShortOfItsValue_ReadsFFFF_NotTheChecksum()
        {
            // Length 10: one value byte at 8, the checksum at 9.
            byte[] shortReply = { 0xFF, 10, 0x05, 0x00, 0x00, 0x01, 110, 0x00, 0x01, 0x7E };
            Assert.Equal(0xFFFF, SerialComMessages_RC_Decade.RxMsg_SendChannelValue(shortReply, out _));
        }

        [Fact]
        public void Parsers_TakeAFrameWithoutData_AndClearTheirSumOnResetAndOnABadLength()
        {
            byte[] noData = { 0xFF, 7, 0x05, 0x00, 0x00, 0x01, 0x0C };        // sum 0x10C
            byte[] withData = { 0xFF, 8, 0x05, 0x00, 0x00, 0x01, 0x81, 0x8E }; // sum 0x18E
            // TCP3500_24S590 alone has a reset: a frame cut off, then reset.
            Feed(new Protocol_TCP3500_24S590(), new byte[] { 0xFF, 11, 0x05 });
            Protocol_TCP3500_24S590.ResetRxedMessageFrame();
            Assert.NotNull(Feed(new Protocol_TCP3500_24S590(), withData));
            foreach (Protocol p in new Protocol[] { new Protocol_TCP3500_24S590(), new Protocol_TLP7000_H048(), new Protocol_TLS_4_90(), new Protocol_RC_Decade() })
            {
                Assert.Null(Feed(p, new byte[] { 0xFF, 3, 0x05, 0x00 }));  // length 3 overruns its buffer
                Assert.NotNull(Feed(p, withData));
                Assert.Equal(noData, Feed(p, noData)?.baRxMessageData);
            }
        }

        [Fact]
        public void TimeOut_QueuesPlaceholderSizedToTheChannelsReply()
        {
            // One request a protocol (channel code at byte 6, read/write byte 7) and the data bytes its reply holds.
            (Protocol p, byte[] frame, int data)[] cases =
            {
                (new Protocol_TLP7000_H048(), Protocol_TLP7000_H048.CreateCompleteTxMessage(5, new byte[] { 141, 0x00 }, 1), 3),
                (new Protocol_TCP3500_24S590(), Protocol_TCP3500_24S590.CreateCompleteTxMessage(5, new byte[] { 0x95, 0x00 }, 1), 6),
                (new Protocol_TLS_4_90(), Protocol_TLS_4_90.CreateCompleteTxMessage(5, new byte[] { 0x95, 0x00 }, 1), 6),
                (new Protocol_RC_Decade(), SerialComMessages_RC_Decade.RS485_F165_RelaySetReset(5, 0, 0x0103, 0, true).baTxMessage, 2),
            };
            foreach (var (p, frame, data) in cases)
            {
                // As SerialCom queues a request and hands its last one over when no reply came.
                Protocol.TxMessage tx = p.ReturnNewTxMessage();
                tx.baTxMessage = frame;
                var rxBuf = new ConcurrentQueue<Protocol.RxMessage>();
                Assert.True(p.createTimeOutedEmptyMessage(tx, rxBuf));
                Assert.True(rxBuf.TryDequeue(out Protocol.RxMessage rx));
                Assert.True(rx.NoDataRecieved_InTimeout);
                Assert.Equal(frame[2], rx.bSenderAddress); // the addressed device, as a reply's sender
                Assert.Equal(data, rx.bRxMessageDataByteCount);
                Assert.Equal(Enumerable.Repeat((byte)0xFF, data), rx.baRxMessageData.Skip(9).Take(data));
            }
        }

        [Fact]
        public void ChannelFields_HoldTheChannelByte_OfRepliesAndTimeoutPlaceholders()
        {
            // Four payload bytes: the channel fields take the channel byte (6), not the last data byte.
            // RC_Decade's parser is not checked here: it records only its own three channels.
            Protocol_TCP3500_24S590.ResetRxedMessageFrame();
            (Protocol p, byte[] frame, bool parse)[] cases =
            {
                (new Protocol_TLP7000_H048(), Protocol_TLP7000_H048.CreateCompleteTxMessage(5, new byte[] { 141, 0x00, 0x12, 0x34 }, 1), true),
                (new Protocol_TCP3500_24S590(), Protocol_TCP3500_24S590.CreateCompleteTxMessage(5, new byte[] { 0x95, 0x00, 0x12, 0x34 }, 1), true),
                (new Protocol_TLS_4_90(), Protocol_TLS_4_90.CreateCompleteTxMessage(5, new byte[] { 0x95, 0x00, 0x12, 0x34 }, 1), true),
                (new Protocol_RC_Decade(), SerialComMessages_RC_Decade.RS485_F165_RelaySetReset(5, 0, 0x0103, 0, true).baTxMessage, false),
            };
            foreach (var (p, frame, parse) in cases)
            {
                if (parse)
                {
                    Protocol.RxMessage parsed = Feed(p, frame);
                    Assert.Equal((frame[6], frame[6]), (parsed.bChannel_code, parsed.bChannel_id));
                }
                Protocol.TxMessage tx = p.ReturnNewTxMessage();
                tx.baTxMessage = frame;
                var rxBuf = new ConcurrentQueue<Protocol.RxMessage>();
                Assert.True(p.createTimeOutedEmptyMessage(tx, rxBuf));
                Assert.True(rxBuf.TryDequeue(out Protocol.RxMessage rx));
                Assert.Equal((frame[6], frame[6]), (rx.bChannel_code, rx.bChannel_id));
            }
        }

        [Fact]
        public void Tlp7000_StatesNamed()
        {
            Assert.Equal("RUNNING", DeviceStates_TLP7000_H048.StateConverter(5, Protocol_TLP7000_H048.eReadbackValue.eSigMachineState));
            Assert.Equal("Incorrect State", DeviceStates_TLP7000_H048.StateConverter(99, Protocol_TLP7000_H048.eReadbackValue.eSigMachineState));
        }

        [Fact]
        public void DradeZa_SplitsWithCrcAndReassembles()
        {
            var msg = new Message { Cmd = 0xE1, Data = Enumerable.Range(0, 50).Select(i => (byte)(i * 7)).ToArray() };
            Message[] parts = ProtocolObbetixTransport.BuildTPData(msg, 38, 4);
            // 51 bytes (command first) -> chunks of 38 and 13; each: one F0 header + ceil(len/4) F1 parts.
            Assert.Equal(1 + 10 + 1 + 4, parts.Length);
            byte[] all = new byte[] { 0xE1 }.Concat(msg.Data).ToArray();
            byte[] chunk1 = all.Take(38).ToArray();
            Assert.Equal(new byte[] { 10, 38, 0, CRC.CRC8_CCITT(0xFF, 38, chunk1) }, parts[0].Data);
            Assert.Equal(0xF1, parts[1].Cmd);

            var rx = new ProtocolObbetixTransport();
            foreach (Message m in parts.Take(11)) Assert.True(rx.ParseMsg_ObbetixTransportMsg(m, 4));
            Assert.Equal(chunk1, rx.GetParsedMsg());
            Assert.Null(rx.GetParsedMsg());

            // A changed byte fails the chunk CRC and nothing is handed out.
            parts[12].Data[1] ^= 0xFF;
            foreach (Message m in parts.Skip(11)) rx.ParseMsg_ObbetixTransportMsg(m, 4);
            Assert.Null(rx.GetParsedMsg());
        }

        static string WriteHex(ushort productId)
        {
            byte[] image = new byte[64];
            int o = 16, b = 48; // (InfoAddress - StartAddress) * 2 for the Texas layout
            image[o] = (byte)(productId >> 8); image[o + 1] = (byte)productId;
            image[o + 3] = 1;                                      // subdevice 1
            image[o + 5] = 2; image[o + 7] = 3; image[o + 9] = 4;  // 2.3.4
            image[o + 14] = 0x07; image[o + 15] = 0xE8; image[o + 16] = 6; image[o + 17] = 15; // 2024-06-15
            image[b + 1] = 1; image[b + 3] = 9;                    // bootloader 1.9
            string path = Path.GetTempFileName();
            Assert.True(new BinaryFile { StartAddress = 0x1000 }.CreateHexFile(path, ref image, false));
            return path;
        }

        static HexFileUtility Load(string path)
        {
            var f = new HexFileUtility { ProcesorType = HexFileUtility.eProcesorType.eTexas, InfoAddressFw = 0x1008, InfoAddressBld = 0x1018 };
            f.LoadFile(path);
            return f;
        }

        [Fact]
        public void HexFileUtility_ReadsInfoBlock_ReportsOtherProduct_RefusesBrokenFile()
        {
            string ok = WriteHex(11 * 256);
            HexFileUtility f = Load(ok);
            Assert.True(f.GetAppId(out ushort sub, out ushort prod));
            Assert.Equal((11 * 256, 1), (prod, sub));
            Assert.True(f.GetAppRevision(out byte ma, out byte mi, out byte bu));
            Assert.Equal((2, 3, 4), (ma, mi, bu));
            Assert.True(f.GetAppDate(out ushort day, out ushort month, out ushort year));
            Assert.Equal((15, 6, 2024), (day, month, year));
            Assert.True(f.GetBldRevision(out byte bma, out byte bmi));
            Assert.Equal((1, 9), (bma, bmi));

            // Another product's file yields its own id, which the uploader compares with config.ProductId.
            string other = WriteHex(12 * 256);
            Assert.True(Load(other).GetAppId(out _, out ushort otherProd));
            Assert.NotEqual(11 * 256, otherProd);

            // A broken line checksum leaves no image, so the info block cannot be read.
            string[] lines = File.ReadAllLines(ok);
            lines[1] = lines[1].Substring(0, 9) + "AA" + lines[1].Substring(11);
            File.WriteAllLines(ok, lines);
            Assert.False(Load(ok).GetAppId(out _, out _));
            File.Delete(ok);
            File.Delete(other);
        }

        [Fact]
        public void BootloaderMessages_UploadSequenceAndReplies()
        {
            // The commands the upload steps send, in order: D1 info, C1 open, E3 log info, E1 log,
            // C2 init, D2 status, C3 data, C4 write, CF finish, C1 close.
            Message[] seq =
            {
                ProtocolObbetixBld.GetMsg_BldInfo(),
                ProtocolObbetixBld.InitProgrammingSession(1, 0x0B00),
                ProtocolObbetixBld.GetMsg_LogGetInfo(1),
                ProtocolObbetixBld.GetMsg_LogWrite(UploaderLog.CreateLogDataVer2()),
                ProtocolObbetixBld.GetMsg_InitFlash(1),
                ProtocolObbetixBld.GetMsg_BldStatus(),
                ProtocolObbetixBld.GetMsg_SendData(new byte[] { 1, 2, 3 }),
                ProtocolObbetixBld.GetMsg_Write(16),
                ProtocolObbetixBld.GetMsg_FinishTransfer(new byte[0]),
                ProtocolObbetixBld.CloseProgrammingSession(1, 0x0B00),
            };
            Assert.Equal(new byte[] { 0xD1, 0xC1, 0xE3, 0xE1, 0xC2, 0xD2, 0xC3, 0xC4, 0xCF, 0xC1 }, seq.Select(m => m.Cmd).ToArray());
            Assert.Equal(new byte[] { 0x55, 0x33, 1, 0x00, 0x0B }, seq[1].Data);
            Assert.Equal(new byte[] { 0x55, 0x77, 1, 0x00, 0x0B }, seq[9].Data);
            Assert.Equal(new byte[] { 16, 0 }, seq[7].Data);

            Assert.True(ProtocolObbetixBld.ParseMsg_BldInfo(new Message { Cmd = 0xD1, Data = new byte[] { 2, 5, 0, 1, 3 } }, out byte maj, out byte min, out ushort size, out byte sup));
            Assert.Equal((2, 5, 256), (maj, min, size));
            Assert.True(ProtocolObbetixBld.ParseMsg_BldStatus(new Message { Cmd = 0xD2, Data = new byte[] { 0x01, 0x02 } }, out ProtocolObbetixBld.fBldStatus st));
            Assert.Equal(ProtocolObbetixBld.fBldStatus.fBusyState | ProtocolObbetixBld.fBldStatus.fWriteError, st);
            // A reply to another command is not taken as status.
            Assert.False(ProtocolObbetixBld.ParseMsg_BldStatus(new Message { Cmd = 0xD1, Data = new byte[] { 0, 0 } }, out _));
            Assert.True(ProtocolObbetixBld.ParseMsg_LogInfo(new Message { Cmd = 0xE3, Data = new byte[] { 0x01, 0x02, 0, 1, 2 } }, out int n, out bool erased, out int ver));
            Assert.Equal((258, true, 2), (n, erased, ver));
        }

        [Fact]
        public void UploaderLog_SavesRecordsAsCsv_AndRefusesUnknownVersion()
        {
            byte[] log = new byte[64];
            log[32] = 1; // a zero-flag record, then a version 1 record
            string path = Path.GetTempFileName();
            Assert.True(UploaderLog.Savelog(path, log));
            string text = File.ReadAllText(path);
            Assert.Contains("ZeroFlag,Version,", text);
            Assert.Contains("Version,Reserve1,ValidAppFlag,", text);
            Assert.Contains(Environment.NewLine + "1,0,0,", text);
            Assert.False(UploaderLog.Savelog(path, new byte[] { 7, 0, 0 }));
            File.Delete(path);
        }
    }
}
