/*
 * Small window that, once its button has loaded, moves itself to the bottom-right corner of the
 * screen's work area and starts a 15-second DispatcherTimer. When the timer ticks, the window sets
 * Elapsed and hides itself. Clicking the button sets Install. Both flags are public properties
 * that the window only sets and never resets.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using JalraRen;
using ZennoTec;

namespace JalraRen
{
    /// <summary>
    /// Interaction logic for notify_View.xaml
    /// </summary>
    public partial class notify_View : Window
    {
        private readonly System.Windows.Threading.DispatcherTimer tmr = new System.Windows.Threading.DispatcherTimer();

        private bool install = false;
        private bool elapsed = false;

        public bool Install
        {
            get { return install; }
            set { install = value; }
        }

        public bool Elapsed
        {
            get { return elapsed; }
            set { elapsed = value; }
        }

        public notify_View()
        {
            InitializeComponent();
            tmr.Interval = new TimeSpan(0, 0, 15); // Add interval 15 seconds   
            tmr.Tick += new EventHandler(this.Tmr_Tick);
        }

        private void Tmr_Tick(object sender, EventArgs e)
        {
            // Install is left as it is, so both flags are true if the button was clicked before
            // the timeout.
            Elapsed = true;
            Hide();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Only records the choice; the window stays open and the timer keeps running.
            Install = true;
        }

        private void Button_Loaded(object sender, RoutedEventArgs e)
        {
            Rect workArea = SystemParameters.WorkArea;
            // Lines up the window's right and bottom edges with the work area, which leaves out
            // the taskbar.
            Left = workArea.Right - this.Width;
            Top = workArea.Bottom - this.Height;
            tmr.Start();
        }
    }
}
