/*
 * Commits and rolls back a cell's pending value, decides whether an input event may start editing,
 * moves the template between visual states, and copies ColumnDefinition settings onto the cell.
 * Connect applies the editor style, the definition's properties and the content binding through
 * these helpers. Later definition changes arrive one property at a time through
 * HandleCellDefinitionPropertyChanged. A commit flushes the editor, then the Content binding, and
 * clears IsDirty only without a binding error. Rollback flushes the editor, re-reads the binding
 * and may cancel the items collection's edit; on the placeholder row it resets Content to a
 * default.
 */
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Threading;
using DevComponents.WPF.Controls;

namespace DevComponents.WPF.Controls
{
    /// <summary>
    ///  Represents a cell in a <see cref="AdvRowControl"/>.
    /// </summary>
    public partial class AdvCellControl : ContentControl
    {
        #region Helper methods ---------------------------------------------------------------------

        /// <summary>
        ///  Commits changes to the underlying data source.
        /// </summary>
        internal void CommitPendingChanges()
        {
            // With nothing dirty or no editor there is nothing to commit.
            if (!IsDirty || Editor == null)
                return;

            if (Editor.IsDirty)
            {
                // The editor's commit can feed back through HandleEditorIsDirtyChanged and clear
                // IsDirty, and then the work is done.
                Editor.CommitPendingChanges();
                if (!IsDirty)
                    return;
            }

            // An unbound Content returns here with IsDirty still true.
            BindingExpression expression = GetBindingExpression(ContentProperty);
            if (expression == null)
                return;

            // If we don't force an update here, we'll often lose data because of
            // no data context (on horizontal columns) and other asynchronous actions
            expression.UpdateSource();

            // We're only going to mark it as edit committed if the setter succeeded...
            // however validation errors will not be reported from the editor :@(
            if (!expression.HasError)
            {
                // EditCommitted is raised while IsDirty is still true, and only when the source
                // update left no error. On an error the cell stays dirty so a later commit
                // retries.
                OnEditCommitted();
                IsDirty = false;
            }
        }

        /// <summary>
        /// Rolls back any uncommitted changes to the contents.
        /// </summary>
        internal void ClearPendingChanges()
        {
            // Same guard as the commit: nothing dirty or no editor means nothing to roll back.
            if (!IsDirty || Editor == null)
                return;

            // If we're not a new item then treat it normally
            if (!ParentRow.IsNewItemPlaceholderRow)
            {
                // Roll back any changes to the editor
                if (Editor.IsDirty)
                {
                    // Rolling back the editor can already clear IsDirty through
                    // HandleEditorIsDirtyChanged.
                    Editor.ClearPendingChanges();
                    if (!IsDirty)
                        return;
                }

                // Cancel edits at the item level
                BindingExpression expression = GetBindingExpression(ContentProperty);
                // UpdateTarget re-reads the source value into Content, which discards the
                // uncommitted value.
                if (expression != null && expression.ParentBinding != null)
                    expression.UpdateTarget();

                // Cancel edit if editing an entire row. This will rebind the object, reset the
                // editor, and then the editor will activate another call to fix the value
                if (!ParentRow.IsByRowEditingEnabled && ParentRow.ItemOwner != null)
                {
                    // Cancels an open edit on the items collection only when the row is not edited
                    // by row.
                    ItemsCollection items = ParentRow.ItemOwner.Items;
                    if (items != null && items.IsEditingItem)
                        items.CancelEdit();
                }
            }
            else
                SetContentFromDefaultValue(CellDefinition);

            // Reached on every path past the guard, even when nothing was bound, so the cell
            // always ends clean.
            IsDirty = false;
        }

