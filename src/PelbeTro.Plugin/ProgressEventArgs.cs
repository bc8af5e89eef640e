/*
 * Progress report whose percent is fixed at construction, with an optional pixel buffer and a
 * Cancelled flag that handlers may set. IBitmapEffectPlugin.Progress raises it.
 */
using System;

namespace PelbeTro.Plugin
{
	public class ProgressEventArgs : EventArgs
	{
		public ProgressEventArgs(int percent)
		{
			_percent = percent;
		}

		public ProgressEventArgs(int percent, byte[] pixels)
		{
			_percent = percent;
			_Pixels = pixels;
		}

		private bool _cancelled;
		public bool Cancelled
		{
			get { return _cancelled; }
			set { _cancelled = value; }
		}

		private int _percent;
		public int Percent
		{
			get { return _percent; }
		}

		private byte[] _Pixels;
		public byte[] Pixels
		{
			get { return _Pixels; }
			set { _Pixels = value; }
		}
	}
}
