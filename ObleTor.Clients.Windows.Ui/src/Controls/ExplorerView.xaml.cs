using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Imaging;
using System.IO;
using System.ComponentModel;
using ObleTor.Clients.Windows.Ui.Extensions;
using ObleTor.Clients.Windows.Ui.Services;
using ObleTor.Clients.Windows.Ui.ViewModels;
using ObleTor.Clients.Windows.Ui.Controls.Navigators;
using ObleTor.Clients.Windows.Ui.Windows;
using ObleTor.Clients.Windows.Util.Api;
using ObleTor.Clients.Windows.Util.Helpers;
using NLog;

namespace ObleTor.Clients.Windows.Ui.Controls
{
    /// <summary>
    /// Interaction logic for ExplorerView.xaml
    /// </summary>

    public partial class ExplorerView : UserControl
    {
        const NavigatorType defaultNavigatorType = NavigatorType.ColumnViewNavigator;
        private static Logger logger = LogManager.GetCurrentClassLogger();
        private INavigator navigationControl;
        private NavigatorType navigatorType = defaultNavigatorType;
        private PropertyObserver<NavigatorViewModel> viewModelObserver;
        private PropertyObserver<NodePath> nodePathObserver;

        /// <summary>
        /// Initializes a new instance of the <see cref="ExplorerView"/> class.
        /// </summary>
        public ExplorerView()
            : base()
        {
            InitializeComponent();
            setToolbarHighlights();
            // The DataContext is not set yet here, so this normally neither loads a navigator nor
            // pushes anything.
            SetNodePath(null);
        }

        //- Public instance methods -------------------------------------------------------------------------

        /// <summary>
        /// Sets the document launcher used when opening files.
        /// </summary>
        /// <value>The document launcher.</value>
        public DocumentLauncher DocumentLauncher
        {
            set
            {
                // The open-status strip binds to the launcher through its own DataContext, not to
                // the view model.
                FileOpenStatus.DataContext = value;
            }
        }

        /// <summary>
        /// Handlers on the old client are removed before any are added, so a replaced model's
        /// client stops opening dialogs or clearing this view, and a client set twice is not
        /// subscribed twice.
        /// </summary>
        private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var oldModel = e.OldValue as NavigatorViewModel;
            if (oldModel != null)
            {
                oldModel.SimpleClient.UploadFailed -= OnUploadFailed;
                oldModel.SimpleClient.LoggedOut -= OnLoggedOut;
                oldModel.SimpleClient.DataStoreAvailable -= OnDataStoreAvailable;
                oldModel.SimpleClient.CreateNewLibraryWithNode -= OnCreateNewLibraryWithNode;
            }

            // The navigator's DataContext is assigned as a local value in LoadNavigationControl,
            // so it no longer inherits from the container and must follow the new model here.
            if (navigationControl != null)
            {
                navigationControl.DataContext = ViewModel;
            }

            // A DataContext that is no model, as at teardown, leaves nothing to subscribe to.
            if (ViewModel == null)
                return;

            ViewModel.SimpleClient.UploadFailed += OnUploadFailed;
            ViewModel.SimpleClient.LoggedOut += OnLoggedOut;
            ViewModel.SimpleClient.DataStoreAvailable += OnDataStoreAvailable;
            ViewModel.SimpleClient.CreateNewLibraryWithNode += OnCreateNewLibraryWithNode;

            // Runs after the new model is in place so the watcher observes it and not the previous
            // one.
            RegisterSelectedNodeWatcher();

            if (nodePathObserver != null)
                nodePathObserver.UnregisterHandler(path => path.IsEmpty);
            nodePathObserver = new PropertyObserver<NodePath>(ViewModel.NodePath)
                .RegisterHandler(path => path.IsEmpty, path => ShowWelcomeOrNavigator());
            ShowWelcomeOrNavigator();
        }

        /// <summary>
        /// While the path is empty the container shows the welcome screen; a path shows the
        /// navigator of the chosen type, made on the first one.
        /// </summary>
        private void ShowWelcomeOrNavigator()
        {
            if (ViewModel == null || ViewModel.NodePath.IsEmpty)
            {
                welcomeScreen.ViewModel = ViewModel;
                NavigatorContainer.Content = welcomeScreen;
                return;
            }
            if (navigationControl == null)
                LoadNavigationControl(navigatorType);
            NavigatorContainer.Content = navigationControl;
        }

