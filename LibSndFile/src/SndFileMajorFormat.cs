using System;
using System.Runtime.InteropServices;
namespace LibSndFile
{

#pragma warning disable 1591, 649
   /// <summary>
   /// Container types occupy the bits from 0x10000 upward, so one is OR'd with a SndFileSubFormat
   /// in the low bits to form a full libsndfile format, e.g. WAV | PCM_16 = 0x10002. The values go
   /// to the native library as they stand, so they must not be renumbered.
   /// </summary>
   [ComVisible(true)]
   [Serializable]
   public enum SndFileMajorFormat
    {
        WAV = 0x10000,		/* Microsoft WAV format (little endian default). */
        AIFF = 0x20000,		/* Apple/SGI AIFF format (big endian). */
        AU = 0x30000, 		/* Sun/NeXT AU format (big endian). */
        RAW = 0x40000, 		/* RAW PCM data. */
        PAF = 0x50000, 		/* Ensoniq PARIS file format. */
        SVX = 0x60000, 		/* Amiga IFF / SVX8 / SV16 format. */
        NIST = 0x70000, 	/* Sphere NIST format. */
        VOC = 0x80000, 		/* VOC files. */
        IRCAM = 0xA0000,	/* Berkeley/IRCAM/CARL */
        W64 = 0xB0000,		/* Sonic Foundry's 64 bit RIFF/WAV */
        MAT4 = 0xC0000, 	/* Matlab (tm) V4.2 / GNU Octave 2.0 */
        MAT5 = 0xD0000, 	/* Matlab (tm) V5.0 / GNU Octave 2.1 */
        PVF = 0xE0000,		/* Portable Voice Format */
        XI = 0xF0000,		/* Fasttracker 2 Extended Instrument */
        HTK = 0x100000, 		/* HMM Tool Kit format */
        SDS = 0x110000, 		/* Midi Sample Dump Standard */
        AVR = 0x120000, 		/* Audio Visual Research */
        WAVEX = 0x130000, 	/* MS WAVE with WAVEFORMATEX */
        SD2 = 0x160000, 		/* Sound Designer 2 */
        FLAC = 0x170000, 	/* FLAC lossless file format */
        CAF = 0x180000, 		/* Core Audio File format */
        WVE = 0x190000, 		/* Psion WVE format */
        OGG = 0x200000, 		/* Xiph OGG container */
        MPC2K = 0x210000, 	/* Akai MPC 2000 sampler */
        RF64 = 0x220000, 	/* RF64 WAV file */
    }
#pragma warning restore 1591, 649
}
