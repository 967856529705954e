/*
 * The severity of a job action's outcome: success, warning or error.
 */
namespace Core
{
    public enum JobActionResult
    {
        Success,
        Warning,
        Error
    }
}
