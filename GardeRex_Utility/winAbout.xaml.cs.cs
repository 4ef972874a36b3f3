/*
 * About window that fills its labels from attributes of the executing assembly, through the
 * accessor properties below, and shows the current licence from License. The licence button opens
 * winLicence filled with the stored key parts as a modal dialog, and closes this window once that
 * dialog returns.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Reflection;
using System.ComponentModel;

namespace GardeRex_Utility
{
    /// <summary>
    /// Interaction logic for winAbout.xaml
    /// </summary>
    public partial class winAbout : System.Windows.Window
    {
        public winAbout()
        {
            InitializeComponent();
            this.Title = "About";
            // Each accessor queries the executing assembly's attributes afresh on every read.
            lProductName.Content = AssemblyProduct;
            // Shown as "Version " followed by the four-part assembly version.
            lVersion.Content = string.Format("Version {0}", AssemblyVersion);
            lCopyright.Content = AssemblyCopyright;
            lCompanyName.Content = AssemblyCompany;
            tbDescription.Text = AssemblyDescription;

            // Read from the static License class; nothing here updates it.
            lLicense.Content = License.sCurrentUserLicense;
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {

        }

        #region Assembly Attribute Accessors
        /// <summary>
        /// Summary description for AssemblyInfo.
        /// </summary>
        public string AssemblyTitle
        {
            // Falls back to the assembly file name without extension when the title attribute is
            // missing or empty, so a CodeBase ending in Tool.exe gives Tool.
            get
            {
                object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyTitleAttribute), false);
                if (attributes.Length > 0)
                {
                    AssemblyTitleAttribute titleAttribute = (AssemblyTitleAttribute)attributes[0];
                    if (titleAttribute.Title != "")
                    {
                        return titleAttribute.Title;
                    }
                }
                return System.IO.Path.GetFileNameWithoutExtension(Assembly.GetExecutingAssembly().CodeBase);
            }
        }

        public string AssemblyVersion
        {
            get
            {
                // Version.ToString gives all four parts, major.minor.build.revision.
                return Assembly.GetExecutingAssembly().GetName().Version.ToString();
            }
        }

        public string AssemblyDescription
        {
            get
            {
                object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyDescriptionAttribute), false);
                if (attributes.Length == 0)
                {
                    return "";
                }
                return ((AssemblyDescriptionAttribute)attributes[0]).Description;
            }
        }

        public string AssemblyProduct
        {
            get
            {
                object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyProductAttribute), false);
                if (attributes.Length == 0)
                {
                    return "";
                }
                return ((AssemblyProductAttribute)attributes[0]).Product;
            }
        }

        public string AssemblyCopyright
        {
            get
            {
                object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyCopyrightAttribute), false);
                if (attributes.Length == 0)
                {
                    return "";
                }
                return ((AssemblyCopyrightAttribute)attributes[0]).Copyright;
            }
        }

        public string AssemblyCompany
        {
            get
            {
                object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyCompanyAttribute), false);
                if (attributes.Length == 0)
                {
                    return "";
                }
                return ((AssemblyCompanyAttribute)attributes[0]).Company;
            }
        }
        #endregion

        private void btnLicence_Click(object sender, RoutedEventArgs e)
        {
            // Key boxes are filled before ShowDialog so the dialog opens showing the current key.
            winLicence winLicense = new winLicence();
            winLicense.tbLicenseKeyA.Text = License.sCurrentUserLicenseKey.sKeyA;
            winLicense.tbLicenseKeyB.Text = License.sCurrentUserLicenseKey.sKeyB;
            winLicense.tbLicenseKeyD.Text = License.sCurrentUserLicenseKey.sKeyD;
            winLicense.tbLicenseKeyE.Text = License.sCurrentUserLicenseKey.sKeyE;
            // ShowDialog blocks until the licence window closes; this window then closes as well.
            winLicense.ShowDialog();
            this.Close();
        }
    }
}
