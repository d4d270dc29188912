#region Imports

using DevComponents.WPF.Controls;
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

#endregion

namespace DevComponents.WPF.Controls
{
    /// <summary>
    ///  Represents a cell in a <see cref="AdvRowControl"/>.
    /// </summary>
    /// <remarks>
    ///  Instances of this class are created automatically by the system by a
    ///  <see cref="AdvRecycleElementFactory"/> and then <see cref="AdvCellControl.Connect"/> is called
    ///  to connect the cell to specific row.
    /// </remarks>
    [TemplateVisualState(GroupName = "SelectionStates", Name = "Selected")]
    [TemplateVisualState(GroupName = "SelectionStates", Name = "Unselected")]
    [TemplateVisualState(GroupName = "CommonStates", Name = "Disabled")]
    [TemplateVisualState(GroupName = "CommonStates", Name = "Normal")]
    [TemplateVisualState(GroupName = "CommonStates", Name = "Highlighted")]
    [TemplateVisualState(GroupName = "SelectionStates", Name = "SelectedByColumn")]
    [TemplateVisualState(GroupName = "SelectionStates", Name = "InactiveSelected")]
    [System.ComponentModel.DesignTimeVisible(false)]
    public partial class AdvCellControl : ContentControl
    {
        #region Routed Events ----------------------------------------------------------------------

        /// <summary>
        /// Selected event.
        /// </summary>
        public static readonly RoutedEvent SelectedEvent = EventManager.RegisterRoutedEvent("Selected", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(AdvCellControl));

        /// <summary>
        /// Unselected event.
        /// </summary>
        public static readonly RoutedEvent UnselectedEvent = EventManager.RegisterRoutedEvent("Unselected", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(AdvCellControl));

        /// <summary>
        /// Before selected event.
        /// </summary>
        public static readonly RoutedEvent BeforeSelectedEvent = EventManager.RegisterRoutedEvent("BeforeSelected", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(AdvCellControl));

        /// <summary>
        /// Edit beginning event.
        /// </summary>
        public static readonly RoutedEvent EditBeginningEvent = EventManager.RegisterRoutedEvent("EditBeginning", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(AdvCellControl));

        /// <summary>
        /// Edit committed event.
        /// </summary>
        public static readonly RoutedEvent EditCommittedEvent = EventManager.RegisterRoutedEvent("EditCommitted", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(AdvCellControl));

