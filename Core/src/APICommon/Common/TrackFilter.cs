using System;
using System.Collections.Generic;

namespace APICommon.Common
{
    /// <summary>
    /// A user's rule: include (follow) or exclude tracks whose field named by Key matches Value.
    /// </summary>
    [Serializable]
    public class TrackFilter
    {
        public TrackFilter()
        {
        }

        public TrackFilter(FilterKey key, FilterType type, string value, bool inclusive)
        {
            Key = key;
            Type = type;
            Value = value;
            Inclusive = inclusive;
        }

        public FilterKey Key { get; set; }

        public FilterType Type { get; set; }

        public string Value { get; set; }

        public bool Inclusive { get; set; }

        public string GetActionString()
        {
            return Inclusive ? FilterMode.Include.ToString() : FilterMode.Exclude.ToString();
        }

        public bool IsInclude()
        {
            return Inclusive;
        }

        public bool IsExclude()
        {
            return !Inclusive;
        }

        public bool HasKey(FilterKey key)
        {
            return Key == key;
        }

        public bool Equals(FilterKey key, string value)
        {
            return Key == key && string.Equals(Value, value, StringComparison.OrdinalIgnoreCase);
        }

        public bool Equals(FilterKey key, string value, FilterType type)
        {
            return Equals(key, value) && Type == type;
        }

        /// <summary>
        /// An exclude rule drops the tracks it matches, an include rule those it doesn't.
        /// </summary>
        public bool ShouldExclude(DLL_Track track)
        {
            return IsExclude() == Matches(track);
        }

        /// <summary>
        /// Follow matches the whole field, any other type a field that contains the value; both
        /// ignore case. A genre rule matches when any of the track's genres does.
        /// </summary>
        public bool Matches(DLL_Track track)
        {
            if (string.IsNullOrEmpty(Value))
            {
                return false;
            }

            foreach (var field in GetFieldValues(track))
            {
                if (field == null)
                {
                    continue;
                }
                if (Type == FilterType.Follow
                    ? field.Trim().Equals(Value.Trim(), StringComparison.OrdinalIgnoreCase)
                    : field.IndexOf(Value, StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    return true;
                }
            }
            return false;
        }

        private IEnumerable<string> GetFieldValues(DLL_Track track)
        {
            switch (Key)
            {
                case FilterKey.Artist:
                    return new[] { track.Artist };
                case FilterKey.Title:
                    return new[] { track.Title };
                case FilterKey.Label:
                    return new[] { track.Label };
                default:
                    return track.Genres;
            }
        }
    }
}
