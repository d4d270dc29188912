/*
 * Supplies a paste action aimed at the navigator's selected node. The base class builds it afresh
 * for every availability check and execution, so the target follows the current selection.
 */
using System.Linq.Expressions;
using ObleTor.Clients.Windows.Util.Api;
using ObleTor.Clients.Windows.Util.Api.UserActions;
using ObleTor.Clients.Windows.Util.Helpers;
using NLog;

namespace ObleTor.Clients.Windows.Ui.Commands
{
    internal class PasteSelectionCommand : NavigatorSelectionCommandBase
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        internal PasteSelectionCommand(Ui.ViewModels.NavigatorViewModel navigator)
            : base(navigator)
        {
        }

        protected override IUserAction CreateAction(object parameter)
        {
            IDataStore dataStore = this.navigatorViewModel.SimpleClient.DataStore;
            // A missing data store yields null, which the base treats as not executable.
            if (dataStore == null)
            {
                logger.Debug("Cannot copy, datastore not available");
                return null;
            }
            return dataStore.CreatePasteAction(this.navigatorViewModel.SelectedNode);
        }
    }
}
