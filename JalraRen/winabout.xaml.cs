using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Navigation;
using System.Windows.Threading;

namespace JalraRen
{
    public partial class winAbout : Window
    {
        private winMainWindow window;
        /// <summary>
        /// Starts as passed in and becomes true only after a licence file loads in this window.
        /// While it is false, closing this window ends the whole application.
        /// </summary>
        private bool isValidLicence;

        /// <summary>
        /// Shows product data from the executing assembly's attributes, the current licence, and
        /// the referenced libraries whose names contain "obbetix". When isValidLicence is false,
        /// the user is asked to pick a licence first.
        /// </summary>
        public winAbout(winMainWindow window, bool isValidLicence)
        {
            InitializeComponent();
            this.Title = "About";
            this.window = window;
            this.isValidLicence = isValidLicence;

            lProductName.Content = AssemblyProduct;
            lVersion.Content = string.Format("Version {0}", AssemblyVersion);
            lCopyright.Content = AssemblyCopyright;
            lCompanyName.Content = "Company : " + AssemblyCompany;
            // The licence version is appended only when one is set.
            if(License.userLincenceVersion != "")
            {
                lLicense.Content = "License : " + License.user + " v:" + License.userLincenceVersion;
            } else
            {
                lLicense.Content = "License : " + License.user;
            }
            if(isValidLicence == false)
            {
                MessageBox.Show("Read License File error, please select correct license. ", "Information", MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.OK, MessageBoxOptions.DefaultDesktopOnly);
                // Topmost keeps this window above the others while no valid licence is loaded.
                Topmost = true;
            }

            List<GridContentClass> gridContent = new List<GridContentClass>();
            // Lists the references of the entry assembly, not the loaded assemblies, so each
            // version shown is the one recorded at build time. The match ignores case, so names
            // containing "Obbetix" or "OBBETIX" both pass.
            var asCol = Assembly.GetEntryAssembly().GetReferencedAssemblies()
                .ToList()
                .AsEnumerable()
                .Where(data => data.Name.ToLower().Contains("obbetix"));

            foreach (AssemblyName an in asCol)
            {
                gridContent.Add(new GridContentClass() { Column1 = an.Name, Column2 = an.Version.ToString() });
            }
            dataGridDll.ItemsSource = gridContent;
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        #region Assembly Attribute Accessors

        public string AssemblyTitle
        {
            get
            {
                // Get all Title attributes on this assembly
                object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyTitleAttribute), false);
                // If there is at least one Title attribute
                if (attributes.Length > 0)
                {
                    // Select the first one
                    AssemblyTitleAttribute titleAttribute = (AssemblyTitleAttribute)attributes[0];
                    // If it is not an empty string, return it
                    if (titleAttribute.Title != "")
                        return titleAttribute.Title;
                }
                // If there was no Title attribute, or if the Title attribute was the empty string, return the .exe name
                return System.IO.Path.GetFileNameWithoutExtension(Assembly.GetExecutingAssembly().CodeBase);
            }
        }

        public string AssemblyVersion
        {
            get
            {
                return Assembly.GetExecutingAssembly().GetName().Version.ToString();
            }
        }

        public string AssemblyDescription
        {
            get
            {
                // Get all Description attributes on this assembly
                object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyDescriptionAttribute), false);
                // If there aren't any Description attributes, return an empty string
                if (attributes.Length == 0)
                    return "";
                // If there is a Description attribute, return its value
                return ((AssemblyDescriptionAttribute)attributes[0]).Description;
            }
        }

        public string AssemblyProduct
        {
            get
            {
                // Get all Product attributes on this assembly
                object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyProductAttribute), false);
                // If there aren't any Product attributes, return an empty string
                if (attributes.Length == 0)
                    return "";
                // If there is a Product attribute, return its value
                return ((AssemblyProductAttribute)attributes[0]).Product;
            }
        }

        public string AssemblyCopyright
        {
            get
            {
                // Get all Copyright attributes on this assembly
                object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyCopyrightAttribute), false);
                // If there aren't any Copyright attributes, return an empty string
                if (attributes.Length == 0)
                    return "";
                // If there is a Copyright attribute, return its value
                return ((AssemblyCopyrightAttribute)attributes[0]).Copyright;
            }
        }

        public string AssemblyCompany
        {
            get
            {
                // Get all Company attributes on this assembly
                object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyCompanyAttribute), false);
                // If there aren't any Company attributes, return an empty string
                if (attributes.Length == 0)
                    return "";
                // If there is a Company attribute, return its value
                return ((AssemblyCompanyAttribute)attributes[0]).Company;
            }
        }
        #endregion

        /// <summary>
        /// Checks the file before loading it. Only a successful load updates the main window title,
        /// the label, the device controls and isValidLicence. A cancelled dialog changes nothing.
        /// </summary>
        private void btnLicence_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog ofd = new Microsoft.Win32.OpenFileDialog();

            ofd.Filter = "License files (*.lic)|*.lic|All files (*.*)|*.*";

            Nullable<bool> result = ofd.ShowDialog();

            // Process open file dialog box results 
            if (result == true)
            {
                if (License.isValidLicense(ofd.FileName))
                {
                    if (License.load(ofd.FileName))
                    {
                        window.Title = "JalraRen " + string.Format("{0}", Assembly.GetExecutingAssembly().GetName().Version.ToString()) + " - License " + License.user;
                        if (License.userLincenceVersion != "")
                        {
                            lLicense.Content = "License : " + License.user + " v." + License.userLincenceVersion;
                            MessageBox.Show("Loading license was successful" + Environment.NewLine + "License : " + License.user + " v." + License.userLincenceVersion, "", MessageBoxButton.OK, MessageBoxImage.Information);
                        }
                        else
                        {
                            lLicense.Content = "License : " + License.user;
                            MessageBox.Show("Loading license was successful" + Environment.NewLine + "License : " + License.user, "", MessageBoxButton.OK, MessageBoxImage.Information);
                        }

                        window.ucDev.UpdateControls();
                        License.GetDevListLicensed();
                        // Set last, so this window can close without ending the application only
                        // after every step above has run.
                        isValidLicence = true;
                    }
                    else
                    {
                        MessageBox.Show("License loading failed !", "", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
                else
                    MessageBox.Show("License file is not valid !", "", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Without a valid licence, closing this window shuts the tool down before any device or
        /// setting is loaded, so nothing is saved.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (isValidLicence == false)
            {
                Environment.Exit(Environment.ExitCode);
            }
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // Shell execute opens the link with the system's default handler. Marking the event
            // handled stops WPF from acting on it again.
            System.Diagnostics.ProcessStartInfo si = new System.Diagnostics.ProcessStartInfo(e.Uri.AbsoluteUri);
            si.UseShellExecute = true;
            System.Diagnostics.Process.Start(si);
            e.Handled = true;
        }
    }
}
