using System.Windows;
using System.Windows.Controls;
using ObleTor.Clients.Windows.Ui.ViewModels;
using ObleTor.Clients.Windows.Ui.Controls.Navigators;
using ObleTor.Clients.Windows.Util.Api;
using ObleTor.Clients.Windows.Util.Helpers;
using NLog;

namespace ObleTor.Clients.Windows.Ui.Controls
{
    /// <summary>
    /// Interaction logic for WelcomeScreen.xaml
    /// </summary>
    public partial class WelcomeScreen
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        public WelcomeScreen()
        {
            InitializeComponent();
        }

        //- Public instance methods -------------------------------------------------------------------------
        /// <summary>The NavigatorViewModel which is bound to WelcomeScreen ; This is a surrogate for DataContext.</summary>
        public NavigatorViewModel ViewModel
        {
            // Returns null whenever the DataContext is not a NavigatorViewModel; setting the
            // property replaces the DataContext that the labels and button inherit.
            get 
            {
                return DataContext as NavigatorViewModel;
            }

            set
            {
                DataContext = value;
            }
        }
    }
}