        // Watches the view model's SelectedNode and refreshes the node
        // whenever the selection changes.
        private void RegisterSelectedNodeWatcher()
        {
            // Drops the watcher on the previous model so its selection changes no longer trigger
            // refreshes.
            if (viewModelObserver != null)
            {
                viewModelObserver.UnregisterHandler(viewModel => viewModel.SelectedNode);
                viewModelObserver = null;
            }

            if (ViewModel != null)
            {
                // Each new selection is refreshed when it is picked; a selection cleared to null
                // is ignored.
                viewModelObserver = new PropertyObserver<NavigatorViewModel>(ViewModel)
                    .RegisterHandler(viewModel => viewModel.SelectedNode, viewModel =>
                        {
                            if (viewModel.SelectedNode != null)
                            {
                                viewModel.SelectedNode.Refresh();
                            }
                        });
            }
        }

        /// <summary>
        /// The NavigatorViewModel which is bound to ExplorerView ;
        /// This is a surrogate for DataContext.
        /// </summary>
        public NavigatorViewModel ViewModel
        {
            get 
            {
                return DataContext as NavigatorViewModel;
            }

            // Assigning raises DataContextChanged, which rewires the client events and the
            // selection watcher.
            set
            {
                DataContext = value;
            }
        }

        //- Public Event Handlers ---------------------------------------------------------------------

        /// <summary>
        /// Raised when the details view requests a preview of a node.
        /// </summary>
        public event EventHandler<NodeEventArgs> PreviewClicked;
        public event EventHandler<NodeEventArgs> OpenClicked;
        public event EventHandler<RoutedEventArgs> EditLibrariesClick;
        public event EventHandler<RoutedEventArgs> LockApplicationClick;

        //- Private methods ---------------------------------------------------------------------------------

        private void SetNodePath(NodePath nodePath)
        {
            logger.Debug("Setting node path to {0}", nodePath);

            // The navigator is created lazily on the first non-null path; a null path never loads
            // one, but it is still passed to Push whenever a view model exists.
            if (nodePath != null && navigationControl == null)
            {
                LoadNavigationControl(navigatorType);
            }

            if(ViewModel != null)
            {
                ViewModel.Push(nodePath);
            }
        }

        private void LeftMenu_NodeClicked(object sender, NodeEventArgs args)
        {
            SetNodePath(args.Path);
        }

        private void NavigationControl_NodeDoubleClicked(object sender, NodeEventArgs args)
        {
            // Only files raise OpenClicked; double-clicking any other node raises nothing from
            // this view.
            if (args.Path.Bottom.IsFile)
            {
                if (OpenClicked != null)
                    OpenClicked(this, new NodeEventArgs(args.Path));
            }
        }

        private void DetailsView_PreviewClicked(object sender, NodeEventArgs e)
        {
            if (PreviewClicked != null)
                PreviewClicked(this, e);
        }

        private void LeftMenu_EditLibrariesClick(object sender, RoutedEventArgs e)
        {
            if (EditLibrariesClick != null)
            {
                EditLibrariesClick(this, e);
            }
        }

        private void manageLibrariesButton_Click(object sender, RoutedEventArgs e)
        {
            ShowLibraryManager();
        }

        /// <summary>
        /// Modal and owned by this control's window. The node is null when opened from the toolbar
        /// and set when the client asks for a new library from a node.
        /// </summary>
        private void ShowLibraryManager(INode nodeForNewLibrary = null)
        {
            var window = new EditLibrariesWindow
            {
                DataContext=ViewModel.SimpleClient.DataStore.DeviceLibraries,
                Client = ViewModel.SimpleClient,
                Owner = Window.GetWindow(this),
                NodeForNewLibrary = nodeForNewLibrary
            };
            window.ShowDialog();
        }

        private void LockApplication_Click(object sender, RoutedEventArgs e)
        {
            if (LockApplicationClick != null)
            {
                LockApplicationClick(this, e);
            }
        }

        //- NavigationControl ---------------------------------------------------------------

        private void LoadNavigationControl(NavigatorType navigatorType = NavigatorType.ColumnViewNavigator)
        {
            // A new navigator instance is created on every call, so its DataContext must be
            // assigned after the replacement.
            ReplaceNavigationControl(navigatorType);
            navigationControl.DataContext = ViewModel;
            this.navigatorType = navigatorType;
            ShowWelcomeOrNavigator();
        }



        private void ReplaceNavigationControl(NavigatorType navigatorType)
        {
            // Unhooks the old navigator first so it can no longer raise double-clicks into this
            // view.
            RemoveNavigatorControl();

            switch (navigatorType)
            {
                case NavigatorType.TreeViewNavigator:
                    navigationControl = new TreeNavigator();
                    break;
                case NavigatorType.ListViewNavigator:
                    navigationControl = new ListNavigator();
                    break;
                case NavigatorType.ColumnViewNavigator:
                    navigationControl = new ColumnNavigator();
                    break;
                default:
                    // Unknown types fail loudly instead of leaving the container empty.
                    throw new NotImplementedException(
                        "Fell through to the default case while loading the Navigator control.");
            }

            navigationControl.NodeDoubleClicked += NavigationControl_NodeDoubleClicked;
            NavigatorContainer.Content = navigationControl;
        }

