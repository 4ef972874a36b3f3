/*
 * Waits for the calling application to exit, then hands the update to Updater, whose log and
 * progress the window binds. A one-second timer checks running process names for the caller name.
 * The first tick that finds none stops the timer and calls Updater.Start, and the tick after five
 * finds gives up. Updater reports back through allowClosing, and canClose decides whether the
 * window may close.
 */
namespace TelreLio
{
    using System;
    using System.Windows;
    using TelreLio.Properties;
    using System.Windows.Threading;
    using System.Diagnostics;
using System.ComponentModel;

/// <summary>
/// Interaction logic for MainWindow.xaml
/// </summary>

    public partial class MainWindow : Window///Interaction For Main Window
    {
        private DispatcherTimer dp;//declaration of timer 
        Updater updater;
        public MainWindow()
        {
            InitializeComponent();//Intialize method
            Title = "Norvia Updater";
        }
        

        private void Window_Loaded(object sender, RoutedEventArgs e)//Eventhandler
        {
            // allowClosing becomes Updater's callback; a true argument also closes the window.
            updater = new Updater(allowClosing);
            this.DataContext = updater;
            listBox.ItemsSource = updater.updateLog;
            btnClose.IsEnabled = false;


            // "NotAssigned" is the settings default, so this branch runs only when startup stored
            // another download address.
            if (Settings.Default.DownloadAddress != "NotAssigned")//We show some message if we do not have proper input data
            {
                try
                {
                    //decralation of timer and   dispatcher timer 
                    updater.updateLog.Add(new logItem { sMessage = "Updater Waits for Parent Application Stop " });
                    dp = new DispatcherTimer();
                    dp.Interval = new TimeSpan(0, 0, 1);
                    // DispatcherTimer ticks on the UI thread, so Updater.Start and its log updates
                    // run there too.
                    dp.Tick += Dp_Tick;
                    dp.Start();
                }
                catch (Exception ex)
                {
                }
                finally
                {
                    updater.canClose = true;
                }

            }
            else
            {
                updater.updateLog.Add(new logItem { sMessage = "Updater 2019 -  for Norvia_Utilities  - \n Norvia Power Group" }  );
                updater.updateLog.Add(new logItem { sMessage = "No data provided" });
                updater.canClose = true;
                btnClose.IsEnabled = true;


            }




        }
        /// <summary>
        /// Ticks left to wait; at one second each, the wait lasts about six seconds before the else
        /// branch ends it.
        /// </summary>
        int tickTimerCounter = 5;
        private void Dp_Tick(object sender, EventArgs e)
        {
            if (tickTimerCounter > 0)
            {
                tickTimerCounter--;
                string[] sWholeFileName = Settings.Default.InstallAddress.Split('\\');
                string sAimedAppName = Settings.Default.CallerName.Replace(" ", string.Empty).Replace(".exe", string.Empty);//ProcessName has no ".exe"
                Process[] processlist = Process.GetProcesses();
                Process process = new Process();

                foreach (Process processes in processlist)
                {
                    // Matching is by substring: caller "My App.exe" becomes "MyApp", and any
                    // process whose name contains it keeps the wait going.
                    if (processes.ProcessName.Contains(sAimedAppName))
                    {
                        return;
                    }
                }
                // Stopping the timer first means Start runs only once.
                dp.Stop();
                updater.Start();
            }else
            {
                dp.Stop();
                updater.updateLog.Add(new logItem { sMessage = "Updater was stopped because Parent aplication was not closed "});
                allowClosing(false);
                updater.canClose = true;
            }
            
        }

        private void allowClosing(bool bClose)
        {
            label.Content = "100";
            btnClose.IsEnabled = true;
            if (bClose)
            {
                // Close still passes through Window_Closing, which cancels it while canClose is
                // false.
                Close();
            }

        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if (!updater.canClose)
            {
                e.Cancel = true;
            }
        }
    }
}
