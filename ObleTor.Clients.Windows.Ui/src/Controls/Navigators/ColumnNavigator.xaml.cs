/*
 * A column-style WPF navigator where each column is a ListBox showing the children of one node in
 * the view model's NodePath, and clicks or arrow keys trim or extend that path and set the
 * selected node. The NavigatorViewModel is the DataContext. A PropertyObserver carries
 * SelectedNode changes from the view model into the list boxes. ListBoxSelectionManager re-selects
 * items in each loaded column whenever its items, its ItemsSource or the shared path change.
 * Column widths are saved and restored per parent node through SimpleClient, each column may get a
 * drag-drop manager, and a left double-click raises NodeDoubleClicked.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using ObleTor.Clients.Windows.Ui.Controls.Adorners;
using ObleTor.Clients.Windows.Ui.Extensions;
using ObleTor.Clients.Windows.Ui.Helpers.DragDrop;
using ObleTor.Clients.Windows.Ui.ViewModels;
using ObleTor.Clients.Windows.Util.Api;
using ObleTor.Clients.Windows.Util.Assertions;
using ObleTor.Clients.Windows.Util.Helpers;
using NLog;

namespace ObleTor.Clients.Windows.Ui.Controls.Navigators {
    public partial class ColumnNavigator : UserControl, INavigator {
        /// <summary>
        /// Raised only on a left double-click while the view model has a selected node, with a new
        /// NodePath built from that node and the current path's top.
        /// </summary>
        public event EventHandler<NodeEventArgs> NodeDoubleClicked;
        /// <summary>
        /// Read when a list box loads and when DataContext is set, so changing it later neither
        /// adds nor removes managers for columns already loaded; defaults to true.
        /// </summary>
        public static readonly DependencyProperty DragDropEnabledProperty = DependencyProperty.Register("DragDropEnabled", typeof(Boolean), typeof(ColumnNavigator), new PropertyMetadata(true));
        public Boolean DragDropEnabled {
            get { return (Boolean)GetValue(DragDropEnabledProperty); }
            set { SetValue(DragDropEnabledProperty, value); }
        }
        /// <summary>
        /// When true, each list box is rebound on load to its default collection view filtered by
        /// BrowseLibraryFilter; defaults to false.
        /// </summary>
        public static readonly DependencyProperty FilterBrowseNodeProperty = DependencyProperty.Register("FilterBrowseNode", typeof(Boolean), typeof(ColumnNavigator), new PropertyMetadata(false));
        public Boolean FilterBrowseNode {
            get { return (Boolean)GetValue(FilterBrowseNodeProperty); }
            set { SetValue(FilterBrowseNodeProperty, value); }
        }

        /// <summary>
        /// Holds one drag-drop manager per loaded column. Entries are added in ListBox_Loaded and
        /// removed in ListBox_Unloaded, and DataContext hands each of them the new view model.
        /// </summary>
        private List<ListBoxDragDropManager> dragDropManagers = new List<ListBoxDragDropManager>();
        private static Logger logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Shared by every column so each loaded ListBox gets one selection updater, released when
        /// that ListBox unloads.
        /// </summary>
        private readonly ListBoxSelectionManager listBoxManager = new ListBoxSelectionManager();

        public ColumnNavigator() {
            InitializeComponent();
            dragDropManagers = new List<ListBoxDragDropManager>();
        }

        /// <summary>
        /// Keys updaters by list box. The Unloaded handler detaches itself, disposes the list box's
        /// updater and drops its entry, so the manager holds no reference to columns that have left
        /// the tree.
        /// </summary>
        private class ListBoxSelectionManager {
            private Dictionary<ListBox, ListBoxSelectionUpdater> updaters = new Dictionary<ListBox, ListBoxSelectionUpdater>();

            public void Add(ListBox listBox, Action<ListBox> updateSelection, NodePath nodePath) {
                listBox.Unloaded += OnUnloaded;
                var updater = new ListBoxSelectionUpdater(listBox, updateSelection, nodePath);
                updaters[listBox] = updater;
            }

            private void OnUnloaded(object sender, RoutedEventArgs e) {
                var listBox = (ListBox)sender;
                listBox.Unloaded -= OnUnloaded;
                if (updaters.ContainsKey(listBox)) {
                    updaters[listBox].Dispose();
                    updaters.Remove(listBox);
                }
            }
        }

        /// <summary>
        /// Calls updateSelection for its list box when the bound node list changes, when the shared
        /// NodePath changes, or when ItemsSource is replaced. Dispose detaches all three
        /// subscriptions, so the list box and the path stop referencing the updater.
        /// </summary>
        private class ListBoxSelectionUpdater : IDisposable {
            private ListBox listBox;
            private INotifyCollectionChanged nodeList;
            private NodePath nodePath;
            private Action<ListBox> updateSelection;

            public ListBoxSelectionUpdater(ListBox listBox, Action<ListBox> updateSelection, NodePath nodePath) {
                this.listBox = listBox;
                this.updateSelection = updateSelection;
                this.nodePath = nodePath;
                // An ItemsSource that is not observable leaves only the path and ItemsSource
                // replacement as triggers.
                nodeList = listBox.ItemsSource as INotifyCollectionChanged;
                if (nodeList != null) {
                    nodeList.CollectionChanged += OnCollectionChanged;
                }
                if (nodePath != null) {
                    nodePath.CollectionChanged += OnCollectionChanged;
                }
                // ListBox has no CLR event for ItemsSource changes, hence the property descriptor;
                // Dispose must pass the same handler to RemoveValueChanged.
                GetItemSourcePropertyDescriptor().AddValueChanged(listBox, OnItemsSourceChanged);
            }

            private static DependencyPropertyDescriptor GetItemSourcePropertyDescriptor() {
                return DependencyPropertyDescriptor.FromProperty(
                    ListBox.ItemsSourceProperty,
                    typeof(ListBox)
                );
            }

            public void Dispose() {
                if (nodeList != null) {
                    nodeList.CollectionChanged -= OnCollectionChanged;
                    nodeList = null;
                }
                if (nodePath != null) {
                    nodePath.CollectionChanged -= OnCollectionChanged;
                    nodePath = null;
                }
                if (listBox != null) {
                    GetItemSourcePropertyDescriptor().RemoveValueChanged(listBox, OnItemsSourceChanged);
                    listBox = null;
                }
            }

            /// <summary>
            /// Moves the CollectionChanged subscription from the old list to the new one before
            /// refreshing selection; setting the same list again does nothing.
            /// </summary>
            private void OnItemsSourceChanged(object sender, EventArgs e) {
                logger.Debug("OnItemsSourceChanged");
                var newNodeList = (INodeList)listBox.ItemsSource;
                if (newNodeList != nodeList) {
                    if (nodeList != null) {
                        nodeList.CollectionChanged -= OnCollectionChanged;
                    }
                    if (newNodeList != null) {
                        newNodeList.CollectionChanged += OnCollectionChanged;
                    }
                    nodeList = newNodeList;
                    updateSelection(listBox);
                }
            }

            /// <summary>
            /// One handler serves both the node list and the path, since either change can alter
            /// which item this column should show as selected.
            /// </summary>
            internal void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e) {
                updateSelection(listBox);
            }
        }

        /// <summary>
        /// Typed view over DataContext; returns null when the context is not a NavigatorViewModel.
        /// </summary>
        public ObleTor.Clients.Windows.Ui.ViewModels.NavigatorViewModel ViewModel {
            get { return this.DataContext as ObleTor.Clients.Windows.Ui.ViewModels.NavigatorViewModel; }
            set { this.DataContext = value; }
        }


        /// <summary>
        /// Hides the base property, so only sets made through a ColumnNavigator reference reach
        /// this setter. Existing drag-drop managers get the view model before the base DataContext
        /// changes, and a value that is not a NavigatorViewModel is stored as null.
        /// </summary>
        public new object DataContext {
            get { return base.DataContext; }
            set {
                var viewModel = value as NavigatorViewModel;
                if (dragDropManagers != null && this.DragDropEnabled) {
                    foreach (var dragDropManager in dragDropManagers) {
                        dragDropManager.ViewModel = viewModel;
                    }
                }
                base.DataContext = viewModel;
            }
        }


        /// <summary>
        /// Scrolls to the last column when a new context arrives, then swaps the SelectedNode
        /// observer so only the current view model drives selection.
        /// </summary>
        private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e) {
            if (e.NewValue != null) {
                ScrollToEnd();
            }

            if (navigatorViewModelObserver != null) {
                navigatorViewModelObserver.UnregisterHandler(viewModel => viewModel.SelectedNode);
                this.navigatorViewModelObserver = null;
            }

            if (ViewModel != null) {
                navigatorViewModelObserver = new PropertyObserver<NavigatorViewModel>(ViewModel)
                    .RegisterHandler(viewModel => viewModel.SelectedNode, OnSelectedNodeChanged);
            }
        }

        /// <summary>
        /// Passes false so a change raised by the view model is not written back to it.
        /// </summary>
        private void OnSelectedNodeChanged(NavigatorViewModel viewModel) {
            logger.Debug("OnSelectedNodeChanged SelectedNode is {0}", viewModel.SelectedNode);
            this.UpdateSelected(viewModel.SelectedNode, false);
        }


        /// <summary>
        /// ListGrid_Loaded adds resize adorners to this layer, so it needs this value before any
        /// column grid loads.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e) {
            adornerLayer = AdornerLayer.GetAdornerLayer(this.outerGrid);
        }

        /// <summary>
        /// Finds the node this column shows from the enclosing ContentPresenter, locates it in
        /// NodePath and selects the next path element, or SelectedNode for the last column.
        /// Example: with path [Root, A, B], A's column selects B and B's column selects
        /// SelectedNode. Nothing happens unless that node is among the items and not already
        /// selected, so repeated notifications do not refocus.
        /// </summary>
        private void UpdateListboxSelection(ListBox listBox) {
            var presenter = listBox.GetVisualParent<ContentPresenter>();
            if (presenter == null) {
                return;
            }
            var node = presenter.DataContext as INode;
            if (node == null) {
                return;
            }
            var index = ViewModel.NodePath.IndexOf(node);
            var selectedNode = index < ViewModel.NodePath.Count - 1 ? ViewModel.NodePath[index + 1] : ViewModel.SelectedNode;
            if (listBox.Items.Contains(selectedNode) && listBox.SelectedItem != selectedNode) {
                listBox.SelectedItem = selectedNode;
                var listBoxItem = (ListBoxItem)listBox.ItemContainerGenerator.ContainerFromItem(selectedNode);
                if (listBoxItem != null) {
                    listBoxItem.Focus();
                }
                listBox.ScrollIntoView(selectedNode);
            }
        }

        private AdornerLayer adornerLayer;
        private PropertyObserver<NavigatorViewModel> navigatorViewModelObserver;

        /// <summary>
        /// Attaches a resize line to the column grid and applies the width saved for its node; a
        /// saved width of zero or less keeps the layout width.
        /// </summary>
        private void ListGrid_Loaded(object sender, RoutedEventArgs e) {
            if (ViewModel == null) {
                return;
            }
            var resizer = new ResizeLineAdorner((UIElement)sender);
            adornerLayer.Add(resizer);
            resizer.ElementResized += ListGrid_OnResize;

            var node = getNodeForGridObject(sender);
            if (node != null) {
                var width = ViewModel.SimpleClient.GetPreferredWidthForParentNode(node);
                if (width > 0) {
                    ((Grid)sender).Width = width;
                }
            }
        }

        /// <summary>
        /// Saves the new width under the column's node, where ListGrid_Loaded reads it back on the
        /// next load.
        /// </summary>
        private void ListGrid_OnResize(object sender, ElementResizedEventArgs e) {
            var node = getNodeForGridObject(e.Element);
            if (node != null) {
                ViewModel.SimpleClient.SetPreferredWidthForParentNode(node, e.Width);
            }
        }

        /// <summary>
        /// The grid's DataContext comes from the nearest ContentPresenter, which holds the node
        /// whose children the column lists.
        /// </summary>
        private INode getNodeForGridObject(object grid) {
            var presenter = ((Grid)grid).GetVisualParent<ContentPresenter>();
            return presenter == null ? null : presenter.DataContext as INode;
        }

        /// <summary>
        /// Order matters: the filtered rebinding happens before the updater is created, because the
        /// updater subscribes to whatever ItemsSource holds at construction. Selection, drag-drop
        /// setup and scrolling follow.
        /// </summary>
        private void ListBox_Loaded(object sender, RoutedEventArgs e) {
            if (ViewModel == null) {
                return;
            }
            var listBox = (ListBox)sender;
            var presenter = listBox.GetVisualParent<ContentPresenter>();
            if (presenter != null && this.FilterBrowseNode) {
                var node = presenter.DataContext as INode;
                var myCollectionViewSource = new CollectionViewSource();
                myCollectionViewSource.Source = node.Children;
                // GetDefaultView returns the view shared by every binding to the same source, so
                // this filter also applies wherever else that node list's default view is used.
                var itemCollectionView = (CollectionView)CollectionViewSource.GetDefaultView(listBox.ItemsSource);
                itemCollectionView.Filter = BrowseLibraryFilter;
                Binding binding = new Binding();
                binding.Source = itemCollectionView;
                listBox.SetBinding(ListBox.ItemsSourceProperty, binding);
            }

            UpdateListboxSelection((ListBox)sender);
            listBoxManager.Add(listBox, UpdateListboxSelection, ViewModel.NodePath);
            if (this.DragDropEnabled) {
                var manager = new ListBoxDragDropManager(listBox);
                dragDropManagers.Add(manager);
                manager.ViewModel = this.ViewModel;
            }

            ScrollToEnd();
        }

        /// <summary>
        /// Hides only nodes whose title exactly matches this text; every other item passes.
        /// </summary>
        private bool BrowseLibraryFilter(object item) {
            if ((item as INode).Title.Equals("Browse Network")) {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Only the drag-drop manager is released here; the selection updater is released by its
        /// own Unloaded handler.
        /// </summary>
        private void ListBox_Unloaded(object sender, RoutedEventArgs e) {
            var listBox = (ListBox)sender;
            var manager = dragDropManagers.FirstOrDefault(n => n.Control == listBox);
            if (manager != null) {
                this.dragDropManagers.Remove(manager);
            }
        }

        /// <summary>
        /// Marking the preview handled keeps the ListBox from running its own mouse selection;
        /// SelectNode updates the path, selection and view model instead.
        /// </summary>
        private void ListBoxItem_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            logger.Debug("Handling primary click on {0}", sender);
            SelectNode((ListBoxItem)sender);
            e.Handled = true;
        }

        private void ListBoxItem_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e) {
            logger.Debug("Handling context click on {0}", sender);
            SelectNode((ListBoxItem)sender);
            e.Handled = true;
        }

        /// <summary>
        /// Updates the path first, then selects and focuses the clicked item in its own ListBox and
        /// writes the node to the view model.
        /// </summary>
        private void SelectNode(ListBoxItem listBoxItem) {
            var node = listBoxItem.DataContext as INode;
            if (node == null) {
                logger.Warn("DataContext of listBoxItem {0} was not a node", listBoxItem);
                return;
            }
            UpdateNodePath(node);

            var listBox = listBoxItem.GetVisualParent<ListBox>();
            this.UpdateSelected(listBox, listBoxItem, node, updateViewModel: true);
        }

        /// <summary>
        /// Only the left button counts. The event is marked handled even when nothing is selected.
        /// </summary>
        private void ListBoxItem_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e) {
            if (e.ChangedButton != MouseButton.Left) {
                return;
            }
            if (ViewModel.SelectedNode != null) {
                logger.Debug("Double click on {0}", ViewModel.SelectedNode);
                var nodePath = new NodePath(ViewModel.SelectedNode, ViewModel.NodePath.Top, true);
                if (NodeDoubleClicked != null) {
                    NodeDoubleClicked(this, new NodeEventArgs(nodePath));
                }
            }
            e.Handled = true;
        }

        /// <summary>
        /// On KeyUp the ListBox has already moved its selection for Up and Down, so the new
        /// SelectedItem is read back. Right selects the first child in whichever column lists it,
        /// and Left selects the parent only if some column lists that parent.
        /// </summary>
        private void ListBoxItem_KeyUp(object sender, KeyEventArgs e) {
            var listBoxItem = (ListBoxItem)sender;
            var container = listBoxItem.GetVisualParent<ListBox>();
            var sendingNode = (INode)listBoxItem.DataContext;
            if (e.Key == Key.Up || e.Key == Key.Down) {
                var selectedNode = (INode)container.SelectedItem;
                if (selectedNode != null) {
                    UpdateNodePath(selectedNode);
                    ViewModel.SelectedNode = selectedNode;
                }
                e.Handled = true;
            } else if (e.Key == Key.Right) {
                if (sendingNode.Children != null && sendingNode.Children.Count > 0) {
                    var childNode = sendingNode.Children[0] as INode;
                    UpdateNodePath(childNode);
                    var containingListBox = listContainer.GetFirstDescendent<ListBox>(n => n.Items.Contains(childNode));
                    // If no column lists the child yet, UpdateSelected gets a null list box and
                    // changes nothing, not even the view model.
                    UpdateSelected(containingListBox, childNode, updateViewModel: true);
                }
                e.Handled = true;
            } else if (e.Key == Key.Left) {
                var containingListBox = listContainer.GetFirstDescendent<ListBox>(n => n.Items.Contains(sendingNode.Parent));
                if (containingListBox != null) {
                    var parent = sendingNode.Parent;
                    UpdateNodePath(parent);
                    UpdateSelected(parent, updateViewModel: true);
                }
                e.Handled = true;
            }
        }

        /// <summary>
        /// Trims the path until its bottom is the selected node's parent, then appends the node
        /// unless it is a file. Example: in path [Root, A, B], selecting C, a child of A, pops B,
        /// stops at A and pushes C, giving [Root, A, C]. Selecting the current bottom pops and
        /// re-pushes that same node.
        /// </summary>
        private void UpdateNodePath(INode selectedNode) {
            if (selectedNode == null) {
                return;
            }
            var nodePath = this.ViewModel.NodePath;
            if (nodePath.Bottom == selectedNode) {
                nodePath.Pop();
                nodePath.Push(selectedNode);
                return;
            }
            // Both checks must hold: the bottom is the node's Parent and its Children contain the
            // node.
            while (nodePath.Bottom != null && (selectedNode.Parent != nodePath.Bottom || !nodePath.Bottom.Children.Contains(selectedNode))) {
                logger.Debug("Popping node path {0} as bottom does not contain {1}", nodePath, selectedNode);
                nodePath.Pop();
            }
            logger.Debug("NodePath is now {0}", nodePath);
            // If popping empties the path, the node lies under no displayed column, and these
            // assertions report it.
            Assert.IsNotNull(nodePath.Bottom, "Selected node {0} was not found in any of the children of the displayed node path", selectedNode);
            Assert.IsTrue(selectedNode.Parent == nodePath.Bottom, "The selected node {0} must be a child of the bottom of the path now", selectedNode);

            if (!selectedNode.IsFile) {
                logger.Debug("Expanding node path to show {0}", selectedNode);
                nodePath.Push(selectedNode);
            }
        }

        /// <summary>
        /// Finds the column by searching listContainer for the first ListBox whose items contain
        /// the node; none found leaves selection and view model unchanged.
        /// </summary>
        private void UpdateSelected(INode selectedNode, Boolean updateViewModel) {
            var listBox = listContainer.GetFirstDescendent<ListBox>(n => n.Items.Contains(selectedNode));
            this.UpdateSelected(listBox, selectedNode, updateViewModel);
        }

        private void UpdateSelected(ListBox listBox, INode selectedNode, Boolean updateViewModel) {
            ListBoxItem listBoxItem = null;
            if (listBox != null) {
                // ContainerFromItem returns null when no container has been generated for the
                // item, as with virtualized rows; selection is then still set but nothing gets
                // focus.
                listBoxItem = (ListBoxItem)listBox.ItemContainerGenerator.ContainerFromItem(selectedNode);
            }
            UpdateSelected(listBox, listBoxItem, selectedNode, updateViewModel);
        }

        /// <summary>
        /// The view model is written only when a ListBox was found and updateViewModel is true.
        /// </summary>
        private void UpdateSelected(ListBox listBox, ListBoxItem listBoxItem, INode selectedNode, Boolean updateViewModel) {
            logger.Debug("UpdateSelected {0} {1} for {2}", listBox, listBoxItem, selectedNode);

            if (listBox != null) {
                logger.Debug("Setting SelectedItem in {0} for {1}", listBox, selectedNode);
                listBox.SelectedItem = selectedNode;
                if (listBoxItem != null) {
                    logger.Debug("Focused {0} for {1}", listBoxItem, selectedNode);
                    listBoxItem.Focus();
                } else {
                    logger.Debug("No item to focus for {0}", selectedNode);
                }
                if (updateViewModel) {
                    ViewModel.SelectedNode = selectedNode;
                }
            } else {
                logger.Debug("No list box to update for {0}", selectedNode);
            }
        }

		/// <summary>
		/// Scrolls the column strip to its right end, where the deepest column sits; does nothing
		/// while scrollViewer is null.
		/// </summary>
		public void ScrollToEnd()
		{
            if (this.scrollViewer == null) {
                return;
            }

            this.scrollViewer.AnimateScrollToRightEnd();
        }
    }
}
