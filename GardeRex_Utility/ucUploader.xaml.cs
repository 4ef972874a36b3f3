/*
 * Code-behind for a firmware upload panel: each button hands its action to the uploader object
 * given to Init, whose bind object becomes the DataContext for the XAML. Init must run before any
 * button is clicked, since every handler uses uploadObj.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;

namespace GARDEREX_Utility
{
    /// <summary>
    /// Interaction logic for ucUploader.xaml
    /// </summary>
    public partial class ucUploader : UserControl
    {
        private FenriTro.base_Uploader uploadObj;

        public ucUploader()
        {
            InitializeComponent();
        }

        public void Init(FenriTro.Uploader uploadObj)
        {
            this.uploadObj = uploadObj;
            DataContext = uploadObj.bind;
        }

        private void btnPathBrowse_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog oFileDlg = new Microsoft.Win32.OpenFileDialog();

            oFileDlg.Filter = "Hex files (*.hex;*.bps)|*.hex;*.bps|All files (*.*)|*.*"; // filter

            if (oFileDlg.ShowDialog() == true)
            {
                // Browse loads the chosen file with true as second argument; Upload reloads
                // whatever path tbPath holds with false before starting.
                uploadObj.LoadHexFile(oFileDlg.FileName, true);
            }
        }

        private void btnBreakUpload_Click(object sender, RoutedEventArgs e)
        {
            uploadObj.Break();
        }

        private void btnUpload_Click(object sender, RoutedEventArgs e)
        {
            // The upload starts only when LoadHexFile reports success.
            if (uploadObj.LoadHexFile(tbPath.Text, false))
            {
                uploadObj.StartFWUpload();
            }
        }

        private void btnClearLog_Click(object sender, RoutedEventArgs e)
        {
            // The log text lives in uploadObj.bind.UploadLog, which the export below also reads.
            uploadObj.bind.UploadLog = "";
        }
        private void tbUploadLog_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Keeps the newest log lines in view each time the text changes.
            tbUploadLog.ScrollToEnd();
        }

        private void btnEraseLog_Click(object sender, RoutedEventArgs e)
        {
            uploadObj.StartEraseLog();
        }
        private void btnSaveLog_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.SaveFileDialog saveFileDialog = new Microsoft.Win32.SaveFileDialog();

            saveFileDialog.Filter = "Csv file (*.csv)|*.csv"; //filter

            if (saveFileDialog.ShowDialog() == true)
            {
                uploadObj.SaveLog(saveFileDialog.FileName);
            }
        }
        private void btnReadLog_Click(object sender, RoutedEventArgs e)
        {
            uploadObj.StartReadLog();
        }

        private void btnForceBld_Click(object sender, RoutedEventArgs e)
        {
            uploadObj.StartForceBoot();
        }
        private void btnExportLog_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.SaveFileDialog saveFileDialog = new Microsoft.Win32.SaveFileDialog();

            saveFileDialog.Filter = "Txt file (*.txt)|*.txt"; //filter

            if (saveFileDialog.ShowDialog() == true)
            {
                try
                {
                    // The exported file starts with the entry assembly's name, its
                    // Major.Minor.Build version and the current local date and time, then two
                    // empty lines, then the log text.
                    System.Version version = System.Reflection.Assembly.GetEntryAssembly().GetName().Version;
                    String name = System.Reflection.Assembly.GetEntryAssembly().GetName().Name;
                    StreamWriter swLogFile = new StreamWriter(saveFileDialog.FileName);

                    swLogFile.Write(name + " log" + Environment.NewLine);
                    swLogFile.Write(name + " : " + version.Major.ToString() + "." + version.Minor.ToString() + "." + version.Build.ToString() + Environment.NewLine);
                    swLogFile.Write("Date : " + DateTime.Now.ToString() + Environment.NewLine + Environment.NewLine + Environment.NewLine);
                    swLogFile.Write(uploadObj.bind.UploadLog);
                    swLogFile.Close();
                    MessageBox.Show("Log is exported");
                }
                catch
                {
                    // Any failure, such as a file that cannot be opened or written, only shows
                    // this message.
                    MessageBox.Show("Export log error");
                }
            }
        }
    }
}