        /// <summary>
        ///  Gets a value indicating whether it is currently allowable to put a cell into editing mode.
        /// </summary>
        /// <param name="initiatingEvent">
        ///  The event that should be used to determine if we should enter editing mode.
        /// </param>
        /// <param name="triggerMode">
        ///  The trigger mode the table should use that may indicate that we should enter editing mode.
        /// </param>
        /// <param name="isSelected">
        ///  A value indicating whether the cell has been selected.
        /// </param>
        /// <returns></returns>
        internal static bool CanBeginEdit(RoutedEvent initiatingEvent, BeginEditTriggerMode triggerMode, bool isSelected)
        {
            // A pure mapping from input event, trigger mode and selection to a yes or no. Example:
            // MouseDown with ClickOrKeyDownSelected falls to the last branch and returns true only
            // if isSelected. GotFocus matches no branch and always yields false here; it is
            // handled on focus change.
            bool commitEdit = false;

            if (initiatingEvent == Control.MouseDoubleClickEvent)
            {
                if (triggerMode == BeginEditTriggerMode.DoubleClick || triggerMode == BeginEditTriggerMode.DoubleClickOrKeyDown)
                    commitEdit = true;
                else if (isSelected && (triggerMode == BeginEditTriggerMode.DoubleClickSelected || triggerMode == BeginEditTriggerMode.DoubleClickOrKeyDownSelected))
                    commitEdit = true;
            }
            else if (initiatingEvent == UIElement.KeyDownEvent)
            {
                // KeyDown and PreviewTextInput accept the same trigger modes.
                if (triggerMode == BeginEditTriggerMode.ClickOrKeyDown || triggerMode == BeginEditTriggerMode.DoubleClickOrKeyDown)
                    commitEdit = true;
                else if (isSelected && (triggerMode == BeginEditTriggerMode.ClickOrKeyDownSelected || triggerMode == BeginEditTriggerMode.DoubleClickOrKeyDownSelected))
                    commitEdit = true;
            }
            else if (initiatingEvent == UIElement.PreviewTextInputEvent)
            {
                if (triggerMode == BeginEditTriggerMode.ClickOrKeyDown || triggerMode == BeginEditTriggerMode.DoubleClickOrKeyDown)
                    commitEdit = true;
                else if (isSelected && (triggerMode == BeginEditTriggerMode.ClickOrKeyDownSelected || triggerMode == BeginEditTriggerMode.DoubleClickOrKeyDownSelected))
                    commitEdit = true;
            }
            else
            {
                // Every other event, such as MouseDown or MouseUp, is treated as a click.
                if (triggerMode == BeginEditTriggerMode.Click || triggerMode == BeginEditTriggerMode.ClickOrKeyDown)
                    commitEdit = true;
                else if (isSelected)
                {
                    if (triggerMode == BeginEditTriggerMode.ClickSelected || triggerMode == BeginEditTriggerMode.ClickOrKeyDownSelected)
                        commitEdit = true;
                }
            }

            return commitEdit;
        }
        #endregion

        /// <summary>
        /// Returns whether a BeforeSelected handler marked the event handled. The IsSelected coerce
        /// callback uses this to veto selection.
        /// </summary>
        private bool FireBeforeSelected()
        {
            RoutedEventArgs args = new RoutedEventArgs(BeforeSelectedEvent, this);
            OnBeforeSelected(args);
            return args.Handled;
        }

        /// <summary>
        /// Visual State Helper
        /// </summary>
        private void GoToCommonState()
        {
            string state;

            // Disabled takes precedence over Highlighted.
            if (IsEnabled)
                state = IsHighlighted ? "Highlighted" : "Normal";
            else
                state = "Disabled";
            VisualStateManager.GoToState(this, state, true);
        }

        private void GoToSelectionState()
        {
            string state;

            // Cell selection takes precedence over column selection. Both show SelectedInactive
            // when the table is selection-focus-aware and not active. ParentRow must be non-null.
            if (IsSelected)
            {
                if (ParentRow.ParentTable.IsSelectionFocusAware && !ParentRow.ParentTable.IsActive)
                    state = "SelectedInactive";
                else
                    state = "Selected";
            }
            else if (CellDefinition != null && CellDefinition.IsSelected)
            {
                if (ParentRow.ParentTable.IsSelectionFocusAware && !ParentRow.ParentTable.IsActive)
                    state = "SelectedInactive";
                else
                    state = "SelectedByColumn";
            }
            else
                state = "Unselected";
            
            VisualStateManager.GoToState(this, state, true);
        }

        private void GoToEditingState()
        {
            VisualStateManager.GoToState(this, IsEditing ? "Editing" : "NotEditing", true);
        }

        private void GoToFocusedState(bool focused)
        {
            VisualStateManager.GoToState(this, focused ? "Focused" : "Unfocused", true);
        }

