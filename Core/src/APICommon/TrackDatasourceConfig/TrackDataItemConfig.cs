namespace APICommon.TrackDatasourceConfig
{
    /// <summary>
    /// The path to one value on a store's page: DataType "html" (ElementPath is an XPath, read
    /// from Attribute or else the node's text) or "json" (names and array indexes joined by
    /// dots). A path that starts with "album:" reads from the album being walked.
    /// </summary>
    public class TrackDataItemConfig
    {
        public string DataType { get; set; }

        public string ElementPath { get; set; }

        public string Attribute { get; set; }

        /// <summary>
        /// Set when the value is the answer to a request for this URL, whose __VALUE__ takes the
        /// value that the path finds.
        /// </summary>
        public string UrlRequest { get; set; }

        public bool GetsValueFromUrlRequest()
        {
            return !string.IsNullOrEmpty(UrlRequest);
        }
    }
}
