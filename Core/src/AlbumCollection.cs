/*
 * Holds either a JSON array or an HTML node list of albums as one indexable list of objects, so
 * code walking albums needs no care which kind it got. A null source gives an empty collection.
 */
using System.Collections.Generic;
using System.Json;
using System.Linq;
using HtmlAgilityPack;

namespace Core
{
    /// <summary>
    /// Albums from a JSON array or an HTML node list; null stands for no albums.
    /// </summary>
    public class AlbumCollection : IAlbumCollection
    {
        private readonly List<object> _albums;

        public AlbumCollection(JsonArray albums)
        {
            _albums = albums == null ? new List<object>() : albums.Cast<object>().ToList();
        }

        public AlbumCollection(HtmlNodeCollection albums)
        {
            _albums = albums == null ? new List<object>() : albums.Cast<object>().ToList();
        }

        public bool HasAlbums
        {
            get { return _albums.Count > 0; }
        }

        public int Count
        {
            get { return _albums.Count; }
        }

        /// <summary>
        /// Items stay JsonValue or HtmlNode as given, and the caller casts them.
        /// </summary>
        public object this[int index]
        {
            get { return _albums[index]; }
        }
    }
}
