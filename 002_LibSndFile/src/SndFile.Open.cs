using System;
using System.IO;

namespace LibSndFile
{
    public partial class SndFile
    {
        /// <summary>
        /// Opens the file for reading (the file's format, channels and sample rate are filled
        /// into info) or for writing (a new file in info's format, channels and sample rate).
        /// The native library works on the descriptor of InnerFileStream. A failed open throws
        /// SndFileException with sf_error's code.
        /// </summary>
        public unsafe SndFile(string path, FileAccess access, SndFileInfo info)
        {
            int mode;
            FileMode fileMode;
            switch (access)
            {
                case FileAccess.Read:
                    mode = Module1.SFM_READ;
                    fileMode = FileMode.Open;
                    break;
                case FileAccess.Write:
                    mode = Module1.SFM_WRITE;
                    fileMode = FileMode.Create;
                    break;
                default:
                    mode = Module1.SFM_RDWR;
                    fileMode = FileMode.OpenOrCreate;
                    break;
            }

            _InnerFileStream = new FileStream(path, fileMode, access, FileShare.Read);
            var nativeInfo = new Module1.SF_INFO { samplerate = info.SamplesPerSecond, channels = info.Channels, format = info.Format };
            sndfileHandle = Module1.sf_open_fd(_InnerFileStream.SafeFileHandle.DangerousGetHandle().ToInt32(), mode, ref nativeInfo, 0);
            if (sndfileHandle == null)
            {
                var errorCode = Module1.sf_error(null);
                _InnerFileStream.Dispose();
                throw new SndFileException { ErrorCode = errorCode };
            }

            info.SamplesPerSecond = nativeInfo.samplerate;
            info.Channels = nativeInfo.channels;
            info.Format = nativeInfo.format;
            sndFileInfo = info;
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
