/*
 * Enumerates whether a clipboard action cuts or copies, with explicit values 0 and 1.
 */
namespace ObleTor.Clients.Windows.Util.Api
{
    public enum ClipboardActionStyle
    {
        Cut = 0,
        Copy = 1
    }
}
