/*
 * Helper structs for the device control that tie display elements to data. StatusBit colours a
 * rectangle from one bit of a bound value. ReadBackValue shows a bound value in a text box.
 * CalibrationVal pairs an entry box with a box pre-filled with its default, and Gpios builds a
 * label and a small marker for one pin. Binding paths are resolved against each element's
 * DataContext, so they show data only once that context has the named property. The constructors
 * write into the controls passed to them.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Shapes;
using System.IO;
using Microsoft.Win32;
using System.Xml.Serialization;
using GardeRex_Utility;

namespace GardeRex_Utility.LORVOVEL
{
    /// <summary>
    /// Interaction logic for ucDevice_LORVOVEL.xaml
    /// </summary>
    public partial class ucDevice_LORVOVEL : UserControl
    {
        #region StatusBit struct
        /// <summary>
        /// Links one status rectangle and its caption to a single bit of a bound status value.
        /// </summary>
        private struct StatusBit
        {
            public Rectangle recBit;
            public Label lBit;
            public Binding bind;

            public StatusBit(Rectangle _recBit, Label _lBit,
                             String _sLabel, Boolean _bLogicInverted,
                             String _sBindingSource, byte _bBitIdx)
            {
                recBit = _recBit;
                lBit = _lBit;
                lBit.Content = _sLabel;

                bind = new Binding();

                // Picks StatusToColorInverted when _bLogicInverted is true, otherwise
                // StatusToColor. Both receive the same bit-index parameter.
                if (_bLogicInverted == false)
                {
                    bind.Converter = new StatusToColor();
                }
                else
                {
                    bind.Converter = new StatusToColorInverted();
                }

                bind.Path = new PropertyPath(_sBindingSource);
                // The bit index is passed as decimal text; for example, bit 3 becomes "3".
                bind.ConverterParameter = _bBitIdx.ToString();
                bind.Mode = BindingMode.OneWay;
                bind.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
                // Only the rectangle's Fill is bound; the label gets fixed text from _sLabel.
                recBit.SetBinding(Rectangle.FillProperty, bind);
            }
        }
        #endregion

        #region ReadBackValue Struct
        /// <summary>
        /// Shows one read-back value in a text box next to a caption label.
        /// </summary>
        private struct ReadBackValue
        {
            public TextBox tbVal;
            public Label lVal;
            public String sValueName;
            public Binding bind;
            public String sLabel;

            public ReadBackValue(TextBox _tbVal, Label _lVal,
                                 String _sLabel, String _sBindingSource, String _sValueName)
            {
                tbVal = _tbVal;
                lVal = _lVal;
                lVal.Content = _sLabel;
                sLabel = _sLabel;
                // The name and label are stored in the struct for later use; this constructor
                // itself only uses the label as caption text.
                sValueName = _sValueName;

                bind = new Binding();
                bind.Path = new PropertyPath(_sBindingSource);
                bind.Mode = BindingMode.OneWay;
                bind.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
                // The binding is OneWay, so text typed into the box is never written back to the
                // source property.
                tbVal.SetBinding(TextBox.TextProperty, bind);
            }
        }
        #endregion

        #region CalibrationVal Struct
        /// <summary>
        /// Pairs a calibration entry box with a box showing its default, plus a caption label.
        /// </summary>
        public struct CalibrationVal
        {
            public TextBox tbValue;
            public TextBox tbDefaultValue;
            public Label lValue;
            public UInt16 uiDefaultValue;

            public CalibrationVal(TextBox _tbDefaultValue, UInt16 _uiDefaultValue,
                                  TextBox _tbValue, Label _lValue, String _sLabel)
            {
                tbValue = _tbValue;
                tbDefaultValue = _tbDefaultValue;
                lValue = _lValue;
                lValue.Content = _sLabel;
                uiDefaultValue = _uiDefaultValue;
                // Only the default box is filled here; tbValue keeps whatever text it already had.
                tbDefaultValue.Text = uiDefaultValue.ToString();
            }
        }
        #endregion

        #region GPIO struct
        /// <summary>
        /// Creates a fresh label and a 10x10 marker rectangle for one GPIO pin. They are not added
        /// to any panel, so the caller must place them in a Grid.
        /// </summary>
        public struct Gpios
        {
            public UInt16 uiPin;
            public String sPinName;
            public System.Windows.Controls.Label lgpioLabel;
            public String uiPinLabelName;
            public Rectangle rcgpioRecntangle;
            public Gpios(String _sPinName, UInt16 _uiPin, Int32 HorizonalShift, Int32 VerticalShift)
            {
                uiPin = _uiPin;
                sPinName = _sPinName;
                uiPinLabelName = _sPinName;
                lgpioLabel = new System.Windows.Controls.Label();
                lgpioLabel.Height = 25;
                lgpioLabel.Width = 80;
                lgpioLabel.VerticalContentAlignment = VerticalAlignment.Center;
                lgpioLabel.HorizontalAlignment = HorizontalAlignment.Right;
                // Grid.SetRow/SetColumn are attached properties that take effect only when the
                // element's parent is a Grid; both elements go to row 1, column 0.
                System.Windows.Controls.Grid.SetRow(lgpioLabel, 1);
                System.Windows.Controls.Grid.SetColumn(lgpioLabel, 0);
                rcgpioRecntangle = new Rectangle();
                rcgpioRecntangle.Width = 10;
                rcgpioRecntangle.Height = 10;
                // The name is built from the pin number, e.g. pin 7 gives "GPIO7", which is a
                // valid WPF name.
                rcgpioRecntangle.Name = "GPIO" + _uiPin;
                rcgpioRecntangle.Margin = new Thickness(22, 22, 0, 0);
                System.Windows.Controls.Grid.SetRow(rcgpioRecntangle, 1);
                System.Windows.Controls.Grid.SetColumn(rcgpioRecntangle, 0);
            }
        }
        #endregion

    }
}
