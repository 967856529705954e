#define DEBUG
using System;
using System.IO;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace LibSndFile
{
    [ComVisible(true)]
    public partial class SndFile : MarshalByRefObject, IDisposable
    {
        FileStream _InnerFileStream;
        /// <summary>
        /// Null means closed, so Close returns at once; the read and write overloads pass it to
        /// native calls as it stands.
        /// </summary>
        protected unsafe SNDFILE_tag* sndfileHandle;
        protected SndFileInfo sndFileInfo;

        public FileStream InnerFileStream
        {
            get { return _InnerFileStream; }
        }

        /// <summary>
        /// Syncs before closing so buffered writes reach the file first. The assert fires when the
        /// close result is nonzero, and it is compiled in because DEBUG is defined at the top of
        /// this file. The handle is cleared once closed, so a second call does nothing.
        /// </summary>
        unsafe void Close()
        {
            if (sndfileHandle == null)
            {
                return;
            }
            NativeMethods.sf_write_sync(sndfileHandle);
            int errorNumber = NativeMethods.sf_close(sndfileHandle);
            // Nulling before the assert means that even if the assert fails, a later Close or
            // Dispose will not close the same native handle a second time.
            sndfileHandle = null;
            Debug.Assert(errorNumber == 0, "sf_close has returned a non null value:"+errorNumber);
        }

        public int Read(Array samples, Type sampleType, int countOfSamples)
        {
            return Read(samples, sampleType, 0, countOfSamples);
        }

        /// <summary>
        /// Chooses the typed overload from sampleType's TypeCode and casts the array to match. An
        /// int[] passed with typeof(short) throws InvalidCastException before anything is read.
        /// Only Int16, Int32, Single and Double are accepted; every other type code reaches the
        /// default branch.
        /// </summary>
        public int Read(Array samples, Type sampleType, int index, int countOfSamples)
        {
            int result;
            switch (System.Type.GetTypeCode(sampleType))
            {
                case TypeCode.Int16:
                    {
                        result = this.Read((short[])samples, index, countOfSamples);
                        break;
                    }
                case TypeCode.Int32:
                    {
                        result = this.Read((int[])samples, index, countOfSamples);
                        break;
                    }
                case TypeCode.Single:
                    {
                        result = this.Read((float[])samples, index, countOfSamples);
                        break;
                    }
                case TypeCode.Double:
                    {
                        result = this.Read((double[])samples, index, countOfSamples);
                        break;
                    }
                default:
                    {
                        throw new ArgumentException("type" + sampleType.Name +
                                                    " is not valid for sampleType parameter");
                    }
            }
            return result;
        }

        /// <summary>
        /// samples[index] is evaluated before the call, so an index outside the array throws
        /// IndexOutOfRangeException and nothing is read.
        /// </summary>
        public int Read<T>(T[] samples, int index, int countOfSamples) where T:struct
        {
            return Read(ref samples[index], countOfSamples);
        }

        /// <summary>
        /// Always starts at element 0, so an empty array throws IndexOutOfRangeException before any
        /// native read.
        /// </summary>
        public int Read<T>(T[] samples, int countOfSamples) where T : struct
        {
            return Read(ref samples[0], countOfSamples);
        }

        /// <summary>
        /// libsndfile counts items, not frames, so on a stereo file a count of 1024 fills 1024
        /// doubles, which is 512 frames. A return value below the count, as at end of file, is not
        /// an error here; only a nonzero sf_error code throws.
        /// </summary>
        public unsafe int Read(double* samples, int countOfSamples)
        {
            int countOfSamplesRead  = (int)NativeMethods.sf_read_double(this.sndfileHandle, samples, countOfSamples);
            var errorCode = NativeMethods.sf_error(this.sndfileHandle);
            if (errorCode != 0)
            {
                throw new SndFileException { ErrorCode = errorCode };
            }
            return countOfSamplesRead;
        }

        /// <summary>
        /// Same steps as the double overload, with libsndfile converting the stored data to float.
        /// </summary>
        public unsafe int Read(float* samples, int countOfSamples)
        {
            int countOfSamplesRead = (int)NativeMethods.sf_read_float(this.sndfileHandle, samples, countOfSamples);
            var errorCode = NativeMethods.sf_error(this.sndfileHandle);
            if (errorCode != 0)
            {
                throw new SndFileException { ErrorCode = errorCode };
            }
            return countOfSamplesRead;
        }

        /// <summary>
        /// Same steps as the double overload, filling 32-bit integers.
        /// </summary>
        public unsafe int Read(int* samples, int countOfSamples)
        {
            int countOfSamplesRead = (int)NativeMethods.sf_read_int(this.sndfileHandle, samples, countOfSamples);
            var errorCode = NativeMethods.sf_error(this.sndfileHandle);
            if (errorCode != 0)
            {
                throw new SndFileException { ErrorCode = errorCode };
            }
            return countOfSamplesRead;
        }

        /// <summary>
        /// Same steps as the double overload, filling 16-bit integers.
        /// </summary>
        public unsafe int Read(short* samples, int countOfSamples)
        {
            int countOfSamplesRead = (int)NativeMethods.sf_read_short(this.sndfileHandle, samples, countOfSamples);
            var errorCode = NativeMethods.sf_error(this.sndfileHandle);
            if (errorCode != 0)
            {
                throw new SndFileException { ErrorCode = errorCode };
            }
            return countOfSamplesRead;
        }

        public int Write(Array samples, Type sampleType, int countOfSamples)
        {
            return Write(samples, sampleType, 0, countOfSamples);
        }

        /// <summary>
        /// Follows the same dispatch and cast rules as the Read counterpart, so a mismatched array
        /// type throws InvalidCastException and an unsupported type throws ArgumentException.
        /// </summary>
        public int Write(Array samples, Type sampleType, int index, int countOfSamples)
        {
            int result;
            switch (System.Type.GetTypeCode(sampleType))
            {
                case TypeCode.Int16:
                    {
                        result = this.Write((short[])samples, index, countOfSamples);
                        break;
                    }
                case TypeCode.Int32:
                    {
                        result = this.Write((int[])samples, index, countOfSamples);
                        break;
                    }
                case TypeCode.Single:
                    {
                        result = this.Write((float[])samples, index, countOfSamples);
                        break;
                    }
                case TypeCode.Double:
                    {
                        result = this.Write((double[])samples, index, countOfSamples);
                        break;
                    }
                default:
                    {
                        throw new ArgumentException("type" + sampleType.Name +
                                                    " is not valid for sampleType parameter");
                    }
            }
            return result;
        }

        /// <summary>
        /// The element at index is read before the call, so an index outside the array throws
        /// IndexOutOfRangeException and nothing is written.
        /// </summary>
        public int Write<T>(T[] samples, int index, int countOfSamples) where T : struct
        {
            return this.Write(ref samples[index], countOfSamples);
        }

        /// <summary>
        /// Writes from element 0, so an empty array throws IndexOutOfRangeException.
        /// </summary>
        public int Write<T>(T[] samples, int countOfSamples) where T : struct
        {
            return this.Write(ref samples[0], countOfSamples);
        }

        /// <summary>
        /// Returns how many items libsndfile accepted. A short count with no error does not throw,
        /// so a caller that needs every sample written must compare the result with countOfSamples.
        /// </summary>
        public unsafe int Write(double* samples, int countOfSamples)
        {
            int countOfSamplesWritten = (int)NativeMethods.sf_write_double(this.sndfileHandle, samples, countOfSamples);
            var errorCode = NativeMethods.sf_error(this.sndfileHandle);
            if (errorCode != 0)
            {
                throw new SndFileException { ErrorCode = errorCode };
            }
            return countOfSamplesWritten;
        }

        /// <summary>
        /// Same steps as the double overload, with float input.
        /// </summary>
        public unsafe int Write(float* samples, int countOfSamples)
        {
            int countOfSamplesWritten  = (int)NativeMethods.sf_write_float(this.sndfileHandle, samples, countOfSamples);
            var errorCode = NativeMethods.sf_error(this.sndfileHandle);
            if (errorCode != 0)
            {
                throw new SndFileException { ErrorCode = errorCode };
            }
            return countOfSamplesWritten;
        }

        /// <summary>
        /// Same steps as the double overload, with 32-bit integer input.
        /// </summary>
        public unsafe int Write(int* samples, int countOfSamples)
        {
            int countOfSamplesWritten  = (int)NativeMethods.sf_write_int(this.sndfileHandle, samples, countOfSamples);
            var errorCode = NativeMethods.sf_error(this.sndfileHandle);
            if (errorCode != 0)
            {
                throw new SndFileException { ErrorCode = errorCode };
            }
            return countOfSamplesWritten;
        }

        /// <summary>
        /// Same steps as the double overload, with 16-bit integer input.
        /// </summary>
        public unsafe int Write(short* samples, int countOfSamples)
        {
            int countOfSamplesWritten =(int)NativeMethods.sf_write_short(this.sndfileHandle, samples, countOfSamples);
            var errorCode = NativeMethods.sf_error(this.sndfileHandle);
            if (errorCode != 0)
            {
                throw new SndFileException { ErrorCode = errorCode };
            }
            return countOfSamplesWritten;
        }


        /// <summary>
        /// Close runs whether or not disposing is true.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            Close();
        }


        /// <summary>
        /// Calling Dispose more than once is harmless, since Close returns early once the handle is
        /// null.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

      }

}