        /// <summary>
        /// Is dirty changed event.
        /// </summary>
        public static readonly RoutedEvent IsDirtyChangedEvent = EventManager.RegisterRoutedEvent("IsDirtyChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(AdvCellControl));

        /// <summary>
        /// Is editing changed event.
        /// </summary>
        public static readonly RoutedEvent IsEditingChangedEvent = EventManager.RegisterRoutedEvent("IsEditingChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(AdvCellControl));

        #endregion Routed Events


        #region Dependency properties --------------------------------------------------------------

        /// <summary>
        ///  Provides access to the <see cref="AdvCellControl.BeginEditTriggerMode"/> property.
        /// </summary>
        public static readonly DependencyProperty BeginEditTriggerModeProperty = DependencyProperty.Register("BeginEditTriggerMode", typeof(BeginEditTriggerMode), typeof(AdvCellControl),
                                          new UIPropertyMetadata(BeginEditTriggerMode.ClickOrKeyDownSelected));

        private static readonly DependencyPropertyKey _CellDefinitionPropertyKey = DependencyProperty.RegisterReadOnly("CellDefinition", typeof(ColumnDefinition), typeof(AdvCellControl),
                                          new UIPropertyMetadata(null));

        /// <summary>
        ///  Provides access to the <see cref="AdvCellControl.CellDefinition"/> property.
        /// </summary>
        public static readonly DependencyProperty CellDefinitionProperty = _CellDefinitionPropertyKey.DependencyProperty;

        /// <summary>
        ///  Provides access to the <see cref="AdvCellControl.EditTemplate"/> property.
        /// </summary>
        public static readonly DependencyProperty EditTemplateProperty = DependencyProperty.Register("EditTemplate", typeof(ControlTemplate), typeof(AdvCellControl), new PropertyMetadata(null));

        /// <summary>
        ///  Provides access to the <see cref="AdvCellControl.EditorStyle"/> property.
        /// </summary>
        public static readonly DependencyProperty EditorStyleProperty = DependencyProperty.Register("EditorStyle", typeof(Style), typeof(AdvCellControl), new UIPropertyMetadata(null));

        private static readonly DependencyPropertyKey _IsDirtyPropertyKey = DependencyProperty.RegisterReadOnly("IsDirty", typeof(bool), typeof(AdvCellControl),
                                           new UIPropertyMetadata(false, (s, e) => ((AdvCellControl)s).HandleIsDirtyChanged()));

        /// <summary>
        ///  Provides access to the <see cref="AdvCellControl.IsDirty"/> property.
        /// </summary>
        public static readonly DependencyProperty IsDirtyProperty = _IsDirtyPropertyKey.DependencyProperty;

        /// <summary>
        ///  Provides access to the <see cref="AdvCellControl.IsEditable"/> property.
        /// </summary>
        public static readonly DependencyProperty IsEditableProperty = DependencyProperty.Register("IsEditable", typeof(bool), typeof(AdvCellControl),
                                          new PropertyMetadata(false, (s, e) => ((AdvCellControl)s).SetupEditorEventHandlers()));

        /// <summary>
        ///  Provides access to the <see cref="AdvCellControl.IsEditing"/> property
        /// </summary>
        public static readonly DependencyProperty IsEditingProperty = EditingContentControl.IsEditingProperty.AddOwner(typeof(AdvCellControl));

        /// <summary>
        ///  Provides access to the <see cref="AdvCellControl.IsHighlighted"/> property.
        /// </summary>
        public static readonly DependencyProperty IsHighlightedProperty = DependencyProperty.Register("IsHighlighted", typeof(bool), typeof(AdvCellControl),
                                          new UIPropertyMetadata(false, (s, e) => ((AdvCellControl)s).GoToCommonState()));

        /// <summary>
        /// Identifies the IsSelectable dependency property.
        /// </summary>
        public static readonly DependencyProperty IsSelectableProperty = DependencyProperty.Register("IsSelectable", typeof(bool), typeof(AdvCellControl),
                                                      new PropertyMetadata(true));

        /// <summary>
        /// Identifies the <see cref="AdvCellControl.IsSelected"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty IsSelectedProperty = DependencyProperty.Register("IsSelected", typeof(bool), typeof(AdvCellControl),
                                          new UIPropertyMetadata(false, (s, e) => ((AdvCellControl)s).HandleIsSelectedChanged((bool)e.NewValue),
                                              (s, v) =>
                                              {
                                                  // Selection requests run through this coercion; only
                                                  // a change to true is checked, so deselecting is
                                                  // never refused.
                                                  if ((bool)v)
                                                  {
                                                      var c = (AdvCellControl)s;
                                                      // A cell whose own IsSelectable or whose row's
                                                      // IsSelectable is false coerces a select request
                                                      // back to false, so IsSelected stays false.
                                                      if (!c.IsSelectableInternal)
                                                          return false;
                                                      // A BeforeSelected handler that marks the event
                                                      // handled vetoes the selection; the coerced value
                                                      // becomes false and the changed callback does not
                                                      // fire.
                                                      if (c.FireBeforeSelected())
                                                          return false;
                                                  }

                                                  return v;
                                              }));

        /// <summary>
        /// Identifies the SelectOnHandledMouseEvent dependency property.
        /// </summary>
        public static readonly DependencyProperty SelectOnHandledMouseEventProperty = DependencyProperty.Register("SelectOnHandledMouseEvent", typeof(bool), typeof(AdvCellControl),
                                                      new UIPropertyMetadata(true));

        #endregion Dependency properties


        #region Fields -----------------------------------------------------------------------------

        /// <summary>
        /// Set once OnApplyTemplate has run; SetupEditorEventHandlers and
        /// SetPropertiesFromDefinition do nothing until it is true, and Connect uses it to force
        /// ApplyTemplate.
        /// </summary>
        private bool _IsTemplateApplied;

        #endregion Fields


        #region Construction -----------------------------------------------------------------------

        static AdvCellControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(AdvCellControl), new FrameworkPropertyMetadata(typeof(AdvCellControl)));
            // Registered with handledEventsToo set to true, so the class sees mouse-up even after
            // a child has marked it handled; HandleMouseUp then decides whether to act on it.
            EventManager.RegisterClassHandler(typeof(AdvCellControl), MouseUpEvent, new MouseButtonEventHandler(HandleMouseUp), true);

            ValidationErrorAdorner.RegisterClassErrorAdorner(typeof(AdvCellControl));

            // IsEditing is shared with EditingContentControl, so the override must pass the same
            // read-only key for the private setter to keep working on this type.
            IsEditingProperty.OverrideMetadata(typeof(AdvCellControl), new UIPropertyMetadata(false,
                (s, e) => ((AdvCellControl)s).HandleIsEditingChanged()), EditingContentControl.IsEditingPropertyKey);
        }

        #endregion Construction



        #region Events -----------------------------------------------------------------------------

        /// <summary>
        ///  Occurs when a cell is selected.
        /// </summary>
        public event RoutedEventHandler Selected
        {
            add { AddHandler(SelectedEvent, value); }
            remove { RemoveHandler(SelectedEvent, value); }
        }

