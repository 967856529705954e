namespace APICommon.TrackDatasourceConfig
{
    /// <summary>
    /// Where a store lists its releases (albums), and where each one's tracks and the next
    /// page are found; the Search paths, when set, are used for search pages.
    /// </summary>
    public class TrackDataAlbumScrapeConfig
    {
        public TrackDataItemConfig RootAlbumsArrayPath { get; set; }

        public TrackDataItemConfig AlbumBasedTrackInfoUrl { get; set; }

        public TrackDataItemConfig RootAlbumsNextPageUrl { get; set; }

        public TrackDataItemConfig RootAlbumsJsonBlob { get; set; }

        public TrackDataItemConfig SearchRootAlbumsArrayPath { get; set; }

        public TrackDataItemConfig SearchAlbumBasedTrackInfoUrl { get; set; }

        public TrackDataItemConfig SearchRootAlbumsNextPageUrl { get; set; }

        public TrackDataItemConfig SearchRootAlbumsJsonBlob { get; set; }
    }
}
