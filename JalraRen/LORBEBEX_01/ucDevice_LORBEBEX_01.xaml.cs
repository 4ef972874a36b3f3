/*
 * A WPF user control for the LORBEBEX_01 device whose constructor only loads the XAML layout, and
 * which declares arrays of nested records pairing on-screen rectangles, labels, text boxes and
 * buttons with device values. StatusBit, ReadBackValue, UnitStateValue and CalibrationVal each tie
 * named values and flags to their controls, and DevState holds a status bit's name and flags. The
 * constructor leaves every array field null.
 */
using System.Windows.Controls;
using System.Windows.Shapes;

namespace JalraRen.LORBEBEX_01;

public partial class ucDevice_LORBEBEX_01 : UserControl {
	public Device_LORBEBEX_01 device;

	public ushort uiChart1AxisXRange;
	public ushort uiChart2AxisXRange;
	public ushort uiChart3AxisXRange;

	#region StatusReadBack variables

	/// <summary>
	/// Named true and false values matching the bInvert and bFault flags of StatusBit and DevState:
	/// true stands for inverted or fault, false for not inverted or on-off.
	/// </summary>
	private const bool STATUS_INVERTED = true;
	private const bool STATUS_FAULT = true;
	private const bool STATUS_NOT_INVERTED = false;
	private const bool STATUS_ONOFF = false;

	private ucDevice_LORBEBEX_01.StatusBit[] saDebugStatusBits;

	private ucDevice_LORBEBEX_01.StatusBit[] saStatusBits;

	private ucDevice_LORBEBEX_01.StatusBit[] saErrorBits;

	private ucDevice_LORBEBEX_01.StatusBit[] saWarningBits;

	private ucDevice_LORBEBEX_01.StatusBit[] saStatusBitsModule1;

	private ucDevice_LORBEBEX_01.StatusBit[] saStatusBitsModule2;

	private ucDevice_LORBEBEX_01.StatusBit[] saStatusBitsModule3;

	private ucDevice_LORBEBEX_01.StatusBit[] saStatusBitsDsp1;

	private ucDevice_LORBEBEX_01.StatusBit[] saStatusFaultBitsDsp1;

	private ucDevice_LORBEBEX_01.StatusBit[] saStatusGlobalBitsDsp1;

	private ucDevice_LORBEBEX_01.StatusBit[] saTestStatusBitsModule1;

	#endregion

	#region Global Variables

	private ucDevice_LORBEBEX_01.UnitStateValue[] saStateReadBackValues;

	private ucDevice_LORBEBEX_01.ReadBackValue[] saReadBackValues;
	private ucDevice_LORBEBEX_01.ReadBackValue[] saTestReadBackValues;

	public ucDevice_LORBEBEX_01.CalibrationVal[] saCalibrationValsModule1;
	public ucDevice_LORBEBEX_01.CalibrationVal[] saCalibrationValsModule2;
	public ucDevice_LORBEBEX_01.CalibrationVal[] saCalibrationValsModule3;
	public ucDevice_LORBEBEX_01.CalibrationVal[] saCalibrationValsDsp;

	private ucDevice_LORBEBEX_01.StatusBit[] saCalibrationStatusBitsModule1;
	private ucDevice_LORBEBEX_01.StatusBit[] saCalibrationStatusBitsModule2;
	private ucDevice_LORBEBEX_01.StatusBit[] saCalibrationStatusBitsModule3;

	#endregion


	public ucDevice_LORBEBEX_01()
	{
		this.InitializeComponent();
	}

	/// <summary>
	/// Holds one calibration word and its controls; any control may be null and is then skipped.
	/// The oNext field is not set here, so it starts null.
	/// </summary>
	public class CalibrationVal
	{
		public TextBox oCalibVal;
		public Label oCalibInfo;
		public Button oWriteButton;
		public TextBox oCalibValEeprom;
		public string sCalibVal;
		public string sInfo;
		public ushort uiVal;
		public ucDevice_LORBEBEX_01 oParent;
		public ucDevice_LORBEBEX_01.CalibrationVal oNext;

		public CalibrationVal(ucDevice_LORBEBEX_01 oParent, TextBox oCalibVal, Label oCalibInfo, Button oWriteButton, TextBox oCalibValEeprom, ushort sCalibVal)
		{
			this.oParent = oParent;
			this.oCalibVal = oCalibVal;
			this.oCalibInfo = oCalibInfo;
			this.oWriteButton = oWriteButton;
			this.oCalibValEeprom = oCalibValEeprom;
			
			// The word is kept both raw and as fixed-width hex text, e.g. 300 gives "0x012C" and 0
			// gives "0x0000".
			this.sCalibVal = "0x" + sCalibVal.ToString("X4");
			this.uiVal = sCalibVal;
			
			if (oCalibVal != null)
				oCalibVal.Text = this.sCalibVal;

			// sInfo always comes out as "Unused" because the helper ignores the device it is
			// given.
			ucDevice_LORBEBEX_01.CalibrationVal.CalibrationVal_Init(this.oParent, out this.sInfo);

			if (this.oCalibInfo != null)
				this.oCalibInfo.Content = this.sInfo;
			if (this.oCalibVal != null)
				this.oCalibVal.Text = this.sCalibVal;
		}

		private static void CalibrationVal_Init(ucDevice_LORBEBEX_01 oDevice, out string psInfo)
		{
			psInfo = "Unused";
		}
	}

	/// <summary>
	/// As a struct, an element read out of an array is a copy, so changing that copy leaves the
	/// array entry unchanged.
	/// </summary>
	private struct ReadBackValue
	{
		public Label oLabel;
		public string sName;
		public string sInitValue;
		public bool bInvert;

		public ReadBackValue(Label oLabel, string sName, string sInitValue, bool bInvert)
		{
			this.oLabel = oLabel;
			this.sName = sName;
			this.sInitValue = sInitValue;
			this.bInvert = bInvert;
		}
	}

	private class UnitStateValue(ushort uiState, string sName, string sButtonLabel)
	{
		public string sName = sName;
		public string sButtonLabel = sButtonLabel;
		public ushort uiVal = uiState;
	}

	/// <summary>
	/// The two DevState objects start with equal values but are separate instances, so changing
	/// oState leaves oOldState unchanged.
	/// </summary>
	private class StatusBit(Rectangle oRectangle, Label oLabel, string psName, bool bInvert, bool bDefault, bool bFault)
	{
		public Rectangle oRectangle = oRectangle;
		public Label oLabel = oLabel;
		public ucDevice_LORBEBEX_01.DevState oOldState = new ucDevice_LORBEBEX_01.DevState(psName, bInvert, bDefault, bFault);
		public ucDevice_LORBEBEX_01.DevState oState = new ucDevice_LORBEBEX_01.DevState(psName, bInvert, bDefault, bFault);
	}

	public class DevState(string psName, bool pbInvert, bool pbDefault, bool pbFault)
	{
		public string sName = psName;
		public bool bInvert = pbInvert;
		public bool bDefault = pbDefault;
		public bool bFault = pbFault;

		/// <summary>
		/// Overwrites all four fields of the passed object with this object's values; the target
		/// must not be null.
		/// </summary>
		public void Init(ref ucDevice_LORBEBEX_01.DevState psDevState)
		{
			psDevState.sName = this.sName;
			psDevState.bInvert = this.bInvert;
			psDevState.bDefault = this.bDefault;
			psDevState.bFault = this.bFault;
		}
	}
}