        /// <summary>
        ///  Occurs when a cell is unselected.
        /// </summary>
        public event RoutedEventHandler Unselected
        {
            add { AddHandler(UnselectedEvent, value); }
            remove { RemoveHandler(UnselectedEvent, value); }
        }

        /// <summary>
        ///  Occurs after cell is about to be.
        /// </summary>
        public event RoutedEventHandler BeforeSelected
        {
            add { AddHandler(BeforeSelectedEvent, value); }
            remove { RemoveHandler(BeforeSelectedEvent, value); }
        }

        /// <summary>
        ///  Occurs when edit is initiated on the cell.
        /// </summary>
        public event RoutedEventHandler EditBeginning
        {
            add { AddHandler(EditBeginningEvent, value); }
            remove { RemoveHandler(EditBeginningEvent, value); }
        }

        /// <summary>
        ///  Occurs when an edit is committed to the cell.
        /// </summary>
        public event RoutedEventHandler EditCommitted
        {
            add { AddHandler(EditCommittedEvent, value); }
            remove { RemoveHandler(EditCommittedEvent, value); }
        }

        /// <summary>
        ///  Occurs when the value of <see cref="IsDirty"/> changes
        /// </summary>
        public event RoutedEventHandler IsDirtyChanged
        {
            add { AddHandler(IsDirtyChangedEvent, value); }
            remove { RemoveHandler(IsDirtyChangedEvent, value); }
        }

        /// <summary>
        ///  Occurs when the value of <see cref="IsEditing"/> changes
        /// </summary>
        public event RoutedEventHandler IsEditingChanged
        {
            add { AddHandler(IsEditingChangedEvent, value); }
            remove { RemoveHandler(IsEditingChangedEvent, value); }
        }

        #endregion Events


        #region Public properties ------------------------------------------------------------------

        /// <summary>
        ///  Gets the <see cref="EditingContentControl"/> for the cell.
        /// </summary>
        public EditingContentControl Editor { get; private set; }

        /// <summary>
        ///  Gets the <see cref="AdvRowControl"/> that contains the cell.
        /// </summary>
        public AdvRowControl ParentRow { get; private set; }

        /// <summary>
        /// Gets the position of the cell in the generated row.
        /// </summary>
        internal int IndexInRow => CellDefinition == null ? -1 : CellDefinition.IndexInParent;

        /// <summary>
        /// Gets a value that indicates whether the cell is currently connected to an item.
        /// </summary>
        public bool IsConnected { get; protected set; }

        /// <summary>
        ///  Gets or sets a <see cref="BeginEditTriggerMode"/> value indicating how editing of the cell
        ///  is initiated.
        /// </summary>
        public BeginEditTriggerMode BeginEditTriggerMode
        {
            get { return (BeginEditTriggerMode)GetValue(BeginEditTriggerModeProperty); }
            set { SetValue(BeginEditTriggerModeProperty, value); }
        }

        /// <summary>
        ///  Gets the <see cref="ColumnDefinition"/> this cell represents. This is a dependency property.
        /// </summary>
        public ColumnDefinition CellDefinition
        {
            get { return (ColumnDefinition)GetValue(CellDefinitionProperty); }
            private set { SetValue(_CellDefinitionPropertyKey, value); }
        }

        /// <summary>
        ///  Gets or sets the template that should be used when the cell is switched to editing
        ///  mode. This is a dependency property.
        /// </summary>
        public ControlTemplate EditTemplate
        {
            get { return (ControlTemplate)GetValue(EditTemplateProperty); }
            set { SetCurrentValue(EditTemplateProperty, value); }
        }

        /// <summary>
        ///  Gets or sets a style for editor that is displayed when editing the value of the cell.
        ///  This is a dependency property.
        /// </summary>
        public Style EditorStyle
        {
            get { return (Style)GetValue(EditorStyleProperty); }
            set { SetCurrentValue(EditorStyleProperty, value); }
        }

        /// <summary>
        ///  Gets whether the value of this cell has been changed but not yet committed back to the
        ///  underlying data source. This is a dependency property.
        /// </summary>
        public bool IsDirty
        {
            get { return (bool)GetValue(IsDirtyProperty); }
            private set { SetValue(_IsDirtyPropertyKey, value); }
        }

        /// <summary>
        ///  Gets or sets a <see cref="DataGridCell.IsEditable"/> value indicating whether editing
        ///  of the cell is allowed. This is a dependency property.
        /// </summary>
        public bool IsEditable
        {
            get { return (bool)GetValue(IsEditableProperty); }
            set { SetValue(IsEditableProperty, value); }
        }

