/*
 * Wraps one core application for the Windows UI. The constructor creates the application and
 * subscribes to seventeen of its bus events, turning each into a .NET event, a property-change
 * notification or a handler of its own. The remaining members pass calls and settings straight to
 * the application. A dataStoreAvailable event builds a fresh data store wrapper, and later path
 * navigation is resolved against it. Every subscription is kept in a field so Cleanup can release
 * each one before disposing the application. Dialog answers travel back to the core through
 * ResultCallbackAdaptor.
 */
using System;
using System.ComponentModel;
using System.Linq;
using ObleTor.Clients.Windows.Cli;
using ObleTor.Clients.Windows.Util.Api;
using ObleTor.Clients.Windows.Util.Api.UserActions;
using ObleTor.Clients.Windows.Wrappers;

namespace ObleTor.Clients.Windows.Api
{
    public partial class SimpleClient
    {
        /// <summary>
        /// Creates the core application of that name (its data folder, settings and session) and
        /// forwards its events.
        /// </summary>
        public SimpleClient(string applicationName)
        {
            // The application is created first because the event bus and the policy wrapper below
            // are both taken from it.
            application = new ApplicationWindows(applicationName);
            eventBus = application.EventBus;
            securityPolicy = new SecurityPolicyWrapper(application.Policy);

            // Each subscription is stored in its own field so Cleanup can release it. Handlers
            // that forward through ?.Invoke read the event when it is raised, so UI handlers
            // attached after this constructor still receive the core's events.
            cameOnlineSubscription = eventBus.Subscribe("cameOnline", new Action(OnCameOnline));
            wentOfflineSubscription = eventBus.Subscribe("wentOffline", new Action(OnWentOffline));
            attemptLoginSubscription = eventBus.Subscribe("attemptLogin", new Action(RaiseAttemptLogin));
            loginSuccessSubscription = eventBus.Subscribe("loginSuccess", new Action(RaiseLoginSucceeded));
            loginFailureSubscription = eventBus.Subscribe("loginFailure", new Action<string, string>((status, message) => LoginFailed?.Invoke(status, message)));
            logoutSubscription = eventBus.Subscribe("logout", new Action(OnLogout));
            dataStoreAvailableSubscription = eventBus.Subscribe("dataStoreAvailable", new Action(OnDataStoreAvailable));
            showDialogSubscription = eventBus.Subscribe("showDialog", new Action<bool, string, string, int, int, DialogEventSubscription>(OnShowDialog));
            uploadFailedSubscription = eventBus.Subscribe("uploadFailed", new Action<IUploadFailure>(failure => UploadFailed?.Invoke(failure)));
            openExternallySubscription = eventBus.Subscribe("openExternally", new Action<INode>(node => OpenExternally?.Invoke(node)));
            showQuicklookWindowSubscription = eventBus.Subscribe("showQuicklookWindow", new Action<INode>(node => ShowPreview?.Invoke(node)));
            navigatePathSubscription = eventBus.Subscribe("navigatePath", new Action<string>(OnNavigatePath));
            userActionConfirmationSubscription = eventBus.Subscribe("userActionConfirmation", new Action<IUserAction>(action => UserActionInteractionRequired?.Invoke(action)));
            userActionStartedSubscription = eventBus.Subscribe("userActionStarted", new Action<IUserAction>(action => UserActionStarted?.Invoke(action)));
            userActionFinishedSubscription = eventBus.Subscribe("userActionFinished", new Action<IUserAction>(action => UserActionFinished?.Invoke(action)));
            createNewLibrarySubscription = eventBus.Subscribe("createNewLibrary", new Action<INode>(node => CreateNewLibraryWithNode?.Invoke(node)));
            // The delegate binds to the securityPolicy instance created above, which is why that
            // wrapper is built before this line. A policy change refreshes that same wrapper in
            // place.
            securityPolicyChangedSubscription = eventBus.Subscribe("securityPolicyChanged", new Action(securityPolicy.Refresh));
        }

        public bool IsLoggedIn
        {
            get { return application.IsLoggedIn; }
        }

        public bool IsOnline
        {
            get { return application.IsOnline; }
        }

        /// <summary>
        /// Once set, ApplicationWindows.Post hands its work to this dispatcher instead of running
        /// it on the calling thread. The getter casts back from the object the core stores.
        /// </summary>
        public System.Windows.Threading.Dispatcher Dispatcher
        {
            get { return (System.Windows.Threading.Dispatcher)application.Dispatcher; }
            set { application.Dispatcher = value; }
        }

        public bool IsConfigured
        {
            // The server address is written by a successful online login and dropped when
            // WipeAllFiles replaces the settings, so this turns false after a wipe.
            get { return application.Settings.ServerAddress != null; }
        }

        public string Name
        {
            get { return application.Settings.ServerName ?? DefaultServerName; }
        }

        public Server Server
        {
            get { return application.Server; }
        }

        public bool IsScheduledSyncEnabled
        {
            get { return application.Settings.IsScheduledSyncEnabled; }
            set
            {
                // The value is written to the settings file before listeners are told, so a
                // handler that reads the setting back sees the stored value. Fresh settings start
                // with it set to true.
                application.Settings.IsScheduledSyncEnabled = value;
                application.SaveSettings();
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsScheduledSyncEnabled"));
            }
        }

        /// <summary>
        /// Only makes sure the application's data folder exists; a kept session is resumed by
        /// Start.
        /// </summary>
        public void Init()
        {
            application.Init();
        }