        private void SetContentBinding(ColumnDefinition cellDefinition)
        {
            // No binding availabalbe on a new row so try to use the default value from the editor
            if (ParentRow.IsNewItemPlaceholderRow)
            {
                // The placeholder row has no item to bind to, so Content gets a default value
                // instead of a binding.
                SetContentFromDefaultValue(cellDefinition);
                return;
            }

            BindingBase binding = cellDefinition.Binding;
            // With neither a binding nor a column style, an empty Binding is used, which binds
            // Content to the DataContext itself. With a style but no binding, Content is left
            // unbound.
            if (binding == null && cellDefinition.Style == null)
                binding = new Binding();
            // Validation rules run immediately, so existing errors show without waiting for an
            // edit.
            if (binding != null)
                SetBinding(ContentProperty, binding).ValidateWithoutUpdate();
        }

        private void SetContentFromDefaultValue(ColumnDefinition cellDefinition)
        {
            // The live editor's settings take precedence over the column's.
            // NewItemPlaceholderValue is used first, then the default of PropertyType. With
            // neither, Content stays as it was.
            EditorSettings settings = Editor != null ? Editor.EditorSettings : null;
            if (settings == null && cellDefinition != null)
                settings = cellDefinition.EditorSettings;
            if (settings != null)
            {
                if (settings.NewItemPlaceholderValue != null)
                    Content = settings.NewItemPlaceholderValue;
                else if (settings.PropertyType != null)
                    Content = settings.PropertyType.DefaultValue();
            }
        }

        /// <summary>
        /// Each branch reapplies only the property that changed, using the same mapping as
        /// SetPropertiesFromDefinition. The Visibility branch passes e.Property, which is
        /// ColumnDefinition.VisibilityProperty.
        /// </summary>
        private void HandleCellDefinitionPropertyChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            ColumnDefinition definition = CellDefinition;
            if (e.Property == ColumnDefinition.CellStyleProperty)
                Style = CellDefinition.CellStyle;
            else if (e.Property == ColumnDefinition.CellEditorStyleProperty)
                EnsureEditorStyle(definition);
            else if (e.Property == ColumnDefinition.IsSelectedProperty)
                HandleColumnDefinitionIsSelectedChanged((bool)e.NewValue);
            else if (e.Property == ColumnDefinition.VisibilityProperty)
                SetPropertyBinding(definition, e.Property, VisibilityProperty);
            else if (e.Property == ColumnDefinition.CellForegroundProperty)
                SetPropertyBinding(definition, ColumnDefinition.CellForegroundProperty, ForegroundProperty);
            else if (e.Property == ColumnDefinition.StringFormatProperty)
                SetPropertyBinding(definition, ColumnDefinition.StringFormatProperty, ContentStringFormatProperty);
            else if (e.Property == ColumnDefinition.CellContentTemplateProperty)
                SetPropertyBinding(definition, ColumnDefinition.CellContentTemplateProperty, ContentTemplateProperty);
            else if (e.Property == ColumnDefinition.CellEditTemplateProperty)
                SetPropertyBinding(definition, ColumnDefinition.CellEditTemplateProperty, EditTemplateProperty);
            else if (e.Property == ColumnDefinition.BeginEditTriggerModeProperty)
                SetPropertyBinding(definition, ColumnDefinition.BeginEditTriggerModeProperty, BeginEditTriggerModeProperty);
            else if (e.Property == ColumnDefinition.CellIsEditableProperty)
                SetPropertyBinding(definition, ColumnDefinition.CellIsEditableProperty, IsEditableProperty);
            else if (e.Property == ColumnDefinition.CellIsSelectableProperty)
                SetPropertyBinding(definition, ColumnDefinition.CellIsSelectableProperty, IsSelectableProperty);
            else if (e.Property == ColumnDefinition.CellHorizontalContentAlignmentProperty)
                SetPropertyBinding(definition, ColumnDefinition.CellHorizontalContentAlignmentProperty, HorizontalContentAlignmentProperty);
            else if (e.Property == ColumnDefinition.CellVerticalContentAlignmentProperty)
                SetPropertyBinding(definition, ColumnDefinition.CellVerticalContentAlignmentProperty, VerticalContentAlignmentProperty);
            else if (e.Property == ColumnDefinition.CellPaddingProperty)
                SetPropertyBinding(definition, ColumnDefinition.CellPaddingProperty, PaddingProperty);

        }

