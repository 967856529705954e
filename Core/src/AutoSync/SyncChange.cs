namespace Core.AutoSync
{
    /// <summary>
    /// One change queued for sync: its kind (Filters with the action, Tracks with the list, or
    /// LastFetchTimes) and the changed data as the database keeps it.
    /// </summary>
    public class SyncChange
    {
        public long Id { get; set; }

        public string ChangeType { get; set; }

        public string Data { get; set; }
    }
}
