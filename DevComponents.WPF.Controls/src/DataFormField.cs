using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;

namespace DevComponents.WPF.Controls
{
    /// <summary>
    /// Represents a single field inside a <see cref="DataForm"/>.
    /// </summary>
    [DesignTimeVisible(true)]
    public class DataFormField : HeaderedItemsControl
    {
        #region Resource Keys

        public static readonly ComponentResourceKey EditingBorderThicknessKey = new ComponentResourceKey(typeof(DataFormField), "EditingBorderThicknessKey");
        public static readonly ComponentResourceKey EditingBackgroundKey = new ComponentResourceKey(typeof(DataFormField), "EditingBackgroundKey");
        public static readonly ComponentResourceKey EditingBorderBrushKey = new ComponentResourceKey(typeof(DataFormField), "EditingBorderBrushKey");
        public static readonly ComponentResourceKey ReadOnlyForegroundKey = new ComponentResourceKey(typeof(DataFormField), "ReadOnlyForegroundKey");
        public static readonly ComponentResourceKey ToggleButtonStyleKey = new ComponentResourceKey(typeof(DataFormField), "ToggleButtonStyleKey");
        public static readonly ComponentResourceKey MouseOverForegroundKey = new ComponentResourceKey(typeof(DataFormField), "MouseOverForegroundKey");
        public static readonly ComponentResourceKey MouseOverBackgroundKey = new ComponentResourceKey(typeof(DataFormField), "MouseOverBackgroundKey");
        public static readonly ComponentResourceKey MouseOverBorderBrushKey = new ComponentResourceKey(typeof(DataFormField), "MouseOverBorderBrushKey");
        public static readonly ComponentResourceKey ExpandedForegroundKey = new ComponentResourceKey(typeof(DataFormField), "ExpandedForegroundKey");
        public static readonly ComponentResourceKey ExpandedBackgroundKey = new ComponentResourceKey(typeof(DataFormField), "ExpandedBackgroundKey");
        public static readonly ComponentResourceKey ExpandedBorderBrushKey = new ComponentResourceKey(typeof(DataFormField), "ExpandedBorderBrushKey");

        #endregion

        private EditingContentControl _Editor;

        #region Routed Events

        /// <summary>
        /// Identifies the <see cref="E:DataFormField.ValueChanged"/> routed event.
        /// </summary>
        public static readonly RoutedEvent ValueChangedEvent = EventManager.RegisterRoutedEvent("ValueChanged", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<object>), typeof(DataFormField));

        #endregion

        #region Dependency Properties

        /// <summary>
        /// Identifies the <see cref="DataFormField.EditorSettings"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty EditorSettingsProperty = DependencyProperty.Register("EditorSettings", typeof(EditorSettings), typeof(DataFormField), new UIPropertyMetadata(null));

        /// <summary>
        /// Identifies the <see cref="DataFormField.HeaderColumnWidth"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty HeaderColumnWidthProperty = DependencyProperty.Register("HeaderColumnWidth", typeof(double), typeof(DataFormField), new UIPropertyMetadata(double.NaN, (s, e) => ((DataFormField)s).HandleHeaderColumnWidthChanged((double)e.NewValue)));

        /// <summary>
        /// Identifies the <see cref="DataFormField.IsDirty"/> dependency property.
        /// </summary>
        private static readonly DependencyPropertyKey IsDirtyPropertyKey = DependencyProperty.RegisterReadOnly("IsDirty", typeof(bool), typeof(DataFormField), new UIPropertyMetadata(false));

        /// <summary>
        /// Identifies the <see cref="DataFormField.IsDirty"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty IsDirtyProperty = IsDirtyPropertyKey.DependencyProperty;

        /// <summary>
        /// Identifies the <see cref="DataFormField.IsExpanded"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty IsExpandedProperty = DependencyProperty.Register("IsExpanded", typeof(bool), typeof(DataFormField), new UIPropertyMetadata(false, (s, e) => ((DataFormField)s).HandleIsExpandedChanged((bool)e.NewValue)));