        /// <summary>
        /// Requires the template; Connect applies it first.
        /// </summary>
        private void SetPropertiesFromDefinition(ColumnDefinition cellDefinition)
        {
            if (!_IsTemplateApplied || cellDefinition == null)
                return;

            // Transfer over any properties which have more immediate values
            SetPropertyBinding(cellDefinition, ColumnDefinition.CellContentTemplateProperty, ContentTemplateProperty);
            SetPropertyBinding(cellDefinition, ColumnDefinition.CellForegroundProperty, ForegroundProperty);
            SetPropertyBinding(cellDefinition, ColumnDefinition.StringFormatProperty, ContentStringFormatProperty);
            SetPropertyBinding(cellDefinition, ColumnDefinition.VisibilityProperty, VisibilityProperty);
            SetPropertyBinding(cellDefinition, ColumnDefinition.CellEditTemplateProperty, EditTemplateProperty);
            SetPropertyBinding(cellDefinition, ColumnDefinition.BeginEditTriggerModeProperty, BeginEditTriggerModeProperty);
            SetPropertyBinding(cellDefinition, ColumnDefinition.CellIsEditableProperty, IsEditableProperty);
            SetPropertyBinding(cellDefinition, ColumnDefinition.CellIsSelectableProperty, IsSelectableProperty);
            SetPropertyBinding(cellDefinition, ColumnDefinition.CellHorizontalContentAlignmentProperty, HorizontalContentAlignmentProperty);
            SetPropertyBinding(cellDefinition, ColumnDefinition.CellVerticalContentAlignmentProperty, VerticalContentAlignmentProperty);
            SetPropertyBinding(cellDefinition, ColumnDefinition.CellPaddingProperty, PaddingProperty);
            SetPropertyBinding(cellDefinition, FrameworkContentElement.ToolTipProperty, FrameworkElement.ToolTipProperty);

            // The error template is copied only when the definition has one set and the cell's own
            // value still comes from the default or a default style.
            if (!Validation.ErrorTemplateProperty.IsUnsetValue(cellDefinition, true))
            {
                if (Validation.ErrorTemplateProperty.IsUnsetValue(this, BaseValueSource.Default, BaseValueSource.DefaultStyle, BaseValueSource.DefaultStyleTrigger))
                    Validation.SetErrorTemplate(this, Validation.GetErrorTemplate(cellDefinition));
            }
        }

        /// <summary>
        /// Clears the local value first so the check sees any style or inherited value. It binds
        /// when the definition sets the property, or when the cell has no value of its own.
        /// Example: an unset definition Padding with a Padding from the cell's style leaves the
        /// style value in place.
        /// </summary>
        private void SetPropertyBinding(ColumnDefinition cellDefinition, DependencyProperty definitionProperty, DependencyProperty propertyToSet)
        {
            ClearValue(propertyToSet);
            if (!definitionProperty.IsUnsetValue(cellDefinition, true) || propertyToSet.IsUnsetValue(this, true))
                this.Bind(propertyToSet, cellDefinition, definitionProperty);

            this.GetVisualParent<AdvTreeNode>();
        }

        /// <summary>
        /// Column selection and cell selection do not overlap: selecting the column deselects this
        /// cell, and the state then shows SelectedByColumn.
        /// </summary>
        private void HandleColumnDefinitionIsSelectedChanged(bool isSelected)
        {
            if (isSelected && IsSelected)
                IsSelected = false;
            GoToSelectionState();
        }

        /// <summary>
        /// Precedence: the column's CellEditorStyle first, then the style from its EditorSettings
        /// for the parent table, otherwise null.
        /// </summary>
        private void EnsureEditorStyle(ColumnDefinition cellDefinition)
        {
            Style style;
            if (cellDefinition.CellEditorStyle != null)
                style = cellDefinition.CellEditorStyle;
            else
                style = cellDefinition.EditorSettings == null ? null : cellDefinition.EditorSettings.GetEditorStyle(ParentRow.ParentTable);
            if (EditorStyle != style)
            {
                // After the local value is cleared, the computed style is set only when nothing
                // else supplies a value, so an EditorStyle coming from a style wins.
                ClearValue(EditorStyleProperty);
                if (EditorStyleProperty.IsUnsetValue(this, true))
                    SetValue(EditorStyleProperty, style);
            }
        }

    }
}
