using Microsoft.Extensions.Logging;

namespace ZenriVel.DotNetShared;

public static class RandomProvider
{
    /// <summary>
    /// A Random that the calling thread may use without locking.
    /// </summary>
    public static Random GetThreadRandom() => Random.Shared;
}

public static class MathUtils
{
    /// <summary>
    /// Unlike Math.Clamp this does not throw when min is above max: max wins.
    /// </summary>
    public static float Clamp(float value, float min, float max) => Math.Min(Math.Max(value, min), max);
}

/// <summary>
/// A counter whose Value is one more on every read, safe across threads.
/// </summary>
public class AutoCount
{
    private int count;

    public int Value => Interlocked.Increment(ref count);
}

public class LogUtils
{
    public static LogUtils Instance { get; } = new();

    /// <summary>
    /// Set by the program at start; null when it gives none.
    /// </summary>
    public ILoggerFactory? LogFactory { get; set; }

    /// <summary>
    /// Error reports are not sent to the maker's server from this build: the error is logged
    /// through the given logger.
    /// </summary>
    public void SendErrorToRALLEREX(ILogger? logger, Exception ex, string text) => logger?.LogError(ex, "{Text}", text);
}

public class NetworkPreferences
{
    public static NetworkPreferences Instance { get; } = new();

    /// <summary>
    /// RALLEREX networks are numbered 1 to this count.
    /// </summary>
    public int TotalRallerexNetworks { get; set; } = 4;
}

/// <summary>
/// Handed to XML writers to collect what they report; nothing in this build reports.
/// </summary>
public class RALLEREXResult
{
}

public enum RALLEREXDeviceType
{
    None,
    RALLEREX,
    DMX
}
