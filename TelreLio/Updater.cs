/*
 * Carries out the update once the caller has exited, logging each step to updateLog for the
 * window. Start picks the route by whether the download address contains "http". Remote files are
 * downloaded asynchronously by WebClient into a Bin folder under local application data, then
 * DownloadComplete unzips them through the Shell32 interop and CallerAppStart runs the extracted
 * exe. Local sources go through performCopy, and CallerAppStart runs a setup exe from the install
 * folder. Paths pass between these steps through the shared Settings values, and each ending
 * reports through the CallMeBack delegate and sets canClose.
 */
namespace TelreLio
{
    using Shell32;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.IO;
    using System.Net;
    using System.Windows.Forms;
    using System.Windows.Threading;
    using TelreLio.Properties;

    /// <summary>
    /// Callback into the window: true asks it to close, false only enables the close button.
    /// </summary>
    public delegate void CallMeBack(bool bClose);
    public class Updater : INotifyPropertyChanged
    {
        //bool
        private bool _canClose = false;
        /// <summary>
        /// The window's closing handler cancels closing while this is false; code here sets it
        /// through both the property and _canClose.
        /// </summary>
        public bool canClose
        {
            get { return _canClose; }
            set { _canClose = value; }
        }
        private CallMeBack callMe;
        private List<Process> scActiveProcesses = new List<Process>();//Active Proceses

        private string sCallerAddress = Settings.Default.UnzipAddress;
        private string _sSaveAddress = " ";

        private WebClient client;
        private Uri uri;
        private DispatcherTimer tmr;
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }


        private int _iProgress;//progress bar
        public int iProgress
        {
            get { return _iProgress; }
            set { _iProgress = value; OnPropertyChanged("iProgress"); }
        }

        private bool _bIsLocal;//product is local
        /// <summary>
        /// Set by Start and read by CallerAppStart to choose between the setup search and the
        /// downloaded exe.
        /// </summary>
        public bool bIsLocal
        {
            get { return _bIsLocal; }
            set { _bIsLocal = value; }
        }

        private string _sParentAppName;

        public string sSourceAddress
        {
            get { return _sSaveAddress; }
            set { _sSaveAddress = value; }
        }

        public string sParentAppName
        {
            get { return _sParentAppName; }
            set { _sParentAppName = value; }
        }



        public ObservableCollection<logItem> _updateLog = new ObservableCollection<logItem>();
        /// <summary>
        /// Add to this same collection: the window set its list box's ItemsSource to the instance
        /// held at load.
        /// </summary>
        public ObservableCollection<logItem> updateLog { get { return _updateLog; } set { _updateLog = value;OnPropertyChanged("updateLog") ; } }
        // method handling
        public Updater(CallMeBack callMe)
        {
            this.callMe = callMe;

        }

        /// <summary>
        /// allow to determinate if we use lan or WWW download.
        /// </summary>
        private string ParseParentAppNameAndSource(string sSourceAddress)
        {
            if (sSourceAddress.ToLower().Contains("fs3.example") == true)//we use LAN
            {
                string[] cutAddress = sSourceAddress.Split('\\');
                sParentAppName = cutAddress[cutAddress.Length - 1];
                bIsLocal = true;
            }
            else if (sSourceAddress.Contains("https://norvia.example/resources/otherdocument/powersolutions"))
            {
                string[] cutAddress = sSourceAddress.Split('/');
                sParentAppName = cutAddress[cutAddress.Length - 1];
                sSourceAddress = @"https://norvia.example/resources/software/powersolutions/" + sParentAppName;
                bIsLocal = false;
                return sSourceAddress;
            }

            return sParentAppName;
        }

        /// <summary>
        /// perform copy of files from sSource to serDestination
        /// </summary>
        private bool performCopy(string sSource, string sDestination)
        {
            // Copies each file of sSource into a Bin folder under local application data named
            // after the caller, overwriting files of the same name. It returns false when a file
            // lacks "setup" in its name or anything throws.
            try
            {
                string sCopyDestination = string.Empty;
                string[] allFiles = Directory.GetFiles(sSource);
                foreach (string file in allFiles)
                {
                    string[] cuttedFile = file.Split('\\');

                    //Check if file has setup in
                    if (cuttedFile[cuttedFile.Length - 1].Contains("setup"))
                    {
                        Settings.Default.CallerName = Settings.Default.CallerName.Replace(" ", string.Empty);
                        string sCallerChoppedName = Settings.Default.CallerName.Replace(".exe", string.Empty);
                        // Overwrites InstallAddress, which Start's finally block later passes to
                        // CallerAppStart; caller "My App.exe" gives a MyApp\Bin folder, and
                        // CallerName is stored back without spaces.
                        Settings.Default.InstallAddress = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\Obbetix\" + sCallerChoppedName + @"\Bin";
                        sCopyDestination = Settings.Default.InstallAddress+@"\"+ cuttedFile[cuttedFile.Length - 1];
                    }
                    else
                    {
                        // The first file without "setup" in its name ends the loop, so files
                        // copied before it stay and the rest are skipped.
                        canClose = true ;
                        return false;
                    }

                    File.Copy(file, sCopyDestination, true);
                }
                updateLog.Add(new logItem { sMessage = "New version copied" });
                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show("Exception handled: " + Environment.NewLine + ex);
                updateLog.Add(new logItem { sMessage = "New version unavalible" });
                canClose = true;
                return false;
            }

        }

