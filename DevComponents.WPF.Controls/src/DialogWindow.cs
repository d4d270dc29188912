using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace DevComponents.WPF.Controls
{
    /// <summary>
    /// Represents a dialog window with OK and Cancel buttons.
    /// </summary>
    [System.ComponentModel.DesignTimeVisible(false)]
    public class DialogWindow : Window
    {
        #region Static Routed Event 

        /// <summary>
        /// Identifies the PreviewCancel event.
        /// </summary>
        public static readonly RoutedEvent PreviewCancelEvent = EventManager.RegisterRoutedEvent("PreviewCancel", RoutingStrategy.Tunnel, typeof(RoutedEventHandler), typeof(DialogWindow));
        /// <summary>
        /// Identifies the PreviewOk event.
        /// </summary>
        public static readonly RoutedEvent PreviewOkEvent = EventManager.RegisterRoutedEvent("PreviewOk", RoutingStrategy.Tunnel, typeof(RoutedEventHandler), typeof(DialogWindow));

        /// <summary>
        /// Occurs when cancel is about to be invoked.
        /// </summary>
        public event RoutedEventHandler PreviewCancel
        {
            add { AddHandler(PreviewCancelEvent, value); }
            remove { RemoveHandler(PreviewCancelEvent, value); }
        }

        /// <summary>
        /// Occurs when OK is about to be invoked.
        /// </summary>
        public event RoutedEventHandler PreviewOk
        {
            add { AddHandler(PreviewOkEvent, value); }
            remove { RemoveHandler(PreviewOkEvent, value); }
        }

        #endregion

        #region Private variables

        /// <summary>
        /// Elements that have raised a validation error. An entry stays here after its error
        /// clears, until CheckHasErrors finds it error-free and removes it.
        /// </summary>
        private List<DependencyObject> _ErrorSources = new List<DependencyObject>();

        #endregion        

        #region Constructor
        /// <summary>
        /// Initializes a new instance of the DialogWindow class.
        /// </summary>
        public DialogWindow()
        {
            this.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            // The OK and Cancel buttons both use ApplicationCommands.Close, and the command
            // parameter "Ok" tells them apart; any other parameter, including null, is treated as
            // Cancel.
            this.CommandBindings.Add(new CommandBinding(ApplicationCommands.Close, ApplicationCloseCommandExecuted, ApplicationCloseCommandCanExecute));
            // Validation.Error bubbles, so one handler on the window sees errors from every bound
            // element inside it, as long as the binding has NotifyOnValidationError set.
            this.AddHandler(Validation.ErrorEvent, new EventHandler<ValidationErrorEventArgs>(HandleValidationErrorEvent));
        }

        static DialogWindow()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(DialogWindow), new FrameworkPropertyMetadata(typeof(DialogWindow)));
        }
        #endregion

        /// <summary>
        /// Handle the <see cref="E:System.Windows.Window.SourceInitialized" /> event.
        ///  
        /// </summary>
        /// <param name="e">An <see cref="T:System.EventArgs" /> that contains the event data.</param>
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            WindowExtensions.RemoveMaximizeAndMinimizeButtons(this);
        }

        #region Public properties

        /// <summary>
        /// Identifies the CancelButtonContent dependency property.
        /// </summary>
        public static readonly DependencyProperty CancelButtonContentProperty = DependencyProperty.Register("CancelButtonContent", typeof(object), typeof(DialogWindow), new FrameworkPropertyMetadata("Cancel"));
        /// <summary>
        /// Gets or sets the cancel button text content.
        /// </summary>
        /// <value>The cancel button content.</value>
        public object CancelButtonContent
        {
            get { return GetValue(CancelButtonContentProperty); }
            set { SetValue(CancelButtonContentProperty, value); }
        }

        /// <summary>
        /// Identifies the HasOkButton dependency property.
        /// </summary>
        public static readonly DependencyProperty HasOkButtonProperty = DependencyProperty.Register("HasOkButton", typeof(bool), typeof(DialogWindow), new UIPropertyMetadata(true));
        /// <summary>
        /// Gets or sets whether dialog OK button is displayed.
        /// </summary>
        /// <value><c>true</c> if has ok button; otherwise, <c>false</c>.</value>
        public bool HasOkButton
        {
            get { return (bool)GetValue(HasOkButtonProperty); }
            // SetCurrentValue keeps any binding or style on the property in place, where SetValue
            // would replace a binding with a local value.
            set { this.SetCurrentValue(HasOkButtonProperty, value); }
        }

        /// <summary>
        /// Identifies the HasCancelButton dependency property.
        /// </summary>
        public static readonly DependencyProperty HasCancelButtonProperty = DependencyProperty.Register("HasCancelButton", typeof(bool), typeof(DialogWindow), new UIPropertyMetadata(true));
        /// <summary>
        /// Gets or sets whether dialog Cancel button is visible.
        /// </summary>
        /// <value><c>true</c> if has cancel button; otherwise, <c>false</c>.</value>
        public bool HasCancelButton
        {
            get { return (bool)GetValue(HasCancelButtonProperty); }
            set { this.SetCurrentValue(HasCancelButtonProperty, value); }
        }


        /// <summary>
        /// Identifies the Ok dependency property.
        /// </summary>
        public static readonly DependencyProperty OkProperty = DependencyProperty.Register("Ok", typeof(bool), typeof(DialogWindow), new UIPropertyMetadata(false));
        /// <summary>
        /// Gets whether OK button was clicked to close dialog.
        /// </summary>
        public bool Ok
        {
            get { return (bool)GetValue(OkProperty); }
            set { this.SetCurrentValue(OkProperty, value); }
        }

        /// <summary>
        /// Identifies the OkButtonContent dependency property.
        /// </summary>
        public static readonly DependencyProperty OkButtonContentProperty = DependencyProperty.Register("OkButtonContent", typeof(object), typeof(DialogWindow), new FrameworkPropertyMetadata("Ok"));
        /// <summary>
        /// Gets or sets the Ok button content.
        /// </summary>
        /// <value>The ok button content.</value>
        public object OkButtonContent
        {
            get { return GetValue(OkButtonContentProperty); }
            set { SetValue(OkButtonContentProperty, value); }
        }

        #endregion

        /// <summary>
        /// When overridden in a derived class, is invoked whenever application code or internal processes (such as a rebuilding layout pass) call <see cref="M:System.Windows.Controls.Control.ApplyTemplate" />. In simplest terms, this means the method is called just before a UI element displays in an application. For more information, see Remarks.
        ///  
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // Only a value coming from the default style is changed. A local value or a binding
            // set by the caller on the window is left alone.
            PropertySource propertySource = DependencyPropertyHelper.GetValueSource(this, SizeToContentProperty);
            if (propertySource.BaseValueSource == BaseValueSource.DefaultStyle)
            {
                // Change SizeToContent to Manual only if the value is inherited from style and not locally set on the Window.
                // That will allow our style to work as otherwise the local value takes precedence and we cannot
                // set SizeToContent to a different value through style.
                this.Dispatcher.BeginInvoke(new Action(() => { this.SizeToContent = SizeToContent.Manual; }), DispatcherPriority.ApplicationIdle);
            }
        }

        /// <summary>
        /// Called before the Ok event occurs.
        /// </summary>
        /// <param name="args">The data for the event.</param>
        protected virtual void OnPreviewOk(RoutedEventArgs args)
        {
            // OK and Cancel both go through the same routing, so a handler inside the content can
            // mark either one handled to stop the dialog from closing.
            RaiseOkCancel(args);
        }
        /// <summary>
        /// Called before the Cancel event occurs.
        /// </summary>
        /// <param name="args">The data for the event.</param>
        protected virtual void OnPreviewCancel(RoutedEventArgs args)
        {
            RaiseOkCancel(args);
        }

        /// <summary>
        /// When overridden in derived class, returns whether OkCommand would successfully execute.
        /// </summary>
        /// <returns>True if OkCommand can execute, otherwise False.</returns>
        protected virtual bool OkCommandCanExecute()
        {
            // The OK command is disabled while any tracked element still reports an error.
            // CheckHasErrors may also drop entries that no longer do.
            return !CheckHasErrors();
        }
        /// <summary>
        /// When overridden in derived class, executes OkCommand. The dialog will close with positive result.
        /// </summary>
        protected virtual void OkCommandExecuted()
        {
            RoutedEventArgs args = new RoutedEventArgs(PreviewOkEvent, this);
            this.OnPreviewOk(args);
            // A PreviewOk handler that sets Handled keeps the dialog open.
            if (args.Handled)
                return;
            // Errors are checked again after the preview handlers run, since those handlers may
            // have changed values and caused new validation errors.
            if (!CheckHasErrors())
                this.Close(true);
        }

        /// <summary>
        /// When overridden in derived class, returns whether CancelCommand would successfully execute.
        /// </summary>
        /// <returns>True if CancelCommand can execute, otherwise False.</returns>
        protected virtual bool CancelCommandCanExecute()
        {
            return true;
        }
        /// <summary>
        /// When overridden in derived class, executes CancelCommand. The dialog will close with negative result.
        /// </summary>
        protected virtual void CancelCommandExecuted()
        {
            RoutedEventArgs args = new RoutedEventArgs(PreviewCancelEvent, this);
            this.OnPreviewCancel(args);
            if (args.Handled)
                return;
            this.Close(false);
        }

        private void RaiseOkCancel(RoutedEventArgs args)
        {
            // A template part named "ContentPresenter" is expected. Without it, or without a
            // descendant, the event is raised on the window itself.
            FrameworkElement contentPresenter = this.GetTemplateChild("ContentPresenter") as FrameworkElement;
            if (contentPresenter != null)
            {
                FrameworkElement descendent =
                    contentPresenter.GetFirstDescendent<FrameworkElement>();
                if (descendent != null)
                {
                    // The events tunnel, so raising on the first element of the content routes
                    // from the window down to that element, and handlers on the window and its
                    // content both see it.
                    descendent.RaiseEvent(args);
                    return;
                }                
            }
            this.RaiseEvent(args);
        }

        #region Private methods
        private void ApplicationCloseCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // A parameter that is not a string makes this cast throw.
            if ((string)e.Parameter == "Ok")
            {
                e.CanExecute = OkCommandCanExecute();
            }
            else
            {
                e.CanExecute = CancelCommandCanExecute();
            }
        }

        private void ApplicationCloseCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            bool ok = ((string)e.Parameter == "Ok");

            if (ok)
            {
                OkCommandExecuted();
            }
            else
            {
                CancelCommandExecuted();
            }
        }

        private void Close(bool ok)
        {
            // Ok is set before DialogResult so it is already correct by the time the Closing and
            // Closed handlers run.
            Ok = ok;
            try
            {
                // DialogResult can only be set on a window opened with ShowDialog; otherwise WPF
                // throws InvalidOperationException, and the window is closed with a plain Close
                // instead. Ok still records the result.
                this.DialogResult = ok;
            }
            catch
            {
                this.Close();
            }
        }

        private void HandleValidationErrorEvent(object sender, ValidationErrorEventArgs e)
        {
            DependencyObject element = e.OriginalSource as DependencyObject;
            // Each element is stored once, however many errors it raises, so the list stays
            // bounded by the number of failing elements.
            if (element != null && !_ErrorSources.Contains(element))
                _ErrorSources.Add(element);
        }

        private bool CheckHasErrors()
        {
            bool err = false;
            if (_ErrorSources != null && _ErrorSources.Count > 0)
            {
                // The loop walks backwards so RemoveAt does not shift indexes it has yet to visit.
                for (int i = _ErrorSources.Count - 1; i >= 0; i--)
                {
                    DependencyObject element = _ErrorSources[i];
                    if (Validation.GetHasError(element))
                    {
                        err = true;
                        // It stops at the first element still in error, so entries at lower
                        // indexes are not pruned on this pass even if they are already valid.
                        break;
                    }
                    // An element no longer in error is dropped. If it fails again later, the error
                    // event adds it back.
                    _ErrorSources.RemoveAt(i);
                }
            }

            return err;
        }
        #endregion


    }
}
