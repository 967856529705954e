/*
 * P/Invoke declarations for libsndfile, loaded by its soname. A handle comes from sf_open and is
 * passed to the typed read and write functions, then released with sf_close. A failed open returns
 * null, and sf_error(null) then reports the error code.
 */
using System.Runtime.InteropServices;

namespace LibSndFile
{
    /// <summary>
    /// The entry points of the native libsndfile (Debian's libsndfile1), named by its soname so
    /// that Mono finds it on every architecture. sf_count_t is 64-bit.
    /// </summary>
    public static unsafe class NativeMethods
    {
        private const string LibraryName = "libsndfile.so.1";

        /// <summary>
        /// SFM_RDWR is the two flags combined: 0x10 | 0x20 = 0x30.
        /// </summary>
        public const int SFM_READ = 0x10;
        public const int SFM_WRITE = 0x20;
        public const int SFM_RDWR = 0x30;

        /// <summary>
        /// The native SF_INFO.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct SF_INFO
        {
            /// <summary>
            /// The fields must keep the native order and sizes. frames is 64-bit to match
            /// sf_count_t.
            /// </summary>
            public long frames;
            public int samplerate;
            public int channels;
            public int format;
            public int sections;
            public int seekable;
        }

        /// <summary>
        /// When reading, sfinfo is filled in by the library. When writing, its samplerate, channels
        /// and format describe the new file.
        /// </summary>
        [DllImport(LibraryName)]
        public static extern SNDFILE_tag* sf_open(string path, int mode, ref SF_INFO sfinfo);

        [DllImport(LibraryName)]
        public static extern int sf_error(SNDFILE_tag* sndfile);

        [DllImport(LibraryName)]
        public static extern int sf_close(SNDFILE_tag* sndfile);

        [DllImport(LibraryName)]
        public static extern void sf_write_sync(SNDFILE_tag* sndfile);

        /// <summary>
        /// Counts are in samples across all channels, not frames, and the return value is the
        /// number of samples actually read.
        /// </summary>
        [DllImport(LibraryName)]
        public static extern long sf_read_short(SNDFILE_tag* sndfile, short* ptr, long items);

        [DllImport(LibraryName)]
        public static extern long sf_read_int(SNDFILE_tag* sndfile, int* ptr, long items);

        [DllImport(LibraryName)]
        public static extern long sf_read_float(SNDFILE_tag* sndfile, float* ptr, long items);

        [DllImport(LibraryName)]
        public static extern long sf_read_double(SNDFILE_tag* sndfile, double* ptr, long items);

        [DllImport(LibraryName)]
        public static extern long sf_write_short(SNDFILE_tag* sndfile, short* ptr, long items);

        [DllImport(LibraryName)]
        public static extern long sf_write_int(SNDFILE_tag* sndfile, int* ptr, long items);

        [DllImport(LibraryName)]
        public static extern long sf_write_float(SNDFILE_tag* sndfile, float* ptr, long items);

        [DllImport(LibraryName)]
        public static extern long sf_write_double(SNDFILE_tag* sndfile, double* ptr, long items);
    }
}
