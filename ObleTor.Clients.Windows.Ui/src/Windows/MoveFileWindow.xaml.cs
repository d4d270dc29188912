/*
 * A dialog where the user picks a destination folder in a column navigator and then moves a failed
 * upload there under a new title. The view model lives in the DataContext and is reached through
 * Model. The Move handler checks the selection before anything is moved: a node must be selected,
 * must not be a file, and must be writable. Any failed check shows a warning and leaves the dialog
 * open. On success it calls MoveTo on the model's UploadFailure and closes with DialogResult true.
 */
using System;
using System.Windows;
using ObleTor.Clients.Windows.Ui.Extensions;
using ObleTor.Clients.Windows.Ui.ViewModels;
using ObleTor.Clients.Windows.Util.Api;
using ObleTor.Clients.Windows.Util.Helpers;

namespace ObleTor.Clients.Windows.Ui.Windows
{
	/// <summary>
	/// Interaction logic for MoveFileWindow.xaml
	/// </summary>
	public partial class MoveFileWindow : Window
	{
		private bool fileMoved;

		public MoveFileWindow()
		{
			InitializeComponent();

			this.fileMoved = false;
		}

		/// <summary>
		/// Runs once the native window handle exists, so the chrome changes made by these extension
		/// methods are applied here rather than in the constructor.
		/// </summary>
		protected override void OnSourceInitialized( EventArgs e )
		{
			this.HideMinimizeAndMaximizeButtons();
			this.RemoveIcon();
		}

		/// <summary>
		/// The getter returns null when the DataContext holds some other type.
		/// </summary>
		public MoveFileViewModel Model
		{
			get 
			{ 
				return this.DataContext as MoveFileViewModel;
			}
			set
			{
				this.DataContext = value;
			}
		}

		#region Events
		public void CancelButton_Click( object sender, RoutedEventArgs e )
		{
			this.DialogResult = false;
			this.Close();
		}

		/// <summary>
		/// Each failed check returns early without setting DialogResult, so the user can choose
		/// another node and press Move again.
		/// </summary>
		public void MoveButton_Click( object sender, RoutedEventArgs e )
		{
			if ( this.columnNavigator.ViewModel.SelectedNode == null )
			{
					MessageBoxEx.Show( this,
						"No node has been selected to move the file into.",
						"Failed to Move document",
						MessageBoxButton.OK, MessageBoxImage.Exclamation);
					return;
			}

			INode selected = this.columnNavigator.ViewModel.SelectedNode;

			if (selected.IsFile)
			{
				MessageBoxEx.Show(this,
					"Unable to move the document as the selected node is not a Folder.",
					"Failed to Move document",
					MessageBoxButton.OK, MessageBoxImage.Exclamation);
				return;
			}

			if (!selected.IsWritable)
			{
				MessageBoxEx.Show(this,
					"Unable to move the document as the selected folder is read-only.",
					"Failed to Move document",
					MessageBoxButton.OK, MessageBoxImage.Exclamation);
				return;
			}

			// The destination folder and the title from the view model are both handed to the
			// failed upload, which performs the move itself.
			this.Model.UploadFailure.MoveTo(selected, this.Model.NewTitle);
		
			// True tells the caller of ShowDialog that the move was made.
			this.DialogResult = true;
			this.Close();
		}

		#endregion


	}
}
