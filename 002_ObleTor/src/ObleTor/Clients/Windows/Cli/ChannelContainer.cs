using NLog;

namespace ObleTor.Clients.Windows.Cli
{
    /// <summary>
    /// Holds no members at present; it is only a named type in the Cli namespace.
    /// </summary>
    public class ChannelContainer
    {
    }
}
