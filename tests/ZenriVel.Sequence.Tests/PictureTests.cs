/*
 * Tests loading image bytes into ImageInfo, caching them in ImageCache, stepping a ParmPictureFile
 * through GIF frames by time, and how file-path parms write their values. Each test instance
 * creates its own temporary folder, and Dispose deletes that folder with its contents. Save writes
 * test bytes into the folder, and TwoFrameGif and Png build those bytes in memory.
 */
namespace ZenriVel.Sequence.Tests;

public sealed class PictureTests : IDisposable
{
    /// <summary>
    /// xUnit creates a new instance for each test, so no two tests share this folder.
    /// </summary>
    private readonly string folder = Directory.CreateTempSubdirectory("zenrivel-pictures").FullName;

    public void Dispose() => Directory.Delete(folder, true);

    /// <summary>
    /// A 1x1 GIF89a with a red frame shown 100 ms, then a blue frame shown 300 ms.
    /// </summary>
    internal static byte[] TwoFrameGif()
    {
        var bytes = new List<byte>();
        bytes.AddRange("GIF89a"u8.ToArray());
        bytes.AddRange([1, 0, 1, 0, 0x80, 0, 0, 255, 0, 0, 0, 0, 255]);
        foreach (var (colorIndex, delayCentiseconds) in new[] { (0, 10), (1, 30) })
        {
            // The delay byte counts hundredths of a second, so 10 and 30 give the 100 ms and 300
            // ms frames.
            bytes.AddRange([0x21, 0xF9, 4, 0, (byte)delayCentiseconds, 0, 0, 0]);
            bytes.AddRange([0x2C, 0, 0, 0, 0, 1, 0, 1, 0, 0]);
            // LZW with 2-bit minimum: clear (4), the colour index, end (5), three bits each.
            var codes = 4 | (colorIndex << 3) | (5 << 6);
            // The first 2 is the minimum code size and the second is the byte count of the codes
            // that follow; the final 0 closes the frame's data.
            bytes.AddRange([2, 2, (byte)codes, (byte)(codes >> 8), 0]);
        }

        bytes.Add(0x3B);
        return bytes.ToArray();
    }

    internal static byte[] Png(int width, int height, SKColor color)
    {
        using var bitmap = new SKBitmap(width, height);
        bitmap.Erase(color);
        return bitmap.Encode(SKEncodedImageFormat.Png, 100).ToArray();
    }

    private string Save(string name, byte[] bytes)
    {
        var path = Path.Combine(folder, name);
        File.WriteAllBytes(path, bytes);
        return path;
    }

    [Fact]
    public void ImagesLoadAsStillsScaledStillsAndGifFrames()
    {
        using var still = ImageInfo.LoadBytes(Png(30, 20, SKColors.Red));
        // A still image has one frame, and that frame's delay is TimeSpan.MaxValue.
        Assert.Equal((1, 30, 20, TimeSpan.MaxValue), (still.FrameCount, still.FirstImage!.Width, still.FirstImage.Height, still.ImageList[0].AnimationDelay));

        // A limit of 150 halves the 300-pixel width, and the height scales with it, from 100 to
        // 50.
        using var scaled = ImageInfo.LoadBytes(Png(300, 100, SKColors.Red), maxPixelDimension: 150);
        Assert.Equal((150, 50), (scaled.FirstImage!.Width, scaled.FirstImage.Height));
        // RawBytes holds the scaled image re-encoded, not the original 300-pixel bytes.
        using var rescaled = SKBitmap.Decode(scaled.RawBytes);
        Assert.Equal(150, rescaled.Width);
        // A format with no encoder is kept as PNG.
        using var bmpStream = new MemoryStream();
        using (var bmp = new System.Drawing.Bitmap(300, 100)) bmp.Save(bmpStream, System.Drawing.Imaging.ImageFormat.Bmp);
        using var scaledBmp = ImageInfo.LoadBytes(bmpStream.ToArray(), maxPixelDimension: 150);
        Assert.Equal(150, SKBitmap.Decode(scaledBmp.RawBytes).Width);

        using var gif = ImageInfo.LoadBytes(TwoFrameGif());
        Assert.Equal(2, gif.FrameCount);
        // FinishTime adds up the delays: 100 ms, then 100 + 300 = 400 ms, which is also TotalTime.
        Assert.Equal([100.0, 400.0], gif.ImageList.Select(f => f.FinishTime.TotalMilliseconds));
        Assert.Equal(TimeSpan.FromMilliseconds(400), gif.TotalTime);
        Assert.Equal(SKColors.Red, gif.ImageList[0].Bitmap.GetPixel(0, 0));
        Assert.Equal(SKColors.Blue, gif.ImageList[1].Bitmap.GetPixel(0, 0));
    }

