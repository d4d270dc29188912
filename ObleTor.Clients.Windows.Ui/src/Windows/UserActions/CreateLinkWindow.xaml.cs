/*
 * Creates a shareable link for the navigator's selected node through a dialog whose pages are
 * items of the DialogModes selector. The constructor obtains a create-link action for that node
 * and shows the data-entry page. Create resets the action's options, fills them from the
 * checkboxes, shows the busy page, watches the action's Result, then runs it. When Result changes,
 * the dialog shows the error page if ErrorMessage is set and the result page otherwise. There,
 * buttons copy the URL or email text or open a mail message, and Back returns to data entry.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using ObleTor.Clients.Windows.Ui.ViewModels;
using ObleTor.Clients.Windows.Util.Api;
using ObleTor.Clients.Windows.Util.Helpers;

namespace ObleTor.Clients.Windows.Ui.Windows.UserActions
{
    /// <summary>
    ///   Interaction logic for CreateLinkWindow.xaml
    /// </summary>
    public partial class CreateLinkWindow : Window
    {
        /// <summary>
        /// Replaced by a new observer on each Create click; only the latest is kept in this field.
        /// </summary>
        private PropertyObserver<ICreateLinkAction> selectedNodeObserver;

        public CreateLinkWindow(NavigatorViewModel navigator)
        {
            Node = navigator.SelectedNode;
            // Node is assigned first because the action is built for it.
            CreateLinkAction = navigator.SimpleClient.DataStore.CreateLinkAction(Node);
            Owner = Application.Current.MainWindow;
            // The named XAML elements, DialogModes included, only exist after this call, so the
            // page selection must come after it.
            InitializeComponent();

            DialogModes.SelectedItem = DialogModeDataEntry;
        }

        public INode Node { get; set; }
        public ICreateLinkAction CreateLinkAction { get; set; }

        private void CreateButton_Click(object sender, RoutedEventArgs e)
        {
            // Deal with options

            CreateLinkAction.CreateLinkOptions.Reset();
            // Private is the default and stays so unless the password option is checked below.
            CreateLinkAction.CreateLinkOptions.AuthLevel = AUTH_LEVEL_PRIVATE;
            DialogModes.SelectedItem = DialogModeBusy;
            // Registered before Execute so that a Result set by the run reaches OnPropertyChanged.
            selectedNodeObserver = new PropertyObserver<ICreateLinkAction>(CreateLinkAction)
                .RegisterHandler(x => x.Result, OnPropertyChanged);

            //Set options in the action

            if (createPassword.IsChecked != null)
            {
                if (createPassword.IsChecked.Value)
                {
                    CreateLinkAction.CreateLinkOptions.AuthLevel = AUTH_LEVEL_PROTECTED;
                    
                    if (passwordExpiresAfter.IsChecked != null)
                    {
                        if (passwordExpiresAfter.IsChecked.Value)
                        {
                            // The login limit is copied from the options' own PasswordUsageLimit,
                            // not from a control.
                            CreateLinkAction.CreateLinkOptions.ProtectedLoginLimit = CreateLinkAction.CreateLinkOptions.PasswordUsageLimit;
                        }
                    }
                }
            }

            if (linkExpiresAfter.IsChecked != null)
            {
                if (linkExpiresAfter.IsChecked.Value)
                {
                    // Days become seconds: for example, 7 days gives 7 * 24 * 3600 = 604800.
                    CreateLinkAction.CreateLinkOptions.ExpiresInSecondsFromNow = CreateLinkAction.CreateLinkOptions.LinkExpiryDays * 24L * 3600L;
                }
            }

            // An indeterminate checkbox (null) counts as unchecked.
            CreateLinkAction.CreateLinkOptions.NotifyLinkCreatorOnDownload = (emailMe.IsChecked != null) && emailMe.IsChecked.Value;
            CreateLinkAction.Execute();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void BackButton_Click(object sender, RoutedEventArgs e)
        {
            DialogModes.SelectedItem = DialogModeDataEntry;
        }

        private void EmailButton_Click(object sender, RoutedEventArgs e)
        {
            // The text is escaped so the body forms a valid mailto URI. The shell hands it to the
            // default mail handler.
            if (CreateLinkAction.Result != null)
            {
                Process.Start(new ProcessStartInfo("mailto:?body=" + Uri.EscapeDataString(CreateLinkAction.Result.EmailText)) { UseShellExecute = true });
            }
        }

        private void CopyLinkBtn_Click(object sender, RoutedEventArgs e)
        {
            if (CreateLinkAction.Result != null)
            {
                Clipboard.SetText(CreateLinkAction.Result.FullUrl);
            }
        }

        private void CopyTextBtn_Click(object sender, RoutedEventArgs e)
        {
            if (CreateLinkAction.Result != null)
            {
                Clipboard.SetText(CreateLinkAction.Result.EmailText);
            }
        }

        private void OnPropertyChanged(ICreateLinkAction cla)
        {
            // Any non-null ErrorMessage selects the error page, even if a Result is also present.
            if (cla.ErrorMessage != null)
            {
                DialogModes.SelectedItem = DialogModeError;
            }
            else
            {
                DialogModes.SelectedItem = DialogModeResult;
            }
        }

        private static string AUTH_LEVEL_PUBLIC = "PUBLIC";
        private static string AUTH_LEVEL_PROTECTED = "PROTECTED";
        private static string AUTH_LEVEL_PRIVATE = "PRIVATE";
    }
}
