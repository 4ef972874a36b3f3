/*
 * Keeps a static registry of devices in DevList, where index 0 is meant for the utility device and
 * other devices follow, each with an ID equal to its list position. LoadDeviceTypesList builds
 * AllDeviceTypesList from embedded resources filtered by License.DevListLicensed. The sDevName of
 * a chosen entry is later passed to AddDevice, which creates the matching device object, wires its
 * CallChangeAddress to InvokeUpperLevel and appends it. RemoveDevice renumbers the remaining
 * devices so ID and position stay in step. DevMng_SortRxedMessagesByAddress drains
 * SerialCom.RxMessageBuf into RC_Decade devices.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Windows.Threading;
using GARDEREX_Library;
using static GARDEREX_Library.Protocol;
using GardeRex_Devices;
using System.Drawing;
using System.Collections.ObjectModel;
using System.IO;
using JalraRen.TCP3500_1048G;
using JalraRen.TCP3500_1048S101G;
using JalraRen.TCP3500_1048S545G;
using JalraRen.TCP3500_1048S368G;
using JalraRen.TXP3500_1048G;
using JalraRen.TXP4000_1060G;
using JalraRen.TCP3500_H048G;
using JalraRen.TCP3500_H060G;
using JalraRen.TCP4000_H090;
using JalraRen.TCP3500_1024G;
using JalraRen.MELVIVEX;
using JalraRen.BPEU2510;
using JalraRen.TXP4000_1110G;
using JalraRen.LORBEBEX_01;
using JalraRen.LORVOVEL_01;
using JalraRen.PULSE_LOAD;
using JalraRen.INV_08_12_24;
using JalraRen.RC_Decade;
using JalraRen.TLP7000_H048;
using JalraRen.TLS_4_90;
using JalraRen.TCP3500_24S590;
using System.Reflection;
using WelviNix;
using System.Windows;
using ZennoTec;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.IO.Packaging;

namespace JalraRen
{
    internal static class DeviceManager
    {
        /// <summary>
        /// AddDevice uses this to hide the simple-view and chart buttons for the TLS-4-90 and
        /// TCP3500-24S590 types, so it must be set before either is added.
        /// </summary>
        public static winMainWindow mainWindow;

        /// <summary>
        /// Every device's CallChangeAddress ends here through InvokeUpperLevel, so it must be
        /// assigned before any device raises that call, or the call throws.
        /// </summary>
        public static CallBusDelegate CallBusDel;

        //some constants
        public const byte UTILITY_DEVICE_IDX = 0;
        /// <summary>
        /// Index of the first non-utility device. The type check starts here, and the enable and
        /// stop loops start at the same value.
        /// </summary>
        public const byte FIRST_DEVICE_IDX = 1;
        public const byte UTILITY_DEVICE = 1;


        public static  int iLicenceType = 0;

        private static byte _bDevCountMax;
        /// <summary>
        /// AddDevice compares DevList.Count against this cap. While it is left at 0, no device can
        /// be added.
        /// </summary>
        public static byte bDevCountMax
        {
            get { return _bDevCountMax; }
            set { _bDevCountMax = value; }
        }

        //Collection of Available device types to add
        public static ObservableCollection<DeviceType> AllDeviceTypesList = new ObservableCollection<DeviceType>();

        private static byte _bOnScreenDevIndex = 0;

        public static byte bOnScreenDevIndex
        {
            get { return _bOnScreenDevIndex; }
            set { _bOnScreenDevIndex = value; }
        }
        //Main device list  contains base device clas ONLY 
        public static List<Device_Template> DevList = new List<Device_Template>();

        /// <summary>
        /// A single chart manager is handed to the utility, TCP3500-1048G and RC_CASCADE devices,
        /// so those devices share one instance.
        /// </summary>
        private static ChartManager utilityChartManager = new ChartManager();

        public static ChartManager UtilityChartManager
        {
            get { return utilityChartManager; }
            set { utilityChartManager = value; }
        }

        /// <summary>
        /// Each RC_Decade device in DevList takes one message off the queue per call, and other
        /// device types take none. Example: with DevList [Utility, RC_Decade at address 5] and
        /// three messages queued, one call removes only the first. If that message's sender address
        /// is 7 and neither broadcast nor search is enabled, it is dropped rather than requeued.
        /// </summary>
        public static void DevMng_SortRxedMessagesByAddress()
        {
            byte sender = 0;
            byte[] buffer = null;
            RxMessage result = null;

            // An empty queue skips the loop entirely. The TryDequeue below still guards against
            // the queue running dry partway through.
            if (SerialCom.RxMessageBuf.Count() != 0)
            {

                for (int i = 0; i < DevList.Count; i++)
                {
                    if (DevList[i] is Device_RC_Decade)
                    {
                        result = new GardeRex_Devices.RC_Decade.Protocol_RC_Decade.RxMessage_RC_Decade();
                        // TryDequeue replaces result with the dequeued message. When the queue is
                        // empty, break ends the whole pass, so later devices get nothing on this
                        // call.
                        if (!SerialCom.RxMessageBuf.TryDequeue(out result))
                            break;
                        buffer = result.baRxMessageData;
                        // Passed as the second argument to AddRxedEvent, with the same value for
                        // every message.
                        sender = 1;
                        // The message is delivered regardless of its sender address.
                        if ((DevList[i] as Device_RC_Decade).bBroadCastEnabled || (DevList[i] as Device_RC_Decade).bSearchEnabled)//in case Search or broadcast is enabled go for inproper checksum))
                        {
                            DevList[i].AddRxedEvent(result.bSenderAddress, sender, buffer);
                        }
                        else if (result.bSenderAddress == DevList[i].bDevAddr)//Go for proper checksum assigned to the device
                        {
                            // Without broadcast or search, a message is delivered only when its
                            // sender address equals this device's bDevAddr.
                            DevList[i].AddRxedEvent(result.bSenderAddress, sender, buffer);
                        }

                        continue;
                    }
                }
            }
        }

        /// <summary>
        /// Builds the list of addable device types from every embedded resource name containing
        /// "dev_", keeping only names that match an entry in License.DevListLicensed.
        /// </summary>
        public static void LoadDeviceTypesList()
        {
            string[] names = new string[0];
            // Every manifest resource name of the executing assembly is scanned, not only image
            // resources.
            string[] resources = Assembly.GetExecutingAssembly().GetManifestResourceNames();
            // Sorting with the invariant culture gives the list a fixed alphabetical order
            // regardless of the machine's locale.
            Array.Sort(resources, StringComparer.InvariantCulture);
            AllDeviceTypesList.Clear();
            for (int i = 0; i < resources.Length; i++)
            {
                if (resources[i].Contains("dev_"))
                {
                    Array.Resize(ref names, names.Length + 1);
                    names[names.Length - 1] = resources[i];
                    // Assumes the resource name has at least four dot-separated segments, with the
                    // fourth holding the device name. Fewer segments throw
                    // IndexOutOfRangeException.
                    string[] parts = names[names.Length - 1].Split(new char[] { '.' });
                    // Example: a fourth segment "dev_TCP3500-1048G" gives clearName
                    // "TCP3500-1048G", the name AddDevice later switches on. It also gives
                    // fileName "dev_tcp3500_1048g", the key used for licensing and for
                    // AddDeviceToList.
                    string clearName = parts[3].Remove(0, 4).ToUpper();
                    string fileName = parts[3].Replace('-', '_').ToLower();
                    foreach (var item in License.DevListLicensed)
                    {
                        // License entries are lower-cased and prefixed with "dev_" but get no dash
                        // replacement, so an entry must already use underscores, such as
                        // "tcp3500_1048g". The break keeps a repeated licence entry from adding
                        // the type twice.
                        if (fileName.Equals("dev_" + item.ToLower()))//"xxinvyy_230_8g_quick"
                        {
                            AddDeviceToList(clearName, fileName);
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Maps a fileName to its bitmap resource and adds the type with that image converted by
        /// ReturnImage. A fileName with no matching case is skipped without error.
        /// </summary>
        private static void AddDeviceToList(string clearName, string fileName)
        {
            switch (fileName)
            {
                case "dev_bpeu2509":
                    AllDeviceTypesList.Add(new DeviceType(clearName, DeviceManager.ReturnImage(Properties.Resources.dev_bpeu2509)));
                    break;
                case "dev_xxinvyy_230_8g_quick":
                    AllDeviceTypesList.Add(new DeviceType(clearName, DeviceManager.ReturnImage(Properties.Resources.dev_xxINVyy_230_8G_Quick)));
                    break;
                case "dev_lorbebex_01":
                    AllDeviceTypesList.Add(new DeviceType(clearName, DeviceManager.ReturnImage(Properties.Resources.dev_lorbebex_01)));
                    break;
                case "dev_tcp3500_1024g":
                    AllDeviceTypesList.Add(new DeviceType(clearName, DeviceManager.ReturnImage(Properties.Resources.dev_tcp3500_1024g)));
                    break;
                case "dev_tcp3500_1048g":
                    AllDeviceTypesList.Add(new DeviceType(clearName, DeviceManager.ReturnImage(Properties.Resources.dev_tcp3500_1048g)));
                    break;
                case "dev_tcp3500_1048s101g":
                    AllDeviceTypesList.Add(new DeviceType(clearName, DeviceManager.ReturnImage(Properties.Resources.dev_tcp3500_1048s101g)));
                    break;
                case "dev_tcp3500_1048s545g":
                    AllDeviceTypesList.Add(new DeviceType(clearName, DeviceManager.ReturnImage(Properties.Resources.dev_tcp3500_1048s545g)));
                    break;
                case "dev_tcp3500_1048s368g":
                    AllDeviceTypesList.Add(new DeviceType(clearName, DeviceManager.ReturnImage(Properties.Resources.dev_tcp3500_1048s368g)));
                    break;
                case "dev_tcp3500_h048g":
                    AllDeviceTypesList.Add(new DeviceType(clearName, DeviceManager.ReturnImage(Properties.Resources.dev_tcp3500_h048g)));
                    break;
                case "dev_tcp3500_h060g":
                    AllDeviceTypesList.Add(new DeviceType(clearName, DeviceManager.ReturnImage(Properties.Resources.dev_tcp3500_h060g)));
                    break;
                case "dev_tcp4000_h090":
                    AllDeviceTypesList.Add(new DeviceType(clearName, DeviceManager.ReturnImage(Properties.Resources.dev_tcp4000_h090)));
                    break;
                case "dev_txp3500_1048g":
                    AllDeviceTypesList.Add(new DeviceType(clearName, DeviceManager.ReturnImage(Properties.Resources.dev_txp3500_1048g)));
                    break;
                case "dev_txp4000_1060g":
                    AllDeviceTypesList.Add(new DeviceType(clearName, DeviceManager.ReturnImage(Properties.Resources.dev_txp4000_1060g)));
                    break;
                case "dev_txp4000_1060s398":
                    AllDeviceTypesList.Add(new DeviceType(clearName, DeviceManager.ReturnImage(Properties.Resources.dev_txp4000_1060s398)));
                    break;
                case "dev_txp4000_1110g":
                    AllDeviceTypesList.Add(new DeviceType(clearName, DeviceManager.ReturnImage(Properties.Resources.dev_txp4000_1110g)));
                    break;
                case "tcp3500_1048g":
                    AllDeviceTypesList.Add(new DeviceType(clearName, DeviceManager.ReturnImage(Properties.Resources.TCP3500_1048G)));
                    break;
                case "dev_lorvovel_01":
                    AllDeviceTypesList.Add(new DeviceType(clearName, DeviceManager.ReturnImage(Properties.Resources.dev_lorvovel_01)));
                    break;
                case "dev_pulse_load":
                    AllDeviceTypesList.Add(new DeviceType(clearName, DeviceManager.ReturnImage(Properties.Resources.dev_PULSE_LOAD)));
                    break;
                case "dev_lbc":
                    AllDeviceTypesList.Add(new DeviceType(clearName, DeviceManager.ReturnImage(Properties.Resources.dev_LBC)));
                    break;
                case "dev_rc_cascade":
                    AllDeviceTypesList.Add(new DeviceType(clearName, DeviceManager.ReturnImage(Properties.Resources.dev_RC_Cascade)));
                    break;
                case "dev_tlp7000_h048":
                    AllDeviceTypesList.Add(new DeviceType(clearName, DeviceManager.ReturnImage(Properties.Resources.dev_tlp7000_h048)));
                    break;
                case "dev_tls_4_90":
                    AllDeviceTypesList.Add(new DeviceType(clearName, DeviceManager.ReturnImage(Properties.Resources.dev_TLS_4_90)));
                    break;
                case "dev_tcp3500_24s590":
                    AllDeviceTypesList.Add(new DeviceType(clearName, DeviceManager.ReturnImage(Properties.Resources.dev_tcp3500_24s590)));
                    break;
            }


        }


        /// <summary>
        /// Forwards a device's address-change call to CallBusDel with the arguments unchanged.
        /// </summary>
        public static void InvokeUpperLevel(int address, int idx)
        {
            CallBusDel.Invoke(address, idx);
        }


        //Device  Managers basic addtions and removals
        public static bool AddDevice(DeviceType devType, byte bDevAddress, out byte bIdx)
        {
            // Creates the device named by devType.sDevName, matched upper-cased, at the end of
            // DevList. bIdx is the current Count, so after Add, DevList[bIdx] is the new device
            // and its ID and Uid "PS"+bIdx match its position. With two entries already present,
            // the new device gets index 2 and Uid "PS2".
            Device_Template dev = null;
            // The cap counts every entry, including the utility device. A full list returns false
            // with bIdx set to 0.
            if (DevList.Count < bDevCountMax)
            {
                bIdx = (byte)DevList.Count;//no of index == lenght of collection;

                switch (devType.sDevName.ToUpper())
                {
                    case "TCP3500-1048G":
                        dev = new TCP3500_1048G.Device_TCP3500_1048G(devType.sDevName, bIdx, bDevAddress);
                        // Only this type, UTILITY and RC_CASCADE receive the shared
                        // utilityChartManager here.
                        dev.DeviceChartManager = utilityChartManager;
                        dev.CallChangeAddress = new CallBusDelegate(InvokeUpperLevel);
                        dev.ID = bIdx;
                        DevList.Add(dev);
                        DevList[bIdx].ucDevice.Uid = "PS" + bIdx;
                        break;
                    case "TCP3500-1048S101G":
                        dev = new TCP3500_1048S101G.Device_TCP3500_1048S101G(devType.sDevName, bIdx, bDevAddress);
                        dev.CallChangeAddress = new CallBusDelegate(InvokeUpperLevel);
                        dev.ID = bIdx;
                        DevList.Add(dev);
                        DevList[bIdx].ucDevice.Uid = "PS" + bIdx;
                        break;
                    case "TCP3500-1048S545G":
                        dev = new TCP3500_1048S545G.Device_TCP3500_1048S545G(devType.sDevName, bIdx, bDevAddress);
                        dev.CallChangeAddress = new CallBusDelegate(InvokeUpperLevel);
                        dev.ID = bIdx;
                        DevList.Add(dev);
                        DevList[bIdx].ucDevice.Uid = "PS" + bIdx;
                        break;
                    case "TCP3500-1048S368G":
                        dev = new TCP3500_1048S368G.Device_TCP3500_1048S368G(devType.sDevName, bIdx, bDevAddress);
                        dev.CallChangeAddress = new CallBusDelegate(InvokeUpperLevel);
                        dev.ID = bIdx;
                        DevList.Add(dev);
                        DevList[bIdx].ucDevice.Uid = "PS" + bIdx;
                        break;
                    case "TXP3500-1048G":
                        dev = new TXP3500_1048G.Device_TXP3500_1048G(devType.sDevName, bIdx, bDevAddress);
                        dev.CallChangeAddress = new CallBusDelegate(InvokeUpperLevel);
                        dev.ID = bIdx;
                        DevList.Add(dev);
                        DevList[bIdx].ucDevice.Uid = "PS" + bIdx;
                        break;
                    case "TXP4000-1060G":
                        dev = new TXP4000_1060G.Device_TXP4000_1060G(devType.sDevName, bIdx, bDevAddress);
                        dev.CallChangeAddress = new CallBusDelegate(InvokeUpperLevel);
                        dev.ID = bIdx;
                        DevList.Add(dev);
                        DevList[bIdx].ucDevice.Uid = "PS" + bIdx;
                        break;
                    case "TCP3500-H048G":
                        dev = new TCP3500_H048G.Device_TCP3500_H048G(devType.sDevName, bIdx, bDevAddress);
                        dev.CallChangeAddress = new CallBusDelegate(InvokeUpperLevel);
                        dev.ID = bIdx;
                        DevList.Add(dev);
                        DevList[bIdx].ucDevice.Uid = "PS" + bIdx;
                        break;
                    case "TCP3500-H060G":
                        dev = new TCP3500_H060G.Device_TCP3500_H060G(devType.sDevName, bIdx, bDevAddress);
                        // Here the device is added before its delegate and ID are set. Since the
                        // list holds the same object, the result matches the other cases.
                        DevList.Add(dev);
                        dev.CallChangeAddress = new CallBusDelegate(InvokeUpperLevel);
                        dev.ID = bIdx;
                        DevList[bIdx].ucDevice.Uid = "PS" + bIdx;
                        break;
                    case "TCP4000-H090":
                        dev = new TCP4000_H090.Device_TCP4000_H090(devType.sDevName, bIdx, bDevAddress);
                        DevList.Add(dev);
                        dev.CallChangeAddress = new CallBusDelegate(InvokeUpperLevel);
                        dev.ID = bIdx;
                        DevList[bIdx].ucDevice.Uid = "PS" + bIdx;
                        break;
                    case "TCP3500-1024G":
                        dev = new TCP3500_1024G.Device_TCP3500_1024G(devType.sDevName, bIdx, bDevAddress);
                        dev.CallChangeAddress = new CallBusDelegate(InvokeUpperLevel);
                        dev.ID = bIdx;
                        DevList.Add(dev);
                        DevList[bIdx].ucDevice.Uid = "PS" + bIdx;
                        break;
                    case "BPEU2509":
                        dev = new MELVIVEX.Device_BPEU2509(devType.sDevName, bIdx, bDevAddress);
                        dev.CallChangeAddress = new CallBusDelegate(InvokeUpperLevel);
                        dev.ID = bIdx;
                        DevList.Add(dev);
                        DevList[bIdx].ucDevice.Uid = "PS" + bIdx;
                        break;
                    case "BPEU2510":
                        dev = new BPEU2510.Device_BPEU2510(devType.sDevName, bIdx, bDevAddress);
                        dev.CallChangeAddress = new CallBusDelegate(InvokeUpperLevel);
                        dev.ID = bIdx;
                        DevList.Add(dev);
                        DevList[bIdx].ucDevice.Uid = "PS" + bIdx;
                        break;
                    case "XXINVYY_230_8G_QUICK":
                        dev = new INV_08_12_24.Device_INV_08_12_24(devType.sDevName, bIdx, bDevAddress);
                        dev.CallChangeAddress = new CallBusDelegate(InvokeUpperLevel);
                        dev.ID = bIdx;
                        DevList.Add(dev);
                        DevList[bIdx].ucDevice.Uid = "PS" + bIdx;
                        break;
                    case "TXP4000-1110G":
                        dev = new TXP4000_1110G.Device_TXP4000_1110G(devType.sDevName, bIdx, bDevAddress);
                        dev.CallChangeAddress = new CallBusDelegate(InvokeUpperLevel);
                        dev.ID = bIdx;
                        DevList.Add(dev);
                        DevList[bIdx].ucDevice.Uid = "PS" + bIdx;
                        break;
                    case "LORBEBEX-01":
                        dev = new LORBEBEX_01.Device_LORBEBEX_01(devType.sDevName, bIdx, bDevAddress);
                        DevList.Add(dev);
                        dev.CallChangeAddress = new CallBusDelegate(InvokeUpperLevel);
                        dev.ID = bIdx;
                        DevList[bIdx].ucDevice.Uid = "PS" + bIdx;
                        break;
                    case "LORVOVEL-01":
                        dev = new LORVOVEL_01.Device_LORVOVEL_01(devType.sDevName, bIdx, bDevAddress);
                        DevList.Add(dev);
                        dev.CallChangeAddress = new CallBusDelegate(InvokeUpperLevel);
                        dev.ID = bIdx;
                        DevList[bIdx].ucDevice.Uid = "PS" + bIdx;
                        break;
                    case "UTILITY":
                        // The utility device is built without an index or address and gets the
                        // fixed Uid "Utility" instead of a "PS" number.
                        dev = new Utility(devType.sDevName);
                        dev.DeviceChartManager = utilityChartManager;
                        dev.CallChangeAddress = new CallBusDelegate(InvokeUpperLevel);
                        dev.ID = bIdx;
                        DevList.Add(dev);
                        DevList[bIdx].ucDevice.Uid = "Utility";
                        // Subscribing to both SerialCom events lets the utility device receive
                        // parsed incoming messages as well as every sent message.
                        SerialCom.CanBeParsedByAddres +=
                            new EventHandler<RxMessage>((DevList[bIdx] as Utility).SerialCom_AddToRxed);
                        SerialCom.LastMessageSentEvt +=
                            new EventHandler<TxMessage>((DevList[bIdx] as Utility).SerialCom_AddToTxed);
                        break;
                    case "TESTDEV":
                        dev = new TestDev.Device_TestDev(devType.sDevName, bIdx, bDevAddress);
                        dev.CallChangeAddress = new CallBusDelegate(InvokeUpperLevel);
                        dev.ID = bIdx;
                        DevList.Add(dev);
                        DevList[bIdx].ucDevice.Uid = "PS" + bIdx;
                        break;
                    case "PULSE_LOAD":
                        dev = new PULSE_LOAD.Device_PULSE_LOAD(devType.sDevName, bIdx, bDevAddress);
                        dev.CallChangeAddress = new CallBusDelegate(InvokeUpperLevel);
                        dev.ID = bIdx;
                        DevList.Add(dev);
                        DevList[bIdx].ucDevice.Uid = "PS" + bIdx;
                        break;
                    case "LBC":
                        dev = new LBC.Device_LBC(devType.sDevName, bIdx, bDevAddress);
                        dev.CallChangeAddress = new CallBusDelegate(InvokeUpperLevel);
                        dev.ID = bIdx;
                        DevList.Add(dev);
                        DevList[bIdx].ucDevice.Uid = "PS" + bIdx;
                        break;
                    case "RC_CASCADE":
                        dev = new RC_Decade.Device_RC_Decade(devType.sDevName, bIdx, bDevAddress);
                        dev.DeviceChartManager = utilityChartManager;
                        dev.CallChangeAddress = new CallBusDelegate(InvokeUpperLevel);
                        dev.ID = bIdx;
                        DevList.Add(dev);
                        DevList[bIdx].ucDevice.Uid = "PS" + bIdx;
                        break;
                    case "TXP4000-1060S398":
                        // Uses the TXP4000-1060G class; only the name passed in distinguishes this
                        // type.
                        dev = new TXP4000_1060G.Device_TXP4000_1060G(devType.sDevName, bIdx, bDevAddress);
                        DevList.Add(dev);
                        dev.CallChangeAddress = new CallBusDelegate(InvokeUpperLevel);
                        dev.ID = bIdx;
                        DevList[bIdx].ucDevice.Uid = "PS" + bIdx;
                        break;
                    case "TLP7000-H048":
                        dev = new TLP7000_H048.Device_TLP7000_H048(devType.sDevName, bIdx, bDevAddress);
                        DevList.Add(dev);
                        dev.CallChangeAddress = new CallBusDelegate(InvokeUpperLevel);
                        dev.ID = bIdx;
                        DevList[bIdx].ucDevice.Uid = "PS" + bIdx;
                        break;
                    case "TLS-4-90":
                        dev = new TLS_4_90.Device_TLS_4_90(devType.sDevName, bIdx, bDevAddress);
                        DevList.Add(dev);
                        dev.CallChangeAddress = new CallBusDelegate(InvokeUpperLevel);
                        dev.ID = bIdx;
                        DevList[bIdx].ucDevice.Uid = "PS" + bIdx;
                        // These two types hide the simple-view and chart buttons on mainWindow,
                        // which must already be assigned.
                        mainWindow.rbtnSimpleView.Visibility = Visibility.Hidden;
                        mainWindow.btnCharts.Visibility = Visibility.Hidden;
                        break;
                    case "TCP3500-24S590":
                        dev = new TCP3500_24S590.Device_TCP3500_24S590(devType.sDevName, bIdx, bDevAddress);
                        DevList.Add(dev);
                        dev.CallChangeAddress = new CallBusDelegate(InvokeUpperLevel);
                        dev.ID = bIdx;
                        DevList[bIdx].ucDevice.Uid = "PS" + bIdx;
                        mainWindow.rbtnSimpleView.Visibility = Visibility.Hidden;
                        mainWindow.btnCharts.Visibility = Visibility.Hidden;
                        break;



                    // An unknown name adds nothing, yet the method still returns true, with bIdx
                    // set to the current count.
                    default:
                        break;
                }
                return true;
            }
            else
            {
                bIdx = 0;
                return false;
            }
        }

        /// <summary>
        /// Closes the device before removing it, then renumbers every later entry so ID and Uid
        /// keep matching list position. Example: removing index 1 from four entries moves the
        /// former indices 2 and 3 to 1 and 2, with Uids "PS1" and "PS2".
        /// </summary>
        public static bool RemoveDevice(byte bIdx)
        {
            if (bIdx < DevList.Count)
            {
                DevList[bIdx].Close();
                DevList.RemoveAt(bIdx);
                // Entries before bIdx keep their numbers, so the loop starts at the removed index.
                for (int i = bIdx; i < DevList.Count; i++)
                {
                    DevList[i].ID = i;
                    DevList[i].ucDevice.Uid = "PS" + i;
                }
                return true;
            }
            else
            {
                bIdx = 0;
                return false;
            }
        }
        /// <summary>
        /// Unlike the enable and stop loops, this loop includes index 0. It always returns true.
        /// </summary>
        public static bool CloseAllDevices()
        {
            for (int i = 0; i < DevList.Count; i++)
            {
                DevList[i].Close();
            }
            return true;
        }



        //actions on all the devices
        public static bool CheckSameTypeOfAllDevices()
        {
            // Returns true when every device after index 0 shares the sDevName of the device at
            // index 1. With fewer than three entries there is nothing to compare, so it returns
            // true. Example: [Utility, TCP3500-1048G, TCP3500-1048G, TXP3500-1048G] returns false
            // at index 3.
            if (DevList.Count > 2)
            {
                string firstType = DevList[UTILITY_DEVICE_IDX + 1].sDevName;
                for (int i = UTILITY_DEVICE_IDX + 2; i < DevList.Count; i++)
                {
                    if (firstType != DevList[i].sDevName)
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Starts at 1 to skip the utility device at index 0. Always returns true.
        /// </summary>
        public static bool EnableCommunicationAllDevices()
        {
            for (int i = 1; i < DevList.Count; i++)
            {
                DevList[i].EnableCommunication();
            }
            return true;
        }

        /// <summary>
        /// Covers the same range as the enable loop. Always returns true.
        /// </summary>
        public static bool StopCommunicationAllDevices()
        {
            for (int i = 1; i < DevList.Count; i++)
            {
                DevList[i].StopCommunication();
            }
            return true;
        }

        /// <summary>
        /// Converts a System.Drawing bitmap into a WPF BitmapImage by writing it as BMP into a
        /// memory stream.
        /// </summary>
        public static BitmapImage ReturnImage(Bitmap bitmap)
        {
            MemoryStream ms = new MemoryStream();
            bitmap.Save(ms, System.Drawing.Imaging.ImageFormat.Bmp);
            // Rewinds the stream after saving so BitmapImage reads from the first byte rather than
            // from the end.
            ms.Position = 0;
            BitmapImage bi = new BitmapImage();
            bi.BeginInit();
            bi.StreamSource = ms;
            bi.EndInit();
            return bi;
        }

        /// <summary>
        /// Loads an image file into a BitmapImage. If the file does not exist, nothing is loaded
        /// and an uninitialised BitmapImage is returned. If loading throws, a relative default
        /// image is tried instead, and null is returned only when that also throws.
        /// </summary>
        public static BitmapImage GetImage(string sUrl)
        {
            System.Windows.Controls.Image x = new System.Windows.Controls.Image();
            x.Height = 120;
            x.Width = 120;

            BitmapImage src = new BitmapImage();
            try
            {
                if (File.Exists(sUrl))
                {
                    src.BeginInit();
                    // UriKind.Absolute makes an existing but relative sUrl throw here, which leads
                    // to the fallback below.
                    src.UriSource = new Uri(sUrl, UriKind.Absolute);
                    src.EndInit();
                    x.Source = src;
                }
            }
            catch
            {
                try
                {
                    src.BeginInit();
                    src.UriSource = new Uri("../Images/Device_default.jpg", UriKind.RelativeOrAbsolute);
                    src.EndInit();
                    x.Source = src;
                }
                catch
                {
                    return null;
                }

            }
            x.Stretch = System.Windows.Media.Stretch.Uniform;
            return src;
        }
    }
}
