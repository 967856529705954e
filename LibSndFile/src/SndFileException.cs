/*
 * Carries the nonzero code that sf_error reported, in ErrorCode.
 */
using System;
using System.Runtime.InteropServices;

namespace LibSndFile
{
    [ComVisible(true)]
    [Serializable]
    public class SndFileException : ApplicationException
    {
        public int ErrorCode;
    }
}
