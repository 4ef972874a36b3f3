/*
 * Models one inverter unit on a serial link. Commands go out through the static
 * SerialCom_INV_08_12_24 helpers, and replies come back as queued events. AddRxedEvent pushes each
 * reply into a fixed ring buffer. A 10 ms dispatcher timer drains one event per tick through
 * ExecuteRxedMessages, which decodes channel values, scales them and stores them in
 * saMonitorReadBackValues, DevReadBackData and the log-line fields. A second timer, tmrRead,
 * drives periodic polling through ReadAllData: it first plots and logs the values decoded so far
 * and only then sends a fresh batch of read requests, so each chart point and log line shows
 * replies from earlier cycles. The class also packs the control word and limit settings, keeps an
 * EEPROM table in memory and in files, forwards calibration and bootloader traffic, and writes
 * directly to the combo boxes and chart axes of its companion ucDevice_INV_08_12_24 control.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Threading;
using System.Threading;
using System.Windows.Controls;
using System.Windows;
using System.Security.Cryptography;

namespace JalraRen.INV_08_12_24
{
    /// <summary>
    /// Fields such as bDevAddr, sDevName, ucDevice, bMultiViewSupported, bRxMsgExecuteThreadEnable,
    /// bLastSelectedTab and COMport are not declared here, so they come from Device_Template.
    /// </summary>
    public class Device_INV_08_12_24 : Device_Template
    {
        /// <summary>
        /// Wraps an already created view control. The address is set before DeviceInitialize, and
        /// the view is attached afterwards. ucDevice and ucDeviceINV end up pointing at the same
        /// control: the base class sees it as a generic device view, while this class uses the
        /// typed reference for its specific members.
        /// </summary>
        public Device_INV_08_12_24(ucDevice_INV_08_12_24 ucDev, byte bDeviceAddress)
        {
            bDevAddr = bDeviceAddress;            
            DeviceInitialize();        
            ucDevice = ucDev;
            ucDeviceINV = ucDev;
        }

        /// <summary>
        /// Builds its own view control and passes this instance to it, so the control holds a back
        /// reference to the device. The base ucDevice field is then cast back to get the typed
        /// ucDeviceINV used throughout the class.
        /// </summary>
        public Device_INV_08_12_24(string sDeviceName, byte bDevId, byte bDeviceAddress)
        {
            bDevAddr = bDeviceAddress;
            sDevName = sDeviceName;         
            DeviceInitialize();            
            ucDevice = new ucDevice_INV_08_12_24(this, sDeviceName, bDevId, bDeviceAddress);
            ucDeviceINV = (ucDevice_INV_08_12_24)ucDevice;
        }
       

        /// <summary>
        /// Wires both dispatcher timers and seeds the chart series. Each call adds another Tick
        /// subscription, so a second call would make every tick run its handler twice; both
        /// constructors call it exactly once.
        /// </summary>
        public void DeviceInitialize()
        {

            bMultiViewSupported = true;
            bRxMsgExecuteThreadEnable = true;

                // Start followed by IsEnabled = false leaves the read timer subscribed but
                // stopped. Polling begins only when ReadDeviceData sets IsEnabled to true. The 1 s
                // interval set here is overwritten at once by the uiReadInterval setter below.
                tmrRead.Tick += new EventHandler(tmrRead_Tick);
                tmrRead.Interval = new TimeSpan(0, 0, 0, 1, 0);
                tmrRead.Start();
                tmrRead.IsEnabled = false;
            

            // The drain timer is enabled from construction on, so replies are processed even when
            // no endless polling is running. Because each tick handles a single event, at most
            // about 100 events per second leave the ring.
            tmrExecuteRxedData.Tick += new EventHandler(tmrExecuteRxedData_Tick);
            tmrExecuteRxedData.Interval = new TimeSpan(0, 0, 0, 0, 10); // 10ms
            tmrExecuteRxedData.Start();
            tmrExecuteRxedData.IsEnabled = true;
            // Raises the priority of the thread that owns the timer's dispatcher, which is the
            // thread that created this instance, because the timers are created in field
            // initializers.
            tmrExecuteRxedData.Dispatcher.Thread.Priority = System.Threading.ThreadPriority.Highest;
            
            // Goes through the property setter, which also reprograms tmrRead.Interval to one
            // second.
            uiReadInterval = 1000;

           

            // Each of the three series restarts its time axis at zero and gets a (-1, -1) point,
            // so it is never empty before the first real sample. SetChartSeriesSource later clears
            // this point along with everything else.
            saChartSeries[0].uiChartTimeBase = 0;
            saChartSeries[1].uiChartTimeBase = 0;
            saChartSeries[2].uiChartTimeBase = 0;
            saChartSeries[0].series.Add(new KeyValuePair<double, double>(-1, -1));
            saChartSeries[1].series.Add(new KeyValuePair<double, double>(-1, -1));
            saChartSeries[2].series.Add(new KeyValuePair<double, double>(-1, -1));

          
        }
      

        /// <summary>
        /// Forwards the tab switch to the view and remembers the index in the inherited
        /// bLastSelectedTab.
        /// </summary>
        public override void SelectTab(byte bIdx)
        {
            ucDeviceINV.SelectTab(bIdx);
            bLastSelectedTab = bIdx;
           
        }
        public override byte GetSelectedTab()
        {
            return ucDeviceINV.GetSelectedTab();
        }
        //----------------------------------------------------------
        bool bOutputEnabled = false; // state on/off
        /// <summary>
        /// Cached direction and duty, overwritten only when a duty value passes the 0–100 check in
        /// SetPwmDuty or EnableOutput.
        /// </summary>
        bool bReverseDirection = false;// pwm direction forward/reverse
        byte bPwmDuty = 0;// pwm duty between 0-100%

        //Comamnds-----------------------------
        public bool SetPwmDuty(ushort uiDuty, bool bReverseDir)
        {
            // Duty is a percentage. Anything above 100 returns false, sends nothing and leaves the
            // cached duty, direction and output state untouched.
            if (uiDuty <= 100)
            {
                
                bPwmDuty = (byte)uiDuty;
                bReverseDirection = bReverseDir;
                // The current output-enabled state travels with every duty message, so changing
                // the duty never switches the output on or off by itself.
                SerialCom_INV_08_12_24.TxMsg_SetPwmDuty(bDevAddr, uiDuty, bReverseDirection, bOutputEnabled);
                return true;
            }
            else
                return false;
        }


        /// <summary>
        /// Despite the name, each accepted call toggles the output rather than setting it on. From
        /// the off state, two calls with a valid duty report true and then false through bOutputEn.
        /// The duty and direction are sent in the same message.
        /// </summary>
        public bool EnableOutput(ushort uiDuty, bool bReverseDir, out bool bOutputEn)
        {
            if (uiDuty <= 100)
            {
                bPwmDuty = (byte)uiDuty;
                bReverseDirection = bReverseDir;

                bOutputEnabled = !bOutputEnabled;
                bOutputEn = bOutputEnabled;
                
                SerialCom_INV_08_12_24.TxMsg_SetPwmDuty(bDevAddr, uiDuty, bReverseDirection, bOutputEnabled);
               
                return true;
            }
            else
            {
                // On a rejected duty there is no toggle, and the out parameter reports the state
                // as it was.
                bOutputEn = bOutputEnabled;
                
                return false;
            }

            
        }

        /// <summary>
        /// Returns true unconditionally once the message is handed to the serial layer; it does not
        /// wait for any reply from the device.
        /// </summary>
        public bool setDebugWord(byte bDebugWord)
        {
            SerialCom_INV_08_12_24.TxMsg_SetDebugWord(bDevAddr, bDebugWord);
            return true;
        }

        public void SetOutputVoltage(ushort uiVoltage, bool bSaveToEeprom)
        {
           
            // The save flag is passed through from the caller. The clear-errors and second-COM
            // flags come from this instance's current settings, and the third argument is always
            // true here, unlike in Read, which passes bStandByEn in that position.
            SerialCom_INV_08_12_24.TxMsg_SetOutputVoltage(bDevAddr, uiVoltage, true, bClearErrorsAllConnectedPS, bEnable2ndCOM, bSaveToEeprom);
        }

        /// <summary>
        /// Only reports the bDisableFan flag; it sends nothing and changes nothing.
        /// </summary>
        public bool DisableFan()
        {

            return bDisableFan;
        }

        public bool SetFanSpeed(ushort uiDuty)
        {
           

            // The percentage is scaled to a 0–1000 range, so 55 becomes 550. The next lines split
            // this into big-endian bytes, 0x02 then 0x26. Values above 6553 overflow the ushort
            // and wrap around.
            uiDuty = (ushort)(uiDuty * 10);//0 - 1000

            byte[] baFanSpeed = new byte[2];
            baFanSpeed[0] = (byte)((uiDuty >> 8) & 0xFF);
            baFanSpeed[1] = (byte)((uiDuty >> 0) & 0xFF);

            return true;
        }
        //--------------------------

        public struct Vouts
        {
            /// <summary>
            /// Pairs a nominal output voltage with the binary code the device expects; see saVouts
            /// for the table.
            /// </summary>
            public ushort uiNominalVoltage;
            public byte bBinVoutValue;

            public Vouts(ushort _uiNominalVoltage, byte _bBinVoutValue)
            {
                uiNominalVoltage = _uiNominalVoltage;
                bBinVoutValue = _bBinVoutValue;
            }

        };


        /// <summary>
        /// ChartSeries is a struct kept in an array, so every update writes through
        /// saChartSeries[i].field, which changes the stored element. Copying an element into a
        /// local variable and changing the copy would leave the chart untouched.
        /// </summary>
        public struct ChartSeries
        {
            public ObservableCollection<KeyValuePair<double, double>> series;

            public short iSeriesSourceValIdx;
            /// <summary>
            /// Holds seconds, accumulated as a double despite the prefix: UpdateChart adds
            /// uiReadInterval/1000 for every appended point, and the value becomes each point's x
            /// coordinate.
            /// </summary>
            public double uiChartTimeBase;
            public bool bSeriesEnabled;
            /// <summary>
            /// Y-axis ceiling: the integer part of the largest value seen so far plus one. It only
            /// grows until SetChartSeriesSource resets it.
            /// </summary>
            public ushort uiMaxValue;
            /// <summary>
            /// Maximum number of points kept, set by SetSeriesLength; it stays zero until that
            /// method runs.
            /// </summary>
            public ushort uiSeriesLength;

            public ChartSeries(ObservableCollection<KeyValuePair<double, double>> _series, short _iSeriesSourceValIdx, ushort _uiChartTimeBase, bool _bSeriesEnabled)
            {
                series = _series;
                bSeriesEnabled = _bSeriesEnabled;
                iSeriesSourceValIdx = _iSeriesSourceValIdx;

                uiChartTimeBase = _uiChartTimeBase;
                uiMaxValue = 0;
                uiSeriesLength = 0;
            }
        };

        /// <summary>
        /// One monitored quantity. dVal holds the latest scaled reading written by
        /// ExecuteRxedMessages and read by UpdateChart and LogDataToFile.
        /// </summary>
        public struct MonitorReadBackValue
        {
            public string sValName;
            public double dVal;
            public ushort uiChartIdx;
            public bool bShowInChart;

            public MonitorReadBackValue(string _sValName, double _dVal, ushort _uiChartIdx, bool _bShowInChart)
            {
                sValName = _sValName;
                dVal = _dVal;
                uiChartIdx = _uiChartIdx;
                bShowInChart = _bShowInChart;

            }
        }

        /// <summary>
        /// The enum order must match the entries of saMonitorReadBackValues one for one, because
        /// the decoder indexes that array by these values and chart sources use the same indices,
        /// from eVout = 0 to eFanRpm2 = 11.
        /// </summary>
        public enum eReadbackValueIdx
        {
            eVout = 0,
            eIout,

            eVin,
            eVmtr,


            eTamb,

            eThs,
            eTmtr,
            eTint,

            eVjstc1,
            eVjstc2,

            eFanRpm1,
            eFanRpm2,

        }

        /// <summary>
        /// Twelve entries in enum order. LogDataToFile writes their dVal values in this order into
        /// log columns 1 to 12, after the timestamp in column 0.
        /// </summary>
        public MonitorReadBackValue[] saMonitorReadBackValues =
        {
            new MonitorReadBackValue("Vout", 0, 0, false),
            new MonitorReadBackValue("Iout", 0, 0, false),

            new MonitorReadBackValue("Vin", 0, 0, false),
            new MonitorReadBackValue("Vmtr", 0, 0, false),

            new MonitorReadBackValue("Tamb", 0, 0, false),

            new MonitorReadBackValue("Ths", 0, 0, false),
            new MonitorReadBackValue("Tmtr", 0, 0, false),
            new MonitorReadBackValue("Tint", 0, 0, false),

            new MonitorReadBackValue("Vjstc1", 0, 0, false),
            new MonitorReadBackValue("Vjstc2", 0, 0, false),

            new MonitorReadBackValue("FanSpeed1", 0, 0, false),
            new MonitorReadBackValue("FanSpeed2", 0, 0, false),
        };


        /// <summary>
        /// Appends one table row per received byte and numbers the addresses from uiAddress. For
        /// example, uiAddress 32 and bytes {0x41, 0x0A} add the rows (32, "41", "A", "65") and (33,
        /// "A", line feed, "10"). Hex is unpadded, and rows follow the order in which replies
        /// arrive. A null array adds nothing. Callers must clear the table first, because existing
        /// rows are never replaced.
        /// </summary>
        public void AddEepromData(byte[] baStatus, ushort uiAddress)
        {
            if (baStatus != null)
                for (int i = 0; i < baStatus.Length; i++)
                {
                    EepromData.EepromContent.Add(new EepromData() { sAddress = (uiAddress + i).ToString(), sValHex = baStatus[i].ToString("X"), sValAscii = Convert.ToChar(baStatus[i]).ToString(), sValDec = baStatus[i].ToString() });
                }

        }
        /// <summary>
        /// Treats bAddress as a list index. That index equals the device address only when the
        /// table was filled from address 0 without gaps. An index past the end is ignored silently.
        /// </summary>
        public void UpdateEepromData(byte bVal, byte bAddress)
        {
            if (bAddress < EepromData.EepromContent.Count)
                EepromData.EepromContent[bAddress] = new EepromData() { sAddress = bAddress.ToString(), sValHex = bVal.ToString("X"), sValAscii = Convert.ToChar(bVal).ToString(), sValDec = bVal.ToString() };//byte eeprom; 
        }
        /// <summary>
        /// The table is cleared first, so every failure path leaves it empty rather than partly
        /// loaded.
        /// </summary>
        public bool ImportEepromTable(string sFileName)
        {
            EepromData.EepromContent.Clear();
            EepromFile.sFilePath = sFileName;
            if (EepromFile.OpenFile(false) == true)
            {
                EepromFile.ReadData();

                // A file with more rows than DEV_EEPROM_LENGTH_IN_BYTES (256) is rejected.
                if (EepromFile.uiDataCount > DEV_EEPROM_LENGTH_IN_BYTES)
                {
                    return false;
                }
                for (int i = 0; i < EepromFile.uiDataCount; i++)
                {
                    try
                    {
                        // Values are parsed as decimal text. Text that is not a number, or one
                        // outside 0–255, throws inside Convert.ToByte; the catch below then
                        // discards the whole import. The decimal column keeps the file's text as
                        // written.
                        EepromData.EepromContent.Add(new EepromData() { sAddress = EepromFile.saAddress[i], sValHex = Convert.ToByte(EepromFile.saValue[i]).ToString("X"), sValAscii = Convert.ToChar(Convert.ToByte(EepromFile.saValue[i])).ToString(), sValDec = EepromFile.saValue[i] });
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
            else
            {
                EepromData.EepromContent.Clear();
                EepromFile.CloseFile();
                return false;
            }
        }
        /// <summary>
        /// Writes a header and then one line per table row, with the address, hex and decimal
        /// columns; the ASCII column is not exported. Any exception while writing makes the method
        /// return false.
        /// </summary>
        public bool ExportEepromTable(string sFileName)
        {

            EepromFile.sFilePath = sFileName;
            if (EepromFile.OpenFile(true) == true)
            {
                try
                {
                    EepromFile.WriteHeader();
                    for (int i = 0; i < EepromData.EepromContent.Count; i++)
                    {
                        // saFileEepromLineValues is a single reusable line buffer. All three
                        // fields are overwritten before each WriteData, so the order of assignment
                        // within one row does not matter.
                        EepromFile.saFileEepromLineValues[(int)EepromFile_INV_08_12_24.eFileEepromLineValues.eFileEepromAddress].sVal = EepromData.EepromContent[i].sAddress;

                        EepromFile.saFileEepromLineValues[(int)EepromFile_INV_08_12_24.eFileEepromLineValues.eFileEepromValueHex].sVal = EepromData.EepromContent[i].sValHex;
                        EepromFile.saFileEepromLineValues[(int)EepromFile_INV_08_12_24.eFileEepromLineValues.eFileEepromValueDec].sVal = EepromData.EepromContent[i].sValDec;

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
                return false;

        }


        /// <summary>
        /// Accepts pointers 0 to 16 only; higher pointers are dropped. The array is fetched,
        /// changed and assigned back, so the property setter of uiaCalibrationConstantsValues runs
        /// again, which writing one element in place would not cause.
        /// </summary>
        public void UpdateCalibrationData(ushort uiValue, byte bCalibrPointer)
        {
            if (bCalibrPointer < 17)
            {
                ushort[] uiaCalibrationValues = DevReadBackData.uiaCalibrationConstantsValues;
                uiaCalibrationValues[bCalibrPointer] = uiValue;
                DevReadBackData.uiaCalibrationConstantsValues = uiaCalibrationValues;
            }
        }


        /// <summary>
        /// Returns false without doing anything while serial communication is disabled. Endless
        /// mode needs both bReadEndless and a non-zero interval: it enables the read timer, opens
        /// the log and takes one reading at once. Otherwise the log is opened and closed around a
        /// single readout. The line logged then holds values decoded before this call, because the
        /// replies to the new requests arrive later.
        /// </summary>
        public bool ReadDeviceData()
        {

            if (SerialCom_INV_08_12_24.bSerialComEnabled == true)
            {
                if (bReadEndless == true && uiReadInterval > 0)
                {
                    tmrRead.IsEnabled = true;
                    if (bEnableLogToFile == true)
                        LogToFile.OpenFile(true);

                    ChartLogInit();
                    ReadAllData();
                }
                else
                {
                    if (bEnableLogToFile == true)
                        LogToFile.OpenFile(true); // open file for single readout

                    ReadAllData();

                    if (bEnableLogToFile == true)
                        LogToFile.CloseFile();
                }
                return true;
            }
            else
                return false;
        }
        /// <summary>
        /// Setting the interval to zero also sets the timer interval to zero through the setter.
        /// The timer is not stopped here: its next tick sees bReadEndless false and disables
        /// itself.
        /// </summary>
        public void ReadDeviceDataStop()
        {
            uiReadInterval = 0;
            bReadEndless = false;
            if (bEnableLogToFile == true)
                LogToFile.CloseFile();
        }
        /// <summary>
        /// One poll cycle, in a fixed order. The axes are resized from the maxima of the previous
        /// cycle, the chart and log take the values decoded so far, and then fifteen read requests
        /// go out. Their replies are decoded later by ExecuteRxedMessages, one per timer tick.
        /// </summary>
        public void ReadAllData()
        {
            //up rotine charta
            ucDeviceINV.UpdateChart1Axis((ushort)(saChartSeries[0].uiChartTimeBase), saChartSeries[0].uiMaxValue);
            ucDeviceINV.UpdateChart2Axis((ushort)(saChartSeries[1].uiChartTimeBase), saChartSeries[1].uiMaxValue);
            ucDeviceINV.UpdateChart3Axis((ushort)(saChartSeries[2].uiChartTimeBase), saChartSeries[2].uiMaxValue);

            UpdateChart();
            LogDataToFile();
            SerialCom_INV_08_12_24.TxMsg_ReadChnannelVal(bDevAddr, (byte)SerialCom_INV_08_12_24.eChannelId.eReadbackValVoutCh0, 0);
            SerialCom_INV_08_12_24.TxMsg_ReadChnannelVal(bDevAddr, (byte)SerialCom_INV_08_12_24.eChannelId.eReadbackValIoutCh1, 0);

            SerialCom_INV_08_12_24.TxMsg_ReadChnannelVal(bDevAddr, (byte)SerialCom_INV_08_12_24.eChannelId.eReadbackValVinCh2, 0);
            SerialCom_INV_08_12_24.TxMsg_ReadChnannelVal(bDevAddr, (byte)SerialCom_INV_08_12_24.eChannelId.eReadbackValVmtrCh11, 0);

            SerialCom_INV_08_12_24.TxMsg_ReadChnannelVal(bDevAddr, (byte)SerialCom_INV_08_12_24.eChannelId.eReadbackValTambCh10, 0);
            SerialCom_INV_08_12_24.TxMsg_ReadChnannelVal(bDevAddr, (byte)SerialCom_INV_08_12_24.eChannelId.eReadbackValThsCh12, 0);
            SerialCom_INV_08_12_24.TxMsg_ReadChnannelVal(bDevAddr, (byte)SerialCom_INV_08_12_24.eChannelId.eReadbackValTintCh16, 0);
            SerialCom_INV_08_12_24.TxMsg_ReadChnannelVal(bDevAddr, (byte)SerialCom_INV_08_12_24.eChannelId.eReadbackValTmtrCh13, 0);

            SerialCom_INV_08_12_24.TxMsg_ReadChnannelVal(bDevAddr, (byte)SerialCom_INV_08_12_24.eChannelId.eReadbackValVsjtc1Ch14, 0);
            SerialCom_INV_08_12_24.TxMsg_ReadChnannelVal(bDevAddr, (byte)SerialCom_INV_08_12_24.eChannelId.eReadbackValVsjtc2Ch15, 0);

            SerialCom_INV_08_12_24.TxMsg_ReadChnannelVal(bDevAddr, (byte)SerialCom_INV_08_12_24.eChannelId.eReadbackFanSpeedCh3, 0);
            SerialCom_INV_08_12_24.TxMsg_ReadChnannelVal(bDevAddr, (byte)SerialCom_INV_08_12_24.eChannelId.eReadbackFanSpeedCh4, 0);

            SerialCom_INV_08_12_24.TxMsg_ReadChnannelVal(bDevAddr, 9, 0);
            SerialCom_INV_08_12_24.TxMsg_ReadChnannelVal(bDevAddr, (byte)SerialCom_INV_08_12_24.eChannelId.eReadbackValErrorsCh5, 0);
            SerialCom_INV_08_12_24.TxMsg_ReadChnannelVal(bDevAddr, (byte)SerialCom_INV_08_12_24.eChannelId.eReadDebugStatusWord, 0);
        }

        //-----------------------------
        public string ReadVout()
        {
            // Blocks the calling thread for 200 ms and then returns whatever Vout text was last
            // decoded. The value changes only if ExecuteRxedMessages handles a Vout reply on the
            // dispatcher thread in the meantime.
            Thread.Sleep(200);
            return DevReadBackData.uiVout;
        }
        public void LogDataToFile()
        {
            if (bEnableLogToFile == true)
            {
                // Column 0 gets the local time in the current culture's default format. Columns 1
                // to 12 follow in the order of saMonitorReadBackValues.
                LogToFile.saLogFileData[0] = Convert.ToString(DateTime.Now);
                // Any exception while filling the columns is swallowed, and the line is still
                // written with whatever the remaining columns already held.
                try
                {
                    for (int i = 0; i < saMonitorReadBackValues.Length; i++)
                        LogToFile.saLogFileData[i + 1] = saMonitorReadBackValues[i].dVal.ToString();
                }
                catch
                {
                }
                LogToFile.WriteData();
            }

        }

        /// <summary>
        /// Enabling replaces LogToFile with a new instance, and the logging flag is set only if
        /// ExistFile reports the path as present, so a failed check leaves logging off. Disabling
        /// closes and nulls LogToFile, so every later use must stay behind the bEnableLogToFile
        /// check, as all callers in this class do.
        /// </summary>
        public void EnableLog(bool bEnable, string path, string extension)
        {
            if (bEnable == true)
            {
                LogToFile = new LogFile_INV_08_12_24(path, extension);

                if (LogToFile.ExistFile(path) == true)
                {
                    LogToFile.WriteHeader();
                    bEnableLogToFile = true;
                }

            }
            else
            {
                bEnableLogToFile = false;
                LogToFile.CloseFile();
                LogToFile = null;

            }

        }
        #region FirmwareCommands
        public void ReadFWrevision()
        {
           
            // Serial communication is switched on first so that the request is actually sent.
            SerialCom_INV_08_12_24.EnableSerialCom(true); // odblokiraj COM ne diraj u grafu
            // Clearing the revision string first lets an empty value mean that no reply has
            // arrived yet; the reply is stored by the firmware-revision case of
            // ExecuteRxedMessages.
            DevReadBackData.sFWrev = "";
            SerialCom_INV_08_12_24.TxMsg_ReadChnannelVal(bDevAddr, (byte)SerialCom_INV_08_12_24.eChannelId.eReadbackValFwRevCh6, 0);
           
        }
        #endregion
        #region CUNDER VOLTAGE


        /// <summary>
        /// Steps the under-voltage limit by one 0.126 V count within 9–22 V. A step that would
        /// leave the range is skipped entirely, so the value can stop short of a limit: 21.9 plus
        /// 0.126 is 22.026, so the value stays at 21.9.
        /// </summary>
        public void SetCunterVoltage(bool value)
        {
            if (value == true)
            {
                if (DevReadBackData.CunderVoltage + 0.126 <= 22)
                    DevReadBackData.CunderVoltage = DevReadBackData.CunderVoltage + 0.126;
            }
            if (value == false)
            {
                if (DevReadBackData.CunderVoltage - 0.126 >= 9)
                    DevReadBackData.CunderVoltage = DevReadBackData.CunderVoltage - 0.126;
            }
        }
        /// <summary>
        /// Turns a raw count from the control-word reply into volts at 0.126 V per count, so 100
        /// becomes 12.6.
        /// </summary>
        public void ReadCunderVoltage(ushort value)
        {
            if (value <= 22)
                DevReadBackData.CunderVoltage = value * 0.126;
            if (value >= 9)
                DevReadBackData.CunderVoltage = value * 0.126;
        }
        #endregion
        #region CLMP LEVEL
        /// <summary>
        /// Steps the clamp level by one within 20–60. The comparisons are done in int arithmetic,
        /// so a level of 0 minus 1 gives -1 and is rejected rather than wrapping around.
        /// </summary>
        public void SetCLPMLevel(bool value)
        {
            if (value == true)
            {
                if (DevReadBackData.CLPMLevel + 1 <= 60)
                    DevReadBackData.CLPMLevel += 1;
            }
            if (value == false)
            {
                if (DevReadBackData.CLPMLevel - 1 >= 20)
                    DevReadBackData.CLPMLevel -= 1;
            }
        }
        public void ReadCLPMLevel(ushort value)
        {
            if (value <= 60)
                DevReadBackData.CLPMLevel = value;
            if (value >= 20)
                DevReadBackData.CLPMLevel = value;
        }
        public UInt16 GetCLPMLevel()
        {
            return DevReadBackData.CLPMLevel;
        }
        #endregion
        public double GetCunederVoltage()
        {
            return DevReadBackData.CunderVoltage;
        }
        /// <summary>
        /// Inverse of the 0.126 V scaling, truncated toward zero: 12.7 V gives 100.79, which is
        /// sent as 100.
        /// </summary>
        public UInt16 GetCunederVoltageConverted()
        {
            return (UInt16)(DevReadBackData.CunderVoltage / 0.126);
        }
        /// <summary>
        /// Every later message from this instance goes to the new address, including replies to
        /// requests already pending.
        /// </summary>
        public void SetAddressForGUI(Byte bAddress)
        {
            bDevAddr = bAddress;
        }

        public string GetDeviceInfo()
        {
            string sDevInfo = Environment.NewLine +
                "   Input Voltage :    8 - 32 Vdc   " + Environment.NewLine + Environment.NewLine +
                "   Output Current :                    800A         " + Environment.NewLine +
                "   Nominal Output Power:               20kW " + Environment.NewLine + Environment.NewLine +
                "   Operational Temperature:            -20...70°C of ambient ";

            return sDevInfo;
        }


        /// <summary>
        /// Unpacks a control word read back from the device and pushes the result into the view. It
        /// runs from ExecuteRxedMessages on the dispatcher thread, which lets it touch the combo
        /// boxes directly.
        /// </summary>
        public void ParseControlWord(ushort uiControlWordReadBack)
        {
            //RFU RFU  CAN Speed  Vout  USNet  EUnet

            uiControlWord = uiControlWordReadBack;

            //0 eu/1 us
            uiEuUsNetwork = (ushort)(uiControlWord & 0x1);
            
            // Drops the two low bits; everything above them becomes the output-voltage code. For
            // 0x0015 the network bit gives 1 (US) and the voltage code is 5.
            uiOutVoltage = (ushort)(uiControlWord >> 2);
            
            uiExtendedCANMsgEnabled = (ushort)((uiControlWord >> 15) & 0x1);
            
            uiCANBusSpeedSelection = (ushort)(uiControlWord & 0x3);


            // The codes are used directly as combo-box indices, so the item order in both boxes
            // must match the code values, as saVouts lists them.
            ucDeviceINV.cbTabInfoUSEUnetwork.SelectedIndex = uiEuUsNetwork;
            ucDeviceINV.cbTabInfoVoltageOutput.SelectedIndex = uiOutVoltage;

        }

        /// <summary>
        /// Bit 0 holds the network, the voltage code starts at bit 2 and bit 15 carries the
        /// save-to-EEPROM flag. Network 1, code 5 and save true give 0x0001 | 0x0014 | 0x8000 =
        /// 0x8015. The result goes into uiControlWord, which the write methods then serialize.
        /// </summary>
        public void CreateControlWord(byte bSaveToEeprom)
        {
            //0 eu/1 us
            uiControlWord = (ushort)(uiEuUsNetwork & 0x1);

            uiControlWord |= (ushort)(uiOutVoltage << 2);

            uiControlWord |= (ushort)((bSaveToEeprom & 0x1) << 15);
        }

        /// <summary>
        /// Uses whatever uiOutVoltage currently holds, from the last parsed reply or from
        /// WriteSettings_new, and sends the word high byte first: 0x8015 goes out as {0x80, 0x15}.
        /// </summary>
        public void WriteSettings(ushort uiEuUs, bool bSaveToEeprom)
        {
            uiEuUsNetwork = (ushort)uiEuUs;

            CreateControlWord(System.Convert.ToByte(bSaveToEeprom));

            byte[] baControlWord = new byte[2];
            baControlWord[0] = (byte)(uiControlWord >> 8);
            baControlWord[1] = (byte)((uiControlWord >> 0) & 0xFF);

            SerialCom_INV_08_12_24.TxMsg_WriteChnannelVal(bDevAddr, (byte)SerialCom_INV_08_12_24.eChannelId.eControlWordCh7, baControlWord, 0);
        }
        ///NEW FW 5.0 ::OVER VOLTAGE AND CUNDER VOLTAGE
        public void WriteSettings_new(ushort uiEuUs, bool bSaveToEeprom, byte _uiOutVoltageIndex)
        {
            // The index selects a saVouts row, so valid values are 0 to 7; for example, index 5
            // stores code 5 (220 V). A larger index throws before anything is sent.
            uiEuUsNetwork = (ushort)uiEuUs;
            uiOutVoltage = saVouts[_uiOutVoltageIndex].bBinVoutValue;

            CreateControlWord(System.Convert.ToByte(bSaveToEeprom));
            // The six-byte payload is three big-endian words: control word, under-voltage count
            // and clamp level. With 0x8015, a count of 100 and a level of 40, it reads {0x80,
            // 0x15, 0x00, 0x64, 0x00, 0x28}.
            byte[] writeControl = new byte[6];
            writeControl[0] = (byte)(uiControlWord >> 8);
            writeControl[1] = (byte)((uiControlWord >> 0) & 0xFF);
            byte[] baControlWord = new byte[2];
            baControlWord[0] = (byte)(GetCunederVoltageConverted() >> 8);
            baControlWord[1] = (byte)((GetCunederVoltageConverted() >> 0) & 0xFF);

            byte[] baClmpWord = new byte[2];
            baClmpWord[0] = (byte)(GetCLPMLevel() >> 8);
            baClmpWord[1] = (byte)((GetCLPMLevel() >> 0) & 0xFF);

            writeControl[2] = baControlWord[0];
            writeControl[3] = baControlWord[1];

            writeControl[4] = baClmpWord[0];
            writeControl[5] = baClmpWord[1];
            SerialCom_INV_08_12_24.TxMsg_WriteChnannelVal(bDevAddr, (byte)SerialCom_INV_08_12_24.eChannelId.eControlWordCh7, writeControl, 0);
        }

        public void ReadSettings()
        {
            // The reply is decoded by the control-word case of ExecuteRxedMessages, which updates
            // DevReadBackData, the combo boxes, the under-voltage value and the clamp level.
            SerialCom_INV_08_12_24.TxMsg_ReadChnannelVal(bDevAddr, (byte)SerialCom_INV_08_12_24.eChannelId.eControlWordCh7, 0);
        }
        ///NEW FW 5.0 ::OVER VOLTAGE AND CUNDER VOLTAGE
       public void ReadSettings_new()
        {
            // Sends the same request as ReadSettings, so both lead to the same decoding path.
            SerialCom_INV_08_12_24.TxMsg_ReadChnannelVal(bDevAddr, (byte)SerialCom_INV_08_12_24.eChannelId.eControlWordCh7, 0);
        }

        public void ChangeStatusWordBit(byte bBit)
        {
            // Splits a flat bit number into a word index in the high byte and a bit position in
            // the low byte. Bit 37 becomes word 2, bit 5, sent as 0x0205.
            SerialCom_INV_08_12_24.TxMsg_WriteDebugStatusWord(bDevAddr, (ushort)((ushort)((bBit / 16) << 8) + (ushort)(bBit % 16)));
        }

        public void ReadEeprom()
        {
            // The table is cleared because AddEepromData only appends as replies arrive.
            EepromData.EepromContent.Clear();
            for (int i = 0; i < 8; i++)
            {
                // Eight requests at offsets 0, 32, …, 224, one per DEV_EEPROM_PAGE_LENGTH_IN_BYTES
                // page. The two sleeps pause 240 ms after each request, so the call blocks for
                // about two seconds. If that happens on the dispatcher thread, the eight replies
                // wait in the 19-slot ring and are added to the table afterwards.
                SerialCom_INV_08_12_24.TxMsg_ReadEepromData(bDevAddr, (byte)(i * DEV_EEPROM_PAGE_LENGTH_IN_BYTES), 16, bCustomerOnly);
                Thread.Sleep(200);
                Thread.Sleep(40);
            }
        }

        /// <summary>
        /// Returns false for an empty table. Only whole 16-row blocks are sent, so 40 rows send two
        /// blocks (32 rows), and the last 8 rows are not written.
        /// </summary>
        public bool WriteEeprom(bool bDebugCustomerOnly)
        {
            byte[] baEepromBlock = new byte[16];
            if (EepromData.EepromContent.Count > 0)
            {
                Eeprom EepromCopy = new Eeprom();
                EepromCopy.EepromContent = EepromData.EepromContent;
                for (int x = 0; x < EepromCopy.EepromContent.Count / 16; x++)
                {
                    for (int i = 0; i < baEepromBlock.Length; i++)
                    {
                        // Rows are taken in list order and parsed from their decimal text.
                        // Unparsable text throws out of the method after any earlier blocks have
                        // already been sent.
                        baEepromBlock[i] = Convert.ToByte(EepromCopy.EepromContent[i + 16 * x].sValDec);
                    }
                    // While the instance is in customer-only mode, that flag is forced into every
                    // write; otherwise the caller's flag decides.
                    if (bCustomerOnly == true)
                        SerialCom_INV_08_12_24.TxMsg_WriteEepromData(bDevAddr, (byte)(16 * x), (ushort)(baEepromBlock.Length / 2), baEepromBlock, bCustomerOnly);
                    else
                        SerialCom_INV_08_12_24.TxMsg_WriteEepromData(bDevAddr, (byte)(16 * x), (ushort)(baEepromBlock.Length / 2), baEepromBlock, bDebugCustomerOnly);
                    Thread.Sleep(100);
                }
                return true;
            }
            else
                return false;
        }

        public void ClearEeprom()
        {
            // Sixteen blocks of sixteen 0xFF bytes cover offsets 0 to 240, which is all 256 bytes
            // of DEV_EEPROM_LENGTH_IN_BYTES. The in-memory table is not changed, so it still shows
            // the old content until the next ReadEeprom.
            byte[] baEepromBlock = new byte[16];
            for (int i = 0; i < baEepromBlock.Length; i++)
                baEepromBlock[i] = 0xFF;
            for (int x = 0; x < 16; x++)
            {
                SerialCom_INV_08_12_24.TxMsg_WriteEepromData(bDevAddr, (byte)(16 * x), (ushort)(baEepromBlock.Length / 2), baEepromBlock, bCustomerOnly);
                Thread.Sleep(40);
                Thread.Sleep(40);
            }
        }
        /***************************************************/
        /******* SUPPORTED COMMANDS FOR DEVICE  *************/
        /***************************************************/
        /* GUI ENABLE OPTION DEFINITIONS */
        private bool _bCustomerOnly = false;

        /* PLATFORM ENABLE OPTION DEFINITIONS */

        public Bootloader_INV_08_12_24 Bootloader;

        public const bool GUI_FOR_CUSTOMER = true;    // disable bootloader-calibration-addressing-debug infos, set constant readback interval etc.
        public const bool GUI_FOR_RENVILIN_INTERNAL = false; // all features enabled, no changes in control of the device are possible
        /// <summary>
        /// Sets the size of the receive ring. One slot always stays empty to tell full from empty,
        /// so at most 19 events can wait.
        /// </summary>
        public const byte DEV_RX_BUF_SIZE = 20;  // maximum number of events present in device buffer (failsave for serial com event overflow)
        public const byte DEV_TX_BUF_SIZE = 20;  // maximum number of events present in device buffer (failsave for serial com event overflow)
        /// <summary>
        /// Limits how many rows ImportEepromTable accepts, and matches the range that ClearEeprom
        /// overwrites.
        /// </summary>
        public const UInt16 DEV_EEPROM_LENGTH_IN_BYTES = 256;  // real length for this device
        public const UInt16 DEV_EEPROM_LENGTH_IN_BYTES_RENVILIN_PART = 128;  // real length for this device
        /// <summary>
        /// The stride between the read requests in ReadEeprom, which gives eight pages of 32 bytes.
        /// </summary>
        public const UInt16 DEV_EEPROM_PAGE_LENGTH_IN_BYTES = 32; // real length for this device
        public const bool SAVE_VOUT_TO_EEPROM = true;
        public const bool NOT_SAVE_VOUT_TO_EEPROM = false;
        /**************************************/
        /******* DEVICE EVENT BUFFERS *********/
        /**************************************/
        public enum eRxMsgEvents
        {
            eEvtGetVout = 0,
            eEvtSendChannelVal,
            eEvtSendStatusWord,
            eEvtBldWrite,
            eEvtBldReply,
            eEvtSendEepromData,
            eEvtSendCalibrationData,
            /// <summary>
            /// Count sentinel, equal to the seven event kinds listed above it.
            /// </summary>
            eEvtRxMsgEventCount
        }

        public Thread RxMsgExecuteThread;

        /// <summary>
        /// Typed reference to the same control as the inherited ucDevice; every view-specific call
        /// in this class goes through it.
        /// </summary>
        private ucDevice_INV_08_12_24 ucDeviceINV;
        
        /// <summary>
        /// Starts as a default instance so the field is never null at construction. EnableLog
        /// replaces it and sets it to null again when logging is switched off.
        /// </summary>
        public LogFile_INV_08_12_24 LogToFile = new LogFile_INV_08_12_24();
        public EepromFile_INV_08_12_24 EepromFile = new EepromFile_INV_08_12_24();
        
        /// <summary>
        /// tmrRead_Tick reads this flag on every tick, so clearing it stops polling at the next
        /// tick without touching the timer directly.
        /// </summary>
        public bool bReadEndless
        {
            get
            {
                return _bReadEndless;
            }
            set
            {
                _bReadEndless = value;
            }
        }

        public UInt16 uiReadInterval
        {
            get
            {
                return _uiReadInterval;
            }
            set
            {
                _uiReadInterval = value;
                // Splits milliseconds into seconds and the remainder, so 2500 becomes 2 s plus 500
                // ms. The same value also sets the chart time step in UpdateChart and the point
                // count in SetSeriesLength.
                tmrRead.Interval = new TimeSpan(0, 0, 0, _uiReadInterval / 1000, _uiReadInterval % 1000);
            }
        }
        public bool bLockThread
        {
            get { return _bLockThread; }
            set { _bLockThread = value; }
        }

        private bool _bReadEndless = false;
        private bool _bLockThread = true;
        private UInt16 _uiReadInterval = 0;
        
