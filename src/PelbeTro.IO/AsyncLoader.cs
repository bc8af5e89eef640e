using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using PelbeTro.Utilities;

namespace PelbeTro.IO
{
	/// <summary>
	/// Runs queued loads one after another on its own background thread, in the order they were
	/// added: each work item calls the loader's Load with the state given with it (null when none).
	/// The same loader may be queued more than once; callers keep their own flags against that.
	/// </summary>
	public class AsyncLoader
	{
		private readonly Queue<KeyValuePair<IDataLoader, object>> _workItems = new Queue<KeyValuePair<IDataLoader, object>>();
		private Thread _thread;

		public void AddWorkItem(IDataLoader loader)
		{
			AddWorkItem(loader, null);
		}

		public void AddWorkItem(IDataLoader loader, object state)
		{
			lock (_workItems)
			{
				_workItems.Enqueue(new KeyValuePair<IDataLoader, object>(loader, state));
				if (_thread == null)
				{
					// STA, as the loads build WPF bitmaps; a background thread does not keep the
					// program alive.
					_thread = new Thread(Run) { IsBackground = true, Name = "AsyncLoader" };
					_thread.SetApartmentState(ApartmentState.STA);
					_thread.Start();
				}
				Monitor.Pulse(_workItems);
			}
		}

		/// <summary>
		/// Drops the work items not started yet; a load already running finishes.
		/// </summary>
		public void ClearWorkItem()
		{
			lock (_workItems)
			{
				_workItems.Clear();
			}
		}

		private void Run()
		{
			while (true)
			{
				KeyValuePair<IDataLoader, object> item;
				lock (_workItems)
				{
					while (_workItems.Count == 0)
						Monitor.Wait(_workItems);
					item = _workItems.Dequeue();
				}
				// A failing load is traced and the next one runs.
				try
				{
					item.Key.Load(item.Value);
				}
				catch (Exception ex)
				{
					Trace.WriteLine(ex);
				}
			}
		}
	}
}
