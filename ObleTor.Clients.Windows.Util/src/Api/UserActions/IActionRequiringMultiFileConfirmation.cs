/*
 * Dialog texts plus a description, reached through IUserAction.MultiFileConfimation.
 */
namespace ObleTor.Clients.Windows.Util.Api.UserActions
{
public interface IActionRequiringMultiFileConfirmation : IActionRequiringDialog
{
    string Description { get; }
}
}
