namespace Core.MediaPlayer
{
    public interface IMediaPlayer
    {
        event EmptyEventHandler BufferingStartedEvent;

        event EmptyEventHandler BufferingFinishedEvent;
    }
}
