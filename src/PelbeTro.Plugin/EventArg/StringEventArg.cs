/*
 * Event data holding one string, exposed as DevicePath.
 */
using System;

namespace PelbeTro.Plugin.EventArg
{
    public class StringEventArg: EventArgs
    {
		public string DevicePath { get; set; }

		public StringEventArg(string path)
		{
			DevicePath = path;
		}        
    }
}
