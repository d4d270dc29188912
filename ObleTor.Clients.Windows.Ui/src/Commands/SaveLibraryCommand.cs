/*
 * Wraps saving of a library edit view model as a WPF command, enabled only while the view model
 * exists and reports itself editable.
 */
using System;
using System.Windows.Input;

using ObleTor.Clients.Windows.Util.Api;

namespace ObleTor.Clients.Windows.Ui.Commands
{
    public class SaveLibraryCommand : ICommand
    {
        private IEditLibraryViewModel ViewModel { get; set; }

        public SaveLibraryCommand(IEditLibraryViewModel viewModel)
        {
            ViewModel = viewModel;
        }

        public bool CanExecute(object parameter)
        {
            return ViewModel != null && ViewModel.IsEditable;
        }

        public event EventHandler CanExecuteChanged;

        public void Execute(object parameter)
        {
            // Unlike CanExecute, this makes no null or IsEditable check before saving.
            ViewModel.SaveLibrary();            
        }
    }
}
