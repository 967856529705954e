using System.Runtime.InteropServices;

namespace LibSndFile
{
    /// <summary>
    /// The native library's opaque SNDFILE handle; only pointers to it are used.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct SNDFILE_tag
    {
    }
}
