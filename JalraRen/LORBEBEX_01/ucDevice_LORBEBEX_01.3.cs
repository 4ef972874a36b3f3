/*
 * Nested helper structs for the device control that build or reuse WPF controls and attach one-way
 * bindings to them. StatusBit colours a rectangle through one of four converters, chosen by the
 * fault and inverted flags. ReadBackValue shows a bound value in a text box. Both have a second
 * constructor that creates its controls through FlagItem or InfoTBox and places them in a given
 * grid. The bindings set no Source, so they resolve their paths against the target element's
 * DataContext. CalibrationVal binds nothing; it only keeps its controls and writes the default
 * value into its default text box.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Windows.Data;
using System.Timers;
using WPFDL;
using JalraRen.LORBEBEX_01;

namespace JalraRen.LORBEBEX_01
{
    public partial class ucDevice_LORBEBEX_01
    {
        // Status bit shown as a coloured rectangle with a label ----------------------------------
        private struct StatusBit
        {
            public Rectangle recBit;
            public Label lBit;
            public Binding bind;
            public string SBname;

            /// <summary>
            /// Reuses controls that already exist and overwrites the label's content with _sLabel,
            /// so the label text given at design time is replaced.
            /// </summary>
            public StatusBit(Rectangle _recBit, Label _lBit, string _sLabel, bool _bLogicInverted, bool _bFaultbit, string _sBindingSource, byte _bBitIdx)
            {
                recBit = _recBit;
                lBit = _lBit;
                lBit.Content = _sLabel;
                SBname = _sLabel;
                bind = new Binding();
                // The flags pick the converter. For example, _bFaultbit true with _bLogicInverted
                // false gives StatusToColor, and _bFaultbit false with _bLogicInverted true gives
                // StatusOnOffToColorInverted.
                if (_bFaultbit)
                {
                    if (!_bLogicInverted)
                        bind.Converter = new StatusToColor();
                    else
                        bind.Converter = new StatusToColorInverted();
                }
                else
                {
                    if (!_bLogicInverted)
                        bind.Converter = new StatusOnOffToColor();
                    else
                        bind.Converter = new StatusOnOffToColorInverted();
                }
                bind.Path = new PropertyPath(_sBindingSource);
                // The converter receives the bit index as its decimal string, so index 5 arrives
                // as "5" rather than as a byte.
                bind.ConverterParameter = _bBitIdx.ToString();
                bind.Mode = BindingMode.OneWay;
                bind.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
                // The struct holds a reference to the same rectangle, so the binding set here
                // stays on the control after the struct is copied.
                _recBit.SetBinding(Shape.FillProperty, bind);
            }

            /// <summary>
            /// FlagItem builds the rectangle and label from the in-column row and column numbers.
            /// The outer grid position arrives as column then row, but Add takes row then column,
            /// so keep the argument order when changing either signature.
            /// </summary>
            public StatusBit(string _sLabel, bool _bLogicInverted, bool _bFaultbit, string _sBindingSource, byte _bBitIdx, byte _IGridColumnPosition, byte _IGridrowPosition, Grid _gDestinationGridName, byte _inColumnRowNumber, byte _inColumnColumnNumber)
            {
                FlagItem flag = new FlagItem(_sLabel, _inColumnRowNumber, _inColumnColumnNumber);
                recBit = flag.flagRectangle;
                lBit = flag.flagLabel;
                lBit.Content = _sLabel;
                SBname = _sLabel;
                bind = new Binding();
                if (_bFaultbit)
                {
                    if (!_bLogicInverted)
                        bind.Converter = new StatusToColor();
                    else
                        bind.Converter = new StatusToColorInverted();
                }
                else
                {
                    if (!_bLogicInverted)
                        bind.Converter = new StatusOnOffToColor();
                    else
                        bind.Converter = new StatusOnOffToColorInverted();
                }
                bind.Path = new PropertyPath(_sBindingSource);
                bind.ConverterParameter = _bBitIdx.ToString();
                bind.Mode = BindingMode.OneWay;
                bind.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
                recBit.SetBinding(Shape.FillProperty, bind);
                // The flag is added to the grid only after its binding is attached, so the
                // rectangle is already bound when it first appears.
                flag.Add(_gDestinationGridName, _IGridrowPosition, _IGridColumnPosition);
            }
        }
        // ----------------------------------------------------------------------------------------

        // Readback value shown in a text box with a label ----------------------------------------
        private struct ReadBackValue
        {
            public TextBox tbVal;
            public Label lVal;
            public string sValueName;
            public Binding bind;
            public string sLabel;

            /// <summary>
            /// Wraps an existing text box and label; the label content becomes _sLabel, and
            /// _sValueName is only stored here.
            /// </summary>
            public ReadBackValue(TextBox _tbVal, Label _lVal, string _sLabel, string _sBindingSource, string _sValueName)
            {
                tbVal = _tbVal;
                lVal = _lVal;
                lVal.Content = _sLabel;
                sLabel = _sLabel;
                sValueName = _sValueName;
                bind = new Binding();
                bind.Path = new PropertyPath(_sBindingSource);
                bind.Mode = BindingMode.OneWay;
                bind.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
                _tbVal.SetBinding(TextBox.TextProperty, bind);
            }

            /// <summary>
            /// The value name is used both to create the InfoTBox and as the text box's Name, so it
            /// must be a valid WPF element name or setting Name throws.
            /// </summary>
            public ReadBackValue(string _sLabel, string _sBindingSource, string _sValueName, byte _IGridColumnPosition, byte _IGridrowPosition, Grid _gDestinationGridName, byte _inColumnRowNumber, byte _inColumnColumnNumber)
            {
                InfoTBox info = new InfoTBox(_sValueName, _inColumnRowNumber, _inColumnColumnNumber);
                tbVal = info.infoTextBox;
                lVal = info.infoLabel;
                lVal.Content = _sLabel;
                sLabel = _sLabel;
                sValueName = _sValueName;
                info.infoTextBox.Name = _sValueName;
                bind = new Binding();
                bind.Path = new PropertyPath(_sBindingSource);
                bind.Mode = BindingMode.OneWay;
                bind.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
                tbVal.SetBinding(TextBox.TextProperty, bind);
                info.Add(_gDestinationGridName, _IGridrowPosition, _IGridColumnPosition);
            }
        }
        // ----------------------------------------------------------------------------------------

        // Calibration value with its default -----------------------------------------------------
        public struct CalibrationVal
        {
            public TextBox tbValue;
            public TextBox tbDefaultValue;
            public Label lValue;
            public ushort uiDefaultValue;

            /// <summary>
            /// Only the default text box is filled, with the value in decimal (for example 1024
            /// shows as "1024"); tbValue is left as it was given.
            /// </summary>
            public CalibrationVal(TextBox _tbDefaultValue, ushort _uiDefaultValue, TextBox _tbValue, Label _lValue, string _sLabel)
            {
                tbValue = _tbValue;
                tbDefaultValue = _tbDefaultValue;
                lValue = _lValue;
                lValue.Content = _sLabel;
                uiDefaultValue = _uiDefaultValue;
                tbDefaultValue.Text = uiDefaultValue.ToString();
            }
        }
        // ----------------------------------------------------------------------------------------
    }
}
