/*
 * Implements a table row control that sits between a tabular parent control and its cells. The
 * parent connects a row to a data item, which may be a virtualizing wrapper that is still loading.
 * The row then fills its cell panel from the parent's column definitions and reflects selection,
 * editing and validation in dependency properties and visual states. Cells report commits,
 * dirtiness, selection and editing through bubbling routed events, which static class handlers
 * send back to the owning row; the row drives the item collection's edit and add transactions
 * either per cell or, with by-row editing, per row. Keyboard and mouse handlers turn input into
 * cell or row navigation, click selection and drag selection with auto-scroll. Connect, or
 * TemporaryConnect inside a BeginTemporaryConnectionSequence scope, comes before use, and
 * Disconnect releases the item and clears per-item state so the control can be reused.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace DevComponents.WPF.Controls
{
    #region State groups

    // The selection state names listed here are targets of GoToSelectionState, which passes a
    // RowSelectionState enum name straight to the VisualStateManager; the highlighted pair is
    // driven by IsHighlighted.
    [TemplateVisualState(GroupName = "SelectionStates", Name = "CellSelectedInactive")]
    [TemplateVisualState(GroupName = "SelectionStates", Name = "CellSelectedWithin")]
    [TemplateVisualState(GroupName = "SelectionStates", Name = "Selected")]
    [DesignTimeVisible(false)]
    [TemplateVisualState(GroupName = "HighlightedStates", Name = "IsHighlighted")]
    [TemplateVisualState(GroupName = "HighlightedStates", Name = "NotHighlighted")]
    [TemplateVisualState(GroupName = "SelectionStates", Name = "Unselected")]
    [TemplateVisualState(GroupName = "SelectionStates", Name = "SelectedInactive")]

    #endregion State groups
    public class AdvRowControl : Control
    {
        #region Events


        public event RoutedEventHandler Unselected
        {
            add { AddHandler(UnselectedEvent, value); }
            remove { RemoveHandler(UnselectedEvent, value); }
        }

        public event RoutedEventHandler Selected
        {
            add { AddHandler(SelectedEvent, value); }
            remove { RemoveHandler(SelectedEvent, value); }
        }

        /// <summary>
        /// Raised by FireBeforeSelected from the IsSelected coerce callback; a handler that marks
        /// the args handled vetoes the selection.
        /// </summary>
        public event RoutedEventHandler BeforeSelected
        {
            add { AddHandler(BeforeSelectedEvent, value); }
            remove { RemoveHandler(BeforeSelectedEvent, value); }
        }

        public event RoutedEventHandler IsCellSelectedWithinChanged
        {
            add { AddHandler(IsCellSelectedWithinChangedEvent, value); }
            remove { RemoveHandler(IsCellSelectedWithinChangedEvent, value); }
        }

        public event RoutedEventHandler PinChanged
        {
            add { AddHandler(PinChangedEvent, value); }
            remove { RemoveHandler(PinChangedEvent, value); }
        }

        public event RoutedEventHandler Connecting
        {
            add { AddHandler(ConnectingEvent, value); }
            remove { RemoveHandler(ConnectingEvent, value); }
        }

        public event RoutedEventHandler Disconnecting
        {
            add { AddHandler(DisconnectingEvent, value); }
            remove { RemoveHandler(DisconnectingEvent, value); }
        }

        public event RoutedEventHandler IsDirtyChanged
        {
            add { AddHandler(IsDirtyChangedEvent, value); }
            remove { RemoveHandler(IsDirtyChangedEvent, value); }
        }

        #endregion

        #region Control Properties

        /// <summary>
        /// Set from GetEffectiveCellDefinitions by ConnectCells, or by the Cells getter for
        /// temporary rows, and reset to null by Disconnect; navigation and AreCellsSelectable read
        /// it, so it is null while the row has no columns.
        /// </summary>
        public ColumnDefinitionCollection CellDefinitions
        {
            get;
            protected set;
        }

        /// <summary>
        /// Returns null while the row has no ParentTable, so callers must handle a row that is not
        /// connected.
        /// </summary>
        public virtual ColumnsPresenter CellsColumnsPresenter
        {
            get
            {
                return
                    ParentTable != null
                        ? ParentTable.ColumnsPresenter
                        : null;
            }
        }

        /// <summary>
        /// Holds the connected data item; while a virtualizing wrapper is still loading this is the
        /// wrapper itself, and it becomes the unwrapped item once loading finishes.
        /// </summary>
        public object Item
        {
            get;
            internal set;
        }

        public bool HasCells
        {
            get { return CellDefinitions != null && CellDefinitions.Count > 0; }
        }

        /// <summary>
        /// A temporarily connected row has no template-supplied panel, so the first read builds a
        /// standalone AdvCellPanel, adds it as a logical child and connects it to the effective
        /// column definitions; later reads reuse it. Without a panel the result is empty, so loops
        /// over Cells do nothing on a row without columns.
        /// </summary>
        public IEnumerable<AdvCellControl> Cells
        {
            get
            {
                if (IsConnectedTemporarily && CellPanel == null)
                {
                    CellDefinitions = GetEffectiveCellDefinitions();
                    if (CellDefinitions != null && CellDefinitions.Count > 0)
                    {
                        CellPanel = new AdvCellPanel();
                        AddLogicalChild(CellPanel);
                        CellPanel.Connect(CellDefinitions);
                    }
                }

                return CellPanel != null ? CellPanel.Children.OfType<AdvCellControl>() : Enumerable.Empty<AdvCellControl>();
            }
        }

        /// <summary>
        /// True when any cell is in edit mode; the HasCells check avoids building the cell
        /// enumeration on a row without columns.
        /// </summary>
        public bool IsCellEditingWithin
        {
            get { return HasCells && Cells.Any(cell => cell.IsEditing); }
        }

        public AdvTabularControl ParentTable
        {
            get;
            internal set;
        }

        protected AdvCellPanel CellPanel
        {
            get;
            set;
        }

        public bool IsConnected
        {
            get;
            protected set;
        }

        /// <summary>
        /// Set by TemporaryConnect for rows used outside normal container generation; Disconnect
        /// reads it to know the row was added to the table's logical tree and must be removed.
        /// </summary>
        protected internal bool IsConnectedTemporarily
        {
            get;
            protected set;
        }

        /// <summary>
        /// Reference comparison with the collection view's new-item placeholder; for such a row the
        /// first dirty cell becomes an AddNewItem call instead of an item edit.
        /// </summary>
        public bool IsNewItemPlaceholderRow
        {
            get { return Item == System.Windows.Data.CollectionView.NewItemPlaceholder; }
        }

        /// <summary>
        /// Each read wraps the same backing collection in a new read-only view, so a view obtained
        /// earlier still sees later changes made by Validate.
        /// </summary>
        public ReadOnlyObservableCollection<RowValidationError> ValidationErrors
        {
            get
            {
                return
                    new ReadOnlyObservableCollection<RowValidationError>(ValidationErrorsCollection);
            }
        }

        internal virtual IItemsHost ItemOwner
        {
            get { return ParentTable; }
        }

        /// <summary>
        /// Created on first use; code that should not create it reads the _ValidationErrors field
        /// directly and checks for null.
        /// </summary>
        protected ObservableCollection<RowValidationError> ValidationErrorsCollection
        {
            get { return _ValidationErrors ?? (_ValidationErrors = new ObservableCollection<RowValidationError>()); }
        }

        /// <summary>
        /// The setter acts only on a real change: entering loading calls OnDataLoading and leaving
        /// it calls OnDataLoaded, so Disconnect setting false on an already loaded row does
        /// nothing.
        /// </summary>
        protected bool IsDataLoading
        {
            get { return _IsDataLoading; }

            private set
            {
                if (value == _IsDataLoading)
                    return;

                _IsDataLoading = value;
                if (_IsDataLoading)
                    OnDataLoading();
                else
                    OnDataLoaded();
            }
        }

        #endregion
        #region Control Dependency Properties

        public int AlternationIndex
        {
            get
            {
                return (int)GetValue(AlternationIndexProperty);
            }
            set
            {
                SetValue(AlternationIndexProperty, value);
            }
        }

        public ClickMode ClickMode
        {
            get
            {
                return (ClickMode)GetValue(ClickModeProperty);
            }
            set
            {
                SetValue(ClickModeProperty, value);
            }
        }

        /// <summary>
        /// SetCurrentValue leaves a binding made by EnsureInheritedProperties in place, so the row
        /// keeps following the table after this setter is used.
        /// </summary>
        public ValidationErrorNotificationType ErrorNotification
        {
            get
            {
                return (ValidationErrorNotificationType)GetValue(ErrorNotificationProperty);
            }
            set
            {
                SetCurrentValue(ErrorNotificationProperty, value);
            }
        }

        /// <summary>
        /// Written in this class by Validate; the read-only key keeps outside code from setting it
        /// through the property system.
        /// </summary>
        public bool HasError
        {
            get { return (bool)GetValue(HasErrorProperty); }
            protected set { SetValue(_HasErrorPropertyKey, value); }
        }

        /// <summary>
        /// Unlike the SetCurrentValue setters, SetValue replaces any binding made by
        /// EnsureInheritedProperties, so once assigned the row stops following the table's value.
        /// </summary>
        public Brush HorizontalGridLineBrush
        {
            get
            {
                return (Brush)GetValue(HorizontalGridLineBrushProperty);
            }
            set
            {
                SetValue(HorizontalGridLineBrushProperty, value);
            }
        }

        public double HorizontalGridLineHeight
        {
            get
            {
                return (double)GetValue(HorizontalGridLineHeightProperty);
            }
            set
            {
                SetValue(HorizontalGridLineHeightProperty, value);
            }
        }

        public bool IsByRowEditingEnabled
        {
            get
            {
                return (bool)GetValue(IsByRowEditingEnabledProperty);
            }
            set
            {
                SetCurrentValue(IsByRowEditingEnabledProperty, value);
            }
        }

        /// <summary>
        /// Set by the cell selection handlers and cleared by Disconnect; each change runs
        /// HandleIsCellSelectedWithinChanged, which refreshes the visual state and raises
        /// IsCellSelectedWithinChanged.
        /// </summary>
        public bool IsCellSelectedWithin
        {
            get { return (bool)GetValue(IsCellSelectedWithinProperty); }
            internal set { SetValue(IsCellSelectedWithinPropertyKey, value); }
        }

        /// <summary>
        /// With by-row editing this marks cell changes held by the row but not yet committed to the
        /// item; a change to false also resets _CellEditHasBeenCommitted through
        /// HandleIsDirtyChanged.
        /// </summary>
        public bool IsDirty
        {
            get { return (bool)GetValue(IsDirtyProperty); }
            protected set { SetValue(_IsDirtyPropertyKey, value); }
        }

        /// <summary>
        /// Row-level edit mode used by by-row editing; set when a cell starts editing or becomes
        /// dirty, and cleared by a row commit with exitEditingMode or by a row cancel.
        /// </summary>
        public bool IsEditing
        {
            get { return (bool)GetValue(IsEditingProperty); }
            protected set { SetValue(_IsEditingPropertyKey, value); }
        }

        public bool IsHighlighted
        {
            get
            {
                return (bool)GetValue(IsHighlightedProperty);
            }
            set
            {
                SetValue(IsHighlightedProperty, value);
            }
        }

        /// <summary>
        /// Writes pass through the coerce callback registered in the static constructor, so setting
        /// true can leave the value false when a BeforeSelected handler vetoes it.
        /// </summary>
        public bool IsSelected
        {
            get { return (bool)GetValue(IsSelectedProperty); }
            set { SetValue(IsSelectedProperty, value); }
        }

        public bool IsSelectable
        {
            get { return (bool)GetValue(IsSelectableProperty); }
            set { SetValue(IsSelectableProperty, value); }
        }

        public RowPin Pin
        {
            get
            {
                return (RowPin)GetValue(PinProperty);
            }
            set
            {
                SetCurrentValue(PinProperty, value);
            }
        }

        public bool KeepKeyboardFocusWhenHasError
        {
            get
            {
                return (bool)GetValue(KeepKeyboardFocusWhenHasErrorProperty);
            }
            set
            {
                SetCurrentValue(KeepKeyboardFocusWhenHasErrorProperty, value);
            }
        }

        [Browsable(true)]
        [Category("Behavior")]
        [Description("Determines whether the item should be selected in the case where the mouse down event is marked as Handled at the time it is recieved.")]
        public bool SelectOnHandledMouseEvent
        {
            get { return (bool)GetValue(SelectOnHandledMouseEventProperty); }
            set { SetValue(SelectOnHandledMouseEventProperty, value); }
        }

        /// <summary>
        /// Also set with SetValue, which replaces the binding to the table's
        /// ShowHorizontalGridLines once a value is assigned here.
        /// </summary>
        public bool ShowHorizontalGridLine
        {
            get
            {
                return (bool)GetValue(ShowHorizontalGridLineProperty);
            }
            set
            {
                SetValue(ShowHorizontalGridLineProperty, value);
            }
        }

        /// <summary>
        /// When left null, Validate falls back to the table's RowValidationRules.
        /// </summary>
        public IList<ValidationRule> ValidationRules
        {
            get
            {
                return (IList<ValidationRule>) GetValue(ValidationRulesProperty);
            }
            set
            {
                SetCurrentValue(ValidationRulesProperty, value);
            }
        }

        #endregion

        /// <summary>
        /// Records that the template exists so ConnectCells does not apply it again, then moves to
        /// the current selection state, which needs the template's visual states.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            _IsTemplateApplied = true;

            GoToSelectionState();
        }

        /// <summary>
        /// Only the top StackingHeight of the row counts as a hit; a point below that height
        /// returns null, so the row is not hit there.
        /// </summary>
        protected override HitTestResult HitTestCore(PointHitTestParameters hitTestParameters)
        {
            if (!HitTestRow(hitTestParameters.HitPoint))
            {
                return null;
            }

            return new PointHitTestResult(this, hitTestParameters.HitPoint);
        }

        /// <summary>
        /// Geometry hit tests use a rectangle ActualWidth wide and StackingHeight tall, matching
        /// the point test; any intersection reports the row without computing the exact
        /// intersection detail.
        /// </summary>
        protected override GeometryHitTestResult HitTestCore(GeometryHitTestParameters hitTestParameters)
        {
            var region = hitTestParameters.HitGeometry.Bounds;
            var boundsRect = new Rect(new Size(ActualWidth, StackingHeight));
            if (!region.IntersectsWith(boundsRect))
            {
                return null;
            }

            return new GeometryHitTestResult(this, IntersectionDetail.NotCalculated);
        }

        /// <summary>
        /// Leaving the row drops the hot-track highlight and forgets a click postponed for drag and
        /// drop, so a later mouse up is not treated as that deferred click.
        /// </summary>
        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);
            IsHighlighted = false;
            _PostponeSelectionForDragDrop = false;
        }

        /// <summary>
        /// Entering with the left button held starts a drag selection from this row, but only for
        /// row selection in Extended mode with more than one item, no edit in progress, the table
        /// not acting as a drag source, and the pointer inside the row's hit area.
        /// </summary>
        protected override void OnMouseEnter(MouseEventArgs e)
        {
            base.OnMouseEnter(e);
            if (e.LeftButton == MouseButtonState.Pressed &&
                IsSelectableInternal && ParentTable.SelectionMode == SelectionMode.Extended &&
                ParentTable.Items.Count > 1 && !ParentTable.IsEditingWithin
                && !DragDrop.GetIsDragSource(ParentTable) && HitTestRow(e.GetPosition(this)))
            {
                ExtendSelection(e, this);
            }
        }

        /// <summary>
        /// Hot tracking: while the left button is up, the row is highlighted when it is selectable,
        /// not selected, the table has HotTrack on, and the pointer is within the hit area.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (ParentTable == null)
                return;
            if (e.LeftButton != MouseButtonState.Pressed)
            {
                IsHighlighted = IsSelectableInternal && !IsSelected && ParentTable.HotTrack &&
                                HitTestRow(e.GetPosition(this));
            }
        }

        /// <summary>
        /// Releasing capture here ends a drag selection, because SelectionExtenderHelper unhooks
        /// its handlers on LostMouseCapture.
        /// </summary>
        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            ReleaseMouseCapture();
            base.OnMouseUp(e);
        }

        /// <summary>
        /// Re-raises the received GotFocus args from this row in place of calling the base handler.
        /// </summary>
        protected override void OnGotFocus(RoutedEventArgs e)
        {
            RaiseEvent(e);
        }

        /// <summary>
        /// Acts only when KeepKeyboardFocusWhenHasErrorInternal holds. Focus moving to nothing, to
        /// this row or a descendant, or while a context menu is open within the row is ignored.
        /// Otherwise the row edit is committed, and if errors remain and the new target is inside
        /// the table, the focus change is cancelled so the user stays on the row. Focus leaving the
        /// table entirely is allowed even with errors.
        /// </summary>
        protected override void OnPreviewLostKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnPreviewLostKeyboardFocus(e);

            if (!KeepKeyboardFocusWhenHasErrorInternal)
                return;

            var newFocus = e.NewFocus as UIElement;
            if (newFocus == null || newFocus == this || newFocus.IsDescendantOf(this) || this.IsContextMenuOpenWithin())
                return;

            // A target whose nearest AdvRowControl found by GetVisualParent is this row also
            // counts as staying within the row.
            if (newFocus.GetVisualParent<AdvRowControl>(null, true) == this)
                return;

            CommitEdit(DataGridEditingUnit.Row, true);

            if (HasError && newFocus.IsDescendantOf(ParentTable))
                e.Handled = true;
        }

        protected override void OnIsKeyboardFocusWithinChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnIsKeyboardFocusWithinChanged(e);

            // When focus leaves a row with uncommitted by-row edits, the row edit is committed.
            // exitEditingMode is false only when the window exists but is inactive, so switching
            // to another application keeps the row in edit mode, while moving focus elsewhere in
            // an active window ends it.
            if (IsKeyboardFocusWithin == false && IsEditing && IsDirty && this.IsContextMenuOpenWithin() == false)
            {
                Window window = Window.GetWindow(this);
                // Window will be null if it is not active or if only:
                // ContextMenu is hosted in a segregated Window and this
                // is called as a result of opening the ContextMenu
                CommitEdit(true, false, window == null || window.IsActive);
            }
        }

        /// <summary>
        /// Return commits an edit or toggles selection in Multiple mode; F2 begins editing the
        /// focused cell; Escape cancels; arrows move between cells and rows, with Shift alone
        /// extending selection; Tab variants move along the table's tab navigation modes.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Return:
                    if (IsEditing || IsCellEditingWithin)
                    {
                        // Cell-level commit: cell changes are written and validated, but the row
                        // edit stays open.
                        CommitEdit(true);
                        e.Handled = true;
                    }
                    else if (IsSelectableInternal && ParentTable.SelectionMode == SelectionMode.Multiple)
                    {
                        IsSelected = !IsSelected;
                        e.Handled = true;
                    }
                    break;
                case Key.F2:
                    // F2 counts as handled only when a focused, editable cell actually entered
                    // edit mode.
                    e.Handled = BeginEdit();
                    break;
                case Key.Escape:
                    if (IsEditing || IsCellEditingWithin)
                    {
                        CancelEdit();
                        e.Handled = true;
                    }
                    break;
                // Shift alone requests extended selection; the key is marked handled even when
                // there is nowhere to move.
                case Key.Right:
                    NavigateRight(KeyboardNavigation.GetDirectionalNavigation(ParentTable), true,
                                  Keyboard.Modifiers == ModifierKeys.Shift);
                    e.Handled = true;
                    break;
                case Key.Left:
                    NavigateLeft(KeyboardNavigation.GetDirectionalNavigation(ParentTable), true,
                                 Keyboard.Modifiers == ModifierKeys.Shift);
                    e.Handled = true;
                    break;
                case Key.Down:
                    NavigateDown(KeyboardNavigation.GetDirectionalNavigation(ParentTable), true,
                                 Keyboard.Modifiers == ModifierKeys.Shift);
                    e.Handled = true;
                    break;
                case Key.Up:
                    NavigateUp(KeyboardNavigation.GetDirectionalNavigation(ParentTable), true,
                               Keyboard.Modifiers == ModifierKeys.Shift);
                    e.Handled = true;
                    break;
                // Ctrl+Shift+Tab and Shift+Tab move back, Ctrl+Tab and Tab move forward, using the
                // table's control-tab or tab navigation mode; afterwards e.Handled is set to true
                // whatever the navigation returned.
                case Key.Tab:
                    switch (Keyboard.Modifiers)
                    {
                        case (ModifierKeys.Shift | ModifierKeys.Control):
                            e.Handled = NavigateLeft(KeyboardNavigation.GetControlTabNavigation(ParentTable), true, false);
                            break;
                        case ModifierKeys.Shift:
                            e.Handled = NavigateLeft(KeyboardNavigation.GetTabNavigation(ParentTable), true, false);
                            break;
                        case ModifierKeys.Control:
                            e.Handled = NavigateRight(KeyboardNavigation.GetControlTabNavigation(ParentTable), true, false);
                            break;
                        default:
                            e.Handled = NavigateRight(KeyboardNavigation.GetTabNavigation(ParentTable), true, false);
                            break;
                    }

                    e.Handled = true;
                    break;
            }
        }

        /// <summary>
        /// Returns the table's active cell only when this row is the table's active row and has
        /// cells, otherwise null.
        /// </summary>
        public AdvCellControl GetActiveCell()
        {
            return
                HasCells && ParentTable.ActiveItemHelper.ActiveRow == this
                    ? ParentTable.ActiveItemHelper.ActiveCell
                    : null;
        }

        /// <summary>
        /// Edits the cell holding keyboard focus; returns false without an item, without such a
        /// cell, or when that cell is not editable. With by-row editing the row enters IsEditing
        /// before the cell begins, so cell events already see the row editing.
        /// </summary>
        public virtual bool BeginEdit()
        {
            if (Item == null)
                return false;

            AdvCellControl cell = Cells.SingleOrDefault(c => c.IsKeyboardFocusWithin);
            if (cell == null)
                return false;
            if (cell.IsEditable == false)
                return false;

            if (IsByRowEditingEnabled && IsEditing == false)
                IsEditing = true;

            return cell.BeginEdit(null);
        }

        /// <summary>
        /// Cancels the editing cell, and cancels the row edit only when that cell held no dirty
        /// changes. With by-row editing, a first Escape drops a dirty cell's changes and a second
        /// Escape, when the editing cell is clean, reverts the whole row.
        /// </summary>
        public virtual void CancelEdit()
        {
            CancelEdit(false, false);
        }

        /// <summary>
        /// Cell cancels only the editing cell and keeps the row edit; Row reverts the row as well.
        /// </summary>
        public virtual void CancelEdit(DataGridEditingUnit editingUnit)
        {
            if (editingUnit == DataGridEditingUnit.Cell)
            {
                CancelEdit(false, true);
            }
            else
            {
                // DataGridEditingUnit.Row
                CancelEdit(true, false);
            }
        }

        /// <summary>
        /// Commits at cell level; the private CommitEdit overload holds the validation and row
        /// rules.
        /// </summary>
        public virtual bool CommitEdit(bool exitEditingMode)
        {
            return CommitEdit(DataGridEditingUnit.Cell, exitEditingMode);
        }

        /// <summary>
        /// Cell commits the cells and validates but leaves the row edit open; Row commits the cells
        /// and then, if validation passes, the row edit.
        /// </summary>
        public virtual bool CommitEdit(DataGridEditingUnit editingUnit, bool exitEditingMode)
        {
            return editingUnit == DataGridEditingUnit.Cell
                       ? CommitEdit(false, true, exitEditingMode)
                       : CommitEdit(true, false, exitEditingMode);
        }

        /// <summary>Gets the cell for a given ColumnDefinition.</summary>
        /// <param name="definition">The definition for which to retrieve the associated
        /// Cell from this row.</param>
        /// <returns>The cell associated with the given ColumnDefinition, or null if no cells
        /// are associated with that definition.</returns>
        public AdvCellControl GetCell(ColumnDefinition definition)
        {
            // Matches by reference on CellDefinition; a null definition returns null without
            // scanning the cells.
            return definition == null ? null : Cells.FirstOrDefault(c => c.CellDefinition == definition);
        }

        /// <summary>
        /// Moves to the next focusable cell to the right; when the row has none left, or uses row
        /// selection, it moves to the next row down, entering at its first column. Returns true
        /// when focus moved or was held by an error, false when there is no next row.
        /// </summary>
        public virtual bool NavigateRight(KeyboardNavigationMode navigationMode, bool updateSelection,
                                          bool shouldDoExtendedSelection)
        {
            bool navigated = true;

            if (AreCellsSelectable)
            {
                ColumnDefinition[] columns = CellDefinitions.PinOrderedVisibleColumns.ToArray();
                int columnsLen = columns.Length;

                // Starts one past the focused column, or at 0 with none focused. Example: with 4
                // visible columns and focus on index 3 the start is 4; a clean row then moves on
                // to the next row, but a dirty row wraps to index 0, so Tab keeps cycling inside
                // the row until its edit is committed.
                int focusedColumnIndex = CellDefinitions.FocusedColumn != null
                                             ? (columns.IndexOf(CellDefinitions.FocusedColumn) + 1)
                                             : 0;
                if (focusedColumnIndex >= columnsLen && IsDirty)
                    focusedColumnIndex = 0;

                // CellPanel.GetCell is called with true for each column in turn and non-focusable
                // cells are skipped; navigated becomes false once a cell of this row takes focus,
                // meaning no row change is needed.
                while (focusedColumnIndex < columnsLen)
                {
                    AdvCellControl currentCell = CellPanel.GetCell(columns[focusedColumnIndex], true);
                    if (currentCell.Focusable)
                    {
                        NavigateTo(currentCell, updateSelection, shouldDoExtendedSelection);
                        navigated = false;
                        break;
                    }

                    focusedColumnIndex++;
                    if (IsDirty && focusedColumnIndex >= columnsLen)
                        focusedColumnIndex = 0;
                }
            }
            else
            {
                // Without cell selection, leaving the row commits a row edit first; an error keeps
                // focus here and still reports the key as handled.
                if (IsEditing)
                    CommitEdit(DataGridEditingUnit.Row, true);
                if (HasError)
                    return true;
            }

            if (navigated == false)
                return true;

            // Moving past the last cell continues on the row below, which NavigateTo enters at
            // column 0.
            var nextRow = ParentTable.GetNextRowForKeyboardNavigation(this, NavigationDirection.Down, navigationMode);
            if (nextRow != null)
            {
                nextRow.NavigateTo(NavigationDirection.Right, updateSelection, shouldDoExtendedSelection);
            }
            return nextRow != null;
        }

        /// <summary>
        /// Mirrors NavigateRight: starts one column left of the focused one or at the last column,
        /// wraps to the last column in a dirty row, and otherwise continues on the row above,
        /// entering at its last column.
        /// </summary>
        public virtual bool NavigateLeft(KeyboardNavigationMode navigationMode, bool updateSelection,
                                         bool shouldDoExtendedSelection)
        {
            bool navigated = true;

            if (AreCellsSelectable)
            {
                ColumnDefinition[] columns = CellDefinitions.PinOrderedVisibleColumns.ToArray();
                int columnsLen = columns.Length;
                int focusedColumnIndex = CellDefinitions.FocusedColumn != null
                                             ? (columns.IndexOf(CellDefinitions.FocusedColumn) - 1)
                                             : (columnsLen - 1);
                if (focusedColumnIndex < 0 && IsDirty)
                    focusedColumnIndex = columnsLen - 1;

                while (focusedColumnIndex >= 0)
                {
                    AdvCellControl currentCell = CellPanel.GetCell(columns[focusedColumnIndex], true);
                    if (currentCell.Focusable)
                    {
                        NavigateTo(currentCell, updateSelection, shouldDoExtendedSelection);
                        navigated = false;
                        break;
                    }

                    focusedColumnIndex--;
                    if (focusedColumnIndex < 0 && IsDirty)
                        focusedColumnIndex = columnsLen - 1;
                }
            }
            else
            {
                if (IsEditing)
                    CommitEdit(DataGridEditingUnit.Row, true);
                if (HasError)
                    return true;
            }

            if (navigated == false)
                return true;

            var nextRow = ParentTable.GetNextRowForKeyboardNavigation(this, NavigationDirection.Up, navigationMode);
            if (nextRow != null)
            {
                nextRow.NavigateTo(NavigationDirection.Left, updateSelection, shouldDoExtendedSelection);
            }
            return nextRow != null;
        }

        /// <summary>
        /// Commits a row edit before leaving, and any error keeps the row current. A target equal
        /// to this row is ignored, so the method returns false at the top edge.
        /// </summary>
        public virtual bool NavigateUp(KeyboardNavigationMode navigationMode, bool updateSelection,
                                       bool shouldDoExtendedSelection)
        {
            if (IsEditing)
                CommitEdit(DataGridEditingUnit.Row, true);
            if (HasError)
                return true;

            AdvRowControl tableRowControl = ParentTable.GetNextRowForKeyboardNavigation(this, NavigationDirection.Up, navigationMode);
            if (tableRowControl != null && tableRowControl != this)
            {
                tableRowControl.NavigateTo(NavigationDirection.Up, updateSelection, shouldDoExtendedSelection);
                return true;
            }
            return false;
        }

        /// <summary>
        /// An error blocks leaving only when KeepKeyboardFocusWhenHasErrorInternal holds; otherwise
        /// the row below is entered at the table's focused column.
        /// </summary>
        public virtual bool NavigateDown(KeyboardNavigationMode navigationMode, bool updateSelection,
                                         bool shouldDoExtendedSelection)
        {
            if (IsEditing)
                CommitEdit(DataGridEditingUnit.Row, true);
            if (HasError && KeepKeyboardFocusWhenHasErrorInternal)
                return true;

            AdvRowControl tableRowControl = ParentTable.GetNextRowForKeyboardNavigation(this, NavigationDirection.Down, navigationMode);
            if (tableRowControl != null && tableRowControl != this)
            {
                tableRowControl.NavigateTo(NavigationDirection.Down, updateSelection, shouldDoExtendedSelection);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Factory for this row's cells; a derived row can override it to return a different cell
        /// type for a column.
        /// </summary>
        protected internal virtual AdvCellControl CreateCell(ColumnDefinition column)
        {
            return new AdvCellControl();
        }

        /// <summary>
        /// Binds this container to an item. A VirtualizingItemWrapper that is still loading stays
        /// as Item while the row listens for its IsLoading change; a loaded wrapper is unwrapped. A
        /// loaded item becomes the DataContext and IsSelected is reconciled with the table, then
        /// the selection visual state is applied.
        /// </summary>
        protected internal virtual void Connect(AdvTabularControl parentTable, object item)
        {
            // ensure disconnected, necessary for proper cleanup in some recycling scenarios
            if (IsConnected)
                Disconnect(true);

            ParentTable = parentTable;

            VirtualizingItemWrapper itemWrapper = item as VirtualizingItemWrapper;
            if (itemWrapper != null)
            {
                if (itemWrapper.IsLoading)
                {
                    Item = item;
                    itemWrapper.PropertyChanged += HandleVirtualizingItemWrapperPropertyChanged;
                    IsDataLoading = true;
                }
                else
                {
                    Item = itemWrapper.Item;
                    // This sets the DataContext of the item that has already loaded.
                    SetValue(DataContextProperty, Item);
                }
            }
            else
            {
                Item = item;
            }

            // Clearing DataContext keeps bindings from reading the loading wrapper; the real item
            // is assigned later by HandleVirtualizingItemWrapperPropertyChanged.
            if (IsDataLoading)
            {
                DataContext = null;
                VisualStateManager.GoToState(this, "DataLoading", true);
            }
            else if (Item != this)
            {
                // When Item is the row itself, setting DataContext and reconciling selection are
                // skipped.
                SetValue(DataContextProperty, Item);
                ResolveIsSelectedOnConnection(Item);
            }

            GoToSelectionState();
        }

        /// <summary>
        /// Lightweight connect for rows used outside normal container generation. It needs an open
        /// BeginTemporaryConnectionSequence scope, which records the row so it is disconnected when
        /// the scope ends. A row reused within the scope first drops its previous DataContext and
        /// IsSelected values; cells are built lazily by the Cells getter.
        /// </summary>
        protected internal virtual void TemporaryConnect(AdvTabularControl parentTable, object item, bool addToLogicalTree = true)
        {
            if (_TemporarilyConnectedInstanceHandler == null)
                throw new InvalidOperationException("Must call BeginTemporaryConnectionSequence before calling MinimalConnect.");

            _TemporarilyConnectedInstanceHandler.RegisterInstance(this);

            if (IsConnectedTemporarily)
            {
                ClearValue(DataContextProperty);
                ClearValue(IsSelectedProperty);
            }

            if (addToLogicalTree)
            {
                parentTable.AddLogicalChildInternal(this);
            }

            ParentTable = parentTable;
            Item = item;
            if (item != this)
                SetValue(DataContextProperty, item);

            ResolveIsSelectedOnConnection(item);

            IsConnectedTemporarily = true;
        }

        /// <summary>
        /// Returns the row to an unbound state for reuse. It leaves the logical tree if temporarily
        /// connected; when the table's ItemsSource is a VirtualizingCollection, it stops listening
        /// to the wrapper and releases the item. It then disconnects the cells and clears loading,
        /// commit, selection and alternation state. Item and CellDefinitions are nulled last
        /// because the release and the cell disconnect still use them.
        /// </summary>
        protected internal virtual void Disconnect(bool isConnecting)
        {
            IsConnected = false;

            if (IsConnectedTemporarily)
                ParentTable.RemoveLogicalChildInternal(this);
            IsConnectedTemporarily = false;

            VirtualizingCollection vc = ParentTable != null ? ParentTable.ItemsSource as VirtualizingCollection : null;
            if (vc != null)
            {
                VirtualizingItemWrapper itemWrapper = Item as VirtualizingItemWrapper;
                if (itemWrapper != null)
                    itemWrapper.PropertyChanged -= HandleVirtualizingItemWrapperPropertyChanged;

                vc.ReleaseItem(Item);
            }

            if (CellPanel != null && CellDefinitions != null)
            {
                CellPanel.Disconnect(CellDefinitions);
            }

            IsDataLoading = false;
            _CellEditHasBeenCommitted = false;

            ClearValue(IsSelectedProperty);
            ClearValue(IsCellSelectedWithinPropertyKey);
            ClearValue(AlternationIndexProperty);

            // Moving focus to the table before the item is dropped keeps keyboard focus from
            // staying on a row that is being reused.
            if (ParentTable != null && IsKeyboardFocusWithin)
                ParentTable.Focus();

            Item = null;
            CellDefinitions = null;
        }


        /// <summary>
        /// Returns null when a scope is already open, so a nested caller's using block shares the
        /// outer scope and only the outer disposal ends it.
        /// </summary>
        internal static IDisposable BeginTemporaryConnectionSequence()
        {
            if (_TemporarilyConnectedInstanceHandler != null)
                return null;
            return _TemporarilyConnectedInstanceHandler = new TemporarilyConnectedInstanceManager();
        }

        /// <summary>
        /// Adds a OneWay binding from the parent's named property only when IsUnsetValue reports no
        /// value on the row, so a value already set on the row takes precedence over the table.
        /// </summary>
        protected void EnsureInheritedProperty(DependencyProperty property, object parent, string parentProperty)
        {
            if (property.IsUnsetValue(this, true))
            {
                this.Bind(property, parent, parentProperty, BindingMode.OneWay, null, null,
                          UpdateSourceTrigger.Default, false, false, false, null);
            }
        }

        /// <summary>
        /// Maps row properties to table properties whose names differ in places, for example
        /// ShowHorizontalGridLine follows ShowHorizontalGridLines and KeepKeyboardFocusWhenHasError
        /// follows RowKeepsKeyboardFocusOnError.
        /// </summary>
        protected virtual void EnsureInheritedProperties(AdvTabularControl parentTable)
        {
            EnsureInheritedProperty(ShowHorizontalGridLineProperty, parentTable, "ShowHorizontalGridLines");
            EnsureInheritedProperty(HorizontalGridLineHeightProperty, parentTable, "HorizontalGridLineHeight");
            EnsureInheritedProperty(HorizontalGridLineBrushProperty, parentTable, "HorizontalGridLineBrush");
            EnsureInheritedProperty(ErrorNotificationProperty, parentTable, "ErrorNotification");
            EnsureInheritedProperty(IsByRowEditingEnabledProperty, parentTable, "IsByRowEditingEnabled");
            EnsureInheritedProperty(SelectOnHandledMouseEventProperty, parentTable, "SelectOnHandledMouseEvent");
            EnsureInheritedProperty(KeepKeyboardFocusWhenHasErrorProperty, parentTable, "RowKeepsKeyboardFocusOnError");

        }

        /// <summary>
        /// Clears the local values, including bindings added by EnsureInheritedProperties, so a
        /// reused row can be bound again to another table.
        /// </summary>
        protected virtual void ClearInheritedProperties()
        {
            ClearValue(ShowHorizontalGridLineProperty);
            ClearValue(HorizontalGridLineHeightProperty);
            ClearValue(HorizontalGridLineBrushProperty);
            ClearValue(ErrorNotificationProperty);
            ClearValue(IsByRowEditingEnabledProperty);
            ClearValue(SelectOnHandledMouseEventProperty);
            ClearValue(KeepKeyboardFocusWhenHasErrorProperty);
        }

        /// <summary>
        /// Hook for derived rows, called by the IsDataLoading setter when a virtualized item starts
        /// loading; OnDataLoaded below is its counterpart when loading ends.
        /// </summary>
        protected virtual void OnDataLoading()
        {
        }

        protected virtual void OnDataLoaded()
        {
        }

        /// <summary>
        /// These On methods each raise their bubbling routed event with this row as the source, so
        /// derived rows can override them to add behaviour around the event.
        /// </summary>
        protected virtual void OnSelected()
        {
            RaiseEvent(new RoutedEventArgs(SelectedEvent, this));
        }

        protected virtual void OnUnselected()
        {
            RaiseEvent(new RoutedEventArgs(UnselectedEvent, this));
        }

        /// <summary>
        /// Raises the caller's args so the caller can read Handled afterwards.
        /// </summary>
        protected void OnBeforeSelected(RoutedEventArgs args)
        {
            RaiseEvent(args);
        }

        protected virtual void OnIsCellSelectedWithinChanaged()
        {
            RaiseEvent(new RoutedEventArgs(IsCellSelectedWithinChangedEvent, this));
        }

        protected virtual void OnPinChanged()
        {
            RaiseEvent(new RoutedEventArgs(PinChangedEvent, this));
        }

        protected virtual void OnConnecting()
        {
            RaiseEvent(new RoutedEventArgs(ConnectingEvent, this));
        }

        protected virtual void OnDisconnecting()
        {
            RaiseEvent(new RoutedEventArgs(DisconnectingEvent, this));
        }

        protected virtual void OnIsDirtyChanged()
        {
            RaiseEvent(new RoutedEventArgs(IsDirtyChangedEvent, this));
        }

        #region Protected/Private Properties

        /// <summary>
        /// Row selection and cell selection exclude each other: the row itself is selectable only
        /// when its cells are not.
        /// </summary>
        protected internal virtual bool IsSelectableInternal
        {
            get
            {
                return IsSelectable && !AreCellsSelectable;
            }
        }

        /// <summary>
        /// Cell selection needs the row to be selectable, the table's CellSelectInternal setting,
        /// and column definitions.
        /// </summary>
        protected internal virtual bool AreCellsSelectable
        {
            get
            {
                return IsSelectable && ParentTable.CellSelectInternal && CellDefinitions != null;
            }
        }

        /// <summary>
        /// Uses the desired height, measuring with unbounded space first when the measure is stale;
        /// hit testing and auto-scroll treat it as the row's height.
        /// </summary>
        protected internal virtual double StackingHeight
        {
            get
            {
                if (IsMeasureValid)
                    return DesiredSize.Height;
                Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                return DesiredSize.Height;
            }
        }


        #endregion

        /// <summary>
        /// A point counts when its Y, relative to the row, is not below StackingHeight; X is not
        /// checked.
        /// </summary>
        protected internal virtual bool HitTestRow(Point point)
        {
            return point.Y <= StackingHeight;
        }

        /// <summary>
        /// This enters the row from outside. For Up and Down the table's focused column is kept,
        /// Left picks the last column, and Right picks column 0. If Focus fails right away, for
        /// example because the container is not ready, it is retried on the dispatcher.
        /// </summary>
        protected internal virtual void NavigateTo(NavigationDirection navigationDirection, bool updateSelection, bool shouldDoExtendedSelection)
        {
            // Row selection: in Extended mode Shift calls ParentTable.ExtendSelection and a plain
            // move clears the selection and selects this row; in Single mode the row is selected,
            // or the selection cleared when the row is not selectable; other modes leave selection
            // alone.
            if (AreCellsSelectable == false)
            {
                if (ParentTable.SelectionMode == SelectionMode.Extended)
                {
                    if (shouldDoExtendedSelection)
                    {
                        if (IsSelectable)
                            ParentTable.ExtendSelection(this);
                    }
                    else if (updateSelection)
                    {
                        ParentTable.ClearSelection();
                        if (IsSelectable)
                            IsSelected = true;
                    }
                }
                else if (ParentTable.SelectionMode == SelectionMode.Single)
                {
                    if (updateSelection)
                    {
                        if (IsSelectable)
                            IsSelected = true;
                        else
                            ParentTable.ClearSelection();
                    }
                }

                // Focus can fail before the container is ready, so a second attempt is queued on
                // the dispatcher.
                if (Focus() == false)
                    Dispatcher.BeginInvoke(Focus);
            }
            else
            {
                // Example: with 5 visible columns, Left enters at index 4, Right at 0, and Up or
                // Down at the index of the table's focused column, or 0 when no column is focused.
                ColumnDefinition[] columns = CellDefinitions.PinOrderedVisibleColumns.ToArray();
                int columnIndex = 0;
                if (navigationDirection == NavigationDirection.Up ||
                    navigationDirection == NavigationDirection.Down)
                {
                    if (CellDefinitions.FocusedColumn != null)
                        columnIndex = columns.IndexOf(CellDefinitions.FocusedColumn);
                }
                else if (navigationDirection == NavigationDirection.Left)
                {
                    columnIndex = columns.Length - 1;
                }

                AdvCellControl cellToFocus = CellPanel.GetCell(columns[columnIndex], true);
                NavigateTo(cellToFocus, updateSelection, shouldDoExtendedSelection);
            }
        }

        /// <summary>
        /// Applies selection to the cell with the same mode rules as the row version, then gives it
        /// keyboard focus, retrying through the dispatcher when focus did not land. BringIntoView
        /// is queued at ContextIdle, after layout, so a newly realised row has its size before
        /// scrolling to the cell's column.
        /// </summary>
        private void NavigateTo(AdvCellControl cell, bool updateSelection, bool shouldDoExtendedSelection)
        {
            if (cell.IsSelectable)
            {
                if (ParentTable.SelectionMode == SelectionMode.Extended)
                {
                    if (shouldDoExtendedSelection)
                    {
                        ParentTable.ExtendSelection(cell);
                    }
                    else if (updateSelection)
                    {
                        ParentTable.ClearSelection();
                        cell.IsSelected = true;
                    }
                }
                else if (ParentTable.SelectionMode == SelectionMode.Single)
                {
                    if (updateSelection)
                        cell.IsSelected = true;
                }

            }

            Keyboard.Focus(cell);

            if (cell.IsKeyboardFocusWithin == false)
                Dispatcher.BeginInvoke(Keyboard.Focus, cell);

            Dispatcher.BeginInvoke(
                (Func<ColumnDefinition, double>) ParentTable.BringIntoView,
                DispatcherPriority.ContextIdle,
                cell.CellDefinition);
        }

        /// <summary>
        /// A derived row can supply its own column set; the base returns the table's column
        /// definitions, or null without a table.
        /// </summary>
        protected internal virtual ColumnDefinitionCollection GetEffectiveCellDefinitions()
        {
            return ParentTable == null ? null : ParentTable.ColumnDefinitions;
        }

        /// <summary>
        /// Applies the template if needed so the CellPanel template part exists, then connects the
        /// panel to the effective columns. With no columns an existing panel is emptied and
        /// collapsed.
        /// </summary>
        protected void ConnectCells()
        {
            if (!_IsTemplateApplied)
                ApplyTemplate();

            CellDefinitions = GetEffectiveCellDefinitions();
            if (CellDefinitions != null)
            {
                if (CellPanel == null)
                    CellPanel = GetTemplateChild("CellPanel") as AdvCellPanel;
                if (CellPanel != null)
                {
                    CellPanel.Visibility = Visibility.Visible;
                    CellPanel.Connect(CellDefinitions);
                }
            }
            else if (CellPanel != null)
            {
                // If this row transitions from being connected to being disconnected,
                // we must ensure that the CellPanel is empty.
                CellPanel.Clear();
                CellPanel.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Merges cell, editor and row-rule errors into ValidationErrorsCollection, sets HasError,
        /// updates the error adorner, and returns true when no errors remain.
        /// </summary>
        protected internal virtual bool Validate()
        {
            // When cells perform validation via their content and the content fails validation, they
            // don't remove any data from the source object. This is problematic with a new item, because
            // it isn't in the collection yet and thus there is no associated UI to indicate a validation
            // error (no field label or row header to annotate). In this case, we update the affected source
            // such that the values are available for use during the witholding of new item addition.
            if (Item == ItemOwner.Items.CurrentAddItem)
            {
                // Only bindings without errors push their value, so content that failed validation
                // does not reach the source.
                foreach (AdvCellControl cell in Cells)
                {
                    BindingExpression bindingExpression = cell.GetBindingExpression(ContentControl.ContentProperty);
                    if (bindingExpression != null && bindingExpression.HasError == false)
                        bindingExpression.UpdateSource();
                }
            }

            // 1. Accumulate validation errors. Include any editor errors.
            var errors = new List<RowValidationError>();
            foreach (AdvCellControl cell in Cells)
            {
                ReadOnlyObservableCollection<ValidationError> cellErrors = Validation.GetErrors(cell);
                // Only the first error of each cell and of each editor is kept, so a cell failing
                // three rules adds one row error.
                if (cellErrors.Count > 0)
                    errors.Add(new RowValidationError(cellErrors[0].ErrorContent, cellErrors[0].RuleInError));

                if (cell.Editor != null)
                {
                    ReadOnlyObservableCollection<ValidationError> editorErrors = Validation.GetErrors(cell.Editor);
                    if (editorErrors.Count > 0)
                        errors.Add(new RowValidationError(editorErrors[0].ErrorContent, editorErrors[0].RuleInError));
                }
            }

            // 2. Leverage the row validation rules to further accumulate errors
            IList<ValidationRule> rowValidationRules = (IList<ValidationRule>) GetValue(ValidationRulesProperty) ?? ParentTable.RowValidationRules;
            // Row rules set on the row replace the table's rules rather than adding to them. Each
            // rule gets the item plus the content and definition of every dirty cell, so it checks
            // the values about to be written.
            if (rowValidationRules != null && rowValidationRules.Count > 0)
            {
                var proposedValues = new ProposedCellValueCollection(Item);
                foreach (AdvCellControl cell in Cells.Where(c => c.IsDirty))
                    proposedValues.Add(new ProposedCellValue(cell.Content, cell.CellDefinition));

                foreach (ValidationRule rowValidationRule in rowValidationRules)
                {
                    ValidationResult result = rowValidationRule.Validate(proposedValues, CultureInfo.CurrentUICulture);
                    if (result.IsValid == false)
                        errors.Add(new RowValidationError(result.ErrorContent, rowValidationRule));
                }
            }

            // 3. Update ValidationErrors, raise ErrorsChanged event
            {
                // The merge keeps errors present in both lists, so bound views see only removals
                // and additions. Example: old {A, B} and new {B, C} removes A and adds C; since C
                // is new, MessageBox mode shows the dialog, while revalidating to the same {B, C}
                // adds nothing and shows no dialog.
                if (errors.Count > 0)
                {
                    bool added = false;
                    // remove stale errors
                    for (int i = ValidationErrorsCollection.Count - 1; i >= 0; i--)
                    {
                        if (errors.Contains(ValidationErrorsCollection[i]) == false)
                            ValidationErrorsCollection.RemoveAt(i);
                    }
                    // add new errors
                    foreach (RowValidationError error in errors)
                    {
                        if (!ValidationErrorsCollection.Contains(error))
                        {
                            _ValidationErrors.Add(error);
                            added = true;
                        }
                    }
                    // pop up message box, if applicable
                    if (added && ErrorNotification == ValidationErrorNotificationType.MessageBox)
                        ShowErrorMessageBox();
                }
                else
                {
                    // With no errors the field is checked directly, so a row that never failed
                    // does not create the collection.
                    if (_ValidationErrors != null)
                        _ValidationErrors.Clear();
                }

                // HasError and the adorner are updated on every call, so a row that becomes valid
                // loses its error display here.
                HasError = errors.Count > 0;
                SetupValidationErrorAdorner();

                return HasError == false;
            }
        }


        /// <summary>
        /// Creates an adorner on the first error only in ErrorTemplate mode, and detaches it when
        /// errors clear; while errors change, the existing adorner shows them through its bound
        /// ValidationErrors view.
        /// </summary>
        protected virtual void SetupValidationErrorAdorner()
        {
            if (HasError && _ValidationErrorAdorner == null
                && ErrorNotification == ValidationErrorNotificationType.ErrorTemplate)
            {
                // create the error adorner
                _ValidationErrorAdorner = new ValidationErrorAdorner(this);
            }
            else if (HasError == false && _ValidationErrorAdorner != null)
            {
                _ValidationErrorAdorner.Detach();
                _ValidationErrorAdorner = null;
            }
        }

        /// <summary>
        /// Without by-row editing each cell commit ends the item transaction at once: a pending new
        /// item is committed into the collection and an open item edit is committed. With by-row
        /// editing the commit only marks the row dirty, and a row already in error is revalidated
        /// so a corrected value can clear it.
        /// </summary>
        protected virtual void HandleCellEditCommitted(AdvCellControl cell)
        {
            if (IsByRowEditingEnabled == false)
            {
                if (Item == ItemOwner.Items.CurrentAddItem)
                    ItemOwner.Items.CommitNew();
                if (ItemOwner.Items.IsEditingItem)
                    ItemOwner.Items.CommitEdit();
            }
            else
            {
                // Once any cell commit has happened, a cell going back to clean no longer cancels
                // the row edit in HandleCellIsDirtyChanged. The flag is reset when the row goes
                // clean or is disconnected.
                _CellEditHasBeenCommitted = true;

                if (IsDirty == false)
                    IsDirty = true;

                if (HasError)
                {
                    Validate();
                }
            }
        }

        /// <summary>
        /// Turns a cell becoming dirty or clean into collection edit calls. Returns true only for
        /// the placeholder row, where the first dirty cell creates the new item through AddNewItem,
        /// so the event stops bubbling there.
        /// </summary>
        protected virtual bool HandleCellIsDirtyChanged(AdvCellControl cell)
        {
            var items = ItemOwner.Items;

            bool handled = false;

            if (IsNewItemPlaceholderRow)
            {
                if (cell.IsDirty)
                {
                    items.AddNewItem();
                    handled = true;
                }
            }
            else
            {
                // A dirty cell opens an item edit if none is open; with by-row editing it also
                // puts the row in editing and dirty.
                if (cell.IsDirty)
                {
                    if (IsByRowEditingEnabled)
                    {
                        IsEditing = true;
                        IsDirty = true;
                    }
                    if (items.IsEditingItem == false)
                        items.EditItem(Item);
                }
                else if (IsByRowEditingEnabled == false)
                {
                    // Without by-row editing, a cell going back to clean cancels the pending new
                    // item and the open item edit.
                    if (Item == items.CurrentAddItem)
                        items.CancelNew();
                    if (items.IsEditingItem)
                        items.CancelEdit();
                }
                else if (_CellEditHasBeenCommitted == false)
                {
                    // With by-row editing and before any cell commit, the row reverts to clean
                    // when no cell remains dirty, unless it holds the item being added; after a
                    // commit this is skipped so committed values stay pending in the row.
                    if (!Cells.Where(c => c.IsDirty).HasItems() && items.CurrentAddItem != Item)
                    {
                        if (items.IsEditingItem)
                            items.CancelEdit();
                        IsDirty = false;
                    }
                }
            }

            return handled;
        }

        /// <summary>
        /// Any selected cell makes the row report a cell selected within.
        /// </summary>
        protected virtual void HandleCellSelected(AdvCellControl cell)
        {
            IsCellSelectedWithin = true;
        }

        /// <summary>
        /// Recomputed from all cells, since another cell of the row may still be selected.
        /// </summary>
        protected virtual void HandleCellUnselected(AdvCellControl cell)
        {
            IsCellSelectedWithin = Cells.Where(c => c.IsSelected).HasItems();
        }

        /// <summary>
        /// With by-row editing, the first cell entering edit puts the row in IsEditing; a cell
        /// leaving edit does not clear it here, only a row commit or cancel does.
        /// </summary>
        protected virtual void HandleCellIsEditingChanged(AdvCellControl cell)
        {
            if (IsByRowEditingEnabled == false || IsEditing)
                return;

            if (cell.IsEditing)
                IsEditing = true;
        }

        /// <summary>
        /// Validation.Error bubbles from bindings inside the row; when an error is removed from a
        /// row in error, revalidating lets the row drop its error state.
        /// </summary>
        private static void HandleValidationErrorEvent(object sender, ValidationErrorEventArgs e)
        {
            if (e.Action == ValidationErrorEventAction.Removed)
            {
                var row = sender as AdvRowControl;
                if (row != null && row.HasError)
                    row.Validate();
            }
        }

        /// <summary>
        /// Registered with handled events included, so rows see mouse downs that content already
        /// handled, and HandleClick decides through SelectOnHandledMouseEvent. With ClickMode.Press
        /// selection happens on mouse down.
        /// </summary>
        private static void HandleMouseDown(object sender, MouseButtonEventArgs e)
        {
            AdvRowControl r = (AdvRowControl)sender;
            if (r.ClickMode == ClickMode.Press)
                r.HandleClick(e);
        }

        /// <summary>
        /// On mouse up, selection runs for ClickMode.Release, or when a mouse down postponed it for
        /// a possible drag.
        /// </summary>
        private static void HandleMouseUp(object sender, MouseButtonEventArgs e)
        {
            AdvRowControl r = (AdvRowControl)sender;
            if (r.ClickMode == ClickMode.Release || r._PostponeSelectionForDragDrop)
                r.HandleClick(e);
        }

        [Obsolete("This method has been replaced by HandleClick", true)]
        protected virtual void HandleMouseDown(MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// Selects the row from a click: checks selectability, handled state and hit area, then
        /// whether the button selects under the table's MouseSelectMode, so with
        /// MouseSelectMode.Left a right click is ignored.
        /// </summary>
        protected virtual void HandleClick(MouseButtonEventArgs e)
        {
            _PostponeSelectionForDragDrop = false;

            // Ignore if row isn't selectable, the event was already handled or the point is outside the row
            if (IsSelectableInternal == false ||
                (e.Handled && SelectOnHandledMouseEvent == false) ||
                HitTestRow(e.GetPosition(this)) == false)
            {
                return;
            }

            bool selectWith = (ParentTable.MouseSelectMode == MouseSelectMode.Both) ||
                (ParentTable.MouseSelectMode == MouseSelectMode.Left && e.ChangedButton == MouseButton.Left) ||
                (ParentTable.MouseSelectMode == MouseSelectMode.Right && e.ChangedButton == MouseButton.Right);

            if (!selectWith)
                return;

            // Skip selecting the DataGridRow, if the mouse went down on an already selected row AND the row is drag source.
            // This allows for multiple selection to persist through a drag operation, while still enabling us to only allow
            // mouse up operation to actually select the row, in case the click ended up being rather than drag.
            if (DragDrop.GetIsDragSource(ParentTable) &&
                ParentTable.SelectionMode != SelectionMode.Single &&
                IsSelected && e.RoutedEvent == MouseDownEvent)
            {
                // Sets the flag read by HandleMouseUp, so the click is applied on mouse up if no
                // drag took over.
                _PostponeSelectionForDragDrop = true;
                return;
            }

            // commit any row edit in progress
            if (ParentTable.ActiveItem != Item && ParentTable.ActiveItem != null)
            {
                // If the previously active row fails to commit and focus must stay on errors, the
                // click is dropped so that row keeps focus.
                AdvRowControl activeRow = ParentTable.GetActiveRow();
                if (activeRow != null)
                {
                    if (activeRow.IsEditing || activeRow.IsDirty)
                    {
                        if (!activeRow.CommitEdit(DataGridEditingUnit.Row, true) && KeepKeyboardFocusWhenHasErrorInternal)
                        {
                            // cannot deactivate the active row
                            return;
                        }
                    }
                }
            }

            // Focus is taken only when nothing else handled the event and focus is not already
            // inside, with a dispatcher retry if it fails.
            if (e.Handled == false && IsKeyboardFocusWithin == false)
                if (Focus() == false)
                    Dispatcher.BeginInvoke(Focus);

            // The result is combined with OR so an event that was already handled stays handled.
            e.Handled |= DoSelectByClick();
        }

        /// <summary>
        /// Cell events bubble through every enclosing row; acting only when the cell's ParentRow is
        /// this row keeps any other enclosing row from reacting.
        /// </summary>
        private static void HandleCellEditCommitted(object sender, RoutedEventArgs e)
        {
            AdvCellControl cell = e.OriginalSource as AdvCellControl;
            if (cell != null && cell.ParentRow == sender)
                ((AdvRowControl)sender).HandleCellEditCommitted(cell);
        }

        private static void HandleCellIsDirtyChanged(object sender, RoutedEventArgs e)
        {
            AdvRowControl row = (AdvRowControl)sender;
            AdvCellControl cell = (AdvCellControl)e.OriginalSource;
            if (cell.ParentRow == row)
                e.Handled = row.HandleCellIsDirtyChanged(cell);
        }

        private static void HandleCellSelected(object sender, RoutedEventArgs e)
        {
            AdvRowControl row = (AdvRowControl)sender;
            AdvCellControl cell = (AdvCellControl)e.OriginalSource;
            if (cell.ParentRow == row)
                row.HandleCellSelected(cell);
        }

        private static void HandleCellUnselected(object sender, RoutedEventArgs e)
        {
            AdvRowControl row = (AdvRowControl)sender;
            AdvCellControl cell = (AdvCellControl)e.OriginalSource;
            if (cell.ParentRow == row)
                row.HandleCellUnselected(cell);
        }

        private static void HandleCellIsEditingChanged(object sender, RoutedEventArgs e)
        {
            AdvRowControl row = (AdvRowControl)sender;
            AdvCellControl cell = (AdvCellControl)e.OriginalSource;
            if (cell.ParentRow == row)
                row.HandleCellIsEditingChanged(cell);
        }

        /// <summary>
        /// Only IsLoading changes matter; the first one marks loading done, unsubscribes, and
        /// replaces the wrapper with its item as both Item and DataContext.
        /// </summary>
        private void HandleVirtualizingItemWrapperPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != "IsLoading")
                return;

            IsDataLoading = false;
            VirtualizingItemWrapper itemWrapper = (VirtualizingItemWrapper)sender;
            itemWrapper.PropertyChanged -= HandleVirtualizingItemWrapperPropertyChanged;
            Item = DataContext = itemWrapper.Item;
        }

        /// <summary>
        /// Going clean resets the commit flag used by HandleCellIsDirtyChanged before listeners are
        /// notified.
        /// </summary>
        private void HandleIsDirtyChanged()
        {
            if (!IsDirty)
                _CellEditHasBeenCommitted = false;
            OnIsDirtyChanged();
        }

        private void HandleIsHighlightedChanged(bool newIsHighlighted)
        {
            VisualStateManager.GoToState(this, newIsHighlighted ? "IsHighlighted" : "NotHighlighted", true);
        }

        /// <summary>
        /// Subscribed only while the row is selected, so a selected row switches between active and
        /// inactive visual states as the table's activation changes.
        /// </summary>
        private void HandleParentTableIsActiveChanged(object sender, EventArgs e)
        {
            GoToSelectionState();
        }

        /// <summary>
        /// Refreshes visuals, keeps the table's activation subscription in step with selection, and
        /// reports the change to the table; Selected and Unselected are raised only for connected
        /// rows.
        /// </summary>
        private void HandleIsSelectedChanged(bool newIsSelected)
        {
            GoToSelectionState();

            // be careful of first-chance exceptions that take place during shut down
            if (ParentTable == null)
                return;

            if (newIsSelected)
                ParentTable.IsActiveChanged += HandleParentTableIsActiveChanged;
            else
                ParentTable.IsActiveChanged -= HandleParentTableIsActiveChanged;

            ParentTable.NotifyIsSelectedChanged(this);

            if (IsConnected || IsConnectedTemporarily)
            {
                if (newIsSelected)
                    OnSelected();
                else
                    OnUnselected();
            }
        }

        private void HandleIsCellSelectedWithinChanged()
        {
            GoToSelectionState();
            OnIsCellSelectedWithinChanaged();
        }

        private void HandlePinChanged()
        {
            OnPinChanged();
        }

        private static void HandleEditorDialogWindowOpening(object sender, RoutedEventArgs e)
        {
            ((AdvRowControl)sender).HandleEditorDialogWindowOpening((Window)e.OriginalSource);
        }


        /// <summary>
        /// Runs when an editor dialog opens for this row's item. For the placeholder row the dialog
        /// content is swapped to a new item, preferring one created without adding, which is added
        /// only when the dialog is accepted; otherwise a new item is added at once and its edit
        /// opened. For an existing item an item edit is opened unless one is already open.
        /// </summary>
        internal virtual void HandleEditorDialogWindowOpening(Window window)
        {
            if (window.Content != Item)
                return;

            if (IsNewItemPlaceholderRow)
            {
                bool cancel = false;
                object newItem = null;
                if (ItemOwner.Items.CanAddNewItem)
                {
                    newItem = ItemOwner.Items.CreateNewItemWithoutAdding(out cancel);
                    if (newItem != null && cancel == false)
                    {
                        // window.Content is still the placeholder at this point, so BeginEdit is
                        // applied to newItem directly.
                        IEditableObject editableItem = newItem as IEditableObject;
                        if (editableItem != null)
                            editableItem.BeginEdit();

                        window.Closed += HandleDialogWindowClosedToAddNewItem;
                    }
                }

                // The fallback runs only when the first path produced no item and was not
                // cancelled; if both paths yield nothing, the dialog content becomes null.
                if (newItem == null && cancel == false && ItemOwner.Items.CanAddNew)
                {
                    newItem = ItemOwner.Items.AddNew();
                    if (newItem != null)
                    {
                        ItemOwner.Items.EditItem(newItem);

                        window.Closed += HandleDialogWindowClosedForNewItemAdded;
                    }
                }

                window.Content = newItem;
            }
            else
            {
                // If an item edit is already open, no close handler is attached and that edit is
                // left as it is.
                if (ParentTable.Items.IsEditingItem == false)
                {
                    ParentTable.Items.EditItem(Item);
                    window.Closed += HandleEditorDialogWindowClosedForEditingItem;
                }
            }
        }


        /// <summary>
        /// Each close handler detaches itself first, so it runs once per dialog. Accepting ends the
        /// item's own edit and adds it to the collection; any other result cancels the item's edit
        /// and nothing is added.
        /// </summary>
        private void HandleDialogWindowClosedToAddNewItem(object sender, EventArgs e)
        {
            Window window = (Window)sender;
            window.Closed -= HandleDialogWindowClosedToAddNewItem;
            if (window.DialogResult.GetValueOrDefault(false))
            {
                IEditableObject editableItem = window.Content as IEditableObject;
                if(editableItem != null)
                    editableItem.EndEdit();

                ItemOwner.Items.AddNewItem(window.Content);
            }
            else
            {
                IEditableObject editableItem = window.Content as IEditableObject;
                if (editableItem != null)
                    editableItem.CancelEdit();
            }
        }

        /// <summary>
        /// The item is already in the collection; accepting focuses the active cell of its row when
        /// that row is realised, while cancelling ends the edit and removes the item through
        /// CancelNew.
        /// </summary>
        private void HandleDialogWindowClosedForNewItemAdded(object sender, EventArgs e)
        {
            Window window = (Window)sender;
            window.Closed -= HandleDialogWindowClosedForNewItemAdded;
            if (window.DialogResult.GetValueOrDefault(false))
            {
                var row = ParentTable.ContainerFromItem(ItemOwner.Items.CurrentAddItem, false);
                if (row != null)
                {
                    var cell = row.GetActiveCell();
                    if (cell != null)
                    {
                        if (cell.Focus() == false)
                            Dispatcher.BeginInvoke(cell.Focus);
                    }
                }
            }
            else
            {
                ItemOwner.Items.CancelEdit();
                ItemOwner.Items.CancelNew();
            }
        }

        /// <summary>
        /// Accepting discards pending in-place cell changes so CommitEdit writes the dialog's
        /// values. On cancel the item edit is closed only when the row holds no dirty in-place
        /// edits that still rely on it.
        /// </summary>
        private void HandleEditorDialogWindowClosedForEditingItem(object sender, EventArgs e)
        {
            Window window = (Window)sender;
            window.Closed -= HandleEditorDialogWindowClosedForEditingItem;
            if (window.DialogResult.GetValueOrDefault(false))
            {
                if (IsDirty)
                {
                    foreach (AdvCellControl cell in Cells)
                    {
                        if (cell.IsDirty)
                            cell.ClearPendingChanges();
                    }
                }

                ParentTable.Items.CommitEdit();
            }
            else
            {
                if (IsDirty == false && ParentTable.Items.IsEditingItem)
                    ParentTable.Items.CancelEdit();
            }
        }

        /// <summary>
        /// Without a binding on IsSelected the table's selection decides the row's state; with one,
        /// the bound value wins and is pushed into the table, true adding the item to SelectedItem
        /// or SelectedItems and false removing it.
        /// </summary>
        private void ResolveIsSelectedOnConnection(object item)
        {
            if (GetBindingExpression(IsSelectedProperty) == null)
                IsSelected = ParentTable.ShouldRowBeSelected(this);
            else if (IsSelected)
            {
                if (ParentTable.SelectionMode == SelectionMode.Single)
                    ParentTable.SelectedItem = item;
                else
                {
                    var selItems = ParentTable.SelectedItems;
                    if (!selItems.Contains(item))
                        selItems.Add(item);
                }
            }
            else
            {
                if (ParentTable.SelectionMode == SelectionMode.Single &&
                    ParentTable.SelectedItem == item)
                    ParentTable.SelectedItem = null;
                else
                {
                    var selItems = ParentTable.SelectedItems;
                    if (selItems.Contains(item))
                        selItems.Remove(item);
                }
            }
        }

        /// <summary>
        /// Order matters: a new item is committed into the collection first, then each dirty cell
        /// writes its pending value, then the open item edit is committed so it includes those
        /// values.
        /// </summary>
        private void CommitRowEdit()
        {
            ItemsCollection items = ItemOwner.Items;
            if (Item == items.CurrentAddItem)
                items.CommitNew();
            foreach (AdvCellControl cell in Cells.Where(cell => cell.IsDirty))
                cell.CommitPendingChanges();
            if (items.IsEditingItem)
                items.CommitEdit();

            IsDirty = false;
        }

        /// <summary>
        /// A new item is abandoned: its edit is cancelled, the row disconnected, and CancelNew
        /// removes it. An existing item is restored through the collection when it can cancel
        /// edits, refreshing cell bindings from the source, or else by discarding the cells'
        /// pending values.
        /// </summary>
        private void CancelRowEdit()
        {
            ItemsCollection items = ItemOwner.Items;
            if (Item == items.CurrentAddItem)
            {
                if (items.IsEditingItem)
                    items.CancelEdit();

                Disconnect(false);
                items.CancelNew();
            }
            else
            {
                if (items.IsEditingItem && items.CanCancelEdit)
                {
                    items.CancelEdit();
                    foreach (AdvCellControl cell in Cells)
                    {
                        BindingExpression bindingExpression = cell.GetBindingExpression(ContentControl.ContentProperty);
                        if (bindingExpression != null)
                            bindingExpression.UpdateTarget();
                    }
                }
                else
                {
                    foreach (AdvCellControl cell in Cells.Where(cell => cell.IsDirty))
                        cell.ClearPendingChanges();
                }

                // Revalidates the restored values; with errors and focus-keeping on, the row stays
                // editing and dirty so the user can correct it.
                Validate();

                if (!HasError || !KeepKeyboardFocusWhenHasErrorInternal)
                {
                    if (items.IsEditingItem)
                        items.CancelEdit();
                    IsEditing = false;
                    IsDirty = false;
                }
            }
        }

        /// <summary>
        /// Returns true when a handler vetoed the selection by marking the args handled.
        /// </summary>
        private bool FireBeforeSelected()
        {
            var args = new RoutedEventArgs(BeforeSelectedEvent, this);
            OnBeforeSelected(args);
            return args.Handled;
        }

        /// <summary>
        /// Cancels the one cell in edit mode first; the row edit is cancelled only when the row is
        /// editing and the flags allow it.
        /// </summary>
        private void CancelEdit(bool alwaysCancelRowEdit, bool neverCancelRowEdit)
        {
            bool cellEditIsDirty = false;

            AdvCellControl editingCell = Cells.SingleOrDefault(c => c.IsEditing);
            if (editingCell != null)
            {
                cellEditIsDirty = editingCell.IsDirty;
                editingCell.CancelEdit();
            }

            if (IsEditing == false)
                return;

            bool cancelRowEdit = alwaysCancelRowEdit || (!neverCancelRowEdit && !cellEditIsDirty);
            if (cancelRowEdit)
            {
                CancelRowEdit();
            }
        }

        /// <summary>
        /// Returns true at once when disconnected, without cells, or with by-row editing on a clean
        /// row. Otherwise every dirty or editing cell commits, noting whether its editor, or the
        /// cell when it has no editor, held changes.
        /// </summary>
        private bool CommitEdit(bool alwaysCommitRowEdit, bool neverCommitRowEdit, bool exitEditingMode)
        {
            if (IsConnected == false || HasCells == false || (IsByRowEditingEnabled && IsDirty == false))
                return true;

            bool cellsHaveBeenEdited = false;
            foreach (AdvCellControl cell in Cells.Where(c => c.IsDirty || c.IsEditing))
            {
                cellsHaveBeenEdited |= cell.Editor != null ? cell.Editor.IsDirty : cell.IsDirty;
                cell.CommitEdit(exitEditingMode);
            }

            // Without by-row editing the cell commits already finished the item, except a pending
            // new item, which is committed here.
            if (IsByRowEditingEnabled == false)
            {
                // DataGrid does not expose CommitNew method for this case, but it is necessary in order for us
                // to commit the edit during focus navigation or active row change. Luckily, everything else
                // appears to work this way, so we are in-line with the expected behavior here... slick, huh?
                if (ItemOwner.Items.IsAddingNew)
                    ItemOwner.Items.CommitNew();

                return true;
            }

            // With by-row editing nothing more happens unless Validate passes; a failure returns
            // false and leaves the row editing, which callers use to keep focus. Row-level calls
            // commit the row and may leave edit mode; cell-level calls stop after validation.
            if (Validate())
            {
                bool commitRowEdit = alwaysCommitRowEdit || (!neverCommitRowEdit && !cellsHaveBeenEdited);
                if (commitRowEdit)
                {
                    CommitRowEdit();
                    if (exitEditingMode)
                        IsEditing = false;
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// A styled dialog receives the whole error list, an unstyled one only the first error. The
        /// dialog takes the row's window as owner and, lacking its own icon, the owner's icon, and
        /// is shown modally.
        /// </summary>
        private void ShowErrorMessageBox()
        {
            if (ValidationErrors.Count == 0)
            {
                return;
            }

            var errorBox = new DialogWindow
            {
                HasCancelButton = false,
                Style = ParentTable.ErrorNotificationDialogBoxStyle
            };
            if (errorBox.Style != null)
                errorBox.Content = ValidationErrors;
            else
                errorBox.Content = ValidationErrors[0];
            errorBox.Owner = Window.GetWindow(this);
            if (errorBox.Icon == null && errorBox.Owner != null)
                errorBox.Icon = errorBox.Owner.Icon;
            errorBox.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            errorBox.ShowDialog();
        }

        #region TemporarilyConnected Manager

        /// <summary>
        /// Collects rows temporarily connected within one scope. Dispose clears the static slot at
        /// once, so a new scope can open, and disconnects the collected rows later at ContextIdle
        /// priority on the current dispatcher.
        /// </summary>
        private class TemporarilyConnectedInstanceManager : IDisposable
        {
            public void Dispose()
            {
                _TemporarilyConnectedInstanceHandler = null;
                Dispatcher.CurrentDispatcher.BeginInvoke((Action)delegate
                {
                    foreach (AdvRowControl instance in _Instances)
                        instance.Disconnect(false);
                }, DispatcherPriority.ContextIdle);
            }

            private readonly List<AdvRowControl> _Instances = new List<AdvRowControl>();

            public void RegisterInstance(AdvRowControl row)
            {
                // Duplicates are ignored, so a row reused within the scope is disconnected once.
                if (_Instances.Contains(row) == false)
                    _Instances.Add(row);
            }
        }

        #endregion

        #region ValidationErrorAdorner

        /// <summary>
        /// Shows the row's Validation error template as an adorner bound to the row's
        /// ValidationErrors. It adorns the validation adorner site when one is set, else the row,
        /// and is placed in the table's adorner layer when there is one, else the row's.
        /// </summary>
        private class ValidationErrorAdorner : Adorner
        {
            private readonly AdvRowControl _Row;
            private readonly VisualCollection _VisualChildren;

            public ValidationErrorAdorner(AdvRowControl adornedRow)
                : base((UIElement)Validation.GetValidationAdornerSite(adornedRow) ?? adornedRow)
            {
                _Row = adornedRow;

                var control = new Control
                                  {
                                      Template = Validation.GetErrorTemplate(_Row)
                                  };
                // Without an error template nothing is added to a layer.
                if (control.Template != null)
                {
                    _VisualChildren = new VisualCollection(this)
                                          {
                                              control
                                          };
                    control.DataContext = _Row.ValidationErrors;

                    AdornerLayer layer = GetAdornerLayer();
                    if (layer != null)
                        layer.Add(this);
                }
            }

            public void Detach()
            {
                AdornerLayer layer = GetAdornerLayer();
                if (layer != null)
                    layer.Remove(this);
            }

            private AdornerLayer GetAdornerLayer()
            {
                return
                    AdornerLayer.GetAdornerLayer(_Row.ParentTable)
                    ?? AdornerLayer.GetAdornerLayer(_Row);
            }

            /// <summary>
            /// The only visual child is the templated control holding the error template.
            /// </summary>
            protected override Visual GetVisualChild(int index)
            {
                return _VisualChildren[0];
            }

            protected override int VisualChildrenCount
            {
                get { return 1; }
            }

            /// <summary>
            /// Sizes the template control to the adorned element's render size, so the template
            /// overlays it exactly.
            /// </summary>
            protected override Size MeasureOverride(Size constraint)
            {
                Size size = AdornedElement.RenderSize;
                var child = (Control)_VisualChildren[0];
                child.Width = size.Width;
                child.Height = size.Height;
                child.Measure(size);
                return child.DesiredSize;
            }

            protected override Size ArrangeOverride(Size finalSize)
            {
                ((Control)_VisualChildren[0]).Arrange(new Rect(0, 0, finalSize.Width, finalSize.Height));
                return finalSize;
            }
        }

        #endregion

        #region Selection Extender Helper

        /// <summary>
        /// Runs one mouse drag selection at a time across all rows, keeping the starting row in
        /// _PivotRow while the capture element holds mouse capture.
        /// </summary>
        private static class SelectionExtenderHelper
        {
            private static AdvRowControl _PivotRow;

            /// <summary>
            /// Fails when a drag is already running, the row has no table, or an unselected row
            /// cannot be added to the selection. When capture fails it still returns true but
            /// tracks nothing.
            /// </summary>
            public static bool ExtendSelection(AdvRowControl pivotRow, UIElement captureElement)
            {
                if (_PivotRow != null)
                    return false;
                if (pivotRow.ParentTable == null)
                    return false;
                if (pivotRow.IsSelected == false && pivotRow.ParentTable.ExtendSelection(pivotRow) == false)
                    return false;

                if (captureElement.CaptureMouse())
                {
                    captureElement.MouseMove += pivotRow_MouseMove;
                    captureElement.MouseUp += pivotRow_MouseUp;
                    captureElement.LostMouseCapture += pivotRow_LostMouseCapture;
                    _PivotRow = pivotRow;
                }

                return true;
            }

            private static void pivotRow_MouseMove(object sender, MouseEventArgs e)
            {
                ExtendSelection(e);
            }

            /// <summary>
            /// Releasing capture triggers LostMouseCapture, which unhooks the handlers and clears
            /// the pivot; capture lost any other way ends the drag the same way.
            /// </summary>
            private static void pivotRow_MouseUp(object sender, MouseEventArgs e)
            {
                ((UIElement)sender).ReleaseMouseCapture();
            }

            private static void pivotRow_LostMouseCapture(object sender, MouseEventArgs e)
            {
                UIElement captureElement = (UIElement)sender;
                captureElement.MouseMove -= pivotRow_MouseMove;
                captureElement.MouseUp -= pivotRow_MouseUp;
                captureElement.LostMouseCapture -= pivotRow_LostMouseCapture;
                _PivotRow = null;
            }

            /// <summary>
            /// The pointer is measured against the scroll viewer, or the table without one, then
            /// clamped to at least 5 and at most the viewport size so the hit test lands on a
            /// visible row even when the pointer is outside. Example: Y of -20 scrolls up and hits
            /// the row at Y 5.
            /// </summary>
            private static void ExtendSelection(MouseEventArgs e)
            {
                UIElement captureElement = _PivotRow.ParentTable.ScrollViewer ??
                                           (UIElement)_PivotRow.ParentTable;

                Point pos = e.GetPosition(captureElement);
                AutoScrollForExtendedSelection(pos);

                if (pos.Y < 5)
                    pos.Y = 5;
                else if (pos.Y > _PivotRow.ParentTable.ViewportHeight)
                    pos.Y = _PivotRow.ParentTable.ViewportHeight;

                if (pos.X < 5)
                    pos.X = 5;
                else if (pos.X > _PivotRow.ParentTable.ViewportWidth)
                    pos.X = _PivotRow.ParentTable.ViewportWidth;

                var helper = new HitTestHelper<AdvRowControl>();
                AdvRowControl row = helper.FindOne(captureElement, pos, null);
                if (row != null)
                    _PivotRow.ParentTable.ExtendSelection(row);

                e.Handled = true;
            }

            /// <summary>
            /// Scrolls when the pointer is within half a row of the top or bottom edge, by its
            /// distance into that band. Example: row height 20 and viewport 300: Y 4 gives -6, Y
            /// 296 gives 6, Y 150 gives 0 and no scroll.
            /// </summary>
            private static void AutoScrollForExtendedSelection(Point pos)
            {
                ScrollViewer sv = _PivotRow.ParentTable.ScrollViewer;
                if (sv == null)
                    return;

                double scrollAmount = 0;
                double rowHeight = _PivotRow.StackingHeight;
                double halfRowHeight = rowHeight / 2;
                double viewportHeight = _PivotRow.ParentTable.ViewportHeight;

                if (pos.Y < halfRowHeight)
                    scrollAmount = -halfRowHeight + pos.Y;
                else if ((viewportHeight - halfRowHeight) < pos.Y)
                    scrollAmount = pos.Y - viewportHeight + halfRowHeight;

                if (scrollAmount == 0)
                    return;

                // With logical units the offset counts items, so pixels are scaled by the viewer's
                // viewport over the pixel viewport: 15 items over 300 pixels turns 6 pixels into
                // 0.3.
                if (_PivotRow.ParentTable.VerticalScrollUnitsAreLogical)
                    scrollAmount *= sv.ViewportHeight / viewportHeight;

                // The new offset is handed to SchedualInvoke with a 40 ms span.
                _PivotRow.Dispatcher.SchedualInvoke(TimeSpan.FromMilliseconds(40),
                    sv.ScrollToVerticalOffset, sv.VerticalOffset + scrollAmount);
            }
        }

        #endregion

        #region Unselected Enum

        /// <summary>
        /// Each name is used as a visual state name by GoToSelectionState.
        /// </summary>
        protected internal enum RowSelectionState
        {
            Unselected,
            Selected,
            CellSelectedWithin,
            AllColumnsSelected,
            SelectedInactive,
            CellSelectedWithinInactive,
            AllColumnsSelectedInactive,
        }

        #endregion

        /// <summary>
        /// Marks the mouse event handled when a drag selection started from this row.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "Reviewed.")]
        internal void ExtendSelection(MouseEventArgs e, UIElement triggerinElement)
        {
            e.Handled = SelectionExtenderHelper.ExtendSelection(this, triggerinElement);
        }

        /// <summary>
        /// Applies a height chosen by the user and raises UserSetHeightEvent so elements up the
        /// tree can react.
        /// </summary>
        internal void UserSetHeight(double height)
        {
            Height = height;
            RaiseEvent(new RoutedEventArgs(UserSetHeightEvent, this));
        }

        /// <summary>
        /// Focuses the RowHeader template part instead of the row; does nothing when the template
        /// has none.
        /// </summary>
        internal void FocusNoVisual()
        {
            var headerToFocus = GetTemplateChild("RowHeader") as FrameworkElement;
            if (headerToFocus != null)
                headerToFocus.Focus();
        }

        /// <summary>
        /// Modifiers are compared for equality, so Ctrl+Shift passes false for both flags; without
        /// a table the result is false.
        /// </summary>
        internal bool DoSelectByClick()
        {
            return
                ParentTable != null &&
                ParentTable.ProcessClickForSelection(
                    this,
                    Keyboard.Modifiers == ModifierKeys.Control,
                    Keyboard.Modifiers == ModifierKeys.Shift);
        }

        /// <summary>
        /// Priority is row selection, then a selected cell within, then the table's AllSelected;
        /// each has an Inactive variant when the table is selection focus aware and not active.
        /// Example: a selected row in an inactive, focus-aware table yields SelectedInactive.
        /// </summary>
        internal RowSelectionState GetSelectionState()
        {
            RowSelectionState state;
            if (IsSelected)
            {
                if (ParentTable != null && ParentTable.IsSelectionFocusAware && ParentTable.IsActive == false)
                    state = RowSelectionState.SelectedInactive;
                else
                    state = RowSelectionState.Selected;
            }
            else if (IsCellSelectedWithin)
            {
                if (ParentTable != null && ParentTable.IsSelectionFocusAware && ParentTable.IsActive == false)
                    state = RowSelectionState.CellSelectedWithinInactive;
                else
                    state = RowSelectionState.CellSelectedWithin;
            }
            else if (ParentTable != null && ParentTable.AllSelected)
            {
                if (ParentTable.IsSelectionFocusAware && ParentTable.IsActive == false)
                    state = RowSelectionState.AllColumnsSelectedInactive;
                else
                    state = RowSelectionState.AllColumnsSelected;
            }
            else
            {
                state = RowSelectionState.Unselected;
            }

            return state;
        }

        internal void GoToSelectionState()
        {
            GoToSelectionState(GetSelectionState());
        }

        /// <summary>
        /// The enum name becomes the visual state name; GoToState leaves the state unchanged when
        /// the template defines no such state.
        /// </summary>
        internal virtual void GoToSelectionState(RowSelectionState state)
        {
            string stateGroupName = Enum.GetName(typeof(RowSelectionState), state);
            if (stateGroupName != null)
                VisualStateManager.GoToState(this, stateGroupName, true);
        }

        /// <summary>
        /// Focus-keeping on error applies only with by-row editing; without it, errors never hold
        /// focus.
        /// </summary>
        internal bool KeepKeyboardFocusWhenHasErrorInternal
        {
            get { return KeepKeyboardFocusWhenHasError && IsByRowEditingEnabled; }
        }

        #region private fields
        /// <summary>
        /// Static, so one temporary connection scope exists at a time across all rows; it is
        /// non-null while a scope is open.
        /// </summary>
        private static TemporarilyConnectedInstanceManager _TemporarilyConnectedInstanceHandler;

        private ValidationErrorAdorner _ValidationErrorAdorner;
        private ObservableCollection<RowValidationError> _ValidationErrors;
        /// <summary>
        /// Set in OnApplyTemplate; ConnectCells reads it to decide whether to apply the template
        /// first.
        /// </summary>
        protected bool _IsTemplateApplied;
        /// <summary>
        /// Set when a mouse down on a selected row of a drag-source table is deferred; consumed by
        /// HandleClick on mouse up and cleared on mouse leave.
        /// </summary>
        private bool _PostponeSelectionForDragDrop;
        private bool _IsDataLoading;
        /// <summary>
        /// Set by the first cell commit with by-row editing; while set, cells going clean no longer
        /// revert the row. Cleared when the row goes clean or disconnects.
        /// </summary>
        private bool _CellEditHasBeenCommitted;
        #endregion
        #region Routed Events

        /// <summary>
        /// All row events are registered as bubbling, so a handler on the table receives them from
        /// every row.
        /// </summary>
        public static readonly RoutedEvent UnselectedEvent; 
        public static readonly RoutedEvent SelectedEvent;
        public static readonly RoutedEvent BeforeSelectedEvent; 
        public static readonly RoutedEvent IsCellSelectedWithinChangedEvent; 
        public static readonly RoutedEvent PinChangedEvent;
        public static readonly RoutedEvent ConnectingEvent;
        public static readonly RoutedEvent DisconnectingEvent;
        public static readonly RoutedEvent IsDirtyChangedEvent;
        internal static readonly RoutedEvent UserSetHeightEvent;
        #endregion

        #region Dependency Property/Event Fields

        public static readonly DependencyProperty AlternationIndexProperty;
        public static readonly DependencyProperty ClickModeProperty;
        public static readonly DependencyProperty ErrorNotificationProperty;
        private static readonly DependencyPropertyKey _HasErrorPropertyKey;
        public static readonly DependencyProperty HasErrorProperty;
        public static readonly DependencyProperty HorizontalGridLineBrushProperty;
        public static readonly DependencyProperty HorizontalGridLineHeightProperty;
        public static readonly DependencyProperty IsByRowEditingEnabledProperty;
        protected static readonly DependencyPropertyKey IsCellSelectedWithinPropertyKey;
        public static readonly DependencyProperty IsCellSelectedWithinProperty;
        private static readonly DependencyPropertyKey _IsDirtyPropertyKey;
        public static readonly DependencyProperty IsDirtyProperty;
        private static readonly DependencyPropertyKey _IsEditingPropertyKey;
        public static readonly DependencyProperty IsEditingProperty;
        public static readonly DependencyProperty IsHighlightedProperty;
        public static readonly DependencyProperty IsSelectedProperty;
        public static readonly DependencyProperty IsSelectableProperty;
        public static readonly DependencyProperty PinProperty;
        public static readonly DependencyProperty KeepKeyboardFocusWhenHasErrorProperty;
        public static readonly DependencyProperty SelectOnHandledMouseEventProperty;
        public static readonly DependencyProperty ShowHorizontalGridLineProperty;
        public static readonly DependencyProperty ValidationRulesProperty;

        #endregion

        /// <summary>
        /// Initializes a new instance of the
        ///               CLR object associated with the
        ///             <see cref="AdvRowControl"/> class.
        /// </summary>
        static AdvRowControl()
        {
            UnselectedEvent = EventManager.RegisterRoutedEvent("Unselected", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(AdvRowControl));
            SelectedEvent = EventManager.RegisterRoutedEvent("Selected", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(AdvRowControl));
            BeforeSelectedEvent = EventManager.RegisterRoutedEvent("BeforeSelected", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(AdvRowControl));
            IsCellSelectedWithinChangedEvent = EventManager.RegisterRoutedEvent("IsCellSelectedWithinChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(AdvRowControl));
            PinChangedEvent = EventManager.RegisterRoutedEvent("PinChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(AdvRowControl));
            ConnectingEvent = EventManager.RegisterRoutedEvent("Connecting", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(AdvRowControl));
            DisconnectingEvent = EventManager.RegisterRoutedEvent("Disconnecting", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(AdvRowControl));
            IsDirtyChangedEvent = EventManager.RegisterRoutedEvent("IsDirtyChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(AdvRowControl));
            UserSetHeightEvent = EventManager.RegisterRoutedEvent("UserSetHeight", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(AdvRowControl));

            AlternationIndexProperty = DependencyProperty.Register(
                "AlternationIndex", typeof(int),typeof(AdvRowControl));

            // Press is the default, so selection normally happens on mouse down.
            ClickModeProperty =
                DependencyProperty.Register("ClickMode", typeof(ClickMode), typeof(AdvRowControl),
                                            new FrameworkPropertyMetadata(ClickMode.Press));

            // Errors show through the adorner template unless this is changed to MessageBox.
            ErrorNotificationProperty =
                DependencyProperty.Register("ErrorNotification", typeof(ValidationErrorNotificationType), typeof(AdvRowControl),
                    new UIPropertyMetadata(ValidationErrorNotificationType.ErrorTemplate));

            _HasErrorPropertyKey =
                DependencyProperty.RegisterReadOnly("HasError", typeof(bool), typeof(AdvRowControl),
                                     new UIPropertyMetadata(false));
            HasErrorProperty = _HasErrorPropertyKey.DependencyProperty;

            HorizontalGridLineBrushProperty =
                DependencyProperty.Register("HorizontalGridLineBrush", typeof(Brush), typeof(AdvRowControl));

            HorizontalGridLineHeightProperty =
                DependencyProperty.Register("HorizontalGridLineHeight", typeof(double), typeof(AdvRowControl),
                                            new PropertyMetadata(1.0));

            IsByRowEditingEnabledProperty =
                DependencyProperty.Register("IsByRowEditingEnabled", typeof(bool), typeof(AdvRowControl),
                                            new UIPropertyMetadata(false));

            IsCellSelectedWithinPropertyKey =
                DependencyProperty.RegisterReadOnly("IsCellSelectedWithin", typeof(bool), typeof(AdvRowControl),
                                      new UIPropertyMetadata(false, (s, e) => ((AdvRowControl) s).HandleIsCellSelectedWithinChanged()));
            IsCellSelectedWithinProperty = IsCellSelectedWithinPropertyKey.DependencyProperty;

            _IsDirtyPropertyKey =
                DependencyProperty.RegisterReadOnly("IsDirty", typeof(bool), typeof(AdvRowControl),
                                            new UIPropertyMetadata(false, (s, e) => ((AdvRowControl)s).HandleIsDirtyChanged()));
            IsDirtyProperty = _IsDirtyPropertyKey.DependencyProperty;

            _IsEditingPropertyKey =
                DependencyProperty.RegisterReadOnly("IsEditing", typeof(bool), typeof(AdvRowControl),
                                            new UIPropertyMetadata(false));
            IsEditingProperty = _IsEditingPropertyKey.DependencyProperty;

            IsHighlightedProperty =
                DependencyProperty.Register("IsHighlighted", typeof (bool), typeof (AdvRowControl),
                                            new UIPropertyMetadata(false, (s, e) => ((AdvRowControl) s).HandleIsHighlightedChanged((bool) e.NewValue)));

            // IsSelected shares AdvCellControl's property through AddOwner, adding row-specific
            // change and coerce callbacks.
            IsSelectedProperty =
                AdvCellControl.IsSelectedProperty.AddOwner(
                typeof (AdvRowControl),
                new UIPropertyMetadata(false,
                                       (s, e) => ((AdvRowControl) s).HandleIsSelectedChanged((bool) e.NewValue),
                                       (s, v) => {
                                                     // A connected row about to go from unselected to
                                                     // selected first raises BeforeSelected; a handled
                                                     // event coerces the value to false, vetoing the
                                                     // change.
                                                     if ((bool) v)
                                                     {
                                                         AdvRowControl r = (AdvRowControl) s;
                                                         if (r.IsConnected && !r.IsSelected && r.FireBeforeSelected())
                                                             return false;
                                                     }
                                                     return v;
                                                 }));

            IsSelectableProperty =
                AdvCellControl.IsSelectableProperty.AddOwner(typeof(AdvRowControl));

            PinProperty =
                DependencyProperty.Register("Pin", typeof(RowPin), typeof(AdvRowControl),
                                    new UIPropertyMetadata(RowPin.NotPinned, (s, e) => ((AdvRowControl) s).HandlePinChanged()));

            // Defaults to true, but it takes effect only together with by-row editing.
            KeepKeyboardFocusWhenHasErrorProperty =
                DependencyProperty.Register("KeepKeyboardFocusWhenHasError", typeof(bool), typeof(AdvRowControl),
                                            new UIPropertyMetadata(true));

            SelectOnHandledMouseEventProperty =
                AdvCellControl.SelectOnHandledMouseEventProperty.AddOwner(typeof(AdvRowControl));

            ShowHorizontalGridLineProperty =
                DependencyProperty.Register("ShowHorizontalGridLine", typeof(bool), typeof(AdvRowControl),
                                            new UIPropertyMetadata(false));

            ValidationRulesProperty =
                DependencyProperty.Register("ValidationRules",typeof(IList<ValidationRule>),typeof(AdvRowControl), 
                new UIPropertyMetadata(null));

            // Mouse handlers include handled events so SelectOnHandledMouseEvent can decide
            // whether they select.
            EventManager.RegisterClassHandler(typeof(AdvRowControl), UIElement.MouseDownEvent, new MouseButtonEventHandler(HandleMouseDown), true);
            EventManager.RegisterClassHandler(typeof(AdvRowControl), UIElement.MouseUpEvent, new MouseButtonEventHandler(HandleMouseUp), true);

            EventManager.RegisterClassHandler(typeof(AdvRowControl), EditingContentControl.DialogWindowOpeningEvent, new RoutedEventHandler(HandleEditorDialogWindowOpening));

            // Cell notifications bubble to the row and are filtered by ParentRow in each handler.
            EventManager.RegisterClassHandler(typeof(AdvRowControl), AdvCellControl.EditCommittedEvent, new RoutedEventHandler(HandleCellEditCommitted));
            EventManager.RegisterClassHandler(typeof(AdvRowControl), AdvCellControl.IsDirtyChangedEvent, new RoutedEventHandler(HandleCellIsDirtyChanged));
            EventManager.RegisterClassHandler(typeof(AdvRowControl), AdvCellControl.SelectedEvent, new RoutedEventHandler(HandleCellSelected));
            EventManager.RegisterClassHandler(typeof(AdvRowControl), AdvCellControl.UnselectedEvent, new RoutedEventHandler(HandleCellUnselected));
            EventManager.RegisterClassHandler(typeof(AdvRowControl), AdvCellControl.IsEditingChangedEvent, new RoutedEventHandler(HandleCellIsEditingChanged));

            // Receives validation errors raised by bindings inside the row.
            EventManager.RegisterClassHandler(typeof(AdvRowControl), Validation.ErrorEvent, new EventHandler<ValidationErrorEventArgs>(HandleValidationErrorEvent));
        }

        /// <summary>
        /// Mirrors IsEnabled into the Normal or Disabled visual state.
        /// </summary>
        public AdvRowControl()
        {
            IsEnabledChanged += (s, e) => VisualStateManager.GoToState(this, IsEnabled ? "Normal" : "Disabled", true);
        }
    }
}
