using System.Windows;
using ObleTor.Clients.Windows.Ui.ViewModels;
using ObleTor.Clients.Windows.Util.Api;
using ObleTor.Clients.Windows.Util.Helpers;

namespace ObleTor.Clients.Windows.Ui.Windows
{
	/// <summary>
	/// Interaction logic for CreateNewLibraryWindow.xaml
	/// </summary>
	public partial class CreateNewLibraryWindow : Window
	{
		#region Variables

		/// <summary>
		/// The model we use to update our cache with
		/// </summary>
		private IEditLibraryViewModel model;

		#endregion

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the CreateNewLibraryWindow class.
		/// </summary>
		/// <param name="model">The model we use to update our cache with</param>
		/// <param name="nodeToInclude">if exists, add a note that says this library contains the given title</param>
		public CreateNewLibraryWindow( IEditLibraryViewModel model, INode nodeToInclude = null )
		{
			this.model = model;
			InitializeComponent();

			// Set the keyboard focus
			this.LibraryName.Focus();

			if ( nodeToInclude != null )
			{
				// Prefilling with the node's title lets OK succeed without typing.
				this.LibraryName.Text = nodeToInclude.Title;
				this.PromptText.Content = string.Format(
					"Enter a name for the new library containing '{0}':", nodeToInclude.Title );
			}

		}
		#endregion

		#region Event Handlers
		private void OK( object sender, RoutedEventArgs e )
		{
			// Whitespace-only names are rejected, but the untrimmed text is stored. For example, "
			// Reports " keeps its spaces.
			if ( this.LibraryName.Text.Trim().Length > 0 )
			{
				this.model.Library.Name = this.LibraryName.Text;
				// Setting DialogResult closes the dialog. On the message path it stays open for
				// another try.
				this.DialogResult = true;
			}
			else
			{
				MessageBoxEx.Show( this, "Please enter a name for the library", "Create Library", MessageBoxButton.OK );
			}
		}

		private void Cancel( object sender, RoutedEventArgs e )
		{
			// Closes the dialog with false. Esc also triggers this because the button is IsCancel.
			this.DialogResult = false;
		}
		#endregion
	}
}
