/*
 * Renders decoded video frames into a WPF WriteableBitmap and passes the timeline's native pointer
 * to Module1 calls for play, pause, stop, seek, volume, rebuild and release. Native code reaches
 * OnNewSample through a cdecl function pointer. The sample becomes an IntPtr and a time in
 * seconds, is raised through NewSampleArrived, and OnNewSampleArrived copies its bytes into the
 * bitmap on the dispatcher thread. Position callbacks follow a similar path into SetTime. Both
 * callbacks contend for the monitor on this with the lock blocks here, and they drop their work if
 * it is not free within one millisecond.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Threading;
using System.Windows.Controls.Primitives;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Media.Animation;
using System.Windows.Automation;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace PelbeTro.Video.Core
{
	public class WriteableBitmapRenderer : Renderer, INotifyPropertyChanged 
	{
		/// <summary>
		/// Backing list for PropertyChanged. InitBitmapRenderer raises it when it replaces the
		/// bitmap.
		/// </summary>
		public PropertyChangedEventHandler _propertyChanged;

		/// <summary>
		/// Handlers of NewSampleArrived. Init adds OnNewSampleArrived here, so each raised sample
		/// reaches the bitmap path.
		/// </summary>
		private OnNewSampleHandler bmd;
		private WriteableBitmap _rendererBitmap;
		/// <summary>
		/// Kept in a field so the delegate stays reachable for as long as native code may call
		/// through _ptrOnNewSample. A collected delegate would leave that pointer dangling.
		/// </summary>
		private OnNewSampleDelegate _onNewSample;
		private IntPtr _ptrOnNewSample;
		private Object _rendererAccessSyncObj;
		private msclr.@lock _rendererAccessLock;
		private bool _isDirty;

		/// <summary>
		/// If Init throws, the base is disposed before the exception is rethrown, so a half-built
		/// renderer does not keep base resources.
		/// </summary>
		public WriteableBitmapRenderer(VideoTimeline timeline) : base(timeline)
		{
			try
			{
				Init();
			}
			catch
			{
				base.Dispose(true);
				throw;
			}
		}

		public WriteableBitmapRenderer()
		{
			try
			{
				Init();
			}
			catch
			{
				base.Dispose(true);
				throw;
			}
		}

		/// <summary>
		/// Must be assigned before any frame is drawn. WritePixels returns early while it is null,
		/// and replaces it only when its size differs from OutputWidth by OutputHeight.
		/// </summary>
		public WriteableBitmap RendererBitmap
		{
			set { _rendererBitmap = value; }
			get { return _rendererBitmap; }
		}

		public virtual event PropertyChangedEventHandler PropertyChanged
		{
			add
			{
				_propertyChanged = (PropertyChangedEventHandler)Delegate.Combine(_propertyChanged, value);
			}
			remove
			{
				_propertyChanged = (PropertyChangedEventHandler)Delegate.Remove(_propertyChanged, value);
			}
		}

		/// <summary>
		/// Set true after a successful write, and cleared by a seek or a bitmap replacement.
		/// </summary>
		public bool IsDirty
		{
			set { _isDirty = value; }
			get { return _isDirty; }
		}

		public event OnNewSampleHandler NewSampleArrived
		{
			// Synchronized instance accessors lock on this, the same monitor that the sample and
			// position callbacks try to enter.
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				bmd = (OnNewSampleHandler)Delegate.Combine(bmd, value);
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				bmd = (OnNewSampleHandler)Delegate.Remove(bmd, value);
			}
		}

		[SpecialName]
		protected void raise_NewSampleArrived(IntPtr pData, double time, int cbSize)
		{
			// Copying to a local keeps a concurrent removal from nulling the field between the
			// check and the call.
			OnNewSampleHandler handler = bmd;
			if (handler != null)
			{
				handler(pData, time, cbSize);
				return;
			}

		}

		private unsafe void ReleaseTimeline()
		{
			// Shares the monitor with Close, Rebuild and the callbacks, so the native release
			// cannot overlap a callback that holds it.
			lock (this)
			{
				if (_timeline != null)
				{
					Module1.bld(_timeline.m_pTimeline);
				}
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				try
				{
					ReleaseTimeline();
				}
				finally
				{
					// Sits in finally so the base is disposed even when releasing the timeline
					// throws.
					base.Dispose(true);
				}
			}
			else
			{
				base.Dispose(false);
			}
		}

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		private unsafe delegate void OnNewSampleDelegate(byte* pData, uint cbSize, long rtStart, long rtStop);

		public delegate void OnNewSampleHandler(IntPtr pData, double time, int cbSize);

		public void OnNewSampleArrived(IntPtr pData, double time, int cbSize)
		{
			try
			{
				// Waits at most 1 ms for the monitor. If Rebuild, Close or another callback holds
				// it, this frame is dropped, not queued.
				if (!Monitor.TryEnter(this, 1))
				{
					return;
				}
				try
				{
					if (this.Dispatcher.CheckAccess())
					{
						WritePixels(pData, cbSize);
					}
					else
					{
						// Invoke waits up to one second for the UI thread. The explicit array
						// supplies cbSize as the second argument of WritePixels.
						this.Dispatcher.Invoke(DispatcherPriority.Normal, new TimeSpan(0, 0, 1), new WritePixelsDelegate(WritePixels), pData, new object[] { cbSize });
					}
				}
				finally
				{
					Monitor.Exit(this);
				}
			}
			catch (ApplicationException)
			{
			}
		}

		unsafe protected override void SetVolume(double value)
		{
			if (_timeline != null)
			{
				// Scales by 100 and truncates, so 0.755 becomes 75.
				Module1.bky(_timeline.m_pTimeline, (int)(value * 100.0));
			}
		}

		private unsafe void OnNewSample(byte* pData, uint cbSize, long rtStart, long rtStop)
		{
			IntPtr iPtr = new IntPtr(pData);
			// Divides rtStart by 10,000,000, so 25,000,000 becomes 2.5 seconds. rtStop is not
			// passed on.
			this.raise_NewSampleArrived(iPtr, (double)rtStart / (double)10000000, (int)cbSize);
		}

		private void WritePixels(IntPtr pData, int cbSize)
		{
			if (_rendererBitmap == null) { return; }

			// A change of output size replaces the bitmap before the write, which also raises
			// PropertyChanged so listeners learn of the new object.
			if (_rendererBitmap.PixelWidth != (int)OutputWidth || _rendererBitmap.PixelHeight != (int)OutputHeight)
			{
				InitBitmapRenderer();
			}

			try
			{
				uint longBufferSize;
				// Caps the copy at one frame of 4-byte pixels. At 640 by 480 that is 1,228,800
				// bytes, and a larger cbSize is clipped to it.
				if (OutputWidth * OutputHeight * 4 < (uint)cbSize)
				{
					longBufferSize = OutputWidth * OutputHeight * 4;
				}
				else
				{
					longBufferSize = (uint)cbSize;
				}

				Int32Rect rect = new Int32Rect(0, 0, (int)OutputWidth, (int)OutputHeight);
				// The stride of OutputWidth*4 bytes matches the Bgra32 format that
				// InitBitmapRenderer creates.
				_rendererBitmap.WritePixels(rect, pData, (int)longBufferSize, (int)OutputWidth * 4);

			}
			catch (Exception)
			{
				// A failed write returns before IsDirty is set, so the flag keeps its previous
				// value.
				return;
			}
			IsDirty = true;
		}

		unsafe protected override void SkipToPosition(double rtPos)
		{
			// IsDirty is cleared first. Seconds are multiplied by 10,000,000, so 2.5 becomes
			// 25,000,000, the inverse of OnNewSample.
			IsDirty = false;
			if (_timeline != null)
			{
				Module1.bkx(_timeline.m_pTimeline, (long)(rtPos * 10000000.0));
			}
		}

		unsafe protected override void TimePositionChanged(long rtCurrent, void* pData)
		{
			try
			{
				if (!Monitor.TryEnter(this, 1))
				{
					return;
				}
				try
				{
					// A negative time ends playback: Stop rewinds to StartPosition, then
					// RenderingFinished is raised on the UI thread.
					if (rtCurrent < 0)
					{
						Stop();
						if (this.Dispatcher.CheckAccess())
						{
							raise_RenderingFinished();
						}
						else
						{
							this.Dispatcher.Invoke(DispatcherPriority.Normal, new TimeSpan(0, 0, 1), new SimpleDelegate(this.RaiseRenderingFinished));
						}
						return;
					}
					// Any other time is converted to seconds and set as PositionProperty on the UI
					// thread through SetTime, with false.
					this.Dispatcher.Invoke(DispatcherPriority.Normal, new TimeSpan(0, 0, 1), new TimelineBase.SetTimeDelegate(this.SetTime), Renderer.PositionProperty, new object[] { rtCurrent / 10000000.0, false });
				}
				finally
				{
					Monitor.Exit(this);
				}
			}
			catch (ApplicationException)
			{
			}
		}

		unsafe private void Init()
		{
			_rendererAccessSyncObj = new object();
			_rendererAccessLock = new msclr.@lock(_rendererAccessSyncObj, msclr.lock_when.lock_later);
			_onNewSample = new OnNewSampleDelegate(this.OnNewSample);
			// Caches the native-callable pointer to the cdecl delegate. The handler added on the
			// next lines routes every raised sample into OnNewSampleArrived.
			IntPtr iPtr = Marshal.GetFunctionPointerForDelegate(_onNewSample);
			_ptrOnNewSample = iPtr;
			NewSampleArrived += new OnNewSampleHandler(OnNewSampleArrived);
		}

		private void InitBitmapRenderer()
		{
			IsDirty = false;
			PixelFormat format = PixelFormats.Bgra32;
			// A 96 dpi Bgra32 bitmap at the current output size. PropertyChanged names
			// RendererBitmap because the property now returns a new object.
			_rendererBitmap = new WriteableBitmap((int)OutputWidth, (int)OutputHeight, 96, 96, format, null);
			if (_propertyChanged != null)
			{
				_propertyChanged(this, new PropertyChangedEventArgs("RendererBitmap"));
			}
		}

		unsafe private void ClearRenderer()
		{
			lock (this)
			{
				IntPtr iPtr;
				// One frame of 4-byte pixels, zeroed, which in Bgra32 is fully transparent black.
				// Writing it through WritePixels also sets IsDirty.
				int num = (int)(OutputWidth * OutputHeight) * 4;
				byte* ptr = (byte*)Module1.bib((uint)num);
				Module1.memset(ptr, 0, (uint)num);

				if (this.Dispatcher.CheckAccess())
				{
					IntPtr iPtr2 = new IntPtr(ptr);
					WritePixels(iPtr2, num);
				}
				else
				{
					iPtr = new IntPtr(ptr);
					this.Dispatcher.Invoke(DispatcherPriority.Normal, new WritePixelsDelegate(this.WritePixels), iPtr, num);
				}
				// Reached only after the write has finished, because this Invoke has no timeout
				// and waits for the UI thread.
				Module1.bcy(ptr);
			}
		}

		public override unsafe void Play()
		{
			// RenderingStarted is raised before the native play call.
			raise_RenderingStarted();
			Module1.blc(_timeline.m_pTimeline, 1);
			IsPlaying = true;
		}

		public override unsafe void Pause()
		{
			Module1.blb(_timeline.m_pTimeline);
			IsPlaying = false;
		}

		public override unsafe void Stop()
		{
			// Rewinds both the native and the managed position to StartPosition before the Module1
			// call.
			SkipToPosition(base.StartPosition);
			base.Position = base.StartPosition;
			Module1.bla(_timeline.m_pTimeline);
			IsPlaying = false;
		}

		private delegate void WritePixelsDelegate(IntPtr pData, int cbSize);

		public override unsafe int Rebuild()
		{
			int result;
			// Clears the bitmap first. Then, under the lock, it rebuilds the base, calls
			// Module1.bkz and resets Position. The result is 0 whenever no exception escapes.
			ClearRenderer();
			lock (this)
			{
				base.Rebuild();
				Module1.bkz(_timeline.m_pTimeline, 0, 1, 0, 0, 1);
				Position = StartPosition;
				result = 0;
			}
			return result;
		}

		public override unsafe void Close()
		{
			// Clears the frame before the same Module1.bld call that Dispose makes through
			// ReleaseTimeline.
			ClearRenderer();
			lock (this)
			{
				Module1.bld(_timeline.m_pTimeline);
			}
		}
	}
}
