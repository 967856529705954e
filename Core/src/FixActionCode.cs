/*
 * The outcome that FixManager reports for each fix it runs.
 */
namespace Core
{
    public enum FixActionCode
    {
        Succeeded,
        Failed
    }
}
