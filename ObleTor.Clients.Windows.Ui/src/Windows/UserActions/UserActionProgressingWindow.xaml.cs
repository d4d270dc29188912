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

        /// <summary>
        /// A window closed by other means, such as its close button, stops the timer here.
        /// </summary>
        protected override void OnClosed(System.EventArgs e)
        {
            timer.Stop();
            base.OnClosed(e);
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
