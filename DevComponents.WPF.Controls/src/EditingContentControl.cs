/*
 * Hosts one value as Content and edits it through a string mirror, ContentString, which is bound
 * back to this control's Content with an explicit-update TwoWay binding (OneWay when read-only)
 * and an optional converter taken from EditorSettings. Typed text changes ContentString, and
 * HandleContentStringChanged recomputes IsDirty against the value read directly from the Content
 * binding's source. CommitPendingChanges pushes ContentString into Content and then Content into
 * that source, clearing IsDirty and raising EditCommitted when the source accepts it. IsEditing,
 * IsDropDownOpen and IsDialogWindowOpen drive focus, drop-down and modal-dialog behavior through
 * their property-changed callbacks. Binding setup and settings propagation run only after the
 * template is applied, and Connect and Disconnect attach and drop the string binding.
 */
namespace DevComponents.WPF.Controls
{
    using System;
    using System.ComponentModel;
    using System.Globalization;
    using System.Linq;
    using System.Reflection;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Threading;

    /// <summary>
    /// The static constructor points the default style key at this type, so the theme style keyed
    /// by EditingContentControl supplies the look; the ComponentResourceKey fields name further
    /// resources for templates and editor styles.
    /// </summary>
    [DesignTimeVisible(false)]
    public class EditingContentControl : ContentControl
    {
        public EditingContentControl()
        {
        }

        /// <summary>
        /// Plain CLR flag, not a dependency property, so it raises no change notification. While
        /// false, OnContentChanged and HandleContentStringChanged do not treat changes as edits,
        /// and SetupContentStringBinding does nothing when it is passed this flag. It starts true
        /// through its backing field.
        /// </summary>
        public bool IsConnected
        {
            get => 
                this._IsConnected;
            set => 
                this._IsConnected = value;
        }

        /// <summary>
        /// When true, Validate runs after load, after Connect, after each DataContext change and on
        /// each tracked Content change. The Loaded handler is only added during the first
        /// OnApplyTemplate, so turning this on later does not add that validation on load.
        /// </summary>
        public bool ValidateOnContentChange { get; set; }

        public event EventHandler IsEditingChanged;

        public event EventHandler IsDirtyChanged;

        public event EventHandler IsDialogWindowOpenChanged;

        public event EventHandler EditCommitted;

        /// <summary>
        /// Raised through Dispatcher.ScheduleInvoke from OnContentChanged and
        /// HandleContentStringChanged. A Content change produced by pushing ContentString into
        /// Content does not queue it from OnContentChanged, because
        /// _UpdatingContentFromContentString is set during that push.
        /// </summary>
        public event EventHandler UserChangedValue;

        /// <summary>
        /// Bubbling routed event raised by OpenDialogWindow just before ShowDialog, with the new
        /// Window as the event source. A handler may adjust the window; if it sets Handled, the
        /// window is not shown, editing does not start, and IsDialogWindowOpen is not reset by this
        /// class.
        /// </summary>
        public event RoutedEventHandler DialogWindowOpening
        {
            add
            {
                base.AddHandler(DialogWindowOpeningEvent, value);
            }
            remove
            {
                base.RemoveHandler(DialogWindowOpeningEvent, value);
            }
        }

        /// <summary>
        /// SetFocusInternal gives keyboard focus to the first UIElement returned by GetVisuals for
        /// this control whose value here is true.
        /// </summary>
        public static bool GetRequestKeyboardFocusOnEnter(DependencyObject obj) => 
            ((bool) obj.GetValue(RequestKeyboardFocusOnEnterProperty));

        public static void SetRequestKeyboardFocusOnEnter(DependencyObject obj, bool value)
        {
            obj.SetValue(RequestKeyboardFocusOnEnterProperty, value);
        }

        /// <summary>
        /// Most setters here use SetCurrentValue, which changes the effective value without
        /// replacing a binding or style trigger. EnsureInheritedEditorSettingsProperties clears
        /// this property and refills it from EditorSettings when nothing else supplies it.
        /// </summary>
        public bool AlwaysShowTextBox
        {
            get => 
                ((bool) base.GetValue(AlwaysShowTextBoxProperty));
            set => 
                base.SetCurrentValue(AlwaysShowTextBoxProperty, value);
        }

        /// <summary>
        /// When true, a tracked Content change that leaves IsDirty true is committed at once, and
        /// each change of ContentString is pushed into Content immediately rather than waiting for
        /// EndEdit.
        /// </summary>
        public bool CommitOnContentChanged
        {
            get => 
                ((bool) base.GetValue(CommitOnContentChangedProperty));
            set => 
                base.SetCurrentValue(CommitOnContentChangedProperty, value);
        }

        /// <summary>
        /// Typed as object and exposed read-only; its value comes from the binding
        /// SetupContentStringBinding places on ContentStringProperty. HandleContentStringChanged
        /// only reacts to string or null values, so any other type written here is ignored.
        /// </summary>
        public object ContentString =>
            base.GetValue(ContentStringProperty);

        /// <summary>
        /// OpenDialogWindow needs a public parameterless constructor on this type that builds a
        /// Window; for any other type, or null, setting IsDialogWindowOpen shows nothing. Its
        /// setter uses SetValue, unlike most properties here.
        /// </summary>
        public System.Type DialogWindowType
        {
            get => 
                ((System.Type) base.GetValue(DialogWindowTypeProperty));
            set => 
                base.SetValue(DialogWindowTypeProperty, value);
        }

        public ControlTemplate DropDownTemplate
        {
            get => 
                ((ControlTemplate) base.GetValue(DropDownTemplateProperty));
            set => 
                base.SetCurrentValue(DropDownTemplateProperty, value);
        }

        public bool DropDownClosesOnClick
        {
            get => 
                ((bool) base.GetValue(DropDownClosesOnClickProperty));
            set => 
                base.SetCurrentValue(DropDownClosesOnClickProperty, value);
        }

        public ControlTemplate EditingTemplate
        {
            get => 
                ((ControlTemplate) base.GetValue(EditingTemplateProperty));
            set => 
                base.SetCurrentValue(EditingTemplateProperty, value);
        }

        /// <summary>
        /// Registered as attached so styles and other elements can carry it as well; the instance
        /// wrapper below reads and writes the same property on this control.
        /// </summary>
        public static Brush GetEditingBackground(DependencyObject obj) => 
            ((Brush) obj.GetValue(EditingBackgroundProperty));

        public static void SetEditingBackground(DependencyObject obj, Brush value)
        {
            obj.SetValue(EditingBackgroundProperty, value);
        }

        public Brush EditingBackground
        {
            get => 
                ((Brush) base.GetValue(EditingBackgroundProperty));
            set => 
                base.SetCurrentValue(EditingBackgroundProperty, value);
        }

        public static Brush GetEditingBorderBrush(DependencyObject obj) => 
            ((Brush) obj.GetValue(EditingBorderBrushProperty));

        public static void SetEditingBorderBrush(DependencyObject obj, Brush value)
        {
            obj.SetValue(EditingBorderBrushProperty, value);
        }

        public Brush EditingBorderBrush
        {
            get => 
                ((Brush) base.GetValue(EditingBorderBrushProperty));
            set => 
                base.SetCurrentValue(EditingBorderBrushProperty, value);
        }

        public static Thickness GetEditingBorderThickness(DependencyObject obj) => 
            ((Thickness) obj.GetValue(EditingBorderThicknessProperty));

        public static void SetEditingBorderThickness(DependencyObject obj, Thickness value)
        {
            obj.SetValue(EditingBorderThicknessProperty, value);
        }

