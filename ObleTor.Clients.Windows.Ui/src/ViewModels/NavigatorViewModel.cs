/*
 * Drives a file navigator: it holds the current path and selected node, browser-style back and
 * forward history, the search box state and the commands bound to the view. Each navigation goes
 * through NavigateTo. NavigateTo pushes the page being left onto the back stack, updates the
 * single live current item, then snapshots it, and Back and Forwards move entries between the two
 * stacks. A change of selection also goes through NavigateTo, so it becomes a history step of its
 * own. Search builds a results node for the chosen scope and pushes a path to it. SimpleClient
 * must be set before searching or reading SecurityPolicy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ObleTor.Clients.Windows.Util.Api;
using System.ComponentModel;
using ObleTor.Clients.Windows.Util.Extensions;
using System.IO;
using NLog;
using ObleTor.Clients.Windows.Ui.Commands;
using ObleTor.Clients.Windows.Ui.Services;
using System.Windows.Input;
using ObleTor.Clients.Windows.Util.Assertions;

namespace ObleTor.Clients.Windows.Ui.ViewModels
{
	public class NavigatorViewModel : INotifyPropertyChanged
	{
		static Logger logger = LogManager.GetCurrentClassLogger();
		/// <summary>
		/// Every command is created with this instance as its target, so the commands read the path
		/// and selection from here. Checkbox selection starts off.
		/// </summary>
		public NavigatorViewModel()
		{
			SearchContext = new SearchViewModel();
			ContextMenuContext = new ContextMenuViewModel(this);
			CutCopySelectionCommand = new CutCopySelectionCommand(this);
			DeleteSelectionCommand = new DeleteSelectionCommand(this);
			NewFolderSelectionCommand = new NewFolderSelectionCommand(this);
			OpenExternallySelectionCommand = new OpenExternallyCommand(this);
			OpenServerInBrowser = new ActionCommand(OpenServerInBrowserExecute);
			PasteSelectionCommand = new PasteSelectionCommand(this);
			PreviewSelectionCommand = new PreviewSelectionCommand(this);
			RenameSelectionCommand = new RenameSelectionCommand(this);
			EmailSelectionCommand = new EmailCommand(this);
			RemoveFromLibraryCommand = new RemoveFromLibraryCommand(this);
			CreateLinkCommand = new CreateLinkCommand(this);
			ToggleSelectedNodeCommand = new ToggleNodeSelectionCommand(this);
			EnableCheckboxSelection = false;
		   
		}

		/// <summary>
		/// Uses UpdateCurrent directly, not NavigateTo, so the starting page is not put on the back
		/// stack and the path's bottom node becomes the selection.
		/// </summary>
		public NavigatorViewModel(NodePath initialPath)
			: this()
		{
			UpdateCurrent(initialPath, initialPath.Bottom);
		}
		public event PropertyChangedEventHandler PropertyChanged;
		public bool EnableCheckboxSelection { get; set; }
		public ContextMenuViewModel ContextMenuContext { get; private set; }
		/// <summary>
		/// Reads straight through to SimpleClient, so that property must be set first.
		/// </summary>
		public ISecurityPolicy SecurityPolicy
		{
			get
			{
				return SimpleClient.SecurityPolicy;
			}

		}
		public ICommand CutCopySelectionCommand { get; private set; }
		public ICommand DeleteSelectionCommand { get; private set; }
		public ICommand NewFolderSelectionCommand { get; private set; }
		public ICommand OpenExternallySelectionCommand { get; private set; }
		public ICommand OpenServerInBrowser { get; private set; }
		public ICommand ToggleSelectedNodeCommand { get; private set; }

		/// <summary>
		/// Opens the server address with the shell's default handler. Any failure, including an
		/// unset client, is logged and swallowed.
		/// </summary>
		private void OpenServerInBrowserExecute(object parameter)
		{
			try
			{
				System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(simpleClient.Server.Address.AbsoluteUri) { UseShellExecute = true });
			}
			catch (Exception e)
			{
				logger.ErrorException("Failed to open the server's URI in an external process.", e);
			}
		}
		public ICommand PasteSelectionCommand { get; private set; }
		public ICommand PreviewSelectionCommand { get; private set; }
		public ICommand RenameSelectionCommand { get; private set; }
		public ICommand EmailSelectionCommand { get; private set; }
		public ICommand RemoveFromLibraryCommand { get; private set; }
		public ICommand CreateLinkCommand { get; private set; }
		public DocumentLauncher DocumentLauncher { get; set; }
		/// <summary>
		/// Pages that Back returns to, with the page left most recently on top.
		/// </summary>
		private Stack<HistoryItem> backPaths = new Stack<HistoryItem>();
		/// <summary>
		/// The one live history item, changed by UpdateCurrent. Stack entries are built from it
		/// with new HistoryItem(current) rather than pushing this object.
		/// </summary>
		private readonly HistoryItem current = new HistoryItem(new NodePath(true),null);
		private Stack<HistoryItem> forwardPaths = new Stack<HistoryItem>();
		/// <summary>
		/// Snapshot taken after each NavigateTo and Back. When set, PushCurrent pushes it instead
		/// of `current`.
		/// </summary>
		private HistoryItem mostRecentlySelectedItem;
		/// <summary>
		/// Checkbox multi-selection. SelectedNodes returns it only while EnableCheckboxSelection is
		/// on. It is filled by ToggleNodeSelection and is kept apart from current.SelectedNode.
		/// </summary>
		public List<INode> selectedNodesInternal = new List<INode>();

		/// <summary>
		/// Resets the current item, both stacks, the pending snapshot and the checkbox selection.
		/// With the snapshot gone, the next push records a new item built from current.
		/// </summary>
		public void Clear()
		{
			current.Clear();
			forwardPaths.Clear();
			backPaths.Clear();
			mostRecentlySelectedItem = null;
			selectedNodesInternal.Clear();
			PropertyChanged.Raise(this, x => x.SelectedNode);
			PropertyChanged.Raise(this, x => x.SelectedNodes);
			PropertyChanged.Raise(this, x => x.HasBackPaths);
			PropertyChanged.Raise(this, x => x.HasForwardPaths);
		}
		public NodePath NodePath
		{
			get
			{
				return current.NodePath;
			}
		}
		/// <summary>
		/// A null path is replaced with new NodePath(true) so NavigateTo always gets a path. As
		/// with any new navigation, the forward history is cleared.
		/// </summary>
		public void PushAndSelect(NodePath path, INode newSelectedNode)
		{
			if (path == null)
				path = new NodePath(true);
			NavigateTo(path, newSelectedNode,true);
			logger.Debug("Push {0}", this);
		}
		/// <summary>
		/// The new page starts with no selected node, because UpdateCurrent receives null.
		/// </summary>
		public void Push(NodePath path)
		{
			PushAndSelect(path, null);
		}

		/// <summary>
		/// Falls back to a new item built from current only when there is no snapshot, as after
		/// construction or Clear. Forwards passes false so the remaining forward entries survive.
		/// </summary>
		private void PushCurrent(bool clearForwards = true)
		{
			if (mostRecentlySelectedItem != null)
				backPaths.Push(mostRecentlySelectedItem);
			else
				backPaths.Push(new HistoryItem(current));

			if (clearForwards)
				forwardPaths.Clear();

			PropertyChanged.Raise(this, x => x.HasBackPaths);
			PropertyChanged.Raise(this, x => x.HasForwardPaths);
		}

		/// <summary>
		/// The new path is applied through Update on current's NodePath instead of replacing that
		/// object. The PropertyChanged subscription moves from the old selected node to the new
		/// one, so only the shown selection is watched for deletion.
		/// </summary>
		private void UpdateCurrent(NodePath newPath, INode newSelectedNode, INode searchRoot = null)
		{
			current.NodePath.Update(newPath);
			// Compared with Equals, so a distinct node object that is equal to the current one
			// keeps the existing subscription and raises no notifications.
			if (!Equals(current.SelectedNode, newSelectedNode))
			{
				if (current.SelectedNode != null)
				{
					current.SelectedNode.PropertyChanged -= OnSelectedNodePropertyChanged;
				}

				current.SelectedNode = newSelectedNode;

				if (current.SelectedNode != null)
				{
					current.SelectedNode.PropertyChanged += OnSelectedNodePropertyChanged;
				}

				PropertyChanged.Raise(this, x => x.SelectedNode);
				PropertyChanged.Raise(this, x => x.SelectedNodes);
				PropertyChanged.Raise(this, x => x.PreviewButtonEnabled);
			}

			// A search-result path restores its text, type and root into the search box; any other path
			// resets it to an empty Local search with no root.
			var searchNode = current.NodePath.Top;
			if (searchNode != null && searchNode.IsSearchNode)
			{
				SearchContext.SearchText = searchNode.Title;
				SearchContext.SearchType = searchNode.SearchType;
				// A results page shown again from history brings back the root it was searched in.
				if (searchRoot != null)
					SearchContext.NodeSearchRoot = searchRoot;
				// Stores whichever root is now in the search box, whether it was just restored or
				// left there from before, so later snapshots carry it.
				current.SearchRoot = SearchContext.NodeSearchRoot;
			}
			else
			{
				SearchContext.SearchText = "";
				SearchContext.SearchType = SearchType.Local;
				SearchContext.NodeSearchRoot = null;
			}


		}

		/// <summary>
		/// PushCurrent must run before UpdateCurrent. Current is changed in place, so pushing
		/// afterwards would record the new page instead of the one being left.
		/// </summary>
		private void NavigateTo(NodePath newPath, INode newSelectedNode, bool clearForwards = true, INode searchRoot = null)
		{
			PushCurrent(clearForwards);
			UpdateCurrent(newPath, newSelectedNode, searchRoot);
			mostRecentlySelectedItem = new HistoryItem(current);
		}

		void OnSelectedNodePropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			//Delete just removes it from the selection.
			if (SelectedNode != null && SelectedNode.IsDeleted)
			{
				// Goes through the SelectedNode setter, so dropping a deleted node is itself a
				// history step: the old selection is pushed onto Back and the forward stack is
				// cleared.
				SelectedNode = null;
			}
		}

		public void Back()
		{
			if (!HasBackPaths)
			{
				logger.Warn("Ignoring back as there are no back paths");
				return;
			}

			// The page being left goes onto the forward stack before current is overwritten by the
			// entry popped from Back.
			forwardPaths.Push(new HistoryItem(current));
			var next = backPaths.Pop();

			// Passing the stored search root lets a results page bring back the scope it was
			// searched in.
			UpdateCurrent(next.NodePath, next.SelectedNode, next.SearchRoot);
			// The page shown now is what the next Push records.
			mostRecentlySelectedItem = new HistoryItem(current);

			PropertyChanged.Raise(this, x => x.HasBackPaths);
			PropertyChanged.Raise(this, x => x.HasForwardPaths);
			logger.Debug("Back {0}", this);
		}

		public void Forwards()
		{
			if (!HasForwardPaths)
			{
				logger.Warn("Ignoring foward as there are no forward paths");
				return;
			}

			var next = forwardPaths.Pop();

			// Example: visit A, B, C, then call Back twice, which leaves current A and forward [B
			// on top, C]. Forwards pops B, and NavigateTo pushes A onto Back. Because
			// clearForwards is false, C is still there for the next Forwards.
			NavigateTo(next.NodePath, next.SelectedNode, false, next.SearchRoot);

			logger.Debug("Forwards {0}", this);
		}

		public bool HasBackPaths
		{
			get
			{
				return backPaths.Any();
			}
		}
		public bool HasForwardPaths
		{
			get
			{
				return forwardPaths.Any();
			}
		}
		public INode SelectedNode
		{
			get
			{
				return current.SelectedNode;
			}
			set
			{
				// Compared by reference. A distinct object that is Equals to the selection still
				// passes this check and is pushed as a history step, although UpdateCurrent then
				// raises no selection notifications.
				if (value == current.SelectedNode)
					return;
                
				// When the path's top is a NodeFacade, any node may be selected. Otherwise the
				// selection must be null, the path's bottom, or a direct child of the bottom.
				Assert.IsTrue(current.NodePath.Top is NodeFacade || (value == null || current.NodePath.Bottom == value || (value.Parent != null && value.Parent.Equals(current.NodePath.Bottom))),
					"Selected node {0} must either be the bottom of the path {1} or be one of the children of the bottom", value, current.NodePath);

				// The previous selection goes onto Back and the forward stack is cleared, so every
				// selection change can be undone with Back.
				NavigateTo(current.NodePath, value,true);
				logger.Debug("SelectedNode set {0}", this);
				PropertyChanged.Raise(this, x => x.PreviewButtonEnabled);
			}
		}

		/// <summary>
		/// In checkbox mode this returns the live internal list and ignores SelectedNode. Otherwise
		/// it returns a new array with zero or one element built from the single selection.
		/// </summary>
		public IEnumerable<INode> SelectedNodes
		{
			get
			{
				if (EnableCheckboxSelection)
					return selectedNodesInternal;
				if (SelectedNode == null)
					return new INode[0];
				return new INode[] { SelectedNode };
			}

		}

		public SearchViewModel SearchContext { get; private set; }
		public void Search()
		{
			// Trimming happens before the empty check, so text made only of whitespace starts no
			// search.
			var actualSearch = SearchContext.SearchText.Trim();
			if (string.IsNullOrEmpty(actualSearch))
			{
				logger.Debug("Search text is null, not searching");
				return;
			}

			INode results = null;

			// From an ordinary page, the search is forced to Local and the root is set to the last
			// library or folder in the path. Searching again from a results page keeps the type
			// and root shown in the search box.
			if(!(NodePath.Top != null && NodePath.Top.IsSearchNode))
			{
				SearchContext.NodeSearchRoot = NodePath.LastOrDefault(x => x.IsLibrary || x.IsFolder);

				SearchContext.SearchType = SearchType.Local;
			}
				
			switch (SearchContext.SearchType)
			{
				case SearchType.Local:
					results = SimpleClient.DataStore.RootNode.SearchLocal(actualSearch);
					break;
				case SearchType.Server:
					results = SimpleClient.DataStore.RootNode.SearchServer(actualSearch);
					break;
				case SearchType.Node:
					// Uses the root held in the search box, which was either set above or restored
					// from history by UpdateCurrent.
					results = SearchContext.NodeSearchRoot.Search(actualSearch);
					break;
				default:
					logger.Error("Default case reached resolving the SearchContext.");
					return;

			}

			// A null result leaves the current page and history untouched.
			if (results == null)
			{
				logger.Warn("Seach of type {0} for '{1}' with context {2} returned null", SearchContext.SearchType, actualSearch, SearchContext.NodeSearchRoot);
				return;
			}
				

			// The results node becomes a path of its own and is pushed, so Back returns to the
			// page where the search started.
			var searchPath = new NodePath(results, true);

			Push(searchPath);
		}

		ISimpleClient simpleClient;
		public ISimpleClient SimpleClient
		{
			get
			{
				return simpleClient;
			}
			// Notifications are sent only when a handler is attached. ClientStatus is notified too
			// because it returns the same client object.
			set
			{
				simpleClient = value;
				if (PropertyChanged != null)
				{
					PropertyChanged.Raise(this, x => x.SimpleClient);
					PropertyChanged.Raise(this, x => x.ClientStatus);
				}
			}
		}
		public IClientStatus ClientStatus
		{
			get
			{
				return simpleClient;
			}
		}
		/// <summary>
		/// Multi-line dump used in the debug log after each navigation. Stack enumeration starts at
		/// the top, so the most recent entries are listed first.
		/// </summary>
		public override string ToString()
		{
			using (var writer = new StringWriter())
			{
				writer.WriteLine("Current {0}", current);
				writer.WriteLine("Back:");
				writer.WriteLine("{");
				foreach (var item in backPaths)
				{
					writer.Write('\t');
					writer.WriteLine(item);
				}
				writer.WriteLine("}");
				writer.WriteLine("Forward:");
				writer.WriteLine("{");
				foreach (var item in forwardPaths)
				{
					writer.Write('\t');
					writer.WriteLine(item);
				}
				writer.WriteLine("}");
				return writer.ToString();
			}
		}

		
		/// <summary>
		/// Adds the node if it is absent and removes it if present, matching by Contains. A null
		/// node changes nothing, but SelectedNodes is still raised.
		/// </summary>
		public void ToggleNodeSelection(INode node)
		{
			if (node != null)
			{
				if (selectedNodesInternal.Contains(node))
					selectedNodesInternal.Remove(node);
				else
					selectedNodesInternal.Add(node);
			}
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs("SelectedNodes"));
			}
		}




		bool isLoadingPreview = false;
		public bool IsLoadingPreview
		{
			get
			{
				return isLoadingPreview;
			}
			// Every set raises PreviewButtonEnabled, even when the value is unchanged. No
			// notification is raised for IsLoadingPreview itself.
			set
			{
				isLoadingPreview = value;
				PropertyChanged.Raise(this, x => x.PreviewButtonEnabled);
			}
		}
		/// <summary>
		/// True only when the single SelectedNode is a file and no preview is loading. Checkbox
		/// selections are never considered.
		/// </summary>
		public bool PreviewButtonEnabled
		{
			get
			{
				return SelectedNode != null && SelectedNode.IsFile && !IsLoadingPreview;
			}
		}
	}
}
