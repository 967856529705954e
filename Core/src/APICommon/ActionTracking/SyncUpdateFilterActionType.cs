/*
 * Lists the kinds of filter change a sync update carries.
 */
namespace APICommon.ActionTracking
{
    public enum SyncUpdateFilterActionType
    {
        Insert,
        Update,
        Delete,
        DeleteAll
    }
}