        public Thickness EditingBorderThickness
        {
            get => 
                ((Thickness) base.GetValue(EditingBorderThicknessProperty));
            set => 
                base.SetCurrentValue(EditingBorderThicknessProperty, value);
        }

        /// <summary>
        /// Attached so OpenDialogWindow can place the same settings on the dialog window. The
        /// change callback only runs HandleSettingsChanged when the target is an
        /// EditingContentControl, so setting it on a window has no effect here.
        /// </summary>
        public static EditorSettings GetEditorSettings(DependencyObject obj) => 
            ((EditorSettings) obj.GetValue(EditorSettingsProperty));

        public static void SetEditorSettings(DependencyObject obj, EditorSettings value)
        {
            obj.SetValue(EditorSettingsProperty, value);
        }

        /// <summary>
        /// Setting it runs HandleSettingsChanged, which fills empty fields of the settings object
        /// from this control and, once the template is applied, re-derives the local properties and
        /// rebuilds the string binding.
        /// </summary>
        public EditorSettings EditorSettings
        {
            get => 
                ((EditorSettings) base.GetValue(EditorSettingsProperty));
            set => 
                base.SetCurrentValue(EditorSettingsProperty, value);
        }

        /// <summary>
        /// BeginEdit clears this before each edit, so it only holds the text passed to the most
        /// recent BeginEdit call.
        /// </summary>
        public string InitialText
        {
            get => 
                ((string) base.GetValue(InitialTextProperty));
            set => 
                base.SetCurrentValue(InitialTextProperty, value);
        }

        public bool IsButtonHighlightedOnMouseOver
        {
            get => 
                ((bool) base.GetValue(IsButtonHighlightedOnMouseOverProperty));
            set => 
                base.SetCurrentValue(IsButtonHighlightedOnMouseOverProperty, value);
        }

        /// <summary>
        /// Setting it true opens the dialog synchronously inside the change callback, because
        /// ShowDialog blocks; OpenDialogWindow sets it back to false after the window closes. While
        /// IsReadOnly is true the callback neither opens a window nor raises
        /// IsDialogWindowOpenChanged, but the value stays as set.
        /// </summary>
        public bool IsDialogWindowOpen
        {
            get => 
                ((bool) base.GetValue(IsDialogWindowOpenProperty));
            set => 
                base.SetCurrentValue(IsDialogWindowOpenProperty, value);
        }

        /// <summary>
        /// Uses SetValue, so it replaces a local binding. Opening enters edit mode; closing ends
        /// edit mode only when IsInCellEditingEnabled is false.
        /// </summary>
        public bool IsDropDownOpen
        {
            get => 
                ((bool) base.GetValue(IsDropDownOpenProperty));
            set => 
                base.SetValue(IsDropDownOpenProperty, value);
        }

        /// <summary>
        /// Only this class (and the assembly, through the internal key) can set it. The coerce
        /// callback forces it to false while IsReadOnly is true, so BeginEdit on a read-only
        /// control leaves it false.
        /// </summary>
        public bool IsEditing
        {
            get => 
                ((bool) base.GetValue(IsEditingProperty));
            private set => 
                base.SetValue(IsEditingPropertyKey, value);
        }

        /// <summary>
        /// Holds whether the current Content or text differs from the value in the Content
        /// binding's source, as computed by DetermineIsDirty; a successful commit clears it and
        /// raises EditCommitted.
        /// </summary>
        public bool IsDirty
        {
            get => 
                ((bool) base.GetValue(IsDirtyProperty));
            private set => 
                base.SetValue(_IsDirtyPropertyKey, value);
        }

        /// <summary>
        /// Defaults to true and may be overwritten from EditorSettings. When false, ContentString
        /// changes are not treated as edits, and closing the drop-down or the dialog also ends edit
        /// mode.
        /// </summary>
        public bool IsInCellEditingEnabled
        {
            get => 
                ((bool) base.GetValue(IsInCellEditingEnabledProperty));
            set => 
                base.SetCurrentValue(IsInCellEditingEnabledProperty, value);
        }

        /// <summary>
        /// Changing it runs HandleIsReadOnlyChanged. It also blocks commits and the dialog, and
        /// SetupContentStringBinding reads it to choose OneWay or TwoWay.
        /// </summary>
        public bool IsReadOnly
        {
            get => 
                ((bool) base.GetValue(IsReadOnlyProperty));
            set => 
                base.SetValue(IsReadOnlyProperty, value);
        }

        /// <summary>
        /// Does one-time wiring on the first template application; later re-templating only moves
        /// focus into the new template when editing.
        /// </summary>
        public override void OnApplyTemplate()
        {
            // The old flag is kept so the one-time block runs once, while the flag is already true
            // for the methods it calls, since SetupContentStringBinding and
            // EnsureInheritedEditorSettingsProperties do nothing until it is set.
            bool wasTemplateApplied = this._IsTemplateApplied;
            this._IsTemplateApplied = true;
            if (!wasTemplateApplied)
            {
                // Queued at Send priority with the EditorSettings value current at this point, so
                // the Style it may assign is applied after this method returns rather than during
                // template application.
                base.Dispatcher.BeginInvoke(new Action<EditorSettings>(this.EnsureInheritedEditorSettingsProperties), DispatcherPriority.Send, new object[] { this.EditorSettings });
                // Passes true regardless of IsConnected, so the string binding exists after the
                // first template even on a control that starts disconnected.
                this.SetupContentStringBinding(true);
                if (this.IsConnected)
                {
                    // A new DataContext rebinds Content; IsConnected is dropped so those Content
                    // changes are not counted as user edits, then restored by a queued
                    // Send-priority callback that also validates when enabled. This handler is
                    // only attached when the control was connected at first template application.
                    base.DataContextChanged += delegate {
                        if (this.IsConnected)
                        {
                            this.IsConnected = false;
                            base.Dispatcher.BeginInvoke(new Action(delegate {
                                this.IsConnected = true;
                                if (this.ValidateOnContentChange)
                                {
                                    this.Validate();
                                }
                            }), DispatcherPriority.Send, new object[0]);
                        }
                    };
                }
                if (this.ValidateOnContentChange)
                {
                    // Content changes before Loaded are never tracked, so validation runs once the
                    // control is loaded.
                    base.Loaded += delegate (object sender, RoutedEventArgs e) {
                        this.Validate();
                    };
                }
            }
            // When editing is already on, focus goes into the newly applied template.
            if (this.IsEditing)
            {
                this.SetFocusInternal();
            }
            base.OnApplyTemplate();
        }

        /// <summary>
        /// Pushes a new non-null format into EditorSettings.StringFormat. Before Loaded, settings
        /// that are not the type default are left untouched, so during initialization their own
        /// StringFormat wins; default-for-type settings are updated at any time.
        /// EnsureInheritedEditorSettingsProperties moves the format in the opposite direction.
        /// </summary>
        protected override void OnContentStringFormatChanged(string oldContentStringFormat, string newContentStringFormat)
        {
            EditorSettings editorSettings;
            base.OnContentStringFormatChanged(oldContentStringFormat, newContentStringFormat);
            if (newContentStringFormat != null)
            {
                editorSettings = this.EditorSettings;
                if (editorSettings != null)
                {
                    if (!editorSettings.IsDefaultForType && !base.IsLoaded)
                    {
                        return;
                    }
                    editorSettings.StringFormat = newContentStringFormat;
                }
            }
        }

