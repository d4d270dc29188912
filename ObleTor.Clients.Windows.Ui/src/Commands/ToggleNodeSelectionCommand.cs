/*
 * Exposes the navigator's toggle of a node's selection as a WPF command that is always enabled,
 * taking the node from the command parameter.
 */
using System;
using ObleTor.Clients.Windows.Util.Api;
using ObleTor.Clients.Windows.Util.Helpers;
using NLog;
using System.Windows.Input;
namespace ObleTor.Clients.Windows.Ui.Commands
{
    class ToggleNodeSelectionCommand : ICommand
    {
        private Ui.ViewModels.NavigatorViewModel navigator { get; set; }

        public ToggleNodeSelectionCommand(Ui.ViewModels.NavigatorViewModel _navigator)
        {
            navigator = _navigator;
        }

        public bool CanExecute(object parameter)
        {
            // currently toggle is always possible
            return true;
        }

        public event EventHandler CanExecuteChanged;

        public void Execute(object parameter)
        {
            // A parameter that is not an INode reaches the navigator as null.
            navigator.ToggleNodeSelection(parameter as INode);
        }
    }
}