        /// <summary>
        /// Identifies the <see cref="DataFormField.IsReadOnly"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty IsReadOnlyProperty = DependencyProperty.Register("IsReadOnly", typeof(bool), typeof(DataFormField), new PropertyMetadata(false));

        /// <summary>
        /// Identifies the <see cref="DataFormField.PropertyName"/> dependency property
        /// </summary>
        public static readonly DependencyProperty PropertyNameProperty = DependencyProperty.Register("PropertyName", typeof(string), typeof(DataFormField), new PropertyMetadata(null, (s, e) => ((DataFormField)s).HandlePropertyNameChanged((string)e.NewValue)));

        /// <summary>
        /// Identifies the <see cref="DataFormField.Value"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(object), typeof(DataFormField), new PropertyMetadata(null, (s, e) => ((DataFormField)s).HandleValueChanged(e.OldValue, e.NewValue)));

        /// <summary>
        /// Identifies the <see cref="DataFormField.ValueStringFormat"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ValueStringFormatProperty = DependencyProperty.Register("ValueStringFormat", typeof(string), typeof(DataFormField), new PropertyMetadata(null));

        /// <summary>
        /// Identifies the <see cref="DataFormField.ValueTemplate"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ValueTemplateProperty = DependencyProperty.Register("ValueTemplate", typeof(DataTemplate), typeof(DataFormField), new PropertyMetadata(null));


        #endregion



