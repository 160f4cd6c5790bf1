using Alvotor.Logging;

namespace EltaTo.AMS.Landarex.VideoPlayer
{
    /// <summary>
    /// Log levels the video player dialogs start with.
    /// </summary>
    public static class PlayerLogLevels
    {
        public const LogLevel Default = LogLevel.Info;
        public const LogLevel DEFAULT_LOG_LEVEL = LogLevel.Info;
    }
}
