namespace Core
{
    /// <summary>
    /// A site to look a track up on: the query template's __ARTIST__ and __TITLE__ are filled
    /// in and appended to the base URL.
    /// </summary>
    public class CustomFindItOnLink
    {
        public CustomFindItOnLink(string name, string baseUrl, string queryTemplate)
        {
            Name = name;
            BaseUrl = baseUrl;
            QueryTemplate = queryTemplate;
        }

        public string Name { get; private set; }

        public string BaseUrl { get; private set; }

        public string QueryTemplate { get; private set; }
    }
}
