/*
 * Copies the command-line parts, split on '*', into the download address, install address and
 * caller name settings before the window starts.
 */
using System.Windows;

namespace TelreLio
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        public string address = "addr";

        protected override void OnStartup(StartupEventArgs e)
        {
            try
            {
                string Args = " ";
                foreach (var item in e.Args)
                {
                    Args += item + " ";
                }
                Args.Remove(Args.Length - 2);
                // Arguments are rejoined with spaces first, so "a" and "b*c" give " a b" and "c ";
                // too few parts throw, and the catch keeps whichever settings were already set.
                string[] cuttedArgs = Args.Split('*');
                TelreLio.Properties.Settings.Default.DownloadAddress = cuttedArgs[0];
                TelreLio.Properties.Settings.Default.InstallAddress = cuttedArgs[1];
                TelreLio.Properties.Settings.Default.CallerName = cuttedArgs[2];
            }
            catch { }
            base.OnStartup(e);
        }
    }
}
