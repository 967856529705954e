namespace APICommon.TrackDatasourceConfig
{
    /// <summary>
    /// Where each track's values are found on a page of tracks: TrackRows selects one row per
    /// track, and the other paths read from a row.
    /// </summary>
    public class TrackDataScrapeConfig
    {
        public TrackDataItemConfig TrackRows { get; set; }

        public TrackDataItemConfig Artist { get; set; }

        public TrackDataItemConfig Title { get; set; }

        public TrackDataItemConfig Label { get; set; }

        public TrackDataItemConfig Genre { get; set; }

        public TrackDataItemConfig ReleaseDate { get; set; }

        public TrackDataItemConfig Preview { get; set; }

        public TrackDataItemConfig Cover { get; set; }

        public TrackDataItemConfig Price { get; set; }

        public TrackDataItemConfig CatalogueNumber { get; set; }

        public TrackDataItemConfig Link { get; set; }

        public TrackDataItemConfig Bpm { get; set; }

        public TrackDataItemConfig NextPageUrl { get; set; }
    }
}