        /// <summary>
        /// A Content change counts as an edit only when connected, loaded, not equal to the old
        /// value by object.Equals, and of an acceptable type.
        /// </summary>
        protected override void OnContentChanged(object oldContent, object newContent)
        {
            base.OnContentChanged(oldContent, newContent);
            // EnsureContentType returns false after it has already replaced Content with a
            // converted value; that assignment re-enters this method, so the outer call stops
            // here. With PropertyType int and new content "5", Content becomes 5 and the nested
            // call does the dirty check.
            if ((this.IsConnected && (base.IsLoaded && !Equals(oldContent, newContent))) && this.EnsureContentType(oldContent, newContent))
            {
                // contentChanging is true, so DetermineIsDirty compares the new content itself
                // with the source value.
                this.IsDirty = this.DetermineIsDirty(true, newContent, null);
                if (this.ValidateOnContentChange)
                {
                    this.Validate();
                }
                if (this.IsDirty && this.CommitOnContentChanged)
                {
                    // Passes false because the new value is already in Content, so only Content's
                    // binding is pushed and ContentString is not pushed back first.
                    this.CommitPendingChanges(false);
                }
                // Skipped when the change came from UpdateContentStringSource pushing text into
                // Content.
                if (!this._UpdatingContentFromContentString)
                {
                    base.Dispatcher.ScheduleInvoke(new Action(this.OnUserChangedValue), new object[0]);
                }
            }
        }

        /// <summary>
        /// Rebuilds the string binding when a template is set after loading where there was none,
        /// or whenever the template is removed; SetupContentStringBinding only adds the converter
        /// and validation rule while ContentTemplate is null.
        /// </summary>
        protected override void OnContentTemplateChanged(DataTemplate oldContentTemplate, DataTemplate newContentTemplate)
        {
            base.OnContentTemplateChanged(oldContentTemplate, newContentTemplate);
            if (((base.IsLoaded && (oldContentTemplate == null)) || (newContentTemplate == null)))
            {
                this.SetupContentStringBinding(this.IsConnected);
            }
        }

        /// <summary>
        /// InitialText is cleared first so it only carries this call's text. Setting IsEditing to
        /// true starts focus handling in HandleIsEditingChanged, unless coercion keeps it false
        /// because the control is read-only.
        /// </summary>
        public void BeginEdit(string initialText = null)
        {
            this.ClearValue(InitialTextProperty);
            if (initialText != null)
            {
                this.InitialText = initialText;
            }
            this.IsEditing = true;
        }

        public void EndEdit(EditEndingAction action)
        {
            UIElement focusedElement;
            // Clean edit: focus moves to the previous element before edit mode ends, and nothing
            // is committed or discarded.
            if (this.IsEditing && !this.IsDirty)
            {
                if (base.IsKeyboardFocusWithin)
                {
                    focusedElement = Keyboard.FocusedElement as UIElement;
                    if (focusedElement != null)
                    {
                        focusedElement.MoveFocus(new TraversalRequest(FocusNavigationDirection.Previous));
                    }
                }
                this.IsEditing = false;
            }
            else
            {
                // Taken for a dirty edit and also whenever the control is not editing, so
                // EndEdit(Commit) can still push a dirty value outside edit mode.
                if (base.IsKeyboardFocusWithin)
                {
                    focusedElement = Keyboard.FocusedElement as UIElement;
                    // When focus cannot move yet, DispatcherHelper.WaitForPriority(ContextIdle) is
                    // called and the move is tried once more.
                    if ((focusedElement != null) && !focusedElement.MoveFocus(new TraversalRequest(FocusNavigationDirection.Previous)))
                    {
                        DispatcherHelper.WaitForPriority(DispatcherPriority.ContextIdle);
                        focusedElement.MoveFocus(new TraversalRequest(FocusNavigationDirection.Previous));
                    }
                }
                // Every action other than Commit, including Cancel, discards the pending text and
                // content.
                switch (action)
                {
                    case EditEndingAction.Commit:
                        this.CommitPendingChanges();
                        break;

                    default:
                        this.ClearPendingChanges();
                        break;
                }
                this.IsEditing = false;
            }
        }

        /// <summary>
        /// Passes true so the typed text is pushed into Content before Content is pushed to its
        /// source.
        /// </summary>
        public void CommitPendingChanges()
        {
            this.CommitPendingChanges(true);
        }

        /// <summary>
        /// Reloads Content from its source and then ContentString from Content, so the text shows
        /// the restored value. IsDirty is not set here; the change handlers these updates trigger
        /// recompute it when they run.
        /// </summary>
        public void ClearPendingChanges()
        {
            BindingExpression bindingExpression = base.GetBindingExpression(ContentControl.ContentProperty);
            if (bindingExpression != null)
            {
                bindingExpression.UpdateTarget();
            }
            BindingExpression contentStringExpression = base.GetBindingExpression(ContentStringProperty);
            if (contentStringExpression != null)
            {
                contentStringExpression.UpdateTarget();
            }
        }

        /// <summary>
        /// Pushes the typed text through the string binding into Content. With no active binding
        /// nothing is pushed and it returns true. With updateIfErrorState false, an existing
        /// validation error on the control skips the push, but the binding's own error state is
        /// still returned.
        /// </summary>
        internal bool UpdateContentStringSource(bool updateIfErrorState)
        {
            BindingExpression bindingExpression = base.GetBindingExpression(ContentStringProperty);
            if ((bindingExpression != null) && (bindingExpression.Status == BindingStatus.Active))
            {
                if (updateIfErrorState || !Validation.GetHasError(this))
                {
                    // Set for the duration of the push so OnContentChanged does not queue
                    // UserChangedValue for it; the finally block resets the flag even if
                    // UpdateSource throws.
                    this._UpdatingContentFromContentString = true;
                    try
                    {
                        bindingExpression.UpdateSource();
                    }
                    finally
                    {
                        this._UpdatingContentFromContentString = false;
                    }
                }
                return !bindingExpression.HasError;
            }
            return true;
        }

        /// <summary>
        /// Refreshes the text from Content, dropping any text that has not been pushed; does
        /// nothing unless the string binding is active.
        /// </summary>
        public void InvalidateContentString()
        {
            BindingExpression bindingExpression = base.GetBindingExpression(ContentStringProperty);
            if ((bindingExpression != null) && (bindingExpression.Status == BindingStatus.Active))
            {
                bindingExpression.UpdateTarget();
            }
        }

        /// <summary>
        /// Before the first template, ApplyTemplate leads to OnApplyTemplate, which builds the
        /// binding itself; afterwards the binding is rebuilt here. IsConnected is set last, so text
        /// produced by the rebuild is not taken as a user edit when the control was disconnected.
        /// </summary>
        public virtual void Connect()
        {
            if (!this._IsTemplateApplied)
            {
                this.ApplyTemplate();
            }
            else
            {
                this.SetupContentStringBinding(true);
                if (this.ValidateOnContentChange)
                {
                    this.Validate();
                }
            }
            this.IsConnected = true;
        }

        /// <summary>
        /// ClearValue on ContentStringProperty removes the binding as well as the value; the
        /// resulting change reaches HandleContentStringChanged, which ignores it because
        /// IsConnected is already false.
        /// </summary>
        public virtual void Disconnect()
        {
            this.IsConnected = false;
            base.ClearValue(ContentStringProperty);
        }