        /// <summary>
        ///  Gets a <see cref="DataGridCell.IsEditing"/> value indicating whether the cell is currently
        ///  in editing mode. This is a dependency property.
        /// </summary>
        public bool IsEditing
        {
            get { return (bool)GetValue(IsEditingProperty); }
            private set { SetValue(EditingContentControl.IsEditingPropertyKey, value); }
        }

        /// <summary>
        ///  Gets or sets a <see cref="DataGridCell.IsHighlighted"/> value indicating whether the cell is
        ///  currently highlighted. This is a dependency property.
        /// </summary>
        public bool IsHighlighted
        {
            get { return (bool)GetValue(IsHighlightedProperty); }
            set { SetCurrentValue(IsHighlightedProperty, value); }
        }

        /// <summary>
        /// Gets whether the cell is selectable property or not.
        /// </summary>
        public bool IsSelectable
        {
            get { return (bool)GetValue(IsSelectableProperty); }
            set { SetValue(IsSelectableProperty, value); }
        }

        /// <summary>
        ///  Gets or sets whether the cell is selected. This is a dependency property.
        /// </summary>
        public bool IsSelected
        {
            get { return (bool) GetValue(IsSelectedProperty); }
            set { SetValue(IsSelectedProperty, value); }
        }

        /// <summary>
        /// Gets or sets wheter cell should be selected with the mouse when the mouse down event is marked
        /// as handled at the time it is recieved.
        /// </summary>
        [System.ComponentModel.Category("Behavior")]
        [System.ComponentModel.Description("Determines whether the cell should be selected in the case where the mouse down event is marked as Handled at the time it is recieved.")]
        [System.ComponentModel.Browsable(true)]
        public bool SelectOnHandledMouseEvent
        {
            get { return (bool) GetValue(SelectOnHandledMouseEventProperty); }
            set { SetValue(SelectOnHandledMouseEventProperty, value); }
        }

        #endregion Public properties


        #region Public methods ---------------------------------------------------------------------

        /// <summary>
        ///  Attempts to put the cell into editing mode and return a value indicating whether editing was
        ///  successfull.
        /// </summary>
        /// <param name="initialValue">
        ///  The initial value to send to the cell editor. This is only honored for controls that handle
        ///  non-typical editing strategies such as combo boxes.
        /// </param>
        /// <returns></returns>
        public bool BeginEdit(string initialValue = null)
        {
            // Editing needs both an editor from the template and IsEditable; without either, every
            // trigger quietly returns false.
            if ((Editor == null) || !IsEditable)
                return false;

            // A repeated request while already editing counts as success and raises no second
            // EditBeginning.
            if (IsEditing)
                return true;

            var args = new RoutedEventArgs(EditBeginningEvent, this);
            OnEditBeginning(args);
            // Any EditBeginning handler can veto the edit by setting Handled.
            if (args.Handled)
                return false;

            // The editor template is cleared first so a template left by an earlier connection
            // does not survive once this cell's EditTemplate becomes null.
            Editor.ClearValue(EditingContentControl.EditingTemplateProperty);
            if (EditTemplate != null)
                Editor.EditingTemplate = EditTemplate;
            Editor.BeginEdit(initialValue);

            return true;
        }

        /// <summary>
        ///  Cancels any edits that have been made and returns the cell to non-editable mode.
        /// </summary>
        public void CancelEdit()
        {
            if (Editor == null)
                return;

            // Only a running edit is ended; ClearPendingChanges below still rolls back a dirty
            // value left after editing stopped.
            if (Editor.IsEditing)
                Editor.EndEdit(EditEndingAction.Cancel);
            ClearPendingChanges();

            // In GotFocus mode a cell that keeps focus goes straight back into editing after a
            // cancel.
            if (IsKeyboardFocusWithin && (BeginEditTriggerMode == BeginEditTriggerMode.GotFocus))
                BeginEdit();
        }

        /// <summary>
        ///  Attempts to commit any edits that have been made to the underlying data source.
        /// </summary>
        /// <param name="exitEditingMode">
        ///  Whether to exit out of editing mode or to remain in-place.
        /// </param>
        public void CommitEdit(bool exitEditingMode)
        {
            if (Editor == null)
                return;

            // Leaving edit mode commits through the editor; staying in place only pushes the
            // editor's pending value without ending the edit.
            if (Editor.IsEditing && (exitEditingMode != false))
            {
                Editor.EndEdit(EditEndingAction.Commit);
                // Re-entry for GotFocus mode is deferred to ContextIdle so focus has settled after
                // EndEdit before the cell checks whether it still holds focus.
                Dispatcher.BeginInvoke(() =>
                {
                    if (IsKeyboardFocusWithin && (BeginEditTriggerMode == BeginEditTriggerMode.GotFocus))
                        BeginEdit();
                }, DispatcherPriority.ContextIdle);
            }
            else
            {
                // Don't propogate changes up to the parent if we're already in the midst of GainFocus
                Editor.CommitPendingChanges();
            }

            // When the row is not in a row-level edit, a dirty cell writes straight to the source;
            // otherwise the row commits it later.
            if (!ParentRow.IsEditing && IsDirty)
                CommitPendingChanges();
        }

