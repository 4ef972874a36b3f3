using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.DataVisualization.Charting;
using System.Windows.Data;
using System.Threading;
using System.IO;
using GardeRex_Devices.RC_Decade;
using System.Windows.Shapes;
using JalraRen.RC_Decade;
using Microsoft.Win32;
using System.Windows.Media.Imaging;


namespace JalraRen.RC_Decade
{
    public partial class ucDevice_RC_Decade : UserControl
    {
        public  string[] sAxisXRangeInMinutes = {"1", "10", "30", "60"};

        /// <summary>
        /// Button device status bits
        /// </summary>
        private struct StatusBit
        {
            /// <summary>
            /// The rectangle fill follows one bit of the bound source. The bit index is passed to
            /// the converter as a string, and _bLogicInverted selects the inverted converter.
            /// </summary>
            public Rectangle recBit;
            public Label lBit;
            public Binding bind;
            public StatusBit(   Rectangle _recBit,
                                Label _lBit,
                                string _sLabel,
                                bool _bLogicInverted,
                                string _sBindingSource,
                                Byte _bBitIdx)
            {
                recBit = _recBit;
                lBit = _lBit;
                lBit.Content = _sLabel;
                bind = new Binding();
                if (!_bLogicInverted)
                {
                    bind.Converter = new StatusToColor();
                }
                else
                {
                    bind.Converter = new StatusToColorInverted();
                }
                bind.Path = new PropertyPath(_sBindingSource);
                bind.ConverterParameter = _bBitIdx.ToString();
                bind.Mode = BindingMode.OneWay;
                bind.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
                _recBit.SetBinding(Rectangle.FillProperty, bind);
            }
        };

        private struct ReadBackValue
        {
            /// <summary>
            /// The TextBox shows the bound value OneWay, so user edits never reach the source.
            /// </summary>
            public TextBox tbVal;
            public Label lVal;
            public string sValueName;
            public Binding bind;
            public string sLabel;
            public ReadBackValue(   TextBox _tbVal,
                                    Label _lVal,
                                    string _sLabel,
                                    string _sBindingSource,
                                    string _sValueName)
            {
                tbVal = _tbVal;
                lVal = _lVal;
                lVal.Content = _sLabel;
                sLabel = _sLabel;
                sValueName = _sValueName;
                bind = new Binding();
                bind.Path = new PropertyPath(_sBindingSource );
                bind.Mode = BindingMode.OneWay;
                bind.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
                _tbVal.SetBinding(TextBox.TextProperty, bind);
            }
        };

        // status structure declarations
        private StatusBit[] saDebugStatusBits;
        private StatusBit[] saStatusBits;
        private StatusBit[] saErrorBits;
        private StatusBit[] saWarningBits;
        private StatusBit[] saOutputBits;
        private ReadBackValue[] saReadBackValues;
        private StatusBit[] saCalibrationStatusBits;

        public CalibrationVal[] saCalibrationVals;
        public struct CalibrationVal
        {
            public TextBox tbValue;
            public TextBox tbDefaultValue;
            public Label lValue;
            public UInt16 uiDefaultValue;
            /// <summary>
            /// The default value is written to tbDefaultValue on construction. tbValue is left
            /// untouched.
            /// </summary>
            public CalibrationVal(  TextBox _tbDefaultValue,
                                    UInt16 _uiDefaultValue,
                                    TextBox _tbValue,
                                    Label _lValue,
                                    string _sLabel)
            {
                tbValue = _tbValue;
                tbDefaultValue = _tbDefaultValue;
                lValue = _lValue;
                lValue.Content = _sLabel;
                uiDefaultValue = _uiDefaultValue;
                tbDefaultValue.Text = uiDefaultValue.ToString();
            }
        };

        public Device_RC_Decade device;
        public UInt16 uiChart1AxisXRange;
        public UInt16 uiChart2AxisXRange;
        public UInt16 uiChart3AxisXRange;

        /// <summary>
        /// ucDevice_RC_Decade constructor
        /// </summary>
        public ucDevice_RC_Decade()
        {
            InitializeComponent();
        }

        /// <summary>
        /// ucDevice_RC_Decade contructor
        /// </summary>
        public ucDevice_RC_Decade(Device_RC_Decade devTCP,
                            string sDevName,
                            byte bDevId,
                            byte bDevAddress)
        {
            InitializeComponent();
            device = devTCP;

            // device must be assigned before this line, because setting Text raises
            // tbtabInfoAddr_TextChanged, which calls into device.
            tbtabInfoAddr.Text = device.bDevAddr.ToString();

            // set user control tab
            tcDeviceControlTabs.SelectedIndex = 0;

            bool IsLicenced = License.isMasterLicense;
        }

        public void Initialize()
        {
            // Tab bindings such as AutoNext_Text on the Autostart button resolve against
            // DevReadBackData.
            tcDeviceControlTabs.DataContext = device.DevReadBackData;
           
            // disable tab visibility
            tabiInfo.Visibility = Visibility.Hidden;
            tabiMonitor.Visibility = Visibility.Hidden;
            tabiDebug.Visibility = Visibility.Hidden;
            tabiEEPROM.Visibility = Visibility.Hidden;
            tabiCalibration.Visibility = Visibility.Hidden;
            tabiUpload.Visibility = Visibility.Hidden;

            // remove tab control background
            tcDeviceControlTabs.Background = null;

            // activate all tabs to assign the databindings
            tcDeviceControlTabs.SelectedIndex = 0;
            tcDeviceControlTabs.SelectedIndex = 1;
            tcDeviceControlTabs.SelectedIndex = 2;
            tcDeviceControlTabs.SelectedIndex = 3;
            tcDeviceControlTabs.SelectedIndex = 4;
            tcDeviceControlTabs.SelectedIndex = 5;
            tcDeviceControlTabs.SelectedIndex = 0;

            tbTabInfoDeviceInformation.Text = device.GetDeviceInfo();
        }

