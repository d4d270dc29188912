/*
 * Shows the sync state of the SimpleClient held in the DataContext by switching visual states. It
 * works as a chain of observers. A DataContext change installs an observer on the client's
 * IsDataStoreAvailable. When a store becomes available, a second observer watches its SyncStatus
 * for IsSyncing and OverallProgress. Every such change calls UpdateAnimationState. The sync button
 * asks for a sync directly, and the offline button first offers a retry in a message box.
 */
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using ObleTor.Clients.Windows.Api;
using ObleTor.Clients.Windows.Ui.Helpers;
using ObleTor.Clients.Windows.Ui.ViewModels;
using ObleTor.Clients.Windows.Util.Helpers;
using NLog;

namespace ObleTor.Clients.Windows.Ui.Controls
{
	/// <summary>
	///     Interaction logic for SyncView.xaml
	/// </summary>
	public partial class SyncView
	{
		#region Fields

		private static readonly Logger logger = LogManager.GetCurrentClassLogger ( );
	    /// <summary>
	    /// The status being watched. It is null while no client or data store is available, and
	    /// UpdateAnimationState treats null as idle.
	    /// </summary>
	    private Util.Api.ISyncStatus syncStatus;
	    /// <summary>
	    /// The observers are kept in fields and replaced with new ones whenever the client or the
	    /// data store changes.
	    /// </summary>
	    private PropertyObserver<Util.Api.ISyncStatus> syncStatusObserver;
	    private PropertyObserver<SimpleClient> simpleClientObserver;

	    #endregion

		#region Constructors

		public SyncView ( )
		{
			InitializeComponent ();
			// syncStatus is still null here, so the control starts in the NotSyncing and
			// NotProgressing states.
			UpdateAnimationState ();
		}

		#endregion

		#region Properties

		private SimpleClient Client
		{
			get { return this.DataContext as SimpleClient; }
		}

		private Util.Api.IDataStore DataStore
		{
			get { return this.Client.DataStore; }
		}

		#endregion

		#region Event Handlers

		private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
            // A null DataContext drops the status and both observers.
            if ( e.NewValue == null ) {
                syncStatus = null;
                syncStatusObserver = null;
                simpleClientObserver = null;
                return;
            }
            var newSimpleClient = (e.NewValue as SimpleClient);
            if (newSimpleClient != null)
            {
                simpleClientObserver = new PropertyObserver<SimpleClient>(newSimpleClient);
                simpleClientObserver.RegisterHandler(n => n.IsDataStoreAvailable, n => SimpleClient_IsDataStoreAvailable(n.IsDataStoreAvailable));
            }
        }

        public void SimpleClient_IsDataStoreAvailable(bool isDataStoreAvailable)
        {
            if(isDataStoreAvailable)
            {
                // Called each time the store becomes available, which replaces any earlier status
                // and observer with fresh ones.
                syncStatus = Client.DataStore.SyncStatus;
                syncStatusObserver = new PropertyObserver<Util.Api.ISyncStatus>(syncStatus);
                syncStatusObserver.RegisterHandler(n => n.IsSyncing, n => UpdateAnimationState());
                syncStatusObserver.RegisterHandler(n => n.OverallProgress, n => UpdateAnimationState());
                // Applied straight away, so the visuals match the new status without waiting for
                // its next change.
                UpdateAnimationState();
            }
            else
            {
                syncStatus = null;
                syncStatusObserver = null;
            }
        }               

		private void UpdateAnimationState()
		{
            // A missing status reads as not syncing, progress 0 and an empty stage name.
            bool isSyncing = syncStatus?.IsSyncing ?? false;
            float overallProgress = syncStatus?.OverallProgress ?? 0.0f;
            string stageName = syncStatus?.StageName ?? "";

			string animation = isSyncing ? SyncingState.Name : NotSyncingState.Name;
			// The progress state needs both syncing and progress above zero. For example, syncing
			// at 0 gives NotProgressing, and not syncing at 0.5 also gives NotProgressing.
			string progressAnimation = isSyncing && overallProgress > 0 ? ProgressingState.Name : NotProgressingState.Name;
			logger.Debug("Setting animation states to {0} {1} based on isSyncing {2} overallProgress {3} stageName {4}", animation, progressAnimation, isSyncing, overallProgress, stageName);
			// The two state groups are set independently, with transitions enabled.
			VisualStateManager.GoToElementState(this, animation, true);
			VisualStateManager.GoToElementState(this, progressAnimation, true);
		}

		private void SyncButton_Click(object sender, RoutedEventArgs e)
		{
			if (DataStore != null && DataStore.SyncStatus != null)
			{
				DataStore.SyncStatus.RequestSync();
			}
		}

		private void OfflineModeButton_Click(object sender, RoutedEventArgs e)
		{
			// The dialog shows this image in place of the standard warning icon.
			BitmapImage iconImage = ResourceHelper.LoadResourceImage("icon-32@2x");

			var message = new Ui.ViewModels.MessageBoxExViewModel(
		"The server could not be contacted. You can still view\r\n"
		+ "the most recently downloaded versions of your\r\n"
		+ "documents on your computer."
		, "Offline Mode"
		, MessageBoxButton.OKCancel
		, MessageBoxImage.Warning
		, MessageBoxResult.Cancel
		, MessageBoxOptions.None );
			message.IconImageSource = iconImage;
			message.Button2Text = "Try to Connect";
			// The dialog is shown over the window that contains this control.
			var result = Ui.ViewModels.MessageBoxEx.Show(Window.GetWindow(this), message);
			// In the OKCancel layout the second button, labelled "Try to Connect", returns Cancel,
			// so Cancel here means retry. OK only closes the dialog.
			if (result == MessageBoxResult.Cancel)
			{
				if (DataStore != null && DataStore.SyncStatus != null)
				{
					DataStore.SyncStatus.RequestSync();
				}
			}
		}

		#endregion
	}
}
