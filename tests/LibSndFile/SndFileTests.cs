/*
 * Exercises the libsndfile wrapper on mono 8 kHz WAV files. Each sample type is written and read
 * back unchanged through WriteAndReadBack. The tests also cover typed reads that must throw,
 * disposing twice while another instance is open, and the error code raised for a missing file.
 */
using System;
using System.IO;
using LibSndFile;
using Xunit;

namespace Tests.LibSndFile
{
    public class SndFileTests
    {
        private static SndFileInfo MonoWav(SndFileSubFormat subFormat)
        {
            // The format value is the WAV major format OR'd with the sample subformat.
            return new SndFileInfo { SamplesPerSecond = 8000, Channels = 1, Format = (int)SndFileMajorFormat.WAV | (int)subFormat };
        }

        /// <summary>
        /// The writer sits in its own using block so the file is closed before it is reopened for
        /// reading. The reader gets a fresh SndFileInfo, and the rate and channel asserts check
        /// that opening the file filled it in.
        /// </summary>
        private static T[] WriteAndReadBack<T>(string path, SndFileSubFormat subFormat, T[] samples) where T : struct
        {
            using (var file = new SndFile(path, FileAccess.Write, MonoWav(subFormat)))
            {
                Assert.Equal(samples.Length, file.Write(samples, samples.Length));
            }

            var info = new SndFileInfo();
            var read = new T[samples.Length];
            using (var file = new SndFile(path, FileAccess.Read, info))
            {
                Assert.Equal(samples.Length, file.Read(read, 0, samples.Length));
            }
            Assert.Equal(8000, info.SamplesPerSecond);
            Assert.Equal(1, info.Channels);
            return read;
        }

        [Fact]
        public void SamplesWrittenAreReadBackInEachType()
        {
            var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
            try
            {
                // short.MaxValue and int.MaxValue check that the largest value survives the round
                // trip in its own type.
                var shorts = new short[] { 0, 1000, -1000, short.MaxValue };
                Assert.Equal(shorts, WriteAndReadBack(Path.Combine(folder, "s.wav"), SndFileSubFormat.PCM_16, shorts));
                var ints = new[] { 0, 1 << 20, -(1 << 20), int.MaxValue };
                Assert.Equal(ints, WriteAndReadBack(Path.Combine(folder, "i.wav"), SndFileSubFormat.PCM_32, ints));
                // 0.5, -0.25, 0.125 and -0.75 are exact in binary, so equality holds without a
                // tolerance.
                var floats = new[] { 0f, 0.5f, -0.25f };
                Assert.Equal(floats, WriteAndReadBack(Path.Combine(folder, "f.wav"), SndFileSubFormat.FLOAT, floats));
                var doubles = new[] { 0d, 0.125d, -0.75d };
                Assert.Equal(doubles, WriteAndReadBack(Path.Combine(folder, "d.wav"), SndFileSubFormat.DOUBLE, doubles));
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void ReadingIntoAnArrayOfAnotherTypeOrAnUnsupportedTypeThrows()
        {
            // GetTempFileName creates an empty file, which the write then replaces with a 16-bit
            // WAV.
            var path = Path.GetTempFileName();
            try
            {
                WriteAndReadBack(path, SndFileSubFormat.PCM_16, new short[] { 1, 2 });
                using (var file = new SndFile(path, FileAccess.Read, new SndFileInfo()))
                {
                    // A float array read as short is expected to throw InvalidCastException. long,
                    // which no subformat here matches, is expected to throw ArgumentException.
                    Assert.Throws<InvalidCastException>(() => file.Read(new float[2], typeof(short), 2));
                    Assert.Throws<ArgumentException>(() => file.Read(new long[2], typeof(long), 2));
                }
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void DisposingTwiceLeavesAFileOpenedSinceThenReadable()
        {
            var path = Path.GetTempFileName();
            try
            {
                WriteAndReadBack(path, SndFileSubFormat.PCM_16, new short[] { 1, 2 });
                // Five rounds repeat the case: a second Dispose on a closed instance must leave
                // the file just opened readable.
                for (var round = 0; round < 5; round++)
                {
                    var disposed = new SndFile(path, FileAccess.Read, new SndFileInfo());
                    disposed.Dispose();
                    using (var opened = new SndFile(path, FileAccess.Read, new SndFileInfo()))
                    {
                        disposed.Dispose();
                        var samples = new short[2];
                        Assert.Equal(2, opened.Read(samples, 0, 2));
                        Assert.Equal(new short[] { 1, 2 }, samples);
                    }
                }
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void OpeningAMissingFileThrowsSndFileException()
        {
            var error = Assert.Throws<SndFileException>(() => new SndFile(Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".wav"), FileAccess.Read, new SndFileInfo()));
            // The exception must carry a nonzero libsndfile error code.
            Assert.NotEqual(0, error.ErrorCode);
        }
    }
}
