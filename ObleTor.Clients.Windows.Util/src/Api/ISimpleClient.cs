namespace ObleTor.Clients.Windows.Util.Api
{
    using System;
    using System.ComponentModel;
    using System.Windows;
    using ObleTor.Clients.Windows.Util.Api.UserActions;

    /// <summary>
    /// Delegate for handling request to show a modal dialog using <see cref="ISimpleClient.ShowDialog"/>.
    /// </summary>
    /// <param name="modal">True if the dialog is supposed to be modal.</param>
    /// <param name="text">The main dialog message.</param>
    /// <param name="caption">The dialog/window title.</param>
    /// <param name="buttons">Which buttons to show on the dialog.</param>
    /// <param name="image">A special image to display on the dialog.</param>
    /// <param name="resultCallback">A callback that will receive the outcome of the dialog.</param>
    public delegate void ShowDialogDelegate(bool modal, string text, string caption, MessageBoxButton buttons, MessageBoxImage image, DialogResultDelegate resultCallback);

    /// <summary>
    /// Delegate for handling the <see cref="ISimpleClient.UploadFailed"/> event.
    /// </summary>
    /// <param name="uploadFailure">Information about the failure to save a document.</param>
    public delegate void UploadFailedDelegate(IUploadFailure uploadFailure);

    /// <summary>
    /// Delegate for handling the <see cref="ISimpleClient.LoginFailed"/> event.
    /// </summary>
    /// <param name="status">Status string, equal to one of public constants STATUS_LOGIN_*</param>
    /// <param name="message">Status message, general message explaining the cause of login failure</param>
    public delegate void LoginFailedDelegate(string status, string message);

    /// <summary>
    /// Base interface for a ValriDor client implementation that provides
    /// subscribers with the basic services that a ValriDor client should provide.
    /// </summary>
    public interface ISimpleClient : IClientStatus, INotifyPropertyChanged
    {
        /// <summary>
        /// Used to show dialog boxes in the UI thread.
        /// </summary>
        System.Windows.Threading.Dispatcher Dispatcher { get; set; }

        /// <summary>
        /// Called once the implementation is wired up to the presentation layer and must initiate the startup phase.
        /// </summary>
        void Start();

        /// <summary>
        /// Gets called once by the UI when the implementation should transition into first-time use.
        /// </summary>
        void Init();

        /// <summary>
        /// URL of the default server used in the Login view. Can be set if there's no user-defined configuration. Default server URL will be persisted.
        /// </summary>
        Uri DefaultServer { get; set; }

        /// <summary>
        /// Display name of the default server used in the Login view. Can be set if there's no user-defiend configuration. Default server name will be persisted.
        /// </summary>
        string DefaultServerName { get; set; }

        /// <summary>
        /// Returns true if this application is configured out of the box with ValriDor account.
        /// </summary>
        bool IsConfigured { get; }

        /// <summary>
        /// Specifies the max number of concurrently executing HTTP requets.
        /// </summary>
        int MaximumHttpConnections { get; set; }

        /// <summary>
        /// Short name of the active server configuration. May be shown in the Login view.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Server we're currently connected to, or last we were connected to, or null
        /// if we have never been logged in.
        /// </summary>
        Server Server { get; }

        /// <summary>
        /// Access to the local configuration database, may or may not be available.
        /// </summary>
        IDataStore DataStore { get; }

        /// <summary>
        /// Access the current security policy for whichever server we are logged in to.
        /// </summary>
        ISecurityPolicy SecurityPolicy { get; }

        /// <summary>
        /// Attempt to login to the user's target server. If successful, <see cref="IClientStatus.IsLoggedIn"/> changes from false to true.
        ///
        /// If unsuccessful, generates a <see cref=" LoginFailed "/> event.
        /// </summary>
        /// <param name="username">Username</param>
        /// <param name="password">Password</param>
        /// <param name="server">Server to use for login or null to use default server from configuration (<see cref="Server"/>)</param>
        /// <returns>True if login succeeded</returns>
        bool Login(string username, string password, Uri server = null);

        /// <summary>
        /// Logout the user and clear the authentication token. After successful logout <see cref="IClientStatus.IsLoggedIn"/> will change from true to false.
        /// </summary>
        void Logout();

        /// <summary>
        /// Current status of the client.
        /// </summary>
        IClientStatus Status { get; }

        /// <summary>
        /// Used as part of the uninstall process, wipes all the local files, and restarts the program.
        /// </summary>
        void WipeAllFiles();

        /// <summary>
        /// If the menu has grown beyond its preferred width due to the
        /// checked out property, the new width will not be remembered.
        /// </summary>
        double GetPreferredWidthForParentNode(INode node);

        /// <summary>
        /// When one of the main menu entries is expanded, its width is stored
        /// so that the next time it is expanded the width will be equal. Useful
        /// for items with checked out content.
        /// </summary>
        void SetPreferredWidthForParentNode(INode node, double width);

        /// <summary>
        /// Sets the threshold for one named channel. MessageLevel values run from Trace (0) to
        /// Error (3) in declaration order.
        /// </summary>
        void SetLoggingThreshold(string channelName, MessageLevel threshold);

        /// <summary>
        /// Handles a URI passed to the client.
        /// </summary>
        /// <param name="uri">The URI to handle.</param>
        /// <returns>True if the URI was handled.</returns>
        bool HandleUri(Uri uri);

        /// <summary>
        /// Login events. Login returns false and raises LoginFailed on failure, with a status equal
        /// to one of the STATUS_LOGIN_* constants.
        /// </summary>
        event System.Action AttemptLogin;

        event System.Action LoginSucceeded;

        event LoginFailedDelegate LoginFailed;
        
        event System.Action LoggedOut;

        /// <summary>
        /// DataStore may be unavailable at first, so code that needs it should wait for this event.
        /// </summary>
        event System.Action DataStoreAvailable;

        /// <summary>
        /// Handlers report the outcome through resultCallback. Dispatcher is provided so the dialog
        /// can be shown on the UI thread.
        /// </summary>
        event ShowDialogDelegate ShowDialog;

        /// <summary>
        /// IUploadFailure is IDisposable, and every subscriber gets the same instance, so decide
        /// which handler disposes it.
        /// </summary>
        event UploadFailedDelegate UploadFailed;

        /// <summary>
        /// Asks the UI to navigate to the given NodePath.
        /// </summary>
        event NavigatePathDelegate NavigatePath;

        /// <summary>
        /// OpenExternally and ShowPreview share NodeDelegate and pass the affected node.
        /// </summary>
        event NodeDelegate OpenExternally;

        event NodeDelegate ShowPreview;

        /// <summary>
        /// Three stages of an IUserAction. Once it finishes, HasSucceeded and ErrorMessage describe
        /// the result.
        /// </summary>
        event UserActionDelegate UserActionInteractionRequired;
        event UserActionDelegate UserActionStarted;
        event UserActionDelegate UserActionFinished;

        event CreateNewLibraryDelegate CreateNewLibraryWithNode;

        /// <summary>
        /// Determines whether we should send periodic sync requests to the server.
        /// Will only have an effect if there's already a scheduled sync initiated
        /// by the server, is avaiable, or the last sync returned an error.
        /// Defaults to true.
        /// </summary>
        bool IsScheduledSyncEnabled { get; set; }
    }
}
