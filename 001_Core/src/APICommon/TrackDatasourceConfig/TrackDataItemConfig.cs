namespace APICommon.TrackDatasourceConfig
{
    /// <summary>
    /// The path to one value on a store's page: DataType "html" (ElementPath is an XPath, read
    /// from Attribute or else the node's text) or "json" (a path through objects and arrays).
    /// </summary>
    public class TrackDataItemConfig
    {
        public string DataType { get; set; }

        public string ElementPath { get; set; }

        public string Attribute { get; set; }

        /// <summary>
        /// Set when the value is the answer to a request for this URL (built from the path's
        /// value) instead of a value on the page itself.
        /// </summary>
        public string UrlRequest { get; set; }

        public bool GetsValueFromUrlRequest()
        {
            return !string.IsNullOrEmpty(UrlRequest);
        }
    }
}
