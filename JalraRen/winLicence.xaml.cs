/*
 * About window that also accepts a licence key. OK copies four key text boxes into a
 * License.LicenseKey and passes it to License.CheckLicenseKey. Only when that returns true does it
 * call License.WriteLicenseFile, showing an error box if the write reports failure. The window
 * closes in every case.
 */
using System.Windows;
using System.Windows.Controls;

namespace JalraRen
{
    /// <summary>
    /// Interaction logic for winLicence.xaml
    /// </summary>
    public partial class winLicence : Window
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public winLicence()
        {
            InitializeComponent();
            this.Title = "About";
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {

        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            License.LicenseKey sKey = new License.LicenseKey();
            try
            {
                // If reading any text box throws, the catch sets all four parts to empty strings,
                // so the check still receives a fully assigned key.
                sKey.sKeyA = this.tbLicenseKeyA.Text;
                sKey.sKeyB = this.tbLicenseKeyB.Text;
                sKey.sKeyD = this.tbLicenseKeyD.Text;
                sKey.sKeyE = this.tbLicenseKeyE.Text;
            }
            catch
            {
                sKey.sKeyA = "";
                sKey.sKeyB = "";
                sKey.sKeyD = "";
                sKey.sKeyE = "";
            }

            if (License.CheckLicenseKey(sKey))
            {
                if (!License.WriteLicenseFile())
                {
                    MessageBox.Show("Write License File error","Information",MessageBoxButton.OK,MessageBoxImage.Error);
                }
                // Reached after any error box is dismissed, so the window closes whether or not
                // the write succeeded.
                this.Close();
            }
            else
            {
                this.Close();
            }
        }
    }
}
