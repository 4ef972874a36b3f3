/*
 * Checks whether a newer build of the entry application is available, either from a local or
 * network folder or from an online text file naming the latest version, and hands installation to
 * a helper executable. A constructor chooses the mode and builds the destination path.
 * CheckForSetupAndRemove clears leftover setup files, runs the matching availability check and, on
 * finding a newer version, sets CanShutDown false and invokes the callback. The checks rewrite
 * sSourceLocal or sSourceDownload to the exact setup file, so StartInstall must follow a
 * successful check. StartInstall launches the helper elevated, then sets CanShutDown true and
 * invokes the callback again.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Security.Principal;

namespace ZennoTec
{
    /// <summary>
    /// Invoked both when an update is found and after the installer has started; CanShutDown tells
    /// the receiver which case applies.
    /// </summary>
    public delegate void CallBackDelegate();
    public delegate void MessageDelegate(Message msg);

    public class Updater
    {
        CallBackDelegate _CallBackToCloseMethod = null;

        string _sSourceLocal = @"\\fileserver.example\Engineering\SW\GardeRex_Utility\Bin\GardeRex_Utility.exe";
        string _sSourceFTPUpdateInfo = "https://updates.example/software/sc-utility-update.txt";
        string _sSourceDownload = "https://updates.example/software/sc-utility-setup-";
        /// <summary>
        /// Every public constructor overwrites this with the full path of the installed exe.
        /// </summary>
        string _sDestination = " ";



        private bool _canShutDown = false;

        /// <summary>
        /// Selects the local or online branch in both CheckForSetupAndRemove and StartInstall.
        /// </summary>
        private bool _isLocalUpdate = false;

        /// <summary>
        /// Private, so an Updater can only be built with a callback.
        /// </summary>
        private Updater()
        {

        }

        public bool CanShutDown
        {
            get
            {
                return _canShutDown; ;
            }
            set
            {
                _canShutDown = value;
            }
        }

        public CallBackDelegate CallBackToCloseMethod
        {
            get
            {
                return _CallBackToCloseMethod;
            }
            set
            {
                _CallBackToCloseMethod = value;
            }
        }

        public string sSourceLocal
        {
            get
            {
                return _sSourceLocal;
            }
            set
            {
                _sSourceLocal = value;
            }

        }

        public string sSourceFTP
        {
            get
            {
                return _sSourceFTPUpdateInfo;
            }
            set
            {
                _sSourceFTPUpdateInfo = value;
            }

        }
        public string sSourceDownload
        {
            get
            {
                return _sSourceDownload;
            }
            set
            {
                _sSourceDownload = value;
            }

        }

        public string sDestination
        {
            get
            {
                return _sDestination;
            }
            set
            {
                _sDestination = value;
            }
        }

        public bool isLocalUpdate
        {
            get
            {
                return _isLocalUpdate;
            }
            set
            {
                _isLocalUpdate = value;

            }
        }



        /// <summary>
        /// Online-only mode. The destination becomes
        /// LocalApplicationData\&lt;vendor&gt;\App\Bin\App.exe, where App is the entry assembly
        /// name.
        /// </summary>
        public Updater(CallBackDelegate CallBack, string sSoruceDownloadAddress, string sFileToCheckVersionOnline)
        {
            sSourceDownload = sSoruceDownloadAddress;
            sSourceFTP = sFileToCheckVersionOnline;
            isLocalUpdate = false;
            CallBackToCloseMethod = CallBack;
            sDestination = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\Obbetix\\" + Assembly.GetEntryAssembly().GetName().Name + "\\Bin\\" + Assembly.GetEntryAssembly().GetName().Name + ".exe";

        }

        /// <summary>
        /// Local-only mode, where sSourceLocalAddress is the path of the exe in the update folder.
        /// </summary>
        public Updater(CallBackDelegate CallBack, string sSourceLocalAddress)
        {
            sSourceLocal = sSourceLocalAddress;
            isLocalUpdate = true;
            CallBackToCloseMethod = CallBack;
            sDestination = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\Obbetix\\" + Assembly.GetEntryAssembly().GetName().Name + "\\Bin\\" + Assembly.GetEntryAssembly().GetName().Name + ".exe";

        }

        /// <summary>
        /// Mixed mode is local when the folder of sSourceLocal exists and online otherwise.
        /// </summary>
        public Updater(CallBackDelegate CallBack, string sSoruceDownloadAddress, string sSourceLocalAddressLocal, string sFileToCheckVersionOnline)
        {
            sSourceDownload = sSoruceDownloadAddress;
            sSourceFTP = sFileToCheckVersionOnline;
            sSourceLocal = sSourceLocalAddressLocal;
            CallBackToCloseMethod = CallBack;
            sDestination = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
            sDestination = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\Obbetix\\" + Assembly.GetEntryAssembly().GetName().Name + "\\Bin\\" + Assembly.GetEntryAssembly().GetName().Name + ".exe";

            // Stripping "\App.exe" from "\\server\share\Bin\App.exe" leaves "\\server\share\Bin",
            // and that folder is what gets tested.
            if (Directory.Exists(sSourceLocal.Replace("\\" + Assembly.GetEntryAssembly().GetName().Name + ".exe", string.Empty)))
            {
                isLocalUpdate = true;
            }
            else
            {
                isLocalUpdate = false;
            }
        }


        public void CheckForSetupAndRemove()
        {
            // The installed Bin folder is created if missing so that GetFiles below cannot fail on
            // it.
            string Path = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\Obbetix\\" + Assembly.GetEntryAssembly().GetName().Name + "\\Bin\\";
            //check and delete setup files
            if (!Directory.Exists(Path))
            {
                Directory.CreateDirectory(Path);
            }

            if (Directory.Exists(Path))
            {
                foreach (string afilename in System.IO.Directory.GetFiles(Path))
                {
                    // Only file paths containing "setup" or "Setup" are deleted; a file that
                    // cannot be deleted, for example because it is locked, is skipped.
                    if (afilename.Contains("setup") || afilename.Contains("Setup"))
                    {
                        try
                        {
                            System.IO.File.Delete(afilename);
                        }
                        catch { }
                    }
                }
            }//DELETE SETUP FILES IN BIN FOLDER


            //CHECK FOR UPDATES
            if (isLocalUpdate)
            {
                try
                {
                    // Removes the exe name so the folder itself is searched for a setup file.
                    string sExe = sSourceLocal.Replace("\\" + Assembly.GetEntryAssembly().GetName().Name + ".exe", string.Empty);
                    if (UpdateAvailableLocal(sExe))
                    {
                        // False tells the callback that an update is ready, not that the installer
                        // has started.
                        CanShutDown = false;
                        CallBackToCloseMethod();
                    }
                }
                catch (Exception) { }//UNAUTHORIZE ACCESS, NO INTERNET
            }

            // The local branch never changes isLocalUpdate, so only one of the two checks runs.
            if (!isLocalUpdate)
            {
                try
                {
                    // Network or read errors thrown inside UpdateAvailableOnline are caught here
                    // and end the check.
                    if (UpdateAvailableOnline(sSourceFTP))
                    {
                        CanShutDown = false;
                        CallBackToCloseMethod();
                    }
                }
                catch (Exception) { }//UNAUTHORIZE ACCESS, NO INTERNET
            }


        }

        public void StartInstall()
        {
            // Uses the source path that the last successful availability check rewrote.
            if (isLocalUpdate)
            {
                InstallerRun(sSourceLocal, sDestination);
            }
            else
            {
                InstallerRun(sSourceDownload, sDestination);
            }
        }





        private void InstallerRun(string sSource, string sDestination)
        {
            try
            {
                // Source, destination and exe name are joined with '*' into one argument string,
                // e.g. "src*dest*App.exe".
                string arguments = sSource + "*" + sDestination + "*" + Assembly.GetEntryAssembly().GetName().Name + ".exe";
                string updater_process = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location) + "\\TelreLio.exe";

                // When the helper is missing, nothing is launched and the callback is not invoked.
                if (File.Exists(updater_process))
                {

                    // UseShellExecute must be true for the "runas" verb to request elevation; if
                    // the user declines the prompt, Process.Start throws Win32Exception, which is
                    // caught, so CanShutDown and the callback are left untouched.
                    var process = new Process
                    {
                        StartInfo =
                        {
                            FileName = updater_process,
                            UseShellExecute = true,
                            Verb = "runas",
                            Arguments = arguments,
                        }
                    };
                    process.Start();
                    // Signals the callback that the application may now close so the helper can
                    // replace the exe.
                    CanShutDown = true;
                    CallBackToCloseMethod();
                }

            }
            catch (Win32Exception) { }

        }

        private bool UpdateAvailableLocal(string sNewFileDirectory)
        {
            // Defaults to App.exe in the folder; a file whose path contains "setup" or "Setup"
            // replaces it, and the last such match wins.
            string sSetupName = sNewFileDirectory + "\\" + Assembly.GetEntryAssembly().GetName().Name + ".exe";
            string[] files = System.IO.Directory.GetFiles(sNewFileDirectory, "*exe");
            foreach (string s in files)
            {
                if (s.Contains("setup") || s.Contains("Setup"))  //FIND FILE WITH SETUP NAME
                {
                    sSetupName = s;
                }
            }

            if (File.Exists(sSetupName))
            {
                try
                {
                    Version versionDownload = new Version(FileVersionInfo.GetVersionInfo(sSetupName).ProductVersion);
                    if (CompareVersions(versionDownload))//NEWER VERSION FOUND
                    {
                        // Stores the setup file's path for StartInstall.
                        sSourceLocal = sSetupName;
                        return true;
                    }
                    else
                    {
                        return false;//NEWER VERSION NOT FOUND
                    }
                }
                catch (Exception)
                {
                    return false;//EXCEPTION OCCURE, PROBABLY NO INTERNET OR UNAUTHORIZED ACCESS
                }
            }
            else
            {
                return false;
            }

        }

        private bool UpdateAvailableOnline(string sNewFileDirectory)
        {
            // Sets TLS 1.2 for the whole process before the request is made.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            WebClient client = new WebClient() ;
            Stream stream = client.OpenRead(sNewFileDirectory);
            StreamReader reader = new StreamReader(stream);

            string fileContent = reader.ReadToEnd();//READ FILE W/ NEW APP VERSION NAME
            string version;
            string sCurrentProcess = System.Diagnostics.Process.GetCurrentProcess().ProcessName;
            // Drops ".vshost" and lowercases the name so it matches the lowercased file content.
            sCurrentProcess = sCurrentProcess.Replace(".vshost", string.Empty);
            sCurrentProcess = sCurrentProcess.ToLower();
            // For process "MyApp" and content "MyApp_Setup_1.2.3", lowering and removing "myapp_"
            // gives "setup_1.2.3", and the next line turns that into " 1.2.3".
            version = fileContent.ToLower().Replace(sCurrentProcess + "_", string.Empty);//GET VERSION NUMBER
            version = version.Replace("setup_", " ");
            stream.Close();
            reader.Close();
            client.Dispose();
            // Appends the version and ".zip" to the download prefix and then removes every space,
            // giving "...setup-1.2.3.zip".
            sSourceDownload = sSourceDownload + version + ".zip";
            sSourceDownload = sSourceDownload.Replace(" ", "");
            try
            {
                // If the version text does not parse, the method returns false.
                if (CompareVersions(new Version(version)))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch
            {
                return false;
            }
        }



        private bool CompareVersions(Version newFileVersion)
        {
            // Reads the ProductVersion of the path built from the entry assembly's location to get
            // the current version.
            Version currentFileVersion = new Version(FileVersionInfo.GetVersionInfo(@Path.GetDirectoryName(Assembly.GetEntryAssembly().Location + "\\" + Assembly.GetEntryAssembly().GetName().Name + ".exe")).ProductVersion);


            // Gives true only when the new version is strictly greater; equal or older versions
            // give false.
            if (newFileVersion.CompareTo(currentFileVersion) == 1)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
    }
}
