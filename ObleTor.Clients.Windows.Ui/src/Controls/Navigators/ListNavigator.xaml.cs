/*
 * Shows a NavigatorViewModel's current level as a list and keeps the list's selection in step with
 * the model's SelectedNode in both directions. A PropertyObserver pushes model changes into the
 * list. SelectionChanged pushes only non-null user choices back to the model. Double-clicking a
 * folder pushes it onto the model's NodePath, while double-clicking a file raises
 * NodeDoubleClicked with a path to it. A ListViewDragDropManager is attached to the list and
 * receives each new view model through the DataContext setter.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using ObleTor.Clients.Windows.Ui.Helpers.DragDrop;
using ObleTor.Clients.Windows.Ui.ViewModels;
using ObleTor.Clients.Windows.Util.Api;
using ObleTor.Clients.Windows.Util.Helpers;
using NLog;

namespace ObleTor.Clients.Windows.Ui.Controls.Navigators {
      /// <summary>
      /// Interaction logic for ListNavigator.xaml
      /// </summary>
      public partial class ListNavigator : UserControl, INavigator {
            private static readonly Logger logger = LogManager.GetCurrentClassLogger();

            public event EventHandler<NodeEventArgs> NodeDoubleClicked;
            /// <summary>
            /// Created once in the constructor and kept for the control's lifetime; only its
            /// ViewModel is swapped.
            /// </summary>
            private ListViewDragDropManager dragDropManager;

            private PropertyObserver<NavigatorViewModel> navigatorViewModelObserver;

            /// <summary>
            /// When false, double-clicks on list items are ignored; the constructor turns it on.
            /// </summary>
            public bool EnableDoubleClick { get; set; }

            public ListNavigator() {
                  InitializeComponent();
                  // listView exists only after InitializeComponent, so the drag-drop manager must
                  // be created after it.
                  dragDropManager = new ListViewDragDropManager(listView);
                  EnableDoubleClick = true;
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
            /// Declared with new, so this logic runs only when DataContext is set through a
            /// ListNavigator reference. Assignments through a FrameworkElement reference or a
            /// binding reach the base property and skip it.
            /// </summary>
            public new object DataContext {
                  get {
                        return base.DataContext;
                  }
                  set {
                        // Any value that is not a NavigatorViewModel is stored as null.
                        var viewModel = value as NavigatorViewModel;

                        if (dragDropManager != null)
                              dragDropManager.ViewModel = viewModel;

                        base.DataContext = viewModel;

                        // The old model's handler is removed before a new observer is made. If the
                        // new value is null, the unregistered observer stays in the field.
                        if (navigatorViewModelObserver != null)
                              navigatorViewModelObserver.UnregisterHandler(viewModel2 => viewModel2.SelectedNode);

                        if (viewModel != null)
                              navigatorViewModelObserver = new PropertyObserver<NavigatorViewModel>(ViewModel)
                               .RegisterHandler(viewModel2 => viewModel2.SelectedNode, OnSelectedNodeChanged);
                  }
            }

            /// <summary>
            /// Copies the model's selection into the list, assigning only when it differs, and
            /// scrolls it into view.
            /// </summary>
            private void OnSelectedNodeChanged(NavigatorViewModel viewModel) {
                  var selectedNode = viewModel.SelectedNode;

                  logger.Debug("Updating selected item to {0}", selectedNode);

                  if (listView.SelectedItem != selectedNode)
                        listView.SelectedItem = selectedNode;
                  listView.ScrollIntoView(selectedNode);
            }

            /// <summary>
            /// Only the user's own choice reaches the view model: the list clears its selection
            /// when its items change (Back, Forward), and the model's own selection comes back
            /// through OnSelectedNodeChanged.
            /// </summary>
            private void listView_SelectionChanged(object sender, SelectionChangedEventArgs e) {
                  var selectedNode = listView.SelectedItem as INode;
                  if (selectedNode != null && selectedNode != ViewModel.SelectedNode)
                        ViewModel.SelectedNode = selectedNode;
            }

            /// <summary>
            /// Reacts only to double-clicks raised by a ListBoxItem whose DataContext is an INode.
            /// </summary>
            void ListItemView_MouseDoubleClick(object sender, MouseButtonEventArgs e) {
                  if (!EnableDoubleClick)
                        return;

                  if (!(sender is ListBoxItem))
                        return;

                  var selectedNode = ((ListBoxItem)sender).DataContext as INode;

                  if (selectedNode != null)
                        UpdateNodePath(selectedNode);
            }
            /// <summary>
            /// Forces each GridView column to size itself to its content. A NaN width means
            /// auto-size, but setting NaN over an existing NaN changes nothing, so the current
            /// ActualWidth is pinned first to make the NaN assignment take effect.
            /// </summary>
            private static void ResizeColumnsToContent(ListView listView) {
                  var gridView = listView.View as GridView;

                  if (gridView != null) {
                        foreach (var column in gridView.Columns) {

                              if (double.IsNaN(column.Width))
                                    column.Width = column.ActualWidth;
                              column.Width = double.NaN;
                        }
                  }
            }
            /// <summary>
            /// A file raises NodeDoubleClicked with a NodePath built from the node and the current
            /// path's Top. A folder is entered: its node is pushed onto the model's path and the
            /// columns are refitted to the new contents.
            /// </summary>
            private void UpdateNodePath(INode selectedNode) {
                  if (selectedNode != null) {
                        var nodePath = new NodePath(selectedNode, ViewModel.NodePath.Top, true);
                        if (selectedNode.IsFile) {
                              if (NodeDoubleClicked != null)
                                    if (NodeDoubleClicked != null)
                                          NodeDoubleClicked(this, new NodeEventArgs(nodePath));
                        } else {
                              // Clears the model's selection before descending, so no node from
                              // the previous level stays selected.
                              ViewModel.SelectedNode = null;
                              ViewModel.NodePath.Push(selectedNode);
                              ResizeColumnsToContent(listView);
                        }
                  }
            }

            /// <summary>
            /// Follows the list's own index, which is -1 when nothing is selected.
            /// </summary>
            public int SelectedIndex {
                  get { return listView.SelectedIndex; }
            }

            private void listView_SizeChanged(object sender, SizeChangedEventArgs e) {
                  if (!(sender is ListView))
                        return;

                  var listView = sender as ListView;

                  // Name is this navigator's own name, not the list's; only the instance named
                  // "LibraryContents" gets proportional columns.
                  if (Name != "LibraryContents")
                        return;

                  // Assumes the view is a GridView with at least five columns in icon, title,
                  // size, date and description order.
                  var gridView = listView.View as GridView;
                  double iconColumnWidth = 50;
                  double verticalScrollThumbWidth = SystemParameters.VerticalScrollBarWidth + 10;
                  // For example, with ActualWidth 800 and a 17 px scroll bar, 800 - 27 - 50 leaves
                  // 723. Title gets 289.2, size 86.76, and date and description 173.52 each.
                  // A list narrower than those two leaves no width, as a column takes none below zero.
                  double availableWidth = Math.Max(0, listView.ActualWidth - verticalScrollThumbWidth - iconColumnWidth);

                  // The four fractions add up to 1.0, so the columns share the whole available
                  // width.
                  double titleColumnFill = .4;
                  double sizeColumnFill = .12;
                  double dateColumnFill = .24;
                  double descriptionColumnFill = .24;

                  gridView.Columns[0].Width = iconColumnWidth;
                  gridView.Columns[1].Width = titleColumnFill * availableWidth;
                  gridView.Columns[2].Width = sizeColumnFill * availableWidth;
                  gridView.Columns[3].Width = dateColumnFill * availableWidth;
                  gridView.Columns[4].Width = descriptionColumnFill * availableWidth;
            }
      }
}
