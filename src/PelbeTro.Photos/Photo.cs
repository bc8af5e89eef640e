/*
 * Represents one image file for WPF binding. It loads a small thumbnail and a large image on
 * demand through the shared static AsyncLoader, applies effect chains to the pixels and reads WIC
 * metadata into a FlowDocument table. Reading ImageSource or LargeImageSource queues work and
 * returns a placeholder. Load(object) receives the AsyncLoaderTask values this class passes to
 * AddWorkItem and runs the matching step; the setters raise PropertyChanged so bindings read
 * again. _loading, IsLargeImageLoading and the disposed bits in Flags coordinate these steps:
 * CleanUp sets them to cancel work and Reload clears them.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Leadtools.Codecs;
using PelbeTro.Plugin;
using PelbeTro.Utilities;
using PelbeTro.IO;
using PelbeTro.Utilities.Extensions;

using PelbeTro.Utilities.Helpers;

namespace PelbeTro.Photos
{
	public class Photo : DependencyObject, IPhoto, INotifyPropertyChanged, ICleanUp, IDataLoader
	{
		/// <summary>
		/// Chunk size, in bytes, that CopyStream reads and writes per pass.
		/// </summary>
		const int BufferSize = 32768;

		public static bool ForceThumbnailComputing = false;
		/// <summary>
		/// One loader queue shared by every Photo instance.
		/// </summary>
		public static AsyncLoader AsyncLoader = new AsyncLoader();
		/// <summary>
		/// When true, the LargeImageSource getter decodes synchronously through LoadImageSource
		/// instead of queuing work.
		/// </summary>
		public static bool ForceLargeImage = false;

		public static bool CanReplacePhoto = false;

		/// <summary>
		/// Cached resource for _filename; the ImageResource getter replaces it whenever the two
		/// paths differ.
		/// </summary>
		public ImageResource _imageResource;

		string _filename;
		string _originalFilenameString = null;
		/// <summary>
		/// Set by LoadImage and cleared by DoLoadImage's finally or by CleanUp; DoLoadImage checks
		/// it again after I/O, so clearing it cancels a load in progress.
		/// </summary>
		bool _loading = false;
		bool _largeImageLoading = false;
		bool _broken = false;
		/// <summary>
		/// Pixel size of the bitmap from BitmapHelper.GetThumbnail; Width and Height use these only
		/// when no _infos came from ReadThumb.
		/// </summary>
		uint _width = 0;
		uint _height = 0;
		double _size = 0;

		ImageSource _imageSource;
		/// <summary>
		/// One-shot slot: the LargeImageSource getter returns the stored image and empties the slot
		/// in the same read.
		/// </summary>
		ImageSource _largeImageSource;

		/// <summary>
		/// Enabled base effects are applied before enabled _effects in DoEffects.
		/// </summary>
		EffectCollection _baseEffects = new EffectCollection();
		EffectCollection _effects = new EffectCollection();

		Metadata _metadata;
		ImageFileSystemInfos _infos;

		static BitmapImage _hourGlass;

		/// <summary>
		/// IsImageDisposed stops LoadImage; IsLargeImageDisposed stops the LargeImageSource getter
		/// from queuing work.
		/// </summary>
		public PhotoFlags Flags = PhotoFlags.None;

		/// <summary>
		/// While true, the next large-image result is replaced by its 240-pixel long-edge resize,
		/// and the flag is reset.
		/// </summary>
		bool loadAsThumbnail;

		public ImageResource ImageResource
		{
			get
			{
				if (_imageResource == null || _filename != _imageResource.UriSource)
				{
					_imageResource = ImageResource.Create(_filename);
					_imageResource.UriSourceChanged += new EventHandler(_imageResource_UriSourceChanged);
				}
				return _imageResource;
			}
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public bool LoadAsThumbnail
		{
			get
			{
				return this.loadAsThumbnail;
			}
			set
			{
				loadAsThumbnail = value;
			}
		}

		/// <summary>
		/// Syncing _filename to the resource's new UriSource also keeps the ImageResource getter
		/// from creating a new resource on its next read.
		/// </summary>
		void _imageResource_UriSourceChanged(object sender, EventArgs e)
		{
			Filename = (sender as Utilities.ResourceManager.Resource).UriSource;
		}

		public string Filename
		{
			get { return _filename; }
			set
			{
				_filename = value;
			}
		}

		public Uri FilenameUri
		{
			get
			{
				return new Uri(_filename);
			}
		}

		public string Title
		{
			get
			{
				return System.IO.Path.GetFileNameWithoutExtension(Filename);
			}
		}

		public string Filetitle
		{
			get { return System.IO.Path.GetFileName(_filename); }
		}

		public Metadata Metadata
		{
			get { return _metadata; }
			set
			{
				_metadata = value;
				RaisePropertyChanged("Metadata");
			}
		}

		/// <summary>
		/// Re-reads the file and builds a new Table on every access.
		/// </summary>
		public Table WICMetadata
		{
			get
			{
				return WICLoadMetaData(_filename);
			}
		}

		public ImageSource ImageSource
		{
			get
			{
				// The first read queues a load and shows the hourglass; DoLoadImage later raises
				// "ImageSource" so the binding reads again and gets the real thumbnail. A broken
				// photo returns the null _imageSource.
				if (!_broken && _imageSource == null)
				{
					LoadImage();

					return _hourGlass;
				}

				return _imageSource;
			}
			internal set
			{
				_imageSource = value;
				RaisePropertyChanged("ImageSource");
			}
		}

		/// <summary>
		/// Gives the current thumbnail without queuing a load or raising notifications.
		/// </summary>
		public ImageSource CurrentImageSource
		{
			get { return _imageSource; }
			internal set { _imageSource = value; }
		}

		public string OriginalFilenameString
		{
			get { return _originalFilenameString; }
			protected set { _originalFilenameString = value; }
		}

		public static BitmapImage HourGlass
		{
			get { return _hourGlass; }
			set { _hourGlass = value; }
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public bool Broken
		{
			get { return _broken; }
			set { _broken = value; }
		}

		public uint Width
		{
			get
			{
				// Prefers dimensions from the file-system infos that ReadThumb returned over the
				// decoded thumbnail's size.
				if (_infos != null)
					return _infos.PixelWidth;
				else
					return _width;
			}
		}

		public uint Height
		{
			get
			{
				if (_infos != null)
					return _infos.PixelHeight;
				else
					return _height;
			}

		}

		public DateTime? DateImageTaken
		{
			get
			{
				// Metadata's date wins; if there is none, the infos DateTime is used; with
				// neither, the result is null.
				return
					(Metadata != null && Metadata.DateImageTaken != null) ? Metadata.DateImageTaken :
					_infos != null ? (DateTime?)_infos.DateTime : null;
			}
		}

		public double Size
		{
			// File length in bytes, set by DoLoadImage; it stays 0 if the path after "://" cannot
			// be resolved.
			get { return _size; }
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public bool IsLoading
		{
			get { return _loading; }
			set { _loading = value; }
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public bool IsLargeImageLoading
		{
			get { return _largeImageLoading; }
			internal set
			{
				_largeImageLoading = value;

				RaisePropertyChanged("IsLargeImageLoading");
			}
		}

		#region Constructor

		static Photo()
		{
			// If this pack URI fails to load, the error is only logged and _hourGlass stays null,
			// so the placeholder getters return null.
			try
			{
				_hourGlass = new BitmapImage(new Uri("pack://application:,,,/" +
					typeof(Photo).Assembly.FullName +
					";Component/Images/HourGlass.png"));
			}
			catch (Exception ex)
			{
				Debug.WriteLine(ex.Message);
			}
		}

		public Photo()
		{
		}

		public Photo(string filename)
		{
			_originalFilenameString = filename;
			Filename = filename;

			RaisePropertyChanged("IsLoading");
		}

		#endregion

		#region Effects

		bool HasEffects
		{
			// Counts disabled effects too, so a photo whose effects are all disabled still takes
			// the EffectToProcess route; DoEffects then uses its no-effects branch.
			get { return _effects.Count != 0 || _baseEffects.Count != 0; }
		}

		public EffectCollection BaseEffects
		{
			get { return _baseEffects; }
			set { _baseEffects = value; }
		}

		public EffectCollection Effects
		{
			get { return _effects; }
			set { _effects = value; }
		}

		/// <summary>
		/// Gathers enabled base effects, then enabled effects. It reads the source bitmap on the UI
		/// thread, processes pixels on the calling thread, and creates and assigns the results back
		/// on the UI thread.
		/// </summary>
		public void DoEffects()
		{
			List<Effect> effs = new List<Effect>();

			foreach (var eff in _baseEffects)
			{
				if (eff._isEnabled)
					effs.Add(eff);
			}

			foreach (var eff in _effects)
			{
				if (eff._isEnabled)
					effs.Add(eff);
			}

			if (effs.Count > 0)
			{
				BitmapSource bitmap = null;

				Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, (NoArgumentDelegate)delegate()
				{
					bitmap = ImageResource.Image;
				});

				if (bitmap != null)
				{
					int width = bitmap.PixelWidth, height = bitmap.PixelHeight;

					// Four bytes per pixel with a stride of width * 4; a 1000 x 800 image needs
					// 3,200,000 bytes.
					byte[] pixels = new byte[width * height * 4];

					bitmap.CopyPixels(pixels, width * 4, 0);

					foreach (var eff in effs)
					{
						// Each effect may change width, height and the buffer, and the next effect
						// receives those values.
						eff.Apply(ref width, ref height, ref pixels);
					}

					Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, (NoArgumentDelegate)delegate()
					{
						// The final width, which effects may have changed, sets the stride; the
						// source DPI is kept.
						BitmapSource bs = BitmapSource.Create(width, height, bitmap.DpiX, bitmap.DpiY, PixelFormats.Bgra32, bitmap.Palette, pixels, width * 4);

						var thumb = BitmapSourceHelper.ResizeToFitLongEdge(bs, 240, true);


						if (LoadAsThumbnail)
						{
							LoadAsThumbnail = false;
							LargeImageSource = thumb;
						}
						else
						{
							LargeImageSource = bs;
						}
						ImageSource = thumb;
					});
				}
			}
			else
			{
				// With no enabled effects, the same thumbnail and large-image assignment runs
				// without pixel work.
				Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, (NoArgumentDelegate)delegate()
				{
					var bitmap = BitmapSourceHelper.ResizeToFitLongEdge(ImageResource.Image, 240, true);

					if (LoadAsThumbnail)
					{
						LoadAsThumbnail = false;
						LargeImageSource = bitmap;
					}
					else
						LargeImageSource = ImageResource.Image;
					ImageSource = bitmap;
				});
			}


		}
		#endregion

		public void InvalidateEffects()
		{
			// Setting the loading flag first is needed because Load ignores EffectToProcess items
			// unless IsLargeImageLoading is true.
			IsLargeImageLoading = true;
			AsyncLoader.AddWorkItem(this, AsyncLoaderTask.EffectToProcess);
		}

		/// <summary>
		/// Runs synchronously and applies only Effects, not BaseEffects. The Bgra32 conversion
		/// makes the 4-byte stride valid, and the bitmap is rebuilt after each effect so the next
		/// one sees updated dimensions.
		/// </summary>
		public ImageSource LoadImageSourceWithEffects()
		{
			var src = LoadImageSource(false) as BitmapSource;

			src = (src).ToBgra32() as BitmapSource;

			foreach (var eff in Effects)
			{
				int width = src.PixelWidth, height = src.PixelHeight;

				byte[] pixels = new byte[width * height * 4];

				src.CopyPixels(pixels, width * 4, 0);
				eff.Apply(ref width, ref height, ref pixels);

				src = BitmapSource.Create(width, height, src.DpiX, src.DpiY, src.Format, null, pixels, width * 4);

				pixels = null;
			}

			return src;
		}

		public ImageSource LoadImageSource()
		{
			return LoadImageSource(true);
		}

		public ImageSource LoadImageSource(bool invalidateEffects)
		{
			// Captured before _filename may be rewritten, so the read uses the unprefixed name
			// unless File.Exists fails on the rewritten _filename; then the constructor's filename
			// is used.
			string loadString = _filename;
			if (!_filename.Contains("://"))
			{
				string xml;
				xml = FileManager.Current.Find(_filename);

				if (xml.Length > 0 && !_filename.Contains("://"))
					_filename = xml + "://" + _filename;

				if (!File.Exists(_filename))
				{
					loadString = OriginalFilenameString;
				}
			}

			using (var mem = FileManager.Current.Read(loadString, true))
			{
				if (mem == null)
					throw new Exception("photo is null");

				BitmapSource thumbnail;
				var thumb = new WriteableBitmap(LoadStream(mem, out thumbnail, true));
				// Freezing lets the returned bitmap be used from threads other than the one that
				// created it.
				thumb.Freeze();

				if (invalidateEffects)
					InvalidateEffects();
				return thumb;
			}
		}

		public void ForceReloadOfLargeImage()
		{
			// Calls LoadImageSource(true), so it also queues an effect pass that replaces this
			// image later.
			LargeImageSource = LoadImageSource();
		}

		internal void LoadImage()
		{
			// Prevents queuing twice while a load is pending and blocks loads after CleanUp until
			// Reload clears the flag.
			if ((Flags & PhotoFlags.IsImageDisposed) == PhotoFlags.IsImageDisposed || _loading)
			{
				return;
			}

			_loading = true;

			RaisePropertyChanged("IsLoading");

			AsyncLoader.AddWorkItem(this, AsyncLoaderTask.ImageSourceToLoad);
		}

		protected virtual BitmapSource LoadStream(Stream stream, out BitmapSource thumbnail, bool largeImage)
		{
			var dec = BitmapHelper.GetImage(stream, 2048);

			// Only a BitmapFrame carries an embedded thumbnail; any other decoder result yields
			// null.
			if (dec is BitmapFrame)
			{
				thumbnail = (dec as BitmapFrame).Thumbnail;
			}
			else
			{
				thumbnail = null;
			}

			return dec;
		}

		public virtual void DoLoadImage()
		{
			if (!_loading)
				return;

			if (!_filename.Contains("://"))
			{
				var xml = FileManager.Current.Find(_filename);

				if (xml.Length > 0 && !_filename.Contains("://"))
					_filename = xml + "://" + _filename;
			}

			if (_filename.Length > 0)
			{
				if (!FileManager.Current.Exists(_filename))
				{
					var xml = FileManager.Current.Find(_filename);
				}

				Stream mem = null;

				try
				{
					FileSystemInfos infos = null;
					bool isThumb = false;

					if ((mem = FileManager.Current.ReadThumb(_filename, true, out infos)) != null)
						isThumb = true;
					else
						mem = FileManager.Current.Read(_filename, true);

					_infos = infos as ImageFileSystemInfos;

					try
					{
						// Index [1] is the part after "://"; an unprefixed name throws here, the
						// exception is swallowed and _size keeps its value.
						System.IO.FileInfo fileInfo = new System.IO.FileInfo(_filename.Split(new string[] { "://" }, StringSplitOptions.RemoveEmptyEntries)[1]);

						if (fileInfo != null)
						{
							_size = fileInfo.Length;
						}
					}
					catch (Exception ex)
					{
					}

					// CleanUp may have cleared _loading during the read; the stream is then
					// dropped without decoding.
					if (!_loading)
					{
						mem.Dispose();
						return;
					}

					// Invoke waits for the UI thread, so mem is still open while it is decoded,
					// before finally closes it.
					Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, (NoArgumentDelegate)delegate
					{
						try
						{
							_imageSource=BitmapHelper.GetThumbnail(mem, 240);

							_width = (uint)(_imageSource as BitmapSource).PixelWidth;
							_height = (uint)(_imageSource as BitmapSource).PixelHeight;

							RaisePropertyChanged("Width");
							RaisePropertyChanged("Height");
						}
						catch (Exception ex)
						{
							Debug.WriteLine(ex);
							// Signals the failure to listeners by name; no Failed property is
							// declared here.
							RaisePropertyChanged("Failed");
						}
					});

				}
				catch (Exception ex)
				{
					Debug.WriteLine(ex);
				}
				finally
				{
					// Runs on success, on failure and on cancellation, so IsLoading always ends
					// false and bindings re-read the results.
					if (mem != null)
						mem.Close();

					_loading = false;
					RaisePropertyChanged("IsLoading");
					RaisePropertyChanged("ImageSource");

					RaisePropertyChanged("Width");
					RaisePropertyChanged("Height");
					RaisePropertyChanged("Size");
					RaisePropertyChanged("DateImageTaken");
				}

			}
		}

		public ImageSource LargeImageSource
		{
			get
			{
				try
				{
					// Empty slot: load synchronously if forced; otherwise queue an effect pass or
					// a plain load and return the thumbnail or hourglass meanwhile.
					if (_largeImageSource == null)
					{
						if (ForceLargeImage)
						{
							return LoadImageSource();
						}

						if (!_broken)
						{
							if (!((Flags & PhotoFlags.IsLargeImageDisposed) == PhotoFlags.IsLargeImageDisposed))
							{
								IsLargeImageLoading = true;
								if (HasEffects)
								{
									AsyncLoader.AddWorkItem(this, AsyncLoaderTask.EffectToProcess);
								}
								else
									AsyncLoader.AddWorkItem(this, AsyncLoaderTask.LargeImageSourceToLoad);
							}

							return _imageSource ?? _hourGlass;
						}
						return _hourGlass;
					}

					// Reading consumes the image, so the next read with nothing stored queues a
					// fresh load.
					var source = _largeImageSource;
					_largeImageSource = null;
					return source;
				}
				catch (Exception ex)
				{
					Debug.WriteLine(ex.ToString());
					// Any failure is logged and rethrown as a generic exception.
					throw new Exception("photo is null");
				}
			}
			internal set
			{
				// Clearing IsLargeImageLoading makes Load skip any still-queued large-image or
				// effect items for this photo.
				_largeImageSource = value;
				IsLargeImageLoading = false;
				RaisePropertyChanged("LargeImageSource");
			}
		}

		/// <summary>
		/// True only between the setter storing an image and the getter consuming it.
		/// </summary>
		public bool IsLargeImageSourceLoaded { get { return _largeImageSource != null; } }

		void BackgroundLargeImageSourceLoad(object o)
		{
			BitmapImage source = new BitmapImage(new Uri(_filename));
			source.Freeze();
			_largeImageSource = source;
			RaisePropertyChanged("LargeImageSource");
		}

		static void CopyStream(Stream inputStream, Stream outputStream)
		{
			byte[] buffer = new byte[BufferSize];
			int length = inputStream.Read(buffer, 0, BufferSize);

			// Read returns 0 only at end of stream, so this copies the whole input.
			while (length > 0)
			{
				outputStream.Write(buffer, 0, length);
				length = inputStream.Read(buffer, 0, BufferSize);
			}
		}

		static Table WICLoadMetaData(string filename)
		{
			// A name containing "//" is treated as prefixed, and only the part after "://" is
			// opened.
			if (filename.Contains("//"))
				filename = filename.Split(new string[] { "://" }, StringSplitOptions.RemoveEmptyEntries)[1];
			Table table = new Table();

			TableRowGroup rowGrp = new TableRowGroup();
			table.RowGroups.Add(rowGrp);

			if (File.Exists(filename))
			{
				// The file is copied into memory and closed before decoding, so the decoder holds
				// no file handle.
				FileStream readStream = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.Read);
				MemoryStream memStream = new MemoryStream();
				CopyStream(readStream, memStream);

				readStream.Close();
				memStream.Position = 0;

				BitmapDecoder decoder = BitmapDecoder.Create(memStream, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.None);

				// Adds one "Frame" row per frame, followed by that frame's metadata rows.
				for (int frame = 0; frame < decoder.Frames.Count; frame++)
				{
					Expander expander = new Expander();

					TableRow row = new TableRow();
					rowGrp.Rows.Add(row);
					row.Cells.Add(new TableCell(new Paragraph(new Run("Frame"))));
					row.Cells.Add(new TableCell(new Paragraph(new Run(frame.ToString()))));

					GetMetadata(decoder.Frames[frame].Metadata as BitmapMetadata, "", @"\", rowGrp);
				}

				memStream.Close();
			}

			return table;
		}

		/// <summary>
		/// Recursive. It adds a header row with the query path, then one label/value row per query;
		/// nested BitmapMetadata values recurse with the extended query prefix. An exception is
		/// logged, and the rows added before it stay.
		/// </summary>
		static void GetMetadata(ImageMetadata metadata, string fullQuery, string currentPath, TableRowGroup rowGrp)
		{
			BitmapMetadata meta = metadata as BitmapMetadata;

			try
			{
				if (meta != null)
				{
					TableRow row = new TableRow();
					rowGrp.Rows.Add(row);

					Paragraph p = new Paragraph(new Run(fullQuery));
					row.Style = Application.Current.TryFindResource("HeaderRowStyle") as Style;
					row.Cells.Add(new TableCell(p));
					row.Cells.Add(new TableCell(new Paragraph(new Run(currentPath))));

					// The format is appended to the path that nested blocks show in their header
					// rows.
					currentPath = currentPath + "\\" + meta.Format;

					foreach (string query in meta)
					{
						TableRow row2 = new TableRow();
						rowGrp.Rows.Add(row2);


						string fullquery = fullQuery + query;
						object obj = meta.GetQuery(query);

						p = new Paragraph(new Run(query));
						p.Style = Application.Current.TryFindResource("DataLabelStyle") as Style;
						row2.Cells.Add(new TableCell(p));

						string val = "";

						if (obj != null)
						{
							Type type = obj.GetType();

							// Arrays are shown as "[length] = first up to 10 items", so a 300-byte
							// array gives "[300] = " and ten values.
							if (type == typeof(System.Byte[]))
							{
								byte[] intro = (byte[])obj;
								string[] stringArr = new string[System.Math.Min(intro.Length, 10)];

								for (int c = 0; c < System.Math.Min(intro.Length, 10); c++)
								{
									stringArr[c] = intro[c].ToString();
								}

								val = string.Format("[{0}] = {1}",
					 intro.Length, string.Join(",", stringArr));
							}
							else if (type == typeof(System.String[]))
							{
								string[] intro = (string[])obj;
								string[] stringArr = new string[System.Math.Min(intro.Length, 10)];

								for (int c = 0; c < System.Math.Min(intro.Length, 10); c++)
								{
									stringArr[c] = intro[c];
								}

								val = string.Format("[{0}] = {1}",
					 intro.Length, string.Join(",", stringArr));
							}
							else
							{
								val = obj.ToString();
							}
						}

						p = new Paragraph(new Run(val));

						p.Style = Application.Current.TryFindResource("DataStyle") as Style;

						row2.Cells.Add(new TableCell(p));

						BitmapMetadata meta2 = obj as BitmapMetadata;
						if (meta2 != null)
						{
							GetMetadata(meta2, fullquery, currentPath, rowGrp);
						}
					}
				}
			}
			catch (Exception ex)
			{
				Debug.WriteLine(ex);
			}
		}

		private enum AsyncLoaderTask
		{
			ImageSourceToLoad,
			LargeImageSourceToLoad,
			EffectToProcess
		}

		private delegate void NoArgumentDelegate();

		/// <summary>
		/// Each case rechecks its flag, so items cancelled by CleanUp or completed by a setter do
		/// nothing.
		/// </summary>
		public void Load(object o)
		{
			switch ((AsyncLoaderTask)o)
			{
				case AsyncLoaderTask.ImageSourceToLoad:
					if (_loading)
						DoLoadImage();
					break;
				case AsyncLoaderTask.LargeImageSourceToLoad:
					if (IsLargeImageLoading)
					{
						if (HasEffects)
						{

							// With effects present, the plain load becomes a queued
							// EffectToProcess item.
							InvalidateEffects();
						}
						else
						{
							var source = ImageResource.Image;

							if (source != null)
							{
								if (LoadAsThumbnail)
								{
									LoadAsThumbnail = false;
									var thumb = BitmapSourceHelper.ResizeToFitLongEdge(source, 240, true);

									LargeImageSource = thumb;
								}
								else
									LargeImageSource = source;
							}
							else
								RaisePropertyChanged("Failed");
						}
					}
					break;
				case AsyncLoaderTask.EffectToProcess:
					if (IsLargeImageLoading)
					{
						DoEffects();
					}
					break;
			}
		}

		/// <summary>
		/// Clears the disposed bits and raises change events so bound getters run again and queue
		/// new loads; skipped while a load is already pending.
		/// </summary>
		public void Reload()
		{
			LoadAsThumbnail = false;
			if (!IsLargeImageLoading)
			{
				Flags &= ~PhotoFlags.IsLargeImageDisposed;
				RaisePropertyChanged("LargeImageSource");
			}

			if (!IsLoading)
			{
				Flags &= ~PhotoFlags.IsImageDisposed;
				RaisePropertyChanged("ImageSource");
			}
		}

		public void CleanUp()
		{
			CleanUp(true);
		}

		/// <summary>
		/// Assigning null through the setter clears IsLargeImageLoading, cancelling queued
		/// large-image work. Clearing the thumbnail also cancels a pending DoLoadImage, and
		/// IsImageDisposed makes the next ImageSource read return the hourglass without loading.
		/// </summary>
		public void CleanUp(bool clearThumbnail)
		{
			Flags |= PhotoFlags.IsLargeImageDisposed;
			LargeImageSource = null;
			if (clearThumbnail)
			{
				_loading = false;
				RaisePropertyChanged("IsLoading");
				Flags |= PhotoFlags.IsImageDisposed;
				Flags |= PhotoFlags.IsLargeImageDisposed;
				ImageSource = null;
			}
		}

		#region INotifyPropertyChanged Members

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Raised on the calling thread; DoLoadImage's finally raises it from the loader thread.
		/// </summary>
		protected virtual void RaisePropertyChanged(string propertyName)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}
		#endregion

		public System.Windows.Media.Visual Render()
		{
			// Reading ImageSource here may queue a load and place the hourglass in the Image.
			return new Image() { Source = ImageSource };
		}

		/// <summary>
		/// The copy shares the same Effect instances; BaseEffects, Flags, Metadata and loaded
		/// images are not copied.
		/// </summary>
		public Photo Clone()
		{
			Photo photo = null;

			if (!string.IsNullOrEmpty(OriginalFilenameString))
			{
				photo = new Photo(OriginalFilenameString);
			}
			else
			{
				photo = new Photo(Filename);
			}

			foreach (var eff in Effects)
			{
				photo.Effects.Add(eff);
			}

			return photo;
		}
	}
}