        /// <summary>
        /// Commits only when dirty, editable, the text push (if requested) succeeds, and the
        /// control shows no validation error. Content's binding must be active; IsDirty clears and
        /// EditCommitted fires only if the source took the value without error, so a rejected value
        /// stays dirty.
        /// </summary>
        private void CommitPendingChanges(bool ensureContentStringSource)
        {
            if ((this.IsDirty && !this.IsReadOnly) && ((!ensureContentStringSource || this.UpdateContentStringSource(false)) && !Validation.GetHasError(this)))
            {
                BindingExpression bindingExpression = base.GetBindingExpression(ContentControl.ContentProperty);
                if ((bindingExpression != null) && (bindingExpression.Status == BindingStatus.Active))
                {
                    bindingExpression.UpdateSource();
                    if (!bindingExpression.HasError)
                    {
                        this.IsDirty = false;
                        this.OnEditCommitted();
                    }
                }
            }
        }

        /// <summary>
        /// Runs EditorSettings.ValidationRules in order against Content itself, not the text. The
        /// first failing rule marks the Content binding invalid and stops the loop; when all pass,
        /// an existing error is cleared. With no rules or no Content binding nothing changes, so an
        /// earlier error stays.
        /// </summary>
        private void Validate()
        {
            EditorSettings editorSettings = this.EditorSettings;
            if ((editorSettings != null) && (editorSettings.ValidationRules.Count != 0))
            {
                BindingExpression bindingExpression = base.GetBindingExpression(ContentControl.ContentProperty);
                if (bindingExpression != null)
                {
                    object objToValidate = base.Content;
                    bool isValid = true;
                    foreach (ValidationRule rule in editorSettings.ValidationRules)
                    {
                        ValidationResult result = rule.Validate(objToValidate, CultureInfo.CurrentUICulture);
                        if (!result.IsValid)
                        {
                            isValid = false;
                            Validation.MarkInvalid(bindingExpression, new ValidationError(rule, bindingExpression, result.ErrorContent, null));
                            break;
                        }
                    }
                    if (isValid && Validation.GetHasError(this))
                    {
                        Validation.ClearInvalid(bindingExpression);
                    }
                }
            }
        }

