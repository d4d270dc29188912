/*
 * Holds the state of the login form and checks it before a login attempt. LoginCredentials takes
 * its starting server address, server name and username from an ISimpleClient. Each property
 * setter raises PropertyChanged so bound controls refresh. Validate turns bad input into a
 * user-facing ErrorMessage. LoginViewModel only carries a client and a credentials object for the
 * view.
 */
using System;
using NLog;
using ObleTor.Clients.Windows.Util;
using ObleTor.Clients.Windows.Util.Api;
using ObleTor.Clients.Windows.Util.Extensions;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;

using SimpleClient = ObleTor.Clients.Windows.Api.SimpleClient;

namespace ObleTor.Clients.Windows.Ui.ViewModels
{
    /// <summary>
    /// Login form state the view binds to; each property is backed by a private field and reports
    /// changes through PropertyChanged.
    /// </summary>
    public class LoginCredentials : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        public ISimpleClient Client { get; set; }

        public LoginCredentials(ISimpleClient client)
        {
            // Client must be assigned before UpdateServerDetails runs, because that method reads
            // Client.Server or the client's defaults.
            Client = client;

            username = null;
            UpdateServerDetails();
            errorMessage = null;
        }
        /// <summary>
        /// Loads the configured server into the form, or the client's defaults when none is
        /// configured. Server is set before ServerName because the Server setter clears ServerName
        /// whenever the address text changes, so the opposite order would blank the name. A
        /// remembered username is copied only from a configured server; with defaults the username
        /// is left as it was.
        /// </summary>
        public void UpdateServerDetails()
        {
            if (Client.Server == null)
            {
                Server = Client.DefaultServer.ToString();
                ServerName = Client.DefaultServerName;
            }
            else
            {
                Server = Client.Server.Address.ToString();
                ServerName = Client.Server.Name;
                Username = Client.Server.RememberedUsername;
            }
        }

        private string serverName;
        public string ServerName
        {
            get { return serverName; }
            set
            {
                serverName = value;
                PropertyChanged.Raise(this, x => x.ServerName);
            }
        }

        private string server;
        public string Server
        {
            get { return server; }
            set
            {
                // Only a real change clears ServerName, which no longer describes the new address;
                // assigning the same text keeps the name and raises nothing.
                if (!string.Equals(server, value))
                {
                    server = value;
                    ServerName = null;
                    PropertyChanged.Raise(this, x => x.Server);
                }
            }
        }

        private string username;
        public string Username
        {
            get { return username; }
            set
            {
                username = value;
                PropertyChanged.Raise(this, x => x.Username);
            }
        }

        private string errorMessage;
        public string ErrorMessage
        {
            get { return errorMessage; }
            set
            {
                errorMessage = value;
                PropertyChanged.Raise(this, x => x.ErrorMessage);
            }
        }
		/// <summary>
		/// True only when a server with an address is configured and the entered text parses as an
		/// absolute URI that differs from it; no configuration or unparsable text gives false
		/// rather than an error.
		/// </summary>
		public bool HasConfiguredServerChanged()
		{
			if (Client.Server == null || Client.Server.Address == null) { return false; }

			Uri enteredServer;
			if (!Uri.TryCreate(server, UriKind.Absolute, out enteredServer)) { return false; }

			return enteredServer != Client.Server.Address;
		}

		private bool showingServerField;
        public bool ServerFieldVisible
        {
            get { return showingServerField; }
            set
            {
                showingServerField = value;
                PropertyChanged.Raise(this, x => x.ServerFieldVisible);
            }
        }

        /// <summary>
        /// Checks server presence, then URI form, then username, stopping at the first failure and
        /// storing its message; success clears ErrorMessage. An empty Server reports the
        /// missing-server message even if the username is also blank.
        /// </summary>
        public bool Validate(string password)
        {
            if (String.IsNullOrEmpty(Server))
            {
                ErrorMessage = "No server was provided. Please enter a value in the server field and try again.";
                return false;
            }

			Uri serverAsUri;
			bool isServerValid = Uri.TryCreate(server, UriKind.Absolute, out serverAsUri);
            if (!isServerValid)
            {
                ErrorMessage = "The server address is invalid. Please enter a valid server address and try again.";
                return false;
            }

            // Whitespace-only usernames are rejected, while Server above is only checked for null
            // or empty.
            if (String.IsNullOrWhiteSpace(username))
            {
                ErrorMessage = "No username was provided. Please enter a value in the username field and try again.";
                return false;
            }

            ErrorMessage = null;
            return true;
        }
    }

    /// <summary>
    /// A view model for the login view
    /// </summary>
    public class LoginViewModel
    {
        /// <summary>
        /// Constructor for a login view model
        /// </summary>
        /// <param name="client">The client that will be used for logging in</param>
        public LoginViewModel(SimpleClient client)
        {
            Client = client;
        }

        /// <summary>
        /// Gets or sets a client for performing login actions
        /// </summary>
        public SimpleClient Client { get; set; }
        
        /// <summary>
        /// Gets or sets credentials for logging in
        /// </summary>
        public LoginCredentials Credentials { get; set; }
    }
}
