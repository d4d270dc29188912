/*
 * Shows a NavigatorViewModel as an AdvTree and keeps the tree's selection and the model's NodePath
 * and SelectedNode in step. Model-to-tree: SelectSelectedNode walks the path from the top,
 * creating and expanding each tree container until it reaches the target, then selects it.
 * Tree-to-model: Tree_SelectionChanged rebuilds the model's NodePath with as few pops and pushes
 * as possible, then sets SelectedNode. A PropertyObserver, replaced whenever the data context
 * changes, re-runs the walk on each SelectedNode change. Left double-clicks expand folders and
 * raise NodeDoubleClicked.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ObleTor.Clients.Windows.Ui.Helpers.DragDrop;
using ObleTor.Clients.Windows.Ui.ViewModels;
using ObleTor.Clients.Windows.Util.Api;
using ObleTor.Clients.Windows.Util.Helpers;
using DevComponents.WPF.Controls;
using NLog;

namespace ObleTor.Clients.Windows.Ui.Controls.Navigators {
      /// <summary>
      /// Interaction logic for TreeNavigator.xaml
      /// </summary>
      public partial class TreeNavigator : UserControl, INavigator {
            private static readonly Logger logger = LogManager.GetCurrentClassLogger();

            public event EventHandler<NodeEventArgs> NodeDoubleClicked;
            private AdvTreeDragDropManager dragDropManager;
            private PropertyObserver<NavigatorViewModel> navigatorViewModelObserver;

            public TreeNavigator() {
                  InitializeComponent();
                  dragDropManager = new AdvTreeDragDropManager(tree);
            }

            public NavigatorViewModel ViewModel {
                  get {
                        return DataContext as NavigatorViewModel;
                  }
                  set {
                        DataContext = value;
                  }
            }

            /// <summary>
            /// Hides the base property, so it applies only through a TreeNavigator reference.
            /// Observer registration is handled in OnDataContextChanged, not here.
            /// </summary>
            public new object DataContext {
                  get {
                        return base.DataContext;
                  }
                  set {
                        var viewModel = value as NavigatorViewModel;

                        if (dragDropManager != null)
                              dragDropManager.ViewModel = viewModel;

                        base.DataContext = viewModel;

                        // Expands the tree to the new model's selection as soon as the model is
                        // attached.
                        SelectSelectedNode();
                  }
            }

            /// <summary>
            /// Replaces the SelectedNode observer so that only the current view model drives the
            /// tree.
            /// </summary>
            private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e) {
                  if (navigatorViewModelObserver != null) {
                        navigatorViewModelObserver.UnregisterHandler(viewModel => viewModel.SelectedNode);
                        navigatorViewModelObserver = null;
                  }
                  if (ViewModel != null) {
                        navigatorViewModelObserver = new PropertyObserver<NavigatorViewModel>(ViewModel)
                         .RegisterHandler(viewModel => viewModel.SelectedNode, OnSelectedNodeChanged);
                  }
            }

            private void OnSelectedNodeChanged(NavigatorViewModel viewModel) {
                  SelectSelectedNode();
            }

            private void Tree_SelectionChanged(object sender, RoutedEventArgs e) {
                  var item = tree.SelectedItem as INode;

                  logger.Debug("SelectedItem is {0}", item);

                  if (item != null) {
                        // The new path runs from the selected item up to the model path's current
                        // Top.
                        var nodePath = new NodePath(item, ViewModel.NodePath.Top, true);

                        // Strip off last file portion of node path since the file is 
                        // selected and not added to the nodePath for display
                        if (nodePath.Bottom != null && nodePath.Bottom.IsFile)
                              nodePath.Pop();

                        // For example, with model [A,B,C] and new path [A,D], trimming leaves
                        // [A,B]. At index 1, B differs from D, so B is popped and D pushed, giving
                        // [A,D].
                        while (ViewModel.NodePath.Count > nodePath.Count)
                              ViewModel.NodePath.Pop();

                        // Matching leading entries are kept and missing ones are appended. From the
                        // first entry that differs, the rest of the path is replaced with the new
                        // entries.
                        for (int i = 0; i < nodePath.Count; i++) {
                              var node = nodePath[i];

                              if (ViewModel.NodePath.Count <= i) {
                                    ViewModel.NodePath.Push(node);
                              } else {
                                    if (!ViewModel.NodePath[i].Equals(node)) {
                                          while (ViewModel.NodePath.Count > i)
                                                ViewModel.NodePath.Pop();
                                          ViewModel.NodePath.Push(node);
                                    }
                              }
                        }
                  }
                  // A selection that is not an INode leaves the path alone and clears the model's
                  // SelectedNode.
                  ViewModel.SelectedNode = item;
            }

            private void TreeNode_MouseDoubleClick(object sender, MouseButtonEventArgs e) {
                  if (e.ChangedButton == MouseButton.Left) {
                        // The handler expects to be attached to AdvTreeNode items; any other
                        // sender makes this cast throw.
                        var treeNode = (AdvTreeNode)sender;
                        var node = treeNode.Item as INode;

                        if (node != null) {
                              logger.Debug("Double click on {0}", node);

                              if (!node.IsFile)
                                    treeNode.IsExpanded = true;

                              var nodePath = new NodePath(node,
                                                            ViewModel.NodePath.Top,
                                                            true);

                              if (NodeDoubleClicked != null)
                                    NodeDoubleClicked(this,
                                                        new NodeEventArgs(nodePath));
                        }

                        // Marks the event handled, so enclosing tree nodes that receive the same
                        // bubbling double-click do not handle it again.
                        e.Handled = true;
                  }
            }

            /// <summary>
            /// Does nothing without a view model or a non-empty path. The target is the selected
            /// node's path when there is a selection, otherwise the model's current path.
            /// </summary>
            public void SelectSelectedNode() {
                  if (ViewModel == null || ViewModel.NodePath == null || ViewModel.NodePath.Count == 0)
                        return;

                  var nodePath = ViewModel.SelectedNode != null ?
                      new NodePath(ViewModel.SelectedNode,
                                    ViewModel.NodePath.Top, true) :
                                    ViewModel.NodePath;

                  var stopwatch = new Stopwatch();
                  stopwatch.Start();

                  // The first entry is not looked up. For [Root, Lib, Folder], Lib is found among
                  // the tree's own containers, then Folder inside Lib.
                  var fixedList = nodePath.Skip(1).ToList();

                  var itemContainerManager = tree.ItemContainerManager;
                  AdvTreeNode lastFoundTreeNode = null;
                  foreach (var node in fixedList) {
                        // Containers are created when needed, so nodes that are not yet generated
                        // can still be reached.
                        var containerFromItem = itemContainerManager.ContainerFromItem(node, createItemContainerIfNecessary: true);
                        lastFoundTreeNode = containerFromItem as AdvTreeNode;

                        if (lastFoundTreeNode == null) {
                              // The walk stops here; any nodes already expanded stay expanded, and
                              // nothing is selected.
                              logger.Error("NodePath node {0} not found in tree, aborting SelectSelectedNode", node);
                              return;
                        }

                        logger.Debug("Found {0} in tree", node);
                        logger.Debug("Expanding {0} for {1}", lastFoundTreeNode, node);

                        lastFoundTreeNode.IsExpanded = true;

                        // Each further lookup is limited to the children of the node just found.
                        itemContainerManager = lastFoundTreeNode.ItemContainerManager;
                  }

                  // A path with a single entry leaves nothing to look up, so nothing is selected.
                  if (lastFoundTreeNode != null) {
                        logger.Debug("Selecting {0}", lastFoundTreeNode);

                        lastFoundTreeNode.BringIntoView();
                        lastFoundTreeNode.IsSelected = true;
                        lastFoundTreeNode.Focus();
                  }

                  stopwatch.Stop();

                  logger.Debug("Tree expand to selection: {0}ms", stopwatch.ElapsedMilliseconds);
            }

            private void TreeNode_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e) {
                  // Selects the node under the pointer during the preview phase, before the
                  // right-click is handled further, so that it becomes the tree's selection.
                  var node = (sender as AdvTreeNode).Item as INode;

                  logger.Debug("Handling context click on {0} {1}", sender, node);
                  tree.SelectedItem = node;
            }

            private void Checkbox_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
                  var checkBox = sender as CheckBox;

                  if (checkBox != null) {
                        // Negating a nullable bool leaves null as null, so an indeterminate box
                        // keeps its state. Marking the event handled stops the box's own click
                        // from toggling it a second time.
                        checkBox.IsChecked = !checkBox.IsChecked;
                        checkBox.Command.Execute(checkBox.CommandParameter);
                        e.Handled = true;
                  }
            }
      }
}
