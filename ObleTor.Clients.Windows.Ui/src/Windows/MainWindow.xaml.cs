using System;
using System.Windows;
using ObleTor.Clients.Windows.Api;
using ObleTor.Clients.Windows.Ui.Services;
using ObleTor.Clients.Windows.Ui.ViewModels;
using ObleTor.Clients.Windows.Util.Api;

namespace ObleTor.Clients.Windows.Ui.Windows
{
	/// <summary>
	/// The program's window: the login view while logged out, the explorer once the data store
	/// is available; it carries out the client's and the views' requests to navigate, open,
	/// preview, manage libraries and log out.
	/// </summary>
	public partial class MainWindow : Window
	{
		private DocumentLauncher documentLauncher;
		private NavigatorViewModel navigator;

		public MainWindow()
		{
			InitializeComponent();
		}

		public DocumentLauncher DocumentLauncher
		{
			get { return documentLauncher; }
			// The launcher goes to the explorer view at once and to the navigator only if one
			// exists. A navigator made later takes it from the field, so the launcher can be set
			// before or after DataContext.
			set
			{
				documentLauncher = value;
				explorerView.DocumentLauncher = value;
				if (navigator != null)
					navigator.DocumentLauncher = value;
			}
		}

		private SimpleClient Client
		{
			get { return DataContext as SimpleClient; }
		}

		private void Window_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			var client = Client;
			// Only a SimpleClient DataContext wires the views. Any other value leaves the earlier
			// wiring as it is.
			if (client == null)
				return;
			navigator = new NavigatorViewModel { SimpleClient = client, DocumentLauncher = documentLauncher };
			loginView.DataContext = new LoginCredentials(client);
			explorerView.DataContext = navigator;
			syncView.DataContext = client;
			// The lambda reads the navigator field, not a copy, so paths always go to the most
			// recently created navigator.
			client.NavigatePath += path => navigator.Push(path);
			client.OpenExternally += node => Open(node);
			client.ShowPreview += node => ShowPreview(new NodePath(node, null, true));
			client.LoggedOut += OnLoggedOut;
		}

		private void LoginView_DataStoreAvailable(object sender, EventArgs e)
		{
			loginView.Visibility = Visibility.Collapsed;
			explorerView.Visibility = Visibility.Visible;
		}

		private void OnLoggedOut()
		{
			explorerView.Visibility = Visibility.Collapsed;
			loginView.Visibility = Visibility.Visible;
			loginView.Client_LoggedOut();
		}

		private void ExplorerView_LockApplicationClick(object sender, RoutedEventArgs e)
		{
			// The login view is told before Logout is called. OnLoggedOut brings it back once the
			// client raises LoggedOut.
			loginView.Client_PreLoggedOut();
			Client.Logout();
		}

		private void ExplorerView_OpenClicked(object sender, NodeEventArgs e)
		{
			Open(e.Path.Bottom);
		}

		private void ExplorerView_PreviewClicked(object sender, NodeEventArgs e)
		{
			ShowPreview(e.Path);
		}

		private void ExplorerView_EditLibrariesClick(object sender, RoutedEventArgs e)
		{
			// ShowDialog is modal and returns only after the libraries window closes.
			new EditLibrariesWindow
			{
				DataContext = Client.DataStore.DeviceLibraries,
				Client = Client,
				Owner = this
			}.ShowDialog();
		}

		private void Open(INode node)
		{
			// A null launcher or a null node makes this do nothing.
			if (documentLauncher != null && node != null)
				documentLauncher.Launch(node, DocumentLauncher.LaunchType.Open);
		}

		private void ShowPreview(NodePath path)
		{
			// Each preview gets its own navigator on the given path and is shown modeless, so
			// several previews can be open at once.
			var window = new PreviewWindow { Owner = this, DataContext = new NavigatorViewModel(path) { SimpleClient = Client } };
			window.OpenClicked += (sender, e) => Open(e.Path.Bottom);
			window.Show();
		}

		public void ShowPreferences()
		{
			new PreferencesWindow { DataContext = Client, Owner = this }.ShowDialog();
		}
	}
}
