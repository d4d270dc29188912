/*
 * Shows details of the NavigatorViewModel's selected node in a grid. The grid's first rows and
 * controls are fixed, and one extra row is appended for each metadata property of that node. Each
 * DataContext change re-points the drag-drop manager and re-subscribes to SelectedNode. Each
 * selection change first strips the rows and controls added for the previous node, then rebuilds
 * them. The preview button raises PreviewClicked with a path to the selected node.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using NLog;
using ObleTor.Clients.Windows.Util.Api;
using ObleTor.Clients.Windows.Util.Helpers;
using ObleTor.Clients.Windows.Ui.Helpers.DragDrop;
using ObleTor.Clients.Windows.Ui.Converters;
using ObleTor.Clients.Windows.Ui.ViewModels;
using ObleTor.Clients.Windows.Api;

namespace ObleTor.Clients.Windows.Ui.Controls
{
    /// <summary>
    /// Interaction logic for DetailsView.xaml
    /// </summary>
    public partial class DetailsView : UserControl, INotifyPropertyChanged
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();
        private GridDragDropManager dragDropManager = null;
        /// <summary>
        /// Rows and children at these counts or beyond are treated as per-node additions, so the
        /// fixed layout must hold exactly 6 rows and 13 children, all placed before any added ones.
        /// </summary>
        private int NUM_GRID_ROWS = 6;
        private int NUM_GRID_CONTROLS = 13;
        
        public event EventHandler<NodeEventArgs> PreviewClicked;

        // Simple client for checking if preview is supported...
        private PropertyObserver<SimpleClient> simpleClientObserver = null;
        
        // NavigatorViewModel for displaying appropriate document details...
        private PropertyObserver<NavigatorViewModel> selectedNodeObserver = null; 

        public DetailsView()
        {
            InitializeComponent();
            // The manager stays bound to DetailsGrid for the control's lifetime; only its
            // ViewModel is swapped later.
            dragDropManager = new GridDragDropManager(DetailsGrid);
        }

        public NavigatorViewModel ViewModel
        {
            get { return DataContext as NavigatorViewModel; }
            set { DataContext = value; }
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Handlers of the previous model are removed before a new observer is built, so the
            // old model no longer drives this view.
            if (simpleClientObserver != null)
                simpleClientObserver.UnregisterHandler(c => c.IsLoggedIn);
            if (selectedNodeObserver != null)
                selectedNodeObserver.UnregisterHandler(c => c.SelectedNode);

            // Set to null when the new DataContext is not a NavigatorViewModel.
            dragDropManager.ViewModel = ViewModel;
            if (ViewModel != null)
            {
                selectedNodeObserver = new PropertyObserver<NavigatorViewModel>(ViewModel);
                selectedNodeObserver.RegisterHandler(c => c.SelectedNode, SelectedNodeChanged);
            }
        }

        private void SelectedNodeChanged(NavigatorViewModel model)
        {
            var grid = FindName("DetailsGrid") as Grid;

            if (grid.RowDefinitions.Count > 0)
            // Remove RowDefinitions that were added for previous node...
            {
                // Removes rows from the end down to index 6. For example, 10 rows left by four
                // metadata properties become the 6 fixed rows.
                for (int i = grid.RowDefinitions.Count - 1; i > NUM_GRID_ROWS - 1; i--)
                {
                    grid.RowDefinitions.RemoveAt(i);
                }
            }

            if (grid.Children.Count > 0)
            // Remove Controls that were added for previous node...
            {
                // The same backwards removal for children, down to the 13 fixed controls; working
                // from the end keeps the remaining indices valid.
                for (int i = grid.Children.Count - 1; i > NUM_GRID_CONTROLS - 1; i--)
                {
                    grid.Children.RemoveAt(i);
                }
            }

            INode selectedNode = model.SelectedNode;
            // A node without metadata leaves only the fixed layout.
            if (selectedNode != null && selectedNode.MetaData != null && selectedNode.MetaData.Count > 0)
            {

                foreach (IMetadataProperty property in selectedNode.MetaData)
                // Add a RowDefinition as needed for each metadata property key/value pair...
                {
                    RowDefinition gridRow = new RowDefinition();
                    grid.RowDefinitions.Add(gridRow);

                    // The new row is always last, so its index is Count - 1, for example 7 for the
                    // second added row.
                    int gridRowIndex = grid.RowDefinitions.Count - 1;

                    TextBlock gridLabel = new TextBlock();
                    // A style key missing from this control's Resources gives a null style.
                    gridLabel.Style = this.Resources["RightAlignedTextBlock"] as Style;
                    Binding gridLabelBinding = new Binding("DisplayName");
                    gridLabelBinding.Source = property;
                    gridLabel.SetBinding(TextBlock.TextProperty, gridLabelBinding);
                    grid.Children.Add(gridLabel);
                    Grid.SetColumn(gridLabel, 0);
                    Grid.SetRow(gridLabel, gridRowIndex);

                    TextBlock gridValue = new TextBlock();
                    gridValue.Style = this.Resources["LeftAlignedTextBlock"] as Style;
                    Binding gridValueBinding = new Binding("DisplayValue");
                    // The value text goes through MetadataConverter, while the label binds
                    // DisplayName directly.
                    gridValueBinding.Converter = new MetadataConverter();
                    gridValueBinding.Source = property;
                    gridValue.SetBinding(TextBlock.TextProperty, gridValueBinding);
                    grid.Children.Add(gridValue);
                    Grid.SetColumn(gridValue, 1);
                    Grid.SetRow(gridValue, gridRowIndex);
                }
            }

            OnPropertyChanged("SelectedNode.IsEnabled");
        }

        private void PreviewButton_Click(object sender, RoutedEventArgs e)
        {
            // The path is built from the selected node and the Top of the model's current
            // NodePath, and it is created even when no handler is attached.
            NodeEventArgs args = new NodeEventArgs(new NodePath(ViewModel.SelectedNode, ViewModel.NodePath.Top, true));
            if (PreviewClicked != null)
            {
                PreviewClicked(this, args);
            }
        }

        #region Implement INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string name)
        {
            // Fire event to notify listener that a property changed...
            PropertyChangedEventHandler handler = PropertyChanged;
            // Copying the delegate first means a handler removed on another thread cannot leave a
            // null between the check and the call.
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        #endregion
    }
}
