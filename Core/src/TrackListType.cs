/*
 * Which stored track list is meant: the playlist or the shortlist, or Unknown.
 */
namespace Core
{
    public enum TrackListType
    {
        Unknown,
        Playlist,
        Shortlist
    }
}