        /// <summary>
        /// handles device address change
        /// </summary>
        private void tbtabInfoAddr_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                // Convert.ToByte accepts only "0" to "255". Empty, partial or out-of-range text
                // throws and is ignored, which leaves the address unchanged while typing.
                device.SetAddressForGUI(Convert.ToByte(tbtabInfoAddr.Text));
            }
            catch { }
        }

        /// <summary>
        /// WPF can raise Loaded more than once, for example after the control is reattached, and
        /// each time Initialize and InitializeCharts run again.
        /// </summary>
        private void ucDeviceControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Initialize the tabs of the user control
            Initialize();

            // default device image
            BitmapImage bi = Device_Template.ReturnImage(JalraRen.Properties.Resources.Device_default);
            imgTabInfoDeviceImage.Source = bi;

            // init all device charts
            device.InitializeCharts();
        }

        /// <summary>
        /// Button click triggers next device relay state
        /// </summary>
        private void btnMonitor_SetResistance_Click(object sender, RoutedEventArgs e)
        {
            device.SendRelaysSetClickEVT();
        }

        /// <summary>
        /// Load and validate csv file with measurement parameter
        /// Load into device sequencer
        /// Button handler
        /// </summary>
        private void btnLoadSetList_Click(object sender, RoutedEventArgs e)
        {

            // Create objects for load da data
            OpenFileDialog saveLoadFile = new OpenFileDialog();

            // Set the dialog settings
            saveLoadFile.Filter = "csv files (*.csv)|*.csv|All files (*.*)|*.*";
            saveLoadFile.Multiselect = false;

            // Show file open dialog / select the file to load
            saveLoadFile.ShowDialog();

            // Check whether user select the file
            // then call the method to initialize the table
            // if it succeeds enable the sequencer buttons
            if (saveLoadFile.FileName != string.Empty && saveLoadFile.FileName != null)
            {
                // Sequencer buttons are enabled only after a successful load. A later failed load
                // does not disable them again.
                if (device.TableInitialize(saveLoadFile.FileName))
                {
                    // Enable the button for the sequencer
                    btnTabDebug_Autostart.IsEnabled = true;
                    btnTabDebug_Next.IsEnabled = true;
                    btnTabDebug_Back.IsEnabled = true;
                }
            }
            // Otherwise, when focus isn't in the DataGrid
            // Shortcut for the table row selection doesn't work
            SequenceTable.Focus();
        }

        /// <summary>
        /// Button handler for automatic sequencer
        /// Start/pause sequencer
        /// </summary>
        private void btnTabDebug_Autostart_Click(object sender, RoutedEventArgs e)
        {
            device.Debug_StartSequencer();
        }

        /// <summary>
        /// Select a USER CONTROL tabitem
        /// </summary>
        /// <param name="bIdx">tab index</param>
        public void SelectTab(Byte bIdx)
        {
            tcDeviceControlTabs.SelectedIndex = bIdx;
            // The index is set again at Render priority, so the selection is reapplied after
            // layout work that is already queued.
            System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                // delayed update
                tcDeviceControlTabs.SelectedIndex = bIdx;
            }), System.Windows.Threading.DispatcherPriority.Render);
        }

        public Byte GetSelectedTab()
        {
            // When nothing is selected, SelectedIndex is -1, and the unchecked cast turns it into
            // 255.
            return (Byte)tcDeviceControlTabs.SelectedIndex;
        }

        public void DoEvents()
        {
            // Invoking an empty delegate at Background priority blocks until the dispatcher has
            // handled all queued work of higher priority, such as rendering and input.
            Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background,
            new ThreadStart(delegate { }));
        }

        private void tcDeviceControlTabs_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        private void DataGrid_GotFocus(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Button handler for device sequencer
        /// manual mode: start next measurement
        /// auto mode:   stop auto mode / start measurement
        /// </summary>
        private void btnTabDebug_Next_Click(object sender, RoutedEventArgs e)
        {
            // Auto mode
            if (device.DevReadBackData.AutoNext == true)
            {
                // Trigger auto thread to move to next step
                // Stops current wait timer 
                device.SequencerWaitHandle.Set();
                return;              
            }
            // Manual mode
            device.SelectAndSend(gonext: true);
        }

        /// <summary>
        /// Button handler for device sequencer
        /// manual mode: start previous measurement
        /// auto mode:   stop auto mode / start previous measurement
        /// </summary>
        private void btnTabDebug_Back_Click(object sender, RoutedEventArgs e)
        {
            // Auto mode
            if (device.DevReadBackData.AutoNext == true)
            {
                // Stop auto thread
                device.DevReadBackData.AutoNext = false;
                device.SequencerWaitHandle.Set();
                device.DevReadBackData.AutoNext_Text = "Start";
            }
            // Steps back in both modes. In auto mode this happens after auto mode has been
            // stopped.
            device.SelectAndSend(gonext: false);
        }
        private void button_Click(object sender, RoutedEventArgs e)
        {
            device.addTestPoint();

        }
        private void button1_Click(object sender, RoutedEventArgs e)
        {
            device.btnSeparate();

        }
        private void button2_Click(object sender, RoutedEventArgs e)
        {
            device.TestMethod();

        }
    }
}
