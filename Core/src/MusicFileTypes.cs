/*
 * Music file types to select; All is the only value.
 */
namespace Core
{
    public enum MusicFileTypes
    {
        All
    }
}
