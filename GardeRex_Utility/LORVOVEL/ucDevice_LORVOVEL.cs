/*
 * Prepares a WPF user control for one device by emptying its measurement text boxes, setting its
 * address fields and grouping its on-screen elements into arrays. The constructor runs only after
 * the XAML has created the named elements. It then clears the debug and monitor read-outs, starts
 * both address boxes at "00", and builds arrays of paired elements. Each status, error, warning,
 * calibration and GPIO indicator becomes a StatusBit that pairs a Rectangle with a Label. Each
 * measurement becomes a ReadBackValue that pairs a Label with a TextBox, so whole panels can be
 * reached by array index instead of by element name.
 */
using System;
using System.IO.Ports;
using System.Drawing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.DataVisualization.Charting;
using System.Windows.Shapes;
using System.Windows.Threading;
using System.Timers;
using Microsoft.Win32;

namespace GardeRex_Utility.LORVOVEL
{
    /// <summary>
    /// Interaction logic for ucDevice_LORVOVEL.xaml
    /// </summary>
    public partial class ucDevice_LORVOVEL : UserControl
    {
        // Consts
        private const int GPIOTOTAL = 1;

        // Declare variables
        public UInt16 uiChart1AxisXRange;
        public UInt16 uiChart2AxisXRange;
        public UInt16 uiChart3AxisXRange;

        /// <summary>
        /// Debug-tab indicators, 52 entries: the elements numbered 0 through 47, then those
        /// numbered 59 to 62. From position 48 onward the array index no longer equals the number
        /// in the element name, so position 48 is element 59 and position 51 is element 62. Any
        /// code that maps a bit number to this array has to allow for that gap.
        /// </summary>
        private StatusBit[] saDebugStatusBits;
        /// <summary>
        /// Eight monitor-tab indicators whose array index matches the number in the element names,
        /// 0 to 7.
        /// </summary>
        private StatusBit[] saStatusBits;
        /// <summary>
        /// Twelve monitor-tab indicators from two groups. Positions 0 to 8 hold elements 2 to 10 of
        /// the first error group, so the element number is the index plus 2. Positions 9 to 11 hold
        /// elements 0 to 2 of the second group, so position 9 is Error2 element 0.
        /// </summary>
        private StatusBit[] saErrorBits;
        /// <summary>
        /// Two entries, taken from the elements numbered 8 and 11: position 0 is element 8 and
        /// position 1 is element 11, so the index does not follow the number.
        /// </summary>
        private StatusBit[] saWarningBits;
        private StatusBit[] saGpioStatusBits;
        /// <summary>
        /// Built at run time by looking up elements by name rather than through generated fields;
        /// its length is GPIOTOTAL.
        /// </summary>
        private StatusBit[] saDynGpioStatusBits;
        /// <summary>
        /// Each entry pairs a Label with the TextBox that shows one measured quantity. The monitor
        /// list and the debug list below order their quantities differently, so position 3 is Vout
        /// in one and Vint in the other.
        /// </summary>
        private ReadBackValue[] saReadBackValues;

