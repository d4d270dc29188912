/*
 * A preview window for one node, whose NavigatorViewModel is the DataContext. NodePath and Node
 * are derived from that view model and are null without it. Each DataContext change first detaches
 * the handlers tied to the old view model. It then attaches new ones: an IsLoggedIn observer that
 * shows or hides the window, a LoggedOut handler and an IsDeleted observer that close it. It also
 * sets the Open button's label. The Open button only raises OpenClicked, leaving the opening to
 * subscribers. Closing the window detaches the handlers again.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using ObleTor.Clients.Windows.Ui.Controls.Previewers;
using ObleTor.Clients.Windows.Ui.Helpers;
using ObleTor.Clients.Windows.Ui.ViewModels;
using ObleTor.Clients.Windows.Util.Api;
using ObleTor.Clients.Windows.Util.Helpers;

namespace ObleTor.Clients.Windows.Ui.Windows
{
	/// <summary>
	/// Interaction logic for PreviewWindow.xaml
	/// </summary>
	public partial class PreviewWindow : Window
	{
		#region Events

		/// <summary>
		/// This is fired when the user clicks the Open button on the PreviewWindow
		/// </summary>
		public event EventHandler<NodeEventArgs> OpenClicked;


		#endregion

		#region Variables

		/// <summary>
		/// Kept in fields so the handlers can be unregistered when the DataContext changes or the
		/// window closes.
		/// </summary>
		private PropertyObserver<ISimpleClient> clientStatusObserver = null;
		private PropertyObserver<INode> deletedObserver = null;

		#endregion
		/// <summary>
		/// Initializes a new instance of the PreviewWindow class.
		/// </summary>
		public PreviewWindow()
		{
			InitializeComponent();
		}

		#region Properties

		public NavigatorViewModel ViewModel
		{
			get { return this.DataContext as NavigatorViewModel; }
		}

		public NodePath NodePath
		{
			get
			{
				var viewModel = this.ViewModel;
				return viewModel == null ? null : viewModel.NodePath;
			}
		}

		public INode Node
		{
			get
			{
				var nodePath = this.NodePath;
				return nodePath == null ? null : nodePath.Bottom;
			}
		}
		#endregion

		#region Event Handlers
		/// <summary>
		/// Without a subscriber the click does nothing.
		/// </summary>
		private void OpenButton_Click( object sender, RoutedEventArgs e )
		{
			if ( this.OpenClicked != null )
			{
				this.OpenClicked( this, new NodeEventArgs( this.ViewModel.NodePath ) );
			}
		}

		private void Window_DataContextChanged( object sender, DependencyPropertyChangedEventArgs e )
		{
			// The old value is needed because DataContext already holds the new model, and
			// LoggedOut must be removed from the old client.
			this.RemoveExistingObservers( e.OldValue as NavigatorViewModel );

			if ( this.ViewModel != null && this.ViewModel.SimpleClient != null )
			{
				var clientStatus = this.ViewModel.SimpleClient;
				this.clientStatusObserver = new PropertyObserver<ISimpleClient>( clientStatus );
				// The first lambda names the watched property; the second runs whenever it
				// changes.
				this.clientStatusObserver.RegisterHandler( n => n.IsLoggedIn, n =>
					this.ClientStatus_IsLoggedIn( n.IsLoggedIn ) );
				clientStatus.LoggedOut += this.OnLoggedOut;
			}

			if ( this.ViewModel != null && this.ViewModel.NodePath.Bottom != null )
			{
				// Add an observer that closes this window when our document is deleted
				var node = this.ViewModel.NodePath.Bottom;
				this.deletedObserver = new PropertyObserver<INode>( node );
				this.deletedObserver.RegisterHandler( n => n.IsDeleted, n => this.OnNodeIsDeletedChanged( n ) );

				// Now update the open button with the default application or file type
				string openString = "Open";
				// An associated application named "Viewer" gives "Open with Viewer". With no
				// application, a type description "Text file" gives "Open as Text file". With
				// neither, the label stays "Open".
				string appName = FileAssociationHelper.GetDefaultApplicationName( node.FileExtension );
				if ( !string.IsNullOrEmpty( appName ) )
				{
					openString = string.Format( "Open with {0}", appName );
				}
				else if ( !string.IsNullOrEmpty( node.TypeDescription ) )
				{
					openString = string.Format( "Open as {0}", node.TypeDescription );
				}

				this.openWith.Content = openString;
			}
		}

		private void RemoveExistingObservers( NavigatorViewModel existingViewModel )
		{
			if ( this.clientStatusObserver != null )
			{
				// Setting the field to null makes a later call skip this block.
				this.clientStatusObserver.UnregisterHandler( n => n.IsLoggedIn );
				this.clientStatusObserver = null;
			}

			if ( this.deletedObserver != null )
			{
				this.deletedObserver.UnregisterHandler( n => n.IsDeleted );
			}

			if ( existingViewModel != null &&
				existingViewModel.SimpleClient != null )
			{
				existingViewModel.SimpleClient.LoggedOut -= this.OnLoggedOut;
			}
		}

		/// <summary>
		/// Hidden keeps the window open, so it reappears when the client logs in again.
		/// </summary>
		public void ClientStatus_IsLoggedIn( bool isLoggedIn )
		{
			this.Visibility = isLoggedIn ? Visibility.Visible : Visibility.Hidden;
		}

		private void OnClosed( object sender, EventArgs e )
		{
			// Detaching here keeps the client's LoggedOut event and the observers from still
			// calling into a closed window.
			this.RemoveExistingObservers( this.ViewModel );
		}

		private void OnLoggedOut()
		{
			this.Close();
		}

		private void OnNodeIsDeletedChanged( INode node )
		{
			// The observer fires on every IsDeleted change, so the window closes only when the
			// flag became true.
			if ( node.IsDeleted )
			{
				this.Close();
			}
		}


		#endregion


	}


}
