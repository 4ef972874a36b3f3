/*
 * Helper structs that pair controls on the device view with data bindings and default values. A
 * status bit binds a rectangle's fill through a color converter, chosen by whether the bit's logic
 * is inverted. A read-back value binds a text box's text, a calibration value shows its default,
 * and a GPIO entry builds its own label and marker. These bindings set only a path, so they
 * resolve against the control's DataContext. The structs hold references to the controls, so a
 * copy of a struct still acts on the same controls.
 */
using System;
using System.IO;
using System.IO.Ports;
using System.Runtime;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.DataVisualization.Charting;
using System.Windows.Shapes;
using JalraRen;
using JalraRen.LORVOVEL;
using WPFDL;


namespace JalraRen.LORVOVEL_01
{
    /// <summary>
    /// Interaction logic for ucDevice_LORVOVEL_01.xaml
    /// </summary>
    public partial class ucDevice_LORVOVEL_01 : UserControl
    {

        private struct StatusBit
        {
            public Rectangle recBit;
            public Label lBit;

            public System.Windows.Data.Binding bind;

            public StatusBit(Rectangle _recBit, Label _lBit, string _sLabel, bool _bLogicInverted, string _sBindingSource, byte _bBitIdx)
            {
                recBit = _recBit;
                lBit = _lBit;
                lBit.Content = _sLabel;
                bind = new System.Windows.Data.Binding();

                if (!_bLogicInverted)
                {
                    bind.Converter = new JalraRen.LORVOVEL.StatusToColor();

                }
                else
                {
                    bind.Converter = new JalraRen.LORVOVEL.StatusToColorInverted();
                }

                bind.Path = new PropertyPath(_sBindingSource);
                // The bit index is passed as a string, which suits converters that parse their
                // parameter as a byte, as ControlWordButtonTextValue does.
                bind.ConverterParameter = _bBitIdx.ToString();
                bind.Mode = System.Windows.Data.BindingMode.OneWay;
                bind.UpdateSourceTrigger = System.Windows.Data.UpdateSourceTrigger.PropertyChanged;
                recBit.SetBinding(Rectangle.FillProperty, bind);

            }
        }


        private struct ReadBackValue
        {
            public TextBox tbVal;
            public Label lVal;
            public string sValueName;
            public System.Windows.Data.Binding bind;
            public string sLabel;

            /// <summary>
            /// Sets the label text and keeps the label and value name. The text box is bound one
            /// way, so it shows the source value but edits don't flow back.
            /// </summary>
            public ReadBackValue(TextBox _tbVal, Label _lVal, string _sLabel, string _sBindingSource, string _sValueName)
            {
                tbVal = _tbVal;
                lVal = _lVal;

                lVal.Content = _sLabel;
                sLabel = _sLabel;
                sValueName = _sValueName;

                bind = new System.Windows.Data.Binding();
                bind.Path = new PropertyPath( _sBindingSource);
                bind.Mode = System.Windows.Data.BindingMode.OneWay;
                bind.UpdateSourceTrigger = System.Windows.Data.UpdateSourceTrigger.PropertyChanged;

                tbVal.SetBinding(TextBox.TextProperty, bind);
            }
        }

        public struct CalibrationVal
        {
            public TextBox tbValue;
            public TextBox tbDefaultValue;
            public Label lValue;

            public UInt16 uiDefaultValue;

            /// <summary>
            /// Keeps the default both as a number and as text in its own box. The value box itself
            /// is not changed.
            /// </summary>
            public CalibrationVal(TextBox _tbDefaultValue, UInt16 _uiDefaultValue, TextBox _tbValue, Label _lValue, string _sLabel)
            {
                tbValue = _tbValue;
                tbDefaultValue = _tbDefaultValue;
                lValue = _lValue;
                lValue.Content = _sLabel;
                uiDefaultValue = _uiDefaultValue;
                tbDefaultValue.Text = uiDefaultValue.ToString();

            }
        }



        public struct Gpios
        {
            public UInt16 uiPin;
            public string sPinName;
            public Label lgpioLabel;
            public string uiPinLabelName;
            public Rectangle rcgpioRecntangle;

            public Gpios(string _sPinName, UInt16 _uiPin, int HorizonalShift, int VerticalShift)
            {
                uiPin = _uiPin;
                sPinName = _sPinName;
                uiPinLabelName = _sPinName;

                // The label's content is not set here; uiPinLabelName holds the pin name for it.
                lgpioLabel = new Label();
                lgpioLabel.Height = 25;
                lgpioLabel.Width = 80;
                lgpioLabel.VerticalContentAlignment = VerticalAlignment.Center;
                lgpioLabel.HorizontalAlignment = HorizontalAlignment.Right;
                Grid.SetColumn(lgpioLabel, 0);
                Grid.SetRow(lgpioLabel, 1);

                rcgpioRecntangle = new Rectangle();
                rcgpioRecntangle.Width = 10;
                rcgpioRecntangle.Height = 10;
                // The rectangle is named from the pin number, so pin 5 gives "GPIO5".
                rcgpioRecntangle.Name = "GPIO" + _uiPin;
                rcgpioRecntangle.Margin = new Thickness(22, 22, 0, 0);
                // The label and the rectangle share column 0, row 1. The 22-unit margin sets the
                // rectangle's offset within that cell.
                Grid.SetColumn(rcgpioRecntangle, 0);
                Grid.SetRow(rcgpioRecntangle, 1);

            }

        }

    }



}