        /// <summary>
        /// Called once by the window after the caller has exited; DownloadAddress must already be
        /// set.
        /// </summary>
        public void Start()
        {

            updateLog.Add(new logItem { sMessage = "Update proccess has been started" });
            string[] sCheckLocaldiskInPath = Settings.Default.DownloadAddress.Split('\\');
            sSourceAddress = Settings.Default.DownloadAddress;
            // Removes the last '\'-separated segment, so "D:\Share\App\setup.exe" gives
            // "D:\Share\App\", the folder performCopy reads; Replace removes every occurrence of
            // that name.
            string sSourceParentAppName = Settings.Default.DownloadAddress.Replace(sCheckLocaldiskInPath[sCheckLocaldiskInPath.Length - 1], string.Empty);
            sSourceParentAppName.Replace(@"\", string.Empty);
            if (sSourceAddress.Contains("http")==true)
            {
                bIsLocal = false;
            }
            else
            {
                bIsLocal = true;
            }

            if (!bIsLocal)//is Download from WWW
            {
                System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                client = new WebClient();
                try
                {
                    uri = new Uri(@sSourceAddress);

                    int lastSlashInSource = 0;
                    
                    lastSlashInSource = Settings.Default.DownloadAddress.LastIndexOf(@"/");

                    // Keeps the part after the last '/', so ".../pkg/App.zip" gives "App.zip";
                    // with no '/', LastIndexOf is -1 and the whole address is kept.
                    string sSourceFileName = Settings.Default.DownloadAddress.Remove(0, lastSlashInSource + 1);

                    // Drops the last five characters of CallerName, so "Tool.exe " with the
                    // trailing space from startup becomes "Tool"; a shorter name throws into the
                    // catch.
                    string sLocalAddress = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\Obbetix\" + Settings.Default.CallerName.Remove(Settings.Default.CallerName.Length - 5, 5) + @"\Bin";
                    Settings.Default.InstallAddress = sLocalAddress + @"\" + sSourceFileName;
                    //Preparing address for unZip operation
                    sLocalAddress = sLocalAddress + @"\" + sSourceFileName;
                    // InstallAddress and UnzipAddress now both hold the downloaded file's full
                    // path, from which DownloadComplete derives the extraction folder and exe.
                    Settings.Default.UnzipAddress = sLocalAddress;
                    client.DownloadProgressChanged += ChangeProgressBar;
                    // Handlers are attached before DownloadFileAsync, which returns at once;
                    // progress and completion arrive later through these events.
                    client.DownloadFileCompleted += DownloadComplete;

                    client.DownloadFileAsync(uri, sLocalAddress);
                    
                }
                catch (System.Exception error_handler)
                {
                 // Only errors raised before the download starts land here; failures during the
                 // transfer are passed to DownloadComplete.
                 updateLog.Add(new logItem { sMessage = "Error Occured. Do Check Your Internet Connection" });
                    canClose = true;
                }
            }
            else
            {
                try
                {
                    if (performCopy(sSourceParentAppName, Settings.Default.InstallAddress) == true)
                    {
                        updateLog.Add(new logItem { sMessage = "File Copied Sucessfully" });


                    }
                    else
                    {
                        updateLog.Add(new logItem { sMessage = "Error occured check if parent app is not running" });
                    }
                }
                catch
                {
                    return;
                }
                finally
                {
                    // The finally block runs even after the return in catch, so CallerAppStart and
                    // the callback run on every local path.
                    CallerAppStart(Settings.Default.InstallAddress);
                    callMe(false);
                }
            }





        }

        /// <summary>
        /// Runs when the download ends; callMe(false) enables the close button whatever the
        /// outcome.
        /// </summary>
        private void DownloadComplete(object sender, AsyncCompletedEventArgs e)
        {

            callMe(false);
            try
            {
                updateLog.Add(new logItem { sMessage = "Download Completed" });
                int lastIndexOfGlash = Settings.Default.InstallAddress.LastIndexOf('\\');
                // Cuts UnzipAddress at the last '\' of InstallAddress; Start gave both the same
                // value, so "...\Tool\Bin\App.zip" gives "...\Tool\Bin".
                string unZipPath = Settings.Default.UnzipAddress.Remove(lastIndexOfGlash);

                if (UnZip(Settings.Default.UnzipAddress, unZipPath))
                {
                    updateLog.Add(new logItem { sMessage = "Extraction process has been completed" });
                    _canClose = true;

                    // The program started is the zip path with every "zip" replaced by "exe", e.g.
                    // "...\Bin\App.zip" becomes "...\Bin\App.exe".
                    CallerAppStart(Settings.Default.UnzipAddress.Replace(@"zip", @"exe"));
                    callMe(false);
                }
                else
                {

                    updateLog.Add(new logItem { sMessage = "Extraction process has been stopped" });
                    callMe(false);
                    _canClose = true;
                }
            }
            catch (Exception ex)
            {
                canClose = true;
                updateLog.Add(new logItem { sMessage = "Some unknown error occured" });
            }
        }

        /// <summary>
        /// Returns false when the zip is missing or any step throws; otherwise every top-level item
        /// of the archive is copied into folderPath, which is created if absent.
        /// </summary>
        private bool UnZip(string zipFile, string folderPath)
        {
            try
            {

                if (!File.Exists(zipFile))
                {
                    return false;
                }
                //extracted dir is not found, create new one
                if (!Directory.Exists(folderPath))
                {
                    Directory.CreateDirectory(folderPath);
                }
                Shell shl = new Shell();
                Folder destination = shl.NameSpace(folderPath);
                foreach (object obj in shl.NameSpace(zipFile).Items())
                {
                    destination.CopyHere(obj, 20);
                }

                return true;
            }
            catch
            {
                // When UnZip returns false, DownloadComplete sets _canClose back to true.
                canClose = false;
                return false;
            }




        }

        private void ChangeProgressBar(object sender, DownloadProgressChangedEventArgs e)
        {
            // ProgressPercentage runs from 0 to 100, so the Int16 conversion cannot overflow; the
            // setter raises PropertyChanged for bindings on the window's DataContext.
            iProgress = Convert.ToInt16(e.ProgressPercentage);
        }

        /// <summary>
        /// For local updates sInstallFolder is searched for a setup exe; for downloads it is
        /// already the exe path, and the zip is deleted first.
        /// </summary>
        private void CallerAppStart(string sInstallFolder)
        {
            try
            {

                ProcessStartInfo sInfo = new ProcessStartInfo();
                sInfo.UseShellExecute = true;//.NET 10 defaults to false: start the setup through the shell (UAC)
                //we look for info
                if (bIsLocal==true)
                {
                    string sProperName= sInstallFolder + @"\" + Settings.Default.CallerName;
                    string[] temp = Directory.GetFiles(sInstallFolder,"*.exe");
                    //Lets clear our list of filles for proper .exe to load
                    if (temp != null)
                    {
                        // The default built from CallerName is dropped here, so only a setup exe
                        // found in the folder can be started.
                        sProperName = string.Empty;
                        foreach (var item in temp)
                        {
                            // With several matches the last one GetFiles returned wins; the whole
                            // path is tested, so a folder named setup matches every exe.
                            if (item.Contains(@"setup") || item.Contains(@"Setup"))
                            {
                                sProperName = item;
                            }
                           
                        }
                        // With no match sProperName is empty, FileName stays unset, and the
                        // File.Exists check below logs the failure.
                        if (File.Exists(sProperName))
                        {
                            sInfo.FileName = sProperName;
                        }
                    }else
                    {
                        updateLog.Add(new logItem { sMessage = "No file to run has been found" });
                        return;
                    }

                }
                else
                {
                    try
                    {
                        // File.Delete does not throw for a missing file; if it throws otherwise,
                        // FileName stays unset and Process.Start fails into the catch below.
                        File.Delete(Settings.Default.UnzipAddress);
                        updateLog.Add(new logItem { sMessage = "Removing .ZIP files" });
                        sInfo.FileName = sInstallFolder;
                        sInfo.Arguments = @"runas";
                    }catch
                    {
                        updateLog.Add(new logItem { sMessage = "Removing .ZIP files failed" });
                        updateLog.Add(new logItem { sMessage = "Close the application manualy" });
                    }
                  

                }




                try
                {
                    //Here we run the file
                    if (bIsLocal == true)
                    {
                        if (File.Exists(sInfo.FileName) == true)
                        {
                            updateLog.Add(new logItem() { sMessage = "Aplication has been started" });
                            Process.Start(sInfo);
                            // Set before callMe(true) so Window_Closing lets the close through.
                            _canClose = true;
                            callMe(true);
                        }
                        else
                        {
                            updateLog.Add(new logItem() { sMessage = "Aplication cant be started due to Updater internal error." });
                            
                            callMe(true);
                            return;
                        }

                    }
                    else
                    {
                        updateLog.Add(new logItem() { sMessage = "Install wizard has been started" });
                        Process.Start(sInfo);
                        // DownloadComplete already set _canClose before calling here, so this
                        // close goes through.
                        callMe(true);
                    }
                }
                catch (Exception ex)
                {
                    // Process.Start throws when the user declines elevation or the file cannot
                    // run; the window stays open and the message is logged.
                    MessageBox.Show("Instalaton was canceld by user" + Environment.NewLine + " or another error was hanedled", "Instalation has been stopped", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    updateLog.Add(new logItem() { sMessage = ex.Message });
                    
                    _canClose = true;
                }

            }
            catch (Exception EX)
            {

                // Errors outside the start attempt, such as a missing folder in GetFiles, end here
                // with no log entry and no callback.
                _canClose = true;

            }
        }

        private void Process_Exited1(object sender, EventArgs e)
        {
            Start();

        }
    }
}
