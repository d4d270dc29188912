/*
 * Supplies a new-folder action for the navigator's selected node. The client's data store builds
 * it each time the base command checks availability or executes.
 */
using System.Linq.Expressions;
using ObleTor.Clients.Windows.Util.Api;
using ObleTor.Clients.Windows.Util.Api.UserActions;
using ObleTor.Clients.Windows.Util.Helpers;
using NLog;

namespace ObleTor.Clients.Windows.Ui.Commands
{
    internal class NewFolderSelectionCommand : NavigatorSelectionCommandBase
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        internal NewFolderSelectionCommand(Ui.ViewModels.NavigatorViewModel navigator)
            : base(navigator)
        {
        }

        protected override IUserAction CreateAction(object parameter)
        {
            IDataStore dataStore = this.navigatorViewModel.SimpleClient.DataStore;
            // Without a data store no action exists, so the base command reports itself
            // unavailable and Execute does nothing.
            if (dataStore == null)
            {
                logger.Debug("Cannot copy, datastore not available");
                return null;
            }
            return dataStore.CreateNewFolderAction(this.navigatorViewModel.SelectedNode);
        }
    }
}
