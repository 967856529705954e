using System.IO;
using System.Linq;

namespace Core
{
    public static class NetworkHelper
    {
        /// <summary>
        /// The free space, in MB, of the drive (mount) that holds the path.
        /// </summary>
        public static long GetDiskSpaceFromPathInMB(string path)
        {
            var fullPath = Path.GetFullPath(Directory.CreateDirectory(path).FullName);
            var drive = DriveInfo.GetDrives()
                .Where(d => d.IsReady && fullPath.StartsWith(d.RootDirectory.FullName))
                .OrderByDescending(d => d.RootDirectory.FullName.Length)
                .First();
            return drive.AvailableFreeSpace / (1024 * 1024);
        }
    }
}
