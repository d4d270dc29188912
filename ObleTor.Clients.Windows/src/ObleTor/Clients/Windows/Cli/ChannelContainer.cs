/*
 * Hands out one shared Channel per name, created on first request and kept for the life of the
 * process, with a lock so concurrent callers agree on the same instance.
 */
using NLog;

namespace ObleTor.Clients.Windows.Cli
{
    /// <summary>
    /// The channels by name; each name gets one channel.
    /// </summary>
    public class ChannelContainer
    {
        private static readonly System.Collections.Generic.Dictionary<string, Channel> channels = new System.Collections.Generic.Dictionary<string, Channel>();

        public static Channel GetChannel(string name)
        {
            lock (channels)
            {
                Channel channel;
                // The lookup and the insert both run under the lock, so two threads asking for a
                // new name cannot each build a Channel; a null name throws from the dictionary.
                if (!channels.TryGetValue(name, out channel))
                    channels[name] = channel = new Channel(name);
                return channel;
            }
        }
    }
}
