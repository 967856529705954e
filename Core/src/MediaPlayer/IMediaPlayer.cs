namespace Core.MediaPlayer
{
    /// <summary>
    /// The device that plays previews.
    /// </summary>
    public interface IMediaPlayer
    {
        event EmptyEventHandler BufferingStartedEvent;

        event EmptyEventHandler BufferingFinishedEvent;

        /// <summary>
        /// Raised when a track has played to its end.
        /// </summary>
        event EmptyEventHandler PlaybackEndedEvent;

        /// <summary>
        /// Plays a local file or streams a URL; false when it can't be opened.
        /// </summary>
        bool Play(string fileOrUrl);
    }
}
