#pragma warning disable 1591

namespace GardeRex_Utility.LORVOVEL {
    
    
    /// <summary>
    /// ucDevice_LORVOVEL
    /// </summary>
    public partial class ucDevice_LORVOVEL : System.Windows.Controls.UserControl, System.Windows.Markup.IComponentConnector {
        
        
        #line 71 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal GardeRex_Utility.LORVOVEL.ucDevice_LORVOVEL ucDeviceControl;
        
        #line default
        #line hidden
        
        
        #line 74 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.TabControl tcDeviceControlTabs;
        
        #line default
        #line hidden
        
        
        #line 76 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.TabItem tabiInfo;
        
        #line default
        #line hidden
        
        
        #line 78 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Grid grid1;
        
        #line default
        #line hidden
        
        
        #line 90 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Button btnTabInfoAddrReset;
        
        #line default
        #line hidden
        
        
        #line 92 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Button btnTabInfoAddrSet;
        
        #line default
        #line hidden
        
        
        #line 93 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.TextBox tbtabInfoNewAddr;
        
        #line default
        #line hidden
        
        
        #line 94 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Button btnTabInfoReadFWrev;
        
        #line default
        #line hidden
        
        
        #line 95 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.TextBox tbTabInfoFWrev;
        
        #line default
        #line hidden
        
        
        #line 99 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Label label22;
        
        #line default
        #line hidden
        
        
        #line 107 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Border border4;
        
        #line default
        #line hidden
        
        
        #line 136 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Label label44;
        
        #line default
        #line hidden
        
        
        #line 144 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Border border5;
        
        #line default
        #line hidden
        
        
        #line 154 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Image imgTabInfoDeviceImage;
        
        #line default
        #line hidden
        
        
        #line 158 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Label label45;
        
        #line default
        #line hidden
        
        
        #line 159 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Label label46;
        
        #line default
        #line hidden
        
        
        #line 160 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.TextBox tbtabInfoAddr;
        
        #line default
        #line hidden
        
        
        #line 161 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.TextBlock textBlock1;
        
        #line default
        #line hidden
        
        
        #line 162 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.TextBox tbTabInfoDeviceInformation;
        
        #line default
        #line hidden
        
        
        #line 164 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Label label16;
        
        #line default
        #line hidden
        
        
        #line 174 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Label label47;
        
        #line default
        #line hidden
        
        
        #line 178 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Label lTabInfoLogToFile;
        
        #line default
        #line hidden
        
        
        #line 179 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.TextBox tbTabInfoLogFile;
        
        #line default
        #line hidden
        
        
        #line 180 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Button btnTabInfoLogFileBrowse;
        
        #line default
        #line hidden
        
        
        #line 181 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Button btnTabInfoEnableLog;
        
        #line default
        #line hidden
        
        
        #line 182 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Label lTabInfoLogEnabled;
        
        #line default
        #line hidden
        
        
        #line 186 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.TabItem tabiMonitor;
        
        #line default
        #line hidden
        
        
        #line 188 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Grid gridTabMonitor;
        
        #line default
        #line hidden
        
        
        #line 190 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Border border2;
        
        #line default
        #line hidden
        
        
        #line 193 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Border border3;
        
        #line default
        #line hidden
        
        
        #line 199 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Canvas canvas2;
        
        #line default
        #line hidden
        
        
        #line 202 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Button btnTabMonitorSetStandByMode;
        
        #line default
        #line hidden
        
        
        #line 203 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Button btnTabMonitorSetInhibitMode;
        
        #line default
        #line hidden
        
        
        #line 204 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Button btnTabMonitorSet2PhaseMode;
        
        #line default
        #line hidden
        
        
        #line 206 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Button btnTabMonitorSetVoltage;
        
        #line default
        #line hidden
        
        
        #line 207 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.TextBox tbTabMonitorSetVoltage;
        
        #line default
        #line hidden
        
        
        #line 208 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Label label42;
        
        #line default
        #line hidden
        
        
        #line 209 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Button btnTabMonitorSaveConfigMode;
        
        #line default
        #line hidden
        
        
        #line 210 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Button btnTabMonitorClearErrors;
        
        #line default
        #line hidden
        
        
        #line 211 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Button btnTabMonitorSetOVP;
        
        #line default
        #line hidden
        
        
        #line 224 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.ComboBox cbTabMonitor2ndCOM;
        
        #line default
        #line hidden
        
        
        #line 225 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.CheckBox cbTabMonitorEnable2ndComPort;
        
        #line default
        #line hidden
        
        
        #line 226 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Button btnTabMonitoConnect2ndCOM;
        
        #line default
        #line hidden
        
        
        #line 227 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.CheckBox cbTabMonitorSaveVoutToEeprom;
        
        #line default
        #line hidden
        
        
        #line 230 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Border border1;
        
        #line default
        #line hidden
        
        
        #line 234 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Canvas canvas3;
        
        #line default
        #line hidden
        
        
        #line 237 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Button btnTabMonitorRead;
        
        #line default
        #line hidden
        
        
        #line 238 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Label label43;
        
        #line default
        #line hidden
        
        
        #line 239 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.ComboBox cbTabMonitorReadInterval;
        
        #line default
        #line hidden
        
        
        #line 240 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.TextBox tbTabMonitorCustomReadInterval;
        
        #line default
        #line hidden
        
        
        #line 241 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Label label13;
        
        #line default
        #line hidden
        
        
        #line 244 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Grid gTabMonitorCharts;
        
        #line default
        #line hidden
        
        
        #line 249 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.DataVisualization.Charting.Chart chartTabMonitorChart1;
        
        #line default
        #line hidden
        
        
        #line 251 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.DataVisualization.Charting.LinearAxis axisTabMonitorChart1AxisY;
        
        #line default
        #line hidden
        
        
        #line 257 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.DataVisualization.Charting.LinearAxis axisTabMonitorChart1AxisX;
        
        #line default
        #line hidden
        
        
        #line 263 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.ComboBox cbTabMonitorChart1Selection;
        
        #line default
        #line hidden
        
        
        #line 266 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.ComboBox cbTabMonitorChart1AxisXRange;
        
        #line default
        #line hidden
        
        
        #line 277 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Label label18;
        
        #line default
        #line hidden
        
        
        #line 278 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Label label26;
        
        #line default
        #line hidden
        
        
        #line 283 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.DataVisualization.Charting.Chart chartTabMonitorChart2;
        
        #line default
        #line hidden
        
        
        #line 285 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.DataVisualization.Charting.LinearAxis axisTabMonitorChart2AxisX;
        
        #line default
        #line hidden
        
        
        #line 291 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.DataVisualization.Charting.LinearAxis axisTabMonitorChart2AxisY;
        
        #line default
        #line hidden
        
        
        #line 297 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.DataVisualization.Charting.Chart chartTabMonitorChart3;
        
        #line default
        #line hidden
        
        
        #line 299 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.DataVisualization.Charting.LinearAxis axisTabMonitorChart3AxisX;
        
        #line default
        #line hidden
        
        
        #line 305 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.DataVisualization.Charting.LinearAxis axisTabMonitorChart3AxisY;
        
        #line default
        #line hidden
        
        
        #line 311 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.ComboBox cbTabMonitorChart2Selection;
        
        #line default
        #line hidden
        
        
        #line 314 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.ComboBox cbTabMonitorChart2AxisXRange;
        
        #line default
        #line hidden
        
        
        #line 325 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Label label27;
        
        #line default
        #line hidden
        
        
        #line 326 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Label label28;
        
        #line default
        #line hidden
        
        
        #line 327 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.ComboBox cbTabMonitorChart3Selection;
        
        #line default
        #line hidden
        
        
        #line 330 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.ComboBox cbTabMonitorChart3AxisXRange;
        
        #line default
        #line hidden
        
        
        #line 341 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Label label29;
        
        #line default
        #line hidden
        
        
        #line 342 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Label label30;
        
        #line default
        #line hidden
        
        
        #line 347 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Canvas canvas1;
        
        #line default
        #line hidden
        
        
        #line 350 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Shapes.Rectangle recTabMonitorStatusBit0;
        
        #line default
        #line hidden
        
        
        #line 351 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Shapes.Rectangle recTabMonitorStatusBit1;
        
        #line default
        #line hidden
        
        
        #line 352 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Shapes.Rectangle recTabMonitorStatusBit2;
        
        #line default
        #line hidden
        
        
        #line 353 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Shapes.Rectangle recTabMonitorStatusBit3;
        
        #line default
        #line hidden
        
        
        #line 354 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Shapes.Rectangle recTabMonitorStatusBit4;
        
        #line default
        #line hidden
        
        
        #line 355 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Shapes.Rectangle recTabMonitorStatusBit5;
        
        #line default
        #line hidden
        
        
        #line 356 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Shapes.Rectangle recTabMonitorStatusBit6;
        
        #line default
        #line hidden
        
        
        #line 357 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Shapes.Rectangle recTabMonitorStatusBit7;
        
        #line default
        #line hidden
        
        
        #line 358 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Shapes.Rectangle recTabMonitorErrorBit2;
        
        #line default
        #line hidden
        
        
        #line 359 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Shapes.Rectangle recTabMonitorErrorBit3;
        
        #line default
        #line hidden
        
        
        #line 360 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Shapes.Rectangle recTabMonitorErrorBit4;
        
        #line default
        #line hidden
        
        
        #line 361 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Shapes.Rectangle recTabMonitorErrorBit5;
        
        #line default
        #line hidden
        
        
        #line 362 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Shapes.Rectangle recTabMonitorErrorBit6;
        
        #line default
        #line hidden
        
        
        #line 363 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Shapes.Rectangle recTabMonitorErrorBit7;
        
        #line default
        #line hidden
        
        
        #line 364 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Shapes.Rectangle recTabMonitorWarningBit7;
        
        #line default
        #line hidden
        
        
        #line 365 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Label lTabMonitorStatusBit0;
        
        #line default
        #line hidden
        
        
        #line 366 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Label lTabMonitorStatusBit1;
        
        #line default
        #line hidden
        
        
        #line 367 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Label lTabMonitorStatusBit2;
        
        #line default
        #line hidden
        
        
        #line 368 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Label lTabMonitorStatusBit3;
        
        #line default
        #line hidden
        
        
        #line 369 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Label lTabMonitorStatusBit4;
        
        #line default
        #line hidden
        
        
        #line 370 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Label lTabMonitorStatusBit5;
        
        #line default
        #line hidden
        
        
        #line 371 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Label lTabMonitorStatusBit6;
        
        #line default
        #line hidden
        
        
        #line 372 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Label lTabMonitorStatusBit7;
        
        #line default
        #line hidden
        
        
        #line 373 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Label lTabMonitorErrorBit2;
        
        #line default
        #line hidden
        
        
        #line 374 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Label lTabMonitorErrorBit3;
        
        #line default
        #line hidden
        
        
        #line 375 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Label lTabMonitorErrorBit4;
        
        #line default
        #line hidden
        
        
        #line 376 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Label lTabMonitorErrorBit5;
        
        #line default
        #line hidden
        
        
        #line 377 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Label lTabMonitorErrorBit6;
        
        #line default
        #line hidden
        
        
        #line 378 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Label lTabMonitorErrorBit7;
        
        #line default
        #line hidden
        
        
        #line 379 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Label lTabMonitorWarningBit7;
        
        #line default
        #line hidden
        
        
        #line 389 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Label label23;
        
        #line default
        #line hidden
        
        
        #line 390 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Label label24;
        
        #line default
        #line hidden
        
        
        #line 391 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Label label25;
        
        #line default
        #line hidden
        
        
        #line 392 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.TextBox tbTabMonitorVinL1;
        
        #line default
        #line hidden
        
        
        #line 393 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.TextBox tbTabMonitorVinL2;
        
        #line default
        #line hidden
        
        
        #line 394 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.TextBox tbTabMonitorVinL3;
        
        #line default
        #line hidden
        
        
        #line 395 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.TextBox tbTabMonitorVout;
        
        #line default
        #line hidden
        
        
        #line 396 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.TextBox tbTabMonitorIout;
        
        #line default
        #line hidden
        
        
        #line 397 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.TextBox tbTabMonitorVint;
        
        #line default
        #line hidden
        
        
        #line 398 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.TextBox tbTabMonitorVref;
        
        #line default
        #line hidden
        
        
        #line 399 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.TextBox tbTabMonitorTamb;
        
        #line default
        #line hidden
        
        
        #line 400 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.TextBox tbTabMonitorTsec;
        
        #line default
        #line hidden
        
        
        #line 401 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.TextBox tbTabMonitorFreqL1;
        
        #line default
        #line hidden
        
        
        #line 402 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.TextBox tbTabMonitorFreqL2;
        
        #line default
        #line hidden
        
        
        #line 403 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.TextBox tbTabMonitorFreqL3;
        
        #line default
        #line hidden
        
        
        #line 404 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.TextBox tbTabMonitorPout;
        
        #line default
        #line hidden
        
        
        #line 405 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Label lTabMonitorVinL1;
        
        #line default
        #line hidden
        
        
        #line 406 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Label lTabMonitorVinL2;
        
        #line default
        #line hidden
        
        
        #line 407 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Label lTabMonitorVinL3;
        
        #line default
        #line hidden
        
        
        #line 408 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Label lTabMonitorVout;
        
        #line default
        #line hidden
        
        
        #line 409 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Label lTabMonitorIout;
        
        #line default
        #line hidden
        
        
        #line 410 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Label lTabMonitorVint;
        
        #line default
        #line hidden
        
        
        #line 411 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Label lTabMonitorVref;
        
        #line default
        #line hidden
        
        
        #line 412 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Label lTabMonitorTamb;
        
        #line default
        #line hidden
        
        
        #line 413 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Label lTabMonitorTsec;
        
        #line default
        #line hidden
        
        
        #line 414 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Label label36;
        
        #line default
        #line hidden
        
        
        #line 415 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Label lTabMonitorFreqL1;
        
        #line default
        #line hidden
        
        
        #line 416 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Label lTabMonitorFreqL2;
        
        #line default
        #line hidden
        
        
        #line 417 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Label lTabMonitorFreqL3;
        
        #line default
        #line hidden
        
        
        #line 418 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Label lTabMonitorPout;
        
        #line default
        #line hidden
        
        
        #line 420 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Shapes.Rectangle recTabMonitorErrorBit8;
        
        #line default
        #line hidden
        
        
        #line 421 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Label lTabMonitorErrorBit8;
        
        #line default
        #line hidden
        
        
        #line 423 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Shapes.Rectangle recTabMonitorWarningBit8;
        
        #line default
        #line hidden
        
        
        #line 424 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Label lTabMonitorWarningBit8;
        
        #line default
        #line hidden
        
        
        #line 427 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Shapes.Rectangle recTabMonitorErrorBit9;
        
        #line default
        #line hidden
        
        
        #line 428 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Label lTabMonitorErrorBit9;
        
        #line default
        #line hidden
        
        
        #line 429 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Shapes.Rectangle recTabMonitorErrorBit10;
        
        #line default
        #line hidden
        
        
        #line 430 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Label lTabMonitorErrorBit10;
        
        #line default
        #line hidden
        
        
        #line 432 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Shapes.Rectangle recTabMonitorError2Bit0;
        
        #line default
        #line hidden
        
        
        #line 433 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Label lTabMonitorError2Bit0;
        
        #line default
        #line hidden
        
        
        #line 434 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Shapes.Rectangle recTabMonitorError2Bit1;
        
        #line default
        #line hidden
        
        
        #line 435 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Label lTabMonitorError2Bit1;
        
        #line default
        #line hidden
        
        
        #line 438 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Shapes.Rectangle recTabMonitorError2Bit2;
        
        #line default
        #line hidden
        
        
        #line 439 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Label lTabMonitorError2Bit2;
        
        #line default
        #line hidden
        
        
        #line 440 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Shapes.Rectangle recTabMonitorWarningBit11;
        
        #line default
        #line hidden
        
        
        #line 441 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Label lTabMonitorWarningBit11;
        
        #line default
        #line hidden
        
        
        #line 445 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.TabItem tabiUpload;
        
        #line default
        #line hidden
        
        
        #line 447 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Grid gTabUpload;
        
        #line default
        #line hidden
        
        
        #line 457 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Button btnTabUploadClearLog;
        
        #line default
        #line hidden
        
        
        #line 459 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Shapes.Rectangle rectangle10;
        
