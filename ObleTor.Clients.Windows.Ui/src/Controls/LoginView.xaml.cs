/*
 * Drives a login screen whose DataContext is a LoginCredentials view model carrying the client.
 * Once the DataContext is set, the view listens to the client's login events. The button validates
 * input, may ask the user to confirm a server change, then passes username, password and server
 * URI to the client. Client events move the view between states: processing while an attempt runs,
 * hidden on success, and back to login on failure with an error message. Logout is split in two
 * calls: PreLoggedOut locks the form and LoggedOut unlocks it.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ObleTor.Clients.Windows.Util.Api;
using LoginCredentials = ObleTor.Clients.Windows.Ui.ViewModels.LoginCredentials;
using MessageBoxEx = ObleTor.Clients.Windows.Ui.ViewModels.MessageBoxEx;
using ObleTor.Clients.Windows.Util.Assertions;

namespace ObleTor.Clients.Windows.Ui.Controls
{
    /// <summary>
    /// Interaction logic for LoginView.xaml. Presents a login screen.
    /// </summary>
    public partial class LoginView : UserControl
    {
        /// <summary>
        /// The login attempt has failed because the username/password combination is incorrect.
        /// </summary>
        private const string AUTHENTICATION_FAILED = "AUTHENTICATION_FAILED";

        /// <summary>
        /// Maps failure status codes to user-facing text for OnLoginFailed, which uses it only when
        /// the failure carries no message of its own; keys match case-sensitively.
        /// </summary>
        private static readonly IDictionary<string, string> statusMap = new Dictionary<string, string>
        {
            {AUTHENTICATION_FAILED, "The username or password was incorrect."},
            {"ERROR", "An unknown error occurred while attempting to log in. Please try again later."},
            {"USERNAME_NOT_PROVIDED", "No username was provided. Please enter a value in the username field and try again."},
            {"DEVICE_NOT_ASSOCIATED_WITH_USER", "The current device is associated with a different username."},
            {"DEVICE_NOT_REGISTERED", "The current device is not registered for use with the selected server."},
            {"DEVICE_LIMIT_REACHED", "Maximum device limit reached. No more devices can be added for this user."},
            {"UNAPPROVED_DEVICE", "The current device is not approved for use with the selected server."},
            {"PENDING_APPROVAL", "The current device is pending approval with the selected server. Please contact your administrator."},
            {"OFFLINE_DISALLOWED", "Offline access has been disallowed for the selected server. Please wait until you are connected to a network and try again."},
            {"DATA_UNAVAILABLE", "No data is available at the current time. Please wait until you are connected to a network and try again."},
            {"SERVER_UNAVAILABLE", "The server is not currently available. Please try again later."},
            {"ACCESS_DENIED", "Access to the server has been denied. Please contact your administrator."},
            {"DEVICE_DISABLED", "This device has been disabled by an administrator."},
            {"OFFLINE_BAD_CREDENTIALS", "The server could not be contacted, and your username or password did not match your offline credentials."},
            {"NON_USER", "The username or password were correct, but this user does not have sufficient privileges. Please contact a system administrator."},
        };

        /// <summary>
        /// Each member is shown through a VisualStateManager state of the same name, set by the
        /// matching Animate method.
        /// </summary>
        private enum AnimationState
        {
            InitialState,
            LoginState,
            ProcessingLoginState,
            HiddenState
        }

        private static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Relays the client's DataStoreAvailable event, with this view as the sender.
        /// </summary>
        public event EventHandler<EventArgs> DataStoreAvailable;

        public LoginView()
        {
            InitializeComponent();
            Animate( AnimationState.InitialState );
        }

        /// <summary>
        /// Null whenever the DataContext is not a LoginCredentials, so handlers that dereference it
        /// need the DataContext set first.
        /// </summary>
        private ISimpleClient Client
        {
            get { return LoginCredentials == null ? null : LoginCredentials.Client; }
        }

        private LoginCredentials LoginCredentials
        {
            get { return DataContext as LoginCredentials; }
        }

        /// <summary>
        /// Animating to LoginState enables the control, so IsEnabled is set to false afterwards to
        /// keep the form locked until Client_LoggedOut enables it again.
        /// </summary>
        public void Client_PreLoggedOut()
        {
            Animate( AnimationState.LoginState );//don't allow logout until we have finished..
            password.Password = "";
            IsEnabled = false;
        }

        public void Client_LoggedOut()
        {
            password.Password = "";
            IsEnabled = true;
            Animate( AnimationState.LoginState );
            password.Focus();
        }

        private void UserControl_Loaded( object sender, RoutedEventArgs e )
        {
            Animate( AnimationState.LoginState );
        }

        /// <summary>
        /// Needs a LoginCredentials DataContext with a client, or the assertion fails. The server
        /// field is shown only while the client reports that it is not configured.
        /// </summary>
        private void UserControl_DataContextChanged( object sender, DependencyPropertyChangedEventArgs e )
        {
            Assert.IsNotNull( Client, "The Client was not populated in the LoginView." );
            LoginCredentials.ServerFieldVisible = !Client.IsConfigured;
            Client.LoginFailed += OnLoginFailed;
            Client.LoginSucceeded += OnLoginSucceed;
            Client.AttemptLogin += OnAttemptLogin;
            Client.DataStoreAvailable += OnDataStoreAvailable;
        }

        /// <summary>
        /// The default branch can be reached only by a value outside the four enum members, such as
        /// a cast integer.
        /// </summary>
        private void Animate( AnimationState animation )
        {
            switch ( animation )
            {
                case AnimationState.InitialState:
                    AnimateInitialState();
                    break;
                case AnimationState.LoginState:
                    AnimateLoginState();
                    break;
                case AnimationState.ProcessingLoginState:
                    AnimateProcessingLoginState();
                    break;
                case AnimationState.HiddenState:
                    AnimateHiddenState();
                    break;
                default:
                    throw new ApplicationException( "Default case reached in LoginView.Animate()" );
            }
        }

        private void AnimateHiddenState()
        {
            Mouse.OverrideCursor = null;
            IsEnabled = false;
            VisualStateManager.GoToElementState( this, "HiddenState", true );
        }

        /// <summary>
        /// Mouse.OverrideCursor applies to the whole application, so the wait cursor stays until
        /// LoginState or HiddenState clears it.
        /// </summary>
        private void AnimateProcessingLoginState()
        {
            VisualStateManager.GoToElementState( this, "ProcessingLoginState", true );
            busyIndicator.Visibility = Visibility.Visible;
            busyIndicator.IsRunning = true;
            IsEnabled = false;
            Mouse.OverrideCursor = Cursors.Wait;
        }

        /// <summary>
        /// Reverses processing: it re-enables the form, clears the cursor and stops the spinner.
        /// When a view model is bound, it refreshes the server details before the state is shown.
        /// </summary>
        private void AnimateLoginState()
        {
            IsEnabled = true;
            Mouse.OverrideCursor = null;
            busyIndicator.Visibility = Visibility.Hidden;
            busyIndicator.IsRunning = false;
            if ( LoginCredentials != null )
                LoginCredentials.UpdateServerDetails();
            VisualStateManager.GoToElementState( this, "LoginState", true );
        }

        private void AnimateInitialState()
        {
            VisualStateManager.GoToElementState( this, "InitialState", true );
        }

        /// <summary>
        /// Nothing happens when Validate rejects the input. A changed server needs confirmation
        /// because it clears existing data. No is the default answer; it clears the error and
        /// stops. Otherwise the view enters processing before Login, whose outcome returns through
        /// the client's events.
        /// </summary>
        private void LoginButton_Click( object sender, RoutedEventArgs e )
        {
            if ( !LoginCredentials.Validate( password.Password ) )
                return;

            if ( LoginCredentials.HasConfiguredServerChanged() )
            {
                var message = String.Format( 
                    "Are you sure you wish to configure ObleTor to use the server at\r\n{0}?\r\n\r\nThis will clear any existing data and log in to the new server.",
                    server.Text.Trim() );
                MessageBoxResult userResponse = MessageBoxEx.Show( Window.GetWindow( this ), message, "New Server", MessageBoxButton.YesNo, MessageBoxImage.Exclamation, MessageBoxResult.No );
                if ( userResponse == MessageBoxResult.No )
                {
                    LoginCredentials.ErrorMessage = null;
                    return;
                }
            }
            Animate( AnimationState.ProcessingLoginState );

            var uri = new Uri( LoginCredentials.Server );
            // A failure arrives through LoginFailed with its own status.
            Client.Login( LoginCredentials.Username, password.Password, uri );
        }

        private void OnLoginSucceed()
        {
            Animate( AnimationState.HiddenState );
        }

        /// <summary>
        /// A blank password box gets eight placeholder characters so it does not look empty while
        /// processing; OnLoginFailed clears it again.
        /// </summary>
        private void OnAttemptLogin()
        {
            if ( password.Password == "" )
                password.Password = "********";

            Animate( AnimationState.ProcessingLoginState );
        }

        /// <summary>
        /// A non-blank message wins; otherwise a known status is looked up; otherwise the status is
        /// shown followed by a space and the message. For example, AUTHENTICATION_FAILED with a
        /// null message gives its table text, while an unmapped status X with a null message gives
        /// "X ".
        /// </summary>
        private void OnLoginFailed( string status, string message )
        {
            LoginCredentials.ErrorMessage = !String.IsNullOrWhiteSpace( message ) 
                                            ? message 
                                            : statusMap.ContainsKey( status ) 
                                                ? statusMap[ status ] 
                                                : String.Format("{0} {1}", status, message);
            Animate( AnimationState.LoginState );
            password.Password = "";

            // Focus is set again on whichever box already holds it, after the password was cleared
            // and the state changed.
            if ( username.IsFocused )
                username.Focus();

            if ( password.IsFocused )
                password.Focus();
        }

        private void OnDataStoreAvailable()
        {
            if (DataStoreAvailable != null)
                DataStoreAvailable(this, new EventArgs());
        }


        private void EditServer_Click( object sender, RoutedEventArgs e )
        {
            LoginCredentials.ServerFieldVisible = !LoginCredentials.ServerFieldVisible;
        }
    }
}
