/*
 * Keeps the three CHIM button captions in step with the selected module's flags held by the device
 * object. A change of the module combo box, or a switch of the tab control to index 3, runs the
 * same sequence. The device's message flags are zeroed, the module's flags are fetched and set for
 * the message, and only then are the captions recomputed from the device's per-module flag arrays.
 */
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Media;
using System.Windows.Threading;

using ZennoTec;
using GardeRex_API;

namespace JalraRen.LORBEBEX_01
{
    /// <summary>
    /// Interaction logic for ucDevice_LORBEBEX-01.xaml
    /// </summary>
    public partial class ucDevice_LORBEBEX_01 : UserControl
    {
        /// <summary>
        /// Flag 0 drives the connect caption, flag 1 the sine caption and flag 2 the test caption,
        /// and a false flag shows the enable-style wording. The combo index chooses which module's
        /// array is read, so index 1 reads module2ChimFlags. An index outside 0 to 2, such as -1
        /// with nothing selected, matches no branch and leaves all three captions unchanged.
        /// </summary>
        public void SetButtonsAcccordingly()
        {
            if (cbTabEepromChimSelectModule.SelectedIndex == 0)
            {
                if (device.module1ChimFlags[0] == false) btnTabMonitorCHIMConnect.Content = "Connect";
                else btnTabMonitorCHIMConnect.Content = "Disconnect";

                if (device.module1ChimFlags[1] == false) btnTabMonitorCHIMSineEnable.Content = "Sine Enable";
                else btnTabMonitorCHIMSineEnable.Content = "Sine Disable";

                if (device.module1ChimFlags[2] == false) btnTabMonitorCHIM100REnable.Content = "Test Enable";
                else btnTabMonitorCHIM100REnable.Content = "Test Disable";
            }

            if (cbTabEepromChimSelectModule.SelectedIndex == 1)
            {
                if (device.module2ChimFlags[0] == false) btnTabMonitorCHIMConnect.Content = "Connect";
                else btnTabMonitorCHIMConnect.Content = "Disconnect";

                if (device.module2ChimFlags[1] == false) btnTabMonitorCHIMSineEnable.Content = "Sine Enable";
                else btnTabMonitorCHIMSineEnable.Content = "Sine Disable";

                if (device.module2ChimFlags[2] == false) btnTabMonitorCHIM100REnable.Content = "Test Enable";
                else btnTabMonitorCHIM100REnable.Content = "Test Disable";
            }

            if (cbTabEepromChimSelectModule.SelectedIndex == 2)
            {
                if (device.module3ChimFlags[0] == false) btnTabMonitorCHIMConnect.Content = "Connect";
                else btnTabMonitorCHIMConnect.Content = "Disconnect";

                if (device.module3ChimFlags[1] == false) btnTabMonitorCHIMSineEnable.Content = "Sine Enable";
                else btnTabMonitorCHIMSineEnable.Content = "Sine Disable";

                if (device.module3ChimFlags[2] == false) btnTabMonitorCHIM100REnable.Content = "Test Enable";
                else btnTabMonitorCHIM100REnable.Content = "Test Disable";
            }
        }

        private void cbTabEepromChimSelectModule_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Captions are refreshed last so they read the flags after the three device calls have
            // run for the newly selected index.
            device.ZeroChimFlagsForMessage();
            device.GetChimFlags(cbTabEepromChimSelectModule.SelectedIndex);
            device.SetChimFlagsForMessage(cbTabEepromChimSelectModule.SelectedIndex);
            SetButtonsAcccordingly();
        }

        private void tcDeviceControlTabs_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Only tab index 3 triggers the refresh, and selecting any other tab leaves the flags
            // and captions untouched.
            if(tcDeviceControlTabs.SelectedIndex == 3)
            {
                device.ZeroChimFlagsForMessage();
                device.GetChimFlags(cbTabEepromChimSelectModule.SelectedIndex);
                device.SetChimFlagsForMessage(cbTabEepromChimSelectModule.SelectedIndex);
                SetButtonsAcccordingly();
            }
        }
    }
}