        private void RemoveNavigatorControl()
        {
            if (navigationControl != null)
            {
                navigationControl.NodeDoubleClicked -= NavigationControl_NodeDoubleClicked;
                NavigatorContainer.Content = null;
                // With the field cleared, the next path that is not empty builds a fresh
                // navigator of the chosen type.
                navigationControl = null;
            }
        }

        private void BackButton_Click(object sender, RoutedEventArgs e)
        {
            ViewModel.Back();
        }

        private void ForwardButton_Click(object sender, RoutedEventArgs e)
        {
            ViewModel.Forwards();
        }

        private void TreeButton_Click(object sender, RoutedEventArgs e)
        {
            // A ToggleButton flips itself on click, so clicking the checked one would uncheck it;
            // forcing the states keeps exactly one checked. Every click builds a new navigator,
            // even for the view already shown.
            treeToggleButton.IsChecked = true;
            listToggleButton.IsChecked = false;
            columnToggleButton.IsChecked = false;
            LoadNavigationControl(NavigatorType.TreeViewNavigator);
            setToolbarHighlights();
        }

        private void ListButton_Click(object sender, RoutedEventArgs e)
        {
            treeToggleButton.IsChecked = false;
            listToggleButton.IsChecked = true;
            columnToggleButton.IsChecked = false;
            LoadNavigationControl(NavigatorType.ListViewNavigator);
            setToolbarHighlights();
        }

        private void ColumnButton_Click(object sender, RoutedEventArgs e)
        {
            treeToggleButton.IsChecked = false;
            listToggleButton.IsChecked = false;
            columnToggleButton.IsChecked = true;
            LoadNavigationControl(NavigatorType.ColumnViewNavigator);
            setToolbarHighlights();
        }

        /// <summary>
        /// Must run after IsChecked is set; each icon is picked from its button's checked state.
        /// </summary>
        private void setToolbarHighlights()
        {
            var SelectedColumnIcon = (System.Windows.Controls.Image)columnToggleButton.FindName("ColumnIcon");
            if (columnToggleButton.IsChecked == true)
            {
                SelectedColumnIcon.Source = new BitmapImage(new Uri(@"/ObleTor;component/Images/toolbar_browse_view_selected.png", UriKind.Relative));
            }
            else
            {
                SelectedColumnIcon.Source = new BitmapImage(new Uri(@"/ObleTor;component/Images/toolbar_browse_view.png", UriKind.Relative));
            }

            var SelectedTreeIcon = (System.Windows.Controls.Image)treeToggleButton.FindName("TreeIcon");
            if (treeToggleButton.IsChecked == true)
            {
                SelectedTreeIcon.Source = new BitmapImage(new Uri(@"/ObleTor;component/Images/toolbar_tree_view_selected.png", UriKind.Relative));
            }
            else
            {
                SelectedTreeIcon.Source = new BitmapImage(new Uri(@"/ObleTor;component/Images/toolbar_tree_view.png", UriKind.Relative));
            }

            var SelectedListIcon = (System.Windows.Controls.Image)listToggleButton.FindName("ListIcon");
            if (listToggleButton.IsChecked == true)
            {
                SelectedListIcon.Source = new BitmapImage(new Uri(@"/ObleTor;component/Images/toolbar_list_view_selected.png", UriKind.Relative));
            }
            else
            {
                SelectedListIcon.Source = new BitmapImage(new Uri(@"/ObleTor;component/Images/toolbar_list_view.png", UriKind.Relative));
            }
        }

        //- Event Handlers ----------------------------------------------------------------------------------
        public void OnSearchCancel(object sender, RoutedEventArgs args)
        {
            // Determine path from the location of the left menu selected node
            var currentPath = LeftMenu.GetSelectedNodePath();
            SetNodePath(currentPath);
        }

        private void OnUploadFailed(IUploadFailure failure)
    {
         // Blocks until the user closes the conflict dialog. The DataContext is cleared before
         // Dispose so no binding reads from a disposed failure; this view disposes every failure
         // it receives.
         var window = new ConflictResolutionWindow()
            {
                Owner = Window.GetWindow(this),
                DataContext = failure,
                Client = ViewModel.SimpleClient,
            };
            window.ShowDialog();
            window.DataContext = null;
            failure.Dispose();
    }

        private void OnDataStoreAvailable()
        {
            // The welcome screen shows until the first path; that path brings the navigator.
            ShowWelcomeOrNavigator();
        }

        private void OnCreateNewLibraryWithNode(INode node)
        {
            ShowLibraryManager(node);
        }

