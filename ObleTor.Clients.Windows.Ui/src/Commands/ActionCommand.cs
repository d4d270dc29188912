/*
 * Wraps a delegate as an always-enabled ICommand: Execute passes its parameter straight to the
 * delegate given at construction.
 */
using System;
using System.Windows.Input;

namespace ObleTor.Clients.Windows.Ui.Commands {
      internal class ActionCommand : ICommand {
            private Action<object> action;

            public ActionCommand(Action<object> action) {
                  this.action = action;
            }

            public bool CanExecute(object parameter) {
                  return true;
            }

            #pragma warning disable 067
            public event EventHandler CanExecuteChanged;
            #pragma warning restore 067

            public void Execute(object parameter) {
                  action(parameter);
            }
      }
}
