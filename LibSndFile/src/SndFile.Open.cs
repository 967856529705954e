using System;
using System.IO;

namespace LibSndFile
{
    public partial class SndFile
    {
        /// <summary>
        /// Opens the file for reading (the file's format, channels and sample rate are filled
        /// into info) or for writing (a new file in info's format, channels and sample rate).
        /// A failed open throws SndFileException with sf_error's code. InnerFileStream reads the
        /// same file.
        /// </summary>
        public unsafe SndFile(string path, FileAccess access, SndFileInfo info)
        {
            var mode = access == FileAccess.Read ? NativeMethods.SFM_READ : access == FileAccess.Write ? NativeMethods.SFM_WRITE : NativeMethods.SFM_RDWR;
            var nativeInfo = new NativeMethods.SF_INFO { samplerate = info.SamplesPerSecond, channels = info.Channels, format = info.Format };
            sndfileHandle = NativeMethods.sf_open(path, mode, ref nativeInfo);
            if (sndfileHandle == null)
            {
                throw new SndFileException { ErrorCode = NativeMethods.sf_error(null) };
            }

            info.SamplesPerSecond = nativeInfo.samplerate;
            info.Channels = nativeInfo.channels;
            info.Format = nativeInfo.format;
            sndFileInfo = info;
            _InnerFileStream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
        }

        /// <summary>
        /// Pins the first sample and hands on to the pointer overload of its type.
        /// </summary>
        public unsafe int Read<T>(ref T firstSample, int countOfSamples) where T : struct
        {
            var sample = __makeref(firstSample);
            if (typeof(T) == typeof(short))
            {
                fixed (short* samples = &__refvalue(sample, short)) return Read(samples, countOfSamples);
            }
            if (typeof(T) == typeof(int))
            {
                fixed (int* samples = &__refvalue(sample, int)) return Read(samples, countOfSamples);
            }
            if (typeof(T) == typeof(float))
            {
                fixed (float* samples = &__refvalue(sample, float)) return Read(samples, countOfSamples);
            }
            if (typeof(T) == typeof(double))
            {
                fixed (double* samples = &__refvalue(sample, double)) return Read(samples, countOfSamples);
            }
            throw new ArgumentException("type" + typeof(T).Name + " is not valid for sampleType parameter");
        }

        /// <summary>
        /// Pins the first sample and hands on to the pointer overload of its type.
        /// </summary>
        public unsafe int Write<T>(ref T firstSample, int countOfSamples) where T : struct
        {
            var sample = __makeref(firstSample);
            if (typeof(T) == typeof(short))
            {
                fixed (short* samples = &__refvalue(sample, short)) return Write(samples, countOfSamples);
            }
            if (typeof(T) == typeof(int))
            {
                fixed (int* samples = &__refvalue(sample, int)) return Write(samples, countOfSamples);
            }
            if (typeof(T) == typeof(float))
            {
                fixed (float* samples = &__refvalue(sample, float)) return Write(samples, countOfSamples);
            }
            if (typeof(T) == typeof(double))
            {
                fixed (double* samples = &__refvalue(sample, double)) return Write(samples, countOfSamples);
            }
            throw new ArgumentException("type" + typeof(T).Name + " is not valid for sampleType parameter");
        }
    }
}
