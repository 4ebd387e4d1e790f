namespace ZenriVel.DotNetShared;

public static class ColorExtensions
{
    /// <summary>
    /// Extension form of <see cref="ColorUtils.AdjustAlpha"/>.
    /// </summary>
    public static SKColor AdjustAlpha(this SKColor color, double factor) => ColorUtils.AdjustAlpha(color, factor);
}

public static class StringExtensions
{
    /// <summary>
    /// The text for this key from the program's string table. That table is not part of this
    /// build, so the key itself is the text.
    /// </summary>
    public static string Local(this string key) => key;
}
