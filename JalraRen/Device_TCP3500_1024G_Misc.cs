/*
 * Drives one device over the static SerialCom_TCP3500_1024G link, which all instances share.
 * Methods send request frames by address, and the replies come back later as events queued by
 * AddRxedEvent. A 10 ms dispatcher timer calls ExecuteRxedMessages, which takes one queued frame
 * per tick, finds its channel and updates DevReadBackData, the monitor values, the log line, the
 * EEPROM table, the calibration constants or the bootloader. Periodic reading uses tmrRead and
 * ReadAllData, which charts and logs the values it already holds before it requests fresh ones.
 * Bus search, EEPROM transfer, control-word changes and firmware upload all follow the same
 * pattern: send now, handle the reply later, with fixed Thread.Sleep pauses between frames that
 * depend on each other.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Threading;


namespace JalraRen
{
    namespace TCP3500_1024G
    {
        public partial class Device_TCP3500_1024G : Device_Template
        {
            /// <summary>
            /// This overload links the passed view as ucDeviceTCP; a new view is made only when none
            /// is passed.
            /// </summary>
            public Device_TCP3500_1024G(ucDevice_TCP3500_1024G ucDev, byte bDeviceAddress)
            {
                bDevAddr = bDeviceAddress;
                // DeviceInitialize runs before ucDeviceTCP is assigned, so it must not touch the
                // view.
                DeviceInitialize();
                ucDeviceTCP = ucDev ?? new ucDevice_TCP3500_1024G();
                ucDevice = ucDeviceTCP;
            }

            public Device_TCP3500_1024G(string sDeviceName, byte bDevId, byte bDeviceAddress)
            {
                bDevAddr = bDeviceAddress;
                sDevName = sDeviceName;

                DeviceInitialize();
                // The view is built after DeviceInitialize and gets this instance, so the view can
                // call back into the device once it exists.
                ucDevice = new ucDevice_TCP3500_1024G(this, sDeviceName, bDevId, bDeviceAddress);
                ucDeviceTCP = (ucDevice_TCP3500_1024G)ucDevice;
            }

            public void DeviceInitialize()
            {
                bMultiViewSupported = true;
                bRxMsgExecuteThreadEnable = true;

                tmrRead.Tick += new EventHandler(tmrRead_Tick);

                tmrRead.Interval = new TimeSpan(0, 0, 0, 1);
                // Start followed by IsEnabled = false leaves the timer set up but idle.
                // ReadDeviceData turns it on later.
                tmrRead.Start();
                tmrRead.IsEnabled = false;

                tmrExecuteRxedData.Tick += new EventHandler(tmrExecuteRxedData_Tick);

                tmrExecuteRxedData.Interval = new TimeSpan(0, 0, 0, 0, 10);
                tmrExecuteRxedData.Start();
                tmrExecuteRxedData.IsEnabled = true;
                // This raises the priority of the thread that owns the timers' dispatcher, which
                // is the thread that runs every tick handler in this class.
                tmrExecuteRxedData.Dispatcher.Thread.Priority = ThreadPriority.Highest;

                tmrSearch.Tick += new EventHandler(tmrSearch_Tick);

                tmrSearch.Interval = new TimeSpan(0, 0, 0, 0, 10);
                tmrSearch.Start();
                // The search timer also starts idle, and SearchBus enables it.
                tmrSearch.IsEnabled = false;

                // Going through the property also sets tmrRead.Interval, so the default read
                // period becomes 1000 ms.
                ulReadInterval = 1000;

                //Start Init Chart Data
                saChartSeries[0].uiChartTimeBase = 0;
                saChartSeries[1].uiChartTimeBase = 0;
                saChartSeries[2].uiChartTimeBase = 0;
                saChartSeries[0].series.Add(new KeyValuePair<double, double>(-1, -1));
                saChartSeries[1].series.Add(new KeyValuePair<double, double>(-1, -1));
                saChartSeries[2].series.Add(new KeyValuePair<double, double>(-1, -1));
                //End Init Chart Data

                DevReadBackData.DevicesConnectedList.Add(new ConnectedDevice { sAddress = bDevAddr.ToString(), uiFwRevision = 0, bSelected = true });
            }

            public override void SelectTab(byte bIdx)
            {
                ucDeviceTCP.SelectTab(bIdx);
                // The chosen tab index is kept in bLastSelectedTab so the base class can tell
                // which tab was last shown.
                bLastSelectedTab = bIdx;
            }

            public override byte GetSelectedTab()
            {
                return ucDeviceTCP.GetSelectedTab();
            }

            public bool SetOutputVoltage(UInt16 uiVoltage, bool bSaveToEeprom)
            {
                // Values outside 9500 to 36500 inclusive are rejected and nothing is sent. This
                // also means ClearErrors sends nothing when Vref falls outside that range.
                if (uiVoltage >= 9500 && uiVoltage <= 36500)
                {
                    // The output-enable argument is always true here, and
                    // bClearErrorsAllConnectedPS is true only when ClearErrors makes the call.
                    SerialCom_TCP3500_1024G.TxMsg_SetOutputVoltage(bDevAddr, uiVoltage, true, bClearErrorsAllConnectedPS, bEnable2ndCOM, bSaveToEeprom);


                    return true;
                }
                return false;
            }

            public void SetOutputVoltageGlobal(UInt16 uiVoltage, bool bSaveToEeprom)
            {
                // Goes to address 0xFF, the same broadcast address that ResetAddress and
                // SetAddress use, and always with output enabled. This frame does not carry the
                // 2nd-COM flag.
                SerialCom_TCP3500_1024G.TxMsg_SetOutputVoltageGlobal(0xFF, uiVoltage, true, bClearErrorsAllConnectedPS, bSaveToEeprom); //always enable
            }

            public void SetStandByAllConnectedPS()
            {
                // The flag is flipped before sending, so each call switches the output-enable
                // state it sends.
                bOutputEnAllConnectedPS = !bOutputEnAllConnectedPS;

                SerialCom_TCP3500_1024G.TxMsg_SetOutputVoltage(bDevAddr, 0, bOutputEnAllConnectedPS, bClearErrorsAllConnectedPS, bEnable2ndCOM, false);

                // Asks for the status word straight away. The reply updates the local standby,
                // inhibit and 2-phase flags through UpdateStatusWord.
                SerialCom_TCP3500_1024G.TxMsg_ReadChnannelVal(bDevAddr, (byte)Protocol_TCP3500_1024G.eTxChannelsIdx.eChannel_StatusWord, 0);
            }

            public bool SetStandBy()
            {
                Byte[] txData = new Byte[2];
                UInt16 uiControlWord = 0;

                // The local flag is flipped first because CreateControlWord builds the whole word
                // from all the current flags.
                bStandByEn = !bStandByEn;

                uiControlWord = CreateControlWord(false);
                // The word goes high byte first. For example, 0x0009 becomes { 0x00, 0x09 }.
                txData[0] = (Byte)(uiControlWord >> 8);
                txData[1] = (Byte)(uiControlWord & 0xFF);
                SerialCom_TCP3500_1024G.TxMsg_WriteChnannelVal(bDevAddr, (byte)Protocol_TCP3500_1024G.eTxChannelsIdx.eChannel_ControlWord, txData, 1);

                // The pause lets the write reach the device before the read-back request, whose
                // reply refreshes DevReadBackData.uiControlWord.
                Thread.Sleep(100);
                SerialCom_TCP3500_1024G.TxMsg_ReadChnannelVal(bDevAddr, (byte)Protocol_TCP3500_1024G.eTxChannelsIdx.eChannel_ControlWord, uiControlWord);

                return bStandByEn;
            }

            public bool SetInhibit()
            {

                Byte[] txData = new Byte[2];
                UInt16 uiControlWord = 0;

                bInhibitEn = !bInhibitEn;

                uiControlWord = CreateControlWord(false);
                txData[0] = (Byte)(uiControlWord >> 8);
                txData[1] = (Byte)(uiControlWord & 0xFF);
                SerialCom_TCP3500_1024G.TxMsg_WriteChnannelVal(bDevAddr, (byte)Protocol_TCP3500_1024G.eTxChannelsIdx.eChannel_ControlWord, txData, 1);

                Thread.Sleep(100);
                SerialCom_TCP3500_1024G.TxMsg_ReadChnannelVal(bDevAddr, (byte)Protocol_TCP3500_1024G.eTxChannelsIdx.eChannel_ControlWord, uiControlWord);

                return bInhibitEn;
            }

            public bool Set2Phase()
            {
                Byte[] txData = new Byte[2];
                UInt16 uiControlWord = 0;

                b2PhaseEn = !b2PhaseEn;
                // Both flags flip together, but only b2PhaseEnRequest goes into the control word.
                // b2PhaseEn is overwritten again by the next status-word reply.
                b2PhaseEnRequest = !b2PhaseEnRequest;

                uiControlWord = CreateControlWord(false);
                txData[0] = (Byte)(uiControlWord >> 8);
                txData[1] = (Byte)(uiControlWord & 0xFF);
                SerialCom_TCP3500_1024G.TxMsg_WriteChnannelVal(bDevAddr, (byte)Protocol_TCP3500_1024G.eTxChannelsIdx.eChannel_ControlWord, txData, 1);

                Thread.Sleep(100);
                SerialCom_TCP3500_1024G.TxMsg_ReadChnannelVal(bDevAddr, (byte)Protocol_TCP3500_1024G.eTxChannelsIdx.eChannel_ControlWord, uiControlWord);

                return b2PhaseEn;
            }
            public bool SaveControlConfiguration()
            {
                Byte[] txData = new Byte[2];
                UInt16 uiControlWord = 0;

                // The local flags are not toggled here. The current state is sent with bit 15 set,
                // for example 0x0009 becomes 0x8009.
                uiControlWord = CreateControlWord(true);

                txData[0] = (Byte)(uiControlWord >> 8);
                txData[1] = (Byte)(uiControlWord & 0xFF);

                SerialCom_TCP3500_1024G.TxMsg_WriteChnannelVal(bDevAddr, (byte)Protocol_TCP3500_1024G.eTxChannelsIdx.eChannel_ControlWord, txData, 1);

                Thread.Sleep(100);
                SerialCom_TCP3500_1024G.TxMsg_ReadChnannelVal(bDevAddr, (byte)Protocol_TCP3500_1024G.eTxChannelsIdx.eChannel_ControlWord, uiControlWord);

                return true;
            }

            public bool SetOVP()
            {

                Byte[] txData = new Byte[2];
                UInt16 uiControlWord = 0;

                bOVPEn = !bOVPEn;

                uiControlWord = CreateControlWord(false);
                txData[0] = (Byte)(uiControlWord >> 8);
                txData[1] = (Byte)(uiControlWord & 0xFF);
                SerialCom_TCP3500_1024G.TxMsg_WriteChnannelVal(bDevAddr, (byte)Protocol_TCP3500_1024G.eTxChannelsIdx.eChannel_ControlWord, txData, 1);

                Thread.Sleep(100);
                SerialCom_TCP3500_1024G.TxMsg_ReadChnannelVal(bDevAddr, (byte)Protocol_TCP3500_1024G.eTxChannelsIdx.eChannel_ControlWord, uiControlWord);

                return bOVPEn;
            }

            /// <summary>
            /// Bit layout: bit 0 is standby, bit 1 inhibit, bit 2 the 2-phase request, bit 3 its
            /// inverse, bit 4 OVP and bit 15 save. Exactly one of bits 2 and 3 is always set. For
            /// example, standby on with everything else off gives 0x0001 | 0x0008 = 0x0009.
            /// </summary>
            private UInt16 CreateControlWord(bool bSave)
            {
                UInt16 uiControlWord = 0;

                uiControlWord |= Convert.ToUInt16(bStandByEn);
                uiControlWord |= (UInt16)(Convert.ToUInt16(bInhibitEn) << 1);

                uiControlWord |= (UInt16)(Convert.ToUInt16(b2PhaseEnRequest) << 2);
                uiControlWord |= (UInt16)(Convert.ToUInt16(!b2PhaseEnRequest) << 3);

                uiControlWord |= (UInt16)(Convert.ToUInt16(bOVPEn) << 4);

                if (bSave)
                {
                    uiControlWord |= 0x8000;
                }
                return uiControlWord;
            }

            public bool ClearErrors()
            {
                string sResult = "";
                bClearErrorsAllConnectedPS = true;

                // Without periodic reading no Vref value may be held yet. So Vref is requested and
                // one queued reply is processed before that value is sent back.
                if (ulReadInterval == 0)
                {
                    sResult = ReadVout();
                    // ExecuteRxedMessages handles at most one queued event, and it may not be the
                    // Vref reply.
                    ExecuteRxedMessages();
                    Thread.Sleep(200);
                }

                // Sends the current Vref back as the output voltage while
                // bClearErrorsAllConnectedPS is true. The clear request therefore rides on that
                // voltage frame.
                SetOutputVoltage(Convert.ToUInt16(DevReadBackData.uiVref), false);

                bClearErrorsAllConnectedPS = false;
                return true;
            }

            public bool UpdateStatusWord(UInt16 uiStatus)
            {
                DevReadBackData.uiStatusWord = uiStatus;

                // Status-word bits 5, 6 and 7 are copied into inhibit, standby and 2-phase. For
                // example, 0x00A0 sets inhibit and 2-phase and clears standby.
                bInhibitEn = Convert.ToBoolean((uiStatus >> 5) & 0x01);
                bStandByEn = Convert.ToBoolean((uiStatus >> 6) & 0x01);
                b2PhaseEn = Convert.ToBoolean((uiStatus >> 7) & 0x01);


                return true;
            }

            public void UpdateDebugStatusWords(byte[] baStatus)
            {
                UInt16[] uiaTemp = new UInt16[4];

                for (int i = 0; i < 4; i++)
                {
                    // Reads four big-endian words from the first eight bytes. For example, bytes {
                    // 0x12, 0x34 } become 0x1234. Arrays shorter than eight bytes throw.
                    uiaTemp[i] = (UInt16)((UInt16)(baStatus[i * 2] << 8) + baStatus[i * 2 + 1]);
                }

                DevReadBackData.uiaDebugStatusWords = uiaTemp;
            }

            public void AddEepromData(byte[] baStatus, UInt16 uiAddress)
            {
                // A null payload adds nothing. Otherwise each byte becomes one row at uiAddress +
                // i, so rows stay in the order the replies arrive.
                if (baStatus != null)
                {
                    for (int i = 0; i < baStatus.Length; i++)
                    {
                        EepromData.EepromContent.Add
                                        (new EepromData()
                                            {
                                                sAddress = (uiAddress + i).ToString(),
                                                sValHex = baStatus[i].ToString("X"),
                                                sValAscii = Convert.ToChar(baStatus[i]).ToString(),
                                                sValDec = baStatus[i].ToString()
                                            });

                    }
                }
            }

            public void UpdateEepromData(byte bVal, byte bAddress)
            {
                // Only an existing row can be replaced, and the row index is taken to be the
                // EEPROM address. Out-of-range addresses are ignored.
                if (bAddress < EepromData.EepromContent.Count)
                {
                    EepromData.EepromContent[bAddress] = (new EepromData()
                    {
                        sAddress = bAddress.ToString(),
                        sValHex = bVal.ToString("X"),
                        sValAscii = Convert.ToChar(bVal).ToString(),
                        sValDec = bVal.ToString()
                    });
                }
            }

            public bool ImportEepromTable(string sFileName)
            {
                // The table is cleared before the file is opened, so any failed import leaves it
                // empty.
                EepromData.EepromContent.Clear();

                EepromFile.sFilePath = sFileName;

                if (EepromFile.OpenFile(false))
                {
                    EepromFile.ReadData();

                    // A file with more than 256 entries is refused as a whole.
                    if (EepromFile.uiDataCount > DEV_EEPROM_LENGTH_IN_BYTES)
                    {
                        return false;
                    }
                    else
                    {
                        for (int i = 0; i < EepromFile.uiDataCount; i++)
                        {
                            try
                            {
                                EepromData.EepromContent.Add
                                        (new EepromData()
                                            {
                                                sAddress = EepromFile.saAddress[i],
                                                sValHex = Convert.ToByte(EepromFile.saValue[i]).ToString("X"),
                                                sValAscii = Convert.ToChar(Convert.ToByte(EepromFile.saValue[i])).ToString(),
                                                sValDec = EepromFile.saValue[i]
                                            });

                            }
                            catch
                            {
                                EepromData.EepromContent.Clear();
                                EepromFile.CloseFile();
                                return false;
                            }
                        }
                        EepromFile.CloseFile();
                        return true;
                    }
                }
                else
                {
                    EepromData.EepromContent.Clear();
                    EepromFile.CloseFile();
                    return false;
                }
            }

            public bool ExportEepromTable(string sFileName)
            {
                EepromFile.sFilePath = sFileName;
                if (EepromFile.OpenFile(true))
                {
                    try
                    {
                        // The file gets one header, then one line per table row with address, hex
                        // and decimal columns. The ASCII column is not exported.
                        EepromFile.WriteHeader();
                        for (int i = 0; i < EepromData.EepromContent.Count; i++)
                        {
                            EepromFile.saFileEepromLineValues[(int)LogFile_TCP3500_1024G.eEepromLineData.eEeprom_Adress].sVal = EepromData.EepromContent[i].sAddress;
                            EepromFile.saFileEepromLineValues[(int)LogFile_TCP3500_1024G.eEepromLineData.eEeprom_Data_Hex].sVal = EepromData.EepromContent[i].sValHex;
                            EepromFile.saFileEepromLineValues[(int)LogFile_TCP3500_1024G.eEepromLineData.eEeprom_Data_Dec].sVal = EepromData.EepromContent[i].sValDec;
                            EepromFile.WriteData();
                        }

                        EepromFile.CloseFile();
                        return true;
                    }
                    catch
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }

            public void UpdateCalibrationData(UInt16 uiValue, byte bCalibrPointer)
            {
                // Only pointers 0 to 16 are stored. Other pointers from the device are dropped.
                if (bCalibrPointer < 17)
                {
                    // The element is changed in place, and the same array reference is then
                    // assigned back to DevReadBackData.
                    UInt16[] uiaTemp = DevReadBackData.uiaCalibrationConstantsValues;
                    uiaTemp[bCalibrPointer] = uiValue;
                    DevReadBackData.uiaCalibrationConstantsValues = uiaTemp;
                }
            }

            public bool ReadDeviceData()
            {
                if (SerialCom_TCP3500_1024G.bSerialComEnabled)
                {
                    // Endless mode needs both the flag and a nonzero interval. Otherwise exactly
                    // one round of requests is sent.
                    if (bReadEndless && ulReadInterval != 0)
                    {
                        // The timer repeats the reads, and this call sends the first round at once
                        // so nothing waits a full interval.
                        tmrRead.IsEnabled = true;
                        if (bEnableLogToFile)
                        {
                            LogToFile.OpenFile(true);
                        }
                        ChartLogInit();
                        ReadAllData();
                    }
                    else
                    {
                        // In single-read mode the log file is opened and closed around this one
                        // round. The log line written in this round holds the previously received
                        // values, because replies come in after ReadAllData returns.
                        if (bEnableLogToFile)
                        {
                            LogToFile.OpenFile(true);
                        }
                        ReadAllData();
                        if (bEnableLogToFile)
                        {
                            LogToFile.CloseFile();
                        }
                    }
                    return true;
                }
                return false;
            }


            public void ReadDeviceDataStop()
            {
                // Setting the interval to 0 goes through the property and also zeroes
                // tmrRead.Interval. Clearing bReadEndless makes tmrRead_Tick disable the timer on
                // its next tick.
                ulReadInterval = 0;
                bReadEndless = false;

                if (bEnableLogToFile)
                {
                    LogToFile.CloseFile();
                }
            }


            public void ReadAllData()
            {
                // The axes are redrawn from the current time bases and maxima before the new
                // points are added.
                ucDeviceTCP.UpdateChart1Axis((ushort)saChartSeries[0].uiChartTimeBase, saChartSeries[0].uiMaxValue);
                ucDeviceTCP.UpdateChart2Axis((ushort)saChartSeries[1].uiChartTimeBase, saChartSeries[1].uiMaxValue);
                ucDeviceTCP.UpdateChart3Axis((ushort)saChartSeries[2].uiChartTimeBase, saChartSeries[2].uiMaxValue);

                // The chart and log use the monitor values already held, which came from replies
                // to earlier requests. These requests are only answered later through
                // ExecuteRxedMessages.
                UpdateChart();
                LogDataToFile();

                // Each channel is requested separately and each reply comes back as its own queued
                // event. The order of requests here sets the order in which replies usually
                // arrive.
                SerialCom_TCP3500_1024G.TxMsg_ReadChnannelVal(bDevAddr, (byte)Protocol_TCP3500_1024G.eTxChannelsIdx.eChannel_VinL1, 0);
                SerialCom_TCP3500_1024G.TxMsg_ReadChnannelVal(bDevAddr, (byte)Protocol_TCP3500_1024G.eTxChannelsIdx.eChannel_VinL2, 0);
                SerialCom_TCP3500_1024G.TxMsg_ReadChnannelVal(bDevAddr, (byte)Protocol_TCP3500_1024G.eTxChannelsIdx.eChannel_VinL3, 0);
                SerialCom_TCP3500_1024G.TxMsg_ReadChnannelVal(bDevAddr, (byte)Protocol_TCP3500_1024G.eTxChannelsIdx.eChannel_FreqL1, 0);
                SerialCom_TCP3500_1024G.TxMsg_ReadChnannelVal(bDevAddr, (byte)Protocol_TCP3500_1024G.eTxChannelsIdx.eChannel_FreqL2, 0);
                SerialCom_TCP3500_1024G.TxMsg_ReadChnannelVal(bDevAddr, (byte)Protocol_TCP3500_1024G.eTxChannelsIdx.eChannel_FreqL3, 0);

                SerialCom_TCP3500_1024G.TxMsg_ReadChnannelVal(bDevAddr, (byte)Protocol_TCP3500_1024G.eTxChannelsIdx.eChannel_Vout, 0);
                SerialCom_TCP3500_1024G.TxMsg_ReadChnannelVal(bDevAddr, (byte)Protocol_TCP3500_1024G.eTxChannelsIdx.eChannel_Iout, 0);
                SerialCom_TCP3500_1024G.TxMsg_ReadChnannelVal(bDevAddr, (byte)Protocol_TCP3500_1024G.eTxChannelsIdx.eChannel_Pout, 0);
                SerialCom_TCP3500_1024G.TxMsg_ReadChnannelVal(bDevAddr, (byte)Protocol_TCP3500_1024G.eTxChannelsIdx.eChannel_Vref, 0);
                SerialCom_TCP3500_1024G.TxMsg_ReadChnannelVal(bDevAddr, (byte)Protocol_TCP3500_1024G.eTxChannelsIdx.eChannel_Vint, 0);
                SerialCom_TCP3500_1024G.TxMsg_ReadChnannelVal(bDevAddr, (byte)Protocol_TCP3500_1024G.eTxChannelsIdx.eChannel_ErrIndicator1, 0);
                SerialCom_TCP3500_1024G.TxMsg_ReadChnannelVal(bDevAddr, (byte)Protocol_TCP3500_1024G.eTxChannelsIdx.eChannel_ErrIndicator2, 0);
                SerialCom_TCP3500_1024G.TxMsg_ReadChnannelVal(bDevAddr, (byte)Protocol_TCP3500_1024G.eTxChannelsIdx.eChannel_Tamb, 0);
                SerialCom_TCP3500_1024G.TxMsg_ReadChnannelVal(bDevAddr, (byte)Protocol_TCP3500_1024G.eTxChannelsIdx.eChannel_Tsec, 0);

                SerialCom_TCP3500_1024G.TxMsg_ReadChnannelVal(bDevAddr, (byte)Protocol_TCP3500_1024G.eTxChannelsIdx.eChannel_ErrIndicator3, 0);
                SerialCom_TCP3500_1024G.TxMsg_ReadChnannelVal(bDevAddr, (byte)Protocol_TCP3500_1024G.eTxChannelsIdx.eChannel_ControlWord, 0);
                SerialCom_TCP3500_1024G.TxMsg_ReadChnannelVal(bDevAddr, (byte)Protocol_TCP3500_1024G.eTxChannelsIdx.eChannel_StatusWord, 0);

                SerialCom_TCP3500_1024G.TxMsg_ReadChnannelVal(bDevAddr, (byte)Protocol_TCP3500_1024G.eTxChannelsIdx.eChannel_DebugStatusWord, 0);
            }

            public string ReadVout()
            {
                // The request is sent and the method waits 200 ms, but the value returned is
                // whatever DevReadBackData.uiVref holds. That value only changes once
                // ExecuteRxedMessages has handled the reply.
                SerialCom_TCP3500_1024G.TxMsg_ReadChnannelVal(bDevAddr, (byte)Protocol_TCP3500_1024G.eTxChannelsIdx.eChannel_Vref, 0);

                Thread.Sleep(200);

                return DevReadBackData.uiVref;
            }

            public void LogDataToFile()
            {
                if (bEnableLogToFile)
                {
                    // Column 0 is the time stamp. The monitor values follow in eReadbackValueIdx
                    // order from column 1.
                    LogToFile.saLogFileData[(int)LogFile_TCP3500_1024G.eLogLineData.eLogTimeStamp] = Convert.ToString(DateTime.Now);
                    try
                    {
                        for (int i = 0; i < saMonitorReadBackValues.Length; i++)
                        {
                            LogToFile.saLogFileData[i + 1] = saMonitorReadBackValues[i].uiVal.ToString();
                        }
                    }
                    catch
                    {

                    }
                    LogToFile.WriteData();
                }
            }



            public void EnableLog(bool bEnable, string path, string extension)
            {
                if (bEnable)
                {
                    // A new log object replaces the old one. Logging is switched on, with a header
                    // written, only if the file at path exists afterwards.
                    LogToFile = new LogFile_TCP3500_1024G(path, extension);
                    if (LogToFile.ExistFile(path))
                    {
                        LogToFile.WriteHeader();
                        bEnableLogToFile = true;
                    }
                }
                else
                {
                    bEnableLogToFile = false;
                    LogToFile.CloseFile();
                    // After logging is switched off LogToFile is null. Every later use must first
                    // check bEnableLogToFile, as the other methods do.
                    LogToFile = null;
                }
            }

            public void ReadFWrevision()
            {
                SerialCom_TCP3500_1024G.EnableSerialCom(true);
                // The version text is cleared so the reply from ExecuteRxedMessages can fill it in
                // again. Until then callers see an empty string.
                DevReadBackData.sFWrev = "";

                SerialCom_TCP3500_1024G.TxMsg_ReadChnannelVal(bDevAddr, (byte)Protocol_TCP3500_1024G.eTxChannelsIdx.eChannel_FwVersion, 0);
            }

            public void SetAddressForGUI(byte bAddress)
            {
                // Only the local address changes here, and nothing is sent to the device.
                bDevAddr = bAddress;
            }

            public string GetDeviceInfo()
            {
                string sDevInfo =   Environment.NewLine + 
                                    "   Input Voltage (Line to Line) :    3 x 180 - 528Vac / 47 - 63Hz  " + Environment.NewLine + Environment.NewLine +
                                    "   Output Voltage (adjustable):        10 - 32Vdc " + Environment.NewLine +
                                    "   Output Current :                    125A         " + Environment.NewLine +
                                    "   Nominal Output Power:               3500W (28V/125A) " + Environment.NewLine + Environment.NewLine +
                                    "   Operational Temperature:            0 – 55°C of case " + Environment.NewLine +
                                    "                                       0 - 70°C of ambient ";
                return sDevInfo;
            }

            public void ChangeStatusWordBit(byte bBit)
            {
                // The bit number is split into a word index in the high byte and a bit position in
                // the low byte. For example, bit 21 gives (1 << 8) + 5 = 0x0105.
                SerialCom_TCP3500_1024G.TxMsg_WriteDebugStatusWord(bDevAddr, (UInt16)(UInt16)(
                                                            ((bBit / 16) << 8) + (UInt16)(bBit % 16)));
            }

            public void ResetAddress()
            {
                Byte[] txData = new Byte[2];
                txData[0] = 0x33;
                txData[1] = 0x55;

                //broadcast
                SerialCom_TCP3500_1024G.TxMsg_WriteChnannelVal(0xFF, (byte)Protocol_TCP3500_1024G.eTxChannelsIdx.eChannel_SetUnitAddress, txData, 0);
            }

            public void SetAddress(UInt16 uiPSAddr)
            {
                // Only the low byte is kept, so 300 becomes 44. The reply on this channel later
                // keeps or clears bDevAddr in ExecuteRxedMessages.
                bDevAddr = (Byte)uiPSAddr;

                Byte[] txData = new Byte[2];
                txData[0] = 0;
                txData[1] = bDevAddr;

                //broadcast
                SerialCom_TCP3500_1024G.TxMsg_WriteChnannelVal(0xFF, (byte)Protocol_TCP3500_1024G.eTxChannelsIdx.eChannel_UnitAddressText, txData, 1);
            }

            public void ReadEeprom()
            {
                byte[] bEepromData = new byte[0];

                // The table is emptied first, because the replies are appended through
                // AddEepromData as they arrive.
                EepromData.EepromContent.Clear();
                for (int i = 0; i < 8; i++)
                {

                    // Eight requests cover offsets 0, 32, ... 224, which is 256 bytes in total,
                    // each with a length argument of 16. The pause of about 240 ms lets each reply
                    // come in before the next request.
                    SerialCom_TCP3500_1024G.TxMsg_ReadEepromData(bDevAddr, (byte)(i * DEV_EEPROM_PAGE_LENGTH_IN_BYTES), (byte)(DEV_EEPROM_PAGE_LENGTH_IN_BYTES / 2), bCustomerOnly);
                    Thread.Sleep(200);
                    Thread.Sleep(40);
                }

            }


            public bool WriteEeprom(bool bDebugCustomerOnly)
            {
                Byte[] txData = new Byte[DEV_EEPROM_PAGE_LENGTH_IN_BYTES / 2];
                if (EepromData.EepromContent.Count > 0)
                {
                    Eeprom EepromDataCopy = new Eeprom();
                    EepromDataCopy.EepromContent = EepromData.EepromContent;
                    // Only whole 16-byte blocks are sent, so 256 rows give 16 blocks at offsets 0,
                    // 16, ... 240. Leftover rows that do not fill a block are not written.
                    for (int i = 0; i < (EepromDataCopy.EepromContent.Count / txData.Length); i++)
                    {

                        for (int j = 0; j < txData.Length; j++)
                        {
                            // sValDec must parse as a byte. A bad row throws out of the method
                            // after the earlier blocks have already been sent.
                            txData[j] = Convert.ToByte(EepromDataCopy.EepromContent[j + txData.Length * i].sValDec);
                        }
                        // When the instance-wide bCustomerOnly is set it takes priority over the
                        // bDebugCustomerOnly argument.
                        if (bCustomerOnly)
                        {
                            SerialCom_TCP3500_1024G.TxMsg_WriteEepromData(bDevAddr, (byte)(txData.Length * i), (UInt16)(txData.Length / 2), txData, bCustomerOnly);
                        }
                        else
                        {
                            SerialCom_TCP3500_1024G.TxMsg_WriteEepromData(bDevAddr, (byte)(txData.Length * i), (UInt16)(txData.Length / 2), txData, bDebugCustomerOnly);
                        }
                        Thread.Sleep(100);

                    }
                    return true;
                }
                return false;
            }

            public void ClearEeprom()
            {

                Byte[] txData = new Byte[DEV_EEPROM_PAGE_LENGTH_IN_BYTES / 2];
                for (int i = 0; i < txData.Length; i++)
                    txData[i] = 0xFF;

                // 256 / 16 gives 16 writes, each filling a 16-byte block with 0xFF, at offsets 0
                // to 240.
                for (int i = 0; i < (DEV_EEPROM_LENGTH_IN_BYTES / txData.Length); i++)
                {

                    SerialCom_TCP3500_1024G.TxMsg_WriteEepromData(bDevAddr, (byte)(txData.Length * i), (UInt16)(txData.Length / 2), txData, bCustomerOnly);
                    Thread.Sleep(40);
                    Thread.Sleep(40);
                }

            }

            public void ChartLogInit()
            {

            }

            public void SetChartSeriesSource(UInt16 uiChartIdx, Int16 iReadbackValueIdx, bool bSeriesEnabled)
            {
                // uiChartIdx counts from 1 to 3. The chosen series restarts from an empty
                // collection with time 0 and maximum 0.
                saChartSeries[uiChartIdx - 1].uiChartTimeBase = 0;
                saChartSeries[uiChartIdx - 1].series.Clear();
                saChartSeries[uiChartIdx - 1].bSeriesEnabled = bSeriesEnabled;
                saChartSeries[uiChartIdx - 1].iSeriesSourceValIdx = iReadbackValueIdx;
                saChartSeries[uiChartIdx - 1].uiMaxValue = 0;
            }

            public void UpdateChart()
            {
                // The seconds added per point. For example, a 500 ms interval moves the x axis 0.5
                // s per call.
                double uiTempTimeBase = ((double)ulReadInterval) / ((double)1000.0);

                GC.Collect();


                // A series is plotted only when it is enabled and has a source index of 0 or more.
                if (saChartSeries[0].bSeriesEnabled && saChartSeries[0].iSeriesSourceValIdx >= 0)
                {
                    saChartSeries[0].uiChartTimeBase += uiTempTimeBase;
                    saChartSeries[0].series.Add(
                                new KeyValuePair<double, double>(
                                                    saChartSeries[0].uiChartTimeBase,
                                                    (double)(double)(saMonitorReadBackValues[saChartSeries[0].iSeriesSourceValIdx].uiVal)));

                    // The oldest point is removed once the count reaches the cap, which keeps the
                    // series near uiSeriesLength points.
                    if (saChartSeries[0].series.Count >= saChartSeries[0].uiSeriesLength)
                    {
                        saChartSeries[0].series.RemoveAt(0);
                    }
                    // The maximum is the integer part of the new value plus one. For example, 27.6
                    // gives 28.
                    if (saChartSeries[0].uiMaxValue < saMonitorReadBackValues[saChartSeries[0].iSeriesSourceValIdx].uiVal)
                    {
                        saChartSeries[0].uiMaxValue = (UInt16)((UInt16)saMonitorReadBackValues[saChartSeries[0].iSeriesSourceValIdx].uiVal + 1);
                    }
                }


                if (saChartSeries[1].bSeriesEnabled && saChartSeries[1].iSeriesSourceValIdx >= 0)
                {
                    saChartSeries[1].uiChartTimeBase += uiTempTimeBase;
                    saChartSeries[1].series.Add(
                                new KeyValuePair<double, double>(
                                                    saChartSeries[1].uiChartTimeBase,
                                                    saMonitorReadBackValues[saChartSeries[1].iSeriesSourceValIdx].uiVal));

                    if (saChartSeries[1].series.Count > saChartSeries[1].uiSeriesLength)
                        saChartSeries[1].series.RemoveAt(0);

                    if (saChartSeries[1].uiMaxValue < saMonitorReadBackValues[saChartSeries[1].iSeriesSourceValIdx].uiVal)
                    {
                        saChartSeries[1].uiMaxValue = (UInt16)((UInt16)saMonitorReadBackValues[saChartSeries[1].iSeriesSourceValIdx].uiVal + 1);
                    }
                }


                if (saChartSeries[2].bSeriesEnabled && saChartSeries[2].iSeriesSourceValIdx >= 0)
                {
                    saChartSeries[2].uiChartTimeBase += uiTempTimeBase;
                    saChartSeries[2].series.Add(
                                new KeyValuePair<double, double>(
                                                    saChartSeries[2].uiChartTimeBase,
                                                    saMonitorReadBackValues[saChartSeries[2].iSeriesSourceValIdx].uiVal));

                    if (saChartSeries[2].series.Count > saChartSeries[2].uiSeriesLength)
                        saChartSeries[2].series.RemoveAt(0);

                    if (saChartSeries[2].uiMaxValue < saMonitorReadBackValues[saChartSeries[2].iSeriesSourceValIdx].uiVal)
                    {
                        saChartSeries[2].uiMaxValue = (UInt16)((UInt16)saMonitorReadBackValues[saChartSeries[2].iSeriesSourceValIdx].uiVal + 1);
                    }
                }
            }

            public void SetSeriesLength(UInt16 uiChartIdx, UInt16 uiChartRange)
            {
                if (ulReadInterval != 0)
                {
                    // The range in seconds is turned into a point count, plus 10%. For example, 60
                    // s at 1000 ms gives 60 * 110 / 100 = 66 points. With a zero interval the old
                    // length is kept.
                    saChartSeries[uiChartIdx - 1].uiSeriesLength = (UInt16)(((UInt32)((uiChartRange * 1000)) / ulReadInterval) * 110 / 100); //+10%
                }
                UInt16 uiTemp = (UInt16)(saChartSeries[uiChartIdx - 1].series.Count);
                // The oldest points are removed until the count is within the cap. The loop does
                // not run when the series is already short enough.
                for (int i = 0; i < uiTemp - saChartSeries[uiChartIdx - 1].uiSeriesLength; i++)
                    saChartSeries[uiChartIdx - 1].series.RemoveAt(0);
            }

            public void ReadCalibrationConsts()
            {
            }

            public void WriteCalibrationConst(UInt16 uiCalibrPointer, UInt16 uiData)
            {
                SerialCom_TCP3500_1024G.TxMsg_WriteCalibrationData(bDevAddr, (byte)uiCalibrPointer, uiData);
                // The read-back request makes the device reply with the stored value, and
                // UpdateCalibrationData records it.
                SerialCom_TCP3500_1024G.TxMsg_ReadCalibrationData(bDevAddr, (byte)uiCalibrPointer, uiData);
            }
            public void WriteCalibrationConstDefault(UInt16 uiCalibrPointer, UInt16 uiData)
            {
                SerialCom_TCP3500_1024G.TxMsg_WriteCalibrationData(bDevAddr, (byte)uiCalibrPointer, uiData);
            }
            public void WriteCalibrationConstToEeprom()
            {
                // Pointer 0xFF with data 0 is the request this method sends. Unlike
                // WriteCalibrationConst, no read-back follows.
                SerialCom_TCP3500_1024G.TxMsg_WriteCalibrationData(bDevAddr, 0xFF, 0);
            }

            public bool EnableCalibrationMode()
            {
                // The local flag is flipped first, and the frame sent depends on the new state.
                // The debug status word is then read back so the device's state can be seen.
                bCalibrationModeEnabled = !bCalibrationModeEnabled;
                if (bCalibrationModeEnabled)
                {
                    SerialCom_TCP3500_1024G.TxMsg_WriteCalibrationData(bDevAddr, 0xFE, (UInt16)0xAA55);
                    SerialCom_TCP3500_1024G.TxMsg_ReadChnannelVal(bDevAddr, (byte)Protocol_TCP3500_1024G.eTxChannelsIdx.eChannel_DebugStatusWord, 0);
                }
                else if (!bCalibrationModeEnabled)
                {
                    SerialCom_TCP3500_1024G.TxMsg_WriteCalibrationData(bDevAddr, 0xFE, 0);
                    SerialCom_TCP3500_1024G.TxMsg_ReadChnannelVal(bDevAddr, (byte)Protocol_TCP3500_1024G.eTxChannelsIdx.eChannel_DebugStatusWord, 0);
                }
                return bCalibrationModeEnabled;
            }

            public bool DisableCalibrationMode()
            {
                // Only the local flag is cleared here. No frame is sent to the device.
                bCalibrationModeEnabled = false;
                return bCalibrationModeEnabled;
            }

            public void ReadAllCalibrationData()
            {
                // One request is sent per array element. Replies with pointers of 17 or more are
                // dropped by UpdateCalibrationData.
                for (int i = 0; i < DevReadBackData.uiaCalibrationConstantsValues.Length; i++)
                {
                    SerialCom_TCP3500_1024G.TxMsg_ReadCalibrationData(bDevAddr, (byte)i, 0);
                }
            }

            private void tmrRead_Tick(object sender, EventArgs e)
            {
                // The timer turns itself off on the first tick after bReadEndless is cleared, so
                // stopping needs no direct timer call.
                tmrRead.IsEnabled = bReadEndless;
                if (bReadEndless)
                {
                    ReadAllData();
                }
            }

            public void Read(UInt16 uiVoltage)
            {
                // With a start value of 1 the do-while body runs exactly once.
                UInt32 uiTemp = 1;
                do
                {
                    // The voltage alternates between 1024 and 200: 1024 sends 200 and any other
                    // value sends 1024. This bypasses the range check in SetOutputVoltage.
                    if (uiVoltage == 1024)
                        uiVoltage = 200;
                    else
                        uiVoltage = 1024;
                    SerialCom_TCP3500_1024G.TxMsg_SetOutputVoltage(bDevAddr, uiVoltage, bStandByEn, bClearErrorsAllConnectedPS, bEnable2ndCOM, false);
                }
                while (--uiTemp > 0);
            }

            /// <summary>
            /// A new event is dropped while 19 unread events fill the ring. Only the array
            /// reference is stored, so baData must not be reused by the caller.
            /// </summary>
            public override void AddRxedEvent(byte bAddr, byte bEvent, byte[] baData)
            {
                // One slot always stays unused, so head == tail can only mean the ring is empty.
                if ((bDeviceRxMsgEventsBufHead + 1) % DEV_RX_BUF_SIZE == bDeviceRxMsgEventsBufTail)
                    return;
                saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufHead].bDevAddress = bAddr;
                saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufHead].bEventID = bEvent;
                saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufHead].baData = baData;

                bDeviceRxMsgEventsBufHead++;
                // The head wraps from 19 back to 0.
                if (bDeviceRxMsgEventsBufHead == DEV_RX_BUF_SIZE)
                    bDeviceRxMsgEventsBufHead = 0;
            }

            private void tmrExecuteRxedData_Tick(object sender, EventArgs e)
            {
                // Clearing bRxMsgExecuteThreadEnable stops the timer on its next tick.
                if (bRxMsgExecuteThreadEnable)
                {
                    ExecuteRxedMessages();
                }
                else
                {
                    tmrExecuteRxedData.Stop();
                }
            }

            public void StopExecuteRxedMessage()
            {
                tmrExecuteRxedData.Stop();
                tmrRead.Stop();
            }

            /// <summary>
            /// Handles at most one queued event per call. Frames whose channel code (byte 6) is
            /// below 0xE6 are measurement, status, version and address replies. All others are
            /// EEPROM, calibration, debug-status and bootloader replies.
            /// </summary>
            public void ExecuteRxedMessages()
            {
                byte bChannel;
                byte bChannelId = 0;
                byte bLength;
                UInt16 uiTemp;
                double dTemp;

                //read them out of all devices
                if (bDeviceRxMsgEventsBufHead != bDeviceRxMsgEventsBufTail)
                {

                    if (saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[6] < 0xE6)
                    {
                        bChannel = saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[6];
                        // Turns the wire channel code into a channel index by scanning saChannels
                        // for the first match.
                        for (int i = 0; i < (int)Protocol_TCP3500_1024G.eTxChannelsIdx.eChannel_Count; i++)
                        {
                            if (bChannel == Protocol_TCP3500_1024G.saChannels[i].bChannel_code)
                            {
                                bChannelId = Protocol_TCP3500_1024G.saChannels[i].bChannel_id;
                                break;
                            }
                        }
                        switch (bChannelId)
                        {
                            case (byte)Protocol_TCP3500_1024G.eTxChannelsIdx.eChannel_VinL1:
                                {
                                    uiTemp = SerialCom_TCP3500_1024G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bLength);
                                    saMonitorReadBackValues[(int)eReadbackValueIdx.eVinL12].uiVal = uiTemp;
                                    DevReadBackData.uiVinL1 = uiTemp.ToString();

                                    if (bEnableLogToFile)
                                        LogToFile.saFileLogValues[(int)LogFile_TCP3500_1024G.eFileLineData.eLine_VinL1].sVal = uiTemp.ToString();

                                    break;
                                }
                            case (byte)Protocol_TCP3500_1024G.eTxChannelsIdx.eChannel_VinL2:
                                {
                                    uiTemp = SerialCom_TCP3500_1024G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bLength);
                                    saMonitorReadBackValues[(int)eReadbackValueIdx.eVinL23].uiVal = uiTemp;
                                    DevReadBackData.uiVinL2 = uiTemp.ToString();
                                    if (bEnableLogToFile)
                                        LogToFile.saFileLogValues[(int)LogFile_TCP3500_1024G.eFileLineData.eLine_VinL2].sVal = uiTemp.ToString();
                                    break;
                                }

                            case (byte)Protocol_TCP3500_1024G.eTxChannelsIdx.eChannel_VinL3:
                                {
                                    uiTemp = SerialCom_TCP3500_1024G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bLength);
                                    saMonitorReadBackValues[(int)eReadbackValueIdx.eVinL31].uiVal = uiTemp;
                                    DevReadBackData.uiVinL3 = uiTemp.ToString();
                                    if (bEnableLogToFile)
                                        LogToFile.saFileLogValues[(int)LogFile_TCP3500_1024G.eFileLineData.eLine_VinL3].sVal = uiTemp.ToString();
                                    break;
                                }

                            case (byte)Protocol_TCP3500_1024G.eTxChannelsIdx.eChannel_FreqL1:
                                {
                                    uiTemp = SerialCom_TCP3500_1024G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bLength);
                                    saMonitorReadBackValues[(int)eReadbackValueIdx.eFreqL12].uiVal = uiTemp;
                                    DevReadBackData.uiFreqL1 = uiTemp.ToString();
                                    if (bEnableLogToFile)
                                        LogToFile.saFileLogValues[(int)LogFile_TCP3500_1024G.eFileLineData.eLine_FreqL1].sVal = uiTemp.ToString();
                                    break;
                                }

                            case (byte)Protocol_TCP3500_1024G.eTxChannelsIdx.eChannel_FreqL2:
                                {
                                    uiTemp = SerialCom_TCP3500_1024G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bLength);
                                    saMonitorReadBackValues[(int)eReadbackValueIdx.eFreqL23].uiVal = uiTemp;
                                    DevReadBackData.uiFreqL2 = uiTemp.ToString();
                                    if (bEnableLogToFile)
                                        LogToFile.saFileLogValues[(int)LogFile_TCP3500_1024G.eFileLineData.eLine_FreqL2].sVal = uiTemp.ToString();
                                    break;
                                }

                            case (byte)Protocol_TCP3500_1024G.eTxChannelsIdx.eChannel_FreqL3:
                                {
                                    uiTemp = SerialCom_TCP3500_1024G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bLength);
                                    saMonitorReadBackValues[(int)eReadbackValueIdx.eFreqL31].uiVal = uiTemp; 
                                    DevReadBackData.uiFreqL3 = uiTemp.ToString();
                                    if (bEnableLogToFile)
                                        LogToFile.saFileLogValues[(int)LogFile_TCP3500_1024G.eFileLineData.eLine_FreqL3].sVal = uiTemp.ToString();
                                    break;
                                }

                            case (byte)Protocol_TCP3500_1024G.eTxChannelsIdx.eChannel_Vout:
                                {
                                    uiTemp = SerialCom_TCP3500_1024G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bLength);
                                    // Vout, Iout and Vint are divided by their channel's uiUnit
                                    // for display. For example, a raw 2800 over a uiUnit of 100
                                    // gives 28. The log keeps the raw value for Vout and Vint but
                                    // the scaled value for Iout.
                                    dTemp = (double)uiTemp / Protocol_TCP3500_1024G.saChannels[(int)Protocol_TCP3500_1024G.eTxChannelsIdx.eChannel_Vout].uiUnit;
                                    saMonitorReadBackValues[(int)eReadbackValueIdx.eVout].uiVal= dTemp;

                                    DevReadBackData.uiVout = dTemp.ToString();
                                    if (bEnableLogToFile)
                                        LogToFile.saFileLogValues[(int)LogFile_TCP3500_1024G.eFileLineData.eLine_Vout].sVal = uiTemp.ToString();
                                    break;
                                }

                            case (byte)Protocol_TCP3500_1024G.eTxChannelsIdx.eChannel_Iout:
                                {
                                    dTemp = (double)(((double)SerialCom_TCP3500_1024G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bLength))
                                        / (double)Protocol_TCP3500_1024G.saChannels[(int)Protocol_TCP3500_1024G.eTxChannelsIdx.eChannel_Iout].uiUnit);
                                    saMonitorReadBackValues[(int)eReadbackValueIdx.eIout].uiVal = dTemp;

                                    DevReadBackData.uiIout = (((double)dTemp)).ToString();
                                    if (bEnableLogToFile)
                                        LogToFile.saFileLogValues[(int)LogFile_TCP3500_1024G.eFileLineData.eLine_Iout].sVal = dTemp.ToString();
                                    break;
                                }

                            case (byte)Protocol_TCP3500_1024G.eTxChannelsIdx.eChannel_Vint:
                                {
                                    uiTemp = SerialCom_TCP3500_1024G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bLength);
                                    dTemp = (double)uiTemp / Protocol_TCP3500_1024G.saChannels[(byte)Protocol_TCP3500_1024G.eTxChannelsIdx.eChannel_Vint].uiUnit;
                                    saMonitorReadBackValues[(int)eReadbackValueIdx.eVint].uiVal = dTemp;

                                    DevReadBackData.uiVint = dTemp.ToString();
                                    if (bEnableLogToFile)
                                        LogToFile.saFileLogValues[(int)LogFile_TCP3500_1024G.eFileLineData.eLine_Vint].sVal = uiTemp.ToString();
                                    break;
                                }
                            case (byte)Protocol_TCP3500_1024G.eTxChannelsIdx.eChannel_Pout:
                                {

                                    uiTemp = SerialCom_TCP3500_1024G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bLength);
                                    saMonitorReadBackValues[(int)eReadbackValueIdx.ePout].uiVal = uiTemp;
                                    DevReadBackData.uiPout = ((double)uiTemp).ToString();
                                    if (bEnableLogToFile)
                                        LogToFile.saFileLogValues[(int)LogFile_TCP3500_1024G.eFileLineData.eLine_Pout].sVal = ((double)uiTemp).ToString();
                                    break;
                                }
                            case (byte)Protocol_TCP3500_1024G.eTxChannelsIdx.eChannel_Tamb:
                                {
                                    uiTemp = SerialCom_TCP3500_1024G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bLength);
                                    saMonitorReadBackValues[(int)eReadbackValueIdx.eTamb].uiVal = uiTemp;
                                    DevReadBackData.uiTamb = uiTemp.ToString();
                                    if (bEnableLogToFile)
                                        LogToFile.saFileLogValues[(int)LogFile_TCP3500_1024G.eFileLineData.eLine_Tamb].sVal = uiTemp.ToString();
                                    break;
                                }
                            case (byte)Protocol_TCP3500_1024G.eTxChannelsIdx.eChannel_Tsec:
                                {
                                    uiTemp = SerialCom_TCP3500_1024G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bLength);
                                    saMonitorReadBackValues[(int)eReadbackValueIdx.eTsec].uiVal = uiTemp;
                                    DevReadBackData.uiTsec = uiTemp.ToString();
                                    if (bEnableLogToFile)
                                        LogToFile.saFileLogValues[(int)LogFile_TCP3500_1024G.eFileLineData.eLine_Tsec].sVal = uiTemp.ToString();
                                    break;
                                }

                            case (byte)Protocol_TCP3500_1024G.eTxChannelsIdx.eChannel_Vref:
                                {
                                    uiTemp = SerialCom_TCP3500_1024G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bLength);
                                    // A reply of 0xFFFF is ignored, so the last valid Vref stays
                                    // in place.
                                    if (uiTemp != 0xFFFF)
                                    {
                                        saMonitorReadBackValues[(int)eReadbackValueIdx.eVref].uiVal = uiTemp;
                                        DevReadBackData.uiVref = uiTemp.ToString();
                                        if (bEnableLogToFile)
                                            LogToFile.saFileLogValues[(int)LogFile_TCP3500_1024G.eFileLineData.eLine_Vref].sVal = uiTemp.ToString();
                                    }
                                    break;
                                }

                            case (byte)Protocol_TCP3500_1024G.eTxChannelsIdx.eChannel_ErrIndicator1:
                                {
                                    uiTemp = SerialCom_TCP3500_1024G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bLength);
                                    DevReadBackData.uiErrorIndicator1 = uiTemp;
                                    if (bEnableLogToFile)
                                        LogToFile.saFileLogValues[(int)LogFile_TCP3500_1024G.eFileLineData.eLine_ErrIndicator1].sVal = uiTemp.ToString();
                                    break;
                                }

                            case (byte)Protocol_TCP3500_1024G.eTxChannelsIdx.eChannel_ErrIndicator2:
                                {
                                    uiTemp = SerialCom_TCP3500_1024G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bLength);
                                    DevReadBackData.uiErrorIndicator2 = uiTemp;
                                    if (bEnableLogToFile)
                                        LogToFile.saFileLogValues[(int)LogFile_TCP3500_1024G.eFileLineData.eLine_ErrIndicator2].sVal = uiTemp.ToString();
                                    break;
                                }
                            case (byte)Protocol_TCP3500_1024G.eTxChannelsIdx.eChannel_ErrIndicator3:
                                {
                                    uiTemp = SerialCom_TCP3500_1024G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bLength);
                                    DevReadBackData.uiWarningIndicator = uiTemp;
                                    if (bEnableLogToFile)
                                        LogToFile.saFileLogValues[(int)LogFile_TCP3500_1024G.eFileLineData.eLine_ErrIndicator3].sVal = uiTemp.ToString();
                                    break;
                                }
                            case (byte)Protocol_TCP3500_1024G.eTxChannelsIdx.eChannel_ControlWord:
                                {
                                    uiTemp = SerialCom_TCP3500_1024G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bLength);
                                    DevReadBackData.uiControlWord = uiTemp;
                                    if (bEnableLogToFile)
                                        LogToFile.saFileLogValues[(int)LogFile_TCP3500_1024G.eFileLineData.eLine_ControlWord].sVal = ((UInt16)uiTemp).ToString();
                                    break;
                                }
                            case (byte)Protocol_TCP3500_1024G.eTxChannelsIdx.eChannel_StatusWord:
                                {
                                    uiTemp = SerialCom_TCP3500_1024G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bLength);
                                    DevReadBackData.uiStatusWord = uiTemp;

                                    UInt16 uiStatusTemp = uiTemp;
                                    if (bEnableLogToFile)
                                        LogToFile.saFileLogValues[(int)LogFile_TCP3500_1024G.eFileLineData.eLine_StatusWord].sVal = ((UInt16)uiTemp).ToString();

                                    // The raw word is stored, and the standby, inhibit and 2-phase
                                    // flags are then refreshed from its bits 5 to 7.
                                    UpdateStatusWord(uiStatusTemp);
                                    break;
                                }
                            case (byte)Protocol_TCP3500_1024G.eTxChannelsIdx.eChannel_FwVersion:
                                {
                                    // Builds a 16-bit value from frame bytes 6 (low) and 7 (high).
                                    // During a search this value is stored as the firmware
                                    // revision of the found device.
                                    uiTemp =  ((UInt16)((saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[6]& 0xFF) +
                                                ((UInt16)saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[7] << 8)));
                                   // Outside a search the version text goes to this device. During
                                   // a search, each reply is logged and added to the connected
                                   // list under the address that the event carries.
                                   if (!bSearchEnabled)
                                    {
                                        DevReadBackData.sFWrev = SerialCom_TCP3500_1024G.RxMsg_SendFwValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bLength);
                                    }
                                    else
                                    {
                                        ucDeviceTCP.UpdateStatusLog("Device Address : " + saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].bDevAddress.ToString() + "         Fw Rev: " + SerialCom_TCP3500_1024G.RxMsg_SendFwValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bLength),1);
                                        DevReadBackData.DevicesConnectedList.Add(new ConnectedDevice { sAddress = saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].bDevAddress.ToString(), uiFwRevision = uiTemp, bSelected = false });
                                        bAddressToSearchWithReplyReceived = bDevAddr;
                                    }
                                    break;
                                }
                            case (byte)Protocol_TCP3500_1024G.eTxChannelsIdx.eChannel_UnitAddressText:
                                {
                                    uiTemp = SerialCom_TCP3500_1024G.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bLength);
                                    // The address stays only if the value in the reply equals it,
                                    // and otherwise becomes 0.
                                    if (bDevAddr == (Byte)uiTemp)
                                        bDevAddr = (Byte)uiTemp;
                                    else
                                        bDevAddr = 0;

                                    break;
                                }
                        }
                    }
                    else
                    {
                        bChannel = saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[6];
                        for (int i = 0; i < (int)Protocol_TCP3500_1024G.eTxChannelsIdx.eChannel_Count; i++)
                        {
                            if (bChannel == Protocol_TCP3500_1024G.saChannels[i].bChannel_code)
                            {
                                bChannelId = Protocol_TCP3500_1024G.saChannels[i].bChannel_id;
                                break;
                            }
                        }
                        switch (bChannelId)
                        {
                            case (byte)Protocol_TCP3500_1024G.eTxChannelsIdx.eChannel_EepromData1:
                                {
                                    UInt16 uiAddress;
                                    // Both EEPROM channels append their payload at the address
                                    // given in the reply, so the table fills in the order replies
                                    // arrive.
                                    AddEepromData(SerialCom_TCP3500_1024G.RxMsg_ReadEepromData(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bLength, out uiAddress), uiAddress);
                                    break;
                                }
                            case (byte)Protocol_TCP3500_1024G.eTxChannelsIdx.eChannel_EepromData2:
                                {
                                    UInt16 uiAddress;
                                    AddEepromData(SerialCom_TCP3500_1024G.RxMsg_ReadEepromData(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bLength, out uiAddress), uiAddress);
                                    break;
                                }
                            case (byte)Protocol_TCP3500_1024G.eTxChannelsIdx.eChannel_CalibrationConstant:
                                {
                                    byte bShift = 0;
                                    // The pointer that comes back with the reply picks the slot
                                    // that UpdateCalibrationData writes.
                                    uiTemp = SerialCom_TCP3500_1024G.RxMsg_ReadCalibrationData(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bLength, out bShift);
                                    UpdateCalibrationData(uiTemp, bShift);
                                    break;
                                }
                            case (byte)Protocol_TCP3500_1024G.eTxChannelsIdx.eChannel_DebugStatusWord:
                                {
                                    DevReadBackData.uiaDebugStatusWords = SerialCom_TCP3500_1024G.RxMsg_ReadDebugStatusWordValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bLength);
                                    break;
                                }

                            case (byte)Protocol_TCP3500_1024G.eTxChannelsIdx.eChannel_WriteBld:
                                {
                                    if (Bootloader != null || BootloaderBroadcast!=null)
                                    {
                                        // In broadcast mode the reply is passed on with the
                                        // sender's address so the broadcast bootloader can tell
                                        // units apart.
                                        if (!bBroadCastEnabled)
                                        {
                                            Bootloader.ReceivedBldReply(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData);
                                        }
                                        else
                                        {
                                            BootloaderBroadcast.ReceivedBldReply(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].bDevAddress, saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData);
                                        }
                                    }
                                    break;
                                }
                        }
                    }
                    // The tail moves on once the event has been handled.
                    bDeviceRxMsgEventsBufTail++;
                    if (bDeviceRxMsgEventsBufTail == DEV_RX_BUF_SIZE)
                        bDeviceRxMsgEventsBufTail = 0;
                }
            }

            public override void DoEvents()
            {
                ucDeviceTCP.DoEvents();
            }

            public override void StopCommunication()
            {
                // A running periodic read is stopped and the view's read-back controls are
                // re-enabled before the link goes down.
                if (bReadEndless == true)
                {
                    ReadDeviceDataStop();
                    ucDeviceTCP.ReadBackEnable();
                }

                // The pending transmit buffer is dropped before the port is disabled. The thread
                // flags are static, so clearing them affects every device on the link.
                SerialCom_TCP3500_1024G.ResetTxBuffer();
                SerialCom_TCP3500_1024G.EnableSerialCom(false);

                SerialCom_TCP3500_1024G.bReadThreadEnable = false;
                SerialCom_TCP3500_1024G.bWriteThreadEnable = false;
            }

            public override void Close()
            {
                SerialCom_TCP3500_1024G.EnableSerialCom(false);

                SerialCom_TCP3500_1024G.bReadThreadEnable = false;
                SerialCom_TCP3500_1024G.bWriteThreadEnable = false;
                // Errors while closing the log are swallowed, so Close always finishes.
                try
                {
                    if (bEnableLogToFile)
                        LogToFile.CloseFile();
                }
                catch
                {

                }
            }

            public override void EnableCommunication()
            {
                // The serial link is enabled before the base class does its own enabling.
                SerialCom_TCP3500_1024G.EnableSerialCom(true);
                base.EnableCommunication();
            }

            public void SearchBus()
            {

                // A second call while a search is running does nothing.
                if (!bSearchEnabled && !tmrSearch.IsEnabled)
                {
                    // All other devices stop talking first. The 500 ms pause gives the link time
                    // to settle before it is re-enabled for the search.
                    DeviceManager.StopCommunicationAllDevices();
                    Thread.Sleep(500);
                    EnableCommunication();
                    tmrSearch.IsEnabled = true;
                    bSearchEnabled = true;
                    bAddressToSearch = 1;
                    ucDeviceTCP.UpdateStatusLog("Searching Bus :",1);
                    DevReadBackData.DevicesConnectedList.Clear();
                    ucDeviceTCP.UpdateProgressBar(0);
                }
            }

            private void tmrSearch_Tick(object sender, EventArgs e)
            {
                // A new request goes out only while SerialCom's bRxEnable is false, so polls do
                // not overlap a reception in progress.
                if (bSearchEnabled && !SerialCom_TCP3500_1024G.bRxEnable)
                {
                    if (bAddressToSearch < 128)
                    {
                        SerialCom_TCP3500_1024G.TxMsg_ReadChnannelVal(bAddressToSearch, (byte)Protocol_TCP3500_1024G.eTxChannelsIdx.eChannel_FwVersion, 0);
                        bAddressToSearch++;
                        // Progress is the next address * 100 / 127. After address 127 is sent it
                        // reaches 128 * 100 / 127 = 100.
                        ucDeviceTCP.UpdateProgressBar((UInt16)((bAddressToSearch * 100) / 127));
                    }
                    else if (bAddressToSearch < 150)
                    {
                        // Addresses 128 to 149 send nothing and act as 22 idle ticks, leaving time
                        // for late firmware replies.
                        bAddressToSearch++;
                    }
                    else
                    {
                        // While replies are still expected the timer keeps ticking, so later
                        // replies still go to the search list before the search ends.
                        if(!SerialCom_TCP3500_1024G.NoMoreMessagesExpected())
                            return;
                        bSearchEnabled = false;

                        tmrSearch.IsEnabled = false;
                        ucDeviceTCP.UpdateStatusLog("",1);
                        ucDeviceTCP.UpdateStatusLog("Search Results :" + DevReadBackData.DevicesConnectedList.Count,1);
                        ucDeviceTCP.UpdateStatusLog("Searching Finished.",1);
                    }
                }
            }

            public void CreateControlWordForAllDevices(bool[] bControlWordBits, bool bSetToAllDevices)
            {
                ushort uiControlWord = 0;
                byte[] txData = new Byte[2];
                //cw
                for (int i = 0; i < 16; i++)
                {
                    // Entry i of bControlWordBits becomes bit i, so the array needs at least 16
                    // entries. For example, only entries 0 and 15 set gives 0x8001.
                    uiControlWord = uiControlWord |= (UInt16)(Convert.ToUInt16(bControlWordBits[i]) << i);
                }
                txData[0] = (Byte)(uiControlWord >> 8);
                txData[1] = (Byte)(uiControlWord & 0xFF);

                ucDeviceTCP.UpdateStatusLog("--------------------",1);
                ucDeviceTCP.UpdateStatusLog("Setting control word :", 1);
                if (bSetToAllDevices)
                {
                    for (int i = 0; i < DevReadBackData.DevicesConnectedList.Count; i++)
                    {
                        ucDeviceTCP.UpdateStatusLog("Device Address :" + DevReadBackData.DevicesConnectedList[i].sAddress,1);
                        // Each listed address must parse as a byte, and a non-numeric or
                        // out-of-range entry throws midway through the loop.
                        SerialCom_TCP3500_1024G.TxMsg_WriteChnannelVal(Convert.ToByte(DevReadBackData.DevicesConnectedList[i].sAddress), (byte)Protocol_TCP3500_1024G.eTxChannelsIdx.eChannel_ControlWord, txData, 1);
                    }
                }
                else
                {
                    ucDeviceTCP.UpdateStatusLog("Device Address :" + bDevAddr,1);
                    SerialCom_TCP3500_1024G.TxMsg_WriteChnannelVal(bDevAddr, (byte)Protocol_TCP3500_1024G.eTxChannelsIdx.eChannel_ControlWord, txData, 1);
                }
                ucDeviceTCP.UpdateStatusLog("Setting control word done",1);
            }







            /// <summary>
            /// The connected-device list also serves as the upload target list, so adding here also
            /// changes what a search or control-word broadcast sees.
            /// </summary>
            public void AddDeviceToUploadList(byte bAddress)
            {
                DevReadBackData.DevicesConnectedList.Add(new ConnectedDevice { sAddress = bAddress.ToString(), uiFwRevision = 0, bSelected = false });
            }
            public void ClearDeviceToUploadList()
            {
                DevReadBackData.DevicesConnectedList.Clear();
            }

            public UInt16 GetDeviceToUploadListCount()
            {
                return (UInt16)DevReadBackData.DevicesConnectedList.Count();
            }

            public void RunUpload()
            {
                for (int i = 0; i < DeviceManager.DevList.Count; i++)
                {
                    // Every registered device stops its communication, and the shared transmit
                    // buffer is cleared after each one.
                    DeviceManager.DevList[i].StopCommunication();
                    SerialCom_TCP3500_1024G.ResetTxBuffer();
                }

                bBroadCastEnabled = true;
                EnableCommunication();

                if (!bBroadCastEnabled)
                {
                    Bootloader.StartFWUpload(bDevAddr);
                }
                else
                {
                    // The target addresses come from DevicesConnectedList in list order, parsed as
                    // bytes.
                    byte[] baDevAddr = new byte[DevReadBackData.DevicesConnectedList.Count];
                    for (int i = 0; i < DevReadBackData.DevicesConnectedList.Count; i++)
                    {
                        baDevAddr[i] = Convert.ToByte(DevReadBackData.DevicesConnectedList[i].sAddress);
                    }
                    BootloaderBroadcast.StartFWUpload(baDevAddr);
                }
            }

            public void BreakUpload()
            {
                if (!bBroadCastEnabled)
                {
                    StopCommunication();
                   Bootloader.BreakUpload();
                }
                else
                {
                      StopCommunication();
                    BootloaderBroadcast.BreakUpload();
                }
                // The flag is cleared afterwards, so later bootloader replies are sent to the
                // single-unit Bootloader.
                bBroadCastEnabled = false;
            }

            public void SetMonitorReadInterval(UInt32 ulSetReadInterval)
            {
                ulReadInterval = ulSetReadInterval;
                // An interval of 0 also ends endless reading, so the read timer stops on its next
                // tick.
                if (ulReadInterval == 0)
                {
                    bReadEndless = false;
                }
            }

            public override string[] GetMonitorReadBackValuesNames()
            {
                string[] sNames = new string[saMonitorReadBackValues.Length];

                // The names come back in eReadbackValueIdx order, so a position in this array can
                // be used as a source index for SetChartSeriesSource.
                for (int i = 0; i < sNames.Length; i++)
                {
                    sNames[i] = saMonitorReadBackValues[i].sValName;
                }

                return sNames;
            }
        }
    }
}