//output state
        public bool bStandByEn
        {
            get { return _bStandByEn; }
            set { _bStandByEn = value; }
        }
        //inhibit state
        public bool bInhibitEn
        {
            get { return _bInhibitEn; }
            set { _bInhibitEn = value; }
        }

        //2phase regulation state
        public bool b2PhaseEn
        {
            get { return _b2PhaseEn; }
            set { _b2PhaseEn = value; }
        }

        //2phase regulation state
        public bool b2PhaseEnRequest
        {
            get { return _b2PhaseEnRequest; }
            set { _b2PhaseEnRequest = value; }
        }

        //OVP compensation state
        public bool bOVPEn
        {
            get { return _bOVPEn; }
            set { _bOVPEn = value; }
        }

        //disable fan
        public bool bDisableFan
        {
            get { return _bDisableFan; }
            set { _bDisableFan = value; }
        }

        private bool _bStandByEn = false;
        private bool _bInhibitEn = false;
        private bool _b2PhaseEn = false;
        private bool _b2PhaseEnRequest = false;

        //------------

        public bool bOutputEnAllConnectedPS
        {
            get { return _bOutputEnAllConnectedPS; }
            set { _bOutputEnAllConnectedPS = value; }
        }
        /// <summary>
        /// Passed along with every output-voltage message, from both SetOutputVoltage and Read.
        /// </summary>
        public bool bClearErrorsAllConnectedPS
        {
            get { return _bClearErrorsAllConnectedPS; }
            set { _bClearErrorsAllConnectedPS = value; }
        }
        /// <summary>
        /// Guard for every use of LogToFile, which is null after logging has been switched off.
        /// </summary>
        public bool bEnableLogToFile
        {
            get { return _bEnableLogToFile; }
            set { _bEnableLogToFile = value; }
        }

        private bool _bOVPEn = false;
        private bool _bDisableFan = false;

        public bool bCustomerOnly {
            get { return _bCustomerOnly; }
            set { _bCustomerOnly = value; }
        }

        // if tag True - append line in Log file
        private bool _bOutputEnAllConnectedPS = true;
        private bool _bClearErrorsAllConnectedPS = false;
        public bool _bEnableLogToFile = false;
        bool _bBroadCastEnabled = false;
        /// <summary>
        /// While set, bootloader replies are not forwarded to the Bootloader object.
        /// </summary>
        public bool bBroadCastEnabled
        {
            get { return _bBroadCastEnabled; }
            set { _bBroadCastEnabled = value; }
        }

        /// <summary>
        /// Static, so one buffer is shared by all device instances.
        /// </summary>
        public static Protocol_INV_08_12_24.RxMessage[] saTxMessageBuf = new Protocol_INV_08_12_24.RxMessage[DEV_TX_BUF_SIZE];

        /**************************************/
        /******* DEVICE EVENT BUFFERS *********/
        /**************************************/
       

        public struct sRxMsgEvent
        {
            public byte bDevAddress;
            public byte bEventID;
            /// <summary>
            /// Stored by reference. ExecuteRxedMessages reads byte 6 of every event, and bytes up
            /// to 14 for control-word replies, so the arrays must be at least that long.
            /// </summary>
            public byte[] baData;
        }
        /// <summary>
        /// Each instance keeps its own event slots, head and tail.
        /// </summary>
        public sRxMsgEvent[] saDeviceRxMsgEventsBuf = new sRxMsgEvent[DEV_RX_BUF_SIZE];

        /// <summary>
        /// The consumer advances the tail and the producer advances the head. The ring is empty
        /// when they are equal.
        /// </summary>
        public byte bDeviceRxMsgEventsBufTail = 0;
        public byte bDeviceRxMsgEventsBufHead = 0;

        /// <summary>
        /// Single-producer ring of DEV_RX_BUF_SIZE (20) slots. The head wraps to 0 after slot 19.
        /// The data array is stored by reference, not copied. An event that finds the ring full is
        /// dropped.
        /// </summary>
        public override void AddRxedEvent(byte bAddr, byte bEvent, byte[] baData)
        {
            // Full check: with head 19 and tail 0, (19 + 1) % 20 equals 0, so the new event is
            // dropped.
            if ((bDeviceRxMsgEventsBufHead + 1) % DEV_RX_BUF_SIZE == bDeviceRxMsgEventsBufTail)
                return;
            saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufHead].bDevAddress = bAddr;
            saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufHead].bEventID = bEvent;
            saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufHead].baData = baData;
            bDeviceRxMsgEventsBufHead++;
            if (bDeviceRxMsgEventsBufHead == DEV_RX_BUF_SIZE)
                bDeviceRxMsgEventsBufHead = 0;
        }

        /// <summary>
        /// Once the inherited enable flag is cleared, the drain timer stops itself. Setting the
        /// flag again later does not restart it; Start must be called.
        /// </summary>
        private void tmrExecuteRxedData_Tick(object sender, EventArgs e)
        {
            if (bRxMsgExecuteThreadEnable == true)
                ExecuteRxedMessages();
            else
                tmrExecuteRxedData.Stop();
        }

        /// <summary>
        /// Stops both timers. Events already in the ring stay there unprocessed.
        /// </summary>
        public void StopExecuteRxedMessage()
        {
            tmrExecuteRxedData.Stop();
            tmrRead.Stop();
        }

        /// <summary>
        /// Handles at most one queued event per call. Byte 6 holds a channel code, which is mapped
        /// to a channel id through the first 23 entries of Protocol_INV_08_12_24.saChannels. Codes
        /// below 230 take the readback-value path; the rest go to EEPROM, calibration, debug-word
        /// and bootloader handling. Every event is consumed at the end, whether or not its code
        /// matched.
        /// </summary>
        public void ExecuteRxedMessages()
        {
            byte selcode = 0;
            byte selid=0;
            UInt16 uiRead = 0;
            Int16 iRead = 0;
            byte bLen;
            
            double dVal = 0;

            if (bDeviceRxMsgEventsBufHead != bDeviceRxMsgEventsBufTail)
            {

                if (saDeviceRxMsgEventsBuf[(int)bDeviceRxMsgEventsBufTail].baData[6] < 230)
                {
                    selcode = saDeviceRxMsgEventsBuf[(int)bDeviceRxMsgEventsBufTail].baData[6];
                    // Assumes saChannels has at least 23 entries. A code with no match produces no
                    // update, but the event is still removed from the ring.
                    for (int i = 0; i < 23; i++)
                    {
                        if (selcode == Protocol_INV_08_12_24.saChannels[i].bChannel_code)
                        {
                            selid = Protocol_INV_08_12_24.saChannels[i].bChannel_id;
                            switch (selid)
                            {
                                case 2:
                                    uiRead = SerialCom_INV_08_12_24.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bLen);
                                    // Scales the raw count by the channel's unit divisor from
                                    // saChannels. If that divisor is 100, a raw 2405 becomes
                                    // 24.05. The same value then goes to the monitor table, the
                                    // bound text and, when logging, the log field.
                                    dVal = (double)uiRead / (double)Protocol_INV_08_12_24.saChannels[(int)SerialCom_INV_08_12_24.eChannelId.eReadbackValVinCh2].uiUnit;
                                    saMonitorReadBackValues[(int)eReadbackValueIdx.eVin].dVal = dVal;//
                                    DevReadBackData.uiVin = dVal.ToString();
                                    //
                                    if (bEnableLogToFile == true)
                                        LogToFile.saFileLogValues[(int)LogFile_INV_08_12_24.eFileLogValues.eFileLogVin].sVal = dVal.ToString();
                                    break;

                                case 0:
                                    uiRead = SerialCom_INV_08_12_24.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bLen);
                                    dVal = (double)uiRead / (double)Protocol_INV_08_12_24.saChannels[(int)SerialCom_INV_08_12_24.eChannelId.eReadbackValVoutCh0].uiUnit;
                                    saMonitorReadBackValues[(int)eReadbackValueIdx.eVout].dVal = dVal;//
                                    DevReadBackData.uiVout = dVal.ToString();
                                    //
                                    if (bEnableLogToFile == true)
                                        LogToFile.saFileLogValues[(int)LogFile_INV_08_12_24.eFileLogValues.eFileLogVout].sVal = dVal.ToString();

                                    break;

                                case 1:
                                    uiRead = SerialCom_INV_08_12_24.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bLen);
                                    dVal = (double)uiRead / (double)Protocol_INV_08_12_24.saChannels[(int)SerialCom_INV_08_12_24.eChannelId.eReadbackValIoutCh1].uiUnit;
                                    saMonitorReadBackValues[(int)eReadbackValueIdx.eIout].dVal = dVal;//
                                    DevReadBackData.uiIout = dVal.ToString();
                                    //
                                    if (bEnableLogToFile == true)
                                        LogToFile.saFileLogValues[(int)LogFile_INV_08_12_24.eFileLogValues.eFileLogIout].sVal = dVal.ToString();

                                    break;

                                case 11:
                                    uiRead = SerialCom_INV_08_12_24.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bLen);
                                    dVal = (double)uiRead / (double)Protocol_INV_08_12_24.saChannels[(int)SerialCom_INV_08_12_24.eChannelId.eReadbackValVmtrCh11].uiUnit;
                                    saMonitorReadBackValues[(int)eReadbackValueIdx.eVmtr].dVal = dVal;//
                                    DevReadBackData.uiVmtr = dVal.ToString();
                                    //
                                    if (bEnableLogToFile == true)
                                        LogToFile.saFileLogValues[(int)LogFile_INV_08_12_24.eFileLogValues.eFileLogVmtr].sVal = dVal.ToString();

                                    break;
                                            

                                case 10:
                                    // Temperature channels reinterpret the raw 16-bit value as
                                    // signed, so 0xFFF6 becomes -10 before scaling. With a divisor
                                    // of 10 this gives -1.0.
                                    iRead = (Int16)SerialCom_INV_08_12_24.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bLen);
                                    dVal = (double)iRead / (double)Protocol_INV_08_12_24.saChannels[(int)SerialCom_INV_08_12_24.eChannelId.eReadbackValTambCh10].uiUnit;
                                    saMonitorReadBackValues[(int)eReadbackValueIdx.eTamb].dVal =dVal;//
                                    DevReadBackData.uiTamb = dVal.ToString();
                                    //
                                    if (bEnableLogToFile == true)
                                        LogToFile.saFileLogValues[(int)LogFile_INV_08_12_24.eFileLogValues.eFileLogTamb].sVal = dVal.ToString();

                                    break;

                                case 12:
                                    iRead = (Int16)SerialCom_INV_08_12_24.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bLen);
                                    dVal = (double)iRead / (double)Protocol_INV_08_12_24.saChannels[(int)SerialCom_INV_08_12_24.eChannelId.eReadbackValThsCh12].uiUnit;
                                    saMonitorReadBackValues[(int)eReadbackValueIdx.eThs].dVal = dVal;//
                                    DevReadBackData.uiThs = dVal.ToString();
                                    //
                                    if (bEnableLogToFile == true)
                                        LogToFile.saFileLogValues[(int)LogFile_INV_08_12_24.eFileLogValues.eFileLogThs].sVal = dVal.ToString();
                                    break;
                                    

                                case 16:
                                    iRead = (Int16)SerialCom_INV_08_12_24.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bLen);
                                    dVal = (double)iRead / (double)Protocol_INV_08_12_24.saChannels[(int)SerialCom_INV_08_12_24.eChannelId.eReadbackValTintCh16].uiUnit;
                                    saMonitorReadBackValues[(int)eReadbackValueIdx.eTint].dVal = dVal;//
                                    DevReadBackData.uiTint = dVal.ToString();
                                    //
                                    if (bEnableLogToFile == true)
                                        LogToFile.saFileLogValues[(int)LogFile_INV_08_12_24.eFileLogValues.eFileLogTint].sVal = dVal.ToString();

                                    break;
                                    
                                    case 13:
                                    iRead = (Int16)SerialCom_INV_08_12_24.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bLen);
                                    dVal = (double)iRead / (double)Protocol_INV_08_12_24.saChannels[(int)SerialCom_INV_08_12_24.eChannelId.eReadbackValTambCh10].uiUnit;
                                    saMonitorReadBackValues[(int)eReadbackValueIdx.eTmtr].dVal = dVal;//
                                    DevReadBackData.uiTmtr = dVal.ToString();
                                    //
                                     if (bEnableLogToFile == true)
                                        LogToFile.saFileLogValues[(int)LogFile_INV_08_12_24.eFileLogValues.eFileLogTmtr].sVal = dVal.ToString();

                                    break;

                                case 14:
                                    // This channel and the next are stored as raw counts, without
                                    // any unit scaling.
                                    uiRead = SerialCom_INV_08_12_24.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bLen);
                                    saMonitorReadBackValues[(int)eReadbackValueIdx.eVjstc1].dVal = uiRead;//
                                    DevReadBackData.uiVjstc1 = uiRead.ToString();
                                    //
                                    if (bEnableLogToFile == true)
                                        LogToFile.saFileLogValues[(int)LogFile_INV_08_12_24.eFileLogValues.eFileLogVjstc1].sVal = uiRead.ToString();

                                    break;
                                        

                                case 15:
                                    uiRead = SerialCom_INV_08_12_24.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bLen);
                                    saMonitorReadBackValues[(int)eReadbackValueIdx.eVjstc2].dVal = uiRead;//
                                    DevReadBackData.uiVjstc2 = uiRead.ToString();
                                    //
                                    if (bEnableLogToFile == true)
                                        LogToFile.saFileLogValues[(int)LogFile_INV_08_12_24.eFileLogValues.eFileLogVjstc2].sVal = uiRead.ToString();

                                    break;

                                #region ControlWord
                                case 7:
                                    uiRead = SerialCom_INV_08_12_24.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bLen);
                                    // The raw word is kept first, and ParseControlWord then
                                    // updates the network and voltage selections in the view.
                                    DevReadBackData.uiControlWord = uiRead;
                                    #region LOG
                                             if (bEnableLogToFile == true)
                                    LogToFile.saFileLogValues[(int)LogFile_INV_08_12_24.eFileLogValues.eFileLogControlWord].sVal = uiRead.ToString();
                                    #endregion
                                    ParseControlWord(uiRead);
                                    // The under-voltage and clamp values are taken from fixed
                                    // positions 11 to 14 of the reply, not through the
                                    // channel-value helper.
                                    uiRead = (UInt16)(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[11] + (byte)(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[12] << 8));
                                    ReadCunderVoltage(uiRead);
                                    uiRead = (UInt16)(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[13] + (byte)(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[14] << 8));
                                    ReadCLPMLevel(uiRead);
                                    break;
                                #endregion
                                case 9:
                                    uiRead = SerialCom_INV_08_12_24.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bLen);
                                    DevReadBackData.uiShutdownWord = uiRead;
                                                                         #region LOG
        
        if (bEnableLogToFile == true)
                                        LogToFile.saFileLogValues[(int)LogFile_INV_08_12_24.eFileLogValues.eFileLogShutdownWord].sVal = uiRead.ToString();

        #endregion
                                    break;

                                case 6:
                                    uiRead = (UInt16)((saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[6]&0xFF)+(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData[7] << 8));
                                    // The firmware text comes from the helper; the uiRead value
                                    // computed just before is not used afterwards.
                                    DevReadBackData.sFWrev = SerialCom_INV_08_12_24.RxMsg_SendFwValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bLen);
                                    if (Bootloader != null)
                                    {
                                        // The revision is forwarded only while the bootloader is
                                        // waiting for a reply, so unrequested revision replies
                                        // just update the bound text.
                                        if (Bootloader.eReplyStatus == Bootloader_INV_08_12_24.eBldMsgStatus.eWaitForReply)
                                        {
                                            Bootloader.ReceivedFwRevisions(DevReadBackData.sFWrev);
                                         }
                                    }
                                    break;

                                case 3://hp fan
                                    uiRead = SerialCom_INV_08_12_24.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bLen);
                                    // Both fan channels halve the raw count with integer division:
                                    // 3000 becomes 1500, and an odd 3001 also becomes 1500.
                                    uiRead = (UInt16)(uiRead/2);
                                    DevReadBackData.uiFanSpeedRpm1 = uiRead.ToString();
                                    saMonitorReadBackValues[(int)eReadbackValueIdx.eFanRpm1].dVal = uiRead;//
                                    #region LOG
                                                if (bEnableLogToFile == true)
                                                    LogToFile.saFileLogValues[(int)LogFile_INV_08_12_24.eFileLogValues.eFileLogFan1].sVal = uiRead.ToString();
                                    #endregion
                                    break;

                                case 4://lp fan
                                    uiRead = SerialCom_INV_08_12_24.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bLen);
                                     uiRead = (UInt16)(uiRead / 2);
                                    DevReadBackData.uiFanSpeedRpm2 = uiRead.ToString();
                                    saMonitorReadBackValues[(int)eReadbackValueIdx.eFanRpm2].dVal = uiRead;//
                                    #region LOG
                                    if (bEnableLogToFile == true)
                                                    LogToFile.saFileLogValues[(int)LogFile_INV_08_12_24.eFileLogValues.eFileLogFan2].sVal = uiRead.ToString();
                                    #endregion
                                    break;


                                case 5: // DEBUG STATUS WORD
                                    uiRead = SerialCom_INV_08_12_24.RxMsg_SendChannelValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bLen);
                                    DevReadBackData.uiErrorIndicator1 = uiRead;
                                    #region LOG
                                    if (bEnableLogToFile == true)
                                                        LogToFile.saFileLogValues[(int)LogFile_INV_08_12_24.eFileLogValues.eFileLogErrorInd1].sVal = uiRead.ToString();
                                    #endregion
                                    break;

                            }
                            // Leaves the search loop after the first matching code, so a later
                            // entry with the same code is never used.
                            break;
                        }
                    }
                }
                else //event is not from slave device
                {
                    // If no code matches, selid keeps its initial 0 and the switch below decides
                    // by that value.
                    selcode = saDeviceRxMsgEventsBuf[(int)bDeviceRxMsgEventsBufTail].baData[6];
                    for (int i = 0; i < 23; i++)

                        if (selcode == Protocol_INV_08_12_24.saChannels[i].bChannel_code)
                        {
                            selid = Protocol_INV_08_12_24.saChannels[i].bChannel_id;
                            break;
                        }
                    UInt16 uiAddress;

                    switch (selid)
                    {
                        case (byte)SerialCom_INV_08_12_24.eChannelId.eReadEeeprom16bData:
                            // Both EEPROM reply sizes feed the same appending routine, with the
                            // start address reported in the reply.
                            AddEepromData(SerialCom_INV_08_12_24.RxMsg_ReadEepromData(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bLen, out uiAddress), (UInt16)uiAddress);// uiAddress

                            break;

                        case (byte)SerialCom_INV_08_12_24.eChannelId.eReadEeeprom32bData:
                            AddEepromData(SerialCom_INV_08_12_24.RxMsg_ReadEepromData(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bLen, out uiAddress), (UInt16)uiAddress);// uiAddress
                            break;


                        case (byte)SerialCom_INV_08_12_24.eChannelId.eCalibrReadCalibrationData:
                            // selcode is reused to receive the calibration pointer from the reply.
                            // UpdateCalibrationData ignores pointers of 17 and above.
                            uiRead = SerialCom_INV_08_12_24.RxMsg_ReadCalibrationData(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bLen, out selcode);
                            UpdateCalibrationData(uiRead, selcode);
                            break;

                        case (byte)SerialCom_INV_08_12_24.eChannelId.eReadDebugStatusWord:
                                DevReadBackData.uiaDebugStatusWords = SerialCom_INV_08_12_24.RxMsg_ReadDebugStatusWordValue(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData, out bLen);

                            break;

                        case (byte)SerialCom_INV_08_12_24.eChannelId.eBldWrite:
                            if (Bootloader != null)
                            {

                                if (bBroadCastEnabled == false)
                                {
                                    
                                    Bootloader.ReceivedBldReply(saDeviceRxMsgEventsBuf[bDeviceRxMsgEventsBufTail].baData);

                                }
                            }

                            break;
                        default:
                            break;
                    }
                }
                // Advancing the tail here, after either branch, is what consumes the event. It
                // wraps at DEV_RX_BUF_SIZE, in the same way as the head in AddRxedEvent.
                bDeviceRxMsgEventsBufTail++;
                if (bDeviceRxMsgEventsBufTail == DEV_RX_BUF_SIZE)
                    bDeviceRxMsgEventsBufTail = 0;
            }
        }
        

        public override void DoEvents()
        {
            ucDeviceINV.DoEvents();
        }
        /// <summary>
        /// Stops any endless polling and re-enables the view's readback control. The serial enable
        /// flag and the read/write thread flags are static members of SerialCom_INV_08_12_24, so
        /// clearing them affects every device that uses it.
        /// </summary>
        public override void StopCommunication()
        {
            if (bReadEndless == true)
            {
                ReadDeviceDataStop();
                ucDeviceINV.ReadBackEnable();
            }
            SerialCom_INV_08_12_24.EnableSerialCom(false);
            SerialCom_INV_08_12_24.bReadThreadEnable = false;
            SerialCom_INV_08_12_24.bWriteThreadEnable = false;
        }
        /// <summary>
        /// Same serial shutdown as StopCommunication, plus closing an open log, with any exception
        /// from the close swallowed. The dispatcher timers keep running.
        /// </summary>
        public override void Close()
        {
            
            SerialCom_INV_08_12_24.EnableSerialCom(false);
            SerialCom_INV_08_12_24.bReadThreadEnable = false;
            SerialCom_INV_08_12_24.bWriteThreadEnable = false;          
            try
            {
                if (bEnableLogToFile == true)
                    LogToFile.CloseFile();
            }
            catch
            { }
        }
        public override void EnableCommunication()
        {
            // Serial communication is enabled before the base class runs its own enabling steps.
            SerialCom_INV_08_12_24.EnableSerialCom(true);
            base.EnableCommunication();
        }
        /// <summary>
        /// Rebuilds both read-interval lists from the port's baud rate. "once" always comes first.
        /// Above 200000 baud every interval is offered; above 100000 only 500 ms and longer; above
        /// 1000 only 2000 ms and longer; otherwise "once" alone. At 115200 the list is once, 500,
        /// 1000, 2000, 5000.
        /// </summary>
        public override void UpdateReadInterval()
        {
            UInt16 toStart = 0; 
            ucDeviceINV.cbTabMonitorReadInterval.SelectedIndex = -1;
            ucDeviceINV.cbTabDebugReadInterval.SelectedIndex = -1;
            ucDeviceINV.cbTabMonitorReadInterval.Items.Clear();
            ucDeviceINV.cbTabDebugReadInterval.Items.Clear();
            ucDeviceINV.cbTabMonitorReadInterval.Items.Add(sReadIntervals[toStart]);//0
            // The post-increment moves toStart to 1, so the loops below skip "once", which
            // Convert.ToUInt16 could not parse.
            ucDeviceINV.cbTabDebugReadInterval.Items.Add(sReadIntervals[toStart++]);//0
                                                                                     
            if (COMport.BaudRate > 200000)
            {
                for (int i = toStart; i < sReadIntervals.Length; i++)
                {
                    ucDeviceINV.cbTabMonitorReadInterval.Items.Add(sReadIntervals[i]);
                    ucDeviceINV.cbTabDebugReadInterval.Items.Add(sReadIntervals[i]);
                    

                }
            }
            else if (COMport.BaudRate > 100000)
            {
                for (int i = toStart; i < sReadIntervals.Length; i++)
                {
                    if (Convert.ToUInt16(sReadIntervals[i]) >= 500)
                    {
                        ucDeviceINV.cbTabMonitorReadInterval.Items.Add(sReadIntervals[i]);
                        ucDeviceINV.cbTabDebugReadInterval.Items.Add(sReadIntervals[i]);
                        
                    }
                }
            }
            else if (COMport.BaudRate > 1000)
            {
                for (int i = toStart; i < sReadIntervals.Length; i++)
                {
                    if (Convert.ToUInt16(sReadIntervals[i]) >= 2000)
                    {
                        ucDeviceINV.cbTabMonitorReadInterval.Items.Add(sReadIntervals[i]);
                        ucDeviceINV.cbTabDebugReadInterval.Items.Add(sReadIntervals[i]);
                       

                    }
                }
            }

            // Only the monitor list gets a selection; the debug list is left with no item
            // selected.
            ucDeviceINV.cbTabMonitorReadInterval.SelectedIndex = 0;
            base.UpdateReadInterval();
        }
        /// <summary>
        /// Created during construction, so both timers tick on the dispatcher of the thread that
        /// built this instance.
        /// </summary>
        public DispatcherTimer tmrRead = new DispatcherTimer();
        public DispatcherTimer tmrExecuteRxedData = new DispatcherTimer();

        /***************************************************/
        /******* SUPPORTED COMMANDS FOR DEVICE  *************/
        /***************************************************/

        public string[] sReadIntervals = new string[] { "once", "250", "500", "1000", "2000", "5000" };
        public string[] sChartReadValues = new string[] { "Vin L12", "Vin L23", "Vin L31", "Vout", "Iout", "Vint", "Freq L12", "Freq L23" };
        /// <summary>
        /// Index order matches bit 0 of the control word: 0 for EU, 1 for US.
        /// </summary>
        public string[] sUsEuNetwrok = new string[] { "EU 50Hz", "US 60Hz" };
        public string[] sCommunicationIterface = new string[] { "Quick", "CAN (Service Only)", "USB" };

        public string[] GetReadIntervals
        {
            get { return sReadIntervals; }
        }

        public string[] GetChartReadValues
        {
            get { return sChartReadValues; }
        }

        public string[] sCommunicationCANSpeed = new string[] { "NA" };

        public byte[] baConfigData = new byte[7];

        /********************************************/

        public bool bEnable2ndCOM = false;
        public bool bCalibrationModeEnabled = false;

        /// <summary>
        /// Three series, addressed as chart 1 to 3 by the public chart methods. Each starts
        /// disabled, with source index 0 and a length of 0.
        /// </summary>
        public ChartSeries[] saChartSeries = new ChartSeries[] { new ChartSeries(
            new ObservableCollection<KeyValuePair<double, double>>(),
            0,0, false), new ChartSeries(
            new ObservableCollection<KeyValuePair<double, double>>(),
            0,0, false), new ChartSeries(
            new ObservableCollection<KeyValuePair<double, double>>(),
            0,0, false) };

       

        public ushort uiExtendedCANMsgEnabled = 0;
        public ushort uiCANBusSpeedSelection = 0;
        public ushort uiEuUsNetwork = 0;//0-eu/1-us
        public ushort uiOutVoltage = 0;//0-110/1-127/2-220 // 2-208 / 4-230
        /// <summary>
        /// Shared working value: CreateControlWord builds it for writing, and ParseControlWord
        /// overwrites it with each word read back.
        /// </summary>
        ushort uiControlWord = 0;

        /// <summary>
        /// The index of each row matches its code, so index 5 means 220 V with code 5.
        /// WriteSettings_new selects rows by this index.
        /// </summary>
        public Vouts[] saVouts = new Vouts[] {
            new Vouts(100, 0),
            new Vouts(110, 1),
            new Vouts(115, 2),
            new Vouts(120, 3),

            new Vouts(200, 4),
            new Vouts(220, 5),
            new Vouts(230, 6),
            new Vouts(240, 7)
            }; // mapping between voltage setting //final FW 4.5
        /// <summary>
        /// Bound target for the values shown in the view, written mainly by ExecuteRxedMessages.
        /// </summary>
        public BindingData DevReadBackData = new BindingData();
        public Eeprom EepromData = new Eeprom();

       
        /**************************/
        public void ChartLogInit()
        {

        }

        /*****************************************************************/
        /**************            USER CHART INPUT  *********************/
        /*****************************************************************/



        public void SetChartSeriesSource(ushort uiChartIdx, short iReadbackValueIdx, bool bSeriesEnabled)
        {
            // uiChartIdx is 1-based, so valid values are 1 to 3, and 0 throws. Switching source
            // restarts the time axis, removes all points including the seed point, and resets the
            // axis maximum.
            saChartSeries[uiChartIdx - 1].uiChartTimeBase = 0;
            saChartSeries[uiChartIdx - 1].series.Clear();
            saChartSeries[uiChartIdx - 1].bSeriesEnabled = bSeriesEnabled;
            saChartSeries[uiChartIdx - 1].iSeriesSourceValIdx = iReadbackValueIdx;
            saChartSeries[uiChartIdx - 1].uiMaxValue = 0;

        }

        /// <summary>
        /// Called once per poll from ReadAllData. Each enabled series with a non-negative source
        /// index advances by the poll interval and appends the current value of its source. The
        /// oldest point is then trimmed and the axis maximum raised if needed. At 500 ms the x step
        /// is 0.5 s. In a single readout the interval is 0, so points pile up at the same x.
        /// </summary>
        public void UpdateChart()
        {
            double dTimeIncrement = ((double)uiReadInterval / 1000);

            // Forces a full garbage collection on every chart update, which means once per poll
            // cycle.
            GC.Collect();

            if (saChartSeries[0].bSeriesEnabled == true && (saChartSeries[0].iSeriesSourceValIdx >= 0))
            {
                saChartSeries[0].uiChartTimeBase += dTimeIncrement;
                // The source index is cast to byte and used to index the 12-entry monitor table,
                // so a source above 11 throws.
                saChartSeries[0].series.Add(new KeyValuePair<double, double>((double)saChartSeries[0].uiChartTimeBase, saMonitorReadBackValues[(byte)saChartSeries[0].iSeriesSourceValIdx].dVal));

                if (saChartSeries[0].series.Count >= saChartSeries[0].uiSeriesLength)
                {
                    saChartSeries[0].series.RemoveAt(0);
                }
                // The maximum only rises. A reading of 23.4 against a maximum of 20 sets it to 24.
                if (saChartSeries[0].uiMaxValue < saMonitorReadBackValues[(byte)saChartSeries[0].iSeriesSourceValIdx].dVal)
                    saChartSeries[0].uiMaxValue = (ushort)((ushort)(saMonitorReadBackValues[(byte)saChartSeries[0].iSeriesSourceValIdx].dVal) + 1);
            }

            if (saChartSeries[1].bSeriesEnabled == true && (saChartSeries[1].iSeriesSourceValIdx >= 0))
            {
                saChartSeries[1].uiChartTimeBase += dTimeIncrement;
                saChartSeries[1].series.Add(new KeyValuePair<double, double>((double)saChartSeries[1].uiChartTimeBase, saMonitorReadBackValues[(byte)saChartSeries[1].iSeriesSourceValIdx].dVal));
                if (saChartSeries[1].series.Count > saChartSeries[1].uiSeriesLength)
                    saChartSeries[1].series.RemoveAt(0);
                if (saChartSeries[1].uiMaxValue < saMonitorReadBackValues[(byte)saChartSeries[1].iSeriesSourceValIdx].dVal)
                    saChartSeries[1].uiMaxValue = (ushort)((ushort)(saMonitorReadBackValues[(byte)saChartSeries[1].iSeriesSourceValIdx].dVal) + 1);
            }

            if (saChartSeries[2].bSeriesEnabled == true && (saChartSeries[2].iSeriesSourceValIdx >= 0))
            {
                saChartSeries[2].uiChartTimeBase += dTimeIncrement;
                saChartSeries[2].series.Add(new KeyValuePair<double, double>((double)saChartSeries[2].uiChartTimeBase, saMonitorReadBackValues[(byte)saChartSeries[2].iSeriesSourceValIdx].dVal));
                if (saChartSeries[2].series.Count > saChartSeries[2].uiSeriesLength)
                    saChartSeries[2].series.RemoveAt(0);
                if (saChartSeries[2].uiMaxValue < saMonitorReadBackValues[(byte)saChartSeries[2].iSeriesSourceValIdx].dVal)
                    saChartSeries[2].uiMaxValue = (ushort)((ushort)(saMonitorReadBackValues[(byte)saChartSeries[2].iSeriesSourceValIdx].dVal) + 1);
            }

        }

        /// <summary>
        /// uiChartIdx is 1-based, as in SetChartSeriesSource.
        /// </summary>
        public void SetSeriesLength(ushort uiChartIdx, ushort uiChartRange)
        {

            //uiChartRange in seconds

            if (uiReadInterval > 0)
            {
                // Converts a time range into a point count with 10% headroom. For 60 s at 500 ms
                // this is 60000 / 500 = 120, and 120 × 110 / 100 = 132 points. With a zero
                // interval the length is left unchanged.
                saChartSeries[uiChartIdx - 1].uiSeriesLength = (ushort)((uint)(uiChartRange * 1000) / uiReadInterval * 110 / 100);
            }


            ushort uiCount = (ushort)saChartSeries[uiChartIdx - 1].series.Count;
            // uiCount is read once and the difference is computed in int, so exactly (count −
            // length) of the oldest points are removed, and none when the series is already short
            // enough.
            for (int i = 0; i < uiCount - saChartSeries[uiChartIdx - 1].uiSeriesLength; i++)
                saChartSeries[uiChartIdx - 1].series.RemoveAt(0);
        }

        public void ReadCalibrationConsts()
        {

        }
        public void WriteCalibrationConst(ushort uiCalibrPointer, ushort uiData)
        {
            // Reading the same pointer right after the write makes the device's reply refresh the
            // value stored through UpdateCalibrationData.
            SerialCom_INV_08_12_24.TxMsg_WriteCalibrationData(bDevAddr, (byte)uiCalibrPointer, uiData);
            SerialCom_INV_08_12_24.TxMsg_ReadCalibrationData(bDevAddr, (byte)uiCalibrPointer, uiData);
        }
        public void WriteCalibrationConstDefault(ushort uiCalibrPointer, ushort uiData)
        {
            // Write only, without a readback; the stored constant is updated only by a later read.
            SerialCom_INV_08_12_24.TxMsg_WriteCalibrationData(bDevAddr, (byte)uiCalibrPointer, uiData);
        }
        public void WriteCalibrationConstToEeprom()
        {
            SerialCom_INV_08_12_24.TxMsg_WriteCalibrationData(bDevAddr, 255, 0);

        }


        /// <summary>
        /// Toggles rather than sets, so consecutive calls alternate between on and off and return
        /// the new state. In both directions the mode write is followed by a debug-status-word
        /// read; its reply refreshes DevReadBackData.uiaDebugStatusWords.
        /// </summary>
        public bool EnableCalibrationMode()
        {
            bCalibrationModeEnabled = !bCalibrationModeEnabled;
            if (bCalibrationModeEnabled)
            {
                SerialCom_INV_08_12_24.TxMsg_WriteCalibrationData(bDevAddr, 254, 0xAA55);
                SerialCom_INV_08_12_24.TxMsg_ReadChnannelVal(bDevAddr, (byte)SerialCom_INV_08_12_24.eChannelId.eReadDebugStatusWord, 0);
            }
            else if (!bCalibrationModeEnabled)
            {
                SerialCom_INV_08_12_24.TxMsg_WriteCalibrationData(bDevAddr, 254, 0);
                SerialCom_INV_08_12_24.TxMsg_ReadChnannelVal(bDevAddr, (byte)SerialCom_INV_08_12_24.eChannelId.eReadDebugStatusWord, 0);
            }
            return bCalibrationModeEnabled;
        }


        /// <summary>
        /// Clears only the local flag and sends nothing to the device, so the next
        /// EnableCalibrationMode call sends the enabling write.
        /// </summary>
        public bool DisableCalibrationMode()
        {
            bCalibrationModeEnabled = false;
            return bCalibrationModeEnabled;
        }





        public void ReadAllCalibrationData()
        {
            // One request per element of the bound array, sent back to back with no pause. Replies
            // are stored through UpdateCalibrationData, which keeps pointers 0 to 16 only.
            for (int i = 0; i < DevReadBackData.uiaCalibrationConstantsValues.Length; i++)
            {
                SerialCom_INV_08_12_24.TxMsg_ReadCalibrationData(bDevAddr, (byte)i, 0);
            }
        }

        private void tmrRead_Tick(object sender, EventArgs e)
        {
            // The timer's enabled state follows bReadEndless on every tick, which is how
            // ReadDeviceDataStop ends polling.
            tmrRead.IsEnabled = bReadEndless;
            if (bReadEndless == true)
                ReadAllData();
        }

        public void Read(ushort uiVoltage)
        {
            // uiRepeat starts at 1, and the pre-decrement in the while test reaches 0 after the
            // first pass, so the body runs exactly once.
            uint uiRepeat = 1;
            do
            {
                // Alternates between two settings: an input of 0x400 sends 200, and any other
                // input sends 0x400. The output-voltage message carries bStandByEn where
                // SetOutputVoltage passes true.
                if (uiVoltage == 0x400)
                    uiVoltage = 200;
                else
                    uiVoltage = 0x400;
                SerialCom_INV_08_12_24.TxMsg_SetOutputVoltage(bDevAddr, uiVoltage, bStandByEn, bClearErrorsAllConnectedPS, bEnable2ndCOM, true);
            } while (--uiRepeat > 0);
        }
    }
}
