/*
 * Names how a filter rule matches: Contains or Follow.
 */
namespace APICommon.Common
{
    public enum FilterType
    {
        Contains,
        Follow
    }
}
