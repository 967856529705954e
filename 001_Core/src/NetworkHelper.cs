using System;

namespace Core
{
    public static class NetworkHelper
    {
        public static long GetDiskSpaceFromPathInMB(string path)
        {
            throw new NotImplementedException();
        }
    }
}
