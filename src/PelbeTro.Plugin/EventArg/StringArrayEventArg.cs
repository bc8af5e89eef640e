/*
 * Event data wrapping a string array, which is stored by reference.
 */
using System;

namespace PelbeTro.Plugin.EventArg
{
	public class StringArrayEventArg : EventArgs
	{
		public string[] Array
		{
			get;
			set;
		}

		public StringArrayEventArg(string[] array)
		{
			this.Array = array;
		}
	}
}