        #line default
        #line hidden
        
        
        #line 462 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Shapes.Rectangle rectangle9;
        
        #line default
        #line hidden
        
        
        #line 465 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Shapes.Rectangle rectangle8;
        
        #line default
        #line hidden
        
        
        #line 468 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Shapes.Rectangle rectangle2;
        
        #line default
        #line hidden
        
        
        #line 472 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.TextBox tbTabUploadBrowse;
        
        #line default
        #line hidden
        
        
        #line 473 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Button btnTabUploadBrowse;
        
        #line default
        #line hidden
        
        
        #line 474 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Button btnTabUploadUpload;
        
        #line default
        #line hidden
        
        
        #line 475 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Label label5;
        
        #line default
        #line hidden
        
        
        #line 476 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Button btnBreakUpload;
        
        #line default
        #line hidden
        
        
        #line 477 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.CheckBox cbTabUploadBroadcastEnable;
        
        #line default
        #line hidden
        
        
        #line 478 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Label label6;
        
        #line default
        #line hidden
        
        
        #line 479 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Button btnTabUploadAddAddress;
        
        #line default
        #line hidden
        
        
        #line 480 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.TextBox tbTabUploadAddAddress;
        
        #line default
        #line hidden
        
        
        #line 481 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Button btnTabUploadClearAddrList;
        
        #line default
        #line hidden
        
        
        #line 482 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Label label7;
        
        #line default
        #line hidden
        
        
        #line 483 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Label label9;
        
        #line default
        #line hidden
        
        
        #line 484 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Button btnTabUploadSearchDevices;
        
        #line default
        #line hidden
        
        
        #line 485 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Button btnTabUploadSetControlWord;
        
        #line default
        #line hidden
        
        
        #line 486 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.CheckBox cbTabUploadControlWord0;
        
        #line default
        #line hidden
        
        
        #line 487 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.CheckBox cbTabUploadControlWord1;
        
        #line default
        #line hidden
        
        
        #line 488 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.CheckBox cbTabUploadControlWord2;
        
        #line default
        #line hidden
        
        
        #line 489 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.CheckBox cbTabUploadControlWord3;
        
        #line default
        #line hidden
        
        
        #line 490 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.CheckBox cbTabUploadControlWord4;
        
        #line default
        #line hidden
        
        
        #line 491 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.CheckBox cbTabUploadControlWord15;
        
        #line default
        #line hidden
        
        
        #line 492 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Label label8;
        
        #line default
        #line hidden
        
        
        #line 493 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Label label10;
        
        #line default
        #line hidden
        
        
        #line 494 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.ListBox lbTabUploadAddresses;
        
        #line default
        #line hidden
        
        
        #line 495 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.CheckBox cbTabUploadSetControlWordToAll;
        
        #line default
        #line hidden
        
        
        #line 496 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Button btnTabUploadSetVoutSet;
        
        #line default
        #line hidden
        
        
        #line 497 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.TextBox tbTabUploadSetVoutVoltage;
        
        #line default
        #line hidden
        
        
        #line 498 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Label label11;
        
        #line default
        #line hidden
        
        
        #line 499 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.CheckBox cbTabUploadSaveVoutToEeprom;
        
        #line default
        #line hidden
        
        
        #line 500 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Label label12;
        
        #line default
        #line hidden
        
        
        #line 501 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.TextBox tbTabUploadStatusLog;
        
        #line default
        #line hidden
        
        
        #line 502 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.ProgressBar pbarTabUploadProgress;
        
        #line default
        #line hidden
        
        
        #line 509 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.TabItem tabiEEPROM;
        
        #line default
        #line hidden
        
        
        #line 511 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Grid gTabEeprom;
        
        #line default
        #line hidden
        
        
        #line 516 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Button btnTabEepromRead;
        
        #line default
        #line hidden
        
        
        #line 517 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Button btnTabEepromWrite;
        
        #line default
        #line hidden
        
        
        #line 518 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.ListView lvTabEepromEepromData;
        
        #line default
        #line hidden
        
        
        #line 519 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.GridViewColumn GridViewColumnAddress;
        
        #line default
        #line hidden
        
        
        #line 522 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.GridViewColumn GridViewColumnValDec;
        
        #line default
        #line hidden
        
        
        #line 525 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.GridViewColumn GridViewColumnValHex;
        
        #line default
        #line hidden
        
        
        #line 528 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.GridViewColumn GridViewColumnValAscii;
        
        #line default
        #line hidden
        
        
        #line 529 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Button btnTabEepromClear;
        
        #line default
        #line hidden
        
        
        #line 530 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.RadioButton rbTabEepromWriteToInternalAndCustomer;
        
        #line default
        #line hidden
        
        
        #line 531 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.RadioButton rbTabEepromWriteToCustomerOnly;
        
        #line default
        #line hidden
        
        
        #line 532 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Button btnTabEepromImportEepromTable;
        
        #line default
        #line hidden
        
        
        #line 533 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Button btnTabEepromExportEepromTable;
        
        #line default
        #line hidden
        
        
        #line 540 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.TabItem tabiCalibration;
        
        #line default
        #line hidden
        
        
        #line 542 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Grid gTabCalibration;
        
        #line default
        #line hidden
        
        
        #line 552 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Button btnTabCalibrationReadData;
        
        #line default
        #line hidden
        
        
        #line 553 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.TextBox tbTabCalibrationCalibVal0;
        
        #line default
        #line hidden
        
        
        #line 554 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.TextBox tbTabCalibrationCalibVal1;
        
        #line default
        #line hidden
        
        
        #line 555 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.TextBox tbTabCalibrationCalibVal2;
        
        #line default
        #line hidden
        
        
        #line 556 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.TextBox tbTabCalibrationCalibVal3;
        
        #line default
        #line hidden
        
        
        #line 557 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.TextBox tbTabCalibrationCalibVal4;
        
        #line default
        #line hidden
        
        
        #line 558 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.TextBox tbTabCalibrationCalibVal5;
        
        #line default
        #line hidden
        
        
        #line 559 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.TextBox tbTabCalibrationCalibVal6;
        
        #line default
        #line hidden
        
        
        #line 560 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.TextBox tbTabCalibrationCalibVal7;
        
        #line default
        #line hidden
        
        
        #line 561 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.TextBox tbTabCalibrationCalibVal8;
        
        #line default
        #line hidden
        
        
        #line 562 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.TextBox tbTabCalibrationCalibVal9;
        
        #line default
        #line hidden
        
        
        #line 563 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.TextBox tbTabCalibrationCalibVal10;
        
        #line default
        #line hidden
        
        
        #line 564 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.TextBox tbTabCalibrationCalibVal11;
        
        #line default
        #line hidden
        
        
        #line 565 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.TextBox tbTabCalibrationCalibVal12;
        
        #line default
        #line hidden
        
        
        #line 566 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.TextBox tbTabCalibrationCalibVal13;
        
        #line default
        #line hidden
        
        
        #line 567 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.TextBox tbTabCalibrationCalibVal14;
        
        #line default
        #line hidden
        
        
        #line 568 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.TextBox tbTabCalibrationCalibVal15;
        
        #line default
        #line hidden
        
        
        #line 569 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Label lTabCalibrationCalibVal0;
        
        #line default
        #line hidden
        
        
        #line 570 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Button btnTabCalibrationWriteToEeprom;
        
        #line default
        #line hidden
        
        
        #line 571 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Button btnTabCalibrationWriteCalibVal0;
        
        #line default
        #line hidden
        
        
        #line 572 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Button btnTabCalibrationWriteCalibVal1;
        
        #line default
        #line hidden
        
        
        #line 573 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Button btnTabCalibrationWriteCalibVal2;
        
        #line default
        #line hidden
        
        
        #line 574 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Button btnTabCalibrationWriteCalibVal3;
        
        #line default
        #line hidden
        
        
        #line 575 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Button btnTabCalibrationWriteCalibVal4;
        
        #line default
        #line hidden
        
        
        #line 576 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Button btnTabCalibrationWriteCalibVal5;
        
        #line default
        #line hidden
        
        
        #line 577 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Button btnTabCalibrationWriteCalibVal6;
        
        #line default
        #line hidden
        
        
        #line 578 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Button btnTabCalibrationWriteCalibVal7;
        
        #line default
        #line hidden
        
        
        #line 579 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Button btnTabCalibrationWriteCalibVal8;
        
        #line default
        #line hidden
        
        
        #line 580 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Button btnTabCalibrationWriteCalibVal9;
        
        #line default
        #line hidden
        
        
        #line 581 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Button btnTabCalibrationWriteCalibVal11;
        
        #line default
        #line hidden
        
        
        #line 582 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Button btnTabCalibrationWriteCalibVal10;
        
        #line default
        #line hidden
        
        
        #line 583 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Button btnTabCalibrationWriteCalibVal12;
        
        #line default
        #line hidden
        
        
        #line 584 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Button btnTabCalibrationWriteCalibVal15;
        
        #line default
        #line hidden
        
        
        #line 585 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Button btnTabCalibrationWriteCalibVal14;
        
        #line default
        #line hidden
        
        
        #line 586 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Label lTabCalibrationCalibVal1;
        
        #line default
        #line hidden
        
        
        #line 587 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Label lTabCalibrationCalibVal2;
        
        #line default
        #line hidden
        
        
        #line 588 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Label lTabCalibrationCalibVal3;
        
        #line default
        #line hidden
        
        
        #line 589 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Label lTabCalibrationCalibVal4;
        
        #line default
        #line hidden
        
        
        #line 590 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Label lTabCalibrationCalibVal5;
        
        #line default
        #line hidden
        
        
        #line 591 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Label lTabCalibrationCalibVal6;
        
        #line default
        #line hidden
        
        
        #line 592 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Label lTabCalibrationCalibVal7;
        
        #line default
        #line hidden
        
        
        #line 593 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Label lTabCalibrationCalibVal8;
        
        #line default
        #line hidden
        
        
        #line 594 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Label lTabCalibrationCalibVal9;
        
        #line default
        #line hidden
        
        
        #line 595 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Label lTabCalibrationCalibVal10;
        
        #line default
        #line hidden
        
        
        #line 596 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Label lTabCalibrationCalibVal11;
        
        #line default
        #line hidden
        
        
        #line 597 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Label lTabCalibrationCalibVal12;
        
        #line default
        #line hidden
        
        
        #line 598 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Button btnTabCalibrationWriteCalibVal13;
        
        #line default
        #line hidden
        
        
        #line 599 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Label lTabCalibrationCalibVal13;
        
        #line default
        #line hidden
        
        
        #line 600 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Button btnTabCalibrationWriteAll;
        
        #line default
        #line hidden
        
        
        #line 601 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Button btnTabCalibrationWriteDefault;
        
        #line default
        #line hidden
        
        
        #line 602 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.TextBox tbTabCalibrationCalibValDefault0;
        
        #line default
        #line hidden
        
        
        #line 603 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.TextBox tbTabCalibrationCalibValDefault1;
        
        #line default
        #line hidden
        
        
        #line 604 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.TextBox tbTabCalibrationCalibValDefault2;
        
        #line default
        #line hidden
        
        
        #line 605 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.TextBox tbTabCalibrationCalibValDefault3;
        
        #line default
        #line hidden
        
        
        #line 606 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.TextBox tbTabCalibrationCalibValDefault4;
        
        #line default
        #line hidden
        
        
        #line 607 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.TextBox tbTabCalibrationCalibValDefault5;
        
        #line default
        #line hidden
        
        
        #line 608 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.TextBox tbTabCalibrationCalibValDefault6;
        
        #line default
        #line hidden
        
        
        #line 609 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.TextBox tbTabCalibrationCalibValDefault7;
        
        #line default
        #line hidden
        
        
        #line 610 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.TextBox tbTabCalibrationCalibValDefault8;
        
        #line default
        #line hidden
        
        
        #line 611 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.TextBox tbTabCalibrationCalibValDefault9;
        
        #line default
        #line hidden
        
        
        #line 612 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.TextBox tbTabCalibrationCalibValDefault10;
        
        #line default
        #line hidden
        
        
        #line 613 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.TextBox tbTabCalibrationCalibValDefault11;
        
        #line default
        #line hidden
        
        
        #line 614 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.TextBox tbTabCalibrationCalibValDefault12;
        
        #line default
        #line hidden
        
        
        #line 615 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.TextBox tbTabCalibrationCalibValDefault13;
        
        #line default
        #line hidden
        
        
        #line 616 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.TextBox tbTabCalibrationCalibValDefault14;
        
        #line default
        #line hidden
        
        
        #line 617 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.TextBox tbTabCalibrationCalibValDefault15;
        
        #line default
        #line hidden
        
        
        #line 618 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Label label37;
        
        #line default
        #line hidden
        
        
        #line 619 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Label label48;
        
        #line default
        #line hidden
        
        
        #line 620 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Label label49;
        
        #line default
        #line hidden
        
        
        #line 621 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Label label50;
        
        #line default
        #line hidden
        
        
        #line 622 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Label lTabCalibrationCalibVal14;
        
        #line default
        #line hidden
        
        
        #line 623 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Label lTabCalibrationCalibVal15;
        
        #line default
        #line hidden
        
        
        #line 624 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Button btnTabEnableCalibrationMode;
        
        #line default
        #line hidden
        
        
        #line 626 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Shapes.Rectangle recTabCalibrationStatusBit0;
        
        #line default
        #line hidden
        
        
        #line 627 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Label lTabCalibrationStatusBit0;
        
        #line default
        #line hidden
        
        
        #line 631 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.TabItem tabiDebug;
        
        #line default
        #line hidden
        
        
        #line 633 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Grid gTabDebug;
        
        #line default
        #line hidden
        
        
        #line 636 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Shapes.Rectangle rectangle1;
        
        #line default
        #line hidden
        
        
        #line 638 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Shapes.Rectangle rectangle5;
        
        #line default
        #line hidden
        
        
        #line 649 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Shapes.Rectangle recTabDebugStatusBit0;
        
        #line default
        #line hidden
        
        
        #line 650 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Shapes.Rectangle recTabDebugStatusBit1;
        
        #line default
        #line hidden
        
        
        #line 651 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Shapes.Rectangle recTabDebugStatusBit2;
        
        #line default
        #line hidden
        
        
        #line 652 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Shapes.Rectangle recTabDebugStatusBit3;
        
        #line default
        #line hidden
        
        
        #line 653 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Shapes.Rectangle recTabDebugStatusBit4;
        
        #line default
        #line hidden
        
        
        #line 654 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Shapes.Rectangle recTabDebugStatusBit5;
        
        #line default
        #line hidden
        
        
        #line 655 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Shapes.Rectangle recTabDebugStatusBit6;
        
        #line default
        #line hidden
        
        
        #line 656 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Shapes.Rectangle recTabDebugStatusBit7;
        
        #line default
        #line hidden
        
        
        #line 657 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Shapes.Rectangle recTabDebugStatusBit8;
        
        #line default
        #line hidden
        
        
        #line 658 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Shapes.Rectangle recTabDebugStatusBit9;
        
        #line default
        #line hidden
        
        
        #line 659 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Shapes.Rectangle recTabDebugStatusBit10;
        
        #line default
        #line hidden
        
        
        #line 660 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Shapes.Rectangle recTabDebugStatusBit11;
        
        #line default
        #line hidden
        
        
        #line 661 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Shapes.Rectangle recTabDebugStatusBit12;
        
        #line default
        #line hidden
        
        
        #line 662 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Shapes.Rectangle recTabDebugStatusBit13;
        
        #line default
        #line hidden
        
        
        #line 663 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Shapes.Rectangle recTabDebugStatusBit14;
        
        #line default
        #line hidden
        
        
        #line 664 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Shapes.Rectangle recTabDebugStatusBit15;
        
        #line default
        #line hidden
        
        
        #line 665 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Shapes.Rectangle recTabDebugStatusBit16;
        
        #line default
        #line hidden
        
        
        #line 666 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Shapes.Rectangle recTabDebugStatusBit17;
        
        #line default
        #line hidden
        
        
        #line 667 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Shapes.Rectangle recTabDebugStatusBit18;
        
        #line default
        #line hidden
        
        
        #line 668 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Shapes.Rectangle recTabDebugStatusBit19;
        
        #line default
        #line hidden
        
        
        #line 669 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Shapes.Rectangle recTabDebugStatusBit20;
        
