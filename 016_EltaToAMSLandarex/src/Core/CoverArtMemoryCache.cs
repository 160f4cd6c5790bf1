/*
 * Keeps decoded cover-art bitmaps in memory, keyed by md5 and requested size, in front of a
 * CoverArtCache that resolves files on disk. GetBitmapImage checks the dictionary, then asks the
 * disk cache for a file, reads it into a frozen BitmapImage and stores it, falling back to a
 * per-MediaKind stock icon. The disk cache's own OnCoverArtAvailable event is also handled: the
 * reported file is loaded on the UI dispatcher, stored, and re-raised as this class's event
 * carrying the bitmap. Every dictionary access is done under a lock on the dictionary itself, so
 * Prefetch can fill it from a background worker.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.IO;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

using EltaTo.AMS.ClientTools;
using EltaTo.AMS.ClientTools.Resources;
using EltaTo.AMS.ClientTools.Resources.Graphics.Icons;
using EltaTo.Storage;


namespace EltaTo.AMS.Landarex.Core
{
	/// <summary>
	/// Name:		CoverArtMemoryCache
	/// Status:		Active
	/// URI:		AMS/Landarex/Core
	/// </summary>

	public class CoverArtMemoryCache
	{

		#region Class Variables (Fields)
		/// <summary>
		/// Not checked for null in the constructor; with no dispatcher, files reported by the disk
		/// cache's event are never loaded or announced here.
		/// </summary>
		private Dispatcher				_uidispatcher;
		public Dispatcher UIDispatcher
		{
			get { return _uidispatcher; }
			private set { _uidispatcher = value; }
		}

		private CoverArtCache			_coverArtCache;
		public CoverArtCache CoverArtCache
		{
			get { return _coverArtCache; }
			private set { _coverArtCache = value; }
		}

		/// <summary>
		/// Holds downloaded art and stock icons together, keyed by GetKey, which uppercases every
		/// key.
		/// </summary>
		private Dictionary<string, BitmapImage>
										_cache = new Dictionary<string, BitmapImage>();

		/// <summary>
		/// Guards only the event delegate field, separately from the lock on _cache.
		/// </summary>
		protected object				_eventLocker = new object();
		#endregion Class Variables (Fields)

		#region Delegates & Events
		public delegate void			CoverArtAvailableDelegate(
											object				sender,
											string				md5,
											MediaKind			kind,
											int					height,
											int					width,
											BitmapImage			img);
		protected CoverArtAvailableDelegate
										_onCoverArtAvailable;
		public event					CoverArtAvailableDelegate OnCoverArtAvailable
										{
											add
											{
												lock (_eventLocker)
												{
													_onCoverArtAvailable += value;
												}
											}
											remove
											{
												lock (_eventLocker)
												{
													// Removing a null handler clears every subscriber at
													// once.
													if (value == null) { _onCoverArtAvailable = null; }
													else { _onCoverArtAvailable -= value; }
												}
											}
										}

		protected virtual void			NotifyOnCoverArtAvailable(string md5, MediaKind kind, int height, int width, BitmapImage img)
		{
			if (String.IsNullOrEmpty(md5)) { return; }

			// The delegate is copied under the lock and invoked outside it, so handlers run
			// without holding _eventLocker.
			CoverArtAvailableDelegate raiseEvent;
			lock (_eventLocker)
			{
				raiseEvent = _onCoverArtAvailable;
			}
			if (raiseEvent != null) { raiseEvent(this, md5, kind, height, width, img); }
		}
		#endregion Delegates & Events

		#region Constructor(s) & Finalizer
		public CoverArtMemoryCache(Dispatcher uiDispatcher, CoverArtCache coverArtCache)
			: base()
		{
			this.UIDispatcher = uiDispatcher;

			if (coverArtCache == null) { throw new ArgumentNullException("coverArtCache"); }
			this.CoverArtCache = coverArtCache;
			// Subscribed for the life of this object; no unsubscribe is made here.
			this.CoverArtCache.OnCoverArtAvailable += CoverArtCache_OnCoverArtAvailable;
		}
		#endregion Constructor(s) & Finalizer

		#region Accessor Methods
		#endregion Accessor Methods

		#region Mutator Methods

		#region Public
		public void Clear()
		{
			lock (_cache) { _cache.Clear(); }
		}
		#endregion Public

		#region Private
		/// <summary>
		/// Runs on whatever thread the disk cache raises its event from; the decode is posted to
		/// the UI dispatcher, and this class's event is raised from there.
		/// </summary>
		private void CoverArtCache_OnCoverArtAvailable(object sender, string md5, MediaKind kind, int height, int width, FileInfo location)
		{
			if (String.IsNullOrEmpty(md5)) { return; }

			if (location == null) { return; }
			if (!location.Exists) { return; }

			string key = GetKey(md5, height, width);
			if (key == null) { return; }

			// An existing entry for the same md5 and size means the bitmap is already in memory,
			// so nothing is loaded or raised.
			lock (_cache) { if (_cache.ContainsKey(key)) { return; } }

			UIDispatcher?.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
			{
				try
				{
					BitmapImage img = new BitmapImage();
					img.BeginInit();
					// OnLoad decodes the whole file during EndInit, so the file is not held open
					// afterwards.
					img.CacheOption = BitmapCacheOption.OnLoad;
					img.UriSource = new Uri(location.FullName);
					img.EndInit();
					// Add throws if the key was stored between the check above and this call; the
					// empty catch then drops this bitmap and no event is raised.
					lock (_cache) { _cache.Add(key, img); }

					NotifyOnCoverArtAvailable(md5, kind, height, width, img);
				}
				catch { }
			}));
		}

		/// <summary>
		/// Example: md5 "ab12", height 64, width 32 gives "AB12_64X32"; with both sizes 0 the key
		/// is just "AB12". Null or whitespace md5 gives "".
		/// </summary>
		private string GetKey(string md5, int height = 0, int width = 0)
		{
			if(String.IsNullOrWhiteSpace(md5)) { return ""; }

			string key = md5.Trim();

			if((height != 0) || (width != 0))
			{
				key = md5 + "_" + height + "x" + width;
			}

			return key.ToUpper();
		}

		/// <summary>
		/// Stock icons share _cache with real art, under keys built from "AUDIO", "IMAGE" or
		/// "VIDEO" plus the size, such as "AUDIO_64X64".
		/// </summary>
		public BitmapImage GetStockImage(MediaKind mediaKind, int height = 0, int width = 0)
		{
			string stockKey = null;
			switch(mediaKind)
			{
				case MediaKind.Audio: stockKey = GetKey("AUDIO", height, width); break;
				case MediaKind.Image: stockKey = GetKey("IMAGE", height, width); break;
				case MediaKind.Video: stockKey = GetKey("VIDEO", height, width); break;
			}

			// Any MediaKind other than the three handled leaves stockKey null, so the result is
			// null.
			if (stockKey == null) { return null; }

			lock (_cache)
			{
				if (_cache.ContainsKey(stockKey))
				{
					return _cache[stockKey];
				}
			}

			BitmapImage stockImg = null;

			switch (mediaKind)
			{
				case MediaKind.Audio:
					try
					{
						stockImg = new BitmapImage(ResourceTool.GetURI(IconIDs.ICON_COVERART_AUDIO_ORANGE));
					}
					catch { }
					break;
				case MediaKind.Image:
					try
					{
						stockImg = new BitmapImage(ResourceTool.GetURI(IconIDs.ICON_COVERART_IMAGE_ORANGE));
					}
					catch { }
					break;
				case MediaKind.Video:
					try
					{
						stockImg = new BitmapImage(ResourceTool.GetURI(IconIDs.ICON_COVERART_VIDEO_INGOBLUE));
					}
					catch { }
					break;
			}

			if (stockImg == null) { return null; }

			try
			{
				// Frozen so the shared instance can be read from threads other than the one that
				// made it, including the Prefetch worker.
				stockImg.Freeze();
				lock (_cache) { _cache.Add(stockKey, stockImg); }
				return stockImg;
			}
			catch { }

			return null;
		}

		/// <summary>
		/// Returns cached art, or art loaded from the disk cache's file, or the stock icon when md5
		/// is empty, no file is known, or the file fails to load; it returns null when a location
		/// is given but the file does not exist.
		/// </summary>
		public BitmapImage GetBitmapImage(
							AMSServerAddress	serverAddress,
							string				md5,
							MediaKind			mediaKind,
							int					height		= 0,
							int					width		= 0)
		{
			string key = GetKey(md5, height, width);
			if (String.IsNullOrEmpty(key))
			{
				return GetStockImage(mediaKind, height, width);
			}

			lock (_cache)
			{
				if (_cache.ContainsKey(key))
				{
					return _cache[key];
				}
			}

			FileInfo location = null;
			try
			{
				// Any exception from the disk cache is swallowed and leads to the stock icon
				// below.
				location = _coverArtCache.GetFileInfo(serverAddress, md5, mediaKind, height, width, false);
			}
			catch { }

			if (location == null)
			{
				return GetStockImage(mediaKind, height, width);
			}

			if (location.Exists)
			{
				try
				{
					BitmapImage img = null;

					// The file is copied into memory and decoded with OnLoad, so both streams can
					// be closed as soon as EndInit returns.
					using (FileStream f = new FileStream(location.FullName, FileMode.Open, FileAccess.Read))
					{
						using (MemoryStream ms = new MemoryStream())
						{
							f.CopyTo(ms);
							ms.Position = 0;

							img = new BitmapImage();
							img.BeginInit();
							img.CacheOption = BitmapCacheOption.OnLoad;
							img.StreamSource = ms;
							img.EndInit();
							img.Freeze();
						}
					}

					if (img == null) { return null; }

					lock (_cache)
					{
						// Rechecked because another thread may have stored the same key while this
						// one was reading the file.
						if (!_cache.ContainsKey(key))
						{
							_cache.Add(key, img);
						}
					}

					return img;
				}
				catch
				{
					try
					{
						// A file that could not be read or decoded is deleted, then the disk cache
						// is asked again for the same item with the last argument set to true.
						location.Delete();
						_coverArtCache.GetFileInfo(serverAddress, md5, mediaKind, height, width, true);
					}
					catch { }

					return GetStockImage(mediaKind, height, width);
				}
			}

			return null;
		}

		/// <summary>
		/// Loads the cover art of the given items in the background so that later
		/// requests are served from the cache.
		/// </summary>
		/// <param name="serverAddress"></param>
		/// <param name="md5s"></param>
		/// <param name="mediaKind"></param>
		/// <param name="height"></param>
		/// <param name="width"></param>
		public void Prefetch(
							AMSServerAddress		serverAddress,
							List<string>			md5s,
							MediaKind				mediaKind,
							int						height		= 0,
							int						width		= 0)
		{
			// Each md5 is run through GetBitmapImage on a worker thread only to fill the cache;
			// the returned bitmaps are discarded.
			BackgroundWorker backgroundWorker = new BackgroundWorker();
			backgroundWorker.DoWork += (sender, e) =>
			{
				foreach(string md5 in md5s)
				{
					GetBitmapImage(serverAddress, md5, mediaKind, height, width);
				}
			};
			backgroundWorker.RunWorkerAsync();
		}
		#endregion Private
		#endregion Mutator Methods

	}
}
