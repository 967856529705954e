using System;

namespace Core
{
    public static class GenreManager
    {
        public static string GetNormalisedGenreKey(string genre)
        {
            throw new NotImplementedException();
        }
    }
}
