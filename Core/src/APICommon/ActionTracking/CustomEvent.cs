/*
 * Names the custom events the app can track.
 */
namespace APICommon.ActionTracking
{
    public enum CustomEvent
    {
        AppStart,
        PlaylistListenedTo,
        NoPlaylistListenedTo
    }
}
