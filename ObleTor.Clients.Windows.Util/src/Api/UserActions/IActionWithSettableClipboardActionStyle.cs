/*
 * Lets callers set a user action's ClipboardActionStyle through
 * IUserAction.SettableClipboardActionStyle.
 */
namespace ObleTor.Clients.Windows.Util.Api.UserActions
{
    using ObleTor.Clients.Windows.Util.Clipboard;

    public interface IActionWithSettableClipboardActionStyle
    {
        ClipboardActionStyle ClipboardActionStyle { get; set; }
    }
}