        #line default
        #line hidden
        
        
        #line 670 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Shapes.Rectangle recTabDebugStatusBit21;
        
        #line default
        #line hidden
        
        
        #line 671 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Shapes.Rectangle recTabDebugStatusBit23;
        
        #line default
        #line hidden
        
        
        #line 672 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Shapes.Rectangle recTabDebugStatusBit24;
        
        #line default
        #line hidden
        
        
        #line 673 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Shapes.Rectangle recTabDebugStatusBit25;
        
        #line default
        #line hidden
        
        
        #line 674 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Shapes.Rectangle recTabDebugStatusBit26;
        
        #line default
        #line hidden
        
        
        #line 675 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Shapes.Rectangle recTabDebugStatusBit27;
        
        #line default
        #line hidden
        
        
        #line 676 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Shapes.Rectangle recTabDebugStatusBit28;
        
        #line default
        #line hidden
        
        
        #line 677 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Shapes.Rectangle recTabDebugStatusBit29;
        
        #line default
        #line hidden
        
        
        #line 678 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Shapes.Rectangle recTabDebugStatusBit30;
        
        #line default
        #line hidden
        
        
        #line 679 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Shapes.Rectangle recTabDebugStatusBit31;
        
        #line default
        #line hidden
        
        
        #line 680 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Shapes.Rectangle recTabDebugStatusBit32;
        
        #line default
        #line hidden
        
        
        #line 681 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Shapes.Rectangle recTabDebugStatusBit33;
        
        #line default
        #line hidden
        
        
        #line 682 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Shapes.Rectangle recTabDebugStatusBit34;
        
        #line default
        #line hidden
        
        
        #line 683 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Shapes.Rectangle recTabDebugStatusBit35;
        
        #line default
        #line hidden
        
        
        #line 684 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Shapes.Rectangle recTabDebugStatusBit36;
        
        #line default
        #line hidden
        
        
        #line 685 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Shapes.Rectangle recTabDebugStatusBit37;
        
        #line default
        #line hidden
        
        
        #line 686 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Shapes.Rectangle recTabDebugStatusBit38;
        
        #line default
        #line hidden
        
        
        #line 687 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Shapes.Rectangle recTabDebugStatusBit39;
        
        #line default
        #line hidden
        
        
        #line 688 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Shapes.Rectangle recTabDebugStatusBit40;
        
        #line default
        #line hidden
        
        
        #line 689 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Shapes.Rectangle recTabDebugStatusBit41;
        
        #line default
        #line hidden
        
        
        #line 690 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Shapes.Rectangle recTabDebugStatusBit42;
        
        #line default
        #line hidden
        
        
        #line 691 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Shapes.Rectangle recTabDebugStatusBit43;
        
        #line default
        #line hidden
        
        
        #line 692 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Shapes.Rectangle recTabDebugStatusBit44;
        
        #line default
        #line hidden
        
        
        #line 693 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Shapes.Rectangle recTabDebugStatusBit45;
        
        #line default
        #line hidden
        
        
        #line 694 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Shapes.Rectangle recTabDebugStatusBit46;
        
        #line default
        #line hidden
        
        
        #line 695 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Label lTabDebugStatusBit2;
        
        #line default
        #line hidden
        
        
        #line 696 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Label lTabDebugStatusBit1;
        
        #line default
        #line hidden
        
        
        #line 697 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Label lTabDebugStatusBit0;
        
        #line default
        #line hidden
        
        
        #line 698 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Label lTabDebugStatusBit3;
        
        #line default
        #line hidden
        
        
        #line 699 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Label lTabDebugStatusBit4;
        
        #line default
        #line hidden
        
        
        #line 700 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Label lTabDebugStatusBit5;
        
        #line default
        #line hidden
        
        
        #line 701 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Label lTabDebugStatusBit6;
        
        #line default
        #line hidden
        
        
        #line 702 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Label lTabDebugStatusBit7;
        
        #line default
        #line hidden
        
        
        #line 703 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Label lTabDebugStatusBit8;
        
        #line default
        #line hidden
        
        
        #line 704 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Label lTabDebugStatusBit9;
        
        #line default
        #line hidden
        
        
        #line 705 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Label lTabDebugStatusBit10;
        
        #line default
        #line hidden
        
        
        #line 706 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Label lTabDebugStatusBit11;
        
        #line default
        #line hidden
        
        
        #line 707 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Label lTabDebugStatusBit12;
        
        #line default
        #line hidden
        
        
        #line 708 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Label lTabDebugStatusBit13;
        
        #line default
        #line hidden
        
        
        #line 709 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Label lTabDebugStatusBit14;
        
        #line default
        #line hidden
        
        
        #line 710 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Label lTabDebugStatusBit15;
        
        #line default
        #line hidden
        
        
        #line 711 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Label label1;
        
        #line default
        #line hidden
        
        
        #line 712 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Label label4;
        
        #line default
        #line hidden
        
        
        #line 713 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Label label2;
        
        #line default
        #line hidden
        
        
        #line 714 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Label label3;
        
        #line default
        #line hidden
        
        
        #line 715 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Label lTabDebugStatusBit16;
        
        #line default
        #line hidden
        
        
        #line 716 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Label lTabDebugStatusBit17;
        
        #line default
        #line hidden
        
        
        #line 717 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Label lTabDebugStatusBit18;
        
        #line default
        #line hidden
        
        
        #line 718 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Label lTabDebugStatusBit19;
        
        #line default
        #line hidden
        
        
        #line 719 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Label lTabDebugStatusBit20;
        
        #line default
        #line hidden
        
        
        #line 720 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Label lTabDebugStatusBit21;
        
        #line default
        #line hidden
        
        
        #line 721 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Label lTabDebugStatusBit23;
        
        #line default
        #line hidden
        
        
        #line 722 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Label lTabDebugStatusBit24;
        
        #line default
        #line hidden
        
        
        #line 723 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Label lTabDebugStatusBit25;
        
        #line default
        #line hidden
        
        
        #line 724 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Label lTabDebugStatusBit26;
        
        #line default
        #line hidden
        
        
        #line 725 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Label lTabDebugStatusBit27;
        
        #line default
        #line hidden
        
        
        #line 726 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Label lTabDebugStatusBit28;
        
        #line default
        #line hidden
        
        
        #line 727 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Label lTabDebugStatusBit29;
        
        #line default
        #line hidden
        
        
        #line 728 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Label lTabDebugStatusBit30;
        
        #line default
        #line hidden
        
        
        #line 729 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Label lTabDebugStatusBit31;
        
        #line default
        #line hidden
        
        
        #line 730 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Label lTabDebugStatusBit32;
        
        #line default
        #line hidden
        
        
        #line 731 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Label lTabDebugStatusBit33;
        
        #line default
        #line hidden
        
        
        #line 732 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Label lTabDebugStatusBit34;
        
        #line default
        #line hidden
        
        
        #line 733 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Label lTabDebugStatusBit35;
        
        #line default
        #line hidden
        
        
        #line 734 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Label lTabDebugStatusBit36;
        
        #line default
        #line hidden
        
        
        #line 735 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Label lTabDebugStatusBit37;
        
        #line default
        #line hidden
        
        
        #line 736 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Label lTabDebugStatusBit38;
        
        #line default
        #line hidden
        
        
        #line 737 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Label lTabDebugStatusBit39;
        
        #line default
        #line hidden
        
        
        #line 738 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Label lTabDebugStatusBit40;
        
        #line default
        #line hidden
        
        
        #line 739 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Label lTabDebugStatusBit41;
        
        #line default
        #line hidden
        
        
        #line 740 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Label lTabDebugStatusBit42;
        
        #line default
        #line hidden
        
        
        #line 741 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Label lTabDebugStatusBit43;
        
        #line default
        #line hidden
        
        
        #line 742 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Label lTabDebugStatusBit44;
        
        #line default
        #line hidden
        
        
        #line 743 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Label lTabDebugStatusBit45;
        
        #line default
        #line hidden
        
        
        #line 744 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Label lTabDebugStatusBit46;
        
        #line default
        #line hidden
        
        
        #line 745 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Shapes.Rectangle recTabDebugStatusBit22;
        
        #line default
        #line hidden
        
        
        #line 746 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Label lTabDebugStatusBit22;
        
        #line default
        #line hidden
        
        
        #line 747 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Label label51;
        
        #line default
        #line hidden
        
        
        #line 749 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Shapes.Rectangle rectangle3;
        
        #line default
        #line hidden
        
        
        #line 750 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Label label52;
        
        #line default
        #line hidden
        
        
        #line 751 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Shapes.Rectangle rectangle4;
        
        #line default
        #line hidden
        
        
        #line 752 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Label label53;
        
        #line default
        #line hidden
        
        
        #line 753 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Label label54;
        
        #line default
        #line hidden
        
        
        #line 754 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Label label56;
        
        #line default
        #line hidden
        
        
        #line 755 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Shapes.Rectangle rectangle6;
        
        #line default
        #line hidden
        
        
        #line 756 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Label label57;
        
        #line default
        #line hidden
        
        
        #line 757 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Shapes.Rectangle rectangle7;
        
        #line default
        #line hidden
        
        
        #line 758 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Label label58;
        
        #line default
        #line hidden
        
        
        #line 759 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Label label59;
        
        #line default
        #line hidden
        
        
        #line 760 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Border border6;
        
        #line default
        #line hidden
        
        
        #line 761 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Canvas canvas4;
        
        #line default
        #line hidden
        
        
        #line 764 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Label label17;
        
        #line default
        #line hidden
        
        
        #line 765 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.ComboBox cbTabDebugReadInterval;
        
        #line default
        #line hidden
        
        
        #line 766 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Button btnTabDebugRead;
        
        #line default
        #line hidden
        
        
        #line 768 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Shapes.Rectangle recTabDebugStatusBit47;
        
        #line default
        #line hidden
        
        
        #line 769 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Label lTabDebugStatusBit47;
        
        #line default
        #line hidden
        
        
        #line 772 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Border border7;
        
        #line default
        #line hidden
        
        
        #line 775 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Canvas canvas5;
        
        #line default
        #line hidden
        
        
        #line 776 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Button btnTabDebugSetInhibitMode;
        
        #line default
        #line hidden
        
        
        #line 777 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Button btnTabDebugSeStandByMode;
        
        #line default
        #line hidden
        
        
        #line 778 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Button btnTabDebugSet2PhaseMode;
        
        #line default
        #line hidden
        
        
        #line 779 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Button btnTabDebugSaveConfigMode;
        
        #line default
        #line hidden
        
        
        #line 780 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Button btnTabDebugSetVoltage;
        
        #line default
        #line hidden
        
        
        #line 781 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.TextBox tbTabDebugSetVoltage;
        
        #line default
        #line hidden
        
        
        #line 782 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Label label32;
        
        #line default
        #line hidden
        
        
        #line 783 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Button btnTabDebugSeStandByModeAllPS;
        
        #line default
        #line hidden
        
        
        #line 784 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Button btnTabDebugClearErrors;
        
        #line default
        #line hidden
        
        
        #line 785 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Button btnTabDebugSetOVP;
        
        #line default
        #line hidden
        
        
        #line 788 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Border border8;
        
        #line default
        #line hidden
        
        
        #line 791 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Canvas canvas6;
        
        #line default
        #line hidden
        
        
        #line 792 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Label label72;
        
        #line default
        #line hidden
        
        
        #line 793 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Label label73;
        
        #line default
        #line hidden
        
        
        #line 794 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Label label74;
        
        #line default
        #line hidden
        
        
        #line 795 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Label label75;
        
        #line default
        #line hidden
        
        
        #line 796 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Label label76;
        
        #line default
        #line hidden
        
        
        #line 797 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Label label77;
        
        #line default
        #line hidden
        
        
        #line 798 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Label label78;
        
        #line default
        #line hidden
        
        
        #line 799 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Label label79;
        
        #line default
        #line hidden
        
        
        #line 800 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Label label80;
        
        #line default
        #line hidden
        
        
        #line 801 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Label label81;
        
        #line default
        #line hidden
        
        
        #line 802 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Label label82;
        
        #line default
        #line hidden
        
        
        #line 803 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Label label83;
        
        #line default
        #line hidden
        
        
        #line 804 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Label label84;
        
        #line default
        #line hidden
        
        
        #line 805 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Label label85;
        
        #line default
        #line hidden
        
        
        #line 806 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.TextBox tbTabDebugVinL1;
        
        #line default
        #line hidden
        
        
        #line 807 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.TextBox tbTabDebugVinL2;
        
        #line default
        #line hidden
        
        
        #line 808 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.TextBox tbTabDebugVinL3;
        
        #line default
        #line hidden
        
        
        #line 809 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.TextBox tbTabDebugTamb;
        
        #line default
        #line hidden
        
        
        #line 810 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.TextBox tbTabDebugFreqL3;
        
        #line default
        #line hidden
        
        
        #line 811 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.TextBox tbTabDebugFreqL2;
        
        #line default
        #line hidden
        
        
        #line 812 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.TextBox tbTabDebugFreqL1;
        
        #line default
        #line hidden
        
        
        #line 813 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.TextBox tbTabDebugVout;
        
        #line default
        #line hidden
        
        
        #line 814 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.TextBox tbTabDebugIout;
        
        #line default
        #line hidden
        
        
        #line 815 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.TextBox tbTabDebugPout;
        
        #line default
        #line hidden
        
        
        #line 816 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.TextBox tbTabDebugVint;
        
        #line default
        #line hidden
        
        
        #line 817 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.TextBox tbTabDebugVref;
        
        #line default
        #line hidden
        
        
        #line 818 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.TextBox tbTabDebugTsec;
        
        #line default
        #line hidden
        
        
        #line 819 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Shapes.Rectangle recTabDebugStatusBit59;
        
        #line default
        #line hidden
        
        
        #line 820 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Label lTabDebugStatusBit59;
        
        #line default
        #line hidden
        
        
        #line 821 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Shapes.Rectangle recTabDebugStatusBit60;
        
        #line default
        #line hidden
        
        
        #line 822 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Label lTabDebugStatusBit60;
        
        #line default
        #line hidden
        
        
        #line 823 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Shapes.Rectangle recTabDebugStatusBit61;
        
        #line default
        #line hidden
        
        
        #line 824 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Label lTabDebugStatusBit61;
        
        #line default
        #line hidden
        
        
        #line 825 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Shapes.Rectangle recTabDebugStatusBit62;
        
        #line default
        #line hidden
        
        
        #line 826 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Label lTabDebugStatusBit62;
        
        #line default
        #line hidden
        
        
        #line 829 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Label lSetGPIOpin;
        
        #line default
        #line hidden
        
        
        #line 830 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Label lSelectGPIO;
        
        #line default
        #line hidden
        
        
        #line 831 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.ComboBox cbGpioPin;
        
        #line default
        #line hidden
        
        
        #line 832 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.ComboBox cbGpioValue;
        
        #line default
        #line hidden
        
        
        #line 834 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Label lValue;
        
        #line default
        #line hidden
        
        
        #line 835 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Label lPortTitle;
        
        #line default
        #line hidden
        
        
        #line 836 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Button btnGPIOsSet;
        
        #line default
        #line hidden
        
        
        #line 837 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Label lReadGPIOsStatus;
        
        #line default
        #line hidden
        
        
        #line 840 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Shapes.Rectangle rectPin0;
        
        #line default
        #line hidden
        
        
        #line 841 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Shapes.Rectangle rectPin1;
        
        #line default
        #line hidden
        
        
        #line 842 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Shapes.Rectangle rectPin2;
        
        #line default
        #line hidden
        
        
        #line 843 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Shapes.Rectangle rectPin3;
        
        #line default
        #line hidden
        
        
        #line 844 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Shapes.Rectangle rectPin4;
        
        #line default
        #line hidden
        
        
        #line 845 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Shapes.Rectangle rectPin5;
        
        #line default
        #line hidden
        
        
        #line 846 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Shapes.Rectangle rectPin6;
        
        #line default
        #line hidden
        
        
        #line 847 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Shapes.Rectangle rectPin7;
        
        #line default
        #line hidden
        
        
        #line 848 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Shapes.Rectangle rectPin8;
        
        #line default
        #line hidden
        
        
        #line 849 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Shapes.Rectangle rectPin9;
        
