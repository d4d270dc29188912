namespace ObleTor.Clients.Windows.Cli
{
    public class Channel
    {
        private unsafe std.NativeChannelState* channel;

        /// <summary>
        /// The channel of that name; its state holds the channel's identifier.
        /// </summary>
        internal unsafe Channel(string name)
        {
            channel = (std.NativeChannelState*)System.Runtime.InteropServices.Marshal.AllocHGlobal(sizeof(int));
            *(int*)channel = global::LogContent.GetChannelId(name);
        }

        /// <summary>
        /// Sets the message level threshold of the channel.
        /// </summary>
        /// <param name="threshold">The threshold</param>
        public unsafe void SetThreshold(MessageLevel threshold)
        {
            // The first word of the channel state is passed as the channel's identifier; the
            // managed level casts directly, so its values must match the native enumeration.
            global::LogContent.SetDebugLoggingFlag(*(int*)channel, (global::VALDENIX.Channel.EMessageLevel)threshold);
        }

        /// <summary>
        /// The severity of the message
        /// </summary>
        public enum MessageLevel
        {
            /// <summary>
            /// The message represents a trace point
            /// </summary>
            Trace       = 0,

            /// <summary>
            /// The message represents general information
            /// </summary>
            Message     = 1,

            /// <summary>
            /// The message represents a warning
            /// </summary>
            Warning     = 2,

            /// <summary>
            /// The message represents an error
            /// </summary>
            Error       = 3
        };
    }
}
