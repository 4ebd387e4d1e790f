/*
 * Caches decoded images in a concurrent dictionary keyed by file path or embedded name. Embedded
 * entries come in through AddEmbeddedEntry or MakeEmbedded. File entries are loaded on demand by
 * GetFile and stamped with the file's write time. Each entry also carries a stamp from the shared
 * ImageCounter. GetFile uses that stamp to evict a file entry once 25 or more exist, and Validate
 * drops file entries whose file changed or vanished. Every removal path disposes the entry's
 * image.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ZenriVel.DotNetShared;
using Microsoft.Extensions.Logging;

namespace ZenriVel.Sequence.MotionEffects;

public class ImageCache
{
	readonly ILogger _logger;
	private readonly ConcurrentDictionary<string, CacheEntry> _imageCache;


	/// <summary>
	/// Static, so every ImageCache stamps its entries from the same counter.
	/// </summary>
	private static readonly AutoCount ImageCounterRef = new AutoCount();

	internal ImageCache()
	{
		_imageCache = new ConcurrentDictionary<string, CacheEntry>();
		_logger = Global.LogFactory.CreateLogger<ImageCache>();
	}

	public List<string> EmbeddableFileNames
	{
		get
		{
			return _imageCache.Where(kvp => kvp.Value.IsEmbedded).Select(kvp => kvp.Key).ToList();
		}
	}


	public static AutoCount ImageCounter => ImageCounterRef;

	public bool AddEmbeddedEntry(string embeddedName, byte[] fileBytes)
	{
		// An existing name returns false before the bytes are decoded.
		if (_imageCache.ContainsKey(embeddedName)) { return false; }

		var ci = new CacheEntry(ImageInfo.LoadBytes(fileBytes));
		return (_imageCache.TryAdd(embeddedName, ci));
	}

	public bool MakeEmbedded(string filepath, string embeddedName, int maxPixelDimension, int scaledImagedQuality = 70)
	{
		var ci = new CacheEntry(ImageInfo.LoadFile(filepath, maxPixelDimension, scaledImagedQuality));
		if (_imageCache.TryAdd(embeddedName, ci)) { return true; }
		// An existing name is kept, so the image just loaded is released.
		ci.Dispose();
		return false;
	}

	public void Clear()
	{
		foreach (var item in _imageCache.Values)
			item.Dispose();
		_imageCache.Clear();
	}

	public void Clear(string filepath)
	{
		if (_imageCache.TryRemove(filepath, out var entry))
			entry.Dispose();
	}

	/// <summary>
	/// Scan for missing entries and remove.
	/// </summary>
	public void Validate()
	{
		var removable = new List<string>();
		foreach (var entry in _imageCache)
		{
			if (entry.Value.IsEmbedded) { continue; }
			// A file entry is dropped when its file is gone or was written after it was loaded;
			// names are collected first and removed after the loop.
			if (!File.Exists(entry.Key) || (File.GetLastWriteTimeUtc(entry.Key) != entry.Value.LastUpdate))
				removable.Add(entry.Key);
		}

		foreach (var key in removable)
		{
			_imageCache.Remove(key, out var removed);
			removed?.Dispose();
		}
	}

	public ImageInfo? GetFile(string filename, CancellationToken cancellationToken, int maxPixelDimension)
	{
		if (string.IsNullOrEmpty(filename)) return null;
		if (_imageCache.TryGetValue(filename, out var ci))
		{
			// A hit restamps the entry, so the eviction below picks other entries first.
			ci.UsageCounter = ImageCounter.Value;
			return ci.ImageInfo;
		}

		// Embedded names and missing files that are not already cached give null.
		if (EffectConstants.IsEmbbedFileReference(filename) || !File.Exists(filename)) return null;
		ImageInfo? info = null;
		try
		{
			info = ImageInfo.LoadFile(filename, maxPixelDimension);

			//Clean up older items in cache
			var removeEntries = _imageCache.Where(e => !e.Value.IsEmbedded).ToArray();
			// With 25 or more file entries, the one with the smallest stamp is removed and
			// disposed before the new one is added. Embedded entries are never counted or evicted
			// here.
			if (removeEntries.Length >= 25)
			{
				var entry = removeEntries.MinBy(e => e.Value.UsageCounter);
				if (_imageCache.TryRemove(entry))
					entry.Value.Dispose();
			}

			// LastUpdate is the value Validate compares against the file's current write time.
			ci = new CacheEntry(info, false) { LastUpdate = File.GetLastWriteTimeUtc(filename) };
			_imageCache.TryAdd(filename, ci);
		}
		catch (Exception ex)
		{
			// The error is logged and not rethrown; the caller gets null when LoadFile itself
			// threw.
			_logger.LogError(ex, "Failed to load file from: {FilePath}", filename);
		}
		return info;
	}



	class CacheEntry : IDisposable
	{
		private bool _disposed;

		/// <summary>
		/// Entries default to embedded; GetFile passes false for file entries.
		/// </summary>
		public CacheEntry(ImageInfo ii, bool isEmbedded = true)
		{
			ImageInfo = ii;
			IsEmbedded = isEmbedded;
			UsageCounter = ImageCounter.Value;
		}

		public bool IsEmbedded
		{
			get;
			private init; 
		}

		public ImageInfo ImageInfo
		{
			get;
			private init;
		}

		public int UsageCounter
		{
			get;
			set; 
		}

		public DateTime LastUpdate
		{
			get; 
			set; 
		}

		public void Dispose()
		{
			// The flag keeps a repeated Dispose from disposing the image twice.
			if (!_disposed)
			{
				_disposed = true;
				ImageInfo.Dispose();
			}
		}
	}
}
