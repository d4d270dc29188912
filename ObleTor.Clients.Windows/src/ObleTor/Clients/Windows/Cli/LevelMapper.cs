/*
 * Translates a channel message level into an NLog level through a fixed four-entry table indexed
 * by the level's integer value.
 */
using NLog;

namespace ObleTor.Clients.Windows.Cli
{
    class LevelMapper
    {
        private static LogLevel[] logLevelMap = new LogLevel[4] {   LogLevel.Debug, 
                                                                    LogLevel.Info, 
                                                                    LogLevel.Warn, 
                                                                    LogLevel.Error };

        public static LogLevel MapLevel(VALDENIX.Channel.EMessageLevel eLevel)
        {
            // The table index is the raw enum value, so a value of 2 gives Warn; anything outside
            // 0 to 3 throws IndexOutOfRangeException.
            return logLevelMap[(int) eLevel];
        }
    }
}
