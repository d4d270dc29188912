/*
 * Dialog texts that a user action offers through IUserAction.Dialog.
 */
namespace ObleTor.Clients.Windows.Util.Api.UserActions
{
public interface IActionRequiringDialog
{
    string Title { get; }

    string InfoText { get; }

    string InfoTitle { get; }
}
}