        /// <summary>
        ///  Called when the control template for the cell updates, either from loading the control initially
        ///  or from a Template property changing.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            _IsTemplateApplied = true;

            // Initialize Editor reference
            Editor = GetTemplateChild("Editor") as EditingContentControl;

            // Editor will initialize these values to its default but let's us set them
            // as needed to dispatch the appropriate events
            if (Editor != null)
            {
                // A recycled cell whose template arrives before Connect must keep its editor
                // disconnected until Connect reconnects it.
                if (!IsConnected)
                    Editor.Disconnect();
            }

            // Wire up any event handlers which need an Editor reference
            if (IsEditable)
                SetupEditorEventHandlers();

            // Go to current enabled/disabled state
            IsEnabledChanged += (a, b) =>
            {
                // Each call to OnApplyTemplate adds another handler here; they set the same state,
                // so the extra ones do no harm.
                VisualStateManager.GoToState(this, IsEnabled ? "Normal" : "Disabled", true);
            };

            // Bind to ParentRow if necessary
            if ((ParentRow != null) && SelectOnHandledMouseEventProperty.IsUnsetValue(this, true))
                this.Bind(SelectOnHandledMouseEventProperty, ParentRow, "SelectOnHandledMouseEvent");

            // The template is new, so the selection visual state is applied again to match
            // IsSelected.
            GoToSelectionState();

