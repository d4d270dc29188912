using System.Collections.Generic;
using System.Runtime.InteropServices;
using NLog;

namespace VALDENIX
{
    public static class Channel
    {
        /// <summary>
        /// The levels of a message; same order as ObleTor.Clients.Windows.Cli.Channel.MessageLevel.
        /// </summary>
        public enum EMessageLevel
        {
            Trace = 0,
            Message = 1,
            Warning = 2,
            Error = 3
        }
    }
}

/// <summary>
/// The core's named log channels. A message below its channel's threshold (Message unless set)
/// is dropped; the rest go to the NLog logger of the channel's name, at the level LevelMapper
/// gives.
/// </summary>
internal static class LogContent
{
    private static readonly List<string> channelNames = new List<string>();
    private static readonly Dictionary<int, VALDENIX.Channel.EMessageLevel> thresholds = new Dictionary<int, VALDENIX.Channel.EMessageLevel>();

    public static int GetChannelId(string name)
    {
        lock (channelNames)
        {
            int id = channelNames.IndexOf(name);
            if (id < 0)
            {
                channelNames.Add(name);
                id = channelNames.Count - 1;
            }
            return id;
        }
    }

    public static void SetDebugLoggingFlag(int channelId, VALDENIX.Channel.EMessageLevel threshold)
    {
        lock (channelNames)
        {
            thresholds[channelId] = threshold;
        }
    }

    public static void Log(string channelName, VALDENIX.Channel.EMessageLevel level, string format, params object[] args)
    {
        int id = GetChannelId(channelName);
        VALDENIX.Channel.EMessageLevel threshold;
        lock (channelNames)
        {
            if (!thresholds.TryGetValue(id, out threshold))
                threshold = VALDENIX.Channel.EMessageLevel.Message;
        }
        if (level < threshold)
            return;
        LogManager.GetLogger(channelName).Log(ObleTor.Clients.Windows.Cli.LevelMapper.MapLevel(level), format, args);
    }
}