        public CalibrationVal[] saCalibrationVals;
        /// <summary>
        /// Holds a single entry, position 0, for the calibration-tab indicator.
        /// </summary>
        private StatusBit[] saCalibrationStatusBits;
        //--------------------------------------------------------------------------------
        public ucDevice_LORVOVEL()
        {
            // InitializeComponent loads the XAML and fills the named element fields. Every
            // reference below depends on it, and moving any of that code above this call would set
            // Text on null fields and throw NullReferenceException.
            InitializeComponent();

            //Debug

            this.tbTabDebugVinL1.Text = null;
            // The thirteen debug-tab measurement boxes, starting with the one above, are emptied
            // so any text set in the markup is gone before values are written into them.
            this.tbTabDebugVinL2.Text = null;
            this.tbTabDebugVinL3.Text = null;
            this.tbTabDebugVint.Text = null;
            this.tbTabDebugVout.Text = null;
            this.tbTabDebugIout.Text = null;
            this.tbTabDebugPout.Text = null;
            this.tbTabDebugFreqL1.Text = null;
            this.tbTabDebugFreqL2.Text = null;
            this.tbTabDebugFreqL3.Text = null;
            this.tbTabDebugVref.Text = null;
            this.tbTabDebugTamb.Text = null;
            this.tbTabDebugTsec.Text = null;

            
            // Init controls
            this.tbtabInfoNewAddr.Text = "00";
            // Both the current-address and new-address boxes start as the two-character text "00"
            // rather than empty, so they show a value from the start. The firmware revision and
            // device information boxes below are cleared instead.
            this.tbtabInfoAddr.Text = "00";
            this.tbTabInfoFWrev.Text = null;
            this.tbTabInfoDeviceInformation.Text = null;

            // The monitor tab shows the same thirteen quantities as the debug tab, each cleared
            // here in the same way.
            this.tbTabMonitorVinL1.Text = null;
            this.tbTabMonitorVinL2.Text = null;
            this.tbTabMonitorVinL3.Text = null;
            this.tbTabMonitorVint.Text = null;
            this.tbTabMonitorVout.Text = null;
            this.tbTabMonitorIout.Text = null;
            this.tbTabMonitorPout.Text = null;
            this.tbTabMonitorFreqL1.Text = null;
            this.tbTabMonitorFreqL2.Text = null;
            this.tbTabMonitorFreqL3.Text = null;
            this.tbTabMonitorVref.Text = null;
            this.tbTabMonitorTamb.Text = null;
            this.tbTabMonitorTsec.Text = null;

            // Init status bits panel
            this.saDebugStatusBits = new StatusBit[]{ new StatusBit(this.recTabDebugStatusBit0, this.lTabDebugStatusBit0),
                                                 new StatusBit(this.recTabDebugStatusBit1, this.lTabDebugStatusBit1),
                                                 new StatusBit(this.recTabDebugStatusBit2, this.lTabDebugStatusBit2),
                                                 new StatusBit(this.recTabDebugStatusBit3, this.lTabDebugStatusBit3),
                                                 new StatusBit(this.recTabDebugStatusBit4, this.lTabDebugStatusBit4),
                                                 new StatusBit(this.recTabDebugStatusBit5, this.lTabDebugStatusBit5),
                                                 new StatusBit(this.recTabDebugStatusBit6, this.lTabDebugStatusBit6),
                                                 new StatusBit(this.recTabDebugStatusBit7, this.lTabDebugStatusBit7),
                                                 new StatusBit(this.recTabDebugStatusBit8, this.lTabDebugStatusBit8),
                                                 new StatusBit(this.recTabDebugStatusBit9, this.lTabDebugStatusBit9),
                                                 new StatusBit(this.recTabDebugStatusBit10, this.lTabDebugStatusBit10),
                                                 new StatusBit(this.recTabDebugStatusBit11, this.lTabDebugStatusBit11),
                                                 new StatusBit(this.recTabDebugStatusBit12, this.lTabDebugStatusBit12),
                                                 new StatusBit(this.recTabDebugStatusBit13, this.lTabDebugStatusBit13),
                                                 new StatusBit(this.recTabDebugStatusBit14, this.lTabDebugStatusBit14),
                                                 new StatusBit(this.recTabDebugStatusBit15, this.lTabDebugStatusBit15),
                                                 new StatusBit(this.recTabDebugStatusBit16, this.lTabDebugStatusBit16),
                                                 new StatusBit(this.recTabDebugStatusBit17, this.lTabDebugStatusBit17),
                                                 new StatusBit(this.recTabDebugStatusBit18, this.lTabDebugStatusBit18),
                                                 new StatusBit(this.recTabDebugStatusBit19, this.lTabDebugStatusBit19),
                                                 new StatusBit(this.recTabDebugStatusBit20, this.lTabDebugStatusBit20),
                                                 new StatusBit(this.recTabDebugStatusBit21, this.lTabDebugStatusBit21),
                                                 new StatusBit(this.recTabDebugStatusBit22, this.lTabDebugStatusBit22),
                                                 new StatusBit(this.recTabDebugStatusBit23, this.lTabDebugStatusBit23),
                                                 new StatusBit(this.recTabDebugStatusBit24, this.lTabDebugStatusBit24),
                                                 new StatusBit(this.recTabDebugStatusBit25, this.lTabDebugStatusBit25),
                                                 new StatusBit(this.recTabDebugStatusBit26, this.lTabDebugStatusBit26),
                                                 new StatusBit(this.recTabDebugStatusBit27, this.lTabDebugStatusBit27),
                                                 new StatusBit(this.recTabDebugStatusBit28, this.lTabDebugStatusBit28),
                                                 new StatusBit(this.recTabDebugStatusBit29, this.lTabDebugStatusBit29),
                                                 new StatusBit(this.recTabDebugStatusBit30, this.lTabDebugStatusBit30),
                                                 new StatusBit(this.recTabDebugStatusBit31, this.lTabDebugStatusBit31),
                                                 new StatusBit(this.recTabDebugStatusBit32, this.lTabDebugStatusBit32),
                                                 new StatusBit(this.recTabDebugStatusBit33, this.lTabDebugStatusBit33),
                                                 new StatusBit(this.recTabDebugStatusBit34, this.lTabDebugStatusBit34),
                                                 new StatusBit(this.recTabDebugStatusBit35, this.lTabDebugStatusBit35),
                                                 new StatusBit(this.recTabDebugStatusBit36, this.lTabDebugStatusBit36),
                                                 new StatusBit(this.recTabDebugStatusBit37, this.lTabDebugStatusBit37),
                                                 new StatusBit(this.recTabDebugStatusBit38, this.lTabDebugStatusBit38),
                                                 new StatusBit(this.recTabDebugStatusBit39, this.lTabDebugStatusBit39),
                                                 new StatusBit(this.recTabDebugStatusBit40, this.lTabDebugStatusBit40),
                                                 new StatusBit(this.recTabDebugStatusBit41, this.lTabDebugStatusBit41),
                                                 new StatusBit(this.recTabDebugStatusBit42, this.lTabDebugStatusBit42),
                                                 new StatusBit(this.recTabDebugStatusBit43, this.lTabDebugStatusBit43),
                                                 new StatusBit(this.recTabDebugStatusBit44, this.lTabDebugStatusBit44),
                                                 new StatusBit(this.recTabDebugStatusBit45, this.lTabDebugStatusBit45),
                                                 new StatusBit(this.recTabDebugStatusBit46, this.lTabDebugStatusBit46),
                                                 new StatusBit(this.recTabDebugStatusBit47, this.lTabDebugStatusBit47),
                                                 new StatusBit(this.recTabDebugStatusBit59, this.lTabDebugStatusBit59),
                                                 new StatusBit(this.recTabDebugStatusBit60, this.lTabDebugStatusBit60),
                                                 new StatusBit(this.recTabDebugStatusBit61, this.lTabDebugStatusBit61),
                                                 new StatusBit(this.recTabDebugStatusBit62, this.lTabDebugStatusBit62),
 };

            // Each StatusBit pairs a Rectangle (the rec element) with its Label (the l element)
            // carrying the same suffix. Renaming one of them in the XAML without the other breaks
            // the pair at compile time, because these are generated fields.
            this.saStatusBits = new StatusBit[]{ new StatusBit(this.recTabMonitorStatusBit0, this.lTabMonitorStatusBit0),
                                                 new StatusBit(this.recTabMonitorStatusBit1, this.lTabMonitorStatusBit1),
                                                 new StatusBit(this.recTabMonitorStatusBit2, this.lTabMonitorStatusBit2),
                                                 new StatusBit(this.recTabMonitorStatusBit3, this.lTabMonitorStatusBit3),
                                                 new StatusBit(this.recTabMonitorStatusBit4, this.lTabMonitorStatusBit4),
                                                 new StatusBit(this.recTabMonitorStatusBit5, this.lTabMonitorStatusBit5),
                                                 new StatusBit(this.recTabMonitorStatusBit6, this.lTabMonitorStatusBit6),
                                                 new StatusBit(this.recTabMonitorStatusBit7, this.lTabMonitorStatusBit7) };

            // The first error group starts at element 2, so its elements 0 and 1 have no entry.
            // The second group follows directly after element 10 in the same array.
            this.saErrorBits = new StatusBit[]{ new StatusBit(this.recTabMonitorErrorBit2, this.lTabMonitorErrorBit2),
                                                new StatusBit(this.recTabMonitorErrorBit3, this.lTabMonitorErrorBit3),
                                                new StatusBit(this.recTabMonitorErrorBit4, this.lTabMonitorErrorBit4),
                                                new StatusBit(this.recTabMonitorErrorBit5, this.lTabMonitorErrorBit5),
                                                new StatusBit(this.recTabMonitorErrorBit6, this.lTabMonitorErrorBit6),
                                                new StatusBit(this.recTabMonitorErrorBit7, this.lTabMonitorErrorBit7),
                                                new StatusBit(this.recTabMonitorErrorBit8, this.lTabMonitorErrorBit8),
                                                new StatusBit(this.recTabMonitorErrorBit9, this.lTabMonitorErrorBit9),
                                                new StatusBit(this.recTabMonitorErrorBit10, this.lTabMonitorErrorBit10),
                                                new StatusBit(this.recTabMonitorError2Bit0, this.lTabMonitorError2Bit0),
                                                new StatusBit(this.recTabMonitorError2Bit1, this.lTabMonitorError2Bit1),
                                                new StatusBit(this.recTabMonitorError2Bit2, this.lTabMonitorError2Bit2)};

            // A caller walking this array sees only warnings 8 and 11, in that order.
            this.saWarningBits = new StatusBit[]{ new StatusBit(this.recTabMonitorWarningBit8, this.lTabMonitorWarningBit8),
                                                  new StatusBit(this.recTabMonitorWarningBit11, this.lTabMonitorWarningBit11)};

            // A one-element array keeps the calibration indicator in the same array form as the
            // other indicator panels.
            this.saCalibrationStatusBits = new StatusBit[] {new StatusBit(this.recTabCalibrationStatusBit0, this.lTabCalibrationStatusBit0)};

            // GPIO section
            this.saDynGpioStatusBits = new StatusBit[GPIOTOTAL];
            // With GPIOTOTAL at 1 the loop runs once, for i = 0, and looks up "rectPin0" and
            // "lGPIO0". Raising the constant requires matching rectPinN and lGPION elements inside
            // the name scope that gTabDebug searches.
            for (int i = 0; i < GPIOTOTAL; i++)
            {
                // FindName returns null when no element has that name, and each as cast gives null
                // when the element is of another type. A missing or mistyped element therefore
                // reaches StatusBit as null instead of throwing here.
                this.saDynGpioStatusBits[i] = new StatusBit(((this.gTabDebug.FindName("rectPin"+i.ToString()))) as System.Windows.Shapes.Rectangle, ((this.gTabDebug.FindName("lGPIO"+i.ToString()))) as System.Windows.Controls.Label);                                                                             
            }


            // Init readd back values panel
            this.saReadBackValues = new ReadBackValue[]{ new ReadBackValue(this.lTabMonitorVinL1, this.tbTabMonitorVinL1),
                                                         new ReadBackValue(this.lTabMonitorVinL2, this.tbTabMonitorVinL2),
                                                         new ReadBackValue(this.lTabMonitorVinL3, this.tbTabMonitorVinL3),
                                                         new ReadBackValue(this.lTabMonitorVout, this.tbTabMonitorVout),
                                                         new ReadBackValue(this.lTabMonitorIout, this.tbTabMonitorIout),
                                                         new ReadBackValue(this.lTabMonitorVint, this.tbTabMonitorVint),
                                                         new ReadBackValue(this.lTabMonitorVref, this.tbTabMonitorVref),
                                                         new ReadBackValue(this.lTabMonitorTamb, this.tbTabMonitorTamb),
                                                         new ReadBackValue(this.lTabMonitorTsec, this.tbTabMonitorTsec),
                                                         new ReadBackValue(this.lTabMonitorFreqL1, this.tbTabMonitorFreqL1),
                                                         new ReadBackValue(this.lTabMonitorFreqL2, this.tbTabMonitorFreqL2),
                                                         new ReadBackValue(this.lTabMonitorFreqL3, this.tbTabMonitorFreqL3),
                                                         new ReadBackValue(this.lTabMonitorPout, this.tbTabMonitorPout)};


            //DebugLeft

            this.saReadBackValues = new ReadBackValue[]{ new ReadBackValue(this.label72, this.tbTabDebugVinL1),
                                                         new ReadBackValue(this.label73, this.tbTabDebugVinL2),
                                                         new ReadBackValue(this.label74, this.tbTabDebugVinL3),                                                        
                                                         new ReadBackValue(this.label76, this.tbTabDebugVint),
                                                         new ReadBackValue(this.label75, this.tbTabDebugVout),
                                                         new ReadBackValue(this.label77, this.tbTabDebugIout),
                                                         new ReadBackValue(this.label78, this.tbTabDebugPout),
                                                         new ReadBackValue(this.label79, this.tbTabDebugFreqL1),
                                                         new ReadBackValue(this.label80, this.tbTabDebugFreqL2),
                                                         new ReadBackValue(this.label81, this.tbTabDebugFreqL3),
                                                         new ReadBackValue(this.label82, this.tbTabDebugVref),
                                                         new ReadBackValue(this.label83, this.tbTabDebugTamb),
                                                         new ReadBackValue(this.label84, this.tbTabDebugTsec)};

        } // ucDevice_LORVOVEL()
        //--------------------------------------------------------------------------------

    }
}
