// Stand-in for parts of the DevComponents WPF control library that were not shipped with this
// project: the types that only the shipped grid and form files use. Plain bodies that store and
// return values and forward to WPF; no grid engine.
namespace DevComponents.WPF.Controls
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Windows.Input;
    using System.Windows.Media;

    public interface IItemsHost
    {
        bool IsItemItsOwnContainer(object item);
        FrameworkElement GetContainerForItem(object item);
        void PrepareContainer(FrameworkElement container, object item);
        void ClearContainer(FrameworkElement container);
        ItemContainerManager ItemContainerManager { get; }
        Panel ItemsHost { get; }
        ItemsCollection Items { get; }
    }

    public class AdvTabularControl : Control, IItemsHost
    {
        private ItemsCollection items;
        private readonly ObservableCollection<object> selectedItems = new ObservableCollection<object>();
        private bool isActive;

        public static readonly RoutedEvent SelectionChangedEvent = EventManager.RegisterRoutedEvent(
            "SelectionChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(AdvTabularControl));

        public AdvTabularControl()
        {
            ColumnDefinitions = new ColumnDefinitionCollection();
            ActiveItemHelper = new ActiveItemHelper();
            RowValidationRules = new List<ValidationRule>();
            SelectionMode = SelectionMode.Extended;
            ColumnDefinitions.CollectionChanged += (sender, e) =>
            {
                if (ColumnDefinitionsChanged != null)
                    ColumnDefinitionsChanged(this, EventArgs.Empty);
            };
        }

        public event RoutedEventHandler SelectionChanged
        {
            add { AddHandler(SelectionChangedEvent, value); }
            remove { RemoveHandler(SelectionChangedEvent, value); }
        }

        public event EventHandler IsActiveChanged;
        public event EventHandler ColumnDefinitionsChanged;

        public virtual bool IsItemItsOwnContainer(object item) { return item is AdvRowControl; }
        public virtual FrameworkElement GetContainerForItem(object item) { return new AdvRowControl(); }
        public virtual void PrepareContainer(FrameworkElement container, object item) { }
        public virtual void ClearContainer(FrameworkElement container) { }
        public ItemContainerManager ItemContainerManager { get; protected set; }
        public Panel ItemsHost { get; protected set; }
        public ItemsCollection Items { get { return items ?? (items = new ItemsCollection(this)); } }
        public IEnumerable ItemsSource { get; set; }

        public ColumnDefinitionCollection ColumnDefinitions { get; private set; }
        public ColumnsPresenter ColumnsPresenter { get; protected set; }
        public ScrollViewer ScrollViewer { get; protected set; }
        public ScrollMode ScrollMode { get; set; }
        public ActiveItemHelper ActiveItemHelper { get; private set; }
        public IList<ValidationRule> RowValidationRules { get; private set; }
        public Style ErrorNotificationDialogBoxStyle { get; set; }
        public SelectionMode SelectionMode { get; set; }
        public MouseSelectMode MouseSelectMode { get; set; }
        public bool IsSelectionFocusAware { get; set; }
        public bool HotTrack { get; set; }
        public bool IsVirtualizing { get; set; }
        public bool ShowPinnedColumnOrRowSeparator { get; set; }
        public bool VerticalScrollUnitsAreLogical { get; set; }
        public bool CellSelectInternal { get; set; }
        public bool AllSelected { get; private set; }
        public bool IsEditingWithin { get; set; }
        public double ViewportWidth { get { return ScrollViewer != null ? ScrollViewer.ViewportWidth : ActualWidth; } }
        public double ViewportHeight { get { return ScrollViewer != null ? ScrollViewer.ViewportHeight : ActualHeight; } }
        public double AdjustedViewportWidth { get { return ViewportWidth; } }
        public object ActiveItem { get { return ActiveItemHelper.ActiveRow == null ? null : ActiveItemHelper.ActiveRow.Item; } }
        public object SelectedItem { get; set; }
        public IList SelectedItems { get { return selectedItems; } }

        public bool IsActive
        {
            get { return isActive; }
            set
            {
                if (isActive == value)
                    return;
                isActive = value;
                if (IsActiveChanged != null)
                    IsActiveChanged(this, EventArgs.Empty);
            }
        }

        public AdvRowControl ContainerFromItem(object item, bool createItemContainerIfNecessary)
        {
            return ItemContainerManager == null ? null : ItemContainerManager.ContainerFromItem(item, createItemContainerIfNecessary) as AdvRowControl;
        }

        public AdvRowControl GetActiveRow() { return ActiveItemHelper.ActiveRow; }

        public AdvRowControl GetNextRowForKeyboardNavigation(AdvRowControl row, NavigationDirection direction, KeyboardNavigationMode navigationMode)
        {
            if (ItemContainerManager == null)
                return null;
            int index = Items.IndexOf(row.Item) + (direction == NavigationDirection.Up ? -1 : 1);
            return index >= 0 && index < Items.Count ? ContainerFromItem(Items.GetItemAt(index), true) : null;
        }

        public bool ExtendSelection(AdvCellControl cell) { return ExtendSelection(cell.ParentRow); }

        public bool ExtendSelection(AdvRowControl row)
        {
            if (SelectionMode == SelectionMode.Single)
                return false;
            if (!selectedItems.Contains(row.Item))
                selectedItems.Add(row.Item);
            row.IsSelected = true;
            RaiseSelectionChanged();
            return true;
        }

        public bool ProcessClickForSelection(AdvCellControl cell, bool control, bool shift) { return ProcessClickForSelection(cell.ParentRow, control, shift); }

        public bool ProcessClickForSelection(AdvRowControl row, bool control, bool shift)
        {
            if (!control && !shift)
                ClearSelection();
            if (control && row.IsSelected)
            {
                selectedItems.Remove(row.Item);
                row.IsSelected = false;
            }
            else
            {
                ExtendSelection(row);
                SelectedItem = row.Item;
            }
            ActiveItemHelper.ActiveRow = row;
            return true;
        }

        public void ClearSelection()
        {
            selectedItems.Clear();
            SelectedItem = null;
            AllSelected = false;
            RaiseSelectionChanged();
        }

        public void SelectAll()
        {
            foreach (var item in Items)
                if (!selectedItems.Contains(item))
                    selectedItems.Add(item);
            AllSelected = true;
            RaiseSelectionChanged();
        }

        public bool ShouldRowBeSelected(AdvRowControl row) { return AllSelected || selectedItems.Contains(row.Item); }
        public bool ShouldCellBeSelected(AdvCellControl cell) { return ShouldRowBeSelected(cell.ParentRow); }
        public void NotifyIsSelectedChanged(object container) { RaiseSelectionChanged(); }
        public double BringIntoView(ColumnDefinition column) { return 0; }
        public void AddLogicalChildInternal(object child) { AddLogicalChild(child); }
        public void RemoveLogicalChildInternal(object child) { RemoveLogicalChild(child); }

        private void RaiseSelectionChanged()
        {
            RaiseEvent(new RoutedEventArgs(SelectionChangedEvent, this));
        }
    }

    public class AdvGrid : AdvTabularControl
    {
        public bool AutoSetRowHeaderWidth { get; set; }
    }

    public class ActiveItemHelper
    {
        public bool ActiveItemShouldNotFollowFocus { get; set; }
        public AdvRowControl ActiveRow { get; set; }
        public AdvCellControl ActiveCell { get; set; }
    }

    public class AdvTabularControlPanel : StackPanel
    {
        public double AvailableHeight { get; private set; }

        public void UpdateLayout(double viewportHeight, double extentHeight, double layoutVerticalOffset, double? adjustedVerticalOffset, LayoutUnit unit)
        {
            AvailableHeight = viewportHeight;
            InvalidateMeasure();
        }
    }

    public class AdvCellPanel : StackPanel
    {
        public AdvCellPanel()
        {
            Orientation = Orientation.Horizontal;
        }

        public void Connect(ColumnDefinitionCollection columns)
        {
            Clear();
            var row = TemplatedParent as AdvRowControl ?? this.GetVisualParent<AdvRowControl>();
            foreach (ColumnDefinition column in columns.PinOrderedVisibleColumns)
            {
                var cell = new AdvCellControl();
                Children.Add(cell);
                cell.Connect(row, column);
            }
        }

        public void Disconnect(ColumnDefinitionCollection columns) { Clear(); }

        public void Clear() { Children.Clear(); }

        public AdvCellControl GetCell(ColumnDefinition column, bool createIfNecessary)
        {
            return Children.OfType<AdvCellControl>().FirstOrDefault(c => c.CellDefinition == column);
        }
    }

    public class ColumnsPresenter : Control { }

    public class PinnedRowsSeparator : Control
    {
        public RowPin Pin { get; set; }
        public AdvRowControl AdjacentPinnedRow { get; set; }
    }

    public class CollectionViewGroupWrapper
    {
        public CollectionViewGroupWrapper(CollectionViewGroup group)
        {
            Group = group;
        }

        public CollectionViewGroup Group { get; private set; }
    }

    public class ItemsCollection : ListCollectionView
    {
        public ItemsCollection(IItemsHost owner) : base(new ObservableCollection<object>())
        {
        }

        public object this[int index] { get { return GetItemAt(index); } }

        public bool HasItems { get { return Count > 0; } }

        public void SetSourceCollection(IEnumerable source)
        {
            var list = (ObservableCollection<object>)SourceCollection;
            list.Clear();
            foreach (var item in source)
                list.Add(item);
        }

        public object AddNewItem() { return AddNew(); }

        public object CreateNewItemWithoutAdding(out bool cancel)
        {
            var sample = Count > 0 ? GetItemAt(0) : null;
            cancel = sample == null;
            return cancel ? null : Activator.CreateInstance(sample.GetType());
        }
    }

    public class ColumnDefinition : DependencyObject
    {
        public static readonly DependencyProperty CellStyleProperty = Register<Style>("CellStyle");
        public static readonly DependencyProperty CellEditorStyleProperty = Register<Style>("CellEditorStyle");
        public static readonly DependencyProperty CellForegroundProperty = Register<Brush>("CellForeground");
        public static readonly DependencyProperty CellHorizontalContentAlignmentProperty = Register<HorizontalAlignment>("CellHorizontalContentAlignment");
        public static readonly DependencyProperty CellVerticalContentAlignmentProperty = Register<VerticalAlignment>("CellVerticalContentAlignment");
        public static readonly DependencyProperty CellPaddingProperty = Register<Thickness>("CellPadding");
        public static readonly DependencyProperty CellIsEditableProperty = Register<bool>("CellIsEditable");
        public static readonly DependencyProperty CellIsSelectableProperty = Register<bool>("CellIsSelectable");
        public static readonly DependencyProperty CellContentTemplateProperty = Register<DataTemplate>("CellContentTemplate");
        public static readonly DependencyProperty CellEditTemplateProperty = Register<DataTemplate>("CellEditTemplate");
        public static readonly DependencyProperty StringFormatProperty = Register<string>("StringFormat");
        public static readonly DependencyProperty BeginEditTriggerModeProperty = Register<BeginEditTriggerMode>("BeginEditTriggerMode");
        public static readonly DependencyProperty IsSelectedProperty = Register<bool>("IsSelected");
        public static readonly DependencyProperty VisibilityProperty = Register<Visibility>("Visibility");

        public ColumnDefinition()
        {
            SelectedCellRowItems = new List<object>();
            IsSelectable = true;
        }

        public event DependencyPropertyChangedEventHandler PropertyChanged;

        public Style Style { get; set; }
        public Style CellStyle { get { return (Style)GetValue(CellStyleProperty); } set { SetValue(CellStyleProperty, value); } }
        public Style CellEditorStyle { get { return (Style)GetValue(CellEditorStyleProperty); } set { SetValue(CellEditorStyleProperty, value); } }
        public bool IsSelected { get { return (bool)GetValue(IsSelectedProperty); } set { SetValue(IsSelectedProperty, value); } }
        public Visibility Visibility { get { return (Visibility)GetValue(VisibilityProperty); } set { SetValue(VisibilityProperty, value); } }
        public EditorSettings EditorSettings { get; set; }
        public BindingBase Binding { get; set; }
        public bool IsSelectable { get; set; }
        public ColumnDefinitionCollection ParentCollection { get; internal set; }
        public int IndexInParent { get { return ParentCollection == null ? -1 : ParentCollection.IndexOf(this); } }
        public IList<object> SelectedCellRowItems { get; private set; }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (PropertyChanged != null)
                PropertyChanged(this, e);
        }

        private static DependencyProperty Register<T>(string name)
        {
            return DependencyProperty.Register(name, typeof(T), typeof(ColumnDefinition));
        }
    }

    public class ColumnDefinitionCollection : ObservableCollection<ColumnDefinition>
    {
        public ColumnDefinition FocusedColumn { get; set; }

        public IEnumerable<ColumnDefinition> PinOrderedVisibleColumns
        {
            get { return this.Where(c => c.Visibility == Visibility.Visible); }
        }

        protected override void InsertItem(int index, ColumnDefinition item)
        {
            item.ParentCollection = this;
            base.InsertItem(index, item);
        }
    }

    public static class DragDrop
    {
        public static readonly DependencyProperty IsDragSourceProperty = DependencyProperty.RegisterAttached(
            "IsDragSource", typeof(bool), typeof(DragDrop));

        public static bool GetIsDragSource(DependencyObject element) { return (bool)element.GetValue(IsDragSourceProperty); }
    }

    public class EditorSettings
    {
        public EditorSettings()
        {
            ValidationRules = new Collection<ValidationRule>();
            IsInCellEditingEnabled = true;
        }

        public Type PropertyType { get; set; }
        public string StringFormat { get; set; }
        public string Mask { get; set; }
        public IValueConverter ToStringValueConverter { get; set; }
        public Collection<ValidationRule> ValidationRules { get; private set; }
        public object NewItemPlaceholderValue { get; set; }
        public bool IsInCellEditingEnabled { get; set; }
        public bool AlwaysShowTextBox { get; set; }
        public bool CommitOnContentChanged { get; set; }
        public bool IsButtonHighlightedOnMouseOver { get; set; }
        public bool IsDefaultForType { get; set; }
        public Style EditorStyle { get; set; }

        public Style GetEditorStyle(FrameworkElement element) { return EditorStyle; }
    }

    public class DialogWindowEditorSettings : EditorSettings
    {
        public DialogWindowEditorSettings()
        {
            WindowWidth = double.NaN;
            WindowHeight = double.NaN;
        }

        public bool CreateNewIfNull { get; set; }
        public string DialogWindowTitle { get; set; }
        public Style DialogWindowStyle { get; set; }
        public DataTemplate DialogWindowContentTemplate { get; set; }
        public BindingBase WindowContentBinding { get; set; }
        public double WindowWidth { get; set; }
        public double WindowHeight { get; set; }
    }

    public static class EditorSettingsFactory
    {
        public static EditorSettings GetSettings(PropertyDescriptor property)
        {
            var settings = GetSettings(property.PropertyType);
            settings.IsInCellEditingEnabled = !property.IsReadOnly;
            return settings;
        }

        public static EditorSettings GetSettings(Type type)
        {
            return new EditorSettings { PropertyType = type, IsDefaultForType = true };
        }
    }

    public class RowValidationError
    {
        public RowValidationError(object errorContent, ValidationRule ruleInError)
        {
            ErrorContent = errorContent;
            RuleInError = ruleInError;
        }

        public object ErrorContent { get; private set; }
        public ValidationRule RuleInError { get; private set; }
    }

    public class VirtualizingItemWrapper : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        public bool IsLoading { get; private set; }
        public object Item { get; private set; }
    }

    public class VirtualizingCollection : ObservableCollection<object>
    {
        public void ReleaseItem(object item) { }
    }

    public class ProposedPropertyValue
    {
        public ProposedPropertyValue(object value, string propertyPath)
        {
            Value = value;
            PropertyPath = propertyPath;
        }

        public object Value { get; private set; }
        public string PropertyPath { get; private set; }
    }

    public class ProposedValueCollection : Collection<ProposedPropertyValue>
    {
        public ProposedValueCollection(object item) { Item = item; }
        public object Item { get; private set; }
    }

    public class ProposedCellValue
    {
        public ProposedCellValue(object value, ColumnDefinition column)
        {
            Value = value;
            Column = column;
        }

        public object Value { get; private set; }
        public ColumnDefinition Column { get; private set; }
    }

    public class ProposedCellValueCollection : Collection<ProposedCellValue>
    {
        public ProposedCellValueCollection(object item) { Item = item; }
        public object Item { get; private set; }
    }

    public struct PropertySource
    {
        public BaseValueSource BaseValueSource;

        public static implicit operator PropertySource(ValueSource source)
        {
            return new PropertySource { BaseValueSource = source.BaseValueSource };
        }
    }
}
