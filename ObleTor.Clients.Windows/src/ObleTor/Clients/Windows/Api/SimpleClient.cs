/*
 * Exposes the client's settings, online and login state, data store and security policy, and turns
 * internal handlers into PropertyChanged notifications and public events. Setting DefaultServer or
 * DefaultServerName saves the application settings at once. OnLogout clears the data store before
 * announcing it, so listeners see it as unavailable. Disposing calls Cleanup.
 * ResultCallbackAdaptor hands out a delegate bound to its SetResult and disposes its dialog
 * subscription when disposed.
 */
using ObleTor.Clients.Windows.Util.Api;
using ObleTor.Clients.Windows.Util.Api.UserActions;
using ObleTor.Clients.Windows.Wrappers;
using System;
using System.ComponentModel;
using System.Runtime.ExceptionServices;
using IDataStore = ObleTor.Clients.Windows.Util.Api.IDataStore;
namespace ObleTor.Clients.Windows.Api
{
    public partial class SimpleClient : ObleTor.Clients.Windows.Util.Api.ISimpleClient, IDisposable
    {
        private EventSubscription cameOnlineSubscription;
        private EventSubscription dataStoreAvailableSubscription;
        private EventSubscription showDialogSubscription;
        private EventSubscription attemptLoginSubscription;
        private EventSubscription loginSuccessSubscription;
        private EventSubscription loginFailureSubscription;
        private EventSubscription logoutSubscription;
        private EventSubscription openExternallySubscription;
        private EventSubscription showQuicklookWindowSubscription;
        private EventSubscription uploadFailedSubscription;
        private EventSubscription wentOfflineSubscription;
        private EventSubscription navigatePathSubscription;
        private EventSubscription userActionConfirmationSubscription;
        private EventSubscription userActionStartedSubscription;
        private EventSubscription userActionFinishedSubscription;
        private EventSubscription createNewLibrarySubscription;
        private EventSubscription securityPolicyChangedSubscription;

        /// <summary>
        /// A null value means no data store is available: IsDataStoreAvailable tests for null and
        /// OnLogout resets it to null.
        /// </summary>
        private DataStoreWrapper dataStore;
        private EventBusWrapper eventBus;
        private SecurityPolicyWrapper securityPolicy;
        private ApplicationWindows application;

        public event PropertyChangedEventHandler PropertyChanged;
        public Uri DefaultServer
        {
            // The settings hold the server as a string, so each read builds a new Uri; null stays
            // null, and a malformed string makes the Uri constructor throw UriFormatException.
            get { return application.Settings.DefaultServer == null ? null : new Uri(application.Settings.DefaultServer); }
            // Stores the Uri's string form and saves settings immediately, so every assignment
            // writes the settings, even an unchanged value.
            set { application.Settings.DefaultServer = value == null ? null : value.ToString(); application.SaveSettings(); }
        }
        public string DefaultServerName
        {
            get { return application.Settings.DefaultServerName; }
            // Saves on every assignment, like DefaultServer.
            set { application.Settings.DefaultServerName = value; application.SaveSettings(); }
        }

        public bool IsDataStoreAvailable
        {
            get { return this.dataStore != null; }
        }

        public int MaximumHttpConnections
        {
            // Reads and writes go straight to NativeModule; no value is cached here.
            get { return NativeModule.GetMaximumHttpConnections(); }
            set { NativeModule.SetMaximumHttpConnections(value); }
        }

        public IDataStore DataStore
        {
            get { return this.dataStore; }
        }

        public ISecurityPolicy SecurityPolicy
        {
            get { return this.securityPolicy; }
        }

        public IClientStatus Status
        {
            // Returns the client itself, so Status and the client share the same state and the
            // same PropertyChanged event.
            get { return this; }
        }

        public event Action LoginSucceeded;
        public event Action AttemptLogin;
        public event LoginFailedDelegate LoginFailed;
        public event Action LoggedOut;
        public event Action DataStoreAvailable;
        public event ShowDialogDelegate ShowDialog;
        public event UploadFailedDelegate UploadFailed;
        public event NavigatePathDelegate NavigatePath;
        public event NodeDelegate OpenExternally;
        public event NodeDelegate ShowPreview;
        public event UserActionDelegate UserActionInteractionRequired;
        public event UserActionDelegate UserActionStarted;
        public event UserActionDelegate UserActionFinished;
        public event CreateNewLibraryDelegate CreateNewLibraryWithNode;

        private void OnCameOnline()
        {
            // Server is raised along with IsOnline so that bound views re-read the server when the
            // connection returns.
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsOnline"));
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Server"));
        }

        private void OnLogout()
        {
            // Cleared first so that handlers of the notifications below, and of LoggedOut, read
            // IsDataStoreAvailable as false and DataStore as null.
            this.dataStore = null;
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsLoggedIn"));
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsDataStoreAvailable"));
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("DataStore"));
            // LoggedOut fires only after all property notifications have been raised.
            this.LoggedOut?.Invoke();
        }

        private void OnWentOffline()
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsOnline"));
        }

        private void RaiseAttemptLogin()
        {
            this.AttemptLogin?.Invoke();
        }

        private void RaiseLoginSucceeded()
        {
            // Property notifications come before LoginSucceeded, so subscribers to that event see
            // the updated IsLoggedIn and Server values.
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsLoggedIn"));
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Server"));
            this.LoginSucceeded?.Invoke();
        }

        /// <summary>
        /// Dispose of all resources used
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            // Cleanup runs only when disposing is true; a call with false does nothing.
            if (disposing)
            {
                this.Cleanup();
            }
        }
        #region IDisposable Support
        public void Dispose()
        {
            Dispose(true);
            // Suppressing finalization marks the object as already cleaned up.
            GC.SuppressFinalize(this);
        }
        #endregion
    }

    internal partial class ResultCallbackAdaptor : IDisposable
    {
        /// <summary>
        /// Set once and disposed together with the adaptor.
        /// </summary>
        private readonly DialogEventSubscription showDialogEvent;

        public DialogResultDelegate CreateDelegate()
        {
            // A method-group conversion bound to this instance, so results passed to the returned
            // delegate reach this adaptor's SetResult.
            return this.SetResult;
        }

        public void Reset()
        {
        }

        /// <summary>
        /// Dispose of all resources used
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose(bool disposing)
        {
            // The cast calls the interface's Dispose, which also works when
            // DialogEventSubscription implements IDisposable explicitly.
            if (disposing)
            {
                ((IDisposable)this.showDialogEvent).Dispose();
            }
        }
        #region IDisposable Support
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
