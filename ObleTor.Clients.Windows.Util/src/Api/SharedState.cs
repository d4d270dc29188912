/*
 * Sharing states, where SharedNone is zero and so the default value.
 */
namespace ObleTor.Clients.Windows.Util.Api
{
public enum SharedState
{
    SharedNone, SharedBy, SharedWith, SharedWithForced
}
}
