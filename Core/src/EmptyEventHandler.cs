/*
 * A delegate for events that carry no arguments, such as the media player's buffering and playback
 * events.
 */
namespace Core
{
    public delegate void EmptyEventHandler();
}
