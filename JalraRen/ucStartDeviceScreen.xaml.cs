using System.Windows.Controls;

namespace JalraRen
{
    /// <summary>
    /// Interaction logic for ucStartDeviceScreen.xaml
    /// </summary>
    public partial class ucStartDeviceScreen : UserControl
    {
        /// <summary>
        /// Start screen with an empty grid and no logic of its own.
        /// </summary>
        public ucStartDeviceScreen()
        {
            InitializeComponent();
        }
    }
}