        #line default
        #line hidden
        
        
        #line 850 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Shapes.Rectangle rectPin10;
        
        #line default
        #line hidden
        
        
        #line 851 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Shapes.Rectangle rectPin11;
        
        #line default
        #line hidden
        
        
        #line 852 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Shapes.Rectangle rectPin12;
        
        #line default
        #line hidden
        
        
        #line 853 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Shapes.Rectangle rectPin13;
        
        #line default
        #line hidden
        
        
        #line 854 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Shapes.Rectangle rectPin14;
        
        #line default
        #line hidden
        
        
        #line 855 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Shapes.Rectangle rectPin15;
        
        #line default
        #line hidden
        
        
        #line 856 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Shapes.Rectangle rectPin16;
        
        #line default
        #line hidden
        
        
        #line 857 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Shapes.Rectangle rectPin17;
        
        #line default
        #line hidden
        
        
        #line 858 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Shapes.Rectangle rectPin18;
        
        #line default
        #line hidden
        
        
        #line 859 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Shapes.Rectangle rectPin19;
        
        #line default
        #line hidden
        
        
        #line 860 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Shapes.Rectangle rectPin20;
        
        #line default
        #line hidden
        
        
        #line 861 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Shapes.Rectangle rectPin21;
        
        #line default
        #line hidden
        
        
        #line 862 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Shapes.Rectangle rectPin22;
        
        #line default
        #line hidden
        
        
        #line 863 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Shapes.Rectangle rectPin23;
        
        #line default
        #line hidden
        
        
        #line 864 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Shapes.Rectangle rectPin24;
        
        #line default
        #line hidden
        
        
        #line 865 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Shapes.Rectangle rectPin25;
        
        #line default
        #line hidden
        
        
        #line 866 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Shapes.Rectangle rectPin26;
        
        #line default
        #line hidden
        
        
        #line 867 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Shapes.Rectangle rectPin27;
        
        #line default
        #line hidden
        
        
        #line 868 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Shapes.Rectangle rectPin28;
        
        #line default
        #line hidden
        
        
        #line 869 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Shapes.Rectangle rectPin29;
        
        #line default
        #line hidden
        
        
        #line 870 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Shapes.Rectangle rectPin30;
        
        #line default
        #line hidden
        
        
        #line 871 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Shapes.Rectangle rectPin31;
        
        #line default
        #line hidden
        
        
        #line 872 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Shapes.Rectangle rectPin32;
        
        #line default
        #line hidden
        
        
        #line 873 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Shapes.Rectangle rectPin33;
        
        #line default
        #line hidden
        
        
        #line 874 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Shapes.Rectangle rectPin34;
        
        #line default
        #line hidden
        
        
        #line 875 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Shapes.Rectangle rectPin35;
        
        #line default
        #line hidden
        
        
        #line 876 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Shapes.Rectangle rectPin36;
        
        #line default
        #line hidden
        
        
        #line 877 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Shapes.Rectangle rectPin37;
        
        #line default
        #line hidden
        
        
        #line 878 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Shapes.Rectangle rectPin38;
        
        #line default
        #line hidden
        
        
        #line 879 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Shapes.Rectangle rectPin39;
        
        #line default
        #line hidden
        
        
        #line 880 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Shapes.Rectangle rectPin40;
        
        #line default
        #line hidden
        
        
        #line 881 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Shapes.Rectangle rectPin41;
        
        #line default
        #line hidden
        
        
        #line 882 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Label lGPIO0;
        
        #line default
        #line hidden
        
        
        #line 883 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Label lGPIO1;
        
        #line default
        #line hidden
        
        
        #line 884 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Label lGPIO2;
        
        #line default
        #line hidden
        
        
        #line 885 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Label lGPIO3;
        
        #line default
        #line hidden
        
        
        #line 886 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Label lGPIO4;
        
        #line default
        #line hidden
        
        
        #line 887 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Label lGPIO5;
        
        #line default
        #line hidden
        
        
        #line 888 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Label lGPIO6;
        
        #line default
        #line hidden
        
        
        #line 889 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Label lGPIO7;
        
        #line default
        #line hidden
        
        
        #line 890 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Label lGPIO8;
        
        #line default
        #line hidden
        
        
        #line 891 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Label lGPIO9;
        
        #line default
        #line hidden
        
        
        #line 892 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Label lGPIO10;
        
        #line default
        #line hidden
        
        
        #line 893 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Label lGPIO11;
        
        #line default
        #line hidden
        
        
        #line 894 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Label lGPIO12;
        
        #line default
        #line hidden
        
        
        #line 895 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Label lGPIO13;
        
        #line default
        #line hidden
        
        
        #line 896 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Label lGPIO14;
        
        #line default
        #line hidden
        
        
        #line 897 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Label lGPIO15;
        
        #line default
        #line hidden
        
        
        #line 898 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Label lGPIO16;
        
        #line default
        #line hidden
        
        
        #line 899 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Label lGPIO17;
        
        #line default
        #line hidden
        
        
        #line 900 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Label lGPIO18;
        
        #line default
        #line hidden
        
        
        #line 901 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Label lGPIO19;
        
        #line default
        #line hidden
        
        
        #line 902 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Label lGPIO20;
        
        #line default
        #line hidden
        
        
        #line 903 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Label lGPIO21;
        
        #line default
        #line hidden
        
        
        #line 904 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Label lGPIO22;
        
        #line default
        #line hidden
        
        
        #line 905 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Label lGPIO23;
        
        #line default
        #line hidden
        
        
        #line 906 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Label lGPIO24;
        
        #line default
        #line hidden
        
        
        #line 907 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Label lGPIO25;
        
        #line default
        #line hidden
        
        
        #line 908 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Label lGPIO26;
        
        #line default
        #line hidden
        
        
        #line 909 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Label lGPIO27;
        
        #line default
        #line hidden
        
        
        #line 910 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Label lGPIO28;
        
        #line default
        #line hidden
        
        
        #line 911 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Label lGPIO29;
        
        #line default
        #line hidden
        
        
        #line 912 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Label lGPIO30;
        
        #line default
        #line hidden
        
        
        #line 913 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Label lGPIO31;
        
        #line default
        #line hidden
        
        
        #line 914 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Label lGPIO32;
        
        #line default
        #line hidden
        
        
        #line 915 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Label lGPIO33;
        
        #line default
        #line hidden
        
        
        #line 916 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Label lGPIO34;
        
        #line default
        #line hidden
        
        
        #line 917 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Label lGPIO35;
        
        #line default
        #line hidden
        
        
        #line 918 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Label lGPIO36;
        
        #line default
        #line hidden
        
        
        #line 919 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Label lGPIO37;
        
        #line default
        #line hidden
        
        
        #line 920 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Label lGPIO38;
        
        #line default
        #line hidden
        
        
        #line 921 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Label lGPIO39;
        
        #line default
        #line hidden
        
        
        #line 922 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Label lGPIO40;
        
        #line default
        #line hidden
        
        
        #line 923 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Label lGPIO41;
        
        #line default
        #line hidden
        
        
        #line 924 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Button btnGPIOsRead;
        
        #line default
        #line hidden
        
        
        #line 925 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Button btnDebugEnableAllow;
        
        #line default
        #line hidden
        
        #line 927 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.TabItem tabiGPIOs;
        
        #line default
        #line hidden
        
        
        #line 932 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Grid testGrid;
        
        #line default
        #line hidden
        
        
        #line 933 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.ColumnDefinition first;
        
        #line default
        #line hidden
        
        
        #line 935 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.ColumnDefinition second;
        
        #line default
        #line hidden
        
        
        #line 938 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
        internal System.Windows.Controls.Button newButton;
        
        #line default
        #line hidden
        
        private bool _contentLoaded;
        
