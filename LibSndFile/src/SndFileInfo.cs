/*
 * Carries three public integer fields, exposed to COM and marked serializable.
 */
using System;
using System.Runtime.InteropServices;

namespace LibSndFile
{
	[ComVisible(true)]
	[Serializable()]
	public class SndFileInfo
	{
		public int SamplesPerSecond;
		public int Channels;
		public int Format;
	}
}
