// Stand-in for parts of the DevComponents WPF control library that were not shipped with this
// project: the tree (AdvTree, AdvTreeNode) on WPF's TreeView, and the busy spinner.
namespace DevComponents.WPF.Controls
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Windows.Media.Animation;
    using System.Windows.Shapes;

    /// <summary>
    /// A tree of items (ItemsSource, ItemTemplate as a HierarchicalDataTemplate) whose selection
    /// can be read and set, and which raises SelectionChanged when it changes.
    /// </summary>
    public class AdvTree : TreeView
    {
        public static readonly RoutedEvent SelectionChangedEvent = EventManager.RegisterRoutedEvent(
            "SelectionChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(AdvTree));

        private ItemContainerManager itemContainerManager;

        public event RoutedEventHandler SelectionChanged
        {
            add { AddHandler(SelectionChangedEvent, value); }
            remove { RemoveHandler(SelectionChangedEvent, value); }
        }

        public ItemContainerManager ItemContainerManager
        {
            get { return itemContainerManager ?? (itemContainerManager = new TreeItemContainerManager(this)); }
        }

        public new object SelectedItem
        {
            get { return base.SelectedItem; }
            set
            {
                if (value == null)
                {
                    var selected = FindContainer(this, base.SelectedItem);
                    if (selected != null)
                        selected.IsSelected = false;
                    return;
                }
                var container = FindContainer(this, value);
                if (container != null)
                    container.IsSelected = true;
            }
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new AdvTreeNode();
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is AdvTreeNode;
        }

        protected override void OnSelectedItemChanged(RoutedPropertyChangedEventArgs<object> e)
        {
            base.OnSelectedItemChanged(e);
            RaiseEvent(new RoutedEventArgs(SelectionChangedEvent, this));
        }

        /// <summary>
        /// The container of the item among the containers generated so far, at any depth.
        /// </summary>
        private static AdvTreeNode FindContainer(ItemsControl parent, object item)
        {
            if (item == null)
                return null;
            var container = parent.ItemContainerGenerator.ContainerFromItem(item) as AdvTreeNode;
            if (container != null)
                return container;
            foreach (var child in parent.Items)
            {
                var childContainer = parent.ItemContainerGenerator.ContainerFromItem(child) as AdvTreeNode;
                if (childContainer != null && (container = FindContainer(childContainer, item)) != null)
                    return container;
            }
            return null;
        }
    }

    /// <summary>
    /// One node of an AdvTree: Item is the item it shows.
    /// </summary>
    public class AdvTreeNode : TreeViewItem
    {
        private ItemContainerManager itemContainerManager;

        public object Item
        {
            get { return ParentItemsControl == null ? DataContext : ParentItemsControl.ItemContainerGenerator.ItemFromContainer(this); }
        }

        public ItemContainerManager ItemContainerManager
        {
            get { return itemContainerManager ?? (itemContainerManager = new TreeItemContainerManager(this)); }
        }

        private ItemsControl ParentItemsControl
        {
            get { return ItemsControl.ItemsControlFromItemContainer(this); }
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new AdvTreeNode();
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is AdvTreeNode;
        }
    }

    /// <summary>
    /// A spinning arc shown while IsRunning is true.
    /// </summary>
    public class CircularProgressControl : ContentControl
    {
        public static readonly DependencyProperty IsRunningProperty = DependencyProperty.Register(
            "IsRunning", typeof(bool), typeof(CircularProgressControl), new PropertyMetadata(true, OnIsRunningChanged));

        private readonly RotateTransform rotation = new RotateTransform();

        public CircularProgressControl()
        {
            var arc = new Ellipse
            {
                Stroke = Brushes.SteelBlue,
                StrokeThickness = 4,
                StrokeDashArray = new DoubleCollection { 4, 2 },
                RenderTransformOrigin = new Point(0.5, 0.5),
                RenderTransform = rotation,
                MinWidth = 16,
                MinHeight = 16
            };
            Content = arc;
            Loaded += (sender, e) => Update();
        }

        public bool IsRunning
        {
            get { return (bool)GetValue(IsRunningProperty); }
            set { SetValue(IsRunningProperty, value); }
        }

        private static void OnIsRunningChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((CircularProgressControl)d).Update();
        }

        private void Update()
        {
            ((UIElement)Content).Visibility = IsRunning ? Visibility.Visible : Visibility.Hidden;
            var spin = IsRunning ? new DoubleAnimation(0, 360, new Duration(System.TimeSpan.FromSeconds(1))) { RepeatBehavior = RepeatBehavior.Forever } : null;
            rotation.BeginAnimation(RotateTransform.AngleProperty, spin);
        }
    }
}
