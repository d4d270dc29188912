/*
 * Manages the device's libraries, read from the DataContext as IDeviceLibraries, and edits the one
 * selected in TreeManageLibrary. Selecting a library builds an edit view model through
 * Client.DataStore and wires its save, delete and property events. It also exposes a save command,
 * a navigator over the library's contents and tokens for the users and groups it is shared with.
 * Save and delete set OperationInProgress; their handlers clear it and refresh the libraries,
 * after which OnLibrariesRefreshed reloads or reselects. A new library gets a separate view model,
 * and its saved ID is kept so the refresh can select it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using ObleTor.Clients.Windows.Util.Api;
using ObleTor.Clients.Windows.Ui.ViewModels;
using TokenBoxPrototype.Control;
using ObleTor.Clients.Windows.Ui.Commands;
using ObleTor.Clients.Windows.Ui.Extensions;
using ObleTor.Clients.Windows.Ui.Controls.Navigators;
using System.Collections.Specialized;

namespace ObleTor.Clients.Windows.Ui.Windows
{
	public partial class EditLibrariesWindow : Window, ITokenAutocomplete, INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;
		
		#region internal data
		/// <summary>
		/// Holds the view model of a library made through CreateNewLibraryWindow, only while its
		/// save runs. CleanUpViewModelBeingCreated unhooks, disposes and clears it.
		/// </summary>
		private IEditLibraryViewModel viewModelBeingCreated;
		/// <summary>
		/// ID of a newly saved library. It is set on save success and cleared by the next refresh,
		/// once it has been looked for among the libraries.
		/// </summary>
		private long? indexOfNewLibrary;
		private bool operationInProgress;
		#endregion
		
		public ISimpleClient Client { get; set; }
		
		public ICommand SaveLibrary { get; internal set; }
		
		public NavigatorViewModel LibraryContentsNavigator { get; internal set; }
		
		public EditLibrariesWindow()
		{
			InitializeComponent();
		}
		
		private IDeviceLibraries DeviceLibraries { get { return DataContext as IDeviceLibraries; }}
		
		public INode NodeForNewLibrary { get; set; }
		
		public IEditLibraryViewModel EditLibraryViewModel { get; set; }
		
		public bool OperationInProgress {
			get { return operationInProgress; }
			private set {
				operationInProgress = value;
				NotifyPropertyChanged("OperationInProgress");
			}
		}
		
		/// <summary>
		/// A node given before loading opens the new-library dialog on the manage tab with that
		/// node included. Client is an automatic property without notification, so it is announced
		/// here for bindings read before it was assigned.
		/// </summary>
		public void OnLoad(object sender, RoutedEventArgs e) {
			if (NodeForNewLibrary != null) {
				TabManageLibraries.Focus();
				ShowAddNewLibraryDialog(NodeForNewLibrary);
			}
			NotifyPropertyChanged("Client");
		}
		
		/// <summary>
		/// Closing stops unless the user confirms discarding pending edits with OK. Disposal and
		/// the LibrariesRefreshed unsubscription happen only once closing is certain, so a
		/// cancelled close keeps both working.
		/// </summary>
		protected override void OnClosing(CancelEventArgs e) {
			if (EditLibraryViewModel != null && EditLibraryViewModel.HasPendingChanges) {
				if (MessageBoxEx.Show(this, "Your changes to the library have not yet been saved. Discard changes?", "Unsaved Changes", MessageBoxButton.OKCancel) != MessageBoxResult.OK) {
					e.Cancel = true;
				}
			}
			if (!e.Cancel && EditLibraryViewModel != null) {
				EditLibraryViewModel.Dispose();
			}
			if (!e.Cancel) {
				DeviceLibraries.LibrariesRefreshed -= OnLibrariesRefreshed;
			}
			base.OnClosing(e);
		}
		
		protected override void OnSourceInitialized(EventArgs e)
		{
			this.HideMinimizeAndMaximizeButtons();
			this.RemoveIcon();
			DeviceLibraries.LibrariesRefreshed += OnLibrariesRefreshed;
		}
		
		private void ApplyButton_Click(Object sender, RoutedEventArgs e)
		{
			DeviceLibraries.Save();
		}
		
		void DiscardButton_Click(object sender, RoutedEventArgs e)
		{
			DeviceLibraries.Refresh();
		}
		void ManageDiscardButton_Click(object sender, RoutedEventArgs e)
		{
			// Rebuilds the edit view model from the selected library, disposing the one that holds
			// the unsaved edits.
			LoadSelectedLibraryForEditing();
		}
		
		void AddLibrary_Click(object sender, RoutedEventArgs e)
		{
			ShowAddNewLibraryDialog();
		}
		
		/// <summary>
		/// The dialog fills a fresh view model, which is kept only on a true result; a false or
		/// null result disposes it at once. When kept, it is hooked to the new-library handlers and
		/// saved, with the optional node added first. Both handlers clean it up.
		/// </summary>
		void ShowAddNewLibraryDialog(INode nodeToInclude = null)
		{
			var evmlvm = Client.DataStore.CreateEditLibraryViewModel();
			
			var dialog = new CreateNewLibraryWindow(evmlvm, nodeToInclude);
			dialog.Owner = this;
			bool? result = dialog.ShowDialog();
			
			if (result != null && result.Value) {
				this.viewModelBeingCreated = evmlvm;
				viewModelBeingCreated.SaveLibraryFailure += OnSaveNewLibraryFailure;
				viewModelBeingCreated.SaveLibrarySuccess += OnSaveNewLibrarySuccess;
				if (nodeToInclude != null) {
					viewModelBeingCreated.AddLibraryChannelNode(nodeToInclude);
				}
				OperationInProgress = true;
				viewModelBeingCreated.SaveLibrary();
			} else {
				evmlvm.Dispose();
			}
		}
		
		void DeleteLibrary_Click(object sender, RoutedEventArgs e)
		{
			// Does nothing when no library is loaded. The warning follows the share count: zero
			// names only the user's devices, one uses the singular text, and three gives "shared
			// with 3 users or groups".
			if (EditLibraryViewModel != null) {
				var sharedCount = EditLibraryViewModel.Library.Shares.Count;
				string message = "Are you sure you want to delete this library?";
				if (sharedCount == 0) {
					message = "Are you sure you want to delete this library? It will be permanently deleted from all your devices";
				} else if (sharedCount == 1) {
					message = "Are you sure you want to delete this library? This Library is shared with one other user or group - it will be permanently deleted from their devices as well as yours.";
				} else if (sharedCount > 1) {
					message = string.Format(
						"Are you sure you want to delete this library? This Library is shared with {0} users or groups - it will be permanently deleted from their devices as well as yours.",
						sharedCount);
				}
				if (MessageBoxEx.Show(this, message, "Delete Library", MessageBoxButton.YesNo) == MessageBoxResult.Yes) {
					OperationInProgress = true;
					EditLibraryViewModel.DeleteLibrary();
				}
			}
		}
		
		/// <summary>
		/// Replaces the edit state with one built for the current tree selection. The old view
		/// model is unhooked from all five events before disposal, so it can no longer call back
		/// into this window. When the selection is not an IDeviceLibrary, the view model, command
		/// and navigator stay null and SharedTokens is left as it was. The closing notifications
		/// run either way, including ShowLibraryManagement, which is computed and raises nothing
		/// itself.
		/// </summary>
		void LoadSelectedLibraryForEditing()
		{
			SaveLibrary = null;
			if (EditLibraryViewModel != null) {
				EditLibraryViewModel.SaveLibrarySuccess -= OnSaveLibrarySuccess;
				EditLibraryViewModel.SaveLibraryFailure -= OnSaveLibraryFailure;
				EditLibraryViewModel.DeleteLibrarySuccess -= OnDeleteLibrarySuccess;
				EditLibraryViewModel.DeleteLibraryFailure -= OnDeleteLibraryFailure;
				EditLibraryViewModel.PropertyChanged -= OnEditLibraryPropertyChanged;
				EditLibraryViewModel.Dispose();
			}
			EditLibraryViewModel = null;
			LibraryContentsNavigator = null;
			if (TreeManageLibrary.SelectedItem is IDeviceLibrary) {
				EditLibraryViewModel = Client.DataStore.CreateEditLibraryViewModel((IDeviceLibrary)TreeManageLibrary.SelectedItem);
				EditLibraryViewModel.SaveLibrarySuccess += OnSaveLibrarySuccess;
				EditLibraryViewModel.SaveLibraryFailure += OnSaveLibraryFailure;
				EditLibraryViewModel.DeleteLibrarySuccess += OnDeleteLibrarySuccess;
				EditLibraryViewModel.DeleteLibraryFailure += OnDeleteLibraryFailure;
				EditLibraryViewModel.PropertyChanged += OnEditLibraryPropertyChanged;
				
				SaveLibrary = new SaveLibraryCommand(EditLibraryViewModel);
				var path = new NodePath(new NodeFacade(EditLibraryViewModel.LibraryContents), true);
				LibraryContentsNavigator = new NavigatorViewModel(path) { SimpleClient = Client };
				
				// The tokens are filled before the handler is attached, so loading the existing
				// shares does not write them back to the library.
				SharedTokens = new ObservableCollection<object>();
				foreach (IUserOrGroup ig in EditLibraryViewModel.Library.Shares) {
					SharedTokens.Add(ig);
				}
				SharedTokens.CollectionChanged += OnSharedCollectionChanged;
			}
			NotifyPropertyChanged("SharedTokens");
			NotifyPropertyChanged("EditLibraryViewModel");
			NotifyPropertyChanged("SaveLibrary");
			NotifyPropertyChanged("LibraryContentsNavigator");
			NotifyPropertyChanged("ShowLibraryManagement");
		}
		
		void TreeManageLibrary_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			LoadSelectedLibraryForEditing();
		}
		
		private void OnSaveLibrarySuccess(object sender, SaveLibrarySuccessEventArgs e) {
			OperationInProgress = false;
			DeviceLibraries.Refresh();
		}
		
		private void OnSaveLibraryFailure(object sender, SaveLibraryFailureEventArgs e) {
			OperationInProgress = false;
			MessageBoxEx.Show(this, e.Cause, "Failed To Save Library", MessageBoxButton.OK);
		}
		
		/// <summary>
		/// Keeps the new library's ID before refreshing, so OnLibrariesRefreshed can find and
		/// select it.
		/// </summary>
		private void OnSaveNewLibrarySuccess(object sender, SaveLibrarySuccessEventArgs e) {
			OperationInProgress = false;
			CleanUpViewModelBeingCreated();
			indexOfNewLibrary = e.SavedLibraryID;
			DeviceLibraries.Refresh();
		}
		
		private void OnSaveNewLibraryFailure(object sender, SaveLibraryFailureEventArgs e) {
			OperationInProgress = false;
			MessageBoxEx.Show(this, e.Cause, "Could Not Create Library", MessageBoxButton.OK);
			CleanUpViewModelBeingCreated();
		}

		/// <summary>
		/// There are three cases. After a creation, select and load the library whose Id matches,
		/// then clear the ID whether found or not. With nothing loaded, select the first library,
		/// if any, without loading it here. Otherwise reload the edited library so it reflects the
		/// refreshed data.
		/// </summary>
		private void OnLibrariesRefreshed() {
			if (indexOfNewLibrary != null) {
				foreach (IDeviceLibrary lib in DeviceLibraries.Libraries) {
					if (lib.Id ==  indexOfNewLibrary.Value) {
						TreeManageLibrary.ScrollIntoView(lib);
						TreeManageLibrary.SelectedItem = lib;
						LoadSelectedLibraryForEditing();
					}
				}
				indexOfNewLibrary = null;
			} else if (EditLibraryViewModel == null) {
				if (DeviceLibraries.Libraries.Count > 0) {
					TreeManageLibrary.SelectedItem = DeviceLibraries.Libraries[0];
				}
			} else {
				LoadSelectedLibraryForEditing();
			}
		}

		/// <summary>
		/// Any token change rebuilds the whole share list, skipping tokens that are not
		/// IUserOrGroup, and assigns it as a new list. Removals therefore carry over as well as
		/// additions.
		/// </summary>
		private void OnSharedCollectionChanged(object sender, NotifyCollectionChangedEventArgs e) {
			var list = new List<IUserOrGroup>();
			foreach (var t in SharedTokens) {
				var userOrGroup = t as IUserOrGroup;
				if (userOrGroup != null) {
					list.Add(userOrGroup);
				}
			}
			EditLibraryViewModel.Library.Shares = list;
		}
		
		/// <summary>
		/// Unhooks before disposing, so the disposed view model's events no longer reach this
		/// window.
		/// </summary>
		private void CleanUpViewModelBeingCreated() {
			viewModelBeingCreated.SaveLibrarySuccess -= OnSaveNewLibrarySuccess;
			viewModelBeingCreated.SaveLibraryFailure -= OnSaveNewLibraryFailure;
			viewModelBeingCreated.Dispose();
			viewModelBeingCreated = null;
		}
		
		private void OnDeleteLibrarySuccess(object sender, System.EventArgs e)
		{
			OperationInProgress = false;
			DeviceLibraries.Refresh();
		}
		private void OnDeleteLibraryFailure(object sender, DeleteLibraryFailureEventArgs e)
		{
			OperationInProgress = false;
			MessageBoxEx.Show(this, e.Cause, "Failed To Delete Library", MessageBoxButton.OK);
		}
		
		private void NotifyPropertyChanged(string propertyName) {
			if (PropertyChanged != null) {
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}
		
		private bool CanExecuteSaveLibrary() {
			return (EditLibraryViewModel != null && EditLibraryViewModel.IsEditable);
		}
		
		public ObservableCollection<object> SharedTokens { get; set; }

		/// <summary>
		/// Autocomplete source for the share tokens. It returns the loaded library's filtered
		/// users, or an empty list when no library is loaded.
		/// </summary>
		public List<object> ObjectsMatchingInput(string input) {
			var list = new List<object>();
			if (EditLibraryViewModel != null) {
				list.AddRange(EditLibraryViewModel.GetFilteredUserList(input));
			}
			return list;
		}

		public bool ShowLibraryManagement { get { return EditLibraryViewModel != null && EditLibraryViewModel.IsEditable; } }

		/// <summary>
		/// Every node picked in the network browser is added after the browser closes. The
		/// navigator is then rebuilt over LibraryContents so the list shows the additions.
		/// </summary>
		void AddToLibrary_Click(object sender, RoutedEventArgs e)
		{
			var networkBrowser = new NetworkBrowser();
			networkBrowser.DataContext = Client;
			networkBrowser.Owner = GetWindow(this);
			networkBrowser.ShowDialog();
			foreach (INode node in networkBrowser.SelectedNodes) {
				EditLibraryViewModel.AddLibraryChannelNode(node);
			}
			var path = new NodePath(new NodeFacade(EditLibraryViewModel.LibraryContents), true);
			LibraryContentsNavigator = new NavigatorViewModel(path) { SimpleClient = Client };
			NotifyPropertyChanged("LibraryContentsNavigator");
		}
		
		void RemoveFromLibrary_Click(object sender, RoutedEventArgs e)
		{
			// The selected node is removed by its place among the library's own nodes, so a node of a
			// sub-folder the list has opened removes nothing.
			var index = EditLibraryViewModel.LibraryContents.IndexOf(LibraryContents.ViewModel.SelectedNode);
			if (index >= 0) {
				EditLibraryViewModel.RemoveLibraryChannelNode(index);
			}
			var path = new NodePath(new NodeFacade(EditLibraryViewModel.LibraryContents), true);
			LibraryContentsNavigator = new NavigatorViewModel(path) { SimpleClient = Client };
			NotifyPropertyChanged("LibraryContentsNavigator");
		}
		
		/// <summary>
		/// Only a change of LibraryContents rebuilds the navigator; other property changes are
		/// ignored here.
		/// </summary>
		void OnEditLibraryPropertyChanged(object sender, PropertyChangedEventArgs e) {
			if (e.PropertyName == "LibraryContents") {
				var path = new NodePath(new NodeFacade(EditLibraryViewModel.LibraryContents), true);
				LibraryContentsNavigator = new NavigatorViewModel(path) { SimpleClient = Client };
				NotifyPropertyChanged("LibraryContentsNavigator");
			}
		}
		
		/// <summary>
		/// SelectionChanged bubbles up from selectors inside the tabs, so e.Source and the
		/// control's name pick out the outer tab switch. TabManageLibraries can still be null while
		/// the content is being built. Switching to the manage tab reloads the libraries.
		/// </summary>
		void TabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			var tabControl = e.Source as TabControl;
			if (tabControl != null && tabControl.Name == "ChooseManageTab" && TabManageLibraries != null && TabManageLibraries.IsSelected) {
				DeviceLibraries.Refresh();
			}
		}
	}
}
