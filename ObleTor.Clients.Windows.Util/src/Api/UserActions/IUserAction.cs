namespace ObleTor.Clients.Windows.Util.Api.UserActions
{
using System;
using System.Windows.Input;

/// <summary>
/// Represent an action initiated from the user interface.
/// This action can be performed asynchronously and manages a special
/// Progress property to provide some user feedback about the progress of
/// the action.
/// </summary>
public interface IUserAction : ICommand
{
    string ErrorMessage { get; }

    /// <summary>
    /// Actions may run asynchronously, so read this with ErrorMessage only after the action
    /// finishes.
    /// </summary>
    bool HasSucceeded { get; }

    /// <summary>
    /// Each prompt kind has its own member, so the UI can check which ones an action provides.
    /// </summary>
    IActionRequiringDialog Dialog { get; }

    IActionRequiringMultiFileConfirmation MultiFileConfimation { get; }

    IActionRequiringName NewNameInfo { get; }

    string ProgressMessage { get; }

    IActionWithSettableClipboardActionStyle SettableClipboardActionStyle { get; }
}
}