        /// <summary>
        /// InitializeComponent
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent() {
            if (_contentLoaded) {
                return;
            }
            _contentLoaded = true;
            System.Uri resourceLocater = new System.Uri("/GardeRex_Utility;component/lorvovel/ucdevice_lorvovel.xaml", System.UriKind.Relative);
            
            #line 1 "..\..\..\SPTLIEB\ucDevice_LORVOVEL.xaml"
            System.Windows.Application.LoadComponent(this, resourceLocater);
            
            #line default
            #line hidden
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId)
            {
            case 1:
            this.ucDeviceControl = ((GardeRex_Utility.LORVOVEL.ucDevice_LORVOVEL)(target));
            this.ucDeviceControl.Loaded += new System.Windows.RoutedEventHandler(this.ucDeviceControl_Loaded);
            return;
            case 2:
            this.tcDeviceControlTabs = ((System.Windows.Controls.TabControl)(target));
            return;
            case 3:
            this.tabiInfo = ((System.Windows.Controls.TabItem)(target));
            return;
            case 4:
            this.grid1 = ((System.Windows.Controls.Grid)(target));
            return;
            case 5:
            this.btnTabInfoAddrReset = ((System.Windows.Controls.Button)(target));
            this.btnTabInfoAddrReset.Click += new System.Windows.RoutedEventHandler(this.btnTabInfoAddrReset_Click);
            return;
            case 6:
            this.btnTabInfoAddrSet = ((System.Windows.Controls.Button)(target));
            this.btnTabInfoAddrSet.Click += new System.Windows.RoutedEventHandler(this.btnTabInfoAddrSet_Click);
            return;
            case 7:
            this.tbtabInfoNewAddr = ((System.Windows.Controls.TextBox)(target));
            return;
            case 8:
            this.btnTabInfoReadFWrev = ((System.Windows.Controls.Button)(target));
            this.btnTabInfoReadFWrev.Click += new System.Windows.RoutedEventHandler(this.btnTabInfoReadFWrev_Click);
            return;
            case 9:
            this.tbTabInfoFWrev = ((System.Windows.Controls.TextBox)(target));
            return;
            case 10:
            this.label22 = ((System.Windows.Controls.Label)(target));
            return;
            case 11:
            this.border4 = ((System.Windows.Controls.Border)(target));
            return;
            case 12:
            this.label44 = ((System.Windows.Controls.Label)(target));
            return;
            case 13:
            this.border5 = ((System.Windows.Controls.Border)(target));
            return;
            case 14:
            this.imgTabInfoDeviceImage = ((System.Windows.Controls.Image)(target));
            return;
            case 15:
            this.label45 = ((System.Windows.Controls.Label)(target));
            return;
            case 16:
            this.label46 = ((System.Windows.Controls.Label)(target));
            return;
            case 17:
            this.tbtabInfoAddr = ((System.Windows.Controls.TextBox)(target));
            this.tbtabInfoAddr.TextChanged += new System.Windows.Controls.TextChangedEventHandler(this.tbtabInfoAddr_TextChanged);
            return;
            case 18:
            this.textBlock1 = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 19:
            this.tbTabInfoDeviceInformation = ((System.Windows.Controls.TextBox)(target));
            return;
            case 20:
            this.label16 = ((System.Windows.Controls.Label)(target));
            return;
            case 21:
            this.label47 = ((System.Windows.Controls.Label)(target));
            return;
            case 22:
            this.lTabInfoLogToFile = ((System.Windows.Controls.Label)(target));
            return;
            case 23:
            this.tbTabInfoLogFile = ((System.Windows.Controls.TextBox)(target));
            return;
            case 24:
            this.btnTabInfoLogFileBrowse = ((System.Windows.Controls.Button)(target));
            this.btnTabInfoLogFileBrowse.Click += new System.Windows.RoutedEventHandler(this.btnTabInfoLogFileBrowse_Click);
            return;
            case 25:
            this.btnTabInfoEnableLog = ((System.Windows.Controls.Button)(target));
            this.btnTabInfoEnableLog.Click += new System.Windows.RoutedEventHandler(this.btnTabInfoEnableLog_Click);
            return;
            case 26:
            this.lTabInfoLogEnabled = ((System.Windows.Controls.Label)(target));
            return;
            case 27:
            this.tabiMonitor = ((System.Windows.Controls.TabItem)(target));
            return;
            case 28:
            this.gridTabMonitor = ((System.Windows.Controls.Grid)(target));
            return;
            case 29:
            this.border2 = ((System.Windows.Controls.Border)(target));
            return;
            case 30:
            this.border3 = ((System.Windows.Controls.Border)(target));
            return;
            case 31:
            this.canvas2 = ((System.Windows.Controls.Canvas)(target));
            return;
            case 32:
            this.btnTabMonitorSetStandByMode = ((System.Windows.Controls.Button)(target));
            this.btnTabMonitorSetStandByMode.Click += new System.Windows.RoutedEventHandler(this.btnTabMonitorSetStandByMode_Click);
            return;
            case 33:
            this.btnTabMonitorSetInhibitMode = ((System.Windows.Controls.Button)(target));
            this.btnTabMonitorSetInhibitMode.Click += new System.Windows.RoutedEventHandler(this.btnTabMonitorSetInhibitMode_Click);
            return;
            case 34:
            this.btnTabMonitorSet2PhaseMode = ((System.Windows.Controls.Button)(target));
            this.btnTabMonitorSet2PhaseMode.Click += new System.Windows.RoutedEventHandler(this.btnTabMonitorSet2PhaseMode_Click);
            return;
            case 35:
            this.btnTabMonitorSetVoltage = ((System.Windows.Controls.Button)(target));
            this.btnTabMonitorSetVoltage.Click += new System.Windows.RoutedEventHandler(this.btnTabMonitorSetVoltage_Click);
            return;
            case 36:
            this.tbTabMonitorSetVoltage = ((System.Windows.Controls.TextBox)(target));
            return;
            case 37:
            this.label42 = ((System.Windows.Controls.Label)(target));
            return;
            case 38:
            this.btnTabMonitorSaveConfigMode = ((System.Windows.Controls.Button)(target));
            this.btnTabMonitorSaveConfigMode.Click += new System.Windows.RoutedEventHandler(this.btnTabMonitorSaveConfigMode_Click);
            return;
            case 39:
            this.btnTabMonitorClearErrors = ((System.Windows.Controls.Button)(target));
            this.btnTabMonitorClearErrors.Click += new System.Windows.RoutedEventHandler(this.btnTabMonitorClearErrors_Click);
            return;
            case 40:
            this.btnTabMonitorSetOVP = ((System.Windows.Controls.Button)(target));
            this.btnTabMonitorSetOVP.Click += new System.Windows.RoutedEventHandler(this.btnTabMonitorSetOVP_Click);
            return;
            case 41:
            this.cbTabMonitor2ndCOM = ((System.Windows.Controls.ComboBox)(target));
            return;
            case 42:
            this.cbTabMonitorEnable2ndComPort = ((System.Windows.Controls.CheckBox)(target));
            this.cbTabMonitorEnable2ndComPort.Checked += new System.Windows.RoutedEventHandler(this.cbTabMonitorEnable2ndComPort_Checked);
            this.cbTabMonitorEnable2ndComPort.Unchecked += new System.Windows.RoutedEventHandler(this.cbTabMonitorEnable2ndComPort_Unchecked);
            return;
            case 43:
            this.btnTabMonitoConnect2ndCOM = ((System.Windows.Controls.Button)(target));
            this.btnTabMonitoConnect2ndCOM.Click += new System.Windows.RoutedEventHandler(this.btnTabMonitoConnect2ndCOM_Click);
            return;
            case 44:
            this.cbTabMonitorSaveVoutToEeprom = ((System.Windows.Controls.CheckBox)(target));
            return;
            case 45:
            this.border1 = ((System.Windows.Controls.Border)(target));
            return;
            case 46:
            this.canvas3 = ((System.Windows.Controls.Canvas)(target));
            return;
            case 47:
            this.btnTabMonitorRead = ((System.Windows.Controls.Button)(target));
            this.btnTabMonitorRead.Click += new System.Windows.RoutedEventHandler(this.btnTabMonitorRead_Click);
            return;
            case 48:
            this.label43 = ((System.Windows.Controls.Label)(target));
            return;
            case 49:
            this.cbTabMonitorReadInterval = ((System.Windows.Controls.ComboBox)(target));
            this.cbTabMonitorReadInterval.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(this.cbTabMonitorReadInterval_SelectionChanged);
            return;
            case 50:
            this.tbTabMonitorCustomReadInterval = ((System.Windows.Controls.TextBox)(target));
            return;
            case 51:
            this.label13 = ((System.Windows.Controls.Label)(target));
            return;
            case 52:
            this.gTabMonitorCharts = ((System.Windows.Controls.Grid)(target));
            return;
            case 53:
            this.chartTabMonitorChart1 = ((System.Windows.Controls.DataVisualization.Charting.Chart)(target));
            return;
            case 54:
            this.axisTabMonitorChart1AxisY = ((System.Windows.Controls.DataVisualization.Charting.LinearAxis)(target));
            return;
            case 55:
            this.axisTabMonitorChart1AxisX = ((System.Windows.Controls.DataVisualization.Charting.LinearAxis)(target));
            return;
            case 56:
            this.cbTabMonitorChart1Selection = ((System.Windows.Controls.ComboBox)(target));
            this.cbTabMonitorChart1Selection.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(this.cbTabMonitorChart1Selection_SelectionChanged);
            return;
            case 57:
            this.cbTabMonitorChart1AxisXRange = ((System.Windows.Controls.ComboBox)(target));
            this.cbTabMonitorChart1AxisXRange.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(this.cbTabMonitorChart1AxisXRange_SelectionChanged);
            return;
            case 58:
            this.label18 = ((System.Windows.Controls.Label)(target));
            return;
            case 59:
            this.label26 = ((System.Windows.Controls.Label)(target));
            return;
            case 60:
            this.chartTabMonitorChart2 = ((System.Windows.Controls.DataVisualization.Charting.Chart)(target));
            return;
            case 61:
            this.axisTabMonitorChart2AxisX = ((System.Windows.Controls.DataVisualization.Charting.LinearAxis)(target));
            return;
            case 62:
            this.axisTabMonitorChart2AxisY = ((System.Windows.Controls.DataVisualization.Charting.LinearAxis)(target));
            return;
            case 63:
            this.chartTabMonitorChart3 = ((System.Windows.Controls.DataVisualization.Charting.Chart)(target));
            return;
            case 64:
            this.axisTabMonitorChart3AxisX = ((System.Windows.Controls.DataVisualization.Charting.LinearAxis)(target));
            return;
            case 65:
            this.axisTabMonitorChart3AxisY = ((System.Windows.Controls.DataVisualization.Charting.LinearAxis)(target));
            return;
            case 66:
            this.cbTabMonitorChart2Selection = ((System.Windows.Controls.ComboBox)(target));
            this.cbTabMonitorChart2Selection.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(this.cbTabMonitorChart2Selection_SelectionChanged);
            return;
            case 67:
            this.cbTabMonitorChart2AxisXRange = ((System.Windows.Controls.ComboBox)(target));
            this.cbTabMonitorChart2AxisXRange.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(this.cbTabMonitorChart2AxisXRange_SelectionChanged);
            return;
            case 68:
            this.label27 = ((System.Windows.Controls.Label)(target));
            return;
            case 69:
            this.label28 = ((System.Windows.Controls.Label)(target));
            return;
            case 70:
            this.cbTabMonitorChart3Selection = ((System.Windows.Controls.ComboBox)(target));
            this.cbTabMonitorChart3Selection.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(this.cbTabMonitorChart3Selection_SelectionChanged);
            return;
            case 71:
            this.cbTabMonitorChart3AxisXRange = ((System.Windows.Controls.ComboBox)(target));
            this.cbTabMonitorChart3AxisXRange.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(this.cbTabMonitorChart3AxisXRange_SelectionChanged);
            return;
            case 72:
            this.label29 = ((System.Windows.Controls.Label)(target));
            return;
            case 73:
            this.label30 = ((System.Windows.Controls.Label)(target));
            return;
            case 74:
            this.canvas1 = ((System.Windows.Controls.Canvas)(target));
            return;
            case 75:
            this.recTabMonitorStatusBit0 = ((System.Windows.Shapes.Rectangle)(target));
            return;
            case 76:
            this.recTabMonitorStatusBit1 = ((System.Windows.Shapes.Rectangle)(target));
            return;
            case 77:
            this.recTabMonitorStatusBit2 = ((System.Windows.Shapes.Rectangle)(target));
            return;
            case 78:
            this.recTabMonitorStatusBit3 = ((System.Windows.Shapes.Rectangle)(target));
            return;
            case 79:
            this.recTabMonitorStatusBit4 = ((System.Windows.Shapes.Rectangle)(target));
            return;
            case 80:
            this.recTabMonitorStatusBit5 = ((System.Windows.Shapes.Rectangle)(target));
            return;
            case 81:
            this.recTabMonitorStatusBit6 = ((System.Windows.Shapes.Rectangle)(target));
            return;
            case 82:
            this.recTabMonitorStatusBit7 = ((System.Windows.Shapes.Rectangle)(target));
            return;
            case 83:
            this.recTabMonitorErrorBit2 = ((System.Windows.Shapes.Rectangle)(target));
            return;
            case 84:
            this.recTabMonitorErrorBit3 = ((System.Windows.Shapes.Rectangle)(target));
            return;
            case 85:
            this.recTabMonitorErrorBit4 = ((System.Windows.Shapes.Rectangle)(target));
            return;
            case 86:
            this.recTabMonitorErrorBit5 = ((System.Windows.Shapes.Rectangle)(target));
            return;
            case 87:
            this.recTabMonitorErrorBit6 = ((System.Windows.Shapes.Rectangle)(target));
            return;
            case 88:
            this.recTabMonitorErrorBit7 = ((System.Windows.Shapes.Rectangle)(target));
            return;
            case 89:
            this.recTabMonitorWarningBit7 = ((System.Windows.Shapes.Rectangle)(target));
            return;
            case 90:
            this.lTabMonitorStatusBit0 = ((System.Windows.Controls.Label)(target));
            return;
            case 91:
            this.lTabMonitorStatusBit1 = ((System.Windows.Controls.Label)(target));
            return;
            case 92:
            this.lTabMonitorStatusBit2 = ((System.Windows.Controls.Label)(target));
            return;
            case 93:
            this.lTabMonitorStatusBit3 = ((System.Windows.Controls.Label)(target));
            return;
            case 94:
            this.lTabMonitorStatusBit4 = ((System.Windows.Controls.Label)(target));
            return;
            case 95:
            this.lTabMonitorStatusBit5 = ((System.Windows.Controls.Label)(target));
            return;
            case 96:
            this.lTabMonitorStatusBit6 = ((System.Windows.Controls.Label)(target));
            return;
            case 97:
            this.lTabMonitorStatusBit7 = ((System.Windows.Controls.Label)(target));
            return;
            case 98:
            this.lTabMonitorErrorBit2 = ((System.Windows.Controls.Label)(target));
            return;
            case 99:
            this.lTabMonitorErrorBit3 = ((System.Windows.Controls.Label)(target));
            return;
            case 100:
            this.lTabMonitorErrorBit4 = ((System.Windows.Controls.Label)(target));
            return;
            case 101:
            this.lTabMonitorErrorBit5 = ((System.Windows.Controls.Label)(target));
            return;
            case 102:
            this.lTabMonitorErrorBit6 = ((System.Windows.Controls.Label)(target));
            return;
            case 103:
            this.lTabMonitorErrorBit7 = ((System.Windows.Controls.Label)(target));
            return;
            case 104:
            this.lTabMonitorWarningBit7 = ((System.Windows.Controls.Label)(target));
            return;
            case 105:
            this.label23 = ((System.Windows.Controls.Label)(target));
            return;
            case 106:
            this.label24 = ((System.Windows.Controls.Label)(target));
            return;
            case 107:
            this.label25 = ((System.Windows.Controls.Label)(target));
            return;
            case 108:
            this.tbTabMonitorVinL1 = ((System.Windows.Controls.TextBox)(target));
            return;
            case 109:
            this.tbTabMonitorVinL2 = ((System.Windows.Controls.TextBox)(target));
            return;
            case 110:
            this.tbTabMonitorVinL3 = ((System.Windows.Controls.TextBox)(target));
            return;
            case 111:
            this.tbTabMonitorVout = ((System.Windows.Controls.TextBox)(target));
            return;
            case 112:
            this.tbTabMonitorIout = ((System.Windows.Controls.TextBox)(target));
            return;
            case 113:
            this.tbTabMonitorVint = ((System.Windows.Controls.TextBox)(target));
            return;
            case 114:
            this.tbTabMonitorVref = ((System.Windows.Controls.TextBox)(target));
            return;
            case 115:
            this.tbTabMonitorTamb = ((System.Windows.Controls.TextBox)(target));
            return;
            case 116:
            this.tbTabMonitorTsec = ((System.Windows.Controls.TextBox)(target));
            return;
            case 117:
            this.tbTabMonitorFreqL1 = ((System.Windows.Controls.TextBox)(target));
            return;
            case 118:
            this.tbTabMonitorFreqL2 = ((System.Windows.Controls.TextBox)(target));
            return;
            case 119:
            this.tbTabMonitorFreqL3 = ((System.Windows.Controls.TextBox)(target));
            return;
            case 120:
            this.tbTabMonitorPout = ((System.Windows.Controls.TextBox)(target));
            return;
            case 121:
            this.lTabMonitorVinL1 = ((System.Windows.Controls.Label)(target));
            return;
            case 122:
            this.lTabMonitorVinL2 = ((System.Windows.Controls.Label)(target));
            return;
            case 123:
            this.lTabMonitorVinL3 = ((System.Windows.Controls.Label)(target));
            return;
            case 124:
            this.lTabMonitorVout = ((System.Windows.Controls.Label)(target));
            return;
            case 125:
            this.lTabMonitorIout = ((System.Windows.Controls.Label)(target));
            return;
            case 126:
            this.lTabMonitorVint = ((System.Windows.Controls.Label)(target));
            return;
            case 127:
            this.lTabMonitorVref = ((System.Windows.Controls.Label)(target));
            return;
            case 128:
            this.lTabMonitorTamb = ((System.Windows.Controls.Label)(target));
            return;
            case 129:
            this.lTabMonitorTsec = ((System.Windows.Controls.Label)(target));
            return;
            case 130:
            this.label36 = ((System.Windows.Controls.Label)(target));
            return;
            case 131:
            this.lTabMonitorFreqL1 = ((System.Windows.Controls.Label)(target));
            return;
            case 132:
            this.lTabMonitorFreqL2 = ((System.Windows.Controls.Label)(target));
            return;
            case 133:
            this.lTabMonitorFreqL3 = ((System.Windows.Controls.Label)(target));
            return;
            case 134:
            this.lTabMonitorPout = ((System.Windows.Controls.Label)(target));
            return;
            case 135:
            this.recTabMonitorErrorBit8 = ((System.Windows.Shapes.Rectangle)(target));
            return;
            case 136:
            this.lTabMonitorErrorBit8 = ((System.Windows.Controls.Label)(target));
            return;
            case 137:
            this.recTabMonitorWarningBit8 = ((System.Windows.Shapes.Rectangle)(target));
            return;
            case 138:
            this.lTabMonitorWarningBit8 = ((System.Windows.Controls.Label)(target));
            return;
            case 139:
            this.recTabMonitorErrorBit9 = ((System.Windows.Shapes.Rectangle)(target));
            return;
            case 140:
            this.lTabMonitorErrorBit9 = ((System.Windows.Controls.Label)(target));
            return;
            case 141:
            this.recTabMonitorErrorBit10 = ((System.Windows.Shapes.Rectangle)(target));
            return;
            case 142:
            this.lTabMonitorErrorBit10 = ((System.Windows.Controls.Label)(target));
            return;
            case 143:
            this.recTabMonitorError2Bit0 = ((System.Windows.Shapes.Rectangle)(target));
            return;
            case 144:
            this.lTabMonitorError2Bit0 = ((System.Windows.Controls.Label)(target));
            return;
            case 145:
            this.recTabMonitorError2Bit1 = ((System.Windows.Shapes.Rectangle)(target));
            return;
            case 146:
            this.lTabMonitorError2Bit1 = ((System.Windows.Controls.Label)(target));
            return;
            case 147:
            this.recTabMonitorError2Bit2 = ((System.Windows.Shapes.Rectangle)(target));
            return;
            case 148:
            this.lTabMonitorError2Bit2 = ((System.Windows.Controls.Label)(target));
            return;
            case 149:
            this.recTabMonitorWarningBit11 = ((System.Windows.Shapes.Rectangle)(target));
            return;
            case 150:
            this.lTabMonitorWarningBit11 = ((System.Windows.Controls.Label)(target));
            return;
            case 151:
            this.tabiUpload = ((System.Windows.Controls.TabItem)(target));
            return;
            case 152:
            this.gTabUpload = ((System.Windows.Controls.Grid)(target));
            return;
            case 153:
            this.btnTabUploadClearLog = ((System.Windows.Controls.Button)(target));
            this.btnTabUploadClearLog.Click += new System.Windows.RoutedEventHandler(this.btnTabUploadClearLog_Click);
            return;
            case 154:
            this.rectangle10 = ((System.Windows.Shapes.Rectangle)(target));
            return;
            case 155:
            this.rectangle9 = ((System.Windows.Shapes.Rectangle)(target));
            return;
            case 156:
            this.rectangle8 = ((System.Windows.Shapes.Rectangle)(target));
            return;
            case 157:
            this.rectangle2 = ((System.Windows.Shapes.Rectangle)(target));
            return;
            case 158:
            this.tbTabUploadBrowse = ((System.Windows.Controls.TextBox)(target));
            return;
            case 159:
            this.btnTabUploadBrowse = ((System.Windows.Controls.Button)(target));
            this.btnTabUploadBrowse.Click += new System.Windows.RoutedEventHandler(this.btnTabUploadBrowse_Click);
            return;
            case 160:
            this.btnTabUploadUpload = ((System.Windows.Controls.Button)(target));
            this.btnTabUploadUpload.Click += new System.Windows.RoutedEventHandler(this.btnTabUploadUpload_Click);
            return;
            case 161:
            this.label5 = ((System.Windows.Controls.Label)(target));
            return;
            case 162:
            this.btnBreakUpload = ((System.Windows.Controls.Button)(target));
            this.btnBreakUpload.Click += new System.Windows.RoutedEventHandler(this.btnBreakUpload_Click);
            return;
            case 163:
            this.cbTabUploadBroadcastEnable = ((System.Windows.Controls.CheckBox)(target));
            return;
            case 164:
            this.label6 = ((System.Windows.Controls.Label)(target));
            return;
            case 165:
            this.btnTabUploadAddAddress = ((System.Windows.Controls.Button)(target));
            this.btnTabUploadAddAddress.Click += new System.Windows.RoutedEventHandler(this.btnTabUploadAddAddress_Click);
            return;
            case 166:
            this.tbTabUploadAddAddress = ((System.Windows.Controls.TextBox)(target));
            return;
            case 167:
            this.btnTabUploadClearAddrList = ((System.Windows.Controls.Button)(target));
            this.btnTabUploadClearAddrList.Click += new System.Windows.RoutedEventHandler(this.btnTabUploadClearAddrList_Click);
            return;
            case 168:
            this.label7 = ((System.Windows.Controls.Label)(target));
            return;
            case 169:
            this.label9 = ((System.Windows.Controls.Label)(target));
            return;
            case 170:
            this.btnTabUploadSearchDevices = ((System.Windows.Controls.Button)(target));
            this.btnTabUploadSearchDevices.Click += new System.Windows.RoutedEventHandler(this.btnTabUploadSearchDevices_Click);
            return;
            case 171:
            this.btnTabUploadSetControlWord = ((System.Windows.Controls.Button)(target));
            this.btnTabUploadSetControlWord.Click += new System.Windows.RoutedEventHandler(this.btnTabUploadSetControlWord_Click);
            return;
            case 172:
            this.cbTabUploadControlWord0 = ((System.Windows.Controls.CheckBox)(target));
            return;
            case 173:
            this.cbTabUploadControlWord1 = ((System.Windows.Controls.CheckBox)(target));
            return;
            case 174:
            this.cbTabUploadControlWord2 = ((System.Windows.Controls.CheckBox)(target));
            return;
            case 175:
            this.cbTabUploadControlWord3 = ((System.Windows.Controls.CheckBox)(target));
            return;
            case 176:
            this.cbTabUploadControlWord4 = ((System.Windows.Controls.CheckBox)(target));
            return;
            case 177:
            this.cbTabUploadControlWord15 = ((System.Windows.Controls.CheckBox)(target));
            return;
            case 178:
            this.label8 = ((System.Windows.Controls.Label)(target));
            return;
            case 179:
            this.label10 = ((System.Windows.Controls.Label)(target));
            return;
            case 180:
            this.lbTabUploadAddresses = ((System.Windows.Controls.ListBox)(target));
            return;
            case 181:
            this.cbTabUploadSetControlWordToAll = ((System.Windows.Controls.CheckBox)(target));
            return;
            case 182:
            this.btnTabUploadSetVoutSet = ((System.Windows.Controls.Button)(target));
            this.btnTabUploadSetVoutSet.Click += new System.Windows.RoutedEventHandler(this.btnTabUploadSetVoutSet_Click);
            return;
            case 183:
            this.tbTabUploadSetVoutVoltage = ((System.Windows.Controls.TextBox)(target));
            return;
            case 184:
            this.label11 = ((System.Windows.Controls.Label)(target));
            return;
            case 185:
            this.cbTabUploadSaveVoutToEeprom = ((System.Windows.Controls.CheckBox)(target));
            return;
            case 186:
            this.label12 = ((System.Windows.Controls.Label)(target));
            return;
            case 187:
            this.tbTabUploadStatusLog = ((System.Windows.Controls.TextBox)(target));
            return;
            case 188:
            this.pbarTabUploadProgress = ((System.Windows.Controls.ProgressBar)(target));
            return;
            case 189:
            this.tabiEEPROM = ((System.Windows.Controls.TabItem)(target));
            return;
            case 190:
            this.gTabEeprom = ((System.Windows.Controls.Grid)(target));
            return;
            case 191:
            this.btnTabEepromRead = ((System.Windows.Controls.Button)(target));
            this.btnTabEepromRead.Click += new System.Windows.RoutedEventHandler(this.btnTabEepromRead_Click);
            return;
            case 192:
            this.btnTabEepromWrite = ((System.Windows.Controls.Button)(target));
            this.btnTabEepromWrite.Click += new System.Windows.RoutedEventHandler(this.btnTabEepromWrite_Click);
            return;
            case 193:
            this.lvTabEepromEepromData = ((System.Windows.Controls.ListView)(target));
            this.lvTabEepromEepromData.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(this.lvTabEepromEepromData_SelectionChanged);
            this.lvTabEepromEepromData.MouseDoubleClick += new System.Windows.Input.MouseButtonEventHandler(this.lvTabEepromEepromData_MouseDoubleClick);
            return;
            case 194:
            this.GridViewColumnAddress = ((System.Windows.Controls.GridViewColumn)(target));
            return;
            case 195:
            this.GridViewColumnValDec = ((System.Windows.Controls.GridViewColumn)(target));
            return;
            case 196:
            this.GridViewColumnValHex = ((System.Windows.Controls.GridViewColumn)(target));
            return;
            case 197:
            this.GridViewColumnValAscii = ((System.Windows.Controls.GridViewColumn)(target));
            return;
            case 198:
            this.btnTabEepromClear = ((System.Windows.Controls.Button)(target));
            this.btnTabEepromClear.Click += new System.Windows.RoutedEventHandler(this.btnTabEepromClear_Click);
            return;
            case 199:
            this.rbTabEepromWriteToInternalAndCustomer = ((System.Windows.Controls.RadioButton)(target));
            return;
            case 200:
            this.rbTabEepromWriteToCustomerOnly = ((System.Windows.Controls.RadioButton)(target));
            return;
            case 201:
            this.btnTabEepromImportEepromTable = ((System.Windows.Controls.Button)(target));
            this.btnTabEepromImportEepromTable.Click += new System.Windows.RoutedEventHandler(this.btnTabEepromImportEepromTable_Click);
            return;
            case 202:
            this.btnTabEepromExportEepromTable = ((System.Windows.Controls.Button)(target));
            this.btnTabEepromExportEepromTable.Click += new System.Windows.RoutedEventHandler(this.btnTabEepromExportEepromTable_Click);
            return;
            case 203:
            this.tabiCalibration = ((System.Windows.Controls.TabItem)(target));
            return;
            case 204:
            this.gTabCalibration = ((System.Windows.Controls.Grid)(target));
            return;
            case 205:
            this.btnTabCalibrationReadData = ((System.Windows.Controls.Button)(target));
            this.btnTabCalibrationReadData.Click += new System.Windows.RoutedEventHandler(this.btnTabCalibrationReadData_Click);
            return;
            case 206:
            this.tbTabCalibrationCalibVal0 = ((System.Windows.Controls.TextBox)(target));
            return;
            case 207:
            this.tbTabCalibrationCalibVal1 = ((System.Windows.Controls.TextBox)(target));
            return;
            case 208:
            this.tbTabCalibrationCalibVal2 = ((System.Windows.Controls.TextBox)(target));
            return;
            case 209:
            this.tbTabCalibrationCalibVal3 = ((System.Windows.Controls.TextBox)(target));
            return;
            case 210:
            this.tbTabCalibrationCalibVal4 = ((System.Windows.Controls.TextBox)(target));
            return;
            case 211:
            this.tbTabCalibrationCalibVal5 = ((System.Windows.Controls.TextBox)(target));
            return;
            case 212:
            this.tbTabCalibrationCalibVal6 = ((System.Windows.Controls.TextBox)(target));
            return;
            case 213:
            this.tbTabCalibrationCalibVal7 = ((System.Windows.Controls.TextBox)(target));
            return;
            case 214:
            this.tbTabCalibrationCalibVal8 = ((System.Windows.Controls.TextBox)(target));
            return;
            case 215:
            this.tbTabCalibrationCalibVal9 = ((System.Windows.Controls.TextBox)(target));
            return;
            case 216:
            this.tbTabCalibrationCalibVal10 = ((System.Windows.Controls.TextBox)(target));
            return;
            case 217:
            this.tbTabCalibrationCalibVal11 = ((System.Windows.Controls.TextBox)(target));
            return;
            case 218:
            this.tbTabCalibrationCalibVal12 = ((System.Windows.Controls.TextBox)(target));
            return;
            case 219:
            this.tbTabCalibrationCalibVal13 = ((System.Windows.Controls.TextBox)(target));
            return;
            case 220:
            this.tbTabCalibrationCalibVal14 = ((System.Windows.Controls.TextBox)(target));
            return;
            case 221:
            this.tbTabCalibrationCalibVal15 = ((System.Windows.Controls.TextBox)(target));
            return;
            case 222:
            this.lTabCalibrationCalibVal0 = ((System.Windows.Controls.Label)(target));
            return;
            case 223:
            this.btnTabCalibrationWriteToEeprom = ((System.Windows.Controls.Button)(target));
            this.btnTabCalibrationWriteToEeprom.Click += new System.Windows.RoutedEventHandler(this.btnTabCalibrationWriteToEeprom_Click);
            return;
            case 224:
            this.btnTabCalibrationWriteCalibVal0 = ((System.Windows.Controls.Button)(target));
            this.btnTabCalibrationWriteCalibVal0.Click += new System.Windows.RoutedEventHandler(this.btnTabCalibrationWriteCalibVal0_Click);
            return;
            case 225:
            this.btnTabCalibrationWriteCalibVal1 = ((System.Windows.Controls.Button)(target));
            this.btnTabCalibrationWriteCalibVal1.Click += new System.Windows.RoutedEventHandler(this.btnTabCalibrationWriteCalibVal1_Click);
            return;
            case 226:
            this.btnTabCalibrationWriteCalibVal2 = ((System.Windows.Controls.Button)(target));
            this.btnTabCalibrationWriteCalibVal2.Click += new System.Windows.RoutedEventHandler(this.btnTabCalibrationWriteCalibVal2_Click);
            return;
            case 227:
            this.btnTabCalibrationWriteCalibVal3 = ((System.Windows.Controls.Button)(target));
            this.btnTabCalibrationWriteCalibVal3.Click += new System.Windows.RoutedEventHandler(this.btnTabCalibrationWriteCalibVal3_Click);
            return;
            case 228:
            this.btnTabCalibrationWriteCalibVal4 = ((System.Windows.Controls.Button)(target));
            this.btnTabCalibrationWriteCalibVal4.Click += new System.Windows.RoutedEventHandler(this.btnTabCalibrationWriteCalibVal4_Click);
            return;
            case 229:
            this.btnTabCalibrationWriteCalibVal5 = ((System.Windows.Controls.Button)(target));
            this.btnTabCalibrationWriteCalibVal5.Click += new System.Windows.RoutedEventHandler(this.btnTabCalibrationWriteCalibVal5_Click);
            return;
            case 230:
            this.btnTabCalibrationWriteCalibVal6 = ((System.Windows.Controls.Button)(target));
            this.btnTabCalibrationWriteCalibVal6.Click += new System.Windows.RoutedEventHandler(this.btnTabCalibrationWriteCalibVal6_Click);
            return;
            case 231:
            this.btnTabCalibrationWriteCalibVal7 = ((System.Windows.Controls.Button)(target));
            this.btnTabCalibrationWriteCalibVal7.Click += new System.Windows.RoutedEventHandler(this.btnTabCalibrationWriteCalibVal7_Click);
            return;
            case 232:
            this.btnTabCalibrationWriteCalibVal8 = ((System.Windows.Controls.Button)(target));
            this.btnTabCalibrationWriteCalibVal8.Click += new System.Windows.RoutedEventHandler(this.btnTabCalibrationWriteCalibVal8_Click);
            return;
            case 233:
            this.btnTabCalibrationWriteCalibVal9 = ((System.Windows.Controls.Button)(target));
            this.btnTabCalibrationWriteCalibVal9.Click += new System.Windows.RoutedEventHandler(this.btnTabCalibrationWriteCalibVal9_Click);
            return;
            case 234:
            this.btnTabCalibrationWriteCalibVal11 = ((System.Windows.Controls.Button)(target));
            this.btnTabCalibrationWriteCalibVal11.Click += new System.Windows.RoutedEventHandler(this.btnTabCalibrationWriteCalibVal11_Click);
            return;
            case 235:
            this.btnTabCalibrationWriteCalibVal10 = ((System.Windows.Controls.Button)(target));
            this.btnTabCalibrationWriteCalibVal10.Click += new System.Windows.RoutedEventHandler(this.btnTabCalibrationWriteCalibVal10_Click);
            return;
            case 236:
            this.btnTabCalibrationWriteCalibVal12 = ((System.Windows.Controls.Button)(target));
            this.btnTabCalibrationWriteCalibVal12.Click += new System.Windows.RoutedEventHandler(this.btnTabCalibrationWriteCalibVal12_Click);
            return;
            case 237:
            this.btnTabCalibrationWriteCalibVal15 = ((System.Windows.Controls.Button)(target));
            this.btnTabCalibrationWriteCalibVal15.Click += new System.Windows.RoutedEventHandler(this.btnTabCalibrationWriteCalibVal15_Click);
            return;
            case 238:
            this.btnTabCalibrationWriteCalibVal14 = ((System.Windows.Controls.Button)(target));
            this.btnTabCalibrationWriteCalibVal14.Click += new System.Windows.RoutedEventHandler(this.btnTabCalibrationWriteCalibVal14_Click);
            return;
            case 239:
            this.lTabCalibrationCalibVal1 = ((System.Windows.Controls.Label)(target));
            return;
            case 240:
            this.lTabCalibrationCalibVal2 = ((System.Windows.Controls.Label)(target));
            return;
            case 241:
            this.lTabCalibrationCalibVal3 = ((System.Windows.Controls.Label)(target));
            return;
            case 242:
            this.lTabCalibrationCalibVal4 = ((System.Windows.Controls.Label)(target));
            return;
            case 243:
            this.lTabCalibrationCalibVal5 = ((System.Windows.Controls.Label)(target));
            return;
            case 244:
            this.lTabCalibrationCalibVal6 = ((System.Windows.Controls.Label)(target));
            return;
            case 245:
            this.lTabCalibrationCalibVal7 = ((System.Windows.Controls.Label)(target));
            return;
            case 246:
            this.lTabCalibrationCalibVal8 = ((System.Windows.Controls.Label)(target));
            return;
            case 247:
            this.lTabCalibrationCalibVal9 = ((System.Windows.Controls.Label)(target));
            return;
            case 248:
            this.lTabCalibrationCalibVal10 = ((System.Windows.Controls.Label)(target));
            return;
            case 249:
            this.lTabCalibrationCalibVal11 = ((System.Windows.Controls.Label)(target));
            return;
            case 250:
            this.lTabCalibrationCalibVal12 = ((System.Windows.Controls.Label)(target));
            return;
            case 251:
            this.btnTabCalibrationWriteCalibVal13 = ((System.Windows.Controls.Button)(target));
            this.btnTabCalibrationWriteCalibVal13.Click += new System.Windows.RoutedEventHandler(this.btnTabCalibrationWriteCalibVal13_Click);
            return;
            case 252:
            this.lTabCalibrationCalibVal13 = ((System.Windows.Controls.Label)(target));
            return;
            case 253:
            this.btnTabCalibrationWriteAll = ((System.Windows.Controls.Button)(target));
            this.btnTabCalibrationWriteAll.Click += new System.Windows.RoutedEventHandler(this.btnTabCalibrationWriteAll_Click);
            return;
            case 254:
            this.btnTabCalibrationWriteDefault = ((System.Windows.Controls.Button)(target));
            this.btnTabCalibrationWriteDefault.Click += new System.Windows.RoutedEventHandler(this.btnTabCalibrationWriteDefault_Click);
            return;
            case 255:
            this.tbTabCalibrationCalibValDefault0 = ((System.Windows.Controls.TextBox)(target));
            return;
            case 256:
            this.tbTabCalibrationCalibValDefault1 = ((System.Windows.Controls.TextBox)(target));
            return;
            case 257:
            this.tbTabCalibrationCalibValDefault2 = ((System.Windows.Controls.TextBox)(target));
            return;
            case 258:
            this.tbTabCalibrationCalibValDefault3 = ((System.Windows.Controls.TextBox)(target));
            return;
            case 259:
            this.tbTabCalibrationCalibValDefault4 = ((System.Windows.Controls.TextBox)(target));
            return;
            case 260:
            this.tbTabCalibrationCalibValDefault5 = ((System.Windows.Controls.TextBox)(target));
            return;
            case 261:
            this.tbTabCalibrationCalibValDefault6 = ((System.Windows.Controls.TextBox)(target));
            return;
            case 262:
            this.tbTabCalibrationCalibValDefault7 = ((System.Windows.Controls.TextBox)(target));
            return;
            case 263:
            this.tbTabCalibrationCalibValDefault8 = ((System.Windows.Controls.TextBox)(target));
            return;
            case 264:
            this.tbTabCalibrationCalibValDefault9 = ((System.Windows.Controls.TextBox)(target));
            return;
            case 265:
            this.tbTabCalibrationCalibValDefault10 = ((System.Windows.Controls.TextBox)(target));
            return;
            case 266:
            this.tbTabCalibrationCalibValDefault11 = ((System.Windows.Controls.TextBox)(target));
            return;
            case 267:
            this.tbTabCalibrationCalibValDefault12 = ((System.Windows.Controls.TextBox)(target));
            return;
            case 268:
            this.tbTabCalibrationCalibValDefault13 = ((System.Windows.Controls.TextBox)(target));
            return;
            case 269:
            this.tbTabCalibrationCalibValDefault14 = ((System.Windows.Controls.TextBox)(target));
            return;
            case 270:
            this.tbTabCalibrationCalibValDefault15 = ((System.Windows.Controls.TextBox)(target));
            return;
            case 271:
            this.label37 = ((System.Windows.Controls.Label)(target));
            return;
            case 272:
            this.label48 = ((System.Windows.Controls.Label)(target));
            return;
            case 273:
            this.label49 = ((System.Windows.Controls.Label)(target));
            return;
            case 274:
            this.label50 = ((System.Windows.Controls.Label)(target));
            return;
            case 275:
            this.lTabCalibrationCalibVal14 = ((System.Windows.Controls.Label)(target));
            return;
            case 276:
            this.lTabCalibrationCalibVal15 = ((System.Windows.Controls.Label)(target));
            return;
            case 277:
            this.btnTabEnableCalibrationMode = ((System.Windows.Controls.Button)(target));
            this.btnTabEnableCalibrationMode.Click += new System.Windows.RoutedEventHandler(this.btnTabEnableCalibrationMode_Click);
            return;
            case 278:
            this.recTabCalibrationStatusBit0 = ((System.Windows.Shapes.Rectangle)(target));
            return;
            case 279:
            this.lTabCalibrationStatusBit0 = ((System.Windows.Controls.Label)(target));
            return;
            case 280:
            this.tabiDebug = ((System.Windows.Controls.TabItem)(target));
            return;
            case 281:
            this.gTabDebug = ((System.Windows.Controls.Grid)(target));
            return;
            case 282:
            this.rectangle1 = ((System.Windows.Shapes.Rectangle)(target));
            return;
            case 283:
            this.rectangle5 = ((System.Windows.Shapes.Rectangle)(target));
            return;
            case 284:
            this.recTabDebugStatusBit0 = ((System.Windows.Shapes.Rectangle)(target));
            return;
            case 285:
            this.recTabDebugStatusBit1 = ((System.Windows.Shapes.Rectangle)(target));
            return;
            case 286:
            this.recTabDebugStatusBit2 = ((System.Windows.Shapes.Rectangle)(target));
            return;
            case 287:
            this.recTabDebugStatusBit3 = ((System.Windows.Shapes.Rectangle)(target));
            return;
            case 288:
            this.recTabDebugStatusBit4 = ((System.Windows.Shapes.Rectangle)(target));
            return;
            case 289:
            this.recTabDebugStatusBit5 = ((System.Windows.Shapes.Rectangle)(target));
            return;
            case 290:
            this.recTabDebugStatusBit6 = ((System.Windows.Shapes.Rectangle)(target));
            return;
            case 291:
            this.recTabDebugStatusBit7 = ((System.Windows.Shapes.Rectangle)(target));
            return;
            case 292:
            this.recTabDebugStatusBit8 = ((System.Windows.Shapes.Rectangle)(target));
            return;
            case 293:
            this.recTabDebugStatusBit9 = ((System.Windows.Shapes.Rectangle)(target));
            return;
            case 294:
            this.recTabDebugStatusBit10 = ((System.Windows.Shapes.Rectangle)(target));
            return;
            case 295:
            this.recTabDebugStatusBit11 = ((System.Windows.Shapes.Rectangle)(target));
            return;
            case 296:
            this.recTabDebugStatusBit12 = ((System.Windows.Shapes.Rectangle)(target));
            return;
            case 297:
            this.recTabDebugStatusBit13 = ((System.Windows.Shapes.Rectangle)(target));
            return;
            case 298:
            this.recTabDebugStatusBit14 = ((System.Windows.Shapes.Rectangle)(target));
            return;
            case 299:
            this.recTabDebugStatusBit15 = ((System.Windows.Shapes.Rectangle)(target));
            return;
            case 300:
            this.recTabDebugStatusBit16 = ((System.Windows.Shapes.Rectangle)(target));
            return;
            case 301:
            this.recTabDebugStatusBit17 = ((System.Windows.Shapes.Rectangle)(target));
            return;
            case 302:
            this.recTabDebugStatusBit18 = ((System.Windows.Shapes.Rectangle)(target));
            return;
            case 303:
            this.recTabDebugStatusBit19 = ((System.Windows.Shapes.Rectangle)(target));
            return;
            case 304:
            this.recTabDebugStatusBit20 = ((System.Windows.Shapes.Rectangle)(target));
            return;
            case 305:
            this.recTabDebugStatusBit21 = ((System.Windows.Shapes.Rectangle)(target));
            return;
            case 306:
            this.recTabDebugStatusBit23 = ((System.Windows.Shapes.Rectangle)(target));
            return;
            case 307:
            this.recTabDebugStatusBit24 = ((System.Windows.Shapes.Rectangle)(target));
            return;
            case 308:
            this.recTabDebugStatusBit25 = ((System.Windows.Shapes.Rectangle)(target));
            return;
            case 309:
            this.recTabDebugStatusBit26 = ((System.Windows.Shapes.Rectangle)(target));
            return;
            case 310:
            this.recTabDebugStatusBit27 = ((System.Windows.Shapes.Rectangle)(target));
            return;
            case 311:
            this.recTabDebugStatusBit28 = ((System.Windows.Shapes.Rectangle)(target));
            return;
            case 312:
            this.recTabDebugStatusBit29 = ((System.Windows.Shapes.Rectangle)(target));
            return;
            case 313:
            this.recTabDebugStatusBit30 = ((System.Windows.Shapes.Rectangle)(target));
            return;
            case 314:
            this.recTabDebugStatusBit31 = ((System.Windows.Shapes.Rectangle)(target));
            return;
            case 315:
            this.recTabDebugStatusBit32 = ((System.Windows.Shapes.Rectangle)(target));
            this.recTabDebugStatusBit32.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.recTabDebugStatusBit32_MouseLeftButtonDown);
            return;
            case 316:
            this.recTabDebugStatusBit33 = ((System.Windows.Shapes.Rectangle)(target));
            this.recTabDebugStatusBit33.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.recTabDebugStatusBit33_MouseLeftButtonDown);
            return;
            case 317:
            this.recTabDebugStatusBit34 = ((System.Windows.Shapes.Rectangle)(target));
            this.recTabDebugStatusBit34.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.recTabDebugStatusBit34_MouseLeftButtonDown);
            return;
            case 318:
            this.recTabDebugStatusBit35 = ((System.Windows.Shapes.Rectangle)(target));
            this.recTabDebugStatusBit35.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.recTabDebugStatusBit35_MouseLeftButtonDown);
            return;
            case 319:
            this.recTabDebugStatusBit36 = ((System.Windows.Shapes.Rectangle)(target));
            this.recTabDebugStatusBit36.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.recTabDebugStatusBit36_MouseLeftButtonDown);
            return;
            case 320:
            this.recTabDebugStatusBit37 = ((System.Windows.Shapes.Rectangle)(target));
            this.recTabDebugStatusBit37.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.recTabDebugStatusBit37_MouseLeftButtonDown);
            return;
            case 321:
            this.recTabDebugStatusBit38 = ((System.Windows.Shapes.Rectangle)(target));
            this.recTabDebugStatusBit38.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.recTabDebugStatusBit38_MouseLeftButtonDown);
            return;
            case 322:
            this.recTabDebugStatusBit39 = ((System.Windows.Shapes.Rectangle)(target));
            this.recTabDebugStatusBit39.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.recTabDebugStatusBit39_MouseLeftButtonDown);
            return;
            case 323:
            this.recTabDebugStatusBit40 = ((System.Windows.Shapes.Rectangle)(target));
            this.recTabDebugStatusBit40.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.recTabDebugStatusBit40_MouseLeftButtonDown);
            return;
            case 324:
            this.recTabDebugStatusBit41 = ((System.Windows.Shapes.Rectangle)(target));
            this.recTabDebugStatusBit41.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.recTabDebugStatusBit41_MouseLeftButtonDown);
            return;
            case 325:
            this.recTabDebugStatusBit42 = ((System.Windows.Shapes.Rectangle)(target));
            this.recTabDebugStatusBit42.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.recTabDebugStatusBit42_MouseLeftButtonDown);
            return;
            case 326:
            this.recTabDebugStatusBit43 = ((System.Windows.Shapes.Rectangle)(target));
            this.recTabDebugStatusBit43.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.recTabDebugStatusBit43_MouseLeftButtonDown);
            return;
            case 327:
            this.recTabDebugStatusBit44 = ((System.Windows.Shapes.Rectangle)(target));
            this.recTabDebugStatusBit44.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.recTabDebugStatusBit44_MouseLeftButtonDown);
            return;
            case 328:
            this.recTabDebugStatusBit45 = ((System.Windows.Shapes.Rectangle)(target));
            this.recTabDebugStatusBit45.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.recTabDebugStatusBit45_MouseLeftButtonDown);
            return;
            case 329:
            this.recTabDebugStatusBit46 = ((System.Windows.Shapes.Rectangle)(target));
            this.recTabDebugStatusBit46.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.recTabDebugStatusBit46_MouseLeftButtonDown);
            return;
            case 330:
            this.lTabDebugStatusBit2 = ((System.Windows.Controls.Label)(target));
            return;
            case 331:
            this.lTabDebugStatusBit1 = ((System.Windows.Controls.Label)(target));
            return;
            case 332:
            this.lTabDebugStatusBit0 = ((System.Windows.Controls.Label)(target));
            return;
            case 333:
            this.lTabDebugStatusBit3 = ((System.Windows.Controls.Label)(target));
            return;
            case 334:
            this.lTabDebugStatusBit4 = ((System.Windows.Controls.Label)(target));
            return;
            case 335:
            this.lTabDebugStatusBit5 = ((System.Windows.Controls.Label)(target));
            return;
            case 336:
            this.lTabDebugStatusBit6 = ((System.Windows.Controls.Label)(target));
            return;
            case 337:
            this.lTabDebugStatusBit7 = ((System.Windows.Controls.Label)(target));
            return;
            case 338:
            this.lTabDebugStatusBit8 = ((System.Windows.Controls.Label)(target));
            return;
            case 339:
            this.lTabDebugStatusBit9 = ((System.Windows.Controls.Label)(target));
            return;
            case 340:
            this.lTabDebugStatusBit10 = ((System.Windows.Controls.Label)(target));
            return;
            case 341:
            this.lTabDebugStatusBit11 = ((System.Windows.Controls.Label)(target));
            return;
            case 342:
            this.lTabDebugStatusBit12 = ((System.Windows.Controls.Label)(target));
            return;
            case 343:
            this.lTabDebugStatusBit13 = ((System.Windows.Controls.Label)(target));
            return;
            case 344:
            this.lTabDebugStatusBit14 = ((System.Windows.Controls.Label)(target));
            return;
            case 345:
            this.lTabDebugStatusBit15 = ((System.Windows.Controls.Label)(target));
            return;
            case 346:
            this.label1 = ((System.Windows.Controls.Label)(target));
            return;
            case 347:
            this.label4 = ((System.Windows.Controls.Label)(target));
            return;
            case 348:
            this.label2 = ((System.Windows.Controls.Label)(target));
            return;
            case 349:
            this.label3 = ((System.Windows.Controls.Label)(target));
            return;
            case 350:
            this.lTabDebugStatusBit16 = ((System.Windows.Controls.Label)(target));
            return;
            case 351:
            this.lTabDebugStatusBit17 = ((System.Windows.Controls.Label)(target));
            return;
            case 352:
            this.lTabDebugStatusBit18 = ((System.Windows.Controls.Label)(target));
            return;
            case 353:
            this.lTabDebugStatusBit19 = ((System.Windows.Controls.Label)(target));
            return;
            case 354:
            this.lTabDebugStatusBit20 = ((System.Windows.Controls.Label)(target));
            return;
            case 355:
            this.lTabDebugStatusBit21 = ((System.Windows.Controls.Label)(target));
            return;
            case 356:
            this.lTabDebugStatusBit23 = ((System.Windows.Controls.Label)(target));
            return;
            case 357:
            this.lTabDebugStatusBit24 = ((System.Windows.Controls.Label)(target));
            return;
            case 358:
            this.lTabDebugStatusBit25 = ((System.Windows.Controls.Label)(target));
            return;
            case 359:
            this.lTabDebugStatusBit26 = ((System.Windows.Controls.Label)(target));
            return;
            case 360:
            this.lTabDebugStatusBit27 = ((System.Windows.Controls.Label)(target));
            return;
            case 361:
            this.lTabDebugStatusBit28 = ((System.Windows.Controls.Label)(target));
            return;
            case 362:
            this.lTabDebugStatusBit29 = ((System.Windows.Controls.Label)(target));
            return;
            case 363:
            this.lTabDebugStatusBit30 = ((System.Windows.Controls.Label)(target));
            return;
            case 364:
            this.lTabDebugStatusBit31 = ((System.Windows.Controls.Label)(target));
            return;
            case 365:
            this.lTabDebugStatusBit32 = ((System.Windows.Controls.Label)(target));
            return;
            case 366:
            this.lTabDebugStatusBit33 = ((System.Windows.Controls.Label)(target));
            return;
            case 367:
            this.lTabDebugStatusBit34 = ((System.Windows.Controls.Label)(target));
            return;
            case 368:
            this.lTabDebugStatusBit35 = ((System.Windows.Controls.Label)(target));
            return;
            case 369:
            this.lTabDebugStatusBit36 = ((System.Windows.Controls.Label)(target));
            return;
            case 370:
            this.lTabDebugStatusBit37 = ((System.Windows.Controls.Label)(target));
            return;
            case 371:
            this.lTabDebugStatusBit38 = ((System.Windows.Controls.Label)(target));
            return;
            case 372:
            this.lTabDebugStatusBit39 = ((System.Windows.Controls.Label)(target));
            return;
            case 373:
            this.lTabDebugStatusBit40 = ((System.Windows.Controls.Label)(target));
            return;
            case 374:
            this.lTabDebugStatusBit41 = ((System.Windows.Controls.Label)(target));
            return;
            case 375:
            this.lTabDebugStatusBit42 = ((System.Windows.Controls.Label)(target));
            return;
            case 376:
            this.lTabDebugStatusBit43 = ((System.Windows.Controls.Label)(target));
            return;
            case 377:
            this.lTabDebugStatusBit44 = ((System.Windows.Controls.Label)(target));
            return;
            case 378:
            this.lTabDebugStatusBit45 = ((System.Windows.Controls.Label)(target));
            return;
            case 379:
            this.lTabDebugStatusBit46 = ((System.Windows.Controls.Label)(target));
            return;
            case 380:
            this.recTabDebugStatusBit22 = ((System.Windows.Shapes.Rectangle)(target));
            return;
            case 381:
            this.lTabDebugStatusBit22 = ((System.Windows.Controls.Label)(target));
            return;
            case 382:
            this.label51 = ((System.Windows.Controls.Label)(target));
            return;
            case 383:
            this.rectangle3 = ((System.Windows.Shapes.Rectangle)(target));
            return;
            case 384:
            this.label52 = ((System.Windows.Controls.Label)(target));
            return;
            case 385:
            this.rectangle4 = ((System.Windows.Shapes.Rectangle)(target));
            return;
            case 386:
            this.label53 = ((System.Windows.Controls.Label)(target));
            return;
            case 387:
            this.label54 = ((System.Windows.Controls.Label)(target));
            return;
            case 388:
            this.label56 = ((System.Windows.Controls.Label)(target));
            return;
            case 389:
            this.rectangle6 = ((System.Windows.Shapes.Rectangle)(target));
            return;
            case 390:
            this.label57 = ((System.Windows.Controls.Label)(target));
            return;
            case 391:
            this.rectangle7 = ((System.Windows.Shapes.Rectangle)(target));
            return;
            case 392:
            this.label58 = ((System.Windows.Controls.Label)(target));
            return;
            case 393:
            this.label59 = ((System.Windows.Controls.Label)(target));
            return;
            case 394:
            this.border6 = ((System.Windows.Controls.Border)(target));
            return;
            case 395:
            this.canvas4 = ((System.Windows.Controls.Canvas)(target));
            return;
            case 396:
            this.label17 = ((System.Windows.Controls.Label)(target));
            return;
            case 397:
            this.cbTabDebugReadInterval = ((System.Windows.Controls.ComboBox)(target));
            this.cbTabDebugReadInterval.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(this.cbTabDebugReadInterval_SelectionChanged);
            return;
            case 398:
            this.btnTabDebugRead = ((System.Windows.Controls.Button)(target));
            this.btnTabDebugRead.Click += new System.Windows.RoutedEventHandler(this.btnTabDebugRead_Click);
            return;
            case 399:
            this.recTabDebugStatusBit47 = ((System.Windows.Shapes.Rectangle)(target));
            this.recTabDebugStatusBit47.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.recTabDebugStatusBit47_MouseLeftButtonDown);
            return;
            case 400:
            this.lTabDebugStatusBit47 = ((System.Windows.Controls.Label)(target));
            return;
            case 401:
            this.border7 = ((System.Windows.Controls.Border)(target));
            return;
            case 402:
            this.canvas5 = ((System.Windows.Controls.Canvas)(target));
            return;
            case 403:
            this.btnTabDebugSetInhibitMode = ((System.Windows.Controls.Button)(target));
            this.btnTabDebugSetInhibitMode.Click += new System.Windows.RoutedEventHandler(this.btnTabDebugSetInhibitMode_Click);
            return;
            case 404:
            this.btnTabDebugSeStandByMode = ((System.Windows.Controls.Button)(target));
            this.btnTabDebugSeStandByMode.Click += new System.Windows.RoutedEventHandler(this.btnTabDebugSeStandByMode_Click);
            return;
            case 405:
            this.btnTabDebugSet2PhaseMode = ((System.Windows.Controls.Button)(target));
            this.btnTabDebugSet2PhaseMode.Click += new System.Windows.RoutedEventHandler(this.btnTabDebugSet2PhaseMode_Click);
            return;
            case 406:
            this.btnTabDebugSaveConfigMode = ((System.Windows.Controls.Button)(target));
            this.btnTabDebugSaveConfigMode.Click += new System.Windows.RoutedEventHandler(this.btnTabDebugSaveConfigMode_Click);
            return;
            case 407:
            this.btnTabDebugSetVoltage = ((System.Windows.Controls.Button)(target));
            this.btnTabDebugSetVoltage.Click += new System.Windows.RoutedEventHandler(this.btnTabDebugSetVoltage_Click);
            return;
            case 408:
            this.tbTabDebugSetVoltage = ((System.Windows.Controls.TextBox)(target));
            return;
            case 409:
            this.label32 = ((System.Windows.Controls.Label)(target));
            return;
            case 410:
            this.btnTabDebugSeStandByModeAllPS = ((System.Windows.Controls.Button)(target));
            this.btnTabDebugSeStandByModeAllPS.Click += new System.Windows.RoutedEventHandler(this.btnTabDebugSeStandByModeAllPS_Click);
            return;
            case 411:
            this.btnTabDebugClearErrors = ((System.Windows.Controls.Button)(target));
            this.btnTabDebugClearErrors.Click += new System.Windows.RoutedEventHandler(this.btnTabDebugClearErrors_Click);
            return;
            case 412:
            this.btnTabDebugSetOVP = ((System.Windows.Controls.Button)(target));
            this.btnTabDebugSetOVP.Click += new System.Windows.RoutedEventHandler(this.btnTabDebugSetOVP_Click);
            return;
            case 413:
            this.border8 = ((System.Windows.Controls.Border)(target));
            return;
            case 414:
            this.canvas6 = ((System.Windows.Controls.Canvas)(target));
            return;
            case 415:
            this.label72 = ((System.Windows.Controls.Label)(target));
            return;
            case 416:
            this.label73 = ((System.Windows.Controls.Label)(target));
            return;
            case 417:
            this.label74 = ((System.Windows.Controls.Label)(target));
            return;
            case 418:
            this.label75 = ((System.Windows.Controls.Label)(target));
            return;
            case 419:
            this.label76 = ((System.Windows.Controls.Label)(target));
            return;
            case 420:
            this.label77 = ((System.Windows.Controls.Label)(target));
            return;
            case 421:
            this.label78 = ((System.Windows.Controls.Label)(target));
            return;
            case 422:
            this.label79 = ((System.Windows.Controls.Label)(target));
            return;
            case 423:
            this.label80 = ((System.Windows.Controls.Label)(target));
            return;
            case 424:
            this.label81 = ((System.Windows.Controls.Label)(target));
            return;
            case 425:
            this.label82 = ((System.Windows.Controls.Label)(target));
            return;
            case 426:
            this.label83 = ((System.Windows.Controls.Label)(target));
            return;
            case 427:
            this.label84 = ((System.Windows.Controls.Label)(target));
            return;
            case 428:
            this.label85 = ((System.Windows.Controls.Label)(target));
            return;
            case 429:
            this.tbTabDebugVinL1 = ((System.Windows.Controls.TextBox)(target));
            return;
            case 430:
            this.tbTabDebugVinL2 = ((System.Windows.Controls.TextBox)(target));
            return;
            case 431:
            this.tbTabDebugVinL3 = ((System.Windows.Controls.TextBox)(target));
            return;
            case 432:
            this.tbTabDebugTamb = ((System.Windows.Controls.TextBox)(target));
            return;
            case 433:
            this.tbTabDebugFreqL3 = ((System.Windows.Controls.TextBox)(target));
            return;
            case 434:
            this.tbTabDebugFreqL2 = ((System.Windows.Controls.TextBox)(target));
            return;
            case 435:
            this.tbTabDebugFreqL1 = ((System.Windows.Controls.TextBox)(target));
            return;
            case 436:
            this.tbTabDebugVout = ((System.Windows.Controls.TextBox)(target));
            return;
            case 437:
            this.tbTabDebugIout = ((System.Windows.Controls.TextBox)(target));
            return;
            case 438:
            this.tbTabDebugPout = ((System.Windows.Controls.TextBox)(target));
            return;
            case 439:
            this.tbTabDebugVint = ((System.Windows.Controls.TextBox)(target));
            return;
            case 440:
            this.tbTabDebugVref = ((System.Windows.Controls.TextBox)(target));
            return;
            case 441:
            this.tbTabDebugTsec = ((System.Windows.Controls.TextBox)(target));
            return;
            case 442:
            this.recTabDebugStatusBit59 = ((System.Windows.Shapes.Rectangle)(target));
            return;
            case 443:
            this.lTabDebugStatusBit59 = ((System.Windows.Controls.Label)(target));
            return;
            case 444:
            this.recTabDebugStatusBit60 = ((System.Windows.Shapes.Rectangle)(target));
            return;
            case 445:
            this.lTabDebugStatusBit60 = ((System.Windows.Controls.Label)(target));
            return;
            case 446:
            this.recTabDebugStatusBit61 = ((System.Windows.Shapes.Rectangle)(target));
            return;
            case 447:
            this.lTabDebugStatusBit61 = ((System.Windows.Controls.Label)(target));
            return;
            case 448:
            this.recTabDebugStatusBit62 = ((System.Windows.Shapes.Rectangle)(target));
            return;
            case 449:
            this.lTabDebugStatusBit62 = ((System.Windows.Controls.Label)(target));
            return;
            case 450:
            this.lSetGPIOpin = ((System.Windows.Controls.Label)(target));
            return;
            case 451:
            this.lSelectGPIO = ((System.Windows.Controls.Label)(target));
            return;
            case 452:
            this.cbGpioPin = ((System.Windows.Controls.ComboBox)(target));
            return;
            case 453:
            this.cbGpioValue = ((System.Windows.Controls.ComboBox)(target));
            return;
            case 454:
            this.lValue = ((System.Windows.Controls.Label)(target));
            return;
            case 455:
            this.lPortTitle = ((System.Windows.Controls.Label)(target));
            return;
            case 456:
            this.btnGPIOsSet = ((System.Windows.Controls.Button)(target));
            this.btnGPIOsSet.Click += new System.Windows.RoutedEventHandler(this.btnGPIOsSet_Click);
            return;
            case 457:
            this.lReadGPIOsStatus = ((System.Windows.Controls.Label)(target));
            return;
            case 458:
            this.rectPin0 = ((System.Windows.Shapes.Rectangle)(target));
            return;
            case 459:
            this.rectPin1 = ((System.Windows.Shapes.Rectangle)(target));
            return;
            case 460:
            this.rectPin2 = ((System.Windows.Shapes.Rectangle)(target));
            return;
            case 461:
            this.rectPin3 = ((System.Windows.Shapes.Rectangle)(target));
            return;
            case 462:
            this.rectPin4 = ((System.Windows.Shapes.Rectangle)(target));
            return;
            case 463:
            this.rectPin5 = ((System.Windows.Shapes.Rectangle)(target));
            return;
            case 464:
            this.rectPin6 = ((System.Windows.Shapes.Rectangle)(target));
            return;
            case 465:
            this.rectPin7 = ((System.Windows.Shapes.Rectangle)(target));
            return;
            case 466:
            this.rectPin8 = ((System.Windows.Shapes.Rectangle)(target));
            return;
            case 467:
            this.rectPin9 = ((System.Windows.Shapes.Rectangle)(target));
            return;
            case 468:
            this.rectPin10 = ((System.Windows.Shapes.Rectangle)(target));
            return;
            case 469:
            this.rectPin11 = ((System.Windows.Shapes.Rectangle)(target));
            return;
            case 470:
            this.rectPin12 = ((System.Windows.Shapes.Rectangle)(target));
            return;
            case 471:
            this.rectPin13 = ((System.Windows.Shapes.Rectangle)(target));
            return;
            case 472:
            this.rectPin14 = ((System.Windows.Shapes.Rectangle)(target));
            return;
            case 473:
            this.rectPin15 = ((System.Windows.Shapes.Rectangle)(target));
            return;
            case 474:
            this.rectPin16 = ((System.Windows.Shapes.Rectangle)(target));
            return;
            case 475:
            this.rectPin17 = ((System.Windows.Shapes.Rectangle)(target));
            return;
            case 476:
            this.rectPin18 = ((System.Windows.Shapes.Rectangle)(target));
            return;
            case 477:
            this.rectPin19 = ((System.Windows.Shapes.Rectangle)(target));
            return;
            case 478:
            this.rectPin20 = ((System.Windows.Shapes.Rectangle)(target));
            return;
            case 479:
            this.rectPin21 = ((System.Windows.Shapes.Rectangle)(target));
            return;
            case 480:
            this.rectPin22 = ((System.Windows.Shapes.Rectangle)(target));
            return;
            case 481:
            this.rectPin23 = ((System.Windows.Shapes.Rectangle)(target));
            return;
            case 482:
            this.rectPin24 = ((System.Windows.Shapes.Rectangle)(target));
            return;
            case 483:
            this.rectPin25 = ((System.Windows.Shapes.Rectangle)(target));
            return;
            case 484:
            this.rectPin26 = ((System.Windows.Shapes.Rectangle)(target));
            return;
            case 485:
            this.rectPin27 = ((System.Windows.Shapes.Rectangle)(target));
            return;
            case 486:
            this.rectPin28 = ((System.Windows.Shapes.Rectangle)(target));
            return;
            case 487:
            this.rectPin29 = ((System.Windows.Shapes.Rectangle)(target));
            return;
            case 488:
            this.rectPin30 = ((System.Windows.Shapes.Rectangle)(target));
            return;
            case 489:
            this.rectPin31 = ((System.Windows.Shapes.Rectangle)(target));
            return;
            case 490:
            this.rectPin32 = ((System.Windows.Shapes.Rectangle)(target));
            return;
            case 491:
            this.rectPin33 = ((System.Windows.Shapes.Rectangle)(target));
            return;
            case 492:
            this.rectPin34 = ((System.Windows.Shapes.Rectangle)(target));
            return;
            case 493:
            this.rectPin35 = ((System.Windows.Shapes.Rectangle)(target));
            return;
            case 494:
            this.rectPin36 = ((System.Windows.Shapes.Rectangle)(target));
            return;
            case 495:
            this.rectPin37 = ((System.Windows.Shapes.Rectangle)(target));
            return;
            case 496:
            this.rectPin38 = ((System.Windows.Shapes.Rectangle)(target));
            return;
            case 497:
            this.rectPin39 = ((System.Windows.Shapes.Rectangle)(target));
            return;
            case 498:
            this.rectPin40 = ((System.Windows.Shapes.Rectangle)(target));
            return;
            case 499:
            this.rectPin41 = ((System.Windows.Shapes.Rectangle)(target));
            return;
            case 500:
            this.lGPIO0 = ((System.Windows.Controls.Label)(target));
            return;
            case 501:
            this.lGPIO1 = ((System.Windows.Controls.Label)(target));
            return;
            case 502:
            this.lGPIO2 = ((System.Windows.Controls.Label)(target));
            return;
            case 503:
            this.lGPIO3 = ((System.Windows.Controls.Label)(target));
            return;
            case 504:
            this.lGPIO4 = ((System.Windows.Controls.Label)(target));
            return;
            case 505:
            this.lGPIO5 = ((System.Windows.Controls.Label)(target));
            return;
            case 506:
            this.lGPIO6 = ((System.Windows.Controls.Label)(target));
            return;
            case 507:
            this.lGPIO7 = ((System.Windows.Controls.Label)(target));
            return;
            case 508:
            this.lGPIO8 = ((System.Windows.Controls.Label)(target));
            return;
            case 509:
            this.lGPIO9 = ((System.Windows.Controls.Label)(target));
            return;
            case 510:
            this.lGPIO10 = ((System.Windows.Controls.Label)(target));
            return;
            case 511:
            this.lGPIO11 = ((System.Windows.Controls.Label)(target));
            return;
            case 512:
            this.lGPIO12 = ((System.Windows.Controls.Label)(target));
            return;
            case 513:
            this.lGPIO13 = ((System.Windows.Controls.Label)(target));
            return;
            case 514:
            this.lGPIO14 = ((System.Windows.Controls.Label)(target));
            return;
            case 515:
            this.lGPIO15 = ((System.Windows.Controls.Label)(target));
            return;
            case 516:
            this.lGPIO16 = ((System.Windows.Controls.Label)(target));
            return;
            case 517:
            this.lGPIO17 = ((System.Windows.Controls.Label)(target));
            return;
            case 518:
            this.lGPIO18 = ((System.Windows.Controls.Label)(target));
            return;
            case 519:
            this.lGPIO19 = ((System.Windows.Controls.Label)(target));
            return;
            case 520:
            this.lGPIO20 = ((System.Windows.Controls.Label)(target));
            return;
            case 521:
            this.lGPIO21 = ((System.Windows.Controls.Label)(target));
            return;
            case 522:
            this.lGPIO22 = ((System.Windows.Controls.Label)(target));
            return;
            case 523:
            this.lGPIO23 = ((System.Windows.Controls.Label)(target));
            return;
            case 524:
            this.lGPIO24 = ((System.Windows.Controls.Label)(target));
            return;
            case 525:
            this.lGPIO25 = ((System.Windows.Controls.Label)(target));
            return;
            case 526:
            this.lGPIO26 = ((System.Windows.Controls.Label)(target));
            return;
            case 527:
            this.lGPIO27 = ((System.Windows.Controls.Label)(target));
            return;
            case 528:
            this.lGPIO28 = ((System.Windows.Controls.Label)(target));
            return;
            case 529:
            this.lGPIO29 = ((System.Windows.Controls.Label)(target));
            return;
            case 530:
            this.lGPIO30 = ((System.Windows.Controls.Label)(target));
            return;
            case 531:
            this.lGPIO31 = ((System.Windows.Controls.Label)(target));
            return;
            case 532:
            this.lGPIO32 = ((System.Windows.Controls.Label)(target));
            return;
            case 533:
            this.lGPIO33 = ((System.Windows.Controls.Label)(target));
            return;
            case 534:
            this.lGPIO34 = ((System.Windows.Controls.Label)(target));
            return;
            case 535:
            this.lGPIO35 = ((System.Windows.Controls.Label)(target));
            return;
            case 536:
            this.lGPIO36 = ((System.Windows.Controls.Label)(target));
            return;
            case 537:
            this.lGPIO37 = ((System.Windows.Controls.Label)(target));
            return;
            case 538:
            this.lGPIO38 = ((System.Windows.Controls.Label)(target));
            return;
            case 539:
            this.lGPIO39 = ((System.Windows.Controls.Label)(target));
            return;
            case 540:
            this.lGPIO40 = ((System.Windows.Controls.Label)(target));
            return;
            case 541:
            this.lGPIO41 = ((System.Windows.Controls.Label)(target));
            return;
            case 542:
            this.btnGPIOsRead = ((System.Windows.Controls.Button)(target));
            this.btnGPIOsRead.Click += new System.Windows.RoutedEventHandler(this.btnGPIOsRead_Click);
            return;
            case 543:
            this.btnDebugEnableAllow = ((System.Windows.Controls.Button)(target));
            this.btnDebugEnableAllow.Click += new System.Windows.RoutedEventHandler(this.btnTabDebugAllow_Click);
            return;
            case 544:
            this.tabiGPIOs = ((System.Windows.Controls.TabItem)(target));
            return;
            case 545:
            this.testGrid = ((System.Windows.Controls.Grid)(target));
            return;
            case 546:
            this.first = ((System.Windows.Controls.ColumnDefinition)(target));
            return;
            case 547:
            this.second = ((System.Windows.Controls.ColumnDefinition)(target));
            return;
            case 548:
            this.newButton = ((System.Windows.Controls.Button)(target));
            this.newButton.Click += new System.Windows.RoutedEventHandler(this.newButton_Click);
            return;
            }
            this._contentLoaded = true;
        }
    }
}

#pragma warning restore 1591
