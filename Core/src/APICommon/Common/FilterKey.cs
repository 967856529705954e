/*
 * Names the track field a filter rule matches against.
 */
namespace APICommon.Common
{
    public enum FilterKey
    {
        Artist,
        Title,
        Label,
        Genre
    }
}