            // Ensure we're in disconnected state
            Unloaded += (a, b) =>
            {
                // A cell that is still connected was only moved, not discarded, so its content and
                // definition stay.
                if (IsConnected)
                    return;

                // An unloaded, disconnected cell drops its content and column definition so it
                // holds no stale item.
                ClearValue(ContentProperty);
                ClearValue(_CellDefinitionPropertyKey);
            };
        }

        /// <summary>
        ///  Called when this control has processed a key-down event from the class handler (will not be raised when
        ///  IsEditing == true.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);

            // Continue lets arrow keys leave the cell and reach its neighbours instead of wrapping
            // or stopping at the edge.
            KeyboardNavigation.SetDirectionalNavigation(this, KeyboardNavigationMode.Continue);

            if (IsEditing)
                OnKeyDownEditing(e);
            else if ((e.Key == Key.Return) && (ParentRow.ParentTable.SelectionMode == System.Windows.Controls.SelectionMode.Multiple) && IsSelectableInternal)
            {
                // With Multiple selection, Return toggles this cell's selection; the IsSelected
                // coercion can still veto turning it on.
                IsSelected = !IsSelected;
                e.Handled = true;
            }
        }

        /// <summary>
        /// Called to handle the KeyDown event when the cell is in an editing state
        /// </summary>
        /// <param name="e">The event args for this event</param>
        private void OnKeyDownEditing(KeyEventArgs e)
        {
            // Focus is recorded before the move; the key counts as handled only when focus really
            // changed.
            var focusedElement = Keyboard.FocusedElement as UIElement;
            switch (e.Key)
            {
                case Key.Right:
                    // Moving right with the editor focused may land inside the cell, so the key is
                    // consumed only when focus actually moved.
                    if (MoveFocus(new TraversalRequest(FocusNavigationDirection.Right)))
                        e.Handled = focusedElement != Keyboard.FocusedElement;
                    break;
                case Key.Left:
                    // Moving left back onto the cell itself or its editor does not count as
                    // handled, so the grid can move to the previous cell.
                    if (focusedElement != null && focusedElement.MoveFocus(new TraversalRequest(FocusNavigationDirection.Previous)))
                        e.Handled = focusedElement != Keyboard.FocusedElement && Keyboard.FocusedElement != Editor && Keyboard.FocusedElement != this;
                    break;
                case Key.Tab:
                    switch (Keyboard.Modifiers)
                    {
                        case ModifierKeys.None:
                            // Tab goes the same way as Right so it first walks through the
                            // editor's parts.
                            if (MoveFocus(new TraversalRequest(FocusNavigationDirection.Right)))
                                e.Handled = focusedElement != Keyboard.FocusedElement;
                            break;
                        case ModifierKeys.Shift:
                            // Shift+Tab follows the Left rule and is not consumed when focus only
                            // falls back to the cell or its editor.
                            if (focusedElement != null && focusedElement.MoveFocus(new TraversalRequest(FocusNavigationDirection.Previous)))
                                e.Handled = focusedElement != Keyboard.FocusedElement && Keyboard.FocusedElement != Editor && Keyboard.FocusedElement != this;
                            break;
                    }
                    break;
            }
        }

        /// <summary>
        ///  Called when an input method has been activated.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnPreviewTextInput(TextCompositionEventArgs e)
        {
            base.OnPreviewTextInput(e);

            if (IsEditing)
                return;

            // Text input is swallowed only when it may start an edit; otherwise it travels on
            // unchanged.
            e.Handled = IsEditable && CanBeginEdit(e.RoutedEvent, BeginEditTriggerMode, IsSelected || ParentRow.IsSelected);

            if (!e.Handled)
                return;

            var text = e.Text;
            // Whitespace-only input such as a space starts the edit with no initial text.
            if (System.String.IsNullOrWhiteSpace(text))
                text = null;

            // Don't initiate an edit if the text consists of anything other than punctuation and alpha/digits
            if (text == null || !text.Any(c => !Char.IsLetterOrDigit(c) && !Char.IsPunctuation(c)))
                BeginEdit(text);
        }

        /// <summary>
        ///  Releases the mouse capture when the left mouse button is released.
        /// </summary>
        /// <param name="e">Event args.</param>
        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            // Releases any capture this cell holds, such as the one taken for a drag-select,
            // before base handling runs.
            if (IsMouseCaptured)
                ReleaseMouseCapture();

            base.OnMouseLeftButtonUp(e);
        }

        /// <summary>
        ///  Invoked when an unhandled PreviewMouseDown routed event reaches an element in its route that
        ///  is derived from this class. Implement this method to add class handling for this event.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseDown(e);

            // Cells that cannot be selected, or that are editing, leave the mouse-down to their
            // content.
            if (!IsSelectableInternal || IsEditing)
                return;
            // Only the button chosen by the table's MouseSelectMode may select; the other buttons
            // pass through.
            if (ParentRow.ParentTable.MouseSelectMode == MouseSelectMode.Left && e.LeftButton != MouseButtonState.Pressed)
                return;
            if (ParentRow.ParentTable.MouseSelectMode == MouseSelectMode.Right && e.RightButton != MouseButtonState.Pressed)
                return;

            // The reason we do this dance of deselect, down, back to selected, handle it ourselves
            // is because usually the mouse down event activity of selection is handled by the selectable
            // item. When we sniff the event in PreviewMouseDown, we disable selection on the event args
            // so first the cell is unselected, but then reselected when we handle the click event.
            AdvRowControl oldActive = ParentRow.ParentTable.GetActiveRow();
            // Clicking into another row commits the active row's pending edit first.
            if (oldActive != ParentRow && oldActive != null)
            {
                if (oldActive.IsDirty)
                    oldActive.CommitEdit(DataGridEditingUnit.Row, true);

                // When that row has errors and keeps focus on error, the click is swallowed so
                // focus cannot leave it.
                if (oldActive.KeepKeyboardFocusWhenHasErrorInternal && oldActive.HasError)
                    e.Handled = true;
            }

            if (!e.Handled)
            {
                // Keeps the active item from following focus while this click is under way, unless
                // handled mouse-downs still select; HandleClick always resets the flag.
                ParentRow.ParentTable.ActiveItemHelper.ActiveItemShouldNotFollowFocus = !SelectOnHandledMouseEventInternal;
                // The handler is added with handledEventsToo set to true so it still sees a
                // mouse-down handled by content; it removes itself on first call. With drag
                // enabled, clicks go through mouse-up instead.
                if (!DragDrop.GetIsDragSource(ParentRow.ParentTable))
                    AddHandler(MouseDownEvent, new MouseButtonEventHandler(HandleMouseDown), true);
            }
        }

        /// <summary>
        ///  Handles mouse double click event.
        /// </summary>
        /// <param name="e">Event args.</param>
        protected override void OnMouseDoubleClick(MouseButtonEventArgs e)
        {
            base.OnMouseDoubleClick(e);

            // A double-click while editing is consumed so it does not start a second edit or reach
            // the row.
            if (IsEditing)
            {
                e.Handled = true;
                return;
            }

            // The cell counts as selected for the trigger mode when either it or its row is
            // selected.
            e.Handled = IsEditable && CanBeginEdit(e.RoutedEvent, BeginEditTriggerMode, IsSelected || ParentRow.IsSelected);
            if (e.Handled)
                BeginEdit();
        }

        /// <summary>
        ///  Called when the cursor is moving over the control.
        /// </summary>
        /// <param name="e">Event args.</param>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);

            if (!IsSelectableInternal || ParentRow == null || ParentRow.ParentTable == null)
                return;

            // Hover highlight changes only with no left button held, so it does not flicker during
            // a drag-select, and it never shows on a selected or editing cell.
            if (e.LeftButton != MouseButtonState.Pressed)
                IsHighlighted = ParentRow.ParentTable.HotTrack && !IsEditing && !IsSelected;
        }

        /// <summary>
        ///  Called when the mouse cursor enters the control's physical space.
        /// </summary>
        /// <param name="e">Event args.</param>
        protected override void OnMouseEnter(MouseEventArgs e)
        {
            base.OnMouseEnter(e);

            if (ParentRow == null || ParentRow.ParentTable == null)
                return;

            // Drag-extending selection needs Extended mode, no edit in the table, and no
            // drag-and-drop source, which would claim the same gesture.
            bool handledMouseMove = IsSelectableInternal
                                    && e.LeftButton == MouseButtonState.Pressed
                                    && ParentRow.ParentTable.SelectionMode == System.Windows.Controls.SelectionMode.Extended
                                    && !ParentRow.ParentTable.IsEditingWithin
                                    && !DragDrop.GetIsDragSource(ParentRow.ParentTable);
            if (handledMouseMove)
                e.Handled = SelectionExtenderHelper.ExtendSelection(this);
        }

        /// <summary>
        ///  Called when the mouse cursor leaves the control's physical space.
        /// </summary>
        /// <param name="e">Event args.</param>
        protected override void OnMouseLeave(MouseEventArgs e)
        {
            IsHighlighted = false;
            base.OnMouseLeave(e);
        }

        /// <summary>
        ///  When overridden in a derived class, measures the size in layout required for child elements and determines a size for the
        ///  System.Windows.FrameworkElement-derived class.
        /// </summary>
        /// <param name="constraint">
        ///  The available size that parent elements can give to child elements. A child element can request a larger size than the available size
        ///  provided by the constraint parameter. The actual rendered size will be the size of this element, which can end up larger than
        ///  constraint.
        /// </param>
        /// <returns></returns>
        protected override Size MeasureOverride(Size constraint)
        {
            // Any finite width constraint replaces the measured width so the cell fills its column
            // exactly; an infinite or NaN width keeps the content's own width.
            Size temp = base.MeasureOverride(constraint);

            // Make sure we fit into a column the user has specified a length for. Anything
            // smaller and we want to receive INSIDE our cell - make sure we're the width
            // of the cell which owns us.
            if (constraint.Width != Double.MaxValue && !Double.IsNaN(constraint.Width) && !Double.IsInfinity(constraint.Width))
                temp.Width = constraint.Width;

            return temp;
        }

        /// <summary>
        ///  Called when the IsKeyboardFocusWithin property changes to indicate that we should swap
        ///  ourselves in/out of editing mode.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnIsKeyboardFocusWithinChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnIsKeyboardFocusWithinChanged(e);

            if (Editor == null)
                return;

            // On gaining focus the cell enters edit mode in GotFocus mode; otherwise an editable
            // cell passes focus into its editor once input is idle.
            if (IsKeyboardFocusWithin)
            {
                if (IsEditable && (BeginEditTriggerMode == BeginEditTriggerMode.GotFocus))
                    BeginEdit();
                else if (IsEditable && !Editor.IsKeyboardFocusWithin)
                    Dispatcher.BeginInvoke(Editor.SetFocusInternal, DispatcherPriority.ContextIdle);
            }
            else if (!Editor.IsDialogWindowOpen && !this.IsContextMenuOpenWithin())
            {
                // Losing focus commits. Edit mode is left only when the window is active or
                // missing, so switching to another application keeps the edit open. While a dialog
                // or context menu from the editor is open, nothing is committed.
                Window window = Window.GetWindow(this);
                CommitEdit(window == null || window.IsActive);
            }

            // Called on both branches so the Focused state always matches IsKeyboardFocusWithin,
            // even when there is no editor.
            GoToFocusedState(IsKeyboardFocusWithin);
        }

        #endregion Methods Public



        #region Methods --------------------------------------------------------------------------

        /// <summary>
        /// Connects a cell container to the specified data item
        /// </summary>
        /// <param name="row"></param>
        /// <param name="cellDefinition"></param>
        protected internal virtual void Connect(AdvRowControl row, ColumnDefinition cellDefinition)
        {
            // A reconnect disconnects first; on a first connect the template is applied so Editor
            // exists before the editor is set up.
            if (IsConnected)
                Disconnect();

            // Apply template if it wasn't already done
            else if (!_IsTemplateApplied)
                ApplyTemplate();

            ParentRow = row;
            // DataContext follows the row's item; it is set through SetCurrentValue so bindings on
            // it survive.
            if (DataContext != ParentRow.DataContext)
                SetCurrentValue(DataContextProperty, ParentRow.DataContext);

            // Style, editor style, property bindings and the content binding are rebuilt only when
            // the column changes; reuse in the same column skips that work.
            if (cellDefinition != CellDefinition)
            {
                // Cleared first so a value left from the previous column never shows if the new
                // definition sets no content binding.
                ClearValue(ContentProperty);

                if (cellDefinition != null)
                {
                    if (cellDefinition.CellStyle != null)
                        Style = cellDefinition.CellStyle;

                    // EnsureEditorStyle runs before CellDefinition is assigned, so it works from
                    // the argument, not the property.
                    EnsureEditorStyle(cellDefinition);
                    SetPropertiesFromDefinition(cellDefinition);
                }
                SetContentBinding(cellDefinition);

                CellDefinition = cellDefinition;
            }
            // Subscribed on every connect; Disconnect unsubscribes, so the handler is attached
            // only once per connection.
            if (CellDefinition != null)
                CellDefinition.PropertyChanged += HandleCellDefinitionPropertyChanged;

            // See if this cell is selected...
            if (this.GetBindingExpression(IsSelectedProperty) == null)
                IsSelected = ParentRow.ParentTable.ShouldCellBeSelected(this);
            // Tells the row it holds a selected cell; this code never sets the flag back to false.
            if (IsSelected)
                ParentRow.IsCellSelectedWithin = true;

            GoToSelectionState();
            
            // Reconnect the editor
            if (Editor != null)
            {
                Editor.Connect();

            }

            // Set last, so the Selected and Unselected events raised by HandleIsSelectedChanged
            // during Connect are not fired.
            IsConnected = true;
        }

        /// <summary>
        /// Disconnects a cell container from its item
        /// </summary>
        protected internal virtual void Disconnect()
        {
            // Don't bother notifying of changes because the whole thing is reconnecting...
            if (Editor != null)
                Editor.Disconnect();
            // Unsubscribed so a recycled cell stops reacting to its old column.
            if (CellDefinition != null)
                CellDefinition.PropertyChanged -= HandleCellDefinitionPropertyChanged;

            // Don't bother updating because the cell is likely going to get recycled
            // We'll get updated w/in cell property changed anway
            ClearValue(IsSelectedProperty);

            // Remove content from the definition (will no longer be relevant) and null the definition
            // itself if the cell has been unloaded (because it wasn't recyclable)
            if (!IsLoaded)
            {
                // Only an unloaded cell, which will not be reused in place, drops its content and
                // definition; a loaded one keeps them for a fast reconnect.
                ClearValue(ContentProperty);
                ClearValue(_CellDefinitionPropertyKey);
            }

            // Cleared last so IsSelected changes during disconnect raise no Selected or Unselected
            // events.
            IsConnected = false;
        }

        /// <summary>
        ///  Gets whether the cell is selectable.
        /// </summary>
        protected virtual bool IsSelectableInternal
        {
            get
            {
                bool isSelectable = IsSelectable;
                // The row's IsSelectable can only narrow the cell's own setting; a cell without a
                // row uses its own flag.
                if (isSelectable && ParentRow != null)
                    isSelectable = ParentRow.IsSelectable;
                return isSelectable;
            }
        }

        /// <summary>
        /// Called when cell is selected.
        /// </summary>
        protected virtual void OnSelected()
        {
            var args = new RoutedEventArgs(AdvCellControl.SelectedEvent, this);
            RaiseEvent(args);
        }

        /// <summary>
        /// Called when cell is unselected.
        /// </summary>
        protected virtual void OnUnselected()
        {
            var args = new RoutedEventArgs(AdvCellControl.UnselectedEvent, this);
            RaiseEvent(args);
        }

        /// <summary>
        ///  Called right before a cell is selected.
        /// </summary>
        /// <param name="e"></param>
        protected void OnBeforeSelected(RoutedEventArgs e)
        {
            RaiseEvent(e);
        }

        /// <summary>
        ///  Called right before a cell is allowed to be put into editing mode.
        /// </summary>
        /// <param name="args"></param>
        protected virtual void OnEditBeginning(RoutedEventArgs args)
        {
            RaiseEvent(args);
        }

        /// <summary>
        ///  Called when an edit has been committed.
        /// </summary>
        protected virtual void OnEditCommitted()
        {
            var args = new RoutedEventArgs(EditCommittedEvent, this);
            RaiseEvent(args);
        }

        /// <summary>
        ///  Called right after the value of <see cref="IsDirty"/> changes.
        /// </summary>
        protected virtual void OnIsDirtyChanged()
        {
            var args = new RoutedEventArgs(IsDirtyChangedEvent, this);
            RaiseEvent(args);
        }

        /// <summary>
        ///  Called when the value of <see cref="IsEditing"/> changes.
        /// </summary>
        protected virtual void OnIsEditingChanged()
        {
            var args = new RoutedEventArgs(IsEditingChangedEvent, this);
            RaiseEvent(args);
        }

        #endregion
    }
}
