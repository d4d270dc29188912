/*
 * A window for choosing source nodes from a tree of network locations. When the window loads, it
 * takes the ISimpleClient from its DataContext and builds a NavigatorViewModel with checkbox
 * selection. That navigator is rooted at the client's browse-source root. It then raises
 * PropertyChanged so bindings on NetworkBrowse see the new navigator. Add to Library copies the
 * navigator's checked nodes into SelectedNodes and closes the window. SelectedNodes is a two-way
 * dependency property, so a bound owner receives the result.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using ObleTor.Clients.Windows.Ui.ViewModels;
using ObleTor.Clients.Windows.Util.Api;

namespace ObleTor.Clients.Windows.Ui.Windows
{
	/// <summary>
	/// Interaction logic for NetworkBrowser.xaml
	/// </summary>
	public partial class NetworkBrowser : Window, INotifyPropertyChanged
	{
		#region Dependency Property Handlers

		/// <summary>
		/// BindsTwoWayByDefault lets a binding on SelectedNodes push the value back to its source
		/// without naming Mode in XAML.
		/// </summary>
		public static readonly DependencyProperty SelectedNodesProperty =
			DependencyProperty.Register("SelectedNodes", typeof(ObservableCollection<INode>), typeof(NetworkBrowser), new FrameworkPropertyMetadata { BindsTwoWayByDefault = true });
 
		public NetworkBrowser()
		{
			InitializeComponent();
			// Each window starts with an empty collection, because the click handler adds to this
			// collection rather than replacing it.
			this.SelectedNodes = new ObservableCollection<INode>();
		}

		public NavigatorViewModel NetworkBrowse { get; internal set; }

		public event PropertyChangedEventHandler PropertyChanged;

		private void NotifyPropertyChanged( string propertyName )
		{
			if ( this.PropertyChanged != null )
			{
				this.PropertyChanged( this, new PropertyChangedEventArgs( propertyName ) );
			}
		}
		#endregion

		/// <summary>
		/// Holds a list of all selected nodes
		/// </summary>
		public ObservableCollection<INode> SelectedNodes
		{
			get
			{
				return (ObservableCollection<INode>)GetValue( SelectedNodesProperty );
			}
			set
			{
				SetValue( SelectedNodesProperty, value );
			}
		}

		private void AddToLibrary_Click(object sender, RoutedEventArgs e)
		{
			if ( this.NetworkBrowse != null )
			{
				// Nodes are appended without checking whether they are already present, so a node
				// chosen twice appears twice.
				foreach ( var item in NetworkBrowse.SelectedNodes )
				{
					this.SelectedNodes.Add( item );
				}
			}

			// The window closes without setting DialogResult, so callers read SelectedNodes rather
			// than a dialog result.
			this.Close();
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			// The DataContext must already hold the client when Loaded fires.
			var client = this.DataContext as ISimpleClient;

			this.NetworkBrowse = new ObleTor.Clients.Windows.Ui.ViewModels.NavigatorViewModel(
				new NodePath( client.DataStore.BrowseSourceLocationsRoot, true ) ) { SimpleClient = client };

			this.NetworkBrowse.EnableCheckboxSelection = true;
			// NetworkBrowse is an auto-property that raises no notification of its own, so
			// bindings only see the new navigator after this call.
			this.NotifyPropertyChanged( "NetworkBrowse" );
		}
	}
}