        private void OnLoggedOut()
        {
            // The model is cleared before the navigator is removed; a later path recreates the
            // navigator.
            ViewModel.Clear();

            RemoveNavigatorControl();
        }

        private void OnExitClick(object sender, RoutedEventArgs e)
        {
            var mainWindow = this.GetVisualParent<Window>();

            mainWindow.Close();
        }

        private void OnPreferencesClick(object sender, RoutedEventArgs e)
        {
            // Assumes the hosting window is a MainWindow; any other host makes this cast throw.
            var mainWindow = (MainWindow)this.GetVisualParent<Window>();
            mainWindow.ShowPreferences();
        }

        // Set up monitoring of all items in our container's ContextMenu and update the separators as necessary
        private void AddContextMenuItemVisibilityObservers()
        {
            // Only MenuItems are watched; separators are the items being adjusted, not the
            // triggers.
            foreach (MenuItem item in NavigatorContainer.ContextMenu.Items.OfType<MenuItem>())
            {
                // Removed first, as the container is loaded again on each return to the tree.
                visibilityDescriptor.RemoveValueChanged(item, OnContextMenuItemVisiblityChanged);
                visibilityDescriptor.AddValueChanged(item, OnContextMenuItemVisiblityChanged);
            }
        }

        /// <summary>
        /// Shared descriptor used to get change callbacks for Visibility, which has no CLR change
        /// event of its own.
        /// </summary>
        private static readonly DependencyPropertyDescriptor visibilityDescriptor =
            DependencyPropertyDescriptor.FromProperty(VisibilityProperty, typeof(UIElement));

        private void OnContextMenuItemVisiblityChanged(object sender, EventArgs eventArgs)
        {
            UpdateContextMenuSeparatorVisiblity();
        }

        // Update the separator visiblity in the ContextMenu so we don't end up with consecutive separators,
        // orphaned separators at the end, or separators if there are no visible menu items.
        private void UpdateContextMenuSeparatorVisiblity()
        {
            // Example: Sep, A, Sep, C (collapsed), Sep, B, Sep shows as A, Sep, B; the first and
            // third separators have no visible item or a separator before them, and the last is
            // collapsed after the loop.
            var contextMenu = NavigatorContainer.ContextMenu;

            UIElement precedingItem = null;

            // Iterate over all ContextMenu elements
            foreach (var item in contextMenu.Items.OfType<UIElement>())
            {
                var oldVisiblity = item.Visibility;
                var newVisibility = oldVisiblity;

                // Special case for separators
                if (item is Separator)
                {
                    // Hide separators if there is no preceding item, or if the preceding item is also a seperator
                    if (precedingItem == null || precedingItem is Separator)
                    {
                        newVisibility = Visibility.Collapsed;
                    }
                    else
                    {
                        newVisibility = Visibility.Visible;
                    }

                    if (newVisibility != oldVisiblity)
                    {
                        logger.Debug("Changing separator visibility to {0}", newVisibility);

                        item.Visibility = newVisibility;
                    }
                }

                // Keep track of the preceding visible item, because we can't trust the position in the Items list;
                // bindings and other dynamic things may cause some elements to not be displayed
                if (item.Visibility == Visibility.Visible)
                {
                    // Hidden and collapsed items never become the preceding item, so each
                    // separator is judged against the last item actually shown.
                    precedingItem = item;
                }

                logger.Debug("{0} old {1} new {2}", item, oldVisiblity, item.Visibility);
            }

            // Hide the last item if it's a separator; we aren't guaranteed that the explicit loop above will
            // have done this, since we don't have access to the element after the last item
            if (precedingItem is Separator)
            {
                // The loop leaves a trailing separator visible because it had a visible
                // predecessor.
                precedingItem.Visibility = Visibility.Collapsed;
            }
        }

        private void NavigatorContainer_Loaded(object sender, RoutedEventArgs e)
        {
            AddContextMenuItemVisibilityObservers();
        }

        private void NavigatorContainer_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            // If all the items in the ContextMenu are collapsed, cancel the opening and return control to the Navigator
            // so it can display its own ContextMenu
            var noItemsVisible = true;

            foreach (var item in NavigatorContainer.ContextMenu.Items.OfType<UIElement>())
            {
                if (item.Visibility == Visibility.Visible)
                {
                    noItemsVisible = false;
                }
            }

            // Handled set to true cancels this menu so the navigator's own menu can open instead.
            e.Handled = noItemsVisible;

            // Only notify the context menu context when this menu is actually going to open.
            if (noItemsVisible == false)
            {
                // Runs only when this menu will really be shown.
                ViewModel.ContextMenuContext.ContextMenuOpened();
            }
        }
    }
}
