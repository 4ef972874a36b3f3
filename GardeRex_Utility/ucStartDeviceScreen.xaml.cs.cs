/*
 * Code-behind that only loads the control's XAML content; it holds no logic.
 */
using System.Windows;
using System.Windows.Controls;

namespace GardeRex_Utility
{
    /// <summary>
    /// Interaction logic for ucStartDeviceScreen.xaml
    /// </summary>
    public partial class ucStartDeviceScreen : UserControl
    {
        public ucStartDeviceScreen()
        {
            InitializeComponent();
        }
    }
}
