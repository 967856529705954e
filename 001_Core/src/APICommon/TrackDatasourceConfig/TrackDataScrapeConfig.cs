namespace APICommon.TrackDatasourceConfig
{
    /// <summary>
    /// Where each track's values are found on a page of tracks.
    /// </summary>
    public class TrackDataScrapeConfig
    {
    }
}
