/*
 * Shows one upload failure, read from the DataContext as IUploadFailure, and lets the user settle
 * it. The choices are to keep the local document, take the server's, delete the local changes,
 * move it through MoveFileWindow, retry later, or save extra information. Each destructive choice
 * asks first in a Yes/No box whose default is No. Every action that settles the failure sets Model
 * to null before closing, so Window_Closed leaves it alone. Closing any other way, Cancel
 * included, leaves Model set, and Window_Closed then defers the failure with TryLater.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using ObleTor.Clients.Windows.Util.Api;

using ObleTor.Clients.Windows.Ui.ViewModels;
using ObleTor.Clients.Windows.Ui.Extensions;
using ObleTor.Clients.Windows.Ui.Helpers;

namespace ObleTor.Clients.Windows.Ui.Windows
{
	public partial class ConflictResolutionWindow : Window
	{
		public ConflictResolutionWindow()
		{
			InitializeComponent();
		}
		
		/// <summary>
		/// Runs whenever Model is replaced. This includes the handlers clearing it to null just
		/// before closing, which empties the title.
		/// </summary>
		private void Window_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e) {
			if (Model == null) {
				Title = "";
			} else {
				Title = Model.IsInfoRequest ? "Extra Information Needed" : "Document Upload Problem";
			}
		}
		
		public ISimpleClient Client { get; set; }

		public IUploadFailure Model {
			get { return DataContext as IUploadFailure; }
			set { DataContext = value; }
		}
		
		protected override void OnSourceInitialized(System.EventArgs e) {
			this.HideMinimizeAndMaximizeButtons();
			this.RemoveIcon();
		}
		
		private void UseLocalButton_Click(object sender, RoutedEventArgs e) {
			var message = "Really delete the server document and use \r\n the document on your computer?";
			// The detailed message is used only when both paths are known, and it reads each
			// path's Bottom. Model itself is read here without a check, so it must be set.
			if (Model.ClientSidePath != null && Model.ServerSidePath != null) {
				message = String.Format("Uploading to {0}\r\n\r\nReally delete the server document '{1}' and use\r\n the document on your computer?", Model.ServerSidePath.Bottom.ChannelPath, Model.ClientSidePath.Bottom.Title);
			}
			var messageBox = new MessageBoxExViewModel(
				message,
				"",
				MessageBoxButton.YesNo,
				MessageBoxImage.Exclamation,
				MessageBoxResult.No,
				MessageBoxOptions.None) {
					IconImageSource = ResourceHelper.LoadResourceImage("icon-32@2x")
				};
			
			// Only Yes acts. No, or dismissing the box, keeps this window open with the failure
			// unresolved.
			if (MessageBoxEx.Show(Window.GetWindow(this), messageBox) == MessageBoxResult.Yes) {
				Model.UseLocal();
				Model = null;
				Close();		
			}
		}
				
		private void UseServerButton_Click(object sender, RoutedEventArgs e) {
			var message = "Really delete your document and replace it\r\n with the version on the server?";
			if (Model.ClientSidePath != null && Model.ServerSidePath != null) {
				message = String.Format("Uploading to {0}\r\n\r\nReally delete your document '{1}' and replace it\r\n with the version on the server?", Model.ServerSidePath.Bottom.ChannelPath, Model.ClientSidePath.Bottom.Title);
			}
			var messageBox = new MessageBoxExViewModel(
				message,
				"",
				MessageBoxButton.YesNo,
				MessageBoxImage.Exclamation,
				MessageBoxResult.No,
				MessageBoxOptions.None) {
					IconImageSource = ResourceHelper.LoadResourceImage("icon-32@2x")
				};
			
			if (MessageBoxEx.Show(Window.GetWindow(this), messageBox) == MessageBoxResult.Yes) {
				Model.UseServer();
				Model = null;
				Close();			
			}
		}
		
		private void DeleteButton_Click(object sender, RoutedEventArgs e) {
			var message = "Really delete your changed document?\r\nYour changes will be lost.";
			if (Model.ClientSidePath != null && Model.ServerSidePath != null) {
				message = String.Format("Uploading to {0}\r\n\r\nReally delete your changed document '{1}'?\r\nYour changes will be lost.", Model.ServerSidePath.Bottom.ChannelPath, Model.ClientSidePath.Bottom.Title);
			}
			var messageBox = new MessageBoxExViewModel(
				message,
				"",
				MessageBoxButton.YesNo,
				MessageBoxImage.Exclamation,
				MessageBoxResult.No,
				MessageBoxOptions.None) {
					IconImageSource = ResourceHelper.LoadResourceImage("icon-32@2x")
				};
			
			if (MessageBoxEx.Show(Window.GetWindow(this), messageBox) == MessageBoxResult.Yes) {
				Model.Delete();
				Model = null;
				Close();			
			}
		}
		
		/// <summary>
		/// The move dialog gets the same failure and client. A true result means the dialog handled
		/// the failure, so this window closes without deferring it.
		/// </summary>
		private void MoveButton_Click(object sender, RoutedEventArgs e) {
			var dialog = new MoveFileWindow();
			dialog.Owner = this;
			var viewModel = new MoveFileViewModel(Model, Client);
			dialog.DataContext = viewModel;
			bool result = dialog.ShowDialog().Value;
			if (result) {
				Model = null;
				Close();	
			}
			// Detaches the view model from the dialog after it has closed, whatever the result.
			dialog.DataContext = null;
		}
		
		private void IgnoreButton_Click(object sender, RoutedEventArgs e) {
			// Defers explicitly, then clears Model so that Window_Closed does not call TryLater a
			// second time.
			Model.TryLater();
			Model = null;
			Close();			
		}
		
		private void DoneButton_Click(object sender, RoutedEventArgs e) {
			Model.SaveInfo();
			Model = null;
			Close();			
		}
		
		private void CancelButton_Click(object sender, RoutedEventArgs e) {
			// Leaves Model set, so Window_Closed defers the failure.
			Close();
		}
		
		private void Window_Closed(object sender, EventArgs e) {
			if (Model != null) {
				Model.TryLater();
			}
		}
	}
}
