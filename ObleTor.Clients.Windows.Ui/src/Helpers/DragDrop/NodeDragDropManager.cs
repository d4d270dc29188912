using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using ObleTor.Clients.Windows.Ui.ViewModels;
using ObleTor.Clients.Windows.Util.Api;
using ObleTor.Clients.Windows.Util.Api.UserActions;

namespace ObleTor.Clients.Windows.Ui.Helpers.DragDrop
{
	/// <summary>
	/// Drag and drop of nodes on a control: dragging the selected nodes runs the data store's
	/// drag action; a drop on a node (or on the control, for the folder it shows) runs its drop
	/// action: files from other programs are copied, and nodes are copied with Ctrl held and moved
	/// otherwise. While a drop runs, the BusyIndicator set around the control shows busy.
	/// </summary>
	public abstract class NodeDragDropManager
	{
		public static readonly DependencyProperty BusyIndicatorProperty = DependencyProperty.RegisterAttached(
			"BusyIndicator", typeof(IBusyIndicator), typeof(NodeDragDropManager), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.Inherits));

		public static IBusyIndicator GetBusyIndicator(DependencyObject element)
		{
			return (IBusyIndicator)element.GetValue(BusyIndicatorProperty);
		}

		public static void SetBusyIndicator(DependencyObject element, IBusyIndicator value)
		{
			element.SetValue(BusyIndicatorProperty, value);
		}

		private Point? dragStart;

		protected NodeDragDropManager(FrameworkElement control)
		{
			Control = control;
			control.AllowDrop = true;
			control.PreviewMouseLeftButtonDown += (sender, e) => dragStart = e.GetPosition(control);
			control.PreviewMouseLeftButtonUp += (sender, e) => dragStart = null;
			control.PreviewMouseMove += OnMouseMove;
			control.DragOver += OnDragOver;
			control.Drop += OnDrop;
		}

		public FrameworkElement Control { get; private set; }

		public NavigatorViewModel ViewModel { get; set; }

		private IDataStore DataStore
		{
			get { return ViewModel == null || ViewModel.SimpleClient == null ? null : ViewModel.SimpleClient.DataStore; }
		}

		/// <summary>
		/// The node shown by the element under the mouse, or the node the control stands for.
		/// </summary>
		protected virtual INode NodeAt(DependencyObject element)
		{
			while (element != null && element != Control)
			{
				var node = (element as FrameworkElement)?.DataContext as INode;
				if (node != null)
					return node;
				element = VisualTreeHelper.GetParent(element);
			}
			return ViewModel == null ? null : ViewModel.NodePath.Bottom;
		}

		private void OnMouseMove(object sender, MouseEventArgs e)
		{
			if (dragStart == null || e.LeftButton != MouseButtonState.Pressed || DataStore == null)
				return;
			var moved = e.GetPosition(Control) - dragStart.Value;
			if (System.Math.Abs(moved.X) < SystemParameters.MinimumHorizontalDragDistance && System.Math.Abs(moved.Y) < SystemParameters.MinimumVerticalDragDistance)
				return;
			dragStart = null;
			var nodes = ViewModel.SelectedNodes.Any() ? ViewModel.SelectedNodes.ToList() : new List<INode> { ViewModel.SelectedNode };
			var action = DataStore.CreateDragAction(nodes.Where(n => n != null));
			if (action.CanExecute(null))
				action.Execute(null);
		}

		private IUserAction DropAction(DragEventArgs e)
		{
			var target = NodeAt(e.OriginalSource as DependencyObject);
			if (target == null || DataStore == null)
				return null;
			var style = StyleOf(e);
			var action = DataStore.CreateDropAction(target, e.Data, style);
			if (action.SettableClipboardActionStyle != null)
				action.SettableClipboardActionStyle.ClipboardActionStyle = style;
			return action.CanExecute(null) ? action : null;
		}

		/// <summary>
		/// Files from another program are always copied, so a drop never takes the user's originals.
		/// </summary>
		private static ClipboardActionStyle StyleOf(DragEventArgs e)
		{
			return (e.KeyStates & DragDropKeyStates.ControlKey) != 0 || e.Data.GetDataPresent(DataFormats.FileDrop) ? ClipboardActionStyle.Copy : ClipboardActionStyle.Cut;
		}

		private void OnDragOver(object sender, DragEventArgs e)
		{
			var action = DropAction(e);
			e.Effects = action == null ? DragDropEffects.None : StyleOf(e) == ClipboardActionStyle.Copy ? DragDropEffects.Copy : DragDropEffects.Move;
			e.Handled = true;
		}

		private void OnDrop(object sender, DragEventArgs e)
		{
			var action = DropAction(e);
			if (action != null)
			{
				ShowBusyUntilFinished(action);
				action.Execute(null);
			}
			e.Handled = true;
		}

		private void ShowBusyUntilFinished(IUserAction action)
		{
			var indicator = GetBusyIndicator(Control);
			var client = ViewModel.SimpleClient;
			if (indicator == null)
				return;
			UserActionDelegate finished = null;
			finished = done =>
			{
				if (done != action)
					return;
				client.UserActionFinished -= finished;
				indicator.Done();
			};
			client.UserActionFinished += finished;
			indicator.Busy();
		}
	}

	public class ListBoxDragDropManager : NodeDragDropManager
	{
		public ListBoxDragDropManager(System.Windows.Controls.ListBox listBox) : base(listBox)
		{
		}
	}

	public class ListViewDragDropManager : NodeDragDropManager
	{
		public ListViewDragDropManager(System.Windows.Controls.ListView listView) : base(listView)
		{
		}
	}

	public class AdvTreeDragDropManager : NodeDragDropManager
	{
		public AdvTreeDragDropManager(DevComponents.WPF.Controls.AdvTree tree) : base(tree)
		{
		}
	}

	/// <summary>
	/// Drops on the details pane go into its selected node.
	/// </summary>
	public class GridDragDropManager : NodeDragDropManager
	{
		public GridDragDropManager(System.Windows.Controls.Grid grid) : base(grid)
		{
		}

		protected override INode NodeAt(DependencyObject element)
		{
			return ViewModel == null ? null : ViewModel.SelectedNode;
		}
	}
}
