/*
 * An interface for an audio converter; it declares no members yet.
 */
namespace Core.MediaPlayer
{
    public interface IAudioConverter
    {
    }
}
