/*
 * Turns mouse input and editor notifications into editing, focus, selection and committed values
 * for one grid cell. A preview mouse-down attaches a one-shot HandleMouseDown that runs
 * HandleClick. When the table is a drag source, the class-level mouse-up handler runs HandleClick
 * instead. HandleClick may begin an edit, moves focus and asks the parent table to update
 * selection. A nested static helper captures the mouse on a pivot cell during a drag-select,
 * hit-tests the cell under the pointer on each move and schedules auto-scrolling near the viewport
 * edges. The editor handlers, attached or detached as IsEditable changes, copy the editor's
 * editing, dirty and validation state onto the cell.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;

namespace DevComponents.WPF.Controls
{
    /// <summary>
    /// Represents a cell in a <see cref="AdvRowControl"/>.
    /// </summary>
    public partial class AdvCellControl : ContentControl
    {
        #region Mouse events -----------------------------------------------------------------------

        /// <summary>
        /// True when the property is set or the parent row edits by row, so by-row editing still
        /// processes clicks that another element already marked handled. Reading it needs a
        /// non-null ParentRow.
        /// </summary>
        private bool SelectOnHandledMouseEventInternal
        {
            get { return SelectOnHandledMouseEvent || ParentRow.IsByRowEditingEnabled; }
        }
        /// <summary>
        /// Registered in the static constructor with handledEventsToo, so it also sees handled
        /// mouse-ups. It acts only when the table is a drag source. In that case OnPreviewMouseDown
        /// does not attach HandleMouseDown, and the click is processed here on release instead.
        /// </summary>
        private static void HandleMouseUp(object sender, MouseButtonEventArgs e)
        {
            AdvCellControl cell = (AdvCellControl)sender;
            if (e.Handled && !cell.SelectOnHandledMouseEventInternal)
                return;

            if (DragDrop.GetIsDragSource(cell.ParentRow.ParentTable))
                cell.HandleClick(e);
        }


        /// <summary>
        ///  Handles mouse down event.
        /// </summary>
        /// <param name="sender">Event source.</param>
        /// <param name="e">Event args.</param>
        private void HandleMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Detaches itself so it runs once per press. OnPreviewMouseDown attaches a fresh
            // instance on every press that gets through its checks.
            RemoveHandler(MouseDownEvent, new MouseButtonEventHandler(HandleMouseDown));
            if (e.Handled && !SelectOnHandledMouseEventInternal)
                return;

            HandleClick(e);
        }

       
        /// <summary>
        /// Handles mouse left button up event.
        /// </summary>
        /// <param name="e">Mouse event args.</param>
        private void HandleClick(MouseButtonEventArgs e)
        {
            if (ParentRow == null)
                return;

            // Clears the flag that OnPreviewMouseDown may have set, so the active item follows
            // focus again once the click is processed.
            ParentRow.ParentTable.ActiveItemHelper.ActiveItemShouldNotFollowFocus = false;

            if (!e.Handled)
            {
                // When we handle a click, we are settings focus on this grid directly so when the FocusChanged event is retransmitted
                // from our parent, it won't want to respond to focus invalidation. We just need to make sure we were successfull
                // in getting focus
                if (IsEditable)
                {
                    // The routed event here is MouseDown or MouseUp, so CanBeginEdit takes its
                    // click branch. A selected row counts as selected for the "Selected" trigger
                    // modes.
                    if (CanBeginEdit(e.RoutedEvent, BeginEditTriggerMode, IsSelected || ParentRow.IsSelected))
                        BeginEdit();
                }

                // If focus cannot be taken yet, the dispatcher retries it later.
                if (!Focus())
                    Dispatcher.BeginInvoke(Focus);
            }
            else if (!IsKeyboardFocusWithin)
            {
                // A child already handled the click and focus is outside the cell, so the row is
                // focused without a focus visual and this column becomes the focused column.
                ParentRow.FocusNoVisual();
                CellDefinition.ParentCollection.FocusedColumn = CellDefinition;
            }

            if (IsSelectableInternal)
            {
                // The modifiers are compared exactly, so Ctrl+Shift passes false for both flags
                // and is treated like a plain click. The table's answer marks the event handled.
                e.Handled = ParentRow.ParentTable != null && ParentRow.ParentTable.ProcessClickForSelection(this, Keyboard.Modifiers == ModifierKeys.Control, Keyboard.Modifiers == ModifierKeys.Shift);
            }
        }


        /// <summary>
        /// Holds a single static pivot, so only one drag-select can run at a time across all cells.
        /// _PivotCell is set only while mouse capture is held.
        /// </summary>
        private static class SelectionExtenderHelper
        {
            private static AdvCellControl _PivotCell;
            public static bool ExtendSelection(AdvCellControl pivotCell)
            {
                // A drag is already running, so false is returned and OnMouseEnter leaves the
                // event unhandled.
                if (_PivotCell != null)
                    return false;

                if (pivotCell.ParentRow == null || pivotCell.ParentRow.ParentTable == null)
                    return false;

                // An unselected pivot must first be accepted by the table; a selected pivot starts
                // the drag as it is.
                if (!pivotCell.IsSelected && !pivotCell.ParentRow.ParentTable.ExtendSelection(pivotCell))
                    return false;

                // True is returned even if capture fails, but the move, up and lost-capture
                // handlers are attached only when capture succeeds.
                if (pivotCell.CaptureMouse())
                {
                    pivotCell.MouseMove += pivotRow_MouseMove;
                    pivotCell.MouseUp += pivotRow_MouseUp;
                    pivotCell.LostMouseCapture += pivotRow_LostMouseCapture;

                    _PivotCell = pivotCell;
                }

                return true;
            }

            /// <summary>
            /// Under capture, moves arrive at the pivot cell wherever the pointer is, so the target
            /// cell is found from the position rather than the sender.
            /// </summary>
            private static void pivotRow_MouseMove(object sender, MouseEventArgs e)
            {
                ExtendSelection(e);
            }

            /// <summary>
            /// Releasing capture raises LostMouseCapture, which does the cleanup.
            /// </summary>
            private static void pivotRow_MouseUp(object sender, MouseEventArgs e)
            {
                ((UIElement)sender).ReleaseMouseCapture();
            }

            /// <summary>
            /// Detaches the handlers and clears the pivot whether capture ended by mouse-up or for
            /// any other reason, so the next drag can start.
            /// </summary>
            private static void pivotRow_LostMouseCapture(object sender, MouseEventArgs e)
            {
                UIElement element = (UIElement)sender;

                element.MouseMove -= pivotRow_MouseMove;
                element.MouseUp -= pivotRow_MouseUp;
                element.LostMouseCapture -= pivotRow_LostMouseCapture;

                _PivotCell = null;
            }

            private static void ExtendSelection(MouseEventArgs e)
            {
                // Positions are taken relative to the table's ScrollViewer, or to the table itself
                // when it has none, and hit-testing uses the same element.
                UIElement adornedElement = _PivotCell.ParentRow.ParentTable.ScrollViewer ?? (UIElement)_PivotCell.ParentRow.ParentTable;
                Point pos = e.GetPosition(adornedElement);

                // Auto-scroll uses the unclamped position, so dragging past an edge keeps
                // scrolling.
                AutoScrollForExtendedSelection(pos);

                // The point is clamped into the viewport so the hit test still lands on a cell
                // when the pointer is outside. Y is kept in 5..ViewportHeight. The lower X bound
                // adds the width not covered by AdjustedViewportWidth: with ViewportWidth 500 and
                // AdjustedViewportWidth 400, X is kept in 105..500.
                if (pos.Y < 5d)
                    pos.Y = 5d;
                else if (pos.Y > _PivotCell.ParentRow.ParentTable.ViewportHeight)
                    pos.Y = _PivotCell.ParentRow.ParentTable.ViewportHeight;
                if (pos.X < 5d + _PivotCell.ParentRow.ParentTable.ViewportWidth - _PivotCell.ParentRow.ParentTable.AdjustedViewportWidth)
                    pos.X = 5d + _PivotCell.ParentRow.ParentTable.ViewportWidth - _PivotCell.ParentRow.ParentTable.AdjustedViewportWidth;
                else if (pos.X > _PivotCell.ParentRow.ParentTable.ViewportWidth)
                    pos.X = _PivotCell.ParentRow.ParentTable.ViewportWidth;

                // If no cell is under the clamped point, the selection stays as it is.
                AdvCellControl cell = adornedElement.HitTestForOne<AdvCellControl>(pos);
                if (cell != null)
                    _PivotCell.ParentRow.ParentTable.ExtendSelection(cell);

                e.Handled = true;
            }

            private static void AutoScrollForExtendedSelection(Point pos)
            {
                ScrollViewer scroller = _PivotCell.ParentRow.ParentTable.ScrollViewer;
                if (scroller == null)
                    return;

                AutoScrollVertical(pos.Y, scroller);
                AutoScrollHorizontal(pos.X, scroller);
            }

            private static void AutoScrollVertical(double pos, ScrollViewer scrollViewer)
            {
                double scrollBy = 0;
                // The margin is the larger of 20 and half the pivot's height. Example: cell height
                // 24 gives m 24. With a 300 viewport, pos 10 scrolls by -14 and pos 290 by
                // 290-300+24 = 14.
                double m = Math.Max(20, _PivotCell.RenderSize.Height * .5);
                double viewportHeight = _PivotCell.ParentRow.ParentTable.ViewportHeight;
                if (pos < m)
                    scrollBy = -m + pos;
                else if (viewportHeight - m < pos)
                    scrollBy = pos - viewportHeight + m;

                // For logical scroll units, the pixel amount is scaled by the ScrollViewer's
                // viewport to table viewport ratio to convert it to scroll units.
                if (scrollBy != 0)
                {
                    // Scroll by pixels if needed
                    if (_PivotCell.ParentRow.ParentTable.VerticalScrollUnitsAreLogical)
                        scrollBy *= scrollViewer.ViewportHeight / viewportHeight;

                    // The target offset is fixed from the current offset now, and the scroll runs
                    // 20 ms later. Each mouse move schedules another step.
                    _PivotCell.Dispatcher.SchedualInvoke(TimeSpan.FromMilliseconds(20), new Action<double>(scrollViewer.ScrollToVerticalOffset), scrollViewer.VerticalOffset + scrollBy);
                }
            }

            private static void AutoScrollHorizontal(double pos, ScrollViewer scrollViewer)
            {
                double scrollBy = 0;
                // The margin is the larger of 20 and 15% of the cell width, and the left threshold
                // is shifted like the clamp. Example: ViewportWidth 500, AdjustedViewportWidth
                // 400, width 100 gives m 20. pos 110 scrolls by 110-120 = -10, and pos 495 by
                // 495-480 = 15.
                double m = Math.Max(20, _PivotCell.RenderSize.Width * .15);
                if (pos < m + _PivotCell.ParentRow.ParentTable.ViewportWidth - _PivotCell.ParentRow.ParentTable.AdjustedViewportWidth)
                    scrollBy = -(m + _PivotCell.ParentRow.ParentTable.ViewportWidth - _PivotCell.ParentRow.ParentTable.AdjustedViewportWidth) + pos;
                else if (_PivotCell.ParentRow.ParentTable.ViewportWidth - m < pos)
                    scrollBy = pos - (_PivotCell.ParentRow.ParentTable.ViewportWidth - m);

                if (scrollBy != 0)
                    _PivotCell.Dispatcher.SchedualInvoke(TimeSpan.FromMilliseconds(20), new Action<double>(scrollViewer.ScrollToHorizontalOffset), scrollViewer.HorizontalOffset + scrollBy);
            }
        }
        #endregion Mouse events

        #region Event handlers --------------------------------------------------------------------

        /// <summary>
        ///  Handles the Editor's EditCommitted event.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">Event args.</param>
        private void HandleEditorEditCommitted(object sender, EventArgs e)
        {
            // Without by-row editing the value is committed at once. With by-row editing it is
            // committed only if the items collection can cancel the edit later; otherwise it is
            // only validated against the source.
            if (!ParentRow.IsByRowEditingEnabled)
                CommitPendingChanges();
            else if (ParentRow.ItemOwner != null)
            {
                if (ParentRow.ItemOwner.Items.CanCancelEdit)
                    CommitPendingChanges();
                else
                {
                    // If no items collection to fall back on, we need to validate against the data source manually
                    BindingExpression bindingExpression = GetBindingExpression(ContentProperty);
                    // The expression is null when Content is not bound, for example on the
                    // new-item placeholder row.
                    if(bindingExpression != null)
                        bindingExpression.ValidateWithoutUpdate();
                }
            }

        }

        /// <summary>
        ///  Handles Editor's IsDirtyChanged event.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">Event args.</param>
        private void HandleEditorIsDirtyChanged(object sender, EventArgs e)
        {
            // A dirty editor always marks the cell dirty. A clean editor clears the cell's dirty
            // flag only when the Content equals the source property value read through the binding
            // path. A mismatch or a binding error leaves the cell dirty.
            if (Editor.IsDirty)
                IsDirty = true;
            else
            {
                BindingExpression bindingExpression = GetBindingExpression(ContentProperty);
                if (bindingExpression != null && !bindingExpression.HasError && bindingExpression.DataItem != null && bindingExpression.ParentBinding.Path != null)
                {
                    object value = bindingExpression.DataItem.GetPropertyValue(bindingExpression.ParentBinding.Path.Path);
                    object newValue = Content;
                    // A null-safe equality check: two nulls also count as equal.
                    if ((newValue != null && newValue.Equals(value)) || (newValue == null && value == null))
                        IsDirty = false;
                }
            }
        }

        /// <summary>
        ///  Handles Editor's IsEditingChanged event.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void HandleEditorIsEditingChanged(object sender, EventArgs e)
        {
            // IsEditing mirrors the editor only while the cell is editable.
            IsEditing = IsEditable && Editor.IsEditing;
        }

        /// <summary>
        ///  Handles Editor's UserChangedValue event.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void HandleEditorUserChangedValue(object sender, EventArgs e)
        {
            // While the cell shows a validation error, each user change is pushed through at once
            // so the binding can revalidate and clear it.
            bool hasError = Validation.GetHasError(this);
            if (hasError)
                Editor.CommitPendingChanges();
        }

        /// <summary>
        ///  Handles IsDirtyChanged event from our base class.
        /// </summary>
        private void HandleIsDirtyChanged()
        {
            OnIsDirtyChanged();
        }

        /// <summary>
        ///  Handles IsEditingChanged event from our base class.
        /// </summary>
        private void HandleIsEditingChanged()
        {
            // The visual state is switched before the event is raised, so handlers see the
            // template already in its editing state.
            GoToEditingState();
            OnIsEditingChanged();
        }

        /// <summary>
        /// Handles IsSelected change.
        /// </summary>
        /// <param name="newIsSelected">New IsSelected value.</param>
        private void HandleIsSelectedChanged(bool newIsSelected)
        {
            // The table is notified on both selection and deselection.
            ParentRow.ParentTable.NotifyIsSelectedChanged(this);

            if (newIsSelected)
            {
                // The subscription lasts only while selected, so Selected and SelectedInactive
                // follow the table's activity. The change callback fires only on real changes, so
                // each add is paired with a remove.
                ParentRow.ParentTable.IsActiveChanged += HandleParentTableIsActiveChanged;
                // The Contains check keeps each row item at most once in the column's list of rows
                // with a selected cell.
                if (!CellDefinition.SelectedCellRowItems.Contains(ParentRow.Item))
                    CellDefinition.SelectedCellRowItems.Add(ParentRow.Item);
                // Connect sets IsSelected before IsConnected becomes true, so connecting an
                // already selected cell raises no Selected event.
                if (IsConnected)
                    OnSelected();
            }
            else
            {
                ParentRow.ParentTable.IsActiveChanged -= HandleParentTableIsActiveChanged;
                if (CellDefinition.SelectedCellRowItems.Contains(ParentRow.Item))
                    CellDefinition.SelectedCellRowItems.Remove(ParentRow.Item);
                if (IsConnected)
                    OnUnselected();
            }

            GoToSelectionState();
        }

        /// <summary>
        ///  Handles parent table IsActivechanged event.
        /// </summary>
        /// <param name="sender">Event arg sender.</param>
        /// <param name="e">Event args.</param>
        private void HandleParentTableIsActiveChanged(object sender, EventArgs e)
        {
            // Re-evaluated because the table's IsActive chooses between Selected and
            // SelectedInactive.
            GoToSelectionState();
        }

        /// <summary>
        ///  Attaches the editor event handlers when the cell is editable and detaches them otherwise.
        /// </summary>
        private void SetupEditorEventHandlers()
        {
            // Needs both the template and the Editor part. OnApplyTemplate calls this again after
            // it resolves the Editor.
            if (Editor == null || !_IsTemplateApplied)
                return;

            if (IsEditable)
            {
                Editor.IsEditingChanged += HandleEditorIsEditingChanged;
                Editor.IsDirtyChanged += HandleEditorIsDirtyChanged;
                Editor.EditCommitted += HandleEditorEditCommitted;
                Editor.UserChangedValue += HandleEditorUserChangedValue;
                // Validation.ErrorEvent bubbles from bound elements inside the editor. Removal
                // uses a new delegate, which matches because delegates compare by target and
                // method.
                Editor.AddHandler(Validation.ErrorEvent, new EventHandler<ValidationErrorEventArgs>(HandleValidationErrorEvent));
            }
            else
            {
                Editor.IsEditingChanged -= HandleEditorIsEditingChanged;
                Editor.IsDirtyChanged -= HandleEditorIsDirtyChanged;
                Editor.EditCommitted -= HandleEditorEditCommitted;
                Editor.UserChangedValue -= HandleEditorUserChangedValue;
                Editor.RemoveHandler(Validation.ErrorEvent, new EventHandler<ValidationErrorEventArgs>(HandleValidationErrorEvent));
            }
        }

        /// <summary>
        ///  Handles changing of validation errors from the editor into the cell, since
        ///  the binding is passed around in a lot of ways...@:(
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void HandleValidationErrorEvent(object sender, ValidationErrorEventArgs e)
        {
            // Don't handle our own versions of this action (we replicate it on the editor side)
            // or results which don't have anything to do with cells
            if (e.OriginalSource != Editor)
                return;

            // The cell's own Content binding carries the error so the cell, not only the editor,
            // shows it.
            BindingExpression expression = GetBindingExpression(ContentProperty);
            if (expression == null)
                return;

            // Added copies the editor's error onto the cell binding. Removal revalidates the cell
            // binding without writing to the source, which clears the mark.
            if (e.Action == ValidationErrorEventAction.Added)
                Validation.MarkInvalid(expression, e.Error);
            else
                expression.ValidateWithoutUpdate();
        }


        #endregion Event handlers
    }
}