        public void Start()
        {
            application.Start();
        }

        /// <summary>
        /// On failure the core raises loginFailure before returning false. The subscription above
        /// passes that status and message on to LoginFailed.
        /// </summary>
        public bool Login(string username, string password, Uri server = null)
        {
            return application.Login(username, password, server);
        }

        public void Logout()
        {
            application.Logout();
        }

        public void WipeAllFiles()
        {
            application.WipeAllFiles();
        }

        public bool HandleUri(Uri uri)
        {
            return application.HandleUri(uri);
        }

        public double GetPreferredWidthForParentNode(INode node)
        {
            double width;
            // A node with no stored width gives 0 rather than an exception.
            return application.Settings.ColumnWidths.TryGetValue(WidthKey(node), out width) ? width : 0;
        }

        public void SetPreferredWidthForParentNode(INode node, double width)
        {
            // Nodes with the same titles along their path share this entry, and every call
            // rewrites the whole settings file.
            application.Settings.ColumnWidths[WidthKey(node)] = width;
            application.SaveSettings();
        }

        public void SetLoggingThreshold(string channelName, MessageLevel threshold)
        {
            // The public MessageLevel is cast to the channel's own enum by number, so both enums
            // must keep the same numbers for the same levels.
            ChannelContainer.GetChannel(channelName).SetThreshold((Channel.MessageLevel)threshold);
        }

        /// <summary>
        /// A node is known by the titles on its way from the root.
        /// </summary>
        private static string WidthKey(INode node)
        {
            // For titles A, B and C along the path the key is "A/B/C". Renaming a folder gives its
            // nodes a new key, so their stored widths are no longer found.
            return string.Join("/", new NodePath(node, null, false).Select(n => n.Title));
        }

        private void OnDataStoreAvailable()
        {
            // The core raises dataStoreAvailable on each completed login, so every login gets a
            // new wrapper with empty node and download maps.
            this.dataStore = new DataStoreWrapper(application);
            // The device libraries are there for the library window and menus from the start.
            this.dataStore.DeviceLibraries.Refresh();
            // The field is set before these notifications, so handlers that read DataStore already
            // get the new wrapper.
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsDataStoreAvailable"));
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("DataStore"));
            this.DataStoreAvailable?.Invoke();
        }

        private void OnNavigatePath(string path)
        {
            // Before any data store exists, or when a segment of the path is not on the server
            // (ResolvePath gives null), the request is dropped without notice. Other server errors
            // raised while resolving are not caught here.
            var nodePath = dataStore == null ? null : dataStore.ResolvePath(path);
            if (nodePath != null)
                this.NavigatePath?.Invoke(nodePath);
        }

        /// <summary>
        /// The core asks the user; without a subscriber nobody answers, which counts as Cancel.
        /// </summary>
        private void OnShowDialog(bool modal, string text, string caption, int buttons, int image, DialogEventSubscription answer)
        {
            if (this.ShowDialog != null)
                RaiseShowDialog(modal, text, caption, buttons, image, answer);
        }

        private void RaiseShowDialog(bool modal, string text, string caption, int buttons, int image, DialogEventSubscription answer)
        {
            // The core sends buttons and image as ints, which are cast to the WPF enums. The
            // answer delegate routes the user's choice back through
            // ResultCallbackAdaptor.SetResult.
            this.ShowDialog(modal, text, caption, (System.Windows.MessageBoxButton)buttons, (System.Windows.MessageBoxImage)image,
                new ResultCallbackAdaptor(answer).CreateDelegate());
        }

        private void Cleanup()
        {
            // Each of the seventeen subscriptions made in the constructor is released here, and
            // only then is the application disposed.
            EventSubscription.Unsubscribe(ref cameOnlineSubscription);
            EventSubscription.Unsubscribe(ref dataStoreAvailableSubscription);
            EventSubscription.Unsubscribe(ref showDialogSubscription);
            EventSubscription.Unsubscribe(ref attemptLoginSubscription);
            EventSubscription.Unsubscribe(ref loginSuccessSubscription);
            EventSubscription.Unsubscribe(ref loginFailureSubscription);
            EventSubscription.Unsubscribe(ref logoutSubscription);
            EventSubscription.Unsubscribe(ref openExternallySubscription);
            EventSubscription.Unsubscribe(ref showQuicklookWindowSubscription);
            EventSubscription.Unsubscribe(ref uploadFailedSubscription);
            EventSubscription.Unsubscribe(ref wentOfflineSubscription);
            EventSubscription.Unsubscribe(ref navigatePathSubscription);
            EventSubscription.Unsubscribe(ref userActionConfirmationSubscription);
            EventSubscription.Unsubscribe(ref userActionStartedSubscription);
            EventSubscription.Unsubscribe(ref userActionFinishedSubscription);
            EventSubscription.Unsubscribe(ref createNewLibrarySubscription);
            EventSubscription.Unsubscribe(ref securityPolicyChangedSubscription);
            application.Dispose();
        }
    }

    internal partial class ResultCallbackAdaptor
    {
        public ResultCallbackAdaptor(DialogEventSubscription showDialogEvent)
        {
            this.showDialogEvent = showDialogEvent;
        }

        /// <summary>
        /// Hands the user's answer back to the core request that asked.
        /// </summary>
        public void SetResult(System.Windows.MessageBoxResult result)
        {
            // The result goes back as its int value, which CertificateValidator.AskUser compares
            // with its own OK constant.
            showDialogEvent.SetResult((int)result);
        }
    }
}
