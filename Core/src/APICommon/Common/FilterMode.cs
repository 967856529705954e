/*
 * Selects which filter rules apply: include, exclude or both.
 */
namespace APICommon.Common
{
    public enum FilterMode
    {
        Include,
        Exclude,
        Both
    }
}
