using APICommon.Common;

namespace Core
{
    /// <summary>
    /// The user's choices per store: its settings (UseWhenSearching, UseWhenRecheckingPrices)
    /// and which of its genres are suppressed.
    /// </summary>
    public class DatasourceUserSettings
    {
        public SerializableDictionary<string, SerializableDictionary<string, bool>> DatasourceSettings { get; set; }

        public SerializableDictionary<string, SerializableDictionary<string, bool>> SuppressedGenres { get; set; }
    }
}
