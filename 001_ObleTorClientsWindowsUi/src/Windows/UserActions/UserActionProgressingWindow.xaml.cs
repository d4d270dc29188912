using System.Windows;
using System.Windows.Threading;

namespace ObleTor.Clients.Windows.Ui.Windows.UserActions
{
    /// <summary>
    ///   Interaction logic for UserActionProgressingWindow.xaml
    /// </summary>
    public partial class UserActionProgressingWindow : Window
    {
        private DispatcherTimer timer;
        private bool canClose = false;
        private bool hasClosed = false;

        public UserActionProgressingWindow()
        {
            InitializeComponent();

            timer = new DispatcherTimer(DispatcherPriority.Normal);
            timer.Tick += TimerElapsed;
            timer.Interval = System.TimeSpan.FromSeconds(1);
            timer.Start();
        }

        /// <summary>
        /// This only sets a flag. The window closes on the next tick, up to a second later.
        /// </summary>
        public void Close()
        {
            canClose = true;
        }

        public void TimerElapsed(object sender, System.EventArgs e)
        {
            if (canClose)
            {
                // The timer is stopped first so no further ticks run after closing.
                timer.Stop();
                base.Close();
            }
        }
    }
}
