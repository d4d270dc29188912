using System;

namespace ObleTor.Clients.Windows.Ui.Controls.Navigators
{
	/// <summary>
	/// The kinds of navigator the explorer can show.
	/// </summary>
	public enum NavigatorType
	{
		TreeViewNavigator,
		ListViewNavigator,
		ColumnViewNavigator
	}

	/// <summary>
	/// A view of the navigator's path: its DataContext is the NavigatorViewModel.
	/// </summary>
	public interface INavigator
	{
		event EventHandler<NodeEventArgs> NodeDoubleClicked;

		object DataContext { get; set; }
	}
}
