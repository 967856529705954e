/*
 * Carries what a track search asks for: an artist, a title, an optional label and a flag marking
 * it as a price recheck. The three-value constructor leaves Label null, and the parameterless one
 * lets serializers build the object.
 */
using System;

namespace APICommon.Common
{
    [Serializable]
    public class SearchCriteria
    {
        public SearchCriteria()
        {
        }

        public SearchCriteria(string artist, string title, bool isPriceRecheck)
            : this(artist, title, null, isPriceRecheck)
        {
        }

        public SearchCriteria(string artist, string title, string label, bool isPriceRecheck)
        {
            Artist = artist;
            Title = title;
            Label = label;
            IsPriceRecheck = isPriceRecheck;
        }

        public string Artist { get; set; }

        public string Title { get; set; }

        public string Label { get; set; }

        public bool IsPriceRecheck { get; set; }
    }
}