        /// <summary>
        /// Each raiser below copies the handler to a local before the null check, so a handler
        /// removed in between cannot cause a null dereference.
        /// </summary>
        protected virtual void OnEditCommitted()
        {
            EventHandler editCommitted = this.EditCommitted;
            if (editCommitted != null)
            {
                editCommitted(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Called last in HandleIsEditingChanged, after focus has been queued or the drop-down
        /// closed and the text refreshed.
        /// </summary>
        protected virtual void OnIsEditingChanged()
        {
            EventHandler isEditingChanged = this.IsEditingChanged;
            if (isEditingChanged != null)
            {
                isEditingChanged(this, EventArgs.Empty);
            }
        }

        protected virtual void OnIsDirtyChanged()
        {
            EventHandler isDirtyChanged = this.IsDirtyChanged;
            if (isDirtyChanged != null)
            {
                isDirtyChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Invoked through Dispatcher.ScheduleInvoke from the content and text change handlers, not
        /// directly inside those property callbacks.
        /// </summary>
        protected virtual void OnUserChangedValue()
        {
            EventHandler userChangedValue = this.UserChangedValue;
            if (userChangedValue != null)
            {
                userChangedValue(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Prefers the first descendant marked RequestKeyboardFocusOnEnter and otherwise focuses
        /// the control itself. When the marked element already holds focus, this control holds it
        /// within too, so neither branch acts.
        /// </summary>
        internal void SetFocusInternal()
        {
            UIElement reference = VisualTreeExtensions.GetVisuals<UIElement>(this, null).FirstOrDefault<UIElement>(new Func<UIElement, bool>(EditingContentControl.GetRequestKeyboardFocusOnEnter));
            if ((reference != null) && !reference.IsKeyboardFocusWithin)
            {
                reference.FocusOn();
            }
            else if (!base.IsKeyboardFocusWithin)
            {
                this.FocusOn();
            }
        }

        /// <summary>
        /// On entering edit mode, focus is queued at ContextIdle so the search runs after pending
        /// work at higher priorities such as the template change. On leaving, the drop-down closes
        /// and the text is reloaded from Content, discarding uncommitted typing.
        /// </summary>
        private void HandleIsEditingChanged(bool newIsEditing)
        {
            if (newIsEditing && !base.IsKeyboardFocusWithin)
            {
                base.Dispatcher.BeginInvoke(new Action(this.SetFocusInternal), DispatcherPriority.ContextIdle, new object[0]);
            }
            if (!newIsEditing)
            {
                // Closing the drop-down runs HandleIsDropDownOpenChanged, which may set IsEditing
                // to false again; it is already false, so no second notification follows.
                if (this.IsDropDownOpen)
                {
                    this.IsDropDownOpen = false;
                }
                BindingExpression bindingExpression = base.GetBindingExpression(ContentStringProperty);
                if (bindingExpression != null)
                {
                    bindingExpression.UpdateTarget();
                }
            }
            this.OnIsEditingChanged();
        }

        /// <summary>
        /// Only reacts once the template is applied. Becoming read-only cancels a running edit;
        /// becoming editable rebuilds a string binding that is not TwoWay, which is the OneWay
        /// binding built while read-only.
        /// </summary>
        private void HandleIsReadOnlyChanged(bool isReadOnly)
        {
            if (this._IsTemplateApplied)
            {
                if (isReadOnly)
                {
                    if (this.IsEditing)
                    {
                        this.EndEdit(EditEndingAction.Cancel);
                    }
                }
                else
                {
                    BindingExpression bindingExpression = base.GetBindingExpression(ContentStringProperty);
                    if ((bindingExpression != null) && (bindingExpression.ParentBinding.Mode != BindingMode.TwoWay))
                    {
                        this.SetupContentStringBinding(this.IsConnected);
                    }
                }
            }
        }

        private void HandleIsDirtyChanged(bool oldIsDirty, bool newIsDirty)
        {
            if (oldIsDirty != newIsDirty)
            {
                this.OnIsDirtyChanged();
            }
        }

        /// <summary>
        /// Fills missing fields of the settings object itself: PropertyType from the runtime type
        /// of Content (Content 3.5 gives typeof(double)) and StringFormat from ContentStringFormat.
        /// Before the template is applied only these fills happen; OnApplyTemplate then queues the
        /// rest.
        /// </summary>
        private void HandleSettingsChanged(EditorSettings newSettings)
        {
            if (newSettings != null)
            {
                if ((newSettings.PropertyType == null) && (base.Content != null))
                {
                    newSettings.PropertyType = base.Content.GetType();
                }
                if ((newSettings.StringFormat == null) && (base.ContentStringFormat != null))
                {
                    newSettings.StringFormat = base.ContentStringFormat;
                }
                if (this._IsTemplateApplied)
                {
                    this.EnsureInheritedEditorSettingsProperties(newSettings);
                    this.SetupContentStringBinding(this.IsConnected);
                }
            }
        }

        /// <summary>
        /// The binding expression is read before either branch because both may use it.
        /// </summary>
        private void HandleIsDropDownOpenChanged(bool isDropDownOpen)
        {
            BindingExpression bindingExpression = base.GetBindingExpression(ContentStringProperty);
            if (isDropDownOpen)
            {
                // Opening while editing in-cell with dirty text pushes the text into Content
                // first, so the drop-down starts from the typed value; edit mode then starts,
                // subject to the read-only coercion.
                if (this.IsInCellEditingEnabled && (this.IsEditing && (this.IsDirty && (bindingExpression != null))))
                {
                    bindingExpression.UpdateSource();
                }
                this.IsEditing = true;
            }
            else
            {
                if (!this.IsInCellEditingEnabled)
                {
                    this.IsEditing = false;
                }
                if (bindingExpression != null)
                {
                    // The text is refreshed from Content at ContextIdle, after work queued at
                    // higher priorities, so a value written to Content while the drop-down closes
                    // appears in it.
                    base.Dispatcher.BeginInvoke(new Action(bindingExpression.UpdateTarget), DispatcherPriority.ContextIdle, new object[0]);
                }
            }
        }

        /// <summary>
        /// OpenDialogWindow blocks and sets IsDialogWindowOpen to false before it returns, which
        /// re-enters this method with false. Handlers therefore receive the closing notification
        /// before the opening call's one, and read false both times.
        /// </summary>
        private void HandleIsDialogWindowOpenChanged(bool newIsOpen)
        {
            if (!this.IsReadOnly)
            {
                if (newIsOpen)
                {
                    this.OpenDialogWindow();
                }
                EventHandler isDialogWindowOpenChanged = this.IsDialogWindowOpenChanged;
                if (isDialogWindowOpenChanged != null)
                {
                    isDialogWindowOpenChanged(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Typing counts only when loaded, connected, no dialog is open and in-cell editing is
        /// enabled; values that are neither string nor null are ignored.
        /// </summary>
        private void HandleContentStringChanged(object newContentString)
        {
            if (((base.IsLoaded && this.IsConnected) && !this.IsDialogWindowOpen) && this.IsInCellEditingEnabled)
            {
                string contentString = newContentString as string;
                if ((contentString != null) || (newContentString == null))
                {
                    // contentChanging is false, so DetermineIsDirty compares the text with the
                    // source value formatted by the converter.
                    this.IsDirty = this.DetermineIsDirty(false, null, contentString);
                    // The text is pushed at once when auto-commit is on, or when there is an
                    // error, so a corrected entry clears that error without waiting for commit.
                    // The user's change is reported either way.
                    if (this.CommitOnContentChanged || Validation.GetHasError(this))
                    {
                        this.UpdateContentStringSource(true);
                    }
                    base.Dispatcher.ScheduleInvoke(new Action(this.OnUserChangedValue), new object[0]);
                }
            }
        }

        /// <summary>
        /// Returns true when the proposed content may stand: null, assignable to the previous
        /// content's type, matching PropertyType, not IConvertible, or not convertible. Returns
        /// false only after replacing Content with the value converted to PropertyType, e.g. double
        /// 2.5 becomes decimal 2.5 when PropertyType is decimal.
        /// </summary>
        private bool EnsureContentType(object previousContent, object proposedContent)
        {
            if (proposedContent == null)
            {
                return true;
            }
            System.Type type = proposedContent.GetType();
            if ((previousContent != null) && previousContent.GetType().IsAssignableFrom(type))
            {
                return true;
            }
            System.Type propertyType = (this.EditorSettings != null) ? this.EditorSettings.PropertyType : null;
            if ((propertyType == null) || propertyType.IsAssignableFrom(type))
            {
                return true;
            }
            IConvertible convertible = proposedContent as IConvertible;
            if (convertible == null)
            {
                return true;
            }
            try
            {
                // Assigning Content re-enters OnContentChanged with the converted value, which
                // then passes the PropertyType check.
                base.Content = Convert.ChangeType(convertible, propertyType);
                return false;
            }
            catch
            {
                return true;
            }
        }

        /// <summary>
        /// Reads the bound property straight from the binding's DataItem by path through
        /// GetPropertyValue, bypassing any converter on Content's binding. _UnknownValue rather
        /// than null means the source cannot be read, because null is a legitimate source value.
        /// </summary>
        private object GetContentBindingSourceValue()
        {
            BindingExpression bindingExpression = base.GetBindingExpression(ContentControl.ContentProperty);
            if (((bindingExpression == null) || (bindingExpression.DataItem == null)) || ((bindingExpression.ParentBinding == null) || (bindingExpression.ParentBinding.Path == null)))
            {
                return _UnknownValue;
            }
            object sourceValue = bindingExpression.DataItem.GetPropertyValue(bindingExpression.ParentBinding.Path.Path);
            if (sourceValue == null)
            {
                return null;
            }
            // Converted so Equals compares like types: a source int 5 with PropertyType long
            // becomes 5L, which equals a new 5L content, while object.Equals of boxed int 5 and
            // long 5 is false.
            System.Type propertyType = (this.EditorSettings != null) ? this.EditorSettings.PropertyType : null;
            if (((propertyType == null) || propertyType.IsInstanceOfType(sourceValue)) || !(sourceValue is IConvertible))
            {
                return sourceValue;
            }
            try
            {
                return Convert.ChangeType(sourceValue, propertyType);
            }
            catch
            {
                return sourceValue;
            }
        }

        /// <summary>
        /// With no readable source, a Content change counts as dirty and a text change does not.
        /// Otherwise Content compares by Equals; non-empty text compares with the source formatted
        /// by ToStringValueConverter and stays not dirty when there is no converter; empty or null
        /// text is dirty only when the source is non-null, so source 0 with text "" is dirty.
        /// </summary>
        private bool DetermineIsDirty(bool contentChanging, object newContent, string newContentString)
        {
            bool isDirty = contentChanging;
            object contentBindingSourceValue = this.GetContentBindingSourceValue();
            if (contentBindingSourceValue != _UnknownValue)
            {
                if (contentChanging)
                {
                    isDirty = !Equals(contentBindingSourceValue, newContent);
                }
                else if (!string.IsNullOrEmpty(newContentString))
                {
                    EditorSettings editorSettings = this.EditorSettings;
                    if ((editorSettings != null) && (editorSettings.ToStringValueConverter != null))
                    {
                        string sourceString = editorSettings.ToStringValueConverter.Convert(contentBindingSourceValue, typeof(string), this, CultureInfo.CurrentUICulture) as string;
                        // Exact string comparison, so text "1.50" against a formatted source of
                        // "1.5" counts as dirty.
                        isDirty = newContentString != sourceString;
                    }
                }
                else
                {
                    isDirty = contentBindingSourceValue != null;
                }
            }
            return isDirty;
        }

        /// <summary>
        /// For each property, the local value, including a locally set binding, is cleared and the
        /// setting copied in only when IsUnsetValue then reports nothing else supplying a value;
        /// styles and inherited values win over EditorSettings. Clearing first also drops values
        /// copied from earlier settings.
        /// </summary>
        private void EnsureInheritedEditorSettingsProperties(EditorSettings settings)
        {
            if ((settings != null) && this._IsTemplateApplied)
            {
                // StringFormat flows both ways: the settings' format fills an unset
                // ContentStringFormat, otherwise an existing ContentStringFormat is written into
                // the settings.
                base.ClearValue(ContentControl.ContentStringFormatProperty);
                if (ContentControl.ContentStringFormatProperty.IsUnsetValue(this, true) && (settings.StringFormat != null))
                {
                    base.SetCurrentValue(ContentControl.ContentStringFormatProperty, settings.StringFormat);
                }
                else if (base.ContentStringFormat != null)
                {
                    settings.StringFormat = base.ContentStringFormat;
                }
                base.ClearValue(IsInCellEditingEnabledProperty);
                if (IsInCellEditingEnabledProperty.IsUnsetValue(this, true))
                {
                    base.SetCurrentValue(IsInCellEditingEnabledProperty, settings.IsInCellEditingEnabled);
                }
                base.ClearValue(IsButtonHighlightedOnMouseOverProperty);
                if (IsButtonHighlightedOnMouseOverProperty.IsUnsetValue(this, true))
                {
                    base.SetCurrentValue(IsButtonHighlightedOnMouseOverProperty, settings.IsButtonHighlightedOnMouseOver);
                }
                base.ClearValue(AlwaysShowTextBoxProperty);
                if (AlwaysShowTextBoxProperty.IsUnsetValue(this, true))
                {
                    base.SetCurrentValue(AlwaysShowTextBoxProperty, settings.AlwaysShowTextBox);
                }
                base.ClearValue(CommitOnContentChangedProperty);
                if (CommitOnContentChangedProperty.IsUnsetValue(this, true))
                {
                    base.SetCurrentValue(CommitOnContentChangedProperty, settings.CommitOnContentChanged);
                }
                // The local Style is cleared and replaced by settings.GetEditorStyle only when no
                // other source supplies a Style.
                base.ClearValue(FrameworkElement.StyleProperty);
                if (FrameworkElement.StyleProperty.IsUnsetValue(this, true))
                {
                    this.Style = settings.GetEditorStyle(this);
                }
            }
        }

        /// <summary>
        /// Does nothing until connected and templated. SetBinding replaces any previous binding on
        /// ContentString, so calling this again rebuilds it with the current settings, template and
        /// read-only state.
        /// </summary>
        private void SetupContentStringBinding(bool connected)
        {
            if (connected && this._IsTemplateApplied)
            {
                Binding binding;
                EditorSettings editorSettings = this.EditorSettings;
                // With settings and no ContentTemplate, the binding gets the settings' converter,
                // with this control as its parameter, and a ContentStringValidationRule that
                // checks the raw text; otherwise it binds Content directly.
                if ((editorSettings != null) && (this.ContentTemplate == null))
                {
                    binding = new Binding("Content") {
                        Source = this
                    };
                    binding.Converter = editorSettings.ToStringValueConverter;
                    if (binding.Converter != null)
                    {
                        binding.ConverterParameter = this;
                    }
                    binding.ValidationRules.Add(new ContentStringValidationRule(this));
                }
                else
                {
                    binding = new Binding("Content") {
                        Source = this
                    };
                }
                if (!this.IsReadOnly)
                {
                    // Explicit updates mean typed text reaches Content only through the
                    // UpdateSource calls in this class, never on each keystroke by itself.
                    binding.Mode = BindingMode.TwoWay;
                    binding.UpdateSourceTrigger = UpdateSourceTrigger.Explicit;
                    binding.ValidatesOnDataErrors = true;
                    binding.ValidatesOnDataErrors = true;
                    binding.NotifyOnValidationError = true;
                }
                else
                {
                    binding.Mode = BindingMode.OneWay;
                }
                base.SetBinding(ContentStringProperty, binding);
            }
        }

        /// <summary>
        /// Builds a window from DialogWindowType, configures it from DialogWindowEditorSettings
        /// when the settings are of that type, shows it modally, and on an accepted result copies
        /// the window's Content back.
        /// </summary>
        private void OpenDialogWindow()
        {
            ConstructorInfo info;
            System.Type dialogWindowType = this.DialogWindowType;
            if (dialogWindowType != null)
            {
                info = dialogWindowType.GetConstructor(System.Type.EmptyTypes);
                if (info != null)
                {
                    Window window = info.Invoke(null) as Window;
                    if (window != null)
                    {
                        VisualStyleManager.SetVisualStyle(window, VisualStyleManager.GetEffectiveVisualStyle(this));
                        SetEditorSettings(window, this.EditorSettings);
                        DialogWindowEditorSettings editorSettings = this.EditorSettings as DialogWindowEditorSettings;
                        object dataItem = base.Content;
                        if (editorSettings != null)
                        {
                            // With CreateNewIfNull and no content, a new PropertyType instance
                            // from its public parameterless constructor becomes the dialog's data.
                            if (((dataItem == null) && editorSettings.CreateNewIfNull) && (editorSettings.PropertyType != null))
                            {
                                info = editorSettings.PropertyType.GetConstructor(System.Type.EmptyTypes);
                                if (info != null)
                                {
                                    dataItem = info.Invoke(null);
                                }
                            }
                            if (!string.IsNullOrWhiteSpace(editorSettings.DialogWindowTitle))
                            {
                                window.Title = editorSettings.DialogWindowTitle;
                            }
                            if (editorSettings.DialogWindowStyle != null)
                            {
                                window.Style = editorSettings.DialogWindowStyle;
                            }
                            if (editorSettings.DialogWindowContentTemplate != null)
                            {
                                window.ContentTemplate = editorSettings.DialogWindowContentTemplate;
                            }
                            if (editorSettings.WindowContentBinding != null)
                            {
                                window.SetBinding(ContentControl.ContentProperty, editorSettings.WindowContentBinding);
                            }
                            // Starting from the default SizeToContent of Manual: width only gives
                            // Height, height only gives Width, and both give Manual, since the
                            // height step turns Height into Manual.
                            if (!double.IsNaN(editorSettings.WindowWidth))
                            {
                                window.Width = editorSettings.WindowWidth;
                                window.SizeToContent = System.Windows.SizeToContent.Height;
                            }
                            if (!double.IsNaN(editorSettings.WindowHeight))
                            {
                                window.Height = editorSettings.WindowHeight;
                                window.SizeToContent = (window.SizeToContent == System.Windows.SizeToContent.Height) ? System.Windows.SizeToContent.Manual : System.Windows.SizeToContent.Width;
                            }
                        }
                        // When the window has no ContentTemplate, the resource
                        // "DialogWindowContentTemplate" found from this control is used.
                        if (ContentControl.ContentTemplateProperty.IsUnsetValue(window, true))
                        {
                            window.ContentTemplate = this.TryFindResource("DialogWindowContentTemplate") as DataTemplate;
                        }
                        // Remembers whether this code supplied the window's content; only then is
                        // window.Content copied back, so content from WindowContentBinding or the
                        // window itself is not.
                        bool isContentUnset = ContentControl.ContentProperty.IsUnsetValue(window, true);
                        if (isContentUnset)
                        {
                            window.Content = dataItem;
                        }
                        window.DataContext = this.DataContext;
                        window.Owner = Window.GetWindow(this);
                        window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                        window.ShowActivated = true;
                        if ((window.Icon == null) && (window.Owner != null))
                        {
                            window.Icon = window.Owner.Icon;
                        }
                        RoutedEventArgs e = new RoutedEventArgs(DialogWindowOpeningEvent, window);
                        this.RaiseEvent(e);
                        if (!e.Handled)
                        {
                            this.IsEditing = true;
                            // ShowDialog returns true only when the window's DialogResult was set
                            // true; closing or cancelling skips the copy back.
                            bool? dialogResult = window.ShowDialog();
                            if (dialogResult == true)
                            {
                                if (isContentUnset)
                                {
                                    // Assigning Content runs OnContentChanged's dirty and commit
                                    // logic. If the dialog edited the same object in place, old
                                    // and new Content are Equal and it is not treated as a change.
                                    base.Content = window.Content;
                                }
                                BindingExpression bindingExpression = base.GetBindingExpression(ContentStringProperty);
                                if (bindingExpression != null)
                                {
                                    bindingExpression.UpdateTarget();
                                }
                            }
                            // Resetting here re-enters HandleIsDialogWindowOpenChanged with false.
                            this.IsDialogWindowOpen = false;
                            if (!this.IsInCellEditingEnabled)
                            {
                                this.IsEditing = false;
                            }
                            else
                            {
                                // Queued at Normal priority so focus returns to the editor after
                                // the dialog has closed.
                                base.Dispatcher.BeginInvoke(new Action(this.SetFocusInternal), new object[0]);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Each key pairs this type with a string id, so resources must be declared with the same
        /// pair to be found.
        /// </summary>
        public static readonly ComponentResourceKey DefaultEditingTemplateKey = new ComponentResourceKey(typeof(EditingContentControl), "DefaultEditingTemplateKey");
        public static readonly ComponentResourceKey HasToggleButtonControlTemplateKey = new ComponentResourceKey(typeof(EditingContentControl), "HasToggleButtonControlTemplateKey");
        public static readonly ComponentResourceKey DefaultEnumEditorStyleKey = new ComponentResourceKey(typeof(EditingContentControl), "DefaultEnumEditorStyleKey");
        public static readonly ComponentResourceKey DefaultBooleanEditorStyleKey = new ComponentResourceKey(typeof(EditingContentControl), "DefaultBooleanEditorStyleKey");
        public static readonly ComponentResourceKey DefaultNumericEditorStyleKey = new ComponentResourceKey(typeof(EditingContentControl), "DefaultNumericEditorStyleKey");
        public static readonly ComponentResourceKey DefaultDateEditorStyleKey = new ComponentResourceKey(typeof(EditingContentControl), "DefaultDateEditorStyleKey");
        /// <summary>
        /// The field name and the id differ; resources must use the id "DefaultTimeEditorStyleKey".
        /// </summary>
        public static readonly ComponentResourceKey DefaultTimeOfDayEditorStyleKey = new ComponentResourceKey(typeof(EditingContentControl), "DefaultTimeEditorStyleKey");
        public static readonly ComponentResourceKey DefaultDialogWindowEditorStyleKey = new ComponentResourceKey(typeof(EditingContentControl), "DefaultDialogWindowEditorStyleKey");
        public static readonly ComponentResourceKey DefaultDataFormEditorStyleKey = new ComponentResourceKey(typeof(EditingContentControl), "DefaultDataFormEditorStyleKey");
        public static readonly ComponentResourceKey DefaultSelectorEditorStyleKey = new ComponentResourceKey(typeof(EditingContentControl), "DefaultSelectorEditorStyleKey");
        public static readonly ComponentResourceKey DefaultCollectionEditorStyleKey = new ComponentResourceKey(typeof(EditingContentControl), "DefaultCollectionEditorStyleKey");
        public static readonly ComponentResourceKey DefaultPrimitiveTypeCollectionEditorStyleKey = new ComponentResourceKey(typeof(EditingContentControl), "DefaultPrimitiveTypeCollectionEditorStyleKey");
        public static readonly ComponentResourceKey TextBoxStyleKey = new ComponentResourceKey(typeof(EditingContentControl), "TextBoxStyleKey");
        public static readonly ComponentResourceKey DropDownBorderStyleKey = new ComponentResourceKey(typeof(EditingContentControl), "DropDownBorderStyleKey");
        public static readonly ComponentResourceKey EditingTextBoxSelectionBrushKey = new ComponentResourceKey(typeof(EditingContentControl), "EditingTextBoxSelectionBrushKey");
        public static readonly ComponentResourceKey EditingTextBoxCaretBrushKey = new ComponentResourceKey(typeof(EditingContentControl), "EditingTextBoxCaretBrushKey");
        public static readonly ComponentResourceKey EditingBorderBrushKey = new ComponentResourceKey(typeof(EditingContentControl), "EditingBorderBrushKey");
        public static readonly ComponentResourceKey EditingBackgroundKey = new ComponentResourceKey(typeof(EditingContentControl), "EditingBackgroundKey");
        public static readonly ComponentResourceKey EditingBorderThicknessKey = new ComponentResourceKey(typeof(EditingContentControl), "EditingBorderThicknessKey");
        public static readonly ComponentResourceKey EditingForegroundKey = new ComponentResourceKey(typeof(EditingContentControl), "EditingForegroundKey");
        public static readonly ComponentResourceKey ToggleButtonGlyphBrushKey = new ComponentResourceKey(typeof(EditingContentControl), "ToggleButtonGlyphBrushKey");
        public static readonly ComponentResourceKey ToggleButtonStyleKey = new ComponentResourceKey(typeof(EditingContentControl), "ToggleButtonStyleKey");
        public static readonly ComponentResourceKey ButtonStyleKey = new ComponentResourceKey(typeof(EditingContentControl), "ButtonStyleKey");
        public static readonly ComponentResourceKey CheckBoxStyleKey = new ComponentResourceKey(typeof(EditingContentControl), "CheckBoxStyleKey");
        public static readonly ComponentResourceKey SelectableItemStyleKey = new ComponentResourceKey(typeof(EditingContentControl), "SelectableItemStyleKey");
        /// <summary>
        /// Sentinel compared by reference in DetermineIsDirty to mean the source value cannot be
        /// read.
        /// </summary>
        private static readonly object _UnknownValue = new object();
        /// <summary>
        /// Starts true, so a control that is never connected explicitly still tracks edits, and
        /// OnApplyTemplate hooks DataContextChanged.
        /// </summary>
        private bool _IsConnected = true;
        public static readonly RoutedEvent DialogWindowOpeningEvent = EventManager.RegisterRoutedEvent("DialogWindowOpening", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(EditingContentControl));
        public static readonly DependencyProperty RequestKeyboardFocusOnEnterProperty = DependencyProperty.RegisterAttached("RequestKeyboardFocusOnEnter", typeof(bool), typeof(EditingContentControl), new UIPropertyMetadata(false));
        public static readonly DependencyProperty AlwaysShowTextBoxProperty = DependencyProperty.Register("AlwaysShowTextBox", typeof(bool), typeof(EditingContentControl), new UIPropertyMetadata(false));
        public static readonly DependencyProperty CommitOnContentChangedProperty = DependencyProperty.Register("CommitOnContentChanged", typeof(bool), typeof(EditingContentControl), new UIPropertyMetadata(false));
        /// <summary>
        /// The change callback forwards every new value to HandleContentStringChanged, which
        /// applies its own conditions.
        /// </summary>
        public static readonly DependencyProperty ContentStringProperty = DependencyProperty.Register("ContentString", typeof(object), typeof(EditingContentControl), new UIPropertyMetadata(null, delegate (DependencyObject s, DependencyPropertyChangedEventArgs e) {
            ((EditingContentControl) s).HandleContentStringChanged(e.NewValue);
        }));
        public static readonly DependencyProperty DialogWindowTypeProperty = DependencyProperty.Register("DialogWindowType", typeof(System.Type), typeof(EditingContentControl), new PropertyMetadata(null));
        public static readonly DependencyProperty DropDownTemplateProperty = DependencyProperty.Register("DropDownTemplate", typeof(ControlTemplate), typeof(EditingContentControl), new UIPropertyMetadata(null));
        public static readonly DependencyProperty DropDownClosesOnClickProperty = DependencyProperty.Register("DropDownClosesOnClick", typeof(bool), typeof(EditingContentControl), new PropertyMetadata(true));
        public static readonly DependencyProperty EditingTemplateProperty = DependencyProperty.Register("EditingTemplate", typeof(ControlTemplate), typeof(EditingContentControl), new UIPropertyMetadata(null));
        public static readonly DependencyProperty EditingBackgroundProperty = DependencyProperty.RegisterAttached("EditingBackground", typeof(Brush), typeof(EditingContentControl), new FrameworkPropertyMetadata(null));
        public static readonly DependencyProperty EditingBorderBrushProperty = DependencyProperty.RegisterAttached("EditingBorderBrush", typeof(Brush), typeof(EditingContentControl), new FrameworkPropertyMetadata(null));
        /// <summary>
        /// No metadata, so the default is a zero Thickness.
        /// </summary>
        public static readonly DependencyProperty EditingBorderThicknessProperty = DependencyProperty.RegisterAttached("EditingBorderThickness", typeof(Thickness), typeof(EditingContentControl));
        public static readonly DependencyProperty EditorSettingsProperty = DependencyProperty.RegisterAttached("EditorSettings", typeof(EditorSettings), typeof(EditingContentControl), new UIPropertyMetadata(null, delegate (DependencyObject s, DependencyPropertyChangedEventArgs e) {
            EditingContentControl control = s as EditingContentControl;
            if (control != null)
            {
                control.HandleSettingsChanged((EditorSettings) e.NewValue);
            }
        }));
        public static readonly DependencyProperty InitialTextProperty = DependencyProperty.Register("InitialText", typeof(string), typeof(EditingContentControl), new UIPropertyMetadata(null));
        public static readonly DependencyProperty IsButtonHighlightedOnMouseOverProperty = DependencyProperty.Register("IsButtonHighlightedOnMouseOver", typeof(bool), typeof(EditingContentControl), new UIPropertyMetadata(true));
        public static readonly DependencyProperty IsDialogWindowOpenProperty = DependencyProperty.Register("IsDialogWindowOpen", typeof(bool), typeof(EditingContentControl), new UIPropertyMetadata(false, delegate (DependencyObject s, DependencyPropertyChangedEventArgs e) {
            ((EditingContentControl) s).HandleIsDialogWindowOpenChanged((bool) e.NewValue);
        }));
        public static readonly DependencyProperty IsDropDownOpenProperty = DependencyProperty.Register("IsDropDownOpen", typeof(bool), typeof(EditingContentControl), new PropertyMetadata(false, delegate (DependencyObject s, DependencyPropertyChangedEventArgs e) {
            ((EditingContentControl) s).HandleIsDropDownOpenChanged((bool) e.NewValue);
        }));
        /// <summary>
        /// Internal key, so other types in the assembly can set IsEditing. The coerce callback
        /// returns false whenever IsReadOnly is true, so a request for true on a read-only control
        /// ends as false.
        /// </summary>
        internal static readonly DependencyPropertyKey IsEditingPropertyKey = DependencyProperty.RegisterReadOnly("IsEditing", typeof(bool), typeof(EditingContentControl), new UIPropertyMetadata(false, delegate (DependencyObject s, DependencyPropertyChangedEventArgs e) {
            ((EditingContentControl) s).HandleIsEditingChanged((bool) e.NewValue);
        }, delegate (DependencyObject s, object v) {
            return !((bool) s.GetValue(IsReadOnlyProperty)) ? v : false;
        }));
        public static readonly DependencyProperty IsEditingProperty = IsEditingPropertyKey.DependencyProperty;
        private static readonly DependencyPropertyKey _IsDirtyPropertyKey = DependencyProperty.RegisterReadOnly("IsDirty", typeof(bool), typeof(EditingContentControl), new UIPropertyMetadata(false, delegate (DependencyObject s, DependencyPropertyChangedEventArgs e) {
            ((EditingContentControl) s).HandleIsDirtyChanged((bool) e.OldValue, (bool) e.NewValue);
        }));
        public static readonly DependencyProperty IsDirtyProperty = _IsDirtyPropertyKey.DependencyProperty;
        /// <summary>
        /// Defaults to true; EnsureInheritedEditorSettingsProperties may replace it with the
        /// settings' value.
        /// </summary>
        public static readonly DependencyProperty IsInCellEditingEnabledProperty = DependencyProperty.Register("IsInCellEditingEnabled", typeof(bool), typeof(EditingContentControl), new PropertyMetadata(true));
        public static readonly DependencyProperty IsReadOnlyProperty = DependencyProperty.Register("IsReadOnly", typeof(bool), typeof(EditingContentControl), new FrameworkPropertyMetadata(false, delegate (DependencyObject s, DependencyPropertyChangedEventArgs e) {
            ((EditingContentControl) s).HandleIsReadOnlyChanged((bool) e.NewValue);
        }));
        /// <summary>
        /// Set on the first OnApplyTemplate and never reset.
        /// </summary>
        private bool _IsTemplateApplied;
        private bool _UpdatingContentFromContentString;

        static EditingContentControl()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(EditingContentControl), new FrameworkPropertyMetadata(typeof(EditingContentControl)));
        }

        /// <summary>
        /// Runs at RawProposedValue, on the text before the converter: first the mask, then the
        /// conversion. Non-string values and a control without EditorSettings always pass.
        /// </summary>
        private class ContentStringValidationRule : ValidationRule
        {
            private readonly EditingContentControl _Editor;

            public ContentStringValidationRule(EditingContentControl editor)
            {
                base.ValidationStep = ValidationStep.RawProposedValue;
                this._Editor = editor;
            }

            public override ValidationResult Validate(object value, CultureInfo cultureInfo)
            {
                if (this._Editor.EditorSettings == null)
                {
                    return ValidationResult.ValidResult;
                }
                string text = value as string;
                if (text == null)
                {
                    return ValidationResult.ValidResult;
                }
                ValidationResult result = this.ValidateMask(text, cultureInfo);
                if (result.IsValid)
                {
                    result = this.ValidateConversion(text, cultureInfo);
                }
                return result;
            }

            /// <summary>
            /// A converter exception's message becomes the error text. Null or a value of
            /// PropertyType passes; any other result fails, and empty text is shown as "(Empty)" in
            /// the message.
            /// </summary>
            private ValidationResult ValidateConversion(string value, CultureInfo cultureInfo)
            {
                object convertedValue;
                EditorSettings editorSettings = this._Editor.EditorSettings;
                // Without a converter the binding converts the text itself.
                if (editorSettings.PropertyType == null || editorSettings.ToStringValueConverter == null)
                {
                    return ValidationResult.ValidResult;
                }
                try
                {
                    convertedValue = editorSettings.ToStringValueConverter.ConvertBack(value, editorSettings.PropertyType, this._Editor, cultureInfo);
                }
                catch (Exception exception)
                {
                    return new ValidationResult(false, exception.Message);
                }
                if ((convertedValue == null) || editorSettings.PropertyType.IsInstanceOfType(convertedValue))
                {
                    return ValidationResult.ValidResult;
                }
                if (string.IsNullOrEmpty(value))
                {
                    value = "(Empty)";
                }
                string errorContent = string.Format("{0} is not a valid value.", value);
                return new ValidationResult(false, errorContent);
            }

            /// <summary>
            /// Fills a MaskedTextProvider built with the given culture and passes only when every
            /// required mask position is filled; mask "000" with text "12" leaves a digit empty and
            /// fails with "Value is not complete.".
            /// </summary>
            private ValidationResult ValidateMask(string value, CultureInfo cultureInfo)
            {
                EditorSettings editorSettings = this._Editor.EditorSettings;
                if (string.IsNullOrEmpty(editorSettings.Mask))
                {
                    return ValidationResult.ValidResult;
                }
                MaskedTextProvider provider = new MaskedTextProvider(editorSettings.Mask, cultureInfo);
                provider.Set(value);
                if (provider.MaskCompleted)
                {
                    return ValidationResult.ValidResult;
                }
                return new ValidationResult(false, "Value is not complete.");
            }
        }
    }
}