    [Fact]
    public void CacheLoadsFilesOnceAndKeepsEmbeddedImages()
    {
        var cache = new ImageCache();
        var path = Save("red.png", Png(4, 4, SKColors.Red));

        // The first request, with a limit of 2, scales the 4x4 image to 2x2. The later request
        // with 2048 returns that same object, so the size asked for on a cache hit is not applied.
        var first = cache.GetFile(path, CancellationToken.None, 2);
        Assert.Same(first, cache.GetFile(path, CancellationToken.None, 2048));
        Assert.Equal(2, first!.FirstImage!.Width);
        // Both a missing file and bytes that do not decode give null instead of an exception.
        Assert.Null(cache.GetFile(Path.Combine(folder, "missing.png"), CancellationToken.None, 2048));
        Assert.Null(cache.GetFile(Save("broken.png", [1, 2, 3]), CancellationToken.None, 2048));

        // A name with the embedded prefix is not found until AddEmbeddedEntry stores it, and a
        // second add under the same name returns false.
        var embedded = EffectConstants.EmbeddedFilePrefix + "logo";
        Assert.Null(cache.GetFile(embedded, CancellationToken.None, 2048));
        Assert.True(cache.AddEmbeddedEntry(embedded, Png(2, 2, SKColors.Blue)));
        Assert.False(cache.AddEmbeddedEntry(embedded, Png(2, 2, SKColors.Blue)));
        Assert.NotNull(cache.GetFile(embedded, CancellationToken.None, 2048));
        // Only the embedded name is listed; the file loaded from disk is not.
        Assert.Equal([embedded], cache.EmbeddableFileNames);

        // A file changed since it was cached is dropped; the embedded image stays.
        File.SetLastWriteTimeUtc(path, DateTime.UtcNow.AddDays(1));
        // After the write time moves a day ahead, Validate makes the next request load a new
        // object for that path.
        cache.Validate();
        Assert.NotSame(first, cache.GetFile(path, CancellationToken.None, 2048));
        Assert.NotNull(cache.GetFile(embedded, CancellationToken.None, 2048));
    }

    [Fact]
    public void CacheEvictsTheLeastRecentlyUsedFileAfterTwentyFive()
    {
        var cache = new ImageCache();
        // Twenty-six files are created, one more than the cache keeps.
        var paths = Enumerable.Range(0, 26).Select(i => Save($"{i}.png", Png(1, 1, SKColors.Red))).ToList();
        var loaded = paths.Take(25).Select(p => cache.GetFile(p, CancellationToken.None, 2048)).ToList();

        // Touch the first file, so the second is now the least recently used.
        cache.GetFile(paths[0], CancellationToken.None, 2048);
        // Loading the 26th file evicts the least recently used entry, which is file 1 after file 0
        // was touched.
        cache.GetFile(paths[25], CancellationToken.None, 2048);

        Assert.Same(loaded[0], cache.GetFile(paths[0], CancellationToken.None, 2048));
        Assert.NotSame(loaded[1], cache.GetFile(paths[1], CancellationToken.None, 2048));
        Assert.Same(loaded[24], cache.GetFile(paths[24], CancellationToken.None, 2048));
    }

    [Fact]
    public void PictureFileStepsThroughGifFramesByEffectTime()
    {
        var parm = new ParmPictureFile("Picture") { Value = Save("anim.gif", TwoFrameGif()) };

        // CheckImage returns true when the shown frame changes. At 0 ms the red first frame is
        // selected.
        Assert.True(parm.CheckImage(0, CancellationToken.None));
        Assert.Equal(SKColors.Red, parm.CurrentImage!.GetPixel(0, 0));
        // At 60 ms the time is still inside the first frame's 100 ms, so nothing changes and the
        // call returns false.
        Assert.False(parm.CheckImage(60, CancellationToken.None));
        // 150 ms falls in the blue frame, which runs from 100 to 400 ms.
        Assert.True(parm.CheckImage(150, CancellationToken.None));
        Assert.Equal(SKColors.Blue, parm.CurrentImage!.GetPixel(0, 0));
        // 450 ms is 50 ms into the second run of the 400 ms loop.
        Assert.True(parm.CheckImage(450, CancellationToken.None));
        Assert.Equal(SKColors.Red, parm.CurrentImage!.GetPixel(0, 0));

        parm.Value = null;
        // With no path there is nothing to show, so the image is cleared and the call reports no
        // change.
        Assert.False(parm.CheckImage(0, CancellationToken.None));
        Assert.Null(parm.CurrentImage);
    }

    [Fact]
    public void FilePathsBelowTheCurrentFolderAreSavedRelativeToIt()
    {
        var path = new ParmFilePath("File") { Value = Path.Combine(Environment.CurrentDirectory, "pics", "a b.png") };
        // The path is written relative to the current directory with '/' as the separator, then
        // escaped: '/' becomes %2F and the space becomes %20.
        Assert.Equal("pics%2Fa%20b.png", path.ToString());

        var copy = new ParmMovieFile("Movie");
        // A movie-file parm reads the relative text back to the same full path.
        copy.FromString(path.ToString());
        Assert.Equal(path.Value, copy.Value);

        path.Value = Path.Combine(folder, "x.png");
        // The temporary folder is outside the current directory, so the full path is written,
        // escaped but otherwise unchanged.
        Assert.Equal(Uri.EscapeDataString(path.Value), path.ToString());
        // Empty text stays empty, and names with the embedded prefix are kept exactly as given.
        path.FromString("");
        Assert.Equal("", path.Value);
        path.FromString(EffectConstants.EmbeddedFilePrefix + "logo");
        Assert.Equal(EffectConstants.EmbeddedFilePrefix + "logo", path.Value);
    }
}
