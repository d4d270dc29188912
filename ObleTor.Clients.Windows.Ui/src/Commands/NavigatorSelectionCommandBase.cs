/*
 * Adapts navigator-driven user actions to WPF ICommand. Each CanExecute or Execute call asks the
 * subclass to build a fresh action from the current navigator state. A property observer on the
 * navigator's SelectedNodes raises CanExecuteChanged, so bound controls re-query availability
 * whenever the selection changes.
 */
using System;
using ObleTor.Clients.Windows.Util.Api;
using NLog;
using System.Windows.Input;
using ObleTor.Clients.Windows.Util.Api.UserActions;

namespace ObleTor.Clients.Windows.Ui.Commands
{
    internal abstract class NavigatorSelectionCommandBase : ICommand
    {
        protected Ui.ViewModels.NavigatorViewModel navigatorViewModel;
        private static Logger logger = LogManager.GetCurrentClassLogger();

        private Util.Helpers.PropertyObserver<Ui.ViewModels.NavigatorViewModel> navigatorObserver;

        /// <summary>
        /// Returns null when no action can be built, and both CanExecute and Execute treat null as
        /// unavailable.
        /// </summary>
        protected abstract IUserAction CreateAction(object parameter);

        public event EventHandler CanExecuteChanged;

        internal NavigatorSelectionCommandBase(Ui.ViewModels.NavigatorViewModel navigator)
        {
            this.navigatorViewModel = navigator;
            navigatorObserver = new Util.Helpers.PropertyObserver<Ui.ViewModels.NavigatorViewModel>(
                navigatorViewModel);

            navigatorObserver.RegisterHandler(c => c.SelectedNodes, OnSelectedNodesChanged);
        }

        public virtual bool CanExecute(object parameter)
        {
            var action = this.CreateAction(parameter);
            if (action == null)
                return false;
            return action.CanExecute(parameter);
        }

        public virtual void Execute(object parameter)
        {
            var action = this.CreateAction(parameter);
            if (action == null)
                return;
            action.Execute(null);
        }

        private void OnSelectedNodesChanged(Ui.ViewModels.NavigatorViewModel x)
        {
            var handler = CanExecuteChanged;
            // The delegate is copied to a local first, so an unsubscribe between the null check
            // and the call cannot leave it null.
            if (null != handler)
                handler(this, null);
        }
    }
}
