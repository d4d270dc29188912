/*
 * Navigation tree for the left menu. Clicking a group row opens or closes it. Clicking or
 * selecting an entry that is not a group raises NodeSelected with a NodePath built from that
 * entry. The mouse handlers and the tree's selection change both lead to the same event.
 * GetSelectedNodePath reads the tree's current selection when asked.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ObleTor.Clients.Windows.Ui.ViewModels;
using ObleTor.Clients.Windows.Util.Api;
using DevComponents.WPF.Controls;

namespace ObleTor.Clients.Windows.Ui.Controls
{
	/// <summary>
	/// Interaction logic for LeftMenu.xaml
	/// </summary>
	public partial class LeftMenu : UserControl
	{
		public event EventHandler<RoutedEventArgs> EditLibrariesClick;

		public event EventHandler<NodeEventArgs> NodeSelected;

		public LeftMenu()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Stored as the DataContext. The getter returns null when the DataContext holds some other
		/// type.
		/// </summary>
		public NavigatorViewModel ViewModel
		{
			set
			{
				DataContext = value;
			}
			get
			{
				return DataContext as NavigatorViewModel;
			}
		}

		public void ParentNode_MouseDown(object sender, MouseEventArgs args)
		{
			var node = sender as AdvTreeNode;
			// A press on an entry below the row is that entry's own, and a row that is no group
			// is an entry itself.
			if (node.ContainerFromElement(args.OriginalSource as DependencyObject) != null)
				return;
			if (!((INode)node.Item).ShowsChildrenInMenu)
			{
				// A row that is not a group is treated exactly like a leaf row, so it raises
				// NodeSelected.
				ChildNode_MouseDown(sender, args);
				return;
			}
			node.IsExpanded = !node.IsExpanded;
			// Marking the press handled stops it bubbling up to the enclosing rows, which would
			// otherwise toggle too.
			args.Handled = true;
		}

		public void ChildNode_MouseDown(object sender, MouseEventArgs args)
		{
			var row = sender as AdvTreeNode;
			var node = row.Item as INode;
			if (node != null)
			{
				if (node != null && !node.ShowsChildrenInMenu)
				{
					if (NodeSelected != null)
					{
						NodeSelected(this, new NodeEventArgs(new NodePath(node, true)));
					}
				}
				// Handled whenever the row holds an INode, groups included, so parent rows never
				// react to this press.
				args.Handled = true;
			}
		}

		private void Tree_SelectionChanged(object sender, RoutedEventArgs e)
		{
			var node = tree.SelectedItem as INode;
			if (node != null)
			{
				{
					// Same rule as the mouse path: group nodes raise nothing.
					if (node != null && !node.ShowsChildrenInMenu)
					{
						var args = new NodeEventArgs(new NodePath(node, true));
						if (NodeSelected != null)
						{
							NodeSelected(this, args);
						}
					}
					e.Handled = true;
				}
			}
		}

		public NodePath GetSelectedNodePath()
		{
			var node = tree.SelectedItem as INode;
			if (node != null && !node.ShowsChildrenInMenu)
			{
				return new NodePath(node, true);
			}
			// With no selection, or a group selected, the result comes from the bool-only NodePath
			// constructor.
			return new NodePath(true);
		}

		private void EditLibraries_Click(object sender, RoutedEventArgs e)
		{
			EditLibrariesClick(this, e);
		}
	}
}
