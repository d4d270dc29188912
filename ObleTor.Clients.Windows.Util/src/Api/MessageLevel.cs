/*
 * Levels Trace through Error, valued 0 to 3, passed to SetLoggingThreshold.
 */
namespace ObleTor.Clients.Windows.Util.Api
{
    public enum MessageLevel
    {
        Trace,
        Message,
        Warning,
        Error
    }
}
