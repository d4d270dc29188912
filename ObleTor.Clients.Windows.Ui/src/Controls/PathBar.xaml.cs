/*
 * Breadcrumb bar over the NavigatorViewModel. The home button pushes null. Clicking a crumb builds
 * a NodePath from that crumb's node up to the current path's top and pushes it, unless the crumb
 * is already the bottom of the current path.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using ObleTor.Clients.Windows.Util.Api;
using ObleTor.Clients.Windows.Ui.ViewModels;
using NLog;
using INode = ObleTor.Clients.Windows.Util.Api.INode;

namespace ObleTor.Clients.Windows.Ui.Controls
{
	/// <summary>
	/// Interaction logic for PathBar.xaml
	/// </summary>
	public partial class PathBar : UserControl
	{
		public PathBar ( ) {
			InitializeComponent();
		}

		public NavigatorViewModel ViewModel {
			set {
				DataContext = value;
			}
			get {
				return DataContext as NavigatorViewModel;
				}
		}

		private void HomeButton_Click ( object sender , RoutedEventArgs e ) {
			// Pushes null rather than a NodePath.
			ViewModel.Push(null);
		}

		private void Button_Click(object sender, RoutedEventArgs e_) {
			// Set first, so the click is consumed even when nothing is pushed below.
			e_.Handled = true;
			var button = sender as Button;
			if (button == null)
			{
				// The click can arrive from a Border that wraps a crumb button. In that case the
				// button is taken from the Border's Child.
				button = ((sender as Border).Child as Button);
			}
			if (button != null)
			{
				var node = (INode) button.DataContext;
				var currentPath = ViewModel.NodePath;
				// Clicking the crumb that is already the current bottom leaves the view model
				// untouched.
				if (currentPath.Bottom.Equals(node))
				{
					return;
				}
				var path = new NodePath(node, currentPath.Top, true);
				ViewModel.Push(path);
			}
			
		}
	}
}
