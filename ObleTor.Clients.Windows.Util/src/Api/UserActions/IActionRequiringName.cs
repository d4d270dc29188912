/*
 * Dialog texts plus a settable NewName, reached through IUserAction.NewNameInfo.
 */
namespace ObleTor.Clients.Windows.Util.Api.UserActions
{
public interface IActionRequiringName : IActionRequiringDialog
{
    string NewName { get; set; }

    string NewNamePrompt { get; }

    string AffectsPath { get; }
}
}