        static DataFormField()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(DataFormField), new FrameworkPropertyMetadata(typeof(DataFormField)));
        }


        /// <summary>
        /// Initializes a new instance of the <see cref="DataFormField"/> class.
        /// </summary>
        public DataFormField()
        {
            // these handlers also receive events that are already set to handled,
            // because the mouse and focus events are sometimes handled before they get here
            this.AddHandler(PreviewMouseLeftButtonDownEvent, new MouseButtonEventHandler(HandlePreviewMouseLeftButtonDown), true);
            this.AddHandler(GotKeyboardFocusEvent, new KeyboardFocusChangedEventHandler(HandleGotKeyboardFocus), true);
        }

        #region Events

        /// <summary>
        /// Occurs if the value has changed.
        /// </summary>
        public event RoutedPropertyChangedEventHandler<object> ValueChanged
        {
            add { this.AddHandler(ValueChangedEvent, value); }
            remove { this.RemoveHandler(ValueChangedEvent, value); }
        }

        #endregion

        #region Validation


        /// <summary>
        /// Gets a value indicating whether this instance has validation errors.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance has error; otherwise, <c>false</c>.
        /// </value>
        public virtual bool HasError
        {
            get
            {
                if (_Editor == null)
                    return false; // not yet loaded properly
                return Validation.GetHasError(_Editor);
            }
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets the depth level of the <see cref="DataFormField"/>.
        /// </summary>
        /// <value>
        /// The hierarchy level.
        /// </value>
        public int HierarchyLevel
        {
            get
            {
                // Recursive up the parent chain; a root field is 0, its children 1 and so on.
                // Values above 0 mean the field edits part of its parent field's value.
                if (ParentField != null)
                    return ParentField.HierarchyLevel + 1;
                return 0; // root
            }
        }

        /// <summary>
        /// Gets a value whether the field is currently being edited.
        /// </summary>
        /// <value>
        ///     <c>true</c> if this instance is editing; otherwise, <c>false</c>.
        /// </value>
        public bool IsEditing
        {
            get { return _Editor != null && _Editor.IsEditing; }
        }

        /// <summary>
        /// Gets a reference to the parent <see cref="DataFormField"/>.
        /// </summary>
        /// <value>
        /// The parent field.
        /// </value>
        public DataFormField ParentField { get; private set; }

        /// <summary>
        /// Gets a reference to the logical parent <see cref="DataForm"/>.
        /// </summary>
        /// <value>
        /// The parent form.
        /// </value>
        public DataForm ParentForm { get; internal set; }

        /// <summary>
        /// Gets or sets the type of the property.
        /// </summary>
        /// <value>
        /// The type of the property.
        /// </value>
        public Type PropertyType { get; internal set; }

        /// <summary>
        /// Gets the value property path, e.g. "first.second.value"
        /// </summary>
        /// <value>
        /// The value path.
        /// </value>
        public string PropertyPath
        {
            get
            {
                string propertyPath = PropertyName;
                // Builds the full path from the form's data, e.g. a parent path "Address" and the
                // name "City" give "Address.City".
                if (ParentField != null)
                    propertyPath = string.Format("{0}.{1}", ParentField.PropertyPath, propertyPath);
                return propertyPath;
            }
        }

        #endregion

        #region Dependency Properties


        /// <summary>
        /// Gets or sets the settings that determine the editor for this field.
        /// </summary>
        public EditorSettings EditorSettings
        {
            get { return (EditorSettings)GetValue(EditorSettingsProperty); }
            set { SetCurrentValue(EditorSettingsProperty, value); }
        }

        /// <summary>
        /// Gets or sets the width of the left column, which is the <see cref="Header"/> column.
        /// </summary>
        /// <value>
        /// The width of the header column. The default value is an <see cref="Double.NaN"/>
        /// </value>
        [Category("Behavior"), Description("The width of the left column."), Browsable(true)]
        public double HeaderColumnWidth
        {
            get { return (double)GetValue(HeaderColumnWidthProperty); }
            set { SetCurrentValue(HeaderColumnWidthProperty, value); }
        }

        /// <summary>
        /// Gets or sets whether the <see cref="Value"/> in this field was changed.
        /// </summary>
        /// <value>
        ///     <c>true</c> if this instance is dirty; otherwise, <c>false</c>.
        /// </value>
        public bool IsDirty
        {
            get { return (bool)GetValue(IsDirtyProperty); }
            set { SetValue(IsDirtyPropertyKey, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the <see cref="DataFormField"/> is expanded, to show the child fields.
        /// </summary>
        /// <value>
        ///     <c>true</c> if it is expanded; otherwise, <c>false</c>.
        /// </value>
        public bool IsExpanded
        {
            get { return (bool)GetValue(IsExpandedProperty); }
            set { SetValue(IsExpandedProperty, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the <see cref="Value"/> is read-only.
        /// </summary>
        /// <value>
        ///     <c>true</c> if this instance is read only; otherwise, <c>false</c>.
        /// </value>
        public bool IsReadOnly
        {
            get { return (bool)GetValue(IsReadOnlyProperty); }
            set { SetValue(IsReadOnlyProperty, value); }
        }

        /// <summary>
        /// Gets or sets the name of the combined or relative property.
        /// </summary>
        /// <value>
        /// The name of the combine property.
        /// </value>
        public string PropertyName
        {
            get { return (string)GetValue(PropertyNameProperty); }
            set { SetValue(PropertyNameProperty, value); }
        }

        /// <summary>
        /// Gets or sets the value for the <see cref="DataFormField"/>.
        /// </summary>
        public object Value
        {
            get { return GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        /// <summary>
        /// Gets or sets a composite string that specifies how to format the <see cref="Value"/> string, if it is displayed in a <see cref="EditingContentControl"/>.
        /// </summary>
        /// <value>
        /// The value string format.
        /// </value>
        public string ValueStringFormat
        {
            get { return (string)GetValue(ValueStringFormatProperty); }
            set { SetValue(ValueStringFormatProperty, value); }
        }

        /// <summary>
        /// Gets or sets the <see cref="DataTemplate"/> used to display the <see cref="Value"/>.
        /// </summary>
        /// <value>
        /// The value template.
        /// </value>
        public DataTemplate ValueTemplate
        {
            get { return (DataTemplate)GetValue(ValueTemplateProperty); }
            set { SetValue(ValueTemplateProperty, value); }
        }

        #endregion

        #region Overrides

        /// <inheritdoc />
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // The descriptor is found through the parent's item container generator, so it is only
            // available once this field is a generated container of a DataForm or of a parent
            // field.
            DataFormFieldDescriptor descriptor = GetFieldDescriptor();
            if (descriptor != null)
                PrepareFieldFromDescriptor(this, descriptor);

            // The template part named "Editor" must be an EditingContentControl; if it is missing,
            // editing, validation (HasError) and key handling all stay inactive for this field.
            _Editor = GetTemplateChild("Editor") as EditingContentControl;

            // PropertyName may already have been set by the descriptor above, so the binding is
            // built after the descriptor has been applied and after _Editor is known, since
            // PrepareForProperty only schedules EnsureEditorProperties when an editor exists.
            PrepareForProperty(PropertyName);
        }

        /// <inheritdoc />
        protected override Size MeasureOverride(Size constraint)
        {
            if (!HasItems)
                return base.MeasureOverride(constraint);

            Size retValue = base.MeasureOverride(constraint);
            // Measuring first gives the headers of the sub-fields a DesiredSize; all of them are
            // then set to the widest one.
            EnsureHeaderColumnWidths(GetSubFields(false).ToList(), this);

            return retValue;
        }

        /// <inheritdoc />
        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is DataFormField;
        }

        /// <inheritdoc />
        protected override DependencyObject GetContainerForItemOverride()
        {
            return new DataFormField();
        }

        /// <inheritdoc />
        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);
            // Sub-fields take the form's Data as their DataContext because their binding path is
            // the full PropertyPath, starting from the root data.
            element.Bind(DataContextProperty, ParentForm, "Data", BindingMode.OneWay);

            DataFormField field = element as DataFormField;
            if (field != null)
            {
                field.ParentForm = ParentForm;
                field.ParentField = this;
            }

            // This runs for each container that is prepared, so a field with sub-fields gets its
            // own value before its children bind against it.
            EnsurePropertyValueForSubFields();
        }

        /// <inheritdoc />
        protected override void OnGotFocus(RoutedEventArgs e)
        {
            base.OnGotFocus(e);

            if (!IsEditing)
                BeginEdit();
        }

        /// <inheritdoc />
        protected override void OnLostKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnLostKeyboardFocus(e);

            // When focus leaves the application or window, NewFocus is null; editing stays active
            // so it continues when focus comes back.
            if (e.NewFocus == null)
                return;

            // Focus moving between elements inside the field, such as the editor and its parts,
            // does not end the edit.
            if (!this.IsKeyboardFocusWithin)
                EndEdit(true);
        }

        /// <inheritdoc />
        protected override void OnLostFocus(RoutedEventArgs e)
        {
            base.OnLostFocus(e);

            if (!this.IsKeyboardFocusWithin)
                EndEdit(true);
        }

        /// <inheritdoc />
        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);

            if (_Editor == null)
                return; // not in a proper visual tree yet

            switch (e.Key)
            {
                case Key.Return:

                    // Return moves focus to the next field below, which ends this field's edit
                    // through the lost-focus handling.
                    UIElement element = FocusManager.GetFocusedElement(this) as UIElement;
                    if (element != null)
                        element.MoveFocus(new TraversalRequest(FocusNavigationDirection.Down));
                    break;

                case Key.Escape:

                    // Esc pressed inside a popup of the editor is handled only after the popup has
                    // processed it, at ContextIdle.
                    Popup popup = VisualTreeExtensions.GetVisualParent<Popup>((DependencyObject)e.OriginalSource, null, true);
                    if (popup == null)
                    {
                        _Editor.ClearPendingChanges();
                        return; // not a popup: nothing else to do
                    }
                    // Else: some value editors (such as lists) will use Esc to close the Popup
                    // without data being pushed back into the bindings, so first update the bindings ourselves
                    Dispatcher.BeginInvoke(() =>
                    {
                        _Editor.ClearPendingChanges();
                        if (_Editor.IsEditing)
                            _Editor.SetFocusInternal(); // ensure focus is kept on the editing control
                    }, DispatcherPriority.ContextIdle);

                    break;
            }
        }

        #endregion


        /// <summary>
        /// Forces a pending update in this field.
        /// </summary>
        /// <remarks>
        /// This method will forces a pending update from the UI to the bound value if the form has
        /// an open editor. This has only an effect if the field is in edit mode and the parent <see cref="DataForm"/>
        /// has <see cref="DataForm.CommitChanges"/> set to <c>false</c>.
        /// </remarks>
        public void CommitPendingChanges()
        {
            BindingExpression binding = GetBindingExpression(ValueProperty);
            if (binding != null)
            {
                // push the update from the value editor to the bound value
                binding.UpdateSource();
            }

            // Deferred to ContextIdle so the child's write above has finished before the parent is
            // pushed. When the parent's type is a value type, writing the child changes only a
            // copy, so the parent value must be written back to its own source as well. For a
            // field with no parent, the method returns before that step.
            Dispatcher.BeginInvoke(() =>
            {
                // When ParentField is null this reads ParentForm.DataType, so ParentForm must be
                // set by the time this runs.
                Type type = ParentField != null ? ParentField.PropertyType : ParentForm.DataType;
                if (!type.IsValueType || ParentField == null)
                    return;
                // the value of the parent field has changed, push this change to the data
                BindingExpression parentBinding = ParentField.GetBindingExpression(ValueProperty);
                if (parentBinding != null)
                    parentBinding.UpdateSource();
            }, DispatcherPriority.ContextIdle);
        }

        /// <summary>
        /// Clears any changes made in the value <see cref="EditingContentControl"/> and resets it to the original value.
        /// </summary>
        public void ClearPendingChanges()
        {
            BindingExpression binding = GetBindingExpression(ValueProperty);
            if (binding != null)
            {
                // overrides anything the user typed and pushes the current value in the source to the target
                binding.UpdateTarget();
            }
        }

        /// <summary>
        /// Gets all direct sub <see cref="DataFormField"/> items.
        /// </summary>
        /// <param name="deep">if set to <c>true</c> include all sub items in nested fields.</param>
        /// <returns>An enumeration of <see cref="DataFormField"/> items.</returns>
        public IEnumerable<DataFormField> GetSubFields(bool deep)
        {
            foreach (object item in Items)
            {
                DataFormField field = ItemContainerGenerator.ContainerFromItem(item) as DataFormField;
                if (field == null)
                    continue;

                if (deep && field.HasItems)
                {
                    foreach (DataFormField subField in field.GetSubFields(true))
                        yield return subField;
                }

                yield return field;
            }
        }


        /// <summary>
        /// Raises the <see cref="ValueChanged"/> event.
        /// </summary>
        /// <param name="oldValue">The old value.</param>
        /// <param name="newValue">The new value.</param>
        protected virtual void OnPropertyValueChanged(object oldValue, object newValue)
        {
            RaiseEvent(new RoutedPropertyChangedEventArgs<object>(oldValue, newValue, ValueChangedEvent));
        }


        // make sure that all sub items start at the same point for the header content
        internal static void EnsureHeaderColumnWidths(IList<DataFormField> fields, DataFormField parentField)
        {
            // The parent's own width counts as the lowest bound, with NaN taken as 0. For example,
            // a parent at NaN and headers of 40 and 65 set every sub-field to 65.
            double headerWidth;
            if (parentField != null)
            {
                headerWidth = parentField.HeaderColumnWidth;
                if (double.IsNaN(headerWidth))
                    headerWidth = 0;
            }
            else
                headerWidth = 0;

            foreach (DataFormField subField in fields)
            {
                // A field without a header gives NaN and does not affect the maximum.
                double subFieldWidth = subField.GetHeaderDesiredWidth();
                if (!double.IsNaN(subFieldWidth))
                    headerWidth = Math.Max(subFieldWidth, headerWidth);
            }

            foreach (DataFormField subField in fields)
            {
                subField.HeaderColumnWidth = headerWidth;
            }
        }


        private void BeginEdit()
        {
            if (IsReadOnly || _Editor == null)
                return;
            _Editor.BeginEdit();
        }

        private void EndEdit(bool commit)
        {
            if (_Editor == null || !_Editor.IsEditing)
                return;
            _Editor.EndEdit(commit ? EditEndingAction.Commit : EditEndingAction.Cancel);
        }


        private void HandlePreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A mouse press on a field already in edit mode would restart the edit, so it is
            // ignored.
            if (IsReadOnly || IsEditing)
                return;
            BeginEdit();
        }

        private void HandleGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (IsReadOnly || IsEditing)
                return;
            BeginEdit();
        }

        private void HandleIsExpandedChanged(bool isExpanded)
        {
            // Expanding a field shows its sub-fields for editing, so the field's own in-cell edit
            // is committed first.
            if (isExpanded && IsEditing)
                EndEdit(true);
        }

        private void HandlePropertyNameChanged(string propertyName)
        {
            if (!IsLoaded || string.IsNullOrEmpty(propertyName))
                return;
            PrepareForProperty(propertyName);
        }

        private void HandleValueChanged(object oldValue, object newValue)
        {
            // When PropertyType could not be found by reflection, it is taken from the first
            // non-null value and never changed afterwards.
            if (PropertyType == null && newValue != null)
                PropertyType = newValue.GetType();

            // Only changes made while editing are handled; when the binding loads or refreshes the
            // value while the field is not editing, nothing is committed and no event is raised.
            if (!IsEditing || Equals(oldValue, newValue))
                return;

            // The value is written at once only when the form commits changes and there is no
            // validation error; otherwise it stays pending and the field is marked dirty.
            if (!HasError && ParentForm.CommitChanges)
                CommitPendingChanges();
            else
                IsDirty = true;

            // A sub-field changes part of its parent's value, so the parent's displayed text is
            // refreshed after the change has settled.
            if (HierarchyLevel > 0 && ParentField._Editor != null)
                Dispatcher.BeginInvoke(ParentField._Editor.InvalidateContentString, DispatcherPriority.ContextIdle);

            Type type = ParentField != null ? ParentField.PropertyType : ParentForm.DataType;
            // A parent type without change notification will not tell sibling bindings that the
            // value changed, so each sibling field re-reads its value from the source.
            if (ParentField != null && type.GetInterface("INotifyPropertyChanged") == null)
            {
                Dispatcher.BeginInvoke(() =>
                {
                    foreach (object item in ParentField.Items)
                    {
                        DataFormField field = ParentField.ItemContainerGenerator.ContainerFromItem(item) as DataFormField;
                        if (field == null)
                            continue;
                        BindingExpression binding = field.GetBindingExpression(ValueProperty);
                        if (binding != null)
                            binding.UpdateTarget();
                    }
                });
            }

            OnPropertyValueChanged(oldValue, newValue);
        }

        private void HandleHeaderColumnWidthChanged(double newWidth)
        {
            // Setting the width of the sub-fields is deferred so it does not run in the middle of
            // the property change. NaN and 0 mean no width is set yet, so nothing is passed on to
            // the sub-fields.
            if (!HasItems || newWidth == 0 || double.IsNaN(newWidth))
                return;
            Dispatcher.BeginInvoke(() => EnsureHeaderColumnWidths(GetSubFields(false).ToList(), this));
        }

        private void PrepareForProperty(string propertyName)
        {
            if (propertyName == null)
                return;

            PropertyInfo propertyInfo = null;
            if (PropertyType == null)
            {
                // With no PropertyType yet, the type comes from the parent's property; if the
                // parent data is not there yet, setup is retried once it arrives.
                propertyInfo = GetPropertyInfo();
                if (propertyInfo == null)
                {
                    WaitForParentData();
                    return;
                }
                PropertyType = propertyInfo.PropertyType;
            }

            // setup the settings that determines the editor for this field
            if (EditorSettings == null)
            {
                EditorSettings = EditorSettingsFactory.GetSettings(PropertyType);

                // complex types need a different way to edit
                if (HasItems)
                    EditorSettings.IsInCellEditingEnabled = false;
            }

            bool isValuePropertyWritable = !IsReadOnly;
            if (isValuePropertyWritable)
            {
                // check what the descriptor has set
                DataFormFieldDescriptor descriptor = GetFieldDescriptor();
                // A descriptor's IsFieldWritable overrides the reflection check on the property
                // setter.
                if (descriptor != null && descriptor.IsFieldWritable != null)
                    isValuePropertyWritable = descriptor.IsFieldWritable.Value;
                else
                {
                    // check if the property is writable
                    if (propertyInfo == null)
                        propertyInfo = GetPropertyInfo();
                    if (propertyInfo != null)
                        isValuePropertyWritable = propertyInfo.CanWrite && propertyInfo.GetSetMethod() != null;
                }

                // if there is no property setter, we cannot edit it
                if (IsReadOnlyProperty.IsUnsetValue(this, true) && !isValuePropertyWritable)
                    IsReadOnly = !HasItems && !PropertyType.IsList();
            }

            // update the binding for the value
            Binding valueBinding = new Binding(PropertyPath)
            {
                Mode = isValuePropertyWritable ? BindingMode.TwoWay : BindingMode.OneWay,
                UpdateSourceTrigger = UpdateSourceTrigger.Explicit,
                NotifyOnValidationError = true,
                ValidatesOnExceptions = true,
                ValidatesOnDataErrors = true,
                NotifyOnSourceUpdated = true,
            };
            ClearValue(ValueProperty);
            // ClearValue comes first so a value set locally earlier (for example by
            // EnsurePropertyValueForSubFields) does not remain alongside the new binding.
            BindingOperations.SetBinding(this, ValueProperty, valueBinding);

            if (_Editor != null)
                Dispatcher.BeginInvoke(EnsureEditorProperties, DispatcherPriority.DataBind);
        }

        private void WaitForParentData()
        {
            if (ParentForm == null)
                return;

            // The handler removes itself from whichever event it was added to, so setup is retried
            // only once per wait.
            RoutedPropertyChangedEventHandler<object> handler = null;
            handler = (a, b) =>
                {
                    if (ParentField != null)
                        ParentField.ValueChanged -= handler;
                    else
                        ParentForm.DataChanged -= handler;
                    PrepareForProperty(PropertyName);
                };
            // It waits on the parent field when that field has no value, otherwise on the form's
            // data; if both are present, no handler is added and setup is not retried.
            if (ParentField != null && ParentField.Value == null)
                ParentField.ValueChanged += handler;
            else if (ParentForm.Data == null)
                ParentForm.DataChanged += handler;
        }

        private void ParentForm_DataChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            ParentForm.DataChanged -= ParentForm_DataChanged;
            PrepareForProperty(PropertyName);
        }

        private void EnsurePropertyValueForSubFields()
        {
            // A sub-field with no value, even after it is read from the parent's value or the
            // form's data, is made read-only because there is nothing to edit.
            if (Value != null || IsReadOnly)
                return;

            if (PropertyName != null)
            {
                object propertyValue = ParentField != null ? ParentField.Value : ParentForm.Data;
                if (propertyValue != null)
                    Value = propertyValue.GetPropertyValue(PropertyName);
            }

            if (Value == null)
                IsReadOnly = true;
        }

        private double GetHeaderDesiredWidth()
        {
            if (Header != null)
            {
                FrameworkElement header = GetTemplateChild("Header") as FrameworkElement;
                if (header != null)
                {
                    // The header is measured with unlimited space so its natural width is known
                    // even when it has not yet been laid out.
                    if (!header.IsMeasureValid)
                        header.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                    return header.DesiredSize.Width;
                }
            }

            return double.NaN;
        }

        private void EnsureEditorProperties()
        {
            // Runs at DataBind priority after the value binding is set; each property is copied
            // only when no local value or style has set it on the editor already.
            EditingContentControl editor = _Editor;

            // validate control
            editor.ValidateOnContentChange = true;

            // copy template and format properties
            if (ContentControl.ContentTemplateProperty.IsUnsetValue(editor, BaseValueSource.Default, BaseValueSource.DefaultStyle))
                editor.Bind(ContentControl.ContentTemplateProperty, this, "ValueTemplate", BindingMode.OneWay);

            if (ContentControl.ContentStringFormatProperty.IsUnsetValue(editor, BaseValueSource.Default, BaseValueSource.DefaultStyle))
                editor.Bind(ContentControl.ContentStringFormatProperty, this, "ValueStringFormat", BindingMode.OneWay);

            // copy border properties
            if (Control.BorderThicknessProperty.IsUnsetValue(editor, BaseValueSource.Default, BaseValueSource.DefaultStyle))
                editor.SetResourceReference(Control.BorderThicknessProperty, EditingBorderThicknessKey);
            if (Control.BorderBrushProperty.IsUnsetValue(editor, BaseValueSource.Default, BaseValueSource.DefaultStyle))
                editor.SetResourceReference(Control.BorderBrushProperty, EditingBorderBrushKey);

            // copy editing properties
            if (EditingContentControl.EditingBorderThicknessProperty.IsUnsetValue(editor, BaseValueSource.Default, BaseValueSource.DefaultStyle))
                editor.SetResourceReference(EditingContentControl.EditingBorderThicknessProperty, EditingBorderThicknessKey);
            if (EditingContentControl.EditingBorderBrushProperty.IsUnsetValue(editor, BaseValueSource.Default, BaseValueSource.DefaultStyle))
                editor.SetResourceReference(EditingContentControl.EditingBorderBrushProperty, EditingBorderBrushKey);
            if (EditingContentControl.EditingBackgroundProperty.IsUnsetValue(editor, BaseValueSource.Default, BaseValueSource.DefaultStyle))
                editor.SetResourceReference(EditingContentControl.EditingBackgroundProperty, EditingBackgroundKey);

            // copy validation template
            if (Validation.ErrorTemplateProperty.IsUnsetValue(editor, true))
            {
                ControlTemplate control = Validation.GetErrorTemplate(this);
                if (control != null)
                    Validation.SetErrorTemplate(editor, control);
            }

            // bind content
            Binding contentBinding = new Binding("Value")
            {
                Mode = BindingMode.TwoWay,
                Source = this,
                ValidatesOnExceptions = true,
                NotifyOnValidationError = true,
                UpdateSourceTrigger = UpdateSourceTrigger.Explicit
            };
            editor.SetBinding(ContentControl.ContentProperty, contentBinding);
        }

        private static void PrepareFieldFromDescriptor(DataFormField field, DataFormFieldDescriptor descriptor)
        {
            // set properties
            field.Bind(HeaderProperty, descriptor, "DisplayName", BindingMode.OneWay);
            if (descriptor.IsReadOnly != null)
                field.IsReadOnly = descriptor.IsReadOnly.Value;
            if (descriptor.IsExpanded != null)
                field.IsExpanded = descriptor.IsExpanded.Value;
            if (descriptor.EditorSettings != null)
                field.EditorSettings = descriptor.EditorSettings;
            // A descriptor with sub-fields makes them this field's items; those items become child
            // fields through GetContainerForItemOverride.
            if (descriptor.HasSubFields)
                field.ItemsSource = descriptor.SubFields;
            if (descriptor.PropertyType != null)
                field.PropertyType = descriptor.PropertyType;
            if (descriptor.PropertyName != null)
                field.PropertyName = descriptor.PropertyName;
            if (descriptor.StringFormat != null)
                field.ValueStringFormat = descriptor.StringFormat;
            if (descriptor.ValueTemplate != null)
                field.ValueTemplate = descriptor.ValueTemplate;
            if (descriptor.FieldStyle != null)
                field.Style = descriptor.FieldStyle;
        }

        private PropertyInfo GetPropertyInfo()
        {
            string propertyName = PropertyName;
            if (propertyName == null || ParentForm == null)
                return null;

            Type dataType = ParentField != null ? ParentField.PropertyType : ParentForm.DataType;
            // Only public instance properties found on the parent's type are seen here; a nested
            // path in PropertyName is not resolved by GetProperty.
            return dataType == null ? null : dataType.GetProperty(propertyName);
        }

        private DataFormFieldDescriptor GetFieldDescriptor()
        {
            // The parent field takes precedence over the form, because sub-field descriptors are
            // items of the parent field, not of the form.
            ItemsControl parent = ParentField ?? (ItemsControl)ParentForm;
            if (parent != null)
                return parent.ItemContainerGenerator.ItemFromContainer(this) as DataFormFieldDescriptor;
            return null;
        }
    }
}
